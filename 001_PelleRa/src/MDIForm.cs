using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PelleRa.Public;
using PelleRa.SADlg;
using PelleRa.STComp05;

namespace PelleRa
{
    public enum XCVAction { xcvaCut, xcvaCopy, xcvaPaste }

    /// <summary>
    /// The main window: the editors open inside it, the project tree is on the left and the
    /// messages are below. Modules found beside the program register their editors and tools here.
    /// </summary>
    public class MDIForm : Form, ICPDevAppMainWindow
    {
        public static STTokenizer DefaultTokenizer = new STTokenizer();

        public string[] StrParams = new string[0];
        public TreeView tvPOU;
        public ImageList MessageNotiferIcons;
        public FileNameConvert EnvironmentVars;
        // context menus of the project tree; their items come with the project items (issue 6)
        public ContextMenuStrip pmPropertyCtx = new ContextMenuStrip();
        public ContextMenuStrip pmSingleGlobVarCtx = new ContextMenuStrip();
        public ContextMenuStrip pmLibraryPropertyCtx = new ContextMenuStrip();

        private ToolStripMenuItem miFile, miTools;
        private ToolStripItem miPrint, tbPrint;
        private ToolStrip toolStrip;
        private ToolStripComboBox cbDataSources;
        private ToolStripButton tbDataSource;
        private ListView lvMessages;
        private ToolStripStatusLabel slStatus, slHint;
        private RecentMenuList RecentFiles = new RecentMenuList();
        private List<PelleRaLangEditorCompiler> fEditors = new List<PelleRaLangEditorCompiler>();
        private List<ModuleInfoData> fModules = new List<ModuleInfoData>();

        public MDIForm()
        {
            PelleRaShared.Culture = CultureInfo.GetCultureInfo(ConfigManager.DefaultUsr.ReadConfigInt("Global.UserLangUICode", 1033));
            // "$Name\..." paths: the APPPATHS.Name install settings, a user setting of the same key wins
            EnvironmentVars = new FileNameConvert();
            EnvironmentVars.ApplicationVariables = new Dictionary<string, string>();
            foreach (string key in ConfigManager.ROM.EnumConfigKeyNames())
                if (key.StartsWith("APPPATHS.", StringComparison.Ordinal))
                    EnvironmentVars.ApplicationVariables[key.Substring(9)] = ConfigManager.DefaultUsr.ReadConfigString(key, ConfigManager.ROM.ReadConfigString(key, string.Empty));
            InitializeComponent();
            RecentFiles.LoadConfFromString(ConfigManager.DefaultUsr.ReadConfigString("Global.RecentFiles", string.Empty));
            RecentFiles.InstallAtMenu(miFile, miFile.DropDownItems.Count - 1, false, true);
            RecentFiles.OnOpenFile += RecentFiles_OnOpenFile;
        }

