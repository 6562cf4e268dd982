/*
 * Represents a literal value box in the ladder diagram: a rectangle showing Value, with one Output
 * pin. The ConstantInfo constructor creates that Output and sizes the box from Value, and
 * CloneElement assigns a cloned one; the parameterless constructor leaves Output unset, and
 * Deselect and GetElement dereference it. Draw chooses a rounded or square outline by name prefix,
 * using the static RoundedRect helper through DrawRoundedRectangle and FillRoundedRectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Properties;

namespace PelleRa.LDEditor.Classes.Drawable
{
    public class Constant : VarConst
    {
        public override bool IsPOUInputOrOutput { get; set; }

        public Constant()
        {
            // The box starts 100 wide and 20 high until PrepareRectangle resizes it.
            Rectangle = new Rectangle(0, 0, 100, 20);
            Type = new BuildInTypeInfo("BOOL");
        }

        public Constant(ConstantInfo info) : this()
        {
            Output = new LDOutput(new OutputInfo { Name = String.Empty }, this);
            Name = info != null ? info.Name : String.Empty;
            // Value is empty here, so the PrepareRectangle call that follows sizes the box from an
            // empty string and falls back to at least MinVariableWidth.
            Value = String.Empty;
            Rectangle = PrepareRectangle();
        }

        public override BuildInTypeInfo Type { get; set; }
        public override int LocalId { get; set; }
        public override string Name { get; set; }
        public override Rectangle Rectangle { get; set; }
        /// <summary>
        /// The hit area reaches 10 pixels left of the box and 20 right of it, since starting at X -
        /// 10 with Width + 30 ends at Right + 20.
        /// </summary>
        public override Rectangle CollisionRectangle => new Rectangle(Rectangle.X - 10, Rectangle.Y, Rectangle.Width + 30, Rectangle.Height);
        public override bool IsSelected { get; set; }
        public override bool IsInvalid { get; set; }
        public override string Value { get; set; }
        public Output Output { get; set; }
        public override ElementContextMenu Menu => LDElementContextMenu.Create(this, PelleRaBridge.GetActiveFormWithLDDiagram());

        public override void Deselect()
        {
            IsSelected = false;
            Output.IsSelected = false;
        }

        public override List<IDrawable> GetAllDrawableElements() =>
            new List<IDrawable> { this, Output };

        public override IDrawable GetElement(Point point)
        {
            if (Coordinate.IsInRectangle(point, Rectangle))
            {
                return this;
            }
            // Points outside the box are handed to the Output pin to test.
            return Output.GetElement(point);
        }

        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            const int CornerRadius = 5;

            // Names beginning with cnstvar get rounded corners; all others get a square box.
            if (Name.StartsWith("cnstvar"))
            {
                FillRoundedRectangle(graphics, IsSelected ? Brushes.LightGray : Brushes.White, Rectangle.WithScale(scale), CornerRadius.WithScale(scale));
                DrawRoundedRectangle(graphics, IsInvalid ? Pens.Red : Pens.Black, Rectangle.WithScale(scale), CornerRadius.WithScale(scale));
            }
            else
            {
                graphics.FillRectangle(IsSelected ? Brushes.LightGray : Brushes.White, Rectangle.WithScale(scale));
                graphics.DrawRectangle(IsInvalid ? Pens.Red : Pens.Black, Rectangle.WithScale(scale));
            }

            Font font = IsPOUInputOrOutput ? Settings.Default.FontBold : Settings.Default.FontRegular;
            // Value, not Name, is the drawn text, inset 3 pixels from the top-left corner.
            graphics.DrawString(Value, font.WithScale(scale), Brushes.Black, new PointF(Rectangle.X + 3, Rectangle.Y + 3).WithScale(scale));
        }

        public static GraphicsPath RoundedRect(Rectangle bounds, int radius)
        {
            // Each corner arc is drawn inside a diameter-sized square; for bounds (0,0,100,20) and
            // radius 5 those squares sit at (0,0), (90,0), (90,10) and (0,10).
            int diameter = radius * 2;
            var size = new Size(diameter, diameter);
            var arc = new Rectangle(bounds.Location, size);
            var path = new GraphicsPath();

            // A zero radius would give zero-size arcs, so the plain rectangle is used instead.
            if (radius == 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            // The arcs run clockwise from top-left through top-right, bottom-right and
            // bottom-left, each sweeping 90 degrees; GraphicsPath joins consecutive arcs with
            // straight edges and CloseFigure adds the closing left edge.
            path.AddArc(arc, 180, 90);

            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);

            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();

            return path;
        }

        public static void DrawRoundedRectangle(Graphics graphics, Pen pen, Rectangle bounds, int cornerRadius)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }
            if (pen == null)
            {
                throw new ArgumentNullException(nameof(pen));
            }

            // The path is disposed once drawn; FillRoundedRectangle does the same after filling.
            using (var path = RoundedRect(bounds, cornerRadius))
            {
                graphics.DrawPath(pen, path);
            }
        }

        public static void FillRoundedRectangle(Graphics graphics, Brush brush, Rectangle bounds, int cornerRadius)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }
            if (brush == null)
            {
                throw new ArgumentNullException(nameof(brush));
            }

            using (var path = RoundedRect(bounds, cornerRadius))
            {
                graphics.FillPath(brush, path);
            }
        }

        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
            {
                return clones[this];
            }

            // The new Constant has no Output of its own, so it receives the cloned one below.
            var clone = new Constant();
            // Adding to clones before cloning Output lets a pin that points back here resolve to
            // this clone instead of recursing.
            clones.Add(this, clone)  ;
            clone.Rectangle = Rectangle;
            clone.IsSelected = IsSelected;
            clone.Value = Value;
            clone.Output = (Output)Output.CloneElement(clones, diagram);
            clone.LocalId = diagram.GetNextLocalId();
            clone.Name = Name;
            clone.Type = Type;

            return clone;
        }

        public override void GetMapModifiers(out int left, out int right, out int top, out int bottom)
        {
            left = 0;
            right = top = bottom = 1;
        }

        public override Rectangle PrepareRectangle()
        {
            int oldWidth = Rectangle.Width;
            var font = IsPOUInputOrOutput ? Settings.Default.FontBold : Settings.Default.FontRegular;
            // Width is the measured text plus 5, passed through Coordinate.Round with 10, and
            // never below MinVariableWidth; the font choice matches Draw.
            int width = Math.Max(Coordinate.Round(TextRenderer.MeasureText(Value, font).Width + 5, 10), Settings.Default.MinVariableWidth);
            // X moves left by the growth so the right edge stays put: X 200 and width 100 growing
            // to 120 gives X 180, with Right still 300.
            return new Rectangle(Rectangle.X - (width - oldWidth), Rectangle.Y, width, 20);
        }
    }
}
