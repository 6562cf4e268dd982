/*
 * Models a constant in a function block diagram: a rounded box that shows a text value, paired
 * with one output element. The box width comes from the measured width of Value. Hit testing
 * checks the box first and then hands the point to the output. Cloning goes through a shared
 * clones map, so an element reached twice during one copy is cloned only once. The static
 * rounded-rectangle helpers build a GraphicsPath that both the fill and the outline use.
 */
namespace PelleRa.FBDEditor.Classes.Drawable
{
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

    public class Constant : Variable
    {
        /// <summary>
        /// The text drawn inside the box and measured by PrepareRectangle to size it.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Created by the info constructor but left unset by the parameterless one, which
        /// CloneElement uses before it assigns a cloned output.
        /// </summary>
        public PelleRa.GraphicEditor.Classes.Diagram.Output Output { get; set; }

        /// <summary>
        /// Widens the box 10 units to the left and 20 beyond its right edge: a box at X 100 with
        /// width 60 collides from 90 to 180.
        /// </summary>
        public override Rectangle CollisionRectangle
        {
            get
            {
                Rectangle collisionRectangle = Rectangle;
                return new Rectangle(collisionRectangle.X - 10, Rectangle.Y, Rectangle.Width + 30, Rectangle.Height);
            }
        }

        public Constant()
        {
        }

        /// <summary>
        /// Value is cleared before PrepareRectangle runs, so a new constant starts at the width
        /// measured for empty text or at MinVariableWidth if that is larger.
        /// </summary>
        public Constant(ConstantInfo info)
        {
            Output = new FBDOutput(new OutputInfo {
                Name = string.Empty
            }, this);
            Name = info?.Name ?? string.Empty;
            Value = string.Empty;
            Rectangle = PrepareRectangle();
        }

        public override void Deselect()
        {
            base.Deselect();
            // The output is selectable on its own, so the base Deselect alone would leave it
            // highlighted.
            Output.IsSelected = false;
        }

        public override List<IDrawable> GetAllDrawableElements()
        {
            return new List<IDrawable>
            {
                this,
                Output
            };
        }

        public override IDrawable GetElement(Point point)
        {
            // The box takes priority; only points outside it are tested against the output.
            if (Coordinate.IsInRectangle(point, Rectangle))
            {
                return this;
            }
            return Output.GetElement(point);
        }

        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            int radius = 5;
            // The fill is drawn before the outline so the border stays visible. Both use the same
            // scaled bounds and a radius of 5 units.
            FillRoundedRectangle(graphics, (base.IsSelected ? Brushes.LightGray : Brushes.White), Rectangle.WithScale(scale), radius.WithScale(scale));
            DrawRoundedRectangle(graphics, (base.IsInvalid ? Pens.Red : Pens.Black), Rectangle.WithScale(scale), radius.WithScale(scale));
            graphics.DrawString(Value, Settings.Default.FontRegular.WithScale(scale), Brushes.Black, new PointF(Rectangle.X + 3, Rectangle.Y + 3).WithScale(scale));
        }

        /// <summary>
        /// Builds the outline from four corner arcs, going clockwise from the top left: 180° is the
        /// top-left corner, 270° the top right, 0° the bottom right and 90° the bottom left.
        /// CloseFigure then joins the arcs with straight edges.
        /// </summary>
        public static GraphicsPath RoundedRect(Rectangle bounds, int radius)
        {
            int diameter = radius * 2;
            Size size = new Size(diameter, diameter);
            Rectangle arc = new Rectangle(bounds.Location, size);
            GraphicsPath path = new GraphicsPath();

            // A radius of zero skips the arcs and returns a plain rectangle.
            if (radius == 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            path.AddArc(arc, 180, 90);

            // The same arc box is moved from corner to corner by changing only X or Y.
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
                throw new ArgumentNullException("graphics");
            }
            if (pen == null)
            {
                throw new ArgumentNullException("pen");
            }
            using (GraphicsPath path = RoundedRect(bounds, cornerRadius))
            {
                graphics.DrawPath(pen, path);
            }
        }

        public static void FillRoundedRectangle(Graphics graphics, Brush brush, Rectangle bounds, int cornerRadius)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }
            if (brush == null)
            {
                throw new ArgumentNullException("brush");
            }
            using (GraphicsPath path = RoundedRect(bounds, cornerRadius))
            {
                graphics.FillPath(brush, path);
            }
        }

        public override Rectangle PrepareRectangle()
        {
            int minWidth = Settings.Default.MinVariableWidth;
            // The 5 units added to the text width act as padding before Coordinate.Round rounds
            // the width with a step of 10. The height is always 20 and the position is kept.
            int test = TextRenderer.MeasureText(Value, Settings.Default.FontRegular).Width + 5;
            int newWidth = Coordinate.Round(test, 10);
            return new Rectangle(Rectangle.X, Rectangle.Y, Math.Max(newWidth, minWidth), 20);
        }

        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
            {
                return clones[this];
            }
            Constant c = new Constant();
            // Registering the copy before cloning Output lets anything that leads back to this
            // constant during that clone get this copy from the map.
            clones.Add(this, c);
            c.Rectangle = Rectangle;
            c.IsSelected = IsSelected;
            c.Value = Value;
            c.Output = (PelleRa.GraphicEditor.Classes.Diagram.Output)Output.CloneElement(clones, diagram);
            // The copy takes a fresh local id from the diagram instead of reusing this one.
            c.LocalId = diagram.GetNextLocalId();
            c.Name = Name;
            c.Type = Type;
            return c;
        }

        public override void GetMapModifiers(out int left, out int right, out int top, out int bottom)
        {
            left = 0;
            right = (top = (bottom = 1));
        }
    }
}
