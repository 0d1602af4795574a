/*
 * Holds one user query's id, name, layout XML, fetch XML and returned type code as plain get/set
 * strings with no checks or conversion.
 */
using System.Collections;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace DalroRo
{
	public class userquery_list
	{
		private string i_Name;
		private string i_LayoutXML;
				
		private string i_FetchXML;
		private string i_returnedtypecode;
		private string i_userqueryid;
		private ArrayList i_userquery_list;
		public string FetchXML {
			get { return i_FetchXML; }
			set { i_FetchXML = value; }
		}
		/// <summary>
		/// The type code is stored as text, not a number, and is not parsed here.
		/// </summary>
		public string returnedtypecode {
			get { return i_returnedtypecode; }
			set { i_returnedtypecode = value; }
		}
		public string LayoutXML {
			get { return i_LayoutXML; }
			set { i_LayoutXML = value; }
		}
		public string Name {
			get { return i_Name; }
			set { i_Name = value; }
		}
		public string userqueryid {
			get { return i_userqueryid; }
			set { i_userqueryid = value; }
		}
		
		/// <summary>
		/// Each instance gets its own empty ArrayList; every string property stays null until set.
		/// </summary>
		public userquery_list()
		{
			i_userquery_list = new ArrayList();
		}
	}
}
