/*
 * Turns a rectangular map into linked nodes for A* searches, and GetNode finds the node at given
 * coordinates by a linear scan.
 */
using System.Collections.Generic;

namespace PelleRa.GraphicEditor.Classes.Algorithms
{
	/// <summary>
	/// Grid graph with four-way adjacency. Block cells get no node.
	/// </summary>
	public class Graph
	{
		public Graph(NodeTypeEnum[][] map)
		{
			Nodes = new List<Node>();
			PrepareNodes(map);
		}

		public List<Node> Nodes { get; set; }

		public Node GetNode(int x, int y)
		{
			return Nodes.Find(n => n.X == x && n.Y == y);
		}

		/// <summary>
		/// Row count comes from map.Length and column count from the first row, so the map must
		/// have at least one row and no row may be shorter than the first. Each node links to its
		/// left and upper neighbours in both directions, which covers every adjacent pair once.
		/// Node X is the row index i and Y the column index j.
		/// </summary>
		private void PrepareNodes(NodeTypeEnum[][] map)
		{
			int columnNumber = map[0].Length;
			Node[][] neighbors = new Node[map.Length][];
			for (int i = 0; i < map.Length; i++)
			{
				neighbors[i] = new Node[columnNumber];
				for (int j = 0; j < columnNumber; j++)
				{
					if (map[i][j] != NodeTypeEnum.Block)
					{
						Node node = new Node(i, j, map[i][j]);
						neighbors[i][j] = node;

						if (j > 0 && neighbors[i][j - 1] != null)
						{
							node.Neighbors.Add(neighbors[i][j - 1]);
							neighbors[i][j - 1].Neighbors.Add(node);
						}

						if (i > 0 && neighbors[i - 1][j] != null)
						{
							node.Neighbors.Add(neighbors[i - 1][j]);
							neighbors[i - 1][j].Neighbors.Add(node);
						}

						Nodes.Add(node);
					}
				}
			}
		}
	}
}
