/*
 * Supplies the ladder-diagram editor's elements: it maps a requested element type to a new
 * drawable, builds the toolbox tree of insertable items and moves one namespace to the front of a
 * list. The tree's nodes carry an info object in Tag and an icon index, and each call builds a
 * fresh tree.
 */
namespace PelleRa.LDEditor.Classes
{
    // System
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    // PelleRa
    using PelleRa.GraphicEditor.Classes.Diagram;
    using PelleRa.GraphicEditor.Classes.Menu;
    using PelleRa.GraphicEditor.Interfaces;
    using PelleRa.LDEditor.Classes.Drawable;
    using PelleRa.LDEditor.Resources;

    public class LDElementsFactory : IElementsFactory
    {
        public bool AreNamespacesShown { get { return true; } }

        public IDrawable CreateInstance<T>()
        {
            // Each test is an exact typeof match, so a subtype of Line or Input does not match,
            // and any unlisted type falls through to null.
            if (IsType<T, Line>())
                return new LDLine();
            else if (IsType<T, Input>())
                return new LDInput();
            else if (IsType<T, Output>())
                return new LDOutput();
            else if (IsType<T, Comment>())
                return new LDComment();
            return null;
        }

        public TreeNode GetTreeItems()
        {
            // ImageIndex and SelectedImageIndex are the same so the icon does not change when the
            // node is selected.
            TreeNode node0 = new TreeNode(Strings.Contact)
            {
                Tag = new InputInfo() { Name = "input" },
                SelectedImageIndex = 8,
                ImageIndex = 8
            };
            TreeNode node1 = new TreeNode(Strings.NegatedContact)
            {
                Tag = new InputInfo() { Name = "input", IsNegated = true },
                SelectedImageIndex = 17,
                ImageIndex = 17
            };
            TreeNode node2 = new TreeNode(Strings.Coil)
            {
                Tag = new OutputInfo() { Name = "output" },
                SelectedImageIndex = 9,
                ImageIndex = 9
            };
            TreeNode node3 = new TreeNode(GraphicEditor.Resources.Strings.Constant)
            {
                Tag = new ConstantInfo() { Name = "cnstvar" },
                SelectedImageIndex = 5,
                ImageIndex = 5
            };
            TreeNode node4 = new TreeNode(GraphicEditor.Resources.Strings.InputVariable)
            {
                Tag = new ConstantInfo() { Name = "inpvar" },
                SelectedImageIndex = 3,
                ImageIndex = 3
            };
            TreeNode node5 = new TreeNode(GraphicEditor.Resources.Strings.OutputVariable)
            {
                Tag = new OutputInfo() { Name = "variable" },
                SelectedImageIndex = 4,
                ImageIndex = 4
            };
            TreeNode node6 = new TreeNode(GraphicEditor.Resources.Strings.Comment)
            {
                Tag = new CommentInfo() { Name = "comment" },
                SelectedImageIndex = 19,
                ImageIndex = 19
            };
            TreeNode treeNode = new TreeNode(Strings.Elements, new TreeNode[]
            {
                node0, node1, node2, node3, node4, node5, node6 });
            // Marks the root expanded so its seven children show when the tree is displayed.
            treeNode.Expand();
            return treeNode;
        }

        #region Private methods

        /// <summary>
        /// Compares the types for exact equality, not assignability.
        /// </summary>
        bool IsType<T1, T2>() { return typeof(T1).Equals(typeof(T2)); }

        #endregion

        public void SortNamespaceItems(List<NamespaceInfo> lst)
        {
            // The match ignores case under the current culture; when no name matches, FindIndex
            // gives -1 and the list stays as it is.
            int index = lst.FindIndex(x => x.Name.Equals("IEC_61131",
                StringComparison.CurrentCultureIgnoreCase));
            if (index != -1)
            {
                NamespaceInfo tmp = lst[index];
                // Shifts every item before the match up one slot, overwriting the match, then puts
                // it at the front, keeping the others in order: [A, B, IEC_61131] becomes [A, A,
                // B], then [IEC_61131, A, B].
                index--; for (; index >= 0; index--)
                    lst[index + 1] = lst[index];
                lst[0] = tmp;
            }
        }
    }
}
