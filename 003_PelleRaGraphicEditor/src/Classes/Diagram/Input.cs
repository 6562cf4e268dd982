/*
 * Base for a block's input pin. It takes its name, type, comment and default value either from an
 * InputInfo or from an ArgumentInfo with a position number. Hit testing defers to the parent when
 * the parent is a Block; otherwise it uses a 10-pixel strip left of the pin's rectangle.
 * Subclasses supply the drawing, the rectangle, the connection point and cloning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Classes.Diagram;

namespace PelleRa.GraphicEditor.Classes.Diagram
{
	public abstract class Input: IConnectable, IDrawable
	{
		protected BuildInTypeInfo _type;
		public abstract BuildInTypeInfo Type { get; set; }
		public abstract Rectangle Rectangle { get; set; }

		public abstract void Draw(Graphics graphics, double scale, DiagramModeEnum mode);
		public abstract Point GetConnectionPoint();
		public abstract IDrawable CloneElement(Clones clones, GraphicDiagram diagram);

		public Input()
		{

		}

		public Input(InputInfo info, IParent parent): this(info, parent, null)
		{

		}

		public Input(InputInfo info, IParent parent, int? number): this()
		{
			Name = info.Name;
			Type = info.Type;
			Comment = info.Comment;
			Parent = parent;
			DefaultValue = info.DefaultValue;

			// Without a number, Number keeps its default of 0.
			if (number != null)
			{
				Number = number.Value;
			}

			Negated = false;
		}

		public Input(ArgumentInfo info, IParent parent, int number)
			: this(info.Name, info.Type, info.Comment, parent, number)
		{

		}

		public Input(string name, BuildInTypeInfo type, string comment, IParent parent, int number)
			: this()
		{
			// Names containing an asterisk get the one-based position appended. For example, "IN*"
			// with number 2 becomes "IN* (3)". A null name stays null.
			Name = ((name != null) && (name.Contains("*")) ? String.Format("{0} ({1})", name, number + 1) : name);
			Type = type;
			Comment = comment;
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
		public string DefaultValue { get; set; }

		public virtual IDrawable GetElement(Point point)
		{
			// The strip is 10 pixels wide, ends at the rectangle's left edge and has the
			// rectangle's height.
			Rectangle allowedRec = new Rectangle(Rectangle.Left - 10, Rectangle.Y, 10, Rectangle.Height);
			// Inside a Block, the block decides which of its parts the point hits, and this pin
			// only matches if that part is itself.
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
