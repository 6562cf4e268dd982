/*
 * Tool window that binds a diagram input element, held as a Constant, to a variable name and type
 * picked in a variable selector, and marks whether it is an input or output of the POU. Each
 * selection writes the name and type into the element, adjusts the POU I/O checkbox, resizes the
 * element and redraws the active diagram. In global variable list diagrams the checkbox and the
 * ordering button are hidden. The ordering button opens a dialog on the POU I/O elements and then
 * re-appends them to the diagram's element list in the order of that list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Forms;
using PelleRa.LDEditor.Classes.Drawable;

namespace PelleRa.LDEditor.Forms.ElementsProperties {
	public partial class FormPropertiesInputVariable : Form {
		#region Public fields
		#endregion
		#region Private fields

		private Constant _variable;
		private FormLDDiagram _parentForm;
		#endregion
		#region Methods
        /// <summary>
        /// Constructor of new istance of FormPropertiesInputVariable.
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="parentForm"></param>
        public FormPropertiesInputVariable(Constant variable, FormLDDiagram parentForm) {
            InitializeComponent();
            this.DesktopLocation = new Point(Cursor.Position.X, Cursor.Position.Y);
            _variable = variable;
            _parentForm = parentForm;
            this.Text = String.Format(Resources.Strings.VariableProperties, _variable.Value);
            variableSelector1.SetTypes(parentForm.Diagram.Types);
            variableSelector1.SetGlobals(_parentForm.Diagram.GlobalVariables);
            variableSelector1.TypeInfo = _variable.Type;
            variableSelector1.VariableChanged += variableSelector1_VariableChanged;
            variableSelector1.VariableName = _variable.Value;
            // Setting Checked raises CheckedChanged when the value changes, which copies the flag
            // back into the element and enables or disables the order button to match.
            chkPOUIO.Checked = _variable.IsPOUInputOrOutput;

            if (parentForm.Diagram.ContentType == ContentTypeEnum.TYPE_GVL) {
                chkPOUIO.Visible = false;
                bOrderIO.Visible = false;
            }
        }

        private void variableSelector1_VariableChanged(string name, BuildInTypeInfo typeInfo) {
            _variable.Value = name;
            _variable.Type = typeInfo;
            // For a global variable the box is cleared and locked, which through CheckedChanged
            // also clears the element's flag and disables ordering.
            if (variableSelector1.IsGlobal) {
                chkPOUIO.Enabled = false;
                chkPOUIO.Checked = false;
            } else {
                chkPOUIO.Enabled = true;
            }
            // In a function diagram, a variable named like the diagram's ProductName is forced on
            // and locked, and any other name leaves the box cleared and enabled; this check runs
            // last, so it sets the final state.
            if (_parentForm.Diagram.ContentType == ContentTypeEnum.Function) {
                if (variableSelector1.VariableName == _parentForm.Diagram.ProductName) {
                    chkPOUIO.Checked = true;
                    chkPOUIO.Enabled = false;
                } else if (variableSelector1.VariableName != _parentForm.Diagram.ProductName) {
                    chkPOUIO.Checked = false;
                    chkPOUIO.Enabled = true;
                }
            }
            // The old bounds are kept so connections are rerouted only when the new name or type
            // changes the element's rectangle.
            Rectangle rectangle = _variable.Rectangle;
            _variable.Rectangle = _variable.PrepareRectangle();
            if (rectangle != _variable.Rectangle) {
                _parentForm.UpdateConnections(_variable);
            }
            RefreshDiagram();
        }

        private void RefreshDiagram() {
            FormLDDiagram diagram = PelleRaBridge.GetActiveFormWithLDDiagram();
            if (diagram != null) {
                diagram.Diagram.EditElement(_variable);
                diagram.RefreshDiagram();
            }
        }

		private void chkPOUIO_CheckedChanged(object sender, EventArgs e) {
            _variable.IsPOUInputOrOutput = chkPOUIO.Checked;
            bOrderIO.Enabled = chkPOUIO.Checked;
		}
		
        private void bOrderIO_Click(object sender, EventArgs e) {
            // Name and Value of each collected element are swapped while the dialog runs and
            // swapped back once it closes, so every element ends with its own fields.
            List<VarConst> ios = new List<VarConst>();
            _parentForm.Diagram.GetElements<Constant>().ForEach(
                io => {
                    // Elements whose Name starts with "cnstvar" are left out of the ordering.
                    if (io.IsPOUInputOrOutput && !((Constant)io).Name.StartsWith("cnstvar")) {
                        string swap = io.Name;
                        io.Name = io.Value;
                        io.Value = swap;
                        ios.Add(io);
                    }
                }
                );
            FormIOOrder formIOOrder = new FormIOOrder(ios);
            formIOOrder.ShowDialog();
            ios.ForEach(io => {
                if (io is Constant constant) {
                    string swap = constant.Name;
                    constant.Name = constant.Value;
                    constant.Value = swap;
                }
            });
            // Removing the collected elements and appending them again places them at the end of
            // the element list, in the order ios has after the dialog.
            _parentForm.Diagram.Elements.RemoveAll(v => v is VarConst ? ios.Contains(v as VarConst) : false);
            ios.ForEach(v => { _parentForm.Diagram.Elements.Add(v); });
		}
		#endregion
		#region Properties
		#endregion
	}
}
