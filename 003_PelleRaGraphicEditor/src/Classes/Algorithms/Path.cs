/*
 * Ordered list of straight segments, each joining two nodes where the route turns.
 */
using System.Collections.Generic;

namespace PelleRa.GraphicEditor.Classes.Algorithms
{
	public class Path : List<PathElement>
	{
	}
}
