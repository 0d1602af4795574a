/*
 * Keeps one shared ResourceManager over the executing assembly's "ComToMSCRMOffLine.Type"
 * resources, so any class can fetch a named string or image through static calls.
 */
using System;
using System.Text;
using System.Resources;
using System.Reflection;

namespace ComToMSCRMOffLine.Controller
{
    public class RessourceController
    {
        internal static ResourceManager rm = new ResourceManager("ComToMSCRMOffLine.Type",
         Assembly.GetExecutingAssembly());
            
        public static string GetString(string strName)
        {
            // Returns null when no resource has this name.
            return rm.GetString(strName);
        }
        public static System.Drawing.Image GetImage(string strName)
        {
            return (System.Drawing.Image)rm.GetObject(strName);
        }

    }
}
