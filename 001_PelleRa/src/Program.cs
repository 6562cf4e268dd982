/*
 * Starts the Windows Forms application: it initializes the ROM and user configuration managers,
 * reads command-line flags, drives a splash screen while the main form is built and modules load,
 * runs the main form, then finalizes both managers. Two registered handlers and
 * WndProcExcetpionHandler each append a time-stamped dump of the exception chain and the current
 * configuration next to the executable. Static helpers join paths, compare dotted version strings
 * and print an HTML file through a hidden WebBrowser. The static fields carry the main form, the
 * startup flags and the printing state between these methods.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Security.Permissions;
using PelleRa;
using PelleRa.SADlg;

 
namespace PelleRa 
{
    static class Program
    {
        #region Global Constants

        /// <summary>
        /// Created in Main after the arguments are read, and used later by FinishLoading; it stays
        /// null until then.
        /// </summary>
        public static MDIForm MainForm = null;

        public static PelleRaConfig ConfigForm = null;

        /// <summary>
        /// Set by --exit, --set-save-exit or --resetconfig. When true, no splash screen appears and
        /// Application.Run is skipped, but the configuration managers are still finalized.
        /// </summary>
        public static bool ApplicationExitFlag = false;

        /// <summary>
        /// Set by --quiet. It suppresses every splash screen call but still lets the main form run.
        /// </summary>
        public static bool ApplicationHideSplashScreen = false;

        public static string ReqWMVerConf = "2.5.0"; 

        /// <summary>
        /// These three values are written into every crash dump by DumpConfiguration.
        /// </summary>
        public static string BuildVersion { get { return SADlg.ApplicationVersion.BuildVersion; } }
        public static string PhysBuildVersion { get { return SADlg.ApplicationVersion.PhysBuildVersion; } }
        public static string BuildDateTime { get { return Properties.Resources.CompileDate; } }

        #endregion 

        #region Data Members

        /// <summary>
        /// A one-character string, because MakeFileName checks it with EndsWith.
        /// </summary>
        private static readonly string PathDelimiter = new string(Path.DirectorySeparatorChar, 1);

        /// <summary>
        /// The two exception handler delegates are kept in public fields rather than passed inline.
        /// </summary>
        public static ThreadExceptionEventHandler unchexc = null;

        public static UnhandledExceptionEventHandler ueehexc = null;

        /* Printing Support */

        private static WebBrowser PrinterBrowser = null;

        /// <summary>
        /// Holds the HTML file path from when PrintHTMLDocument starts navigation until the
        /// completion handler deletes the file. A non-empty value is what BusyPrinting reports as
        /// busy.
        /// </summary>
        private static string PrinterFile;

        /// <summary>
        /// Read by the completion handler to choose between the print dialog and direct printing.
        /// </summary>
        private static bool ShowSelectPrinterDialog;

        /// <summary>
        /// Created in Main after argument parsing and used for every splash screen call, including
        /// the close in FinishLoading.
        /// </summary>
        public static AboutBoxInstancer AboutInstancer_instance = null;

        #endregion

        #region Main

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        [SecurityPermissionAttribute(SecurityAction.Demand, ControlAppDomain = true)]
        static void Main(string[] args)
        {
            // Both flags are reset before the arguments are parsed, since parsing only ever sets
            // them to true.
            ApplicationExitFlag = false;

            ApplicationHideSplashScreen = false;            

            Application.EnableVisualStyles();

            Application.SetCompatibleTextRenderingDefault(false);

            List<String> file_args = new List<string>();

            // Handlers are registered before any configuration work, so failures during
            // initialization are also dumped.
            unchexc = new ThreadExceptionEventHandler(PelleRaThreadExceptionHandler);
            Application.ThreadException += unchexc;
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);

            ueehexc = new UnhandledExceptionEventHandler(MyAllExceptionHandler);
            AppDomain.CurrentDomain.UnhandledException += ueehexc;

            bool MutexOwned;

            // MutexOwned reports whether this call was granted ownership. The mutex is held only
            // while configuration is initialized and the arguments are parsed, and the finally
            // block releases it even when the early return runs.
            using (Mutex Running = new Mutex(true, "PelleRa.RomCreator", out MutexOwned))
            {
                try
                {
                    // The ROM manager must initialize first, because the later error messages and
                    // reads use its friendly name and keys. If it fails, the method returns before
                    // anything else starts, and neither manager is finalized.
                    bool initif = PelleRa.SADlg.ConfigManager.ROM.InitializeConfigManager();

                    if (!initif)
                    {
                        MessageBox.Show("Cannot initialize ROMManager.\r\nApplication will terminate",
                            System.Reflection.Assembly.GetExecutingAssembly().CodeBase, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return;
                    }

                    // A failure of the user configuration manager only shows a warning; startup
                    // continues.
                    if (!PelleRa.SADlg.ConfigManager.DefaultUsr.InitializeConfigManager())
                    {
                        MessageBox.Show("Cannot initialize ConfigManager", PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConstFriendlyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
   
                    // Flags are matched exactly and case-sensitively. --quiet is the only
                    // recognized flag that is not forwarded. Every other non-empty argument,
                    // including --exit and "--" itself, goes into file_args and reaches the main
                    // form through StrParams.
                    if (args.Length > 0)
                    {
                        int i = 0;

                        string next_arg;

                        // After a "--" argument, --quiet, --exit, --set-save-exit and
                        // --resetconfig no longer act as flags and are passed on as plain
                        // arguments. --create-rom is checked before this and still acts as a flag.
                        bool quote_terminate = false;

                        for (; i < args.Length; ++i)
                        {
                            next_arg = args[i];

                            if (!string.IsNullOrEmpty(next_arg))
                            {
                                // --create-rom consumes the next argument. For "--create-rom x"
                                // the obsolete message appears and x is skipped. If nothing or an
                                // empty string follows, "No ROM file" is shown instead.
                                if (next_arg.Equals(@"--create-rom", StringComparison.Ordinal))
                                {
                                    ++i;

                                    if (i < args.Length)
                                    {
                                        next_arg = args[i];

                                        if (!string.IsNullOrEmpty(next_arg))
                                        {
                                            MessageBox.Show(@"Creating ROM file is obsolete. No modification has been made to filesystem.", PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConstFriendlyName, MessageBoxButtons.OK, MessageBoxIcon.Error);

                                            continue;
                                        }
                                    }

                                    MessageBox.Show(@"No ROM file", PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConstFriendlyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else if (next_arg.Equals(@"--quiet") && !quote_terminate)
                                {
                                    ApplicationHideSplashScreen = true;
                                }
                                else
                                {
                                    if (next_arg.Equals(@"--exit") && !quote_terminate)
                                    {
                                        ApplicationExitFlag = true;
                                    }
                                    else if (next_arg.Equals(@"--set-save-exit") && !quote_terminate)
                                    {
                                        ApplicationExitFlag = true;
                                    }
                                    else if (next_arg.Equals(@"--resetconfig") && !quote_terminate)
                                    {
                                        ApplicationExitFlag = true;
                                    }
                                    else if (next_arg.Equals(@"--", StringComparison.Ordinal))
                                    {
                                        quote_terminate = true;
                                    }

                                    file_args.Add(next_arg);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (MutexOwned)
                    {
                        Running.ReleaseMutex();
                    }
                    Running.Close();
                }
            }

            AboutInstancer_instance = new AboutBoxInstancer();

            /* Application Begin */

            if (!(ApplicationExitFlag || ApplicationHideSplashScreen))
            {
                AboutInstancer_instance.OpenSplashScreenWindow(
                    PelleRa.SADlg.ConfigManager.ROM.ReadConfigInt(@"INSTALL.Behaviour", 0),
                    PelleRa.SADlg.ConfigManager.DefaultUsr.ReadConfigInt(@"Global.UserLangUICode", 1033),
                    string.Format(@"Starting {1} v. {0} ...", 
                        PelleRa.SADlg.ApplicationVersion.PhysBuildVersion,
                        PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConstFriendlyName),
                    0);
            }

            MainForm = new MDIForm();

            // Runs after the main form is constructed and before the command line is handed to it.
            PelleRa.SADlg.GlobalDataSources.UpdateTargetList();

            if (!(ApplicationExitFlag ||
                ApplicationHideSplashScreen))
            {
                // From here on the splash text comes from PelleRaShared, read through
                // PelleRaShared.Culture.LCID, rather than from the literal English string used
                // when the window opened.
                AboutInstancer_instance.ReplaceSplashScreenContent(
                    PelleRa.SADlg.ConfigManager.ROM.ReadConfigInt(@"INSTALL.Behaviour", 0),
                    PelleRaShared.Culture.LCID,
                    String.Format(PelleRaShared.Startup_001,
                                        PelleRa.SADlg.ApplicationVersion.PhysBuildVersion,
                                        PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConstFriendlyName),
                                    1000);
            }

            // StrParams must be set before ApplicationLoadCommandLine runs, because that call
            // follows directly.
            MainForm.StrParams = file_args.ToArray();

            if (!(ApplicationExitFlag ||
                ApplicationHideSplashScreen))
            {
                AboutInstancer_instance.ProgressSplashScreenWindow(PelleRaShared.Startup_002, 2000);
            }

            MainForm.ApplicationLoadCommandLine();

            // With an exit flag the command line has already been processed, so external modules
            // are never loaded and the form is never shown.
            if (!ApplicationExitFlag)
            {
                if (!ApplicationHideSplashScreen)
                {
                    AboutInstancer_instance.ProgressSplashScreenWindow(PelleRaShared.Startup_003, 9000);
                }

                MainForm.LoadExternalModules();

                if (!ApplicationHideSplashScreen)
                {
                    AboutInstancer_instance.ProgressSplashScreenWindow(String.Format(PelleRaShared.Startup_004, PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConstFriendlyName), 10000);
                }

                Application.Run(MainForm);
            }

            /* Application End */

            if (!PelleRa.SADlg.ConfigManager.DefaultUsr.FinishConfigManager())
            {
                MessageBox.Show("Cannot finalize ConfigManager.\r\nProbably some settings were not commited.\r\n\r\n" + PelleRa.SADlg.ConfigManager.DefaultUsr.ReportUnsavedChanges(),
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConstFriendlyName,
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
            }

            if (!PelleRa.SADlg.ConfigManager.ROM.FinishConfigManager())
            {
                MessageBox.Show("Cannot finalize ROMManager", PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConstFriendlyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void PelleRaThreadExceptionHandler(object sender, ThreadExceptionEventArgs e)
        {
            DateTime tick = DateTime.Now;
            // ChangeExtension swaps the executable's extension for a time stamp. A program at
            // "D:\x\PelleRa.exe" writes "D:\x\PelleRa.<yyyyMMdd>_<HHmmss>.dump.txt" next to it, so the
            // directory must be writable. The file is opened for appending, so dumps within the
            // same second go into one file.
            string fileName = Path.ChangeExtension(
                    Application.ExecutablePath,
                    string.Format(@"{0:D04}{1:D02}{2:D02}_{3:D02}{4:D02}{5:D02}.dump.txt", tick.Year, tick.Month, tick.Day, tick.Hour, tick.Minute, tick.Second));

            // Opened for appending, so a dump written in the same second adds to the same file
            // instead of replacing it.
            StreamWriter wh = new StreamWriter(fileName, true, System.Text.Encoding.Default);

            wh.WriteLine("PelleRaThreadExceptionHandler -- dump @ {0} {1}", tick.ToLongDateString(), tick.ToLongTimeString());
            wh.WriteLine("----------------------------------------------------------------");

            // The exception chain is written before the configuration, so the dump keeps the
            // exception even if reading the configuration goes wrong.
            DumpException(wh, e.Exception);

            DumpConfiguration(wh);

            wh.Flush();
            wh.Close();
        }

        private static void DumpConfiguration(StreamWriter wh)
        {
            // Lists every public property of the settings object by reflection. A getter that
            // throws is ignored, and a property whose value is null is left out of the dump.
            PelleRa.Properties.Settings cdflt = PelleRa.Properties.Settings.Default;
            Type cdflttype = cdflt.GetType();

            PropertyInfo[] cdfltproperties = cdflttype.GetProperties();

            wh.WriteLine(@"PelleRa started from directory: '{0}'", AppDomain.CurrentDomain.BaseDirectory);

            wh.WriteLine(@"Running PelleRa version: '{0}'", BuildVersion);

            wh.WriteLine(@"Running PelleRa compilation number: '{0}'", PhysBuildVersion);

            wh.WriteLine(@"Running PelleRa compilation sign: '{0}'", BuildDateTime);

            wh.WriteLine(@"ST Compiler version: '{0}.{1}.{2}.{3}'",
                ((PelleRa.STComp05.STParser.CompilerVersion >> 24) & 0x00FF),
                ((PelleRa.STComp05.STParser.CompilerVersion >> 16) & 0x00FF),
                ((PelleRa.STComp05.STParser.CompilerVersion >> 8) & 0x00FF),
                (PelleRa.STComp05.STParser.CompilerVersion & 0x00FF));

            wh.WriteLine(@"--------- Current 'PelleRa.Properties.Settings' configuration settings -------------");

            object value;

            foreach (PropertyInfo propertyinfo in cdfltproperties)
            {
                value = null;

                try
                {
                    value = cdflttype.InvokeMember(propertyinfo.Name, BindingFlags.GetProperty, null, cdflt, null);
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (value != null)
                    {
                        wh.WriteLine(@"Setting name: '{0}'; Setting type: '{1}'; Setting value: '{2}'",
                            propertyinfo.Name,
                            propertyinfo.PropertyType.Name,
                            value);
                    }
                }
            }

            wh.WriteLine(@"--------- Current 'PelleRa.SADlg.ConfigManager.DefaultUsr' settings -------------");

            // Each manager is checked for initialization before its keys are listed, because a
            // crash can happen before or after either manager is set up. Every key is read back as
            // a string with an empty default.
            if (PelleRa.SADlg.ConfigManager.CheckInitedDefaultUsr())
            {
                wh.WriteLine(@"'SADlg.ConfigManager.fCfgUsrInstance' inited {0} time(s).",
                    PelleRa.SADlg.ConfigManager.DefaultUsr.GetInitedCount());

                foreach (String keyname in PelleRa.SADlg.ConfigManager.DefaultUsr.EnumConfigKeyNames())
                {
                    wh.WriteLine(@"Key setting name: '{0}'; Key setting type: 'SADlg.ConfigManager.User'; Setting value: '{1}'",
                        keyname,
                        PelleRa.SADlg.ConfigManager.DefaultUsr.ReadConfigString(keyname, string.Empty));
                }
            }
            else
            {
                wh.WriteLine(@"No 'SADlg.ConfigManager.fCfgUsrInstance' inited.");
            }

            wh.WriteLine(@"--------- ROM Table -------------");

            if (PelleRa.SADlg.ConfigManager.CheckInitedDefaultROM())
            {
                wh.WriteLine(@"'SADlg.ConfigManager.fCfgROMInstance' inited {0} time(s).", PelleRa.SADlg.ConfigManager.ROM.GetInitedCount());

                foreach (String keyname in PelleRa.SADlg.ConfigManager.ROM.EnumConfigKeyNames())
                {
                    wh.WriteLine(@"ROM key name: '{0}'; ROM key type: 'SADlg.ROM'; ROM key value: '{1}'",
                        keyname,
                        PelleRa.SADlg.ConfigManager.ROM.ReadConfigString(keyname, string.Empty));
                }
            }
            else
            {
                wh.WriteLine(@"No 'SADlg.ConfigManager.fCfgROMInstance' inited.");
            }

            wh.WriteLine(@"--------------- System Information --------------");

            // The LCID is printed as four hexadecimal digits; 1033 appears as 0x0409.
            wh.WriteLine(@"Thread culture: dn={0}; en={1}; ui=0x{2:X04};",
                System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName,
                System.Threading.Thread.CurrentThread.CurrentCulture.EnglishName,
                System.Threading.Thread.CurrentThread.CurrentCulture.LCID);

            wh.WriteLine(@"----------- End of Dump configuration -----------");
        }

        private static void MyAllExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // The exception object is not always an Exception. In that case e is null, and
            // DumpException writes its null placeholders.
            Exception e = args.ExceptionObject as Exception;

            DateTime tick = DateTime.Now;
            // The file name follows the same time-stamp rule as the thread exception handler, so
            // dumps from different handlers within one second share a file.
            string fileName = Path.ChangeExtension(
                    Application.ExecutablePath,
                    string.Format(@"{0:D04}{1:D02}{2:D02}_{3:D02}{4:D02}{5:D02}.dump.txt", tick.Year, tick.Month, tick.Day, tick.Hour, tick.Minute, tick.Second));

            StreamWriter wh = new StreamWriter(fileName, true, System.Text.Encoding.Default);
            wh.WriteLine("AppDomain.CurrentDomain.PelleRaAllExceptionHanlder -- dump @ {0} {1}", tick.ToLongDateString(), tick.ToLongTimeString());
            wh.WriteLine("----------------------------------------------------------------");

            DumpException(wh, e);

            DumpConfiguration(wh);

            wh.Flush();
            wh.Close();
        }

        /// <summary>
        /// Called from outside this class with an exception that was already caught. It writes the
        /// same dump format, with its own name in the header.
        /// </summary>
        internal static void WndProcExcetpionHandler(Exception e)
        {
            DateTime tick = DateTime.Now;
            string fileName = Path.ChangeExtension(
                    Application.ExecutablePath,
                    string.Format(@"{0:D04}{1:D02}{2:D02}_{3:D02}{4:D02}{5:D02}.dump.txt", tick.Year, tick.Month, tick.Day, tick.Hour, tick.Minute, tick.Second));

            StreamWriter wh = new StreamWriter(fileName, true, System.Text.Encoding.Default);
            wh.WriteLine("PelleRa.Program.WndProcExcetpionHandler -- dump @ {0} {1}", tick.ToLongDateString(), tick.ToLongTimeString());
            wh.WriteLine("----------------------------------------------------------------");

            DumpException(wh, e);

            DumpConfiguration(wh);

            wh.Flush();
            wh.Close();
        }

        /// <summary>
        /// Writes the type, message, source and stack trace, each with a placeholder when null. It
        /// then recurses into InnerException, enclosing each nested dump in arrow markers, so a
        /// chain of three exceptions produces three nested blocks. Recursion ends at the first null
        /// inner exception.
        /// </summary>
        internal static void DumpException(TextWriter fswr, Exception e_Exception)
        {
            fswr.WriteLine(@"Handled Exception: {0}", e_Exception == null ? "null" : e_Exception.GetType().FullName);
            fswr.WriteLine(@"Handled Message: {0}", e_Exception == null ? "exception - null" : e_Exception.Message);
            fswr.WriteLine(@"Handled Source: {0}", e_Exception == null ? "excetpion - null" : e_Exception.Source);
            fswr.WriteLine(@"Stack trace: {0}", e_Exception == null ? "exeption - null" : e_Exception.StackTrace == null ? "stacktrace - null" : e_Exception.StackTrace);
            fswr.WriteLine(@"<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-");

            if (e_Exception != null)
            {
                if (e_Exception.InnerException == null)
                {
                    fswr.WriteLine(@"Inner exception: null");
                }
                else
                {
                    fswr.WriteLine(@"Inner excption dump: ->->->->->->->->->->->->->->->->->");

                    DumpException(fswr, e_Exception.InnerException);

                    fswr.WriteLine(@"Inner excption dump: <-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-<-");
                }
            }

            fswr.WriteLine(@"<-<-<-<-<-<-<-<-<-<End of exception dump<-<-<-<-<-<-<-<-<-<-<-<-");
        }

        /// <summary>
        /// Joins a directory and a file name with exactly one separator. For "C:\out" and "a.txt"
        /// it adds a separator; for "C:\out\" it does not; both give "C:\out\a.txt".
        /// </summary>
        public static string MakeFileName(string Directory, string FileName)
        {
            StringBuilder file = new StringBuilder(Directory);

            if (!Directory.EndsWith(PathDelimiter))
            {
                file.Append(Path.DirectorySeparatorChar);
            }

            file.Append(FileName);

            return file.ToString();
        }

        public static Int32 CompareVersions(string s1, string s2)
        {
            //  Differs from string.CompareOrdinance() in the way the compare is performed part by part. Assumes only digits to be in the strings ("s1" and "s2").
            //  The return values: -1 if s1 > s2; 0 if s1 == s2; 1 if s1 < s2;
            string[] vers1arr = s1.Trim().Split(new Char[] { '.' });
            // Splitting on '.' keeps empty parts, such as the middle of "1..2". The loop skips
            // these separately for each side.
            string[] vers2arr = s2.Trim().Split(new Char[] { '.' });

            Int32 retval = 0;

            // The loop stops at the first differing part or when either array runs out. Extra
            // trailing parts are therefore ignored: "1.2" and "1.2.5" compare as 0.
            for (int s1_i = 0, s2_i = 0; (retval == 0) && ((s1_i < vers1arr.Length) && (s2_i < vers2arr.Length)); )
            {
                if ((vers1arr[s1_i] == null) || (vers1arr[s1_i].Length == 0))
                {
                    ++s1_i;
                    continue;
                }

                if ((vers2arr[s2_i] == null) || (vers2arr[s2_i].Length == 0))
                {
                    ++s2_i;
                    continue;
                }

                Int32 val1;
          
                // A part that is not a number counts as 0, so "1.x" equals "1.0".
                if (!Int32.TryParse(vers1arr[s1_i], out val1))
                {
                    val1 = 0;
                }

                Int32 val2;

                if (!Int32.TryParse(vers2arr[s2_i], out val2))
                {
                    val2 = 0;
                }

                // For "1.10" against "1.9", the first parts tie at 1. The second parts give 10 >
                // 9, so the result is -1, meaning s1 is greater.
                if (val1 > val2)
                {
                    retval = -1;
                }
                else if (val2 > val1)
                {
                    retval = 1;
                }
                else
                {
                    retval = 0; // Track on
                }

                ++s1_i;
                ++s2_i;
            }

            return retval;
        }

        public static bool PrintHTMLDocument(String FileName, bool ShowSelectPrnDialog)
        {
            // The browser is created once and kept. The completion handler is attached only then,
            // so repeated calls never subscribe it twice.
            if (PrinterBrowser == null)
            {
                PrinterBrowser = new System.Windows.Forms.WebBrowser();

                PrinterBrowser.DocumentCompleted +=
                    new WebBrowserDocumentCompletedEventHandler(PrintingDocumentHandler);
            }

            // Only one print job at a time. While an earlier file is still waiting for its
            // completion handler, the call returns false and nothing is navigated.
            if (BusyPrinting()) return false;

            PrinterFile = FileName;

            PrinterBrowser.Navigate("file://" + FileName.Replace(':', '|'));

            ShowSelectPrinterDialog = ShowSelectPrnDialog;

            // True means only that navigation started. The printing itself, and the deletion of
            // the file, happen later in the completion handler.
            return true;
        }

        /// <summary>
        /// Runs when the browser finishes loading the file. It prints with or without the printer
        /// dialog, then deletes the file. The caller hands over ownership of the file and must not
        /// expect it to remain after printing.
        /// </summary>
        private static void PrintingDocumentHandler(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (ShowSelectPrinterDialog)
            {
                ((WebBrowser)sender).ShowPrintDialog();
            }
            else
            {
                ((WebBrowser)sender).Print();
            }

            System.IO.File.Delete(PrinterFile);

            // Clearing the path makes BusyPrinting false again, so the next PrintHTMLDocument call
            // is accepted.
            PrinterFile = null;
        }

        public static bool BusyPrinting()
        {
            // An empty string counts as not busy, the same as null.
            return ((PrinterFile != null) && (PrinterFile.Length > 0));
        }

        public static void FinishLoading()
        {  
            // Waits half a second before the splash screen is closed.
            System.Threading.Thread.Sleep(500);

            // The close request is marshaled onto the main form's thread only when the caller is
            // on another thread. A call made on the UI thread does not reach ClosSplashScreen
            // here.
            if (MainForm.InvokeRequired)
                MainForm.Invoke(new EmptyNotifcation(MainForm.ClosSplashScreen));
        }
        #endregion
    }
}
