/*
 * Builds a grid occupancy map of a diagram for routing lines. GetSmallerArea finds the cell bounds
 * around the elements, and PrepareMap marks each cell inside those bounds as empty, block or line.
 * The start and end coordinate methods turn connector positions into cells relative to the same
 * bounds. Pixel positions are divided by the grid size, so calls must share the same left and top
 * offsets and the same grid size. UpdateValues replaces the bitmap size and grid size that the
 * clamping and cell math depend on.
 */
using PelleRa.GraphicEditor.Classes.Algorithms;
using PelleRa.GraphicEditor.Classes.Diagram;
using System.Collections.Generic;
using System.Drawing;

namespace PelleRa.GraphicEditor.Classes
{
    public class DiagramMapProvider
    {
        protected int _bitmapWidth;
        protected int _bitmapHeight;
        protected int _gridSize;

        public DiagramMapProvider(int bitmapWidth, int bitmapHeight, int gridSize)
        {
            _bitmapWidth = bitmapWidth;
            _bitmapHeight = bitmapHeight;
            _gridSize = gridSize;
        }

        /// <summary>
        /// This method divides by the gridSize argument, while PrepareMap uses the _gridSize field.
        /// The bounds only line up when the two are equal.
        /// </summary>
        public virtual void GetSmallerArea(List<IDrawable> elements, int gridSize, out int left, out int top, out int right, out int bottom)
        {
            // Starting from the opposite corners lets the first element set every bound.
            left = _bitmapWidth - 1;
            top = _bitmapHeight - 1;
            right = 0;
            bottom = 0;

            foreach (IDrawable element in elements)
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

            // Adds a margin of five cells. Example: with grid 10, elements spanning x 120..480 and
            // y 50..300 give left 7, right 53, top 0 (clamped from -0), bottom 35.
            left = left / gridSize - 5;
            top = top / gridSize - 5;
            right = right / gridSize + 5;
            bottom = bottom / gridSize + 5;

            if (left < 0)
                left = 0;
            if (right >= _bitmapWidth / gridSize)
                right = _bitmapWidth / gridSize - 1;
            if (top < 0)
                top = 0;
            if (bottom >= _bitmapHeight / gridSize)
                bottom = _bitmapHeight / gridSize - 1;
            if (bottom < 0)
                bottom = 0;
            // Keeps the area at least one cell in size. With no elements on a 1000 by 800 bitmap
            // and grid 10, the bounds start at left 94, top 74, right 5, bottom 5, and end as the
            // single cell (94, 74).
            if (bottom < top)
                bottom = top;
            if (right < left)
                right = left;
        }

        public NodeTypeEnum[][] PrepareMap(List<IDrawable> elements, int left, int top, int right, int bottom)
        {
            // The map is indexed [x][y] and the bounds are inclusive, so left 7 to right 53 gives
            // 47 columns.
            int vectorLength = right - left + 1;
            int vectorHeight = bottom - top + 1;

            NodeTypeEnum[][] map = new NodeTypeEnum[vectorLength][];
            for (int i = 0; i < vectorLength; i++)
            {
                map[i] = new NodeTypeEnum[vectorHeight];
                for (int j = 0; j < vectorHeight; j++)
                {
                    map[i][j] = NodeTypeEnum.Empty;
                }
            }

            foreach (IDrawable element in elements)
            {
                int xLeft = 0;
                int xRight = 0;
                int yTop = 0;
                int yBottom = 0;

                if (element is IParent)
                {
                    IParent parent = (IParent)element;

                    int leftModifier, rightModifier, topModifier, bottomModifier;
                    // Example: with grid 10, area left 5 and top 2, a Block with Left 100, Right
                    // 250, Top 40, Bottom 140 covers columns 4 to 21 and rows 1 to 13. A
                    // BranchPoint's top and bottom modifiers of 1 remove the extra rows.
                    parent.GetMapModifiers(out leftModifier, out rightModifier, out topModifier, out bottomModifier);

                    // Uses _gridSize-pixel cells, matching the bounds from GetSmallerArea. Blocks
                    // widen by their modifiers, and rows gain one
                    // extra cell above and below.
                    xLeft = element.Rectangle.Left / _gridSize - leftModifier - left;
                    xRight = element.Rectangle.Right / _gridSize + rightModifier - left;
                    yTop = element.Rectangle.Top / _gridSize - 1 - top + topModifier;
                    yBottom = element.Rectangle.Bottom / _gridSize + 1 - top - bottomModifier;
                }
                else if (element is Line)
                {
                    Line line = (Line)element;

                    // Lines use their SmallerRectangle with no horizontal widening, but they still
                    // get one extra row above and below.
                    xLeft = line.SmallerRectangle.Left / _gridSize - left;
                    xRight = line.SmallerRectangle.Right / _gridSize - left;
                    yTop = line.SmallerRectangle.Top / _gridSize - 1 - top;
                    yBottom = line.SmallerRectangle.Bottom / _gridSize + 1 - top;
                }

                if (xLeft < 0)
                    xLeft = 0;
                if (xRight >= _bitmapWidth / _gridSize)
                    xRight = _bitmapWidth / _gridSize - 1;

                if (yTop < 0)
                    yTop = 0;
                if (yBottom >= _bitmapHeight / _gridSize)
                    yBottom = _bitmapHeight / _gridSize - 1;

                for (int i = xLeft; i <= xRight; i++)
                {
                    for (int j = yTop; j <= yBottom; j++)
                    {
                        // Block cells are never overwritten, so a line crossing a block leaves
                        // those cells marked Block. The i < map.Length check skips columns past
                        // the map.
                        if (i < map.Length && map[i] != null && map[i][j] != NodeTypeEnum.Block)
                        {
                            map[i][j] = element is IParent ? NodeTypeEnum.Block : NodeTypeEnum.Line;
                        }
                    }
                }
            }

            return map;
        }

        public virtual Point GetEndNodeCoordinates(IConnectable input, int left, int top)
        {
            int x = 0, y = 0;

            if (input is Line)
            {
                x = ((Line)input).From.X / _gridSize - left;
                y = ((Line)input).From.Y / _gridSize - top;
            }
            else
            {
                // A Line target is entered at its From point, and any other connector at its
                // connection point. Example: point (155, 60) with grid 10, left 7 and top 0 gives
                // cell (8, 6).
                x = input.GetConnectionPoint().X / _gridSize - left;
                y = input.GetConnectionPoint().Y / _gridSize - top;
            }

            return new Point(x, y);
        }

        public virtual Point GetStartNodeCoordinates(IConnectable output, int left, int top)
        {
            int x = 0, y = 0;

            if (output is Line)
            {
                // A Line source is left from its To point.
                x = ((Line)output).To.X / _gridSize - left;
                y = ((Line)output).To.Y / _gridSize - top;
            }
            else
            {
                x = output.GetConnectionPoint().X / _gridSize - left;
                y = output.GetConnectionPoint().Y / _gridSize - top;
            }

            return new Point(x, y);
        }

        internal void UpdateValues(int w, int h, int g)
        {
            _bitmapHeight = h;
            _bitmapWidth = w;
            _gridSize = g;
        }
    }
}
