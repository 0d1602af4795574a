/*
 * Writes the connection settings into the CRMMailMerge key of the local-machine registry hive, and
 * the server name alone into the same key of the current user's hive, logging each step to the
 * console. On each checker, CheckConfiguration(true) is called only after all presets are added,
 * the same order WordMailMergeServerConfig uses. Without arguments the program uses the current
 * folder and localhost.
 */
using System;
using ALVORIA.ConfigurationManagement;

namespace WriteSettings
{
	/// <summary>
	/// Example of ALVORIAConfigurationManagement: writes the settings values that the starts need.
	/// Usage: WriteSettings.exe server-folder [servername]
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			string folder = args.Length > 0 ? args[0] : Environment.CurrentDirectory;
			string server = args.Length > 1 ? args[1] : "localhost";
			RegConfigurationChecker lm = new RegConfigurationChecker(RegConfigurationChecker.eHiveBase.HK_LOCAL_MACHINE, "Software\\ALVORIA EDV-Systeme\\CRMMailMerge");
			lm.OnLog += new RegConfigurationChecker.LogEvent(Console.WriteLine);
			lm.AddPreset("servername", server);
			lm.AddPreset("mscrmserver", server);
			lm.AddPreset("path", folder);
			lm.AddPreset("tcpport", "9000");
			lm.AddPreset("https", "false");
			lm.AddPreset("debug", "false");
			lm.AddPreset("uselocalcommunication", "false");
			lm.CheckConfiguration(true);
			// The current user's hive gets only servername, with the same value as the
			// machine-wide entry.
			RegConfigurationChecker cu = new RegConfigurationChecker(RegConfigurationChecker.eHiveBase.HK_CURRENT_USER, "Software\\ALVORIA EDV-Systeme\\CRMMailMerge");
			cu.OnLog += new RegConfigurationChecker.LogEvent(Console.WriteLine);
			cu.AddPreset("servername", server);
			cu.CheckConfiguration(true);
		}
	}
}
