/*
 * Dialog that asks for a name and adds an empty action instruction template to a given action
 * instruction description, mirroring it as a child node in a tree view. The name box's TextChanged
 * handler enables Create only when NamingManager accepts the text; Create builds the template,
 * adds and selects its tree node under the chosen node, then closes.
 */
using System;
using System.Windows.Forms;

using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.InstructionTemplates
{
    public partial class CreateActionInstructionTemplate : Form
    {

        private ABB.Robotics.RobotStudio.Stations.RsActionInstructionDescription m_ActionInstructionDescription ;
        private System.Windows.Forms.TreeView m_TreeViewInstructionTemplate ;
        private TreeNode m_SelectedNode;

        /// <summary>
        /// The description, tree view and node are kept for CreateInstructionTemplate, which adds
        /// to the description and to the node's children, so selectedNode must not be null when
        /// Create is clicked.
        /// </summary>
        public CreateActionInstructionTemplate(RsActionInstructionDescription actionInstructionDescription, TreeView treeViewInstructionTemplate, TreeNode selectedNode)
        {
            InitializeComponent();
            m_ActionInstructionDescription = actionInstructionDescription;
            m_TreeViewInstructionTemplate = treeViewInstructionTemplate;
            m_SelectedNode = selectedNode;
        }

        private void CreateInstructionTemplate(string instructionTemplateName)
        {
            RsInstructionTemplate instructionTemplate;
            RsInstructionArgument instructionArgument;
            TreeNode instructionTemplateNode;

            instructionTemplate = new RsInstructionTemplate();
            instructionTemplate.Name = instructionTemplateName;

            foreach (RsInstructionParameterGroup instructionParameterGroup in m_ActionInstructionDescription.InstructionParameterGroups)
            {
                foreach (RsInstructionParameter instructionParameter in instructionParameterGroup.InstructionParameters)
                {
                    // Every parameter of every group gets one enabled argument with an empty
                    // value, so alternatives within a group appear as separate arguments.
                    instructionArgument = new RsInstructionArgument(instructionParameter.Name, "");
                    instructionArgument.Enabled = true;
                    instructionTemplate.InstructionArguments.Add(instructionArgument);
                }
            }

            m_ActionInstructionDescription.InstructionTemplates.Add(instructionTemplate);

            // Add a new node to the tree view
            instructionTemplateNode = new TreeNodeEx(instructionTemplate.Name, "ActionInstructionTemplate");
            // The Tag carries the template object, so the node leads back to the template it
            // shows.
            instructionTemplateNode.Tag = instructionTemplate;
            m_SelectedNode.Nodes.Add(instructionTemplateNode);
            m_TreeViewInstructionTemplate.SelectedNode = instructionTemplateNode;

        }

        private void buttonCreate_Click(object sender, System.EventArgs e)
        {
            // Create an instruction template
            CreateInstructionTemplate(this.textBoxActionInstructionTemplateName.Text);

            Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs on every edit, so Create always reflects the current text; the description is
        /// passed so the name can be checked against it as well as for allowed signs and length.
        /// </summary>
        private void textBoxActionInstructionTemplateName_TextChanged(object sender, System.EventArgs e)
        {
            // Ensure no illegal signs etc
            if (NamingManager.ValidSignsAndLength(this.textBoxActionInstructionTemplateName.Text) &&
                NamingManager.UniqueName(this.m_ActionInstructionDescription, this.textBoxActionInstructionTemplateName.Text))
            {
                this.buttonCreate.Enabled = true;
            }
            else
            {
                this.buttonCreate.Enabled = false;
            }

        }
    }

}
