/*
 * A WinForms dialog that edits one diagram variable in place: each change to name, type, value or
 * the POU input/output flag is written straight onto the Variable, and the diagram is redrawn. The
 * constructor fills the type list from the diagram and picks local or global mode. Name edits look
 * the name up in the global variable collection; a match copies its type and initial value and
 * locks the type, value and IO controls through SetAsGlobal. Value edits tokenize the text to
 * infer the type and flag bad literals. The order button re-sequences POU inputs or outputs inside
 * the diagram's element list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.FBDEditor.Classes.Drawable;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Forms;
using PelleRa.Public;
using PelleRa.STComp05;
using FBDStrings = PelleRa.FBDEditor.Resources.Strings;
using GraphicStrings = PelleRa.GraphicEditor.Resources.Strings;

namespace PelleRa.FBDEditor.Forms.ElementsProperties
{
    /// <summary>
    /// A Form which shows the properties of a Variable.
    /// </summary>
    public class FormPropertiesVariable : Form
    {
        /// <summary>
        /// The element being edited. Handlers change it directly, so closing the form keeps every
        /// edit and there is no cancel path.
        /// </summary>
        private Variable _variable;
        private FormFBDDiagram _parentForm;
        private GlobalVariableCollection _globalVariables;
        /// <summary>
        /// Created on the first value edit and reused afterwards; its options are refreshed on
        /// every edit.
        /// </summary>
        private STTokenizer _tokenizer;

        private System.ComponentModel.IContainer components;
        private Label label1;
        private Label label2;
        private TextBox txtName;
        private ComboBox cmbType;
        private Label lblModeLabel;
        private Label lblMode;
        private Button bSelectGlobal;
        private ToolTip toolTip1;
        private CheckBox chkPOUIO;
        private Button bOrderIO;
        private ErrorProvider errorProvider1;
        private TextBox txtValue;
        private Label label3;

        public FormPropertiesVariable(Variable variable, FormFBDDiagram parentForm)
        {
            InitializeComponent();
            DesktopLocation = new Point(Cursor.Position.X, Cursor.Position.Y);
            // The same handler is also attached to txtName and cmbType in InitializeComponent, so
            // Escape, Return and F2 work while those controls have focus.
            KeyDown += FormPropertiesVariable_KeyDown;

            _variable = variable;
            _parentForm = parentForm;
            _globalVariables = _parentForm.Diagram.GlobalVariables;

            List<BuildInTypeInfo> types = parentForm.Diagram.Types;
            // Items must exist before SelectedItem is set. A resulting selection change runs
            // CmbType_SelectedIndexChanged, which writes a fresh BuildInTypeInfo back to the
            // variable.
            types.ForEach(t => cmbType.Items.Add(t));
            cmbType.SelectedItem = _variable.Type;

            Text = string.Format(FBDStrings.VariableProperties, _variable.Name);
            // Handlers are already wired, so a non-empty name here runs TxtName_TextChanged with
            // its global lookup, value sync and redraw.
            txtName.Text = _variable.Name;
            chkPOUIO.Checked = _variable.IsPOUInputOrOutput;

            // Program diagrams hide the POU IO checkbox and order button. Function diagrams also
            // hide them when editing an OutputVariable.
            if (parentForm.Diagram.ContentType == ContentTypeEnum.Program)
            {
                chkPOUIO.Visible = false;
                bOrderIO.Visible = false;
            }
            else if (parentForm.Diagram.ContentType == ContentTypeEnum.Function && _variable is OutputVariable)
            {
                chkPOUIO.Visible = false;
                bOrderIO.Visible = false;
            }

            txtName.AutoCompleteCustomSource.Clear();
            txtName.AutoCompleteCustomSource.AddRange(_globalVariables.GetNames());

            if (_globalVariables != null && _globalVariables.Contains(_variable.Name))
            {
                SetAsGlobal(true);
                return;
            }
            SetAsGlobal(false);
        }

        private void TxtName_TextChanged(object sender, EventArgs e)
        {
            // An invalid name only shows an error icon; the text is still applied to the variable
            // below.
            if (STUtils.IsValidIdentificatorNameEx(txtName.Text, false, false, false))
                errorProvider1.SetError(txtName, string.Empty);
            else
                errorProvider1.SetError(txtName, string.Format(FBDStrings.VariableNameIsNotValidIdentifier, txtName.Text));

            _variable.Name = txtName.Text;

            // When a global matches, its type and non-null initial value are taken over.
            // SelectedIndex may add a new combo item through GetTypeIndex.
            SCPDev_VarInfo? globalVariable = _globalVariables.GetByName(_variable.Name);
            if (_globalVariables != null && globalVariable.HasValue)
            {
                cmbType.SelectedIndex = GetTypeIndex(globalVariable.Value.UserTypeName);
                if (globalVariable.Value.UserInitValue != null)
                    _variable.Value = globalVariable.Value.UserInitValue;
                SetAsGlobal(true);
            }
            else
            {
                SetAsGlobal(false);
            }

            // This runs after SetAsGlobal, so in a Function diagram its Checked and Enabled values
            // are the ones that remain. A name equal to the diagram's ProductName forces the flag
            // on and locks it; any other name clears it.
            if (_parentForm.Diagram.ContentType == ContentTypeEnum.Function)
            {
                if (txtName.Text == _parentForm.Diagram.ProductName)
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

            _parentForm.Diagram.SetValue(_variable);
            // Assigning the text fires txtValue_TextChanged when it differs, which re-tokenizes
            // the value.
            txtValue.Text = _variable.Value;

            // The new text may change the element's bounds. Connections are recomputed only when
            // the rectangle actually changed.
            Rectangle oldRectangle = _variable.Rectangle;
            _variable.Rectangle = _variable.PrepareRectangle();
            if (oldRectangle != _variable.Rectangle)
                _parentForm.UpdateConnections(_variable);

            RefreshDiagram();
        }

        /// <summary>
        /// Global mode disables the type, IO and value controls. Enabled is cleared before Checked,
        /// so the CheckedChanged handler skips its SetAsGlobal(false) call and does not flip the
        /// mode back to local. In a Function diagram the value box is then enabled only while the
        /// IO flag is off.
        /// </summary>
        private void SetAsGlobal(bool isGlobal = true)
        {
            cmbType.Enabled = !isGlobal;
            chkPOUIO.Enabled = !isGlobal;
            txtValue.Enabled = !isGlobal;

            if (isGlobal)
            {
                lblMode.Text = GraphicStrings.GlobalVariable;
                chkPOUIO.Checked = false;
            }
            else
            {
                lblMode.Text = FBDStrings.LocalVariable;
            }

            if (_parentForm.Diagram.ContentType == ContentTypeEnum.Function)
                txtValue.Enabled = !chkPOUIO.Checked;
        }

        private void CmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection (index -1) leaves the type unchanged, but the diagram is still
            // redrawn.
            if (cmbType.SelectedItem != null)
                _variable.Type = new BuildInTypeInfo(cmbType.SelectedItem.ToString());
            RefreshDiagram();
        }

        private void FormPropertiesVariable_KeyDown(object sender, KeyEventArgs e)
        {
            // Both keys simply close the dialog, because edits are already applied.
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Return)
            {
                Close();
                return;
            }
            if (e.KeyCode == Keys.F2)
                SelectGlobalVariable();
        }

        private void SelectGlobalVariable()
        {
            FormGlobalVariables form = new FormGlobalVariables(_globalVariables);
            if (form.ShowDialog() == DialogResult.OK)
            {
                // Setting the name runs TxtName_TextChanged first; the lines after it then force
                // the controls into global mode.
                txtName.Text = form.Variable.UserVarName;
                cmbType.SelectedIndex = GetTypeIndex(form.Variable.UserTypeName);
                cmbType.Enabled = false;
                lblMode.Text = GraphicStrings.GlobalVariable;
                chkPOUIO.Enabled = false;
                chkPOUIO.Checked = false;
            }
        }

        private void RefreshDiagram()
        {
            // Redraws whichever FBD form is active, not necessarily _parentForm. If there is none,
            // nothing is redrawn.
            FormFBDDiagram form = PelleRaBridge.GetActiveFormWithFBDDiagram();
            if (form != null)
            {
                form.Diagram.EditElement(_variable);
                form.RefreshDiagram();
            }
        }

        private int GetTypeIndex(string value)
        {
            // Cuts the name at the first '[', '.', '?' or '$', e.g. "INT[10]" becomes "INT", and
            // compares that with each item's text. With no match, the full original string is
            // appended and its new index returned.
            string typeName = value.Split(new[] { '[', '.', '?', '$' })[0];
            for (int i = 0; i < cmbType.Items.Count; i++)
            {
                if (cmbType.Items[i].ToString() == typeName)
                    return i;
            }
            return cmbType.Items.Add(value);
        }

        private void bSelectGlobal_Click(object sender, EventArgs e)
        {
            SelectGlobalVariable();
        }

        private void chkPOUIO_CheckedChanged(object sender, EventArgs e)
        {
            // The order button is usable only while the flag is set. Toggling an enabled checkbox
            // always returns the variable to local mode.
            _variable.IsPOUInputOrOutput = chkPOUIO.Checked;
            bOrderIO.Enabled = chkPOUIO.Checked;
            if (chkPOUIO.Enabled)
                SetAsGlobal(false);
        }

        private void bOrderIO_Click(object sender, EventArgs e)
        {
            // Gathers every flagged element of the same kind as this one, inputs if it is an
            // InputVariable and outputs otherwise, in their current diagram order.
            List<VarConst> ios = new List<VarConst>();
            if (_variable is InputVariable)
            {
                _parentForm.Diagram.GetElements<InputVariable>().ForEach(io =>
                {
                    if (io.IsPOUInputOrOutput)
                        ios.Add(io);
                });
            }
            else
            {
                _parentForm.Diagram.GetElements<OutputVariable>().ForEach(io =>
                {
                    if (io.IsPOUInputOrOutput)
                        ios.Add(io);
                });
            }

            FormIOOrder form = new FormIOOrder(ios);
            form.ShowDialog();

            // The list's order is applied whatever the dialog returns. The elements are removed
            // and re-appended at the end, so their sequence in Elements follows the list while all
            // other elements keep their relative order.
            _parentForm.Diagram.Elements.RemoveAll(v => v is VarConst && ios.Contains(v as VarConst));
            ios.ForEach(v => _parentForm.Diagram.Elements.Add(v));
        }

        private void txtValue_TextChanged(object sender, EventArgs e)
        {
            // The value is stored before it is validated.
            _variable.Value = txtValue.Text;

            Rectangle oldRectangle = _variable.Rectangle;
            _variable.Rectangle = _variable.PrepareRectangle();
            if (oldRectangle != _variable.Rectangle)
                _parentForm.UpdateConnections(_variable);

            // Compiler options come from the main window only if the MDI parent implements the
            // interface; otherwise 0 is used.
            ICPDevAppMainWindow mainWindow = _parentForm.MdiParent as ICPDevAppMainWindow;
            int options = 0;
            if (mainWindow != null)
                options = mainWindow.GetCompilerSettingForProject(1, _parentForm.MasterProject);

            if (_tokenizer == null)
                _tokenizer = new STTokenizer(options);
            else
                _tokenizer.TokenizerOptions = options;

            // The whole text is tokenized from offset 0. If AdjustToZeroItem fails, no type is
            // inferred and IsInvalid keeps its previous value.
            TokenList tokens = _tokenizer.TokenizeSTStream(txtValue.Text.ToCharArray(), 0);
            if (tokens.AdjustToZeroItem())
            {
                string typeName = tokens.it.BuildInTypeName;
                // Short literal prefixes are mapped to full type names so they can match combo
                // entries, e.g. "T" becomes "TIME".
                switch (typeName)
                {
                    case "T":
                        typeName = "TIME";
                        break;
                    case "DT":
                        typeName = "DATE_AND_TIME";
                        break;
                    case "TOD":
                        typeName = "TIME_OF_DAY";
                        break;
                    case "D":
                        typeName = "DATE";
                        break;
                }

                // The type must be known to the global root and match a combo item
                // case-insensitively. If either check fails, nothing changes.
                if (!string.IsNullOrEmpty(typeName))
                {
                    int index;
                    STIdentifier identifier = _parentForm.GlobalRoot.QueryGlobalNameType(typeName, out index, new STTypeCat[0]);
                    if (identifier != null)
                    {
                        for (int i = 0; i < cmbType.Items.Count; i++)
                        {
                            BuildInTypeInfo type = (BuildInTypeInfo)cmbType.Items[i];
                            if (string.Compare(type.Name, typeName, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                cmbType.SelectedIndex = i;
                                _variable.Type = new BuildInTypeInfo(cmbType.Items[i].ToString());
                                _variable.IsInvalid = false;
                                errorProvider1.SetError(txtValue, string.Empty);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // An empty type name marks the value invalid. Clearing the selection fires the
                    // combo handler, which leaves the type alone because nothing is selected. The
                    // range error is reported to the tokenizer, and the last error's description
                    // is shown.
                    cmbType.Enabled = false;
                    cmbType.SelectedIndex = -1;
                    _variable.IsInvalid = true;
                    _tokenizer.Errors.ReportStandardError(0, STStandardErrors.seRangeError, null);
                    errorProvider1.SetError(txtValue, _tokenizer.Errors.Items[_tokenizer.Errors.Items.Count - 1].Description);
                }
            }

            // A valid, non-empty value is copied to every VarConst with the same name whose value
            // is still empty.
            if (!_variable.IsInvalid && !string.IsNullOrEmpty(_variable.Value))
            {
                foreach (IDrawable element in _parentForm.Diagram.Elements)
                {
                    VarConst varConst = element as VarConst;
                    if (varConst != null && varConst.Name.Equals(_variable.Name) && string.IsNullOrEmpty(varConst.Value))
                        varConst.Value = _variable.Value;
                }
            }

            RefreshDiagram();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout that also wires all event handlers; the resource keys drive the texts,
        /// tooltips and error-icon placement.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPropertiesVariable));
            this.label1 = new Label();
            this.label2 = new Label();
            this.txtName = new TextBox();
            this.cmbType = new ComboBox();
            this.lblModeLabel = new Label();
            this.lblMode = new Label();
            this.bSelectGlobal = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.bOrderIO = new Button();
            this.chkPOUIO = new CheckBox();
            this.errorProvider1 = new ErrorProvider(this.components);
            this.txtValue = new TextBox();
            this.label3 = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.errorProvider1.SetError(this.label1, resources.GetString("label1.Error"));
            this.errorProvider1.SetIconAlignment(this.label1, ((ErrorIconAlignment)(resources.GetObject("label1.IconAlignment"))));
            this.errorProvider1.SetIconPadding(this.label1, ((int)(resources.GetObject("label1.IconPadding"))));
            this.label1.Name = "label1";
            this.toolTip1.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.errorProvider1.SetError(this.label2, resources.GetString("label2.Error"));
            this.errorProvider1.SetIconAlignment(this.label2, ((ErrorIconAlignment)(resources.GetObject("label2.IconAlignment"))));
            this.errorProvider1.SetIconPadding(this.label2, ((int)(resources.GetObject("label2.IconPadding"))));
            this.label2.Name = "label2";
            this.toolTip1.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
            // 
            // txtName
            // 
            resources.ApplyResources(this.txtName, "txtName");
            this.txtName.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.txtName.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.errorProvider1.SetError(this.txtName, resources.GetString("txtName.Error"));
            this.errorProvider1.SetIconAlignment(this.txtName, ((ErrorIconAlignment)(resources.GetObject("txtName.IconAlignment"))));
            this.errorProvider1.SetIconPadding(this.txtName, ((int)(resources.GetObject("txtName.IconPadding"))));
            this.txtName.Name = "txtName";
            this.toolTip1.SetToolTip(this.txtName, resources.GetString("txtName.ToolTip"));
            this.txtName.TextChanged += new EventHandler(this.TxtName_TextChanged);
            this.txtName.KeyDown += new KeyEventHandler(this.FormPropertiesVariable_KeyDown);
            // 
            // cmbType
            // 
            resources.ApplyResources(this.cmbType, "cmbType");
            this.errorProvider1.SetError(this.cmbType, resources.GetString("cmbType.Error"));
            this.cmbType.FormattingEnabled = true;
            this.errorProvider1.SetIconAlignment(this.cmbType, ((ErrorIconAlignment)(resources.GetObject("cmbType.IconAlignment"))));
            this.errorProvider1.SetIconPadding(this.cmbType, ((int)(resources.GetObject("cmbType.IconPadding"))));
            this.cmbType.Name = "cmbType";
            this.toolTip1.SetToolTip(this.cmbType, resources.GetString("cmbType.ToolTip"));
            this.cmbType.SelectedIndexChanged += new EventHandler(this.CmbType_SelectedIndexChanged);
            this.cmbType.KeyDown += new KeyEventHandler(this.FormPropertiesVariable_KeyDown);
            // 
            // lblModeLabel
            // 
            resources.ApplyResources(this.lblModeLabel, "lblModeLabel");
            this.errorProvider1.SetError(this.lblModeLabel, resources.GetString("lblModeLabel.Error"));
            this.errorProvider1.SetIconAlignment(this.lblModeLabel, ((ErrorIconAlignment)(resources.GetObject("lblModeLabel.IconAlignment"))));
            this.errorProvider1.SetIconPadding(this.lblModeLabel, ((int)(resources.GetObject("lblModeLabel.IconPadding"))));
            this.lblModeLabel.Name = "lblModeLabel";
            this.toolTip1.SetToolTip(this.lblModeLabel, resources.GetString("lblModeLabel.ToolTip"));
            // 
            // lblMode
            // 
            resources.ApplyResources(this.lblMode, "lblMode");
            this.errorProvider1.SetError(this.lblMode, resources.GetString("lblMode.Error"));
            this.errorProvider1.SetIconAlignment(this.lblMode, ((ErrorIconAlignment)(resources.GetObject("lblMode.IconAlignment"))));
            this.errorProvider1.SetIconPadding(this.lblMode, ((int)(resources.GetObject("lblMode.IconPadding"))));
            this.lblMode.Name = "lblMode";
            this.toolTip1.SetToolTip(this.lblMode, resources.GetString("lblMode.ToolTip"));
            // 
            // bSelectGlobal
            // 
            resources.ApplyResources(this.bSelectGlobal, "bSelectGlobal");
            this.errorProvider1.SetError(this.bSelectGlobal, resources.GetString("bSelectGlobal.Error"));
            this.errorProvider1.SetIconAlignment(this.bSelectGlobal, ((ErrorIconAlignment)(resources.GetObject("bSelectGlobal.IconAlignment"))));
            this.errorProvider1.SetIconPadding(this.bSelectGlobal, ((int)(resources.GetObject("bSelectGlobal.IconPadding"))));
            this.bSelectGlobal.Name = "bSelectGlobal";
            this.toolTip1.SetToolTip(this.bSelectGlobal, resources.GetString("bSelectGlobal.ToolTip"));
            this.bSelectGlobal.UseVisualStyleBackColor = true;
            this.bSelectGlobal.Click += new EventHandler(this.bSelectGlobal_Click);
            // 
            // bOrderIO
            // 
            resources.ApplyResources(this.bOrderIO, "bOrderIO");
            this.errorProvider1.SetError(this.bOrderIO, resources.GetString("bOrderIO.Error"));
            this.errorProvider1.SetIconAlignment(this.bOrderIO, ((ErrorIconAlignment)(resources.GetObject("bOrderIO.IconAlignment"))));
            this.errorProvider1.SetIconPadding(this.bOrderIO, ((int)(resources.GetObject("bOrderIO.IconPadding"))));
            this.bOrderIO.Name = "bOrderIO";
            this.toolTip1.SetToolTip(this.bOrderIO, resources.GetString("bOrderIO.ToolTip"));
            this.bOrderIO.UseVisualStyleBackColor = true;
            this.bOrderIO.Click += new EventHandler(this.bOrderIO_Click);
            // 
            // chkPOUIO
            // 
            resources.ApplyResources(this.chkPOUIO, "chkPOUIO");
            this.errorProvider1.SetError(this.chkPOUIO, resources.GetString("chkPOUIO.Error"));
            this.errorProvider1.SetIconAlignment(this.chkPOUIO, ((ErrorIconAlignment)(resources.GetObject("chkPOUIO.IconAlignment"))));
            this.errorProvider1.SetIconPadding(this.chkPOUIO, ((int)(resources.GetObject("chkPOUIO.IconPadding"))));
            this.chkPOUIO.Name = "chkPOUIO";
            this.toolTip1.SetToolTip(this.chkPOUIO, resources.GetString("chkPOUIO.ToolTip"));
            this.chkPOUIO.UseVisualStyleBackColor = true;
            this.chkPOUIO.CheckedChanged += new EventHandler(this.chkPOUIO_CheckedChanged);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            resources.ApplyResources(this.errorProvider1, "errorProvider1");
            // 
            // txtValue
            // 
            resources.ApplyResources(this.txtValue, "txtValue");
            this.txtValue.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.txtValue.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.errorProvider1.SetError(this.txtValue, resources.GetString("txtValue.Error"));
            this.errorProvider1.SetIconAlignment(this.txtValue, ((ErrorIconAlignment)(resources.GetObject("txtValue.IconAlignment"))));
            this.errorProvider1.SetIconPadding(this.txtValue, ((int)(resources.GetObject("txtValue.IconPadding"))));
            this.txtValue.Name = "txtValue";
            this.toolTip1.SetToolTip(this.txtValue, resources.GetString("txtValue.ToolTip"));
            this.txtValue.TextChanged += new EventHandler(this.txtValue_TextChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.errorProvider1.SetError(this.label3, resources.GetString("label3.Error"));
            this.errorProvider1.SetIconAlignment(this.label3, ((ErrorIconAlignment)(resources.GetObject("label3.IconAlignment"))));
            this.errorProvider1.SetIconPadding(this.label3, ((int)(resources.GetObject("label3.IconPadding"))));
            this.label3.Name = "label3";
            this.toolTip1.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
            // 
            // FormPropertiesVariable
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.bOrderIO);
            this.Controls.Add(this.chkPOUIO);
            this.Controls.Add(this.bSelectGlobal);
            this.Controls.Add(this.lblMode);
            this.Controls.Add(this.cmbType);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblModeLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPropertiesVariable";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
