/*
 * Builds and shows hover tooltips for the inputs and outputs of diagram elements on a FormDiagram,
 * and hides the tooltip for non-connectable elements. ShowForElement collects the connector's name
 * and type, the types its parent function's versions allow, any default value and
 * subclass-supplied text, then calls ShowTooltip. LastElement and LastContent record what is on
 * screen; HideTooltip clears them so the next hover shows again.
 */
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Resources;
using System;

namespace PelleRa.GraphicEditor.Classes
{
    public class DiagramTooltipProvider
    {
        protected FormDiagram _form;

        public DiagramTooltipProvider(FormDiagram form)
        {
            _form = form;
        }

        public IDrawable LastElement { get; set; }

        public String LastContent { get; set; }

        public virtual void ShowForElement(IDrawable element)
        {
            // Null and non-connectable elements hide the tooltip. A connectable that is neither
            // Input nor Output keeps an empty name and type, so only additional content can show
            // for it.
            if (element is IConnectable)
            {
                String name = String.Empty;
                String type = String.Empty;

                if (element is Input)
                {
                    name = ((Input)element).Name;
                    type = ((Input)element).Type.ToString();
                }
                else if (element is Output)
                {
                    name = ((Output)element).Name;
                    type = ((Output)element).Type.ToString();
                }

                String content = String.Empty;

                if (element is Input)
                {
                    content = PrepareFunctionVersionsStringForInput((Input)element);
                }
                else if (element is Output)
                {
                    content = PrepareFunctionVersionsStringForOutput((Output)element);
                }

                // Simulation mode discards the versions list and shows the bare type, with no
                // default value and no title.
                if (_form.Mode == DiagramModeEnum.Simulation)
                {
                    content = type;
                }
                else if (!String.IsNullOrEmpty(content))
                {
                    // For type Int and versions "Int, Real" this gives two lines: the Type label
                    // with Int, then the PossibleTypes label with "Int, Real".
                    content = String.Format("{0}: {1}{2}{3}: {4}", Strings.Type, type, Environment.NewLine, Strings.PossibleTypes, content);
                }
                else if (!String.IsNullOrEmpty(type))
                {
                    content = String.Format("{0}: {1}", Strings.Type, type);
                }

                if (_form.Mode != DiagramModeEnum.Simulation && element is Input && !String.IsNullOrEmpty(((Input)element).DefaultValue))
                {
                    Input i = (Input)element;
                    content += String.Format("{0}{1}: {2}", Environment.NewLine, Strings.DefaultValue, i.DefaultValue);
                }

                String additionalContent = GetAdditionalContent(element);
                if (!String.IsNullOrEmpty(additionalContent))
                {
                    content += String.Format("{0}{1}", !String.IsNullOrEmpty(content) ? Environment.NewLine : String.Empty, additionalContent);
                }

                // Skips re-showing when both element and text match the last shown pair, so
                // repeated calls over the same connector do not reset the tooltip. Empty content
                // leaves any current tooltip as it is.
                if (!String.IsNullOrEmpty(content) && (LastElement != element || LastContent != content))
                {
                    ShowTooltip(element, name, content);
                }
            }
            else
            {
                HideTooltip();
            }
        }

        /// <summary>
        /// Extension point for subclasses; its text goes on a new line after the rest, and an empty
        /// result adds nothing.
        /// </summary>
        public virtual String GetAdditionalContent(IDrawable element)
        {
            return String.Empty;
        }

        protected void ShowTooltip(IDrawable element, String name, String content)
        {
            _form.ToolTip.Active = true;
            // Uses the largest delay so the tooltip stays up while hovering; HideTooltip sets it
            // back to zero.
            _form.ToolTip.AutoPopDelay = int.MaxValue;
            _form.ToolTip.ToolTipTitle = _form.Mode == DiagramModeEnum.Simulation ? String.Empty : name;
            // SetToolTip runs through Invoke, on the thread that owns the form.
            _form.Invoke(new FormDiagram.SetTooltipDelegate(() => {
                _form.ToolTip.SetToolTip(_form.DrawingPanel, content);
            }));

            LastElement = element;
            LastContent = content;
        }

        protected void HideTooltip()
        {
            _form.ToolTip.AutoPopDelay = 0;
            _form.ToolTip.Active = false;
            LastElement = null;
            LastContent = null;
        }

        protected virtual String PrepareFunctionVersionsStringForInput(Input element)
        {
            String content = String.Empty;
            Input data = element;
            if (data.Parent is Function)
            {
                Function parent = (Function)data.Parent;
                if (parent.Versions != null)
                {
                    String lastArgType = String.Empty;
                    String currentArgType;

                    foreach (FunctionInfo func in parent.Versions)
                    {
                        // An input numbered past a version's argument count reads that version's
                        // last argument, e.g. Number 3 with two args reads Args[1].
                        int index = data.Number < func.Args.Count ? data.Number : func.Args.Count - 1;
                        currentArgType = func.Args[index].Type.ToString();
                        // Only consecutive repeats are dropped: versions typed Int, Int, Real, Int
                        // give "Int, Real, Int".
                        if (lastArgType != currentArgType)
                        {
                            content += String.Format("{0}, ", currentArgType);
                        }
                        lastArgType = currentArgType;
                    }
                }
                // Removes the trailing ", ": Trim drops the space, then the comma.
                content = content.Trim().Trim(new char[] { ',' });
            }
            return content;
        }

        protected virtual String PrepareFunctionVersionsStringForOutput(Output element)
        {
            String content = String.Empty;
            Output data = element;
            if (data.Parent is Function)
            {
                Function parent = (Function)data.Parent;
                if (parent.Versions != null)
                {
                    // Lists every version's return type in order, keeping repeats.
                    parent.Versions.ForEach(v =>
                    {
                        content += String.Format("{0}, ", v.Return.ToString());
                    });
                }
                content = content.Trim().Trim(new char[] { ',' });
            }
            return content;
        }
    }
}
