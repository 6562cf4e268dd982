namespace PelleRa.ILSimpleEditor
{
    partial class Sufler
    {
        private System.ComponentModel.IContainer components = null;

        public System.Windows.Forms.ListBox SuflerHint;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuflerHint = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // SuflerHint
            // 
            this.SuflerHint.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SuflerHint.FormattingEnabled = true;
            this.SuflerHint.Location = new System.Drawing.Point(0, 0);
            this.SuflerHint.Name = "SuflerHint";
            this.SuflerHint.Size = new System.Drawing.Size(312, 212);
            this.SuflerHint.TabIndex = 0;
            this.SuflerHint.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SuflerHint_KeyPress);
            // 
            // Sufler
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(312, 212);
            this.Controls.Add(this.SuflerHint);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Sufler";
            this.Text = "Sufler";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Sufler_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
