using System;
using System.Windows.Forms;

namespace ALVORIA
{
	/// <summary>
	/// Starts the remoting server: online, or offline with the argument "offline".
	/// </summary>
	public class Start
	{
		[STAThread]
		static void Main(string[] args)
		{
			RemoteServer.RemoteServer.EndRemoteAccessEvent += new RemoteServer.RemoteServer.endRemoteAccess(Console.WriteLine);
			RemoteServer.RemoteServer.RegisterRemoteServer(args.Length > 0 && args[0] == "offline");
			RemoteServer.RemoteServer.InitCaching();
			RemoteServer.RemoteServer.ServerReady = true;
			Console.WriteLine("RemoteServer ready");
			Application.Run();
		}
	}
}
