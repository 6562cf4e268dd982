/*
 * Abstract base for diagram blocks. Each block owns lists of input and output connectors and a
 * pixel rectangle, and subclasses supply drawing, hit testing, cloning and the context menu.
 * Selection is cleared for the block and all its connectors together. Its map modifiers make
 * DiagramMapProvider.PrepareMap treat the block as one grid cell wider on each side.
 */
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.Public;
using System.Collections.Generic;
using System.Drawing;

namespace PelleRa.GraphicEditor.Classes.Diagram
{
    public abstract class Block : IParent
    {
        public Block()
        {
            this.Inputs = new List<Input>();
            this.Outputs = new List<Output>();
            // The default size is 150 by 100 pixels at the origin.
            this.Rectangle = new Rectangle(0, 0, 150, 100);
        }

        public List<Input> Inputs { get; set; }

        public virtual List<Output> Outputs { get; set; }

        public int ExecutionNumber { get; set; }

        public int LocalId { get; set; }

        public string Name { get; set; }

        public Rectangle Rectangle { get; set; }

        public Rectangle CollisionRectangle
        {
            get
            {
                // Pads the block by 20 pixels left and right and by 10 above and below, so the
                // default rectangle gives (-20, -10, 190, 120).
                return new Rectangle(Rectangle.X - 20, Rectangle.Y - 10, Rectangle.Width + 40, Rectangle.Height + 20);
            }
        }

        public bool IsSelected { get; set; }

        public bool IsInvalid { get; set; }

        MessageNotifier.mnType CompilationErrorIndicator { get; set; }

        public bool IsMissingImport { get; set; }

        public string Comment { get; set; }

        public abstract ElementContextMenu Menu { get; }

        public virtual bool ShowNumbers { get { return true; } }

        public abstract Rectangle PrepareRectangle();

        public abstract void Draw(Graphics graphics, double scale, DiagramModeEnum mode);

        public void Deselect()
        {
            IsSelected = false;
            Inputs.ForEach(i => { i.IsSelected = false; });
            Outputs.ForEach(o => { o.IsSelected = false; });
        }

        public abstract IDrawable GetElement(Point point);

        public List<IDrawable> GetAllDrawableElements()
        {
            List<IDrawable> elements = new List<IDrawable>();
            // The block comes first, then its inputs, then its outputs.
            elements.Add(this);
            elements.AddRange(this.Inputs.ToArray());
            elements.AddRange(this.Outputs.ToArray());

            return elements;
        }

        public abstract IDrawable CloneElement(Clones clones, GraphicDiagram diagram);

        public void GetMapModifiers(out int left, out int right, out int top, out int bottom)
        {
            // This adds one extra grid cell on the left and right. Zero top and bottom keeps the
            // extra row that PrepareMap adds above and below.
            left = right = 1;
            top = bottom = 0;
        }
    }

}
