/*
 * Renames the object held in a templates tree node's Tag, which can be an action or move
 * instruction description, an instruction template, a process definition or a process template.
 * Every change of the text box reruns CheckUserInput. That check enables the Rename button only
 * when the name passes the sign and length check and the uniqueness check for that object's kind.
 * Clicking Rename calls RenameNode, which sets the object's Name and the node's Text and Name to
 * the same string. Renaming a move description also renames the instruction templates and tree
 * nodes that carry its old name, in the same way as the properties dialog.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using ABB.Robotics;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ValleTia.InstructionTemplates
{
	/// <summary>
	/// Dialog for renaming items in the templates tree.
	/// </summary>
	public class Rename : System.Windows.Forms.Form
    {
		private System.ComponentModel.Container components;
        private Button buttonCancel;
        private Button buttonRename;
        private Label labelNewName;
        private TextBox textBoxNewName;
        /// <summary>
        /// Node being renamed; the type of its Tag decides which validation and rename branch
        /// applies.
        /// </summary>
        private TreeNode m_NodeSelectedObject;
        /// <summary>
        /// Root of the process definition nodes, searched three levels deep when a move description
        /// is renamed.
        /// </summary>
        private TreeNode m_NodeProcessDefinitions;

		internal Rename(TreeNode nodeSelectedObject, TreeNode nodeProcessDefinitions)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            m_NodeSelectedObject = nodeSelectedObject;
            m_NodeProcessDefinitions = nodeProcessDefinitions;
            // Prefilling raises TextChanged, so CheckUserInput runs now. The fields are set first
            // because that check reads m_NodeSelectedObject.
            textBoxNewName.Text = m_NodeSelectedObject.Text;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Rename));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonRename = new System.Windows.Forms.Button();
            this.textBoxNewName = new System.Windows.Forms.TextBox();
            this.labelNewName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonRename
            // 
            resources.ApplyResources(this.buttonRename, "buttonRename");
            this.buttonRename.Name = "buttonRename";
            this.buttonRename.Click += new System.EventHandler(this.buttonRename_Click);
            // 
            // textBoxNewName
            // 
            resources.ApplyResources(this.textBoxNewName, "textBoxNewName");
            this.textBoxNewName.Name = "textBoxNewName";
            this.textBoxNewName.TextChanged += new System.EventHandler(this.textBoxNewName_TextChanged);
            // 
            // labelNewName
            // 
            resources.ApplyResources(this.labelNewName, "labelNewName");
            this.labelNewName.Name = "labelNewName";
            // 
            // Rename
            // 
            this.AcceptButton = this.buttonRename;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonCancel;
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonRename);
            this.Controls.Add(this.textBoxNewName);
            this.Controls.Add(this.labelNewName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Rename";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
        
        // Rename the selected node in the treeview and the object it holds.
        private void RenameNode(string newName)
        {
            // An empty or null name returns without changing the object or the node.
            if (!string.IsNullOrEmpty(newName))
            {

                RsActionInstructionDescription actionDescription = m_NodeSelectedObject.Tag as RsActionInstructionDescription;
                if (null != actionDescription)
                {
                    actionDescription.Name = newName;
                    m_NodeSelectedObject.Text = newName;
                    m_NodeSelectedObject.Name = newName;
                }

                // An instruction template is renamed on its own; the change does not spread to
                // descriptions or other nodes.
                RsInstructionTemplate instructionTemplate = m_NodeSelectedObject.Tag as RsInstructionTemplate;
                if (null != instructionTemplate)
                {
                    instructionTemplate.Name = newName;
                    m_NodeSelectedObject.Text = newName;
                    m_NodeSelectedObject.Name = newName;
                }
                RsMoveInstructionDescription moveDescription = m_NodeSelectedObject.Tag as RsMoveInstructionDescription;
                if (null != moveDescription)
                {
                    // In each motion type slot except All, the parent task's templates are matched
                    // against the description's current name and renamed. For example, a template
                    // named "MyMove" follows the description to its new name.
                    RsTask task = moveDescription.Parent as RsTask;
                    foreach (RsProcessDefinition processDefinition in task.ProcessDefinitions)
                    {
                        foreach (RsProcessTemplate processTemplate in processDefinition.ProcessTemplates)
                        {
                            foreach (MotionType motionType in Enum.GetValues(typeof(MotionType)))
                            {
                                if (motionType == MotionType.All)
                                    continue;

                                RsInstructionTemplate instTemplate = processTemplate.GetTemplate(motionType);
                                if (null != instTemplate && moveDescription.Name == instTemplate.Name)
                                {
                                    instTemplate.Name = newName;
                                }
                            }
                        }
                    }

                    // Nodes three levels below the process definitions node whose Text equals the
                    // old name get the new Text and Name.
                    foreach (TreeNode processDefinitionNode in m_NodeProcessDefinitions.Nodes)
                    {
                        foreach (TreeNode processTemplatesNode in processDefinitionNode.Nodes)
                        {
                            foreach (TreeNode instructionTemplateNode in processTemplatesNode.Nodes)
                            {
                                if (instructionTemplateNode.Text == moveDescription.Name)
                                {
                                    instructionTemplateNode.Text = newName;
                                    instructionTemplateNode.Name = newName;
                                }
                            }
                        }
                    }

                    // Set after both loops, because they compare against moveDescription.Name as
                    // the old name.
                    moveDescription.Name = newName;
                    m_NodeSelectedObject.Text = newName;
                    m_NodeSelectedObject.Name = newName;
                }

                RsProcessDefinition processDefinitionItem = m_NodeSelectedObject.Tag as RsProcessDefinition;
                if (null != processDefinitionItem)
                {
                    processDefinitionItem.Name = newName;
                    m_NodeSelectedObject.Text = newName;
                    m_NodeSelectedObject.Name = newName;
                }

                RsProcessTemplate processTemplateItem = m_NodeSelectedObject.Tag as RsProcessTemplate;
                if (null != processTemplateItem)
                {
                    processTemplateItem.Name = newName;
                    m_NodeSelectedObject.Text = newName;
                    m_NodeSelectedObject.Name = newName;
                }
            }
        }

        // Check if values in dialog are valid.
        // If not valid -> disable the OK button, so no bad values can be set.
        private void CheckUserInput()
        {
            // Disabled first, since each branch below can only enable it. A tag of any unlisted
            // type leaves it disabled.
            this.buttonRename.Enabled = false;
            string newName = this.textBoxNewName.Text;
            if (NamingManager.ValidSignsAndLength(newName))
            {
                RsActionInstructionDescription actionDescription = m_NodeSelectedObject.Tag as RsActionInstructionDescription;
                if (null != actionDescription)
                {
                    RsTask parent = actionDescription.Parent as RsTask;
            // Unlike the properties dialog, the current name gets no exemption here, so it must
            // pass UniqueName like any other name. Descriptions also need a valid RAPID name.
            if (NamingManager.UniqueName(parent, typeof(RsActionInstructionDescription), newName) && RsTask.IsValidRapidName(newName))
            {
                        this.buttonRename.Enabled = true;
                    }
                }

                RsInstructionTemplate instructionTemplate = m_NodeSelectedObject.Tag as RsInstructionTemplate;
                // Instruction and process templates are checked for uniqueness only within their
                // own Parent, and they skip the RAPID name check.
                if (null != instructionTemplate && NamingManager.UniqueName(instructionTemplate.Parent, newName))
                {
                    this.buttonRename.Enabled = true;
                }

                RsMoveInstructionDescription moveDescription = m_NodeSelectedObject.Tag as RsMoveInstructionDescription;
                if (null != moveDescription)
                {
                    RsTask parent = moveDescription.Parent as RsTask;
                    if (NamingManager.UniqueName(parent, typeof(RsMoveInstructionDescription), newName) && RsTask.IsValidRapidName(newName))
                    {
                        this.buttonRename.Enabled = true;
                    }
                }

                RsProcessDefinition processDefinition = m_NodeSelectedObject.Tag as RsProcessDefinition;
                if (null != processDefinition)
                {
                    RsTask parent = processDefinition.Parent as RsTask;
                    // Process definitions are checked for uniqueness among process definitions in
                    // the parent task, without the RAPID name check.
                    if (NamingManager.UniqueName(parent, typeof(RsProcessDefinition), newName))
                    {
                        this.buttonRename.Enabled = true;
                    }
                }

                RsProcessTemplate processTemplateItem = m_NodeSelectedObject.Tag as RsProcessTemplate;
                if (null != processTemplateItem && NamingManager.UniqueName(processTemplateItem.Parent, newName))
                {
                    this.buttonRename.Enabled = true;
                }
            }
        }

        #region Dialog Events
        private void buttonRename_Click(object sender, EventArgs e)
        {
            // Changes are applied directly before closing, so the caller does not need the dialog
            // result.
            RenameNode(textBoxNewName.Text);
            this.Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void textBoxNewName_TextChanged(object sender, System.EventArgs e)
        {
            // Runs on every text change, so the button state tracks the current text.
            CheckUserInput();
        }
        #endregion
    }
}
