/*
 * Drives the instruction-templates control through its tree context menus, buttons and modal
 * dialogs, as a user would, and checks both the task's objects and the tree's nodes afterward.
 * Each test builds the example station and opens the control or a host window on its task.
 * AddMoveDescription and AddProcessDefinition go through Menu, which selects a node, subscribes a
 * Dialogs queue of Fill or ChooseFile steps and clicks the command, so the steps run in the order
 * the dialogs open. Output() is counted before an action so that only the lines logged afterward
 * are compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using Infragistics.Win.UltraWinGrid;
using Xunit;
using static ValleTia.InstructionTemplates.Tests.Host;
using S = ValleTia.InstructionTemplates.InstructionTemplateStrings;

namespace ValleTia.InstructionTemplates.Tests
{
    /// <summary>
    /// Jobs 11 to 17: keeping the templates once made (rename, delete, properties, export, import,
    /// validate) and following the host.
    /// </summary>
    public class MaintainJobTests
    {
        [Fact]
        public void Job11_RenameRenamesObjectsAndNodesAndRefusesUsedDescription()
        {
            RsTask task = Host.CreateStation();
            // Open creates the control's handle so the tree raises AfterSelect; the using disposes
            // the control at the end of the test.
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                // Fill picks the combo items whose text matches, so the station's controller must
                // list a routine named MoveL_Process.
                AddMoveDescription(tree, "MoveL_Process", "Linear");
                AddProcessDefinition(tree, "Glue", "GlueT", "MoveL_Process");

                // The three renames cover the description, the definition and the template, each
                // through the rename dialog: Fill types the new name and clicks buttonRename.
                Menu(tree, Node<RsMoveInstructionDescription>(tree, "MoveL_Process"), S.MENU_RENAME, Fill("textBoxNewName", "MoveL_Glue", "buttonRename"));
                Menu(tree, Node<RsProcessDefinition>(tree, "Glue"), S.MENU_RENAME, Fill("textBoxNewName", "Glue2", "buttonRename"));
                Menu(tree, Node<RsProcessTemplate>(tree, "GlueT"), S.MENU_RENAME, Fill("textBoxNewName", "GlueT2", "buttonRename"));

                // Single asserts there is still exactly one definition, so the renames changed
                // names in place instead of adding objects.
                RsProcessDefinition definition = task.ProcessDefinitions.Single();
                Assert.Equal("MoveL_Glue", task.InstructionDescriptions.Single().Name);
                // The process template's linear move template carries the description's name, so
                // renaming the description also renamed the reference held inside the template.
                Assert.Equal(new[] { "Glue2", "GlueT2", "MoveL_Glue" }, new[] { definition.Name, definition.ProcessTemplates[0].Name, definition.ProcessTemplates[0].GetTemplate(MotionType.Linear).Name });
                TreeNode definitionNode = Node<RsProcessDefinition>(tree, "Glue2");
                // Nodes are found by their key, so this lookup under the definition succeeds only
                // if the node keys were renamed along with their text.
                Assert.Equal("MoveL_Glue", definitionNode.Nodes["GlueT2"].Nodes["MoveL_Glue"].Text);
                Assert.Equal("MoveL_Glue", Node<RsMoveInstructionDescription>(tree, "MoveL_Glue").Text);

                // A path instruction of the description's name: renaming is refused.
                RsPathProcedure path = new RsPathProcedure("Path_10");
                // An instruction with the description's name in a path procedure makes the
                // description count as used.
                path.Instructions.Add(new RsInstruction("MoveL_Glue"));
                task.PathProcedures.Add(path);
                List<string> messages = Menu(tree, Node<RsMoveInstructionDescription>(tree, "MoveL_Glue"), S.MENU_RENAME, Fill("textBoxNewName", "MoveL_Other", "buttonRename"));
                // Exactly one message box is expected; Dialogs closes it and records its text, and
                // the description keeps its name.
                Assert.Equal(new[] { S.MESSAGE_NOT_ALLOWED_TO_RENAME_DESCRIPTION }, messages);
                Assert.Equal("MoveL_Glue", task.InstructionDescriptions.Single().Name);
            }
        }

        [Fact]
        public void Job12_DeleteRemovesObjectAndNodeRefusesUsedDescriptionAndValidates()
        {
            RsTask task = Host.CreateStation();
            // A path instruction calling SetGun, so the action description created below counts as
            // used.
            RsPathProcedure path = new RsPathProcedure("Path_10");
            path.Instructions.Add(new RsInstruction("SetGun"));
            task.PathProcedures.Add(path);
            // A process definition with no process templates, as an export writes and an import reads it.
            task.ProcessDefinitions.Add(new RsProcessDefinition("", "", "") { Name = "Empty" });
            // In the host's window, shown, so that the tree can have the focus.
            InstructionTemplatesWindow window = new InstructionTemplatesWindow((Station)Project.ActiveProject);
            // The window is added to the host's list and the main window is shown; the finally
            // block closes the window and hides the main window whatever the asserts do.
            UIEnvironment.Windows.Add(window);
            UIEnvironment.MainWindow.Show();
            try
            {
                TreeView tree = Tree(window.Control);
                // The action description is created from the routine SetGun, which the dialog's
                // routine combo must list.
                Menu(tree, Group(tree, S.NODE_ACTION_INSTRUCTIONS), S.MENU_CREATE_ACTION_INSTRUCTION_DESCRIPTION, Fill("comboBoxRoutine", "SetGun", "buttonCreate"));
                AddMoveDescription(tree, "MoveL_Process", "Linear");
                AddProcessDefinition(tree, "Glue", "GlueT", "MoveL_Process");
                AddProcessDefinition(tree, "Seal", "SealT", "MoveL_Process");
                Button export = Find<Button>(window.Control, "buttonExportTemplates");

                // SetGun is used by a path instruction: refused with a message, nothing goes.
                List<string> messages = Menu(tree, Node<RsActionInstructionDescription>(tree, "SetGun"), S.MENU_DELETE);
                Assert.Equal(new[] { S.MESSAGE_NOT_ALLOWED_TO_DELETE_INSTRUCTION_USED_DESCRIPTION }, messages);
                // The refused delete leaves the one SetGun node in its group.
                Assert.Single(Group(tree, S.NODE_ACTION_INSTRUCTIONS).Nodes);

                // Issue 17: a right click on empty space below the last node leaves no menu and no
                // Export. Issue 11: with no node selected in the focused tree, EditDelete is off.
                Assert.True(tree.Focus());
                // A selection is set first so that the click below has something to clear.
                tree.SelectedNode = Node<RsProcessDefinition>(tree, "Seal");
                // OnMouseDown is protected, so reflection calls it with a right click two pixels
                // above the bottom of the client area, below the last node.
                typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Right, 1, 5, tree.ClientSize.Height - 2, 0) });
                // With the selection cleared, the context menu, the Export button and the host's
                // EditDelete command all have nothing to act on.
                Assert.Null(tree.SelectedNode);
                Assert.Empty(tree.ContextMenu.MenuItems);
                Assert.False(export.Enabled);
                Assert.False(CommandBarButton.FromID("EditDelete").UpdateUI());

                // The definition's last process template: the definition goes with it, and so does
                // Empty, the definition before it (issue 21).
                Menu(tree, Node<RsProcessTemplate>(tree, "GlueT"), S.MENU_DELETE);
                // Deleting GlueT, Glue's only template, removed Glue and the template-less Empty
                // as well, leaving only Seal.
                Assert.Equal(new[] { "Seal" }, task.ProcessDefinitions.Select(d => d.Name));
                Assert.Single(Group(tree, S.NODE_PROCESS_DEFINITIONS).Nodes);

                // Issue 17: deleting the tree's last node leaves a node selected, and Export works.
                // Issue 21: each of its two process templates is removed from it.
                Menu(tree, Node<RsProcessDefinition>(tree, "Seal"), S.MENU_CREATE_PROCESS_TEMPLATE, Fill("textBoxProcessTemplateName", "SealT2", "buttonCreate"));
                RsProcessDefinition seal = task.ProcessDefinitions.Single();
                Assert.Equal(2, seal.ProcessTemplates.Count);
                Menu(tree, Node<RsProcessDefinition>(tree, "Seal"), S.MENU_DELETE);
                // The definition object itself is emptied, not only taken out of the task.
                Assert.Empty(seal.ProcessTemplates);
                Assert.Empty(task.ProcessDefinitions);
                Assert.Empty(Group(tree, S.NODE_PROCESS_DEFINITIONS).Nodes);
                // A node is still selected after the last definition node goes, which keeps Export
                // usable.
                Assert.NotNull(tree.SelectedNode);
                // With no steps queued, Dialogs closes any modal form the export opens, so the
                // click returns without user input.
                using (new Dialogs())
                {
                    export.PerformClick();
                }

                // Issue 21: with a second window's tree focused on SetGun, EditDelete acts in that
                // window alone: SetGun is refused there, and MoveL_Process, selected here, stays.
                InstructionTemplatesWindow window2 = new InstructionTemplatesWindow((Station)Project.ActiveProject);
                // A second window on the same station; its tree holds its own nodes for the same
                // task objects.
                UIEnvironment.Windows.Add(window2);
                // MoveL_Process is selected in the first tree while the focus is in the second, so
                // EditDelete has to act on the focused tree's selection.
                tree.SelectedNode = Node<RsMoveInstructionDescription>(tree, "MoveL_Process");
                TreeView tree2 = Tree(window2.Control);
                tree2.SelectedNode = Node<RsActionInstructionDescription>(tree2, "SetGun");
                Assert.True(tree2.Focus());
                // EditDelete runs outside Menu, so it needs its own Dialogs to record the refusal
                // message.
                using (Dialogs dialogs = new Dialogs())
                {
                    CommandBarButton.FromID("EditDelete").Execute();
                    Assert.Equal(new[] { S.MESSAGE_NOT_ALLOWED_TO_DELETE_INSTRUCTION_USED_DESCRIPTION }, dialogs.Messages);
                }
                window2.Close();
                // Both descriptions remain: the refusal deleted nothing, and MoveL_Process,
                // selected in the unfocused window, was left alone.
                Assert.Equal(new[] { "MoveL_Process", "SetGun" }, task.InstructionDescriptions.Select(d => d.Name).OrderBy(n => n));

                // Issue 7: the node leaves the tree, not only the object the task.
                int seen = Output().Count;
                Menu(tree, Node<RsMoveInstructionDescription>(tree, "MoveL_Process"), S.MENU_DELETE);
                Assert.Equal(new[] { "SetGun" }, task.InstructionDescriptions.Select(d => d.Name));
                Assert.Empty(Group(tree, S.NODE_MOVE_INSTRUCTION_DESCRIPTIONS).Nodes);
                // The delete also revalidates the templates and logs exactly one line, the valid
                // result.
                Assert.Equal(new[] { S.TEMPLATES_VALID }, Output().Skip(seen));
            }
            finally
            {
                window.Close();
                UIEnvironment.MainWindow.Hide();
            }
        }

        [Fact]
        public void Job13_PropertiesSavesNameTextBrushAndProcessTemplatesFollow()
        {
            RsTask task = Host.CreateStation();
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                AddMoveDescription(tree, "MoveL_Process", "Linear");
                AddProcessDefinition(tree, "Glue", "GlueT", "MoveL_Process");

                // Fill sets the name, the information text and the brush check box, which gets
                // bool.Parse("True"), before clicking buttonOK.
                Menu(tree, Node<RsMoveInstructionDescription>(tree, "MoveL_Process"), S.MENU_PROPERTIES,
                    Fill("textBoxName", "MoveL_Glue", "textBoxInformationText", "Glue bead", "checkBoxBrush", "True", "buttonOK"));

                RsMoveInstructionDescription description = (RsMoveInstructionDescription)task.InstructionDescriptions.Single();
                Assert.Equal(new object[] { "MoveL_Glue", "Glue bead", true }, new object[] { description.Name, description.InformationText, description.UseBrush });
                // The process template's linear template follows the new name, and so do both tree
                // nodes below.
                Assert.Equal("MoveL_Glue", task.ProcessDefinitions[0].ProcessTemplates[0].GetTemplate(MotionType.Linear).Name);
                Assert.Equal("MoveL_Glue", Node<RsMoveInstructionDescription>(tree, "MoveL_Glue").Text);
                Assert.Equal("MoveL_Glue", Node<RsInstructionTemplate>(tree, "MoveL_Glue").Text);

                // Issue 13: with the name kept, the information text and brush are saved.
                Menu(tree, Node<RsMoveInstructionDescription>(tree, "MoveL_Glue"), S.MENU_PROPERTIES,
                    Fill("textBoxInformationText", "Wide bead", "checkBoxBrush", "False", "buttonOK"));
                Assert.Equal(new object[] { "MoveL_Glue", "Wide bead", false }, new object[] { description.Name, description.InformationText, description.UseBrush });
            }
        }

        [Fact]
        public void Job14_ExportWritesTaskAndDefinitionFilesAndLogsSuccess()
        {
            RsTask task = Host.CreateStation();
            // TempFolder also points the file dialogs' start directory at the new folder;
            // RemoveTempFolder resets it.
            string folder = TempFolder();
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                AddMoveDescription(tree, "MoveL_Process", "Linear");
                AddProcessDefinition(tree, "Glue", "GlueT", "MoveL_Process");
                int seen = Output().Count;

                // The task through the Export button.
                Button export = Find<Button>(control, "buttonExportTemplates");
                // Export is enabled only with a node selected, so the root node is selected first.
                tree.SelectedNode = tree.Nodes[0];
                Assert.True(export.Enabled);
                // ChooseFile types the target path into the save dialog and clicks Save.
                using (new Dialogs(ChooseFile(Path.Combine(folder, "Task.xml"))))
                {
                    export.PerformClick();
                }
                // A process definition through its context menu.
                Menu(tree, Node<RsProcessDefinition>(tree, "Glue"), S.EXPORT, ChooseFile(Path.Combine(folder, "Glue.xml")));

                // Names lists description and definition elements in document order: the task
                // export holds both kinds, the definition export only Glue.
                Assert.Equal(new[] { "MoveL_Process", "Glue" }, Names(Path.Combine(folder, "Task.xml")));
                Assert.Equal(new[] { "Glue" }, Names(Path.Combine(folder, "Glue.xml")));
                // One success line is logged for each export.
                Assert.Equal(new[] { S.EXPORT_SUCCESS, S.EXPORT_SUCCESS }, Output().Skip(seen));
            }
            // RemoveTempFolder clears the start directory, then deletes the folder with the two
            // exported files.
            RemoveTempFolder(folder);
        }

        [Fact]
        public void Job15_ImportReadsFileRebuildsTreeAndLogsFailure()
        {
            RsTask task = Host.CreateStation();
            string folder = TempFolder();
            // One action description, WaitProcess, with a num parameter Time and a template Wait1
            // that sets Time to 0.5.
            File.WriteAllText(Path.Combine(folder, "Wait.xml"),
                "<ProcessDefinitionDocument><ActionInstructionDescriptions><ActionInstructionDescription name='WaitProcess' informationText=''>"
                + "<InstructionParameterGroups><InstructionParameterGroup><InstructionParameter name='Time' dataType='num' accessMode='Variable' optional='False'/>"
                + "</InstructionParameterGroup></InstructionParameterGroups><InstructionTemplates><InstructionTemplate name='Wait1'>"
                + "<InstructionArgument name='Time' enabled='True' value='0.5'/></InstructionTemplate></InstructionTemplates>"
                + "</ActionInstructionDescription></ActionInstructionDescriptions></ProcessDefinitionDocument>");
            // A lone opening tag, so this document is not well-formed XML.
            File.WriteAllText(Path.Combine(folder, "Broken.xml"), "<ProcessDefinitionDocument>");
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                Button import = Find<Button>(control, "buttonImportTemplates");
                int seen = Output().Count;
                using (new Dialogs(ChooseFile(Path.Combine(folder, "Wait.xml"))))
                {
                    import.PerformClick();
                }
                // The import added the description to the task together with its template.
                Assert.Equal("Wait1", ((RsActionInstructionDescription)task.InstructionDescriptions.Single()).InstructionTemplates.Single().Name);
                Assert.Equal("Wait1", Node<RsActionInstructionDescription>(tree, "WaitProcess").Nodes.Cast<TreeNode>().Single().Text);
                // A successful import logs its success line and then the validation result.
                Assert.Equal(new[] { S.IMPORT_SUCCESS, S.TEMPLATES_VALID }, Output().Skip(seen));
                // The grid offers the imported description's value lists.
                tree.SelectedNode = Node<RsInstructionTemplate>(tree, "Wait1");
                // The first grid row's Value cell has a value list, so the imported description's
                // parameters reached the grid.
                Assert.NotNull(Find<UltraGrid>(control, "ultraGridInstructionTemplates").Rows[0].Cells["Value"].ValueList);

                seen = Output().Count;
                // The failed import shows one message box, which Dialogs closes and records, and
                // it logs a line ending in the failure text.
                using (Dialogs dialogs = new Dialogs(ChooseFile(Path.Combine(folder, "Broken.xml"))))
                {
                    import.PerformClick();
                    Assert.Equal(new[] { S.IMPORT_INVALID_XML }, dialogs.Messages);
                }
                Assert.EndsWith(S.IMPORT_FAILURE, Output()[seen]);
                // The failure leaves the task with only WaitProcess.
                Assert.Single(task.InstructionDescriptions);
            }
            RemoveTempFolder(folder);
        }

        [Fact]
        public void Job16_ValidateMarksNodesAndLogsResult()
        {
            RsTask task = Host.CreateStation();
            // WaitProcess without its parameter differs from the controller's; Spray is not there and
            // its template has an argument it lacks; two definitions share a name; Seal's template
            // names a missing move description.
            task.InstructionDescriptions.Add(new RsActionInstructionDescription("WaitProcess"));
            RsActionInstructionDescription spray = new RsActionInstructionDescription("Spray");
            RsInstructionTemplate sprayTemplate = new RsInstructionTemplate { Name = "Spray1" };
            sprayTemplate.InstructionArguments.Add(new RsInstructionArgument("Flow", "1"));
            spray.InstructionTemplates.Add(sprayTemplate);
            task.InstructionDescriptions.Add(spray);
            task.ProcessDefinitions.Add(new RsProcessDefinition("", "", "") { Name = "Glue" });
            task.ProcessDefinitions.Add(new RsProcessDefinition("", "", "") { Name = "Glue" });
            RsProcessDefinition seal = new RsProcessDefinition("", "MoveL_Seal", "") { Name = "Seal" };
            seal.ProcessTemplates.Add(new RsProcessTemplate(null, new RsInstructionTemplate { Name = "MoveL_Seal" }, null) { Name = "SealT" });
            task.ProcessDefinitions.Add(seal);
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Tree(control);
                int seen = Output().Count;
                // One validation run marks each faulty node with an image key and a tooltip and
                // logs a single line.
                Find<Button>(control, "buttonValidateTemplates").PerformClick();

                Assert.EndsWith(S.TEMPLATES_NOT_VALID, Output().Skip(seen).Single());
                AssertMark(Node<RsActionInstructionDescription>(tree, "WaitProcess"), "ErrorSymbol", S.INSTRUCTION_DESC_NOT_SAME_AS_VC);
                AssertMark(Node<RsActionInstructionDescription>(tree, "Spray"), "WarningSymbol", S.INSTRUCTION_DESC_NOT_IN_VC);
                AssertMark(Node<RsInstructionTemplate>(tree, "Spray1"), "ErrorSymbol", S.INVALID_DATA);
                // Find returns both Glue nodes by their shared key, and each carries the duplicate
                // mark.
                TreeNode[] glues = tree.Nodes.Find("Glue", true);
                Assert.Equal(2, glues.Length);
                foreach (TreeNode glue in glues)
                {
                    AssertMark(glue, "ErrorSymbol", S.TOOLTIP_DUPLICATE_ITEM);
                }
                TreeNode sealNode = Node<RsProcessDefinition>(tree, "Seal");
                AssertMark(sealNode, "ErrorSymbol", S.TOOLTIP_PROCESS_DEFINITION);
                // The template node MoveL_Seal under SealT is marked because no move description
                // of that name exists in the task.
                AssertMark(sealNode.Nodes["SealT"].Nodes["MoveL_Seal"], "ErrorSymbol", S.TOOLTIP_MOVE_INSTRUCTION_TEMPLATE);
            }
        }

        [Fact]
        public void Job17_WindowFollowsToolsUndoActiveTaskAndClose()
        {
            RsTask task = Host.CreateStation();
            Station station = (Station)Project.ActiveProject;
            InstructionTemplatesWindow window = new InstructionTemplatesWindow(station);
            UIEnvironment.Windows.Add(window);
            Control control = window.Control;
            TreeView tree = Tree(control);
            // The window's tab is not shown: the tree gets its handle (and AfterSelect) when asked.
            Assert.NotEqual(IntPtr.Zero, tree.Handle);
            AddMoveDescription(tree, "MoveL_Process", "Linear");

            // A new tool: the grid's tool value list offers it.
            task.DataDeclarations.Add(new RsToolData("tGlue"));
            UltraGrid grid = Find<UltraGrid>(control, "ultraGridInstructionTemplates");
            Assert.Contains("tGlue", grid.DisplayLayout.ValueLists["tooldataFalse"].ValueListItems.Select(item => item.DataValue));

            // Undo: the tree is rebuilt from the task.
            task.ProcessDefinitions.Add(new RsProcessDefinition("", "MoveL_Process", "") { Name = "Glue" });
            // The tree does not follow a direct change to the task; after Undo it is rebuilt and
            // shows Glue.
            Assert.Empty(tree.Nodes.Find("Glue", true));
            Project.UndoContext.Undo();
            Assert.Single(tree.Nodes.Find("Glue", true));

            // Another active task: a new control on that task.
            RsTask task2 = new RsTask("T_ROB2");
            ((RsIrc5Controller)task.Parent).Tasks.Add(task2);
            // Changing the active task replaces the window's control: the old one is disposed, and
            // both the caption and the root node name the new task.
            station.ActiveTask = task2;
            Assert.NotSame(control, window.Control);
            Assert.True(control.IsDisposed);
            Assert.Equal("Task: T_ROB2", window.Caption);
            Assert.Equal("Task: IRC5_1:T_ROB2", Tree(window.Control).Nodes[0].Text);

            // Closing the station closes the window, also while its tree has the focus (issue 12).
            UIEnvironment.MainWindow.Show();
            tree = Tree(window.Control);
            tree.SelectedNode = tree.Nodes[0];
            Assert.True(tree.Focus());
            station.Close();
            UIEnvironment.MainWindow.Hide();
            // Closing the station removed the window from the host's list.
            Assert.DoesNotContain(window, UIEnvironment.Windows);
        }

        private static TreeNode Group(TreeView tree, string text)
        {
            // Looks up a group node by its key anywhere in the tree; Single throws if no node or
            // several nodes have that key.
            return tree.Nodes.Find(text, true).Single();
        }

        private static TreeNode Node<T>(TreeView tree, string name)
        {
            // Among all nodes with this key, picks the one whose Tag is a T, so a description and
            // a template with the same name are told apart; it throws unless exactly one matches.
            return tree.Nodes.Find(name, true).Single(node => node.Tag is T);
        }

        private static void AssertMark(TreeNode node, string imageKey, string toolTipText)
        {
            // Image key and tooltip are compared together, so a failure shows both values.
            Assert.Equal(new[] { imageKey, toolTipText }, new[] { node.ImageKey, node.ToolTipText });
        }

        /// <summary>
        /// Selects the node, clicks its context menu command and drives the dialog it opens with
        /// the steps; returns the texts of the message boxes shown.
        /// </summary>
        private static List<string> Menu(TreeView tree, TreeNode node, string command, params Action<Form>[] steps)
        {
            // The node is selected first so that the context menu holds that node's commands.
            tree.SelectedNode = node;
            // Dialogs is subscribed before the click because the command opens its modal dialog
            // and returns only after it closes; disposing unsubscribes.
            using (Dialogs dialogs = new Dialogs(steps))
            {
                // Single throws if the menu lacks the command or lists it twice.
                tree.ContextMenu.MenuItems.Cast<MenuItem>().Single(item => item.Text == command).PerformClick();
                // The list is returned from inside the using and still holds the texts after
                // Dispose.
                return dialogs.Messages;
            }
        }

        private static void AddMoveDescription(TreeView tree, string routine, string motionType)
        {
            // The routine and the motion type are both combo selections in the create dialog.
            Menu(tree, Group(tree, S.NODE_MOVE_INSTRUCTION_DESCRIPTIONS), S.MENU_CREATE_MOVE_INSTRUCTION_DESCRIPTION,
                Fill("comboBoxRoutine", routine, "comboBoxMotionType", motionType, "buttonCreate"));
        }

        private static void AddProcessDefinition(TreeView tree, string name, string templateName, string moveDescriptions)
        {
            // moveDescriptions can name several descriptions separated by commas; Fill checks
            // exactly those items in the list.
            Menu(tree, Group(tree, S.NODE_PROCESS_DEFINITIONS), S.MENU_CREATE_PROCESS_DEFINITION,
                Fill("checkedListBoxInstructionDescriptions", moveDescriptions, "textBoxProcessDefinitionName", name, "textBoxProcessTemplateName", templateName, "buttonCreate"));
        }

        /// <summary>
        /// A dialog step: sets the named controls in turn (text, combo item, checked list items
        /// separated by commas, check box) and clicks the button named last.
        /// </summary>
        private static Action<Form> Fill(params string[] namesAndValues)
        {
            return form =>
            {
                // Pairs are read while a value follows the name, so with an odd count the last
                // entry is the button: for ("textBoxNewName", "X", "buttonRename"), i=0 runs, and
                // i=2 stops because 3 < 3 fails.
                for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
                {
                    Control control = Find<Control>(form, namesAndValues[i]);
                    string value = namesAndValues[i + 1];
                    if (control is CheckedListBox list)
                    {
                        for (int item = 0; item < list.Items.Count; item++)
                        {
                            // Every item is set, so items that are not named are unchecked: "A,B"
                            // checks A and B and clears the rest.
                            list.SetItemChecked(item, value.Split(',').Contains(list.Items[item].ToString()));
                        }
                    }
                    else if (control is ComboBox combo)
                    {
                        // Items are matched by their ToString text; a value that is absent gives
                        // IndexOf -1, which clears the selection.
                        combo.SelectedIndex = combo.Items.Cast<object>().Select(item => item.ToString()).ToList().IndexOf(value);
                    }
                    else if (control is CheckBox check)
                    {
                        // bool.Parse accepts True or False in any case and throws on anything
                        // else.
                        check.Checked = bool.Parse(value);
                    }
                    else
                    {
                        // Any other control, such as a text box, gets the value as its text.
                        control.Text = value;
                    }
                }
                // The button named last is clicked only after every field is set.
                Find<Button>(form, namesAndValues.Last()).PerformClick();
            };
        }

        /// <summary>
        /// A step for Mono's own open or save dialog: types the path into its file name box and
        /// clicks Open or Save.
        /// </summary>
        private static Action<Form> ChooseFile(string path)
        {
            return form =>
            {
                // The editable combo is the file-name box, while the form's other combos are
                // drop-down lists; Single throws if there is none or more than one.
                form.Controls.OfType<ComboBox>().Single(box => box.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
                // The dialog shows Save or Open depending on its kind, and Single expects exactly
                // one of them.
                form.Controls.OfType<Button>().Single(button => button.Text == "Save" || button.Text == "Open").PerformClick();
            };
        }

        /// <summary>
        /// An empty folder where the file dialogs start: in a folder with images Mono's dialog
        /// makes thumbnails on a thread that can deadlock with closing the dialog.
        /// </summary>
        private static string TempFolder()
        {
            // A random name under the temp path gives each call its own folder.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // The file dialogs start in this empty folder.
            ImportExportHelper.LastUserTemplateDirectory = folder;
            return folder;
        }

        private static void RemoveTempFolder(string folder)
        {
            // The start directory is reset before the folder goes, so later dialogs do not start
            // in a deleted folder.
            ImportExportHelper.LastUserTemplateDirectory = null;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The names of the descriptions and process definitions in an exported document.
        /// </summary>
        private static string[] Names(string file)
        {
            XElement root = XDocument.Load(file).Root;
            Assert.Equal("ProcessDefinitionDocument", root.Name.LocalName);
            // Element names ending in Description cover both action and move descriptions; names
            // come in document order, and an element with no name attribute gives null through the
            // string cast.
            return root.Descendants().Where(e => e.Name.LocalName.EndsWith("Description") || e.Name.LocalName == "ProcessDefinition")
                .Select(e => (string)e.Attribute("name")).ToArray();
        }
    }
}
