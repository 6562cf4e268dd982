/*
 * Shows a transition's name, comment and condition for editing. On OK, it sets changeFlag when any
 * of the three texts differs, then copies all three back into tran, which must be set before the
 * form loads.
 */
using System;
using System.Windows.Forms;

namespace PelleRa.SFCEditor.SubForms
{
    public partial class FormTranProp : Form
    {
        public Tran tran;
        public bool changeFlag;

        public FormTranProp()
        {
            InitializeComponent();
        }

        private void FormTranProp_Load(object sender, EventArgs e)
        {
            textBoxName.Text = tran.name;
            textBoxComment.Text = tran.comment;
            textBoxExpr.Text = tran.expr;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            changeFlag = (tran.name != textBoxName.Text) || (tran.comment != textBoxComment.Text) || (tran.expr != textBoxExpr.Text);
            tran.name = textBoxName.Text;
            tran.comment = textBoxComment.Text;
            tran.expr = textBoxExpr.Text;
        }
    }
}
