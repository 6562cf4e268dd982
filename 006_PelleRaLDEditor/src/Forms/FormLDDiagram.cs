/*
 * Implements the ladder-diagram editor window on top of a general diagram form: the constructor
 * hands the base LD-specific diagram, converter, profile, translator, validator and element
 * factory objects, then attaches clipboard, tooltip, printing and map providers. Each repaint runs
 * the layers in DrawDiagram, and it moves the right power rail to just past the widest element
 * before the lines are drawn. Mouse moves with the left button held start line drags (from a pin
 * or from the left rail), move selected elements or stretch a selection rectangle. The first move
 * without the left button finishes whatever was in progress. Two menu commands wire lines
 * automatically by matching pins at equal Y coordinates, one after each placement and one for the
 * whole diagram. The line-drag state in _lineStart, _drawingLineFromLeftPowerRail and
 * _isLeftPowerRailSelected is shared between the click, move and draw handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Interfaces;
using PelleRa.LDEditor.Classes;
using PelleRa.LDEditor.Classes.Drawable;
using PelleRa.LDEditor.Resources;
using PelleRa.Public;
using PelleRa.SADlg;
using PelleRa.STComp05;

namespace PelleRa.LDEditor.Forms
{
  /// <summary>
  /// The form keeps the rail positions and the line-drag flags as its own state. The diagram, undo
  /// history and providers come from the base form and are reached through its properties.
  /// </summary>
  public class FormLDDiagram : GraphicEditor.Forms.FormDiagram
  {
    #region Constants

    /// <summary>
    /// X of the left power rail in unscaled diagram units. It is also the start X of every line
    /// drawn from the left rail and the width of the hit strips used for both rails.
    /// </summary>
    public const int LEFT_POWER_RAIL_MARGIN = 10;
    /// <summary>
    /// Lower bound for the right rail position: GetMaximumXCoordinate starts from this value, so
    /// the rail is never drawn left of 300 + 40 = 340.
    /// </summary>
    public const int RIGHT_POWER_RAIL_DEFAULT_VALUE = 300;

    #endregion

    #region Properties

    /// <summary>
    /// The getter casts the base diagram with an explicit cast, so storing anything other than an
    /// LDDiagram would make later reads throw InvalidCastException.
    /// </summary>
    public new LDDiagram Diagram
    {
      get { return (LDDiagram)base.Diagram; }
      set { base.Diagram = value; }
    }
    /// <summary>
    /// Same explicit-cast rule as Diagram: the base profile must hold an LDProfile.
    /// </summary>
    public new LDProfile Profile
    {
      get { return (LDProfile)base.Profile; }
      set { base.Profile = value; }
    }
    /// <summary>
    /// DrawRightPowerRail overwrites the backing field on every paint, so a value set here lasts
    /// only until the next repaint.
    /// </summary>
    public int RightPowerRailX
    {
      get { return _rightPowerRailX; }
      set { _rightPowerRailX = value; }
    }
    /// <summary>
    /// The menu check mark is the single source of this setting. The constructor loads it from user
    /// config, and the menu click and F5 toggle it.
    /// </summary>
    public bool AutomaticConnections
    {
      get { return mnuEditorAutomaticConnections.Checked; }
    }
    /// <summary>
    /// The base constant is scaled and truncated. For example, a constant height of 1000 at
    /// ScaleRatio 1.5 gives 1500.
    /// </summary>
    public override int BitmapHeight
    {
      get { return (int)(ConstBitmapHeight * ScaleRatio); }
    }
    public override int BitmapWidth
    {
      get { return (int)(ConstBitmapWidth * ScaleRatio); }
    }

    #endregion

    #region Fields

    /// <summary>
    /// Recomputed in DrawRightPowerRail; the initial value only matters before the first paint.
    /// </summary>
    private int _rightPowerRailX = RIGHT_POWER_RAIL_DEFAULT_VALUE;
    /// <summary>
    /// Set by a left click inside the left rail strip. It paints the rail red and lets the next
    /// left drag start a line from the rail, and it is cleared once such a line is connected.
    /// </summary>
    private bool _isLeftPowerRailSelected;
    /// <summary>
    /// True while a line is being dragged out of the left rail. It drives the preview in
    /// DrawTemporaryConnections and selects the left-rail branch when the drag ends in
    /// DrawingPanel_MouseMove.
    /// </summary>
    private bool _drawingLineFromLeftPowerRail;

    /// <summary>
    /// LD-only menu entries, created and appended to the Editor menu in InitializeComponent.
    /// </summary>
    protected System.Windows.Forms.ToolStripSeparator mnuEditorConnectionsSeparator;
    protected System.Windows.Forms.ToolStripMenuItem mnuEditorAutomaticConnections;
    protected System.Windows.Forms.ToolStripMenuItem mnuEditorCreateConnections;
    protected System.Windows.Forms.ToolStripMenuItem mnuEditorAutomaticFunctionVariants;

    #endregion

    #region Constructor

    /// <summary>
    /// The order of calls matters here. InitializeComponent must create the menu items before
    /// SetMenuItems trims the menu and before the config values set their check marks. The map
    /// provider is built after the form exists because it takes the scaled bitmap size and grid
    /// size.
    /// </summary>
    public FormLDDiagram()
      : base(6, new LDDiagram(),
        new LDConverter(), new LDProfile(), new LDTranslator(), new LDValidator(), new LDElementsFactory())
    {
      InitializeComponent();
      SetMenuItems();

      ClipboardProvider = new LDDiagramClipboardProvider(this);
      TooltipProvider = new LDDiagramTooltipProvider(this);
      PrintingProvider = new LDDiagramPrintintProvider(this);
      MapProvider = new LDDiagramMapProvider(BitmapWidth, BitmapHeight, GridSize, this);
      // Stored settings are read as integers, and any nonzero value means on. If a key is absent,
      // automatic connections default to on, function variants to off and line values to shown.
      mnuEditorAutomaticConnections.Checked = ConfigManager.DefaultUsr.ReadConfigInt(
        "PelleRa.LDEditor.1.AutomaticConnections", 1) != 0;
      mnuEditorAutomaticFunctionVariants.Checked = ConfigManager.DefaultUsr.ReadConfigInt(
        "PelleRa.LDEditor.1.AutomaticFunctionVariants", 0) != 0;
      Execution.ShowValues = ConfigManager.DefaultUsr.ReadConfigInt(
        "PelleRa.LDEditor.1.ShowLineValues", 1) != 0;
      // Gives the validator a reference to this form before the first refresh.
      Validator.ParentForm = this;
      Refresh();
    }

    #endregion

    #region Methods

    #region DrawDiagram

    /// <summary>
    /// Painting order sets the layering: grid aids first, then rails, elements and lines over them,
    /// then the outline of the element being placed, previews, the selection rectangle, breakpoints
    /// and the online indicator on top. DrawRightPowerRail must run before DrawLines, because it
    /// moves the ends of dangling lines to the new rail position.
    /// </summary>
    protected override void DrawDiagram()
    {
      DrawSubsidiaryPoints();
      DrawSubsidiaryLines();
      DrawLeftPowerRail();
      DrawRightPowerRail();
      DrawElements();
      DrawLines();
      DrawElementOutline();
      DrawTemporaryConnections();
      DrawSelectionRectangle();
      DrawBreakpoints();
      ShowOnlineAvailability();
    }

    /// <summary>
    /// Draws the element that is being placed at the current cursor position. The element is
    /// redrawn every paint so that its validity colouring follows the mouse.
    /// </summary>
    protected override void DrawElementOutline()
    {
      if (NewElement == null) return;

      // The rectangle is rebuilt at _newElementPosition with its original width and height, so
      // only the position changes while the user hovers.
      NewElement.IsInvalid = !IsValidPlaceForElementOutline();
      NewElement.Rectangle = new Rectangle(
        _newElementPosition.X, _newElementPosition.Y,
        NewElement.Rectangle.Width, NewElement.Rectangle.Height);
      NewElement.Draw(_graphics, ScaleRatio, Mode);

      // Elements with pins get their Input and Output pins drawn one by one for the kind that
      // matches. The first matching type test wins.
      if (NewElement is LDFunctionBlock)
      {
        LDFunctionBlock functionBlock = NewElement as LDFunctionBlock;

        foreach (Input input in functionBlock.Inputs)
        {
          input.Draw(_graphics, ScaleRatio, Mode);
        }

        foreach (Output output in functionBlock.Outputs)
        {
          output.Draw(_graphics, ScaleRatio, Mode);
        }
      }
      else if (NewElement is Classes.Drawable.Variable)
      {
        Classes.Drawable.Variable variable = NewElement as Classes.Drawable.Variable;

        // A variable may have only an input or only an output, so each pin is drawn only when
        // present.
        if (variable.Input != null)
        {
          variable.Input.Draw(_graphics, ScaleRatio, Mode);
        }
        if (variable.Output != null)
        {
          variable.Output.Draw(_graphics, ScaleRatio, Mode);
        }
      }
      else if (NewElement is LDFunction)
      {
        LDFunction function = NewElement as LDFunction;

        foreach (Input input in function.Inputs)
        {
          input.Draw(_graphics, ScaleRatio, Mode);
        }

        foreach (Output output in function.Outputs)
        {
          output.Draw(_graphics, ScaleRatio, Mode);
        }
      }
      else if (NewElement is VarConst)
      {
        VarConst varConst = NewElement as VarConst;

        // The body is drawn first. Then only the pin that matches the subtype is drawn: the input
        // for an OutputVariable, the output for a Constant.
        varConst.Draw(_graphics, ScaleRatio, Mode);

        if (NewElement is OutputVariable)
        {
          OutputVariable outputVariable = NewElement as OutputVariable;

          outputVariable.Input.Draw(_graphics, ScaleRatio, Mode);
        }
        else if (NewElement is Constant)
        {
          Constant constant = NewElement as Constant;

          constant.Output.Draw(_graphics, ScaleRatio, Mode);
        }
      }
      else
      {
        // Element kinds without pin handling get only a rectangle outline: black where placement
        // is valid, red where it is not.
        _graphics.DrawRectangle(IsValidPlaceForElementOutline() ?
          Pens.Black : Pens.Red,
          new Rectangle(
            _newElementPosition.X, _newElementPosition.Y,
            NewElement.Rectangle.Width, NewElement.Rectangle.Height).WithScale(ScaleRatio));
      }
    }

    /// <summary>
    /// The height is converted back to unscaled units, less one pixel, then scaled again so the
    /// rail spans the whole bitmap. For example, BitmapHeight 1500 at ratio 1.5 gives 999 before
    /// rescaling. The pen is 2 wide and red while the rail is selected.
    /// </summary>
    protected void DrawLeftPowerRail()
    {
      _graphics.DrawLine(new Pen(
        _isLeftPowerRailSelected ? Brushes.Red : Brushes.Black, 2),
        new Point(LEFT_POWER_RAIL_MARGIN, 0).WithScale(ScaleRatio),
        new Point(LEFT_POWER_RAIL_MARGIN, (int)(BitmapHeight / ScaleRatio) - 1).WithScale(ScaleRatio));
    }

    protected void DrawRightPowerRail()
    {
      // The old X is kept so that line ends that were attached to the previous rail position can
      // be found after the field is overwritten.
      int previousRightPowerRailX = _rightPowerRailX;
      // Forty units to the right of the furthest output, branch point pin or output variable. If
      // every right edge is at most 300, the rail lands at 340; a right edge of 350 puts it at
      // 390.
      _rightPowerRailX = GetMaximumXCoordinate() + 40;
      _graphics.DrawLine(new Pen(Brushes.Black, 2),
        new Point(_rightPowerRailX, 0).WithScale(ScaleRatio),
        new Point(_rightPowerRailX, (int)(BitmapHeight / ScaleRatio) - 1).WithScale(ScaleRatio));

      // Only lines that end exactly on the old rail X and have no next element are moved to the
      // new X, keeping their Y. Lines ending in a pin stay where they are.
      Diagram.GetElements<Line>()
      .FindAll(l => l.To.X == previousRightPowerRailX && l.NextElement == null)
      .ForEach(l => l.To = new Point(_rightPowerRailX, l.To.Y));
    }

    protected override void DrawTemporaryConnections()
    {
      base.DrawTemporaryConnections();

      if (_drawingLineFromLeftPowerRail)
      {
        // _lastMousePosition is stored in unscaled units, so it is scaled here before drawing.
        Point mousePosition = _lastMousePosition.WithScale(ScaleRatio);
        // The preview runs horizontally from the left rail at the cursor's height to the cursor,
        // with both ends rounded to the grid.
        _graphics.DrawLine(DiagramHelpers.GetPenForDrawingTemporaryConnections(),
          new Point(LEFT_POWER_RAIL_MARGIN.WithScale(ScaleRatio), mousePosition.Y)
          .Round(GridSize),
          mousePosition.Round(GridSize));
      }
      // While elements are being moved, previews show the rail links they would need. Only the
      // first input and first output of each moved element are checked.
      if (_movedElements.Count > 0)
      {
        foreach (IDrawable element in _movedElements)
        {
          IParent parent = element as IParent;
          if (parent != null)
          {
            List<Input> inputs = Diagram.GetInputsForElement(parent);
            if (inputs.Count > 0)
            {
              Input elementInput = inputs[0];
              // If the input is fed by a line but the diagram finds no output behind that line,
              // the preview is drawn from the left rail at the input's height.
              if (elementInput.PreviousElement is Line &&
                Diagram.GetOutputForConnectableElement(elementInput) == null)
              {
                _graphics.DrawLine(DiagramHelpers.GetPenForDrawingTemporaryConnections(),
                  new Point(LEFT_POWER_RAIL_MARGIN.WithScale(ScaleRatio),
                  elementInput.GetConnectionPoint().Y).Round(GridSize),
                  elementInput.GetConnectionPoint().Round(GridSize));
              }
            }

            List<Output> outputs = Diagram.GetOutputsForElement(parent);
            if (outputs.Count > 0)
            {
              Output elementOutput = outputs[0];
              // If the output feeds a line that reaches no input, the preview runs from the output
              // to the right rail at the same height.
              if (elementOutput.NextElement is Line &&
                Diagram.GetInputsForConnectableElement(elementOutput).Count == 0)
              {
                _graphics.DrawLine(DiagramHelpers.GetPenForDrawingTemporaryConnections(),
                  elementOutput.GetConnectionPoint().Round(GridSize),
                  new Point(RightPowerRailX, elementOutput.GetConnectionPoint().Y).Round(GridSize));
              }
            }
          }
        }
      }
    }
    #endregion


    /// <summary>
    /// Function blocks and functions get the next execution number, one above the highest among
    /// existing blocks. Blocks numbered 1, 4 and 2 give 5, and an empty diagram gives 1.
    /// </summary>
    protected override IDrawable GetNewElementFromMenu(IMenuElement menuElement)
    {
      IDrawable element = null;
      int maxExecNumber = 0;
      foreach (Block block in Diagram.GetElements<Block>())
      {
        maxExecNumber = Math.Max(block.ExecutionNumber, maxExecNumber);
      }

      maxExecNumber++;

      if (menuElement is InputInfo)
      {
        element = new Contact((InputInfo)menuElement);
      }
      else if (menuElement is OutputInfo && ((OutputInfo)menuElement).Name != "variable")
      {
        element = new Coil((OutputInfo)menuElement);
      }
      else if (menuElement is ConstantInfo)
      {
        element = new Constant((ConstantInfo)menuElement);
      }
      else if (menuElement is OutputInfo)
      {
        element = new OutputVariable((OutputInfo)menuElement);
      }
      else if (menuElement is BlockInfo)
      {
        element = new LDFunctionBlock((BlockInfo)menuElement, maxExecNumber);
      }
      else if (menuElement is FunctionInfo)
      {
        element = new LDFunction((FunctionInfo)menuElement, maxExecNumber);
      }
      else if (menuElement is FunctionsInfo)
      {
        element = new LDFunction((FunctionsInfo)menuElement, maxExecNumber);
      }
      else if (menuElement is CommentInfo)
      {
        element = new LDComment((CommentInfo)menuElement);
      }
      // Returns null when the menu element matches none of the tested types.
      return element;
    }

    #region Event functions for the drawing panel

    protected override void AddNewElement(Point mouseLocation)
    {
      // The placed element is captured before the base call, so the wiring below works on it
      // whatever the base leaves in NewElement. The explicit cast throws if that element is not an
      // IParent.
      IParent oldElement = (IParent)NewElement;
      base.AddNewElement(mouseLocation);
      // With automatic connections on, the element is wired at once and placement mode ends after
      // one element. With it off, NewElement is left as the base call leaves it.
      if (AutomaticConnections)
      {
        UpdateConnectionsAfterAddingElement(oldElement);
        NewElement = null;
      }
    }

    protected override void FormDiagram_KeyDown(object sender, KeyEventArgs e)
    {
      // Base key handling runs first. F5 toggles and stores the automatic-connections setting, and
      // the bracket keys change the number of inputs.
      base.FormDiagram_KeyDown(sender, e);

      switch (e.KeyCode)
      {
        case System.Windows.Forms.Keys.F5:
          MnuEditorAutomaticConnections_Click(sender, e);
          break;
        case Keys.OemOpenBrackets:
          DecreaseNumberOfInputs();
          break;
        case Keys.OemCloseBrackets:
          IncreaseNumberOfInputs();
          break;
        default:
          break;
      }
    }

    protected override void PnlDiagram_MouseClick(object sender, MouseEventArgs e)
    {
      base.PnlDiagram_MouseClick(sender, e);

      Point mousePosition = GetRealMouseLocation(e.Location);
      IDrawable clickedElement = Diagram.GetElement(mousePosition);
      // The hit strip covers x from 5 to 15, a band of 10 units around the rail at x 10.
      Rectangle leftPowerRailRectangle =
        new Rectangle(5, 0, LEFT_POWER_RAIL_MARGIN, BitmapHeight);

      // Any click that is not a left click inside the strip deselects the rail.
      _isLeftPowerRailSelected = e.Button == MouseButtons.Left &&
        Coordinate.IsInRectangle(mousePosition, leftPowerRailRectangle);

      RefreshDiagram();

      // A right click on a pin of an LDFunction or LDFunctionBlock toggles its negation. Negate
      // then acts only on BOOL Input or Output pins.
      if (e.Button == MouseButtons.Right)
      {
        if (clickedElement is Input ||
          clickedElement is Output ||
          clickedElement is EnControlInput)
        {
          IParent parent = null;

          if (clickedElement is Input)
          {
            Input input = (Input)clickedElement;
            parent = input.Parent;
          }
          else if (clickedElement is Output)
          {
            Output output = (Output)clickedElement;
            parent = output.Parent;
          }
          else if (clickedElement is EnControlInput)
          {
            EnControlInput enControlInput = (EnControlInput)clickedElement;
            parent = enControlInput.Parent;
          }

          if (parent != null)
          {
            if (parent is LDFunction || parent is LDFunctionBlock)
            {
              Negate(clickedElement);
            }
          }
        }
      }
    }

    /// <summary>
    /// Pins of any type other than BOOL are left unchanged.
    /// </summary>
    protected void Negate(IDrawable element)
    {
      if (element is Input)
      {
        Input input = (Input)element;
        if (input.Type == BuildInTypeInfo.BOOL)
        {
          NegateInput(input);
        }
      }
      else if (element is Output)
      {
        Output output = (Output)element;
        if (output.Type == BuildInTypeInfo.BOOL)
        {
          NegateOutput(output);
        }
      }
    }

    protected void NegateInput(Input input)
    {
      // The state is changed and reported to the diagram before the undo snapshot is taken, so the
      // history records the negated state; then the view is repainted.
      input.Negated = !input.Negated;
      Diagram.EditElement(input);
      OperationHistory.SaveDiagramState(Diagram);
      RefreshDiagram();
    }

    protected void NegateOutput(Output output)
    {
      // Same sequence as NegateInput: toggle, report the edit, save the undo state, repaint.
      output.Negated = !output.Negated;
      Diagram.EditElement(output);
      OperationHistory.SaveDiagramState(Diagram);
      RefreshDiagram();
    }

    protected override void DrawingPanel_MouseMove(object sender, MouseEventArgs e)
    {
      Point mousePosition = GetRealMouseLocation(e.Location);
      IDrawable itemUnderCursor = Diagram.GetElement(mousePosition);
      List<IDrawable> selectedElements = Diagram.GetSelectedElements();
      // Remembered for DrawTemporaryConnections, which draws the left-rail preview up to this
      // point.
      _lastMousePosition = mousePosition;

      UpdateNewElementPosition(mousePosition);
      ((ICPDevAppMainWindow)MdiParent).SetStatusMessage(string.Format("{0}:{1}", mousePosition.X, mousePosition.Y));

      // A held left button means a drag is in progress. Any move without it is treated as the
      // release that finishes the drag.
      if (e.Button == MouseButtons.Left)
      {
        if (Mode == DiagramModeEnum.LineDrawing ||
          Mode == DiagramModeEnum.ConditionalJumpDrawing)
        {
          // Repaints on every move while a line is being dragged, so the preview follows the
          // cursor.
          if (_lineStart != null || _drawingLineFromLeftPowerRail)
          {
            RefreshDiagram();
          }

          bool isSelectionRectangleDrawing = _selectionRectangleStartPosition != null;


          // A line may start from a pin under the cursor only when nothing is selected.
          bool shouldStartLinesFromNowhere = (selectedElements == null ||
            selectedElements.Count == 0) && (
            itemUnderCursor is Output ||
            itemUnderCursor is Input ||
            itemUnderCursor is BranchPointInputOrOutput);

          // A line may also start from a single selected pin, even if the cursor has left it.
          bool shouldStartLineFromElementOrConnectionPoint =
            selectedElements.Count == 1 && (
            selectedElements[0] is Output ||
            selectedElements[0] is Input ||
            selectedElements[0] is BranchPointInputOrOutput);

          // A drag starts from the left rail when no line is in progress and either the cursor is
          // left of x 15 (the right edge of the click strip, 5 + 10) or the rail was selected.
          bool shouldEndLinesInPowerRail = _lineStart == null &&
            (mousePosition.X < 15 || _isLeftPowerRailSelected);

          // Priority order: starting a line, then moving the selection, then the selection
          // rectangle. No line starts while a rectangle is being drawn.
          if (!isSelectionRectangleDrawing &&
            (shouldStartLinesFromNowhere ||
            shouldStartLineFromElementOrConnectionPoint ||
            shouldEndLinesInPowerRail))
          {
            IDrawable dragSource = shouldStartLineFromElementOrConnectionPoint ?
              selectedElements[0] : itemUnderCursor;

            // The rail case is checked first, so dragging near the left edge starts from the rail
            // even when a pin is under the cursor.
            if (shouldEndLinesInPowerRail)
            {
              _drawingLineFromLeftPowerRail = true;
            }
            else if (CanStartDrawingLine(itemUnderCursor, selectedElements, dragSource))
            {
              DrawingLineStart(dragSource);
            }
          }
          else if (selectedElements != null && selectedElements.Count > 0)
          {
            // A lone selected line is never moved; lines move only as part of a multiple
            // selection.
            bool shouldMovedSingleElement = selectedElements.Count == 1 &&
              !(selectedElements[0] is Line);

            bool shouldMoveMultipleElements = selectedElements.Count > 1;

            if (shouldMovedSingleElement || shouldMoveMultipleElements)
            {
              MovingElements(mousePosition, selectedElements, false);
            }
          }
          else if (NewElement == null && _lineStart == null && !_drawingLineFromLeftPowerRail)
          {
            // The first move records both corners. Later moves extend the end corner and repaint.
            if (_selectionRectangleStartPosition == null)
            {
              _selectionRectangleStartPosition = mousePosition;
              _selectionRectangleEndPosition = mousePosition;
            }
            else
            {
              _selectionRectangleEndPosition = mousePosition;
              RefreshDiagram();
            }
          }
        }
      }
      else // e.Button != MouseButtons.Left
      {
        if (Mode == DiagramModeEnum.LineDrawing)
        {
          // The right rail hit strip runs from five units left of the rail for a width of 10. A
          // rail at 340 gives x 335 to 345.
          Rectangle rightPowerRailRectangle =
            new Rectangle(RightPowerRailX - 5, 0, LEFT_POWER_RAIL_MARGIN, BitmapHeight);

          // A drag may end on an Input, an Output or a branch point pin, or on either rail.
          bool endLineInValidElement = itemUnderCursor != null && (
            itemUnderCursor is Input|| itemUnderCursor is Output ||
            itemUnderCursor is BranchPointInputOrOutput);

          bool isCursorInsideTheRightPowerRail =
            Coordinate.IsInRectangle(mousePosition, rightPowerRailRectangle);

          bool isCursorInsideTheLeftPowerRail = mousePosition.X < 15;

          // Finishing a move takes priority over finishing a line. The undo state is saved after
          // the elements are placed.
          if (_movedElements.Count > 0)
          {
            MovingElementEnd();
            OperationHistory.SaveDiagramState(Diagram);
            RefreshDiagram();
          }
          else if (_lineStart != null || _drawingLineFromLeftPowerRail)
          {
            if (endLineInValidElement ||
              isCursorInsideTheRightPowerRail || isCursorInsideTheLeftPowerRail)
            {
              List<IDrawable> allElements = Diagram.GetAllDrawableElements();

              // A null argument stands in for a rail. A drag from the left rail connects to the
              // selected Input or branch point pin, found by its selection flag and not by the
              // cursor. A drag to the right rail passes a null end.
              if (_drawingLineFromLeftPowerRail || isCursorInsideTheRightPowerRail)
              {
                IConnectable lineEnd = null;
                if (!isCursorInsideTheRightPowerRail)
                {
                  // Find returns null when no such pin is selected. A found element that is not
                  // IConnectable makes the cast throw.
                  lineEnd = (IConnectable)allElements.Find(el => el.IsSelected &&
                  (el is Input || el is BranchPointInputOrOutput));
                }
                Diagram.ConnectElements(_lineStart, lineEnd, allElements,
                  MapProvider, ElementsFactory);
              }
              else if (isCursorInsideTheLeftPowerRail)
              {
                // A drag that ends at the left rail passes null as the start and the dragged pin
                // as the end.
                Diagram.ConnectElements(null, _lineStart, allElements,
                  MapProvider, ElementsFactory);
              }

              // DrawingLineEnd runs for every valid end, including a plain pin-to-pin drag, which
              // makes no ConnectElements call here.
              DrawingLineEnd();

              // Clearing all three drag flags keeps the next drag from reusing this one's origin.
              _lineStart = null;
              _isLeftPowerRailSelected = false;
              _drawingLineFromLeftPowerRail = false;
              RefreshDiagram();
            }
          }
        }

        // A line drag released away from a valid target is dropped here without connecting.
        if (_lineStart != null)
        {
          _lineStart = null;
          RefreshDiagram();
        }

        if (_drawingLineFromLeftPowerRail)
        {
          _drawingLineFromLeftPowerRail = false;
          RefreshDiagram();
        }

        TooltipProvider.ShowForElement(Diagram.GetElement(mousePosition));

        // The meaning of a finished rectangle depends on the mode: in ConditionalJumpDrawing it
        // copies that area as an image, and in LineDrawing it completes a selection.
        if (_selectionRectangleStartPosition != null)
        {
          Rectangle selectionRectangle = PrepareSelectionRectangle();

          if (Mode == DiagramModeEnum.ConditionalJumpDrawing)
          {
            CopyDiagramPartAsImage(selectionRectangle);
          }
          else if (Mode == DiagramModeEnum.LineDrawing)
          {
            DrawingSelectionRectangleEnd(selectionRectangle);
          }
        }
      }
    }

    #endregion

    #region Event functions for menus

    protected void MnuEditorCreateConnections_Click(object sender, EventArgs e)
    {
      // Only the check mark is cleared; the stored setting is not written, so the next window
      // opened reads the saved value again.
      mnuEditorAutomaticConnections.Checked = false;
      // First pass: every input without a previous element is linked to the nearest free output on
      // its left at exactly the same Y, or to the left rail.
      List<Input> inputsWithoutPrevElement = Diagram.GetAllInputs()
        .FindAll(i => i.PreviousElement == null);
      List<Input> inputsWithPrevElementIsBlock = Diagram
        .GetAllInputsWithOnlyFirstBlockInputs();
      foreach (var input in inputsWithoutPrevElement)
      {
        int yCoordinate = input.GetConnectionPoint().Y;

        // The candidate outputs are recomputed for each input. An output linked in an earlier
        // iteration now has a NextElement, so it fails the free-output test, and each output feeds
        // at most one input in this pass.
        List<Output> outputsWithLowerXcoordinate = Diagram.GetAllOutputs()
          .FindAll(o =>
          {
            if (o.GetConnectionPoint().Y == yCoordinate)
              return o.GetConnectionPoint().X < input.GetConnectionPoint().X;

            return false;
          });
        // Sorting by descending X makes the first entry the nearest output on the left. For an
        // input at (200, 40) with outputs at x 80, 150 and 250 on y 40, the candidates are 80 and
        // 150, and 150 is chosen.
        outputsWithLowerXcoordinate.Sort((a, b) =>
          b.GetConnectionPoint().X.CompareTo(a.GetConnectionPoint().X));

        var outputForInput = outputsWithLowerXcoordinate.Count > 0 ?
          outputsWithLowerXcoordinate[0] : null;

        // Without an output on its left, an input is wired from the left rail only if it is in the
        // list returned by GetAllInputsWithOnlyFirstBlockInputs.
        var outputIsNullAndContainsInputBlock = outputForInput == null &&
          inputsWithPrevElementIsBlock.Contains(input);

        var outputNotNullAndNoNextElement = outputForInput != null &&
          outputForInput.NextElement == null;

        if (outputIsNullAndContainsInputBlock ||
          outputNotNullAndNoNextElement)
        {
          // A link between two function block pins is skipped unless both pins have Number 0.
          if (!(outputForInput != null &&
            outputForInput.Parent is LDFunctionBlock &&
            input != null && input.Parent is LDFunctionBlock &&
            (outputForInput.Number != 0 || input.Number != 0)))
          {
            Line newLineElement = new LDLine()
            {
              From = outputForInput != null ?
              outputForInput.GetConnectionPoint() :
              new Point(LEFT_POWER_RAIL_MARGIN, input.GetConnectionPoint().Y),
              To = input.GetConnectionPoint(),
              PreviousElement = outputForInput,
              NextElement = input
            };

            // Both directions of the link are set. Lines from the left rail have no previous
            // element, so only the input side is set for them.
            newLineElement.NextElement.PreviousElement = newLineElement;
            if (outputForInput != null)
            {
              newLineElement.PreviousElement.NextElement = newLineElement;
            }

            Diagram.Elements.Add(newLineElement);
          }
        }
      }
      // Second pass: for each Y, only the rightmost output (EnControlOutput excluded) is a
      // candidate for a line to the right rail. Outputs at x 150 and 220 on y 40 leave only 220.
      Dictionary<int, Output> outputsWithBiggestXCoordinate = new Dictionary<int, Output>();

      foreach (var output in Diagram.GetAllOutputsWithOnlyFirstBlockOutputs())
      {
        if (!(output is EnControlOutput))
        {
          int outputYCoordinate = output.GetConnectionPoint().Y;
          if (!outputsWithBiggestXCoordinate.ContainsKey(outputYCoordinate))
          {
            outputsWithBiggestXCoordinate.Add(outputYCoordinate, output);
          }
          else if (output.GetConnectionPoint().X >
            outputsWithBiggestXCoordinate[outputYCoordinate].GetConnectionPoint().X)
          {
            outputsWithBiggestXCoordinate[outputYCoordinate] = output;
          }
        }
      }

      foreach (var keyValuePair in outputsWithBiggestXCoordinate)
      {
        // The rightmost output gets a rail line only if it is still free and its parent is not a
        // Constant, LDFunction or LDFunctionBlock.
        if (keyValuePair.Value.NextElement == null &&
          !(keyValuePair.Value.Parent is Constant) &&
          !(keyValuePair.Value.Parent is LDFunction) &&
          !(keyValuePair.Value.Parent is LDFunctionBlock))
        {
          Line newLineElement = new LDLine()
          {
            From = keyValuePair.Value.GetConnectionPoint(),
            To = new Point(RightPowerRailX, keyValuePair.Key),
            PreviousElement = keyValuePair.Value
          };

          newLineElement.PreviousElement.NextElement = newLineElement;

          Diagram.Elements.Add(newLineElement);
        }
      }
      RefreshDiagram();
    }

    /// <summary>
    /// Wires a newly placed element to its neighbours at matching Y coordinates. A Constant and an
    /// OutputVariable each get at most one line. Every other element except a BranchPoint gets its
    /// first input linked leftward, its first output linked rightward, and extra pins linked to
    /// constants or output variables.
    /// </summary>
    protected void UpdateConnectionsAfterAddingElement(IParent element)
    {
      if (element is Constant)
      {
        Constant constant = (Constant)element;
        Output constantOutput = constant.Output;
        // The first input returned on the constant's Y with a larger X is taken. It is linked only
        // if it is free and belongs to a function or function block.
        var inputsWithHigherXCoord = Diagram.GetInputsByYCoordinateSortedByXCoordinate(
          constantOutput.GetConnectionPoint().Y)
          .Find(i => i.GetConnectionPoint().X > constantOutput.GetConnectionPoint().X);
        if (inputsWithHigherXCoord != null &&
          inputsWithHigherXCoord.PreviousElement == null &&
          (inputsWithHigherXCoord.Parent is LDFunctionBlock ||
          inputsWithHigherXCoord.Parent is LDFunction))
        {
          Line lineElement = new LDLine()
          {
            From = constantOutput.GetConnectionPoint(),
            To = inputsWithHigherXCoord.GetConnectionPoint(),
            PreviousElement = constantOutput,
            NextElement = inputsWithHigherXCoord
          };

          inputsWithHigherXCoord.PreviousElement = lineElement;
          constantOutput.NextElement = lineElement;
          Diagram.Elements.Add(lineElement);
          return;
        }
      }
      else if (element is OutputVariable)
      {
        OutputVariable ovElement = (OutputVariable)element;
        Input ovInput = ovElement.Input;
        int yCoordinate = ovInput.GetConnectionPoint().Y;

        // For an OutputVariable, the nearest output on its left at the same Y is chosen by the
        // same descending-X sort as in MnuEditorCreateConnections_Click.
        List<Output> outputsWithLowerXcoordinate = Diagram.GetAllOutputs()
        .FindAll(o =>
        {
          if (o.GetConnectionPoint().Y == yCoordinate)
            return o.GetConnectionPoint().X < ovInput.GetConnectionPoint().X;

          return false;
        });
        outputsWithLowerXcoordinate.Sort((a, b) =>
          b.GetConnectionPoint().X.CompareTo(a.GetConnectionPoint().X));

        var outputForInput = outputsWithLowerXcoordinate.Count > 0 ?
          outputsWithLowerXcoordinate[0] : null;

        if (outputForInput != null && outputForInput.NextElement == null &&
          (outputForInput.Parent is LDFunctionBlock ||
          outputForInput.Parent is LDFunction))
        {
          Line lineElement = new LDLine()
          {
            From = outputForInput.GetConnectionPoint(),
            To = ovInput.GetConnectionPoint(),
            PreviousElement = outputForInput,
            NextElement = ovInput
          };

          ovInput.PreviousElement = lineElement;
          outputForInput.NextElement = lineElement;
          Diagram.Elements.Add(lineElement);
          return;
        }
      }
      else if (!(element is BranchPoint) && !(element is OutputVariable))
      {
        List<Input> elementInputs = Diagram.GetInputsForElement(element);
        List<Output> elementOutputs = Diagram.GetOutputsForElement(element);

        // Sorting by Number makes index 0 the lowest-numbered pin on each side, which is the one
        // joined to the rung.
        elementInputs.Sort((a, b) => a.Number.CompareTo(b.Number));
        elementOutputs.Sort((a, b) => a.Number.CompareTo(b.Number));

        // Split lines are removed only at the end, because the output-side search below must still
        // find the same original line that the input side split.
        List<Line> linesToBeRemoved = new List<Line>();

        if (elementInputs.Count > 0)
        {
          Input elementInput = elementInputs[0];

          var yCoordinate = elementInput.GetConnectionPoint().Y;

          // A line that passes through the input's connection point is split. For an existing line
          // (10,40)-(340,40) and a contact with its input at x 100 and output at x 140, this
          // creates (10,40)-(100,40) here and (140,40)-(340,40) on the output side, then removes
          // the original.
          Line sameYCoordinate = Diagram.GetElements<Line>().Find(l =>
          Coordinate.IsInLine(elementInput.GetConnectionPoint(), l.From, l.To));

          var prevElementForElementInput =
            Diagram.GetOutputOrBranchPointForConnectableElement(elementInput);

          // If the lookup returns the input itself, this is treated as having no source on the
          // left.
          if (prevElementForElementInput == elementInput)
          {
            prevElementForElementInput = null;
          }

          if (sameYCoordinate != null)
          {
            // The Contains check keeps the same line from being listed twice when both pins lie on
            // it.
            if (!linesToBeRemoved.Contains(sameYCoordinate))
            {
              linesToBeRemoved.Add(sameYCoordinate);
            }

            Line newLineElement = new LDLine()
            {
              From = sameYCoordinate.From,
              To = elementInput.GetConnectionPoint(),
              PreviousElement = sameYCoordinate.PreviousElement,
              NextElement = elementInput
            };
            elementInput.PreviousElement = newLineElement;
            // The new first half takes over the original line's source; a line from the left rail
            // has none to relink.
            if (sameYCoordinate.PreviousElement != null)
            {
              sameYCoordinate.PreviousElement.NextElement = newLineElement;
            }

            Diagram.Elements.Add(newLineElement);
          }
          else if (prevElementForElementInput == null)
          {
            Line newLineElement = new LDLine()
            {
              From = new Point(
                LEFT_POWER_RAIL_MARGIN, yCoordinate),
              To = elementInput.GetConnectionPoint(),
              NextElement = elementInput
            };

            elementInput.PreviousElement = newLineElement;

            Diagram.Elements.Add(newLineElement);
          }

          // Inputs after the first are linked only to the nearest Constant output on their left
          // that is still free.
          if (elementInputs.Count > 1)
          {
            for (int i = 1; i < elementInputs.Count; i++)
            {
              Input inputToCheck = elementInputs[i];
              var yCoord = inputToCheck.GetConnectionPoint().Y;

              List<Output> outputsWithLowerXcoordForEInput =
                Diagram.GetAllOutputs().FindAll(o =>
                {
                  if (o.GetConnectionPoint().Y == yCoord)
                    return o.GetConnectionPoint().X <

                    inputToCheck.GetConnectionPoint().X;

                  return false;
                });
              outputsWithLowerXcoordForEInput.Sort((a, b) =>
                b.GetConnectionPoint().X.CompareTo(a.GetConnectionPoint().X));

              var constantWithBiggestXCoor = outputsWithLowerXcoordForEInput.Count > 0 ?
                outputsWithLowerXcoordForEInput[0] : null;

              if (constantWithBiggestXCoor != null &&
                constantWithBiggestXCoor.NextElement == null &&
                constantWithBiggestXCoor.Parent is Constant)
              {
                Line newLineElement = new LDLine()
                {
                  From = constantWithBiggestXCoor.GetConnectionPoint(),
                  To = inputToCheck.GetConnectionPoint(),
                  PreviousElement = constantWithBiggestXCoor,
                  NextElement = inputToCheck
                };

                inputToCheck.PreviousElement = newLineElement;
                constantWithBiggestXCoor.NextElement = newLineElement;
                Diagram.Elements.Add(newLineElement);
              }
            }
          }
        }

        if (elementOutputs.Count > 0)
        {
          //If there is an connectionless EnControlOutput, do not connect it
          Output elementOutput = elementOutputs[0];

          // EnControlOutput pins and outputs of an LDFunction are not wired to the rail or into a
          // line here.
          if (!(elementOutput is EnControlOutput) && !(elementOutput.Parent is LDFunction))
          {
            var yCoordinate = elementOutput.GetConnectionPoint().Y;

            Line sameYCoordinate = Diagram.GetElements<Line>().Find(l =>
              Coordinate.IsInLine(elementOutput.GetConnectionPoint(), l.From, l.To));

            if (sameYCoordinate != null)
            {
              if (!linesToBeRemoved.Contains(sameYCoordinate))
              {
                linesToBeRemoved.Add(sameYCoordinate);
              }

              Line newLineElement = new LDLine()
              {
                From = elementOutput.GetConnectionPoint(),
                To = sameYCoordinate.NextElement != null ?
                  sameYCoordinate.NextElement.GetConnectionPoint() :
                  new Point(_rightPowerRailX, yCoordinate),
                PreviousElement = elementOutput,
                NextElement = sameYCoordinate.NextElement
              };
              elementOutput.NextElement = newLineElement;
              if (sameYCoordinate.NextElement != null)
              {
                sameYCoordinate.NextElement.PreviousElement = newLineElement;
              }

              Diagram.Elements.Add(newLineElement);
            }
            else
            {
              Line newLineElement = new LDLine()
              {
                From = elementOutput.GetConnectionPoint(),
                To = new Point(_rightPowerRailX, yCoordinate),
                PreviousElement = elementOutput
              };
              elementOutput.NextElement = newLineElement;

              Diagram.Elements.Add(newLineElement);
            }
          }
          // The first output of an LDFunction is linked only to a free OutputVariable input found
          // to its right on the same Y.
          if (elementOutput.Parent is LDFunction)
          {
            Output output = elementOutputs[0];
            var CorInput = Diagram.GetInputsByYCoordinateSortedByXCoordinate(
              output.GetConnectionPoint().Y)
              .Find(j => j.GetConnectionPoint().X > output.GetConnectionPoint().X);
            if (CorInput != null && CorInput.PreviousElement == null &&
              CorInput.Parent is OutputVariable)
            {
              Line lineElement = new LDLine()
              {
                From = output.GetConnectionPoint(),
                To = CorInput.GetConnectionPoint(),
                PreviousElement = output,
                NextElement = CorInput
              };

              CorInput.PreviousElement = lineElement;
              output.NextElement = lineElement;
              Diagram.Elements.Add(lineElement);
            }
          }
          else if (elementOutputs.Count > 1)
          {
            for (int i = 1; i < elementOutputs.Count; i++)
            {
              Output output = elementOutputs[i];
              var CorInput = Diagram.GetInputsByYCoordinateSortedByXCoordinate(
                output.GetConnectionPoint().Y)
                .Find(j => j.GetConnectionPoint().X > output.GetConnectionPoint().X);

              if (CorInput != null && CorInput.PreviousElement == null &&
                CorInput.Parent is OutputVariable)
              {
                Line lineElement = new LDLine()
                {
                  From = output.GetConnectionPoint(),
                  To = CorInput.GetConnectionPoint(),
                  PreviousElement = output,
                  NextElement = CorInput
                };

                CorInput.PreviousElement = lineElement;
                output.NextElement = lineElement;
                Diagram.Elements.Add(lineElement);
              }
            }
          }
        }

        // Split lines are removed only now, after both sides have replaced them.
        linesToBeRemoved.ForEach(l => Diagram.Elements.Remove(l));
      }
    }

    protected void MnuEditorAutomaticConnections_Click(object sender, EventArgs e)
    {
      bool newValue = !mnuEditorAutomaticConnections.Checked;
      mnuEditorAutomaticConnections.Checked = newValue;
      // Stored as 1 or 0 and committed at once, so the setting survives even if the window closes
      // without a save.
      ConfigManager.DefaultUsr.WriteConfigInt("PelleRa.LDEditor.1.AutomaticConnections", newValue ? 1 : 0);
      ConfigManager.DefaultUsr.CommitCachedChanges();
    }

    protected void MnuEditorAutomaticFunctionVariants_Click(object sender, EventArgs e)
    {
      var newValue = !mnuEditorAutomaticFunctionVariants.Checked;
      mnuEditorAutomaticFunctionVariants.Checked = newValue;
      // Same persistence as the automatic-connections toggle, under its own key.
      ConfigManager.DefaultUsr.WriteConfigInt("PelleRa.LDEditor.1.AutomaticFunctionVariants", newValue ? 1 : 0);
      ConfigManager.DefaultUsr.CommitCachedChanges();
    }
    #endregion

    #region General

    /// <summary>
    /// Opens the set-value window during execution. A Contact and a non-Constant VarConst pass
    /// their name, and a Constant passes its value. Constant is tested before VarConst, so
    /// constants never reach the name branch.
    /// </summary>
    protected override void PerformExecutionSetValueForElement(IDrawable element)
    {
      if (element is Contact)
      {
        Execution.ShowExecutionSetValueWindow(((Contact)element).Name);
      }
      else if (element is Constant)
      {
        // Constants whose value starts with "cnstvar" open no window.
        if (!((Constant)element).Value.StartsWith("cnstvar"))
        {
          Execution.ShowExecutionSetValueWindow(((Constant)element).Value);
        }
      }
      else if (element is VarConst)
      {
        Execution.ShowExecutionSetValueWindow(((VarConst)element).Name);
      }
    }

    /// <summary>
    /// Breakpoints are allowed only on Coil, Function and FunctionBlock elements.
    /// </summary>
    protected override bool IsValidPlaceForBreakpoint(IParent element)
    {
      return element is Coil || element is Function || element is FunctionBlock;
    }

    #endregion

    protected override void UpdateTitle()
    {
      // Content types other than these three leave the window title unchanged.
      switch (Diagram.ContentType)
      {
        case ContentTypeEnum.Program:
          Text = string.Format(Strings.WindowTitle, ProjectName, ContentName);
          break;
        case ContentTypeEnum.Function:
          Text = string.Format(Strings.WindowTitleFunction, ProjectName, ContentName);
          break;
        case ContentTypeEnum.FunctionBlock:
          Text = string.Format(Strings.WindowTitleFunctionBlock, ProjectName, ContentName);
          break;
        default:
          break;
      }
    }

    public override void GetAdditionalFunctionsAndFunctionBlocks(List<NamespaceInfo> namespaces)
    {
      // A namespace named "$DEFAULT" must be in the list; otherwise Find returns null and the Add
      // below throws NullReferenceException.
      NamespaceInfo defaultNamespace = namespaces.Find(n => n.Name == "$DEFAULT");
      FunctionsInfo move = new FunctionsInfo();
      move.Name = "MOVE";
      move.Groups.Add("Unclassified");
      // Each call appends a new MOVE group, so calling this twice on the same list gives two MOVE
      // entries.
      defaultNamespace.Functions.Add(move);
      string[] types = new string[] { "BOOL", "SINT", "INT", "DINT", "BYTE", "WORD", "DWORD", "REAL", "TIME", "DATE", "TIME_OF_DAY", "DATE_AND_TIME", "LINT", "LWORD" };
      // One MOVE version per listed type. Each has EN of type BOOL as argument 1, IN of the type
      // as argument 2, and a return value of the same type, with a code of 9000 plus the array
      // index. For INT, at index 2, this gives the full name "MOVE(BOOL,INT)" and the code "9002".
      for (int i = 0; i < types.Length; i++)
      {
        string type = types[i];
        BuildInTypeInfo asType = new BuildInTypeInfo(string.Format("$DEFAULT.{0}", type));
        FunctionInfo fi = new FunctionInfo();
        fi.FullName = string.Format("MOVE(BOOL,{0})", type);
        fi.Name = "MOVE";
        fi.VMCode = (9000 + i).ToString();
        fi.Return = asType;
        ArgumentInfo argEN = new ArgumentInfo();
        argEN.Name = "EN";
        argEN.Type = new BuildInTypeInfo("$DEFAULT.BOOL");
        argEN.Number = 1;
        ArgumentInfo argIN = new ArgumentInfo();
        argIN.Name = "IN";
        argIN.Type = asType;
        argIN.Number = 2;
        fi.Args.Add(argEN);
        fi.Args.Add(argIN);
        move.Versions.Add(fi);
      }
    }
    /// <summary>
    /// Every identifier passes this predicate.
    /// </summary>
    protected override Predicate<STIdentifier> acceptFunc()
    {
      return myacceptingClassFunc;
    }
    private bool myacceptingClassFunc(STIdentifier obj)
    {
      return true;
    }

    protected override void DoHintWindow()
    {
      Point pos = System.Windows.Forms.Cursor.Position;
      string logString = string.Format("LD:> Ekran: {0}:{1}", pos.X, pos.Y);
      Point client_pos = DrawingPanel.PointToClient(pos);
      var tst = Diagram.GetElement(client_pos);
    }

    /// <summary>
    /// Returns the largest right edge among all outputs, branch point pins and output variables,
    /// but never less than RIGHT_POWER_RAIL_DEFAULT_VALUE.
    /// </summary>
    private int GetMaximumXCoordinate()
    {
      int maxXCoordinate = RIGHT_POWER_RAIL_DEFAULT_VALUE;
      List<IConnectable> connectableElements = new List<IConnectable>();
      connectableElements
        .AddRange(Diagram.GetAllOutputs().ToArray());
      connectableElements
        .AddRange(Diagram.GetAllBranchPointsInputsAndOutputs().ToArray());
      foreach (var output in connectableElements)
      {
        if (output.Rectangle.Right > maxXCoordinate)
        {
          maxXCoordinate = output.Rectangle.Right;
        }
      }

      foreach (OutputVariable outputVariable in Diagram.GetElements<OutputVariable>())
      {
        maxXCoordinate = Math.Max(maxXCoordinate, outputVariable.Rectangle.Right);
      }

      return maxXCoordinate;
    }

    /// <summary>
    /// The base builds the full menu first; the three removals then drop entries from it, including
    /// the separator and item taken out by RemoveElementsAnalysisAlgorithmMenu.
    /// </summary>
    public override void SetMenuItems()
    {
      base.SetMenuItems();
      RemoveUnnecessaryReorderMenu();
      RemoveUnnecessaryColorMenu();
      RemoveElementsAnalysisAlgorithmMenu();
    }

    private void RemoveFromConnectionMenu()
    {
      ToolStripMenuItem connectionMenuItem = (ToolStripMenuItem)
        mnuEditorAutomaticConnections.OwnerItem;

      mnuEditorAutomaticConnections.Checked = false;
      mnuEditor.DropDownItems.Remove(mnuEditorSeparator4);
      mnuEditor.DropDownItems.Remove(mnuEditorElementsAnalysisAlgorithm);
      connectionMenuItem = (ToolStripMenuItem)mnuEditorCreateConnections.OwnerItem;
      mnuEditorCreateConnections.Checked = false;
      connectionMenuItem.DropDownItems.Remove(mnuEditorCreateConnections);
    }

    private void RemoveAutomaticConnectionMenu()
    {
      ToolStripMenuItem connectionMenuItem = (ToolStripMenuItem)
        mnuEditorAutomaticConnections.OwnerItem;

      mnuEditorAutomaticConnections.Checked = false;
      connectionMenuItem.DropDownItems.Remove(mnuEditorAutomaticConnections);
      mnuEditor.DropDownItems.Remove(mnuEditorSeparator4);
      mnuEditor.DropDownItems.Remove(mnuEditorElementsAnalysisAlgorithm);
      connectionMenuItem = (ToolStripMenuItem)mnuEditorCreateConnections.OwnerItem;
      mnuEditorCreateConnections.Checked = false;
      connectionMenuItem.DropDownItems.Remove(mnuEditorCreateConnections);
      connectionMenuItem.DropDownItems.Remove(mnuEditorConnectionsSeparator);
    }

    private void RemoveElementsAnalysisAlgorithmMenu()
    {
      mnuEditor.DropDownItems.Remove(mnuEditorSeparator4);
      mnuEditor.DropDownItems.Remove(mnuEditorElementsAnalysisAlgorithm);
    }

    public override void ShowPropertiesWindow()
    {
      // The dialog is filled with the current sheet counts; Cancel leaves everything as it was.
      FormDiagramProperties fProperties = new FormDiagramProperties();
      fProperties.Text = Strings.LDEditorPropertiesWindowText;
      fProperties.SheetsH = SheetsA4Height;
      fProperties.SheetsW = SheetsA4Width;
      if (fProperties.ShowDialog() == DialogResult.OK)
      {
        int sheetsW = 0, sheetsH = 0;
        sheetsH = fProperties.SheetsH;
        sheetsW = fProperties.SheetsW;

        // The change is checked before the properties are assigned. ResizeDiagramToNewArea runs
        // only when width or height actually differs.
        var dimmensionsChanged = SheetsA4Width != sheetsW || SheetsA4Height != sheetsH;

        SheetsA4Height = sheetsH;
        SheetsA4Width = sheetsW;

        if (dimmensionsChanged)
        {
          ResizeDiagramToNewArea();
        }
      }
    }

    /// <summary>
    /// Also makes the project import the LD_blocks library (TON, TOF, R_TRIG, RS of the palette)
    /// from the library directory, as the SFC editor does with its blocks; the project is flagged
    /// modified only when both loading and adding succeed.
    /// </summary>
    public override bool LoadDataFromMaster()
    {
      bool result = base.LoadDataFromMaster();
      // The master project must be a CPD_Project; otherwise prj is null and the Exists call
      // throws.
      CPD_Objects.CPD_Project prj = MasterProject as CPD_Objects.CPD_Project;
      // The library is imported only if the project does not yet list a package named "LD_blocks".
      if (!prj.ImpLibs.ImpPkgList.Exists(p => p.Nazwa == "LD_blocks"))
      {
        STComp04.STPackage lib = new STComp04.STPackage();
        // The path is "$LibDir", the directory separator and the file name, with the variable
        // expanded by the main window. Because of && short-circuiting, AddOrUpdateLib runs only
        // after a successful load.
        if (lib.LoadBrowseAppLibrary(PelleRaBridge.MDIParent.UnfoldApplicationVariable(
              "$LibDir" + System.IO.Path.DirectorySeparatorChar + "LD_blocks.lcp")) &&
            prj.AddOrUpdateLib(lib))
        {
          prj.SetModifiedFlag(true);
          PelleRaBridge.MDIParent.NotifyWindowTreeProjectChange(prj);
        }
      }
      // The base result is returned whether or not the library import succeeded.
      return result;
    }

    /// <summary>
    /// Passes every argument to the base unchanged.
    /// </summary>
    public override bool SetupContent(int languageCode, string projectName,
      string contentName, int contentType, bool newElement)
    {
      return base.SetupContent(languageCode, projectName, contentName, contentType, newElement);
    }

    /// <summary>
    /// Runs the base designer setup first, because mnuEditor and resources come from it. It then
    /// creates the LD items, applies their resources, replaces their Text with localized strings,
    /// wires their click handlers and appends the separator and three items to the end of the
    /// Editor menu.
    /// </summary>
    protected override void InitializeComponent()
    {
      base.InitializeComponent();

      //
      // Objects from main menu start
      //
      this.mnuEditorConnectionsSeparator = new System.Windows.Forms.ToolStripSeparator();
      this.mnuEditorAutomaticConnections = new System.Windows.Forms.ToolStripMenuItem();
      this.mnuEditorCreateConnections = new System.Windows.Forms.ToolStripMenuItem();
      this.mnuEditorAutomaticFunctionVariants = new System.Windows.Forms.ToolStripMenuItem();

      //
      // mnuEditorAutomaticConnections
      //
      resources.ApplyResources(this.mnuEditorAutomaticConnections,
        "mnuLDEditorAutomaticConnections");
      this.mnuEditorAutomaticConnections.Name = "mnuLDEditorAutomaticConnections";
      this.mnuEditorAutomaticConnections.Text = Strings.AutomaticConnections;
      this.mnuEditorAutomaticConnections.Click
        += new System.EventHandler(this.MnuEditorAutomaticConnections_Click);
      //
      // mnuEditorCreateConnections
      //
      resources.ApplyResources(this.mnuEditorCreateConnections,
        "mnuLDEditorCreateConnections");
      this.mnuEditorCreateConnections.Name = "mnuLDEditorCreateConnections";
      this.mnuEditorCreateConnections.Text = Strings.CreateConnections;
      this.mnuEditorCreateConnections.Click
        += new System.EventHandler(this.MnuEditorCreateConnections_Click);
      //
      // mnuEditorAutomaticFunctionVariants
      //
      resources.ApplyResources(this.mnuEditorAutomaticFunctionVariants,
        "mnuLDEditorAutomaticFunctionVariants");
      this.mnuEditorAutomaticFunctionVariants.Name = "mnuLDEditorAutomaticFunctionVariants";
      this.mnuEditorAutomaticFunctionVariants.Text = GraphicEditor.Resources.Strings.AutomaticFunctionVariants;
      this.mnuEditorAutomaticFunctionVariants.Click
        += new System.EventHandler(this.MnuEditorAutomaticFunctionVariants_Click);


      //
      // mnuEditor
      //
      this.mnuEditor.DropDownItems.Add(this.mnuEditorConnectionsSeparator);
      this.mnuEditor.DropDownItems.Add(this.mnuEditorAutomaticConnections);
      this.mnuEditor.DropDownItems.Add(this.mnuEditorCreateConnections);
      this.mnuEditor.DropDownItems.Add(this.mnuEditorAutomaticFunctionVariants);
      //
      // Objects from main menu end
      //
    }
    #endregion
  }
}
