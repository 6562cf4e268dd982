/*
 * Edits the line style of each data type held in the profile. The grid gets one row per
 * TypesStyles entry, with the type key in the row's Tag. The colour is held only as the background
 * of the colour cell, and clicking that cell opens a colour picker. OK rebuilds every entry from
 * its row and saves the profile; Cancel leaves TypesStyles as loaded, since only the OK handler
 * writes to it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.FBDEditor.Classes;

namespace PelleRa.FBDEditor.Forms
{
    /// <summary>
    /// Edits the line style (colour, dashed, width) of each data type used when types are highlighted;
    /// OK stores them through FBDProfile.Save.
    /// </summary>
    public class FormTypesColors : Form
    {
        private DataGridView grid = new DataGridView() { Location = new Point(10, 10), Size = new Size(360, 250), AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private FBDProfile _profile;

        public FormTypesColors(FBDProfile profile)
        {
            _profile = profile;
            // Styles are loaded from storage only when the profile has none yet.
            if (_profile.TypesStyles.Count == 0)
                _profile.Load();
            Text = GraphicEditor.Resources.Strings.Type;
            grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Type", ReadOnly = true, Width = 120 });
            grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Colour", ReadOnly = true, Width = 80 });
            grid.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "Dashed", Width = 60 });
            grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Width", Width = 60 });
            foreach (var pair in _profile.TypesStyles)
            {
                int row = grid.Rows.Add(pair.Key.ToString(), "", pair.Value.IsDashed, pair.Value.Width);
                // SelectionBackColor is set too, so the colour stays visible when full-row
                // selection highlights the row.
                grid.Rows[row].Cells[1].Style.BackColor = grid.Rows[row].Cells[1].Style.SelectionBackColor = pair.Value.Color;
                grid.Rows[row].Tag = pair.Key;
            }
            // A click on the colour cell opens the colour picker.
            grid.CellClick += (s, e) =>
            {
                // Header clicks (row -1) and clicks in other columns are ignored.
                if (e.RowIndex < 0 || e.ColumnIndex != 1)
                    return;
                DataGridViewCellStyle style = grid.Rows[e.RowIndex].Cells[1].Style;
                using (ColorDialog dlg = new ColorDialog() { Color = style.BackColor })
                    if (dlg.ShowDialog() == DialogResult.OK)
                        style.BackColor = style.SelectionBackColor = dlg.Color;
            };
            Controls.Add(grid);
            Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(214, 270) };
            Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(295, 270) };
            // The button also carries DialogResult.OK, so the form closes after this handler has
            // saved.
            ok.Click += BtnOK_Click;
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(380, 305);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in grid.Rows)
            {
                int width;
                // A width that is not a number or is below 1 becomes 1, e.g. "0" or "abc" give 1
                // while "3" stays 3.
                if (!int.TryParse(Convert.ToString(row.Cells[3].Value), out width) || width < 1)
                    width = 1;
                // The Tag key replaces the entry for that type; an unset checkbox value converts
                // to false.
                _profile.TypesStyles[(BuildInTypeInfo)row.Tag] = new LineStyle(row.Cells[1].Style.BackColor, Convert.ToBoolean(row.Cells[2].Value), width);
            }
            _profile.Save();
        }
    }
}
