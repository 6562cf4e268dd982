//using PelleRa.GraphicEditor.Classes.DiagramMapProvider;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace PelleRa.GraphicEditor.Classes.Diagram
{
    /// <summary>
    /// Abstract diagram model: top-level elements live in Elements, while most queries flatten them
    /// through each element's own GetAllDrawableElements, so nested parts are searched too.
    /// Connections are chains of IConnectable linked by PreviousElement and NextElement, running
    /// Output, Line, …, Input, sometimes passing through branch point inputs or outputs. Several
    /// edit methods end by re-checking function versions against those chains. Subclasses supply
    /// the inputs and outputs of each element and the state saving.
    /// </summary>
    public abstract class GraphicDiagram
    {
        /// <summary>
        /// Holds the value GetNextLocalId returns next; SetNextLocalId overwrites it.
        /// </summary>
        protected int _nextLocalId;
        public GlobalVariableCollection GlobalVariables;

        /// <summary>
        /// Creates empty collections so no list property is null on a fresh diagram; ContentType
        /// defaults to Program, while File and ProductName stay null.
        /// </summary>
        public GraphicDiagram()
        {
            Elements = new List<IDrawable>();
            GlobalVariables = new GlobalVariableCollection();
            Types = new List<BuildInTypeInfo>();
            ContentType = ContentTypeEnum.Program;
            Breakpoints = new Dictionary<IParent, Breakpoint>();
            Conditions = new List<Condition>();
            SafeStateValues = new List<SafeStateValue>();
        }

        /// <summary>
        /// Only records the file; nothing is read from it here.
        /// </summary>
        public GraphicDiagram(FileInfo file) : this()
        {
            File = file;
        }

        public FileInfo File { get; set; }

        public List<IDrawable> Elements { get; set; }

        public List<BuildInTypeInfo> Types { get; private set; }

        public ContentTypeEnum ContentType { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// Keyed by element, so each element holds at most one breakpoint.
        /// </summary>
        public Dictionary<IParent, Breakpoint> Breakpoints { get; private set; }

        public List<Condition> Conditions { get; private set; }

        public List<SafeStateValue> SafeStateValues { get; private set; }

        #region Library content

        public abstract List<Input> GetInputsForElement(IDrawable element);

        public abstract List<Output> GetOutputsForElement(IDrawable element);

        #endregion Library content

        protected abstract void SaveDiagramState();

        /// <summary>
        /// Shorthand that always generates a name for IParent elements.
        /// </summary>
        public void AddElement(IDrawable element)
        {
            AddElement(element, true);
        }

        /// <summary>
        /// A null element is ignored. With generateNamesForParents set, an IParent is renamed
        /// through GetNameForNewElement and its rectangle is recomputed after the rename, so
        /// PrepareRectangle sees the new name. Unlike AddLines, this does not re-check function
        /// versions.
        /// </summary>
        public virtual void AddElement(IDrawable element, bool generateNamesForParents)
        {
            if (element == null)
            {
                return;
            }

            if (generateNamesForParents && element is IParent)
            {
                var parentElement = (IParent)element;

                parentElement.Name = this.GetNameForNewElement(parentElement);
                parentElement.Rectangle = parentElement.PrepareRectangle();
            }

            this.Elements.Add(element);
        }

        /// <summary>
        /// Appends lines to the top level, then re-checks function versions once for the whole
        /// batch, since new lines can change which types reach a function's inputs.
        /// </summary>
        public virtual void AddLines(List<Line> lines)
        {
            foreach (var line in lines)
            {
                this.Elements.Add(line);
            }

            UpdateFunctionsInputsAndOutputsTypes();
        }

        /// <summary>
        /// Overrides of EditElement(IDrawable) receive null from this overload.
        /// </summary>
        public virtual void EditElement()
        {
            EditElement(null);
            UpdateFunctionsInputsAndOutputsTypes();
        }

        public virtual void EditElement(IDrawable element)
        {
            UpdateFunctionsInputsAndOutputsTypes();
        }

        /// <summary>
        /// Each DeleteElement call already re-checks versions; the batch is re-checked once more at
        /// the end.
        /// </summary>
        public virtual void DeleteElements(List<IDrawable> elements)
        {
            foreach (var element in elements)
            {
                DeleteElement(element);
            }
            UpdateFunctionsInputsAndOutputsTypes();
        }

        /// <summary>
        /// Removes only from the top-level Elements; a nested element reachable just through
        /// GetAllDrawableElements is not in this list, so List.Remove returns false and nothing
        /// changes.
        /// </summary>
        public virtual void DeleteElement(IDrawable element)
        {
            this.Elements.Remove(element);
            UpdateFunctionsInputsAndOutputsTypes();
        }

        /// <summary>
        /// Selection is gathered from the flattened list, so selected nested elements are passed to
        /// DeleteElement as well.
        /// </summary>
        public void DeleteSelectedElements()
        {
            DeleteElements(GetSelectedElements());
            UpdateFunctionsInputsAndOutputsTypes();
        }

        public void DeselectAllElements()
        {
            this.GetAllDrawableElements().ForEach(el => el.IsSelected = false);
        }

        /// <summary>
        /// Builds the name from the element's current name lower-cased plus the first free counter,
        /// checking only elements of exactly the same runtime type. Example: an element named "Add"
        /// with "add1" and "add2" of the same type present tries add1, add2 and returns "add3"; an
        /// "add1" of another type does not block the number.
        /// </summary>
        public string GetNameForNewElement(IParent element)
        {
            var elements = this.GetElements<IParent>()
                .FindAll(e => element.GetType().Equals(e.GetType()));

            var number = 1;
            // Compares against the lower-cased base, so an existing "Add1" with capitals does not
            // match and its number can be reused.
            while (elements.Find(e => e.Name == (element.Name.ToLower() + number.ToString())) != null)
            {
                number++;
            }

            return element.Name.ToLower() + number;
        }

        public IDrawable GetElement(int x, int y)
        {
            return GetElement(new Point(x, y));
        }

        /// <summary>
        /// Returns the first hit in flattened order; each element's GetElement decides whether it,
        /// or a part of it, contains the point, so when elements overlap the one earlier in the
        /// list wins.
        /// </summary>
        public IDrawable GetElement(Point point)
        {
            foreach (var element in GetAllDrawableElements())
            {
                var selected = element.GetElement(point);
                if (selected != null)
                {
                    return selected;
                }
            }

            return null;
        }

        /// <summary>
        /// Filters the flattened list with an is-test and casts, so T may be an interface or base
        /// type and nested elements count; the result is a new list each call.
        /// </summary>
        public List<T> GetElements<T>()
        {
            var results = new List<T>();
            GetAllDrawableElements().FindAll(e => e is T).ForEach(e => results.Add((T)e));

            return results;
        }

        /// <summary>
        /// Each top-level element contributes its own flattened list; whether that list includes
        /// the element itself depends on the element's implementation.
        /// </summary>
        public virtual List<IDrawable> GetAllDrawableElements()
        {
            var elements = new List<IDrawable>();

            this.Elements.ForEach(e => elements.AddRange(e.GetAllDrawableElements()));

            return elements;
        }

        public List<IDrawable> GetAllIncorrectElements()
        {
            return GetAllDrawableElements().FindAll(e => e.IsInvalid == true);
        }

        public IDrawable GetSelectedElement()
        {
            return GetAllDrawableElements().Find(e => e.IsSelected == true);
        }

        public List<IDrawable> GetSelectedElements()
        {
            return GetAllDrawableElements().FindAll(e => e.IsSelected == true);
        }

        /// <summary>
        /// Asks the subclass for the inputs of every IParent in the flattened list and merges them.
        /// </summary>
        public List<Input> GetAllInputs()
        {
            var inputs = new List<Input>();

            GetElements<IParent>().ForEach(e => inputs.AddRange(GetInputsForElement(e)));

            return inputs;
        }

        public List<Output> GetAllOutputs()
        {
            var outputs = new List<Output>();

            this.GetElements<IParent>().ForEach(e => outputs.AddRange(GetOutputsForElement(e)));

            return outputs;
        }

        public List<BranchPointInputOrOutput> GetBranchPointInputs(BranchPoint branchPoint)
        {
            return GetBranchPointInputsOrOutputs(branchPoint, BranchPointInputOrOutput.TypeEnum.Input);
        }

        public List<BranchPointInputOrOutput> GetBranchPointOutputs(BranchPoint branchPoint)
        {
            return GetBranchPointInputsOrOutputs(branchPoint, BranchPointInputOrOutput.TypeEnum.Output);
        }

        /// <summary>
        /// Returns the first entry, or null when the list is null because an exception occurred, or
        /// empty.
        /// </summary>
        public Output GetOutputForConnectableElement(IConnectable element)
        {
            var outputs = GetOutputsForConnectableElement(element);
            if (outputs != null && outputs.Count > 0)
            {
                return outputs[0];
            }

            return null;
        }

        /// <summary>
        /// Gets outputs for connectable element
        /// </summary>
        /// <param name="element">Input or BranchPoint</param>
        /// <returns>List of outputs</returns>
        public List<Output> GetOutputsForConnectableElement(IConnectable element)
        {
            // Walks PreviousElement links back to the start of the chain. A start at a branch
            // point input or output recurses into every input of that branch point and merges
            // their outputs; a start at an Output yields just it; any other start, such as an
            // unattached Line, yields an empty list. Any exception, including a null element,
            // yields null.
            var outputs = new List<Output>();
            try
            {
                IConnectable currentElement = element;
                while (currentElement.PreviousElement != null)
                {
                    currentElement = currentElement.PreviousElement;
                }

                if (currentElement is BranchPointInputOrOutput)
                {
                    var branchPoint = ((BranchPointInputOrOutput)currentElement).BranchPoint;
                    var inputs = GetBranchPointInputs(branchPoint);
                    foreach (var input in inputs)
                    {
                        outputs.AddRange(GetOutputsForConnectableElement(input));
                    }
                }
                else if (currentElement is Output)
                {
                    outputs.Add((Output)currentElement);
                }
            }
            catch
            {
                return null;
            }

            return outputs;
        }

        public List<Line> GetLinesFromOutputToInputOrBranchPoint(IConnectable output, IConnectable input)
        {
            var lines = new List<Line>();

            IConnectable element = output;
            // The last element of the chain, the one without NextElement, is never added by this
            // loop; a Line passed as input is added separately below.
            while (element.NextElement != null)
            {
                if (element is Line)
                {
                    lines.Add((Line)element);
                }
                element = element.NextElement;
            }
            if (input is Line)
            {
                lines.Add((Line)input);
            }

            // When the chain stops at a branch point input or output, each output of that branch
            // point is tried in turn and only the first sub-path whose last line leads directly
            // into input is kept. Nothing collected gives null rather than an empty list.
            if (element is BranchPointInputOrOutput)
            {
                var inputs = GetBranchPointOutputs(((BranchPointInputOrOutput)element).BranchPoint);
                foreach (var inp in inputs)
                {
                    var results = GetLinesFromOutputToInputOrBranchPoint(inp, input);

                    if (results != null)
                    {
                        var lastLine = results[results.Count - 1];
                        if (lastLine.NextElement == input)
                        {
                            lines.AddRange(results);
                            break;
                        }
                    }
                }
            }

            if (lines.Count > 0)
                return lines;

            return null;
        }

        /// <summary>
        /// Walks back to the start of the chain and returns the Output or branch point found there;
        /// a chain starting with an unattached Line, or any exception such as a null element, gives
        /// null.
        /// </summary>
        public IConnectable GetOutputOrBranchPointForConnectableElement(IConnectable element)
        {
            try
            {
                IConnectable currentElement = element;
                while (currentElement.PreviousElement != null)
                {
                    currentElement = currentElement.PreviousElement;
                }

                if (currentElement is Line)
                {
                    return null;
                }

                return currentElement;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Forward counterpart of GetOutputsForConnectableElement: a chain ending at a branch point
        /// fans out through all its outputs recursively, one ending at an Input yields it, anything
        /// else gives an empty list, and exceptions give null.
        /// </summary>
        public List<Input> GetInputsForConnectableElement(IConnectable element)
        {
            var inputs = new List<Input>();
            try
            {
                var currentElement = GetInputOrBranchPointForConnectableElement(element);
                if (currentElement is BranchPointInputOrOutput)
                {
                    var branchPoint = ((BranchPointInputOrOutput)currentElement).BranchPoint;
                    var outputs = GetBranchPointOutputs(branchPoint);
                    foreach (var output in outputs)
                    {
                        inputs.AddRange(GetInputsForConnectableElement(output));
                    }
                }
                else if (currentElement is Input)
                {
                    inputs.Add((Input)currentElement);
                }
            }
            catch
            {
                return null;
            }

            return inputs;
        }

        /// <summary>
        /// Follows NextElement to the end; a chain ending in a Line attached to nothing, or any
        /// exception, gives null.
        /// </summary>
        public IConnectable GetInputOrBranchPointForConnectableElement(IConnectable element)
        {
            try
            {
                IConnectable currentElement = element;
                while (currentElement.NextElement != null)
                {
                    currentElement = currentElement.NextElement;
                }

                if (currentElement is Line)
                {
                    return null;
                }

                return currentElement;
            }
            catch
            {
                return null;
            }
        }

        public IParent GetElementByLocalId(int localId)
        {
            return this.GetElements<IParent>().Find(e => e.LocalId == localId);
        }

        /// <summary>
        /// Matches only the exact top-left corner of the branch point's rectangle, not any point
        /// inside it.
        /// </summary>
        public BranchPoint GetBranchPointByPosition(Point position)
        {
            return this.GetElements<BranchPoint>()
                .Find(b => b.Rectangle.X == position.X && b.Rectangle.Y == position.Y);
        }

        /// <summary>
        /// Direction matters: a line drawn from B to A does not match posFrom A and posTo B.
        /// </summary>
        public Line GetLineByPositions(Point posFrom, Point posTo)
        {
            return this.GetElements<Line>().Find(b => b.From.Equals(posFrom) && b.To.Equals(posTo));
        }

        /// <summary>
        /// Post-increment: with the counter at 5 this returns 5 and the next call returns 6.
        /// </summary>
        public virtual int GetNextLocalId()
        {
            return _nextLocalId++;
        }

        /// <summary>
        /// Sets the value the next GetNextLocalId call will return.
        /// </summary>
        public void SetNextLocalId(int localId)
        {
            _nextLocalId = localId;
        }

        /// <summary>
        /// Routes a new wire from output to input on a grid built over the given elements and links
        /// the resulting lines into the chain. Returns with nothing changed when either end is null
        /// or no path is found.
        /// </summary>
        public virtual void ConnectElements(IConnectable output, IConnectable input, List<IDrawable> elements, DiagramMapProvider diagramMap,  IElementsFactory elementsFactory)
        {
            if (output == null || input == null)
            {
                return;
            }

            //get bounds of area where exists elements
            int boundsOffset = 10;
            int xOffset;
            int yOffset;
            int width;
            int height;
            // GetSmallerArea fills the area offsets and size from elements and boundsOffset; the
            // offsets are added back to every path cell below.
            diagramMap.GetSmallerArea(elements, boundsOffset, out xOffset, out yOffset, out width, out height);

            //allow connect line first and last added nodes
            var xSize = width + 2;
            var ySize = height + 2;

            //get map
            Algorithms.NodeTypeEnum[][] map = diagramMap.PrepareMap(elements, xOffset, yOffset, xSize, ySize);

            //set nodes for first and last elements of path
            var startNodePoint = diagramMap.GetStartNodeCoordinates(output, xOffset, yOffset);

            var endNodePoint = diagramMap.GetEndNodeCoordinates(input, xOffset, yOffset);

            var endNodeColumn = Algorithms.NodeTypeEnum.StartNode;
            //set end node
            map[endNodePoint.X][endNodePoint.Y] = endNodeColumn;

            var startNodeColumn = Algorithms.NodeTypeEnum.StartNode;
            //set start node
            map[startNodePoint.X][startNodePoint.Y] = startNodeColumn;

            var graph = new Algorithms.Graph(map);
            var startNode = graph.GetNode(startNodePoint.X, startNodePoint.Y);
            var endNode = graph.GetNode(endNodePoint.X, endNodePoint.Y);

            //search path
            Algorithms.Path path = null;
            var astar = new Algorithms.Astar();

            // A search failure is only logged; path stays null and nothing is connected.
            try
            {
                path = astar.SearchPath(graph, startNode, endNode);
            }
            catch (Exception)
            {
                DebugLogger.Log("Error occurred while searching the path");
            }

            if (path != null)
            {
                var lines = new List<Line>();

                Line lastLine = null;
                foreach (Algorithms.PathElement node in path)
                {
                    //create new line for path
                    Line nextLine = (Line)elementsFactory.CreateInstance<Line>();
                    // Grid cells become diagram coordinates by adding the area offset and
                    // multiplying by 10, e.g. cell (3,4) with offsets (2,1) becomes the point
                    // (50,50).
                    nextLine.From = new Point((node.Start.X + xOffset) * 10, (node.Start.Y + yOffset) * 10);
                    nextLine.To = new Point((node.End.X + xOffset) * 10, (node.End.Y + yOffset) * 10);

                    //connect new line to self
                    if (lastLine != null)
                    {
                        nextLine.PreviousElement = lastLine;
                        lastLine.NextElement = nextLine;
                    }
                    else
                    {
                        if (output is Line)
                        {
                            nextLine.PreviousElement = output;
                            output.NextElement = nextLine;
                        }
                        else
                        {
                            output.NextElement = nextLine;
                            nextLine.PreviousElement = output;
                        }
                    }

                    lastLine = nextLine;
                    lines.Add(nextLine);
                }

                // With an empty path no line exists and input stays unlinked; otherwise the last
                // line is linked to input.
                if(path.Count > 0)
                {
                    input.PreviousElement = lastLine;
                    lastLine.NextElement = input;
                }

                // Going through AddLines re-checks function versions now that the connection
                // exists.
                AddLines(lines);
            }
        }

        public void SelectElement(IDrawable element)
        {
            element.IsSelected = true;
        }

        public void SelectAllElements()
        {
            GetAllDrawableElements().ForEach(e => e.IsSelected = true);
        }

        /// <summary>
        /// Appends types from every namespace, skipping names containing '?' or '$' and names
        /// already present. Each namespace's filter finishes before its AddRange, so duplicates are
        /// only checked against types from earlier namespaces or earlier calls. Versions are
        /// re-checked even when namespaces is null.
        /// </summary>
        public void LoadTypes(List<NamespaceInfo> namespaces)
        {
            if (namespaces != null)
            {
                namespaces.ForEach(n =>
                    Types.AddRange(n.Types.FindAll(t =>
                        t.Name.IndexOf('?') == -1 && t.Name.IndexOf('$') == -1
                        && !Types.Exists(dt => dt.Name == t.Name))));
            }

            //update functions inputs and outputs
            UpdateFunctionsInputsAndOutputsTypes();
        }

        /// <summary>
        /// Deletes the whole wire containing line: first the lines back toward its start, clearing
        /// that output or branch point's NextElement, then the lines forward to every input the
        /// wire reaches.
        /// </summary>
        protected void DeleteWholeLine(Line line)
        {
            //delete lines before line
            IConnectable element = line;
            while (element is Line)
            {
                Line l = (Line)element;
                Elements.Remove(l);
                element = l.PreviousElement;
            }

            if (element != null)
            {
                element.NextElement = null;
            }

            //delete lines after line
            var inputs = GetInputsForConnectableElement(line);
            foreach (var input in inputs)
            {
                // Walks back from each input removing lines until it reaches line, which the first
                // loop has already removed.
                for (Line l = input.PreviousElement as Line; l != null && l != line; l = l.PreviousElement as Line)
                {
                    Elements.Remove(l);
                }
                input.PreviousElement = null;
            }
        }

        /// <summary>
        /// Copies into IConnectable lists because a List&lt;Input&gt; cannot be passed as a
        /// List&lt;IConnectable&gt;; inputs are handled before outputs.
        /// </summary>
        protected void DeleteConnectedLines(List<Input> inputs, List<Output> outputs)
        {
            var ins = new List<IConnectable>(inputs.ToArray());
            var outs = new List<IConnectable>(outputs.ToArray());

            #region Check inputs connections

            DeleteConnectedLinesToInputs(ins);

            #endregion Check inputs connections

            #region Check outputs connections

            DeleteConnectedLinesToOutputs(outs);

            #endregion Check outputs connections
        }

        /// <summary>
        /// Wraps a single input and output into lists for the list overload.
        /// </summary>
        protected void DeleteConnectedLines(Input input, Output output)
        {
            var inputs = new List<Input>() { input };
            var outputs = new List<Output>() { output };
            DeleteConnectedLines(inputs, outputs);
        }

        /// <summary>
        /// Removes every line back from input, then finds the chain's start through the
        /// still-intact links and clears its NextElement, and finally detaches input. With no line
        /// before input, only the direct links are cleared.
        /// </summary>
        protected void DeleteConnectedLineToInput(IConnectable input)
        {
            //delete all lines to input
            Line l;
            for (l = input.PreviousElement as Line; l != null; l = l.PreviousElement as Line)
            {
                Elements.Remove(l);
            }

            //clear connections to outputs
            IConnectable output = GetOutputOrBranchPointForConnectableElement(input);
            if (output != null)
            {
                output.NextElement = null;
            }

            input.PreviousElement = null;
        }

        protected void DeleteConnectedLinesToInputs(List<IConnectable> inputs)
        {
            inputs.ForEach(i =>
            {
                DeleteConnectedLineToInput(i);
            });
        }

        /// <summary>
        /// Follows the wire forward. When it reaches no input or branch point, only the first line
        /// after output is removed; when output has no line after it, removing null leaves Elements
        /// unchanged. Otherwise every line back from the found input is removed and that input is
        /// detached.
        /// </summary>
        protected void DeleteConnectedLineToOutput(IConnectable output)
        {
            //delete all lines from output
            var input = GetInputOrBranchPointForConnectableElement(output);
            if (input == null)
            {
                var firstNode = output.NextElement as Line;
                Elements.Remove(firstNode);

                return;
            }

            Line l;
            for (l = input.PreviousElement as Line; l != null; l = l.PreviousElement as Line)
            {
                Elements.Remove(l);
            }

            input.PreviousElement = null;
        }

        protected void DeleteConnectedLinesToOutputs(List<IConnectable> outputs)
        {
            outputs.ForEach(o =>
            {
                DeleteConnectedLineToOutput(o);
            });
        }

        /// <summary>
        /// For each function that has versions and fails IsCorrectFunction, switches to the first
        /// version in list order whose argument and return types match the current connections;
        /// when none matches, the function is left as it is.
        /// </summary>
        protected void UpdateFunctionsInputsAndOutputsTypes()
        {
            this.GetElements<Function>().FindAll(f => f.Versions != null).ForEach(function =>
            {
                if (!IsCorrectFunction(function))
                {
                    var version = function.Versions.Find(f => IsCorrectFunctionVersion(function, f));
                    if (version != null)
                    {
                        function.UpdateFunctionVersion(version);
                    }
                }
            });
        }

        /// <summary>
        /// A function without VMCode or CompilerFunctionInfo is always treated as incorrect, which
        /// makes the update above look for a version; otherwise every input and output must pass
        /// its type check.
        /// </summary>
        protected bool IsCorrectFunction(Function function)
        {
            if (string.IsNullOrEmpty(function.VMCode) || function.CompilerFunctionInfo == null)
            {
                return false;
            }

            var inputsInCorrect = function.Inputs.FindAll(i => !IsCorrectInput(i)).Count;
            var outputsInCorrect = function.Outputs.FindAll(o => !IsCorrectOutput(o)).Count;

            return (inputsInCorrect + outputsInCorrect) == 0;
        }

        /// <summary>
        /// Compares each connected input by position with the version's arguments; inputs past the
        /// last argument reuse the last argument's type, e.g. arguments (A, B) with four inputs
        /// check inputs three and four against B. Unconnected inputs are skipped, and a version
        /// with no arguments skips the input check. Then every input fed by the function's output
        /// must have the version's return type.
        /// </summary>
        protected virtual bool IsCorrectFunctionVersion(Function currentVersion, FunctionInfo version)
        {
            if (version.Args.Count > 0)
            {
                var index = 0;
                foreach (var input in currentVersion.Inputs)
                {
                    var outputs = GetOutputsForConnectableElement(input);
                    var output = outputs.Count > 0 ? outputs[0] : null;
                    if (output != null)
                    {
                        if (output.Type != version.Args[index < version.Args.Count ? index : version.Args.Count - 1].Type)
                        {
                            return false;
                        }
                    }

                    index++;
                }
            }

            var outputInputs = GetInputsForConnectableElement(currentVersion.Output);
            if (outputInputs.FindAll(i => i.Type != version.Return).Count > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An unconnected input is correct; otherwise the first connected output's type must equal
        /// the input's. A null list from an exception makes Count throw, which is caught and gives
        /// false.
        /// </summary>
        protected bool IsCorrectInput(Input input)
        {
            try
            {
                var outputs = GetOutputsForConnectableElement(input);
                    return outputs.Count == 0 || outputs[0] == null || outputs[0].Type == input.Type;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Every input reached from output must have exactly the output's type; an output with no
        /// connections counts as correct.
        /// </summary>
        protected bool IsCorrectOutput(Output output)
        {
            var inputs = GetInputsForConnectableElement(output);
            return inputs.FindAll(i => inputs != null && i.Type != output.Type).Count == 0;
        }

        /// <summary>
        /// Every entry of InputsOrOutputs is cast to BranchPointInputOrOutput, so an entry of
        /// another type throws InvalidCastException; matches keep their original order.
        /// </summary>
        private List<BranchPointInputOrOutput> GetBranchPointInputsOrOutputs(BranchPoint branchPoint, BranchPointInputOrOutput.TypeEnum inputOrOutputType)
        {
            var inputs = new List<BranchPointInputOrOutput>();
            foreach (var inputOrOutput in branchPoint.InputsOrOutputs)
            {
                var input = (BranchPointInputOrOutput)inputOrOutput;
                if (input.InputOrOutputType == inputOrOutputType)
                {
                    inputs.Add(input);
                }
            }

            return inputs;
        }

        /// <summary>
        /// Only top-level Block elements count; returns the highest ExecutionNumber plus 1,
        /// starting from 0, e.g. blocks numbered 2 and 5 give 6, while no blocks, or only negative
        /// numbers, give 1.
        /// </summary>
        public int GetNextExecutionNumber()
        {
            var executionNumber = 0;
            var blocks = this.Elements.FindAll(e => e is Block);

            foreach (Block block in blocks)
            {
                executionNumber = Math.Max(executionNumber, block.ExecutionNumber);
            }

            return executionNumber + 1;
        }
    }
}
