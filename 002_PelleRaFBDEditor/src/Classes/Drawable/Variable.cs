/*
 * An abstract diagram variable that stores its own type, name, value and box. It draws itself as a
 * labelled box scaled to the current view, and it computes a resized box from the measured width
 * of its name. The bold font marks a POU input or output in both Draw and PrepareRectangle, so the
 * size PrepareRectangle returns is measured with the same font that Draw prints in.
 */
using System.Drawing;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Properties;
using System.Windows.Forms;

namespace PelleRa.FBDEditor.Classes.Drawable 
{
    public abstract class Variable : VarConst 
	{
        public Variable() 
		{
            // The default box is 100 by 20 at the origin. PrepareRectangle later keeps the height
            // at 20 and recomputes only the width from the name.
            Rectangle = new Rectangle(0, 0, 100, 20);
            Type = new BuildInTypeInfo("BOOL");
            Value = string.Empty;
        }
		
        public override BuildInTypeInfo Type { get; set; }
        public override int LocalId { get; set; }
        public override string Name { get; set; }
        public override Rectangle Rectangle { get; set; }
        /// <summary>
        /// Returns Rectangle.Empty whatever Rectangle holds.
        /// </summary>
        public override Rectangle CollisionRectangle { get { return Rectangle.Empty; } }
        public override bool IsSelected { get; set; }
        public override bool IsInvalid { get; set; }
        public override ElementContextMenu Menu { get { return FBDElementContextMenu.Create(this, PelleRaBridge.GetActiveFormWithFBDDiagram()); } }
        public override bool IsPOUInputOrOutput { get; set; }
        public override string Value { get; set; }

        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode) 
		{
            // Fill and border use the same scaled rectangle. Selection only changes the fill
            // colour, and an invalid state only changes the border to red.
            graphics.FillRectangle(IsSelected ? Brushes.LightGray : Brushes.White, Rectangle.WithScale(scale));
            graphics.DrawRectangle(IsInvalid ? Pens.Red : Pens.Black, Rectangle.WithScale(scale));

            Font font = IsPOUInputOrOutput ? Settings.Default.FontBold : Settings.Default.FontRegular;
            // The text is placed 3 units in from the unscaled top-left corner, and that point is
            // then scaled together with the font, so the padding grows with zoom.
            graphics.DrawString(Name, font.WithScale(scale), Brushes.Black, new PointF(Rectangle.X + 3, Rectangle.Y + 3).WithScale(scale));
        }

        public override void Deselect() 
		{
            IsSelected = false;
        }

        /// <summary>
        /// Returns a new rectangle and leaves Rectangle unchanged. The caller decides whether to
        /// apply the result.
        /// </summary>
        public override Rectangle PrepareRectangle() 
		{
            int minWidth = Settings.Default.MinVariableWidth;
            Font font = IsPOUInputOrOutput ? Settings.Default.FontBold : Settings.Default.FontRegular;
            // The width is the name's measured text width plus 5, passed through Coordinate.Round
            // with 10. The larger of that and MinVariableWidth is kept, while X and Y stay and the
            // height is fixed at 20.
            int width = TextRenderer.MeasureText(Name, font).Width + 5;
            width = Coordinate.Round(width, 10);
            return new Rectangle(Rectangle.X, Rectangle.Y, (width > minWidth) ? width : minWidth, 20);
        }
    }
}
