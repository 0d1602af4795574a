using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;
using Client = RemoteClient.CommunicateToMSCRM3;

namespace Tests
{
	/// <summary>Client calls in local mode (uselocalcommunication), on the CRM and SharePoint stand-ins.</summary>
	public class ClientLocalTests
	{
		/// <summary>
		/// Account id used as the regarding record throughout; it comes back verbatim as
		/// regardingobjectid and as the SharePoint folder name.
		/// </summary>
		const string Adventure = "30000000-0000-0000-0000-000000000001";

		[Fact]
		public void LocalModeRunsInProcess()
		{
			string folder;
			using (H.Settings s = H.NewServer("localhost", "true", out folder))
			{
				// no server listens on this port
				s.Set(Registry.LocalMachine, "tcpport", new TcpPortFree().Port.ToString());
				Assert.Equal("10000000-0000-0000-0000-000000000001", new Client("80").getuserid());
				// switched to local mode after it was built for the server
				s.Set(Registry.LocalMachine, "uselocalcommunication", "false");
				Client c = new Client("80");
				c.LocalCommunication = true;
				Assert.Equal("10000000-0000-0000-0000-000000000001", c.getuserid());
			}
		}

		[Fact]
		public void FailedLoginAndVersionMismatch()
		{
			string folder;
			// A host other than the one the remaining tests use, so signing in is expected to
			// fail.
			using (H.NewServer("nohost", "true", out folder))
			{
				ComToMSCRM.CommunicateToMSCRM3 comm = new ComToMSCRM.CommunicateToMSCRM3("80");
				Assert.False(comm.LoginCorrect);
				bool failed = false;
				// The handler is attached after construction, so pingWebServices must raise the
				// event again.
				comm.OnLoginFailed += delegate { failed = true; };
				Assert.ThrowsAny<Exception>(() => comm.pingWebServices());
				Assert.True(failed);
				string bu = "x";
				int count = 5;
				// After a failed login, -1 is returned and both ref arguments are reset to "" and
				// 0.
				Assert.Equal(-1, comm.f_License_Count(ref bu, ref count));
				Assert.Equal("", bu);
				Assert.Equal(0, count);

				// Lowers the version value in web.config from 3.0 to 2.0; the constructor must
				// then refuse with IncompatibleException.
				File.WriteAllText(Path.Combine(folder, "web.config"), File.ReadAllText(Path.Combine(folder, "web.config")).Replace("value=\"3.0\"", "value=\"2.0\""));
				Assert.Throws<ComToMSCRM.IncompatibleException>(() => new Client("80"));
			}
		}

		[Fact]
		public void Notes()
		{
			string folder;
			using (H.NewServer("localhost", "true", out folder))
			{
				Client c = new Client("80");
				string file = Path.Combine(folder, "a.txt");
				File.WriteAllText(file, "abc");
				string note = c.f_CreateNoteforActivity(Adventure, file, "account", "", "text");
				XmlElement n = H.Record("annotation", note);
				// "abc" is 3 bytes, so the body is its Base64 text and filesize is "3".
				Assert.Equal(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("abc")), n.GetAttribute("documentbody"));
				Assert.Equal("3", n.GetAttribute("filesize"));
				// Passing an existing note id with no file replaces the note: the old record
				// disappears and a new id without documentbody is returned.
				string replaced = c.f_CreateNoteforActivity(Adventure, "", "account", note, "second");
				Assert.Null(H.Record("annotation", note));
				Assert.Equal("second", H.Record("annotation", replaced).GetAttribute("notetext"));
				Assert.False(H.Record("annotation", replaced).HasAttribute("documentbody"));
				c.f_UploadAttachment(file, "account", Adventure, replaced);
				// Only the file name is kept, without its folder.
				Assert.Equal("a.txt", H.Record("annotation", replaced).GetAttribute("filename"));
				c.f_deleteNote(replaced);
				// No annotation remains, so the replacement was the only note.
				Assert.Empty(H.Records("annotation"));
			}
		}

		[Fact]
		public void FreeDocuments()
		{
			string folder;
			using (H.NewServer("localhost", "true", out folder))
			{
				Client c = new Client("80");
				string id = c.f_CreateFreeDocument("Contract", "body", "desc", "2026-01-01", "2036-01-01", "contracts", true, 2, "account", Adventure, "/docs/c.doc");
				XmlElement d = H.Record("new_document", id);
				// The bool argument is stored as "1", and the number 2 as deleteorarchive.
				Assert.Equal("1", d.GetAttribute("taxrelevant"));
				Assert.Equal("2", d.GetAttribute("deleteorarchive"));
				Assert.Equal(Adventure, d.GetAttribute("regardingobjectid"));
				string r = c.f_GetFreeDocAttributes("<fetch><entity name='new_document'><attribute name='folder'/><filter><condition attribute='new_documentid' operator='eq' value='" + id + "'/></filter></entity></fetch>");
				// The fetch answer lists each requested attribute as a child element of result,
				// with morerecords 0.
				Assert.Equal("<resultset morerecords='0'><result><folder>contracts</folder></result></resultset>", r);
			}
		}

