/*
 * Holds one position read from the XML: the point itself, plus the branch-point kind, location and
 * direction, which are null unless the position marks a branch point.
 */
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Algorithms;
using System.Drawing;

namespace PelleRa.GraphicEditor.Classes
{
    public class PositionInfo
    {
        public Point Point { get; set; }

        public int X { get { return Point.X; } }
        public int Y { get { return Point.Y; } }

        public BranchPointInputOrOutput.TypeEnum? BranchPointInputOrOutput { get; set; }

        public Point? BranchPointLocation { get; set; }

        public DirectionEnum? BranchPointDirection { get; set; }
    }
}
