using System;
using System.Drawing;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Properties;
using PelleRa.FBDEditor.Forms;

namespace PelleRa.FBDEditor.Classes.Drawable
{
    /// <summary>
    /// Represents output
    /// </summary>
    public class FBDOutput : Output
    {
        /// <summary>
        /// Initializes a new instance of the Output class.
        /// </summary>
        public FBDOutput()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Output class.
        /// </summary>
        /// <param name="info">information about element</param>
        /// <param name="parent">reference to function or variable which contains this element</param>
        public FBDOutput(OutputInfo info, IParent parent)
            : base(info, parent)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Output class.
        /// </summary>
        /// <param name="info">information about element</param>
        /// <param name="parent">reference to function or variable which contains this element</param>
        /// <param name="number">number of element output</param>
        public FBDOutput(OutputInfo info, IParent parent, int? number)
            : base(info, parent, number)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Output class.
        /// </summary>
        /// <param name="type">type of built-in data category</param>
        /// <param name="parent">reference to function or variable which contains this element</param>
        public FBDOutput(BuildInTypeInfo type, IParent parent)
            : base(type, parent, 0)
        {
        }

        #region IParameter

        /// <summary>
        /// Gets or sets type of output
        /// </summary>
        public override BuildInTypeInfo Type
        {
            // When the parent is a variable, the type always comes from that variable. It is
            // copied into _type on every read, so a value set through the setter is replaced on
            // the next get.
            get
            {
                if (Parent is Variable)
                {
                    this._type = ((Variable)Parent).Type;
                }

                return this._type;
            }

            set
            {
                this._type = value;
            }
        }

        #endregion

        #region IDrawable

        /// <summary>
        /// Gets or sets output rectangle
        /// </summary>
        public override Rectangle Rectangle
        {
            get
            {
                // For a function block the first 20 units of the parent are left out. Output rows
                // are measured from Parent.Y + 20.
                if (Parent is FunctionBlock)
                {
                    return new Rectangle(Parent.Rectangle.X, Parent.Rectangle.Y + 20, Parent.Rectangle.Width, Parent.Rectangle.Height - 20);
                }

                return Parent.Rectangle;
            }

            // The value is ignored. The rectangle is always derived from the parent.
            set
            {
            }
        }

        /// <summary>
        /// Draws element on panel
        /// </summary>
        /// <param name="graphics">instance of the Graphics representing panel for drawing</param>
        /// <param name="scale">scale for drawing</param>
        /// <param name="mode">mode of drawing</param>
        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            // Row index of this output. Rows are 20 units apart. Function block outputs are moved
            // down one more row on top of the 20 units already skipped by Rectangle. For example,
            // Number 0 on a block lands at Parent.Y + 20 + 10 + 20 = Parent.Y + 50.
            int iterator = this.Number + ((Parent is FunctionBlock) ? 1 : 0);

            var font = global::PelleRa.GraphicEditor.Properties.Settings.Default.FontRegular;
            SizeF size = graphics.MeasureString(this.Name, font);

            // The stub runs from Right + 1 to Right + 10 at mid-row (Top + 10). It is computed in
            // unscaled units and scaled last. It must match GetConnectionPoint.
            PointF P1 = new PointF(this.Rectangle.Right + 1, this.Rectangle.Top + 10 + 20 * iterator).WithScale(scale);
            PointF P2 = new PointF(this.Rectangle.Right + 10, this.Rectangle.Top + 10 + 20 * iterator).WithScale(scale);
            Pen pen = IsSelected ? Pens.Red : Pens.Black;

            var form = PelleRaBridge.GetActiveFormWithFBDDiagram();
            // The type colour is used only when highlighting is on and styles are loaded. Type
            // is checked as a key of TypesStyles first, because the dictionary indexer throws
            // KeyNotFoundException for a missing key.
            if (form != null && form.HighlightTypes && form.Profile.TypesStyles.Count > 0 && form.Profile.TypesStyles.ContainsKey(Type))
            {
                pen = new Pen(form.Profile.TypesStyles[Type].Color);
            }            

            graphics.DrawLine(pen, P1, P2);
            // Names are drawn right-aligned, 2 units inside the right edge. They are not drawn for
            // outputs of a Function. The width is measured with the unscaled font because the
            // position is scaled afterwards.
            if (!string.IsNullOrEmpty(this.Name) && !(Parent is Function))
            {
                PointF nameP = new PointF(this.Rectangle.Right - 2 - size.Width, this.Rectangle.Top + 3 + 20 * iterator);
                graphics.DrawString(this.Name, font.WithScale(scale), Brushes.Black, nameP.WithScale(scale));
            }

            if (this.Negated)
            {
                // The 7×7 circle starts at the right edge with its top at Top + 7, so it sits on
                // the stub at Top + 10. The white fill hides the start of the line.
                Rectangle negationCircle = new Rectangle(this.Rectangle.Right, this.Rectangle.Top + 7 + 20 * iterator, 7, 7).WithScale(scale);
                graphics.FillEllipse(Brushes.White, negationCircle);
                graphics.DrawEllipse(Pens.Black, negationCircle);
            }
        }

        /// <summary>
        /// Gets connection point
        /// </summary>
        /// <returns>point with coordination on panel for drawing</returns>
        public override Point GetConnectionPoint()
        {
            // Unscaled end of the stub drawn in Draw. Any change to the row spacing or offsets
            // there must be repeated here.
            int iterator = this.Number + ((Parent is FunctionBlock) ? 1 : 0);
            return new Point(this.Rectangle.Right + 10, this.Rectangle.Top + 10 + 20 * iterator);
        }
        #endregion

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

            // The clone is registered before the parent and neighbours are cloned. They can lead
            // back to this output, and the lookup above then returns the clone instead of
            // recursing without end.
            Output output = new FBDOutput();
            clones.Add(this, output);
            output.Name = this.Name;
            output.Type = this.Type;
            output.Comment = this.Comment;
            output.IsSelected = this.IsSelected;
            output.Parent = (IParent)this.Parent.CloneElement(clones, diagram);
            output.NextElement = this.NextElement != null ? (IConnectable)this.NextElement.CloneElement(clones, diagram) : null;
            output.PreviousElement = this.PreviousElement != null ? (IConnectable)this.PreviousElement.CloneElement(clones, diagram) : null;
            output.Negated = this.Negated;
            output.Number = this.Number;
            return output;
        }
        #endregion
    }
}
