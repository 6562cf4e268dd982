/*
 * Tree item for the custom-types section: it sets its node's icons and label, opens a program form
 * dialog bound to itself, and reuses the main form's property context menu.
 */
using System;
using System.Windows.Forms;
using PelleRa.STComp04;

namespace PelleRa.CPD_Objects
{
    public class CPD_TypeSection:STIdentificator
    {
        public CPD_TypeSection():base()
        {
            TypeCat = STTypeCat.tcCustomTypes;

        }

        public override int ReturnClassID()
        {
            return 7;
        }

        public override void UpdateNodes(TreeNodeCollection Kolekcja, TreeNode Parent, Boolean IsUpdate)
        {
            // The node text is reset to the project default on every call, whether or not IsUpdate
            // is set.
            CPD_Objs.SetIconsForNode(Parent, 7);
            Parent.Text = CPD_Project.DefaultTypesName;
        }

        public override DialogResult ShowPropPage(Form parent)
        {
            DialogResult retv;
            TreeItems.CPD_ProgramForm f = new TreeItems.CPD_ProgramForm();
            f.Item = this;
            retv = f.ShowDialog(parent);
            return retv;
        }

        public override ContextMenuStrip ReturnPopupMenu()
        {
            return Program.MainForm.pmPropertyCtx;
        }


    }

}
