/*
 * Shows a small fixed dialog that asks for a name and adds a new process template to a given
 * process definition. Every edit of the name box revalidates the text and turns the create button
 * on or off. Pressing create copies the definition's first process template under the new name
 * into that definition, mirrors it as nodes under the supplied tree node, and then closes the
 * dialog.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.InstructionTemplates
{
	public class CreateProcessTemplate : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonCreate;
		private System.Windows.Forms.TextBox textBoxProcessTemplateName;
		private System.Windows.Forms.Label labelProcessTemplateName;

		/// <summary>
		/// The definition, tree view and node given to the constructor are the shared state that
		/// CreateProcessTemplateObject writes to.
		/// </summary>
		private RsProcessDefinition m_SelectedProcessDefinition;
		private System.Windows.Forms.TreeView m_TreeViewInstructionTemplate;
		private System.Windows.Forms.TreeNode m_NodeSelectedProcessDefinition;

		/// <summary>
		/// Controls are built and the references stored only when a process definition is given;
		/// with null, InitializeComponent is skipped and every control field stays null.
		/// </summary>
		public CreateProcessTemplate(RsProcessDefinition selectedProcessDefinition, System.Windows.Forms.TreeView treeViewInstructionTemplate, System.Windows.Forms.TreeNode nodeSelectedProcessDefinition)
		{
			if(selectedProcessDefinition != null)
			{
				InitializeComponent();
                m_SelectedProcessDefinition = selectedProcessDefinition;
				m_TreeViewInstructionTemplate = treeViewInstructionTemplate;
				m_NodeSelectedProcessDefinition = nodeSelectedProcessDefinition;
			}
		}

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

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateProcessTemplate));
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonCreate = new System.Windows.Forms.Button();
			this.textBoxProcessTemplateName = new System.Windows.Forms.TextBox();
			this.labelProcessTemplateName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonCreate
			// 
			resources.ApplyResources(this.buttonCreate, "buttonCreate");
			this.buttonCreate.Name = "buttonCreate";
			this.buttonCreate.Click += new System.EventHandler(this.buttonCreate_Click);
			// 
			// textBoxProcessTemplateName
			// 
			resources.ApplyResources(this.textBoxProcessTemplateName, "textBoxProcessTemplateName");
			this.textBoxProcessTemplateName.Name = "textBoxProcessTemplateName";
			this.textBoxProcessTemplateName.TextChanged += new System.EventHandler(this.UserInput);
			// 
			// labelProcessTemplateName
			// 
			resources.ApplyResources(this.labelProcessTemplateName, "labelProcessTemplateName");
			this.labelProcessTemplateName.Name = "labelProcessTemplateName";
			// 
			// CreateProcessTemplate
			// 
			this.AcceptButton = this.buttonCreate;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.buttonCancel;
			this.ControlBox = false;
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonCreate);
			this.Controls.Add(this.textBoxProcessTemplateName);
			this.Controls.Add(this.labelProcessTemplateName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreateProcessTemplate";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// Create is enabled only when both NamingManager checks on the current text return true,
		/// so the button follows every keystroke. A name that fails the UniqueName check against
		/// the selected definition keeps it disabled.
		/// </summary>
		private void CheckUserInput()
		{
			if(NamingManager.ValidSignsAndLength(this.textBoxProcessTemplateName.Text) && NamingManager.UniqueName(m_SelectedProcessDefinition, this.textBoxProcessTemplateName.Text))
			{
				this.buttonCreate.Enabled = true;
			}
			else
			{
				this.buttonCreate.Enabled = false;
			}
		}

		/// <summary>
		/// Builds the new template as a copy of the definition's first existing template. With an
		/// empty template list nothing is added, and the dialog still closes.
		/// </summary>
		private void CreateProcessTemplateObject(string processTemplateName)
		{
			if(m_SelectedProcessDefinition.ProcessTemplates.Count > 0)
			{
				//Get the first process template available.
				RsProcessTemplate selectedProcessTemplate = m_SelectedProcessDefinition.ProcessTemplates[0];

				// These stay null when the source has no instruction template for that motion
				// type, and the null is passed on to the new process template as is.
				RsInstructionTemplate moveAbsJInstructionTemplate = null;
				RsInstructionTemplate moveLInstructionTemplate = null;
				RsInstructionTemplate moveCInstructionTemplate = null;

				// The copy is a new instruction template holding new argument objects that carry
				// over each argument's name, value and enabled flag. The same steps repeat for
				// linear and circular below.
				RsInstructionTemplate MoveAbsJTemplate = selectedProcessTemplate.GetTemplate(MotionType.Joint);
				if(MoveAbsJTemplate != null)
				{
					moveAbsJInstructionTemplate = new RsInstructionTemplate();
					moveAbsJInstructionTemplate.Name = MoveAbsJTemplate.Name;
					foreach(RsInstructionArgument iArgument in MoveAbsJTemplate.InstructionArguments)
					{
						RsInstructionArgument argument = new RsInstructionArgument(iArgument.Name, iArgument.Value);
						argument.Enabled = iArgument.Enabled;
						moveAbsJInstructionTemplate.InstructionArguments.Add(argument);
					}
				}

				RsInstructionTemplate MoveLTemplate = selectedProcessTemplate.GetTemplate(MotionType.Linear);
				if(MoveLTemplate != null)
				{
					moveLInstructionTemplate = new RsInstructionTemplate();
					moveLInstructionTemplate.Name = MoveLTemplate.Name;
					foreach(RsInstructionArgument iArgument in MoveLTemplate.InstructionArguments)
					{
						RsInstructionArgument argument = new RsInstructionArgument(iArgument.Name, iArgument.Value);
						argument.Enabled = iArgument.Enabled;
						moveLInstructionTemplate.InstructionArguments.Add(argument);
					}
				}

				RsInstructionTemplate MoveCTemplate = selectedProcessTemplate.GetTemplate(MotionType.Circular);
				if(MoveCTemplate != null)
				{
					moveCInstructionTemplate = new RsInstructionTemplate();
					moveCInstructionTemplate.Name = MoveCTemplate.Name;
					foreach(RsInstructionArgument iArgument in MoveCTemplate.InstructionArguments)
					{
						RsInstructionArgument argument = new RsInstructionArgument(iArgument.Name, iArgument.Value);
						argument.Enabled = iArgument.Enabled;
						moveCInstructionTemplate.InstructionArguments.Add(argument);
					}
				}

				RsProcessTemplate newProcessTemplate = new RsProcessTemplate(moveAbsJInstructionTemplate, moveLInstructionTemplate, moveCInstructionTemplate);
				newProcessTemplate.Name = processTemplateName;
				newProcessTemplate.ActiveMotionType = selectedProcessTemplate.ActiveMotionType;
                m_SelectedProcessDefinition.ProcessTemplates.Add(newProcessTemplate);

				//Treeview is updated
				TreeNode newProcessTemplateNode = new TreeNodeEx(newProcessTemplate.Name, "ProcessTemplate");
				newProcessTemplateNode.Tag = newProcessTemplate;
				m_NodeSelectedProcessDefinition.Nodes.Add(newProcessTemplateNode);

				// Each present instruction template gets a child node and is made the selected
				// node in turn. After all three, the last one added stays selected: circular if it
				// exists, else linear, else joint.
				if(moveAbsJInstructionTemplate != null)
				{
					TreeNode moveAbsJInstructionTemplateNode = new TreeNodeEx(moveAbsJInstructionTemplate.Name, "JointMoveInstructionTemplate");
					moveAbsJInstructionTemplateNode.Tag = moveAbsJInstructionTemplate;
					newProcessTemplateNode.Nodes.Add(moveAbsJInstructionTemplateNode);
					m_TreeViewInstructionTemplate.SelectedNode = moveAbsJInstructionTemplateNode;
				}
				if(moveLInstructionTemplate != null)
				{
					TreeNode moveLInstructionTemplateNode = new TreeNodeEx(moveLInstructionTemplate.Name, "LinearMoveInstructionTemplate");
					moveLInstructionTemplateNode.Tag = moveLInstructionTemplate;
					newProcessTemplateNode.Nodes.Add(moveLInstructionTemplateNode);
					m_TreeViewInstructionTemplate.SelectedNode = moveLInstructionTemplateNode;
				}
				if(moveCInstructionTemplate != null)
				{
					TreeNode moveCInstructionTemplateNode = new TreeNodeEx(moveCInstructionTemplate.Name, "CircularMoveInstructionTemplate");
					moveCInstructionTemplateNode.Tag = moveCInstructionTemplate;
					newProcessTemplateNode.Nodes.Add(moveCInstructionTemplateNode);
					m_TreeViewInstructionTemplate.SelectedNode = moveCInstructionTemplateNode;
				}
			}
		}

		/// <summary>
		/// Close runs whether or not a template was added.
		/// </summary>
		private void buttonCreate_Click(object sender, System.EventArgs e)
		{
			CreateProcessTemplateObject(this.textBoxProcessTemplateName.Text);
			this.Close();
		}

		/// <summary>
		/// The button's DialogResult is Cancel, and the dialog closes without touching the
		/// definition or the tree.
		/// </summary>
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void UserInput(object sender, System.EventArgs e)
		{
			CheckUserInput();
		}
    }
}
