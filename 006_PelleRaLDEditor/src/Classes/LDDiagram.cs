/*
 * Ladder-diagram behaviour layered on the general graphic diagram: deleting elements and bridging
 * the rung across them, finding lines at the left and right power rails, routing new lines over a
 * grid with A*, and checking which function variant fits the connected types. Deletion runs in two
 * phases: a bridging line is worked out from the element's neighbours, then the element's own
 * lines are removed, and only then is the bridge added and linked. Several methods read the right
 * power rail position from the active ladder form and fall back to 300 when none is open. The left
 * rail sits at a fixed X of 10.
 */
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Algorithms;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Interfaces;
using PelleRa.LDEditor.Classes.Drawable;
using PelleRa.LDEditor.Forms;
using PelleRa.SADlg;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Path = PelleRa.GraphicEditor.Classes.Algorithms.Path;

namespace PelleRa.LDEditor.Classes
{
    public class LDDiagram : GraphicDiagram
    {
        public LDDiagram() : base() { }

        public LDDiagram(FileInfo file) : base(file) { }

        public override int GetNextLocalId()
        {
            // Offsets the base id by two, so a base result of 5 is returned as 7.
            return base.GetNextLocalId() + 2;
        }

        public override void DeleteElements(List<IDrawable> elements)
        {
            // Each element goes through DeleteElement on its own, so connections are repaired and
            // function types recomputed once per deleted element.
            elements.ForEach(e => DeleteElement(e));
        }

        public override void DeleteElement(IDrawable element)
        {
            base.DeleteElement(element);
            // Lines are repaired only after the base removal, with every connection of the element
            // dropped.
            UpdateConnectionsAfterDeletingElement(element, true);
            // Types are refreshed last, once the lines that carried them are gone.
            UpdateFunctionsInputsAndOutputsTypes();
        }

