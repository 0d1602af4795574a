using System;
using ALVORIA.CrmDataProvider.Interfaces;
using ALVORIA.CrmDataProvider.DPSQL;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// Hands out the provider for a local store's connection string.
    /// </summary>
    public class CrmCommunication
    {
        public static ICrmCommunication GetProvider(string connectionString)
        {
            return new DPSQLCRM_Provider(connectionString, null);
        }

        /// <summary>
        /// Like GetProvider(connectionString); each statement is logged to logFile (a folder
        /// gets dpsql.log in it).
        /// </summary>
        public static ICrmCommunication GetProvider(string connectionString, string logFile)
        {
            return new DPSQLCRM_Provider(connectionString, logFile);
        }
    }
}
