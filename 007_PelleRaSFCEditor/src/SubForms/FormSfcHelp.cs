using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PelleRa.SFCEditor.SubForms
{
    public partial class FormSfcHelp : Form
    {
        public FormSfcHelp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the help file (next to the editor assembly). HTML is shown as
        /// plain text, as in the help dispatcher's HelpWindow (WebBrowser shows nothing under Mono).
        /// </summary>
        public string file
        {
            set
            {
                try
                {
                    textBoxHelp.Lines = Regex.Split(WebUtility.HtmlDecode(Regex.Replace(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(FormSfcHelp).Assembly.Location), value)), "<[^>]*>", "")), "\r?\n");
                }
                catch (Exception E)
                {
                    textBoxHelp.Text = String.Format("The help page \"{0}\" is unavailable. System exception: \"{1}\".", value, E.Message);
                }
            }
        }
    }
}
