namespace PelleRa.HelpDispatcher
{
    partial class SumatraHelpWindow
    {
        /// <summary>
        /// Designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// Disposing resources used by the form.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.HTMLBrowseCtl = new System.Windows.Forms.WebBrowser();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.HTMLBrowseCtl);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(548, 415);
            this.panel1.TabIndex = 0;
            this.panel1.TabStop = true;
            // 
            // HTMLBrowseCtl
            // 
            this.HTMLBrowseCtl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HTMLBrowseCtl.Location = new System.Drawing.Point(0, 0);
            this.HTMLBrowseCtl.MinimumSize = new System.Drawing.Size(20, 20);
            this.HTMLBrowseCtl.Name = "HTMLBrowseCtl";
            this.HTMLBrowseCtl.Size = new System.Drawing.Size(548, 415);
            this.HTMLBrowseCtl.TabIndex = 2;
            this.HTMLBrowseCtl.Visible = false;
            // 
            // HelpWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(548, 415);
            this.Controls.Add(this.panel1);
            this.Name = "HelpWindow";
            this.Text = "HelpWindow";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.HelpWindow_FormClosed);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        
        private System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.WebBrowser HTMLBrowseCtl;
    }
}
