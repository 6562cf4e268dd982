/*
 * Builds a small modal picker whose label and list are public, so the caller fills them before
 * showing it. OK and Cancel close it through their DialogResult values. On showing, the form
 * selects the first row if none is chosen.
 */
using System;
using System.Windows.Forms;

namespace PelleRa.HelpDispatcher
{
    /// <summary>
    /// Dialog in which the user picks one of the help books (or index entries) in listBox1.
    /// </summary>
    public class HelpDispatcherSelectBook : Form
    {
        /// <summary>
        /// Public so the caller can set the prompt; with AutoSize and top docking, a longer prompt
        /// makes the strip above the list taller.
        /// </summary>
        public Label label1 = new Label();
        public ListBox listBox1 = new ListBox();

        public HelpDispatcherSelectBook()
        {
            Button OKBtn = new Button(), CancelBtn = new Button();
            Panel panel1 = new Panel();
            label1.Dock = DockStyle.Top;
            label1.AutoSize = true;
            listBox1.Dock = DockStyle.Fill;
            listBox1.IntegralHeight = false;
            OKBtn.Text = PelleRaHelp.OKButtonCaption;
            OKBtn.DialogResult = DialogResult.OK;
            OKBtn.Dock = DockStyle.Right;
            CancelBtn.Text = PelleRaHelp.CancelButtonCaption;
            CancelBtn.DialogResult = DialogResult.Cancel;
            CancelBtn.Dock = DockStyle.Right;
            panel1.Dock = DockStyle.Bottom;
            panel1.Height = 28;
            // Docking runs from the end of the collection backwards, so CancelBtn takes the right
            // edge and OKBtn sits just left of it.
            panel1.Controls.AddRange(new Control[] { OKBtn, CancelBtn });
            // Docking runs in the same reverse order here: panel1 takes the bottom, label1 the
            // top, and listBox1 fills what is left. Reordering this array changes the layout.
            Controls.AddRange(new Control[] { listBox1, label1, panel1 });
            AcceptButton = OKBtn;
            CancelButton = CancelBtn;
            ClientSize = new System.Drawing.Size(360, 240);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // PelleRaHelp reads listBox1.SelectedIndex after OK, so a row is always selected.
            if (Visible && listBox1.SelectedIndex < 0 && listBox1.Items.Count > 0)
                listBox1.SelectedIndex = 0;
        }
    }
}
