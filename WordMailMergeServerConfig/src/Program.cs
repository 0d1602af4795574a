using System;
using System.IO;
using System.Reflection;
using ALVORIA.ConfigurationManagement;

namespace WordMailMergeServerConfig
{
	/// <summary>
	/// Configuration program of the server folder; it lies in the folder's config subfolder.
	/// With "uninstall" it blanks the SharePoint settings of the server folder's web.config.
	/// </summary>
	class Program
	{
		/// <summary>
		/// This program's folder. The uninstall action starts it by a path with backslashes, which
		/// Mono keeps in the location, so they are turned into this system's separators.
		/// </summary>
		static string ProgramFolder()
		{
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location.Replace('\\', Path.DirectorySeparatorChar));
		}

		static void Main(string[] args)
		{
			// Started that way, the libraries beside the program are not found by themselves.
			AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs e)
			{
				return Assembly.LoadFrom(Path.Combine(ProgramFolder(), new AssemblyName(e.Name).Name + ".dll"));
			};
			if (args.Length > 0 && args[0] == "uninstall")
			{
				Uninstall(Path.GetDirectoryName(ProgramFolder()));
			}
		}

		static void Uninstall(string folder)
		{
			WebConfigurationChecker checker = new WebConfigurationChecker(folder);
			checker.OnLog += new WebConfigurationChecker.LogEvent(Console.WriteLine);
			foreach (string key in new string[] { "usesps", "usespsfordocuments", "spsservername", "spstemplatessite", "spstemplatesfoldername" })
			{
				checker.AddPreset(key, "");
			}
			checker.CheckConfiguration(true);
		}
	}
}
