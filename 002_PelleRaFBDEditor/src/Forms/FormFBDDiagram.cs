using System;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.Public;
using PelleRa.SADlg;
using PelleRa.FBDEditor.Classes;
using PelleRa.FBDEditor.Classes.Drawable;
using PelleRa.FBDEditor.Resources;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Forms;
using System.Collections.Generic;

namespace PelleRa.FBDEditor.Forms
{
    /// <summary>
    /// Specializes the generic diagram editor for FBD. It hands FBD-specific diagram, converter,
    /// profile, translator, validator and element factory objects to the base form, then attaches
    /// execution, tooltip and clipboard providers. On top of the base behavior it draws type
    /// highlighting for pins, lets a right-click negate BOOL pins of functions and function blocks,
    /// and maps the '[' and ']' keys to changing the input count. It also creates new elements from
    /// menu entries with the next free execution number, persists the automatic-function-variants
    /// toggle in user config, and sends the diagram's local input and output variables to the
    /// variable list window.
    /// </summary>
    public class FormFBDDiagram : FormDiagram
    {
        // Menu --------------------------------------------------------------------------------------------------------
        protected ToolStripMenuItem mnuEditorAutomaticFunctionVariants;

        // Constructors --------------------------------------------------------------------------------------------
        public FormFBDDiagram() : base(DiagramEditor.FBD, new FBDDiagram(), new FBDConverter(), new FBDProfile(),
            new FBDTranslator(), new FBDValidator(), new FBDElementsFactory())
        {
            // InitializeComponent must run before SetMenuItems and before the Checked assignment
            // below, because it creates mnuEditorAutomaticFunctionVariants and appends it to
            // mnuEditor.
            InitializeComponent();

            // Menu
            SetMenuItems();

            Execution = new FBDDiagramExecution(this);
            TooltipProvider = new FBDDiagramTooltipProvider(this);
            ClipboardProvider = new FBDDiagramClipboardProvider(this);

            // Automatic function variants
            mnuEditorAutomaticFunctionVariants.Checked = ConfigManager.DefaultUsr.ReadConfigInt(
                "PelleRa.FBDEditor.1.AutomaticFunctionVariants",
                1) == 0 ? false : true;

            Validator.ParentForm = this;

            Refresh();
        }

        // Properties ----------------------------------------------------------------------------------------------
        public new FBDDiagram Diagram
        {
            // The cast relies on the base diagram being the FBDDiagram passed in the constructor.
            // If the base diagram of another type were assigned, this getter would throw
            // InvalidCastException.
            get { return (FBDDiagram)base.Diagram; }
            set { base.Diagram = value; }
        }

        public new FBDProfile Profile
        {
            get { return (FBDProfile)base.Profile; }
            set { base.Profile = value; }
        }

        // Methods -------------------------------------------------------------------------------------------------
        protected override void DrawDiagram()
        {
            base.DrawDiagram();
            // Runs after the base drawing so the pins are painted on top of everything else.
            DrawHighlightedTypes();
        }

        protected void DrawHighlightedTypes()
        {
            if (HighlightTypes)
            {
                // Redraws every input and output pin in Normal mode at the current ScaleRatio, so
                // the type colors show even when the base pass drew them differently.
                foreach (Input input in Diagram.GetAllInputs())
                {
                    input.Draw(_graphics, ScaleRatio, DiagramModeEnum.Normal);
                }
                foreach (Output output in Diagram.GetAllOutputs())
                {
                    output.Draw(_graphics, ScaleRatio, DiagramModeEnum.Normal);
                }
            }
        }

        protected override void FormDiagram_KeyDown(object sender, KeyEventArgs e)
        {
            // The base key handling always runs first, and the bracket keys are extra shortcuts on
            // top of it.
            base.FormDiagram_KeyDown(sender, e);

            switch (e.KeyCode)
            {
                case Keys.OemOpenBrackets: // '['
                    DecreaseNumberOfInputs();
                    break;

                case Keys.OemCloseBrackets: // ']'
                    IncreaseNumberOfInputs();
                    break;
            }
        }

