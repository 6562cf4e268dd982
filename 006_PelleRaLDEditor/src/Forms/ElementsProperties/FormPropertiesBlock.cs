/*
 * Tool window that edits a function block's name and execution number live: each change is written
 * straight into the block, the block's rectangle is recomputed, connections are rerouted when its
 * bounds change, and the active LD diagram is redrawn. Escape or Return in any field closes the
 * window, and the edits made so far stay applied.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes.Diagram;

namespace PelleRa.LDEditor.Forms.ElementsProperties {
	public partial class FormPropertiesBlock : Form {
		#region Public fields
		#endregion
		#region Private fields
		private FunctionBlock _block;
		private FormLDDiagram _parentForm;
		#endregion
		#region Methods

        /// <summary>
        /// Constructor of new istance of FormPropertiesBlock.
        /// </summary>
		public FormPropertiesBlock(FunctionBlock block, FormLDDiagram parentForm) {
			InitializeComponent();
            this.DesktopLocation = new Point(Cursor.Position.X, Cursor.Position.Y);
			_block = block;
			_parentForm = parentForm;
			this.Text = String.Format(Resources.Strings.BlockProperties, _block.Name);
			// _block must already be assigned here, because setting Text raises TextChanged, which
			// writes the name back into the block and recomputes its rectangle.
			txtName.Text = _block.Name;
			txtType.Text = _block.FullTypeName;
			// The stored number is clamped into the control's 1..500 range first, because
			// NumericUpDown throws when Value falls outside Minimum..Maximum; e.g. a stored 0
			// shows as 1, while 700 becomes 500 and ValueChanged then writes 500 back to the
			// block.
			numExecutionNumber.Value = Math.Max(numExecutionNumber.Minimum, Math.Min(numExecutionNumber.Maximum, (decimal)_block.ExecutionNumber));
		}

        private void TxtName_TextChanged(object sender, EventArgs e) {
            _block.Name = txtName.Text;
            // The old bounds are kept so connections are rerouted only when the new name actually
            // changes the block's rectangle.
            Rectangle rectangle = _block.Rectangle;
            _block.Rectangle = _block.PrepareRectangle();
            if (rectangle != _block.Rectangle) {
                _parentForm.UpdateConnections(_block);
            }
            RefreshDiagram();
        }

        private void NumExecutionNumber_ValueChanged(object sender, EventArgs e) {
            _block.ExecutionNumber = (int)numExecutionNumber.Value;
            RefreshDiagram();
        }

        private void FormPropertiesBlock_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Return) {
                this.Close();
            }
        }

        private void RefreshDiagram() {
            FormLDDiagram diagram = PelleRaBridge.GetActiveFormWithLDDiagram();
			if (diagram != null) {
				diagram.Diagram.EditElement(_block);
				diagram.RefreshDiagram();
			}
		}
    
		#endregion
		#region Properties
		#endregion
	}
}
