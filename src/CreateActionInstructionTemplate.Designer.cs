namespace ValleTia.InstructionTemplates
{
    partial class CreateActionInstructionTemplate
    {
        private System.Windows.Forms.Label labelActionInstructionTemplateName;
        private System.Windows.Forms.Button buttonCreate;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TextBox textBoxActionInstructionTemplateName;
        private System.ComponentModel.Container components = null;

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateActionInstructionTemplate));
            this.labelActionInstructionTemplateName = new System.Windows.Forms.Label();
            this.textBoxActionInstructionTemplateName = new System.Windows.Forms.TextBox();
            this.buttonCreate = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelActionInstructionTemplateName
            // 
            resources.ApplyResources(this.labelActionInstructionTemplateName, "labelActionInstructionTemplateName");
            this.labelActionInstructionTemplateName.Name = "labelActionInstructionTemplateName";
            // 
            // textBoxActionInstructionTemplateName
            // 
            resources.ApplyResources(this.textBoxActionInstructionTemplateName, "textBoxActionInstructionTemplateName");
            this.textBoxActionInstructionTemplateName.Name = "textBoxActionInstructionTemplateName";
            this.textBoxActionInstructionTemplateName.TextChanged += new System.EventHandler(this.textBoxActionInstructionTemplateName_TextChanged);
            // 
            // buttonCreate
            // 
            resources.ApplyResources(this.buttonCreate, "buttonCreate");
            this.buttonCreate.Name = "buttonCreate";
            this.buttonCreate.Click += new System.EventHandler(this.buttonCreate_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // CreateActionInstructionTemplate
            // 
            this.AcceptButton = this.buttonCreate;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonCancel;
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonCreate);
            this.Controls.Add(this.textBoxActionInstructionTemplateName);
            this.Controls.Add(this.labelActionInstructionTemplateName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateActionInstructionTemplate";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
	}
}
