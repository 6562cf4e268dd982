namespace PelleRa.LDEditor.Classes.Drawable
{
    using System;

#if __MonoCS__
    using Mono.Unix;
#else
    using Microsoft.Win32;
#endif
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using GraphicEditor.Classes.ExtensionMethods;
    using GraphicEditor.Classes;    
    using GraphicEditor.Classes.Diagram;
    using GraphicEditor.Classes.Menu;    
    using Properties;

    /// <summary>
    /// Represents a block, which will be placed in diagram
    /// </summary>
    public class LDFunctionBlock : FunctionBlock
    {
        public LDFunctionBlock()
            : base()
        { }

        /// <summary>
        /// Creates new instance of <see cref="LDFunctionBlock"/> class.
        /// </summary>
        /// <param name="info">Info about block taken from context menu</param>
        /// <param name="executionNumber">Execution number (from graphical diagram)</param>
        public LDFunctionBlock(BlockInfo info, int executionNumber)
            : base(info, executionNumber)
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

            FunctionBlock newBlock = new LDFunctionBlock();
            clones.Add(this, newBlock);
            this.CloneFunctionBlock(newBlock, clones, diagram);
            return newBlock;
        }

        #region IO

        protected override void PrepareInputsAndOutputs(BlockInfo info)
        {
            for (int i = 0; i < info.Inputs.Count; i++)
                Inputs.Add(new LDInput(info.Inputs[i], this, i));

            for (int i = 0; i < info.Outputs.Count; i++)
                if (i == 0 && info.Outputs[i].Name.Equals("ENO "))
                    Outputs.Add(new EnControlOutput(info.Outputs[i], this, i));
                else
                   Outputs.Add(new LDOutput(info.Outputs[i], this, i));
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
            var element = base.GetElement(point);
            if(element is EnControlOutput )
                return null;
            return element;
        }
        #endregion
    }
}
