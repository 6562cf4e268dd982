/*
 * Hosts an ActiveX text editor control as a child editor window for the source text of one ST
 * program, function or function block in a CPD_Project. Text passes between the element's
 * PhysCodeKbd and the control through LoadDataFromMaster and StoreDataToMaster, and storing can
 * rename the element when its header name is taken or has changed. Control events for proposals,
 * context help and mouse movement are answered from the project's parsed symbols. Menu handlers
 * add keyword and type pickers, XML code templates loaded at Load, call completion and parameter
 * hints. Other members handle printing, bookmarks, configuration reload and an online mode that
 * shows live variable values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Xml;
using System.Diagnostics;

using PelleRa.Public;
using PelleRa.SADlg;
using PelleRa.CPD_Objects;
using PelleRa.STComp04;
using CPD_Objs = PelleRa.CPD_Objects.CPD_Objs;
using STTypeCat = PelleRa.STComp04.STTypeCat;
using STFunction = PelleRa.STComp04.STFunction;
using PelleRa.STComp05;
using PelleRa.HelpDispatcher;
using DalreLia;

using ProcDCP;
using CPSim;

namespace PelleRa.Editors.ST
{
    /// <summary>
    /// Wrapper for DalreLiaor
    /// </summary>
    public class STColorized : CPDIChild
    {
        /// <summary>
        /// Defines a set of initial colorized colors
        /// </summary>
        public const string InitialColorizedColors = "$00002080, clNone, 1, 0, 0|clGreen, clNone, 0, 1, 0|clOlive, $00F0F0F0, 0, 0, 0|" +
                                              "$00F0F0F0, $00AA0D04, 0, 0, 0|clNone, clNone, 0, 0, 0|$0000AFAF, clWhite, 0, 0, 0|" +
                                              "$1040A0, clSilver, 0, 0, 0|clBlue, clNone, 1, 0, 0|clNavy, clNone, 0, 0, 0|" +
                                              "$00004000, clAqua, 0, 0, 0|clSilver, clBlack, 0, 0, 0|clGray, $00D0D0D0, 0, 0, 0|" +
                                              "clYellow, clTeal, 0, 0, 0|clGray, clYellow, 0, 0, 0|clNone, clNone, 0, 0, 0" ;
        /// <summary>
        /// The master project assigned for editing.
        /// </summary>
        public CPD_Project MasterDocument;

        /// <summary>
        /// The element associated.
        /// </summary>
        public CPD_Objs ShowingElement;
        /// <summary>
        /// Casted pointer to ShowingElement
        /// </summary>
        public STIdentificator ShowingElementIdentificator;
        /// <summary>
        /// Template items read from the XML file in STColorized_Load, in file order. It stays null
        /// when no template file is configured, and every user of it checks for null first. Each
        /// item keeps its own menu entry, so FormClosed can remove exactly the entries that were
        /// added.
        /// </summary>
        private List<CodeTemplateMenuItem> CodeSnipset = null;
        /// <summary>
        /// Separator placed in the miCodeSnipset drop-down just before the first template entry, so
        /// it exists only when at least one template item was loaded.
        /// </summary>
        private ToolStripSeparator CodeSnipsetSeparator = null;

        /// <summary>
        /// Set only by the type picker, so that the next OnSecondClose event saves that popup's
        /// width. The keyword and hint popups leave it false, so their widths are not stored.
        /// </summary>
        private bool NextCloseHandlesWidth = false;

        /// <summary>
        /// Project name given to SetupContent, combined with ContentName to form the window title
        /// in UpdateTitle.
        /// </summary>
        private string fProjectName;

        /// <summary>
        /// Proposal names. Entry i here goes with entry i in gAllDescr, because both are added in
        /// the same loop iteration and both lists are cleared together before each fill.
        /// </summary>
        private List<string> gAllNames = new List<string>();
        /// <summary>
        /// Display lines for proposals, written in the control's markup (\color, \column, \style).
        /// The keyword picker fills only this list and takes the names from STKeyWords directly.
        /// </summary>
        private List<string> gAllDescr = new List<string>();
        /// <summary>
        /// Scratch builder shared by the function and type description loops. Each iteration
        /// empties it with Remove(0, Length) before appending, so no text carries over between
        /// entries.
        /// </summary>
        private StringBuilder bufor = new StringBuilder();

        /// <summary>
        /// Values of a template LCID element's default attribute that mark it as the fallback
        /// comment. They are compared ignoring case, so "Yes" or "TRUE" also count.
        /// </summary>
        private static readonly string[] AllTrueForms = new string[] { "1", "yes", "true" };

        /// <summary>
        /// Builds the designer controls and starts the editor read-only until LockContents(false)
        /// unlocks it. It then applies the user configuration and tags every bookmark menu item
        /// with its index. NotifyUserConfigurationChanged must run after InitializeComponent
        /// because it writes to the control's properties.
        /// </summary>
        public STColorized()
        {
            InitializeComponent();
            axDalreLiaor1.ReadOnly = 1;
            axDalreLiaor1.ProposalOptions = 1908;
            axDalreLiaor1.ProposalColumns = "Output_parameter_,[],XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX,[],XXXXXXXX,[]";
            this.NotifyUserConfigurationChanged();
            // The Tag of each Set and Go to bookmark item is its position, 0 to 9 for the ten
            // designer items. SetBookmarkAtCurrentPos, GotoToBookmark and CheckPlacements read it
            // back as the bookmark number.
            for (int i = 0; i < this.miSetBookmarks.DropDownItems.Count; i++)
            {
                this.miSetBookmarks.DropDownItems[i].Tag = i;
            }
            for (int i = 0; i < this.miGotoBookmark.DropDownItems.Count; i++)
            {
                this.miGotoBookmark.DropDownItems[i].Tag = i;
            }

        }

        /// <summary>
        /// Runs when the window first loads. It resolves the project and the edited element,
        /// reports an error if the element is not an ST identifier, and builds the template menu
        /// from the configured XML file.
        /// </summary>
        private void STColorized_Load(object sender, EventArgs e)
        {
            MasterDocument = MasterProject as CPD_Project;
            // DisplayElement is cast to STIdentificator even though ShowingElement is typed as
            // CPD_Objs. For any other element type it is therefore null, and the null check below
            // reports it.
            ShowingElement = DisplayElement as STIdentificator;
            ShowingElementIdentificator = ShowingElement as STIdentificator;
            if (ShowingElementIdentificator == null)
            {
                Program.MainForm.ReportMessage(
                    new MessageNotifier(MessageNotifier.mnType.MsgError, PelleRaShared.msg_c106));
            }
            // Gives the control the main window's handle, converted to an int.
            axDalreLiaor1.ParentEditorWindowHandle = Program.MainForm.Handle.ToInt32();
            // wreszcie próba załadowania szablonów kodu
            String LcfTempTMPL = ConfigManager.DefaultUsr.ReadConfigString("PelleRa.ST.STColorized.TemplateFile", "?");
            // "?" is the default returned when the key is absent, so it means no template file is
            // configured. That case only posts an information message in the else branch.
            if (!"?".Equals(LcfTempTMPL, StringComparison.Ordinal))
            {
                // Application variables in the stored path are expanded before loading.
                LcfTempTMPL = Program.MainForm.EnvironmentVars.UnfoldApplicationVariable(LcfTempTMPL);
                // Any failure while loading or parsing the XML is reported with msg_c238 and the
                // exception text. Items added before the failure stay in the list and in the menu.
                try
                {
                    XmlDocument LcfDoc = new XmlDocument();
                    LcfDoc.Load(LcfTempTMPL);
                    // na końcu pliku adresuję element główny - a tutaj te elementy, które są potrzebne do wyciągania
                    XmlNodeList LcfItems = LcfDoc.SelectNodes(
                        ConfigManager.ROM.gPelleRaRootConst + "/ST_TEMPLATES/ITEM");
                    // Capacity is the number of ITEM nodes, but nodes that are not elements are
                    // skipped, so the final count can be lower.
                    CodeSnipset = new List<CodeTemplateMenuItem>(LcfItems.Count);
                    foreach (XmlNode LcfItem in LcfItems)
                    {
                        XmlElement LcfItemElem = LcfItem as XmlElement;
                        if (LcfItemElem != null)
                        {
                            CodeTemplateMenuItem LcfTemplateItem = new CodeTemplateMenuItem();
                            // Each item holds the short key typed for auto-completion, the marker
                            // string that shows where the caret goes, and the code text itself.
                            LcfTemplateItem.ShortKey = CPD_Objs.ExtractTextContentEx(LcfItemElem.SelectSingleNode("SHORT_KEY"));
                            LcfTemplateItem.CursorPos = CPD_Objs.ExtractTextContentEx(LcfItemElem.SelectSingleNode("CURSOR_POS"));
                            LcfTemplateItem.CodeToInsert = CPD_Objs.ExtractTextContentEx(LcfItemElem.SelectSingleNode("CODE"));
                            #region -- wyciąganie komentarza w najlepszej kolejności
                            // Comment choice by LCID: an exact match wins and stops the scan
                            // (priority 2). A match on the low ten bits, the primary language, is
                            // taken at priority 1, and a later such match replaces an earlier one.
                            // An element with a true default attribute is used only while nothing
                            // has matched. For example, with current LCID 0x0809, an element
                            // valued 0x0409 matches on 0x009 and is kept unless an exact 0x0809
                            // follows.
                            XmlNodeList LcfComments = LcfItemElem.SelectNodes("./NAME/LCID");
                            uint LcfSelectComment = 0x00;
                            for (int i = 0; i < LcfComments.Count; i++)
                            {
                                XmlElement LcfComm = LcfComments[i] as XmlElement;
                                if (LcfComm != null)
                                {
                                    long LcfCommLcid = STComp05.STUtils.TryParseInteger(LcfComm.GetAttribute("value"));
                                    if (LcfCommLcid == PelleRaShared.Culture.LCID)
                                    {
                                        LcfTemplateItem.UserComment = CPD_Objs.ExtractTextContentEx(LcfComm);
                                        LcfSelectComment = 0x02;
                                        break;
                                    }
                                    else if ((LcfCommLcid & 0x3FF) == (PelleRaShared.Culture.LCID & 0x3FF))
                                    {
                                        LcfTemplateItem.UserComment = CPD_Objs.ExtractTextContentEx(LcfComm);
                                        LcfSelectComment = 0x01;
                                    }
                                    else if ((STComp05.STUtils.IsInStringArray(LcfComm.GetAttribute("default"),
                                        AllTrueForms, StringComparison.CurrentCultureIgnoreCase)) &&
                                        (LcfSelectComment == 0x00))
                                    {
                                        // LcfSelectComment stays 0 here, so a later default
                                        // element replaces this one, and a later language match
                                        // replaces it too.
                                        LcfTemplateItem.UserComment = CPD_Objs.ExtractTextContentEx(LcfComm);
                                    }
                                }
                            }
                            #endregion
                            LcfTemplateItem.MenuEntry = new ToolStripMenuItem();
                            // Menu text is the short key, five spaces and the chosen comment.
                            // UserComment keeps the value CodeTemplateMenuItem starts with when no
                            // LCID element qualified.
                            LcfTemplateItem.MenuEntry.Text = String.Format("{0}     {1}",
                                LcfTemplateItem.ShortKey, LcfTemplateItem.UserComment);
                            // All template entries share one Click handler, which finds the item
                            // by comparing the sender with each MenuEntry.
                            LcfTemplateItem.MenuEntry.Click += WykonajWstawienieKodu;
                            // The separator goes in only before the first item, which keeps it
                            // between miDoAutoComplete and the template entries.
                            if (CodeSnipset.Count == 0)
                            {
                                if (CodeSnipsetSeparator == null)
                                    CodeSnipsetSeparator = new ToolStripSeparator();
                                this.miCodeSnipset.DropDownItems.Add(CodeSnipsetSeparator);
                            }
                            this.miCodeSnipset.DropDownItems.Add(LcfTemplateItem.MenuEntry);
                            CodeSnipset.Add(LcfTemplateItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Program.MainForm.ReportMessage(
                        new MessageNotifier(MessageNotifier.mnType.MsgError,
                        string.Format(PelleRaShared.msg_c238, ex.Message)));
                }
            }
            else
            {
                Program.MainForm.ReportMessage(
                    new MessageNotifier(MessageNotifier.mnType.MsgInformation, PelleRaShared.msg_c273));
            }
        }

        /// <summary>
        /// Moves focus to the main window's tvPOU tree when the main form can take focus, and pumps
        /// pending messages before disposing. Any exception raised during this sequence, including
        /// one from base.Dispose, is swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (Program.MainForm.CanFocus)
                {
                    Program.MainForm.tvPOU.Focus();
                }
                System.Windows.Forms.Application.DoEvents();
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            catch (Exception) { }
        }


        /// <summary>
        /// On close, removes the template entries and the separator that this window added to
        /// miCodeSnipset. It then makes the SECOND_PROPOSAL_CLOSE call on the control and,
        /// depending on the flag returned, a second call.
        /// </summary>
        private void STColorized_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (CodeSnipset != null)
            {
                // Removing at index 0 until the list is empty clears the list and the menu in
                // step, so each entry is removed once.
                while (CodeSnipset.Count > 0)
                {
                    this.miCodeSnipset.DropDownItems.Remove(CodeSnipset[0].MenuEntry);
                    CodeSnipset.RemoveAt(0);
                }
                if (CodeSnipsetSeparator != null)
                {
                    this.miCodeSnipset.DropDownItems.Remove(CodeSnipsetSeparator);
                }
            }
            int LcfDlgFlag = 0;
            axDalreLiaor1.InternalFindReplaceDlg(2 /* SECOND_PROPOSAL_CLOSE */, string.Empty, string.Empty, out LcfDlgFlag);
            // LcfDlgFlag is filled by the first call, and a non-zero value triggers the
            // SEARCH_VISIBLE call.
            if (LcfDlgFlag != 0)
            {
                axDalreLiaor1.InternalFindReplaceDlg(0 /* SEARCH_VISIBLE */, string.Empty, string.Empty, out LcfDlgFlag);
            }
        }

        /// <summary>
        /// Obsługa kliknięcia na kafelek szablonu kodu
        /// </summary>
        public void WykonajWstawienieKodu(object sender, EventArgs e)
        {
            // Matches the clicked ToolStripMenuItem against each template's MenuEntry by
            // reference. The first match is pasted and the search stops. Nothing happens when no
            // templates are loaded.
            if (CodeSnipset != null)
                foreach (CodeTemplateMenuItem LcfItem in CodeSnipset)
                {
                    if (LcfItem.MenuEntry == sender)
                    {
                        MakeCodePaste(LcfItem);
                        break;
                    }
                }
        }

        /// <summary>
        /// Stores the edited contents back to the project.
        /// </summary>
        public override bool StoreDataToMaster()
        {
            // Re-reads the project and element on every store. If the editor reports changes, the
            // project's ModifiedFlag is raised first. Without a project nothing is stored and
            // false is returned.
            MasterDocument = MasterProject as CPD_Project;
            ShowingElement = DisplayElement as STIdentificator;
            if ((Modified) && (MasterDocument != null))
            {
                MasterDocument.ModifiedFlag = true;
            }
            if (MasterDocument != null)
            {
                // The whole editor text becomes the element's stored code before any header check,
                // so the check works on the saved text.
                ShowingElementIdentificator.PhysCodeKbd = axDalreLiaor1.ShowText;
                // With Global.UseAutoEdVal non-zero (the default is 1), the header is split into
                // parts and the name part is validated. The split depends on the project's syntax
                // version setting, read through the parent window.
                if (ConfigManager.DefaultUsr.ReadConfigInt("Global.UseAutoEdVal", 1) != 0)
                {
                    switch (ShowingElementIdentificator.ReturnClassID())
                    {
                        // Function block: part 2 is the declared name. If another identifier
                        // already uses it, IncreaseItemNumber is applied until IsUniqueIdentifier
                        // accepts the result, and msg_a103 warns with the old and new names. When
                        // the final name differs from Nazwa, the element is renamed and the three
                        // parts are merged into new text. The editor then shows that text and the
                        // main form is told the content changed.
                        case (int)STClClassID.STidtFBlock:
                            {
                                String LcfPart01;
                                String LcfPart02;
                                String LcfPart03;
                                ICPDevAppMainWindow LcfAppWinInt = this.ParentForm as ICPDevAppMainWindow;
                                int LcfSetSetting = LcfAppWinInt.GetCompilerSettingForProject(1 /* ccsSyntaxVer */, MasterDocument);
                                STLangHelper.FBlock_SplitToParts(ShowingElementIdentificator.PhysCodeKbd, LcfSetSetting,
                                    out LcfPart01, out LcfPart02, out LcfPart03);
                                if (!(String.IsNullOrEmpty(LcfPart02)))
                                {
                                    if (!MasterDocument.IsUniqueIdentifier(LcfPart02, ShowingElementIdentificator))
                                    {
                                        // The loop body runs at least once, since entry requires
                                        // the name to be taken already. It ends only when a free
                                        // name is produced.
                                        do
                                        {
                                            LcfPart02 = STComp04.STUtils.IncreaseItemNumber(LcfPart02);
                                        }
                                        while (!MasterDocument.IsUniqueIdentifier(LcfPart02, ShowingElementIdentificator));
                                        Program.MainForm.ReportMessage(
                                            new MessageNotifier(MessageNotifier.mnType.MsgWarning,
                                                String.Format(PelleRaShared.msg_a103, ShowingElementIdentificator.Nazwa, LcfPart02)));
                                    }
                                    // Equals is case-sensitive, so a change in letter case alone
                                    // also renames the element.
                                    if (!(LcfPart02.Equals(ShowingElementIdentificator.Nazwa)))
                                    {
                                        ShowingElementIdentificator.LNazwa = LcfPart02;
                                        // StrMergeNotNull rebuilds the text from the parts with
                                        // the possibly changed name in the middle. The editor is
                                        // then reloaded so the user sees the new header.
                                        ShowingElementIdentificator.PhysCodeKbd = STComp04.STUtils.StrMergeNotNull(new String[] { LcfPart01, LcfPart02, LcfPart03 });
                                        axDalreLiaor1.ShowText = ShowingElementIdentificator.PhysCodeKbd;
                                        Program.MainForm.ExecContentChangedForCtrl(ShowingElementIdentificator);
                                    }
                                }
                                break;
                            }
                        // Function: five parts, where part 2 is the name and part 4 the return
                        // type. Uniqueness is enforced as for function blocks, and a non-empty
                        // part 4 always updates ReturnTypeAsString. The text is rebuilt from all
                        // five parts only when the name changed.
                        case (int)STClClassID.STidtFunction:
                            {
                                String LcfPart01;
                                String LcfPart02;
                                String LcfPart03;
                                String LcfPart04;
                                String LcfPart05;
                                ICPDevAppMainWindow LcfAppWinInt = this.ParentForm as ICPDevAppMainWindow;
                                int LcfSetSetting = LcfAppWinInt.GetCompilerSettingForProject(1 /* ccsSyntaxVer */, MasterDocument);
                                STLangHelper.Function_SplitToParts(ShowingElementIdentificator.PhysCodeKbd, LcfSetSetting,
                                    out LcfPart01, out LcfPart02, out LcfPart03, out LcfPart04, out LcfPart05);
                                if (!(String.IsNullOrEmpty(LcfPart02)) &&
                                    !MasterDocument.IsUniqueIdentifier(LcfPart02, ShowingElementIdentificator))
                                {
                                    do
                                    {
                                        LcfPart02 = STComp04.STUtils.IncreaseItemNumber(LcfPart02);
                                    }
                                    while (!MasterDocument.IsUniqueIdentifier(LcfPart02, ShowingElementIdentificator));
                                    Program.MainForm.ReportMessage(
                                        new MessageNotifier(MessageNotifier.mnType.MsgWarning,
                                            String.Format(PelleRaShared.msg_a103, ShowingElementIdentificator.Nazwa, LcfPart02)));
                                }
                                // The return type is stored even when the name is unchanged, so
                                // editing only the return type in the text updates the element.
                                if (!string.IsNullOrEmpty(LcfPart04))
                                {
                                    ((ShowingElementIdentificator as STFunction)).ReturnTypeAsString = LcfPart04;
                                }
                                if (!(String.IsNullOrEmpty(LcfPart02)) && !(LcfPart02.Equals(ShowingElementIdentificator.Nazwa)))
                                {
                                    ShowingElementIdentificator.LNazwa = LcfPart02;
                                    ShowingElementIdentificator.PhysCodeKbd = STComp04.STUtils.StrMergeNotNull(new String[] { LcfPart01, LcfPart02, LcfPart03, LcfPart04, LcfPart05 });
                                    axDalreLiaor1.ShowText = ShowingElementIdentificator.PhysCodeKbd;
                                    Program.MainForm.ExecContentChangedForCtrl(ShowingElementIdentificator);
                                }
                                break;
                            }
                        // Program: same handling as the function block case, using
                        // Program_SplitToParts to find the name part.
                        case (int)STClClassID.STidtProgram:
                            {
                                String LcfPart01;
                                String LcfPart02;
                                String LcfPart03;
                                ICPDevAppMainWindow LcfAppWinInt = this.ParentForm as ICPDevAppMainWindow;
                                int LcfSetSetting = LcfAppWinInt.GetCompilerSettingForProject(1 /* ccsSyntaxVer */, MasterDocument);
                                STLangHelper.Program_SplitToParts(ShowingElementIdentificator.PhysCodeKbd, LcfSetSetting,
                                    out LcfPart01, out LcfPart02, out LcfPart03);
                                if (!(String.IsNullOrEmpty(LcfPart02)))
                                {
                                    if (!MasterDocument.IsUniqueIdentifier(LcfPart02, ShowingElementIdentificator))
                                    {
                                        do
                                        {
                                            LcfPart02 = STComp04.STUtils.IncreaseItemNumber(LcfPart02);
                                        }
                                        while (!MasterDocument.IsUniqueIdentifier(LcfPart02, ShowingElementIdentificator));
                                        Program.MainForm.ReportMessage(
                                            new MessageNotifier(MessageNotifier.mnType.MsgWarning,
                                                String.Format(PelleRaShared.msg_a103, ShowingElementIdentificator.Nazwa, LcfPart02)));
                                    }
                                    if (!(LcfPart02.Equals(ShowingElementIdentificator.Nazwa)))
                                    {
                                        ShowingElementIdentificator.LNazwa = LcfPart02;
                                        ShowingElementIdentificator.PhysCodeKbd = STComp04.STUtils.StrMergeNotNull(new String[] { LcfPart01, LcfPart02, LcfPart03 });
                                        axDalreLiaor1.ShowText = ShowingElementIdentificator.PhysCodeKbd;
                                        Program.MainForm.ExecContentChangedForCtrl(ShowingElementIdentificator);
                                    }
                                }
                                break;
                            }
                        default:
                            break;
                    }
                }
                // The control's modified flag is cleared after storing, so Modified reads false
                // until the next edit.
                axDalreLiaor1.ModifiedFlag = 0;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Loads current contents from the master document to this window.
        /// </summary>
        public override bool LoadDataFromMaster()
        {
            // Shows the element's stored code. Returns false and leaves the editor unchanged when
            // the element is not an ST identifier.
            if (ShowingElementIdentificator != null)
            {
                axDalreLiaor1.ShowText = ShowingElementIdentificator.PhysCodeKbd;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Locks child, disallowing to edit the contents.
        /// </summary>
        /// <param name="Lock_Unlock"><c>True</c> when lock contents; <c>False</c> when unlock contents</param>
        public override void LockContents(bool Lock_Unlock)
        {
            base.LockContents(Lock_Unlock);
            // Locking first stores the current text to the project, so edits made before the lock
            // are kept. Unlocking only makes the control writable again.
            if (Lock_Unlock)
            {
                this.StoreDataToMaster();
                axDalreLiaor1.ReadOnly = 1;
            }
            else
            {
                axDalreLiaor1.ReadOnly = 0;
            }
        }

        /// <summary>
        /// ReadWrite access to check if child is modified.
        /// </summary>
        public override bool Modified
        {
            get
            {
                // The control keeps its modified state as an int. Any non-zero value reads as
                // true, and the setter writes 1 or 0.
                return (axDalreLiaor1.ModifiedFlag != 0);
            }
            set
            {
                if (value)
                {
                    axDalreLiaor1.ModifiedFlag = 1;
                }
                else
                {
                    axDalreLiaor1.ModifiedFlag = 0;
                }
            }
        }

        /// <summary>
        /// Wyświetla podpowiedź do edytorów na podstawie słownika projektu.
        /// </summary>
        private void axDalreLiaor1_OnShowCtx(object sender, AxDalreLia.IDalreLiaorEvents_OnShowCtxEvent e)
        {
            // Answers the control's request for proposals by filling completeList with names and
            // displayList with formatted descriptions; without a project nothing is filled.
            // Proposals are cancelled only when the current word is empty and the text just before
            // the cursor is accepted by the parser's ParseFloatI. That keeps numeric text from
            // opening the list.
            if (MasterDocument != null)
            {
                bool LcfZaniechac;
                String LcfReadAhead;
                double LcfReadDbl;
                // A non-empty current word that is not a valid identifier still gets proposals.
                // Only the empty-word case looks further back.
                if (!(STComp05.STUtils.IsValidIdentificatorName(e.currWord)))
                {
                    LcfZaniechac = false;
                    if (string.IsNullOrEmpty(e.currWord))
                    {
                        // posInLine - 1 is passed to ReadAheadCusor as the cursor position.
                        LcfReadAhead = ReadAheadCusor(e.line, e.posInLine - 1);
                        if (STComp05.STUtils.IsValidIdentificatorName(LcfReadAhead))
                        {
                            LcfZaniechac = false;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(LcfReadAhead))
                            {
                                LcfZaniechac = false;
                            }
                            else
                            {
                                // The float test needs the project parser. Without it the text
                                // counts as non-numeric and proposals go ahead.
                                if ((MasterDocument.fProjectParserUpdater.ProjectParser != null) &&
                                    MasterDocument.fProjectParserUpdater.ProjectParser.ParseFloatI(LcfReadAhead,
                                        out LcfReadDbl, MasterDocument.fProjectParserUpdater.ProjectArg.GlobalRoot))
                                {
                                    LcfZaniechac = true;
                                }
                            }
                        }
                    }
                    if (LcfZaniechac)
                    {
                        axDalreLiaor1.PrimeProposalCancel();
                        return;
                    }
                }

                // Both lists are rebuilt from scratch on each request, in this order: local
                // variables, globals visible in the current text, all globals, then functions.
                gAllNames.Clear();
                gAllDescr.Clear();
                foreach (SCPDev_VarInfo LcfVarInfo in MasterDocument.ProjectParsed.GetLocalVarCtxInfo(axDalreLiaor1.ShowText))
                {
                    // Names containing '?' are left out of the proposals, here and in the two
                    // global loops. Function names are not filtered this way.
                    if (LcfVarInfo.UserVarName.IndexOf('?') == -1)
                    {
                        gAllNames.Add(LcfVarInfo.UserVarName);
                        // In String.Format the doubled braces become literal braces of the
                        // control's markup. The kind label and its color come from the variable
                        // flags, followed by the bold name, the type, and the comment in italics.
                        gAllDescr.Add(String.Format("\\color{{{2}}}{3} " +
                                                    "\\color{{$0}}\\column{{}}\\style{{+b}}{0}\\style{{-b}} : " +
                                                    "\\color{{$C00000}}{1} " +
                                                    "\\color{{$404040}}\\style{{+i}}{4}\\style{{-i}}",
                                                    LcfVarInfo.UserVarName, LcfVarInfo.UserTypeName,
                                                    ColorVarFromFlags(LcfVarInfo.VariableFlags), NameVarFromFlags(LcfVarInfo.VariableFlags),
                                                    LcfVarInfo.Comment));
                    }
                }
                foreach (SCPDev_VarInfo LcfVarInfo in MasterDocument.ProjectParsed.GetGlobalVarInLocalCtxInfo(axDalreLiaor1.ShowText))
                {
                    if (LcfVarInfo.UserVarName.IndexOf('?') == -1)
                    {
                        gAllNames.Add(LcfVarInfo.UserVarName);
                        gAllDescr.Add(String.Format(
                            "\\color{{$800000}}Global variable " +
                            "\\color{{$0}}\\column{{}}\\style{{+b}}{0}\\style{{-b}} : " +
                            "\\color{{$C00000}}{1} " +
                            "\\color{{$404040}}\\style{{+i}}{2}\\style{{-i}}",
                            LcfVarInfo.UserVarName, LcfVarInfo.UserTypeName, LcfVarInfo.Comment));
                    }
                }
                foreach (SCPDev_VarInfo LcfVarInfo in MasterDocument.ProjectParsed.GetAllGlobalVarsInfo())
                {
                    if (LcfVarInfo.UserVarName.IndexOf('?') == -1)
                    {
                        gAllNames.Add(LcfVarInfo.UserVarName);
                        gAllDescr.Add(String.Format(
                            "\\color{{$800000}}Global variable " +
                            "\\color{{$0}}\\column{{}}\\style{{+b}}{0}\\style{{-b}} : " +
                            "\\color{{$C00000}}{1} " +
                            "\\color{{$404040}}\\style{{+i}}{2}\\style{{-i}}",
                            LcfVarInfo.UserVarName, LcfVarInfo.UserTypeName, LcfVarInfo.Comment));
                    }
                }
                foreach (SCPDev_FuncInfo LcfFuncInfo in MasterDocument.ProjectParsed.GetAllFunctionInfo())
                {
                    // Function description: a colored kind label chosen from ImplMethod, the bold
                    // name, the parameter types in order, '*' when MultiArg is set, then the
                    // return type and the comment. For example, parameters INT and REAL with
                    // MultiArg and return type BOOL give "(INT, REAL*):", then BOOL and "; " with
                    // color tags between them.
                    bufor.Remove(0, bufor.Length);
                    gAllNames.Add(LcfFuncInfo.UserFuncName);
                    switch (LcfFuncInfo.ImplMethod)
                    {
                        case FuncImplType.ftyBuildIn:
                            // These strings use single braces because Append does not format. The
                            // AppendFormat below needs doubled ones.
                            bufor.Append("\\color{$008000}Build-in function");
                            break;
                        case FuncImplType.ftyInline:
                            bufor.Append("\\color{$004000}In-line function");
                            break;
                        case FuncImplType.ftyUser:
                            bufor.Append("\\color{$00C000}User function");
                            break;
                        default:
                            bufor.Append("\\color{$C08000}Function");
                            break;
                    }
                    bufor.Append(" \\color{$0}\\column{}\\style{+b}");
                    bufor.Append(LcfFuncInfo.UserFuncName);
                    bufor.Append("\\style{-b}(");
                    for (int LcfIdx = 0; LcfIdx < LcfFuncInfo.Parameters.Length; LcfIdx++)
                    {
                        SCPDev_VarInfo LcfVarInfo = LcfFuncInfo.Parameters[LcfIdx];
                        if (LcfIdx > 0)
                        {
                            bufor.Append(", ");
                        }
                        bufor.Append(LcfVarInfo.UserTypeName);
                    }
                    if (LcfFuncInfo.MultiArg)
                        bufor.Append('*');
                    bufor.AppendFormat("):" +
                                        "\\color{{$C00000}}{0}\\color{{$0}}; " +
                                        "\\color{{$404040}}\\style{{+i}}{1}\\style{{-i}}",
                                        LcfFuncInfo.UserReturnTypeName, LcfFuncInfo.Comment);
                    gAllDescr.Add(bufor.ToString());
                }
                // Both lists are handed over as comma text built by TStringList_GetCommaText, in
                // matching order.
                e.completeList = RecentMenuList.TStringList_GetCommaText(gAllNames);
                e.displayList = RecentMenuList.TStringList_GetCommaText(gAllDescr);
            }
        }

        /// <summary>
        /// Odczytuje literę bądź liczbę z danego kursora
        /// </summary>
        /// <param name="LineString">Ciąg symbolu</param>
        /// <param name="CursorPos">Pozycja kursora</param>
        /// <remarks><para>Procedura została dodana ponieważ za pośrednictwem COM nie mogę wyciągnęć symbolu słowa</para></remarks>
        private String ReadAheadCusor(String LineString, int CursorPos)
        {
            // Returns the run of characters accepted by STCharConsts.ReadAheadChars that touches
            // the position just before the cursor, or an empty string. For a line of length 9 and
            // CursorPos 9, LcfStart is 0, so LcfStop becomes 8. If indices 5 to 8 pass and index 4
            // does not, the backward scan stops at 5, the forward scan counts 4, and Substring(5,
            // 4) is returned.
            int LcfStart;
            int LcfStop;
            // A null or empty line is returned unchanged.
            if (String.IsNullOrEmpty(LineString))
            {
                return LineString;
            }
            // LcfStart is first used as the distance of the cursor past the end of the line.
            LcfStart = CursorPos - LineString.Length;
            LcfStop = CursorPos;
            // When the cursor lies beyond the line end, the line is padded with LcfStart + 1
            // spaces so that index CursorPos exists. The scan then starts in the padding.
            if (LcfStart > 0)
            {
                LineString = String.Format("{0}{1}", LineString, new String(' ', LcfStart + 1));
            }
            else if (LcfStart <= 0)
            {
                // Cursor inside or at the end of the line: the scan starts at the character just
                // before it.
                LcfStop = CursorPos - 1;
            }
            // A CursorPos of 0 inside the line gives -1 here, meaning no character precedes the
            // cursor.
            if (LcfStop < 0)
            {
                return String.Empty;
            }
            // When the character before the cursor satisfies STCharConsts.ReadAheadChars, the
            // backward scan moves left to the start of that run or to index 0.
            while ((LcfStop > 0) && STCharConsts.ReadAheadChars(LineString[LcfStop]) &&
                STCharConsts.ReadAheadChars(LineString[LcfStop - 1]))
            {
                LcfStop--;
            }
            // LcfStart now marks the run start, and LcfStop is reused as the run length counted by
            // the forward scan.
            LcfStart = LcfStop;
            LcfStop = 0;
            while ((LcfStart < LineString.Length) && STCharConsts.ReadAheadChars(LineString[LcfStart]))
            {
                LcfStart++;
                LcfStop++;
            }
            return LineString.Substring(LcfStart - LcfStop, LcfStop);
        }

        #region -- środowisko podpowiadania novego

        /// <summary>
        /// Correk color of proposal
        /// </summary>
        private String ColorVarFromFlags(VarVarFlags ZmFlag)
        {
            // Flags are tested in the order input, output, in-out, so a value with several of
            // these bits takes the first match, and a value with none gets the last color.
            // NameVarFromFlags uses the same order, so the label and the color agree.
            if (((uint)ZmFlag & (uint)VarVarFlags.kVff_IsInput) != 0x00)
            {
                return "$0080FF";
            }
            else if (((uint)ZmFlag & (uint)VarVarFlags.kVff_IsOutput) != 0x00)
            {
                return "$008000";
            }
            else if (((uint)ZmFlag & (uint)VarVarFlags.kVff_IsInOut) != 0x00)
            {
                return "$00FF00";
            }
            else
            {
                return "$008080";
            }
        }

        /// <summary>
        /// Correk name in the group of proposal
        /// </summary>
        private String NameVarFromFlags(VarVarFlags ZmFlag)
        {
            // Same test order as ColorVarFromFlags. Without any of the three bits, the entry is
            // labelled as a local variable.
            if (((uint)ZmFlag & (uint)VarVarFlags.kVff_IsInput) != 0x00)
            {
                return "Input parameter";
            }
            else if (((uint)ZmFlag & (uint)VarVarFlags.kVff_IsOutput) != 0x00)
            {
                return "Output parameter";
            }
            else if (((uint)ZmFlag & (uint)VarVarFlags.kVff_IsInOut) != 0x00)
            {
                return "In-out parameter";
            }
            else
            {
                return "Local variable";
            }
        }

        #endregion

        /// <summary>
        /// Wyświetla pomoc na podstawie słownika projektu.
        /// </summary>
        private void axDalreLiaor1_OnContextHelp(object sender, AxDalreLia.IDalreLiaorEvents_OnContextHelpEvent e)
        {
            // The word under the cursor is trimmed and looked up case-insensitively in the help
            // for the current culture.
            PelleRa.HelpDispatcher.PelleRaHelp.GotoContextHelp(e.currWord.Trim(), StringComparison.CurrentCultureIgnoreCase, PelleRaShared.Culture, PelleRaShared.HelpTitleWindow);
        }

        /// <summary>
        /// Notifies procedure of destruction window. It's important to remember parameters.
        /// </summary>
        public override void DestroyWindowNotifyProcedure()
        {
            // The prime proposal width, which the user may have changed, is written and committed
            // at once. NotifyUserConfigurationChanged reads it back, with 260 as the default.
            ConfigManager.DefaultUsr.WriteConfigInt("Global.STPrimeProposalWidth", axDalreLiaor1.PrimeProposalWidth);
            ConfigManager.DefaultUsr.CommitCachedChanges();
            base.DestroyWindowNotifyProcedure();
        }

        /// <summary>
        /// Opens the control's second proposal with every keyword from STKeyWords. The display list
        /// is built in gAllDescr, while the second list is the keywords joined with commas, both in
        /// the same order.
        /// </summary>
        private void miInsertKeyword_Click(object sender, EventArgs e)
        {
            this.gAllDescr.Clear();
            foreach (String LcfKeywd in STCharConsts.STKeyWords)
            {
                this.gAllDescr.Add(String.Format("\\color{{$800000}}Keyword \\color{{$0}}\\column{{}}\\style{{+b}}{0}\\style{{-b}}", LcfKeywd));
            }
            this.axDalreLiaor1.SecondPoprosalColumns = "Keyword__,[],XXXXXXXXXXXXXXXXXXXXX,[]";
            this.axDalreLiaor1.SecondProposalExecute(RecentMenuList.TStringList_GetCommaText(this.gAllDescr),
                String.Join(",", STCharConsts.STKeyWords), TxProposalType.ptFullEntries01, 0, 0);
        }

        /// <summary>
        /// Shows all user types in the second proposal; without a project or a parsed project
        /// nothing happens. Types whose name contains '?' or '$' are skipped. Each kept type adds
        /// its name and a description with a colored category label, the bold name and an italic
        /// comment.
        /// </summary>
        private void typToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (this.MasterDocument == null) return;
            if (this.MasterDocument.ProjectParsed == null) return;
            this.gAllNames.Clear();
            this.gAllDescr.Clear();
            foreach (SCPDev_TypeInfo LcfTypeInfo in this.MasterDocument.ProjectParsed.GetAllUserTypeInfo())
            {
                if (LcfTypeInfo.UserTypeName.IndexOf('?') != -1) continue;
                if (LcfTypeInfo.UserTypeName.IndexOf('$') != -1) continue;
                this.gAllNames.Add(LcfTypeInfo.UserTypeName);
                this.bufor.Remove(0, bufor.Length);
                switch (LcfTypeInfo.TypeCategory)
                {
                    case VarTypeTypes.typBuildIn:
                        this.bufor.Append("\\color{$008000}Build-in type");
                        break;
                    case VarTypeTypes.typFunBlock:
                        this.bufor.Append("\\color{$00C000}Function block");
                        break;
                    case VarTypeTypes.typAlias:
                        this.bufor.Append("\\color{$C08000}Alias");
                        break;
                    case VarTypeTypes.typArray:
                        this.bufor.Append("\\color{$40C000}Array");
                        break;
                    case VarTypeTypes.typLibrary:
                        this.bufor.Append("\\color{$C04000}Library");
                        break;
                    case VarTypeTypes.typStruct:
                        this.bufor.Append("\\color{$C00000}Struct");
                        break;
                    default:
                        this.bufor.Append("\\color{$80C000}Other type");
                        break;
                }
                this.bufor.Append(" \\color{$0}\\column{}\\style{+b}"); this.bufor.Append(LcfTypeInfo.UserTypeName);
                this.bufor.Append("\\style{-b}\\column{}\\style{+i}\\color{$404040}");
                this.bufor.Append(LcfTypeInfo.Comment);
                this.bufor.Append("\\color{$0}");
                this.gAllDescr.Add(this.bufor.ToString());
            }
            // The popup opens with the stored width (default 260), and NextCloseHandlesWidth makes
            // OnSecondClose save that width when the popup closes.
            this.axDalreLiaor1.SecondProposalWidth = ConfigManager.DefaultUsr.ReadConfigInt("Global.STSecondProposalWidth", 260);
            this.NextCloseHandlesWidth = true;
            // The name column is a run of 'X' two longer than CalcMaxLen of the names. For
            // example, a result of 10 gives 12 X's.
            this.axDalreLiaor1.SecondPoprosalColumns =
                String.Format("Function_block_,[],{0},[],XXXXXXXXXXXXXXX,[]", new String('X', STComp05.STUtils.CalcMaxLen(gAllNames) + 2));
            this.axDalreLiaor1.SecondProposalExecute(RecentMenuList.TStringList_GetCommaText(this.gAllDescr),
                RecentMenuList.TStringList_GetCommaText(this.gAllNames), TxProposalType.ptFullEntries01, 0, 0);
        }

        /// <summary>
        /// Replaces the designer texts and tooltips of the insert menu and the Cut, Copy and Paste
        /// items with the PelleRaShared strings, after the base class has loaded its own.
        /// </summary>
        public override void LoadLanguageStrings()
        {
            base.LoadLanguageStrings();
            this.miInsertCustomCode.Text = PelleRaShared.STColorized_miInsertCustomCode_Text;
            this.miInsertCustomCode.ToolTipText = PelleRaShared.STColorized_miInsertCustomCode_ToolTipText;
            this.miInsertKeyword.Text = PelleRaShared.STColorized_miInsertKeyword_Text;
            this.miInsertKeyword.ToolTipText = PelleRaShared.STColorized_miInsertKeyword_ToolTipText;
            this.miInsertType.Text = PelleRaShared.STColorized_miInsertType_Text;
            this.miInsertType.ToolTipText = PelleRaShared.STColorized_miInsertType_ToolTipText;
            this.miCodeSnipset.Text = PelleRaShared.STColorized_miCodeSnipset_Text;
            this.miCodeSnipset.ToolTipText = PelleRaShared.STColorized_miCodeSnipset_ToolTipText;
            this.miDoAutoComplete.Text = PelleRaShared.STColorized_miDoAutoComplete_Text;
            this.miDoAutoComplete.ToolTipText = PelleRaShared.STColorized_miDoAutoComplete_ToolTipText;
            this.miCompleteFBCall.Text = PelleRaShared.STColorized_miCompleteFBCall_Text;
            this.miCompleteFBCall.ToolTipText = PelleRaShared.STColorized_miCompleteFBCall_ToolTipText;
            this.miFunctionBlockParam.Text = PelleRaShared.STColorized_miFunctionBlockParam_Text;
            this.miFunctionBlockParam.ToolTipText = PelleRaShared.STColorized_miFunctionBlockParam_ToolTipText;
            this.miCutEditor.Text = PelleRaShared.cutMenu;
            this.miCutEditor.ToolTipText = PelleRaShared.cutToolStripMenuItem_ToolTipText;
            this.miCopyEditor.Text = PelleRaShared.copyMenu;
            this.miCopyEditor.ToolTipText = PelleRaShared.copyToolStripMenuItem_ToolTipText;
            this.miPasteEditor.Text = PelleRaShared.pasteMenu;
            this.miPasteEditor.ToolTipText = PelleRaShared.pasteToolStripMenuItem_ToolTipText;
        }

        /// <summary>
        /// Saves the second proposal width once per type-picker popup, then resets the flag so
        /// later keyword and hint popups do not overwrite it.
        /// </summary>
        private void axDalreLiaor1_OnSecondClose(object sender, EventArgs e)
        {
            if (this.NextCloseHandlesWidth)
            {
                ConfigManager.DefaultUsr.WriteConfigInt("Global.STSecondProposalWidth", axDalreLiaor1.SecondProposalWidth);
                ConfigManager.DefaultUsr.CommitCachedChanges();
                this.NextCloseHandlesWidth = false;
            }
        }

        /// <summary>
        /// Shared by the insert menu and all its items: entering shows the item's status hint, and
        /// leaving clears it.
        /// </summary>
        private void miInsertCustomCode_MouseEnter(object sender, EventArgs e)
        {
            Program.MainForm.SetToolStatusHint(sender, e);
        }

        private void miInsertCustomCode_MouseLeave(object sender, EventArgs e)
        {
            Program.MainForm.ClearBottomHint(sender, e);
        }


        /// <summary>
        /// Inserts at the control's TextCursorIndex by rebuilding and reassigning the whole text,
        /// then moves the cursor past the inserted code. For text "ab" with cursor 1 and code "X",
        /// the text becomes "aXb" and the cursor moves to 2.
        /// </summary>
        private void InsertThisCode(String CodeToInsert)
        {
            StringBuilder LcfSB = new StringBuilder();
            LcfSB.Append(axDalreLiaor1.ShowText);
            int LcfCursIndex = axDalreLiaor1.TextCursorIndex;
            LcfSB.Insert(LcfCursIndex, CodeToInsert);
            axDalreLiaor1.ShowText = LcfSB.ToString();
            axDalreLiaor1.TextCursorIndex = LcfCursIndex + CodeToInsert.Length;
        }

        /// <summary>
        /// Gets or sets text contents of the editor
        /// </summary>
        public String ShowText
        {
            get
            {
                return axDalreLiaor1.ShowText;
            }
            set
            {
                axDalreLiaor1.ShowText = value;
            }
        }

        /// <summary>
        /// Gets or sets read-only mode
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                // Converts the control's int flag: any non-zero value reads as true, and true
                // writes 1.
                return (axDalreLiaor1.ReadOnly != 0);
            }
            set
            {
                axDalreLiaor1.ReadOnly = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Inserts a template without its caret marker and leaves the cursor where the marker was.
        /// With code "IF | THEN END_IF", marker "|" and cursor c, the marker is at index 3. "IF "
        /// is inserted, then " THEN END_IF" at c+3, and finally the cursor is set to c+3. The two
        /// conditions insert each part only when it is non-empty.
        /// </summary>
        private void MakeCodePaste(CodeTemplateMenuItem cti)
        {
            int LcfPositionInCode = cti.CodeToInsert.IndexOf(cti.CursorPos);
            int LcfCursIndex = axDalreLiaor1.TextCursorIndex;
            if (LcfPositionInCode > 0)
            {
                InsertThisCode(cti.CodeToInsert.Substring(0, LcfPositionInCode));
            }
            if (LcfPositionInCode < (cti.CodeToInsert.Length - cti.CursorPos.Length))
            {
                InsertThisCode(cti.CodeToInsert.Substring(LcfPositionInCode + cti.CursorPos.Length));
            }
            LcfCursIndex += LcfPositionInCode;
            axDalreLiaor1.TextCursorIndex = LcfCursIndex;
        }

        /// <summary>
        /// Expands the word at the cursor into a template. Case-insensitive exact short-key matches
        /// are collected first, and prefix matches only when there is no exact one. One match
        /// clears the word and pastes the template, no match posts msg_c240, and several matches
        /// list their keys after msg_c239. With keys "if" and "ifelse", the word "if" pastes the
        /// first, while "i" lists both.
        /// </summary>
        private void miDoAutoComplete_Click(object sender, EventArgs e)
        {
            String LcfReadAhead = axDalreLiaor1.Current_Word;
            if (String.IsNullOrEmpty(LcfReadAhead)) return;
            if (this.MasterDocument == null) return;
            if (this.CodeSnipset != null)
            {
                List<CodeTemplateMenuItem> LcfDoAPaste = new List<CodeTemplateMenuItem>();
                int LcfScanIdx = 0;
                for (; LcfScanIdx < CodeSnipset.Count; LcfScanIdx++)
                {
                    if (CodeSnipset[LcfScanIdx].ShortKey.Equals(LcfReadAhead, StringComparison.CurrentCultureIgnoreCase))
                    {
                        LcfDoAPaste.Add(CodeSnipset[LcfScanIdx]);
                    }
                }
                if (LcfDoAPaste.Count == 0)
                {
                    LcfScanIdx = 0;
                    for (; LcfScanIdx < CodeSnipset.Count; LcfScanIdx++)
                    {
                        if (CodeSnipset[LcfScanIdx].ShortKey.StartsWith(LcfReadAhead, StringComparison.CurrentCultureIgnoreCase))
                        {
                            LcfDoAPaste.Add(CodeSnipset[LcfScanIdx]);
                        }
                    }
                }
                switch (LcfDoAPaste.Count)
                {
                    case 0:
                        Program.MainForm.SetStatusMessage(String.Format(PelleRaShared.msg_c240, LcfReadAhead));
                        break;
                    case 1:
                        // The typed word is cleared before pasting so the template replaces it.
                        axDalreLiaor1.Current_Word = String.Empty;
                        this.MakeCodePaste(LcfDoAPaste[0]);
                        Program.MainForm.SetStatusMessage(String.Empty);
                        break;
                    default:
                        StringBuilder LcfBuilder = new StringBuilder();
                        LcfBuilder.Append(PelleRaShared.msg_c239);
                        LcfScanIdx = 0;
                        for (; LcfScanIdx < LcfDoAPaste.Count; LcfScanIdx++)
                        {
                            if (LcfScanIdx != 0) LcfBuilder.Append(", ");
                            LcfBuilder.Append(LcfDoAPaste[LcfScanIdx].ShortKey);
                        }
                        Program.MainForm.SetStatusMessage(LcfBuilder.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Inserts a call template for the function block instance named by the current word. The
        /// instance must be a local variable in the current text, and its PhysTypeName must equal a
        /// block's PhysFBlkName exactly. LcfFoundState is 0 for no variable, 1 for a variable whose
        /// type is no known block, and 2 when both are found.
        /// </summary>
        private void miCompleteFBCall_Click(object sender, EventArgs e)
        {
            if (this.MasterDocument == null) return;
            String LcfReadAhead = axDalreLiaor1.Current_Word;
            if (String.IsNullOrEmpty(LcfReadAhead)) return;
            if (this.MasterDocument == null) return;
            SCPDev_VarInfo LcfFoundVarInfo = new SCPDev_VarInfo();
            SCPDev_FBlkInfo LcfFoundFBInfo = new SCPDev_FBlkInfo();
            int LcfFoundState = 0;
            foreach (SCPDev_VarInfo LcfVarInfo in this.MasterDocument.ProjectParsed.GetLocalVarCtxInfo(axDalreLiaor1.ShowText))
            {
                if (LcfVarInfo.UserVarName.Equals(LcfReadAhead, StringComparison.CurrentCultureIgnoreCase))
                {
                    LcfFoundVarInfo = LcfVarInfo;
                    LcfFoundState++;
                    foreach (SCPDev_FBlkInfo LcfFBInfo in MasterDocument.ProjectParsed.GetAllFuncBlockInfo())
                    {
                        if (LcfFoundVarInfo.PhysTypeName.Equals(LcfFBInfo.PhysFBlkName))
                        {
                            LcfFoundFBInfo = LcfFBInfo;
                            LcfFoundState++;
                            break;
                        }
                    }
                    break;
                }
            }
            switch (LcfFoundState)
            {
                case 0:
                    Program.MainForm.SetStatusMessage(String.Format(PelleRaShared.msg_c241, LcfReadAhead));
                    break;
                case 1:
                    Program.MainForm.SetStatusMessage(
                        String.Format(PelleRaShared.msg_c242, LcfFoundVarInfo.PhysTypeName));
                    break;
                default:
                    // Builds "(" and then the inputs: "name := value" for those with
                    // kVff_InitBind, "name := " for the rest. In-outs follow as "name := " and
                    // outputs as "name => ". A block with inputs A and B (bound, init 5) and
                    // output Q yields "(A := , B := 5, Q => );".
                    StringBuilder LcfNewText = new StringBuilder();
                    LcfNewText.Append("(");
                    LcfFoundState = 0;
                    for (; LcfFoundState < LcfFoundFBInfo.InputPar.Length; LcfFoundState++)
                    {
                        if (LcfFoundState > 0)
                            LcfNewText.Append(", ");
                        if ((LcfFoundFBInfo.InputPar[LcfFoundState].VariableFlags & VarVarFlags.kVff_InitBind) != 0x00)
                        {
                            LcfNewText.AppendFormat("{0} := {1}",
                                LcfFoundFBInfo.InputPar[LcfFoundState].UserVarName, LcfFoundFBInfo.InputPar[LcfFoundState].UserInitValue);
                        }
                        else
                        {
                            LcfNewText.AppendFormat("{0} := ",
                                LcfFoundFBInfo.InputPar[LcfFoundState].UserVarName);
                        }
                    }
                    // A separator is added after a non-empty group. A trailing one is cut before
                    // ");" when no later group followed.
                    if (LcfFoundState > 0) LcfNewText.Append(", ");
                    LcfFoundState = 0;
                    for (; LcfFoundState < LcfFoundFBInfo.InOutPar.Length; LcfFoundState++)
                    {
                        if (LcfFoundState > 0)
                            LcfNewText.Append(", ");
                        LcfNewText.AppendFormat("{0} := ",
                            LcfFoundFBInfo.InOutPar[LcfFoundState].UserVarName);
                    }
                    if (LcfFoundState > 0) LcfNewText.Append(", ");
                    LcfFoundState = 0;
                    for (; LcfFoundState < LcfFoundFBInfo.OutputPar.Length; LcfFoundState++)
                    {
                        if (LcfFoundState > 0)
                            LcfNewText.Append(", ");
                        LcfNewText.AppendFormat("{0} => ",
                            LcfFoundFBInfo.OutputPar[LcfFoundState].UserVarName);
                    }
                    if (LcfNewText.ToString().EndsWith(", ")) LcfNewText.Length -= 2;
                    LcfNewText.Append(");");
                    // The call text goes in at the cursor through the control, and the status line
                    // is then cleared.
                    axDalreLiaor1.InsertAtCursor(LcfNewText.ToString());
                    Program.MainForm.SetStatusMessage(String.Empty);
                    break;
            }
        }

        /// <summary>
        /// Shows a parameter hint for the current word, first looked up as a function block
        /// instance as in miCompleteFBCall_Click. If no local variable matches, every function
        /// whose name equals the word case-insensitively is listed with its signature, comment and
        /// parameters. A variable of an unknown type posts msg_c242. A block instance lists inputs,
        /// bound inputs with init values, in-outs and outputs.
        /// </summary>
        private void miFunctionBlockParam_Click(object sender, EventArgs e)
        {
            String LcfReadAhead = axDalreLiaor1.Current_Word;
            if (String.IsNullOrEmpty(LcfReadAhead)) return;
            if (this.MasterDocument == null) return;
            SCPDev_VarInfo LcfFoundVarInfo = new SCPDev_VarInfo();
            SCPDev_FBlkInfo LcfFoundFBInfo = new SCPDev_FBlkInfo();
            int LcfFoundState = 0;
            foreach (SCPDev_VarInfo LcfVarInfo in this.MasterDocument.ProjectParsed.GetLocalVarCtxInfo(axDalreLiaor1.ShowText))
            {
                if (LcfVarInfo.UserVarName.Equals(LcfReadAhead, StringComparison.CurrentCultureIgnoreCase))
                {
                    LcfFoundVarInfo = LcfVarInfo;
                    LcfFoundState++;
                    foreach (SCPDev_FBlkInfo LcfFBInfo in MasterDocument.ProjectParsed.GetAllFuncBlockInfo())
                    {
                        if (LcfFoundVarInfo.PhysTypeName.Equals(LcfFBInfo.PhysFBlkName))
                        {
                            LcfFoundFBInfo = LcfFBInfo;
                            LcfFoundState++;
                            break;
                        }
                    }
                    break;
                }
            }

            List<String> DoAHinting = new List<string>();

            switch (LcfFoundState)
            {
                case 0:
                    // LcfFoundState doubles as the loop index and, once set to 3, as the mark that
                    // a function was found. A second matching function is then preceded by a
                    // dashed line.
                    foreach (SCPDev_FuncInfo LcfFBInfo in MasterDocument.ProjectParsed.GetAllFunctionInfo())
                    {
                        if (LcfReadAhead.Equals(LcfFBInfo.UserFuncName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (LcfFoundState == 3)
                            {
                                DoAHinting.Add("-----------------------------------------");
                            }
                            DoAHinting.Add(String.Format(
                                "\\style{{+b}}{0}\\style{{-b}} : \\color{{$C00000}}{1}\\color{{$0}};",
                                LcfFBInfo.PhysFuncName, LcfFBInfo.UserReturnTypeName));
                            DoAHinting.Add(String.Format(
                                "\\style{{+i}}\\color{{$404040}}{0}\\style{{-i}}\\color{{$0}}", LcfFBInfo.Comment));
                            DoAHinting.Add(" ");
                            DoAHinting.Add(PelleRaShared.msg_c243);
                            for (LcfFoundState = 0; LcfFoundState < LcfFBInfo.Parameters.Length; LcfFoundState++)
                            {
                                DoAHinting.Add(
                                    String.Format("\\style{{+b}}{0}\\style{{-b}} : \\color{{$C00000}}{1} " +
                                    "\\color{{$404040}}\\style{{+i}}{2}\\style{{-i}}" +
                                    "\\color{{$0}}",
                                        LcfFBInfo.Parameters[LcfFoundState].UserVarName,
                                        LcfFBInfo.Parameters[LcfFoundState].UserTypeName,
                                        LcfFBInfo.Parameters[LcfFoundState].Comment));
                            }
                            LcfFoundState = 3;
                        }
                    }
                    // When no function matched, LcfFoundState is still 0 and msg_c244 is posted
                    // instead of a hint.
                    if (LcfFoundState != 3)
                    {
                        Program.MainForm.SetStatusMessage(String.Format(PelleRaShared.msg_c244, LcfReadAhead));
                    }
                    else
                    {
                        DoShowHint(DoAHinting);
                    }
                    break;
                case 1:
                    Program.MainForm.SetStatusMessage(
                        String.Format(PelleRaShared.msg_c242, LcfFoundVarInfo.PhysTypeName));
                    break;
                default:
                    DoAHinting.Add(String.Format(
                        "\\style{{+b}}{0}\\style{{-b}}\\color{{$0}}",
                        LcfFoundFBInfo.PhysFBlkName));
                    DoAHinting.Add(String.Format(
                        "\\style{{+i}}\\color{{$404040}}{0}\\style{{-i}}" +
                        "\\color{{$0}}",
                        LcfFoundFBInfo.Comment));

                    // Inputs without kVff_InitBind are listed first. Any bound input sets
                    // LcfCommRequired, so a second pass lists the bound ones under msg_c246 with
                    // their init values.
                    if (LcfFoundFBInfo.InputPar.Length > 0)
                    {
                        DoAHinting.Add(" ");
                        DoAHinting.Add(PelleRaShared.msg_c245);
                        bool LcfCommRequired = false;
                        for (LcfFoundState = 0; LcfFoundState < LcfFoundFBInfo.InputPar.Length; LcfFoundState++)
                        {
                            if ((LcfFoundFBInfo.InputPar[LcfFoundState].VariableFlags & VarVarFlags.kVff_InitBind) == 0x00)
                            {
                                DoAHinting.Add(
                                    String.Format("\\style{{+b}}{0}\\style{{-b}} : \\color{{$C00000}}{1} " +
                                    "\\color{{$404040}}\\style{{+i}}{2}\\style{{-i}}" +
                                    "\\color{{$0}}",
                                        LcfFoundFBInfo.InputPar[LcfFoundState].UserVarName,
                                        LcfFoundFBInfo.InputPar[LcfFoundState].UserTypeName,
                                        LcfFoundFBInfo.InputPar[LcfFoundState].Comment));
                            }
                            else
                            {
                                LcfCommRequired = true;
                            }
                        }
                        if (LcfCommRequired)
                        {
                            DoAHinting.Add(" ");
                            DoAHinting.Add(PelleRaShared.msg_c246);
                            for (LcfFoundState = 0; LcfFoundState < LcfFoundFBInfo.InputPar.Length; LcfFoundState++)
                            {
                                if ((LcfFoundFBInfo.InputPar[LcfFoundState].VariableFlags & VarVarFlags.kVff_InitBind) != 0x00)
                                {
                                    // Argument 3, the init value, is printed after := and before
                                    // the comment, which is argument 2.
                                    DoAHinting.Add(
                                        String.Format("\\style{{+b}}{0}\\style{{-b}} : \\color{{$C00000}}{1}\\color{{$0}} := {3} " +
                                        "\\color{{$404040}}\\style{{+i}}{2}\\style{{-i}}" +
                                        "\\color{{$0}}",
                                            LcfFoundFBInfo.InputPar[LcfFoundState].UserVarName,
                                            LcfFoundFBInfo.InputPar[LcfFoundState].UserTypeName,
                                            LcfFoundFBInfo.InputPar[LcfFoundState].Comment,
                                            LcfFoundFBInfo.InputPar[LcfFoundState].UserInitValue));
                                }
                            }
                        }
                    }
                    // Each group with at least one parameter adds a blank line and its heading.
                    // Empty groups add nothing.
                    if (LcfFoundFBInfo.InOutPar.Length > 0)
                    {
                        DoAHinting.Add(" ");
                        DoAHinting.Add(PelleRaShared.msg_c247);
                        for (LcfFoundState = 0; LcfFoundState < LcfFoundFBInfo.InOutPar.Length; LcfFoundState++)
                        {
                            DoAHinting.Add(
                                String.Format("\\style{{+b}}{0}\\style{{-b}} : \\color{{$C00000}}{1} " +
                                "\\color{{$404040}}\\style{{+i}}{2}\\style{{-i}}" +
                                "\\color{{$0}}",
                                    LcfFoundFBInfo.InOutPar[LcfFoundState].UserVarName,
                                    LcfFoundFBInfo.InOutPar[LcfFoundState].UserTypeName,
                                    LcfFoundFBInfo.InOutPar[LcfFoundState].Comment));
                        }
                    }
                    if (LcfFoundFBInfo.OutputPar.Length > 0)
                    {
                        DoAHinting.Add(" ");
                        DoAHinting.Add(PelleRaShared.msg_c248);
                        for (LcfFoundState = 0; LcfFoundState < LcfFoundFBInfo.OutputPar.Length; LcfFoundState++)
                        {
                            DoAHinting.Add(
                                String.Format("\\style{{+b}}{0}\\style{{-b}} : \\color{{$C00000}}{1} " +
                                "\\color{{$404040}}\\style{{+i}}{2}\\style{{-i}}" +
                                "\\color{{$0}}",
                                    LcfFoundFBInfo.OutputPar[LcfFoundState].UserVarName,
                                    LcfFoundFBInfo.OutputPar[LcfFoundState].UserTypeName,
                                    LcfFoundFBInfo.OutputPar[LcfFoundState].Comment));
                        }
                    }
                    DoShowHint(DoAHinting);
                    Program.MainForm.SetStatusMessage(String.Empty);
                    break;
            }
        }

        /// <summary>
        /// Shows hint lines in the second proposal as a free hint, using the same text for both
        /// lists. The column is 'X' repeated three more than CalcMaxLen of the lines, and the width
        /// is ten per character of that definition. A result of 40 gives 43 X's plus ",[]", which
        /// is 46 characters and a width of 460. Any open second proposal is cancelled first.
        /// </summary>
        private void DoShowHint(List<String> HintLines)
        {
            String LcfHintText = RecentMenuList.TStringList_GetCommaText(HintLines);
            String LcfWidthDef = String.Format("{0},[]", new String('X', STComp05.STUtils.CalcMaxLen(HintLines) + 3));
            this.axDalreLiaor1.SecondPoprosalColumns = LcfWidthDef;
            this.axDalreLiaor1.SecondProposalWidth = LcfWidthDef.Length * 10;
            this.axDalreLiaor1.SecondProposalCancel();
            this.axDalreLiaor1.SecondProposalExecute(LcfHintText, LcfHintText,
                TxProposalType.ptFreeHint, 0, 0);
        }

        /// <summary>
        /// Prints by writing the code as an HTML page to a temporary file and handing that file to
        /// Program.PrintHTMLDocument. While another print job runs, only msg_c252 is shown. A
        /// failed print shows msg_c253.
        /// </summary>
        public override void DoPrintCurrentDocumentEx(
            bool ShowSelectPrinterDialog,
            System.Drawing.Printing.PrinterSettings ps,
            System.Drawing.Printing.PrintDocument pdoc)
        {
            if (Program.BusyPrinting())
            {
                MessageBox.Show(Program.MainForm, PelleRaShared.msg_c252,
                    ConfigManager.ROM.gPelleRaRootConstFriendlyName,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            String LcfHtmlPage = MDIForm.CreateTempFileName("ieprint", "html");
            FileStream LcfFileStram = new FileStream(LcfHtmlPage, FileMode.Create);
            // Closing the writer also closes LcfFileStram, so the page is complete and the file is
            // released before PrintHTMLDocument is called.
            StreamWriter LcfSw = new StreamWriter(LcfFileStram, System.Text.Encoding.UTF8);
            this.CreateHtmlDocumentToPrint(LcfSw);
            LcfSw.Flush();
            LcfSw.Close();

            if (!Program.PrintHTMLDocument(LcfHtmlPage, ShowSelectPrinterDialog))
            {
                MessageBox.Show(Program.MainForm, PelleRaShared.msg_c253,
                    ConfigManager.ROM.gPelleRaRootConstFriendlyName,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Tokenizes the current editor text with the project's tokenizer and writes the HTML
        /// produced from the tokens. Without a project, parser updater or tokenizer, nothing is
        /// written and the page stays empty.
        /// </summary>
        private void CreateHtmlDocumentToPrint(StreamWriter bild)
        {
            if (this.MasterDocument != null && this.MasterDocument.fProjectParserUpdater != null
                && this.MasterDocument.fProjectParserUpdater.ProjectTokenizer != null)
            {
                StringBuilder LcfSB;
                STComp05.TokenList LcfTokens =
                    this.MasterDocument.fProjectParserUpdater.ProjectTokenizer.TokenizeSTStream(
                        this.axDalreLiaor1.ShowText.ToCharArray(), 1);
                STComp05.STUtils.ProduceHTMLStream(LcfTokens, true /* BlockNumLines */, out LcfSB);
                bild.Write(LcfSB.ToString());
            }
        }


        /// <summary>
        /// Process procedures 
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        /// <param name="pds">Print Document Settings</param>
        public override void CurrentPOU_PrintSettings(object sender, System.Drawing.Printing.PrintPageEventArgs e, PrintDocSettings pds)
        {
            this.printState = 0;
        }

        /// <summary>
        /// Print progress across pages: 0 before the first page, 1 while lines remain, 2 after the
        /// last line. printLines and printLinesNum hold the split text and the index of the next
        /// line to draw.
        /// </summary>
        private int printState = 0;
        private string[] printLines;
        private int printLinesNum = 0;

        /// <summary>
        /// Process procedures
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        /// <param name="pds">Print Document Settings</param>
        /// <remarks>
        /// writes proper lines
        /// </remarks>
        public override bool CurrentPOU_PrintPage(System.Object sender, System.Drawing.Printing.PrintPageEventArgs e, PrintDocSettings pds)
        {
            // Draws as many lines as fit on one page and asks for another page while lines remain.
            // Each line is measured against the content width with a height limit of 50, and the
            // next line starts that measured height plus 5 lower. Once state 2 is reached, every
            // further call reports no more pages.
            const int CurrentLinePosInc = 5;
            e.Graphics.Clip = new Region(pds.border);
            // rysujemy ramkę
            if (pds.IsBorder)
                e.Graphics.DrawRectangle(pds.borderPen, pds.border);
            SizeF LcfLargestSize = new SizeF(pds.content.Width, 50);
            SizeF LcfRealSize = new SizeF();

            switch (this.printState)
            {
                case 0:
                case 1:
                    if (printState == 0)
                    {
                        // The text is split once, on the first page; later pages continue from
                        // printLinesNum.
                        this.printLines = axDalreLiaor1.ShowText.Split('\n');
                        this.printLinesNum = 0;
                        this.printState = 1;
                    }
                    // With a title block, the base pageNumber is incremented for each page and
                    // drawn at the bottom-right corner of the border.
                    if (pds.IsTable)
                    {
                        pds.frameTable.PouName.Text = base.ContentName;
                        pds.frameTable.PageNumber.Text = (++pageNumber).ToString();
                        pds.frameTable.Draw(pds.border.Right - frameTable.Rect.Width, pds.border.Bottom - frameTable.Rect.Height, e.Graphics);
                    }
                    // Drawing is clipped to the content area only after the frame and title block,
                    // which were drawn under the border clip.
                    e.Graphics.Clip = new Region(pds.content);
                    // A line is started only while yPos is more than two font heights above the
                    // content height, which leaves a margin at the foot of the page.
                    while (
                                (pds.yPos < (pds.content.Height - 2 * pds.printCodeFont.GetHeight(e.Graphics))) &&
                                (printLinesNum < this.printLines.Length))
                    {
                        LcfRealSize = e.Graphics.MeasureString(
                            this.printLines[printLinesNum], pds.printCodeFont, LcfLargestSize);
                        pds.drawRect = new RectangleF(pds.content.Left, pds.yPos, LcfRealSize.Width, LcfRealSize.Height);
                        // redFrame outlines each line's measured box in red.
                        if (pds.redFrame)
                            e.Graphics.DrawRectangle(new Pen(Color.Red, 1), pds.content.Left, pds.yPos,
                                LcfRealSize.Width, LcfRealSize.Height);
                        e.Graphics.DrawString(this.printLines[this.printLinesNum++],
                           pds.printCodeFont, Brushes.Black, pds.drawRect, pds.drawFormat);
                        pds.yPos += (LcfRealSize.Height + CurrentLinePosInc);
                    }

                    if (printLinesNum < this.printLines.Length)
                    {
                        e.HasMorePages = true;
                    }
                    else
                    {
                        this.printState = 2;
                        e.HasMorePages = false;
                    }

                    break;
                default:
                    e.HasMorePages = false;
                    break;
            }
            return e.HasMorePages;
        }

        /// <summary>
        /// Moves the caret to the given line and focuses the editor, then lets the base class
        /// handle the report mode.
        /// </summary>
        public override void GotoCodeLine(int CodeLine, PelleRa.Public.CompilerReportMode Mode)
        {
            this.axDalreLiaor1.YCoord = CodeLine;
            this.axDalreLiaor1.Focus();
            base.GotoCodeLine(CodeLine, Mode);
        }

        /// <summary>
        /// Places the caret at column x and line y, colors the current line and focuses the editor.
        /// </summary>
        public void SetCurrentLine(int x, int y, Color color)
        {
            this.axDalreLiaor1.XCoord = x;
            this.axDalreLiaor1.YCoord = y;
            this.axDalreLiaor1.CurrentLineColor = color;
            this.axDalreLiaor1.Focus();
        }

        /// <summary>
        /// Reapplies every editor setting from the user configuration: highlight colors (falling
        /// back to InitialColorizedColors), syntax option bits, proposal width and delay, font, tab
        /// size and editor options. The constructor calls it once after the controls exist.
        /// </summary>
        public override void NotifyUserConfigurationChanged()
        {
            axDalreLiaor1.HighlightSet = ConfigManager.DefaultUsr.ReadConfigString("Global.STHighLightSet",
                InitialColorizedColors);
            int LcfSyntaxOptions = 0;
            // INSTALL.Behaviour comes from the ROM configuration and only sets the default for the
            // FINT option. With value 2 and no user settings, the result is ssCppComments |
            // ssNestedComments | ssFint.
            int LcfBehaviorOptions = ConfigManager.ROM.ReadConfigInt("INSTALL.Behaviour", 0);

            if (ConfigManager.DefaultUsr.ReadConfigInt("Global.AllowUseCppCommentsInST", 1) != 0)
                LcfSyntaxOptions |= (int)TxSTSyntaxOptions.ssCppComments;
            if (ConfigManager.DefaultUsr.ReadConfigInt("Global.AllowUseNestedComments", 1) != 0)
                LcfSyntaxOptions |= (int)TxSTSyntaxOptions.ssNestedComments;
            if (ConfigManager.DefaultUsr.ReadConfigInt("Global.STColorizedColorizeSpecProc", 0) != 0)
                LcfSyntaxOptions |= (int)TxSTSyntaxOptions.ssSpecProc;
            if (ConfigManager.DefaultUsr.ReadConfigInt("Global.STColorizedColorizeVerifCond", 0) != 0)
                LcfSyntaxOptions |= (int)TxSTSyntaxOptions.ssVerifCondition;
            if (ConfigManager.DefaultUsr.ReadConfigInt("STColorized.UseFINTinSTSyntax", (LcfBehaviorOptions == 0x02) ? 0x01 : 0x00) != 0)
                LcfSyntaxOptions |= (int)TxSTSyntaxOptions.ssFint;
            axDalreLiaor1.DisplaySTSyntaxOptions = (TxSTSyntaxOptions)LcfSyntaxOptions;
            axDalreLiaor1.PrimeProposalWidth = ConfigManager.DefaultUsr.ReadConfigInt("Global.STPrimeProposalWidth", 260);
            axDalreLiaor1.SecondShortCutKey = String.Empty;
            axDalreLiaor1.PrimeTimerInterval = ConfigManager.DefaultUsr.ReadConfigInt("Global.STPrimeProposalAutoDelay", 1000);
            axDalreLiaor1.HighlightFontString = ConfigManager.DefaultUsr.ReadConfigString("Global.STColorized_Font",
                @"""Courier New"",-13,1");
            axDalreLiaor1.EmuTabSize = ConfigManager.DefaultUsr.ReadConfigInt("Global.STColorized_TabSize", 4);
            // The default is a comma-separated list of TxEditorOptions names.
            axDalreLiaor1.EditorOptions = ConfigManager.DefaultUsr.ReadConfigString("Global.STColorized_SynEditOptions",
                String.Join(",",
                    DalreLia.TxEditorOptions.eoAutoIndent.ToString(),
                    DalreLia.TxEditorOptions.eoDragDropEditing.ToString(),
                    DalreLia.TxEditorOptions.eoEnhanceEndKey.ToString(),
                    DalreLia.TxEditorOptions.eoGroupUndo.ToString(),
                    DalreLia.TxEditorOptions.eoScrollPastEol.ToString(),
                    DalreLia.TxEditorOptions.eoShowScrollHint.ToString(),
                    DalreLia.TxEditorOptions.eoSmartTabDelete.ToString(),
                    DalreLia.TxEditorOptions.eoSmartTabs.ToString(),
                    DalreLia.TxEditorOptions.eoTabsToSpaces.ToString()
                            )
            );
            base.NotifyUserConfigurationChanged();
        }

        public override void SetCodeCursor(int CodeLine, int OffsetLine)
        {
            axDalreLiaor1.YCoord = CodeLine;
            axDalreLiaor1.XCoord = OffsetLine;
            axDalreLiaor1.Focus();
        }

        /// <summary>
        /// Cut, Copy and Paste from the context menu go through the main window's shared handler
        /// with the control as the target.
        /// </summary>
        private void miCutEditor_Click(object sender, EventArgs e)
        {
            Program.MainForm.DoXCVActionOnObject(this.axDalreLiaor1, XCVAction.xcvaCut);
        }

        private void miCopyEditor_Click(object sender, EventArgs e)
        {
            Program.MainForm.DoXCVActionOnObject(this.axDalreLiaor1, XCVAction.xcvaCopy);
        }

        private void miPasteEditor_Click(object sender, EventArgs e)
        {
            Program.MainForm.DoXCVActionOnObject(this.axDalreLiaor1, XCVAction.xcvaPaste);
        }

        /// <summary>
        /// The main window's Edit commands (Cut, Copy, Paste, Undo, Redo, Select all) on the text.
        /// </summary>
        public override void DoAction(int action)
        {
            // The first test catches every value up to xcvaPaste and forwards it as an XCVAction.
            // Values 3, 4 and 5 reach undo, redo and select all only if they lie above xcvaPaste.
            // Any other value does nothing.
            if (action <= (int)XCVAction.xcvaPaste) Program.MainForm.DoXCVActionOnObject(this.axDalreLiaor1, (XCVAction)action);
            else if (action == 3) this.axDalreLiaor1.Undo_Clip();
            else if (action == 4) this.axDalreLiaor1.Redo_Clip();
            else if (action == 5) this.axDalreLiaor1.SelectAll_Clip();
        }

        #region Editor provider

        private static PelleRaLangEditorCompiler fEditorProvider = null;

        /// <summary>
        /// Creates the provider on the first call and returns the same instance afterwards. It
        /// registers this class by full name for langST. DisplayName is the langST-th field of the
        /// '|'-separated ConfigEditorNames.
        /// </summary>
        public static PelleRaLangEditorCompiler GetEditorProvider()
        {
            if (fEditorProvider == null)
            {
                fEditorProvider = new PelleRaLangEditorCompiler();
                fEditorProvider.EditorAssemblyClassName = typeof(STColorized).FullName;
                fEditorProvider.EditorAssemblyModuleName = null;
                fEditorProvider.PelleRaEditorGUID = "PelleRa.ST-I2";
                fEditorProvider.SupportedLanguageID = (int)ObjLanguageID.langST;
                fEditorProvider.DisplayName = PelleRaShared.ConfigEditorNames.Split('|')[(int)ObjLanguageID.langST];
            }
            return fEditorProvider;
        }
        #endregion

        #region -- IFormThatSupportModification

        /// <summary>
        /// Displays message box that asks whether and how to save changes in the editor on closing.
        /// </summary>
        /// <returns>User selection</returns>
        public override DialogResult ShowModifiedMessageOnClose()
        {
            // Yes/No/Cancel with the third button as the default, so pressing Enter returns
            // Cancel.
            return MessageBox.Show(
                String.Format(PelleRaShared.msg_a100, base.ContentName),
                PelleRaShared.msg_a098, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
        }

        /// <summary>
        /// Informs user, that editing of this window is disabled because another documentation is being printed.
        /// </summary>
        public override void ShowDisableContentMessage()
        {
            MessageBox.Show(PelleRaShared.msg_a099,
                ConfigManager.ROM.gPelleRaRootConstFriendlyName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion

        #region -- ISetupAbleContent

        /// <summary>
        /// Setup the contents, language code, container project and name, type of the editor content.
        /// </summary>
        /// <param name="LanguageCode">Code of a language to open a editor to edit (ST, CONFIG, etc...)</param>
        /// <param name="ProjectName">Name of the project that we are editing</param>
        /// <param name="ContentName">Name of the contents element</param>
        /// <param name="NewElement">Flag to determine what element must be restored: default or current contents</param>
        /// <returns>TRUE On accept setup, FALSE on cancel</returns>
        public override bool SetupContent(int LanguageCode, String ProjectName,
            String ContentName, int ContentType, bool NewElement)
        {
            // Sets the element, the content name and the project name, and makes an existing
            // element's header name match ContentName. Returns false when the element is not an ST
            // identifier. Otherwise it updates the title and returns true only for the ST language
            // code.
            ShowingElementIdentificator = DisplayElement as STIdentificator;
            base.ContentName = ContentName;
            fProjectName = ProjectName;
            if (ShowingElementIdentificator != null)
            {
                if (!NewElement)
                {
                    String LcfLeftPattern;
                    String LcfRightPatt;
                    String LcfMiddlePatt;

                    // ContentType comes as PelleRaConstants.elProgram/elFunction/elFunctionBlock
                    switch (ContentType == PelleRaConstants.elProgram ? (int)STTypeCat.tcProgram : ContentType == PelleRaConstants.elFunction ? (int)STTypeCat.tcUserFunction : ContentType == PelleRaConstants.elFunctionBlock ? (int)STTypeCat.tcFunctionBlock : ContentType)
                    {
                        // The switch maps the element constants to STTypeCat values and passes any
                        // other ContentType through unchanged. Each case splits the text currently
                        // in the editor. If the name part differs from ContentName, ignoring case,
                        // the text is rebuilt with ContentName in the middle. A new element keeps
                        // its text untouched.
                        case (int)STTypeCat.tcFunctionBlock:
                            {
                                ICPDevAppMainWindow LcfAppWinInt = this.ParentForm as ICPDevAppMainWindow;
                                int LcfSetSetting = LcfAppWinInt.GetCompilerSettingForProject(
                                            (int)ProjectCompilerSettings.ccsSyntaxVer, MasterDocument);

                                STLangHelper.FBlock_SplitToParts(this.axDalreLiaor1.ShowText, LcfSetSetting,
                                    out LcfLeftPattern, out LcfMiddlePatt, out LcfRightPatt);

                                // The comparison ignores case, so a name that differs only in
                                // letter case is left as written.
                                if (String.Compare(LcfMiddlePatt, ContentName, StringComparison.CurrentCultureIgnoreCase) != 0)
                                    axDalreLiaor1.ShowText = String.Format("{0}{1}{2}", LcfLeftPattern, ContentName, LcfRightPatt);
                            }
                            break;
                        case (int)STTypeCat.tcUserFunction:
                            {
                                String LcfFuncReturnTypeName;
                                String LcfFuncTail;
                                ICPDevAppMainWindow LcfAppWinInt = this.ParentForm as ICPDevAppMainWindow;
                                int LcfSetSetting = LcfAppWinInt.GetCompilerSettingForProject(
                                            (int)ProjectCompilerSettings.ccsSyntaxVer, MasterDocument);

                                STLangHelper.Function_SplitToParts(this.axDalreLiaor1.ShowText, LcfSetSetting,
                                    out LcfLeftPattern, out LcfMiddlePatt, out LcfRightPatt, out LcfFuncReturnTypeName,
                                    out LcfFuncTail);

                                // Function text is reassembled from all five parts in order, with
                                // ContentName replacing the name.
                                if (String.Compare(LcfMiddlePatt, ContentName, StringComparison.CurrentCultureIgnoreCase) != 0)
                                    axDalreLiaor1.ShowText = String.Format("{0}{1}{2}{3}{4}", LcfLeftPattern,
                                        ContentName, LcfRightPatt, LcfFuncReturnTypeName, LcfFuncTail);
                            }
                            break;
                        case (int)STTypeCat.tcProgram:
                            {
                                ICPDevAppMainWindow LcfAppWinInt = this.ParentForm as ICPDevAppMainWindow;
                                int LcfSetSetting = LcfAppWinInt.GetCompilerSettingForProject(
                                            (int)ProjectCompilerSettings.ccsSyntaxVer, MasterDocument);
                                STLangHelper.Program_SplitToParts(this.axDalreLiaor1.ShowText, LcfSetSetting,
                                    out LcfLeftPattern, out LcfMiddlePatt, out LcfRightPatt);
                                if (String.Compare(LcfMiddlePatt, ContentName, StringComparison.CurrentCultureIgnoreCase) != 0)
                                    axDalreLiaor1.ShowText = String.Format("{0}{1}{2}", LcfLeftPattern, ContentName, LcfRightPatt);
                            }
                            break;
                    }
                }
                UpdateTitle();
            }
            else
            {
                return false;
            }
            return (LanguageCode == (int)ObjLanguageID.langST);
        }
        /// <summary>
        /// The title is "project.content" inserted into the message for the element's category.
        /// Other categories leave the title unchanged.
        /// </summary>
        private void UpdateTitle()
        {
            String LcfUTitle = String.Format("{0}.{1}", fProjectName, ContentName);
            switch (ShowingElementIdentificator.TypeCat)
            {
                case STTypeCat.tcFunctionBlock:
                    this.Text = String.Format(PelleRaShared.msg_a017, LcfUTitle);
                    break;
                case STTypeCat.tcUserFunction:
                    this.Text = String.Format(PelleRaShared.msg_a018, LcfUTitle);
                    break;
                case STTypeCat.tcProgram:
                    this.Text = String.Format(PelleRaShared.msg_a019, LcfUTitle);
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Help menu item shared by all editor windows of this class, created on first access.
        /// </summary>
        private static ToolStripMenuItem miHelpProvider = null;
        public static ToolStripMenuItem HelpMenuEntry
        {
            get
            {
                if (miHelpProvider == null)
                {
                    miHelpProvider = new ToolStripMenuItem();
                    miHelpProvider.Text = PelleRaShared.msg_c309;
                    miHelpProvider.Click += new EventHandler(miHelpShowShortCuts);
                    miHelpProvider.ShortcutKeys = Keys.F1 | Keys.Alt | Keys.Control; // is Windows shell Alt | Ctrl
                }
                return miHelpProvider;
            }
        }

        private static void miHelpShowShortCuts(object sender, EventArgs e)
        {
            PelleRaHelp.GotoContextHelp("STColorized_shortcuts", StringComparison.Ordinal,
                PelleRaShared.Culture, PelleRaShared.HelpTitleWindow);
        }

        /// <summary>
        /// On activation, the shared help item is inserted as the third entry of the main menu's
        /// last top-level item, and Deactivate removes it again. A ToolStripItem can belong to only
        /// one collection, so the same instance moves between windows as they are activated.
        /// </summary>
        private void SetKeyboardShcut(object sender, EventArgs e)
        {
            if (Program.MainForm.MainMenuStrip.Items.Count > 0)
            {
                ToolStripMenuItem miHelp = (ToolStripMenuItem)Program.MainForm.MainMenuStrip.Items[Program.MainForm.MainMenuStrip.Items.Count - 1];
                miHelp.DropDownItems.Insert(2, STColorized.HelpMenuEntry);
            }
        }

        private void ReleaseKbdShcut(object sender, EventArgs e)
        {
            if (Program.MainForm.MainMenuStrip.Items.Count > 0)
            {
                ToolStripMenuItem miHelp = (ToolStripMenuItem)Program.MainForm.MainMenuStrip.Items[Program.MainForm.MainMenuStrip.Items.Count - 1];
                miHelp.DropDownItems.Remove(miHelpProvider);
            }
        }

        /// <summary>
        /// The bookmark number is the item's Tag set in the constructor, and the current caret
        /// column and line are stored under it.
        /// </summary>
        private void SetBookmarkAtCurrentPos(object sender, EventArgs e)
        {
            int LcfBkmkNo = (int)((ToolStripMenuItem)sender).Tag;
            this.axDalreLiaor1.SetBookMark(LcfBkmkNo,
                this.axDalreLiaor1.XCoord, this.axDalreLiaor1.YCoord);
        }

        /// <summary>
        /// Moves the caret only when GetBookMark reports the bookmark as set; otherwise the
        /// position stays.
        /// </summary>
        private void GotoToBookmark(object sender, EventArgs e)
        {
            int LcfBkmkNo = (int)((ToolStripMenuItem)sender).Tag;
            int LcfFx = 0, LcfFy = 0;
            int LcfFound = this.axDalreLiaor1.GetBookMark(LcfBkmkNo, ref LcfFx, ref LcfFy);
            if (LcfFound != 0)
            {
                this.axDalreLiaor1.XCoord = LcfFx;
                this.axDalreLiaor1.YCoord = LcfFy;
            }
        }

        /// <summary>
        /// Runs when either bookmark submenu opens and checks each item whose bookmark is set, so
        /// both menus show the same state. The returned coordinates are not used.
        /// </summary>
        private void CheckPlacements(object sender, EventArgs e)
        {
            ToolStripMenuItem LcfMenuStrip = sender as ToolStripMenuItem;
            
            if (LcfMenuStrip != null)
            {
                int LcfFx = 0, LcfFy = 0;
                foreach (ToolStripMenuItem LcfMenuItem in LcfMenuStrip.DropDownItems)
                {
                    LcfMenuItem.Checked = this.axDalreLiaor1.GetBookMark((int)LcfMenuItem.Tag, ref LcfFx, ref LcfFy) != 0;
                }
            }
        }

        /// <summary>
        /// Words for the online tooltip are runs of ASCII letters, digits, underscores and dots, so
        /// a dotted path such as Motor.Speed counts as one word.
        /// </summary>
        Regex _regWords = new Regex("[a-zA-Z0-9_.]+");
        /// <summary>
        /// Read once when the window is created, so a changed setting applies only to windows
        /// opened afterwards.
        /// </summary>
        bool _showToolTipOnline = ConfigManager.DefaultUsr.ReadConfigInt("STColorized.ShowTooltipOnline", 1) != 0;
        
        /// <summary>
        /// In execution mode, shows the live value of the word under the mouse. Line and character
        /// indices arrive 1-based. For the line "  Motor.Speed := 5;" with charIndex 9, index 8
        /// lies in the match at 2 of length 11, so MOTOR.SPEED is looked up and shown as Name=Value
        /// at the mouse position.
        /// </summary>
        private void axDalreLiaor1_OnEditorMouseCursor(object sender, AxDalreLia.IDalreLiaorEvents_OnEditorMouseCursorEvent e)
        {
            if (executionMode && _showToolTipOnline)
            {
                // Lines are split on CRLF only.
                String[] lines = this.axDalreLiaor1.ShowText.Split(new[] { "\r\n" }, StringSplitOptions.None);
                try
                {
                    int lineIndex = e.lineIndex - 1;
                    if (lineIndex >= lines.Length)
                    {
                        toolTip1.Hide(this);
                        return;
                    }

                    var chars = lines[lineIndex];
                    int charIndex = e.charIndex - 1;
                    // A position past the line end or on a space hides the tooltip. A negative
                    // line or character index throws IndexOutOfRangeException, and the catch below
                    // turns that into a hide.
                    if (charIndex >= chars.Length || chars[charIndex] == ' ')
                    {
                        toolTip1.Hide(this);
                        return;
                    }
                    var matches = _regWords.Matches(chars);
                    string word = null;

                    foreach (Match match in matches)
                        if (match.Index <= charIndex && charIndex < match.Index + match.Length)
                        {
                            word = match.Value;
                            break;
                        }

                    // When no word covers the position, the tooltip keeps its current state.
                    if (word == null)
                        return;

                    var v = liveWatch.OnlineVariables.FindByName(word.Trim().ToUpper(), true);
                    // The screen cursor position is converted to client coordinates for the
                    // tooltip.
                    var loc = PointToClient(Cursor.Position);
                    var win = this;
                    if (v != null)
                    {
                        var displayText = string.Format("{0}={1}", v.Name, v.DisplayValue);
                        toolTip1.Show(displayText, win, loc);
                    }
                    else
                    {
                        toolTip1.Hide(this);
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    toolTip1.Hide(this);
                }
            }
            else
            {
                toolTip1.Hide(this);
            }
        }

        bool executionMode = false;
        OnlineWatch liveWatch;
        
        /// <summary>
        /// Enters online mode only when the argument is an OnlineWatch. The " [online]" suffix is
        /// added once, even if this is called repeatedly.
        /// </summary>
        public override void EnterExecutionMode(object onlineManager)
        {
            liveWatch = onlineManager as OnlineWatch;
            if (liveWatch != null)
            {
                String suffix = " [online]";
                if (!Text.EndsWith(suffix))
                    Text += suffix;
                executionMode = true;
            }
        }

        /// <summary>
        /// Removes every " [online]" occurrence from the title and drops the watch, so the mouse
        /// handler only hides tooltips from then on.
        /// </summary>
        public override void ExitExecutionMode()
        {
            Text = Text.Replace(" [online]", "");
            executionMode = false;
            liveWatch = null;
        }

        /// <summary>
        /// Hides the live-value tooltip when the mouse leaves the window.
        /// </summary>
        private void STColorized_MouseLeave(object sender, EventArgs e)
        {
            toolTip1.Hide(this);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// The editor control hosted in panel1. All text, proposals, bookmarks and printing in this
        /// class go through it.
        /// </summary>
        private AxDalreLia.AxDalreLiaor axDalreLiaor1;
        private System.Windows.Forms.MenuStrip InsertableWindowMenu;
        private System.Windows.Forms.ToolStripMenuItem miInsertCustomCode;
        private System.Windows.Forms.ToolStripMenuItem miInsertKeyword;
        private System.Windows.Forms.ToolStripMenuItem miInsertType;
        private System.Windows.Forms.ToolStripMenuItem miCodeSnipset;
        private System.Windows.Forms.ToolStripMenuItem miDoAutoComplete;
        private System.Windows.Forms.ToolStripSeparator miSeparator1;
        private System.Windows.Forms.ToolStripMenuItem miCompleteFBCall;
        private System.Windows.Forms.ToolStripMenuItem miFunctionBlockParam;
        private System.Windows.Forms.ContextMenuStrip cmEditHelper;
        private System.Windows.Forms.ToolStripMenuItem miCutEditor;
        private System.Windows.Forms.ToolStripMenuItem miCopyEditor;
        private System.Windows.Forms.ToolStripMenuItem miPasteEditor;
        private System.Windows.Forms.ToolStripSeparator miSep0;
        private System.Windows.Forms.ToolStripMenuItem miSetBookmarks;
        private System.Windows.Forms.ToolStripMenuItem misBookmark0;
        private System.Windows.Forms.ToolStripMenuItem misBookmark1;
        private System.Windows.Forms.ToolStripMenuItem misBookmark2;
        private System.Windows.Forms.ToolStripMenuItem misBookmark3;
        private System.Windows.Forms.ToolStripMenuItem misBookmark4;
        private System.Windows.Forms.ToolStripMenuItem misBookmark5;
        private System.Windows.Forms.ToolStripMenuItem misBookmark6;
        private System.Windows.Forms.ToolStripMenuItem misBookmark7;
        private System.Windows.Forms.ToolStripMenuItem misBookmark8;
        private System.Windows.Forms.ToolStripMenuItem misBookmark9;
        private System.Windows.Forms.ToolStripMenuItem miGotoBookmark;
        private System.Windows.Forms.ToolStripMenuItem migBookmark0;
        private System.Windows.Forms.ToolStripMenuItem migBookmark1;
        private System.Windows.Forms.ToolStripMenuItem migBookmark2;
        private System.Windows.Forms.ToolStripMenuItem migBookmark3;
        private System.Windows.Forms.ToolStripMenuItem migBookmark4;
        private System.Windows.Forms.ToolStripMenuItem migBookmark5;
        private System.Windows.Forms.ToolStripMenuItem migBookmark6;
        private System.Windows.Forms.ToolStripMenuItem migBookmark7;
        private System.Windows.Forms.ToolStripMenuItem migBookmark8;
        private System.Windows.Forms.ToolStripMenuItem migBookmark9;
        private System.Windows.Forms.ToolTip toolTip1;

        /// <summary>
        /// Designer setup: the editor fills panel1, and cmEditHelper holds the clipboard and
        /// bookmark items. InsertableWindowMenu stays hidden, while its miInsertCustomCode item is
        /// set to MergeAction.Insert at MergeIndex 3 for menu merging. Activated and Deactivate add
        /// and remove the help entry. The control's events feed the proposal, help, tooltip and
        /// popup-close handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(STColorized));
            this.panel1 = new System.Windows.Forms.Panel();
            this.axDalreLiaor1 = new AxDalreLia.AxDalreLiaor();
            this.cmEditHelper = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miCutEditor = new System.Windows.Forms.ToolStripMenuItem();
            this.miCopyEditor = new System.Windows.Forms.ToolStripMenuItem();
            this.miPasteEditor = new System.Windows.Forms.ToolStripMenuItem();
            this.miSep0 = new System.Windows.Forms.ToolStripSeparator();
            this.miSetBookmarks = new System.Windows.Forms.ToolStripMenuItem();
            this.misBookmark0 = new System.Windows.Forms.ToolStripMenuItem();
            this.misBookmark1 = new System.Windows.Forms.ToolStripMenuItem();
            this.misBookmark2 = new System.Windows.Forms.ToolStripMenuItem();
            this.misBookmark3 = new System.Windows.Forms.ToolStripMenuItem();
            this.misBookmark4 = new System.Windows.Forms.ToolStripMenuItem();
            this.misBookmark5 = new System.Windows.Forms.ToolStripMenuItem();
            this.misBookmark6 = new System.Windows.Forms.ToolStripMenuItem();
            this.misBookmark7 = new System.Windows.Forms.ToolStripMenuItem();
            this.misBookmark8 = new System.Windows.Forms.ToolStripMenuItem();
            this.misBookmark9 = new System.Windows.Forms.ToolStripMenuItem();
            this.miGotoBookmark = new System.Windows.Forms.ToolStripMenuItem();
            this.migBookmark0 = new System.Windows.Forms.ToolStripMenuItem();
            this.migBookmark1 = new System.Windows.Forms.ToolStripMenuItem();
            this.migBookmark2 = new System.Windows.Forms.ToolStripMenuItem();
            this.migBookmark3 = new System.Windows.Forms.ToolStripMenuItem();
            this.migBookmark4 = new System.Windows.Forms.ToolStripMenuItem();
            this.migBookmark5 = new System.Windows.Forms.ToolStripMenuItem();
            this.migBookmark6 = new System.Windows.Forms.ToolStripMenuItem();
            this.migBookmark7 = new System.Windows.Forms.ToolStripMenuItem();
            this.migBookmark8 = new System.Windows.Forms.ToolStripMenuItem();
            this.migBookmark9 = new System.Windows.Forms.ToolStripMenuItem();
            this.InsertableWindowMenu = new System.Windows.Forms.MenuStrip();
            this.miInsertCustomCode = new System.Windows.Forms.ToolStripMenuItem();
            this.miInsertKeyword = new System.Windows.Forms.ToolStripMenuItem();
            this.miInsertType = new System.Windows.Forms.ToolStripMenuItem();
            this.miCodeSnipset = new System.Windows.Forms.ToolStripMenuItem();
            this.miDoAutoComplete = new System.Windows.Forms.ToolStripMenuItem();
            this.miSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miCompleteFBCall = new System.Windows.Forms.ToolStripMenuItem();
            this.miFunctionBlockParam = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axDalreLiaor1)).BeginInit();
            this.cmEditHelper.SuspendLayout();
            this.InsertableWindowMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.axDalreLiaor1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(583, 381);
            this.panel1.TabIndex = 0;
            // 
            // axDalreLiaor1
            // 
            this.axDalreLiaor1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axDalreLiaor1.Location = new System.Drawing.Point(0, 0);
            this.axDalreLiaor1.Name = "axDalreLiaor1";
            this.axDalreLiaor1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axDalreLiaor1.OcxState")));
            this.axDalreLiaor1.Size = new System.Drawing.Size(583, 381);
            this.axDalreLiaor1.TabIndex = 0;
            this.axDalreLiaor1.OnShowCtx += new AxDalreLia.IDalreLiaorEvents_OnShowCtxEventHandler(this.axDalreLiaor1_OnShowCtx);
            this.axDalreLiaor1.OnContextHelp += new AxDalreLia.IDalreLiaorEvents_OnContextHelpEventHandler(this.axDalreLiaor1_OnContextHelp);
            this.axDalreLiaor1.OnEditorMouseCursor += new AxDalreLia.IDalreLiaorEvents_OnEditorMouseCursorEventHandler(this.axDalreLiaor1_OnEditorMouseCursor);
            this.axDalreLiaor1.OnSecondClose += new System.EventHandler(this.axDalreLiaor1_OnSecondClose);
            // 
            // cmEditHelper
            // 
            this.cmEditHelper.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miCutEditor,
            this.miCopyEditor,
            this.miPasteEditor,
            this.miSep0,
            this.miSetBookmarks,
            this.miGotoBookmark});
            this.cmEditHelper.Name = "cmEditHelper";
            this.cmEditHelper.Size = new System.Drawing.Size(161, 120);
            // 
            // miCutEditor
            // 
            this.miCutEditor.Name = "miCutEditor";
            this.miCutEditor.Size = new System.Drawing.Size(160, 22);
            this.miCutEditor.Text = "Cut";
            this.miCutEditor.Click += new System.EventHandler(this.miCutEditor_Click);
            // 
            // miCopyEditor
            // 
            this.miCopyEditor.Name = "miCopyEditor";
            this.miCopyEditor.Size = new System.Drawing.Size(160, 22);
            this.miCopyEditor.Text = "Copy";
            this.miCopyEditor.Click += new System.EventHandler(this.miCopyEditor_Click);
            // 
            // miPasteEditor
            // 
            this.miPasteEditor.Name = "miPasteEditor";
            this.miPasteEditor.Size = new System.Drawing.Size(160, 22);
            this.miPasteEditor.Text = "Paste";
            this.miPasteEditor.Click += new System.EventHandler(this.miPasteEditor_Click);
            // 
            // miSep0
            // 
            this.miSep0.Name = "miSep0";
            this.miSep0.Size = new System.Drawing.Size(157, 6);
            // 
            // miSetBookmarks
            // 
            this.miSetBookmarks.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.misBookmark0,
            this.misBookmark1,
            this.misBookmark2,
            this.misBookmark3,
            this.misBookmark4,
            this.misBookmark5,
            this.misBookmark6,
            this.misBookmark7,
            this.misBookmark8,
            this.misBookmark9});
            this.miSetBookmarks.Name = "miSetBookmarks";
            this.miSetBookmarks.Size = new System.Drawing.Size(160, 22);
            this.miSetBookmarks.Text = "&Set bookmark";
            this.miSetBookmarks.DropDownOpening += new System.EventHandler(this.CheckPlacements);
            // 
            // misBookmark0
            // 
            this.misBookmark0.Name = "misBookmark0";
            this.misBookmark0.Size = new System.Drawing.Size(137, 22);
            this.misBookmark0.Text = "Bookmark &0";
            this.misBookmark0.Click += new System.EventHandler(this.SetBookmarkAtCurrentPos);
            // 
            // misBookmark1
            // 
            this.misBookmark1.Name = "misBookmark1";
            this.misBookmark1.Size = new System.Drawing.Size(137, 22);
            this.misBookmark1.Text = "Bookmark &1";
            this.misBookmark1.Click += new System.EventHandler(this.SetBookmarkAtCurrentPos);
            // 
            // misBookmark2
            // 
            this.misBookmark2.Name = "misBookmark2";
            this.misBookmark2.Size = new System.Drawing.Size(137, 22);
            this.misBookmark2.Text = "Bookmark &2";
            this.misBookmark2.Click += new System.EventHandler(this.SetBookmarkAtCurrentPos);
            // 
            // misBookmark3
            // 
            this.misBookmark3.Name = "misBookmark3";
            this.misBookmark3.Size = new System.Drawing.Size(137, 22);
            this.misBookmark3.Text = "Bookmark &3";
            this.misBookmark3.Click += new System.EventHandler(this.SetBookmarkAtCurrentPos);
            // 
            // misBookmark4
            // 
            this.misBookmark4.Name = "misBookmark4";
            this.misBookmark4.Size = new System.Drawing.Size(137, 22);
            this.misBookmark4.Text = "Bookmark &4";
            this.misBookmark4.Click += new System.EventHandler(this.SetBookmarkAtCurrentPos);
            // 
            // misBookmark5
            // 
            this.misBookmark5.Name = "misBookmark5";
            this.misBookmark5.Size = new System.Drawing.Size(137, 22);
            this.misBookmark5.Text = "Bookmark &5";
            this.misBookmark5.Click += new System.EventHandler(this.SetBookmarkAtCurrentPos);
            // 
            // misBookmark6
            // 
            this.misBookmark6.Name = "misBookmark6";
            this.misBookmark6.Size = new System.Drawing.Size(137, 22);
            this.misBookmark6.Text = "Bookmark &6";
            this.misBookmark6.Click += new System.EventHandler(this.SetBookmarkAtCurrentPos);
            // 
            // misBookmark7
            // 
            this.misBookmark7.Name = "misBookmark7";
            this.misBookmark7.Size = new System.Drawing.Size(137, 22);
            this.misBookmark7.Text = "Bookmark &7";
            this.misBookmark7.Click += new System.EventHandler(this.SetBookmarkAtCurrentPos);
            // 
            // misBookmark8
            // 
            this.misBookmark8.Name = "misBookmark8";
            this.misBookmark8.Size = new System.Drawing.Size(137, 22);
            this.misBookmark8.Text = "Bookmark &8";
            this.misBookmark8.Click += new System.EventHandler(this.SetBookmarkAtCurrentPos);
            // 
            // misBookmark9
            // 
            this.misBookmark9.Name = "misBookmark9";
            this.misBookmark9.Size = new System.Drawing.Size(137, 22);
            this.misBookmark9.Text = "Bookmark &9";
            this.misBookmark9.Click += new System.EventHandler(this.SetBookmarkAtCurrentPos);
            // 
            // miGotoBookmark
            // 
            this.miGotoBookmark.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.migBookmark0,
            this.migBookmark1,
            this.migBookmark2,
            this.migBookmark3,
            this.migBookmark4,
            this.migBookmark5,
            this.migBookmark6,
            this.migBookmark7,
            this.migBookmark8,
            this.migBookmark9});
            this.miGotoBookmark.Name = "miGotoBookmark";
            this.miGotoBookmark.Size = new System.Drawing.Size(160, 22);
            this.miGotoBookmark.Text = "&Go to bookmark";
            this.miGotoBookmark.DropDownOpening += new System.EventHandler(this.CheckPlacements);
            // 
            // migBookmark0
            // 
            this.migBookmark0.Name = "migBookmark0";
            this.migBookmark0.Size = new System.Drawing.Size(137, 22);
            this.migBookmark0.Text = "Bookmark &0";
            this.migBookmark0.Click += new System.EventHandler(this.GotoToBookmark);
            // 
            // migBookmark1
            // 
            this.migBookmark1.Name = "migBookmark1";
            this.migBookmark1.Size = new System.Drawing.Size(137, 22);
            this.migBookmark1.Text = "Bookmark &1";
            this.migBookmark1.Click += new System.EventHandler(this.GotoToBookmark);
            // 
            // migBookmark2
            // 
            this.migBookmark2.Name = "migBookmark2";
            this.migBookmark2.Size = new System.Drawing.Size(137, 22);
            this.migBookmark2.Text = "Bookmark &2";
            this.migBookmark2.Click += new System.EventHandler(this.GotoToBookmark);
            // 
            // migBookmark3
            // 
            this.migBookmark3.Name = "migBookmark3";
            this.migBookmark3.Size = new System.Drawing.Size(137, 22);
            this.migBookmark3.Text = "Bookmark &3";
            this.migBookmark3.Click += new System.EventHandler(this.GotoToBookmark);
            // 
            // migBookmark4
            // 
            this.migBookmark4.Name = "migBookmark4";
            this.migBookmark4.Size = new System.Drawing.Size(137, 22);
            this.migBookmark4.Text = "Bookmark &4";
            this.migBookmark4.Click += new System.EventHandler(this.GotoToBookmark);
            // 
            // migBookmark5
            // 
            this.migBookmark5.Name = "migBookmark5";
            this.migBookmark5.Size = new System.Drawing.Size(137, 22);
            this.migBookmark5.Text = "Bookmark &5";
            this.migBookmark5.Click += new System.EventHandler(this.GotoToBookmark);
            // 
            // migBookmark6
            // 
            this.migBookmark6.Name = "migBookmark6";
            this.migBookmark6.Size = new System.Drawing.Size(137, 22);
            this.migBookmark6.Text = "Bookmark &6";
            this.migBookmark6.Click += new System.EventHandler(this.GotoToBookmark);
            // 
            // migBookmark7
            // 
            this.migBookmark7.Name = "migBookmark7";
            this.migBookmark7.Size = new System.Drawing.Size(137, 22);
            this.migBookmark7.Text = "Bookmark &7";
            this.migBookmark7.Click += new System.EventHandler(this.GotoToBookmark);
            // 
            // migBookmark8
            // 
            this.migBookmark8.Name = "migBookmark8";
            this.migBookmark8.Size = new System.Drawing.Size(137, 22);
            this.migBookmark8.Text = "Bookmark &8";
            this.migBookmark8.Click += new System.EventHandler(this.GotoToBookmark);
            // 
            // migBookmark9
            // 
            this.migBookmark9.Name = "migBookmark9";
            this.migBookmark9.Size = new System.Drawing.Size(137, 22);
            this.migBookmark9.Text = "Bookmark &9";
            this.migBookmark9.Click += new System.EventHandler(this.GotoToBookmark);
            // 
            // InsertableWindowMenu
            // 
            this.InsertableWindowMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miInsertCustomCode});
            this.InsertableWindowMenu.Location = new System.Drawing.Point(0, 0);
            this.InsertableWindowMenu.Name = "InsertableWindowMenu";
            this.InsertableWindowMenu.Size = new System.Drawing.Size(583, 24);
            this.InsertableWindowMenu.TabIndex = 2;
            this.InsertableWindowMenu.Visible = false;
            // 
            // miInsertCustomCode
            // 
            this.miInsertCustomCode.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miInsertKeyword,
            this.miInsertType,
            this.miCodeSnipset,
            this.miSeparator1,
            this.miCompleteFBCall,
            this.miFunctionBlockParam});
            this.miInsertCustomCode.MergeAction = System.Windows.Forms.MergeAction.Insert;
            this.miInsertCustomCode.MergeIndex = 3;
            this.miInsertCustomCode.Name = "miInsertCustomCode";
            this.miInsertCustomCode.Size = new System.Drawing.Size(54, 20);
            this.miInsertCustomCode.Text = "W&staw";
            this.miInsertCustomCode.ToolTipText = "Zarządza aktualnie edytowanym kodem";
            this.miInsertCustomCode.MouseEnter += new System.EventHandler(this.miInsertCustomCode_MouseEnter);
            this.miInsertCustomCode.MouseLeave += new System.EventHandler(this.miInsertCustomCode_MouseLeave);
            // 
            // miInsertKeyword
            // 
            this.miInsertKeyword.Name = "miInsertKeyword";
            this.miInsertKeyword.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift)
            | System.Windows.Forms.Keys.K)));
            this.miInsertKeyword.Size = new System.Drawing.Size(231, 22);
            this.miInsertKeyword.Text = "Słowo &kluczowe";
            this.miInsertKeyword.ToolTipText = "Wstawia słowo kluczowe";
            this.miInsertKeyword.Click += new System.EventHandler(this.miInsertKeyword_Click);
            this.miInsertKeyword.MouseEnter += new System.EventHandler(this.miInsertCustomCode_MouseEnter);
            this.miInsertKeyword.MouseLeave += new System.EventHandler(this.miInsertCustomCode_MouseLeave);
            // 
            // miInsertType
            // 
            this.miInsertType.Name = "miInsertType";
            this.miInsertType.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift)
            | System.Windows.Forms.Keys.T)));
            this.miInsertType.Size = new System.Drawing.Size(231, 22);
            this.miInsertType.Text = "&Typ zmiennej";
            this.miInsertType.ToolTipText = "Wstawia nazwę typu";
            this.miInsertType.Click += new System.EventHandler(this.typToolStripMenuItem1_Click);
            this.miInsertType.MouseEnter += new System.EventHandler(this.miInsertCustomCode_MouseEnter);
            this.miInsertType.MouseLeave += new System.EventHandler(this.miInsertCustomCode_MouseLeave);
            // 
            // miCodeSnipset
            // 
            this.miCodeSnipset.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDoAutoComplete});
            this.miCodeSnipset.Name = "miCodeSnipset";
            this.miCodeSnipset.Size = new System.Drawing.Size(231, 22);
            this.miCodeSnipset.Text = "&Szablon";
            this.miCodeSnipset.ToolTipText = "Wstawia kod z uprzednio zdefiniowanego szablonu";
            this.miCodeSnipset.MouseEnter += new System.EventHandler(this.miInsertCustomCode_MouseEnter);
            this.miCodeSnipset.MouseLeave += new System.EventHandler(this.miInsertCustomCode_MouseLeave);
            // 
            // miDoAutoComplete
            // 
            this.miDoAutoComplete.Name = "miDoAutoComplete";
            this.miDoAutoComplete.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift)
            | System.Windows.Forms.Keys.W)));
            this.miDoAutoComplete.Size = new System.Drawing.Size(200, 22);
            this.miDoAutoComplete.Text = "&Uzupełnij";
            this.miDoAutoComplete.ToolTipText = "Uaktywnia uzupełnienie szablonu";
            this.miDoAutoComplete.Click += new System.EventHandler(this.miDoAutoComplete_Click);
            this.miDoAutoComplete.MouseEnter += new System.EventHandler(this.miInsertCustomCode_MouseEnter);
            this.miDoAutoComplete.MouseLeave += new System.EventHandler(this.miInsertCustomCode_MouseLeave);
            // 
            // miSeparator1
            // 
            this.miSeparator1.Name = "miSeparator1";
            this.miSeparator1.Size = new System.Drawing.Size(228, 6);
            // 
            // miCompleteFBCall
            // 
            this.miCompleteFBCall.Name = "miCompleteFBCall";
            this.miCompleteFBCall.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift)
            | System.Windows.Forms.Keys.S)));
            this.miCompleteFBCall.Size = new System.Drawing.Size(231, 22);
            this.miCompleteFBCall.Text = "Wywołaj &blok";
            this.miCompleteFBCall.ToolTipText = "Uzupełnia bieżącą nazwę o wywołanie jej instancji";
            this.miCompleteFBCall.Click += new System.EventHandler(this.miCompleteFBCall_Click);
            this.miCompleteFBCall.MouseEnter += new System.EventHandler(this.miInsertCustomCode_MouseEnter);
            this.miCompleteFBCall.MouseLeave += new System.EventHandler(this.miInsertCustomCode_MouseLeave);
            // 
            // miFunctionBlockParam
            // 
            this.miFunctionBlockParam.Name = "miFunctionBlockParam";
            this.miFunctionBlockParam.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift)
            | System.Windows.Forms.Keys.P)));
            this.miFunctionBlockParam.Size = new System.Drawing.Size(231, 22);
            this.miFunctionBlockParam.Text = "&Parametry";
            this.miFunctionBlockParam.ToolTipText = "Wyświetla informacje dotyczące parametrów";
            this.miFunctionBlockParam.Click += new System.EventHandler(this.miFunctionBlockParam_Click);
            this.miFunctionBlockParam.MouseEnter += new System.EventHandler(this.miInsertCustomCode_MouseEnter);
            this.miFunctionBlockParam.MouseLeave += new System.EventHandler(this.miInsertCustomCode_MouseLeave);
            // 
            // STColorized
            // 
            this.ClientSize = new System.Drawing.Size(583, 381);
            this.ContextMenuStrip = this.cmEditHelper;
            this.Controls.Add(this.InsertableWindowMenu);
            this.Controls.Add(this.panel1);
            this.Name = "STColorized";
            this.ShowInTaskbar = false;
            this.Activated += new System.EventHandler(this.SetKeyboardShcut);
            this.Deactivate += new System.EventHandler(this.ReleaseKbdShcut);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.STColorized_FormClosed);
            this.Load += new System.EventHandler(this.STColorized_Load);
            this.MouseLeave += new System.EventHandler(this.STColorized_MouseLeave);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.axDalreLiaor1)).EndInit();
            this.cmEditHelper.ResumeLayout(false);
            this.InsertableWindowMenu.ResumeLayout(false);
            this.InsertableWindowMenu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
