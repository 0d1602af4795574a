/*
 * Checks the uninstall program, the configuration program and the IIS helper classes against an
 * installed layout built in a temporary folder. Installed copies the binaries into a server folder
 * and writes its web.config, a CRM web folder with isv.config.xml and an IIS metabase XML file. It
 * points IIS_METABASE at that file and adds registry values for two shares and a settings key.
 * Tests run the programs as Mono processes or call the classes directly, then read the files back.
 * Dispose removes the registry values and the variable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	/// <summary>An installed layout: server folder, CRM web folder, IIS metabase, templates share.</summary>
	public class Installed : IDisposable
	{
		/// <summary>
		/// RegPath gets a new GUID per instance, so each test writes and deletes its own settings
		/// key.
		/// </summary>
		public string Server, Crm, Metabase, RegPath = "Software\\TestsUninst" + Guid.NewGuid().ToString("N");
		const string Shares = "SYSTEM\\CurrentControlSet\\Services\\LanmanServer\\Shares";
		/// <summary>
		/// Test output folder holding the binaries copied into the layout and the server web.config
		/// template.
		/// </summary>
		static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

		public Installed()
		{
			string root = H.Dir();
			Server = Path.Combine(root, "mailmerge");
			Crm = Path.Combine(root, "crmweb");
			Directory.CreateDirectory(Path.Combine(Server, "bin"));
			Directory.CreateDirectory(Path.Combine(Server, "config"));
			Directory.CreateDirectory(Path.Combine(Crm, "_resources"));
			// The uninstall program and its libraries go to bin and the configuration program to
			// config, the folders Run and the config test start them from.
			foreach (string f in new[] { "WMMSUNInst.dll", "IISMetabase.dll", "WMI.dll", "UninstallExample.exe" }) File.Copy(Path.Combine(Bin, f), Path.Combine(Server, "bin", f));
			foreach (string f in new[] { "WordMailMergeServerConfig.exe", "ALVORIAConfigurationManagement.dll" }) File.Copy(Path.Combine(Bin, f), Path.Combine(Server, "config", f));
			// usesps is switched to true so the tests can see it blanked.
			File.WriteAllText(Path.Combine(Server, "web.config"), File.ReadAllText(Path.Combine(Bin, "server", "web.config")).Replace("\"usesps\" value=\"false\"", "\"usesps\" value=\"true\""));
			File.WriteAllText(Path.Combine(Crm, "loader.aspx"), "");
			// Two merge buttons point at ChooseTemplate.aspx with differently cased names, and one
			// unrelated button sits beside them.
			File.WriteAllText(Path.Combine(Crm, "_resources", "isv.config.xml"), "<configuration><Root /><Entities>"
				+ "<Entity name=\"account\"><ToolBar ValidForCreate=\"0\"><Button Title=\"Merge\" Url=\"http://srv/WordMailMergeServer/ChooseTemplate.aspx?type=1\" />"
				+ "<Button Title=\"Other\" Url=\"http://srv/other.aspx\" /></ToolBar></Entity>"
				+ "<Entity name=\"contact\"><ToolBar ValidForCreate=\"0\"><Button Title=\"Merge\" Url=\"http://srv/WordMailMergeServer/choosetemplate.aspx?type=2\" /></ToolBar></Entity>"
				+ "</Entities></configuration>");
			Metabase = Path.Combine(root, "MetaBase.xml");
			// Metabase with the CRM root, WordMailMergeServer and its Templates child, one
			// unrelated directory and a mime map holding .doc.
			File.WriteAllText(Metabase, "<configuration xmlns=\"urn:microsoft-catalog:XML_Metabase_V64_0\"><MBProperty>"
				+ "<IIsWebService Location=\"/LM/W3SVC\" AnonymousUserPass=\"secret\" DefaultDoc=\"default.aspx\" AccessRead=\"TRUE\" AccessExecute=\"FALSE\" AccessWrite=\"FALSE\" AuthBasic=\"FALSE\" AuthNTLM=\"TRUE\" ContentIndexed=\"FALSE\" EnableDefaultDoc=\"TRUE\" EnableDirBrowsing=\"FALSE\" AccessSSL=\"FALSE\" AccessScript=\"TRUE\" /><IIsFilters Location=\"/LM/W3SVC/Filters\" />"
				+ "<IIsWebServer Location=\"/LM/W3SVC/1\" ServerComment=\"Default Web Site\" />"
				+ "<IIsWebVirtualDir Location=\"/LM/W3SVC/1/ROOT\" Path=\"" + Crm + "\" AccessRead=\"TRUE\" />"
				+ "<IIsWebVirtualDir Location=\"/LM/W3SVC/1/ROOT/WordMailMergeServer\" Path=\"" + Server + "\" />"
				+ "<IIsWebVirtualDir Location=\"/LM/W3SVC/1/ROOT/WordMailMergeServer/Templates\" Path=\"" + Server + "\" />"
				+ "<IIsWebVirtualDir Location=\"/LM/W3SVC/1/ROOT/Other\" Path=\"/srv/other\" />"
				+ "<IIsMimeMap Location=\"/LM/MimeMap\" MimeMap=\".doc,application/msword\n.txt,text/plain\" />"
				+ "</MBProperty></configuration>");
			// The IIS classes under test edit the file this variable names, as the asserts on
			// Metabase show.
			Environment.SetEnvironmentVariable("IIS_METABASE", Metabase);
			// A templates share on the server folder and an unrelated share that uninstall must
			// keep.
			Set(Shares, "WordMailMergeTemplates", "Path=" + Server);
			Set(Shares, "OtherShare", "Path=/srv/other");
			Set(RegPath, "servername", "localhost");
		}

		static void Set(string key, string name, string value)
		{
			// CreateSubKey opens the key, or creates it if it does not exist.
			RegistryKey k = Registry.LocalMachine.CreateSubKey(key);
			k.SetValue(name, value);
			k.Close();
		}

		/// <summary>Runs the uninstall example from the server's bin folder, as an installer would (from /).</summary>
		public string Run(string step)
		{
			// The arguments are the settings key path and the step name, uninstall or cleanup.
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Server, "bin", "UninstallExample.exe") + "\" \"" + RegPath + "\" " + step);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			// Started from / so the program cannot rely on the current folder to find its files.
			psi.WorkingDirectory = "/";
			Process p = Process.Start(psi);
			// Standard output is read to the end before waiting, so a full pipe cannot block the
			// child.
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}

		/// <summary>A registry value as written to Mono's registry files (the other process wrote it).</summary>
		public static bool ShareExists(string name)
		{
			// Mono's file for the Shares key, read directly because another process made the
			// change.
			string file = "/etc/mono/registry/LocalMachine/system/currentcontrolset/services/lanmanserver/shares/values.xml";
			// Waits up to 50 × 100 ms only while the name is still present. A share that stays
			// costs the full 5 seconds and then returns true.
			for (int i = 0; i < 50 && File.ReadAllText(file).Contains("\"" + name + "\""); i++) Thread.Sleep(100);
			return File.ReadAllText(file).Contains("\"" + name + "\"");
		}

		public void Dispose()
		{
			RegistryKey k = Registry.LocalMachine.OpenSubKey(Shares, true);
			// false: no exception when the uninstall already removed the value.
			k.DeleteValue("WordMailMergeTemplates", false);
			k.DeleteValue("OtherShare", false);
			k.Close();
			Registry.LocalMachine.DeleteSubKeyTree(RegPath, false);
			Environment.SetEnvironmentVariable("IIS_METABASE", null);
		}
	}

	public class UninstallTests
	{
		[Fact]
		public void UnInstallRemovesTheAddOn()
		{
			using (Installed i = new Installed())
			{
				Assert.Contains("done", i.Run("uninstall"));
				string metabase = File.ReadAllText(i.Metabase);
				// No WordMailMergeServer location is left, Templates included, while Other stays.
				Assert.DoesNotContain("WordMailMergeServer", metabase);
				Assert.Contains("/LM/W3SVC/1/ROOT/Other", metabase);
				string isv = Path.Combine(i.Crm, "_resources", "isv.config.xml");
				XmlDocument doc = new XmlDocument();
				doc.Load(isv);
				Assert.Equal(new[] { "Other" }, doc.SelectNodes("//Button").Cast<XmlElement>().Select(b => b.GetAttribute("Title")));
				// The contact toolbar held only the lower-case merge URL, so the match ignores
				// case and the emptied toolbar is removed.
				Assert.Null(doc.SelectSingleNode("//Entity[@name='contact']/ToolBar"));
				// The previous isv.config.xml is kept as a .bak copy.
				Assert.Contains("choosetemplate.aspx?type=2", File.ReadAllText(isv + ".bak"));
				Assert.False(Installed.ShareExists("WordMailMergeTemplates"));
				Assert.True(Installed.ShareExists("OtherShare"));
				Assert.Contains("saved isv.config", File.ReadAllText(Path.Combine(i.Server, "install.log")));
				// usesps is blanked in web.config, not removed.
				Assert.Contains("key=\"usesps\" value=\"\"", File.ReadAllText(Path.Combine(i.Server, "web.config")));
			}
		}

		[Fact]
		public void CleanupDeletesSettingsAndWebConfig()
		{
			using (Installed i = new Installed())
			{
				Assert.Contains("done", i.Run("cleanup"));
				// Mono stores each registry key as a folder with a lower-case name, and cleanup
				// must remove the one for RegPath.
				Assert.False(Directory.Exists("/etc/mono/registry/LocalMachine/" + i.RegPath.ToLower().Replace("\\", "/")));
				string log = File.ReadAllText(Path.Combine(i.Server, "install.log"));
				Assert.Contains("Delete Subtree", log);
				Assert.Contains("Delete web.config", log);
				Assert.DoesNotContain("UnInstallError", log);
				Assert.False(File.Exists(Path.Combine(i.Server, "web.config")));
			}
		}

		[Fact]
		public void ConfigProgramBlanksSharePointSettings()
		{
			using (Installed i = new Installed())
			{
				ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(i.Server, "config", "WordMailMergeServerConfig.exe") + "\" uninstall");
				psi.UseShellExecute = false;
				Process.Start(psi).WaitForExit();
				XmlDocument doc = new XmlDocument();
				doc.Load(Path.Combine(i.Server, "web.config"));
				// All five SharePoint keys come out empty, while version keeps 3.0.
				foreach (string key in new[] { "usesps", "usespsfordocuments", "spsservername", "spstemplatessite", "spstemplatesfoldername" })
				{
					Assert.Equal("", ((XmlElement)doc.SelectSingleNode("//add[@key='" + key + "']")).GetAttribute("value"));
				}
				Assert.Equal("3.0", ((XmlElement)doc.SelectSingleNode("//add[@key='version']")).GetAttribute("value"));
			}
		}

		[Fact]
		public void CreatesAVirtualDirectory()
		{
			using (Installed i = new Installed())
			{
				WMMSUNInst.IISManager iis = new WMMSUNInst.IISManager();
				iis.Connect();
				// CreateVirtualDirectory shows a form, and H.Modal closes it so the call can
				// return.
				H.Modal(delegate(Form f) { f.Close(); }, delegate { iis.CreateVirtualDirectory("Docs", "/srv/docs"); });
				Assert.Contains("<IIsWebVirtualDir Location=\"/LM/W3SVC/1/ROOT/Docs\" Path=\"/srv/docs\" AppRoot=\"/LM/W3SVC/1/ROOT/Docs\" AccessScript=\"TRUE\"", File.ReadAllText(i.Metabase));
				// After connecting with "9", the same create call throws.
				iis.Connect("9");
				Assert.ThrowsAny<Exception>(() => iis.CreateVirtualDirectory("Docs", "/srv/docs"));
			}
		}

		[Fact]
		public void VirtualDirectoryIsCreatedChangedAndDeleted()
		{
			using (Installed i = new Installed())
			{
				string dir = Path.Combine(H.Dir(), "site");
				WMMSUNInst.VirtualDirectory created = new WMMSUNInst.VirtualDirectory("Site");
				// With Path set, CommitChanges also creates the folder.
				created.Path = dir;
				created.DefaltDoc = "index.aspx";
				created.CommitChanges();
				Assert.True(Directory.Exists(dir));
				Assert.Contains("Location=\"/LM/W3SVC/1/ROOT/Site\"", File.ReadAllText(i.Metabase));

				// Opening by parent path and name reads the stored entry back, DefaltDoc included.
				WMMSUNInst.VirtualDirectory existing = new WMMSUNInst.VirtualDirectory("IIS://localhost/W3SVC/1/Root/", "Site");
				Assert.Equal("index.aspx", existing.DefaltDoc);
				existing.AccessWrite = true;
				existing.CommitChanges();
				Assert.Contains("AccessWrite=\"TRUE\"", File.ReadAllText(i.Metabase));

				new WMMSUNInst.VirtualDirectory("Site").Delete();
				Assert.DoesNotContain("/ROOT/Site\"", File.ReadAllText(i.Metabase));
				// Deleting a directory that no longer exists throws.
				Assert.ThrowsAny<Exception>(() => new WMMSUNInst.VirtualDirectory("Site").Delete());
			}
		}

		[Fact]
		public void MimeTypeIsAddedOnlyWhenMissing()
		{
			using (Installed i = new Installed())
			{
				WMMSUNInst.MIMEType m = new WMMSUNInst.MIMEType();
				// .dot is missing and gets added; .doc already maps to application/msword and
				// keeps it.
				m.SetMimeTypeProperty("IIS://localhost/MimeMap", ".dot", "application/msword");
				m.SetMimeTypeProperty("IIS://localhost/MimeMap", ".doc", "application/other");
				string metabase = File.ReadAllText(i.Metabase);
				Assert.Contains(".dot,application/msword", metabase);
				Assert.Contains(".doc,application/msword", metabase);
				Assert.DoesNotContain("application/other", metabase);
			}
		}
	}
}
