/*
 * Adds a file extension to MIME type mapping to the MimeMap list of an IIS metabase node, and
 * leaves an existing mapping for that extension unchanged. Errors are not thrown. They are shown
 * in a message box asking the user to add the mapping by hand.
 */
using System;
using System.DirectoryServices;
using System.Windows.Forms;

namespace WMMSUNInst
{
	/// <summary>
	/// Summary description for MIMEType.
	/// </summary>
	public class MIMEType
	{
		public MIMEType()
		{
			
		}

		public void SetMimeTypeProperty(string metabasePath, string newExtension, string newMimeType)
		{
			try
			{
				DirectoryEntry W3Svc = new DirectoryEntry(metabasePath);
				PropertyValueCollection mimeTypes = W3Svc.Properties["MimeMap"];

				object mimeValue = null;

				//Check if existed already.
				foreach (object obj in mimeTypes)
				{
					// Each entry is cast to the IIS COM MIME type to read its extension. The
					// comparison is case-sensitive, so .DOC and .doc count as different
					// extensions.
					IISOle.IISMimeType mimeType = (IISOle.IISMimeType) obj;
					if (newExtension == mimeType.Extension)
					{
						mimeValue = obj;
					}
				}

				//New one.
				if (mimeValue == null)
				{
					IISOle.MimeMapClass mime = new IISOle.MimeMapClass();
					mime.Extension = newExtension;
					mime.MimeType = newMimeType;
                    
					//Add the new Mime-Type to the list.
					mimeTypes.Add(mime);

					//Persist to the IIS schema.
					W3Svc.CommitChanges();
				}

			}
			catch (Exception ex)
			{
				// Compares the whole exception message with this exact text to choose the message
				// saying MimeMap is absent at that path.
				if ("HRESULT 0x80005006" == ex.Message)
				{
					MessageBox.Show(" Property MimeMap does not exist at " + metabasePath + "\r\nYou have to ADD the MIME-type changes by hand as descriped in the HowToInstall.pdf!\r\n","Install Error");
				}
				else
				{
					MessageBox.Show("Failed in SetMimeTypeProperty with the following exception: \n" + ex.Message +  "\r\nYou have to ADD the MIME-type changes by hand as descriped in the HowToInstall.pdf!\r\n","Install Error");
				}
			}
		}

	}
}
