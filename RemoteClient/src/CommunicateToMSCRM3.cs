/*
 * Forwards every data and configuration call to one of two backends, an in-process
 * ComToMSCRM.CommunicateToMSCRM3 or a CommunicateToMSCRM3Remote, chosen by the localComm flag. The
 * constructor builds a RemoteClient to read that flag, stores the port, and then runs the
 * LocalCommunication setter, which creates the backend. Each forwarding member checks localComm on
 * every call, so state set through one backend is not seen by the other after a switch. A few
 * members bypass the backends: ConvertDateTime, IsServerReady, IsServerOffline (which goes through
 * rc) and two nested comparers that order entity lists by display name.
 */
using System;
using System.Collections;
using System.Web.Services.Protocols;
using SharedObjects;

namespace RemoteClient
{
	public class CommunicateToMSCRM3
	{
		/// <summary>
		/// Reads or overrides the routing flag taken from the RemoteClient configuration. Setting it
		/// creates the chosen backend when the constructor did not.
		/// </summary>
		public bool LocalCommunication
		{
			get{ return this.localComm; }
			set
			{
				localComm = value;
				// The setter creates only the backend for the new value, and only when that
				// backend is still null. Nothing is ever cleared, so after switching from true to
				// false and back, commLocal is the same instance with whatever state it held. Both
				// port and rc are read here, so they must be set before the first assignment.
				if (localComm && commLocal == null)
					commLocal = new ComToMSCRM.CommunicateToMSCRM3(port);
				else if (!localComm && commRemote == null)
					commRemote = new CommunicateToMSCRM3Remote(port,rc);
			}
		}

		

		/// <summary>
		/// Stays false when reading the configuration fails, which makes the remote backend the
		/// default route.
		/// </summary>
		private bool localComm = false;
		
		/// <summary>
		/// Built by the LocalCommunication setter from port and rc. It holds null until the flag is
		/// first false.
		/// </summary>
		private CommunicateToMSCRM3Remote commRemote = null;

		/// <summary>
		/// Built by the LocalCommunication setter from port alone. It stays null until the flag is
		/// first true.
		/// </summary>
		private ComToMSCRM.CommunicateToMSCRM3 commLocal= null;

		/// <summary>
		/// Public and shared: the remote backend receives this same instance, and IsServerOffline
		/// calls through it directly. It remains null if the RemoteClient constructor throws.
		/// </summary>
		public RemoteClient rc = null;

		/// <summary>
		/// Kept as given, without parsing or checks, so a backend created later by the setter gets
		/// the same value as the first one.
		/// </summary>
		private string port;

		public CommunicateToMSCRM3(string ls_port)
		{
			// Any exception from building RemoteClient is swallowed, leaving localComm false and
			// rc null. Construction then continues on the remote path instead of failing.
			try
			{
				rc = new RemoteClient();
				localComm=rc.useLocalCommunication;
			}
			catch{}
			
			// The LocalCommunication setter creates one of commLocal and commRemote here, and every
			// member below branches on localComm to pick it. Setting it later creates the other one.
			port = ls_port;
			// port must already hold ls_port at this point, because the setter passes it to the
			// backend it builds. Assigning the field's own value is what triggers that creation.
			LocalCommunication = localComm;

		}

		/// <summary>
		/// Reads and writes go to the backend selected at the time of the call. A name set before
		/// switching LocalCommunication is therefore not carried over to the newly created backend.
		/// </summary>
		public string ServerName
		{
			get
			{
				if (localComm) return commLocal.ServerName;
				else return commRemote.ServerName;
			}
			set
			{
				if (localComm) commLocal.ServerName = value;
				else commRemote.ServerName = value;
			}
		}



		/// <summary>
		/// Static and independent of both backends. The standard "s" pattern with the invariant
		/// culture gives year-month-day, a literal T, then hours, minutes and seconds on a 24-hour
		/// clock. Fractional seconds and any time zone or DateTimeKind information are dropped, so
		/// a local and a UTC value with the same clock reading produce the same string.
		/// </summary>
		public static ComToMSCRM.CrmServices.CrmDateTime ConvertDateTime(System.DateTime value)
		{
			ComToMSCRM.CrmServices.CrmDateTime crmdate = new ComToMSCRM.CrmServices.CrmDateTime();
			crmdate.Value = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:s}", value);
			return crmdate;
		}

		


