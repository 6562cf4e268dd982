/*
 * Edits one ladder variable, either a contact or a coil, directly through the shared Variable
 * object. The constructor loads the variable selector, shows only the panel for the variable's
 * kind, and tags each radio button with its enum value so the handlers can map a checked button
 * back to a type. Every edit writes straight into _variable and then redraws the active diagram
 * editor. The POU I/O checkbox enables the ordering button, which rebuilds the diagram's element
 * list from the order the ordering dialog leaves.
 */
using System;
using System.Windows.Forms;
using System.Linq;

using PelleRa.LDEditor.Classes.Drawable;
using PelleRa.LDEditor.Resources;
using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Classes.Diagram;

namespace PelleRa.LDEditor.Forms.ElementsProperties
{
    public partial class FormPropertiesVariable : Form
    {
        private Variable _variable;
        private FormLDDiagram _parentForm;

        public FormPropertiesVariable(Variable variable, FormLDDiagram parentForm)
        {
            InitializeComponent();
            // Opens the dialog at the mouse pointer.
            this.DesktopLocation = new System.Drawing.Point(Cursor.Position.X, Cursor.Position.Y);

            _variable = variable;
            _parentForm = parentForm;
            Text = string.Format(Strings.VariableProperties, _variable.Name);

            variableSelector1.FormDiagram = _parentForm;
            variableSelector1.SetTypes(parentForm.Diagram.Types);
            variableSelector1.TypeInfo = _variable.Type;
            variableSelector1.TypeSelectorDisabled = true;
            variableSelector1.SetGlobals(_parentForm.Diagram.GlobalVariables);
            variableSelector1.VariableName = _variable.Name;
            variableSelector1.VariableValue = _variable.Value;
            variableSelector1.VariableChanged += variableSelector1_VariableChanged;

            // The else branch casts to Coil, so any variable that is not a Contact must be a Coil
            // or the cast throws.
            if (_variable is Contact)
            {
                pnlCoils.Visible = false;

                // initialize contact radiobuttons
                radContactsNormallyOpen.Tag = ContactEnum.NormallyOpenContact;
                radContactsNormallyClosed.Tag = ContactEnum.NormallyClosedContact;
                radContactsPositiveTransitionSensing.Tag = ContactEnum.PositiveTransitionSensingContact;
                radContactsNegativeTransitionSensing.Tag = ContactEnum.NegativeTransitionSensingContact;

                RadioButton rad;

                // The tags must be set before this lookup, because it calls Tag.Equals on every
                // radio button in the panel; setting Checked also fires
                // RadContacts_CheckedChanged, which writes the same type back and redraws.
                rad = FindRadioButtonByTagOnPanel(pnlContacts, ((Contact)_variable).ContactType);
                rad.Checked = true;

                // Shrinks the form by the distance between the two panels' bottoms, so the hidden
                // coil panel leaves no blank area.
                Height -= pnlCoils.Bottom - pnlContacts.Bottom;
            }
            else
            {
                pnlContacts.Visible = false;

                // initialize coil radiobuttons
                radCoils.Tag = CoilEnum.Coil;
                radCoilsNegated.Tag = CoilEnum.NegatedCoil;
                radCoilsSet.Tag = CoilEnum.SetCoil;
                radCoilsReset.Tag = CoilEnum.ResetCoil;
                radCoilsPositiveTransitionSensing.Tag = CoilEnum.PositiveTransitionSensingCoil;
                radCoilsNegativeTransitionSensing.Tag = CoilEnum.NegativeTransitionSensingCoil;

                RadioButton rad;

                rad = FindRadioButtonByTagOnPanel(pnlCoils, ((Coil)_variable).CoilType);
                rad.Checked = true;
            }

            chkPOUIO.Checked = _variable.IsPOUInputOrOutput;

            // ST diagrams hide the POU input/output controls entirely.
            if (parentForm.Diagram.ContentType == ContentTypeEnum.ST)
            {
                chkPOUIO.Visible = false;
                bOrderIO.Visible = false;
            }
        }

