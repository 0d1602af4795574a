// Stand-in for the Microsoft CRM 3.0 CrmService web service (the "2006" endpoint): the
// members and types this program calls, working on the organisation's records (Organisation.cs).
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;

namespace ComToMSCRM.CrmServices
{
	/// <summary>
	/// The SDK's EntityName and ConditionOperator enums have many more members. This stub declares
	/// only these, so no other entity type or operator can be expressed here.
	/// </summary>
	public enum EntityName { annotation, savedquery, systemuser, userquery }
	public enum ConditionOperator { Equal, NotEqual, Like, NotLike, Null, NotNull, EqualUserId, NotEqualUserId, In, GreaterThan, LessThan }
	public enum LogicalOperator { And, Or }
	public enum LetterState { Open, Completed, Canceled }
	public enum EmailState { Open, Completed, Canceled }
	public enum FaxState { Open, Completed, Canceled }
	public enum CampaignActivityState { Open, Completed, Canceled }

	public class Key { public Guid Value; }
	/// <summary>
	/// In the SDK, Lookup and Owner also carry a name, and CrmBoolean and CrmNumber an IsNull flag.
	/// The stub keeps only Value and type.
	/// </summary>
	public class Lookup { public Guid Value; public string type; }
	public class Owner { public Guid Value; public string type; }
	public class CrmBoolean { public bool Value; }
	public class CrmNumber { public int Value; }
	public class CrmDateTime { public string Value; }

	public abstract class BusinessEntity { }
	public class BusinessEntityCollection
	{
		public string EntityName;
		public BusinessEntity[] BusinessEntities;
	}

	public class activityparty
	{
		public Lookup partyid;
		public string addressused;
	}
	/// <summary>The fields that letters, e-mails and faxes share.</summary>
	public abstract class activitypointer : BusinessEntity
	{
		public Key activityid;
		public string subject;
		public string description;
		public Lookup regardingobjectid;
		public Owner ownerid;
		public CrmBoolean directioncode;
		public activityparty[] from;
		public activityparty[] to;
		public CrmDateTime actualend;
	}
	public class letter : activitypointer { }
	public class email : activitypointer { }
	public class fax : activitypointer { }
	public class annotation : BusinessEntity
	{
		public Key annotationid;
		public string subject;
		public string notetext;
		public Lookup objectid;
		public string objecttypecode;
		public CrmBoolean isdocument;
		public string filename;
		public string mimetype;
		public string documentbody;
		public CrmNumber filesize;
	}
	public class savedquery : BusinessEntity
	{
		public string name;
		public string layoutxml;
		public string fetchxml;
		public string returnedtypecode;
	}
	public class userquery : BusinessEntity
	{
		public Key userqueryid;
		public string name;
		public string fetchxml;
		public string layoutxml;
		public string returnedtypecode;
	}

	/// <summary>A record of any entity, given as named properties.</summary>
	public class DynamicEntity : BusinessEntity
	{
		public string Name;
		public Property[] Properties;
	}
	public abstract class Property { public string Name; }
	public class StringProperty : Property { public string Value; }
	public class LookupProperty : Property { public Lookup Value; }
	public class CrmBooleanProperty : Property { public CrmBoolean Value; }
	public class CrmNumberProperty : Property { public CrmNumber Value; }

	public class ColumnSet { public string[] Attributes; }
	public class ConditionExpression
	{
		public string AttributeName;
		public ConditionOperator Operator;
		public object[] Values;
	}
	public class FilterExpression
	{
		public LogicalOperator FilterOperator;
		public ConditionExpression[] Conditions;
		public FilterExpression[] Filters;
	}
	/// <summary>
	/// Unlike the SDK's QueryExpression, this one has no link entities, orders, paging or distinct
	/// setting. RetrieveMultiple therefore returns every matching row, in the order Rows gives
	/// them.
	/// </summary>
	public class QueryExpression
	{
		public string EntityName;
		public ColumnSet ColumnSet;
		public FilterExpression Criteria;
	}

	public abstract class Request { }
	public abstract class Response { }
	public class WhoAmIRequest : Request { }
	public class WhoAmIResponse : Response { public Guid UserId; public Guid BusinessUnitId; }
	public class ExportXmlRequest : Request { public string ParameterXml; }
	public class ExportXmlResponse : Response { public string ExportXml; }
	public class ImportXmlRequest : Request { public string ParameterXml; public string CustomizationXml; }
	public class ImportXmlResponse : Response { }
	public class PublishXmlRequest : Request { public string ParameterXml; }
	public class PublishXmlResponse : Response { }
	public class SetStateLetterRequest : Request { public Guid EntityId; public LetterState LetterState; public int LetterStatus; }
	public class SetStateLetterResponse : Response { }
	public class SetStateEmailRequest : Request { public Guid EntityId; public EmailState EmailState; public int EmailStatus; }
	public class SetStateEmailResponse : Response { }
	public class SetStateFaxRequest : Request { public Guid EntityId; public FaxState FaxState; public int FaxStatus; }
	public class SetStateFaxResponse : Response { }
	public class SetStateCampaignActivityRequest : Request { public Guid EntityId; public CampaignActivityState CampaignActivityState; public int CampaignActivityStatus; }
	public class SetStateCampaignActivityResponse : Response { }

