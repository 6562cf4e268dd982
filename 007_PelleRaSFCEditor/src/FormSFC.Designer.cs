namespace PelleRa.SFCEditor
{
    partial class FormSFC
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonStepTran = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonTranStep = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSelectSeq = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSimultSeq = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonJump = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonMoveUp = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonMoveDn = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonExchange = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonToLeft = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonToRight = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonCheck = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRenum = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSaveFigure = new System.Windows.Forms.ToolStripButton();
            this.toolStripComboBoxScale = new System.Windows.Forms.ToolStripComboBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.undoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.redoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.generateCodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scaleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemScale200 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemScale150 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemScale125 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemScale100 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemScale75 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemScale50 = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel2 = new System.Windows.Forms.Panel();
            this.tabControlVars = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.dataGridViewVar = new System.Windows.Forms.DataGridView();
            this.dataGridViewVarInput = new System.Windows.Forms.DataGridView();
            this.dataGridViewVarOutput = new System.Windows.Forms.DataGridView();
            this.dataGridViewVarInOut = new System.Windows.Forms.DataGridView();
            this.dataGridViewVarConstant = new System.Windows.Forms.DataGridView();
            this.dataGridViewVarRetain = new System.Windows.Forms.DataGridView();
            this.Column2 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dataGridViewActions = new System.Windows.Forms.DataGridView();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.printDocument = new System.Drawing.Printing.PrintDocument();
            this.printDialog = new System.Windows.Forms.PrintDialog();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonStepTran, this.toolStripButtonTranStep, this.toolStripButtonSelectSeq, this.toolStripButtonSimultSeq,
            this.toolStripButtonJump, new System.Windows.Forms.ToolStripSeparator(), this.toolStripButtonMoveUp, this.toolStripButtonMoveDn,
            this.toolStripButtonExchange, this.toolStripButtonToLeft, this.toolStripButtonToRight, this.toolStripButtonDelete,
            new System.Windows.Forms.ToolStripSeparator(), this.toolStripButtonCheck, this.toolStripButtonRenum, this.toolStripButtonSaveFigure,
            new System.Windows.Forms.ToolStripSeparator(), this.toolStripComboBoxScale});
            this.toolStrip1.Name = "toolStrip1";
            this.toolStripButtonStepTran.Text = "Step+Tran";
            this.toolStripButtonStepTran.ToolTipText = "Insert step and transition";
            this.toolStripButtonStepTran.Click += new System.EventHandler(this.StepTran_Click);
            this.toolStripButtonTranStep.Text = "Tran+Step";
            this.toolStripButtonTranStep.ToolTipText = "Insert transition and step";
            this.toolStripButtonTranStep.Click += new System.EventHandler(this.TranStep_Click);
            this.toolStripButtonSelectSeq.Text = "Selection";
            this.toolStripButtonSelectSeq.ToolTipText = "Insert selective sequence";
            this.toolStripButtonSelectSeq.Click += new System.EventHandler(this.SelectSeq_Click);
            this.toolStripButtonSimultSeq.Text = "Simultaneous";
            this.toolStripButtonSimultSeq.ToolTipText = "Insert simultaneous sequence";
            this.toolStripButtonSimultSeq.Click += new System.EventHandler(this.SimultSeq_Click);
            this.toolStripButtonJump.Text = "Jump";
            this.toolStripButtonJump.ToolTipText = "Insert jump";
            this.toolStripButtonJump.Click += new System.EventHandler(this.Jump_Click);
            this.toolStripButtonMoveUp.Text = "Up";
            this.toolStripButtonMoveUp.Click += new System.EventHandler(this.toolStripButtonMoveUp_Click);
            this.toolStripButtonMoveDn.Text = "Down";
            this.toolStripButtonMoveDn.Click += new System.EventHandler(this.toolStripButtonMoveDn_Click);
            this.toolStripButtonExchange.Text = "Exchange";
            this.toolStripButtonExchange.Click += new System.EventHandler(this.toolStripButtonExchange_Click);
            this.toolStripButtonToLeft.Text = "Left";
            this.toolStripButtonToLeft.Click += new System.EventHandler(this.toolStripButtonToLeft_Click);
            this.toolStripButtonToRight.Text = "Right";
            this.toolStripButtonToRight.Click += new System.EventHandler(this.toolStripButtonToRight_Click);
            this.toolStripButtonDelete.Text = "Delete";
            this.toolStripButtonDelete.Click += new System.EventHandler(this.Delete_Click);
            this.toolStripButtonCheck.Text = "Check";
            this.toolStripButtonCheck.Click += new System.EventHandler(this.toolStripButtonCheck_Click);
            this.toolStripButtonRenum.Text = "Renumber";
            this.toolStripButtonRenum.Click += new System.EventHandler(this.toolStripButtonRenum_Click);
            this.toolStripButtonSaveFigure.Text = "Save figure";
            this.toolStripButtonSaveFigure.Click += new System.EventHandler(this.toolStripButtonSaveFigure_Click);
            this.toolStripComboBoxScale.Items.AddRange(new object[] { "50 %", "75 %", "100 %", "125 %", "150 %", "200 %" });
            this.toolStripComboBoxScale.Size = new System.Drawing.Size(75, 25);
            this.toolStripComboBoxScale.TextChanged += new System.EventHandler(this.toolStripComboBoxScale_TextChanged);
            this.toolStripComboBoxScale.Validated += new System.EventHandler(this.toolStripComboBoxScale_Validated);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cutToolStripMenuItem, this.copyToolStripMenuItem, this.pasteToolStripMenuItem, new System.Windows.Forms.ToolStripSeparator(),
            this.undoToolStripMenuItem, this.redoToolStripMenuItem, new System.Windows.Forms.ToolStripSeparator(),
            this.propertiesToolStripMenuItem, this.generateCodeToolStripMenuItem, this.scaleToolStripMenuItem});
            this.cutToolStripMenuItem.Text = "Cu&t";
            this.cutToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X;
            this.cutToolStripMenuItem.Click += delegate { WykonajKopiowanieLubWycinanie(true); };
            this.copyToolStripMenuItem.Text = "&Copy";
            this.copyToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C;
            this.copyToolStripMenuItem.Click += delegate { WykonajKopiowanieLubWycinanie(false); };
            this.pasteToolStripMenuItem.Text = "&Paste";
            this.pasteToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V;
            this.pasteToolStripMenuItem.Click += delegate { WykonajWklejanie(); };
            this.undoToolStripMenuItem.Text = "&Undo";
            this.undoToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z;
            this.undoToolStripMenuItem.Click += delegate { WykonajUndo(); };
            this.redoToolStripMenuItem.Text = "&Redo";
            this.redoToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Y;
            this.redoToolStripMenuItem.Click += delegate { WykonajRedo(); };
            this.propertiesToolStripMenuItem.Text = "P&roperties...";
            this.propertiesToolStripMenuItem.Click += new System.EventHandler(this.propertiesToolStripMenuItem_Click);
            this.generateCodeToolStripMenuItem.Text = "&Generate code";
            this.generateCodeToolStripMenuItem.Click += new System.EventHandler(this.generateCodeToolStripMenuItem_Click);
            this.scaleToolStripMenuItem.Text = "&Scale";
            this.scaleToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemScale200, this.toolStripMenuItemScale150, this.toolStripMenuItemScale125,
            this.toolStripMenuItemScale100, this.toolStripMenuItemScale75, this.toolStripMenuItemScale50});
            this.toolStripMenuItemScale200.Text = "200 %";
            this.toolStripMenuItemScale200.Click += new System.EventHandler(this.toolStripMenuItemScale200_Click);
            this.toolStripMenuItemScale150.Text = "150 %";
            this.toolStripMenuItemScale150.Click += new System.EventHandler(this.toolStripMenuItemScale150_Click);
            this.toolStripMenuItemScale125.Text = "125 %";
            this.toolStripMenuItemScale125.Click += new System.EventHandler(this.toolStripMenuItemScale125_Click);
            this.toolStripMenuItemScale100.Text = "100 %";
            this.toolStripMenuItemScale100.Click += new System.EventHandler(this.toolStripMenuItemScale100_Click);
            this.toolStripMenuItemScale75.Text = "75 %";
            this.toolStripMenuItemScale75.Click += new System.EventHandler(this.toolStripMenuItemScale75_Click);
            this.toolStripMenuItemScale50.Text = "50 %";
            this.toolStripMenuItemScale50.Click += new System.EventHandler(this.toolStripMenuItemScale50_Click);
            // 
            // panel1, pictureBox1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Name = "panel1";
            this.pictureBox1.ContextMenuStrip = this.contextMenuStrip1;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(400, 400);
            this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            this.pictureBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseClick);
            this.pictureBox1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDoubleClick);
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.pictureBox1_PreviewKeyDown);
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            // 
            // panel2: variables (upper half); the actions grid lies over its lower half, see panel2_SizeChanged
            // 
            this.panel2.Controls.Add(this.tabControlVars);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(420, 500);
            this.panel2.SizeChanged += new System.EventHandler(this.panel2_SizeChanged);
            this.tabControlVars.Controls.AddRange(new System.Windows.Forms.Control[] { this.tabPage1, this.tabPage2, this.tabPage3, this.tabPage4, this.tabPage5, this.tabPage6 });
            this.tabControlVars.Location = new System.Drawing.Point(0, 0);
            this.tabControlVars.Name = "tabControlVars";
            this.tabControlVars.Size = new System.Drawing.Size(420, 250);
            this.Column2.HeaderText = "Type";
            this.Column2.Name = "Column2";
            this.Column2.Items.AddRange(new object[] { "BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "INT", "DINT", "LINT", "USINT", "UINT", "UDINT", "ULINT",
                "REAL", "LREAL", "TIME", "DATE", "TIME_OF_DAY", "DATE_AND_TIME", "STRING", "TON", "TOF", "TP", "CTU", "CTD", "CTUD", "R_TRIG", "F_TRIG", "SR", "RS" });
            InitVarGrid(this.tabPage1, "VAR", this.dataGridViewVar, this.Column2);
            InitVarGrid(this.tabPage2, "VAR_INPUT", this.dataGridViewVarInput, null);
            InitVarGrid(this.tabPage3, "VAR_OUTPUT", this.dataGridViewVarOutput, null);
            InitVarGrid(this.tabPage4, "VAR_IN_OUT", this.dataGridViewVarInOut, null);
            InitVarGrid(this.tabPage5, "CONSTANT", this.dataGridViewVarConstant, null);
            InitVarGrid(this.tabPage6, "RETAIN", this.dataGridViewVarRetain, null);
            this.dataGridViewVar.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dataGridViewVar_UserDeletingRow);
            this.dataGridViewVarInput.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dataGridViewVarInput_UserDeletingRow);
            this.dataGridViewVarOutput.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dataGridViewVarOutput_UserDeletingRow);
            this.dataGridViewVarInOut.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dataGridViewVarInOut_UserDeletingRow);
            this.dataGridViewVarConstant.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dataGridViewVarConstant_UserDeletingRow);
            this.dataGridViewVarRetain.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dataGridViewVarRetain_UserDeletingRow);
            // 
            // dataGridViewActions: name, language, edit button, comment, code (hidden), index (hidden)
            // 
            this.dataGridViewActions.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            new System.Windows.Forms.DataGridViewTextBoxColumn() { HeaderText = "Action" },
            new System.Windows.Forms.DataGridViewTextBoxColumn() { HeaderText = "Language", ReadOnly = true, Width = 60 },
            new System.Windows.Forms.DataGridViewButtonColumn() { HeaderText = "Code", Text = "...", UseColumnTextForButtonValue = true, Width = 40 },
            new System.Windows.Forms.DataGridViewTextBoxColumn() { HeaderText = "Comment", AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill },
            new System.Windows.Forms.DataGridViewTextBoxColumn() { Visible = false },
            new System.Windows.Forms.DataGridViewTextBoxColumn() { Visible = false, ValueType = typeof(int) }});
            this.dataGridViewActions.Location = new System.Drawing.Point(0, 250);
            this.dataGridViewActions.Name = "dataGridViewActions";
            this.dataGridViewActions.Size = new System.Drawing.Size(420, 250);
            this.dataGridViewActions.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridViewActions_CellMouseClick);
            this.dataGridViewActions.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dataGridViewActions_UserDeletingRow);
            this.dataGridViewActions.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewActions_CellClick);
            this.dataGridViewActions.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewActions_CellDoubleClick);
            this.dataGridViewActions.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dataGridViewActions_CellValidating);
            // a row is added when the user edits the new row; Mono raises UserAddedRow already when the new row is entered
            // and no more once the user types, so the row gets its action when its edit begins
            this.dataGridViewActions.CellBeginEdit += (s, e) => this.dataGridViewActions_UserAddedRow(s, null);
            // 
            // statusStrip1, timer1, printing
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.toolStripStatusLabel1 });
            this.statusStrip1.Name = "statusStrip1";
            this.timer1.Enabled = true;
            this.timer1.Interval = 250;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            this.printDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintPage);
            this.printDialog.Document = this.printDocument;
            this.printDialog.UseEXDialog = true;
            // 
            // FormSFC
            // 
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.dataGridViewActions);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.statusStrip1);
            this.Name = "FormSFC";
            this.Text = "SFC";
            this.Shown += new System.EventHandler(this.FormDidShown);
            this.Deactivate += new System.EventHandler(this.FormSFC_Deactivate);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static void InitVarGrid(System.Windows.Forms.TabPage page, string text, System.Windows.Forms.DataGridView grid, System.Windows.Forms.DataGridViewColumn typeColumn)
        {
            page.Text = text;
            page.Controls.Add(grid);
            grid.Dock = System.Windows.Forms.DockStyle.Fill;
            grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            new System.Windows.Forms.DataGridViewTextBoxColumn() { HeaderText = "Name" },
            typeColumn ?? new System.Windows.Forms.DataGridViewTextBoxColumn() { HeaderText = "Type" },
            new System.Windows.Forms.DataGridViewTextBoxColumn() { HeaderText = "Initial value" },
            new System.Windows.Forms.DataGridViewTextBoxColumn() { HeaderText = "Comment", AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill }});
        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonStepTran, toolStripButtonTranStep, toolStripButtonSelectSeq, toolStripButtonSimultSeq, toolStripButtonJump;
        private System.Windows.Forms.ToolStripButton toolStripButtonMoveUp, toolStripButtonMoveDn, toolStripButtonExchange, toolStripButtonToLeft, toolStripButtonToRight, toolStripButtonDelete;
        private System.Windows.Forms.ToolStripButton toolStripButtonCheck, toolStripButtonRenum, toolStripButtonSaveFigure;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxScale;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem cutToolStripMenuItem, copyToolStripMenuItem, pasteToolStripMenuItem, undoToolStripMenuItem, redoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem, generateCodeToolStripMenuItem, scaleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemScale200, toolStripMenuItemScale150, toolStripMenuItemScale125, toolStripMenuItemScale100, toolStripMenuItemScale75, toolStripMenuItemScale50;
        private System.Windows.Forms.Panel panel1, panel2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.TabControl tabControlVars;
        private System.Windows.Forms.TabPage tabPage1, tabPage2, tabPage3, tabPage4, tabPage5, tabPage6;
        private System.Windows.Forms.DataGridView dataGridViewVar, dataGridViewVarInput, dataGridViewVarOutput, dataGridViewVarInOut, dataGridViewVarConstant, dataGridViewVarRetain;
        private System.Windows.Forms.DataGridViewComboBoxColumn Column2;
        private System.Windows.Forms.DataGridView dataGridViewActions;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Timer timer1;
        private System.Drawing.Printing.PrintDocument printDocument;
        private System.Windows.Forms.PrintDialog printDialog;
    }
}
