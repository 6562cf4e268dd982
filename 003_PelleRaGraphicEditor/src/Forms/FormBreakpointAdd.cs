using System.Drawing;
using System.Windows.Forms;

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// Condition of a breakpoint ("TRUE" stops always). OK answers Ignore (keep the breakpoint
    /// with this condition); for an existing breakpoint Remove answers Abort.
    /// </summary>
    public class FormBreakpointAdd : Form
    {
        private TextBox txtCondition = new TextBox() { Location = new Point(12, 32), Width = 266, Text = "TRUE" };

        public FormBreakpointAdd(bool exists)
        {
            Text = "Breakpoint";
            Controls.Add(new Label() { Text = "Condition:", Location = new Point(12, 12), AutoSize = true });
            Controls.Add(txtCondition);
            Controls.Add(new Button() { Text = "Remove", DialogResult = DialogResult.Abort, Location = new Point(12, 65), Visible = exists });
            DialogButtons.Add(this, 65, 290, DialogResult.Ignore);
        }

        public string Condition { get { return txtCondition.Text; } set { txtCondition.Text = value; } }
    }
}
