/*
 * Keeps items in an unbalanced binary search tree ordered by CompareTo, with equal items sent
 * right, so left subtrees are smaller and right subtrees greater or equal. Add and node removal
 * keep Parent links and Count in step. Minimum and DeleteMinimum take the leftmost node, which the
 * A* open set uses as its lowest-F node. Removal by item navigates by CompareTo but matches by
 * Equals.
 */
using System;

namespace PelleRa.GraphicEditor.Classes.Algorithms
{
	public class BinarySearchTree<T> where T : IComparable<T>
	{
		public BinarySearchTreeNode<T> Root { get; set; }
		public int Count { get; private set; }

		public T Minimum()
		{
			BinarySearchTreeNode<T> x = Root;
			while (x.Left != null)
			{
				x = x.Left;
			}

			return x == null ? default(T) : x.Item;
		}

		public T Maximum()
		{
			BinarySearchTreeNode<T> x = Root;
			while (x.Right != null)
			{
				x = x.Right;
			}

			return x == null ? default(T) : x.Item;
		}

		/// <summary>
		/// Equal items descend right. For example, adding F values 5, 3 and 5 gives a root of 5,
		/// with 3 on its left and the second 5 on its right.
		/// </summary>
		public void Add(T item)
		{
			BinarySearchTreeNode<T> z = new BinarySearchTreeNode<T> { Item = item };
			BinarySearchTreeNode<T> y = null;
			BinarySearchTreeNode<T> x = Root;

			while (x != null)
			{
				y = x;
				if (z.Item.CompareTo(x.Item) < 0)
				{
					x = x.Left;
				}
				else
				{
					x = x.Right;
				}
			}

			z.Parent = y;

			if (y == null)
			{
				Root = z;
			}
			else if (z.Item.CompareTo(y.Item) < 0)
			{
				y.Left = z;
			}
			else
			{
				y.Right = z;
			}

			Count++;
		}

		/// <summary>
		/// Items that compare equal but are not Equals are passed on to the right, which matches
		/// where Add puts ties. The item must be present, because the search result goes straight
		/// to node removal.
		/// </summary>
		public void Delete(T item)
		{
			BinarySearchTreeNode<T> nodeToDelete = Root;
			while (nodeToDelete != null && !nodeToDelete.Item.Equals(item))
			{
				if (item.CompareTo(nodeToDelete.Item) < 0)
				{
					nodeToDelete = nodeToDelete.Left;
				}
				else
				{
					nodeToDelete = nodeToDelete.Right;
				}
			}

			Delete(nodeToDelete);
		}

		public T DeleteMinimum()
		{
			BinarySearchTreeNode<T> x = Root;
			while (x.Left != null)
			{
				x = x.Left;
			}

			Delete(x);
			return x.Item;
		}

		/// <summary>
		/// Among items that compare equal it matches by reference, searching both subtrees for that
		/// exact instance, and returns default when the instance is not found.
		/// </summary>
		public T Find(BinarySearchTreeNode<T> node, T item)
		{
			if (node == null)
			{
				return default(T);
			}

			if (item.CompareTo(node.Item) == 0)
			{
				if (ReferenceEquals(item, node.Item))
				{
					return node.Item;
				}

				T left = Find(node.Left, item);
				if (left != null)
				{
					return left;
				}

				T right = Find(node.Right, item);
				return right;
			}
			else if (item.CompareTo(node.Item) < 0)
			{
				return Find(node.Left, item);
			}

			return Find(node.Right, item);
		}

		public bool Contains(T item)
		{
			return Find(Root, item) != null;
		}

		/// <summary>
		/// With two children, the in-order successor y (the leftmost node of the right subtree)
		/// takes the deleted node's place. If y sits deeper, its right child first takes y's place;
		/// y then adopts both subtrees, and the in-order sequence of the remaining items is
		/// unchanged.
		/// </summary>
		protected void Delete(BinarySearchTreeNode<T> toDelete)
		{
			if (toDelete.Left == null)
			{
				Transplant(toDelete, toDelete.Right);
			}
			else if (toDelete.Right == null)
			{
				Transplant(toDelete, toDelete.Left);
			}
			else
			{
				BinarySearchTreeNode<T> y = toDelete.Right;
				while (y.Left != null)
				{
					y = y.Left;
				}

				if (y.Parent != toDelete)
				{
					Transplant(y, y.Right);
					y.Right = toDelete.Right;
					y.Right.Parent = y;
				}

				Transplant(toDelete, y);
				y.Left = toDelete.Left;
				y.Left.Parent = y;
			}

			Count--;
		}

		protected void Transplant(BinarySearchTreeNode<T> u, BinarySearchTreeNode<T> v)
		{
			if (u.Parent == null)
			{
				Root = v;
			}
			else if (u == u.Parent.Left)
			{
				u.Parent.Left = v;
			}
			else
			{
				u.Parent.Right = v;
			}

			if (v != null)
			{
				v.Parent = u.Parent;
			}
		}
	}
}
