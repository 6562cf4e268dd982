/*
 * Shows a tooltip with the ST code of a step action under the pointer and hides the tooltip for
 * any other element.
 */
using System;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Forms;
using PelleRa.SFCEditor.Classes.Drawable;
using PelleRa.Public;

namespace PelleRa.SFCEditor.Classes
{
    public class SFCDiagramTooltipProvider : DiagramTooltipProvider
    {
        public SFCDiagramTooltipProvider(FormDiagram form) : base(form)
        {

        }

        public override void ShowForElement(IDrawable element)
        {
            if (element is StepAction a)
            {
                // A null STCode is shown as empty text.
                var stCode = a.STCode ?? string.Empty;

                if (a.Language == SupportedLanguage.FBD || a.Language == SupportedLanguage.LD)
                {
                    // Code generated for FBD and LD actions is stripped of parts that are not
                    // needed for display.
                    stCode = SFCTranslator.RemoveNotRequiredSTCodeParts(stCode).Trim();
                }

                // The tooltip is refreshed only when the element or its text changes, so repeated
                // calls while hovering do not re-show it.
                if (LastElement != a || LastContent != stCode)
                {
                    ShowTooltip(a, a.Name, stCode);
                }
            }
            else
            {
                HideTooltip();
            }
        }
    }
}
