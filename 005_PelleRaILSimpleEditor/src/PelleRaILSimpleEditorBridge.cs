using System;
using System.Globalization;
using System.Windows.Forms;
using System.Reflection;
using PelleRa.Public;

namespace PelleRa.ILSimpleEditor
{
    /// <summary>
    /// PelleRa editor module bridge
    /// </summary>
    public class PelleRaILSimpleEditorBridge : ICPDevModuleInterface
    {
        /// <summary> A copy of editor description </summary>
        private static PelleRaLangEditorCompiler CompilDesription = null;
        /// <summary>Saved copy of UserMenuItem</summary>
        private static UserMenuItem fMenuConfig = null;

        #region Class creation

        /// <summary>
        /// Class contructor
        /// </summary>
        public PelleRaILSimpleEditorBridge()
        {
        }

        #endregion Class creation

        #region  /* ***  Description and configuration  *** */

        /// <summary>
        /// Creates and fills the listbox item data
        /// </summary>
        public static PelleRaLangEditorCompiler GetCompilerInstance()
        {
            // Built once and cached in a static field, so every caller and every bridge instance
            // shares one description object; later changes such as the display name reach all
            // holders of it.
            if (CompilDesription == null)
            {
                CompilDesription = new PelleRaLangEditorCompiler();

                // The compiler and editor classes are located by name, so renaming or moving
                // ILWrapper or ILWindow must keep these strings in step through typeof rather than
                // literals.
                CompilDesription.CompilerAssemblyClassName  = typeof(ILWrapper).FullName;
                CompilDesription.CompilerAssemblyModuleName = typeof(ILWrapper).Assembly.GetName().Name;

                CompilDesription.PelleRaEditorGUID = "ILSimpleEditor.1";
                CompilDesription.DisplayName = ILSimpleRes.EditorName; // "IL simple editor";

                CompilDesription.EditorAssemblyClassName  = typeof(ILWindow).FullName;
                // Editor and compiler both live in the assembly that holds ILWrapper, so the
                // module name is taken from it for both.
                CompilDesription.EditorAssemblyModuleName = typeof(ILWrapper).Assembly.GetName().Name;

                CompilDesription.SupportedLanguageID = 3;
            }
            return CompilDesription;
        }
        
        /// <summary>
        /// Create menu item data
        /// </summary>
        /// <returns> Created item </returns>
        public static UserMenuItem GetMenuInstance()
        {
            // Cached like the editor description, so install, uninstall and language change all
            // work on the very same menu item.
            if (fMenuConfig == null)
            {
                fMenuConfig = new UserMenuItem();
                fMenuConfig.MenuHint  = ILSimpleRes.ILSimpleMenuHint; // "Instruction List text editor interface"
                fMenuConfig.MenuTitle = ILSimpleRes.ILSimpleMenuText; // "IL editor";
            }

            return fMenuConfig;
        }

        #endregion /* ***  Description and configuration  *** */

        #region  /* ***  Installer and uninstaller  *** */

        /// <summary>
        /// Installer function execute on application start
        /// </summary>
        /// <param name="ModuleMaster"> Application application </param>
        /// <returns> Installation status. False on install error. </returns>
        public bool InstallModule(ICPDevAppMainWindow ModuleMaster)
        {
            // Editor registration comes first; if it fails the menu is never registered and no
            // handler is attached.
            if (!ModuleMaster.RegisterEditor(GetCompilerInstance()))
            {
                ModuleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.Error, "Registration failed"));
                return false;
            }

            UserMenuItem newItem = GetMenuInstance();
            if (!ModuleMaster.RegisterToolsMenuItem(newItem))
            {
                ModuleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.Error, "Menu registration failed"));
                return false;
            }
            // Make the handler subscription
            newItem.OnClick += ShowConfigWindow;

            return true;
        }

        /// <summary>
        ///  Show program configuration
        /// </summary>
        public void ShowConfigWindow(object sender, EventArgs e)
        {
            MessageBox.Show("This is placeholder for configuration window", "IL editor");
        }

        /// <summary>
        /// Uninstaller
        /// </summary>
        /// <param name="ModuleMaster"> Appplication application </param>
        /// <returns> Installation status. False on install error. </returns>
        public bool RemoveModule(ICPDevAppMainWindow ModuleMaster)
        {
            // Uses the cached field directly, which stays null if GetCompilerInstance was never
            // called in this process.
            if (!ModuleMaster.UnRegisterEditor(CompilDesription))
            {
                ModuleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.Error, "Unregistration failed"));
            }

            if (!ModuleMaster.UnregisterToolsMenuItem(GetMenuInstance()))
            {
                ModuleMaster.ReportMessage(new MessageNotifier(MessageNotifier.mnType.Error, "Menu unregistration failed"));
            }

            // Failures are only reported as messages; removal still returns true so the host
            // continues.
            return true;
        }
        #endregion /* ***  Installer and uninstaller  *** */

        #region  /* ***  Language spec  *** */

        /// <summary>
        ///  Provides information about module
        /// </summary>
        /// <param name="ModuleInfo"> Reference to filled module info </param>
        public void GetModuleInfo(ref ModuleInfoData ModuleInfo)
        {
            ModuleInfo.ModuleName = "PelleRa.ILSimpleEditor";
            ModuleInfo.ModuleCopyright = "© 2010-2020 Sample Controls Group";
            ModuleInfo.ModuleVersion = "0.1.2.0";
            ModuleInfo.ModuleDescription = ILSimpleRes.ModuleEditorDescription;
        }

        /// <summary>
        /// Overwrite the binded LCID in module
        /// </summary>
        /// <param name="RequestedLCID">LCID for refresh</param>
        public void SetModuleLCID(int RequestedLCID) {
            try
            {
                // GetCultureInfo throws ArgumentException for an unknown LCID, which the catch
                // below turns into a warning and leaves the previous culture in place.
                ILSimpleRes.Culture = CultureInfo.GetCultureInfo(RequestedLCID);

                // The cached description is updated in place, so the host sees the new name
                // without re-registering.
                GetCompilerInstance().DisplayName = ILSimpleRes.EditorName;

                UserMenuItem mi = GetMenuInstance();
                // InsertedMenu is null until the host has placed the item, so only the stored
                // title and hint can be updated before that.
                if (mi.InsertedMenu != null)
                {
                    mi.InsertedMenu.Text = ILSimpleRes.ILSimpleMenuText;
                    mi.InsertedMenu.ToolTipText = ILSimpleRes.ILSimpleMenuHint;
                }
                // Stored texts are refreshed too, so a menu created later picks up the new
                // language.
                mi.MenuHint = ILSimpleRes.ILSimpleMenuHint;
                mi.MenuTitle = ILSimpleRes.ILSimpleMenuText;
            }
            catch (ArgumentException exc)
            {
                MessageBox.Show(string.Format("Load language error.\nProbably not supported language code.\nSystem error: \"{0}\"",
                    exc.Message), "PelleRa.ILSimpleEditor", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion /* ***  Language spec  *** */
    }
}
