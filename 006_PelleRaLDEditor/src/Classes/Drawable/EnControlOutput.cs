/*
 * Draws an output pin labelled in a small 6-point font and clones it. Its type, bounds and
 * connection point come from LDOutput. Draw puts a stub line right of the rectangle, a
 * right-aligned label and an optional negation circle on the row picked by Number. Unlike
 * LDOutput, it trims the name, sets the label flush against the right edge with no margin, and
 * labels it even under a Function parent. CloneElement records the copy in clones before cloning
 * linked elements.
 */
using System.Drawing;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Properties;

namespace PelleRa.LDEditor.Classes.Drawable
{
    public class EnControlOutput : LDOutput
    {
        public const string GName = "ENO ";

        public EnControlOutput()
        {
        }

        public EnControlOutput(OutputInfo info, IParent parent)
            : base(info, parent)
        {
        }

        public EnControlOutput(OutputInfo info, IParent parent, int? number)
            : base(info, parent, number)
        {
        }

        /// <summary>
        /// ArgumentInfo is repacked into an OutputInfo, so this path shares the OutputInfo
        /// constructor of the base.
        /// </summary>
        public EnControlOutput(ArgumentInfo info, IParent parent, int number)
            : base(new OutputInfo { Name = info.Name, Type = info.Type, Comment = info.Comment }, parent, number)
        {
        }

        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            // For Number 1 under a Variable, con is 2, so the stub is drawn at Rectangle.Top + 50
            // before scaling.
            int con = Number + ((Parent is Variable || Parent is FunctionBlock) ? 1 : 0);

            var font = new Font(Settings.Default.FontRegular.FontFamily, 6);

            var name = Name.Trim();
            // The width is measured with the unscaled font, so it stays in the same units as
            // Rectangle until the position is scaled.
            SizeF nameFirst = graphics.MeasureString(name, font);

            // The stub spans Right+1 to Right+10, and its outer end matches
            // LDOutput.GetConnectionPoint.
            PointF outletLineStart = new PointF(Rectangle.Right + 1, (Rectangle.Top + 10) + (20 * con)).WithScale(scale);
            PointF outletLineEnd = new PointF(Rectangle.Right + 10, (Rectangle.Top + 10) + (20 * con)).WithScale(scale);
            Pen pen = IsSelected ? Pens.Red : Pens.Black;
            graphics.DrawLine(pen, outletLineStart, outletLineEnd);

            if (!string.IsNullOrEmpty(name))
            {
                // The label is right-aligned by starting it one text width left of Right; with
                // Right 200 and a width of 18, it starts at x 182.
                var nameFirstStart = new PointF(
                        Rectangle.Right - nameFirst.Width,
                        (Rectangle.Top + 3) + (20 * con));

                graphics.DrawString(
                    name,
                    font.WithScale(scale),
                    Brushes.Black,
                    nameFirstStart.WithScale(scale));
            }

            if (Negated)
            {
                // The circle starts at the right edge and covers the first 7 units of the stub.
                var negationRectangle = new Rectangle(Rectangle.Right, (Rectangle.Top + 7) + (20 * con), 7, 7).WithScale(scale);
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

            var element = new EnControlOutput();
            // Adding the element before cloning Parent and the neighbours lets any cycle back to
            // this output resolve to the same copy.
            clones.Add(this, element);

            element.Name = Name;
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
