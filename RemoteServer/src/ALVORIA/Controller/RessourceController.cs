/*
 * Looks up named strings in resources embedded in the executing assembly, through one static
 * ResourceManager shared by all callers.
 */
using System.Reflection;
using System;
using System.Resources;

namespace ALVORIA.Controller
{
	
	/// <summary>
	/// Summary description for RessourceController.
	/// </summary>
	public class RessourceController
	{
		public static string GetString(string strName)
		{
			// Returns null for an unknown name, and uses the current UI culture.
			return rm.GetString(strName);
		}

		internal static ResourceManager rm = new ResourceManager("RemoteServer.Type", Assembly.GetExecutingAssembly());

		public RessourceController()
		{
		}


	}
}
