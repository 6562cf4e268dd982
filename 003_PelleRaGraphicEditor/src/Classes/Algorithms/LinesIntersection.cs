/*
 * Intersects two integer line segments by writing each as A*x + B*y = C and solving the pair with
 * Cramer's rule, then keeps the point only if it lies strictly inside both segments.
 */
namespace PelleRa.GraphicEditor.Classes.Algorithms
{
	using System;
	using System.Drawing;

    /// <remarks>
    /// http://www.codeproject.com/Articles/417325/Line-Intersection-in-Csharp
    /// </remarks>
    public static class LinesIntersection
    {
        public static Point? GetIntersectionPoint(
            Point firstLineStart,
            Point firstLineEnd,
            Point secondLineStart,
            Point secondLineEnd)
        {
            int A1, B1, C1;
            CalculateLineEquationParameters(firstLineStart, firstLineEnd, out A1, out B1, out C1);

            int A2, B2, C2;
            CalculateLineEquationParameters(secondLineStart, secondLineEnd, out A2, out B2, out C2);

            // Compute determinant
            int determinant = A1 * B2 - A2 * B1;

            // A zero determinant means parallel or coincident lines, which give null. Example:
            // (0,5)-(10,5) gives A1=0, B1=-10, C1=-50, and (5,0)-(5,10) gives A2=10, B2=0, C2=50.
            // The determinant is then 100 and the point is (500/100, 500/100) = (5,5), with
            // integer division truncating any fraction.
            if (determinant != 0)
            {
                Point intersectionPoint = new Point(
                    (B2 * C1 - B1 * C2) / determinant,
                    (A1 * C2 - A2 * C1) / determinant);

                if (DoesIntersectionPointBelongToLineSection(intersectionPoint, firstLineStart, firstLineEnd) &&
                    DoesIntersectionPointBelongToLineSection(intersectionPoint, secondLineStart, secondLineEnd))
                {
                    return intersectionPoint;
                }
            }

            return null;
        }

        private static void CalculateLineEquationParameters(Point lineStart, Point lineEnd, out int a, out int b, out int c)
        {
            // A = (B.y - A.y);
            a = lineEnd.Y - lineStart.Y;
            
            // B = (A.x - B.x);
            b = lineStart.X - lineEnd.X;

            // C = determinant(A, B);
            c = a * lineStart.X + b * lineStart.Y;
        }

        /// <summary>
        /// Tests one axis only: Y for a vertical section and X otherwise. Both bounds are
        /// exclusive, so a point at a segment endpoint, such as two segments meeting at a corner,
        /// is not an intersection.
        /// </summary>
        private static bool DoesIntersectionPointBelongToLineSection(Point intersectionPoint, Point sectionStart, Point sectionEnd)
        {
            if (sectionStart.X == sectionEnd.X)
            {
                if (intersectionPoint.Y <= Math.Min(sectionStart.Y, sectionEnd.Y) ||
                    intersectionPoint.Y >= Math.Max(sectionStart.Y, sectionEnd.Y))
                {
                    return false;
                }
            }
            else
            {
                if (intersectionPoint.X <= Math.Min(sectionStart.X, sectionEnd.X) ||
                    intersectionPoint.X >= Math.Max(sectionStart.X, sectionEnd.X))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
