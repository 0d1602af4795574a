// Part of the stand-in for the Microsoft CRM 3.0 CrmService: evaluates FetchXML (entity,
// attribute, all-attributes, filter/condition, link-entity, page/count) over the records of an
// organisation and answers <resultset morerecords='0|1'><result>...</result></resultset>.
using System;
using System.Collections;
using System.Globalization;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace ComToMSCRM.CrmServices
{
	public class FetchEvaluator
	{
		Organisation org;

		public FetchEvaluator(Organisation o)
		{
			org = o;
		}

		/// <summary>
		/// One condition on a field's text (null when absent). Text compares ignore case, as the
		/// CRM database does; the user operators compare with the signed-in user.
		/// </summary>
		public bool Match(string value, string op, string[] values)
		{
			string v0 = values.Length > 0 ? values[0] : null;
			// Only these operators are known here. CRM's FetchXML also has date operators such as
			// today or last-x-days, which throw in this stub.
			switch (op)
			{
				case "eq": return value != null && Organisation.SameId(value, v0);
				case "ne": return value == null || !Organisation.SameId(value, v0);
				case "null": return value == null || value == "";
				case "not-null": return value != null && value != "";
				case "eq-userid": return value != null && Organisation.SameId(value, org.UserId);
				case "ne-userid": return value == null || !Organisation.SameId(value, org.UserId);
				case "like": return value != null && Like(value, v0);
				case "not-like": return value == null || !Like(value, v0);
				case "in":
					foreach (string v in values) if (value != null && Organisation.SameId(value, v)) return true;
					return false;
				case "gt": return value != null && Compare(value, v0) > 0;
				case "ge": return value != null && Compare(value, v0) >= 0;
				case "lt": return value != null && Compare(value, v0) < 0;
				case "le": return value != null && Compare(value, v0) <= 0;
			}
			throw Organisation.Fault("Unsupported condition operator " + op);
		}

		static bool Like(string value, string pattern)
		{
			string re = "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
			return Regex.IsMatch(value, re, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		static int Compare(string a, string b)
		{
			double x, y;
			if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				return x.CompareTo(y);
			return string.Compare(a, b, true);
		}

		static string Field(XmlElement row, string name)
		{
			return row != null && row.HasAttribute(name) ? row.GetAttribute(name) : null;
		}

		bool FilterMatches(XmlElement filter, XmlElement row)
		{
			bool isOr = filter.GetAttribute("type") == "or";
			bool any = false;
			foreach (XmlNode n in filter.ChildNodes)
			{
				bool m;
				if (n.Name == "condition")
				{
					XmlElement c = (XmlElement)n;
					ArrayList vals = new ArrayList();
					if (c.HasAttribute("value")) vals.Add(c.GetAttribute("value"));
					foreach (XmlNode v in c.SelectNodes("value")) vals.Add(v.InnerText);
					m = Match(Field(row, c.GetAttribute("attribute")), c.GetAttribute("operator"), (string[])vals.ToArray(typeof(string)));
				}
				else if (n.Name == "filter") m = FilterMatches((XmlElement)n, row);
				else continue;
				if (isOr && m) return true;
				if (!isOr && !m) return false;
				any = true;
			}
			return !isOr || !any;
		}

		bool Matches(XmlElement entityNode, XmlElement row)
		{
			foreach (XmlNode f in entityNode.SelectNodes("filter"))
			{
				if (!FilterMatches((XmlElement)f, row)) return false;
			}
			return true;
		}

		/// <summary>
		/// The columns that one element (entity or link-entity) adds for one row, named with the
		/// prefix for linked entities (alias or entity name, then a dot).
		/// </summary>
		ArrayList Columns(XmlElement node, XmlElement row, string prefix)
		{
			ArrayList cols = new ArrayList();
			string entity = node.GetAttribute("name");
			foreach (XmlNode n in node.ChildNodes)
			{
				if (n.Name == "attribute")
				{
					string a = ((XmlElement)n).GetAttribute("name");
					cols.Add(new string[] { prefix + a, Field(row, a) });
				}
				else if (n.Name == "all-attributes" && row != null)
				{
					foreach (XmlAttribute a in row.Attributes) cols.Add(new string[] { prefix + a.Name, a.Value });
				}
			}
			return cols;
		}

		/// <summary>
		/// Expands one row by the element's link-entity children: each match gives a result row;
		/// an inner link with no match drops the row, an outer one keeps it without values.
		/// </summary>
		ArrayList Expand(XmlElement node, XmlElement row, string prefix)
		{
			ArrayList results = new ArrayList();
			results.Add(Columns(node, row, prefix));
			foreach (XmlNode n in node.ChildNodes)
			{
				if (n.Name != "link-entity") continue;
				XmlElement link = (XmlElement)n;
				string linkPrefix = (link.HasAttribute("alias") ? link.GetAttribute("alias") : link.GetAttribute("name")) + ".";
				ArrayList parts = new ArrayList();
				string to = Field(row, link.GetAttribute("to"));
				foreach (XmlElement other in org.Rows(link.GetAttribute("name")))
				{
					string from = Field(other, link.GetAttribute("from"));
					if (row != null && to != null && from != null && Organisation.SameId(to, from) && Matches(link, other))
					{
						parts.AddRange(Expand(link, other, linkPrefix));
					}
				}
				if (parts.Count == 0)
				{
					if (link.GetAttribute("link-type") != "outer") return new ArrayList();
					parts.Add(new ArrayList());
				}
				ArrayList joined = new ArrayList();
				foreach (ArrayList left in results)
				{
					foreach (ArrayList right in parts)
					{
						ArrayList both = new ArrayList(left);
						both.AddRange(right);
						joined.Add(both);
					}
				}
				results = joined;
			}
			return results;
		}

		public string Fetch(string fetchXml)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(fetchXml);
			}
			catch (XmlException ex)
			{
				throw Organisation.Fault("Invalid FetchXML: " + ex.Message);
			}
			XmlElement fetch = doc.DocumentElement;
			int page = fetch.HasAttribute("page") ? int.Parse(fetch.GetAttribute("page").Trim()) : 1;
			if (page < 1) page = 1;
			int count = fetch.HasAttribute("count") ? int.Parse(fetch.GetAttribute("count").Trim()) : 5000;
			XmlElement entityNode = (XmlElement)fetch.SelectSingleNode("entity");
			if (entityNode == null || org.Entity(entityNode.GetAttribute("name")) == null)
			{
				throw Organisation.Fault("Unknown entity in FetchXML");
			}
			ArrayList results = new ArrayList();
			foreach (XmlElement row in org.Rows(entityNode.GetAttribute("name")))
			{
				// Order elements and the fetch element's distinct attribute are ignored. Results
				// therefore come in the order Rows yields them and may repeat, whereas CRM sorts
				// them and can remove duplicates.
				if (Matches(entityNode, row)) results.AddRange(Expand(entityNode, row, ""));
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("<resultset morerecords='" + (results.Count > page * count ? "1" : "0") + "'>");
			for (int i = (page - 1) * count; i < results.Count && i < page * count; i++)
			{
				sb.Append("<result>");
				foreach (string[] col in (ArrayList)results[i])
				{
					if (col[1] != null) sb.Append("<" + col[0] + ">" + SecurityElement.Escape(col[1]) + "</" + col[0] + ">");
				}
				sb.Append("</result>");
			}
			sb.Append("</resultset>");
			return sb.ToString();
		}
	}
}
