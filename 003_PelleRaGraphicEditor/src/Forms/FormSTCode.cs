/*
 * Shows the given ST code in a monospaced, unwrapped, read-only box that scrolls both ways.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// Read-only view of the ST code translated from the diagram (F3).
    /// </summary>
    public class FormSTCode : Form
    {
        public FormSTCode(string stCode)
        {
            Text = "ST";
            ClientSize = new Size(640, 480);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // Removing every CR and splitting on LF turns CRLF and LF endings into the same lines;
            // a null code shows one empty line.
            Controls.Add(new TextBox() { Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 9), Lines = (stCode ?? string.Empty).Replace("\r", string.Empty).Split('\n') });
        }
    }
}
