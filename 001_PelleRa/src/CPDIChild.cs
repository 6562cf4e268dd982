/*
 * Provides the base MDI child window that shows one element (ShowingElement) of a project
 * (MasterDocument), together with a small message record. Activating the window asks an MDIForm
 * parent to select the element's tree node. Closing the window offers to store unsaved changes
 * through the StoreDataToMaster hook, then runs the DestroyWindowNotifyProcedure hook. The lock
 * state feeds the Modified property, and subclasses override the virtual methods to load, store,
 * print, lock and jump to code lines. MessageNotifier bundles a text, a severity and an optional
 * double-click callback with its parameter.
 */
using System;
using System.Windows.Forms;
using System.IO;
using PelleRa.CPD_Objects;
using PelleRa.STComp05;

namespace PelleRa
{
    /// <summary>
    /// Base form for document windows; most of its virtual members do nothing or return a fixed
    /// value until a subclass overrides them.
    /// </summary>
    public class CPDIChild : System.Windows.Forms.Form
    {
        private bool m_Modified;
        private string m_ContentName;
        /// <summary>
        /// Starts true in the constructor; while it is false, Modified reports true whatever
        /// m_Modified holds.
        /// </summary>
        protected bool IsContentLocked;

        public CPD_Project MasterDocument;
        public CPD_Objs ShowingElement;
        
        #region CPDIChild Constructor ----------------------------------------------------------------------------------------------------

        public CPDIChild()
        {
            this.m_Modified = false;

            // Handlers are wired in the constructor, so every subclass gets the close prompt,
            // language loading and tree sync without registering anything.
            this.FormClosing += this.OnCloseWindow;
            this.Load += this.OnLoadWindow;
            this.Activated += this.OnWindowActive;

            this.IsContentLocked = true;
        }
        #endregion --------------------------------------------------------------------------------------------------------------------

        #region CPDIChild Standard Events (Close/Load) -----------------------------------------------------------------------------------

        /// <summary>
        /// Does nothing unless both ShowingElement and MasterDocument are set and the MDI parent
        /// really is an MDIForm.
        /// </summary>
        void OnWindowActive(object sender, EventArgs e)
        {
            if (ShowingElement != null)
            {
                if (MasterDocument != null)
                {
                    MDIForm tParent = this.MdiParent as MDIForm;
                    if (tParent != null)
                    {
                        tParent.SelectTreeNodeByProjectItem(ShowingElement, MasterDocument);
                    }
                }
            }            
        }
        /*-----------------------------------------------------------------------------------------*/
        private void OnCloseWindow(object sender, FormClosingEventArgs e)
        {
            // When the whole MDI parent is closing, this returns before the save prompt and before
            // DestroyWindowNotifyProcedure; e.Cancel is left as it arrived.
            if (e.CloseReason == CloseReason.MdiFormClosing) { return; }                // System Close
            e.Cancel = false;

            // Windows with no ShowingElement skip the prompt and go straight to the destroy hook.
            if (ShowingElement != null)
                if (Modified)
                {
                    // Button3 is Cancel, so pressing Enter keeps the window open rather than
                    // saving or discarding.
                    switch (MessageBox.Show(String.Format(PelleRaShared.msg_a100, ContentName), PelleRaShared.msg_a098,
                                                                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3))
                    {
                        case DialogResult.Cancel:   // ----------------------------------------------------------------------------

                            e.Cancel = true;                                       // Discard Close
                            break;

                        case DialogResult.Yes:      // ----------------------------------------------------------------------------

                            // The bool result of the store is not consulted; the close continues
                            // either way.
                            StoreDataToMaster();                                // Store Data to Master
                            break;

                        case DialogResult.No:       // ----------------------------------------------------------------------------
                            break;

                    }
                }
            // Runs for Yes, No and unmodified closes, but not after Cancel.
            if (!e.Cancel) DestroyWindowNotifyProcedure();
        }
        /*-----------------------------------------------------------------------------------------*/
        private void OnLoadWindow(object sender, EventArgs e)
        {
            // After load DIChild:

            // 1. Language String
            this.LoadLanguageStrings();
        }
        #endregion //------------------------------------------------------------------------------------------------------------------

