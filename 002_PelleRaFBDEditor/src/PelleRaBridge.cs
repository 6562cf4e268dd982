/*
 * Plugin entry point that hooks the FBD editor into the host main window. InstallModule stores the
 * window, starts the user configuration store and registers the editor description and a Tools
 * menu item. Only then does it connect the menu click to the configuration dialog; the first
 * failure returns false. RemoveModule unregisters both items and closes the configuration store,
 * reporting each failure but returning true. The editor description and the menu item are static
 * and created once, so the objects unregistered are the ones that were registered. SetModuleLCID
 * switches the resource and thread cultures. The configuration dialog loads and saves two line
 * colours in the user configuration as invariant strings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using PelleRa.Public;

namespace PelleRa.FBDEditor {
    /// <summary>
    /// Bridge class provides support for module PelleRa.FBDEditor
    /// </summary>
    public class PelleRaBridge : ICPDevModuleInterface {
        /// <summary>
        /// Shared by every bridge instance and created lazily by GetCompilerInstance.
        /// </summary>
        static PelleRaLangEditorCompiler compilerDescription = null;

        /// <summary>
        /// Returns instance of PelleRaLangEditorCompiler for this module (created once, so RemoveModule
        /// unregisters the object InstallModule registered).
        /// </summary>
        public static PelleRaLangEditorCompiler GetCompilerInstance() {
            if (compilerDescription == null) {
                compilerDescription = new PelleRaLangEditorCompiler();
                // The compiler and editor types both come from this assembly, so the two module
                // names are the same.
                compilerDescription.CompilerAssemblyClassName = typeof(FBDWrapper).FullName;
                compilerDescription.CompilerAssemblyModuleName = typeof(FBDWrapper).Assembly.GetName().Name;
                compilerDescription.PelleRaEditorGUID = "FBDEditor.1";
                compilerDescription.DisplayName = Resources.Strings.FBDEditor;
                compilerDescription.EditorAssemblyClassName = typeof(Forms.FormFBDDiagram).FullName;
                compilerDescription.EditorAssemblyModuleName = compilerDescription.CompilerAssemblyModuleName;
                compilerDescription.SupportedLanguageID = DiagramEditor.FBD;
            }
            return compilerDescription;
        }

        /// <summary>
        /// Master window of application, available for plugins
        /// </summary>
        public static ICPDevAppMainWindow MDIParent { get; private set; }

        /// <summary>
        /// Returns the active MDI child window if it holds an FBD diagram, otherwise null.
        /// </summary>
        public static Forms.FormFBDDiagram GetActiveFormWithFBDDiagram() {
            // Returns null when the active child is not an FBD window. The catch also covers a
            // missing main window, such as before InstallModule has run.
            try {
                return MDIParent.GetMainForm().ActiveMdiChild as Forms.FormFBDDiagram;
            } catch {
                return null;
            }
        }

        static UserMenuItem fMenuConfig = null;

        #region ICPDevModuleInterface Members

        public bool InstallModule(ICPDevAppMainWindow moduleMaster) {
            // Stored before any check, so it stays set even if installation later fails.
            MDIParent = moduleMaster;

            // A failed configuration start returns false without a message.
            if (!SADlg.ConfigManager.DefaultUsr.InitializeConfigManager())
                return false;

            if (!moduleMaster.RegisterEditor(GetCompilerInstance())) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "[FBDEditor] Editor registration failed"));
                return false;
            }
            UserMenuItem menuConfig = GetMenuInstance();
            if (!moduleMaster.RegisterToolsMenuItem(menuConfig)) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "Menu registration failed"));
                return false;
            }
            // Attached only after both registrations succeed.
            menuConfig.OnClick += ShowConfigWindow;
            return true;
        }

        public bool RemoveModule(ICPDevAppMainWindow moduleMaster) {
            // Uses the field directly; each step reports its own failure and the remaining steps
            // still run.
            if (!moduleMaster.UnRegisterEditor(compilerDescription)) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "[FBDEditor] Editor unregistration failed"));
            }
            if (!moduleMaster.UnregisterToolsMenuItem(GetMenuInstance())) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "Menu unregistration failed"));
            }
            if (!SADlg.ConfigManager.DefaultUsr.FinishConfigManager()) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "[FBDEditor] Closing ConfigManager for user failed"));
            }
            return true;
        }

        public void GetModuleInfo(ref ModuleInfoData moduleInfo) {
            moduleInfo.ModuleName = "PelleRa.FBDEditor";
            moduleInfo.ModuleDescription = "Support for creating and modifying FBD diagrams.";
            moduleInfo.ModuleCopyright = "© 2015-2022 Example Lab";
            moduleInfo.ModuleVersion = "0.4.6.0";
        }

        public void SetModuleLCID(int requestedLCID) {
            try {
                // An unknown LCID throws ArgumentException here, which leaves every culture
                // unchanged.
                Resources.Strings.Culture = CultureInfo.GetCultureInfo(requestedLCID);
                // The display name is read again so that it follows the new resource culture.
                GetCompilerInstance().DisplayName = Resources.Strings.FBDEditor;
                Thread.CurrentThread.CurrentCulture = new CultureInfo(requestedLCID);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(requestedLCID);
                // The shared graphic editor resources follow the same culture.
                GraphicEditor.Resources.Strings.Culture = Resources.Strings.Culture;
            } catch (ArgumentException ex) {
                MessageBox.Show(String.Format("Load language error.\nProbably not supported language code.\nSystem error: \"{0}\"", ex.Message),
                        "PelleRa.FBDEditor", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion

        #region Menu declarations and handling functions

        public static UserMenuItem GetMenuInstance() {
            if (fMenuConfig == null) {
                fMenuConfig = new UserMenuItem();
                fMenuConfig.MenuHint = "Opens FBD editor configuration";
                fMenuConfig.MenuTitle = "FBD configuration";
            }
            return fMenuConfig;
        }

        /// <summary>
        /// Instance wrapper with the EventHandler signature, so it can be attached to the menu
        /// item's OnClick.
        /// </summary>
        public void ShowConfigWindow(object sender, EventArgs e) {
            ShowConfigWindowWork(sender, e);
        }

        /// <summary>
        /// Shows the user configuration window. The colours are kept as colour names/"R, G, B" strings,
        /// the form in which FBDLine reads them.
        /// </summary>
        public static void ShowConfigWindowWork(object sender, EventArgs e) {
            FormFBDProperties frmFBDProp = new FormFBDProperties();
            ColorConverter converter = new ColorConverter();
            // The form's current colour serves as the fallback when the key is missing, so a first
            // run keeps the defaults.
            frmFBDProp.prop.lineBoolTrueColor = (Color)converter.ConvertFromInvariantString(SADlg.ConfigManager.DefaultUsr.ReadConfigString("PelleRa.FBDEditor.1.LineBoolTrueColor", converter.ConvertToInvariantString(frmFBDProp.prop.lineBoolTrueColor)));
            frmFBDProp.prop.lineBoolFalseColor = (Color)converter.ConvertFromInvariantString(SADlg.ConfigManager.DefaultUsr.ReadConfigString("PelleRa.FBDEditor.1.LineBoolFalseColor", converter.ConvertToInvariantString(frmFBDProp.prop.lineBoolFalseColor)));
            frmFBDProp.ShowDialog();
            // The colours are written after the dialog closes. A failed commit discards the cached
            // writes and, on Retry, writes and commits them again.
            bool stChanged;
            do {
                SADlg.ConfigManager.DefaultUsr.WriteConfigString("PelleRa.FBDEditor.1.LineBoolTrueColor", converter.ConvertToInvariantString(frmFBDProp.prop.lineBoolTrueColor));
                SADlg.ConfigManager.DefaultUsr.WriteConfigString("PelleRa.FBDEditor.1.LineBoolFalseColor", converter.ConvertToInvariantString(frmFBDProp.prop.lineBoolFalseColor));
                stChanged = SADlg.ConfigManager.DefaultUsr.CommitCachedChanges();
                if (!stChanged)
                    SADlg.ConfigManager.DefaultUsr.AbortCachedChanges();
            } while (!stChanged && MessageBox.Show("Saving FBD editor configuration failed.", "PelleRa.FBDEditor",
                MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
            // ShowDialog does not dispose the form, so it is disposed here.
            frmFBDProp.Dispose();
        }

        #endregion
    }

    /// <summary>
    /// Editor language code passed to FormDiagram (SupportedLanguage.slIEC_FBD).
    /// </summary>
    public static class DiagramEditor {
        /// <summary>
        /// Cast once to int for SupportedLanguageID.
        /// </summary>
        public const int FBD = (int)SupportedLanguage.slIEC_FBD;
    }
}
