using System.Collections.Generic;
using System.Drawing;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;

namespace PelleRa.FBDEditor.Classes.Drawable
{
    /// <summary>
    /// Represents output variable
    /// </summary>
    public class OutputVariable : Variable
    {
        /// <summary>
        /// Initializes a new instance of the OutputVariable class.
        /// </summary>
        public OutputVariable()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OutputVariable class.
        /// </summary>
        /// <param name="info">information about OutputVariable</param>
        public OutputVariable(OutputInfo info)
        {
            // The input has an empty name and this variable as its parent.
            Input = new FBDInput(new InputInfo() { Name = string.Empty }, this);
            // Spaces become underscores. A null info or an empty name gives an empty string.
            this.Name = info != null && !string.IsNullOrEmpty(info.Name) ? info.Name.Replace(' ', '_') : string.Empty;
            this.Rectangle = this.PrepareRectangle();
        }

        /// <summary>
        /// Gets collision rectangle
        /// </summary>
        public override Rectangle CollisionRectangle
        {
            get
            {
                var rectangle = this.Rectangle;
                // The hit area is 20 units wider on the left and 10 on the right. For example, X =
                // 100 and Width = 50 gives 80..180 instead of 100..150.
                return new Rectangle(rectangle.X - 20, this.Rectangle.Y, this.Rectangle.Width + 30, this.Rectangle.Height);
            }
        }

        /// <summary>
        /// Gets or sets input of element variable 
        /// </summary>
        public Input Input { get; set; }

        /// <summary>
        /// Deselects element
        /// </summary>
        public override void Deselect()
        {
            base.Deselect();
            // The input is a separate drawable, so its selection must be cleared as well.
            this.Input.IsSelected = false;
        }

        /// <summary>
        /// Gets all drawable elements in element
        /// </summary>
        /// <returns>list of selected drawable elements</returns>
        public override List<IDrawable> GetAllDrawableElements()
        {
            return new List<IDrawable>() { this, this.Input };
        }

        /// <summary>
        /// Gets element from point
        /// </summary>
        /// <param name="point">point for check</param>
        /// <returns>element</returns>
        public override IDrawable GetElement(Point point)
        {
            // The variable's own rectangle is checked before the input's.
            if (Coordinate.IsInRectangle(point, this.Rectangle))
            {
                return this;
            }

            return this.Input.GetElement(point);
        }

        #region ICloneable

        /// <summary>
        /// Clone element
        /// </summary>
        /// <param name="clones">dictionary with cloned elements</param>
        /// <returns>cloned object</returns>
        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
            {
                return clones[this];
            }

            OutputVariable my = new OutputVariable();
            // The clone is registered before the input is cloned, because the input's parent is
            // this variable.
            clones.Add(this, my);
            my.Rectangle = this.Rectangle;
            my.IsSelected = this.IsSelected;
            my.Input = (Input)this.Input.CloneElement(clones, diagram);
            // The clone gets a new LocalId from the diagram instead of the source's id.
            my.LocalId = diagram.GetNextLocalId();
            my.Name = this.Name;
            my.Type = this.Type;
            return my;
        }
        #endregion ICloneable

        public override void GetMapModifiers(out int left, out int right, out int top, out int bottom)
        {   
            right = 0;
            left = top = bottom = 1;
        }
    }
}
