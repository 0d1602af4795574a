// Stand-in for WMI's Win32_Share through System.Management: a share N is the value N under
// HKLM\SYSTEM\CurrentControlSet\Services\LanmanServer\Shares, where Windows keeps it; the
// Delete method removes it.
using System;
using System.Collections;
using Microsoft.Win32;

namespace System.Management
{
	public class ManagementException : Exception
	{
		public ManagementException(string message) : base(message)
		{
		}
	}

	public class InvokeMethodOptions
	{
	}

	public class PropertyData
	{
		public object Value;
	}

	public class PropertyDataCollection
	{
		private Hashtable data = new Hashtable();

		public PropertyData this[string propertyName]
		{
			get
			{
				if (!data.ContainsKey(propertyName)) data[propertyName] = new PropertyData();
				return (PropertyData)data[propertyName];
			}
		}
	}

	public class ManagementBaseObject
	{
		public PropertyDataCollection Properties = new PropertyDataCollection();
	}

	public class ManagementObject : ManagementBaseObject
	{
		private const string sharesKey = "SYSTEM\\CurrentControlSet\\Services\\LanmanServer\\Shares";
		private string share;

		/// <summary>Takes a path of the form Win32_Share='Name'.</summary>
		public ManagementObject(string path)
		{
			if (!path.StartsWith("Win32_Share='") || !path.EndsWith("'"))
			{
				throw new ManagementException("Invalid object path " + path);
			}
			share = path.Substring(13, path.Length - 14);
		}

		/// <summary>
		/// Delete removes the share and answers ReturnValue 0; a share that does not exist
		/// throws "Not found", as WMI does.
		/// </summary>
		public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
		{
			if (methodName != "Delete") throw new ManagementException("Method " + methodName + " is not supported");
			RegistryKey shares = Registry.LocalMachine.OpenSubKey(sharesKey, true);
			if (shares == null || shares.GetValue(share) == null) throw new ManagementException("Not found");
			shares.DeleteValue(share);
			shares.Close();
			ManagementBaseObject result = new ManagementBaseObject();
			result.Properties["ReturnValue"].Value = (uint)0;
			return result;
		}
	}
}
