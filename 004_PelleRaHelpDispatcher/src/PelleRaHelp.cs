/*
 * Static help dispatcher that opens PDF or HTML help documents in one shared help window. The
 * documents are found through an XML chooser file. A culture-specific CI root is picked by LCID.
 * Entries under that root are resolved by element name, context keyword or an interactive book
 * list, and each becomes a path made of HelpDirectoryRoot, the root's subdir and the entry's text.
 * Every lookup reloads the chooser file, while the window in AcroWindow is created on first use
 * and kept until ReleasedWindow clears it. The window's type is fixed by UseSumatraPDFBrowser at
 * creation time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

// for ResolveFileLocation()
using System.IO;
using System.Xml;
using System.Globalization;

namespace PelleRa.HelpDispatcher
{
  public static class PelleRaHelp
  {
    /// <summary>
    /// Public UI texts used as message box captions, messages and the selection dialog's title and
    /// label; callers can reassign them to localize what the dispatcher shows.
    /// </summary>
    public static string DictionaryHelpDispatcherName = "HelpDispatcher";
    public static string DictionaryError = "Error";
    public static string DictionaryContextKeywordNotFound = "Context keyword not found.";
    public static string DictionarySelectBook = "Select book";
    public static string NoLanguageRootFound = "Entry point for current language not found.";
    public static string OKButtonCaption = "OK";
    public static string CancelButtonCaption = "Cancel";

    /// <summary>
    /// Single help window shared by all calls: OpenHelpWindowEx creates it lazily and reuses it
    /// afterwards, and the book-selection dialogs use it as owner while it is visible.
    /// </summary>
    private static IHWDisp AcroWindow;

    /// <summary>
    /// Path of the XML chooser file, loaded anew by every lookup; when null or empty, the resolve
    /// and goto methods return false without showing anything.
    /// </summary>
    private static string fFileHelpChooser;
    public static string FileHelpChooser
    {
      get { return fFileHelpChooser; }
      set { fFileHelpChooser = value; }
    }

    /// <summary>
    /// Base directory that is combined first with a CI root's subdir attribute and then with the
    /// entry's file name.
    /// </summary>
    private static string fHelpDirectoryRoot;
    public static string HelpDirectoryRoot
    {
      get { return fHelpDirectoryRoot; }
      set { fHelpDirectoryRoot = value; }
    }

    /// <summary>
    /// When true and MDIParent is set, the help window becomes an MDI child kept out of the
    /// taskbar; otherwise it is shown as an owned top-level window.
    /// </summary>
    private static bool fAsMDIChildren;
    public static bool AsMDIChildren
    {
      get { return fAsMDIChildren; }
      set { fAsMDIChildren = value; }
    }

    private static Form fMDIParent;
    public static Form MDIParent
    {
      get { return fMDIParent; }
      set { fMDIParent = value; }
    }

    /// <summary>
    /// Read only when the window is created: 1 and 2 select the two alternative window types, any
    /// other value the default one, so changing it has no effect until ReleasedWindow is called.
    /// </summary>
    private static int fUseSumatraPDFBrowser;
    public static int UseSumatraPDFBrowser
    {
      get { return fUseSumatraPDFBrowser; }
      set { fUseSumatraPDFBrowser = value; }
    }

    private static string fSumatraExeLocation;
    public static string SumatraExecutable
    {
      get { return fSumatraExeLocation; }
      set { fSumatraExeLocation = value; }
    }

    /// <summary>
    /// Opens a PDF at its first page.
    /// </summary>
    public static void OpenHelpWindow(string HlpFileName, string HlpTitle)
    {
      OpenHelpWindow(HlpFileName, HlpTitle, 1);
    }

    /// <summary>
    /// Mode 1 makes the file open as PDF at the given page.
    /// </summary>
    public static void OpenHelpWindow(string HlpFileName, string HlpTitle, int PageNumber)
    {
      OpenHelpWindowEx(HlpFileName, HlpTitle, PageNumber, 1);
    }

    /// <summary>
    /// Opens a file in the shared window using Mode 1 for PDF at PageNumber or Mode 2 for HTML
    /// (page ignored), shows or raises the window, then activates the matching viewer control;
    /// returns the window, or null if it could not be created.
    /// </summary>
    public static IWin32Window OpenHelpWindowEx(string HlpFileName, string HlpTitle, int PageNumber, int Mode)
    {
      bool WindowCreated = false;
      // Only the first call, or the first after ReleasedWindow, creates a window; later calls load
      // new content into the existing one.
      if (AcroWindow == null)
      {
        try
        {
          switch (fUseSumatraPDFBrowser)
          {
            case 1:
              AcroWindow = new SumatraHelpWindow();
              break;
            case 2:
              AcroWindow = new RunShellHelpWindow();
              break;
            default:
              AcroWindow = new HelpWindow();
              break;
          }
          WindowCreated = true;
        }
        catch (Exception Exc)
        {
          // On failure AcroWindow stays null, so the rest is skipped and null is returned; the
          // next call tries to create the window again.
          MessageBox.Show(Exc.Message, "Unable to instantiate help window",
            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }

      if (AcroWindow != null)
      {
        AcroWindow.SetWindowText(HlpTitle);
        switch (Mode)
        {
          case 1:
            // Acrobat Reader
            AcroWindow.OpenPDFHelpAtPage(HlpFileName, PageNumber);
            break;
          case 2:
            // HTML
            AcroWindow.OpenHTMLHelp(HlpFileName);
            break;
          default:
            MessageBox.Show(string.Format("Not supported open format mode '{0}'.", Mode),
              DictionaryHelpDispatcherName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            break;
        }

        // The MDI parent is set only on the call that created the window, so a reused window keeps
        // its existing parent.
        if (fAsMDIChildren && (fMDIParent != null))
        {
          if (WindowCreated)
            AcroWindow.SetMdiParent(fMDIParent);
          if (!AcroWindow.GetVisible())
            AcroWindow.Show();
          else
            AcroWindow.BringToFront();
          AcroWindow.SetShowInTaskbar(false);
        }
        else
        {
          // Non-MDI path: the window is shown owned by MDIParent, which may be null, or just
          // brought to front if already visible.
          AcroWindow.SetShowInTaskbar(true);
          if (!AcroWindow.GetVisible())
            AcroWindow.Show(fMDIParent);
          else
            AcroWindow.BringToFront();
        }
        // Activation runs after showing; for an unsupported Mode the error is shown a second time
        // and the window is still returned below.
        switch (Mode)
        {
          case 1:
            AcroWindow.ActivatePDFCtrl();
            return AcroWindow;
          case 2:
            AcroWindow.ActivateHTMLCtrl();
            return AcroWindow;
          default:
            MessageBox.Show(string.Format("Not supported open format mode '{0}'.", Mode),
              DictionaryHelpDispatcherName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            break;
        }
      }
      return AcroWindow;
    }

    /// <summary>
    /// Drops the shared window reference so the next open call builds a new window, rereading
    /// UseSumatraPDFBrowser.
    /// </summary>
    public static void ReleasedWindow()
    {
      AcroWindow = null;
    }

    [Obsolete()]
    public static bool GotoHelp(int HelpID, CultureInfo Lang, string HlpTitle)
    {
      string FileName;
      if (ResolveFileLocation(HelpID, Lang, out FileName))
      {
        OpenHelpWindow(FileName, HlpTitle);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Resolves a help element name for the culture and opens the file as PDF at PageNum; returns
    /// false when the name does not resolve.
    /// </summary>
    public static bool GotoHelpEx(string HelpID, CultureInfo Lang, string HlpTitle, int PageNum)
    {
      string FileName;
      XmlNode EntryNode;
      if (ResolveFileLocationUID(HelpID, Lang, out FileName, out EntryNode))
      {
        OpenHelpWindow(FileName, HlpTitle, PageNum);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Resolves ElementName under the culture's CI root to a full file path; EntryNode returns the
    /// matched node (or null) so callers can read further attributes such as page.
    /// </summary>
    public static bool ResolveFileLocationUID(string ElementName, CultureInfo CultureLang, out string FileName, out XmlNode EntryNode)
    {
      XmlElement HelpRootNode = null;
      FileName = null;
      EntryNode = null;
      if (!string.IsNullOrEmpty(fFileHelpChooser))
      {
        XmlDocument xdoc = new XmlDocument();
        // A null resolver keeps the loader from fetching external resources such as DTDs
        // referenced by the chooser file.
        xdoc.XmlResolver = null;
        try
        {
          // If loading fails, the error is shown and the document stays empty, so
          // SelectCultureIndex finds no root and the method returns false.
          xdoc.Load(fFileHelpChooser);
        }
        catch (Exception Exc)
        {
          MessageBox.Show(Exc.Message,
            string.Format("{0} - {1}", DictionaryHelpDispatcherName, DictionaryError),
            MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
        HelpRootNode = SelectCultureIndex(CultureLang, xdoc);
      }

      if (HelpRootNode != null)
      {
        // ElementName is used as a relative XPath step, so "H42" selects the first H42 child of
        // the CI root.
        EntryNode = HelpRootNode.SelectSingleNode(string.Format("./{0}", ElementName));
        // A missing node or one without text yields an empty name, giving false with FileName
        // still null.
        string ResFileName = ExtractTextContentEx(EntryNode);
        if (string.IsNullOrEmpty(ResFileName))
        {
          return false;
        }
        // Example: root C:\Help, subdir en and text manual.pdf give C:\Help\en\manual.pdf; a
        // missing subdir reads as empty and is skipped by Path.Combine.
        FileName = Path.Combine(fHelpDirectoryRoot, HelpRootNode.GetAttribute("subdir"));
        FileName = Path.Combine(FileName, ResFileName);
        return true;
      }

      return false;
    }

    [Obsolete()]
    public static bool ResolveFileLocation(int nHelpCtxID, CultureInfo CultureLang, out string FileName)
    {
      // Numeric IDs map to element names with an H prefix, e.g. 7 becomes H7.
      string ElementName = string.Format("H{0}", nHelpCtxID);
      FileName = null;
      XmlNode EntryNode;
      return ResolveFileLocationUID(ElementName, CultureLang, out FileName, out EntryNode);
    }

    /// <summary>
    /// Opens help for a context keyword: matches /HELP/CONTEXT/ENTRY elements whose gname equals
    /// ShortName under CompareType. A single match is used directly, and several are offered as a
    /// book list. The chosen entry's help attribute is then resolved as an element name under the
    /// culture root.
    /// </summary>
    public static bool GotoContextHelp(string ShortName, StringComparison CompareType,
      CultureInfo CultureLang, string HlpTitle)
    {
      if (!string.IsNullOrEmpty(fFileHelpChooser))
      {
        XmlDocument xdoc = new XmlDocument();
        xdoc.XmlResolver = null;
        try
        {
          xdoc.Load(fFileHelpChooser);
        }
        catch (Exception Exc)
        {
          MessageBox.Show(Exc.Message,
            string.Format("{0} - {1}", DictionaryHelpDispatcherName, DictionaryError),
            MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
        // Entries without a gname attribute are skipped and never match.
        XmlNodeList entries = xdoc.SelectNodes("/HELP/CONTEXT/ENTRY");
        List<XmlElement> HelpEntryNodeList = new List<XmlElement>();
        foreach (XmlNode nxe in entries)
        {
          XmlElement xel = nxe as XmlElement;
          if (xel == null)
            continue;
          string csxlen = xel.GetAttribute("gname");
          if (string.IsNullOrEmpty(csxlen))
            continue;
          if (csxlen.Equals(ShortName, CompareType))
            HelpEntryNodeList.Add(xel);
        }

        string HelpID = null;
        int StartPage = 1;
        bool PageContentPresent = false;
        // Zero matches warns and returns false, one match is taken directly, and more than one
        // asks the user.
        switch (HelpEntryNodeList.Count)
        {
          case 0:
            // no match
            MessageBox.Show(DictionaryContextKeywordNotFound,
              DictionaryHelpDispatcherName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
          case 1:
            // one match
            HelpID = HelpEntryNodeList[0].GetAttribute("help");
            // A page attribute on the ENTRY wins; an unparsable value becomes page 1 but still
            // counts as present, so the index entry's page is not consulted later.
            if (HelpEntryNodeList[0].HasAttribute("page"))
            {
              if (!int.TryParse(HelpEntryNodeList[0].GetAttribute("page"), out StartPage))
                StartPage = 1;
              PageContentPresent = true;
            }
            break;
          default:
            HelpDispatcherSelectBook SelectBookWin = new HelpDispatcherSelectBook();
            SelectBookWin.Text = DictionaryHelpDispatcherName; // title
            SelectBookWin.label1.Text = DictionarySelectBook; // message

            // The culture root is needed here to show each candidate's description instead of its
            // bare help ID.
            XmlElement HelpRootNode = SelectCultureIndex(CultureLang, xdoc);
            if (HelpRootNode == null)
            {
              MessageBox.Show(NoLanguageRootFound,
                string.Format("{0} - {1}", DictionaryHelpDispatcherName, DictionaryError),
                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
              return false;
            }

            List<XmlElement> SelectedBookNode = new List<XmlElement>(HelpEntryNodeList.Count);

            for (int i = 0; i < HelpEntryNodeList.Count; i++)
            {
              XmlElement xel = HelpEntryNodeList[i];
              // List items are added in HelpEntryNodeList order, so the selected index maps
              // straight back to the matching entry; a help ID with no book under the root is
              // listed as the raw ID.
              XmlElement book = HelpRootNode.SelectSingleNode(string.Format("./{0}", xel.GetAttribute("help"))) as XmlElement;
              SelectedBookNode.Add(book);
              SelectBookWin.listBox1.Items.Add(book != null ? book.GetAttribute("description") : xel.GetAttribute("help"));
            }
            DialogResult Ret;

            // In MDI mode the dialog has no explicit owner; otherwise the visible help window owns
            // it.
            if (fAsMDIChildren)
            {
              Ret = SelectBookWin.ShowDialog();
            }
            else
            {
              if (AcroWindow != null && AcroWindow.GetVisible())
                Ret = SelectBookWin.ShowDialog(AcroWindow);
              else
                Ret = SelectBookWin.ShowDialog();
            }

            // Cancelling leaves HelpID null, so nothing is opened and false is returned.
            if (Ret == DialogResult.OK)
            {
              XmlElement xel = HelpEntryNodeList[SelectBookWin.listBox1.SelectedIndex];
              HelpID = xel.GetAttribute("help");
              if (xel.HasAttribute("page"))
              {
                if (!int.TryParse(xel.GetAttribute("page"), out StartPage))
                  StartPage = 1;
                PageContentPresent = true;
              }
            }
            else
              HelpID = null;
            break;
        }

        string FileName;
        XmlNode EntryNode;
        if (!string.IsNullOrEmpty(HelpID))
        {
          if (ResolveFileLocationUID(HelpID, CultureLang, out FileName, out EntryNode))
          {
            // Without a page on the ENTRY, the page attribute of the resolved index element is
            // used, defaulting to 1.
            if (!PageContentPresent)
            {
              XmlElement cnse = EntryNode as XmlElement;
              if (cnse != null)
              {
                if (cnse.HasAttribute("page"))
                  if (!int.TryParse(cnse.GetAttribute("page"), out StartPage))
                    StartPage = 1;
              }
            }
            OpenHelpWindow(FileName, HlpTitle, StartPage);
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Picks the CI element for a culture in three passes: exact LCID match first, then the same
    /// primary language, then the first element marked default; returns null when none applies.
    /// </summary>
    private static XmlElement SelectCultureIndex(CultureInfo CultureLang, XmlDocument xdoc)
    {
      XmlElement HelpRootNode = null;
      XmlNodeList ChooserList = xdoc.SelectNodes("/HELP/CI");
      foreach (XmlNode xno in ChooserList)
      {
        XmlElement xno_xel = xno as XmlElement;
        if (xno_xel == null)
          continue;
        string hni_attr = xno_xel.GetAttribute("lcid");
        int hex_val = 0;
        if (string.IsNullOrEmpty(hni_attr))
          continue;
        // lcid is read as hex after a 0x prefix, otherwise as decimal; a decimal value that fails
        // to parse is left as 0.
        if (hni_attr.StartsWith("0x"))
          hex_val = Convert.ToInt32(hni_attr.Substring(2), 16);
        else
          int.TryParse(hni_attr, out hex_val);
        if (hex_val == CultureLang.LCID)
        {
          HelpRootNode = xno_xel;
          break;
        }
      }
      // language subset running
      if (HelpRootNode == null)
      {
        foreach (XmlNode xno in ChooserList)
        {
          XmlElement xno_xel = xno as XmlElement;
          if (xno_xel == null)
            continue;
          string hni_attr = xno_xel.GetAttribute("lcid");
          int hex_val = 0;
          if (string.IsNullOrEmpty(hni_attr))
            continue;
          if (hni_attr.StartsWith("0x"))
            hex_val = Convert.ToInt32(hni_attr.Substring(2), 16);
          else
            int.TryParse(hni_attr, out hex_val);
          // Compares the low 10 bits, the primary language ID, so de-AT 0x0C07 matches a root for
          // de-DE 0x0407 because both give 0x07.
          if ((hex_val & 0x3FF) == (CultureLang.LCID & 0x3FF))
          {
            HelpRootNode = xno_xel;
            break;
          }
        }
      }

      // so, if there is no match, use default chooser (if exist)
      if (HelpRootNode == null)
      {
        foreach (XmlNode xno in ChooserList)
        {
          XmlElement xno_xel = xno as XmlElement;
          if (xno_xel == null)
            continue;
          // Only the exact, case-sensitive values 1, yes and true mark a default root.
          string hni_attr = xno_xel.GetAttribute("default");
          if (string.IsNullOrEmpty(hni_attr))
            continue;
          if (hni_attr.Equals("1") || hni_attr.Equals("yes") || hni_attr.Equals("true"))
          {
            HelpRootNode = xno_xel;
            break;
          }
        }
      }
      return HelpRootNode;
    }

    /// <summary>
    /// Lets the user browse the culture root's children in a dialog and opens the chosen document.
    /// Entries marked directory are descended into, and the label builds up the path taken. A
    /// leaf's format attribute selects PDF or HTML mode.
    /// </summary>
    public static bool ShowHelpIndex(CultureInfo CultureLang, string RegionalIndex, string RegionalWinTitle)
    {
      XmlElement HelpRootNode = null;
      string FileName = null;
      if (!string.IsNullOrEmpty(fFileHelpChooser))
      {
        XmlDocument xdoc = new XmlDocument();
        xdoc.XmlResolver = null;
        try
        {
          xdoc.Load(fFileHelpChooser);
        }
        catch (Exception Exc)
        {
          MessageBox.Show(Exc.Message,
            string.Format("{0} - {1}", DictionaryHelpDispatcherName, DictionaryError),
            MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
        HelpRootNode = SelectCultureIndex(CultureLang, xdoc);
      }

      HelpDispatcherSelectBook SelectBookWin = null;
      if (HelpRootNode != null)
      {
        List<XmlElement> SelectedBookNode = new List<XmlElement>();
        if (SelectBookWin == null)
          SelectBookWin = new HelpDispatcherSelectBook();
        SelectBookWin.Text = string.Format("{0} - {1}", DictionaryHelpDispatcherName, RegionalIndex); // title
        SelectBookWin.label1.Text = DictionarySelectBook; // message

        // HelpDir is read once from the culture root, so files chosen inside nested directory
        // entries are still combined with that root's subdir.
        string HelpDir = HelpRootNode.GetAttribute("subdir");
        DialogResult Ret = DialogResult.OK;
        // Each iteration lists the current node's child elements, and SelectedBookNode is filled
        // in the same order so the list index maps back to the element.
        do
        {
          foreach (XmlNode xno in HelpRootNode.ChildNodes)
          {
            XmlElement xel = xno as XmlElement;
            if (xel == null)
              continue;
            SelectedBookNode.Add(xel);
            SelectBookWin.listBox1.Items.Add(xel.GetAttribute("description"));
          }
          if (fAsMDIChildren)
          {
            Ret = SelectBookWin.ShowDialog();
          }
          else
          {
            if (AcroWindow != null && AcroWindow.GetVisible())
              Ret = SelectBookWin.ShowDialog(AcroWindow);
            else
              Ret = SelectBookWin.ShowDialog();
          }
          if (Ret != DialogResult.OK)
            return false;
          XmlElement xel_res = SelectedBookNode[SelectBookWin.listBox1.SelectedIndex];
          XmlAttribute xel_ref_attr = xel_res.GetAttributeNode("directory");
          // A directory value of true, yes or 1, compared case-insensitively, opens that node as
          // the next level instead of a file.
          if (xel_ref_attr != null &&
            (
              xel_ref_attr.Value.Equals("true", StringComparison.CurrentCultureIgnoreCase) ||
              xel_ref_attr.Value.Equals("yes", StringComparison.CurrentCultureIgnoreCase) ||
              xel_ref_attr.Value.Equals("1", StringComparison.CurrentCultureIgnoreCase)
            ))
          {
            SelectedBookNode.Clear();
            // Appends the chosen item on a new line, e.g. "Select book" then "Manuals", as a
            // breadcrumb; list and node cache are cleared before the next pass.
            SelectBookWin.label1.Text = string.Format("{0}\r\n{1}", SelectBookWin.label1.Text, (string)SelectBookWin.listBox1.SelectedItem);
            HelpRootNode = xel_res;
            SelectBookWin.listBox1.Items.Clear();
            continue;
          }
          string ResFileName = ExtractTextContentEx(xel_res);
          if (string.IsNullOrEmpty(ResFileName))
            return false;
          FileName = Path.Combine(fHelpDirectoryRoot, HelpDir);
          FileName = Path.Combine(FileName, ResFileName);

          // A missing format means pdf; pdf maps to mode 1, html or htm to mode 2, anything else
          // is an error and returns false.
          XmlAttribute DictionaryAttrib = xel_res.GetAttributeNode("format");
          string FileExt;
          if (DictionaryAttrib == null)
            FileExt = "pdf";
          else
            FileExt = DictionaryAttrib.Value;
          FileExt = FileExt.ToLower(System.Globalization.CultureInfo.CurrentCulture);
          int mode = 0;
          switch (FileExt)
          {
            case "pdf":
              mode = 1;
              break;
            case "html":
            case "htm":
              mode = 2;
              break;
            default:
              MessageBox.Show(
                string.Format("Help entry \"{0}\" has not supported format \"{1}\".",
                xel_res.Name, FileExt),
                DictionaryError, MessageBoxButtons.OK, MessageBoxIcon.Error);
              return false;
          }

          int StartPage;
          // A missing page attribute reads as empty, fails to parse and falls back to page 1.
          if (!int.TryParse(xel_res.GetAttribute("page"), out StartPage))
            StartPage = 1;
          OpenHelpWindowEx(FileName, RegionalWinTitle, StartPage, mode);
          return true;
        } while (true);
      }
      // Reached when the chooser path is empty, the file failed to load or no CI root fits the
      // culture.
      MessageBox.Show(NoLanguageRootFound,
        string.Format("{0} - {1}", DictionaryHelpDispatcherName, DictionaryError),
        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
      return false;
    }

    /// <summary>
    /// Returns an empty string for null or any non-element node, so callers can pass a failed
    /// SelectSingleNode result directly.
    /// </summary>
    public static string ExtractTextContentEx(XmlNode xnod)
    {
      XmlElement xel = xnod as XmlElement;
      if (xel == null)
        return string.Empty;
      return ExtractTextContent(xel);
    }

    /// <summary>
    /// Joins only the direct text and CDATA children; text inside nested elements is ignored, so
    /// &lt;H1&gt;a&lt;b&gt;x&lt;/b&gt;c&lt;/H1&gt; gives "ac".
    /// </summary>
    public static string ExtractTextContent(XmlElement xel)
    {
      StringBuilder sb = new StringBuilder();
      foreach (XmlNode xno in xel.ChildNodes)
      {
        XmlCDataSection xno_c = xno as XmlCDataSection;
        if (xno_c != null)
        {
          // raw data
          sb.Append(xno_c.Data);
        }
        else
        {
          XmlText xno_t = xno as XmlText;
          if (xno_t != null)
          {
            sb.Append(xno_t.Value);
          }
        }
      }
      return sb.ToString();
    }

    public static void GetModuleInfo(ref PelleRa.Public.ModuleInfoData mi)
    {
      mi.ModuleName = "PelleRa.HelpDispatcher";
      mi.ModuleCopyright = "© 2008-2019 Example Software Group";
      mi.ModuleVersion = "0.5.0.0";
      mi.ModuleDescription = "Support for help in various formats (i.e. PDF, HTML)";
    }
  }
}
