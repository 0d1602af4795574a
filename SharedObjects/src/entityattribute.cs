/*
 * Converts attribute metadata between the mutable entityattributes class and the serializable
 * entityattributestruct, including three nested collections: child attributes, picklist options
 * and entities. FromStruct rebuilds each collection from its array, treating a null array as
 * empty. It recurses into itself for child attributes and calls picklist.FromStruct and
 * entity.FromStruct for the others. ToStruct interns every non-null string, copies the node
 * number, then turns each list back into a typed array inside its own try block. entity calls into
 * this type too, so a tree of entities and attributes is converted by mutual recursion.
 */
using System;
using System.Collections;

namespace SharedObjects
{
    /// <summary>
    /// Snapshot that uses typed arrays in place of the class's ArrayLists. Any of the arrays may be
    /// null, and FromStruct handles that the same as an empty array.
    /// </summary>
    [Serializable]
    public struct entityattributestruct
    {
        /// <summary>
        /// Copied unchanged in both directions; as an int it needs neither a null check nor
        /// interning.
        /// </summary>
        public int i_node;
        public string i_Name;
        public string i_Type;
        public string i_DisplayName;
        public string i_Description;
        public string i_IsCustomField;
        public string i_RequiredLevel;
        public string i_ValidForCreate;
        public string i_ValidForRead;
        public string i_ValidForUpdate;
        public string i_DefaultValue;
        public string i_EntityName;
        public string i_ReferencedAttribute;
        public string i_ReferencingAttribute;
        public entityattributestruct[] i_entityattributes;
        public pickliststruct[] i_picklist;
        public entitystruct[] i_entity;
    }
    [Serializable]
    public class entityattributes
    {
        private int i_node;
        public int node
        {
            get { return i_node; }
            set { i_node = value; }
        }
        private string i_EntityName;
        public string EntityName
        {
            get { return i_EntityName; }
            set { i_EntityName = value; }
        }
        private string i_Name;
        private string i_Type;
        private string i_DisplayName;
        private string i_Description;
        private string i_IsCustomField;
        private string i_RequiredLevel;
        private string i_ValidForCreate;
        private string i_ValidForRead;
        private string i_ValidForUpdate;
        private string i_DefaultValue;
        private string i_ReferencedAttribute;
        public string ReferencedAttribute
        {
          get { return i_ReferencedAttribute; } 
            set { i_ReferencedAttribute= value; }
        }
        private string i_ReferencingAttribute;
        public string ReferencingAttribute
        {
            get { return i_ReferencingAttribute; }
            set { i_ReferencingAttribute = value; }
        }
        /// <summary>
        /// Each of the three lists is meant to hold one element type: picklist here, then
        /// entityattributes and entity below. ToStruct casts every element to that type, so a
        /// mismatched object ends that list's conversion in its catch block.
        /// </summary>
        private ArrayList i_picklist;
        public ArrayList l_picklist
        {
            get { return i_picklist; }
            set { i_picklist = value; }
        }
        private ArrayList i_entityattributes;
        public ArrayList l_entityattributes
        {
            get { return i_entityattributes; }
            set { i_entityattributes = value; }
        }
        private ArrayList i_entity;
        public ArrayList l_entity
        {
            get { return i_entity; }
            set { i_entity = value; }
        }

        public string Name
        {
            get { return i_Name; }
            set { i_Name = value; }
        }
        public string Type
        {
            get { return i_Type; }
            set { i_Type = value; }
        }
        public string DisplayName
        {
            get { return i_DisplayName; }
            set { i_DisplayName = value; }
        }
        public string Description
        {
            get { return i_Description; }
            set { i_Description = value; }
        }
        public string IsCustomField
        {
            get { return i_IsCustomField; }
            set { i_IsCustomField = value; }
        }
        public string RequiredLevel
        {
            get { return i_RequiredLevel; }
            set { i_RequiredLevel = value; }
        }
        public string ValidForCreate
        {
            get { return i_ValidForCreate; }
            set { i_ValidForCreate = value; }
        }
        public string ValidForRead
        {
            get { return i_ValidForRead; }
            set { i_ValidForRead = value; }
        }
        public string ValidForUpdate
        {
            get { return i_ValidForUpdate; }
            set { i_ValidForUpdate = value; }
        }
        public string DefaultValue
        {
            get { return i_DefaultValue; }
            set { i_DefaultValue = value; }
        }


        /// <summary>
        /// All three lists start empty, so ToStruct on a fresh instance yields three zero-length
        /// arrays instead of reaching its error handlers.
        /// </summary>
        public entityattributes()
        {
            i_picklist = new ArrayList();
            i_entityattributes = new ArrayList();
            i_entity = new ArrayList();
        }

