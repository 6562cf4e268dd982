/*
 * Builds ST source with the STParser, loads the resulting library types into FBD diagrams and
 * checks the editor around them: XML round trip, validation, translation back to ST that compiles
 * again, undo and redo, breakpoint answers and the main window's hosting of the editor. Data flows
 * from Build through Namespaces into CreateDiagram, which places elements with Place and joins
 * them with Connect; the converter, validator and translator then read that diagram. The VM test
 * runs its compiled program in an online watch that pauses at every cycle end, so each write can
 * be followed by exactly one checked cycle. The two window tests initialize the ROM and then the
 * DefaultUsr config manager, and finish them in reverse order in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Linq;
using System.Reflection;
using PelleRa.FBDEditor.Classes;
using PelleRa.FBDEditor.Classes.Drawable;
using PelleRa.FBDEditor.Forms.ElementsProperties;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.Public;
using PelleRa.STComp05;
using Xunit;

namespace PelleRa.Tests
{
    public class FBDEditorTests
    {
        /// <summary>
        /// VM description beside the test binaries; every build in this class is compiled against
        /// it.
        /// </summary>
        static readonly string VMFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VM", "PelleRaVM.xml");

        /// <summary>
        /// Function block whose sum grows by inc on each call. It is prepended to translated
        /// programs that use an Accu instance, and it is also stored as a project item in the main
        /// window test.
        /// </summary>
        const string Library =
            "FUNCTION_BLOCK Accu\r\nVAR_INPUT\r\n inc : INT;\r\nEND_VAR\r\nVAR_OUTPUT\r\n sum : INT;\r\nEND_VAR\r\n sum := sum + inc;\r\nEND_FUNCTION_BLOCK\r\n";

        /// <summary>
        /// Appends a task section that calls FbdMain, so any source passed here must define PROGRAM
        /// FbdMain. ok reports the build result and the returned arguments carry the reports.
        /// </summary>
        static STParser.ParserArguments Build(string source, string name, out bool ok)
        {
            // The output files go to the temp directory under the given name, so each test uses
            // its own name. The VM test later opens FBDAndOr.dcp from that same directory.
            string xcp = Path.Combine(Path.GetTempPath(), name + ".xcp");
            return new STParser().BuildProgramFiles(source + "(*$TASKS\r\n.TASK T1\r\n.LOOPPARAM 0 100\r\nFbdMain\r\n.END_TASK\r\n*)\r\n",
                VMFile, name + ".st", xcp, out ok, 0, 0, 0, 0);
        }

        /// <summary>
        /// Joins only reports of error kind, one per line as "position: description", for use as an
        /// assertion message; it is empty when the build had no errors.
        /// </summary>
        static string Errors(STParser.ParserArguments arg)
        {
            return string.Join("\n", arg.Errors.Items.Where(e => e.Kind == CompilerReport.crError).Select(e => e.Position + ": " + e.Description));
        }

        /// <summary>
        /// Compiles Library together with a program that uses ADD and an Accu instance, then loads
        /// every namespace item (the filter accepts all). Passing a loader lets the undo test share
        /// the same Loader with its OperationHistory.
        /// </summary>
        static LoaderList Namespaces(Loader loader = null)
        {
            STParser.ParserArguments arg = Build(Library + "PROGRAM FbdMain\r\nVAR\r\n i : INT;\r\n x : Accu;\r\nEND_VAR\r\n x(inc := ADD(i, 1));\r\nEND_PROGRAM\r\n", "FBDLibrary", out bool ok);
            // A failed build stops the test here, with the error list as the message.
            Assert.True(ok, Errors(arg));
            return (loader ?? new Loader()).LoadNamespaces(arg.GlobalRoot.Lista, id => true, DiagramEditorCode);
        }

        /// <summary>
        /// Editor kind handed to LoadNamespaces.
        /// </summary>
        const int DiagramEditorCode = PelleRa.FBDEditor.DiagramEditor.FBD;

        /// <summary>Places an element as FormDiagram.AddNewElement does, then names a variable as its properties window does.</summary>
        static T Place<T>(FBDDiagram diagram, T element, int x, int y, string name = null) where T : IParent
        {
            // Keeps the element's own width and height and moves only its top-left corner.
            element.Rectangle = new Rectangle(x, y, element.Rectangle.Width, element.Rectangle.Height);
            // The local id is taken from the diagram before the element is added; the name is set
            // after adding, as the properties window does it.
            element.LocalId = diagram.GetNextLocalId();
            diagram.AddElement(element);
            if (name != null)
                element.Name = name;
            return element;
        }

        static void Connect(FBDDiagram diagram, IConnectable output, IConnectable input)
        {
            // A fresh map provider and element factory are created for each connection, and the
            // line is laid among all drawable elements on the diagram at that moment.
            diagram.ConnectElements(output, input, diagram.GetAllDrawableElements(), new DiagramMapProvider(1000, 600, 10), new FBDElementsFactory());
        }

        /// <summary>a + b -> ADD -> Accu.inc, Accu.sum -> s, ADD -> r</summary>
        static FBDDiagram CreateDiagram(LoaderList ns, bool connectB)
        {
            // With connectB false, ADD's second input stays open; the validation and undo tests
            // rely on that gap.
            FBDDiagram diagram = new FBDDiagram { ContentType = ContentTypeEnum.Program, ProductName = "FbdMain" };
            diagram.LoadTypes(ns);
            BuildInTypeInfo INT = new BuildInTypeInfo("INT");
            InputVariable a = Place(diagram, new InputVariable(new InputInfo()) { Type = INT }, 20, 40, "a");
            InputVariable b = Place(diagram, new InputVariable(new InputInfo()) { Type = INT }, 20, 120, "b");
            // Library items are looked up by name across all loaded namespaces; First throws if
            // ADD or Accu is missing.
            FBDFunction add = Place(diagram, new FBDFunction(ns.SelectMany(n => n.Functions).First(f => f.Name == "ADD"), 1), 200, 40);
            FBDFunctionBlock accu = Place(diagram, new FBDFunctionBlock(ns.SelectMany(n => n.Blocks).First(f => f.Name == "Accu"), 2), 400, 40);
            OutputVariable s = Place(diagram, new OutputVariable(new OutputInfo()) { Type = INT }, 600, 40, "s");
            OutputVariable r = Place(diagram, new OutputVariable(new OutputInfo()) { Type = INT }, 600, 200, "r");
            Connect(diagram, a.Output, add.Inputs[0]);
            if (connectB)
                Connect(diagram, b.Output, add.Inputs[1]);
            // ADD's output feeds both Accu.inc and r, so one output carries two lines.
            Connect(diagram, add.Output, accu.Inputs[0]);
            Connect(diagram, accu.Outputs[0], s.Input);
            Connect(diagram, add.Output, r.Input);
            return diagram;
        }

        static string Messages(List<ValidationMessage> messages)
        {
            return string.Join("\n", messages.Select(m => m.Message));
        }

        [Fact]
        public void DiagramRoundTripsValidatesAndTranslatesToCompilableST()
        {
            LoaderList ns = Namespaces();
            FBDDiagram diagram = CreateDiagram(ns, true);
            FBDConverter converter = new FBDConverter();

            // Written, read back with the same namespaces for both type sources, then written
            // again to compare the two texts.
            string xml = converter.ToXml(diagram);
            FBDDiagram loaded = (FBDDiagram)converter.ToDiagram(xml, ns, ns, out List<MessageNotifier> messages);
            // Loading reports no messages at all, as the list itself stays null.
            Assert.Null(messages);
            // the file header carries the time of writing
            Func<string, string> undated = x => Regex.Replace(x, "creationDateTime=\"[^\"]*\"", "");
            // The creationDateTime attribute is removed from both texts before they are compared.
            Assert.Equal(undated(xml), undated(converter.ToXml(loaded)));
            Assert.Equal(diagram.GetElements<Line>().Count, loaded.GetElements<Line>().Count);

            // Validates the diagram that was read back, not the original.
            FBDValidator validator = new FBDValidator();
            validator.Validate(loaded);
            Assert.True(validator.IsValid, Messages(validator.Errors));

            // The translated text names Accu only through its instance, which is why Library is
            // prepended before compiling it.
            string st = new FBDTranslator().Translate(loaded, true);
            Assert.Contains("PROGRAM FbdMain", st);
            Assert.Contains("ADD", st);
            STParser.ParserArguments arg = Build(Library + st, "FBDTranslated", out bool ok);
            Assert.True(ok, st + "\n" + Errors(arg));

        }

        [Fact]
        public void StringConstantsWithBracesAreTranslatedAsTheyStand()
        {
            // '{x}' -> s and '{y}' -> EQ -> t: the literals reach the code as they stand
            LoaderList ns = Namespaces();
            FBDDiagram diagram = new FBDDiagram { ContentType = ContentTypeEnum.Program, ProductName = "FbdMain" };
            diagram.LoadTypes(ns);
            BuildInTypeInfo STRING = new BuildInTypeInfo("STRING");
            // Brace characters inside the quoted literals must pass through the translator
            // unchanged.
            Constant x = Place(diagram, new Constant(new ConstantInfo()) { Value = "'{x}'", Type = STRING }, 20, 40);
            Constant y = Place(diagram, new Constant(new ConstantInfo()) { Value = "'{y}'", Type = STRING }, 20, 200);
            // EQ gets only its first input connected, so the expected call below has a single
            // argument.
            FBDFunction eq = Place(diagram, new FBDFunction(ns.SelectMany(n => n.Functions).First(f => f.Name == "EQ"), 1), 200, 200);
            OutputVariable s = Place(diagram, new OutputVariable(new OutputInfo()) { Type = STRING }, 600, 40, "s");
            OutputVariable t = Place(diagram, new OutputVariable(new OutputInfo()) { Type = new BuildInTypeInfo("BOOL") }, 600, 200, "t");
            Connect(diagram, x.Output, s.Input);
            Connect(diagram, y.Output, eq.Inputs[0]);
            Connect(diagram, eq.Output, t.Input);
            string st = new FBDTranslator().Translate(diagram, true);
            Assert.Contains("s := '{x}';", st);
            Assert.Contains(" := EQ('{y}');", st);
        }

        [Fact]
        public void AndOrDiagramBuildsAndRunsInTheVM()
        {
            // x AND y -> OR w -> z: the translator calls AND(x, y) and OR(out_and1, w)
            LoaderList ns = Namespaces();
            FBDDiagram diagram = new FBDDiagram { ContentType = ContentTypeEnum.Program, ProductName = "FbdMain" };
            diagram.LoadTypes(ns);
            // Helpers place BOOL inputs at x 20 and functions at y 40.
            Func<string, int, InputVariable> input = (name, y) => Place(diagram, new InputVariable(new InputInfo()) { Type = new BuildInTypeInfo("BOOL") }, 20, y, name);
            Func<string, int, FBDFunction> function = (name, x) => Place(diagram, new FBDFunction(ns.SelectMany(n => n.Functions).First(f => f.Name == name), 1), x, 40);
            // AND and OR are laid out left to right, and AND's output feeds OR's first input.
            FBDFunction and = function("AND", 200), or = function("OR", 400);
            OutputVariable z = Place(diagram, new OutputVariable(new OutputInfo()) { Type = new BuildInTypeInfo("BOOL") }, 600, 40, "z");
            Connect(diagram, input("x", 40).Output, and.Inputs[0]);
            Connect(diagram, input("y", 120).Output, and.Inputs[1]);
            Connect(diagram, and.Output, or.Inputs[0]);
            Connect(diagram, input("w", 200).Output, or.Inputs[1]);
            Connect(diagram, or.Output, z.Input);
            string st = new FBDTranslator().Translate(diagram, true);
            Assert.Contains(" := AND(x, y);", st);
            STParser.ParserArguments arg = Build(st, "FBDAndOr", out bool ok);
            Assert.True(ok, st + "\n" + Errors(arg));
            // online, z follows (x AND y) OR w one cycle after each write
            CPSim.OnlineWatch watch = new CPSim.OnlineWatch(new CPSimulation.CPTarget(), Path.Combine(Path.GetTempPath(), "FBDAndOr.dcp"));
            System.Threading.AutoResetEvent paused = new System.Threading.AutoResetEvent(false);
            // Each cycle end pauses the run and signals the test thread, so the test advances
            // exactly one cycle per step.
            watch.OnCycleEnd += () => { watch.Pause(); paused.Set(); };
            // Parses and writes the variable while the run is held, calls Pause again and waits up
            // to ten seconds for the next cycle end. It then reads z as text.
            Func<string, string, string> step = (name, value) =>
            {
                ProcDCP.Variable v = watch.GetVariable2(name);
                v.Parse(value);
                watch.SetVariable(v);
                watch.Pause();
                Assert.True(paused.WaitOne(10000));
                return watch.GetVariable2("z").Value;
            };
            // Start must return 0, and the finally block stops the watch whatever the asserts do.
            Assert.Equal(0, watch.Start());
            try
            {
                // Waits for the first cycle end so that every write below happens while the run is
                // paused.
                Assert.True(paused.WaitOne(10000));
                // Trace: x=1, y=0, w=0 gives z=0; y=1 makes AND 1 and z 1; x=0 drops z to 0; w=1
                // raises z through OR to 1.
                Assert.Equal("0", step("x", "TRUE"));
                Assert.Equal("1", step("y", "TRUE"));
                Assert.Equal("0", step("x", "FALSE"));
                Assert.Equal("1", step("w", "TRUE"));
            }
            finally { watch.Stop(); }
        }

        [Fact]
        public void UnconnectedInputIsReported()
        {
            // Built with connectB false, so ADD's second input and variable b are both left
            // unconnected.
            FBDDiagram diagram = CreateDiagram(Namespaces(), false);
            FBDValidator validator = new FBDValidator();
            validator.Validate(diagram);
            string name = diagram.GetElements<Function>().Single().Name;
            // Two warnings are expected with the same text pattern: one names the single function,
            // the other names the input variable b.
            Assert.Contains(validator.Warnings, m => m.Message == string.Format(PelleRa.FBDEditor.Resources.Strings.NoConnectionWithInputVariable, name));
            Assert.Contains(validator.Warnings, m => m.Message == string.Format(PelleRa.FBDEditor.Resources.Strings.NoConnectionWithInputVariable, "b"));
        }
    
        [Fact]
        public void UndoAndRedoRestoreAConnection()
        {
            Loader loader = new Loader();
            FBDDiagram diagram = CreateDiagram(Namespaces(loader), false);
            // The history is given the same loader that loaded the namespaces, so restored states
            // can resolve the library types.
            OperationHistory history = new OperationHistory(new FBDConverter(), loader);
            // One state is saved before the connection and one after it; Undo steps back to the
            // first, Redo forward to the second.
            history.SaveDiagramState(diagram);
            Connect(diagram, diagram.GetElements<InputVariable>().Single(v => v.Name == "b").Output, diagram.GetElements<Function>()[0].Inputs[1]);
            history.SaveDiagramState(diagram);

            FBDDiagram undone = (FBDDiagram)history.Undo(diagram);
            // After undo, ADD's second input has no output feeding it.
            Assert.Null(undone.GetOutputForConnectableElement(undone.GetElements<Function>()[0].Inputs[1]));
            FBDDiagram redone = (FBDDiagram)history.Redo(undone);
            // After redo, the output feeding that input belongs to b again.
            Assert.Equal("b", redone.GetOutputForConnectableElement(redone.GetElements<Function>()[0].Inputs[1]).Parent.Name);
        }

        [Fact]
        public void BreakpointStoppedAtIsDrawnActiveAndIgnoredAlone()
        {
            // The config managers must be running before the diagram form is created.
            Assert.True(SADlg.ConfigManager.ROM.InitializeConfigManager());
            SADlg.ConfigManager.DefaultUsr.InitializeConfigManager();
            try
            {
                using (PelleRa.FBDEditor.Forms.FormFBDDiagram form = new PelleRa.FBDEditor.Forms.FormFBDDiagram())
                using (Timer answer = new Timer { Interval = 50 })
                {
                    DiagramExecution execution = form.Execution;
                    // The handler is private, so the test calls it by reflection.
                    MethodInfo hit = typeof(DiagramExecution).GetMethod("Target_OnBreakpoint", BindingFlags.NonPublic | BindingFlags.Instance);
                    int active = 0;
                    // the breakpoint dialog answered "Ignore this one", the breakpoint drawn as active noted meanwhile
                    answer.Tick += delegate
                    {
                        Form dialog = Application.OpenForms.OfType<PelleRa.GraphicEditor.Forms.FormBreakpoint>().FirstOrDefault();
                        if (dialog == null) return;
                        // Reads the active breakpoint number while the dialog is open, then
                        // answers Yes to close it.
                        active = execution.ActiveBreakpointNumber;
                        dialog.DialogResult = DialogResult.Yes;
                    };
                    answer.Start();
                    // as the watch passes on the VM's SCNTF(1) and SCNTF(2): the number in the address, command 16
                    hit.Invoke(execution, new object[] { 1u, (ushort)16 });
                    Assert.Equal(1, active);
                    Assert.Equal(new ushort[] { 1 }, execution.IgnoredBreakpoints);
                    // A second hit adds 2 to the ignored list and keeps 1.
                    hit.Invoke(execution, new object[] { 2u, (ushort)16 });
                    Assert.Equal(2, active);
                    Assert.Equal(new ushort[] { 1, 2 }, execution.IgnoredBreakpoints);
                }
            }
            finally
            {
                SADlg.ConfigManager.DefaultUsr.FinishConfigManager();
                SADlg.ConfigManager.ROM.FinishConfigManager();
            }
        }

        [Fact]
        public void MainWindowLoadsTheModuleAndOpensTheEditor()
        {
            Assert.True(SADlg.ConfigManager.ROM.InitializeConfigManager());
            SADlg.ConfigManager.DefaultUsr.InitializeConfigManager();
            try
            {
                using (MDIForm main = new MDIForm())
                {
                    main.LoadExternalModules();
                    Assert.Contains(main.PelleRaLoadedModules(), m => m.ModuleName == "PelleRa.FBDEditor");
                    PelleRaLangEditorCompiler fbd = Assert.Single(main.PelleRaEditorCompilers(), e => e.PelleRaEditorGUID == "FBDEditor.1");
                    Assert.Equal((int)SupportedLanguage.slIEC_FBD, fbd.SupportedLanguageID);
                    // Registers the window as Program.MainForm; the GetMainForm check near the end
                    // reads it back.
                    typeof(MDIForm).Assembly.GetType("PelleRa.Program").GetField("MainForm").SetValue(null, main);
                    // Creates the project file in the temp directory.
                    CPD_Objects.CPD_Project project = (CPD_Objects.CPD_Project)main.CreateNewProject(Path.Combine(Path.GetTempPath(), "FBDWindow.xml"), out string message);
                    project.AddItem(new STComp04.STFunctionBlock { PNazwa = "Accu", PhysCodeKbd = Library, DefinedSourceLanguage = 2 });
                    STComp04.STProgram prg = new STComp04.STProgram { PNazwa = "FbdMain", DefinedSourceLanguage = (int)SupportedLanguage.slIEC_FBD };
                    project.AddItem(prg);
                    STComp04.STTask task = new STComp04.STTask { PNazwa = "T1", TimeInterval = 100 };
                    task.CallProgram.Add(prg);
                    project.AddItem(task);
                    // The tree is told about the project before the first build and before the
                    // item is opened from it.
                    main.NotifyWindowTreeProjectChange(project);
                    main.BuildProject(project);
                    main.Show();
                    // opened from the project tree, a diagram placed and connected, stored and built
                    object child = typeof(MDIForm).GetMethod("OpenItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { project, prg, false });
                    PelleRa.FBDEditor.Forms.FormFBDDiagram form = Assert.IsType<PelleRa.FBDEditor.Forms.FormFBDDiagram>(child);
                    form.Diagram = CreateDiagram(Namespaces(), true);
                    // Storing translates the diagram into the program's text; accu1 is fed from
                    // out_add1, ADD's output.
                    Assert.True(form.StoreDataToMaster());
                    Assert.Contains("accu1(inc:=out_add1", prg.PhysCodeKbd);
                    // The rebuilt project must report no error-mode messages.
                    Assert.DoesNotContain(main.BuildProject(project), m => m.Mode == MessageNotifier.mnType.mnError);
                    // the module's compiler entry translates the stored item as the window did
                    Assert.Equal(prg.PhysCodeKbd, PelleRa.FBDEditor.FBDWrapper.ExecTranslate(null, prg.EditorSupportData));
                    // the main window's Edit menu: select all, copy and paste double the diagram, undo takes the paste back
                    ToolStripMenuItem edit = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "&Edit");
                    Func<string, ToolStripItem> item = text => edit.DropDownItems.Cast<ToolStripItem>().Single(m => m.Text == text);
                    Assert.Same(form, main.ActiveMdiChild);
                    int inputs = form.Diagram.GetElements<InputVariable>().Count;
                    // Select all, copy and paste duplicates every element, so the count of input
                    // variables doubles.
                    foreach (string text in new[] { "Select &all", "&Copy", "&Paste" })
                        item(text).PerformClick();
                    Assert.Equal(2 * inputs, form.Diagram.GetElements<InputVariable>().Count);
                    item("&Undo").PerformClick();
                    Assert.Equal(inputs, form.Diagram.GetElements<InputVariable>().Count);
                    // Stores again after the undo, with the diagram back to its single copy.
                    Assert.True(form.StoreDataToMaster());
                    // the window's own menu is merged into the main menu: Verify lists the diagram's messages,
                    // View/Scale zooms and Properties opens the diagram's properties
                    ToolStripMenuItem diagram = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "&Diagram");
                    Func<ToolStripMenuItem, string, ToolStripMenuItem> sub = (menu, text) => menu.DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == text);
                    ListView messages = (ListView)typeof(MDIForm).GetField("lvMessages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
                    sub(diagram, "Verify").PerformClick();
                    Assert.Contains(messages.Items.Cast<ListViewItem>(), m => m.Text == PelleRa.GraphicEditor.Resources.Strings.VerificationStarted);
                    // Scale 200% doubles the scroll area's minimum width.
                    Size size = form.DrawingPanel.AutoScrollMinSize;
                    sub(sub(sub(diagram, "View"), "Scale"), "200%").PerformClick();
                    Assert.Equal(2 * size.Width, form.DrawingPanel.AutoScrollMinSize.Width);
                    Form shown = null;
                    // Clicking Properties blocks inside the modal dialog. This timer finds the
                    // dialog, closes it and stores it in shown, so a null value means the dialog
                    // never opened.
                    Timer close = new Timer { Interval = 100 };
                    close.Tick += delegate
                    {
                        shown = Application.OpenForms.OfType<PelleRa.GraphicEditor.Forms.FormDiagramProperties>().FirstOrDefault();
                        if (shown != null) { close.Stop(); shown.Close(); }
                    };
                    close.Start();
                    sub(diagram, "Properties").PerformClick();
                    close.Dispose();
                    Assert.NotNull(shown);
                    // the properties windows of the elements open on the form's diagram
                    form.Diagram.AddElement(new Constant(new ConstantInfo()) { Value = "5", Type = new BuildInTypeInfo("INT") });
                    // Each properties window is created on an element of the form's diagram and
                    // disposed without being shown.
                    new FormPropertiesVariable(form.Diagram.GetElements<InputVariable>()[0], form).Dispose();
                    new FormPropertiesFunction(form.Diagram.GetElements<Function>()[0], form).Dispose();
                    new FormPropertiesBlock(form.Diagram.GetElements<FunctionBlock>()[0], form).Dispose();
                    new FormPropertiesConstant(form.Diagram.GetElements<Constant>()[0], form).Dispose();
                    new FormGlobalVariables(form.Diagram.GlobalVariables).Dispose();
                    new PelleRa.FBDEditor.Forms.FormTypesColors(form.Profile).Dispose();
                    new PelleRa.FBDEditor.FormFBDProperties().Dispose();
                    // the diagram area paints; its page lines come from the printer's paper (none under Xvfb)
                    using (Bitmap bitmap = new Bitmap(200, 200))
                        form.DrawingPanel.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 200));
                    // Runs pending window messages before the final state checks.
                    Application.DoEvents();
                    Assert.Same(main, PelleRa.FBDEditor.PelleRaBridge.MDIParent.GetMainForm());
                    Assert.True(form.Visible && form.MdiParent == main);
                    // Closing the project must succeed before the main window itself closes.
                    Assert.True(main.CloseProjectFile(project, 0));
                    main.Close();
                }
            }
            finally
            {
                // Finished in reverse order of initialization, even when an assert fails.
                SADlg.ConfigManager.DefaultUsr.FinishConfigManager();
                SADlg.ConfigManager.ROM.FinishConfigManager();
            }
        }
    }
}
