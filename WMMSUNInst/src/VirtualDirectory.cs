using System;
using System.IO;
using System.DirectoryServices;

namespace WMMSUNInst
{
	/// <summary>
	/// Provides the ability to create, modify and delete a Virtual Directory.
	/// </summary>
	public class VirtualDirectory
	{
		private	string  name		    =   ""; // public property
		private string  anonymousUserPass   =   ""; // public property
		private string  path                =   ""; // public property
		private string  defaultDoc          =   ""; // public property

		private bool    accessRead          =   true; // public property
		private bool    accessExecute       =   false; // public property
		private bool    accessWrite         =   false; // public property
		private bool    authBasic           =   false; // public property
		private bool    authNTLM            =   true; // public property
		private bool    contentIndexed      =   false; // public property
		private bool    enableDefaultDoc    =   false; // public property
		private bool    enableDirBrowsing   =   false; // public property
		private bool    accessSSL           =   false; // public property
		private bool    accessScript        =   true; // public property

		private DirectoryEntry parent;
		private DirectoryEntry virdir;

		// Properties
		// -----------------------
		public string AnonymousUserPass
		{
			get{return anonymousUserPass;}
			set{anonymousUserPass = value;}
		}

		public string Path
		{
			get{return path;}
			// Assigning a path creates the folder on disk if it is missing, including when Init
			// loads it from an existing directory.
			set
			{
				path = value;
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			}
		}

		public string DefaltDoc
		{
			get{return defaultDoc;}
			set{defaultDoc = value;}
		}

		public bool AccessRead
		{
			get{return accessRead;}
			set{accessRead = value;}
		}

		public bool AccessExecute
		{
			get{return accessExecute;}
			set{accessExecute = value;}
		}

		public bool AccessWrite
		{
			get{return accessWrite;}
			set{accessWrite = value;}
		}

		public bool AuthBasic
		{
			get{return authBasic;}
			set{authBasic = value;}
		}

		public bool AuthNTLM
		{
			get{return authNTLM;}
			set{authNTLM = value;}
		}

		public bool ContentIndexed
		{
			get{return contentIndexed;}
			set{contentIndexed = value;}
		}

		public bool EnableDefaultDoc
		{
			get{return enableDefaultDoc;}
			set{enableDefaultDoc = value;}
		}

		public bool EnableDirBrowsing
		{
			get{return enableDirBrowsing;}
			set{enableDirBrowsing = value;}
		}

		public bool AccessSSL
		{
			get{return accessSSL;}
			set{accessSSL = value;}
		}

		public bool AccessScript
		{
			get{return accessScript;}
			set{accessScript = value;}
		}

		// Constructors
		// ----------------------------

		// SchemaClassName is either IisWebVirtualDir 
		// or IisWebDirectory

		/* Pass in something like: 
		 * VirtualDirectory VD1 = new VirtualDirectory("MyVirtualDirectory");
		 * which will look for the specificied Virtual Directory under the default
		 * website's root
		 */
		public VirtualDirectory(string VirDirName)
		{
			// Always resolves under site 1 of the local machine.
			Init("IIS://localhost/W3SVC/1/Root/"+VirDirName);
		}

		/* Pass in something like
		 * VirtualDirectory VD1 = new VirtualDirectory("IIS://localhost/W3SVC/1/Root/","MyVirtualDirectory");
		 */
		public VirtualDirectory(string IISpathToVirDirParent, string VirDirName)
		{
			Init(IISpathToVirDirParent.Trim(Convert.ToChar("/"))+"/"+VirDirName);
		}

		public VirtualDirectory(DirectoryEntry VirDir)
		{
			Init(VirDir);
		}

		private void Init(DirectoryEntry VirDir)
		{
			virdir = VirDir;
			parent = VirDir.Parent;
			name = VirDir.Name;
		}
                