        /// <summary>
        /// Copies the selector's name, type and value into the variable. A global cannot be a POU
        /// input or output, so the box is cleared and locked. In a Function diagram, a variable
        /// named like ProductName is forced on and locked.
        /// </summary>
        private void variableSelector1_VariableChanged(string name, BuildInTypeInfo typeInfo)
        {
            _variable.Name = name;
            _variable.Type = typeInfo;
            _variable.Value = variableSelector1.VariableValue;
            if (variableSelector1.IsGlobal)
            {
                chkPOUIO.Enabled = false;
                chkPOUIO.Checked = false;
            }
            else
            {
                chkPOUIO.Enabled = true;
            }

            if (_parentForm.Diagram.ContentType == ContentTypeEnum.Function &&
                variableSelector1.VariableName == _parentForm.Diagram.ProductName)
            {
                chkPOUIO.Checked = true;
                chkPOUIO.Enabled = false;
            }

            // A new name or type can change the element's bounds; connections are recomputed only
            // when the rectangle actually differs.
            var oldRect = _variable.Rectangle;
            _variable.Rectangle = _variable.PrepareRectangle();
            if (oldRect != _variable.Rectangle)
                _parentForm.UpdateConnections(_variable);

            RefreshDiagram();
        }

        private void RefreshDiagram()
        {
            // Redraws whichever LD editor is active, which need not be _parentForm; with none
            // active, nothing is redrawn.
            var editor = PelleRaBridge.GetActiveFormWithLDDiagram();
            if (editor != null)
            {
                editor.Diagram.EditElement(_variable);
                editor.RefreshDiagram();
            }
        }

        /// <summary>
        /// Reads the panel's checked button rather than sender and maps its Tag back to a
        /// ContactEnum.
        /// </summary>
        private void RadContacts_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rad = FindSelectedRadioButtonOnPanel(pnlContacts);

            Contact var = (Contact)_variable;
            var.ContactType = (ContactEnum)rad.Tag;

            RefreshDiagram();
        }
        private void RadCoils_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rad = FindSelectedRadioButtonOnPanel(pnlCoils);

            Coil var = (Coil)_variable;
            var.CoilType = (CoilEnum)rad.Tag;

            RefreshDiagram();
        }

        /// <summary>
        /// Scans every control on the panel and returns the last checked radio button, or null if
        /// none is checked.
        /// </summary>
        private RadioButton FindSelectedRadioButtonOnPanel(Panel panel)
        {
            RadioButton rad = null;
            foreach (Control ctrl in panel.Controls)
            {
                if (ctrl is RadioButton && ((RadioButton)ctrl).Checked)
                {
                    rad = (RadioButton)ctrl;
                }
            }
            return rad;
        }

        /// <summary>
        /// Equals compares the boxed enum values, so a matching Tag is found even though it is a
        /// different box; returns the last match or null.
        /// </summary>
        private RadioButton FindRadioButtonByTagOnPanel(Panel panel, object tag)
        {
            RadioButton rad = null;
            foreach (Control ctrl in panel.Controls)
            {
                if (ctrl is RadioButton && ((RadioButton)ctrl).Tag.Equals(tag))
                {
                    rad = (RadioButton)ctrl;
                }
            }
            return rad;
        }

        private void chkPOUIO_CheckedChanged(object sender, EventArgs e)
        {
            _variable.IsPOUInputOrOutput = chkPOUIO.Checked;

            // Ordering is only offered while the variable is marked as POU input or output.
            bOrderIO.Enabled = chkPOUIO.Checked;
        }

        private void bOrderIO_Click(object sender, EventArgs e)
        {
            var ios = new System.Collections.Generic.List<VarConst>();
            _parentForm.Diagram.GetElements<Variable>().ForEach(io =>
            {
                // Keeps POU I/O elements whose runtime type is this variable's type or a base of
                // it, e.g. other coils when a coil is edited.
                if (io.IsPOUInputOrOutput && io.GetType().IsAssignableFrom(_variable.GetType()))
                    ios.Add(io);
            });
            var form = new PelleRa.GraphicEditor.Forms.FormIOOrder(ios);
            form.ShowDialog();

            // Removes the collected elements and appends them again in the order ios holds after
            // the dialog, which moves them to the end of Elements.
            _parentForm.Diagram.Elements.RemoveAll(v => v is VarConst && ios.Contains(v as Variable));
            ios.ForEach(v => _parentForm.Diagram.Elements.Add(v));
        }
    }
}
