/*
 * Prints generated code and plain text files, handles the zoom box, copies variable and action
 * rows from the grids into model lists, and renumbers steps. Printing fills shared fields
 * (printLines with cursor printLinesNum, or streamToPrint, plus printFont) before a PrintDocument
 * raises its PrintPage handler once per page, each call resuming where the last page stopped. The
 * action grid handlers keep rows linked to ExtAction objects through row or cell Tags, and several
 * of them assume that row i matches extActions[i]. Renumbering rebuilds flat lists of steps,
 * transitions and jumps, rewrites step references in code, expressions and jump targets, and
 * renames the steps last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.IO;
using System.Drawing.Printing;
using System.Text.RegularExpressions;

using PelleRa;
using PelleRa.Public;
using PelleRa.SADlg;

namespace PelleRa.SFCEditor
{
	public partial class FormSFC: CPDIChild
	{
		/// <summary>
		/// Collects the variable and action sections chosen by the propSFC flags into one string.
		/// It then splits that string into printLines, resets the cursor and sets the font, so a
		/// PrintPage handler can start from the first line.
		/// </summary>
		public void PrintVarActions()
		{
			String output = "";

			if (propSFC.printVars) {
				PreparePrintVars(ref output);			
			}

			if (propSFC.printActions) {
				PreparePrintActions(ref output);		
			}

			// No RemoveEmptyEntries here, so blank lines are kept. "a\n\nb" gives three entries,
			// and an empty output gives one empty entry.
			printLines = output.Split('\n');
			printLinesNum = 0;

			printFont = propSFC.printFont;
		}

        /// <summary>
        /// Appends the generated code to the caller's string, so it can be chained with other
        /// Prepare methods that build up the same ref string. It also refreshes the outputCode and
        /// mr fields as a side effect of CodeGen.
        /// </summary>
        public void PrepareStCode(ref String outString)
        {
            CodeGen(tree, out outputCode, out mr);
            outString += outputCode;
        }
        
        public void PrintStCode()
		{
			CodeGen(tree, out outputCode, out mr);

			// RemoveEmptyEntries drops blank lines, so "a\n\nb" prints as two lines. A "\r" from
			// "\r\n" line ends stays on each line.
			printLines = outputCode.Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);
			// printLinesNum is the cursor that pd_PrintStCodePage advances across pages, so it
			// must be zero before each job.
			printLinesNum = 0;
			printFont = propSFC.printFont;
			PrintDocument pd = new PrintDocument();

			// pd_PrintStCodePage method will be called for each page to print
			pd.PrintPage += new PrintPageEventHandler(this.pd_PrintStCodePage);
			PrintDialog d = new PrintDialog();
			d.Document = pd;

			if (d.ShowDialog() == DialogResult.OK)
			{
                // Values 0 and 1 choose the orientation directly (1 is landscape). Any value of 2
                // or more falls back to the user setting, whose default of 0 means portrait.
                if (propSFC.printOrientation < 2)
                {
                    pd.DefaultPageSettings.Landscape = (propSFC.printOrientation > 0);
                }
                else
                {
                    int o = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.Orientation",0);
                    pd.DefaultPageSettings.Landscape = (o > 0);
                }
				pd.Print();
			}
		}

		private void pd_PrintStCodePage(object sender, PrintPageEventArgs e)
		{
			float x, y;
			x = e.MarginBounds.Left;
			y = e.MarginBounds.Top;
			float yPos = 0f;
			float linesPerPage = 0f;
			int iPage = 0;

			linesPerPage = e.MarginBounds.Height/printFont.GetHeight(e.Graphics);

			for (iPage = 0; iPage < linesPerPage && printLinesNum < printLines.Length; iPage++)
			{
				yPos = y + iPage * printFont.GetHeight(e.Graphics);
				e.Graphics.DrawString(printLines[printLinesNum++], printFont, Brushes.Black,
										x, yPos, new StringFormat());
			}

			// Setting HasMorePages makes PrintDocument call this handler again, and the persistent
			// printLinesNum lets the next page continue from the first undrawn line.
			if (printLinesNum < printLines.Length)
			{
				e.HasMorePages = true;
			}
			else
			{
				e.HasMorePages = false;
			}
		}

		/// <summary>
		/// Streams a text file page by page, reading lines from streamToPrint only as they are
		/// drawn.
		/// </summary>
		private void pd_PrintTextFilePage(object sender, PrintPageEventArgs e)
		{
			float x, y;
			x = e.MarginBounds.Left;
			y = e.MarginBounds.Top;
			float yPos = 0f;
			float linesPerPage = 0f;
			int iPage = 0;
			String printLine = null;

			linesPerPage = e.MarginBounds.Height / printFont.GetHeight(e.Graphics);

			// The page-full test comes before ReadLine, so no line is read and lost when a page is
			// already full; the next page picks it up.
			while (iPage < linesPerPage && (printLine = streamToPrint.ReadLine()) != null)
			{
				yPos = y + iPage * printFont.GetHeight(e.Graphics);
				e.Graphics.DrawString(printLine, printFont, Brushes.Black, x, yPos, new StringFormat());
				iPage++;
			}

			// If the page filled, printLine still holds the last line drawn and another page is
			// requested. A null from ReadLine means the file is exhausted.
			if (printLine != null)
			{
				e.HasMorePages = true;
			}
			else
			{
				e.HasMorePages = false;
			}
		}

		/// <summary>
		/// Prints a text file to the default printer in Arial 10 without showing a dialog. Print
		/// runs the PrintPage calls before it returns, so the stream stays open for every page and
		/// the inner finally closes it even if printing throws. Any error, such as a missing file,
		/// is shown in a message box. This overwrites the shared printFont field.
		/// </summary>
		public void PrintTextFile(string filePath)
		{
			try
			{
				streamToPrint = new StreamReader(filePath);
				try
				{
					printFont = new Font("Arial", 10);
					PrintDocument pd = new PrintDocument();
					pd.PrintPage += new PrintPageEventHandler(this.pd_PrintTextFilePage);
					pd.Print();
				}
				finally
				{
					streamToPrint.Close();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

        /// <summary>
        /// Checks that a printing template loads and that its Borders entries parse, returning
        /// false on any failure. Load errors are reported as a missing template and parse errors as
        /// a printing error. Both go through the MDI parent, and only when that parent implements
        /// ICPDevAppMainWindow.
        /// </summary>
        private bool readPrintingTemplate(String FileName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops the load from fetching external resources such as DTDs or
            // entities referenced by the file.
            xmlDoc.XmlResolver = null;

            try
            {
                xmlDoc.Load(FileName);
            }
            catch (Exception ex)
            {
                ICPDevAppMainWindow app = MdiParent as ICPDevAppMainWindow;
                if (app != null)
                    app.ReportMessage(new MessageNotifier(MessageNotifier.mnType.Error, String.Format(Resources.Strings.PrintingTemplateMissing, ex.Message)));
                return false;
            }

            try
            {
                // ".//Borders" finds the first Borders element at any depth below the document
                // node. With no such element the method returns false without reporting anything.
                XmlNode borderTag = xmlDoc.SelectSingleNode(".//Borders");
                if (borderTag == null)
                    return false;

                XmlNodeList borderNodes = borderTag.ChildNodes;
                for (int i = 0; i < borderNodes.Count; i++)
                {
                    // A child that is not an element, such as an XML comment, gives a null elm.
                    // The resulting exception lands in the catch below and returns false.
                    XmlElement elm = borderNodes[i] as XmlElement;
                    String orientation = elm.GetAttribute("Orientation");
                    // Boolean.Parse and int.Parse throw on missing attributes (GetAttribute
                    // returns "") and on malformed values, which sends control to the error report
                    // below.
                    Boolean isVisible = Boolean.Parse(elm.GetAttribute("Visible"));
                    int left = int.Parse(elm.GetAttribute("Left"));
                    int right = int.Parse(elm.GetAttribute("Right"));
                    int top = int.Parse(elm.GetAttribute("Top"));
                    int bottom = int.Parse(elm.GetAttribute("Bottom"));
                }
            }
            catch (Exception ex)
            {
                ICPDevAppMainWindow app = MdiParent as ICPDevAppMainWindow;
                if (app != null)
                    app.ReportMessage(new MessageNotifier(MessageNotifier.mnType.Error, String.Format(Resources.Strings.ErrorDuringPrinting, ex.Message)));
                
                return false;
            }

            return true;
        }

		private void timer1_Tick(object sender, EventArgs e)
		{
			// Repaints only in simulation mode, so the diagram shows changing runtime state on
			// each tick.
			if (Mode == DiagramModeEnum.Simulation) {
				pictureBox1.Refresh();
			}
		}

		/// <summary>
		/// Live zoom while typing. "150%" becomes "150 " and then 1.5, because float.Parse ignores
		/// the trailing space and uses the current culture's number format.
		/// </summary>
		private void toolStripComboBoxScale_TextChanged(object sender, EventArgs e)
		{
 			try {
             	gdScale = (float.Parse(toolStripComboBoxScale.Text.Replace('%', ' ')) / 100.0f);
			}
		 	catch {
				// An unparseable entry sets 0.1, which lies below the 0.25 floor, so the check
				// below skips the repaint.
				gdScale = 0.1f;
			}

		 	// Out-of-range values are still stored in gdScale, but the diagram is only repainted
		 	// for 25% to 500%. Clamping happens in the Validated handler.
		 	if ((gdScale >= 0.25) && (gdScale <= 5)) {
				pictureBox1.Refresh();		// zoom refresh 'on the fly'
			}
		}

		/// <summary>
		/// Final zoom when the box loses focus. An unparseable entry resets the box to "100%", and
		/// any parsed value is clamped into the range 0.25 to 5. For example, "800%" becomes 5,
		/// while the box keeps showing the typed text.
		/// </summary>
		private void toolStripComboBoxScale_Validated(object sender, EventArgs e)
		{
		 	try {
             	gdScale = (float.Parse(toolStripComboBoxScale.Text.Replace('%', ' ')) / 100.0f);
			}
		 	catch {
		 		toolStripComboBoxScale.Text = "100%";
		 		gdScale = 1.0f;
			}

		 	if (gdScale < 0.25){
				gdScale = 0.25f;
			}

		 	if (gdScale > 5){
		 		gdScale = 5f;
			}

		 	pictureBox1.Refresh();		// zoom refresh 'final'
		}

		/// <summary>
		/// Rebuilds the list from the grid: it clears the list, commits any cell still being edited
		/// so the typed value is included, then copies the four string columns with nulls turned
		/// into "". It returns the last Variable built, or a fresh empty one when the grid has only
		/// one row. A non-string cell value makes the string cast throw.
		/// </summary>
		Variable DataFromGridView(DataGridView dataGridView, List<Variable> var)
		{
			Variable v = new Variable();
			var.Clear();

			if (dataGridView.IsCurrentCellDirty) {
				dataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}

			// RowCount - 1 skips the grid's last row.
			for (int i = 0; i < dataGridView.RowCount - 1; i++) {
				v = new Variable();

				v.name = (string)dataGridView.Rows[i].Cells[0].Value;

				if (v.name == null) {
					v.name = "";
				}

				v.type = (string)dataGridView.Rows[i].Cells[1].Value;

				if (v.type == null) {
					v.type = "";
				}

				v.initVal = (string)dataGridView.Rows[i].Cells[2].Value;

				if (v.initVal == null) {
					v.initVal = "";
				}

				v.comment = (string)dataGridView.Rows[i].Cells[3].Value;

				if (v.comment == null) {
					v.comment = "";
				}

				var.Add(v);
			}
			return v;
		}

		/// <summary>
		/// Refreshes all six variable lists from their grids. Each call is independent, so their
		/// order does not matter.
		/// </summary>
		void VarFromGridView()
		{
			DataFromGridView(dataGridViewVar, var);
			DataFromGridView(dataGridViewVarInput, var_input);
			DataFromGridView(dataGridViewVarOutput, var_output);
			DataFromGridView(dataGridViewVarInOut, var_inout);
			DataFromGridView(dataGridViewVarConstant, var_const);
			DataFromGridView(dataGridViewVarRetain, var_retain);
		}

		/// <summary>
		/// Replaces extActions with new ExtAction objects built from the grid, sorts them by name
		/// and validates them. It returns -1 for no rows, 1 if any name is empty, 2 for a
		/// case-insensitive duplicate and 0 otherwise. Row Tags still reference the previous
		/// objects afterwards.
		/// </summary>
		int ActionsFromGridView()
		{
			ExtAction v;

			if (dataGridViewActions.IsCurrentCellDirty) {
				dataGridViewActions.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}

			extActions.Clear();

			for (int i = 0; i < dataGridViewActions.RowCount - 1; i++) {
				v = new ExtAction("");

				v.name = (string)dataGridViewActions.Rows[i].Cells[0].Value;
				if (v.name == null) {
					v.name = "";
				}

				v.lang = 0;

				v.comment = (string)dataGridViewActions.Rows[i].Cells[3].Value;
				if (v.comment == null) {
					v.comment = "";
				}

				v.code = (string)dataGridViewActions.Rows[i].Cells[4].Value;
				if (v.code == null) {
					v.code = "";
				}

                if (dataGridViewActions.Rows[i].Cells[5].Value != null)
                {
                    // The unboxing cast throws if column 5 holds anything but an int.
                    v.index = (int)dataGridViewActions.Rows[i].Cells[5].Value;
                }
                else
                {
                    // A row with no index gets its position, written back to the grid so later
                    // calls read the same value.
                    dataGridViewActions.Rows[i].Cells[5].Value = i;
                    v.index = i;
                }
				extActions.Add(v);
			}

			// Orders nulls before non-null names and compares two names with string.CompareTo,
			// which is culture-aware. Names are never null here because every null was replaced by
			// "" above.
			extActions.Sort((x, y) => ((x.name != null) || (y.name != null)) ? ((x.name != null) ? ((y.name != null) ? x.name.CompareTo(y.name) : 1) : -1) : 0);
			
			
			if(extActions.Count() > 0)
			{
				// An empty name sorts before any non-empty one, so index 0 is where it shows up
				// first. The loop still checks the later entries too.
				if (extActions[0].name == "") {
					return 1;
				}
					
				if (extActions.Count() > 1) {
					for (int i = 1; i < extActions.Count(); i++) {
						if (extActions[i].name == "") {
							return 1;
						}

						// check for ignore case action names duplication
						if (extActions[i].name.ToUpper() == extActions[i - 1].name.ToUpper()) {
							return 2;
						}
					}
				}
			}
			else
			{
				return -1;
			}
			

			return 0;
		}

		/// <summary>
		/// Syncs the grid into extActions in place instead of rebuilding, so existing objects and
		/// their other fields (lang, index, stepRefs) survive. extActions grows to the row count,
		/// an untagged row i is bound to extActions[i], and null cells are set to "" in the grid so
		/// the ToString calls cannot fail. It always returns 0.
		/// </summary>
		int ActionsFromGridView2()
		{
			if (dataGridViewActions.IsCurrentCellDirty) {
				dataGridViewActions.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}

			for (int i = 0; i < dataGridViewActions.RowCount - 1; i++) {
				if (i >= extActions.Count)
				{
					extActions.Add(new ExtAction(""));
				}

				if (dataGridViewActions.Rows[i].Tag == null) {
					dataGridViewActions.Rows[i].Tag = extActions[i];
				}

				ExtAction ejo = dataGridViewActions.Rows[i].Tag as ExtAction;

				if(dataGridViewActions.Rows[i].Cells[0].Value == null)
				{
					dataGridViewActions.Rows[i].Cells[0].Value = "";
				}
				ejo.name = dataGridViewActions.Rows[i].Cells[0].Value.ToString();

				if (dataGridViewActions.Rows[i].Cells[3].Value == null)
				{
					dataGridViewActions.Rows[i].Cells[3].Value = "";
				}
				ejo.comment = dataGridViewActions.Rows[i].Cells[3].Value.ToString();

				if (dataGridViewActions.Rows[i].Cells[4].Value == null)
				{
					dataGridViewActions.Rows[i].Cells[4].Value = "";
				}
				ejo.code = dataGridViewActions.Rows[i].Cells[4].Value.ToString();
			}

			return 0;
		}

		void dataGridViewVar_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			// Button2 (Cancel) is the default, so pressing Enter keeps the variable. Cancelling
			// sets e.Cancel so the grid keeps the row.
			DialogResult res = MessageBox.Show(String.Format(Resources.Strings.VariableWillBeDeleted, (string)dataGridViewVar.Rows[e.Row.Index].Cells[0].Value), Resources.Strings.DeleteAction, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			
			if (res == DialogResult.Cancel) {
				e.Cancel = true;
			}
		}

		void dataGridViewVarInput_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			DialogResult res = MessageBox.Show(String.Format(Resources.Strings.VariableWillBeDeleted, (string)dataGridViewVarInput.Rows[e.Row.Index].Cells[0].Value), Resources.Strings.DeleteAction, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			
			if (res == DialogResult.Cancel) {
				e.Cancel = true;
			}
		}

		void dataGridViewVarOutput_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			DialogResult res = MessageBox.Show(String.Format(Resources.Strings.VariableWillBeDeleted, (string)dataGridViewVarOutput.Rows[e.Row.Index].Cells[0].Value), Resources.Strings.DeleteAction, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			
			if (res == DialogResult.Cancel) {
				e.Cancel = true;
			}
		}

		void dataGridViewVarInOut_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			DialogResult res = MessageBox.Show(String.Format(Resources.Strings.VariableWillBeDeleted, (string)dataGridViewVarInOut.Rows[e.Row.Index].Cells[0].Value), Resources.Strings.DeleteAction, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			
			if (res == DialogResult.Cancel) {
				e.Cancel = true;
			}
		}

		void dataGridViewVarConstant_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			DialogResult res = MessageBox.Show(String.Format(Resources.Strings.VariableWillBeDeleted, (string)dataGridViewVarConstant.Rows[e.Row.Index].Cells[0].Value), Resources.Strings.DeleteAction, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			
			if (res == DialogResult.Cancel) {
				e.Cancel = true;
			}
		}

		void dataGridViewVarRetain_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			DialogResult res = MessageBox.Show(String.Format(Resources.Strings.VariableWillBeDeleted, (string)dataGridViewVarRetain.Rows[e.Row.Index].Cells[0].Value), Resources.Strings.DeleteAction, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			
			if (res == DialogResult.Cancel) {
				e.Cancel = true;
			}
		}

		void dataGridViewActions_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
		}

		/// <summary>
		/// After the user confirms, the handler finds the ExtAction at the row's position and
		/// offers to unlink it from each step in its stepRefs. It then removes the action from
		/// extActions and repaints. For the new-row placeholder, the index is shifted down by one
		/// to reach the last real action. Positions at or beyond extActions.Count delete the grid
		/// row only.
		/// </summary>
		void dataGridViewActions_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			DialogResult res = MessageBox.Show(String.Format(Resources.Strings.ActionWillBeDeleted, (string)dataGridViewActions.Rows[e.Row.Index].Cells[0].Value), "Delete action", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

			if (res == DialogResult.Cancel) {
				e.Cancel = true;
			} else {
				int i = e.Row.Index;
				if (e.Row.IsNewRow)
				{
					i--;
				}
				if (i < extActions.Count)
				{
					ExtAction act = extActions[i];
					List<Step> steps = act.stepRefs;
					for (int a = 0; a < steps.Count; a++)
					{
						res = MessageBox.Show(this, String.Format(Resources.Strings.DeleteAssociationWithStep, steps[a].name), Resources.Strings.DeleteAssociation, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
						if(res == DialogResult.OK)
						{
							int s = 0;
							// The index advances only when nothing was removed, so two adjacent
							// entries with the same name are both removed rather than the second
							// being skipped.
							while (s < steps[a].actions.Count)
							{
								if(steps[a].actions[s].name == act.name)
								{
									steps[a].actions.RemoveAt(s);
								}
								else
								{
									s++;
								}
							}
						}
					}
					extActions.RemoveAt(i);
					pictureBox1.Refresh();
				}
			}
		}
		
		/// <summary>
		/// Opens the ST code editor for an action row when the clicked column's index equals that
		/// of column 2 of dataGridViewVar, ignoring header clicks (RowIndex -1). Clicking the
		/// new-row placeholder first creates an ExtAction named "Action", appends it and tags the
		/// row with it. Only cell 4 receives the edited code, so the ExtAction picks it up later
		/// through ActionsFromGridView or ActionsFromGridView2.
		/// </summary>
		void dataGridViewActions_CellClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex == dataGridViewVar.Columns[2].Index && e.RowIndex >= 0) {
				if (dataGridViewActions.Rows[e.RowIndex].IsNewRow) {
					ExtAction extAct = new ExtAction("Action");

					extActions.Add(extAct);
					
		            dataGridViewActions.Rows.Add();			
					dataGridViewActions.Rows[e.RowIndex].Tag = extActions[extActions.Count - 1];

					dataGridViewActions.Rows[e.RowIndex].Cells[0].Value = "Action";
					dataGridViewActions.Rows[e.RowIndex].Cells[3].Value = "";	//comment
					dataGridViewActions.Rows[e.RowIndex].Cells[4].Value = "";	//code

				}

				if ((string)dataGridViewActions.Rows[e.RowIndex].Cells[1].Value == null) {
			        dataGridViewActions.Rows[e.RowIndex].Cells[1].Value = "ST";
				}

				DialogResult frm2;
				using (PelleRa.TreeItems.CPD_AnySTForm propertiesForm = new PelleRa.TreeItems.CPD_AnySTForm()) {
					string idTxt = (string)dataGridViewActions.Rows[e.RowIndex].Cells[0].Value;
					propertiesForm.STCodeDeclare.ReadOnly = 0;
					propertiesForm.STCodeDeclare.ShowText = (string)dataGridViewActions.Rows[e.RowIndex].Cells[4].Value;

					propertiesForm.Item = new PelleRa.STComp04.STProgram();
					
					// idTxt is captured by the handler, so the editor caption shows the action
					// name once the dialog appears.
					propertiesForm.Shown += delegate(object block_sender, EventArgs block_args) {
						((PelleRa.TreeItems.CPD_AnySTForm)block_sender).Text = idTxt;
					};
					
					frm2 = propertiesForm.ShowDialog();
					
					if (frm2 == DialogResult.OK) {
						dataGridViewActions.Rows[e.RowIndex].Cells[4].Value = propertiesForm.STCodeDeclare.ShowText;
						if (dataGridViewActions.Rows[e.RowIndex].Cells[4].Value == null) {
							dataGridViewActions.Rows[e.RowIndex].Cells[4].Value = "";
						}
					}
				}
			}
		}

		/// <summary>
		/// Same flow as the cell-click handler, but a double-click on any column of a data row
		/// opens the editor.
		/// </summary>
		void dataGridViewActions_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex >= 0) {
				if (dataGridViewActions.Rows[e.RowIndex].IsNewRow) {
					ExtAction extAct = new ExtAction("Action");

					extActions.Add(extAct);
					
		            dataGridViewActions.Rows.Add();			
					dataGridViewActions.Rows[e.RowIndex].Tag = extActions[extActions.Count - 1];

					dataGridViewActions.Rows[e.RowIndex].Cells[0].Value = "Action";
					dataGridViewActions.Rows[e.RowIndex].Cells[3].Value = "";	//comment
					dataGridViewActions.Rows[e.RowIndex].Cells[4].Value = "";	//code

				}

				if ((string)dataGridViewActions.Rows[e.RowIndex].Cells[1].Value == null) {
			        dataGridViewActions.Rows[e.RowIndex].Cells[1].Value = "ST";
				}

				DialogResult frm2;
				using (PelleRa.TreeItems.CPD_AnySTForm propertiesForm = new PelleRa.TreeItems.CPD_AnySTForm()) {
					string idTxt = (string)dataGridViewActions.Rows[e.RowIndex].Cells[0].Value;
					propertiesForm.STCodeDeclare.ReadOnly = 0;
					propertiesForm.STCodeDeclare.ShowText = (string)dataGridViewActions.Rows[e.RowIndex].Cells[4].Value;

					propertiesForm.Item = new PelleRa.STComp04.STProgram();
					
					propertiesForm.Shown += delegate(object block_sender, EventArgs block_args) {
						((PelleRa.TreeItems.CPD_AnySTForm)block_sender).Text = idTxt;
					};
					
					frm2 = propertiesForm.ShowDialog();
					
					if (frm2 == DialogResult.OK) {
						dataGridViewActions.Rows[e.RowIndex].Cells[4].Value = propertiesForm.STCodeDeclare.ShowText;
						if (dataGridViewActions.Rows[e.RowIndex].Cells[4].Value == null) {
							dataGridViewActions.Rows[e.RowIndex].Cells[4].Value = "";
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Validates an edited action name in column 0 of an existing row, and cancelling keeps the
		/// user in the cell. The trimmed, upper-cased text must equal the first rgxValidName match
		/// in full. It also must not be empty and must not equal any other row's name ignoring
		/// case. When all checks pass, the name is copied into the ExtAction tied to the cell's
		/// Tag, falling back to extActions at the same row index.
		/// </summary>
		void dataGridViewActions_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			if ((dataGridViewActions.CurrentCell.ColumnIndex == 0) && (!dataGridViewActions.CurrentRow.IsNewRow)) {
		        string cln = dataGridViewActions.CurrentCell.EditedFormattedValue.ToString().Trim().ToUpper();
		        // Match(...).ToString() gives the matched text, or "" when nothing matches, so any
		        // character outside the pattern makes the two strings differ.
		        string cln_match = rgxValidName.Match(cln).ToString();

		        if (cln != cln_match) {
		         	MessageBox.Show(Resources.Strings.ActionNameInvalidCharacter, Resources.Strings.ActionName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
		         	e.Cancel = true;
		        }
		        else {
		            string empty = dataGridViewActions.CurrentCell.EditedFormattedValue.ToString().Trim();
		
		            if (empty == "") {
		            	MessageBox.Show(Resources.Strings.ActionNameEmpty, Resources.Strings.ActionName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
		              	e.Cancel = true;
		            }
		            else {
		                // check duplication
		                for (int i = 0; i < dataGridViewActions.RowCount - 1; i++) {
		                    if (i != dataGridViewActions.CurrentCell.RowIndex) {
		                        // This comparison uses the untrimmed edited text, while the
		                        // earlier checks used the trimmed text.
		                        if (dataGridViewActions.CurrentCell.EditedFormattedValue.ToString().ToUpper() == Convert.ToString(dataGridViewActions.Rows[i].Cells[0].Value).ToUpper()) {
		                          	MessageBox.Show(String.Format(Resources.Strings.ActionExists, dataGridViewActions.CurrentCell.EditedFormattedValue.ToString()), "Rename action", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
		                          	e.Cancel = true;
		                        }
		                    }
						}	// for
						if (!e.Cancel) {
							if (dataGridViewActions.CurrentCell.Tag == null) {
								dataGridViewActions.CurrentCell.Tag = extActions[dataGridViewActions.CurrentCell.RowIndex];
							}

							ExtAction aka = dataGridViewActions.CurrentCell.Tag as ExtAction;

		                  	aka.name = dataGridViewActions.CurrentCell.EditedFormattedValue.ToString();
						}
					}
		        }
		    }
		}
		
		/// <summary>
		/// When the user adds a row beyond the end of extActions, the handler creates a matching
		/// ExtAction from the row's cells (nulls become "") and tags the row with it. The index
		/// defaults to the row position, as in ActionsFromGridView.
		/// </summary>
		void dataGridViewActions_UserAddedRow(object sender, DataGridViewRowEventArgs e)
		{
		    int trg_idx = dataGridViewActions.CurrentCell.RowIndex;
		
			if (trg_idx >= extActions.Count)
			{
				ExtAction v = new ExtAction("");

				v.name = (string)dataGridViewActions.Rows[trg_idx].Cells[0].Value;
				if (v.name == null) {
					v.name = "";
				}

				v.lang = 0;

				v.comment = (string)dataGridViewActions.Rows[trg_idx].Cells[3].Value;
				if (v.comment == null) {
					v.comment = "";
				}

				v.code = (string)dataGridViewActions.Rows[trg_idx].Cells[4].Value;
				if (v.code == null) {
					v.code = "";
				}

				if (dataGridViewActions.Rows[trg_idx].Cells[5].Value != null)
				{
					v.index = (int)dataGridViewActions.Rows[trg_idx].Cells[5].Value;
				}
				else
				{
					dataGridViewActions.Rows[trg_idx].Cells[5].Value = trg_idx;
					v.index = trg_idx;
				}

				extActions.Add(v);
				dataGridViewActions.Rows[trg_idx].Tag = extActions[extActions.Count - 1];
			}
		}

		void dataGridViewActions_BindSteps(SimpleTreeNode<Item> Node)
		{
			List<SimpleTreeNode<Item>> Steplist = new List<SimpleTreeNode<Item>>();

			Node.TreeNodesToLinear(Steplist);
		}

		void FormDidShown(object sender, EventArgs e)
		{
			// we want the new form to have focus from the beginning. At this trick the
			// forms handling of the active control will be correctly initialized.
			
			this.ActiveControl = pictureBox1;
			pictureBox1.Focus();
		}

		void FormSFC_Deactivate(object sender, EventArgs e)
		{
			// Leaving the form, for example by switching to another MDI child, ends execution
			// mode.
			ExitExecutionMode();
		}
		
		void toolStripButtonRenum_Click(object sender, EventArgs e)
		{
			SfcRenumeration();
		}

		/// <summary>
		/// Regex callback for plain step names in jump targets. The upper-cased match is compared
		/// with each step's current name, also upper-cased. On a hit it returns StepPrefix plus
		/// that step's stepNum. For example, with prefix "S" and a step named "S5" with stepNum 2,
		/// "s5" becomes "S2". With no hit it returns the match upper-cased.
		/// </summary>
		public String NameEvaluator0(Match m)
		{
			string entrada = m.ToString().ToUpper();
			string comp = "";
			for(int i = 0; i < StepsFlatlist.Count; i++)
			{
				comp = string.Format("{0}", StepsFlatlist[i].Data.name.ToUpper());
				if(comp == entrada)
				{
					return string.Format("{0}{1}", propPOU.StepPrefix, StepsFlatlist[i].Data.step.stepNum.ToString());
				}
			}
			return entrada;
		}

		/// <summary>
		/// Same lookup for references that end in a dot, as in "S5." followed by a member; "S5."
		/// becomes "S2." under the example above. With no hit the original match is returned
		/// unchanged, case included.
		/// </summary>
		public String NameEvaluator1(Match m)
		{
			string entrada = m.ToString().ToUpper();
			string comp = "";
			for(int i = 0; i < StepsFlatlist.Count; i++)
			{
				comp = string.Format("{0}.", StepsFlatlist[i].Data.name.ToUpper());
				if(comp == entrada)
				{
					return string.Format("{0}{1}.", propPOU.StepPrefix, StepsFlatlist[i].Data.step.stepNum.ToString());
				}
			}
			return m.ToString();
		}

		/// <summary>
		/// After confirmation, the counters are zeroed and the flat lists rebuilt by walking the
		/// tree. Grid edits are pulled into extActions in place, then step references are rewritten
		/// in action code, transition expressions and jump targets. The steps themselves are
		/// renamed last, because the evaluators look up each step by its old name in StepsFlatlist.
		/// Repaint and undo capture run even when the user cancels.
		/// </summary>
		public void SfcRenumeration()
		{
			DialogResult choice = MessageBox.Show(this, String.Format(Resources.Strings.RenumberingMayChangeNames), Resources.Strings.SFCeditor, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

			if (choice == DialogResult.OK)
			{
				stepNum = 0;
				tranNum = 0;
				jumpNum = 0;

				StepsFlatlist.Clear();
				TransFlatlist.Clear();
				JumpsFlatlist.Clear();

				NodesFlatList(tree, StepsFlatlist, TransFlatlist, JumpsFlatlist);

		  		ActionsFromGridView2();

				// StepPrefix is inserted into the pattern unescaped. With prefix "S", the patterns
				// are "S\d+" and "S\d+\.". A step whose old name does not have this form, such as
				// "Init", is renamed below, but references to it are left as they are.
				string steprematch = propPOU.StepPrefix + "\\d+";
				string steprematch2 = propPOU.StepPrefix + "\\d+\\.";
				int i;

				for(i = 0; i < extActions.Count; i++)
				{
					// In action code and transitions, only dotted references like "S5." are
					// rewritten. A bare "S5" there is left unchanged.
					string newCode = Regex.Replace(extActions[i].code, steprematch2, new MatchEvaluator(NameEvaluator1), RegexOptions.IgnoreCase);
					extActions[i].code = newCode;
				}

				// Pushes the rewritten code back into the grid, since the grid is what
				// ActionsFromGridView reads from later.
				actionsToGridView(false);

				for (i = 0; i < TransFlatlist.Count; i++)
				{
		            string newTrans = Regex.Replace(TransFlatlist[i].Data.tran.expr, steprematch2, new MatchEvaluator(NameEvaluator1), RegexOptions.IgnoreCase);
					TransFlatlist[i].Data.tran.expr = newTrans;
				}

				for(i = 0; i < JumpsFlatlist.Count; i++)
				{
					// Jump targets hold bare step names, so the undotted pattern and
					// NameEvaluator0 are used here.
					string newJump = Regex.Replace(JumpsFlatlist[i].Data.jump.nextStep, steprematch, new MatchEvaluator(NameEvaluator0), RegexOptions.IgnoreCase);
					JumpsFlatlist[i].Data.jump.nextStep = newJump;
				}

				for(i = 0; i < StepsFlatlist.Count; i++)
				{
					// Each step's name becomes StepPrefix plus its stepNum and is written both to
					// the step and to the node data, so both names agree.
					string newStep = string.Format("{0}{1}", propPOU.StepPrefix, StepsFlatlist[i].Data.step.stepNum.ToString());
					StepsFlatlist[i].Data.step.name = newStep;
					StepsFlatlist[i].Data.name = newStep;
				}
			}

			pictureBox1.Refresh();
			
			AddToUndo();
		}
	}
}
