/*
 * Connects the SFC editor to the host application. InstallModule stores the host window, starts
 * the user's config manager and registers one lazily built description that names FormSFC as both
 * editor and compiler class. RemoveModule unregisters that same object and closes the config
 * manager. SetModuleLCID switches the resource strings and the thread cultures, then refreshes the
 * description's display name. The static description field is shared by all of these, so
 * InstallModule has to run before RemoveModule.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using PelleRa.Public;

namespace PelleRa.SFCEditor {
    /// <summary>
    /// Bridge class provides support for module PelleRa.SFCEditor
    /// </summary>
    public class PelleRaBridge : ICPDevModuleInterface {
        /// <summary>
        /// Stays null until GetCompilerInstance first runs. RemoveModule reads this field directly
        /// rather than calling GetCompilerInstance, so it unregisters the object that InstallModule
        /// registered.
        /// </summary>
        static PelleRaLangEditorCompiler compilerDescription = null;

        /// <summary>
        /// Returns instance of PelleRaLangEditorCompiler for this module (created once, so RemoveModule
        /// unregisters the object InstallModule registered). The window itself translates the chart:
        /// StoreDataToMaster gives the item its ST (SetSTTextForObject), which the host compiles.
        /// </summary>
        public static PelleRaLangEditorCompiler GetCompilerInstance() {
            if (compilerDescription == null) {
                compilerDescription = new PelleRaLangEditorCompiler();
                compilerDescription.CompilerAssemblyClassName = typeof(FormSFC).FullName;
                compilerDescription.CompilerAssemblyModuleName = typeof(FormSFC).Assembly.GetName().Name;
                compilerDescription.PelleRaEditorGUID = "SFCEditor.1";
                compilerDescription.DisplayName = Resources.Strings.SFCeditor;
                compilerDescription.EditorAssemblyClassName = typeof(FormSFC).FullName;
                // The editor and compiler classes live in one assembly, so the module name is
                // reused.
                compilerDescription.EditorAssemblyModuleName = compilerDescription.CompilerAssemblyModuleName;
                compilerDescription.SupportedLanguageID = (int)SupportedLanguage.slIEC_SFC;
            }
            return compilerDescription;
        }

        /// <summary>
        /// Master window of application, available for plugins
        /// </summary>
        public static ICPDevAppMainWindow MDIParent { get; private set; }

        #region ICPDevModuleInterface Members

        public bool InstallModule(ICPDevAppMainWindow moduleMaster) {
            MDIParent = moduleMaster;

            // If the config manager cannot start, the method returns before the editor is
            // registered.
            if (!SADlg.ConfigManager.DefaultUsr.InitializeConfigManager())
                return false;

            if (!moduleMaster.RegisterEditor(GetCompilerInstance())) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "[SFCEditor] Editor registration failed"));
                return false;
            }
            return true;
        }

        public bool RemoveModule(ICPDevAppMainWindow moduleMaster) {
            // Failures here are only reported. Teardown continues, and the method returns true
            // either way.
            if (!moduleMaster.UnRegisterEditor(compilerDescription)) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "[SFCEditor] Editor unregistration failed"));
            }
            if (!SADlg.ConfigManager.DefaultUsr.FinishConfigManager()) {
                moduleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError,
                    "[SFCEditor] Closing ConfigManager for user failed"));
            }
            return true;
        }

        public void GetModuleInfo(ref ModuleInfoData moduleInfo) {
            moduleInfo.ModuleName = "PelleRa.SFCEditor";
            moduleInfo.ModuleDescription = "Support for creating and modifying SFC diagrams.";
            moduleInfo.ModuleCopyright = "© 2015-2022 Example Lab";
            moduleInfo.ModuleVersion = "0.4.6.0";
        }

        public void SetModuleLCID(int requestedLCID) {
            try {
                // An unknown LCID throws an ArgumentException from here or below, which the catch
                // handles. Steps before the failing one stay applied.
                Resources.Strings.Culture = CultureInfo.GetCultureInfo(requestedLCID);
                // The display name is read again after the culture changes, so the registered
                // description shows the new language.
                GetCompilerInstance().DisplayName = Resources.Strings.SFCeditor;
                // These settings affect only the calling thread.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(requestedLCID);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(requestedLCID);
            } catch (ArgumentException ex) {
                MessageBox.Show(String.Format("Load language error.\nProbably not supported language code.\nSystem error: \"{0}\"", ex.Message),
                        "PelleRa.SFCEditor", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion
    }
}