	public class CrmService
	{
		public string Url;
		public ICredentials Credentials;

		Organisation Org()
		{
			return Organisation.Open(Url, Credentials);
		}

		public string Fetch(string fetchXml)
		{
			return new FetchEvaluator(Org()).Fetch(fetchXml);
		}

		/// <summary>
		/// Stores a new record with a new id (statecode 0); activity parties become
		/// activityparty records (from = mask 1, to = mask 2).
		/// </summary>
		public Guid Create(BusinessEntity entity)
		{
			Organisation o = Org();
			string name = entity is DynamicEntity ? ((DynamicEntity)entity).Name : entity.GetType().Name;
			if (o.Entity(name) == null) throw Organisation.Fault("Unknown entity " + name);
			Guid id = Guid.NewGuid();
			XmlElement row = o.NewRow(name);
			row.SetAttribute(o.KeyOf(name), id.ToString());
			row.SetAttribute("statecode", "0");
			row.SetAttribute("createdon", DateTime.Now.ToString("s"));
			Fill(o, row, entity, id);
			o.Save();
			return id;
		}

		public void Update(BusinessEntity entity)
		{
			Organisation o = Org();
			string name = entity.GetType().Name;
			Key key = (Key)entity.GetType().GetField(o.KeyOf(name)).GetValue(entity);
			XmlElement row = o.Find(name, key.Value);
			if (row == null) throw Organisation.Fault(name + " With Id = " + key.Value + " Does Not Exist");
			Fill(o, row, entity, key.Value);
			o.Save();
		}

		public void Delete(string entityName, Guid id)
		{
			Organisation o = Org();
			XmlElement row = o.Find(entityName, id);
			if (row == null) throw Organisation.Fault(entityName + " With Id = " + id + " Does Not Exist");
			row.ParentNode.RemoveChild(row);
			o.Save();
		}

		static void Fill(Organisation o, XmlElement row, BusinessEntity entity, Guid id)
		{
			if (entity is DynamicEntity)
			{
				foreach (Property p in ((DynamicEntity)entity).Properties)
				{
					string v = Organisation.ToText(p.GetType().GetField("Value").GetValue(p));
					if (v != null) row.SetAttribute(p.Name, v);
				}
				return;
			}
			foreach (FieldInfo f in entity.GetType().GetFields())
			{
				object v = f.GetValue(entity);
				if (v == null || f.Name == o.KeyOf(row.Name)) continue;
				if (v is activityparty[])
				{
					foreach (activityparty p in (activityparty[])v)
					{
						XmlElement party = o.NewRow("activityparty");
						party.SetAttribute("activitypartyid", Guid.NewGuid().ToString());
						party.SetAttribute("activityid", id.ToString());
						party.SetAttribute("participationtypemask", f.Name == "from" ? "1" : "2");
						party.SetAttribute("partyid", p.partyid.Value.ToString());
						party.SetAttribute("partyobjecttypecode", p.partyid.type);
						if (p.addressused != null) party.SetAttribute("addressused", p.addressused);
					}
					continue;
				}
				row.SetAttribute(f.Name, Organisation.ToText(v));
			}
		}

		public BusinessEntityCollection RetrieveMultiple(QueryExpression query)
		{
			Organisation o = Org();
			FetchEvaluator fe = new FetchEvaluator(o);
			Type t = typeof(CrmService).Assembly.GetType("ComToMSCRM.CrmServices." + query.EntityName);
			ArrayList list = new ArrayList();
			foreach (XmlElement row in o.Rows(query.EntityName))
			{
				if (query.Criteria != null && !Matches(fe, query.Criteria, row)) continue;
				BusinessEntity be = (BusinessEntity)Activator.CreateInstance(t);
				foreach (FieldInfo f in t.GetFields())
				{
					bool wanted = query.ColumnSet == null || query.ColumnSet.Attributes == null || Array.IndexOf(query.ColumnSet.Attributes, f.Name) >= 0 || f.Name == o.KeyOf(query.EntityName);
					if (wanted && row.HasAttribute(f.Name)) f.SetValue(be, Organisation.FromText(f.FieldType, row.GetAttribute(f.Name)));
				}
				list.Add(be);
			}
			BusinessEntityCollection c = new BusinessEntityCollection();
			c.EntityName = query.EntityName;
			c.BusinessEntities = (BusinessEntity[])list.ToArray(typeof(BusinessEntity));
			return c;
		}

