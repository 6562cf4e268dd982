using System.Drawing;
using System.Windows.Forms;

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// Shown when the program stops at a breakpoint: OK or Cancel go on, Yes ignores this
    /// breakpoint from now on, Ignore ignores all breakpoints.
    /// </summary>
    public class FormBreakpoint : Form
    {
        public FormBreakpoint()
        {
            Text = "Breakpoint";
            Controls.Add(new Label() { Text = "The program stopped at a breakpoint.", Location = new Point(12, 12), AutoSize = true });
            Controls.Add(new Button() { Text = "Ignore this one", DialogResult = DialogResult.Yes, Location = new Point(12, 45), Width = 110 });
            Controls.Add(new Button() { Text = "Ignore all", DialogResult = DialogResult.Ignore, Location = new Point(128, 45) });
            DialogButtons.Add(this, 80, 290);
            TopMost = true;
        }
    }
}
