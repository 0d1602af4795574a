/*
 * Carries a saved query's name and layout XML between a property-based class and a serializable
 * struct.
 */
using System;

namespace SharedObjects
{
    [Serializable]
    public struct savequery_liststruct
    {
        public string i_Name;
        public string i_LayoutXML;
    }
    [Serializable]
    public class savedquery_list
    {

        private string i_Name;
        private string i_LayoutXML;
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
        /// Interns each non-null string, since string.Intern rejects null; FromStruct below copies
        /// the references back without interning.
        /// </summary>
        public savequery_liststruct ToStruct()
        {
            savequery_liststruct uqls = new savequery_liststruct();
            if (i_LayoutXML!=null)
            uqls.i_LayoutXML = string.Intern(i_LayoutXML);
            if (i_Name != null)
            uqls.i_Name = string.Intern(i_Name);
            return uqls;
        }
        public static savedquery_list FromStruct(savequery_liststruct uqls)
        {
            savedquery_list sq = new savedquery_list();
            sq.LayoutXML = uqls.i_LayoutXML;
            sq.Name = uqls.i_Name;
            return sq;
        }

    }
}
