/*
 * Extension methods that multiply drawing values by a scale factor; each composite overload scales
 * its parts through the int or float overload. A scale of exactly 1 returns the input unchanged,
 * which for Font means the same object rather than a new one.
 */
using System.Drawing;

namespace PelleRa.GraphicEditor.Classes.ExtensionMethods
{
    public static class ScaleHelper
    {
        /// <summary>
        /// The product is truncated toward zero, e.g. 15 at 1.5 gives 22 and -7 at 0.5 gives -3.
        /// </summary>
        public static int WithScale(this int valueWithoutScale, double scale)
        {
            if (scale == 1)
                return valueWithoutScale;
            return (int)(valueWithoutScale * scale);
        }

        public static float WithScale(this float valueWithoutScale, double scale)
        {
            if (scale == 1)
                return valueWithoutScale;
            return (float)(valueWithoutScale * scale);
        }

        public static Rectangle WithScale(this Rectangle rectangleWithoutScale, double scale)
        {
            if (scale == 1)
                return rectangleWithoutScale;
            // Position and size are truncated separately, so edges can drift: X 3 and Width 3 at
            // 1.5 give X 4 and Width 4, a right edge of 8 instead of 9.
            return new Rectangle(rectangleWithoutScale.X.WithScale(scale),
                                 rectangleWithoutScale.Y.WithScale(scale),
                                 rectangleWithoutScale.Width.WithScale(scale),
                                 rectangleWithoutScale.Height.WithScale(scale));
        }

        public static RectangleF WithScale(this RectangleF rectangleWithoutScale, double scale)
        {
            if (scale == 1)
                return rectangleWithoutScale;
            return new RectangleF(rectangleWithoutScale.X.WithScale(scale),
                                 rectangleWithoutScale.Y.WithScale(scale),
                                 rectangleWithoutScale.Width.WithScale(scale),
                                 rectangleWithoutScale.Height.WithScale(scale));
        }

        public static Size WithScale(this Size sizeWithoutScale, double scale)
        {
            if (scale == 1)
                return sizeWithoutScale;
            return new Size(sizeWithoutScale.Width.WithScale(scale),
                            sizeWithoutScale.Height.WithScale(scale));
        }

        public static Point WithScale(this Point pointWithoutScale, double scale)
        {
            if (scale == 1)
                return pointWithoutScale;
            return new Point(pointWithoutScale.X.WithScale(scale),
                             pointWithoutScale.Y.WithScale(scale));
        }

        public static PointF WithScale(this PointF pointWithoutScale, double scale)
        {
            if (scale == 1)
                return pointWithoutScale;
            return new PointF(pointWithoutScale.X.WithScale(scale),
                             pointWithoutScale.Y.WithScale(scale));
        }

        /// <summary>
        /// Any other scale creates a new Font, which is IDisposable; only the size changes, family
        /// and style are kept.
        /// </summary>
        public static Font WithScale(this Font fontWithoutScale, double scale)
        {
            if (scale == 1)
                return fontWithoutScale;
            return new Font(fontWithoutScale.FontFamily, fontWithoutScale.Size.WithScale(scale), fontWithoutScale.Style);
        }
    }
}
