/*
 * Static drawing helpers: one computes the bounding box of a set of elements, the other creates a
 * dashed gray pen for temporary connections.
 */
using PelleRa.GraphicEditor.Classes.Diagram;

using System.Collections.Generic;
using System.Drawing;

namespace PelleRa.GraphicEditor.Classes
{
	public static class DiagramHelpers
	{
		/// <summary>
		/// Example: rectangles (10,5)-(30,20) and (40,0)-(50,8) give X 10, Y 0, width 40, height
		/// 20. Because x2 and y2 start at 0, an empty list gives X int.MaxValue with a negative
		/// width.
		/// </summary>
		public static Rectangle GetRectangleWithElements(List<IDrawable> elements)
		{
			int x1 = int.MaxValue;
			int y1 = int.MaxValue;
			int x2 = 0;
			int y2 = 0;

            foreach (var e in elements)
            {
                if (e.Rectangle.Left < x1)
                    x1 = e.Rectangle.Left;
                if (e.Rectangle.Right > x2)
                    x2 = e.Rectangle.Right;
                if (e.Rectangle.Top < y1)
                    y1 = e.Rectangle.Top;
                if (e.Rectangle.Bottom > y2)
                    y2 = e.Rectangle.Bottom;
            }

			return new Rectangle(x1, y1, x2 - x1, y2 - y1);
		}
		
		public static Pen GetPenForDrawingTemporaryConnections()
		{
			// Each call creates a new Pen, which the caller must dispose.
			return new Pen(Brushes.Gray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash, DashPattern = new float[] { 10, 10} };
		}
	}
}
