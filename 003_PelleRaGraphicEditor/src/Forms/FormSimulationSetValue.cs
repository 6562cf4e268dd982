using System.Drawing;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Resources;

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// New value for a variable of the running program. Value stays the variable's value unless
    /// the dialog is closed with OK.
    /// </summary>
    public class FormSimulationSetValue : Form
    {
        private TextBox txtValue = new TextBox() { Location = new Point(12, 32), Width = 236 };

        public FormSimulationSetValue(ProcDCP.Variable variable)
        {
            Text = Strings.SetValue;
            Value = txtValue.Text = variable.Value;
            Controls.Add(new Label() { Text = string.Format("{0} : {1}", variable.Name, variable.Type), Location = new Point(12, 12), AutoSize = true });
            Controls.Add(txtValue);
            DialogButtons.Add(this, 65, 260);
            FormClosing += (s, e) => { if (DialogResult == DialogResult.OK) Value = txtValue.Text; };
        }

        public string Value { get; private set; }
    }
}
