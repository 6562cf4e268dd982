/*
 * Edits two line colours of an LDProperties object. On load the swatches take their colours from
 * prop, and a click on a swatch opens a colour picker. OK copies the swatches back into prop,
 * while Cancel leaves prop untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelleRa.LDEditor
{
    /// <summary>
    /// Dialog that edits the TRUE and FALSE line colours held in prop (Tools menu, LD configuration).
    /// </summary>
    public class FormLDProperties : Form
    {
        /// <summary>
        /// Public so the caller can place its own settings object here before showing the dialog
        /// and read it back after OK.
        /// </summary>
        public LDProperties prop = new LDProperties();
        private PictureBox pictureBoxBoolTrueColor, pictureBoxBoolFalseColor;

        public FormLDProperties()
        {
            Text = "Global LD properties";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(260, 120);
            pictureBoxBoolTrueColor = AddColorRow("BOOL TRUE:", 16);
            pictureBoxBoolFalseColor = AddColorRow("BOOL FALSE:", 42);
            Button buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(40, 80) };
            Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(140, 80) };
            // The Click handler runs before the DialogResult closes the form, so prop already
            // holds the new colours when ShowDialog returns OK.
            buttonOK.Click += (s, e) =>
            {
                prop.lineBoolTrueColor = pictureBoxBoolTrueColor.BackColor;
                prop.lineBoolFalseColor = pictureBoxBoolFalseColor.BackColor;
            };
            Controls.AddRange(new Control[] { buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            // Load fires at the first show, so a prop assigned after construction is what the
            // swatches display.
            Load += (s, e) =>
            {
                pictureBoxBoolTrueColor.BackColor = prop.lineBoolTrueColor;
                pictureBoxBoolFalseColor.BackColor = prop.lineBoolFalseColor;
            };
        }

        /// <summary>
        /// Adds a caption at x 22 and a 55 by 20 swatch at x 100 on the row at height y. The label
        /// sits 3 pixels lower so its text lines up with the box.
        /// </summary>
        private PictureBox AddColorRow(string text, int y)
        {
            Controls.Add(new Label { Text = text, AutoSize = true, Location = new Point(22, y + 3) });
            PictureBox box = new PictureBox { BorderStyle = BorderStyle.FixedSingle, Location = new Point(100, y), Size = new Size(55, 20) };
            box.Click += (s, e) =>
            {
                // The picker opens on the current colour; cancelling it keeps the swatch as it
                // was.
                using (ColorDialog dlg = new ColorDialog { Color = box.BackColor })
                    if (dlg.ShowDialog() == DialogResult.OK)
                        box.BackColor = dlg.Color;
            };
            Controls.Add(box);
            return box;
        }
    }
}
