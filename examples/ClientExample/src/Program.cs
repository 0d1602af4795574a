using System;
using SharedObjects;

namespace ClientExample
{
	/// <summary>
	/// Example of the client library: asks the running RemoteServer (or, with
	/// uselocalcommunication, the CRM directly) and prints what comes back.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			RemoteClient.CommunicateToMSCRM3 crm = new RemoteClient.CommunicateToMSCRM3("80");
			Console.WriteLine("server offline: " + crm.IsServerOffline);
			Console.WriteLine("user: " + crm.getuserid());
			foreach (entity e in crm.entities(false))
			{
				Console.WriteLine("entity: " + e.Name + " (" + e.Displayname + ")");
			}
			Console.WriteLine(crm.f_FetchXML("", "<columns><column>name</column></columns>", "", "account", true, ""));
		}
	}
}
