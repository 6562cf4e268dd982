/*
 * Converts an FBD diagram to an XML project document and back. ToXml writes the document with one
 * XmlWriter, section by section in a fixed order; the types section holds the local-variable
 * declarations and an FBD body of inVariable, block and outVariable elements. ToDiagram parses the
 * text into an XmlDocument and reads the header, then input variables, blocks and output
 * variables, then the remaining sections. Connections are resolved by refLocalId against elements
 * already added, so that reading order matters. The editorVersion value read from the project
 * element decides how pouIO flags are read, and unresolved block types are reported through the
 * messages list.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PelleRa.FBDEditor.Resources;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.FBDEditor.Classes.Drawable;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.Public;

namespace PelleRa.FBDEditor.Classes
{
    /// <summary>
    /// The two public overrides are the entry points; each protected Write or Read helper handles
    /// one part of the document and is called from them in a fixed order.
    /// </summary>
    public class FBDConverter : Converter
    {
        /// <summary>
        /// XPath template whose {0} is replaced by a variable name through string.Format; it
        /// selects the type element of the first localVars declaration with that name, and the
        /// readers take the type from that element's first child's element name.
        /// </summary>
        private const string XPATH_TYPES_POUS_POU_INTERFACE_LOCALVARS_VARIABLE_BY_NAME =
            "/project/types/pous/pou/interface/localVars/variable[@name='{0}']/type";

        /// <summary>
        /// Builds the whole document in memory and returns it as a string; the calls below produce
        /// the sibling sections under the project element in exactly this order.
        /// </summary>
        public override string ToXml(GraphicDiagram diagram)
        {
            // Throws InvalidCastException if a diagram of any other type is passed.
            FBDDiagram fbdDiagram = (FBDDiagram)diagram;

            // A StringWriter is UTF-16, so XmlWriter.Create writes encoding="utf-16" in the XML
            // declaration.
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                {
                    // WriteStartDocument must come before any element, otherwise the XmlWriter
                    // throws on the declaration.
                    xmlWriter.WriteStartDocument();

                    WriteProjectStartElement(xmlWriter);
                    WriteFileHeader(xmlWriter, fbdDiagram);
                    WriteContentHeader(xmlWriter);
                    WriteTypes(xmlWriter, fbdDiagram);
                    WriteInstances(xmlWriter);
                    WriteGlobalVariables(xmlWriter, fbdDiagram);
                    WriteComments(xmlWriter, fbdDiagram);
                    WriteBreakpoints(xmlWriter, fbdDiagram);
                    WriteConditions(xmlWriter, fbdDiagram);
                    WriteSafeState(xmlWriter, fbdDiagram);

                    // Closes the project element opened by WriteProjectStartElement;
                    // WriteFullEndElement always writes an explicit end tag, even when the element
                    // is empty.
                    xmlWriter.WriteFullEndElement();
                }

                // Read only after the inner using block has disposed the XmlWriter, because
                // disposing flushes its buffered output into stringWriter; reading earlier could
                // return an incomplete document.
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Parses the XML and rebuilds an FBDDiagram. messages is only filled when a block type is
        /// not found in loaderNamespaces; if every block resolves there, it comes back null.
        /// </summary>
        public override GraphicDiagram ToDiagram(string xmlString, LoaderList loaderNamespaces, LoaderList previousNamesp, out List<MessageNotifier> messages)
        {
            // An out parameter must be assigned before the method returns; the real value comes
            // from ReadBlocksAndFunctions below.
            messages = null;
            FBDDiagram diagram = new FBDDiagram();
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, references to external DTDs or entities in the input are not
            // fetched while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlString);

            // A document without a root project element makes projectNode null, and the attribute
            // access on the next line then throws.
            XmlNode projectNode = xmlDoc.SelectSingleNode("/project");
            XmlNode editorVersionNode = projectNode.Attributes["editorVersion"];
            if (editorVersionNode != null)
            {
                // Kept in the editorVersion field for the later reads; ReadInputVariables and
                // ReadOutputVariables treat an empty value the same as "1.0".
                editorVersion = editorVersionNode.InnerText;
            }

            // Only the first pou's FBD body is read. If there is none, fbdNode is null and
            // ReadInputVariables fails on it.
            XmlNode fbdNode = xmlDoc.SelectSingleNode("/project/types/pous/pou/body/FBD");

            // The order is required: input variables and blocks must be in the diagram before
            // block inputs and output variables resolve their connections by refLocalId.
            ReadFileHeader(xmlDoc, diagram);
            ReadInputVariables(xmlDoc, diagram, fbdNode);
            // Block input connections can point at other blocks, so ReadBlocksAndFunctions links
            // them in a second pass, after all blocks are added.
            ReadBlocksAndFunctions(xmlDoc, diagram, fbdNode, loaderNamespaces,previousNamesp, out messages);
            ReadOutputVariables(xmlDoc, diagram, fbdNode);
            ReadGlobalVariables(diagram, xmlDoc);
            ReadComments(diagram, xmlDoc);
            ReadBreakpoints(diagram, xmlDoc);
            ReadConditions(diagram, xmlDoc);
            ReadSafeState(diagram, xmlDoc);

            // New elements get ids after the highest id in use. For example, if GetMaxLocalId
            // returns 12, the next id handed out is 13, so loaded ids are never reused.
            diagram.SetNextLocalId(GetMaxLocalId(diagram) + 1);
            // Type loading is skipped when no namespace list is given.
            if (loaderNamespaces != null)
            {
                diagram.LoadTypes(loaderNamespaces);
            }
            return diagram;
        }

        /// <summary>
        /// Writes types, containing an empty dataTypes element and a single pou named "FBD Diagram"
        /// of type functionBlock. The pou's interface holds the variable declarations and its body
        /// holds the FBD network.
        /// </summary>
        protected void WriteTypes(XmlWriter xmlWriter, FBDDiagram diagram)
        {
            xmlWriter.WriteStartElement("types");
            xmlWriter.WriteStartElement("dataTypes");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("pous");
            xmlWriter.WriteStartElement("pou");
            // The pou name is fixed, so the diagram's own name is not stored here.
            xmlWriter.WriteAttributeString("name", "FBD Diagram");
            xmlWriter.WriteAttributeString("pouType", "functionBlock");
            xmlWriter.WriteStartElement("interface");
            // Must run inside the open interface element; the next WriteEndElement closes
            // interface before body starts.
            WriteLocalVars(xmlWriter, diagram);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("body");
            xmlWriter.WriteStartElement("FBD");

            // Written in the order inputs, blocks, outputs, which is also the order ToDiagram
            // reads them back in.
            WriteInputVariables(xmlWriter, diagram);
            WriteBlocksAndFunctions(xmlWriter, diagram);
            WriteOutputVariable(xmlWriter, diagram);

            // Five closes for the elements still open, from inside out: FBD, body, pou, pous and
            // types; dataTypes and interface were already closed.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Declares one variable per input variable, constant and output variable. The readers find
        /// a variable's type by name through
        /// XPATH_TYPES_POUS_POU_INTERFACE_LOCALVARS_VARIABLE_BY_NAME, so each element drawn in the
        /// body needs its entry here.
        /// </summary>
        protected void WriteLocalVars(XmlWriter xmlWriter, FBDDiagram diagram)
        {
            xmlWriter.WriteStartElement("localVars");

            // All three loops write the same shape: variable/type/<TypeName/>. Only constants also
            // get constant="true".
            foreach (InputVariable inputVar in diagram.GetElements<InputVariable>())
            {
                xmlWriter.WriteStartElement("variable");
                xmlWriter.WriteAttributeString("name", inputVar.Name);

                xmlWriter.WriteStartElement("type");
                // The type is stored as an empty element named after Type.ToString(). The reader
                // gets it back from typeNode.FirstChild.Name, so the string must be a valid XML
                // name or the writer throws.
                xmlWriter.WriteStartElement(inputVar.Type.ToString());
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }

            // The constant attribute only marks the declaration. ReadInputVariables decides
            // Constant versus InputVariable from the same attribute on the inVariable element.
            foreach (Constant constVar in diagram.GetElements<Constant>())
            {
                xmlWriter.WriteStartElement("variable");
                xmlWriter.WriteAttributeString("name", constVar.Name);
                // Constants are declared between inputs and outputs, but all three kinds share one
                // localVars list looked up by name.
                xmlWriter.WriteAttributeString("constant", "true");

                xmlWriter.WriteStartElement("type");
                xmlWriter.WriteStartElement(constVar.Type.ToString());
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }

            foreach (OutputVariable outputVar in diagram.GetElements<OutputVariable>())
            {
                xmlWriter.WriteStartElement("variable");
                xmlWriter.WriteAttributeString("name", outputVar.Name);

                xmlWriter.WriteStartElement("type");
                xmlWriter.WriteStartElement(outputVar.Type.ToString());
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes an inVariable for each input variable and then for each constant. Size and
        /// localId are attributes, the position is absolute, and the connection point is stored
        /// relative to the element's rectangle.
        /// </summary>
        protected void WriteInputVariables(XmlWriter xmlWriter, FBDDiagram diagram)
        {
            foreach (InputVariable inputVar in diagram.GetElements<InputVariable>())
            {
                xmlWriter.WriteStartElement("inVariable");
                // Width, height and localId are parsed back with Convert.ToInt16, so values
                // outside the Int16 range fail to load.
                xmlWriter.WriteAttributeString("height", inputVar.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("localId", inputVar.LocalId.ToString());
                xmlWriter.WriteAttributeString("width", inputVar.Rectangle.Width.ToString());

                // bool.ToString gives "True" or "False". The capitalised form is what
                // ReadInputVariables' XPath @pouIO="True" matches.
                xmlWriter.WriteAttributeString("pouIO", inputVar.IsPOUInputOrOutput.ToString());

                // Negation belongs to the variable's output pin and is written only when set. The
                // reader treats a missing attribute as not negated.
                if (inputVar.Output.Negated)
                {
                    xmlWriter.WriteAttributeString("negated", "true");
                }

                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", inputVar.Rectangle.X.ToString());
                xmlWriter.WriteAttributeString("y", inputVar.Rectangle.Y.ToString());
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("connectionPointOut");
                // WriteRelPositionTag gets both the absolute connection point and the rectangle,
                // so it can write the point relative to the element.
                WriteRelPositionTag(xmlWriter, inputVar.Output.GetConnectionPoint(), inputVar.Rectangle);
                xmlWriter.WriteEndElement();

                // expression holds the name; on load it becomes the element's Name and the key for
                // finding its type in localVars.
                xmlWriter.WriteStartElement("expression");
                xmlWriter.WriteValue(inputVar.Name);
                xmlWriter.WriteEndElement();
            
                xmlWriter.WriteStartElement("value");
                xmlWriter.WriteValue(inputVar.Value);
                xmlWriter.WriteEndElement();
    
                xmlWriter.WriteEndElement();
            }

            // Constants get constant="true" so the reader can tell them apart. They get no pouIO
            // or negated attribute, so those are never restored for constants.
            foreach (Constant constVar in diagram.GetElements<Constant>())
            {
                xmlWriter.WriteStartElement("inVariable");
                xmlWriter.WriteAttributeString("height", constVar.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("localId", constVar.LocalId.ToString());
                xmlWriter.WriteAttributeString("width", constVar.Rectangle.Width.ToString());
                // Must match ReadInputVariables, which accepts any value Convert.ToBoolean reads
                // as true, such as "true" or "True".
                xmlWriter.WriteAttributeString("constant", "true");

                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", constVar.Rectangle.X.ToString());
                xmlWriter.WriteAttributeString("y", constVar.Rectangle.Y.ToString());
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("connectionPointOut");
                WriteRelPositionTag(xmlWriter, constVar.Output.GetConnectionPoint(), constVar.Rectangle);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("expression");
                xmlWriter.WriteValue(constVar.Name);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("value");
                xmlWriter.WriteValue(constVar.Value);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes one block element per Block, with its type names and position. Each input records
        /// its incoming connection with the upstream output's name, the localId of that output's
        /// parent and the line points. Outputs record only their connection points, because
        /// connections are stored on the receiving side.
        /// </summary>
        protected void WriteBlocksAndFunctions(XmlWriter xmlWriter, FBDDiagram diagram)
        {
            List<Block> blocks = diagram.GetElements<Block>();
            // Blocks are written in ascending ExecutionNumber, so document order follows execution
            // order. List.Sort is not stable, so blocks with equal numbers may appear in either
            // order.
            blocks.Sort((Block a, Block b) => a.ExecutionNumber.CompareTo(b.ExecutionNumber));
            foreach (Block block in blocks)
            {
                xmlWriter.WriteStartElement("block");
                xmlWriter.WriteAttributeString("height", block.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("instanceName", block.Name);
                xmlWriter.WriteAttributeString("localId", block.LocalId.ToString());
                xmlWriter.WriteAttributeString("execNumber", block.ExecutionNumber.ToString());

                // Any Block that is not a Function is written as "functionBlock".
                xmlWriter.WriteAttributeString("blockType", (block is Function) ? "function" : "functionBlock");
                // For a Function, typeName is its VMCode when it has one, otherwise its
                // FullTypeName. ReadBlocksAndFunctions first matches typeName against the VMCode
                // of function versions, which picks the exact version back.
                xmlWriter.WriteAttributeString("typeName",
                    block is Function
                        ? ((Function)block).VMCode == null ? ((Function)block).FullTypeName : ((Function)block).VMCode
                        : ((FunctionBlock)block).FullTypeName);

                // fullTypeName is written for both kinds. On load it is the fallback used to match
                // a function by its group name when no VMCode matches.
                xmlWriter.WriteAttributeString("fullTypeName",
                    block is Function ? ((Function)block).FullTypeName : ((FunctionBlock)block).FullTypeName);

                xmlWriter.WriteAttributeString("width", block.Rectangle.Width.ToString());

                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", block.Rectangle.X.ToString());
                xmlWriter.WriteAttributeString("y", block.Rectangle.Y.ToString());
                xmlWriter.WriteEndElement();

                
                // Inputs are written in block.Inputs order. The reader pairs them back by index,
                // not by formalParameter.
                xmlWriter.WriteStartElement("inputVariables");

                foreach (Input input in block.Inputs)
                {
                    xmlWriter.WriteStartElement("variable");
                    xmlWriter.WriteAttributeString("formalParameter", input.Name);

                    if (input.Negated)
                    {
                        xmlWriter.WriteAttributeString("negated", "true");
                    }

                    xmlWriter.WriteStartElement("connectionPointIn");
                    // The relative position uses the rectangle of the input's parent, cast to
                    // IDrawable.
                    WriteRelPositionTag(xmlWriter, input.GetConnectionPoint(), ((IDrawable)input.Parent).Rectangle);

                   
                    // GetOutputForInput returns the lines leading into this input and, through
                    // prevOutput, the output where they start. An unconnected input gets no
                    // connection element, and the reader then skips it.
                    List<Line> output = diagram.GetOutputForInput(input, out Output prevOutput);
                    if (prevOutput != null)
                    {
                        xmlWriter.WriteStartElement("connection");
                        xmlWriter.WriteAttributeString("formalParameter", prevOutput.Name);
                        xmlWriter.WriteAttributeString("refLocalId", prevOutput.Parent.LocalId.ToString());
                        WriteLinePositions(xmlWriter, output);
                        xmlWriter.WriteEndElement();
                    }
                                    
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();

                // Always empty, because in-out pins are not modelled by these blocks.
                xmlWriter.WriteStartElement("inOutVariables");
                xmlWriter.WriteEndElement();

                // Outputs are written in block.Outputs order. The reader restores only their
                // negated flags, by index.
                xmlWriter.WriteStartElement("outputVariables");
                foreach (Output output in block.Outputs)
                {
                    xmlWriter.WriteStartElement("variable");
                    xmlWriter.WriteAttributeString("formalParameter", output.Name);

                    if (output.Negated)
                        xmlWriter.WriteAttributeString("negated", "true");

                    xmlWriter.WriteStartElement("connectionPointOut");
                    // Unlike inputs, the relative position is taken against the block's own
                    // rectangle.
                    WriteRelPositionTag(xmlWriter, output.GetConnectionPoint(), block.Rectangle);
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes an outVariable for each output variable, with the same geometry and name layout
        /// as inVariable plus a connectionPointIn describing the line feeding its single input.
        /// </summary>
        protected void WriteOutputVariable(XmlWriter xmlWriter, FBDDiagram diagram)
        {
            foreach (OutputVariable outputVar in diagram.GetElements<OutputVariable>())
            {
                xmlWriter.WriteStartElement("outVariable");
                xmlWriter.WriteAttributeString("height", outputVar.Rectangle.Height.ToString());
                xmlWriter.WriteAttributeString("localId", outputVar.LocalId.ToString());
                xmlWriter.WriteAttributeString("width", outputVar.Rectangle.Width.ToString());

                // Same "True"/"False" form as for input variables.
                xmlWriter.WriteAttributeString("pouIO", outputVar.IsPOUInputOrOutput.ToString());

                if (outputVar.Input.Negated)
                {
                    xmlWriter.WriteAttributeString("negated", "true");
                }

                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", outputVar.Rectangle.X.ToString());
                xmlWriter.WriteAttributeString("y", outputVar.Rectangle.Y.ToString());
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("connectionPointIn");
                WriteRelPositionTag(xmlWriter, outputVar.Input.GetConnectionPoint(), outputVar.Rectangle);

                // The connection element is written even when nothing is connected.
                // formalParameter and refLocalId are then empty strings, which ReadConnections'
                // Int32.TryParse turns into id 0.
                xmlWriter.WriteStartElement("connection");
                List<Line> output = diagram.GetOutputForInput(outputVar.Input, out Output prevOutput);
                // refLocalId is the localId of the element owning the upstream output, which
                // ReadConnections looks up with GetElementByLocalId.
                xmlWriter.WriteAttributeString("formalParameter", prevOutput != null ? prevOutput.Name : string.Empty);
                xmlWriter.WriteAttributeString("refLocalId", prevOutput != null ? prevOutput.Parent.LocalId.ToString() : string.Empty);
                WriteLinePositions(xmlWriter, output);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("expression");
                xmlWriter.WriteValue(outputVar.Name);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("value");
                xmlWriter.WriteValue(outputVar.Value);
                xmlWriter.WriteEndElement();
                
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Rebuilds Constant and InputVariable elements from the inVariable nodes. Size, position,
        /// name and value come from the node; the type comes from the matching localVars
        /// declaration, which must exist or typeNode is null and the type lookup throws.
        /// </summary>
        protected void ReadInputVariables(XmlDocument xmlDoc, FBDDiagram diagram, XmlNode fbdNode)
        {
            XmlNodeList inputVars = fbdNode.SelectNodes("inVariable");
            foreach (XmlNode inputVar in inputVars)
            {
              
                // A node is a Constant only if the constant attribute exists and Convert.ToBoolean
                // reads it as true; a missing attribute or "false" makes an InputVariable.
                if (inputVar.Attributes["constant"] != null && Convert.ToBoolean(inputVar.Attributes["constant"].InnerXml))
                {
                    Constant element = new Constant(null);
                    // Convert.ToInt16 throws FormatException for non-numeric text and
                    // OverflowException above 32767; the value is then widened to int.
                    element.LocalId = Convert.ToInt16(inputVar.Attributes["localId"].InnerXml);
                    int width = Convert.ToInt16(inputVar.Attributes["width"].InnerXml);
                    int height = Convert.ToInt16(inputVar.Attributes["height"].InnerXml);
                    XmlNode xmlPosition = inputVar.SelectSingleNode("position");
                    var position = ReadPosition(xmlPosition);
                    element.Rectangle = new Rectangle(position.X, position.Y, width, height);
                    XmlNode xmlNode = inputVar.SelectSingleNode("expression");
                    string name = xmlNode.InnerXml;
                    element.Name = name;
                    XmlNode valueNode = inputVar.SelectSingleNode("value");
                    if(valueNode!=null)
                        element.Value = valueNode.InnerXml;

                    // The name goes into the XPath unescaped; when several declarations share a
                    // name, SelectSingleNode takes the first.
                    XmlNode typeNode = xmlDoc.SelectSingleNode(string.Format(XPATH_TYPES_POUS_POU_INTERFACE_LOCALVARS_VARIABLE_BY_NAME, name));
                    element.Type = new BuildInTypeInfo(typeNode.FirstChild.Name);

                    diagram.Elements.Add(element);
                }
                else
                {
                    InputVariable element = new InputVariable(null);
                    element.LocalId = Convert.ToInt16(inputVar.Attributes["localId"].InnerXml);
                    int width = Convert.ToInt16(inputVar.Attributes["width"].InnerXml);
                    int height = Convert.ToInt16(inputVar.Attributes["height"].InnerXml);

                    // Files with no editorVersion or version "1.0" use an inferred pouIO rule, and
                    // only in InputOutput or Branch diagrams; for other content types
                    // IsPOUInputOrOutput keeps its default. Later versions take the attribute as
                    // written.
                    if (string.IsNullOrEmpty(editorVersion) || editorVersion.Equals("1.0"))
                    {
                        if (diagram.ContentType == ContentTypeEnum.InputOutput ||
                            diagram.ContentType == ContentTypeEnum.Branch)
                        {
                            // If no inVariable in the body has pouIO="True", every input variable
                            // is flagged as a POU input. For example, an old file with two
                            // inVariables both marked "False" loads with both flagged.
                            XmlNodeList inputOutputVars = fbdNode.SelectNodes("inVariable[@pouIO=\"True\"]");
                            if (inputOutputVars.Count == 0)
                            {
                                element.IsPOUInputOrOutput = true;
                            }
                            else
                            {
                                // At least one input is marked "True", so the attribute is trusted
                                // for this node; a node without it keeps the default.
                                XmlAttribute pouIOAttr = inputVar.Attributes["pouIO"];
                                if (pouIOAttr != null)
                                {
                                    element.IsPOUInputOrOutput = Convert.ToBoolean(pouIOAttr.InnerXml);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Newer files: a missing pouIO attribute leaves the default, any present
                        // value is parsed with Convert.ToBoolean.
                        XmlAttribute pouIOAttr = inputVar.Attributes["pouIO"];
                        if (pouIOAttr != null)
                        {
                            element.IsPOUInputOrOutput = Convert.ToBoolean(pouIOAttr.InnerXml);
                        }
                    }

                    XmlNode xmlPosition = inputVar.SelectSingleNode("position");
                    var position = ReadPosition(xmlPosition);
                    element.Rectangle = new Rectangle(position.X, position.Y, width, height);

                    XmlNode xmlNode = inputVar.SelectSingleNode("expression");
                    string name = xmlNode.InnerXml;
                    element.Name = name;

                    XmlNode typeNode =
                        xmlDoc.SelectSingleNode(
                            string.Format(XPATH_TYPES_POUS_POU_INTERFACE_LOCALVARS_VARIABLE_BY_NAME, name));
                    element.Type = new BuildInTypeInfo(typeNode.FirstChild.Name);

                    XmlNode valueNode = inputVar.SelectSingleNode("value");
                    if(valueNode!=null)
                        element.Value = valueNode.InnerXml;

                    // Only the exact lowercase text "true" sets negation, unlike the constant
                    // attribute, which goes through Convert.ToBoolean.
                    if (inputVar.Attributes["negated"] != null &&
                        inputVar.Attributes["negated"].InnerXml == "true")
                    {
                        element.Output.Negated = true;
                    }

                    diagram.Elements.Add(element);
                }
            }
        }

        /// <summary>
        /// The first pass resolves each block's type and builds it. It searches loaderNamespaces,
        /// then previousNamesp (marking the block IsMissingImport and adding a warning), and as a
        /// last resort makes an invalid placeholder from the stored pins. It then sets geometry,
        /// name, extra inputs and output negation. The second pass links input connections once
        /// every block exists, so an input may refer to a block that appears later in the file.
        /// </summary>
        protected void ReadBlocksAndFunctions(XmlDocument xmlDoc, FBDDiagram diagram, XmlNode fbdNode, LoaderList loaderNamespaces, LoaderList previousNamesp, out List<MessageNotifier> messages)
        {
            // Stays null unless some block is not found in loaderNamespaces; the fallback branch
            // creates the list on first need.
            messages = null;
            XmlNodeList blockNodes = fbdNode.SelectNodes("block");

            // The execution number is the block's 1-based position in the file unless a parseable
            // execNumber overrides it. Because the counter is overwritten, a block with execNumber
            // 10 followed by one without gives the second block 11.
            int localNumberForExecution = 0;

            Dictionary<XmlNode, Block> children = new Dictionary<XmlNode, Block>();

            foreach (XmlNode blockNode in blockNodes)
            {
                int localId = Convert.ToInt16(blockNode.Attributes["localId"].InnerXml);
                // Incremented for every block before the namespace search, whether or not its
                // execNumber is read.
                localNumberForExecution++;
                string blockName = blockNode.Attributes["typeName"].InnerXml;

                Block block = null;
                BlockInfo blockInfo = null;
                FunctionInfo functionInfo = null;
                foreach (NamespaceInfo ns in loaderNamespaces)
                {
                    // execNumber is read inside the namespace loop, so with an empty
                    // loaderNamespaces the plain counter is used.
                    var execAtrNode = blockNode.Attributes.GetNamedItem("execNumber");
                    if (execAtrNode != null)
                    {
                        int number;
                        if (int.TryParse(execAtrNode.InnerXml, out number))
                        {
                            localNumberForExecution = number;
                        }
                    }

                    // An exact FullName match, ignoring case, is tried before a match on the short
                    // Name. A block type found this way always becomes an FBDFunctionBlock.
                    blockInfo =
                        ns.Blocks.Find(
                            b => String.Equals(b.FullName, blockName, StringComparison.OrdinalIgnoreCase)) ??
                        ns.Blocks.Find(
                            b => String.Equals(b.Name, blockName, StringComparison.OrdinalIgnoreCase));

                    if (blockInfo != null)
                    {
                        block = new FBDFunctionBlock(blockInfo, localNumberForExecution);
                        break;
                    }

                    // Only a blockType of exactly "function" allows matching a function by its
                    // group name; any other value, or none, matches functions by VMCode only.
                    XmlNode blockTypeAttr = blockNode.Attributes.GetNamedItem("blockType");

                    // For each function group, a version whose VMCode equals typeName wins.
                    // Otherwise the group's Name is compared, case-sensitively, with fullTypeName,
                    // or with typeName when fullTypeName is absent.
                    if (blockTypeAttr != null && blockTypeAttr.InnerText.Equals("function"))
                    {
                        foreach (FunctionsInfo fun in ns.Functions)
                        {
                            // On a VMCode match blockName is passed to the constructor, so the
                            // block keeps that specific version. The name match at the next check
                            // uses the two-argument constructor instead.
                            functionInfo = fun.Versions.Find(f => f.VMCode == blockName);
                            if (functionInfo != null)
                            {
                                block = new FBDFunction(fun, localNumberForExecution, blockName);
                                // Breaks the inner loop over functions. The check after the
                                // loops then ends the loop over namespaces.
                                break;
                            }

                            // fullTypeName is preferred here because typeName may hold a VMCode,
                            // which would not equal a group name.
                            string blockTypeName = blockName;
                            XmlNode fullTypeNameAttr = blockNode.Attributes.GetNamedItem("fullTypeName");
                            if (fullTypeNameAttr != null)
                            {
                                blockTypeName = fullTypeNameAttr.InnerText;
                            }

                            // String.Equals here is ordinal and case-sensitive, unlike the block
                            // lookups above.
                            if (fun.Name.Equals(blockTypeName))
                            {
                                block = new FBDFunction(fun, localNumberForExecution);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without blockType="function", a function can only be identified by its
                        // exact VMCode.
                        foreach (FunctionsInfo fun in ns.Functions)
                        {
                            functionInfo = fun.Versions.Find(f => f.VMCode == blockName);
                            if (functionInfo != null)
                            {
                                block = new FBDFunction(fun, localNumberForExecution, blockName);
                                break;
                            }
                        }
                    }

                    if (block != null)
                    {
                        break;
                    }
                }

                // Fallback for types missing from the current imports. A match in previousNamesp
                // still builds the block but flags it IsMissingImport.
                if (block == null)
                {
                    foreach (var ns in previousNamesp)
                    {
                        // Names without a space are looked up in Blocks, by FullName first and
                        // then by Name with the current culture, ignoring case. Names containing a
                        // space are looked up by Name in ENOBlocks, when that list exists.
                        if (!blockName.Contains(" "))
                        {
                            blockInfo = ns.Blocks.Find(
                                            b => String.Equals(b.FullName, blockName, StringComparison.OrdinalIgnoreCase)) 
                                        ?? ns.Blocks.Find(
                                            b => String.Compare(b.Name, blockName, StringComparison.CurrentCultureIgnoreCase) == 0);
                        }
                        else if(ns.ENOBlocks != null)
                        { 
                            // When ENOBlocks is null, a spaced name cannot match a block here;
                            // only the function search below remains.
                            blockInfo = ns.ENOBlocks.Find(
                                b => String.Compare(b.Name, blockName, StringComparison.CurrentCultureIgnoreCase) == 0);
                        }
                        else
                        {
                            blockInfo = null;
                        }

                        // A block found in a previous namespace ends the search before its
                        // functions are checked.
                        if (blockInfo != null)
                        {
                            block = new FBDFunctionBlock(blockInfo, localNumberForExecution);
                            block.IsMissingImport = true;
                            break;
                        }

                        // In previous namespaces functions are matched only by VMCode, never by
                        // group name.
                        foreach (FunctionsInfo fun in ns.Functions)
                        {
                            functionInfo = fun.Versions.Find(f => f.VMCode == blockName);
                            if (functionInfo != null)
                            {
                                block = new FBDFunction(fun, localNumberForExecution, blockName);
                                block.IsMissingImport = true;
                                break;
                            }
                        }

                        if (block != null)
                        {
                            break;
                        }
                    }

                    // Created only when this fallback runs. So when block is null after it,
                    // messages is always non-null, which the placeholder code below relies on.
                    if (messages == null)
                    {
                        messages = new List<MessageNotifier>();
                    }

                    // Exactly one message per block that reached the fallback: an error if still
                    // unresolved, a warning if a previous namespace supplied it.
                    if (block == null)
                    {
                        messages.Add(new MessageNotifier(MessageNotifier.mnType.mnError, string.Format(Strings.NotFoundImportName, blockName)));
                    }
                    else
                    {
                        messages.Add(new MessageNotifier(MessageNotifier.mnType.mnWarning, string.Format(Strings.FoundNameFromPrevious, blockName)));
                    }
                }

                string instanceName = blockNode.Attributes["instanceName"].InnerXml;
                // Reached only after the fallback added its error, so a placeholder block yields
                // two error messages.
                if (block == null)
                {
                    messages.Add(new MessageNotifier(MessageNotifier.mnType.mnError, string.Format(Strings.CreatedPlaceholder, blockName)));
                    // The placeholder's BlockInfo carries only the type name. It is marked both
                    // missing and invalid, so the diagram can be loaded and saved without the
                    // type.
                    block = new FBDFunctionBlock(new BlockInfo(){Name = blockName}, localNumberForExecution);
                    block.Name = blockName;
                    block.IsMissingImport = true;
                    block.IsInvalid = true;

                    // Pins are rebuilt from the saved formalParameter names, numbered from 0 in
                    // document order, so the index pairing in the passes below still lines up.
                    var inputNodes = blockNode.SelectNodes("inputVariables/variable");
                    int index = 0;

                    foreach (XmlElement inputNode in inputNodes)
                    {
                        string formalParameter = inputNode.Attributes["formalParameter"].InnerXml;
                        var input = new FBDInput();
                        input.Name = formalParameter;
                        input.Parent = block;
                        input.Number = index;
                        block.Inputs.Add(input);
                        index++;
                    }

                    index = 0;
                    // The variable is reused for the output nodes; each output gets its own index
                    // sequence starting at 0.
                    inputNodes = blockNode.SelectNodes("outputVariables/variable");
                    foreach (XmlElement inputNode in inputNodes)
                    {
                        string formalParameter = inputNode.Attributes["formalParameter"].InnerXml;
                        var output = new FBDOutput();
                        output.Name = formalParameter;
                        output.Parent = block;
                        output.Number = index;
                        block.Outputs.Add(output);
                        index++;
                    }

                    // PrepareRectangle runs after all pins are added, so it sees the full pin
                    // list.
                    block.Rectangle = block.PrepareRectangle();
                }
                // The id is parsed again here for the block, whichever branch created it.
                block.LocalId = Convert.ToInt16(blockNode.Attributes["localId"].InnerXml);

                int width = Convert.ToInt16(blockNode.Attributes["width"].InnerXml);
                int height = Convert.ToInt16(blockNode.Attributes["height"].InnerXml);
                XmlNode xmlPosition = blockNode.SelectSingleNode("position");
                var position = ReadPosition(xmlPosition);              
                block.Rectangle = new Rectangle(position.X, position.Y, width, height);
                // The instance name replaces any name set above, including the placeholder's type
                // name.
                block.Name = instanceName;

                // Handles functions with a variable number of inputs: the file may hold more
                // inputs than the freshly built function.
                var inputNodes1 = blockNode.SelectNodes("inputVariables/variable");
                // count is the number of inputs whose name contains '*', and the fixed inputs are
                // the rest. For example, 3 inputs with 2 starred and 5 in the file gives
                // ChangeNumberOfInputs(2, 5 - (3 - 2)), that is (2, 4).
                if (inputNodes1.Count > block.Inputs.Count && block is Function)
                {
                    int count = block.Inputs.FindAll(i => i.Name.Contains("*")).Count;
                    ((Function)block).ChangeNumberOfInputs(count, inputNodes1.Count - (block.Inputs.Count - count));
                }

                // Only negation is restored for outputs, matched by index; formalParameter is not
                // compared with the pin name.
                inputNodes1 = blockNode.SelectNodes("outputVariables/variable");
                for (int i = 0; i < inputNodes1.Count; i++)
                {
                    // Extra output entries in the file beyond the block's outputs are ignored.
                    if (i >= block.Outputs.Count)
                        break;

                    Output output = block.Outputs[i];
                    XmlNode outputNode = inputNodes1[i];
                    string formalParameter = outputNode.Attributes["formalParameter"].InnerXml;

                    if (outputNode.Attributes["negated"] != null &&
                        outputNode.Attributes["negated"].InnerXml == "true")
                    {
                        output.Negated = true;
                    }
                }

                // The cast picks the Function or FunctionBlock type before the element is added to
                // diagram.Elements.
                if (block is Function)
                {
                    diagram.Elements.Add((Function)block);
                }
                else
                {
                    diagram.Elements.Add((FunctionBlock) block);
                }

                // Remembers which node produced each block, so the second pass can reread its
                // inputs. A node can appear only once, since each is visited once.
                children.Add(blockNode, block);
            }

            // Second pass: every block is now in the diagram, so refLocalId can resolve to any
            // block, whatever its position in the file.
            foreach (KeyValuePair<XmlNode, Block> values in children)
            {
                XmlNodeList inputNodes = values.Key.SelectNodes("inputVariables/variable");

                // Inputs are matched to file entries by index, after any ChangeNumberOfInputs
                // above, and extra file entries are skipped.
                for (int i = 0; i < inputNodes.Count; i++)
                {
                    if (i >= values.Value.Inputs.Count)
                        break;

                    Input input = values.Value.Inputs[i];
                    XmlNode inputNode = inputNodes[i];
                    string formalParameter = inputNode.Attributes["formalParameter"].InnerXml;
                    
                    // ReadConnections returns at once when the input has no connection element.
                    // The target input is found from the last line point, not from the index i.
                    ReadConnections(diagram,
                        inputNode.SelectSingleNode("connectionPointIn/connection"),
                        values.Value,
                        ReadPosition(inputNode.SelectSingleNode("connectionPointIn/relPosition")));

                    // Negation is set after the connection is read, with the same exact-"true"
                    // rule as elsewhere.
                    if (inputNode.Attributes["negated"] != null && inputNode.Attributes["negated"].InnerXml == "true")
                        input.Negated = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds OutputVariable elements the same way as input variables and then links each
        /// one's input to its upstream output. Blocks are already loaded by now, so a refLocalId
        /// naming a block resolves.
        /// </summary>
        protected void ReadOutputVariables(XmlDocument xmlDoc, FBDDiagram diagram, XmlNode fbdNode)
        {
            XmlNodeList outputVars = fbdNode.SelectNodes("outVariable");
            foreach (XmlNode outputVar in outputVars)
            {
                OutputVariable element = new OutputVariable(null);
                element.LocalId = Convert.ToInt16(outputVar.Attributes["localId"].InnerXml);
                int width = Convert.ToInt16(outputVar.Attributes["width"].InnerXml);
                int height = Convert.ToInt16(outputVar.Attributes["height"].InnerXml);

                // Same version rule as in ReadInputVariables. In old InputOutput or Branch
                // diagrams the flag is set when the XPath finds no inVariable with pouIO="True".
                if (string.IsNullOrEmpty(editorVersion) || editorVersion.Equals("1.0"))
                {
                    if (diagram.ContentType == ContentTypeEnum.InputOutput ||
                        diagram.ContentType == ContentTypeEnum.Branch)
                    {
                        // The XPath selects inVariable nodes. Their count decides whether every
                        // output is flagged or the node's own pouIO attribute is used.
                        XmlNodeList outputs = fbdNode.SelectNodes("inVariable[@pouIO=\"True\"]");
                        if (outputs.Count == 0)
                        {
                            element.IsPOUInputOrOutput = true;
                        }
                        else
                        {
                            XmlAttribute pouIOAttr = outputVar.Attributes["pouIO"];
                            if (pouIOAttr != null)
                            {
                                element.IsPOUInputOrOutput = Convert.ToBoolean(pouIOAttr.InnerXml);
                            }
                        }
                    }
                }
                else
                {
                    XmlAttribute pouIOAttr = outputVar.Attributes["pouIO"];
                    if (pouIOAttr != null)
                    {
                        element.IsPOUInputOrOutput = Convert.ToBoolean(pouIOAttr.InnerXml);
                    }
                }

                XmlNode xmlPosition = outputVar.SelectSingleNode("position");
                var position = ReadPosition(xmlPosition);
                element.Rectangle = new Rectangle(position.X, position.Y, width, height);

                XmlNode xmlNode = outputVar.SelectSingleNode("expression");
                string name = xmlNode.InnerXml;
                element.Name = name;

                XmlNode typeNode = xmlDoc.SelectSingleNode(string.Format(XPATH_TYPES_POUS_POU_INTERFACE_LOCALVARS_VARIABLE_BY_NAME,name));
                element.Type = new BuildInTypeInfo(typeNode.FirstChild.Name);

                XmlNode xmlValue = outputVar.SelectSingleNode("value");
                if (xmlValue != null)
                {
                    element.Value = xmlValue.InnerXml;
                }

                // Negation is stored on the variable's input pin, matching what
                // WriteOutputVariable writes.
                if (outputVar.Attributes["negated"] != null && outputVar.Attributes["negated"].InnerXml == "true")
                    element.Input.Negated = true;

                // element is passed as the target, so the last line is attached to element.Input.
                ReadConnections(diagram,
                    outputVar.SelectSingleNode("connectionPointIn/connection"),
                    element,
                    ReadPosition(outputVar.SelectSingleNode("connectionPointIn/relPosition")));
                
                diagram.Elements.Add(element);
            }
        }

        /// <summary>
        /// Rebuilds the chain of lines for one connection. The stored points are reversed so index
        /// 0 sits at the upstream output and the last point at the target input. A line is made
        /// between each pair of neighbouring points; branch points are found or created and linked
        /// in between. The lines are added to the diagram at the end.
        /// </summary>
        protected void ReadConnections(
            FBDDiagram diagram,
            XmlNode connectionNode,
            IParent nextParentElement, System.Drawing.Point relPosition)
        {
            List<Line> lines = new List<Line>();
            // An unconnected pin adds nothing to the diagram.
            if (connectionNode == null)
            {
                return;
            }

            int refLocalId;
            // If refLocalId is empty or not a number, TryParse leaves 0 and the lookup uses id 0;
            // when no element has that id, the first segment stays unattached to an output.
            Int32.TryParse(connectionNode.Attributes["refLocalId"].InnerXml, out refLocalId);
            var prevParentElement = diagram.GetElementByLocalId(refLocalId);

            // Each position node may carry branch point details, which ReadPositionInfo collects
            // into a PositionInfo.
            var positions = connectionNode.SelectNodes("position");
            List<PositionInfo> positionList = new List<PositionInfo>();

            foreach (XmlNode position in positions)
            {
                positionList.Add(ReadPositionInfo(position));
            }
            // After the reversal, positionList[0] is the point on the upstream output, which is
            // why it is passed to prevParentElement.GetElement below.
            positionList.Reverse();

            // Finds the point nearest the target whose branch point already exists in the diagram.
            // Lines start after it, so segments up to an existing branch point are not built again
            // for this connection.
            var item = positionList.FindLast(p => p.BranchPointLocation != null && diagram.GetBranchPointByPosition(p.BranchPointLocation.Value) != null);
            var branchPointItem = item != null
                ? diagram.GetBranchPointByPosition(item.BranchPointLocation.Value)
                : null;

            // Without an existing branch point the first line runs from point 0 to point 1.
            // Otherwise it starts at the found point, and i == 1 is then never reached.
            int j = item != null
                ? positionList.IndexOf(item) + 1
                : 1;

            // Example with points P0 (output), P1 (branch in), P2 (branch out), P3 (input): i=1
            // builds P0→P1 into the branch point and i jumps to 2; the loop then reaches 3 and
            // builds P2→P3 from the branch output into the target input.
            for (int i = j; i < positionList.Count; i++)
            {
                var start = positionList[i-1].Point;
                var end = positionList[i].Point;
                FBDLine line = new FBDLine
                {
                    From = start,
                    To = end
                };
                lines.Add(line);

                // The first segment is attached to the Output that the upstream element reports at
                // point 0. If that element is missing or has no output there, the segment has no
                // previous element.
                if (i == 1)
                {
                    if (prevParentElement != null)
                    {
                        Output output = ((IDrawable)prevParentElement).GetElement(positionList[0].Point) as Output;
                        if (output != null)
                        {
                            output.NextElement = line;
                            line.PreviousElement = output;
                        }
                    }
                }
                else
                {
                    // The start point is the outgoing side of a branch point, so the line
                    // continues from the branch point's pin for that direction instead of from the
                    // previous line.
                    if (positionList[i - 1].BranchPointInputOrOutput != null &&
                        positionList[i - 1].BranchPointInputOrOutput == BranchPointInputOrOutput.TypeEnum.Output)
                    {
                        var branchPoint = diagram.GetBranchPointByPosition(positionList[i - 1].BranchPointLocation.Value);
                        var branchPointInput = branchPoint.GetInputOrOutputByDirection(positionList[i-1].BranchPointDirection.Value);

                        branchPointInput.NextElement = line;
                        line.PreviousElement = branchPointInput;
                    }
                    else
                    {
                        // In the ordinary case the line is chained behind the line built just
                        // before it, in both directions.
                        Line prevLine = (Line)lines[lines.Count - 2];
                        line.PreviousElement = prevLine;
                        prevLine.NextElement = line;
                    }
                }

                // The last segment ends at the target pin. For an output variable that is its
                // Input; for blocks and functions it is the element found at the final point.
                if (i == positionList.Count - 1)
                {
                    Input lastInput = null;
                    // Any other IParent type leaves lastInput null, so the last line gets a null
                    // next element.
                    if (nextParentElement is OutputVariable)
                    {
                        lastInput = (nextParentElement as OutputVariable).Input;
                    }
                    else if (nextParentElement is FunctionBlock)
                    {
                        // The element at the final point is cast to Input, so the point must lie
                        // on an input of the block.
                        lastInput = (Input)(nextParentElement as FunctionBlock).GetElement(positionList[positionList.Count - 1].Point);
                    }
                    else if (nextParentElement is Function)
                        lastInput = (Input)(nextParentElement as Function).GetElement(positionList[positionList.Count - 1].Point);

                    if (line != null)
                    {
                        line.NextElement = lastInput;
                    }

                    if (lastInput != null)
                    {
                        lastInput.PreviousElement = line;
                    }
                }

                // A point carrying branch point details ends the current line at that branch
                // point, creating the branch point at the stored location if none exists yet.
                if (positionList[i].BranchPointInputOrOutput != null)
                {
                    var branchPoint = diagram.GetBranchPointByPosition(positionList[i].BranchPointLocation.Value);
                    if (branchPoint == null)
                    {
                        branchPoint = new BranchPoint();
                        branchPoint.Rectangle = new Rectangle(positionList[i].BranchPointLocation.Value.X,
                            positionList[i].BranchPointLocation.Value.Y, branchPoint.Rectangle.Width,
                            branchPoint.Rectangle.Height);
                        diagram.Elements.Add(branchPoint);
                    }

                    // The line feeds into the branch point's pin for the stored direction.
                    var branchPointInput = branchPoint.GetInputOrOutputByDirection(positionList[i].BranchPointDirection.Value);
                    branchPointInput.PreviousElement = line;
                    line.NextElement = branchPointInput;
                    // Skips the next point, which is the branch point's outgoing side. The
                    // following iteration then builds the line from that point, and the check
                    // above links it from the branch point.
                    i++;
                }
            }                       

            // Lines are added only after all links are set; new branch points were added to the
            // diagram as they were created.
            diagram.Elements.AddRange(lines.ToArray());
        }

        /// <summary>
        /// Overrides the Converter factory so the comment objects it makes for this converter are
        /// FBDComment instances, constructed with null.
        /// </summary>
        protected override Comment CreateCommentInstance()
        {
            return new FBDComment(null);
        }
    }
}
