/*
 * Converts a ladder diagram to an XML project document and back. ToXml writes the header sections
 * and then a types section. Its localVars list the variable types, and its LD body holds the two
 * power rails, contacts, constants, blocks and functions, coils and output variables, each with
 * geometry and connection points that record the line path and the localId of the feeding element.
 * ToDiagram rebuilds the elements first and queues each node with incoming connections in the
 * shared _connectionsToLoad map. Only after every element exists does it rebuild lines and branch
 * points through ReadConnections. LocalIds 0 and 1 stand for the left and right power rails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Algorithms;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.LDEditor.Classes.Drawable;
using PelleRa.LDEditor.Resources;
using PelleRa.Public;

namespace PelleRa.LDEditor.Classes
{
    /// <summary>
    /// Class for converting between LD diagram and Xml string.
    /// </summary>
    public class LDConverter : Converter
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LDConverter"/> class.
        /// </summary>
        public LDConverter()
        {
        }

        #endregion Constructor

        #region Fields

        /// <summary>
        /// XPath template for the type element of the localVars variable whose name equals {0}. The
        /// readers take the name of its first child as the type name, matching the
        /// type-as-child-element shape that WriteLocalVar writes. SelectSingleNode returns the
        /// first match in document order, so when two elements share a name, the first variable
        /// entry written decides the type of both.
        /// </summary>
        private const string XPATH_TYPES_POUS_POU_INTERFACE_LOCALVARS_VARIABLE_BY_NAME = "/project/types/pous/pou/interface/localVars/variable[@name='{0}']/type";

        /// <summary>
        /// The elements to load.
        /// </summary>
        private Dictionary<XmlNode, IParent> _connectionsToLoad = new Dictionary<XmlNode, IParent>();

        #endregion Fields

        #region Methods

        /// <summary>
        /// Converts the diagram to Xml string.
        /// </summary>
        /// <param name="diagram">The diagram to convert.</param>
        /// <returns>
        /// Xml string of the diagram.
        /// </returns>
        public override string ToXml(GraphicDiagram diagram)
        {
            // The cast gives null for a diagram that is not an LDDiagram; the writers below that
            // take ldDiagram all read LD elements from it.
            LDDiagram ldDiagram = diagram as LDDiagram;
            using (StringWriter stringWriter = new StringWriter())
            {
                // The XmlWriter writes into the StringWriter and must be disposed, which flushes
                // its buffer, before stringWriter.ToString is read; that is why the return sits
                // outside this inner using block.
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                {
                    xmlWriter.WriteStartDocument();

                    // Sections are emitted in a fixed order, and the project element opened here
                    // stays open until WriteFullEndElement below, so every helper must leave the
                    // writer at the same nesting depth it found it.
                    WriteProjectStartElement(xmlWriter);
                    WriteFileHeader(xmlWriter, ldDiagram);
                    WriteContentHeader(xmlWriter);
                    WriteTypes(xmlWriter, ldDiagram);
                    WriteInstances(xmlWriter);
                    WriteGlobalVariables(xmlWriter, ldDiagram);
                    WriteComments(xmlWriter, ldDiagram);
                    WriteBreakpoints(xmlWriter, ldDiagram);
                    WriteConditions(xmlWriter, ldDiagram);
                    WriteSafeState(xmlWriter, ldDiagram);
                    // Closes the project element; WriteFullEndElement writes a separate end tag
                    // even when the element would otherwise be self-closing.
                    xmlWriter.WriteFullEndElement();
                }

                // Read only after the inner using has disposed the XmlWriter, so all buffered
                // output is already in the StringWriter.
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Converts the Xml string into diagram.
        /// </summary>
        /// <param name="xmlString">The Xml string.</param>
        /// <returns>The output LD diagram.</returns>
        public override GraphicDiagram ToDiagram(string xmlString, LoaderList loaderNamespaces, LoaderList previousNamesp,
                                                 out List<MessageNotifier> messages)
        {
            // messages stays null when every block type resolves in loaderNamespaces, because
            // ReadBlocksAndFunctions creates the list only on the first lookup miss.
            messages = null;
            LDDiagram diagram = new LDDiagram();
            // The queue is instance state shared by all Read methods, so it is cleared first;
            // otherwise nodes from an earlier load would be replayed against this new diagram.
            _connectionsToLoad.Clear();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlString);
            // Every element reader searches below this node; a document without
            // /project/types/pous/pou/body/LD gives null here, and the first reader then fails on
            // SelectNodes.
            XmlNode ldNode = xmlDoc.SelectSingleNode("/project/types/pous/pou/body/LD");

            ReadFileHeader(xmlDoc, diagram);
            // Element readers run before any connection is rebuilt, because ReadConnections finds
            // the source element through GetElementByLocalId and needs it already in
            // diagram.Elements.
            ReadContacts(xmlDoc, diagram, ldNode);
            ReadConstants(xmlDoc, diagram, ldNode);
            ReadBlocksAndFunctions(xmlDoc, diagram, ldNode, loaderNamespaces, previousNamesp, out messages);
            ReadCoils(xmlDoc, diagram, ldNode);
            ReadOutputVariables(xmlDoc, diagram, ldNode);
            // Right-rail connections are rebuilt at once rather than queued; by this point
            // contacts, constants, blocks, coils and output variables are all in the diagram, so
            // their localIds can be resolved.
            ReadRightPowerRail(xmlDoc, diagram, ldNode);
            ReadGlobalVariables(diagram, xmlDoc);
            ReadComments(diagram, xmlDoc);
            ReadBreakpoints(diagram, xmlDoc);
            ReadConditions(diagram, xmlDoc);
            ReadSafeState(diagram, xmlDoc);
            // The next id is one past what GetMaxLocalId returns; for example 12 gives 13, so
            // elements added later do not reuse an id stored in the file.
            diagram.SetNextLocalId(GetMaxLocalId(diagram) + 1);
            // Deferred pass: each queued node's incoming connections are rebuilt now that all
            // source elements exist. ReadConnections checks for lines already in the diagram,
            // which lets a second connection from the same start reuse the shared segments.
            foreach (KeyValuePair<XmlNode, IParent> kvp in _connectionsToLoad)
            {
                ReadConnectionPointIn(diagram, kvp.Key, kvp.Value);
            }
            // Type resolution runs last, after the whole structure and its connections are in
            // place.
            diagram.LoadTypes(loaderNamespaces);
            return diagram;
        }

        /// <summary>
        /// Writes the type tags for the LD diagram.
        /// </summary>
        /// <param name="xmlWriter">The Xml writer.</param>
        /// <param name="diagram">The diagram.</param>
        protected void WriteTypes(XmlWriter xmlWriter, LDDiagram diagram)
        {
            // Nests types, pous, pou, then interface and body, then LD. The five WriteEndElement
            // calls at the end close LD, body, pou, pous and types in that order, so any element
            // added in between must be closed before them.
            xmlWriter.WriteStartElement("types");
            xmlWriter.WriteStartElement("dataTypes");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("pous");
            xmlWriter.WriteStartElement("pou");
            // The pou name and pouType are fixed values; the readers in this class find the LD
            // body by path and never read these attributes.
            xmlWriter.WriteAttributeString("name", "FBD Diagram");
            xmlWriter.WriteAttributeString("pouType", "functionBlock");
            xmlWriter.WriteStartElement("interface");
            WriteLocalVars(xmlWriter, diagram);// Questo comando code e aggiunge variabili contatto(A), constanti, coil(Y) e output variables.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("body");
            xmlWriter.WriteStartElement("LD");
            // Rails come first inside LD. The readers select each element kind by name, so order
            // inside LD matters only for blocks, whose document order becomes their execution
            // number on load.
            WriteRails(xmlWriter, diagram);
            WriteContacts(xmlWriter, diagram);
            WriteConstants(xmlWriter, diagram);
            WriteBlocksAndFunctions(xmlWriter, diagram);
            WriteCoils(xmlWriter, diagram);
            WriteOutputVariable(xmlWriter, diagram);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the local variables.
        /// </summary>
        /// <param name="xmlWriter">The Xml writer.</param>
        /// <param name="diagram">The diagram.</param>
        protected void WriteLocalVars(XmlWriter xmlWriter, LDDiagram diagram)
        {
            // One variable entry is written per contact, constant, coil and output variable, in
            // that order. Each of these readers later looks its element's type up here by name, so
            // every such element written in the body needs its entry. Blocks get none.
            xmlWriter.WriteStartElement("localVars");

            foreach (Contact element in diagram.GetElements<Contact>())
            {
                WriteLocalVar(xmlWriter, element.Name, element.Type.ToString(), false);
            }
            foreach (Constant element in diagram.GetElements<Constant>())
            {
                WriteLocalVar(xmlWriter, element.Name, element.Type.ToString(), true);
            }
            foreach (Coil element in diagram.GetElements<Coil>())
            {
                WriteLocalVar(xmlWriter, element.Name, element.Type.ToString(), false);
            }
            foreach (OutputVariable element in diagram.GetElements<OutputVariable>())
            {
                WriteLocalVar(xmlWriter, element.Name, element.Type.ToString(), false);
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the local variable.
        /// </summary>
        /// <param name="xmlWriter">The Xml writer.</param>
        /// <param name="name">The name.</param>
        /// <param name="type">The name of the type.</param>
        /// <param name="isConstant">if set to <c>true</c> the constant attribute is true.</param>
        protected void WriteLocalVar(XmlWriter xmlWriter, string name, string type, bool isConstant)
        {
            // Example: name "Start" with type "BOOL" gives a variable element named Start whose
            // type child holds an empty BOOL element; the type string becomes an element name, so
            // it must be a valid XML name.
            xmlWriter.WriteStartElement("variable");
            xmlWriter.WriteAttributeString("name", name);
            if (isConstant)
            {
                // bool.TrueString is "True", a form Convert.ToBoolean accepts when the value is
                // read back.
                xmlWriter.WriteAttributeString("constant", bool.TrueString);
            }
            xmlWriter.WriteStartElement("type");
            xmlWriter.WriteStartElement(type);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the rails.
        /// </summary>
        /// <param name="xmlWriter">The Xml writer.</param>
        /// <param name="diagram">The diagram.</param>
        protected void WriteRails(XmlWriter xmlWriter, LDDiagram diagram)
        {
            // The left rail gets localId 0 and no children. ReadConnections looks up source
            // elements only for refLocalId above 1, so 0 and 1 act as the rails and must not be
            // used by diagram elements.
            xmlWriter.WriteStartElement("leftPowerRail");
            xmlWriter.WriteAttributeString("localId", "0");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("rightPowerRail");
            xmlWriter.WriteAttributeString("localId", "1");
            // The right rail has no single input point: each line ending on it becomes its own
            // connectionPointIn.
            List<Line> linesConnectedToRightPowerRail = diagram.GetLinesConnectedToRightPowerRail();
            foreach (Line line in linesConnectedToRightPowerRail)
            {
                xmlWriter.WriteStartElement("connectionPointIn");
                // The relative position is computed against a zero-size rectangle placed at the
                // line's own end point, not against a rail rectangle.
                WriteRelPositionTag(xmlWriter, line.To, new Rectangle(line.To.X, line.To.Y, 0, 0));
                // For each output whose path reaches this line, the connection stores the output
                // name and its parent's localId, which is how the reader finds the source element
                // again.
                List<Output> outputs = diagram.GetOutputsForConnectableElement(line);
                if (outputs != null && outputs.Count > 0)
                {
                    foreach (Output output in outputs)
                    {
                        List<Line> lines = diagram.GetLinesFromOutputToInputOrBranchPoint(output, line);
                        // An output with no path to this line writes no connection element.
                        if (lines == null) continue;

                        xmlWriter.WriteStartElement("connection");
                        xmlWriter.WriteAttributeString("formalParameter", output.Name);
                        xmlWriter.WriteAttributeString("refLocalId", output.Parent.LocalId.ToString());
                        // Reversed before writing, because ReadConnections reverses the position
                        // list again on load and treats its first entry as the source side; the
                        // two reversals must stay paired.
                        lines.Reverse();
                        WriteLinePositions(xmlWriter, lines); 
                        xmlWriter.WriteEndElement();
                    }
                }
                xmlWriter.WriteEndElement();

            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the contacts.
        /// </summary>
        /// <param name="xmlWriter">The Xml writer.</param>
        /// <param name="diagram">The diagram.</param>
        protected void WriteContacts(XmlWriter xmlWriter, LDDiagram diagram)
        {
            // Attributes and children match what ReadContacts reads: height, localId, width, type
            // and pouIO as attributes, then position, both connection points, expression and an
            // optional value. type is the ContactEnum name so Enum.Parse can restore it, and pouIO
            // is written as "True" or "False".
            foreach (Contact contact in diagram.GetElements<Contact>())
            {
                xmlWriter.WriteStartElement("contact");
                xmlWriter.WriteAttributeString("height", contact.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("localId", contact.LocalId.ToString());
                xmlWriter.WriteAttributeString("width", contact.Rectangle.Width.ToString());
                xmlWriter.WriteAttributeString("type", contact.ContactType.ToString());
                xmlWriter.WriteAttributeString("pouIO", contact.IsPOUInputOrOutput.ToString());

                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", contact.Rectangle.X.ToString());
                xmlWriter.WriteAttributeString("y", contact.Rectangle.Y.ToString());
                xmlWriter.WriteEndElement();

                // Both points are relative to the contact rectangle. Only the incoming side stores
                // the line path; the outgoing side stores just its position.
                WriteConnectionPointIn(xmlWriter, diagram, contact.Input, contact.Rectangle);
                WriteConnectionPointOut(xmlWriter, contact.Output, contact.Rectangle);

                xmlWriter.WriteStartElement("expression");
                // The expression text is the variable name, the key used on load to find the type
                // in localVars.
                xmlWriter.WriteValue(contact.Name);
                xmlWriter.WriteEndElement();

                // value is optional; when it is absent, ReadContacts leaves Value as the new
                // contact has it.
                if (contact.Value != null)
                {
                    xmlWriter.WriteStartElement("value");
                    xmlWriter.WriteValue(contact.Value);
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the connection point out.
        /// </summary>
        /// <param name="xmlWriter">The Xml writer.</param>
        /// <param name="output">The output.</param>
        /// <param name="elementRectangle">The element rectangle.</param>
        protected void WriteConnectionPointOut(XmlWriter xmlWriter, IConnectable output, Rectangle elementRectangle)
        {
            xmlWriter.WriteStartElement("connectionPointOut");
            // An output point records only its relative position; the lines leaving it are stored
            // by the connectionPointIn of whatever element they reach.
            WriteRelPositionTag(xmlWriter, output.GetConnectionPoint(), elementRectangle);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the connection point in.
        /// </summary>
        /// <param name="xmlWriter">The Xml writer.</param>
        /// <param name="diagram">The diagram.</param>
        /// <param name="input">The input.</param>
        /// <param name="elementRectangle">The element rectangle.</param>
        protected void WriteConnectionPointIn(XmlWriter xmlWriter, LDDiagram diagram, IConnectable input,
                                              Rectangle elementRectangle)
        {
            // Two cases. If outputs feed this input, one connection is written per output path,
            // carrying the output name and its parent's localId. If none do but a line still
            // arrives, the path is traced back to its first element and written as coming from the
            // left rail.
            xmlWriter.WriteStartElement("connectionPointIn");
            WriteRelPositionTag(xmlWriter, input.GetConnectionPoint(), elementRectangle);
            List<Output> outputs = diagram.GetOutputsForConnectableElement(input);
            if (outputs != null && outputs.Count > 0)
            {
                foreach (Output output in outputs)
                {
                    List<Line> lines = diagram.GetLinesFromOutputToInputOrBranchPoint(output, input);
                    // An output with no path to this input writes nothing.
                    if (lines != null)
                    {
                        xmlWriter.WriteStartElement("connection");
                        xmlWriter.WriteAttributeString("formalParameter", output != null ? output.Name : string.Empty);
                        xmlWriter.WriteAttributeString("refLocalId", output != null ? output.Parent.LocalId.ToString() : string.Empty);
                        lines.Reverse();
                        WriteLinePositions(xmlWriter, lines); 
                        xmlWriter.WriteEndElement();
                    }
                }
            }
            else if (input.PreviousElement != null)
            {
                // The element before the input must be a Line; any other type throws
                // InvalidCastException on this cast.
                IConnectable elemToStart = (Line)input.PreviousElement;
                // Walks PreviousElement links back to the head of the chain, the element with no
                // predecessor, so the written path starts where the chain begins.
                while (elemToStart.PreviousElement != null)
                {
                    elemToStart = elemToStart.PreviousElement;
                }
                List<Line> lines = diagram.GetLinesFromOutputToInputOrBranchPoint(elemToStart, input);
                xmlWriter.WriteStartElement("connection");
                xmlWriter.WriteAttributeString("formalParameter", string.Empty);
                // 0 is the left rail id from WriteRails; on load it leaves the source element
                // null, so the rebuilt first line gets no predecessor.
                xmlWriter.WriteAttributeString("refLocalId", "0");
                lines.Reverse();
                WriteLinePositions(xmlWriter, lines); 
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }


        /// <summary>
        /// Writes the constants.
        /// </summary>
        /// <param name="xmlWriter">The Xml writer.</param>
        /// <param name="diagram">The diagram.</param>
        protected void WriteConstants(XmlWriter xmlWriter, LDDiagram diagram)
        {
            // Constants are written as inVariable elements with constant="True" and only an
            // outgoing point, so on load they are never queued for connections. value is always
            // written because ReadConstants reads it without a null check.
            foreach (Constant constant in diagram.GetElements<Constant>())
            {
                xmlWriter.WriteStartElement("inVariable");
                xmlWriter.WriteAttributeString("height", constant.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("localId", constant.LocalId.ToString());
                xmlWriter.WriteAttributeString("width", constant.Rectangle.Width.ToString());
                xmlWriter.WriteAttributeString("constant", bool.TrueString);
                xmlWriter.WriteAttributeString("pouIO", constant.IsPOUInputOrOutput.ToString());

                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", constant.Rectangle.X.ToString());
                xmlWriter.WriteAttributeString("y", constant.Rectangle.Y.ToString());
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("connectionPointOut");
                WriteRelPositionTag(xmlWriter, constant.Output.GetConnectionPoint(), constant.Rectangle);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("expression");
                xmlWriter.WriteValue(constant.Name);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("value");
                xmlWriter.WriteValue(constant.Value);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the blocks and functions.
        /// </summary>
        /// <param name="xmlWriter">The Xml writer.</param>
        /// <param name="diagram">The diagram.</param>
        protected void WriteBlocksAndFunctions(XmlWriter xmlWriter, LDDiagram diagram)
        {
            // Sorted ascending by ExecutionNumber so that document order equals execution order;
            // ReadBlocksAndFunctions numbers blocks 1, 2, 3 in document order, which restores the
            // numbers. Example: blocks numbered 3, 1, 2 are written in order 1, 2, 3. List.Sort is
            // unstable, so blocks with equal numbers may swap.
            List<Block> blocks = diagram.GetElements<Block>();
            // order the blocks by ExecutionNumber
            blocks.Sort(delegate (Block block1, Block block2)
            {
                return block1.ExecutionNumber.CompareTo(block2.ExecutionNumber);
            });

            foreach (Block block in blocks)
            {
                xmlWriter.WriteStartElement("block");
                xmlWriter.WriteAttributeString("height", block.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("instanceName", block.Name);
                xmlWriter.WriteAttributeString("localId", block.LocalId.ToString());
                // typeName is the VMCode for a Function and the full type name otherwise. Any
                // block that is not a Function is cast to FunctionBlock, so another Block subtype
                // throws here. On load, VMCode is matched against function versions and the full
                // name, then the short name, against blocks.
                xmlWriter.WriteAttributeString("typeName",
                                               block is Function ? ((Function)block).VMCode : ((FunctionBlock)block).FullTypeName);
                xmlWriter.WriteAttributeString("width", block.Rectangle.Width.ToString());

                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", block.Rectangle.X.ToString());
                xmlWriter.WriteAttributeString("y", block.Rectangle.Y.ToString());
                xmlWriter.WriteEndElement();

                // input
                xmlWriter.WriteStartElement("inputVariables");
                // Inputs follow block.Inputs order, and the reader pairs them with the rebuilt
                // block's inputs by index, so this order must match the block's pin order.
                foreach (Input input in block.Inputs)
                {
                    xmlWriter.WriteStartElement("variable");
                        xmlWriter.WriteAttributeString("formalParameter", input.Name);
                    if (input.Negated)
                    {
                        xmlWriter.WriteAttributeString("negated", "true");
                    }
                    // Each input's point is relative to that input's own rectangle, while the
                    // outputs below use the block rectangle.
                    WriteConnectionPointIn(xmlWriter, diagram, input, input.Rectangle);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();

                // inout
                xmlWriter.WriteStartElement("inOutVariables");
                // Always written empty; ReadBlocksAndFunctions does not read it.
                xmlWriter.WriteEndElement();

                // output
                xmlWriter.WriteStartElement("outputVariables");
                // Outputs are also paired by index on load, and the file must not list more
                // outputs than the rebuilt block has.
                foreach (Output output in block.Outputs)
                {
                    xmlWriter.WriteStartElement("variable");
                    xmlWriter.WriteAttributeString("formalParameter", output.Name);
                    if (output.Negated)
                    {
                        xmlWriter.WriteAttributeString("negated", "true");
                    }
                    WriteConnectionPointOut(xmlWriter, output, block.Rectangle);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the coils.
        /// </summary>
        /// <param name="xmlWriter">The Xml writer.</param>
        /// <param name="diagram">The diagram.</param>
        protected void WriteCoils(XmlWriter xmlWriter, LDDiagram diagram)
        {
            // Same layout as a contact, with the CoilEnum name as type so ReadCoils can parse it
            // back.
            foreach (Coil coil in diagram.GetElements<Coil>())
            {
                xmlWriter.WriteStartElement("coil");
                xmlWriter.WriteAttributeString("height", coil.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("localId", coil.LocalId.ToString());
                xmlWriter.WriteAttributeString("width", coil.Rectangle.Width.ToString());
                xmlWriter.WriteAttributeString("type", coil.CoilType.ToString());
                xmlWriter.WriteAttributeString("pouIO", coil.IsPOUInputOrOutput.ToString());

                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", coil.Rectangle.X.ToString());
                xmlWriter.WriteAttributeString("y", coil.Rectangle.Y.ToString());
                xmlWriter.WriteEndElement();

                WriteConnectionPointIn(xmlWriter, diagram, coil.Input, coil.Rectangle);
                WriteConnectionPointOut(xmlWriter, coil.Output, coil.Rectangle);

                xmlWriter.WriteStartElement("expression");
                xmlWriter.WriteValue(coil.Name);
                xmlWriter.WriteEndElement();

                if (coil.Value != null)
                {
                    xmlWriter.WriteStartElement("value");
                    xmlWriter.WriteValue(coil.Value);
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the output variable.
        /// </summary>
        /// <param name="xmlWriter">The Xml writer.</param>
        /// <param name="diagram">The diagram.</param>
        protected void WriteOutputVariable(XmlWriter xmlWriter, LDDiagram diagram)
        {
            // outVariable holds only an incoming point; negated comes from the input's Negated
            // flag and is written only when true.
            foreach (OutputVariable outVar in diagram.GetElements<OutputVariable>())
            {
                xmlWriter.WriteStartElement("outVariable");
                xmlWriter.WriteAttributeString("height", outVar.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("localId", outVar.LocalId.ToString());
                xmlWriter.WriteAttributeString("width", outVar.Rectangle.Width.ToString());
                xmlWriter.WriteAttributeString("pouIO", outVar.IsPOUInputOrOutput.ToString());
                if (outVar.Input.Negated)
                {
                    xmlWriter.WriteAttributeString("negated", "true");
                }

                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", outVar.Rectangle.X.ToString());
                xmlWriter.WriteAttributeString("y", outVar.Rectangle.Y.ToString());
                xmlWriter.WriteEndElement();

                WriteConnectionPointIn(xmlWriter, diagram, outVar.Input, outVar.Rectangle);

                xmlWriter.WriteStartElement("expression");
                xmlWriter.WriteValue(outVar.Name);
                xmlWriter.WriteEndElement();

                if (outVar.Value != null)
                {
                    xmlWriter.WriteStartElement("value");
                    xmlWriter.WriteValue(outVar.Value);
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Rebuilds each contact from its attributes and children, then queues the node so its
        /// incoming connection is rebuilt once all elements exist; fbdNode receives the LD body
        /// node from ToDiagram.
        /// </summary>
        protected void ReadContacts(XmlDocument xmlDoc, LDDiagram diagram, XmlNode fbdNode)
        {
            XmlNodeList contacts = fbdNode.SelectNodes("contact");
            foreach (XmlNode contactNode in contacts)
            {
                Contact contact = new Contact(null);
                // Convert.ToInt16 limits localId, width and height to -32768..32767; larger values
                // throw OverflowException.
                contact.LocalId = Convert.ToInt16(contactNode.Attributes["localId"].InnerXml);
                // Enum.Parse is case-sensitive here and throws ArgumentException for a name that
                // is not a ContactEnum member.
                contact.ContactType =
                    (ContactEnum)Enum.Parse(typeof(ContactEnum), contactNode.Attributes["type"].InnerXml);

                int width = Convert.ToInt16(contactNode.Attributes["width"].InnerXml);
                int height = Convert.ToInt16(contactNode.Attributes["height"].InnerXml);

                XmlNode positionNode = contactNode.SelectSingleNode("position");
                // ReadPosition gives the rectangle's top-left corner; width and height come from
                // the attributes read above.
                Point p = ReadPosition(positionNode);
                contact.Rectangle = new Rectangle(p.X, p.Y, width, height);

                XmlNode expressionNode = contactNode.SelectSingleNode("expression");
                String nameContact = expressionNode.InnerXml;
                contact.Name = nameContact;

                // pouIO is optional; without it, IsPOUInputOrOutput keeps the value the new
                // contact already has.
                XmlAttribute pouIO = contactNode.Attributes["pouIO"];
                if (pouIO != null)
                {
                    contact.IsPOUInputOrOutput = Convert.ToBoolean(pouIO.InnerXml);
                }

                XmlNode valueNode = contactNode.SelectSingleNode("value");
                if (valueNode != null)
                {
                    contact.Value = valueNode.InnerXml;
                }

                // The lookup needs a localVars variable with exactly this name; with none, types
                // is null and the next line throws NullReferenceException.
                XmlNode types = xmlDoc.SelectSingleNode(String.Format(XPATH_TYPES_POUS_POU_INTERFACE_LOCALVARS_VARIABLE_BY_NAME, nameContact));
                contact.Type = new BuildInTypeInfo(types.FirstChild.Name);
                
                diagram.Elements.Add(contact);
                // Queued rather than connected now, because the element feeding this contact may
                // appear later in the document.
                _connectionsToLoad.Add(contactNode, contact);
            }
        }

        /// <summary>
        /// Rebuilds inVariable elements as constants with name, geometry, value, optional pouIO and
        /// their type from localVars; they are not queued, as they have no incoming connection.
        /// </summary>
        protected void ReadConstants(XmlDocument xmlDoc, LDDiagram diagram, XmlNode fbdNode)
        {
            XmlNodeList constants = fbdNode.SelectNodes("inVariable");
            foreach (XmlNode constantNode in constants)
            {
                Constant constant = new Constant(null);
                constant.LocalId = Convert.ToInt16(constantNode.Attributes["localId"].InnerXml);

                int width = Convert.ToInt16(constantNode.Attributes["width"].InnerXml);
                int height = Convert.ToInt16(constantNode.Attributes["height"].InnerXml);

                XmlNode positionNode = constantNode.SelectSingleNode("position");
                Point p = ReadPosition(positionNode);
                constant.Rectangle = new Rectangle(p.X, p.Y, width, height);

                XmlNode expressionNode = constantNode.SelectSingleNode("expression");
                String nameConstant = expressionNode.InnerXml;
                constant.Name = nameConstant;

                XmlNode valueNode = constantNode.SelectSingleNode("value");
                // The value child is required here; a missing one gives null and InnerXml throws.
                constant.Value = valueNode.InnerXml;

                XmlAttribute pouIO = constantNode.Attributes["pouIO"];
                if (pouIO != null)
                {
                    constant.IsPOUInputOrOutput = Convert.ToBoolean(pouIO.InnerXml);
                }

                XmlNode types = xmlDoc.SelectSingleNode(String.Format(XPATH_TYPES_POUS_POU_INTERFACE_LOCALVARS_VARIABLE_BY_NAME, nameConstant));
                constant.Type = new BuildInTypeInfo(types.FirstChild.Name);

                diagram.Elements.Add(constant);
            }
        }

        /// <summary>
        /// Creates one block or function per block element. typeName is searched first in
        /// loaderNamespaces, then in previousNamesp, which marks IsMissingImport and adds a
        /// warning. If both fail, an invalid placeholder is built with errors. A second pass queues
        /// every input variable node for connection loading.
        /// </summary>
        protected void ReadBlocksAndFunctions(XmlDocument xmlDoc, LDDiagram diagram, XmlNode fbdNode,
                                              LoaderList loaderNamespaces, LoaderList previousNamesp, out List<MessageNotifier> messages)
        {
            // The list is created on the first lookup miss and then shared by all later blocks; it
            // stays null when every type resolves in loaderNamespaces.
            messages = null;
            XmlNodeList blocks = fbdNode.SelectNodes("block");
            // Incremented before use, so the first block element gets 1, the second 2, following
            // the document order WriteBlocksAndFunctions produced.
            int executionNumber = 0;
            // Keeps each block node with its created block for the input pass after this loop.
            Dictionary<XmlNode, Block> nodeBlockMapping = new Dictionary<XmlNode, Block>();
            foreach (XmlNode blockNode in blocks)
            {
                executionNumber++;
                string typeName = blockNode.Attributes["typeName"].InnerXml;
                Block block = null;

                // first search in namespace
                BlockInfo b = null;
                FunctionInfo f = null;
                foreach (NamespaceInfo loader in loaderNamespaces)
                {
                    // A typeName without a space is matched against Blocks, first by FullName with
                    // ordinal case-insensitive comparison, then by short Name with current-culture
                    // case folding. A typeName with a space is looked up only in ENOBlocks by
                    // Name.
                    if (typeName.IndexOf(' ') == -1) // no space direct insertion
                    {
                        b = loader.Blocks.Find(delegate (BlockInfo b1)
                        { return String.Equals(b1.FullName, typeName, StringComparison.OrdinalIgnoreCase); });
                        if (b == null)
                        {
                            b = loader.Blocks.Find(delegate (BlockInfo b1)
                            { return string.Compare(b1.Name, typeName, StringComparison.CurrentCultureIgnoreCase) == 0; });
                        }
                    }
                    else if (loader.ENOBlocks != null)
                    {
                        b = loader.ENOBlocks.Find(delegate (BlockInfo b1)
                        { return string.Compare(b1.Name, typeName, StringComparison.CurrentCultureIgnoreCase) == 0; });
                    }
                    else
                    {
                        b = null;
                    }
                    if (b != null)
                    {
                        // A block match ends the namespace search at once, so functions in this
                        // namespace are not checked.
                        block = new LDFunctionBlock(b, executionNumber);
                        break;
                    }
                    // Function versions are matched by exact, case-sensitive VMCode whether or not
                    // typeName contains a space; the LDFunction is built from the whole
                    // FunctionsInfo plus the matching code.
                    foreach (FunctionsInfo loaderFunction in loader.Functions)
                    {
                        f = loaderFunction.Versions.Find(delegate (FunctionInfo f1) { return f1.VMCode == typeName; });
                        if (f != null)
                        {
                            block = new LDFunction(loaderFunction, executionNumber, typeName);
                            break;
                        }
                    }
                    // The search stops at the first namespace that yields a match, so namespace
                    // order decides which match wins.
                    if (block != null)
                    {
                        break;
                    }
                }

                // at least blocks and functions to load should be in the namespace
                if (block == null)
                {
                    // try to search in previous loaded namespaces
                    foreach (NamespaceInfo prev in previousNamesp)
                    {
                        // Same search order as above, now over previously loaded namespaces.
                        if (typeName.IndexOf(' ') == -1) // no space direct insertion
                        {
                            b = prev.Blocks.Find(delegate (BlockInfo b1)
                            { return String.Equals(b1.FullName, typeName, StringComparison.OrdinalIgnoreCase); });
                            if (b == null)
                            {
                                b = prev.Blocks.Find(delegate (BlockInfo b1)
                                { return string.Compare(b1.Name, typeName, StringComparison.CurrentCultureIgnoreCase) == 0; });
                            }
                        }
                        else if (prev.ENOBlocks != null)
                        {
                            b = prev.ENOBlocks.Find(delegate (BlockInfo b1)
                                    {
                                        return string.Compare(b1.Name, typeName, StringComparison.CurrentCultureIgnoreCase) == 0;
                                    });
                        }
                        else
                        {
                            b = null;
                        }
                        if (b != null)
                        {
                            block = new LDFunctionBlock(b, executionNumber);
                            // Found only outside the current namespaces, so the block is flagged
                            // as a missing import.
                            block.IsMissingImport = true;
                            break;
                        }
                        foreach (FunctionsInfo loaderFunction in prev.Functions)
                        {
                            f = loaderFunction.Versions.Find(delegate (FunctionInfo f1) { return f1.VMCode == typeName; });
                            if (f != null)
                            {
                                block = new LDFunction(loaderFunction, executionNumber, typeName);
                                block.IsMissingImport = true;
                                break;
                            }
                        }
                        if (block != null)
                        {
                            break;
                        }
                    }

                    // Every block not found in loaderNamespaces adds one message here: a warning
                    // when a previous namespace supplied it, otherwise an error.
                    if (messages == null)
                    {
                        messages = new List<MessageNotifier>();
                    }
                    if (block == null)
                    {
                        messages.Add(new MessageNotifier(MessageNotifier.mnType.mnError, string.Format(Strings.NotFoundImportName, typeName)));
                    }
                    else
                    {
                        messages.Add(new MessageNotifier(MessageNotifier.mnType.mnWarning, string.Format(Strings.FoundNameFromPrevious, typeName)));
                    }
                }

                string name = blockNode.Attributes["instanceName"].InnerXml;

                if (block == null)
                {
                    // messages is non-null here, because a null block is only possible after the
                    // lookup-miss branch above created the list. An unresolved type therefore ends
                    // with two error messages and a placeholder block.
                    messages.Add(new MessageNotifier(MessageNotifier.mnType.mnError, string.Format(Strings.CreatedPlaceholder, typeName))); // create fake block that shows the name of the failed to add and that is not a block/function
                    block = new LDFunctionBlock();
                    // typeName is set before PrepareRectangle; both Name and Rectangle are
                    // replaced further down by the stored instanceName and saved geometry.
                    block.Name = typeName;
                    block.IsMissingImport = true;
                    block.IsInvalid = true;
                    // create inputs and outputs
                    XmlNodeList inputNodes = blockNode.SelectNodes("inputVariables/variable");
                    int inputNumber = 0;
                    foreach (XmlElement inputNode in inputNodes)
                    {
                        string inputName = inputNode.Attributes["formalParameter"].InnerXml;
                        LDInput input = new LDInput();
                        input.Name = inputName;
                        input.Parent = block;
                        input.Number = inputNumber;
                        block.Inputs.Add(input);

                        inputNumber++;
                    }
                    inputNumber = 0;
                    // The output loop reuses the input loop's variables but builds LDOutput pins
                    // on block.Outputs.
                    inputNodes = blockNode.SelectNodes("outputVariables/variable");
                    foreach (XmlElement inputNode in inputNodes)
                    {
                        string inputName = inputNode.Attributes["formalParameter"].InnerXml;
                        LDOutput output = new LDOutput();
                        output.Name = inputName;
                        output.Parent = block;
                        output.Number = inputNumber;
                        block.Outputs.Add(output);

                        inputNumber++;
                    }
                    block.Rectangle = block.PrepareRectangle();
                }

                // Applied to found and placeholder blocks alike: the stored localId, geometry and
                // instance name overwrite what the constructors set.
                block.LocalId = Convert.ToInt16(blockNode.Attributes["localId"].InnerXml);

                int width = Convert.ToInt16(blockNode.Attributes["width"].InnerXml);
                int height = Convert.ToInt16(blockNode.Attributes["height"].InnerXml);
                XmlNode positionNode = blockNode.SelectSingleNode("position");
                Point p = ReadPosition(positionNode);
                block.Rectangle = new Rectangle(p.X, p.Y, width, height);

                block.Name = name;

                // inputs
                XmlNodeList inputVariables = blockNode.SelectNodes("inputVariables/variable");
                // A function whose file lists more inputs than it has gets extra inputs;
                // numberOfDefaultInputs counts inputs whose name contains '*'. Example: 3 inputs,
                // 2 with '*', file lists 5, so the call is ChangeNumberOfInputs(2, 5 - (3 - 2)) =
                // (2, 4). The second argument is the file's input count less the inputs without
                // '*'.
                if (inputVariables.Count > block.Inputs.Count && block is Function)   // need to add some extended inputs !!!!!
                {
                    int numberOfDefaultInputs = block.Inputs.FindAll(i => i.Name.Contains("*")).Count;
                    ((Function)block).ChangeNumberOfInputs(numberOfDefaultInputs, inputVariables.Count - (block.Inputs.Count - numberOfDefaultInputs));
                }
                // outputs
                XmlNodeList outputVariables = blockNode.SelectNodes("outputVariables/variable");
                // Outputs are paired by index; more file outputs than block.Outputs entries throws
                // ArgumentOutOfRangeException. Only a negated value of exactly "true" sets
                // Negated.
                for (int i1 = 0; i1 < outputVariables.Count; i1++)
                {
                    Output output = block.Outputs[i1];
                    XmlNode outputNode = outputVariables[i1];
                    string name1 = outputNode.Attributes["formalParameter"].InnerXml;
                    if (outputNode.Attributes["negated"] != null)
                    {
                        if (outputNode.Attributes["negated"].InnerXml == "true")
                        {
                            output.Negated = true;
                        }
                    }
                }

                // Only a Function or FunctionBlock is added to diagram.Elements; the mapping below
                // records the block either way.
                Function fuc = block as Function;
                if (fuc != null)
                    diagram.Elements.Add(fuc);
                else
                {
                    FunctionBlock funcbl = block as FunctionBlock;
                    if (funcbl != null)
                        diagram.Elements.Add(funcbl);
                }
                nodeBlockMapping.Add(blockNode, block);

            }
            // This pass runs after ChangeNumberOfInputs for every block, so extended inputs
            // already exist for the index lookup; each input variable node is queued with its
            // owning block and its negation applied.
            foreach (KeyValuePair<XmlNode, Block> mapping in nodeBlockMapping)
            {
                // inputs
                XmlNodeList inputVariables = mapping.Key.SelectNodes("inputVariables/variable");
                for (int i1 = 0; i1 < inputVariables.Count; i1++)
                {
                    // block.Inputs must hold at least as many entries as the file lists, or
                    // indexing throws ArgumentOutOfRangeException.
                    Input input = mapping.Value.Inputs[i1];
                    XmlNode inputNode = inputVariables[i1];
                    string name1 = inputNode.Attributes["formalParameter"].InnerXml;
                    // The key is the variable node, whose connectionPointIn belongs to this single
                    // input. ReadConnections later picks the exact pin from the path's end point
                    // through GetElement, with the block as parent.
                    _connectionsToLoad.Add(inputNode, mapping.Value);
                    if (inputNode.Attributes["negated"] != null)
                    {
                        if (inputNode.Attributes["negated"].InnerXml == "true")
                        {
                            input.Negated = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors ReadContacts for coil elements: type is parsed as a CoilEnum name, and each node
        /// is queued for its incoming connection.
        /// </summary>
        protected void ReadCoils(XmlDocument xmlDoc, LDDiagram diagram, XmlNode fbdNode)
        {
            XmlNodeList coils = fbdNode.SelectNodes("coil");
            foreach (XmlNode coilNode in coils)
            {
                Coil coil = new Coil(null);
                coil.LocalId = Convert.ToInt16(coilNode.Attributes["localId"].InnerXml);
                coil.CoilType = (CoilEnum)Enum.Parse(typeof(CoilEnum), coilNode.Attributes["type"].InnerXml);

                int width = Convert.ToInt16(coilNode.Attributes["width"].InnerXml);
                int height = Convert.ToInt16(coilNode.Attributes["height"].InnerXml);

                XmlNode positionNode = coilNode.SelectSingleNode("position");
                Point p = ReadPosition(positionNode);
                coil.Rectangle = new Rectangle(p.X, p.Y, width, height);

                XmlNode expressionNode = coilNode.SelectSingleNode("expression");
                String nameCoil = expressionNode.InnerXml;
                coil.Name = nameCoil;

                XmlAttribute pouIO = coilNode.Attributes["pouIO"];
                if (pouIO != null)
                {
                    coil.IsPOUInputOrOutput = Convert.ToBoolean(pouIO.InnerXml);
                }

                XmlNode valueNode = coilNode.SelectSingleNode("value");
                if (valueNode != null)
                {
                    coil.Value = valueNode.InnerXml;
                }

                // As for contacts, a coil name without a localVars entry leaves types null and the
                // next line throws.
                XmlNode types = xmlDoc.SelectSingleNode(String.Format(XPATH_TYPES_POUS_POU_INTERFACE_LOCALVARS_VARIABLE_BY_NAME, nameCoil));
                coil.Type = new BuildInTypeInfo(types.FirstChild.Name);
                
                diagram.Elements.Add(coil);
                _connectionsToLoad.Add(coilNode, coil);
            }
        }

        /// <summary>
        /// Rebuilds outVariable elements with name, geometry, optional pouIO and value, and their
        /// type from localVars, then queues each for its incoming connection.
        /// </summary>
        protected void ReadOutputVariables(XmlDocument xmlDoc, LDDiagram diagram, XmlNode ldNode)
        {
            XmlNodeList outputVariables = ldNode.SelectNodes("outVariable");
            foreach (XmlNode outputVarNode in outputVariables)
            {
                OutputVariable outVar = new OutputVariable(null);
                outVar.LocalId = Convert.ToInt16(outputVarNode.Attributes["localId"].InnerXml);

                int width = Convert.ToInt16(outputVarNode.Attributes["width"].InnerXml);
                int height = Convert.ToInt16(outputVarNode.Attributes["height"].InnerXml);

                XmlNode positionNode = outputVarNode.SelectSingleNode("position");
                Point p = ReadPosition(positionNode);
                outVar.Rectangle = new Rectangle(p.X, p.Y, width, height);

                XmlNode expressionNode = outputVarNode.SelectSingleNode("expression");
                String nameOutputVariable = expressionNode.InnerXml;
                outVar.Name = nameOutputVariable;

                XmlAttribute pouIO = outputVarNode.Attributes["pouIO"];
                if (pouIO!=null)
                {
                    outVar.IsPOUInputOrOutput = Convert.ToBoolean(pouIO.InnerXml);
                }

                XmlNode valueNode = outputVarNode.SelectSingleNode("value");
                if (valueNode != null)
                {
                    outVar.Value = valueNode.InnerXml;
                }

                XmlNode types = xmlDoc.SelectSingleNode(string.Format(XPATH_TYPES_POUS_POU_INTERFACE_LOCALVARS_VARIABLE_BY_NAME, nameOutputVariable));
                outVar.Type = new BuildInTypeInfo(types.FirstChild.Name);

                _connectionsToLoad.Add(outputVarNode, outVar);
                diagram.Elements.Add(outVar);
            }
        }

        /// <summary>
        /// Reads a connection point in.
        /// </summary>
        /// <param name="diagram">The diagram.</param>
        /// <param name="elementNode">The element node.</param>
        /// <param name="parent">The parent element of the connection.</param>
        protected void ReadConnectionPointIn(LDDiagram diagram, XmlNode elementNode, IParent parent)
        {
            // The relative position is read once and passed with every connection; an element fed
            // by several outputs has several connection children, each rebuilt separately for the
            // same parent.
            XmlNode positionNode = elementNode.SelectSingleNode("connectionPointIn/relPosition");
            XmlNodeList connections = elementNode.SelectNodes("connectionPointIn/connection");
            foreach (XmlNode connectionNode in connections)
            {
                ReadConnections(diagram, connectionNode, parent, ReadPosition(positionNode));
            }
        }

        /// <summary>
        /// Requires a rightPowerRail element. Each connectionPointIn with a relPosition rebuilds
        /// only its first connection child, with null as the next element, so the last line of that
        /// path attaches to no input.
        /// </summary>
        protected void ReadRightPowerRail(XmlDocument xmlDoc, LDDiagram diagram, XmlNode ldNode)
        {
            XmlNode rightPowerRail = ldNode.SelectSingleNode("rightPowerRail");
            XmlNodeList conectionPointsIn = rightPowerRail.SelectNodes("connectionPointIn");
            foreach (XmlNode connectionPointIn in conectionPointsIn)
            {
                XmlNode connectionRelPositionNode = connectionPointIn.SelectSingleNode("relPosition");
                if (connectionRelPositionNode != null)
                {
                    ReadConnections(diagram, connectionPointIn.SelectSingleNode("connection"), null,
                                    ReadPosition(connectionRelPositionNode));
                }
            }
        }
        /// <summary>
        /// Manages the creation of lines and branch point and all the associations between connection point in and connection point out.
        /// </summary>
        /// <param name="diagram">The diagram</param>
        /// <param name="connectionNode">The connection node</param>
        /// <param name="nextParentElement">The element to which load the connection</param>
        /// <param name="relPosition">The connection position</param>
        protected void ReadConnections(LDDiagram diagram, XmlNode connectionNode, IParent nextParentElement,
                                       Point relPosition)
        {
            #region Memorizzo tutte le linee in una lista

            // Builds the segments of one stored path and links them into the chain of source
            // output, lines, branch point sides and target input. If the first segment already
            // exists, the path shares its start with one loaded earlier, and only the part after
            // the last known branch point is built. Otherwise segments run from the source to the
            // first existing branch point.
            List<Line> newLines = new List<Line>();
            // A connection point without a connection child has nothing to build.
            if (connectionNode == null) return;
            int refLocalId;
            // A missing or non-numeric refLocalId leaves 0; ids 0 and 1, the rails, give a null
            // parentLine.
            int.TryParse(connectionNode.Attributes["refLocalId"].InnerXml, out refLocalId);
            // get the parent element (input/output/signal/...)
            IParent parentLine = refLocalId > 1 ? diagram.GetElementByLocalId(refLocalId) : null;
            XmlNodeList positionNodes = connectionNode.SelectNodes("position");
            List<PositionInfo> positions = new List<PositionInfo>();
            foreach (XmlNode positionNode in positionNodes)
            {
                positions.Add(ReadPositionInfo(positionNode));
            }
            // Restores source-first order, undoing the reversal made when writing: positions[0]
            // now lies at the source output and the last entry at the target input. At least two
            // positions are required.
            positions.Reverse();

            Point from = positions[0].Point;
            Point to = positions[1].Point;
            Line newLine = new LDLine()
            {
                From = from,
                To = to,
            };

            // A line with the same two end points is already in the diagram, so this path shares
            // its start with one loaded earlier and branches off it.
            LDLine existingLine = (LDLine)diagram.GetLineByPositions(newLine.From, newLine.To);
            if (existingLine != null)
            {
                // Find, searching from last to head, the (last) branch point
                PositionInfo lastBranch = positions.FindLast(p => p.BranchPointLocation != null &&
                                                                  diagram.GetBranchPointByPosition(
                                                                      (Point)p.BranchPointLocation) != null);
                if (lastBranch != null)
                {
                    diagram.GetBranchPointByPosition((Point)lastBranch.BranchPointLocation);
                }
                // Building resumes just after the last position whose branch point already exists,
                // or from index 1 if there is none. Example: positions 0..5 with a known branch
                // point at index 2 give segments 2→3, 3→4 and 4→5.
                int branchStartIndex = lastBranch != null ? positions.IndexOf(lastBranch) + 1 : 1;
                for (int i = branchStartIndex; i < positions.Count; i++)
                {
                    // populate new lines from point i-1 to point i
                    from = positions[i - 1].Point;
                    to = positions[i].Point;
                    LDLine newLine2 = new LDLine()
                    {
                        From = from,
                        To = to,
                    };
                    // Reaching an existing segment ends the call before AddRange, so none of the
                    // lines collected in newLines by this call are added.
                    existingLine = (LDLine)diagram.GetLineByPositions(newLine2.From, newLine2.To);
                    if (existingLine != null) return; // if the connection already exists, nothing has to be created => return for entire function
                    newLines.Add(newLine2);

                    // manage first of the new lines if needed
                    if (i == 1)
                    {
                        Output firstOutput  = ((IDrawable)parentLine).GetElement(positions[0].Point) as Output;
                        if (firstOutput != null)
                        {
                            firstOutput.NextElement = newLine2;
                            newLine2.PreviousElement = firstOutput;
                        }
                    }
                    else if (positions[(i-1)].BranchPointInputOrOutput !=null && positions[(i-1)].BranchPointInputOrOutput == PelleRa.GraphicEditor.Classes.Diagram.BranchPointInputOrOutput.TypeEnum.Output)
                    {
                        // The branch point has an input/output in the direction given by BranchPointDirection of the previous element.
                        // I take this BranchPoint and link the Input/Output chosen with a line.
                        BranchPoint branchPoint = diagram.GetBranchPointByPosition(
                            (Point)positions[(i-1)].BranchPointLocation);
                        // positions[i-1] is an Output side of a known branch point: the new line
                        // leaves the side named by that position's BranchPointDirection.
                        BranchPointInputOrOutput inputOrOutput = branchPoint.GetInputOrOutputByDirection((DirectionEnum)positions[(i-1)].BranchPointDirection);
                        inputOrOutput.NextElement = newLine2;
                        newLine2.PreviousElement = inputOrOutput;
                    }
                    else if (newLines.Count >= 2)
                    {
                        // Otherwise the new line continues from the previous new line.
                        Line previousLine = newLines[newLines.Count - 2];
                        newLine2.PreviousElement = previousLine;
                        previousLine.NextElement = newLine2;
                    }
                    // manage last of the new lines if needed
                    if (i == positions.Count - 1)
                    { 
                        // On the last segment the target input is found. Contacts, coils and
                        // output variables have a single Input; for blocks and functions, the pin
                        // under the final point is taken through GetElement, and the cast throws
                        // if it is not an Input. A null nextParentElement attaches nothing.
                        Input nextInput = null;
                        if (nextParentElement is Contact)
                        {
                            nextInput = (nextParentElement as Contact).Input;
                        }
                        else if (nextParentElement is Coil)
                        {
                            nextInput = (nextParentElement as Coil).Input;
                        }
                        else if (nextParentElement is OutputVariable)
                        {
                            nextInput = (nextParentElement as OutputVariable).Input;
                        }
                        else if (nextParentElement is FunctionBlock)
                        {
                            nextInput =
                                (Input)((nextParentElement as FunctionBlock).GetElement(positions[positions.Count - 1].Point));
                        }
                        else if (nextParentElement is Function)
                        {
                            nextInput =
                                (Input)((nextParentElement as Function).GetElement(positions[positions.Count - 1].Point));
                        }
                        if (nextInput != null)
                        {
                            newLine2.NextElement = nextInput;
                            nextInput.PreviousElement = newLine2;
                        }
                    }
                    // manage if there is a branch point added
                    if (positions[i].BranchPointInputOrOutput != null)
                    {
                        // A position marked as a branch point gets or creates that branch point at
                        // the stored location, keeping BranchPoint's own rectangle size. The new
                        // line then ends on the side given by BranchPointDirection.
                        BranchPoint branchPoint = diagram.GetBranchPointByPosition(
                            (Point)positions[i].BranchPointLocation);
                        if (branchPoint == null)
                        {
                            branchPoint = new BranchPoint();
                            branchPoint.Rectangle = new Rectangle(((Point)positions[i].BranchPointLocation).X,
                                                                  ((Point)positions[i].BranchPointLocation).Y,
                                                                  branchPoint.Rectangle
                                                                             .Width,
                                                                  branchPoint.Rectangle
                                                                             .Height);
                            diagram.Elements.Add(branchPoint);
                        }
                        BranchPointInputOrOutput inputOrOutput =
                            branchPoint.GetInputOrOutputByDirection(
                                (DirectionEnum)positions[i].BranchPointDirection);
                        inputOrOutput.PreviousElement = newLine2;
                        newLine2.NextElement = inputOrOutput;
                        i++; // i increases to overcome the end of the branch
                    }
                }
                // All lines of this route are added together; the links set above already point
                // into them.
                diagram.Elements.AddRange(newLines.ToArray());
                return;
            }
            #endregion

            #region Creo tutte le linee e lo associo alla lista appena creata sopra

            // Find, searching from head, the first branch point already in the diagram
            PositionInfo pos1 = positions.Find(p => p.BranchPointLocation != null &&
                                                    diagram.GetBranchPointByPosition((Point)p.BranchPointLocation) !=
                                                    null);
            // Second route: bp is the first branch point along the path that is already in the
            // diagram, and building stops at its position.
            BranchPoint bp = pos1 != null ? diagram.GetBranchPointByPosition((Point)pos1.BranchPointLocation) : null;
            int startIndex = 1;
            int endIndex = positions.Count - 1;
            if (bp != null)
            {
                endIndex = positions.IndexOf(pos1);
            }

            // If the end position is itself a branch point location, one more segment is included.
            // Example: 6 positions with the first existing branch point at index 2 give endIndex
            // 2, then 3, so segments 0→1, 1→2 and 2→3 are built. With no existing branch point,
            // endIndex is 5.
            if (positions[endIndex].BranchPointLocation != null)
            {
                endIndex++;
            }
           

            for (int i = startIndex; i <= endIndex; i++)
            {
                // populate new lines from point i-1 to point i
                from = positions[i - 1].Point;
                to = positions[i].Point;
                Line newLine2 = new LDLine()
                {
                    From = from,
                    To = to,
                };

                newLines.Add(newLine2);

                // manage first of the new lines if needed
                if (i == 1)
                {
                    // The first line's predecessor comes from parentLine: the first output for
                    // simple elements, or for blocks and functions the output whose Name equals
                    // formalParameter. No match, or a null parentLine for a rail, leaves the line
                    // with no predecessor.
                    if (parentLine != null)
                    {
                        
                        Output output = diagram.GetOutputsForElement((IDrawable)parentLine)[0];
                        
                         if (parentLine is FunctionBlock || parentLine is Function)
                            {
                                List<Output> outputs = diagram.GetOutputsForElement((IDrawable)parentLine);
                                string outputName = connectionNode.Attributes["formalParameter"].Value;
                                output = outputs.Find(o => o.Name == outputName);

                            }
                        if (output != null)
                        {
                            output.NextElement = newLine2;
                            newLine2.PreviousElement = output;
                        }
                    }
                }
                else if (positions[i].BranchPointInputOrOutput !=null && (positions[i].BranchPointInputOrOutput == BranchPointInputOrOutput.TypeEnum.Output)) //in questo caso il punto di snodo è di tipo output e quindi la linea non viene creata
                {
                    // la linea recuperata è la precedente perché non posso sapere la posizione dello snodo finale quando creo il ramo
                    newLines.Remove(newLine2);
                    if (i == endIndex) // ovvero se sono all'ultimo ramo
                    {
                        // in questo caso ci sono più uscite dello snodo, quindi anziché prendere la precedente prendo tra quelle esistenti quella che mi interessa.
                        // è possibile essere sicuro di avere tutto già creato perché questo è l'ultimo caso di snodo che posso avere
                        // con le linee all'interno dello snodo stesso.
                        BranchPoint branchPoint = diagram.GetBranchPointByPosition((Point)positions[i].BranchPointLocation);
                        // The branch point must already exist here, since this branch never
                        // creates one; the side used is the one named by the previous position's
                        // direction.
                        BranchPointInputOrOutput inputOrOutput =
                            branchPoint.GetInputOrOutputByDirection(
                                (DirectionEnum)positions[i - 1].BranchPointDirection);
                        // The last kept line, not the dropped one, becomes the predecessor of that
                        // branch point side.
                        Line lastLine = newLines[newLines.Count - 1];
                        lastLine.NextElement = inputOrOutput;
                        inputOrOutput.PreviousElement = lastLine;
                    }
                }
                else if (positions[i - 1].BranchPointInputOrOutput != null)
                {
                    // The branch point that should have an input/output in the direction given by BranchPointDirection
                    // is still not created, neither its input/output,I create it and than I take this BranchPoint and link the Input/Output chosen with a line.

                    BranchPoint branchPoint = diagram.GetBranchPointByPosition(
                        (Point)positions[i - 1].BranchPointLocation);
                    // Gets or creates the branch point at the previous position, placed at its
                    // stored location with BranchPoint's own size.
                    if (branchPoint == null)
                    {
                        branchPoint = new BranchPoint();
                        branchPoint.Rectangle = new Rectangle(((Point)positions[i - 1].BranchPointLocation).X,
                                                              ((Point)positions[i - 1].BranchPointLocation).Y,
                                                              branchPoint.Rectangle
                                                                         .Width,
                                                              branchPoint.Rectangle
                                                                         .Height);
                        diagram.Elements.Add(branchPoint);
                    }
                    DirectionEnum? direction = positions[i - 2].BranchPointDirection; // here we need to take the previous from the last one. Where we have to create it since we don't know yet where the previous point will be.
                    // When positions[i-2] carries a direction, the line before the new one ends on
                    // that side of the branch point; this needs two entries in newLines.
                    if (direction != null)
                    {
                        BranchPointInputOrOutput inputOrOutput =
                            branchPoint.GetInputOrOutputByDirection((DirectionEnum)direction);
                        Line previousline = newLines[newLines.Count - 2];
                        inputOrOutput.PreviousElement = previousline;
                        previousline.NextElement = inputOrOutput;
                    }
                    // The same branch point is fetched again, and the new line starts from the
                    // side named by positions[i-1]'s direction, which must be set or the nullable
                    // cast throws.
                    BranchPoint branchPointB = diagram.GetBranchPointByPosition((Point)positions[i - 1].BranchPointLocation);
                    BranchPointInputOrOutput inputOrOutputB =
                        branchPointB.GetInputOrOutputByDirection(
                            (DirectionEnum)positions[i - 1].BranchPointDirection);
                    inputOrOutputB.NextElement = newLine2;
                    newLine2.PreviousElement = inputOrOutputB;
                }
                else
                {
                    // Plain step: the new line follows the previous new line.
                    Line previousLine = newLines[newLines.Count - 2];
                    newLine2.PreviousElement = previousLine;
                    previousLine.NextElement = newLine2;
                }
                // manage last of the new lines if needed
                if (i == positions.Count - 1)
                {
                    // Same target rule as on the branch route. It tests positions.Count - 1, not
                    // endIndex, so when building stops early at a branch point, no target input is
                    // attached.
                    Input nextInput = null;
                    if (nextParentElement is Contact)
                    {
                        nextInput = (nextParentElement as Contact).Input;
                    }
                    else if (nextParentElement is Coil)
                    {
                        nextInput = (nextParentElement as Coil).Input;
                    }
                    else if (nextParentElement is OutputVariable)
                    {
                        nextInput = (nextParentElement as OutputVariable).Input;
                    }
                    else if (nextParentElement is FunctionBlock)
                    {
                        nextInput =
                            (Input)((nextParentElement as FunctionBlock).GetElement(positions[positions.Count - 1].Point));
                    }
                    else if (nextParentElement is Function)
                    {
                        nextInput =
                            (Input)((nextParentElement as Function).GetElement(positions[positions.Count - 1].Point));
                    }
                    if (nextInput != null)
                    {
                        newLine2.NextElement = nextInput;
                        nextInput.PreviousElement = newLine2;
                    }
                }
            }
            // Adds every line kept on this route; dropped branch segments are not among them.
            diagram.Elements.AddRange(newLines.ToArray());
        }
        #endregion Metodi


        #endregion Methods
        /// <summary>
        /// Supplies an LDComment, passing null as the other element constructors used during
        /// loading do.
        /// </summary>
        protected override Comment CreateCommentInstance()
        {
            return new LDComment(null);
        }
    }
}
