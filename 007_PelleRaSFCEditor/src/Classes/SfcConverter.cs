/*
 * Converts an SFC diagram to and from a project XML document laid out as project/types/pous/pou.
 * ToXml writes one program pou: local variables go under interface, every step's actions go under
 * actions, and steps, transitions, sequences and jumps go under body/SFC. Each connection is
 * stored only on its receiving input, as a refLocalId plus line positions. ToDiagram reads the
 * same layout back in two passes. The element readers first build the elements and queue each
 * input's connection node in _connectionsData, and then ReadConnections turns the queued nodes
 * into linked line chains once every element and its connection points exist.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.SFCEditor.Classes.Drawable;
using PelleRa.Public;

namespace PelleRa.SFCEditor.Classes
{
    /// <summary>
    /// The writer and reader halves mirror each other: each element kind written by a Write* method
    /// is read back by the matching Read* method, keyed by element and attribute names, so a rename
    /// on one side needs the same change on the other.
    /// </summary>
    public class SFCConverter : Converter
    {
        /// <summary>
        /// Queue of pending input connections filled by ReadSteps, ReadTransitions, ReadSequence
        /// and ReadJumps; each entry pairs a connection node with the element owning the input and
        /// that input's relative position. ToDiagram drains it only after all elements are added,
        /// because a connection refers to its source by localId and that element may appear later
        /// in the file.
        /// </summary>
        private List<ConnectionData> _connectionsData = new List<ConnectionData>();

        #region Conversion to Xml string

        public override string ToXml(GraphicDiagram diagram)
        {
            // The cast throws InvalidCastException for any diagram that is not an SFCDiagram.
            var sfcDiagram = (SFCDiagram)diagram;
            using (var sw = new StringWriter())
            {
                // The inner using disposes the XmlWriter before sw.ToString() runs, which flushes
                // everything written into the StringWriter; reading sw inside this block could
                // return partial output.
                using (var xmlWriter = XmlWriter.Create(sw))
                {
                    xmlWriter.WriteStartDocument();

                    base.WriteProjectStartElement(xmlWriter);

                    // standard nodes
                    base.WriteFileHeader(xmlWriter, sfcDiagram);
                    base.WriteContentHeader(xmlWriter);

                    // customized node writing
                    this.WriteTypes(xmlWriter, sfcDiagram);
                    base.WriteInstances(xmlWriter);
                    base.WriteGlobalVariables(xmlWriter, sfcDiagram);
                    base.WriteComments(xmlWriter, sfcDiagram);
                    base.WriteBreakpoints(xmlWriter, sfcDiagram);

                    // Closes the last element still open, the root that ToDiagram addresses as
                    // /project; WriteFullEndElement writes a separate end tag even for an empty
                    // element.
                    xmlWriter.WriteFullEndElement();
                }

                return sw.ToString();
            }
        }

        /// <summary>
        /// Writes a single program pou named after the diagram's ProductName. dataTypes and the
        /// pou-level transitions section stay empty, because transition conditions are written
        /// inline inside each transition under body/SFC. Inside SFC the element kinds appear
        /// grouped, all steps first, then transitions, sequences and jumps; ToDiagram selects each
        /// kind by element name.
        /// </summary>
        protected void WriteTypes(XmlWriter xmlWriter, SFCDiagram diagram)
        {
            xmlWriter.WriteStartElement("types");

            xmlWriter.WriteStartElement("dataTypes");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("pous");
            xmlWriter.WriteStartElement("pou");
            xmlWriter.WriteAttributeString("name", diagram.ProductName);
            xmlWriter.WriteAttributeString("pouType", "program");

            xmlWriter.WriteStartElement("interface");
            WriteLocalVars(xmlWriter, diagram);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("actions");
            // Actions from every step are flattened into one list; each action names its owning
            // step through the localId attribute, which ReadActions uses to attach it back.
            diagram.GetElements<Step>().ForEach(step => step.Actions.ForEach(action => WriteAction(xmlWriter, action)));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("transitions");
            xmlWriter.WriteEndElement();  // transitions

            xmlWriter.WriteStartElement("body");
            xmlWriter.WriteStartElement("SFC");
            WriteSteps(xmlWriter, diagram);
            WriteTransitions(xmlWriter, diagram);
            WriteSequences(xmlWriter, diagram);
            WriteJumps(xmlWriter, diagram);
            xmlWriter.WriteEndElement();  // SFC
            xmlWriter.WriteEndElement();  // body

            xmlWriter.WriteEndElement();  // pou
            xmlWriter.WriteEndElement();  // pous
            xmlWriter.WriteEndElement();  // types
        }

        /// <summary>
        /// Each variable becomes a variable element holding a type element, and inside that an
        /// empty element named by Type.ToString(); ReadLocalVars takes the name of that inner
        /// element back as the type. An empty LocalVariables collection still yields an empty
        /// localVars element.
        /// </summary>
        protected void WriteLocalVars(XmlWriter xmlWriter, SFCDiagram diagram)
        {
            xmlWriter.WriteStartElement("localVars");

            foreach (LocalVariable localVariable in diagram.LocalVariables)
            {
                xmlWriter.WriteStartElement("variable");
                xmlWriter.WriteAttributeString("name", localVariable.Name);
                xmlWriter.WriteStartElement("type");
                xmlWriter.WriteStartElement(localVariable.Type.ToString());
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the action under inline as an element named after its language, holding XmlString
        /// as raw markup. For any language other than ST a second ST element follows with the
        /// STCode text, so non-ST actions carry both forms and ReadActions reads that second
        /// element as NextSibling; an ST action gets only the single ST element.
        /// </summary>
        protected void WriteAction(XmlWriter xmlWriter, StepAction action)
        {
            xmlWriter.WriteStartElement("action");
            // localId is the owning step's id, not the action's own, so several actions of one
            // step share the same value.
            xmlWriter.WriteAttributeString("localId", action.Step.LocalId.ToString());
            xmlWriter.WriteAttributeString("name", action.Name);
            xmlWriter.WriteAttributeString("indicator", action.ActionType.ToString());

            xmlWriter.WriteStartElement("inline");
            var language = action.Language.GetLanguageName();
            xmlWriter.WriteStartElement(language);
            if (string.IsNullOrEmpty(action.XmlString) == false)
                xmlWriter.WriteRaw(action.XmlString.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", string.Empty));
            xmlWriter.WriteEndElement();
            if (language != "ST")
            {
                xmlWriter.WriteStartElement("ST");
                if (string.IsNullOrEmpty(action.STCode) == false)
                    xmlWriter.WriteValue(action.STCode);
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement(); // inline

            xmlWriter.WriteEndElement(); // action
        }

        /// <summary>
        /// initialStep is written only when true, and ReadSteps treats a missing attribute as
        /// false. Both connection points are written relative to the step's rectangle, and only the
        /// input also carries the incoming connection.
        /// </summary>
        protected void WriteSteps(XmlWriter xmlWriter, SFCDiagram diagram)
        {
            foreach (Step step in diagram.GetElements<Step>())
            {
                xmlWriter.WriteStartElement("step");
                xmlWriter.WriteAttributeString("localId", step.LocalId.ToString());
                xmlWriter.WriteAttributeString("height", step.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("width", step.Rectangle.Width.ToString());
                xmlWriter.WriteAttributeString("name", step.Name);
                if (step.IsInitialStep)
                    xmlWriter.WriteAttributeString("initialStep", "true");
                base.WritePositionTag(xmlWriter, step.Rectangle);
                WriteConnectionPointIn(xmlWriter, diagram, step.Input, step.Rectangle);
                WriteConnectionPointOut(xmlWriter, diagram, step.Output, step.Rectangle);
                xmlWriter.WriteEndElement(); // step
            }
        }

        /// <summary>
        /// Same layout as a step plus a condition/inline/ST element; WriteValue escapes the
        /// condition text, and ReadTransitions reverses those escapes.
        /// </summary>
        protected void WriteTransitions(XmlWriter xmlWriter, SFCDiagram diagram)
        {
            foreach (Transition transition in diagram.GetElements<Transition>())
            {
                xmlWriter.WriteStartElement("transition");
                xmlWriter.WriteAttributeString("localId", transition.LocalId.ToString());
                xmlWriter.WriteAttributeString("height", transition.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("width", transition.Rectangle.Width.ToString());
                xmlWriter.WriteAttributeString("name", transition.Name);
                base.WritePositionTag(xmlWriter, transition.Rectangle);
                WriteConnectionPointIn(xmlWriter, diagram, transition.Input, transition.Rectangle);
                WriteConnectionPointOut(xmlWriter, diagram, transition.Output, transition.Rectangle);

                xmlWriter.WriteStartElement("condition");
                xmlWriter.WriteStartElement("inline");
                xmlWriter.WriteStartElement("ST");
                xmlWriter.WriteValue(transition.Condition);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();  // transition
            }
        }

        /// <summary>
        /// The element name encodes the sequence type, and ReadSequences selects each of the four
        /// names separately. One connectionPointIn per input and one connectionPointOut per output
        /// are written in list order, which ReadSequence relies on to rebuild inputs and outputs by
        /// index.
        /// </summary>
        protected void WriteSequences(XmlWriter xmlWriter, SFCDiagram diagram)
        {
            foreach (Sequence sequence in diagram.GetElements<Sequence>())
            {
                xmlWriter.WriteStartElement(GetNodeNameForSequence(sequence));
                xmlWriter.WriteAttributeString("localId", sequence.LocalId.ToString());
                xmlWriter.WriteAttributeString("height", sequence.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("width", sequence.Rectangle.Width.ToString());
                xmlWriter.WriteAttributeString("name", sequence.Name);
                base.WritePositionTag(xmlWriter, sequence.Rectangle);
                sequence.Inputs.ForEach(i => WriteConnectionPointIn(xmlWriter, diagram, i, sequence.Rectangle));
                sequence.Outputs.ForEach(o => WriteConnectionPointOut(xmlWriter, diagram, o, sequence.Rectangle));
                xmlWriter.WriteEndElement(); // sequence
            }
        }

        /// <summary>
        /// Jumps have only an input. The target step is stored by name in targetName, not by
        /// localId; a jump without FinalStep writes an empty name, which ReadJumps leaves unlinked.
        /// </summary>
        protected void WriteJumps(XmlWriter xmlWriter, SFCDiagram diagram)
        {
            foreach (Jump jump in diagram.GetElements<Jump>())
            {
                xmlWriter.WriteStartElement("jumpStep");
                xmlWriter.WriteAttributeString("localId", jump.LocalId.ToString());
                xmlWriter.WriteAttributeString("height", jump.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("width", jump.Rectangle.Width.ToString());
                xmlWriter.WriteAttributeString("targetName", jump.FinalStep != null ? jump.FinalStep.Name : string.Empty);
                base.WritePositionTag(xmlWriter, jump.Rectangle);
                WriteConnectionPointIn(xmlWriter, diagram, jump.Input, jump.Rectangle);
                xmlWriter.WriteEndElement(); // jumpStep
            }
        }

        /// <summary>
        /// Maps each of the four sequence types to the element name ReadSequences looks for; any
        /// other value returns an empty string.
        /// </summary>
        protected string GetNodeNameForSequence(Sequence sequence)
        {
            switch (sequence.SequenceType)
            {
                case SequenceTypeEnum.SelectionDivergence:
                    return "selectionDivergence";
                case SequenceTypeEnum.SelectionConvergence:
                    return "selectionConvergence";
                case SequenceTypeEnum.SimultaneousDivergence:
                    return "simultaneousDivergence";
                case SequenceTypeEnum.SimultaneousConvergence:
                    return "simultaneousConvergence";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The connection element is always written, even for an unconnected input; then
        /// formalParameter and refLocalId are empty, and with an empty line list no position
        /// follows. diagram.GetOutputForInput supplies both the source output and the lines passed
        /// to WriteLinePositions.
        /// </summary>
        protected void WriteConnectionPointIn(XmlWriter xmlWriter, SFCDiagram diagram, Input input, Rectangle elementRectangle)
        {
            xmlWriter.WriteStartElement("connectionPointIn");

            base.WriteRelPositionTag(xmlWriter, input.GetConnectionPoint(), elementRectangle);

            xmlWriter.WriteStartElement("connection");
            Output output;
            List<Line> lines = diagram.GetOutputForInput(input, out output);
            xmlWriter.WriteAttributeString("formalParameter", output != null ? output.Name : string.Empty);
            xmlWriter.WriteAttributeString("refLocalId", output != null ? output.Parent.LocalId.ToString() : string.Empty);
            WriteLinePositions(xmlWriter, lines);

            xmlWriter.WriteEndElement(); // connection
            xmlWriter.WriteEndElement();  // connectionPointIn
        }

        /// <summary>
        /// Outputs carry only their relative position; the link itself is stored once, on the input
        /// that receives it.
        /// </summary>
        protected void WriteConnectionPointOut(XmlWriter xmlWriter, SFCDiagram diagram, Output output, Rectangle elementRectangle)
        {
            xmlWriter.WriteStartElement("connectionPointOut");

            base.WriteRelPositionTag(xmlWriter, output.GetConnectionPoint(), elementRectangle);

            xmlWriter.WriteEndElement(); // connectionPointOut
        }

        /// <summary>
        /// Writes lines[0].To and then every line's From point, giving lines.Count + 1 positions.
        /// ReadConnections reverses them and treats the first as the output end and the last as the
        /// input end. For example, lines B from (10,40) to (10,60) and A from (10,20) to (10,40)
        /// write (10,60), (10,40), (10,20). Reversed, these become (10,20), (10,40), (10,60), which
        /// rebuilds A then B. An empty list writes nothing.
        /// </summary>
        protected override void WriteLinePositions(XmlWriter xmlWriter, List<Line> lines)
        {
            if (lines.Count > 0)
            {
                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", lines[0].To.X.ToString());
                xmlWriter.WriteAttributeString("y", lines[0].To.Y.ToString());
                xmlWriter.WriteEndElement();
            }

            foreach (Line line in lines)
            {
                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", line.From.X.ToString());
                xmlWriter.WriteAttributeString("y", line.From.Y.ToString());
                xmlWriter.WriteEndElement();
            }
        }
        #endregion

        #region Conversion to diagram

        /// <summary>
        /// Steps are read before actions and jumps, because ReadActions attaches actions to steps
        /// by localId and ReadJumps finds targets by step name. The queued connections are resolved
        /// after every element with its connection points is in the diagram.
        /// </summary>
        public override GraphicDiagram ToDiagram(string xmlString)
        {
            SFCDiagram diagram = new SFCDiagram();
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // input.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlString);
            // SelectSingleNode returns the first matching pou's SFC body, and the element readers
            // below use it as their context, so the document must contain this path.
            XmlNode sfcNode = xmlDoc.SelectSingleNode("/project/types/pous/pou/body/SFC");

            this.ReadFileHeader(xmlDoc, diagram); // contains header information
            this.ReadLocalVars(xmlDoc, (SFCDiagram)diagram);
            this.ReadSteps(xmlDoc, (SFCDiagram)diagram, sfcNode);
            this.ReadTransitions(xmlDoc, (SFCDiagram)diagram, sfcNode);
            this.ReadSequences(xmlDoc, (SFCDiagram)diagram, sfcNode);
            this.ReadActions(xmlDoc, (SFCDiagram)diagram);
            this.ReadJumps(xmlDoc, (SFCDiagram)diagram, sfcNode);

            // connect all connection points
            _connectionsData.ForEach(cd => ReadConnections((SFCDiagram)diagram, cd.ConnectionNode, cd.Element, cd.Position));  // must be after input and output position information was read!

            this.ReadGlobalVariables(diagram, xmlDoc);
            this.ReadComments(diagram, xmlDoc);
            this.ReadBreakpoints(diagram, xmlDoc);

            (diagram).SetNextLocalId(this.GetMaxLocalId(diagram) + 1);
            diagram.LoadTypes(Loader.LastLoadedNamespaces);

            return diagram;
        }

        /// <summary>
        /// Every variable node needs a name attribute and a type child with at least one child
        /// element, whose element name becomes the BuildInTypeInfo.
        /// </summary>
        protected void ReadLocalVars(XmlDocument xmlDoc, SFCDiagram diagram)
        {
            const string path = "/project/types/pous/pou/interface/localVars/variable";
            XmlNodeList nodes = xmlDoc.SelectNodes(path);

            foreach (XmlNode node in nodes)
            {
                var localVar = new LocalVariable();
                localVar.Name = node.Attributes["name"].Value;
                localVar.Type = new BuildInTypeInfo(node.SelectSingleNode(@"type").FirstChild.Name);
                diagram.LocalVariables.Add(localVar);
            }
        }

        protected void ReadSteps(XmlDocument xmlDoc, SFCDiagram diagram, XmlNode sfcNode)
        {
            const string path = "step";
            XmlNodeList nodes = sfcNode.SelectNodes(path);

            foreach (XmlNode node in nodes)
            {
                var step = new Step();
                // Convert.ToInt16 limits localId, width and height to -32768..32767; larger values
                // throw OverflowException and non-numeric text throws FormatException.
                step.LocalId = Convert.ToInt16(node.Attributes["localId"].InnerXml);
                int width = Convert.ToInt16(node.Attributes["width"].InnerXml);
                int height = Convert.ToInt16(node.Attributes["height"].InnerXml);
                XmlNode positionNode = node.SelectSingleNode("position");
                Point position = this.ReadPosition(positionNode);
                step.Rectangle = new Rectangle(position.X, position.Y, width, height);
                step.Name = node.Attributes["name"].InnerXml;
                if (node.Attributes["initialStep"] != null && Convert.ToBoolean(node.Attributes["initialStep"].InnerXml))
                    step.IsInitialStep = true;
                // Moves the connection points onto the new rectangle; ReadConnections later looks
                // inputs up by position through GetElement, so this must run after Rectangle is
                // set.
                step.UpdateInputAndOutputPosition();

                // Only the input side is queued, since the writer stores each connection on its
                // receiving input. A missing connection node yields null, which ReadConnections
                // treats as nothing connected.
                var connectionData = new ConnectionData { ConnectionNode = node.SelectSingleNode("connectionPointIn/connection"), Element = step, Position = this.ReadPosition(node.SelectSingleNode("connectionPointIn/relPosition")) };
                _connectionsData.Add(connectionData);

                diagram.Elements.Add(step);
            }
        }

        protected void ReadTransitions(XmlDocument xmlDoc, SFCDiagram diagram, XmlNode sfcNode)
        {
            const string path = "transition";
            XmlNodeList nodes = sfcNode.SelectNodes(path);

            foreach (XmlNode node in nodes)
            {
                var transition = new Transition();
                transition.LocalId = Convert.ToInt16(node.Attributes["localId"].InnerXml);
                int width = Convert.ToInt16(node.Attributes["width"].InnerXml);
                int height = Convert.ToInt16(node.Attributes["height"].InnerXml);
                XmlNode positionNode = node.SelectSingleNode("position");
                Point position = this.ReadPosition(positionNode);
                transition.Rectangle = new Rectangle(position.X, position.Y, width, height);
                transition.Name = node.Attributes["name"].InnerXml;
                // Requires a condition/inline/ST element in every transition.
                transition.Condition = node.SelectSingleNode("condition/inline/ST").InnerXml;
                // InnerXml keeps entity escapes. &gt;, &lt; and &amp; are turned back here, matching
                // the characters WriteValue escapes in conditions.
                transition.Condition = transition.Condition.Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
                transition.UpdateInputAndOutputPosition();

                var connectionData = new ConnectionData { ConnectionNode = node.SelectSingleNode("connectionPointIn/connection"), Element = transition, Position = this.ReadPosition(node.SelectSingleNode("connectionPointIn/relPosition")) };
                _connectionsData.Add(connectionData);

                diagram.Elements.Add(transition);
            }
        }

        protected void ReadSequences(XmlDocument xmlDoc, SFCDiagram diagram, XmlNode sfcNode)
        {
            this.ReadSequence(sfcNode.SelectNodes("selectionDivergence"), diagram, sfcNode, SequenceTypeEnum.SelectionDivergence);
            this.ReadSequence(sfcNode.SelectNodes("selectionConvergence"), diagram, sfcNode, SequenceTypeEnum.SelectionConvergence);
            this.ReadSequence(sfcNode.SelectNodes("simultaneousDivergence"), diagram, sfcNode, SequenceTypeEnum.SimultaneousDivergence);
            this.ReadSequence(sfcNode.SelectNodes("simultaneousConvergence"), diagram, sfcNode, SequenceTypeEnum.SimultaneousConvergence);
        }

        protected void ReadSequence(XmlNodeList sequenceNodes, SFCDiagram diagram, XmlNode sfcNode, SequenceTypeEnum sequenceType)
        {
            foreach (XmlNode node in sequenceNodes)
            {
                // The new sequence may already have inputs and outputs; the loops below reuse them
                // by index and add more only when the file lists more connection points.
                var sequence = new Sequence(sequenceType, true);
                sequence.LocalId = Convert.ToInt16(node.Attributes["localId"].InnerXml);
                int width = Convert.ToInt16(node.Attributes["width"].InnerXml);
                int height = Convert.ToInt16(node.Attributes["height"].InnerXml);
                XmlNode positionNode = node.SelectSingleNode("position");
                Point position = this.ReadPosition(positionNode);
                sequence.Rectangle = new Rectangle(position.X, position.Y, width, height);
                sequence.Name = node.Attributes["name"].InnerXml;

                XmlNodeList connectionPointOutNodes = node.SelectNodes("connectionPointOut");
                for (int i = 0; i < connectionPointOutNodes.Count; i++)
                {
                    XmlNode connectionPointOutNode = connectionPointOutNodes[i];

                    if (i >= sequence.Outputs.Count)  // add more outputs if necessary (for multiple sequences)
                        sequence.Outputs.Add(new SFCOutput(new OutputInfo(), sequence));

                    Point relPosOut = this.ReadPosition(connectionPointOutNode.SelectSingleNode("relPosition"));
                    // Only X is taken from relPosition, e.g. a rectangle at X 100 and a
                    // relPosition x of 40 put output i at X 140.
                    sequence.Outputs[i].X = sequence.Rectangle.X + relPosOut.X;
                }

                XmlNodeList connectionPointInNodes = node.SelectNodes("connectionPointIn");
                for (int i = 0; i < connectionPointInNodes.Count; i++)
                {
                    XmlNode connectionPointInNode = connectionPointInNodes[i];

                    if (i >= sequence.Inputs.Count)  // add more inputs if necessary (for multiple sequences)
                        sequence.Inputs.Add(new SFCInput(new InputInfo(), sequence));

                    Point relPosIn = this.ReadPosition(connectionPointInNode.SelectSingleNode("relPosition"));
                    sequence.Inputs[i].X = sequence.Rectangle.X + relPosIn.X;

                    // Each input gets its own queue entry carrying that input's relative position,
                    // so every branch into the sequence is linked separately.
                    var connectionDataIn = new ConnectionData { ConnectionNode = connectionPointInNode.SelectSingleNode("connection"), Element = sequence, Position = relPosIn };
                    _connectionsData.Add(connectionDataIn);
                }

                diagram.Elements.Add(sequence);
            }
        }

        protected void ReadJumps(XmlDocument xmlDoc, SFCDiagram diagram, XmlNode sfcNode)
        {
            const string path = "jumpStep";
            XmlNodeList nodes = sfcNode.SelectNodes(path);

            foreach (XmlNode node in nodes)
            {
                var jump = new Jump();
                jump.LocalId = Convert.ToInt16(node.Attributes["localId"].InnerXml);
                int width = Convert.ToInt16(node.Attributes["width"].InnerXml);
                int height = Convert.ToInt16(node.Attributes["height"].InnerXml);
                XmlNode positionNode = node.SelectSingleNode("position");
                Point position = this.ReadPosition(positionNode);
                jump.Rectangle = new Rectangle(position.X, position.Y, width, height);
                // Find returns the first step with this name, so with duplicate names the jump
                // links to the earliest one read; no match leaves FinalStep unchanged.
                string stepName = node.Attributes["targetName"].InnerXml;
                Step targetStep = diagram.GetElements<Step>().Find(s => s.Name == stepName);
                if (targetStep != null)
                    jump.FinalStep = targetStep;
                // Jumps have no output, so only the input position is updated before the
                // connection is queued.
                jump.UpdateInputPosition();

                var connectionData = new ConnectionData { ConnectionNode = node.SelectSingleNode("connectionPointIn/connection"), Element = jump, Position = this.ReadPosition(node.SelectSingleNode("connectionPointIn/relPosition")) };
                _connectionsData.Add(connectionData);

                diagram.Elements.Add(jump);
            }
        }

        /// <summary>
        /// Runs after ReadSteps because every action's localId must name a step already in the
        /// diagram; the action is added to that step's Actions list.
        /// </summary>
        protected void ReadActions(XmlDocument xmlDoc, SFCDiagram diagram)
        {
            const string path = "/project/types/pous/pou/actions/action";
            XmlNodeList nodes = xmlDoc.SelectNodes(path);
            foreach (XmlNode node in nodes)
            {
                var action = new StepAction();
                XmlNode inlineNode = node.SelectSingleNode("inline");
                string language = inlineNode.FirstChild.Name;
                // The first child of inline names the language, mapped by prefixing slIEC_, e.g.
                // ST becomes slIEC_ST; Enum.Parse throws ArgumentException for a name with no
                // matching member.
                action.Language = (SupportedLanguage)Enum.Parse(typeof(SupportedLanguage), "slIEC_" + language);
                action.Name = node.Attributes["name"].InnerXml;
                // A missing indicator defaults to I, which must also parse as a StepActionTypeEnum
                // member.
                var indicator = node.Attributes["indicator"] != null ? node.Attributes["indicator"].InnerXml : "I";
                action.ActionType = (StepActionTypeEnum)Enum.Parse(typeof(StepActionTypeEnum), indicator);
                action.XmlString = inlineNode.FirstChild.InnerXml;
                // InnerXml keeps entity escapes. For ST actions only &gt; and &lt; are turned back
                // into characters here.
                if (action.Language == SupportedLanguage.slIEC_ST)
                    action.XmlString = action.XmlString.Replace("&gt;", ">").Replace("&lt;", "<");
                // Non-ST actions take their ST text from the element after the language element,
                // which WriteAction always writes for them; ST actions reuse the unescaped
                // XmlString as their ST code.
                if (action.Language != SupportedLanguage.slIEC_ST)
                    action.STCode = inlineNode.FirstChild.NextSibling.InnerText;
                else
                    action.STCode = action.XmlString;
                var localId = Convert.ToInt16(node.Attributes["localId"].InnerXml);
                var step = diagram.GetElementByLocalId(localId) as Step;
                action.Step = step;
                step.Actions.Add(action);
            }
        }

        /// <summary>
        /// Rebuilds one incoming connection as a chain of SFCLine objects, linking the output of
        /// the element named by refLocalId through the lines to the input of nextParentElement.
        /// With n positions, n-1 lines are built; with fewer than two positions nothing is linked
        /// and no lines are added.
        /// </summary>
        protected void ReadConnections(SFCDiagram diagram, XmlNode connectionNode, IParent nextParentElement, Point relPosition)
        {
            List<Line> drawables = new List<Line>();
            if (connectionNode == null)  // nothing connected
                return;
            int parentLocalId;
            // TryParse leaves 0 when refLocalId is empty, as the writer emits for an unconnected
            // input.
            int.TryParse(connectionNode.Attributes["refLocalId"].InnerXml, out parentLocalId);
            IParent parentOutputElement = diagram.GetElementByLocalId(parentLocalId);
            XmlNodeList positionNodes = connectionNode.SelectNodes("position");
            List<PositionInfo> positions = new List<PositionInfo>();
            foreach (XmlNode positionNode in positionNodes)
                positions.Add(this.ReadPositionInfo(positionNode));

            // Reversing undoes WriteLinePositions, so positions[0] lies at the source output and
            // the last position at the target input.
            positions.Reverse();
            for (int i = 1; i < positions.Count; i++)
            {
                Point p1 = positions[i - 1].Point;
                Point p2 = positions[i].Point;
                SFCLine line = new SFCLine() { From = p1, To = p2 };
                drawables.Add(line);

                if (i == 1)  // connect output with line
                {
                    // The output is looked up on the source element at the first position, so that
                    // element's output position must already match the one written.
                    var output = ((IDrawable)parentOutputElement).GetElement(positions[0].Point) as Output;
                    if (output != null)
                    {
                        output.NextElement = line;
                        line.PreviousElement = output;
                    }
                }
                else  // connect inbetween lines
                {
                    // drawables.Count - 2 is the line built in the previous iteration, since the
                    // current line was just added.
                    var previousLine = drawables[drawables.Count - 2];
                    line.PreviousElement = previousLine;
                    previousLine.NextElement = line;
                }

                // Only the last line connects to the input; e.g. with positions A, B, C, line A-B
                // attaches to the output and line B-C to the input.
                if (i != positions.Count - 1)
                    continue;

                // connect input with line
                var input = ((IDrawable)nextParentElement).GetElement(positions[positions.Count - 1].Point) as Input;
                if (input != null)
                {
                    line.NextElement = input;
                    input.PreviousElement = line;
                }
            }

            // The rebuilt lines become diagram elements of their own, alongside the elements they
            // join.
            diagram.Elements.AddRange(drawables.ToArray());
        }

        /// <summary>
        /// Scans every IParent element for the largest LocalId; with none, the result stays 0.
        /// </summary>
        protected int GetMaxLocalId(SFCDiagram diagram)
        {
            int maxId = 0;
            foreach (IParent parent in diagram.GetElements<IParent>())
                if (parent.LocalId > maxId)
                    maxId = parent.LocalId;

            return maxId;
        }

        /// <summary>
        /// Supplies the comment object the base converter creates, here an SFCComment.
        /// </summary>
        protected override Comment CreateCommentInstance()
        {
            return new SFCComment();
        }
        #endregion

    }
}
