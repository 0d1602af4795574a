using System;
using System.IO;
using System.Xml;
namespace ALVORIA.ConfigurationManagement
{
    /// <summary>
    /// Reads settings of a web.config, as WebConfigurationChecker writes them
    /// </summary>
    public class WebConfigurationReader
    {
        /// <summary>
        /// value of the add element whose key is inKey (compared without case) in
        /// location\web.config; "" when the file or the setting is missing
        /// </summary>
        public static string GetEntry(string location, string inKey)
        {
            string fileWebConfig = location + "\\web.config";
            if (File.Exists(fileWebConfig) == false)
            {
                return string.Empty;
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(fileWebConfig);
            foreach (XmlElement add in doc.GetElementsByTagName("add"))
            {
                if (add.GetAttribute("key").ToLower() == inKey.ToLower())
                {
                    return add.GetAttribute("value");
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// a list setting, split at ';' (empty when missing)
        /// </summary>
        public static string[] GetList(string location, string inKey)
        {
            string value = GetEntry(location, inKey);
            return value.Length == 0 ? new string[0] : value.Split(';');
        }
    }
}
