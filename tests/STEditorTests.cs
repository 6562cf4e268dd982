/*
 * Drives the ST editors through a real main window. The constructor creates a fresh project with
 * the globals counter and spare, a program Main that uses only counter, and a task T1 that calls
 * Main; Dispose closes the project and shuts the two config managers down in the reverse order.
 * Open reaches the private OpenItem method the way the project tree does, and returns the editor's
 * private text control. Tests use that control to type, click menu items, raise the control's
 * events and build the project. Private members are found by name through reflection, so renaming
 * them breaks these tests when they run, not when they compile.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PelleRa.CPD_Objects;
using PelleRa.Editors.ST;
using PelleRa.Public;
using PelleRa.SADlg;
using PelleRa.STComp04;
using Xunit;

namespace PelleRa.Tests
{
    /// <summary>
    /// The ST editor (on the stand-in editor control) and the unused-variables viewer on a project of the main window.
    /// </summary>
    public class STEditorTests : IDisposable
    {
        /// <summary>
        /// There is no trailing line break, so MainCode.Length is the end of the text where the
        /// edit menu test pastes.
        /// </summary>
        const string MainCode = "PROGRAM Main\r\nVAR_EXTERNAL\r\n counter : INT;\r\nEND_VAR\r\n counter := counter + 1;\r\nEND_PROGRAM";
        readonly MDIForm main;
        readonly CPD_Project project;
        readonly STProgram prg;

        public STEditorTests()
        {
            // The ROM configuration is initialized before the user one; Dispose finishes them in
            // the opposite order.
            Assert.True(ConfigManager.ROM.InitializeConfigManager());
            ConfigManager.DefaultUsr.InitializeConfigManager();
            main = new MDIForm();
            // Stores this window in the static MainForm field of PelleRa.Program, so code that
            // reaches the main window through that field finds this instance.
            typeof(MDIForm).Assembly.GetType("PelleRa.Program").GetField("MainForm").SetValue(null, main);
            string message;
            project = Assert.IsType<CPD_Project>(main.CreateNewProject(Path.Combine(Path.GetTempPath(), "STEditorTests.xml"), out message));
            foreach (string name in new[] { "counter", "spare" })
            {
                SCPDev_VarInfo v = new SCPDev_VarInfo { UserVarName = name, UserTypeName = "INT" };
                // spare is declared but never used by MainCode, which is what UnusedGlobalIsFound
                // expects to be reported.
                Assert.True(main.GetProjectManip(project).AddGlobalVariable(ref v, out message), message);
            }
            prg = new STProgram { PNazwa = "Main", PhysCodeKbd = MainCode, DefinedSourceLanguage = 2 };
            project.AddItem(prg);
            STTask task = new STTask { PNazwa = "T1", TimeInterval = 100 };
            task.CallProgram.Add(prg);
            project.AddItem(task);
            // Called after the program and the task are added, so the window tree reflects the
            // finished project.
            main.NotifyWindowTreeProjectChange(project);
        }

        public void Dispose()
        {
            main.CloseProjectFile(project, 0);
            main.Dispose();
            ConfigManager.DefaultUsr.FinishConfigManager();
            ConfigManager.ROM.FinishConfigManager();
        }

        /// <summary>Opens the program as the project tree does; gives the editor and its editor control.</summary>
        AxDalreLia.AxDalreLiaor Open(out STColorized editor)
        {
            main.Show();
            object child = typeof(MDIForm).GetMethod("OpenItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { project, prg, false });
            editor = Assert.IsType<STColorized>(child);
            // The text control is the editor's private field axDalreLiaor1, so tests can read and
            // set its text and caret.
            return (AxDalreLia.AxDalreLiaor)typeof(STColorized).GetField("axDalreLiaor1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
        }

        [Fact]
        public void ProgramIsEditedStoredAndBuilt()
        {
            STColorized editor;
            AxDalreLia.AxDalreLiaor text = Open(out editor);
            Assert.Contains("counter := counter + 1;", text.ShowText);
            text.ShowText = text.ShowText.Replace("counter + 1", "counter + 2");
            // StoreDataToMaster copies the control's text into the program's PhysCodeKbd, which
            // the next line checks.
            Assert.True(editor.StoreDataToMaster());
            Assert.Contains("counter := counter + 2;", prg.PhysCodeKbd);
            // The build must produce no error messages after the edit.
            Assert.DoesNotContain(main.BuildProject(project), m => m.Mode == MessageNotifier.mnType.mnError);
        }

        [Fact]
        public void EditMenuCopiesPastesAndUndoesInTheText()
        {
            STColorized editor;
            AxDalreLia.AxDalreLiaor text = Open(out editor);
            ToolStripMenuItem edit = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "&Edit");
            Action<string> command = name => edit.DropDownItems.OfType<ToolStripItem>().Single(i => i.Text == name).PerformClick();
            // Selects the first counter, the 7 characters of the word, inside the VAR_EXTERNAL
            // declaration.
            text.Select(MainCode.IndexOf("counter"), 7);
            command("&Copy");
            // An empty selection at the end of the text, so the paste appends "counter" to
            // MainCode.
            text.Select(MainCode.Length, 0);
            command("&Paste");
            Assert.Equal(MainCode + "counter", text.ShowText);
            command("&Undo");
            Assert.Equal(MainCode, text.ShowText);
            command("&Redo");
            Assert.Equal(MainCode + "counter", text.ShowText);
            // Cleared so that Dispose closes the project with no edit pending in this window.
            editor.Modified = false;
        }

        [Fact]
        public void RightClickOpensTheWindowMenuWhoseBookmarkIsReached()
        {
            STColorized editor;
            AxDalreLia.AxDalreLiaor text = Open(out editor);
            Func<string, ToolStripMenuItem> field = name => (ToolStripMenuItem)typeof(STColorized).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
            // the right-click's WM_CONTEXTMENU, as the control gets it; the text box's own menu (Mono's, which would wait for a choice) must not open
            ContextMenu own = typeof(TextBox).GetField("menu", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(text) as ContextMenu;
            // The handler throws if the text box's own menu pops up, which would make the test
            // fail.
            if (own != null) own.Popup += delegate { throw new InvalidOperationException("the text box's own menu opened"); };
            // WndProc is called directly with message 0x7B, the control's handle as wParam and
            // zero as lParam.
            text.GetType().GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(text, new object[] { Message.Create(text.Handle, 0x7B, text.Handle, IntPtr.Zero) });
            Assert.True(editor.ContextMenuStrip.Visible);
            text.YCoord = 5;
            text.XCoord = 3;
            field("misBookmark3").PerformClick();
            editor.ContextMenuStrip.Close();
            text.TextCursorIndex = 0;
            field("migBookmark3").PerformClick();
            Assert.Equal(new[] { 3, 5 }, new[] { text.XCoord, text.YCoord });
        }

        [Fact]
        public void SecondSTEditorIsOfferedEditsAndBuilds()
        {
            main.Show();
            // The project context menu is shown so its Add program item can be taken from it, and
            // closed again before the submenu is clicked.
            main.pmProjectCtx.Show(main, System.Drawing.Point.Empty);
            ToolStripMenuItem add = main.pmProjectCtx.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Add &program");
            main.pmProjectCtx.Close();
            // Picks the submenu entry whose text is STDoubleColorized's display name; clicking it
            // adds a program and opens it as the active MDI child.
            add.DropDownItems.OfType<ToolStripItem>().Single(i => i.Text == STDoubleColorized.GetEditorProvider().DisplayName).PerformClick();
            STDoubleColorized editor = Assert.IsType<STDoubleColorized>(main.ActiveMdiChild);
            Func<string, AxDalreLia.AxDalreLiaor> pane = name => (AxDalreLia.AxDalreLiaor)typeof(STDoubleColorized).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
            // The declaration pane and the code pane are edited separately: x is declared after "
            // VAR" and the statement is put before the existing code.
            pane("STVarDecl").ShowText = pane("STVarDecl").ShowText.Replace(" VAR\r\n", " VAR\r\n x : INT;\r\n");
            pane("STCodeDecl").ShowText = " x := x + 1;\r\n" + pane("STCodeDecl").ShowText;
            STIdentificator item = (STIdentificator)editor.DisplayElement;
            // renamed (Properties) while open: the window and its heading take the new name
            Assert.Equal("Renamed", main.RenameElement(item, project, "Renamed"));
            // The window heading is "Program <project name>.<item name>" and follows the rename.
            Assert.Equal("Program " + project.NazwaProjektu + ".Renamed", editor.Text);
            Assert.DoesNotContain(main.BuildProject(project), m => m.Mode == MessageNotifier.mnType.mnError);
            Assert.Equal("PelleRa.ST-I3", item.EditorCompilerGUID);
            Assert.Contains("x := x + 1;", item.PhysCodeKbd);
            // After the rename and the build, the stored code's header carries the new name.
            Assert.StartsWith("PROGRAM Renamed", item.PhysCodeKbd.TrimStart());
            editor.Modified = false;
        }

        [Fact]
        public void CompletionOffersADeclaredVariable()
        {
            STColorized editor;
            AxDalreLia.AxDalreLiaor text = Open(out editor);
            // The project is built before completion is asked for; the list must then offer
            // counter from Main's VAR_EXTERNAL.
            main.BuildProject(project);
            // as the control raises it on Ctrl+Space
            Delegate showCtx = (Delegate)typeof(AxDalreLia.AxDalreLiaor).GetField("OnShowCtx", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(text);
            AxDalreLia.IDalreLiaorEvents_OnShowCtxEvent e = new AxDalreLia.IDalreLiaorEvents_OnShowCtxEvent(" co", 4, "co");
            showCtx.DynamicInvoke(text, e);
            // completeList is a comma-separated list of names.
            Assert.Contains("counter", e.completeList.Split(','));
            // the code templates shipped beside the program (PelleRa.ST.STColorized.TemplateFile)
            var templates = (System.Collections.Generic.List<CodeTemplateMenuItem>)typeof(STColorized).GetField("CodeSnipset", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
            // The template list is the editor's private CodeSnipset, loaded from the template
            // file.
            Assert.Contains(templates, t => t.ShortKey == "if" && t.CodeToInsert.StartsWith("IF | THEN"));
        }

        [Fact]
        public void CompletionIsCancelledOnlyWhileANumberIsTyped()
        {
            STColorized editor;
            AxDalreLia.AxDalreLiaor text = Open(out editor);
            main.BuildProject(project);
            Delegate showCtx = (Delegate)typeof(AxDalreLia.AxDalreLiaor).GetField("OnShowCtx", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(text);
            Func<string, int, string> show = (line, pos) =>
            {
                // Asks for completion with the given line and position and an empty word. It
                // returns the completeList the handler leaves, which is null when completion is
                // cancelled.
                AxDalreLia.IDalreLiaorEvents_OnShowCtxEvent e = new AxDalreLia.IDalreLiaorEvents_OnShowCtxEvent(line, pos, "");
                showCtx.DynamicInvoke(text, e);
                return e.completeList;
            };
            // a number typed after other text: no list
            Assert.Null(show(" counter := 12", 15));
            // after a space, and at the start of a line: the list
            Assert.Contains("counter", show(" counter := 12 ", 16).Split(','));
            // A line holding only the variable also gets the list.
            Assert.Contains("counter", show(" counter", 1).Split(','));
        }

        [Fact]
        public void F1OpensTheBookPageInTheConfiguredViewer()
        {
            STColorized editor;
            AxDalreLia.AxDalreLiaor text = Open(out editor);
            string log = Path.GetTempFileName();
            // The log path is passed through this environment variable. The assertion below
            // expects the viewer's arguments, -page with the PDF path, to be written there.
            Environment.SetEnvironmentVariable("SUMATRA_STUB_LOG", log);
            // as the control raises it on F1; the viewer is the stand-in that PelleRa.rom names beside the program
            Delegate help = (Delegate)typeof(AxDalreLia.AxDalreLiaor).GetField("OnContextHelp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(text);
            help.DynamicInvoke(text, new AxDalreLia.IDalreLiaorEvents_OnContextHelpEvent("IF", " IF x THEN", 2));
            // Polls up to 50 times at 100 ms, about five seconds, because the log is filled after
            // the help call returns.
            for (int i = 0; i < 50 && new FileInfo(log).Length == 0; i++) System.Threading.Thread.Sleep(100);
            // The PDF is expected under help/en beside the test binaries.
            Assert.Contains("-page 2 " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help", "en", "PelleRaST.pdf"), File.ReadAllText(log));
            File.Delete(log);
        }

        [Fact]
        public void HoverInScrolledTextNamesTheLineUnderTheMouse()
        {
            STColorized editor;
            AxDalreLia.AxDalreLiaor text = Open(out editor);
            // One hundred lines " counter := 1;" to " counter := 100;", enough to scroll.
            text.ShowText = string.Join("\r\n", Enumerable.Range(1, 100).Select(i => " counter := " + i + ";"));
            // scrolled to the last line, which stands at the bottom of the control
            text.Select(text.TextLength, 0);
            text.ScrollToCaret();
            // Lets the window process the scroll before the mouse move is sent.
            Application.DoEvents();
            int line = 0;
            text.OnEditorMouseCursor += (sender, e) => line = e.lineIndex;
            // Control's protected OnMouseMove is called with a point 5 pixels from the left and 25
            // above the bottom of the client area.
            typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(text,
                new object[] { new MouseEventArgs(MouseButtons.None, 0, 5, text.ClientSize.Height - 25, 0) });
            // Any line from 90 to 100 is accepted. If the scroll offset were ignored, a line near
            // the top would be reported instead.
            Assert.InRange(line, 90, 100);
        }

        [Fact]
        public void UnusedGlobalIsFound()
        {
            // Usage is analysed on a built project, so the build must succeed first.
            Assert.DoesNotContain(main.BuildProject(project), m => m.Mode == MessageNotifier.mnType.mnError);
            // as the main window's command opens it
            typeof(MDIForm).GetMethod("UnusedVariables_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { main, EventArgs.Empty });
            // Single requires the viewer to be the only MDI child; this test opens no editor.
            Viewers.VariableUsage viewer = Assert.IsType<Viewers.VariableUsage>(Assert.Single(main.MdiChildren));
            // Analysis runs through the viewer's button handler, and its results fill the private
            // list view lvResults.
            typeof(Viewers.VariableUsage).GetMethod("AnalyzeButton_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(viewer, new object[] { viewer, EventArgs.Empty });
            ListView results = (ListView)typeof(Viewers.VariableUsage).GetField("lvResults", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
            string[] unused = results.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            Assert.Contains("spare", unused);
            // counter is used by Main and so must not be listed; spare is never used.
            Assert.DoesNotContain("counter", unused);
            viewer.Dispose();
        }
    }
}
