/*
 * Undoes an installation on this machine and logs each step to install.log in the install folder.
 * UnInstall runs the config tool with "uninstall" and reads a registry value. It then searches
 * every IIS site for a virtual directory whose folder holds loader.aspx and
 * _resources\isv.config.xml, and deletes its WordMailMergeServer child. Next it backs up that
 * isv.config.xml and removes toolbar buttons whose url contains is_url. Last, it deletes the
 * WordMailMergeTemplates share through WMI. Cleanup only removes the registry key tree and
 * web.config. Nearly every error is logged or shown, not thrown to the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.DirectoryServices;
using Microsoft.Win32;
using System.Xml;
using System.Runtime.InteropServices; // for RuntimeEnvironment.GetRuntimeDirectory
using System.Management;  // für WMI - share


namespace WMMSUNInst
{
	/// <summary>
	/// Summary description for InstallClass.
	/// </summary>
	public class InstallClass
	{
		/// <summary>
		/// Log file name, relative to the working directory until UnInstall or Cleanup replaces it
		/// with a full path in the install folder.
		/// </summary>
		string is_debugfile = "install.log";
		/// <summary>
		/// Substring matched without regard to case against toolbar button url attributes to pick
		/// the buttons to remove from isv.config.xml.
		/// </summary>
		string is_url = "/WordMailMergeServer/choosetemplate.aspx";

		public InstallClass()
		{
		}

		public void f_debug (string as_text)
		{
			f_debug(as_text, false);
		}
		/// <summary>
		/// Writes one entry to is_debugfile: CRLF, the local timestamp, a tab, then the text.
		/// ab_create recreates the file and otherwise the entry is appended. GetBytes never emits a
		/// byte-order mark, even with UTF8Encoding(true). Every exception is swallowed, so logging
		/// can never interrupt an uninstall.
		/// </summary>
		public void f_debug (string as_text, bool ab_create)
		{
			string ls_test = "";
			try
			{
				FileStream debugstream = null;
				ls_test +=  "*" + is_debugfile + "*";
				if (ab_create)
				{
					File.Delete(@"install.log");
					debugstream = new FileStream(is_debugfile, FileMode.Create);
				}
				else
				{
					debugstream = new FileStream(is_debugfile, FileMode.Append);
				}
				ls_test +=  "2";
				byte[] buffer;
				DateTime ld_Time;

				ls_test +=  "3";
				ld_Time = DateTime.Now;

				UTF8Encoding UniEncoding = new UTF8Encoding(true);

				buffer = UniEncoding.GetBytes("\r\n" + ld_Time.ToString() + "\t" + as_text);
				ls_test +=  "4";
				debugstream.Write(buffer, 0, buffer.Length);
				debugstream.Close();
				ls_test +=  "5";
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Steps run in a fixed order: config tool, registry read, site search, virtual directory
		/// delete, isv.config edit, share delete. If the config tool fails to start, or the
		/// registry value cannot be read, every later step is skipped. A missing key leaves sk1
		/// null and so fails the read. Failures in the later steps are logged, or for isv.config
		/// shown in a message box, and the next step still runs.
		/// </summary>
		public void UnInstall(string isMU, string inRegPath, string inRegBackupPath, string inUpgradeGUID)
		{
			bool changesmade = false;
			try
			{
				string ls_dirpath = "";
				string ls_virdir = "";
				string ls_aspdotnetDir = "";
				string currentDir = Assembly.GetExecutingAssembly().CodeBase;
				currentDir = currentDir.Replace(@"file:///", "");
				currentDir = currentDir.Replace(@"/", @"\");
				if (currentDir.Substring(currentDir.Length - 1, 1) == @"\")
				{
					currentDir = currentDir.Substring(0, currentDir.Length - 1);
				}
				currentDir = currentDir.ToLower().Replace(@"\bin\wmmsuninst.dll", "");
				is_debugfile = currentDir + @"\install.log";
				f_debug("Vor ISV.Config.xml ändern - delete sharepoint settings");
				System.Diagnostics.Process updateconfigprocess = new System.Diagnostics.Process();
				updateconfigprocess.StartInfo.FileName = currentDir + @"\config\WordMailMergeServerConfig.exe";
				updateconfigprocess.StartInfo.Arguments = "uninstall";
				updateconfigprocess.Start();
				// Waits for the config tool to finish before IIS or the registry are touched.
				updateconfigprocess.WaitForExit();

				RegistryKey sk1 = Registry.LocalMachine.OpenSubKey(inRegPath, false);
				try
				{
					string CRMServerName = sk1.GetValue("servername").ToString();
					sk1.Close();
					// Virdir lesen
					string templatedir = "";

					templatedir =  currentDir ;

					ls_aspdotnetDir = RuntimeEnvironment.GetRuntimeDirectory();

					// Each child of w3svc is scanned one level deep for a virtual directory whose
					// physical folder holds both marker files. ls_virdir and ls_dirpath keep the
					// last values read, so after the loops they describe a match only when
					// b_gefunden is true.
					DirectoryEntry root = new System.DirectoryServices.DirectoryEntry("IIS://" + System.Windows.Forms.SystemInformation.ComputerName + "/w3svc");
					bool b_gefunden = false;
					foreach (DirectoryEntry iisvirdirs in root.Children)
					{
						try
						{
							ls_virdir = iisvirdirs.Path;
							foreach (DirectoryEntry virdir in iisvirdirs.Children)
							{
								try
								{
									// Prüfen ob virdir 
									if (virdir.SchemaClassName == "IIsWebVirtualDir")
									{
										ls_virdir = virdir.Path.ToString();
										ls_dirpath =  virdir.Properties["Path"].Value.ToString(); 
										if (File.Exists(ls_dirpath + "\\loader.aspx") && File.Exists(ls_dirpath + @"\_resources\isv.config.xml"))
										{
											// This break leaves only the inner loop; the
											// b_gefunden check after it ends the outer loop too.
											b_gefunden = true;
											break;
										}
									}
								}
								catch (System.Exception e1)
								{
									f_debug("Exception " + e1.Message,false);
									// Rethrown as InstallError X1 and caught by the per-site
									// handler. One unreadable entry abandons the rest of that
									// site, but the search goes on to the next site.
									throw new System.Exception("InstallError X1:" + e1.Message);
								}
							}
							if (b_gefunden)
							{
								break;
							}
						}
						catch (System.Exception e2)
						{
							f_debug("Exception 2 " + e2.Message,false);
						}
					}

					// Wenn virtuelles Verz in web.config (bei update wird das CRM gefunden!)
					// dann delete
					if (b_gefunden)
					{
						try
						{
							// The found directory's ADSI path becomes the parent, so this removes
							// its child named WordMailMergeServer and commits the parent.
							VirtualDirectory vd1 = new VirtualDirectory(ls_virdir, "WordMailMergeServer");
							vd1.Delete();
						}
						catch (System.Exception e2)
						{
							f_debug("Exception 2 " + e2.Message,false);
						}
					}

					f_debug("Vor ISV.Config.xml ändern",false);

					// These guards are constant true, so the isv.config edit and the share removal
					// always run once the registry read has succeeded.
					if (true)  // test - ist jetzt immer!
					{
						if (true)
						{
							if (true)
							{
								if (true)
								{
									if (true)
									{
										try
								{
											f_debug("check isv.config",false);
											// Prüfen ob es das ISV.config gibt
											string ls_isvconfig = ls_dirpath + @"\_resources\isv.config.xml";
											f_debug("path to isv.config:" + ls_isvconfig,false);
											if (!File.Exists(ls_isvconfig))
											{
												f_debug("InstallError: Could not find isv.config of CRM\r\n" + ls_isvconfig,false);
												throw new System.Exception("InstallError: Could not find isv.config of CRM\r\n" + ls_isvconfig + "\r\n Please contact your System Administrator !\r\n");
											}

											// Backup von isv.config.
											f_debug("try to copy....",false);
											try
											{
												// Overwrites any earlier .bak. If the copy fails,
												// the throw skips the rewrite, so isv.config.xml
												// stays unedited.
												File.Copy(ls_isvconfig, ls_isvconfig + ".bak", true);
											}
											catch 
											{
												f_debug("Copy of isv.config to isv.config.bak where not successful",false);
												throw new System.Exception("InstallError: Copy of isv.config to isv.config.bak where not successful - cannot change isv.config !!!\r\n Please contact your System Administrator !\r\n");
											}

											// isv.config updaten
											XmlTextReader b = new XmlTextReader(new StreamReader(ls_isvconfig, System.Text.Encoding.Default)); 
											// A null resolver stops the reader from fetching
											// external DTDs or entities. The file is decoded with
											// the system default code page.
											b.XmlResolver = null;
											XmlDocument doc = new XmlDocument();
											//This next line does the main opening of the file...
											//(well the in-memory version of it anyway)
											try { doc.Load(b); }
											finally { b.Close(); }
											
											// For each Entity element, the last child named
											// toolbar in any case becomes toolbarnode.
											XmlNodeList nodeList = doc.GetElementsByTagName("Entity");
											bool toolbarfound = false;
											XmlNode toolbarnode = null;
											foreach(XmlNode node in nodeList) 
											{
												try
												{
													f_debug("EntityNode:" + node.Attributes["name"].Value,false);
												}
												catch
												{}
												bool b_found = false;
												foreach(XmlNode node2 in node.ChildNodes) 
												{
													if (node2.Name.ToLower() == "toolbar")
													{
														toolbarfound = true;
														toolbarnode = node2;
													}
												}
												if (toolbarfound)
												{
													// Removing a child while ChildNodes is being
													// enumerated breaks that enumeration. Each pass
													// therefore removes at most one matching button and
													// breaks, and the do-while rescans until a pass
													// finds none. Example: three buttons, two of them
													// matching, take three passes: remove, remove, none.
													// A toolbar left empty is removed from its entity.
													do 
													{
														b_found = false;
														f_debug("lb_toolbartag_gefunden:",false);
														foreach (XmlNode xl_node in toolbarnode.ChildNodes)
														{
															f_debug("lNode:" + xl_node.OuterXml.ToString(),false);
															try
															{
																// Nodes without attributes, such as comments or
																// text, make Attributes null. The resulting
																// exception is caught below, logged, and the node is
																// kept.
																foreach (XmlAttribute xl_attr in xl_node.Attributes)
																{
																	f_debug(" Attribute:" + xl_attr.Name + "=" + xl_attr.Value, false);

																	// Matches an attribute named url, trimmed and in any
																	// case, whose value contains is_url in any case, so
																	// a host prefix or a query string still matches.
																	if (xl_attr.Name.Trim().ToLower() == "url" && xl_attr.InnerText.ToLower().IndexOf(is_url.ToLower())!=-1)
																	{
																		f_debug(" found it - now deleteing this element",false);
																		b_found = true;
																		break;
																	}
																}
															}
															catch (System.Exception)
															{
																f_debug("error bei Name attribute2",false);

															}
															if (b_found)
															{
																f_debug("REmove Node",false);
																toolbarnode.RemoveChild(xl_node);
																if (toolbarnode.ChildNodes.Count == 0)
																{
																	f_debug("REmove Toolbar",false);
																	node.RemoveChild(toolbarnode);
																}
																break;
															}
														}
													}while (b_found);
												}
											}	
											b.Close();
											//You have to save it if you want your changes to take place!
											doc.Save(ls_isvconfig);
											f_debug("saved isv.config",false);
										}
										catch (System.Exception e)
										{
											f_debug("Exception " + e.Message,false);
											MessageBox.Show("Error while changing the isv.config.xml of MS CRM!\r\n" + e.Message + "\r\nYou have to make the changes by hand as described in the \"Implementation Guide for WordMailMerge.pdf\"!\r\nFor help contact your System Administrator", "UnInstall Error");
										}	
									}


									f_debug("Vor freigabe löschen",false);
									// Freigabe "Templates" löschen
									try
									{
										// WMI object path of the share to delete. The return code
										// from Delete is not looked at here, so only thrown
										// exceptions reach the log.
										ManagementObject share = new ManagementObject(@"Win32_Share='WordMailMergeTemplates'");  // freigabename ist ohne "UNTERSTRICHNAME" - im "" natürlich nicht ""drin!
										Delete(share);
									}
									catch (Exception ex)
									{
										f_debug("Fehler bei Freigabe löschen:" + ex.Message,false);
									}

									// Registry löschen
									if (changesmade)
									{
										f_debug("Delete Subtree");
										Registry.LocalMachine.DeleteSubKeyTree(inRegPath);
										// WebConfig löschen
										f_debug("Delete web.config");

										File.Delete(Path.GetFullPath(currentDir + @"\web.config"));
									}
								}
							}
						}
					}
				}
				catch (System.Exception e)
				{
					f_debug("UnInstallError:" + e.Message,false);
				}
			}
			catch (System.Exception e)
			{
				f_debug("UnInstallError:" + e.Message,false);
			}

		}

		/// <summary>
		/// Finds the install folder the same way UnInstall does, then deletes the HKLM key tree at
		/// inRegPath and the folder's web.config. DeleteSubKeyTree throws on a missing key, which
		/// is logged and also skips the web.config delete.
		/// </summary>
		public void Cleanup(string inRegPath, string inRegBackupPath)
		{
			try
			{
				string currentDir = Assembly.GetExecutingAssembly().CodeBase;
				currentDir = currentDir.Replace(@"file:///", "");
				currentDir = currentDir.Replace(@"/", @"\");
				if (currentDir.Substring(currentDir.Length - 1, 1) == @"\")
				{
					currentDir = currentDir.Substring(0, currentDir.Length - 1);
				}
				currentDir = currentDir.ToLower().Replace(@"\bin\wmmsuninst.dll", "");
				is_debugfile = currentDir + @"\install.log";
				RegistryKey sk1 = Registry.LocalMachine.OpenSubKey(inRegPath, false);

				try
				{
					// Virdir lesen
					string templatedir = "";

					templatedir =  currentDir ;


					// Registry löschen
					f_debug("Delete Subtree");
					Registry.LocalMachine.DeleteSubKeyTree(inRegPath);
					// WebConfig löschen
					f_debug("Delete web.config");

					File.Delete(Path.GetFullPath(currentDir + @"\web.config"));
				}
				catch (System.Exception e)
				{
					f_debug("UnInstallError:" + e.Message,false);
				}
			}
			catch (System.Exception e)
			{
				f_debug("UnInstallError:" + e.Message,false);
			}


		}

		/// <summary>
		/// Invokes the WMI Delete method on the given share and returns its ReturnValue as a uint.
		/// A failed bind or call throws rather than returning a code.
		/// </summary>
		public uint Delete(ManagementObject share) 
		{
			// no parameters to invoke when deleting a share, so this is null 
			ManagementBaseObject inParams = null;

			// invoke the Delete method of the win32_share WMI class and 
			// obtain the results of the invocation 
			ManagementBaseObject result = share.InvokeMethod("Delete", inParams, null);
			// gets the returned value from the Delete method 
			// 0 - success 
			// 2 - access denied 
			return Convert.ToUInt32(result.Properties["ReturnValue"].Value);
		}
	}
}
