/*
 * An output element for ladder diagrams: a one-line box showing its name, with one Input connector
 * attached, typed BOOL by default. Its width follows the measured name text. Hit testing checks
 * the box first and then hands the point to the Input. Deselection, drawing lists and cloning all
 * cover both the box and the Input. Cloning goes through the shared clones map, so the Input and
 * any element that refers to it end up pointing at the same copy. The parameterless constructor
 * leaves Input unset; the drag-and-drop constructor or CloneElement assigns it.
 */
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Properties;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PelleRa.LDEditor.Classes.Drawable
{
    public class OutputVariable : VarConst
    {
        public override bool IsPOUInputOrOutput
        {
            get;
            set;
        }
        public override string Value
        {
            get;
            set;
        }

        public OutputVariable()
        {
            // Default box is 100 by 20 at the origin. The drag-and-drop constructor later replaces
            // it with a size measured from the name.
            Rectangle = new Rectangle(0, 0, 100, 20);
            Type = new BuildInTypeInfo("BOOL");
        }

        /// <summary>
        /// Uses for drag and drop
        /// </summary>
        /// <param name="info"></param>
        public OutputVariable(OutputInfo info)
            : this()
        {
            Input = new LDInput(new InputInfo() { Name = string.Empty }, this);
            // A null info or an empty name gives an empty name; otherwise spaces become
            // underscores, e.g. "Motor On" becomes "Motor_On".
            Name = (info != null && !string.IsNullOrEmpty(info.Name)) ? info.Name.Replace(' ', '_') : string.Empty;
            // This must run after Name is set, because the width is measured from the name text.
            Rectangle = PrepareRectangle();
        }

        #region LDVariable Members
        public override BuildInTypeInfo Type
        {
            get;
            set;
        }
        public override int LocalId
        {
            get;
            set;
        }
        public override string Name
        {
            get;
            set;
        }
        public override Rectangle Rectangle
        {
            get;
            set;
        }
        public override Rectangle CollisionRectangle
        {
            get
            {
                // Widens the hit area 20 to the left and ends 10 past the right edge. For example,
                // a box at (100, 50) sized 100x20 gives a collision area at (80, 50) sized 130x20.
                return new Rectangle(Rectangle.X - 20, Rectangle.Y, Rectangle.Width + 30, Rectangle.Height);
            }
        }
        public override bool IsSelected
        {
            get;
            set;
        }
        public override bool IsInvalid
        {
            get;
            set;
        }
        public Input Input
        {
            get;
            set;
        }
        public override ElementContextMenu Menu
        {
            get
            {
                return LDElementContextMenu.Create(this, PelleRaBridge.GetActiveFormWithLDDiagram());
            }
        }
        public override void Deselect()
        {
            IsSelected = false;
            Input.IsSelected = false;
        }
        public override List<IDrawable> GetAllDrawableElements()
        {
            return new List<IDrawable>() { this, Input };
        }
        public override IDrawable GetElement(Point point)
        {
            // The box is tested before the Input, so where the two overlap the variable itself is
            // returned.
            if (point.IsInRectangle(Rectangle))
            {
                return this;
            }
            return Input.GetElement(point);
        }
        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            graphics.FillRectangle(IsSelected ? Brushes.LightGray : Brushes.White, Rectangle.WithScale(scale));
            graphics.DrawRectangle(IsInvalid ? Pens.Red : Pens.Black, Rectangle.WithScale(scale));
            // POU inputs and outputs are drawn in the bold font; the same choice is used when
            // measuring in PrepareRectangle.
            Font font = IsPOUInputOrOutput ? Settings.Default.FontBold : Settings.Default.FontRegular;
            graphics.DrawString(Name, font.WithScale(scale), Brushes.Black, new PointF(Rectangle.X + 3, Rectangle.Y + 3).WithScale(scale));
        }
        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
            {
                return clones[this];
            }
            OutputVariable clone = new OutputVariable();
            clones.Add(this, clone);
            clone.Rectangle = Rectangle;
            clone.IsSelected = IsSelected;
            // Cloned through the same clones map, so an Input already copied elsewhere is reused
            // instead of duplicated.
            clone.Input = (Input)Input.CloneElement(clones, diagram);
            clone.LocalId = diagram.GetNextLocalId();
            clone.Name = Name;
            clone.Type = Type;
            return clone;
        }
        public override void GetMapModifiers(out int left, out int right, out int top, out int bottom)
        {
            right = 0;
            left = top = bottom = 1;
        }
        #endregion

        /// <summary>
        /// Prepares rectangle for drawing
        /// </summary>
        public override Rectangle PrepareRectangle()
        {
            int minWidth = Settings.Default.MinVariableWidth;
            Font font = IsPOUInputOrOutput ? Settings.Default.FontBold : Settings.Default.FontRegular;
            // Five pixels of padding are added to the measured text width before rounding with
            // Round(10).
            int nameWidth = TextRenderer.MeasureText(Name, font).Width + 5;
            int width = nameWidth.Round(10);
            // Keeps the current position and a fixed height of 20. Width never falls below
            // MinVariableWidth.
            return new Rectangle(Rectangle.X, Rectangle.Y, System.Math.Max(width, minWidth), 20);
        }
    }
}
