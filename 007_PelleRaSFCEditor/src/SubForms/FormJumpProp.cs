/*
 * Edits a jump's name and target step. The caller sets jump before showing the form. Load copies
 * its values into the text boxes. OK writes them back and sets changeFlag when either value
 * differs.
 */
using System;
using System.Windows.Forms;

namespace PelleRa.SFCEditor.SubForms
{
    public partial class FormJumpProp : Form
    {
        public Jump jump;
        public bool changeFlag;

        public FormJumpProp()
        {
            InitializeComponent();
        }

        private void FormJumpProp_Load(object sender, EventArgs e)
        {
            textBoxName.Text = jump.name;
            textBoxStep.Text = jump.nextStep;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            changeFlag = (jump.name != textBoxName.Text) || (jump.nextStep != textBoxStep.Text);
            jump.name = textBoxName.Text;
            jump.nextStep = textBoxStep.Text;
        }
    }
}
