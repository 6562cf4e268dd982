/*
 * A two-pane editor window for one ST element: the upper pane holds the variable declarations and
 * the lower pane the statements. LoadDataFromMaster tokenizes the element's PhysCodeKbd text and
 * splits it across the panes, and StoreDataToMaster joins the panes back into that one field. Both
 * methods first refresh MasterDocument and ShowingElement from MasterProject and DisplayElement,
 * so they act on whatever the base window currently points at. The panes start read-only and
 * LockContents toggles them, storing the text when it locks. The same static SetEditorParameters
 * applies the user's configuration to both panes. A help menu entry shared by all instances is
 * added to the main menu on Activated and removed on Deactivate.
 */
using System;

namespace PelleRa.Editors.ST
{
    public class CodeTemplateMenuItem
    {
        public string ShortKey;
        public string UserComment;
        public string CursorPos;
        public string CodeToInsert;
        public System.Windows.Forms.ToolStripMenuItem MenuEntry;
    }

    public class STDoubleColorized : PelleRa.CPDIChild
    {
        /// <summary>
        /// Reassigned from MasterProject at the start of every load and store, so it may be null
        /// between calls.
        /// </summary>
        public PelleRa.CPD_Objects.CPD_Project MasterDocument;
        /// <summary>
        /// Assigned only through a cast to STIdentificator, so it is null whenever the displayed
        /// element is of any other type.
        /// </summary>
        public PelleRa.CPD_Objects.CPD_Objs ShowingElement;
        /// <summary>
        /// One instance for the whole process, created on first read of HelpMenuEntry and shared by
        /// every open window of this class.
        /// </summary>
        static System.Windows.Forms.ToolStripMenuItem miHelpProvider;
        /// <summary>
        /// Cached descriptor built on the first GetEditorProvider call and returned unchanged
        /// afterwards.
        /// </summary>
        static PelleRa.Public.PelleRaLangEditorCompiler fEditorProvider;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Both panes begin read-only (the flag is an int, 1 meaning on); LockContents(false) is
        /// what makes them editable.
        /// </summary>
        public STDoubleColorized()
        {
            InitializeComponent();
            this.STCodeDecl.ReadOnly = 1;
            this.STVarDecl.ReadOnly = 1;
        }

        /// <summary>
        /// Writes the two panes back as one text: for declarations "VAR x : INT; END_VAR" and
        /// statements "x := 1;" the field becomes "VAR x : INT; END_VAR\r\nx := 1;". The project is
        /// flagged modified only when a pane changed, but the text is copied in every case, and the
        /// result is always true, even when nothing is stored.
        /// </summary>
        public override bool StoreDataToMaster()
        {
            this.MasterDocument = this.MasterProject as PelleRa.CPD_Objects.CPD_Project;
            this.ShowingElement = this.DisplayElement as PelleRa.STComp04.STIdentificator;
            if (this.Modified && this.MasterDocument != null)
            {
                this.MasterDocument.ModifiedFlag = true;
            }
            if(this.ShowingElement != null && (this.ShowingElement is PelleRa.STComp04.STIdentificator))
            {
                PelleRa.STComp04.STIdentificator procObj = this.ShowingElement as PelleRa.STComp04.STIdentificator;
                procObj.PhysCodeKbd = this.STVarDecl.ShowText;
                // Without this line break, the last declaration line and the first statement line
                // would merge into one line.
                if ( !procObj.PhysCodeKbd.EndsWith("\r\n") )
                {
                    procObj.PhysCodeKbd += "\r\n";
                }
                procObj.PhysCodeKbd += this.STCodeDecl.ShowText;
            }
            return true;
        }

