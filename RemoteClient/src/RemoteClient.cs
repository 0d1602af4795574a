using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Microsoft.Win32;

namespace RemoteClient
{
	/// <summary>
	/// Connection of the client library to the remoting server on this machine.
	/// </summary>
	public class RemoteClient
	{
		private static bool channelRegistered = false;
		private static string settingsKey = "Software\\ALVORIA EDV-Systeme\\CRMMailMerge";

		/// <summary>
		/// true when the settings value uselocalcommunication is "true": the calls then run
		/// in-process instead of through the server.
		/// </summary>
		public bool useLocalCommunication = false;

		public IRemoteService.IRemoteService RemoteService;

		public RemoteClient()
		{
			// One TCP client channel per process.
			if (!channelRegistered)
			{
				ChannelServices.RegisterChannel(new TcpClientChannel(), false);
				channelRegistered = true;
			}
			string port = "9000";
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(settingsKey, false);
			if (rk != null)
			{
				port = rk.GetValue("tcpport", "9000").ToString();
				useLocalCommunication = rk.GetValue("uselocalcommunication", "false").ToString().ToLower() == "true";
			}
			RemoteService = (IRemoteService.IRemoteService)Activator.GetObject(typeof(IRemoteService.IRemoteService), "tcp://localhost:" + port + "/RemoteServer");
		}

		public void NotifyEndRemoteAccess(string methodName)
		{
			RemoteService.NotifyEndRemoteAccess(methodName);
		}
	}
}
