/*
 * Maps a compiler-reported ST code line back to the diagram element that produced it, and prints
 * the SFC diagram with its variable declarations, external actions and, optionally, the generated
 * ST code. GotoCodeLine searches the source map list mr (built by CodeGen on demand) for the entry
 * whose line range covers the reported line, then opens an editor for an external action or a
 * transition. Printing is a per-page state machine: a setup step reads margins, fit mode, scale
 * and frame options from the user config into fields and fills the title-block frameTable. A page
 * handler, called once per page, then switches on printState and advances pageX, pageY, pageNumber
 * and printLinesNum, which persist across calls. printDocument1_PrintPage prints diagram tiles
 * first and then variables and actions, while CurrentPOU_PrintSettings followed by
 * CurrentPOU_PrintPage prints variables and actions, then diagram tiles, then ST code.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.SADlg;
using PelleRa.Public;
using PelleRa.TreeItems;
using PelleRa.STComp04;
using PelleRa.STComp05;
using PelleRa.CPD_Objects;
using STProgram = PelleRa.STComp04.STProgram;
using System.Drawing.Printing;
using PelleRa.SFCEditor.Resources;
using PelleRa.SFCEditor.SubForms;

namespace PelleRa.SFCEditor  {
    public partial class FormSFC : CPDIChild {

        /// <summary>
        /// The source-map lookup and both failure dialogs run for every Mode, but only an Error
        /// report goes on to open an editor for the matched action or transition.
        /// </summary>
        public override void GotoCodeLine(int CodeLine, PelleRa.Public.CompilerReportMode Mode) {
            #region //Checking if mr (macierz skladni) exists
            if (mr == null) {
                // CodeGen produces both the source map and outputCode, and the not-found branch
                // below shows that code, so both come from the same generation.
                CodeGen(tree, out outputCode, out mr);
            }
            #endregion

            #region //Looking for matching POU to highlight
            Map_FileLine_POU fileLineMap = null;
            int i = 0;
            while (i < mr.Count) {
                fileLineMap = mr[i];
                if (CodeLine >= fileLineMap.MinRange + 1 && CodeLine <= fileLineMap.MaxRange + 3) {
                    break;
                }
                i++;
            }
            #endregion

            #region //No matching POU found - skipping
            // When the loop finishes without a match, i equals mr.Count but fileLineMap still
            // holds the last entry, so the index test is what detects "not found". The null test
            // covers an empty mr.
            if (fileLineMap == null || i >= mr.Count) {
                MessageBox.Show(this, string.Format(PelleRa.SFCEditor.Resources.Strings.SourceMapNotContain, CodeLine), PelleRa.SFCEditor.Resources.Strings.SFCeditor, MessageBoxButtons.OK, MessageBoxIcon.Error);
                #region //Displaying generated ST code
                // Shows the whole generated ST code read-only, with the reported line marked in
                // red, so the user can see the line that has no diagram element behind it. The
                // using block disposes the modal form once it is closed.
                using (CPD_AnySTForm OutProgForm = new CPD_AnySTForm()) {
                    string actionName = "ST output code";
                    OutProgForm.STCodeDeclare.ReadOnly = 1;
                    
                    OutProgForm.STCodeDeclare.ShowText = outputCode;

                    // After the form is displayed, the title and the read-only flag are applied
                    // again from the Shown handler.
                    OutProgForm.Shown += delegate(object block_sender, EventArgs block_args) {
                        CPD_AnySTForm form = (CPD_AnySTForm)block_sender;
                        form.Text = actionName;
                        form.STCodeDeclare.ReadOnly = 1;
                    };
                    OutProgForm.SetCurrentLine(1, CodeLine, Color.Red);
                    OutProgForm.ShowDialog();
                }
                #endregion

                // Returns focus to the editor form after the modal dialogs close, before leaving.
                this.Focus();
                return;
            }
            else if (fileLineMap.ItemContent == FakeInternalError.SharedInstance) {
                // An entry whose content is the shared FakeInternalError instance means the
                // diagram could not be turned into valid code. OK runs check(tree) on the diagram,
                // and either button ends the method here.
                DialogResult result = MessageBox.Show(
                    this, PelleRa.SFCEditor.Resources.Strings.DiagramVerificationFailed, PelleRa.SFCEditor.Resources.Strings.SFCeditor, MessageBoxButtons.OKCancel, MessageBoxIcon.Error
                );
                if (result == System.Windows.Forms.DialogResult.OK) {
                    check(tree);
                }
                return;
            }
            #endregion
            // Warnings and messages stop here, after the map lookup, so they never open an editor.
            // Values outside the three listed also stop here.
            switch (Mode) {
                case CompilerReportMode.Error:
                    break;
                case CompilerReportMode.Warning:
                case CompilerReportMode.Message:
                    return;
                default:
                    return;
            }

            #region //Handling External Actions
            // The match compares the runtime type name as text, so only objects whose class is
            // named exactly ExtAction take this branch.
            if (fileLineMap.ItemContent.GetType().Name.Equals("ExtAction")) {
                ExtAction action = fileLineMap.ItemContent as ExtAction;

                using (CPD_AnySTForm OutProgForm = new CPD_AnySTForm()) {
                    OutProgForm.Text = action.name;
                    // ReadOnly 0 makes the action's code editable, unlike the read-only view shown
                    // for unmatched lines.
                    OutProgForm.STCodeDeclare.ReadOnly = 0;
                    OutProgForm.STCodeDeclare.ShowText = action.code;
                    OutProgForm.Item = new STProgram();
                    OutProgForm.SetCurrentLine(1, CodeLine - fileLineMap.MinRange, Color.Gold);

                    OutProgForm.Shown += delegate(object block_sender, EventArgs block_args) {
                        CPD_AnySTForm form = (CPD_AnySTForm)block_sender;
                        form.Text = action.name;
                    };

                    DialogResult result = OutProgForm.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK) {
                        // The edited text is written back only on OK. Null is turned into "" so
                        // later use of action.code, such as PreparePrintActions, gets text.
                        // actionsToGridView(true) then refreshes the actions grid.
                        action.code = OutProgForm.STCodeDeclare.ShowText;
                        if (action.code == null) {
                            action.code = "";
                        }
                        actionsToGridView(true);
                    }
                }
                this.Focus();
            }
            #endregion
            #region //Handling transistions
            else if (fileLineMap.ItemContent.GetType().Name.Equals("Item")) {
                // Only entries whose Item has type Tran open a dialog. Other item types in this
                // branch do nothing. The dialog receives the cell's transition object with the
                // cell name copied into it.
                Item cell = fileLineMap.ItemContent as Item;
                if (cell.type.Equals(itemType.Tran)) {
                    FormTranProp tranForm = new FormTranProp();
                    tranForm.tran = cell.tran;
                    tranForm.tran.name = cell.name;

                    DialogResult result = tranForm.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK) {
                        // On OK the possibly renamed transition name is copied back to the cell,
                        // node sizes are recalculated over the tree, and the picture box is
                        // redrawn.
                        cell.name = tranForm.tran.name;
                        RecalculateNodeSize(tree);
                        pictureBox1.Refresh();
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Splits panel2 vertically: the variables tab control gets the top half and the actions
        /// grid fills the rest directly below it. With integer division, a height of 401 gives 200
        /// to the tabs and 201 to the grid.
        /// </summary>
        private void panel2_SizeChanged(object sender, EventArgs e) {
            int W = panel2.Size.Width;
            int H = panel2.Size.Height;
            tabControlVars.Size = new Size(W, H / 2);
            dataGridViewActions.Location = new Point(panel2.Location.X, panel2.Location.Y + tabControlVars.Size.Height);
            dataGridViewActions.Size = new Size(W, H - tabControlVars.Size.Height);
        }

        /// <summary>
        /// With showSelectPrinterDialog false, prints at once using stored settings. With true,
        /// prints only after the print dialog returns OK and may then save page settings. In both
        /// cases, if propSFC.printCode is set, the user is then asked whether to print the ST code
        /// separately. That question comes even when the dialog was cancelled.
        /// </summary>
        public override void DoPrintCurrentDocumentEx(bool showSelectPrinterDialog, PrinterSettings ps, PrintDocument pdoc) {
            // If an installed printer has one specific fixed name, it becomes the target printer.
            // Otherwise the document keeps its current printer.
            for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; i++) {
                string sPrinterName = PrinterSettings.InstalledPrinters[i];
                if (sPrinterName == "PDFCreator") {
                    printDocument.PrinterSettings.PrinterName = sPrinterName;
                }
            }

            int hardMarginX = (int)printDocument.DefaultPageSettings.HardMarginX;
            // PrintArea is taken from the default page settings before the configured orientation
            // is applied below.
            PrintArea = printDocument.DefaultPageSettings.PrintableArea;
            RectangleF bounds = printDocument.DefaultPageSettings.Bounds;
            Margins marigins = printDocument.DefaultPageSettings.Margins;
            // Reads the first entry of PaperSizes, so the selected printer must report at least
            // one paper size. An empty list throws an index exception here.
            PaperKind paperKind = printDocument.PrinterSettings.PaperSizes[0].Kind;
            string paperName = printDocument.PrinterSettings.PaperSizes[0].PaperName;
            int paperWidth = printDocument.PrinterSettings.PaperSizes[0].Width;
            int paperHeight = printDocument.PrinterSettings.PaperSizes[0].Height;

            int orientation = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.Orientation", 0);
            // Any stored orientation value above 0 means landscape. The default 0 gives portrait,
            // matching the 1 or 0 written when settings are saved.
            printDocument.DefaultPageSettings.Landscape = (orientation > 0);

            if (showSelectPrinterDialog == false) { // for PrintCurrentDocument
                // Each value comes from the user config with a default when the key is absent.
                // Margins are in hundredths of an inch, so the default 20 is one fifth of an inch.
                int ML = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginLeft", 20);
                int MR = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginRight", 20);
                int MT = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginTop", 20);
                int MB = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginBottom", 20);
                borderPadding = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.Padding", 10);
                fitType = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.FitType", 0);
                userScale = (float)ConfigManager.DefaultUsr.ReadConfigDouble("PelleRa.Printing.UserScale", 1.0);
                // The default 0x0FFF sets the low twelve option bits. Bit 0x0800 controls whether
                // page settings are saved in the dialog branch.
                frameCheckBoxes = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.CheckBoxes", 0x0FFF);
                printDocument.DefaultPageSettings.Margins = new Margins(ML, MR, MT, MB);

                // The as cast gives null when MasterProject is not a CPD_Project, and the next
                // property reads would then throw, so a CPD_Project master is a precondition.
                CPD_Project proj = MasterProject as CPD_Project;
                frameTable.checkBoxes = frameCheckBoxes;
                frameTable.Subject.Text = proj.Subject;
                frameTable.Company.Text = proj.CompanyProject;
                frameTable.ProjName.Text = proj.NazwaProjektu;
                frameTable.Version.Text = proj.WersjaProjektu;
                frameTable.PouName.Text = this.ContentName;
                frameTable.Author.Text = proj.ManagerProject;
                frameTable.FileName.Text = proj.FileLocation;
                // The pattern gives a two-digit day and month, a four-digit year and a 24-hour
                // time with minutes.
                frameTable.Date.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
                // The frame table layout is recalculated at origin 0,0 after its texts are set.
                // The page handler later draws it at the bottom-right of the border.
                frameTable.CalculateCoodinates(0, 0);
                // Resets tiling to the top-left tile and numbering to zero; the page handler
                // pre-increments pageNumber, so the first page is numbered 1.
                pageX = 0;
                pageY = 0;
                this.pageNumber = 0;
                marginTop = MT;
                marginRight = MR;
                marginLeft = ML;
                marginBottom = MB;
                // Any exception from printing is reported only as its message in a message box,
                // and the method continues.
                try { printDocument.Print(); } catch(Exception Exp) { MessageBox.Show(Exp.Message); }
                
            } else if (printDialog.ShowDialog() == DialogResult.OK) { // for PrintDocumentSettings
                // The same config reads as the direct path, repeated only after the user confirms
                // the print dialog, so settings chosen there apply to this print.
                int ML = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginLeft", 20);
                int MR = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginRight", 20);
                int MT = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginTop", 20);
                int MB = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginBottom", 20);
                borderPadding = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.Padding", 10);
                fitType = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.FitType", 0);
                userScale = (float)ConfigManager.DefaultUsr.ReadConfigDouble("PelleRa.Printing.UserScale", 1.0);
                frameCheckBoxes = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.CheckBoxes", 0x0FFF);
                printDocument.DefaultPageSettings.Margins = new Margins(ML, MR, MT, MB);

                CPD_Project proj = MasterProject as CPD_Project;
                frameTable.checkBoxes = frameCheckBoxes;
                frameTable.Subject.Text = proj.Subject;
                frameTable.Company.Text = proj.CompanyProject;
                frameTable.ProjName.Text = proj.NazwaProjektu;
                frameTable.Version.Text = proj.WersjaProjektu;
                frameTable.PouName.Text = this.ContentName;
                frameTable.Author.Text = proj.ManagerProject;
                frameTable.FileName.Text = proj.FileLocation;
                frameTable.Date.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
                frameTable.CalculateCoodinates(0, 0);
                pageX = 0;
                pageY = 0;
                this.pageNumber = 0;
                try { printDocument.Print(); } catch(Exception Exp) { MessageBox.Show(Exp.Message); }

                // Bit 0x0800 of the frame options controls whether the page settings chosen in the
                // dialog are saved. Any uncommitted cached changes are dropped first, and the
                // write is retried while the commit fails and the user chooses to retry. A3 is
                // stored as 0 and every other paper as 1.
                if ((frameCheckBoxes & 0x0800) != 0) {
                    do {
                        ConfigManager.DefaultUsr.AbortCachedChanges();
                        // The paper kind is compared by its enum name text.
                        if (printDocument.DefaultPageSettings.PaperSize.Kind.ToString() == "A3") {
                            ConfigManager.DefaultUsr.WriteConfigInt("PelleRa.Printing.PaperSize", 0);
                        } else {
                            ConfigManager.DefaultUsr.WriteConfigInt("PelleRa.Printing.PaperSize", 1);
                        }
                        ConfigManager.DefaultUsr.WriteConfigInt("PelleRa.Printing.Orientation", printDocument.DefaultPageSettings.Landscape ? 1 : 0);
                        ConfigManager.DefaultUsr.WriteConfigDouble("PelleRa.Printing.UserScale", userScale);
                    } while (!ConfigManager.DefaultUsr.CommitCachedChanges() && MessageBox.Show("Saving print settings failed.", "PelleRa",
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                }
            }

            // Printing the ST code is a separate job started by PrintStCode after the diagram job,
            // and only when the user answers Yes.
            if (propSFC.printCode) {
                DialogResult ergoQuestion = MessageBox.Show(
                    string.Format(PelleRa.SFCEditor.Resources.Strings.PrintSTcode
                    ), PelleRa.SFCEditor.Resources.Strings.STcode, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1
                );
                if (ergoQuestion == DialogResult.Yes) {
                    PrintStCode();
                }
            }
        }


        /// <summary>
        /// Builds three nested rectangles per page. border is the margin box shifted by the
        /// printable-area offset; content is border shrunk by borderPadding on every side, and also
        /// by the frame table height when the table is shown. printState selects whether this page
        /// shows a diagram tile (0) or text lines (1).
        /// </summary>
        private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e) {
            Rectangle margin = e.MarginBounds;
            // The graphics origin sits at the printable-area corner, so margin bounds are shifted
            // by its offset. For example, MarginBounds.Left 20 with PrintableArea.Left 5 gives
            // border.Left 15, and padding 10 then gives content.Left 25.
            Rectangle border = new Rectangle(margin.Left - (int)e.PageSettings.PrintableArea.Left,
                                             e.MarginBounds.Top - (int)e.PageSettings.PrintableArea.Top,
                                             e.MarginBounds.Width,
                                             e.MarginBounds.Height);
            RectangleF clipRect1 = e.Graphics.VisibleClipBounds;
            Rectangle clipRect = new Rectangle((int)clipRect1.X, (int)e.Graphics.VisibleClipBounds.Top, (int)e.Graphics.VisibleClipBounds.Width, (int)e.Graphics.VisibleClipBounds.Height);

            Rectangle content;
            if (this.IsTable) {
                content = new Rectangle(border.Left + borderPadding,
                                        border.Top + borderPadding,
                                        border.Width - 2 * borderPadding,
                                        border.Height - 2 * borderPadding - frameTable.Rect.Height);
            } else {
                content = new Rectangle(border.Left + borderPadding,
                                        border.Top + borderPadding,
                                        border.Width - 2 * borderPadding,
                                        border.Height - 2 * borderPadding);
            }

            switch (printState) {
                case 0: // first try - print diagram
                    // The fit scales divide the content size by the diagram extent plus 3. For
                    // example, content width 700 and sizeX 1397 give scaleX 0.5.
                    float scaleX = (float)content.Width / (float)(tree.Data.sizeX + 3);
                    float scaleY = (float)content.Height / (float)(tree.Data.sizeY + 3);
                    // A fitType outside 0 to 4 leaves printScale at whatever value it already
                    // held.
                    switch (fitType) {
                        case 0: // do not fit - 1:1
                            printScale = 1;
                            break;
                        case 1: // fit page width
                            printScale = scaleX;
                            break;
                        case 2: // fit page height
                            printScale = scaleY;
                            break;
                        case 3: // fit page width and height
                            printScale = (scaleX < scaleY ? scaleX : scaleY);
                            break;
                        case 4: // user selected scale
                            printScale = userScale;
                            break;
                    }
                    // Counts tiles as the ceiling of the scaled extent over the content size. For
                    // example, printScale 0.5, sizeX 2000 and width 700 give 0.5 × 1999 / 700 ≈
                    // 1.43, so 2 columns.
                    int cntX = (int)Math.Ceiling(printScale * (float)(tree.Data.sizeX + 2 - 3) / content.Width);
                    int cntY = (int)Math.Ceiling(printScale * (float)(tree.Data.sizeY + 2) / content.Height);
                    pageCount = cntX * cntY;
                    if (this.IsBorder) {
                        e.Graphics.DrawRectangle(blackPen1, border);
                    }
                    if (this.IsTable) {
                        // pageNumber is incremented before display, so the first page shows 1.
                        // pagesCount holds only the diagram tile count in this state.
                        frameTable.PageNumber.Text = (++pageNumber).ToString();
                        frameTable.pagesCount = pageCount;
                        frameTable.Draw(border.Right - frameTable.Rect.Width, border.Bottom - frameTable.Rect.Height, e.Graphics);
                    }

                    // When three times the first node's width is within 3 units of the content
                    // width, content is narrowed to exactly that width. For example, sizeX 233
                    // gives 699 against 700, so the width becomes 699, and this also sets the tile
                    // step below.
                    if (Math.Abs(3 * tree.Nodes[0].Data.sizeX - content.Width) < 3) {
                        content.Width = 3 * tree.Nodes[0].Data.sizeX;
                    }

                    // The clip is set before PageScale and the translation change, so the content
                    // rectangle is given in the page's unscaled units.
                    e.Graphics.Clip = new System.Drawing.Region(content);
                    e.Graphics.PageScale = printScale;
                    // The offset is divided by printScale because PageScale multiplies world
                    // coordinates. With content.Left 25, width 700, scale 0.5 and pageX 1, the
                    // offset is -1350, so diagram x 1400 lands at page x 25, the start of the
                    // second tile.
                    e.Graphics.TranslateTransform((content.Left - pageX * content.Width) / printScale, (content.Top - pageY * content.Height) / printScale);
                    this.drawDiagram2(e.Graphics, tree);

                    // Tiles advance left to right and then down a row. Reaching the end of the
                    // last row either switches to text printing or ends the job.
                    e.HasMorePages = true;
                    if (++pageX >= cntX) {
                        pageX = 0;
                        pageY++;
                        if (pageY >= cntY) {
                            if (propSFC.printActions || propSFC.printVars) {
                                printState = 1;
                                // State 1 draws from printLines starting at printLinesNum, so
                                // PrintVarActions is called here, before the next page is
                                // requested.
                                PrintVarActions();
                            } else {
                                e.HasMorePages = false;
                            }
                        }
                    }

                    break;
                case 1: // second try - print variables and actions
                    float x = content.Left;
                    float y = content.Top;
                    float yNext = 0;
                    float linesPerPage = 0;
                    int count = 0;
                    // linesPerPage is fractional, for example 900 / 15 = 60 lines. The loop below
                    // stops once count reaches it.
                    linesPerPage = content.Height / printFont.GetHeight(e.Graphics);
                    if (this.IsBorder) {
                        e.Graphics.DrawRectangle(blackPen1, border);
                    }
                    if (this.IsTable) {
                        frameTable.PageNumber.Text = (++pageNumber).ToString();
                        // The total adds the diagram tiles to the text pages. For example, 130
                        // lines at 60 per page give 3 pages, so 2 tiles plus 3 is 5.
                        frameTable.pagesCount = pageCount + (int)Math.Ceiling(printLines.Length / linesPerPage);
                        frameTable.Draw(border.Right - frameTable.Rect.Width, border.Bottom - frameTable.Rect.Height, e.Graphics);
                    }
                    e.Graphics.Clip = new System.Drawing.Region(content);
                    // printLinesNum persists between pages, so each page continues where the
                    // previous one stopped. Lines are spaced exactly one font height apart.
                    while (count < linesPerPage && printLinesNum < printLines.Length) {
                        yNext = y + (count * printFont.GetHeight(e.Graphics));
                        e.Graphics.DrawString(printLines[printLinesNum++], printFont, Brushes.Black, x, yNext, new StringFormat());
                        ++count;
                    }
                    if (printLinesNum < printLines.Length) {
                        e.HasMorePages = true;
                    } else {
                        e.HasMorePages = false;
                    }
                    break;
                default:
                    e.HasMorePages = false;
                    break;
            }
        }

        /// <summary>
        /// Prepares fields for CurrentPOU_PrintPage without printing anything. Orientation comes
        /// from pds instead of the config. Setting printState to 0 makes the first page start with
        /// variables and actions. The local margin variables hide the fields of the same name until
        /// they are copied into them at the end.
        /// </summary>
        public override void CurrentPOU_PrintSettings(object sender, PrintPageEventArgs e, PrintDocSettings pds) {
            int marginLeft = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginLeft", 20);
            int marginRight = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginRight", 20);
            int marginTop = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginTop", 20);
            int marginBottom = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginBottom", 20);
            this.borderPadding = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.Padding", 10);
            fitType = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.FitType", 0);
            userScale = (float)ConfigManager.DefaultUsr.ReadConfigDouble("PelleRa.Printing.UserScale", 1.0);
            frameCheckBoxes = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.CheckBoxes", 0x0FFF);
            printDocument.DefaultPageSettings.Margins = new Margins(marginLeft, marginRight, marginTop, marginBottom);
            printDocument.DefaultPageSettings.Landscape = (pds.orientation > 0);

            CPD_Project proj = MasterProject as CPD_Project;
            frameTable.checkBoxes = frameCheckBoxes;
            frameTable.Subject.Text = proj.Subject;
            frameTable.Company.Text = proj.CompanyProject;
            frameTable.ProjName.Text = proj.NazwaProjektu;
            frameTable.Version.Text = proj.WersjaProjektu;
            frameTable.PouName.Text = this.ContentName;
            frameTable.Author.Text = proj.ManagerProject;
            frameTable.FileName.Text = proj.FileLocation;
            frameTable.Date.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
            frameTable.CalculateCoodinates(0, 0);
            printState = 0;
            pageX = 0;
            pageY = 0;
            pageNumber = 0;
            this.marginTop = marginTop;
            this.marginRight = marginRight;
            this.marginLeft = marginLeft;
            this.marginBottom = marginBottom;
        }

        /// <summary>
        /// Pages advance through states: 0 builds the declaration text and 1 draws it, 2 draws
        /// diagram tiles, 3 builds the ST code text and 4 draws it, and 5 ends. Text lines are
        /// placed downward from pds.yPos, which this method advances on pds. The return value
        /// mirrors e.HasMorePages.
        /// </summary>
        public override bool CurrentPOU_PrintPage(object sender, PrintPageEventArgs e, PrintDocSettings pds) {
            e.Graphics.Clip = new System.Drawing.Region(pds.border);
            if (pds.IsBorder) {
                e.Graphics.DrawRectangle(blackPen1, pds.border);
            }

            // MeasureString wraps each line at the content width within this layout size, so a
            // long line measures taller than one text row.
            SizeF layoutSize = new SizeF(pds.content.Width, 50);
            SizeF hit;
            switch (printState) {
                case 0: // header for vars and actions
                case 1: // vars and actions
                    // The declaration text is built only on the first page of this section. Later
                    // pages arrive in state 1 and continue from printLinesNum.
                    if (printState == 0) {
                        string outString = "";
                        PreparePrintVars(ref outString);
                        PreparePrintActions(ref outString);
                        // Splitting on '\n' leaves a final empty entry after the trailing newline.
                        // When there are no variables and no actions, the result is a single empty
                        // line.
                        printLines = outString.Split('\n');
                        printLinesNum = 0;
                        printState = 1;
                    }
                    if (pds.IsTable) {
                        pds.frameTable.PouName.Text = this.ContentName;
                        pds.frameTable.PageNumber.Text = (++pageNumber).ToString();
                        pds.frameTable.Draw(pds.border.Right - frameTable.Rect.Width, pds.border.Bottom - frameTable.Rect.Height, e.Graphics);
                    }
                    e.Graphics.Clip = new System.Drawing.Region(pds.content);
                    // A line is drawn only while its top lies more than one font height above the
                    // content bottom. Each drawn line moves yPos down by its measured height plus
                    // 5 units.
                    while (pds.yPos < pds.content.Bottom - pds.printFont.GetHeight(e.Graphics) && printLinesNum < printLines.Length) {
                        hit = e.Graphics.MeasureString(printLines[printLinesNum], pds.printFont, layoutSize);
                        pds.drawRect = new RectangleF(pds.content.Left, pds.yPos, hit.Width, hit.Height);

                        if (pds.redFrame) {
                            e.Graphics.DrawRectangle(new Pen(Color.Red, 1), pds.content.Left, pds.yPos, hit.Width, hit.Height);
                        }
                        e.Graphics.DrawString(printLines[printLinesNum++], pds.printFont, Brushes.Black, pds.drawRect, pds.drawFormat);
                        pds.yPos += hit.Height + 5f;
                    }
                    // When the text runs out, the state becomes 2 while HasMorePages stays true,
                    // so the diagram starts on a new page.
                    e.HasMorePages = true;
                    if (printLinesNum < printLines.Length) {
                        e.HasMorePages = true;
                    } else {
                        printState = 2;
                    }
                    break;
                case 2: // diagram
                    // The same fit-mode scaling and tile counting as the direct print path, here
                    // measured against pds.content.
                    float scaleX = (float)pds.content.Width / (float)(tree.Data.sizeX + 3);
                    float scaleY = (float)pds.content.Height / (float)(tree.Data.sizeY + 3);
                    switch (fitType) {
                        case 0: // do not fit - 1:1
                            printScale = 1;
                            break;
                        case 1: // fit page width
                            printScale = scaleX;
                            break;
                        case 2: // fit page height
                            printScale = scaleY;
                            break;
                        case 3: // fit page width and height
                            printScale = (scaleX < scaleY ? scaleX : scaleY);
                            break;
                        case 4: // user selected scale
                            printScale = userScale;
                            break;
                    }
                    int cntX = (int)Math.Ceiling(printScale * (float)(tree.Data.sizeX + 2 - 3) / pds.content.Width);
                    int cntY = (int)Math.Ceiling(printScale * (float)(tree.Data.sizeY + 2) / pds.content.Height);
                    pageCount = cntX * cntY;
                    if (pds.IsTable) {
                        pds.frameTable.PageNumber.Text = (++pageNumber).ToString();
                        pds.frameTable.pagesCount = pageCount;
                        pds.frameTable.Draw(pds.border.Right - frameTable.Rect.Width, pds.border.Bottom - frameTable.Rect.Height, e.Graphics);
                    }

                    if (Math.Abs(3 * tree.Nodes[0].Data.sizeX - pds.content.Width) < 3) {
                        pds.content.Width = 3 * tree.Nodes[0].Data.sizeX;
                    }

                    e.Graphics.Clip = new System.Drawing.Region(pds.content);
                    e.Graphics.PageScale = printScale;
                    e.Graphics.TranslateTransform((pds.content.Left - pageX * pds.content.Width) / printScale, (pds.content.Top - pageY * pds.content.Height) / printScale);
                    this.drawDiagram2(e.Graphics, tree);

                    e.HasMorePages = true;
                    if (++pageX >= cntX) {
                        pageX = 0;
                        pageY++;
                        if (pageY >= cntY) {
                            // After the last tile, the ST code section follows only when
                            // pds.printStCode is set. Otherwise the job ends with state 5.
                            if (pds.printStCode) {
                                printState = 3;
                            } else {
                                printState = 5;
                                e.HasMorePages = false;
                            }
                        }
                    }

                    break;
                case 3: // header for ST code
                case 4: // ST code
                    // The ST code text is built once, on entering state 3, and later pages
                    // continue in state 4 from printLinesNum.
                    if (printState == 3) {
                        string outString = "";
                        PrepareStCode(ref outString);
                        printLines = outString.Split('\n');
                        printLinesNum = 0;
                        printState = 4;
                    }
                    if (pds.IsTable) {
                        pds.frameTable.PageNumber.Text = (++pageNumber).ToString();
                        pds.frameTable.Draw(pds.border.Right - frameTable.Rect.Width, pds.border.Bottom - frameTable.Rect.Height, e.Graphics);
                    }
                    e.Graphics.Clip = new System.Drawing.Region(pds.content);
                    // The wrap width is taken again from pds.content, which the diagram state may
                    // have narrowed.
                    layoutSize.Width = (float)pds.content.Width;
                    // The code section stops two code-font heights above the bottom, one more than
                    // the declaration section leaves.
                    while (pds.yPos < pds.content.Bottom - 2 * pds.printCodeFont.GetHeight(e.Graphics) && printLinesNum < printLines.Length) {
                        hit = e.Graphics.MeasureString(printLines[printLinesNum], pds.printCodeFont, layoutSize);
                        pds.drawRect = new RectangleF(pds.content.Left, pds.yPos, hit.Width, hit.Height);

                        if (pds.redFrame) {
                            e.Graphics.DrawRectangle(new Pen(Color.Red, 1), pds.content.Left, pds.yPos, hit.Width, hit.Height);
                        }
                        e.Graphics.DrawString(printLines[printLinesNum++], pds.printCodeFont, Brushes.Black, pds.drawRect, pds.drawFormat);
                        pds.yPos += hit.Height + 5f;
                    }
                    e.HasMorePages = true;
                    if (printLinesNum < printLines.Length) {
                        e.HasMorePages = true;
                    } else {
                        printState = 5;
                        e.HasMorePages = false;
                    }
                    break;
                // State 5, or any unknown state, reports no further pages.
                default:
                    e.HasMorePages = false;
                    break;
            }
            return e.HasMorePages;
        }

        /// <summary>
        /// Appends IEC-style declaration blocks in a fixed order: VAR_INPUT, VAR_OUTPUT,
        /// VAR_IN_OUT, VAR, VAR CONSTANT, VAR RETAIN. Empty lists produce no block. For example,
        /// name x, type INT, initVal 5 and comment count give the line "  x : INT := 5; (* count
        /// *)". The initial value and the comment are left out when they equal "".
        /// </summary>
        public void PreparePrintVars(ref string outString) {
            if (var_input.Count > 0) {
                outString += "VAR_INPUT\n";
                for (int j = 0; j < var_input.Count; j++) {
                    outString += String.Format("  {0} : {1}", var_input[j].name, var_input[j].type);
                    if (var_input[j].initVal != "") {
                        outString += String.Format(" := {0}", var_input[j].initVal);
                    }
                    outString += ";";
                    if (var_input[j].comment != "") {
                        outString += String.Format(" (* {0} *)", var_input[j].comment);
                    }
                    outString += "\n";
                }
                outString += "END_VAR\n";
            }

            if (var_output.Count > 0) {
                // Every block after VAR_INPUT starts with a newline. When VAR_INPUT is empty, the
                // text therefore begins with a blank line.
                outString += "\nVAR_OUTPUT\n";
                for (int j = 0; j < var_output.Count; j++) {
                    outString += String.Format("  {0} : {1}", var_output[j].name, var_output[j].type);
                    if (var_output[j].initVal != "") {
                        outString += String.Format(" := {0}", var_output[j].initVal);
                    }
                    outString += ";";
                    if (var_output[j].comment != "") {
                        outString += String.Format(" (* {0} *)", var_output[j].comment);
                    }
                    outString += "\n";
                }
                outString += "END_VAR\n";
            }

            if (var_inout.Count > 0) {
                outString += "\nVAR_IN_OUT\n";
                for (int j = 0; j < var_inout.Count; j++) {
                    outString += String.Format("  {0} : {1}", var_inout[j].name, var_inout[j].type);
                    if (var_inout[j].initVal != "") {
                        outString += String.Format(" := {0}", var_inout[j].initVal);
                    }
                    outString += ";";
                    if (var_inout[j].comment != "") {
                        outString += String.Format(" (* {0} *)", var_inout[j].comment);
                    }
                    outString += "\n";
                }
                outString += "END_VAR\n";
            }

            if (var.Count > 0) {
                outString += "\nVAR\n";
                for (int j = 0; j < var.Count; j++) {
                    outString += String.Format("  {0} : {1}", var[j].name, var[j].type);
                    if (var[j].initVal != "") {
                        outString += String.Format(" := {0}", var[j].initVal);
                    }
                    outString += ";";
                    if (var[j].comment != "") {
                        outString += String.Format(" (* {0} *)", var[j].comment);
                    }
                    outString += "\n";
                }
                outString += "END_VAR\n";
            }

            if (var_const.Count > 0) {
                outString += "\nVAR CONSTANT\n";
                for (int j = 0; j < var_const.Count; j++) {
                    outString += String.Format("  {0} : {1}", var_const[j].name, var_const[j].type);
                    if (var_const[j].initVal != "") {
                        outString += String.Format(" := {0}", var_const[j].initVal);
                    }
                    outString += ";";
                    if (var_const[j].comment != "") {
                        outString += String.Format(" (* {0} *)", var_const[j].comment);
                    }
                    outString += "\n";
                }
                outString += "END_VAR\n";
            }

            if (var_retain.Count > 0) {
                outString += "\nVAR RETAIN\n";
                for (int j = 0; j < var_retain.Count; j++) {
                    outString += String.Format("  {0} : {1}", var_retain[j].name, var_retain[j].type);
                    if (var_retain[j].initVal != "") {
                        outString += String.Format(" := {0}", var_retain[j].initVal);
                    }
                    outString += ";";
                    if (var_retain[j].comment != "") {
                        outString += String.Format(" (* {0} *)", var_retain[j].comment);
                    }
                    outString += "\n";
                }
                outString += "END_VAR\n";
            }
        }

        /// <summary>
        /// Appends each external action in list order as two newlines, then "ACTION name:", then
        /// its code, then END_ACTION. For example, an action named A with code "x := 1;" adds
        /// "\n\nACTION A:\nx := 1;\nEND_ACTION\n". The printed text has the actions after the
        /// variable blocks.
        /// </summary>
        public void PreparePrintActions(ref string outString) {
            for (int j = 0; j < extActions.Count; j++) {
                outString += String.Format("\n\nACTION {0}:\n", extActions[j].name);
                outString += String.Format("{0}\n", extActions[j].code);
                outString += "END_ACTION\n";
            }
        }

    }
}