		/// <summary>
		/// No caching here, so each call reaches the selected backend and returns its string
		/// unchanged.
		/// </summary>
		public string getuserid() 
		{
			if (localComm) return commLocal.getuserid();
			else return commRemote.getuserid();
		}

		/// <summary>
		/// Like ServerName and the two properties below, the value lives only in the backend that
		/// is current when it is set.
		/// </summary>
		public string m2mExtraEntityfromDoc
		{
			get
			{
				if (localComm) return commLocal.m2mExtraEntityfromDoc;
				else return commRemote.m2mExtraEntityfromDoc;
			}
			set
			{
				if (localComm) commLocal.m2mExtraEntityfromDoc = value;
				else commRemote.m2mExtraEntityfromDoc = value;
			}
		}
		public string MoreContactsfromDoc
		{
			get
			{
				if (localComm) return commLocal.MoreContactsfromDoc;
				else return commRemote.MoreContactsfromDoc;
			}
			set
			{
				if (localComm) commLocal.MoreContactsfromDoc   = value;
				else commRemote.MoreContactsfromDoc   = value;
			}
		}

		public string MoreContactsTablesfromDoc
		{
			get
			{
				if (localComm) return commLocal.MoreContactsTablesfromDoc;
				else return commRemote.MoreContactsTablesfromDoc;
			}
			set
			{
				if (localComm) commLocal.MoreContactsTablesfromDoc   = value;
				else commRemote.MoreContactsTablesfromDoc   = value;
			}
		}


		


		

		

		public bool IsServerReady()
		{
			// Constant result: neither backend nor rc is consulted, so it says nothing about
			// connectivity.
			return true;
		}
		public bool IsServerOffline
		{
			get
			{
				// Ignores localComm and always asks the remoting service through rc. The answer
				// comes from the server process even in local mode, and rc must have been created
				// by the constructor.
				return  rc.RemoteService.IsServerOffLine();
			}
		}

		public System.Collections.ArrayList RealyAllEntities()
		{
			if (localComm) return commLocal.RealyAllEntities();
			else return  commRemote.RealyAllEntities();
		}

		/// <summary>
		/// Both overloads forward their flags untouched. The one-argument form calls the backend's
		/// own one-argument overload rather than supplying a default for lb_entitiesonly here.
		/// </summary>
		public ArrayList entities (bool lb_showall)
		{
			if (localComm) return commLocal.entities( lb_showall);
			else return commRemote.entities( lb_showall);
		}

		public ArrayList entities (bool lb_showall, bool lb_entitiesonly)
		{
			if (localComm) return commLocal.entities( lb_showall, lb_entitiesonly);
			else return commRemote.entities( lb_showall, lb_entitiesonly);
		}

		public ArrayList ListRelationShips(string a_entity, bool ab_referencesTo)
		{
			if (localComm) return commLocal.ListRelationShips( a_entity,  ab_referencesTo);
			else return commRemote.ListRelationShips( a_entity,  ab_referencesTo);
		}


		public ArrayList entityattributes (string a_entity)
		{
			if (localComm) return commLocal.entityattributes( a_entity);
			else return commRemote.entityattributes( a_entity);
		}

		public ArrayList savedquery (string as_entity, string as_orgname)
		{
			if (localComm) return commLocal.savedquery( as_entity,  as_orgname);
			else return commRemote.savedquery( as_entity,  as_orgname);
		}

		public ArrayList userquery (string as_entity)
		{
			if (localComm) return commLocal.userquery( as_entity);
			else return commRemote.userquery( as_entity);
		}

		/// <summary>
		/// Casts both objects to SharedObjects.entity, so sorting a list that holds any other type
		/// throws InvalidCastException. String.Compare without options is culture-sensitive and
		/// case-sensitive, and a null Displayname sorts before any text.
		/// </summary>
		public class StringComparerClass : IComparer
		{
			public int Compare(object x, object y)
			{
				SharedObjects.entity s1 = (SharedObjects.entity)x;
				SharedObjects.entity s2 = (SharedObjects.entity)y;
				return String.Compare(s1.Displayname, s2.Displayname);
			}
		}

