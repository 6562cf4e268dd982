/*
 * Tree node with child links, plus a parent link that Transplant needs during deletion.
 */
namespace PelleRa.GraphicEditor.Classes.Algorithms
{
	public class BinarySearchTreeNode<T>
	{
		public T Item { get; set; }
		public BinarySearchTreeNode<T> Left { get; set; }
		public BinarySearchTreeNode<T> Right { get; set; }
		public BinarySearchTreeNode<T> Parent { get; set; }
	}
}
