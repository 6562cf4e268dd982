using System;
using PelleRa.Public;

namespace PelleRa.SFCEditor
{
    /// <summary>
    /// Selection: the run Node1..Node2 of the children of boxNode. Points are diagram coordinates;
    /// a point hits the deepest item whose box holds it, so an empty place selects the root and
    /// leaves boxNode null.
    /// </summary>
    public class SelBox
    {
        public SimpleTreeNode<Item> boxNode, Node1, Node2;

        public SelBox(SimpleTreeNode<Item> tree)
        {
            if (tree != null && tree.Nodes.Count > 0)
            {
                boxNode = tree;
                Node1 = Node2 = tree.Nodes[0];
            }
        }

        public static SimpleTreeNode<Item> Hit(SimpleTreeNode<Item> node, int x, int y)
        {
            for (int i = 0; i < node.Nodes.Count; i++)
            {
                Item d = node.Nodes[i].Data;
                if (x >= d.posX && x < d.posX + d.sizeX && y >= d.posY && y < d.posY + d.sizeY)
                    return Hit(node.Nodes[i], x, y);
            }
            return node;
        }

        /// <summary>
        /// Selects the item under the point alone and returns it as the start of a selection.
        /// </summary>
        public SimpleTreeNode<Item> Begin(SimpleTreeNode<Item> tree, int x, int y)
        {
            SimpleTreeNode<Item> node = Hit(tree, x, y);
            boxNode = node.Parent;
            Node1 = Node2 = node;
            return node;
        }

        /// <summary>
        /// Stretches the selection from start to the item under the point, or to its ancestor in
        /// start's list; a point outside that list keeps start alone. Returns start.
        /// </summary>
        public SimpleTreeNode<Item> End(SimpleTreeNode<Item> start, int x, int y)
        {
            if (start == null) return null;
            SimpleTreeNode<Item> node = start;
            while (node.Parent != null) node = node.Parent;
            node = Hit(node, x, y);
            while (node != null && node.Parent != start.Parent) node = node.Parent;
            if (node == null) node = start;
            boxNode = start.Parent;
            Node1 = node.Index < start.Index ? node : start;
            Node2 = node.Index < start.Index ? start : node;
            return start;
        }
    }
}
