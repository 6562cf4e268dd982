/*
 * Abstract MDI child window that edits a graphic diagram through a drawing panel, a palette tree
 * and an editor menu merged into the main window's menu. Mouse and key events on the panel are
 * turned into diagram coordinates, then add, select, move or connect elements of the
 * GraphicDiagram, and most edits are recorded in OperationHistory for undo and redo. Painting runs
 * through PnlDiagram_Paint, which publishes the panel's Graphics in the shared _graphics field
 * that the Draw* helpers then use in a fixed order. StoreDataToMaster turns the diagram into XML,
 * a compressed namespace snapshot, sheet settings and ST text for the main window, while
 * LoadDataFromMaster and LoadDiagramLater rebuild the diagram once RefreshItemsTree has loaded the
 * palette namespaces. Printing either tiles the diagram over pages, or walks a state machine that
 * prints a variable table, then diagram tiles, then ST code.
 */
#region Using Directives
using System;
using System.IO;
using System.Xml;
using System.Linq;
using PelleRa.Public;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using PelleRa.STComp05;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Resources;
using PelleRa.GraphicEditor.Interfaces;
using PelleRa.GraphicEditor.Controls;
using PelleRa.GraphicEditor.Classes.Algorithms;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Properties;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ElementsAnalysis;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using CPSim;
using System.Threading;
using System.Reflection;
using PelleRa.SADlg;
#endregion

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// Base window for one diagram editor. Subclasses supply UpdateTitle and the element created
    /// from a palette item, and may override hooks such as breakpoint placement, simulation value
    /// setting and the identifier filter used when namespaces are loaded.
    /// </summary>
    public abstract class FormDiagram : PelleRa.CPDIChild, PelleRa.Public.ProjectStateChanged
    {
        #region Elements
        /// <summary>
        /// One-pixel black pen for the page border drawn around printed diagram tiles and table
        /// pages.
        /// </summary>
        private Pen blackPen1 = new Pen(Color.Black, 1);

        #region Drawing
        /// <summary>
        /// Set at the start of each PnlDiagram_Paint and read by every Draw* helper, so those
        /// helpers are only meaningful while a paint is running.
        /// </summary>
        protected Graphics _graphics;

        /// <summary>
        /// Palette item that was placed or clicked most recently; F4 (ReselectElementFromTree)
        /// creates a fresh element from it.
        /// </summary>
        protected IMenuElement _lastSelectedElement;
        /// <summary>
        /// Grid-rounded top-left corner, in diagram units, of the outline that follows the cursor
        /// while NewElement is waiting to be placed.
        /// </summary>
        protected Point _newElementPosition = new Point(0, 0);
        /// <summary>
        /// Scroll offsets captured by SaveScrollbarsPositions just before an element's double-click
        /// action runs.
        /// </summary>
        private Point _scrollPosition;
        /// <summary>
        /// Null while no rubber-band selection is in progress; the start and end points are set
        /// together and cleared together.
        /// </summary>
        protected Point? _selectionRectangleStartPosition;
        protected Point? _selectionRectangleEndPosition;
        /// <summary>
        /// Connector (output, input or branch point connector) where a drag-to-connect began; null
        /// when no line is being drawn.
        /// </summary>
        protected IConnectable _lineStart;
        /// <summary>
        /// Last cursor position in diagram units, used as the loose end of a temporary line and as
        /// the place for F4 re-selection.
        /// </summary>
        protected Point _lastMousePosition;
        /// <summary>
        /// The value (-1,-1) marks that no drag has begun; the first MovingElements call of a drag
        /// replaces it, and MovingElementEnd or a failed start sets it back.
        /// </summary>
        protected Point _moveLastPoint = new Point(-1, -1);
        /// <summary>
        /// Offset between the grid-rounded cursor and the first selected element's corner at drag
        /// start, so the element keeps its grip point instead of jumping under the cursor. Example:
        /// element at (100,50), cursor rounded to (130,60), correction (30,10).
        /// </summary>
        protected Vector _moveCorrection = new Vector(0, 0);
        protected List<IDrawable> _movedElements = new List<IDrawable>();
        /// <summary>
        /// Last valid rectangle of each dragged element; MovingElementEnd puts elements back here
        /// when any of them ends in an invalid place.
        /// </summary>
        protected Dictionary<IDrawable, Rectangle> _movingElementLastCorrectPosition = new Dictionary<IDrawable, Rectangle>();
        /// <summary>
        /// Block of per-editor data exchanged with the main window as one string: diagram XML, the
        /// compressed namespace snapshot and the sheet settings.
        /// </summary>
        protected CustomEditorData _editingProjectData;
        /// <summary>
        /// Loader that keeps the namespaces read from the project; its LastLoadedNamespaces are
        /// passed to the translator and stored with the diagram.
        /// </summary>
        public Classes.Loader _activeLoader;

        /// <summary>
        /// Rectangle outlined on top of the diagram after GotoCodeLine; an empty rectangle means
        /// nothing is highlighted.
        /// </summary>
        public Rectangle displayErrorRect = new Rectangle();
        /// <summary>
        /// Chooses the outline colour for displayErrorRect: red for errors, yellow for warnings,
        /// magenta for hints, lime for anything else.
        /// </summary>
        public CompilerReportMode displayErrorMode;
        /// <summary>
        /// Stores the user zoom multiplied by the system DPI factor; the ScaleRatio getter divides
        /// it back out.
        /// </summary>
        private double _scaleRatio = 1.0;
        /// <summary>
        /// Zoom applied as a Graphics.ScaleTransform while GDI scaling mode is on; pixel-mode zoom
        /// uses ScaleRatio instead.
        /// </summary>
        private double _gdiScaleRatio = 1.0;
        /// <summary>
        /// Selects which zoom mechanism is active; the S key toggles it at run time and moves the
        /// current zoom value across.
        /// </summary>
        private bool _useGdiScaleRatio = PelleRa.GraphicEditor.Properties.Settings.Default.GDIScaleMode;
        /// <summary>
        /// Valid rectangles captured at the start of a drag; a committed move that ends in an
        /// invalid place restores these.
        /// </summary>
        private Dictionary<IDrawable, Rectangle> _selectedElementsLastCorrectLocation = new Dictionary<IDrawable, Rectangle>();

        /// <summary>
        /// Unscaled drawing-area size in pixels, derived from the sheet counts in the constructor
        /// and ResizeDiagramToNewArea; BitmapWidth and BitmapHeight scale it.
        /// </summary>
        public int ConstBitmapWidth;
        public int ConstBitmapHeight;
        #endregion

        #region Toolbar
        /// <summary>
        /// Owns the toolbar that is added to the MDI parent when this window is shown or activated
        /// and removed when it is deactivated.
        /// </summary>
        private FormDiagramToolbar formDiagramToolbar;
        #endregion

        #region Print vars

        /// <summary>
        /// Ilość pionowych pasów
        /// </summary>
        public int SheetsA4Width = 2;
        /// <summary>
        /// Ilość poziomych pasów
        /// </summary>
        public int SheetsA4Height = 2;

        /// <summary>
        /// One printed page's area in diagram units; PrepareContent and the print handlers
        /// recompute it, and DrawSubsidiaryPoints uses it to draw page boundaries on screen.
        /// </summary>
        public int clipWidth = 765;
        public int clipHeight = 1048;
        /// <summary>
        /// Column widths for the printed variable table, reset to minimums on the table's first
        /// page and widened to the widest measured text.
        /// </summary>
        private float[] sizesW = new float[] { 50, 50, 50, 50, 50 };
        /// <summary>
        /// Lets the first grid paint compute the page area through PrepareContent once; later
        /// changes come through NotifyUserConfigurationChanged.
        /// </summary>
        private bool init_flag = true;
        private int printState = 0; // 0 - variable table; 1 - variable table continued; 2 - diagram; 3 - ST code; 4 - ST code continued; 5 - End
        /// <summary>
        /// Lines still being printed across pages: variable table lines in states 0 and 1, ST code
        /// lines in states 3 and 4.
        /// </summary>
        private string[] printLines = null;
        /// <summary>
        /// Index of the next line in printLines to print; it carries over from one page to the
        /// next.
        /// </summary>
        private int printLinesNum = 0;
        int pageCount = 0;
        #endregion

        #region Multithreading

        /// <summary>
        /// Static, so it is shared by every diagram window: while one window's paint holds it, a
        /// paint in any other window is skipped.
        /// </summary>
        private static int alreadyUpdating = 0;

        #endregion

        #region Predicates & delegates

        /// <summary>
        /// Used with Invoke so SetTooltip work can run on the UI thread.
        /// </summary>
        public delegate void SetTooltipDelegate();
        /// <summary>
        /// Delegate type RefreshDiagram passes to Invoke when called from a worker thread.
        /// </summary>
        public delegate void RefreshDiagramDelegate();

        #endregion
        #endregion

        #region Designer code
        public PelleRa.GraphicEditor.Controls.DrawingPanel DrawingPanel;
        public PelleRa.GraphicEditor.Controls.ItemsTree ItemsTree;
        public System.Windows.Forms.ToolTip ToolTip;
        protected System.Windows.Forms.Splitter splitterDiagram;
        protected System.Windows.Forms.MenuStrip mnuStripEditor;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditor;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorVerify;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorProperties;
        protected System.Windows.Forms.ToolStripSeparator mnuEditorSeparatorConditionsBefore;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorConditions;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorSafeState;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorReorderElements;
        protected System.Windows.Forms.ToolStripSeparator mnuEditorSeparatorConditionsAfter;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorView;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorViewShowLines;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorViewShowGrid;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorViewScale;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorViewScale200;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorViewScale150;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorViewScale100;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorViewScale80;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorViewScale50;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorViewScaleManual;
        protected System.Windows.Forms.ToolStripSeparator mnuEditorSeparator2;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorViewTypesColors;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorViewHighlightTypes;
        protected System.Windows.Forms.PrintDialog printDialog;
        protected System.Drawing.Printing.PrintDocument printDocument;
        /// <summary>
        /// Off-screen text box placed inside the panel; clicking the panel gives it focus so key
        /// presses reach the form, whose KeyPreview lets FormDiagram_KeyDown and KeyUp see them.
        /// </summary>
        protected System.Windows.Forms.TextBox txtFocus;
        protected System.Windows.Forms.ToolStripSeparator mnuEditorSeparator3;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorAdvancedMode;
        protected System.Windows.Forms.ToolStripSeparator mnuEditorSeparator4;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorElementsAnalysisAlgorithm;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorElementsAnalysisAlgorithmNone;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorElementsAnalysisAlgorithmGeneral;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorElementsAnalysisAlgorithmTransactions;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorExecution;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorExecutionStart;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorExecutionStop;
        protected System.Windows.Forms.ToolStripSeparator mnuEditorExecutionSeparator;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorExecutionShowValues;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorExecutionSaveToFile;
        protected System.Windows.Forms.ToolStripSeparator mnuEditorShowKeysSeparator;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorShowKeysF2;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorShowKeysAltF2;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorShowKeysF3;
        protected System.Windows.Forms.ToolStripMenuItem mnuEditorShowKeysF4;
        protected System.ComponentModel.IContainer components;
        protected System.ComponentModel.ComponentResourceManager resources;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container owns the ToolTip, so disposing it releases the tooltip as
            // well.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Remembers the tree visibility chosen with Alt+F2 so ExitExecutionMode can restore it
        /// after execution mode hid the tree.
        /// </summary>
        private bool isTreeVisible = true;
        /// <summary>
        /// Builds the controls and wires every panel, tree, menu and form event to this class's
        /// handlers. It reads BitmapWidth, so ConstBitmapWidth and the scale must be set before it
        /// runs; the base constructor sets them and does not call this method itself.
        /// </summary>
        protected virtual void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.resources = new System.ComponentModel.ComponentResourceManager(this.GetType());
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.splitterDiagram = new System.Windows.Forms.Splitter();
            this.DrawingPanel = new PelleRa.GraphicEditor.Controls.DrawingPanel();
            this.mnuStripEditor = new System.Windows.Forms.MenuStrip();
            this.mnuEditor = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorVerify = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorConditions = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorSafeState = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorReorderElements = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorSeparatorConditionsBefore = new System.Windows.Forms.ToolStripSeparator();
            this.mnuEditorSeparatorConditionsAfter = new System.Windows.Forms.ToolStripSeparator();
            this.mnuEditorView = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorViewShowLines = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorViewShowGrid = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorViewScale = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorViewScale200 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorViewScale150 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorViewScale100 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorViewScale80 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorViewScale50 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorViewScaleManual = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuEditorViewTypesColors = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorViewHighlightTypes = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuEditorAdvancedMode = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuEditorElementsAnalysisAlgorithm = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorElementsAnalysisAlgorithmNone = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorElementsAnalysisAlgorithmGeneral = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorElementsAnalysisAlgorithmTransactions = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorExecution = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorExecutionStart = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorExecutionStop = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorExecutionSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.mnuEditorExecutionShowValues = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorExecutionSaveToFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorShowKeysSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.mnuEditorShowKeysF2 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorShowKeysAltF2 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorShowKeysF3 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditorShowKeysF4 = new System.Windows.Forms.ToolStripMenuItem();
            this.txtFocus = new System.Windows.Forms.TextBox();
            this.ItemsTree = new PelleRa.GraphicEditor.Controls.ItemsTree();
            this.printDialog = new System.Windows.Forms.PrintDialog();
            this.printDocument = new System.Drawing.Printing.PrintDocument();
            this.DrawingPanel.SuspendLayout();
            this.mnuStripEditor.SuspendLayout();
            this.SuspendLayout();
            // 
            // ToolTip
            // 
            this.ToolTip.AutomaticDelay = 100;
            this.ToolTip.AutoPopDelay = 60000;
            this.ToolTip.InitialDelay = 200;
            this.ToolTip.ReshowDelay = 2000;
            // 
            // splitterDiagram
            // 
            resources.ApplyResources(this.splitterDiagram, "splitterDiagram");
            this.splitterDiagram.Name = "splitterDiagram";
            this.splitterDiagram.TabStop = false;
            this.ToolTip.SetToolTip(this.splitterDiagram, resources.GetString("splitterDiagram.ToolTip"));
            // 
            // DrawingPanel
            // 
            this.DrawingPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            resources.ApplyResources(this.DrawingPanel, "pnlDiagram");
            this.DrawingPanel.AutoScroll = true;
            this.DrawingPanel.AutoScrollMinSize = new System.Drawing.Size(this.BitmapWidth, this.BitmapHeight);
            this.DrawingPanel.BackColor = System.Drawing.Color.White;
            this.DrawingPanel.Controls.Add(this.txtFocus);
            this.DrawingPanel.Name = "pnlDiagram";
            this.ToolTip.SetToolTip(this.DrawingPanel, resources.GetString("pnlDiagram.ToolTip"));
            this.DrawingPanel.Click += new System.EventHandler(this.PnlDiagram_Click);
            this.DrawingPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.PnlDiagram_Paint);
            this.DrawingPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DrawingPanel_MouseDown);
            this.DrawingPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DrawingPanel_MouseUp);
            this.DrawingPanel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.PnlDiagram_MouseClick);
            this.DrawingPanel.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.PnlDiagram_MouseDoubleClick);
            this.DrawingPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DrawingPanel_MouseMove);
            this.DrawingPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.DrawingPanel_DragDrop);
            this.DrawingPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.DrawingPanel_DragEnter);
            this.DrawingPanel.DragOver += new System.Windows.Forms.DragEventHandler(this.DrawingPanel_DragOver);
            this.DrawingPanel.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.DrawingPanel_MouseWheel);
            this.DrawingPanel.MouseLeave += new System.EventHandler(this.DrawingPanel_MouseLeave);
            // 
            // mnuStripEditor
            // 
            resources.ApplyResources(this.mnuStripEditor, "menuEditor");
            this.mnuStripEditor.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEditor});
            this.mnuStripEditor.Name = "menuEditor";
            this.mnuStripEditor.TabStop = true;
            this.mnuStripEditor.Visible = false;
            // merged into the main window's menu, mnuEditor is no longer among this strip's items, which
            // the strip repaints when the window is enabled again after a modal dialog
            this.mnuStripEditor.EnabledChanged += delegate { this.mnuEditor.Invalidate(); };
            this.ToolTip.SetToolTip(this.mnuStripEditor, resources.GetString("menuEditor.ToolTip"));
            // 
            // mnuEditor
            // 
            resources.ApplyResources(this.mnuEditor, "mnuEditor");
            this.mnuEditor.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEditorVerify,
            this.mnuEditorProperties,
            this.mnuEditorSeparatorConditionsBefore,
            this.mnuEditorReorderElements,
            this.mnuEditorSeparatorConditionsAfter,
            this.mnuEditorView,
            this.mnuEditorSeparator3,
            this.mnuEditorAdvancedMode,
            this.mnuEditorSeparator4,
            this.mnuEditorElementsAnalysisAlgorithm});
            this.mnuEditor.Name = "mnuEditor";
            this.mnuEditor.Text = Strings.Diagram;
            this.mnuEditor.MergeAction = System.Windows.Forms.MergeAction.Insert;
            this.mnuEditor.MergeIndex = 3;
            // 
            // mnuEditorVerify
            // 
            resources.ApplyResources(this.mnuEditorVerify, "mnuEditorVerify");
            this.mnuEditorVerify.Image = global::PelleRa.GraphicEditor.Properties.Resources.Validation;
            this.mnuEditorVerify.Name = "mnuEditorVerify";
            this.mnuEditorVerify.Text = Strings.Verify;
            this.mnuEditorVerify.Click += new System.EventHandler(this.MnuEditorVerify_Click);
            // 
            // mnuEditorProperties
            // 
            resources.ApplyResources(this.mnuEditorProperties, "mnuEditorProperties");
            this.mnuEditorProperties.Image = global::PelleRa.GraphicEditor.Properties.Resources.Properties;
            this.mnuEditorProperties.Name = "mnuEditorProperties";
            this.mnuEditorProperties.Text = Strings.Properties;
            this.mnuEditorProperties.Click += new System.EventHandler(this.MnuEditorProperties_Click);
            // 
            // mnuEditorConditions
            // 
            resources.ApplyResources(this.mnuEditorConditions, "mnuEditorConditions");
            this.mnuEditorConditions.Name = "mnuEditorConditions";
            this.mnuEditorConditions.Text = Strings.Conditions;
            this.mnuEditorConditions.Click += new System.EventHandler(this.MnuEditorConditions_Click);
            // 
            // mnuEditorSafeState
            // 
            resources.ApplyResources(this.mnuEditorSafeState, "mnuEditorSafeState");
            this.mnuEditorSafeState.Name = "mnuEditorSafeState";
            this.mnuEditorSafeState.Text = Strings.SafeState;
            this.mnuEditorSafeState.Click += new System.EventHandler(this.MnuEditorSafeState_Click);
            // 
            // mnuEditorReorderElements
            // 
            resources.ApplyResources(this.mnuEditorReorderElements, "mnuEditorReorderElements");
            this.mnuEditorReorderElements.Name = "mnuEditorReorderElements";
            this.mnuEditorReorderElements.Text = Strings.ReorderElements;
            this.mnuEditorReorderElements.Click += new System.EventHandler(this.MnuEditorReorderElements_Click);
            // 
            // mnuEditorSeparatorConditionsBefore
            // 
            resources.ApplyResources(this.mnuEditorSeparatorConditionsBefore, "mnuEditorSeparatorConditionsBefore");
            this.mnuEditorSeparatorConditionsBefore.Name = "mnuEditorSeparatorConditionsBefore";
            // 
            // mnuEditorSeparatorConditionsAfter
            // 
            resources.ApplyResources(this.mnuEditorSeparatorConditionsAfter, "mnuEditorSeparatorConditionsAfter");
            this.mnuEditorSeparatorConditionsAfter.Name = "mnuEditorSeparatorConditionsAfter";
            // 
            // mnuEditorView
            // 
            resources.ApplyResources(this.mnuEditorView, "mnuEditorView");
            this.mnuEditorView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEditorViewShowLines,
            this.mnuEditorViewShowGrid,
            this.mnuEditorViewScale,
            this.mnuEditorSeparator2,
            this.mnuEditorViewTypesColors,
            this.mnuEditorViewHighlightTypes});
            this.mnuEditorView.Name = "mnuEditorView";
            this.mnuEditorView.Text = Strings.View;
            // 
            // mnuEditorViewShowLines
            // 
            resources.ApplyResources(this.mnuEditorViewShowLines, "mnuEditorViewShowLines");
            this.mnuEditorViewShowLines.Image = global::PelleRa.GraphicEditor.Properties.Resources.Lines;
            this.mnuEditorViewShowLines.Name = "mnuEditorViewShowLines";
            this.mnuEditorViewShowLines.Text = Strings.ShowLines;
            this.mnuEditorViewShowLines.Click += new System.EventHandler(this.MnuEditorViewShowLines_Click);
            // 
            // mnuEditorViewShowGrid
            // 
            resources.ApplyResources(this.mnuEditorViewShowGrid, "mnuEditorViewShowGrid");
            this.mnuEditorViewShowGrid.Image = global::PelleRa.GraphicEditor.Properties.Resources.Points;
            this.mnuEditorViewShowGrid.Name = "mnuEditorViewShowGrid";
            this.mnuEditorViewShowGrid.Text = Strings.ShowGrid;
            this.mnuEditorViewShowGrid.Click += new System.EventHandler(this.MnuEditorViewShowGrid_Click);
            // 
            // mnuEditorViewScale
            // 
            resources.ApplyResources(this.mnuEditorViewScale, "mnuEditorViewScale");
            this.mnuEditorViewScale.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEditorViewScale200,
            this.mnuEditorViewScale150,
            this.mnuEditorViewScale100,
            this.mnuEditorViewScale80,
            this.mnuEditorViewScale50,
            this.mnuEditorViewScaleManual});
            this.mnuEditorViewScale.Name = "mnuEditorViewScale";
            this.mnuEditorViewScale.Text = Strings.Scale;
            // 
            // mnuEditorViewScale200
            // 
            resources.ApplyResources(this.mnuEditorViewScale200, "mnuEditorViewScale200");
            this.mnuEditorViewScale200.Name = "mnuEditorViewScale200";
            this.mnuEditorViewScale200.Tag = 2.0F;
            this.mnuEditorViewScale200.Text = "200%";
            this.mnuEditorViewScale200.Click += new System.EventHandler(this.MnuEditorViewScale_Click);
            // 
            // mnuEditorViewScale150
            // 
            resources.ApplyResources(this.mnuEditorViewScale150, "mnuEditorViewScale150");
            this.mnuEditorViewScale150.Name = "mnuEditorViewScale150";
            this.mnuEditorViewScale150.Tag = 1.5F;
            this.mnuEditorViewScale150.Text = "150%";
            this.mnuEditorViewScale150.Click += new System.EventHandler(this.MnuEditorViewScale_Click);
            // 
            // mnuEditorViewScale100
            // 
            resources.ApplyResources(this.mnuEditorViewScale100, "mnuEditorViewScale100");
            this.mnuEditorViewScale100.Checked = true;
            this.mnuEditorViewScale100.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mnuEditorViewScale100.Name = "mnuEditorViewScale100";
            this.mnuEditorViewScale100.Tag = 1.0F;
            this.mnuEditorViewScale100.Text = "100%";
            this.mnuEditorViewScale100.Click += new System.EventHandler(this.MnuEditorViewScale_Click);
            // 
            // mnuEditorViewScale80
            // 
            resources.ApplyResources(this.mnuEditorViewScale80, "mnuEditorViewScale80");
            this.mnuEditorViewScale80.Name = "mnuEditorViewScale80";
            this.mnuEditorViewScale80.Tag = 0.8F;
            this.mnuEditorViewScale80.Text = "80%";
            this.mnuEditorViewScale80.Click += new System.EventHandler(this.MnuEditorViewScale_Click);
            // 
            // mnuEditorViewScale50
            // 
            resources.ApplyResources(this.mnuEditorViewScale50, "mnuEditorViewScale50");
            this.mnuEditorViewScale50.Name = "mnuEditorViewScale50";
            this.mnuEditorViewScale50.Tag = 0.5F;
            this.mnuEditorViewScale50.Text = "50%";
            this.mnuEditorViewScale50.Click += new System.EventHandler(this.MnuEditorViewScale_Click);
            // 
            // mnuEditorViewScaleManual
            // 
            resources.ApplyResources(this.mnuEditorViewScaleManual, "mnuEditorViewScaleManual");
            this.mnuEditorViewScaleManual.Name = "mnuEditorViewScaleManual";
            this.mnuEditorViewScaleManual.Text = Strings.ManualScale;
            this.mnuEditorViewScaleManual.Click += new System.EventHandler(this.MnuEditorViewScaleManual_Click);
            // 
            // mnuEditorSeparator2
            // 
            resources.ApplyResources(this.mnuEditorSeparator2, "toolStripSeparator7");
            this.mnuEditorSeparator2.Name = "toolStripSeparator7";
            // 
            // mnuEditorViewTypesColors
            // 
            resources.ApplyResources(this.mnuEditorViewTypesColors, "mnuEditorViewTypesColors");
            this.mnuEditorViewTypesColors.Image = global::PelleRa.GraphicEditor.Properties.Resources.TypesColors;
            this.mnuEditorViewTypesColors.Name = "mnuEditorViewTypesColors";
            this.mnuEditorViewTypesColors.Text = Strings.TypesColors;
            this.mnuEditorViewTypesColors.Click += new System.EventHandler(this.MnuEditorViewTypesColors_Click);
            // 
            // mnuEditorViewHighlightTypes
            // 
            resources.ApplyResources(this.mnuEditorViewHighlightTypes, "mnuEditorViewHighlightTypes");
            this.mnuEditorViewHighlightTypes.Name = "mnuEditorViewHighlightTypes";
            this.mnuEditorViewHighlightTypes.Text = Strings.HighlightTypes;
            this.mnuEditorViewHighlightTypes.Click += new System.EventHandler(this.MnuEditorViewHighlightTypes_Click);
            // 
            // mnuEditorSeparator3
            // 
            resources.ApplyResources(this.mnuEditorSeparator3, "toolStripSeparator1");
            this.mnuEditorSeparator3.Name = "toolStripSeparator1";
            // 
            // mnuEditorAdvancedMode
            // 
            resources.ApplyResources(this.mnuEditorAdvancedMode, "mnuEditorAdvancedMode");
            this.mnuEditorAdvancedMode.Name = "mnuEditorAdvancedMode";
            this.mnuEditorAdvancedMode.Text = Strings.AdvancedMode;
            this.mnuEditorAdvancedMode.Click += new System.EventHandler(this.MnuEditorAdvancedMode_Click);
            // 
            // mnuEditorSeparator4
            // 
            resources.ApplyResources(this.mnuEditorSeparator4, "toolStripSeparator2");
            this.mnuEditorSeparator3.Name = "toolStripSeparator2";
            // 
            // mnuEditorElementsAnalysisAlgorithm
            // 
            resources.ApplyResources(this.mnuEditorElementsAnalysisAlgorithm, "mnuEditorElementsAnalysisAlgorithm");
            this.mnuEditorElementsAnalysisAlgorithm.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEditorElementsAnalysisAlgorithmNone,
            this.mnuEditorElementsAnalysisAlgorithmGeneral,
            this.mnuEditorElementsAnalysisAlgorithmTransactions});
            this.mnuEditorElementsAnalysisAlgorithm.Name = "mnuEditorElementsAnalysisAlgorithm";
            this.mnuEditorElementsAnalysisAlgorithm.Text = Strings.Hints;
            // 
            // mnuEditorElementsAnalysisAlgorithmNone
            // 
            resources.ApplyResources(this.mnuEditorElementsAnalysisAlgorithmNone, "mnuEditorElementsAnalysisAlgorithmNone");
            this.mnuEditorElementsAnalysisAlgorithmNone.Name = "mnuEditorElementsAnalysisAlgorithmNone";
            this.mnuEditorElementsAnalysisAlgorithmNone.Text = Strings.ElementsAnalysisAlgorithmNone;
            this.mnuEditorElementsAnalysisAlgorithmNone.Click += new System.EventHandler(this.MnuEditorElementsAnalysisAlgorithm_None_Click);
            // 
            // mnuEditorElementsAnalysisAlgorithmGeneral
            // 
            resources.ApplyResources(this.mnuEditorElementsAnalysisAlgorithmGeneral, "mnuEditorElementsAnalysisAlgorithmGeneral");
            this.mnuEditorElementsAnalysisAlgorithmGeneral.Name = "mnuEditorElementsAnalysisAlgorithmGeneral";
            this.mnuEditorElementsAnalysisAlgorithmGeneral.Text = Strings.ElementsAnalysisAlgorithmGeneral;
            this.mnuEditorElementsAnalysisAlgorithmGeneral.Click += new System.EventHandler(this.MnuEditorElementsAnalysisAlgorithm_General_Click);
            // 
            // mnuEditorElementsAnalysisAlgorithmTransactions
            // 
            resources.ApplyResources(this.mnuEditorElementsAnalysisAlgorithmTransactions, "mnuEditorElementsAnalysisAlgorithmTransactions");
            this.mnuEditorElementsAnalysisAlgorithmTransactions.Name = "mnuEditorElementsAnalysisAlgorithmTransactions";
            this.mnuEditorElementsAnalysisAlgorithmTransactions.Text = Strings.ElementsAnalysisAlgorithmTransactions;
            this.mnuEditorElementsAnalysisAlgorithmTransactions.Click += new System.EventHandler(this.MnuEditorElementsAnalysisAlgorithm_Transactions_Click);
            // 
            // mnuEditorShowKeysAltF2
            // 
            resources.ApplyResources(this.mnuEditorShowKeysAltF2, "mnuEditorShowKeysAltF2");
            this.mnuEditorShowKeysAltF2.Name = "mnuEditorShowKeysAltF2";
            this.mnuEditorShowKeysAltF2.Text = Strings.mnuEditorShowKeysAltF2_Text;
            this.mnuEditorShowKeysAltF2.Click += new System.EventHandler(this.MnuEditorShowKeysAltF2_Click);
            this.mnuEditorShowKeysAltF2.ShortcutKeyDisplayString = "Alt + F2";
            // 
            // mnuEditorShowKeysF2
            // 
            resources.ApplyResources(this.mnuEditorShowKeysF2, "mnuEditorShowKeysF2");
            this.mnuEditorShowKeysF2.Name = "mnuEditorShowKeysF2";
            this.mnuEditorShowKeysF2.Text = Strings.mnuEditorShowKeysF2_Text;
            this.mnuEditorShowKeysF2.Click += new System.EventHandler(this.MnuEditorShowKeysF2_Click);
            this.mnuEditorShowKeysF2.ShortcutKeyDisplayString = "F2";
            // 
            // mnuEditorShowKeysF3
            // 
            resources.ApplyResources(this.mnuEditorShowKeysF3, "mnuEditorShowKeysF3");
            this.mnuEditorShowKeysF3.Name = "mnuEditorShowKeysF3";
            this.mnuEditorShowKeysF3.Text = Strings.mnuEditorShowKeysF3_Text;
            this.mnuEditorShowKeysF3.Click += new System.EventHandler(this.MnuEditorShowKeysF3_Click);
            this.mnuEditorShowKeysF3.ShortcutKeyDisplayString = "F3";
            // 
            // mnuEditorShowKeysF4
            // 
            resources.ApplyResources(this.mnuEditorShowKeysF4, "mnuEditorShowKeysF4");
            this.mnuEditorShowKeysF4.Name = "mnuEditorShowKeysF4";
            this.mnuEditorShowKeysF4.Text = Strings.mnuEditorShowKeysF4_Text;
            this.mnuEditorShowKeysF4.Click += new System.EventHandler(this.MnuEditorShowKeysF4_Click);
            this.mnuEditorShowKeysF4.ShortcutKeyDisplayString = "F4";
            // 
            // mnuEditor
            // 
            this.mnuEditor.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEditorShowKeysSeparator,
            this.mnuEditorShowKeysF2,
            this.mnuEditorShowKeysAltF2,
            this.mnuEditorShowKeysF3,
            this.mnuEditorShowKeysF4});
            // 
            // txtFocus
            // 
            this.txtFocus.Location = new System.Drawing.Point(-100, -100);
            resources.ApplyResources(this.txtFocus, "txtFocus");
            this.txtFocus.Name = "txtFocus";
            this.ToolTip.SetToolTip(this.txtFocus, resources.GetString("txtFocus.ToolTip"));
            // 
            // ItemsTree
            // 
            this.ItemsTree.Dock = System.Windows.Forms.DockStyle.Left;
            resources.ApplyResources(this.ItemsTree, "itemsTree");
            this.ItemsTree.Name = "itemsTree";
            this.ItemsTree.Nodes = null;
            this.ItemsTree.Tree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.Tree_NodeMouseClick);
            this.ItemsTree.Tree.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.Tree_ItemDrag);
            this.ItemsTree.Tree.DragEnter += new System.Windows.Forms.DragEventHandler(this.Tree_DragEnter);
            this.ToolTip.SetToolTip(this.ItemsTree, resources.GetString("itemsTree.ToolTip"));
            // 
            // printDialog
            // 
            this.printDialog.AllowPrintToFile = false;
            this.printDialog.Document = this.printDocument;
            this.printDialog.UseEXDialog = true;
            // 
            // printDocument
            // 
            this.printDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument2_PrintPage);
            // 
            // FormDiagram
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.DrawingPanel);
            this.Controls.Add(this.splitterDiagram);
            this.Controls.Add(this.ItemsTree);
            // among the window's own controls, where the MDI parent looks for the menu to merge
            this.Controls.Add(this.mnuStripEditor);
            this.KeyPreview = true;
            this.MainMenuStrip = this.mnuStripEditor;
            this.Name = "FormDiagram";
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ShowIcon = true;
            this.ToolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.Shown += new System.EventHandler(this.FormDiagram_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDiagram_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormDiagram_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormDiagram_KeyUp);
            this.Activated += new System.EventHandler(this.FormDiagram_Activated);
            this.Deactivate += new System.EventHandler(this.FormDiagram_Deactivate);
            this.DrawingPanel.ResumeLayout(false);
            this.DrawingPanel.PerformLayout();
            this.mnuStripEditor.ResumeLayout(false);
            this.mnuStripEditor.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Stores the injected converter, translator, validator and element factory and builds the
        /// helper providers. Assignment order matters: OperationHistory needs Converter and
        /// _activeLoader, and MapProvider reads BitmapWidth, which needs ConstBitmapWidth and
        /// ScaleRatio set above it.
        /// </summary>
        public FormDiagram(int editorLanguageCode, GraphicDiagram diagram, Converter converter, IProfile profile,
            ITranslator translator, IValidator validator, IElementsFactory elementsFactory)
        {
            InvalidElements = new List<IDrawable>();
            // The setter multiplies by the DPI factor, so at 144 dpi _scaleRatio becomes 1.5 while
            // ScaleRatio still reads back 1.
            ScaleRatio = 1;
            Diagram = diagram;
            Profile = profile;
            Mode = DiagramModeEnum.Drawing;
            EditorLanguageCode = editorLanguageCode;
            // With the default two sheets each way the area is (int)(2 * 767.5) = 1535 by 2 * 1048
            // = 2096 pixels.
            ConstBitmapWidth = (int)(SheetsA4Width * 767.5);
            ConstBitmapHeight = SheetsA4Height * 1048;

            Converter = converter;
            Translator = translator;
            Validator = validator;
            ElementsFactory = elementsFactory;
            Cloner = new Cloner();

            // Created before the providers below; TooltipProvider.ShowForElement is called from
            // MouseMove for the element under the cursor.
            TooltipProvider = new DiagramTooltipProvider(this);
            {
                _activeLoader = new Classes.Loader();
                // The history shares the converter and loader with this window so it can turn
                // diagram snapshots back into diagrams for undo and redo.
                OperationHistory = new OperationHistory(Converter, _activeLoader);
                Execution = new DiagramExecution(this);
                // The collision map is sized to the scaled drawing area with cells of GridSize;
                // ResizeDiagramToNewArea updates it when the sheet count changes.
                MapProvider = new DiagramMapProvider(BitmapWidth, BitmapHeight, GridSize);
                InformationProvider = new DiagramInformationProvider(this);
                ClipboardProvider = new DiagramClipboardProvider(this);
                PrintingProvider = new DiagramPrintingProvider();
            }
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            // Starts empty; LoadDataFromMaster fills it for existing content, and for new content
            // its empty form is written back to the main window.
            _editingProjectData = new CustomEditorData();
            formDiagramToolbar = new FormDiagramToolbar(this);
        }


        #region Public
        /// <summary>
        /// Every placement and move is rounded to this step, arrow keys move by it, and it pads the
        /// diagram extent when print scales are fitted.
        /// </summary>
        public static int GridSize { get { return 10; } }

        public GraphicDiagram Diagram { get; set; }

        public IDrawable NewElement { get; set; }

        public List<IDrawable> InvalidElements { get; set; }

        public Converter Converter { get; protected set; }

        public ITranslator Translator { get; protected set; }

        public IValidator Validator { get; protected set; }

        public Cloner Cloner { get; protected set; }

        public IElementsFactory ElementsFactory { get; protected set; }

        public IProfile Profile { get; set; }

        public OperationHistory OperationHistory { get; private set; }

        public DiagramExecution Execution { get; set; }

        public DiagramMapProvider MapProvider { get; set; }

        public DiagramInformationProvider InformationProvider { get; set; }

        public DiagramClipboardProvider ClipboardProvider { get; set; }

        public DiagramTooltipProvider TooltipProvider { get; set; }

        public DiagramPrintingProvider PrintingProvider { get; set; }

        /// <summary>
        /// Scaled drawing width; for example 1535 unscaled pixels at 1.5 zoom gives 2302.
        /// </summary>
        public virtual int BitmapWidth { get { return (int)(ConstBitmapWidth * ScaleRatio); } }
        public virtual int BitmapHeight { get { return (int)(ConstBitmapHeight * ScaleRatio); } }
        public string ProjectName { get; set; }
        
        public ElementsAnalysis ElementsAnalysis { get; set; }

        public int EditorLanguageCode { get; set; }

        public bool ShowDiagramMap { get; set; }

        public bool ShowPoints
        {
            get { return mnuEditorViewShowGrid.Checked; }
            set { mnuEditorViewShowGrid.Checked = value; }
        }

        public bool ShowLines
        {
            get { return mnuEditorViewShowLines.Checked; }
            set { mnuEditorViewShowLines.Checked = value; }
        }

        public bool HighlightTypes
        {
            get { return mnuEditorViewHighlightTypes.Checked; }
            set { mnuEditorViewHighlightTypes.Checked = value; }
        }
        
        public bool AdvancedMode
        {
            get { return mnuEditorAdvancedMode.Checked; }
            set { mnuEditorAdvancedMode.Checked = value; }
        }
        
        /// <summary>
        /// Grid spacing in screen pixels: 10 at 100 %, 8 at 80 %.
        /// </summary>
        public int Distance { get { return (int)(GridSize * ScaleRatio); } }

        /// <summary>
        /// Converts between the user zoom and the stored DPI-adjusted value; at 120 dpi, setting
        /// 1.0 stores 1.25 and reading divides by 1.25 again. Each get and set calls
        /// GetSystemScale, which creates a Graphics for this form.
        /// </summary>
        public double ScaleRatio {
            get {
                return _scaleRatio / this.GetSystemScale();
            }
            set { _scaleRatio = value * this.GetSystemScale(); }
        }

        public double GDIScaleRatio {
            get {
                return _gdiScaleRatio;
            }
            set { _gdiScaleRatio = value; }
        }

        public DiagramModeEnum Mode { get; set; }

        public bool IsNewElement { get; set; }
        
        /// <summary>
        /// Reports the undo history's own modified state; assignments from the base class are
        /// ignored.
        /// </summary>
        public override bool Modified
        {
            get { return OperationHistory.IsModified(); }
            set  { }
        }

        public IdentRoot GlobalRoot { get; set; }

        /// <summary>
        /// Default view: grid dots on, grid lines off, type highlighting and advanced mode off.
        /// </summary>
        public virtual void SetMenuItems()
        {
            ShowPoints = true;
            ShowLines = false;
            HighlightTypes = false;
            AdvancedMode = false;
        }
        
        /// <summary>
        /// Invalidates the panel on the UI thread; from another thread it goes through a blocking
        /// Invoke.
        /// </summary>
        public void RefreshDiagram()
        {
            if (InvokeRequired)
            {
                RefreshDiagramDelegate a = delegate
                {
                    DrawingPanel.Invalidate();
                };
                Invoke(a);
            }
            else
            {
                DrawingPanel.Invalidate();
            }
        }

        /// <summary>
        /// Cancels a pending placement so the outline stops following the cursor.
        /// </summary>
        public void DeselectElement()
        {
            NewElement = null;
            RefreshDiagram();
        }
        
        public void UpdateConnections(IParent element)
        {
            UpdateConnections(
                new List<IDrawable>
                {
                    element
                });
        }

        /// <summary>
        /// Removes every line attached to the given elements and then routes a new line for each
        /// distinct output-to-input pair they had. A failure for one pair shows a message and the
        /// remaining pairs are still connected.
        /// </summary>
        public void UpdateConnections(List<IDrawable> elements)
        {
            Hashtable ut = GetUniqueConnectionsAndLinesToRemove(elements);
            List<Line> linesToRemove = (List<Line>)ut["LinesToRemove"];
            List<KeyValuePair<IConnectable, IConnectable>> uniqueConnections = (List<KeyValuePair<IConnectable, IConnectable>>)ut["UniqueConnections"];

            // The old lines are removed first, so the element list passed to ConnectElements no
            // longer contains them.
            foreach (Line line in linesToRemove)
            {
                Diagram.Elements.Remove(line);
            }

            foreach (KeyValuePair<IConnectable, IConnectable> connection in uniqueConnections)
            {
                try
                {
                    Diagram.ConnectElements(connection.Key, connection.Value, Diagram.GetAllDrawableElements(), MapProvider, ElementsFactory);
                }
                catch (Exception)
                {
                    MessageBox.Show("Error occurred while connecting elements!");
                }
            }
        }
        
        /// <summary>
        /// With false, strips the " [online]" suffix from the window title; in both cases Stop is
        /// enabled while execution is on and Start while it is off.
        /// </summary>
        public virtual void CheckExecutionModeOptionInMenu(bool checkedOption)
        {
            string onlineSuffix = " [online]";
            if (checkedOption)
            {
                if (Execution.IsAvailableOnline)
                {
                }
            }
            else
            {
                Text = Text.Replace(onlineSuffix, "");
            }

            mnuEditorExecutionStop.Enabled = checkedOption;
            mnuEditorExecutionStart.Enabled = !checkedOption;
        }

        /// <summary>
        /// Hook for subclasses to add extra functions and function blocks to the namespaces before
        /// the palette is built.
        /// </summary>
        public virtual void GetAdditionalFunctionsAndFunctionBlocks(List<NamespaceInfo> namespaces)
        {
        }



        #endregion
        #region CPDIChild overrides
        /// <summary>
        /// Records project and content names, content type and whether the content is new, updates
        /// the title, and returns whether the requested language is the one this editor handles.
        /// </summary>
        public override bool SetupContent(int languageCode, string projectName, string contentName, int contentType, bool newElement)
        {
            this.ProjectName = projectName;
            this.Diagram.ProductName = contentName;
            this.ContentName = contentName;
            this.Diagram.ContentType = (ContentTypeEnum)contentType;
            this.IsNewElement = newElement;
            UpdateTitle();
            return languageCode == EditorLanguageCode;
        }

        protected abstract void UpdateTitle();
        #region Loading
        public override void LoadLanguageStrings()
        {
            base.LoadLanguageStrings();
        }
        /// <summary>
        /// For existing content, parses the stored editor data and applies the sheet settings; the
        /// diagram XML is only kept, and LoadDiagramLater converts it once the namespaces are
        /// loaded. New content instead gets its empty data and initial ST text written to the main
        /// window.
        /// </summary>
        public override bool LoadDataFromMaster()
        {
            // A missing display element is only reported; loading continues.
            if (this.DisplayElement == null)
            {
                (MdiParent as ICPDevAppMainWindow).ReportMessage(
                    new MessageNotifier(
                        MessageNotifier.mnType.Error,
                        "<Internal> Editor without item"
                        )
                    );

            }

            UpdateTitle();
            // IsNewElement is set to false at the end of the new-content branch, so later loads
            // take this branch.
            if (this.IsNewElement == false)
            {
                string userData = ((MdiParent as ICPDevAppMainWindow).GetCustomEditorData(this.DisplayElement));
                _editingProjectData.LoadDataFromString(userData);
                // OtherData holds the sheet settings XML written by SaveEditorPropsToString.
                LoadDiagramProps(_editingProjectData.OtherData);
                Diagram.ProductName = this.ContentName;
            }
            else
            {
                string userData = this._editingProjectData.SaveDataToString();
                (MdiParent as ICPDevAppMainWindow).SetCustomEditorData(this.DisplayElement, userData);

                //Generate ST text
                string dataDiagramXml = this.Converter.ToXml(this.Diagram);
                // Translates with no namespace list because none has been loaded yet for new
                // content.
                string stMsg = this.Translator.Translate(dataDiagramXml, null, true);
                (MdiParent as ICPDevAppMainWindow).SetSTTextForObject(this.DisplayElement, stMsg);
                this.IsNewElement = false;
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Pushes the diagram to the main window: modified flag, global variables, editor data and
        /// ST text, then restarts the undo history so Modified reads false afterwards.
        /// </summary>
        public override bool StoreDataToMaster()
        {
            ICPDevAppMainWindow mainWindow = (MdiParent as ICPDevAppMainWindow);
            
            // Clears old messages first so the verification below shows only this run's results.
            ClearReportMessages(mainWindow);
            
            // Must run before InitializeOperationHistory at the end, because Modified reads the
            // undo history that is cleared there.
            mainWindow.GetProjectManip(MasterProject).SetModifiedFlag(Modified);

            this.Diagram.GlobalVariables.UpdateFromProject(mainWindow, MasterProject);
            this.Diagram.ProductName = this.ContentName;
            // Runs the validator, so Validator.IsValid below reflects the current diagram.
            this.VerifyDiagram();
            
            _editingProjectData.XmlDiagram = Converter.ToXml(Diagram);
            // The namespace list is binary-serialized, gzip-compressed and base64-encoded so
            // LoadDiagramLater can rebuild the diagram against the same namespaces later.
            using (MemoryStream ms = new MemoryStream())
            {
                // The gzip stream is disposed before ms.ToArray, which writes its final compressed
                // block into the memory stream.
                using (GZipStream gzip = new GZipStream(ms, CompressionMode.Compress))
                    new BinaryFormatter().Serialize(gzip, this._activeLoader.LastLoadedNamespaces);
                _editingProjectData.CompData = Convert.ToBase64String(ms.ToArray());
            }
            _editingProjectData.OtherData = SaveEditorPropsToString();
            string userProgramData = this._editingProjectData.SaveDataToString();
            mainWindow.SetCustomEditorData(DisplayElement, userProgramData);

            string stProgramData;
            // Holding Shift translates the diagram even when validation failed; otherwise the
            // translator's error text is stored as the ST.
            if (this.Validator.IsValid || (ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                stProgramData = this.Translator.Translate(_editingProjectData.XmlDiagram, this._activeLoader.LastLoadedNamespaces, true);
            }
            else
            {
                stProgramData = this.Translator.ErrorMsg(_editingProjectData.XmlDiagram, this._activeLoader.LastLoadedNamespaces);
            }
            mainWindow.SetSTTextForObject(DisplayElement, stProgramData);

            // The stored state becomes the new baseline, so undo cannot reach states older than
            // this save.
            InitializeOperationHistory();
            return base.StoreDataToMaster();
        }

        /// <summary>
        /// Clears undo history and records the current diagram as its first state.
        /// </summary>
        private void InitializeOperationHistory()
        {
            OperationHistory.ClearHistory();
            OperationHistory.SaveDiagramState(Diagram);
        }
        /// <summary>
        /// Locking pushes the editor's data to the project; unlocking reloads it from the project.
        /// </summary>
        public override void LockContents(bool isLocked)
        {
            base.LockContents(isLocked);
            if (isLocked) { StoreDataToMaster(); }
            else { LoadDataFromMaster(); }
        }
        #region Closing window validation
        /// <summary>
        /// The third button, Cancel, is the default so Enter does not discard or save changes by
        /// accident.
        /// </summary>
        public override DialogResult ShowModifiedMessageOnClose()
        {
            return MessageBox.Show(String.Format(Strings.OnCloseEditor, ContentName), Strings.ClosingTitle,
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
        }
        #endregion

        public override void ShowDisableContentMessage()
        {
            MessageBox.Show(Strings.DisabledCodeMessage, Strings.PelleRa, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        #region Events
        #region Do...(edit)
        /// <summary>
        /// Undo and Redo replace the Diagram property with the diagram returned by the history;
        /// Cut, Copy and Paste go to the clipboard provider; other action numbers are ignored.
        /// </summary>
        public override void DoAction(int actionNumber)
        {
            ActionEnum mode = (ActionEnum)(actionNumber);
            switch (mode)
            {
                case ActionEnum.Undo:
                    Diagram = OperationHistory.Undo(Diagram);
                    RefreshDiagram();
                    break;

                case ActionEnum.Redo:
                    Diagram = OperationHistory.Redo(Diagram);
                    RefreshDiagram();
                    break;

                case ActionEnum.SelectAll:
                    Diagram.SelectAllElements();
                    RefreshDiagram();
                    break;

                case ActionEnum.Cut:
                    ClipboardProvider.Cut();
                    break;

                case ActionEnum.Copy:
                    ClipboardProvider.Copy();
                    break;

                case ActionEnum.Paste:
                    ClipboardProvider.Paste();
                    break;
            }
        }
        #endregion
        #region Do...(printing)
        /// <summary>
        /// Prints the diagram as tiles through printDocument2_PrintPage. Without the dialog it
        /// prints straight away with stored settings; with the dialog it prints only after OK and
        /// may then write the chosen paper, orientation and scale back as defaults.
        /// </summary>
        public override void DoPrintCurrentDocumentEx(bool showSelectPrinterDialog, PrinterSettings ps, PrintDocument pdoc)
        {
            PrinterSettings.PaperSizeCollection paperSizes = printDocument.PrinterSettings.PaperSizes;
            string defaultPaperType = paperSizes[0].Kind.ToString();
            string defaultPaperName = paperSizes[0].PaperName;
            int defaultPaperWidth = paperSizes[0].Width;
            int defaultPaperHeigh = paperSizes[0].Height;

            // Any value above 0 selects landscape.
            int defaultPaperLandscape = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.Orientation", 0);

            printDocument.DefaultPageSettings.Landscape = (defaultPaperLandscape > 0);

            if (showSelectPrinterDialog == false)
            {
                int left = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginLeft", 20);
                int right = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginRight", 20);
                int top = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginTop", 20);
                int bottom = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginBottom", 20);
                // These print settings are read again here so each print job uses the current
                // configuration.
                borderPadding = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.Padding", 10);
                fitType = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.FitType", 0);
                userScale = (float)ConfigManager.DefaultUsr.ReadConfigDouble("PelleRa.Printing.UserScale", 1.0);

                // The default 4095 has bit 0x0800 set, so without a stored value the
                // write-defaults step runs.
                frameCheckBoxes = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.CheckBoxes", 4095);

                printDocument.DefaultPageSettings.Margins = new Margins(left, right, top, bottom);

                // Project fields are read by name through reflection as public instance fields; a
                // missing field throws MissingFieldException and a non-string value fails the
                // cast.
                Type prType = MasterProject.GetType();
                frameTable.checkBoxes = frameCheckBoxes;
                frameTable.Subject.Text = (String)prType.InvokeMember("Subject", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
                frameTable.Company.Text = (String)prType.InvokeMember("CompanyProject", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
                frameTable.ProjName.Text = (String)prType.InvokeMember("NazwaProjektu", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
                frameTable.Version.Text = (String)prType.InvokeMember("WersjaProjektu", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
                frameTable.PouName.Text = this.ContentName;
                frameTable.Author.Text = (String)prType.InvokeMember("ManagerProject", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
                frameTable.FileName.Text = (String)prType.InvokeMember("FileLocation", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
                frameTable.Date.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
                // Lays out the title block from origin (0,0); its Rect size is used to reserve
                // space on each page.
                frameTable.CalculateCoodinates(0, 0);

                // Resets the tile counters so printing starts from the top-left tile with page
                // number 1.
                pageX = 0; pageY = 0; pageNumber = 0;
                marginTop = top; marginRight = right; marginLeft = left; marginBottom = bottom;

                try
                {
                    // Print raises PrintPage repeatedly until a page sets HasMorePages to false.
                    printDocument.Print();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                if (printDialog.ShowDialog() == DialogResult.OK)
                {
                    int left = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginLeft", 20);
                    int right = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginRight", 20);
                    int top = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginTop", 20);
                    int bottom = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginBottom", 20);
                    borderPadding = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.Padding", 10);
                    fitType = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.FitType", 0);
                    userScale = (float)ConfigManager.DefaultUsr.ReadConfigDouble("PelleRa.Printing.UserScale", 1.0);

                    frameCheckBoxes = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.CheckBoxes", 4095);
                    
                    printDocument.DefaultPageSettings.Margins = new Margins(left, right, top, bottom);
                    Type prType = MasterProject.GetType();
                    frameTable.checkBoxes = frameCheckBoxes;
                    frameTable.Subject.Text = (String)prType.InvokeMember("Subject", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
                    frameTable.Company.Text = (String)prType.InvokeMember("CompanyProject", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
                    frameTable.ProjName.Text = (String)prType.InvokeMember("NazwaProjektu", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
                    frameTable.Version.Text = (String)prType.InvokeMember("WersjaProjektu", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
                    frameTable.PouName.Text = this.ContentName;
                    frameTable.Author.Text = (String)prType.InvokeMember("ManagerProject", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
                    frameTable.FileName.Text = (String)prType.InvokeMember("FileLocation", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
                    frameTable.Date.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
                    frameTable.CalculateCoodinates(0, 0);

                    pageX = 0; pageY = 0; pageNumber = 0;
                    marginTop = top; marginRight = right; marginLeft = left; marginBottom = bottom;

                    try
                    {
                        printDocument.Print();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    // Write-back happens only after a print attempted through the dialog.
                    if ((frameCheckBoxes & 0x0800) != 0) //WriteDefaults
                    {
                        // Pending changes are dropped and rewritten on each pass; a failed commit
                        // asks the user, and Retry repeats the writes.
                        do
                        {
                            ConfigManager.DefaultUsr.AbortCachedChanges();
                            // A3 paper is stored as 0 and any other paper as 1.
                            if (printDocument.DefaultPageSettings.PaperSize.Kind.ToString() == "A3")
                                ConfigManager.DefaultUsr.WriteConfigInt("PelleRa.Printing.PaperSize", 0);
                            else
                                ConfigManager.DefaultUsr.WriteConfigInt("PelleRa.Printing.PaperSize", 1);

                            ConfigManager.DefaultUsr.WriteConfigInt("PelleRa.Printing.Orientation", printDocument.DefaultPageSettings.Landscape ? 1 : 0);
                            ConfigManager.DefaultUsr.WriteConfigDouble("PelleRa.Printing.UserScale", userScale);
                        }
                        while (ConfigManager.DefaultUsr.CommitCachedChanges() == false && MessageBox.Show("Saving print settings failed.", "PelleRa",
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                    }
                }
            }
        }
        #region Prep_Prep
        /// <summary>
        /// Same ST text as PrepareSTCode but with false as the translator's last argument.
        /// </summary>
        public void PreparePrintVarsST(ref string outString)
        {                                               outString = Translator.Translate(Converter.ToXml(Diagram), _activeLoader.LastLoadedNamespaces, false); }
        /// <summary>
        /// Reduces the ST declarations to colon-separated columns for the variable table. Example:
        /// "  Counter : INT := 5;" becomes "Counter:INT:=5", which splits on ':' into "Counter",
        /// "INT" and "=5".
        /// </summary>
        public void PreparePrintVarsTable(ref string outString)
        {
            outString = Translator.Translate(Converter.ToXml(Diagram), _activeLoader.LastLoadedNamespaces, false);
            outString = outString.Replace(" ", "");
            outString = outString.Replace(";", "");
            outString = outString.Replace("(*$HIDDENONLINE*)", "");
            // These patterns match only the CRLF line endings the translator produces; a trailing
            // empty VAR block and the program end are dropped so they do not print as table rows.
            outString = outString.Replace("\r\nEND_VAR\r\n\r\nVAR\r\nEND_VAR\r\n\r\n\r\nEND_PROGRAM\r\n", "");
            outString = outString.Replace("\r\nEND_VAR\r\n\r\n\r\nEND_PROGRAM\r\n", "");
        }
        public void PrepareSTCode(ref string outString)
        {                                               outString = Translator.Translate(Converter.ToXml(Diagram), _activeLoader.LastLoadedNamespaces, true); }
        #endregion
        /// <summary>
        /// A configuration change recomputes the page area and repaints, so the page boundary lines
        /// on screen follow new margins or fit settings.
        /// </summary>
        public override void NotifyUserConfigurationChanged()
        {
            base.NotifyUserConfigurationChanged();
            PrepareContent();
            DrawingPanel.Invalidate();
        }

        /// <summary>
        /// Computes the page area in diagram units that DrawSubsidiaryPoints uses for on-screen
        /// page boundaries. Portrait example: 827 x 1169 paper, margins 20, padding 10, title block
        /// height H gives clipWidth 827 - 20 - 20 - 20 = 767 and clipHeight 1109 - H.
        /// </summary>
        private void PrepareContent()
        {
            // Without a valid printer an 827 x 1169 paper size stands in, so the on-screen page
            // lines can still be drawn.
            PaperSize paper = printDocument.PrinterSettings.IsValid ? printDocument.DefaultPageSettings.PaperSize : new PaperSize("A4", 827, 1169); // no printer: A4
            int paperWidth = paper.Width;       // szerokosc kartki
            int paperHeight = paper.Height;     // wysokosc kartki

            int defaultPaperLandscape = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.Orientation", 0);

            printDocument.DefaultPageSettings.Landscape = (defaultPaperLandscape > 0);

            int left = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginLeft", 20);
            int right = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginRight", 20);
            int top = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginTop", 20);
            int bottom = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.MarginBottom", 20);
            borderPadding = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.Padding", 10);
            fitType = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.FitType", 0);
            userScale = (float)ConfigManager.DefaultUsr.ReadConfigDouble("PelleRa.Printing.UserScale", 1.0);
            frameCheckBoxes = ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.Printing.CheckBoxes", 4095);

            printDocument.DefaultPageSettings.Margins = new Margins(left, right, top, bottom);

            Type prType = MasterProject.GetType();
            frameTable.checkBoxes = frameCheckBoxes;
            frameTable.Subject.Text = (String)prType.InvokeMember("Subject", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
            frameTable.Company.Text = (String)prType.InvokeMember("CompanyProject", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
            frameTable.ProjName.Text = (String)prType.InvokeMember("NazwaProjektu", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
            frameTable.Version.Text = (String)prType.InvokeMember("WersjaProjektu", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
            frameTable.PouName.Text = this.ContentName;
            frameTable.Author.Text = (String)prType.InvokeMember("ManagerProject", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
            frameTable.FileName.Text = (String)prType.InvokeMember("FileLocation", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, MasterProject, null);
            frameTable.Date.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
            frameTable.CalculateCoodinates(0, 0);


            // Landscape swaps which paper side feeds the width and which the height.
            if (defaultPaperLandscape == 0)
            {
                clipHeight = paperHeight - 2 * borderPadding - top - bottom - frameTable.Rect.Height;
                clipWidth = paperWidth - 2 * borderPadding - left - right;
            }
            else
            {
                clipWidth = paperHeight - 2 * borderPadding - left - right;
                clipHeight = paperWidth - 2 * borderPadding - top - bottom - frameTable.Rect.Height;
            }

            // GetDiagArea fills PrintingProvider._right and _bottom with the diagram's extent;
            // GridSize is added as a margin below.
            PrintingProvider.GetDiagArea(this.Diagram, this);
            float fitWidthScale = (float)clipWidth / (float)(PrintingProvider._right + GridSize);
            float fitHeightScale = (float)clipHeight / (float)(PrintingProvider._bottom + GridSize);
            // 0 prints at 100 %, 1 fits the width, 2 fits the height, 3 takes the smaller of both,
            // 4 uses the user's scale; any other value keeps printScale from the previous
            // computation.
            switch (fitType)
            {
                case 0: printScale = 1.0f; break; //No fit
                case 1: printScale = fitWidthScale; break; //Fit width
                case 2: printScale = fitHeightScale; break; //Fit height
                case 3: printScale = (fitWidthScale < fitHeightScale) ? fitWidthScale : fitHeightScale; break; //Fit both
                case 4: printScale = userScale; break; //User scale
            }
            // Dividing by the print scale turns the printable area into diagram units; for example
            // 767 pixels at scale 0.5 covers 1534 diagram units.
            clipHeight = (int)((float)clipHeight / printScale);
            clipWidth = (int)((float)clipWidth / printScale);
        }

        /// <summary>
        /// Prints one tile of the diagram per page. pageX and pageY pick the tile, the Graphics is
        /// clipped to the printable rectangle and shifted so that tile lands in it, and tiles
        /// advance along a row before moving down.
        /// </summary>
        private void printDocument2_PrintPage(Object sender, PrintPageEventArgs e)
        {
            RectangleF area = e.Graphics.VisibleClipBounds;
            // A visible area narrower than the page gives a negative value that narrows the border
            // rectangle; a wider one is ignored.
            int adjustWidth = (int)area.Width - e.PageBounds.Width;
            // Mono's printer graphics report an empty visible area
            if (adjustWidth > 0 || area.IsEmpty) adjustWidth = 0;
            Rectangle borderDraw = new Rectangle(e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Width + adjustWidth, e.MarginBounds.Height);
            Rectangle pageDraw = new Rectangle((int)e.Graphics.VisibleClipBounds.Left, (int)e.Graphics.VisibleClipBounds.Top,
                    (int)e.Graphics.VisibleClipBounds.Width, (int)e.Graphics.VisibleClipBounds.Height);
            Rectangle bounds;
            // With the title block on, its height is taken from the bottom of the printable area.
            if (IsTable) bounds = new Rectangle(borderDraw.Left + borderPadding, borderDraw.Top + borderPadding, borderDraw.Width - 2 * borderPadding, borderDraw.Height - 2 * borderPadding - frameTable.Rect.Height);
            else bounds = new Rectangle(borderDraw.Left + borderPadding, borderDraw.Top + borderPadding, borderDraw.Width - 2 * borderPadding, borderDraw.Height - 2 * borderPadding);

            this.PrintingProvider.GetDiagArea(this.Diagram, this);
            float fitWidthScale = (float)bounds.Width / (float)(PrintingProvider._right + GridSize);
            float fitHeightScale = (float)bounds.Height / (float)(PrintingProvider._bottom + GridSize);
            switch (fitType)
            {
                case 0: printScale = 1.0f; break; //No fit
                case 1: printScale = fitWidthScale; break; //Fit width
                case 2: printScale = fitHeightScale; break; //Fit height
                case 3: printScale = (fitWidthScale < fitHeightScale) ? fitWidthScale : fitHeightScale; break; //Fit both
                case 4: printScale = userScale; break; //User scale
            }

            clipHeight = (int)((float)bounds.Height / printScale);
            clipWidth = (int)((float)bounds.Width / printScale);

            this.RefreshDiagram();

            // Number of tiles in each direction, for example a 2000-unit-wide diagram at scale 1
            // on 700-unit pages needs Ceiling(2000 / 700) = 3 columns.
            int amountWidth = (int)Math.Ceiling(((double)printScale * (double)(float)PrintingProvider._right) / bounds.Width);
            int amountHeight = (int)Math.Ceiling(((double)printScale * (double)(float)PrintingProvider._bottom) / bounds.Height);

            if (this.IsBorder == true)
                e.Graphics.DrawRectangle(this.blackPen1, borderDraw);
            if (this.IsTable == true)
            {
                // The page number increases across calls, so it must be reset before each print
                // job, as DoPrintCurrentDocumentEx does.
                frameTable.PageNumber.Text = (++pageNumber).ToString();
                frameTable.pagesCount = amountWidth * amountHeight;
                frameTable.Draw(borderDraw.Right - frameTable.Rect.Width, borderDraw.Bottom - frameTable.Rect.Height, e.Graphics);
            }

            e.Graphics.Clip = new Region(bounds);
            e.Graphics.PageScale = 1.0f;
            // Shifts the origin left and up by whole tiles, so only the current tile's part of the
            // diagram falls inside the clip.
            e.Graphics.TranslateTransform(bounds.Left - pageX * bounds.Width, bounds.Top - pageY * bounds.Height);
            PrintingProvider.PrintDiagram(e, this.Diagram, printScale);
            e.Graphics.PageScale = printScale;

            e.HasMorePages = true;
            // The last tile of the last row clears HasMorePages and ends the job.
            if (++pageX >= amountWidth) { pageX = 0; if (++pageY >= amountHeight) { e.HasMorePages = false; } }
        }

        /// <summary>
        /// Restarts the POU print state machine at the variable table and resets the tile and page
        /// counters.
        /// </summary>
        public override void CurrentPOU_PrintSettings(Object sender, PrintPageEventArgs e, PrintDocSettings pds)
        {
            printState = 0;
            pageX = 0; pageY = 0; pageNumber = 0;
        }
        /// <summary>
        /// Prints one page of the POU document, moving through states: 0 starts the variable table,
        /// 1 continues it, 2 prints diagram tiles, 3 starts the ST code, 4 continues it, and 5 or
        /// any other value ends. The return value tells the caller whether another page follows.
        /// </summary>
        public override bool CurrentPOU_PrintPage(Object sender, PrintPageEventArgs e, PrintDocSettings pds)
        {
            e.Graphics.Clip = new Region(pds.border);
            if (pds.IsBorder == true)
                e.Graphics.DrawRectangle(this.blackPen1, pds.border);

            // Measuring box for the table: content width with a height of 50.
            SizeF bounds = new SizeF((float)pds.content.Width, 50);

            SizeF stringSize = new SizeF();
            switch (printState)
            {
                case 0:
                case 1:
                    // The table's first page prints the header, builds the lines and sizes the
                    // columns; later pages only add a little spacing.
                    if (printState == 0)
                    {
                        pds.ContentArea(true);
                        pds.drawRect = new RectangleF(pds.content.Left, pds.yPos, pds.content.Width, pds.printHeaderFont.Height);
                        e.Graphics.DrawString("Variables\n", pds.printHeaderFont, Brushes.Black, pds.drawRect, pds.drawHeaderFormat);

                        pds.yPos += pds.printHeaderFont.GetHeight(e.Graphics) + 10;

                        string str1 = "";

                        PreparePrintVarsTable(ref str1);

                        // Empty lines are dropped, so the table only contains lines with text.
                        printLines = str1.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);

                        // Minimum column widths before measuring; they grow to the widest text
                        // found.
                        sizesW[0] = 30;
                        sizesW[1] = 50;
                        sizesW[2] = 30;
                        sizesW[3] = 50;
                        sizesW[4] = 50;
                        SizeF dane = new SizeF();
                        // The last line is not measured; only lines with at least one colon
                        // contribute widths.
                        for (int i = 0; i < printLines.Length - 1; i++)
                        {
                            string[] sp = printLines[i].Split(':');
                            if (sp.Length > 1)
                                for (int j = 0; j < sp.Length; j++)
                                {
                                    dane = e.Graphics.MeasureString(sp[j], pds.printFont, bounds);
                                    if (dane.Width > sizesW[j]) sizesW[j] = dane.Width;
                                }
                        }

                        // When the first three columns would fill the content width, the second
                        // column shrinks to the space left after the other two, minus 3 pixels.
                        float cleanMargin = sizesW[0] + sizesW[1] + sizesW[2];
                        if (cleanMargin >= (pds.content.Width - 3))
                        {
                            float tsMargin = pds.content.Width - sizesW[0] - sizesW[2];
                            float temp = tsMargin / sizesW[1];

                            sizesW[1] = pds.content.Width - 3 - sizesW[0] - sizesW[2];
                        }


                        printLinesNum = 0;
                        printState = 1;
                    }
                    else
                    {
                        pds.yPos += 3; //kolejny prostokąt
                    }
                    if (pds.IsTable == true)
                    {
                        pds.frameTable.PouName.Text = this.ContentName;
                        pds.frameTable.PageNumber.Text = (++pageNumber).ToString();

                        pds.frameTable.Draw(pds.border.Right - frameTable.Rect.Width, pds.border.Bottom - frameTable.Rect.Height, e.Graphics);
                    }

                    e.Graphics.Clip = new Region(pds.content);
                    stringSize = new SizeF(0, 0);
                    String nazwaZmiennej = "";
                    // Fixed width of the category column that precedes the measured columns.
                    int separatorX = 130;
                    pds.xPos = pds.content.Left + 1;

                    stringSize = e.Graphics.MeasureString("Category", pds.printTableHeaderFont, pds.content.Width);
                    e.Graphics.DrawRectangle(new Pen(Color.Black, 1), pds.xPos, pds.yPos - 2, separatorX, stringSize.Height + 5);
                    pds.drawRect = new RectangleF(pds.xPos, pds.yPos, separatorX, pds.printTableHeaderFont.Height);
                    e.Graphics.DrawString("Category", pds.printTableHeaderFont, Brushes.Black, pds.drawRect, pds.drawFormat);
                    pds.xPos += separatorX;

                    stringSize = e.Graphics.MeasureString("Name", pds.printTableHeaderFont, pds.content.Width);
                    e.Graphics.DrawRectangle(new Pen(Color.Black, 1), pds.xPos, pds.yPos - 2, sizesW[0], stringSize.Height + 5);
                    pds.drawRect = new RectangleF(pds.xPos, pds.yPos, sizesW[0], pds.printTableHeaderFont.Height);
                    e.Graphics.DrawString("Name", pds.printTableHeaderFont, Brushes.Black, pds.drawRect, pds.drawFormat);
                    pds.xPos += sizesW[0];

                    stringSize = e.Graphics.MeasureString("Type", pds.printTableHeaderFont, pds.content.Width);
                    e.Graphics.DrawRectangle(new Pen(Color.Black, 1), pds.xPos, pds.yPos - 2, sizesW[1], stringSize.Height + 5);
                    pds.drawRect = new RectangleF(pds.xPos, pds.yPos, sizesW[1], pds.printTableHeaderFont.Height);
                    e.Graphics.DrawString("Type", pds.printTableHeaderFont, Brushes.Black, pds.drawRect, pds.drawFormat);
                    pds.xPos += sizesW[1];

                    pds.yPos += stringSize.Height + 5;
                    float stretchLine = pds.content.Left + 1;
                    float stretchLine2 = pds.content.Left + 1;
                    // Prints rows while at least one more row fits above the content bottom and
                    // lines remain.
                    while (((pds.yPos < (pds.content.Bottom - pds.printFont.GetHeight(e.Graphics))))
                        && (printLinesNum < printLines.Length))
                    {
                        pds.xPos = pds.content.Left + 1;
                        string[] vars = printLines[printLinesNum++].Split(':');
                        // Section header lines have no colon; they set the category for the next
                        // row, which is read immediately. Example: "VAR_INPUT" sets "Input" and
                        // the next line "En:BOOL" prints with it, while later rows of the section
                        // print with no category.
                        if (vars[0].StartsWith("FUNCTION"))
                            nazwaZmiennej = "";
                        else
                        {
                            if (vars.Length < 2)
                            {
                                // VAR_INPUT is tested before VAR_IN_OUT, and any other header
                                // starting with VAR, such as VAR_TEMP, falls through to "Local".
                                if (vars[0].StartsWith("VAR_EXTERNAL"))
                                    nazwaZmiennej = "Global";
                                else if (vars[0].StartsWith("VAR_INPUT"))
                                    nazwaZmiennej = "Input";
                                else if (vars[0].StartsWith("VAR_OUTPUT"))
                                    nazwaZmiennej = "Output";
                                else if (vars[0].StartsWith("VAR_IN_OUT"))
                                    nazwaZmiennej = "Input/Output";
                                else if (vars[0].StartsWith("VAR"))
                                    nazwaZmiennej = "Local";
                                else if (vars[0].StartsWith("END_VAR") || vars[0].StartsWith("FUNCTION"))
                                {
                                    nazwaZmiennej = "";
                                    continue;
                                }
                                else
                                {
                                    nazwaZmiennej = "";
                                    continue;
                                }

                                stringSize = e.Graphics.MeasureString(vars[0], pds.printFont, pds.content.Width);
                                e.Graphics.DrawLine(new Pen(Color.Black, 1), pds.xPos, pds.yPos - 2, pds.xPos + separatorX, pds.yPos - 2);
                                // The row following a header is read here so it prints on the same
                                // line as its category.
                                vars = printLines[printLinesNum++].Split(':');

                                // A header followed by another colon-less line prints nothing for
                                // that pair.
                                if (vars.Length < 2)
                                    continue;

                            }
                            else
                                nazwaZmiennej = "";
                            pds.drawRect = new RectangleF(pds.xPos, pds.yPos, separatorX, pds.printFont.Height);
                            e.Graphics.DrawString(nazwaZmiennej, pds.printFont, Brushes.Black, pds.drawRect, pds.drawFormat);
                            e.Graphics.DrawLine(new Pen(Color.Black, 1), pds.xPos, pds.yPos - 2, pds.xPos, pds.yPos + stringSize.Height + 3);

                            stretchLine = pds.xPos;
                            pds.xPos += separatorX;
                            stretchLine2 = pds.xPos;
                            // Each column is drawn at least as wide as its computed width and
                            // advances by that width, keeping columns aligned across rows.
                            for (int i = 0; i < vars.Length; i++)
                            {
                                stringSize = e.Graphics.MeasureString(vars[i], pds.printFont, pds.content.Width);

                                if (stringSize.Width < sizesW[i])
                                    stringSize.Width = sizesW[i];

                                pds.drawRect = new RectangleF(pds.xPos, pds.yPos, stringSize.Width, stringSize.Height);

                                if (vars[i].Length > 0)
                                    e.Graphics.DrawRectangle(new Pen(Color.Black, 1), pds.xPos, pds.yPos - 2, stringSize.Width, stringSize.Height + 5);

                                if (pds.redFrame == true) e.Graphics.DrawRectangle(new Pen(Color.Red, 1), pds.xPos, pds.yPos, stringSize.Width, stringSize.Height);
                                e.Graphics.DrawString(vars[i], pds.printFont, Brushes.Black, pds.drawRect, pds.drawFormat);
                                pds.xPos += sizesW[i];
                            }
                            pds.yPos += stringSize.Height + 5;
                        }
                    }
                    // Closes the category column with a horizontal line under the last row printed
                    // on this page.
                    e.Graphics.DrawLine(new Pen(Color.Black, 1), stretchLine, pds.yPos - 2, stretchLine2, pds.yPos - 2);
                    e.HasMorePages = true;
                    // The table stays in state 1 until every line is printed, then moves to the
                    // diagram; HasMorePages stays true either way so the diagram pages follow.
                    if (printLinesNum < printLines.Length)
                        e.HasMorePages = true;
                    else
                        printState = 2;
                    break;
                // Diagram tiles: same fitting and tiling as printDocument2_PrintPage, but inside
                // the document settings' content area and with GridSize included in the tile
                // count.
                case 2:
                    pds.ContentArea(true);

                    PrintingProvider.GetDiagArea(this.Diagram, this);
                    float fitWidthScale = (float)pds.content.Width / (float)(PrintingProvider._right + GridSize);
                    float fitHeightScale = (float)pds.content.Height / (float)(PrintingProvider._bottom + GridSize);
                    switch (fitType)
                    {
                        case 0: printScale = 1.0f; break; //No fit
                        case 1: printScale = fitWidthScale; break; //Fit width
                        case 2: printScale = fitHeightScale; break; //Fit height
                        case 3: printScale = (fitWidthScale < fitHeightScale) ? fitWidthScale : fitHeightScale; break; //Fit both
                        case 4: printScale = userScale; break; //User scale
                    }
                    clipHeight = (int)((float)pds.content.Height / printScale);
                    clipWidth = (int)((float)pds.content.Width / printScale);
                    this.RefreshDiagram();

                    // calculate the number of pages necessary to print all of these
                    int amountWidth = (int)Math.Ceiling(((double)printScale * (double)(float)(PrintingProvider._right + GridSize)) / pds.content.Width);
                    // For example a diagram extent of 990 plus GridSize 10 at scale 1 on
                    // 500-unit-high pages needs 2 rows.
                    int amountHeight = (int)Math.Ceiling(((double)printScale * (double)(float)(PrintingProvider._bottom + GridSize)) / pds.content.Height);

                    if (pds.IsTable == true)
                    {
                        pds.frameTable.PageNumber.Text = (++pageNumber).ToString();
                        pds.frameTable.pagesCount = amountWidth * amountHeight;
                        pds.frameTable.Draw(pds.border.Right - frameTable.Rect.Width, pds.border.Bottom - frameTable.Rect.Height, e.Graphics);
                    }

                    e.Graphics.Clip = new Region(pds.content);
                    e.Graphics.PageScale = 1.0f;
                    e.Graphics.TranslateTransform(pds.content.Left - pageX * pds.content.Width, pds.content.Top - pageY * pds.content.Height);
                    this.PrintingProvider.PrintDiagram(e, this.Diagram, printScale);
                    e.Graphics.PageScale = printScale;

                    e.HasMorePages = true;
                    if (++pageX >= amountWidth)
                    {
                        pageX = 0;
                        if (++pageY >= amountHeight)
                        {
                            // After the last tile the job either continues with ST code or ends
                            // here.
                            if (pds.printStCode == true)
                                printState = 3;
                            else
                            {
                                printState = 5;
                                e.HasMorePages = false;
                            }
                        }
                    }
                    break;
                case 3:
                case 4:
                    // The ST code's first page loads the text; the sample string assigned just
                    // before is replaced by PrepareSTCode.
                    if (printState == 3)
                    {
                        pds.ContentArea(true);
                        string st_code = "ST code of the diagram\n This is for test only\n";
                        PrepareSTCode(ref st_code);
                        printLines = st_code.Split('\n');
                        printLinesNum = 0;
                        printState = 4;
                    }

                    if (pds.IsTable == true)
                    {
                        pds.frameTable.PageNumber.Text = (++pageNumber).ToString();
                        pds.frameTable.Draw(pds.border.Right - frameTable.Rect.Width, pds.border.Bottom - frameTable.Rect.Height, e.Graphics);
                    }


                    e.Graphics.Clip = new Region(pds.content);
                    // Stops when less than two code-line heights remain above the content bottom.
                    while (((pds.yPos < (pds.content.Bottom - pds.printCodeFont.GetHeight(e.Graphics) * 2)))
                      && (printLinesNum < printLines.Length))
                    {
                        stringSize = e.Graphics.MeasureString(printLines[printLinesNum], pds.printCodeFont, bounds);
                        pds.drawRect = new RectangleF(pds.content.Left, pds.yPos, stringSize.Width, stringSize.Height);
                        if (pds.redFrame == true) e.Graphics.DrawRectangle(new Pen(Color.Red, 1), pds.content.Left, pds.yPos, stringSize.Width, stringSize.Height);
                        e.Graphics.DrawString(printLines[printLinesNum++], pds.printCodeFont, Brushes.Black, pds.drawRect, pds.drawFormat);
                        pds.yPos += stringSize.Height + 5;
                    }
                    e.HasMorePages = true;
                    if (printLinesNum < printLines.Length)
                        e.HasMorePages = true;
                    else
                    {
                        printState = 5;
                        e.HasMorePages = false;
                    }
                    break;
                default:
                    e.HasMorePages = false;
                    break;
            }

            return e.HasMorePages;
        }
        #endregion
        #region Do...(updating)
        /// <summary>
        /// Refreshes the content snapshot, the diagram and the palette. From another thread the
        /// refresh is queued with BeginInvoke and the method returns at once, so the global
        /// variable update below can run before the queued refresh.
        /// </summary>
        public override void NotifyProjectContentChange()
        {
            MethodInvoker a = delegate
            {
                base.DoContentShapshot();
                RefreshDiagram();
                RefreshItemsTree();
            };

            if (base.InvokeRequired)
            {
                BeginInvoke(a);
            }
            else
            {
                base.DoContentShapshot();
                RefreshDiagram();
                RefreshItemsTree();
            }
            this.Diagram.GlobalVariables.UpdateFromProject(MdiParent as ICPDevAppMainWindow, MasterProject);
        }
        #endregion
        #endregion
        #endregion
        #region Search tab

        /// <summary>
        /// Diagram editors report that they have no search tab.
        /// </summary>
        public override bool NeedsSearchTab
        {
            get
            {
                return false;
            }
        }

        #endregion
        #region private
        #region private_format
        /// <summary>
        /// Accepts every identifier; acceptFunc returns it unless a subclass supplies a narrower
        /// filter.
        /// </summary>
        protected bool privReturnTrueFunc(STIdentifier obj)
        {
            return true;
        }
        /// <summary>
        /// Filter passed to the loader in RefreshItemsTree to choose which project identifiers
        /// appear in the palette.
        /// </summary>
        protected virtual Predicate<STIdentifier> acceptFunc()
        {
            return privReturnTrueFunc;
        }
        #endregion
        #endregion
        #region protected
        /// <summary>
        /// Builds the palette and loads the pending diagram, resets undo history and refreshes
        /// global variables, then attaches the toolbar. MnuEditorAdvancedMode_Click and
        /// NotifyProjectRecompiled call it again to rebuild.
        /// </summary>
        protected virtual void FormDiagram_Shown(object sender, EventArgs e)
        {
            if (MasterProject != null)
            {
                STParser.ParserArguments pArgs = PelleRaData.GetParserArguments((MdiParent as ICPDevAppMainWindow), MasterProject);
                if (pArgs != null)
                {
                    RefreshItemsTree();
                    // Runs after RefreshItemsTree has loaded the diagram, so the loaded diagram
                    // becomes the undo baseline.
                    InitializeOperationHistory();
                }
                if (MdiParent != null) {
                    this.Diagram.GlobalVariables.UpdateFromProject(MdiParent as ICPDevAppMainWindow, MasterProject);
                }
            }

            formDiagramToolbar.AddToolbarToMdiParent();
        }
        /// <summary>
        /// Loads the namespaces accepted by acceptFunc, lets subclasses add more, rebuilds the
        /// palette, converts any pending diagram XML, and hands the types to the diagram. LoadTypes
        /// comes after LoadDiagramLater because that call can replace the Diagram object.
        /// </summary>
        public void RefreshItemsTree()
        {
            if (MasterProject != null)
            {
                STParser.ParserArguments pArgs = PelleRaData.GetParserArguments((MdiParent as ICPDevAppMainWindow), MasterProject);
                if (pArgs != null)
                {
                    GlobalRoot = pArgs.GlobalRoot;
                    if (pArgs.GlobalRoot != null)
                    {
                        List<NamespaceInfo> listaNamespaces = _activeLoader.LoadNamespaces(GlobalRoot.Lista, acceptFunc(), EditorLanguageCode);

                        GetAdditionalFunctionsAndFunctionBlocks(listaNamespaces);
                        LoadItemsTree(listaNamespaces);
                        LoadDiagramLater();
                        Diagram.LoadTypes(listaNamespaces);
                    }
                }
            }
        }

        /// <summary>
        /// Converts the diagram XML kept by LoadDataFromMaster, against both the current namespaces
        /// and the snapshot stored with the diagram. The snapshot falls back to the loader's
        /// previous list, then its last list.
        /// </summary>
        protected void LoadDiagramLater()
        {
            LoaderList loadedNamespaces = null;

            if ((!String.IsNullOrEmpty(_editingProjectData.XmlDiagram)))
            {
                if (!String.IsNullOrEmpty(_editingProjectData.CompData))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // The binder controls how type names in the stored data are resolved during
                    // deserialization.
                    formatter.Binder = new LoaderListBinder();
                    using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(_editingProjectData.CompData)))
                    using (GZipStream gzip = new GZipStream(ms, CompressionMode.Decompress))
                    {
                        loadedNamespaces = (LoaderList)formatter.Deserialize(gzip);
                    }
                }

                if (loadedNamespaces == null)
                {
                    loadedNamespaces = _activeLoader.PreviousLoadedNamespaces;
                }

                if (loadedNamespaces == null)
                {
                    loadedNamespaces = _activeLoader.LastLoadedNamespaces;
                }

                try
                {
                    List<MessageNotifier> diagramLoadingMessages;
                    // The first list is what the project offers now, the second what the diagram
                    // was saved with.
                    Diagram = Converter.ToDiagram(_editingProjectData.XmlDiagram, _activeLoader.LastLoadedNamespaces, loadedNamespaces, out diagramLoadingMessages);
                    if (diagramLoadingMessages != null)
                    {
                        ICPDevAppMainWindow mainWindow = MdiParent as ICPDevAppMainWindow;
                        foreach (MessageNotifier mssg in diagramLoadingMessages)
                        {
                            mainWindow.ReportMessage(mssg);
                        }
                    }
                }
                catch (Exception e)
                {
                    this.InformationProvider.AddInformation(Strings.ErrorDuringLoadingProject + e.Message, MessageNotifier.mnType.Error);
                    // A diagram that cannot be converted closes the editor after reporting the
                    // error.
                    Close();
                }

                // Clearing the XML makes later palette refreshes skip conversion, so they do not
                // replace the diagram being edited.
                _editingProjectData.XmlDiagram = null;
            }
        }

        /// <summary>
        /// Rebuilds the palette between BeginUpdate and EndUpdate: the factory's fixed items first,
        /// then sorted namespaces and the frequently-used group when the factory shows namespaces,
        /// otherwise the tree is fully expanded.
        /// </summary>
        protected void LoadItemsTree(List<NamespaceInfo> namespaces)
        {
            ItemsTree.Tree.BeginUpdate();
            ItemsTree.Clear();
            ItemsTree.Tree.Nodes.Add(ElementsFactory.GetTreeItems());
            ElementsFactory.SortNamespaceItems(namespaces);
            if (ElementsFactory.AreNamespacesShown)
            {
                ItemsTree.AddNamespaces(namespaces, AdvancedMode, EditorLanguageCode);
                ItemsTree.AddNamespacesENO(namespaces, AdvancedMode, EditorLanguageCode);
                SetElementsAnalysisAlgorithm();
            }
            else
            {
                ItemsTree.Tree.ExpandAll();
            }

            ItemsTree.Tree.EndUpdate();
        }

        /// <summary>
        /// Ends any open element-analysis transaction when the window closes.
        /// </summary>
        protected virtual void FormDiagram_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (ElementsAnalysis != null)
            {
                ElementsAnalysis.EndTransaction();
            }
        }

        /// <summary>
        /// Arrow keys start or continue a keyboard move of the selection (KeyUp commits it); Page
        /// Up and Page Down scroll and are marked handled; F12 switches to screen-copy mode so the
        /// next rubber band is copied to the clipboard.
        /// </summary>
        protected virtual void FormDiagram_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    StopAddingElement();
                    break;
                case Keys.Left:
                    MovingElementsByOffset(-GridSize, 0, false);
                    break;
                case Keys.Right:
                    MovingElementsByOffset(GridSize, 0, false);
                    break;
                case Keys.Up:
                    MovingElementsByOffset(0, -GridSize, false);
                    break;
                case Keys.Down:
                    MovingElementsByOffset(0, GridSize, false);
                    break;
                case Keys.Prior:
                    DoScrollWithKeys(true);
                    e.Handled = true;
                    break;
                case Keys.Next:
                    DoScrollWithKeys(false);
                    e.Handled = true;
                    break;
                case Keys.End:
                    break;
                case Keys.Home:
                    break;
                case Keys.F2:
                    // Alt+F2 toggles the palette; plain F2 opens the properties of the element
                    // under the cursor.
                    if (e.Alt)
                    {
                        ShowHideTree();
                    }
                    else
                    {
                        ShowPropertiesWindowForElementUnderCursor();
                    }

                    break;
                case Keys.F3:
                    ShowWindowWithSTCode();
                    break;

                case Keys.F4:
                    ReselectElementFromTree();
                    break;
                case Keys.F7:
                    ShowFormVariableList();
                    break;
                case Keys.F8:
                    ShowHideDiagramMap();
                    break;
                case Keys.F9:
                    AddRemoveBreakpoint();
                    break;

                case Keys.F12:
                    this.Mode = DiagramModeEnum.CopyingScreen;
                    break;
                case Keys.Oemplus:
                    IncreaseScale();
                    break;
                case Keys.OemMinus:
                    DecreaseScale();
                    break;
                case Keys.Delete:
                    DeleteSelectedElements();
                    break;

                case Keys.F5:
                case Keys.F6:
                case Keys.F10:
                case Keys.F11:
                case Keys.Oemcomma:
                    break;
            }
        }

        /// <summary>
        /// Opens the variable list with globals for the current project, when the parent window
        /// supports it.
        /// </summary>
        protected virtual void ShowFormVariableList()
        {
            ICPDevAppMainWindow mainWindow = MdiParent as ICPDevAppMainWindow;
            if (mainWindow != null)
            {
                IFormVariableList fl = mainWindow.PrepareVariableListWindow(MasterProject);
                fl.ShowDialogWithGlobals();
            }
        }

        /// <summary>
        /// Builds a fake right-button click at the cursor position in panel coordinates and passes
        /// it to EmulatePropertiesWindow.
        /// </summary>
        private void ShowPropertiesWindowForElementUnderCursor()
        {
            Point absoluteLocation = Cursor.Position;
            Point locationInControl = DrawingPanel.PointToClient(absoluteLocation);
            MouseEventArgs mouseEvent = new MouseEventArgs(MouseButtons.Right, 1, locationInControl.X, locationInControl.Y, 0);
            EmulatePropertiesWindow(mouseEvent);
        }

        protected virtual void DoHintWindow()
        {
            Rectangle orig = DrawingPanel.DisplayRectangle;
            String str = String.Format("GraphicDiagram:> X:{0}; Y:{1}; W:{2}; H:{3}", orig.X, orig.Y, orig.Width, orig.Height);
        }

        /// <summary>
        /// Moves the vertical scroll by one large step, clamped to the bar's range; for example
        /// value 50 with step 100 goes up to the minimum 0.
        /// </summary>
        private void DoScrollWithKeys(bool scrollUp)
        {
            VScrollProperties scrollBar = DrawingPanel.VerticalScroll;
            if (scrollUp)
            {
                scrollBar.Value = scrollBar.Value = Math.Max(scrollBar.Value - scrollBar.LargeChange, scrollBar.Minimum);
            }
            else
            {
                scrollBar.Value = scrollBar.Value = Math.Min(scrollBar.Value + scrollBar.LargeChange, scrollBar.Maximum);
            }
        }

        /// <summary>
        /// Releasing an arrow key sends the final move step, which ends the move. S toggles between
        /// pixel and GDI scaling, moving the current zoom across; for example ScaleRatio 1.5
        /// becomes GDIScaleRatio 1.5 with ScaleRatio reset to 1.0.
        /// </summary>
        private void FormDiagram_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Left:
                    MovingElementsByOffset(-GridSize, 0, true);
                    break;
                case Keys.Right:
                    MovingElementsByOffset(GridSize, 0, true);
                    break;
                case Keys.Up:
                    MovingElementsByOffset(0, -GridSize, true);
                    break;
                case Keys.Down:
                    MovingElementsByOffset(0, GridSize, true);
                    break;
                case Keys.S:
                    _useGdiScaleRatio = !_useGdiScaleRatio;
                    if (_useGdiScaleRatio)
                    {
                        GDIScaleRatio = ScaleRatio;
                        ScaleRatio = 1.0;
                        this.ChangeScale(GDIScaleRatio);
                        System.GC.Collect();
                    }
                    else
                    {
                        ScaleRatio = GDIScaleRatio;
                        GDIScaleRatio = 1.0;
                        ChangeScale(ScaleRatio);
                    }
                    break;
            }
        }
        /// <summary>
        /// Toggles the palette and its splitter and remembers the result for ExitExecutionMode.
        /// </summary>
        protected void ShowHideTree()
        {
            if (ItemsTree.Visible == true)
                ItemsTree.Visible = false;
            else
                ItemsTree.Visible = true;
            if (splitterDiagram.Visible == true)
                splitterDiagram.Visible = false;
            else
                splitterDiagram.Visible = true;

            isTreeVisible = ItemsTree.Visible;

        }
        /// <summary>
        /// Stores the diagram to the project first, which also resets undo history, then verifies
        /// it and shows the ST code if valid or if Shift is held; headerOnly passes false as the
        /// translator's last argument.
        /// </summary>
        public void ShowWindowWithSTCode(bool headerOnly = false)
        {
            StoreDataToMaster(); // Save the current diagram to calculate the variables
            this.VerifyDiagram(); // In result of previuos operation the project will be parsed
            Validator.Validate(Diagram);
            if (Validator.IsValid || (ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                string stCode = Translator.Translate(Converter.ToXml(Diagram), _activeLoader.LastLoadedNamespaces, !headerOnly);
                FormSTCode st = new FormSTCode(stCode);
                st.ShowDialog(this);
            }
        }
        /// <summary>
        /// Re-arms placement with the last palette item, starting the outline at the grid-rounded
        /// cursor.
        /// </summary>
        protected void ReselectElementFromTree()
        {
            if (_lastSelectedElement != null && (Mode == DiagramModeEnum.Drawing))
            {
                NewElement = GetNewElementFromMenu(_lastSelectedElement);
                _newElementPosition = Coordinate.Round(_lastMousePosition, GridSize);
                RefreshDiagram();
            }
        }
        protected void StopAddingElement()
        {
            if (NewElement != null) DeselectElement();
        }
        /// <summary>
        /// Works only in drawing mode and records the deletion for undo.
        /// </summary>
        public void DeleteSelectedElements()
        {
            if (Mode == DiagramModeEnum.Drawing)
            {
                Diagram.DeleteSelectedElements();
                OperationHistory.SaveDiagramState(Diagram);
                RefreshDiagram();
            }
        }
        protected void ShowHideDiagramMap()
        {
            ShowDiagramMap = !ShowDiagramMap;
            RefreshDiagram();
        }
        /// <summary>
        /// Steps the active zoom up by 0.1 while it is below 5.0, so the last step can end just
        /// above 5.0.
        /// </summary>
        public void IncreaseScale()
        {
            if (_useGdiScaleRatio == true)
            {
                if (GDIScaleRatio < 5.0)
                {
                    GDIScaleRatio += .1;
                    ChangeScale(GDIScaleRatio);
                }
            }
            else if (ScaleRatio < 5.0)
            {
                ScaleRatio += .1;
                ChangeScale(ScaleRatio);
            }
        }
        /// <summary>
        /// Steps the active zoom down by 0.1 while it is above 0.3.
        /// </summary>
        public void DecreaseScale()
        {
            if (_useGdiScaleRatio)
            {
                if (GDIScaleRatio > .3)
                {
                    GDIScaleRatio -= .1;
                    ChangeScale(GDIScaleRatio);
                }
            }
            else if (ScaleRatio > .3)
            {
                ScaleRatio -= .1;
                ChangeScale(ScaleRatio);
            }
        }
        /// <summary>
        /// Subclasses decide which elements accept breakpoints; the base accepts none, so F9 does
        /// nothing here.
        /// </summary>
        protected virtual bool IsValidPlaceForBreakpoint(IParent element)
        {
            return false;
        }
        /// <summary>
        /// Edits or removes the breakpoint of the selected element, or adds one numbered one above
        /// the highest existing number; with numbers 1 and 4 in use, the new one gets 5. An empty
        /// condition or "TRUE" is stored as an empty condition.
        /// </summary>
        protected void AddRemoveBreakpoint()
        {
            if (Mode == DiagramModeEnum.Drawing)
            {
                var element = Diagram.GetSelectedElement() as IParent;
                if (element != null && IsValidPlaceForBreakpoint(element))
                {
                    if (Diagram.Breakpoints.ContainsKey(element))
                    {
                        FormBreakpointAdd formBreakpointAdd = new FormBreakpointAdd(true);
                        formBreakpointAdd.Condition = Diagram.Breakpoints[element].Condition;
                        var result = formBreakpointAdd.ShowDialog();
                        switch (result)
                        {
                            // Ignore from the dialog keeps the breakpoint with the edited
                            // condition; Abort removes it.
                            case DialogResult.Ignore:
                                string condition = String.Empty;
                                if (!String.IsNullOrEmpty(formBreakpointAdd.Condition) && formBreakpointAdd.Condition != "TRUE")
                                {
                                    condition = formBreakpointAdd.Condition;
                                }
                                Diagram.Breakpoints[element].Condition = condition;
                                break;
                            case DialogResult.Abort:
                                Diagram.Breakpoints.Remove(element);
                                break;
                        }
                    }
                    else
                    {
                        int maxNumber = 0;
                        foreach (var pair in Diagram.Breakpoints)
                        {
                            if (pair.Value.Number > maxNumber)
                            {
                                maxNumber = pair.Value.Number;
                            }
                        }
                        FormBreakpointAdd formBreakpointAdd = new FormBreakpointAdd(false);
                        formBreakpointAdd.ShowDialog();
                        string condition = String.Empty;
                        if (!String.IsNullOrEmpty(formBreakpointAdd.Condition) && formBreakpointAdd.Condition != "TRUE")
                        {
                            condition = formBreakpointAdd.Condition;
                        }
                        Breakpoint breakpoint = new Breakpoint()
                        {
                            Number = (maxNumber + 1),
                            Condition = condition
                        };
                        Diagram.Breakpoints.Add(element, breakpoint);
                    }
                    RefreshDiagram();
                }
            }
        }
        
        /// <summary>
        /// Re-enables the merged editor menu, applies the profile's analysis algorithm, syncs the
        /// scale check marks, clears red invalid markers, and shows this window's combo box and
        /// toolbar in the main window.
        /// </summary>
        protected virtual void FormDiagram_Activated(object sender, EventArgs e)
        {
            mnuEditor.Enabled = true;
            mnuEditorViewShowLines.Checked = ShowLines;
            mnuEditorViewShowGrid.Checked = ShowPoints;
            mnuEditorViewHighlightTypes.Checked = HighlightTypes;
            mnuEditorAdvancedMode.Checked = AdvancedMode;
            this.ChooseElementsAnalysisAlgorithm(Profile.ElementsAnalysisAlgorithm);
            UpdateScaleMenu();

            InvalidElements.Clear();

            if (MdiParent != null)
                (MdiParent as ICPDevAppMainWindow).ShowHideDataSourcesComboBox(true);
            formDiagramToolbar.AddToolbarToMdiParent();
        }

        /// <summary>
        /// Leaving the window disables its menu, hides its combo box and toolbar, and ends
        /// execution mode.
        /// </summary>
        protected virtual void FormDiagram_Deactivate(object sender, EventArgs e)
        {
            mnuEditor.Enabled = false;
            if (MdiParent != null)
                (MdiParent as ICPDevAppMainWindow).ShowHideDataSourcesComboBox(false);
            this.Execution.ExitExecutionMode();
            formDiagramToolbar.RemoveToolbarFromMdiParent();
        }

        
        /// <summary>
        /// Paints the diagram in diagram coordinates: shifts by the scroll offset, applies GDI zoom
        /// if active, clears the area to white, draws everything, then outlines the code-error
        /// rectangle.
        /// </summary>
        protected void PnlDiagram_Paint(object sender, PaintEventArgs e)
        {
            // The flag is taken atomically; a paint that finds it already set is skipped entirely.
            if (Interlocked.Exchange(ref alreadyUpdating, 1) == 0)
            {
                _graphics = e.Graphics;
                // AutoScrollPosition is negative when scrolled; scrolled 200 pixels right it is
                // -200, which moves diagram point 200 to the panel's left edge.
                e.Graphics.TranslateTransform(DrawingPanel.AutoScrollPosition.X, (float)(DrawingPanel.AutoScrollPosition.Y));

                if (_useGdiScaleRatio)
                {
                    e.Graphics.ScaleTransform((float)GDIScaleRatio, (float)GDIScaleRatio);
                }

                _graphics.FillRectangle(Brushes.White, 0, 0, BitmapWidth, BitmapHeight);
                DrawDiagram();

                if (!displayErrorRect.IsEmpty)
                {
                    Pen errorRectPen;
                    switch (displayErrorMode)
                    {
                        case CompilerReportMode.crmError:
                            errorRectPen = new Pen(Color.Red);
                            break;
                        case CompilerReportMode.crmWarning:
                            errorRectPen = new Pen(Color.Yellow);
                            break;
                        case CompilerReportMode.crmHint:
                            errorRectPen = new Pen(Color.Magenta);
                            break;
                        default:
                            errorRectPen = new Pen(Color.Lime);
                            break;
                    }

                    errorRectPen.Width = 2.5f;
                    _graphics.DrawRectangle(errorRectPen, displayErrorRect);
                }
                // Releases the flag so the next paint of any diagram window can run.
                Interlocked.Exchange(ref alreadyUpdating, 0);
            }
        }

        /// <summary>
        /// Order sets the layering: grid, elements, lines above elements, then overlays, map and
        /// breakpoints; the online dimming comes last so it covers everything.
        /// </summary>
        protected virtual void DrawDiagram()
        {
            DrawSubsidiaryPoints();
            DrawSubsidiaryLines();
            DrawElements();
            DrawLines();
            DrawElementOutline();
            DrawTemporaryConnections();
            DrawSelectionRectangle();
            DrawInvalidElements();
            DrawDiagramMap();
            DrawBreakpoints();
            ShowOnlineAvailability();
        }

        /// <summary>
        /// In simulation mode without online availability, the visible area is dimmed with black at
        /// alpha 64 of 255.
        /// </summary>
        protected void ShowOnlineAvailability()
        {
            if ((Mode == DiagramModeEnum.Simulation) && (!Execution.IsAvailableOnline))
            {
                using (Brush halfTransparentBrush = new SolidBrush(Color.FromArgb(64, 0, 0, 0)))
                {
                    _graphics.FillRectangle(halfTransparentBrush, _graphics.VisibleClipBounds);
                }
            }
        }

        /// <summary>
        /// Draws every element except lines, which DrawLines draws afterwards.
        /// </summary>
        protected void DrawElements()
        {
            Diagram.GetAllDrawableElements()
                .FindAll(delegate (IDrawable e) { return !(e is Line); })
                .ForEach(delegate (IDrawable e) { e.Draw(_graphics, ScaleRatio, Mode); });
        }

        /// <summary>
        /// Lines are drawn in the order given by LinesComparison.BySelection; only non-vertical
        /// lines get crossing marks.
        /// </summary>
        protected void DrawLines()
        {
            List<Line> lines = Diagram.GetElements<Line>();
            lines.Sort(LinesComparison.BySelection);
            foreach (Line line in lines)
            {
                line.Draw(_graphics, ScaleRatio, Mode);
                if (!line.IsVertical)
                {
                    DrawCrossingPoints(line);
                }
            }
        }

        /// <summary>
        /// At each crossing with this line, clears a 10 x 10 disc, redraws the other line as a
        /// short vertical stroke and this line as an upper half-arc hop. For a crossing at (100,40)
        /// at scale 1 the disc is (95,35,10,10).
        /// </summary>
        protected void DrawCrossingPoints(Line line)
        {
            List<Line> lineIntersections = Diagram.GetElements<Line>().FindAll(l => LinesIntersection.GetIntersectionPoint(line.From, line.To, l.From, l.To) != null);
            foreach (Line intersectedLine in lineIntersections)
            {
                Point point = LinesIntersection.GetIntersectionPoint(line.From, line.To, intersectedLine.From, intersectedLine.To).Value;
                Rectangle rect = new Rectangle((point.X - 5).WithScale(ScaleRatio), (point.Y - 5).WithScale(ScaleRatio), GridSize.WithScale(ScaleRatio), GridSize.WithScale(ScaleRatio));
                _graphics.FillEllipse(Brushes.White, rect);
                _graphics.DrawLine(((intersectedLine.IsSelected || intersectedLine.SelectedDashed) ? Pens.Red : Pens.Black), new Point(point.X.WithScale(ScaleRatio), (point.Y - 5).WithScale(ScaleRatio)), new Point(point.X.WithScale(ScaleRatio), (point.Y + 5).WithScale(ScaleRatio)));
                _graphics.DrawArc((line.IsSelected || line.SelectedDashed) ? Pens.Red : Pens.Black, rect, -180, 180);
            }
        }

        /// <summary>
        /// Draws grid dots and light page-boundary lines every clipWidth and clipHeight units; with
        /// clipHeight 1000 at scale 1, lines fall at 0, 1000 and 2000. The first call computes the
        /// page area through PrepareContent.
        /// </summary>
        protected virtual void DrawSubsidiaryPoints()
        {
            if (ShowPoints)
            {
                ControlPaint.DrawGrid(_graphics, new Rectangle(0, 0, BitmapWidth, BitmapHeight), new Size(Distance, Distance), Color.LightGray);
                if (init_flag == true)
                {
                    PrepareContent();
                    init_flag = false;
                }
                for (int i = 0; i < (BitmapHeight); i += (int)(clipHeight * ScaleRatio))
                {
                    _graphics.DrawLine(Pens.LightGray, 0, i, BitmapWidth, i);
                }
                for (int i = 0; i < (BitmapWidth); i += (int)(clipWidth * ScaleRatio))
                {
                    _graphics.DrawLine(Pens.LightGray, i, 0, i, BitmapHeight);
                }
            }
        }

        /// <summary>
        /// Draws a full line grid at the scaled grid spacing.
        /// </summary>
        protected virtual void DrawSubsidiaryLines()
        {
            if (ShowLines)
            {
                for (int i = 0; i < BitmapHeight; i += Distance)
                {
                    _graphics.DrawLine(Pens.LightGray, 0, i, BitmapWidth, i);
                }
                for (int i = 0; i < BitmapWidth; i += Distance)
                {
                    _graphics.DrawLine(Pens.LightGray, i, 0, i, BitmapHeight);
                }
            }
        }

        /// <summary>
        /// Black outline where the pending element may be placed, red where it would leave the area
        /// or overlap something.
        /// </summary>
        protected virtual void DrawElementOutline()
        {
            if (NewElement != null)
            {
                if (IsValidPlaceForElementOutline())
                {
                    _graphics.DrawRectangle(Pens.Black, (new Rectangle(_newElementPosition.X, _newElementPosition.Y, NewElement.Rectangle.Width, NewElement.Rectangle.Height)).WithScale(this.ScaleRatio));
                }
                else
                {
                    _graphics.DrawRectangle(Pens.Red, (new Rectangle(_newElementPosition.X, _newElementPosition.Y, NewElement.Rectangle.Width, NewElement.Rectangle.Height)).WithScale(this.ScaleRatio));
                }
            }
        }

        protected virtual void DrawSelectionRectangle()
        {
            if (_selectionRectangleStartPosition != null)
            {
                _graphics.DrawRectangle(Pens.Gray, PrepareSelectionRectangle().WithScale(ScaleRatio));
            }
        }

        protected virtual void DrawTemporaryConnections()
        {
            if ((_lineStart != null) && (!_lastMousePosition.IsEmpty))
            {
                _graphics.DrawLine(DiagramHelpers.GetPenForDrawingTemporaryConnections(), _lineStart.GetConnectionPoint().WithScale(ScaleRatio), _lastMousePosition.WithScale(ScaleRatio));
            }
            if (_movedElements.Count > 0)
            {
                List<KeyValuePair<IConnectable, IConnectable>> movedConnections = new List<KeyValuePair<IConnectable, IConnectable>>();
                List<IDrawable> movedElements = Diagram.GetSelectedElements();
                foreach (IDrawable movedElement in movedElements)
                {
                    List<IConnectable> inputs = new List<IConnectable>();
                    Diagram.GetInputsForElement(movedElement).ForEach(i => inputs.Add(i));

                    List<IConnectable> outputs = new List<IConnectable>();
                    Diagram.GetOutputsForElement(movedElement).ForEach(o => outputs.Add(o));

                    // A branch point's own connectors are added so its connections are drawn
                    // during the move too.
                    if (movedElement is BranchPoint)
                    {
                        IConnectable[] inputsOrOutputs = ((BranchPoint)movedElement).InputsOrOutputs;
                        foreach (IConnectable inOrOutConnectable in inputsOrOutputs)
                        {
                            BranchPointInputOrOutput inOrOut = (BranchPointInputOrOutput)inOrOutConnectable;
                            switch (inOrOut.InputOrOutputType)
                            {
                                case BranchPointInputOrOutput.TypeEnum.Input:
                                    inputs.Add(inOrOut);
                                    break;
                                case BranchPointInputOrOutput.TypeEnum.Output:
                                    outputs.Add(inOrOut);
                                    break;
                            }
                        }
                    }

                    foreach (var input in inputs)
                    {
                        IConnectable output = Diagram.GetOutputOrBranchPointForConnectableElement(input);
                        if (output != null)
                        {
                            movedConnections.Add(new KeyValuePair<IConnectable, IConnectable>(output, input));
                        }
                    }

                    foreach (var output in outputs)
                    {
                        IConnectable input = Diagram.GetInputOrBranchPointForConnectableElement(output);
                        if (input != null)
                        {
                            movedConnections.Add(new KeyValuePair<IConnectable, IConnectable>(output, input));
                        }
                    }
                }
                foreach (KeyValuePair<IConnectable, IConnectable> connection in movedConnections)
                {
                    _graphics.DrawLine(DiagramHelpers.GetPenForDrawingTemporaryConnections(), connection.Key.GetConnectionPoint().WithScale(ScaleRatio), connection.Value.GetConnectionPoint().WithScale(ScaleRatio));
                }
            }
        }

        /// <summary>
        /// Lines are drawn between their From and To points; other elements use their rectangle
        /// scaled by ScaleRatio.
        /// </summary>
        protected void DrawInvalidElements()
        {
            foreach (IDrawable invalidElement in InvalidElements)
            {
                if (invalidElement is Line)
                {
                    _graphics.DrawLine(Pens.Red, ((Line)invalidElement).From, ((Line)invalidElement).To);
                }
                else
                {
                    _graphics.DrawRectangle(Pens.Red, invalidElement.Rectangle.WithScale(ScaleRatio));
                }
            }
        }

        /// <summary>
        /// Debug view of the collision map: red circles for taken cells, light blue for other
        /// non-empty cells.
        /// </summary>
        protected void DrawDiagramMap()
        {
            if (ShowDiagramMap)
            {
                int width = BitmapWidth - 1;
                int height = BitmapHeight - 1;

                NodeTypeEnum[][] map = MapProvider.PrepareMap(Diagram.GetAllDrawableElements(), 0, 0, width, height);
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        if (map[x][y] != NodeTypeEnum.Empty)
                        {
                            _graphics.DrawEllipse((map[x][y] == NodeTypeEnum.Taken) ? Pens.Red : Pens.LightBlue, x * GridSize, y * GridSize, GridSize, GridSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks each breakpoint at its element's bottom-left corner: gray when ignored, yellow
        /// when it is the active one, red otherwise. A conditional breakpoint also gets a black dot
        /// and a red label with the condition text.
        /// </summary>
        protected void DrawBreakpoints()
        {
            List<IParent> breakpoints = Diagram.GetElements<IParent>().FindAll(e => (!(e is BranchPoint) && Diagram.Breakpoints.ContainsKey(e)));

            foreach (var breakpoint in breakpoints)
            {
                // Breakpoint numbers are compared as ushort with the execution's ignored and
                // active numbers.
                ushort number = (ushort)Diagram.Breakpoints[breakpoint].Number;
                Brush ellipseBrush = Brushes.Gray;
                if (!Execution.IgnoreAllBreakpoints && !Execution.IgnoredBreakpoints.Contains(number))
                {
                    bool isCurrent = (number == Execution.ActiveBreakpointNumber);
                    ellipseBrush = isCurrent ? Brushes.Yellow : Brushes.Red;
                }

                Rectangle ellipse = new Rectangle(breakpoint.Rectangle.Left - 5, breakpoint.Rectangle.Bottom - 5, 10, 10);
                _graphics.FillEllipse(ellipseBrush, ellipse);
                _graphics.DrawEllipse(Pens.Black, ellipse);

                string condition = Diagram.Breakpoints[breakpoint].Condition;
                if (!String.IsNullOrEmpty(condition))
                {
                    Rectangle point = new Rectangle(breakpoint.Rectangle.Left - 3, breakpoint.Rectangle.Bottom - 3, 6, 6);
                    _graphics.FillEllipse(Brushes.Black, point);

                    Font font = Settings.Default.FontRegular;
                    SizeF textSize = _graphics.MeasureString(condition, font);
                    Rectangle rectangle = new Rectangle(ellipse.X + 10, ellipse.Y + 10, (((int)textSize.Width + 10).RoundUp(10)), 20);
                    _graphics.FillRectangle(Brushes.Red, rectangle);
                    _graphics.DrawRectangle(Pens.Black, rectangle);
                    _graphics.DrawString(condition, font, Brushes.White, new PointF(rectangle.X + 5, rectangle.Y + 3));
                }
            }
        }

        /// <summary>
        /// Focus moves to the hidden text box so key presses reach the form's handlers.
        /// </summary>
        protected void PnlDiagram_Click(object sender, EventArgs e)
        {
            txtFocus.Focus();
        }

        /// <summary>
        /// Left press with no pending placement: Ctrl adds the element under the cursor to the
        /// selection; otherwise it becomes the only selection, unless two or more elements are
        /// selected, which keeps a multi-selection intact for dragging.
        /// </summary>
        private void DrawingPanel_MouseDown(object sender, MouseEventArgs e)
        {
            CorrectScrollbarsPositions();
            Point mouseLocation = GetRealMouseLocation(e.Location);

            if (e.Button == MouseButtons.Left)
            {
                if (NewElement == null)
                {
                    if ((ModifierKeys == Keys.Control) && (Mode == DiagramModeEnum.Drawing))
                    {
                        SelectElementFromAdded(mouseLocation, false);
                    }
                    else
                    {
                        if (Diagram.GetSelectedElements().Count < 2)
                        {
                            SelectElementFromAdded(mouseLocation, true);
                        }  
                    }
                }
            }
        }

        private void DrawingPanel_MouseUp(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Left click places a pending element, or selects as in MouseDown when no move has just
        /// happened. Right click cancels a pending placement, inserts a branch point on a line, or
        /// selects the element and shows its context menu. Any click clears the red invalid
        /// markers.
        /// </summary>
        protected virtual void PnlDiagram_MouseClick(object sender, MouseEventArgs e)
        {
            CorrectScrollbarsPositions();
            Point mouseLocation = GetRealMouseLocation(e.Location);
            IDrawable element = Diagram.GetElement(mouseLocation);

            BringToFront();
            if (e.Button == MouseButtons.Left)
            {
                if (NewElement != null)
                {
                    // Placement needs drawing mode and a free, in-bounds spot; otherwise the click
                    // is ignored and the outline stays.
                    if (IsValidPlaceForElementOutline() && (Mode == DiagramModeEnum.Drawing))
                    {
                        // The element placed is the palette's selected node; a node without a menu
                        // element cancels the click.
                        var menuElement = ItemsTree.Tree.SelectedNode.Tag as IMenuElement;
                        if (menuElement == null)
                            return;

                        _lastSelectedElement = menuElement;

                        if (ElementsAnalysis != null)
                        {
                            // Only functions, function groups and blocks count for the
                            // frequently-used analysis.
                            if (menuElement is FunctionInfo || menuElement is FunctionsInfo || menuElement is BlockInfo)
                            {
                                ElementsAnalysis.AddItemToTransaction(menuElement);
                                UpdateElementsAnalysisNodes();
                            }
                        }
                        AddNewElement(mouseLocation);
                        OperationHistory.SaveDiagramState(Diagram);
                        RefreshDiagram();
                    }
                }
                else if ((ModifierKeys == Keys.Control) && (Mode == DiagramModeEnum.Drawing))
                {
                    SelectElementFromAdded(mouseLocation, false);
                }
                else
                {
                    if (_movedElements.Count == 0)
                    {
                        SelectElementFromAdded(mouseLocation, true);
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right click first cancels a pending placement before any other right-click
                // action.
                if (NewElement != null)
                {
                    DeselectElement();
                }
                else if ((element is Line) && (Mode == DiagramModeEnum.Drawing))
                {
                    AddBranchPoint(mouseLocation, (Line)element);
                    OperationHistory.SaveDiagramState(Diagram);
                    RefreshDiagram();
                }
                else
                {
                    SelectElementFromAdded(mouseLocation, true);
                    ShowContextMenu(e);
                    // The form's ContextMenu property is cleared after the menu was shown.
                    this.ContextMenu = null;
                }
            }

            if (InvalidElements.Count > 0)
            {
                InvalidElements.Clear();
                RefreshDiagram();
            }
        }

        protected void SaveScrollbarsPositions()
        {
            _scrollPosition = new Point(DrawingPanel.HorizontalScroll.Value, DrawingPanel.VerticalScroll.Value);
        }

        protected void CorrectScrollbarsPositions()
        {
        }

        /// <summary>
        /// Splits a line with a new branch point at the click, except within 20 units of an end
        /// that joins another line or a branch point connector. Example: a click 12 units from From
        /// when PreviousElement is a Line adds nothing.
        /// </summary>
        protected void AddBranchPoint(Point mouseLocation, Line line)
        {
            BranchPoint branchPoint = new BranchPoint();
            double fromDistance = PointsDistance.Calculate(mouseLocation, line.From);
            double toDistance = PointsDistance.Calculate(mouseLocation, line.To);
            double minDistance = 20;
            bool isNextOutputATBranchPoint = line.NextElement != null && line.NextElement is BranchPointInputOrOutput;
            bool isPreviousInputATBranchPoint = line.PreviousElement != null && line.PreviousElement is BranchPointInputOrOutput;
            bool isNextOutputALine = line.NextElement != null && line.NextElement is Line;
            bool isPreviousInputALine = line.PreviousElement != null && line.PreviousElement is Line;
            if (isPreviousInputATBranchPoint && fromDistance < minDistance || isNextOutputATBranchPoint && toDistance < minDistance || isPreviousInputALine && fromDistance < minDistance || isNextOutputALine && toDistance < minDistance)
            {
                return;
            }
            NewElement = branchPoint;
            AddNewElement(mouseLocation);
            DivideLine(line, branchPoint);
        }

        /// <summary>
        /// Replaces the line with two lines joined through the branch point. The line's direction
        /// picks the sides: a line running Right ends its first part at the branch point's Left
        /// connector and starts its second part at the Right connector. Neighbours are relinked to
        /// the new parts.
        /// </summary>
        protected void DivideLine(Line line, BranchPoint branchPoint)
        {
            Line lineFirstPart = (Line)ElementsFactory.CreateInstance<Line>();
            Line lineSecondPart = (Line)ElementsFactory.CreateInstance<Line>();
            BranchPointInputOrOutput lineFirstPartBranchPointElement = null;
            BranchPointInputOrOutput lineSecondPartBranchPointElement = null;
            switch (line.Direction)
            {
                case DirectionEnum.Right:
                    lineFirstPartBranchPointElement = branchPoint.GetInputOrOutputByDirection(DirectionEnum.Left);
                    lineSecondPartBranchPointElement = branchPoint.GetInputOrOutputByDirection(DirectionEnum.Right);
                    break;
                case DirectionEnum.Left:
                    lineFirstPartBranchPointElement = branchPoint.GetInputOrOutputByDirection(DirectionEnum.Right);
                    lineSecondPartBranchPointElement = branchPoint.GetInputOrOutputByDirection(DirectionEnum.Left);
                    break;
                case DirectionEnum.Up:
                    lineFirstPartBranchPointElement = branchPoint.GetInputOrOutputByDirection(DirectionEnum.Down);
                    lineSecondPartBranchPointElement = branchPoint.GetInputOrOutputByDirection(DirectionEnum.Up);
                    break;
                case DirectionEnum.Down:
                    lineFirstPartBranchPointElement = branchPoint.GetInputOrOutputByDirection(DirectionEnum.Up);
                    lineSecondPartBranchPointElement = branchPoint.GetInputOrOutputByDirection(DirectionEnum.Down);
                    break;
            }
            lineFirstPart.From = line.From;
            lineFirstPart.To = lineFirstPartBranchPointElement.GetConnectionPoint();
            lineSecondPart.From = lineSecondPartBranchPointElement.GetConnectionPoint();
            lineSecondPart.To = line.To;
            if (line.PreviousElement != null)
            {
                line.PreviousElement.NextElement = lineFirstPart;
            }

            lineFirstPart.PreviousElement = line.PreviousElement;
            lineFirstPart.NextElement = lineFirstPartBranchPointElement;
            lineSecondPart.PreviousElement = lineSecondPartBranchPointElement;
            lineSecondPart.NextElement = line.NextElement;
            if (line.NextElement != null)
            {
                line.NextElement.PreviousElement = lineSecondPart;
            }
            lineFirstPartBranchPointElement.PreviousElement = lineFirstPart;
            lineSecondPartBranchPointElement.NextElement = lineSecondPart;
            Diagram.AddElement(lineFirstPart);
            Diagram.AddElement(lineSecondPart);
            Diagram.Elements.Remove(line);
            RefreshDiagram();
        }

        /// <summary>
        /// Places NewElement at the grid-rounded location with the next local id and clears the
        /// pending placement; NewElement must be an IParent.
        /// </summary>
        protected virtual void AddNewElement(Point mouseLocation)
        {
            Point roundedLocation = Coordinate.Round(mouseLocation, GridSize);
            IParent element = (IParent)NewElement;
            element.Rectangle = new Rectangle(roundedLocation.X, roundedLocation.Y, element.Rectangle.Width, element.Rectangle.Height);
            element.LocalId = Diagram.GetNextLocalId();
            Diagram.AddElement(element);
            NewElement = null;
        }

        /// <summary>
        /// Selects the element under the cursor, optionally deselecting all first. For a line, the
        /// lines chained before and after it get dashed selection so the whole connection stands
        /// out.
        /// </summary>
        protected void SelectElementFromAdded(Point mouseLocation, bool deselect)
        {
            IDrawable element = Diagram.GetElement(mouseLocation);
            if (deselect)
            {
                Diagram.GetAllDrawableElements().ForEach(e => e.Deselect());
            }
            if (element != null)
            {
                element.IsSelected = true;
                if (element is Line)
                {
                    Line lineParent = (Line)element;
                    Line priorLine = lineParent.PreviousElement as Line;

                    while (priorLine != null)
                    {
                        priorLine.SelectedDashed = true;
                        priorLine = (priorLine.PreviousElement as Line);
                    }

                    Line nextLine = lineParent.NextElement as Line;
                    while (nextLine != null)
                    {
                        nextLine.SelectedDashed = true;
                        nextLine = (nextLine.NextElement as Line);
                    }
                }
            }
            RefreshDiagram();
        }

        /// <summary>
        /// Shows the element's own context menu at the cursor, if it has one.
        /// </summary>
        protected void ShowContextMenu(MouseEventArgs e)
        {
            Point mouseLocation = GetRealMouseLocation(new Point(e.X, e.Y));
            IDrawable element = Diagram.GetElement(mouseLocation);
            if (element != null && element.Menu != null)
            {
                ContextMenu = element.Menu.ContextMenu;
                ContextMenu.Show(DrawingPanel, e.Location);
            }
        }

        /// <summary>
        /// Clicks each context-menu item whose text equals the localized Properties label, using
        /// the event's X and Y as the diagram point.
        /// </summary>
        protected void EmulatePropertiesWindow(MouseEventArgs e)
        {
            IDrawable element = Diagram.GetElement(e.X, e.Y);

            if (element != null && element.Menu != null && element.Menu.ContextMenu != null)
            {
                foreach (MenuItem item in element.Menu.ContextMenu.MenuItems)
                {
                    if (item.Text == Strings.Properties)
                    {
                        item.PerformClick();
                    }
                }
            }
        }

        /// <summary>
        /// Selects only the double-clicked element; in simulation mode it asks for a value,
        /// otherwise it runs the element's menu action.
        /// </summary>
        protected virtual void PnlDiagram_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Point mouseLocation = GetRealMouseLocation(e.Location);
            IDrawable element = Diagram.GetElement(mouseLocation);
            Diagram.DeselectAllElements();
            if (element != null)
            {
                element.IsSelected = true;
                if (Mode == DiagramModeEnum.Simulation)
                {
                    PerformExecutionSetValueForElement(element);
                }
                else if (element != null && element.Menu != null && element.Menu.Action != null)
                {
                    SaveScrollbarsPositions();
                    element.Menu.Action(element);
                    CorrectScrollbarsPositions();
                }
            }
            RefreshDiagram();
        }

        protected virtual void PerformExecutionSetValueForElement(IDrawable element)
        {
        }

        /// <summary>
        /// With Ctrl held each wheel event zooms by one step, whatever the size of the delta.
        /// </summary>
        private void DrawingPanel_MouseWheel(object sender, MouseEventArgs e)
        {
            if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                if (e.Delta > 0)
                {
                    IncreaseScale();
                }
                else if (e.Delta < 0)
                {
                    DecreaseScale();
                }
            }
        }

        /// <summary>
        /// Drives most mouse editing. With the left button held it starts a connection from a
        /// connector, drags the selection, or grows a rubber band. Once the button is up the next
        /// move finishes a drag or connection, shows the tooltip, and ends a rubber band by
        /// selecting or copying; MouseUp itself does nothing.
        /// </summary>
        protected virtual void DrawingPanel_MouseMove(object sender, MouseEventArgs e)
        {
            Point mouseLocation = GetRealMouseLocation(e.Location);
            IDrawable element = Diagram.GetElement(mouseLocation);
            List<IDrawable> selectedElements = Diagram.GetSelectedElements();
            _lastMousePosition = mouseLocation;
            UpdateNewElementPosition(mouseLocation);
            ((ICPDevAppMainWindow)(MdiParent)).SetStatusMessage(string.Format("{0}:{1}", mouseLocation.X, mouseLocation.Y));
            // Left-button moves sent by keyboard moves and by drag-over from the palette also
            // arrive here.
            if (e.Button == MouseButtons.Left)
            {
                if ((Mode == DiagramModeEnum.Drawing) || (Mode == DiagramModeEnum.CopyingScreen))
                {
                    if (_lineStart != null)
                    {
                        RefreshDiagram();
                    }
                    // True while a rubber band is in progress.
                    bool isDrawingSelectionRectangle = !(!_selectionRectangleStartPosition.HasValue);
                    bool isDrawingNewLine = ((selectedElements == null || selectedElements.Count == 0) && (element is Output || element is Input || element is BranchPointInputOrOutput));
                    // A single selected connector also starts a connection, even when the cursor
                    // has moved off it.
                    bool isConnectingSelectedElementWithNewOne = (selectedElements.Count == 1 && (selectedElements[0] is Output || selectedElements[0] is Input || selectedElements[0] is BranchPointInputOrOutput));
                    if (!isDrawingSelectionRectangle && (isDrawingNewLine || isConnectingSelectedElementWithNewOne))
                    {
                        IDrawable selectedElement = (isConnectingSelectedElementWithNewOne ? selectedElements[0] : element);
                        if (CanStartDrawingLine(element, selectedElements, selectedElement))
                        {
                            DrawingLineStart(selectedElement);
                        }
                    }
                    else if (selectedElements != null && selectedElements.Count > 0)
                    {
                        // A single selected line is not dragged; several selected elements move
                        // together, lines included.
                        bool isOneElementSelectedAndShouldBeMoved = (selectedElements.Count == 1) && !(selectedElements[0] is Line);
                        bool areManyElementsSelectedAndShouldBeMoved = (selectedElements.Count > 1);
                        if (isOneElementSelectedAndShouldBeMoved || areManyElementsSelectedAndShouldBeMoved)
                        {
                            MovingElements(mouseLocation, selectedElements, false);
                        }
                    }
                    else if (NewElement == null && _lineStart == null)
                    {
                        // The rubber band starts only when no element is being placed and no
                        // connection is in progress.
                        if (!_selectionRectangleStartPosition.HasValue)
                        {
                            DrawingSelectionRectangleStart(mouseLocation);
                        }
                        else
                        {
                            DrawingSelectionRectangleContinue(mouseLocation);
                        }
                    }
                }
            }
            else
            {
                // The first move after the button is released ends a drag, recording it for undo.
                if (Mode == DiagramModeEnum.Drawing)
                {
                    bool isMouseOverConnectable = (element != null && (element is Input || element is Output || element is BranchPointInputOrOutput));
                    if (_movedElements.Count > 0)
                    {
                        MovingElementEnd();
                        OperationHistory.SaveDiagramState(Diagram);
                        RefreshDiagram();
                    }
                    else if (_lineStart != null)
                    {
                        // A connection is completed only when released over a connector;
                        // DrawingLineEnd then looks for the selected connector.
                        if (isMouseOverConnectable)
                        {
                            DrawingLineEnd();
                        }
                    }
                }
                // Any unfinished connection is dropped once the button is up.
                if (_lineStart != null)
                {
                    _lineStart = null;
                    RefreshDiagram();
                }
                TooltipProvider.ShowForElement(Diagram.GetElement(mouseLocation));
                // The rubber band finishes on the first move after release; in copy mode its area
                // goes to the clipboard.
                if (_selectionRectangleStartPosition != null)
                {
                    Rectangle selectionRectangle = PrepareSelectionRectangle();
                    if (Mode == DiagramModeEnum.CopyingScreen)
                    {
                        CopyDiagramPartAsImage(selectionRectangle);
                    }
                    else if (Mode == DiagramModeEnum.Drawing)
                    {
                        DrawingSelectionRectangleEnd(selectionRectangle);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the coordinates shown in the status bar when the cursor leaves the panel.
        /// </summary>
        private void DrawingPanel_MouseLeave(object sender, EventArgs e)
        {
            ((ICPDevAppMainWindow)(MdiParent)).SetStatusMessage(string.Empty);
        }

        /// <summary>
        /// Moves the placement outline to the grid-rounded cursor and repaints only when the
        /// rounded position changes.
        /// </summary>
        protected void UpdateNewElementPosition(Point mouseLocation)
        {
            if (NewElement != null)
            {
                Point newLocation = Coordinate.Round(mouseLocation, GridSize);
                if (!_newElementPosition.Equals(newLocation))
                {
                    _newElementPosition = newLocation;
                    RefreshDiagram();
                }
            }
        }

        /// <summary>
        /// A connection may start from an output with no following element, an input with no
        /// preceding element, or a branch point connector with neither.
        /// </summary>
        protected bool CanStartDrawingLine(IDrawable elementUnderMouse, List<IDrawable> selectedElements, IDrawable lineStartElement)
        {
            bool isLineStartOutputAndPreviousLinesDontExist = ((lineStartElement is Output) && ((Output)lineStartElement).NextElement == null);
            bool isLineStartInputAndPreviousLinesDontExist = ((lineStartElement is Input) && ((Input)lineStartElement).PreviousElement == null);
            bool isLineStartBranchPointWithoutPreviousAndNextLines = ((lineStartElement is BranchPointInputOrOutput) && ((BranchPointInputOrOutput)lineStartElement).NextElement == null && ((BranchPointInputOrOutput)lineStartElement).PreviousElement == null);
            bool isLineStartBranchPointWithoutNextLineAndWithPreviousLine = ((lineStartElement is BranchPointInputOrOutput) && ((BranchPointInputOrOutput)lineStartElement).NextElement == null && ((BranchPointInputOrOutput)lineStartElement).PreviousElement == null);
            return isLineStartOutputAndPreviousLinesDontExist || isLineStartInputAndPreviousLinesDontExist || isLineStartBranchPointWithoutPreviousAndNextLines || isLineStartBranchPointWithoutNextLineAndWithPreviousLine;
        }

        protected virtual void DrawingLineStart(IDrawable selectedElement)
        {
            if (_lineStart == null)
            {
                _lineStart = (IConnectable)selectedElement;
            }
        }

        /// <summary>
        /// From an output or branch point, completes the connection to a selected input or branch
        /// point connector that no line already reaches; from an input, to a selected free output.
        /// Without a suitable target the attempt is cancelled and everything deselected.
        /// </summary>
        protected virtual void DrawingLineEnd()
        {
            List<IDrawable> allElements = Diagram.GetAllDrawableElements();
            if ((_lineStart is Output) || (_lineStart is BranchPointInputOrOutput))
            {
                IConnectable selectedInput = (IConnectable)allElements.Find(e => e.IsSelected && (e is Input || e is BranchPointInputOrOutput));
                if (selectedInput == null || Diagram.GetElements<Line>().Find(l => Diagram.GetInputOrBranchPointForConnectableElement(l) == selectedInput) != null)
                {
                    _lineStart = null;
                    Diagram.DeselectAllElements();
                    RefreshDiagram();
                    return;
                }
                Diagram.ConnectElements(_lineStart, selectedInput, allElements, MapProvider, ElementsFactory);
            }
            else
            {
                IConnectable selectedOutput = (IConnectable)allElements.Find(e => e.IsSelected && (e is Output || e is BranchPointInputOrOutput));
                if (selectedOutput == null || Diagram.GetElements<Line>().Find(l => Diagram.GetOutputOrBranchPointForConnectableElement(l) == selectedOutput) != null)
                {
                    _lineStart = null;
                    Diagram.DeselectAllElements();
                    RefreshDiagram();
                    return;
                }
                Diagram.ConnectElements(selectedOutput, _lineStart, allElements, MapProvider, ElementsFactory);
            }
            Diagram.DeselectAllElements();
            OperationHistory.SaveDiagramState(Diagram);
            _lineStart = null;
            RefreshDiagram();
        }

        /// <summary>
        /// Both ends start at the press point, giving an empty rectangle.
        /// </summary>
        protected void DrawingSelectionRectangleStart(Point mouseLocation)
        {
            _selectionRectangleStartPosition = mouseLocation;
            _selectionRectangleEndPosition = mouseLocation;
        }

        protected void DrawingSelectionRectangleContinue(Point mouseLocation)
        {
            _selectionRectangleEndPosition = mouseLocation;
            RefreshDiagram();
        }

        /// <summary>
        /// Adds every element whose rectangle intersects the band to the current selection, then
        /// clears the band.
        /// </summary>
        protected void DrawingSelectionRectangleEnd(Rectangle selectionRectangle)
        {
            Diagram.GetElements<IParent>().FindAll(delegate (IParent el) { return Rectangle.Intersect(el.Rectangle, selectionRectangle) != Rectangle.Empty; })
                .ForEach(delegate (IParent el) { el.IsSelected = true; });
            _selectionRectangleStartPosition = (_selectionRectangleEndPosition = null);
            RefreshDiagram();
        }

        /// <summary>
        /// Normalizes the band whatever the drag direction; start (50,80) and end (20,30) give
        /// (20,30,30,50).
        /// </summary>
        protected Rectangle PrepareSelectionRectangle()
        {
            Rectangle selectionRectangle = Rectangle.Empty;
            if (_selectionRectangleStartPosition != null)
            {
                int newSelectionRectangleStartX = Math.Min(_selectionRectangleStartPosition.Value.X, _selectionRectangleEndPosition.Value.X);
                int newSelectionRectangleStartY = Math.Min(_selectionRectangleStartPosition.Value.Y, _selectionRectangleEndPosition.Value.Y);
                int newSelectionRectangleEndX = Math.Max(_selectionRectangleStartPosition.Value.X, _selectionRectangleEndPosition.Value.X);
                int newSelectionRectangleEndY = Math.Max(_selectionRectangleStartPosition.Value.Y, _selectionRectangleEndPosition.Value.Y);
                selectionRectangle = new Rectangle(newSelectionRectangleStartX, newSelectionRectangleStartY, newSelectionRectangleEndX - newSelectionRectangleStartX, newSelectionRectangleEndY - newSelectionRectangleStartY);
            }
            return selectionRectangle;
        }

        protected virtual void MovingElement(Point mouseLocation, IDrawable selectedElement)
        {
            MovingElements(mouseLocation, new List<IDrawable>
            {
                selectedElement
            }, true);
        }

        /// <summary>
        /// Moves the selection so the first element follows the grid-rounded cursor, marks elements
        /// in invalid places, and on a committed move puts them back if any is invalid. Example:
        /// correction (30,10), element at (100,50), cursor at (150,60) gives vector (20,0) and the
        /// element goes to (120,50).
        /// </summary>
        protected virtual void MovingElements(Point mouseLocation, List<IDrawable> selectedElements, bool commit)
        {
            Point roundedLocation = Coordinate.Round(mouseLocation, GridSize);
            // First call of a drag: captures the grip offset, cancels when the press was outside
            // the selection's bounds, and records valid positions.
            if (_moveLastPoint.X == -1 && _moveLastPoint.Y == -1)
            {
                _moveLastPoint = new Point(selectedElements[0].Rectangle.X, selectedElements[0].Rectangle.Y);
                _moveCorrection = new Vector(roundedLocation.X - selectedElements[0].Rectangle.X, roundedLocation.Y - selectedElements[0].Rectangle.Y);

                _selectedElementsLastCorrectLocation.Clear();
                if (!IsCursorAboveElementToMove(mouseLocation, selectedElements))
                {
                    Diagram.DeselectAllElements();
                    RefreshDiagram();
                    _moveLastPoint = new Point(-1, -1);
                    _moveCorrection = new Vector(0, 0);
                    return;
                }

                // Positions are recorded only when every selected element is currently valid.
                if (selectedElements.TrueForAll(element => !element.IsInvalid))
                {
                    _selectedElementsLastCorrectLocation.Clear();
                    foreach (IDrawable element in selectedElements)
                    {
                        _selectedElementsLastCorrectLocation.Add(element, element.Rectangle);
                        _movingElementLastCorrectPosition[element] = element.Rectangle;
                    }
                    DebugLogger.Log("Proper locations of selected elements have been saved");
                }
            }

            Vector movementVector = new Vector(roundedLocation.X - _moveCorrection.X - selectedElements[0].Rectangle.X, roundedLocation.Y - _moveCorrection.Y - selectedElements[0].Rectangle.Y);
            foreach (IDrawable element in selectedElements)
            {
                element.IsInvalid = !IsValidPlaceForMovingElement(element, selectedElements);
            }

            bool finalLocationValid = true;
            foreach (IDrawable element in selectedElements)
            {
                Point newLocation = new Point(element.Rectangle.X + movementVector.X, element.Rectangle.Y + movementVector.Y);
                if (newLocation.X != element.Rectangle.X || newLocation.Y != element.Rectangle.Y)
                {
                    element.Rectangle = new Rectangle(element.Rectangle.X + movementVector.X, element.Rectangle.Y + movementVector.Y, element.Rectangle.Width, element.Rectangle.Height);
                    element.IsInvalid = !IsValidPlaceForMovingElement(element, selectedElements);
                    if (element.IsInvalid)
                    {
                        finalLocationValid = false;
                    }
                }
            }

            // An uncommitted drag keeps invalid positions and shows them red; MovingElementEnd
            // restores them later.
            if (!finalLocationValid)
            {
                if (commit)
                {
                    foreach (IDrawable element in selectedElements)
                    {
                        if (_selectedElementsLastCorrectLocation.ContainsKey(element))
                        {
                            element.Rectangle = _selectedElementsLastCorrectLocation[element];
                            element.IsInvalid = !IsValidPlaceForMovingElement(element, selectedElements);
                        }
                    }
                    RefreshDiagram();

                    DebugLogger.Log("Incorrect location of at least one element, restoring the proper locations");
                    return;
                }
            }

            // Lines attached to the elements moved on the previous call are removed; on the first
            // call of a drag the list is empty, so they go on the second.
            Hashtable ut = GetUniqueConnectionsAndLinesToRemove(_movedElements);
            List<Line> linesToRemove = (List<Line>)ut["LinesToRemove"];

            foreach (Line line in linesToRemove)
            {
                Diagram.Elements.Remove(line);
            }
            _movedElements = selectedElements;
            RefreshDiagram();
        }

        /// <summary>
        /// Simulates a drag with the mouse handler from the centre of the first selected element.
        /// Key down sends a press-move at the centre then one offset by (dx,dy); key up sends a
        /// button-up move that ends it. At ScaleRatio 1.5 a 10-unit step becomes 15 screen pixels.
        /// </summary>
        private void MovingElementsByOffset(int dx, int dy, bool endMoving)
        {
            if (Diagram.GetSelectedElements().Count > 0)
            {
                IDrawable element = Diagram.GetSelectedElements()[0];
                int x = element.Rectangle.X + element.Rectangle.Width / 2;
                int y = element.Rectangle.Y + element.Rectangle.Height / 2;
                Point mouseLocation = GetScreenMouseLocation(new Point(x, y));
                if (!endMoving)
                {
                    DrawingPanel_MouseMove(this, new MouseEventArgs(MouseButtons.Left, 1, mouseLocation.X, mouseLocation.Y, 0));
                    DrawingPanel_MouseMove(this, new MouseEventArgs(MouseButtons.Left, 1, mouseLocation.X + (int)(dx * ScaleRatio), mouseLocation.Y + (int)(dy * ScaleRatio), 0));
                }
                else
                {
                    DrawingPanel_MouseMove(this, new MouseEventArgs(MouseButtons.None, 1, mouseLocation.X + (int)(dx * ScaleRatio), mouseLocation.Y + (int)(dy * ScaleRatio), 0));
                }
            }
        }

        /// <summary>
        /// A drag starts only when the cursor lies inside the box that encloses all dragged
        /// elements.
        /// </summary>
        protected virtual bool IsCursorAboveElementToMove(Point mouseLocation, List<IDrawable> elements)
        {
            Rectangle selectionRectangle = DiagramHelpers.GetRectangleWithElements(elements);
            return Coordinate.IsInRectangle(mouseLocation, selectionRectangle);
        }

        /// <summary>
        /// Valid when the collision rectangle stays inside the area, in diagram units, and overlaps
        /// no element outside the moved group. At zoom 1.5 with BitmapWidth 2302, the right edge
        /// must stay below 2302 / 1.5, about 1535.
        /// </summary>
        protected bool IsValidPlaceForMovingElement(IDrawable selectedElement, List<IDrawable> excludedElements)
        {
            bool isOutOfDrawingArea = selectedElement.CollisionRectangle.Left < 0 || selectedElement.CollisionRectangle.Right >= BitmapWidth / ScaleRatio || selectedElement.CollisionRectangle.Top < 0 || selectedElement.CollisionRectangle.Bottom >= BitmapHeight / ScaleRatio;
            List<IDrawable> elements = new List<IDrawable>();
            foreach (IDrawable e in Diagram.GetElements<IParent>())
            {
                if (!excludedElements.Contains(e))
                {
                    elements.Add(e);
                }
            }
            bool isCollidingWithOtherElements = elements.FindAll(e => e != selectedElement && e.CollisionRectangle.IntersectsWith(selectedElement.CollisionRectangle)).Count > 0;
            return !isOutOfDrawingArea && !isCollidingWithOtherElements;
        }

        /// <summary>
        /// Resets the drag state; if any moved element is invalid, every moved element returns to
        /// its last valid position. Connections of the moved elements are then rerouted.
        /// </summary>
        protected virtual void MovingElementEnd()
        {
            _moveCorrection.Zero();
            _moveLastPoint = new Point(-1, -1);
            if (_movedElements.Exists(e => e.IsInvalid))
            {
                foreach (IDrawable element in _movedElements)
                {
                    if (_movingElementLastCorrectPosition.ContainsKey(element))
                    {
                        element.Rectangle = _movingElementLastCorrectPosition[element];
                    }
                    element.IsInvalid = false;
                }
            }
            UpdateConnections(_movedElements);
            _movedElements.Clear();
        }

        /// <summary>
        /// Collects the connectors of the given elements, walks each line chain back from inputs
        /// and forward from outputs to gather the lines to delete, and records each connection as
        /// an output-input pair. Duplicates are dropped in order; two moved blocks joined by one
        /// connection see it from both ends but keep one pair.
        /// </summary>
        protected Hashtable GetUniqueConnectionsAndLinesToRemove(List<IDrawable> elements)
        {
            List<KeyValuePair<IConnectable, IConnectable>> connectionsLeft = new List<KeyValuePair<IConnectable, IConnectable>>();
            List<Line> linesToRemove = new List<Line>();
            List<IConnectable> movingElementsInputsOrBranchPointInputs = new List<IConnectable>();
            List<IConnectable> movingElementsOutputsOrBranchPointOutputs = new List<IConnectable>();

            foreach (IDrawable element in elements)
            {
                if (element is BranchPoint)
                {
                    movingElementsInputsOrBranchPointInputs.AddRange(Diagram.GetBranchPointInputs((BranchPoint)element).ToArray());
                    movingElementsOutputsOrBranchPointOutputs.AddRange(Diagram.GetBranchPointOutputs((BranchPoint)element).ToArray());
                }
                else
                {
                    movingElementsInputsOrBranchPointInputs.AddRange(Diagram.GetInputsForElement(element).ToArray());
                    movingElementsOutputsOrBranchPointOutputs.AddRange(Diagram.GetOutputsForElement(element).ToArray());
                }
            }

            foreach (IConnectable inputOrBranchPointInput in movingElementsInputsOrBranchPointInputs)
            {
                IConnectable input = inputOrBranchPointInput;
                IConnectable output = Diagram.GetOutputOrBranchPointForConnectableElement(input);
                // The walk starts at the connector itself, which is not a Line, and follows
                // PreviousElement while it is a Line.
                for (IConnectable line = input; line != null; line = (line.PreviousElement as Line))
                {
                    if (line is Line)
                    {
                        linesToRemove.Add((Line)line);
                    }
                }
                // Pairs whose two ends are the same object are not recorded.
                if (output != input)
                {
                    connectionsLeft.Add(new KeyValuePair<IConnectable, IConnectable>(output, input));
                }
            }
            foreach (IConnectable outputOrBranchPointOutput in movingElementsOutputsOrBranchPointOutputs)
            {
                IConnectable output2 = outputOrBranchPointOutput;
                IConnectable input2 = Diagram.GetInputOrBranchPointForConnectableElement(output2);
                for (IConnectable line2 = output2; line2 != null; line2 = (line2.NextElement as Line))
                {
                    if (line2 is Line)
                    {
                        linesToRemove.Add((Line)line2);
                    }
                }
                if (output2 != input2)
                {
                    connectionsLeft.Add(new KeyValuePair<IConnectable, IConnectable>(output2, input2));
                }
            }

            List<KeyValuePair<IConnectable, IConnectable>> uniqueConnections = new List<KeyValuePair<IConnectable, IConnectable>>();
            for (int i = 0; i < connectionsLeft.Count; i++)
            {
                bool unique = true;
                for (int j = 0; j < i; j++)
                {
                    if (connectionsLeft[j].Key == connectionsLeft[i].Key && connectionsLeft[j].Value == connectionsLeft[i].Value)
                    {
                        unique = false;
                        break;
                    }
                }
                if (unique)
                {
                    uniqueConnections.Add(connectionsLeft[i]);
                }
            }
            // Results are returned under the keys "UniqueConnections" and "LinesToRemove", which
            // callers cast back to their lists.
            return new Hashtable
                {
                    {
                        "UniqueConnections",
                        uniqueConnections
                    },
                    {
                        "LinesToRemove",
                        linesToRemove
                    }
                };
        }

        /// <summary>
        /// Clicking a palette item in drawing mode deselects the diagram and arms placement of a
        /// new element from that item.
        /// </summary>
        protected virtual void Tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.Tag is IMenuElement && Mode == DiagramModeEnum.Drawing)
            {
                Diagram.DeselectAllElements();
                RefreshDiagram();
                ItemsTree.Tree.SelectedNode = e.Node;
                IMenuElement menuElement = (IMenuElement)e.Node.Tag;
                _lastSelectedElement = menuElement;
                NewElement = GetNewElementFromMenu(menuElement);
            }
        }

        /// <summary>
        /// Dragging a palette item arms placement first; drag-over then forwards panel moves so the
        /// outline follows, and the drop acts as a left click at the drop point.
        /// </summary>
        private void Tree_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Tree_NodeMouseClick(sender, new TreeNodeMouseClickEventArgs(e.Item as TreeNode, e.Button, 1, 0, 0));
                DoDragDrop(e.Item, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Dropping back onto the palette is refused.
        /// </summary>
        private void Tree_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        private void DrawingPanel_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.AllowedEffect;
        }

        private void DrawingPanel_DragDrop(object sender, DragEventArgs e)
        {
            Point pos = DrawingPanel.PointToClient(new Point(e.X, e.Y));
            PnlDiagram_MouseClick(sender, new MouseEventArgs(MouseButtons.Left, 1, pos.X, pos.Y, 0));
        }

        private void DrawingPanel_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = e.AllowedEffect;
            Point pos = DrawingPanel.PointToClient(new Point(e.X, e.Y));
            // The forwarded move carries the left button, but no rubber band starts because
            // NewElement is set.
            DrawingPanel_MouseMove(sender, new MouseEventArgs(MouseButtons.Left, 0, pos.X, pos.Y, 0));
        }

        protected void MnuEditorVerify_Click(object sender, EventArgs e)
        {
            VerifyDiagram();
        }

        protected void MnuEditorProperties_Click(object sender, EventArgs e)
        {
            ShowPropertiesWindow();
        }

        protected void MnuEditorConditions_Click(object sender, EventArgs e)
        {
            FormConditions formConditions = new FormConditions(Diagram.Conditions);
            formConditions.ShowDialog();
        }

        protected void MnuEditorSafeState_Click(object sender, EventArgs e)
        {
            FormSafeState formSafeState = new FormSafeState(Diagram.SafeStateValues);
            formSafeState.ShowDialog();
        }

        /// <summary>
        /// Shifts the execution number of each block at or above the starting number by the delta,
        /// never below 1. With start 5 and delta -3, block 6 becomes 3 and block 5 becomes 2; with
        /// delta -10, block 6 becomes 1.
        /// </summary>
        protected void MnuEditorReorderElements_Click(object sender, EventArgs e)
        {
            FormReorderElements formReorderElements = new FormReorderElements();
            if (formReorderElements.ShowDialog() == DialogResult.OK)
            {
                foreach (IDrawable element in Diagram.GetAllDrawableElements())
                {
                    if (element is Block)
                    {
                        Block block = (Block)element;
                        if (block.ExecutionNumber >= formReorderElements.StartingNumber)
                        {
                            block.ExecutionNumber += formReorderElements.Delta;
                            block.ExecutionNumber = Math.Max(1, block.ExecutionNumber);
                        }
                    }
                }
                RefreshDiagram();
            }
        }

        /// <summary>
        /// Each preset item carries its zoom as a float in Tag, such as 1.5F for 150 %.
        /// </summary>
        protected void MnuEditorViewScale_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem ctrl = (ToolStripMenuItem)sender;
            float newScale = (float)(ctrl.Tag);
            ChangeScale(newScale);
        }

        /// <summary>
        /// The dialog starts at the active zoom in percent, rounded.
        /// </summary>
        protected void MnuEditorViewScaleManual_Click(object sender, EventArgs e)
        {
            FormScale formScale = new FormScale();
            formScale.SetScaleText(Math.Round((_useGdiScaleRatio ? GDIScaleRatio : ScaleRatio) * 100));
            if (formScale.ShowDialog() == DialogResult.OK)
            {
                ChangeScale(formScale.ScaleRatio);
            }
        }

        protected virtual void MnuEditorViewTypesColors_Click(object sender, EventArgs e)
        {
        }

        protected void MnuEditorViewShowLines_Click(object sender, EventArgs e)
        {
            ShowLines = !ShowLines;
            RefreshDiagram();
        }

        protected void MnuEditorViewShowGrid_Click(object sender, EventArgs e)
        {
            ShowPoints = !ShowPoints;
            RefreshDiagram();
        }

        protected void MnuEditorViewHighlightTypes_Click(object sender, EventArgs e)
        {
            HighlightTypes = !HighlightTypes;
            RefreshDiagram();
        }

        /// <summary>
        /// Toggling advanced mode reruns the Shown handler, which rebuilds the palette and also
        /// restarts undo history.
        /// </summary>
        protected void MnuEditorAdvancedMode_Click(object sender, EventArgs e)
        {
            AdvancedMode = !AdvancedMode;
            this.FormDiagram_Shown(null, EventArgs.Empty);
        }

        /// <summary>
        /// Zooms so the used area plus 20 units fits the panel; an 800 x 600 panel with extent 1580
        /// x 580 gives ratios 0.5 and 1.0, and the smaller one, 0.5, is applied.
        /// </summary>
        protected void MnuEditorViewScaleAdjustToWindow_Click(object sender, EventArgs e)
        {
            // Get the sizes
            int top, bottom, right, left, uiWidth, uiHeight;
            int visibleRectangleWidth = DrawingPanel.Width;
            int visibleRectangleHeight = DrawingPanel.Height;
            MapProvider.GetSmallerArea(Diagram.GetAllDrawableElements(), 1, out left, out top, out right, out bottom);

            // 20 pixels distance from the real elements position
            uiWidth = right + 20;
            uiHeight = bottom + 20;
            double ratioWidth = (double)(visibleRectangleWidth) / (double)(uiWidth);
            double ratioHeight = (double)(visibleRectangleHeight) / (double)(uiHeight);
            ChangeScale((ratioWidth < ratioHeight) ? ratioWidth : ratioHeight);
        }

        /// <summary>
        /// Prints the diagram at the user's scale in a single call.
        /// </summary>
        protected virtual void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            PrintingProvider.PrintDiagram(e, Diagram, (float)userScale);
        }

        protected virtual void MnuEditorElementsAnalysisAlgorithm_None_Click(object sender, EventArgs e)
        {
            ChooseElementsAnalysisAlgorithm(ElementsAnalysisAlgorithmEnum.None);
        }

        protected virtual void MnuEditorElementsAnalysisAlgorithm_General_Click(object sender, EventArgs e)
        {
            ChooseElementsAnalysisAlgorithm(ElementsAnalysisAlgorithmEnum.General);
        }

        protected virtual void MnuEditorElementsAnalysisAlgorithm_Transactions_Click(object sender, EventArgs e)
        {
            ChooseElementsAnalysisAlgorithm(ElementsAnalysisAlgorithmEnum.Transactions);
        }

        /// <summary>
        /// Checks the chosen menu item and stores the choice in the profile; editor language 6 asks
        /// for the Fixed algorithm instead. SetElementsAnalysisAlgorithm then builds the instance
        /// from Profile.ElementsAnalysisAlgorithm and loads it.
        /// </summary>
        protected void ChooseElementsAnalysisAlgorithm(ElementsAnalysisAlgorithmEnum algorithm)
        {
            mnuEditorElementsAnalysisAlgorithmNone.Checked = (algorithm == ElementsAnalysisAlgorithmEnum.None);
            mnuEditorElementsAnalysisAlgorithmGeneral.Checked = (algorithm == ElementsAnalysisAlgorithmEnum.General);
            mnuEditorElementsAnalysisAlgorithmTransactions.Checked = (algorithm == ElementsAnalysisAlgorithmEnum.Transactions);
            Profile.ElementsAnalysisAlgorithm = algorithm;
            if (EditorLanguageCode != 6)
            {
                ElementsAnalysis = ElementsAnalysis.GetInstanceByEnum(algorithm);
            }
            else
            {
                ElementsAnalysis = ElementsAnalysis.GetInstanceByEnum(ElementsAnalysisAlgorithmEnum.Fixed);
            }
            SetElementsAnalysisAlgorithm();
        }

        /// <summary>
        /// With no analysis instance, the frequently-used group is removed from the palette.
        /// </summary>
        protected void SetElementsAnalysisAlgorithm()
        {
            ElementsAnalysis = ElementsAnalysis.GetInstanceByEnum(Profile.ElementsAnalysisAlgorithm);
            if (ElementsAnalysis != null)
            {
                ElementsAnalysis.Load();
                UpdateElementsAnalysisNodes();
            }
            else
            {
                ItemsTree.Tree.Nodes.RemoveByKey("elementsAnalysis");
            }
        }

        /// <summary>
        /// Rebuilds the frequently-used group as the palette's second node from clones of nodes
        /// named by the analysis items. Only names found exactly once are cloned, and the old group
        /// is removed first so its clones are not counted as extra matches.
        /// </summary>
        protected void UpdateElementsAnalysisNodes()
        {
            TreeNode selectedClone = null;
            ItemsTree.Tree.BeginUpdate();
            if (ItemsTree.Tree.SelectedNode != null && ItemsTree.Tree.SelectedNode.Parent != null && ItemsTree.Tree.SelectedNode.Parent.Name == "elementsAnalysis")
            {
                selectedClone = ItemsTree.Tree.SelectedNode;
            }
            ItemsTree.Tree.Nodes.RemoveByKey("elementsAnalysis");
            List<TreeNode> clones = new List<TreeNode>();
            List<string> items = ElementsAnalysis.GetItems();
            foreach (string item in items)
            {
                TreeNode[] foundNodes = ItemsTree.Tree.Nodes.Find(item, true);
                if (foundNodes.Length == 1)
                {
                    TreeNode cloneNode = ItemsTree.CloneTreeNode(foundNodes[0]);
                    clones.Add(cloneNode);
                    if (selectedClone != null)
                    {
                        bool equals1 = selectedClone.Text == cloneNode.Text;
                    }
                }
            }
            // The group is named "elementsAnalysis" so later rebuilds can find and remove it by
            // key.
            TreeNode root = new TreeNode(Strings.FrequentlyUsed, clones.ToArray())
            {
                Name = "elementsAnalysis"
            };
            // Mono's Insert does not clamp the index as .NET does; an empty palette has no node 0
            ItemsTree.Tree.Nodes.Insert(Math.Min(1, ItemsTree.Tree.Nodes.Count), root);
            root.Expand();
            ItemsTree.Tree.EndUpdate();
        }

        /// <param name="scaleRatio">New scale ratio</param>
        protected void ChangeScale(double scaleRatio)
        {
            // In GDI mode the new zoom resizes the panel and its scroll area from the unscaled
            // size. In pixel mode it sets ScaleRatio and the scroll area, and puts the old zoom
            // back if the panel rejects that size.
            if (_useGdiScaleRatio)
            {
                double oldScaleRatio = GDIScaleRatio;
                GDIScaleRatio = scaleRatio;
                Size uiSize = new Size((int)(ConstBitmapWidth * GDIScaleRatio), (int)(ConstBitmapHeight * GDIScaleRatio));
                DrawingPanel.AutoScrollMinSize = uiSize;
                DrawingPanel.Size = uiSize;
            }
            else
            {
                double oldScaleRatio = ScaleRatio;
                ScaleRatio = scaleRatio;
                Size uiSize = new Size(BitmapWidth, BitmapHeight);
                try
                {
                    DrawingPanel.AutoScrollMinSize = uiSize;
                }
                catch (Exception)
                {
                    ScaleRatio = oldScaleRatio;
                }
            }
            RefreshDiagram();
            UpdateScaleMenu();
        }

        /// <summary>
        /// Checks the preset that matches the active zoom, or Manual. The value is truncated, so at
        /// DPI factor 1, 0.7 + 0.1 = 0.7999999999999999 gives 79 and Manual is checked.
        /// </summary>
        protected void UpdateScaleMenu()
        {
            mnuEditorViewScale200.Checked = mnuEditorViewScale150.Checked = mnuEditorViewScale100.Checked = mnuEditorViewScale80.Checked = mnuEditorViewScale50.Checked = mnuEditorViewScaleManual.Checked = false;
            double ratio = (_useGdiScaleRatio) ? GDIScaleRatio : ScaleRatio;
            switch ((int)(ratio * 100))
            {
                case 200:
                    mnuEditorViewScale200.Checked = true;
                    break;
                case 150:
                    mnuEditorViewScale150.Checked = true;
                    break;
                case 100:
                    mnuEditorViewScale100.Checked = true;
                    break;
                case 80:
                    mnuEditorViewScale80.Checked = true;
                    break;
                case 50:
                    mnuEditorViewScale50.Checked = true;
                    break;
                default:
                    mnuEditorViewScaleManual.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Clears old messages and the error highlight, validates, reports each error and warning
        /// with its related elements, and returns whether the diagram is valid.
        /// </summary>
        protected bool VerifyDiagram()
        {
            ICPDevAppMainWindow mainWindow = (MdiParent as ICPDevAppMainWindow);
            InformationProvider.ClearAllInformation(mainWindow);
            displayErrorRect = new Rectangle(0, 0, 0, 0);
            InformationProvider.AddInformation(Strings.VerificationStarted, MessageNotifier.mnType.mnInformation);
            Validator.Validate(Diagram);
            if (Validator.Errors.Count + Validator.Warnings.Count > 0)
            {
                foreach (ValidationMessage error in Validator.Errors)
                {
                    InformationProvider.AddInformation(error.Message, MessageNotifier.mnType.Error, error.RelatedElements);
                }
                foreach (ValidationMessage warning in Validator.Warnings)
                {
                    InformationProvider.AddInformation(warning.Message, MessageNotifier.mnType.mnWarning, warning.RelatedElements);
                }
            }
            InformationProvider.AddInformation(string.Format(Strings.VerificationFinished, Validator.Errors.Count, Validator.Warnings.Count), MessageNotifier.mnType.mnInformation);
            DrawingPanel.Invalidate();
            return Validator.IsValid;
        }

        /// <summary>
        /// Turns a panel point into diagram units: add the scroll offset, divide by the zoom. Point
        /// x 100 with scroll 300 at zoom 2 gives 200.
        /// </summary>
        protected Point GetRealMouseLocation(Point location)
        {
            double ratio = (_useGdiScaleRatio) ? GDIScaleRatio : ScaleRatio;
            return new Point((int)((location.X + DrawingPanel.HorizontalScroll.Value) / ratio), (int)((location.Y + DrawingPanel.VerticalScroll.Value) / ratio));
        }
        /// <summary>
        /// Inverse of GetRealMouseLocation: subtract the scroll offset, multiply by the zoom.
        /// </summary>
        protected Point GetScreenMouseLocation(Point location)
        {
            double ratio = (_useGdiScaleRatio) ? GDIScaleRatio : ScaleRatio;
            return new Point((int)((location.X - DrawingPanel.HorizontalScroll.Value) * ratio), (int)((location.Y - DrawingPanel.VerticalScroll.Value) * ratio));
        }

        /// <summary>
        /// Valid when the pending element's collision rectangle at the outline position lies inside
        /// the drawing area and overlaps no element, lines included.
        /// </summary>
        protected bool IsValidPlaceForElementOutline()
        {
            Rectangle rect = new Rectangle(_newElementPosition.X + (NewElement.Rectangle.X - NewElement.CollisionRectangle.X), _newElementPosition.Y + (NewElement.Rectangle.Y - NewElement.CollisionRectangle.Y), NewElement.CollisionRectangle.Width, NewElement.CollisionRectangle.Height);
            if (rect.Left < 0 || rect.Right >= BitmapWidth / ScaleRatio || rect.Top < 0 || rect.Bottom >= BitmapHeight / ScaleRatio)
            {
                return false;
            }
            bool isCollidingWithOtherElements = (Diagram.GetAllDrawableElements().FindAll(e => e.CollisionRectangle.IntersectsWith(rect)).Count > 0);
            if (isCollidingWithOtherElements)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Subclasses turn a palette item into a new element; the base returns null.
        /// </summary>
        protected virtual IDrawable GetNewElementFromMenu(IMenuElement menuElement)
        {
            return null;
        }

        /// <summary>
        /// Copies the screen area under the band to the clipboard as an image. The screen point is
        /// built from the parent locations and the palette width, the band is cleared first, and
        /// the editor returns to drawing mode.
        /// </summary>
        protected void CopyDiagramPartAsImage(Rectangle selectionRectangle)
        {
            Point p = this.Parent.Parent.Location;
            p.X += this.Parent.Location.X;
            p.Y += this.Parent.Location.Y;
            p.X -= this.Location.X;
            p.Y -= this.Location.Y;
            if (ItemsTree.Visible == true)
                p.X += ItemsTree.Width;

            p.X += selectionRectangle.X;
            p.Y += selectionRectangle.Y;

            int width = (int)selectionRectangle.Width;
            int height = (int)selectionRectangle.Height;

            _selectionRectangleStartPosition = _selectionRectangleEndPosition = null;
            this.RefreshDiagram();

            Bitmap target = new Bitmap(width, height);
            Graphics g = System.Drawing.Graphics.FromImage(target);
            g.CopyFromScreen(p, new Point(0, 0), new Size(width, height));

            Clipboard.SetImage(target);
            this.Mode = DiagramModeEnum.Drawing;
        }




        #region Menu statusu
        /// <summary>
        /// Shows a menu item's tooltip text in the status bar.
        /// </summary>
        protected void SetHint(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null)
            {
                ((ICPDevAppMainWindow)(MdiParent)).SetStatusMessage(menuItem.ToolTipText);
            }
        }

        protected void ClearHint(object sender, EventArgs e)
        {
            ((ICPDevAppMainWindow)(MdiParent)).SetStatusMessage(string.Empty);
        }
        #endregion

        #region ReportMessage
        protected void ClearReportMessages(ICPDevAppMainWindow mainWindow)
        {
            InformationProvider.ClearAllInformation(mainWindow);
        }
        #endregion

        #region Number of inputs
        protected void IncreaseNumberOfInputs()
        {
            IncreaseDecreaseNumberOfInputs(true);
        }

        protected void DecreaseNumberOfInputs()
        {
            IncreaseDecreaseNumberOfInputs(false);
        }

        /// <summary>
        /// Grows or shrinks the selected function's expandable inputs within 2 to 15; functions
        /// reporting 0 such inputs are left alone. The state is recorded for undo whether or not
        /// anything changed.
        /// </summary>
        protected void IncreaseDecreaseNumberOfInputs(bool increase)
        {
            if (Mode == DiagramModeEnum.Drawing)
            {
                IDrawable element = Diagram.GetSelectedElement();
                if (element is Function)
                {
                    Function function = (Function)element;
                    int numberOfInputs = function.GetNumberOfInputsWithStar();
                    if (numberOfInputs == 0)
                    {
                        return;
                    }
                    else if (increase && numberOfInputs < 15)
                    {
                        function.ChangeNumberOfInputs(numberOfInputs, numberOfInputs + 1);
                        function.NumberOfInputs++;
                        Diagram.EditElement(function);
                        RefreshDiagram();
                    }
                    else if (!increase && numberOfInputs > 2)
                    {
                        function.ChangeNumberOfInputs(numberOfInputs, numberOfInputs - 1);
                        function.NumberOfInputs--;
                        Diagram.EditElement(function);
                        RefreshDiagram();
                    }
                }
                OperationHistory.SaveDiagramState(Diagram);
            }
        }
        #endregion

        #region zoom
        /// <summary>
        /// DPI factor relative to 96; at 120 dpi it is 1.25.
        /// </summary>
        protected float GetSystemScale()
        {
            using (Graphics graphics = base.CreateGraphics())
            {
                return graphics.DpiX / 96f;
            }
        }
        #endregion

        #region mnuMoveP
        /// <summary>
        /// Subclasses that do not use execution order call this to remove the reorder item and its
        /// separator.
        /// </summary>
        protected void RemoveUnnecessaryReorderMenu()
        {
            ToolStrip strip = mnuEditorReorderElements.GetCurrentParent();
            strip.Items.Remove(mnuEditorReorderElements);
            strip.Items.Remove(mnuEditorSeparatorConditionsBefore);
        }

        protected void RemoveUnnecessaryColorMenu()
        {
            ToolStrip strip = mnuEditorViewTypesColors.GetCurrentParent();
            strip.Items.Remove(mnuEditorViewTypesColors);
            strip.Items.Remove(mnuEditorViewHighlightTypes);
            strip.Items.Remove(mnuEditorSeparator2);
        }

        protected void RemoveUnnecessaryPropertiesMenu()
        {
            ToolStrip strip = mnuEditorProperties.GetCurrentParent();
            strip.Items.Remove(mnuEditorProperties);
        }
        #endregion

        #region fastKeys
        protected void MnuEditorShowKeysAltF2_Click(object sender, EventArgs e)
        {
            ShowHideTree();
        }

        protected void MnuEditorShowKeysF2_Click(object sender, EventArgs e)
        {
            ShowPropertiesWindowForElementUnderCursor();
        }

        protected void MnuEditorShowKeysF3_Click(object sender, EventArgs e)
        {
            ShowWindowWithSTCode();
        }

        protected void MnuEditorShowKeysF4_Click(object sender, EventArgs e)
        {
            ReselectElementFromTree();
        }
        #endregion

        #region fniekontrolki
        /// <summary>
        /// Edits the sheet counts; the area is resized only when a value actually changed.
        /// </summary>
        public virtual void ShowPropertiesWindow()
        {
            FormDiagramProperties formDiagramProperties = new FormDiagramProperties();
            formDiagramProperties.SheetsH = SheetsA4Height;
            formDiagramProperties.SheetsW = SheetsA4Width;
            if (formDiagramProperties.ShowDialog() == DialogResult.OK)
            {
                int tmpWidth, tmpHeight;

                tmpHeight = formDiagramProperties.SheetsH;
                tmpWidth = formDiagramProperties.SheetsW;

                bool changeOccurs = ((SheetsA4Width != tmpWidth) || (SheetsA4Height != tmpHeight));

                SheetsA4Height = tmpHeight;
                SheetsA4Width = tmpWidth;
                if (changeOccurs)
                {
                    ResizeDiagramToNewArea();
                }
            }
        }
        #endregion

        #region do_getset_new
        /// <summary>
        /// Execution mode hides the palette and splitter; ExitExecutionMode restores them from
        /// isTreeVisible.
        /// </summary>
        public override void EnterExecutionMode(object onlineManager)
        {
            ItemsTree.Visible = false;
            splitterDiagram.Visible = false;
            Execution.EnterExecutionMode(onlineManager as OnlineWatch);
        }

        public override void ExitExecutionMode()
        {
            Execution.ExitExecutionMode();
            ItemsTree.Visible = isTreeVisible;
            splitterDiagram.Visible = isTreeVisible;
        }


        /// <summary>
        /// After recompilation the palette, pending diagram and undo history are rebuilt through
        /// the Shown handler, then the panel and its children repaint.
        /// </summary>
        public void NotifyProjectRecompiled(Object project)
        {
            FormDiagram_Shown(this, EventArgs.Empty);
            DrawingPanel.Invalidate(true);
        }

        /// <summary>
        /// Recomputes the area from the sheet counts, for example 3 sheets give (int)(3 * 767.5) =
        /// 2302 by 3 * 1048 = 3144 pixels. It then resizes the collision map, reapplies the active
        /// zoom so the scroll area matches, and reloads the palette.
        /// </summary>
        public virtual void ResizeDiagramToNewArea()
        {
            ConstBitmapWidth = (int)(SheetsA4Width * 767.5 );
            ConstBitmapHeight = SheetsA4Height * 1048;
            MapProvider.UpdateValues(BitmapWidth, BitmapHeight, GridSize);
            if (_useGdiScaleRatio)
            {
                ChangeScale(GDIScaleRatio);
            }
            else
            {
                ChangeScale(ScaleRatio);
            }
            RefreshItemsTree();
            DrawingPanel.Invalidate(true);
        }
        #endregion

        /// <summary>
        /// Writes the sheet counts as XML, for example
        /// &lt;diagram&gt;&lt;sheetsWidth&gt;2&lt;/sheetsWidth&gt;&lt;sheetsHeight&gt;2&lt;/sheetsHeight&gt;&lt;/diagram&gt;.
        /// </summary>
        public string SaveEditorPropsToString()
        {
            XmlDocument document = new XmlDocument();
            XmlElement diagram = document.CreateElement("diagram");
            document.AppendChild(diagram);
            XmlElement pages = document.CreateElement("sheetsWidth");
            pages.InnerText = SheetsA4Width.ToString();
            diagram.AppendChild(pages);
            pages = document.CreateElement("sheetsHeight");
            pages.InnerText = SheetsA4Height.ToString();
            diagram.AppendChild(pages);

            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter.Create(sw))
                {
                    document.Save(sw);
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// Applies sheet counts from XML written by SaveEditorPropsToString. Both values must be
        /// present and parse as integers, and the area is resized only when they differ. Empty
        /// input is ignored and malformed XML is reported.
        /// </summary>
        public void LoadDiagramProps(string dane)
        {
            if (string.IsNullOrEmpty(dane))
            {
                return;
            }

            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(dane);
            }
            catch (Exception e)
            {
                (MdiParent as ICPDevAppMainWindow).ReportMessage(new MessageNotifier(MessageNotifier.mnType.Error, e.Message));
                return;
            }

            XmlElement pages = document.SelectSingleNode("/diagram/sheetsWidth") as XmlElement;
            int tmpWidth = SheetsA4Width;
            if (pages != null && Int32.TryParse(pages.InnerText, out tmpWidth))
            {
                pages = document.SelectSingleNode("/diagram/sheetsHeight") as XmlElement;
                int tmpHeight = SheetsA4Height;
                if (pages != null && Int32.TryParse(pages.InnerText, out tmpHeight))
                {
                    if ((SheetsA4Height != tmpHeight) || (SheetsA4Width != tmpWidth))
                    {
                        SheetsA4Width = tmpWidth;
                        SheetsA4Height = tmpHeight;
                        ResizeDiagramToNewArea();
                    }
                }
            }
        }


        /// <summary>
        /// Maps a reported ST line to the element the translator generated it from, where ranges
        /// include MinRange and exclude MaxRange. The element's collision rectangle is outlined in
        /// the report colour and scrolled into view when it is off-screen.
        /// </summary>
        public override void GotoCodeLine(int CodeLine, CompilerReportMode Mode)
        {
            base.GotoCodeLine(CodeLine, Mode);
            List<Map_FileLine_POU> mapper = Translator.GetMapper();
            if (mapper != null)
            {
                Map_FileLine_POU faultRange = mapper.Find(itr => ((CodeLine >= itr.MinRange) && (CodeLine < itr.MaxRange)));
                if (faultRange != null)
                {
                    IParent offendingElement = faultRange.ItemContent as IParent;
                    if (offendingElement != null)
                    {
                        displayErrorRect = offendingElement.CollisionRectangle;
                        displayErrorMode = Mode;

                        Rectangle displayRect = DrawingPanel.DisplayRectangle;
                        // DisplayRectangle's Left and Top are negative while scrolled, so negating
                        // them gives the visible area in diagram pixels.
                        Rectangle visibleRect = new Rectangle(-displayRect.Left, -displayRect.Top, DrawingPanel.Width, DrawingPanel.Height);

                        if (!displayErrorRect.IntersectsWith(visibleRect))
                        {
                            // Centres the element; a panel 800 wide and an element at X 2000 that
                            // is 100 wide give 2000 - 350 = 1650, clamped to the display width.
                            int targetX = Math.Max(0, Math.Min(displayRect.Width, displayErrorRect.X - (visibleRect.Width - displayErrorRect.Width) / 2));
                            int targetY = Math.Max(0, Math.Min(displayRect.Height, displayErrorRect.Y - (visibleRect.Height - displayErrorRect.Height) / 2));
                            DrawingPanel.AutoScrollPosition = new Point(targetX, targetY);
                        }
                        DrawingPanel.Invalidate();
                    }
                    else
                    {
                        (ParentForm as ICPDevAppMainWindow).SetStatusMessage(string.Format("Unable to identify graphic part {0} for line {1} in {2}", offendingElement, CodeLine, ContentName));
                    }
                }
                else
                {
                    (ParentForm as ICPDevAppMainWindow).SetStatusMessage(string.Format("No graphic part found for line {0} of {1}", CodeLine, ContentName));
                    displayErrorRect = new Rectangle(0, 0, 0, 0);
                    DrawingPanel.Invalidate();
                }
            }
            else
            {
                (ParentForm as ICPDevAppMainWindow).SetStatusMessage(string.Format("No source code information for line {0} in {1}", CodeLine, ContentName));
                displayErrorRect = new Rectangle(0, 0, 0, 0);
                DrawingPanel.Invalidate();
            }
        }
        #endregion
    }
}
