using System;
using System.Windows.Forms;

namespace PelleRa.SFCEditor.SubForms
{
    /// <summary>
    /// Asks whether a whole sequence is deleted with the element above it (delAction 1) or below it (delAction 2).
    /// </summary>
    public partial class FormDelete : Form
    {
        public int delAction;

        public FormDelete()
        {
            InitializeComponent();
        }

        private void buttonTopBottom_Click(object sender, EventArgs e)
        {
            delAction = (sender == buttonTop) ? 1 : 2;
        }
    }

    public class FormDeleteSeqSel : FormDelete
    {
        public FormDeleteSeqSel()
        {
            Text = "Delete selective sequence";
        }
    }
}
