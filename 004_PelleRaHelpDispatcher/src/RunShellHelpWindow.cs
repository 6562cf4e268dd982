using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
// using PelleRa.CPPubCode;

namespace PelleRa.HelpDispatcher
{
    /// <summary>
    /// HelpWindow class in namespace PelleRa.HelpDispatcher
    /// </summary>
    public partial class RunShellHelpWindow : Form, IHWDisp
    {
        #region Private fields

        private string WhichFile;
        private int WhichPage;
        
        #endregion
        
        public RunShellHelpWindow()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            this.InitializeComponent();
        }
        
        /// <summary>
        /// This event takes place when this form is being closed.
        /// 
        /// Set the reference to null to set the window releases. References to
        /// forms need to be released before exit to free memory.
        /// </summary>
        private void HelpWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The dispatcher is told first, before the form is disposed.
            PelleRaHelp.ReleasedWindow();				
            base.Dispose();
        }
        
        /// <exclude/>
        public void SetWindowText(string HlpTitle)
        {
            this.Text = HlpTitle;
        }
        
        public void OpenPDFHelpAtPage(string HlpFileName, int PageNumber)
        {
            // Only stores the file and page. ActivatePDFCtrl reads them, so this call must come
            // first, or the path is null there.
            WhichFile = HlpFileName;
            WhichPage = PageNumber;
        }
        
        /// <summary>
        /// HTMLBrowseCtl is a control provided by the .Net Framework. It takes a URI
        /// and shows the page in a control. 
        /// 
        /// The URI needs to be in <protocol>://<site>/<path> format.
        /// </summary>
        /// <param name="HlpFileName">The path of the file to browse</param>
        public void OpenHTMLHelp(string HlpFileName)
        {
            HTMLBrowseCtl.Visible = true;
            try {
                string fullPath = System.IO.Path.GetFullPath(HlpFileName);
                string htmlPath = "file://" + fullPath.Replace(':', '|');
                HTMLBrowseCtl.Navigate(htmlPath);
            }
            catch (Exception E) {
                // Shows the failure as page text instead of letting the exception escape.
                HTMLBrowseCtl.DocumentText = String.Format(
                    "The help page \"{0}\" is unavailable. System exception: \"{1}\".",
                    HlpFileName, E.Message);
            }
        }
        
        public void SetMdiParent(System.Windows.Forms.Form fMDIParent)
        {
            this.MdiParent = fMDIParent;
        }

        public bool GetVisible()
        {
            return Visible;
        }

        public void SetShowInTaskbar(bool p)
        {
            this.ShowInTaskbar = p;
        }

        new public void Show(Form owr)
        {
            base.Show(owr);
        }

        public void ActivatePDFCtrl()
        {
            // Open the file with the program associated with it in the shell
            Process shlProc = new Process();
            // Shell execution hands the file to whatever program the system associates with it. No
            // page is passed to that program; the page number only appears in the status text
            // below.
            shlProc.StartInfo.UseShellExecute = true;
            // A relative name is resolved against the process's current directory.
            shlProc.StartInfo.FileName = System.IO.Path.GetFullPath(WhichFile);
            shlProc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            HTMLBrowseCtl.DocumentText = string.Format(
"<html>\r\n<body>\r\n<h5>Opening file <tt>{0}</tt> at page {1}</h5>\r\n</body>\r\n</html>", WhichFile, WhichPage);
            try
	        {
		        shlProc.Start();
	        }
	        catch (System.ComponentModel.Win32Exception Ex)
	        {
                // Only a Win32Exception is caught here, for example when the file is missing or no
                // program is associated with it. Other exceptions propagate.
                MessageBox.Show(this, String.Format(
                    "Starting file '{0}' has failed.\r\nSystem message: '{1}'",
                    shlProc.StartInfo.FileName, Ex.Message),
                    "SumatraHelpWindow",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
	        }
            // The window closes whether or not the launch worked. Closing runs
            // HelpWindow_FormClosed, which releases the window in the dispatcher.
            Close();
        }
        
        public void ActivateHTMLCtrl()
        {
            HTMLBrowseCtl.Focus();
        }
    }
}
