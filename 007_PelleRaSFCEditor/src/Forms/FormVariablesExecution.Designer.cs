using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.SFCEditor.Classes;
using PelleRa.SFCEditor.Classes.Drawable;
using PelleRa.SFCEditor.Classes.Menu;
using PelleRa.SFCEditor.Resources;

namespace PelleRa.SFCEditor.Forms
{
    partial class FormVariablesExecution
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private GroupBox grpGlobalVariables;
        private DataGridView dgvGlobalVariables;
        private GroupBox grpLocalVariables;
        private DataGridView dgvLocalVariables;
        private DataGridViewTextBoxColumn ColumnName;
        private DataGridViewTextBoxColumn ColumnValue;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private FormSFCDiagram _form;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(FormVariablesExecution));
            this.grpGlobalVariables = new System.Windows.Forms.GroupBox();
            this.dgvGlobalVariables = new System.Windows.Forms.DataGridView();
            this.grpLocalVariables = new System.Windows.Forms.GroupBox();
            this.dgvLocalVariables = new System.Windows.Forms.DataGridView();
            this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.grpGlobalVariables.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvGlobalVariables)).BeginInit();
            this.grpLocalVariables.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvLocalVariables)).BeginInit();
            this.SuspendLayout();
            // 
            // grpGlobalVariables
            // 
            resources.ApplyResources(this.grpGlobalVariables, "grpGlobalVariables");
            this.grpGlobalVariables.Controls.Add(this.dgvGlobalVariables);
            this.grpGlobalVariables.Name = "grpGlobalVariables";
            this.grpGlobalVariables.TabStop = false;
            // 
            // dgvGlobalVariables
            // 
            resources.ApplyResources(this.dgvGlobalVariables, "dgvGlobalVariables");
            this.dgvGlobalVariables.AllowUserToAddRows = false;
            this.dgvGlobalVariables.AllowUserToDeleteRows = false;
            this.dgvGlobalVariables.AllowUserToResizeRows = false;
            this.dgvGlobalVariables.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvGlobalVariables.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnName,
            this.ColumnValue});
            this.dgvGlobalVariables.MultiSelect = false;
            this.dgvGlobalVariables.Name = "dgvGlobalVariables";
            this.dgvGlobalVariables.RowHeadersVisible = false;
            this.dgvGlobalVariables.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.DgvVariables_CellEndEdit);
            this.dgvGlobalVariables.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormVariablesExecution_KeyDown);
            // 
            // grpLocalVariables
            // 
            resources.ApplyResources(this.grpLocalVariables, "grpLocalVariables");
            this.grpLocalVariables.Controls.Add(this.dgvLocalVariables);
            this.grpLocalVariables.Name = "grpLocalVariables";
            this.grpLocalVariables.TabStop = false;
            // 
            // dgvLocalVariables
            // 
            resources.ApplyResources(this.dgvLocalVariables, "dgvLocalVariables");
            this.dgvLocalVariables.AllowUserToAddRows = false;
            this.dgvLocalVariables.AllowUserToDeleteRows = false;
            this.dgvLocalVariables.AllowUserToResizeRows = false;
            this.dgvLocalVariables.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvLocalVariables.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2});
            this.dgvLocalVariables.MultiSelect = false;
            this.dgvLocalVariables.Name = "dgvLocalVariables";
            this.dgvLocalVariables.RowHeadersVisible = false;
            this.dgvLocalVariables.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.DgvVariables_CellEndEdit);
            this.dgvLocalVariables.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormVariablesExecution_KeyDown);
            // 
            // ColumnName
            // 
            this.ColumnName.Frozen = true;
            resources.ApplyResources(this.ColumnName, "ColumnName");
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.ReadOnly = true;
            // 
            // ColumnValue
            // 
            this.ColumnValue.Frozen = true;
            resources.ApplyResources(this.ColumnValue, "ColumnValue");
            this.ColumnValue.Name = "ColumnValue";
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.Frozen = true;
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.Frozen = true;
            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            // 
            // FormVariablesExecution
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpLocalVariables);
            this.Controls.Add(this.grpGlobalVariables);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormVariablesExecution";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormVariablesExecution_KeyDown);
            this.grpGlobalVariables.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvGlobalVariables)).EndInit();
            this.grpLocalVariables.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvLocalVariables)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
