/*
 * Models the input pins of diagram elements, whose geometry depends entirely on their parent. The
 * Rectangle setter is ignored, and the getter returns the parent's box, minus a 20-unit header
 * strip when the parent is a FunctionBlock. Pins are stacked 20 units apart by Number, and Draw
 * and GetConnectionPoint use the same formula, so a wire ends exactly on the stub that is drawn. A
 * Variable parent also fixes the pin's type.
 */
namespace PelleRa.FBDEditor.Classes.Drawable
{
    using System;
    using System.Drawing;
    //using PelleRa.FBDEditor.Classes.Drawable.Actions;
    using PelleRa.FBDEditor.Forms;
    using PelleRa.GraphicEditor.Classes;
    using PelleRa.GraphicEditor.Classes.Diagram;
    using PelleRa.GraphicEditor.Classes.ExtensionMethods;
    using PelleRa.GraphicEditor.Classes.Menu;
    using PelleRa.GraphicEditor.Properties;

    public class FBDInput : PelleRa.GraphicEditor.Classes.Diagram.Input
    {
        public override BuildInTypeInfo Type
        {
            get
            {
                // When the parent is a Variable, each read copies the parent's type into _type, so
                // a value set earlier is overwritten.
                if (base.Parent is Variable)
                {
                    _type = ((Variable)Parent).Type;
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
                if (base.Parent is FunctionBlock)
                {
                    Rectangle parentRectangle = ((IDrawable)base.Parent).Rectangle;
                    // Takes the 20-unit header off the top of a function block's box, so pin rows
                    // start below it.
                    return new Rectangle(parentRectangle.X, parentRectangle.Y + 20, parentRectangle.Width, parentRectangle.Height - 20);
                }
                return ((IDrawable)base.Parent).Rectangle;
            }
            set
            {
            }
        }

        public FBDInput()
        {
        }

        public FBDInput(InputInfo info, IParent parent)
            : base(info, parent)
        {
        }

        public FBDInput(InputInfo info, IParent parent, int? number)
            : base(info, parent, number)
        {
        }

        public FBDInput(ArgumentInfo info, IParent parent, int number)
            : base(info.Name, info.Type, info.Comment, parent, number)
        {
        }

        public FBDInput(string name, BuildInTypeInfo type, string comment, IParent parent, int number)
            : base(name, type, comment, parent, number)
        {
        }

        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            // A function-block pin moves down one more row. With Number 0 and a block at Y 100,
            // Top is 120, level is 1 and the stub is drawn at y 150. A variable pin with Number 0
            // at Y 100 sits at y 110.
            int level = base.Number + ((!(base.Parent is FunctionBlock)) ? 0 : 1);
            PointF point = new PointF(Rectangle.Left - 10, Rectangle.Top + 10 + 20 * level).WithScale(scale);
            PointF point2 = new PointF(Rectangle.Left - 1, Rectangle.Top + 10 + 20 * level).WithScale(scale);
            Pen pen = (base.IsSelected ? Pens.Red : Pens.Black);
            FormFBDDiagram activeForm = PelleRaBridge.GetActiveFormWithFBDDiagram();
            // A style colour from the profile replaces the black or red selection pen when type
            // highlighting is on and the pin's type has an entry.
            if (activeForm != null && activeForm.HighlightTypes && activeForm.Profile.TypesStyles.Count > 0 && activeForm.Profile.TypesStyles.ContainsKey(Type))
            {
                pen = new Pen(activeForm.Profile.TypesStyles[Type].Color);
            }
            graphics.DrawLine(pen, point, point2);
            // The name is written inside the parent's box, except for Function parents, which get
            // no pin labels.
            if (!string.IsNullOrEmpty(base.Name) && !(base.Parent is Function))
            {
                graphics.DrawString(base.Name, Settings.Default.FontRegular.WithScale(scale), Brushes.Black, new PointF(Rectangle.Left + 2, Rectangle.Top + 3 + 20 * level).WithScale(scale));
            }
            if (base.Negated)
            {
                // The 7×7 circle covers the last 7 units of the stub, and its centre lies on the
                // stub's line.
                Rectangle rectangle = new Rectangle(Rectangle.Left - 7, Rectangle.Top + 7 + 20 * level, 7, 7).WithScale(scale);
                graphics.FillEllipse(Brushes.White, rectangle);
                graphics.DrawEllipse(Pens.Black, rectangle);
            }
        }

        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
            {
                return clones[this];
            }
            PelleRa.GraphicEditor.Classes.Diagram.Input input = new FBDInput();
            // Registered before the parent and the neighbours are cloned, so a cycle back to this
            // pin gets the same copy. Rectangle isn't copied because it is derived from the cloned
            // parent.
            clones.Add(this, input);
            input.Name = base.Name;
            input.Type = Type;
            input.Comment = base.Comment;
            input.IsSelected = base.IsSelected;
            input.Parent = (IParent)((IDrawable)base.Parent).CloneElement(clones, diagram);
            input.NextElement = base.NextElement != null ? (IConnectable)((IDrawable)base.NextElement).CloneElement(clones, diagram) : null;
            input.PreviousElement = base.PreviousElement != null ? (IConnectable)((IDrawable)base.PreviousElement).CloneElement(clones, diagram) : null;
            input.Negated = base.Negated;
            input.Number = base.Number;
            return input;
        }

        public override Point GetConnectionPoint()
        {
            int level = base.Number + ((!(base.Parent is FunctionBlock)) ? 0 : 1);
            // Uses the same row formula as Draw and matches the left end of the drawn stub.
            return new Point(Rectangle.Left - 10, Rectangle.Top + 10 + 20 * level);
        }
    }
}
