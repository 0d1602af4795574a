/*
 * Writes timestamped, class-tagged lines to debugrc.log in a folder read from the registry, but
 * only when that key's debug value is "true". The constructor reads the path and flag once, and
 * each f_debug call then opens the file, writes one entry and closes it.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using ComToMSCRMOffLine.Controller;

namespace ComToMSCRMOffLine
{
	public class Debug
	{
		private string istrpath;
		private RegistryKey rk;

		private string istrClass = "";
		/// <summary>
		/// Stays "false" whenever the registry read fails, which keeps logging off.
		/// </summary>
		private string istrdebug = "false";
		
		public Debug(string astrClass)
		{
			istrClass = astrClass;
			
			//Registry 
			try
			{

				rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\"+RessourceController.GetString("registryroot")+"\\CRMMailMerge",false);
				
				istrpath = (String)rk.GetValue("path","NOTFOUND");
				// A missing path returns before the debug value is read, so logging stays off.
				if (istrpath == "NOTFOUND")
				{
					MessageBox.Show("RegistryKey path is missing!\r\nPlease inform your Systemadministrator."
						,"Error Registry2");
					return; 
				}
				istrdebug = (String)rk.GetValue("debug","false");
	
				f_debug("COMTOMSCRM DEBUGCLASS GENERATED________________________________________________");
			}
			catch
			{
				//just be quit eg. not running on wordclient but on server
			}
		}

		public void f_debug(string as_text)
		{
			f_debug(as_text, false);
		}
		
		public void f_debug(string as_text, bool ab_create)
		{
			try
			{
				// The comparison ignores case, so "TRUE" also enables logging.
				if (istrdebug.ToLower() == "true")
				{
					FileStream fs1 = null;
					if (ab_create)
					{
						// Passing true to ab_create empties the existing log.
						fs1 = new FileStream(istrpath + @"\debugrc.log", FileMode.Create);
					}
					else
					{
						fs1 = new FileStream(istrpath + @"\debugrc.log", FileMode.Append);
					}

					DateTime ldt_now = DateTime.Now;
					// Example: message "x" from class "A" becomes "<date time> <milliseconds>  A
					// x".
					as_text = ldt_now.ToString() + " " + ldt_now.ToString("fff") + "  " + 
								istrClass + "  " + as_text;

					byte[] buffer1 =	System.Text.Encoding.UTF8.GetBytes("\r\n" + as_text);
					fs1.Write(buffer1, 0, buffer1.Length);
									
					fs1.Close();
				}
			}
			catch (Exception e)
			{
				// Write failures show a message box and are not thrown to the caller.
				MessageBox.Show("f_debug Error:" + e.Message +"\r\n" + e.Source + "\r\n" + e.StackTrace + "\r\n"
					+ e.TargetSite + "\r\n" + e.InnerException
					,"WordMailMerge f_debug Error");
			}
		}
		
	}
}