        protected override void PnlDiagram_MouseClick(object sender, MouseEventArgs e)
        {
            base.PnlDiagram_MouseClick(sender, e);

            // Converts the panel click position into diagram coordinates before the hit test, so
            // the lookup still works when the view is zoomed or scrolled.
            Point mouseLocation = GetRealMouseLocation(e.Location);
            IDrawable element = Diagram.GetElement(mouseLocation);
            if (e.Button == MouseButtons.Right)
            {
                if (element is Input || element is Output)
                {
                    IParent parent = null;
                    if (element is Input)
                    {
                        Input input = (Input)element;
                        parent = input.Parent;
                    }
                    else if (element is Output)
                    {
                        Output output = (Output)element;
                        parent = output.Parent;
                    }

                    if (parent != null)
                    {
                        // Only pins that belong to an FBDFunction or FBDFunctionBlock can be
                        // negated. Pins on variables, constants or other elements ignore the
                        // right-click.
                        if (parent is FBDFunction || parent is FBDFunctionBlock)
                        {
                            Negate(element);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Non-BOOL pins are silently ignored, so a right-click on an INT pin, for example, changes
        /// nothing and records no history.
        /// </summary>
        protected void Negate(IDrawable element)
        {
            if (element is Input)
            {
                Input input = (Input)element;
                if (input.Type == BuildInTypeInfo.BOOL)
                {
                    NegateInput(input);
                    return;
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
            input.Negated = !input.Negated;
            // The element is edited in the diagram before the state is saved, so the undo snapshot
            // already contains the toggled negation.
            Diagram.EditElement(input);

            OperationHistory.SaveDiagramState(Diagram);

            RefreshDiagram();
        }

        protected void NegateOutput(Output output)
        {
            output.Negated = !output.Negated;
            Diagram.EditElement(output);

            OperationHistory.SaveDiagramState(Diagram);

            RefreshDiagram();
        }

        protected void MnuFBDEditorViewHighlightTypes_Click(object sender, EventArgs e)
        {
            HighlightTypes = !HighlightTypes;
            RefreshDiagram();
        }

        protected override void MnuEditorViewTypesColors_Click(object sender, EventArgs e)
        {
            new FormTypesColors(Profile).ShowDialog();
            RefreshDiagram();
        }

        protected override void PerformExecutionSetValueForElement(IDrawable element)
        {
            if (element is InputVariable)
            {
                Execution.ShowExecutionSetValueWindow(((InputVariable)element).Name);
            }
        }

        protected override bool IsValidPlaceForBreakpoint(IParent element)
        {
            // Breakpoints are allowed only on output variables, functions and function blocks. Any
            // other parent is rejected.
            return element is OutputVariable || element is Function || element is FunctionBlock;
        }

        protected override IDrawable GetNewElementFromMenu(IMenuElement menuElement)
        {
            IDrawable item = null;
            // The new block gets an execution number one higher than the highest existing one. For
            // example, blocks numbered 1, 4 and 2 give 5, and a diagram with no blocks gives 1.
            int newExecutionNumber = 0;

            foreach (Block block in Diagram.GetElements<Block>())
            {
                newExecutionNumber = Math.Max(block.ExecutionNumber, newExecutionNumber);
            }

            newExecutionNumber++;

            if (menuElement is InputInfo)
            {
                item = new InputVariable((InputInfo)menuElement);
            }
            else if (menuElement is OutputInfo)
            {
                item = new OutputVariable((OutputInfo)menuElement);
            }
            else if (menuElement is ConstantInfo)
            {
                item = new Constant((ConstantInfo)menuElement);
            }
            else if (menuElement is BlockInfo)
            {
                // Only function blocks and functions receive the execution number. Variables,
                // constants, comments and branch points do not use it.
                item = new FBDFunctionBlock((BlockInfo)menuElement, newExecutionNumber);
            }
            else if (menuElement is FunctionInfo)
            {
                item = new FBDFunction((FunctionInfo)menuElement, newExecutionNumber);
            }
            else if (menuElement is FunctionsInfo)
            {
                item = new FBDFunction((FunctionsInfo)menuElement, newExecutionNumber);
            }
            else if (menuElement is CommentInfo)
            {
                item = new FBDComment((CommentInfo)menuElement);
            }
            else if (menuElement is BranchPointInfo)
            {
                item = new BranchPoint();
            }

            // Returns null when the menu element matches none of the known info types.
            return item;
        }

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
            }
        }

        public override void SetMenuItems()
        {
            base.SetMenuItems();

            // The base menu is built first, so the removals below act on items it has already
            // added.
            RemoveUnnecessaryColorMenu();
            RemoveElementsAnalysisAlgorithmMenu();
        }

        protected void MnuEditorAutomaticFunctionVariants_Click(object sender, EventArgs e)
        {
            bool check = !mnuEditorAutomaticFunctionVariants.Checked;
            mnuEditorAutomaticFunctionVariants.Checked = check;

            // The setting is stored as 1 or 0 under the same key the constructor reads. It is
            // committed immediately so it survives even if the editor closes without saving.
            ConfigManager.DefaultUsr.WriteConfigInt("PelleRa.FBDEditor.1.AutomaticFunctionVariants", check ? 1 : 0);
            ConfigManager.DefaultUsr.CommitCachedChanges();
        }

        private void RemoveElementsAnalysisAlgorithmMenu()
        {
            // The separator is removed together with the analysis item so that no orphan separator
            // remains in the editor menu.
            mnuEditor.DropDownItems.Remove(mnuEditorSeparator4);
            mnuEditor.DropDownItems.Remove(mnuEditorElementsAnalysisAlgorithm);
        }

        protected override void DoHintWindow()
        {
            base.DoHintWindow();
            Point screenPoint = Cursor.Position;
            string hintText = string.Format("FBD:> {0}:{1}", screenPoint.X, screenPoint.Y);
        }

        protected override void ShowFormVariableList()
        {
            // Does nothing unless the MDI parent implements ICPDevAppMainWindow.
            ICPDevAppMainWindow formMainWnd = MdiParent as ICPDevAppMainWindow;
            if (formMainWnd != null)
            {
                IFormVariableList formVarList = formMainWnd.PrepareVariableListWindow(MasterProject);

                List<SCPDev_VarInfo> varInfoSet = new List<SCPDev_VarInfo>();

                // Inputs
                foreach (InputVariable inputVariable in Diagram.GetElements<InputVariable>().FindAll(
                    v => Diagram.GlobalVariables.Contains(v.Name) == false))
                {
                    SCPDev_VarInfo varInfo = new SCPDev_VarInfo();

                    varInfo.UserVarName = inputVariable.Name;
                    varInfo.VariableFlags = VarVarFlags.vffInputPar;
                    // The type name is taken from the type's ToString() text.
                    varInfo.UserTypeName = inputVariable.Type.ToString();

                    varInfoSet.Add(varInfo);
                }

                // Outputs
                foreach (OutputVariable outputVariable in Diagram.GetElements<OutputVariable>().FindAll(
                    v => Diagram.GlobalVariables.Contains(v.Name) == false))
                {
                    SCPDev_VarInfo varInfo = new SCPDev_VarInfo();

                    varInfo.UserVarName = outputVariable.Name;
                    varInfo.VariableFlags = VarVarFlags.vffOutputPar;
                    varInfo.UserTypeName = outputVariable.Type.ToString();

                    varInfoSet.Add(varInfo);
                }

                formVarList.ShowEditLocalVars(varInfoSet, false);
            }
        }

        protected override void InitializeComponent()
        {
            base.InitializeComponent();

            // mnuEditorAutomaticFunctionVariants
            this.mnuEditorAutomaticFunctionVariants = new ToolStripMenuItem();
            resources.ApplyResources(this.mnuEditorAutomaticFunctionVariants, "mnuFBDEditorAutomaticFunctionVariants");
            this.mnuEditorAutomaticFunctionVariants.Name = "mnuLDEditorAutomaticFunctionVariants";
            this.mnuEditorAutomaticFunctionVariants.Text = PelleRa.GraphicEditor.Resources.Strings.AutomaticFunctionVariants;
            this.mnuEditorAutomaticFunctionVariants.Click += new EventHandler(this.MnuEditorAutomaticFunctionVariants_Click);

            this.mnuEditor.DropDownItems.Add(this.mnuEditorAutomaticFunctionVariants);
        }
    }
}
