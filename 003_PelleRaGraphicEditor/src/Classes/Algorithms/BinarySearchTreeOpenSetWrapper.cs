/*
 * Adapts a BinarySearchTree of Node into the A* open set. Node compares by F, so the tree minimum
 * is the lowest-F node, and reading or removing it is a walk to the leftmost node. UpdateNode is
 * the only way to change a stored node's key: it removes the node, runs the action and adds the
 * node back.
 */
using System.Collections.Generic;

namespace PelleRa.GraphicEditor.Classes.Algorithms
{
	using System;

	public class BinarySearchTreeOpenSetWrapper : BinarySearchTree<Node>
	{
		public int GetCount()
		{
			return Count;
		}

		public void AddNode(Node item)
		{
			Add(item);
		}

		/// <summary>
		/// Adds the items one by one, just like AddNode; each item's position comes from its F, not
		/// from this call.
		/// </summary>
		public void AddNodesAtBeginning(IEnumerable<Node> items)
		{
			foreach (Node item in items)
			{
				AddNode(item);
			}
		}

		public Node DeleteNodeMinimumF()
		{
			return DeleteMinimum();
		}

		public bool ContainsNode(Node item)
		{
			return Contains(item);
		}

		public Node GetNodeMinimumF()
		{
			return Minimum();
		}

		public void UpdateNode(Node item, Action<Node> action)
		{
			Delete(item);
			action(item);
			Add(item);
		}

		private BinarySearchTreeNode<Node> FindNodeMinimumF(BinarySearchTreeNode<Node> node, BinarySearchTreeNode<Node> minNode)
		{
			if (node.Left != null)
			{
				minNode = FindNodeMinimumF(node.Left, minNode);
			}

			if (node.Item.F < minNode.Item.F)
			{
				minNode = node;
			}

			if (node.Right != null)
			{
				minNode = FindNodeMinimumF(node.Right, minNode);
			}

			return minNode;
		}

		private bool ContainsNodeCheckAll(BinarySearchTreeNode<Node> node, int searchedItemCoordinates)
		{
			while (node != null && node.Item.GetCoordinates() != searchedItemCoordinates)
			{
				node = searchedItemCoordinates < node.Item.GetCoordinates() ? node.Left : node.Right;
			}

			return node != null;
		}
	}
}
