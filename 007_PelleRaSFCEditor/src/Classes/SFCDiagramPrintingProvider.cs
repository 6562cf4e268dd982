/*
 * Prints an SFC diagram across several pages, driven by repeated Print calls that share state
 * through the three fields. The first call prints the diagram itself. If any step has actions,
 * each following call prints one action on its own page or pages. FBD and LD actions are converted
 * from their XmlString into a diagram and printed as one page each. ST actions are printed as
 * numbered source text, wrapped at 80 characters, and may span several pages. When the last action
 * is done, the fields are reset so the next print job starts again from the diagram page.
 */
using PelleRa.GraphicEditor.Classes.Diagram;
using System;
using System.Collections.Generic;
using System.Drawing;
using PelleRa.SFCEditor.Classes.Drawable;
using PelleRa.Public;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Forms;
using SupportedLanguage = PelleRa.Public.SupportedLanguage;

namespace PelleRa.SFCEditor.Classes
{
    public class SFCDiagramPrintingProvider : DiagramPrintingProvider
    {
        /// <summary>
        /// True while the next page is the diagram page; after that, pages come from the actions.
        /// </summary>
        private bool _sfcPagePrinting = true;
        /// <summary>
        /// Index into the action list rebuilt on each call; it selects the action printed on the
        /// current page.
        /// </summary>
        private int _actionIndex = 0;
        /// <summary>
        /// First wrapped ST line of the current action still to be printed when its code spills
        /// over to another page.
        /// </summary>
        private int _printFromLine = 0;

        public override void Print(System.Drawing.Printing.PrintPageEventArgs e, GraphicDiagram diagram, string projectName)
        {
            // The list is rebuilt on every call. Sorting the steps by LocalId keeps the action
            // order, and so _actionIndex, the same from one page to the next.
            var actions = new List<StepAction>();
            var steps = diagram.GetElements<Step>();
            steps.Sort((a, b) => a.LocalId.CompareTo(b.LocalId));
            steps.ForEach(s => actions.AddRange(s.Actions));

            if (_sfcPagePrinting)
            {
                base.Print(e, diagram, projectName);
                // With no actions the flag stays true and the job ends after this single page.
                _sfcPagePrinting = actions.Count == 0;
                e.HasMorePages = actions.Count > 0;
            }
            else
            {
                var diagramProvider = new DiagramPrintingProvider();
                var action = actions[_actionIndex];

                switch (action.Language)
                {
                    case SupportedLanguage.FBD:
                        var fbdConverter = new FBDEditor.Classes.FBDConverter();
                        var fbdDiagram = fbdConverter.ToDiagram(action.XmlString);
                        diagramProvider.Print(e, fbdDiagram, projectName);
                        break;
                    case SupportedLanguage.LD:
                        var ldConverter = new FBDEditor.Classes.FBDConverter();
                        var ldDiagram = ldConverter.ToDiagram(action.XmlString);
                        diagramProvider.Print(e, ldDiagram, projectName);
                        break;
                    case SupportedLanguage.ST:
                    default:
                        // Lines are split only on "\r\n"; each source line is then wrapped into
                        // 80-character pieces, and every piece except the last ends with the "↙"
                        // marker.
                        string[] lines = action.STCode.Split(new[] { "\r\n" }, StringSplitOptions.None);
                        var allLines = new List<string>();
                        foreach (var line in lines)
                        {
                            allLines.AddRange(DivideString(line, 80, "↙"));
                        }

                        var font = new Font(FontFamily.GenericMonospace, 10);

                        diagramProvider.Print(e, diagram, projectName, false);
                        for (int i = _printFromLine; i < allLines.Count; i++)
                        {
                            // Lines are placed 15 units apart, starting below three top margins,
                            // counted from the first line on this page.
                            int y = marginTop * 3 + (15 * (i - _printFromLine));
                            // The line number counts earlier pieces that do not end with the
                            // marker, plus one. For pieces A↙, B, C, the piece C gets 1 + 1 =
                            // 0002.
                            int num = allLines.GetRange(0, i).FindAll(l => !l.EndsWith("↙")).Count + 1;
                            string line = string.Format("{0:D4}: {1}", num, allLines[i]);

                            // A wrapped continuation is indented instead of numbered.
                            if (i > 0 && allLines[i - 1].EndsWith("↙"))
                            {
                                line = string.Format("      {0}", allLines[i]);
                            }

                            e.Graphics.DrawString(line, font, Brushes.Black, 40, y);
                            // The check runs after drawing, so the line that crosses the limit is
                            // still printed and the next page resumes at the following line.
                            if (y > e.PageBounds.Height - 2 * marginTop - 2 * marginBottom)
                            {
                                _printFromLine = i + 1;
                                e.HasMorePages = true;
                                return;
                            }
                        }
                        _printFromLine = 0;
                        break;
                }

                // The post-increment compares the old index. With 3 actions, indexes 0 and 1
                // request another page, and index 2 ends the job.
                e.HasMorePages = (_actionIndex++) < actions.Count - 1;

                if (!e.HasMorePages)
                {
                    _actionIndex = 0;
                    _printFromLine = 0;
                    _sfcPagePrinting = true;
                }
            }
        }

        /// <summary>
        /// Recursively cuts text into partLength pieces and appends newLineString to every piece
        /// except the last. For 170 characters and a length of 80, the pieces are 80+marker,
        /// 80+marker, and 10. An empty string yields one empty piece.
        /// </summary>
        private string[] DivideString(string text, int partLength, string newLineString)
        {
            var list = new List<string>();
            if (text.Length > partLength)
            {
                list.Add(text.Substring(0, partLength) + newLineString);
                list.AddRange(DivideString(text.Substring(partLength), partLength, newLineString));
            }
            else
            {
                list.Add(text);
            }

            return list.ToArray();
        }
    }
}
