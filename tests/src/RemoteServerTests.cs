/*
 * Runs the remote server program as a separate Mono process and checks the remote client against
 * it. ServerProcess prepares the settings with H.NewServer, a free TCP port, the sync endpoint
 * from OfflineTests.Serve and, for an offline start, the local stores. It then starts
 * RemoteServer.exe and collects its output until the ready line appears. RemoteServerTests share
 * one such process as a class fixture, so changes one test makes through the client are seen by
 * later tests. ServerStartTests start their own processes for a refused start and an offline
 * start.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using SharedObjects;
using Xunit;
using Client = RemoteClient.CommunicateToMSCRM3;

namespace Tests
{
	/// <summary>RemoteServer.exe started as a process, with the settings pointing the client at it.</summary>
	public class ServerProcess : IDisposable
	{
		public H.Settings Settings;
		public string Folder;
		/// <summary>
		/// Path of the records.xml file that tests read to check server-side data and edit to
		/// change it.
		/// </summary>
		public string Records;
		/// <summary>
		/// Standard output and error of the server. Lines are appended from the process's reader
		/// threads, so every access locks on this object.
		/// </summary>
		public StringBuilder Output = new StringBuilder();
		public Process Server;

		/// <summary>
		/// xUnit builds the class fixture through this parameterless constructor, which starts an
		/// online server for localhost.
		/// </summary>
		public ServerProcess()
		{
			Start("localhost", false);
		}

		public static ServerProcess Started(string server, bool offline)
		{
			// GetUninitializedObject skips the constructor, which would already start an online
			// localhost server. Field initializers do not run either, so Output is set by hand
			// before Start.
			ServerProcess p = (ServerProcess)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ServerProcess));
			p.Output = new StringBuilder();
			p.Start(server, offline);
			return p;
		}

		void Start(string server, bool offline)
		{
			Settings = H.NewServer(server, "false", out Folder);
			Records = Path.Combine(Environment.GetEnvironmentVariable("CRM_STANDIN_ROOT"), "localhost", "records.xml");
			// Free port for the server's TCP channel; the client and the remoting URL in
			// UserAndServer read it back from this same setting.
			Settings.Set(Registry.LocalMachine, "tcpport", new TcpPortFree().Port.ToString());
			// Only an offline start needs the local stores.
			if (offline) OfflineTests.Stores(Settings);
			// Sync endpoint serving timestamp 4 and a view definition. sqlsyncts starts at 0
			// below, so 4 is newer, which ServerStartsOffline checks through the accountnames view
			// and the stored 4.
			int web = OfflineTests.Serve("4", "CREATE VIEW accountnames AS SELECT name FROM account;");
			Settings.Set(Registry.LocalMachine, "mscrmserver", "localhost:" + web).Set(Registry.LocalMachine, "https", "false")
				.Set(Registry.LocalMachine, "sqlsyncts", "0").Set(Registry.LocalMachine, "offlineenabled", "false");
			// The executable runs under mono, with the argument offline only for an offline start.
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemoteServer.exe") + "\"" + (offline ? " offline" : ""));
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			Server = Process.Start(psi);
			Server.OutputDataReceived += delegate(object s, DataReceivedEventArgs e) { lock (Output) Output.AppendLine(e.Data); };
			Server.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e) { lock (Output) Output.AppendLine(e.Data); };
			// Asynchronous reads keep both pipes drained while the server runs.
			Server.BeginOutputReadLine();
			Server.BeginErrorReadLine();
			// Waits at most 300 × 100 ms, about 30 seconds, for the ready line, stopping early if
			// the process exits. A timeout does not fail here; the tests check Text themselves.
			for (int i = 0; i < 300 && !Server.HasExited && !Text.Contains("RemoteServer ready"); i++) Thread.Sleep(100);
		}

		/// <summary>
		/// A settings value (HKLM, or HKCU when user) as the server process wrote it: Mono keeps the
		/// registry in files and writes them a few seconds after a change, and this process caches
		/// what it read.
		/// </summary>
		public static string WrittenSetting(string name, string expected, bool user = false)
		{
			// Mono keeps HKLM under /etc/mono/registry and HKCU under .mono in the personal
			// folder, with the values of each key in its values.xml.
			string file = (user ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/.mono/registry/CurrentUser" : "/etc/mono/registry/LocalMachine")
				+ "/software/alvoria edv-systeme/crmmailmerge/values.xml";
			string value = null;
			// Reloads the file up to 100 times, 100 ms apart, until the value equals expected.
			// After that it returns the last value read, or null if the value is missing, so the
			// caller's assert shows what was found.
			for (int i = 0; i < 100 && value != expected; i++)
			{
				System.Xml.XmlDocument d = new System.Xml.XmlDocument();
				d.Load(file);
				// The name goes into the XPath unchanged, so it must not contain a quote.
				System.Xml.XmlNode n = d.SelectSingleNode("//value[@name='" + name + "']");
				value = n == null ? null : n.InnerText;
				if (value != expected) Thread.Sleep(100);
			}
			return value;
		}

		public string Text
		{
			// A snapshot of the output so far, taken under the same lock the reader threads use.
			get { lock (Output) return Output.ToString(); }
		}

		public void Dispose()
		{
			// A still running server is killed, and the exit is awaited before the settings are
			// disposed.
			if (!Server.HasExited) Server.Kill();
			Server.WaitForExit();
			Settings.Dispose();
		}
	}

	public class RemoteServerTests : IClassFixture<ServerProcess>
	{
		ServerProcess server;
		/// <summary>
		/// Ids in records.xml used by the activity test: an account and a campaign activity.
		/// </summary>
		const string Adventure = "30000000-0000-0000-0000-000000000001", Campaign = "60000000-0000-0000-0000-000000000001";

		public RemoteServerTests(ServerProcess s)
		{
			server = s;
		}

		[Fact]
		public void ServerStartsOnline()
		{
			Assert.Contains("RemoteServer ready", server.Text);
			Assert.Equal("true", ServerProcess.WrittenSetting("offlineenabled", "true"));
			Client c = new Client("80");
			Assert.False(c.LocalCommunication);
			Assert.True(c.IsServerReady());
			Assert.False(c.IsServerOffline);
		}

		[Fact]
		public void ListsComeThroughSharedMemory()
		{
			Client c = new Client("80");
			// businessunit comes with entities(true) but not with entities(true, false).
			// activityparty stays with (false, false) and is dropped with (false, true), the same
			// split as in the offline tests.
			Assert.Contains(c.entities(true).Cast<entity>(), e => e.Name == "businessunit");
			Assert.DoesNotContain(c.entities(true, false).Cast<entity>(), e => e.Name == "businessunit");
			Assert.Contains(c.entities(false, false).Cast<entity>(), e => e.Name == "activityparty");
			Assert.DoesNotContain(c.entities(false, true).Cast<entity>(), e => e.Name == "activityparty");
			// RealyAllEntities returns as many entities as entities(true).
			Assert.Equal(c.entities(true).Count, c.RealyAllEntities().Count);
			// The l_entity and l_picklist counts come from the server's metadata for these
			// attributes.
			Assert.Contains(c.entityattributes("contact").Cast<entityattributes>(), a => a.Name == "parentcustomerid" && a.l_entity.Count == 2);
			Assert.Contains(c.entityattributes("account").Cast<entityattributes>(), a => a.Name == "industrycode" && a.l_picklist.Count == 2);
			Assert.Contains(c.ListRelationShips("account", true).Cast<relation>(), r => r.ReferencingEntity == "contact");
			Assert.Equal("Active Contacts", ((savedquery_list)Assert.Single(c.savedquery("contact", ""))).Name);
			userquery_list uq = (userquery_list)Assert.Single(c.userquery("account"));
			Assert.Equal("My Vienna Accounts", uq.Name);
			Assert.Equal("80000000-0000-0000-0000-000000000001", uq.userqueryid);
			Assert.Empty(c.userquery("contact"));
			Assert.Contains("entities/2", server.Text);
		}

		[Fact]
		public void QueriesRunOnTheServer()
		{
			Client c = new Client("80");
			string cols = "<columns><column>name</column></columns>";
			Assert.Contains("Contoso", c.f_fetchxml_direct("<fetch><entity name='account'><attribute name='name'/></entity></fetch>"));
			// Search text Adv matches only Adventure Works by name.
			Assert.Equal("<resultset morerecords='0'><result><name>Adventure Works</name></result></resultset>", c.f_FetchXML("Adv", cols, "", "account", true, "name"));
			// The third argument adds a condition to the query; with statecode 1 Contoso is still
			// returned.
			Assert.Contains("Contoso", c.f_FetchXML("", cols, "<condition attribute='statecode' operator='eq' value='1'/>", "account", true, ""));
			// The link has no alias, so the linked column comes back named after the entity, as
			// contact.fullname.
			Assert.Contains("<contact.fullname>Hans Huber</contact.fullname>", c.f_FetchXML_with_links("Blue", cols, "", "account", true, "name", true,
				"<link-entity name='contact' from='accountid' to='accountid'><attribute name='fullname'/></link-entity>"));
			Assert.Equal("<resultset morerecords='0'><result><fullname>Anna Admin</fullname></result></resultset>", c.f_Fetch_CurrentUser("<columns><column>fullname</column></columns>"));
		}

		[Fact]
		public void UserAndServer()
		{
			Client c = new Client("80");
			Assert.Equal("10000000-0000-0000-0000-000000000001", c.getuserid());
			Assert.Equal("localhost", c.ServerName);
			// f_GetEntityNumber gives the type code, 2 for contact, and -1 for an unknown name.
			Assert.Equal(2, c.f_GetEntityNumber("contact"));
			Assert.Equal(-1, c.f_GetEntityNumber("nothing"));
			Assert.Equal("3.0", c.GetServerVersion());
			Assert.Equal("3.0", c.pingWebServices());
			Assert.True(c.IsServerReady());
			Assert.False(c.IsServerOffline);
			// Setting ServerName writes the per-user servername value, hence user true below, and
			// with nohost getuserid returns an error. The test sets localhost back because later
			// tests share this server.
			c.ServerName = "nohost";
			Assert.Equal("nohost", c.ServerName);
			Assert.Equal("nohost", ServerProcess.WrittenSetting("servername", "nohost", true));
			Assert.StartsWith("ERROR:", c.getuserid());
			c.ServerName = "localhost";
			Assert.Equal("localhost", ServerProcess.WrittenSetting("servername", "localhost", true));
			Assert.Equal("10000000-0000-0000-0000-000000000001", c.getuserid());

			// the version check reaches the server's new connection
			RemoteServer.RemoteServer remote = (RemoteServer.RemoteServer)Activator.GetObject(typeof(RemoteServer.RemoteServer),
				"tcp://localhost:" + Registry.LocalMachine.OpenSubKey(H.SettingsKey).GetValue("tcpport") + "/RemoteServer");
			// Keeps the original web.config text so it can be written back.
			string config = Path.Combine(server.Folder, "web.config"), text = File.ReadAllText(config);
			Assert.True(remote.IsServerValid());
			// With version 9.9 written, pingWebServices reports 9.9 and IsServerValid turns false.
			// Writing the text back and pinging again makes it true.
			File.WriteAllText(config, text.Replace("value=\"3.0\"", "value=\"9.9\""));
			Assert.Equal("9.9", c.pingWebServices());
			Assert.False(remote.IsServerValid());
			File.WriteAllText(config, text);
			c.pingWebServices();
			Assert.True(remote.IsServerValid());
		}

		[Fact]
		public void DocumentPropertiesAreKeptByTheServer()
		{
			Client c = new Client("80");
			// The properties are set on one client and read through a new one, so they are kept by
			// the server.
			c.m2mExtraEntityfromDoc = "campaign";
			c.MoreContactsfromDoc = "c1;c2";
			c.MoreContactsTablesfromDoc = "t1";
			Client next = new Client("80");
			Assert.Equal("campaign", next.m2mExtraEntityfromDoc);
			Assert.Equal("c1;c2", next.MoreContactsfromDoc);
			Assert.Equal("t1", next.MoreContactsTablesfromDoc);
		}

		[Fact]
		public void LicenceCountIsCachedByTheServer()
		{
			Client c = new Client("80");
			string bu = "";
			int count = 0;
			// The first call makes the server count the licences and cache the result.
			c.f_License_Count(ref bu, ref count);
			// Bert is disabled after that: the count the server cached stays.
			File.WriteAllText(server.Records, File.ReadAllText(server.Records).Replace("bert@example.org\" businessunitid=\"20000000-0000-0000-0000-000000000001\" isdisabled=\"0\"", "bert@example.org\" businessunitid=\"20000000-0000-0000-0000-000000000001\" isdisabled=\"1\""));
			// Both the count of 2 and the business unit Headquarters come from the server's cache
			// after the edit.
			Assert.Equal(2, c.f_License_Count(ref bu, ref count));
			Assert.Equal("Headquarters", bu);
			Assert.Equal(2, count);
		}

		[Fact]
		public void ActivitiesOnTheServer()
		{
			Client c = new Client("80");
			string doc = Path.Combine(server.Folder, "letter.doc");
			File.WriteAllText(doc, "content");
			// With a file path the letter gets an annotation whose objectid is the letter and
			// whose filename is the document's file name.
			string letter = c.f_CreateActivity("Offer", "d", "account", Adventure, "letter", "", false, doc, true);
			Assert.Equal("Offer", Record("letter", letter).GetAttribute("subject"));
			Assert.Contains(Records("annotation"), n => n.GetAttribute("objectid") == letter && n.GetAttribute("filename") == "letter.doc");
			// The same call returns an empty string for phonecall.
			Assert.Equal("", c.f_CreateActivity("x", "d", "account", Adventure, "phonecall", "", false, "", true));

			// Email and fax calls differ in their boolean arguments. The email is stored with
			// statecode 1 and a party with mask 2 holding the given address. The fax has statecode
			// 0 and a party with mask 1 pointing at the account.
			string mail = c.f_CreateEmailActivity("Hello", "d", Adventure, "account", "", true, "", true, "info@adventure.example");
			Assert.Equal("1", Record("email", mail).GetAttribute("statecode"));
			Assert.Contains(Records("activityparty"), p => p.GetAttribute("activityid") == mail && p.GetAttribute("participationtypemask") == "2" && p.GetAttribute("addressused") == "info@adventure.example");
			string fax = c.f_CreateFaxActivity("Fax", "d", Adventure, "account", "", false, "", false);
			Assert.Equal("0", Record("fax", fax).GetAttribute("statecode"));
			Assert.Contains(Records("activityparty"), p => p.GetAttribute("activityid") == fax && p.GetAttribute("participationtypemask") == "1" && p.GetAttribute("partyid") == Adventure);
			Assert.NotNull(Record("letter", c.f_CreateLetterActivity("L", "d", Adventure, "account", "", false, "", true)));

			// A successful delete returns an empty string. Deleting the same id again returns the
			// server's message containing Does Not Exist.
			Assert.Equal("", c.f_DeleteActivity(fax, "fax"));
			Assert.Null(Record("fax", fax));
			Assert.Contains("Does Not Exist", c.f_DeleteActivity(fax, "fax"));

			// With m2mExtraEntityfromDoc empty, f_campaign_status leaves the campaign activity at
			// statecode 0. With the campaign's id it sets statecode 1.
			c.m2mExtraEntityfromDoc = "";
			c.f_campaign_status();
			Assert.Equal("0", Record("campaignactivity", Campaign).GetAttribute("statecode"));
			c.m2mExtraEntityfromDoc = Campaign;
			c.f_campaign_status();
			Assert.Equal("1", Record("campaignactivity", Campaign).GetAttribute("statecode"));
		}

		/// <summary>
		/// Record returns null when no element matches, which the delete check relies on.
		/// </summary>
		XmlElement Record(string entity, string id) { return H.Record(entity, id, server.Records); }
		XmlElement[] Records(string entity) { return H.Records(entity, server.Records); }
	}

	public class ServerStartTests
	{
		[Fact]
		public void StartWithoutCrmLoginIsRefused()
		{
			// With the server name nohost, the process must end within 20 seconds with a nonzero
			// exit code and its connect message in the output.
			using (ServerProcess s = ServerProcess.Started("nohost", false))
			{
				Assert.True(s.Server.WaitForExit(20000));
				Assert.NotEqual(0, s.Server.ExitCode);
				Assert.Contains("Can not connect to MS CRM Server", s.Text);
			}
		}

		[Fact]
		public void ServerStartsOffline()
		{
			// offline true creates the local stores and passes the offline argument to the server.
			using (ServerProcess s = ServerProcess.Started("localhost", true))
			{
				Assert.Contains("RemoteServer ready", s.Text);
				Client c = new Client("80");
				Assert.True(c.IsServerOffline);
				Assert.Equal(new[] { "account", "contact", "systemuser" }, c.entities(false).Cast<entity>().Select(e => e.Name));
				Assert.Equal("u1", c.getuserid());
				// accountnames is the view from the served sync SQL, so reading Contoso through it
				// shows the SQL was applied at start.
				Assert.Contains("Contoso", c.f_fetchxml_direct("<fetch><entity name='accountnames'><attribute name='name'/></entity></fetch>"));
				Assert.Equal("4", ServerProcess.WrittenSetting("sqlsyncts", "4"));
			}
		}
	}
}
