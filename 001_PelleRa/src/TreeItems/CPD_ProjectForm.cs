/*
 * Lets the user edit a project's subject, company, version and manager in the shared item dialog.
 * The constructor adds the four text rows, OnLoad fills them from Item and titles the window with
 * the project name, and StoreItem writes them back on OK. Item must be set before the dialog is
 * shown, because OnLoad reads it.
 */
using System;
using System.Windows.Forms;
using PelleRa.CPD_Objects;

namespace PelleRa.TreeItems
{
    /// <summary>
    /// Properties of a project: subject, company, version and manager (the diagrams' print frames
    /// show them).
    /// </summary>
    public class CPD_ProjectForm : CPD_ItemForm
    {
        public CPD_Project Item;
        private TextBox tbSubject, tbCompany, tbVersion, tbManager;

        public CPD_ProjectForm()
        {
            tbSubject = AddField("Subject:", new TextBox());
            tbCompany = AddField("Company:", new TextBox());
            tbVersion = AddField("Version:", new TextBox());
            tbManager = AddField("Manager:", new TextBox());
            ClientSize = new System.Drawing.Size(440, 160);
        }

        protected override void OnLoad(EventArgs e)
        {
            Text = string.Format("{0} - properties", Item.NazwaProjektu);
            tbSubject.Text = Item.Subject;
            tbCompany.Text = Item.CompanyProject;
            tbVersion.Text = Item.WersjaProjektu;
            tbManager.Text = Item.ManagerProject;
            base.OnLoad(e);
        }

        /// <summary>
        /// Any text is accepted, even empty, so OK always closes this dialog; no name check is made
        /// here, unlike in the task dialog.
        /// </summary>
        protected override bool StoreItem()
        {
            Item.Subject = tbSubject.Text;
            Item.CompanyProject = tbCompany.Text;
            Item.WersjaProjektu = tbVersion.Text;
            Item.ManagerProject = tbManager.Text;
            return true;
        }
    }
}
