using System;
using System.Collections.Generic;
using System.Text;
//using PelleRa.LangUtils;
//using PelleRa.LangUtils.ST;

namespace PelleRa.STComp05
{
    /// <summary>
    /// Delivers the functionality of an expression node. Stores expressions in a tree structure.
    /// </summary>
    public class ExpressionNode
    {
        /// <summary>
        /// Ptr to its own token in the expression
        /// </summary>
        private BasicToken ItemPtr;

        /// <summary>
        /// An optional ptr to the second token associated with this node
        /// </summary>
        public BasicToken SecondItemPtr;

        /// <summary>
        /// Pointer to an associated node collection class
        /// </summary>
        protected ExpressionNodeCollection Children;
        
        /// <summary>
        /// Pointer for parent in parent-child relationship 
        /// </summary>
        protected ExpressionNode ParentNode;

        /// <summary>
        /// Shared comparison delegate for sorting nodes by descending level
        /// </summary>
        private static Comparison<ExpressionNode> self_levelcomparatordesc;

        /// <summary>
        /// Constructor without arguments, preparing the NodeCollection class
        /// </summary>
        public ExpressionNode()
        {
            // Each node owns its child collection from construction, and nodes added to it get
            // this node as their parent.
            Children = new ExpressionNodeCollection(this);
        }
        /// <summary>
        /// Constructor with argument
        /// </summary>
        /// <param name="Item"></param>
        public ExpressionNode(BasicToken Item)
            : this()
        {
            ItemPtr = Item;
        }

        /// <summary>
        /// Returns the first child node, or null if no child nodes are present
        /// </summary>
        public ExpressionNode FirstChildNode
        {
            get {
                if (Children.Count != 0)
                {
                    return Children[0];
                }
                return null;
            }
        } 
        

        /// <summary>
        /// Returns the index at its parent child-nodelist
        /// </summary>
        public int Index
        {
            get
            {
                if (ParentNode != null)
                {
                    // This is a linear search of the siblings, so Index, NextSiblingNode and
                    // PrevSiblingNode cost O(n) per call.
                    return ParentNode.Children.IndexOf(this);
                }
                return -1;
            }
        }

        /// <summary>
        /// Gets the parent node of the current TreeNode.
        /// </summary>
        /// <returns></returns>
        public ExpressionNode Parent
        {
            get { return ParentNode; }
            // The setter only updates the link. It does not add the node to, or remove it from,
            // any collection; the collection's Add and Insert call this setter.
            set { ParentNode = value; }
        }

        /// <summary>
        /// Returns the last child node, or null if no child nodes are present
        /// </summary>
        public ExpressionNode LastChildNode
        {
            get
            {
                if (Children.Count != 0)
                {
                    return Children[Children.Count - 1];
                }
                return null;
            }
        } 
        
        /// <summary>
        /// Returns the level of the node. A root node is level 0!
        /// </summary>
        public int Level
        {
            // Walks the parent chain, so the cost grows with depth; a root, or a node whose parent
            // was never set, is level 0.
            get {
                if (ParentNode == null)
                {
                    return 0;
                }
                return ParentNode.Level + 1;
            }
        }

        /// <summary>
        /// Returns the next node, located at the same level as its own, or null if not available.
        /// </summary>
        public ExpressionNode NextSiblingNode
        {
            get
            {
                if (ParentNode != null)
                {
                    int Idx = ParentNode.Children.IndexOf(this);
                    ++Idx;
                    if (Idx < ParentNode.Children.Count)
                    {
                        return ParentNode.Children[Idx];
                    }
                    return null;
                }
                return null;
            }
        } 
        

        /// <summary>
        /// Returns the subnode collection.
        /// </summary>
        public ExpressionNodeCollection Nodes
        {
            get { return Children; }
        } 
        

