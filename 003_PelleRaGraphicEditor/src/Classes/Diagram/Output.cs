/*
 * Base for a block's output pin. It is built from an OutputInfo or, for a function's result, from
 * just a type, which names it "Return" with an empty comment. Hit testing defers to the parent
 * when the parent is a Block; otherwise it uses a 10-pixel strip right of the pin's rectangle.
 * Subclasses supply the drawing, the rectangle, the connection point and cloning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.Public;

namespace PelleRa.GraphicEditor.Classes.Diagram
{
	public abstract class Output: IConnectable, IDrawable, ICPD_Objs
	{
		protected BuildInTypeInfo _type;
		public abstract BuildInTypeInfo Type { get; set; }
		public abstract Rectangle Rectangle { get; set; }

		public abstract void Draw(Graphics graphics, double scale, DiagramModeEnum mode);
		public abstract Point GetConnectionPoint();
		public abstract IDrawable CloneElement(Clones clones, GraphicDiagram diagram);

		public Output()
		{
			
		}

		public Output(OutputInfo info, IParent parent): this(info, parent, null)
		{

		}

		public Output(OutputInfo info, IParent parent, int? number): this()
		{
			Name = info.Name;
			Type = info.Type;
			Comment = info.Comment;
			Parent = parent;

			// Without a number, Number keeps its default of 0.
			if (number != null)
			{
				Number = number.Value;
			}
			Negated = false;
		}

		public Output(BuildInTypeInfo type, IParent parent, int number) : this()
		{
			Name = "Return";
			Type = type;
			Comment = String.Empty;
			Parent = parent;
			Number = number;
			Negated = false;
		}

		public string Name { get; set; }
		public string Comment { get; set; }
		public Rectangle CollisionRectangle { get { return Parent.CollisionRectangle; } }

		public IParent Parent { get; set; }
		public IConnectable NextElement { get; set; }
		public IConnectable PreviousElement { get; set; }

		public bool Negated { get; set; }
		public int Number { get; set; }

		public bool IsSelected { get; set; }
		public bool IsInvalid { get; set; }
		public ElementContextMenu Menu { get { return null; } }

		public virtual IDrawable GetElement(Point point)
		{
			// The strip starts at the rectangle's right edge, is 10 pixels wide and has the
			// rectangle's height.
			Rectangle allowedRec = new Rectangle(Rectangle.Right, Rectangle.Y, 10, Rectangle.Height);
			// Inside a Block, the block's own hit test must return this output for it to match.
			if (Parent != null && Parent is Block)
			{
				if (Parent.GetElement(point) == this)
				{
					return this;
				}
			}
			else {
				if (Coordinate.IsInRectangle(point, allowedRec))
				{
					return this;
				}
			}
			return null;
		}

		public void Deselect()
		{
			IsSelected = false;
		}

		public List<IDrawable> GetAllDrawableElements()
		{
			return new List<IDrawable> { this };
		}
	}
}
