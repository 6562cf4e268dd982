/*
 * Models a junction point where lines meet: a 20 by 20 pixel square centred on a point, with four
 * connectors in fixed slots. Drawing and hit testing use only the 8 by 8 dot inset 6 pixels inside
 * that square, so GetElement never returns a connector. Cloning goes through the shared clones
 * dictionary, so each original maps to one copy. GetMapModifiers cancels the extra rows PrepareMap
 * adds above and below.
 */
using PelleRa.GraphicEditor.Classes.Algorithms;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using System.Collections.Generic;
using System.Drawing;
using PelleRa.Public;

namespace PelleRa.GraphicEditor.Classes.Diagram
{
    public class BranchPoint : IParent
    {
        public BranchPoint()
        {
            // Slot order is fixed as 0 Left, 1 Up, 2 Right, 3 Down, and both
            // GetInputOrOutputByDirection and CloneElement depend on it.
            this.InputsOrOutputs = new IConnectable[4];
            Name = "branchpoint";
            // Rectangle is still the empty default here, so PrepareRectangle yields (-10, -10, 20,
            // 20), a square centred on the origin.
            this.Rectangle = this.PrepareRectangle();
            this.InputsOrOutputs[0] = new BranchPointInputOrOutput(this, DirectionEnum.Left);
            this.InputsOrOutputs[1] = new BranchPointInputOrOutput(this, DirectionEnum.Up);
            this.InputsOrOutputs[2] = new BranchPointInputOrOutput(this, DirectionEnum.Right);
            this.InputsOrOutputs[3] = new BranchPointInputOrOutput(this, DirectionEnum.Down);
        }

        public int LocalId { get; set; }

        public string Name { get; set; }

        public bool IsSelected { get; set; }

        public bool IsInvalid { get; set; }

        public ElementContextMenu Menu { get { return null; } }

        public Rectangle Rectangle { get; set; }

        public Rectangle CollisionRectangle
        {
            get
            {
                // Extends the rectangle 20 pixels upward only; the width and bottom edge stay the
                // same.
                return new Rectangle(Rectangle.X, Rectangle.Y - 20, Rectangle.Width, Rectangle.Height + 20);
            }
        }

        public IConnectable[] InputsOrOutputs { get; private set; }

        public Rectangle PrepareRectangle()
        {
            // Treats the current X and Y as the centre and returns a 20 by 20 square around it. A
            // point at (100, 50) gives (90, 40, 20, 20).
            return new Rectangle(this.Rectangle.X - 10, this.Rectangle.Y - 10, 20, 20);
        }

        public void GetMapModifiers(out int left, out int right, out int top, out int bottom)
        {
            left = right = 0;
            // A top and bottom of 1 offset PrepareMap's extra row above and below, so the point
            // fills only its own rows. There is no horizontal widening.
            top = 1;
            bottom = 1;
        }

        public void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            // Since 6 + 8 + 6 = 20, the dot sits centred in the square; it is gray when selected
            // and black otherwise.
            Rectangle pointRectangle = new Rectangle(Rectangle.X + 6, Rectangle.Y + 6, 8, 8).WithScale(scale);
            graphics.FillEllipse(IsSelected ? Brushes.Gray : Brushes.Black, pointRectangle);
            graphics.DrawEllipse(Pens.Black, pointRectangle);
        }

        public void Deselect()
        {
            this.IsSelected = false;

            foreach (IConnectable item in InputsOrOutputs)
            {
                if (item != null)
                {
                    item.IsSelected = false;
                }
            }
        }

        public List<IDrawable> GetAllDrawableElements()
        {
            List<IDrawable> elements = new List<IDrawable>();

            foreach (IConnectable element in InputsOrOutputs)
            {
                if (element != null)
                {
                    elements.Add(element);
                }
            }

            // Connectors come first and the point last, which is the reverse of Block's order.
            elements.Add(this);
            return elements;
        }

        public IDrawable GetElement(Point point)
        {
            // The hit test uses the unscaled coordinates of the dot only. Any other spot in the
            // square returns null.
            Rectangle pointRectangle = new Rectangle(Rectangle.X + 6, Rectangle.Y + 6, 8, 8);
            if (Coordinate.IsInRectangle(point, pointRectangle))
            {
                return this;
            }

            return null;
        }

        public IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
            {
                return clones[this];
            }

            BranchPoint branchPoint = new BranchPoint();
            // The copy is registered before its connectors are cloned. Any clone call that reaches
            // this point again then gets this copy instead of making another.
            clones.Add(this, branchPoint);

            branchPoint.Rectangle = this.Rectangle;
            branchPoint.IsSelected = this.IsSelected;
            branchPoint.IsInvalid = this.IsInvalid;
            // The copy takes a fresh id from the target diagram instead of keeping the original's.
            branchPoint.LocalId = diagram.GetNextLocalId();
            branchPoint.Name = Name;
            for (int i = 0; i < 4; i++)
            {
                // Replaces the connectors the constructor created with clones of the originals.
                // The loop expects all four slots to be filled, and the cast throws if a clone has
                // another type.
                branchPoint.InputsOrOutputs[i] = (BranchPointInputOrOutput)this.InputsOrOutputs[i].CloneElement(clones, diagram);
            }

            return branchPoint;
        }

        public BranchPointInputOrOutput GetInputOrOutputByDirection(DirectionEnum direction)
        {
             switch (direction)
                {
                    case DirectionEnum.Left:
                        return (BranchPointInputOrOutput)InputsOrOutputs[0];
                    case DirectionEnum.Up:
                        return (BranchPointInputOrOutput)InputsOrOutputs[1];
                    case DirectionEnum.Right:
                        return (BranchPointInputOrOutput)InputsOrOutputs[2];
                    case DirectionEnum.Down:
                        return (BranchPointInputOrOutput)InputsOrOutputs[3];
                    default:
                        return null;
                }
        }

    }
}