        /// <summary>
        /// Returns the previous node, located at the same level as its own, or null if not available.
        /// </summary>
        public ExpressionNode PrevSiblingNode
        {
            get
            {
                if (ParentNode != null)
                {
                    int Idx = ParentNode.Children.IndexOf(this);
                    --Idx;
                    if ((Idx >= 0) && (Idx < ParentNode.Children.Count))
                    {
                        return ParentNode.Children[Idx];
                    }
                    return null;
                }
                return null;
            }
        } 
        

        /// <summary>
        /// Counts all child-nodes (level-0 = 1) and optional additional if subtree is set.
        /// </summary>
        public int GetNodeCount(bool includeSubTrees)
        {
            // Each child counts 1 plus its own descendants, and the node itself is never counted.
            // For a node with two leaf children and one grandchild the result is 3.
            if (includeSubTrees)
            {
                int count = 0;
                foreach (ExpressionNode N in Children)
                {
                   count += 1 + N.GetNodeCount(true);
                }
                return count;
            }
            return Children.Count;
        } 
        
        /// <summary>
        /// Get/set the pointer for the node data
        /// </summary>
        public BasicToken Data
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
        /// Returns the text equivalent of a node
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (ItemPtr == null)
            {
                return base.ToString();
            }
            return string.Format("{0} : {1}", ItemPtr.Tekst, STUtils.STTokenTypeToString(ItemPtr.Typ));
        }

        /// <summary>
        /// Recursive function that executes a check of treedepth (depth).
        /// </summary>
        /// <param name="Startlevel">Start treelevel for node</param>
        /// <returns>Highest (deepest) Level in tree found</returns>
        public int GetTreeDepth(int Startlevel = 0)
        {
            
            // A leaf returns Startlevel unchanged; each child level adds one, so a root called
            // with 0 on a three-level tree returns 2.
            int Lvl = Startlevel;

            if (this.FirstChildNode != null)
            {
                int tempLvl;
                foreach (ExpressionNode N in this.Children)
                {
                    tempLvl = N.GetTreeDepth(Startlevel + 1);
                    if (tempLvl > Lvl)
                    {
                        Lvl = tempLvl;
                    }
                }
            }
            return Lvl;
        }

        /// <summary>
        /// Recursive method for getting all nodes at a certain level in a tree, which are then stored in
        /// a nodecollection (ExpressionNodeCollection).
        /// </summary>
        /// <param name="ReqLevel">Level from wich the nodes must be collected</param>
        /// <param name="result">Result collection, containing the collected nodes</param>
        /// <param name="StartLevel">Actual level regarding to the current base node (not top root)</param>
        public void GetNodesAtLevel(int ReqLevel, List<ExpressionNode> result, int StartLevel = 0)
        {
            // Recursion stops at the requested level, so nodes deeper than that are never visited.
            // A ReqLevel below StartLevel matches nothing and the result stays empty.
            if (ReqLevel == StartLevel)
            {
                result.Add(this);
                return;
            }
            foreach (ExpressionNode C in this.Children)
            {
                C.GetNodesAtLevel(ReqLevel, result, StartLevel + 1);
            }
        }

        /// <summary>
        /// Pre-order flattening: each node is appended before its children, left to right.
        /// </summary>
        public void TreeNodesToLinear(List<ExpressionNode> result)
        {
            result.Add(this);
            foreach (ExpressionNode C in this.Children)
            {
                C.TreeNodesToLinear(result);
            }
        }

