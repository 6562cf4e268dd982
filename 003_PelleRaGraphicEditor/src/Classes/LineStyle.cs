/*
 * Holds the color, dashed flag and width used to draw a line; every value stays settable after
 * construction.
 */
using System.Drawing;

namespace PelleRa.GraphicEditor.Classes
{
    public class LineStyle
    {
        public LineStyle(Color color, bool isDashed, int width)
        {
            Color = color;
            IsDashed = isDashed;
            Width = width;
        }

        public Color Color { get; set; }

        public bool IsDashed { get; set; }

        public int Width { get; set; }
    }
}
