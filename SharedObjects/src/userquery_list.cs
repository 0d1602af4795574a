/*
 * Holds a user query's name, layout XML, fetch XML, returned type code and id as strings, and
 * converts them to and from a serializable struct. ToStruct interns each non-null field, so
 * identical XML or codes across many queries share one pooled string. FromStruct copies the five
 * references back unchanged.
 */
using System;

namespace SharedObjects
{
    [Serializable]
    public struct userquery_liststruct
    {
        public string i_Name;
        public string i_LayoutXML;
        public string i_FetchXML;
        public string i_returnedtypecode;
        /// <summary>
        /// Every field is a string, including the id and the type code, so nothing here parses or
        /// checks their format.
        /// </summary>
        public string i_userqueryid;

    }
    [Serializable]
    public class userquery_list
    {
        private string i_Name;
        private string i_LayoutXML;
        private string i_FetchXML;


        private string i_returnedtypecode;
        private string i_userqueryid;

        public string FetchXML
        {
            get { return i_FetchXML; }
            set { i_FetchXML = value; }
        }

        public string userqueryid
        {
            get { return i_userqueryid; }
            set { i_userqueryid = value; }
        }
        public string returnedtypecode
        {
            get { return i_returnedtypecode; }
            set { i_returnedtypecode = value; }
        }

    
        public string LayoutXML
        {
            get { return i_LayoutXML; }
            set { i_LayoutXML = value; }
        }
        public string Name
        {
            get { return i_Name; }
            set { i_Name = value; }
        }


        /// <summary>
        /// Null fields are skipped because string.Intern throws ArgumentNullException on null; they
        /// stay null in the returned struct.
        /// </summary>
        public userquery_liststruct ToStruct() {
            userquery_liststruct uqls = new userquery_liststruct();
            if (i_FetchXML !=null)
            uqls.i_FetchXML = string.Intern(i_FetchXML);
            if (i_LayoutXML !=null)
            uqls.i_LayoutXML = string.Intern(i_LayoutXML);
            if (i_Name !=null)
            uqls.i_Name = string.Intern(i_Name);
            if (i_returnedtypecode !=null)
            uqls.i_returnedtypecode = string.Intern(i_returnedtypecode);
            if (i_userqueryid !=null)
            uqls.i_userqueryid = string.Intern(i_userqueryid);
            return uqls;
        }
        /// <summary>
        /// All five fields survive a round trip through ToStruct and back.
        /// </summary>
        public static userquery_list FromStruct(userquery_liststruct uqls) {
            userquery_list uq = new userquery_list();
            uq.userqueryid = uqls.i_userqueryid;
            uq.FetchXML = uqls.i_FetchXML;
            uq.LayoutXML = uqls.i_LayoutXML;
            uq.Name = uqls.i_Name;
            uq.returnedtypecode = uqls.i_returnedtypecode;
            return uq;
        }

    }
}
