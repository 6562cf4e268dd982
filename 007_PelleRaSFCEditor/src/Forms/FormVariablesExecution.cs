/*
 * Tool window that lists the current values of execution variables and lets the user edit them.
 * The constructor sorts each entry of _form.Execution.CurrentData into a global grid or a local
 * grid and then sizes the window to fit. UpdateData copies newer values into the existing rows
 * without adding rows. Editing a value cell writes the new value back through
 * SetCurrentSimulationValue, using the stored type and address. Pressing Escape in the form or in
 * either grid closes the window.
 */
using System.Drawing;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes;
using PelleRa.Public;

namespace PelleRa.SFCEditor.Forms
{
    public partial class FormVariablesExecution : Form
    {
        public FormVariablesExecution(FormSFCDiagram form)
        {
            _form = form;
            InitializeComponent();
            // Opens the window at the mouse pointer.
            DesktopLocation = new Point(Cursor.Position.X, Cursor.Position.Y);

            var globalVariables = PelleRaData.GetGlobalVariables((ICPDevAppMainWindow)_form.MdiParent, ((CPDIChild)_form).MasterProject);
            var localVariables = _form.Diagram.LocalVariables;

            // A name found among the global variables goes to the global grid even if a local
            // variable has the same name. Names found in neither are not shown.
            foreach (var variableData in _form.Execution.CurrentData)
            {
                if (globalVariables.ContainsKey(variableData.Key))
                {
                    dgvGlobalVariables.Rows.Add(variableData.Key, variableData.Value.Value);
                }
                else if (localVariables.Find(v => v.Name == variableData.Key) != null)
                {
                    dgvLocalVariables.Rows.Add(variableData.Key, variableData.Value.Value);
                }
            }

            UpdateWindowSize();
        }

        /// <summary>
        /// Only rows already in the grids are refreshed. Cells are compared as strings and written
        /// only when they differ, which avoids needless repaints.
        /// </summary>
        public void UpdateData()
        {
            foreach (DataGridViewRow row in dgvGlobalVariables.Rows)
            {
                var name = row.Cells[0].Value.ToString();
                var value = row.Cells[1].Value.ToString();

                if (_form.Execution.CurrentData.ContainsKey(name) && _form.Execution.CurrentData[name].Value != value)
                {
                    row.Cells[1].Value = _form.Execution.CurrentData[name].Value;
                }
            }

            foreach (DataGridViewRow row in dgvLocalVariables.Rows)
            {
                // Empty cells read as an empty name or value, which then matches no key.
                var name = row.Cells[0].Value != null ? row.Cells[0].Value.ToString() : string.Empty;
                var value = row.Cells[1].Value != null ? row.Cells[1].Value.ToString() : string.Empty;

                if (_form.Execution.CurrentData.ContainsKey(name) && _form.Execution.CurrentData[name].Value != value)
                {
                    row.Cells[1].Value = _form.Execution.CurrentData[name].Value;
                }
            }
        }

        private void FormVariablesExecution_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Column 0 holds the variable name. The edited text in column 1 is passed on as a string.
        /// </summary>
        private void DgvVariables_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            var row = ((DataGridView)sender).Rows[e.RowIndex];
            var name = row.Cells[0].Value.ToString();

            if (_form.Execution.CurrentData.ContainsKey(name))
            {
                var data = _form.Execution.CurrentData[name];
                _form.Execution.SetCurrentSimulationValue(data.Type, data.Address, row.Cells[1].Value.ToString());
            }
        }

        /// <summary>
        /// Shrinks or grows both grids to fit their rows within the screen working height minus
        /// 100. If both grids would exceed half of that, each gets half. If only one would, it gets
        /// whatever the other leaves. For example, with 800 available, a global grid needing 685
        /// and a local grid needing 91, the global grid gets 709.
        /// </summary>
        private void UpdateWindowSize()
        {
            int maxHeight = Screen.PrimaryScreen.WorkingArea.Height - 100;

            int globalRowsHeight = dgvGlobalVariables.RowTemplate.Height * dgvGlobalVariables.RowCount;
            int globalHeight = dgvGlobalVariables.ColumnHeadersHeight + globalRowsHeight + 2;
            int localRowsHeight = dgvLocalVariables.RowTemplate.Height * dgvLocalVariables.RowCount;
            int localHeight = dgvLocalVariables.ColumnHeadersHeight + localRowsHeight + 2;

            if (globalHeight > maxHeight / 2 && localHeight > maxHeight / 2)
            {
                globalHeight = maxHeight / 2;
                localHeight = maxHeight / 2;
            }
            else if (globalHeight > maxHeight / 2)
            {
                globalHeight = maxHeight - localHeight;
            }
            else if (localHeight > maxHeight / 2)
            {
                localHeight = maxHeight - globalHeight;
            }

            // A positive difference shrinks a group box and a negative one grows it. The local box
            // is moved by the global change so that it stays directly below, and the form changes
            // by both amounts.
            int globalDifference = dgvGlobalVariables.Height - globalHeight;
            int localDifference = dgvLocalVariables.Height - localHeight;

            grpGlobalVariables.Size = new Size(grpGlobalVariables.Size.Width, grpGlobalVariables.Size.Height - globalDifference);
            grpLocalVariables.Size = new Size(grpLocalVariables.Size.Width, grpLocalVariables.Size.Height - localDifference);
            grpLocalVariables.Location = new Point(grpLocalVariables.Location.X, grpLocalVariables.Location.Y - globalDifference);
            Size = new Size(Size.Width, Size.Height - globalDifference - localDifference);
        }
    }
}
