/*
 * Checks the program's start-up path without running its Main method. One test builds the main
 * window in-process the way start-up does, loads the modules found beside the program, and checks
 * the editors and menu items they register. A second test launches the built executable as a
 * separate process with the exit option and expects it to end with code zero. A third test calls
 * the crash-dump writers through reflection and checks the text they produce. TestModule's static
 * Active flag is state shared with the first test, which sets it and puts it back in a finally
 * block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PelleRa.Public;
using PelleRa.SADlg;
using Xunit;

namespace PelleRa.Tests
{
    /// <summary>
    /// A module as the main window finds it beside the program (this assembly is built into bin/ too);
    /// it installs only while a test asks for it, so the program run from bin/ does not show it.
    /// </summary>
    public class TestModule : ICPDevModuleInterface
    {
        /// <summary>
        /// Static so the test can switch on the instance that the main window creates by itself
        /// when it loads modules. InstallModule reads it.
        /// </summary>
        public static bool Active;
        public static readonly PelleRaLangEditorCompiler Editor = new PelleRaLangEditorCompiler { PelleRaEditorGUID = "PelleRa.Tests.Editor", DisplayName = "Test editor" };
        public static readonly UserMenuItem Tool = new UserMenuItem { MenuTitle = "Test tool" };

        public bool InstallModule(ICPDevAppMainWindow ModuleMaster)
        {
            // The && chain short-circuits. With Active false nothing is registered and the method
            // returns false, and the tool item is registered only once the editor registration has
            // succeeded.
            return Active && ModuleMaster.RegisterEditor(Editor) && ModuleMaster.RegisterToolsMenuItem(Tool);
        }

        /// <summary>
        /// Removal has nothing to undo, because the registered editor and menu item are static
        /// objects owned by this class.
        /// </summary>
        public bool RemoveModule(ICPDevAppMainWindow ModuleMaster) { return true; }

        public void GetModuleInfo(ref ModuleInfoData ModuleInfo) { ModuleInfo.ModuleName = "PelleRa.Tests"; }

        public void SetModuleLCID(int RequestedLCID) { }
    }

    public class ProgramStartTests
    {
        [Fact]
        public void MainWindowStartsAsMainDoesAndModulesRegister()
        {
            // Both configuration managers are set up before the window is made and finished in
            // reverse order in the finally block.
            Assert.True(ConfigManager.ROM.InitializeConfigManager());
            ConfigManager.DefaultUsr.InitializeConfigManager();
            // Set before LoadExternalModules so that TestModule's InstallModule registers its
            // editor and tool item on this run.
            TestModule.Active = true;
            try
            {
                using (MDIForm main = new MDIForm())
                {
                    GlobalDataSources.UpdateTargetList();
                    // Only the option separator, with no options or file names, so loading the
                    // command line opens no project.
                    main.StrParams = new string[] { "--" };
                    main.ApplicationLoadCommandLine();
                    main.LoadExternalModules();

                    // A module loaded from beside the program, which shows that external loading
                    // ran as well as the test's own module.
                    Assert.Contains(main.PelleRaLoadedModules(), m => m.ModuleName == "PelleRa.STComp05");
                    // Found only because Active was true when InstallModule ran.
                    Assert.Contains(TestModule.Editor, main.PelleRaEditorCompilers());
                    // Single throws if the menu bar has no "&Tools" item or more than one.
                    ToolStripMenuItem tools = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "&Tools");
                    Assert.Contains(TestModule.Tool.InsertedMenu, tools.DropDownItems.OfType<ToolStripItem>());
                    // the ST editors insert their help entry at index 2 of the last menu
                    Assert.True(((ToolStripMenuItem)main.MainMenuStrip.Items[main.MainMenuStrip.Items.Count - 1]).DropDownItems.Count >= 2);

                    main.Show();
                    // Lets the pending messages of Show be processed before Visible is checked.
                    Application.DoEvents();
                    Assert.True(main.IsMdiContainer && main.Visible);
                    main.Close();
                }
            }
            finally
            {
                // Cleared before the managers are finished, so later window loads in the same test
                // run do not see TestModule register anything.
                TestModule.Active = false;
                ConfigManager.DefaultUsr.FinishConfigManager();
                ConfigManager.ROM.FinishConfigManager();
            }
        }

        [Fact]
        public void ExitOptionProcessesTheCommandLineAndEnds()
        {
            // The executable path is quoted so that a base directory containing spaces stays one
            // argument. The project named after the separator is never created by the test, so the
            // run must end even though that file cannot be opened.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelleRa.exe") + "\" --quiet --exit -- no-such-project.xml");
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            using (Process run = Process.Start(psi))
            {
                // The read starts before the wait, so a full error pipe cannot stall the child
                // while the test waits for it to exit.
                System.Threading.Tasks.Task<string> err = run.StandardError.ReadToEndAsync();
                // Waits at most 60000 ms, or 60 s. On a timeout the process is killed so that no
                // run is left behind.
                bool ended = run.WaitForExit(60000);
                if (!ended) run.Kill();
                Assert.True(ended, "PelleRa --exit did not end");
                // The captured error output becomes the failure message.
                Assert.True(run.ExitCode == 0, err.Result);
            }
        }

        [Fact]
        public void CrashDumpListsVersionsAndSettings()
        {
            // The dump is written to memory so the text can be read back without a file.
            MemoryStream mem = new MemoryStream();
            StreamWriter wh = new StreamWriter(mem);
            Type program = typeof(MDIForm).Assembly.GetType("PelleRa.Program");
            // Both dump writers are private static methods of Program, found by name and invoked
            // with a null target. The inner exception is wrapped so the check on "inner" shows the
            // dump walks into inner exceptions.
            program.GetMethod("DumpException", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { wh, new InvalidOperationException("outer", new ArgumentException("inner")) });
            program.GetMethod("DumpConfiguration", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { wh });
            // StreamWriter buffers its output, so without Flush the memory stream could hold only
            // part of the dump.
            wh.Flush();
            string text = System.Text.Encoding.UTF8.GetString(mem.ToArray());
            Assert.Contains("Handled Message: inner", text);
            // The configuration dump includes the program's compilation sign and, on the next
            // check, the ST compiler version prefix.
            Assert.Contains("Running PelleRa compilation sign: '16:28 01-Sep-2016'", text);
            Assert.Contains("ST Compiler version: '0.4.", text);
            Assert.Contains("End of Dump configuration", text);
        }
    }
}
