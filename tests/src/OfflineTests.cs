/*
 * Tests the client's offline mode against two local database files. Stores fills a metabase and a
 * database from the shipped SQL scripts and the constants below. It points the per-user client
 * settings in the registry at them and clears the static sync command. Each test then builds the
 * offline client, which reads those settings and the web.config in the server folder from
 * H.NewServer. Some tests call the database provider directly to see how fetch XML conditions,
 * links and paging come out. Serve and TcpPortFree supply a local HTTP endpoint and free ports for
 * the sync test and the remote server tests.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ALVORIA.CrmDataProvider.DPSQL;
using ComToMSCRMOffLine.CrmDataProvider;
using Microsoft.Win32;
using SharedObjects;
using Xunit;
using Offline = ComToMSCRMOffLine.CommunicateToMSCRM3;

namespace Tests
{
	public class OfflineTests
	{
		public static readonly string Me = Environment.UserDomainName + "\\" + Environment.UserName;

		/// <summary>
		/// Metadata rows run after the shipped metabase script: five entities and three account
		/// attributes. Only account, contact and systemuser have 'True' in the fifth column, and
		/// those three are what entities(false) returns below. The last attribute gives
		/// primarycontactid the referenced attribute contactid.
		/// </summary>
		const string MetaData =
			"INSERT INTO entity VALUES ('account','Account','Accounts','False','True','FilteredAccount','name','accountid','1');"
			+ "INSERT INTO entity VALUES ('contact','Contact','Contacts','False','True','FilteredContact','fullname','contactid','2');"
			+ "INSERT INTO entity VALUES ('systemuser','User','Users','False','True','FilteredSystemuser','fullname','systemuserid','8');"
			+ "INSERT INTO entity VALUES ('businessunit','Business Unit','Business Units','False','False','FilteredBusinessunit','name','businessunitid','10');"
			+ "INSERT INTO entity VALUES ('activityparty',NULL,NULL,'False','False',NULL,'partyid','activitypartyid','135');"
			+ "INSERT INTO attribute (EntityName, Name, Type, DisplayName) VALUES ('account','accountid','PrimaryKey',NULL);"
			+ "INSERT INTO attribute (EntityName, Name, Type, DisplayName) VALUES ('account','name','String','Account Name');"
			+ "INSERT INTO attribute (EntityName, Name, Type, DisplayName, ReferencedAttribute, ReferencingAttribute) VALUES ('account','primarycontactid','Lookup','Primary Contact','contactid','primarycontactid');";

		/// <summary>
		/// Sample rows: three accounts, with a1 and a3 owned by u1 and a3 without a city. Both
		/// contacts are linked to a1, and there is one saved query with returnedtypecode '1'. Row
		/// u1 is not here because its login is only known at run time; see Stores.
		/// </summary>
		const string Data =
			"INSERT INTO systemuser VALUES ('u2','Other','CRM\\other','','b1','0');"
				+ "INSERT INTO account (accountid, name, address1_city, ownerid) VALUES ('a1','Adventure Works','Vienna','u1');"
				+ "INSERT INTO account (accountid, name, address1_city, ownerid) VALUES ('a2','Blue Yonder','Graz','u2');"
				+ "INSERT INTO account (accountid, name, address1_city, ownerid) VALUES ('a3','Contoso',NULL,'u1');"
				+ "INSERT INTO contact (contactid, fullname, accountid) VALUES ('c1','Maria Berger','a1');"
				+ "INSERT INTO contact (contactid, fullname, accountid) VALUES ('c2','Eva Gruber','a1');"
				+ "INSERT INTO savedquery (savedqueryid, name, layoutxml, returnedtypecode) VALUES ('s1','Active Accounts','<grid/>','1');";

		/// <summary>
		/// Local stores with the shipped schema and a little data, the MSCRMClient connection
		/// strings pointing at them; returns the database provider.
		/// </summary>
		public static DPSQLCRM_Provider Stores(H.Settings settings)
		{
			// Folder from H.Dir that holds both database files of this call.
			string dir = H.Dir();
			// The shipped schema scripts are read from the sql folder next to the test binaries.
			string sql = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql");
			DPSQLCRM_Provider meta = new DPSQLCRM_Provider("Data Source=" + Path.Combine(dir, "metabase.db"), null);
			// Schema and metadata run as one script, so the INSERTs follow the CREATE statements
			// they depend on.
			meta.ExecuteScript(File.ReadAllText(Path.Combine(sql, "metabase.sql")) + MetaData);
			DPSQLCRM_Provider data = new DPSQLCRM_Provider("Data Source=" + Path.Combine(dir, "database.db"), null);
			data.ExecuteScript(File.ReadAllText(Path.Combine(sql, "database.sql")) + Data);
			// The login is passed as parameter @p0 because it comes from the environment at run
			// time and cannot be part of the constant Data.
			data.ExecuteQuery("INSERT INTO systemuser VALUES ('u1','Olga Offline',@p0,'','b1','0')", Me);
			// Per-user registry values the offline client reads to find both stores. They are set
			// through the test's H.Settings object, which the test's using block disposes.
			settings.Set(Registry.CurrentUser, "Software\\Microsoft\\MSCRMClient", "metabase", "Data Source=" + Path.Combine(dir, "metabase.db"))
				.Set(Registry.CurrentUser, "Software\\Microsoft\\MSCRMClient", "database", "Data Source=" + Path.Combine(dir, "database.db"));
			// The sync command is static and outlives a test, so emptying it keeps SQL fetched by
			// an earlier test away from these stores.
			OffLineConnection.sqlOfflineCommand = string.Empty;
			// Returns the database provider so tests can change rows or run fetches directly.
			return data;
		}

		[Fact]
		public void OfflineListsComeFromTheLocalStore()
		{
			string folder;
			// H.NewServer returns the settings object, and in folder the server folder whose
			// web.config the client reads.
			using (H.Settings s = H.NewServer("localhost", "false", out folder))
			{
				Stores(s);
				Offline c = new Offline("80");
				// entities(true) lists all five metabase rows in the order shown. entities(false)
				// keeps only the three flagged in the fifth column.
				Assert.Equal(new[] { "activityparty", "account", "businessunit", "contact", "systemuser" }, c.entities(true).Cast<entity>().Select(e => e.Name));
				Assert.Equal(new[] { "account", "contact", "systemuser" }, c.entities(false).Cast<entity>().Select(e => e.Name));
				// With two arguments businessunit is left out in every case shown. The second
				// argument set to true also drops activityparty, while the first makes no
				// difference with this data.
				Assert.Equal(new[] { "activityparty", "account", "contact", "systemuser" }, c.entities(true, false).Cast<entity>().Select(e => e.Name));
				Assert.Equal(new[] { "activityparty", "account", "contact", "systemuser" }, c.entities(false, false).Cast<entity>().Select(e => e.Name));
				Assert.Equal(new[] { "account", "contact", "systemuser" }, c.entities(false, true).Cast<entity>().Select(e => e.Name));
				// ObjectTypeCode comes from the last column of the entity row, '1' for account.
				Assert.Equal("1", ((entity)c.entities(false)[0]).ObjectTypeCode);
				ArrayList attrs = c.entityattributes("account");
				Assert.Equal(new[] { "accountid", "name", "primarycontactid" }, attrs.Cast<entityattributes>().Select(a => a.Name));
				Assert.Equal("contactid", ((entityattributes)attrs[2]).ReferencedAttribute);
				// The only saved query has returnedtypecode '1', the same code as account, so it
				// is listed for account and contact gets none.
				Assert.Equal("Active Accounts", ((savedquery_list)Assert.Single(c.savedquery("account", ""))).Name);
				Assert.Empty(c.savedquery("contact", ""));
				// the lists hold whole names: '_' is no wildcard
				new DPSQLCRM_Provider((string)Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\MSCRMClient").GetValue("metabase"), null)
					.ExecuteQuery("INSERT INTO entity (Name, Displayname, IsCustomizable) VALUES (@p0, @p1, 'True')", "new_document", "Document");
				// Swaps the businessunit entry in the server's web.config for newxdocument while
				// the same client stays in use, so the next call reads the changed file.
				File.WriteAllText(Path.Combine(folder, "web.config"), File.ReadAllText(Path.Combine(folder, "web.config")).Replace("value=\"businessunit\"", "value=\"newxdocument\""));
				// new_document was inserted into the metabase store with IsCustomizable 'True' and
				// now appears without building a new client.
				Assert.Contains(c.entities(false, true).Cast<entity>(), e => e.Name == "new_document");
			}
		}

		[Fact]
		public void OfflineQueriesRunOverTheLocalStore()
		{
			string folder;
			using (H.Settings s = H.NewServer("localhost", "false", out folder))
			{
				Stores(s);
				Offline c = new Offline("80");
				string cols = "<columns><column>name</column></columns>";
				// Search text "blue" finds Blue Yonder, so the match on the name column ignores
				// case.
				Assert.Equal("<resultset morerecords='0'><result><name>Blue Yonder</name></result></resultset>", c.f_FetchXML("blue", cols, "", "account", true, "name"));
				// The contact link is an inner join filtered to full names starting with M, so
				// only Maria Berger on a1 passes. Linked columns come back named alias.column.
				Assert.Equal("<resultset morerecords='0'><result><name>Adventure Works</name><c.fullname>Maria Berger</c.fullname></result></resultset>",
					c.f_FetchXML_with_links("", cols, "", "account", true, "", false,
					"<link-entity name='contact' from='accountid' to='accountid' alias='c'><attribute name='fullname'/><filter><condition attribute='fullname' operator='like' value='M%'/></filter></link-entity>")
					);
				// The current user is found through the login stored in row u1.
				Assert.Equal("<resultset morerecords='0'><result><fullname>Olga Offline</fullname></result></resultset>", c.f_Fetch_CurrentUser("<columns><column>fullname</column></columns>"));
				Assert.Contains("Adventure Works", c.f_fetchxml_direct("<fetch><entity name='account'><all-attributes/></entity></fetch>"));
				// An entity name holding SQL is refused with a message in the returned string
				// instead of an exception.
				Assert.Contains("Invalid name", c.f_fetchxml_direct("<fetch><entity name='account;drop table account'/></fetch>"));
			}
		}

		[Fact]
		public void OfflineUserAndSettings()
		{
			string folder;
			using (H.Settings s = H.NewServer("crm1", "false", out folder))
			{
				DPSQLCRM_Provider data = Stores(s);
				Offline c = new Offline("80");
				Assert.Equal("u1", c.getuserid());
				// ServerName gives back the name passed to H.NewServer, crm1 in this test.
				Assert.Equal("crm1", c.ServerName);
				// f_GetWebVerz returns the server folder that H.NewServer created.
				Assert.Equal(folder, c.f_GetWebVerz());
				Assert.Equal("3.0", c.GetServerVersion());
				// f_GetWebConfigEntry reads one key of the server's web.config by name.
				Assert.Equal("new_document", c.f_GetWebConfigEntry("freedocumententity"));
				Assert.Equal(new[] { "Mr.", "Mrs.", "Dr." }, c.f_GetNamesToCut());
				Assert.Equal(3, c.f_GetReplaceSpecialChars().Length);
				Assert.Equal(new[] { "contact", "account" }, c.f_GetM2MList());
				Assert.Equal("quotedetail", c.f_GetEntitiesExtra());
				Assert.Equal("(Quote Product)", c.f_GetEntitiesExtraCurve());
				Assert.Equal("false", c.f_UseSPS());
				Assert.Equal("false", c.f_UseSPSforDocuments());

				// without the database value the metabase still serves
				Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\MSCRMClient", true).DeleteValue("database");
				Assert.Equal(3, new Offline("80").entities(false).Count);

				// With u1 removed, no row carries the current login, and getuserid reports an
				// error string instead of throwing.
				data.ExecuteQuery("DELETE FROM systemuser WHERE systemuserid = @p0", "u1");
				Assert.StartsWith("ERROR: no user", c.getuserid());
				// With version 3.1 written to web.config, building a new client throws
				// IncompatibleException; the earlier constructions show that 3.0 is accepted.
				File.WriteAllText(Path.Combine(folder, "web.config"), File.ReadAllText(Path.Combine(folder, "web.config")).Replace("value=\"3.0\"", "value=\"3.1\""));
				Assert.Throws<ComToMSCRMOffLine.IncompatibleException>(() => new Offline("80"));
			}
		}

		[Fact]
		public void FetchTranslationConditionsLinksAndPaging()
		{
			string folder;
			using (H.Settings s = H.NewServer("localhost", "false", out folder))
			{
				DPSQLCRM_Provider d = Stores(s);
				// Runs a fetch on account with the given filter or link inside the entity element.
				// It returns the name values in result order, joined with commas, so each assert
				// compares one string.
				Func<string, string> names = delegate(string filter)
				{
					string r = d.Fetch("<fetch><entity name='account'><attribute name='name'/>" + filter + "</entity></fetch>");
					return string.Join(",", System.Text.RegularExpressions.Regex.Matches(r, "<name>([^<]*)</name>").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));
				};
				// 'VIENNA' matches 'Vienna', so eq compares without regard to case.
				Assert.Equal("Adventure Works", names("<filter><condition attribute='address1_city' operator='eq' value='VIENNA'/></filter>"));
				// ne also returns Contoso, whose city is NULL, so rows without a value count as
				// not equal.
				Assert.Equal("Blue Yonder,Contoso", names("<filter><condition attribute='address1_city' operator='ne' value='Vienna'/></filter>"));
				Assert.Equal("Contoso", names("<filter><condition attribute='address1_city' operator='null'/></filter>"));
				Assert.Equal("Adventure Works,Blue Yonder", names("<filter><condition attribute='address1_city' operator='not-null'/></filter>"));
				// eq-userid compares with the current user's id, u1, which owns a1 and a3.
				Assert.Equal("Adventure Works,Contoso", names("<filter><condition attribute='ownerid' operator='eq-userid'/></filter>"));
				Assert.Equal("Blue Yonder,Contoso", names("<filter><condition attribute='accountid' operator='in'><value>a2</value><value>a3</value></condition></filter>"));
				// The nested filter keeps its own terms under the outer or. '%works' matches
				// Adventure Works regardless of case, and gt 'a2' adds a3, Contoso.
				Assert.Equal("Adventure Works,Contoso", names("<filter type='or'><condition attribute='name' operator='like' value='%works'/><filter><condition attribute='accountid' operator='gt' value='a2'/></filter></filter>"));
				// The inner link repeats a1 once for each of its contacts, c1 and c2, and drops
				// accounts without contacts. The outer link keeps a2 and a3 once each.
				Assert.Equal("Adventure Works,Adventure Works", names("<link-entity name='contact' from='accountid' to='accountid'/>"));
				Assert.Equal("Adventure Works,Adventure Works,Blue Yonder,Contoso", names("<link-entity name='contact' from='accountid' to='accountid' link-type='outer'/>"));

				// With count 2, page 1 holds a1 and a2 and sets morerecords to 1 because a third
				// row follows. Page 2 holds only a3 and sets morerecords to 0.
				string page1 = d.Fetch("<fetch count='2' page='1'><entity name='account'><attribute name='name'/></entity></fetch>");
				string page2 = d.Fetch("<fetch count='2' page='2'><entity name='account'><attribute name='name'/></entity></fetch>");
				Assert.Equal("<resultset morerecords='1'><result><name>Adventure Works</name></result><result><name>Blue Yonder</name></result></resultset>", page1);
				Assert.Equal("<resultset morerecords='0'><result><name>Contoso</name></result></resultset>", page2);
				// An attribute name that is not a plain name is rejected with ArgumentException.
				Assert.Throws<ArgumentException>(() => d.Fetch("<fetch><entity name='account'><attribute name='name) FROM x --'/></entity></fetch>"));

				// with a log folder each statement is written to its dpsql.log
				string logDir = H.Dir();
				string cs = (string)Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\MSCRMClient").GetValue("database");
				// GetProvider gets the connection string from the user's database setting and the
				// log folder as its second argument.
				ALVORIA.CrmDataProvider.CrmCommunication.GetProvider(cs, logDir).ExecuteQuery("SELECT name FROM account WHERE accountid = @p0", "a1");
				Assert.Contains("SELECT name FROM account WHERE accountid = @p0", File.ReadAllText(Path.Combine(logDir, "dpsql.log")));
			}
		}

		/// <summary>An HTTP server on this machine that serves the offline SQL files once each.</summary>
		public static int Serve(string ts, string sql)
		{
			// Opens an HTTP listener under /WordMailMergeServer/ on a free local port and answers
			// requests on a background thread. A path ending in ts.txt gets ts and any other path
			// gets sql. The loop runs while the listener is listening and returns once GetContext
			// throws. The port is returned so callers can set localhost:port as the server
			// address.
			TcpPortFree port = new TcpPortFree();
			HttpListener l = new HttpListener();
			l.Prefixes.Add("http://localhost:" + port.Port + "/WordMailMergeServer/");
			l.Start();
			// The thread is a background thread, so it does not keep the test process alive.
			new Thread(delegate()
			{
				while (l.IsListening)
				{
					HttpListenerContext c;
					try { c = l.GetContext(); } catch { return; }
					byte[] b = System.Text.Encoding.UTF8.GetBytes(c.Request.Url.AbsolutePath.EndsWith("ts.txt") ? ts : sql);
					c.Response.OutputStream.Write(b, 0, b.Length);
					// Closing the response sends the body and ends the request before the next
					// GetContext.
					c.Response.Close();
				}
			}) { IsBackground = true }.Start();
			return port.Port;
		}

		[Fact]
		public void SyncSqlIsAppliedOnlyWhenRead()
		{
			string folder;
			using (H.Settings s = H.NewServer("localhost", "false", out folder))
			{
				Stores(s);
				// ts.txt out of reach, as usual offline: the stored timestamp stays
				s.Set(Registry.LocalMachine, "mscrmserver", "localhost:" + new TcpPortFree().Port).Set(Registry.LocalMachine, "https", "false").Set(Registry.LocalMachine, "sqlsyncts", "5");
				// The server address names a port where nothing listens, so the timestamp request
				// cannot succeed.
				OffLineConnection.GetSyncSQL();
				new OffLineConnection();
				// Reads sqlsyncts back from the machine-wide settings key that H.SettingsKey
				// names.
				Assert.Equal("5", Registry.LocalMachine.OpenSubKey(H.SettingsKey).GetValue("sqlsyncts").ToString());
				// no newer timestamp: nothing is read
				s.Set(Registry.LocalMachine, "mscrmserver", "localhost:" + Serve("5", "CREATE VIEW x AS SELECT 1;"));
				// The served timestamp 5 equals the stored 5, and equal counts as not newer, so
				// the command stays empty.
				OffLineConnection.GetSyncSQL();
				Assert.Equal("", OffLineConnection.sqlOfflineCommand);
			}
		}
	}

	/// <summary>A TCP port that is free on this machine.</summary>
	public class TcpPortFree
	{
		public int Port;
		public TcpPortFree()
		{
			// Binding to port 0 lets the system pick an unused port; the listener is stopped at
			// once and only the number is kept.
			System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			l.Start();
			Port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
		}
	}
}