        #region CPDIChild Available Virtual Methods --------------------------------------------------------------------------------------
        /// <summary>
        /// Base version only records the state; overrides can react to the change, for example by
        /// enabling or disabling editors.
        /// </summary>
        public virtual void LockContents(bool Lock_Unlock)
        {
            // Asking for the state already held returns at once and leaves the field untouched.
            if (Lock_Unlock == IsContentLocked) { return; }

            this.IsContentLocked = Lock_Unlock;
        }
        //-----------------------------------------------------------------------------------
        public virtual bool LoadDataFromMaster()
        {
            return true;
        }
        //-----------------------------------------------------------------------------------
        public virtual bool StoreDataToMaster()
        {
            return true;
        }
        //-----------------------------------------------------------------------------------
        public virtual bool Modified
        {
            get
            {
                // Non-short-circuit OR. Locked with m_Modified false gives false. Unlocked gives
                // true even if m_Modified is false, so an unlocked window always counts as
                // changed.
                return !this.IsContentLocked | this.m_Modified;
            }
            set
            {
                m_Modified = value;
            }
        }
        //-----------------------------------------------------------------------------------
         public string ContentName
        {
            get
            {
                return this.m_ContentName;
            }

            set
            {
                this.m_ContentName = value;
            }
        }
        //-----------------------------------------------------------------------------------
        public virtual bool SaveToStream(System.IO.Stream  os)
        {
            return false;
        }
        //-----------------------------------------------------------------------------------
        protected bool CanEditContent()
        {
            if (this.IsContentLocked)
            {
                MessageBox.Show(PelleRaShared.msg_a099, PelleRaShared.gPelleRaConst, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            } else
                return true;
        }
        //-----------------------------------------------------------------------------------
        public void DoContentShapshot()
        {
            // Only acts while unlocked. It locks and then unlocks through the virtual
            // LockContents, so an override runs both of its transitions. The base version simply
            // ends unlocked again. A locked window is left alone.
            if (!this.IsContentLocked)
            {
                this.LockContents(true);
                this.LockContents(false);
            }            
        }
        //-----------------------------------------------------------------------------------
        public virtual void DoPrintCurrentDocument(bool ShowSelectPrinterDialog)
        {
            // Base version only shows an information box; windows that can print override this.
            MessageBox.Show(PelleRaShared.msg_a116, PelleRaShared.gPelleRaConst, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        //-----------------------------------------------------------------------------------
        public virtual void DestroyWindowNotifyProcedure()
        {
           
        }
        //-----------------------------------------------------------------------------------
        public virtual void LoadLanguageStrings()
        {

        }
        //-----------------------------------------------------------------------------------
        public virtual void GotoCodeLine(int CodeLine, CompilerReport Mode)
        {

        }

        #endregion

    }
    //-------------------------------------------------------------------------------------------------------------------------

    public delegate void CustomDoubleClickHandler(object user);

    /// <summary>
    /// Plain data holder; its fields are public and set only by the constructors.
    /// </summary>
    public class MessageNotifier
    {
        public String DispText;

        public enum mnType { mnNone, mnHint, mnWarning, mnError, mnInformation, mnAsk };
        public mnType Mode;
        /// <summary>
        /// Stays null unless the four-argument constructor is used; pParam is stored alongside it.
        /// </summary>
        public CustomDoubleClickHandler handler;
        public object pParam;

        public MessageNotifier()
        {
            // The default constructor gives an empty text with mode mnNone and no callback.
            DispText = String.Empty;
            Mode = mnType.mnNone;
            handler = null;
            pParam = null;
        }

        public MessageNotifier(mnType Typ, String Komunikat)
        {
            DispText = Komunikat;
            Mode = Typ;
            handler = null;
            pParam = null;
        }
     
        public MessageNotifier(mnType Typ, String Komunikat, CustomDoubleClickHandler CallBackProc, object CallBackParam)
        {
            DispText = Komunikat;
            Mode = Typ;
            handler = CallBackProc;
            pParam = CallBackParam; 
        }
    }

}
