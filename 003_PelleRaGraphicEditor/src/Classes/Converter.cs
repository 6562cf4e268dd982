/*
 * Abstract base that turns a graphic diagram into a project XML document and back. Subclasses
 * implement ToXml and ToDiagram, and they call the protected writers and readers here for the
 * shared sections: file header, content header, global variables, comments, breakpoints,
 * conditions and safe-state values. Each writer emits elements under fixed names, and the matching
 * reader finds them by absolute XPath from /project, so element and attribute names must change in
 * pairs. Writers work on an open XmlWriter and leave the outer nesting to the caller. Readers take
 * a loaded XmlDocument and add what they find to the diagram.
 */
using System;
using System.Xml;
using System.Drawing;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Algorithms;
using System.Collections.Generic;
using PelleRa.Public;

namespace PelleRa.GraphicEditor.Classes
{
    public abstract class Converter
    {
        protected string editorVersion;

        /// <summary>
        /// Generates an xml string based on the given diagram
        /// </summary>
        /// <param name="diagram"></param>
        /// <returns></returns>
        public abstract string ToXml(GraphicDiagram diagram);

        /// <summary>
        /// Generates a diagram based on the given xml
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="loaderNamespaces"></param>
        /// <param name="previousNamesp"></param>
        /// <param name="messages"></param>
        /// <returns></returns>
        public abstract GraphicDiagram ToDiagram(string xmlString, LoaderList loaderNamespaces, LoaderList previousNamesp, out List<MessageNotifier> messages);

        /// <summary>
        /// Create a new comment instance based on the content type
        /// </summary>
        /// <returns></returns>
        protected abstract Comment CreateCommentInstance();

        #region Xml general methods

        /// <summary>
        /// Writes the start project element
        /// </summary>
        /// <param name="xmlWriter"></param>
        protected void WriteProjectStartElement(XmlWriter xmlWriter)
        {
            // Opens the root element without closing it, so the caller writes the other sections
            // inside it and must end it itself. The editorVersion attribute is the literal text
            // 1.1.
            xmlWriter.WriteStartElement("project");
            xmlWriter.WriteAttributeString("editorVersion", "1.1");
        } // WriteProject

        /// <summary>
        /// Writes the file header element
        /// </summary>
        /// <param name="xmlWriter"></param>
        /// <param name="diagram"></param>
        protected void WriteFileHeader(XmlWriter xmlWriter, GraphicDiagram diagram)
        {
            // A single local-time reading feeds both halves of creationDateTime, so the date and
            // time come from the same instant. The result has the form yyyy-MM-ddTHH:mm:ss with no
            // offset.
            var now = DateTime.Now;

            xmlWriter.WriteStartElement("fileHeader");
            xmlWriter.WriteAttributeString("companyName", "");
            xmlWriter.WriteAttributeString("creationDateTime", string.Format("{0}T{1}", now.ToString("yyyy-MM-dd"), now.ToString("HH:mm:ss")));
            xmlWriter.WriteAttributeString("productName", diagram.ProductName);
            xmlWriter.WriteAttributeString("productVersion", "");
            // ReadFileHeader parses this text back with Enum.Parse, so it must stay an enum member
            // name.
            xmlWriter.WriteAttributeString("contentType", diagram.ContentType.ToString());
            xmlWriter.WriteEndElement();
        } // WriteFileHeader

