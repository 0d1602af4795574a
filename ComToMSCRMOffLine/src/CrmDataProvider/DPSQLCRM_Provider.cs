/*
 * Turns a FetchXML query into one parameterized SQLite SELECT and renders the rows as resultset
 * XML. It also runs plain queries and scripts. Fetch reads paging, then hands the root entity to
 * Element. Element walks the child nodes recursively, using Filter and Condition for conditions
 * and adding a JOIN per link-entity. All of them share the columns, joins, where and values lists
 * and a table counter, so a value's position in values is always the N of its @pN placeholder.
 * Every ExecuteQuery and ExecuteScript call opens and closes its own connection, so no state lives
 * between calls apart from the log path.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Mono.Data.Sqlite;
using ALVORIA.CrmDataProvider.Interfaces;

namespace ALVORIA.CrmDataProvider.DPSQL
{
    /// <summary>
    /// Provider over a local SQLite store (connection string "Data Source=file"). Fetch turns
    /// the FetchXML this program writes into SQL with the values as parameters.
    /// </summary>
    public class DPSQLCRM_Provider : ICrmCommunication
    {
        public string offlineConnectionString = null;
        public string onlineConnectionString = null;
        private string connectionString;
        private string logFile;

        public DPSQLCRM_Provider(string connectionString, string logFile)
        {
            this.connectionString = connectionString;
            // An existing directory gets dpsql.log inside it, any other value is used as a file
            // path, and null turns logging off.
            if (logFile != null && Directory.Exists(logFile))
            {
                logFile = Path.Combine(logFile, "dpsql.log");
            }
            this.logFile = logFile;
        }

        private void Log(string sql)
        {
            if (logFile != null)
            {
                // Each entry is one line starting with a sortable local timestamp, which
                // ExecuteQuery and ExecuteScript write before running the SQL.
                File.AppendAllText(logFile, DateTime.Now.ToString("s") + " " + sql + Environment.NewLine);
            }
        }

        public DataTable ExecuteQuery(string sql, params object[] values)
        {
            Log(sql);
            using (SqliteConnection con = new SqliteConnection(connectionString))
            {
                con.Open();
                SqliteCommand cmd = new SqliteCommand(sql, con);
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.Add(new SqliteParameter("@p" + i, values[i]));
                }
                DataTable table = new DataTable();
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // The columns are typed object because SQLite keeps a type per value, not
                        // per column, so one column can mix numbers and text.
                        table.Columns.Add(reader.GetName(i), typeof(object));
                    }
                    object[] row = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        // Rows.Add(object[]) builds a new DataRow from the array's values, so one
                        // buffer can be reused for every row.
                        reader.GetValues(row);
                        table.Rows.Add(row);
                    }
                }
                return table;
            }
        }

        /// <summary>
        /// Runs a script of several statements in one transaction.
        /// </summary>
        public void ExecuteScript(string script)
        {
            Log(script);
            using (SqliteConnection con = new SqliteConnection(connectionString))
            {
                con.Open();
                // Commit runs only after the whole script has executed; if any statement throws,
                // Commit is skipped.
                SqliteTransaction tx = con.BeginTransaction();
                SqliteCommand cmd = new SqliteCommand(script, con, tx);
                cmd.ExecuteNonQuery();
                tx.Commit();
            }
        }

        /// <summary>
        /// An entity or attribute name from FetchXML, quoted; anything but letters, digits and _
        /// is refused, so names cannot carry SQL.
        /// </summary>
        private static string Name(string name)
        {
            // The first character must be a letter or underscore, so an empty name also throws.
            // For example, "account_id" becomes "\"account_id\"", and "a b" is refused. The double
            // quotes make SQLite read the name as an identifier.
            if (!Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                throw new ArgumentException("Invalid name in FetchXML: " + name);
            }
            return "\"" + name + "\"";
        }

        private string Condition(XmlElement c, string table, ArrayList values)
        {
            string col = table + "." + Name(c.GetAttribute("attribute"));
            string op = c.GetAttribute("operator");
            values.Add(c.GetAttribute("value"));
            string p = "@p" + (values.Count - 1);
            switch (op)
            {
                case "eq": return col + " = " + p + " COLLATE NOCASE";
                // The IS NULL branch is needed because in SQL NULL <> x is unknown, which would
                // silently drop rows without a value. NOCASE makes text compare
                // case-insensitively.
                case "ne": return "(" + col + " IS NULL OR " + col + " <> " + p + " COLLATE NOCASE)";
                case "like": return col + " LIKE " + p;
                case "not-like": return "(" + col + " IS NULL OR " + col + " NOT LIKE " + p + ")";
                case "gt": return col + " > " + p;
                case "ge": return col + " >= " + p;
                case "lt": return col + " < " + p;
                case "le": return col + " <= " + p;
                // null and not-null treat '' like NULL. Their empty value attribute stays in
                // values without being used, so the numbering stays aligned.
                case "null": return "(" + col + " IS NULL OR " + col + " = '')";
                case "not-null": return "(" + col + " IS NOT NULL AND " + col + " <> '')";
                case "in":
                    // The single value placeholder is dropped and replaced with one per <value>
                    // child. For example, with values at count 3 and two children, the result is
                    // IN (@p3, @p4).
                    values.RemoveAt(values.Count - 1);
                    ArrayList ps = new ArrayList();
                    foreach (XmlNode v in c.SelectNodes("value"))
                    {
                        values.Add(v.InnerText);
                        ps.Add("@p" + (values.Count - 1));
                    }
                    return col + " IN (" + string.Join(", ", (string[])ps.ToArray(typeof(string))) + ")";
                case "eq-userid":
                case "ne-userid":
                    values[values.Count - 1] = Environment.UserDomainName + "\\" + Environment.UserName;
                    return (op == "ne-userid" ? "NOT " : "") + "(" + col + " = (SELECT systemuserid FROM systemuser WHERE domainname = " + p + " COLLATE NOCASE))";
            }
            throw new ArgumentException("Unsupported condition operator " + op);
        }

        /// <summary>
        /// Nested filters share values, so the numbering continues across them. An empty filter
        /// gives "1 = 1" so it can still be ANDed. Any type other than "or" joins with AND.
        /// </summary>
        private string Filter(XmlElement filter, string table, ArrayList values)
        {
            ArrayList parts = new ArrayList();
            foreach (XmlNode n in filter.ChildNodes)
            {
                if (n.Name == "condition") parts.Add(Condition((XmlElement)n, table, values));
                if (n.Name == "filter") parts.Add(Filter((XmlElement)n, table, values));
            }
            if (parts.Count == 0) return "1 = 1";
            string join = filter.GetAttribute("type") == "or" ? " OR " : " AND ";
            return "(" + string.Join(join, (string[])parts.ToArray(typeof(string))) + ")";
        }

        /// <summary>
        /// Adds the columns, joins and filters of one entity or link-entity element.
        /// </summary>
        private void Element(XmlElement node, string table, string prefix, ArrayList columns, StringBuilder joins, ArrayList where, ArrayList values, ref int tables)
        {
            // Children are handled in document order, which fixes both the column order and the
            // parameter order. Link columns are named prefix+attribute, for example "c.fullname".
            foreach (XmlNode n in node.ChildNodes)
            {
                if (n.Name == "attribute")
                {
                    string a = ((XmlElement)n).GetAttribute("name");
                    columns.Add(table + "." + Name(a) + " AS \"" + prefix + a + "\"");
                }
                else if (n.Name == "all-attributes")
                {
                    foreach (DataRow r in ExecuteQuery("PRAGMA table_info(" + Name(node.GetAttribute("name")) + ")").Rows)
                    {
                        columns.Add(table + "." + Name(r["name"].ToString()) + " AS \"" + prefix + r["name"] + "\"");
                    }
                }
                else if (n.Name == "filter" && node.Name == "entity")
                {
                    where.Add(Filter((XmlElement)n, table, values));
                }
                else if (n.Name == "link-entity")
                {
                    XmlElement link = (XmlElement)n;
                    // The counter is passed by ref, so every link, nested ones included, gets a
                    // distinct alias t1, t2, and so on.
                    string t = "t" + (++tables);
                    // from is the linked table's column and to is the parent's. Link-entity
                    // filters go into ON, not WHERE, so an outer join still keeps parent rows that
                    // fail them.
                    string on = t + "." + Name(link.GetAttribute("from")) + " = " + table + "." + Name(link.GetAttribute("to")) + " COLLATE NOCASE";
                    foreach (XmlNode f in link.SelectNodes("filter"))
                    {
                        on = on + " AND " + Filter((XmlElement)f, t, values);
                    }
                    joins.Append((link.GetAttribute("link-type") == "outer" ? " LEFT JOIN " : " JOIN ") + Name(link.GetAttribute("name")) + " " + t + " ON " + on);
                    // The alias, or else the entity name, becomes the column prefix. A nested link
                    // uses only its own alias, not a chain of aliases.
                    string alias = link.HasAttribute("alias") ? link.GetAttribute("alias") : link.GetAttribute("name");
                    Element(link, t, alias + ".", columns, joins, where, values, ref tables);
                }
            }
        }

        /// <summary>
        /// Runs the FetchXML (entity, attribute, all-attributes, filter/condition, link-entity,
        /// page/count) and answers &lt;resultset morerecords='0|1'&gt;&lt;result&gt;...
        /// </summary>
        public string Fetch(string fetchXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(fetchXml);
            XmlElement fetch = doc.DocumentElement;
            XmlElement entity = (XmlElement)fetch.SelectSingleNode("entity");
            // page defaults to 1 and is clamped at 1, and count defaults to 5000. A non-numeric
            // attribute makes int.Parse throw.
            int page = fetch.HasAttribute("page") ? int.Parse(fetch.GetAttribute("page").Trim()) : 1;
            if (page < 1) page = 1;
            int count = fetch.HasAttribute("count") ? int.Parse(fetch.GetAttribute("count").Trim()) : 5000;
            ArrayList columns = new ArrayList();
            ArrayList where = new ArrayList();
            ArrayList values = new ArrayList();
            StringBuilder joins = new StringBuilder();
            int tables = 0;
            // The root table is always t0; tables starts at 0, so the first link gets t1.
            Element(entity, "t0", "", columns, joins, where, values, ref tables);
            // A dummy column named "" keeps the SELECT valid; rows then come out as empty
            // <result></result>.
            if (columns.Count == 0) columns.Add("1 AS \"\"");
            // One row beyond count is fetched to decide morerecords. For example, page 3 with
            // count 50 gives LIMIT 51 OFFSET 100, and 51 returned rows mean morerecords='1' with
            // 50 written.
            string sql = "SELECT " + string.Join(", ", (string[])columns.ToArray(typeof(string))) + " FROM " + Name(entity.GetAttribute("name")) + " t0" + joins
                + (where.Count > 0 ? " WHERE " + string.Join(" AND ", (string[])where.ToArray(typeof(string))) : "")
                + " LIMIT " + (count + 1) + " OFFSET " + ((page - 1) * count);
            DataTable table = ExecuteQuery(sql, values.ToArray());
            StringBuilder sb = new StringBuilder("<resultset morerecords='" + (table.Rows.Count > count ? "1" : "0") + "'>");
            for (int i = 0; i < table.Rows.Count && i < count; i++)
            {
                sb.Append("<result>");
                foreach (DataColumn c in table.Columns)
                {
                    object v = table.Rows[i][c];
                    // NULL values and the dummy column are left out. Values are escaped and
                    // formatted with the invariant culture, so numbers and dates don't depend on
                    // the machine's locale.
                    if (v != DBNull.Value && c.ColumnName != "")
                    {
                        sb.Append("<" + c.ColumnName + ">" + SecurityElement.Escape(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)) + "</" + c.ColumnName + ">");
                    }
                }
                sb.Append("</result>");
            }
            return sb.Append("</resultset>").ToString();
        }
    }
}
