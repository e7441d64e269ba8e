/*
 * Tests that drive InstructionTemplatesControl the way a user would and then check both the
 * control and the RsTask objects it edits. Each test builds a task, usually with SeededTask, and
 * opens the control on it. It then selects nodes with Node, runs context menu commands with Click,
 * sets grid cell values and presses buttons. Any step that opens a form or message runs inside a
 * Dialogs scope: its callback gets the form, fills it and presses a button, and its Messages list
 * holds the texts that were shown. Assertions then read the same description, template and process
 * objects the task held before the control opened, so edits made through the UI show up on them
 * directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Xunit;
using static ValleTia.InstructionTemplates.Tests.Host;

namespace ValleTia.InstructionTemplates.Tests
{
    /// <summary>
    /// Jobs 2 to 10: browse, inspect, edit and apply, and the create dialogs, driven through the
    /// control's tree, context menu, grid and buttons.
    /// </summary>
    public class CreateJobTests
    {
        /// <summary>
        /// Texts of the fixed group nodes, used as the first steps of the paths given to Node. They
        /// are read from InstructionTemplateStrings rather than written out, so the paths follow
        /// that table.
        /// </summary>
        private static readonly string Actions = InstructionTemplateStrings.NODE_ACTION_INSTRUCTIONS;
        private static readonly string Moves = InstructionTemplateStrings.NODE_MOVE_INSTRUCTIONS;
        private static readonly string MoveDescriptions = InstructionTemplateStrings.NODE_MOVE_INSTRUCTION_DESCRIPTIONS;
        private static readonly string Processes = InstructionTemplateStrings.NODE_PROCESS_DEFINITIONS;

        [Fact]
        public void Job02_TreeShowsTaskTemplatesAndHidesPrivate()
        {
            using (InstructionTemplatesControl control = Open(SeededTask()))
            {
                // Each line is a node's text followed by its ImageKey in brackets, with two spaces
                // of indent per level, exactly as Dump writes it. The action named Hidden, which
                // SeededTask marks Private, must be absent, so SetGun is the only action
                // description listed. The move descriptions and the three templates of Glue1 keep
                // the joint, linear, circular order in which they were added.
                string expected =
                    "Task: IRC5_1:T_ROB1 (InstructionTemplates)\n" +
                    "  Action Instructions (ActionInstructions)\n" +
                    "    SetGun (ActionInstructionDescription)\n" +
                    "      GunOn (ActionInstructionTemplate)\n" +
                    "  Move Instructions (MoveInstructions)\n" +
                    "    Move Instruction Descriptions (MoveInstructionDescriptions)\n" +
                    "      MoveJ_Process (JointMoveInstructionDescription)\n" +
                    "      MoveL_Process (LinearMoveInstructionDescription)\n" +
                    "      MoveC_Process (CircularMoveInstructionDescription)\n" +
                    "    Process Definitions (ProcessDefinitions)\n" +
                    "      Glue (ProcessDefinition)\n" +
                    "        Glue1 (ProcessTemplate)\n" +
                    "          MoveJ_Process (JointMoveInstructionTemplate)\n" +
                    "          MoveL_Process (LinearMoveInstructionTemplate)\n" +
                    "          MoveC_Process (CircularMoveInstructionTemplate)\n";
                // Dump starts at the tree's top-level collection with no indent, so the root line
                // is compared too.
                Assert.Equal(expected, Dump(Tree(control).Nodes, ""));
            }
        }

        [Fact]
        public void Job03_NodeFillsGridMenuAndExportButton()
        {
            using (InstructionTemplatesControl control = Open(SeededTask()))
            {
                TreeView tree = Tree(control);
                UltraGrid grid = Find<UltraGrid>(control, "ultraGridInstructionTemplates");
                Button export = Find<Button>(control, "buttonExportTemplates");

                // For an action description there is one grid row per parameter group. A group
                // holding several parameters shows their names joined with " | ", as in "On |
                // Off", and lists each parameter as a row of a child band. The menu must match in
                // both items and order, because MenuTexts keeps the menu's order.
                tree.SelectedNode = Node(tree, Actions, "SetGun");
                Assert.Equal(new[] { "On | Off", "Pressure" }, grid.Rows.Select(r => r.Cells["Name"].Text));
                Assert.Equal(new[] { "On", "Off" }, grid.Rows[0].ChildBands[0].Rows.Select(r => r.Cells["Name"].Text));
                Assert.Equal(new[] { InstructionTemplateStrings.MENU_CREATE_INSTRUCTION_TEMPLATE, InstructionTemplateStrings.MENU_RENAME,
                    InstructionTemplateStrings.MENU_DELETE, InstructionTemplateStrings.MENU_PROPERTIES, InstructionTemplateStrings.EXPORT }, MenuTexts(tree));
                Assert.True(export.Enabled);

                // For the linear template of Glue1 there is one row per argument, in template
                // order: ToPoint, Speed, Zone, Tool, WObj. The optional WObj parameter is shown as
                // \WObj. Speed's list holds the seeded v200 after v1000, and row 3, Tool, cannot
                // be edited. A template node gets an empty context menu, and export is disabled.
                tree.SelectedNode = Node(tree, Moves, Processes, "Glue", "Glue1", "MoveL_Process");
                Assert.Equal(new[] { "ToPoint", "Speed", "Zone", "Tool", @"\WObj" }, grid.Rows.Select(r => r.Cells["Argument"].Text));
                Assert.Equal(new[] { "v1000", "v200" }, Items(grid.Rows[1].Cells["Value"]));
                Assert.Equal(new[] { "fine", "z10" }, Items(grid.Rows[2].Cells["Value"]));
                Assert.Equal(Activation.NoEdit, grid.Rows[3].Cells["Value"].Activation);
                Assert.Empty(MenuTexts(tree));
                Assert.False(export.Enabled);
            }
        }

        [Fact]
        public void Job04_ApplySavesDescriptionParametersUnlessPointTypesWrong()
        {
            // The description is taken from the task before the control opens, so the assertions
            // below check the object that Apply writes to. The type test keeps Single from also
            // matching an action description of the same name.
            RsTask task = SeededTask();
            RsInstructionDescription moveC = task.InstructionDescriptions.Single(d => d.Name == "MoveC_Process" && d is RsMoveInstructionDescription);
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                UltraGrid grid = Find<UltraGrid>(control, "ultraGridInstructionTemplates");
                Button apply = Find<Button>(control, "buttonApplyChanges");
                tree.SelectedNode = Node(tree, Moves, MoveDescriptions, "MoveC_Process");

                // Two reference points and no execution point: refused, nothing saved.
                grid.Rows[1].Cells["PointType"].Value = RsPointType.Reference.ToString();
                // SyncReferencedData is set in the same edit. The next assertions can then show
                // that a refused Apply writes no part of the grid, not even the fields that are
                // valid.
                grid.Rows[1].Cells["SyncReferencedData"].Value = "True";
                using (Dialogs dialogs = new Dialogs())
                {
                    apply.PerformClick();
                    Assert.Equal(new[] { InstructionTemplateStrings.MESSAGE_DESCRIPTION_PROPERTIES_WRONG }, dialogs.Messages);
                }
                // After the refusal, ToPoint still has its seeded To point type and Sync false,
                // and Apply stays enabled because the grid still holds unsaved edits.
                Assert.Equal(RsPointType.To, Parameter(moveC, "ToPoint").PointType);
                Assert.False(Parameter(moveC, "ToPoint").SyncReferencedData);
                Assert.True(apply.Enabled);

                // Rows follow MoveC_Process's groups: 0 CirPoint, 1 ToPoint, 5 WObj. This time
                // CirPoint is the reference point and ToPoint the execution point. The Sync flag
                // typed before the refusal is still in the grid, so this Apply saves it as well. A
                // successful save then disables Apply.
                grid.Rows[0].Cells["PointType"].Value = RsPointType.Reference.ToString();
                grid.Rows[1].Cells["PointType"].Value = RsPointType.Execution.ToString();
                grid.Rows[5].Cells["Optional"].Value = "False";
                apply.PerformClick();
                Assert.Equal(RsPointType.Reference, Parameter(moveC, "CirPoint").PointType);
                Assert.Equal(RsPointType.Execution, Parameter(moveC, "ToPoint").PointType);
                Assert.True(Parameter(moveC, "ToPoint").SyncReferencedData);
                Assert.False(Parameter(moveC, "WObj").Optional);
                Assert.False(apply.Enabled);
            }
        }

        [Fact]
        public void Job05_ApplySavesTemplateValuesAndMarksInvalidValue()
        {
            RsTask task = SeededTask();
            // The seeded GunOn arguments are indexed as 0 On (enabled), 1 Off (disabled) and 2
            // Pressure ("2.5").
            RsInstructionTemplate gunOn = ((RsActionInstructionDescription)task.InstructionDescriptions.Single(d => d.Name == "SetGun")).InstructionTemplates[0];
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                UltraGrid grid = Find<UltraGrid>(control, "ultraGridInstructionTemplates");
                Button apply = Find<Button>(control, "buttonApplyChanges");
                tree.SelectedNode = Node(tree, Actions, "SetGun", "GunOn");
                // Switch arguments show their Enabled flag as the ENABLED or DISABLED text, while
                // the num argument shows its value.
                Assert.Equal(new[] { InstructionTemplateStrings.ENABLED, InstructionTemplateStrings.DISABLED, "2.5" }, grid.Rows.Select(r => r.Cells["Value"].Text));
                UltraGridCell pressure = grid.Rows[2].Cells["Value"];

                // Choosing ENABLED for the Off row sets that argument's Enabled flag, and the
                // Pressure value is replaced. Because "3" is valid, the cell gets no error image.
                grid.Rows[1].Cells["Value"].Value = InstructionTemplateStrings.ENABLED;
                pressure.Value = "3";
                apply.PerformClick();
                Assert.True(gunOn.InstructionArguments[1].Enabled);
                Assert.Equal("3", gunOn.InstructionArguments[2].Value);
                Assert.Null(pressure.Appearance.Image);

                // Neither in the list, a num literal nor a declaration.
                pressure.Value = "abc";
                // An invalid value is still written to the template. The cell is only marked, with
                // an image and the INVALID_DATA tooltip.
                apply.PerformClick();
                Assert.Equal("abc", gunOn.InstructionArguments[2].Value);
                Assert.NotNull(pressure.Appearance.Image);
                Assert.Equal(InstructionTemplateStrings.INVALID_DATA, pressure.ToolTipText);

                // A signed value with an exponent is accepted as a num literal. Both the image and
                // the tooltip are cleared, and the tooltip goes back to an empty string rather
                // than null.
                pressure.Value = "-1.5e3";
                apply.PerformClick();
                Assert.Null(pressure.Appearance.Image);
                Assert.Equal(string.Empty, pressure.ToolTipText);
            }
        }

        [Fact]
        public void Job05_TemplateOfNewDescriptionGetsValueLists()
        {
            // The control starts on a task without descriptions; the user creates one and a template.
            using (InstructionTemplatesControl control = Open(Host.CreateStation()))
            {
                // The description dialog is accepted at once with its defaults. The next step
                // finds the result under Action Instructions as SetGun.
                TreeView tree = Tree(control);
                UltraGrid grid = Find<UltraGrid>(control, "ultraGridInstructionTemplates");
                using (new Dialogs(form => Find<Button>(form, "buttonCreate").PerformClick()))
                {
                    Click(tree, Node(tree, Actions), InstructionTemplateStrings.MENU_CREATE_ACTION_INSTRUCTION_DESCRIPTION);
                }
                using (new Dialogs(form =>
                {
                    Find<TextBox>(form, "textBoxActionInstructionTemplateName").Text = "Gun1";
                    Find<Button>(form, "buttonCreate").PerformClick();
                }))
                {
                    Click(tree, Node(tree, Actions, "SetGun"), InstructionTemplateStrings.MENU_CREATE_INSTRUCTION_TEMPLATE);
                }
                Assert.Equal("Gun1", tree.SelectedNode.Text);
                // The value lists also reach a template created after the control opened. The
                // first switch row offers DISABLED before ENABLED, and an invalid value typed in
                // the third row is marked just as it is on seeded data.
                Assert.Equal(new[] { InstructionTemplateStrings.DISABLED, InstructionTemplateStrings.ENABLED }, Items(grid.Rows[0].Cells["Value"]));
                grid.Rows[2].Cells["Value"].Value = "abc";
                Find<Button>(control, "buttonApplyChanges").PerformClick();
                Assert.NotNull(grid.Rows[2].Cells["Value"].Appearance.Image);
            }
        }

        [Fact]
        public void Job06_CreateActionDescriptionFromControllerRoutine()
        {
            RsTask task = SeededTask();
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                TreeNode actions = Node(tree, Actions);
                // The routine list is copied inside the callback because the form is no longer
                // usable once the dialog has returned.
                string[] listed = null;
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    listed = Items(Find<ComboBox>(form, "comboBoxRoutine"));
                    Find<TextBox>(form, "textBoxInformationText").Text = "Waits";
                    Find<Button>(form, "buttonCreate").PerformClick();
                }))
                {
                    Click(tree, actions, InstructionTemplateStrings.MENU_CREATE_ACTION_INSTRUCTION_DESCRIPTION);
                }
                // Only WaitProcess is offered. The new description gets the given information text
                // and a Time parameter of type num. It also becomes the selected node, directly
                // under Action Instructions.
                Assert.Equal(new[] { "WaitProcess" }, listed);
                RsActionInstructionDescription wait = (RsActionInstructionDescription)task.InstructionDescriptions.Single(d => d.Name == "WaitProcess");
                Assert.Equal("Waits", wait.InformationText);
                Assert.Equal("num", Parameter(wait, "Time").DataType);
                Assert.Same(wait, tree.SelectedNode.Tag);
                Assert.Same(actions, tree.SelectedNode.Parent);

                // Every action routine is added now: an info message and Create is off.
                bool createEnabled = true;
                // The callback closes the form instead of pressing Create, so nothing is added.
                // The count of three is Hidden and SetGun from SeededTask plus WaitProcess.
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    createEnabled = Find<Button>(form, "buttonCreate").Enabled;
                    form.Close();
                }))
                {
                    Click(tree, actions, InstructionTemplateStrings.MENU_CREATE_ACTION_INSTRUCTION_DESCRIPTION);
                    Assert.Equal(new[] { InstructionTemplateStrings.MESSAGE_UNABLE_TO_CREATE_INSTRUCTION_DESCRIPTION }, dialogs.Messages);
                }
                Assert.False(createEnabled);
                Assert.Equal(3, task.InstructionDescriptions.Count(d => d is RsActionInstructionDescription));

                // Without a running controller the command is off.
                ((RsIrc5Controller)task.Parent).SystemState = SystemState.Stopped;
                // Selecting another node and then Action Instructions again makes the control
                // build the menu for the stopped controller. Its first item must then be disabled.
                tree.SelectedNode = Node(tree, Moves);
                tree.SelectedNode = actions;
                Assert.False(tree.ContextMenu.MenuItems.Cast<MenuItem>().First().Enabled);
            }
        }

        [Fact]
        public void Job06_AllRoutinesBoxEnablesCreateAfterEmptyList()
        {
            RsTask task = SeededTask();
            // A WaitProcess description exists before the control opens. The dialog therefore
            // starts with nothing to offer: an information message is shown and Create is
            // disabled.
            task.InstructionDescriptions.Add(new RsActionInstructionDescription("WaitProcess"));
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                bool enabledBefore = true;
                bool enabledAfter = false;
                string[] listed = null;
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    Button create = Find<Button>(form, "buttonCreate");
                    enabledBefore = create.Enabled;
                    // Checking the box fills the routine list with the four move routines and
                    // enables Create. Pressing Create with the first entry, MoveAbsJ_Process, adds
                    // it as an action description, and its node is appended last under Action
                    // Instructions.
                    Find<CheckBox>(form, "checkBoxShowActionAndMoveInstructionDescriptions").Checked = true;
                    enabledAfter = create.Enabled;
                    listed = Items(Find<ComboBox>(form, "comboBoxRoutine"));
                    create.PerformClick();
                }))
                {
                    Click(tree, Node(tree, Actions), InstructionTemplateStrings.MENU_CREATE_ACTION_INSTRUCTION_DESCRIPTION);
                    Assert.Equal(new[] { InstructionTemplateStrings.MESSAGE_UNABLE_TO_CREATE_INSTRUCTION_DESCRIPTION }, dialogs.Messages);
                }
                Assert.False(enabledBefore);
                Assert.True(enabledAfter);
                Assert.Equal(new[] { "MoveAbsJ_Process", "MoveC_Process", "MoveJ_Process", "MoveL_Process" }, listed);
                Assert.Contains(task.InstructionDescriptions, d => d.Name == "MoveAbsJ_Process" && d is RsActionInstructionDescription);
                Assert.Equal("MoveAbsJ_Process", Node(tree, Actions).Nodes.Cast<TreeNode>().Last().Text);
            }
        }

        [Fact]
        public void Job07_CreateCircularMoveDescriptionWithPointTypes()
        {
            // A bare station has no descriptions, so Single below finds just the one this dialog
            // creates.
            RsTask task = Host.CreateStation();
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                string[] listed = null;
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    ComboBox routines = Find<ComboBox>(form, "comboBoxRoutine");
                    listed = Items(routines);
                    // Index 1 in the listed order is MoveC_Process. The description also gets the
                    // Circular motion type and the brush flag.
                    routines.SelectedIndex = 1;
                    Find<ComboBox>(form, "comboBoxMotionType").SelectedItem = MotionType.Circular;
                    Find<CheckBox>(form, "checkBoxBrush").Checked = true;
                    Find<Button>(form, "buttonCreate").PerformClick();
                }))
                {
                    Click(tree, Node(tree, Moves, MoveDescriptions), InstructionTemplateStrings.MENU_CREATE_MOVE_INSTRUCTION_DESCRIPTION);
                }
                Assert.Equal(new[] { "MoveAbsJ_Process", "MoveC_Process", "MoveJ_Process", "MoveL_Process" }, listed);
                RsMoveInstructionDescription moveC = (RsMoveInstructionDescription)task.InstructionDescriptions.Single();
                Assert.Equal("MoveC_Process", moveC.Name);
                Assert.Equal(MotionType.Circular, moveC.MotionType);
                Assert.True(moveC.UseBrush);
                // Each routine parameter gets its own group, in routine order. CirPoint becomes
                // the Via point, ToPoint the To point and Speed gets None, while WObj stays
                // optional. The new node uses the circular description icon.
                Assert.Equal(new[] { "CirPoint", "ToPoint", "Speed", "Zone", "Tool", "WObj" },
                    moveC.InstructionParameterGroups.Select(g => g.InstructionParameters.Single().Name));
                Assert.Equal(RsPointType.Via, Parameter(moveC, "CirPoint").PointType);
                Assert.Equal(RsPointType.To, Parameter(moveC, "ToPoint").PointType);
                Assert.Equal(RsPointType.None, Parameter(moveC, "Speed").PointType);
                Assert.True(Parameter(moveC, "WObj").Optional);
                Assert.Same(moveC, tree.SelectedNode.Tag);
                Assert.Equal("CircularMoveInstructionDescription", tree.SelectedNode.ImageKey);
            }
        }

        [Fact]
        public void Job08_CreateActionTemplateOnlyWithValidUniqueName()
        {
            RsTask task = SeededTask();
            RsActionInstructionDescription setGun = (RsActionInstructionDescription)task.InstructionDescriptions.Single(d => d.Name == "SetGun");
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                TreeNode setGunNode = Node(tree, Actions, "SetGun");
                List<bool> enabled = new List<bool>();
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    TextBox name = Find<TextBox>(form, "textBoxActionInstructionTemplateName");
                    Button create = Find<Button>(form, "buttonCreate");
                    // The name is checked as it is typed. "Gun Off" contains a space, "GunOn"
                    // repeats an existing template and "" is empty, so only "GunOff" enables
                    // Create, and Create is then pressed with that name.
                    foreach (string text in new[] { "Gun Off", "GunOn", "", "GunOff" })
                    {
                        name.Text = text;
                        enabled.Add(create.Enabled);
                    }
                    create.PerformClick();
                }))
                {
                    Click(tree, setGunNode, InstructionTemplateStrings.MENU_CREATE_INSTRUCTION_TEMPLATE);
                }
                Assert.Equal(new[] { false, false, false, true }, enabled);
                RsInstructionTemplate gunOff = setGun.InstructionTemplates.Single(t => t.Name == "GunOff");
                // The new template gets one argument per parameter, in group order. Each argument
                // is enabled and has an empty value, unlike the seeded GunOn.
                Assert.Equal(new[] { "On", "Off", "Pressure" }, gunOff.InstructionArguments.Select(a => a.Name));
                Assert.All(gunOff.InstructionArguments, a => Assert.True(a.Enabled && a.Value == ""));
                Assert.Same(gunOff, tree.SelectedNode.Tag);
                Assert.Same(setGunNode, tree.SelectedNode.Parent);
            }
        }

        [Fact]
        public void Job09_CreateProcessDefinitionWithDefaultValues()
        {
            RsTask task = SeededTask();
            RsInstructionParameter toPoint = Parameter(task.InstructionDescriptions.Single(d => d.Name == "MoveL_Process"), "ToPoint");
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                TreeNode processes = Node(tree, Moves, Processes);

                // A move description without its point type: refused with a message.
                toPoint.PointType = RsPointType.None;
                // ToPoint of MoveL_Process has just lost its point type, so the command stops with
                // a message before any form opens. Glue stays the only process definition.
                using (Dialogs dialogs = new Dialogs())
                {
                    Click(tree, processes, InstructionTemplateStrings.MENU_CREATE_PROCESS_DEFINITION);
                    Assert.Equal(new[] { InstructionTemplateStrings.MESSAGE_DESCRIPTION_PROPERTIES_NOT_RIGHT }, dialogs.Messages);
                }
                Assert.Single(task.ProcessDefinitions);

                toPoint.PointType = RsPointType.To;
                List<bool> enabled = new List<bool>();
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    CheckedListBox list = Find<CheckedListBox>(form, "checkedListBoxInstructionDescriptions");
                    TextBox definitionName = Find<TextBox>(form, "textBoxProcessDefinitionName");
                    Button create = Find<Button>(form, "buttonCreate");
                    // All descriptions are checked, so each motion type of the new definition is
                    // filled. "Glue" repeats an existing definition name and disables Create;
                    // "Weld" enables it.
                    for (int i = 0; i < list.Items.Count; i++)
                    {
                        list.SetItemChecked(i, true);
                    }
                    Find<TextBox>(form, "textBoxProcessTemplateName").Text = "Weld1";
                    foreach (string text in new[] { "Glue", "Weld" })
                    {
                        definitionName.Text = text;
                        enabled.Add(create.Enabled);
                    }
                    create.PerformClick();
                }))
                {
                    Click(tree, processes, InstructionTemplateStrings.MENU_CREATE_PROCESS_DEFINITION);
                }
                Assert.Equal(new[] { false, true }, enabled);
                RsProcessDefinition weld = task.ProcessDefinitions.Single(p => p.Name == "Weld");
                // The definition names one description per motion type. The new template starts on
                // the joint motion type, and its linear template holds default values such as
                // v1000 and z10, not Glue1's seeded v200. All its arguments are enabled, and
                // ToPoint is left empty.
                Assert.Equal(new[] { "MoveJ_Process", "MoveL_Process", "MoveC_Process" },
                    new[] { weld.JointInstructionName, weld.LinearInstructionName, weld.CircularInstructionName });
                RsProcessTemplate weld1 = weld.ProcessTemplates.Single();
                Assert.Equal("Weld1", weld1.Name);
                Assert.Equal(MotionType.Joint, weld1.ActiveMotionType);
                Assert.Equal(new[] { "ToPoint=", "Speed=v1000", "Zone=z10", "Tool=tool0", "WObj=wobj0" },
                    weld1.GetTemplate(MotionType.Linear).InstructionArguments.Select(a => a.Name + "=" + a.Value));
                Assert.All(weld1.GetTemplate(MotionType.Linear).InstructionArguments, a => Assert.True(a.Enabled));
                Assert.Equal(new[] { "CirPoint", "ToPoint", "Speed", "Zone", "Tool", "WObj" },
                    weld1.GetTemplate(MotionType.Circular).InstructionArguments.Select(a => a.Name));
                Assert.Equal(new[] { "MoveJ_Process", "MoveL_Process", "MoveC_Process" },
                    Node(tree, Moves, Processes, "Weld", "Weld1").Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
        }

        [Fact]
        public void Job09_CircularTemplateNodeKeepsItsIconOnRebuild()
        {
            RsTask task = SeededTask();
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    CheckedListBox list = Find<CheckedListBox>(form, "checkedListBoxInstructionDescriptions");
                    // Only the circular description is checked, found by name among the
                    // descriptions listed in the box. With no other motion available, the new
                    // template's active motion type is Circular.
                    list.SetItemChecked(list.Items.Cast<RsInstructionDescription>().ToList().FindIndex(d => d.Name == "MoveC_Process"), true);
                    Find<TextBox>(form, "textBoxProcessDefinitionName").Text = "Arc";
                    Find<TextBox>(form, "textBoxProcessTemplateName").Text = "Arc1";
                    Find<Button>(form, "buttonCreate").PerformClick();
                }))
                {
                    Click(tree, Node(tree, Moves, Processes), InstructionTemplateStrings.MENU_CREATE_PROCESS_DEFINITION);
                }
                TreeNode created = Node(tree, Moves, Processes, "Arc", "Arc1", "MoveC_Process");
                Assert.Equal(MotionType.Circular, task.ProcessDefinitions.Single(p => p.Name == "Arc").ProcessTemplates[0].ActiveMotionType);

                // Undo rebuilds the tree from the task.
                Project.UndoContext.Undo();
                // The node found after the undo is a new object. Both it and the node from before
                // keep the circular template icon.
                TreeNode rebuilt = Node(tree, Moves, Processes, "Arc", "Arc1", "MoveC_Process");
                Assert.NotSame(created, rebuilt);
                Assert.Equal("CircularMoveInstructionTemplate", rebuilt.ImageKey);
                Assert.Equal("CircularMoveInstructionTemplate", created.ImageKey);
            }
        }

        [Fact]
        public void Job10_CreateProcessTemplateCopiesFirstTemplate()
        {
            RsTask task = SeededTask();
            RsProcessDefinition glue = task.ProcessDefinitions.Single();
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                TreeNode glueNode = Node(tree, Moves, Processes, "Glue");
                List<bool> enabled = new List<bool>();
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    TextBox name = Find<TextBox>(form, "textBoxProcessTemplateName");
                    Button create = Find<Button>(form, "buttonCreate");
                    // Issue 21: Create is off until a name is typed.
                    enabled.Add(create.Enabled);
                    // The name sequence runs from nothing typed, to "Glue1", which already exists,
                    // to "Glue-2", which has a hyphen, to "Glue2", which is the only one accepted.
                    foreach (string text in new[] { "Glue1", "Glue-2", "Glue2" })
                    {
                        name.Text = text;
                        enabled.Add(create.Enabled);
                    }
                    create.PerformClick();
                }))
                {
                    Click(tree, glueNode, InstructionTemplateStrings.MENU_CREATE_PROCESS_TEMPLATE);
                }
                Assert.Equal(new[] { false, false, false, true }, enabled);
                Assert.Equal(new[] { "Glue1", "Glue2" }, glue.ProcessTemplates.Select(p => p.Name));
                // Issue 14: the copy keeps the default motion type.
                Assert.Equal(MotionType.Joint, glue.ProcessTemplates[1].ActiveMotionType);
                // The copy holds new template objects but the same arguments. Each argument is
                // compared as name, "=", value and Enabled, for example "Speed=v200False". This
                // shows that Glue1's disabled v200 speed is carried over rather than replaced by
                // defaults.
                RsInstructionTemplate original = glue.ProcessTemplates[0].GetTemplate(MotionType.Linear);
                RsInstructionTemplate copy = glue.ProcessTemplates[1].GetTemplate(MotionType.Linear);
                Assert.NotSame(original, copy);
                Assert.Equal(original.InstructionArguments.Select(a => a.Name + "=" + a.Value + a.Enabled), copy.InstructionArguments.Select(a => a.Name + "=" + a.Value + a.Enabled));
                Assert.Contains("Speed=v200False", copy.InstructionArguments.Select(a => a.Name + "=" + a.Value + a.Enabled));
                Assert.Equal(new[] { "MoveJ_Process", "MoveL_Process", "MoveC_Process" },
                    Node(tree, Moves, Processes, "Glue", "Glue2").Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
        }

        /// <summary>
        /// The host's station with descriptions and templates as an import leaves them: action
        /// SetGun with template GunOn, a private action, joint/linear/circular move descriptions and
        /// process definition Glue with process template Glue1.
        /// </summary>
        private static RsTask SeededTask()
        {
            // Descriptions are added before process definitions, and Glue refers to the move
            // descriptions only by name.
            RsTask task = Host.CreateStation();
            RsActionInstructionDescription hidden = new RsActionInstructionDescription("Hidden");
            // The Private attribute is what keeps this description out of the tree in Job02.
            hidden.Attributes["Private"] = true;
            task.InstructionDescriptions.Add(hidden);

            RsActionInstructionDescription setGun = new RsActionInstructionDescription("SetGun");
            // On and Off are optional switches sharing one group, so the grid shows them as a
            // single row. Pressure is a required num in a group of its own.
            setGun.InstructionParameterGroups.Add(Group(Param("On", "switch", true), Param("Off", "switch", true)));
            setGun.InstructionParameterGroups.Add(Group(Param("Pressure", "num", false)));
            RsInstructionTemplate gunOn = new RsInstructionTemplate();
            gunOn.Name = "GunOn";
            gunOn.InstructionArguments.Add(new RsInstructionArgument("On", "") { Enabled = true });
            gunOn.InstructionArguments.Add(new RsInstructionArgument("Off", "") { Enabled = false });
            gunOn.InstructionArguments.Add(new RsInstructionArgument("Pressure", "2.5") { Enabled = true });
            setGun.InstructionTemplates.Add(gunOn);
            task.InstructionDescriptions.Add(setGun);

            RsInstructionTemplate[] templates = new RsInstructionTemplate[3];
            MotionType[] motionTypes = { MotionType.Joint, MotionType.Linear, MotionType.Circular };
            string[] names = { "MoveJ_Process", "MoveL_Process", "MoveC_Process" };
            // Each pass builds one move description with one parameter per group; only the
            // circular one starts with CirPoint, a Via point. It also builds a template with one
            // argument per group, in the same order. Speed gets "v200" and is disabled, while
            // every other argument is empty and enabled. For i = 2 the arguments are CirPoint,
            // ToPoint, Speed=v200, Zone, Tool and WObj.
            for (int i = 0; i < 3; i++)
            {
                RsMoveInstructionDescription move = new RsMoveInstructionDescription(names[i], motionTypes[i]);
                if (motionTypes[i] == MotionType.Circular)
                {
                    move.InstructionParameterGroups.Add(Group(Param("CirPoint", "robtarget", false, RsPointType.Via)));
                }
                move.InstructionParameterGroups.Add(Group(Param("ToPoint", "robtarget", false, RsPointType.To)));
                move.InstructionParameterGroups.Add(Group(Param("Speed", "speeddata", false)));
                move.InstructionParameterGroups.Add(Group(Param("Zone", "zonedata", false)));
                move.InstructionParameterGroups.Add(Group(Param("Tool", "tooldata", false)));
                move.InstructionParameterGroups.Add(Group(Param("WObj", "wobjdata", true)));
                task.InstructionDescriptions.Add(move);

                templates[i] = new RsInstructionTemplate();
                templates[i].Name = names[i];
                foreach (RsInstructionParameterGroup group in move.InstructionParameterGroups)
                {
                    string name = group.InstructionParameters[0].Name;
                    templates[i].InstructionArguments.Add(new RsInstructionArgument(name, name == "Speed" ? "v200" : "") { Enabled = name != "Speed" });
                }
            }
            // Glue names its descriptions by joint, linear and circular in that order, and Glue1
            // starts on the joint motion type.
            RsProcessDefinition glue = new RsProcessDefinition(names[0], names[1], names[2]);
            glue.Name = "Glue";
            RsProcessTemplate glue1 = new RsProcessTemplate(templates[0], templates[1], templates[2]);
            glue1.Name = "Glue1";
            glue1.ActiveMotionType = MotionType.Joint;
            glue.ProcessTemplates.Add(glue1);
            task.ProcessDefinitions.Add(glue);
            return task;
        }

        private static RsInstructionParameterGroup Group(params RsInstructionParameter[] parameters)
        {
            RsInstructionParameterGroup group = new RsInstructionParameterGroup();
            foreach (RsInstructionParameter parameter in parameters)
            {
                group.InstructionParameters.Add(parameter);
            }
            return group;
        }

        private static RsInstructionParameter Param(string name, string dataType, bool optional, RsPointType pointType = RsPointType.None)
        {
            RsInstructionParameter parameter = new RsInstructionParameter(name);
            parameter.DataType = dataType;
            parameter.Optional = optional;
            parameter.PointType = pointType;
            return parameter;
        }

        private static RsInstructionParameter Parameter(RsInstructionDescription description, string name)
        {
            // Parameters are searched across all groups. Single throws, failing the test, when the
            // name is missing or appears twice.
            return description.InstructionParameterGroups.SelectMany(g => g.InstructionParameters).Single(p => p.Name == name);
        }

        /// <summary>
        /// The node reached from the root through children with these texts.
        /// </summary>
        private static TreeNode Node(TreeView tree, params string[] path)
        {
            // The walk starts at the first top-level node, the task root. Each step needs exactly
            // one child with that text, or Single throws.
            TreeNode node = tree.Nodes[0];
            foreach (string text in path)
            {
                node = node.Nodes.Cast<TreeNode>().Single(n => n.Text == text);
            }
            return node;
        }

        private static void Click(TreeView tree, TreeNode node, string command)
        {
            // The node is selected first because the context menu is the one built for the
            // selected node. The command is then matched by its text.
            tree.SelectedNode = node;
            tree.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == command).PerformClick();
        }

        private static string[] MenuTexts(TreeView tree)
        {
            return tree.ContextMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray();
        }

        private static string[] Items(ComboBox comboBox)
        {
            return comboBox.Items.Cast<object>().Select(i => i.ToString()).ToArray();
        }

        private static string[] Items(UltraGridCell cell)
        {
            // Each item's DataValue is cast to string, so a list holding any other value type
            // throws here.
            return cell.ValueList.ValueListItems.Cast<ValueListItem>().Select(i => (string)i.DataValue).ToArray();
        }

        private static string Dump(TreeNodeCollection nodes, string indent)
        {
            StringBuilder text = new StringBuilder();
            foreach (TreeNode node in nodes)
            {
                // Nodes are written in pre-order, each line ending in "\n", with the children of a
                // node nested two spaces deeper.
                text.Append(indent + node.Text + " (" + node.ImageKey + ")\n");
                text.Append(Dump(node.Nodes, indent + "  "));
            }
            return text.ToString();
        }
    }
}
