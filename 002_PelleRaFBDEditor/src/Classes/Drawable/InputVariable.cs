/*
 * Models an input variable on the diagram: a named box that owns one output connector. The
 * constructor creates that output and lays out the box. Deselection, hit testing, element listing
 * and cloning all pass through to the output, so the box and its connector behave as one unit.
 * Cloning shares a map of copies across the diagram.
 */
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PelleRa.FBDEditor.Classes.Drawable
{
    /// <summary>
    /// Represents a Function Block input variable element
    /// </summary>
    public class InputVariable : Variable
    {
        /// <summary>
        /// New empty <see cref="InputVariable"/> object
        /// </summary>
        public InputVariable() { }

        /// <summary>
        /// New <see cref="InputVariable"/> object with a name and a output
        /// </summary>
        public InputVariable(InputInfo info)
        {
            OutputInfo outputInfo = new OutputInfo { Name = String.Empty };

            Output = new FBDOutput(outputInfo, this);
            // Spaces become underscores, so "start cmd" gives "start_cmd". A null info or an empty
            // name gives an empty name.
            Name = (info != null && !String.IsNullOrEmpty(info.Name)) ? info.Name.Replace(' ', '_') :
                                                                        String.Empty;
            Rectangle = PrepareRectangle();
        }

        #region Properties

        /// <summary>
        /// Declared with new, so code that holds this element as a Variable sees the base Output,
        /// not this one.
        /// </summary>
        public new Output Output { get; set; }

        public override Rectangle CollisionRectangle
        {
            get
            {
                Rectangle r = Rectangle;
                // The hit area reaches 10 to the left and 20 past the right edge. For X=100 and
                // Width=50 it spans 90 to 170.
                return new Rectangle(r.X - 10, Rectangle.Y, Rectangle.Width + 30, Rectangle.Height);
            }
        }

        #endregion

        #region Methods

        public override void Deselect()
        {
            base.Deselect();
            Output.IsSelected = false;
        }

        public override List<IDrawable> GetAllDrawableElements()
        {
            return new List<IDrawable> { this, Output };
        }

        public override IDrawable GetElement(Point point)
        {
            // The box wins first; a point outside it is tested against the output.
            return point.IsInRectangle(Rectangle) ? (this as IDrawable) : Output.GetElement(point);
        }

        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
                return clones[this];

            InputVariable inputvariable = new InputVariable();

            // The copy is registered before its output is cloned, so any route back to this
            // variable reuses the copy instead of cloning again.
            clones.Add(this, inputvariable);

            inputvariable.Rectangle = Rectangle;
            inputvariable.IsSelected = IsSelected;
            inputvariable.Output = (Output)Output.CloneElement(clones, diagram);
            // A clone gets a fresh local id from the diagram instead of sharing the source's id.
            inputvariable.LocalId = diagram.GetNextLocalId();
            inputvariable.Name = Name;
            inputvariable.Type = Type;

            return inputvariable;
        }

        public override void GetMapModifiers(out Int32 left, out Int32 right, out Int32 top, out Int32 bottom)
        {
            left = 0;
            right = top = bottom = 1;
        }
        #endregion       
    }
}
