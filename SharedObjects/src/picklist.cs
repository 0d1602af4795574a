/*
 * Holds one picklist option as four strings and converts it to and from a serializable struct.
 * FromStruct copies the references as they are, while ToStruct interns each non-null string so
 * repeated option values share one pooled instance.
 */
using System;

namespace SharedObjects
{
    [Serializable]
    public struct pickliststruct
    {
        public string OptionValue;
        public string Description;
        public string DefaultStatus;
        public string State;
    }
    [Serializable]
    public class picklist
    {
        public string OptionValue = null;
        public string Description = null;
        public string DefaultStatus = null;
        public string State = null;


        public static picklist FromStruct(pickliststruct pc)
        {
            picklist p1 = new picklist();
            p1.DefaultStatus = pc.DefaultStatus;
            p1.Description = pc.Description;
            p1.OptionValue = pc.OptionValue;
            p1.State = pc.State;
            return p1;
        }
        public pickliststruct ToStruct()
        {
            pickliststruct pc = new pickliststruct();

            // string.Intern throws on null, so null fields are skipped and stay null in the
            // struct.
            if (DefaultStatus!=null)
                pc.DefaultStatus = string.Intern(DefaultStatus);
            if (Description!=null)
            pc.Description =string.Intern( Description);
            if (OptionValue!=null)
            pc.OptionValue = string.Intern(OptionValue);
            if (State!=null) 
            pc.State = string.Intern(State);
            return pc;
        }
    }
}