		/// <summary>
		/// Same scheme as StringComparerClass, but for SharedObjects.entityattributes items, keyed
		/// on DisplayName.
		/// </summary>
		public class StringComparerClass2 : IComparer
		{
			public int Compare(object x, object y)
			{
				SharedObjects.entityattributes s1 = (SharedObjects.entityattributes)x;
				SharedObjects.entityattributes s2 = (SharedObjects.entityattributes)y;
				return String.Compare(s1.DisplayName, s2.DisplayName);
			}
		}

		/// <summary>
		/// The fetch XML text is passed through unchanged, and the returned string comes straight
		/// from the backend.
		/// </summary>
		public string f_fetchxml_direct(string as_fetchxml)
		{
			if (localComm) return commLocal.f_fetchxml_direct( as_fetchxml );
			else return commRemote.f_fetchxml_direct( as_fetchxml );

		}
		
		/// <summary>
		/// All six arguments keep their order when forwarded. The branch only picks the receiver,
		/// so both backends must accept the same parameter list.
		/// </summary>
		public string f_FetchXML(
			string as_name,
			string as_columnsXML,
			string as_additionalcondition,
			string as_entity,
			bool ab_and,
			string as_searchname)
		{
			if (localComm) return commLocal.f_FetchXML(
				 as_name,
				 as_columnsXML,
				 as_additionalcondition,
				 as_entity,
				 ab_and,
				 as_searchname);
			else return commRemote.f_FetchXML( 
				as_name,
				as_columnsXML,
				as_additionalcondition,
				as_entity,
				ab_and,
				as_searchname);
		
		}

		/// <summary>
		/// Extends f_FetchXML's parameter list with ab_searchname and as_additionallinks, again
		/// forwarded in the same order.
		/// </summary>
		public string f_FetchXML_with_links(
			string as_name,
			string as_columnsXML,
			string as_additionalcondition,
			string as_entity,
			bool ab_and,
			string as_searchname,
			bool ab_searchname,
			string as_additionallinks)
		{
			if (localComm) return commLocal.f_FetchXML_with_links( 
				as_name,
				as_columnsXML,
				as_additionalcondition,
				as_entity,
				ab_and,
				as_searchname,
				ab_searchname,
				as_additionallinks);
			else return commRemote.f_FetchXML_with_links( 
				as_name,
				as_columnsXML,
				as_additionalcondition,
				as_entity,
				ab_and,
				as_searchname,
				ab_searchname,
				as_additionallinks);
		
		}


		public string f_Fetch_CurrentUser(string as_columnsXML)
		{
			if (localComm) return commLocal.f_Fetch_CurrentUser( as_columnsXML);
			else return commRemote.f_Fetch_CurrentUser( as_columnsXML);
		}

		public int f_GetEntityNumber(string as_entity)
		{
			if (localComm) return commLocal.f_GetEntityNumber( as_entity);
			else return commRemote.f_GetEntityNumber( as_entity);
		}


		public void f_campaign_status()
		{
			if (localComm) commLocal.f_campaign_status( );
			else commRemote.f_campaign_status( );
		}

		/// <summary>
		/// Both arguments are forwarded by reference, so any value the chosen backend writes to
		/// them reaches the caller, along with the returned int.
		/// </summary>
		public int f_License_Count(ref string as_bu, ref int ai_anzahl)
		{
			if (localComm) return commLocal.f_License_Count( ref as_bu, ref ai_anzahl);
			else return commRemote.f_License_Count( ref as_bu, ref ai_anzahl);
		}

		public string f_DeleteActivity(string as_ActivityGuid, string as_EntityName)
		{
			if (localComm) return commLocal.f_DeleteActivity(as_ActivityGuid,  as_EntityName);
			else return commRemote.f_DeleteActivity(as_ActivityGuid, as_EntityName);
		}

