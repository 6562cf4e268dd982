using System.Collections.Generic;

namespace PelleRa.GraphicEditor.Classes.Algorithms
{
	using System;

	/// <summary>
	/// A* grid node. Nodes compare by F only, so distinct nodes can compare equal.
	/// </summary>
	public class Node : IComparable<Node>
	{
		public Node(int x, int y, NodeTypeEnum type)
		{
			X = x;
			Y = y;
			Type = type;
			Neighbors = new List<Node>();
		}

		public int X { get; private set; }
		public int Y { get; private set; }
		public int G { get; set; }
		public int H { get; set; }
		/// <summary>
		/// Total estimated cost used to order the open set.
		/// </summary>
		public int F { get { return G + H; } }
		public List<Node> Neighbors { get; private set; }
		public Node CameFrom { get; set; }
		public NodeTypeEnum Type { get; set; }
		public bool IsInOpenSet { get; set; }
		public bool IsInClosedSet { get; set; }

		public virtual void CalculateH(Node end)
		{
			// Manhattan distance fits four-way moves. For example, (1,2) to (4,0) gives 5.
			H = Math.Abs(end.X - X) + Math.Abs(end.Y - Y);
		}

		public int GetCoordinates()
		{
			// save y in lowest 8 bits, save x in bits 8-16
			// this way I can save those two values to one integer
			return (X << 8) | (Y);
		}

		public int CompareTo(Node other)
		{
			if (other == null)
			{
				return 1;
			}

			return this.F.CompareTo(other.F);
		}
	}
}
