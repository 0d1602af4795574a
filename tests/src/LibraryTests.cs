/*
 * Tests the library pieces around the main window: the registry and web.config configuration
 * checkers, the registry controller, the struct round trips of the shared CRM objects, PostScript
 * distilling and XmlView rendering. Registry tests work under a key name made unique per test and
 * delete it in finally blocks where they write, and file tests use fresh temporary folders, so
 * runs do not see each other's values.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using ALVORIA.ConfigurationManagement;
using SharedObjects;
using Xunit;

namespace Tests
{
	public class ConfigurationTests
	{
		/// <summary>
		/// Format "N" gives 32 hex digits with no dashes, so each key name is new.
		/// </summary>
		static string NewKey() { return "Software\\TestsCfg" + Guid.NewGuid().ToString("N"); }

		[Fact]
		public void RegConfigurationCheckerWritesMissingPresets()
		{
			string root = NewKey();
			try
			{
				RegConfigurationChecker c = new RegConfigurationChecker(RegConfigurationChecker.eHiveBase.HK_LOCAL_MACHINE, root);
				c.AddPreset("TcpPort", "9000");
				c.AddPreset("Path", "/Srv/Folder");
				// The third argument is a sub path; the assertions below show names and key parts
				// stored in lowercase, Sub\Deep becoming sub\deep.
				c.AddPreset("Level", "X", "Sub\\Deep");
				// false writes only values that are missing.
				c.CheckConfiguration(false);
				RegistryKey k = Registry.LocalMachine.OpenSubKey(root);
				Assert.Equal("9000", k.GetValue("tcpport"));
				Assert.Equal("/Srv/Folder", k.GetValue("path"));
				Assert.Equal("X", k.OpenSubKey("sub").OpenSubKey("deep").GetValue("level"));

				Registry.LocalMachine.CreateSubKey(root).SetValue("tcpport", "1234");
				RegConfigurationChecker c2 = new RegConfigurationChecker(RegConfigurationChecker.eHiveBase.HK_LOCAL_MACHINE, root);
				c2.AddPreset("tcpport", "9000");
				c2.CheckConfiguration(false);
				// An existing value survives a check with false and is overwritten with true.
				Assert.Equal("1234", Registry.LocalMachine.OpenSubKey(root).GetValue("tcpport"));
				c2.CheckConfiguration(true);
				Assert.Equal("9000", Registry.LocalMachine.OpenSubKey(root).GetValue("tcpport"));
			}
			finally { Registry.LocalMachine.DeleteSubKeyTree(root); }
		}

		[Fact]
		public void RegConfigurationCheckerRejectsDuplicateInAnyCase()
		{
			RegConfigurationChecker c = new RegConfigurationChecker(RegConfigurationChecker.eHiveBase.HK_CURRENT_USER, NewKey());
			ArrayList log = new ArrayList();
			c.OnLog += delegate(string m) { log.Add(m); };
			c.AddPreset("Name", "first");
			c.AddPreset("NAME", "second");
			// Names are compared ignoring case: NAME is rejected, the first value stays, Presets
			// is keyed in lowercase and the rejection is logged.
			Assert.Single(c.Presets);
			Assert.Equal("first", c.Presets["name"]);
			Assert.Contains(log.ToArray(), m => ((string)m).Contains("Dublicate key rejected"));
		}

		[Fact]
		public void RegistryControllerReadsAndWrites()
		{
			string path = NewKey();
			Exception seen = null;
			RegistryController.ErrorOccuredDelegate h = delegate(Exception ex) { seen = ex; };
			// OnError is static, so the handler is removed in finally to keep it from firing in
			// other tests.
			RegistryController.OnError += h;
			try
			{
				RegistryController.WriteRegistryKey("servername", "crm1", path);
				Assert.Equal("crm1", RegistryController.ReadRegistryKey("servername", path));
				// A missing value in an existing key reads as an empty string and raises no error.
				Assert.Equal("", RegistryController.ReadRegistryKey("absent", path));
				Assert.Null(seen);
				Assert.Null(RegistryController.ReadRegistryKey("servername", path + "\\missing"));
				// A missing key reads as null and reports an ArgumentOutOfRangeException through
				// OnError.
				Assert.IsType<ArgumentOutOfRangeException>(seen);

				Registry.LocalMachine.CreateSubKey(path).SetValue("v", "lm");
				Assert.Equal("lm", RegistryController.ReadRegistryKeyLM("v", path));
				seen = null;
				Assert.Null(RegistryController.ReadRegistryKeyLM("v", path + "\\missing"));
				Assert.NotNull(seen);
			}
			finally
			{
				RegistryController.OnError -= h;
				// Both hives are cleaned because the writes go to the current user and the LM read
				// uses the local machine.
				Registry.CurrentUser.DeleteSubKeyTree(path);
				Registry.LocalMachine.DeleteSubKeyTree(path);
			}
		}

		static string TempDir()
		{
			string d = Path.Combine(Path.GetTempPath(), "cfg" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			return d;
		}

		[Fact]
		public void WebConfigurationCheckerSetsEmptyOrMissingSettings()
		{
			string d = TempDir();
			File.WriteAllText(Path.Combine(d, "web.config"),
				"<configuration><connectionStrings><add name='db' connectionString='x'/></connectionStrings><appSettings><add key='UseSPS' value=''/><add key='version' value='3.0'/></appSettings><other/></configuration>");
			WebConfigurationChecker w = new WebConfigurationChecker(d);
			// Preset names match settings ignoring case: the empty UseSPS is filled, the set
			// version is kept and the missing spsservername is added under appSettings.
			w.AddPreset("usesps", "False");
			w.AddPreset("version", "9.9");
			w.AddPreset("spsservername", "http://sps");
			w.CheckConfiguration(false);
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(d, "web.config"));
			Assert.Equal("False", doc.SelectSingleNode("//add[@key='UseSPS']/@value").Value);
			Assert.Equal("3.0", doc.SelectSingleNode("//add[@key='version']/@value").Value);
			Assert.Equal("appSettings", doc.SelectSingleNode("//add[@key='spsservername']").ParentNode.Name);

			WebConfigurationChecker f = new WebConfigurationChecker(d);
			f.AddPreset("version", "");
			// true overwrites even a set value, here turning 3.0 into an empty string.
			f.CheckConfiguration(true);
			doc.Load(Path.Combine(d, "web.config"));
			Assert.Equal("", doc.SelectSingleNode("//add[@key='version']/@value").Value);
		}

		[Fact]
		public void WebConfigurationCheckerWithoutWebConfigWritesNothing()
		{
			string d = TempDir();
			WebConfigurationChecker w = new WebConfigurationChecker(d);
			w.AddPreset("usesps", "false");
			w.CheckConfiguration(true);
			// Without a web.config the checker creates no file, even when forced.
			Assert.Empty(Directory.GetFileSystemEntries(d));
		}
	}

	public class SharedObjectsTests
	{
		[Fact]
		public void StructRoundTrips()
		{
			entity e = new entity();
			e.Name = "account"; e.Displayname = "Account"; e.PrimaryKey = "accountid"; e.ObjectTypeCode = "1";
			entityattributes a = new entityattributes();
			a.Name = "primarycontactid"; a.Type = "Lookup"; a.ReferencedAttribute = "contactid";
			picklist p = new picklist(); p.OptionValue = "1"; p.Description = "Hot";
			a.l_picklist.Add(p);
			entity nested = new entity(); nested.Name = "contact";
			entityattributes na = new entityattributes(); na.Name = "fullname";
			nested.l_entityattributes.Add(na);
			a.l_entity.Add(nested);
			entityattributes child = new entityattributes(); child.Name = "inner";
			a.l_entityattributes.Add(child);
			e.l_entityattributes.Add(a);

			// The attribute carries a picklist, a linked entity and a child attribute; all three
			// lists must survive ToStruct and FromStruct.
			entity back = entity.FromStruct(e.ToStruct());
			Assert.Equal("account", back.Name);
			Assert.Equal("1", back.ObjectTypeCode);
			entityattributes ba = (entityattributes)back.l_entityattributes[0];
			Assert.Equal("contactid", ba.ReferencedAttribute);
			Assert.Equal("Hot", ((picklist)ba.l_picklist[0]).Description);
			// A picklist field never set comes back as null.
			Assert.Null(((picklist)ba.l_picklist[0]).State);
			Assert.Equal("fullname", ((entityattributes)((entity)ba.l_entity[0]).l_entityattributes[0]).Name);
			Assert.Equal("inner", ((entityattributes)ba.l_entityattributes[0]).Name);

			relation r = new relation(); r.Name = "r1"; r.ReferencingEntity = "contact"; r.ReferencingAttribute = "parentcustomerid";
			relation rb = relation.FromStruct(r.ToStruct());
			Assert.Equal("parentcustomerid", rb.ReferencingAttribute);
			Assert.Equal("contact", rb.ReferencingEntity);

			savedquery_list s = new savedquery_list(); s.Name = "Active"; s.LayoutXML = "<grid/>";
			Assert.Equal("<grid/>", savedquery_list.FromStruct(s.ToStruct()).LayoutXML);
			userquery_list u = new userquery_list(); u.Name = "Mine"; u.FetchXML = "<fetch/>"; u.userqueryid = "id1"; u.returnedtypecode = "account";
			userquery_list ub = userquery_list.FromStruct(u.ToStruct());
			Assert.Equal("<fetch/>", ub.FetchXML);
			Assert.Equal("id1", ub.userqueryid);
		}
	}

	public class DistillAndViewTests
	{
		[Fact]
		public void DistillTurnsPostScriptIntoPdf()
		{
			string d = Path.Combine(Path.GetTempPath(), "ps" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			string ps = Path.Combine(d, "in.ps"), pdf = Path.Combine(d, "out.pdf");
			// A minimal one-page PostScript program printing one word.
			File.WriteAllText(ps, "%!PS\n/Helvetica findfont 20 scalefont setfont 72 720 moveto (Hello) show showpage\n");
			new Acrobat7Library.Distill().startDistill(ps, pdf);
			Assert.StartsWith("%PDF", File.ReadAllText(pdf).Substring(0, 4));
			// A missing input file must raise an exception.
			Assert.ThrowsAny<Exception>(() => new Acrobat7Library.Distill().startDistill(Path.Combine(d, "none.ps"), pdf + "2"));
		}

		[Fact]
		public void XmlViewRendersDocument()
		{
			XmlView.XmlView v = new XmlView.XmlView();
			v.IndentCharacter = XmlView.XmlView.IndentFormatting.Space;
			v.Indenting = 2;
			v.XmlText = "<?xml version='1.0'?><fetch a='1'><entity name='x'><!--c--><![CDATA[d]]><attribute>t</attribute><e/></entity></fetch>";
			// The expected text shows attribute quotes kept as written, the declaration rewritten
			// with double quotes, empty elements as "<e />" and CDATA content on its own line.
			string expected = "<?xml version=\"1.0\" ?>\n<fetch a='1'>\n  <entity name='x'>\n    <!--c-->\n    <![CDATA[\nd\n    ]]>\n    <attribute>t</attribute>\n    <e />\n  </entity>\n</fetch>";
			Assert.Equal(expected, v.Text.Replace("\r", ""));
			v.Select(3, 20);
			v.IndentCharacter = XmlView.XmlView.IndentFormatting.Tab;
			// Changing the indent character re-renders the text at once, two tabs per level since
			// Indenting is still 2, and a selection does not prevent it.
			Assert.Contains("\n\t\t<entity", v.Text.Replace("\r", ""));
			v.XmlText = "";
			// Empty XML gives empty text.
			Assert.Equal("", v.Text);
		}
	}
}