        /// <summary>
        /// Returns true whenever the element is an STIdentificator, even when the project or the
        /// tokenizer is missing and the panes are left untouched; returns false for any other
        /// element.
        /// </summary>
        public override bool LoadDataFromMaster()
        {
            this.MasterDocument = this.MasterProject as PelleRa.CPD_Objects.CPD_Project;
            this.ShowingElement = this.DisplayElement as PelleRa.STComp04.STIdentificator;
            if(this.ShowingElement != null && (this.ShowingElement is PelleRa.STComp04.STIdentificator))
            {
                PelleRa.STComp04.STIdentificator procObj = this.ShowingElement as PelleRa.STComp04.STIdentificator;
                if(this.MasterDocument != null)
                {
                    if (MDIForm.DefaultTokenizer != null)
                    {
                        PelleRa.STComp05.TokenList varDecl;
                        PelleRa.STComp05.TokenList stmtsCode;
                        // The whole stored text is tokenized from offset 0, so declarations and
                        // statements are parsed as one stream before being split.
                        PelleRa.STComp05.TokenList allTokens = MDIForm.DefaultTokenizer.TokenizeSTStream(procObj.PhysCodeKbd.ToCharArray(), 0) ;
                        // The split uses the same tokenizer options as the tokenizing, so both
                        // steps read the text alike.
                        if ( PelleRa.STComp05.STUtils.SplitTokensToDeclImpl(allTokens , MDIForm.DefaultTokenizer.TokenizerOptions, out varDecl, out stmtsCode) )
                        {
                            this.STVarDecl.ShowText = varDecl.ToTextStr(false);
                            this.STCodeDecl.ShowText = stmtsCode.ToTextStr(false);
                        }
                        else
                        {
                            // If the split fails, the whole text goes to the statement pane and
                            // the declaration pane is emptied.
                            this.STVarDecl.ShowText = string.Empty;
                            this.STCodeDecl.ShowText = allTokens.ToTextStr(false);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the name of the item and shows it with its project in the window title, as
        /// STColorized does; an existing item takes ContentName in the heading in the declaration
        /// pane, else StoreDataToMaster writes the old name back.
        /// </summary>
        public override bool SetupContent(int LanguageCode, string ProjectName, string ContentName, int ContentType, bool NewElement)
        {
            // Nothing is set, neither the name nor the title, when the element is not an
            // STIdentificator.
            PelleRa.STComp04.STIdentificator item = this.DisplayElement as PelleRa.STComp04.STIdentificator;
            if (item == null) return false;
            base.ContentName = ContentName;
            if (!NewElement)
            {
                // The new heading is built from the pane text, the project's syntax version
                // setting and the new name.
                string decl = MDIForm.HeadingRenamed(item, this.STVarDecl.ShowText, ((PelleRa.Public.ICPDevAppMainWindow)this.ParentForm).GetCompilerSettingForProject(
                    (int)PelleRa.STComp04.ProjectCompilerSettings.ccsSyntaxVer, this.MasterProject), ContentName);
                // The pane is assigned only when the heading really changed, so an unchanged text
                // is not rewritten.
                if (decl != this.STVarDecl.ShowText) this.STVarDecl.ShowText = decl;
            }
            // For project "P1" and item "Main" the title argument is "P1.Main"; element kinds
            // other than the three below keep their current window text.
            string title = string.Format("{0}.{1}", ProjectName, ContentName);
            if (item.TypeCat == PelleRa.STComp04.STTypeCat.tcFunctionBlock) this.Text = string.Format(PelleRaShared.msg_a017, title);
            else if (item.TypeCat == PelleRa.STComp04.STTypeCat.tcUserFunction) this.Text = string.Format(PelleRaShared.msg_a018, title);
            else if (item.TypeCat == PelleRa.STComp04.STTypeCat.tcProgram) this.Text = string.Format(PelleRaShared.msg_a019, title);
            // The name and title are applied for any language code; only the return value tells
            // whether the code is the ST one.
            return LanguageCode == (int)PelleRa.STComp04.ObjLanguageID.langST;
        }

        /// <summary>
        /// The base lock runs first; on locking, the pane text is stored into the element before
        /// both panes become read-only.
        /// </summary>
        public override void LockContents(bool Lock_Unlock)
        {
            base.LockContents(Lock_Unlock);
            if ( Lock_Unlock )
            {
                this.StoreDataToMaster();
                this.STCodeDecl.ReadOnly = 1;
                this.STVarDecl.ReadOnly = 1;
            }
            else
            {
                this.STCodeDecl.ReadOnly = 0;
                this.STVarDecl.ReadOnly = 0;
            }
        }

        /// <summary>
        /// Moves focus to the other pane; when neither pane has focus, nothing happens.
        /// </summary>
        private void SwitchCtx_Click(object sender, EventArgs e)
        {
            if (this.STVarDecl.Focused)
            {
                this.STCodeDecl.Focus();
            }
            else if (this.STCodeDecl.Focused)
            {
                this.STVarDecl.Focus();
            }
        }

        private void STDoubleColorized_Load(object sender, EventArgs e)
        {
            SetEditorParameters(this.STCodeDecl);
            SetEditorParameters(this.STVarDecl);
        }

        /// <summary>
        /// Static so it can be run on each pane separately; every setting comes from the user
        /// configuration, falling back to the default written in the call.
        /// </summary>
        public static void SetEditorParameters(AxDalreLia.AxDalreLiaor edt)
        {
            // The default is fifteen '|'-separated entries of five comma-separated fields each, in
            // the order listed under the call.
            edt.HighlightSet = SADlg.ConfigManager.
                DefaultUsr.ReadConfigString("Global.STHighLightSet",
                "$00002080, clNone, 1, 0, 0" +    // Atribut tła edytora
                "|clGreen, clNone, 0, 1, 0" +     // Atribut komentarzy wierszowych
                "|clOlive, $00F0F0F0, 0, 0, 0" +  // Atrubut zamykania komentarzy wierszowych
                "|$00F0F0F0, $00AA0D04, 0, 0, 0" +// Atrybut otwierania komentarzy wierszowych
                "|clNone, clNone, 0, 0, 0" +      // Atrybut nie używany
                "|$0000AFAF, clWhite, 0, 0, 0" +  // Atrybut stałych znakowo-dziesiętnych
                "|$1040A0, clSilver, 0, 0, 0" +   // Atrybut stringów i stałych symbolicznych
                "|clBlue, clNone, 1, 0, 0" +      // Atrybut słów kluczowych
                "|clNavy, clNone, 0, 0, 0" +      // Atrybut funkcji standardowych
                "|$00004000, clAqua, 0, 0, 0" +   // Atrybut nazw własnych
                "|clSilver, clBlack, 0, 0, 0" +   // Atrybut wskaźnika quick information
                "|clGray, $00D0D0D0, 0, 0, 0" +   // Atribut wskaźnika completion
                "|clYellow, clTeal, 0, 0, 0" +    // Atrybut wskaźnika hint
                "|clGray, clYellow, 0, 0, 0" +     // Atrybut wskaźnika pokazywania wywołania funkcji
                "|clNone, clNone, 0, 0, 0"       // Atrybut wskaźnika pokazywania wywołania funkcji
            );
            //Kolejność atrybutów:
            //Background, Comment line, EndComment, BeginComment, Bloc , Constant, StringOrPragma, Reserved, Specials, Identificators, Quick Information, Completion, Hints, CodetipWindow, CurrentFuncMarker 

            int instBehaviour = SADlg.ConfigManager.ROM.ReadConfigInt("INSTALL.Behaviour", 0);

            // Built as a bit mask: each setting with any value other than 0 turns its flag on, so
            // by default only the C++ and nested comment flags are set.
            int ST_DisplaySTSyntaxOptions = 0;
            if (SADlg.ConfigManager.DefaultUsr.ReadConfigInt("Global.AllowUseCppCommentsInST", 1) != 0)
                ST_DisplaySTSyntaxOptions |= (int)DalreLia.TxSTSyntaxOptions.STSyntaxOption_AllowCppComments;

            if (SADlg.ConfigManager.DefaultUsr.ReadConfigInt("Global.AllowUseNestedComments", 1) != 0)
                ST_DisplaySTSyntaxOptions |= (int)DalreLia.TxSTSyntaxOptions.STSyntaxOption_AllowNestedComments;

            if (SADlg.ConfigManager.DefaultUsr.ReadConfigInt("Global.STColorizedColorizeSpecProc", 0) != 0)
                ST_DisplaySTSyntaxOptions |= (int)DalreLia.TxSTSyntaxOptions.STSyntaxOption_ColorizeSpecProc;

            if (SADlg.ConfigManager.DefaultUsr.ReadConfigInt("Global.STColorizedColorizeVerifCond", 0) != 0)
                ST_DisplaySTSyntaxOptions |= (int)DalreLia.TxSTSyntaxOptions.STSyntaxOption_ColorizeVerifCond;

            // The default for this flag depends on the install behaviour: with behaviour 2 and no
            // user setting it is on, otherwise off, and an explicit user value overrides both.
            if (SADlg.ConfigManager.DefaultUsr.ReadConfigInt("STColorized.UseFINTinSTSyntax", (instBehaviour == 2) ? 1 : 0) != 0)
                ST_DisplaySTSyntaxOptions |= (int)DalreLia.TxSTSyntaxOptions.STSyntaxOption_UseFINTExtendedSyntax;

            edt.DisplaySTSyntaxOptions = (DalreLia.TxSTSyntaxOptions)ST_DisplaySTSyntaxOptions;

            edt.PrimeProposalWidth = SADlg.ConfigManager.DefaultUsr.ReadConfigInt("Global.STPrimeProposalWidth", 260);
            // Cleared every time the settings are applied, whatever the configuration holds.
            edt.SecondShortCutKey = string.Empty;

            edt.PrimeTimerInterval = SADlg.ConfigManager.DefaultUsr.ReadConfigInt("Global.STPrimeProposalAutoDelay", 1000);

            edt.HighlightFontString = SADlg.ConfigManager.DefaultUsr.ReadConfigString("Global.STColorized_Font", "\"Courier New\",-13,1");

            edt.EmuTabSize = SADlg.ConfigManager.DefaultUsr.ReadConfigInt("Global.STColorized_TabSize", 4);

            // The options are one comma-separated list; a stored value replaces the whole default
            // list, not single entries.
            edt.EditorOptions = SADlg.ConfigManager.DefaultUsr.ReadConfigString("Global.STColorized_SynEditOptions",
                "eoAutoIndent," +
                "eoDragDropEditing," +
                "eoEnhanceEndKey," +
                "eoGroupUndo," +
                "eoScrollPastEol," +
                "eoShowScrollHint," +
                "eoSmartTabDelete," +
                "eoSmartTabs," +
                "eoTabsToSpaces");
        }

        /// <summary>
        /// Both panes are reconfigured before the base class is told of the change.
        /// </summary>
        public override void NotifyUserConfigurationChanged()
        {
            SetEditorParameters(this.STCodeDecl);
            SetEditorParameters(this.STVarDecl);
            base.NotifyUserConfigurationChanged();
        }

        /// <summary>
        /// The window counts as modified when either pane is; setting the flag sets or clears both
        /// panes together.
        /// </summary>
        public override bool Modified
        {
            get
            {
                return
                    ( this.STVarDecl.ModifiedFlag != 0 )
                         ||
                    ( this.STCodeDecl.ModifiedFlag != 0 );
            }
            set
            {
                if (value)
                {
                    this.STVarDecl.ModifiedFlag = 1;
                    this.STCodeDecl.ModifiedFlag = 1;
                }
                else
                {
                    this.STVarDecl.ModifiedFlag = 0;
                    this.STCodeDecl.ModifiedFlag = 0;
                }
            }
        }

        /// <summary>
        /// Printing is not done here: the window shows an information message and the printer
        /// settings and document are not used.
        /// </summary>
        public override void DoPrintCurrentDocumentEx(bool ShowSelectPrinterDialog, System.Drawing.Printing.PrinterSettings ps, System.Drawing.Printing.PrintDocument pdoc)
        {
            System.Windows.Forms.MessageBox.Show(PelleRaShared.msg_a116, SADlg.ConfigManager.ROM.gPelleRaRootConstFriendlyName,
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        /// <summary>
        /// The main window's Edit commands (Cut, Copy, Paste, Undo, Redo, Select all) on the pane
        /// last focused.
        /// </summary>
        public override void DoAction(int action)
        {
            // Any active control other than the declaration pane, null included, sends the command
            // to the statement pane.
            AxDalreLia.AxDalreLiaor pane = this.Spliter.ActiveControl == this.STVarDecl ? this.STVarDecl : this.STCodeDecl;
            // Codes up to xcvaPaste go to the main window's handler; 3, 4 and 5 are run on the
            // pane itself, and any other code does nothing.
            if (action <= (int)XCVAction.xcvaPaste) Program.MainForm.DoXCVActionOnObject(pane, (XCVAction)action);
            else if (action == 3) pane.Undo_Clip();
            else if (action == 4) pane.Redo_Clip();
            else if (action == 5) pane.SelectAll_Clip();
        }

		/// <summary>
		/// Tab with shift state 4 moves focus to the statement pane; every other key is left alone.
		/// </summary>
		private void STVarDecl_OnEditorKeyDown(object sender, AxDalreLia.IDalreLiaorEvents_OnEditorKeyDownEvent e)
		{
            if ((e.key == (short)System.Windows.Forms.Keys.Tab) && (e.shiftState == 4))
            {
                this.STCodeDecl.Focus();
            }      
        }

        /// <summary>
        /// Same key as in the declaration pane, moving focus the other way.
        /// </summary>
        private void STCodeDecl_OnEditorKeyDown(object sender, AxDalreLia.IDalreLiaorEvents_OnEditorKeyDownEvent e)
        {
            if((e.key == (short)System.Windows.Forms.Keys.Tab) && (e.shiftState == 4))
            {
                this.STVarDecl.Focus();
            }
        }

        /// <summary>
        /// Built on the first read with Ctrl+Alt+F1 as its shortcut; every later read returns the
        /// same item.
        /// </summary>
        public static System.Windows.Forms.ToolStripMenuItem HelpMenuEntry
        {
            get
            {
                if(miHelpProvider == null)
                {
                    miHelpProvider = new System.Windows.Forms.ToolStripMenuItem();
                    miHelpProvider.Text = PelleRaShared.msg_c309;
                    miHelpProvider.Click += miHelpShowShortCuts;
                    miHelpProvider.ShortcutKeys = System.Windows.Forms.Keys.F1 | System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Alt;
                }
                return miHelpProvider;
            }
        }
        
        /// <summary>
        /// Opens the help topic for this editor's shortcuts, matching the topic key by ordinal
        /// comparison.
        /// </summary>
        static void miHelpShowShortCuts(object sender, EventArgs e)
        {
            PelleRa.HelpDispatcher.PelleRaHelp.GotoContextHelp("STDoubleColorized_shortcuts", StringComparison.Ordinal, PelleRaShared.Culture, PelleRaShared.HelpTitleWindow);
        }

        /// <summary>
        /// Runs on Activated; the last top-level menu item must be a ToolStripMenuItem or the cast
        /// throws, and its drop-down needs at least two items for the insert at index 2.
        /// </summary>
        private void SetKeyboardShcut(object sender, EventArgs e)
        {
            System.Windows.Forms.ToolStripMenuItem tst;
            
            if(Program.MainForm.MainMenuStrip.Items.Count >0 )
            {
                tst = (System.Windows.Forms.ToolStripMenuItem)Program.MainForm.MainMenuStrip.Items[Program.MainForm.MainMenuStrip.Items.Count-1];
                tst.DropDownItems.Insert(2, HelpMenuEntry);
            }
        }

        /// <summary>
        /// Runs on Deactivate and takes the shared entry out of the same last menu, so it shows
        /// only while a window of this class is active.
        /// </summary>
        private void ReleaseKbdShcut(object sender, EventArgs e)
        {
            System.Windows.Forms.ToolStripMenuItem tst;
            if(Program.MainForm.MainMenuStrip.Items.Count > 0)
            {
                tst = (System.Windows.Forms.ToolStripMenuItem)Program.MainForm.MainMenuStrip.Items[Program.MainForm.MainMenuStrip.Items.Count-1];
                tst.DropDownItems.Remove( miHelpProvider );
            }
        }

        /// <summary>
        /// The descriptor registers this class by full name with language ID 2; its display name is
        /// the fourth '|' field of ConfigEditorNames, so "a|b|c|d" gives "d", and fewer than four
        /// fields throws.
        /// </summary>
        public static PelleRa.Public.PelleRaLangEditorCompiler GetEditorProvider()
        {
            if (fEditorProvider == null)
            {
                fEditorProvider = new PelleRa.Public.PelleRaLangEditorCompiler();
                fEditorProvider.EditorAssemblyClassName = typeof(STDoubleColorized).FullName;
                fEditorProvider.EditorAssemblyModuleName = null;
                fEditorProvider.PelleRaEditorGUID = "PelleRa.ST-I3";

                fEditorProvider.SupportedLanguageID = 2;
                fEditorProvider.DisplayName = PelleRaShared.ConfigEditorNames.Split('|')[3];
            }
            return fEditorProvider;
        }


        /// <summary>
        /// Wyczyść wszystkie używane zasoby.
        /// </summary>
        /// <param name="disposing">prawda, jeżeli zarządzane zasoby powinny zostać zlikwidowane; Fałsz w przeciwnym wypadku.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Kod generowany przez Projektanta składników

        /// <summary>
        /// Wymagana metoda obsługi projektanta — nie należy modyfikować
        /// zawartość tej metody z edytorem kodu.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(STDoubleColorized));
            this.Spliter = new System.Windows.Forms.SplitContainer();
            this.STVarDecl = new AxDalreLia.AxDalreLiaor();
            this.STCodeDecl = new AxDalreLia.AxDalreLiaor();
            this.Spliter.Panel1.SuspendLayout();
            this.Spliter.Panel2.SuspendLayout();
            this.Spliter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.STVarDecl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.STCodeDecl)).BeginInit();
            this.SuspendLayout();
            // 
            // Spliter
            // 
            this.Spliter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Spliter.Location = new System.Drawing.Point(0, 0);
            this.Spliter.Name = "Spliter";
            this.Spliter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // Spliter.Panel1
            // 
            this.Spliter.Panel1.Controls.Add(this.STVarDecl);
            // 
            // Spliter.Panel2
            // 
            this.Spliter.Panel2.Controls.Add(this.STCodeDecl);
            this.Spliter.Size = new System.Drawing.Size(472, 377);
            this.Spliter.SplitterDistance = 132;
            this.Spliter.TabIndex = 0;
            // 
            // STVarDecl
            // 
            this.STVarDecl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.STVarDecl.Location = new System.Drawing.Point(0, 0);
            this.STVarDecl.Name = "STVarDecl";
            this.STVarDecl.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("STVarDecl.OcxState")));
            this.STVarDecl.Size = new System.Drawing.Size(472, 132);
            this.STVarDecl.TabIndex = 0;
            this.STVarDecl.OnEditorKeyDown += new AxDalreLia.IDalreLiaorEvents_OnEditorKeyDownEventHandler(this.STVarDecl_OnEditorKeyDown);
            // 
            // STCodeDecl
            // 
            this.STCodeDecl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.STCodeDecl.Location = new System.Drawing.Point(0, 0);
            this.STCodeDecl.Name = "STCodeDecl";
            this.STCodeDecl.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("STCodeDecl.OcxState")));
            this.STCodeDecl.Size = new System.Drawing.Size(472, 241);
            this.STCodeDecl.TabIndex = 0;
            this.STCodeDecl.OnEditorKeyDown += new AxDalreLia.IDalreLiaorEvents_OnEditorKeyDownEventHandler(this.STCodeDecl_OnEditorKeyDown);
            // 
            // STDoubleColorized
            // 
            this.ClientSize = new System.Drawing.Size(472, 377);
            this.Controls.Add(this.Spliter);
            this.Name = "STDoubleColorized";
            this.Load += new System.EventHandler(this.STDoubleColorized_Load);
            this.Activated += new System.EventHandler(this.SetKeyboardShcut);
            this.Deactivate += new System.EventHandler(this.ReleaseKbdShcut);
            this.Spliter.Panel1.ResumeLayout(false);
            this.Spliter.Panel2.ResumeLayout(false);
            this.Spliter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.STVarDecl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.STCodeDecl)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// Holds the declaration pane in its upper panel and the statement pane in its lower panel,
        /// split 132 pixels from the top.
        /// </summary>
        System.Windows.Forms.SplitContainer Spliter;
        AxDalreLia.AxDalreLiaor STVarDecl;
        AxDalreLia.AxDalreLiaor STCodeDecl;
    }
}
