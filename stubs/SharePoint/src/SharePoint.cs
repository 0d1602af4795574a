// Stand-in for the SharePoint (WSS) web services that store documents: Copy (upload a file
// with field values), Lists (the file names in a library folder) and Dws (create a folder).
// A document URL http://host/path maps to the folder <SPS_STANDIN_ROOT or temp/sps>/host/path;
// the field values of a file are kept beside it in <file>.fields.xml.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Xml;

namespace ComToMSCRM.SharePoint
{
	public class FieldInformation
	{
		public string InternalName;
		public string Value;
	}

	public class CopyResult
	{
		public string ErrorCode = "Success";
		public string ErrorMessage;
	}

	public class SiteStore
	{
		public static string PathOf(string url)
		{
			string root = Environment.GetEnvironmentVariable("SPS_STANDIN_ROOT");
			if (root == null || root == "") root = Path.Combine(Path.GetTempPath(), "sps");
			Uri u = new Uri(url);
			return Path.Combine(Path.Combine(root, u.Host), Uri.UnescapeDataString(u.AbsolutePath).Trim('/'));
		}
	}

	public class Copy
	{
		public ICredentials Credentials;

		/// <summary>Stores Stream at each destination with the field values; returns 0.</summary>
		public uint CopyIntoItems(string SourceUrl, string[] DestinationUrls, FieldInformation[] Fields, byte[] Stream, out CopyResult[] Results)
		{
			Results = new CopyResult[DestinationUrls.Length];
			for (int i = 0; i < DestinationUrls.Length; i++)
			{
				Results[i] = new CopyResult();
				string file = SiteStore.PathOf(DestinationUrls[i]);
				if (!Directory.Exists(Path.GetDirectoryName(file)))
				{
					Results[i].ErrorCode = "DestinationInvalid";
					Results[i].ErrorMessage = "The folder of " + DestinationUrls[i] + " does not exist.";
					continue;
				}
				File.WriteAllBytes(file, Stream);
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<fields/>");
				foreach (FieldInformation f in Fields)
				{
					XmlElement e = doc.CreateElement("field");
					e.SetAttribute("name", f.InternalName);
					e.SetAttribute("value", f.Value);
					doc.DocumentElement.AppendChild(e);
				}
				doc.Save(file + ".fields.xml");
			}
			return 0;
		}
	}

	public class Lists
	{
		public ICredentials Credentials;

		/// <summary>The documents in the folder; none when it does not exist.</summary>
		public string[] GetFileNames(string folderUrl)
		{
			ArrayList names = new ArrayList();
			string dir = SiteStore.PathOf(folderUrl);
			if (Directory.Exists(dir))
			{
				foreach (string f in Directory.GetFiles(dir))
				{
					if (!f.EndsWith(".fields.xml")) names.Add(Path.GetFileName(f));
				}
			}
			names.Sort();
			return (string[])names.ToArray(typeof(string));
		}
	}

	public class Dws
	{
		public ICredentials Credentials;

		/// <summary>Creates the folder at url (and its site); returns "" on success.</summary>
		public string CreateFolder(string url)
		{
			Directory.CreateDirectory(SiteStore.PathOf(url));
			return "";
		}
	}
}
