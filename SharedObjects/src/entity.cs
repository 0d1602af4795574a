/*
 * Converts entity metadata between a mutable class, whose attributes sit in an untyped ArrayList,
 * and a serializable struct snapshot, whose attributes are a typed array. FromStruct builds an
 * entity and rebuilds each entityattributestruct through entityattributes.FromStruct. ToStruct
 * interns every non-null string and calls ToStruct on each attribute. An attribute can itself hold
 * entities, so both conversions recurse through the whole tree together with the entityattributes
 * code.
 */
using System;
using System.Collections;

namespace SharedObjects
{
    /// <summary>
    /// Flat value snapshot of an entity. Fields that ToStruct skips stay null, and after ToStruct
    /// completes, i_entityattributes is a non-null array, empty when the list is empty.
    /// </summary>
    [Serializable]
    public struct entitystruct
    {
        public string i_DisplayName;
        public string i_Name;
        public string i_DisplayCollectionName;
        public string i_IsCustomEntity;
        public string i_IsCustomizable;
        public string i_ReportViewName;
        public string i_PrimaryField;
        public string i_PrimaryKey;
        public string i_ObjectTypeCode;
        public entityattributestruct[] i_entityattributes;
    }
    [Serializable]
    public class entity
    {
        private string i_ObjectTypeCode;
        public string ObjectTypeCode
        {
            get { return i_ObjectTypeCode; }
            set { i_ObjectTypeCode = value; }
        }
        private string i_DisplayName;
        private string i_Name;
        private string i_DisplayCollectionName;
        public string DisplayCollectionName
        {
            get { return i_DisplayCollectionName; }
            set { i_DisplayCollectionName = value; }
        }
        private string   i_IsCustomEntity;
        public string IsCustomEntity
        {
            get { return i_IsCustomEntity; }
            set { i_IsCustomEntity = value; }
        }
        private string i_IsCustomizable;
        public string IsCustomizable
        {
            get { return i_IsCustomizable; }
            set { i_IsCustomizable = value; }
        }
        private string i_ReportViewName;
        public string ReportViewName
        {
            get { return i_ReportViewName; }
            set { i_ReportViewName = value; }
        }
        private string i_PrimaryField;
        public string PrimaryField
        {
            get { return i_PrimaryField; }
            set { i_PrimaryField = value; }
        }
        private string i_PrimaryKey;
        public string PrimaryKey
        {
            get { return i_PrimaryKey; }
            set { i_PrimaryKey = value; }
        }
        /// <summary>
        /// ToStruct casts every element to entityattributes, so any other kind of object stored in
        /// this list makes that cast throw InvalidCastException.
        /// </summary>
        private ArrayList i_entityattributes;
        public ArrayList l_entityattributes
        {
            get { return i_entityattributes;  }
            set { i_entityattributes = value; }
        }


        public string Displayname
        {
            get { return i_DisplayName;  }
            set { i_DisplayName = value; }
        }
        public string Name
        {
            get { return i_Name;  }
            set { i_Name = value; }
        }

        public entity()
        {
            // Starts with an empty list, so ToStruct on a fresh entity can read Count and produce
            // a zero-length array.
            i_entityattributes = new ArrayList();

        }

        /// <summary>
        /// Copies the string references as they are, without interning. Each attribute is rebuilt
        /// recursively, so the result shares no lists with the struct.
        /// </summary>
        public static entity FromStruct(entitystruct es)
        {
            entity e1 = new entity();

            e1.DisplayCollectionName = es.i_DisplayCollectionName;
            e1.Displayname = es.i_DisplayName;
            e1.IsCustomEntity = es.i_IsCustomEntity;
            e1.IsCustomizable = es.i_IsCustomizable;
            e1.Name = es.i_Name;
            e1.ObjectTypeCode = es.i_ObjectTypeCode;
            e1.PrimaryField = es.i_PrimaryField;
            e1.PrimaryKey = es.i_PrimaryKey;
            e1.ReportViewName = es.i_ReportViewName;
            // es.i_entityattributes must be non-null here. A default entitystruct leaves it null,
            // and the foreach would then throw NullReferenceException.
            ArrayList all= new ArrayList();
            foreach (entityattributestruct eac in es.i_entityattributes)
            {
                all.Add(entityattributes.FromStruct(eac));
            }
            e1.l_entityattributes = all;
            return e1;
        }
        public entitystruct ToStruct()
        {
            entitystruct es = new entitystruct();
            // Interning makes equal values across many snapshots share one pooled instance. The
            // null check is needed because string.Intern throws ArgumentNullException on null, so
            // a skipped field keeps the struct default of null.
            if (i_DisplayCollectionName!=null)
            es.i_DisplayCollectionName = string.Intern( i_DisplayCollectionName);
            if (i_DisplayName!=null)
            es.i_DisplayName = string.Intern(i_DisplayName);
            if (i_IsCustomEntity!=null)
            es.i_IsCustomEntity = string.Intern( i_IsCustomEntity);
            if (i_IsCustomizable!=null)
            es.i_IsCustomizable = string.Intern( i_IsCustomizable);
            if (i_Name!=null)
            es.i_Name = string.Intern(i_Name);
            if (i_ObjectTypeCode!=null)
            es.i_ObjectTypeCode = string.Intern(i_ObjectTypeCode);
            if (i_PrimaryField!=null)
            es.i_PrimaryField = string.Intern(i_PrimaryField);
            if (i_PrimaryKey!=null)
            es.i_PrimaryKey = string.Intern(i_PrimaryKey);
            if (i_ReportViewName!=null)
            es.i_ReportViewName = string.Intern(i_ReportViewName);
            // The array length equals the list count, and i2 fills it in list order. With three
            // attributes, slots 0, 1 and 2 get their converted structs.
            entityattributestruct[] eas2 = new entityattributestruct[i_entityattributes.Count];
            int i2 = 0;
            foreach (entityattributes eac in this.i_entityattributes)
            {
                    eas2[i2] = eac.ToStruct(); i2++;
            }
            es.i_entityattributes = eas2;
            return es;
        }
    }
}
