/*
 * Edits one step in a dialog. The load handler fills the name, the comment and an action grid from
 * step. The OK handler rebuilds the action list from the grid rows, checks the times, and sets
 * changeFlag before overwriting step. The caller sets step, actions and initalStep beforehand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PelleRa.SFCEditor.SubForms
{
    public partial class FormStepProp : Form
    {
        public Step step;
        public List<ExtAction> actions;
        public bool initalStep;
        public bool changeFlag;
        // qualifier names in the order of StepAction.qual
        private static readonly string[] quals = { "N", "R", "S", "L", "D", "P", "SD", "DS", "SL", "P1", "P0" };

        public FormStepProp()
        {
            InitializeComponent();
        }

        private void FormStepProp_Load(object sender, EventArgs e)
        {
            textBoxName.Text = step.name;
            textBoxComment.Text = step.comment;
            checkBoxInit.Checked = initalStep;
            ColumnQual.Items.AddRange(quals);
            foreach (ExtAction a in actions)
                if (a.name != null && !ColumnName.Items.Contains(a.name)) ColumnName.Items.Add(a.name);
            foreach (StepAction a in step.actions)
            {
                // The step's own action names are added too, so every row added below has its name
                // among the column's items.
                if (a.name != null && !ColumnName.Items.Contains(a.name)) ColumnName.Items.Add(a.name);
                // a.qual indexes quals, so it must lie within 0..10.
                dataGridViewActions.Rows.Add(quals[a.qual], a.name, a.qTime);
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            List<StepAction> list = new List<StepAction>();
            foreach (DataGridViewRow row in dataGridViewActions.Rows)
            {
                if (row.IsNewRow || row.Cells[1].Value == null) continue;
                StepAction a = new StepAction();
                a.name = row.Cells[1].Value.ToString();
                // An empty or unknown qualifier cell gives IndexOf -1, which Math.Max turns into
                // 0, the "N" qualifier.
                a.qual = Math.Max(0, Array.IndexOf(quals, row.Cells[0].Value));
                a.qTime = (row.Cells[2].Value ?? "").ToString();
                // L, D, SD, DS and SL need a time
                if (a.qual == 3 || a.qual == 4 || (a.qual >= 6 && a.qual <= 8))
                {
                    if (!DataFormat.TimeCheck(a.qTime))
                    {
                        MessageBox.Show("Invalid time: " + a.qTime, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Clearing DialogResult keeps the dialog open although the OK button set
                        // it. The return leaves step untouched.
                        DialogResult = DialogResult.None;
                        return;
                    }
                }
                list.Add(a);
            }
            // This runs before step is overwritten. Actions are compared pair by pair in order, so
            // reordering them also counts as a change.
            changeFlag = step.name != textBoxName.Text || step.comment != textBoxComment.Text || list.Count != step.actions.Count;
            for (int i = 0; !changeFlag && i < list.Count; i++)
                changeFlag = list[i].name != step.actions[i].name || list[i].qual != step.actions[i].qual || list[i].qTime != step.actions[i].qTime;
            step.name = textBoxName.Text;
            step.comment = textBoxComment.Text;
            // The existing list is refilled rather than replaced, so code that holds step.actions
            // sees the new actions.
            step.actions.Clear();
            step.actions.AddRange(list);
        }
    }
}
