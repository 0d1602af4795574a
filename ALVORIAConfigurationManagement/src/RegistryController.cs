using System;
using Microsoft.Win32;
namespace ALVORIA.ConfigurationManagement
{
    /// <summary>
    /// Allows checking and adding registry values
    /// </summary>
    /// <remarks>only in HKCU/HKLM\\Software supported</remarks>
    public class RegistryController
    {
        /// <summary>
        /// delegate for errors
        /// </summary>
        public delegate void ErrorOccuredDelegate(Exception ex);
        /// <summary>
        /// Registers a delegate to be raised on a error.
        /// </summary>
        public static event ErrorOccuredDelegate OnError = null;
        /// <summary>
        /// writes a registry key and value
        /// </summary>
        /// <param name="keyName">key to set</param>
        /// <param name="inValue">value to set</param>
        /// <param name="path">path (within HKCU)</param>
        public static void WriteRegistryKey(string keyName, string inValue, string path)
        {
            // CreateSubKey creates the whole path when it is missing, so this writes to HKCU even
            // when nothing existed before.
            using (RegistryKey rSubKey = Registry.CurrentUser.CreateSubKey(path))
            if (rSubKey!=null)
            {
                rSubKey.SetValue(keyName, inValue);
                return;
            }
            // The error is not thrown. It only reaches OnError subscribers, and if there are none
            // it passes unnoticed.
            RaiseOnError(new ArgumentOutOfRangeException(keyName));
        }
        /// <summary>
        /// reads a registry key and value
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string ReadRegistryKey(string keyName, string path)
        {
            using (RegistryKey rSubKey = Registry.CurrentUser.OpenSubKey(path))
            if (rSubKey != null)
            {
                // A missing value name returns an empty string, but a missing key returns null, so
                // callers can tell the two cases apart.
                if (rSubKey.GetValue(keyName) != null)
                {
                    return rSubKey.GetValue(keyName).ToString();
                }
                return string.Empty;
            }
            // This is reached only when the key path does not exist.
            RaiseOnError(new ArgumentOutOfRangeException(keyName));
            return null;
        }
        /// <summary>
        /// reads a registry key and value from local machine
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string ReadRegistryKeyLM(string keyName, string path)
        {
            // OpenSubKey does not create the path and opens it read-only, so this method never
            // changes HKLM.
            using (RegistryKey rSubKey = Registry.LocalMachine.OpenSubKey(path))
            if (rSubKey != null)
            {
                if (rSubKey.GetValue(keyName) != null)
                {
                    return rSubKey.GetValue(keyName).ToString();
                }
                return string.Empty;
            }
            RaiseOnError(new ArgumentOutOfRangeException(keyName));
            return null;
        }
        /// <summary>
        /// raises all error events
        /// </summary>
        /// <param name="ex"></param>
        public static void RaiseOnError(Exception ex)
        {
            if (OnError != null)
                OnError(ex);
        }
    }
}
