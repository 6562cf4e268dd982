namespace PelleRa.LDEditor.Forms.ElementsProperties
{
    partial class FormPropertiesVariable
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

        private System.Windows.Forms.RadioButton radContactsNormallyOpen;
        private System.Windows.Forms.PictureBox picContactsNormallyOpen;
        private System.Windows.Forms.PictureBox picContactsNormallyClosed;
        private System.Windows.Forms.RadioButton radContactsNormallyClosed;
        private System.Windows.Forms.RadioButton radContactsPositiveTransitionSensing;
        private System.Windows.Forms.PictureBox picContactsPositiveTransitionSensing;
        private System.Windows.Forms.RadioButton radContactsNegativeTransitionSensing;
        private System.Windows.Forms.PictureBox picContactsNegativeTransitionSensing;
        private System.Windows.Forms.Panel pnlContacts;
        private System.Windows.Forms.Panel pnlCoils;
        private System.Windows.Forms.RadioButton radCoilsPositiveTransitionSensing;
        private System.Windows.Forms.PictureBox picCoilsNegativeTransitionSensing;
        private System.Windows.Forms.PictureBox picCoilsPositiveTransitionSensing;
        private System.Windows.Forms.RadioButton radCoilsNegativeTransitionSensing;
        private System.Windows.Forms.PictureBox picCoilsReset;
        private System.Windows.Forms.RadioButton radCoils;
        private System.Windows.Forms.PictureBox picCoilsNegated;
        private System.Windows.Forms.PictureBox picCoils;
        private System.Windows.Forms.RadioButton radCoilsReset;
        private System.Windows.Forms.RadioButton radCoilsSet;
        private System.Windows.Forms.PictureBox picCoilsSet;
        private System.Windows.Forms.RadioButton radCoilsNegated;
        private System.Windows.Forms.ToolTip toolTip1;
        private GraphicEditor.Controls.VariableSelector variableSelector1;
        private System.Windows.Forms.Button bOrderIO;
        private System.Windows.Forms.CheckBox chkPOUIO;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPropertiesVariable));
            this.radContactsNormallyOpen = new System.Windows.Forms.RadioButton();
            this.radContactsNormallyClosed = new System.Windows.Forms.RadioButton();
            this.radContactsPositiveTransitionSensing = new System.Windows.Forms.RadioButton();
            this.radContactsNegativeTransitionSensing = new System.Windows.Forms.RadioButton();
            this.pnlContacts = new System.Windows.Forms.Panel();
            this.picContactsNegativeTransitionSensing = new System.Windows.Forms.PictureBox();
            this.picContactsNormallyClosed = new System.Windows.Forms.PictureBox();
            this.picContactsNormallyOpen = new System.Windows.Forms.PictureBox();
            this.picContactsPositiveTransitionSensing = new System.Windows.Forms.PictureBox();
            this.pnlCoils = new System.Windows.Forms.Panel();
            this.radCoilsPositiveTransitionSensing = new System.Windows.Forms.RadioButton();
            this.picCoilsNegativeTransitionSensing = new System.Windows.Forms.PictureBox();
            this.picCoilsPositiveTransitionSensing = new System.Windows.Forms.PictureBox();
            this.radCoilsNegativeTransitionSensing = new System.Windows.Forms.RadioButton();
            this.picCoilsReset = new System.Windows.Forms.PictureBox();
            this.radCoils = new System.Windows.Forms.RadioButton();
            this.picCoilsNegated = new System.Windows.Forms.PictureBox();
            this.picCoils = new System.Windows.Forms.PictureBox();
            this.radCoilsReset = new System.Windows.Forms.RadioButton();
            this.radCoilsSet = new System.Windows.Forms.RadioButton();
            this.picCoilsSet = new System.Windows.Forms.PictureBox();
            this.radCoilsNegated = new System.Windows.Forms.RadioButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.variableSelector1 = new PelleRa.GraphicEditor.Controls.VariableSelector();
            this.bOrderIO = new System.Windows.Forms.Button();
            this.chkPOUIO = new System.Windows.Forms.CheckBox();
            this.pnlContacts.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picContactsNegativeTransitionSensing)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picContactsNormallyClosed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picContactsNormallyOpen)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picContactsPositiveTransitionSensing)).BeginInit();
            this.pnlCoils.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCoilsNegativeTransitionSensing)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCoilsPositiveTransitionSensing)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCoilsReset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCoilsNegated)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCoils)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCoilsSet)).BeginInit();
            this.SuspendLayout();
            // 
            // radContactsNormallyOpen
            // 
            resources.ApplyResources(this.radContactsNormallyOpen, "radContactsNormallyOpen");
            this.radContactsNormallyOpen.Name = "radContactsNormallyOpen";
            this.radContactsNormallyOpen.TabStop = true;
            this.radContactsNormallyOpen.UseVisualStyleBackColor = true;
            this.radContactsNormallyOpen.CheckedChanged += new System.EventHandler(this.RadContacts_CheckedChanged);
            // 
            // radContactsNormallyClosed
            // 
            resources.ApplyResources(this.radContactsNormallyClosed, "radContactsNormallyClosed");
            this.radContactsNormallyClosed.Name = "radContactsNormallyClosed";
            this.radContactsNormallyClosed.TabStop = true;
            this.radContactsNormallyClosed.UseVisualStyleBackColor = true;
            this.radContactsNormallyClosed.CheckedChanged += new System.EventHandler(this.RadContacts_CheckedChanged);
            // 
            // radContactsPositiveTransitionSensing
            // 
            resources.ApplyResources(this.radContactsPositiveTransitionSensing, "radContactsPositiveTransitionSensing");
            this.radContactsPositiveTransitionSensing.Name = "radContactsPositiveTransitionSensing";
            this.radContactsPositiveTransitionSensing.TabStop = true;
            this.radContactsPositiveTransitionSensing.UseVisualStyleBackColor = true;
            this.radContactsPositiveTransitionSensing.CheckedChanged += new System.EventHandler(this.RadContacts_CheckedChanged);
            // 
            // radContactsNegativeTransitionSensing
            // 
            resources.ApplyResources(this.radContactsNegativeTransitionSensing, "radContactsNegativeTransitionSensing");
            this.radContactsNegativeTransitionSensing.Name = "radContactsNegativeTransitionSensing";
            this.radContactsNegativeTransitionSensing.TabStop = true;
            this.radContactsNegativeTransitionSensing.UseVisualStyleBackColor = true;
            this.radContactsNegativeTransitionSensing.CheckedChanged += new System.EventHandler(this.RadContacts_CheckedChanged);
            // 
            // pnlContacts
            // 
            this.pnlContacts.Controls.Add(this.picContactsNegativeTransitionSensing);
            this.pnlContacts.Controls.Add(this.radContactsNormallyOpen);
            this.pnlContacts.Controls.Add(this.picContactsNormallyClosed);
            this.pnlContacts.Controls.Add(this.picContactsNormallyOpen);
            this.pnlContacts.Controls.Add(this.radContactsNegativeTransitionSensing);
            this.pnlContacts.Controls.Add(this.radContactsPositiveTransitionSensing);
            this.pnlContacts.Controls.Add(this.picContactsPositiveTransitionSensing);
            this.pnlContacts.Controls.Add(this.radContactsNormallyClosed);
            resources.ApplyResources(this.pnlContacts, "pnlContacts");
            this.pnlContacts.Name = "pnlContacts";
            // 
            // picContactsNegativeTransitionSensing
            // 
            this.picContactsNegativeTransitionSensing.Image = global::PelleRa.LDEditor.Properties.Resources.ContactNegativeTransitionSensing;
            resources.ApplyResources(this.picContactsNegativeTransitionSensing, "picContactsNegativeTransitionSensing");
            this.picContactsNegativeTransitionSensing.Name = "picContactsNegativeTransitionSensing";
            this.picContactsNegativeTransitionSensing.TabStop = false;
            // 
            // picContactsNormallyClosed
            // 
            this.picContactsNormallyClosed.Image = global::PelleRa.LDEditor.Properties.Resources.ContactNormallyClosed;
            resources.ApplyResources(this.picContactsNormallyClosed, "picContactsNormallyClosed");
            this.picContactsNormallyClosed.Name = "picContactsNormallyClosed";
            this.picContactsNormallyClosed.TabStop = false;
            // 
            // picContactsNormallyOpen
            // 
            this.picContactsNormallyOpen.Image = global::PelleRa.LDEditor.Properties.Resources.ContactNormallyOpen;
            resources.ApplyResources(this.picContactsNormallyOpen, "picContactsNormallyOpen");
            this.picContactsNormallyOpen.Name = "picContactsNormallyOpen";
            this.picContactsNormallyOpen.TabStop = false;
            // 
            // picContactsPositiveTransitionSensing
            // 
            this.picContactsPositiveTransitionSensing.Image = global::PelleRa.LDEditor.Properties.Resources.ContactPositiveTransitionSensing;
            resources.ApplyResources(this.picContactsPositiveTransitionSensing, "picContactsPositiveTransitionSensing");
            this.picContactsPositiveTransitionSensing.Name = "picContactsPositiveTransitionSensing";
            this.picContactsPositiveTransitionSensing.TabStop = false;
            // 
            // pnlCoils
            // 
            this.pnlCoils.Controls.Add(this.radCoilsPositiveTransitionSensing);
            this.pnlCoils.Controls.Add(this.picCoilsNegativeTransitionSensing);
            this.pnlCoils.Controls.Add(this.picCoilsPositiveTransitionSensing);
            this.pnlCoils.Controls.Add(this.radCoilsNegativeTransitionSensing);
            this.pnlCoils.Controls.Add(this.picCoilsReset);
            this.pnlCoils.Controls.Add(this.radCoils);
            this.pnlCoils.Controls.Add(this.picCoilsNegated);
            this.pnlCoils.Controls.Add(this.picCoils);
            this.pnlCoils.Controls.Add(this.radCoilsReset);
            this.pnlCoils.Controls.Add(this.radCoilsSet);
            this.pnlCoils.Controls.Add(this.picCoilsSet);
            this.pnlCoils.Controls.Add(this.radCoilsNegated);
            resources.ApplyResources(this.pnlCoils, "pnlCoils");
            this.pnlCoils.Name = "pnlCoils";
            // 
            // radCoilsPositiveTransitionSensing
            // 
            resources.ApplyResources(this.radCoilsPositiveTransitionSensing, "radCoilsPositiveTransitionSensing");
            this.radCoilsPositiveTransitionSensing.Name = "radCoilsPositiveTransitionSensing";
            this.radCoilsPositiveTransitionSensing.TabStop = true;
            this.radCoilsPositiveTransitionSensing.UseVisualStyleBackColor = true;
            this.radCoilsPositiveTransitionSensing.CheckedChanged += new System.EventHandler(this.RadCoils_CheckedChanged);
            // 
            // picCoilsNegativeTransitionSensing
            // 
            this.picCoilsNegativeTransitionSensing.Image = global::PelleRa.LDEditor.Properties.Resources.CoilNegativeTransitionSensing;
            resources.ApplyResources(this.picCoilsNegativeTransitionSensing, "picCoilsNegativeTransitionSensing");
            this.picCoilsNegativeTransitionSensing.Name = "picCoilsNegativeTransitionSensing";
            this.picCoilsNegativeTransitionSensing.TabStop = false;
            // 
            // picCoilsPositiveTransitionSensing
            // 
            this.picCoilsPositiveTransitionSensing.Image = global::PelleRa.LDEditor.Properties.Resources.CoilPositiveTransitionSensing;
            resources.ApplyResources(this.picCoilsPositiveTransitionSensing, "picCoilsPositiveTransitionSensing");
            this.picCoilsPositiveTransitionSensing.Name = "picCoilsPositiveTransitionSensing";
            this.picCoilsPositiveTransitionSensing.TabStop = false;
            // 
            // radCoilsNegativeTransitionSensing
            // 
            resources.ApplyResources(this.radCoilsNegativeTransitionSensing, "radCoilsNegativeTransitionSensing");
            this.radCoilsNegativeTransitionSensing.Name = "radCoilsNegativeTransitionSensing";
            this.radCoilsNegativeTransitionSensing.TabStop = true;
            this.radCoilsNegativeTransitionSensing.UseVisualStyleBackColor = true;
            this.radCoilsNegativeTransitionSensing.CheckedChanged += new System.EventHandler(this.RadCoils_CheckedChanged);
            // 
            // picCoilsReset
            // 
            this.picCoilsReset.Image = global::PelleRa.LDEditor.Properties.Resources.CoilReset;
            resources.ApplyResources(this.picCoilsReset, "picCoilsReset");
            this.picCoilsReset.Name = "picCoilsReset";
            this.picCoilsReset.TabStop = false;
            // 
            // radCoils
            // 
            resources.ApplyResources(this.radCoils, "radCoils");
            this.radCoils.Name = "radCoils";
            this.radCoils.TabStop = true;
            this.radCoils.UseVisualStyleBackColor = true;
            this.radCoils.CheckedChanged += new System.EventHandler(this.RadCoils_CheckedChanged);
            // 
            // picCoilsNegated
            // 
            this.picCoilsNegated.Image = global::PelleRa.LDEditor.Properties.Resources.CoilNegated;
            resources.ApplyResources(this.picCoilsNegated, "picCoilsNegated");
            this.picCoilsNegated.Name = "picCoilsNegated";
            this.picCoilsNegated.TabStop = false;
            // 
            // picCoils
            // 
            this.picCoils.Image = global::PelleRa.LDEditor.Properties.Resources.Coil;
            resources.ApplyResources(this.picCoils, "picCoils");
            this.picCoils.Name = "picCoils";
            this.picCoils.TabStop = false;
            // 
            // radCoilsReset
            // 
            resources.ApplyResources(this.radCoilsReset, "radCoilsReset");
            this.radCoilsReset.Name = "radCoilsReset";
            this.radCoilsReset.TabStop = true;
            this.radCoilsReset.UseVisualStyleBackColor = true;
            this.radCoilsReset.CheckedChanged += new System.EventHandler(this.RadCoils_CheckedChanged);
            // 
            // radCoilsSet
            // 
            resources.ApplyResources(this.radCoilsSet, "radCoilsSet");
            this.radCoilsSet.Name = "radCoilsSet";
            this.radCoilsSet.TabStop = true;
            this.radCoilsSet.UseVisualStyleBackColor = true;
            this.radCoilsSet.CheckedChanged += new System.EventHandler(this.RadCoils_CheckedChanged);
            // 
            // picCoilsSet
            // 
            this.picCoilsSet.Image = global::PelleRa.LDEditor.Properties.Resources.CoilSet;
            resources.ApplyResources(this.picCoilsSet, "picCoilsSet");
            this.picCoilsSet.Name = "picCoilsSet";
            this.picCoilsSet.TabStop = false;
            // 
            // radCoilsNegated
            // 
            resources.ApplyResources(this.radCoilsNegated, "radCoilsNegated");
            this.radCoilsNegated.Name = "radCoilsNegated";
            this.radCoilsNegated.TabStop = true;
            this.radCoilsNegated.UseVisualStyleBackColor = true;
            this.radCoilsNegated.CheckedChanged += new System.EventHandler(this.RadCoils_CheckedChanged);
            // 
            // variableSelector1
            // 
            this.variableSelector1.FormDiagram = null;
            this.variableSelector1.IsInvalid = false;
            resources.ApplyResources(this.variableSelector1, "variableSelector1");
            this.variableSelector1.Name = "variableSelector1";
            this.variableSelector1.TypeInfo = ((PelleRa.GraphicEditor.Classes.Menu.BuildInTypeInfo)(resources.GetObject("variableSelector1.TypeInfo")));
            this.variableSelector1.TypeSelectorDisabled = false;
            this.variableSelector1.VariableName = "";
            this.variableSelector1.VariableValue = "";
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
            // FormPropertiesVariable
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.bOrderIO);
            this.Controls.Add(this.chkPOUIO);
            this.Controls.Add(this.pnlCoils);
            this.Controls.Add(this.pnlContacts);
            this.Controls.Add(this.variableSelector1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPropertiesVariable";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.pnlContacts.ResumeLayout(false);
            this.pnlContacts.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picContactsNegativeTransitionSensing)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picContactsNormallyClosed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picContactsNormallyOpen)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picContactsPositiveTransitionSensing)).EndInit();
            this.pnlCoils.ResumeLayout(false);
            this.pnlCoils.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCoilsNegativeTransitionSensing)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCoilsPositiveTransitionSensing)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCoilsReset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCoilsNegated)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCoils)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCoilsSet)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
