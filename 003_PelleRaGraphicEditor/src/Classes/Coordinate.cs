/*
 * Snaps values to the nearest or next grid multiple, and tests whether a point lies in a rectangle
 * or on an axis-aligned segment.
 */
using System.Drawing;

namespace PelleRa.GraphicEditor.Classes
{
	/// <summary>
	/// Helper class which, for now, only itplements 'mouse-to-grid'
	/// point convertion
	/// </summary>
	public static class Coordinate
	{
		public static Point Round(this Point point, int gridSize)
		{
			return Round(point.X, point.Y, gridSize);
		}

		/// <summary>
		/// Rounds each axis separately to the nearest multiple, with halves going up: with gridSize
		/// 10, (14, 15) becomes (10, 20). With an odd size the half is truncated, so with 7 a
		/// remainder of 3 already rounds up.
		/// </summary>
		public static Point Round(int x, int y, int gridSize)
		{
			Point point = new Point();
			int xPart = x % gridSize;
			int yPart = y % gridSize;
			int gridX = x / gridSize;
			int gridY = y / gridSize;

			point.X = xPart >= gridSize / 2 ? gridX * gridSize + gridSize : gridX * gridSize;
			point.Y = yPart >= gridSize / 2 ? gridY * gridSize + gridSize : gridY * gridSize;

			return point;
		}

		public static int Round(this int value, int gridSize)
		{
			int valuePart = value % gridSize;
			int coordinateInGrid = value / gridSize;

			if (valuePart < gridSize / 2)
			{
				return coordinateInGrid * gridSize;
			}
			else
			{
				return (coordinateInGrid * gridSize) + gridSize;
			}
		}

		/// <summary>
		/// Rounds up to the next multiple unless the value is already on one: 23 with 10 gives 30,
		/// and 20 stays 20.
		/// </summary>
		public static int RoundUp(this int value, int gridSize)
		{
			int remainder = value % gridSize;

			if (remainder != 0)
			{
				value = value + (gridSize - remainder);
			}

			return value;
		}

		/// <summary>
		/// Inclusive on every edge, and Rectangle.Right is X+Width, so the column just past the
		/// area counts as inside.
		/// </summary>
		public static bool IsInRectangle(this Point point, Rectangle rectangle)
		{
			return point.X >= rectangle.Left && point.X <= rectangle.Right && point.Y >= rectangle.Top && point.Y <= rectangle.Bottom;
		}

		/// <summary>
		/// Matches only horizontal or vertical lines, with inclusive endpoints and either drawing
		/// direction; a diagonal line always gives false.
		/// </summary>
		public static bool IsInLine(Point point, Point lineFrom, Point lineTo)
		{
			// Line Point x Point
			if (lineFrom.X == lineTo.X && point.X == lineFrom.X)
			{
				// Downwards
				if (lineFrom.Y <= point.Y && point.Y <= lineTo.Y)
				{
					return true;
				}

				// Upwards
				if (lineFrom.Y >= point.Y && point.Y >= lineTo.Y)
				{
					return true;
				}
			}
			// Line Point y Point
			else if (lineFrom.Y == lineTo.Y && point.Y == lineFrom.Y)
			{
				// Rightwards
				if (lineFrom.X <= point.X && point.X <= lineTo.X)
				{
					return true;
				}

				// Leftwards
				if (lineFrom.X >= point.X && point.X >= lineTo.X)
				{
					return true;
				}
			}

			return false;
		}
	}
}
