/*
 * Wraps an IIS metabase connection to one web site and adds virtual directories under that site's
 * root. A constructor sets the server name, which defaults to localhost. Connect binds the shared
 * _iisServer entry to site 1 or to a given site number. CreateVirtualDirectory reads that entry,
 * so Connect must be called first.
 */
using System;
using System.DirectoryServices;
using System.Windows.Forms;

namespace WMMSUNInst
{
	/// <summary>
	/// Summary description for IISManager
	/// </summary>
	public class IISManager
	{
		/// <summary>
		/// Schema class passed to both Find and Add, so the root lookup and the new child are both
		/// IIS virtual directory objects.
		/// </summary>
		public static string VirDirSchemaName = "IIsWebVirtualDir";
		string _serverName;
		DirectoryEntry _iisServer;

		public IISManager(string serverName)
		{
			_serverName = serverName;
		}

		public IISManager()
		{
			_serverName = "localhost";
		}

		public void Connect()
		{
			try
			{
				// Building a DirectoryEntry does not contact the server, so a wrong server or site
				// name usually fails at the first property or child access rather than here.
				_iisServer = new DirectoryEntry("IIS://" + _serverName + "/W3SVC/1");
			}
			catch (Exception err)
			{
				throw new Exception("Could not connect to: " + _serverName, err);
			}
		}

		public void Connect(string pageID)
		{
			try
			{
				_iisServer = new DirectoryEntry("IIS://" + _serverName + "/W3SVC/" + pageID);
			}
			catch (Exception err)
			{
				throw new Exception("Could not connect to: " + _serverName, err);
			}
		}

		public void CreateVirtualDirectory(string nameDirectory, string realPath)
		{
			// get the root virutal directory 
			DirectoryEntry root = _iisServer.Children.Find("Root", VirDirSchemaName);
			// create the new virtual dir 
			try
			{
				DirectoryEntry newVirDir = root.Children.Add(nameDirectory, VirDirSchemaName);
				//Set properties 
                newVirDir.Properties["Path"].Value = realPath;
				// AppCreate with true makes the new directory an in-process application. The
				// AccessScript write below is wrapped so that a missing or unsettable property
				// does not stop the creation.
				newVirDir.Invoke("AppCreate", true);
				try
				{
					newVirDir.Properties["AccessScript"][0] = true;
				}
				catch{}
				// Commits the new child, then the root, then the site entry. Any failure in this
				// block is rethrown with "Error" prefixed to its message.
				newVirDir.CommitChanges(); 
				root.CommitChanges(); 
				_iisServer.CommitChanges();
				MessageBox.Show("Commit");
			}
			catch (Exception ex)
			{ 
				throw new Exception("Error " + ex.Message, ex); 
			}
		}

		/// <summary> 
		/// Gets or sets the servername. 
		/// </summary> 
		/// <value>The servername.</value> 
		public string ServerName 
		{ 
			get { return _serverName; }
			set { _serverName = value; }
		} 
	}
}