        /// <summary>
        /// Writes the content header element
        /// </summary>
        /// <param name="xmlWriter"></param>
        protected void WriteContentHeader(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("contentHeader");
            xmlWriter.WriteAttributeString("name", "prj");  // name of file in the material summary
            // coordinateInfo holds fbd, ld and sfc, and each of them gets a 10 by 10 scaling
            // child.
            xmlWriter.WriteStartElement("coordinateInfo");
            xmlWriter.WriteStartElement("fbd");
            xmlWriter.WriteStartElement("scaling");
            xmlWriter.WriteAttributeString("x", "10");
            xmlWriter.WriteAttributeString("y", "10");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("ld");
            xmlWriter.WriteStartElement("scaling");
            xmlWriter.WriteAttributeString("x", "10");
            xmlWriter.WriteAttributeString("y", "10");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("sfc");
            xmlWriter.WriteStartElement("scaling");
            xmlWriter.WriteAttributeString("x", "10");
            xmlWriter.WriteAttributeString("y", "10");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            // These two closes shut coordinateInfo and then contentHeader, which leaves the writer
            // back at the level where the method started.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        } // WriteContentHeader

        /// <summary>
        /// Writes the instances element
        /// </summary>
        /// <param name="xmlWriter"></param>
        protected void WriteInstances(XmlWriter xmlWriter)
        {
            // Writes an empty configurations list inside instances; no diagram data goes here.
            xmlWriter.WriteStartElement("instances");
            xmlWriter.WriteStartElement("configurations");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement(); // instances
        } // WriteInstances

        /// <summary>
        /// Writes the point as an offset from the rectangle's top-left corner. For example, point
        /// (35,20) with a rectangle at (30,10) gives x=5, y=10. The values are negative when the
        /// point lies left of or above that corner.
        /// </summary>
        protected void WriteRelPositionTag(XmlWriter xmlWriter, Point point, Rectangle rectangle)
        {
            xmlWriter.WriteStartElement("relPosition");
            xmlWriter.WriteAttributeString("x", (point.X - rectangle.X).ToString());
            xmlWriter.WriteAttributeString("y", (point.Y - rectangle.Y).ToString());
            xmlWriter.WriteEndElement(); // end relPosition
        }

        /// <summary>
        /// Writes only the rectangle's top-left corner; width and height are left to the caller.
        /// </summary>
        protected void WritePositionTag(XmlWriter xmlWriter, Rectangle rectangle)
        {
            xmlWriter.WriteStartElement("position");
            xmlWriter.WriteAttributeString("x", rectangle.X.ToString());
            xmlWriter.WriteAttributeString("y", rectangle.Y.ToString());
            xmlWriter.WriteEndElement(); // end position
        }

        /// <summary>
        /// Writes the position element
        /// </summary>
        /// <param name="xmlWriter"></param>
        /// <param name="lines"></param>
        protected virtual void WriteLinePositions(XmlWriter xmlWriter, List<Line> lines)
        {
            // The first position is the To end of the first line, and an empty list writes
            // nothing. Each line then adds its From end, preceded by the branch point it leads
            // into if it has one. For a single line from (10,20) to (50,20) with no branch points,
            // the output is (50,20) then (10,20).
            if (lines.Count > 0)
            {
                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", lines[0].To.X.ToString());
                xmlWriter.WriteAttributeString("y", lines[0].To.Y.ToString());
                xmlWriter.WriteEndElement();
            }
            foreach (Line line in lines)
            {
                // A line that enters a branch point gets an extra position at that branch point's
                // connection point, tagged Input.
                if (line.NextElement is BranchPointInputOrOutput)
                {
                    BranchPointInputOrOutput nextElement = (BranchPointInputOrOutput)line.NextElement;

                    xmlWriter.WriteStartElement("position");
                    xmlWriter.WriteAttributeString("x", nextElement.GetConnectionPoint().X.ToString());
                    xmlWriter.WriteAttributeString("y", nextElement.GetConnectionPoint().Y.ToString());
                    xmlWriter.WriteAttributeString("branchPoint", "Input");
                    // The location is written as X;Y of the branch point's rectangle, for example
                    // "40;60", and ReadPositionInfo splits it on the semicolon.
                    xmlWriter.WriteAttributeString("branchPointLocation", string.Format("{0};{1}", nextElement.BranchPoint.Rectangle.X, nextElement.BranchPoint.Rectangle.Y));
                    xmlWriter.WriteAttributeString("branchPointDirection", nextElement.Direction.ToString());
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", line.From.X.ToString());
                xmlWriter.WriteAttributeString("y", line.From.Y.ToString());
                // When the line starts at a branch point, its From position carries the Output tag
                // along with the same location and direction fields.
                if (line.PreviousElement is BranchPointInputOrOutput)
                {
                    BranchPointInputOrOutput current = (BranchPointInputOrOutput)line.PreviousElement;
                    xmlWriter.WriteAttributeString("branchPoint", "Output");
                    xmlWriter.WriteAttributeString("branchPointLocation", string.Format("{0};{1}", current.BranchPoint.Rectangle.X, current.BranchPoint.Rectangle.Y));
                    xmlWriter.WriteAttributeString("branchPointDirection", current.Direction.ToString());
                }  
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes all the global variables
        /// </summary>
        /// <param name="xmlWriter"></param>
        /// <param name="diagram"></param>
        protected void WriteGlobalVariables(XmlWriter xmlWriter, GraphicDiagram diagram)
        {
            // The whole element is left out when there are no globals, and ReadGlobalVariables
            // then finds no nodes and adds nothing.
            if(diagram.GlobalVariables.Count > 0)
            { 
                xmlWriter.WriteStartElement("globalVariables");
                foreach (SCPDev_VarInfo globalVariable in diagram.GlobalVariables)
                {
                    xmlWriter.WriteStartElement("globalVariable");
                    xmlWriter.WriteAttributeString("name", globalVariable.UserVarName);
                    xmlWriter.WriteAttributeString("type", globalVariable.UserTypeName);
                    xmlWriter.WriteEndElement(); // globalVariable
                }
                xmlWriter.WriteEndElement(); // end globalVariables
            }
        } // WriteGlobalVariables

        /// <summary>
        /// Writes all the comments
        /// </summary>
        /// <param name="xmlWriter"></param>
        /// <param name="diagram"></param>
        protected void WriteComments(XmlWriter xmlWriter, GraphicDiagram diagram)
        {
            // Unlike globalVariables, this element is written even when the diagram has no
            // comments.
            xmlWriter.WriteStartElement("comments");
            // Each comment stores its id, size, top-left position and text, which is all
            // ReadComments needs to rebuild its rectangle.
            foreach (Comment comment in diagram.GetElements<Comment>())
            {
                xmlWriter.WriteStartElement("comment");
                xmlWriter.WriteAttributeString("localId", comment.LocalId.ToString());
                xmlWriter.WriteAttributeString("width", comment.Rectangle.Width.ToString());
                xmlWriter.WriteAttributeString("height", comment.Rectangle.Height.ToString());
                // position
                xmlWriter.WriteStartElement("position");
                xmlWriter.WriteAttributeString("x", comment.Rectangle.X.ToString());
                xmlWriter.WriteAttributeString("y", comment.Rectangle.Y.ToString());
                xmlWriter.WriteEndElement(); // position
                // expression
                xmlWriter.WriteStartElement("expression");
                // WriteValue escapes the text, so '<' becomes "&lt;" in the file.
                xmlWriter.WriteValue(comment.Text);
                xmlWriter.WriteEndElement(); // expression
                xmlWriter.WriteEndElement(); // comment
            }
            xmlWriter.WriteEndElement(); // end comments
        } // WriteComments

        /// <summary>
        /// Writes all the breakpoints
        /// </summary>
        /// <param name="xmlWriter"></param>
        /// <param name="diagram"></param>
        protected void WriteBreakpoints(XmlWriter xmlWriter, GraphicDiagram diagram)
        {
            xmlWriter.WriteStartElement("breakpoints");
            foreach (var bp in diagram.Breakpoints)
            {
                xmlWriter.WriteStartElement("breakpoint");
                // Breakpoints are keyed by element and saved by that element's LocalId. Ids must
                // therefore be unique and stable for ReadBreakpoints to reattach them.
                xmlWriter.WriteAttributeString("elementId", bp.Key.LocalId.ToString());
                xmlWriter.WriteAttributeString("number", bp.Value.Number.ToString());
                xmlWriter.WriteAttributeString("condition", bp.Value.Condition.ToString());
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement(); // end breakpoints
        }

        /// <summary>
        /// Writes all the conditions
        /// </summary>
        /// <param name="xmlWriter"></param>
        /// <param name="diagram"></param>
        protected void WriteConditions(XmlWriter xmlWriter, GraphicDiagram diagram)
        {
            xmlWriter.WriteStartElement("conditions");
            foreach (var condition in diagram.Conditions)
            {
                // The element name carries the type: Pre becomes precondition, and any other type
                // becomes postcondition.
                xmlWriter.WriteStartElement(condition.Type == ConditionTypeEnum.Pre ? "precondition" : "postcondition");
                xmlWriter.WriteAttributeString("expression", condition.Expression);
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement(); // end conditions
        }

        protected void WriteSafeState(XmlWriter xmlWriter, GraphicDiagram diagram)
        {
            // These names are all lowercase and must match the XPath used by ReadSafeState.
            xmlWriter.WriteStartElement("safestatevalues");
            foreach (var safeStateValue in diagram.SafeStateValues)
            {
                xmlWriter.WriteStartElement("safestatevalue");
                xmlWriter.WriteAttributeString("variable", safeStateValue.Variable);
                xmlWriter.WriteAttributeString("value", safeStateValue.Value);
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement(); // end safestatevalues
        }
        #endregion

        #region Xml read methods

        /// <summary>
        /// Reads the file header element
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="diagram"></param>
        protected void ReadFileHeader(XmlDocument xmlDoc, GraphicDiagram diagram)
        {
            // Because the path is absolute, a document whose root is not project, or that has no
            // fileHeader, yields null here, and the next line throws.
            var fileHeaderNode = xmlDoc.DocumentElement.SelectSingleNode("/project/fileHeader");
            diagram.ProductName = fileHeaderNode.Attributes["productName"].InnerXml;
            // productName is required. contentType is optional, and when it is missing,
            // ContentType keeps the value the diagram already had.
            if (fileHeaderNode.Attributes["contentType"] != null)
                diagram.ContentType = (ContentTypeEnum)Enum.Parse(typeof(ContentTypeEnum), fileHeaderNode.Attributes["contentType"].InnerXml);            
        } // ReadFileHeader

        /// <summary>
        /// Reads a position element as a point
        /// </summary>
        /// <param name="positionNode"></param>
        /// <returns></returns>
        protected Point ReadPosition(XmlNode positionNode)
        {
            // Convert.ToInt16 parses the text, so a coordinate must be a whole number in
            // -32768..32767 or the call throws. The result is widened to int.
            int x = Convert.ToInt16(positionNode.Attributes["x"].InnerXml);
            int y = Convert.ToInt16(positionNode.Attributes["y"].InnerXml);
            return new Point(x, y);
        } // ReadPosition

        /// <summary>
        /// Reads a position element
        /// </summary>
        /// <param name="positionNode"></param>
        /// <returns></returns>
        protected PositionInfo ReadPositionInfo(XmlNode positionNode)
        {
            // Point is always set. The three branch-point properties stay null unless a
            // branchPoint attribute is present.
            PositionInfo positionInfo = new PositionInfo();
            positionInfo.Point = ReadPosition(positionNode);

            // When branchPoint is present, branchPointLocation and branchPointDirection are
            // required as well, matching WriteLinePositions, which writes all three together.
            if (positionNode.Attributes["branchPoint"] != null)
            {
                string branchPointInputOrOutputString = positionNode.Attributes["branchPoint"].InnerXml;
                positionInfo.BranchPointInputOrOutput = (BranchPointInputOrOutput.TypeEnum)Enum.Parse(typeof(BranchPointInputOrOutput.TypeEnum), branchPointInputOrOutputString);

                string branchPointLocationString = positionNode.Attributes["branchPointLocation"].InnerXml;
                // For example, "40;60" splits into "40" and "60" and gives (40,60). Each part has
                // the same 16-bit range as in ReadPosition.
                var branchPointLocationArray = branchPointLocationString.Split(';');
                int x = Convert.ToInt16(branchPointLocationArray[0]);
                int y = Convert.ToInt16(branchPointLocationArray[1]);
                positionInfo.BranchPointLocation = new Point(x, y);

                string branchPointDirectionString = positionNode.Attributes["branchPointDirection"].InnerXml;
                positionInfo.BranchPointDirection = (DirectionEnum)Enum.Parse(typeof(DirectionEnum), branchPointDirectionString);
            }

            return positionInfo;
        }

        /// <summary>
        /// Reads all the global variables
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="xmlDoc"></param>
        protected void ReadGlobalVariables(GraphicDiagram diagram, XmlDocument xmlDoc)
        {
            var globalVariablesNodes = xmlDoc.SelectNodes("/project/globalVariables/globalVariable");
            foreach (XmlNode globalVariablesNode in globalVariablesNodes)
            {
                // The name becomes the key, and the type text is wrapped in a BuildInTypeInfo.
                // This mirrors the name and type attributes that WriteGlobalVariables writes.
                diagram.GlobalVariables.Add( globalVariablesNode.Attributes["name"].Value, new Menu.BuildInTypeInfo(globalVariablesNode.Attributes["type"].Value));
            }
        } // ReadGlobalVariables

        /// <summary>
        /// Reads all the comments
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="xmlDoc"></param>
        protected void ReadComments(GraphicDiagram diagram, XmlDocument xmlDoc)
        {
            var commentNodes = xmlDoc.SelectNodes("/project/comments/comment");
            foreach (XmlNode commentNode in commentNodes)
            {
                // The subclass supplies the concrete comment type, and every loaded comment gets
                // the fixed name "comment".
                Comment comment = CreateCommentInstance();
                comment.LocalId = Convert.ToInt16(commentNode.Attributes["localId"].InnerXml);
                comment.Name = "comment";
                int width = Convert.ToInt16(commentNode.Attributes["width"].InnerXml);
                int height = Convert.ToInt16(commentNode.Attributes["height"].InnerXml);
                var positionNode = commentNode.SelectSingleNode("position");
                Point position = ReadPosition(positionNode);
                // The bounds are rebuilt from the position child's top-left corner plus the width
                // and height attributes.
                comment.Rectangle = new Rectangle(position.X, position.Y, width, height);
                var expressionNode = commentNode.SelectSingleNode("expression");
                // InnerText returns the text unescaped, so a comment saved with '<' reads back
                // as '<'.
                string expression = expressionNode.InnerText;
                comment.Text = expression;
                
                // Comments join the diagram's elements, so ReadBreakpoints can find them only if
                // it runs after this method.
                diagram.Elements.Add(comment);
            }
        } // ReadComments

        /// <summary>
        /// Reads all the breakpoints
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="xmlDoc"></param>
        protected void ReadBreakpoints(GraphicDiagram diagram, XmlDocument xmlDoc)
        {
            var breakpointNodes = xmlDoc.SelectNodes("/project/breakpoints/breakpoint");
            foreach (XmlNode breakpointNode in breakpointNodes)
            {
                // Ids and numbers are parsed as 32-bit values here, unlike the 16-bit parse used
                // for comment ids.
                int elementId = Convert.ToInt32(breakpointNode.Attributes["elementId"].InnerXml);
                int number = Convert.ToInt32(breakpointNode.Attributes["number"].InnerXml);
                string condition = breakpointNode.Attributes["condition"].InnerText;

                // Breakpoints attach by LocalId lookup, so the elements must already be in the
                // diagram. A breakpoint whose id matches no element is dropped without a message.
                var element = diagram.GetElementByLocalId(elementId);
                if(element != null)
                {
                    var breakPoint = new Classes.Diagram.Breakpoint
                    {
                        Number = number,
                        Condition = condition
                    };
                    diagram.Breakpoints.Add(element, breakPoint);
                }
            }
        }

        /// <summary>
        /// Reads all the conditions
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="xmlDoc"></param>
        protected void ReadConditions(GraphicDiagram diagram, XmlDocument xmlDoc)
        {
            // All preconditions are read before any postcondition, so a saved interleaved list
            // comes back grouped. For example, pre, post, pre becomes pre, pre, post.
            var conditionNodes = xmlDoc.SelectNodes("/project/conditions/precondition");
            foreach (XmlNode conditionNode in conditionNodes)
            {
                string expression = conditionNode.Attributes["expression"].InnerText;
                var condition = new Condition
                {
                    Expression = expression,
                    Type = ConditionTypeEnum.Pre
                };
                
                diagram.Conditions.Add(condition);
            }

            var conditionPostNodes = xmlDoc.SelectNodes("/project/conditions/postcondition");
            foreach (XmlNode conditionNode in conditionPostNodes)
            {
                string expression = conditionNode.Attributes["expression"].InnerText;
                var condition = new Condition
                {
                    Expression = expression,
                    Type = ConditionTypeEnum.Post
                };

                diagram.Conditions.Add(condition);
            }
        }

        /// <summary>
        /// Reads all the safe state values
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="xmlDoc"></param>
        protected void ReadSafeState(GraphicDiagram diagram, XmlDocument xmlDoc)
        {
            // Each node becomes one SafeStateValue, appended in document order.
            var safeStateValueNodes = xmlDoc.SelectNodes("/project/safestatevalues/safestatevalue");
            foreach (XmlNode safeStateValueNode in safeStateValueNodes)
            {
                string variable = safeStateValueNode.Attributes["variable"].InnerXml;
                string value = safeStateValueNode.Attributes["value"].InnerText;
                
                var safeStateValue = new SafeStateValue
                {
                    Variable = variable,
                    Value = value
                };

                diagram.SafeStateValues.Add(safeStateValue);
            }
        }
        #endregion

        /// <summary>
        /// Returns the largest LocalId among IParent elements, or 0 when there are none or when all
        /// ids are 0 or below. For example, ids 3, 7 and 5 give 7. Elements that are not IParent
        /// are not counted.
        /// </summary>
        protected int GetMaxLocalId(GraphicDiagram diagram)
        {
            int maxId = 0;
            foreach (var parent in diagram.GetElements<IParent>())
            {
                if (parent.LocalId > maxId)
                    maxId = parent.LocalId;
            }
            return maxId;
        }
    } // Converter
} // PelleRa
