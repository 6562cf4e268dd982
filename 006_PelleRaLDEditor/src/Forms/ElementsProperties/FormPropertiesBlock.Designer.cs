namespace PelleRa.LDEditor.Forms.ElementsProperties {
    partial class FormPropertiesBlock {
        #region Private fields
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblExecutionNumber;
        private System.Windows.Forms.NumericUpDown numExecutionNumber;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.TextBox txtType;

        #endregion
        #region Methods
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPropertiesBlock));
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblName = new System.Windows.Forms.Label();
            this.lblExecutionNumber = new System.Windows.Forms.Label();
            this.numExecutionNumber = new System.Windows.Forms.NumericUpDown();
            this.lblType = new System.Windows.Forms.Label();
            this.txtType = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.numExecutionNumber)).BeginInit();
            this.SuspendLayout();
            // 
            // txtName
            // 
            resources.ApplyResources(this.txtName, "txtName");
            this.txtName.Name = "txtName";
            this.txtName.TextChanged += new System.EventHandler(this.TxtName_TextChanged);
            this.txtName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesBlock_KeyDown);
            // 
            // lblName
            // 
            resources.ApplyResources(this.lblName, "lblName");
            this.lblName.Name = "lblName";
            // 
            // lblExecutionNumber
            // 
            resources.ApplyResources(this.lblExecutionNumber, "lblExecutionNumber");
            this.lblExecutionNumber.Name = "lblExecutionNumber";
            // 
            // numExecutionNumber
            // 
            resources.ApplyResources(this.numExecutionNumber, "numExecutionNumber");
            this.numExecutionNumber.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numExecutionNumber.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numExecutionNumber.Name = "numExecutionNumber";
            this.numExecutionNumber.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numExecutionNumber.ValueChanged += new System.EventHandler(this.NumExecutionNumber_ValueChanged);
            this.numExecutionNumber.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesBlock_KeyDown);
            // 
            // lblType
            // 
            resources.ApplyResources(this.lblType, "lblType");
            this.lblType.Name = "lblType";
            // 
            // txtType
            // 
            resources.ApplyResources(this.txtType, "txtType");
            this.txtType.Name = "txtType";
            this.txtType.ReadOnly = true;
            this.txtType.TabStop = false;
            this.txtType.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesBlock_KeyDown);
            // 
            // FormPropertiesBlock
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.numExecutionNumber);
            this.Controls.Add(this.txtType);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblExecutionNumber);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.lblName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPropertiesBlock";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(this.numExecutionNumber)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #region Properties
        #endregion
    }
}
