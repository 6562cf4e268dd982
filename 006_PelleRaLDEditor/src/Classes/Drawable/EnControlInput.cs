/*
 * Draws an input pin labelled in a small 6-point font and clones it for diagram copies. Its type,
 * bounds, connection point and hit test come from LDInput. Draw places a stub line, an optional
 * label and an optional negation circle on the row picked by Number. Unlike LDInput, it trims the
 * name and draws the label even when the parent is a Function.
 */
using System.Drawing;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Properties;

namespace PelleRa.LDEditor.Classes.Drawable
{
    public class EnControlInput : LDInput
    {
        public const string GName = "EN ";

        public EnControlInput()
        {
        }

        public EnControlInput(InputInfo info, IParent parent) : base(info, parent)
        {
        }

        public EnControlInput(InputInfo info, IParent parent, int? number) : base(info, parent, number)
        {
        }

        public EnControlInput(ArgumentInfo info, IParent parent, int number) : base(info.Name, info.Type, info.Comment, parent, number)
        {
        }

        public EnControlInput(string name, BuildInTypeInfo type, string comment, IParent parent, int number) : base(name, type, comment, parent, number)
        {
        }

        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            // Rows are 20 units apart, and Variable or FunctionBlock parents push every row down
            // by one; for Number 0 under a FunctionBlock, con is 1, so the stub sits at
            // Rectangle.Top + 30 before scaling.
            int con = Number + ((Parent is Variable || Parent is FunctionBlock) ? 1 : 0);
            // The font is built at 6 points unscaled and is only scaled when the label is drawn.
            var font = new Font(Settings.Default.FontRegular.FontFamily, 6);

            var name = Name.Trim();
            SizeF nameFirst = graphics.MeasureString(name, font);

            // The stub runs from 10 units left of the rectangle to 1 unit short of its edge, at
            // the point LDInput.GetConnectionPoint reports, so wires meet its outer end.
            PointF inletLineStart = new PointF(Rectangle.Left - 10, (Rectangle.Top + 10) + (20 * con)).WithScale(scale);
            PointF inletLineEnd = new PointF(Rectangle.Left - 1, (Rectangle.Top + 10) + (20 * con)).WithScale(scale);
            Pen pen = IsSelected ? Pens.Red : Pens.Black;
            graphics.DrawLine(pen, inletLineStart, inletLineEnd);

            if (!string.IsNullOrEmpty(name))
            {
                graphics.DrawString(
                    name,
                    font.WithScale(scale),
                    Brushes.Black,
                    new PointF(Rectangle.Left + 2, (Rectangle.Top + 3) + (20 * con)).WithScale(scale));
            }

            if (Negated)
            {
                // The 7×7 circle spans Left-7 to Left on the stub's row, and its white fill covers
                // the end of the stub.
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

            var element = new EnControlInput();
            // The clone is registered before Parent and the neighbours are cloned, so a path that
            // leads back to this input gets this element instead of recursing again.
            clones.Add(this, element);

            element.Name = Name;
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
    }
}