        /// <summary>
        /// Deep copy: the tokens are copied through the BasicToken constructor, the children are
        /// cloned recursively, and the clone's Parent stays null. Callers that attach the clone
        /// must set its parent.
        /// </summary>
        public ExpressionNode CloneTreeFromSelf()
        {
            ExpressionNode result = new ExpressionNode();
            if (this.ItemPtr != null)
            {
                result.ItemPtr = new BasicToken(ItemPtr);
            }
            if (this.SecondItemPtr != null)
            {
                result.SecondItemPtr = new BasicToken(SecondItemPtr);
            }
            for (int X = 0; X < this.Nodes.Count; X++)
            {
                ExpressionNode ChildNode = this.Nodes[X].CloneTreeFromSelf();
                result.Nodes.Add(ChildNode);
            }
            return result;
        }
        /// <summary>
        /// Converts the expression to a string. Abstract version has only limited functionality.
        /// </summary>
        /// <returns></returns>
        public string ToStringExpr()
        {
            if (this.Data != null)
            {
                if (this.Data.Typ == STTokenType.ttOperator)
                {
                    switch (this.Data.Tekst)
                    {
                        // For the index operator, child 0 is the indexed operand and the remaining
                        // children are the subscripts; with fewer than two children only a
                        // placeholder is printed.
                        case "[]":
                            {
                                switch (this.Children.Count)
                                {
                                    case 0:
                                    case 1:
                                        {
                                            // Prints the operator text itself followed by "[?]",
                                            // giving "[][?]".
                                            return string.Format("{0}[?]", this.Data.Tekst);
                                            
                                        }
                                    default:
                                        {
                                            StringBuilder Index = new StringBuilder(this.FirstChildNode.ToStringExpr());
                                            Index.Append("[");
                                            for (int i = 1; i < this.Children.Count; i++)
                                            {
                                                Index.Append(this.Children[i].ToStringExpr());
                                                if (i + 1 != this.Children.Count)
                                                {
                                                    Index.Append(", ");
                                                }
                                            }
                                            Index.Append("]");
                                            return Index.ToString();
                                        }
                                }
                            }
                        case ".":
                            {
                                // Uses only the first and last children, so any middle children of
                                // a member-access node are not printed.
                                return string.Format("{0}.{1}", this.FirstChildNode.ToStringExpr(), this.LastChildNode.ToStringExpr());
                                
                            }
                        default:
                            {
                                switch (this.Children.Count)
                                {
                                    case 0:
                                        {
                                            return this.Data.Tekst;
                                        }
                                    case 1:
                                        {
                                            // A single child is rendered as a prefix operator with
                                            // no space, for example "-" over x gives "-x".
                                            return string.Format("{0}{1}", this.Data.Tekst,FirstChildNode.ToStringExpr());

                                        }
                                    case 2:
                                        {
                                            // Binary operators print as infix with no parentheses,
                                            // so precedence from the tree is not visible in the
                                            // text: a*(b+c) renders as "a * b + c".
                                            return string.Format("{0} {1} {2}", this.FirstChildNode.ToStringExpr(), this.Data.Tekst, this.LastChildNode.ToStringExpr());
                                        }
                                    default:
                                        {
                                            // Three or more operands print in call form, for
                                            // example "op(a, b, c)".
                                            StringBuilder Index = new StringBuilder(this.Data.Tekst);
                                            Index.Append("(");
                                            for (int i = 0; i < this.Children.Count; i++)
                                            {
                                                Index.Append(this.Children[i].ToStringExpr());
                                                if (i + 1 != this.Children.Count)
                                                {
                                                    Index.Append(", ");
                                                }
                                            }
                                            Index.Append(")");
                                            return Index.ToString();
                                        }
                                }
                            }
                    }
                }
                else
                {
                    return this.Data.Tekst;
                }
            }
            // A node without data renders as an empty string, even if it has children.
            return string.Empty;
        }




        /// <summary>
        /// Returns a structure that is used to sort a nodesequence or a nodecollection (child)
        /// </summary>
        /// <returns></returns>
        public static Comparison<ExpressionNode> GetComparisonByLevelDesc()
        {
            // The delegate is created once and cached. The check is not synchronized, so two
            // threads may each create one; both behave the same.
            if (self_levelcomparatordesc == null)
            {
                LevelComparatorDesc LevelSorter = new LevelComparatorDesc();
                self_levelcomparatordesc = LevelSorter.Compare;
            }
            return self_levelcomparatordesc;
        }



