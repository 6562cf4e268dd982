/*
 * Keeps a variable's type tied to its name: each edit of the name, type or value runs
 * OnVariableChanged, which looks the name up in the globals given by SetGlobals, selects the
 * global's type and locks the type list, then raises VariableChanged. The "..." button, shown once
 * FormDiagram is set, opens the project's variable list, reloads the globals and reruns that
 * check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.Public;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Forms;

namespace PelleRa.GraphicEditor.Controls
{
    /// <summary>
    /// Name, type and value of a variable in the property dialogs. A name of a global variable
    /// takes the global's type; any change raises VariableChanged with the name and type.
    /// </summary>
    public class VariableSelector : UserControl
    {
        private ComboBox cmbName = new ComboBox() { Location = new Point(60, 3), Width = 150 };
        private ComboBox cmbType = new ComboBox() { Location = new Point(60, 30), Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };
        private TextBox txtValue = new TextBox() { Location = new Point(60, 57), Width = 150 };
        private Button btnGlobals = new Button() { Location = new Point(214, 2), Size = new Size(24, 23), Text = "...", Visible = false };
        /// <summary>
        /// Empty until SetGlobals is called, so lookups work at once; the "..." button refills
        /// whichever instance is held, which may be the caller's.
        /// </summary>
        private GlobalVariableCollection _globals = new GlobalVariableCollection();
        private FormDiagram _formDiagram;
        private bool _typeSelectorDisabled;
        /// <summary>
        /// Set while OnVariableChanged changes the type selection itself, so the
        /// SelectedIndexChanged this causes does not rerun the check and raise the event a second
        /// time.
        /// </summary>
        private bool _updating;

        public event Action<string, BuildInTypeInfo> VariableChanged;

        public VariableSelector()
        {
            Size = new Size(240, 82);
            Controls.Add(new Label() { Text = "Name:", Location = new Point(0, 6), AutoSize = true });
            Controls.Add(new Label() { Text = "Type:", Location = new Point(0, 33), AutoSize = true });
            Controls.Add(new Label() { Text = "Value:", Location = new Point(0, 60), AutoSize = true });
            Controls.AddRange(new Control[] { cmbName, cmbType, txtValue, btnGlobals });
            cmbName.TextChanged += (s, e) => OnVariableChanged();
            cmbType.SelectedIndexChanged += (s, e) => OnVariableChanged();
            txtValue.TextChanged += (s, e) => OnVariableChanged();
            btnGlobals.Click += BtnGlobals_Click;
        }

        /// <summary>
        /// Window of the diagram; with it the "..." button opens the project's global variables.
        /// </summary>
        public FormDiagram FormDiagram
        {
            get { return _formDiagram; }
            set { _formDiagram = value; btnGlobals.Visible = value != null; }
        }

        public bool IsGlobal { get { return _globals.Contains(VariableName); } }

        public bool IsInvalid
        {
            get { return cmbName.BackColor == Color.Red; }
            set { cmbName.BackColor = value ? Color.Red : SystemColors.Window; }
        }

        public bool TypeSelectorDisabled
        {
            get { return _typeSelectorDisabled; }
            set { _typeSelectorDisabled = value; UpdateTypeSelector(); }
        }

        public BuildInTypeInfo TypeInfo
        {
            // With no selection, or an item that is not a type, a type with an empty name is
            // returned rather than null.
            get { return cmbType.SelectedItem is BuildInTypeInfo ? (BuildInTypeInfo)cmbType.SelectedItem : new BuildInTypeInfo(string.Empty); }
            set
            {
                // A type missing from the list, such as a global's user type, is appended first,
                // since only a listed item can be selected.
                if (!cmbType.Items.Contains(value))
                    cmbType.Items.Add(value);
                cmbType.SelectedItem = value;
            }
        }

        public string VariableName { get { return cmbName.Text; } set { cmbName.Text = value; } }

        public string VariableValue { get { return txtValue.Text; } set { txtValue.Text = value; } }

        public void SetTypes(List<BuildInTypeInfo> types)
        {
            cmbType.Items.Clear();
            types.ForEach(t => cmbType.Items.Add(t));
        }

        public void SetGlobals(GlobalVariableCollection globals)
        {
            _globals = globals;
            cmbName.Items.Clear();
            cmbName.Items.AddRange(globals.GetNames());
        }

        private void UpdateTypeSelector()
        {
            // Example: for a global name the list is disabled; a name matching no global enables
            // it again but keeps the last type.
            cmbType.Enabled = !_typeSelectorDisabled && !IsGlobal;
        }

        private void OnVariableChanged()
        {
            if (_updating)
                return;
            _updating = true;
            // Example: a name whose global has user type INT selects an INT type, adding it if
            // needed, and the event then carries that name and type.
            SCPDev_VarInfo? global = _globals.GetByName(VariableName);
            if (global.HasValue)
                TypeInfo = new BuildInTypeInfo(global.Value.UserTypeName);
            UpdateTypeSelector();
            _updating = false;
            if (VariableChanged != null)
                VariableChanged(VariableName, TypeInfo);
        }

        private void BtnGlobals_Click(object sender, EventArgs e)
        {
            // The button is visible only while FormDiagram is set, so _formDiagram is present
            // here; outside an ICPDevAppMainWindow MDI parent the click does nothing.
            ICPDevAppMainWindow mainWindow = _formDiagram.MdiParent as ICPDevAppMainWindow;
            if (mainWindow == null)
                return;
            mainWindow.PrepareVariableListWindow(_formDiagram.MasterProject).ShowDialogWithGlobals();
            // Reloading, refilling and rerunning the check lets a name that became or stopped
            // being global take its new type and lock state.
            _globals.UpdateFromProject(mainWindow, _formDiagram.MasterProject);
            SetGlobals(_globals);
            OnVariableChanged();
        }
    }
}
