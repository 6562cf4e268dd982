/*
 * Collects two sheet counts from 1 to 50 with OK and Cancel; the caller writes and reads them
 * through SheetsW and SheetsH and applies them.
 */
using System.Drawing;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Resources;

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// Size of the drawing area in A4 sheets across (SheetsW) and down (SheetsH).
    /// </summary>
    public class FormDiagramProperties : Form
    {
        /// <summary>
        /// The lower limit of 1 keeps the area at least one sheet in each direction.
        /// </summary>
        private NumericUpDown numW = new NumericUpDown() { Location = new Point(130, 12), Minimum = 1, Maximum = 50 };
        private NumericUpDown numH = new NumericUpDown() { Location = new Point(130, 40), Minimum = 1, Maximum = 50 };

        public FormDiagramProperties()
        {
            Text = Strings.Properties;
            Controls.Add(new Label() { Text = "Sheets across:", Location = new Point(12, 14), AutoSize = true });
            Controls.Add(new Label() { Text = "Sheets down:", Location = new Point(12, 42), AutoSize = true });
            Controls.Add(numW);
            Controls.Add(numH);
            DialogButtons.Add(this, 75, 260);
        }

        /// <summary>
        /// Assigning a value outside 1 to 50 makes NumericUpDown throw ArgumentOutOfRangeException,
        /// so callers need to pass counts in that range.
        /// </summary>
        public int SheetsW { get { return (int)numW.Value; } set { numW.Value = value; } }

        public int SheetsH { get { return (int)numH.Value; } set { numH.Value = value; } }
    }
}
