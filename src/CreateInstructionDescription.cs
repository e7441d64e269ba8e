/*
 * Lets the user pick an instruction description returned by
 * ApiControllerHelper.GetInstructionDescriptions for a robot task and add a copy of it, with
 * user-entered information text, to the task and to a tree view. The constructor stores the task,
 * tree view and parent nodes, sets the controls up for either action or move descriptions, and
 * fills the candidate combo. Candidates are listed only when the task's parent is an IRC5
 * controller in the motors-on state, and names already shown under the matching tree node are
 * skipped. Create copies the chosen description's parameter groups into a new description of the
 * same name, adds it to the task and to a new selected tree node, then closes the dialog. Toggling
 * the checkbox refills the candidate combo.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.InstructionTemplates
{
	public class CreateInstructionDescription : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components;
		private System.Windows.Forms.Label labelRoutine;
		private System.Windows.Forms.ComboBox comboBoxRoutine;
		private System.Windows.Forms.Label labelMotionType;
		private System.Windows.Forms.Label labelInformationText;
		private System.Windows.Forms.TextBox textBoxInformationText;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.ComboBox comboBoxMotionType;
		private System.Windows.Forms.Button buttonCreate;
		private RsTask m_Task;
		private System.Windows.Forms.TreeView m_TreeViewInstructionTemplate;
		private System.Windows.Forms.TreeNode m_NodeActionInstructions;
		private System.Windows.Forms.TreeNode m_NodeMoveInstructionDescriptions;
		private System.Windows.Forms.CheckBox checkBoxShowActionAndMoveInstructionDescriptions;
		private System.Windows.Forms.CheckBox checkBoxBrush;
		/// <summary>
		/// Chooses between the action and move modes; it controls which controls are shown, which
		/// list fills the combo and which branch builds the new object.
		/// </summary>
		private TreeHelper.DescriptionType m_DescriptionType;
		
		/// <summary>
		/// InitializeComponent must run first because both setup calls touch its controls, and the
		/// fields must be assigned before them because both setup calls read m_DescriptionType and
		/// m_Task.
		/// </summary>
		public CreateInstructionDescription(RsTask task, TreeView treeViewInstructionTemplate, TreeNode nodeActionInstructions, TreeNode nodeMoveInstructionDescriptions, TreeNode nodeProcessDefinitions, TreeHelper.DescriptionType descriptionType)
		{
			InitializeComponent();

			this.m_Task = task;
			this.m_TreeViewInstructionTemplate = treeViewInstructionTemplate;
			this.m_NodeActionInstructions = nodeActionInstructions;
			this.m_NodeMoveInstructionDescriptions = nodeMoveInstructionDescriptions;
			this.m_DescriptionType = descriptionType;
			
			this.SetControllsToVisibleAndFillMotionTypeCombo();
			this.FillRoutineTypeCombo();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateInstructionDescription));
			this.labelRoutine = new System.Windows.Forms.Label();
			this.comboBoxRoutine = new System.Windows.Forms.ComboBox();
			this.labelMotionType = new System.Windows.Forms.Label();
			this.labelInformationText = new System.Windows.Forms.Label();
			this.textBoxInformationText = new System.Windows.Forms.TextBox();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonCreate = new System.Windows.Forms.Button();
			this.comboBoxMotionType = new System.Windows.Forms.ComboBox();
			this.checkBoxShowActionAndMoveInstructionDescriptions = new System.Windows.Forms.CheckBox();
			this.checkBoxBrush = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// labelRoutine
			// 
			resources.ApplyResources(this.labelRoutine, "labelRoutine");
			this.labelRoutine.Name = "labelRoutine";
			// 
			// comboBoxRoutine
			//
			resources.ApplyResources(this.comboBoxRoutine, "comboBoxRoutine");
            this.comboBoxRoutine.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRoutine.Name = "comboBoxRoutine";
			this.comboBoxRoutine.Sorted = true;
			// 
			// labelMotionType
			// 
			resources.ApplyResources(this.labelMotionType, "labelMotionType");
			this.labelMotionType.Name = "labelMotionType";
			// 
			// labelInformationText
			// 
			resources.ApplyResources(this.labelInformationText, "labelInformationText");
			this.labelInformationText.Name = "labelInformationText";
			// 
			// textBoxInformationText
			// 
			resources.ApplyResources(this.textBoxInformationText, "textBoxInformationText");
			this.textBoxInformationText.Name = "textBoxInformationText";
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
			// comboBoxMotionType
			// 
			resources.ApplyResources(this.comboBoxMotionType, "comboBoxMotionType");
            this.comboBoxMotionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxMotionType.Name = "comboBoxMotionType";
			// 
			// checkBoxShowActionAndMoveInstructionDescriptions
			//
			resources.ApplyResources(this.checkBoxShowActionAndMoveInstructionDescriptions, "checkBoxShowActionAndMoveInstructionDescriptions");
			this.checkBoxShowActionAndMoveInstructionDescriptions.Name = "checkBoxShowActionAndMoveInstructionDescriptions";
			this.checkBoxShowActionAndMoveInstructionDescriptions.UseVisualStyleBackColor = true;
			this.checkBoxShowActionAndMoveInstructionDescriptions.CheckedChanged += new System.EventHandler(this.checkBoxShowActionAndMoveInstructionDescriptions_CheckedChanged);
			//
			// checkBoxBrush
			//
			resources.ApplyResources(this.checkBoxBrush, "checkBoxBrush");
			this.checkBoxBrush.Name = "checkBoxBrush";
			this.checkBoxBrush.UseVisualStyleBackColor = true;
			// 
			// CreateInstructionDescription
			// 
			this.AcceptButton = this.buttonCreate;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.buttonCancel;
			this.ControlBox = false;
			this.Controls.Add(this.checkBoxBrush);
			this.Controls.Add(this.checkBoxShowActionAndMoveInstructionDescriptions);
			this.Controls.Add(this.comboBoxMotionType);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonCreate);
			this.Controls.Add(this.textBoxInformationText);
			this.Controls.Add(this.labelInformationText);
			this.Controls.Add(this.labelMotionType);
			this.Controls.Add(this.comboBoxRoutine);
			this.Controls.Add(this.labelRoutine);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreateInstructionDescription";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		
		
		private void SetControllsToVisibleAndFillMotionTypeCombo()
		{
			// In action mode the motion type row is hidden, and the routine label and combo take
			// the sizes of the information text label and box.
			if (this.m_DescriptionType == TreeHelper.DescriptionType.ActionInstructionDescription)
			{
				this.checkBoxShowActionAndMoveInstructionDescriptions.Visible = true;
				this.labelMotionType.Visible = false;
				this.comboBoxMotionType.Visible = false;
				
				this.labelRoutine.Size = labelInformationText.Size;
				this.comboBoxRoutine.Size = textBoxInformationText.Size;
			}
			
			// The items are MotionType enum values, which buttonCreate_Click later unboxes to int;
			// selecting index 0 makes Joint the default. In action mode the combo stays empty, so
			// its SelectedItem is null.
			if (this.m_DescriptionType == TreeHelper.DescriptionType.MoveInstructionDescription)
			{
				this.checkBoxBrush.Visible = true;
				this.labelMotionType.Visible = true;
				this.comboBoxMotionType.Visible = true;
				this.comboBoxMotionType.Items.Add(MotionType.Joint);
				this.comboBoxMotionType.Items.Add(MotionType.Linear);
				this.comboBoxMotionType.Items.Add(MotionType.Circular);
				
				this.comboBoxMotionType.SelectedIndex = 0;
			}
		}
		
		
		private void FillRoutineTypeCombo()
		{
			// Clearing first keeps a refill triggered by the checkbox from adding the same entries
			// twice.
			this.comboBoxRoutine.Items.Clear();

			// A null task, a parent that is not an RsIrc5Controller, or any state other than
			// motors on leaves the combo empty, which the count check below turns into a message
			// and a disabled Create button.
			if(this.m_Task != null)
			{
				RsIrc5Controller controller = this.m_Task.Parent as RsIrc5Controller;
				if(controller != null)
				{
					if(controller.SystemState == SystemState.StateMotorsOn)
					{
						RsMoveInstructionDescription[] moveInstructionDescriptions;
						RsActionInstructionDescription[] actionInstructionDescriptions;
						ApiControllerHelper.GetInstructionDescriptions(this.m_Task, out moveInstructionDescriptions, out actionInstructionDescriptions, this.checkBoxShowActionAndMoveInstructionDescriptions.Checked, new string[0]);
						if (this.m_DescriptionType == TreeHelper.DescriptionType.ActionInstructionDescription)
						{
							foreach (RsActionInstructionDescription actionInstructionDescription in actionInstructionDescriptions)
							{
								bool alreadyAdded = false;
								// Names are compared with case-sensitive string equality against
								// the node texts; for example, with a node "MoveL" present, a
								// description "MoveL" is skipped while "MoveJ" is offered.
								foreach (TreeNode node in this.m_NodeActionInstructions.Nodes)
								{
									if (node.Text == actionInstructionDescription.Name)
									{
										alreadyAdded = true;
									}
								}
							
								if (!alreadyAdded)
								{
									this.comboBoxRoutine.Items.Add(actionInstructionDescription);
								}
							}
						}
						
						if (this.m_DescriptionType == TreeHelper.DescriptionType.MoveInstructionDescription)
						{
							foreach (RsMoveInstructionDescription moveInstructionDescription in moveInstructionDescriptions)
							{
								bool alreadyAdded = false;
								foreach (TreeNode node in this.m_NodeMoveInstructionDescriptions.Nodes)
								{
									if (node.Text == moveInstructionDescription.Name)
									{
										alreadyAdded = true;
									}
								}
							
								if (!alreadyAdded)
								{
									this.comboBoxRoutine.Items.Add(moveInstructionDescription);
								}
							}
						}
					}
				}
			}
			
			// Because the combo is sorted, index 0 is the first entry in sorted order, so Create
			// always starts with a selection when it is enabled.
			if (this.comboBoxRoutine.Items.Count == 0)
			{
				ValleTia.GUISupport.ShellTaskDialog.ShowInfoMessage(InstructionTemplateStrings.MESSAGE_UNABLE_TO_CREATE_INSTRUCTION_DESCRIPTION);
				this.buttonCreate.Enabled = false;
			}
			else
			{
				this.buttonCreate.Enabled = true;
				this.comboBoxRoutine.SelectedIndex = 0;
			}
		}


        /// <summary>
        /// Only the branch matching m_DescriptionType runs, and it does nothing when the passed
        /// object is not of that mode's type; motionType and useBrush matter only for move
        /// descriptions.
        /// </summary>
        private void CreateInstructionDescriptionObject(RsInstructionDescription instructionDescription, int motionType, string informationText, bool useBrush)
        {
            string instructionDescriptionName = "";
            if (this.m_DescriptionType == TreeHelper.DescriptionType.ActionInstructionDescription)
            {
                RsActionInstructionDescription oldActionInstructionDescription = instructionDescription as RsActionInstructionDescription;
                if (oldActionInstructionDescription != null)
                {
                    instructionDescriptionName = oldActionInstructionDescription.Name;
                    RsActionInstructionDescription newActionInstructionDescription = new RsActionInstructionDescription(instructionDescriptionName);
                    newActionInstructionDescription.InformationText = informationText;
                    CreateInstructionDescription.CopyInstructionDescriptionsParameters(oldActionInstructionDescription, newActionInstructionDescription);
                    this.m_Task.InstructionDescriptions.Add(newActionInstructionDescription);

                    // The Tag carries the new description so later code can get it back from the
                    // node; CreateProcessDefinition reads these Tags to fill its list.
                    TreeNode node = new TreeNodeEx(newActionInstructionDescription.Name, "ActionInstructionDescription");
                    node.Tag = newActionInstructionDescription;
                    this.m_NodeActionInstructions.Nodes.Add(node);
                    this.m_TreeViewInstructionTemplate.SelectedNode = node;
                }
            }
            if (this.m_DescriptionType == TreeHelper.DescriptionType.MoveInstructionDescription)
            {
                RsMoveInstructionDescription oldMoveInstructionDescription = instructionDescription as RsMoveInstructionDescription;
                if (oldMoveInstructionDescription != null)
                {
                    instructionDescriptionName = oldMoveInstructionDescription.Name;
                    RsMoveInstructionDescription newMoveInstructionDescription = new RsMoveInstructionDescription(instructionDescriptionName, (MotionType)motionType, useBrush);
                    newMoveInstructionDescription.InformationText = informationText;
                    CreateInstructionDescription.CopyInstructionDescriptionsParameters(oldMoveInstructionDescription, newMoveInstructionDescription);
                    this.m_Task.InstructionDescriptions.Add(newMoveInstructionDescription);

                    // If motionType matches none of the three values, the description is still
                    // added to the task but no tree node is created or selected.
                    TreeNode node = null;
                    if (motionType == (int)MotionType.Joint)
                    {
                        node = new TreeNodeEx(newMoveInstructionDescription.Name, "JointMoveInstructionDescription");
                    }
                    if (motionType == (int)MotionType.Linear)
                    {
                        node = new TreeNodeEx(newMoveInstructionDescription.Name, "LinearMoveInstructionDescription");
                    }
                    if (motionType == (int)MotionType.Circular)
                    {
                        node = new TreeNodeEx(newMoveInstructionDescription.Name, "CircularMoveInstructionDescription");
                    }

                    if (node != null)
                    {
                        node.Tag = newMoveInstructionDescription;
                        this.m_NodeMoveInstructionDescriptions.Nodes.Add(node);
                        this.m_TreeViewInstructionTemplate.SelectedNode = node;
                    }
                }
            }
        }

		
		/// <summary>
		/// Builds a fresh group for each source group and a fresh parameter for each source
		/// parameter, copying name, data type, access mode, dimensions and the optional flag. Point
		/// type is reset to None except for parameters named exactly "ToPoint" (To) or "CirPoint"
		/// (Cicrcular), and SyncReferencedData is set to false on every copy.
		/// </summary>
		private static void CopyInstructionDescriptionsParameters(RsInstructionDescription oldInstructionDescription, RsInstructionDescription newInstructionDescription)
		{
			RsInstructionParameterGroup instructionParameterGroup = null;
			RsInstructionParameter instructionParameter = null;
			foreach (RsInstructionParameterGroup oldInstructionParameterGroup in oldInstructionDescription.InstructionParameterGroups)
			{
				instructionParameterGroup = new RsInstructionParameterGroup();
				foreach (RsInstructionParameter oldInstructionParameter in oldInstructionParameterGroup.InstructionParameters)
				{
					instructionParameter = new RsInstructionParameter(oldInstructionParameter.Name);
					instructionParameter.DataType = oldInstructionParameter.DataType;
					instructionParameter.AccessMode = oldInstructionParameter.AccessMode;
					instructionParameter.Dimensions = oldInstructionParameter.Dimensions;
					instructionParameter.Optional = oldInstructionParameter.Optional;
					instructionParameter.PointType = RsPointType.None;
					if (oldInstructionParameter.Name == "ToPoint")
					{
						instructionParameter.PointType = RsPointType.To;
                    }
					if (oldInstructionParameter.Name == "CirPoint")
					{
						instructionParameter.PointType = RsPointType.Cicrcular;
					}
					instructionParameter.SyncReferencedData = false;
					instructionParameterGroup.InstructionParameters.Add(instructionParameter);
				}

				newInstructionDescription.InstructionParameterGroups.Add(instructionParameterGroup);
			}
		}


		private void buttonCreate_Click(object sender, System.EventArgs e)
		{	
			// Create is enabled only when the combo has items and index 0 was selected, so a
			// selection is normally present here.
			RsInstructionDescription instructionDescription = this.comboBoxRoutine.SelectedItem as RsInstructionDescription;

			// Only move mode puts items in the motion type combo; in action mode SelectedItem is
			// null, so 0 and false are passed and the action branch ignores them.
			if (this.comboBoxMotionType.SelectedItem != null)
			{
				this.CreateInstructionDescriptionObject(instructionDescription, (int)this.comboBoxMotionType.SelectedItem, this.textBoxInformationText.Text, this.checkBoxBrush.Checked);
			}
			else
			{
				this.CreateInstructionDescriptionObject(instructionDescription, 0, this.textBoxInformationText.Text, false);
			}
			
			this.Close();
		}


		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void checkBoxShowActionAndMoveInstructionDescriptions_CheckedChanged(object sender, System.EventArgs e)
		{
			// The wait cursor covers the refill, which queries the controller again with the new
			// checkbox state.
			Cursor.Current = Cursors.WaitCursor;
			this.FillRoutineTypeCombo();
			Cursor.Current = Cursors.Default;
		}	
	}
}