		[Fact]
		public void TemplateFoldersAndFiles()
		{
			string folder;
			using (H.NewServer("localhost", "true", out folder))
			{
				Client c = new Client("80");
				Assert.Equal("", c.f_CreateDirectory("Letters\\Offers"));
				Assert.Equal("", c.f_CreateDirectory("Letters\\Bills", true, ""));
				// Both overloads return "" on success, and the names come back sorted: Bills
				// precedes Offers although it was created later.
				Assert.Equal(new[] { "Bills", "Offers" }, c.f_GetDirectories("Letters"));
				// Template folders live under Templates in the server folder.
				File.WriteAllText(Path.Combine(folder, "Templates", "Letters", "Offers", "o.dot"), "x");
				Assert.Equal(new[] { "o.dot" }, c.f_GetFiles("Letters\\Offers", ""));
				Assert.Equal("", c.f_DeleteFile("Letters\\Offers\\o.dot"));
				// A second delete of the same file returns a non-empty message; the directory case
				// below does the same.
				Assert.NotEqual("", c.f_DeleteFile("Letters\\Offers\\o.dot"));
				Assert.Equal("", c.f_DeleteDirectory("Letters\\Offers"));
				Assert.Equal(new[] { "Bills" }, c.f_GetDirectories("Letters"));
				Assert.NotEqual("", c.f_DeleteDirectory("Letters\\Offers"));
			}
		}

		[Fact]
		public void SharePoint()
		{
			string folder;
			using (H.NewServer("localhost", "true", out folder))
			{
				Client c = new Client("80");
				Assert.Equal("false", c.f_UseSPS());
				Assert.Equal("false", c.f_UseSPSforDocuments());
				Assert.Equal("http://localhost/sites", c.f_GetSPSServerName());
				Assert.Equal("templates", c.f_GetSPSTemplatesSite());
				Assert.Equal("Templates", c.f_GetSPSTemplatesFolderName());
				string site = c.f_GetSPSSite("account");
				Assert.Equal("http://localhost/sites/account", site);
				Assert.Equal(Adventure, c.f_GetSPSFolder("account", Adventure));
				// The save location is site, record folder and file name joined by slashes.
				Assert.Equal(site + "/" + Adventure + "/o.doc", c.f_GetSPSSaveLocation("account", Adventure, "o.doc"));

				Assert.Equal("", c.f_CreateDirectory(Adventure, false, site));
				string file = Path.Combine(folder, "o.doc");
				File.WriteAllText(file, "v1");
				ArrayList names = new ArrayList(new[] { "Title" }), values = new ArrayList(new[] { "Offer" });
				Assert.Equal("", c.f_UploadDocumentsToSharePoint(file, Adventure, names, values, false, site));
				Assert.Equal(new[] { "o.doc" }, c.f_GetFiles(Adventure, site));
				File.WriteAllText(file, "v2");
				// Without the overwrite flag an existing document is refused and keeps v1; with it
				// the content is replaced and the fields are written beside it.
				Assert.Contains("already exists", c.f_UploadDocumentsToSharePoint(file, Adventure, names, values, false, site));
				string stored = ComToMSCRM.SharePoint.SiteStore.PathOf(site + "/" + Adventure + "/o.doc");
				Assert.Equal("v1", File.ReadAllText(stored));
				Assert.Equal("", c.f_UploadDocumentsToSharePoint(file, Adventure, names, values, true, site));
				Assert.Equal("v2", File.ReadAllText(stored));
				Assert.Contains("name=\"Title\" value=\"Offer\"", File.ReadAllText(stored + ".fields.xml"));
			}
		}

		[Fact]
		public void Settings()
		{
			string folder;
			using (H.NewServer("localhost", "true", out folder))
			{
				Client c = new Client("80");
				Assert.Equal(folder, c.f_GetWebVerz());
				Assert.Equal("new_document", c.f_GetWebConfigEntry("FreeDocumentEntity"));
				// An unknown key gives "", not an exception.
				Assert.Equal("", c.f_GetWebConfigEntry("missing"));
				Assert.Equal(new[] { "Mr.", "Mrs.", "Dr." }, c.f_GetNamesToCut());
				Assert.Equal(new[] { "&", "<", ">" }, c.f_GetReplaceSpecialChars());
				Assert.Equal(new[] { "contact", "account" }, c.f_GetM2MList());
				Assert.Equal("quotedetail", c.f_GetEntitiesExtra());
				Assert.Equal("(Quote Product)", c.f_GetEntitiesExtraCurve());
			}
		}

		[Fact]
		public void ErrorsAreShown()
		{
			string folder;
			using (H.NewServer("localhost", "true", out folder))
			{
				Client c = new Client("80");
				ArrayList msgs = new ArrayList();
				XmlDocument d = new XmlDocument();
				XmlNode detail = d.CreateElement("detail");
				detail.InnerXml = "<error>bad fetch</error>";
				// The first delegate reads and closes each form shown while the second one runs,
				// collecting one message per f_Error call.
				H.Modal(delegate(Form f) { msgs.Add(H.MessageText(f)); f.Close(); }, delegate
				{
					c.f_Error(new SoapException("soap failed", SoapException.ServerFaultCode, "", detail), "p1", "p2", "Fehler");
					c.f_Error(new Exception("plain failed"), "p1", "p2", "Fehler");
				});
				Assert.Equal(2, msgs.Count);
				Assert.Contains("soap failed", (string)msgs[0]);
				Assert.Contains("<error>bad fetch</error>", (string)msgs[0]);
				// A plain exception's text follows the caption and both parameters, each on its
				// own CRLF line; a SOAP fault also shows its detail XML.
				Assert.StartsWith("Fehler\r\np1\r\np2\r\nplain failed", (string)msgs[1]);
			}
		}

		[Fact]
		public void ConvertDateTime()
		{
			DateTime t = new DateTime(2024, 3, 5, 14, 7, 9);
			Assert.Equal("2024-03-05T14:07:09", Client.ConvertDateTime(t).Value);
			// Both client classes must give the same text: seconds included, no time zone.
			Assert.Equal("2024-03-05T14:07:09", RemoteClient.CommunicateToMSCRM3Remote.ConvertDateTime(t).Value);
		}
	}
}
