/*
 * Makes a function block use FBD-specific menus, copies and pins. Cloning goes through the shared
 * Clones map, and each pin is built as FBDInput or FBDOutput from the block info.
 */
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
//using PelleRa.GraphicEditor.Utils;

namespace PelleRa.FBDEditor.Classes.Drawable
{
    public class FBDFunctionBlock : FunctionBlock
    {
        public FBDFunctionBlock() { }

        public FBDFunctionBlock(BlockInfo info, int executionNumber) : base(info, executionNumber)
        {

        }

        public override ElementContextMenu Menu
        {
            get { return FBDElementContextMenu.Create(this, PelleRaBridge.GetActiveFormWithFBDDiagram()); }
        }
        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            // Reusing an existing copy keeps an element that is reached twice from being cloned
            // twice.
            if (clones.ContainsKey(this))
                return clones[this];
            else
            {
                FunctionBlock fb = new FBDFunctionBlock();
                // The map entry is added before CloneFunctionBlock runs, so a lookup of this
                // element during the copy finds fb.
                clones.Add(this, fb);
                CloneFunctionBlock(fb, clones, diagram);
                return fb;
            }
        }
        protected override void PrepareInputsAndOutputs(BlockInfo info)
        {
            for (int i = 0; i < info.Inputs.Count; i++)
            {
                // Inputs and outputs are each numbered from 0 by list position. For example, three
                // inputs and two outputs get the numbers 0, 1, 2 and 0, 1.
                Inputs.Add(new FBDInput(info.Inputs[i], this, i));
            }
            for (int i = 0; i < info.Outputs.Count; i++)
            {
                Outputs.Add(new FBDOutput(info.Outputs[i], this, i));
            }
        }
    }
}
