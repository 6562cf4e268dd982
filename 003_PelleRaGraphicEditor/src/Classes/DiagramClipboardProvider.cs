/*
 * Copies, cuts and pastes selected diagram elements through a clipboard held in static properties,
 * so every instance, and so every diagram form, shares one buffer. Copy collects the selected
 * parent elements, their connectors and only those line chains whose ends both belong to the
 * selection. It stores clones of these along with the form's editor language code. Cut is Copy
 * followed by deleting the selection. Paste clones the stored set again, centres it in the visible
 * panel, adds it to the diagram and unhooks connectors that lead outside the pasted set.
 */
using System.Collections.Generic;
using System.Drawing;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Forms;

namespace PelleRa.GraphicEditor.Classes {
    public class DiagramClipboardProvider {

        /// <summary>
        /// The form supplies the diagram, cloner, drawing panel, language code and undo history
        /// that every operation here reads or changes.
        /// </summary>
        public DiagramClipboardProvider(FormDiagram form) {
            _form = form;
        }

        /// <summary>
        /// Shared by all instances; Paste does nothing while this is null, so nothing can be pasted
        /// before the first Copy.
        /// </summary>
        public static List<IDrawable> Elements { get; set; }
        /// <summary>
        /// Paste compares this with the target form's code and silently skips pasting into an
        /// editor with a different language.
        /// </summary>
        public static int SourceEditorLanguageCode { get; set; }

        public virtual void Copy() {
            SourceEditorLanguageCode = _form.EditorLanguageCode;
            List<IDrawable> elements = new List<IDrawable>();
            // Only parents (blocks and branch points) are taken from the selection; a selected
            // line is copied only if it links two copied parents.
            List<IDrawable> parents = _form.Diagram.GetSelectedElements().FindAll(e => e is IParent);
            foreach (IParent parent in parents) {
                elements.Add((IDrawable)parent);
                if (parent is BranchPoint) {
                    BranchPoint pnt = (BranchPoint)parent;
                    elements.AddRange(_form.Diagram.GetBranchPointInputs(pnt).ToArray());
                    elements.AddRange(_form.Diagram.GetBranchPointOutputs(pnt).ToArray());
                } else {
                    elements.AddRange(_form.Diagram.GetInputsForElement(parent).ToArray());
                    elements.AddRange(_form.Diagram.GetOutputsForElement(parent).ToArray());
                }
            }
            List<Line> inputLines = new List<Line>();
            // Walks every input-type connector gathered above, whether on a block or on a branch
            // point.
            foreach (IConnectable connectableItem in elements.FindAll(i => i is Input || (i is BranchPointInputOrOutput && ((BranchPointInputOrOutput)i).InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Input))) {
                IConnectable connectedOutputOrBranchPoint = _form.Diagram.GetOutputOrBranchPointForConnectableElement(connectableItem);
                // A chain is kept only when its source output or branch point is also in the
                // copied set, so lines that lead out of the selection are left behind.
                if (elements.Contains((IDrawable)connectedOutputOrBranchPoint)) {
                    Line line = connectableItem.PreviousElement as Line;
                    // Follows PreviousElement back from the input through each joined line segment
                    // until it reaches something that is not a Line.
                    while (line != null) {
                        inputLines.Add(line);
                        line = line.PreviousElement as Line;
                    }
                }
            }
            // Several inputs can reach the same segment, so the Contains check keeps each line in
            // the list once.
            foreach (Line line in inputLines) {
                if (!elements.Contains(line))
                    elements.Add(line);
            }
            // Connectors were needed only to find lines; they are taken out here so that only
            // parents and lines are passed to the cloner.
            elements.RemoveAll(e => e is BranchPointInputOrOutput);
            elements.RemoveAll(e => e is Input);
            elements.RemoveAll(e => e is Output);
            Elements = _form.Cloner.CloneElements(elements, _form.Diagram);
            // After cloning, any input-type connector in the stored set whose previous element is
            // not also stored is unhooked, so the clipboard holds no link to the live diagram.
            List<IDrawable> tempInputs = Elements.FindAll(e => (e is Input || (e is BranchPointInputOrOutput && ((BranchPointInputOrOutput)e).InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Input)) && ((IConnectable)e).PreviousElement != null);
            foreach (IConnectable input in tempInputs) {
                if (!Elements.Contains((IDrawable)input.PreviousElement))
                    input.PreviousElement = null;
            }
            List<IDrawable> tempOutputs = Elements.FindAll(e => (e is Output || (e is BranchPointInputOrOutput && ((BranchPointInputOrOutput)e).InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Output)) && ((IConnectable)e).NextElement != null);
            foreach (IConnectable output in tempOutputs) {
                if (!Elements.Contains((IDrawable)output.NextElement))
                    output.NextElement = null;
            }
        }

        public virtual void Cut() {
            Copy();
            // Copy must run first, because it reads the same selection that is deleted here.
            _form.Diagram.GetSelectedElements().ForEach(e => _form.Diagram.DeleteElement(e));
            _form.RefreshDiagram();
        }

