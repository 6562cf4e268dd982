/*
 * Places ladder-diagram input pins on the left side of their parent element, takes their type from
 * the parent, and draws, locates, hit-tests and clones them. Rectangle and Type are read from
 * Parent each time, so a pin follows its parent without its own state for either. Draw and
 * GetConnectionPoint use the same row formula, which keeps the drawn stub and the wire attachment
 * point together. CloneElement copies the pin through a shared clones map that holds one copy per
 * element.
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
    public class LDInput : Input
    {
        public LDInput()
        {
        }

        public LDInput(InputInfo info, IParent parent)
            : base(info, parent)
        {
        }

        public LDInput(InputInfo info, IParent parent, int? number)
            : base(info, parent, number)
        {
        }

        public LDInput(ArgumentInfo info, IParent parent, int number)
            : base(info.Name, info.Type, info.Comment, parent, number)
        {
        }

        public LDInput(string name, BuildInTypeInfo type, string comment, IParent parent, int number)
            : base(name, type, comment, parent, number)
        {
        }

        /// <summary>
        /// Under a Variable, Constant or OutputVariable parent, the parent's type is copied into
        /// _type on every read, which overrides any value set earlier; other parents return the
        /// stored value.
        /// </summary>
        public override BuildInTypeInfo Type
        {
            get
            {
                if (Parent is Variable)
                {
                    _type = ((Variable)Parent).Type;
                }
                else if (Parent is Constant)
                {
                    _type = ((Constant)Parent).Type;
                }
                else if (Parent is OutputVariable)
                {
                    _type = ((OutputVariable)Parent).Type;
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
                // A FunctionBlock parent keeps its top 20 units for itself, so pins use the area
                // below that band; any other parent lends its whole rectangle.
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
            // Row offset: Number 2 under a Variable gives con 3, so the stub is at Rectangle.Top +
            // 70 before scaling.
            int con = Number + ((Parent is Variable || Parent is FunctionBlock) ? 1 : 0);

            PointF inletLineStart = new PointF(Rectangle.Left - 10, (Rectangle.Top + 10) + (20 * con)).WithScale(scale);
            PointF inletLineEnd = new PointF(Rectangle.Left - 1, (Rectangle.Top + 10) + (20 * con)).WithScale(scale);
            Pen pen = IsSelected ? Pens.Red : Pens.Black;
            graphics.DrawLine(pen, inletLineStart, inletLineEnd);

            // Function parents get no label from the pin.
            if (!string.IsNullOrEmpty(Name) && !(Parent is Function))
            {
                // Unlike the measured output labels, the input label starts 2 units inside the
                // left edge, so no width is needed.
                graphics.DrawString(
                    Name,
                    Settings.Default.FontRegular.WithScale(scale),
                    Brushes.Black,
                    new PointF(Rectangle.Left + 2, (Rectangle.Top + 3) + (20 * con)).WithScale(scale));
            }

            if (Negated)
            {
                // The white-filled circle sits just left of the edge on the stub's row and hides
                // the stub end.
                var negationRectangle = new Rectangle(Rectangle.Left - 7, (Rectangle.Top + 7) + (20 * con), 7, 7).WithScale(scale);
                graphics.FillEllipse(Brushes.White, negationRectangle);
                graphics.DrawEllipse(Pens.Black, negationRectangle);
            }
        }

        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
            {
                return clones[this];
            }

            var element = new LDInput();
            // The clone is stored before Parent and the neighbours are cloned, so a route back to
            // this input returns this element rather than cloning it again.
            clones.Add(this, element);

            element.Name = Name;
            // Type is read through the getter, so a parent-derived type is what gets copied.
            element.Type = Type;
            element.Comment = Comment;
            element.IsSelected = IsSelected;
            element.Parent = (IParent)Parent.CloneElement(clones, diagram);
            element.PreviousElement = PreviousElement != null ? (IConnectable)PreviousElement.CloneElement(clones, diagram) : null;
            element.NextElement = NextElement != null ? (IConnectable)NextElement.CloneElement(clones, diagram) : null;
            element.Negated = Negated;
            element.Number = Number;
            
            return element;
        }

        public override Point GetConnectionPoint()
        {
            int con = Number + ((Parent is Variable || Parent is FunctionBlock) ? 1 : 0);

            // The point is unscaled, in diagram units, at the outer end of the drawn stub.
            return new Point(Rectangle.Left - (10), (Rectangle.Top + 10) + (20 * con));
        }

        public virtual IDrawable GetElement(Point point)
        {
            // The hit area is the 10-unit strip left of the rectangle, from 10 below its top to
            // its bottom; for Rectangle (100, 50, 80, 60) it covers x 90 to 100 and y 60 to 110.
            Rectangle rect = new Rectangle(Rectangle.Left - 10, Rectangle.Y + 10, 10, Rectangle.Height - 10);

            if (Coordinate.IsInRectangle(point, rect))
            {
                return this;
            }

            return null;
        }
    }
}
