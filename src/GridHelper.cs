/*
 * Edits instruction data in a hierarchical Infragistics UltraGrid: either the parameters of an
 * RsInstructionDescription or the argument values of an RsInstructionTemplate. The constructor
 * scans the task's instruction descriptions and builds one shared value list per datatype/optional
 * combination. PopulateGrid rebuilds the grid around a fresh UltraDataSource, with columns chosen
 * by the type of the selected object, and remembers that object. SaveGridValues later writes the
 * cell texts back into that same object, so it must follow PopulateGrid. For descriptions the
 * point types are checked first. For controller tasks, template cells are validated and an error
 * icon with a tooltip marks invalid values.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using ABB.Robotics.RobotStudio.Stations;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win;
using Infragistics.Win.UltraWinDataSource;
using System.Text;
using ColumnStyle = Infragistics.Win.UltraWinGrid.ColumnStyle;

namespace ValleTia.InstructionTemplates
{
  /// <summary>
  /// Helper of the grid UI components to populate the cells, setting appearance, valuelists, tooltips etc.
  /// </summary>
  internal class GridHelper : IDisposable
  {
    #region Instance Variables
    /// <summary>
    /// Items are Boolean.TrueString and Boolean.FalseString, so the texts the grid shows are
    /// exactly what FindParameter compares against when saving.
    /// </summary>
    private Infragistics.Win.ValueList m_ValueListBoolean;
    /// <summary>
    /// Holds the RsPointType enum names as plain strings; ConfirmPointTypesInGrid and FindParameter
    /// map the chosen text back to the enum by string comparison.
    /// </summary>
    private Infragistics.Win.ValueList m_ValueListPointType;
    /// <summary>
    /// Keyed by datatype name followed by the optional flag's text, e.g. "num" and true give
    /// "numTrue". The same key is used as the grid value list key and as the lookup key in
    /// SetValueListToCell.
    /// </summary>
    private Dictionary<string, ValueListObject> m_ValueListObjects;
        
    /// <summary>
    /// The grid owned by the caller; every method here reads and writes its layout, rows and cells
    /// directly.
    /// </summary>
    private Infragistics.Win.UltraWinGrid.UltraGrid m_UltraGridInstructionTemplates;
    /// <summary>
    /// Replaced by ClearCellsInGrid on every PopulateGrid call and bound as the grid's DataSource;
    /// null until the first PopulateGrid, which InitializeGridColumns and Dispose rely on.
    /// </summary>
    private Infragistics.Win.UltraWinDataSource.UltraDataSource m_UltraDataSourceInstructionTemplates;

    /// <summary>
    /// Set by PopulateGrid to the selected object when it is an instruction description, otherwise
    /// null; SaveGridValues uses it to decide which save path runs.
    /// </summary>
    private RsInstructionDescription m_InstructionDescription;
    /// <summary>
    /// Set by PopulateGrid to the selected object when it is an instruction template, otherwise
    /// null; read by SaveGridValues.
    /// </summary>
    private RsInstructionTemplate m_InstructionTemplate;
    /// <summary>
    /// True when the task's parent is an IRC5 controller; only then are template value cells
    /// validated with ValidateCell.
    /// </summary>
    private bool m_bIsControllerTask;
    #endregion

    /// <summary>
    /// Initializes a new instance of the GridHelper class.
    /// </summary>
    /// <param name="task">The task the instruction template belongs to.</param>
    /// <param name="ultraGridInstructionTemplates">The grid object to populate.</param>
    /// <param name="moveInstructionDescriptionsNode">The treview node for the move instruction node.</param>
    public GridHelper(RsTask task, UltraGrid ultraGridInstructionTemplates, TreeNode moveInstructionDescriptionsNode)
    {
      // Must exist before InitializeValueLists runs, because that method fills it.
      m_ValueListObjects = new Dictionary<string, ValueListObject>();

      m_UltraGridInstructionTemplates = ultraGridInstructionTemplates;
      // Needs the grid field assigned on the line above, since the value lists are added to that
      // grid's DisplayLayout.
      InitializeValueLists(task, moveInstructionDescriptionsNode);
     
      // Nothing is selected yet, so SaveGridValues returns false until PopulateGrid has been
      // called with a description or template.
      m_InstructionDescription = null;
      m_InstructionTemplate = null;
    }

    /// <summary>
    /// Inits valuelist instances to valuelist cells in grid.
    /// </summary>
    /// <param name="task">The task the instruction template belongs to.</param>
    /// <param name="moveInstructionDescriptionsNode">The treview node for the move instruction node.</param>
    private void InitializeValueLists(RsTask task, TreeNode moveInstructionDescriptionsNode)
    {
      // Recomputed on every call, so UpdateValueLists also refreshes the controller flag for the
      // given task.
      m_bIsControllerTask = task.Parent is RsIrc5Controller;

      // Removes every list from a previous call, including the boolean and point type lists; the
      // fields below are then pointed at newly created lists, so columns set up later pick up the
      // new instances.
      m_UltraGridInstructionTemplates.DisplayLayout.ValueLists.Clear();

      #region ValuelistBoolean
      // Used by the SyncReferencedData columns and as the default list of the template Value
      // column.
      m_ValueListBoolean = m_UltraGridInstructionTemplates.DisplayLayout.ValueLists.Add("ValueListBoolean");
      m_ValueListBoolean.ValueListItems.Add(Boolean.TrueString);
      m_ValueListBoolean.ValueListItems.Add(Boolean.FalseString);
      #endregion
      #region ValueListPointType
      // The insertion order here is the order the drop-down shows.
      m_ValueListPointType = m_UltraGridInstructionTemplates.DisplayLayout.ValueLists.Add("ValueListPointType");
      m_ValueListPointType.ValueListItems.Add(RsPointType.None.ToString());
      m_ValueListPointType.ValueListItems.Add(RsPointType.Execution.ToString());
      m_ValueListPointType.ValueListItems.Add(RsPointType.Via.ToString());
      m_ValueListPointType.ValueListItems.Add(RsPointType.Reference.ToString());
      m_ValueListPointType.ValueListItems.Add(RsPointType.Pattern.ToString());
      #endregion

      // A new helper per call; the declaration names come from its cached lookup for the given
      // task and datatype.
      GenericDeclarations genericDeclarationsHelper = new GenericDeclarations();
      // Collect all unique variations of datatype/optional.
      //  E.g. robtarget:true, robtarget:false are different datatypes and have different
      //  Datavalues. The optional part is only important for arguments.
      foreach (RsInstructionDescription instructionDescription in task.InstructionDescriptions)
      {
        foreach (RsInstructionParameterGroup instructionParameterGroup in instructionDescription.InstructionParameterGroups)
        {
          foreach (RsInstructionParameter instructionParameter in instructionParameterGroup.InstructionParameters)
          {
            // Boolean.ToString gives "True" or "False", so a mandatory robtarget parameter yields
            // "robtargetFalse" and an optional one "robtargetTrue".
            string dataTypeAndOptional = instructionParameter.DataType + instructionParameter.Optional.ToString();

            // The first parameter met with a given combination decides the list contents; later
            // parameters with the same combination reuse it.
            if (!m_ValueListObjects.ContainsKey(dataTypeAndOptional))
            {
              // Fetched only for combinations not seen before, so each datatype is looked up at
              // most twice, once per optional flag.
              string[] declarationNames = genericDeclarationsHelper.GetCachedGenericDataDeclarationNames(task, instructionParameter.DataType);
              ValueListObject valueListObject;
              // A combination without declarations still gets an entry, but with no grid value
              // list, so lookups in SetValueListToCell still succeed for it.
              if (declarationNames.Length > 0)
              {
                // The grid value list key equals the dictionary key, keeping both collections
                // aligned.
                ValueList valueList = m_UltraGridInstructionTemplates.DisplayLayout.ValueLists.Add(dataTypeAndOptional);
                // Optional arguments get the DISABLED entry first so the user can turn them off.
                // Switch arguments are left out because their value cell is already filled with
                // the ENABLED or DISABLED text.
                if (instructionParameter.Optional && instructionParameter.DataType != "switch")
                  valueList.ValueListItems.Add(InstructionTemplateStrings.DISABLED);

                foreach (string declarationName in declarationNames)
                {
                  // For optional parameters, null or empty names are skipped so that only DISABLED
                  // stands for "no value". Mandatory lists keep every returned name unchanged.
                  if (instructionParameter.Optional)
                  {
                    if (!String.IsNullOrEmpty(declarationName))
                      valueList.ValueListItems.Add(declarationName);
                  }
                  else
                    valueList.ValueListItems.Add(declarationName);
                }

                // Wraps the datatype, the grid list and the optional flag so SetValueListToCell
                // can pick a cell style from them.
                valueListObject = new ValueListObject(instructionParameter.DataType, valueList, instructionParameter.Optional);
              }
              else
              {
                // No grid list; the entry records only the datatype and the optional flag.
                valueListObject = new ValueListObject(instructionParameter.DataType, null, instructionParameter.Optional);
              }
              // Safe from duplicates because ContainsKey was checked above for this exact key.
              m_ValueListObjects.Add(dataTypeAndOptional, valueListObject);
            }
          }
        }
      }
    }

    /// <summary>
    /// Clears the grid of old cell data and display instructions.
    /// </summary>
    private void ClearCellsInGrid()
    {
      // Clear the label
      m_UltraGridInstructionTemplates.Text = InstructionTemplateStrings.SELECT_INSTRUCTION_DESCRIPTION;

      // Clear the datasource, remove old columns. When creating a new grid columns will add.
      m_UltraDataSourceInstructionTemplates = new Infragistics.Win.UltraWinDataSource.UltraDataSource();
      // Binding a brand-new data source drops the columns and bands of the previous selection, so
      // InitializeGridColumns starts from an empty schema.
      m_UltraGridInstructionTemplates.DataSource = m_UltraDataSourceInstructionTemplates;

      // Clear all rows in grid
      while (m_UltraGridInstructionTemplates.Rows.Count > 0)
      {
        // Always deletes the first row until none remain; false suppresses the delete confirmation
        // prompt.
        m_UltraGridInstructionTemplates.Rows[0].Delete(false);
      }
    }

    /// <summary>
    /// Adds columns and their properties to the grid based of what selected node is clicked.
    /// </summary>
    /// <param name="selectedNodeObject">The original object that lies behind the tree node clicked.</param>
    private void InitializeGridColumns(object selectedNodeObject)
    {
      // The data source was just replaced by ClearCellsInGrid, so this mainly guards against
      // calling the method twice on the same source.
      m_UltraDataSourceInstructionTemplates.Band.Columns.Clear();

      // Both description kinds share one seven-column layout; any other object type gets no
      // columns from this branch.
      if (selectedNodeObject is RsActionInstructionDescription ||
              selectedNodeObject is RsMoveInstructionDescription)
      {
        // Data source columns are added first, because the grid band columns configured below
        // exist only once the bound source has them.
        m_UltraDataSourceInstructionTemplates.Band.Columns.Add("Name", typeof(string));
        m_UltraDataSourceInstructionTemplates.Band.Columns.Add("Datatype", typeof(string));
        m_UltraDataSourceInstructionTemplates.Band.Columns.Add("AccessMode", typeof(string));
        m_UltraDataSourceInstructionTemplates.Band.Columns.Add("Dimensions", typeof(string));
        m_UltraDataSourceInstructionTemplates.Band.Columns.Add("Optional", typeof(string));
        m_UltraDataSourceInstructionTemplates.Band.Columns.Add("PointType", typeof(string));
        m_UltraDataSourceInstructionTemplates.Band.Columns.Add("SyncReferencedData", typeof(string));

        // Name is read-only with the Control back colour. The next four columns use ControlLight,
        // are read-only and are skipped by Tab, leaving PointType and SyncReferencedData as the
        // only editable cells.
        UltraGridColumn column = m_UltraGridInstructionTemplates.DisplayLayout.Bands[0].Columns["Name"];
        column.CellActivation = Activation.NoEdit;
        column.CellAppearance.BackColor = Color.FromKnownColor(KnownColor.Control);
        column.TabStop = false;

        column = m_UltraGridInstructionTemplates.DisplayLayout.Bands[0].Columns["Datatype"];
        column.CellActivation = Activation.NoEdit;
        column.CellAppearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
        column.TabStop = false;

        column = m_UltraGridInstructionTemplates.DisplayLayout.Bands[0].Columns["AccessMode"];
        column.CellActivation = Activation.NoEdit;
        column.CellAppearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
        column.TabStop = false;

        column = m_UltraGridInstructionTemplates.DisplayLayout.Bands[0].Columns["Dimensions"];
        column.CellActivation = Activation.NoEdit;
        column.CellAppearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
        column.TabStop = false;

        column = m_UltraGridInstructionTemplates.DisplayLayout.Bands[0].Columns["Optional"];
        column.CellActivation = Activation.NoEdit;
        column.CellAppearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
        column.TabStop = false;

        // PointType becomes a restricted drop-down over the enum names; rows whose datatype is not
        // robtarget or jointtarget are later locked per cell.
        column = m_UltraGridInstructionTemplates.DisplayLayout.Bands[0].Columns["PointType"];
        column.ValueList = m_ValueListPointType;
        column.Style = ColumnStyle.DropDownList;
        column = m_UltraGridInstructionTemplates.DisplayLayout.Bands[0].Columns["SyncReferencedData"];
        column.ValueList = m_ValueListBoolean;
        column.Style = ColumnStyle.DropDownList;
      }

      // Template layout: a read-only Argument column and an editable Value column.
      if (selectedNodeObject is RsInstructionTemplate)
      {
        m_UltraDataSourceInstructionTemplates.Band.Columns.Add("Argument", typeof(string));
        m_UltraDataSourceInstructionTemplates.Band.Columns.Add("Value", typeof(string));

        UltraGridColumn column = m_UltraGridInstructionTemplates.DisplayLayout.Bands[0].Columns["Argument"];
        column.CellActivation = Activation.NoEdit;
        column.CellAppearance.BackColor = Color.FromKnownColor(KnownColor.Control);
        column.TabStop = false;

        column = m_UltraGridInstructionTemplates.DisplayLayout.Bands[0].Columns["Value"];
        // The boolean list is only a column default; SetValueListToCell replaces it per cell for
        // most datatypes.
        column.ValueList = m_ValueListBoolean;
        column.Style = ColumnStyle.DropDownList;
      }
    }

    /// <summary>
    /// Create grid columns for child rows.
    /// </summary>
    /// <returns>The data band key to the child band.</returns>
    private string CreateChildGridColumns()
    {
      // Child bands accumulate on the root band during one PopulateGrid, one per parameter group
      // with several parameters.
      int numberOfChildBands = m_UltraDataSourceInstructionTemplates.Band.ChildBands.Count;

      String bandKey = "ChildBand{0}";
      // With 2 existing child bands the count is pre-incremented to 3, giving the key
      // "ChildBand3", which is unique within this data source.
      string key = string.Format(bandKey, (++numberOfChildBands).ToString());
      // The new band belongs to the root data band, so it appears under every root row; only the
      // calling group's row gets child rows in it.
      Infragistics.Win.UltraWinDataSource.UltraDataBand ultraDataBand = m_UltraDataSourceInstructionTemplates.Band.ChildBands.Add(key);
      // Same seven columns as the root layout, so the save and check loops can read child rows and
      // parent rows with the same column names.
      ultraDataBand.Columns.Add("Name", typeof(string));
      ultraDataBand.Columns.Add("Datatype", typeof(string));
      ultraDataBand.Columns.Add("AccessMode", typeof(string));
      ultraDataBand.Columns.Add("Dimensions", typeof(string));
      ultraDataBand.Columns.Add("Optional", typeof(string));
      ultraDataBand.Columns.Add("PointType", typeof(string));
      ultraDataBand.Columns.Add("SyncReferencedData", typeof(string));

      // The grid creates a band with the same key as the data band, which is how the formatting
      // below reaches the child rows.
      UltraGridBand band = m_UltraGridInstructionTemplates.DisplayLayout.Bands[key];

      // Same formatting as the root band: descriptive columns read-only and out of the Tab order,
      // only PointType and SyncReferencedData editable.
      UltraGridColumn column = band.Columns["Name"];
      column.CellActivation = Activation.NoEdit;
      column.CellAppearance.BackColor = Color.FromKnownColor(KnownColor.Control);
      column.TabStop = false;

      column = band.Columns["Datatype"];
      column.CellActivation = Activation.NoEdit;
      column.CellAppearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
      column.TabStop = false;

      column = band.Columns["AccessMode"];
      column.CellActivation = Activation.NoEdit;
      column.CellAppearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
      column.TabStop = false;

      column = band.Columns["Dimensions"];
      column.CellActivation = Activation.NoEdit;
      column.CellAppearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
      column.TabStop = false;

      column = band.Columns["Optional"];
      column.CellActivation = Activation.NoEdit;
      column.CellAppearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
      column.TabStop = false;

      column = band.Columns["PointType"];
      column.ValueList = m_ValueListPointType;
      column.Style = ColumnStyle.DropDownList;
      column = band.Columns["SyncReferencedData"];
      column.ValueList = m_ValueListBoolean;
      column.Style = ColumnStyle.DropDownList;

      // The caller needs the key to fetch this band's child rows from the parent data row.
      return key;
    }

    /// <summary>
    /// Finds the matching datatype/optional valuelist and sets this to the cell.
    /// </summary>
    /// <param name="instructionDescription">A reference holding a valuelist.</param>
    /// <param name="instructionArgument">The argument that causes the valuelist to be used.</param>
    /// <param name="cell">The cell that should have a valuelist</param>
    private void SetValueListToCell(RsInstructionDescription instructionDescription, RsInstructionArgument instructionArgument, UltraGridCell cell)
    {
      bool optionalValue;
      // Resolves the argument to its parameter's datatype and optional flag; if no parameter
      // matches, this gives an empty string and false.
      string dataType = GetInstructionArgumentDataType(instructionDescription, instructionArgument, out optionalValue);
      ValueListObject valueListObject;
      // Rebuilds the key the same way InitializeValueLists did, e.g. "num" plus "True"; with no
      // entry the cell falls back to free text below.
      if (m_ValueListObjects.TryGetValue(dataType + optionalValue.ToString(), out valueListObject))
      {
        // The same shared list instance is attached to every cell of that combination, so
        // UpdateValueLists changes affect all of them.
        cell.ValueList = valueListObject.Values;

        // A one-entry list gets plain Edit style so typed values are accepted. Switch cells are
        // restricted to list values, and every other datatype gets an editable drop-down.
        if (valueListObject.NumberOfValuesInList == 1)
          cell.Style = ColumnStyle.Edit;
        else if (valueListObject.DataType == "switch")
          cell.Style = ColumnStyle.DropDownList;
        else
          cell.Style = ColumnStyle.DropDown;

        // Optional arguments that are disabled or have no text are shown as DISABLED so the save
        // step treats them as turned off.
        if (optionalValue)
        {
          // Reads cell.Text, so the caller must fill the cell's data value before calling this
          // method.
          if (!instructionArgument.Enabled || String.IsNullOrEmpty(cell.Text))
          {
            // Overwrites whatever value the argument had; the bold reset clears the marking used
            // for edited cells.
            cell.Value = InstructionTemplateStrings.DISABLED;
            cell.Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.Default;
          }
        }
        else
        {
          // Mandatory arguments keep their value and only have the bold marking reset.
          cell.Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.Default;
        }
      }
      else
      {
        // No matching combination: any earlier list is removed and the cell accepts free text.
        cell.ValueList = null;
        cell.Style = ColumnStyle.Edit;
      }
    }

    /// <summary>
    /// Returns the instructionargument's datatype and a flag indicating if the instructionargument is optional.
    /// </summary>
    /// <param name="instructionDescription">a reference to the instructiondescription containing the argument.</param>
    /// <param name="instructionArgument">the argument.</param>
    /// <param name="optionalValue">if the argument is optional or not.</param>
    /// <returns>the datatype as a string.</returns>
    public static string GetInstructionArgumentDataType(RsInstructionDescription instructionDescription, RsInstructionArgument instructionArgument, out bool optionalValue)
    {
      // Returned as-is when no parameter name matches, together with optionalValue left at false.
      string dataType=string.Empty;
      optionalValue = false;
      foreach (RsInstructionParameterGroup instructionParameterGroup in instructionDescription.InstructionParameterGroups)
      {
        foreach (RsInstructionParameter instructionParameter in instructionParameterGroup.InstructionParameters)
        {
          // Name comparison is exact and case-sensitive; the first match across all groups wins.
          if (instructionParameter.Name == instructionArgument.Name)
          {
            dataType = instructionParameter.DataType;
            optionalValue = instructionParameter.Optional;
            // Stops at the first match, so a name repeated in a later group is never consulted.
            return dataType;
          }
        }
      }
      // Reached only when no parameter matched the argument's name.
      return dataType;
    }

    /// <summary>
    /// Populate grid to RsInstructionDescription.
    /// Hierarchical grid: if numbers of parameters in a group > 1 -> child rows.
    /// </summary>
    /// <param name="instructionDescription">The object that holds data for all instructionparameters in a grid.</param>
    private void PopulateGridWithInstructionDescriptionObject(RsInstructionDescription instructionDescription)
    {
      // Caption shows the description's name in brackets after the INSTRUCTION_DESCRIPTION text.
      m_UltraGridInstructionTemplates.Text = 
        String.Format("{0} [{1}]", InstructionTemplateStrings.INSTRUCTION_DESCRIPTION, instructionDescription.Name);
      int i = 0;
      int parameterGroups = instructionDescription.InstructionParameterGroups.Count;
      // One root row per parameter group; groups with several parameters get child rows for their
      // members.
      m_UltraDataSourceInstructionTemplates.Rows.SetCount(parameterGroups); // will be the number of rows
      // Columns are created after the row count is set; rows and columns of the data source are
      // independent, so both orders give the same grid.
      InitializeGridColumns(instructionDescription);

      foreach (RsInstructionParameterGroup instructionParameterGroup in instructionDescription.InstructionParameterGroups)
      {
        int parameters = instructionParameterGroup.InstructionParameters.Count;

        // Grid row i and data row i refer to the same group because both follow the group order
        // set by SetCount.
        UltraGridRow ultraGridParentRow = m_UltraGridInstructionTemplates.Rows[i];

        // A single-parameter group is shown directly in its root row.
        if (parameters == 1)
        {
          RsInstructionParameter instructionParameter = instructionParameterGroup.InstructionParameters[0];
          Infragistics.Win.UltraWinDataSource.UltraDataRow dataRow = m_UltraDataSourceInstructionTemplates.Rows[i];
          dataRow["Name"] = instructionParameter.Name;
          // Every property is stored as text; Optional and SyncReferencedData become "True" or
          // "False", matching the boolean list items.
          dataRow["DataType"] = instructionParameter.DataType;
          dataRow["AccessMode"] = instructionParameter.AccessMode.ToString();
          dataRow["Dimensions"] = instructionParameter.Dimensions.ToString();
          dataRow["Optional"] = instructionParameter.Optional.ToString();
          dataRow["PointType"] = instructionParameter.PointType.ToString();
          dataRow["SyncReferencedData"] = instructionParameter.SyncReferencedData.ToString();

          // Point types only make sense for target datatypes, so for any other datatype the
          // PointType cell is locked, greyed and skipped by Tab.
          if (instructionParameter.DataType != "robtarget" && instructionParameter.DataType != "jointtarget")
          {
            ultraGridParentRow.Cells["PointType"].Activation = Activation.NoEdit;
            ultraGridParentRow.Cells["PointType"].Appearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
            ultraGridParentRow.Cells["PointType"].TabStop = Infragistics.Win.DefaultableBoolean.False;
          }
          else
          {
            // A target left at "None" is shown in red as a hint;
            // SaveGridValuesToInstructionDescriptionObject repeats the same colouring after edits.
            if (ultraGridParentRow.Cells["PointType"].Text == "None")
              ultraGridParentRow.Cells["PointType"].Appearance.ForeColor = Color.Red;
            else
              ultraGridParentRow.Cells["PointType"].Appearance.ForeColor = SystemColors.ControlText;
          }
        }
        // A group with several parameters gets its own child band, holding one child row per
        // member.
        if (parameters > 1)
        {
          // Called once per multi-parameter group, so each group has its own band key.
          string childBandKey = CreateChildGridColumns();

          int j = 0;
          Infragistics.Win.UltraWinDataSource.UltraDataRow dataRow = m_UltraDataSourceInstructionTemplates.Rows[i];

          // Fetches this parent row's rows in the new band, then SetCount creates one row per
          // member.
          UltraDataRowsCollection childRows = dataRow.GetChildRows(childBandKey);

          childRows.SetCount(parameters);

          StringBuilder parameterNames = new StringBuilder();

          foreach (RsInstructionParameter instructionParameter in instructionParameterGroup.InstructionParameters)
          {
            // Builds the parent caption; members A, B and C give "A | B | C", because the
            // separator is added for every index but the last.
            parameterNames.Append(instructionParameter.Name);
            if (j < instructionParameterGroup.InstructionParameters.Count - 1)
              parameterNames.Append(" | ");

            // Child rows get the same text form as single-parameter root rows.
            childRows[j]["Name"] = instructionParameter.Name;
            childRows[j]["DataType"] = instructionParameter.DataType;
            childRows[j]["AccessMode"] = instructionParameter.AccessMode.ToString();
            childRows[j]["Dimensions"] = instructionParameter.Dimensions.ToString();
            childRows[j]["Optional"] = instructionParameter.Optional.ToString();
            childRows[j]["PointType"] = instructionParameter.PointType.ToString();
            childRows[j]["SyncReferencedData"] = instructionParameter.SyncReferencedData.ToString();
            
            // Re-checks every child row of this parent on each member pass and locks PointType for
            // non-target datatypes.
            foreach (UltraGridChildBand childBand in ultraGridParentRow.ChildBands)
            {
              foreach (UltraGridRow row in childBand.Rows)
              {
                // Reads the DataType cell value that was filled in on the lines above.
                string dataType = row.Cells["DataType"].Value.ToString();
                if ((dataType != "robtarget" && dataType != "jointtarget"))
                {
                  row.Cells["PointType"].Activation = Activation.NoEdit;
                  row.Cells["PointType"].Appearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
                  row.Cells["PointType"].TabStop = Infragistics.Win.DefaultableBoolean.False;
                }
              }
            }
            j++;
          }

          // The parent row only summarises the group: it keeps the joined names and blanks every
          // other column.
          dataRow["Name"] = parameterNames.ToString();
          dataRow["DataType"] = string.Empty;
          dataRow["AccessMode"] = string.Empty;
          dataRow["Dimensions"] = string.Empty;
          dataRow["Optional"] = string.Empty;
          dataRow["PointType"] = string.Empty;
          dataRow["SyncReferencedData"] = string.Empty;

          ultraGridParentRow = m_UltraGridInstructionTemplates.Rows[i];
          // The whole parent row is read-only and greyed, and its editable columns are removed
          // from the Tab order.
          ultraGridParentRow.Activation = Activation.NoEdit;
          ultraGridParentRow.CellAppearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
          ultraGridParentRow.Cells["Name"].Appearance.BackColor = Color.FromKnownColor(KnownColor.Control);
          ultraGridParentRow.Cells["Optional"].TabStop = Infragistics.Win.DefaultableBoolean.False;
          ultraGridParentRow.Cells["PointType"].TabStop = Infragistics.Win.DefaultableBoolean.False;
          ultraGridParentRow.Cells["SyncReferencedData"].TabStop = Infragistics.Win.DefaultableBoolean.False;
        }
        i++;
      }
      // Expands every row so child rows of multi-parameter groups are visible right away.
      m_UltraGridInstructionTemplates.DisplayLayout.Rows.ExpandAll(true);
    }

    /// <summary>
    /// Populate grid with RsInstructionTemplate.
    /// </summary>
    /// <param name="task">The task the instruction template belongs to.</param>
    /// <param name="instructionTemplate">The object that holds the instruction template.</param>
    private void PopulateGridWithInstructionTemplateObject(RsTask task, RsInstructionTemplate instructionTemplate)
    {
      RsInstructionDescription instructionDescription=null;

      // Templates under an action instruction description use that parent directly as their
      // description.
      RsActionInstructionDescription actionInstructionDescription = instructionTemplate.Parent as RsActionInstructionDescription;
      if (actionInstructionDescription != null)
      {
        instructionDescription = actionInstructionDescription;
        m_UltraGridInstructionTemplates.Text =
          String.Format("{0} [{1} : {2}]", InstructionTemplateStrings.INSTRUCTION_TEMPLATE, instructionTemplate.Parent.Name, instructionTemplate.Name);
      }
      else
      {
        // Otherwise the description is looked up in the task by name, matching the template's own
        // name.
        foreach (RsInstructionDescription taskInstructionDescription in task.InstructionDescriptions)
        {
          if (taskInstructionDescription.Name == instructionTemplate.Name)
          {
            instructionDescription = taskInstructionDescription;
            break;
          }
        }
        // Caption includes the grandparent, parent and template names; this path assumes the
        // template has a grandparent.
        m_UltraGridInstructionTemplates.Text =
          String.Format("{0} [{1} : {2} : {3}]", InstructionTemplateStrings.INSTRUCTION_TEMPLATE,
          instructionTemplate.Parent.Parent.Name, instructionTemplate.Parent.Name, instructionTemplate.Name);
      }

      // If no description was found the caption is still set, but no rows or columns are added.
      if (instructionDescription != null)
      {
        int i = 0;

        int arguments = instructionTemplate.InstructionArguments.Count;
        // One row per argument, in the template's argument order.
        m_UltraDataSourceInstructionTemplates.Rows.SetCount(arguments);
        InitializeGridColumns(instructionTemplate);

        foreach (RsInstructionArgument instructionArgument in instructionTemplate.InstructionArguments)
        {
          bool optionalValue;
          // The datatype drives the switch below, and the optional flag the backslash prefix.
          string dataType = GetInstructionArgumentDataType(instructionDescription, instructionArgument, out optionalValue);

          Infragistics.Win.UltraWinDataSource.UltraDataRow dataRow = m_UltraDataSourceInstructionTemplates.Rows[i];
          string argumentName = instructionArgument.Name;
          // Optional arguments are shown with a leading backslash, e.g. "Z" becomes "\Z".
          // SaveGridValuesToInstructionTemplateObject strips it again before matching names.
          if (optionalValue) argumentName = @"\" + argumentName;
          dataRow["Argument"] = argumentName;
          UltraGridRow ultraGridParentRow = m_UltraGridInstructionTemplates.Rows[i];
          // ValidateCell reads the datatype back from Row.Tag, so every template row has to carry
          // it.
          ultraGridParentRow.Tag = dataType;

          UltraGridCell cell = ultraGridParentRow.Cells["Value"];
          // Incremented here because the continue below skips the end of the loop body.
          i++;

          switch (dataType)
          {
            // Switch arguments carry no value of their own; the cell shows ENABLED or DISABLED
            // from the argument's Enabled flag.
            case "switch":
              dataRow["Value"] =
                (instructionArgument.Enabled) ? InstructionTemplateStrings.ENABLED : InstructionTemplateStrings.DISABLED;
              break;
            // These datatypes are shown read-only with their stored value; continue skips the
            // value list and validation for them.
            case "robtarget":
            case "jointtarget":
            case "tooldata":
            case "wobjdata":
            case "mecunit":
              cell.Activation = Activation.NoEdit;
              cell.Appearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
              cell.TabStop = Infragistics.Win.DefaultableBoolean.False;
              dataRow["Value"] = instructionArgument.Value;
              continue;
            // Any other datatype shows the stored value and then gets its value list and optional
            // validation below.
            default:
              dataRow["Value"] = instructionArgument.Value;
              break;
          }
          // Runs after the cell value is set, because SetValueListToCell reads the cell text to
          // detect empty optional arguments.
          SetValueListToCell(instructionDescription, instructionArgument, cell);

          // Only controller tasks get validation when the grid is populated; cells of other tasks
          // never show the error icon.
          if (m_bIsControllerTask)
          {
            ValidateCell(cell);
          }
        }
      }
    }

    /// <summary>
    /// Populate the data of of the RsInstructionDescriptionn with the data from the grid.
    /// </summary>
    /// <param name="instructionDescription">The object that holds all data for the parameters in a grid.</param>
    private void SaveGridValuesToInstructionDescriptionObject(RsInstructionDescription instructionDescription)
    {
      // Reused for every row; each row overwrites all four before FindParameter is called.
      String gridParameterName = String.Empty;
      String gridParameterOptional = String.Empty;
      String gridParameterPointType = String.Empty;
      String gridParameterSyncReferencedData = String.Empty;

      // Walks each root row, its child rows first and then the row itself, and writes every
      // visible parameter back by name.
      foreach (UltraGridRow ultraGridParentRow in m_UltraGridInstructionTemplates.Rows)
      {
        // Every root row has a ChildBands collection whenever child bands exist, even if this
        // row's own bands hold no rows.
        if (ultraGridParentRow.ChildBands != null)
        {
          foreach (UltraGridChildBand childBand in ultraGridParentRow.ChildBands)
          {
            foreach (UltraGridRow row in childBand.Rows)
            {
              // Cell texts are what the user sees, e.g. "True" or "Execution", and FindParameter
              // compares against exactly those strings.
              gridParameterName = row.Cells["Name"].Text;
              gridParameterOptional = row.Cells["Optional"].Text;
              gridParameterPointType = row.Cells["PointType"].Text;
              gridParameterSyncReferencedData = row.Cells["SyncReferencedData"].Text;

              // Clears the bold marking on the saved columns.
              row.Cells["Name"].Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.Default;
              row.Cells["Optional"].Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.Default;
              row.Cells["PointType"].Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.Default;
              row.Cells["SyncReferencedData"].Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.Default;

              // Recolours the PointType text after edits: red when a target is still "None".
              if (row.Cells["DataType"].Text == "robtarget" || row.Cells["DataType"].Text == "jointtarget")
              {
                if (row.Cells["PointType"].Text == "None")
                  row.Cells["PointType"].Appearance.ForeColor = Color.Red;
                else
                  row.Cells["PointType"].Appearance.ForeColor = SystemColors.ControlText;
              }

              // Writes the child row's values into every parameter of the description with that
              // name.
              FindParameter(instructionDescription, gridParameterName, gridParameterOptional, gridParameterPointType, gridParameterSyncReferencedData);
            }
          }
        }

        // The parent row of a multi-parameter group holds the joined "A | B" name, which normally
        // matches no parameter, so saving it changes nothing.
        gridParameterName = ultraGridParentRow.Cells["Name"].Text;
        gridParameterOptional = ultraGridParentRow.Cells["Optional"].Text;
        gridParameterPointType = ultraGridParentRow.Cells["PointType"].Text;
        gridParameterSyncReferencedData = ultraGridParentRow.Cells["SyncReferencedData"].Text;

        ultraGridParentRow.Cells["Name"].Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.Default;
        ultraGridParentRow.Cells["Optional"].Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.Default;
        ultraGridParentRow.Cells["PointType"].Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.Default;
        ultraGridParentRow.Cells["SyncReferencedData"].Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.Default;

        if (ultraGridParentRow.Cells["DataType"].Text == "robtarget" || ultraGridParentRow.Cells["DataType"].Text == "jointtarget")
        {
          if(ultraGridParentRow.Cells["PointType"].Text == "None")
            ultraGridParentRow.Cells["PointType"].Appearance.ForeColor = Color.Red;
          else
            ultraGridParentRow.Cells["PointType"].Appearance.ForeColor = SystemColors.ControlText;
        }

        // For single-parameter groups this is the only call that writes the parameter back.
        FindParameter(instructionDescription, gridParameterName, gridParameterOptional, gridParameterPointType, gridParameterSyncReferencedData);
      }
    }

    /// <summary>
    /// Confirm PointTypes, grid validation.
    /// </summary>
    /// <returns>True if grid values are valid else false.</returns>
    private bool ConfirmPointTypesInGrid()
    {
      // Starts as false, so only one of the accepted combinations below returns true.
      bool pointTypesOk = false;
      int executionCount = 0;
      int referenceCount = 0;
      int patternCount = 0;
      String parameterDatatype = string.Empty;

      foreach (UltraGridRow ultraGridParentRow in m_UltraGridInstructionTemplates.Rows)
      {
        if (ultraGridParentRow.ChildBands != null)
        {
          foreach (UltraGridChildBand childBand in ultraGridParentRow.ChildBands)
          {
            foreach (UltraGridRow row in childBand.Rows)
            {
              // Only robtarget and jointtarget rows are counted; other rows cannot affect the
              // result.
              if (row.Cells["DataType"].Text == "robtarget" || row.Cells["DataType"].Text == "jointtarget")
              {
                string currentPointType = row.Cells["PointType"].Text;

                // Only Execution, Reference and Pattern are counted; None and Via rows only update
                // the remembered datatype.
                if (currentPointType == RsPointType.Execution.ToString())
                  executionCount++;
                else if (currentPointType == RsPointType.Reference.ToString())
                  referenceCount++;
                else if (currentPointType == RsPointType.Pattern.ToString())
                  patternCount++;
                // Remembers the datatype of the last target row visited; child rows come before
                // their parent, so with several targets the final one decides which rule applies
                // below.
                parameterDatatype = row.Cells["DataType"].Text;
              }
            }
          }
        }
        // Independent ifs here, but a cell has one text, so at most one counter rises per row.
        if (ultraGridParentRow.Cells["DataType"].Text == "robtarget" || ultraGridParentRow.Cells["DataType"].Text == "jointtarget")
        {
          if (ultraGridParentRow.Cells["PointType"].Text == RsPointType.Execution.ToString())
            executionCount++;
          if (ultraGridParentRow.Cells["PointType"].Text == RsPointType.Reference.ToString())
            referenceCount++;
          if (ultraGridParentRow.Cells["PointType"].Text == RsPointType.Pattern.ToString())
            patternCount++;
          parameterDatatype = ultraGridParentRow.Cells["DataType"].Text;
        }
      }

      // Robtarget case: exactly one Execution and no Pattern is valid with zero or one Reference.
      // For example Execution 1, Reference 1, Pattern 0 passes, while Execution 2 fails.
      if ((parameterDatatype == "robtarget") && (executionCount == 1) && (patternCount == 0))
      {
        if (referenceCount == 0 || referenceCount == 1)
          pointTypesOk = true;
      }
      else if (parameterDatatype == "jointtarget" && executionCount == 0 && patternCount == 1 && referenceCount == 0)
      {
        // Jointtarget case: valid only with exactly one Pattern point and no Execution or
        // Reference points.
        pointTypesOk = true;
      }
      else
      {
        // Otherwise valid only if no Execution, Reference or Pattern point exists at all, e.g. all
        // targets set to None or Via, or no target rows.
        if (referenceCount == 0 && patternCount == 0 && executionCount == 0)
        {
          pointTypesOk = true;
        }
      }
      return pointTypesOk;
    }

    /// <summary>
    /// Finds the parametter inside the instructiondescription and sets the parameters.
    /// </summary>
    /// <param name="instructionDescription">The description holding the parameters.</param>
    /// <param name="gridParameterName">Parameter name.</param>
    /// <param name="gridParameterOptional">Parameter optional or not.</param>
    /// <param name="gridParameterPointType">Parameter pointtype.</param>
    /// <param name="gridParameterSyncReferencedData">Parameter syncreference data or not.</param>
    private static void FindParameter(RsInstructionDescription instructionDescription, string gridParameterName, string gridParameterOptional, 
      string gridParameterPointType, string gridParameterSyncReferencedData)
    {
      // Does not stop at the first match, so every parameter with that name in any group is
      // updated.
      foreach (RsInstructionParameterGroup instructionParameterGroup in instructionDescription.InstructionParameterGroups)
      {
        foreach (RsInstructionParameter instructionParameter in instructionParameterGroup.InstructionParameters)
        {
          if (gridParameterName == instructionParameter.Name)
          {
            // Any text other than "True", including the empty text of group summary rows, sets
            // Optional to false.
            if (gridParameterOptional == Boolean.TrueString)
              instructionParameter.Optional = true;
            else
              instructionParameter.Optional = false;

            // Exactly one of these comparisons can match; text that matches no enum name, such as
            // an empty cell, leaves PointType as it was.
            if (gridParameterPointType == RsPointType.None.ToString())
              instructionParameter.PointType = RsPointType.None;
            if (gridParameterPointType == RsPointType.Execution.ToString())
              instructionParameter.PointType = RsPointType.Execution;
            if (gridParameterPointType == RsPointType.Via.ToString())
              instructionParameter.PointType = RsPointType.Via;
            if (gridParameterPointType == RsPointType.Reference.ToString())
              instructionParameter.PointType = RsPointType.Reference;
            if (gridParameterPointType == RsPointType.Pattern.ToString())
              instructionParameter.PointType = RsPointType.Pattern;

            // Same rule as Optional: only the exact "True" text sets the flag.
            if (gridParameterSyncReferencedData == Boolean.TrueString)
              instructionParameter.SyncReferencedData = true;
            else
              instructionParameter.SyncReferencedData = false;
          }
        }
      }
    }

    /// <summary>
    /// Saves the data from the grid to the instructiontemplate.
    /// Sets enabled either true or false and changes the value if that line is changed in the grid.
    /// </summary>
    /// <param name="instructionTemplate">The instructiontemplate whose arguments to set data to.</param>
    private void SaveGridValuesToInstructionTemplateObject(RsInstructionTemplate instructionTemplate)
    {
      // Each grid row maps to one argument by name; rows whose name matches no argument change
      // nothing.
      foreach (UltraGridRow ultraGridParentRow in m_UltraGridInstructionTemplates.Rows)
      {
        UltraGridCell cell = ultraGridParentRow.Cells["Value"];
        // The visible text is either the ENABLED or DISABLED marker or an actual argument value.
        string disabledOrEnabled = cell.Text;

        string argumentName = ultraGridParentRow.Cells["Argument"].Text;
        // Strips the optional-argument backslash added when populating, e.g. "\Z" gives "Z"; a
        // lone backslash is left unchanged.
        if (argumentName.Length > 1 && argumentName.StartsWith(@"\"))
          argumentName = argumentName.Substring(1);

        // Clears the bold marking used for edited cells.
        cell.Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.Default;
        foreach (RsInstructionArgument instructionArgument in instructionTemplate.InstructionArguments)
        {
          if (argumentName == instructionArgument.Name)
          {
            // The ENABLED and DISABLED markers only switch the argument on or off, and its stored
            // value is cleared.
            if (disabledOrEnabled == InstructionTemplateStrings.ENABLED)
            {
              instructionArgument.Enabled = true;
              instructionArgument.Value = string.Empty;
            }
            else if (disabledOrEnabled == InstructionTemplateStrings.DISABLED)
            {
              instructionArgument.Enabled = false;
              instructionArgument.Value = string.Empty;
            }
            else
            {
              // Any other text is stored as the value and enables the argument; empty text stores
              // an empty value and keeps Enabled as it was.
              instructionArgument.Value = disabledOrEnabled;
              if(!String.IsNullOrEmpty(disabledOrEnabled))
                instructionArgument.Enabled = true;
            }

            // Non-controller tasks are never validated, matching the populate step.
            if (!m_bIsControllerTask)
              break;

            // Re-validates after saving so the error icon follows the newly typed value.
            ValidateCell(cell);

            break;
          }
        }
      }
    }

    /// <summary>
    /// Validates the value of the given grid cell, and set appearance and tooltip if value is invalid.
    /// </summary>
    /// <param name="cell">the grid cell to validate.</param>
    private static void ValidateCell(UltraGridCell cell)
    {
      // Cells without a value list, such as read-only target cells or unmatched datatypes, are not
      // checked and keep any icon they already have.
      ValueList valuesList = cell.ValueList as ValueList;
      if (valuesList == null)
        return;
      string cellValue = cell.Text;

      // check if value is from list
      foreach (ValueListItem listItem in valuesList.ValueListItems)
      {
        // A value taken from the list is accepted at once; the cast works because every list item
        // here was added as a string.
        if ((string)listItem.DataValue == cellValue)
        {
          ClearCellError(cell);
          return;
        }
      }

      // check if data is valid
      string dataType = (string)cell.Row.Tag;
      // Next, the text is checked against the row's datatype taken from Row.Tag, which
      // PopulateGridWithInstructionTemplateObject sets.
      if (TemplateValidator.IsValueValidForDataType(cell.Text, dataType))
      {
        ClearCellError(cell);
        return;
      }

      // check if name is a declaration
      Station station = (Station)ABB.Robotics.RobotStudio.Project.ActiveProject;
      // Last, the text is accepted if it names generic data of that datatype in the active
      // project's active task.
      if (TemplateValidator.IsGenericData(station.ActiveTask, dataType, cell.Text))
      {
        ClearCellError(cell);
        return;
      }

      // error
      if (cell.Appearance.Image != null)
      {
        // An error icon is already shown, so it is not created again.
        return;
      }
      // Shows a standard error icon at the left of the cell and the INVALID_DATA text as its
      // tooltip; ClearCellError undoes both.
      cell.Appearance.Image = SystemIcons.Error.ToBitmap();
      cell.Appearance.ImageHAlign = HAlign.Left;
      cell.Appearance.ImageVAlign = VAlign.Middle;
      cell.ToolTipText = InstructionTemplateStrings.INVALID_DATA;
    }

    /// <summary>
    /// Clears error image and tooltip from widget.
    /// </summary>
    /// <param name="cell">the cell to clear error display from.</param>
    private static void ClearCellError(UltraGridCell cell)
    {
      // Removes both error indicators that ValidateCell sets, so a corrected value shows no error.
      cell.Appearance.Image = null;
      cell.ToolTipText = string.Empty;
    }


    /// <summary>
    /// Set layout to infragistic grid.
    /// </summary>
    public void SetLayoutToGrid()
    {
      // Turning off OS themes lets the rounded borders and caption styling below take effect.
      m_UltraGridInstructionTemplates.UseOsThemes = DefaultableBoolean.False;
      m_UltraGridInstructionTemplates.DisplayLayout.BorderStyle = UIElementBorderStyle.Rounded1;
      m_UltraGridInstructionTemplates.DisplayLayout.CaptionAppearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.True;
      m_UltraGridInstructionTemplates.DisplayLayout.CaptionAppearance.FontData.SizeInPoints = 12.0F;
      m_UltraGridInstructionTemplates.DisplayLayout.BorderStyleCaption = UIElementBorderStyle.RaisedSoft;
      // Edits are committed to the data source when the active row changes.
      m_UltraGridInstructionTemplates.UpdateMode = UpdateMode.OnRowChange;
      m_UltraGridInstructionTemplates.DisplayLayout.ScrollStyle = ScrollStyle.Immediate;
    }

    /// <summary>
    /// Entry point for a tree node selection: clears the grid, remembers the selected object and
    /// fills the grid for it. Other object types leave an empty grid showing the
    /// SELECT_INSTRUCTION_DESCRIPTION caption.
    /// </summary>
    public void PopulateGrid(RsTask task, object selectedNodeObject)
    {
      // Must run first: it creates the data source that the populate methods and
      // InitializeGridColumns write into.
      ClearCellsInGrid();

      // Both fields are re-evaluated on every selection, so a previous selection never leaks into
      // SaveGridValues.
      m_InstructionDescription = selectedNodeObject as RsInstructionDescription;
      m_InstructionTemplate = selectedNodeObject as RsInstructionTemplate;

      if (m_InstructionDescription != null)
      {
        PopulateGridWithInstructionDescriptionObject(m_InstructionDescription);
      }
      else if (m_InstructionTemplate != null)
      {
        PopulateGridWithInstructionTemplateObject(task, m_InstructionTemplate);
      }
    }

    /// <summary>
    /// Rebuilds every value list for the given task; call it when the task's data declarations
    /// change. Grids already populated keep the old list instances until PopulateGrid runs again.
    /// </summary>
    public void UpdateValueLists(RsTask task, TreeNode moveInstructionDescriptionsNode)
    {
      // Empties the current lists; InitializeValueLists then removes them from the layout and
      // creates new instances.
      m_ValueListBoolean.ValueListItems.Clear();
      m_ValueListPointType.ValueListItems.Clear();

      m_ValueListObjects.Clear();

      // Fills m_ValueListObjects again from the task's instruction descriptions.
      InitializeValueLists(task, moveInstructionDescriptionsNode);
    }

    /// <summary>
    /// Writes the grid back into the object chosen by the last PopulateGrid. Returns true when
    /// something was saved, and false when description point types are invalid or nothing is
    /// selected.
    /// </summary>
    public bool SaveGridValues()
    {
      bool dataOk = false;

      if (m_InstructionDescription != null)
      {
        // Description saves are all-or-nothing: with an invalid point type combination nothing is
        // written and an error box is shown.
        if (ConfirmPointTypesInGrid())
        {
          SaveGridValuesToInstructionDescriptionObject(m_InstructionDescription);
          dataOk = true;
        }
        else
        {
          MessageBox.Show(InstructionTemplateStrings.MESSAGE_DESCRIPTION_PROPERTIES_WRONG,
                            InstructionTemplateStrings.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
          dataOk = false;
        }
      }
      // Template saves have no up-front check; invalid values are only flagged by ValidateCell for
      // controller tasks.
      if (m_InstructionTemplate != null)
      {
        SaveGridValuesToInstructionTemplateObject(m_InstructionTemplate);
        dataOk = true;
      }

      return dataOk;
    }

    /// <summary>
    /// Disposes all unmanaged resources referenced by this instance.
    /// </summary>
    public void Dispose()
    {
      // Null until the first PopulateGrid; only the data source currently bound to the grid is
      // disposed here.
      if (m_UltraDataSourceInstructionTemplates != null)
      {
        m_UltraDataSourceInstructionTemplates.Dispose();
      }
    }
  }
}
