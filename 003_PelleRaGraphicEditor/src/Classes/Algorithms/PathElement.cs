/*
 * One straight segment of a route, from its Start node to its End node.
 */
namespace PelleRa.GraphicEditor.Classes.Algorithms
{
	public class PathElement
	{
		public PathElement(Node start, Node end)
		{
			Start = start;
			End = end;
		}

		public Node Start { get; set; }
		public Node End { get; set; }
	}
}
