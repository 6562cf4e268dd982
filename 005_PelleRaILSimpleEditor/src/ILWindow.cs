/*
 * Shows the IL source of one program, function or function block as an MDI child editor and keeps
 * it in step with the main window. LoadDataFromMaster pulls the stored text from the main window,
 * or writes a starting template for a new item. StoreDataToMaster pushes the text back together
 * with its Structured Text translation, and LockContents calls it before making the box read-only.
 * Two Insert menu commands open a Sufler popup at the caret to pick keywords or project variables.
 * Printing either renders a syntax-coloured HTML file through one shared WebBrowser or draws the
 * plain lines page by page.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Drawing;

using PelleRa.Public;
using PelleRa.STComp05;
using static PelleRa.STComp05.STParser;

namespace PelleRa.ILSimpleEditor
{
    public partial class ILWindow : CPDIChild
    {
        /// <summary>
        /// Project name used only in the window title.
        /// </summary>
        private string fProjectName;
        /// <summary>
        /// Content kind as used throughout this class: 1 program, 2 function, 3 function block.
        /// </summary>
        private int fContentType;
        /// <summary>
        /// True until the first LoadDataFromMaster, which decides from it whether to write a
        /// template.
        /// </summary>
        private bool fNewElement;

        public ILWindow()
        {
            InitializeComponent();
            // The editor opens read-only; only LockContents(false) makes it editable.
            ItemCode.ReadOnly = true;
            // A read-only RichTextBox is normally drawn with a grey background, so the window
            // colour is restored to make it look like an ordinary editor.
            ItemCode.BackColor = SystemColors.Window;
        }

        public override bool SetupContent(int LanguageCode, string ProjectName, string ContentName, int ContentType, bool NewElement)
        {
            fProjectName = ProjectName;
            base.ContentName = ContentName;
            fContentType = ContentType;
            fNewElement = NewElement;
            // Set up again on a shown item (it was renamed): its heading and title take the new
            // name, and the text counts as changed until it is stored.
            if (!NewElement && ItemCode.Text.Length > 0)
            {
                string head, name, middle = null, type = null, tail;
                // Compiler syntax setting of the owning project, passed to the splitters so they
                // cut the heading by the right grammar version.
                int syntax = (MdiParent as ICPDevAppMainWindow).GetCompilerSettingForProject(1 /* ccsSyntaxVer */, MasterProject);
                // Only the function splitter fills middle and type; for the other kinds both stay
                // null, and null concatenates as empty text.
                if (ContentType == 2)
                    STLangHelper.Function_SplitToParts(ItemCode.Text, syntax, out head, out name, out middle, out type, out tail);
                else if (ContentType == 3)
                    STLangHelper.FBlock_SplitToParts(ItemCode.Text, syntax, out head, out name, out tail);
                else
                    STLangHelper.Program_SplitToParts(ItemCode.Text, syntax, out head, out name, out tail);
                // An empty name means the heading could not be split, so the text is left alone
                // rather than rebuilt with a missing piece.
                if (!string.IsNullOrEmpty(name) && name != ContentName)
                {
                    // Example: head "FUNCTION ", name "Old", middle " : ", type "INT", tail the
                    // rest; with ContentName "New" the first line becomes "FUNCTION New : INT".
                    ItemCode.Text = head + ContentName + middle + type + tail;
                    ItemCode.Modified = true;
                }
                UpdateTitle();
            }
            // The window accepts the content only for language code 3 and content types 1, 2 or 3;
            // the fields above are set whatever the result.
            return (LanguageCode == 3) &&
                   (ContentType == 2 || ContentType == 3 || ContentType == 1);
        }

        public override void LoadLanguageStrings()
        {
            // Replaces the designer captions and hints with the localized resource strings; the
            // hints are what SetHint later shows in the status bar.
            miInsert.Text = ILSimpleRes.IL_miInsert_Text;
            miInsert.ToolTipText = ILSimpleRes.IL_miInsert_ToolTipText;
            miInsKeyword.Text = ILSimpleRes.IL_miInsKeyword_Text;
            miInsKeyword.ToolTipText = ILSimpleRes.IL_miInsKeyword_ToolTipText;
            miInsVariable.Text = ILSimpleRes.IL_miInsVariable_Text;
            miInsVariable.ToolTipText = ILSimpleRes.IL_miInsVariable_ToolTipText;

            base.LoadLanguageStrings();
        }

        public override bool LoadDataFromMaster()
        {
            // Every later call assumes the MDI parent implements ICPDevAppMainWindow.
            ICPDevAppMainWindow CPDmainWindow = (this.MdiParent as ICPDevAppMainWindow);
            // With no element the text stays as it was, but the title and the new-element logic
            // below still run.
            if (DisplayElement == null)
                CPDmainWindow.ReportMessage(new MessageNotifier(MessageNotifier.mnType.InternalError, "<Internal> Editor without item"));
            else
                ItemCode.Text = CPDmainWindow.GetCustomEditorData(DisplayElement);
            UpdateTitle();
            // A new element must arrive empty; its template is written once and stored
            // immediately, so the master holds both the IL text and its translation before any
            // edit.
            if (fNewElement)
            {
                if (string.IsNullOrEmpty(ItemCode.Text))
                {
                    switch(fContentType) 
                    {
                        // The template declares an empty external block marked for automatic
                        // filling.
                        case 1: // program                                                                              
                            ItemCode.Text = String.Format("PROGRAM {0}\r\nVAR_EXTERNAL (*$AUTO*) END_VAR\r\n\r\nEND_PROGRAM", ContentName);
                            break; 
                        case 2: // function
                            // The function template loads 0 and stores it to the function name,
                            // giving the function a return value.
                            ItemCode.Text = String.Format("FUNCTION {0} : INT (*Change return type and value if necessary*)\r\nVAR_INPUT \r\nEND_VAR\r\n\r\n" + 
                                "LD 0\r\nST {0}\r\n\r\nEND_FUNCTION", ContentName);
                            break;
                        case 3: // fb
                            // Content types other than 1, 2 and 3 get no template, and the empty
                            // text is then stored as is.
                            ItemCode.Text = String.Format("FUNCTION_BLOCK {0}\r\nVAR_INPUT \r\nEND_VAR\r\n\r\nVAR_OUTPUT\r\nEND_VAR\r\n\r\nEND_FUNCTION_BLOCK", ContentName);
                            break;
                    }
                    if (DisplayElement != null)
                    {
                        CPDmainWindow.SetCustomEditorData(DisplayElement, ItemCode.Text);
                        CPDmainWindow.SetSTTextForObject(DisplayElement, ILWrapper.ExecTranslate(null, ItemCode.Text));
                    }
                }
                else CPDmainWindow.ReportMessage(new MessageNotifier(MessageNotifier.mnType.InternalError, "<Internal> New element is not empty!"));
            }
            ItemCode.SelectionStart = 0;
            // A freshly created template counts as unsaved, while loaded text starts unmodified.
            ItemCode.Modified = fNewElement;
            // Cleared so that a later reload never writes a template over the text.
            fNewElement = false;
            return true;
        }

        private void UpdateTitle()
        {
            // Unknown content types leave the title unchanged.
            switch (fContentType)
            {
                case 1: // program                                                                              
                    this.Text = String.Format(ILSimpleRes.EditInsideProgram, fProjectName, ContentName);
                    break;
                case 2: // function
                    this.Text = String.Format(ILSimpleRes.EditInsideFunction, fProjectName, ContentName);
                    break;
                case 3: // fb
                    this.Text = String.Format(ILSimpleRes.EditInsideFunBlock, fProjectName, ContentName);
                    break;
                default:
                    return;
            }

        }
        /// <summary>
        /// Stores IL code text back to master DisplayElement
        /// </summary>
        /// <returns></returns>
        public override bool StoreDataToMaster()
        {
            ICPDevAppMainWindow CPDmainWindow = this.MdiParent as ICPDevAppMainWindow;
            // The raw IL text is kept as the editor's own data, and separately its Structured Text
            // translation is given to the object for compiling.
            CPDmainWindow.SetCustomEditorData(DisplayElement, ItemCode.Text);
            CPDmainWindow.SetSTTextForObject(DisplayElement, ILWrapper.ExecTranslate(null, ItemCode.Text));
            return base.StoreDataToMaster();
        }

        public override void LockContents(bool Lock)
        {
            // On lock the text is stored first and only then made read-only, so edits in progress
            // reach the master before the editor stops accepting input.
            base.LockContents(Lock);
            if (Lock) 
            { 
                StoreDataToMaster(); 
                ItemCode.ReadOnly = true; 
            }
            else
            {
                ItemCode.ReadOnly = false;
            }
        }

        #region ---- Implementation of abstracts ----
        public override bool Modified
        {
            // The modified state lives only in the RichTextBox flag; setting Text in code does not
            // raise it here, which is why the code sets it explicitly after rebuilding the text.
            get { return ItemCode.Modified; }
            set { ItemCode.Modified = value; }
        }

        #endregion

        public override DialogResult ShowModifiedMessageOnClose()
        {
            // The third button, Cancel, is the default, so pressing Enter does not close or
            // discard anything.
            return MessageBox.Show(String.Format(ILSimpleRes.OnCloseEditor, ContentName), ILSimpleRes.ClosingTitle,
                                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
        }

        public override void ShowDisableContentMessage()
        {
            MessageBox.Show(ILSimpleRes.DisabledCodeMessage, ILSimpleRes.gPelleRa, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #region Display Hints

        private void SetHint(object sender, EventArgs e)
        {
            // Only menu items carry a hint; other senders leave the status bar untouched.
            ToolStripMenuItem msi = sender as ToolStripMenuItem;
            if (msi != null)
                (MdiParent as ICPDevAppMainWindow).SetStatusMessage(msi.ToolTipText);
        }

        private void ClearHint(object sender, EventArgs e)
        {
            (MdiParent as ICPDevAppMainWindow).SetStatusMessage(String.Empty);
        }
        #endregion

        /// <summary>
        /// Displays Suffler window with a list of keywords
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void miInsKeyword_Click(object sender, EventArgs e)
        {
            // We have information about project
            if (MasterProject != null)
            {
                (MdiParent as ICPDevAppMainWindow).GetProjectInfo(MasterProject);
                // The popup is positioned by hand and returns its choice through MasterForm,
                // presumably by calling InsertText.
                Sufler s = new Sufler();
                s.MasterForm = this;
                s.StartPosition = FormStartPosition.Manual;
                // The caret position is turned into client coordinates, then screen coordinates,
                // then moved down one text line so the list opens just below the caret; for a
                // caret at client (40, 16), the form at screen (100, 200) and a font 15 pixels
                // high, the list opens at (140, 231).
                Point Pt = ItemCode.GetPositionFromCharIndex(ItemCode.SelectionStart);
                Pt = ItemCode.PointToScreen(Pt);
                Pt.Y += ItemCode.Font.Height;
                s.Location = Pt;
                s.SuflerHint.Items.Clear();
                // The list is fixed and does not depend on the project contents.
                s.SuflerHint.Items.AddRange(new object[] {
                    "VAR",              "VAR_INPUT",        "VAR_OUTPUT",           "VAR_IN_OUT",       "VAR_EXTERNAL",     "END_VAR",
                    "TYPE",             "END_TYPE",         "LD",                   "LDN",              "ST",               "STN",
                    "AND",              "ANDN",             "OR",                   "ORN",              "XOR",              "XORN",
                    "ADD",              "SUB",              "MUL",                  "DIV",              "GT",               "GE",   
                    "EQ",               "NE",               "LE",                   "LT",               "JMP",              "JMPCN",
                    "JMPC",             "CAL",              "CALC",                 "CALCN",            "RET"                
                });
                // TopMost with a non-modal Show keeps the list above the editor while the user
                // goes on typing.
                s.TopMost = true;
                s.Show();
                s.Focus();

            }
        }

        private void miInsVariable_Click(object sender, EventArgs e)
        {
            // We have information about project
            ICPDev_CurrentProjectInfo project = (MdiParent as ICPDevAppMainWindow).GetProjectInfo(MasterProject);

            // The parser arguments are read from a non-public instance field by reflection; if the
            // field holds anything other than ParserArguments the command does nothing.
            Type tseProj = project.GetType();
            ParserArguments prjArgs = tseProj.InvokeMember("fProjectArg",
                BindingFlags.GetField | BindingFlags.Instance | BindingFlags.NonPublic, null, project, null) as ParserArguments;

            if (prjArgs != null)
            {
                Sufler s = new Sufler();
                s.MasterForm = this;
                s.StartPosition = FormStartPosition.Manual;
                Point Pt = ItemCode.GetPositionFromCharIndex(ItemCode.SelectionStart);
                Pt = ItemCode.PointToScreen(Pt);
                Pt.Y += ItemCode.Font.Height;
                s.Location = Pt;
                s.SuflerHint.Items.Clear();

                // Local vars
                ICPDevAppMainWindow CPDmainWindow = (this.MdiParent as ICPDevAppMainWindow);
                ICPDev_CurrentProjectInfo projInfo = CPDmainWindow.GetProjectInfo(MasterProject);
                // Names containing '?' are skipped. Variables are added in three groups: locals of
                // this text, globals visible in its context, then all globals, with no removal of
                // names that appear in more than one group.
                foreach (SCPDev_VarInfo vi in projInfo.GetLocalVarCtxInfo(ItemCode.Text))
                    if (vi.UserVarName.IndexOf('?') == -1) s.SuflerHint.Items.Add(vi.UserVarName);
                // Prog visible local vars
                foreach (SCPDev_VarInfo vi in projInfo.GetGlobalVarInLocalCtxInfo(ItemCode.Text))
                    if (vi.UserVarName.IndexOf('?') == -1) s.SuflerHint.Items.Add(vi.UserVarName);
                // Global vars
                foreach (SCPDev_VarInfo vi in projInfo.GetAllGlobalVarsInfo())
                    if (vi.UserVarName.IndexOf('?') == -1) s.SuflerHint.Items.Add(vi.UserVarName);

                s.TopMost = true;
                s.Show();
                s.Focus();
            }
        }

        /// <summary>
        /// Set codecursor at error line
        /// </summary>
        /// <param name="CodeLine"></param>
        /// <param name="OffsetLine"></param>
        public override void SetCodeCursor(int CodeLine, int OffsetLine)
        {
            int selIndex = ItemCode.GetFirstCharIndexFromLine(CodeLine - 2);
            selIndex += OffsetLine - 1;
            ItemCode.Focus();
            ItemCode.Select(selIndex, 0);
        }

        /// <summary>
        /// Moves cursor to particular compiler report line
        /// </summary>
        /// <param name="CodeLine"></param>
        public override void GotoCodeLine(int CodeLine, CompilerReportMode Mode)
        {
            // Uses the same line shift as SetCodeCursor and goes to the line start; Mode does not
            // change where the cursor goes.
            int selIndex = ItemCode.GetFirstCharIndexFromLine(CodeLine - 2);
            ItemCode.Focus();
            ItemCode.Select(selIndex, 0);
        }

        public void InsertText(string Tx)
        {
            // Text is inserted at the caret without replacing any selected text; for caret 4 and
            // "LD" the caret ends at 6.
            int posistion = ItemCode.SelectionStart;
            StringBuilder s = new StringBuilder(ItemCode.Text);
            s.Insert(posistion, Tx);
            ItemCode.Text = s.ToString(); 
            // Replacing Text resets the caret, so it is moved back to just after the inserted
            // text.
            ItemCode.SelectionStart = posistion + Tx.Length; 
        }

        #region Printing

        /// <summary>
        /// Shared by all editor windows: one hidden browser prints, and a non-null PrinterFile
        /// marks a print in progress until that browser finishes loading.
        /// </summary>
        private static WebBrowser PrinterBrowser;
        private static string PrinterFile = null;
        private static bool ShowSelectPrinterDialog;

        /// <summary>
        /// Do printing
        /// </summary>
        /// <param name="ShowSelectPrinterDialog">Should we display a printer selection dialog</param>
        /// <param name="ps">Additional printer settings</param>
        /// <param name="pdoc">Additional printer settings</param>
        public override void DoPrintCurrentDocumentEx(bool ShowSelectPrinterDialog, System.Drawing.Printing.PrinterSettings ps, System.Drawing.Printing.PrintDocument pdoc)
        {
            // The shared browser handles one print at a time; a second request is refused with a
            // message.
            if (BusyPrinting())
            {
                MessageBox.Show(this.MdiParent, ILSimpleRes.msg_c252, ILSimpleRes.gPelleRa, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string tmpFile;
            bool fileExists;
            do
            {
                // GetTempFileName creates an empty unique file; the name with ".html" appended is
                // used instead and the created file is deleted, repeating if that HTML name
                // already exists.
                tmpFile = Path.GetTempFileName() + ".html";
                fileExists = File.Exists(tmpFile);
                // remove temp - not using "useHTM"
                File.Delete(tmpFile.Substring(0, tmpFile.Length - 5));
            } while (fileExists);

            // The HTML is written in UTF-8 and the file is closed before the browser loads it.
            FileStream fs = new FileStream(tmpFile, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
            CreateHtmlDocumentToPrint(sw);
            sw.Flush();
            sw.Close();

            // The error message covers only a refused start; a failure inside the browser is not
            // reported here.
            if (!PrintHTMLDocument(tmpFile, ShowSelectPrinterDialog))
                MessageBox.Show(this.MdiParent, ILSimpleRes.msg_c253, ILSimpleRes.gPelleRa, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Creates HTML stream to print with syntax coloring
        /// </summary>
        /// <param name="bild">Stream to create HTML image into</param>
        private void CreateHtmlDocumentToPrint(StreamWriter bild)
        {
            // Tokenizing needs the project's tokenizer, reached through a non-public field and
            // property by reflection; if any step yields null nothing is written and the printed
            // file is empty.
            if (MasterProject != null)
            {
                Object parserUpdater = MasterProject.GetType().InvokeMember("fProjectParserUpdater",
                    BindingFlags.GetField | BindingFlags.NonPublic | BindingFlags.Instance, null, MasterProject, null);

                if (parserUpdater != null)
                {
                    STTokenizer ProjectTokenizer = parserUpdater.GetType().InvokeMember("ProjectTokenizer",
                        BindingFlags.GetProperty | BindingFlags.NonPublic | BindingFlags.Instance, null, parserUpdater, null) as STTokenizer;
                    if (ProjectTokenizer != null)
                    {
                        // The IL text is tokenized as a character array and turned into HTML with
                        // syntax colouring.
                        TokenList tokens = ProjectTokenizer.TokenizeILStream(ItemCode.Text.ToCharArray(), 1);
                        StringBuilder html;
                        STUtils.ProduceHTMLStream(tokens, true, out html);
                        bild.Write(html.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Prints HTML document stored in FileName
        /// </summary>
        /// <param name="FileName">File with Html document</param>
        /// <param name="ShowSelectPrnDialog">Do I have to show Select Printer dialogf rom print settings</param>
        public static bool PrintHTMLDocument(string FileName, bool ShowSelectPrnDialog)
        {
            // The browser and its completion handler are created once and reused for every later
            // print.
            if (PrinterBrowser == null)
            {
                PrinterBrowser = new WebBrowser();
                PrinterBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(PrintingDocumentHandler);
            }

            // PrinterFile is set before navigation so BusyPrinting reports true from this point
            // until the handler runs.
            if (BusyPrinting()) return false;

            PrinterFile = FileName;
            // The path becomes a file URL with the drive colon written as '|'.
            PrinterBrowser.Navigate("file://" + FileName.Replace(':', '|'));
            ShowSelectPrinterDialog = ShowSelectPrnDialog;
            return true;
        }

        private static void PrintingDocumentHandler(Object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Runs when the page has loaded; it prints, deletes the temporary file and clears
            // PrinterFile, which ends the busy state.
            if (ShowSelectPrinterDialog) (sender as WebBrowser).ShowPrintDialog();
            else (sender as WebBrowser).Print();

            File.Delete(PrinterFile);
            PrinterFile = null;
        }

        public static bool BusyPrinting()
        {
            // Busy exactly while a file name is recorded.
            return !String.IsNullOrEmpty(PrinterFile);
        }

        /// <summary>
        /// Page-drawing state kept between PrintPage calls: 0 not started, 1 in progress, 2 done.
        /// </summary>
        private int printState;
        private string[] printLines;
        private int printLinesNum;

        public override void CurrentPOU_PrintSettings(object sender, System.Drawing.Printing.PrintPageEventArgs e, PrintDocSettings pds)
        {
            // Resets the page state so the next PrintPage call splits the current text afresh.
            printState = 0;
        }

        /// <summary>
        /// Prints current POU (variables part isn't included yet.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool CurrentPOU_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e, PrintDocSettings pds)
        {
            // Drawing is first clipped to the page border so the frame and title table can be
            // drawn, then narrowed to the content area for the text.
            e.Graphics.Clip = new Region(pds.border);

            if (pds.IsBorder) e.Graphics.DrawRectangle(pds.borderPen, pds.border);

            // Each line is measured against the content width; 50 is only the starting height of
            // the measuring box.
            SizeF bounds = new SizeF(pds.content.Width, 50);

            SizeF stringHeight = new SizeF();
            switch (printState)
            {
                case 0:     // page not started
                case 1:     // middle pages(maybe), check for finish
                    if (printState == 0)
                    {   // begin-of-page settings
                        // Lines are split once per print job and then consumed across pages
                        // through printLinesNum.
                        printLines = ItemCode.Text.Split(new char[] { '\n' });
                        printLinesNum = 0;
                        printState = 1;
                    }

                    if (pds.IsTable)
                    {
                        pds.frameTable.PouName.Text = this.ContentName;
                        // Each page that draws the title table advances the page number by one.
                        pds.frameTable.PageNumber.Text = (++pageNumber).ToString();
                        pds.frameTable.Draw(pds.border.Right - frameTable.Rect.Width, pds.border.Bottom - frameTable.Rect.Height, e.Graphics);
                    }

                    e.Graphics.Clip = new Region(pds.content);

                    // Lines are drawn until the page is nearly full, leaving two font heights free
                    // at the bottom; with a content height of 500 and a font 12 units high,
                    // drawing stops once yPos reaches 476.
                    while ((pds.yPos < pds.content.Height - 2 * pds.printFont.GetHeight(e.Graphics)) && (printLinesNum < printLines.Length))
                    {
                        stringHeight = e.Graphics.MeasureString(printLines[printLinesNum], pds.printFont, bounds);
                        pds.drawRect = new RectangleF(pds.content.Left, pds.yPos, stringHeight.Width, stringHeight.Height);

                        if (pds.redFrame) e.Graphics.DrawRectangle(new Pen(Color.Red, 1), pds.content.Left, pds.yPos, stringHeight.Width, stringHeight.Height);
                        e.Graphics.DrawString(printLines[printLinesNum++], pds.printFont, Brushes.Black, pds.drawRect, pds.drawFormat);
                        // Every line moves down by its measured height plus 5 units of spacing.
                        pds.yPos += stringHeight.Height + 5;
                    }

                    // Remaining lines request another page, which resumes at the next undrawn
                    // line; otherwise the state moves to done.
                    if (printLinesNum < printLines.Length) e.HasMorePages = true;
                    else
                    {
                        printState = 2;
                        e.HasMorePages = false;
                    }
                    
                    break;

                // Any later call after the last page reports no more pages without drawing text.
                default:    // last page (or single page) was printed, set flag to false
                    e.HasMorePages = false;
                    break;
            }
            return e.HasMorePages;
        }
        #endregion Printing

    }
}
