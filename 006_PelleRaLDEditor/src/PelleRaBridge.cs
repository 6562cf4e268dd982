/*
 * Plugs the LD editor into the host application through ICPDevModuleInterface. Installation keeps
 * the host window in a static property, initializes the per-user configuration store, registers a
 * lazily built compiler and editor descriptor plus a Tools menu item, and hooks that item to a
 * dialog that edits the two line colours; removal unregisters both and closes the configuration
 * store. Static singletons hold the descriptor and the menu item, so the objects unregistered are
 * the same ones that were registered. The property forms reach the active LD diagram through
 * GetActiveFormWithLDDiagram, which depends on InstallModule having set the host.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using PelleRa.Public;

namespace PelleRa.LDEditor {
    /// <summary>
    /// Bridge class provides support for module PelleRa.LDEditor
    /// </summary>
    public class PelleRaBridge : ICPDevModuleInterface {
        /// <summary>
        /// Instance of compiler description - allow to register compiler
        /// </summary>
        static PelleRaLangEditorCompiler compilerDescription = null;
        /// <summary>
        /// Returns instance of PelleRaLangEditorCompiler for this module.
        /// </summary>
        public static PelleRaLangEditorCompiler GetCompilerInstance() {
            // Built once on the first call and reused afterwards, which is why SetModuleLCID only
            // needs to refresh DisplayName.
            if (compilerDescription == null) {
                //Initialise instance
                compilerDescription = new PelleRaLangEditorCompiler();
                //Assign basic parameters
                compilerDescription.CompilerAssemblyClassName = typeof(LDWrapper).FullName;
                // Assembly short name, without version or culture.
                compilerDescription.CompilerAssemblyModuleName = typeof(LDWrapper).Assembly.GetName().Name;
                compilerDescription.PelleRaEditorGUID = "LDEditor.1";
                compilerDescription.DisplayName = Resources.Strings.LDEditor;
                compilerDescription.EditorAssemblyClassName = typeof(Forms.FormLDDiagram).FullName;
                compilerDescription.EditorAssemblyModuleName = compilerDescription.CompilerAssemblyModuleName;
                compilerDescription.SupportedLanguageID = 6;
            }
            //Return instance
            return compilerDescription;
        }

        /// <summary>
        /// Master window of application, available for plugins
        /// </summary>
        public static ICPDevAppMainWindow MDIParent { get; private set; }

        /// <summary>
        /// Returns the active MDI child window if it holds an LD diagram, otherwise null.
        /// </summary>
        public static Forms.FormLDDiagram GetActiveFormWithLDDiagram() {
            // Any failure, such as MDIParent not being set before InstallModule, yields null, as
            // does an active child that isn't an LD diagram or having no active child; the
            // property forms skip redrawing on null.
            try {
                return MDIParent.GetMainForm().ActiveMdiChild as Forms.FormLDDiagram;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Returns instance of the menu configuration in application's menu
        /// </summary>
        static UserMenuItem fMenuConfig = null;

        #region ICPDevModuleInterface Members

        public bool InstallModule(ICPDevAppMainWindow moduleMaster) {
            MDIParent = moduleMaster;

            // The configuration store is initialized first because the menu handler reads and
            // writes it; if this fails, nothing is registered.
            if (!SADlg.ConfigManager.DefaultUsr.InitializeConfigManager())
                return false;

            // The editor is registered before the menu, so when menu registration fails below,
            // false is returned with the editor still registered.
            if(!moduleMaster.RegisterEditor(GetCompilerInstance())) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "[LDEditor] Editor registration failed"));
                return false;

            } 
            UserMenuItem menuConfig = GetMenuInstance();
            if (!moduleMaster.RegisterToolsMenuItem(menuConfig)) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "Menu registration failed"));
                return false;
            }
            //Assigning event on click menu
            menuConfig.OnClick += ShowConfigWindow;
            return true;
        }

        public bool RemoveModule(ICPDevAppMainWindow moduleMaster) {
            // Failures are only reported and removal goes on, so every step is attempted and the
            // method returns true in all cases.
            if (!moduleMaster.UnRegisterEditor(compilerDescription)) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "[LDEditor] Editor unregistration failed"));
            }
            // GetMenuInstance hands back the same static item that was registered, or a fresh one
            // if none exists yet.
            if (!moduleMaster.UnregisterToolsMenuItem(GetMenuInstance())) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "Menu unregistration failed"));
            }
            if (!SADlg.ConfigManager.DefaultUsr.FinishConfigManager()) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "[LDEditor] Closing ConfigManager for user failed"));
            }
            return true;
        }

        public void GetModuleInfo(ref ModuleInfoData moduleInfo) {
            //Firstly public attributes
            moduleInfo.ModuleName = "PelleRa.LDEditor";
            moduleInfo.ModuleDescription = "Support for creating and modifying LD diagrams.";
            moduleInfo.ModuleCopyright = "© 2015-2022 Example Lab";
            moduleInfo.ModuleVersion = "0.4.6.0";
        }

        public void SetModuleLCID(int requestedLCID) {
            // An unknown LCID makes CultureInfo throw ArgumentException (CultureNotFoundException
            // derives from it); since GetCultureInfo runs first, a bad code leaves every culture
            // unchanged and only the warning is shown.
            try {
                //Set resources
                Resources.Strings.Culture = CultureInfo.GetCultureInfo(requestedLCID);
                //Module name is localised
                GetCompilerInstance().DisplayName = Resources.Strings.LDEditor;
                //Set default culture fon new forms
                Thread.CurrentThread.CurrentCulture = new CultureInfo(requestedLCID);
                // Forms created later on this thread pick up the new UI culture when their
                // resource managers load localized resources.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(requestedLCID);
                //Also for GraphicEditor.dll
                GraphicEditor.Resources.Strings.Culture = Resources.Strings.Culture;
            } catch (ArgumentException ex) {
                MessageBox.Show(String.Format("Load language error.\nProbably not supported language code.\nSystem error: \"{0}\"", ex.Message),
                        "PelleRa.LDEditor", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion

        #region Menu declarations and handling functions

        /// <summary>
        /// Created once so that InstallModule and RemoveModule register and unregister the same
        /// object.
        /// </summary>
        public static UserMenuItem GetMenuInstance() {
            if (fMenuConfig == null) {
                fMenuConfig = new UserMenuItem();
                fMenuConfig.MenuHint = "Opens LD editor configuration";
                fMenuConfig.MenuTitle = "LD configuration";
            }
            return fMenuConfig;
        }

        /// <summary>
        /// Assigning a menu event to show window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ShowConfigWindow(object sender, EventArgs e) {
            // Instance handler so it can be attached to the menu item's OnClick in InstallModule;
            // the work itself is static.
            ShowConfigWindowWork(sender, e);
        }

        /// <summary>
        /// Event handler which shows the user configuration window.
        /// </summary>
        public static void ShowConfigWindowWork(object sender, EventArgs e) {
            // Colours are stored as ARGB ints and read with the dialog's current colours as
            // fallback, so a missing key keeps the colour the form was created with.
            FormLDProperties frmLDProp = new FormLDProperties();
            //Load configuration and display
            frmLDProp.prop.lineBoolTrueColor = Color.FromArgb(SADlg.ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.LDEditor.1.LineBoolTrueColor", frmLDProp.prop.lineBoolTrueColor.ToArgb()));
            frmLDProp.prop.lineBoolFalseColor = Color.FromArgb(SADlg.ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.LDEditor.1.LineBoolFalseColor", frmLDProp.prop.lineBoolFalseColor.ToArgb()));
            // The dialog result is not checked, so the colours are written back however the dialog
            // was closed.
            frmLDProp.ShowDialog();
            bool stChanged;
            // Repeats while the commit fails and the user chooses to retry, discarding the cached writes before each retry.
            do {
                //Save configuration
                SADlg.ConfigManager.DefaultUsr.WriteConfigInt("PelleRa.LDEditor.1.LineBoolTrueColor", frmLDProp.prop.lineBoolTrueColor.ToArgb());
                SADlg.ConfigManager.DefaultUsr.WriteConfigInt("PelleRa.LDEditor.1.LineBoolFalseColor", frmLDProp.prop.lineBoolFalseColor.ToArgb());
                // Writes stay in a cache until CommitCachedChanges; on failure the cache is
                // aborted so a retry rewrites both values from a clean state.
                stChanged = SADlg.ConfigManager.DefaultUsr.CommitCachedChanges();
                if (!stChanged)
                    SADlg.ConfigManager.DefaultUsr.AbortCachedChanges();
            } while (!stChanged && MessageBox.Show("Saving LD editor configuration failed.", "PelleRa.LDEditor",
                MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
            // Disposed explicitly, because a form shown with ShowDialog is not disposed when it
            // closes.
            frmLDProp.Dispose();
        }

        #endregion

    }
}
