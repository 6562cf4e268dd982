/*
 * Prints a ladder diagram: each drawable element of the diagram draws itself in print mode, and
 * then the left and right power rails are drawn as vertical lines. The rail X positions come from
 * the diagram. The rails run from just below the page top down to the parent form's bitmap height,
 * and every coordinate is scaled by the same factor as the elements.
 */
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.LDEditor.Forms;
using System.Drawing;
using System.Drawing.Printing;

namespace PelleRa.LDEditor.Classes
{
    public class LDDiagramPrintintProvider : DiagramPrintingProvider
    {
        /// <summary>
        /// The form that owns the diagram; printing reads its bitmap height to know where the rails
        /// end.
        /// </summary>
        protected FormLDDiagram _parent;

        public LDDiagramPrintintProvider(FormLDDiagram parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Always prints the contents by passing true to the overload below.
        /// </summary>
        public override void PrintDiagram(PrintPageEventArgs e, GraphicDiagram diagram, float scale)
        {
            this.PrintDiagram(e, diagram, scale, true);
        }

        public override void PrintDiagram(PrintPageEventArgs e, GraphicDiagram diagram, float scale, bool printDiagram)
        {
            // When false, nothing is drawn on the page.
            if (printDiagram)
            {
                foreach (IDrawable element in diagram.GetAllDrawableElements())
                    element.Draw(e.Graphics, scale, DiagramModeEnum.Print);

                // Throws an InvalidCastException unless the diagram is an LDDiagram; the rail
                // starts 10 units below the page top.
                Point pLeft = new Point(((LDDiagram)diagram).GetLeftPowerRailX(), e.PageBounds.Top + 10);

                Point pRight;

                pRight = new Point(e.PageBounds.Width + e.PageBounds.Right - 4, _parent.ConstBitmapHeight);

                // Both ends share the same X, so this is a vertical line; only the Y of pRight is
                // used.
                e.Graphics.DrawLine(Pens.Black, pLeft.X.WithScale(scale), pLeft.Y.WithScale(scale), pLeft.X.WithScale(scale), pRight.Y.WithScale(scale));

                pLeft = new Point(((LDDiagram)diagram).GetRightPowerRailX(), e.PageBounds.Top + 10);

                e.Graphics.DrawLine(Pens.Black, pLeft.X.WithScale(scale), pLeft.Y.WithScale(scale), pLeft.X.WithScale(scale), pRight.Y.WithScale(scale));
            }
        }
    }
}
