/*
 * Two property editors for ST global variables share one write path. CPD_VariableForm fills its
 * fields from Item in OnLoad. Its StoreItem checks the name, updates the RETAIN and CONSTANT bits,
 * renames the variable and then calls AssignVariable. CPD_ListVarsForm shows variables as grid
 * rows, and AssignVarsToProject sends each named row through the same AssignVariable, creating a
 * global variable when MasterItem has none of that name. AssignVariable ends by rebuilding
 * PhysCodeKbd, so every field it uses must be set before that call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PelleRa.CPD_Objects;
using PelleRa.STComp04;

namespace PelleRa.TreeItems
{
    /// <summary>
    /// Properties of a global variable: name, type, initial value, address (AT), retain,
    /// constant, comment. OK writes its declaration (PhysCodeKbd) anew.
    /// </summary>
    public class CPD_VariableForm : CPD_ItemForm
    {
        /// <summary>
        /// Must be set before the form loads, because OnLoad reads it without a null check.
        /// </summary>
        public STVariable Item;
        private TextBox tbName, tbType, tbInit, tbAddress, tbComment;
        private CheckBox cbRetain, cbConstant;

        public CPD_VariableForm()
        {
            tbName = AddField("Name:", new TextBox());
            tbType = AddField("Type:", new TextBox());
            tbInit = AddField("Initial value:", new TextBox());
            tbAddress = AddField("Address (AT):", new TextBox());
            cbRetain = AddField(string.Empty, new CheckBox());
            cbRetain.Text = "RETAIN";
            cbConstant = AddField(string.Empty, new CheckBox());
            cbConstant.Text = "CONSTANT";
            tbComment = AddField("Comment:", new TextBox());
        }

        /// <summary>
        /// Variables of libraries are shown only: their dialog has no OK.
        /// </summary>
        public void DisableFeatures(bool DisableOKKey)
        {
            btOK.Enabled = !DisableOKKey;
        }

        protected override void OnLoad(EventArgs e)
        {
            Text = string.Format("{0} - properties", Item.LNazwa);
            tbName.Text = Item.LNazwa;
            tbType.Text = Item.VarTypeAsString;
            // Unlike the grid, the dialog shows the initial value and the address only when the
            // matching flag says they exist.
            tbInit.Text = Item.HasInitValue ? Item.InitValue : string.Empty;
            tbAddress.Text = Item.IsLocated ? Item.VarLocDescr : string.Empty;
            cbRetain.Checked = CPD_Objs.HasBitSet(Item.VarVisibility, STVariable.vvRetain);
            cbConstant.Checked = Item.IsConstant();
            tbComment.Text = Item.UserComment;
            base.OnLoad(e);
        }

        protected override bool StoreItem()
        {
            // A rejected name returns false before any field or flag of Item changes.
            if (!CheckName(Item, tbName.Text.Trim())) return false;
            // RETAIN and CONSTANT are put into the flags before AssignVariable, which rebuilds the
            // declaration from the variable as it stands at its end.
            int flags = Item.VarVisibility;
            CPD_Objs.SetBitSet(ref flags, cbRetain.Checked, STVariable.vvRetain);
            CPD_Objs.SetBitSet(ref flags, cbConstant.Checked, STVariable.vvConstant);
            Item.VarVisibility = flags;
            Rename(Item, tbName.Text.Trim());
            // The comment is passed untrimmed, unlike the other fields.
            AssignVariable(Item, tbType.Text.Trim(), tbInit.Text.Trim(), tbAddress.Text.Trim(), tbComment.Text);
            return true;
        }

        /// <summary>
        /// Sets type, initial value ("" for none), address ("" for none) and comment of Var and
        /// writes its declaration.
        /// </summary>
        internal static void AssignVariable(STVariable Var, string Type, string Init, string Address, string Comment)
        {
            Var.VarTypeAsString = Type;
            // An empty or null Init clears HasInitValue, so an empty string means no initial
            // value; InitValue still receives the string as given.
            Var.HasInitValue = !string.IsNullOrEmpty(Init);
            Var.InitValue = Init;
            Var.VarLocDescr = Address;
            // A non-empty address sets vvHardware and an empty one clears it; IsLocated is read on
            // the next line only after this update.
            CPD_Objs.SetBitSet(ref Var.VarVisibility, !string.IsNullOrEmpty(Address), STVariable.vvHardware);
            // MemLocCalc is rebuilt from the address text, or dropped when the variable is not
            // located.
            Var.MemLocCalc = Var.IsLocated ? new STComp05.STVarLocale { CodeDeclare = Address } : null;
            Var.UserComment = Comment;
            // Last step, so the declaration reflects the type, initial value, address, flags and
            // comment set above.
            Var.PhysCodeKbd = Var.CreateSTDeclaration();
        }
    }

    /// <summary>
    /// Table of variables: the global variables of a project (MasterItem), or a given list.
    /// AssignVarsToProject writes the rows into MasterItem as global variables.
    /// </summary>
    public class CPD_ListVarsForm : CPD_ItemForm
    {
        public CPD_Project MasterProject;
        public IdentifierList MasterItem;
        private DataGridView gvVars = new DataGridView();

        public CPD_ListVarsForm()
        {
            Text = "Variables";
            foreach (string column in new string[] { "Name", "Type", "Initial value", "Address (AT)", "Comment" })
                gvVars.Columns.Add(column, column);
            gvVars.Dock = DockStyle.Fill;
            Controls.Add(gvVars);
            gvVars.BringToFront();
            ClientSize = new System.Drawing.Size(640, 400);
        }

        /// <summary>
        /// Rows come from MasterItem.Lista. Identifiers that are not STVariable are skipped, and
        /// the initial value is shown even when HasInitValue is false.
        /// </summary>
        public void MoveDataToWindow()
        {
            gvVars.Rows.Clear();
            foreach (STIdentificator id in MasterItem.Lista)
            {
                STVariable v = id as STVariable;
                if (v != null) gvVars.Rows.Add(v.LNazwa, v.VarTypeAsString, v.InitValue, v.VarLocDescr, v.UserComment);
            }
        }

        /// <summary>
        /// Clears earlier rows, then fills the grid from the given list with the initial value
        /// column left blank.
        /// </summary>
        public void MoveDataToWindow(List<STComp05.STVariable> Vars)
        {
            gvVars.Rows.Clear();
            foreach (STComp05.STVariable v in Vars)
                gvVars.Rows.Add(v.Nazwa, v.VarTypeAsString, null, v.VarLocDesc, v.UserComment);
        }

        public void AssignVarsToProject()
        {
            foreach (DataGridViewRow row in gvVars.Rows)
            {
                // Convert.ToString turns a null cell value into an empty string, so Trim never
                // sees null.
                string[] cells = new string[5];
                for (int i = 0; i < cells.Length; i++)
                    cells[i] = Convert.ToString(row.Cells[i].Value).Trim();
                // The placeholder new row and rows with a blank name are ignored.
                if (row.IsNewRow || cells[0].Length == 0) continue;
                // An existing variable of that name is updated in place. Otherwise a new one is
                // created with only vvGlobal set and added to MasterProject before its fields are
                // assigned.
                STVariable v = MasterItem.QueryLIdentifier(cells[0], null) as STVariable;
                if (v == null)
                {
                    v = new STVariable();
                    v.PNazwa = cells[0];
                    v.VarVisibility = STVariable.vvGlobal;
                    MasterProject.AddItem(v);
                }
                CPD_VariableForm.AssignVariable(v, cells[1], cells[2], cells[3], cells[4]);
            }
            // Set once after the loop, even when no row was written.
            MasterProject.SetModifiedFlag(true);
        }
    }
}
