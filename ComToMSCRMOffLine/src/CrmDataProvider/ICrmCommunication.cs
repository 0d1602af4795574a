using System;
using System.Data;

namespace ALVORIA.CrmDataProvider.Interfaces
{
    /// <summary>
    /// Access to one local CRM store (metabase or database).
    /// </summary>
    public interface ICrmCommunication
    {
        /// <summary>
        /// Runs sql; values are bound to the parameters @p0, @p1, ... in order.
        /// </summary>
        DataTable ExecuteQuery(string sql, params object[] values);

        /// <summary>
        /// Answers a FetchXML query in the CRM's resultset form.
        /// </summary>
        string Fetch(string fetchXml);
    }
}
