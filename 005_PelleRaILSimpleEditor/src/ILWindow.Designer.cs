namespace PelleRa.ILSimpleEditor
{
    partial class ILWindow 
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mmMaster = new System.Windows.Forms.MenuStrip();
            this.miInsert = new System.Windows.Forms.ToolStripMenuItem();
            this.miInsKeyword = new System.Windows.Forms.ToolStripMenuItem();
            this.miInsVariable = new System.Windows.Forms.ToolStripMenuItem();
            this.ItemCode = new System.Windows.Forms.RichTextBox();
            this.mmMaster.SuspendLayout();
            this.SuspendLayout();
            // 
            // mmMaster
            // 
            this.mmMaster.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miInsert});
            this.mmMaster.Location = new System.Drawing.Point(0, 0);
            this.mmMaster.Name = "mmMaster";
            this.mmMaster.Size = new System.Drawing.Size(505, 24);
            this.mmMaster.TabIndex = 1;
            this.mmMaster.Text = "menuStrip1";
            this.mmMaster.Visible = false;
            // 
            // miInsert
            // 
            this.miInsert.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miInsKeyword,
            this.miInsVariable});
            this.miInsert.MergeAction = System.Windows.Forms.MergeAction.Insert;
            this.miInsert.MergeIndex = 2;
            this.miInsert.Name = "miInsert";
            this.miInsert.Size = new System.Drawing.Size(48, 20);
            this.miInsert.Text = "&Insert";
            this.miInsert.ToolTipText = "Editing helpful options";
            this.miInsert.MouseLeave += new System.EventHandler(this.ClearHint);
            this.miInsert.MouseEnter += new System.EventHandler(this.SetHint);
            // 
            // miInsKeyword
            // 
            this.miInsKeyword.Name = "miInsKeyword";
            this.miInsKeyword.Size = new System.Drawing.Size(152, 22);
            this.miInsKeyword.Text = "&Keyword";
            this.miInsKeyword.ToolTipText = "Inserts IL language keyword";
            this.miInsKeyword.MouseLeave += new System.EventHandler(this.ClearHint);
            this.miInsKeyword.MouseEnter += new System.EventHandler(this.SetHint);
            this.miInsKeyword.Click += new System.EventHandler(this.miInsKeyword_Click);
            // 
            // miInsVariable
            // 
            this.miInsVariable.Name = "miInsVariable";
            this.miInsVariable.Size = new System.Drawing.Size(152, 22);
            this.miInsVariable.Text = "&Variable";
            this.miInsVariable.ToolTipText = "Inserts project variable";
            this.miInsVariable.MouseLeave += new System.EventHandler(this.ClearHint);
            this.miInsVariable.MouseEnter += new System.EventHandler(this.SetHint);
            this.miInsVariable.Click += new System.EventHandler(this.miInsVariable_Click);
            // 
            // ItemCode
            // 
            this.ItemCode.AcceptsTab = true;
            this.ItemCode.DetectUrls = false;
            this.ItemCode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ItemCode.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.ItemCode.Location = new System.Drawing.Point(0, 0);
            this.ItemCode.Name = "ItemCode";
            this.ItemCode.ReadOnly = true;
            this.ItemCode.Size = new System.Drawing.Size(505, 305);
            this.ItemCode.TabIndex = 2;
            this.ItemCode.Text = "";
            this.ItemCode.WordWrap = false;
            // 
            // ILWindow
            // 
            this.ClientSize = new System.Drawing.Size(505, 305);
            this.Controls.Add(this.ItemCode);
            this.Controls.Add(this.mmMaster);
            this.MainMenuStrip = this.mmMaster;
            this.Name = "ILWindow";
            this.mmMaster.ResumeLayout(false);
            this.mmMaster.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip mmMaster;
        private System.Windows.Forms.ToolStripMenuItem miInsert;
        private System.Windows.Forms.ToolStripMenuItem miInsKeyword;
        private System.Windows.Forms.ToolStripMenuItem miInsVariable;
        internal System.Windows.Forms.RichTextBox ItemCode;
    }

}
