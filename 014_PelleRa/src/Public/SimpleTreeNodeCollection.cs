using System;
using System.Collections.Generic;

namespace PelleRa.Public
{
  /// <summary>
  /// A Collection of SimpleTreeNode
  /// (array-like, can dynamically grow)
  /// 
  /// A SimpleTreeNodeCollection is always associated with a
  /// parent SimpleTreeNode object.
  /// <para>Do not use this class directly; for getting the
  /// child nodes use the Subitems property of SimpleTreeNode class.</para>
  /// </summary>
  public class SimpleTreeNodeCollection<T>
  {
    /// <summary>generic list class that is actually used for implementing
    /// this collection
    /// </summary>
    protected List<SimpleTreeNode<T>> fLst;

    /// <summary>parent of all the SimpleTreeNode objects in this
    /// collection.</summary>
    protected SimpleTreeNode<T> fParent;

    /// <summary>Constructs a SimpleTreeNodeCollection object - normally
    /// this is done by the Subitems property of SimpleTreeNode</summary>
    /// <param name="Parent">The parent node that owns this collection</param>
    public SimpleTreeNodeCollection(SimpleTreeNode<T> Parent)
    {
      // create a new list collection
      fLst = new List<SimpleTreeNode<T>>();
      // set the parent
      fParent = Parent;
    }

    public int Count
    {
      get { return fLst.Count; }
    }

    /// <summary>
    /// The setter stores the node but does not set its Parent, unlike Add and Insert.
    /// </summary>
    public virtual SimpleTreeNode<T> this[int index]
    {
      get
      {
        // return the index-th item of the collection 
        return fLst[index];
      }
      set
      {
        // put a treenode into the index-th item of the collection
        fLst[index] = value;
      }
    }

    /// <summary>
    /// This is the standard method for adding another child node to
    /// the parent of this collection.
    /// </summary>
    /// <param name="tok">the data object of the new child node</param>
    /// <returns>the new node object</returns>
    public virtual SimpleTreeNode<T> Add(T tok)
    {
      // create a new node
      SimpleTreeNode<T> nd = new SimpleTreeNode<T>(tok);
      // add it to the collection
      fLst.Add(nd);
      // register the parent in the node
      nd.Parent = fParent;
      return nd;
    }

    /// <summary>
    /// Add another node object as a child node to the parent
    /// </summary>
    /// <param name="node">the node object to be added</param>
    /// <returns>index of the newly added node in the collection</returns>
    public virtual int Add(SimpleTreeNode<T> node)
    {
      // object implements SimpleTreeNode, add it to our list
      fLst.Add(node);
      // register the parent
      node.Parent = fParent;
      return fLst.Count - 1;
    }

    /// <summary>
    /// The whole array is appended first and every node is then given this collection's parent; a
    /// null element adds fine but throws while the parents are set, which leaves the list already
    /// changed.
    /// </summary>
    public virtual void AddRange(SimpleTreeNode<T>[] nodes)
    {
        fLst.AddRange(nodes);
        foreach (SimpleTreeNode<T> node in nodes) {
            node.Parent = fParent;
        }
    }

    /// <summary>
    /// Remove all subnodes
    /// </summary>
    public virtual void Clear()
    {
      // removes all items of the current (sub) collection without
      // affecting lower levels
      fLst.Clear();
    }

    /// <summary>
    /// Tells if a specific node is a direct child node
    /// </summary>
    /// <param name="node">the node in question</param>
    /// <returns>true if the specified SimpleTreeNode object is already
    /// in the collection</returns>
    public bool Contains(SimpleTreeNode<T> node)
    {
      return fLst.Contains(node);
    }

    /// <summary>
    /// Tells if a direct child node holds the specified key
    /// </summary>
    public virtual bool ContainsKey(T key)
    {
        foreach (SimpleTreeNode<T> item in fLst) {
            // Data.Equals is called on each stored item, so a node with null Data throws
            // NullReferenceException; a null key just fails to match.
            if (item.Data.Equals(key)) return true;
        }
        return false;
    }

