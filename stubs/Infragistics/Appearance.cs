// Stand-in (small working replacement) for the grid control's shared types: appearance, value lists and enums.
using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace Infragistics.Win
{
    public enum DefaultableBoolean { Default, True, False }

    public enum HAlign { Default, Left }

    public enum VAlign { Default, Middle }

    public enum UIElementBorderStyle { Default, Rounded1, RaisedSoft }

    /// <summary>
    /// Colours, font and image of a cell, row, column or caption. The grid paints BackColor, ForeColor,
    /// FontData.Bold and Image of cells; the other settings are only kept.
    /// </summary>
    public class Appearance
    {
        private FontData m_FontData = new FontData();

        public FontData FontData => m_FontData;
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Image Image { get; set; }
        public HAlign ImageHAlign { get; set; }
        public VAlign ImageVAlign { get; set; }
    }

    public class FontData
    {
        public DefaultableBoolean Bold { get; set; }
        public float SizeInPoints { get; set; }

        /// <summary>
        /// Bold as text ("True", "False" or "Default"); null or empty reads as Default.
        /// </summary>
        public string BoldAsString
        {
            get { return Bold.ToString(); }
            set
            {
                Bold = String.IsNullOrEmpty(value) ? DefaultableBoolean.Default
                    : (DefaultableBoolean)Enum.Parse(typeof(DefaultableBoolean), value, true);
            }
        }
    }

    /// <summary>
    /// A keyed list of values offered in a cell's drop-down.
    /// </summary>
    public class ValueList
    {
        private string m_Key;
        private ValueListItemsCollection m_ValueListItems = new ValueListItemsCollection();

        public ValueList(string key)
        {
            m_Key = key;
        }

        public string Key => m_Key;
        public ValueListItemsCollection ValueListItems => m_ValueListItems;
    }

    public class ValueListItem
    {
        private object m_DataValue;

        public ValueListItem(object dataValue)
        {
            m_DataValue = dataValue;
        }

        public object DataValue => m_DataValue;
    }

    public class ValueListItemsCollection : Collection<ValueListItem>
    {
        public ValueListItem Add(object dataValue)
        {
            ValueListItem item = new ValueListItem(dataValue);
            base.Add(item);
            return item;
        }
    }

    /// <summary>
    /// The grid's value lists; keys are case-insensitive and adding a key twice throws.
    /// </summary>
    public class ValueListsCollection : KeyedCollection<string, ValueList>
    {
        public ValueListsCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public ValueList Add(string key)
        {
            ValueList valueList = new ValueList(key);
            Add(valueList);
            return valueList;
        }

        protected override string GetKeyForItem(ValueList item)
        {
            return item.Key;
        }
    }
}
