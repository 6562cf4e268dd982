/*
 * Prints a diagram by drawing every drawable element onto the print page in Printing mode.
 * Separately, it computes the diagram's pixel bounds. GetDiagArea must run first: it stores the
 * form's bitmap size, which the bound clamping uses, and writes the result into the public _left,
 * _top, _right and _bottom fields.
 */
using PelleRa.GraphicEditor.Forms;
using PelleRa.Public;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using PelleRa.GraphicEditor.Classes.Diagram;

namespace PelleRa.GraphicEditor.Classes
{
    public class DiagramPrintingProvider
    {
        protected int _bmpWidth;
        protected int _bmpHeight;
        public int _left, _top, _right, _bottom;

        public virtual void PrintDiagram(PrintPageEventArgs e, Diagram.GraphicDiagram diagram, float scale)
        {
            // This overload always draws the diagram.
            PrintDiagram(e, diagram, scale, true);
        }

        [Obsolete]
        public static FormDiagram getCurrentFormDiagram()
        {
            // Looks through the open forms for a main window and returns its active MDI child when
            // that child is a FormDiagram. It returns null when none is found.
            foreach (Form form in Application.OpenForms)
            {
                ICPDevAppMainWindow mainWindow = form as ICPDevAppMainWindow;
                if (mainWindow != null)
                {
                    FormDiagram currentDiagram = mainWindow.GetMainForm().ActiveMdiChild as FormDiagram;

                    if (currentDiagram != null)
                    {
                        return currentDiagram;
                    }
                }
            }

            return null;
        }

        public void GetDiagArea(Diagram.GraphicDiagram diagram, FormDiagram diag)
        {
            _bmpWidth = diag.ConstBitmapWidth;
            _bmpHeight = diag.ConstBitmapHeight;
            var elements = diagram.GetAllDrawableElements();
            // A grid size of 1 keeps the bounds in pixels.
            GetSmallerPrintArea(elements, 1,  out _left, out _top, out _right, out _bottom);
        }

        public virtual void PrintDiagram(PrintPageEventArgs e, Diagram.GraphicDiagram diagram, float scale, bool printDiagram)
        {
            // When printDiagram is false, this version draws nothing.
            if (printDiagram)
            {
                foreach (Diagram.IDrawable element in diagram.GetAllDrawableElements())
                {
                    // The float scale widens to the double that Draw takes.
                    element.Draw(e.Graphics, scale, DiagramModeEnum.Printing);
                }
            }
        }

        protected virtual void GetSmallerPrintArea(System.Collections.Generic.List<Diagram.IDrawable> elements, int gridSize, out int left, out int top, out int right, out int bottom)
        {
            left = _bmpWidth - 1;
            top = _bmpHeight - 1;
            right = 0;
            bottom = 0;

            foreach (Diagram.IDrawable element in elements)
            {
                if (element.Rectangle.Left < left)
                {
                    left = element.Rectangle.Left;
                }
                if (element.Rectangle.Top < top)
                {
                    top = element.Rectangle.Top;
                }
                if (element.Rectangle.Right > right)
                {
                    right = element.Rectangle.Right;
                }
                if (element.Rectangle.Bottom > bottom)
                {
                    bottom = element.Rectangle.Bottom;
                }
            }

            // Adds a margin of five pixels. Example: with a 2000 by 1500 bitmap, elements spanning
            // x 40..600 and y 30..400 give left 35, top 25, right 605, bottom 405.
            left = left / gridSize - 5;
            top = top / gridSize - 5;
            right = right / gridSize + 5;
            bottom = bottom / gridSize + 5;

            if (left < 0)
                left = 0;
            if (right >= _bmpWidth / gridSize)
                right = _bmpWidth / gridSize - 1;
            if (top < 0)
                top = 0;
            if (bottom >= _bmpHeight / gridSize)
                bottom = _bmpHeight / gridSize - 1;
        }

    }
}
