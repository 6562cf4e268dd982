using System;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.CPD_Objects;
using PelleRa.STComp04;

namespace PelleRa.TreeItems
{
    /// <summary>
    /// Dialog of a project item: its fields in rows at the top, OK and Cancel at the bottom. OK
    /// keeps the dialog open while StoreItem refuses the input.
    /// </summary>
    public class CPD_ItemForm : Form
    {
        protected TableLayoutPanel Fields = new TableLayoutPanel();
        protected Button btOK = new Button(), btCancel = new Button();

        public CPD_ItemForm()
        {
            Fields.Dock = DockStyle.Top;
            Fields.AutoSize = true;
            Fields.ColumnCount = 2;
            Fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            Fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.AutoSize = true;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            btOK.Text = "OK";
            btOK.Click += delegate { if (StoreItem()) DialogResult = DialogResult.OK; };
            btCancel.Text = "Cancel";
            btCancel.DialogResult = DialogResult.Cancel;
            buttons.Controls.AddRange(new Control[] { btCancel, btOK });
            Controls.AddRange(new Control[] { Fields, buttons });
            CancelButton = btCancel;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(440, 260);
        }

        protected T AddField<T>(string Label, T Field) where T : Control
        {
            Label label = new Label();
            label.Text = Label;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            Field.Dock = DockStyle.Fill;
            Fields.Controls.Add(label);
            Fields.Controls.Add(Field);
            return Field;
        }

        protected virtual bool StoreItem() { return true; }

        /// <summary>
        /// A name must not be empty nor used by another identifier of the item's project.
        /// </summary>
        protected bool CheckName(STIdentificator Item, string Name)
        {
            CPD_Project project = Item.ParentCPD_Objs as CPD_Project;
            if (Name.Length > 0 && (project == null || project.IsUniqueIdentifier(Name, Item))) return true;
            MessageBox.Show(this, string.Format("The name \"{0}\" is empty or used in the project already.", Name), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>
        /// Renames through the main window, which renames the POU in its code and in the tree too.
        /// </summary>
        protected static void Rename(STIdentificator Item, string Name)
        {
            if (Name == Item.LNazwa) return;
            if (Item.ParentCPD_Objs is CPD_Project) Program.MainForm.RenameElement(Item, Item.ParentCPD_Objs, Name);
            else Item.LNazwa = Name;
        }
    }

    /// <summary>
    /// ST text box of the item dialogs; ReadOnly takes 0 or 1 (CodeWinReadOnlyEnum).
    /// </summary>
    public class CPD_AnySTFormControl : AxDalreLia.AxDalreLiaor
    {
        public static class CodeWinReadOnlyEnum
        {
            public const int roeReadOnly = 1;
        }
    }

    /// <summary>
    /// Dialog with an ST text (STCodeDeclare) below the fields, for an item (Item).
    /// </summary>
    public class CPD_AnySTForm : CPD_ItemForm
    {
        public STIdentificator Item;
        public CPD_AnySTFormControl STCodeDeclare = new CPD_AnySTFormControl();

        public CPD_AnySTForm()
        {
            STCodeDeclare.Dock = DockStyle.Fill;
            Controls.Add(STCodeDeclare);
            STCodeDeclare.BringToFront();
            ClientSize = new Size(640, 480);
        }

        /// <summary>
        /// Puts the cursor at column X of line Y and marks that line with LineColor.
        /// </summary>
        public void SetCurrentLine(int X, int Y, Color LineColor)
        {
            STCodeDeclare.CurrentLineColor = LineColor;
            STCodeDeclare.YCoord = Y;
            STCodeDeclare.XCoord = X;
        }
    }

    /// <summary>
    /// Properties of a POU (and of the user types section): name, comment, disabled, ST text. The
    /// text is read-only for items another editor writes and for library items.
    /// </summary>
    public class CPD_ProgramForm : CPD_AnySTForm
    {
        private TextBox tbName, tbComment;
        private CheckBox cbDisabled;

        public CPD_ProgramForm()
        {
            tbName = AddField("Name:", new TextBox());
            tbComment = AddField("Comment:", new TextBox());
            cbDisabled = AddField(string.Empty, new CheckBox());
            cbDisabled.Text = "Disabled (left out of the build)";
        }

        protected override void OnLoad(EventArgs e)
        {
            Text = string.Format("{0} - properties", Item.LNazwa);
            tbName.Text = Item.LNazwa;
            tbComment.Text = Item.UserComment;
            cbDisabled.Checked = Item.DisabledItem;
            tbName.Enabled = cbDisabled.Enabled = !(Item is CPD_TypeSection);
            btOK.Enabled = Item.ParentCPD_Objs is CPD_Project;
            STCodeDeclare.ShowText = Item.PhysCodeKbd;
            STCodeDeclare.ReadOnly = btOK.Enabled && Item.DefinedSourceLanguage == (int)ObjLanguageID.langST ? 0 : CPD_AnySTFormControl.CodeWinReadOnlyEnum.roeReadOnly;
            base.OnLoad(e);
        }

        protected override bool StoreItem()
        {
            if (!CheckName(Item, tbName.Text.Trim())) return false;
            Item.UserComment = tbComment.Text;
            Item.DisabledItem = cbDisabled.Checked;
            if (STCodeDeclare.ReadOnly == 0) Item.PhysCodeKbd = STCodeDeclare.ShowText;
            Rename(Item, tbName.Text.Trim());
            return true;
        }
    }

    public class CPD_FunctionForm : CPD_ProgramForm { }

    public class CPD_FBlockForm : CPD_ProgramForm { }

    /// <summary>
    /// Tag of the tree nodes of virtual folders (STIdentificator.VirtualFolder).
    /// </summary>
    public class VirtualFolder { }

    public static class CPD_TreeNodeExtensions
    {
        /// <summary>
        /// The node under which Item goes: its VirtualFolder path ("a/b") below Parent, with the
        /// missing folder nodes added.
        /// </summary>
        public static TreeNode CreateVirtualFolderPath(this TreeNode Parent, STIdentificator Item)
        {
            if (string.IsNullOrEmpty(Item.VirtualFolder)) return Parent;
            foreach (string name in Item.VirtualFolder.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                TreeNode[] found = Parent.Nodes.Find(name, false);
                if (found.Length > 0 && found[0].Tag is VirtualFolder)
                    Parent = found[0];
                else
                {
                    Parent = Parent.Nodes.Add(name, name);
                    Parent.Tag = new VirtualFolder();
                    CPD_Objs.SetIconsForNode(Parent, 8);
                }
            }
            return Parent;
        }
    }
}
