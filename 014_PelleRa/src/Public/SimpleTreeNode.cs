using System;
using System.Collections.Generic;

namespace PelleRa.Public
{
#if LIST_DERIVED_TREE_COLLECTION // an older copy; the build uses SimpleTreeNodeCollection.cs
    /// <summary>
    /// Child list that sets Parent on every node added through Add. List methods such as Insert or
    /// AddRange, or a call through a List reference, skip this because Add is hidden with new, not
    /// overridden.
    /// </summary>
    public class  SimpleTreeNodeCollection<T> : List<SimpleTreeNode<T>>
    {
        private SimpleTreeNode<T> ParentNode;

        public SimpleTreeNodeCollection(SimpleTreeNode<T> parent) : base()
        {
            ParentNode = parent;
        }

        public new void Add(SimpleTreeNode<T> item)
        {
            // A node added here keeps no link to any earlier parent. Adding it again puts it in
            // two lists.
            item.Parent = ParentNode;
            base.Add(item);
        }
   }
#endif

    public class SimpleTreeNode<T>
    {
        T ItemPtr;

        protected SimpleTreeNodeCollection<T>  Children;
        
        protected SimpleTreeNode<T>  ParentNode;

        public SimpleTreeNode()
        {
            Children = new SimpleTreeNodeCollection<T>(this);
        }
        public SimpleTreeNode(T Item)
            : this()
        {
            this.ItemPtr = Item;
        }

        public SimpleTreeNode<T> FirstChildNode
        {
            get
            {
                if (Children.Count == 0)
                    return null;
                else
                    return Children[0] as SimpleTreeNode<T> ;
            }
        }

        /// <summary>
        /// Uses IndexOf, so cost grows with the number of siblings. The root gives -1.
        /// </summary>
        public int Index
        {
            get
            {
                if (ParentNode != null)
                    return ParentNode.Children.IndexOf(this);
                else
                    return -1;
            }
        }

        public SimpleTreeNode<T> LastChildNode
        {
            get
            {
                if (Children.Count == 0)
                    return null;
                else
                    return Children[Children.Count - 1] as SimpleTreeNode<T> ;
            }
        }

        /// <summary>
        /// Walks up to the root on each call, so the root is level 0.
        /// </summary>
        public int Level
        {
            get
            {
                if (ParentNode == null)
                    return 0;
                else
                    return ParentNode.Level + 1;
            }
        }

        public SimpleTreeNode<T> NextSiblingNode
        {
            get
            {
                if (ParentNode != null)
                {
                    // IndexOf is linear, so walking all siblings this way costs quadratic time.
                    int idx = ParentNode.Children.IndexOf(this);
                    idx++;
                    if (idx < ParentNode.Children.Count)
                        return ParentNode.Children[idx] as SimpleTreeNode<T> ;
                    else
                        return null;
                }
                else
                    return null;
            }
        }

        public SimpleTreeNodeCollection<T>  Nodes
        {
            get
            {
                return Children;
            }
        }

