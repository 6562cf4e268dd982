/*
 * Tool window that edits a constant's value and derives its type from that value. Every text
 * change stores the value, resizes the constant and tokenizes the text with the project's compiler
 * setting. When a built-in type name comes back, it selects the matching entry of the diagram's
 * type list and sets that type on the constant. A value with no type name marks the constant
 * invalid, disables the type list and shows an error beside the text box. Choosing a type by hand
 * sets it directly, and each change redraws the active FBD diagram.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.Public;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.STComp05;
using PelleRa.FBDEditor.Resources;
using Constant = PelleRa.FBDEditor.Classes.Drawable.Constant;

namespace PelleRa.FBDEditor.Forms.ElementsProperties
{
    /// <summary>
    /// Edits the value of a constant; the type follows from the value, as in the LD editor.
    /// </summary>
    public class FormPropertiesConstant : Form
    {
        private TextBox txtValue = new TextBox() { Location = new Point(60, 10), Width = 180 };
        private ComboBox cmbType = new ComboBox() { Location = new Point(60, 38), Width = 180, DropDownStyle = ComboBoxStyle.DropDownList };
        private ErrorProvider errorProvider1 = new ErrorProvider() { BlinkStyle = ErrorBlinkStyle.NeverBlink };
        private Constant _constant;
        private FormFBDDiagram _parentForm;
        /// <summary>
        /// Created on the first text change and reused afterwards.
        /// </summary>
        private STTokenizer _tokenizer = null;

        public FormPropertiesConstant(Constant constant, FormFBDDiagram parentForm)
        {
            Controls.Add(new Label() { Text = "Value:", Location = new Point(10, 13), AutoSize = true });
            Controls.Add(new Label() { Text = "Type:", Location = new Point(10, 41), AutoSize = true });
            Controls.Add(txtValue);
            Controls.Add(cmbType);
            ClientSize = new Size(265, 70);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            KeyPreview = true;
            StartPosition = FormStartPosition.Manual;
            DesktopLocation = new Point(Cursor.Position.X, Cursor.Position.Y);
            KeyDown += FormPropertiesConstant_KeyDown;
            _constant = constant;
            _parentForm = parentForm;
            _parentForm.Diagram.Types.ForEach(t => cmbType.Items.Add(t));
            // Set before the type handler is attached, so this selection does not fire it.
            cmbType.SelectedItem = _constant.Type;
            Text = Strings.ConstantProperties;
            txtValue.TextChanged += TxtValue_TextChanged;
            cmbType.SelectedIndexChanged += CmbType_SelectedIndexChanged;
            // Assigned after the text handler is attached, so a non-empty value runs the type
            // detection once when the window opens.
            txtValue.Text = _constant.Value;
        }

        private void TxtValue_TextChanged(object sender, EventArgs e)
        {
            _constant.Value = txtValue.Text;
            Rectangle rectangle = _constant.Rectangle;
            _constant.Rectangle = _constant.PrepareRectangle();
            if (rectangle != _constant.Rectangle)
                _parentForm.UpdateConnections(_constant);

            ICPDevAppMainWindow master = _parentForm.MdiParent as ICPDevAppMainWindow;
            // Falls back to options 0 when the MDI parent does not implement ICPDevAppMainWindow.
            int tokenizerOptions = master != null ? master.GetCompilerSettingForProject(1, _parentForm.MasterProject) : 0;
            if (_tokenizer == null)
                _tokenizer = new STTokenizer(tokenizerOptions);
            else
                _tokenizer.TokenizerOptions = tokenizerOptions;

            TokenList tokenList = _tokenizer.TokenizeSTStream(txtValue.Text.ToCharArray(), 0);
            // When this returns false, the type, the list and the error marker keep their previous
            // state and only the redraw follows.
            if (tokenList.AdjustToZeroItem())
            {
                string type = tokenList.it.BuildInTypeName;
                // Short literal prefixes become full type names before the lookup, e.g. "T"
                // becomes "TIME" and "TOD" becomes "TIME_OF_DAY".
                switch (type)
                {
                    case "T": type = "TIME"; break;
                    case "DT": type = "DATE_AND_TIME"; break;
                    case "TOD": type = "TIME_OF_DAY"; break;
                    case "D": type = "DATE"; break;
                }
                if (!String.IsNullOrEmpty(type))
                {
                    // The first entry whose name matches, ignoring case, wins; if none matches,
                    // nothing on the constant changes.
                    for (int i = 0; i < cmbType.Items.Count; i++)
                    {
                        if (string.Compare(((BuildInTypeInfo)cmbType.Items[i]).Name, type, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            cmbType.Enabled = true;
                            cmbType.SelectedIndex = i;
                            // A new BuildInTypeInfo is built from the entry's text instead of
                            // storing the list item itself.
                            _constant.Type = new BuildInTypeInfo(cmbType.Items[i].ToString());
                            _constant.IsInvalid = false;
                            errorProvider1.SetError(txtValue, string.Empty);
                            break;
                        }
                    }
                }
                else
                {
                    cmbType.Enabled = false;
                    cmbType.SelectedIndex = -1;
                    _constant.IsInvalid = true;
                    // A range error at position 0 is reported, and the text shown is the
                    // description of the last entry in Errors.
                    _tokenizer.Errors.ReportStandardError(0, STStandardErrors.seRangeError, null);
                    errorProvider1.SetError(txtValue, _tokenizer.Errors.Items[_tokenizer.Errors.Items.Count - 1].Description);
                }
            }
            RefreshDiagram();
        }

        private void CmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores the null selection produced when the list is cleared to index -1 above.
            if (cmbType.SelectedItem != null)
            {
                _constant.Type = new BuildInTypeInfo(cmbType.SelectedItem.ToString());
                RefreshDiagram();
            }
        }

        private void FormPropertiesConstant_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Return)
                Close();
        }

        private void RefreshDiagram()
        {
            FormFBDDiagram form = PelleRaBridge.GetActiveFormWithFBDDiagram();
            if (form != null)
            {
                form.Diagram.EditElement(_constant);
                form.RefreshDiagram();
            }
        }
    }
}
