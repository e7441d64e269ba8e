/*
 * Hosts an editor for a robot task's instruction templates: a tree on the left lists template
 * groups and items, and a grid on the right shows the object held in the selected node's Tag.
 * TreeHelper fills the tree and its context menu, and GridHelper lays out and fills the grid;
 * selecting a node pushes its Tag into the grid, cell edits turn on the Apply button, and Apply
 * saves the grid values inside one undo step. Import, export and validate buttons all work on the
 * same task. After an import, undo or redo the tree is rebuilt and the grid's value lists are
 * marked stale, so the next selection reloads them. Project-wide change and undo events are
 * subscribed in the constructor and removed in Dispose, and ForceClose is raised once the task no
 * longer belongs to a project.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using Infragistics.Win.UltraWinGrid;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using Path = System.IO.Path;
using ContextMenu = System.Windows.Forms.ContextMenu;

namespace ValleTia.InstructionTemplates
{
	public class InstructionTemplatesControl : UserControl
    {   
        private UltraGrid ultraGridInstructionTemplates;
        private IContainer components;
        private Panel panelRightTop;
        private Panel panelRightBottom;
        private TreeView treeViewInstructionTemplate;
        private Panel panelRightBottomBottom;
        private Button buttonApplyChanges;
        private Panel panelRightBottomFill;
        private ContextMenu contextMenu;
        /// <summary>
        /// Owns the tree contents and the context menu, and carries the ValueListDirty flag that
        /// tells the next AfterSelect to rebuild the grid's value lists.
        /// </summary>
        private TreeHelper m_treeHelper;
        /// <summary>
        /// Receives the tree helper's MoveInstructionDescriptionsNode when it is built, so it can
        /// only be created after the tree has been filled.
        /// </summary>
        private GridHelper m_GridHelper;
        /// <summary>
        /// The task whose instruction descriptions and process definitions are edited, imported,
        /// exported and validated; both helpers are given the same task.
        /// </summary>
        private RsTask m_task;
        private Label labelInstructionText6;
        private Label labelInstructionText8;
        private Label labelInstructionText7;
        private Label labelInstructionText5;
        private Label labelInstructionCaption2;
        private Label labelInstructionText3;
        private Label labelInstructionText2;
        private Label labelInstructionText1;
        private Label labelInstructionCaption1;
        private Panel panelImportExportButtons;
        private Button buttonExportTemplates;
        private Button buttonImportTemplates;
        private SplitContainer splitContainer;
        private ImageList imageListTreeView;
        private Button buttonValidateTemplates;
        private FlowLayoutPanel flowLayoutPanel1;
        private HelpTool helpTool;

        /// <summary>
        /// Raised only from ProjectObjectChanged, when the task has no containing project.
        /// </summary>
        internal event EventHandler ForceClose;  // Fired when the control shall close down
        
        public InstructionTemplatesControl(RsTask task)
        {
            // The wait cursor and progress bar stay on while the tree is filled and the grid is
            // laid out, and are switched off at the end of the constructor.
            Cursor.Current = Cursors.WaitCursor;
            ThreadedProgressPane.StartProgressBar();
            InitializeComponent();
            helpTool = new HelpTool();
            helpTool.HelpID = "CreateInstructionTemplatesCommand";
            helpTool.HelpParent = this;
            m_task = task;

            // Filling the image list first means the image keys the nodes carry already exist when
            // the tree is built.
            LoadImagesToImageList();

            // Set data to treeview
            m_treeHelper = new TreeHelper(m_task, treeViewInstructionTemplate);
            // The tree must be filled before GridHelper is constructed, because the grid helper is
            // handed the MoveInstructionDescriptionsNode taken from the filled tree.
            m_treeHelper.SetStartDataToTree();

            // Export from the tree's context menu runs the same ExportSelectedNodeObject path as
            // the Export button, and CauseValidation runs a validation that only logs and shows no
            // dialog.
            m_treeHelper.ExportMenuItemClicked += m_treeHelper_ExportMenuItemClicked;
            m_treeHelper.CauseValidation += m_treeHelper_CauseValidation;

            // Set layout to grid
            m_GridHelper = new GridHelper(m_task, ultraGridInstructionTemplates, m_treeHelper.MoveInstructionDescriptionsNode);
            m_GridHelper.SetLayoutToGrid();

            // These handlers hang on project-wide events, so they outlive the control unless
            // Dispose removes them again.
            ProjectObject.ProjectObjectChanged += ProjectObjectChanged;
            Project.UndoContext.Undone += UndoContext_UndoneRedone;
            Project.UndoContext.Redone += UndoContext_UndoneRedone;
            ThreadedProgressPane.StopProgressBar();
            Cursor.Current = Cursors.Default;
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing happens whether or not disposing is true, so no project or undo event
            // reaches a control that is being torn down.
            ProjectObject.ProjectObjectChanged -= ProjectObjectChanged;
            Project.UndoContext.Undone -= UndoContext_UndoneRedone;
            Project.UndoContext.Redone -= UndoContext_UndoneRedone;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstructionTemplatesControl));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            this.panelRightBottom = new System.Windows.Forms.Panel();
            this.panelRightBottomFill = new System.Windows.Forms.Panel();
            this.ultraGridInstructionTemplates = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.panelRightBottomBottom = new System.Windows.Forms.Panel();
            this.buttonApplyChanges = new System.Windows.Forms.Button();
            this.panelRightTop = new System.Windows.Forms.Panel();
            this.labelInstructionText6 = new System.Windows.Forms.Label();
            this.labelInstructionText8 = new System.Windows.Forms.Label();
            this.labelInstructionText7 = new System.Windows.Forms.Label();
            this.labelInstructionText5 = new System.Windows.Forms.Label();
            this.labelInstructionCaption2 = new System.Windows.Forms.Label();
            this.labelInstructionText3 = new System.Windows.Forms.Label();
            this.labelInstructionText2 = new System.Windows.Forms.Label();
            this.labelInstructionText1 = new System.Windows.Forms.Label();
            this.labelInstructionCaption1 = new System.Windows.Forms.Label();
            this.treeViewInstructionTemplate = new System.Windows.Forms.TreeView();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.imageListTreeView = new System.Windows.Forms.ImageList(this.components);
            this.panelImportExportButtons = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonImportTemplates = new System.Windows.Forms.Button();
            this.buttonExportTemplates = new System.Windows.Forms.Button();
            this.buttonValidateTemplates = new System.Windows.Forms.Button();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.panelRightBottom.SuspendLayout();
            this.panelRightBottomFill.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraGridInstructionTemplates)).BeginInit();
            this.panelRightBottomBottom.SuspendLayout();
            this.panelRightTop.SuspendLayout();
            this.panelImportExportButtons.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelRightBottom
            // 
            resources.ApplyResources(this.panelRightBottom, "panelRightBottom");
            this.panelRightBottom.Controls.Add(this.panelRightBottomFill);
            this.panelRightBottom.Controls.Add(this.panelRightBottomBottom);
            this.panelRightBottom.Name = "panelRightBottom";
            // 
            // panelRightBottomFill
            // 
            this.panelRightBottomFill.Controls.Add(this.ultraGridInstructionTemplates);
            resources.ApplyResources(this.panelRightBottomFill, "panelRightBottomFill");
            this.panelRightBottomFill.Name = "panelRightBottomFill";
            // 
            // ultraGridInstructionTemplates
            // 
            this.ultraGridInstructionTemplates.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ultraGridInstructionTemplates.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            appearance1.FontData.BoldAsString = resources.GetString("resource.BoldAsString");
            this.ultraGridInstructionTemplates.DisplayLayout.CaptionAppearance = appearance1;
            this.ultraGridInstructionTemplates.DisplayLayout.GroupByBox.Hidden = true;
            this.ultraGridInstructionTemplates.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.NotAllowed;
            appearance2.FontData.BoldAsString = resources.GetString("resource.BoldAsString1");
            resources.ApplyResources(appearance2, "appearance2");
            this.ultraGridInstructionTemplates.DisplayLayout.Override.CardCaptionAppearance = appearance2;
            resources.ApplyResources(appearance3, "appearance3");
            this.ultraGridInstructionTemplates.DisplayLayout.Override.CellAppearance = appearance3;
            appearance4.FontData.BoldAsString = resources.GetString("resource.BoldAsString2");
            this.ultraGridInstructionTemplates.DisplayLayout.Override.FixedHeaderAppearance = appearance4;
            appearance5.FontData.BoldAsString = resources.GetString("resource.BoldAsString3");
            this.ultraGridInstructionTemplates.DisplayLayout.Override.HeaderAppearance = appearance5;
            this.ultraGridInstructionTemplates.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
            this.ultraGridInstructionTemplates.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
            resources.ApplyResources(this.ultraGridInstructionTemplates, "ultraGridInstructionTemplates");
            this.ultraGridInstructionTemplates.Name = "ultraGridInstructionTemplates";
            this.ultraGridInstructionTemplates.AfterCellUpdate += SetCellToBoldAndEnableApplyButton;
            this.ultraGridInstructionTemplates.AfterCellListCloseUp += SetCellToBoldAndEnableApplyButton;

            //
            // panelRightBottomBottom
            //
            this.panelRightBottomBottom.Controls.Add(this.buttonApplyChanges);
            resources.ApplyResources(this.panelRightBottomBottom, "panelRightBottomBottom");
            this.panelRightBottomBottom.Name = "panelRightBottomBottom";
            //
            // buttonApplyChanges
            //
            resources.ApplyResources(this.buttonApplyChanges, "buttonApplyChanges");
            this.buttonApplyChanges.Name = "buttonApplyChanges";
            buttonApplyChanges.Click += buttonApplyChanges_Click;
            // 
            // panelRightTop
            // 
            resources.ApplyResources(this.panelRightTop, "panelRightTop");
            this.panelRightTop.BackColor = System.Drawing.SystemColors.Control;
            this.panelRightTop.Controls.Add(this.labelInstructionText6);
            this.panelRightTop.Controls.Add(this.labelInstructionText8);
            this.panelRightTop.Controls.Add(this.labelInstructionText7);
            this.panelRightTop.Controls.Add(this.labelInstructionText5);
            this.panelRightTop.Controls.Add(this.labelInstructionCaption2);
            this.panelRightTop.Controls.Add(this.labelInstructionText3);
            this.panelRightTop.Controls.Add(this.labelInstructionText2);
            this.panelRightTop.Controls.Add(this.labelInstructionText1);
            this.panelRightTop.Controls.Add(this.labelInstructionCaption1);
            this.panelRightTop.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.panelRightTop.Name = "panelRightTop";
            // 
            // labelInstructionText6
            // 
            resources.ApplyResources(this.labelInstructionText6, "labelInstructionText6");
            this.labelInstructionText6.BackColor = System.Drawing.Color.Beige;
            this.labelInstructionText6.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelInstructionText6.Name = "labelInstructionText6";
            // 
            // labelInstructionText8
            // 
            resources.ApplyResources(this.labelInstructionText8, "labelInstructionText8");
            this.labelInstructionText8.BackColor = System.Drawing.Color.Beige;
            this.labelInstructionText8.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelInstructionText8.Name = "labelInstructionText8";
            // 
            // labelInstructionText7
            // 
            resources.ApplyResources(this.labelInstructionText7, "labelInstructionText7");
            this.labelInstructionText7.BackColor = System.Drawing.Color.Beige;
            this.labelInstructionText7.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelInstructionText7.Name = "labelInstructionText7";
            // 
            // labelInstructionText5
            // 
            resources.ApplyResources(this.labelInstructionText5, "labelInstructionText5");
            this.labelInstructionText5.BackColor = System.Drawing.Color.Beige;
            this.labelInstructionText5.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelInstructionText5.Name = "labelInstructionText5";
            // 
            // labelInstructionCaption2
            // 
            resources.ApplyResources(this.labelInstructionCaption2, "labelInstructionCaption2");
            this.labelInstructionCaption2.BackColor = System.Drawing.Color.DarkKhaki;
            this.labelInstructionCaption2.Name = "labelInstructionCaption2";
            // 
            // labelInstructionText3
            // 
            resources.ApplyResources(this.labelInstructionText3, "labelInstructionText3");
            this.labelInstructionText3.BackColor = System.Drawing.Color.Beige;
            this.labelInstructionText3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelInstructionText3.Name = "labelInstructionText3";
            // 
            // labelInstructionText2
            // 
            resources.ApplyResources(this.labelInstructionText2, "labelInstructionText2");
            this.labelInstructionText2.BackColor = System.Drawing.Color.Beige;
            this.labelInstructionText2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelInstructionText2.Name = "labelInstructionText2";
            // 
            // labelInstructionText1
            // 
            resources.ApplyResources(this.labelInstructionText1, "labelInstructionText1");
            this.labelInstructionText1.BackColor = System.Drawing.Color.Beige;
            this.labelInstructionText1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelInstructionText1.Name = "labelInstructionText1";
            // 
            // labelInstructionCaption1
            // 
            resources.ApplyResources(this.labelInstructionCaption1, "labelInstructionCaption1");
            this.labelInstructionCaption1.BackColor = System.Drawing.Color.DarkKhaki;
            this.labelInstructionCaption1.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.labelInstructionCaption1.Name = "labelInstructionCaption1";
            // 
            // treeViewInstructionTemplate
            // 
            this.treeViewInstructionTemplate.ContextMenu = this.contextMenu;
            resources.ApplyResources(this.treeViewInstructionTemplate, "treeViewInstructionTemplate");
            this.treeViewInstructionTemplate.FullRowSelect = true;
            this.treeViewInstructionTemplate.HideSelection = false;
            this.treeViewInstructionTemplate.ImageList = this.imageListTreeView;
            this.treeViewInstructionTemplate.Name = "treeViewInstructionTemplate";
            this.treeViewInstructionTemplate.ShowNodeToolTips = true;
            this.treeViewInstructionTemplate.AfterSelect += treeViewInstructionTemplate_AfterSelect;
            this.treeViewInstructionTemplate.MouseDown += treeViewInstructionTemplate_MouseDown;
            // 
            // imageListTreeView
            // 
            this.imageListTreeView.ColorDepth = ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageListTreeView, "imageListTreeView");
            this.imageListTreeView.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // panelImportExportButtons
            // 
            this.panelImportExportButtons.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelImportExportButtons.Controls.Add(this.flowLayoutPanel1);
            resources.ApplyResources(this.panelImportExportButtons, "panelImportExportButtons");
            this.panelImportExportButtons.Name = "panelImportExportButtons";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.buttonImportTemplates);
            this.flowLayoutPanel1.Controls.Add(this.buttonExportTemplates);
            this.flowLayoutPanel1.Controls.Add(this.buttonValidateTemplates);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // buttonImportTemplates
            // 
            resources.ApplyResources(this.buttonImportTemplates, "buttonImportTemplates");
            this.buttonImportTemplates.Name = "buttonImportTemplates";
            this.buttonImportTemplates.UseVisualStyleBackColor = true;
            this.buttonImportTemplates.Click += buttonImportTemplates_Click;
            // 
            // buttonExportTemplates
            // 
            resources.ApplyResources(this.buttonExportTemplates, "buttonExportTemplates");
            this.buttonExportTemplates.Name = "buttonExportTemplates";
            this.buttonExportTemplates.UseVisualStyleBackColor = true;
            this.buttonExportTemplates.Click += buttonExportTemplates_Click;
            // 
            // buttonValidateTemplates
            // 
            resources.ApplyResources(this.buttonValidateTemplates, "buttonValidateTemplates");
            this.buttonValidateTemplates.Name = "buttonValidateTemplates";
            this.buttonValidateTemplates.UseVisualStyleBackColor = true;
            this.buttonValidateTemplates.Click += buttonValidateTemplates_Click;
            // 
            // splitContainer
            // 
            this.splitContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.splitContainer, "splitContainer");
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.treeViewInstructionTemplate);
            this.splitContainer.Panel1.Controls.Add(this.panelImportExportButtons);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.panelRightBottom);
            this.splitContainer.Panel2.Controls.Add(this.panelRightTop);
            // 
            // InstructionTemplatesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
            this.Name = "InstructionTemplatesControl";
            this.panelRightBottom.ResumeLayout(false);
            this.panelRightBottomFill.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraGridInstructionTemplates)).EndInit();
            this.panelRightBottomBottom.ResumeLayout(false);
            this.panelRightTop.ResumeLayout(false);
            this.panelImportExportButtons.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region TreeView and grid functions

        /// <summary>
        /// Deletes through the tree helper and then validates with warnUser false, so the result
        /// goes to the log only.
        /// </summary>
        public void DeleteSelectedNodeInTreeView()
        {
            m_treeHelper.DeleteObject();
            ValidateTemplates(false);
        }

        /// <summary>
        /// Lets the host ask whether the current selection may be deleted; the tree helper makes
        /// the decision.
        /// </summary>
        public bool CanDeleteSelection()
        {
            return m_treeHelper.CanDeleteSelection();
        }

        private void m_treeHelper_CauseValidation(object sender, EventArgs e)
        {
            ValidateTemplates(false);
        }

        private void treeViewInstructionTemplate_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The Tag of the selected node is what the grid shows, either a single project object
            // or a group node's data.
            TreeNode selectedNode = treeViewInstructionTemplate.SelectedNode;
            object selectedObject = selectedNode.Tag;

            // A dirty flag is set by RefreshTree; the value lists are then rebuilt from the task
            // before the grid is filled, so drop-down choices match the refreshed templates, and
            // the flag is cleared so later selections only repopulate.
            if (m_treeHelper.ValueListDirty)
            {
                m_GridHelper.UpdateValueLists(m_task, m_treeHelper.MoveInstructionDescriptionsNode);
                m_GridHelper.PopulateGrid(m_task, selectedObject);
                m_GridHelper.SaveGridValues();
                m_treeHelper.ValueListDirty = false;
            }
            else
            {
                m_GridHelper.PopulateGrid(m_task, selectedObject);
            }

            m_treeHelper.PopulateContextMenu(selectedNode);
            // Export is enabled only when the context menu just built for this node has an item
            // keyed "Export", which keeps the button and the menu in step.
            buttonExportTemplates.Enabled = treeViewInstructionTemplate.ContextMenu.MenuItems.ContainsKey("Export");
            // Selecting a node refills the grid, so any earlier pending edits no longer apply and
            // Apply stays off until the next cell edit.
            buttonApplyChanges.Enabled = false;
        }

        private void treeViewInstructionTemplate_MouseDown(object sender, MouseEventArgs e)
        {
            // A right click selects the node under the mouse first, so the context menu and the
            // grid act on that node and not on the previously selected one. Clicking empty space
            // sets the selection to null; no AfterSelect follows, so the menu is emptied and Export
            // disabled here.
            if (e.Button == MouseButtons.Right)
            {
                treeViewInstructionTemplate.SelectedNode = treeViewInstructionTemplate.GetNodeAt(e.X, e.Y);
                if (treeViewInstructionTemplate.SelectedNode == null)
                {
                    treeViewInstructionTemplate.ContextMenu.MenuItems.Clear();
                    buttonExportTemplates.Enabled = false;
                }
            }
        }

        private void buttonApplyChanges_Click(object sender, EventArgs e)
        {
            // All edited cells are saved in one undo step, so a single undo reverts the whole
            // Apply, and the finally block closes the step even if saving throws.
            Project.UndoContext.BeginUndoStep(InstructionTemplateStrings.UNDO_EDITED_TEMPLATE);
            try
            {
                // When SaveGridValues returns false the button stays enabled, so the user can
                // correct the values and apply again.
                if (m_GridHelper.SaveGridValues())
                {
                    buttonApplyChanges.Enabled = false;
                }
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// Bound to both AfterCellUpdate and AfterCellListCloseUp, so typed edits and drop-down
        /// choices alike mark the cell bold and enable Apply.
        /// </summary>
        private void SetCellToBoldAndEnableApplyButton(object sender, CellEventArgs e)
        {
            e.Cell.Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.True;
            buttonApplyChanges.Enabled = true;
        }
        #endregion

        private void m_treeHelper_ExportMenuItemClicked(object sender, EventArgs e)
        {
            ExportSelectedNodeObject();
        }

        private void ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            if (m_task.ContainingProject == null) // This will happen if the current project is closed
            {
                if (ForceClose != null) // Close this docking content
                    ForceClose(this, EventArgs.Empty);
                return;
            }

            // Only newly created work objects or tool data trigger a refresh, because those are
            // what the grid's value lists are rebuilt from; every other change is ignored.
            if (e.ChangeType != ProjectObjectChangeType.Created)
                return;
            if (!(e.ChangedObject is RsWorkObject || e.ChangedObject is RsToolData))
                return;
            // With nothing selected there is no object to show, so the value lists are left as
            // they are.
            if (m_treeHelper.SelectedNode == null)
                return;

            m_GridHelper.UpdateValueLists(m_task, m_treeHelper.MoveInstructionDescriptionsNode);
            m_GridHelper.PopulateGrid(m_task, m_treeHelper.SelectedNode.Tag);
            // Repopulating replaces any unsaved cell edits, so Apply is turned off to match.
            buttonApplyChanges.Enabled = false;
        }

        private void UndoContext_UndoneRedone(object sender, EventArgs e)
        {
            // Undo or redo can change the task's templates, so the tree is rebuilt; the grid's
            // value lists are refreshed on the next selection through ValueListDirty.
            RefreshTree();
        }

#region ImportExportMethods

        private void buttonImportTemplates_Click(object sender, EventArgs e)
        {
            ExtendedOpenFileDialog importDialog = new ExtendedOpenFileDialog();
            importDialog.Places = new FileDialogPlace[] {
                    new FileDialogPlace(AppConfiguration.GetDocumentFolder(FolderType.Documents,true)),
                    new FileDialogPlace(AppConfiguration.UserProjectDirectory),
                    new FileDialogPlace(Environment.SpecialFolder.Desktop),
                    new FileDialogPlace(Environment.SpecialFolder.MyDocuments),
                    new FileDialogPlace(Environment.SpecialFolder.MyComputer)};
            // Starts in the folder last used for a template import or export, falling back to the
            // documents folder the first time.
            importDialog.InitialDirectory = ImportExportHelper.LastUserTemplateDirectory ?? AppConfiguration.GetDocumentFolder(FolderType.Documents,true);
            importDialog.Filter = InstructionTemplateStrings.FILTER_TEMPLATES;
            importDialog.MultiSelect = true;
            if (importDialog.ShowDialog(UIEnvironment.MainWindow.Handle) != DialogResult.OK)
            {
                return;
            }
            // The folder of the first chosen file is remembered; files picked together in one
            // dialog share that folder.
            ImportExportHelper.LastUserTemplateDirectory = Path.GetDirectoryName(importDialog.FileNames[0]);
            ImportExportHelper.ImportInstructionTemplates(m_task, importDialog.FileNames);
            // After importing, the tree is rebuilt and validation runs with warnUser true, so
            // invalid imported templates also raise a message box and not only a log entry.
            RefreshTree();
            ValidateTemplates(true);
        }

        private void RefreshTree()
        {
            // Nodes are cleared first because SetStartDataToTree fills the tree again from the
            // task; the grid itself is not refreshed here, only flagged through ValueListDirty.
            treeViewInstructionTemplate.Nodes.Clear();
            m_treeHelper.ValueListDirty = true;
            m_treeHelper.SetStartDataToTree();
        }

        private void buttonExportTemplates_Click(object sender, EventArgs e)
        {
            ExportSelectedNodeObject();
        }

        private void ExportSelectedNodeObject()
        {
            ICollection instructionTemplates = null;
            string suggestedFilename;
            // A node whose Tag is a project object exports that object alone; any other node is
            // treated as a group and exports a whole collection picked by its ImageKey.
            ProjectObject templateDescriptionProjectObject = treeViewInstructionTemplate.SelectedNode.Tag as ProjectObject;
            if (templateDescriptionProjectObject != null)
            {
                // Instruction template description or process definition node is selected
                suggestedFilename = templateDescriptionProjectObject.Name;
                // An object with an empty name gets DEFAULT_TASK_NAME as the suggested file name.
                if (String.IsNullOrEmpty(suggestedFilename))
                {
                    suggestedFilename = InstructionTemplateStrings.DEFAULT_TASK_NAME;
                }
            }
            else
            {
                // Move instructions, action instructions or process definitions node is selected
                string taskName = m_task.Name;
                // The task name fills the group file name patterns, so an empty task name falls
                // back to DEFAULT_TASK_NAME before formatting.
                if (String.IsNullOrEmpty(taskName))
                {
                    taskName = InstructionTemplateStrings.DEFAULT_TASK_NAME;
                }
                string nodeImageKey = treeViewInstructionTemplate.SelectedNode.ImageKey;
                // Action and Move groups export the same InstructionDescriptions collection; they
                // differ in the suggested file name and in the ImageKey passed on to
                // ExportInstructionTemplates.
                switch (nodeImageKey)
                {
                    case "ActionInstructions":
                        instructionTemplates = m_task.InstructionDescriptions;
                        suggestedFilename = string.Format(InstructionTemplateStrings.FILENAME_ACTION_INST, taskName);
                        break;
                    case "MoveInstructions":
                        instructionTemplates = m_task.InstructionDescriptions;
                        suggestedFilename = string.Format(InstructionTemplateStrings.FILENAME_MOVE_INST, taskName);
                        break;
                    case "ProcessDefinitions":
                        instructionTemplates = m_task.ProcessDefinitions;
                        suggestedFilename = string.Format(InstructionTemplateStrings.FILENAME_PROCESS_DEF, taskName);
                        break;
                    // Any other image key leaves the method before a dialog opens, so nothing is
                    // exported.
                    default:
                        return;
                }
            }

            ExtendedSaveFileDialog saveFileDialog = new ExtendedSaveFileDialog();
            saveFileDialog.Places = new FileDialogPlace[] {
                    new FileDialogPlace(AppConfiguration.GetDocumentFolder(FolderType.Documents,true)),
                    new FileDialogPlace(AppConfiguration.UserProjectDirectory),
                    new FileDialogPlace(Environment.SpecialFolder.Desktop),
                    new FileDialogPlace(Environment.SpecialFolder.MyDocuments),
                    new FileDialogPlace(Environment.SpecialFolder.MyComputer)};
            
            saveFileDialog.Filter = InstructionTemplateStrings.FILTER_TEMPLATES;
            saveFileDialog.DefaultExt = "xml";
            saveFileDialog.FileName = Path.Combine(
                    ImportExportHelper.LastUserTemplateDirectory ?? AppConfiguration.UserRobotStudioDirectory,
                    suggestedFilename);
            saveFileDialog.FileName = Path.Combine(
                    ImportExportHelper.LastUserTemplateDirectory ?? AppConfiguration.GetDocumentFolder(FolderType.Documents,true),
                    suggestedFilename);
            if (saveFileDialog.ShowDialog(UIEnvironment.MainWindow.Handle) != DialogResult.OK)
            {
                return;
            }
            // Import and export share this remembered folder, so either dialog opens where the
            // other last saved or loaded.
            ImportExportHelper.LastUserTemplateDirectory = Path.GetDirectoryName(saveFileDialog.FileName);
            // Exactly one of the two is used: the single project object when one was selected,
            // otherwise the group collection chosen above.
            object exportObject = templateDescriptionProjectObject;
            if (exportObject == null)
            {
                exportObject = instructionTemplates;
            }
            ImportExportHelper.ExportInstructionTemplates(exportObject, saveFileDialog.FileName, treeViewInstructionTemplate.SelectedNode.ImageKey);
        }

#endregion

#region Images/Icons and validation
        private void LoadImagesToImageList()
        {
            // The size is set before any image is added, because changing an ImageList's ImageSize
            // recreates its handle and drops images already in it.
            imageListTreeView.ImageSize = DpiSupport.SmallImageSize;

            // These keys must match the ImageKey values of tree nodes; ExportSelectedNodeObject
            // switches on three of them, so renaming a key means changing both places.
            imageListTreeView.Images.Add("InstructionTemplates", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeInstructionTemplates.png"));

            imageListTreeView.Images.Add("ActionInstructions", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeActionInstructions.png"));
            imageListTreeView.Images.Add("ActionInstructionDescription", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeActionInstructionDescription.png"));
            imageListTreeView.Images.Add("ActionInstructionTemplate", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeActionInstructionTemplate.png"));

            imageListTreeView.Images.Add("MoveInstructions", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeMoveInstructions.png"));
            imageListTreeView.Images.Add("MoveInstructionDescriptions", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeMoveInstructionDescriptions.png"));

            imageListTreeView.Images.Add("ProcessDefinitions", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeProcessDefinitions.png"));
            imageListTreeView.Images.Add("ProcessDefinition", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeProcessDefinition.png"));
            imageListTreeView.Images.Add("ProcessTemplate", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeProcessTemplate.png"));

            imageListTreeView.Images.Add("JointMoveInstructionTemplate", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeJointMoveInstructionTemplate.png"));
            imageListTreeView.Images.Add("LinearMoveInstructionTemplate", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeLinearMoveInstructionTemplate.png"));
            imageListTreeView.Images.Add("CircularMoveInstructionTemplate", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeCircularMoveInstructionTemplate.png"));

            imageListTreeView.Images.Add("JointMoveInstructionDescription", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeJointMoveInstructionDescription.png"));
            imageListTreeView.Images.Add("LinearMoveInstructionDescription", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeLinearMoveInstructionDescription.png"));
            imageListTreeView.Images.Add("CircularMoveInstructionDescription", new Bitmap(typeof(InstructionTemplatesControl), "Icons.NodeCircularMoveInstructionDescription.png"));

            // The error and warning images come from the system icons, not from embedded
            // resources.
            imageListTreeView.Images.Add("ErrorSymbol", SystemIcons.Error);
            imageListTreeView.Images.Add("WarningSymbol", SystemIcons.Warning);

            // Nodes without their own image show the root image, and using the same key for the
            // selected image keeps the icon from changing on selection.
            treeViewInstructionTemplate.ImageKey = "InstructionTemplates";
            treeViewInstructionTemplate.SelectedImageKey = treeViewInstructionTemplate.ImageKey;
        }

        private void buttonValidateTemplates_Click(object sender, EventArgs e)
        {
            ValidateTemplates(false);
        }

        private void ValidateTemplates(bool warnUser)
        {
            Cursor.Current = Cursors.WaitCursor;
            ThreadedProgressPane.StartProgressBar();
            // The validator gets the root node, so the tree must already hold at least one node,
            // which the constructor and RefreshTree ensure by filling it.
            bool result = TemplateValidator.TemplatesValid(m_task, treeViewInstructionTemplate.Nodes[0]);
            ThreadedProgressPane.StopProgressBar();
            Cursor.Current = Cursors.Default;
            // The outcome is always logged, as information when valid and as a warning when not;
            // only imports pass warnUser true, which adds a modal message.
            if (result == true)
            {
                Logger.AddMessage(new LogMessage(InstructionTemplateStrings.TEMPLATES_VALID));
            }
            else
            {
                Logger.AddMessage(new LogMessage(InstructionTemplateStrings.TEMPLATES_NOT_VALID, LogMessageSeverity.Warning));
                if (warnUser)
                {
                    ShellTaskDialog.ShowInfoMessage(InstructionTemplateStrings.TEMPLATES_NOT_VALID);
                }
            }
        }
#endregion
    }
}
