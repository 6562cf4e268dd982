/*
 * Lets the user edit the BOOL TRUE and BOOL FALSE line colors held in an FBDProperties object. The
 * form works on a staging copy: loading copies the prop colors into two clickable swatches, and
 * each swatch opens a color picker that changes only the swatch. OK copies the swatch colors back
 * into prop, and Cancel closes without touching prop.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.Windows.Forms;

using PelleRa.FBDEditor;


namespace PelleRa.FBDEditor
{
 public class FormFBDProperties : Form
 {
  private System.ComponentModel.IContainer components;
  private System.Windows.Forms.TabControl tabControl1;
  private System.Windows.Forms.ColorDialog colorDialog1;
  private System.Windows.Forms.Button buttonOK;
  private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.FontDialog fontDialog1;
        private System.Windows.Forms.TabPage tabPageColors;
        private System.Windows.Forms.PictureBox pictureBoxBoolFalseColor;
        private System.Windows.Forms.PictureBox pictureBoxBoolTrueColor;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.ToolTip toolTip1;


 /// <summary>
 /// Settings object the dialog reads and writes. It is public so the caller can set it before
 /// showing the form and read it again afterwards.
 /// </summary>
 public FBDProperties prop = new FBDProperties();
 public int minStepSizeX = 40;
 public int minStepSizeY = 40;

 public FormFBDProperties()
 {
  InitializeComponent();
 }

 private void FormProperties_Load(object sender, System.EventArgs e)
 {
        UpdateContent();
 }
        
        private void UpdateContent()
        {
            // The swatch BackColor is the only working copy of each color, so prop stays unchanged
            // until OK is clicked.
            pictureBoxBoolTrueColor.BackColor  = prop.lineBoolTrueColor;
            pictureBoxBoolFalseColor.BackColor = prop.lineBoolFalseColor;
        }


 private void pictureBoxBoolTrueColor_Click(object sender, EventArgs e)
 {
  System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog();
  // The picker is seeded from the stored prop value, not from the swatch. After an earlier pick
  // that has not been confirmed, the picker therefore reopens on the saved color.
  dlg.Color = prop.lineBoolTrueColor;
  if (dlg.ShowDialog() == DialogResult.OK)
  {
   pictureBoxBoolTrueColor.BackColor = dlg.Color;
  }
 }

 private void pictureBoxBoolFalseColor_Click(object sender, EventArgs e)
 {
  System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog();
  dlg.Color = prop.lineBoolFalseColor;
  if (dlg.ShowDialog() == DialogResult.OK)
  {
   pictureBoxBoolFalseColor.BackColor = dlg.Color;
  }
 }

 private void buttonOK_Click(object sender, EventArgs e)
 {
  // The picks are committed only here. Cancel leaves prop exactly as it was when the dialog
  // loaded.
  prop.lineBoolTrueColor  = pictureBoxBoolTrueColor.BackColor;
  prop.lineBoolFalseColor = pictureBoxBoolFalseColor.BackColor;

  Close();
  DialogResult = DialogResult.OK;
 }

 private void buttonFactorySetting_Click(object sender, EventArgs e)
 {
  FBDProperties tmp = new FBDProperties();
  // Replaces the field with a new default-constructed FBDProperties rather than resetting the
  // existing object. Code that kept a reference to the earlier object will not see these defaults.
  this.prop = tmp;

  UpdateContent();
 }

  protected override void Dispose( bool disposing )
  {
   if( disposing && (components != null) )
   {
    components.Dispose();
   }
   base.Dispose( disposing );
  }

  private void InitializeComponent()
  {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormFBDProperties));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageColors = new System.Windows.Forms.TabPage();
            this.pictureBoxBoolFalseColor = new System.Windows.Forms.PictureBox();
            this.pictureBoxBoolTrueColor = new System.Windows.Forms.PictureBox();
            this.label22 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.fontDialog1 = new System.Windows.Forms.FontDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tabControl1.SuspendLayout();
            this.tabPageColors.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBoolFalseColor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBoolTrueColor)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageColors);
            this.tabControl1.Location = new System.Drawing.Point(3, 3);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(425, 222);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPageColors
            // 
            this.tabPageColors.Controls.Add(this.pictureBoxBoolFalseColor);
            this.tabPageColors.Controls.Add(this.pictureBoxBoolTrueColor);
            this.tabPageColors.Controls.Add(this.label22);
            this.tabPageColors.Controls.Add(this.label23);
            this.tabPageColors.Location = new System.Drawing.Point(4, 22);
            this.tabPageColors.Name = "tabPageColors";
            this.tabPageColors.Size = new System.Drawing.Size(417, 196);
            this.tabPageColors.TabIndex = 5;
            this.tabPageColors.Text = "Colors";
            this.tabPageColors.UseVisualStyleBackColor = true;
            // 
            // pictureBoxBoolFalseColor
            // 
            this.pictureBoxBoolFalseColor.BackColor = System.Drawing.Color.Black;
            this.pictureBoxBoolFalseColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxBoolFalseColor.Location = new System.Drawing.Point(97, 42);
            this.pictureBoxBoolFalseColor.Name = "pictureBoxBoolFalseColor";
            this.pictureBoxBoolFalseColor.Size = new System.Drawing.Size(55, 20);
            this.pictureBoxBoolFalseColor.TabIndex = 10;
            this.pictureBoxBoolFalseColor.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureBoxBoolFalseColor, "Color of BOOLean lines in online mode");
            this.pictureBoxBoolFalseColor.Click += new System.EventHandler(this.pictureBoxBoolFalseColor_Click);
            // 
            // pictureBoxBoolTrueColor
            // 
            this.pictureBoxBoolTrueColor.BackColor = System.Drawing.Color.Lime;
            this.pictureBoxBoolTrueColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxBoolTrueColor.Location = new System.Drawing.Point(97, 16);
            this.pictureBoxBoolTrueColor.Name = "pictureBoxBoolTrueColor";
            this.pictureBoxBoolTrueColor.Size = new System.Drawing.Size(55, 20);
            this.pictureBoxBoolTrueColor.TabIndex = 7;
            this.pictureBoxBoolTrueColor.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureBoxBoolTrueColor, "Color of BOOLean lines in online mode");
            this.pictureBoxBoolTrueColor.Click += new System.EventHandler(this.pictureBoxBoolTrueColor_Click);
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(22, 45);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(75, 13);
            this.label22.TabIndex = 8;
            this.label22.Text = "BOOL FALSE:";
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(22, 19);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(72, 13);
            this.label23.TabIndex = 6;
            this.label23.Text = "BOOL TRUE:";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(284, 231);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(71, 30);
            this.buttonCancel.TabIndex = 17;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(156, 231);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(89, 30);
            this.buttonOK.TabIndex = 16;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // FormFBDProperties
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(431, 273);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormFBDProperties";
            this.Text = "Global FBD properties";
            this.Load += new System.EventHandler(this.FormProperties_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPageColors.ResumeLayout(false);
            this.tabPageColors.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBoolFalseColor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBoolTrueColor)).EndInit();
            this.ResumeLayout(false);

  }
 }
}