		/// <summary>
		/// Nine arguments are forwarded in declaration order. There is no validation here, so empty
		/// or null GUID strings reach the backend as they are.
		/// </summary>
		public string f_CreateActivity(string subject,
			string description,
			string aRegardingType,
			string strRegardingGUID,
			string as_activitytype,
			string as_location,
			bool ab_CloseActivity,
			string as_uploadfile,
			bool ab_outgoing
			)
		{
			if (localComm) return commLocal.f_CreateActivity( subject, description,
				 aRegardingType, strRegardingGUID, as_activitytype,
				 as_location,
				 ab_CloseActivity,
				 as_uploadfile,
				 ab_outgoing);
			else return commRemote.f_CreateActivity( subject, description,
				 aRegardingType, strRegardingGUID, as_activitytype,
				 as_location,
				 ab_CloseActivity,
				 as_uploadfile,
				 ab_outgoing);
		}

		/// <summary>
		/// This and the e-mail and fax variants below take the regarding GUID before the regarding
		/// type, the reverse of f_CreateActivity's order. Callers moving between them must reorder
		/// those arguments.
		/// </summary>
		public string f_CreateLetterActivity(
			string as_subject, 
			string as_description, 
			string RegardingGUID, 
			string RegardingType, 
			string as_location, 
			bool boolCloseActivity,
			string strfilename,
			bool ab_outgoing
			)
		{
			if (localComm) return commLocal.f_CreateLetterActivity( as_subject,  as_description,  RegardingGUID,  RegardingType,  as_location, 
				boolCloseActivity, strfilename, ab_outgoing);
			else  return commRemote.f_CreateLetterActivity( as_subject,  as_description,  RegardingGUID,  RegardingType,  as_location, 
				boolCloseActivity, strfilename, ab_outgoing);
		}

		/// <summary>
		/// Differs from the letter and fax variants only by the extra as_to argument, appended
		/// last.
		/// </summary>
		public string f_CreateEmailActivity(
			string as_subject, 
			string as_description, 
			string RegardingGUID, 
			string RegardingType, 
			string as_location, 
			bool boolCloseActivity,
			string strfilename,
			bool ab_outgoing,
			string as_to
			)
		{
			if (localComm)  return commLocal.f_CreateEmailActivity( as_subject, as_description, RegardingGUID, RegardingType, as_location, 
				boolCloseActivity, strfilename, ab_outgoing, as_to);
			else return commRemote.f_CreateEmailActivity( as_subject, as_description, RegardingGUID, RegardingType, as_location, 
				boolCloseActivity, strfilename, ab_outgoing, as_to);
		}

		public string f_CreateFaxActivity(
			string as_subject, 
			string as_description, 
			string RegardingGUID, 
			string RegardingType, 
			string as_location, 
			bool boolCloseActivity,
			string strfilename,
			bool ab_outgoing)
		{
			if (localComm) return commLocal.f_CreateFaxActivity( as_subject,  as_description,  RegardingGUID,  RegardingType,  as_location, 
				boolCloseActivity,  strfilename, ab_outgoing);
			else return commRemote.f_CreateFaxActivity( as_subject,  as_description,  RegardingGUID,  RegardingType,  as_location, 
				boolCloseActivity,  strfilename, ab_outgoing);
		}


		public string f_CreateNoteforActivity(string as_parentGUID, string as_filename, string as_parentEntity, string as_oldNoteID, string as_notetext)
		{
			if (localComm) return commLocal.f_CreateNoteforActivity( as_parentGUID,  as_filename,  as_parentEntity,  as_oldNoteID,  as_notetext);
			else return commRemote.f_CreateNoteforActivity( as_parentGUID,  as_filename,  as_parentEntity,  as_oldNoteID,  as_notetext);
		}

		

		public void f_deleteNote(string as_NodeId)
		{
			if (localComm) commLocal.f_deleteNote( as_NodeId);
			else commRemote.f_deleteNote( as_NodeId);
		}