        private void InitializeComponent()
        {
            MenuStrip mainMenu = new MenuStrip();
            miFile = AddMenu(mainMenu, "&File");
            AddItem(miFile, "&New project...", Keys.Control | Keys.N, null);
            AddItem(miFile, "&Open project...", Keys.Control | Keys.O, null);
            // project commands are enabled and wired with the project model (issue 6) and the simulation (issue 7)
            AddItem(miFile, "&Save", Keys.Control | Keys.S, null).Enabled = false;
            AddItem(miFile, "Save &as...", Keys.None, null).Enabled = false;
            AddItem(miFile, "&Close project", Keys.None, null).Enabled = false;
            miFile.DropDownItems.Add(new ToolStripSeparator());
            miPrint = AddItem(miFile, "&Print...", Keys.Control | Keys.P, Print_Click);
            miFile.DropDownItems.Add(new ToolStripSeparator());
            AddItem(miFile, "E&xit", Keys.Alt | Keys.F4, delegate { Close(); });
            AddItem(AddMenu(mainMenu, "&Build"), "&Build project", Keys.Control | Keys.Shift | Keys.B, null).Enabled = false;
            ToolStripMenuItem miOnline = AddMenu(mainMenu, "&Online");
            AddItem(miOnline, "&Start simulation", Keys.None, null).Enabled = false;
            AddItem(miOnline, "S&top simulation", Keys.None, null).Enabled = false;
            miTools = AddMenu(mainMenu, "&Tools");
            ToolStripMenuItem miWindow = AddMenu(mainMenu, "&Window");
            ToolStripMenuItem miHelp = AddMenu(mainMenu, "&Help");
            AddItem(miHelp, "&Help index", Keys.None, null);
            AddItem(miHelp, "&About...", Keys.None, About_Click);
            mainMenu.MdiWindowListItem = miWindow;

            toolStrip = new ToolStrip();
            tbPrint = AddButton("Print", Properties.Resources.PrintDocLogo, Print_Click);
            AddButton("Build", Properties.Resources.BuildSolution, null).Enabled = false;
            AddButton("Go online", Properties.Resources.toolStripGoOnline__Image, null).Enabled = false;
            cbDataSources = new ToolStripComboBox();
            cbDataSources.DropDownStyle = ComboBoxStyle.DropDownList;
            cbDataSources.Visible = false;
            toolStrip.Items.Add(cbDataSources);
            tbDataSource = AddButton("Data source", Properties.Resources.dataSourceAction__Image, DataSource_Click);
            tbDataSource.Visible = false;
            AddButton("Help", Properties.Resources.Help1, null);
            miPrint.Enabled = tbPrint.Enabled = false;

            tvPOU = new TreeView();
            tvPOU.Dock = DockStyle.Left;
            tvPOU.Width = 220;
            tvPOU.HideSelection = false;

            MessageNotiferIcons = new ImageList();
            // one icon for each MessageNotifier.mnType, in its order
            foreach (Icon icon in new Icon[] { SystemIcons.Application, SystemIcons.Information, SystemIcons.Warning, SystemIcons.Error,
                SystemIcons.Information, SystemIcons.Question, SystemIcons.Asterisk, SystemIcons.Hand })
                MessageNotiferIcons.Images.Add(icon);
            lvMessages = new ListView();
            lvMessages.View = View.Details;
            lvMessages.FullRowSelect = true;
            lvMessages.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lvMessages.Columns.Add("Messages", 900);
            lvMessages.SmallImageList = MessageNotiferIcons;
            lvMessages.Dock = DockStyle.Bottom;
            lvMessages.Height = 150;
            lvMessages.DoubleClick += lvMessages_DoubleClick;
            lvMessages.Resize += delegate { lvMessages.Columns[0].Width = lvMessages.ClientSize.Width; };

            StatusStrip statusStrip = new StatusStrip();
            slStatus = new ToolStripStatusLabel();
            slStatus.Spring = true;
            slStatus.TextAlign = ContentAlignment.MiddleLeft;
            slHint = new ToolStripStatusLabel();
            statusStrip.Items.AddRange(new ToolStripItem[] { slStatus, slHint });

            Splitter splitLeft = new Splitter();
            splitLeft.Dock = DockStyle.Left;
            Splitter splitBottom = new Splitter();
            splitBottom.Dock = DockStyle.Bottom;

            this.IsMdiContainer = true;
            this.Controls.AddRange(new Control[] { splitLeft, tvPOU, splitBottom, lvMessages, toolStrip, mainMenu, statusStrip });
            this.MainMenuStrip = mainMenu;
            this.ClientSize = new Size(1000, 700);
            this.Text = ConfigManager.ROM.gPelleRaRootConstFriendlyName;
            this.Shown += MDIForm_Shown;
            this.MdiChildActivate += delegate { miPrint.Enabled = tbPrint.Enabled = this.ActiveMdiChild is CPDIChild; };
            this.FormClosed += MDIForm_FormClosed;
        }

