/*
 * Makes a diagram function use FBD-specific objects for its context menu, its copies and its pins,
 * on top of the shared Function behaviour. The constructors only pass their arguments to the base
 * class. CloneElement copies through a shared Clones map. The PrepareOutput and PrepareInput
 * overrides supply FBDOutput and FBDInput objects in place of the base pin types.
 */
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Forms;
//using PelleRa.GraphicEditor.Utils;

namespace PelleRa.FBDEditor.Classes.Drawable
{
    public class FBDFunction : Function
    {
        public FBDFunction() { }

        public FBDFunction(FunctionInfo info, int executionNumber) : base(info, executionNumber)
        { }

        public FBDFunction(FunctionsInfo info, int executionNumber) : base(info, executionNumber) { }

        public FBDFunction(FunctionsInfo info, int executionNumber, string vmcode) : base(info, executionNumber, vmcode)
        { }



        public override ElementContextMenu Menu
        {
            // A new menu is built on each read, tied to whichever form with an FBD diagram the
            // bridge reports as active.
            get { return FBDElementContextMenu.Create(this, PelleRaBridge.GetActiveFormWithFBDDiagram()); }
        }
        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            // Returning the stored copy means an element reached twice during one diagram copy
            // yields a single clone.
            if (clones.ContainsKey(this))
                return clones[this];
            else
            {
                Function fb = new FBDFunction();
                // Registering the copy before CloneFunction runs means any lookup of this element
                // during the copy already finds fb.
                clones.Add(this, fb);
                CloneFunction(fb, clones, diagram);
                return fb;
            }
        }
        protected override Output PrepareOutput(FunctionInfo returnType, Function function)
        {
            // Only the Return part of the function info is passed to the output.
            return new FBDOutput(returnType.Return, function);
        }
        protected override Input PrepareInput(string name, BuildInTypeInfo type, string comment, Function function, int inputsCount)
        {
            return new FBDInput(name, type, comment, function, inputsCount);
        }

        protected override Input PrepareInput(ArgumentInfo argumentInfo, Function function, int number)
        {
            return new FBDInput(argumentInfo, function, number);
        }
    }
}