		/// <summary>
		/// Returns nothing, so the caller learns of a failure only through an exception from the
		/// backend, which this method does not catch.
		/// </summary>
		public void f_UploadAttachment(string as_filename, string as_parentEntity, string as_parentGUID, string as_NoteID)
		{
			if (localComm) commLocal.f_UploadAttachment( as_filename, as_parentEntity, as_parentGUID, as_NoteID);
			else commRemote.f_UploadAttachment( as_filename, as_parentEntity, as_parentGUID, as_NoteID);
		}

		public string f_DeleteDirectory(string as_dir)
		{
			if (localComm) return commLocal.f_DeleteDirectory( as_dir);
			else return commRemote.f_DeleteDirectory( as_dir);
		}

		public string f_DeleteFile(string as_file)
		{
			if (localComm) return commLocal.f_DeleteFile( as_file);
			else return commRemote.f_DeleteFile( as_file);
		}

		/// <summary>
		/// Unlike IsServerOffline, this follows localComm, so it reaches commLocal in local mode.
		/// </summary>
		public string pingWebServices()
		{
			if (localComm) return commLocal.pingWebServices();
			else return commRemote.pingWebServices();
		}

		/// <summary>
		/// The two ArrayLists are passed as the same references, so any change the backend makes to
		/// them is visible to the caller.
		/// </summary>
		public string f_UploadDocumentsToSharePoint(
			string fileName, 
			string strDocumentLibrary,
			ArrayList ItemName,
			ArrayList ItemValue,
			bool Overwrite,
			string Site)
		{
			if (localComm) return commLocal.f_UploadDocumentsToSharePoint( fileName, strDocumentLibrary, ItemName, ItemValue, Overwrite, Site);
			else return commRemote.f_UploadDocumentsToSharePoint( fileName, strDocumentLibrary, ItemName, ItemValue, Overwrite, Site);
		}


		public string f_GetSPSTemplatesSite()
		{
			if (localComm) return commLocal.f_GetSPSTemplatesSite( );
			else return commRemote.f_GetSPSTemplatesSite( );
		}

		public string f_GetSPSSite(string as_type)
		{
			if (localComm) return commLocal.f_GetSPSSite(as_type);
			else return commRemote.f_GetSPSSite( as_type);
		}


		public string f_GetSPSFolder(string as_type, string as_guid)
		{
			if (localComm) return commLocal.f_GetSPSFolder(as_type, as_guid);
			else return commRemote.f_GetSPSFolder(as_type, as_guid);
		}

		public string f_GetSPSSaveLocation(string as_type, string as_guid, string as_filename)
		{
			if (localComm) return commLocal.f_GetSPSSaveLocation(as_type, as_guid, as_filename );
			else return commRemote.f_GetSPSSaveLocation(as_type, as_guid, as_filename );
		}
		
		public string f_GetWebConfigEntry(string as_Name)
		{
			if (localComm) return commLocal.f_GetWebConfigEntry(as_Name);
			else return commRemote.f_GetWebConfigEntry(as_Name);
		}

		public string f_UseSPS()
		{
			if (localComm) return commLocal.f_UseSPS();
			else return commRemote.f_UseSPS();
		}

		public string GetServerVersion()
		{
			if (localComm) return commLocal.GetServerVersion();
			else return commRemote.GetServerVersion();
		}

		public string f_UseSPSforDocuments()
		{
			if (localComm) return commLocal.f_UseSPSforDocuments();
			else return commRemote.f_UseSPSforDocuments();
		}

		public string f_GetSPSTemplatesFolderName()
		{
			if (localComm) return commLocal.f_GetSPSTemplatesFolderName();
			else return commRemote.f_GetSPSTemplatesFolderName();
		}

		public string f_GetSPSServerName()
		{
			if (localComm) return commLocal.f_GetSPSServerName();
			else return commRemote.f_GetSPSServerName();
		}

		/// <summary>
		/// Overload with template and site options. The one-argument form below forwards to the
		/// backend's one-argument overload instead of filling in defaults here.
		/// </summary>
		public string f_CreateDirectory(
			string as_dir,
			bool  ab_Templates,
			string Site)
		{
			if (localComm) return commLocal.f_CreateDirectory(as_dir,ab_Templates,Site );
			else return commRemote.f_CreateDirectory(as_dir,ab_Templates,Site);
		}


