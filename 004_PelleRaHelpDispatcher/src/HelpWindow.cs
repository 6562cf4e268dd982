/*
 * Shows help in a read-only text box. An HTML page is read from disk, stripped of tags and
 * entity-decoded into lines. A PDF request only records the file and page, which ActivatePDFCtrl
 * later hands to an external viewer. Closing the form tells PelleRaHelp the window is gone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PelleRa.HelpDispatcher
{
    /// <summary>
    /// Default help window. HTML help is shown as plain text (the WebBrowser control shows nothing
    /// under Mono); a PDF is named with its page and handed to PelleRaHelp.SumatraExecutable if set.
    /// </summary>
    public class HelpWindow : Form, IHWDisp
    {
        private TextBox HelpText = new TextBox();
        private string WhichFile;
        private int WhichPage;

        public HelpWindow()
        {
            HelpText.Dock = DockStyle.Fill;
            HelpText.Multiline = true;
            HelpText.ReadOnly = true;
            HelpText.ScrollBars = ScrollBars.Vertical;
            Controls.Add(HelpText);
            ClientSize = new System.Drawing.Size(548, 415);
            // Runs on every close, whatever closed the form, so PelleRaHelp hears of each one.
            FormClosed += delegate { PelleRaHelp.ReleasedWindow(); };
        }

        public void SetWindowText(string HlpTitle)
        {
            Text = HlpTitle;
        }

        public void OpenPDFHelpAtPage(string HlpFileName, int PageNumber)
        {
            // Kept for ActivatePDFCtrl; until then the box only names the file and page, e.g.
            // "guide.pdf" and then "page 12".
            WhichFile = HlpFileName;
            WhichPage = PageNumber;
            HelpText.Text = String.Format("{0}\r\npage {1}", HlpFileName, PageNumber);
        }

        public void OpenHTMLHelp(string HlpFileName)
        {
            try {
                // Tags are removed before entities are decoded, so an encoded "&lt;b&gt;" survives
                // as the text "<b>". [^>] also matches line breaks, so a tag spread over lines
                // goes whole. Splitting on \r?\n accepts both line endings, e.g. "<p>a &amp;
                // b</p>\nc" gives the lines "a & b" and "c".
                HelpText.Lines = Regex.Split(WebUtility.HtmlDecode(Regex.Replace(File.ReadAllText(HlpFileName), "<[^>]*>", "")), "\r?\n");
            }
            catch (Exception E) {
                // A read failure such as a missing file puts this message in the box instead of
                // propagating.
                HelpText.Text = String.Format(
                    "The help page \"{0}\" is unavailable. System exception: \"{1}\".", HlpFileName, E.Message);
            }
        }

        public void SetMdiParent(Form fMDIParent)
        {
            MdiParent = fMDIParent;
        }

        public bool GetVisible()
        {
            return Visible;
        }

        public void SetShowInTaskbar(bool p)
        {
            ShowInTaskbar = p;
        }

        public void Show(Form owr)
        {
            base.Show(owr);
        }

        public void ActivatePDFCtrl()
        {
            if (!String.IsNullOrEmpty(PelleRaHelp.SumatraExecutable))
                try {
                    // The path is quoted so that a path with spaces stays one argument. A viewer
                    // that cannot be started raises Win32Exception, whose message is appended
                    // under the file and page.
                    Process.Start(PelleRaHelp.SumatraExecutable, String.Format("-page {0} \"{1}\"", WhichPage, WhichFile));
                }
                catch (System.ComponentModel.Win32Exception Ex) {
                    HelpText.AppendText("\r\n" + Ex.Message);
                }
            // Focus moves to the text even when no viewer is configured.
            HelpText.Focus();
        }

        public void ActivateHTMLCtrl()
        {
            HelpText.Focus();
        }
    }
}
