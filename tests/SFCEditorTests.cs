/*
 * Tests that drive the SFC editor of the main window through reflection on its private fields and
 * event handlers. The constructor sets up the config managers, the main window and a new project
 * holding an SFC program called by task T1; Dispose closes the project and finishes the managers
 * in reverse order. xUnit makes a new instance for each test, so every test gets its own project.
 * Each test opens the program's editor, usually draws a diagram with Draw, then saves it to the
 * program with StoreDataToMaster and often builds, before checking the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using PelleRa.CPD_Objects;
using PelleRa.Public;
using PelleRa.SADlg;
using PelleRa.SFCEditor;
using PelleRa.SFCEditor.SubForms;
using PelleRa.STComp04;
using Xunit;

namespace PelleRa.Tests
{
    /// <summary>
    /// The SFC editor (FormSFC) on a project of the main window: diagrams made with its commands, stored, built and run.
    /// </summary>
    public class SFCEditorTests : IDisposable
    {
        /// <summary>
        /// NonPublic lets Get and Call reach private members; only instance members are found,
        /// never static ones.
        /// </summary>
        const BindingFlags F = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        readonly MDIForm main;
        readonly CPD_Project project;
        readonly STProgram prg;

        static object Get(object o, string name) { return o.GetType().GetField(name, F).GetValue(o); }
        /// <summary>
        /// GetMethod throws AmbiguousMatchException if the name is overloaded, and an exception
        /// raised inside the method arrives wrapped in TargetInvocationException.
        /// </summary>
        static object Call(object o, string name, params object[] args) { return o.GetType().GetMethod(name, F).Invoke(o, args); }
        static SimpleTreeNode<Item> Tree(FormSFC form) { return (SimpleTreeNode<Item>)Get(form, "tree"); }

        public SFCEditorTests()
        {
            // ROM is set up first and checked, and Dispose finishes it last.
            Assert.True(ConfigManager.ROM.InitializeConfigManager());
            ConfigManager.DefaultUsr.InitializeConfigManager();
            main = new MDIForm();
            // The static MainForm field is set with a null target, before the external modules are
            // loaded.
            typeof(MDIForm).Assembly.GetType("PelleRa.Program").GetField("MainForm").SetValue(null, main);
            main.LoadExternalModules();
            string message;
            project = Assert.IsType<CPD_Project>(main.CreateNewProject(Path.Combine(Path.GetTempPath(), "SFCEditorTests.xml"), out message));
            // PhysCodeKbd starts empty; a build fills it with the generated ST, which the run test
            // searches for the "T2 := cnt >= 3;" line.
            prg = new STProgram { PNazwa = "SfcMain", DefinedSourceLanguage = (int)SupportedLanguage.slIEC_SFC, EditorCompilerGUID = "SFCEditor.1", PhysCodeKbd = "" };
            project.AddItem(prg);
            // Task T1 calls the program every 100 units of TimeInterval, so the built project has
            // something to run.
            STTask task = new STTask { PNazwa = "T1", TimeInterval = 100 };
            task.CallProgram.Add(prg);
            project.AddItem(task);
            // This makes the new program and task known to the window tree before any test calls
            // OpenItem.
            main.NotifyWindowTreeProjectChange(project);
            main.Show();
        }

        public void Dispose()
        {
            Assert.True(main.CloseProjectFile(project, 0));
            main.Close();
            main.Dispose();
            ConfigManager.DefaultUsr.FinishConfigManager();
            ConfigManager.ROM.FinishConfigManager();
        }

        /// <summary>Opens the new item from the project tree: the empty diagram S1, T1, J1.</summary>
        FormSFC Open()
        {
            // OpenItem is private; the test fails unless the opened window is a FormSFC.
            return Assert.IsType<FormSFC>(typeof(MDIForm).GetMethod("OpenItem", F).Invoke(main, new object[] { project, prg, true }));
        }

        /// <summary>Clicks on an item of the diagram, then a button of the tool strip.</summary>
        static void ClickOn(FormSFC form, Item item, string button)
        {
            PictureBox box = (PictureBox)Get(form, "pictureBox1");
            // The click point is 30 pixels right of the item's left edge, halfway down its height:
            // an item at (100, 40) with sizeY 20 is clicked at (130, 50).
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, item.posX + 30, item.posY + item.sizeY / 2, 0);
            Call(form, "pictureBox1_MouseDown", box, e);
            Call(form, "pictureBox1_MouseUp", box, e);
            ((ToolStripButton)Get(form, button)).PerformClick();
        }

        /// <summary>S1 -T1 start- S2 (N Action1: cnt := cnt + 1) -T2- jump to S1; with selection: T1 | T3 before S2.</summary>
        static void Draw(FormSFC form, string t1, string t2, bool selection)
        {
            // Node 1 of the empty diagram is T1; the StepTran button inserts a new step and
            // transition after it.
            ClickOn(form, Tree(form).Nodes[1].Data, "toolStripButtonStepTran");
            SimpleTreeNode<Item> tree = Tree(form);
            Assert.Equal("S1 T1 S2 T2 J1", string.Join(" ", Enumerable.Range(0, tree.Nodes.Count).Select(i => tree.Nodes[i].Data.name)));
            tree.Nodes[1].Data.tran.expr = t1;
            tree.Nodes[3].Data.tran.expr = t2;
            tree.Nodes[2].Data.step.actions.Add(new StepAction { name = "Action1", qual = 0 });
            if (selection)
            {
                // After this, node 1 becomes a SelectSeq node whose branches are its child nodes;
                // the path below reaches the first node of the second branch.
                ClickOn(form, tree.Nodes[1].Data, "toolStripButtonSelectSeq");
                Assert.Equal(itemType.SelectSeq, tree.Nodes[1].Data.type);
                tree.Nodes[1].Nodes[1].Nodes[0].Data.tran.expr = "cnt < 0";
            }
            ((DataGridView)Get(form, "dataGridViewActions")).Rows.Add("Action1", "ST", null, "", "cnt := cnt + 1;", 0);
            DataGridView vars = (DataGridView)Get(form, "dataGridViewVar");
            // The grid declares the two variables that the transitions and the action use.
            vars.Rows.Add("start", "BOOL", "", "");
            vars.Rows.Add("cnt", "INT", "", "");
            // Recording the state here gives the undo test a state to step back from.
            Call(form, "AddToUndo");
        }

        static string ToXml(FormSFC form)
        {
            return ((XmlDocument)Call(form, "CreateXmlSfcTreeDocument")).OuterXml;
        }

        MessageNotifier[] StoreAndBuild(FormSFC form)
        {
            // The build reads the program, so the editor's data must be stored successfully first.
            Assert.True(form.StoreDataToMaster());
            return main.BuildProject(project);
        }

        [Fact]
        public void DiagramRunsInTheVMAsItsTransitionsSay()
        {
            FormSFC form = Open();
            Assert.Contains(main.PelleRaLoadedModules(), m => m.ModuleName == "PelleRa.SFCEditor");
            Assert.Equal((int)SupportedLanguage.slIEC_SFC, Assert.Single(main.PelleRaEditorCompilers(), e => e.PelleRaEditorGUID == "SFCEditor.1").SupportedLanguageID);
            Assert.True(form.MdiParent == main && form.Visible);
            Draw(form, "start", "cnt >= 3", false);
            MessageNotifier[] build = StoreAndBuild(form);
            Assert.Contains("T2 := cnt >= 3;", prg.PhysCodeKbd);
            Assert.DoesNotContain(build, m => m.Mode == MessageNotifier.mnType.mnError);

            CPSimulation.CPTarget target = new CPSimulation.CPTarget();
            // The watch opens the .dcp file that the build wrote next to the project file.
            CPSim.OnlineWatch watch = new CPSim.OnlineWatch(target, Path.ChangeExtension(project.FileLocation, ".dcp"));
            AutoResetEvent paused = new AutoResetEvent(false);
            // At the end of each cycle the VM is paused and the waiting test loop is signalled.
            watch.OnCycleEnd += () => { watch.Pause(); paused.Set(); };
            Func<string, string> value = name => watch.GetVariable2(name).Value;
            Action<string, string> set = (name, text) => { var v = watch.GetVariable2(name); v.Parse(text); watch.SetVariable(v); };
            List<string> states = new List<string>();
            Assert.Equal(0, watch.Start());
            try
            {
                // Trace: cycles 1 and 2 show S1 active; start is set in cycle 2, so cycle 3 shows
                // S2 with cnt 1; cnt then reaches 3 in cycle 5, so cycle 6 is back in S1; start
                // was cleared in cycle 3, so S1 stays.
                for (int cycle = 1; cycle <= 7; cycle++)
                {
                    // Each cycle may take up to 10 seconds before the test fails.
                    Assert.True(paused.WaitOne(10000));
                    states.Add(value("S1.X") + value("S2.X") + " " + value("cnt"));
                    if (cycle == 2) set("start", "1");
                    if (cycle == 3) set("start", "0");
                    watch.Pause();
                }
            }
            finally { watch.Stop(); }
            // start: S1 -> S2, whose N action counts while it is active; cnt >= 3: back to S1
            Assert.Equal(new[] { "10 0", "10 0", "01 1", "01 2", "01 3", "10 3", "10 3" }, states);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DiagramIsWrittenToXmlAndReadBackUnchanged(bool selection)
        {
            FormSFC form = Open();
            Draw(form, "start", "cnt >= 3", selection);
            string xml = ToXml(form);
            // With a selection, the XML holds a selection branch; without one, it holds the jump
            // back to S1.
            Assert.Contains(selection ? "Type=\"SeqSelectBranch\"" : "<JUMP NextStep=\"S1\"", xml);
            using (FormSFC other = new FormSFC())
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                // Call is given the array itself, so if ReadXMLSFCData replaces the tree through a
                // ref parameter, args[0] holds the new tree afterwards.
                object[] args = { new SimpleTreeNode<Item>(new Item(itemType.Root)), doc };
                Assert.True((bool)Call(other, "ReadXMLSFCData", args));
                // The second form gets the read tree before it is recalculated and written out
                // again.
                typeof(FormSFC).GetField("tree", F).SetValue(other, args[0]);
                Call(other, "RecalcDiagram", args[0]);
                // The two XML strings must match exactly, character for character.
                Assert.Equal(xml, ToXml(other));
            }
            Assert.DoesNotContain(StoreAndBuild(form), m => m.Mode == MessageNotifier.mnType.mnError);
        }

        [Fact]
        public void BuildImportsTheBlocksLibraryTheProjectLacks()
        {
            FormSFC form = Open();
            Draw(form, "start", "cnt >= 3", false);
            // With the library removed, the build has to import it again for the check below to
            // pass.
            project.ImpLibs.ImpPkgList.RemoveAll(p => p.Nazwa == "SFC_blocks");
            Assert.DoesNotContain(StoreAndBuild(form), m => m.Mode == MessageNotifier.mnType.mnError);
            Assert.Contains(project.ImpLibs.ImpPkgList, p => p.Nazwa == "SFC_blocks");
        }

        [Fact]
        public void CopyingTwiceThenPastingInsertsOnlyTheLastCopy()
        {
            FormSFC form = Open();
            Draw(form, "start", "cnt >= 3", false);
            SimpleTreeNode<Item> tree = Tree(form);
            SelBox sel = (SelBox)Get(form, "selBox");
            sel.boxNode = tree;
            // The selection covers T1 and S2, nodes 1 and 2 of the root.
            sel.Node1 = tree.Nodes[1];
            sel.Node2 = tree.Nodes[2];
            Call(form, "WykonajKopiowanieLubWycinanie", false);
            Call(form, "WykonajKopiowanieLubWycinanie", false);
            // A selection of T1 alone is where the paste goes.
            sel.Node1 = sel.Node2 = tree.Nodes[1];
            Call(form, "WykonajWklejanie");
            Assert.True(form.StoreDataToMaster());
            // T1 S2 pasted once in front of T1
            Assert.Equal(7, tree.Nodes.Count);
        }

        /// <summary>Types into a cell of the grid as a user does, and leaves the cell; false when the grid keeps the edit.</summary>
        static bool Type(DataGridView grid, int row, int column, string text)
        {
            grid.CurrentCell = grid.Rows[row].Cells[column];
            grid.BeginEdit(false);
            grid.EditingControl.Text = text;
            // EndEdit returns false when validation cancels the edit.
            return grid.EndEdit();
        }

        [Fact]
        public void ActionsTypedInTheGridAreRenamedThere()
        {
            FormSFC form = Open();
            DataGridView grid = (DataGridView)Get(form, "dataGridViewActions");
            List<ExtAction> actions = (List<ExtAction>)Get(form, "extActions");
            Assert.True(Type(grid, 0, 0, "A1"));
            Assert.True(Type(grid, 1, 0, "A2"));
            // a row with only a comment
            Assert.True(Type(grid, 2, 3, "note"));
            // Renaming a typed row also renames the matching entry in extActions.
            Assert.True(Type(grid, 0, 0, "B"));
            Assert.Equal("B", actions[0].name);
            // a name that the second row holds is refused, and the third row's action keeps its empty name
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // A modal dialog raised while the edit is validated runs its own message loop, so
                // the timer still ticks there and closes it with OK.
                timer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                        f.DialogResult = DialogResult.OK;
                };
                timer.Start();
                Assert.False(Type(grid, 2, 0, "A2"));
            }
            // This throws away the refused text, which is still pending in the cell.
            grid.CancelEdit();
            Assert.Equal("", actions[2].name);
            Assert.True(form.StoreDataToMaster());
        }

        [Fact]
        public void UndoAndRedoBringBackTheActionsOfTheirState()
        {
            FormSFC form = Open();
            Draw(form, "start", "cnt >= 3", false);
            DataGridView grid = (DataGridView)Get(form, "dataGridViewActions");
            // back to the diagram before Action1 was added
            Call(form, "WykonajUndo");
            // After undo, the grid holds only its new-row placeholder.
            Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.True(r.IsNewRow));
            Call(form, "WykonajRedo");
            Assert.Equal("Action1", grid.Rows[0].Cells[0].Value);
            Assert.Equal("Action1", Assert.Single((List<ExtAction>)Get(form, "extActions")).name);
            Assert.True(form.StoreDataToMaster());
        }

        [Theory]
        [InlineData(1, "T1")]
        [InlineData(3, "T2")]
        public void InvalidConditionIsReportedAtItsTransition(int node, string name)
        {
            FormSFC form = Open();
            // undeclared_x goes into T1 when node is 1, and into T2 when node is 3.
            Draw(form, node == 1 ? "undeclared_x" : "start", node == 3 ? "undeclared_x" : "cnt >= 3", false);
            // First throws if the build reports no error at all.
            MessageNotifier error = StoreAndBuild(form).First(m => m.Mode == MessageNotifier.mnType.mnError);
            Assert.Same(prg, error.pParam);
            Assert.StartsWith("SfcMain (", error.DispText);
            // a double click on the message opens the transition's properties at the reported line; the timer closes them
            List<Form> shown = new List<Form>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        shown.Add(f);
                        f.DialogResult = DialogResult.Cancel;
                    }
                };
                timer.Start();
                // Calling the handler directly does what a double click on the message does; the
                // dialog it shows is recorded and cancelled by the timer.
                error.handler(error.pParam);
            }
            FormTranProp prop = Assert.IsType<FormTranProp>(Assert.Single(shown));
            // The dialog edits the very transition object at the node that holds the invalid
            // condition.
            Assert.Same(Tree(form).Nodes[node].Data.tran, prop.tran);
            Assert.Equal(name, prop.tran.name);
        }
    }
}