		public string f_CreateDirectory(string as_dir)
		{
			if (localComm) return commLocal.f_CreateDirectory(as_dir);
			else return commRemote.f_CreateDirectory(as_dir);
		}



		public string[] f_GetDirectories(string as_type)
		{
			if (localComm) return commLocal.f_GetDirectories(as_type);
			else return commRemote.f_GetDirectories(as_type);
		}

		

		public string f_GetWebVerz()
		{
			if (localComm) return commLocal.f_GetWebVerz();
			else return commRemote.f_GetWebVerz();
		}

		public string[] f_GetNamesToCut()
		{
			if (localComm) return commLocal.f_GetNamesToCut();
			else return commRemote.f_GetNamesToCut();
		}

		public string[] f_GetReplaceSpecialChars()
		{
			if (localComm) return commLocal.f_GetReplaceSpecialChars();
			else return commRemote.f_GetReplaceSpecialChars();
		}

		public string[] f_GetM2MList()
		{
			if (localComm) return commLocal.f_GetM2MList();
			else return commRemote.f_GetM2MList();
		}

		public string f_GetEntitiesExtraCurve()
		{
			if (localComm) return commLocal.f_GetEntitiesExtraCurve();
			else return commRemote.f_GetEntitiesExtraCurve();
		}

		public string f_GetEntitiesExtra()
		{
			if (localComm) return commLocal.f_GetEntitiesExtra();
			else return commRemote.f_GetEntitiesExtra();
		}

		/// <summary>
		/// Both strings are forwarded in order, and the array the backend returns is handed back
		/// directly.
		/// </summary>
		public string[] f_GetFiles(string as_directory,string as_site)
		{
			if (localComm) return commLocal.f_GetFiles(as_directory,as_site);
			else return commRemote.f_GetFiles(as_directory,as_site);
		}


		


		/// <summary>
		/// Chosen by overload resolution on the argument's static type. A SoapException held in a
		/// variable typed Exception goes to the overload below instead.
		/// </summary>
		public  void f_Error(SoapException e,string strParameter1,string strParameter2,string strFehler)
		{
            if (localComm) commLocal.f_Error(e,strParameter1,strParameter2,strFehler);
			else commRemote.f_Error(e,strParameter1,strParameter2,strFehler);

		}
		/// <summary>
		/// Catch-all overload for any Exception. Both overloads forward all four arguments
		/// unchanged to the selected backend.
		/// </summary>
		public void f_Error(Exception e, string strParameter1,string strParameter2,string strFehler)
		{
            if (localComm) commLocal.f_Error(e,strParameter1,strParameter2,strFehler);
			else commRemote.f_Error(e,strParameter1,strParameter2,strFehler);
		}


		/// <summary>
		/// Eleven arguments are forwarded in declaration order. A change to this list must be made
		/// in both backend calls and in both backends.
		/// </summary>
		public string f_CreateFreeDocument(string as_subject
			,string as_text
			,string as_desc
			,string as_archat
			,string as_archtill
			,string as_folder
			,bool   as_taxrel
			,int    as_deleteorarchive
			, string as_entityreturntype
			, string as_id
			, string as_location)
		{
			if (localComm) return commLocal.f_CreateFreeDocument( as_subject
				,as_text,  as_desc,  as_archat,  as_archtill,  as_folder,  as_taxrel,  as_deleteorarchive,  as_entityreturntype,  as_id,  as_location);
			else return commRemote.f_CreateFreeDocument( as_subject
				,as_text,  as_desc,  as_archat,  as_archtill,  as_folder,  as_taxrel,  as_deleteorarchive,  as_entityreturntype,  as_id,  as_location);

		}

		/// <summary>
		/// The fetch XML argument goes through unchanged, and the backend's string result is
		/// returned as it is.
		/// </summary>
		public string f_GetFreeDocAttributes(string _fetchxml)
		{
			if (localComm) return commLocal.f_GetFreeDocAttributes(_fetchxml);
			else return commRemote.f_GetFreeDocAttributes(_fetchxml);
		}

		
	}
}
