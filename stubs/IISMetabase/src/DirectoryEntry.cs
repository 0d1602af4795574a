// Stand-in for the IIS metabase as reached through System.DirectoryServices "IIS://" paths
// (ADSI) and IISOle: DirectoryEntry and its collections work on a MetaBase.xml in IIS 6 form,
// one element per node with its Location (/LM/W3SVC/1/ROOT, compared without case) and its
// properties as attributes. The file is IIS_METABASE, or MetaBase.xml beside this assembly.
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace System.DirectoryServices
{
	public class DirectoryEntry
	{
		internal XmlDocument doc;
		internal string file;
		private string path;

		/// <summary>Binds to a path such as IIS://host/W3SVC/1/Root; the host is this machine.</summary>
		public DirectoryEntry(string path)
		{
			this.path = path;
			file = Environment.GetEnvironmentVariable("IIS_METABASE");
			if (file == null || file == "")
			{
				file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(DirectoryEntry).Assembly.CodeBase).LocalPath), "MetaBase.xml");
			}
			doc = new XmlDocument();
			// Each public constructor loads its own copy of the file right away, unlike the real
			// DirectoryEntry, which binds only on first use. Entries built from one another share
			// that copy.
			doc.Load(file);
		}

		internal DirectoryEntry(DirectoryEntry from, string path)
		{
			this.path = path;
			file = from.file;
			doc = from.doc;
		}

		public string Path
		{
			get { return path; }
		}

		/// <summary>The metabase location of the path: IIS://host/a/b gives /LM/a/b.</summary>
		internal string Location
		{
			get
			{
				string rest = path.Substring(path.IndexOf("//") + 2).TrimEnd('/');
				int slash = rest.IndexOf('/');
				return "/LM" + (slash < 0 ? "" : rest.Substring(slash));
			}
		}

		internal XmlElement Node
		{
			get
			{
				foreach (XmlNode n in doc.DocumentElement.SelectNodes("//*[@Location]"))
				{
					if (string.Compare(((XmlElement)n).GetAttribute("Location"), Location, true) == 0) return (XmlElement)n;
				}
				throw new IOException("The system cannot find the path specified: " + path);
			}
		}

		public static bool Exists(string path)
		{
			try
			{
				return new DirectoryEntry(path).Node != null;
			}
			catch (IOException)
			{
				return false;
			}
		}

		public string Name
		{
			get { return path.TrimEnd('/').Substring(path.TrimEnd('/').LastIndexOf('/') + 1); }
		}

		public string SchemaClassName
		{
			get { return Node.LocalName; }
		}

		public DirectoryEntry Parent
		{
			get { return new DirectoryEntry(this, path.TrimEnd('/').Substring(0, path.TrimEnd('/').LastIndexOf('/'))); }
		}

		public DirectoryEntries Children
		{
			get { return new DirectoryEntries(this); }
		}

		public PropertyCollection Properties
		{
			get { return new PropertyCollection(this); }
		}

		/// <summary>AppCreate makes the node an application root; other methods are not known.</summary>
		public object Invoke(string methodName, params object[] args)
		{
			if (methodName != "AppCreate") throw new NotSupportedException(methodName);
			// The arguments are ignored here; only the AppRoot property is set.
			Node.SetAttribute("AppRoot", Location);
			return null;
		}

		/// <summary>Writes the metabase back to its file.</summary>
		public void CommitChanges()
		{
			// Saves the whole shared document, including changes made through any entry that
			// shares it.
			doc.Save(file);
		}

		public void Close()
		{
		}
	}

	public class DirectoryEntries : IEnumerable
	{
		private DirectoryEntry parent;

		internal DirectoryEntries(DirectoryEntry parent)
		{
			this.parent = parent;
		}

		public IEnumerator GetEnumerator()
		{
			ArrayList list = new ArrayList();
			string prefix = parent.Node.GetAttribute("Location").TrimEnd('/') + "/";
			foreach (XmlNode n in parent.doc.DocumentElement.SelectNodes("//*[@Location]"))
			{
				string loc = ((XmlElement)n).GetAttribute("Location");
				if (loc.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && loc.Substring(prefix.Length).IndexOf('/') < 0)
				{
					list.Add(new DirectoryEntry(parent, parent.Path.TrimEnd('/') + "/" + loc.Substring(prefix.Length)));
				}
			}
			return list.GetEnumerator();
		}

		public DirectoryEntry Find(string name, string schemaClassName)
		{
			foreach (DirectoryEntry e in this)
			{
				if (string.Compare(e.Name, name, true) == 0 && (schemaClassName == null || string.Compare(e.SchemaClassName, schemaClassName, true) == 0)) return e;
			}
			throw new IOException("The system cannot find the path specified: " + parent.Path + "/" + name);
		}

		public DirectoryEntry Add(string name, string schemaClassName)
		{
			XmlElement n = parent.doc.CreateElement(schemaClassName, parent.doc.DocumentElement.NamespaceURI);
			n.SetAttribute("Location", parent.Node.GetAttribute("Location").TrimEnd('/') + "/" + name);
			parent.Node.ParentNode.AppendChild(n);
			return new DirectoryEntry(parent, parent.Path.TrimEnd('/') + "/" + name);
		}

		/// <summary>Removes the entry and everything below it.</summary>
		public void Remove(DirectoryEntry entry)
		{
			// The removal stays in memory until some entry sharing the document calls
			// CommitChanges. The real Remove takes effect at once.
			string loc = entry.Node.GetAttribute("Location");
			foreach (XmlNode n in parent.doc.DocumentElement.SelectNodes("//*[@Location]"))
			{
				string l = ((XmlElement)n).GetAttribute("Location");
				if (string.Compare(l, loc, true) == 0 || l.StartsWith(loc + "/", StringComparison.OrdinalIgnoreCase)) n.ParentNode.RemoveChild(n);
			}
		}
	}

	public class PropertyCollection
	{
		private DirectoryEntry entry;

		internal PropertyCollection(DirectoryEntry entry)
		{
			this.entry = entry;
		}

		public PropertyValueCollection this[string propertyName]
		{
			get { return new PropertyValueCollection(entry.Node, propertyName); }
		}
	}

	/// <summary>
	/// The values of one property: TRUE/FALSE as bool, MimeMap lines as IISOle.MimeMapClass,
	/// else text; several values stand on lines of their own. Changes go straight to the node.
	/// </summary>
	public class PropertyValueCollection : IEnumerable
	{
		private XmlElement node;
		private string name;
		private ArrayList values = new ArrayList();

		/// <summary>A property the node does not set is inherited from the nearest node above it.</summary>
		internal PropertyValueCollection(XmlElement node, string name)
		{
			this.node = node;
			this.name = name;
			XmlElement from = node;
			for (string loc = node.GetAttribute("Location"); from != null && !Has(from, name) && loc.LastIndexOf('/') > 0; )
			{
				loc = loc.Substring(0, loc.LastIndexOf('/'));
				from = null;
				foreach (XmlNode n in node.OwnerDocument.DocumentElement.SelectNodes("//*[@Location]"))
				{
					if (string.Compare(((XmlElement)n).GetAttribute("Location"), loc, true) == 0) from = (XmlElement)n;
				}
			}
			if (from == null) return;
			foreach (XmlAttribute a in from.Attributes)
			{
				if (string.Compare(a.Name, name, true) != 0) continue;
				this.name = a.Name;
				foreach (string line in a.Value.Split('\n'))
				{
					string v = line.Trim();
					if (v == "") continue;
					if (v == "TRUE" || v == "FALSE") values.Add(v == "TRUE");
					else if (name.ToLower() == "mimemap") values.Add(new IISOle.MimeMapClass(v));
					else values.Add(v);
				}
			}
		}

		private static bool Has(XmlElement e, string name)
		{
			foreach (XmlAttribute a in e.Attributes) if (string.Compare(a.Name, name, true) == 0) return true;
			return false;
		}

		private void Write()
		{
			ArrayList lines = new ArrayList();
			foreach (object v in values)
			{
				lines.Add(v is bool ? ((bool)v ? "TRUE" : "FALSE") : v.ToString());
			}
			node.SetAttribute(name, string.Join("\n", (string[])lines.ToArray(typeof(string))));
		}

		public object Value
		{
			// With several values this returns only the first; the real class returns an object
			// array.
			get { return values.Count == 0 ? null : values[0]; }
			set
			{
				values.Clear();
				values.Add(value);
				Write();
			}
		}

		public object this[int index]
		{
			get { return values[index]; }
			set
			{
				// An index equal to Count appends here, where the real collection throws.
				if (index == values.Count) values.Add(value); else values[index] = value;
				Write();
			}
		}

		public int Add(object value)
		{
			int i = values.Add(value);
			Write();
			return i;
		}

		public IEnumerator GetEnumerator()
		{
			return values.GetEnumerator();
		}
	}
}

namespace IISOle
{
	public interface IISMimeType
	{
		string Extension { get; set; }
		string MimeType { get; set; }
	}

	/// <summary>One MimeMap entry, written as ".ext,type".</summary>
	public class MimeMapClass : IISMimeType
	{
		private string extension;
		private string mimeType;

		public MimeMapClass()
		{
		}

		internal MimeMapClass(string line)
		{
			int comma = line.IndexOf(',');
			extension = line.Substring(0, comma);
			mimeType = line.Substring(comma + 1);
		}

		public string Extension
		{
			get { return extension; }
			set { extension = value; }
		}

		public string MimeType
		{
			get { return mimeType; }
			set { mimeType = value; }
		}

		public override string ToString()
		{
			return extension + "," + mimeType;
		}
	}
}
