/*
 * Shows local variables as name and type rows in a grid inside a tool window, and reads them back
 * as a list. The constructor fills the grid from the given list, and the handlers for added and
 * removed rows resize the window to fit them. GetVariablesList builds new LocalVariable objects
 * from the grid's current rows, and Escape closes the form.
 */
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.SFCEditor.Classes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PelleRa.SFCEditor.Forms
{
    public partial class FormVariablesLocal : Form
    {
        #region gui events

        public FormVariablesLocal(List<LocalVariable> variables)
        {
            InitializeComponent();
            // Opens the window with its top-left corner at the mouse pointer.
            DesktopLocation = new Point(Cursor.Position.X, Cursor.Position.Y);

            // потрібно додати щоб грід міняв розмір при його зміні поза методу UpdateWindowSize
            dgvLocalVariables.RowsAdded += (s, a) => { UpdateWindowSize(); };
            dgvLocalVariables.RowsRemoved += (s, a) => { UpdateWindowSize(); };

            // заповнення табл даними з завдання
            foreach (LocalVariable v in variables)
            {
                // Each added row raises RowsAdded, so the window grows while it is being filled.
                dgvLocalVariables.Rows.Add(new object[] { v.Name, v.Type });
            }
        }

        private void FormVariablesLocal_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) { Close(); }
        }

        #endregion gui events

        #region public methods

        public List<LocalVariable> GetVariablesList()
        {
            List<LocalVariable> variables = new List<LocalVariable>();
            LocalVariable variable;
            foreach (DataGridViewRow row in dgvLocalVariables.Rows)
            {
                // Skips the blank new-row placeholder and any row with an empty name or type.
                if (!row.IsNewRow && row.Cells.Count == 2 && row.Cells[0].Value != null && row.Cells[1].Value != null)
                {
                    variable = new LocalVariable();
                    variable.Name = row.Cells[0].Value.ToString();
                    variable.Type = new BuildInTypeInfo(row.Cells[1].Value.ToString());
                    variables.Add(variable);
                }
            }

            return variables;
        }

        #endregion public methods
        #region private methods

        private void UpdateWindowSize()
        {
            int maxHeight = Screen.PrimaryScreen.WorkingArea.Height - 100;
            // z is the title bar and border height.
            int z = Size.Height - ClientSize.Height;
            int headerHeight = dgvLocalVariables.ColumnHeadersHeight;
            int rowsHeight = dgvLocalVariables.RowTemplate.Height * dgvLocalVariables.RowCount;
            // Example: z 30, header 25 and 4 rows of 22 give 145 px, capped at the working area
            // height minus 100.
            int height = Math.Min(z + headerHeight + rowsHeight + 2, maxHeight);
            Size = new Size(Size.Width, height);
        }

        #endregion private methods
    }
}
