/*
 * Provides three dialogs built on the shared field-row dialog: task properties, a library viewer
 * that can also load a library file, and a list reorder dialog. Each one reads its public Item in
 * OnLoad, and the library dialog also reads WykOper and ProjectPtr, so these must be set before it
 * is shown. StoreItem runs on OK and writes the edits back to the item. A false result from it
 * keeps the dialog open.
 */
using System;
using System.Windows.Forms;
using PelleRa.CPD_Objects;
using PelleRa.STComp04;

namespace PelleRa.TreeItems
{
    /// <summary>
    /// Properties of a task: name, kind (cyclic, continuous, on demand: STTask.TaskType), cycle in
    /// ms and the programs it calls, in the order of the project.
    /// </summary>
    public class CPD_TaskForm : CPD_ItemForm
    {
        public STTask Item;
        private TextBox tbName;
        private ComboBox cbKind;
        private NumericUpDown nuInterval;
        private CheckedListBox clPrograms;

        public CPD_TaskForm()
        {
            tbName = AddField("Name:", new TextBox());
            cbKind = AddField("Kind:", new ComboBox());
            cbKind.DropDownStyle = ComboBoxStyle.DropDownList;
            cbKind.Items.AddRange(new object[] { "Cyclic", "Continuous", "On demand" });
            nuInterval = AddField("Cycle (ms):", new NumericUpDown());
            nuInterval.Maximum = int.MaxValue;
            clPrograms = AddField("Programs:", new CheckedListBox());
            clPrograms.Height = 120;
            clPrograms.CheckOnClick = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            Text = string.Format("{0} - properties", Item.LNazwa);
            tbName.Text = Item.LNazwa;
            // Clamps TaskType into the three kinds. A stored -1 selects Cyclic and a 5 selects On
            // demand (index 2), and OK saves the clamped index back.
            cbKind.SelectedIndex = Math.Min(Math.Max(Item.TaskType, 0), cbKind.Items.Count - 1);
            // Value must lie within 0..int.MaxValue, because NumericUpDown's default Minimum is 0;
            // a value outside that range makes the setter throw.
            nuInterval.Value = Item.TimeInterval;
            // The task's parent is cast to CPD_Project. Only programs are listed, in the POU list
            // order, and each is checked if the task already calls it.
            foreach (STIdentificator id in ((CPD_Project)Item.ParentCPD_Objs).POUs.Lista)
                if (id is STProgram)
                    clPrograms.Items.Add(id.LNazwa, Item.CallProgram.Contains((STProgram)id));
            base.OnLoad(e);
        }

        protected override bool StoreItem()
        {
            if (!CheckName(Item, tbName.Text.Trim())) return false;
            Item.TaskType = cbKind.SelectedIndex;
            Item.TimeInterval = (int)nuInterval.Value;
            // The call list is rebuilt from the checked names, so its order follows the list box,
            // which is the project's POU order, and not the previous call order.
            Item.CallProgram.Clear();
            foreach (string name in clPrograms.CheckedItems)
                Item.CallProgram.Add((STProgram)((CPD_Project)Item.ParentCPD_Objs).POUs.QueryLIdentifier(name, null));
            // Runs only after the name has passed CheckName, and does nothing when the name is
            // unchanged.
            Rename(Item, tbName.Text.Trim());
            return true;
        }
    }

    /// <summary>
    /// Shows a library: its file, version, copyright, date and members.
    /// </summary>
    public class CPD_LibraryForm : CPD_ItemForm
    {
        /// <summary>
        /// coShowContentLib only shows the library; UPDATE first lets the user pick a library file
        /// to load into Item.
        /// </summary>
        public enum CurrentOperation { coShowContentLib, UPDATE }

        public CurrentOperation WykOper;
        public STPackage Item;
        public CPD_Project ProjectPtr;
        public ListView lvObjects = new ListView();

        public CPD_LibraryForm()
        {
            lvObjects.View = View.Details;
            lvObjects.FullRowSelect = true;
            lvObjects.Columns.Add("Name", 160);
            lvObjects.Columns.Add("Kind", 120);
            lvObjects.Columns.Add("Comment", 300);
            lvObjects.Dock = DockStyle.Fill;
            Controls.Add(lvObjects);
            lvObjects.BringToFront();
            btOK.Visible = false;
            btCancel.Text = "Close";
            ClientSize = new System.Drawing.Size(600, 420);
        }

