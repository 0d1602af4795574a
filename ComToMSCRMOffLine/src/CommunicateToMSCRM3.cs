/*
 * Serves the same calls from two local stores held by OffLineConnection: Metabase for entity and
 * attribute metadata, Database for records and views. Settings come from the web.config in the
 * registry-named web folder and are read again on each call. The constructor refuses to run when
 * that version differs from this assembly's major.minor. Rows are turned into SharedObjects
 * instances by reflection, one property per column, and FetchXML is built as text and handed to
 * Database.Fetch.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Xml;
using ALVORIA.ConfigurationManagement;
using ComToMSCRMOffLine.CrmDataProvider;
using SharedObjects;

namespace ComToMSCRMOffLine
{
	/// <summary>
	/// The offline twin of the online connection: serves the server's calls from the local
	/// stores (metabase: entities and attributes; database: records and views).
	/// </summary>
	public class CommunicateToMSCRM3
	{
		private const string settingsKey = "Software\\ALVORIA EDV-Systeme\\CRMMailMerge";
		/// <summary>
		/// Created once in the constructor; every query goes through its Metabase or Database.
		/// </summary>
		private OffLineConnection connection;

		/// <summary>
		/// Opens the local stores; throws IncompatibleException when the server folder's version
		/// differs from this assembly's.
		/// </summary>
		public CommunicateToMSCRM3(string ls_port)
		{
			// The connection is created before the version check, so a mismatch throws only after
			// it exists.
			connection = new OffLineConnection();
			Version v = Assembly.GetExecutingAssembly().GetName().Version;
			if (GetServerVersion() != v.Major + "." + v.Minor)
			{
				throw new IncompatibleException("Server version " + GetServerVersion() + " does not fit client version " + v.Major + "." + v.Minor);
			}
		}

		public string ServerName
		{
			get
			{
				// Unlike the online class, this has no setter and may return null when neither
				// value exists.
				string server = RegistryController.ReadRegistryKey("servername", settingsKey);
				if (server == null || server == "")
				{
					server = RegistryController.ReadRegistryKeyLM("servername", settingsKey);
				}
				return server;
			}
		}

		/// <summary>
		/// The systemuser whose domainname is the Windows account; "ERROR: ..." when there is none.
		/// </summary>
		public string getuserid()
		{
			string account = Environment.UserDomainName + "\\" + Environment.UserName;
			try
			{
				DataTable t = connection.Database.ExecuteQuery("SELECT systemuserid FROM systemuser WHERE domainname = @p0 COLLATE NOCASE", account);
				if (t.Rows.Count == 0)
				{
					return "ERROR: no user " + account;
				}
				return t.Rows[0][0].ToString();
			}
			catch (Exception ex)
			{
				return "ERROR: " + ex.Message;
			}
		}

		private static string f_Text(DataRow r, string column)
		{
			// DBNull becomes null, so the property setters receive null rather than "".
			return r[column] == DBNull.Value ? null : r[column].ToString();
		}

		/// <summary>
		/// One object of type t per row; the columns are named as its properties.
		/// </summary>
		private static ArrayList f_Objects(Type t, DataTable table)
		{
			ArrayList list = new ArrayList();
			foreach (DataRow r in table.Rows)
			{
				object o = Activator.CreateInstance(t);
				foreach (DataColumn c in table.Columns)
				{
					// Each column must match, by exact name, a public string property of t that
					// can be set; otherwise GetProperty returns null and SetValue throws.
					// savedquery therefore aliases its columns, as in AS Name.
					t.GetProperty(c.ColumnName).SetValue(o, f_Text(r, c.ColumnName), null);
				}
				list.Add(o);
			}
			return list;
		}

		private ArrayList f_Entities(string sql, params object[] values)
		{
			return f_Objects(typeof(entity), connection.Metabase.ExecuteQuery(sql, values));
		}

		public ArrayList entities(bool lb_showall)
		{
			// @p0 = 1 lets lb_showall include entities that are not customizable; IsCustomizable
			// is compared as the text 'True'.
			return f_Entities("SELECT * FROM entity WHERE IsCustomizable = 'True' OR @p0 = 1 ORDER BY Displayname", lb_showall ? 1 : 0);
		}

		/// <summary>
		/// entities(lb_showall) without those of entitiesdontshow, and unless lb_entitiesonly the
		/// additionalentities.
		/// </summary>
		public ArrayList entities(bool lb_showall, bool lb_entitiesonly)
		{
			// Both lists are wrapped in ';' so that only whole names match: for "a;b", ';a;b;'
			// contains ';a;' but not ';ab;'. The OR branch adds additionalentities when
			// lb_entitiesonly is false, even when they are also listed in entitiesdontshow.
			return f_Entities("SELECT * FROM entity WHERE ((IsCustomizable = 'True' OR @p0 = 1) AND instr(';' || @p1 || ';', ';' || Name || ';') = 0)"
				+ " OR (@p2 = 0 AND instr(';' || @p3 || ';', ';' || Name || ';') > 0) ORDER BY Displayname",
				lb_showall ? 1 : 0, f_GetWebConfigEntry("entitiesdontshow"), lb_entitiesonly ? 1 : 0, f_GetWebConfigEntry("additionalentities"));
		}

		public ArrayList entityattributes(string a_entity)
		{
			return f_Objects(typeof(entityattributes), connection.Metabase.ExecuteQuery("SELECT * FROM attribute WHERE EntityName = @p0 ORDER BY DisplayName", a_entity));
		}

		/// <summary>The system views of the entity (as_orgname is not needed offline).</summary>
		public ArrayList savedquery(string as_entity, string as_orgname)
		{
			ArrayList list = new ArrayList();
			// Views are keyed by the entity's object type code, looked up in the metabase first;
			// an unknown entity gives an empty list.
			DataTable code = connection.Metabase.ExecuteQuery("SELECT ObjectTypeCode FROM entity WHERE Name = @p0", as_entity);
			if (code.Rows.Count == 0) return list;
			return f_Objects(typeof(savedquery_list), connection.Database.ExecuteQuery("SELECT name AS Name, layoutxml AS LayoutXML FROM savedquery WHERE returnedtypecode = @p0 ORDER BY name", code.Rows[0][0]));
		}

		public string f_fetchxml_direct(string as_fetchxml)
		{
			try
			{
				// Errors come back as message text in place of result XML.
				return connection.Database.Fetch(as_fetchxml);
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		public string f_FetchXML(string as_name, string as_columnsXML, string as_additionalcondition, string as_entity, bool ab_and, string as_searchname)
		{
			return f_FetchXML_with_links(as_name, as_columnsXML, as_additionalcondition, as_entity, ab_and, as_searchname, as_searchname != "", "");
		}

		/// <summary>
		/// The same query as online: the columns of as_columnsXML, the links, and the search
		/// name (like as_name%) with the additional conditions.
		/// </summary>
		public string f_FetchXML_with_links(string as_name, string as_columnsXML, string as_additionalcondition, string as_entity, bool ab_and, string as_searchname, bool ab_searchname, string as_additionallinks)
		{
			XmlDocument columns = new XmlDocument();
			columns.LoadXml(as_columnsXML);
			// Only as_name is XML-escaped; the other parts are inserted as given and must already
			// be valid FetchXML.
			string fetch = "<fetch mapping='logical'><entity name='" + as_entity + "'>";
			// The text of each child of the root becomes an attribute name: <c><a>name</a></c>
			// adds <attribute name='name'/>.
			foreach (XmlNode c in columns.DocumentElement.ChildNodes)
			{
				fetch += "<attribute name='" + c.InnerText + "'/>";
			}
			fetch += as_additionallinks;
			// A filter is written only when there is a search name or an extra condition, and
			// ab_and sets and/or for every condition inside it.
			if (ab_searchname || as_additionalcondition.Length > 0)
			{
				fetch += "<filter type='" + (ab_and ? "and" : "or") + "'>";
				if (ab_searchname)
				{
					// The trailing % makes this a prefix match: as_name "Mü" finds values that
					// start with Mü.
					fetch += "<condition attribute='" + as_searchname + "' operator='like' value='" + System.Security.SecurityElement.Escape(as_name) + "%'/>";
				}
				fetch += as_additionalcondition + "</filter>";
			}
			return f_fetchxml_direct(fetch + "</entity></fetch>");
		}

		public string f_Fetch_CurrentUser(string as_columnsXML)
		{
			// Reuses the builder with no search name and the eq-userid condition as the only
			// filter.
			return f_FetchXML("", as_columnsXML, "<condition attribute='systemuserid' operator='eq-userid'/>", "systemuser", true, "");
		}

		public string f_GetWebVerz()
		{
			string path = RegistryController.ReadRegistryKeyLM("path", settingsKey);
			return path == null ? "" : path;
		}

		public string f_GetWebConfigEntry(string as_Name)
		{
			return WebConfigurationReader.GetEntry(f_GetWebVerz(), as_Name);
		}

		/// <summary>
		/// Semicolon-separated list settings, each an empty array when missing.
		/// </summary>
		public string[] f_GetNamesToCut() { return WebConfigurationReader.GetList(f_GetWebVerz(), "namestocut"); }
		public string[] f_GetReplaceSpecialChars() { return WebConfigurationReader.GetList(f_GetWebVerz(), "replacespecialchars"); }
		public string[] f_GetM2MList() { return WebConfigurationReader.GetList(f_GetWebVerz(), "m2mlist"); }
		public string f_GetEntitiesExtra() { return f_GetWebConfigEntry("entitiesextra"); }
		public string f_GetEntitiesExtraCurve() { return f_GetWebConfigEntry("entitiesextracurve"); }
		public string GetServerVersion() { return f_GetWebConfigEntry("version"); }
		public string f_UseSPS() { return f_GetWebConfigEntry("usesps"); }
		public string f_UseSPSforDocuments() { return f_GetWebConfigEntry("usespsfordocuments"); }
	}
}
