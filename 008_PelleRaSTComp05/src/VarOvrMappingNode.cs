/*
 * Builds a tree of variables, each node holding an STVariable, an optional tag of the generic
 * type, its children and a link to its parent. AddChild sets the Parent link that AddSibling
 * relies on. A flagged virtual root without a variable can gather top-level nodes, and AddRoot
 * appends another tree's top level under a node. FindVariable searches depth first, and
 * GetVariablesAtLevel collects the variables found at one depth.
 */
using System;
using System.Collections.Generic;

namespace PelleRa.STComp05
{
	public class VarOvrMappingNode<TagNode>
	{
		/// <summary>
		/// Bit 0 of Flags marks a node made by MakeVirtualRoot; other nodes keep Flags at 0.
		/// </summary>
		const int vomnVirtualRoot = (1 << 0);

		private int Flags;
		public STVariable ReferredVar;
		public TagNode CustomTag;
		public List<VarOvrMappingNode<TagNode>> Children;
		public VarOvrMappingNode<TagNode> Parent;

		/// <summary>
		/// Private, so a node without a variable comes only from MakeVirtualRoot; every constructor
		/// path creates an empty child list.
		/// </summary>
		private VarOvrMappingNode()
		{
			Children = new List<VarOvrMappingNode<TagNode>>();
		}

		public VarOvrMappingNode(STVariable par)
			: this()
		{
			ReferredVar = par;
		}

		public VarOvrMappingNode(STVariable par, TagNode Tag)
			: this(par)
		{
			CustomTag = Tag;
		}

		public VarOvrMappingNode<TagNode> AddChild(STVariable chld)
		{
			VarOvrMappingNode<TagNode> ret = new VarOvrMappingNode<TagNode>(chld);
			Children.Add(ret);
			ret.Parent = this;
			return ret;
		}

		public VarOvrMappingNode<TagNode> AddChild(STVariable chld, TagNode Tag)
		{
			VarOvrMappingNode<TagNode> ret = AddChild(chld);
			ret.CustomTag = Tag;
			return ret;
		}

		/// <summary>
		/// Delegates to the parent's AddChild, so the new node goes to the end of the parent's
		/// children; a parentless node or a virtual root throws instead.
		/// </summary>
		public VarOvrMappingNode<TagNode> AddSibling(STVariable sibl)
		{
			if (null == Parent || IsVirtualRoot())
				throw new Exception("Cannot add sibling node when node have no parent");

			return Parent.AddChild(sibl);
		}

		public VarOvrMappingNode<TagNode> AddSibling(STVariable sibl, TagNode Tag)
		{
			VarOvrMappingNode<TagNode> ret = AddSibling(sibl);
			ret.CustomTag = Tag;
			return ret;
		}

		/// <summary>
		/// The result carries no variable or tag; its flag bit makes AddSibling refuse it.
		/// </summary>
		public static VarOvrMappingNode<TagNode> MakeVirtualRoot()
		{
			VarOvrMappingNode<TagNode> ret = new VarOvrMappingNode<TagNode>();
			ret.Flags = vomnVirtualRoot;
			ret.Parent = null;
			return ret;
		}

		public bool IsVirtualRoot()
		{
			return CPD_Objs.HasBitSet(Flags, vomnVirtualRoot);
		}

		/// <summary>
		/// Appends each child of tRoot here and re-points its Parent, while tRoot keeps its own
		/// list. Returns the first appended node, or null if tRoot had none; with 2 children here
		/// and 3 in tRoot, Children[2] is returned.
		/// </summary>
		public VarOvrMappingNode<TagNode> AddRoot(VarOvrMappingNode<TagNode> tRoot)
		{
			int AddeFrom = Children.Count;
			for (int i = 0; i < tRoot.Children.Count; i++)
			{
				VarOvrMappingNode<TagNode> vomn = tRoot.Children[i];
				Children.Add(vomn);
				vomn.Parent = this;
			}

			if (Children.Count > AddeFrom)
				return Children[AddeFrom];
			return null;
		}

		/// <summary>
		/// Pre-order search: this node first, then each child's subtree in order, so the first
		/// match wins.
		/// </summary>
		public VarOvrMappingNode<TagNode> FindVariable(STVariable stv)
		{
			if (ReferredVar == stv)
				return this;

			foreach (VarOvrMappingNode<TagNode> vomn in Children)
			{
				VarOvrMappingNode<TagNode> found = vomn.FindVariable(stv);
				if (found != null)
					return found;
			}

			return null;
		}

		/// <summary>
		/// RootLevel is this node's depth and grows by one per recursion; from RootLevel 0,
		/// RequestedLevel 2 adds the grandchildren's variables left to right. A RequestedLevel
		/// below RootLevel adds nothing.
		/// </summary>
		public void GetVariablesAtLevel(int RequestedLevel, List<STVariable> Result, int RootLevel)
		{
			if (RequestedLevel == RootLevel)
			{
				Result.Add(ReferredVar);
			}
			else
			{
				foreach (VarOvrMappingNode<TagNode> vomn in Children)
				{
					vomn.GetVariablesAtLevel(RequestedLevel, Result, RootLevel + 1);
				}
			}
		}
	}

	public class VarOvrMappingStub
	{ }
}
