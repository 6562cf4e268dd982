/*
 * Declares the managed view of a COM text-editor control. IDalreLiaor holds the properties and
 * methods a host calls on the control. IDalreLiaorEvents holds the callbacks the control raises,
 * and one delegate per event lets .NET code subscribe to them. IDalreLiaorEvents_Event ties that
 * event interface to a provider type through ComEventInterface, so adding a handler goes through
 * the provider to the COM side. Nothing here holds state or runs code: all behaviour sits in the
 * COM object these declarations reach.
 */
namespace DalreLia
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// No InterfaceType attribute is given, so the runtime treats this ComImport interface as dual
    /// and binds early-bound calls by vtable slot in declaration order. Members must not be
    /// reordered, inserted or removed unless the COM type changes the same way. Late-bound callers
    /// go by the DispIds instead.
    /// </summary>
    [ComImport, TypeLibType((short) 0x1040), Guid("FFD550BB-85C9-45C6-9925-88D819EF523B")]
    public interface IDalreLiaor
    {
        /// <summary>
        /// The three Font members share one DispId because COM tells a property get, a put and a
        /// putref apart by invoke kind, not by id.
        /// </summary>
        [DispId(-512), ComAliasName("stdole.IFontDisp")]
        stdole.IFontDisp Font { [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// let_Font passes the font by value, which is the put form; set_Font below passes it by
        /// reference, which is the putref form.
        /// </summary>
        [DispId(-512)]
        void let_Font([In, MarshalAs(UnmanagedType.Interface), ComAliasName("stdole.IFontDisp")] stdole.IFontDisp Value);
        [DispId(-512)]
        void set_Font([In, MarshalAs(UnmanagedType.Interface), ComAliasName("stdole.IFontDisp")] ref stdole.IFontDisp Value);
        [DispId(201)] bool Visible { get; set; }
        [DispId(202)] bool AutoScroll { get; set; }
        [DispId(203)] bool AutoSize { get; set; }
        [DispId(204)] TxActiveFormBorderStyle AxBorderStyle { get; set; }
        [DispId(-518)] string Caption { get; set; }
        [DispId(-501)] uint Color { get; set; }
        [DispId(205)] bool KeyPreview { get; set; }
        [DispId(209)] bool Active { get; }
        [DispId(210)] bool DropTarget { get; set; }
        [DispId(211)] string HelpFile { get; set; }
        [DispId(215)] bool DockSite { get; set; }
        [DispId(216)] bool DoubleBuffered { get; set; }
        [DispId(217)] bool AlignDisabled { get; }
        [DispId(-514)] bool Enabled { get; set; }
        [DispId(226)] string ShowText { get; set; }
        [DispId(227)] uint BgrColor { get; set; }
        [DispId(228)] string HighlightSet { get; set; }
        [DispId(229)] int ReadOnly { get; set; }
        [DispId(230)] int XCoord { get; set; }
        [DispId(231)] int YCoord { get; set; }
        [DispId(219)] string Current_Line { get; set; }
        [DispId(220)] string Current_Word { get; set; }
        [DispId(222)] int TextCursorIndex { get; set; }
        [DispId(225)] uint CurrentLineColor { get; set; }
        [DispId(234)] int ModifiedFlag { get; set; }
        [DispId(236)] int ParentEditorWindowHandle { get; set; }
        [DispId(235)] string DisplayList { get; set; }
        [DispId(237)] string CompleteList { get; set; }
        [DispId(238)] int ProposalOptions { get; set; }
        [DispId(239)] TxProposalType ProposalType { get; set; }
        [DispId(240)] string ProposalColumns { get; set; }
        [DispId(241)] int SecondProposalOptions { get; set; }
        [DispId(249)] TxProposalType SecondProposalType { get; set; }
        [DispId(250)] string SecondPoprosalColumns { get; set; }
        /// <summary>
        /// Takes a bit combination of TxSTSyntaxOptions; for example, ssCppComments | ssFint goes
        /// across as 17.
        /// </summary>
        [DispId(252)] TxSTSyntaxOptions DisplaySTSyntaxOptions { get; set; }
        [DispId(256)] int PrimeProposalWidth { get; set; }
        [DispId(257)] int SecondProposalWidth { get; set; }
        [DispId(258)] string PrimeEndOfTokenChar { get; set; }
        [DispId(259)] string SecondEndOfTokenChar { get; set; }
        [DispId(260)] string PrimeShortCutKey { get; set; }
        [DispId(261)] string SecondShortCutKey { get; set; }
        [DispId(262)] string PrimeTriggerChars { get; set; }
        [DispId(263)] string SecondTriggerChars { get; set; }
        [DispId(264)] int PrimeTimerInterval { get; set; }
        [DispId(265)] int SecondTimerInterval { get; set; }
        [DispId(266)] int PrimeNbItemsInWindow { get; set; }
        [DispId(267)] int SecondNbItemsInWindow { get; set; }
        [DispId(268)] string SecondProposalInsertList { get; set; }
        [DispId(269)] string SecondProposalItemList { get; set; }
        [DispId(272)] string HighlightFontString { get; set; }
        [DispId(274)] int EmuTabSize { get; set; }
        [DispId(275)] string EditorOptions { get; set; }
        [DispId(276)] string AvailableOptions { get; }
        /// <summary>
        /// Method ids are written in hex but share the single id space of the properties. For
        /// example, 0xce to 0xd0 are 206 to 208 and 0xd4 to 0xd6 are 212 to 214, which fill the
        /// gaps around KeyPreview (205), the ids 209 to 211 and DockSite (215). A new member needs
        /// a number unused in both lists.
        /// </summary>
        [DispId(0xce)]
        void Cut_Clip();
        [DispId(0xcf)]
        void Copy_Clip();
        [DispId(0xd0)]
        void Paste_Clip();
        [DispId(0xd4)]
        void Undo_Clip();
        [DispId(0xd5)]
        void Redo_Clip();
        [DispId(0xd6)]
        void SelectAll_Clip();
        [DispId(0xda)]
        void Find_Clip([In, MarshalAs(UnmanagedType.BStr)] string SearchStr, [In] int FindStart, [In] int FindLen, [In] int Options);
        [DispId(0xdd)]
        void InsertAtCursor([In, MarshalAs(UnmanagedType.BStr)] string Tekst);
        /// <summary>
        /// This method and XYToCursorIndex below carry the same three values in opposite
        /// directions, and each hands its results back through out parameters rather than a return
        /// value.
        /// </summary>
        [DispId(0xdf)]
        void CursorIndexToXY([In] int CurIdx, out int TextX, out int TextY);
        [DispId(0xe0)]
        void XYToCursorIndex([In] int TextX, [In] int TextY, out int CurIdx);
        [DispId(0xe8)]
        void LoadLinesFromFile([In, MarshalAs(UnmanagedType.BStr)] string FileName);
        [DispId(0xe9)]
        void SaveLinesToFile([In, MarshalAs(UnmanagedType.BStr)] string FileName);
        /// <summary>
        /// These two methods mirror each other, as the pair above does: each takes one coordinate
        /// pair as input and returns the other pair through out parameters.
        /// </summary>
        [DispId(0xf2)]
        void XYCoordToDisplay([In] int TextLine, [In] int TextChar, out int ScreenX, out int ScreenY);
        [DispId(0xf3)]
        void DisplayToXYCoord([In] int ScreenX, [In] int ScreenY, out int TextLine, out int TextChar);
        /// <summary>
        /// X and Y are in/out, so the caller supplies starting values and reads back what the
        /// control wrote, alongside the int result.
        /// </summary>
        [DispId(0xf4)]
        int GetBookMark([In] int BookMark, [In, Out] ref int X, [In, Out] ref int Y);
        /// <summary>
        /// Takes the same BookMark number that GetBookMark and ClearBookMark use, so all three
        /// address one slot per number.
        /// </summary>
        [DispId(0xf5)]
        void SetBookMark([In] int BookMark, [In] int X, [In] int Y);
        [DispId(0xf6)]
        void ClearBookMark([In] int BookMark);
        [DispId(0xf7)]
        int CaretInView();
        [DispId(0xf8)]
        void EnsureCursorPosVisible([In] bool ForceToMiddle);
        /// <summary>
        /// Takes its lists, kind and screen position as arguments for this one call, while
        /// PrimeProposalExecute takes none.
        /// </summary>
        [DispId(0xfb)]
        void SecondProposalExecute([In, MarshalAs(UnmanagedType.BStr)] string DisplayList, [In, MarshalAs(UnmanagedType.BStr)] string CompleteList, [In] TxProposalType ProposalType, [In] int ProposalPosX, [In] int ProposalPosY);
        [DispId(0xfd)]
        void SecondProposalCancel();
        [DispId(0xfe)]
        void PrimeProposalExecute();
        [DispId(0xff)]
        void PrimeProposalCancel();
        /// <summary>
        /// NewVisible is an int rather than a bool, and the dialog's outcome comes back in
        /// OutResult, not as a return value.
        /// </summary>
        [DispId(270)]
        void InternalFindReplaceDlg([In] int NewVisible, [In, MarshalAs(UnmanagedType.BStr)] string InitFind, [In, MarshalAs(UnmanagedType.BStr)] string InitReplace, out int OutResult);
        [DispId(0x10f)]
        int InternalSelectFontDialog();
        /// <summary>
        /// parameter is in/out, so one variable carries a number into the call and holds whatever
        /// the control left there afterwards, beside the string result.
        /// </summary>
        [DispId(0x111)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDebugInfo([In] int command, [In, Out] ref int parameter);
    }

    /// <summary>
    /// ComVisible(false) keeps this delegate out of COM type export. Each delegate in this
    /// namespace copies the parameter list and ref/out modes of one IDalreLiaorEvents member, and
    /// the two must stay in step for handlers to be wired.
    /// </summary>
    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnActivateEventHandler();

    /// <summary>
    /// The control calls these members by DispId, so changing a number stops that event from
    /// reaching its handler.
    /// </summary>
    [ComImport, Guid("76629B13-8766-4AEE-9DC8-85BD44CFA458"), InterfaceType((short) 2), TypeLibType((short) 0x1000)]
    public interface IDalreLiaorEvents
    {
        /// <summary>
        /// DispIds in this event interface reuse values from IDalreLiaor; the two interfaces have
        /// separate id spaces, so the overlap is not a clash.
        /// </summary>
        [PreserveSig, DispId(0xc9)]
        void OnActivate();
        [PreserveSig, DispId(0xca)]
        void OnClick();
        [PreserveSig, DispId(0xcb)]
        void OnCreate();
        [PreserveSig, DispId(0xcc)]
        void OnDblClick();
        [PreserveSig, DispId(0xcd)]
        void OnDestroy();
        [PreserveSig, DispId(0xce)]
        void OnDeactivate();
        /// <summary>
        /// Key is in/out, so a handler may overwrite it and the new value goes back to the caller.
        /// </summary>
        [PreserveSig, DispId(0xcf)]
        void OnKeyPress([In, Out] ref short Key);
        [PreserveSig, DispId(0xd0)]
        void OnMouseEnter();
        [PreserveSig, DispId(0xd1)]
        void OnMouseLeave();
        [PreserveSig, DispId(210)]
        void OnPaint();
        /// <summary>
        /// CurrWord is in/out, while CompleteList and DisplayList are out, so every implementation
        /// must assign both before returning, as C# requires.
        /// </summary>
        [PreserveSig, DispId(0xd3)]
        void OnShowCtx([In, MarshalAs(UnmanagedType.BStr)] string Line, [In] int PosInLine, [In, MarshalAs(UnmanagedType.BStr), Out] ref string CurrWord, [MarshalAs(UnmanagedType.BStr)] out string CompleteList, [MarshalAs(UnmanagedType.BStr)] out string DisplayList);
        [DispId(0xd4)]
        void OnContextHelp([In, MarshalAs(UnmanagedType.BStr)] string CurrWord, [In, MarshalAs(UnmanagedType.BStr)] string CurrLine, [In] int CursorPos);
        /// <summary>
        /// Special, FgColor and BgColor are in/out, so a handler sets a line's colours by writing
        /// new values into them.
        /// </summary>
        [DispId(0xd5)]
        void OnSpecialLineColors([In] int Line, [In, Out] ref int Special, [In, Out, ComAliasName("stdole.OLE_COLOR")] ref uint FgColor, [In, Out, ComAliasName("stdole.OLE_COLOR")] ref uint BgColor);
        [DispId(0xd6)]
        void OnEditorKeyDown([In, Out] ref short Key, [In] int ShiftState);
        [DispId(0xd7)]
        void OnEditorKeyPress([In, Out] ref short Key);
        [DispId(0xd8)]
        void OnEditorKeyUp([In, Out] ref short Key, [In] int ShiftState);
        /// <summary>
        /// aCursor is in/out, so a handler can replace the value for the given character and line
        /// position.
        /// </summary>
        [DispId(0xd9)]
        void OnEditorMouseCursor([In] int CharIndex, [In] int LineIndex, [In, Out] ref int aCursor);
        [DispId(0xda)]
        void OnShowSecondProposal();
        /// <summary>
        /// Level, IndexToDisplay, Key and DisplayString all return to the caller after the handler
        /// runs, while CurrentIndex is input only.
        /// </summary>
        [DispId(0xdb)]
        void OnSecondParameterToken([In] int CurrentIndex, [In, Out] ref int Level, [In, Out] ref int IndexToDisplay, [In, Out] ref short Key, [In, MarshalAs(UnmanagedType.BStr), Out] ref string DisplayString);
        /// <summary>
        /// CurrentInput, X, Y and CanExecute are all in/out, so one handler can change the input
        /// text, move the position and set the flag in a single call.
        /// </summary>
        [DispId(220)]
        void OnSecondCompletionExecute([In] TxProposalType Kind, [In, MarshalAs(UnmanagedType.BStr), Out] ref string CurrentInput, [In, Out] ref int X, [In, Out] ref int Y, [In, Out] ref bool CanExecute);
        /// <summary>
        /// Value is in/out here, whereas OnSecondAfterCodeCompletion below receives it by value
        /// only, so a rewrite of Value must happen in this event.
        /// </summary>
        [DispId(0xdd)]
        void OnSecondCodeCompletion([In, MarshalAs(UnmanagedType.BStr), Out] ref string Value, [In] int ShiftState, [In] int Index, [In] short EndTokenChar);
        [DispId(0xde)]
        void OnSecondClose();
        [DispId(0xdf)]
        void OnSecondProposalChange([In] int Aindex);
        [DispId(0xe0)]
        void OnSecondProposalCancelled();
        [DispId(0xe1)]
        void OnSecondAfterCodeCompletion([In, MarshalAs(UnmanagedType.BStr)] string Value, [In] int ShiftState, [In] int Index, [In] short EndToken);
        [DispId(0xe2)]
        void OnPrimeProposalChange([In] int Aindex);
        [DispId(0xe3)]
        void OnDropFiles([In] int X, [In] int Y, [In, MarshalAs(UnmanagedType.BStr)] string AFiles);
        [DispId(0xe4)]
        void OnGutterClick([In] TxMouseButton Button, [In] int X, [In] int Y, [In] int Line);
    }

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnClickEventHandler();

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnContextHelpEventHandler([In, MarshalAs(UnmanagedType.BStr)] string CurrWord, [In, MarshalAs(UnmanagedType.BStr)] string CurrLine, [In] int CursorPos);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnCreateEventHandler();

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnDblClickEventHandler();

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnDeactivateEventHandler();

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnDestroyEventHandler();

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnDropFilesEventHandler([In] int X, [In] int Y, [In, MarshalAs(UnmanagedType.BStr)] string AFiles);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnEditorKeyDownEventHandler([In, Out] ref short Key, [In] int ShiftState);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnEditorKeyPressEventHandler([In, Out] ref short Key);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnEditorKeyUpEventHandler([In, Out] ref short Key, [In] int ShiftState);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnEditorMouseCursorEventHandler([In] int CharIndex, [In] int LineIndex, [In, Out] ref int aCursor);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnGutterClickEventHandler([In] TxMouseButton Button, [In] int X, [In] int Y, [In] int Line);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnKeyPressEventHandler([In, Out] ref short Key);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnMouseEnterEventHandler();

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnMouseLeaveEventHandler();

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnPaintEventHandler();

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnPrimeProposalChangeEventHandler([In] int Aindex);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnSecondAfterCodeCompletionEventHandler([In, MarshalAs(UnmanagedType.BStr)] string Value, [In] int ShiftState, [In] int Index, [In] short EndToken);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnSecondCloseEventHandler();

    /// <summary>
    /// Value is ref here to match OnSecondCodeCompletion. The attribute order differs from the
    /// interface, but that does not change the marshalling.
    /// </summary>
    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnSecondCodeCompletionEventHandler([In, Out, MarshalAs(UnmanagedType.BStr)] ref string Value, [In] int ShiftState, [In] int Index, [In] short EndTokenChar);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnSecondCompletionExecuteEventHandler([In] TxProposalType Kind, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string CurrentInput, [In, Out] ref int X, [In, Out] ref int Y, [In, Out] ref bool CanExecute);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnSecondParameterTokenEventHandler([In] int CurrentIndex, [In, Out] ref int Level, [In, Out] ref int IndexToDisplay, [In, Out] ref short Key, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string DisplayString);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnSecondProposalCancelledEventHandler();

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnSecondProposalChangeEventHandler([In] int Aindex);

    /// <summary>
    /// CompleteList and DisplayList are out parameters, so any method bound to this delegate must
    /// assign both.
    /// </summary>
    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnShowCtxEventHandler([In, MarshalAs(UnmanagedType.BStr)] string Line, [In] int PosInLine, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string CurrWord, [MarshalAs(UnmanagedType.BStr)] out string CompleteList, [MarshalAs(UnmanagedType.BStr)] out string DisplayList);

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnShowSecondProposalEventHandler();

    [ComVisible(false)]
    public delegate void IDalreLiaorEvents_OnSpecialLineColorsEventHandler([In] int Line, [In, Out] ref int Special, [In, Out, ComAliasName("stdole.OLE_COLOR")] ref uint FgColor, [In, Out, ComAliasName("stdole.OLE_COLOR")] ref uint BgColor);

    /// <summary>
    /// Values are implicit: ptFullEntries01 is 0 and ptFreeHint is 1. These are the ints that cross
    /// COM for ProposalType, SecondProposalType and the Kind argument.
    /// </summary>
    public enum TxProposalType { ptFullEntries01, ptFreeHint }

    public enum TxMouseButton { }

    public enum TxActiveFormBorderStyle { }

    /// <summary>
    /// Bit set; the two editors name the same bits in two ways.
    /// </summary>
    public enum TxSTSyntaxOptions
    {
        /// <summary>
        /// Each ss name is one bit, so options combine with |. For example, ssCppComments |
        /// ssNestedComments | ssFint gives 19, and (value &amp; ssFint) != 0 tests a single bit.
        /// </summary>
        ssCppComments = 1, ssNestedComments = 2, ssSpecProc = 4, ssVerifCondition = 8, ssFint = 16,
        /// <summary>
        /// The aliases take the ss values, so STSyntaxOption_AllowCppComments and ssCppComments are
        /// both 1 and compare equal. ToString on such a value may print either name.
        /// </summary>
        STSyntaxOption_AllowCppComments = ssCppComments, STSyntaxOption_AllowNestedComments = ssNestedComments,
        STSyntaxOption_ColorizeSpecProc = ssSpecProc, STSyntaxOption_ColorizeVerifCond = ssVerifCondition, STSyntaxOption_UseFINTExtendedSyntax = ssFint
    }

    /// <summary>
    /// Values run implicitly from eoAutoIndent = 0 to eoTabsToSpaces = 8 as positions, not bits.
    /// For example, eoDragDropEditing | eoEnhanceEndKey gives 3, which is eoGroupUndo.
    /// </summary>
    public enum TxEditorOptions { eoAutoIndent, eoDragDropEditing, eoEnhanceEndKey, eoGroupUndo, eoScrollPastEol, eoShowScrollHint, eoSmartTabDelete, eoSmartTabs, eoTabsToSpaces }

    /// <summary>
    /// ComEventInterface names the source interface and a provider type. When .NET code adds or
    /// removes a handler through this interface, the runtime routes the call to
    /// IDalreLiaorEvents_EventProvider, which manages the connection to the COM object.
    /// </summary>
    [ComEventInterface(typeof(IDalreLiaorEvents), typeof(IDalreLiaorEvents_EventProvider))]
    public interface IDalreLiaorEvents_Event
    {
    }
}
