// Stand-in (small working replacement) for the grid control's data source: bands, columns, rows and child rows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Infragistics.Win.UltraWinDataSource
{
    /// <summary>
    /// Holds a root band with its columns and child bands, and the rows of that band.
    /// </summary>
    public class UltraDataSource : Component
    {
        private UltraDataBand m_Band = new UltraDataBand("Band 0");
        private UltraDataRowsCollection m_Rows;

        public UltraDataSource()
        {
            m_Rows = new UltraDataRowsCollection(m_Band);
        }

        public UltraDataBand Band => m_Band;
        public UltraDataRowsCollection Rows => m_Rows;
    }

    public class UltraDataBand
    {
        private string m_Key;
        private UltraDataColumnsCollection m_Columns = new UltraDataColumnsCollection();
        private UltraDataBandsCollection m_ChildBands = new UltraDataBandsCollection();

        internal UltraDataBand(string key)
        {
            m_Key = key;
        }

        public string Key => m_Key;
        public UltraDataColumnsCollection Columns => m_Columns;
        public UltraDataBandsCollection ChildBands => m_ChildBands;
    }

    public class UltraDataColumn
    {
        private string m_Key;
        private Type m_DataType;

        internal UltraDataColumn(string key, Type dataType)
        {
            m_Key = key;
            m_DataType = dataType;
        }

        public string Key => m_Key;
        public Type DataType => m_DataType;
    }

    /// <summary>
    /// Columns of a band; keys are case-insensitive.
    /// </summary>
    public class UltraDataColumnsCollection : KeyedCollection<string, UltraDataColumn>
    {
        public UltraDataColumnsCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public UltraDataColumn Add(string key, Type dataType)
        {
            UltraDataColumn column = new UltraDataColumn(key, dataType);
            Add(column);
            return column;
        }

        protected override string GetKeyForItem(UltraDataColumn item)
        {
            return item.Key;
        }
    }

    /// <summary>
    /// Child bands of a band; keys are case-insensitive.
    /// </summary>
    public class UltraDataBandsCollection : KeyedCollection<string, UltraDataBand>
    {
        public UltraDataBandsCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public UltraDataBand Add(string key)
        {
            UltraDataBand band = new UltraDataBand(key);
            Add(band);
            return band;
        }

        protected override string GetKeyForItem(UltraDataBand item)
        {
            return item.Key;
        }
    }

    /// <summary>
    /// The rows of one band: the data source's top rows, or one row's child rows of a child band.
    /// </summary>
    public class UltraDataRowsCollection
    {
        private UltraDataBand m_Band;
        private List<UltraDataRow> m_Rows = new List<UltraDataRow>();

        internal UltraDataRowsCollection(UltraDataBand band)
        {
            m_Band = band;
        }

        public UltraDataBand Band => m_Band;
        public int Count => m_Rows.Count;
        public UltraDataRow this[int index] => m_Rows[index];

        /// <summary>
        /// Adds empty rows at the end or removes rows from the end until there are count rows.
        /// </summary>
        public void SetCount(int count)
        {
            while (m_Rows.Count < count)
                m_Rows.Add(new UltraDataRow(this));
            if (m_Rows.Count > count)
                m_Rows.RemoveRange(count, m_Rows.Count - count);
        }

        internal void Remove(UltraDataRow row)
        {
            m_Rows.Remove(row);
        }
    }

    /// <summary>
    /// One row: a value per column of its band (DBNull.Value until set) and its child rows per child band.
    /// </summary>
    public class UltraDataRow
    {
        private UltraDataRowsCollection m_Owner;
        private Dictionary<UltraDataColumn, object> m_Values = new Dictionary<UltraDataColumn, object>();
        private Dictionary<UltraDataBand, UltraDataRowsCollection> m_ChildRows = new Dictionary<UltraDataBand, UltraDataRowsCollection>();

        internal UltraDataRow(UltraDataRowsCollection owner)
        {
            m_Owner = owner;
        }

        public UltraDataBand Band => m_Owner.Band;

        public object this[string columnKey]
        {
            get
            {
                object value;
                return m_Values.TryGetValue(Band.Columns[columnKey], out value) ? value : DBNull.Value;
            }
            set { m_Values[Band.Columns[columnKey]] = value; }
        }

        public UltraDataRowsCollection GetChildRows(string childBandKey)
        {
            UltraDataBand childBand = Band.ChildBands[childBandKey];
            UltraDataRowsCollection rows;
            if (!m_ChildRows.TryGetValue(childBand, out rows))
            {
                rows = new UltraDataRowsCollection(childBand);
                m_ChildRows.Add(childBand, rows);
            }
            return rows;
        }

        internal void Remove()
        {
            m_Owner.Remove(this);
        }
    }
}
