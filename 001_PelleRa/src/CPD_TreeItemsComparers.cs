/*
 * Orders TreeNode items by their Text, ignoring case under the current culture, in ascending and
 * descending form. Each sorter hands out one shared instance created on first request.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PelleRa.Public;
using PelleRa.CPD_Objects;
using PelleRa.STComp05;

namespace PelleRa
{
    /// <summary>
    /// Comarpable implementation for TreeNode by name
    /// </summary>
    public class TreeSorterUnitNameAsc : IComparer<TreeNode>
    {
        private static TreeSorterUnitNameAsc fInstance;
        public int Compare(TreeNode x, TreeNode y)
        {
            return String.Compare(x.Text, y.Text, StringComparison.CurrentCultureIgnoreCase);
        }
        public static TreeSorterUnitNameAsc GetInstance()
        {
            if (fInstance == null) fInstance = new TreeSorterUnitNameAsc();
            return fInstance;
        }
    }

    /// <summary>
    /// Comarpable implementation for TreeNode by name
    /// </summary>
    public class TreeSorterUnitNameDesc : IComparer<TreeNode>
    {
        private static TreeSorterUnitNameDesc fInstance;
        public int Compare(TreeNode x, TreeNode y)
        {
            // Negating the ascending comparison reverses the order, so "b" comes before "a".
            return -String.Compare(x.Text, y.Text, StringComparison.CurrentCultureIgnoreCase);
        }
        public static TreeSorterUnitNameDesc GetInstance()
        {
            if (fInstance == null) fInstance = new TreeSorterUnitNameDesc();
            return fInstance;
        }
    }
}
