// Part of the stand-in for the Microsoft CRM 3.0 web services: one organisation's data, kept in
// the folder <CRM_STANDIN_ROOT or "crm" beside this assembly>/<host of the service Url>/ as
// metadata.xml (the Metadata as XmlSerializer writes it), records.xml (one element per record,
// attributes = fields; written back on change) and customizations.xml (the form customisations).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using DalroRo.WebMetaData;

namespace ComToMSCRM.CrmServices
{
	public class Organisation
	{
		public string Folder;
		public XmlDocument Records = new XmlDocument();
		/// <summary>The signed-in systemuser record.</summary>
		public XmlElement User;
		Metadata metadata;

		/// <summary>
		/// Opens the organisation of the service Url's host; an unknown host fails as an
		/// unreachable server does.
		/// </summary>
		public static Organisation Open(string url)
		{
			string host = new Uri(url).Host.ToLower();
			string root = Environment.GetEnvironmentVariable("CRM_STANDIN_ROOT");
			if (root == null || root == "")
			{
				root = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Organisation).Assembly.CodeBase).LocalPath), "crm");
			}
			Organisation o = new Organisation();
			o.Folder = Path.Combine(root, host);
			if (!File.Exists(Path.Combine(o.Folder, "records.xml")))
			{
				throw new WebException("Unable to connect to the remote server " + host, WebExceptionStatus.ConnectFailure);
			}
			o.Records.Load(Path.Combine(o.Folder, "records.xml"));
			return o;
		}

		/// <summary>
		/// Opens the organisation and signs the caller in: the systemuser whose domainname is
		/// DOMAIN\user of the credentials, the first systemuser for default credentials; else 401.
		/// </summary>
		public static Organisation Open(string url, ICredentials credentials)
		{
			Organisation o = Open(url);
			NetworkCredential nc = credentials == null ? null : credentials.GetCredential(new Uri(url), "NTLM");
			string account = nc == null || nc.UserName == "" ? null : (nc.Domain != "" ? nc.Domain + "\\" : "") + nc.UserName;
			foreach (XmlElement u in o.Rows("systemuser"))
			{
				if (account == null || string.Compare(u.GetAttribute("domainname"), account, true) == 0)
				{
					o.User = u;
					break;
				}
			}
			if (o.User == null)
			{
				throw new WebException("The request failed with HTTP status 401: Unauthorized.", WebExceptionStatus.ProtocolError);
			}
			return o;
		}

		public string UserId
		{
			get { return User.GetAttribute("systemuserid"); }
		}

		public Metadata LoadMetadata()
		{
			if (metadata == null)
			{
				using (StreamReader r = new StreamReader(Path.Combine(Folder, "metadata.xml")))
				{
					metadata = (Metadata)new XmlSerializer(typeof(Metadata)).Deserialize(r);
				}
			}
			return metadata;
		}

		public EntityMetadata Entity(string name)
		{
			foreach (EntityMetadata e in LoadMetadata().Entities)
			{
				if (string.Compare(e.Name, name, true) == 0) return e;
			}
			return null;
		}

		public string KeyOf(string entity)
		{
			EntityMetadata e = Entity(entity);
			return e != null && e.PrimaryKey != null ? e.PrimaryKey : entity.ToLower() + "id";
		}

		public ArrayList Rows(string entity)
		{
			ArrayList list = new ArrayList();
			foreach (XmlNode n in Records.DocumentElement.ChildNodes)
			{
				if (n is XmlElement && string.Compare(n.Name, entity, true) == 0) list.Add(n);
			}
			return list;
		}

		public XmlElement Find(string entity, Guid id)
		{
			string key = KeyOf(entity);
			foreach (XmlElement r in Rows(entity))
			{
				if (SameId(r.GetAttribute(key), id.ToString())) return r;
			}
			return null;
		}

		public XmlElement NewRow(string entity)
		{
			XmlElement r = Records.CreateElement(entity.ToLower());
			Records.DocumentElement.AppendChild(r);
			return r;
		}

		public void Save()
		{
			Records.Save(Path.Combine(Folder, "records.xml"));
		}

		public static bool SameId(string a, string b)
		{
			return string.Compare(a.Trim('{', '}'), b.Trim('{', '}'), true) == 0;
		}

		public static SoapException Fault(string message)
		{
			XmlDocument d = new XmlDocument();
			XmlNode detail = d.CreateElement("detail");
			XmlElement e = d.CreateElement("error");
			e.InnerText = message;
			detail.AppendChild(e);
			return new SoapException(message, SoapException.ServerFaultCode, "", detail);
		}

		/// <summary>
		/// Text form of a field value: wrappers (Lookup, Key, CrmBoolean, ...) by their Value,
		/// booleans as 1/0, enums by number.
		/// </summary>
		public static string ToText(object v)
		{
			if (v == null) return null;
			if (v is string) return (string)v;
			if (v is bool) return (bool)v ? "1" : "0";
			if (v is Enum) return Convert.ToInt32(v).ToString();
			if (v is IFormattable) return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
			FieldInfo f = v.GetType().GetField("Value");
			return f != null ? ToText(f.GetValue(v)) : v.ToString();
		}

		/// <summary>Builds a value of type t from its text form.</summary>
		public static object FromText(Type t, string s)
		{
			if (t == typeof(string)) return s;
			if (t == typeof(Guid)) return new Guid(s);
			if (t == typeof(bool)) return s == "1" || s.ToLower() == "true";
			if (t.IsEnum) return Enum.ToObject(t, int.Parse(s));
			if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
			object o = Activator.CreateInstance(t);
			FieldInfo f = t.GetField("Value");
			f.SetValue(o, FromText(f.FieldType, s));
			return o;
		}
	}
}
