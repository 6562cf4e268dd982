/*
 * Live property editor for one Function element of an FBD diagram, covering its execution number,
 * input count and variant (VMCode with argument and return types). The constructor copies the
 * element's values into the controls and fills the variant list from the element's own Versions
 * or, if those are null, from the loader's last loaded namespaces. Each control's change handler
 * writes straight into the element and then calls RefreshDiagram, so edits apply at once with no
 * OK or Cancel step. Escape or Enter only closes the window.
 */
using PelleRa.FBDEditor.Resources;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Forms;
using PelleRa.SADlg;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace PelleRa.FBDEditor.Forms.ElementsProperties
{
    public class FormPropertiesFunction : Form
    {
        /// <summary>
        /// Function element
        /// </summary>
        private Function _function;

        private IContainer components;
        private TextBox txtType;
        private Label lblType;
        private NumericUpDown numExecutionNumber;
        private Label lblExecutionNumber;
        private Label lblNumberOfInputs;
        private NumericUpDown numNumberOfInputs;
        private ComboBox cbAltVariant;
        private Label lblFunctionVariant;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="element">
        /// Function element to set parameters for.
        /// </param>
        /// <param name="currentDiagram">
        /// Current block diagram.
        /// </param>
        public FormPropertiesFunction(Function element, FormFBDDiagram currentDiagram)
        {
            InitializeComponent();

            // set window position near cursor
            DesktopLocation = new System.Drawing.Point(Cursor.Position.X, Cursor.Position.Y);

            // recognized element
            _function = element;

            // window title
            Text = string.Format(Strings.FunctionProperties, _function.TypeName);

            // return type
            txtType.Text = _function.FullTypeName;

            // execution number
            numExecutionNumber.Value = _function.ExecutionNumber;

            // input parameters.
            if (_function.NumberOfInputs == 0)
                numNumberOfInputs.Enabled = false;
            else
            {
                // reset number of inputs
                _function.NumberOfInputs = _function.Inputs.Count;
                
                // Assigning Value fires NumNumberOfInputs_ValueChanged when it differs from the
                // designer default of 2, so the element is refreshed with equal old and new
                // counts. A count outside 2..15 makes NumericUpDown throw.
                numNumberOfInputs.Value = _function.NumberOfInputs;
            }

            List<FunctionInfo> list = null;
            FunctionInfo current = null;
            if (_function.Versions != null)
                list = _function.Versions;
            else
                list = FindFuncs(currentDiagram._activeLoader.LastLoadedNamespaces, element.TypeName);

            // The variant label and combo box are shown only when at least one version is known.
            if (list != null && list.Count > 0)
            {
                lblFunctionVariant.Visible = cbAltVariant.Visible = true;
                current = null;
                foreach (var item in list)
                {
                    // If several versions share the element's VMCode, the last one wins. If none
                    // matches, nothing is selected, and the element's types stay unchanged.
                    if(item.VMCode == _function.VMCode)
                        current = item;
                    cbAltVariant.Items.Add(item);
                }
                if (current != null)
                    cbAltVariant.SelectedItem = current;
            }
            else
            {
                lblFunctionVariant.Visible = cbAltVariant.Visible = false;
            }

            // The setting defaults to 1, so unless it is set to 0 the variants are listed but
            // cannot be chosen.
            if (ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.FBDEditor.1.AutomaticFunctionVariants", 1) != 0)
            {
                cbAltVariant.Enabled = false;
            }
        }

        /// <summary>
        /// Namespaces are searched in list order with a case-insensitive, current-culture name
        /// match. The first match returns its Versions, and no match returns null.
        /// </summary>
        private List<FunctionInfo> FindFuncs(List<NamespaceInfo> nmsp, string nazwa)
        {
            int index;
            List<FunctionsInfo> tmp;
            foreach (var ns in nmsp)
            {
                tmp = ns.Functions;
                index = tmp.FindIndex(x => nazwa.Equals(x.Name, StringComparison.CurrentCultureIgnoreCase));
                if (index != -1)
                    return ns.Functions[index].Versions;
            }

            return null;
        }

        /// <summary>
        /// Erase attached connections when new input number is selected.
        /// </summary>
        private void NumNumberOfInputs_ValueChanged(object sender, EventArgs e)
        {
            // The old count is read from NumberOfInputs before the next line overwrites it, so
            // these two lines must keep this order.
            _function.ChangeNumberOfInputs(_function.NumberOfInputs, Convert.ToInt16(numNumberOfInputs.Value));
            _function.NumberOfInputs = Convert.ToInt16(numNumberOfInputs.Value);
            RefreshDiagram();
        }

        /// <summary>
        /// Change FB execution number.
        /// </summary>
        private void NumExecutionNumber_ValueChanged(object sender, EventArgs e)
        {
            _function.ExecutionNumber = Convert.ToInt16(numExecutionNumber.Value);
            RefreshDiagram();
        }

        private void FormPropertiesFunction_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Enter)
                Close();
        }

        /// <summary>
        /// Targets whichever FBD diagram form is active now, which need not be the one passed to
        /// the constructor. Does nothing when none is active.
        /// </summary>
        private void RefreshDiagram()
        {
            FormFBDDiagram current = PelleRaBridge.GetActiveFormWithFBDDiagram();

            if (current != null)
            {
                current.Diagram.EditElement(_function);
                current.RefreshDiagram();
            }
        }

        private void cbAltVariant_SelectedValueChanged(object sender, EventArgs e)
        {
            object item = cbAltVariant.SelectedItem;

            if (item != null)
            {
                FunctionInfo info = (FunctionInfo)item;
                _function.VMCode = info.VMCode;
                // Inputs beyond the variant's argument list reuse the last argument's type. For
                // example, with 3 args and 5 inputs, inputs 3 and 4 both take the type of Args[2].
                for (int i = 0; i < _function.Inputs.Count; i++)
                {
                    Input input = _function.Inputs[i];
                    if (i < info.Args.Count)
                        input.Type = info.Args[i].Type;
                    else
                        input.Type = info.Args[info.Args.Count - 1].Type;
                }
                _function.Output.Type = info.Return;
                RefreshDiagram();
            }
        }

        /// <summary>
        /// Each variant is labelled with the type name of its last argument, or "None" when it has
        /// no arguments.
        /// </summary>
        private void cbAltVariant_Format(object sender, ListControlConvertEventArgs e)
        {
            List<ArgumentInfo> items = ((FunctionInfo)e.ListItem).Args;

            if (items.Count > 0)
                e.Value = items[items.Count - 1].Type.Name;
            else
                e.Value = "None";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the limits of 1..500 for execution number and 2..15 for inputs. The text box and
        /// both numeric boxes send KeyDown to the close handler, but the combo box does not.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormPropertiesFunction));
            txtType = new TextBox();
            lblType = new Label();
            numExecutionNumber = new NumericUpDown();
            lblExecutionNumber = new Label();
            lblNumberOfInputs = new Label();
            numNumberOfInputs = new NumericUpDown();
            cbAltVariant = new ComboBox();
            lblFunctionVariant = new Label();
            ((ISupportInitialize)numExecutionNumber).BeginInit();
            ((ISupportInitialize)numNumberOfInputs).BeginInit();
            SuspendLayout();
            // 
            // txtType
            // 
            resources.ApplyResources(txtType, "txtType");
            txtType.Name = "txtType";
            txtType.ReadOnly = true;
            txtType.TabStop = false;
            txtType.KeyDown += new KeyEventHandler(FormPropertiesFunction_KeyDown);
            // 
            // lblType
            // 
            resources.ApplyResources(lblType, "lblType");
            lblType.Name = "lblType";
            // 
            // numExecutionNumber
            // 
            resources.ApplyResources(numExecutionNumber, "numExecutionNumber");
            numExecutionNumber.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            numExecutionNumber.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numExecutionNumber.Name = "numExecutionNumber";
            numExecutionNumber.Value = new decimal(new int[] { 1, 0, 0, 0 });
            numExecutionNumber.ValueChanged += new EventHandler(NumExecutionNumber_ValueChanged);
            numExecutionNumber.KeyDown += new KeyEventHandler(FormPropertiesFunction_KeyDown);
            // 
            // lblExecutionNumber
            // 
            resources.ApplyResources(lblExecutionNumber, "lblExecutionNumber");
            lblExecutionNumber.Name = "lblExecutionNumber";
            // 
            // lblNumberOfInputs
            // 
            resources.ApplyResources(lblNumberOfInputs, "lblNumberOfInputs");
            lblNumberOfInputs.Name = "lblNumberOfInputs";
            // 
            // numNumberOfInputs
            // 
            resources.ApplyResources(numNumberOfInputs, "numNumberOfInputs");
            numNumberOfInputs.Maximum = new decimal(new int[] { 15, 0, 0, 0 });
            numNumberOfInputs.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
            numNumberOfInputs.Name = "numNumberOfInputs";
            numNumberOfInputs.Value = new decimal(new int[] { 2, 0, 0, 0 });
            numNumberOfInputs.ValueChanged += new EventHandler(NumNumberOfInputs_ValueChanged);
            numNumberOfInputs.KeyDown += new KeyEventHandler(FormPropertiesFunction_KeyDown);
            // 
            // cbAltVariant
            // 
            resources.ApplyResources(cbAltVariant, "cbAltVariant");
            cbAltVariant.DropDownStyle = ComboBoxStyle.DropDownList;
            cbAltVariant.FormattingEnabled = true;
            cbAltVariant.Name = "cbAltVariant";
            cbAltVariant.Format += new ListControlConvertEventHandler(cbAltVariant_Format);
            cbAltVariant.SelectedValueChanged += new EventHandler(cbAltVariant_SelectedValueChanged);
            // 
            // lblFunctionVariant
            // 
            resources.ApplyResources(lblFunctionVariant, "lblFunctionVariant");
            lblFunctionVariant.Name = "lblFunctionVariant";
            // 
            // FormPropertiesFunction
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(cbAltVariant);
            Controls.Add(lblFunctionVariant);
            Controls.Add(numNumberOfInputs);
            Controls.Add(lblNumberOfInputs);
            Controls.Add(numExecutionNumber);
            Controls.Add(lblExecutionNumber);
            Controls.Add(txtType);
            Controls.Add(lblType);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormPropertiesFunction";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)numExecutionNumber).EndInit();
            ((ISupportInitialize)numNumberOfInputs).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