		// Initialize DirectoryEntry objects based on a string path
		private void Init(string IISpathToVirDir)
		{
			string virtualDirPath = IISpathToVirDir.Replace("/LM/","IIS://localhost/");
			string LocalPath = virtualDirPath.TrimEnd(Convert.ToChar("/"));

			try
			{
				// A missing directory jumps to the catch with virdir still null, so CommitChanges
				// creates it. Any property missing or unreadable jumps there too. Values already
				// read are kept and the rest keep their field defaults.
				if (!DirectoryEntry.Exists(LocalPath))
				{
					throw new DirectoryNotFoundException(LocalPath);
				}
				Init(new DirectoryEntry (LocalPath));

				// These are only valid if the DIRECTORY already exists!
				// Try/Catch will deal with whether or not to set these and Parent/Name
				AnonymousUserPass = virdir.Properties["AnonymousUserPass"][0].ToString();
				Path = virdir.Properties["Path"][0].ToString();
				DefaltDoc = virdir.Properties["DefaultDoc"][0].ToString();

				AccessRead = (bool)virdir.Properties["AccessRead"][0];
				AccessExecute = (bool)virdir.Properties["AccessExecute"][0];
				AccessWrite = (bool)virdir.Properties["AccessWrite"][0];
				AuthBasic = (bool)virdir.Properties["AuthBasic"][0];
				AuthNTLM = (bool)virdir.Properties["AuthNTLM"][0];
				ContentIndexed = (bool)virdir.Properties["ContentIndexed"][0];
				EnableDefaultDoc = (bool)virdir.Properties["EnableDefaultDoc"][0];
				EnableDirBrowsing = (bool)virdir.Properties["EnableDirBrowsing"][0];
				AccessSSL = (bool)virdir.Properties["AccessSSL"][0];
				AccessScript = (bool)virdir.Properties["AccessScript"][0];

			}
			catch (Exception)
			{
				string[] dirs = LocalPath.Split(Convert.ToChar("/"));
				// For ".../Root/App" the name is "App" and the parent is ".../Root", so Delete and
				// CommitChanges can still work when the entry could not be read.
				name = dirs.GetValue(dirs.GetUpperBound(0)).ToString();
				parent = new DirectoryEntry (LocalPath.Substring(0,LocalPath.LastIndexOf("/")));
			}
		}

		// Deletes the VirtualDirectory
		public void Delete()
		{
			// Find throws when no child of this name and class exists. Removing the metabase entry
			// does not delete the physical folder.
			parent.Children.Remove(parent.Children.Find(name,"IIsWebVirtualDir"));
			parent.CommitChanges();
		}

		// Saves the new virtual directory 
		public void CommitChanges()
		{
			CommitChanges(false);
		}

		// Saves the new virtual directory -- optional: reset virdir field
		public void CommitChanges(bool resetVirDir)
		{
			if (resetVirDir)
			{
				virdir = null;
			}

			// A new directory is made an application with AppCreate. AnonymousUserPass is written
			// only when the directory already existed.
			if (virdir == null)   // this is a new virtual directory
			{
				virdir = parent.Children.Add(name,"IIsWebVirtualDir");
				virdir.Invoke("AppCreate", true);
				virdir.CommitChanges();
			}
			else
			{
				// only set if virtual directory already exists
				virdir.Properties["AnonymousUserPass"][0] = AnonymousUserPass; 
			}
			// Path, default document and all access and authentication flags are written for both
			// new and existing directories, then child and parent are committed.
			virdir.Properties["Path"][0] = Path;
			virdir.Properties["DefaultDoc"][0] = DefaltDoc;

			virdir.Properties["AccessRead"][0] = AccessRead;
			virdir.Properties["AccessExecute"][0] = AccessExecute;
			virdir.Properties["AccessWrite"][0] = AccessWrite;
			virdir.Properties["AuthBasic"][0] = AuthBasic;
			virdir.Properties["AuthNTLM"][0] = AuthNTLM;
			virdir.Properties["ContentIndexed"][0] = ContentIndexed;
			virdir.Properties["EnableDefaultDoc"][0] = EnableDefaultDoc;
			virdir.Properties["EnableDirBrowsing"][0] = EnableDirBrowsing;
			virdir.Properties["AccessSSL"][0] = AccessSSL;
			virdir.Properties["AccessScript"][0] = AccessScript;

			virdir.CommitChanges();
			parent.CommitChanges();

			// Both entries are closed here, so any later use of them rebinds to the metabase.
			virdir.Close();
			parent.Close();
		}
	}
}
