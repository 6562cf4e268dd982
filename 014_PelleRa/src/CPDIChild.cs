namespace PelleRa
{
    using System;
    using System.IO;
    using System.Drawing.Printing;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;
    using PelleRa.Public;

/// <summary>
/// Base MDI child window for editors. Holds a modified flag, a lock state, a link to the project
/// item it shows, and the print settings used by editors that support printing.
/// </summary>
public class CPDIChild : Form
{
    private bool m_Modified;
    private string m_ContentName;
    protected bool IsContentLocked;
    public object MasterProject;
    public object DisplayElement;

    public CPDIChild()
    {
        m_Modified = false;
        FormClosing += new FormClosingEventHandler(this.OnCloseWindow);
        Load += new EventHandler(this.OnLoadWindow);     //to translate window content from dict file
        Activated += new EventHandler(this.OnWindowActive);
        // Starts locked, so Modified reflects only the explicit flag until LockContents(false) is
        // called.
        IsContentLocked = true;
    }

    private void OnWindowActive(object sender, EventArgs e)
    {
        //to action performed when this view is activated
        if (this.DisplayElement != null && this.MasterProject != null)
        {
            ICPDevAppMainWindow mw = this.MdiParent as ICPDevAppMainWindow;
            if (mw != null)
            {
                mw.SelectTreeNodeByProjectItem(this.DisplayElement, this.MasterProject);
            }
        }
    }

    private void OnCloseWindow(object sender, FormClosingEventArgs e)
    {
        // When the MDI parent closes, children return without asking to save or calling
        // DestroyWindowNotifyProcedure.
        if (e.CloseReason == CloseReason.MdiFormClosing)
        {
            return;
        }
        e.Cancel = false;
        // Only an embedded editor or a window tied to a project element is asked to save; other
        // windows close without a prompt.
        if (this.IsEmbeddedEditor || this.DisplayElement != null)
        {
            // Modified is always true while the content is unlocked, so an unlocked editor always
            // asks on close.
            if (this.Modified == true)
            {
                // The answer is also stored in DialogResult, so the closing code can read which
                // choice was made.
                DialogResult rv = this.DialogResult = ShowModifiedMessageOnClose();
                switch (rv)
                {
                    case DialogResult.Cancel: { e.Cancel = true; break; }
                    case DialogResult.Yes: //send entries to project
                        {
                            // An embedded editor saves through its own override; any other editor
                            // writes back to the project item through StoreDataToMaster.
                            if (this.IsEmbeddedEditor)
                                this.SaveEmbeddedEditorContent();
                            else
                                this.StoreDataToMaster();
                            break;
                        }
                    // Any other dialog result is treated like No: the window closes without
                    // saving.
                    default:
                    case DialogResult.No: { break; }
                }
            }
        }
        // The notify hook runs only when the close goes ahead, never after Cancel.
        if (!e.Cancel)
        {
                this.DestroyWindowNotifyProcedure();
        }
    }

    /// <summary>
    /// The default button is Button3 (Cancel), so pressing Enter keeps the window open.
    /// </summary>
    public virtual DialogResult ShowModifiedMessageOnClose()
    {
        return MessageBox.Show("Item \"" + this.ContentName + "\" has been changed. Save changes ?", "Closing the edit window ", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
    }

    private void OnLoadWindow(object sender, EventArgs e)
    {
        //called when form loaded
        this.LoadLanguageStrings();
    }

    public virtual void LockContents(bool Lock_Unlock)
    {
        // Setting the current state again does nothing, so overrides can rely on being called only
        // for a real change.
        if (Lock_Unlock == IsContentLocked) return; //no change
        IsContentLocked = Lock_Unlock;
    }

    public virtual bool LoadDataFromMaster()
    {
        return true;
    }

    public virtual bool StoreDataToMaster()
    {
        return true;
    }

    //---------- M O D I F I E D  p r o p. ---------------
    public virtual bool Modified //tells what need to do with data
    {
        get
        {
            // An unlocked editor counts as modified whatever the flag says; setting the flag to
            // false has no effect until the content is locked again.
            return ((!IsContentLocked) || m_Modified);
        }
        set
        {
            m_Modified = value;
        } //User define about modification has ocured
    }

    public string ContentName
    {
        set
        {
            m_ContentName = value;
        }
        get
        {
            return m_ContentName;
        }
    } //accessed by the view manager

    //---------- M O D I F I E D  p r o p.  E N D --------

    public virtual bool SaveToStream(Stream os)   //ask to save
    {
        return false;
    }

    /// <summary>
    /// Returns false and shows the lock message when content is locked. Call it before applying a
    /// user edit.
    /// </summary>
    protected bool CanEditContent()
    {
        if (this.IsContentLocked == true)
        {
            this.ShowDisableContentMessage();
            return false;
        }
        return true;
    }

    public virtual void ShowDisableContentMessage()
    {
        string dispStr = "Code can not be modified because the item is locked.";
        MessageBox.Show(dispStr, "PelleRa", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Locks and then unlocks again, so overrides of LockContents can commit the current content
    /// without leaving it locked. Does nothing while locked.
    /// </summary>
    public void DoContentShapshot()
    {
        //enters only when unlocked.
        if (!this.IsContentLocked)
        {
            this.LockContents(true);
            this.LockContents(false);
        }
    }

    public virtual void DoPrintCurrentDocument(bool ShowSelectPrinterDialog)
    {
        MessageBox.Show("Function not implemented", "PelleRa", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public virtual void DoPrintCurrentDocumentEx(bool ShowSelectPrinterDialog, PrinterSettings ps, PrintDocument pdoc)
    {
        this.DoPrintCurrentDocument(ShowSelectPrinterDialog);
    }

    public virtual void CurrentPOU_PrintSettings(object sender, PrintPageEventArgs e, PrintDocSettings pds)
    { }

    /// <summary>
    /// Draws one page; returns whether more pages follow.
    /// </summary>
    public virtual bool CurrentPOU_PrintPage(object sender, PrintPageEventArgs e, PrintDocSettings pds)
    {
        return false;
    }

    public virtual bool NeedsSearchTab { get { return true; } }

    /// <summary>
    /// onlineManager is the online view of the running target; the editor shows live values until
    /// ExitExecutionMode.
    /// </summary>
    public virtual void EnterExecutionMode(object onlineManager)
    { }

    public virtual void ExitExecutionMode()
    { }

    public virtual void DestroyWindowNotifyProcedure()
    {
        //for Graphical editors, called after close file
    }

    public virtual void LoadLanguageStrings()
    {
        //implemented in user derived child window for translation.
    }

    public virtual void GotoCodeLine(int CodeLine, CompilerReportMode Mode)
    { }

    public virtual void NotifyUserConfigurationChanged()
    {
        //event fired when configuration language or user preferences are changed
    }

    public virtual void SetCodeCursor(int CodeLine, int OffsetLine)
    {
    }

    public virtual bool SetupContent(int LanguageCode, string ProjectName, string ContentName, int ContentType, bool NewElement)
    {
        return true;
    }

    public virtual void DoAction(int action)
    {
    }

    public virtual void NotifyProjectContentChange()  //project was changed, need refresh
    {
    }

    //------------------- EMBEDDED EDITOR FEATURES ------------------------
    public bool IsEmbeddedEditor {get; set;}

    public event EventHandler EmbeddedXMLStringChanged;

    public virtual void SaveEmbeddedEditorContent()
    {}

    /// <summary>
    /// Raises EmbeddedXMLStringChanged; does nothing if nobody has subscribed.
    /// </summary>
    protected void XMLStringChanged()
    {
        EventHandler handler = EmbeddedXMLStringChanged;
        if (handler != null) handler(this, EventArgs.Empty);
    }
    //------------------- EMBEDDED EDITOR FEATURES ------------------------

    //------------------- U S E R ' S  P R I N T ATTRIBUTES ------------------------
    protected int borderPadding = 10; //distance between paper border to image 
    protected int marginTop = 10;    //mm - printer's top-margin
    protected int marginBottom = 40; //mm - printer's bottom-margin
    protected int marginLeft = 10;   //mm - printer's left-margin
    protected int marginRight = 40;  //mm - printer's right-margin

    protected int pageX;
    protected int pageY;

    protected int pageNumber;
    protected double contentScale = 1.0;

    /// <summary>
    /// One bit for each of the properties below, from 0x01 (border) to 0x80 (page number); 0xff
    /// turns them all on.
    /// </summary>
    protected int frameCheckBoxes = 0xff; // <----- flags ----------                 //Information to be printed on frame/title-box.

    //state bits of UserPrintSetup frameCheckBoxes
    public int MarginTop { get { return marginTop; } set { marginTop = value; } }
    public int MarginBottom { get { return marginBottom; } set { marginBottom = value; } }
    public int MarginLeft { get { return marginLeft; } set { marginLeft = value; } }
    public int MarginRight { get { return marginRight; } set { marginRight = value; } }
    public double ContentScale { get { return contentScale; } set { contentScale = value; } }
    /// <summary>
    /// These setters set the bit for true and clear it for false.
    /// </summary>
    public bool IsBorder { get { return ((frameCheckBoxes & 0x01) > 0); } set { frameCheckBoxes = (value ? frameCheckBoxes | 0x01 : frameCheckBoxes & ~0x01); } }
    public bool IsTable { get { return ((frameCheckBoxes & 0x02) > 0); } set { frameCheckBoxes = (value ? frameCheckBoxes | 0x02 : frameCheckBoxes & ~0x02); } }
    public bool IsTitle { get { return ((frameCheckBoxes & 0x04) > 0); } set { frameCheckBoxes = (value ? frameCheckBoxes | 0x04 : frameCheckBoxes & ~0x04); } }
    public bool IsProjectName { get { return ((frameCheckBoxes & 0x08) > 0); } set { frameCheckBoxes = (value ? frameCheckBoxes | 0x08 : frameCheckBoxes & ~0x08); } }
    public bool IsPouName { get { return ((frameCheckBoxes & 0x10) > 0); } set { frameCheckBoxes = (value ? frameCheckBoxes | 0x10 : frameCheckBoxes & ~0x10); } }
    public bool IsFilename { get { return ((frameCheckBoxes & 0x20) > 0); } set { frameCheckBoxes = (value ? frameCheckBoxes | 0x20 : frameCheckBoxes & ~0x20); } }
    public bool IsDate { get { return ((frameCheckBoxes & 0x40) > 0); } set { frameCheckBoxes = (value ? frameCheckBoxes | 0x40 : frameCheckBoxes & ~0x40); } }
    public bool IsPageNumber { get { return ((frameCheckBoxes & 0x80) > 0); } set { frameCheckBoxes = (value ? frameCheckBoxes | 0x80 : frameCheckBoxes & ~0x80); } }
    //bits of UserPrintSetup frameCheckBoxes

    protected FrameTable frameTable = new FrameTable(0, 0);  //<--- Frame/title-box element

    //user preferences
    protected int fitType = 4;
    protected float printScale = 1;
    protected float userScale = 1.5f;

        //------------------- U S E R ' S  P R I N T ATTRIBUTES ------------------------
    }
}
