/*
 * Represents a ladder-diagram coil built on Variable, which supplies the 20x40 body, the BOOL type
 * and the Input and Output pins. Draw paints the name centred above the body and the two coil
 * curves, then adds a diagonal stroke or a one-letter marker chosen by CoilType. CloneElement
 * copies the coil and its pins through a shared Clones map.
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
    public class Coil : Variable
    {
        public Coil()
        {
            CoilType = CoilEnum.Coil;
        }

        public Coil(OutputInfo info)
        {
            // Spaces become underscores, so "Motor On" is stored as "Motor_On"; a null info or an
            // empty name gives an empty string.
            Name = info != null && !String.IsNullOrEmpty(info.Name) ? info.Name.Replace(' ', '_') : String.Empty;
            Rectangle = PrepareRectangle();
            CoilType = CoilEnum.Coil;
        }

        public CoilEnum CoilType { get; set; }

        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            var font = IsPOUInputOrOutput ? Settings.Default.FontBold : Settings.Default.FontRegular;
            SizeF size = graphics.MeasureString(Name, font);
            // The cast applies to the difference before halving, so with width 20 and a name 60
            // wide x is Rectangle.X - 20 and the label overhangs both sides.
            int x = Rectangle.X + (int)(Rectangle.Width - size.Width)/2;
            var nameRect = new Rectangle(x - 2, Rectangle.Y + 1, (int)size.Width + 4, 18);
            graphics.FillRectangle(Brushes.White, nameRect.WithScale(scale));

            var pen = IsInvalid ? Pens.Red : Pens.Black;
            var arc = new Rectangle(Rectangle.X, Rectangle.Y + 15, 20, 30);
            // The ellipse is drawn first, and this centred white strip, 10 wide, then erases its
            // middle so only the left and right curves remain.
            var fill = new Rectangle(Rectangle.X + 5, Rectangle.Y + 10, 10, 40);
            graphics.DrawEllipse(pen, arc.WithScale(scale));
            graphics.FillRectangle(Brushes.White, fill.WithScale(scale));
            if (IsSelected)
            {
                graphics.FillEllipse(Brushes.LightGray, arc.WithScale(scale));
            }
            
            graphics.DrawString(Name, font.WithScale(scale), Brushes.Black, new PointF(x, Rectangle.Y + 3).WithScale(scale));

            if (CoilType == CoilEnum.NegatedCoil)
            {
                // With the default height Bottom is Rectangle.Y + 40, so the stroke runs from the
                // lower left of the strip up to its upper right.
                graphics.DrawLine(pen, new Point(Rectangle.X + 5, Rectangle.Bottom).WithScale(scale), new Point(Rectangle.X + 15, Rectangle.Y + 20).WithScale(scale));
            }
            else if (CoilType != CoilEnum.Coil)
            {
                string symbol = String.Empty;
                switch (CoilType)
                {
                    case CoilEnum.SetCoil:
                        symbol = "S";
                        break;
                    case CoilEnum.ResetCoil:
                        symbol = "R";
                        break;
                    case CoilEnum.PositiveTransitionSensingCoil:
                        symbol = "P";
                        break;
                    case CoilEnum.NegativeTransitionSensingCoil:
                        symbol = "N";
                        break;
                }

                var symbolSize = graphics.MeasureString(symbol, Settings.Default.FontRegular);
                // The letter is measured with the unscaled font and centred in a 20x20 cell
                // starting 20 below the top; only the final point is scaled. CoilType values
                // missing from the switch draw an empty string.
                float offsetX = (20f - symbolSize.Width)/2;
                float offsetY = (20f - symbolSize.Height)/2;
                var textPoint = new PointF(Rectangle.X + offsetX, Rectangle.Y + 20 + offsetY);
                graphics.DrawString(symbol, Settings.Default.FontRegular.WithScale(scale), Brushes.Black, textPoint.WithScale(scale));
            }
        }
        
        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
            {
                return clones[this];
            }

            var clone = new Coil();
            // The clone is registered before its pins are copied, so any reference back to this
            // coil resolves to the same clone instead of recursing.
            clones.Add(this, clone)  ;
            clone.Rectangle = Rectangle;
            clone.IsSelected = IsSelected;
            clone.Output = (Output)Output.CloneElement(clones, diagram);
            clone.Input = (Input)Input.CloneElement(clones, diagram);
            // The copy takes a fresh id from the target diagram instead of reusing LocalId.
            clone.LocalId = diagram.GetNextLocalId();
            clone.Name = Name;
            clone.Type = Type;
            clone.CoilType = CoilType;

            return clone;
        }
    }
}
