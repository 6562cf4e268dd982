namespace PelleRa.LDEditor.Classes.Drawable
{
    using System;

#if __MonoCS__
    using Mono.Unix;
#else
    using Microsoft.Win32;
#endif
    using System.Drawing;
    using System.Windows.Forms;
    using GraphicEditor.Classes.ExtensionMethods;
    using GraphicEditor.Classes;    
    using GraphicEditor.Classes.Diagram;
    using GraphicEditor.Classes.Menu;    

    /// <summary>
    /// Represents the function, which will be placed in diagram
    /// </summary>
    public class LDFunction : Function
    {
        public LDFunction()
            : base()
        { }

        /// <summary>
        /// Creates new instance of <see cref="LDFunction"/> class.
        /// </summary>
        /// <param name="info">Info about function taken from context menu</param>
        /// <param name="executionNumber">Execution number (from graphical diagram)</param>
        public LDFunction(FunctionInfo info, int executionNumber)
            : base(info, executionNumber)
        { }

        /// <summary>
        /// Creates new instance of <see cref="LDFunction"/> class.
        /// </summary>
        /// <param name="info">Info about event input taken from context menu</param>
        /// <param name="executionNumber">Execution number (from graphical diagram)</param>
        public LDFunction(FunctionsInfo info, int executionNumber)
            : base(info, executionNumber)
        { }
        public LDFunction(FunctionsInfo info, int executionNumber, string vmcode)
            : base(info, executionNumber, vmcode)
        { }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether to show the code numbers
        /// </summary>
        public override bool ShowNumbers
        {
            get { return false; }
        }

        public override ElementContextMenu Menu
        {
            get
            {
                return LDElementContextMenu.Create(this, PelleRaBridge.GetActiveFormWithLDDiagram());
            }
        }
        #endregion

        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
                return clones[this];

            Function newFunction = new LDFunction();
            clones.Add(this, newFunction);
            this.CloneFunction(newFunction, clones, diagram);
            return newFunction;
        }

        protected override Output PrepareOutput(FunctionInfo returnType,Function function)
        {
            if (returnType.EnoOut != null)
            {
                ENOControlOutput = new EnControlOutput(returnType.EnoOut, function, 0);
            }
            return new LDOutput(returnType.Return, function, 1);
        }

        protected override Input PrepareInput(string name, BuildInTypeInfo type, string comment, Function function, int inputsCount)
        {
            return new LDInput(name, type, comment, function, inputsCount);
        }

        protected override Input PrepareInput(ArgumentInfo argumentInfo, Function function, int number)
        {
            if (number == 0)
            {
                return new EnControlInput(argumentInfo, function, number);
            }
            return new LDInput(argumentInfo, function, number);
        }
        #region Drawing


        /// <summary>
        /// Creates rectangle
        /// </summary>
        /// <returns>Rectangle that fits block</returns>
        public override Rectangle PrepareRectangle()
        {
            int height = Math.Max(20 * Math.Max(Inputs.Count, 2), 40);
            int width = Math.Max(Coordinate.Round(TextRenderer.MeasureText(
                this.TypeName, GraphicEditor.Properties.Settings.Default.FontBold).Width + 10, 10), GraphicEditor.Properties.Settings.Default.MinFunctionWidth);
            return new Rectangle(Rectangle.X, Rectangle.Y, width, height);
        }

        /// <summary>
        /// Draws an block
        /// </summary>
        /// <param name="graphics">Graphics, where block should be drawn</param>
        /// <param name="scale">The scale.</param>
        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            graphics.FillRectangle(IsSelected ? Brushes.LightGray : Brushes.White, Rectangle.WithScale(scale));
            graphics.DrawRectangle(IsInvalid ? Pens.Red : Pens.Black, Rectangle.WithScale(scale));

            Font font = fontCaption.WithScale(scale);
            var captionSize = graphics.MeasureString(TypeName, font);
            int x = (Rectangle.Width.WithScale(scale) - (int)captionSize.Width) / 2;
            int y = ((Rectangle.Height - 5).WithScale(scale) - (int)captionSize.Height) / 2;
            graphics.DrawString(TypeName, font, Brushes.Black, new PointF(Rectangle.X.WithScale(scale) + x, Rectangle.Y.WithScale(scale) + y));

            if (ShowNumbers)
            {
                SizeF sizeText = graphics.MeasureString(ExecutionNumber.ToString(), fontExecutionNumber);
                x = (Rectangle.Width - (int)sizeText.Width) / 2;
                y = (20 - (int)sizeText.Height) / 2;

                graphics.DrawString(ExecutionNumber.ToString(), fontExecutionNumber.WithScale(scale),
                    Brushes.Black, new PointF(Rectangle.Left + x, Rectangle.Bottom - 20 + y).WithScale(scale));
            }

        }
        #endregion
        #region Position

        /// <summary>
        /// Gets an element located at the specified point
        /// </summary>
        /// <param name="point">The point in diagram</param>
        /// <returns>Element located at the specified point. If there is no element at specified point, returns null</returns>
        public override IDrawable GetElement(Point point)
        {
            if (point.IsInRectangle(Rectangle))
                return this;
            var leftRectangle = new Rectangle(Rectangle.Left - 10, Rectangle.Y, 10, Rectangle.Height);
            var rightRectangle = new Rectangle(Rectangle.Right, Rectangle.Y, 10, Rectangle.Height);

            if (point.IsInRectangle(leftRectangle))
            {
                int selectedInput = (point.Y - Rectangle.Top) / 20;
                if (selectedInput < Inputs.Count)
                    return Inputs[selectedInput];
            }
            else if (point.IsInRectangle(rightRectangle))
            {
                int selectedOutput = (point.Y - Rectangle.Top -10) / 20;
                switch (selectedOutput)
                {
                    case 0:
                        return this.ENOControlOutput;

                    case 1:
                        return this.Output;
                }
            }
            return null;
        }


        #endregion
    }
}