        public virtual void Paste() {
            if (Elements != null) {
                if (_form.EditorLanguageCode == SourceEditorLanguageCode) {
                    _form.Diagram.DeselectAllElements();
                    // A fresh clone is made now and stored at the end, because the objects in
                    // Elements are added to the diagram below and cannot be pasted a second time.
                    List<IDrawable> tempElements = _form.Cloner.CloneElements(Elements, _form.Diagram);
                    Rectangle displayRectangle = _form.DrawingPanel.DisplayRectangle;
                    // Centre of the visible area in diagram coordinates, snapped to the grid; for
                    // example, a panel scrolled to DisplayRectangle.X = -200 and 800 pixels wide
                    // gives X = 200 + 400 = 600 before snapping.
                    var pnt = Coordinate.Round(-(displayRectangle.X) + (_form.DrawingPanel.Width / 2), - (_form.DrawingPanel.DisplayRectangle.Y) + (_form.DrawingPanel.Height / 2), FormDiagram.GridSize);
                    int leftMostElement = int.MaxValue, topMostElement = int.MaxValue;
                    foreach (IDrawable element in Elements) {
                        if (element.Rectangle.Top < topMostElement)
                            topMostElement = element.Rectangle.Top;
                        if (element.Rectangle.Left < leftMostElement)
                            leftMostElement = element.Rectangle.Left;
                    }
                    // The set's top-left corner is snapped too, so each shifted element keeps its
                    // offset from that corner; for example, with leftmost 120 and centre 600, an
                    // element at X 150 moves to 630.
                    leftMostElement = Coordinate.Round(leftMostElement, FormDiagram.GridSize);
                    topMostElement = Coordinate.Round(topMostElement, FormDiagram.GridSize);
                    foreach (IDrawable element in Elements) {
                        // Lines are placed by their end points and not by a rectangle, so they are
                        // shifted separately.
                        if (element is Line) {
                            var line = (Line)element;
                            line.From = new Point(pnt.X + line.From.X - leftMostElement, pnt.Y + line.From.Y - topMostElement);
                            line.To = new Point(pnt.X + line.To.X - leftMostElement, pnt.Y + line.To.Y - topMostElement);
                        } else {
                            element.Rectangle = new Rectangle(pnt.X + element.Rectangle.X - leftMostElement, pnt.Y + element.Rectangle.Y - topMostElement, element.Rectangle.Width, element.Rectangle.Height);
                        }
                    }
                    // Pasted parents get new local ids so that they do not clash with the
                    // originals already in the diagram.
                    foreach (var block in Elements.FindAll(e => e is IParent))
                        ((IParent)block).LocalId = _form.Diagram.GetNextLocalId();
                    foreach (var drawable in Elements)
                        _form.Diagram.AddElement(drawable, false);
                    // A branch point connector keeps its links only if every element it connects
                    // to belongs to a parent inside the pasted set; a connector with no
                    // connections passes, since TrueForAll is true on an empty list.
                    foreach (BranchPoint branchPoint in Elements.FindAll(e => e is BranchPoint)) {
                        foreach (IConnectable branchPointInputOrOutput in branchPoint.InputsOrOutputs) {
                            var temp = (BranchPointInputOrOutput)branchPointInputOrOutput;
                            if (temp.InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Input) {
                                var outputs = _form.Diagram.GetOutputsForConnectableElement(temp);
                                if (!outputs.TrueForAll(o => Elements.Contains((IDrawable)o.Parent))) {
                                    temp.PreviousElement = null;
                                    temp.NextElement = null;
                                }
                            } else if (temp.InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Output) {
                                var inputs = _form.Diagram.GetInputsForConnectableElement(temp);
                                if (!inputs.TrueForAll(i => Elements.Contains((IDrawable)i.Parent))) {
                                    temp.PreviousElement = null;
                                    temp.NextElement = null;
                                }
                            }
                        }
                    }
                    // Block inputs and outputs follow the same rule as branch point connectors:
                    // any link to a parent outside the pasted set clears both directions.
                    foreach (Block block in Elements.FindAll(e => e is Block)) {
                        foreach (Input input in block.Inputs) {
                            var outputs = _form.Diagram.GetOutputsForConnectableElement(input);
                            if (!outputs.TrueForAll(o => Elements.Contains((IDrawable)o.Parent))) {
                                input.PreviousElement = null;
                                input.NextElement = null;
                            }
                        }
                        foreach (Output output in block.Outputs) {
                            var inputs = _form.Diagram.GetInputsForConnectableElement(output);
                            if (!inputs.TrueForAll(i => Elements.Contains((IDrawable)i.Parent))) {
                                output.PreviousElement = null;
                                output.NextElement = null;
                            }
                        }
                    }
                    Elements = tempElements;
                    _form.RefreshDiagram();
                    // The state is saved only after the links are cleaned, so undo history records
                    // the final pasted diagram.
                    _form.OperationHistory.SaveDiagramState(_form.Diagram);
                }
            }
        }

        /// <summary>
        /// Set once by the constructor; Copy, Cut and Paste all act on this form's diagram.
        /// </summary>
        protected FormDiagram _form;
    }
}