        protected override void OnLoad(EventArgs e)
        {
            // UPDATE: the library file is chosen here and loaded into Item; OK takes it
            if (WykOper == CurrentOperation.UPDATE)
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = "Libraries (*.lcp;*.xml)|*.lcp;*.xml|All files (*.*)|*.*";
                    dialog.InitialDirectory = System.IO.Path.GetDirectoryName(ProjectPtr.FileLocation);
                    // Cancelling the file dialog or a failed load sets DialogResult to Cancel,
                    // which closes the modal dialog; OnLoad then returns before base.OnLoad.
                    if (dialog.ShowDialog() != DialogResult.OK || !Item.LoadBrowseAppLibrary(dialog.FileName))
                    {
                        DialogResult = DialogResult.Cancel;
                        return;
                    }
                    // Only after a successful load does the viewer become a confirm dialog: OK
                    // appears and Close becomes Cancel.
                    btOK.Visible = true;
                    btCancel.Text = "Cancel";
                }
            foreach (string[] row in new string[][] { new string[] { "File:", Item.Lib_DiskFileName }, new string[] { "Version:", STComp05.STUtils.IntValToVerStrig(Item.MyVersionStamp) },
                new string[] { "Copyright:", Item.CopyrightString }, new string[] { "Created:", STComp05.STUtils.DateTimeToString(Item.CreatedStamp) } })
                AddField(row[0], new Label()).Text = row[1];
            // Adds one row per library member, showing its name, its category as text and its
            // comment.
            foreach (STIdentificator id in Item.Members.Lista)
                lvObjects.Items.Add(new ListViewItem(new string[] { id.LNazwa, STUtils.STTypeCatToString(id.TypeCat), id.UserComment }));
            base.OnLoad(e);
        }
    }

    /// <summary>
    /// Order of the items of a list (the order they are compiled in): Up and Down move the
    /// selected item.
    /// </summary>
    public class CPD_ListOrderForm : CPD_ItemForm
    {
        public IdentifierList Item;
        private ListBox lbItems = new ListBox();

        public CPD_ListOrderForm()
        {
            // The list box holds the identifier objects themselves and shows them by LNazwa, so
            // StoreItem can put the same objects back.
            lbItems.DisplayMember = "LNazwa";
            lbItems.Dock = DockStyle.Fill;
            Controls.Add(lbItems);
            lbItems.BringToFront();
            FlowLayoutPanel moves = AddField(string.Empty, new FlowLayoutPanel());
            moves.AutoSize = true;
            // The Up button carries -1 in Tag and Down carries +1; Move_Click adds that step to
            // the selected index.
            foreach (int step in new int[] { -1, 1 })
            {
                Button bt = new Button();
                bt.Text = step < 0 ? "Up" : "Down";
                bt.Tag = step;
                bt.Click += Move_Click;
                moves.Controls.Add(bt);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            Text = Item.InternalListName;
            lbItems.Items.AddRange(Item.Lista.ToArray());
            base.OnLoad(e);
        }

        private void Move_Click(object sender, EventArgs e)
        {
            int from = lbItems.SelectedIndex, to = from + (int)((Button)sender).Tag;
            // With 4 items and the last one (index 3) selected, Down gives to = 4, so nothing
            // moves. With no selection, from is -1 and the click is ignored.
            if (from < 0 || to < 0 || to >= lbItems.Items.Count) return;
            object item = lbItems.Items[from];
            lbItems.Items.RemoveAt(from);
            lbItems.Items.Insert(to, item);
            // Keeps the moved item selected, so repeated clicks keep moving the same item.
            lbItems.SelectedIndex = to;
        }

        protected override bool StoreItem()
        {
            // Item.Lista is refilled in the list box order. Until then the reordering lives only
            // in the list box, so Cancel leaves Item.Lista unchanged.
            Item.Lista.Clear();
            foreach (STIdentificator id in lbItems.Items)
                Item.Lista.Add(id);
            Item.ForceNewOrder = true;
            return true;
        }
    }
}
