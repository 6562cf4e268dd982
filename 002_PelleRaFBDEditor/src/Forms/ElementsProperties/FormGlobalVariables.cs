/*
 * Shows a given collection of global variables in a single-selection list and returns the chosen
 * one. Each row keeps its SCPDev_VarInfo in Tag, which Variable reads back. A double-click on a
 * row, or the OK button, closes the dialog with OK, and a close with OK but no selection is turned
 * into Cancel.
 */
using System.Drawing;
using System.Windows.Forms;
using PelleRa.Public;
using PelleRa.GraphicEditor.Classes;

namespace PelleRa.FBDEditor.Forms.ElementsProperties
{
    /// <summary>
    /// Picks one of the project's global variables (F2 in the variable properties).
    /// </summary>
    public class FormGlobalVariables : Form
    {
        /// <summary>
        /// HideSelection is off so the chosen row stays highlighted while the buttons have focus.
        /// </summary>
        private ListView lstVariables = new ListView() { Location = new Point(10, 10), Size = new Size(400, 250), View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        public FormGlobalVariables(GlobalVariableCollection globalVariables)
        {
            Text = GraphicEditor.Resources.Strings.GlobalVariable;
            lstVariables.Columns.Add("Name", 140);
            lstVariables.Columns.Add("Type", 100);
            lstVariables.Columns.Add("Comment", 150);
            // A null collection leaves the list empty.
            if (globalVariables != null)
                foreach (SCPDev_VarInfo v in globalVariables)
                    lstVariables.Items.Add(new ListViewItem(new[] { v.UserVarName, v.UserTypeName, v.Comment }) { Tag = v });
            // Only a double-click with a row selected sets OK, which closes the modal dialog.
            lstVariables.DoubleClick += (s, e) => { if (lstVariables.SelectedItems.Count > 0) DialogResult = DialogResult.OK; };
            Controls.Add(lstVariables);
            Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(254, 270) };
            Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 270) };
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(420, 305);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // Runs on every close, so a caller that sees OK has a selected row.
            FormClosing += (s, e) => { if (DialogResult == DialogResult.OK && lstVariables.SelectedItems.Count == 0) DialogResult = DialogResult.Cancel; };
        }

        /// <summary>
        /// The selected global variable (valid after OK).
        /// </summary>
        public SCPDev_VarInfo Variable
        {
            // Without a selection it returns a new, empty SCPDev_VarInfo rather than null.
            get { return lstVariables.SelectedItems.Count > 0 ? (SCPDev_VarInfo)lstVariables.SelectedItems[0].Tag : new SCPDev_VarInfo(); }
        }
    }
}
