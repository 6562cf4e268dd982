/*
 * Drives context help the way pressing F1 on a word would. Static settings point it at the chooser
 * and books under the output folder, and at a viewer executable under stubs; the tests read that
 * viewer's command line from a temp log file. F1 answers any modal dialog the call opens by using
 * a timer. Viewed takes the log and then empties it, so each test sees only its own viewer start.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PelleRa.HelpDispatcher;
using Xunit;

namespace PelleRa.Tests
{
    // Context help through the shipped chooser bin/help/HelpChooser.xml, PDF viewer = stubs/SumatraPDF.
    public class HelpDispatcherTests
    {
        /// <summary>
        /// One log file for the whole class, handed to the viewer through the environment variable
        /// set below.
        /// </summary>
        static readonly string Log = Path.GetTempFileName();

        /// <summary>
        /// Runs once before the first test, since all of these settings are static on PelleRaHelp.
        /// </summary>
        static HelpDispatcherTests()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            PelleRaHelp.FileHelpChooser = Path.Combine(bin, "help", "HelpChooser.xml");
            PelleRaHelp.HelpDirectoryRoot = Path.Combine(bin, "help");
            PelleRaHelp.UseSumatraPDFBrowser = 1;
            PelleRaHelp.SumatraExecutable = Path.GetFullPath(Path.Combine(bin, "..", "stubs", "SumatraPDF", "SumatraPDF"));
            PelleRaHelp.MDIParent = null; // no main window in these tests
            Environment.SetEnvironmentVariable("SUMATRA_STUB_LOG", Log);
        }

        // F1 on a word; onModal gets the modal window the call opens and has to close it.
        static bool F1(string word, Action<Form> onModal = null)
        {
            // A Windows Forms timer ticks on the UI thread, so it fires every 50 ms while the
            // modal dialog's message loop runs inside GotoContextHelp.
            var t = new System.Windows.Forms.Timer { Interval = 50 };
            t.Tick += (s, e) => {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal);
                // The timer is stopped before onModal runs, so the handler runs only once for the
                // dialog.
                if (f != null) { t.Stop(); onModal(f); }
            };
            // Without onModal no dialog is expected, and the timer is never started.
            if (onModal != null) t.Start();
            try { return PelleRaHelp.GotoContextHelp(word, StringComparison.CurrentCultureIgnoreCase, CultureInfo.InvariantCulture, "Help"); }
            finally { t.Dispose(); }
        }

        // The command line the stand-in viewer was started with.
        static string Viewed()
        {
            // Waits up to 50 times 100 ms, 5 seconds in all, for the viewer to write. The viewer
            // runs as a separate process, so its entry can arrive after GotoContextHelp has
            // returned.
            for (int i = 0; i < 50 && new FileInfo(Log).Length == 0; i++) Thread.Sleep(100);
            string s = File.ReadAllText(Log);
            // Emptied so that the next test's wait starts from an empty log.
            File.WriteAllText(Log, "");
            return s;
        }

        [Fact]
        public void OneEntryOpensItsBookAtItsPage()
        {
            Assert.True(F1("if"));
            Assert.Contains("-page 2 " + Path.Combine(PelleRaHelp.HelpDirectoryRoot, "en", "PelleRaST.pdf"), Viewed());
        }

        [Fact]
        public void SeveralEntriesOfferTheBooks()
        {
            string[] books = null;
            Assert.True(F1("FUNCTION_BLOCK", f => {
                var sb = (HelpDispatcherSelectBook)f;
                books = sb.listBox1.Items.Cast<string>().ToArray();
                // Index 1 is the second book listed, so the viewer should open the standard
                // library book at page 1.
                sb.listBox1.SelectedIndex = 1;
                sb.DialogResult = DialogResult.OK;
            }));
            Assert.Equal(new[] { "ST language reference", "Standard function blocks" }, books);
            Assert.Contains("-page 1 " + Path.Combine(PelleRaHelp.HelpDirectoryRoot, "en", "PelleRaStdLib.pdf"), Viewed());
        }

        [Fact]
        public void UnknownKeywordSaysSo()
        {
            string said = null;
            Assert.False(F1("NoSuchWord", f => {
                // the message box of Mono's Windows Forms keeps its text in msgbox_text
                said = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f) as string;
                f.Close();
            }));
            Assert.Equal(PelleRaHelp.DictionaryContextKeywordNotFound, said);
        }
    }
}
