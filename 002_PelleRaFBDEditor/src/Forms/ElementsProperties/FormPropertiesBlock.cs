/*
 * Tool window opened at the mouse position for one function block. Each change to the name or the
 * execution number is written to the block at once, and the active FBD diagram is redrawn. There
 * is no cancel: Escape or Return just closes the window. A renamed block gets a new rectangle, and
 * its connections are rerouted through the parent form only when that rectangle changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.FBDEditor.Resources;

namespace PelleRa.FBDEditor.Forms.ElementsProperties
{
    /// <summary>
    /// Edits the instance name and the execution number of a function block; edits apply at once.
    /// </summary>
    public class FormPropertiesBlock : Form
    {
        private TextBox txtName = new TextBox() { Location = new Point(110, 10), Width = 150 };
        private TextBox txtType = new TextBox() { Location = new Point(110, 38), Width = 150, ReadOnly = true };
        /// <summary>
        /// Range is 1 to 500; the control does not accept values outside it.
        /// </summary>
        private NumericUpDown numExecutionNumber = new NumericUpDown() { Location = new Point(110, 66), Width = 70, Minimum = 1, Maximum = 500 };
        private FunctionBlock _block;
        private FormFBDDiagram _parentForm;

        public FormPropertiesBlock(FunctionBlock block, FormFBDDiagram parentForm)
        {
            Controls.Add(new Label() { Text = "Name:", Location = new Point(10, 13), AutoSize = true });
            Controls.Add(new Label() { Text = "Type:", Location = new Point(10, 41), AutoSize = true });
            Controls.Add(new Label() { Text = "Execution number:", Location = new Point(10, 69), AutoSize = true });
            Controls.AddRange(new Control[] { txtName, txtType, numExecutionNumber });
            ClientSize = new Size(275, 98);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            // KeyPreview lets the form see Escape and Return before the focused control does.
            KeyPreview = true;
            StartPosition = FormStartPosition.Manual;
            DesktopLocation = new Point(Cursor.Position.X, Cursor.Position.Y);
            KeyDown += FormPropertiesBlock_KeyDown;
            _block = block;
            _parentForm = parentForm;
            Text = String.Format(Strings.BlockProperties, _block.Name);
            txtName.Text = _block.Name;
            txtType.Text = _block.FullTypeName;
            // Clamps the block's number into the control's range for display, e.g. 0 shows as 1
            // and 700 as 500; the block itself is not changed here.
            numExecutionNumber.Value = Math.Max(numExecutionNumber.Minimum, Math.Min(numExecutionNumber.Maximum, (decimal)_block.ExecutionNumber));
            // Handlers are attached only after the initial values are set, so filling the controls
            // does not write back to the block.
            txtName.TextChanged += TxtName_TextChanged;
            numExecutionNumber.ValueChanged += NumExecutionNumber_ValueChanged;
        }

        private void TxtName_TextChanged(object sender, EventArgs e)
        {
            _block.Name = txtName.Text;
            // The old rectangle is kept so that a size change caused by the new name can be
            // detected.
            Rectangle rectangle = _block.Rectangle;
            _block.Rectangle = _block.PrepareRectangle();
            if (rectangle != _block.Rectangle)
                _parentForm.UpdateConnections(_block);
            RefreshDiagram();
        }

        private void NumExecutionNumber_ValueChanged(object sender, EventArgs e)
        {
            _block.ExecutionNumber = (int)numExecutionNumber.Value;
            RefreshDiagram();
        }

        private void FormPropertiesBlock_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Return)
                Close();
        }

        private void RefreshDiagram()
        {
            // The diagram redrawn is the active MDI child, not _parentForm; with no active FBD
            // window nothing is redrawn.
            FormFBDDiagram form = PelleRaBridge.GetActiveFormWithFBDDiagram();
            if (form != null)
            {
                form.Diagram.EditElement(_block);
                form.RefreshDiagram();
            }
        }
    }
}
