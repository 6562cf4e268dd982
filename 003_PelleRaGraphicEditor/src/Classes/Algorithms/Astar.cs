/*
 * Finds a route between two grid nodes with A*, where straight steps cost little and turns and
 * line crossings cost more, and returns it as straight segments. The open set is a binary search
 * tree ordered by F. G, CameFrom and the open and closed marks live on the nodes and are not reset
 * here, so each search expects nodes from a freshly built Graph. GetPath rebuilds the route from
 * the CameFrom links once the goal is the lowest-F node.
 */
using System.Collections.Generic;

namespace PelleRa.GraphicEditor.Classes.Algorithms
{
	using System;

	public class Astar
	{
		/// <summary>
		/// Entering a Line-type node adds its cost on top of the step cost, so routes prefer long
		/// straight runs and avoid crossing existing lines.
		/// </summary>
		private const int COST_SAME_DIRECTION = 1;
		private const int COST_DIRECTION_CHANGE = 10;
		private const int COST_LINE_INTERSECTION = 10;

		public Path SearchPath(Graph graph, Node start, Node end)
		{
			foreach (Node node in graph.Nodes)
			{
				node.CalculateH(end);
			}

			BinarySearchTreeOpenSetWrapper openSet = new BinarySearchTreeOpenSetWrapper();
			openSet.AddNode(start);
			start.IsInOpenSet = true;

			while (openSet.GetCount() > 0)
			{
				Predicate<Node> findVerticalPredicate = null;
				Predicate<Node> findHorizontalPredicate = null;

				Node x = openSet.GetNodeMinimumF();
				DirectionEnum direction = DirectionEnum.Empty;
				if (x.CameFrom != null)
				{
					direction = GetDirection(x.CameFrom, x);
				}

				if (x == end)
				{
					Path path = GetPath(start, end);
					return path;
				}

				openSet.DeleteNodeMinimumF();
				x.IsInOpenSet = false;
				x.IsInClosedSet = true;

				List<Node> added = new List<Node>();
				foreach (Node y in x.Neighbors)
				{
					if (!y.IsInClosedSet)
					{
						int gScore = x.G;
						// The first step from start costs 0. After that, with x.G = 5 and x
						// reached heading Right, a neighbour further right gets 6 and one above or
						// below gets 15.
						gScore += direction != DirectionEnum.Empty ? GetDirection(x, y) == direction ? COST_SAME_DIRECTION : COST_DIRECTION_CHANGE : 0;
						gScore += y.Type == NodeTypeEnum.Line ? COST_LINE_INTERSECTION : 0;

						bool isInOpenSet = false;
						isInOpenSet = y.IsInOpenSet;
						if (!isInOpenSet)
						{
							y.IsInOpenSet = true;
							y.G = gScore;
							added.Add(y);
						}
						else
						{
							// A node already in the open set is relinked only when the new cost is
							// strictly lower, so on a tie it keeps its first parent.
							if (gScore >= y.G)
							{
								continue;
							}
						}

						y.CameFrom = x;

						// A new node already has its G set, so only an improved open node reaches
						// UpdateNode. UpdateNode removes the node, changes G and reinserts it,
						// because the tree locates nodes by F and an in-place change would leave
						// the node under its old F.
						if (y.G != gScore)
						{
							openSet.UpdateNode(y, delegate(Node n) { n.G = gScore; });
						}
					}
				}

				// For equal F the tree hands out earlier inserts first, so new neighbours on the
				// current axis of travel are inserted first. Here aligned holds the Left or Right
				// steps and unaligned the Up or Down steps.
				if (direction != DirectionEnum.Empty)
				{
					List<Node> aligned = added.FindAll(findVerticalPredicate = delegate(Node n) { return GetDirection(x, n) == DirectionEnum.Left || GetDirection(x, n) == DirectionEnum.Right; });
					List<Node> unaligned = added.FindAll(findHorizontalPredicate = delegate(Node n) { return GetDirection(x, n) == DirectionEnum.Up || GetDirection(x, n) == DirectionEnum.Down; });

					if (direction == DirectionEnum.Left || direction == DirectionEnum.Right)
					{
						added.Clear();
						added.AddRange(aligned);
						added.AddRange(unaligned);
					}
					else
					{
						added.Clear();
						added.AddRange(unaligned);
						added.AddRange(aligned);
					}
				}

				added.ForEach(delegate(Node n) { openSet.AddNode(n); });
				added.Clear();
			}

			return null;
		}

		/// <summary>
		/// Reverses the CameFrom chain and cuts it at each turn. For example, nodes
		/// (0,0),(0,1),(0,2),(1,2) step Down, Down, Right, giving the segments (0,0)-(0,2) and
		/// (0,2)-(1,2).
		/// </summary>
		protected virtual Path GetPath(Node start, Node end)
		{
			Node x = end;
			List<Node> nodes = new List<Node>() { end };
			while (x != start)
			{
				x = x.CameFrom;
				nodes.Add(x);
			}

			nodes.Reverse();

			Path path = new Path();
			DirectionEnum direction = DirectionEnum.Empty;

			PathElement pathElement = new PathElement(nodes[0], null);
			foreach (Node node in nodes)
			{
				if (node.CameFrom != null)
				{
					DirectionEnum tempDir = GetDirection(node.CameFrom, node);
					if (tempDir != direction)
					{
						if (direction != DirectionEnum.Empty)
						{
							pathElement.End = node.CameFrom;
							path.Add(pathElement);
							pathElement = new PathElement(node.CameFrom, null);
						}

						direction = tempDir;
					}
				}
			}

			pathElement.End = nodes[nodes.Count - 1];
			path.Add(pathElement);

			return path;
		}

		/// <summary>
		/// Equal X gives Down for a larger Y and Up otherwise, and any X difference gives Right or
		/// Left; this is enough because graph neighbours differ in one coordinate only.
		/// </summary>
		protected virtual DirectionEnum GetDirection(Node first, Node second)
		{
			if (first.X == second.X)
			{
				if (first.Y < second.Y)
				{
					return DirectionEnum.Down;
				}
				else
				{
					return DirectionEnum.Up;
				}
			}
			else
			{
				if (first.X < second.X)
				{
					return DirectionEnum.Right;
				}
				else
				{
					return DirectionEnum.Left;
				}
			}
		}
	}
}