        public void UpdateConnectionsAfterDeletingElement(IDrawable element, bool deleteAllConnections)
        {
            // Collects bridging lines during the first phase and adds them only after the
            // deletions below, so those deletions cannot remove them.
            List<Line> lineParts = new List<Line>();

            // Branch points are never bridged; only their lines are removed further down.
            if (!(element is BranchPoint))
{
                List<IConnectable> inputs = new List<IConnectable>();
                List<IConnectable> outputs = new List<IConnectable>();
                inputs.AddRange(GetInputsForElement(element).ToArray());
                outputs.AddRange(GetOutputsForElement(element).ToArray());

                // Bridging needs the automatic-connections setting (default 1, meaning on) and at
                // least one input and one output on the element.
                if (ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.LDEditor.1.AutomaticConnections", 1) != 0 && Math.Min(inputs.Count, outputs.Count) > 0)
                {
                    int y0 = inputs[0].GetConnectionPoint().Y;
                    int y1 = outputs[0].GetConnectionPoint().Y;
                    // Only a straight rung is bridged: the first input and first output must sit
                    // on the same Y.
                    if (y0 == y1)
                    {
                        // The bridge runs from whatever feeds the first input to whatever the
                        // first output feeds.
                        IConnectable from = GetOutputOrBranchPointForConnectableElement(inputs[0]);
                        IConnectable to = GetInputOrBranchPointForConnectableElement(outputs[0]);

                        // When nothing is found on this side, the line starts at the left rail
                        // instead, at X 10 and the rung's Y.
                        if (from == inputs[0])
                        {
                            from = null; // prevent infitine loop if from and to are the same connectable elements
                        }

                        if (to == outputs[0])
                        {
                            to = null; // prevent infitine loop if from and to are the same connectable elements
                        }
                        
                        // Used when no ladder form is active.
                        int rightPowerRailX = 300;
                        FormLDDiagram activeForm = PelleRaBridge.GetActiveFormWithLDDiagram();

                        if (activeForm != null)
                        {
                            rightPowerRailX = activeForm.RightPowerRailX;
                        }

                        // With neither neighbour present, nothing is bridged and the rung simply
                        // loses its lines.
                        if (from != null || to != null)
                        {
                            Line lineSimulation = new LDLine()
                            {
                                From = from != null ? from.GetConnectionPoint() : new Point(GetLeftPowerRailX(), y0),
                                To = to != null ? to.GetConnectionPoint() : new Point(rightPowerRailX, y0),
                                PreviousElement = from,
                                NextElement = to
                            };

                            // A bridge is kept only if it stays horizontal; for example, from
                            // (40,100) to (200,120) is dropped.
                            if (lineSimulation.From.Y == lineSimulation.To.Y)
                            {
                                lineParts.Add(lineSimulation);
                            }
                        }
                    }
                }
            }
            {
                // Type checks run in this order, and the first match decides which lines are
                // removed.
                if (element is FunctionBlock)
                {
                    FunctionBlock fb = (FunctionBlock)element;
                    DeleteConnectedLines(fb.Inputs, fb.Outputs);
                }
                else if (element is Function)
                {
                    Function f = (Function)element;
                    DeleteConnectedLines(f.Inputs, f.Outputs);
                }
                else if (element is Line)
                {
                    Line l = (Line)element;
                    // A line that leads into an input or branch point is cleared from that input
                    // back; otherwise the whole line chain is deleted.
                    IConnectable output = GetInputOrBranchPointForConnectableElement(l);

                    if (output != null)
                    {
                        DeleteConnectedLineToInput(output);
                    }
                    else
                    {
                        DeleteWholeLine(l);
                    }
                }
                else if (element is Constant)
                {
                    Constant c = (Constant)element;
                    DeleteConnectedLinesToOutputs(new List<IConnectable>() { c.Output });
                }
                else if (element is OutputVariable)
                {
                    OutputVariable ov = (OutputVariable)element;
                    DeleteConnectedLineToInput(ov.Input);
                }
                else if (element is Variable)
                {
                    Variable v = (Variable)element;

                    // With deleteAllConnections false, each side is cleared only when its
                    // neighbour is missing or on the pin's own Y, so lines that bend to another
                    // row survive.
                    if (deleteAllConnections)
                    {
                        DeleteConnectedLinesToOutputs(new List<IConnectable>() { v.Output });
                        DeleteConnectedLinesToInputs(new List<IConnectable>() { v.Input });
                    }
                    else
                    {
                        IConnectable outputInput0 = GetOutputOrBranchPointForConnectableElement(v.Input);

                        // For example, an input at Y 80 fed from Y 80 loses its line, while one
                        // fed from Y 120 keeps it.
                        if (outputInput0 == null || outputInput0.GetConnectionPoint().Y == v.Input.GetConnectionPoint().Y)
                        {
                            DeleteConnectedLineToInput(v.Input);
                        }

                        IConnectable inputOutput0 = GetInputOrBranchPointForConnectableElement(v.Output);

                        if (inputOutput0 == null || inputOutput0.GetConnectionPoint().Y == v.Output.GetConnectionPoint().Y)
                        {
                            DeleteConnectedLineToOutput(v.Output);
                        }
                    }
                }
                else if (element is BranchPoint)
                {
                    BranchPoint bp = (BranchPoint)element;
                    List<IConnectable> outputs = new List<IConnectable>();
                    List<IConnectable> inputs = new List<IConnectable>();
                    // Both sides of the branch point are collected before any deletion, so the
                    // lists stay complete.
                    outputs.AddRange(GetBranchPointOutputs(bp).ToArray());
                    inputs.AddRange(GetBranchPointInputs(bp).ToArray());
                    DeleteConnectedLinesToOutputs(outputs);
                    DeleteConnectedLinesToInputs(inputs);
                }
                
                // Bridges enter the diagram only after the deletions above.
                Elements.AddRange(lineParts.ToArray());

                // Links each neighbour back to the new line so the chain can be walked in both
                // directions.
                foreach (Line line in lineParts)
                {
                    if (line.PreviousElement != null)
                    {
                        line.PreviousElement.NextElement = line;
                    }

                    if (line.NextElement != null)
                    {
                        line.NextElement.PreviousElement = line;
                    }
                }
            }
        }

        /// <summary>
        /// Variables give their single input, blocks all their inputs and output variables their
        /// one input; any other element yields an empty list.
        /// </summary>
        public override List<Input> GetInputsForElement(IDrawable element)
        {
            List<Input> result = new List<Input>();

            if (element is Variable)
            {
                result.Add(((Variable)element).Input);
            }
            else if (element is Block)
            {
                result.AddRange(((Block)element).Inputs);
            }
            else if (element is OutputVariable)
            {
                result.Add(((OutputVariable)element).Input);
            }

            return result;
        }

        /// <summary>
        /// Mirrors GetInputsForElement for outputs, with constants contributing their single
        /// output.
        /// </summary>
        public override List<Output> GetOutputsForElement(IDrawable element)
        {
            List<Output> result = new List<Output>();

            if (element is Variable)
            {
                result.Add(((Variable)element).Output);
            }
            else if (element is Block)
            {
                result.AddRange(((Block)element).Outputs);
            }
            else if (element is Constant)
            {
                result.Add(((Constant)element).Output);
            }

            return result;
        }

        /// <summary>
        /// Only branch point entries marked as outputs are collected; entries of any other type are
        /// skipped.
        /// </summary>
        public List<BranchPointInputOrOutput> GetAllBranchPointsInputsAndOutputs()
        {
            List<BranchPointInputOrOutput> result = new List<BranchPointInputOrOutput>();

            foreach (BranchPoint branchPoint in GetElements<BranchPoint>())
            {
                foreach (IConnectable element in branchPoint.InputsOrOutputs)
                {
                    BranchPointInputOrOutput io = element as BranchPointInputOrOutput;

                    if (io != null)
                    {
                        if (io.InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Output)
                        {
                            result.Add(io);
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Returns null for connectables that are not inputs, outputs or branch point entries.
        /// </summary>
        public IParent GetParentForConnectableElement(IConnectable element)
        {
            if (element is Input)
            {
                return ((Input)element).Parent;
            }
            else if (element is Output)
            {
                return ((Output)element).Parent;
            }
            else if (element is BranchPointInputOrOutput)
            {
                return ((BranchPointInputOrOutput)element).BranchPoint;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the rail position stored on the active ladder form.
        /// </summary>
        public int GetRightPowerRailX()
        {
            FormLDDiagram activeForm = PelleRaBridge.GetActiveFormWithLDDiagram();
            return activeForm.RightPowerRailX;
        }

        public int GetLeftPowerRailX()
        {
            // Fixed left rail position; a line is treated as starting at the left rail when its
            // From.X equals this value.
            return 10;
        }

        /// <summary>
        /// Finds the right power rail position from the lines that end unconnected and returns the lines ending at it.
        /// </summary>
        /// <returns></returns>
        public List<Line> GetLinesConnectedToRightPowerRail()
        {
            // The rail position is the largest end X among lines with no next element, and never
            // less than 300; ends at 280 and 420 give 420.
            int xCoordinate = 300;

            List<Line> lines = GetElements<Line>();

            foreach (Line line in lines)
            {
                if (line.To.X > xCoordinate && line.NextElement == null) // NextElement parameters is used here to ensure line is not connected with any other element
                {
                    xCoordinate = line.To.X;
                }
            }
            
            FormLDDiagram activeForm = PelleRaBridge.GetActiveFormWithLDDiagram();

            if (activeForm != null)
            {
                // Stores the found position on the active form, which ConnectElements and deletion
                // bridging read later.
                activeForm.RightPowerRailX = xCoordinate;
            }

            // Returns every line ending at that X, connected ones included.
            return lines.FindAll(l => l.To.X == xCoordinate);
        }

        public List<Line> GetLinesConnectedToLeftPowerRail()
        {
            return GetElements<Line>().FindAll(l => l.From.X == GetLeftPowerRailX());
        }

        /// <summary>
        /// Esures that the lines connected to end element goes all the way to a left power rail.
        /// </summary>
        /// <param name="endElement">End element</param>
        /// <returns></returns>
        public List<Line> GetLinesConnectedToLeftPowerRail(IConnectable endElement)
        {
            // Walks back to the start of the chain, then recurses through branch points and
            // element outputs until it reaches lines, which are collected as rung starts.
            List<Line> linesConnectedToLeftPowerRail = new List<Line>();
            IConnectable startElement = endElement;

            // Follows PreviousElement links to the first element of the chain.
            while (startElement.PreviousElement != null)
            {
                startElement = startElement.PreviousElement;
            }

            if (startElement is BranchPointInputOrOutput)
            {
                BranchPointInputOrOutput bpio = (BranchPointInputOrOutput)startElement;
                BranchPoint bp = bpio.BranchPoint;
                List<BranchPointInputOrOutput> inputsFromBranchPoint = GetBranchPointInputs(bp);
                // Each input feeding the branch point is traced back on its own.
                inputsFromBranchPoint.ForEach(i => linesConnectedToLeftPowerRail.AddRange(GetLinesConnectedToLeftPowerRail(i)));
            }
            else if (startElement is Output)
            {
                Output op = (Output)startElement;
                List<Input> inputs = GetInputsForElement(op.Parent);
                // An output is traced through every input of the element that owns it.
                inputs.ForEach(i => linesConnectedToLeftPowerRail.AddRange(GetLinesConnectedToLeftPowerRail(i)));
            }
            else if (startElement is Line)
            {
                linesConnectedToLeftPowerRail.Add((Line)startElement);
            }
            
            // A start that is neither a branch point entry, an output nor a line contributes
            // nothing.
            return linesConnectedToLeftPowerRail;
        }

        /// <summary>
        /// Traverses back from the end element and returns the lines that start at the left power rail
        /// or leave a branch point on the way.
        /// </summary>
        /// <param name="endElement">End element</param>
        /// <returns>Lines connected to a branch point or to the left power rail.</returns>
        public List<Line> GetLinesConnectedToBPorLPR(IConnectable endElement)
        {
            List<Line> linesConnectedToLeftPowerRail = new List<Line>();
            IConnectable startElement = endElement;

            while (startElement.PreviousElement != null)
            {
                startElement = startElement.PreviousElement;
            }

            if (startElement is BranchPointInputOrOutput)
            {
                BranchPointInputOrOutput bpio = (BranchPointInputOrOutput)startElement;
                BranchPoint bp = bpio.BranchPoint;
                List<BranchPointInputOrOutput> inputsFromBranchPoint = GetBranchPointInputs(bp);
                // Unlike GetLinesConnectedToLeftPowerRail, this also keeps the line leaving the
                // branch point entry that was reached, so segments that start at branch points are
                // returned too.
                inputsFromBranchPoint.ForEach(i => linesConnectedToLeftPowerRail.AddRange(GetLinesConnectedToBPorLPR(i)));

                if (bpio.NextElement is Line)
                {
                    linesConnectedToLeftPowerRail.Add((Line)bpio.NextElement);
                }
            }
            else if (startElement is Output)
            {
                Output op = (Output)startElement;
                List<Input> inputs = GetInputsForElement(op.Parent);
                inputs.ForEach(i => linesConnectedToLeftPowerRail.AddRange(GetLinesConnectedToBPorLPR(i)));
            }
            else if (startElement is Line)
            {
                linesConnectedToLeftPowerRail.Add((Line)startElement);
            }

            return linesConnectedToLeftPowerRail;
        }

        public List<Input> GetInputsByYCoordinateSortedByXCoordinate(int yCoordinate)
        {
            // Filters to one row, then orders the inputs left to right by connection point X.
            List<Input> inputs = GetAllInputs().FindAll(i => i.GetConnectionPoint().Y == yCoordinate);
            inputs.Sort((a, b) => a.GetConnectionPoint().X.CompareTo(b.GetConnectionPoint().X));
            return inputs;
        }

        public List<Input> GetAllInputsWithOnlyFirstBlockInputs()
        {
            // Variables contribute their input; of each block only the first input is taken, and
            // blocks with no inputs are skipped.
            List<Input> inputs = new List<Input>();
            GetElements<Variable>().ForEach(v => inputs.Add(v.Input));
            GetElements<Block>().FindAll(b => b.Inputs.Count > 0).ForEach(b => inputs.Add(b.Inputs[0]));
            return inputs;
        }

        public List<Output> GetAllOutputsWithOnlyFirstBlockOutputs()
        {
            List<Output> outputs = new List<Output>();
            GetElements<Variable>().ForEach(v => outputs.Add(v.Output));
            GetElements<Block>().FindAll(b => b.Outputs.Count > 0).ForEach(b => outputs.Add(b.Outputs[0]));
            // Constants count as outputs here, unlike on the input side.
            GetElements<Constant>().ForEach(c => outputs.Add(c.Output));
            return outputs;
        }

        /// <summary>
        /// Uses the base routing when both ends are known; when one end is missing, routes a path
        /// on a grid map of the elements with A* and turns each path step into a line.
        /// </summary>
        public override void ConnectElements(IConnectable output, IConnectable input, List<IDrawable> elements, DiagramMapProvider diagramMap, IElementsFactory elementsFactory)
        {
            if (elements.Count == 0)
            {
                return;
            }

            if (output != null && input != null)
            {
                base.ConnectElements(output, input, elements, diagramMap, elementsFactory);
            }
            else
            {
                int startX;
                int startY;
                int width;
                int height;

                diagramMap.GetSmallerArea(elements, FormDiagram.GridSize, out startX, out startY, out width, out height);
                // The map is two cells larger each way than the elements' area, leaving room to
                // route around them.
                NodeTypeEnum[][] map = diagramMap.PrepareMap(elements, startX, startY, width + 2, height + 2);
                Point startNodeCoordinates = diagramMap.GetStartNodeCoordinates(output, startX, startY);
                Point endNodeCoordinates = diagramMap.GetEndNodeCoordinates(input, startX, startY);

                // A Y of -1 marks an end with no grid position; the missing end takes the other
                // end's row, so the route stays on one rung.
                if (startNodeCoordinates.Y == -1 && endNodeCoordinates.Y == -1)
                {
                    return;
                }
                else if (startNodeCoordinates.Y == -1)
                {
                    startNodeCoordinates.Y = endNodeCoordinates.Y;
                }
                else if (endNodeCoordinates.Y == -1)
                {
                    endNodeCoordinates.Y = startNodeCoordinates.Y;
                }

                // Both end cells are forced walkable so the search can start and finish on cells
                // covered by pins.
                map[startNodeCoordinates.X][startNodeCoordinates.Y] = map[endNodeCoordinates.X][endNodeCoordinates.Y] = NodeTypeEnum.WalkableRightDirection;
                Graph graph = new Graph(map);
                Node start = graph.GetNode(startNodeCoordinates.X, startNodeCoordinates.Y);
                Node end = graph.GetNode(endNodeCoordinates.X, endNodeCoordinates.Y);
                Astar astar = new Astar();
                Path path = astar.SearchPath(graph, start, end);
                Line previousLine = null;

                if (path != null)
                {
                    int rightPowerRailX = 300;
                    FormLDDiagram activeForm = PelleRaBridge.GetActiveFormWithLDDiagram();

                    if (activeForm != null)
                    {
                        rightPowerRailX = activeForm.RightPowerRailX;
                    }

                    List<Line> lines = new List<Line>();

                    foreach (PathElement pe in path)
                    {
                        Line l = (Line)elementsFactory.CreateInstance<Line>();
                        // Grid cells become pixels: with GridSize 10 and startX 3, a step at cell
                        // X 2 starts at (2 + 3) * 10 = 50.
                        l.From = new Point((pe.Start.X + startX) * FormDiagram.GridSize, (pe.Start.Y + startY) * FormDiagram.GridSize);
                        l.To = new Point((pe.End.X + startX) * FormDiagram.GridSize, (pe.End.Y + startY) * FormDiagram.GridSize);

                        // Breaking here stops the route, so no segments are created from the rail
                        // onward.
                        if (l.From.X == rightPowerRailX) // don't connect power rail to elements
                        {
                            break;
                        }

                        // The first segment is tied to the output, and every later one to the
                        // segment before it, forming a doubly linked chain.
                        if (previousLine != null)
                        {
                            l.PreviousElement = previousLine;
                            previousLine.NextElement = l;
                        }
                        else if (output is Line)
                        {
                            l.PreviousElement = output;
                            output.NextElement = l;
                        }
                        else if (output != null)
                        {
                            output.NextElement = l;
                            l.PreviousElement = output;
                        }

                        previousLine = l;
                        lines.Add(l);
                    }

                    AddLines(lines);

                    // The last segment created is linked into the input.
                    if (path.Count > 0 && input != null)
                    {
                        input.PreviousElement = previousLine;
                        previousLine.NextElement = input;
                    }
                }
            }
        }

        protected override void SaveDiagramState()
        {
            // Stores a snapshot in the active form's operation history; with no active form
            // nothing is saved.
            FormLDDiagram activeForm = PelleRaBridge.GetActiveFormWithLDDiagram();
            
            if (activeForm != null)
            {
                activeForm.OperationHistory.SaveDiagramState(this);
            }
        }

        public override List<IDrawable> GetAllDrawableElements()
        {
            List<IDrawable> all = base.GetAllDrawableElements();

            // Drops enable outputs owned by ladder function blocks from the drawable list; every
            // other element stays.
            all.RemoveAll(x =>
            {
                EnControlOutput o = x as EnControlOutput;

                if (o == null)
                {
                    return false;
                }
                else if (o.Parent is LDFunctionBlock)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            });

            return all;
        }

        protected override bool IsCorrectFunctionVersion(Function currentVersion, FunctionInfo version)
        {
            // Each connected non-EN input must match the argument type at its position; extra
            // inputs are checked against the last argument, so with 3 arguments input 4 uses
            // Args[2].
            if (version.Args.Count > 0)
            {
                int i = 0;

                foreach (Input input in currentVersion.Inputs)
                {
                    if (!(input is EnControlInput))
                    {
                        // Only the first output feeding the input is compared; inputs with nothing
                        // connected are skipped.
                        List<Output> os = GetOutputsForConnectableElement(input);
                        Output o = os.Count > 0 ? os[0] : null;

                        if (o != null)
                        {
                            if (o.Type != version.Args[i < version.Args.Count ? i : version.Args.Count - 1].Type)
                            {
                                return false;
                            }
                        }
                    }

                    // The index also advances past EN inputs, so argument positions follow the
                    // input list as it stands.
                    i++;
                }
            }

            if (!(currentVersion.Output is EnControlOutput))
            {
                // Every input fed by the function's output must have the variant's return type,
                // unless that output is an enable output.
                if (GetInputsForConnectableElement(currentVersion.Output).FindAll(i => { return i.Type != version.Return; }).Count > 0)
                {
                    return false;
                }
            }

            // With automatic variants off (the default), a variant also needs the same VM code
            // whenever both sides have one.
            if (ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.LDEditor.1.AutomaticFunctionVariants", 0) == 0 &&
                currentVersion.VMCode != null && version.VMCode != null)
            {
                return currentVersion.VMCode == version.VMCode;
            }

            // Returns true when no check above ruled the variant out.
            return true;
        }

        /// <summary>
        /// Copies the value of any same-named element with a non-empty value into the given
        /// variable; the last match in element order wins, and the result says whether any match
        /// was found.
        /// </summary>
        internal bool SetValue(VarConst variable)
        {
            bool result = false;

            foreach (IDrawable element in Elements)
            {
                VarConst vc = element as VarConst;

                if (vc != null)
                {
                    if (vc.Name.Equals(variable.Name) && !string.IsNullOrEmpty(vc.Value))
                    {
                        variable.Value = vc.Value;
                        result = true;
                    }
                }
            }

            return result;
        }
    }
}
