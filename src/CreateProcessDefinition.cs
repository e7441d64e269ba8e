/*
 * Builds a process definition from one to three move instruction descriptions taken from the Tags
 * of the nodes under the move descriptions tree node. Any change to either name box, the list
 * selection or a key release in the list reruns CheckUserInput, which keeps Create enabled only
 * while the selection and names are acceptable. On Create, each checked description becomes an
 * instruction template with default argument values; the templates go into one process template
 * inside a new process definition. That definition is added to the task and mirrored as a
 * definition node, a template node and one child node per instruction template.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.InstructionTemplates
{
	public class CreateProcessDefinition : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonCreate;
		private System.Windows.Forms.TextBox textBoxProcessDefinitionName;
		private System.Windows.Forms.Label labelInstructionDescriptions;
		private System.Windows.Forms.Label labelProcessDefinitionName;
		private System.Windows.Forms.TextBox textBoxProcessTemplateName;
		private System.Windows.Forms.Label labelProcessTemplateName;
		private System.Windows.Forms.CheckedListBox checkedListBoxInstructionDescriptions;
		
		private RsTask m_Task;
		private System.Windows.Forms.TreeView m_TreeViewInstructionTemplate;
		private System.Windows.Forms.TreeNode m_MoveInstructionDescriptionsNode;
		private System.Windows.Forms.TreeNode m_ProcessDefinitionsNode;
		
		public CreateProcessDefinition(RsTask task, TreeView treeViewInstructionTemplate, TreeNode moveInstructionDescriptionsNode, TreeNode processDefinitionsNode)
		{
			InitializeComponent();

			this.m_Task = task;
			this.m_TreeViewInstructionTemplate = treeViewInstructionTemplate;
			this.m_MoveInstructionDescriptionsNode = moveInstructionDescriptionsNode;
			this.m_ProcessDefinitionsNode = processDefinitionsNode;

			this.FillInstructionDescriptionListBox();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateProcessDefinition));
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonCreate = new System.Windows.Forms.Button();
			this.textBoxProcessDefinitionName = new System.Windows.Forms.TextBox();
			this.labelInstructionDescriptions = new System.Windows.Forms.Label();
			this.labelProcessDefinitionName = new System.Windows.Forms.Label();
			this.checkedListBoxInstructionDescriptions = new System.Windows.Forms.CheckedListBox();
			this.textBoxProcessTemplateName = new System.Windows.Forms.TextBox();
			this.labelProcessTemplateName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonCreate
			// 
			resources.ApplyResources(this.buttonCreate, "buttonCreate");
			this.buttonCreate.Name = "buttonCreate";
			this.buttonCreate.Click += new System.EventHandler(this.buttonCreate_Click);
			// 
			// textBoxProcessDefinitionName
			// 
			resources.ApplyResources(this.textBoxProcessDefinitionName, "textBoxProcessDefinitionName");
			this.textBoxProcessDefinitionName.Name = "textBoxProcessDefinitionName";
			this.textBoxProcessDefinitionName.TextChanged += new System.EventHandler(this.UserInput);
			// 
			// labelInstructionDescriptions
			// 
			resources.ApplyResources(this.labelInstructionDescriptions, "labelInstructionDescriptions");
			this.labelInstructionDescriptions.Name = "labelInstructionDescriptions";
			// 
			// labelProcessDefinitionName
			// 
			resources.ApplyResources(this.labelProcessDefinitionName, "labelProcessDefinitionName");
			this.labelProcessDefinitionName.Name = "labelProcessDefinitionName";
			// 
			// checkedListBoxInstructionDescriptions
			// 
			resources.ApplyResources(this.checkedListBoxInstructionDescriptions, "checkedListBoxInstructionDescriptions");
			this.checkedListBoxInstructionDescriptions.CheckOnClick = true;
			this.checkedListBoxInstructionDescriptions.Name = "checkedListBoxInstructionDescriptions";
			this.checkedListBoxInstructionDescriptions.SelectedIndexChanged += new System.EventHandler(this.UserInput);
			this.checkedListBoxInstructionDescriptions.KeyUp += new System.Windows.Forms.KeyEventHandler(this.UserInput);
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
			// CreateProcessDefinition
			// 
			this.AcceptButton = this.buttonCreate;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.buttonCancel;
			this.ControlBox = false;
			this.Controls.Add(this.textBoxProcessTemplateName);
			this.Controls.Add(this.textBoxProcessDefinitionName);
			this.Controls.Add(this.labelProcessTemplateName);
			this.Controls.Add(this.checkedListBoxInstructionDescriptions);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonCreate);
			this.Controls.Add(this.labelInstructionDescriptions);
			this.Controls.Add(this.labelProcessDefinitionName);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreateProcessDefinition";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		

		/// <summary>
		/// Create stays enabled only for one to three checked items with at most one each of Joint,
		/// Linear and Circular, valid characters and length in both names, and a process definition
		/// name unique within the task. For example, Joint plus Linear passes, while two Linear
		/// items fail. The process template name is checked for characters and length only, not for
		/// uniqueness.
		/// </summary>
		private void CheckUserInput()
		{
			// Disabling first means any failed check leaves Create off without needing an else
			// branch.
			this.buttonCreate.Enabled = false;
			if (this.checkedListBoxInstructionDescriptions.CheckedItems.Count >= 1 && this.checkedListBoxInstructionDescriptions.CheckedItems.Count <= 3)
			{
				int numberOfJoint = 0;
				int numberOfLinear = 0;
				int numberOfCircular = 0;
				foreach (RsMoveInstructionDescription instructionDescription in this.checkedListBoxInstructionDescriptions.CheckedItems)
				{
					if (instructionDescription.MotionType == MotionType.Joint)
					{
						numberOfJoint++;
					}
					if (instructionDescription.MotionType == MotionType.Linear)
					{
						numberOfLinear++;
					}
					if (instructionDescription.MotionType == MotionType.Circular)
					{
						numberOfCircular++;
					}
				}
				
				if (numberOfJoint <= 1 && numberOfLinear <= 1 && numberOfCircular <= 1)
				{
					if (NamingManager.ValidSignsAndLength(this.textBoxProcessDefinitionName.Text) && NamingManager.ValidSignsAndLength(this.textBoxProcessTemplateName.Text))
					{
						if(NamingManager.UniqueName(this.m_Task, typeof(RsProcessDefinition), this.textBoxProcessDefinitionName.Text))
						{
							this.buttonCreate.Enabled = true;
						}
					}
				}
			}
		}


		/// <summary>
		/// The list items are the description objects themselves, so CheckedItems later yields them
		/// directly for the motion type checks and template building.
		/// </summary>
		private void FillInstructionDescriptionListBox()
		{
			RsInstructionDescription instructionDescription = null;
			
			foreach (TreeNode node in this.m_MoveInstructionDescriptionsNode.Nodes)
			{
				instructionDescription = node.Tag as RsInstructionDescription;
				this.checkedListBoxInstructionDescriptions.Items.Add(instructionDescription);
			}
		}


		/// <summary>
		/// Delegates to GenericDeclarations for the default value of a parameter of the given data
		/// type in this task.
		/// </summary>
		private string GetDefaultValue(string instructionParameterDataType)
		{
			return GenericDeclarations.GetGenericDataDeclarationDefaultName(m_Task, instructionParameterDataType);
		}
		
		
		/// <summary>
		/// Each checked description fills the slot for its motion type, so a later description of
		/// the same type would replace an earlier one; CheckUserInput rules that out when this runs
		/// from the Create button. Unchecked types keep an empty name and a null template.
		/// </summary>
		public void CreateProcessDefinitionObject()
		{
			string jointMoveInstructionDescriptionName = "";
			string linearMoveInstructionDescriptionName = "";
			string circularMoveInstructionDescriptionName = "";
			
			RsInstructionTemplate jointMoveInstructionTemplate = null;
			RsInstructionTemplate linearMoveInstructionTemplate = null;
			RsInstructionTemplate circularMoveInstructionTemplate = null;
			
			foreach (RsMoveInstructionDescription instructionDescription in this.checkedListBoxInstructionDescriptions.CheckedItems)
			{
				RsInstructionArgument instructionArgument = null;
				if(instructionDescription.MotionType == MotionType.Joint)
				{
					jointMoveInstructionDescriptionName = instructionDescription.Name;
					jointMoveInstructionTemplate = new RsInstructionTemplate();
					jointMoveInstructionTemplate.Name = instructionDescription.Name;
					foreach (RsInstructionParameterGroup instructionParameterGroup in instructionDescription.InstructionParameterGroups)
					{
						foreach (RsInstructionParameter instructionParameter in instructionParameterGroup.InstructionParameters)
	                    {
							instructionArgument = new RsInstructionArgument(instructionParameter.Name, GetDefaultValue(instructionParameter.DataType));
			              	// Required parameters always get an enabled argument; an optional one
			              	// is enabled only when GetDefaultValue returned a non-empty value.
			              	instructionArgument.Enabled = !instructionParameter.Optional;
			              	if (instructionParameter.Optional)
			              	{
			              		if (!string.IsNullOrEmpty(instructionArgument.Value))
			              		{
			              			instructionArgument.Enabled = true;
			              		}
			              	}
			              	jointMoveInstructionTemplate.InstructionArguments.Add(instructionArgument);
	      		        }
					}
				}
				if(instructionDescription.MotionType == MotionType.Linear)
				{
					linearMoveInstructionDescriptionName = instructionDescription.Name;
					linearMoveInstructionTemplate = new RsInstructionTemplate();
					linearMoveInstructionTemplate.Name = instructionDescription.Name;
					foreach (RsInstructionParameterGroup instructionParameterGroup in instructionDescription.InstructionParameterGroups)
					{
						foreach (RsInstructionParameter instructionParameter in instructionParameterGroup.InstructionParameters)
	                    {
							instructionArgument = new RsInstructionArgument(instructionParameter.Name, GetDefaultValue(instructionParameter.DataType));
			              	instructionArgument.Enabled = !instructionParameter.Optional;
			              	if (instructionParameter.Optional)
			              	{
			              		if (!string.IsNullOrEmpty(instructionArgument.Value))
			              		{
			              			instructionArgument.Enabled = true;
			              		}
			              	}
			              	linearMoveInstructionTemplate.InstructionArguments.Add(instructionArgument);
	      		        }
					}
				}
				if(instructionDescription.MotionType == MotionType.Circular)
				{
					circularMoveInstructionDescriptionName = instructionDescription.Name;
					circularMoveInstructionTemplate = new RsInstructionTemplate();
					circularMoveInstructionTemplate.Name = instructionDescription.Name;
					foreach (RsInstructionParameterGroup instructionParameterGroup in instructionDescription.InstructionParameterGroups)
					{
						foreach (RsInstructionParameter instructionParameter in instructionParameterGroup.InstructionParameters)
	                    {
							instructionArgument = new RsInstructionArgument(instructionParameter.Name, GetDefaultValue(instructionParameter.DataType));
			              	instructionArgument.Enabled = !instructionParameter.Optional;
			              	if (instructionParameter.Optional)
			              	{
			              		if (!string.IsNullOrEmpty(instructionArgument.Value))
			              		{
			              			instructionArgument.Enabled = true;
			              		}
			              	}
			              	circularMoveInstructionTemplate.InstructionArguments.Add(instructionArgument);
	      		        }
					}
				}
			}
			
			// Receives the three description names, with an empty string for every motion type
			// that was not checked.
			RsProcessDefinition processDefinition = new RsProcessDefinition(jointMoveInstructionDescriptionName,
			                                                            		linearMoveInstructionDescriptionName,
			                                                            		circularMoveInstructionDescriptionName);
			processDefinition.Name = this.textBoxProcessDefinitionName.Text;
			
			RsProcessTemplate processTemplate = new RsProcessTemplate(jointMoveInstructionTemplate, linearMoveInstructionTemplate, circularMoveInstructionTemplate);
								
			processTemplate.Name = this.textBoxProcessTemplateName.Text;
			processDefinition.ProcessTemplates.Add(processTemplate);
			
			// The active motion type follows the priority Joint, then Linear, then Circular; for
			// example, checking Linear and Circular makes Linear active. Any is reached only when
			// nothing was checked, which the Create button's checks prevent.
			if (jointMoveInstructionTemplate != null)
			{
				processTemplate.ActiveMotionType = MotionType.Joint;
			}
			
			else if (linearMoveInstructionTemplate != null)
			{
				processTemplate.ActiveMotionType = MotionType.Linear;
			}
			
			else if (circularMoveInstructionTemplate != null)
			{
				processTemplate.ActiveMotionType = MotionType.Circular;
			}
			else
			{
				processTemplate.ActiveMotionType = MotionType.Any;
			}
			
			// The definition is added to the task before the tree nodes that mirror it are built.
			this.m_Task.ProcessDefinitions.Add(processDefinition);
			    
			TreeNode processDefinitionNode = new TreeNodeEx(processDefinition.Name, "ProcessDefinition");
			processDefinitionNode.Tag = processDefinition;
			this.m_ProcessDefinitionsNode.Nodes.Add(processDefinitionNode);
			
			TreeNode processTemplateNode = new TreeNodeEx(processTemplate.Name, "ProcessTemplate");
			processTemplateNode.Tag = processTemplate;
			processDefinitionNode.Nodes.Add(processTemplateNode);
			
			// Nodes are added in Joint, Linear, Circular order and each one sets SelectedNode, so
			// the last one added ends up selected; with Joint and Circular checked, the circular
			// template node is selected.
			TreeNode instructionTemplateNode = null;
			if (jointMoveInstructionTemplate != null)
			{
				instructionTemplateNode = new TreeNodeEx(jointMoveInstructionTemplate.Name, "JointMoveInstructionTemplate");
				instructionTemplateNode.Tag = jointMoveInstructionTemplate;
				processTemplateNode.Nodes.Add(instructionTemplateNode);
				this.m_TreeViewInstructionTemplate.SelectedNode = instructionTemplateNode;
			}
			
			if (linearMoveInstructionTemplate != null)
			{
				instructionTemplateNode = new TreeNodeEx(linearMoveInstructionTemplate.Name, "LinearMoveInstructionTemplate");
				instructionTemplateNode.Tag = linearMoveInstructionTemplate;
				processTemplateNode.Nodes.Add(instructionTemplateNode);
				this.m_TreeViewInstructionTemplate.SelectedNode = instructionTemplateNode;
			}
			
			if (circularMoveInstructionTemplate != null)
			{
				instructionTemplateNode = new TreeNodeEx(circularMoveInstructionTemplate.Name, "CircularMoveInstructionTemplate");
				instructionTemplateNode.Tag = circularMoveInstructionTemplate;
				processTemplateNode.Nodes.Add(instructionTemplateNode);
				this.m_TreeViewInstructionTemplate.SelectedNode = instructionTemplateNode;
			}
		}


		private void buttonCreate_Click(object sender, System.EventArgs e)
		{
			this.CreateProcessDefinitionObject();
			this.Close();
		}


		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void UserInput(object sender, System.EventArgs e)
		{
			this.CheckUserInput();
		}

		/// <summary>
		/// A second overload is needed because KeyUp requires a KeyEventHandler signature; it also
		/// catches check toggles made from the keyboard.
		/// </summary>
		private void UserInput(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.CheckUserInput();
		}
			
	}
}
