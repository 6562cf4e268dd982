/*
 * Provides the shared body for diagram elements with an Input pin on the left and an Output pin on
 * the right, both created in the constructor and bound to this element. GetElement resolves a
 * point to the body or to one of the pins, and PrepareRectangle keeps the fixed 20x40 size
 * whatever the name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Properties;

namespace PelleRa.LDEditor.Classes.Drawable
{
    public abstract class Variable : VarConst
    {
        public override bool IsPOUInputOrOutput { get; set; }
        public override string Value { get; set; } // not applicable

        public Variable()
        {
            Rectangle = new Rectangle(0, 0, 20, 40);
            Type = new BuildInTypeInfo("BOOL");
            Output = new LDOutput(new OutputInfo {Name = String.Empty}, this);
            Input = new LDInput(new InputInfo {Name = String.Empty}, this);
        }

        public override BuildInTypeInfo Type { get; set; }
        public override int LocalId { get; set; }
        public override string Name { get; set; }
        public override Rectangle Rectangle { get; set; }
        /// <summary>
        /// The collision area extends 30 pixels left of the body and ends at its right edge.
        /// </summary>
        public override Rectangle CollisionRectangle => new Rectangle(Rectangle.X - 30, Rectangle.Y, Rectangle.Width + 30, Rectangle.Height);
        public override bool IsSelected { get; set; }
        public override bool IsInvalid { get; set; }
        public override ElementContextMenu Menu => LDElementContextMenu.Create(this, PelleRaBridge.GetActiveFormWithLDDiagram());
        public Output Output { get; set; }
        public Input Input { get; set; }

        public override void Deselect()
        {
            IsSelected = false;
            Output.IsSelected = false;
            Input.IsSelected = false;
        }

        public override List<IDrawable> GetAllDrawableElements() =>
            new List<IDrawable> { this, Output, Input };

        public override IDrawable GetElement(Point point)
        {
            if (Coordinate.IsInRectangle(point, Rectangle))
            {
                return this;
            }

            // Pin zones are 10-pixel strips just outside each side, covering only the part below Y
            // + 20; for a 20x40 body at (100, 50) the Input zone spans x 90 to 100 and y 70 to 90.
            var boundsLeft = new Rectangle(Rectangle.X - 10, Rectangle.Y + 20, 10, Rectangle.Height - 20);
            var boundsRight = new Rectangle(Rectangle.Right, Rectangle.Y + 20, 10, Rectangle.Height - 20);

            if (Coordinate.IsInRectangle(point, boundsLeft))
            {
                return Input;
            }
            if (Coordinate.IsInRectangle(point, boundsRight))
            {
                return Output;
            }

            // A point outside the body and both strips selects nothing.
            return null;
        }
        
        public override Rectangle PrepareRectangle()
        {
            var point = Rectangle;
            // Only the size is reset; the current position is kept.
            return new Rectangle(point.X, Rectangle.Y, 20, 40);
        }

        public override void GetMapModifiers(out int left, out int right, out int top, out int bottom)
        {
            left = 0;
            right = top = bottom = 1;
        }
    }
}
