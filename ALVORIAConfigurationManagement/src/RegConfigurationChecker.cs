using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Collections;
namespace ALVORIA.ConfigurationManagement
{
    /// <summary>
    /// This class reads the values of the registry 
    /// and if a value is missing it adds it
    /// </summary>
    public class RegConfigurationChecker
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
                OnLog("[RegConfigurationChecker]" + msg);
            }
        }
        /// <summary>
        /// registry location as string "CRM..."
        /// </summary>
        private string registryRootLocation = string.Empty;
        /// <summary>
        /// hive base (HKLM// / HKCU//) is used
        /// </summary>
        public enum eHiveBase
        {
            /// <summary>
            /// registry will be accessed in HKLM
            /// </summary>
            HK_LOCAL_MACHINE = 0,
            /// <summary>
            /// registry will be accessed in HKCU
            /// </summary>
            HK_CURRENT_USER = 1
        }
        /// <summary>
        /// holds the hivebase information
        /// </summary>
        private eHiveBase hiveBase = eHiveBase.HK_LOCAL_MACHINE;
        /// <summary>
        /// holds the presets. once they have been defined with AddPreset 
        /// you must run CheckConfig() to process the items
        /// Presets are held in a sorted list
        /// the complete key is: RegistryRoot\KeyName, so you don't need to 
        /// include the registry root into the presets 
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
        /// creates a new registry checker object
        /// </summary>
        /// <param name="inHiveBase">hive to access</param>
        /// <param name="inRegistryRoot">registry\\location in hkcu/hklm\\YourLocation</param>
        public RegConfigurationChecker(eHiveBase inHiveBase,string inRegistryRoot)
        {
            this.hiveBase = inHiveBase;
            this.registryRootLocation = inRegistryRoot;
            presets = new System.Collections.SortedList();
        }
        /// <summary>
        /// Adds a SortedList item as preset
        /// </summary>
        /// <param name="inKey"></param>
        /// <param name="inValue"></param>
        public void AddPreset(string inKey, string inValue)
        {
            // Presets is created in the constructor and recreated by the Presets getter, so this
            // check only skips work if the field is set to null elsewhere.
            if (presets != null)
            {
                // Keys are stored in lowercase, so keys that differ only in case count as
                // duplicates and the first one added wins. A null key or value throws here.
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
        /// Adds a SortedList item as preset
        /// </summary>
        /// <param name="inKey">Key name</param>
        /// <param name="inValue">Value for the key</param>
        /// <param name="inRegBranch">Registry preset value that will be set for branch called e.g. : SOFTWARE\\Microsoft\\MSCRMPreset</param>
        public void AddPreset(string inKey, string inValue,string inRegBranch)
        {
            if (presets != null)
            {
                // The branch and the key are joined with a backslash, and CheckConfiguration later
                // splits them apart again into subkeys and a value name.
                string fullKey = inRegBranch.ToLower() + "\\" + inKey.ToLower();
                if (presets.ContainsKey(fullKey) == true)
                {
                    DoLog("Dublicate key rejected! " + inKey);
                    return;
                }
                presets.Add(fullKey, inValue);
                DoLog("AddPreset " + inRegBranch + "\\" + inKey + " / " + inValue);
            }
        }


        /// <summary>
        /// executes checking by the defined presets.
        /// </summary>
        /// <remarks>presets are defined by AddPreset</remarks>
        /// <param name="forceUpdate">forces an update of locations where the values are found to be empty</param>
        public void CheckConfiguration(bool forceUpdate)
        {
            try
            {

                #region open registry
                DoLog("Registry open");
                RegistryKey registryRoot = null;
                // CreateSubKey creates the root key when it is missing and opens it for writing,
                // which needs write access to the chosen hive.
                if (hiveBase == eHiveBase.HK_CURRENT_USER)
                {
                    registryRoot = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryRootLocation);
                    DoLog("Registry open HKCU\\" + registryRootLocation);
                }
                else if (hiveBase == eHiveBase.HK_LOCAL_MACHINE)
                {
                    registryRoot = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(registryRootLocation);
                    DoLog("Registry open HKLM\\" + registryRootLocation);
                }
                else
                {
                    DoLog("Constructor is not working correctly");
                }
                #endregion
                if (presets == null)
                {
                    DoLog("No presets defined");
                    return;
                }
                DoLog("Presets defined " + presets.Count);
                #region iterate values to edit
                for (int iValue = 0; iValue < presets.Count; iValue++)
                {
                    // Presets are kept in a SortedList, so they are processed in case-insensitive
                    // alphabetical order of the lowered key, not in the order AddPreset was
                    // called.
                    string key = presets.GetKeyList()[iValue].ToString();
                    DoLog("Checking preset " + key);
                    #region setup subkeys and value
                    // The last part is the value name and every part before it is a subkey, so
                    // "a\\b\\name" creates or opens a, then b, then sets "name". A key without a
                    // backslash is written directly under the root.
                    string[] subKeys = key.Split(new char[] { '\\' });
                    DoLog("Found subKeys " + subKeys.Length.ToString());
                    if (registryRoot == null)
                    {
                        DoLog("Registry root is null!!!!!");
                        return;
                    }
                    //navigate to last branch
                    RegistryKey navRoot = registryRoot;
                    for (int i = 0; i < subKeys.Length - 1; i++)
                    {
                        DoLog("Process subKey " + i.ToString());
                        // Empty parts are skipped, so a leading, trailing or doubled backslash
                        // does not create an unnamed subkey.
                        if (subKeys[i] != null && subKeys[i] != string.Empty)
                        {
                            try
                            {
                                // CreateSubKey opens the subkey when it already exists, so a
                                // preset can be checked repeatedly without creating duplicates.
                                navRoot = navRoot.CreateSubKey(subKeys[i]);
                                DoLog("Created new subKey " + subKeys[i]);
                            }
                            catch (Exception ex)
                            {
                                // Clearing navRoot makes the value step below skip this preset.
                                // The break only leaves the subkey loop, so the remaining presets
                                // are still processed.
                                navRoot = null;
                                DoLog("[ERROR] given subKey " + subKeys[i] + " could not be opened");
                                if (ex.InnerException != null)
                                {
                                    DoLog("Error Inner exception " + ex.InnerException.Message);
                                }
                                break;
                            }
                        }
                    }
                    #endregion
                    #region set value to last known value
                    DoLog("Process navroot value ");
                    if (navRoot != null)
                    {
                        //default set always
                        bool bSetDefaultValue = true;
                        #region get value state
                        DoLog("Determine valuename");
                        if (navRoot == null)
                        {
                            DoLog("Navigation root is null!!!!!");
                            return;
                        }
                        string value = null;
                        object valueI = navRoot.GetValue(subKeys[subKeys.Length - 1]);
                        //check out if the value is not (null)
                        if (valueI != null)
                        {
                            value = valueI.ToString();
                        }
                        //only modify if empty
                        if (value != null)
                        {
                            // A value is treated as missing when it is absent or when its string
                            // form is empty. Any other existing value is kept unless forceUpdate
                            // is set.
                            bSetDefaultValue = (value == string.Empty);

                        }
                        #endregion
                        //change the value if forced or if it's empty
                        if (bSetDefaultValue == true || forceUpdate == true)
                        {
                            try
                            {
                                // The value name is lowercase, because AddPreset lowers the keys.
                                // The data is always written as a string value.
                                navRoot.SetValue(subKeys[subKeys.Length - 1], presets.GetValueList()[iValue].ToString());
                                DoLog("Set/Create key " + navRoot.Name + "\\" + subKeys[subKeys.Length - 1] + ", value " + presets.GetValueList()[iValue].ToString());
                            }
                            catch (Exception ex)
                            {
                                navRoot = null;
                                DoLog("[ERROR] given Name " + subKeys[subKeys.Length - 1] + " could not be set");
                                if (ex.InnerException != null)
                                {
                                    DoLog("Error Inner exception " + ex.InnerException.Message);
                                }
                                // This break leaves the preset loop, so after the first failed
                                // write no further presets are applied.
                                break;
                            }
                        }
                        else
                        {
                            DoLog("Dropped change for key, value exists " + value);
                        }
                    }
                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from opening the root key ends the whole check here. It is only
                // logged and is never rethrown to the caller.
                DoLog("Error while changing the registry!" + ex.Message);
                if (ex.InnerException != null)
                {
                    DoLog("Error Inner exception " + ex.InnerException.Message);
                }
            }
        }
    }
}
