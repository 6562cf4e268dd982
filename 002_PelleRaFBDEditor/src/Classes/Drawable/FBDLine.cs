/*
 * Draws connection wires whose colour and dash come from the active FBD form. Each read of Style
 * works out the input and output that the wire joins through FBDDiagram's connectivity queries. It
 * marks a type mismatch in red, and in simulation it colours BOOL wires by their current value
 * taken from the execution and the user config. Otherwise it uses the profile's type styles or
 * plain black. Draw picks one pen by precedence, stretches thick wires at their ends, and in
 * simulation writes the values of non-BOOL wires next to their end.
 */
namespace PelleRa.FBDEditor.Classes.Drawable
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Xml.Linq;
    using PelleRa.FBDEditor.Forms;
    using PelleRa.GraphicEditor.Classes;
    using PelleRa.GraphicEditor.Classes.Diagram;
    using PelleRa.GraphicEditor.Classes.ExtensionMethods;
    using PelleRa.GraphicEditor.Classes.Menu;
    using PelleRa.GraphicEditor.Properties;
    using PelleRa.SADlg;

    public class FBDLine : PelleRa.GraphicEditor.Classes.Diagram.Line
    {
        /// <summary>
        /// Computed again on every read and resets IsInvalid as a side effect, so Draw, which reads
        /// Style several times, repeats the diagram searches each time.
        /// </summary>
        public override LineStyle Style
        {
            get
            {
                FormFBDDiagram activeForm = PelleRaBridge.GetActiveFormWithFBDDiagram();
                if (activeForm != null)
                {
                    FBDDiagram diagram = activeForm.Diagram;
                    List<PelleRa.GraphicEditor.Classes.Diagram.Input> inputsList = diagram.GetInputsForConnectableElement(this);
                    // When several inputs reach this wire, only the first one found is used for
                    // the type checks.
                    PelleRa.GraphicEditor.Classes.Diagram.Input input = ((inputsList.Count > 0) ? inputsList[0] : null);
                    PelleRa.GraphicEditor.Classes.Diagram.Output output = diagram.GetOutputForConnectableElement(this);
                    IsInvalid = false;
                    // The mismatch check needs both ends. A wire with a missing end is never
                    // flagged here.
                    if (input != null && output != null && input.Type != output.Type)
                    {
                        IsInvalid = true;
                        return new LineStyle(System.Drawing.Color.Red, false, 1);
                    }
                    if (activeForm.Mode == DiagramModeEnum.SIMULATION)
                    {
                        // In simulation mode, a wire whose output is not BOOL takes no branch here
                        // and ends at the plain black style at the end of the getter.
                        if (output != null && output.Type == BuildInTypeInfo.BOOL)
                        {
                            string name2 = FBDTranslator.GetVariableNameForOutput(output);
                            ProcDCP.Variable v2 = activeForm.Execution.GetVariableByName(name2);
                            string value2 = string.Empty;
                            // A constant's output has no runtime variable to read, so the derived
                            // name itself serves as the value. A BOOL variable found in the
                            // execution takes precedence.
                            if (output.Parent is Constant)
                            {
                                value2 = name2;
                            }
                            if (v2 != null && v2.IsBOOL())
                            {
                                value2 = v2.Value;
                            }
                            // With no value known, the wire is drawn dashed in gray.
                            if (string.IsNullOrEmpty(value2))
                            {
                                return new LineStyle(System.Drawing.Color.Gray, true, 1);
                            }
                            // Only "0" and "false" in any letter case count as false; every other
                            // text counts as true. A negated output then flips the result.
                            bool falseValue = value2 == "0" || value2.ToUpper() == "FALSE";
                            if (output.Negated)
                            {
                                falseValue = !falseValue;
                            }
                            ColorConverter converter = new ColorConverter();
                            System.Drawing.Color colorTrue = (System.Drawing.Color)converter.ConvertFromInvariantString(ConfigManager.DefaultUsr.ReadConfigString("PelleRa.FBDEditor.1.LineBoolTrueColor", "Lime"));
                            System.Drawing.Color colorFalse = (System.Drawing.Color)converter.ConvertFromInvariantString(ConfigManager.DefaultUsr.ReadConfigString("PelleRa.FBDEditor.1.LineBoolFalseColor", "Black"));
                            // False wires are drawn dashed in the false colour, true wires solid
                            // in the true colour. The colours come from user config, with Lime and
                            // Black as defaults.
                            return new LineStyle(falseValue ? colorFalse : colorTrue, falseValue, 1);
                        }
                    }
                    else if (activeForm.HighlightTypes && input != null)
                    {
                        if (activeForm.Profile.TypesStyles.ContainsKey(input.Type))
                        {
                            return activeForm.Profile.TypesStyles[input.Type];
                        }
                        return new LineStyle(System.Drawing.Color.Black, false, 1);
                    }
                }
                return new LineStyle(System.Drawing.Color.Black, false, 1);
            }
        }

        public override ElementContextMenu Menu => FBDElementContextMenu.Create(this, PelleRaBridge.GetActiveFormWithFBDDiagram());

        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            FormFBDDiagram activeForm = PelleRaBridge.GetActiveFormWithFBDDiagram();
            Pen pen = new Pen(Style.Color, Style.Width);
            int x = 0;
            int y = 0;
            int x2 = 0;
            int y2 = 0;
            // Half the extra pen width: a width of 5 gives 2, and the wire is then stretched 2
            // pixels past each end along its direction so thick segments overlap at the corners.
            // The stretched points are used only by the dashed and highlight branches.
            int halfWidth = (Style.Width - 1) / 2;
            if (IsVertical)
            {
                // The sign follows the direction of the wire, so the stretch always points outward
                // from both ends.
                int verticalOffset = From.Y < To.Y ? halfWidth : (-halfWidth);
                x = From.X.WithScale(scale);
                y = From.Y.WithScale(scale) - verticalOffset;
                x2 = To.X.WithScale(scale);
                y2 = To.Y.WithScale(scale) + verticalOffset;
            }
            else
            {
                int horizontalOffset = From.X < To.X ? halfWidth : (-halfWidth);
                x = From.X.WithScale(scale) - horizontalOffset;
                y = From.Y.WithScale(scale);
                x2 = To.X.WithScale(scale) + horizontalOffset;
                y2 = To.Y.WithScale(scale);
            }
            // The order sets precedence: selected-dashed, then selected, then dashed style, then
            // type highlighting, then the plain pen.
            if (SelectedDashed)
            {
                // A light gray base is drawn under red 10-on/10-off dashes, so the gaps show gray.
                graphics.DrawLine(Pens.LightGray, From.WithScale(scale), To.WithScale(scale));
                Pen whiteDash = new Pen(System.Drawing.Color.Red);
                whiteDash.DashPattern = new float[2]
                {
                    10f,
                    10f
                };
                graphics.DrawLine(whiteDash, From.WithScale(scale), To.WithScale(scale));
            }
            else if (base.IsSelected)
            {
                graphics.DrawLine(Pens.Red, From.WithScale(scale), To.WithScale(scale));
            }
            else if (Style.IsDashed)
            {
                Pen dashedPen = new Pen(Style.Color, Style.Width)
                {
                    DashPattern = new float[2] { 3f, 3f }
                };
                graphics.DrawLine(dashedPen, new Point(x, y), new Point(x2, y2));
            }
            else if (activeForm != null && activeForm.HighlightTypes)
            {
                graphics.DrawLine(pen, new Point(x, y), new Point(x2, y2));
            }
            else
            {
                graphics.DrawLine(pen, From.WithScale(scale), To.WithScale(scale));
            }
            // Values are shown only for wires that end directly on an Input whose type isn't BOOL,
            // because BOOL wires already show their value through colour.
            if (activeForm != null && activeForm.Mode == DiagramModeEnum.SIMULATION && activeForm.Execution.ShowValues && base.NextElement is PelleRa.GraphicEditor.Classes.Diagram.Input)
            {
                PelleRa.GraphicEditor.Classes.Diagram.Input input = (PelleRa.GraphicEditor.Classes.Diagram.Input)base.NextElement;
                if (input.Type != BuildInTypeInfo.BOOL)
                {
                    string text = activeForm.TooltipProvider.GetAdditionalContent(this);
                    Font font = Settings.Default.FontSimulationValues;
                    SizeF size = graphics.MeasureString(text, font);
                    // The label is placed so that its bottom-right corner sits on the wire's end.
                    // It is measured with the unscaled font and scaled afterwards.
                    float textX = To.X - size.Width;
                    float textY = To.Y - size.Height;
                    RectangleF boxRect = new RectangleF(textX, textY, size.Width, size.Height);
                    graphics.FillRectangle(Brushes.White, boxRect.WithScale(scale));
                    graphics.DrawString(text, font.WithScale(scale), Brushes.Black, textX.WithScale(scale), textY.WithScale(scale));
                }
            }
        }

        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
            {
                return clones[this];
            }
            PelleRa.GraphicEditor.Classes.Diagram.Line line = new FBDLine();
            // Registered first so that cloning the neighbours, which may lead back to this wire,
            // gets this copy. From and To are copied as they are.
            clones.Add(this, line);
            line.From = base.From;
            line.To = base.To;
            line.IsSelected = base.IsSelected;
            line.NextElement = base.NextElement != null ? (IConnectable)((IDrawable)base.NextElement).CloneElement(clones, diagram) : null;
            line.PreviousElement = base.PreviousElement != null ? (IConnectable)((IDrawable)base.PreviousElement).CloneElement(clones, diagram) : null;
            return line;
        }
    }
}
