/*
 * Lists the calls PelleRaHelp makes on its help window, so another form can stand in for
 * HelpWindow. As an IWin32Window it can also be passed where an owner window is required.
 */
using System.Windows.Forms;

namespace PelleRa.HelpDispatcher
{
    /// <summary>
    /// The help window as PelleRaHelp drives it.
    /// </summary>
    public interface IHWDisp : IWin32Window
    {
        void SetWindowText(string HlpTitle);
        void OpenPDFHelpAtPage(string HlpFileName, int PageNumber);
        void OpenHTMLHelp(string HlpFileName);
        void SetMdiParent(Form fMDIParent);
        bool GetVisible();
        void SetShowInTaskbar(bool p);
        void Show();
        void Show(Form owr);
        void BringToFront();
        void ActivatePDFCtrl();
        void ActivateHTMLCtrl();
    }
}
