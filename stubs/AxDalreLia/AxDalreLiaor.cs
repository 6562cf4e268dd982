// Stands in for the outside ActiveX editor control (AxHost over COM class e920f4e8-4fb9-4355-aa0f-21c64f5384d5): there is no COM under Mono.
namespace AxDalreLia
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    /// <summary>
    /// A multi-line text box with the members the ST editors use. Lines and columns (XCoord,
    /// YCoord and the event indexes) count from 1, TextCursorIndex is an index into ShowText.
    /// Keys: Ctrl+Space raises OnShowCtx and lists what the handler returns, F1 raises
    /// OnContextHelp, Ctrl+F opens the find/replace window. A right-click opens the menu of the
    /// window it is in. Undo_Clip/Redo_Clip step through the text as edited since ShowText was set.
    /// </summary>
    public class AxDalreLiaor : TextBox, ISupportInitialize
    {
        private Dictionary<int, Point> bookMarks = new Dictionary<int, Point>();
        private Form popup, findDlg;
        private ListBox list;
        private TextBox findText, replaceText;
        private string[] inserts;
        // 0: no list, 1: prime list (OnShowCtx), 2: second list (SecondProposalExecute)
        private int shown;
        private bool primeCancelled, hint, restoring;
        private Stack<string> undo = new Stack<string>(), redo = new Stack<string>();
        private string last = string.Empty;

        public event IDalreLiaorEvents_OnShowCtxEventHandler OnShowCtx;
        public event IDalreLiaorEvents_OnContextHelpEventHandler OnContextHelp;
        public event IDalreLiaorEvents_OnEditorMouseCursorEventHandler OnEditorMouseCursor;
        public event IDalreLiaorEvents_OnEditorKeyDownEventHandler OnEditorKeyDown;
        public event EventHandler OnSecondClose;

        public AxDalreLiaor()
        {
            Multiline = AcceptsTab = AcceptsReturn = true;
            WordWrap = HideSelection = false;
            ScrollBars = ScrollBars.Both;
            MaxLength = int.MaxValue;
        }

        /// <summary>
        /// The setter ignores the state it is given, unlike AxHost, whose OcxState setter applies
        /// the saved settings to the ActiveX control; here only the properties of this class and of
        /// TextBox carry any settings.
        /// </summary>
        public AxHost.State OcxState { set { } }
        public int ProposalOptions { get; set; }
        public string ProposalColumns { get; set; }
        public string SecondPoprosalColumns { get; set; }
        public int PrimeProposalWidth { get; set; } = 260;
        public int SecondProposalWidth { get; set; } = 260;
        public int PrimeTimerInterval { get; set; }
        public string SecondShortCutKey { get; set; }
        public string HighlightSet { get; set; }
        public Color CurrentLineColor { get; set; }
        public int ParentEditorWindowHandle { get; set; }
        public DalreLia.TxSTSyntaxOptions DisplaySTSyntaxOptions { get; set; }
        public string EditorOptions { get; set; }
        public int EmuTabSize { get; set; } = 4;
        public int ModifiedFlag { get; set; }

        /// <summary>
        /// "Name",height,charset; a negative height is in pixels.
        /// </summary>
        public string HighlightFontString
        {
            set
            {
                string[] f = CommaText(value);
                int h;
                if (f.Length > 1 && int.TryParse(f[1], out h) && h != 0) Font = new Font(f[0], Math.Abs(h), h < 0 ? GraphicsUnit.Pixel : GraphicsUnit.Point);
            }
        }

        /// <summary>
        /// Setting the text keeps the modified flag as it was; edits set it.
        /// </summary>
        public string ShowText
        {
            get { return Text; }
            set { int m = ModifiedFlag; Text = value; ModifiedFlag = m; undo.Clear(); redo.Clear(); }
        }

        public new int ReadOnly
        {
            get { return base.ReadOnly ? 1 : 0; }
            set { base.ReadOnly = value != 0; }
        }

        public int TextCursorIndex
        {
            get { return SelectionStart; }
            set { Select(value, 0); ScrollToCaret(); }
        }

        public int XCoord
        {
            get { return XY(SelectionStart).X; }
            set { MoveTo(value, YCoord); }
        }

        public int YCoord
        {
            get { return XY(SelectionStart).Y; }
            set { MoveTo(XCoord, value); }
        }

        /// <summary>
        /// The identifier around the cursor; setting it replaces that identifier.
        /// </summary>
        public string Current_Word
        {
            get { int s, e; WordBounds(out s, out e); return Text.Substring(s, e - s); }
            set { int s, e; WordBounds(out s, out e); Select(s, e - s); SelectedText = value; }
        }

        public void InsertAtCursor(string tekst)
        {
            SelectedText = tekst;
            ScrollToCaret();
        }

        public void SetBookMark(int bookMark, int x, int y)
        {
            bookMarks[bookMark] = new Point(x, y);
        }

        public int GetBookMark(int bookMark, ref int x, ref int y)
        {
            Point p;
            if (!bookMarks.TryGetValue(bookMark, out p)) return 0;
            x = p.X;
            y = p.Y;
            return 1;
        }

        /// <summary>
        /// Shows and fills the second list; choosing an entry puts the matching completeList entry
        /// in place of the word at the cursor (a free hint inserts nothing).
        /// </summary>
        public void SecondProposalExecute(string displayList, string completeList, DalreLia.TxProposalType proposalType, int proposalPosX, int proposalPosY)
        {
            ShowProposal(displayList, completeList, 2, SecondProposalWidth, proposalType == DalreLia.TxProposalType.ptFreeHint);
        }

        public void SecondProposalCancel()
        {
            if (shown == 2) CloseProposal(false);
        }

        public void PrimeProposalCancel()
        {
            primeCancelled = true;
            if (shown == 1) CloseProposal(false);
        }

        /// <summary>
        /// newVisible 0 hides the find/replace window, 1 shows it, 2 closes the second list;
        /// outResult tells whether the find/replace window is visible.
        /// </summary>
        public void InternalFindReplaceDlg(int newVisible, string initFind, string initReplace, out int outResult)
        {
            if (newVisible == 2) SecondProposalCancel();
            else if (newVisible == 0 && findDlg != null) findDlg.Hide();
            else if (newVisible == 1)
            {
                if (findDlg == null || findDlg.IsDisposed)
                {
                    findDlg = new Form { Text = "Find / Replace", FormBorderStyle = FormBorderStyle.FixedToolWindow, ShowInTaskbar = false, ClientSize = new Size(420, 64) };
                    AddTo(findDlg, new Label { Text = "Find:" }, 6, 8, 60, null);
                    findText = (TextBox)AddTo(findDlg, new TextBox(), 70, 6, 180, null);
                    findDlg.AcceptButton = (Button)AddTo(findDlg, new Button { Text = "Find next" }, 256, 4, 76, (s, e) => FindNext());
                    AddTo(findDlg, new Label { Text = "Replace:" }, 6, 37, 60, null);
                    replaceText = (TextBox)AddTo(findDlg, new TextBox(), 70, 35, 180, null);
                    AddTo(findDlg, new Button { Text = "Replace" }, 256, 33, 76, (s, e) => Replace(false));
                    AddTo(findDlg, new Button { Text = "Replace all" }, 338, 33, 76, (s, e) => Replace(true));
                }
                if (!string.IsNullOrEmpty(initFind)) findText.Text = initFind;
                if (!string.IsNullOrEmpty(initReplace)) replaceText.Text = initReplace;
                findDlg.Owner = TopLevelControl as Form;
                findDlg.Show();
                findDlg.Activate();
            }
            outResult = findDlg != null && !findDlg.IsDisposed && findDlg.Visible ? 1 : 0;
        }

        public void Undo_Clip()
        {
            Restore(undo, redo);
        }

        public void Redo_Clip()
        {
            Restore(redo, undo);
        }

        public void SelectAll_Clip()
        {
            SelectAll();
        }

        void ISupportInitialize.BeginInit() { }

        void ISupportInitialize.EndInit() { }

        protected override void OnTextChanged(EventArgs e)
        {
            ModifiedFlag = 1;
            if (!restoring) { undo.Push(last); redo.Clear(); }
            last = Text;
            base.OnTextChanged(e);
        }

        /// <summary>
        /// The right-click (WM_CONTEXTMENU) is left to the window: the menu of the nearest container
        /// that has one opens, not the text box's own.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg != 0x7B) { base.WndProc(ref m); return; }
            for (Control c = Parent; c != null; c = c.Parent)
                if (c.ContextMenuStrip != null) { c.ContextMenuStrip.Show(Cursor.Position); break; }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return (keyData & Keys.KeyCode) == Keys.Tab || base.IsInputKey(keyData);
        }

        /// <summary>
        /// OnEditorKeyDown comes first (shiftState: 1 Shift, 2 Alt, 4 Ctrl); a handler that sets
        /// key to 0 or moves the focus away takes the key.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            IDalreLiaorEvents_OnEditorKeyDownEvent k = new IDalreLiaorEvents_OnEditorKeyDownEvent((short)e.KeyCode, (e.Shift ? 1 : 0) | (e.Alt ? 2 : 0) | (e.Control ? 4 : 0));
            if (OnEditorKeyDown != null) OnEditorKeyDown(this, k);
            int r;
            if (k.key == 0 || !Focused) e.SuppressKeyPress = true;
            else if (e.KeyData == Keys.F1 && OnContextHelp != null) OnContextHelp(this, new IDalreLiaorEvents_OnContextHelpEvent(Current_Word, LineText(YCoord), XCoord));
            else if (e.KeyData == (Keys.Control | Keys.F)) InternalFindReplaceDlg(1, SelectedText, null, out r);
            else if (base.ReadOnly) { }
            else if (e.KeyData == (Keys.Control | Keys.Space))
            {
                e.SuppressKeyPress = true;
                IDalreLiaorEvents_OnShowCtxEvent c = new IDalreLiaorEvents_OnShowCtxEvent(LineText(YCoord), XCoord, Current_Word);
                primeCancelled = false;
                if (OnShowCtx != null) OnShowCtx(this, c);
                if (!primeCancelled) ShowProposal(c.displayList, c.completeList, 1, PrimeProposalWidth, false);
            }
            else if (e.KeyData == Keys.Tab && HasOption(DalreLia.TxEditorOptions.eoTabsToSpaces))
            {
                e.SuppressKeyPress = true;
                int t = Math.Max(EmuTabSize, 1);
                SelectedText = new string(' ', t - (XCoord - 1) % t);
            }
            else if (e.KeyData == Keys.Enter && HasOption(DalreLia.TxEditorOptions.eoAutoIndent))
            {
                e.SuppressKeyPress = true;
                SelectedText = "\r\n" + Regex.Match(LineText(YCoord), @"^[ \t]*").Value;
                ScrollToCaret();
            }
            base.OnKeyDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (OnEditorMouseCursor != null && TextLength > 0)
            {
                // Mono's GetCharIndexFromPosition leaves out the pixels scrolled, which its (internal) scroll bars hold
                Point at = e.Location;
                foreach (string name in new[] { "UIAHScrollBar", "UIAVScrollBar" })
                {
                    System.Reflection.PropertyInfo bar = typeof(TextBoxBase).GetProperty(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    ScrollBar s = bar != null ? bar.GetValue(this, null) as ScrollBar : null;
                    if (s != null) at.Offset(s is HScrollBar ? s.Value : 0, s is VScrollBar ? s.Value : 0);
                }
                Point p = XY(GetCharIndexFromPosition(at));
                OnEditorMouseCursor(this, new IDalreLiaorEvents_OnEditorMouseCursorEvent(p.X, p.Y, 0));
            }
            base.OnMouseMove(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && popup != null) popup.Dispose();
            if (disposing && findDlg != null) findDlg.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Puts back the text on top of from (the current text goes on to), the cursor where they
        /// start to differ.
        /// </summary>
        private void Restore(Stack<string> from, Stack<string> to)
        {
            if (from.Count == 0 || base.ReadOnly) return;
            string t = from.Pop(), was = Text;
            int i = 0;
            while (i < t.Length && i < was.Length && t[i] == was[i]) i++;
            to.Push(was);
            restoring = true;
            Text = t;
            restoring = false;
            Select(i, 0);
            ScrollToCaret();
        }

        private bool HasOption(DalreLia.TxEditorOptions option)
        {
            return Array.IndexOf(CommaText(EditorOptions), option.ToString()) >= 0;
        }

        /// <summary>
        /// Column and line of a text index, from the text itself (Mono counts lines from 1 in
        /// GetLineFromCharIndex).
        /// </summary>
        private Point XY(int index)
        {
            string b = Text.Substring(0, index);
            return new Point(b.Length - b.LastIndexOf('\n'), b.Split('\n').Length);
        }

        /// <summary>
        /// Text index where line y starts; past the end, the last line.
        /// </summary>
        private int LineStart(int y)
        {
            string t = Text;
            int s = 0;
            for (; y > 1 && t.IndexOf('\n', s) >= 0; y--) s = t.IndexOf('\n', s) + 1;
            return s;
        }

        private string LineText(int y)
        {
            string t = Text;
            int s = LineStart(y), e = t.IndexOfAny(new[] { '\r', '\n' }, s);
            return t.Substring(s, (e < 0 ? t.Length : e) - s);
        }

        private void MoveTo(int x, int y)
        {
            Select(LineStart(y) + Math.Max(0, Math.Min(x - 1, LineText(y).Length)), 0);
            ScrollToCaret();
        }

        private void WordBounds(out int s, out int e)
        {
            string t = Text;
            s = e = SelectionStart;
            while (s > 0 && (char.IsLetterOrDigit(t[s - 1]) || t[s - 1] == '_')) s--;
            while (e < t.Length && (char.IsLetterOrDigit(t[e]) || t[e] == '_')) e++;
        }

        /// <summary>
        /// Splits a comma text: entries with a space, comma or quote are quoted, quotes doubled.
        /// </summary>
        private static string[] CommaText(string s)
        {
            List<string> r = new List<string>();
            if (!string.IsNullOrEmpty(s))
                foreach (Match m in Regex.Matches("," + s, ",(\"(?:[^\"]|\"\")*\"(?=,|$)|[^,]*)"))
                    r.Add(m.Groups[1].Value.StartsWith("\"") ? m.Groups[1].Value.Substring(1, m.Groups[1].Length - 2).Replace("\"\"", "\"") : m.Groups[1].Value);
            return r.ToArray();
        }

        /// <summary>
        /// Lists displayList (its \color, \style markup dropped, \column as a tab) under the cursor.
        /// </summary>
        private void ShowProposal(string displayList, string completeList, int which, int width, bool isHint)
        {
            CloseProposal(false);
            hint = isHint;
            if (popup == null)
            {
                list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
                popup = new Form { FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual };
                popup.Controls.Add(list);
                list.DoubleClick += (s, e) => { CloseProposal(true); Focus(); };
                list.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape) { CloseProposal(e.KeyCode == Keys.Enter); Focus(); } };
                popup.Deactivate += (s, e) => CloseProposal(false);
            }
            inserts = CommaText(completeList);
            list.Items.Clear();
            foreach (string d in CommaText(displayList)) list.Items.Add(Regex.Replace(d.Replace("\\column{}", "\t"), @"\\\w+\{[^}]*\}", string.Empty));
            if (list.Items.Count == 0) return;
            string w = Current_Word;
            list.SelectedIndex = Math.Min(list.Items.Count - 1, Math.Max(0, Array.FindIndex(inserts, i => i.StartsWith(w, StringComparison.OrdinalIgnoreCase))));
            Point p = PointToScreen(GetPositionFromCharIndex(Math.Max(0, SelectionStart - 1)));
            popup.Bounds = new Rectangle(p.X, p.Y + FontHeight, Math.Max(width, 100), Math.Min(list.Items.Count, 10) * list.ItemHeight + 4);
            shown = which;
            popup.Owner = TopLevelControl as Form;
            popup.Show();
            list.Focus();
        }

        private void CloseProposal(bool accept)
        {
            int was = shown;
            if (was == 0) return;
            shown = 0;
            popup.Hide();
            if (accept && !hint && !base.ReadOnly && list.SelectedIndex >= 0 && list.SelectedIndex < inserts.Length) Current_Word = inserts[list.SelectedIndex];
            if (was == 2 && OnSecondClose != null) OnSecondClose(this, EventArgs.Empty);
        }

        private void FindNext()
        {
            string f = findText.Text;
            int i = f.Length == 0 ? -1 : Text.IndexOf(f, SelectionStart + SelectionLength, StringComparison.CurrentCultureIgnoreCase);
            if (i < 0 && f.Length > 0) i = Text.IndexOf(f, StringComparison.CurrentCultureIgnoreCase);
            if (i >= 0) { Select(i, f.Length); ScrollToCaret(); }
        }

        private void Replace(bool all)
        {
            if (base.ReadOnly || findText.Text.Length == 0) return;
            if (all)
            {
                string t = Regex.Replace(Text, Regex.Escape(findText.Text), replaceText.Text.Replace("$", "$$"), RegexOptions.IgnoreCase);
                SelectAll();
                SelectedText = t;
            }
            else
            {
                if (string.Equals(SelectedText, findText.Text, StringComparison.CurrentCultureIgnoreCase)) SelectedText = replaceText.Text;
                FindNext();
            }
        }

        private static Control AddTo(Form f, Control c, int x, int y, int w, EventHandler click)
        {
            c.Bounds = new Rectangle(x, y, w, 23);
            if (click != null) c.Click += click;
            f.Controls.Add(c);
            return c;
        }
    }
}
