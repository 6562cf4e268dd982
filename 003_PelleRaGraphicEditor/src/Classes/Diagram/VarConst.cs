using System.Collections.Generic;
using System.Drawing;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.Public;

namespace PelleRa.GraphicEditor.Classes.Diagram
{
	using System;

	/// <summary>
	/// VarConst is base class for IN, OUT, INOUT parameters and local variables and constants
	/// </summary>
	/// <remarks>It need IParent interface, because we need to copy childs to new instance</remarks>
	public abstract class VarConst : IParent, IDrawable, ICPD_Objs
	{
		#region Properites
		public abstract BuildInTypeInfo Type { get; set; }
		public abstract int LocalId { get; set; }
		public abstract string Name { get; set; }
		public abstract Rectangle PrepareRectangle();
		/// <summary>
		/// Out margins that widen the element's footprint on the routing map.
		/// </summary>
		public abstract void GetMapModifiers(out int left, out int right, out int top, out int bottom);
		public abstract Rectangle Rectangle { get; set; }
		public abstract Rectangle CollisionRectangle { get; }
		public abstract bool IsSelected { get; set; }
		public abstract bool IsInvalid { get; set; }
		public abstract bool IsPOUInputOrOutput { get; set; }
		public abstract string Value { get; set; }

    #endregion

    public abstract ElementContextMenu Menu { get; }
    #region Methods
    public abstract void Draw(Graphics graphics, double scale, DiagramModeEnum mode);
		public abstract void Deselect();
    public abstract List<IDrawable> GetAllDrawableElements();
		public abstract IDrawable GetElement(Point point);
		/// <summary>
		/// Records the original-to-copy pairing in clones, so connections can be rebuilt in the new
		/// diagram.
		/// </summary>
		public abstract IDrawable CloneElement(Clones clones, GraphicDiagram diagram);
		#endregion
	}
}
