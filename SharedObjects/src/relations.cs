/*
 * Converts a relation between a class with six public string fields and a serializable
 * relationstruct, interning strings on the way into the struct.
 */
using System;

namespace SharedObjects
{
    [Serializable]
    public class relation
    {
        public string ReferencingEntity =null;
        public string ReferencingAttribute =null;
        public string Name=null;
        public string ReferencedAttribute =null;
        public string ReferencedEntity =null;
        public string Type =null;
        /// <summary>
        /// Only Name, ReferencingAttribute and ReferencingEntity are carried across.
        /// ReferencedAttribute, ReferencedEntity and Type come back null and are not written by
        /// ToStruct.
        /// </summary>
        public static relation FromStruct(relationstruct rs)
        {
            relation r = new relation();
            r.Name = rs.i_name;
            r.ReferencingAttribute = rs.i_ReferencingAttribute;
            r.ReferencingEntity = rs.i_ReferencingEntity;
            return r;
        }
        public relationstruct ToStruct()
        {
            relationstruct r = new relationstruct();
            if (Name!=null)
            r.i_name = string.Intern( Name);
            if (ReferencingAttribute!=null)
            r.i_ReferencingAttribute = string.Intern(ReferencingAttribute);
            if (ReferencingEntity!=null)
            r.i_ReferencingEntity = string.Intern(ReferencingEntity);
            return r;
        }
            
    }
    /// <summary>
    /// Declared as a class, so ToStruct hands back a reference, and an unassigned variable of this
    /// type is null rather than an empty instance.
    /// </summary>
    [Serializable]
    public class relationstruct
    {
        public string i_name;
        public string i_ReferencingEntity;
        public string i_ReferencingAttribute;
    }
}
