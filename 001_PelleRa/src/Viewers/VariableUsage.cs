/*
 * Lists the open project's global variables that no program, function block or user function body
 * uses as an operand, and offers to locate or delete their declarations. LoadDataFromMaster binds
 * MasterDocument, and Analyze does nothing until it is set. Analyze walks the compiled instruction
 * lists, collects the names of flagged variables seen as operands outside MMV calls, and shows
 * every global variable whose name was not collected. ShowInTree and DeleteVariable act on the
 * checked rows by looking their names up again in GlobVars. The recompile notification turns the
 * project label red until the next analysis or reload sets it back to ControlText.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
//using PelleRa.STComp04; (its names clash with STComp05, which the viewer works on)
using PelleRa.STComp05;
using CPD_Objs = PelleRa.CPD_Objects.CPD_Objs;
using STIdentificator = PelleRa.STComp04.STIdentificator;
using PelleRa.CPD_Objects;
using PelleRa.Public;

namespace PelleRa.Viewers
{
    /// <summary>
    /// Implementing ProjectStateChanged lets the project report recompiles through
    /// NotifyProjectRecompiled, which switches the project label to msg_c321 in red.
    /// </summary>
    public class VariableUsage : CPDIChild, ProjectStateChanged
    {
        /// <summary>
        /// Set only by LoadDataFromMaster; it is null when the master project is not a CPD_Project,
        /// and then Analyze returns at once.
        /// </summary>
        public CPD_Project MasterDocument;

        /// <summary>
        /// Designer container; Dispose releases it only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tlPanel1;
        private System.Windows.Forms.Label TopHeaderLabel;
        private System.Windows.Forms.GroupBox gbMessages;
        private System.Windows.Forms.GroupBox gbResults;
        private System.Windows.Forms.TextBox MsgList;
        private System.Windows.Forms.ListView lvResults;
        private System.Windows.Forms.ColumnHeader chVarName;
        private System.Windows.Forms.ColumnHeader chVarType;
        private System.Windows.Forms.ColumnHeader chDescription;
        private System.Windows.Forms.Label ProjectName;
        private System.Windows.Forms.GroupBox gbActions;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button AnalyzeButton;
        private System.Windows.Forms.Button ClearMsgButton;
        private System.Windows.Forms.GroupBox gbModify;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Button ShowInTree;
        private System.Windows.Forms.Button DeleteVariable;

        // --
        public override bool LoadDataFromMaster()
        {
            // The cast yields null for any master that is not a CPD_Project, and the method then
            // returns false without touching the label.
            this.MasterDocument = this.MasterProject as CPD_Project;
            if (this.MasterDocument != null)
            {
                this.ProjectName.Text = string.Format(PelleRaShared.msg_c320, new Object[] { this.MasterDocument.NazwaProjektu });
                // Resets the colour that NotifyProjectRecompiled may have set to red.
                this.ProjectName.ForeColor = SystemColors.ControlText;
                return base.LoadDataFromMaster();
            }
            return false;
        }

        // --
        public override void LoadLanguageStrings()
        {
            this.Text = PelleRaShared.VariableUsage_this_Text;
            this.TopHeaderLabel.Text = PelleRaShared.VariableUsage_TopHeaderLabel_Text;
            this.gbMessages.Text = PelleRaShared.VariableUsage_gbMessages_Text;
            this.AnalyzeButton.Text = PelleRaShared.VariableUsage_AnalyzeButton_Text;
            this.gbResults.Text = PelleRaShared.VariableUsage_gbResults_Text;
            this.chVarName.Text = PelleRaShared.VariableUsage_chVarName_Text;
            this.chVarType.Text = PelleRaShared.VariableUsage_chVarType_Text;
            this.chDescription.Text = PelleRaShared.VariableUsage_chDescription_Text;
            this.ClearMsgButton.Text = PelleRaShared.VariableUsage_ClearMsgButton_Text;
            this.ShowInTree.Text = PelleRaShared.VariableUsage_ShowInTree_Text;
            this.DeleteVariable.Text = PelleRaShared.VariableUsage_DeleteVariable_Text;
            gbActions.Text = PelleRaShared.VariableUsage_gbActions_Text;
            gbModify.Text = PelleRaShared.VariableUsage_gbModify_Text;
            gbResults.Text = PelleRaShared.VariableUsage_gbResults_Text;
        }

        // --
        public VariableUsage()
        {
            this.InitializeComponent();
        }

        // --
        public void AppendErrorString(string msg)
        {
            // Messages are joined with CRLF so each starts on its own line with a timestamp, and
            // the first gets no leading break. Example: adding "x" to an empty box gives "<time>
            // x", and then adding "y" gives "<time> x\r\n<time> y".
            if (this.MsgList.Text.Length > 0)
            {
                this.MsgList.Text = string.Format("{0}\r\n{1} {2}", this.MsgList.Text, STUtils.DateTimeToString(DateTime.Now), msg);
            }
            else
            {
                this.MsgList.Text = string.Format("{0} {1}", STUtils.DateTimeToString(DateTime.Now), msg);
            }

            // A zero-length caret at the end, followed by ScrollToCaret, keeps the newest message
            // visible.
            MsgList.SelectionStart = MsgList.Text.Length;
            MsgList.SelectionLength = 0;
            MsgList.ScrollToCaret();
        }

        // --
        private void AnalyzeButton_Click(object sender, EventArgs e)
        {
            // Without a bound project there is nothing to scan, so the click is ignored.
            if (this.MasterDocument == null)
            {
                return;
            }

            // --
            List<STProgram> lstPr = this.MasterDocument.fProjectParserUpdater.ProjectArg.GlobalRoot.GetTreePrograms();
            // The programs, function blocks and user functions are the bodies scanned for usage,
            // and the global variable list is what gets checked against the collected names.
            List<STFunctionBlock> lstFB = this.MasterDocument.fProjectParserUpdater.ProjectArg.GlobalRoot.GetTreeFunBlocks();
            List<STFunction> lstFun = this.MasterDocument.fProjectParserUpdater.ProjectArg.GlobalRoot.GetTreeUserFunctions();
            List<STVariable> lstGV = this.MasterDocument.fProjectParserUpdater.ProjectArg.GlobalRoot.GetGlobalVarList();

            //
            this.AppendErrorString(string.Format(PelleRaShared.msg_c313, new Object[] { MasterDocument.NazwaProjektu }));
            //
            if (this.MasterDocument.fProjectParserUpdater.ProjectArg.Errors.HasErrors())
            {
                // Compile errors are reported but do not stop the analysis, so the scan still runs
                // on the current instruction lists.
                AppendErrorString(PelleRaShared.msg_c314);
            }
            //
            this.ProjectName.Text = string.Format(PelleRaShared.msg_c320, new Object[] { this.MasterDocument.NazwaProjektu });
            this.ProjectName.ForeColor = SystemColors.ControlText;

            // look for the MMV function in our global list
            String strMMV = "$VMSYS.MMV";
            int curerrID;
            // curerrID receives the lookup status and a failed lookup is logged. When FunMMV is
            // null, only the two name checks below exclude MMV calls.
            STFunNames FunMMV = this.MasterDocument.fProjectParserUpdater.ProjectArg.GlobalRoot.QueryGlobalNameType(strMMV, out curerrID, new STTypeCat[] { STTypeCat.Function }) as STFunNames;
            if (curerrID != 0 || FunMMV == null)
            {
                AppendErrorString(String.Format(PelleRaShared.msg_c315, new Object[] { strMMV, curerrID.ToString() }));
            }

            // Get a list of Corelation
            List<Corelation> resultp = new List<Corelation>();
            // The three kinds of bodies are merged into one STIdentifier list so that a single
            // loop scans them all.
            List<STIdentifier> lstID = new List<STIdentifier>();
            foreach (STProgram pr in lstPr)
            {
                lstID.Add(pr);
            }
            foreach (STFunctionBlock fb in lstFB)
            {
                lstID.Add(fb);
            }
            foreach (STFunction fn in lstFun)
            {
                lstID.Add(fn);
            }
            //
            STVariable var;
            foreach (STIdentifier stid in lstID)
            {
                foreach (VMInstruction VMInstr in stid.fBodyCode.InstrLst)
                {
                    // Only command instructions count. Any call to MMV, matched by resolved target
                    // or by the qualified or short name ignoring case, is skipped entirely, so a
                    // variable that appears only as an MMV operand stays in the unused list.
                    if (VMInstr.InstrType == VMInstrType.Command && VMInstr.InstrExec != FunMMV &&
                        !VMInstr.InstrName.Equals(strMMV, StringComparison.CurrentCultureIgnoreCase) &&
                        !VMInstr.InstrName.Equals("MMV", StringComparison.CurrentCultureIgnoreCase))
                    {
                        foreach (VMOperand oper in VMInstr.Operands)
                        {
                            // An operand is taken only when its OperType is Command and it
                            // resolves to an STVariable.
                            if (oper.OperType == VMInstrType.Command)
                            {
                                var = oper.RelIdent as STVariable;
                                // Only variables for which HasBitSet reports the 0x20000 flag in
                                // VarVisibility are recorded; others never count as used.
                                if (var != null && CPD_Objs.HasBitSet(var.VarVisibility, 0x20000) == true)
                                {
                                    //
                                    int i;
                                    // A linear, case-insensitive search by name; on a hit the
                                    // repeat count grows and the loop breaks with i below Count.
                                    // Example: operands A, a, B give [A:2, B:1].
                                    for (i = 0; i < resultp.Count; i++)
                                    {
                                        if (resultp[i].CorelText.Equals(var.Nazwa, StringComparison.CurrentCultureIgnoreCase) == true)
                                        {
                                            resultp[i].CorelRepeat++;
                                            break;
                                        }
                                    }
                                    //
                                    if (i >= resultp.Count)
                                    {
                                        // i reaches Count only when no entry matched, so each
                                        // distinct name is added once with a count of 1.
                                        resultp.Add(new Corelation(var.Nazwa, 1));
                                    }
                                }

                            }
                        }
                    }
                }
            }

            //
            this.lvResults.BeginUpdate();
            // BeginUpdate above suspends redraw while the list is rebuilt from scratch on every
            // analysis.
            this.lvResults.Items.Clear();
            foreach (STVariable var2 in lstGV)
            {
                //
                int i = 0;
                // Per-variable flags: infunid marks FunctionBlockInstance types and inblockid
                // marks FunctInstanceID types. Both also log a message whether or not the variable
                // turns out to be used.
                bool bfound = false;
                bool infunid = false;
                bool inblockid = false;
                //
                if (var2.VarType != null)
                {
                    if (var2.VarType.TypeCat == STTypeCat.FunctionBlockInstance)
                    {
                        AppendErrorString(String.Format(PelleRaShared.msg_c317, new Object[] { var2.Nazwa }));
                        infunid = true;
                    }
                    if (var2.VarType.TypeCat == STTypeCat.FunctInstanceID)
                    {
                        AppendErrorString(String.Format(PelleRaShared.msg_c319, new Object[] { var2.Nazwa }));
                        inblockid = true;
                    }
                }
                //
                while (i < resultp.Count)
                {
                    Corelation corelation = resultp[i];
                    if (corelation.CorelText.Equals(var2.Nazwa, StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        bfound = true;
                        // Setting i to Count, followed by the increment below, ends the loop right
                        // after the first match.
                        i = resultp.Count;
                    }
                    i++;
                }
                //
                if (bfound == false)
                {
                    // Only names not collected as operands become rows, each with three cells
                    // matching the name, type and description columns.
                    ListViewItem item = this.lvResults.Items.Add(var2.Nazwa);
                    // Instance-typed variables show a fixed label instead of their type text and
                    // get a yellow background.
                    if (infunid || inblockid)
                    {
                        if (infunid)
                        {
                            item.SubItems.Add(PelleRaShared.msg_c230);
                        }
                        else if (inblockid)
                        {
                            item.SubItems.Add(PelleRaShared.msg_c234);
                        }
                        item.BackColor = Color.Yellow;
                    }
                    else
                    {
                        item.SubItems.Add(var2.VarTypeAsString);
                    }
                    item.SubItems.Add(var2.UserComment);
                }
            }
            // EndUpdate redraws the list once.
            this.lvResults.EndUpdate();
            //
            this.AppendErrorString(String.Format(PelleRaShared.msg_c316, new Object[] { this.MasterDocument.NazwaProjektu }));
        }

        // --
        private void ClearMsgButton_Click(object sender, EventArgs e)
        {
            // Only the message box is cleared; the result list stays.
            this.MsgList.Text = string.Empty;
        }

        // --
        private void ShowInTree_Click(object sender, EventArgs e)
        {
            // Only the first checked row is used; with none checked, nothing happens.
            if (this.lvResults.CheckedItems.Count > 0)
            {
                // Names are looked up again in GlobVars rather than taken from the analysis, so a
                // row whose name no longer resolves is ignored.
                STIdentificator stid = this.MasterDocument.GlobVars.QueryLIdentifier(this.lvResults.CheckedItems[0].Text, null);
                if (stid != null)
                {
                    // The match on Tag is by reference, so a node is found only if it holds the
                    // same object that GlobVars returned.
                    TreeNode tn = FindElementByTag(Program.MainForm.tvPOU.Nodes, stid);
                    if (tn != null)
                    {
                        // Parents are expanded first so the selected node is visible before focus
                        // moves to the tree.
                        ExpandToThisNode(tn);
                        Program.MainForm.tvPOU.SelectedNode = tn;
                        Program.MainForm.tvPOU.Focus();
                    }
                }
            }
        }

        // --
        private void ExpandToThisNode(TreeNode tn)
        {
            // Ancestors are collected nearest first, up to the root; the node itself is not
            // expanded.
            List<TreeNode> tns = new List<TreeNode>();
            while (tn.Parent != null)
            {
                tns.Add(tn.Parent);
                tn = tn.Parent;
            }
            // Walking the list backwards expands from the root down. Example: for a node under B
            // under root A, tns is [B, A], so A expands before B.
            for (int i = tns.Count - 1; i >= 0; i--)
            {
                tns[i].Expand();
            }
        }

        // --
        private TreeNode FindElementByTag(TreeNodeCollection tnc, object TagElement)
        {
            TreeNode tn1;
            foreach (TreeNode tn in tnc)
            {
                // Depth-first and pre-order: a node is tested before its children, and the first
                // match is returned. == on object compares references.
                if (tn.Tag == TagElement)
                {
                    return tn;
                }
                if (tn.Nodes.Count > 0)
                {
                    tn1 = FindElementByTag(tn.Nodes, TagElement);
                    if (tn1 != null)
                    {
                        return tn1;
                    }
                }
            }
            // Null when no node in this collection or below it carries the tag.
            return null;
        }

        // --
        private void DeleteVariable_Click(object sender, EventArgs e)
        {
            // Rows are processed by index over CheckedItems. Rows are renamed rather than removed,
            // so the checked collection keeps its size during the loop.
            int i = 0;
            bool IsAnySuccess = false;
            while (i < this.lvResults.CheckedItems.Count)
            {
                ListViewItem item = this.lvResults.CheckedItems[i];
                STIdentificator stid = this.MasterDocument.GlobVars.QueryLIdentifier(item.Text, null);
                if (stid != null)
                {
                    bool classnotfound;
                    // classnotfound reports a separate failure case; when it is true, the failure
                    // is not logged.
                    if (MasterDocument.RemoveItemFromProject(Program.MainForm, stid, out classnotfound) == true)
                    {
                        IsAnySuccess = true;
                        // Each successful removal notifies the main window that the project
                        // content changed.
                        Program.MainForm.ExecContentChangedForCtrl(this.MasterDocument);
                        // The suffix marks deleted rows in place; the list is not analysed again.
                        item.Text = String.Format("{0} - {1}", item.Text, PelleRaShared.msg_c318);
                    }
                    else if (classnotfound == false)
                    {
                        AppendErrorString(PelleRaShared.msg_a079);
                    }
                }
                i++;
            }
            // The rebuild prompt appears only after at least one removal. Only Yes triggers a
            // build; No and Cancel leave the project as it is.
            if (IsAnySuccess && MessageBox.Show(this.MdiParent, "Deletion of variables occurs. Would you like to rebuild the project to get fresh results?", PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConstFriendlyName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The build goes through the MDI parent; if that is not an ICPDevAppMainWindow,
                // nothing is built.
                ICPDevAppMainWindow mainWindow = this.MdiParent as ICPDevAppMainWindow;
                if (mainWindow != null)
                {
                    MessageNotifier[] messages = mainWindow.BuildProject(MasterDocument);
                    // Every message returned by the build is passed on to the main window's
                    // report.
                    foreach (MessageNotifier message in messages)
                    {
                        mainWindow.ReportMessage(message);
                    }
                }
            }
        }

        // --
        #region implementing interface ProjectStateChanged
        public void NotifyProjectRecompiled(object project)
        {
            // The project argument is not inspected, so any recompile marks this view.
            NotifyProjectRecompiled();
        }

        // --
        public void NotifyProjectRecompiled()
        {
            // The red text with msg_c321 stays until Analyze or LoadDataFromMaster sets the label
            // back to ControlText.
            this.ProjectName.Text = string.Format(PelleRaShared.msg_c321, new Object[] {this.MasterDocument.NazwaProjektu});
            this.ProjectName.ForeColor = Color.Red;

        }
        #endregion

        // --
        protected override void Dispose(bool disposing)
        {
            // components is released only on an explicit dispose and only if it was created;
            // base.Dispose runs in both cases.
            if (disposing && (this.components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // --
        private void InitializeComponent()
        {
            this.tlPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.TopHeaderLabel = new System.Windows.Forms.Label();
            this.gbMessages = new System.Windows.Forms.GroupBox();
            this.MsgList = new System.Windows.Forms.TextBox();
            this.ProjectName = new System.Windows.Forms.Label();
            this.gbResults = new System.Windows.Forms.GroupBox();
            this.lvResults = new System.Windows.Forms.ListView();
            this.chVarName = new System.Windows.Forms.ColumnHeader();
            this.chVarType = new System.Windows.Forms.ColumnHeader();
            this.chDescription = new System.Windows.Forms.ColumnHeader();
            this.gbActions = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.AnalyzeButton = new System.Windows.Forms.Button();
            this.ClearMsgButton = new System.Windows.Forms.Button();
            this.gbModify = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.ShowInTree = new System.Windows.Forms.Button();
            this.DeleteVariable = new System.Windows.Forms.Button();
            this.tlPanel1.SuspendLayout();
            this.gbMessages.SuspendLayout();
            this.gbResults.SuspendLayout();
            this.gbActions.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.gbModify.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlPanel1
            // 
            this.tlPanel1.ColumnCount = 2;
            this.tlPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlPanel1.Controls.Add(this.TopHeaderLabel, 0, 0);
            this.tlPanel1.Controls.Add(this.gbMessages, 0, 1);
            this.tlPanel1.Controls.Add(this.gbResults, 0, 3);
            this.tlPanel1.Controls.Add(this.gbActions, 0, 2);
            this.tlPanel1.Controls.Add(this.gbModify, 1, 2);
            this.tlPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlPanel1.Location = new System.Drawing.Point(0, 0);
            this.tlPanel1.Name = "tlPanel1";
            this.tlPanel1.RowCount = 4;
            this.tlPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 7F));
            this.tlPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 28F));
            this.tlPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16F));
            this.tlPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 49F));
            this.tlPanel1.Size = new System.Drawing.Size(483, 366);
            this.tlPanel1.TabIndex = 0;
            // 
            // TopHeaderLabel
            // 
            this.TopHeaderLabel.BackColor = System.Drawing.SystemColors.Highlight;
            this.tlPanel1.SetColumnSpan(this.TopHeaderLabel, 2);
            this.TopHeaderLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopHeaderLabel.Font = new System.Drawing.Font("Verdana", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TopHeaderLabel.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.TopHeaderLabel.Location = new System.Drawing.Point(3, 0);
            this.TopHeaderLabel.Name = "TopHeaderLabel";
            this.TopHeaderLabel.Size = new System.Drawing.Size(477, 25);
            this.TopHeaderLabel.TabIndex = 9;
            this.TopHeaderLabel.Text = "Nieużywane zmienne globalne";
            this.TopHeaderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // gbMessages
            // 
            this.tlPanel1.SetColumnSpan(this.gbMessages, 2);
            this.gbMessages.Controls.Add(this.MsgList);
            this.gbMessages.Controls.Add(this.ProjectName);
            this.gbMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMessages.Location = new System.Drawing.Point(3, 28);
            this.gbMessages.Name = "gbMessages";
            this.gbMessages.Size = new System.Drawing.Size(477, 96);
            this.gbMessages.TabIndex = 10;
            this.gbMessages.TabStop = false;
            this.gbMessages.Text = "Komunikaty";
            // 
            // MsgList
            // 
            this.MsgList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MsgList.Location = new System.Drawing.Point(3, 39);
            this.MsgList.Multiline = true;
            this.MsgList.Name = "MsgList";
            this.MsgList.ReadOnly = true;
            this.MsgList.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.MsgList.Size = new System.Drawing.Size(471, 54);
            this.MsgList.TabIndex = 1;
            // 
            // ProjectName
            // 
            this.ProjectName.Dock = System.Windows.Forms.DockStyle.Top;
            this.ProjectName.Location = new System.Drawing.Point(3, 16);
            this.ProjectName.Name = "ProjectName";
            this.ProjectName.Size = new System.Drawing.Size(471, 23);
            this.ProjectName.TabIndex = 0;
            this.ProjectName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // gbResults
            // 
            this.tlPanel1.SetColumnSpan(this.gbResults, 2);
            this.gbResults.Controls.Add(this.lvResults);
            this.gbResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbResults.Location = new System.Drawing.Point(3, 188);
            this.gbResults.Name = "gbResults";
            this.gbResults.Size = new System.Drawing.Size(477, 175);
            this.gbResults.TabIndex = 12;
            this.gbResults.TabStop = false;
            this.gbResults.Text = "Wyniki";
            // 
            // lvResults
            // 
            this.lvResults.CheckBoxes = true;
            this.lvResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chVarName,
            this.chVarType,
            this.chDescription});
            this.lvResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvResults.Location = new System.Drawing.Point(3, 16);
            this.lvResults.Name = "lvResults";
            this.lvResults.Size = new System.Drawing.Size(471, 156);
            this.lvResults.TabIndex = 0;
            this.lvResults.UseCompatibleStateImageBehavior = false;
            this.lvResults.View = System.Windows.Forms.View.Details;
            // 
            // chVarName
            // 
            this.chVarName.Text = "Nazwa";
            this.chVarName.Width = 150;
            // 
            // chVarType
            // 
            this.chVarType.Text = "Typ";
            this.chVarType.Width = 120;
            // 
            // chDescription
            // 
            this.chDescription.Text = "Opis";
            this.chDescription.Width = 166;
            // 
            // gbActions
            // 
            this.gbActions.Controls.Add(this.flowLayoutPanel1);
            this.gbActions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbActions.Location = new System.Drawing.Point(3, 130);
            this.gbActions.Name = "gbActions";
            this.gbActions.Size = new System.Drawing.Size(235, 52);
            this.gbActions.TabIndex = 15;
            this.gbActions.TabStop = false;
            this.gbActions.Text = "Akcje";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.AnalyzeButton);
            this.flowLayoutPanel1.Controls.Add(this.ClearMsgButton);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.BottomUp;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(229, 33);
            this.flowLayoutPanel1.TabIndex = 14;
            // 
            // AnalyzeButton
            // 
            this.AnalyzeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.AnalyzeButton.Location = new System.Drawing.Point(3, 7);
            this.AnalyzeButton.Name = "AnalyzeButton";
            this.AnalyzeButton.Size = new System.Drawing.Size(88, 23);
            this.AnalyzeButton.TabIndex = 11;
            this.AnalyzeButton.Text = "&Analizuj";
            this.AnalyzeButton.UseVisualStyleBackColor = true;
            this.AnalyzeButton.Click += new System.EventHandler(this.AnalyzeButton_Click);
            // 
            // ClearMsgButton
            // 
            this.ClearMsgButton.Location = new System.Drawing.Point(97, 7);
            this.ClearMsgButton.Name = "ClearMsgButton";
            this.ClearMsgButton.Size = new System.Drawing.Size(129, 23);
            this.ClearMsgButton.TabIndex = 12;
            this.ClearMsgButton.Text = "Wyczyść ko&munikaty";
            this.ClearMsgButton.UseVisualStyleBackColor = true;
            this.ClearMsgButton.Click += new System.EventHandler(this.ClearMsgButton_Click);
            // 
            // gbModify
            // 
            this.gbModify.Controls.Add(this.flowLayoutPanel2);
            this.gbModify.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbModify.Location = new System.Drawing.Point(244, 130);
            this.gbModify.Name = "gbModify";
            this.gbModify.Size = new System.Drawing.Size(236, 52);
            this.gbModify.TabIndex = 16;
            this.gbModify.TabStop = false;
            this.gbModify.Text = "Narzędzia";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.Controls.Add(this.ShowInTree);
            this.flowLayoutPanel2.Controls.Add(this.DeleteVariable);
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.BottomUp;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(3, 16);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(230, 33);
            this.flowLayoutPanel2.TabIndex = 15;
            // 
            // ShowInTree
            // 
            this.ShowInTree.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.ShowInTree.Location = new System.Drawing.Point(3, 7);
            this.ShowInTree.Name = "ShowInTree";
            this.ShowInTree.Size = new System.Drawing.Size(108, 23);
            this.ShowInTree.TabIndex = 11;
            this.ShowInTree.Text = "Pokaż w d&rzewie";
            this.ShowInTree.UseVisualStyleBackColor = true;
            this.ShowInTree.Click += new System.EventHandler(this.ShowInTree_Click);
            // 
            // DeleteVariable
            // 
            this.DeleteVariable.Location = new System.Drawing.Point(117, 7);
            this.DeleteVariable.Name = "DeleteVariable";
            this.DeleteVariable.Size = new System.Drawing.Size(107, 23);
            this.DeleteVariable.TabIndex = 12;
            this.DeleteVariable.Text = "&Usuń deklarację";
            this.DeleteVariable.UseVisualStyleBackColor = true;
            this.DeleteVariable.Click += new System.EventHandler(this.DeleteVariable_Click);
            // 
            // VariableUsage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(483, 366);
            this.Controls.Add(this.tlPanel1);
            this.Name = "VariableUsage";
            this.Text = "Analizator zmiennych globalnych";
            this.tlPanel1.ResumeLayout(false);
            this.gbMessages.ResumeLayout(false);
            this.gbMessages.PerformLayout();
            this.gbResults.ResumeLayout(false);
            this.gbActions.ResumeLayout(false);
            this.gbActions.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.gbModify.ResumeLayout(false);
            this.gbModify.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
