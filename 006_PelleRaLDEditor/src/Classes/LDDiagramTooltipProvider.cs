/*
 * Builds the extra tooltip text for a diagram element while the diagram is executing, by resolving
 * which variable the element carries and returning that variable's current display value from the
 * execution. If the element has no variable of its own, the code follows its connections to an
 * output or branch point. Lines fed by a constant whose name starts with "cnstvar" show the
 * constant name, unless the ShowConstantLineValues setting is off. A line with no previous element
 * shows "TRUE". In every other mode, and for every element that is not connectable, the result is
 * an empty string.
 */
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Properties;
using PelleRa.LDEditor.Classes.Drawable;
using ProcDCP;
using System;

namespace PelleRa.LDEditor.Classes
{
    public class LDDiagramTooltipProvider : DiagramTooltipProvider
    {
        public LDDiagramTooltipProvider(FormDiagram form) : base(form) { }


        public override string GetAdditionalContent(IDrawable element)
        {
            if (_form.Mode == DiagramModeEnum.Execute && element is IConnectable)
            {
                // Retrieve the variable name
                string variableName;
                IConnectable connectableElement = (IConnectable)element;

                variableName = LDTranslator.GetVariableNameForElement(connectableElement);
                // An empty name means the element itself is not bound to a variable.
                if (String.IsNullOrEmpty(variableName))
                {
                    // Perhaps it's connected to an output directly, search for it
                    IConnectable connectedOutput = this._form.Diagram.GetOutputOrBranchPointForConnectableElement(connectableElement);
                    // An output or branch point is tried first, and a plain output only when that
                    // search finds nothing.
                    if (connectedOutput == null)
                        connectedOutput = this._form.Diagram.GetOutputForConnectableElement(connectableElement);
   
                    variableName = LDTranslator.GetVariableNameForElement(connectedOutput);
                    // Constant lines return the resolved name itself, not a runtime value.
                    if (connectedOutput is Output && ((Output)connectedOutput).Parent is Classes.Drawable.Constant && ((Output)connectedOutput).Parent.Name.StartsWith("cnstvar"))
                    {
                        if (!(Settings.Default.ShowConstantLineValues)) return string.Empty;
                        return variableName;
                    }
                    // A line that ends without a next element takes the name of the output's
                    // parent element; a line with no previous element starts at the rail and is
                    // always TRUE.
                    if (connectableElement is Line && ((Line)connectableElement).NextElement == null && connectedOutput is Output && ((Output)connectedOutput).Parent != null)
                        variableName = ((Output)connectedOutput).Parent.Name;
                    else if (connectableElement is Line && ((Line)connectableElement).PreviousElement == null)
                        return "TRUE";
                }

                ProcDCP.Variable v = this._form.Execution.GetVariableByName(variableName);
                if (v == null) 
                    v = this._form.Execution.GetVariableByName(variableName);

                // An unknown name falls through to the empty result.
                if (v != null)
                {
                    return v.DisplayValue;
                }
            }
            return string.Empty;
        }
    }


}
