// Stand-in (small working replacement) for the grid control's layout, bands, columns, rows and cells.
using System;
using System.Collections;
using System.Collections.Generic;
using Infragistics.Win.UltraWinDataSource;

namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>
    /// Only AllowEdit and NoEdit exist in this stub, unlike the grid library's Activation, which
    /// also has ActivateOnly and Disabled.
    /// </summary>
    public enum Activation { AllowEdit, NoEdit }

    /// <summary>
    /// This stub has only four styles, unlike the grid library's ColumnStyle, which has many more,
    /// such as CheckBox and EditButton.
    /// </summary>
    public enum ColumnStyle { Default, Edit, DropDown, DropDownList }

    public enum AutoFitStyle { Default, ResizeAllColumns }

    public enum AllowColMoving { Default, NotAllowed }

    public enum HeaderClickAction { Default, SortMulti }

    public enum UpdateMode { Default, OnRowChange }

    public enum ScrollStyle { Default, Immediate }

    /// <summary>
    /// Grid-wide settings. Bands, ValueLists and Rows are live; the other settings are only kept.
    /// </summary>
    public class UltraGridLayout
    {
        private UltraGrid m_Grid;
        private BandsCollection m_Bands;
        private ValueListsCollection m_ValueLists = new ValueListsCollection();
        private UltraGridOverride m_Override = new UltraGridOverride();
        private GroupByBox m_GroupByBox = new GroupByBox();

        internal UltraGridLayout(UltraGrid grid)
        {
            m_Grid = grid;
            m_Bands = new BandsCollection(grid);
            CaptionAppearance = new Appearance();
        }

        public BandsCollection Bands => m_Bands;
        public ValueListsCollection ValueLists => m_ValueLists;
        public RowsCollection Rows => m_Grid.Rows;
        public UltraGridOverride Override => m_Override;
        public GroupByBox GroupByBox => m_GroupByBox;
        public Appearance CaptionAppearance { get; set; }
        public AutoFitStyle AutoFitStyle { get; set; }
        public UIElementBorderStyle BorderStyle { get; set; }
        public UIElementBorderStyle BorderStyleCaption { get; set; }
        public ScrollStyle ScrollStyle { get; set; }
    }

    /// <summary>
    /// Default settings for all bands; only kept.
    /// </summary>
    public class UltraGridOverride
    {
        public AllowColMoving AllowColMoving { get; set; }
        public Appearance CardCaptionAppearance { get; set; }
        public Appearance CellAppearance { get; set; }
        public Appearance FixedHeaderAppearance { get; set; }
        public Appearance HeaderAppearance { get; set; }
        public HeaderClickAction HeaderClickAction { get; set; }
        public DefaultableBoolean RowSelectors { get; set; }
    }

    public class GroupByBox
    {
        public bool Hidden { get; set; }
    }

    /// <summary>
    /// The grid bands of the data source's bands: index 0 is the root band, then child bands depth first.
    /// </summary>
    public class BandsCollection
    {
        private UltraGrid m_Grid;

        internal BandsCollection(UltraGrid grid)
        {
            m_Grid = grid;
        }

        public UltraGridBand this[int index] => m_Grid.BandFor(DataBands()[index]);

        public UltraGridBand this[string key]
        {
            get
            {
                foreach (UltraDataBand band in DataBands())
                {
                    if (String.Equals(band.Key, key, StringComparison.OrdinalIgnoreCase))
                        return m_Grid.BandFor(band);
                }
                throw new KeyNotFoundException(key);
            }
        }

        private List<UltraDataBand> DataBands()
        {
            List<UltraDataBand> bands = new List<UltraDataBand>();
            UltraDataSource dataSource = m_Grid.DataSource as UltraDataSource;
            if (dataSource != null)
                AddBand(dataSource.Band, bands);
            return bands;
        }

        private static void AddBand(UltraDataBand band, List<UltraDataBand> bands)
        {
            bands.Add(band);
            foreach (UltraDataBand childBand in band.ChildBands)
                AddBand(childBand, bands);
        }
    }

    public class UltraGridBand
    {
        private UltraDataBand m_DataBand;
        private ColumnsCollection m_Columns;

        internal UltraGridBand(UltraGrid grid, UltraDataBand dataBand)
        {
            m_DataBand = dataBand;
            m_Columns = new ColumnsCollection(grid, dataBand);
        }

        public string Key => m_DataBand.Key;
        public ColumnsCollection Columns => m_Columns;
    }

    /// <summary>
    /// The grid columns of a data band's columns; a column keeps its settings while its data column exists.
    /// </summary>
    public class ColumnsCollection
    {
        private UltraGrid m_Grid;
        private UltraDataBand m_DataBand;

        internal ColumnsCollection(UltraGrid grid, UltraDataBand dataBand)
        {
            m_Grid = grid;
            m_DataBand = dataBand;
        }

        public UltraGridColumn this[string key]
        {
            get
            {
                UltraDataColumn dataColumn = m_DataBand.Columns[key];
                return m_Grid.Mirror(dataColumn, () => new UltraGridColumn(dataColumn.Key));
            }
        }

        internal List<UltraGridColumn> All()
        {
            List<UltraGridColumn> columns = new List<UltraGridColumn>();
            foreach (UltraDataColumn dataColumn in m_DataBand.Columns)
                columns.Add(this[dataColumn.Key]);
            return columns;
        }
    }

    public class UltraGridColumn
    {
        private string m_Key;
        private Appearance m_CellAppearance = new Appearance();

        internal UltraGridColumn(string key)
        {
            m_Key = key;
            TabStop = true;
        }

        public string Key => m_Key;
        public Appearance CellAppearance => m_CellAppearance;
        public Activation CellActivation { get; set; }
        public bool TabStop { get; set; }
        public ValueList ValueList { get; set; }
        public ColumnStyle Style { get; set; }
    }

    /// <summary>
    /// The grid rows of a data rows collection, read live: they always mirror the data source's current rows.
    /// </summary>
    public class RowsCollection : IEnumerable<UltraGridRow>
    {
        private UltraGrid m_Grid;
        private Func<UltraDataRowsCollection> m_DataRows;

        internal RowsCollection(UltraGrid grid, Func<UltraDataRowsCollection> dataRows)
        {
            m_Grid = grid;
            m_DataRows = dataRows;
        }

        public int Count
        {
            get
            {
                UltraDataRowsCollection dataRows = m_DataRows();
                return dataRows == null ? 0 : dataRows.Count;
            }
        }

        public UltraGridRow this[int index] => m_Grid.RowFor(m_DataRows()[index]);

        /// <summary>
        /// Rows are always shown expanded, so there is nothing to do.
        /// </summary>
        public void ExpandAll(bool recursive)
        {
        }

        public IEnumerator<UltraGridRow> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The grid row of a data row; it and its cells keep their settings for as long as the grid shows that data row.
    /// </summary>
    public class UltraGridRow
    {
        private UltraGrid m_Grid;
        private UltraDataRow m_DataRow;
        private CellsCollection m_Cells;
        private Appearance m_CellAppearance = new Appearance();

        internal UltraGridRow(UltraGrid grid, UltraDataRow dataRow)
        {
            m_Grid = grid;
            m_DataRow = dataRow;
            m_Cells = new CellsCollection(this);
        }

        internal UltraGrid Grid => m_Grid;
        internal UltraDataRow DataRow => m_DataRow;
        public UltraGridBand Band => m_Grid.BandFor(m_DataRow.Band);
        public CellsCollection Cells => m_Cells;
        public Appearance CellAppearance => m_CellAppearance;
        public Activation Activation { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// The row's child rows, one entry per child band of its band; null when the band has no child bands.
        /// </summary>
        public UltraGridChildBand[] ChildBands
        {
            get
            {
                UltraDataBandsCollection childBands = m_DataRow.Band.ChildBands;
                if (childBands.Count == 0)
                    return null;
                UltraGridChildBand[] result = new UltraGridChildBand[childBands.Count];
                for (int i = 0; i < result.Length; i++)
                    result[i] = new UltraGridChildBand(m_Grid, m_DataRow, childBands[i]);
                return result;
            }
        }

        /// <summary>
        /// Removes the data row from the data source; the grid never prompts.
        /// </summary>
        public bool Delete(bool displayPrompt)
        {
            m_DataRow.Remove();
            m_Grid.Invalidate();
            // This stub always returns true, since nothing here can cancel the removal, unlike the
            // grid library, where the result is false when the deletion is cancelled.
            return true;
        }
    }

    public class UltraGridChildBand
    {
        private UltraGridBand m_Band;
        private RowsCollection m_Rows;

        internal UltraGridChildBand(UltraGrid grid, UltraDataRow parentRow, UltraDataBand dataBand)
        {
            m_Band = grid.BandFor(dataBand);
            m_Rows = new RowsCollection(grid, () => parentRow.GetChildRows(dataBand.Key));
        }

        public UltraGridBand Band => m_Band;
        public RowsCollection Rows => m_Rows;
    }

    public class CellsCollection
    {
        private UltraGridRow m_Row;
        private Dictionary<UltraGridColumn, UltraGridCell> m_Cells = new Dictionary<UltraGridColumn, UltraGridCell>();

        internal CellsCollection(UltraGridRow row)
        {
            m_Row = row;
        }

        public UltraGridCell this[string key] => this[m_Row.Band.Columns[key]];

        internal UltraGridCell this[UltraGridColumn column]
        {
            get
            {
                UltraGridCell cell;
                if (!m_Cells.TryGetValue(column, out cell))
                {
                    cell = new UltraGridCell(m_Row, column);
                    m_Cells.Add(column, cell);
                }
                return cell;
            }
        }
    }

    /// <summary>
    /// A cell reads and writes its value in the data row. Own settings win over the column's and row's.
    /// </summary>
    public class UltraGridCell
    {
        private UltraGridRow m_Row;
        private UltraGridColumn m_Column;
        private Appearance m_Appearance = new Appearance();

        internal UltraGridCell(UltraGridRow row, UltraGridColumn column)
        {
            m_Row = row;
            m_Column = column;
        }

        public UltraGridRow Row => m_Row;
        public UltraGridColumn Column => m_Column;
        public Appearance Appearance => m_Appearance;
        public ValueList ValueList { get; set; }
        public ColumnStyle Style { get; set; }
        public Activation Activation { get; set; }
        public string ToolTipText { get; set; }
        public DefaultableBoolean TabStop { get; set; }

        /// <summary>
        /// The data row's value, DBNull.Value until written. Setting it raises the grid's AfterCellUpdate.
        /// </summary>
        public object Value
        {
            get { return m_Row.DataRow[m_Column.Key]; }
            set
            {
                m_Row.DataRow[m_Column.Key] = value;
                m_Row.Grid.OnAfterCellUpdate(this);
            }
        }

        /// <summary>
        /// The value as text, empty for DBNull; setting it sets Value.
        /// </summary>
        public string Text
        {
            get { return Convert.ToString(Value); }
            set { Value = value; }
        }

        internal bool AllowsEdit => Activation == Activation.AllowEdit && m_Row.Activation == Activation.AllowEdit
            && m_Column.CellActivation == Activation.AllowEdit;

        internal ValueList EditValueList => ValueList ?? m_Column.ValueList;

        internal ColumnStyle EditStyle
        {
            get
            {
                ColumnStyle style = Style != ColumnStyle.Default ? Style : m_Column.Style;
                if (style == ColumnStyle.Default)
                    style = EditValueList != null ? ColumnStyle.DropDown : ColumnStyle.Edit;
                return style;
            }
        }
    }
}
