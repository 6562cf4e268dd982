/*
 * Drives the IL simple editor inside a real main window. Each test gets a fresh MDIForm with its
 * external modules loaded, adds POUs from the project's context menu, and types IL into the
 * editor's RichTextBox. Private menu items and the pick list window are reached through
 * reflection. One test builds the project and runs it in the simulator until six cycles have
 * ended; the others check that the block template builds and that a rename made while the editor
 * is closed reaches the build. The config managers are opened before the window and finished after
 * it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CPSim;
using CPSimulation;
using PelleRa.CPD_Objects;
using PelleRa.ILSimpleEditor;
using PelleRa.Public;
using PelleRa.SADlg;
using Xunit;

// The windows of these tests and of ProgramStartTests hang Mono's WinForms when both run at once,
// and the VM keeps its state in statics shared with SimulationTests: the test classes run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelleRa.Tests
{
    /// <summary>
    /// The IL editor in the main window, used as a user does.
    /// </summary>
    public class ILEditorTests : IDisposable
    {
        /// <summary>
        /// {0} is the function's name. The function returns its input plus 3, so A = 5 gives 8.
        /// </summary>
        const string FunctionIL = "FUNCTION {0} : INT\r\nVAR_INPUT\r\nA : INT;\r\nEND_VAR\r\nLD A\r\nADD 3\r\nST {0}\r\nEND_FUNCTION";
        // X counts the cycles; Y = the function of X while X is not above 5
        const string ProgramIL = "PROGRAM {0}\r\nVAR\r\nX : INT;\r\nY : INT;\r\nEND_VAR\r\n" +
            "LD X\r\nADD 1\r\nST X\r\nGT 5\r\nJMPC SKIP\r\nLD X\r\n{1}\r\nST Y\r\nSKIP:\r\nEND_PROGRAM";

        readonly MDIForm main;

        /// <summary>
        /// xUnit creates a new instance for each test, so this runs before every test. The ROM
        /// configuration must load, and Program.MainForm is set by reflection for code that reaches
        /// the main window through that static field.
        /// </summary>
        public ILEditorTests()
        {
            Assert.True(ConfigManager.ROM.InitializeConfigManager());
            ConfigManager.DefaultUsr.InitializeConfigManager();
            main = new MDIForm();
            typeof(MDIForm).Assembly.GetType("PelleRa.Program").GetField("MainForm").SetValue(null, main);
            main.LoadExternalModules();
            main.Show();
        }

        /// <summary>
        /// Undoes the constructor in reverse order: the window first, then the user and ROM
        /// configurations.
        /// </summary>
        public void Dispose()
        {
            main.Dispose();
            ConfigManager.DefaultUsr.FinishConfigManager();
            ConfigManager.ROM.FinishConfigManager();
        }

        /// <summary>
        /// Single fails if the window has no RichTextBox or has more than one.
        /// </summary>
        private static RichTextBox Code(ILWindow w) { return w.Controls.OfType<RichTextBox>().Single(); }

        /// <summary>
        /// Finds a private menu item of the editor by its field name and clicks it.
        /// </summary>
        private static void Click(ILWindow w, string MenuItem)
        {
            ((ToolStripMenuItem)typeof(ILWindow).GetField(MenuItem, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w)).PerformClick();
        }

        /// <summary>
        /// Picks Item in the open pick list with Enter; gives what the list offered.
        /// </summary>
        private static List<string> PickFromList(string Item)
        {
            // Exactly one pick list must be open: the one the menu click just opened.
            Sufler s = Application.OpenForms.OfType<Sufler>().Single();
            List<string> offered = s.SuflerHint.Items.Cast<string>().ToList();
            s.SuflerHint.SelectedItem = Item;
            // Sends Enter to the list's private key handler, as a key press would, so the selected
            // item is taken.
            typeof(Sufler).GetMethod("SuflerHint_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(s, new object[] { s.SuflerHint, new KeyPressEventArgs('\r') });
            // Lets the window handle what the key caused; after that the list must be closed.
            Application.DoEvents();
            Assert.Empty(Application.OpenForms.OfType<Sufler>());
            return offered;
        }

        /// <summary>
        /// Adds a POU of the kind Kind in IL from the project's menu; the IL editor opens on it.
        /// </summary>
        private ILWindow AddPOU(string Kind)
        {
            // The menu is shown as a right click would show it, then closed again before its item
            // is clicked. Items are matched by text, which includes the & of the access key.
            main.pmProjectCtx.Show(main, Point.Empty);
            ToolStripMenuItem add = main.pmProjectCtx.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == Kind);
            main.pmProjectCtx.Close();
            add.DropDownItems.OfType<ToolStripItem>().Single(i => i.Text == "IL simple editor").PerformClick();
            // The click opens the editor as the active MDI child; IsType fails if that child is
            // another kind of window.
            return Assert.IsType<ILWindow>(main.ActiveMdiChild);
        }

        [Fact]
        public void MainWindowLoadsTheILEditorModule()
        {
            // The module, its editor-compiler entry and its Tools menu item are each checked by
            // the texts they register.
            Assert.Contains(main.PelleRaLoadedModules(), m => m.ModuleName == "PelleRa.ILSimpleEditor" && m.ModuleDescription == "Instruction List text editor interface.");
            PelleRaLangEditorCompiler ed = Assert.Single(main.PelleRaEditorCompilers(), e => e.PelleRaEditorGUID == "ILSimpleEditor.1");
            Assert.Equal("IL simple editor", ed.DisplayName);
            Assert.Equal(3, ed.SupportedLanguageID);
            Assert.Equal("PelleRa.ILSimpleEditor.ILWrapper", ed.CompilerAssemblyClassName);
            ToolStripMenuItem tools = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "&Tools");
            ToolStripItem il = Assert.Single(tools.DropDownItems.OfType<ToolStripItem>(), m => m.Text == "IL editor");
            Assert.Equal("Instruction List text editor interface", il.ToolTipText);
        }

        [Fact]
        public void ILProgramIsWrittenBuiltAndRun()
        {
            string file = Path.Combine(Path.GetTempPath(), "ILEditorTests.xml"), message;
            CPD_Project project = Assert.IsType<CPD_Project>(main.CreateNewProject(file, out message));
            ILWindow fn = AddPOU("Add &function");
            Assert.Equal("ILEditorTests - function Function1", fn.Text);
            Assert.StartsWith("FUNCTION Function1 : INT", Code(fn).Text);
            Code(fn).Text = string.Format(FunctionIL, fn.ContentName);
            ILWindow prg = AddPOU("Add &program");
            Code(prg).Text = string.Format(ProgramIL, prg.ContentName, fn.ContentName);
            // A task calling the program, so the build has something to run.
            STComp04.STTask task = new STComp04.STTask { PNazwa = "T1", TimeInterval = 100 };
            task.CallProgram.Add((STComp04.STProgram)prg.DisplayElement);
            project.AddItem(task);

            // Only build errors fail the test; warnings may remain.
            MessageNotifier[] messages = main.BuildProject(project);
            Assert.DoesNotContain(messages, m => m.Mode == MessageNotifier.mnType.mnError);
            // The stored code is the editor text wrapped in an EMBEDDED_IL_MODE comment, while
            // EditorSupportData keeps the plain text.
            Assert.Equal("(*$EMBEDDED_IL_MODE\r\n" + Code(prg).Text + "\r\n*)", ((STComp04.STProgram)prg.DisplayElement).PhysCodeKbd);
            Assert.Equal(Code(prg).Text, ((STComp04.STProgram)prg.DisplayElement).EditorSupportData);

            CPTarget target = new CPTarget();
            OnlineWatch watch = new OnlineWatch(target, Path.ChangeExtension(file, ".dcp"));
            int cycles = 0;
            AutoResetEvent paused = new AutoResetEvent(false);
            // Runs after each simulator cycle; at the end of cycle 6 it pauses the VM and wakes
            // the test. Trace: X goes from 1 to 6. In cycles 1 to 5, X is not above 5, so Y = X +
            // 3, last set when X = 5, giving 8. In cycle 6, X = 6 is above 5, JMPC skips the call,
            // and Y stays 8.
            watch.OnCycleEnd += () => { if (++cycles == 6) { watch.Pause(); paused.Set(); } };
            Assert.Equal(0, watch.Start());
            // Waits at most 10 seconds for the sixth cycle to end.
            Assert.True(paused.WaitOne(10000));
            Assert.Equal("6", watch.GetVariable2("X").Value);
            Assert.Equal("8", watch.GetVariable2("Y").Value);
            watch.Pause();
            watch.Stop();

            // "LD Y" from the pick lists: the keywords, and the variables of the program built
            Code(prg).SelectionStart = Code(prg).Text.IndexOf("SKIP:");
            // The caret sits at the start of the SKIP: line, so whatever is picked is inserted
            // straight after the ST Y line.
            Click(prg, "miInsKeyword");
            Assert.Contains("JMPC", PickFromList("LD"));
            // Each pick inserts its choice at the caret; this space separates LD from the variable
            // picked next.
            Code(prg).SelectedText = " ";
            Click(prg, "miInsVariable");
            Assert.Contains("X", PickFromList("Y"));
            Code(prg).SelectedText = "\r\n";
            Assert.Contains("ST Y\r\nLD Y\r\nSKIP:", Code(prg).Text);

            // an error: its message names the POU and its line, a double click shows the line
            Code(prg).Text = Code(prg).Text.Replace("ADD 1", "ADD 1 2");
            // ADD takes one operand, so the added 2 has to produce a build error.
            messages = main.BuildProject(project);
            // Takes the error tied to this program's item, not just any error from the build.
            MessageNotifier error = messages.First(m => m.Mode == MessageNotifier.mnType.mnError && m.pParam == prg.DisplayElement);
            Assert.StartsWith(prg.ContentName + " (8): ", error.DispText);
            // The handler moves the caret of the program's editor to the line named in the error.
            error.handler(error.pParam);
            Assert.Equal("ADD 1 2", Code(prg).Lines[Code(prg).GetLineFromCharIndex(Code(prg).SelectionStart)]);

            foreach (ILWindow w in new[] { fn, prg })
            {
                w.Modified = false;
                w.Close();
            }
            // Closing the project must succeed once both editor windows are closed.
            Assert.True(main.CloseProjectFile(project, 0));
        }

        [Fact]
        public void ILFunctionBlockTemplateBuilds()
        {
            string file = Path.Combine(Path.GetTempPath(), "ILEditorTestsBlock.xml"), message;
            CPD_Project project = Assert.IsType<CPD_Project>(main.CreateNewProject(file, out message));
            // the new block's template, stored as it is
            ILWindow fb = AddPOU("Add function &block");
            Assert.StartsWith("FUNCTION_BLOCK " + fb.ContentName, Code(fb).Text);
            // The untouched template must build without errors.
            Assert.DoesNotContain(main.BuildProject(project), m => m.Mode == MessageNotifier.mnType.mnError);
            fb.Modified = false;
            fb.Close();
            Assert.True(main.CloseProjectFile(project, 0));
        }

        [Fact]
        public void ILProgramRenamedWhileItsEditorIsClosedBuildsUnderTheNewName()
        {
            string file = Path.Combine(Path.GetTempPath(), "ILEditorTestsRename.xml"), message;
            CPD_Project project = Assert.IsType<CPD_Project>(main.CreateNewProject(file, out message));
            ILWindow prg = AddPOU("Add &program");
            // the new program's template, (*$AUTO*) in its heading, and code
            Code(prg).Text = Code(prg).Text.Replace("END_PROGRAM", "VAR\r\nX : INT;\r\nEND_VAR\r\nLD X\r\nADD 1\r\nST X\r\nEND_PROGRAM");
            STComp04.STProgram item = (STComp04.STProgram)prg.DisplayElement;
            STComp04.STTask task = new STComp04.STTask { PNazwa = "T1", TimeInterval = 100 };
            task.CallProgram.Add(item);
            project.AddItem(task);
            // Pushes the editor text into the program item before the window closes, so the rename
            // and build below work on the stored text only.
            prg.StoreDataToMaster();
            prg.Modified = false;
            prg.Close();

            // as OK of its properties dialog renames it
            Assert.Equal("IlMain", main.RenameElement(item, project, "IlMain"));
            // The rename has already returned the name it applied; the build must then succeed
            // under that name.
            Assert.DoesNotContain(main.BuildProject(project), m => m.Mode == MessageNotifier.mnType.mnError);
            // The compiled file names the code by project and program in upper case, which shows
            // the new name reached the build.
            Assert.Contains(":?ILEditorTestsRename.ILMAIN?CODE", File.ReadAllText(Path.ChangeExtension(file, ".dcp")));
            // Reopens the item through the private OpenItem method. Both the window title and the
            // first line of the text should now carry the new name.
            prg = Assert.IsType<ILWindow>(typeof(MDIForm).GetMethod("OpenItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { project, item, false }));
            Assert.Equal("ILEditorTestsRename - program IlMain", prg.Text);
            Assert.StartsWith("PROGRAM IlMain\r\n", Code(prg).Text);
            prg.Close();
            Assert.True(main.CloseProjectFile(project, 0));
        }
    }
}
