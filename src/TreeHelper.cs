/*
 * Builds and edits a Windows Forms tree that mirrors one RobotStudio task's action and move
 * instruction descriptions, their instruction templates, and the task's process definitions and
 * process templates. Each node's Tag holds the model object it shows, while group nodes have no
 * Tag and are told apart by their text. SetStartDataToTree must run first, because it creates the
 * root and the group nodes that the delete, menu and dialog code later walks or hands to dialogs.
 * Context menu items open creation, rename and property dialogs or delete objects, and each change
 * runs inside an UndoContext step. Export and post-edit validation are handed to the owner through
 * two events, which the owner must subscribe to before the menu is used, since they are raised
 * without a null check.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.GUISupport;

namespace ValleTia.InstructionTemplates
{
    /// <summary>
    /// One instance serves one task and one tree view, and keeps references to the group nodes it
    /// created so later calls can find them without searching the tree.
    /// </summary>
    public class TreeHelper
    {
        /// <summary>
        /// Tells the shared description dialog which kind of description to create;
        /// CreateInstructionDescriptionObject passes it through unchanged.
        /// </summary>
        public enum DescriptionType
        {
            ActionInstructionDescription,
            MoveInstructionDescription
        }

        /// <summary>
        /// The tree this helper fills, reads the selection from, and whose ContextMenu it rebuilds.
        /// </summary>
        private TreeView  m_TreeViewInstructionTemplate;
        /// <summary>
        /// Group node for action descriptions; each child is tagged with an
        /// RsActionInstructionDescription, and its children are tagged with that description's
        /// instruction templates.
        /// </summary>
        private TreeNode  m_NodeActionInstructions;
        /// <summary>
        /// Group node for move descriptions; ConfirmPointTypesInDescriptions checks only the
        /// descriptions found under this node, not the task's collection directly.
        /// </summary>
        private TreeNode  m_NodeMoveInstructionsDescriptions;
        /// <summary>
        /// Group node whose children are process definitions, grandchildren process templates, and
        /// great-grandchildren the per-motion instruction templates that the move description
        /// delete check looks up by key.
        /// </summary>
        private TreeNode  m_NodeProcessDefinitions;
        /// <summary>
        /// The task whose descriptions, process definitions and path procedures are shown and
        /// edited.
        /// </summary>
        private RsTask    m_task;
        /// <summary>
        /// Set to true after the description dialog closes; nothing in this class clears it apart
        /// from the constructor.
        /// </summary>
        private bool      m_ValueListDirty;

        #region Events

        /// <summary>
        /// Raised with a null sender by every Export menu item; the owner does the export.
        /// </summary>
        internal event EventHandler ExportMenuItemClicked;
        /// <summary>
        /// Raised with a null sender after a rename dialog closes and after every delete attempt.
        /// </summary>
        internal event EventHandler CauseValidation;

        #endregion

        /// <summary>
        /// TreeHelper for InstructionTemplates, handles the treeview <see cref="TreeHelper"/> class.
        /// </summary>
        /// <param name="task">The task where the instruction templates will be inserted.</param>
        /// <param name="treeViewInstructionTemplate">The initialized TreeView.</param>
        public TreeHelper(RsTask task, TreeView treeViewInstructionTemplate)
        {
            // The constructor only stores references; the tree stays empty and the group node
            // fields stay null until SetStartDataToTree runs.
            m_task = task;
            this.ValueListDirty = false;
            m_TreeViewInstructionTemplate = treeViewInstructionTemplate;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the ValueList is dirty.
        /// </summary>
        /// <value>true if dirty; otherwise, false.</value>
        public bool ValueListDirty
        {
            get
            {
                return m_ValueListDirty;
            }
            set
            {
                m_ValueListDirty = value;
            }
        }

        /// <summary>
        /// Gets the currently selected node in the treeview.
        /// </summary>
        /// <value>The selected node.</value>
        public TreeNode SelectedNode
        {
            get
            {
                // Passes the tree's own selection straight through, so it is null whenever nothing
                // is selected.
                return m_TreeViewInstructionTemplate.SelectedNode;
            }
        }

        /// <summary>
        /// Instructions. <see cref="TreeNode"/> Gets the node for storing move instruction description objects.
        /// </summary>
        /// <value>The move instruction descriptions node.</value>
        public TreeNode MoveInstructionDescriptionsNode
        {
            get
            {
                // Null until SetStartDataToTree has built the group nodes.
                return m_NodeMoveInstructionsDescriptions;
            }
        }

        /// <summary>
        /// Deletes the object, which depends on the current selected node in the TreeView.
        /// </summary>
        public void DeleteObject()
        {
            // The step opens before the try, and the finally always ends it; both catch blocks
            // cancel its inner steps first, so a refused or failed delete leaves no partial
            // removal behind.
            UndoContext.BeginUndoStep(InstructionTemplateStrings.UNDO_DELETE_NODE);

            // Every node this class creates is a TreeNodeEx, which is what makes this cast hold
            // for them.
            TreeNodeEx selectedNode = (TreeNodeEx)m_TreeViewInstructionTemplate.SelectedNode;

            try
            {
                #region Delete RsActionInstructionDescription
                // The Tag is tested against each model type in turn, and each branch returns after
                // its own work, so at most one branch acts for a node.
                RsActionInstructionDescription actionInstructionDescription = selectedNode.Tag as RsActionInstructionDescription;
                if (actionInstructionDescription != null)
                {
                    // A node flagged Duplicate skips the usage check; otherwise a description
                    // whose name matches any instruction in the task's path procedures is refused
                    // with a CommonException, which the catch turns into an info message.
                    if (selectedNode.Duplicate == false)
                    {
                        if (IsDescriptionNodeInUse(selectedNode))
                            throw new CommonException(InstructionTemplateStrings.MESSAGE_NOT_ALLOWED_TO_DELETE_INSTRUCTION_USED_DESCRIPTION);
                    }

                    RsInstructionTemplate instructionTemplateToRemove = null;
                    // Templates are taken from index 0 until the collection is empty, so the loop
                    // never enumerates a collection that it is changing at the same time.
                    while (actionInstructionDescription.InstructionTemplates.Count > 0)
                    {
                        instructionTemplateToRemove = actionInstructionDescription.InstructionTemplates[0];
                        actionInstructionDescription.InstructionTemplates.Remove(instructionTemplateToRemove);
                    }
                    // The template nodes are cleared to match the now empty template collection
                    // before the description node itself goes.
                    m_TreeViewInstructionTemplate.SelectedNode.Nodes.Clear();

                    // The description and its node are removed only when the parent is a task;
                    // with any other parent the description keeps its node, even though its
                    // templates are already gone.
                    RsTask parentTask = actionInstructionDescription.Parent as RsTask;
                    if (parentTask != null)
                    {
                        parentTask.InstructionDescriptions.Remove(actionInstructionDescription);
                        m_TreeViewInstructionTemplate.SelectedNode.Remove();
                    }

                    return;
                }
                #endregion

                #region Delete RsInstructionTemplate
                // A template is removed only when its parent is an action description; any other
                // template is left in place, matching the false that CanDeleteSelection returns
                // for it.
                RsInstructionTemplate instructionTemplate = selectedNode.Tag as RsInstructionTemplate;
                if (instructionTemplate != null)
                {
                    RsActionInstructionDescription parent = instructionTemplate.Parent as RsActionInstructionDescription;
                    if (parent != null)
                    {
                        parent.InstructionTemplates.Remove(instructionTemplate);
                        m_TreeViewInstructionTemplate.SelectedNode.Remove();
                    }

                    return;
                }
                #endregion

                #region Delete RsMoveInstructionDescription
                RsMoveInstructionDescription moveInstructionDescription = selectedNode.Tag as RsMoveInstructionDescription;
                if (moveInstructionDescription != null)
                {
                    // Non-duplicate move descriptions face two checks: the same path procedure
                    // check as action descriptions, and a check that no process template has a
                    // child node keyed by this description's name.
                    if (selectedNode.Duplicate == false)
                    {
                        if (IsDescriptionNodeInUse(selectedNode))
                            throw new CommonException(InstructionTemplateStrings.MESSAGE_NOT_ALLOWED_TO_DELETE_INSTRUCTION_USED_DESCRIPTION);

                        // The walk goes definitions, then their process templates, then
                        // ContainsKey on each template's children, so a single reference anywhere
                        // under the process definitions group blocks the delete.
                        foreach (TreeNode processDefinitionTreeNode in m_NodeProcessDefinitions.Nodes)
                        {
                            foreach (TreeNode processTemplateTreeNode in processDefinitionTreeNode.Nodes)
                            {
                                if (processTemplateTreeNode.Nodes.ContainsKey(moveInstructionDescription.Name))
                                    throw new CommonException(InstructionTemplateStrings.MESSAGE_NOT_ALLOWED_TO_DELETE_DESCRIPTION);
                            }
                        }
                    }
                    // With both checks passed, the description leaves the task's collection first
                    // and the tree node second.
                    RsTask parent = moveInstructionDescription.Parent as RsTask;
                    parent.InstructionDescriptions.Remove(moveInstructionDescription);
                    m_TreeViewInstructionTemplate.SelectedNode.Remove();
                    return;
                }
                #endregion

                #region Delete RsProcessDefinition
                RsProcessDefinition processDefinition = selectedNode.Tag as RsProcessDefinition;
                if (processDefinition != null)
                {
                    // Each child process template is cleared and removed before the definition is
                    // taken out of the task.
                    // A copy of the nodes is walked, as each one leaves them.
                    foreach (TreeNode treeNode in new System.Collections.ArrayList(selectedNode.Nodes))
                        DeleteProcessTemplate(treeNode);

                    // The definition is taken out of the task only after every child template has
                    // been removed by the loop above.
                    RsTask parent = processDefinition.Parent as RsTask;
                    parent.ProcessDefinitions.Remove(processDefinition);
                    selectedNode.Remove();
                    return;
                }
                #endregion

                #region Delete RsProcessTemplate
                RsProcessTemplate processTemplate = selectedNode.Tag as RsProcessTemplate;
                if (processTemplate != null)
                {
                    // DeleteProcessTemplate clears the template's three motion slots and removes
                    // it from its definition and from the tree.
                    DeleteProcessTemplate(selectedNode);

                    // After the template is removed, every process definition left with no child
                    // nodes is removed as well, so no definition stays empty.
                    // A copy of the nodes is walked, as each removed one leaves them.
                    foreach (TreeNode treeNode in new System.Collections.ArrayList(m_NodeProcessDefinitions.Nodes))
                    {
                        // For example, a definition with two templates keeps one child node after
                        // a delete and stays, while a definition with one template has zero child
                        // nodes and is removed from its task and from the tree.
                        if (treeNode.Nodes.Count == 0)
                        {
                            RsProcessDefinition parentProcessNode = treeNode.Tag as RsProcessDefinition;
                            RsTask parent = parentProcessNode.Parent as RsTask;
                            parent.ProcessDefinitions.Remove(parentProcessNode);
                            treeNode.Remove();
                        }
                    }
                }
                #endregion
            }
            catch (CommonException ex)
            {
                // CommonException carries the rule violations raised above; cancelling the inner
                // steps undoes whatever was already removed before the user sees the message.
                UndoContext.CancelUndoStep(CancelUndoStepType.CancelInternativeSteps);
                ShellTaskDialog.ShowInfoMessage(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception is also rolled back, but it is only logged and no message is
                // shown.
                UndoContext.CancelUndoStep(CancelUndoStepType.CancelInternativeSteps);
                ApplicationLogger.LogException(ex);
            }
            finally
            {
                // Runs after a cancel as well, so every BeginUndoStep in this method has a
                // matching end.
                UndoContext.EndUndoStep();
                // Removing the tree's last node leaves no node selected on Mono, and no AfterSelect
                // follows; selecting the root refreshes the grid, the menu and Export.
                if (m_TreeViewInstructionTemplate.SelectedNode == null)
                    m_TreeViewInstructionTemplate.SelectedNode = m_TreeViewInstructionTemplate.Nodes[0];
            }
        }

        /// <summary>
        /// Determines whether a node can be deleted.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if the node holds a deletable description, template or process object;
        /// 	<c>false</c> otherwise.
        /// </returns>
        public bool CanDeleteSelection()
        {
            // Accepts the same five Tag cases that DeleteObject acts on; group nodes with no Tag
            // and the root tagged with the task give false.
            bool canDeletion = false;

            // With no selected node there is nothing to delete.
            if (m_TreeViewInstructionTemplate.Focused == true && m_TreeViewInstructionTemplate.SelectedNode != null)
            {
                RsActionInstructionDescription actionInstructionDescription = m_TreeViewInstructionTemplate.SelectedNode.Tag as RsActionInstructionDescription;
                if (actionInstructionDescription != null)
                    canDeletion = true;
                else
                {
                    RsInstructionTemplate instructionTemplate = m_TreeViewInstructionTemplate.SelectedNode.Tag as RsInstructionTemplate;
                    if (instructionTemplate != null)
                    {
                        // Mirrors DeleteObject, which removes a template only from an action
                        // description parent.
                        RsActionInstructionDescription parent = instructionTemplate.Parent as RsActionInstructionDescription;
                        if (parent != null)
                            canDeletion = true;
                    }
                    else
                    {
                        RsMoveInstructionDescription moveInstructionDescription = m_TreeViewInstructionTemplate.SelectedNode.Tag as RsMoveInstructionDescription;
                        if (moveInstructionDescription != null)
                            canDeletion = true;
                        else
                        {
                            RsProcessDefinition processDefinition = m_TreeViewInstructionTemplate.SelectedNode.Tag as RsProcessDefinition;
                            if (processDefinition != null)
                                canDeletion = true;
                            else
                            {
                                RsProcessTemplate processTemplate = m_TreeViewInstructionTemplate.SelectedNode.Tag as RsProcessTemplate;
                                if (processTemplate != null)
                                    canDeletion = true;
                            }
                        }
                    }
                }
            }

            return canDeletion;
        }

        /// <summary>
        /// Sets the start data to tree.
        /// </summary>
        public void SetStartDataToTree()
        {
            // When the active project is not a Station, nothing is added and the group node fields
            // stay null.
            Station station = Project.ActiveProject as Station;
            if (station != null)
            {
                // Left empty when no controller in the station owns the task; when several do, the
                // last match in the loop wins.
                string controllerName = "";

                foreach (RsIrc5Controller robotCotroller in station.Irc5Controllers)
                {
                    if (robotCotroller.Tasks.Contains(m_task))
                        controllerName = robotCotroller.ToString();
                }

                // The root label is the base label, the controller text and then either the
                // default task label or the task's name; for a non-default task named T1 on a
                // controller shown as C1 it reads as the base label followed by ": C1:T1".
                string rootNodeName = string.Format("{0}: {1}:{2}"
                    , InstructionTemplateStrings.NODE_BASE_NODE
                    , controllerName
                    , (station.DefaultTask == m_task ? InstructionTemplateStrings.DEFAULT_TASK_NAME : m_task.Name));
                // Tagging the root with the task makes the menu offer only Export for it and keeps
                // CanDeleteSelection false for it.
                TreeNode nodeRoot = new TreeNodeEx(rootNodeName, "InstructionTemplates");
                nodeRoot.Tag = m_task;
                m_TreeViewInstructionTemplate.Nodes.Add(nodeRoot);

                // The group nodes get no Tag, so LoadContextMenu recognises them by their text;
                // action instructions sit under the root, while move descriptions and process
                // definitions sit under the move instructions node.
                m_NodeActionInstructions = new TreeNodeEx(InstructionTemplateStrings.NODE_ACTION_INSTRUCTIONS, "ActionInstructions");
                nodeRoot.Nodes.Add(m_NodeActionInstructions);
                TreeNode nodeMoveInstructions = new TreeNodeEx(InstructionTemplateStrings.NODE_MOVE_INSTRUCTIONS, "MoveInstructions");
                nodeRoot.Nodes.Add(nodeMoveInstructions);
                m_NodeMoveInstructionsDescriptions = new TreeNodeEx(InstructionTemplateStrings.NODE_MOVE_INSTRUCTION_DESCRIPTIONS, "MoveInstructionDescriptions");
                nodeMoveInstructions.Nodes.Add(m_NodeMoveInstructionsDescriptions);
                m_NodeProcessDefinitions = new TreeNodeEx(InstructionTemplateStrings.NODE_PROCESS_DEFINITIONS, "ProcessDefinitions");
                nodeMoveInstructions.Nodes.Add(m_NodeProcessDefinitions);

                // Descriptions are added before process definitions, and both fill nodes that were
                // already attached to the tree.
                AddInstructionDescriptionsAndActionInstructionTemplatesToTree(m_NodeActionInstructions, m_NodeMoveInstructionsDescriptions);
                AddMoveInstructionTemplatesToTree(m_NodeProcessDefinitions);

                // Selecting the root last gives the owner a defined selection once loading is
                // done.
                m_TreeViewInstructionTemplate.ExpandAll();
                m_TreeViewInstructionTemplate.SelectedNode = nodeRoot;
            }
        }

        /// <summary>
        /// Loads the context menu with a mouse click on a node.
        /// </summary>
        /// <param name="selectedNode">The selected node.</param>
        public void PopulateContextMenu(TreeNode selectedNode)
        {
            // Public entry point for a mouse click; it only delegates to the private builder.
            LoadContextMenu(selectedNode);
        }

        private void LoadContextMenu(TreeNode selectedNode)
        {
            // The menu is emptied on each call so it shows only the items for the node just
            // clicked; the tree must already have a ContextMenu assigned.
            m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Clear();
            bool isOnline = false;

            // Only the two create-description items depend on this flag, being enabled just when
            // the task's controller is in RegularMode; process definition items are always
            // enabled.
            RsIrc5Controller controller = m_task.Parent as RsIrc5Controller;
            if (controller != null && controller.SystemState == SystemState.RegularMode)
                isOnline = true;

            // A null Tag means a group node, matched by its text; a non-null Tag is matched by its
            // type.
            object tag = selectedNode.Tag;
            if (tag == null)
            {
                string selectedNodeText = selectedNode.Text;
                if (selectedNodeText == InstructionTemplateStrings.NODE_INSTRUCTION_TEMPLATES)
                {
                    MenuItem createActionInstructionDescription = new MenuItem(InstructionTemplateStrings.MENU_CREATE_ACTION_INSTRUCTION_DESCRIPTION, new System.EventHandler(CreateActionInstructionDescription_Click));
                    createActionInstructionDescription.Enabled = isOnline;
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(createActionInstructionDescription);

                    MenuItem createMoveInstructionDescription = new MenuItem(InstructionTemplateStrings.MENU_CREATE_MOVE_INSTRUCTION_DESCRIPTION, new System.EventHandler(CreateMoveInstructionDescription_Click));
                    createMoveInstructionDescription.Enabled = isOnline;
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(createMoveInstructionDescription);

                    MenuItem createProcessDefinition = new MenuItem(InstructionTemplateStrings.MENU_CREATE_PROCESS_DEFINITION, new System.EventHandler(CreateProcessDefinition_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(createProcessDefinition);
                }
                else if (selectedNodeText == InstructionTemplateStrings.NODE_ACTION_INSTRUCTIONS)
                {
                    MenuItem createActionInstructionDescription = new MenuItem(InstructionTemplateStrings.MENU_CREATE_ACTION_INSTRUCTION_DESCRIPTION, new System.EventHandler(CreateActionInstructionDescription_Click));
                    createActionInstructionDescription.Enabled = isOnline;
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(createActionInstructionDescription);

                    MenuItem exportDescription = new MenuItem(InstructionTemplateStrings.EXPORT, new System.EventHandler(Export_Click));
                    exportDescription.Name = "Export";
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(exportDescription);
                }
                else if (selectedNodeText == InstructionTemplateStrings.NODE_MOVE_INSTRUCTIONS)
                {
                    MenuItem createMoveInstructionDescription = new MenuItem(InstructionTemplateStrings.MENU_CREATE_MOVE_INSTRUCTION_DESCRIPTION, new System.EventHandler(CreateMoveInstructionDescription_Click));
                    createMoveInstructionDescription.Enabled = isOnline;
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(createMoveInstructionDescription);

                    MenuItem createProcessDefinition = new MenuItem(InstructionTemplateStrings.MENU_CREATE_PROCESS_DEFINITION, new System.EventHandler(CreateProcessDefinition_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(createProcessDefinition);

                    MenuItem exportDescription = new MenuItem(InstructionTemplateStrings.EXPORT, new System.EventHandler(Export_Click));
                    exportDescription.Name = "Export";
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(exportDescription);
                }
                else if (selectedNodeText == InstructionTemplateStrings.NODE_MOVE_INSTRUCTION_DESCRIPTIONS)
                {
                    MenuItem createMoveInstructionDescription = new MenuItem(InstructionTemplateStrings.MENU_CREATE_MOVE_INSTRUCTION_DESCRIPTION, new System.EventHandler(CreateMoveInstructionDescription_Click));
                    createMoveInstructionDescription.Enabled = isOnline;
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(createMoveInstructionDescription);
                }
                else if (selectedNodeText == InstructionTemplateStrings.NODE_PROCESS_DEFINITIONS)
                {
                    MenuItem createProcessDefinition = new MenuItem(InstructionTemplateStrings.MENU_CREATE_PROCESS_DEFINITION, new System.EventHandler(CreateProcessDefinition_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(createProcessDefinition);

                    MenuItem exportDescription = new MenuItem(InstructionTemplateStrings.EXPORT, new System.EventHandler(Export_Click));
                    exportDescription.Name = "Export";
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(exportDescription);
                } 
            }
            else
            {
                // The root node, tagged with the task, offers only Export.
                if (tag is RsTask)
                {
                    MenuItem exportDescription = new MenuItem(InstructionTemplateStrings.EXPORT, new System.EventHandler(Export_Click));
                    exportDescription.Name = "Export";
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(exportDescription);
                }
                else if (tag is RsActionInstructionDescription)
                {
                    // Action descriptions get create template, rename, delete, properties and
                    // export; move descriptions get the same items except create template.
                    MenuItem createInstructionTemplate = new MenuItem(InstructionTemplateStrings.MENU_CREATE_INSTRUCTION_TEMPLATE, new System.EventHandler(CreateInstructionTemplate_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(createInstructionTemplate);

                    MenuItem rename = new MenuItem(InstructionTemplateStrings.MENU_RENAME, new System.EventHandler(Rename_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(rename);

                    MenuItem delete = new MenuItem(InstructionTemplateStrings.MENU_DELETE, new System.EventHandler(Delete_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(delete);

                    MenuItem properties = new MenuItem(InstructionTemplateStrings.MENU_PROPERTIES, new System.EventHandler(Properties_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(properties);

                    MenuItem exportDescription = new MenuItem(InstructionTemplateStrings.EXPORT, new System.EventHandler(Export_Click));
                    exportDescription.Name = "Export";
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(exportDescription);
                }
                else if (tag is RsMoveInstructionDescription)
                {
                    MenuItem rename = new MenuItem(InstructionTemplateStrings.MENU_RENAME, new System.EventHandler(Rename_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(rename);

                    MenuItem delete = new MenuItem(InstructionTemplateStrings.MENU_DELETE, new System.EventHandler(Delete_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(delete);

                    MenuItem properties = new MenuItem(InstructionTemplateStrings.MENU_PROPERTIES, new System.EventHandler(Properties_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(properties);

                    MenuItem exportDescription = new MenuItem(InstructionTemplateStrings.EXPORT, new System.EventHandler(Export_Click));
                    exportDescription.Name = "Export";
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(exportDescription);
                }
                else if (tag is RsProcessDefinition)
                {
                    // Process definitions get create process template, rename, delete and export,
                    // but no properties item.
                    MenuItem createProcessTemplate = new MenuItem(InstructionTemplateStrings.MENU_CREATE_PROCESS_TEMPLATE, new System.EventHandler(CreateProcessTemplate_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(createProcessTemplate);

                    MenuItem rename = new MenuItem(InstructionTemplateStrings.MENU_RENAME, new System.EventHandler(Rename_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(rename);

                    MenuItem delete = new MenuItem(InstructionTemplateStrings.MENU_DELETE, new System.EventHandler(Delete_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(delete);

                    MenuItem exportDescription = new MenuItem(InstructionTemplateStrings.EXPORT, new System.EventHandler(Export_Click));
                    exportDescription.Name = "Export";
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(exportDescription);
                }
                else if (tag is RsProcessTemplate)
                {
                    MenuItem rename = new MenuItem(InstructionTemplateStrings.MENU_RENAME, new System.EventHandler(Rename_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(rename);

                    MenuItem delete = new MenuItem(InstructionTemplateStrings.MENU_DELETE, new System.EventHandler(Delete_Click));
                    m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(delete);
                }
                else if (tag is RsInstructionTemplate)
                {
                    RsInstructionTemplate instructionTemplate = tag as RsInstructionTemplate;

                    // Rename and delete are offered only for templates under an action
                    // description, so any other template gets an empty menu.
                    if (instructionTemplate.Parent is RsActionInstructionDescription)
                    {
                        MenuItem rename = new MenuItem(InstructionTemplateStrings.MENU_RENAME, new System.EventHandler(Rename_Click));
                        m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(rename);

                        MenuItem delete = new MenuItem(InstructionTemplateStrings.MENU_DELETE, new System.EventHandler(Delete_Click));
                        m_TreeViewInstructionTemplate.ContextMenu.MenuItems.Add(delete);
                    }
                }
            }
        }

        /// <summary>
        /// Adds every non-private description of the task: action descriptions with their templates
        /// go under the action group, and move descriptions go under the move description group.
        /// </summary>
        private void AddInstructionDescriptionsAndActionInstructionTemplatesToTree(TreeNode nodeActionInstructions, TreeNode nodeMoveInstructionsDescriptions)
        {
            foreach (RsInstructionDescription instructionDescription in m_task.InstructionDescriptions)
            {
                // A description is shown when it has no Private attribute or that attribute
                // converts to false; one whose Private value converts to true gets no node.
                if (instructionDescription.Attributes.ContainsAttributeKey("Private") == false || Convert.ToBoolean(instructionDescription.Attributes["Private"]) == false)
                {
                    if (instructionDescription != null)
                    {
                        if (instructionDescription is RsActionInstructionDescription)
                        {
                            RsActionInstructionDescription actionInstructionDescription = instructionDescription as RsActionInstructionDescription;
                            TreeNode nodeActionInstruction = new TreeNodeEx(actionInstructionDescription.Name, "ActionInstructionDescription");
                            nodeActionInstruction.Tag = actionInstructionDescription;
                            nodeActionInstructions.Nodes.Add(nodeActionInstruction);
                            AddActionInstructionTemplatesToTree(actionInstructionDescription, nodeActionInstruction);
                        }
                        if (instructionDescription is RsMoveInstructionDescription)
                        {
                            RsMoveInstructionDescription moveInstructionsDescription = instructionDescription as RsMoveInstructionDescription;
                            TreeNode nodeMoveInstruction = null;
                            // The node type follows the motion type; a move description whose
                            // MotionType is none of Joint, Linear or Circular gets no node at all.
                            if (moveInstructionsDescription.MotionType == MotionType.Joint)
                            {
                                nodeMoveInstruction = new TreeNodeEx(moveInstructionsDescription.Name, "JointMoveInstructionDescription");
                            }
                            if (moveInstructionsDescription.MotionType == MotionType.Linear)
                            {
                                nodeMoveInstruction = new TreeNodeEx(moveInstructionsDescription.Name, "LinearMoveInstructionDescription");
                            }
                            if (moveInstructionsDescription.MotionType == MotionType.Circular)
                            {
                                nodeMoveInstruction = new TreeNodeEx(moveInstructionsDescription.Name, "CircularMoveInstructionDescription");
                            }
                            if (nodeMoveInstruction != null)
                            {
                                nodeMoveInstruction.Tag = moveInstructionsDescription;
                                nodeMoveInstructionsDescriptions.Nodes.Add(nodeMoveInstruction);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one child node per template, in collection order, under the given description node.
        /// </summary>
        private static void AddActionInstructionTemplatesToTree(RsActionInstructionDescription actionInstructionDescription, TreeNode nodeActionInstruction)
        {
            foreach (RsInstructionTemplate instructionTemplate in actionInstructionDescription.InstructionTemplates)
            {
                TreeNode nodeInstructionTemplate = new TreeNodeEx(instructionTemplate.Name, "ActionInstructionTemplate");
                nodeInstructionTemplate.Tag = instructionTemplate;
                nodeActionInstruction.Nodes.Add(nodeInstructionTemplate);
            }
        }

        /// <summary>
        /// Builds the process tree: one node per definition, one per process template, and under
        /// each template up to three nodes, added in the order Joint, Linear, Circular, for the
        /// motion slots that hold a template.
        /// </summary>
        private void AddMoveInstructionTemplatesToTree(TreeNode nodeProcessDefinitions)
        {
            foreach (RsProcessDefinition processDefinition in m_task.ProcessDefinitions)
            {
                TreeNode nodeProcessDefinition = new TreeNodeEx(processDefinition.Name, "ProcessDefinition");
                nodeProcessDefinition.Tag = processDefinition;
                nodeProcessDefinitions.Nodes.Add(nodeProcessDefinition);

                foreach (RsProcessTemplate processTemplate in processDefinition.ProcessTemplates)
                {
                    TreeNode nodeProcessTemplate = new TreeNodeEx(processTemplate.Name, "ProcessTemplate");
                    nodeProcessTemplate.Tag = processTemplate;
                    nodeProcessDefinition.Nodes.Add(nodeProcessTemplate);

                    // A motion slot with no template adds no node, so a process template can have
                    // zero to three children.
                    RsInstructionTemplate template = processTemplate.GetTemplate(MotionType.Joint);
                    if (template != null)
                    {
                        TreeNode nodeJointMoveTemplate = new TreeNodeEx(template.Name, "JointMoveInstructionTemplate");
                        nodeJointMoveTemplate.Tag = template;
                        nodeProcessTemplate.Nodes.Add(nodeJointMoveTemplate);
                    }
                    template = processTemplate.GetTemplate(MotionType.Linear);
                    if (template != null)
                    {
                        TreeNode nodeLinearMoveTemplate = new TreeNodeEx(template.Name, "LinearMoveInstructionTemplate");
                        nodeLinearMoveTemplate.Tag = template;
                        nodeProcessTemplate.Nodes.Add(nodeLinearMoveTemplate);
                    }
                    template = processTemplate.GetTemplate(MotionType.Circular);
                    if (template != null)
                    {
                        TreeNode nodeCircularMoveTemplate = new TreeNodeEx(template.Name, "CircularMoveInstructionTemplate");
                        nodeCircularMoveTemplate.Tag = template;
                        nodeProcessTemplate.Nodes.Add(nodeCircularMoveTemplate);
                    }
                }
            }
        }

        /// <summary>
        /// Empties all three motion slots, then the child nodes, and then removes the template from
        /// its definition and from the tree; it is called inside DeleteObject's undo step.
        /// </summary>
        private void DeleteProcessTemplate(TreeNode processTemplateNode)
        {
            RsProcessTemplate processTemplate = processTemplateNode.Tag as RsProcessTemplate;
            if (processTemplate != null)
            {
                processTemplate.SetTemplate(MotionType.Joint, null);
                processTemplate.SetTemplate(MotionType.Linear, null);
                processTemplate.SetTemplate(MotionType.Circular, null);
                processTemplateNode.Nodes.Clear();
                RsProcessDefinition parent = processTemplate.Parent as RsProcessDefinition;
                // When the parent is not a definition, the template keeps its node, though its
                // slots and child nodes are already cleared.
                if (parent != null)
                {
                    parent.ProcessTemplates.Remove(processTemplate);
                    processTemplateNode.Remove();
                }
            }
        }

        /// <summary>
        /// Opens the description dialog only while the controller is in RegularMode, so a stale
        /// enabled menu item does nothing when the state has since changed.
        /// </summary>
        private void CreateInstructionDescriptionObject(DescriptionType descriptionType)
        {
            RsIrc5Controller controller = m_task.Parent as RsIrc5Controller;
            if (controller != null && controller.SystemState == SystemState.RegularMode)
            {
                // The dialog receives the task, the tree and all three group nodes so it can add
                // the new description's node itself.
                CreateInstructionDescription createInstructionDescription = new CreateInstructionDescription(m_task, m_TreeViewInstructionTemplate, m_NodeActionInstructions, m_NodeMoveInstructionsDescriptions, m_NodeProcessDefinitions, descriptionType);
                createInstructionDescription.ShowDialog();
                // The flag is set whether or not the dialog created anything.
                ValueListDirty = true;
                m_TreeViewInstructionTemplate.Update();
            }
        }

        /// <summary>
        /// Compares the description name with every instruction in every path procedure of the task
        /// and returns true on the first exact, case-sensitive match.
        /// </summary>
        private bool IsDescriptionNodeInUse(TreeNode treeNode)
        {
            RsInstructionDescription deletedDescription = treeNode.Tag as RsInstructionDescription;
            // A node whose Tag is not a description, such as a template or a process definition,
            // always counts as not in use.
            if (deletedDescription != null)
            {
                foreach (RsPathProcedure pathProcedure in m_task.PathProcedures)
                {
                    foreach (RsInstruction instruction in pathProcedure.Instructions)
                    {
                        if (instruction.Name == deletedDescription.Name)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when every move description under the move group has an accepted mix
        /// of target parameters; an empty group gives true.
        /// </summary>
        private bool ConfirmPointTypesInDescriptions()
        {
            bool confirmed = true;

            RsMoveInstructionDescription moveDesc = null;

            foreach (TreeNode moveDescNode in m_NodeMoveInstructionsDescriptions.Nodes)
            {
                moveDesc = moveDescNode.Tag as RsMoveInstructionDescription;

                if (moveDesc != null)
                {
                    // The counters are reset for each description, while confirmed, once false,
                    // stays false for the rest of the loop.
                    int instructedCount = 0;
                    int calibratedCount = 0;
                    int exactCount = 0;
                    string targetType = "";
                    bool theProperMix = false;

                    foreach (RsInstructionParameterGroup paramGroup in moveDesc.InstructionParameterGroups)
                    {
                        foreach (RsInstructionParameter param in paramGroup.InstructionParameters)
                        {
                            // Only robtarget and jointtarget parameters are counted, with point
                            // types compared by their names.
                            if (param.DataType == "robtarget" || param.DataType == "jointtarget")
                            {
                                if (param.PointType.ToString() == RsPointType.Instructed.ToString())
                                    instructedCount = instructedCount + 1;
                                if (param.PointType.ToString() == RsPointType.Calibrated.ToString())
                                    calibratedCount = calibratedCount + 1;
                                if (param.PointType.ToString() == RsPointType.Exact.ToString())
                                    exactCount = exactCount + 1;

                                // targetType ends up as the data type of the last target parameter
                                // found, and stays empty when there is none.
                                targetType = param.DataType;
                            }
                        }
                    }

                    // A robtarget mix passes with exactly one Instructed, no Exact and at most one
                    // Calibrated; for example one Instructed and two Calibrated fails.
                    if (targetType == "robtarget" && instructedCount == 1 && exactCount == 0)
                    {
                        if (calibratedCount == 0 || calibratedCount == 1 )
                            theProperMix = true;
                    }
                    // A jointtarget mix passes only with exactly one Exact and no Instructed or
                    // Calibrated parameters.
                    if (targetType == "jointtarget" && instructedCount == 0 && exactCount == 1 && calibratedCount == 0)
                    {
                        theProperMix = true;
                    }

                    // A description with no target parameters matches neither rule, so it also
                    // makes the whole check fail.
                    if (theProperMix == false)
                        confirmed = false;
                }
            }
            return confirmed;
        }

        #region ContextMenu Click
        /// <summary>
        /// Wraps the description dialog in a named undo step, so the changes it makes fall inside
        /// that one step.
        /// </summary>
        private void CreateActionInstructionDescription_Click(object sender, System.EventArgs e)
        {
            UndoContext.BeginUndoStep(InstructionTemplateStrings.UNDO_CREATE_INSTRUCTION_DESCRIPTION);
            try
            {
                CreateInstructionDescriptionObject(DescriptionType.ActionInstructionDescription);
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }

        private void CreateMoveInstructionDescription_Click(object sender, System.EventArgs e)
        {
            UndoContext.BeginUndoStep(InstructionTemplateStrings.UNDO_CREATE_INSTRUCTION_DESCRIPTION);
            try
            {
                CreateInstructionDescriptionObject(DescriptionType.MoveInstructionDescription);
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// The process definition dialog opens only when every move description passes the point
        /// type check; otherwise an error box is shown and the empty undo step is still ended.
        /// </summary>
        private void CreateProcessDefinition_Click(object sender, System.EventArgs e)
        {
            UndoContext.BeginUndoStep(InstructionTemplateStrings.UNDO_CREATE_PROCESS_DEFINITION);
            try
            {
                if (ConfirmPointTypesInDescriptions())
                {
                    // The dialog receives the move description group to choose from and the
                    // process definitions group to add its node to.
                    CreateProcessDefinition createProcessDefinition = new CreateProcessDefinition(m_task, m_TreeViewInstructionTemplate, m_NodeMoveInstructionsDescriptions, m_NodeProcessDefinitions);
                    createProcessDefinition.ShowDialog();
                    m_TreeViewInstructionTemplate.Update();
                    // Expanding after the dialog shows any nodes it added.
                    m_TreeViewInstructionTemplate.ExpandAll();
                }
                else
                {
                    MessageBox.Show(InstructionTemplateStrings.MESSAGE_DESCRIPTION_PROPERTIES_NOT_RIGHT, InstructionTemplateStrings.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }

        private void CreateInstructionTemplate_Click(object sender, System.EventArgs e)
        {
            UndoContext.BeginUndoStep(InstructionTemplateStrings.UNDO_CREATE_INSTRUCTION_TEMPLATE);
            try
            {
                // The template dialog is opened only when the selected node holds an action
                // description, and it receives that node so the new template node can be added
                // under it.
                RsActionInstructionDescription actionInstruction = m_TreeViewInstructionTemplate.SelectedNode.Tag as RsActionInstructionDescription;
                if (actionInstruction != null)
                {
                    CreateActionInstructionTemplate createActionInstructionTemplate = new CreateActionInstructionTemplate(actionInstruction, m_TreeViewInstructionTemplate, m_TreeViewInstructionTemplate.SelectedNode);
                    createActionInstructionTemplate.ShowDialog();
                    m_TreeViewInstructionTemplate.Update();
                    m_TreeViewInstructionTemplate.ExpandAll();
                }
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }

        private void CreateProcessTemplate_Click(object sender, System.EventArgs e)
        {
            UndoContext.BeginUndoStep(InstructionTemplateStrings.UNDO_CREATE_PROCESS_TEMPLATE);
            try
            {
                // The point type check runs before the selection is examined, so a failing
                // description anywhere blocks template creation on every definition.
                if (ConfirmPointTypesInDescriptions())
                {
                    RsProcessDefinition processDefinition = m_TreeViewInstructionTemplate.SelectedNode.Tag as RsProcessDefinition;
                    if (processDefinition != null)
                    {
                        // The dialog receives the selected definition and its node to add the new
                        // process template under.
                        CreateProcessTemplate createProcessTemplate = new CreateProcessTemplate(processDefinition, m_TreeViewInstructionTemplate, m_TreeViewInstructionTemplate.SelectedNode);
                        createProcessTemplate.ShowDialog();
                        m_TreeViewInstructionTemplate.Update();
                        m_TreeViewInstructionTemplate.ExpandAll();
                    }
                }
                else
                {
                    MessageBox.Show(InstructionTemplateStrings.MESSAGE_DESCRIPTION_PROPERTIES_NOT_RIGHT, InstructionTemplateStrings.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }

        private void Rename_Click(object sender, System.EventArgs e)
        {
            TreeNodeEx treeNode = (TreeNodeEx)m_TreeViewInstructionTemplate.SelectedNode;
            // The usage check runs before the undo step opens, so a refused rename shows a message
            // and leaves no undo step.
            if (treeNode.Duplicate == false)
            {
                if (IsDescriptionNodeInUse(treeNode))
                {
                    ShellTaskDialog.ShowInfoMessage(InstructionTemplateStrings.MESSAGE_NOT_ALLOWED_TO_RENAME_DESCRIPTION);
                    return;
                }
            }
            UndoContext.BeginUndoStep(InstructionTemplateStrings.UNDO_RENAME_NODE);
            try
            {
                // The dialog receives the process definitions group along with the node being
                // renamed.
                Rename rename = new Rename(treeNode, m_NodeProcessDefinitions);
                rename.ShowDialog();
                // Validation is raised after the dialog closes, whether or not the name changed.
                CauseValidation(null, EventArgs.Empty);
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }

        private void Delete_Click(object sender, System.EventArgs e)
        {
            // DeleteObject manages its own undo step and error messages, and validation is raised
            // afterwards even when the delete was refused.
            DeleteObject();
            CauseValidation(null, EventArgs.Empty);
        }

        private void Properties_Click(object sender, System.EventArgs e)
        {
            UndoContext.BeginUndoStep(InstructionTemplateStrings.UNDO_CHANGE_PROPERTIES);
            try
            {
                // Any selected node is passed, though the menu offers properties only for action
                // and move descriptions.
                Properties properties = new Properties(m_TreeViewInstructionTemplate.SelectedNode, m_NodeProcessDefinitions);
                properties.ShowDialog();
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }

        private void Export_Click(object sender, System.EventArgs e)
        {
            // Forwards the click to the owner with a null sender, so the owner cannot tell from
            // the arguments which node's Export was used.
            ExportMenuItemClicked(null, EventArgs.Empty);
        }
        #endregion
    }
}
