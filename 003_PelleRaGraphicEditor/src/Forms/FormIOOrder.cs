/*
 * Reorders the caller's list in place as Up and Down are pressed, keeping the list box rows in the
 * same order as the list. A copy taken on opening is written back into the same list when the form
 * closes with anything but OK, so Cancel undoes every move.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// Orders the POU inputs or outputs of a diagram: Up and Down move the selected one within
    /// the list the caller passed; Cancel puts the list back as it was.
    /// </summary>
    public class FormIOOrder : Form
    {
        private List<VarConst> _ios;
        private ListBox list = new ListBox() { Location = new Point(12, 12), Size = new Size(200, 200), DisplayMember = "Name" };

        public FormIOOrder(List<VarConst> ios)
        {
            _ios = ios;
            var original = new List<VarConst>(ios);
            list.Items.AddRange(ios.ToArray());
            var up = new Button() { Text = "Up", Location = new Point(220, 12) };
            var down = new Button() { Text = "Down", Location = new Point(220, 41) };
            up.Click += (s, e) => Move(-1);
            down.Click += (s, e) => Move(1);
            FormClosing += (s, e) =>
            {
                if (DialogResult == DialogResult.OK)
                    return;
                ios.Clear();
                ios.AddRange(original);
            };
            Text = "Order";
            Controls.AddRange(new Control[] { list, up, down });
            DialogButtons.Add(this, 222, 310);
        }

        private void Move(int delta)
        {
            // Example: with three entries and the second selected, Down gives target 2 and moves
            // it last; Up on the first gives -1 and is ignored, as is any move with no selection
            // (index -1).
            int index = list.SelectedIndex, target = index + delta;
            if (index < 0 || target < 0 || target >= _ios.Count)
                return;
            _ios.Swap(index, target);
            list.Items[index] = _ios[index];
            list.Items[target] = _ios[target];
            list.SelectedIndex = target;
        }
    }
}
