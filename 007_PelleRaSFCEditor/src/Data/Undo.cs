using System;
using System.Collections.Generic;
using PelleRa.Public;

namespace PelleRa.SFCEditor
{
    /// <summary>
    /// Undo/redo history: copies of the diagram and the actions after each change, with a point
    /// inside the first and the last selected item (x1, y1, x2, y2) to select them again.
    /// index is the state shown now; a new state drops the ones that could be redone.
    /// </summary>
    public class Undo
    {
        public class State
        {
            public SimpleTreeNode<Item> tree;
            public List<ExtAction> actions;
            public int x1, y1, x2, y2;
        }

        public List<State> list = new List<State>();
        public int index = -1;
        public int x1, y1, x2, y2;

        public void AddToLists(SimpleTreeNode<Item> tree, SelBox selBox, List<ExtAction> extActions)
        {
            list.RemoveRange(index + 1, list.Count - index - 1);
            State s = new State();
            s.tree = tree.CloneTreeFromSelf(d => d.CopyData(null));
            s.actions = CopyActions(extActions);
            s.x1 = s.y1 = s.x2 = s.y2 = -1;
            if (selBox != null && selBox.boxNode != null)
            {
                Spot(tree, selBox.Node1, out s.x1, out s.y1);
                Spot(tree, selBox.Node2, out s.x2, out s.y2);
            }
            list.Add(s);
            index = list.Count - 1;
        }

        public bool MakeUndo2(ref SimpleTreeNode<Item> tree, ref List<ExtAction> extActions)
        {
            if (index < 1) return false;
            tree = Restore(--index);
            extActions = CopyActions(list[index].actions);
            List<SimpleTreeNode<Item>> flat = new List<SimpleTreeNode<Item>>();
            tree.TreeNodesToLinear(flat);
            foreach (SimpleTreeNode<Item> n in flat)
                if (n.Data.type == itemType.Step || n.Data.type == itemType.Init)
                    foreach (StepAction a in n.Data.step.actions)
                    {
                        ExtAction ext = extActions.Find(e => e.name == a.name);
                        if (ext != null && !ext.stepRefs.Contains(n.Data.step)) ext.stepRefs.Add(n.Data.step);
                    }
            return true;
        }

        public bool MakeRedo(ref SimpleTreeNode<Item> tree, ref List<ExtAction> extActions)
        {
            if (index >= list.Count - 1) return false;
            // MakeUndo2 steps back one, so this restores the state after the one shown now
            index += 2;
            return MakeUndo2(ref tree, ref extActions);
        }

        SimpleTreeNode<Item> Restore(int i)
        {
            x1 = list[i].x1; y1 = list[i].y1; x2 = list[i].x2; y2 = list[i].y2;
            return list[i].tree.CloneTreeFromSelf(d => d.CopyData(null));
        }

        static List<ExtAction> CopyActions(List<ExtAction> actions)
        {
            return actions.ConvertAll(a => new ExtAction(a.name) { code = a.code, comment = a.comment, lang = a.lang, index = a.index });
        }

        // a point of the node's box that hits the node itself and none of its children
        static void Spot(SimpleTreeNode<Item> tree, SimpleTreeNode<Item> node, out int x, out int y)
        {
            Item d = node.Data;
            int[] xs = { d.posX + d.sizeX / 2, d.posX + 1, d.posX + d.sizeX / 2, d.posX + 1, d.posX + d.sizeX - 2 };
            int[] ys = { d.posY + d.sizeY / 2, d.posY + 1, d.posY + 1, d.posY + d.sizeY - 2, d.posY + d.sizeY / 2 };
            for (int i = 0; i < xs.Length; i++)
                if (SelBox.Hit(tree, xs[i], ys[i]) == node)
                {
                    x = xs[i]; y = ys[i];
                    return;
                }
            x = xs[0]; y = ys[0];
        }
    }
}
