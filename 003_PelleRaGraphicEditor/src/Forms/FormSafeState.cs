/*
 * Edits a copy of the safe-state values in a list box, each made by Add from the variable and
 * value boxes as typed, with no checks. The caller's list changes only when the form closes with
 * OK: it is then cleared and refilled in list order.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Resources;

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// Edits the values the diagram writes when its conditions fail; OK writes them back to the list.
    /// </summary>
    public class FormSafeState : Form
    {
        public FormSafeState(List<SafeStateValue> safeStateValues)
        {
            var list = new ListBox() { Location = new Point(12, 12), Size = new Size(360, 150) };
            var variable = new TextBox() { Location = new Point(12, 170), Width = 176 };
            var value = new TextBox() { Location = new Point(196, 170), Width = 176 };
            var add = new Button() { Text = "Add", Location = new Point(216, 198) };
            var remove = new Button() { Text = "Remove", Location = new Point(297, 198) };
            list.Items.AddRange(safeStateValues.ToArray());
            add.Click += (s, e) => list.Items.Add(new SafeStateValue() { Variable = variable.Text, Value = value.Text });
            // Remove acts only on a selected row; with none, SelectedIndex is -1 and the click
            // does nothing.
            remove.Click += (s, e) => { if (list.SelectedIndex >= 0) list.Items.RemoveAt(list.SelectedIndex); };
            FormClosing += (s, e) =>
            {
                // Any other close leaves the caller's list as it was, so every add and remove is
                // dropped.
                if (DialogResult != DialogResult.OK)
                    return;
                safeStateValues.Clear();
                safeStateValues.AddRange(list.Items.Cast<SafeStateValue>());
            };
            Text = Strings.SafeState;
            Controls.AddRange(new Control[] { list, variable, value, add, remove });
            DialogButtons.Add(this, 235, 384);
        }
    }
}
