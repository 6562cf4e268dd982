/*
 * Keeps the five parts of a project (libraries, user types, global variables, POUs and tasks),
 * writes them into one XML document and reads such a document back into a new project.
 * CreateDocument serves both saving and building: CPD_ProjectParserUpdater saves it to a temporary
 * file, has it converted to ST, finds which lines each item's text took, then either builds code
 * or only scans, and keeps the parse that editors query. LoadFromFile rebuilds items through
 * AddItem, links each task to its programs only after every item exists, and clears the modified
 * flag that AddItem raised. The ICPDev_ProjManip members let modules list, add, change and delete
 * global variables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using PelleRa.Public;
using PelleRa.SADlg;
using PelleRa.STComp04;
using STParser = PelleRa.STComp05.STParser;
using STTokenizer = PelleRa.STComp05.STTokenizer;
using LocationList = PelleRa.STComp05.LocationList;

namespace PelleRa.CPD_Objects
{
    /// <summary>
    /// The open project: libraries, user types, global variables, POUs and tasks. Its file is the
    /// XML STLangHelper.ConvertPelleRaDocToCST turns into ST: PROJECT with LIBRARY/PKG/IMP,
    /// USER_TYPES, GLOBAL/ITEM, POU/ITEM and TASK/ITEM; an ITEM holds the ST text the compiler
    /// reads and the element the item itself writes (SetDataToXmlSrc).
    /// </summary>
    public class CPD_Project : CPD_Objs, ICPDev_ProjManip
    {
        /// <summary>
        /// Shared by every project: the name given to the user types section and the label of its
        /// tree node.
        /// </summary>
        public static string DefaultTypesName = "User types";

        /// <summary>
        /// Filled from the PROJECT attributes on load and written back by CreateDocument;
        /// NazwaProjektu starts as the file name without its extension and is also the text of the
        /// root tree node.
        /// </summary>
        public string NazwaProjektu, Subject, CompanyProject, WersjaProjektu, ManagerProject, FileLocation;
        /// <summary>
        /// The description of the virtual machine the project compiles for.
        /// </summary>
        public string VMachineFileDescription = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigManager.ROM.ReadConfigString("INSTALL.VMDescription", "VM/PelleRaVM.xml"));
        /// <summary>
        /// Raised through SetModifiedFlag; cleared by SaveToFile, by the end of LoadFromFile and by
        /// ResetModifiedFlag.
        /// </summary>
        public bool ModifiedFlag;
        public ImportedPackages ImpLibs = new ImportedPackages();
        public CPD_TypeSection UserTypes = new CPD_TypeSection();
        /// <summary>
        /// AddItem chooses the list by the item's class, so GlobVars only receives STVariable items
        /// and Tasks only STTask items.
        /// </summary>
        public IdentifierList GlobVars = new IdentifierList(), POUs = new IdentifierList(), Tasks = new IdentifierList();
        /// <summary>
        /// Internal so the main window can reach the parse directly (GetProjectInfo, BuildProject,
        /// NotifyWindowTreeProjectChange).
        /// </summary>
        internal CPD_ProjectParserUpdater fProjectParserUpdater;
        /// <summary>
        /// Callbacks with their parameters, in the order they were registered.
        /// </summary>
        private List<KeyValuePair<ICPDev_ProjectClosedDelegate, object>> fAfterClose = new List<KeyValuePair<ICPDev_ProjectClosedDelegate, object>>();
        /// <summary>
        /// Nesting depth of BeginUpdateVariable/EndUpdateVariable.
        /// </summary>
        private int fUpdateLevel;

        public CPD_Project(string FileName)
        {
            FileLocation = FileName;
            NazwaProjektu = Path.GetFileNameWithoutExtension(FileName);
            UserTypes.PNazwa = DefaultTypesName;
            UserTypes.PhysCodeKbd = string.Empty;
            UserTypes.DefinedSourceLanguage = (int)ObjLanguageID.langST;
            GlobVars.InternalListName = "Global variables";
            POUs.InternalListName = "POUs";
            Tasks.InternalListName = "Tasks";
            // Each part points back at the project, which is how ProjectOf in the main window
            // climbs from an item to its project.
            foreach (CPD_Objs part in new CPD_Objs[] { ImpLibs, UserTypes, GlobVars, POUs, Tasks })
                part.SetParentCPD_Object(this);
            // All three lists and the library list share the main window's project menu, so
            // Program.MainForm has to exist before any project is built.
            foreach (IdentifierList list in new IdentifierList[] { GlobVars, POUs, Tasks })
                list.SetPopupMenu(ReturnPopupMenu());
            ImpLibs.SetPopupMenu(ReturnPopupMenu());
            // Created last, once the parts it will read are in place; no parse exists until its
            // Update first runs.
            fProjectParserUpdater = new CPD_ProjectParserUpdater(this);
        }

        /// <summary>
        /// What the editors ask about the project: the parse of its last build.
        /// </summary>
        public ICPDev_CurrentProjectInfo ProjectParsed { get { return fProjectParserUpdater.ProjectArg; } }

        public override ContextMenuStrip ReturnPopupMenu() { return Program.MainForm.pmProjectCtx; }

        public override DialogResult ShowPropPage(Form parent)
        {
            return new TreeItems.CPD_ProjectForm() { Item = this }.ShowDialog(parent);
        }

        /// <summary>
        /// True when no global variable, POU, task or library but IdentToSkip is named Name.
        /// </summary>
        public bool IsUniqueIdentifier(string Name, STIdentificator IdentToSkip)
        {
            // IdentToSkip lets a rename keep its own name: renaming "Main" to "Main" passes
            // because the item itself is skipped. The user types section is not searched.
            foreach (IdentifierList list in new IdentifierList[] { GlobVars, POUs, Tasks })
                if (list.QueryLIdentifier(Name, IdentToSkip) != null) return false;
            return ImpLibs.QueryPName(Name, IdentToSkip) == null;
        }

        /// <summary>
        /// Base followed by the first number that gives a name not used in the project.
        /// </summary>
        public string UniqueName(string Base)
        {
            // Starts from Base plus "1" (for "Program", "Program1") and lets IncreaseItemNumber
            // change the number until no global, POU, task or library uses the name.
            string name = Base + "1";
            while (!IsUniqueIdentifier(name, null)) name = STUtils.IncreaseItemNumber(name);
            return name;
        }

        public void AddItem(STIdentificator Item)
        {
            // Variables go to GlobVars, tasks to Tasks, and anything else (programs, functions,
            // function blocks) to POUs; the tree is left for the caller to update.
            Item.SetParentCPD_Object(this);
            (Item is STVariable ? GlobVars : Item is STTask ? Tasks : POUs).Lista.Add(Item);
            SetModifiedFlag(true);
        }

        public bool AddOrUpdateLib(STPackage NewLib)
        {
            // Whatever AddOrReplaceLib reports is passed on; the modified flag is not touched
            // here.
            return ImpLibs.AddOrReplaceLib(NewLib);
        }

        /// <summary>
        /// Removes a global variable, POU, task or library, closes its editors (without storing
        /// them) and updates the tree. ClassNotFound: the item is none of these.
        /// </summary>
        public bool RemoveItemFromProject(MDIForm MainForm, STIdentificator Item, out bool ClassNotFound)
        {
            // Editors are closed before the item leaves its list, so no open editor is left
            // showing an item outside the project.
            ClassNotFound = false;
            foreach (Form f in MainForm.MdiChildren)
            {
                CPDIChild child = f as CPDIChild;
                if (child != null && child.DisplayElement == Item)
                {
                    child.DisplayElement = null;
                    child.Close();
                }
            }
            // Stops at the first list that removes the item: libraries first, then globals, POUs
            // and tasks.
            if (!ImpLibs.ImpPkgList.Remove(Item as STPackage) && !GlobVars.Lista.Remove(Item) && !POUs.Lista.Remove(Item) && !Tasks.Lista.Remove(Item))
            {
                ClassNotFound = true;
                return false;
            }
            // Every task drops the removed program from its calls, so a later CreateDocument
            // writes no task line naming it.
            foreach (STTask task in Tasks.Lista)
                task.CallProgram.Remove(Item as STProgram);
            SetModifiedFlag(true);
            // The tree update also reparses the project without the item.
            MainForm.NotifyWindowTreeProjectChange(this);
            return true;
        }

        public override void UpdateNodes(TreeNodeCollection Kolekcja, TreeNode Parent, bool IsUpdate)
        {
            // On an update Parent is the existing root node and is reused; otherwise a new root is
            // appended to Kolekcja.
            TreeNode root = IsUpdate ? Parent : Kolekcja.Add(NazwaProjektu);
            root.Text = NazwaProjektu;
            root.Tag = this;
            root.ContextMenuStrip = ReturnPopupMenu();
            CPD_Objs.SetIconsForNode(root, 1);
            // Child i of the root stands for parts[i] in this fixed order. The first call finds no
            // children and appends all five; later calls find them and update each in place.
            CPD_Objs[] parts = new CPD_Objs[] { ImpLibs, UserTypes, GlobVars, POUs, Tasks };
            for (int i = 0; i < parts.Length; i++)
            {
                if (i < root.Nodes.Count)
                    parts[i].UpdateNodes(root.Nodes, root.Nodes[i], true);
                else if (parts[i] != UserTypes)
                    parts[i].UpdateNodes(root.Nodes, root, false);
                else
                {
                    // The user types node is created here with its tag and menu and handed over as
                    // Parent, unlike the other parts, which add their own node.
                    TreeNode node = root.Nodes.Add(DefaultTypesName);
                    node.Tag = UserTypes;
                    node.ContextMenuStrip = UserTypes.ReturnPopupMenu();
                    UserTypes.UpdateNodes(root.Nodes, node, false);
                }
            }
        }

        #region File

        /// <summary>
        /// These codes go into the type attribute and are read back by LoadFromFile's switch; null
        /// for other categories, which makes CreateDocument leave such library members out.
        /// </summary>
        private static string ItemType(STIdentificator Item)
        {
            switch (Item.TypeCat)
            {
                case STTypeCat.tcProgram: return "PRG";
                case STTypeCat.tcUserFunction: return "FUN";
                case STTypeCat.tcFunctionBlock: return "FBLK";
                case STTypeCat.tcVariable: return "VAR";
                case STTypeCat.tcTask: return "TSK";
                default: return null;
            }
        }

        /// <summary>
        /// With Text null the element stays empty; otherwise the text goes in as CDATA.
        /// </summary>
        private static XmlElement AddElement(XmlDocument doc, XmlElement Parent, string Name, string Text)
        {
            XmlElement el = doc.CreateElement(Name);
            Parent.AppendChild(el);
            if (Text != null) el.AppendChild(CPD_Objs.CreateCDataSection(doc, el, Text));
            return el;
        }

        /// <summary>
        /// ITEM: type, name, disabled (read by the compiler), the ST text, the item's own element
        /// and what that lacks: comment, editor, language, editor data; init and address of a
        /// variable.
        /// </summary>
        private static XmlElement WriteItem(XmlDocument doc, XmlElement Parent, STIdentificator Item, string Text)
        {
            XmlElement el = AddElement(doc, Parent, "ITEM", Text);
            el.SetAttribute("type", ItemType(Item));
            el.SetAttribute("name", Item.LNazwa);
            // LoadFromFile treats only "1" as disabled.
            el.SetAttribute("disabled", Item.DisabledItem ? "1" : "0");
            el.SetAttribute("comment", Item.UserComment ?? string.Empty);
            el.SetAttribute("editor", Item.EditorCompilerGUID ?? string.Empty);
            el.SetAttribute("lang", Item.DefinedSourceLanguage.ToString());
            // The item adds its own data inside the ITEM element, next to the attributes written
            // above.
            Item.SetDataToXmlSrc(doc, el);
            if (Item.EditorSupportData != null) AddElement(doc, el, "EDITOR_DATA", Item.EditorSupportData);
            STVariable v = Item as STVariable;
            // Written only when an init value is set, so on load the presence of the attribute
            // tells an empty init value from none.
            if (v != null && v.HasInitValue) el.SetAttribute("init", v.InitValue);
            if (v != null && v.IsLocated) el.SetAttribute("at", v.VarLocDescr);
            return el;
        }

        public XmlDocument CreateDocument()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement prj = doc.CreateElement("PROJECT");
            // The root element name comes from the install settings; PROJECT sits directly below
            // it, the path LoadFromFile searches.
            doc.AppendChild(doc.CreateElement(ConfigManager.ROM.gPelleRaRootConst)).AppendChild(prj);
            // Name/value pairs taken two at a time; a null value is written as an empty attribute.
            string[] attrs = { "name", NazwaProjektu, "subject", Subject, "company", CompanyProject, "version", WersjaProjektu, "manager", ManagerProject };
            for (int i = 0; i < attrs.Length; i += 2)
                prj.SetAttribute(attrs[i], attrs[i + 1] ?? string.Empty);
            XmlElement list = AddElement(doc, prj, "LIBRARY", null);
            foreach (STPackage pkg in ImpLibs.ImpPkgList)
            {
                XmlElement el = AddElement(doc, list, "PKG", null);
                el.SetAttribute("name", pkg.PNazwa);
                // LoadFromFile reads only the name and filename of a PKG back.
                el.SetAttribute("version", pkg.MyVersionStamp.ToString());
                el.SetAttribute("filename", pkg.Lib_DiskFileName);
                foreach (STIdentificator id in pkg.Members.Lista)
                    if (ItemType(id) != null)
                    {
                        XmlElement imp = AddElement(doc, el, "IMP", null);
                        imp.SetAttribute("name", id.LNazwa);
                        imp.SetAttribute("type", ItemType(id));
                    }
            }
            AddElement(doc, prj, "USER_TYPES", UserTypes.PhysCodeKbd);
            list = AddElement(doc, prj, "GLOBAL", null);
            foreach (STIdentificator id in GlobVars.Lista)
                WriteItem(doc, list, id, id.PhysCodeKbd);
            list = AddElement(doc, prj, "POU", null);
            foreach (STIdentificator id in POUs.Lista)
                WriteItem(doc, list, id, id.PhysCodeKbd);
            list = AddElement(doc, prj, "TASK", null);
            foreach (STTask task in Tasks.Lista)
            {
                // A task's text is the names of the programs it calls, one per line: a task
                // calling Main and Aux gets "Main\r\nAux".
                XmlElement el = WriteItem(doc, list, task, string.Join("\r\n", task.CallProgram.ConvertAll(p => p.LNazwa).ToArray()));
                // Both numbers are written in decimal and parsed back with int.TryParse.
                el.SetAttribute("loop_kind", task.TaskType.ToString());
                el.SetAttribute("interval", task.TimeInterval.ToString());
            }
            return doc;
        }

        public void SaveToFile(string FileName)
        {
            // FileLocation and the flag change only after Save returns, so a failing save leaves
            // the old location and the modified state as they were.
            CreateDocument().Save(FileName);
            FileLocation = FileName;
            ModifiedFlag = false;
        }

        /// <summary>
        /// Reads a project file; null (and the reason in Infos) when it cannot. Libraries that
        /// cannot load stay in the project under their name, with an error in Infos.
        /// </summary>
        public static CPD_Project LoadFromFile(string FileName, LocationList Infos)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // Any failure to read or parse the XML ends the load here.
                doc.Load(FileName);
            }
            catch (Exception e)
            {
                Infos.ReportError(string.Format("The project file \"{0}\" could not be read: {1}", FileName, e.Message));
                return null;
            }
            // The same root path that CreateDocument writes.
            XmlElement prjEl = doc.SelectSingleNode(ConfigManager.ROM.gPelleRaRootConst + "/PROJECT") as XmlElement;
            if (prjEl == null)
            {
                Infos.ReportError(string.Format(PelleRaShared.msg_c280, FileName, ConfigManager.ROM.gPelleRaRootConstFriendlyName));
                return null;
            }
            // GetAttribute returns an empty string for a missing attribute, so an absent name
            // gives an empty project name.
            CPD_Project prj = new CPD_Project(FileName);
            prj.NazwaProjektu = prjEl.GetAttribute("name");
            prj.Subject = prjEl.GetAttribute("subject");
            prj.CompanyProject = prjEl.GetAttribute("company");
            prj.WersjaProjektu = prjEl.GetAttribute("version");
            prj.ManagerProject = prjEl.GetAttribute("manager");
            foreach (XmlElement el in prjEl.SelectNodes("LIBRARY/PKG"))
            {
                STPackage pkg = new STPackage();
                pkg.PNazwa = el.GetAttribute("name");
                // The package is added whatever LoadBrowseAppLibrary returns, under the name
                // stored in the file.
                pkg.LoadBrowseAppLibrary(el.GetAttribute("filename"), Infos, null);
                prj.AddOrUpdateLib(pkg);
            }
            prj.UserTypes.PhysCodeKbd = CPD_Objs.ExtractTextContentEx(prjEl.SelectSingleNode("USER_TYPES"));
            // The union keeps document order: global variables, then POUs, then tasks.
            foreach (XmlElement el in prjEl.SelectNodes("GLOBAL/ITEM|POU/ITEM|TASK/ITEM"))
            {
                STIdentificator item;
                switch (el.GetAttribute("type"))
                {
                    case "VAR": item = new STVariable(); break;
                    case "PRG": item = new STProgram(); break;
                    case "FUN": item = new STFunction(); break;
                    case "FBLK": item = new STFunctionBlock(); break;
                    case "TSK": item = new STTask(); break;
                    // An ITEM with an unknown type is skipped without a message.
                    default: continue;
                }
                item.PNazwa = el.GetAttribute("name");
                item.PhysCodeKbd = CPD_Objs.ExtractTextContent(el);
                foreach (XmlNode own in el.ChildNodes)
                    if (own is XmlElement) item.GetDataFromXmlSrc(doc, (XmlElement)own, 0);
                // Set after the item's own data is read, so these attributes win over anything
                // that data set.
                item.DisabledItem = el.GetAttribute("disabled") == "1";
                item.UserComment = el.GetAttribute("comment");
                item.EditorCompilerGUID = el.GetAttribute("editor");
                // A missing or non-numeric lang leaves DefinedSourceLanguage at 0, since TryParse
                // writes 0 on failure.
                int.TryParse(el.GetAttribute("lang"), out item.DefinedSourceLanguage);
                if (el.SelectSingleNode("EDITOR_DATA") != null) item.EditorSupportData = CPD_Objs.ExtractTextContentEx(el.SelectSingleNode("EDITOR_DATA"));
                STVariable v = item as STVariable;
                if (v != null)
                {
                    // HasInitValue follows the presence of the attribute, which WriteItem writes
                    // only when set.
                    v.HasInitValue = el.HasAttribute("init");
                    v.InitValue = el.GetAttribute("init");
                    v.VarLocDescr = el.GetAttribute("at");
                }
                STTask task = item as STTask;
                if (task != null)
                {
                    // As with lang, an unreadable value gives 0.
                    int.TryParse(el.GetAttribute("loop_kind"), out task.TaskType);
                    int.TryParse(el.GetAttribute("interval"), out task.TimeInterval);
                }
                // AddItem raises the modified flag for each item, which the end of the load clears
                // again.
                prj.AddItem(item);
            }
            // Done after every item is loaded, so a task may name a program stored later in the
            // file. "Main\r\nAux" splits into Main and Aux; a name that matches no STProgram among
            // the POUs is dropped.
            foreach (STTask task in prj.Tasks.Lista)
                foreach (string name in task.PhysCodeKbd.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    STProgram p = prj.POUs.QueryLIdentifier(name.Trim(), null) as STProgram;
                    if (p != null) task.CallProgram.Add(p);
                }
            // A freshly read project counts as unchanged.
            prj.ModifiedFlag = false;
            return prj;
        }

        #endregion

        #region ICPDev_ProjManip

        /// <summary>
        /// Looks the variable up by its user name; the message is null when it is found.
        /// </summary>
        private STVariable FindGlobal(SCPDev_VarInfo Var, out string errorMessage)
        {
            STVariable v = GlobVars.QueryLIdentifier(Var.UserVarName, null) as STVariable;
            errorMessage = v == null ? string.Format("No global variable \"{0}\".", Var.UserVarName) : null;
            return v;
        }

        /// <summary>
        /// Built lazily: each SCPDev_VarInfo is made while the caller iterates, and changing
        /// GlobVars during that iteration makes the list enumerator throw.
        /// </summary>
        public IEnumerable<SCPDev_VarInfo> GetGlobalVariables()
        {
            foreach (STIdentificator id in GlobVars.Lista)
            {
                STVariable v = (STVariable)id;
                SCPDev_VarInfo info = new SCPDev_VarInfo();
                // User and physical names and types are the same value here.
                info.UserVarName = info.PhysVarName = v.LNazwa;
                info.UserTypeName = info.PhysTypeName = v.VarTypeAsString;
                info.Located = v.IsLocated;
                info.UserAddress = v.VarLocDescr;
                info.UserInitValue = v.InitValue;
                info.VariableFlags = (VarVarFlags)(v.VarVisibility & 0xC0FF);
                info.Comment = v.UserComment;
                yield return info;
            }
        }

        public bool AddGlobalVariable(ref SCPDev_VarInfo newVar, out string errorMessage)
        {
            // The name must be free among globals, POUs, tasks and libraries.
            errorMessage = IsUniqueIdentifier(newVar.UserVarName, null) ? null : string.Format("The name \"{0}\" is used in the project already.", newVar.UserVarName);
            if (errorMessage != null) return false;
            STVariable v = new STVariable();
            v.PNazwa = newVar.UserVarName;
            // The global bit is added to whatever flags the caller gave.
            v.VarVisibility = (int)newVar.VariableFlags | STVariable.vvGlobal;
            AddItem(v);
            // The new variable carries only its name and flags so far; passing newVar as both old
            // and new finds it by that name and sets its type, init value, address and comment.
            return ChangeGlobalVariableParam(newVar, newVar, out errorMessage);
        }

        public bool ChangeGlobalVariableParam(SCPDev_VarInfo oldVar, SCPDev_VarInfo newVar, out string errorMessage)
        {
            STVariable v = FindGlobal(oldVar, out errorMessage);
            if (v == null) return false;
            // The address is handed on only for a located variable, else null.
            v.LNazwa = newVar.UserVarName;
            TreeItems.CPD_VariableForm.AssignVariable(v, newVar.UserTypeName, newVar.UserInitValue, newVar.Located ? newVar.UserAddress : null, newVar.Comment);
            SetModifiedFlag(true);
            return true;
        }

        public bool DeleteGlobalVariable(SCPDev_VarInfo oldVar, out string errorMessage)
        {
            bool classNotFound;
            STVariable v = FindGlobal(oldVar, out errorMessage);
            // The removal closes the variable's open editors in the main window and updates its
            // tree.
            return v != null && RemoveItemFromProject(Program.MainForm, v, out classNotFound);
        }

        public bool AddGlobalVariables(SCPDev_VarInfo[] newVars, out string errorMessage)
        {
            errorMessage = null;
            // Stops at the first failure; variables added before it stay. With three variables and
            // the second name taken, the first is kept, the result is false and the message names
            // the second.
            for (int i = 0; i < newVars.Length; i++)
                if (!AddGlobalVariable(ref newVars[i], out errorMessage)) return false;
            return true;
        }

        public bool DeleteGlobalVariables(SCPDev_VarInfo[] oldVars, out string errorMessage)
        {
            errorMessage = null;
            // Same as adding: deletions made before a failure are kept.
            foreach (SCPDev_VarInfo v in oldVars)
                if (!DeleteGlobalVariable(v, out errorMessage)) return false;
            return true;
        }

        public void RegisterProcAfterClose(ICPDev_ProjectClosedDelegate notify, object Param)
        {
            fAfterClose.Add(new KeyValuePair<ICPDev_ProjectClosedDelegate, object>(notify, Param));
        }

        /// <summary>
        /// Calls what RegisterProcAfterClose registered; the main window calls it when it closes
        /// the project.
        /// </summary>
        internal void NotifyClosed()
        {
            // Called in registration order; the list is kept, so each further call of NotifyClosed
            // calls them all again.
            foreach (KeyValuePair<ICPDev_ProjectClosedDelegate, object> proc in fAfterClose)
                proc.Key(this, proc.Value);
        }

        /// <summary>
        /// Calls nest; only the outermost End refreshes the tree.
        /// </summary>
        public void BeginUpdateVariable() { fUpdateLevel++; }

        public bool EndUpdateVariable(out string errorMessage)
        {
            errorMessage = null;
            // The tree (and the reparse that comes with it) is refreshed when the level drops from
            // 1 to 0; an End without a Begin does nothing. The result is true with no message in
            // every case.
            if (fUpdateLevel > 0 && --fUpdateLevel == 0) Program.MainForm.NotifyWindowTreeProjectChange(this);
            return true;
        }

        public int GetUpdateVariableStatus() { return fUpdateLevel; }

        /// <summary>
        /// Adds to the modified state: false leaves it as it is (ResetModifiedFlag clears it).
        /// </summary>
        public void SetModifiedFlag(bool mask) { ModifiedFlag |= mask; }

        public void ResetModifiedFlag() { ModifiedFlag = false; }

        #endregion
    }

    /// <summary>
    /// The parser of a project and the result of its last parse; GetProjectInfo hands it to the
    /// editors, which read fProjectArg and fProjectParser.
    /// </summary>
    public class CPD_ProjectParserUpdater : ICPDev_CurrentProjectInfo
    {
        /// <summary>
        /// The project whose CreateDocument each Update parses.
        /// </summary>
        private CPD_Project fProject;
        /// <summary>
        /// Result of the last Update; the Get... members below answer from it.
        /// </summary>
        private STParser.ParserArguments fProjectArg;
        private STParser fProjectParser = new STParser();
        private STTokenizer fProjectTokenizer = new STTokenizer();

        internal CPD_ProjectParserUpdater(CPD_Project Project) { fProject = Project; }

        internal STParser.ParserArguments ProjectArg { get { return fProjectArg; } }
        internal STParser ProjectParser { get { return fProjectParser; } }
        internal STTokenizer ProjectTokenizer { get { return fProjectTokenizer; } }

        /// <summary>
        /// Address of a located variable (%MW10, ...); Message tells why it is not Found, or warns.
        /// </summary>
        public int SeeHardwareMap(string VarLocDescr, out bool Found, out string Message)
        {
            // The address text is parsed as a located-variable token starting at 0.
            LocationList errors = new LocationList();
            int size;
            int address = fProjectParser.SeeHWAllocMap(new STComp05.BasicToken(VarLocDescr, STComp05.STTokenType.ttVarLocDesc, 0), errors, out size);
            // Warnings alone still count as found; Message then holds the first of them.
            Found = !errors.HasErrors();
            Message = errors.Items.Count > 0 ? errors.Items[0].Description : null;
            return address;
        }

        /// <summary>
        /// Parses the project anew (ProjectArg); with CodeFile it builds it into CodeFile, its debug
        /// file and listing. Map: the lines of the ST text each item took.
        /// </summary>
        internal LocationList Update(string CodeFile, out List<Map_FileLine_POU> Map)
        {
            // A new name each time, from a GUID. The converter reads a file, so the document is
            // saved first and the file deleted once the ST text exists.
            string file = MDIForm.CreateTempFileName("project", "xml"), src;
            LocationList infos;
            fProject.CreateDocument().Save(file);
            bool ok = STComp05.STLangHelper.ConvertPelleRaDocToCST(file, out src, null, out infos), done;
            File.Delete(file);
            Map = new List<Map_FileLine_POU>();
            // Carriage returns are removed from the generated ST and from each item's text alike,
            // so CRLF against LF line ends cannot stop the match; lines are then counted by '\n'.
            string flat = (src ?? string.Empty).Replace("\r", string.Empty);
            // Globals, user types and POUs get line ranges; tasks, whose text is only program
            // names, get none.
            foreach (STIdentificator id in fProject.GlobVars.Lista.Concat(new STIdentificator[] { fProject.UserTypes }).Concat(fProject.POUs.Lista))
            {
                string code = (id.PhysCodeKbd ?? string.Empty).Replace("\r", string.Empty);
                // The first ordinal occurrence is taken; empty text is skipped because IndexOf of
                // an empty string would give 0.
                int at = code.Length > 0 ? flat.IndexOf(code, StringComparison.Ordinal) : -1;
                if (at < 0) continue;
                Map_FileLine_POU range = new Map_FileLine_POU();
                range.MinRange = LineAt(flat, at);
                range.MaxRange = LineAt(flat, at + code.Length) + 1;
                range.ItemContent = id;
                Map.Add(range);
            }
            // A full build happens only when the conversion succeeded and a code file is given.
            if (ok && CodeFile != null)
                fProjectArg = fProjectParser.BuildProgramFiles(src, fProject.VMachineFileDescription, fProject.FileLocation, CodeFile, out done, 0, 0, 0, 0);
            else
            {
                // a parse: all the scan stages, no code
                fProjectArg = fProjectParser.PrepareCompilationArguments(fProject.VMachineFileDescription, out done, fProject.FileLocation, 1 | STParser.optStopParsingAfterScan, 0, 0, 0);
                // Without a code file, or after a failed conversion, only the scan stages run, and
                // only when both the conversion and the preparation succeeded.
                if (ok && done) fProjectParser.DoCompilationProcess(fProjectArg, src);
            }
            // Conversion messages come first, the parser's follow.
            infos.Items.AddRange(fProjectArg.Errors.Items);
            return infos;
        }

        private static int LineAt(string Text, int Index)
        {
            int line = 1;
            for (int i = 0; i < Index; i++)
                if (Text[i] == '\n') line++;
            return line;
        }

        /// <summary>
        /// These members answer from the ParserArguments of the last Update, so they change only
        /// when the project is parsed again.
        /// </summary>
        public string[] GetAllUserAvailTypeNames() { return fProjectArg.GetAllUserAvailTypeNames(); }
        public IEnumerable<SCPDev_TypeInfo> GetAllUserTypeInfo() { return fProjectArg.GetAllUserTypeInfo(); }
        public IEnumerable<SCPDev_VarInfo> GetAllGlobalVarsInfo() { return fProjectArg.GetAllGlobalVarsInfo(); }
        public IEnumerable<SCPDev_FBlkInfo> GetAllFuncBlockInfo() { return fProjectArg.GetAllFuncBlockInfo(); }
        public IEnumerable<SCPDev_FuncInfo> GetAllFunctionInfo() { return fProjectArg.GetAllFunctionInfo(); }
        public IEnumerable<SCPDev_VarInfo> GetLocalVarCtxInfo(string CurrentCodeText) { return fProjectArg.GetLocalVarCtxInfo(CurrentCodeText); }
        public IEnumerable<SCPDev_VarInfo> GetGlobalVarInLocalCtxInfo(string CurrentCodeText) { return fProjectArg.GetGlobalVarInLocalCtxInfo(CurrentCodeText); }
    }
}