        private static ToolStripMenuItem AddMenu(MenuStrip Menu, string Text)
        {
            ToolStripMenuItem mi = new ToolStripMenuItem(Text);
            Menu.Items.Add(mi);
            return mi;
        }

        private static ToolStripMenuItem AddItem(ToolStripMenuItem Parent, string Text, Keys Shortcut, EventHandler Click)
        {
            ToolStripMenuItem mi = new ToolStripMenuItem(Text, null, Click, Shortcut);
            Parent.DropDownItems.Add(mi);
            return mi;
        }

        private ToolStripButton AddButton(string Text, Image Picture, EventHandler Click)
        {
            // the pictures are blank placeholders, so the buttons show their text too
            ToolStripButton tb = new ToolStripButton(Text, Picture, Click);
            tb.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            toolStrip.Items.Add(tb);
            return tb;
        }

        #region Start: command line, modules, splash screen

        /// <summary>
        /// Opens the project files named on the command line; every argument after "--" is a file.
        /// --resetconfig drops the user settings; --set-save-exit saves the opened projects (issue 6).
        /// </summary>
        public void ApplicationLoadCommandLine()
        {
            bool files_only = false;
            foreach (string arg in StrParams)
            {
                if (files_only || !arg.StartsWith("--", StringComparison.Ordinal))
                    OpenProjectFile(arg);
                else if (arg == "--")
                    files_only = true;
                else if (arg == "--resetconfig")
                    ConfigManager.DefaultUsr.ResetConfig();
            }
        }

