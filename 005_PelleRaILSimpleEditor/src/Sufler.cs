/*
 * Borderless popup list: Enter passes the selected item's text to the owning ILWindow and closes,
 * Escape just closes, and closing returns focus to that window.
 */
using System.Windows.Forms;

namespace PelleRa.ILSimpleEditor
{
    public partial class Sufler : Form
    {
        /// <summary>
        /// Set by the opener; while null, Enter inserts nothing and closing refocuses nothing.
        /// </summary>
        public ILWindow MasterForm = null;

        public Sufler()
        {
            InitializeComponent();
        }

        private void SuflerHint_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                // A missing or non-string selection is passed as null.
                if (MasterForm != null)
                    MasterForm.InsertText(this.SuflerHint.SelectedItem as string);
                this.Close();
            }
            if (e.KeyChar == 27) this.Close();
        }

        private void Sufler_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = false;
            if (MasterForm != null)
            {
                MasterForm.BringToFront();
                MasterForm.Focus();
            }
        }
    }
}
