using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Collections;
namespace ALVORIA.ConfigurationManagement
{
    /// <summary>
    /// This class checks the values of a web.config
    /// and if a value is missing it adds it as a new setting
    /// </summary>
    public class WebConfigurationChecker
    {
        /// <summary>
        /// used to log detailed information
        /// </summary>
        /// <param name="msg"></param>
        public delegate void LogEvent(string msg);
        /// <summary>
        /// triggers all other (UI related) objects to insert
        /// log information
        /// </summary>
        public event LogEvent OnLog;
        /// <summary>
        /// insert log
        /// </summary>
        /// <param name="msg"></param>
        private void DoLog(string msg)
        {
            if (OnLog != null)
            {
                OnLog("[WebConfigurationChecker]" + msg);
            }
        }
        /// <summary>
        /// web.config location (root)
        /// </summary>
        private string webConfigLocation = string.Empty;
        /// <summary>
        /// holds the presets. once they have been defined with AddPreset 
        /// you must run CheckConfig() to process the items
        /// Presets are held in a sorted list
        /// </summary>
        private System.Collections.SortedList presets = null;
        /// <summary>
        /// returns the presets list
        /// </summary>
        public System.Collections.SortedList Presets
        {
            get
            {
                if (presets == null)
                {
                    presets = new System.Collections.SortedList();
                }
                return presets;
            }
        }
        /// <summary>
        /// creates a new object, in location you must enter 
        /// the physical path e.g. C:\\Inetpub\\wwwroot\\foldername\\
        /// </summary>
        /// <param name="location"></param>
        public WebConfigurationChecker(string location)
        {
            DoLog("Initialized");
            this.webConfigLocation = location;
            DoLog("Initial location " + location);
            presets = new System.Collections.SortedList();
        }
        /// <summary>
        /// Adds a setting preset
        /// </summary>
        /// <param name="inKey"></param>
        /// <param name="inValue"></param>
        public void AddPreset(string inKey, string inValue)
        {
            if (presets != null)
            {
                if (presets.ContainsKey(inKey.ToLower()) == true)
                {
                    DoLog("Dublicate key rejected! " + inKey);
                    return;
                }
                presets.Add(inKey.ToLower(), inValue);
                DoLog("AddPreset " + inKey + " / " + inValue);
            }
        }
        /// <summary>
        /// executes checking by the defined presets.
        /// </summary>
        /// <remarks>presets are defined by AddPreset</remarks>
        /// <param name="forceUpdate">forces an update of locations where the values are found to be empty</param>
        public void CheckConfiguration(bool forceUpdate)
        {
            XmlNode appSettingNode = null;
            try
            {
                string fileWebConfig = webConfigLocation + "\\web.config";
                DoLog("Acessing " + fileWebConfig);

                if (File.Exists(fileWebConfig) == false)
                {
                    DoLog("Web.Config NOT FOUND!!!");
                    return;
                }

                #region open web.config for reading
                // Setting XmlResolver to null on both the reader and the document stops external
                // entities and DTDs from being resolved while the file is loaded.
                XmlTextReader reader = new XmlTextReader(fileWebConfig);
                reader.XmlResolver = null;
                XmlDocument docEdit = new XmlDocument();
                docEdit.XmlResolver = null;
                try { docEdit.Load(reader); }
                finally { reader.Close(); }
                DoLog("Web.Config opened");
                #endregion
                #region search for appsettings node
                // Only the "add" elements under appSettings are matched. New settings go under the
                // parent of the first one found.
                XmlNodeList nodesList = docEdit.SelectNodes("//*[local-name()='appSettings']/*[local-name()='add']");
                if (nodesList.Count > 0)
                {
                    appSettingNode = nodesList[0].ParentNode;
                }

                #endregion
                DoLog("Found settings : " + nodesList.Count);
                #region iterate values to edit
                for (int iNode = 0; iNode < nodesList.Count; iNode++)
                {
                    foreach (XmlAttribute attKeyNode in nodesList[iNode].Attributes)
                    {
                        #region search for user settings

                        if (attKeyNode.Name.Trim().ToLower() == "key")
                        {
                            DoLog("Identified key item");
                            //check for setting preset
                            if (presets.ContainsKey(attKeyNode.InnerText.ToLower()))
                            {
                                DoLog("Identified item " + attKeyNode.InnerText);
                                //insert
                                XmlAttribute attValueNode = nodesList[iNode].Attributes["value"];
                                if (attValueNode != null && (attValueNode.InnerText==null || attValueNode.InnerText == string.Empty || forceUpdate==true))
                                {
                                    DoLog("Prepare insert");
                                    attValueNode.InnerText = presets.GetValueList()[presets.IndexOfKey(attKeyNode.InnerText.ToLower())].ToString();
                                    DoLog("Setting default value for " + attKeyNode.InnerText.ToLower()
                                        + " to " + attValueNode.InnerText);
                                }
                                //takeover done remove from temporary list
                                presets.Remove(attKeyNode.InnerText.ToLower());
                            }

                        }

                        #endregion
                    }
                }
                #endregion
                #region add missing values to entry
                DoLog("Save settings : " + presets.Count);
                // New elements receive the lowercase key, so a setting later read with its
                // original case may not match.
                for (int i = 0; i < presets.Count; i++)
                {
                    DoLog("Creating new settings");
                    //check against null all the time
                    if (appSettingNode!=null)
                    {
                        XmlElement newNode = docEdit.CreateElement("add");
                        XmlAttribute attNode = docEdit.CreateAttribute("key");
                        attNode.Value = presets.GetKeyList()[i].ToString();
                        newNode.Attributes.Append(attNode);

                        attNode = docEdit.CreateAttribute("value");
                        attNode.Value = presets.GetValueList()[i].ToString();
                        newNode.Attributes.Append(attNode);
                        appSettingNode.AppendChild(newNode);
                        DoLog("Created new setting " + presets.GetKeyList()[i].ToString()
                            + " / value: " + presets.GetValueList()[i].ToString());
                    }
                }
                #endregion
                #region save changed web.config
                //save
                DoLog("Saving new settings");
                // The document is always saved, even when nothing changed, so the file's
                // formatting may be rewritten.
                docEdit.Save(fileWebConfig);
                DoLog("Save complete - finished");
                #endregion
            }
            catch (Exception ex)
            {
                // Load, parse and save errors are only logged. The file stays unchanged if the
                // error happens before Save.
                DoLog("Error while changing the web.config of MS CRM!" + ex.Message);
                if (ex.InnerException != null)
                {
                    DoLog("Error Inner exception " + ex.InnerException.Message);
                }
            }
        }
    }
}