        /// <summary>
        /// Compare algorithm, to sort a list of expressionnodes based on their level. The sequence type is descending.
        /// </summary>
        private class LevelComparatorDesc : System.Collections.Generic.Comparer<ExpressionNode>
        {

            #region IComparer<ExpressionNode> Members

            /// <summary>
            /// A deeper level sorts first; ties return 0. Level walks the parent chain for each
            /// call, so sorting long lists of deep nodes costs extra.
            /// </summary>
            public override int Compare(ExpressionNode x, ExpressionNode y)
            {
                if (x.Level == y.Level)
                {
                    return 0;
                }
                if (x.Level > y.Level)
                {
                    return -1;
                }
                return 1;
            }
            #endregion
        }
       

       
    }



    public class ExpressionNodeCollection
    {
        /// <summary>
        /// Local collection of nodes
        /// </summary>
        protected List<ExpressionNode> fLst;
        /// <summary>
        /// Local parent
        /// </summary>
        protected ExpressionNode fParent;

        /// <summary>
        /// Constructor, storing a parent node to the collection
        /// </summary>
        /// <param name="Parent"></param>
        public ExpressionNodeCollection(ExpressionNode Parent)
        {
            fLst = new List<ExpressionNode>();
            fParent = Parent;
        }

        /// <summary>
        /// Get the amount of subnodes for co the parent node
        /// </summary>
        public int Count
        {
            get
            {
                return fLst.Count;
            }
        } 
        
        /// <summary>
        /// Get a specific node from the collection, based on its index value
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual ExpressionNode this[int index]
        {
            get
            {
                return fLst[index];
            }
            set
            {
                fLst[index] = value;
                if (value != null)
                {
                    value.Parent = this.fParent;
                }
            }
        } 
        

        /// <summary>
        /// Adds a new expression node wrapping a token
        /// </summary>
        /// <param name="tok">STtoken containing a parsed expression token</param>
        /// <returns>New node containing the token</returns>
        public virtual ExpressionNode Add(BasicToken tok)
        {
            ExpressionNode result = new ExpressionNode(tok);
            fLst.Add(result);
            // The parent link is set from the collection's owner, so every child added through the
            // collection points back to that node.
            result.Parent = this.fParent;
            return result;
        }

        /// <summary>
        /// Add an ExpressionNode to the collection
        /// </summary>
        /// <param name="node">New expressionnode</param>
        /// <returns>Index of the added node</returns>
        public virtual int Add(ExpressionNode node)
        {
            fLst.Add(node);
            node.Parent = this.fParent;
            return (fLst.Count-1);
        }

        /// <summary>
        /// Stores a set of Expressionnodes  in the collection
        /// </summary>
        /// <param name="nodes"></param>
        public virtual void AddRange(ExpressionNode[] nodes)
        {
            // Nodes that are already in another collection are not removed from it; they end up
            // with this owner as parent but still listed in both collections.
            fLst.AddRange(nodes);
            foreach (ExpressionNode E in nodes)
            {
                E.Parent = this.fParent;
            }
        }

        /// <summary>
        /// Clear the collection
        /// </summary>
        public virtual void Clear()
        {
            // Removed nodes keep their Parent reference; this also applies to Remove, RemoveAt and
            // the key-based removals.
            fLst.Clear();
        }

        /// <summary>
        /// Check if the collection contains a certain expressionnode, true on success, else false
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool Contains(ExpressionNode node)
        {
            return fLst.Contains(node);
        }


        /// <summary>
        /// Checks if a node with a certain STToken is add to the collection
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual bool ContainsToken(BasicToken key)
        {
            foreach (ExpressionNode N in fLst)
            {
                // Compares token references, not text, so a copied token with the same text does
                // not match.
                if (N.Data == key)
                {
                    return true;
                }
            }
            return false;
        }

        

        /// <summary>
        /// Get a pointer to the collection enumerator
        /// </summary>
        /// <returns>List enumerator object</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return fLst.GetEnumerator();
        }

        /// <summary>
        /// Get the index for a certain expressionnode, -1 in case of failure.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public int IndexOf(ExpressionNode node)
        {
            return fLst.IndexOf(node);
        }

        /// <summary>
        /// Get the index for an expressionnode, based on the supplied STToken, -1 in case of failure.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual int IndexOfKey(BasicToken key)
        {
            for (int idx = 0; idx < fLst.Count; idx++)
            {
                ExpressionNode N = fLst[idx];
                if (N.Data == key)
                {
                    return idx;
                }
            }
            return -1;
        }

        /// <summary>
        /// Insert a new token, wrapped in an Expressionnode in the collection.
        /// </summary>
        /// <param name="index">Integer where te collection must be inserted (current will be moved)</param>
        /// <param name="tok">Token that must be stored</param>
        /// <returns>Expressionnode that contains the token</returns>
        public virtual ExpressionNode Insert(int index, BasicToken tok)
        {
            ExpressionNode result = new ExpressionNode(tok);
            fLst.Insert(index, result);
            result.Parent = this.fParent;
            return result;
        }

        /// <summary>
        /// Insert a whole expressionnode in the collection
        /// </summary>
        /// <param name="index">Index where the node must be stored</param>
        /// <param name="node">Expressionnode that must be stored</param>
        public virtual void Insert(int index, ExpressionNode node)
        {
            fLst.Insert(index, node);
            node.Parent = this.fParent;
        }

        /// <summary>
        /// Removes a specific node from the collection
        /// </summary>
        /// <param name="node">Expressionnode to be removed</param>
        public void Remove(ExpressionNode node)
        {
            fLst.Remove(node);
        }

        /// <summary>
        /// Removes a node from the collection, based on location
        /// </summary>
        /// <param name="index">Location where the node must be removed</param>
        public virtual void RemoveAt(int index)
        {
            fLst.RemoveAt(index);
        }

        /// <summary>
        /// Remove the first sucurrence of an Expressionnode, filled with a certain token. After removal, the loop stops.
        /// </summary>
        /// <param name="key">Token to search</param>
        public virtual void RemoveByKey(BasicToken key)
        {
            for (int idx = 0; idx < fLst.Count; idx++)
            {
                ExpressionNode N = fLst[idx];
                if (N.Data == key)
                {
                    // Only the first matching node is removed.
                    this.fLst.RemoveAt(idx); //rearranges internal space 
					break;
                }
            }
        }

        /// <summary>
        /// Removes all Expressionnodes (with their entry in the tree), filled with a certain token.
        /// </summary>
        /// <param name="key"></param>
        public virtual void RemoveAllByKey(BasicToken key)
        {
            int idx = 0;
            while (idx < fLst.Count)
            {
                ExpressionNode N = fLst[idx];
				if (N.Data == key)
				{
					// The index is not advanced after a removal, because the next element has
					// moved into this slot.
					this.fLst.RemoveAt(idx); //rearranges internal space from here
				}
				else 
				{
					idx++;
				}
            }
        }


    }

    /// <summary>
    /// Class which delivers a pair of value and type. Must be used when you need these two.
    /// </summary>
    public class KeyValPair
    {
        /// <summary>
        /// Generic value 
        /// </summary>
        public string Value;
        /// <summary>
        /// Generic type
        /// </summary>
        public STAbstractType TypeVal;

        /// <summary>
        /// Constructor without arguments
        /// </summary>
        public KeyValPair()
        { 
        }

        /// <summary>
        /// CTOR with args
        /// </summary>
        /// <param name="v"></param>
        /// <param name="a"></param>
        public KeyValPair(string v, STAbstractType a)
        {
            this.Value = v; this.TypeVal = a;
        }
    }

}
