// Stand-in for the Microsoft CRM 3.0 MetadataService web service (the "2006" metadata
// endpoint): only the members this program calls. The metadata comes from the organisation's
// metadata.xml (see Organisation.cs), written as XmlSerializer writes a Metadata object.
using System;
using System.Net;
using System.Xml.Serialization;

namespace DalroRo.WebMetaData
{
	/// <summary>
	/// The Credentials field is never read in this stub, so any caller gets the metadata; the real
	/// web service authenticates the caller with them.
	/// </summary>
	public enum MetadataFlags { EntitiesOnly = 1, IncludeAttributes = 2, IncludeRelationships = 4, All = 7 }
	public enum AttributeType { Boolean, Customer, DateTime, Decimal, Float, Integer, Internal, Lookup, Memo, Money, Owner, PartyList, Picklist, PrimaryKey, State, Status, String, UniqueIdentifier, Virtual }
	public enum AttributeRequiredLevel { None, Recommended, Required, ReadOnly, SystemRequired }

	public class Metadata
	{
		public EntityMetadata[] Entities = new EntityMetadata[0];
	}

	public class EntityMetadata
	{
		public string Name;
		public string DisplayName;
		public string DisplayCollectionName;
		public bool IsCustomEntity;
		public bool IsCustomizable;
		public string PrimaryField;
		public string PrimaryKey;
		public string ReportViewName;
		public int ObjectTypeCode;
		public AttributeMetadata[] Attributes;
		public RelationshipMetadata[] ReferencesFrom;
		public RelationshipMetadata[] ReferencesTo;
	}

	[XmlInclude(typeof(PicklistAttributeMetadata)), XmlInclude(typeof(StateAttributeMetadata)), XmlInclude(typeof(StatusAttributeMetadata))]
	public class AttributeMetadata
	{
		public string Name;
		public string DisplayName;
		public string Description;
		public AttributeType Type;
		public bool IsCustomField;
		public AttributeRequiredLevel RequiredLevel;
		public bool ValidForCreate;
		public bool ValidForRead;
		public bool ValidForUpdate;
		public string DefaultValue;
	}

	public class Option
	{
		public int OptionValue;
		public string Description;
	}
	public class StateOption : Option
	{
		public int DefaultStatus;
	}
	public class StatusOption : Option
	{
		public int State;
	}
	public class PicklistAttributeMetadata : AttributeMetadata
	{
		public Option[] Options;
	}
	public class StateAttributeMetadata : AttributeMetadata
	{
		public StateOption[] Options;
	}
	public class StatusAttributeMetadata : AttributeMetadata
	{
		public StatusOption[] Options;
	}

	public class RelationshipMetadata
	{
		public string Name;
		public string ReferencedEntity;
		public string ReferencedAttribute;
		public string ReferencingEntity;
		public string ReferencingAttribute;
	}

	public class MetadataService
	{
		public string Url;
		public ICredentials Credentials;

		/// <summary>
		/// Returns the organisation's whole metadata; the flags do not narrow it.
		/// </summary>
		public Metadata RetrieveMetadata(MetadataFlags flags)
		{
			// A new Organisation is opened on each call, so metadata.xml is read again every time,
			// and an unknown host throws a WebException.
			return ComToMSCRM.CrmServices.Organisation.Open(Url).LoadMetadata();
		}
	}
}
