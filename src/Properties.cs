/*
 * Shows and edits the name, information text and, for move instructions, the brush flag of the
 * action or move instruction description stored in a tree node's Tag. The constructor copies the
 * description into the controls. Every edit of the name or information text reruns CheckUserInput,
 * which enables OK only for an acceptable name. OK writes the values back through SaveValues. A
 * move description's new name is also pushed to the instruction templates in its task and to the
 * nodes under the process definitions node that carry its old name, so those names stay equal.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using ABB.Robotics;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ValleTia.InstructionTemplates
{
    /// <summary>
    /// Dialog for viewing properties of items in the templates tree.
    /// </summary>
    public class Properties : System.Windows.Forms.Form
    {
        private System.ComponentModel.Container components;
        private Button buttonCancel;
        private TextBox textBoxInformationText;
        private Label labelInformationText;
        private Label labelMotionType;
        private TextBox textBoxName;
        private Label labelName;
        private Button buttonOK;
        /// <summary>
        /// Node whose Tag holds the description being edited; its Text is updated with the saved
        /// name.
        /// </summary>
        private TreeNode m_SelectedTreeNode;
        private TextBox textBoxMotionType;
        private CheckBox checkBoxBrush;
        /// <summary>
        /// Root of the process definition nodes. SaveValues walks three levels below it
        /// (definition, template, instruction template) to rename the nodes that show a move
        /// description's old name.
        /// </summary>
        private TreeNode m_NodeProcessDefinitions;

        public Properties(TreeNode selectedTreeNode, TreeNode nodeProcessDefinitions)
        {
            InitializeComponent();
            m_SelectedTreeNode = selectedTreeNode;
            m_NodeProcessDefinitions = nodeProcessDefinitions;
            // Runs after both fields are set, because writing the text boxes raises TextChanged
            // and so runs CheckUserInput, which reads m_SelectedTreeNode.
            InitializeDialogControls();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Properties));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.textBoxInformationText = new System.Windows.Forms.TextBox();
            this.labelInformationText = new System.Windows.Forms.Label();
            this.labelMotionType = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.textBoxMotionType = new System.Windows.Forms.TextBox();
            this.checkBoxBrush = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // textBoxInformationText
            // 
            resources.ApplyResources(this.textBoxInformationText, "textBoxInformationText");
            this.textBoxInformationText.Name = "textBoxInformationText";
            this.textBoxInformationText.TextChanged += new System.EventHandler(this.UserInput);
            // 
            // labelInformationText
            // 
            resources.ApplyResources(this.labelInformationText, "labelInformationText");
            this.labelInformationText.Name = "labelInformationText";
            // 
            // labelMotionType
            // 
            resources.ApplyResources(this.labelMotionType, "labelMotionType");
            this.labelMotionType.Name = "labelMotionType";
            // 
            // textBoxName
            // 
            resources.ApplyResources(this.textBoxName, "textBoxName");
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.TextChanged += new System.EventHandler(this.UserInput);
            // 
            // labelName
            // 
            resources.ApplyResources(this.labelName, "labelName");
            this.labelName.Name = "labelName";
            // 
            // textBoxMotionType
            // 
            resources.ApplyResources(this.textBoxMotionType, "textBoxMotionType");
            this.textBoxMotionType.Name = "textBoxMotionType";
            this.textBoxMotionType.ReadOnly = true;
            // 
            // checkBoxBrush
            // 
            resources.ApplyResources(this.checkBoxBrush, "checkBoxBrush");
            this.checkBoxBrush.Name = "checkBoxBrush";
            this.checkBoxBrush.UseVisualStyleBackColor = true;
            this.checkBoxBrush.Visible = false;
            // 
            // Properties
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonCancel;
            this.ControlBox = false;
            this.Controls.Add(this.checkBoxBrush);
            this.Controls.Add(this.textBoxMotionType);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.textBoxInformationText);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelInformationText);
            this.Controls.Add(this.labelMotionType);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Properties";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        // Read values from selected node and set it in dialog box's controls.
        private void InitializeDialogControls()
        {
            // A tag of any other type matches neither branch and leaves the controls empty.
            RsActionInstructionDescription actionDescription = m_SelectedTreeNode.Tag as RsActionInstructionDescription;
            if (null != actionDescription)
            {
                textBoxName.Text = actionDescription.Name;
                // Action descriptions have no motion type, so those controls are hidden and the
                // name row is given the information text row's size.
                labelMotionType.Visible = false;
                textBoxMotionType.Visible = false;
                // Resize controls
                labelName.Size = this.labelInformationText.Size;
                textBoxName.Size = this.textBoxInformationText.Size;
                textBoxInformationText.Text = actionDescription.InformationText;
            }

            RsMoveInstructionDescription moveDescription = m_SelectedTreeNode.Tag as RsMoveInstructionDescription;
            if (null != moveDescription)
            {
                textBoxName.Text = moveDescription.Name;
                textBoxMotionType.Text = moveDescription.MotionType.ToString();
                textBoxInformationText.Text = moveDescription.InformationText;
                // The brush checkbox starts hidden and is shown only for move descriptions.
                this.checkBoxBrush.Visible = true;
                checkBoxBrush.Checked = moveDescription.UseBrush;
            }
        }

        // Check if values in dialog are valid.
        // If not valid -> disable the ok button, so no bad values can be set.
        private void CheckUserInput()
        {
            // Starts disabled, and only a passing branch re-enables it. The name must pass the
            // sign and length check, be the description's own name or unique among descriptions of
            // the same type in the parent task, and be a valid RAPID name.
            this.buttonOK.Enabled = false;
            string newName = this.textBoxName.Text;
            if (NamingManager.ValidSignsAndLength(newName))
            {
                RsActionInstructionDescription actionDescription = m_SelectedTreeNode.Tag as RsActionInstructionDescription;
                if (null != actionDescription)
                {
                    RsTask parent = actionDescription.Parent as RsTask;
                    // Keeping the current name counts as valid, so an edit of only the information
                    // text still allows OK.
                    if ((newName == actionDescription.Name || NamingManager.UniqueName(parent, typeof(RsActionInstructionDescription), newName)) && RsTask.IsValidRapidName(newName))
                    {
                        this.buttonOK.Enabled = true;
                    }
                }

                RsMoveInstructionDescription moveDescription = m_SelectedTreeNode.Tag as RsMoveInstructionDescription;
                if (null != moveDescription)
                {
                    RsTask parent = moveDescription.Parent as RsTask;
                    if ((newName == moveDescription.Name || NamingManager.UniqueName(parent, typeof(RsMoveInstructionDescription), newName)) && RsTask.IsValidRapidName(newName))
                    {
                        this.buttonOK.Enabled = true;
                    }
                }
            }
        }

        // Save settings.
        private void SaveValues()
        {
            RsActionInstructionDescription actionDescription = m_SelectedTreeNode.Tag as RsActionInstructionDescription;
            if (null != actionDescription)
            {
                actionDescription.Name = textBoxName.Text;
                m_SelectedTreeNode.Text = textBoxName.Text;
                actionDescription.InformationText = textBoxInformationText.Text;
            }

            RsMoveInstructionDescription moveDescription = m_SelectedTreeNode.Tag as RsMoveInstructionDescription;
            if (null != moveDescription)
            {
                // Templates refer to the description by name. Every motion type slot of every
                // process template in the parent task is checked, and a template named like the
                // description, for example "MyMove", gets the new name.
                RsTask task = moveDescription.Parent as RsTask;
                foreach (RsProcessDefinition processDefinition in task.ProcessDefinitions)
                {
                    foreach (RsProcessTemplate processTemplate in processDefinition.ProcessTemplates)
                    {
                        foreach (MotionType motionType in Enum.GetValues(typeof(MotionType)))
                        {
                            // MotionType.All is skipped, so only the individual motion types are
                            // passed to GetTemplate.
                            if (motionType == MotionType.All)
                                continue;

                            RsInstructionTemplate instructionTemplate = processTemplate.GetTemplate(motionType);
                            if (null != instructionTemplate && moveDescription.Name == instructionTemplate.Name)
                            {
                                instructionTemplate.Name = textBoxName.Text;
                            }
                        }
                    }
                }

                // Tree nodes are matched by their displayed text against the old name. Name is set
                // as well, so key-based lookups find the renamed node.
                foreach (TreeNode processDefinitionNode in m_NodeProcessDefinitions.Nodes)
                {
                    foreach (TreeNode processTemplatesNode in processDefinitionNode.Nodes)
                    {
                        foreach (TreeNode instructionTemplateNode in processTemplatesNode.Nodes)
                        {
                            if (instructionTemplateNode.Text == moveDescription.Name)
                            {
                                instructionTemplateNode.Text = textBoxName.Text;
                                instructionTemplateNode.Name = instructionTemplateNode.Text;
                            }
                        }
                    }
                }

                // The description is renamed last, because both loops above use
                // moveDescription.Name as the old name to match.
                moveDescription.Name = textBoxName.Text;
                m_SelectedTreeNode.Text = textBoxName.Text;
                m_SelectedTreeNode.Name = m_SelectedTreeNode.Text;
                moveDescription.InformationText = textBoxInformationText.Text;
                moveDescription.UseBrush = checkBoxBrush.Checked;
            }
        }

        /*Dialog events*/
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Values are written straight to the objects and the tree before closing, so nothing
            // depends on the dialog result.
            SaveValues();
            this.Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void UserInput(object sender, EventArgs e)
        {
            // Both text boxes share this handler, so changing either one revalidates the name.
            CheckUserInput();
        }
    }
}
