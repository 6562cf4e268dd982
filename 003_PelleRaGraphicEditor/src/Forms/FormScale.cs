/*
 * Reads a scale in percent limited to 30 to 500 and hands it back as a ratio.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Resources;

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// Manual scale in percent; FormDiagram allows 30 % to 500 % with the +/- keys.
    /// </summary>
    public class FormScale : Form
    {
        private NumericUpDown numScale = new NumericUpDown() { Location = new Point(12, 12), Minimum = 30, Maximum = 500, Width = 80 };

        public FormScale()
        {
            Text = Strings.Scale;
            Controls.Add(numScale);
            Controls.Add(new Label() { Text = "%", Location = new Point(96, 14), AutoSize = true });
            DialogButtons.Add(this, 45, 200);
        }

        /// <summary>
        /// Example: 150 gives a ratio of 1.5, and 30 gives 0.3.
        /// </summary>
        public double ScaleRatio { get { return (double)numScale.Value / 100; } }

        public void SetScaleText(double percent)
        {
            // Clamped first because NumericUpDown throws outside its range: 20 shows 30 and 750
            // shows 500.
            numScale.Value = Math.Max(numScale.Minimum, Math.Min(numScale.Maximum, (decimal)percent));
        }
    }
}
