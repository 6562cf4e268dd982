/*
 * Represents one side of a branch point as a connectable pin whose box comes from the owning
 * BranchPoint, with Direction picking which edge of that box the pin sits on. PreviousElement and
 * NextElement record the wire it joins, and they also decide whether it counts as an input or an
 * output. Drawing, hit-testing and the connection point all use one geometry: a 20-unit square
 * with its centre at X+10, Y+10. Cloning goes through the shared clones map, so linked elements
 * are copied once.
 */
using System.Collections.Generic;
using System.Drawing;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Classes.Algorithms;
using PelleRa.GraphicEditor.Properties;

namespace PelleRa.GraphicEditor.Classes.Diagram
{
	public class BranchPointInputOrOutput : IConnectable
	{
		public BranchPointInputOrOutput(BranchPoint branchPoint, DirectionEnum direction)
		{
			BranchPoint = branchPoint;
			Direction = direction;
		}

		public BranchPoint BranchPoint { get; set; }
		public DirectionEnum Direction { get; set; }

		public TypeEnum InputOrOutputType
		{
			get
			{
				// PreviousElement is checked first, so a pin wired on both sides reports Input;
				// only a pin with neither link reports Unknown.
				if (PreviousElement == null && NextElement == null) return TypeEnum.Unknown;
				if (PreviousElement != null) return TypeEnum.Input;
				return TypeEnum.Output;
			}
		}

		public IConnectable PreviousElement { get; set; }
		public IConnectable NextElement { get; set; }

		/// <summary>
		/// The setter discards the value, so the position always follows BranchPoint and assigning
		/// Rectangle on a clone has no effect.
		/// </summary>
		public Rectangle Rectangle { get { return BranchPoint.Rectangle; } set { } }
		public Rectangle CollisionRectangle { get { return BranchPoint.CollisionRectangle; } }
		public bool IsSelected { get; set; }
		public bool IsInvalid { get; set; }

		public ElementContextMenu Menu { get { return null; } }

		public void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
		{
			// In Debug mode an unwired pin is hidden, while every other mode draws it; the stub
			// runs from the edge point to the square's centre.
			if (mode != DiagramModeEnum.Debug || NextElement != null || PreviousElement != null)
			{
				Point pointFrom = GetConnectionPoint().WithScale(scale);
				Point pointTo = new Point(Rectangle.X + 10, Rectangle.Y + 10).WithScale(scale);
				graphics.DrawLine(IsSelected ? Pens.Red : Pens.Black, pointFrom, pointTo);
			}
		}

		public void Deselect()
		{
			IsSelected = false;
		}

		public List<IDrawable> GetAllDrawableElements()
		{
			return new List<IDrawable>()
			{
				this
			};
		}

		public IDrawable GetElement(Point point)
		{
			// Each hit strip lies on one edge of the square, e.g. Up is the 8-by-6 strip starting
			// at X+6 along the top, and only the strip matching Direction is tested.
			var upRectangle = new Rectangle(Rectangle.X + 6, Rectangle.Y, 8, 6);
			var downRectangle = new Rectangle(Rectangle.X + 6, Rectangle.Y + 14, 8, 6);
			var leftRectangle = new Rectangle(Rectangle.X, Rectangle.Y + 6, 6, 8);
			var rightRectangle = new Rectangle(Rectangle.X + 14, Rectangle.Y + 6, 6, 8);
			switch (Direction)
			{
				case DirectionEnum.Up:
					if (point.IsInRectangle(upRectangle)) return this;
					break;
				case DirectionEnum.Down:
					if (point.IsInRectangle(downRectangle)) return this;
					break;
				case DirectionEnum.Left:
					if (point.IsInRectangle(leftRectangle)) return this;
					break;
				case DirectionEnum.Right:
					if (point.IsInRectangle(rightRectangle)) return this;
					break;
				default:
					break;
			}
			return null;
		}

		public Point GetConnectionPoint()
		{
			switch (Direction)
			{
				case DirectionEnum.Up:
					return new Point(Rectangle.X + 10, Rectangle.Y);
				case DirectionEnum.Down:
					return new Point(Rectangle.X + 10, Rectangle.Bottom);
				case DirectionEnum.Left:
					return new Point(Rectangle.X, Rectangle.Y + 10);
				case DirectionEnum.Right:
					return new Point(Rectangle.Right, Rectangle.Y + 10);
				default:
					// A direction outside the four cases yields Point.Empty.
					return Point.Empty;
			}
		}

		public IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
		{
			BranchPointInputOrOutput newElem = new BranchPointInputOrOutput((BranchPoint)this.BranchPoint.CloneElement(clones, diagram), this.Direction);
			// The clone is registered before its neighbours are cloned, so a wire leading back to
			// this pin finds it in the map instead of recursing again.
			if (clones.ContainsKey(this)) return clones[this];
			clones.Add(this, newElem);
			newElem.PreviousElement = this.PreviousElement == null ? null : (IConnectable)this.PreviousElement.CloneElement(clones, diagram);
			newElem.NextElement = this.NextElement == null ? null : (IConnectable)this.NextElement.CloneElement(clones, diagram);
			newElem.Rectangle = this.Rectangle;
			newElem.IsSelected = this.IsSelected;
			newElem.IsInvalid = this.IsInvalid;
			return newElem;
		}

		public enum TypeEnum { Input, Output, Unknown }
	}
}
