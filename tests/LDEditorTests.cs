/*
 * Builds ladder diagrams in code and follows them through the LD editor's chain: conversion to XML
 * and back, validation, translation to ST, compilation with the ST parser, and runs in the
 * simulated VM. Library compiles a user block and loads it as the palette. The rung builders place
 * contacts, coils, blocks and constants and join them with Wire. ToXmlAndBack and RunInVM hold the
 * checks shared by several tests. Builds write to the temp folder under a name that RunInVM then
 * opens, so each test builds and runs under one name. Further tests open the editor window and its
 * dialogs, reject a loose contact and rank palette elements.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ElementsAnalysis;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.LDEditor;
using PelleRa.LDEditor.Classes;
using PelleRa.LDEditor.Classes.Drawable;
using PelleRa.Public;
using PelleRa.STComp05;
using Xunit;

namespace PelleRa.Tests
{
    public class LDEditorTests
    {
        /// <summary>
        /// The VM description next to the test binaries; every build here is given it.
        /// </summary>
        static readonly string VMFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VM", "PelleRaVM.xml");
        /// <summary>
        /// A task section calling Main, appended to every program built here.
        /// </summary>
        const string Tasks = "(*$TASKS\r\n.TASK T1\r\n.LOOPPARAM 0 100\r\nMain\r\n.END_TASK\r\n*)\r\n";
        /// <summary>
        /// A user block whose output q takes its input s each time it runs.
        /// </summary>
        const string Latch =
            "FUNCTION_BLOCK Latch\r\nVAR_INPUT\r\n s : BOOL;\r\nEND_VAR\r\nVAR_OUTPUT\r\n q : BOOL;\r\nEND_VAR\r\n q := s;\r\nEND_FUNCTION_BLOCK\r\n";

        /// <summary>
        /// Writes name.xcp into the temp folder; ok reports whether the build succeeded.
        /// </summary>
        static STParser.ParserArguments Build(string source, string name, out bool ok)
        {
            return new STParser().BuildProgramFiles(source, VMFile, name + ".st", Path.Combine(Path.GetTempPath(), name + ".xcp"), out ok, 0, 0, 0, 0);
        }

        static string Errors(STParser.ParserArguments arg)
        {
            // Lists only the errors, one per line as position and description, for use as
            // assertion messages.
            return string.Join("\n", arg.Errors.Items.Where(e => e.Kind == CompilerReport.crError).Select(e => e.Position + ": " + e.Description));
        }

        /// <summary>The user block Latch as the editor's palette lists it.</summary>
        static LoaderList Library()
        {
            // Main uses Latch so the build has a program and a task; only the namespaces produced
            // by the build are kept.
            STParser.ParserArguments arg = Build(Latch + "PROGRAM Main\r\nVAR\r\n l : Latch;\r\nEND_VAR\r\n l(s := TRUE);\r\nEND_PROGRAM\r\n" + Tasks, "LDLibrary", out bool ok);
            Assert.True(ok, Errors(arg));
            return new Loader().LoadNamespaces(arg.GlobalRoot.Lista, id => true, 6);
        }

        /// <summary>
        /// Links the wire to both ends and each end back to the wire. A null end stays open, as the
        /// rail-side ends at x 10 and x 400 are.
        /// </summary>
        static LDLine Wire(Point from, Point to, IConnectable previous, IConnectable next)
        {
            LDLine line = new LDLine { From = from, To = to, PreviousElement = previous, NextElement = next };
            if (previous != null) previous.NextElement = line;
            if (next != null) next.PreviousElement = line;
            return line;
        }

        static Coil CoilAt(int localId, string name, Point from)
        {
            // Places a 20 by 40 coil with its corner 30 right of and 30 above from. That is the
            // same offset the contacts here keep between their corner and their wire's y: top 40,
            // rail wire at 70.
            return new Coil { LocalId = localId, Name = name, Rectangle = new Rectangle(from.X + 30, from.Y - 30, 20, 40) };
        }

        /// <summary>Left rail - a - NOT b - coil y - right rail.</summary>
        static LDDiagram ContactsRung()
        {
            // Elements take ids 2 to 4; the wires get no ids.
            LDDiagram diagram = new LDDiagram { ProductName = "Main", ContentType = ContentTypeEnum.Program };
            Contact a = new Contact { LocalId = 2, Name = "a", Rectangle = new Rectangle(40, 40, 20, 40) };
            Contact b = new Contact { LocalId = 3, Name = "b", Rectangle = new Rectangle(100, 40, 20, 40), ContactType = ContactEnum.NormallyClosedContact };
            Coil y = CoilAt(4, "y", b.Output.GetConnectionPoint());
            diagram.Elements.AddRange(new IDrawable[] { a, b, y,
                Wire(new Point(10, 70), a.Input.GetConnectionPoint(), null, a.Input),
                Wire(a.Output.GetConnectionPoint(), b.Input.GetConnectionPoint(), a.Output, b.Input),
                Wire(b.Output.GetConnectionPoint(), y.Input.GetConnectionPoint(), b.Output, y.Input),
                Wire(y.Output.GetConnectionPoint(), new Point(400, 70), y.Output, null) });
            // The next id handed out is 5, one past the highest used.
            diagram.SetNextLocalId(5);
            return diagram;
        }

        /// <summary>Left rail - a - NOT b - EN of Latch fb1, left rail - c - its s; its ENO - coil y, its q - coil z; to the right rail.</summary>
        static LDDiagram Rung(LoaderList library)
        {
            LDDiagram diagram = new LDDiagram { ProductName = "Main", ContentType = ContentTypeEnum.Program };
            Contact a = new Contact { LocalId = 2, Name = "a", Rectangle = new Rectangle(40, 40, 20, 40) };
            Contact b = new Contact { LocalId = 3, Name = "b", Rectangle = new Rectangle(100, 40, 20, 40), ContactType = ContactEnum.NormallyClosedContact };
            Contact c = new Contact { LocalId = 4, Name = "c", Rectangle = new Rectangle(100, 60, 20, 40) };
            // LD lists a user block with EN/ENO ("Latch ": EN, s / ENO, q)
            BlockInfo latch = library.SelectMany(n => n.ENOBlocks ?? new List<BlockInfo>()).First(i => i.Name == "Latch ");
            // Pins are used in list order: inputs EN then s, outputs ENO then q, as the wires
            // below show.
            LDFunctionBlock fb = new LDFunctionBlock(latch, 1) { LocalId = 5, Name = "fb1" };
            // Moves the block while keeping the size its constructor gave it.
            fb.Rectangle = new Rectangle(170, 20, fb.Rectangle.Width, fb.Rectangle.Height);
            Point eno = fb.Outputs[0].GetConnectionPoint(), q = fb.Outputs[1].GetConnectionPoint();
            Coil y = CoilAt(6, "y", eno), z = CoilAt(7, "z", q);
            diagram.Elements.AddRange(new IDrawable[] { a, b, c, fb, y, z });
            diagram.Elements.AddRange(new IDrawable[] {
                Wire(new Point(10, 70), a.Input.GetConnectionPoint(), null, a.Input),
                Wire(a.Output.GetConnectionPoint(), b.Input.GetConnectionPoint(), a.Output, b.Input),
                Wire(b.Output.GetConnectionPoint(), fb.Inputs[0].GetConnectionPoint(), b.Output, fb.Inputs[0]),
                Wire(new Point(10, 90), c.Input.GetConnectionPoint(), null, c.Input),
                Wire(c.Output.GetConnectionPoint(), fb.Inputs[1].GetConnectionPoint(), c.Output, fb.Inputs[1]),
                Wire(eno, y.Input.GetConnectionPoint(), fb.Outputs[0], y.Input),
                Wire(q, z.Input.GetConnectionPoint(), fb.Outputs[1], z.Input),
                Wire(y.Output.GetConnectionPoint(), new Point(400, eno.Y), y.Output, null),
                Wire(z.Output.GetConnectionPoint(), new Point(400, q.Y), z.Output, null) });
            diagram.SetNextLocalId(8);
            diagram.LoadTypes(library);
            return diagram;
        }

        /// <summary>Left rail - a - EN of TON t1 (LD_blocks), left rail - c - its IN, T#600ms its PT, T#200ms its CYCLE; its Q - coil z
        /// (LD draws no ENO of a block, so the user wires none).</summary>
        static LDDiagram TimerRung(LoaderList library)
        {
            LDDiagram diagram = new LDDiagram { ProductName = "Main", ContentType = ContentTypeEnum.Program };
            // As with Latch, the palette name ends in a space.
            BlockInfo ton = library.SelectMany(n => n.ENOBlocks ?? new List<BlockInfo>()).First(i => i.Name == "TON ");
            LDFunctionBlock fb = new LDFunctionBlock(ton, 1) { LocalId = 2, Name = "t1" };
            fb.Rectangle = new Rectangle(200, 20, fb.Rectangle.Width, fb.Rectangle.Height);
            // Each contact is placed from the y of the pin it drives: EN (Inputs[0]) for a, IN
            // (Inputs[1]) for c.
            Contact a = new Contact { LocalId = 3, Name = "a", Rectangle = new Rectangle(40, fb.Inputs[0].GetConnectionPoint().Y - 30, 20, 40) };
            Contact c = new Contact { LocalId = 4, Name = "c", Rectangle = new Rectangle(40, fb.Inputs[1].GetConnectionPoint().Y - 30, 20, 40) };
            diagram.Elements.AddRange(new IDrawable[] { fb, a, c });
            int id = 5;
            foreach (string value in new[] { "T#600ms", "T#200ms" })
            {
                // id - 3 picks the pin: id 5 gives Inputs[2] for T#600ms, and id 6 gives Inputs[3]
                // for T#200ms, the PT and CYCLE pins.
                Input pin = fb.Inputs[id - 3];
                // Each constant takes the next id, so id is 7 once the loop ends.
                PelleRa.LDEditor.Classes.Drawable.Constant constant = new PelleRa.LDEditor.Classes.Drawable.Constant(new ConstantInfo { Name = "cnstvar" }) { LocalId = id++, Value = value, Type = new BuildInTypeInfo("TIME") };
                constant.Rectangle = new Rectangle(80, pin.GetConnectionPoint().Y - 10, constant.Rectangle.Width, constant.Rectangle.Height);
                diagram.Elements.AddRange(new IDrawable[] { constant, Wire(constant.Output.GetConnectionPoint(), pin.GetConnectionPoint(), constant.Output, pin) });
            }
            // Outputs[1] is Q.
            Point q = fb.Outputs[1].GetConnectionPoint();
            Coil z = CoilAt(id++, "z", q);
            diagram.Elements.AddRange(new IDrawable[] { z,
                Wire(new Point(10, a.Input.GetConnectionPoint().Y), a.Input.GetConnectionPoint(), null, a.Input),
                Wire(a.Output.GetConnectionPoint(), fb.Inputs[0].GetConnectionPoint(), a.Output, fb.Inputs[0]),
                Wire(new Point(10, c.Input.GetConnectionPoint().Y), c.Input.GetConnectionPoint(), null, c.Input),
                Wire(c.Output.GetConnectionPoint(), fb.Inputs[1].GetConnectionPoint(), c.Output, fb.Inputs[1]),
                Wire(q, z.Input.GetConnectionPoint(), fb.Outputs[1], z.Input),
                Wire(z.Output.GetConnectionPoint(), new Point(400, q.Y), z.Output, null) });
            // id is 8 here, since coil z took 7.
            diagram.SetNextLocalId(id);
            diagram.LoadTypes(library);
            return diagram;
        }

        static string ToXmlAndBack(LDDiagram diagram, LoaderList library, out LDDiagram loaded)
        {
            LDConverter converter = new LDConverter();
            // This first save is what the method returns to the caller.
            string xml = converter.ToXml(diagram);
            // The library serves as both loader arguments.
            loaded = (LDDiagram)converter.ToDiagram(xml, library, library, out List<MessageNotifier> messages);
            // the file header carries the time of writing
            Func<string, string> undated = x => System.Text.RegularExpressions.Regex.Replace(x, "creationDateTime=\"[^\"]*\"", "");
            // With the creationDateTime attribute removed from both texts, a second save of the
            // loaded diagram must match the first exactly.
            Assert.Equal(undated(xml), undated(converter.ToXml(loaded)));
            // The normally closed kind of contact b must survive the load.
            Assert.Equal(ContactEnum.NormallyClosedContact, loaded.GetElements<Contact>().Single(c => c.Name == "b").ContactType);
            LDValidator validator = new LDValidator();
            validator.Validate(loaded);
            // Validation runs on the loaded diagram, and its error messages form the failure text.
            Assert.True(validator.IsValid, string.Join("\n", validator.Errors.Select(e => e.Message)));
            return xml;
        }

        [Fact]
        public void ContactsRungConvertsValidatesAndTranslatesToCompilableST()
        {
            LoaderList library = Library();
            string xml = ToXmlAndBack(ContactsRung(), library, out LDDiagram loaded);
            string st = new LDTranslator().Translate(loaded, true);
            // The normally closed contact becomes NOT b in the AND chain.
            Assert.Contains("AND NOT b", st);
            Assert.Contains("y := ", st);
            STParser.ParserArguments arg = Build(st + Tasks, "LDRung", out bool ok);
            // Building shows the ST compiles; on failure the errors and the source are printed.
            Assert.True(ok, Errors(arg) + "\n" + st);
            // the host's compiler call: the diagram and its palette as the editor stores them
            var data = new CustomEditorData { XmlDiagram = xml };
            // The palette is stored as BinaryFormatter output, compressed with GZip and written as
            // base64.
            using (MemoryStream ms = new MemoryStream())
            {
                // The GZip stream is disposed before ToArray, so its last block is written into
                // the memory stream.
                using (var gz = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress))
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(gz, library);
                data.CompData = Convert.ToBase64String(ms.ToArray());
            }
            // The host's entry point, given the stored string, must produce the same ST as the
            // direct translation.
            Assert.Equal(st, LDWrapper.ExecTranslate(null, data.SaveDataToString()));
        }

        /// <summary>Runs the compiled rung; step writes a variable, runs one cycle and reads another.</summary>
        static void RunInVM(string name, Action<Func<string, string, string, string>> body)
        {
            // Opens the .dcp that a build of the same name wrote into the temp folder.
            CPSim.OnlineWatch watch = new CPSim.OnlineWatch(new CPSimulation.CPTarget(), Path.Combine(Path.GetTempPath(), name + ".dcp"));
            // A pauseAt of 1 pauses the VM at the end of its first cycle, before body runs.
            int cycles = 0, pauseAt = 1;
            System.Threading.AutoResetEvent paused = new System.Threading.AutoResetEvent(false);
            // Runs on the VM's side after each cycle: when the count reaches pauseAt it pauses and
            // wakes the waiting test.
            watch.OnCycleEnd += () => { if (++cycles == pauseAt) { watch.Pause(); paused.Set(); } };
            try
            {
                Assert.Equal(0, watch.Start());
                Assert.True(paused.WaitOne(10000));
                body((write, value, read) =>
                {
                    // Fetches the variable, parses the text value into it and writes it back.
                    ProcDCP.Variable v = watch.GetVariable2(write);
                    v.Parse(value);
                    watch.SetVariable(v);
                    // Raised before the VM is let go, so the handler stops it at the end of the
                    // very next cycle; raised afterwards, a cycle could end unnoticed.
                    pauseAt = cycles + 1;
                    // The wait that follows needs one more cycle to end after this call.
                    watch.Pause();
                    Assert.True(paused.WaitOne(10000));
                    // Returns the value as the cycle after the write left it, as text such as "0"
                    // or "1".
                    return watch.GetVariable2(read).Value;
                });
            }
            finally { watch.Stop(); }
        }

        [Fact]
        public void ContactsRungRunsInTheVM()
        {
            // Translates the diagram directly, without the XML round trip.
            Build(new LDTranslator().Translate(ContactsRung(), true) + Tasks, "LDRun", out bool ok);
            Assert.True(ok);
            // y := a AND NOT b, one cycle after the write
            RunInVM("LDRun", step =>
            {
                Assert.Equal("1", step("a", "TRUE", "y"));
                Assert.Equal("0", step("b", "TRUE", "y"));
                Assert.Equal("0", step("a", "FALSE", "y"));
            });
        }

        [Fact]
        public void BlockRungConvertsValidatesAndTranslates()
        {
            LoaderList library = Library();
            ToXmlAndBack(Rung(library), library, out LDDiagram loaded);
            string st = new LDTranslator().Translate(loaded, true);
            Assert.Contains("fb1: Latch", st);
            // EN of fb1 comes from b's output variable. b at corner (100,40) gives
            // out_contact_b_130_70, and c at (100,60) gives out_contact_c_130_90 below; each
            // number is 30 more than the corner's.
            Assert.Contains("IF out_contact_b_130_70 THEN", st);
            // s takes c's output, and q is written to out_fb1_q.
            Assert.Contains("fb1(s:=out_contact_c_130_90,q=>out_fb1_q);", st);
        }

        [Fact]
        public void BlockRungRunsInTheVM()
        {
            string st = new LDTranslator().Translate(Rung(Library()), true);
            // Latch's source is placed in front of the translation so the parser knows the block
            // type.
            STParser.ParserArguments arg = Build(Latch + st + Tasks, "LDBlockRung", out bool ok);
            Assert.True(ok, Errors(arg) + "\n" + st);
            // the block runs while a AND NOT b (its EN): y is its ENO, z its q (= c); disabled, z keeps its value
            RunInVM("LDBlockRung", step =>
            {
                // Trace: c TRUE while a is FALSE leaves the block disabled, so z is 0. a TRUE
                // enables it (b is FALSE), so y, the ENO, is 1 and q takes c. b TRUE disables it
                // and z keeps 1. c FALSE while disabled leaves z at 1. b FALSE enables it again, q
                // takes c, which is FALSE, and z is 0.
                Assert.Equal("0", step("c", "TRUE", "z"));
                Assert.Equal("1", step("a", "TRUE", "y"));
                Assert.Equal("1", step("b", "TRUE", "z"));
                Assert.Equal("1", step("c", "FALSE", "z"));
                Assert.Equal("0", step("b", "FALSE", "z"));
            });
        }

        [Fact]
        public void MoveWithOnlyItsValueWiredTranslatesAndBuilds()
        {
            // MOVE as the window adds it to the palette (EN, IN): left rail - a - its IN, EN left open; its result to y
            LoaderList library = Library();
            // The window adds MOVE to the library; the window itself is disposed at once, and only
            // its additions are used.
            using (var form = new PelleRa.LDEditor.Forms.FormLDDiagram())
                form.GetAdditionalFunctionsAndFunctionBlocks(library);
            LDFunction move = new LDFunction(library.SelectMany(n => n.Functions).First(f => f.Name == "MOVE"), 1, "9000") { LocalId = 2 };
            move.Rectangle = new Rectangle(200, 20, move.Rectangle.Width, move.Rectangle.Height);
            // Inputs[1] is IN; Inputs[0], the EN pin, gets no wire.
            Point value = move.Inputs[1].GetConnectionPoint(), result = move.Output.GetConnectionPoint();
            Contact a = new Contact { LocalId = 3, Name = "a", Rectangle = new Rectangle(40, value.Y - 30, 20, 40) };
            Coil y = CoilAt(4, "y", result);
            LDDiagram diagram = new LDDiagram { ProductName = "Main", ContentType = ContentTypeEnum.Program };
            diagram.Elements.AddRange(new IDrawable[] { move, a, y,
                Wire(new Point(10, value.Y), a.Input.GetConnectionPoint(), null, a.Input),
                Wire(a.Output.GetConnectionPoint(), value, a.Output, move.Inputs[1]),
                Wire(result, y.Input.GetConnectionPoint(), move.Output, y.Input),
                Wire(y.Output.GetConnectionPoint(), new Point(400, result.Y), y.Output, null) });
            diagram.SetNextLocalId(5);
            diagram.LoadTypes(library);
            string st = new LDTranslator().Translate(diagram, true);
            // a's top is 30 above IN's y, which is 50, so its output variable is
            // out_contact_a_70_50.
            Assert.Contains("out_MOVE := out_contact_a_70_50;", st);
            Assert.Contains("y := out_MOVE;", st);
            STParser.ParserArguments arg = Build(st + Tasks, "LDMove", out bool ok);
            Assert.True(ok, Errors(arg) + "\n" + st);
        }

        [Fact]
        public void TimerRungOfTheWindowBuildsAndRunsInTheVM()
        {
            // The main window needs both configurations; the finally block finishes them even if
            // the test fails.
            Assert.True(PelleRa.SADlg.ConfigManager.ROM.InitializeConfigManager());
            PelleRa.SADlg.ConfigManager.DefaultUsr.InitializeConfigManager();
            try
            {
                using (MDIForm main = new MDIForm())
                {
                    // Set through reflection for code that reaches the main window through
                    // Program.MainForm.
                    typeof(MDIForm).Assembly.GetType("PelleRa.Program").GetField("MainForm").SetValue(null, main);
                    main.LoadExternalModules();
                    var project = (PelleRa.CPD_Objects.CPD_Project)main.CreateNewProject(Path.Combine(Path.GetTempPath(), "LDWindow.xml"), out string message);
                    // A program in LD, tied to the LD editor by its GUID, with no code yet.
                    var prg = new PelleRa.STComp04.STProgram { PNazwa = "Main", DefinedSourceLanguage = (int)SupportedLanguage.slIEC_LD, EditorCompilerGUID = "LDEditor.1", PhysCodeKbd = "" };
                    project.AddItem(prg);
                    // 200 ms cycles, the unit behind the timer trace below.
                    var task = new PelleRa.STComp04.STTask { PNazwa = "T1", TimeInterval = 200 };
                    task.CallProgram.Add(prg);
                    project.AddItem(task);
                    main.NotifyWindowTreeProjectChange(project);
                    main.Show();
                    // opened from the project tree: titled as its item, the project given LD_blocks, the palette's
                    // fixed list found in the compiler's functions and the library's blocks
                    var form = Assert.IsType<PelleRa.LDEditor.Forms.FormLDDiagram>(typeof(MDIForm).GetMethod("OpenItem",
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(main, new object[] { project, prg, true }));
                    Assert.Equal("LDWindow - program Main [LD]", form.Text);
                    // Processes pending window messages so the palette tree is filled before it is
                    // read.
                    System.Windows.Forms.Application.DoEvents();
                    System.Windows.Forms.TreeNode used = form.ItemsTree.Tree.Nodes["elementsAnalysis"];
                    Assert.Equal(new[] { "TON", "TOF", "R_TRIG", "RS", "MOVE", "EQ" }, used.Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text.Trim()));
                    // The rung uses the namespaces the editor's loader has just loaded, which
                    // include TON.
                    form.Diagram = TimerRung(form._activeLoader.LastLoadedNamespaces);
                    // Stores the diagram into the program item; this must report success before
                    // the build.
                    Assert.True(form.StoreDataToMaster());
                    Assert.DoesNotContain(main.BuildProject(project), m => m.Mode == MessageNotifier.mnType.mnError);
                    // the diagram's verification stays in the Messages list beside the build's
                    var messages = (System.Windows.Forms.ListView)typeof(MDIForm).GetField("lvMessages", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(main);
                    Assert.Contains(messages.Items.Cast<System.Windows.Forms.ListViewItem>(), i => i.Text == string.Format(PelleRa.GraphicEditor.Resources.Strings.VerificationFinished, 0, 0));
                    // z is Q, TRUE when IN has been TRUE for PT (600 ms, three cycles of 200 ms) while a enables it;
                    // c's contact is set before the block's call, so IN follows c in the same cycle
                    RunInVM("LDWindow", step =>
                    {
                        Assert.Equal("0", step("a", "TRUE", "z"));
                        // a TRUE was written in the first step. The following writes of c TRUE
                        // leave c unchanged and serve only to run one cycle each, so the six steps
                        // show Q over six cycles: false for three, then true.
                        Assert.Equal("000111", string.Concat(Enumerable.Range(0, 6).Select(i => step("c", "TRUE", "z"))));
                        // Writing c FALSE drops IN, and Q reads 0 on both of the next cycles.
                        Assert.Equal("00", step("c", "FALSE", "z") + step("c", "FALSE", "z"));
                    });
                    Assert.True(main.CloseProjectFile(project, 0));
                    main.Close();
                }
            }
            finally
            {
                PelleRa.SADlg.ConfigManager.DefaultUsr.FinishConfigManager();
                PelleRa.SADlg.ConfigManager.ROM.FinishConfigManager();
            }
        }

        [Fact]
        public void EditorWindowAndPropertyFormsOpen()
        {
            // as the host creates it: by name, with its parameterless constructor
            using (var form = (PelleRa.LDEditor.Forms.FormLDDiagram)Activator.CreateInstance("PelleRaLDEditor", PelleRaBridge.GetCompilerInstance().EditorAssemblyClassName).Unwrap())
            {
                // The form has already been created from the class name the bridge registers, in
                // the PelleRaLDEditor assembly, as the host does it.
                Assert.Equal(6, PelleRaBridge.GetCompilerInstance().SupportedLanguageID);
                Contact contact = new Contact { Name = "a" };
                // the dialogs' layout (their .resx): name, type and value above the POU I/O box and the contact kinds
                Func<System.Windows.Forms.Form, string, bool> below = (f, name) => f.Controls["variableSelector1"].Bottom <= f.Controls[name].Top && f.Controls[name].Bottom <= f.ClientSize.Height;
                using (var f = new PelleRa.LDEditor.Forms.ElementsProperties.FormPropertiesVariable(contact, form))
                {
                    Assert.Equal(ContactEnum.NormallyOpenContact, contact.ContactType);
                    Assert.True(below(f, "chkPOUIO") && below(f, "pnlContacts"));
                    Assert.Equal("Normally closed contact", f.Controls["pnlContacts"].Controls["radContactsNormallyClosed"].Text);
                    ((PelleRa.GraphicEditor.Controls.VariableSelector)f.Controls["variableSelector1"]).VariableName = "start";
                    // Setting the selector's name has already written it through to the contact.
                    Assert.Equal("start", contact.Name);
                }
                using (var f = new PelleRa.LDEditor.Forms.ElementsProperties.FormPropertiesOutputVariable(new OutputVariable { Name = "o" }, form))
                    Assert.True(below(f, "chkPOUIO"));
                using (var f = new PelleRa.LDEditor.Forms.ElementsProperties.FormPropertiesInputVariable(new PelleRa.LDEditor.Classes.Drawable.Constant { Value = "i" }, form))
                    Assert.True(below(f, "chkPOUIO"));
                // the host's Edit commands (CPDIChild.DoAction): the rung copied and pasted is there twice
                LoaderList library = Library();
                form.Diagram = Rung(library);
                // The same order a user follows: select all, copy, paste.
                foreach (ActionEnum action in new[] { ActionEnum.SelectAll, ActionEnum.Copy, ActionEnum.Paste })
                    form.DoAction((int)action);
                // The rung has three contacts and one block, so pasting it all doubles them to six
                // and two.
                Assert.Equal(6, form.Diagram.GetElements<Contact>().Count);
                Assert.Equal(2, form.Diagram.GetElements<LDFunctionBlock>().Count);
                // the block's, a constant's and a function's dialogs find their layout too
                new PelleRa.LDEditor.Forms.ElementsProperties.FormPropertiesBlock(form.Diagram.GetElements<LDFunctionBlock>()[0], form).Dispose();
                new PelleRa.LDEditor.Forms.ElementsProperties.FormPropertiesConstant(new PelleRa.LDEditor.Classes.Drawable.Constant(new ConstantInfo { Name = "cnstvar" }), form).Dispose();
                new PelleRa.LDEditor.Forms.ElementsProperties.FormPropertiesFunction(new LDFunction(library.SelectMany(n => n.Functions).First(f => f.Name == "EQ"), 1), form).Dispose();
            }
            // The default colour of a TRUE boolean line in the LD properties.
            using (FormLDProperties properties = new FormLDProperties())
                Assert.Equal(System.Drawing.Color.Lime, properties.prop.lineBoolTrueColor);
        }

        [Fact]
        public void UnconnectedContactFailsValidation()
        {
            LDDiagram diagram = Rung(Library());
            // Id 9 lies past the rung's ids, and the contact has no wire on either side.
            diagram.Elements.Add(new Contact { LocalId = 9, Name = "loose", Rectangle = new Rectangle(40, 120, 20, 40) });
            LDValidator validator = new LDValidator();
            validator.Validate(diagram);
            Assert.False(validator.IsValid);
            // The error must name the loose contact.
            Assert.Contains(validator.Errors, e => e.Message == string.Format(PelleRa.GraphicEditor.Resources.Strings.NoConnectionWithInputVariable, "loose"));
        }

        [Fact]
        public void ElementsAnalysisFollowsTheSetting()
        {
            // LD always offers its fixed list; the general algorithm ranks by use
            ElementsAnalysisAlgorithmEnum ld = new LDProfile().ElementsAnalysisAlgorithm;
            Assert.Equal(ElementsAnalysisAlgorithmEnum.Fixed, ld);
            // The fixed list starts with fb:TON, ending in a space like the palette's own names.
            Assert.Equal("fb:TON ", ElementsAnalysis.GetInstanceByEnum(ld).GetItems()[0]);
            // Changes the setting held in memory, so it stays changed for later code in this
            // process. fb:RS appears in three groups and f:MOVE and fb:TON in one each, so RS
            // should rank first.
            PelleRa.GraphicEditor.Properties.Settings.Default.ElementsAnalysis = "f:MOVE;fb:RS|fb:RS;fb:TON|fb:RS|";
            ElementsAnalysis general = ElementsAnalysis.GetInstanceByEnum(ElementsAnalysisAlgorithmEnum.General);
            general.Load();
            List<string> items = general.GetItems();
            Assert.Equal("fb:RS", items[0]);
            // MOVE and TON are used equally often, so their order is not fixed. Empty entries are
            // dropped and the rest are compared after sorting.
            Assert.Equal(new[] { "f:MOVE", "fb:RS", "fb:TON" }, items.Where(i => i != "").OrderBy(i => i, StringComparer.Ordinal));
            // The None setting gives no algorithm object.
            Assert.Null(ElementsAnalysis.GetInstanceByEnum(ElementsAnalysisAlgorithmEnum.None));
        }
    }
}
