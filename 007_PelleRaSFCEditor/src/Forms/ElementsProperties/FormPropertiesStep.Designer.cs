namespace PelleRa.SFCEditor.Forms.ElementsProperties
{
    partial class FormPropertiesStep
    {
        /// <summary>
        /// Wymagana zmienna projektanta.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Wyczyść wszystkie używane zasoby.
        /// </summary>
        /// <param name="disposing">prawda, jeżeli zarządzane zasoby powinny zostać zlikwidowane; Fałsz w przeciwnym wypadku.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Kod generowany przez Projektanta formularzy systemu Windows

        /// <summary>
        /// Metoda wymagana do obsługi projektanta — nie należy modyfikować
        /// jej zawartości w edytorze kodu.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPropertiesStep));
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblName = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageStep = new System.Windows.Forms.TabPage();
            this.chbInitialStep = new System.Windows.Forms.CheckBox();
            this.tabPageActions = new System.Windows.Forms.TabPage();
            this.radActionTypeLeave = new System.Windows.Forms.RadioButton();
            this.radActionTypeIn = new System.Windows.Forms.RadioButton();
            this.radActionTypeEnter = new System.Windows.Forms.RadioButton();
            this.txtActionName = new System.Windows.Forms.TextBox();
            this.btnActionAddFBD = new System.Windows.Forms.Button();
            this.btnActionAddLD = new System.Windows.Forms.Button();
            this.btnActionAddIL = new System.Windows.Forms.Button();
            this.btnActionAddST = new System.Windows.Forms.Button();
            this.lblActionType = new System.Windows.Forms.Label();
            this.lblActionName = new System.Windows.Forms.Label();
            this.lblActionAdd = new System.Windows.Forms.Label();
            this.btnActionMoveDown = new System.Windows.Forms.Button();
            this.btnActionMoveUp = new System.Windows.Forms.Button();
            this.btnActionDelete = new System.Windows.Forms.Button();
            this.lstActions = new System.Windows.Forms.ListBox();
            this.tabControl.SuspendLayout();
            this.tabPageStep.SuspendLayout();
            this.tabPageActions.SuspendLayout();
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
            // tabControl
            // 
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Controls.Add(this.tabPageStep);
            this.tabControl.Controls.Add(this.tabPageActions);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.TabControl_SelectedIndexChanged);
            this.tabControl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesBlock_KeyDown);
            // 
            // tabPageStep
            // 
            resources.ApplyResources(this.tabPageStep, "tabPageStep");
            this.tabPageStep.Controls.Add(this.chbInitialStep);
            this.tabPageStep.Controls.Add(this.txtName);
            this.tabPageStep.Controls.Add(this.lblName);
            this.tabPageStep.Name = "tabPageStep";
            this.tabPageStep.UseVisualStyleBackColor = true;
            // 
            // chbInitialStep
            // 
            resources.ApplyResources(this.chbInitialStep, "chbInitialStep");
            this.chbInitialStep.Name = "chbInitialStep";
            this.chbInitialStep.UseVisualStyleBackColor = true;
            this.chbInitialStep.CheckedChanged += new System.EventHandler(this.ChbInitialStep_CheckedChanged);
            // 
            // tabPageActions
            // 
            resources.ApplyResources(this.tabPageActions, "tabPageActions");
            this.tabPageActions.Controls.Add(this.radActionTypeLeave);
            this.tabPageActions.Controls.Add(this.radActionTypeIn);
            this.tabPageActions.Controls.Add(this.radActionTypeEnter);
            this.tabPageActions.Controls.Add(this.txtActionName);
            this.tabPageActions.Controls.Add(this.btnActionAddFBD);
            this.tabPageActions.Controls.Add(this.btnActionAddLD);
            this.tabPageActions.Controls.Add(this.btnActionAddIL);
            this.tabPageActions.Controls.Add(this.btnActionAddST);
            this.tabPageActions.Controls.Add(this.lblActionType);
            this.tabPageActions.Controls.Add(this.lblActionName);
            this.tabPageActions.Controls.Add(this.lblActionAdd);
            this.tabPageActions.Controls.Add(this.btnActionMoveDown);
            this.tabPageActions.Controls.Add(this.btnActionMoveUp);
            this.tabPageActions.Controls.Add(this.btnActionDelete);
            this.tabPageActions.Controls.Add(this.lstActions);
            this.tabPageActions.Name = "tabPageActions";
            this.tabPageActions.UseVisualStyleBackColor = true;
            // 
            // radActionTypeLeave
            // 
            resources.ApplyResources(this.radActionTypeLeave, "radActionTypeLeave");
            this.radActionTypeLeave.Name = "radActionTypeLeave";
            this.radActionTypeLeave.TabStop = true;
            this.radActionTypeLeave.UseVisualStyleBackColor = true;
            this.radActionTypeLeave.CheckedChanged += new System.EventHandler(this.RadActionType_CheckedChanged);
            // 
            // radActionTypeIn
            // 
            resources.ApplyResources(this.radActionTypeIn, "radActionTypeIn");
            this.radActionTypeIn.Name = "radActionTypeIn";
            this.radActionTypeIn.TabStop = true;
            this.radActionTypeIn.UseVisualStyleBackColor = true;
            this.radActionTypeIn.CheckedChanged += new System.EventHandler(this.RadActionType_CheckedChanged);
            // 
            // radActionTypeEnter
            // 
            resources.ApplyResources(this.radActionTypeEnter, "radActionTypeEnter");
            this.radActionTypeEnter.Name = "radActionTypeEnter";
            this.radActionTypeEnter.TabStop = true;
            this.radActionTypeEnter.UseVisualStyleBackColor = true;
            this.radActionTypeEnter.CheckedChanged += new System.EventHandler(this.RadActionType_CheckedChanged);
            // 
            // txtActionName
            // 
            resources.ApplyResources(this.txtActionName, "txtActionName");
            this.txtActionName.Name = "txtActionName";
            this.txtActionName.TextChanged += new System.EventHandler(this.TxtActionName_TextChanged);
            // 
            // btnActionAddFBD
            // 
            resources.ApplyResources(this.btnActionAddFBD, "btnActionAddFBD");
            this.btnActionAddFBD.Name = "btnActionAddFBD";
            this.btnActionAddFBD.UseVisualStyleBackColor = true;
            this.btnActionAddFBD.Click += new System.EventHandler(this.BtnActionAddFBD_Click);
            this.btnActionAddFBD.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesBlock_KeyDown);
            // 
            // btnActionAddLD
            // 
            resources.ApplyResources(this.btnActionAddLD, "btnActionAddLD");
            this.btnActionAddLD.Name = "btnActionAddLD";
            this.btnActionAddLD.UseVisualStyleBackColor = true;
            this.btnActionAddLD.Click += new System.EventHandler(this.BtnActionAddLD_Click);
            this.btnActionAddLD.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesBlock_KeyDown);
            // 
            // btnActionAddIL
            // 
            resources.ApplyResources(this.btnActionAddIL, "btnActionAddIL");
            this.btnActionAddIL.Name = "btnActionAddIL";
            this.btnActionAddIL.UseVisualStyleBackColor = true;
            this.btnActionAddIL.Click += new System.EventHandler(this.BtnActionAddIL_Click);
            this.btnActionAddIL.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesBlock_KeyDown);
            // 
            // btnActionAddST
            // 
            resources.ApplyResources(this.btnActionAddST, "btnActionAddST");
            this.btnActionAddST.Name = "btnActionAddST";
            this.btnActionAddST.UseVisualStyleBackColor = true;
            this.btnActionAddST.Click += new System.EventHandler(this.BtnActionAddST_Click);
            this.btnActionAddST.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesBlock_KeyDown);
            // 
            // lblActionType
            // 
            resources.ApplyResources(this.lblActionType, "lblActionType");
            this.lblActionType.Name = "lblActionType";
            // 
            // lblActionName
            // 
            resources.ApplyResources(this.lblActionName, "lblActionName");
            this.lblActionName.Name = "lblActionName";
            // 
            // lblActionAdd
            // 
            resources.ApplyResources(this.lblActionAdd, "lblActionAdd");
            this.lblActionAdd.Name = "lblActionAdd";
            // 
            // btnActionMoveDown
            // 
            resources.ApplyResources(this.btnActionMoveDown, "btnActionMoveDown");
            this.btnActionMoveDown.Name = "btnActionMoveDown";
            this.btnActionMoveDown.UseVisualStyleBackColor = true;
            this.btnActionMoveDown.Click += new System.EventHandler(this.BtnActionMoveDown_Click);
            this.btnActionMoveDown.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesBlock_KeyDown);
            // 
            // btnActionMoveUp
            // 
            resources.ApplyResources(this.btnActionMoveUp, "btnActionMoveUp");
            this.btnActionMoveUp.Name = "btnActionMoveUp";
            this.btnActionMoveUp.UseVisualStyleBackColor = true;
            this.btnActionMoveUp.Click += new System.EventHandler(this.BtnActionMoveUp_Click);
            this.btnActionMoveUp.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesBlock_KeyDown);
            // 
            // btnActionDelete
            // 
            resources.ApplyResources(this.btnActionDelete, "btnActionDelete");
            this.btnActionDelete.Name = "btnActionDelete";
            this.btnActionDelete.UseVisualStyleBackColor = true;
            this.btnActionDelete.Click += new System.EventHandler(this.BtnActionDelete_Click);
            this.btnActionDelete.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesBlock_KeyDown);
            // 
            // lstActions
            // 
            resources.ApplyResources(this.lstActions, "lstActions");
            this.lstActions.FormattingEnabled = true;
            this.lstActions.Name = "lstActions";
            this.lstActions.SelectedIndexChanged += new System.EventHandler(this.LstActions_SelectedIndexChanged);
            this.lstActions.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesBlock_KeyDown);
            // 
            // FormPropertiesStep
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPropertiesStep";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.tabControl.ResumeLayout(false);
            this.tabPageStep.ResumeLayout(false);
            this.tabPageStep.PerformLayout();
            this.tabPageActions.ResumeLayout(false);
            this.tabPageActions.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageStep;
        private System.Windows.Forms.CheckBox chbInitialStep;
        private System.Windows.Forms.TabPage tabPageActions;
        private System.Windows.Forms.ListBox lstActions;
        private System.Windows.Forms.Button btnActionAddST;
        private System.Windows.Forms.Label lblActionAdd;
        private System.Windows.Forms.Button btnActionMoveDown;
        private System.Windows.Forms.Button btnActionMoveUp;
        private System.Windows.Forms.Button btnActionDelete;
        private System.Windows.Forms.Button btnActionAddIL;
        private System.Windows.Forms.Button btnActionAddFBD;
        private System.Windows.Forms.Button btnActionAddLD;
        private System.Windows.Forms.TextBox txtActionName;
        private System.Windows.Forms.Label lblActionName;
        private System.Windows.Forms.Label lblActionType;
        private System.Windows.Forms.RadioButton radActionTypeLeave;
        private System.Windows.Forms.RadioButton radActionTypeIn;
        private System.Windows.Forms.RadioButton radActionTypeEnter;
    }
}
