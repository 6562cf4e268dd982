/*
 * Resolves the PLC variable tied to a diagram element and returns its current display value as
 * extra tooltip text, or an empty string when nothing resolves.
 */
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Properties;
using PelleRa.FBDEditor.Classes.Drawable;

namespace PelleRa.FBDEditor.Classes
{
    public class FBDDiagramTooltipProvider : DiagramTooltipProvider
    {
        public FBDDiagramTooltipProvider(FormDiagram form) : base(form) { }

        public override string GetAdditionalContent(IDrawable element)
        {
            // Values appear only in online editing mode.
            if (_form.Mode != DiagramModeEnum.OnlineEditing)
                return string.Empty;

            if (!(element is IConnectable))
                return string.Empty;

            var connectable = (IConnectable)element;
            string variableName = FBDTranslator.GetVariableNameForElement(element as IConnectable);

            // Without a name of its own, the element takes the name from the output that drives
            // it.
            if (string.IsNullOrEmpty(variableName))
            {
                var output = _form.Diagram.GetOutputForConnectableElement(connectable);
                variableName = FBDTranslator.GetVariableNameForOutput(output);

                // For a negated output, the name comes instead from the parent of the element's
                // input, when that resolves to an Input.
                if (output != null && output.Negated)
                {
                    var branchPoint = _form.Diagram.GetInputOrBranchPointForConnectableElement(connectable);
                    if (branchPoint is Input)
                        variableName = (branchPoint as Input).Parent.Name;
                }

                if (output == null)
                    return string.Empty;

                // Constant lines skip the lookup and show the resolved name itself, only while the
                // ShowConstantLineValues setting is on.
                if (output.Parent is Constant)
                {
                    if (!Settings.Default.ShowConstantLineValues)
                        return string.Empty;

                    return variableName;
                }
            }

            // Identify variable in plc program
            var variable = _form.Execution.GetVariableByName(variableName);
            if (variable == null)
                variable = _form.Execution.GetVariableByName(variableName);

            // Unmatched names give empty text.
            if (variable != null)
                return variable.DisplayValue;

            return string.Empty;
        }
    }
}
