/*
 * Builds CRM communication providers for a database and a metabase from connection strings in the
 * current user's registry, and can run a server-supplied SQL script through the database provider.
 * The static GetSyncSQL compares a timestamp downloaded from the configured CRM server with one
 * stored under the local machine registry and, when the server's is newer, downloads the script
 * into a static field. The constructor then creates the providers and, through ApplyOfflineSQL,
 * runs that script and stores the server timestamp as the local one. GetSyncSQL must therefore run
 * before the constructor for a script to be applied; the two static fields are the state they
 * share.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Interfaces;
using ALVORIA.CrmDataProvider.DPSQL;
using Microsoft.Win32;
using System.IO;
using System.Net;
using SharedObjects;

using ComToMSCRMOffLine.Controller;

namespace ComToMSCRMOffLine.CrmDataProvider
{
    /// <summary>
    /// Profides access to both connection strings with ICrmCommunication interface.
    /// </summary>
    public class OffLineConnection
    {
        private static Debug iDebug = new Debug("OffLineConnection");

        /// <summary>
        /// Stays null when the MSCRMClient key or its "database" value is missing; the same holds
        /// for the metabase provider and its "metabase" value.
        /// </summary>
        private ICrmCommunication databaseConnection = null;
        private ICrmCommunication metabaseConnection = null;
        private string metabaseConnectionString = null;
        private string databaseConnectionString = null;

        /// <summary>
        /// Set by GetSyncSQL and written to "sqlsyncts" only after the script has run without
        /// throwing.
        /// </summary>
        public static long lastSyncTSServer = 0;
        /// <summary>
        /// Filled by GetSyncSQL; it is never cleared here, so every later instance in the process
        /// runs it again.
        /// </summary>
        public static string sqlOfflineCommand = string.Empty;
        
        /// <summary>
        /// Initializes and OffLineConnection.
        /// </summary>
        public OffLineConnection()
        {
            iDebug.f_debug("OffLineConnection ctor()");

            // Within the constructor this local hides the Debug type name; it only chooses which
            // GetProvider overload is used.
            bool Debug = false;
            string logFilePath = null;

            String registryRoot = RessourceController.GetString("registryroot");

            iDebug.f_debug("registry root "+registryRoot);

            //reload debug state, should not be here, AsyncDPSQL is another dirty hack
			try
			{
			// Any failure is swallowed. A missing "path" value makes ToString throw on null, so
			// Debug stays false and no log path is passed.
			RegistryKey optionsKey = Registry.LocalMachine.OpenSubKey("Software\\"+registryRoot+"\\CRMMailMerge", false);
			if (optionsKey != null)
			{
				logFilePath = optionsKey.GetValue("path").ToString(); 
				// bool.Parse accepts "true" or "false" in any case; any other text throws and
				// leaves Debug false.
				Debug = bool.Parse(optionsKey.GetValue("debug", "false").ToString());
			}
			}
			catch{}

            //Replaces MSCRMClient. Can have any name.
            RegistryKey oRK = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\MSCRMClient");
            // Without this key neither provider is created and ApplyOfflineSQL is not called.
            if (oRK != null)
            {
                metabaseConnectionString = oRK.GetValue("metabase") as string;
                databaseConnectionString = oRK.GetValue("database") as string;

                if (databaseConnectionString != null)
                {
                    if (Debug)
                    {
                        databaseConnection = CrmCommunication.GetProvider(databaseConnectionString, logFilePath);
                    }
                    else
                    {
                        databaseConnection = CrmCommunication.GetProvider(databaseConnectionString);
                    }
                    // The cast assumes GetProvider returned a DPSQLCRM_Provider; otherwise
                    // InvalidCastException leaves the constructor. Both providers get the same
                    // pair: metabase as offline, database as online.
                    DPSQLCRM_Provider crmCom = (DPSQLCRM_Provider)databaseConnection;
                    crmCom.offlineConnectionString = metabaseConnectionString;
                    crmCom.onlineConnectionString = databaseConnectionString;
                }

                if (metabaseConnectionString != null)
                {
                    if (Debug)
                    {
                        metabaseConnection = CrmCommunication.GetProvider(metabaseConnectionString, logFilePath);
                    }
                    else
                    {
                        metabaseConnection = CrmCommunication.GetProvider(metabaseConnectionString);
                    }
                    DPSQLCRM_Provider crmCom = (DPSQLCRM_Provider)metabaseConnection;
                    crmCom.offlineConnectionString = metabaseConnectionString;
                    crmCom.onlineConnectionString = databaseConnectionString;
                }
                 iDebug.f_debug("Offline SQL Initiating");
                 // If the database provider is null, the cast call in ApplyOfflineSQL throws, is
                 // caught, and nothing is applied.
                 ApplyOfflineSQL();
             }
         }

        private void ApplyOfflineSQL()
        {
            if (!string.IsNullOrEmpty(sqlOfflineCommand)) {
                try
                {
                    
                    string registryRoot = RessourceController.GetString("registryroot");
                    
                    // Returning here skips the timestamp update, so the local value stays older
                    // and the script is downloaded and tried again on the next GetSyncSQL.
                    try
                    {
                        ((DPSQLCRM_Provider)databaseConnection).ExecuteScript(sqlOfflineCommand);
                    }
                    catch { return; }
                    
                    // Needs write access under HKLM; a failure falls to the outer catch, leaving
                    // the script applied but the timestamp unchanged.
                    RegistryKey optionsKey = Registry.LocalMachine.OpenSubKey("Software\\" + registryRoot + "\\CRMMailMerge", true);
                    if (optionsKey != null)
                    {
                        optionsKey.SetValue("sqlsyncts", lastSyncTSServer);
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }


        /// <summary>
        /// Returns a connection to the CRM database.
        /// </summary>
        public ICrmCommunication Database
        {
            get
            {
                return databaseConnection;
            }
        }

        /// <summary>
        /// Returns a connection the CRM metabase.
        /// </summary>
        public ICrmCommunication Metabase
        {
            get
            {
                return metabaseConnection;
            }
        }
        private static string ReadRemoteFile(string inLocation)
        {
            // Returns the whole response body as text, sent with the current Windows user's
            // credentials; any network or HTTP error propagates to the caller.
            WebRequest Request = WebRequest.Create(inLocation);
            // We are going to set the Credentials to DefaultCredentials
            Request.Credentials = CredentialCache.DefaultCredentials;

            using (WebResponse Response = Request.GetResponse())
            using (StreamReader sr = new StreamReader(Response.GetResponseStream()))
            {
                return sr.ReadToEnd();
            }
        }
        public static void GetSyncSQL(){
            iDebug.f_debug("GetSyncSQL SQL Initiating");
            string registryRoot = RessourceController.GetString("registryroot");

            RegistryKey optionsKey = Registry.LocalMachine.OpenSubKey("Software\\" + registryRoot + "\\CRMMailMerge", false);
            if (optionsKey != null)
            {
                string mscrmserver = optionsKey.GetValue("mscrmserver", "").ToString();
                string https = optionsKey.GetValue("https", "").ToString();
                if (https != null && https.ToLower() == "true")
                {
                    https = "https";
                }
                else
                {
                    https = "http";
                }
                string tsurl = https + "://" + mscrmserver + "/WordMailMergeServer/ts.txt";
                iDebug.f_debug("Getting timestamp from : " + tsurl);
                try
                {
                    // The body must parse as a long, with surrounding whitespace allowed. On
                    // failure the method returns, leaving lastSyncTSServer unchanged (0 on a first
                    // run) and no script loaded.
                    lastSyncTSServer = long.Parse(OffLineConnection.ReadRemoteFile(tsurl));
                    iDebug.f_debug("timestamp remote is : "+lastSyncTSServer);
                }
                catch (System.Exception f)
                {
                    iDebug.f_debug("TimeSTamp error : " + f.Message);
                    return;
                }
                // A missing "sqlsyncts" reads as 0. A server value of 42 then triggers a download,
                // while an equal value does not.
                string localtsstr = optionsKey.GetValue("sqlsyncts", 0).ToString();
                iDebug.f_debug("timestamp local is : " + localtsstr);
                // A non-numeric local value makes long.Parse throw here, outside any catch.
                if (long.Parse(localtsstr) < lastSyncTSServer)
                {
                    iDebug.f_debug("New SQL read");
                    string sqlurl = https + "://" + mscrmserver + "/WordMailMergeServer/crmviews.txt";
                    iDebug.f_debug("New SQL read from : "+sqlurl);
                    try
                    {
                        sqlOfflineCommand=OffLineConnection.ReadRemoteFile(sqlurl);
                        iDebug.f_debug("New SQL read size " + sqlOfflineCommand.Length.ToString());
                        try
                        {
                            RegistryKey optionsKey2 = Registry.LocalMachine.OpenSubKey("Software\\" + registryRoot + "\\CRMMailMerge", true);
                            if (optionsKey2 != null)
                            {
                                // Set as soon as the script is downloaded, before the constructor
                                // has applied it.
                                optionsKey2.SetValue("offlineenabled", "true"); 
                            }
                        }
                        catch { }
                    }
                    catch (System.Exception f)
                    {
                        iDebug.f_debug("SQL Read error " + f.Message);
                    }

                }
            }
            else
            {
                // Reached only when the CRMMailMerge key is missing; GetSyncSQL then does nothing
                // else.
                MessageBox.Show("Error reading registry in OfflineConnection/GetSyncSQL");
            }
        }

    }
}
