/*
 * Drives whole projects through the main window. Most tests make a project with a global INT
 * counter initialised to 5, a function block Accu, a program Main that calls it, and a task T1
 * with interval 100; they save and close it, reopen the file, then check the loaded objects, build
 * it, run it online in the simulator, or change it through menus and dialogs. The constructor sets
 * up configuration and places a fresh MDIForm in Program.MainForm by reflection, and Dispose
 * undoes this. Call and Field reach private handlers and fields of MDIForm by name. Each test uses
 * its own file name in the temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using PelleRa.CPD_Objects;
using PelleRa.Public;
using PelleRa.SADlg;
using PelleRa.STComp04;
using ProcDCP;
using Xunit;

namespace PelleRa.Tests
{
    /// <summary>
    /// Projects as the main window makes, saves, opens and builds them.
    /// </summary>
    public class ProjectTests : IDisposable
    {
        const string MainCode = "PROGRAM Main\r\nVAR_EXTERNAL\r\n counter : INT;\r\nEND_VAR\r\nVAR\r\n acc : Accu;\r\nEND_VAR\r\n" +
            " acc(inc := 2);\r\n counter := counter + acc.sum;\r\nEND_PROGRAM";
        const string AccuCode = "FUNCTION_BLOCK Accu\r\nVAR_INPUT\r\n inc : INT;\r\nEND_VAR\r\nVAR_OUTPUT\r\n sum : INT;\r\nEND_VAR\r\n" +
            " sum := sum + inc;\r\nEND_FUNCTION_BLOCK";

        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own window,
        /// and Dispose closes it.
        /// </summary>
        readonly MDIForm main;

        public ProjectTests()
        {
            Assert.True(ConfigManager.ROM.InitializeConfigManager());
            ConfigManager.DefaultUsr.InitializeConfigManager();
            // as Program.Main makes it: Program.MainForm, which the project items give their menus from
            main = new MDIForm();
            // Program.MainForm is a public static field, so SetValue is given a null target.
            typeof(MDIForm).Assembly.GetType("PelleRa.Program").GetField("MainForm").SetValue(null, main);
        }

        public void Dispose()
        {
            // The window is disposed before the configuration managers are finished, the reverse
            // of the order used in the constructor.
            main.Dispose();
            ConfigManager.DefaultUsr.FinishConfigManager();
            ConfigManager.ROM.FinishConfigManager();
        }

        static STIdentificator Item(CPD_Project project, string name)
        {
            // Looks the name up in the global variables, the POUs and the tasks. Single throws
            // unless exactly one of the three lists returns an item, so a name must be unique
            // across them.
            return new[] { project.GlobVars, project.POUs, project.Tasks }.Select(l => l.QueryLIdentifier(name, null)).Single(i => i != null);
        }

        /// <summary>
        /// A project with a program, a function block, a global variable and a task, saved.
        /// </summary>
        CPD_Project CreateProject(string file)
        {
            string message;
            // On failure the message from CreateNewProject or AddGlobalVariable is used as the
            // assertion text.
            CPD_Project project = Assert.IsType<CPD_Project>(main.CreateNewProject(file, out message));
            SCPDev_VarInfo counter = new SCPDev_VarInfo { UserVarName = "counter", UserTypeName = "INT", UserInitValue = "5", Comment = "counts" };
            Assert.True(main.GetProjectManip(project).AddGlobalVariable(ref counter, out message), message);
            project.AddItem(new STFunctionBlock { PNazwa = "Accu", PhysCodeKbd = AccuCode, DefinedSourceLanguage = 2 });
            STProgram prg = new STProgram { PNazwa = "Main", PhysCodeKbd = MainCode, DefinedSourceLanguage = 2 };
            project.AddItem(prg);
            STTask task = new STTask { PNazwa = "T1", TimeInterval = 100 };
            // The task holds a reference to the same STProgram object that was added to the
            // project.
            task.CallProgram.Add(prg);
            project.AddItem(task);
            // The tree is refreshed after the items are added, and the project must then count as
            // modified.
            main.NotifyWindowTreeProjectChange(project);
            Assert.True(project.ModifiedFlag);
            // Closing with 1 is the form the tests use whenever the changes must reach the file,
            // as the reopening checks show.
            Assert.True(main.CloseProjectFile(project, 1));
            return project;
        }

        [Fact]
        public void NewProjectIsSavedOpenedAgainAndBuilt()
        {
            string file = Path.Combine(Path.GetTempPath(), "ProjectTests.xml");
            CreateProject(file);
            // Once closed, the project no longer appears among the opened projects.
            Assert.Empty(main.PelleRaOpenedProjects());

            // the file is what the compiler reads: ITEMs with the ST text under POU, GLOBAL and TASK
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // The root element name comes from the configuration constant, with PROJECT as its
            // child.
            XmlElement prj = (XmlElement)doc.SelectSingleNode(ConfigManager.ROM.gPelleRaRootConst + "/PROJECT");
            Assert.Equal("ProjectTests", prj.GetAttribute("name"));
            Assert.Equal("FBLK", ((XmlElement)prj.SelectSingleNode("POU/ITEM[@name='Accu']")).GetAttribute("type"));
            // The global variable is stored as ST declaration text, so the initial value "5"
            // appears as ":= 5".
            Assert.Contains("counter : INT := 5;", prj.SelectSingleNode("GLOBAL/ITEM[@name='counter']").InnerText);
            Assert.Equal("100", ((XmlElement)prj.SelectSingleNode("TASK/ITEM[@name='T1']")).GetAttribute("interval"));

            CPD_Project project = Assert.IsType<CPD_Project>(main.OpenProjectFile(file));
            // Opening a file that is already open returns the same project object instead of
            // loading it again.
            Assert.Same(project, main.OpenProjectFile(file));
            STVariable counter = Assert.IsType<STVariable>(Item(project, "counter"));
            Assert.Equal("INT", counter.VarTypeAsString);
            Assert.Equal("5", counter.InitValue);
            Assert.Equal("counts", counter.UserComment);
            // Carriage returns are removed before comparing, because XML parsing turns \r\n into
            // \n in the reloaded text.
            Assert.Equal(AccuCode.Replace("\r", ""), Assert.IsType<STFunctionBlock>(Item(project, "Accu")).PhysCodeKbd.Replace("\r", ""));
            STProgram prg = Assert.IsType<STProgram>(Item(project, "Main"));
            Assert.Equal(MainCode.Replace("\r", ""), prg.PhysCodeKbd.Replace("\r", ""));
            STTask task = Assert.IsType<STTask>(Item(project, "T1"));
            Assert.Equal(100, task.TimeInterval);
            // The reloaded task refers to the same program object that the POU list holds.
            Assert.Same(prg, Assert.Single(task.CallProgram));
            // A freshly opened project does not count as modified.
            Assert.False(project.ModifiedFlag);
            Assert.Equal(new[] { "counter" }, main.GetProjectManip(project).GetGlobalVariables().Select(v => v.UserVarName));

            // the tree: the project with its libraries, user types, global variables, POUs and tasks
            System.Windows.Forms.TreeNode root = main.tvPOU.Nodes.Cast<System.Windows.Forms.TreeNode>().Single(n => n.Tag == project);
            Assert.Equal(5, root.Nodes.Count);
            // Index 3 is the POU node, the fourth of the five children listed above.
            Assert.Contains(root.Nodes[3].Nodes.Cast<System.Windows.Forms.TreeNode>(), n => n.Tag == prg && n.Text == "Main");

            MessageNotifier[] messages = main.BuildProject(project);
            Assert.DoesNotContain(messages, m => m.Mode == MessageNotifier.mnType.mnError);
            // The build writes its .xcp and .dcp outputs beside the project file.
            string code = Path.ChangeExtension(file, ".xcp");
            Assert.True(new FileInfo(code).Length > 0);
            ProcessorDCP dcp = ProcessorDCP.CreateInstance(Path.ChangeExtension(file, ".dcp"));
            // The single task's full name ends in T1. The two-task test shows that the full form
            // is project name, a dot, then task name.
            Assert.EndsWith("T1", Assert.Single(dcp.TaskNames));
            Assert.Contains(main.GetProjectInfo(project).GetAllGlobalVarsInfo(), v => v.UserVarName == "counter");
            // as the editors reach the project (003 by reflection on the project info)
            Assert.NotNull(GraphicEditor.Classes.PelleRaData.GetParserArguments(main, project));
            Assert.Contains(GraphicEditor.Classes.PelleRaData.GetGlobalVariablesAsVarInfo(main, project), v => v.UserVarName == "counter");
            // Closed with 0 because nothing more needs to be saved.
            Assert.True(main.CloseProjectFile(project, 0));
        }

        [Fact]
        public void ProjectWithTwoTasksBuilds()
        {
            string file = Path.Combine(Path.GetTempPath(), "ProjectTestsTwoTasks.xml");
            CreateProject(file);
            CPD_Project project = Assert.IsType<CPD_Project>(main.OpenProjectFile(file));
            // A second program that lowers the same global counter by 1 on each call.
            STProgram second = new STProgram { PNazwa = "Second", DefinedSourceLanguage = 2,
                PhysCodeKbd = "PROGRAM Second\r\nVAR_EXTERNAL\r\n counter : INT;\r\nEND_VAR\r\n counter := counter - 1;\r\nEND_PROGRAM" };
            project.AddItem(second);
            STTask task = new STTask { PNazwa = "T2", TimeInterval = 50 };
            task.CallProgram.Add(second);
            project.AddItem(task);
            main.NotifyWindowTreeProjectChange(project);

            Assert.DoesNotContain(main.BuildProject(project), m => m.Mode == MessageNotifier.mnType.mnError);
            ProcessorDCP dcp = ProcessorDCP.CreateInstance(Path.ChangeExtension(file, ".dcp"));
            // The tasks appear in the order they were added, and each cycle length is the task's
            // TimeInterval, giving 100 and 50.
            Assert.Equal(new[] { "ProjectTestsTwoTasks.T1", "ProjectTestsTwoTasks.T2" }, dcp.TaskNames);
            Assert.Equal(new uint[] { 100, 50 }, dcp.TaskNames.Select(t => dcp.GetTaskData(t).CycleLength));
            // each task's loop calls its own program
            string code = File.ReadAllText(Path.ChangeExtension(file, ".dcp"));
            // The line right after each task's loop label must refer to that task's own program,
            // so the two loops are not swapped or shared.
            Assert.Matches(@"T1\?TSKLOOP\s*\n[^\n]*:\?ProjectTestsTwoTasks\.Main\?CODE", code);
            Assert.Matches(@"T2\?TSKLOOP\s*\n[^\n]*:\?ProjectTestsTwoTasks\.Second\?CODE", code);
            Assert.True(main.CloseProjectFile(project, 0));
        }

        object Call(string method)
        {
            // Runs a private event handler with the window as sender, then returns the private
            // fOnlineWatch field. A non-null result means the simulation is online and null means
            // it is not.
            MethodInfo m = typeof(MDIForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            m.Invoke(main, new object[] { main, EventArgs.Empty });
            return typeof(MDIForm).GetField("fOnlineWatch", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
        }

        [Fact]
        public void ProjectGoesOnlineAndItsCounterCounts()
        {
            string file = Path.Combine(Path.GetTempPath(), "ProjectTestsOnline.xml");
            CreateProject(file);
            // Deleting the .dcp file means that the file found after going online can only come
            // from the build that the Online command runs.
            File.Delete(Path.ChangeExtension(file, ".dcp"));
            CPD_Project project = Assert.IsType<CPD_Project>(main.OpenProjectFile(file));
            // the data sources as Program.Main finds them and the window lists them when shown
            GlobalDataSources.UpdateTargetList();
            // The window is not shown here, so its Shown handler is run by hand to list the data
            // sources.
            Call("MDIForm_Shown");

            // not built yet: the Online command builds, then runs Main in T1 (counter += 2, 4, 6, ...)
            CPSim.OnlineWatch watch = Assert.IsType<CPSim.OnlineWatch>(Call("StartSimulation_Click"));
            Assert.True(File.Exists(Path.ChangeExtension(file, ".dcp")));
            DateTime timeout = DateTime.Now.AddSeconds(20);
            // Polls every 50 ms for at most 20 s until counter reaches 17, which takes three
            // cycles (7, 11, 17). The value is read as text and parsed.
            while (int.Parse(watch.GetVariable2("counter").Value) < 17 && DateTime.Now < timeout)
                System.Threading.Thread.Sleep(50);
            Assert.True(int.Parse(watch.GetVariable2("counter").Value) >= 17);
            Assert.Null(Call("StopSimulation_Click"));
            // The first data source found by UpdateTargetList is the one that went online.
            Assert.False(GlobalDataSources.Targets[0].IsOnLine());
            // the stopped watch no longer reads the target's cycles
            Assert.Null(GlobalDataSources.Targets[0].GetType().GetField("cycleEndHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GlobalDataSources.Targets[0]));
            Assert.True(main.CloseProjectFile(project, 0));
        }

        object Field(string name)
        {
            // GetField returns null for an unknown name, so a misspelt field makes GetValue throw
            // instead of returning a value.
            return typeof(MDIForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
        }

        [Fact]
        public void GoingOnlineRunsTheChangedProgramAndStopsAtItsBreakpoint()
        {
            string file = Path.Combine(Path.GetTempPath(), "ProjectTestsBreakpoint.xml");
            CreateProject(file);
            CPD_Project project = Assert.IsType<CPD_Project>(main.OpenProjectFile(file));
            GlobalDataSources.UpdateTargetList();
            Call("MDIForm_Shown");
            // the run's events reach the window through its handle
            Assert.NotEqual(IntPtr.Zero, main.Handle);
            Assert.DoesNotContain(main.BuildProject(project), m => m.Mode == MessageNotifier.mnType.mnError);

            // changed after the build: Go online runs the new code, which stops in its first cycle (counter 5 + 2): the window sees it
            Assert.True(main.SetSTTextForObject(Item(project, "Main"), MainCode.Replace("END_PROGRAM", " IF counter = 7 THEN (*$SYSPROCCALL*)SCNTF(7); END_IF;\r\nEND_PROGRAM")));
            CPSim.OnlineWatch watch = Assert.IsType<CPSim.OnlineWatch>(Call("StartSimulation_Click"));
            System.Windows.Forms.ToolStripMenuItem pause = (System.Windows.Forms.ToolStripMenuItem)Field("miPauseSim");
            DateTime timeout = DateTime.Now.AddSeconds(20);
            // DoEvents is needed because the stop reaches the window as a message, and the pause
            // item is checked only after that message is handled. The loop gives up after 20 s.
            while (!pause.Checked && DateTime.Now < timeout)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(pause.Checked);
            Assert.Equal("Simulation stopped at breakpoint 7.", ((System.Windows.Forms.ToolStripItem)Field("slStatus")).Text);
            // the values are those at the stop, not at the cycle end before it
            Assert.Equal("7", watch.OnlineVariables.FindByName("COUNTER", true).Value);

            // Pause lets the stopped run go on
            Call("PauseSimulation_Click");
            Assert.False(watch.Paused);
            Assert.False(pause.Checked);
            // paused, then stopped: Pause is left unchecked
            Call("PauseSimulation_Click");
            Assert.Null(Call("StopSimulation_Click"));
            Assert.False(pause.Checked);
            Assert.True(main.CloseProjectFile(project, 0));
        }

        [Fact]
        public void ProjectWithoutATaskSaysWhyItDoesNotGoOnline()
        {
            string message;
            // The project gets no task, so going online has no program to run.
            CPD_Project project = Assert.IsType<CPD_Project>(main.CreateNewProject(Path.Combine(Path.GetTempPath(), "ProjectTestsNoTask.xml"), out message));
            GlobalDataSources.UpdateTargetList();
            Call("MDIForm_Shown");
            // No watch is created, and the reason appears as a row in the message list.
            Assert.Null(Call("StartSimulation_Click"));
            System.Windows.Forms.ListView messages = (System.Windows.Forms.ListView)Field("lvMessages");
            Assert.Contains(messages.Items.Cast<System.Windows.Forms.ListViewItem>(), i => i.Text == "ProjectTestsNoTask has no task to run: add a task that calls a program to go online.");
            Assert.True(main.CloseProjectFile(project, 0));
        }

        [Fact]
        public void LibraryOfAProjectIsSavedAndLoadedAgain()
        {
            // Builds a library in memory with one string type NAME20 (length 20, initial value
            // 'abc') and saves it under a root element with the same name as project files, into
            // an .lcp file.
            STComp05.STParser.ParserArguments arg = new STComp05.STParser().GetDefaultParserArgumentsInstance();
            STComp05.STLibrary lib = new STComp05.STLibrary();
            lib.Nazwa = "TESTLIB";
            lib.MyVersionStamp = 7;
            Assert.True(lib.RegisterMember(new STComp05.STBIStringType("NAME20", 20, "'abc'", 0)));
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(ConfigManager.ROM.gPelleRaRootConst);
            root.SetAttribute("version", "1.0");
            doc.AppendChild(root);
            lib.SaveAppLibrary(doc, root, null, arg);
            string libFile = Path.Combine(Path.GetTempPath(), "ProjectTestsLib.lcp");
            doc.Save(libFile);

            string file = Path.Combine(Path.GetTempPath(), "ProjectTestsLib.xml");
            CreateProject(file);
            CPD_Project project = Assert.IsType<CPD_Project>(main.OpenProjectFile(file));
            STPackage pkg = new STPackage();
            // The library is loaded from its file into a package, then added to the reopened
            // project.
            Assert.True(pkg.LoadBrowseAppLibrary(libFile));
            Assert.True(project.AddOrUpdateLib(pkg));
            // The project is marked changed by hand before it is closed with 1, and the reopened
            // project must then list exactly this library.
            project.SetModifiedFlag(true);
            Assert.True(main.CloseProjectFile(project, 1));
            project = Assert.IsType<CPD_Project>(main.OpenProjectFile(file));
            STPackage back = Assert.Single(project.ImpLibs.ImpPkgList);
            Assert.Equal("TESTLIB", back.PNazwa);
            // The reloaded package keeps the path of the library file it came from.
            Assert.Equal(libFile, back.Lib_DiskFileName);
            Assert.Contains(back.Members.Lista, m => m.LNazwa == "NAME20");
            Assert.DoesNotContain(main.BuildProject(project), m => m.Mode == MessageNotifier.mnType.mnError);
            Assert.True(main.CloseProjectFile(project, 0));
        }

        /// <summary>
        /// Clicks the item of Menu (a menu bar or a context menu) at the path Names ("&File/&Save").
        /// </summary>
        static void Click(ToolStrip Menu, string Names)
        {
            // Every name except the last opens the drop-down items of the menu item with that
            // text, and the last one is clicked. For "&File/&Save" the loop runs once into File's
            // items and then clicks Save. Single throws if a text is missing or repeated at any
            // level.
            string[] names = Names.Split('/');
            ToolStripItemCollection items = Menu.Items;
            for (int i = 0; i < names.Length - 1; i++)
                items = ((ToolStripMenuItem)items.OfType<ToolStripItem>().Single(m => m.Text == names[i])).DropDownItems;
            items.OfType<ToolStripItem>().Single(m => m.Text == names[names.Length - 1]).PerformClick();
        }

        [Fact]
        public void ProgramRenamedWhileItsEditorIsOpenKeepsTheNewName()
        {
            string file = Path.Combine(Path.GetTempPath(), "ProjectTestsRename.xml");
            CreateProject(file);
            CPD_Project project = Assert.IsType<CPD_Project>(main.OpenProjectFile(file));
            main.Show();
            STIdentificator prg = Item(project, "Main");
            // OpenItem is private and is given the project, the item and false. It returns the
            // editor child window that shows the program.
            CPDIChild editor = (CPDIChild)typeof(MDIForm).GetMethod("OpenItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { project, prg, false });
            // as OK of its properties dialog renames it
            Assert.Equal("MainProg", main.RenameElement(prg, project, "MainProg"));
            Assert.Equal("Program ProjectTestsRename.MainProg", editor.Text);
            Click(main.MainMenuStrip, "&File/&Save");
            // Saving through the File menu clears the editor's Modified state.
            Assert.False(editor.Modified);
            Assert.True(main.CloseProjectFile(project, 0));

            project = Assert.IsType<CPD_Project>(main.OpenProjectFile(file));
            prg = Assert.IsType<STProgram>(Item(project, "MainProg"));
            // The rename also rewrote the program header in the source text, and the task still
            // refers to the renamed program.
            Assert.StartsWith("PROGRAM MainProg", prg.PhysCodeKbd);
            Assert.Same(prg, Assert.Single(((STTask)Item(project, "T1")).CallProgram));
            Assert.DoesNotContain(main.BuildProject(project), m => m.Mode == MessageNotifier.mnType.mnError);
            Assert.True(main.CloseProjectFile(project, 0));
        }

        [Fact]
        public void EditorsNoLongerCountAsChangedAfterSave()
        {
            string file = Path.Combine(Path.GetTempPath(), "ProjectTestsEditors.xml");
            CreateProject(file);
            CPD_Project project = Assert.IsType<CPD_Project>(main.OpenProjectFile(file));
            main.LoadExternalModules();
            main.Show();
            // a new program in each editor: it opens changed
            foreach (string editor in new[] { "ST", "IL simple editor", "FBD editor", "LDEditor", "SFC editor" })
            {
                // Showing the context menu raises its Opening event, so whatever that step does to
                // the items happens before Click searches them. The menu is then closed again.
                main.pmProjectCtx.Show(main, System.Drawing.Point.Empty);
                main.pmProjectCtx.Close();
                // Each click adds a new program and opens it in the named editor, so five editor
                // windows result.
                Click(main.pmProjectCtx, "Add &program/" + editor);
            }
            Assert.Equal(5, main.MdiChildren.Length);
            Click(main.MainMenuStrip, "&File/&Save");
            // closing them would not ask
            Assert.Empty(main.MdiChildren.Cast<CPDIChild>().Where(c => c.Modified).Select(c => c.Text));
            Assert.True(main.CloseProjectFile(project, 0));
        }

        [Fact]
        public void ProjectPropertiesAreSavedInItsFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "ProjectTestsProperties.xml");
            CreateProject(file);
            CPD_Project project = Assert.IsType<CPD_Project>(main.OpenProjectFile(file));
            main.tvPOU.SelectedNode = main.tvPOU.Nodes.Cast<TreeNode>().Single(n => n.Tag == project);
            // the dialog, filled and OK'd by the timer
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal);
                    if (f == null) return;
                    timer.Stop();
                    f.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<TextBox>().First().Text = "Mixing line";
                    ((Button)typeof(TreeItems.CPD_ItemForm).GetField("btOK", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).PerformClick();
                };
                timer.Start();
                Click(main.pmProjectCtx, "&Properties...");
            }
            // Closing the dialog with OK marks the project changed, so closing with 1 writes the
            // subject into the file.
            Assert.True(project.ModifiedFlag);
            Assert.True(main.CloseProjectFile(project, 1));
            project = Assert.IsType<CPD_Project>(main.OpenProjectFile(file));
            Assert.Equal("Mixing line", project.Subject);
            Assert.True(main.CloseProjectFile(project, 0));
        }

        [Fact]
        public void ErrorOfAProgramIsInTheBuildMessagesAtItsLine()
        {
            string file = Path.Combine(Path.GetTempPath(), "ProjectTestsError.xml");
            CreateProject(file);
            CPD_Project project = Assert.IsType<CPD_Project>(main.OpenProjectFile(file));
            STIdentificator prg = Item(project, "Main");
            Assert.True(main.SetSTTextForObject(prg, MainCode.Replace("counter + acc.sum", "undefinedVar + 1")));
            Assert.True(project.ModifiedFlag);

            MessageNotifier[] messages = main.BuildProject(project);
            MessageNotifier error = Assert.Single(messages, m => m.Mode == MessageNotifier.mnType.mnError && m.DispText.Contains("undefinedVar"));
            Assert.StartsWith("Main (9): ", error.DispText);
            Assert.Same(prg, error.pParam);
            Assert.NotNull(error.handler);
            Assert.True(main.CloseProjectFile(project, 0));
        }
    }
}
