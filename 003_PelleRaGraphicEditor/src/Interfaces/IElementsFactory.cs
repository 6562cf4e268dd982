using System.Collections.Generic;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;

namespace PelleRa.GraphicEditor.Interfaces {
    /// <summary>
    /// Builds diagram elements and the tree of items the user can insert.
    /// </summary>
    public interface IElementsFactory {
        bool AreNamespacesShown { get; }

        /// <summary>
        /// Creates new instance of T element
        /// </summary>
        /// <typeparam name="T">Type of element</typeparam>
        /// <returns>Created instance</returns>
        IDrawable CreateInstance<T>();

        /// <summary>
        /// Root node of the element tree shown to the user.
        /// </summary>
        TreeNode GetTreeItems();

        /// <summary>
        /// Reorders the given namespace list in place.
        /// </summary>
        void SortNamespaceItems(List<NamespaceInfo> lst);
    }
}
