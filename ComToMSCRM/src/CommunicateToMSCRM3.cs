/*
 * Wraps the inherited CRM connection and adds calls for settings, metadata, queries, activities,
 * notes, template folders and SharePoint. Settings come from the web.config in the folder that the
 * registry value path names, read through WebConfigurationReader, so each settings call reloads
 * that file. The constructor checks that the web.config version equals this assembly's
 * major.minor, then takes LoginCorrect from the text getuserid returns. Once ServerName is set,
 * the two service URLs point to the new host. Letter-like activities go through f_SaveActivity,
 * which creates the record and then, when asked, runs a set-state request on the new id. Several
 * file, folder and SharePoint helpers return the exception message instead of throwing.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;
using ALVORIA.ConfigurationManagement;
using ComToMSCRM.CrmServices;
using ComToMSCRM.SharePoint;

namespace ComToMSCRM
{
	/// <summary>
	/// The online connection to the CRM server, for the word-processor add-in and the remoting
	/// server. The CRM calls of the fetch designer (crm_access) are inherited.
	/// </summary>
	public class CommunicateToMSCRM3 : DalroRo.crm_access
	{
		/// <summary>
		/// Registry subkey that holds the servername and path values; the ServerName setter also
		/// writes servername here.
		/// </summary>
		private const string settingsKey = "Software\\ALVORIA EDV-Systeme\\CRMMailMerge";

		public delegate void LoginChanged();
		public delegate void VersionEvent(string version);
		/// <summary>
		/// Raised by the ServerName setter after both service URLs have been changed.
		/// </summary>
		public event LoginChanged OnLoginChange;
		/// <summary>
		/// Raised by pingWebServices when the WhoAmI request throws, before the exception is
		/// rethrown.
		/// </summary>
		public event LoginChanged OnLoginFailed;
		/// <summary>
		/// Raised by pingWebServices with the web.config version when it equals this assembly's
		/// major.minor; otherwise OnInvalidVersion is raised instead.
		/// </summary>
		public event VersionEvent OnValidVersion;
		public event VersionEvent OnInvalidVersion;

		/// <summary>
		/// Kept so that the ServerName setter can rebuild both URLs from the host and istrPort.
		/// </summary>
		private string istrServerName;
		private string istrPort;
		/// <summary>
		/// Set only in the constructor; a later ServerName change does not recompute it.
		/// </summary>
		private bool ib_LoginCorrect = false;

		/// <summary>
		/// Public field that callers fill; f_campaign_status reads it as the GUID of a campaign
		/// activity.
		/// </summary>
		public string m2mExtraEntityfromDoc = "";
		public string MoreContactsfromDoc = "";
		public string MoreContactsTablesfromDoc = "";

		/// <summary>
		/// Connects with the default credentials to servername (HKCU, else HKLM) on ls_port.
		/// </summary>
		public CommunicateToMSCRM3(string ls_port) : base(ReadServerName() + ":" + ls_port, "", "", "")
		{
			// The base call has already used ReadServerName for its URL; the name is read again
			// here so that ServerName can return it.
			istrServerName = ReadServerName();
			istrPort = ls_port;
			Version v = Assembly.GetExecutingAssembly().GetName().Version;
			string version = GetServerVersion();
			// Example: an assembly version 3.0.x.y gives "3.0", so a web.config version "3.0"
			// passes, while "3.1" or a missing entry ("") throws IncompatibleException before any
			// login check.
			if (version != v.Major + "." + v.Minor)
			{
				throw new IncompatibleException("Server version " + version + " does not fit client version " + v.Major + "." + v.Minor);
			}
			// getuserid reports failure by an "ERROR:" prefix in its text rather than by an
			// exception, so the login state is judged from that prefix.
			ib_LoginCorrect = !getuserid().StartsWith("ERROR:");
			if (ib_LoginCorrect)
			{
				// The entity list is loaded only after a good login, and its result is not kept
				// here.
				entities(true);
			}
		}

		/// <summary>
		/// Static, so it can run inside the base-constructor argument before the instance exists.
		/// An empty current-user value falls back to the machine value, and null becomes "", in
		/// which case the base address is ":" followed by the port.
		/// </summary>
		private static string ReadServerName()
		{
			string server = RegistryController.ReadRegistryKey("servername", settingsKey);
			if (server == null || server == "")
			{
				server = RegistryController.ReadRegistryKeyLM("servername", settingsKey);
			}
			return server == null ? "" : server;
		}

		public bool LoginCorrect
		{
			get { return ib_LoginCorrect; }
		}

		/// <summary>
		/// The server name in use; setting it stores it in HKCU, connects to it and raises
		/// OnLoginChange.
		/// </summary>
		public string ServerName
		{
			get { return istrServerName; }
			set
			{
				istrServerName = value;
				RegistryController.WriteRegistryKey("servername", value, settingsKey);
				// The host is joined with istrPort, the port given to the constructor, into both
				// the CRM service address and the metadata service address.
				Iservice.Url = "http://" + value + ":" + istrPort + "/mscrmservices/2006/crmservice.asmx";
				IMservice.Url = "http://" + value + ":" + istrPort + "/mscrmservices/2006/metadataservice.asmx";
				if (OnLoginChange != null) OnLoginChange();
			}
		}

		//------------------------------------------------------------------------------------------------
		// settings
		//------------------------------------------------------------------------------------------------

		public string f_GetWebVerz()
		{
			// Comes only from the machine-level value; when it is null the result is "", and
			// GetEntry then looks for "\web.config" in the root of the current drive.
			string path = RegistryController.ReadRegistryKeyLM("path", settingsKey);
			return path == null ? "" : path;
		}

		/// <summary>
		/// Each call loads web.config again; a missing file or key gives "" rather than an
		/// exception.
		/// </summary>
		public string f_GetWebConfigEntry(string as_Name)
		{
			return WebConfigurationReader.GetEntry(f_GetWebVerz(), as_Name);
		}

		/// <summary>
		/// Splits a semicolon-separated setting: "a;b" gives {"a","b"}, and an empty or missing
		/// entry gives an empty array rather than {""}.
		/// </summary>
		private string[] f_GetList(string as_Name)
		{
			return WebConfigurationReader.GetList(f_GetWebVerz(), as_Name);
		}

		public string[] f_GetNamesToCut() { return f_GetList("namestocut"); }
		public string[] f_GetReplaceSpecialChars() { return f_GetList("replacespecialchars"); }
		public string[] f_GetM2MList() { return f_GetList("m2mlist"); }
		public string[] f_GetAdditionalEntities() { return f_GetList("additionalentities"); }
		public string[] f_GetEntitiesDontShow() { return f_GetList("entitiesdontshow"); }
		public string f_GetEntitiesExtra() { return f_GetWebConfigEntry("entitiesextra"); }
		public string f_GetEntitiesExtraCurve() { return f_GetWebConfigEntry("entitiesextracurve"); }
		/// <summary>
		/// The constructor and pingWebServices compare this value with the assembly's major.minor.
		/// </summary>
		public string GetServerVersion() { return f_GetWebConfigEntry("version"); }
		public string f_UseSPS() { return f_GetWebConfigEntry("usesps"); }
		public string f_UseSPSforDocuments() { return f_GetWebConfigEntry("usespsfordocuments"); }
		public string f_GetSPSServerName() { return f_GetWebConfigEntry("spsservername"); }
		public string f_GetSPSTemplatesSite() { return f_GetWebConfigEntry("spstemplatessite"); }
		public string f_GetSPSTemplatesFolderName() { return f_GetWebConfigEntry("spstemplatesfoldername"); }

		//------------------------------------------------------------------------------------------------
		// metadata
		//------------------------------------------------------------------------------------------------

		public ArrayList RealyAllEntities()
		{
			// Same as entities(true): every entity, with neither entitiesdontshow nor
			// additionalentities applied.
			return entities(true);
		}

		/// <summary>
		/// entities(lb_showall) without those of entitiesdontshow, and unless lb_entitiesonly the
		/// additionalentities, taken from all entities.
		/// </summary>
		public ArrayList entities(bool lb_showall, bool lb_entitiesonly)
		{
			// all is always fetched because additional entities are taken from the full list, even
			// when lb_showall narrows list.
			ArrayList all = entities(true);
			ArrayList list = lb_showall ? all : entities(false);
			// Names are compared as exact, case-sensitive strings through ArrayList.Contains.
			ArrayList dontshow = new ArrayList(f_GetEntitiesDontShow());
			ArrayList result = new ArrayList();
			foreach (SharedObjects.entity e in list)
			{
				if (!dontshow.Contains(e.Name)) result.Add(e);
			}
			if (!lb_entitiesonly)
			{
				ArrayList additional = new ArrayList(f_GetAdditionalEntities());
				foreach (SharedObjects.entity e in all)
				{
					// An entity named in both settings is removed by the first loop and added back
					// here. When lb_showall is true, list and all are the same ArrayList, so an
					// entity already kept is found by Contains and is not added twice.
					if (additional.Contains(e.Name) && !result.Contains(e)) result.Add(e);
				}
			}
			return result;
		}

		/// <summary>
		/// Linear search by exact name that returns -1 when nothing matches; int.Parse throws when
		/// ObjectTypeCode is not numeric.
		/// </summary>
		public int f_GetEntityNumber(string as_entity)
		{
			foreach (SharedObjects.entity e in entities(true))
			{
				if (e.Name == as_entity) return int.Parse(e.ObjectTypeCode);
			}
			return -1;
		}

		/// <summary>
		/// Sends the FetchXML and returns the result rows; the child elements of each row are the
		/// requested attributes, read with f_Value.
		/// </summary>
		private XmlNodeList f_Results(string fetchxml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Iservice.Fetch(fetchxml));
			return doc.SelectNodes("/resultset/result");
		}

		/// <summary>
		/// Returns null, not "", when the row has no child element of that name.
		/// </summary>
		private static string f_Value(XmlNode result, string name)
		{
			XmlNode n = result.SelectSingleNode(name);
			return n == null ? null : n.InnerText;
		}

		/// <summary>
		/// Escapes &lt;, &gt;, &amp;, " and ' so that the value can sit inside a single-quoted XML
		/// attribute.
		/// </summary>
		private static string f_Escape(string value)
		{
			return System.Security.SecurityElement.Escape(value);
		}

		/// <summary>The system views of the entity (as_orgname is not needed here).</summary>
		public ArrayList savedquery(string as_entity, string as_orgname)
		{
			ArrayList list = new ArrayList();
			// The condition filters on returnedtypecode, so the entity name is first turned into
			// its object type code; an unknown name puts -1 into the query.
			string fetch = "<fetch mapping='logical'><entity name='savedquery'><attribute name='name'/><attribute name='layoutxml'/>"
				+ "<filter type='and'><condition attribute='returnedtypecode' operator='eq' value='" + f_GetEntityNumber(as_entity) + "'/></filter></entity></fetch>";
			foreach (XmlNode r in f_Results(fetch))
			{
				SharedObjects.savedquery_list sq = new SharedObjects.savedquery_list();
				sq.Name = f_Value(r, "name");
				sq.LayoutXML = f_Value(r, "layoutxml");
				list.Add(sq);
			}
			return list;
		}

		/// <summary>The personal views of the entity.</summary>
		public ArrayList userquery(string as_entity)
		{
			ArrayList list = new ArrayList();
			// Filters on querytype 0 together with returnedtypecode, which here is compared with
			// the escaped entity name.
			string fetch = "<fetch mapping='logical'><entity name='userquery'><attribute name='userqueryid'/><attribute name='name'/><attribute name='fetchxml'/>"
				+ "<attribute name='layoutxml'/><attribute name='returnedtypecode'/><filter type='and'><condition attribute='querytype' operator='eq' value='0'/>"
				+ "<condition attribute='returnedtypecode' operator='eq' value='" + f_Escape(as_entity) + "'/></filter></entity></fetch>";
			foreach (XmlNode r in f_Results(fetch))
			{
				SharedObjects.userquery_list uq = new SharedObjects.userquery_list();
				uq.userqueryid = f_Value(r, "userqueryid");
				uq.Name = f_Value(r, "name");
				uq.FetchXML = f_Value(r, "fetchxml");
				uq.LayoutXML = f_Value(r, "layoutxml");
				uq.returnedtypecode = f_Value(r, "returnedtypecode");
				list.Add(uq);
			}
			return list;
		}

		//------------------------------------------------------------------------------------------------
		// queries
		//------------------------------------------------------------------------------------------------

		public string f_FetchXML(string as_name, string as_columnsXML, string as_additionalcondition, string as_entity, bool ab_and, string as_searchname)
		{
			// ab_searchname is derived as as_searchname != "", so an empty search attribute adds
			// no name condition.
			return f_FetchXML(as_name, as_columnsXML, as_additionalcondition, as_entity, ab_and, as_searchname, as_searchname != "");
		}

		public string f_Fetch_CurrentUser(string as_columnsXML)
		{
			// The eq-userid condition restricts the systemuser rows to the calling user;
			// f_getAttributes supplies the attribute elements from as_columnsXML.
			return Iservice.Fetch("<fetch mapping='logical'><entity name='systemuser'>" + f_getAttributes(as_columnsXML)
				+ "<filter type='and'><condition attribute='systemuserid' operator='eq-userid'/></filter></entity></fetch>");
		}

		/// <summary>
		/// as_bu = the current user's business unit, ai_anzahl = its enabled users; -1, "" and 0
		/// when CRM cannot answer.
		/// </summary>
		public int f_License_Count(ref string as_bu, ref int ai_anzahl)
		{
			try
			{
				// The business unit id from WhoAmI drives two fetches: the unit's name and its
				// systemusers with isdisabled 0. Example: 12 such users give ai_anzahl 12 and a
				// return of 12. Any exception resets both outputs and returns -1.
				WhoAmIResponse who = (WhoAmIResponse)Iservice.Execute(new WhoAmIRequest());
				string bu = who.BusinessUnitId.ToString();
				XmlNodeList unit = f_Results("<fetch mapping='logical'><entity name='businessunit'><attribute name='name'/>"
					+ "<filter type='and'><condition attribute='businessunitid' operator='eq' value='" + bu + "'/></filter></entity></fetch>");
				XmlNodeList users = f_Results("<fetch mapping='logical'><entity name='systemuser'><attribute name='systemuserid'/>"
					+ "<filter type='and'><condition attribute='businessunitid' operator='eq' value='" + bu + "'/>"
					+ "<condition attribute='isdisabled' operator='eq' value='0'/></filter></entity></fetch>");
				// When no unit row comes back, as_bu is left empty instead of throwing.
				as_bu = unit.Count > 0 ? f_Value(unit[0], "name") : "";
				ai_anzahl = users.Count;
				return ai_anzahl;
			}
			catch (Exception)
			{
				as_bu = "";
				ai_anzahl = 0;
				return -1;
			}
		}

		//------------------------------------------------------------------------------------------------
		// activities
		//------------------------------------------------------------------------------------------------

		private activityparty f_Party(string as_type, string as_guid)
		{
			// new Guid throws FormatException on a malformed string, and the exception reaches the
			// caller.
			activityparty party = new activityparty();
			party.partyid = new Lookup();
			party.partyid.type = as_type;
			party.partyid.Value = new Guid(as_guid);
			return party;
		}

		/// <summary>
		/// Fills a letter, email or fax like f_CreateLetterActivity does, creates it and, when
		/// close is given, sets its state with that request; returns the id.
		/// </summary>
		private string f_SaveActivity(activitypointer activity, string as_subject, string as_description, string RegardingGUID, string RegardingType, bool ab_outgoing, string as_to, Request close)
		{
			// The user's id serves as owner and as the user side of the party pair. It is parsed
			// as a Guid, so an "ERROR:" result from getuserid throws here.
			string userguid = getuserid();
			activity.subject = as_subject;
			activity.description = as_description;
			activity.regardingobjectid = new Lookup();
			activity.regardingobjectid.Value = new Guid(RegardingGUID);
			activity.regardingobjectid.type = RegardingType;
			activity.ownerid = new Owner();
			activity.ownerid.Value = new Guid(userguid);
			activity.ownerid.type = EntityName.systemuser.ToString();
			activity.directioncode = new CrmBoolean();
			activity.directioncode.Value = ab_outgoing;
			activityparty user = f_Party(EntityName.systemuser.ToString(), userguid);
			activityparty other = f_Party(RegardingType, RegardingGUID);
			other.addressused = as_to;
			// Outgoing: from is the user and to is the regarding record; incoming swaps them. Only
			// the regarding party carries as_to as addressused.
			activity.from = new activityparty[] { ab_outgoing ? user : other };
			activity.to = new activityparty[] { ab_outgoing ? other : user };
			if (close != null)
			{
				// Set only when the activity will be closed, to midnight of today in ISO-like
				// text.
				activity.actualend = new CrmDateTime();
				activity.actualend.Value = DateTime.Today.ToString("yyyy-MM-ddTHH:mm:ss");
			}
			// Create must come first, because the set-state request needs the new id.
			Guid id = Iservice.Create(activity);
			if (close != null)
			{
				// close is typed as Request, so EntityId is reached by reflection. The concrete
				// request must have a public field of that name; otherwise GetField returns null
				// and this line throws NullReferenceException.
				close.GetType().GetField("EntityId").SetValue(close, id);
				Iservice.Execute(close);
			}
			return id.ToString();
		}

		public string f_CreateEmailActivity(string as_subject, string as_description, string RegardingGUID, string RegardingType, string as_location, bool boolCloseActivity, string strfilename, bool ab_outgoing, string as_to)
		{
			// The request is built on every call, with state Completed and status -1, but is
			// passed on only when boolCloseActivity is true.
			SetStateEmailRequest close = new SetStateEmailRequest();
			close.EmailState = EmailState.Completed;
			close.EmailStatus = -1;
			return f_SaveActivity(new email(), as_subject, as_description, RegardingGUID, RegardingType, ab_outgoing, as_to, boolCloseActivity ? close : null);
		}

		public string f_CreateFaxActivity(string as_subject, string as_description, string RegardingGUID, string RegardingType, string as_location, bool boolCloseActivity, string strfilename, bool ab_outgoing)
		{
			SetStateFaxRequest close = new SetStateFaxRequest();
			close.FaxState = FaxState.Completed;
			close.FaxStatus = -1;
			// Fax passes null for as_to, so the regarding party gets no addressused.
			return f_SaveActivity(new fax(), as_subject, as_description, RegardingGUID, RegardingType, ab_outgoing, null, boolCloseActivity ? close : null);
		}

		/// <summary>
		/// Creates a letter, email or fax; as_uploadfile, when given, is attached as a note.
		/// </summary>
		public string f_CreateActivity(string subject, string description, string aRegardingType, string strRegardingGUID, string as_activitytype, string as_location, bool ab_CloseActivity, string as_uploadfile, bool ab_outgoing)
		{
			// Any other activity type leaves id as "", so no note is created and "" is returned.
			string id = "";
			switch (as_activitytype)
			{
				case "letter":
					// The type and GUID arrive as (type, guid) but are passed on as (guid, type).
					id = f_CreateLetterActivity(subject, description, strRegardingGUID, aRegardingType, as_location, ab_CloseActivity, as_uploadfile, ab_outgoing);
					break;
				case "email":
					id = f_CreateEmailActivity(subject, description, strRegardingGUID, aRegardingType, as_location, ab_CloseActivity, as_uploadfile, ab_outgoing, "");
					break;
				case "fax":
					id = f_CreateFaxActivity(subject, description, strRegardingGUID, aRegardingType, as_location, ab_CloseActivity, as_uploadfile, ab_outgoing);
					break;
			}
			if (id != "" && as_uploadfile != null && as_uploadfile != "")
			{
				// The note hangs off the new activity, with as_activitytype as its parent entity
				// name and the subject as its text.
				f_CreateNoteforActivity(id, as_uploadfile, as_activitytype, "", subject);
			}
			return id;
		}

		public string f_DeleteActivity(string as_ActivityGuid, string as_EntityName)
		{
			try
			{
				// Returns "" on success and the exception message on any failure, including a
				// malformed GUID.
				Iservice.Delete(as_EntityName, new Guid(as_ActivityGuid));
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>Completes the campaign activity whose id m2mExtraEntityfromDoc holds.</summary>
		public void f_campaign_status()
		{
			// Without a stored id there is nothing to complete; a string that is not a GUID throws
			// FormatException.
			if (m2mExtraEntityfromDoc == null || m2mExtraEntityfromDoc == "") return;
			SetStateCampaignActivityRequest req = new SetStateCampaignActivityRequest();
			req.EntityId = new Guid(m2mExtraEntityfromDoc);
			req.CampaignActivityState = CampaignActivityState.Completed;
			req.CampaignActivityStatus = -1;
			Iservice.Execute(req);
		}

		//------------------------------------------------------------------------------------------------
		// notes
		//------------------------------------------------------------------------------------------------

		private void f_Attach(annotation note, string as_filename)
		{
			// The whole file is read into memory and stored Base64-encoded, while filesize keeps
			// the raw byte count; a 3000-byte file gives a 4000-character body.
			byte[] data = File.ReadAllBytes(as_filename);
			note.isdocument = new CrmBoolean();
			note.isdocument.Value = true;
			note.filename = Path.GetFileName(as_filename);
			note.mimetype = "application/octet-stream";
			note.documentbody = Convert.ToBase64String(data);
			note.filesize = new CrmNumber();
			note.filesize.Value = data.Length;
		}

		/// <summary>
		/// Creates a note on the parent (after deleting as_oldNoteID when given), with the file
		/// as attachment when as_filename is given; returns the note's id.
		/// </summary>
		public string f_CreateNoteforActivity(string as_parentGUID, string as_filename, string as_parentEntity, string as_oldNoteID, string as_notetext)
		{
			// The old note is deleted first so that a replacement does not leave two notes; if
			// that delete throws, no new note is created.
			if (as_oldNoteID != null && as_oldNoteID != "")
			{
				f_deleteNote(as_oldNoteID);
			}
			annotation note = new annotation();
			// The subject is the file name without its folder when a file is given, else the note
			// text.
			note.subject = as_filename != null && as_filename != "" ? Path.GetFileName(as_filename) : as_notetext;
			note.notetext = as_notetext;
			note.objectid = new Lookup();
			note.objectid.Value = new Guid(as_parentGUID);
			note.objectid.type = as_parentEntity;
			note.objecttypecode = as_parentEntity;
			if (as_filename != null && as_filename != "")
			{
				f_Attach(note, as_filename);
			}
			return Iservice.Create(note).ToString();
		}

		public void f_deleteNote(string as_NodeId)
		{
			Iservice.Delete(EntityName.annotation.ToString(), new Guid(as_NodeId));
		}

		/// <summary>
		/// Only annotationid and the attachment fields from f_Attach are set, so the update changes
		/// the attachment of an existing note.
		/// </summary>
		public void f_UploadAttachment(string as_filename, string as_parentEntity, string as_parentGUID, string as_NoteID)
		{
			annotation note = new annotation();
			note.annotationid = new Key();
			note.annotationid.Value = new Guid(as_NoteID);
			f_Attach(note, as_filename);
			Iservice.Update(note);
		}

		//------------------------------------------------------------------------------------------------
		// free documents
		//------------------------------------------------------------------------------------------------

		private static Property f_String(string name, string value)
		{
			StringProperty p = new StringProperty();
			p.Name = name;
			p.Value = value;
			return p;
		}

		/// <summary>Creates a record of the entity named by freedocumententity; returns its id.</summary>
		public string f_CreateFreeDocument(string as_subject, string as_text, string as_desc, string as_archat, string as_archtill, string as_folder, bool as_taxrel, int as_deleteorarchive, string as_entityreturntype, string as_id, string as_location)
		{
			// A DynamicEntity lets the entity name come from the freedocumententity setting at run
			// time; all ten properties are sent, with the archive dates as the given strings.
			CrmBooleanProperty taxrel = new CrmBooleanProperty();
			taxrel.Name = "taxrelevant";
			taxrel.Value = new CrmBoolean();
			taxrel.Value.Value = as_taxrel;
			CrmNumberProperty deleteorarchive = new CrmNumberProperty();
			deleteorarchive.Name = "deleteorarchive";
			deleteorarchive.Value = new CrmNumber();
			deleteorarchive.Value.Value = as_deleteorarchive;
			LookupProperty regarding = new LookupProperty();
			regarding.Name = "regardingobjectid";
			regarding.Value = new Lookup();
			// as_id must be a GUID string, and as_entityreturntype names the entity it belongs to.
			regarding.Value.Value = new Guid(as_id);
			regarding.Value.type = as_entityreturntype;
			DynamicEntity doc = new DynamicEntity();
			doc.Name = f_GetWebConfigEntry("freedocumententity");
			doc.Properties = new Property[] { f_String("subject", as_subject), f_String("text", as_text), f_String("description", as_desc),
				f_String("archiveat", as_archat), f_String("archivetill", as_archtill), f_String("folder", as_folder), taxrel, deleteorarchive,
				regarding, f_String("location", as_location) };
			return Iservice.Create(doc).ToString();
		}

		public string f_GetFreeDocAttributes(string _fetchxml)
		{
			// Runs caller-supplied FetchXML and returns the raw result XML.
			return Iservice.Fetch(_fetchxml);
		}

		//------------------------------------------------------------------------------------------------
		// templates in the file system
		//------------------------------------------------------------------------------------------------

		private string f_TemplateRoot()
		{
			// Template folders lie under the web folder; callers' relative names are appended
			// after a backslash.
			return f_GetWebVerz() + "\\Templates";
		}

		public string[] f_GetDirectories(string as_type)
		{
			// Returns only the folder names, sorted; a missing as_type folder throws.
			string[] dirs = Directory.GetDirectories(f_TemplateRoot() + "\\" + as_type);
			for (int i = 0; i < dirs.Length; i++) dirs[i] = Path.GetFileName(dirs[i]);
			Array.Sort(dirs);
			return dirs;
		}

		public string f_CreateDirectory(string as_dir)
		{
			try
			{
				// CreateDirectory also creates missing parent folders and does nothing when the
				// folder exists; any error comes back as its message.
				Directory.CreateDirectory(f_TemplateRoot() + "\\" + as_dir);
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>In the SharePoint site when Site is given, else under the templates folder.</summary>
		public string f_CreateDirectory(string as_dir, bool ab_Templates, string Site)
		{
			// Without a site this falls back to the local overload under the templates folder.
			if (Site == null || Site == "") return f_CreateDirectory(as_dir);
			try
			{
				Dws dws = new Dws();
				dws.Credentials = System.Net.CredentialCache.DefaultCredentials;
				// On success it returns whatever CreateFolder returns, which need not be "" as in
				// the local overload.
				return dws.CreateFolder(Site + "/" + as_dir);
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		public string f_DeleteDirectory(string as_dir)
		{
			try
			{
				// The recursive delete removes the folder's files and subfolders too.
				Directory.Delete(f_TemplateRoot() + "\\" + as_dir, true);
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		public string f_DeleteFile(string as_file)
		{
			try
			{
				// File.Delete does not throw for a missing file, so the missing case is reported
				// here as text.
				if (!File.Exists(f_TemplateRoot() + "\\" + as_file)) return "File not found: " + as_file;
				File.Delete(f_TemplateRoot() + "\\" + as_file);
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>File names in the folder: under the templates folder when as_site is "", else in the SharePoint site.</summary>
		public string[] f_GetFiles(string as_directory, string as_site)
		{
			// A null or empty as_site selects the local templates folder.
			if (as_site != null && as_site != "")
			{
				Lists lists = new Lists();
				lists.Credentials = System.Net.CredentialCache.DefaultCredentials;
				return lists.GetFileNames(as_site + "/" + as_directory);
			}
			string[] files = Directory.GetFiles(f_TemplateRoot() + "\\" + as_directory);
			for (int i = 0; i < files.Length; i++) files[i] = Path.GetFileName(files[i]);
			Array.Sort(files);
			return files;
		}

		//------------------------------------------------------------------------------------------------
		// SharePoint
		//------------------------------------------------------------------------------------------------

		/// <summary>
		/// Uploads the file into Site/strDocumentLibrary with the fields ItemName[i] =
		/// ItemValue[i]; an existing file is refused unless Overwrite. Returns "" or the error.
		/// </summary>
		public string f_UploadDocumentsToSharePoint(string fileName, string strDocumentLibrary, ArrayList ItemName, ArrayList ItemValue, bool Overwrite, string Site)
		{
			string folder = Site + "/" + strDocumentLibrary;
			string name = Path.GetFileName(fileName);
			Lists lists = new Lists();
			lists.Credentials = System.Net.CredentialCache.DefaultCredentials;
			// Without Overwrite, an existing name is found by an exact, case-sensitive
			// Array.IndexOf.
			if (!Overwrite && Array.IndexOf(lists.GetFileNames(folder), name) >= 0)
			{
				return "The file " + name + " already exists in " + folder;
			}
			// ItemName and ItemValue are paired by index, so ItemValue needs at least as many
			// items as ItemName.
			FieldInformation[] fields = new FieldInformation[ItemName.Count];
			for (int i = 0; i < fields.Length; i++)
			{
				fields[i] = new FieldInformation();
				fields[i].InternalName = ItemName[i].ToString();
				fields[i].Value = ItemValue[i].ToString();
			}
			Copy copy = new Copy();
			copy.Credentials = System.Net.CredentialCache.DefaultCredentials;
			CopyResult[] results;
			// fileName is passed as the source URL and folder/name as the single destination, so
			// only the first result is checked.
			copy.CopyIntoItems(fileName, new string[] { folder + "/" + name }, fields, File.ReadAllBytes(fileName), out results);
			return results[0].ErrorCode == "Success" ? "" : results[0].ErrorMessage;
		}

		public string f_GetSPSSite(string as_type)
		{
			// Example: spsservername S and type contact give S/contact; f_GetSPSSaveLocation then
			// appends the GUID folder and the file name, giving S/contact/guid/file.
			return f_GetSPSServerName() + "/" + as_type;
		}

		public string f_GetSPSFolder(string as_type, string as_guid)
		{
			// The folder is the record GUID itself, whatever as_type is.
			return as_guid;
		}

		public string f_GetSPSSaveLocation(string as_type, string as_guid, string as_filename)
		{
			return f_GetSPSSite(as_type) + "/" + f_GetSPSFolder(as_type, as_guid) + "/" + as_filename;
		}

		//------------------------------------------------------------------------------------------------
		// server state and errors
		//------------------------------------------------------------------------------------------------

		/// <summary>
		/// Asks CRM who the user is (raising OnLoginFailed and throwing when it cannot), then
		/// raises the version events; returns the server version.
		/// </summary>
		public string pingWebServices()
		{
			try
			{
				Iservice.Execute(new WhoAmIRequest());
			}
			catch (Exception)
			{
				if (OnLoginFailed != null) OnLoginFailed();
				// throw; keeps the original stack trace after the listeners have been told.
				throw;
			}
			Version v = Assembly.GetExecutingAssembly().GetName().Version;
			string version = GetServerVersion();
			// Unlike the constructor, a mismatch here only raises an event; "" from a missing
			// web.config counts as a mismatch.
			if (version == v.Major + "." + v.Minor)
			{
				if (OnValidVersion != null) OnValidVersion(version);
			}
			else if (OnInvalidVersion != null)
			{
				OnInvalidVersion(version);
			}
			return version;
		}

		public void f_Error(SoapException e, string strParameter1, string strParameter2, string strFehler)
		{
			// The SOAP fault detail is appended as inner XML when present.
			MessageBox.Show(strFehler + "\r\n" + strParameter1 + "\r\n" + strParameter2 + "\r\n" + e.Message + "\r\n"
				+ (e.Detail != null ? e.Detail.InnerXml : ""), "CRM Error");
		}

		public void f_Error(Exception e, string strParameter1, string strParameter2, string strFehler)
		{
			MessageBox.Show(strFehler + "\r\n" + strParameter1 + "\r\n" + strParameter2 + "\r\n" + e.Message, "Error");
		}
	}
}
