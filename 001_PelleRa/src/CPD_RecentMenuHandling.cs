/*
 * Keeps a most-recent-first list of opened file names and mirrors it as a submenu of numbered
 * items inside a host ToolStripMenuItem. RegisterFileMenu and clicks on submenu items reorder the
 * MenuEntry list, and UpdateMenuOrder then renumbers the entries and matches submenu items to them
 * by position. It also inserts or removes the submenu as the list fills or empties. InstallAtMenu
 * gives the host menu and index; nothing is inserted while the list is empty. The list is saved
 * and loaded as a comma-separated string: a count, then a name and tick pair per entry.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using System.Windows.Forms;

namespace PelleRa
{
    /// <summary>
    /// One recent file: its name, last open time, current position in the list and the menu item
    /// showing it.
    /// </summary>
    public class MenuEntry
    {
        /// <summary>
        /// Placeholder 0 is the file name, 1 the long date and 2 the long time of LastOpen.
        /// </summary>
        public static string FormatHintString = "File: \"{0}\" last opened: {1} {2}";

        public DateTime LastOpen;
        public string FileName;

        /// <summary>
        /// Used internaly to Update MenuOrder
        /// </summary>
        public int NowItemOrder;

        /// <summary>
        /// Used internaly to link form MenuEntry to ToolStripMenuItem - not serialized !
        /// </summary>
        public ToolStripMenuItem JoinedWith;

        /// <summary>
        /// Retrieves what string should be set in item display text
        /// </summary>
        /// <returns></returns>
        public string GetDisplayText()
        {
            // Positions 0 to 9 map to '0' to '9' (48 + order); from 10 on, 64 + order - 9 gives
            // letters, so order 10 is 'A' and order 15 is 'F'.
            char firstchar;
            if (NowItemOrder > 9)
                firstchar = Convert.ToChar((byte)(64 + NowItemOrder - 9));
            else
                firstchar = Convert.ToChar((byte)(48 + NowItemOrder));
            // The leading ampersand makes that character the item's keyboard mnemonic, e.g. "&3
            // C:\a.txt" is shown as "3 C:\a.txt" with 3 underlined.
            return String.Format("&{0} {1}", firstchar, FileName);
        }

        /// <summary>
        /// Retrieves what string should be set in item ToolTip
        /// </summary>
        /// <returns></returns>
        public string GetDisplayHint()
        {
            return String.Format(FormatHintString, FileName, LastOpen.ToLongDateString(), LastOpen.ToLongTimeString());
        }
    }

    /// <summary>
    /// Owns the recent entries and the submenu items, separators and install state that reflect
    /// them.
    /// </summary>
    public class RecentMenuList
    {
        const int MaxEntriesDef = 16;

        /// <summary>
        /// A field holding any of these characters is quoted when written by
        /// TStringList_GetCommaText.
        /// </summary>
        static readonly char[] quoted_str_chars = new char[] { ' ', ',', '"' };

        private MenuClickHandler fOnOpenFile;
        private int fMaxEntry;

        /// <summary>
        /// Returning true means the file opened, and the entry moves to the top with a new time;
        /// returning false with RemoveIfFalse set drops the entry.
        /// </summary>
        public delegate bool MenuClickHandler(string FileName, out bool RemoveIfFalse);

        /// <summary>
        /// Index 0 is the most recently opened file; NowItemOrder of each entry matches its index
        /// after UpdateMenuOrder.
        /// </summary>
        private List<MenuEntry> MenuItems;
        /// <summary>
        /// Host menu and index are kept so the submenu can be reinserted later at the same place.
        /// </summary>
        private ToolStripMenuItem InstalledInMenu;
        private ToolStripMenuItem MainMenuRoot;
        /// <summary>
        /// A non-null separator also records that it was requested, which UpdateMenuOrder uses when
        /// reinstalling.
        /// </summary>
        private ToolStripSeparator SepBef = null;
        private ToolStripSeparator SepAft = null;

        /// <summary>
        /// True only while the submenu is actually inserted into the host menu.
        /// </summary>
        private bool fInstalled;
        private int fInstallIndex;
        private string fRecentMenuName;

        public event MenuClickHandler OnOpenFile { add { fOnOpenFile += value; } remove { fOnOpenFile -= value; } }

        /// <summary>
        /// MaxEntry to List
        /// </summary>
        public int MaxEntry
        {
            get { return fMaxEntry; }
            set
            {
                // Lowering the limit drops the oldest entries at once and refreshes the menu.
                fMaxEntry = value;
                TruncateExtaPos();
            }
        }
        public ToolStripMenuItem RecentMenuRoot { get { return MainMenuRoot; } }

        public RecentMenuList()
        {
            fMaxEntry = MaxEntriesDef;
            fRecentMenuName = "&Recent Files";
            MenuItems = new List<MenuEntry>();
        }

        public RecentMenuList(int MaxEntries, string RecentMenuName)
        {
            fMaxEntry = MaxEntries;
            fRecentMenuName = RecentMenuName;
            MenuItems = new List<MenuEntry>();
        }

        /// <summary>
        /// Removes entries past fMaxEntry from the end (the oldest) and returns true only if
        /// something was cut, since it has then already called UpdateMenuOrder.
        /// </summary>
        private bool TruncateExtaPos()
        {
            if (MenuItems != null && MenuItems.Count > fMaxEntry)
            {
                MenuItems.RemoveRange(fMaxEntry, MenuItems.Count - fMaxEntry);
                UpdateMenuOrder();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Output for one entry with a name containing a space looks like 1,"C:\a b.txt",123 where
        /// 123 stands for the DateTime ticks.
        /// </summary>
        public string SaveConfToString()
        {
            // Null entries are counted out here and skipped below, so the leading count matches
            // the pairs written.
            int ListNowCnt = 0;
            foreach (MenuEntry me in MenuItems)
                if (me != null) ListNowCnt += 1;

            List<string> t = new List<string>();
            t.Add(ListNowCnt.ToString());
            foreach (MenuEntry me in MenuItems)
            {
                if (me != null)
                {
                    t.Add(me.FileName);
                    t.Add(me.LastOpen.Ticks.ToString());
                }
            }
            return TStringList_GetCommaText(t);
        }

        public void LoadConfFromString(string CfgString)
        {
            // Replaces the whole list; the submenu is not touched here, so UpdateMenuOrder must
            // run before it shows the loaded entries.
            List<string> t = TStringList_SetCommaText(CfgString);
            MenuItems = new List<MenuEntry>();
            if (t.Count > 0)
            {
                int i;
                int p = 0;
                // A first field that is not an integer is read as zero entries.
                if (int.TryParse(t[p], out i) == false) i = 0;
                p += 1;
                for (int k = 0; k < i; k++)
                {
                    MenuEntry n = new MenuEntry();
                    n.FileName = t[p]; p += 1;
                    // Entries keep the saved order, so the first pair becomes position 0.
                    n.NowItemOrder = k;
                    long l;
                    // Unparsable ticks leave LastOpen at its default value.
                    if (long.TryParse(t[p], out l)) n.LastOpen = new DateTime(l);
                    MenuItems.Add(n);
                    p += 1;
                }
            }
        }

        public void InstallAtMenu(ToolStripMenuItem FileNode, int Index, bool AddBeforeSeparator, bool AddAfterSeparator)
        {
            // A second call while installed does nothing, so a host or index change needs
            // UnInstall first.
            if (fInstalled) return;
            if (AddBeforeSeparator && SepBef == null) SepBef = new ToolStripSeparator();
            if (AddAfterSeparator && SepAft == null) SepAft = new ToolStripSeparator();
            if (MainMenuRoot == null) MainMenuRoot = new ToolStripMenuItem(fRecentMenuName);

            InstalledInMenu = FileNode;
            fInstallIndex = Index;

            // With an empty list only the host and index are remembered; a later UpdateMenuOrder
            // installs once entries exist.
            if (MenuItems.Count > 0)
            {
                if (AddBeforeSeparator) { FileNode.DropDownItems.Insert(Index, SepBef); Index += 1; }
                FileNode.DropDownItems.Insert(Index, MainMenuRoot); Index += 1;
                if (AddAfterSeparator) { FileNode.DropDownItems.Insert(Index, SepAft); Index += 1; }
                fInstalled = true;
                // fInstalled is set before this call, so UpdateMenuOrder goes on to build the
                // items instead of trying to install again.
                UpdateMenuOrder();
            }
        }

        void InternalOpenFile(object sender, EventArgs e)
        {
            ToolStripMenuItem send = sender as ToolStripMenuItem;
            if (send != null)
            {
                // The Tag set in UpdateMenuOrder links the clicked item back to its entry.
                MenuEntry me = send.Tag as MenuEntry;
                if (me != null && fOnOpenFile != null)
                {
                    bool RemoveIfFalse;
                    if (fOnOpenFile(me.FileName, out RemoveIfFalse))
                        UpdateDateTimeOpen(me);
                    else
                        if (RemoveIfFalse) RemoveItem(me);
                }
            }
        }

        /// <summary>
        /// FileNameCompare decides whether two names are the same file, e.g. OrdinalIgnoreCase
        /// treats "A.TXT" and "a.txt" as one entry.
        /// </summary>
        public void RegisterFileMenu(string FileName, System.StringComparison FileNameCompare)
        {
            int i = 0;
            MenuEntry MeFormList = null;
            while (i < MenuItems.Count && MeFormList == null)
            {
                if (MenuItems[i].FileName.Equals(FileName, FileNameCompare)) MeFormList = MenuItems[i];
                else
                    i += 1;
            }
            // A new name gets a fresh entry; a known one is taken out so it can move to the top.
            if (MeFormList == null)
            {
                MeFormList = new MenuEntry();
                MeFormList.FileName = FileName;
            }
            else
                MenuItems.Remove(MeFormList);

            MeFormList.LastOpen = DateTime.Now;
            MenuItems.Insert(0, MeFormList);
            // TruncateExtaPos already refreshes the menu when it cuts entries, so the refresh runs
            // here only otherwise.
            if (TruncateExtaPos() == false) UpdateMenuOrder();
        }

        private void RemoveItem(MenuEntry me)
        {
            MenuItems.Remove(me);
            UpdateMenuOrder();
        }

        private void UpdateDateTimeOpen(MenuEntry me)
        {
            me.LastOpen = DateTime.Now;
            // The tooltip is updated first; the reorder below rewrites text and tips again for
            // every item.
            if (me.JoinedWith != null) me.JoinedWith.ToolTipText = me.GetDisplayHint();
            MenuItems.Remove(me);
            MenuItems.Insert(0, me);
            UpdateMenuOrder();
        }

        public void UpdateMenuOrder()
        {
            // When the last entry is gone the submenu and separators are taken out of the host
            // menu.
            if (MenuItems.Count == 0 && fInstalled)
            {
                fInstalled = false;
                UnInstall();
            }
            else if (!fInstalled)
            {
                // Reinstalling inserts the submenu and then calls back into this method, so
                // returning here avoids doing the reconcile twice.
                if (InstalledInMenu != null)
                    InstallAtMenu(InstalledInMenu, fInstallIndex,
                    (SepBef == null) == false, (SepAft == null) == false);
                return;
            }

            int i;
            for (i = 0; i < MenuItems.Count; i++)
                MenuItems[i].NowItemOrder = i;

            int MiCnt = MenuItems.Count;
            // Loops over the larger of the two counts so extra menu items can be found and new
            // ones created.
            if (MainMenuRoot.DropDownItems.Count > MiCnt) MiCnt = MainMenuRoot.DropDownItems.Count;
            List<ToolStripMenuItem> DelItem = new List<ToolStripMenuItem>();
            for (i = 0; i < MiCnt; i++)
            {
                MenuEntry meform;
                if (i < MenuItems.Count) meform = MenuItems[i];
                else meform = null;
                ToolStripMenuItem tsmi;
                if (i < MainMenuRoot.DropDownItems.Count) tsmi = MainMenuRoot.DropDownItems[i] as ToolStripMenuItem;
                else tsmi = null;
                // Existing items are reused by position: item i always shows entry i.
                if (meform != null && tsmi != null)
                {
                    tsmi.Text = meform.GetDisplayText();
                    tsmi.ToolTipText = meform.GetDisplayHint();
                    tsmi.Tag = meform;
                    meform.JoinedWith = tsmi;
                    continue;
                }
                else if (meform == null)
                {
                    // Menu items beyond the entry count are gathered and removed after the loop,
                    // so the indexes used while looping stay valid.
                    DelItem.Add(tsmi);
                    continue;
                }
                else if (tsmi == null)
                {
                    // Only newly made items get the click handler, so reused items never have it
                    // attached twice.
                    tsmi = new ToolStripMenuItem(meform.GetDisplayText());
                    tsmi.ToolTipText = meform.GetDisplayHint();
                    tsmi.Click += new EventHandler(InternalOpenFile);
                    tsmi.AutoToolTip = true;
                    tsmi.Tag = meform;
                    MainMenuRoot.DropDownItems.Add(tsmi);
                    meform.JoinedWith = tsmi;
                    continue;
                }
            }
            foreach (ToolStripMenuItem tsmi2del in DelItem)
                MainMenuRoot.DropDownItems.Remove(tsmi2del);
        }

        public void UnInstall()
        {
            // Removes separators and submenu from the host and empties both the submenu and the
            // entry list.
            if (SepAft != null) InstalledInMenu.DropDownItems.Remove(SepAft);
            if (MainMenuRoot != null)
            {
                InstalledInMenu.DropDownItems.Remove(MainMenuRoot);
                MainMenuRoot.DropDownItems.Clear();
                MenuItems.Clear();
            }
            if (SepBef != null) InstalledInMenu.DropDownItems.Remove(SepBef);
            fInstalled = false;
        }

        /// <summary>
        /// Joins strings with commas; a field containing a space, comma or quote is wrapped in
        /// quotes with inner quotes doubled, so ab"c d becomes "ab""c d". A null field is written
        /// as empty.
        /// </summary>
        public static string TStringList_GetCommaText(List<string> StrIn)
        {
            /* 
               This method convert TStrings structure to Text String, using Comma as separator char.
            */
            StringBuilder outstr = new StringBuilder();
            for (int i = 0; i < StrIn.Count; i++)
            {
                string s = StrIn[i];
                if (s == null) s = String.Empty;
                bool Needs_quot = s.IndexOfAny(quoted_str_chars) >= 0;
                char[] schars = s.ToCharArray();
                int k = 0;

                if (i != 0) outstr.Append(',');

                if (Needs_quot)
                {
                    outstr.Append('"');
                    while (k < schars.Length)
                    {
                        if (schars[k] == '"')
                            outstr.Append('"', 2);
                        else
                            outstr.Append(schars[k]);
                        k += 1;
                    }
                    outstr.Append('"');
                }
                else
                    outstr.Append(schars);
            }
            return outstr.ToString();
        }

        /// <summary>
        /// Reverses TStringList_GetCommaText with a small state machine: state 0 looks at the first
        /// character of a field without consuming it, state 1 reads an unquoted field, state 2 a
        /// quoted one. For a,"b ""c""",d the result is a, b "c" and d.
        /// </summary>
        public static List<string> TStringList_SetCommaText(string StrIn)
        {
            List<string> ret = new List<string>();
            StringBuilder outstr = new StringBuilder();
            char[] s = StrIn.ToCharArray();
            int i = 0;
            int state = 0;

            while (i < s.Length)
            {
                switch (state)
                {
                    case 0: //read first char
                        if (s[i] == '"') //quoted string or not ?
                            state = 2; //read Quoted string
                        else
                            state = 1; //read string
                        outstr.Remove(0, outstr.Length);
                        break;
                    case 1: //read String
                        // Reads up to the next comma or the end and then steps over that comma.
                        int sp = i;
                        while (i < s.Length && s[i] != ',') i += 1;
                        outstr.Append(s, sp, (i - sp));
                        ret.Add(outstr.ToString());
                        if (i < s.Length && s[i] == ',') i += 1;
                        state = 0; //read first char
                        break;
                    case 2: //read Quoted String
                        // A doubled quote inside the field yields one quote; a single quote ends
                        // the field, and a comma right after it is consumed too.
                        i += 1; //go away from firts quote char
                        while (i < s.Length)
                        {
                            while (i < s.Length && s[i] != '"') { outstr.Append(s[i]); i += 1; }
                            if (i < s.Length && s[i] == '"')
                            {
                                if (i + 1 < s.Length && s[i + 1] == '"')
                                { outstr.Append('"'); i += 2; } //edit "" to "
                                else
                                {
                                    if (i + 1 < s.Length && s[i + 1] == ',') i += 1; //if after quote after " comma
                                    i += 1; //go out of last quote char
                                    break;
                                }
                            }
                        }
                        ret.Add(outstr.ToString());
                        state = 0; //read first char
                        break;
                }
            }
            return ret;
        }
    }
}
