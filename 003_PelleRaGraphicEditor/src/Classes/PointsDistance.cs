/*
 * Returns the Euclidean distance between two points, truncated toward zero: (0,0) to (3,4) gives
 * 5, and (0,0) to (1,1) gives 1.
 */
using System;
using System.Drawing;

namespace PelleRa.GraphicEditor.Classes
{
    public static class PointsDistance
    {
        public static int Calculate(Point a, Point b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;

            return (int)Math.Sqrt(dx*dx + dy*dy);
        }
    }
}
