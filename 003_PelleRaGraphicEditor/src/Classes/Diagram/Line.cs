/*
 * Base for a horizontal or vertical connection line from From to To. Direction, the hit rectangle,
 * the wider collision band and a zero-thickness rectangle are all derived from the two endpoints,
 * and a line counts as vertical whenever both points share X. Subclasses supply the style, the
 * menu, drawing and cloning.
 */
using PelleRa.GraphicEditor.Classes.Algorithms;
using PelleRa.GraphicEditor.Classes.Diagram;

using System.Drawing;
using System.Collections.Generic;

namespace PelleRa.GraphicEditor.Classes.Diagram
{
	public abstract class Line : IConnectable, IDrawable
	{
		public abstract LineStyle Style { get; }
		public abstract ElementContextMenu Menu { get; }

		public Point From { get; set; }
		public Point To { get; set; }
		public bool SelectedDashed { get; set; }

		public bool IsSelected { get; set; }
		public bool IsInvalid { get; set; }

		public DirectionEnum Direction
		{
			get
			{
				// When From and To are the same point, the line counts as vertical and reports Up,
				// because From.Y is not less than To.Y.
				if (IsVertical)
				{
					if (From.Y < To.Y)
						return DirectionEnum.Down;
					else return DirectionEnum.Up;
				}
				else
				{
					if (From.X < To.X)
						return DirectionEnum.Right;
					else return DirectionEnum.Left;
				}
			}
		}

		public Rectangle Rectangle { 
			get {
				if (IsVertical)
				{
					// A band 6 pixels wide centred on the line. For example, From (10,50) and To
					// (10,20) give (7,20,6,30).
					return new Rectangle(From.X - 3, From.Y < To.Y ? From.Y : To.Y, 6, To.Y > From.Y ? To.Y - From.Y : From.Y - To.Y);
				}
				else
				{
					return new Rectangle(From.X < To.X ? From.X : To.X, From.Y - 3, To.X > From.X ? To.X - From.X : From.X - To.X, 6); 
				}
			}
			set
			{
				// The setter puts From at the rectangle's top-left corner and To at its
				// bottom-right corner.
				From = value.Location;
				To = new Point(value.Right, value.Bottom);
			}
		}
		public virtual Rectangle CollisionRectangle { 
			get {
				if (IsVertical)
				{
					// Same span as Rectangle but 20 pixels across, 10 on each side of the line.
					return new Rectangle(From.X - 10, From.Y < To.Y ? From.Y : To.Y, 20, To.Y > From.Y ? To.Y - From.Y : From.Y - To.Y);
				}
				else
				{
					return new Rectangle(From.X < To.X ? From.X : To.X, From.Y - 10, To.X > From.X ? To.X - From.X : From.X - To.X, 20);
				}
			}
		}
		public Rectangle SmallerRectangle { 
			get {
				if (IsVertical)
				{
					// Zero thickness, so it covers only the line's own span.
					return new Rectangle(From.X, From.Y < To.Y ? From.Y : To.Y, 0, To.Y > From.Y ? To.Y - From.Y : From.Y - To.Y);
				}
				else
				{
					return new Rectangle(From.X < To.X ? From.X : To.X, From.Y, To.X > From.X ? To.X - From.X : From.X - To.X, 0);
				}
			}
		}
		public IConnectable NextElement { get; set; }
		public IConnectable PreviousElement { get; set; }

		public abstract void Draw(Graphics graphics, double scale, DiagramModeEnum mode);
		public abstract IDrawable CloneElement(Clones clones, GraphicDiagram diagram);

		public bool IsVertical
		{
			get { return From.X == To.X; }
		}

		public void Deselect()
		{
			IsSelected = false;
			SelectedDashed = false;
		}

		public List<IDrawable> GetAllDrawableElements()
		{
			return new List<IDrawable> { this };
		}

		public IDrawable GetElement(Point point)
		{
			if (Coordinate.IsInRectangle(point, Rectangle))
			{
				return this;
			}
			return null;
		}

		public Point GetConnectionPoint()
		{
			// Lines connect onward from their To end.
			return To;
		}

		protected Line() { }
	}
}
