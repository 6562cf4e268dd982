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
    public partial class SumatraHelpWindow : Form, IHWDisp
    {
        #region Private fields

        private string WhichFile;
        private int WhichPage;
        
        #endregion
        
        public SumatraHelpWindow()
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
            // Only stores the file and page. ActivatePDFCtrl must follow for the viewer to start.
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
            // The designer hides the browser, so it only appears once an HTML page is requested.
            HTMLBrowseCtl.Visible = true;
            try {
                string fullPath = System.IO.Path.GetFullPath(HlpFileName);
                string htmlPath = "file://" + fullPath.Replace(':', '|');
                HTMLBrowseCtl.Navigate(htmlPath);
            }
            catch (Exception E) {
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
            // If it is PDF, open it in Sumatra
            Process sumatraProcess = new Process();
            // The viewer path comes from PelleRaHelp. The PDF name is passed as given, not expanded
            // to a full path.
            sumatraProcess.StartInfo.FileName = PelleRaHelp.SumatraExecutable;
            // Builds, for page 5 and file C:\m\a b.pdf, the arguments -reuse-instance -page 5
            // "C:\m\a b.pdf". The quotes keep paths with spaces as one argument. -reuse-instance
            // lets an already running viewer take the file.
            sumatraProcess.StartInfo.Arguments = 
                String.Format("-reuse-instance -page {2} \"{1}\"", this.Handle.ToInt32(), WhichFile, WhichPage);
            sumatraProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            try
	        {
		        sumatraProcess.Start();
	        }
	        catch (System.ComponentModel.Win32Exception Ex)
	        {
                // Only a Win32Exception, such as a missing viewer executable, is reported. Other
                // exceptions propagate.
                MessageBox.Show(this, String.Format(
                    "Starting process '{0}' has failed.\r\nSystem message: '{1}'",
                    sumatraProcess.StartInfo.FileName, Ex.Message),
                    "SumatraHelpWindow",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
	        }
            // Closes whether or not the viewer started, which releases this window in the
            // dispatcher.
            this.Close();
        }
        
        public void ActivateHTMLCtrl()
        {
            HTMLBrowseCtl.Focus();
        }
    }
}