		static readonly string[] ops = { "eq", "ne", "like", "not-like", "null", "not-null", "eq-userid", "ne-userid", "in", "gt", "lt" };

		static bool Matches(FetchEvaluator fe, FilterExpression filter, XmlElement row)
		{
			ArrayList results = new ArrayList();
			if (filter.Conditions != null)
			{
				foreach (ConditionExpression c in filter.Conditions)
				{
					string[] vals = new string[c.Values == null ? 0 : c.Values.Length];
					for (int i = 0; i < vals.Length; i++) vals[i] = Organisation.ToText(c.Values[i]);
					string v = row.HasAttribute(c.AttributeName) ? row.GetAttribute(c.AttributeName) : null;
					results.Add(fe.Match(v, ops[(int)c.Operator], vals));
				}
			}
			if (filter.Filters != null)
			{
				foreach (FilterExpression f in filter.Filters) results.Add(Matches(fe, f, row));
			}
			if (filter.FilterOperator == LogicalOperator.Or) return results.Count == 0 || results.Contains(true);
			return !results.Contains(false);
		}

		public Response Execute(Request request)
		{
			Organisation o = Org();
			if (request is WhoAmIRequest)
			{
				WhoAmIResponse r = new WhoAmIResponse();
				r.UserId = new Guid(o.UserId);
				if (o.User.HasAttribute("businessunitid")) r.BusinessUnitId = new Guid(o.User.GetAttribute("businessunitid"));
				return r;
			}
			if (request is ExportXmlRequest)
			{
				ExportXmlResponse r = new ExportXmlResponse();
				r.ExportXml = Customizations(o, ((ExportXmlRequest)request).ParameterXml, null);
				return r;
			}
			if (request is ImportXmlRequest)
			{
				Customizations(o, ((ImportXmlRequest)request).ParameterXml, ((ImportXmlRequest)request).CustomizationXml);
				return new ImportXmlResponse();
			}
			// CRM applies imported customizations only once they are published. This stub writes
			// them to customizations.xml on import, and PublishXml does nothing but return an
			// empty response.
			if (request is PublishXmlRequest)
			{
				return new PublishXmlResponse();
			}
			string type = request.GetType().Name;
			if (type.StartsWith("SetState") && type.EndsWith("Request"))
			{
				string name = type.Substring(8, type.Length - 15);
				Guid id = (Guid)request.GetType().GetField("EntityId").GetValue(request);
				XmlElement row = o.Find(name, id);
				if (row == null) throw Organisation.Fault(name + " With Id = " + id + " Does Not Exist");
				row.SetAttribute("statecode", Organisation.ToText(request.GetType().GetField(name + "State").GetValue(request)));
				row.SetAttribute("statuscode", Organisation.ToText(request.GetType().GetField(name + "Status").GetValue(request)));
				o.Save();
				return (Response)Activator.CreateInstance(typeof(CrmService).Assembly.GetType("ComToMSCRM.CrmServices.SetState" + name + "Response"));
			}
			// Any request other than WhoAmI, ExportXml, ImportXml, PublishXml and SetState for
			// letter, email, fax or campaign activity fails here, whereas the real service handles
			// many more request types.
			throw Organisation.Fault("Request " + type + " is not supported");
		}

		/// <summary>
		/// Exports the Entity elements of customizations.xml named in parameterXml; with import
		/// given, replaces them by the import's elements and saves the file.
		/// </summary>
		static string Customizations(Organisation o, string parameterXml, string import)
		{
			string file = Path.Combine(o.Folder, "customizations.xml");
			XmlDocument all = new XmlDocument();
			all.Load(file);
			XmlDocument par = new XmlDocument();
			par.LoadXml(parameterXml);
			XmlDocument imp = null;
			if (import != null)
			{
				imp = new XmlDocument();
				imp.LoadXml(import);
			}
			XmlDocument export = new XmlDocument();
			export.LoadXml("<ImportExportXml><Entities/></ImportExportXml>");
			foreach (XmlNode n in par.SelectNodes("//entities/entity"))
			{
				string name = n.InnerText.Trim().ToLower();
				XmlNode current = all.SelectSingleNode("//Entities/Entity[translate(Name,'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')='" + name + "']");
				if (imp != null)
				{
					XmlNode repl = imp.SelectSingleNode("//Entities/Entity[translate(Name,'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')='" + name + "']");
					if (repl == null) continue;
					XmlNode copy = all.ImportNode(repl, true);
					if (current != null) current.ParentNode.ReplaceChild(copy, current);
					else all.SelectSingleNode("//Entities").AppendChild(copy);
				}
				else if (current != null)
				{
					export.DocumentElement.FirstChild.AppendChild(export.ImportNode(current, true));
				}
			}
			if (imp != null) all.Save(file);
			return export.OuterXml;
		}
	}
}
