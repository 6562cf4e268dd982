/*
 * Abstract free-text note on a diagram, drawn as a dashed box with its text in the comment font,
 * filled light grey when selected and bordered red when invalid. It is its own only drawable
 * element and is hit anywhere inside its rectangle. It sizes that rectangle from the measured
 * text. Subclasses supply the context menu and cloning.
 */
using System;
using PelleRa.GraphicEditor.Classes.Menu;
using System.Collections.Generic;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using System.Drawing;
using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Properties;
using System.Windows.Forms;
//using OfflineCompiler;
using System.Linq;
using System.Reflection.Emit;
//using PelleRa.GraphicEditor.Classes.Commands.ElementCommands;
using PelleRa.GraphicEditor.Classes.Algorithms;
//using PelleRa.GraphicEditor.Classes.Languages;
//using PelleRa.GraphicEditor.Classes.FunctionsInfo;

namespace PelleRa.GraphicEditor.Classes.Diagram
{
	public abstract class Comment : IParent
	{
		public abstract ElementContextMenu Menu { get; }
		public abstract IDrawable CloneElement(Clones clones, GraphicDiagram diagram);

		public Comment() { }
		public Comment(CommentInfo info)
		{
			var a = new OutputInfo();
			a.Name = String.Empty;

			// Text must be set before PrepareRectangle, which measures it; with empty text the box
			// gets its minimum size.
			this.Name = (info != null) ? info.Name : String.Empty;
			this.Text = String.Empty;
			this.Rectangle = PrepareRectangle();
		}

		public string Text { get; set; }
		public Rectangle Rectangle { get; set; }
		public Rectangle CollisionRectangle { get { return this.Rectangle; } }
		public bool IsSelected { get; set; }
		public bool IsInvalid { get; set; }
		public int LocalId { get; set; }
		public string Name { get; set; }

		public void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
		{
			var pen = new Pen(this.IsInvalid ? Brushes.Red : Brushes.Black);
			pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

			graphics.FillRectangle(IsSelected ? Brushes.LightGray : Brushes.White, Rectangle.WithScale(scale));
			graphics.DrawRectangle(pen, Rectangle.WithScale(scale));
			graphics.DrawString(Text, Settings.Default.FontComment.WithScale(scale), Brushes.Black,
				new PointF(Rectangle.X + 3, Rectangle.Y + 3).WithScale(scale));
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

		/// <summary>
		/// Only the rectangle itself counts, since a comment has no pins outside it.
		/// </summary>
		public IDrawable GetElement(Point point)
		{
			if (point.IsInRectangle(Rectangle))
				return this;
			return null;
		}

		public Rectangle PrepareRectangle()
		{
			// Keeps the current X and Y and changes only the size: width is text width plus 5 run
			// through Round on the grid size, at least MinCommentWidth, and height is rounded up
			// to the grid, at least 20.
			var minCommentWidth = Settings.Default.MinCommentWidth;
			var rectangleSize = TextRenderer.MeasureText(this.Text, Settings.Default.FontComment);
			var width = (rectangleSize.Width + 5).Round(FormDiagram.GridSize);
			var height = (rectangleSize.Height).RoundUp(FormDiagram.GridSize);
			return new Rectangle(Rectangle.X, Rectangle.Y, Math.Max(width,minCommentWidth), Math.Max(height, 20));
		}

		
		/// <summary>
		/// Do not move element to changeRectangle
		/// </summary>
		public void GetMapModifiers(out int left, out int right, out int top, out int bottom)
		{
			left = 0;
			right = 0;
			top = 0;
			bottom = 0;
		}
	}
}
