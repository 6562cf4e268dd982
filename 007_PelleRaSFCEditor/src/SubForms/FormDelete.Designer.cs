namespace PelleRa.SFCEditor.SubForms
{
    partial class FormDelete
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelInfo = new System.Windows.Forms.Label();
            this.buttonTop = new System.Windows.Forms.Button();
            this.buttonBottom = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelInfo
            // 
            this.labelInfo.Location = new System.Drawing.Point(12, 9);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(300, 48);
            this.labelInfo.Text = "All branches are selected. Delete the whole sequence together with the element above it (Top) or below it (Bottom)?";
            // 
            // buttonTop
            // 
            this.buttonTop.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonTop.Location = new System.Drawing.Point(12, 64);
            this.buttonTop.Name = "buttonTop";
            this.buttonTop.Size = new System.Drawing.Size(94, 23);
            this.buttonTop.TabIndex = 0;
            this.buttonTop.Text = "Delete Top";
            this.buttonTop.Click += new System.EventHandler(this.buttonTopBottom_Click);
            // 
            // buttonBottom
            // 
            this.buttonBottom.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonBottom.Location = new System.Drawing.Point(115, 64);
            this.buttonBottom.Name = "buttonBottom";
            this.buttonBottom.Size = new System.Drawing.Size(94, 23);
            this.buttonBottom.TabIndex = 1;
            this.buttonBottom.Text = "Delete Bottom";
            this.buttonBottom.Click += new System.EventHandler(this.buttonTopBottom_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(218, 64);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(94, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            // 
            // FormDelete
            // 
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(324, 99);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.buttonTop);
            this.Controls.Add(this.buttonBottom);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDelete";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Delete simultaneous sequence";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Button buttonTop;
        private System.Windows.Forms.Button buttonBottom;
        private System.Windows.Forms.Button buttonCancel;
    }
}
