/*
 * Shows and edits the properties of one Function diagram element in a small tool window. The
 * constructor fills the read-only type box, the input count spinner and a list of alternative
 * variants, taken from the element's own Versions or, when those are null, found by type name in
 * the active loader's last loaded namespaces. Changing the input count or the chosen variant
 * writes straight into the element. RefreshDiagram then has the active LD diagram form re-edit and
 * redraw it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.SADlg;
using PelleRa.LDEditor.Classes;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.LDEditor.Classes.Drawable;
using PelleRa.LDEditor.Resources;

namespace PelleRa.LDEditor.Forms.ElementsProperties
{
    public class FormPropertiesFunction : Form
    {
        private Function _function;

        private IContainer components;
        private TextBox txtType;
        private Label lblType;
        private Label lblFunctionVariant;
        private Label lblNumberOfInputs;
        private NumericUpDown numNumberOfInputs;
        private ComboBox cbAltVariant;

        public FormPropertiesFunction(Function element, FormLDDiagram currentDiagram)
        {
            InitializeComponent();

            DesktopLocation = new Point(Cursor.Position.X, Cursor.Position.Y);
            _function = element;

            Text = string.Format(Strings.FunctionProperties, _function.TypeName);
            txtType.Text = _function.FullTypeName;

            // A count of 0 disables the spinner, which keeps its designer value of 2. Any other
            // count must lie in the spinner's 2 to 15 range, or setting Value throws.
            if (_function.NumberOfInputs == 0)
            {
                numNumberOfInputs.Enabled = false;
            }
            else
            {
                // The ValueChanged handler is already wired, so a count other than 2 runs
                // NumNumberOfInputs_ValueChanged here with equal old and new counts and refreshes
                // the diagram.
                numNumberOfInputs.Value = _function.NumberOfInputs;
            }

            List<FunctionInfo> alt = _function.Versions;
            if (alt == null)
            {
                alt = FindFuncs(currentDiagram._activeLoader.LastLoadedNamespaces, element.TypeName);
            }
            if (alt != null && alt.Count > 0)
            {
                lblFunctionVariant.Visible = cbAltVariant.Visible = true;
                object selected = null;
                // The current variant is the one whose VMCode matches the element's; if several
                // match, the last one wins.
                foreach (FunctionInfo f in alt)
                {
                    if (f.VMCode == _function.VMCode)
                        selected = f;
                    cbAltVariant.Items.Add(f);
                }

                // Selecting it also runs cbAltVariant_SelectedValueChanged, which reapplies that
                // variant's argument and return types to the element.
                if (selected != null)
                    cbAltVariant.SelectedItem = selected;
            }
            else
            {
                lblFunctionVariant.Visible = cbAltVariant.Visible = false;
            }

            // A nonzero user setting locks the list, so the variant shown can't be changed by
            // hand.
            if (ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.LDEditor.1.AutomaticFunctionVariants", 0) != 0)
            {
                cbAltVariant.Enabled = false;
            }
        }

        /// <summary>
        /// Searches the namespaces in order and returns the Versions of the first function named
        /// nazwa, compared case-insensitively under the current culture, or null when none matches.
        /// </summary>
        private List<FunctionInfo> FindFuncs(List<NamespaceInfo> nmsp, string nazwa)
        {
            foreach (NamespaceInfo ns in nmsp)
            {
                List<FunctionsInfo> functions = ns.Functions;
                int indx = functions.FindIndex(delegate (FunctionsInfo x)
                {
                    return nazwa.Equals(x.Name, StringComparison.CurrentCultureIgnoreCase);
                });
                if (indx != -1)
                {
                    return ns.Functions[indx].Versions;
                }
            }
            return null;
        }

        private void NumNumberOfInputs_ValueChanged(object sender, EventArgs e)
        {
            // The old count is passed before the next line overwrites it.
            _function.ChangeNumberOfInputs(_function.NumberOfInputs, (int)numNumberOfInputs.Value);
            _function.NumberOfInputs = (int)numNumberOfInputs.Value;
            RefreshDiagram();
        }

        private void NumExecutionNumber_ValueChanged(object sender, EventArgs e)
        {
            RefreshDiagram();
        }

        /// <summary>
        /// Only the type box and the input spinner are wired to this, so Escape or Return closes
        /// the window only while one of them has focus.
        /// </summary>
        private void FormPropertiesFunction_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Return)
            {
                Close();
            }
        }

        private void RefreshDiagram()
        {
            FormLDDiagram currentForm = PelleRaBridge.GetActiveFormWithLDDiagram();
            if (currentForm != null)
            {
                currentForm.Diagram.EditElement(_function);
                currentForm.RefreshDiagram();
            }
        }

        private void cbAltVariant_SelectedValueChanged(object sender, EventArgs e)
        {
            object SelectedVariant = cbAltVariant.SelectedItem;
            if (SelectedVariant != null)
            {
                FunctionInfo FIC = (FunctionInfo)SelectedVariant;
                _function.VMCode = FIC.VMCode;

                // Control-enable inputs keep their type. Each other input takes the argument type
                // at its own index, and inputs past the end reuse the last one. For example, with
                // 2 arguments and 4 inputs, inputs 2 and 3 both get Args[1].Type.
                for (int q = 0; q < _function.Inputs.Count; q++)
                {
                    Input In = _function.Inputs[q];
                    if (!(In is EnControlInput))
                    {
                        if (q < FIC.Args.Count)
                            In.Type = FIC.Args[q].Type;
                        else
                            In.Type = FIC.Args[FIC.Args.Count - 1].Type;
                    }
                }
                _function.Output.Type = FIC.Return;
                RefreshDiagram();
            }
        }

        /// <summary>
        /// Each variant is listed by the type name of its last argument.
        /// </summary>
        private void cbAltVariant_Format(object sender, ListControlConvertEventArgs e)
        {
            List<ArgumentInfo> Argi = ((FunctionInfo)e.ListItem).Args;
            e.Value = Argi[Argi.Count - 1].Type.Name;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPropertiesFunction));
            this.txtType = new System.Windows.Forms.TextBox();
            this.lblType = new System.Windows.Forms.Label();
            this.lblFunctionVariant = new System.Windows.Forms.Label();
            this.lblNumberOfInputs = new System.Windows.Forms.Label();
            this.numNumberOfInputs = new System.Windows.Forms.NumericUpDown();
            this.cbAltVariant = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.numNumberOfInputs)).BeginInit();
            this.SuspendLayout();
            // 
            // txtType
            // 
            resources.ApplyResources(this.txtType, "txtType");
            this.txtType.Name = "txtType";
            this.txtType.ReadOnly = true;
            this.txtType.TabStop = false;
            this.txtType.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesFunction_KeyDown);
            // 
            // lblType
            // 
            resources.ApplyResources(this.lblType, "lblType");
            this.lblType.Name = "lblType";
            // 
            // lblFunctionVariant
            // 
            resources.ApplyResources(this.lblFunctionVariant, "lblFunctionVariant");
            this.lblFunctionVariant.Name = "lblFunctionVariant";
            // 
            // lblNumberOfInputs
            // 
            resources.ApplyResources(this.lblNumberOfInputs, "lblNumberOfInputs");
            this.lblNumberOfInputs.Name = "lblNumberOfInputs";
            // 
            // numNumberOfInputs
            // 
            resources.ApplyResources(this.numNumberOfInputs, "numNumberOfInputs");
            this.numNumberOfInputs.Maximum = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.numNumberOfInputs.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numNumberOfInputs.Name = "numNumberOfInputs";
            this.numNumberOfInputs.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numNumberOfInputs.ValueChanged += new System.EventHandler(this.NumNumberOfInputs_ValueChanged);
            this.numNumberOfInputs.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPropertiesFunction_KeyDown);
            // 
            // cbAltVariant
            // 
            resources.ApplyResources(this.cbAltVariant, "cbAltVariant");
            this.cbAltVariant.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbAltVariant.FormattingEnabled = true;
            this.cbAltVariant.Name = "cbAltVariant";
            this.cbAltVariant.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.cbAltVariant_Format);
            this.cbAltVariant.SelectedValueChanged += new System.EventHandler(this.cbAltVariant_SelectedValueChanged);
            // 
            // FormPropertiesFunction
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbAltVariant);
            this.Controls.Add(this.numNumberOfInputs);
            this.Controls.Add(this.lblNumberOfInputs);
            this.Controls.Add(this.lblFunctionVariant);
            this.Controls.Add(this.txtType);
            this.Controls.Add(this.lblType);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPropertiesFunction";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(this.numNumberOfInputs)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
