/*
 * Draws a ladder-diagram connection line whose colour and dash pattern are worked out from the
 * active LD form each time Style is read. Style finds the input and output the line joins and
 * marks the line red and invalid when their types differ. In simulation mode it maps the bound
 * boolean value to a configured solid or dashed colour. Draw applies selection and highlighting on
 * top of that style, and prints non-boolean values where the line meets an input. CloneElement
 * copies the line and its neighbours through a shared clone map.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Forms;
using System.Xml.Linq;
using PelleRa.LDEditor.Forms;
using PelleRa.SADlg;
using ProcDCP;


namespace PelleRa.LDEditor.Classes.Drawable
{
    public class LDLine : Line
    {
        public LDLine() {
            
        }
        
        #region Drawable
        /// <summary>
        /// Recomputed on every read, with a side effect: IsInvalid is cleared and possibly set
        /// again, so it reflects the latest read. Without an active LD form the result is solid
        /// black, width 1.
        /// </summary>
        public override LineStyle Style
        {

            get
            {
                FormLDDiagram form = PelleRaBridge.GetActiveFormWithLDDiagram();
                if (form != null)
                {
                    LDDiagram d = form.Diagram;

                    IConnectable fromElement = d.GetInputOrBranchPointForConnectableElement(this);
                    // Cleared before the type check so a line loses its red mark once both ends
                    // agree in type.
                    IsInvalid = false;
                    IConnectable toElement = d.GetOutputOrBranchPointForConnectableElement(this);
                    // toE stays null unless the far end is an Output, which disables the type
                    // check and the parent-name case below.
                    if (toElement == null) toElement = d.GetOutputForConnectableElement(this);
                    Output toE = toElement as Output;
                    Input fromE = fromElement as Input;
                    // Only a direct Input-to-Output pair is compared; for example, a BOOL input
                    // wired to an INT output gives a red solid line.
                    if (fromE != null && toE != null && fromE.Type != toE.Type) //obvody s ruznym typem v simulaci dle me nebudou fungovat dle ocekavani uzivatele, takze je oznacim barevne
                    {
                        IsInvalid = true;
                        return new LineStyle(Color.Red, false, 1);
                    }

                    if (form.Mode == DiagramModeEnum.Simulation)
                    {
                        string varName;
                        if (NextElement == null && toElement is Output && toE.Parent != null)
                        {
                            varName = toE.Parent.Name;
                        }
                        else if (PreviousElement == null) //"koncova linka" vstupniho konektoru
                        {
                            // A first segment with no previous element always uses the configured
                            // true colour, with the string "0, 0, 192" parsed as fallback.
                            System.Drawing.ColorConverter cc = new System.Drawing.ColorConverter();
                            Color colorF = (Color)cc.ConvertFromInvariantString(ConfigManager.DefaultUsr.ReadConfigString("PelleRa.LDEditor.1.LineBoolTrueColor", "0, 0, 192"));
                            return new LineStyle(colorF, false, 1);
                        }
                        else varName = LDTranslator.GetVariableNameForElement(toElement);
                        // An empty name means no variable maps to this line, so it is drawn grey.
                        if (varName != string.Empty)
                        {
                            ProcDCP.Variable v = form.Execution.GetVariableByName(varName);
                            string origVal = string.Empty;
                            // For a BOOL output of a Constant named "cnstvar…", the variable name
                            // itself serves as the value text; a BOOL variable found in execution
                            // overrides it.
                            if (toE != null && toE.Parent is Constant && toE.Type == BuildInTypeInfo.BOOL && toE.Parent.Name.StartsWith("cnstvar")) origVal = varName; //is "Constant anchor"
                            if (v != null && v.IsBOOL()) origVal = v.Value;
                            if (string.IsNullOrEmpty(origVal)) return new LineStyle(Color.Black, false, 1);
                            if (!string.IsNullOrEmpty(origVal))
                            {
                                // ToUpper makes the check case-insensitive: "0" or "false" give a
                                // dashed line in the false colour (default Black), anything else
                                // such as "1" a solid line in the true colour (default Lime).
                                bool isDashed = (origVal == "0" || origVal.ToUpper() == "FALSE");
                                ColorConverter cc = new ColorConverter();
                                Color colorTrue = (Color)cc.ConvertFromInvariantString(ConfigManager.DefaultUsr.ReadConfigString("PelleRa.LDEditor.1.LineBoolTrueColor", "Lime"));
                                Color colorFalse = (Color)cc.ConvertFromInvariantString(ConfigManager.DefaultUsr.ReadConfigString("PelleRa.LDEditor.1.LineBoolFalseColor", "Black"));
                                return new LineStyle(isDashed ? colorFalse : colorTrue, isDashed, 1);
                            }
                            
                        }
                        else return new LineStyle(Color.Gray, false, 1);
                    }
                }
                return new LineStyle(Color.Black, false, 1);
            }
        }

        public override ElementContextMenu Menu
        {
            get { return LDElementContextMenu.Create(this, PelleRaBridge.GetActiveFormWithLDDiagram()); }
        }

        public override Rectangle CollisionRectangle
        {
            get {
                Rectangle r = Rectangle;
                return new Rectangle(r.X, Rectangle.Y, 0, 0);
            }
        }

        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            FormLDDiagram form = PelleRaBridge.GetActiveFormWithLDDiagram();
            Pen pen = new Pen(Style.Color, (float)Style.Width);
            int x1=0, y1=0, x2=0, y2=0;
            // Integer division: width 1 or 2 gives 0, width 5 gives 2.
            int distanceFromLines = (Style.Width - 1) / 2;
            if (IsVertical)
            {
                // Endpoints move outward by f whichever way the line runs; From.Y 10, To.Y 50,
                // scale 1, width 5 give y1 8 and y2 52.
                int f = (From.Y < To.Y) ? distanceFromLines : -distanceFromLines;
                x1 = From.X.WithScale(scale);
                y1 = From.Y.WithScale(scale) - f;
                x2 = To.X.WithScale(scale);
                y2 = To.Y.WithScale(scale) + f;
            }
            else
            {
                int f = (From.X < To.X) ? distanceFromLines : -distanceFromLines;
                x1 = From.X.WithScale(scale) - f;
                y1 = From.Y.WithScale(scale);
                x2 = To.X.WithScale(scale) + f;
                y2 = To.Y.WithScale(scale);
            }
            // Branch order sets priority: dashed selection, selection, dashed style, highlighted
            // types, plain. Only the dashed-style and highlight branches use the extended
            // endpoints.
            if (SelectedDashed)
            {
                // The light grey base shows through the gaps between the red 10-pixel dashes.
                graphics.DrawLine(Pens.LightGray, From.WithScale(scale), To.WithScale(scale));
                Pen pN = new Pen(Color.Red);
                pN.DashPattern = new [] { 10.0F, 10.0F };
                graphics.DrawLine(pN, From.WithScale(scale), To.WithScale(scale));
            }
            else if (IsSelected) graphics.DrawLine(Pens.Red, From.WithScale(scale), To.WithScale(scale));
            else if (Style.IsDashed)
            {
                Pen pN = new Pen(Style.Color, (float)Style.Width);
                pN.DashPattern = new[] { 3.0F, 3.0F };
                graphics.DrawLine(pN, new Point(x1, y1), new Point(x2, y2));
            }
            else if (form != null && form.HighlightTypes)
                graphics.DrawLine(pen, new Point(x1, y1), new Point(x2, y2)); //vykreslime prehlednejsi spoje
            else graphics.DrawLine(pen, From.WithScale(scale), To.WithScale(scale));

            if (form != null)
            {
                if (form.Mode == DiagramModeEnum.Simulation && form.Execution.ShowValues)
                {
                    // Values are printed only for non-BOOL inputs, as boolean state is already
                    // shown by colour.
                    if (NextElement is Input) //pripojeny spoj na konektor vystupu
                    {
                        Input i = (Input)NextElement;
                        if (i.Type != BuildInTypeInfo.BOOL) //non-bool hodnoty v konektoru
                        {
                            string originalValue = form.TooltipProvider.GetAdditionalContent(this);
                            if (!string.IsNullOrEmpty(originalValue))
                            {
                                Font f = PelleRa.GraphicEditor.Properties.Settings.Default.FontSimulationValues;
                                SizeF size = graphics.MeasureString(originalValue, f);
                                // Places the text so its bottom-right corner sits on To; this is
                                // computed unscaled, then scaled together with the font.
                                float x = To.X - size.Width, y = To.Y - size.Height;
                                RectangleF r = new RectangleF(x, y, size.Width, size.Height);
                                graphics.FillRectangle(Brushes.White, r.WithScale(scale));
                                graphics.DrawString(originalValue, f.WithScale(scale), Brushes.Black, x.WithScale(scale), y.WithScale(scale));
                            }
                        }
                    }
                }                
            }


           

        }

      

        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            // Checking the map first lets mutually linked lines and elements resolve to one clone
            // instead of recursing endlessly.
            if (clones.ContainsKey(this)) return clones[this];
            Line clone = new LDLine();
            // Registered before the neighbours are cloned, so a neighbour that clones back to this
            // line receives this same clone.
            clones.Add(this, clone);
            clone.From = From;
            clone.To = To;
            clone.IsSelected = IsSelected;
            if (NextElement != null) clone.NextElement = (IConnectable)((IDrawable)NextElement).CloneElement(clones, diagram);
            else clone.NextElement = null;
            if (PreviousElement != null) clone.PreviousElement = (IConnectable)((IDrawable)PreviousElement).CloneElement(clones, diagram);
            else clone.PreviousElement = null;
            return clone;
        }

        #endregion
    }
}
