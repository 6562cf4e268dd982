/*
 * Exercises the shared graphic-editor engine without any window. It covers A* routing of a line on
 * a cell map built around one element, undo and redo through OperationHistory, a save and load of
 * comment and condition text through a minimal Converter, and the Loader's listing of a compiled
 * ST project. TestComment and TestDiagram are the smallest concrete subclasses these tests need,
 * and TestConverter is the converter handed to OperationHistory. Each test builds its own objects,
 * and the ST build is given an output path in the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Algorithms;
using Path = PelleRa.GraphicEditor.Classes.Algorithms.Path;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.Public;
using PelleRa.STComp05;
using Xunit;

namespace PelleRa.Tests
{
    public class GraphicEngineTests
    {
        /// <summary>
        /// A comment element with no context menu and no cloning; the tests only place it, give it
        /// text and read that text back.
        /// </summary>
        class TestComment : Comment
        {
            public override ElementContextMenu Menu { get { return null; } }
            public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram) { return null; }
        }

        /// <summary>
        /// Reports no inputs or outputs for any element and does nothing when asked to save its
        /// state, so these diagrams hold only what the tests add.
        /// </summary>
        class TestDiagram : GraphicDiagram
        {
            public override List<Input> GetInputsForElement(IDrawable element) { return new List<Input>(); }
            public override List<Output> GetOutputsForElement(IDrawable element) { return new List<Output>(); }
            protected override void SaveDiagramState() { }
        }

        /// <summary>Comments and conditions to XML and back through the Converter base.</summary>
        class TestConverter : Converter
        {
            /// <summary>
            /// Writes the project start element, then the comments and conditions. Disposing the
            /// XmlWriter at the end of the using flushes it into the StringWriter, so the text is
            /// taken only after the block.
            /// </summary>
            public override string ToXml(GraphicDiagram diagram)
            {
                StringWriter text = new StringWriter();
                using (XmlWriter w = XmlWriter.Create(text))
                {
                    WriteProjectStartElement(w);
                    WriteComments(w, diagram);
                    WriteConditions(w, diagram);
                    w.WriteEndElement();
                }
                return text.ToString();
            }

            /// <summary>
            /// Reads only comments and conditions into a fresh TestDiagram. The namespaces and
            /// previous arguments are not used, and messages is always null rather than an empty
            /// list.
            /// </summary>
            public override GraphicDiagram ToDiagram(string xml, LoaderList namespaces, LoaderList previous, out List<MessageNotifier> messages)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                TestDiagram diagram = new TestDiagram();
                ReadComments(diagram, doc);
                ReadConditions(diagram, doc);
                messages = null;
                return diagram;
            }

            /// <summary>
            /// Lets the Converter base create TestComment objects while it reads comments.
            /// </summary>
            protected override Comment CreateCommentInstance() { return new TestComment(); }
        }

        [Fact]
        public void LineIsRoutedAroundABlock()
        {
            // the block takes map cells x 10..14, y 7..13; start and end lie on row 10 at both sides
            TestComment block = new TestComment { Rectangle = new Rectangle(100, 80, 40, 40) };
            // With 10 per cell, x 100 falls in column 10, and the map is indexed map[x][y].
            // map[12][10] lies inside the block's cells, so this assertion checks that the block
            // was marked before routing.
            NodeTypeEnum[][] map = new DiagramMapProvider(400, 300, 10).PrepareMap(new List<IDrawable> { block }, 0, 0, 29, 19);
            Assert.Equal(NodeTypeEnum.Block, map[12][10]);
            // Row 10 runs straight through the block's columns 10 to 14, so no single straight
            // line joins these two ends.
            map[5][10] = map[25][10] = NodeTypeEnum.StartNode;
            Graph graph = new Graph(map);

            // GetNode takes x then y, the same order as the map indices written just above.
            Path path = new Astar().SearchPath(graph, graph.GetNode(5, 10), graph.GetNode(25, 10));

            Assert.NotNull(path);
            // One segment along row 10 would cross the block. Leaving the row and coming back
            // needs at least one segment away, one across and one back, hence at least three.
            Assert.True(path.Count >= 3);
            Assert.Equal(5, path[0].Start.X);
            Assert.Equal(25, path[path.Count - 1].End.X);
            // Every cell in the box spanned by each segment's two ends is checked, so a segment
            // touching any block cell fails the test.
            foreach (PathElement segment in path)
                for (int x = Math.Min(segment.Start.X, segment.End.X); x <= Math.Max(segment.Start.X, segment.End.X); x++)
                    for (int y = Math.Min(segment.Start.Y, segment.End.Y); y <= Math.Max(segment.Start.Y, segment.End.Y); y++)
                        Assert.NotEqual(NodeTypeEnum.Block, map[x][y]);
        }

        [Fact]
        public void UndoAndRedoRestoreTheDiagram()
        {
            // The history is given TestConverter, which writes only comments and conditions; those
            // are also the only parts this test checks.
            OperationHistory history = new OperationHistory(new TestConverter(), new Loader());
            TestDiagram diagram = new TestDiagram();
            diagram.Elements.Add(new TestComment { LocalId = 1, Text = "first", Rectangle = new Rectangle(10, 10, 100, 20) });
            // First snapshot: one comment and no conditions.
            history.SaveDiagramState(diagram);
            diagram.Elements.Add(new TestComment { LocalId = 2, Text = "second", Rectangle = new Rectangle(10, 50, 120, 30) });
            diagram.Conditions.Add(new Condition { Type = ConditionTypeEnum.Pre, Expression = "run" });
            // The second snapshot adds a second comment and a Pre condition, so one undo goes back
            // to the first snapshot.
            history.SaveDiagramState(diagram);

            // Undo hands back the first snapshot as a diagram, and Redo is then called with that
            // returned object.
            GraphicDiagram undone = history.Undo(diagram);
            Assert.Equal(new[] { "first" }, undone.GetElements<Comment>().Select(c => c.Text));
            Assert.Empty(undone.Conditions);

            Assert.True(history.IsRedoPossible());
            GraphicDiagram redone = history.Redo(undone);
            Assert.Equal(new[] { "first", "second" }, redone.GetElements<Comment>().Select(c => c.Text));
            // The second comment's rectangle comes back as well, not only its text.
            Assert.Equal(new Rectangle(10, 50, 120, 30), redone.GetElements<Comment>()[1].Rectangle);
            Assert.Equal("run", Assert.Single(redone.Conditions).Expression);
            // Once the only undone step has been redone, nothing is left to redo.
            Assert.False(history.IsRedoPossible());
        }

        [Fact]
        public void CommentAndConditionTextSurviveSaveAndLoad()
        {
            // '<', '>' and '&' are escaped in the file and read back as they were, save after save
            TestConverter converter = new TestConverter();
            GraphicDiagram diagram = new TestDiagram();
            diagram.Elements.Add(new TestComment { LocalId = 1, Text = "a < b & c", Rectangle = new Rectangle(10, 10, 100, 20) });
            diagram.Conditions.Add(new Condition { Type = ConditionTypeEnum.Pre, Expression = "x > 1 & y < 2" });
            // Two full rounds: the second saves a diagram that was itself loaded from XML, so the
            // text must not be escaped twice or lose its escaping.
            for (int i = 0; i < 2; i++)
                diagram = converter.ToDiagram(converter.ToXml(diagram), null, null, out List<MessageNotifier> messages);
            Assert.Equal("a < b & c", Assert.Single(diagram.GetElements<Comment>()).Text);
            Assert.Equal("x > 1 & y < 2", Assert.Single(diagram.Conditions).Expression);
        }

        [Fact]
        public void LoaderListsFunctionsAndBlocksOfACompiledProject()
        {
            // A function, a function block, a program using both, and a task section calling Main.
            // The test then looks for the function and the block in the loaded namespaces.
            const string source =
                "FUNCTION Twice : INT\r\nVAR_INPUT\r\n x : INT;\r\nEND_VAR\r\n Twice := x * 2;\r\nEND_FUNCTION\r\n" +
                "FUNCTION_BLOCK Counter\r\nVAR_INPUT\r\n inc : INT;\r\nEND_VAR\r\nVAR_OUTPUT\r\n sum : INT;\r\nEND_VAR\r\n sum := sum + inc;\r\nEND_FUNCTION_BLOCK\r\n" +
                "PROGRAM Main\r\nVAR\r\n c : Counter;\r\nEND_VAR\r\n c(inc := Twice(1));\r\nEND_PROGRAM\r\n" +
                "(*$TASKS\r\n.TASK T1\r\n.LOOPPARAM 0 100\r\nMain\r\n.END_TASK\r\n*)\r\n";
            string vm = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VM", "PelleRaVM.xml");
            string xcp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "GraphicEngineLoader.xcp");
            // Compiles the source to a file in the temp folder; ok reports whether the build
            // succeeded.
            STParser.ParserArguments arg = new STParser().BuildProgramFiles(source, vm, "GraphicEngineLoader.st", xcp, out bool ok, 0, 0, 0, 0);
            Assert.True(ok);

            // The predicate accepts every id, so nothing the build produced is filtered out.
            LoaderList namespaces = new Loader().LoadNamespaces(arg.GlobalRoot.Lista, id => true, 4);

            // Assert.Single with a predicate fails if Twice is missing, or if it appears more than
            // once across all namespaces.
            FunctionsInfo twice = Assert.Single(namespaces.SelectMany(n => n.Functions), f => f.Name == "Twice");
            FunctionInfo version = Assert.Single(twice.Versions);
            Assert.Equal("INT", version.Return.Name);
            ArgumentInfo x = Assert.Single(version.Args);
            Assert.Equal("x", x.Name);
            // Counter's single input and single output come from its VAR_INPUT and VAR_OUTPUT
            // sections.
            BlockInfo counter = Assert.Single(namespaces.SelectMany(n => n.Blocks), b => b.Name == "Counter");
            Assert.Equal("inc", Assert.Single(counter.Inputs).Name);
            Assert.Equal("sum", Assert.Single(counter.Outputs).Name);
        }
    }
}