        public SimpleTreeNode<T>  Parent
        {
            get
            {
                return ParentNode;
            }
            set
            {
                ParentNode = value;
            }
        }
        public SimpleTreeNode<T>  PrevSiblingNode
        {
            get
            {
                if (ParentNode != null)
                {
                    int idx = ParentNode.Children.IndexOf(this);
                    idx--;
                    if (idx >=0 && idx < ParentNode.Children.Count)
                        return ParentNode.Children[idx] as SimpleTreeNode<T> ;
                    else
                        return null;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Возвращает количество непосредственных дочерних узлов
        /// </summary>
        /// <param name="includeSubTrees">
        /// Если истина, то возвращается количество непосредственных дочерних узлов и дочерних узлов поддеревьев
        /// Если ложь, то возвращается только количество непосредственных дочерних узлов
        /// </param>
        /// <returns></returns>
        public int GetNodeCount(bool includeSubTrees)
        {
            if (includeSubTrees)
            {
                int sum = Children.Count;
                foreach (SimpleTreeNode<T>  subNode in Children)
                {
                    sum += subNode.GetNodeCount(true);
                }
                return sum;
            }
            else
            {
                return Children.Count;
            }
        }
        public T Data
        {
            get
            {
                return ItemPtr;
            }
            set
            {
                ItemPtr = value;
            }
        }
        /// <summary>
        /// Returns a max tree depth relative to start node,
        /// even has min value 0
        /// </summary>
        /// <param name="Startlevel"> = 0 </param>
        /// <returns>max subtree depth realitve to subnode, with 0 value </returns>
        public int GetTreeDepth(int Startlevel)
        {
            int mx = Startlevel;
            if (this.FirstChildNode != null)
            {
                int n;
                foreach (SimpleTreeNode<T> stn in this.Children)
                {
                    n = stn.GetTreeDepth(Startlevel + 1);
                    if (n > mx)
                        mx = n;
                }
            }
            return mx;
        }
        
        /// <summary>
        /// Pass StartLevel 0 to collect nodes ReqLevel steps below this node. The search stops
        /// going down once the level matches. A negative ReqLevel, or one deeper than the tree,
        /// adds nothing.
        /// </summary>
        public void GetNodesAtLevel(int ReqLevel, List<SimpleTreeNode<T>> result, int StartLevel) 
        {
            if (ReqLevel == StartLevel)
                result.Add(this);
            else
            {
                foreach (SimpleTreeNode<T> stn in this.Children)
                {
                    stn.GetNodesAtLevel(ReqLevel, result, StartLevel + 1);
                }
            }
        }
        /// <summary>
        /// Fills result in pre-order: each node comes before its children, and children keep their
        /// order.
        /// </summary>
        public void TreeNodesToLinear(List<SimpleTreeNode<T>> result)
        {
            result.Add(this);
            foreach (SimpleTreeNode<T> stn in this.Children)
            {
                stn.TreeNodesToLinear(result);
            }
        }
        public delegate T MakeCloneFromSelf(T input);

        public T MakeCloneDefaultIdentity(T input)
        {
            return input;
        }
        /// <summary>
        /// Builds a new tree of the same shape. Each data value is passed through p, and a null
        /// Data stays default without calling p. The result root has no parent.
        /// </summary>
        public SimpleTreeNode<T> CloneTreeFromSelf(MakeCloneFromSelf p) 
        {
            
            SimpleTreeNode<T> result = new SimpleTreeNode<T>();
            if (this.ItemPtr != null)
            {
                result.ItemPtr = p(this.ItemPtr);
            }
            for (int i = 0; i < this.Nodes.Count; i++)
            {
                SimpleTreeNode<T> child = this.Nodes[i].CloneTreeFromSelf(p);
                // Adding through Nodes sets the parent link of each cloned child.
                result.Nodes.Add(child);
            }


            return result;
        }

        /// <summary>
        /// Sorts deeper nodes first. Level is worked out again on every compare.
        /// </summary>
        class LevelComparatorDesc : Comparer<SimpleTreeNode<T>>
        {
            public override int Compare(SimpleTreeNode<T> x, SimpleTreeNode<T> y)
            {
                if (x.Level == y.Level)
                    return 0;
                else if (x.Level > y.Level)
                    return -1;
                else
                    return 1;
            }
        }

        /// <summary>
        /// Created once on first use for each T. The null check has no locking.
        /// </summary>
        static Comparison<SimpleTreeNode<T>> self_levelcomparatordesc;

        public static Comparison<SimpleTreeNode<T>> GetComparisonByLevelDesc()
        {
            if (self_levelcomparatordesc == null)
            {
                self_levelcomparatordesc = (new LevelComparatorDesc()).Compare;
            }
            return self_levelcomparatordesc;
        }
    } //class
}
