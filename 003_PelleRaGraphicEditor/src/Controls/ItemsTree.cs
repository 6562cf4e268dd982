/*
 * Shows the blocks and functions of a list of namespaces in a TreeView, grouped into folders by
 * group name, with a text box that filters the tree as the user types. AddNamespaces and
 * AddNamespacesENO each append root nodes per namespace. "$DEFAULT" gets separate roots for
 * functions and for functional blocks, and its folders are ordered by the group-name tables the
 * constructor fills. Leaf nodes come from CreateFunctionNode and CreateBlockNode. On the first
 * filter change the current roots are cloned into Nodes, and every later change rebuilds the tree
 * from fresh clones of that snapshot. Neither add method empties the tree first, so callers use
 * Clear to replace its contents.
 */
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Resources;
using PelleRa.STComp05;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace PelleRa.GraphicEditor.Controls
{

    public class ItemsTree : UserControl
    {

        /// <summary>
        /// Container that owns the ImageList; it is disposed in Dispose.
        /// </summary>
        private IContainer components;
        private TreeView tree;
        private TextBox txtFilter;
        private PictureBox picFilter;
        /// <summary>
        /// Images are used by index: 0 and 1 for visible functions and blocks, 6 and 7 for hidden
        /// ones, and 2 as the tree's default folder image, matching the key names set in
        /// InitializeComponent.
        /// </summary>
        private ImageList imgTree;

        /// <summary>
        /// Group names for the $DEFAULT function folders in display order; position i holds
        /// GetGroupName(i + 1), so group orders 1 to 10.
        /// </summary>
        private string[] _orderDefaultFun = new string[10];
        /// <summary>
        /// Group names for the $DEFAULT functional-block folders, holding GetGroupName(11) to
        /// GetGroupName(13) in display order.
        /// </summary>
        private string[] _orderDefaultFblk = new string[3];


        public ItemsTree()
        {
            // Both tables are filled before any add method can run, since the GetOrder methods
            // read them to name folders.
            for (int i = 0; i < 10; i++)
            {
                _orderDefaultFun[i] = GroupName.GetGroupName(i + 1);
            }

            for (int i = 0; i < 3; i++)
            {
                _orderDefaultFblk[i] = GroupName.GetGroupName(i + 11);
            }

            InitializeComponent();
        }


        /// <summary>
        /// The list last passed to either add method, stored by reference once its nodes are built;
        /// null before the first call.
        /// </summary>
        public List<NamespaceInfo> Namespaces { get; private set; }

        /// <summary>
        /// Unfiltered root nodes the filter rebuilds from; the first filter change fills this while
        /// it is null or empty, and later changes leave it as it is.
        /// </summary>
        public TreeNode[] Nodes { get; set; }

        public TreeView Tree { get { return tree; } }


        /// <summary>
        /// Copies text, both image indexes, name, tool tip and the Tag reference, so the clone
        /// shares the same Tag object, then clones every child recursively; other state such as
        /// expansion is not carried over.
        /// </summary>
        public static TreeNode CloneTreeNode(TreeNode node)
        {
            var clone = new TreeNode(node.Text) { ImageIndex = node.ImageIndex, Name = node.Name, SelectedImageIndex = node.SelectedImageIndex, Tag = node.Tag, ToolTipText = node.ToolTipText };

            foreach (TreeNode child in node.Nodes)
            {
                clone.Nodes.Add(CloneTreeNode(child));
            }

            return clone;
        }

        /// <summary>
        /// advancedMode also lists items marked Hidden, and LanguageCode chooses the namespace
        /// filter and the label of the $DEFAULT functions root.
        /// </summary>
        public void AddNamespaces(List<NamespaceInfo> namespaces, bool advancedMode, int LanguageCode)
        {
            var collapse = new List<TreeNode>();

            Predicate<NamespaceInfo> isLDorFBD;
            // With language code 6 a namespace is listed if it has blocks, and once it passes its
            // functions are still added; a namespace of functions alone (the compiler's) is listed
            // too unless it has EN/ENO blocks, whose list AddNamespacesENO adds with its functions.
            // Other codes list a namespace that has any block or function.
            if(LanguageCode == 6)
            {
                isLDorFBD = n => n.Blocks.Count > 0 || (n.ENOBlocks == null && n.Functions.Count > 0);
            }
            else
            {
                isLDorFBD = n => n.Blocks.Count + n.Functions.Count > 0;
            }

            foreach (var ns in namespaces.FindAll(isLDorFBD))
            {
                //有効化されていないデフォルト名前空間のブロック and 機能ブロックがあるかを判定する
                var haveDisableBlocks = false;
                var unclassifiedGroup = GroupName.GetGroupName(0);  //未分類（GroupOrder = 0）のグループ名を取ってくる
                //未分類以外のブロックが一つでもあったらhaveDisableBlocksを有効化する
                if (ns.Blocks.FindAll(e => !e.Groups.Contains(unclassifiedGroup)).Count + ns.Functions.FindAll(e => !e.Groups.Contains(unclassifiedGroup)).Count > 0)
                {
                    // When true, every item goes into a folder for each of its groups; when false,
                    // all items are unclassified and are listed flat without folders.
                    haveDisableBlocks = true;
                }

                var items = new List<TreeNode>();
                // Exact, case-sensitive match; only this namespace is split into separate function
                // and block roots.
                var isDefault = ns.Name == "$DEFAULT";

                #region Blocks

                // Index 0 collects $DEFAULT functions and index 1 its functional blocks.
                var defaultItems = new List<TreeNode>[] { new List<TreeNode>(), new List<TreeNode>() };

                foreach (var block in ns.Blocks)
                {
                    // Other namespaces put blocks and functions into the same list, so a group
                    // used by both shares one folder.
                    var add = isDefault ? defaultItems[1] : items;
                    var node = CreateBlockNode(block);

                    // A block gets one node per group it names, so it appears once in each of its
                    // folders; a block with no groups gets no node.
                    foreach (string groupName in block.Groups)
                    {
                        TreeNode parent = null;

                        if (haveDisableBlocks)
                        {
                            // The folder is found by its text in the current list, so all items of
                            // a group in this list share it.
                            parent = add.Find(n => n.Text == groupName);

                            if (parent == null)
                            {
                                parent = new TreeNode(groupName);

                                //添字付け順を変更 ※機能ブロックの場合はグループ名を数値変換する
                                if (isDefault)
                                {
                                    // The three-digit order becomes the folder's Name, which the
                                    // later sort of $DEFAULT lists uses as its key.
                                    parent.Name = this.GetOrderForDefaultFunctionalBlocks(groupName);
                                }

                                add.Add(parent);
                            }
                        }

                        // The folder is created before this check, so it stays empty when every
                        // item in it is hidden and advancedMode is false.
                        if (!block.Hidden || advancedMode)
                        {
                            if (parent != null)
                            {
                                parent.Nodes.Add(node);
                            }
                            else
                            {
                                add.Add(node);
                            }

                            // A TreeNode can have only one parent, so a fresh node is made for the
                            // block's next group.
                            node = CreateBlockNode(block);
                        }
                    }
                }

                #endregion

                #region Functions

                foreach (var function in ns.Functions)
                {
                    var add = isDefault ? defaultItems[0] : items;
                    var node = CreateFunctionNode(function);

                    foreach (string groupName in function.Groups)
                    {
                        TreeNode parent = null;

                        if (haveDisableBlocks)
                        {
                            parent = add.Find(n => n.Text == groupName);

                            if (parent == null)
                            {
                                parent = new TreeNode(groupName);

                                //添字付け順を変更 ※機能ブロックの場合はグループ名を数値変換する
                                if (isDefault)
                                {
                                    // Function folders take their order from the ten-entry
                                    // function table, so a group name missing from it gets "011"
                                    // and sorts last.
                                    parent.Name = this.GetOrderForDefaultFunctions(groupName);
                                }

                                add.Add(parent);
                            }
                        }

                        if (!function.Hidden || advancedMode)
                        {
                            if (parent != null)
                            {
                                parent.Nodes.Add(node);
                            }
                            else
                            {
                                add.Add(node);
                            }

                            node = CreateFunctionNode(function);
                        }
                    }
                }

                #endregion

                var name = ns.Name;

                if (isDefault)
                {
                    // Sorting by Name orders folders by their numbers, e.g. "002" before "011";
                    // with no folders the entries are leaves named "f:" or "fb:" plus the item
                    // name, so they end up in name order.
                    defaultItems[0].Sort((a, b) => a.Name.CompareTo(b.Name));
                    defaultItems[1].Sort((a, b) => a.Name.CompareTo(b.Name));

                    //グループ内でソート（添字がない場合はAZで）
                    this.SortGroupNodes(defaultItems[0]);
                    this.SortGroupNodes(defaultItems[1]);

                    if (defaultItems[0].Count > 0)
                    {
                        // Language code 6 labels the $DEFAULT functions root with the LD text.
                        if (LanguageCode == 6)
                        {
                            tree.Nodes.Add(new TreeNode(Strings.LDDefaultNamespaceFunctions, defaultItems[0].ToArray()));
                        }
                        else
                        {
                            tree.Nodes.Add(new TreeNode(Strings.DefaultNamespaceFunctions, defaultItems[0].ToArray()));
                        }
                    }

                    if (defaultItems[1].Count > 0)
                    {
                        tree.Nodes.Add(new TreeNode(Strings.DefaultNamespaceFunctionalBlocks, defaultItems[1].ToArray()));
                    }
                }
                else
                {
                    // Culture-sensitive comparison of Text, so folders and leaves of a non-default
                    // namespace interleave alphabetically.
                    items.Sort((a, b) => a.Text.CompareTo(b.Text));
                    if (items.Count > 0)
                    {
                        // A namespace gets no root when nothing was added, for example when it has
                        // no folders and all its items are hidden while advancedMode is false.
                        tree.Nodes.Add(new TreeNode(name, items.ToArray()));
                    }
                }
            }

            foreach (var node in collapse)
            {
                node.Collapse();
            }

            ScrollToTop();
            Namespaces = namespaces;
        }

        /// <summary>
		/// Create the Tree list view for ENO functionalblock
		/// </summary>
        public void AddNamespacesENO(List<NamespaceInfo> namespaces, bool advancedMode, int LanguageCode)
        {
            var collapse = new List<TreeNode>();

            var searchPattern = new { LanguageCode = LanguageCode };
            
            // A namespace passes if it has at least one EN/ENO block. Its functions count only
            // when LanguageCode is 3, and a null ENOBlocks counts as zero. For example, no ENO
            // blocks and two functions is listed with code 3 and skipped with any other code.
            foreach (var ns in namespaces.FindAll(n => (n.ENOBlocks != null ? n.ENOBlocks.Count : 0) + (searchPattern.LanguageCode == 3 ? n.Functions.Count : 0) > 0))
            {
                //有効化されていないデフォルト名前空間のブロック and 機能ブロックがあるかを判定する
                var haveDisableBlocks = false;
                var unclassifiedGroup = GroupName.GetGroupName(0);  //未分類（GroupOrder = 0）のグループ名を取ってくる
                //未分類以外のブロックが一つでもあったらhaveDisableBlocksを有効化する
                if ((ns.ENOBlocks != null ? ns.ENOBlocks.FindAll(e => !e.Groups.Contains(unclassifiedGroup)).Count : 0) + ns.Functions.FindAll(e => !e.Groups.Contains(unclassifiedGroup)).Count > 0)
                {
                    haveDisableBlocks = true;
                }


                var items = new List<TreeNode>();
                var isDefault = ns.Name == "$DEFAULT";

                #region Blocks

                var defaultItems = new List<TreeNode>[] { new List<TreeNode>(), new List<TreeNode>() };

                // The cast lets ?? supply an empty array when ENOBlocks is null, so the loop runs
                // zero times.
                foreach (var block in (IEnumerable<BlockInfo>)ns.ENOBlocks ?? new BlockInfo[0])
                {
                    var add = isDefault ? defaultItems[1] : items;
                    var node = CreateBlockNode(block);

                    foreach (string groupName in block.Groups)
                    {
                        TreeNode parent = null;

                        if (haveDisableBlocks)
                        {
                            parent = add.Find(n => n.Text == groupName);

                            if (parent == null)
                            {
                                parent = new TreeNode(groupName);

                                //添字付け順を変更 ※機能ブロックの場合はグループ名を数値変換する
                                if (isDefault)
                                {
                                    parent.Name = this.GetOrderForDefaultFunctionalBlocks(groupName);
                                }

                                add.Add(parent);
                            }
                        }

                        if (!block.Hidden || advancedMode)
                        {
                            if (parent != null)
                            {
                                parent.Nodes.Add(node);
                            }
                            else
                            {
                                add.Add(node);
                            }

                            node = CreateBlockNode(block);
                        }
                    }
                }

                #endregion

                #region Functions

                // Functions are added for every namespace that passed, whatever the language code,
                // so a namespace listed only for its ENO blocks still shows its functions.
                foreach (var function in ns.Functions)
                {
                    var add = isDefault ? defaultItems[0] : items;
                    var node = CreateFunctionNode(function);

                    foreach (string groupName in function.Groups)
                    {
                        TreeNode parent = null;

                        if (haveDisableBlocks)
                        {
                            parent = add.Find(n => n.Text == groupName);

                            if (parent == null)
                            {
                                parent = new TreeNode(groupName);

                                //添字付け順を変更 ※機能ブロックの場合はグループ名を数値変換する
                                if (isDefault)
                                {
                                    parent.Name = this.GetOrderForDefaultFunctions(groupName);
                                }

                                add.Add(parent);
                            }
                        }

                        if (!function.Hidden || advancedMode)
                        {
                            if (parent != null)
                            {
                                parent.Nodes.Add(node);
                            }
                            else
                            {
                                add.Add(node);
                            }

                            node = CreateFunctionNode(function);
                        }
                    }
                }

                #endregion

                var name = ns.Name;

                if (isDefault)
                {
                    defaultItems[0].Sort((a, b) => a.Name.CompareTo(b.Name));
                    defaultItems[1].Sort((a, b) => a.Name.CompareTo(b.Name));

                    //グループ内でソート（添字がない場合はAZで）
                    this.SortGroupNodes(defaultItems[0]);
                    this.SortGroupNodes(defaultItems[1]);

                    if (defaultItems[0].Count > 0)
                    {
                        if (searchPattern.LanguageCode == 6)
                        {
                            tree.Nodes.Add(new TreeNode(Strings.LDDefaultNamespaceFunctions, defaultItems[0].ToArray()));
                        }
                        else
                        {
                            tree.Nodes.Add(new TreeNode(Strings.DefaultNamespaceFunctions, defaultItems[0].ToArray()));
                        }
                    }

                    if (defaultItems[1].Count > 0)
                    {
                        // $DEFAULT blocks here go under the ENO label instead of the plain
                        // functional-blocks label used by AddNamespaces.
                        tree.Nodes.Add(new TreeNode(Strings.ENOGroupFunctionalBlocksName, defaultItems[1].ToArray()));
                    }
                }
                else
                {
                    items.Sort((a, b) => a.Text.CompareTo(b.Text));
                    if (items.Count > 0)
                    {
                        // Non-default roots take their text from the NamespaceForENO format, with
                        // the namespace name as its argument.
                        tree.Nodes.Add(new TreeNode(string.Format(Strings.NamespaceForENO, name), items.ToArray()));
                    }
                }
            }

            foreach (var node in collapse)
            {
                node.Collapse();
            }

            ScrollToTop();
            Namespaces = namespaces;
        }

        /// <summary>
        /// Empties only the TreeView; Nodes keeps any filter snapshot, so a later filter change
        /// rebuilds from that snapshot, not from nodes added since.
        /// </summary>
        public void Clear()
        {
            tree.Nodes.Clear();
        }

        /// <summary>
        /// Selects the first root node; an empty tree is left as it is.
        /// </summary>
        public void ScrollToTop()
        {
            if (tree.Nodes.Count > 0)
            {
                tree.SelectedNode = tree.Nodes[0];
            }
        }

        private void TxtFilter_TextChanged(object sender, System.EventArgs e)
        {
            var box = sender as TextBox;

            // The box is disabled while the tree is rebuilt and then re-enabled and focused, since
            // disabling the focused box moves focus away from it.
            box.Enabled = false;

            if (Nodes == null || Nodes.Length == 0)
            {
                // The snapshot is taken once, from the unfiltered tree, so each keystroke filters
                // the full list, not the previous result.
                Nodes = CloneTree(tree.Nodes);
            }

            tree.Nodes.Clear();

            // Fresh clones are used each time so that clearing a folder's children below never
            // changes the snapshot.
            foreach (var rootNode in CloneTree(Nodes))
            {
                var nodes = new List<TreeNode>();

                foreach (TreeNode node in rootNode.Nodes)
                {
                    // A case-insensitive match on text or tool tip; empty filter text matches
                    // every node and restores the full tree.
                    if (node.Text.ToLower().Contains(box.Text.ToLower()) || (node.ToolTipText != null && node.ToolTipText.ToLower().Contains(box.Text.ToLower())))
                    {
                        // A matching second-level node is kept with its whole subtree.
                        nodes.Add(node);
                    }
                    else
                    {
                        var subNodes = new List<TreeNode>();

                        foreach (TreeNode subNode in node.Nodes)
                        {
                            // Only the third level is searched below a non-matching node; deeper
                            // nodes are not checked.
                            if (subNode.Text.ToLower().Contains(box.Text.ToLower()) || (subNode.ToolTipText != null && subNode.ToolTipText.ToLower().Contains(box.Text.ToLower())))
                            {
                                subNodes.Add(subNode);
                            }
                        }

                        if (subNodes.Count > 0)
                        {
                            var node2 = nodes.Find(r => r == node);

                            if (node2 == null)
                            {
                                node2 = node;
                            }

                            node2.Nodes.Clear();
                            // The folder keeps only its matching children; e.g. folder "Math" with
                            // ADD and SUB and filter "add" keeps only ADD.
                            node2.Nodes.AddRange(subNodes.ToArray());

                            nodes.Add(node);
                        }
                    }
                }

                // Every root is re-added even with no matches; the clone keeps only Text and Name,
                // so it shows the tree's default image 2.
                var clone = new TreeNode(rootNode.Text, nodes.ToArray()) { Name = rootNode.Name };

                tree.Nodes.Add(clone);
            }

            // Filtered results are shown fully expanded.
            tree.ExpandAll();
            ScrollToTop();

            box.Enabled = true;
            box.Focus();
        }

        /// <summary>
        /// The collection is first copied into an array, then each root is deep-cloned through the
        /// array overload.
        /// </summary>
        private TreeNode[] CloneTree(TreeNodeCollection nodes)
        {
            var list = new List<TreeNode>();

            foreach (TreeNode node in nodes)
            {
                list.Add(node);
            }

            return CloneTree(list.ToArray());
        }

        private TreeNode[] CloneTree(TreeNode[] nodes)
        {
            var list = new List<TreeNode>();

            foreach (TreeNode node in nodes)
            {
                list.Add(CloneTreeNode(node));
            }

            return list.ToArray();
        }


        /// <summary>
        /// Sorts each node's children by Text; nodes without children are unaffected, and works is
        /// cleared after every node so children never mix.
        /// </summary>
        private void SortGroupNodes(List<TreeNode> items)
        {
            var works = new List<TreeNode>();
            foreach (TreeNode itemsNode in items)
            {
                foreach (TreeNode work in itemsNode.Nodes)
                {
                    works.Add(work);
                }
                itemsNode.Nodes.Clear();
                works.Sort((a, b) => a.Text.CompareTo(b.Text));
                itemsNode.Nodes.AddRange(works.ToArray());
                works.Clear();
            }
        }


        /// <summary>
        /// Returns the 1-based position of groupName in the function table as three digits, e.g.
        /// the third entry gives "003"; an unknown name gives "011", one past the table, so it
        /// sorts after every known group.
        /// </summary>
        private string GetOrderForDefaultFunctions(string groupName)
        {
            var order = _orderDefaultFun.Length + 1;

            for (int i = 1; i <= _orderDefaultFun.Length; i++)
            {
                if (_orderDefaultFun[i - 1] == groupName)
                {
                    order = i;
                    break;
                }
            }

            return order.ToString("D3");
        }

        /// <summary>
        /// Same as the function version over the three-entry block table, so an unknown name gives
        /// "004".
        /// </summary>
        private string GetOrderForDefaultFunctionalBlocks(string groupName)
        {
            var order = _orderDefaultFblk.Length + 1;

            for (int i = 1; i <= _orderDefaultFblk.Length; i++)
            {
                if (_orderDefaultFblk[i - 1] == groupName)
                {
                    order = i;
                    break;
                }
            }

            return order.ToString("D3");
        }

        /// <summary>
        /// Expects at least one entry in function.Versions, since node is only created for a count
        /// of one or more.
        /// </summary>
        private TreeNode CreateFunctionNode(FunctionsInfo function)
        {
            TreeNode node = null;

            if (function.Versions.Count > 1)
            {
                // With several versions the Tag is the FunctionsInfo itself; with exactly one it
                // is that single version.
                node = new TreeNode(function.Name) { Tag = function };
            }
            else if (function.Versions.Count == 1)
            {
                node = new TreeNode(function.Name) { Tag = function.Versions[0] };
            }

            node.ToolTipText = function.Comment;
            // Hidden functions use image 6, others image 0, for both normal and selected state.
            node.ImageIndex = node.SelectedImageIndex = function.Hidden ? 6 : 0;
            // The "f:" prefix keeps function names apart from block names, which use "fb:".
            node.Name = string.Format("f:{0}", function.Name);

            return node;
        }

        private TreeNode CreateBlockNode(BlockInfo block)
        {
            // Blocks always carry the BlockInfo as Tag; hidden ones use image 7 and others image
            // 1.
            return new TreeNode(block.Name) { Tag = block, ToolTipText = block.Comment, ImageIndex = block.Hidden ? 7 : 1, SelectedImageIndex = block.Hidden ? 7 : 1, Name = string.Format("fb:{0}", block.Name) };
        }


        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit Dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemsTree));
            this.tree = new System.Windows.Forms.TreeView();
            this.imgTree = new System.Windows.Forms.ImageList(this.components);
            this.txtFilter = new System.Windows.Forms.TextBox();
            this.picFilter = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picFilter)).BeginInit();
            this.SuspendLayout();
            // 
            // tree
            // 
            this.tree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tree.ImageIndex = 2;
            this.tree.ImageList = this.imgTree;
            this.tree.Location = new System.Drawing.Point(0, 21);
            this.tree.Name = "tree";
            this.tree.SelectedImageIndex = 2;
            this.tree.Size = new System.Drawing.Size(149, 178);
            this.tree.TabIndex = 0;
            // 
            // imgTree
            // 
            this.imgTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgTree.ImageStream")));
            this.imgTree.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imgTree.Images.SetKeyName(0, "Fun.bmp");
            this.imgTree.Images.SetKeyName(1, "Fblk.bmp");
            this.imgTree.Images.SetKeyName(2, "Folder.bmp");
            this.imgTree.Images.SetKeyName(3, "InputVariable.bmp");
            this.imgTree.Images.SetKeyName(4, "OutputVariable.bmp");
            this.imgTree.Images.SetKeyName(5, "Constant.bmp");
            this.imgTree.Images.SetKeyName(6, "FunAdvanced.bmp");
            this.imgTree.Images.SetKeyName(7, "FblkAdvanced.bmp");
            this.imgTree.Images.SetKeyName(8, "Contact.bmp");
            this.imgTree.Images.SetKeyName(9, "Coil.bmp");
            this.imgTree.Images.SetKeyName(10, "Step.bmp");
            this.imgTree.Images.SetKeyName(11, "InitialStep.bmp");
            this.imgTree.Images.SetKeyName(12, "Transition.bmp");
            this.imgTree.Images.SetKeyName(13, "AlternativeStart.bmp");
            this.imgTree.Images.SetKeyName(14, "AlternativeEnd.bmp");
            this.imgTree.Images.SetKeyName(15, "SequenceStart.bmp");
            this.imgTree.Images.SetKeyName(16, "SequenceEnd.bmp");
            this.imgTree.Images.SetKeyName(17, "NegatedContact.bmp");
            this.imgTree.Images.SetKeyName(18, "Jump.bmp");
            this.imgTree.Images.SetKeyName(19, "Comment.bmp");
            this.imgTree.Images.SetKeyName(20, "BranchPoint.bmp");
            // 
            // txtFilter
            // 
            this.txtFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFilter.Location = new System.Drawing.Point(0, 0);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(128, 18);
            this.txtFilter.TabIndex = 1;
            this.txtFilter.TextChanged += new System.EventHandler(this.TxtFilter_TextChanged);
            // 
            // picFilter
            // 
            this.picFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.picFilter.Image = global::PelleRa.GraphicEditor.Properties.Resources.Filter;
            this.picFilter.Location = new System.Drawing.Point(131, 1);
            this.picFilter.Name = "picFilter";
            this.picFilter.Size = new System.Drawing.Size(16, 15);
            this.picFilter.TabIndex = 2;
            this.picFilter.TabStop = false;
            // 
            // ItemsTree
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.picFilter);
            this.Controls.Add(this.txtFilter);
            this.Controls.Add(this.tree);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.Name = "ItemsTree";
            this.Size = new System.Drawing.Size(149, 199);
            ((System.ComponentModel.ISupportInitialize)(this.picFilter)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
