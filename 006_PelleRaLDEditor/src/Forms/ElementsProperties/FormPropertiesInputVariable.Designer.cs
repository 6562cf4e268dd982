namespace PelleRa.LDEditor.Forms.ElementsProperties {
    partial class FormPropertiesInputVariable {
        #region Private fields
        private System.ComponentModel.IContainer components = null;
        private PelleRa.GraphicEditor.Controls.VariableSelector variableSelector1;
        private System.Windows.Forms.Button bOrderIO;
        private System.Windows.Forms.CheckBox chkPOUIO;

        #endregion
        #region Methods
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPropertiesInputVariable));
            this.variableSelector1 = new PelleRa.GraphicEditor.Controls.VariableSelector();
            this.bOrderIO = new System.Windows.Forms.Button();
            this.chkPOUIO = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // variableSelector1
            // 
            this.variableSelector1.FormDiagram = null;
            this.variableSelector1.IsInvalid = false;
            resources.ApplyResources(this.variableSelector1, "variableSelector1");
            this.variableSelector1.Name = "variableSelector1";
            this.variableSelector1.TypeInfo = ((PelleRa.GraphicEditor.Classes.Menu.BuildInTypeInfo)(resources.GetObject("variableSelector1.TypeInfo")));
            this.variableSelector1.TypeSelectorDisabled = false;
            // 
            // bOrderIO
            // 
            resources.ApplyResources(this.bOrderIO, "bOrderIO");
            this.bOrderIO.Name = "bOrderIO";
            this.bOrderIO.UseVisualStyleBackColor = true;
            this.bOrderIO.Click += new System.EventHandler(this.bOrderIO_Click);
            // 
            // chkPOUIO
            // 
            resources.ApplyResources(this.chkPOUIO, "chkPOUIO");
            this.chkPOUIO.Name = "chkPOUIO";
            this.chkPOUIO.UseVisualStyleBackColor = true;
            this.chkPOUIO.CheckedChanged += new System.EventHandler(this.chkPOUIO_CheckedChanged);
            // 
            // FormPropertiesInputVariable
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.bOrderIO);
            this.Controls.Add(this.chkPOUIO);
            this.Controls.Add(this.variableSelector1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPropertiesInputVariable";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #region Properties
        #endregion
    }
}
