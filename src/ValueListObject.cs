/*
 * Holds a value list together with the data type it serves and whether the matching argument is
 * optional, and exposes a combined name for it.
 */
using Infragistics.Win;

namespace ValleTia.InstructionTemplates
{
    public class ValueListObject
    {
        private string m_Name;
        private string m_DataType;
        private ValueList m_Values;
        private bool m_Optional;

        public ValueListObject(string dataType, ValueList values, bool optional)
        {
            // The bool is appended as text: "tooldata" with true gives "tooldataTrue", so one type
            // gets separate names for its optional and required lists.
            m_Name = dataType + optional;
            m_DataType = dataType;
            m_Values = values;
            m_Optional = optional;
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public string DataType
        {
            get
            {
                return m_DataType;
            }
        }

        public ValueList Values
        {
            get
            {
                return m_Values;
            }
        }

        public bool Optional
        {
            get
            {
                return m_Optional;
            }
        }

        public int NumberOfValuesInList
        {
            get
            {
                // Without a value list the count is 0 instead of a failure.
                if (m_Values != null)
                {
                    return m_Values.ValueListItems.Count;
                }

                return 0;
            }
        }
    }
}