    /// <summary>
    /// Non-generic enumerator, so foreach over the collection yields object and needs a cast; it is
    /// enough for foreach because the method is public.
    /// </summary>
    public System.Collections.IEnumerator GetEnumerator()
    {
      return fLst.GetEnumerator();
    }

    /// <summary>
    /// Tells the index of a specific node object
    /// </summary>
    public int IndexOf(SimpleTreeNode<T> node)
    {
      return fLst.IndexOf(node);
    }

    /// <summary>
    /// Gets the index of the first subnode in the collection whose Key
    /// matches the SearchItem
    /// </summary>
    /// <param name="key">the Key to search for</param>
    /// <returns>index of the first subnode whose Key matches, -1 if
    /// no match is found</returns>
    public virtual int IndexOfKey(T key)
    {
        // Linear scan that returns the first match only; duplicate keys later in the list are not
        // reported.
        for (int idx = 0; idx < fLst.Count; ++idx) {
            SimpleTreeNode<T> node = fLst[idx];
            // NOTE: uses the Equals() method to compare the underlying objects.
            if (node.Data.Equals(key)) return idx;
        }
        return -1;
    }

    /// <summary>
    /// Insert another child node at the positon specified by index
    /// </summary>
    /// <param name="index">the position where the specified node should be put</param>
    /// <returns>the newly created node object</returns>
    public virtual SimpleTreeNode<T> Insert(int index, T tok)
    {
      // create a new node element
      SimpleTreeNode<T> nd = new SimpleTreeNode<T>(tok);
      // add it to the collection
      fLst.Insert(index, nd);
      // register the parent
      nd.Parent = fParent;
      return nd;
    }

    /// <summary>
    /// Valid indexes run from 0 to Count; inserting at Count appends.
    /// </summary>
    public virtual void Insert(int index, SimpleTreeNode<T> node)
    {
      // item implements SimpleTreeNode, insert it to our list
      fLst.Insert(index, node);
      node.Parent = fParent;
    }

    /// <summary>
    /// The removed node keeps its Parent reference; Remove, RemoveAt and Clear never reset it.
    /// </summary>
    public void Remove(SimpleTreeNode<T> node)
    {
      // remove a specific node - note: no check for dependencies of
      // children is performed
      fLst.Remove(node);
    }

    public virtual void RemoveAt(int index)
    {
      // remove the index-th element without affecting lower levels
      fLst.RemoveAt(index);
    }

    /// <summary>
    /// Removes the node whose key is Key and all of its children.
    /// 
    /// COMPLEXITY Key in 0(n) - the entire collection must be searched.
    /// </summary>
    public virtual void RemoveByKey(T key)
    {
        // remove the node whose object is key without affecting lower levels.
        for (int idx = 0; idx < fLst.Count; ++idx) {
            SimpleTreeNode<T> item = fLst[idx];
            // Removes only the first matching node and stops; use RemoveAllByKey for duplicates.
            if (item.Data.Equals(key)) {
                // remove the node from the table.
                fLst.RemoveAt(idx);
                return;
            }
        }
    }

    /// <summary>
    /// Removes all nodes whose key is Key and all of their children.
    /// 
    /// COMPLEXITY 0(n) - the entire collection must be searched.
    /// </summary>
    /// <param name="key"></param>
    public virtual void RemoveAllByKey(T key)
    {
        // remove all nodes whose object is key without affecting lower levels.
        for (int idx = 0; idx < fLst.Count; ) {
            // The index is advanced only when nothing is removed, because RemoveAt shifts the next
            // item into the current slot.
            SimpleTreeNode<T> item = fLst[idx];
            if (item.Data.Equals(key)) {
                // remove the node from the table.
                fLst.RemoveAt(idx);
            } else {
                ++idx;
            }
        }
    }
  }
}
