/*
 * Holds a saved query's name and layout XML as plain get/set strings with no checks or conversion.
 */
using System.Collections;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace DalroRo
{
	public class savedquery_list
	{
		private string i_Name;
		private string i_LayoutXML;
				
		private ArrayList i_savedquery_list;
		public string LayoutXML {
			get { return i_LayoutXML; }
			set { i_LayoutXML = value; }
		}
		public string Name {
			get { return i_Name; }
			set { i_Name = value; }
		}
		
		/// <summary>
		/// Each instance gets its own empty ArrayList; Name and LayoutXML stay null until set.
		/// </summary>
		public savedquery_list()
		{
			i_savedquery_list = new ArrayList();
		}
	}
}
