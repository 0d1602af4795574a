namespace UninstallExample
{
	/// <summary>
	/// Example of the uninstall action, called as an installer would from the server folder's
	/// bin folder: UninstallExample.exe settings-key [uninstall|cleanup] (default: both).
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			WMMSUNInst.InstallClass install = new WMMSUNInst.InstallClass();
			string step = args.Length > 1 ? args[1] : "";
			if (step != "cleanup")
			{
				install.UnInstall("", args[0], "", "");
			}
			if (step != "uninstall")
			{
				install.Cleanup(args[0], "");
			}
			System.Console.WriteLine("done");
		}
	}
}
