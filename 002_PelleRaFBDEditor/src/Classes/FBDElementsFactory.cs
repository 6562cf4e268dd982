/*
 * Supplies a graphic editor with FBD-specific pieces through the IElementsFactory contract.
 * CreateInstance turns a requested generic type into a new FBD drawable by exact type comparison,
 * and GetTreeItems builds the palette tree of variables, constants and comments. The class keeps
 * no state, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Interfaces;
using PelleRa.GraphicEditor.Resources;
using PelleRa.FBDEditor.Classes.Drawable;
using System.Windows.Forms;

namespace PelleRa.FBDEditor.Classes
{
    public class FBDElementsFactory : IElementsFactory
    {
        /// <summary>
        /// Fixed to true and does not depend on any instance data.
        /// </summary>
        public bool AreNamespacesShown
        {
            get { return true; }
        }

        #region Methods

        /// <summary>
        /// Creates drawable element for the graphic editor.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>Element of class T.</returns>
        public IDrawable CreateInstance<T>()
        {
            // Checks are exact type matches, so a subclass of Line, or any type not listed, falls
            // through to null.
            if (IsType<T, Line>())
                return new FBDLine();
            if (IsType<T, Input>())
                return new FBDInput();
            if (IsType<T, Output>())
                return new FBDOutput();
            if (IsType<T, Comment>())
                return new FBDComment();
            return null;
        }

        /// <summary>
        /// Creates tree of graphic items used in the user interface.
        /// </summary>
        /// <returns>Root node.</returns>
        public TreeNode GetTreeItems()
        {
            //Created elements
            TreeNode root = new TreeNode(Strings.VariablesAndConstants);
            // Each leaf's Tag carries an info object with a default name. Setting
            // SelectedImageIndex to the same value keeps the icon from changing when the node is
            // selected.
            TreeNode input = new TreeNode(Strings.InputVariable)
            {
                Tag = new InputInfo() { Name = "input" },
                SelectedImageIndex = 3,
                ImageIndex = 3
            };
            root.Nodes.Add(input);
            TreeNode output = new TreeNode(Strings.OutputVariable)
            {
                Tag = new OutputInfo() { Name = "output" },
                SelectedImageIndex = 4,
                ImageIndex = 4,
            };
            root.Nodes.Add(output);
            root.Nodes.Add(new TreeNode(Strings.Constant)
            {
                Tag = new ConstantInfo() { Name = "constant" },
                SelectedImageIndex = 5,
                ImageIndex = 5
            });
            root.Nodes.Add(new TreeNode(Strings.Comment)
            {
                Tag = new CommentInfo() { Name = "comment" },
                SelectedImageIndex = 19,
                ImageIndex = 19
            });

            // Expanded before returning so the four leaves show immediately.
            root.Expand();
            return root;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Checks if type T1 and T2 represent the same class.
        /// </summary>
        private bool IsType<T1, T2>()
        {
            // Compares for equality, not assignability, so IsType<Derived, Base> is false.
            return typeof(T1).Equals(typeof(T2));
        }
        public void SortNamespaceItems(List<NamespaceInfo> lst)
        {
        }
        #endregion
    }
}