        /// <summary>
        /// Strings are copied by reference; only ToStruct interns them.
        /// </summary>
        public static entityattributes FromStruct(entityattributestruct eac)
        {
            entityattributes e1 = new entityattributes();
            e1.DefaultValue = eac.i_DefaultValue;
            e1.Description = eac.i_Description;
            e1.DisplayName = eac.i_DisplayName;
            e1.EntityName = eac.i_EntityName;
            e1.IsCustomField = eac.i_IsCustomField;
            e1.Name = eac.i_Name;
            e1.node = eac.i_node;
            e1.ReferencedAttribute = eac.i_ReferencedAttribute;
            e1.ReferencingAttribute = eac.i_ReferencingAttribute;
            e1.RequiredLevel = eac.i_RequiredLevel;
            e1.Type = eac.i_Type;
            e1.ValidForCreate = eac.i_ValidForCreate;
            e1.ValidForRead = eac.i_ValidForRead;
            e1.ValidForUpdate = eac.i_ValidForUpdate;

                // A null child array gives an empty list, never a null one, so a later ToStruct
                // can read Count.
                ArrayList all = new ArrayList();
                if (eac.i_entityattributes != null)
                {
                    foreach (entityattributestruct eas in eac.i_entityattributes)
                    {
                        // Recurses into this same method, so the nesting depth of the result
                        // matches the struct's depth.
                        all.Add(FromStruct(eas));
                    }
                }
                e1.l_entityattributes = all;
            
                ArrayList all2 = new ArrayList();
                if (eac.i_picklist != null)
                {
                    foreach (pickliststruct pl in eac.i_picklist)
                    {
                        all2.Add(picklist.FromStruct(pl));
                    }
                }
                e1.l_picklist = all2;
            
                ArrayList all3 = new ArrayList();
                if (eac.i_entity != null)
                {
                    // Each entitystruct becomes an entity, and that entity's own FromStruct calls
                    // back into this class for its attributes.
                    foreach (entitystruct pl in eac.i_entity)
                    {
                        all3.Add(entity.FromStruct(pl));
                    }
                }
                e1.l_entity = all3;
            return e1;
        }
        /// <summary>
        /// Inverse of FromStruct. The three collection blocks are independent, so a failure in one
        /// still lets the others fill in.
        /// </summary>
        public entityattributestruct ToStruct()
        {
            entityattributestruct eac = new entityattributestruct();
            // Only non-null values are interned, since string.Intern rejects null; a null field
            // stays null in the struct.
            if (i_DefaultValue!=null)
            eac.i_DefaultValue = string.Intern(i_DefaultValue);
            if (i_Description!=null)
            eac.i_Description = string.Intern(i_Description);
            if (i_DisplayName!=null)
            eac.i_DisplayName = string.Intern(i_DisplayName);
            if (i_EntityName!=null)
            eac.i_EntityName = string.Intern(i_EntityName);
            if (i_IsCustomField!=null)
            eac.i_IsCustomField = string.Intern(i_IsCustomField);
            if (i_Name!=null)
            eac.i_Name = string.Intern(i_Name);
            eac.i_node = i_node;
            if (i_ReferencedAttribute!=null)
            eac.i_ReferencedAttribute = string.Intern(i_ReferencedAttribute);
            if (i_ReferencingAttribute!=null)
            eac.i_ReferencingAttribute = string.Intern(i_ReferencingAttribute);
            if (i_RequiredLevel!=null)
            eac.i_RequiredLevel = string.Intern(i_RequiredLevel);
            if (i_Type!=null)
            eac.i_Type = string.Intern(i_Type);
            if (i_ValidForCreate!=null)
            eac.i_ValidForCreate = string.Intern(i_ValidForCreate);
            if (i_ValidForRead!=null)
            eac.i_ValidForRead = string.Intern(i_ValidForRead);
            if (i_ValidForUpdate!=null)
            eac.i_ValidForUpdate = string.Intern(i_ValidForUpdate);
            // If the list is null or holds an element that is not an entityattributes, the
            // exception is caught. A message box then shows the entity name,
            // eac.i_entityattributes stays null, and the method carries on.
            try
            {
                // Sized to the list count and filled in list order by i2. With two children,
                // indexes 0 and 1 get their converted structs.
                entityattributestruct[] eas2 = new entityattributestruct[i_entityattributes.Count];
                int i2 = 0;
                foreach (entityattributes eaci in this.i_entityattributes)
                {
                    eas2[i2] = eaci.ToStruct(); i2++;
                }
                eac.i_entityattributes = eas2;
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Err attr" + this.i_EntityName);
            }
            // Same pattern for picklist options: on failure the message shows the entity name and
            // eac.i_picklist stays null.
            try
            {
                pickliststruct[] eas2 = new pickliststruct[i_picklist.Count];
                int i2 = 0;
                foreach (picklist eaci in this.i_picklist)
                {
                    eas2[i2] = eaci.ToStruct(); i2++;
                }
                eac.i_picklist = eas2;
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Err pl" + this.i_EntityName);
            }
            // Same pattern for nested entities. Each entity.ToStruct recurses back into attribute
            // conversion, and any exception that escapes it lands in this catch, leaving
            // eac.i_entity null.
            try
            {
                entitystruct[] eas2 = new entitystruct[i_entity.Count];
                int i2 = 0;
                foreach (entity eaci in this.i_entity)
                {
                    eas2[i2] = eaci.ToStruct(); i2++;
                }
                eac.i_entity = eas2;
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Err ent" + this.i_EntityName);
            }

            // Returns the struct even when some collection conversions failed and left their
            // arrays null.
            return eac;
        }
    }
}
