/*
 * Edits one output variable element of an LD diagram. A VariableSelector is given the diagram's
 * types and globals, and each VariableChanged writes the new name and type into the element. It
 * then resizes the element, reroutes its connections when its rectangle changed, and redraws. The
 * POU I/O checkbox mirrors the element's flag and enables the order button. That button lets the
 * user reorder all flagged output variables in FormIOOrder, then moves them to the end of the
 * diagram's element list.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.SADlg;
using PelleRa.LDEditor.Classes.Drawable;
using PelleRa.GraphicEditor.Classes.Menu;
using System.Collections.Generic;
using PelleRa.LDEditor.Resources;
using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Controls;

namespace PelleRa.LDEditor.Forms.ElementsProperties
{
    public class FormPropertiesOutputVariable : Form
    {
        private OutputVariable _variable;
        private FormLDDiagram _parentForm;

        private IContainer components;
        private ToolTip toolTip1;
        private VariableSelector variableSelector1;
        private Button bOrderIO;
        private CheckBox chkPOUIO;

        public FormPropertiesOutputVariable(OutputVariable variable, FormLDDiagram parentForm)
        {
            InitializeComponent();
            DesktopLocation = new Point(Cursor.Position.X, Cursor.Position.Y);
            _variable = variable;
            _parentForm = parentForm;
            Text = string.Format(Strings.VariableProperties, _variable.Name);

            variableSelector1.SetTypes(parentForm.Diagram.Types);
            variableSelector1.SetGlobals(_parentForm.Diagram.GlobalVariables);

            variableSelector1.TypeInfo = _variable.Type;
            variableSelector1.VariableChanged += variableSelector1_VariableChanged;
            variableSelector1.VariableName = _variable.Name;
            variableSelector1.FormDiagram = parentForm;
            // When the flag is true, this runs chkPOUIO_CheckedChanged, which also enables the
            // order button.
            chkPOUIO.Checked = _variable.IsPOUInputOrOutput;

            // The POU I/O checkbox and order button are hidden for POU content. For Function content
            // they are also hidden whenever a variable is given.
            if (parentForm.Diagram.ContentType == ContentTypeEnum.POU)
            {
                chkPOUIO.Visible = false;
                bOrderIO.Visible = false;
            }
            else if (parentForm.Diagram.ContentType == ContentTypeEnum.Function)
            {
                if (_variable != null)
                {
                    chkPOUIO.Visible = false;
                    bOrderIO.Visible = false;
                }
            }
        }

        /// <summary>
        /// Writes the selector's choice into the element, then settles the POU I/O checkbox and the
        /// element's layout.
        /// </summary>
        private void variableSelector1_VariableChanged(string name, BuildInTypeInfo typeInfo)
        {
            _variable.Name = name;
            _variable.Type = typeInfo;
            // A global variable can't be POU I/O: unchecking also clears the element's flag and
            // disables the order button through chkPOUIO_CheckedChanged.
            if (variableSelector1.IsGlobal)
            {
                chkPOUIO.Enabled = false;
                chkPOUIO.Checked = false;
            }
            else
            {
                chkPOUIO.Enabled = true;
            }
            // In a Function, this overrides the global rule above. A variable named like the diagram's
            // ProductName is forced to be POU I/O; any other name clears it.
            if (_parentForm.Diagram.ContentType == ContentTypeEnum.Function)
            {
                if (variableSelector1.VariableName == _parentForm.Diagram.ProductName)
                {
                    chkPOUIO.Checked = true;
                    chkPOUIO.Enabled = false;
                }
                else
                {
                    chkPOUIO.Checked = false;
                    chkPOUIO.Enabled = true;
                }
            }
            // Rectangle is a value type, so oldRect keeps the previous bounds, and connections are
            // updated only when position or size actually changed.
            System.Drawing.Rectangle oldRect = _variable.Rectangle;
            _variable.Rectangle = _variable.PrepareRectangle();

            if (oldRect != _variable.Rectangle)
            {
                _parentForm.UpdateConnections(_variable);
            }

            RefreshDiagram();
        }

        /// <summary>
        /// Edits and redraws through whichever LD diagram form is active, not necessarily
        /// _parentForm; with none active, nothing is redrawn.
        /// </summary>
        private void RefreshDiagram()
        {
            FormLDDiagram currentForm = PelleRaBridge.GetActiveFormWithLDDiagram();
            if (currentForm != null)
            {
                currentForm.Diagram.EditElement(_variable);
                currentForm.RefreshDiagram();
            }
        }

        /// <summary>
        /// Keeps the element's flag and the order button in step with the checkbox; the button is
        /// usable only while the flag is set.
        /// </summary>
        private void chkPOUIO_CheckedChanged(object sender, EventArgs e)
        {
            _variable.IsPOUInputOrOutput = chkPOUIO.Checked;
            bOrderIO.Enabled = chkPOUIO.Checked;
        }

        private void bOrderIO_Click(object sender, EventArgs e)
        {
            List<VarConst> ios = new List<VarConst>();
            // Only output variables flagged as POU I/O are collected, in their current
            // element-list order.
            _parentForm.Diagram.GetElements<OutputVariable>().ForEach(delegate (OutputVariable io) {
                if (io.IsPOUInputOrOutput) {
                    ios.Add(io);
                }
            });
            GraphicEditor.Forms.FormIOOrder foio = new GraphicEditor.Forms.FormIOOrder(ios);
            foio.ShowDialog();

            // Removing and re-adding moves the flagged variables to the end of Elements, in the
            // order the list holds after the dialog closes.
            _parentForm.Diagram.Elements.RemoveAll((IDrawable v) => { return (v is VarConst) && ios.Contains(v as VarConst); });

            ios.ForEach(delegate (VarConst v) { _parentForm.Diagram.Elements.Add(v); });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPropertiesOutputVariable));
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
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
            ((System.Windows.Forms.Control)this.variableSelector1).Name = "variableSelector1";
            this.variableSelector1.TypeInfo = ((PelleRa.GraphicEditor.Classes.Menu.BuildInTypeInfo)(resources.GetObject("variableSelector1.TypeInfo")));
            this.variableSelector1.TypeSelectorDisabled = false;
            this.variableSelector1.VariableName = string.Empty;
            this.variableSelector1.VariableValue = string.Empty;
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
            // FormPropertiesOutputVariable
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
            this.Name = "FormPropertiesOutputVariable";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
