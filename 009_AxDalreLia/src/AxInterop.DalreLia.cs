/*
 * Hosts a COM editor control inside Windows Forms, creating it from the class id given to the base
 * constructor. Calls go out through the ocx field. AttachInterfaces fills that field once the
 * object exists. Until then, every forwarding member throws InvalidActiveXStateException, except
 * Font and Enabled, which fall back to the inherited Control values. Events come back in the other
 * direction: CreateSink advises a sink object, built with a reference to this wrapper, on the
 * control's IDalreLiaorEvents connection point. The internal Raise methods pass an event on to the
 * delegates that callers stored through the public event accessors. DetachSink undoes the
 * connection through the cookie that CreateSink saved.
 */
namespace AxDalreLia
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
    using System.Runtime.CompilerServices;
    
    /// <summary>
    /// DesignTimeVisible(true) lets the designer offer and show this wrapper. The Clsid attribute
    /// carries the same class id string that the constructor hands to AxHost, so both name one COM
    /// class.
    /// </summary>
    [DesignTimeVisibleAttribute(true)]
    [ClsidAttribute("{e920f4e8-4fb9-4355-aa0f-21c64f5384d5}")]
    public class AxDalreLiaor : AxHost
    {
        /// <summary>
        /// Typed view of the live COM object, through which every property and method call is made.
        /// It is null until AttachInterfaces casts the object successfully. Because every
        /// forwarding member tests it first, a call made too early fails with a descriptive
        /// InvalidActiveXStateException instead of a NullReferenceException.
        /// </summary>
        private DalreLia.IDalreLiaor ocx;

        /// <summary>
        /// Sink object handed to the connection point in CreateSink, constructed with this wrapper
        /// as its argument. Keeping it in a field keeps a managed reference to it for as long as
        /// the wrapper lives.
        /// </summary>
        private AxDalreLiaorEventMulticaster eventMulticaster;

        /// <summary>
        /// Handle for the advised connection, which DetachSink uses to disconnect. It is null if
        /// CreateSink never ran or threw before the assignment.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// Backing delegates for the public events, one field per event. Each starts as null,
        /// meaning no subscribers. The event accessors rebuild it with Delegate.Combine and
        /// Delegate.Remove, and the matching Raise method invokes it.
        /// </summary>
        private System.EventHandler OnOnActivateEvent;

        private System.EventHandler OnOnClickEvent;

        private System.EventHandler OnOnCreateEvent;

        private System.EventHandler OnOnDblClickEvent;

        private System.EventHandler OnOnDestroyEvent;

        private System.EventHandler OnOnDeactivateEvent;

        /// <summary>
        /// Events that carry data use their own handler delegate types with a control-specific
        /// argument class. The others use System.EventHandler with plain EventArgs.
        /// </summary>
        private IDalreLiaorEvents_OnKeyPressEventHandler OnOnKeyPressEvent;

        private System.EventHandler OnOnMouseEnterEvent;

        private System.EventHandler OnOnMouseLeaveEvent;

        private System.EventHandler OnOnPaintEvent;

        private IDalreLiaorEvents_OnShowCtxEventHandler OnOnShowCtxEvent;

        private IDalreLiaorEvents_OnContextHelpEventHandler OnOnContextHelpEvent;

        private IDalreLiaorEvents_OnSpecialLineColorsEventHandler OnOnSpecialLineColorsEvent;

        private IDalreLiaorEvents_OnEditorKeyDownEventHandler OnOnEditorKeyDownEvent;

        private IDalreLiaorEvents_OnEditorKeyPressEventHandler OnOnEditorKeyPressEvent;

        private IDalreLiaorEvents_OnEditorKeyUpEventHandler OnOnEditorKeyUpEvent;

        private IDalreLiaorEvents_OnEditorMouseCursorEventHandler OnOnEditorMouseCursorEvent;

        private System.EventHandler OnOnShowSecondProposalEvent;

        private IDalreLiaorEvents_OnSecondParameterTokenEventHandler OnOnSecondParameterTokenEvent;

        private IDalreLiaorEvents_OnSecondCompletionExecuteEventHandler OnOnSecondCompletionExecuteEvent;

        private IDalreLiaorEvents_OnSecondCodeCompletionEventHandler OnOnSecondCodeCompletionEvent;

        private System.EventHandler OnOnSecondCloseEvent;

        private IDalreLiaorEvents_OnSecondProposalChangeEventHandler OnOnSecondProposalChangeEvent;

        private System.EventHandler OnOnSecondProposalCancelledEvent;

        private IDalreLiaorEvents_OnSecondAfterCodeCompletionEventHandler OnOnSecondAfterCodeCompletionEvent;

        private IDalreLiaorEvents_OnPrimeProposalChangeEventHandler OnOnPrimeProposalChangeEvent;

        private IDalreLiaorEvents_OnDropFilesEventHandler OnOnDropFilesEvent;

        private IDalreLiaorEvents_OnGutterClickEventHandler OnOnGutterClickEvent;
        
        /// <summary>
        /// Only passes the class id string to AxHost, which creates the COM object from it later,
        /// as the host brings the control up. The constructor sets no field, so ocx, the sink and
        /// the cookie stay null until AxHost calls AttachInterfaces and CreateSink.
        /// </summary>
        public AxDalreLiaor() : 
                base("e920f4e8-4fb9-4355-aa0f-21c64f5384d5")
        {
        }

        /// <summary>
        /// Hidden serialization keeps the designer from writing this value into generated setup
        /// code, and Browsable(false) hides it from the property grid. The value lives in the COM
        /// object's own Visible, which is separate from the inherited Control.Visible that shows or
        /// hides the host window.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(201)]
        [BrowsableAttribute(false)]
		public virtual bool CtlVisible
		{
			get {
				// This guard opens every forwarding accessor. The exception names the member and
				// says whether a get, a set or a method call was attempted, so the stack trace
				// shows which early access failed.
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("CtlVisible", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.Visible;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("CtlVisible", AxHost.ActiveXInvokeKind.PropertySet);
				}
				// Writes straight through to the COM object and keeps no copy. A later read asks
				// the control again rather than returning a cached value.
				ocx.Visible = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(202)]
		public virtual bool AutoScroll
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("AutoScroll", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.AutoScroll;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("AutoScroll", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.AutoScroll = value;
			}
		}
        
        /// <summary>
        /// Reaches the COM object's AutoSize under a different name from the inherited
        /// Control.AutoSize, which still applies to the host window.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(203)]
		public virtual bool CtlAutoSize
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("CtlAutoSize", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.AutoSize;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("CtlAutoSize", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.AutoSize = value;
			}
		}
        
        /// <summary>
        /// The enum value crosses to COM without a range check. A C# enum can hold any value of its
        /// underlying type, so a number outside the declared members is handed to the control as
        /// is.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(204)]
		public virtual DalreLia.TxActiveFormBorderStyle AxBorderStyle
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("AxBorderStyle", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				// Returns the enum exactly as the control reports it. A value the enum does not
				// declare still comes back as a number, not as an error.
				return ocx.AxBorderStyle;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("AxBorderStyle", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.AxBorderStyle = value;
			}
		}
        
        /// <summary>
        /// -518 is the standard OLE dispatch id for a caption. Getting or setting it acts only on
        /// the COM object and does not touch the inherited Control.Text.
        /// </summary>
        [DispId(-518)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string Caption
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Caption", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.Caption;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Caption", AxHost.ActiveXInvokeKind.PropertySet);
				}
				// A null string is marshalled to the control as a null BSTR. The wrapper does not
				// turn it into an empty string first.
				ocx.Caption = value;
			}
		}
        
        /// <summary>
        /// ComAliasName records that the COM side stores an unsigned 32-bit OLE color, and -501 is
        /// the standard OLE back-color id. The getter and setter convert between that number and
        /// System.Drawing.Color on every call.
        /// </summary>
        [ComAliasName("System.UInt32")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(-501)]
		public virtual System.Drawing.Color Color
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Color", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				// OLE colors pack red in the low byte, then green, then blue (0x00BBGGRR). For
				// example, a stored 0x000000FF comes back as a Color with R=255, G=0, B=0.
				return AxHost.GetColorFromOleColor(ocx.Color);
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Color", AxHost.ActiveXInvokeKind.PropertySet);
				}
				// Converts the other way before writing. Color.FromArgb(255, 0, 0) becomes
				// 0x000000FF, and the alpha channel is not part of the OLE value. The uint cast
				// matches the interface's property type.
				ocx.Color = ((uint)(AxHost.GetOleColorFromColor(value)));
			}
		}
        
        /// <summary>
        /// Font does not throw InvalidActiveXStateException when the COM object is missing. It
        /// answers from the inherited Control font, so layout and designer code can read it at any
        /// point in the control's life.
        /// </summary>
        [BrowsableAttribute(true)]
		[DispId(-512)]
        [ComAliasName("stdole.IFontDisp")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override System.Drawing.Font Font
		{
			get {
				// The control's own font is used only when the object exists and PropsValid says
				// its properties can be read. Otherwise base.Font answers, which is the last font
				// assigned here or, if none was, the ambient font inherited from the parent.
				if (((ocx != null) 
							&& this.PropsValid())) {
					return AxHost.GetFontFromIFont(ocx.Font);
				}
				return base.Font;
			}
			set {
				// The conversion to IFontDisp runs before anything is stored, so if it throws,
				// base.Font keeps its old value.
				stdole.IFontDisp the_ocx = ((stdole.IFontDisp)(AxHost.GetIFontFromFont(value)));
				// base.Font is updated even when there is no COM object yet, so the fallback path
				// in the getter then returns the new font.
				base.Font = value;
				if ((ocx != null)) {
					// let_Font is the property-put, by-value form of the COM Font property. The
					// converted IFontDisp is passed, not the managed Font.
					ocx.let_Font(the_ocx);
				}
			}
		}
        
        [DispId(205)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool KeyPreview
		{
			// Reads the COM object's own KeyPreview flag. The wrapper itself does no key
			// filtering.
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("KeyPreview", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.KeyPreview;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("KeyPreview", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.KeyPreview = value;
			}
		}
        
        /// <summary>
        /// Get only, with no setter. Hidden from the property grid and from designer serialization,
        /// so it can be used only from code at run time.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(209)]
        [BrowsableAttribute(false)]
		public virtual bool Active
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Active", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.Active;
			}
		}
        
        /// <summary>
        /// The combination of Browsable(false) and Hidden serialization means this flag can be set
        /// only from code. That code must run after the COM object exists, because any earlier set
        /// throws.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [BrowsableAttribute(false)]
		[DispId(210)]
		public virtual bool DropTarget
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("DropTarget", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.DropTarget;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("DropTarget", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.DropTarget = value;
			}
		}
        
        [DispId(211)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [BrowsableAttribute(false)]
		public virtual string HelpFile
		{
			// Returns the string as the control holds it. A property with no value may come back
			// as null rather than empty.
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("HelpFile", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.HelpFile;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("HelpFile", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.HelpFile = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [BrowsableAttribute(false)]
		[DispId(215)]
		public virtual bool DockSite
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("DockSite", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.DockSite;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("DockSite", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.DockSite = value;
			}
		}
        
        /// <summary>
        /// This declaration hides the inherited, protected Control.DoubleBuffered. Reading or
        /// writing it through this class reaches only the COM object's flag, not the painting style
        /// of the host window.
        /// </summary>
        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(216)]
		public virtual bool DoubleBuffered
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("DoubleBuffered", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.DoubleBuffered;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("DoubleBuffered", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.DoubleBuffered = value;
			}
		}
        
        /// <summary>
        /// Get only. Like Active, it reports state the control keeps, and callers cannot change it
        /// through this wrapper.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(217)]
        [BrowsableAttribute(false)]
		public virtual bool AlignDisabled
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("AlignDisabled", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.AlignDisabled;
			}
		}
        
        /// <summary>
        /// Overrides Control.Enabled so that the host window and the COM object can be switched
        /// together. -514 is the standard OLE Enabled dispatch id.
        /// </summary>
        [DispId(-514)]
        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool Enabled
		{
			get {
				// Reading prefers the COM object's value once it exists and its properties are
				// valid. Before that, base.Enabled answers.
				if (((ocx != null) 
							&& this.PropsValid())) {
					return ocx.Enabled;
				}
				return base.Enabled;
			}
			set {
				// base.Enabled is set first, so the host window changes state even with no COM
				// object. The object gets the same value only if it already exists. When ocx is
				// null, only the host side records the change.
				base.Enabled = value;
				if ((ocx != null)) {
					ocx.Enabled = value;
				}
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(226)]
		public virtual string ShowText
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ShowText", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.ShowText;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ShowText", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.ShowText = value;
			}
		}
        
        /// <summary>
        /// Uses the same OLE color conversion as Color, under a control-specific id. For example,
        /// Color.FromArgb(0x10, 0x20, 0x30) is written as 0x00302010, with red in the low byte.
        /// </summary>
        [ComAliasName("System.UInt32")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(227)]
		public virtual System.Drawing.Color BgrColor
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("BgrColor", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return AxHost.GetColorFromOleColor(ocx.BgrColor);
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("BgrColor", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.BgrColor = ((uint)(AxHost.GetOleColorFromColor(value)));
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(228)]
		public virtual string HighlightSet
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("HighlightSet", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.HighlightSet;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("HighlightSet", AxHost.ActiveXInvokeKind.PropertySet);
				}
				// The string goes to the control without any parsing or validation on this side.
				ocx.HighlightSet = value;
			}
		}
        
        /// <summary>
        /// An int rather than a bool. Whatever integer is written is passed through without
        /// conversion or range check, and reads return the control's integer unchanged.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(229)]
		public virtual int ReadOnly
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ReadOnly", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.ReadOnly;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ReadOnly", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.ReadOnly = value;
			}
		}
        
        /// <summary>
        /// XCoord and YCoord are separate properties. Setting both takes two calls into the
        /// control, and between them the control holds the new X with the old Y.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(230)]
		public virtual int XCoord
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("XCoord", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.XCoord;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("XCoord", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.XCoord = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(231)]
		public virtual int YCoord
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("YCoord", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.YCoord;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("YCoord", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.YCoord = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(219)]
		public virtual string Current_Line
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Current_Line", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.Current_Line;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Current_Line", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.Current_Line = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(220)]
		public virtual string Current_Word
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Current_Word", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.Current_Word;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Current_Word", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.Current_Word = value;
			}
		}
        
        /// <summary>
        /// The index goes to the control unchecked. Negative values or values past the end of the
        /// text are not caught here.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(222)]
		public virtual int TextCursorIndex
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("TextCursorIndex", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.TextCursorIndex;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("TextCursorIndex", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.TextCursorIndex = value;
			}
		}
        
        /// <summary>
        /// Another OLE color round trip. A system color such as SystemColors.Window is sent as its
        /// system-color OLE code, with the high bit set, not as an RGB triple. The getter turns
        /// such a code back into the matching system color.
        /// </summary>
        [ComAliasName("System.UInt32")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(225)]
		public virtual System.Drawing.Color CurrentLineColor
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("CurrentLineColor", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return AxHost.GetColorFromOleColor(ocx.CurrentLineColor);
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("CurrentLineColor", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.CurrentLineColor = ((uint)(AxHost.GetOleColorFromColor(value)));
			}
		}
        
        /// <summary>
        /// An int flag owned by the control. Writing it here replaces the control's value directly;
        /// the wrapper does no tracking of its own.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(234)]
		public virtual int ModifiedFlag
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ModifiedFlag", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.ModifiedFlag;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ModifiedFlag", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.ModifiedFlag = value;
			}
		}
        
        /// <summary>
        /// Typed as int, so a window handle travels as a 32-bit value. An IntPtr such as
        /// Control.Handle has to be converted to int before it can be assigned.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(236)]
		public virtual int ParentEditorWindowHandle
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ParentEditorWindowHandle", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.ParentEditorWindowHandle;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ParentEditorWindowHandle", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.ParentEditorWindowHandle = value;
			}
		}
        
        /// <summary>
        /// DisplayList and CompleteList are plain strings. Any separators or structure inside them
        /// are read by the control, not by this wrapper.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(235)]
		public virtual string DisplayList
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("DisplayList", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.DisplayList;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("DisplayList", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.DisplayList = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(237)]
		public virtual string CompleteList
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("CompleteList", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.CompleteList;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("CompleteList", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.CompleteList = value;
			}
		}
        
        /// <summary>
        /// An int that the control reads as it sees fit. The wrapper neither combines nor checks
        /// its bits.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(238)]
		public virtual int ProposalOptions
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ProposalOptions", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.ProposalOptions;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ProposalOptions", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.ProposalOptions = value;
			}
		}
        
        /// <summary>
        /// Uses the same unchecked enum pass-through as AxBorderStyle. The second proposal has its
        /// own SecondProposalType with the same enum type.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(239)]
		public virtual DalreLia.TxProposalType ProposalType
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ProposalType", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.ProposalType;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ProposalType", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.ProposalType = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(240)]
		public virtual string ProposalColumns
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ProposalColumns", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.ProposalColumns;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ProposalColumns", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.ProposalColumns = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(241)]
		public virtual int SecondProposalOptions
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondProposalOptions", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.SecondProposalOptions;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondProposalOptions", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.SecondProposalOptions = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(249)]
		public virtual DalreLia.TxProposalType SecondProposalType
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondProposalType", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.SecondProposalType;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondProposalType", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.SecondProposalType = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(250)]
		public virtual string SecondPoprosalColumns
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondPoprosalColumns", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.SecondPoprosalColumns;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondPoprosalColumns", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.SecondPoprosalColumns = value;
			}
		}
        
        /// <summary>
        /// An enum from the interop assembly, forwarded unchanged in both directions.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(252)]
		public virtual DalreLia.TxSTSyntaxOptions DisplaySTSyntaxOptions
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("DisplaySTSyntaxOptions", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.DisplaySTSyntaxOptions;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("DisplaySTSyntaxOptions", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.DisplaySTSyntaxOptions = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(256)]
		public virtual int PrimeProposalWidth
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("PrimeProposalWidth", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.PrimeProposalWidth;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("PrimeProposalWidth", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.PrimeProposalWidth = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(257)]
		public virtual int SecondProposalWidth
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondProposalWidth", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.SecondProposalWidth;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondProposalWidth", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.SecondProposalWidth = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(258)]
		public virtual string PrimeEndOfTokenChar
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("PrimeEndOfTokenChar", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.PrimeEndOfTokenChar;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("PrimeEndOfTokenChar", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.PrimeEndOfTokenChar = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(259)]
		public virtual string SecondEndOfTokenChar
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondEndOfTokenChar", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.SecondEndOfTokenChar;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondEndOfTokenChar", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.SecondEndOfTokenChar = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(260)]
		public virtual string PrimeShortCutKey
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("PrimeShortCutKey", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.PrimeShortCutKey;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("PrimeShortCutKey", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.PrimeShortCutKey = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(261)]
		public virtual string SecondShortCutKey
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondShortCutKey", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.SecondShortCutKey;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondShortCutKey", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.SecondShortCutKey = value;
			}
		}
        
        /// <summary>
        /// The string is forwarded with no limit on its length or content. An empty string reaches
        /// the control as an empty BSTR, just as the caller gave it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(262)]
		public virtual string PrimeTriggerChars
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("PrimeTriggerChars", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.PrimeTriggerChars;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("PrimeTriggerChars", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.PrimeTriggerChars = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(263)]
		public virtual string SecondTriggerChars
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondTriggerChars", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.SecondTriggerChars;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondTriggerChars", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.SecondTriggerChars = value;
			}
		}
        
        /// <summary>
        /// PrimeTimerInterval and SecondTimerInterval are independent ints. Zero or negative values
        /// reach the control unchecked.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(264)]
		public virtual int PrimeTimerInterval
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("PrimeTimerInterval", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.PrimeTimerInterval;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("PrimeTimerInterval", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.PrimeTimerInterval = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(265)]
		public virtual int SecondTimerInterval
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondTimerInterval", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.SecondTimerInterval;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondTimerInterval", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.SecondTimerInterval = value;
			}
		}
        
        /// <summary>
        /// The item count is forwarded as given. No lower or upper bound is enforced on this side.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(266)]
		public virtual int PrimeNbItemsInWindow
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("PrimeNbItemsInWindow", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.PrimeNbItemsInWindow;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("PrimeNbItemsInWindow", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.PrimeNbItemsInWindow = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(267)]
		public virtual int SecondNbItemsInWindow
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondNbItemsInWindow", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.SecondNbItemsInWindow;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondNbItemsInWindow", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.SecondNbItemsInWindow = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(268)]
		public virtual string SecondProposalInsertList
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondProposalInsertList", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.SecondProposalInsertList;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondProposalInsertList", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.SecondProposalInsertList = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(269)]
		public virtual string SecondProposalItemList
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondProposalItemList", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.SecondProposalItemList;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("SecondProposalItemList", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.SecondProposalItemList = value;
			}
		}
        
        /// <summary>
        /// A font given as a string. It is separate from the Font property and does not go through
        /// the IFontDisp conversion.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(272)]
		public virtual string HighlightFontString
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("HighlightFontString", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.HighlightFontString;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("HighlightFontString", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.HighlightFontString = value;
			}
		}
        
        /// <summary>
        /// Any int, including zero or a negative number, is handed to the control.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(274)]
		public virtual int EmuTabSize
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("EmuTabSize", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.EmuTabSize;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("EmuTabSize", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.EmuTabSize = value;
			}
		}
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(275)]
		public virtual string EditorOptions
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("EditorOptions", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.EditorOptions;
			}
			set {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("EditorOptions", AxHost.ActiveXInvokeKind.PropertySet);
				}
				ocx.EditorOptions = value;
			}
		}
        
        /// <summary>
        /// Get only, with no setter, so the value can be read but not changed through this wrapper.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(276)]
		public virtual string AvailableOptions
		{
			get {
				if ((ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("AvailableOptions", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return ocx.AvailableOptions;
			}
		}
        
        /// <summary>
        /// Explicit accessors store handlers in OnOnActivateEvent. Synchronized makes each accessor
        /// lock on this instance, so a subscribe and an unsubscribe running at the same time on
        /// different threads cannot overwrite each other's result.
        /// </summary>
        public event System.EventHandler OnActivate
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				// Delegate.Combine treats a null field as an empty list, so the first handler
				// becomes the whole list. Adding the same handler twice makes it run twice per
				// event.
				this.OnOnActivateEvent = ((System.EventHandler)(System.Delegate.Combine(this.OnOnActivateEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				// Delegate.Remove drops the last matching occurrence. Removing a handler that was
				// never added leaves the list as it was, and removing the only handler sets the
				// field back to null.
				this.OnOnActivateEvent = ((System.EventHandler)(System.Delegate.Remove(this.OnOnActivateEvent, value)));
			}
		}

		public event System.EventHandler OnClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnClickEvent = ((System.EventHandler)(System.Delegate.Combine(this.OnOnClickEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnClickEvent = ((System.EventHandler)(System.Delegate.Remove(this.OnOnClickEvent, value)));
			}
		}

		public event System.EventHandler OnCreate
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnCreateEvent = ((System.EventHandler)(System.Delegate.Combine(this.OnOnCreateEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnCreateEvent = ((System.EventHandler)(System.Delegate.Remove(this.OnOnCreateEvent, value)));
			}
		}

		public event System.EventHandler OnDblClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnDblClickEvent = ((System.EventHandler)(System.Delegate.Combine(this.OnOnDblClickEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnDblClickEvent = ((System.EventHandler)(System.Delegate.Remove(this.OnOnDblClickEvent, value)));
			}
		}

		public event System.EventHandler OnDestroy
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnDestroyEvent = ((System.EventHandler)(System.Delegate.Combine(this.OnOnDestroyEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnDestroyEvent = ((System.EventHandler)(System.Delegate.Remove(this.OnOnDestroyEvent, value)));
			}
		}

		public event System.EventHandler OnDeactivate
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnDeactivateEvent = ((System.EventHandler)(System.Delegate.Combine(this.OnOnDeactivateEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnDeactivateEvent = ((System.EventHandler)(System.Delegate.Remove(this.OnOnDeactivateEvent, value)));
			}
		}

		/// <summary>
		/// Follows the same pattern with the control's own handler type. The cast back from
		/// Delegate succeeds because both operands share this type; Combine throws
		/// ArgumentException if the delegate types differ.
		/// </summary>
		public event IDalreLiaorEvents_OnKeyPressEventHandler OnKeyPress
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnKeyPressEvent = ((IDalreLiaorEvents_OnKeyPressEventHandler)(System.Delegate.Combine(this.OnOnKeyPressEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnKeyPressEvent = ((IDalreLiaorEvents_OnKeyPressEventHandler)(System.Delegate.Remove(this.OnOnKeyPressEvent, value)));
			}
		}

		public event System.EventHandler OnMouseEnter
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnMouseEnterEvent = ((System.EventHandler)(System.Delegate.Combine(this.OnOnMouseEnterEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnMouseEnterEvent = ((System.EventHandler)(System.Delegate.Remove(this.OnOnMouseEnterEvent, value)));
			}
		}

		public event System.EventHandler OnMouseLeave
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnMouseLeaveEvent = ((System.EventHandler)(System.Delegate.Combine(this.OnOnMouseLeaveEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnMouseLeaveEvent = ((System.EventHandler)(System.Delegate.Remove(this.OnOnMouseLeaveEvent, value)));
			}
		}

		public event System.EventHandler OnPaint
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnPaintEvent = ((System.EventHandler)(System.Delegate.Combine(this.OnOnPaintEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnPaintEvent = ((System.EventHandler)(System.Delegate.Remove(this.OnOnPaintEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnShowCtxEventHandler OnShowCtx
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnShowCtxEvent = ((IDalreLiaorEvents_OnShowCtxEventHandler)(System.Delegate.Combine(this.OnOnShowCtxEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnShowCtxEvent = ((IDalreLiaorEvents_OnShowCtxEventHandler)(System.Delegate.Remove(this.OnOnShowCtxEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnContextHelpEventHandler OnContextHelp
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnContextHelpEvent = ((IDalreLiaorEvents_OnContextHelpEventHandler)(System.Delegate.Combine(this.OnOnContextHelpEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnContextHelpEvent = ((IDalreLiaorEvents_OnContextHelpEventHandler)(System.Delegate.Remove(this.OnOnContextHelpEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnSpecialLineColorsEventHandler OnSpecialLineColors
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnSpecialLineColorsEvent = ((IDalreLiaorEvents_OnSpecialLineColorsEventHandler)(System.Delegate.Combine(this.OnOnSpecialLineColorsEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnSpecialLineColorsEvent = ((IDalreLiaorEvents_OnSpecialLineColorsEventHandler)(System.Delegate.Remove(this.OnOnSpecialLineColorsEvent, value)));
			}
		}

		/// <summary>
		/// Each editor key event has its own backing field, so subscribing to OnEditorKeyDown has
		/// no effect on OnEditorKeyPress or OnEditorKeyUp.
		/// </summary>
		public event IDalreLiaorEvents_OnEditorKeyDownEventHandler OnEditorKeyDown
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnEditorKeyDownEvent = ((IDalreLiaorEvents_OnEditorKeyDownEventHandler)(System.Delegate.Combine(this.OnOnEditorKeyDownEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnEditorKeyDownEvent = ((IDalreLiaorEvents_OnEditorKeyDownEventHandler)(System.Delegate.Remove(this.OnOnEditorKeyDownEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnEditorKeyPressEventHandler OnEditorKeyPress
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnEditorKeyPressEvent = ((IDalreLiaorEvents_OnEditorKeyPressEventHandler)(System.Delegate.Combine(this.OnOnEditorKeyPressEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnEditorKeyPressEvent = ((IDalreLiaorEvents_OnEditorKeyPressEventHandler)(System.Delegate.Remove(this.OnOnEditorKeyPressEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnEditorKeyUpEventHandler OnEditorKeyUp
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnEditorKeyUpEvent = ((IDalreLiaorEvents_OnEditorKeyUpEventHandler)(System.Delegate.Combine(this.OnOnEditorKeyUpEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnEditorKeyUpEvent = ((IDalreLiaorEvents_OnEditorKeyUpEventHandler)(System.Delegate.Remove(this.OnOnEditorKeyUpEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnEditorMouseCursorEventHandler OnEditorMouseCursor
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnEditorMouseCursorEvent = ((IDalreLiaorEvents_OnEditorMouseCursorEventHandler)(System.Delegate.Combine(this.OnOnEditorMouseCursorEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnEditorMouseCursorEvent = ((IDalreLiaorEvents_OnEditorMouseCursorEventHandler)(System.Delegate.Remove(this.OnOnEditorMouseCursorEvent, value)));
			}
		}

		/// <summary>
		/// A data-less event: handlers receive System.EventArgs, so anything about the proposal has
		/// to be read from the wrapper's properties.
		/// </summary>
		public event System.EventHandler OnShowSecondProposal
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnShowSecondProposalEvent = ((System.EventHandler)(System.Delegate.Combine(this.OnOnShowSecondProposalEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnShowSecondProposalEvent = ((System.EventHandler)(System.Delegate.Remove(this.OnOnShowSecondProposalEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnSecondParameterTokenEventHandler OnSecondParameterToken
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnSecondParameterTokenEvent = ((IDalreLiaorEvents_OnSecondParameterTokenEventHandler)(System.Delegate.Combine(this.OnOnSecondParameterTokenEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnSecondParameterTokenEvent = ((IDalreLiaorEvents_OnSecondParameterTokenEventHandler)(System.Delegate.Remove(this.OnOnSecondParameterTokenEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnSecondCompletionExecuteEventHandler OnSecondCompletionExecute
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnSecondCompletionExecuteEvent = ((IDalreLiaorEvents_OnSecondCompletionExecuteEventHandler)(System.Delegate.Combine(this.OnOnSecondCompletionExecuteEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnSecondCompletionExecuteEvent = ((IDalreLiaorEvents_OnSecondCompletionExecuteEventHandler)(System.Delegate.Remove(this.OnOnSecondCompletionExecuteEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnSecondCodeCompletionEventHandler OnSecondCodeCompletion
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnSecondCodeCompletionEvent = ((IDalreLiaorEvents_OnSecondCodeCompletionEventHandler)(System.Delegate.Combine(this.OnOnSecondCodeCompletionEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnSecondCodeCompletionEvent = ((IDalreLiaorEvents_OnSecondCodeCompletionEventHandler)(System.Delegate.Remove(this.OnOnSecondCodeCompletionEvent, value)));
			}
		}

		public event System.EventHandler OnSecondClose
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnSecondCloseEvent = ((System.EventHandler)(System.Delegate.Combine(this.OnOnSecondCloseEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnSecondCloseEvent = ((System.EventHandler)(System.Delegate.Remove(this.OnOnSecondCloseEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnSecondProposalChangeEventHandler OnSecondProposalChange
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnSecondProposalChangeEvent = ((IDalreLiaorEvents_OnSecondProposalChangeEventHandler)(System.Delegate.Combine(this.OnOnSecondProposalChangeEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnSecondProposalChangeEvent = ((IDalreLiaorEvents_OnSecondProposalChangeEventHandler)(System.Delegate.Remove(this.OnOnSecondProposalChangeEvent, value)));
			}
		}

		public event System.EventHandler OnSecondProposalCancelled
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnSecondProposalCancelledEvent = ((System.EventHandler)(System.Delegate.Combine(this.OnOnSecondProposalCancelledEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnSecondProposalCancelledEvent = ((System.EventHandler)(System.Delegate.Remove(this.OnOnSecondProposalCancelledEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnSecondAfterCodeCompletionEventHandler OnSecondAfterCodeCompletion
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnSecondAfterCodeCompletionEvent = ((IDalreLiaorEvents_OnSecondAfterCodeCompletionEventHandler)(System.Delegate.Combine(this.OnOnSecondAfterCodeCompletionEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnSecondAfterCodeCompletionEvent = ((IDalreLiaorEvents_OnSecondAfterCodeCompletionEventHandler)(System.Delegate.Remove(this.OnOnSecondAfterCodeCompletionEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnPrimeProposalChangeEventHandler OnPrimeProposalChange
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnPrimeProposalChangeEvent = ((IDalreLiaorEvents_OnPrimeProposalChangeEventHandler)(System.Delegate.Combine(this.OnOnPrimeProposalChangeEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnPrimeProposalChangeEvent = ((IDalreLiaorEvents_OnPrimeProposalChangeEventHandler)(System.Delegate.Remove(this.OnOnPrimeProposalChangeEvent, value)));
			}
		}

		public event IDalreLiaorEvents_OnDropFilesEventHandler OnDropFiles
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnDropFilesEvent = ((IDalreLiaorEvents_OnDropFilesEventHandler)(System.Delegate.Combine(this.OnOnDropFilesEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnDropFilesEvent = ((IDalreLiaorEvents_OnDropFilesEventHandler)(System.Delegate.Remove(this.OnOnDropFilesEvent, value)));
			}
		}

		/// <summary>
		/// The last of the event accessors. It keeps the same locking and null-as-empty rules as
		/// the ones above.
		/// </summary>
		public event IDalreLiaorEvents_OnGutterClickEventHandler OnGutterClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.OnOnGutterClickEvent = ((IDalreLiaorEvents_OnGutterClickEventHandler)(System.Delegate.Combine(this.OnOnGutterClickEvent, value)));
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.OnOnGutterClickEvent = ((IDalreLiaorEvents_OnGutterClickEventHandler)(System.Delegate.Remove(this.OnOnGutterClickEvent, value)));
			}
		}

        /// <summary>
        /// All four arguments go to the control unchanged, and the control sets outResult. When ocx
        /// is null, the exception leaves before outResult is assigned, which C# allows because the
        /// method does not return normally.
        /// </summary>
        public virtual void InternalFindReplaceDlg(int newVisible, string initFind, string initReplace, out int outResult)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("InternalFindReplaceDlg", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.InternalFindReplaceDlg(newVisible, initFind, initReplace, out outResult);
        }
        
        public virtual int InternalSelectFontDialog()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("InternalSelectFontDialog", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // Returns the control's int as received. The wrapper attaches no meaning to the value.
            int retVal = this.ocx.InternalSelectFontDialog();
            return retVal;
        }
        
        /// <summary>
        /// parameter is passed by reference. Its value goes to the control, and whatever the
        /// control leaves in it comes back in the caller's variable, alongside the returned string.
        /// </summary>
        public virtual string GetDebugInfo(int command, ref int parameter)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("GetDebugInfo", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            string retVal = this.ocx.GetDebugInfo(command, ref parameter);
            return retVal;
        }
        
        /// <summary>
        /// The text line and character go in. Both screen values come back through out parameters,
        /// which the control fills.
        /// </summary>
        public virtual void XYCoordToDisplay(int textLine, int textChar, out int screenX, out int screenY)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("XYCoordToDisplay", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.XYCoordToDisplay(textLine, textChar, out screenX, out screenY);
        }
        
        /// <summary>
        /// Screen values go in, and the line and character come back through out parameters set by
        /// the control. No rounding or clamping is done here.
        /// </summary>
        public virtual void DisplayToXYCoord(int screenX, int screenY, out int textLine, out int textChar)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("DisplayToXYCoord", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.DisplayToXYCoord(screenX, screenY, out textLine, out textChar);
        }
        
        /// <summary>
        /// x and y are ref parameters, so the caller must initialise them before the call. The
        /// control may overwrite them, and its int return value is passed back unchanged.
        /// </summary>
        public virtual int GetBookMark(int bookMark, ref int x, ref int y)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("GetBookMark", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int retVal = this.ocx.GetBookMark(bookMark, ref x, ref y);
            return retVal;
        }
        
        /// <summary>
        /// The bookmark number and position are not validated here; any int reaches the control.
        /// </summary>
        public virtual void SetBookMark(int bookMark, int x, int y)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SetBookMark", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetBookMark(bookMark, x, y);
        }
        
        public virtual void ClearBookMark(int bookMark)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("ClearBookMark", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ClearBookMark(bookMark);
        }
        
        public virtual int CaretInView()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("CaretInView", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int retVal = this.ocx.CaretInView();
            return retVal;
        }
        
        /// <summary>
        /// The bool goes straight to the control. The wrapper does no scrolling itself.
        /// </summary>
        public virtual void EnsureCursorPosVisible(bool forceToMiddle)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("EnsureCursorPosVisible", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.EnsureCursorPosVisible(forceToMiddle);
        }
        
        /// <summary>
        /// Passes both lists, the proposal type and a position to the control in one call. The call
        /// does not go through the DisplayList or CompleteList properties.
        /// </summary>
        public virtual void SecondProposalExecute(string displayList, string completeList, DalreLia.TxProposalType proposalType, int proposalPosX, int proposalPosY)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SecondProposalExecute", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SecondProposalExecute(displayList, completeList, proposalType, proposalPosX, proposalPosY);
        }
        
        public virtual void SecondProposalCancel()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SecondProposalCancel", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SecondProposalCancel();
        }
        
        public virtual void PrimeProposalExecute()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("PrimeProposalExecute", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.PrimeProposalExecute();
        }
        
        public virtual void PrimeProposalCancel()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("PrimeProposalCancel", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.PrimeProposalCancel();
        }
        
        /// <summary>
        /// The clipboard and undo commands take no arguments and return nothing. Each one is a
        /// guarded single call into the control.
        /// </summary>
        public virtual void Cut_Clip()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("Cut_Clip", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Cut_Clip();
        }
        
        public virtual void Copy_Clip()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("Copy_Clip", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Copy_Clip();
        }
        
        public virtual void Paste_Clip()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("Paste_Clip", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Paste_Clip();
        }
        
        public virtual void Undo_Clip()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("Undo_Clip", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Undo_Clip();
        }
        
        public virtual void Redo_Clip()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("Redo_Clip", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Redo_Clip();
        }
        
        public virtual void SelectAll_Clip()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SelectAll_Clip", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SelectAll_Clip();
        }
        
        /// <summary>
        /// The search string, start, length and option flags are forwarded as given. No check is
        /// made here that findStart and findLen fall inside the text.
        /// </summary>
        public virtual void Find_Clip(string searchStr, int findStart, int findLen, int options)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("Find_Clip", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Find_Clip(searchStr, findStart, findLen, options);
        }
        
        /// <summary>
        /// The text is inserted by the control. A null argument is marshalled as a null BSTR rather
        /// than rejected here.
        /// </summary>
        public virtual void InsertAtCursor(string tekst)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("InsertAtCursor", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.InsertAtCursor(tekst);
        }
        
        /// <summary>
        /// Converts through the control. The int index goes in, and both coordinates come back
        /// through out parameters.
        /// </summary>
        public virtual void CursorIndexToXY(int curIdx, out int textX, out int textY)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("CursorIndexToXY", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.CursorIndexToXY(curIdx, out textX, out textY);
        }
        
        public virtual void XYToCursorIndex(int textX, int textY, out int curIdx)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("XYToCursorIndex", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.XYToCursorIndex(textX, textY, out curIdx);
        }
        
        /// <summary>
        /// The file name is handed to the control, which does the file access itself. This wrapper
        /// neither checks the path nor opens the file.
        /// </summary>
        public virtual void LoadLinesFromFile(string fileName)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("LoadLinesFromFile", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.LoadLinesFromFile(fileName);
        }
        
        /// <summary>
        /// Saving is likewise left to the control. The wrapper passes the name and returns once the
        /// call completes.
        /// </summary>
        public virtual void SaveLinesToFile(string fileName)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("SaveLinesToFile", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SaveLinesToFile(fileName);
        }
        
        /// <summary>
        /// Connects the control's events to this wrapper. The sink is built with a reference to
        /// this object, then ConnectionPointCookie asks ocx for its IDalreLiaorEvents connection
        /// point and advises the sink on it. It therefore depends on AttachInterfaces having
        /// already set ocx.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                this.eventMulticaster = new AxDalreLiaorEventMulticaster(this);
                // If ocx is null or does not offer that connection point, the cookie constructor
                // throws and the catch below takes over. cookie then stays null and no events are
                // delivered through this sink.
                this.cookie = new AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(DalreLia.IDalreLiaorEvents));
            }
            catch (System.Exception ex)
            {
                // Debug.Fail shows the failure only in builds with the DEBUG symbol, because calls
                // to it are removed elsewhere. In those other builds the exception is swallowed
                // and the control runs without events.
                System.Diagnostics.Debug.Fail(("Unable to create sink -->" + ex));
            }
        }
        
        /// <summary>
        /// Reverses CreateSink by disconnecting the sink through the saved cookie.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                // If cookie is null because CreateSink failed, the resulting exception is caught
                // below like any other disconnect failure.
                this.cookie.Disconnect();
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.Fail(("Unable to detach from sink -->" + ex));
            }
        }
        
        /// <summary>
        /// GetOcx returns the underlying COM object. Casting it to the typed interface performs a
        /// QueryInterface, and its success is what enables every guarded member.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                // If the object does not implement IDalreLiaor, the cast throws and ocx stays
                // null. The wrapper then stays in the "not created" state for every property and
                // method.
                this.ocx = ((DalreLia.IDalreLiaor)(this.GetOcx()));
            }
            catch (System.Exception ex)
            {
                // Reports the failure the same way as CreateSink: visibly in debug builds,
                // silently in the rest.
                System.Diagnostics.Debug.Fail(("Unable to attach interfaces -->" + ex));
            }
        }
        
        /// <summary>
        /// Invokes every subscribed OnActivate handler in subscription order, passing sender and e
        /// unchanged. Because the method is internal, only code in this assembly can call it.
        /// </summary>
        internal void RaiseOnOnActivate(object sender, System.EventArgs e)
        {
            // With no subscribers the field is null, and invoking a null delegate would throw
            // NullReferenceException, so the event is skipped.
            if ((this.OnOnActivateEvent != null))
            {
                // Handlers run synchronously on the calling thread. An exception from one stops
                // the handlers after it and propagates to the caller of this method.
                this.OnOnActivateEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnClick(object sender, System.EventArgs e)
        {
            if ((this.OnOnClickEvent != null))
            {
                this.OnOnClickEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnCreate(object sender, System.EventArgs e)
        {
            if ((this.OnOnCreateEvent != null))
            {
                this.OnOnCreateEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnDblClick(object sender, System.EventArgs e)
        {
            if ((this.OnOnDblClickEvent != null))
            {
                this.OnOnDblClickEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnDestroy(object sender, System.EventArgs e)
        {
            if ((this.OnOnDestroyEvent != null))
            {
                this.OnOnDestroyEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnDeactivate(object sender, System.EventArgs e)
        {
            if ((this.OnOnDeactivateEvent != null))
            {
                this.OnOnDeactivateEvent(sender, e);
            }
        }
        
        /// <summary>
        /// e is the control-specific argument object. Every handler and the caller share the same
        /// instance, so any change a handler makes to its members is seen by later handlers and by
        /// the caller afterwards.
        /// </summary>
        internal void RaiseOnOnKeyPress(object sender, IDalreLiaorEvents_OnKeyPressEvent e)
        {
            if ((this.OnOnKeyPressEvent != null))
            {
                this.OnOnKeyPressEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnMouseEnter(object sender, System.EventArgs e)
        {
            if ((this.OnOnMouseEnterEvent != null))
            {
                this.OnOnMouseEnterEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnMouseLeave(object sender, System.EventArgs e)
        {
            if ((this.OnOnMouseLeaveEvent != null))
            {
                this.OnOnMouseLeaveEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnPaint(object sender, System.EventArgs e)
        {
            if ((this.OnOnPaintEvent != null))
            {
                this.OnOnPaintEvent(sender, e);
            }
        }
        
        /// <summary>
        /// The argument object is shared in the same way as for key presses. The null check again
        /// means nothing happens when no one has subscribed.
        /// </summary>
        internal void RaiseOnOnShowCtx(object sender, IDalreLiaorEvents_OnShowCtxEvent e)
        {
            if ((this.OnOnShowCtxEvent != null))
            {
                this.OnOnShowCtxEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnContextHelp(object sender, IDalreLiaorEvents_OnContextHelpEvent e)
        {
            if ((this.OnOnContextHelpEvent != null))
            {
                this.OnOnContextHelpEvent(sender, e);
            }
        }

        /// <summary>
        /// Passes the same argument instance to each handler in turn. Whatever the last handler
        /// leaves in it is what the caller sees when this returns.
        /// </summary>
        internal void RaiseOnOnSpecialLineColors(object sender, IDalreLiaorEvents_OnSpecialLineColorsEvent e)
        {
            if ((this.OnOnSpecialLineColorsEvent != null))
            {
                this.OnOnSpecialLineColorsEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnEditorKeyDown(object sender, IDalreLiaorEvents_OnEditorKeyDownEvent e)
        {
            if ((this.OnOnEditorKeyDownEvent != null))
            {
                this.OnOnEditorKeyDownEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnEditorKeyPress(object sender, IDalreLiaorEvents_OnEditorKeyPressEvent e)
        {
            if ((this.OnOnEditorKeyPressEvent != null))
            {
                this.OnOnEditorKeyPressEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnEditorKeyUp(object sender, IDalreLiaorEvents_OnEditorKeyUpEvent e)
        {
            if ((this.OnOnEditorKeyUpEvent != null))
            {
                this.OnOnEditorKeyUpEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnEditorMouseCursor(object sender, IDalreLiaorEvents_OnEditorMouseCursorEvent e)
        {
            if ((this.OnOnEditorMouseCursorEvent != null))
            {
                this.OnOnEditorMouseCursorEvent(sender, e);
            }
        }
        
        /// <summary>
        /// A data-less proposal event: System.EventArgs is forwarded as received, and handlers run
        /// in the order they were added.
        /// </summary>
        internal void RaiseOnOnShowSecondProposal(object sender, System.EventArgs e)
        {
            if ((this.OnOnShowSecondProposalEvent != null))
            {
                this.OnOnShowSecondProposalEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnSecondParameterToken(object sender, IDalreLiaorEvents_OnSecondParameterTokenEvent e)
        {
            if ((this.OnOnSecondParameterTokenEvent != null))
            {
                this.OnOnSecondParameterTokenEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnSecondCompletionExecute(object sender, IDalreLiaorEvents_OnSecondCompletionExecuteEvent e)
        {
            if ((this.OnOnSecondCompletionExecuteEvent != null))
            {
                this.OnOnSecondCompletionExecuteEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnSecondCodeCompletion(object sender, IDalreLiaorEvents_OnSecondCodeCompletionEvent e)
        {
            if ((this.OnOnSecondCodeCompletionEvent != null))
            {
                this.OnOnSecondCodeCompletionEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnSecondClose(object sender, System.EventArgs e)
        {
            if ((this.OnOnSecondCloseEvent != null))
            {
                this.OnOnSecondCloseEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnSecondProposalChange(object sender, IDalreLiaorEvents_OnSecondProposalChangeEvent e)
        {
            if ((this.OnOnSecondProposalChangeEvent != null))
            {
                this.OnOnSecondProposalChangeEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnSecondProposalCancelled(object sender, System.EventArgs e)
        {
            if ((this.OnOnSecondProposalCancelledEvent != null))
            {
                this.OnOnSecondProposalCancelledEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnSecondAfterCodeCompletion(object sender, IDalreLiaorEvents_OnSecondAfterCodeCompletionEvent e)
        {
            if ((this.OnOnSecondAfterCodeCompletionEvent != null))
            {
                this.OnOnSecondAfterCodeCompletionEvent(sender, e);
            }
        }
        
        internal void RaiseOnOnPrimeProposalChange(object sender, IDalreLiaorEvents_OnPrimeProposalChangeEvent e)
        {
            if ((this.OnOnPrimeProposalChangeEvent != null))
            {
                this.OnOnPrimeProposalChangeEvent(sender, e);
            }
        }
        
        /// <summary>
        /// The drop details arrive in e and go unchanged to each subscriber. With no subscribers,
        /// the event is simply not raised.
        /// </summary>
        internal void RaiseOnOnDropFiles(object sender, IDalreLiaorEvents_OnDropFilesEvent e)
        {
            if ((this.OnOnDropFilesEvent != null))
            {
                this.OnOnDropFilesEvent(sender, e);
            }
        }

        /// <summary>
        /// The last of the Raise methods. Like the others, it invokes OnOnGutterClickEvent only
        /// when at least one handler is attached.
        /// </summary>
        internal void RaiseOnOnGutterClick(object sender, IDalreLiaorEvents_OnGutterClickEvent e)
        {
            if ((this.OnOnGutterClickEvent != null))
            {
                this.OnOnGutterClickEvent(sender, e);
            }
        }
    }
}
