using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>Test helpers: private members, a fresh copy of the sample CRM organisation, dialogs.</summary>
	public static class H
	{
		const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		public static object Get(object o, string name)
		{
			Type t = o as Type ?? o.GetType();
			for (; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, All);
				if (f != null) return f.GetValue(o is Type ? null : o);
				PropertyInfo p = t.GetProperty(name, All);
				if (p != null) return p.GetValue(o is Type ? null : o, null);
			}
			throw new MissingMemberException(name);
		}

		public static object Call(object o, string name, params object[] args)
		{
			Type t = o as Type ?? o.GetType();
			foreach (MethodInfo m in t.GetMethods(All))
			{
				if (m.Name == name && m.GetParameters().Length == args.Length)
				{
					try { return m.Invoke(o is Type ? null : o, args); }
					catch (TargetInvocationException ex) { throw ex.InnerException; }
				}
			}
			throw new MissingMethodException(name);
		}

		public static Control C(Control f, string name)
		{
			return f.Controls.Find(name, true)[0];
		}

		public static string Dir()
		{
			string d = Path.Combine(Path.GetTempPath(), "t" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			return d;
		}

		public const string SettingsKey = "Software\\ALVORIA EDV-Systeme\\CRMMailMerge";

		/// <summary>
		/// Sets values of the program's settings key (HKLM, and HKCU for servername) for one test;
		/// Dispose puts back what was there before.
		/// </summary>
		public class Settings : IDisposable
		{
			ArrayList undo = new ArrayList();

			public Settings Set(Microsoft.Win32.RegistryKey hive, string name, string value)
			{
				return Set(hive, SettingsKey, name, value);
			}

			public Settings Set(Microsoft.Win32.RegistryKey hive, string key, string name, string value)
			{
				Microsoft.Win32.RegistryKey k = hive.CreateSubKey(key);
				undo.Add(new object[] { hive, name, k.GetValue(name), key });
				k.SetValue(name, value);
				k.Close();
				return this;
			}

			public void Dispose()
			{
				undo.Reverse();
				foreach (object[] u in undo)
				{
					Microsoft.Win32.RegistryKey k = ((Microsoft.Win32.RegistryKey)u[0]).CreateSubKey((string)u[3]);
					if (u[2] == null) k.DeleteValue((string)u[1], false); else k.SetValue((string)u[1], u[2]);
					k.Close();
				}
			}
		}

		/// <summary>
		/// A fresh organisation and server folder (web.config copied from the program's), with the
		/// settings pointing at them; returns the settings to dispose.
		/// </summary>
		public static Settings NewServer(string server, string local, out string folder)
		{
			NewOrg();
			folder = Dir();
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server", "web.config"), Path.Combine(folder, "web.config"));
			Environment.SetEnvironmentVariable("SPS_STANDIN_ROOT", Dir());
			return new Settings().Set(Microsoft.Win32.Registry.LocalMachine, "path", folder)
				.Set(Microsoft.Win32.Registry.LocalMachine, "servername", server)
				.Set(Microsoft.Win32.Registry.CurrentUser, "servername", server)
				.Set(Microsoft.Win32.Registry.LocalMachine, "uselocalcommunication", local);
		}

		/// <summary>A fresh copy of the sample organisation for the CRM stand-in; returns its records file.</summary>
		public static string NewOrg()
		{
			string root = Dir();
			string src = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crm", "localhost");
			Directory.CreateDirectory(Path.Combine(root, "localhost"));
			foreach (string f in Directory.GetFiles(src)) File.Copy(f, Path.Combine(root, "localhost", Path.GetFileName(f)));
			Environment.SetEnvironmentVariable("CRM_STANDIN_ROOT", root);
			return Path.Combine(root, "localhost", "records.xml");
		}

		/// <summary>The records of an entity in a records.xml of the CRM stand-in (default: the current organisation's).</summary>
		public static XmlElement[] Records(string entity, string file = null)
		{
			XmlDocument d = new XmlDocument();
			d.Load(file ?? Path.Combine(Environment.GetEnvironmentVariable("CRM_STANDIN_ROOT"), "localhost", "records.xml"));
			return d.DocumentElement.SelectNodes(entity).Cast<XmlElement>().ToArray();
		}

		/// <summary>The record of an entity with the id, or null.</summary>
		public static XmlElement Record(string entity, string id, string file = null)
		{
			return Records(entity, file).FirstOrDefault(e => e.Attributes.Cast<XmlAttribute>().Any(a => a.Name.EndsWith("id") && a.Value == id && !a.Name.Contains("regarding") && a.Name != "objectid"));
		}

		/// <summary>The text of a message box (Mono paints it from a private field), or null.</summary>
		public static string MessageText(Form d)
		{
			return d.GetType().Name == "MessageBoxForm" ? (string)Get(d, "msgbox_text") : null;
		}

		/// <summary>Answers a message box with r.</summary>
		public static void Answer(Form d, DialogResult r)
		{
			d.DialogResult = r;
		}

		/// <summary>Clicks a button, also while Mono still counts an earlier dialog as modal.</summary>
		public static void Click(Control b)
		{
			Call(b, "OnClick", EventArgs.Empty);
		}

		/// <summary>Types a file name into a file dialog and clicks Open or Save.</summary>
		public static void ChooseFile(Form d, string file)
		{
			foreach (Control c in Descendants(d))
			{
				if (c.GetType() == typeof(ComboBox) && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown) c.Text = file;
			}
			foreach (Control c in Descendants(d))
			{
				if (c is Button && (c.Text.Replace("&", "") == "Save" || c.Text.Replace("&", "") == "Open")) { ((Button)c).PerformClick(); return; }
			}
		}

		static ArrayList Descendants(Control c)
		{
			ArrayList l = new ArrayList();
			foreach (Control k in c.Controls) { l.Add(k); l.AddRange(Descendants(k)); }
			return l;
		}

		/// <summary>
		/// Runs body while a timer hands each newly opened form (dialogs, message boxes) to handler,
		/// so that modal windows do not block the test.
		/// </summary>
		public static void Modal(Action<Form> handler, Action body)
		{
			ArrayList seen = new ArrayList();
			foreach (Form f in Application.OpenForms) seen.Add(f);
			Timer t = new Timer();
			t.Interval = 50;
			t.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
				{
					if (!seen.Contains(f) && f.Visible)
					{
						seen.Add(f);
						handler(f);
					}
				}
			};
			t.Start();
			try { body(); }
			finally { t.Stop(); t.Dispose(); }
		}
	}
}
