/*
 * Places ladder-diagram output pins on the right side of their parent element, takes their type
 * from the parent, and draws, locates and clones them. Rectangle and Type are read from Parent, so
 * a pin moves and retypes with it. Draw and GetConnectionPoint share a row formula, keeping the
 * stub and the wire end aligned. The label is right-aligned by measuring its width first.
 */
using System;
using System.Drawing;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Properties;

namespace PelleRa.LDEditor.Classes.Drawable
{
    public class LDOutput : Output
    {
        public LDOutput()
        {
        }

        public LDOutput(OutputInfo info, IParent parent)
            : base(info, parent)
        {
        }

        public LDOutput(OutputInfo info, IParent parent, int? number)
            : base(info, parent, number)
        {
        }

        public LDOutput(BuildInTypeInfo type, IParent parent)
            : base(type, parent, 0)
        {
        }

        /// <summary>
        /// A null num places the pin on row 0, the same as the two-argument constructor.
        /// </summary>
        public LDOutput(BuildInTypeInfo type, IParent parent, int? num)
            : base(type, parent, num.HasValue ? num.Value : 0)
        {
        }

        public override BuildInTypeInfo Type
        {
            get
            {
                // Only Variable and Constant parents supply the type here; under other parents,
                // the value last set on the pin is returned.
                if (Parent is Variable)
                {
                    _type = ((Variable)Parent).Type;
                }
                else if (Parent is Constant)
                {
                    _type = ((Constant)Parent).Type;
                }

                return _type;
            }

            set
            {
                _type = value;
            }
        }

        public override Rectangle Rectangle
        {
            get
            {
                // Under a FunctionBlock, the top 20 units are left out, so pin rows start below
                // that band.
                return (Parent is FunctionBlock) ?
                    new Rectangle(Parent.Rectangle.X, Parent.Rectangle.Y + 20, Parent.Rectangle.Width, Parent.Rectangle.Height - 20) :
                    Parent.Rectangle;
            }

            // The setter ignores its value because the bounds always come from Parent.
            set
            {   
            }
        }

        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            // For Number 0 under a FunctionBlock, con is 1, and the stub sits at Rectangle.Top +
            // 30 before scaling.
            int con = Number + ((Parent is Variable || Parent is FunctionBlock) ? 1 : 0);
            var font = Settings.Default.FontRegular;
            // The width is measured at unscaled size, matching Rectangle's units; the text
            // position is scaled afterwards.
            SizeF nameFirst = graphics.MeasureString(Name, font);

            PointF outletLineStart = new PointF(Rectangle.Right + 1, (Rectangle.Top + 10) + (20 * con)).WithScale(scale);
            PointF outletLineEnd = new PointF(Rectangle.Right + 10, (Rectangle.Top + 10) + (20 * con)).WithScale(scale);
            Pen pen = IsSelected ? Pens.Red : Pens.Black;
            graphics.DrawLine(pen, outletLineStart, outletLineEnd);

            // Under a Function parent, no label is drawn.
            if (!string.IsNullOrEmpty(Name) && !(Parent is Function))
            {
                // The label ends 2 units inside the right edge; with Right 200 and a width of 30,
                // it starts at x 168.
                var nameFirstStart = new PointF(
                        Rectangle.Right - 2 - nameFirst.Width,
                        (Rectangle.Top + 3) + (20 * con));

                graphics.DrawString(
                    Name,
                    font.WithScale(scale),
                    Brushes.Black,
                    nameFirstStart.WithScale(scale));
            }
            
            if (Negated)
            {
                // The 7×7 circle starts at the right edge and overlaps the start of the stub.
                var negationRectangle = new Rectangle(Rectangle.Right, (Rectangle.Top + 7) + (20 * con), 7, 7).WithScale(scale);
                graphics.FillEllipse(Brushes.White, negationRectangle);
                graphics.DrawEllipse(Pens.Black, negationRectangle);
            }
        }

        public override Point GetConnectionPoint()
        {
            int con = Number + ((Parent is Variable || Parent is FunctionBlock) ? 1 : 0);

            // The attachment point is the unscaled outer end of the stub, 10 units right of the
            // rectangle.
            return new Point(Rectangle.Right + 10, (Rectangle.Top + 10) + (20 * con));
        }

        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
            {
                return clones[this];
            }

            var element = new LDOutput();
            // Registering the element first lets any cycle through Parent or the neighbours return
            // this copy.
            clones.Add(this, element);

            element.Name = Name;
            // Reading Type through the getter copies the parent-derived type when there is one.
            element.Type = Type;
            element.Comment = Comment;
            element.IsSelected = IsSelected;
            element.Parent = (IParent)Parent.CloneElement(clones, diagram);
            element.NextElement = NextElement != null ? (IConnectable)NextElement.CloneElement(clones, diagram) : null;
            element.PreviousElement = PreviousElement != null ? (IConnectable)PreviousElement.CloneElement(clones, diagram) : null;
            element.Negated = Negated;
            element.Number = Number;

            return element;
        }
    }
}
