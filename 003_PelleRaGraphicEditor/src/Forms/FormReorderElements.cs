/*
 * Only collects a starting number from 1 to 10000 and a delta from -10000 to 10000, both 1 by
 * default; the caller reads them after OK and applies the shift.
 */
using System.Drawing;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Resources;

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// Shifts the execution numbers from StartingNumber on by Delta.
    /// </summary>
    public class FormReorderElements : Form
    {
        private NumericUpDown numStart = new NumericUpDown() { Location = new Point(130, 12), Minimum = 1, Maximum = 10000, Value = 1 };
        private NumericUpDown numDelta = new NumericUpDown() { Location = new Point(130, 40), Minimum = -10000, Maximum = 10000, Value = 1 };

        public FormReorderElements()
        {
            Text = Strings.ReorderElements;
            Controls.Add(new Label() { Text = "Starting number:", Location = new Point(12, 14), AutoSize = true });
            Controls.Add(new Label() { Text = "Delta:", Location = new Point(12, 42), AutoSize = true });
            Controls.Add(numStart);
            Controls.Add(numDelta);
            DialogButtons.Add(this, 75, 260);
        }

        public int StartingNumber { get { return (int)numStart.Value; } }

        /// <summary>
        /// Delta can be zero or negative anywhere within -10000 to 10000; the dialog accepts each
        /// of these.
        /// </summary>
        public int Delta { get { return (int)numDelta.Value; } }
    }
}