        /// <summary>
        /// Installs every module (ICPDevModuleInterface) of the part assemblies beside the program.
        /// </summary>
        public void LoadExternalModules()
        {
            foreach (Type t in PartTypes(typeof(ICPDevModuleInterface)))
            {
                ModuleInfoData info = new ModuleInfoData();
                info.ModuleName = t.FullName;
                try
                {
                    ICPDevModuleInterface module = (ICPDevModuleInterface)Activator.CreateInstance(t);
                    module.GetModuleInfo(ref info);
                    module.SetModuleLCID(PelleRaShared.Culture.LCID);
                    if (module.InstallModule(this))
                    {
                        fModules.Add(info);
                        ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnInformation, string.Format("Module {0} {1} loaded: {2}", info.ModuleName, info.ModuleVersion, info.ModuleDescription)));
                    }
                }
                catch (Exception e)
                {
                    ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError, string.Format("Module {0} could not be loaded: {1}", info.ModuleName, e.Message)));
                }
            }
        }

        /// <summary>
        /// The classes implementing Contract in the part assemblies (those built on PelleRa.Public)
        /// beside the program.
        /// </summary>
        internal static List<Type> PartTypes(Type Contract)
        {
            List<Type> found = new List<Type>();
            string[] files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                try
                {
                    Assembly part = Assembly.LoadFrom(file);
                    if (Array.Exists(part.GetReferencedAssemblies(), n => n.Name == typeof(ICPDevAppMainWindow).Assembly.GetName().Name))
                        foreach (Type t in part.GetTypes())
                            if (t.IsClass && !t.IsAbstract && Contract.IsAssignableFrom(t))
                                found.Add(t);
                }
                catch (Exception)
                {
                    // not an assembly, or one that cannot load here: not a part
                }
            }
            return found;
        }

        public void ClosSplashScreen()
        {
            if (Program.AboutInstancer_instance != null)
                Program.AboutInstancer_instance.CloseSplashScreenWindow();
        }

        private void MDIForm_Shown(object sender, EventArgs e)
        {
            foreach (ICPSim_Target target in GlobalDataSources.Targets)
                cbDataSources.Items.Add(target.Name);
            if (cbDataSources.Items.Count > 0)
                cbDataSources.SelectedIndex = 0;
            ClosSplashScreen();
        }

        private void MDIForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            ConfigManager.DefaultUsr.WriteConfigString("Global.RecentFiles", RecentFiles.SaveConfToString());
            ConfigManager.DefaultUsr.CommitCachedChanges();
        }

        #endregion

        #region Commands

        private bool RecentFiles_OnOpenFile(string FileName, out bool RemoveIfFalse)
        {
            RemoveIfFalse = !File.Exists(FileName);
            return OpenProjectFile(FileName) != null;
        }

        private void Print_Click(object sender, EventArgs e)
        {
            CPDIChild child = this.ActiveMdiChild as CPDIChild;
            if (child != null)
                child.DoPrintCurrentDocumentEx(true, null, null);
        }

        private void DataSource_Click(object sender, EventArgs e)
        {
            if (cbDataSources.SelectedIndex >= 0)
                GlobalDataSources.Targets[cbDataSources.SelectedIndex].Configure();
        }

        private void About_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, string.Format("{0} v. {1}\r\n{2}", ConfigManager.ROM.gPelleRaRootConstFriendlyName, ApplicationVersion.PhysBuildVersion, Program.BuildDateTime),
                this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void lvMessages_DoubleClick(object sender, EventArgs e)
        {
            MessageNotifier notif = lvMessages.SelectedItems.Count > 0 ? lvMessages.SelectedItems[0].Tag as MessageNotifier : null;
            if (notif != null && notif.handler != null)
                notif.handler(notif.pParam);
        }

        public void DoXCVActionOnObject(object Target, XCVAction Action)
        {
            TextBoxBase box = Target as TextBoxBase;
            if (box == null) return;
            if (Action == XCVAction.xcvaCut) box.Cut();
            else if (Action == XCVAction.xcvaCopy) box.Copy();
            else box.Paste();
        }

        #endregion

        #region Messages, status bar, tree

        public void ReportMessage(MessageNotifier notif)
        {
            ListViewItem item = lvMessages.Items.Add(notif.DispText, (int)notif.Mode);
            item.Tag = notif;
            item.EnsureVisible();
        }

        public void RemoveReportMessage(MessageNotifier message)
        {
            foreach (ListViewItem item in lvMessages.Items)
                if (item.Tag == message)
                {
                    item.Remove();
                    break;
                }
        }

        public void SetStatusMessage(string Hint)
        {
            slStatus.Text = Hint;
        }

        public void SetToolStatusHint(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            slHint.Text = item != null ? item.ToolTipText : string.Empty;
        }

        public void ClearBottomHint(object sender, EventArgs e)
        {
            slHint.Text = string.Empty;
        }

        public void SelectTreeNodeByProjectItem(object SelectElement, object MasterDocument)
        {
            TreeNode node = FindNodeByTag(tvPOU.Nodes, SelectElement);
            if (node != null)
                tvPOU.SelectedNode = node;
        }

        private static TreeNode FindNodeByTag(TreeNodeCollection Nodes, object Tag)
        {
            foreach (TreeNode node in Nodes)
            {
                TreeNode found = node.Tag == Tag ? node : FindNodeByTag(node.Nodes, Tag);
                if (found != null) return found;
            }
            return null;
        }

        public static string CreateTempFileName(string Prefix, string Extension)
        {
            return Path.Combine(Path.GetTempPath(), string.Format("{0}{1:N}.{2}", Prefix, Guid.NewGuid(), Extension));
        }

        #endregion

        #region ICPDevAppMainWindow: modules, editors, tools

        public AppDomain GetAppDomain() { return AppDomain.CurrentDomain; }
        public Form GetMainForm() { return this; }
        public IEnumerable<ModuleInfoData> PelleRaLoadedModules() { return fModules; }
        public IEnumerable<PelleRaLangEditorCompiler> PelleRaEditorCompilers() { return fEditors; }

        public bool RegisterEditor(PelleRaLangEditorCompiler NewEditor)
        {
            if (fEditors.Exists(ed => ed.PelleRaEditorGUID == NewEditor.PelleRaEditorGUID)) return false;
            fEditors.Add(NewEditor);
            return true;
        }

        public bool UnRegisterEditor(PelleRaLangEditorCompiler RemoveEditor) { return fEditors.Remove(RemoveEditor); }

        // the program takes no crypto modules: libraries are saved without cryptography
        public bool RegisterCryptoModule(ICPDev_CryptoString NewCryptoLib) { return false; }
        public bool UnRegisterCryptoModule(ICPDev_CryptoString RemoveCryptoLib) { return false; }

        public bool RegisterToolsMenuItem(UserMenuItem Item)
        {
            Item.InsertedMenu = new ToolStripMenuItem(Item.MenuTitle, null, Item.OnClick);
            Item.InsertedMenu.ToolTipText = Item.MenuHint;
            Item.InsertedMenu.Tag = Item.MenuTag;
            miTools.DropDownItems.Add(Item.InsertedMenu);
            return true;
        }

        public bool UnregisterToolsMenuItem(UserMenuItem Item)
        {
            if (Item.InsertedMenu == null || !miTools.DropDownItems.Contains(Item.InsertedMenu)) return false;
            miTools.DropDownItems.Remove(Item.InsertedMenu);
            Item.InsertedMenu = null;
            return true;
        }

        public void AddItemToToolStrip(ToolStripItem item) { toolStrip.Items.Add(item); }
        public void RemoveItemFromToolStrip(ToolStripItem item) { toolStrip.Items.Remove(item); }

        public void ShowHideDataSourcesComboBox(bool visible)
        {
            cbDataSources.Visible = tbDataSource.Visible = visible;
        }

        public string UnfoldApplicationVariable(string PathWithVariable)
        {
            return EnvironmentVars.UnfoldApplicationVariable(PathWithVariable);
        }

        #endregion

        #region ICPDevAppMainWindow: projects (the project model comes with issue 6)

        public IEnumerable<ICPDev_CurrentProjectInfo> PelleRaOpenedProjects() { return new ICPDev_CurrentProjectInfo[0]; }
        public ICPDev_CurrentProjectInfo GetProjectInfo(object MasterDocument) { return null; }
        public string GetSTTextFromObject(object DispElement) { return null; }
        public bool SetSTTextForObject(object DispElement, string NewSTText) { return false; }
        public string GetCustomEditorData(object DispElement) { return null; }
        public bool SetCustomEditorData(object DispElement, string NewEditorData) { return false; }
        public string RenameElement(object DispElement, object MasterDocument, string NewUserName) { return null; }
        public object OpenProjectFile(string FileName) { return null; }

        public object OpenProjectFileEx(string FileName, out bool LoadNewStatus, out string LoadMsgs)
        {
            LoadNewStatus = false;
            LoadMsgs = null;
            return null;
        }

        public MessageNotifier[] BuildProject(object MasterDocument) { return new MessageNotifier[0]; }
        public bool CloseProjectFile(object MasterDocument, int ShouldSaveFile) { return false; }
        public bool SaveFileAsAndCloseProject(object MasterDocument, string NewName) { return false; }
        public ICPDev_ProjManip GetProjectManip(object MasterDocument) { return null; }

        public bool LaunchConfigurerTool(object MasterDocument, out string error_message)
        {
            error_message = null;
            return false;
        }

        public object IsProjectFileOpen(string FName) { return null; }

        public object CreateNewProject(string NewFileName, out string FutLoadMsg)
        {
            FutLoadMsg = null;
            return null;
        }

        public int GetDefaultCompilerSetting(int SettingType) { return 0; }
        public int GetCompilerSettingForProject(int SettingType, object MasterDocument) { return GetDefaultCompilerSetting(SettingType); }
        public CPDIChild CreateInternalEditorWindow(string EditorCompilerGUID, bool FillAsNew) { return null; }
        public void NotifyWindowTreeProjectChange(object MasterDocument) { }
        public void ExecContentChangedForCtrl(object ChangedItem) { }

        // the variable list window (FormVariableList) comes with issue 8
        public IFormVariableList PrepareVariableListWindow(object MasterDocument) { return null; }

        #endregion
    }
}
