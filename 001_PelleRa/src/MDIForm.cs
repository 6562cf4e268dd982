/*
 * Runs the main window: it builds its menus, toolbar, project tree and message list in code,
 * registers the editors and modules, keeps the list of open projects and serves the
 * ICPDevAppMainWindow calls of modules and editors. Opening or creating a project goes through
 * AddProject and NotifyWindowTreeProjectChange, which reparses the project and redraws its tree. A
 * build stores open editors into their items, snapshots the project document, runs the parser
 * updater and turns each compiler message into a list entry tied to an item through the line map.
 * Simulation reuses the built files unless that snapshot changed. Online state lives in
 * fOnlineWatch and fOnlineProject; watch events are posted back to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PelleRa.CPD_Objects;
using PelleRa.Editors.ST;
using PelleRa.Public;
using PelleRa.SADlg;
using PelleRa.STComp05;
using CPD_Objs = PelleRa.CPD_Objects.CPD_Objs;
using STIdentificator = PelleRa.STComp04.STIdentificator;

namespace PelleRa
{
    /// <summary>
    /// DoXCVActionOnObject pastes for any value that is neither cut nor copy.
    /// </summary>
    public enum XCVAction { xcvaCut, xcvaCopy, xcvaPaste }

    /// <summary>
    /// The main window: the editors open inside it, the project tree is on the left and the
    /// messages are below. Modules found beside the program register their editors and tools here.
    /// </summary>
    public class MDIForm : Form, ICPDevAppMainWindow
    {
        public static STTokenizer DefaultTokenizer = new STTokenizer();

        /// <summary>
        /// An empty array by default, so ApplicationLoadCommandLine opens nothing unless the array
        /// is filled first.
        /// </summary>
        public string[] StrParams = new string[0];
        /// <summary>
        /// Root nodes carry a CPD_Project in Tag and the nodes below carry the project's parts and
        /// items; CurrentProject and FindNodeByTag depend on this.
        /// </summary>
        public TreeView tvPOU;
        public ImageList MessageNotiferIcons;
        /// <summary>
        /// Holds the $Name path variables filled in the constructor.
        /// </summary>
        public FileNameConvert EnvironmentVars;
        // context menus of the project tree (ReturnPopupMenu of its items): POUs, tasks and user types;
        // global variables; libraries; the project and its lists
        public ContextMenuStrip pmPropertyCtx = new ContextMenuStrip();
        public ContextMenuStrip pmSingleGlobVarCtx = new ContextMenuStrip();
        public ContextMenuStrip pmLibraryPropertyCtx = new ContextMenuStrip();
        public ContextMenuStrip pmProjectCtx = new ContextMenuStrip();

        /// <summary>
        /// Used for new, open and save-as dialogs alike.
        /// </summary>
        private const string ProjectFilter = "Projects (*.xml)|*.xml|All files (*.*)|*.*";
        private ToolStripMenuItem miFile, miTools;
        private ToolStripItem miPrint, tbPrint, miSave, miSaveAs, miClose, miBuild, tbBuild, miStartSim, miStopSim, tbOnline;
        private ToolStripMenuItem miPauseSim;
        /// <summary>
        /// Both are set together when a run starts and cleared together in OnlineWatch_OnStopped; a
        /// non-null watch means a run is live and keeps Start disabled.
        /// </summary>
        private CPSim.OnlineWatch fOnlineWatch;
        private CPD_Project fOnlineProject;
        // the document of each project as its last build took it, when that build succeeded
        private Dictionary<CPD_Project, string> fBuiltDocuments = new Dictionary<CPD_Project, string>();
        /// <summary>
        /// Three submenus, rebuilt each time the project menu opens; their position plus one is the
        /// kind AddPOU_Click receives.
        /// </summary>
        private ToolStripMenuItem[] miAddPOU;
        /// <summary>
        /// Kept in opening order; CurrentProject falls back to the first entry.
        /// </summary>
        private List<CPD_Project> fProjects = new List<CPD_Project>();
        private ToolStrip toolStrip;
        private ToolStripComboBox cbDataSources;
        private ToolStripButton tbDataSource;
        private ListView lvMessages;
        private ToolStripStatusLabel slStatus, slHint;
        /// <summary>
        /// Restored from and written back to the Global.RecentFiles setting.
        /// </summary>
        private RecentMenuList RecentFiles = new RecentMenuList();
        /// <summary>
        /// Unique by editor GUID; a lookup by language takes the first registered editor of that
        /// language.
        /// </summary>
        private List<PelleRaLangEditorCompiler> fEditors = new List<PelleRaLangEditorCompiler>();
        /// <summary>
        /// Only modules whose InstallModule returned true.
        /// </summary>
        private List<ModuleInfoData> fModules = new List<ModuleInfoData>();

        public MDIForm()
        {
            // The culture is set before any window part is built; the setting holds an LCID, with
            // 1033 when it is absent.
            PelleRaShared.Culture = CultureInfo.GetCultureInfo(ConfigManager.DefaultUsr.ReadConfigInt("Global.UserLangUICode", 1033));
            // "$Name\..." paths: the APPPATHS.Name install settings (beside the program), a user setting of the same key wins
            EnvironmentVars = new FileNameConvert();
            EnvironmentVars.ApplicationVariables = new Dictionary<string, string>();
            // Key "APPPATHS.Docs" gives variable "Docs" (Substring(9) drops the nine-character
            // prefix). A relative value is joined to the program directory; a rooted one replaces
            // it.
            foreach (string key in ConfigManager.ROM.EnumConfigKeyNames())
                if (key.StartsWith("APPPATHS.", StringComparison.Ordinal))
                    EnvironmentVars.ApplicationVariables[key.Substring(9)] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigManager.DefaultUsr.ReadConfigString(key, string.Empty));
            // Must run before the recent file list, which hooks into miFile created here.
            InitializeComponent();
            RecentFiles.LoadConfFromString(ConfigManager.DefaultUsr.ReadConfigString("Global.RecentFiles", string.Empty));
            // Inserted before the last File item, Exit.
            RecentFiles.InstallAtMenu(miFile, miFile.DropDownItems.Count - 1, false, true);
            RecentFiles.OnOpenFile += RecentFiles_OnOpenFile;
            // Registered before any module loads, so a module editor with either GUID is refused
            // by RegisterEditor.
            RegisterEditor(PelleRa.Editors.ST.STColorized.GetEditorProvider());
            RegisterEditor(PelleRa.Editors.ST.STDoubleColorized.GetEditorProvider());
            // the help chooser and books ship in help/ beside the program
            PelleRa.HelpDispatcher.PelleRaHelp.HelpDirectoryRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help");
            PelleRa.HelpDispatcher.PelleRaHelp.FileHelpChooser = Path.Combine(PelleRa.HelpDispatcher.PelleRaHelp.HelpDirectoryRoot, "HelpChooser.xml");
            PelleRa.HelpDispatcher.PelleRaHelp.MDIParent = this;
            // the PDF viewer that help pages go to (1: SumatraHelpWindow), from the settings as PelleRa.rom ships them
            PelleRa.HelpDispatcher.PelleRaHelp.UseSumatraPDFBrowser = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.HelpDispatcher.UseSumatraPDFBrowser", 0);
            PelleRa.HelpDispatcher.PelleRaHelp.SumatraExecutable = EnvironmentVars.UnfoldApplicationVariable(ConfigManager.DefaultUsr.ReadConfigString("PelleRa.HelpDispatcher.SumatraExecutable", string.Empty));
        }

        /// <summary>
        /// Builds every control in code. Save and Close act on CurrentProject when clicked, not
        /// when built. The Edit loop copies i into action so each handler keeps its own number.
        /// Controls dock from the last added backwards: the status strip takes the bottom, the menu
        /// then the toolbar the top, the message list and its splitter sit above the status strip,
        /// and the tree with its splitter takes the left. UpdateCommands runs last, once every item
        /// it switches exists.
        /// </summary>
        private void InitializeComponent()
        {
            MenuStrip mainMenu = new MenuStrip();
            miFile = AddMenu(mainMenu, "&File");
            AddItem(miFile, "&New project...", Keys.Control | Keys.N, NewProject_Click);
            AddItem(miFile, "&Open project...", Keys.Control | Keys.O, OpenProject_Click);
            miSave = AddItem(miFile, "&Save", Keys.Control | Keys.S, delegate { SaveProject(CurrentProject, null); });
            miSaveAs = AddItem(miFile, "Save &as...", Keys.None, SaveProjectAs_Click);
            miClose = AddItem(miFile, "&Close project", Keys.None, delegate { CloseProjectFile(CurrentProject, 2); });
            miFile.DropDownItems.Add(new ToolStripSeparator());
            miPrint = AddItem(miFile, "&Print...", Keys.Control | Keys.P, Print_Click);
            miFile.DropDownItems.Add(new ToolStripSeparator());
            AddItem(miFile, "E&xit", Keys.Alt | Keys.F4, delegate { Close(); });
            // the editors' DoAction numbers, in this order (diagram editors: Cut, Copy, Paste, Undo, Redo, SelectAll)
            ToolStripMenuItem miEdit = AddMenu(mainMenu, "&Edit");
            string[] actions = { "Cu&t", "&Copy", "&Paste", "&Undo", "&Redo", "Select &all" };
            for (int i = 0; i < actions.Length; i++)
            {
                int action = i;
                AddItem(miEdit, actions[i], Keys.None, delegate { if (ActiveMdiChild is CPDIChild) ((CPDIChild)ActiveMdiChild).DoAction(action); });
            }
            miBuild = AddItem(AddMenu(mainMenu, "&Build"), "&Build project", Keys.Control | Keys.Shift | Keys.B, delegate { BuildProject(CurrentProject); });
            AddItem((ToolStripMenuItem)miBuild.OwnerItem, "&Unused global variables...", Keys.None, UnusedVariables_Click);
            ToolStripMenuItem miOnline = AddMenu(mainMenu, "&Online");
            miStartSim = AddItem(miOnline, "&Start simulation", Keys.None, StartSimulation_Click);
            miPauseSim = AddItem(miOnline, "&Pause simulation", Keys.None, PauseSimulation_Click);
            miStopSim = AddItem(miOnline, "S&top simulation", Keys.None, StopSimulation_Click);
            miTools = AddMenu(mainMenu, "&Tools");
            ToolStripMenuItem miWindow = AddMenu(mainMenu, "&Window");
            ToolStripMenuItem miHelp = AddMenu(mainMenu, "&Help");
            AddItem(miHelp, "&Help index", Keys.None, HelpIndex_Click);
            AddItem(miHelp, "&About...", Keys.None, About_Click);
            mainMenu.MdiWindowListItem = miWindow;

            toolStrip = new ToolStrip();
            tbPrint = AddButton("Print", Properties.Resources.PrintDocLogo, Print_Click);
            tbBuild = AddButton("Build", Properties.Resources.BuildSolution, delegate { BuildProject(CurrentProject); });
            tbOnline = AddButton("Go online", Properties.Resources.toolStripGoOnline__Image, StartSimulation_Click);
            cbDataSources = new ToolStripComboBox();
            cbDataSources.DropDownStyle = ComboBoxStyle.DropDownList;
            cbDataSources.Visible = false;
            toolStrip.Items.Add(cbDataSources);
            tbDataSource = AddButton("Data source", Properties.Resources.dataSourceAction__Image, DataSource_Click);
            tbDataSource.Visible = false;
            AddButton("Help", Properties.Resources.Help1, HelpIndex_Click);
            miPrint.Enabled = tbPrint.Enabled = false;

            tvPOU = new TreeView();
            tvPOU.Dock = DockStyle.Left;
            tvPOU.Width = 220;
            tvPOU.HideSelection = false;
            tvPOU.ImageList = new ImageList();
            // blank icons, by the class IDs of the items and the ts values
            for (int i = 0; i < 19; i++)
                tvPOU.ImageList.Images.Add(new Bitmap(16, 16));
            tvPOU.NodeMouseClick += delegate (object sender, TreeNodeMouseClickEventArgs e) { tvPOU.SelectedNode = e.Node; };
            tvPOU.NodeMouseDoubleClick += delegate { OpenSelected(); };
            InitializeTreeMenus();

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
            this.MdiChildActivate += delegate { miPrint.Enabled = tbPrint.Enabled = this.ActiveMdiChild is CPDIChild; SetOnlineInstance(this.ActiveMdiChild as CPDIChild); };
            this.FormClosing += MDIForm_FormClosing;
            this.FormClosed += MDIForm_FormClosed;
            UpdateCommands();
        }

        /// <summary>
        /// The POU, global variable and library menus share Properties and Remove; only the POU
        /// menu has Open.
        /// </summary>
        private void InitializeTreeMenus()
        {
            foreach (ContextMenuStrip pm in new ContextMenuStrip[] { pmPropertyCtx, pmSingleGlobVarCtx, pmLibraryPropertyCtx })
            {
                if (pm == pmPropertyCtx) pm.Items.Add("&Open", null, delegate { OpenSelected(); });
                pm.Items.Add("&Properties...", null, Properties_Click);
                pm.Items.Add("&Remove", null, Remove_Click);
            }
            miAddPOU = new ToolStripMenuItem[] { new ToolStripMenuItem("Add &program"), new ToolStripMenuItem("Add &function"), new ToolStripMenuItem("Add function &block") };
            pmProjectCtx.Items.AddRange(miAddPOU);
            pmProjectCtx.Items.Add("Add global &variable", null, delegate { AddWithProperties(new STComp04.STVariable(), "Variable"); });
            pmProjectCtx.Items.Add("Add &task", null, delegate { AddWithProperties(new STComp04.STTask(), "Task"); });
            pmProjectCtx.Items.Add("Add &library...", null, AddLibrary_Click);
            pmProjectCtx.Items.Add(new ToolStripSeparator());
            pmProjectCtx.Items.Add("&Properties...", null, Properties_Click);
            // the languages a new POU can take: the editors registered, ST without an editor while none is
            pmProjectCtx.Opening += delegate
            {
                // A copy, so the fallback ST entry never enters fEditors.
                List<PelleRaLangEditorCompiler> editors = new List<PelleRaLangEditorCompiler>(fEditors);
                if (!editors.Exists(ed => ed.SupportedLanguageID == (int)STComp04.ObjLanguageID.langST))
                    editors.Insert(0, DefaultSTEditorProvider.GetEditorProvider());
                for (int kind = 0; kind < miAddPOU.Length; kind++)
                {
                    miAddPOU[kind].DropDownItems.Clear();
                    foreach (PelleRaLangEditorCompiler ed in editors)
                        miAddPOU[kind].DropDownItems.Add(ed.DisplayName, null, AddPOU_Click).Tag = new object[] { kind + 1, ed };
                }
            };
        }

        private static ToolStripMenuItem AddMenu(MenuStrip Menu, string Text)
        {
            ToolStripMenuItem mi = new ToolStripMenuItem(Text);
            Menu.Items.Add(mi);
            return mi;
        }

        private static ToolStripMenuItem AddItem(ToolStripMenuItem Parent, string Text, Keys Shortcut, EventHandler Click)
        {
            // Keys.None gives the item no shortcut.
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
        /// --resetconfig drops the user settings; --set-save-exit saves the opened projects.
        /// </summary>
        public void ApplicationLoadCommandLine()
        {
            // For "a.xml --resetconfig -- --b.xml": a.xml opens, the user settings are reset, and
            // "--b.xml" opens as a file because it follows "--". Other "--" options are ignored.
            bool files_only = false, save = false;
            foreach (string arg in StrParams)
            {
                if (files_only || !arg.StartsWith("--", StringComparison.Ordinal))
                    OpenProjectFile(arg);
                else if (arg == "--")
                    files_only = true;
                else if (arg == "--resetconfig")
                    ConfigManager.DefaultUsr.ResetConfig();
                else if (arg == "--set-save-exit")
                    save = true;
            }
            // Each open project is saved under its own file, after all arguments have been
            // handled.
            if (save)
                foreach (CPD_Project project in fProjects)
                    SaveProject(project, null);
        }

        /// <summary>
        /// Installs every module (ICPDevModuleInterface) of the part assemblies beside the program.
        /// </summary>
        public void LoadExternalModules()
        {
            foreach (Type t in PartTypes(typeof(ICPDevModuleInterface)))
            {
                ModuleInfoData info = new ModuleInfoData();
                // Set before the module runs, so an error message still names the module if
                // GetModuleInfo throws.
                info.ModuleName = t.FullName;
                try
                {
                    ICPDevModuleInterface module = (ICPDevModuleInterface)Activator.CreateInstance(t);
                    module.GetModuleInfo(ref info);
                    module.SetModuleLCID(PelleRaShared.Culture.LCID);
                    // A module that returns false is dropped without a message.
                    if (module.InstallModule(this))
                    {
                        fModules.Add(info);
                        ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnInformation, string.Format("Module {0} {1} loaded: {2}", info.ModuleName, info.ModuleVersion, info.ModuleDescription)));
                    }
                }
                catch (Exception e)
                {
                    // A failure in one module is reported and the loop goes on with the next.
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
            // Ordinal sorting gives the same load order on every start.
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                try
                {
                    Assembly part = Assembly.LoadFrom(file);
                    // Only assemblies that reference the assembly defining ICPDevAppMainWindow are
                    // searched for types.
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
            // Nothing happens when no splash instance was made.
            if (Program.AboutInstancer_instance != null)
                Program.AboutInstancer_instance.CloseSplashScreenWindow();
        }

        private void MDIForm_Shown(object sender, EventArgs e)
        {
            // The combo box lists the targets in the order of GlobalDataSources.Targets, so its
            // SelectedIndex indexes that list in StartSimulation and DataSource_Click.
            foreach (ICPSim_Target target in GlobalDataSources.Targets)
                cbDataSources.Items.Add(target.Name);
            if (cbDataSources.Items.Count > 0)
                cbDataSources.SelectedIndex = 0;
            ClosSplashScreen();
        }

        private void MDIForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A copy, because CloseProjectFile removes from fProjects. The first refused close
            // cancels the exit; projects closed before it stay closed.
            foreach (CPD_Project project in fProjects.ToArray())
                if (!CloseProjectFile(project, 2))
                {
                    e.Cancel = true;
                    return;
                }
        }

        private void MDIForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The recent file list is stored, then the cached settings are written.
            ConfigManager.DefaultUsr.WriteConfigString("Global.RecentFiles", RecentFiles.SaveConfToString());
            ConfigManager.DefaultUsr.CommitCachedChanges();
        }

        #endregion

        #region Commands

        private bool RecentFiles_OnOpenFile(string FileName, out bool RemoveIfFalse)
        {
            // The recent list may drop the entry only when the file no longer exists; the result
            // is true whenever a project for it is open, new or already.
            RemoveIfFalse = !File.Exists(FileName);
            return OpenProjectFile(FileName) != null;
        }

        private string AskFileName(FileDialog Dialog)
        {
            // The dialog is disposed here; null means the user cancelled.
            using (Dialog)
            {
                Dialog.Filter = ProjectFilter;
                return Dialog.ShowDialog(this) == DialogResult.OK ? Dialog.FileName : null;
            }
        }

        private void NewProject_Click(object sender, EventArgs e)
        {
            string file = AskFileName(new SaveFileDialog()), message;
            // The message output is not used.
            if (file != null) CreateNewProject(file, out message);
        }

        private void SaveProjectAs_Click(object sender, EventArgs e)
        {
            string file = AskFileName(new SaveFileDialog());
            if (file != null) SaveProject(CurrentProject, file);
        }

        private void OpenProject_Click(object sender, EventArgs e)
        {
            string file = AskFileName(new OpenFileDialog());
            if (file != null) OpenProjectFile(file);
        }

        /// <summary>
        /// The project of the selected tree node, else of the active editor, else the first open.
        /// </summary>
        private CPD_Project CurrentProject
        {
            get
            {
                // Climbs to the root, whose Tag is the project: with a node of project B selected
                // and an editor of project A active, B is the current project.
                TreeNode node = tvPOU.SelectedNode;
                while (node != null && node.Parent != null) node = node.Parent;
                CPDIChild child = ActiveMdiChild as CPDIChild;
                return (node != null ? node.Tag as CPD_Project : null) ?? (child != null ? child.MasterProject as CPD_Project : null)
                    ?? (fProjects.Count > 0 ? fProjects[0] : null);
            }
        }

        private static CPD_Project ProjectOf(object Item)
        {
            // Follows ParentCPD_Objs; null for anything that is not a CPD_Objs or hangs under no
            // project.
            for (CPD_Objs obj = Item as CPD_Objs; obj != null; obj = obj.ParentCPD_Objs)
                if (obj is CPD_Project) return (CPD_Project)obj;
            return null;
        }

        private void UpdateCommands()
        {
            // Project commands need an open project; starting a run also needs no run live, while
            // pause and stop need one.
            miSave.Enabled = miSaveAs.Enabled = miClose.Enabled = miBuild.Enabled = tbBuild.Enabled = fProjects.Count > 0;
            miStartSim.Enabled = tbOnline.Enabled = fProjects.Count > 0 && fOnlineWatch == null;
            miPauseSim.Enabled = miStopSim.Enabled = fOnlineWatch != null;
        }

        /// <summary>
        /// The editors of Project store what they show into it (they stay open, no longer changed).
        /// </summary>
        private void StoreEditors(CPD_Project Project)
        {
            // Called before saving, building and starting a run, so the project holds what its
            // editors show.
            foreach (Form f in MdiChildren)
                if (f is CPDIChild && ((CPDIChild)f).MasterProject == Project)
                {
                    ((CPDIChild)f).DoContentShapshot();
                    ((CPDIChild)f).Modified = false;
                }
        }

        /// <summary>
        /// Saves Project under FileName (null: under its own file name).
        /// </summary>
        private void SaveProject(CPD_Project Project, string FileName)
        {
            // With no project, or no file name given and none known, nothing is saved.
            if (Project == null || (FileName == null && Project.FileLocation == null)) return;
            StoreEditors(Project);
            Project.SaveToFile(FileName ?? Project.FileLocation);
            RecentFiles.RegisterFileMenu(Project.FileLocation, StringComparison.OrdinalIgnoreCase);
            SetStatusMessage(string.Format("Project saved: {0}", Project.FileLocation));
        }

        private void AddProject(CPD_Project Project)
        {
            // The project must be in the list and its tree built before its root node can be found
            // and expanded.
            fProjects.Add(Project);
            NotifyWindowTreeProjectChange(Project);
            FindNodeByTag(tvPOU.Nodes, Project).Expand();
            TreeNode[] roots = new TreeNode[tvPOU.Nodes.Count];
            tvPOU.Nodes.CopyTo(roots, 0);
            // The root nodes are copied out, sorted with TreeSorterUnitNameAsc and put back, so
            // projects appear in that order.
            Array.Sort(roots, TreeSorterUnitNameAsc.GetInstance());
            tvPOU.Nodes.Clear();
            tvPOU.Nodes.AddRange(roots);
            RecentFiles.RegisterFileMenu(Project.FileLocation, StringComparison.OrdinalIgnoreCase);
            UpdateCommands();
        }

        /// <summary>
        /// A new POU in the language of the editor chosen, with the initial code of ST; it opens.
        /// </summary>
        private void AddPOU_Click(object sender, EventArgs e)
        {
            // The Tag set by the project menu's Opening handler: kind, then editor.
            object[] what = (object[])((ToolStripItem)sender).Tag;
            PelleRaLangEditorCompiler editor = (PelleRaLangEditorCompiler)what[1];
            CPD_Project project = CurrentProject;
            STIdentificator item;
            string name;
            // Only the function and function block kinds have their own cases; any other kind
            // makes a program.
            switch ((int)what[0])
            {
                case PelleRaConstants.elFunction:
                    item = new STComp04.STFunction();
                    item.PhysCodeKbd = InitialCodeValues.PrepareInitialFunctionCode(name = project.UniqueName("Function"));
                    break;
                case PelleRaConstants.elFunctionBlock:
                    item = new STComp04.STFunctionBlock();
                    item.PhysCodeKbd = InitialCodeValues.PrepareInitialFunBlockCode(name = project.UniqueName("FunctionBlock"));
                    break;
                default:
                    item = new STComp04.STProgram();
                    item.PhysCodeKbd = InitialCodeValues.PrepareInitialProgramCode(name = project.UniqueName("Program"));
                    break;
            }
            item.PNazwa = name;
            item.EditorCompilerGUID = editor.PelleRaEditorGUID;
            item.DefinedSourceLanguage = editor.SupportedLanguageID;
            // Only an ST editor keeps the initial ST code; any other language starts with empty ST
            // text.
            if (editor.SupportedLanguageID != (int)STComp04.ObjLanguageID.langST) item.PhysCodeKbd = string.Empty;
            project.AddItem(item);
            // The tree is updated before the node is selected, so the node exists when searched
            // for.
            NotifyWindowTreeProjectChange(project);
            SelectTreeNodeByProjectItem(item, project);
            OpenItem(project, item, true);
        }

        /// <summary>
        /// A new global variable or task named Base and a number: it is added when its dialog ends
        /// with OK.
        /// </summary>
        private void AddWithProperties(STIdentificator Item, string Base)
        {
            CPD_Project project = CurrentProject;
            // A name not yet used in the project, e.g. "Variable1".
            Item.PNazwa = project.UniqueName(Base);
            // The parent is set before the dialog although the item is in no list yet; a cancelled
            // dialog leaves the project unchanged.
            Item.SetParentCPD_Object(project);
            STComp04.STVariable variable = Item as STComp04.STVariable;
            if (variable != null)
            {
                variable.VarVisibility = STComp04.STVariable.vvGlobal;
                // New global variables default to type INT.
                variable.VarTypeAsString = "INT";
            }
            if (Item.ShowPropPage(this) != DialogResult.OK) return;
            project.AddItem(Item);
            NotifyWindowTreeProjectChange(project);
            SelectTreeNodeByProjectItem(Item, project);
        }

        private void AddLibrary_Click(object sender, EventArgs e)
        {
            CPD_Project project = CurrentProject;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Libraries (*.lcp;*.xml)|*.lcp;*.xml|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                STComp04.STPackage library = new STComp04.STPackage();
                LocationList infos = new LocationList();
                bool loaded = library.LoadBrowseAppLibrary(dialog.FileName, infos, null);
                // The loader's messages are listed whether it succeeded or not, without any line
                // map.
                foreach (LocationInfo info in infos.Items)
                    ReportLocation(project, null, info);
                if (!loaded) return;
                project.AddOrUpdateLib(library);
                // Marked here because AddOrUpdateLib leaves the modified flag as it is.
                project.SetModifiedFlag(true);
                NotifyWindowTreeProjectChange(project);
            }
        }

        private void OpenSelected()
        {
            // Only nodes holding an STIdentificator open; the project is found from the item's
            // parent chain.
            STIdentificator item = tvPOU.SelectedNode != null ? tvPOU.SelectedNode.Tag as STIdentificator : null;
            if (item != null) OpenItem(ProjectOf(item), item, false);
        }

        private void Properties_Click(object sender, EventArgs e)
        {
            CPD_Objs item = tvPOU.SelectedNode != null ? tvPOU.SelectedNode.Tag as CPD_Objs : null;
            // An OK in the dialog marks the project modified and refreshes its tree.
            if (item != null && item.ShowPropPage(this) == DialogResult.OK)
                ExecContentChangedForCtrl(item);
        }

        private void Remove_Click(object sender, EventArgs e)
        {
            STIdentificator item = tvPOU.SelectedNode != null ? tvPOU.SelectedNode.Tag as STIdentificator : null;
            // A node without an item gives no project, so nothing is asked or removed.
            CPD_Project project = ProjectOf(item);
            bool classNotFound;
            if (project != null && MessageBox.Show(this, string.Format("Remove \"{0}\" from the project?", item.LNazwa), Text,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                project.RemoveItemFromProject(this, item, out classNotFound);
        }

        /// <summary>
        /// Opens the editor of Item (a POU or the user types of Project), registered for its editor or
        /// its language; any other item, or one without an editor, shows its properties.
        /// </summary>
        private CPDIChild OpenItem(CPD_Project Project, STIdentificator Item, bool NewElement)
        {
            // An item already shown is brought to the front instead of opening a second editor.
            foreach (Form f in MdiChildren)
                if (f is CPDIChild && ((CPDIChild)f).DisplayElement == Item)
                {
                    f.Activate();
                    return (CPDIChild)f;
                }
            // The editor the item names by GUID comes first; otherwise the first registered for
            // its language.
            PelleRaLangEditorCompiler editor = fEditors.Find(ed => ed.PelleRaEditorGUID == Item.EditorCompilerGUID)
                ?? fEditors.Find(ed => ed.SupportedLanguageID == Item.DefinedSourceLanguage);
            // Only items held directly by the project, with a positive ClassToIntNum or being the
            // user types section, open in an editor; the rest show their properties.
            bool editable = Project != null && Item.ParentCPD_Objs == Project && (STComp04.STUtils.ClassToIntNum(Item) > 0 || Item is CPD_TypeSection);
            CPDIChild child = editable && editor != null ? CreateInternalEditorWindow(editor.PelleRaEditorGUID, NewElement) : null;
            if (child == null)
            {
                if (Item.ShowPropPage(this) == DialogResult.OK) ExecContentChangedForCtrl(Item);
                return null;
            }
            // Project and item are attached before SetupContent and loading, which work on them.
            child.MasterProject = Project;
            child.DisplayElement = Item;
            if (!child.SetupContent(editor.SupportedLanguageID, Project.NazwaProjektu, Item.LNazwa, STComp04.STUtils.ClassToIntNum(Item), NewElement))
            {
                child.Dispose();
                ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError, string.Format("The editor {0} cannot show \"{1}\".", editor.DisplayName, Item.LNazwa)));
                return null;
            }
            child.LoadDataFromMaster();
            child.LockContents(false);
            child.Show();
            // An editor opened during a run of its project joins the run at once.
            if (fOnlineWatch != null && Project == fOnlineProject) child.EnterExecutionMode(fOnlineWatch);
            return child;
        }

        /// <summary>
        /// A message of the compiler in the message list; when its line lies in an item (Map), it
        /// names the item and the line in it, and a double click opens the item at that line.
        /// </summary>
        private MessageNotifier ReportLocation(CPD_Project Project, List<Map_FileLine_POU> Map, LocationInfo Info)
        {
            // Errors and warnings keep their kind; any other report is shown as a hint.
            MessageNotifier notif = new MessageNotifier(Info.Kind == CompilerReport.crError ? MessageNotifier.mnType.mnError
                : Info.Kind == CompilerReport.crWarning ? MessageNotifier.mnType.mnWarning : MessageNotifier.mnType.mnHint, Info.Description);
            // Ranges are half-open: with MinRange 2 and MaxRange 4, positions 2 and 3 fall in the
            // item.
            Map_FileLine_POU range = Map == null ? null : Map.Find(m => Info.Position >= m.MinRange && Info.Position < m.MaxRange);
            if (range != null)
            {
                STIdentificator item = (STIdentificator)range.ItemContent;
                int line = Info.Position - range.MinRange + 1;
                notif.DispText = string.Format("{0} ({1}): {2}", item.LNazwa, line, Info.Description);
                notif.pParam = item;
                // The handler opens the item, reusing an open editor, and moves to that line.
                notif.handler = delegate
                {
                    CPDIChild child = OpenItem(Project, item, false);
                    if (child != null) child.GotoCodeLine(line, (CompilerReportMode)((int)Info.Kind + 1));
                };
            }
            ReportMessage(notif);
            return notif;
        }

        private void Print_Click(object sender, EventArgs e)
        {
            CPDIChild child = this.ActiveMdiChild as CPDIChild;
            if (child != null)
                child.DoPrintCurrentDocumentEx(true, null, null);
        }

        /// <summary>
        /// Runs the built project (built first when its DCP is missing or it or an open editor changed
        /// since its last build) on the data source chosen; its open editors show it online.
        /// </summary>
        private void StartSimulation_Click(object sender, EventArgs e)
        {
            CPD_Project project = CurrentProject;
            if (project == null || fOnlineWatch != null) return;
            // The run uses the .dcp file beside the project file.
            string dcp = Path.ChangeExtension(project.FileLocation, ".dcp"), built;
            StoreEditors(project);
            // Editors are stored first, so the comparison sees their changes. A rebuild happens
            // when the file is missing, no successful build was recorded, or the document differs
            // from the one built; a build with any error ends the start.
            if ((!File.Exists(dcp) || !fBuiltDocuments.TryGetValue(project, out built) || built != project.CreateDocument().OuterXml)
                && Array.Exists(BuildProject(project), m => m.Mode == MessageNotifier.mnType.mnError)) return;
            // A program with no task cannot run.
            if (ProcDCP.ProcessorDCP.CreateInstance(dcp).TaskNames.Count == 0)
            {
                ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError, string.Format("{0} has no task to run: add a task that calls a program to go online.", project.NazwaProjektu)));
                return;
            }
            if (cbDataSources.SelectedIndex < 0)
            {
                ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError, "No data source to run the simulation on."));
                return;
            }
            // The target at the selected index of GlobalDataSources.Targets.
            CPSim.OnlineWatch watch = new CPSim.OnlineWatch(GlobalDataSources.Targets[cbDataSources.SelectedIndex], dcp);
            // the window and the editors are joined to the run before it starts, so they see its first cycle
            fOnlineWatch = watch;
            fOnlineProject = project;
            watch.OnStopped += OnlineWatch_OnStopped;
            watch.OnBreakpoint += OnlineWatch_OnBreakpoint;
            watch.OnCycleEnd += OnlineWatch_OnCycleEnd;
            foreach (Form f in MdiChildren)
                if (f is CPDIChild && ((CPDIChild)f).MasterProject == project)
                {
                    // The POU instance is chosen before the editor enters execution mode.
                    SetOnlineInstance((CPDIChild)f);
                    ((CPDIChild)f).EnterExecutionMode(watch);
                }
            // The active editor gets its instance again, since it may belong to another project.
            SetOnlineInstance(ActiveMdiChild as CPDIChild);
            miPauseSim.Checked = false;
            int rc = watch.Start();
            if (rc != 0)
            {
                // A failed start undoes the joining above through the stop handler before the
                // error is listed.
                OnlineWatch_OnStopped(rc);
                ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnError, string.Format("The simulation of {0} could not start ({1}).", project.NazwaProjektu, rc)));
                return;
            }
            UpdateCommands();
            SetStatusMessage(string.Format("Simulation of {0} running: {1}", project.NazwaProjektu, dcp));
        }

        private void PauseSimulation_Click(object sender, EventArgs e)
        {
            if (fOnlineWatch == null) return;
            fOnlineWatch.Pause();
            // The check is read back from the watch rather than flipped here.
            miPauseSim.Checked = fOnlineWatch.Paused;
            SetStatusMessage(miPauseSim.Checked ? "Simulation paused." : "Simulation running.");
        }

        private void StopSimulation_Click(object sender, EventArgs e)
        {
            if (fOnlineWatch == null) return;
            fOnlineWatch.Stop();
            // A stop from the menu is reported with reason -5.
            OnlineWatch_OnStopped(-5);
        }

        /// <summary>
        /// The run stopped at a breakpoint (SCNTF's number, or the code address): the window says so
        /// and Pause, checked, lets it run on.
        /// </summary>
        private void OnlineWatch_OnBreakpoint(uint Address, ushort Command)
        {
            if (InvokeRequired)
            {
                // Events may come on the watch's thread; the handler is posted back to the UI
                // thread.
                BeginInvoke(new BreakpointEvent(OnlineWatch_OnBreakpoint), Address, Command);
                return;
            }
            // The run may go on before the posted call runs; then nothing is shown.
            if (fOnlineWatch == null || !fOnlineWatch.Paused) return;
            miPauseSim.Checked = true;
            SetStatusMessage(string.Format("Simulation stopped at breakpoint {0}.", Address));
        }

        /// <summary>
        /// A cycle ended while the window shows a stop: the run went on (e.g. from an editor's
        /// breakpoint dialog), and the window says so.
        /// </summary>
        private void OnlineWatch_OnCycleEnd()
        {
            if (miPauseSim.Checked)
                BeginInvoke(new MethodInvoker(delegate
                {
                    if (fOnlineWatch == null || fOnlineWatch.Paused) return;
                    miPauseSim.Checked = false;
                    SetStatusMessage("Simulation running.");
                }));
        }

        /// <summary>
        /// The run ended (stopped, or an error of the program): the editors leave execution mode.
        /// </summary>
        private void OnlineWatch_OnStopped(int reason)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new StoppedEvent(OnlineWatch_OnStopped), reason);
                return;
            }
            // Stopping can be reported more than once (a failed start, the Stop menu, the watch
            // itself); only the first report finds a watch and does the cleanup.
            if (fOnlineWatch == null) return;
            fOnlineWatch.OnStopped -= OnlineWatch_OnStopped;
            fOnlineWatch.OnBreakpoint -= OnlineWatch_OnBreakpoint;
            fOnlineWatch.OnCycleEnd -= OnlineWatch_OnCycleEnd;
            foreach (Form f in MdiChildren)
                if (f is CPDIChild && ((CPDIChild)f).MasterProject == fOnlineProject)
                    ((CPDIChild)f).ExitExecutionMode();
            // Cleared after the editors leave execution mode, which needs fOnlineProject to find
            // them.
            fOnlineWatch = null;
            fOnlineProject = null;
            miPauseSim.Checked = false;
            UpdateCommands();
            SetStatusMessage(string.Format("Simulation stopped ({0}).", reason));
        }

        /// <summary>
        /// The watch reads the variables of the editor's POU below its instance: the first of the DCP
        /// of the POU's type (e.g. Project.T1.Main_01 of type Project.Main).
        /// </summary>
        private void SetOnlineInstance(CPDIChild Child)
        {
            STIdentificator item = Child != null ? Child.DisplayElement as STIdentificator : null;
            if (fOnlineWatch == null || item == null || Child.MasterProject != fOnlineProject) return;
            // The type must end with "." and the POU name, compared ignoring case; the first match
            // wins and with none the instance stays as it was.
            foreach (ProcDCP.Variable v in fOnlineWatch.OnlineVariables)
                if (v.Type != null && v.Type.EndsWith("." + item.LNazwa, StringComparison.OrdinalIgnoreCase))
                {
                    fOnlineWatch.CurrentInstanceOfPOU = v.Name;
                    return;
                }
        }

        private void DataSource_Click(object sender, EventArgs e)
        {
            // Nothing happens when no data source is listed.
            if (cbDataSources.SelectedIndex >= 0)
                GlobalDataSources.Targets[cbDataSources.SelectedIndex].Configure();
        }

        private void HelpIndex_Click(object sender, EventArgs e)
        {
            PelleRa.HelpDispatcher.PelleRaHelp.ShowHelpIndex(PelleRaShared.Culture, "Help index", PelleRaShared.HelpTitleWindow);
        }

        private void UnusedVariables_Click(object sender, EventArgs e)
        {
            if (CurrentProject == null) return;
            Viewers.VariableUsage viewer = new Viewers.VariableUsage();
            // The viewer reads the project in LoadDataFromMaster, so it is set first.
            viewer.MasterProject = CurrentProject;
            viewer.MdiParent = this;
            viewer.LoadDataFromMaster();
            viewer.Show();
        }

        private void About_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, string.Format("{0} v. {1}\r\n{2}", ConfigManager.ROM.gPelleRaRootConstFriendlyName, ApplicationVersion.PhysBuildVersion, Program.BuildDateTime),
                this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void lvMessages_DoubleClick(object sender, EventArgs e)
        {
            MessageNotifier notif = lvMessages.SelectedItems.Count > 0 ? lvMessages.SelectedItems[0].Tag as MessageNotifier : null;
            // The handler, set by ReportLocation, gets the item stored with the message.
            if (notif != null && notif.handler != null)
                notif.handler(notif.pParam);
        }

        public void DoXCVActionOnObject(object Target, XCVAction Action)
        {
            TextBoxBase box = Target as TextBoxBase;
            // Only text boxes take the action; any other target is ignored.
            if (box == null) return;
            if (Action == XCVAction.xcvaCut) box.Cut();
            else if (Action == XCVAction.xcvaCopy) box.Copy();
            else box.Paste();
        }

        #endregion

        #region Messages, status bar, tree

        public void ReportMessage(MessageNotifier notif)
        {
            // The image index is the message kind's number, which matches the order
            // MessageNotiferIcons was filled in; Tag serves the double click and removal.
            ListViewItem item = lvMessages.Items.Add(notif.DispText, (int)notif.Mode);
            item.Tag = notif;
            item.EnsureVisible();
        }

        public void RemoveReportMessage(MessageNotifier message)
        {
            // Removes the first entry holding this same message object.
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
            // Shows the tooltip of the tool item the pointer is on.
            slHint.Text = item != null ? item.ToolTipText : string.Empty;
        }

        public void ClearBottomHint(object sender, EventArgs e)
        {
            slHint.Text = string.Empty;
        }

        public void SelectTreeNodeByProjectItem(object SelectElement, object MasterDocument)
        {
            // The whole tree is searched; when no node holds the element, the selection stays.
            TreeNode node = FindNodeByTag(tvPOU.Nodes, SelectElement);
            if (node != null)
                tvPOU.SelectedNode = node;
        }

        private static TreeNode FindNodeByTag(TreeNodeCollection Nodes, object Tag)
        {
            foreach (TreeNode node in Nodes)
            {
                // Depth first with reference equality; the first match in tree order is returned.
                TreeNode found = node.Tag == Tag ? node : FindNodeByTag(node.Nodes, Tag);
                if (found != null) return found;
            }
            return null;
        }

        public static string CreateTempFileName(string Prefix, string Extension)
        {
            // The GUID in "N" format is 32 hex digits without hyphens, so names never clash:
            // "project" + GUID + ".xml".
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
            // A second editor with the same GUID is refused.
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
            // OnClick is read when the item is clicked, so a handler set after registration still
            // runs; a null one does nothing.
            Item.InsertedMenu = new ToolStripMenuItem(Item.MenuTitle, null, (s, e) => { if (Item.OnClick != null) Item.OnClick(s, e); });
            Item.InsertedMenu.ToolTipText = Item.MenuHint;
            Item.InsertedMenu.Tag = Item.MenuTag;
            miTools.DropDownItems.Add(Item.InsertedMenu);
            return true;
        }

        public bool UnregisterToolsMenuItem(UserMenuItem Item)
        {
            // Only an item this window inserted and still holds can be removed.
            if (Item.InsertedMenu == null || !miTools.DropDownItems.Contains(Item.InsertedMenu)) return false;
            miTools.DropDownItems.Remove(Item.InsertedMenu);
            Item.InsertedMenu = null;
            return true;
        }

        public void AddItemToToolStrip(ToolStripItem item) { toolStrip.Items.Add(item); }
        public void RemoveItemFromToolStrip(ToolStripItem item) { toolStrip.Items.Remove(item); }

        public void ShowHideDataSourcesComboBox(bool visible)
        {
            // The combo box and its button show and hide together.
            cbDataSources.Visible = tbDataSource.Visible = visible;
        }

        public string UnfoldApplicationVariable(string PathWithVariable)
        {
            return EnvironmentVars.UnfoldApplicationVariable(PathWithVariable);
        }

        #endregion

        #region ICPDevAppMainWindow: projects

        /// <summary>
        /// A new list each call, holding each project's parse.
        /// </summary>
        public IEnumerable<ICPDev_CurrentProjectInfo> PelleRaOpenedProjects() { return fProjects.ConvertAll<ICPDev_CurrentProjectInfo>(p => p.fProjectParserUpdater); }

        public ICPDev_CurrentProjectInfo GetProjectInfo(object MasterDocument)
        {
            CPD_Project project = MasterDocument as CPD_Project;
            // Anything other than a project gives null.
            return project != null ? project.fProjectParserUpdater : null;
        }

        // an item of a project keeps its ST text in PhysCodeKbd and the text of its editor in
        // EditorSupportData; an editor embedded in another one works on an EmbeddedEditorData
        public string GetSTTextFromObject(object DispElement)
        {
            STIdentificator item = DispElement as STIdentificator;
            return item != null ? item.PhysCodeKbd : DispElement is EmbeddedEditorData ? ((EmbeddedEditorData)DispElement).STCode : null;
        }

        public bool SetSTTextForObject(object DispElement, string NewSTText)
        {
            STIdentificator item = DispElement as STIdentificator;
            if (item != null) item.PhysCodeKbd = NewSTText;
            else if (DispElement is EmbeddedEditorData) ((EmbeddedEditorData)DispElement).STCode = NewSTText;
            else return false;
            // The owning project, found through the parent chain, is marked modified; an element
            // outside any project marks nothing.
            SetModified(DispElement);
            return true;
        }

        public string GetCustomEditorData(object DispElement)
        {
            STIdentificator item = DispElement as STIdentificator;
            return item != null ? item.EditorSupportData : DispElement is EmbeddedEditorData ? ((EmbeddedEditorData)DispElement).XmlString : null;
        }

        public bool SetCustomEditorData(object DispElement, string NewEditorData)
        {
            STIdentificator item = DispElement as STIdentificator;
            if (item != null) item.EditorSupportData = NewEditorData;
            else if (DispElement is EmbeddedEditorData) ((EmbeddedEditorData)DispElement).XmlString = NewEditorData;
            else return false;
            SetModified(DispElement);
            return true;
        }

        private static void SetModified(object Item)
        {
            CPD_Project project = ProjectOf(Item);
            if (project != null) project.SetModifiedFlag(true);
        }

        /// <summary>
        /// Renames an item of a project, and a POU in the heading of its ST text too. A name used
        /// in the project already is refused: the item keeps its name, which is returned.
        /// </summary>
        public string RenameElement(object DispElement, object MasterDocument, string NewUserName)
        {
            STIdentificator item = DispElement as STIdentificator;
            CPD_Project project = MasterDocument as CPD_Project;
            // A refused name returns the current name (null when no item was given) and changes
            // nothing.
            if (item == null || project == null || !project.IsUniqueIdentifier(NewUserName, item)) return item != null ? item.LNazwa : null;
            // The project setting, 0 as GetCompilerSettingForProject returns it.
            int syntax = GetCompilerSettingForProject((int)STComp04.ProjectCompilerSettings.ccsSyntaxVer, project);
            // an IL item's text is its editor data, which its ST text embeds as it stands (ILWrapper)
            if (item.DefinedSourceLanguage == 3 && !string.IsNullOrEmpty(item.EditorSupportData))
            {
                string data = HeadingRenamed(item, item.EditorSupportData, syntax, NewUserName);
                // The old editor data is looked up in the ST text before it is replaced, so this
                // order matters.
                item.PhysCodeKbd = item.PhysCodeKbd.Replace(item.EditorSupportData, data);
                item.EditorSupportData = data;
            }
            else
                item.PhysCodeKbd = HeadingRenamed(item, item.PhysCodeKbd, syntax, NewUserName);
            // The name changes after the text, since HeadingRenamed reads the old heading.
            item.LNazwa = NewUserName;
            // an open editor of the item takes the new name too (heading, title), else it stores the old one back
            foreach (Form f in MdiChildren)
                if (f is CPDIChild && ((CPDIChild)f).DisplayElement == item)
                    ((CPDIChild)f).SetupContent(item.DefinedSourceLanguage, project.NazwaProjektu, NewUserName, STComp04.STUtils.ClassToIntNum(item), false);
            // Marks the project modified, reparses it and refreshes its tree.
            ExecContentChangedForCtrl(item);
            return NewUserName;
        }

        /// <summary>
        /// Text (of the POU Item) with NewUserName in its heading; unchanged when it has no heading.
        /// </summary>
        internal static string HeadingRenamed(STIdentificator Item, string Text, int Syntax, string NewUserName)
        {
            // The text is split into parts around the name (functions also give a middle and a
            // result type) and rebuilt with NewUserName in the name's place; items of other kinds
            // keep their text.
            string head, name = null, middle = null, type = null, tail;
            if (Item is STComp04.STFunction)
                STLangHelper.Function_SplitToParts(Text, Syntax, out head, out name, out middle, out type, out tail);
            else if (Item is STComp04.STFunctionBlock)
                STLangHelper.FBlock_SplitToParts(Text, Syntax, out head, out name, out tail);
            else if (Item is STComp04.STProgram)
                STLangHelper.Program_SplitToParts(Text, Syntax, out head, out name, out tail);
            else
                head = tail = null;
            return string.IsNullOrEmpty(name) ? Text : STComp04.STUtils.StrMergeNotNull(head, NewUserName, middle, type, tail);
        }

        public object OpenProjectFile(string FileName)
        {
            bool loaded;
            string messages;
            // Null when the file could not be loaded.
            return OpenProjectFileEx(FileName, out loaded, out messages);
        }

        /// <summary>
        /// The project of the file, opened now (LoadNewStatus) or before; the messages of loading go
        /// to the message list and to LoadMsgs.
        /// </summary>
        public object OpenProjectFileEx(string FileName, out bool LoadNewStatus, out string LoadMsgs)
        {
            LoadNewStatus = false;
            LoadMsgs = null;
            object open = IsProjectFileOpen(FileName);
            // An open project is returned as it is, with LoadNewStatus false and no messages.
            if (open != null) return open;
            LocationList infos = new LocationList();
            CPD_Project project = CPD_Project.LoadFromFile(FileName, infos);
            foreach (LocationInfo info in infos.Items)
                LoadMsgs += ReportLocation(project, null, info).DispText + Environment.NewLine;
            if (project == null) return null;
            AddProject(project);
            LoadNewStatus = true;
            return project;
        }

        public MessageNotifier[] BuildProject(object MasterDocument)
        {
            CPD_Project project = MasterDocument as CPD_Project;
            // Any other object builds nothing and gets no messages.
            if (project == null) return new MessageNotifier[0];
            // the editors' own messages (a diagram's verification) stay listed with the build's
            lvMessages.Items.Clear();
            StoreEditors(project);
            // The snapshot is taken after the editors are stored, so it matches what is built.
            string document = project.CreateDocument().OuterXml;
            // The code file lies beside the project file, with the .xcp extension.
            string code = Path.ChangeExtension(project.FileLocation, ".xcp");
            List<Map_FileLine_POU> map;
            List<MessageNotifier> messages = new List<MessageNotifier>();
            // Each message is listed as it is mapped to its item.
            foreach (LocationInfo info in project.fProjectParserUpdater.Update(code, out map).Items)
                messages.Add(ReportLocation(project, map, info));
            bool failed = messages.Exists(m => m.Mode == MessageNotifier.mnType.mnError);
            // A failed build records null, which never equals a document, so the next run
            // rebuilds.
            fBuiltDocuments[project] = failed ? null : document;
            messages.Add(new MessageNotifier(failed ? MessageNotifier.mnType.mnError : MessageNotifier.mnType.mnInformation,
                failed ? string.Format("Build of {0} failed.", project.NazwaProjektu) : string.Format("Build of {0} succeeded: {1}", project.NazwaProjektu, code)));
            // Only the summary is listed here; the others were listed as they were mapped.
            ReportMessage(messages[messages.Count - 1]);
            return messages.ToArray();
        }

        /// <summary>
        /// Closes the editors of the project and the project; ShouldSaveFile: 0 closes without saving,
        /// 1 saves a modified project, 2 asks. False when the user cancels.
        /// </summary>
        public bool CloseProjectFile(object MasterDocument, int ShouldSaveFile)
        {
            CPD_Project project = MasterDocument as CPD_Project;
            if (project == null) return false;
            // Closing one editor does not disturb the loop, since MdiChildren gives a new array.
            foreach (Form f in MdiChildren)
                if (f is CPDIChild && ((CPDIChild)f).MasterProject == project)
                {
                    f.Close();
                    // An editor that refuses to close keeps the whole project open.
                    if (!f.IsDisposed) return false;
                }
            if (project.ModifiedFlag && ShouldSaveFile == 2)
            {
                DialogResult answer = MessageBox.Show(this, string.Format("Save the changes of project \"{0}\"?", project.NazwaProjektu), Text,
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (answer == DialogResult.Cancel) return false;
                // Yes turns the call into a save, No into a close without saving.
                ShouldSaveFile = answer == DialogResult.Yes ? 1 : 0;
            }
            if (project.ModifiedFlag && ShouldSaveFile == 1) SaveProject(project, null);
            // A run of this project is stopped before the project goes.
            if (project == fOnlineProject) StopSimulation_Click(this, EventArgs.Empty);
            fProjects.Remove(project);
            TreeNode root = FindNodeByTag(tvPOU.Nodes, project);
            if (root != null) root.Remove();
            // Registered callbacks run once the project is out of the list and the tree.
            project.NotifyClosed();
            UpdateCommands();
            return true;
        }

        public bool SaveFileAsAndCloseProject(object MasterDocument, string NewName)
        {
            SaveProject(MasterDocument as CPD_Project, NewName);
            // Saved under NewName, then closed without asking.
            return CloseProjectFile(MasterDocument, 0);
        }

        public ICPDev_ProjManip GetProjectManip(object MasterDocument) { return MasterDocument as CPD_Project; }

        public bool LaunchConfigurerTool(object MasterDocument, out string error_message)
        {
            error_message = null;
            // No configurer tool is available: false, with no message.
            return false;
        }

        public object IsProjectFileOpen(string FName)
        {
            // Full paths are compared ignoring case, so a relative name and the full path of one
            // file match.
            return fProjects.Find(p => string.Equals(Path.GetFullPath(p.FileLocation), Path.GetFullPath(FName), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// An empty project, saved at once under NewFileName.
        /// </summary>
        public object CreateNewProject(string NewFileName, out string FutLoadMsg)
        {
            FutLoadMsg = null;
            CPD_Project project = new CPD_Project(NewFileName);
            // The empty project is written at once, replacing any file at that path.
            project.SaveToFile(NewFileName);
            AddProject(project);
            return project;
        }

        /// <summary>
        /// Every compiler setting is 0.
        /// </summary>
        public int GetDefaultCompilerSetting(int SettingType) { return 0; }
        public int GetCompilerSettingForProject(int SettingType, object MasterDocument) { return GetDefaultCompilerSetting(SettingType); }

        public CPDIChild CreateInternalEditorWindow(string EditorCompilerGUID, bool FillAsNew)
        {
            PelleRaLangEditorCompiler editor = fEditors.Find(ed => ed.PelleRaEditorGUID == EditorCompilerGUID);
            // The editor class is created by name from its assembly ("PelleRa" when none is
            // named); an unknown GUID or a class that is not a CPDIChild gives null.
            CPDIChild child = editor == null ? null : Activator.CreateInstance(editor.EditorAssemblyModuleName ?? "PelleRa", editor.EditorAssemblyClassName).Unwrap() as CPDIChild;
            // The editor opens inside this window.
            if (child != null) child.MdiParent = this;
            return child;
        }

        public void NotifyWindowTreeProjectChange(object MasterDocument)
        {
            CPD_Project project = MasterDocument as CPD_Project;
            if (project == null) return;
            // the editors' dictionary (ProjectParsed) follows the items of the project
            List<Map_FileLine_POU> map;
            // Every call reparses the project (scan only), so the editors' view of it follows each
            // change.
            project.fProjectParserUpdater.Update(null, out map);
            TreeNode root = FindNodeByTag(tvPOU.Nodes, project);
            tvPOU.BeginUpdate();
            // Without a root yet, UpdateNodes adds a new one.
            project.UpdateNodes(tvPOU.Nodes, root, root != null);
            tvPOU.EndUpdate();
        }

        /// <summary>
        /// An item was changed (renamed, its properties): its project is modified, its tree updated.
        /// </summary>
        public void ExecContentChangedForCtrl(object ChangedItem)
        {
            SetModified(ChangedItem);
            // With no project found, NotifyWindowTreeProjectChange does nothing.
            NotifyWindowTreeProjectChange(ProjectOf(ChangedItem));
        }

        /// <summary>
        /// A variable list for the project; any other object gives it a null project.
        /// </summary>
        public IFormVariableList PrepareVariableListWindow(object MasterDocument) { return new FormVariableList(MasterDocument as CPD_Project); }

        #endregion
    }
}
