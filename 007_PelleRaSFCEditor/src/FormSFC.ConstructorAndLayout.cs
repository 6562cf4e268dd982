/*
 * Holds the state of an SFC editor window: the diagram tree, the selection, the undo history, the
 * layout properties and the generated code. Its methods lay the tree out, create a new diagram,
 * insert step/transition pairs and turn the tree into ST text. Layout runs in two passes: sizes
 * bottom-up from the leaves, then positions top-down from the root. CodeGen checks the diagram,
 * declares a step block and a state flag per step, then writes transition, step-state and action
 * code, noting which item each emitted line came from. EnterExecutionMode keeps an OnlineWatch and
 * switches Mode to Simulation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CPSim;
using PelleRa.Public;

namespace PelleRa.SFCEditor
{
    /// <summary>
    /// Edit while designing; Simulation only while an OnlineWatch is attached, as
    /// EnterExecutionMode sets it.
    /// </summary>
    public enum DiagramModeEnum { Edit, Simulation }

    // step and jump display states (0 normal, 1 active, 2 error)
    public enum VisualStates { Normal, Active, Duplicated }

    /// <summary>
    /// ItemContent of the source map lines that only say the diagram failed its check.
    /// </summary>
    public class FakeInternalError
    {
        /// <summary>
        /// One shared object stands for every such line, so these map entries point at no diagram
        /// item.
        /// </summary>
        public static readonly FakeInternalError SharedInstance = new FakeInternalError();
    }

    public partial class FormSFC : CPDIChild
    {
        SimpleTreeNode<Item> tree, SelectedNode1;
        SimpleTreeNode<Item> copyClone = new SimpleTreeNode<Item>(new Item(itemType.Root));
        SelBox selBox;
        Undo undo = new Undo();
        /// <summary>
        /// propPOU belongs to the open diagram and drives layout, names and colours. propSFC holds
        /// the editor's own settings, of which the constructor takes the print font.
        /// </summary>
        PouProperties propPOU = new PouProperties(), propSFC = new PouProperties();
        List<ExtAction> extActions = new List<ExtAction>();
        List<Variable> var = new List<Variable>(), var_input = new List<Variable>(), var_output = new List<Variable>(),
            var_inout = new List<Variable>(), var_const = new List<Variable>(), var_retain = new List<Variable>();
        List<SimpleTreeNode<Item>> StepsFlatlist = new List<SimpleTreeNode<Item>>(), TransFlatlist = new List<SimpleTreeNode<Item>>(), JumpsFlatlist = new List<SimpleTreeNode<Item>>();
        /// <summary>
        /// var_steps and var_states run in step order, and the state flag of step S3 is "_S3".
        /// CalcStepId fills them, and CodeGen declares one pair per index, so both lists must stay
        /// the same length.
        /// </summary>
        List<string> var_steps = new List<string>(), var_states = new List<string>(), stepNames = new List<string>(), tranNames = new List<string>(), jumpNames = new List<string>();
        List<Map_FileLine_POU> mr;
        string outputCode, fProjectName;
        /// <summary>
        /// stepNum, tranNum and jumpNum are the last numbers given out; a new name takes the next
        /// one, e.g. S4 after stepNum 3.
        /// </summary>
        int stepNum, tranNum, jumpNum, sfcStepId, sfcStateNum, fContentType, scrolX, scrolY;
        bool fNewElement, isModified;

        // the window's own flag, as the other editors keep theirs (the base counts an unlocked window as modified)
        public override bool Modified { get { return isModified; } set { isModified = value; } }

        // Mono removes a grid's selected rows on Delete without raising UserDeletingRow: here they go through it
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            DataGridView grid = ActiveControl as DataGridView;
            // The normal handling runs off Mono (no Mono.Runtime type), while a cell is being
            // edited, or for any key but Delete.
            if (keyData != Keys.Delete || grid == null || grid.IsCurrentCellInEditMode || Type.GetType("Mono.Runtime") == null)
                return base.ProcessCmdKey(ref msg, keyData);
            foreach (DataGridViewRow row in grid.SelectedRows)
            {
                DataGridViewRowCancelEventArgs e = new DataGridViewRowCancelEventArgs(row);
                // OnUserDeletingRow is protected, so it is reached by reflection. It raises
                // UserDeletingRow, whose handlers can set Cancel to keep the row. The new-row
                // placeholder is never removed.
                if (!row.IsNewRow)
                    typeof(DataGridView).GetMethod("OnUserDeletingRow", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(grid, new object[] { e });
                if (!row.IsNewRow && !e.Cancel)
                    grid.Rows.Remove(row);
            }
            // Returning true marks the key as handled, so Mono's own deletion does not run
            // afterwards.
            return true;
        }
        double sfcVerion;
        float gdScale = 1.0F;
        PaintEventArgs gd;
        DiagramModeEnum Mode = DiagramModeEnum.Edit;
        OnlineWatch liveWatch;
        ProcDCP.Variable stepVar, stepVarTemp;
        Brush stepBrush, normalStepBrush, activeStepBrush, errorStepBrush, actionBrush, normalActionBrush, activeActionBrush, errorActionBrush, jumpBrush;
        Brush greyStepBrush = Brushes.LightGray, blackBrush = Brushes.Black, greenBrush = Brushes.Green;
        Pen blackPen1 = new Pen(Color.Black, 1), blackPen2 = new Pen(Color.Black, 2), grayPen1 = new Pen(Color.Gray, 1);
        Pen blackPen1Solid = new Pen(Color.Black, 1), blackPen1Dotted = new Pen(Color.Black, 1) { DashStyle = DashStyle.Dot };
        Font font = new Font("Arial", 8);
        StringFormat drawFormat = new StringFormat();
        /// <summary>
        /// The position is the qualifier index, e.g. 3 is "L". Both StepAction.qual and the order
        /// of the ExtAction fields N … P0 used in CodeGen index this array.
        /// </summary>
        string[] qualText = { "N", "R", "S", "L", "D", "P", "SD", "DS", "SL", "P1", "P0" };
        ActionHint actionHint = new ActionHint();
        Regex rgxValidName = new Regex("[A-Z_][A-Z0-9_]*");
        /// <summary>
        /// Printable area in page units. The constructor replaces it with the default page minus
        /// its margins when a printer exists.
        /// </summary>
        Rectangle innerPrintArea = new Rectangle(0, 0, 730, 1050);
        RectangleF PrintArea;
        int pageCount, printState, printLinesNum;
        string[] printLines = new string[0];
        Font printFont;
        StreamReader streamToPrint;
        TextBox okno;

        public FormSFC()
        {
            InitializeComponent();
            // Brushes start from the diagram's colours. stepBrush and actionBrush begin as the
            // normal ones, and jumpBrush uses the normal step colour.
            stepBrush = normalStepBrush = new SolidBrush(propPOU.normalStepColor);
            activeStepBrush = new SolidBrush(propPOU.activeStepColor);
            errorStepBrush = new SolidBrush(propPOU.errorStepColor);
            actionBrush = normalActionBrush = new SolidBrush(propPOU.normalActionColor);
            activeActionBrush = new SolidBrush(propPOU.activeActionColor);
            errorActionBrush = new SolidBrush(propPOU.errorActionColor);
            jumpBrush = new SolidBrush(propPOU.normalStepColor);
            printFont = propSFC.printFont;
            // Starts as an empty root, so selBox starts with no selection; SelBox needs at least
            // one child to select anything.
            tree = new SimpleTreeNode<Item>(new Item(itemType.Root));
            selBox = new SelBox(tree);
            try
            {
                Rectangle b = printDocument.DefaultPageSettings.Bounds;
                Margins m = printDocument.DefaultPageSettings.Margins;
                // E.g. page bounds of 827 by 1169 with 100 on each side give 627 by 969.
                innerPrintArea = new Rectangle(0, 0, b.Width - m.Left - m.Right, b.Height - m.Top - m.Bottom);
            }
            catch (InvalidPrinterException) { } // no printer: an A4 page
        }

        /// <summary>
        /// Sizes of the node and its subtree, then of its ancestors (their sizes come from their children).
        /// </summary>
        private void RecalculateNodeSize(SimpleTreeNode<Item> Node)
        {
            // The deep pass sizes the node's whole subtree. Each ancestor then needs only a
            // shallow pass, since a parent's size depends only on its direct children, which are
            // final by then.
            NodeSize(Node, true);
            for (SimpleTreeNode<Item> n = Node.Parent; n != null; n = n.Parent)
                NodeSize(n, false);
        }

        // Steps, transitions and jumps are one column wide; lists stack their items, branches put their rungs side by side.
        private void NodeSize(SimpleTreeNode<Item> Node, bool deep)
        {
            Item d = Node.Data;
            int w = 0, h = 0;
            for (int i = 0; i < Node.Nodes.Count; i++)
            {
                // Children are sized before their sizes are summed, so a deep call works
                // bottom-up.
                if (deep) NodeSize(Node.Nodes[i], true);
                Item c = Node.Nodes[i].Data;
                // E.g. a root stacking Init (50 high), Tran (40) and Jump (40) gets height 130 and
                // its widest child's width. A branch with two rungs 240 wide gets width 480 and
                // the taller rung's height.
                if (d.moveVert) { w = Math.Max(w, c.sizeX); h += c.sizeY; }
                else { w += c.sizeX; h = Math.Max(h, c.sizeY); }
            }
            // With the default properties the column is 60 + 20 + 40 + 100 + 20 = 240.
            int column = propPOU.stepBoxSizeX + propPOU.stepActionGap1 + propPOU.actionQualSizeX + propPOU.actionNameSizeX + propPOU.stepActionGap2;
            switch (d.type)
            {
                case itemType.Init:
                case itemType.Step:
                    w = column;
                    // A step is as tall as its box or its rows, plus 10; there is one row per
                    // action and one for the comment when comments show. E.g. two actions with
                    // comments: max(40, 3 × 20) + 10 = 70; no actions: max(40, 20) + 10 = 50.
                    h = Math.Max(propPOU.stepBoxSizeY, (d.step.actions.Count + (propPOU.showStepComment ? 1 : 0)) * propPOU.actionSizeY) + 10;
                    break;
                case itemType.Tran:
                case itemType.Jump:
                    w = column;
                    // Two rows, 40 with the defaults; what the loop summed is discarded for these
                    // leaf types.
                    h = 2 * propPOU.actionSizeY;
                    break;
                case itemType.SelectSeqRung:
                case itemType.SimultSeqRung:
                    // A rung keeps the size of its stacked children and adds height only.
                    h += 20; // divergence and convergence lines
                    break;
            }
            d.sizeX = w;
            d.sizeY = h;
        }

        /// <summary>
        /// Lays the diagram out again: sizes, then the place of every item inside its parent.
        /// </summary>
        private void RecalcDiagram(SimpleTreeNode<Item> Node)
        {
            // Only the root call sizes the tree, so the recursive calls for children do not
            // measure again. Passing a non-root node only repositions its subtree with the sizes
            // it already has.
            if (Node.Parent == null) RecalculateNodeSize(Node);
            Item d = Node.Data;
            // Rung children start 10 lower, half of the 20 that NodeSize adds, leaving 10 below
            // for the convergence line.
            int x = d.posX, y = d.posY + ((d.type == itemType.SelectSeqRung || d.type == itemType.SimultSeqRung) ? 10 : 0);
            for (int i = 0; i < Node.Nodes.Count; i++)
            {
                Item c = Node.Nodes[i].Data;
                c.posX = x;
                c.posY = y;
                // Each child is placed before its own subtree, which then builds on its new
                // position. E.g. under a root at (0, 0), children 50, 40 and 40 high land at y 0,
                // 50 and 90.
                if (d.moveVert) y += c.sizeY; else x += c.sizeX;
                RecalcDiagram(Node.Nodes[i]);
            }
        }

        /// <summary>
        /// A new diagram: the initial step, a transition and a jump back to the initial step.
        /// </summary>
        private void LoadEmptyDiagram()
        {
            // The counters restart, so with the default prefixes the items are named S1, T1 and
            // J1.
            stepNum = tranNum = jumpNum = 0;
            tree = new SimpleTreeNode<Item>(new Item(itemType.Root));
            SimpleTreeNode<Item> node = tree.Nodes.Add(new Item(itemType.Init));
            node.Data.name = node.Data.step.name = propPOU.StepPrefix + (++stepNum).ToString();
            node.Data.step.stepNum = stepNum;
            tree.Nodes.Add(new Item(itemType.Tran)).Data.name = propPOU.TranPrefix + (++tranNum).ToString();
            node = tree.Nodes.Add(new Item(itemType.Jump));
            node.Data.name = node.Data.jump.name = propPOU.JumpPrefix + (++jumpNum).ToString();
            // The jump names its target by the initial step's name, closing the loop S1 → T1 → S1.
            node.Data.jump.nextStep = tree.Nodes[0].Data.name;
            // A new SelBox selects the first child, the initial step.
            selBox = new SelBox(tree);
            RecalcDiagram(tree);
            AddToUndo();
            pictureBox1.Refresh();
        }

        /// <summary>
        /// Each external action learns the steps that use it (stepRefs).
        /// </summary>
        private void StepActionCrossRefNode(SimpleTreeNode<Item> Node)
        {
            // Only steps and initial steps carry actions. An action name without a matching
            // ExtAction is skipped. Contains keeps a step listed once per action even when it uses
            // that action twice.
            if (Node.Data.type == itemType.Step || Node.Data.type == itemType.Init)
                foreach (StepAction a in Node.Data.step.actions)
                {
                    ExtAction ext = extActions.Find(x => x.name == a.name);
                    if (ext != null && !ext.stepRefs.Contains(Node.Data.step)) ext.stepRefs.Add(Node.Data.step);
                }
            for (int i = 0; i < Node.Nodes.Count; i++)
                StepActionCrossRefNode(Node.Nodes[i]);
        }

        /// <summary>
        /// Numbers the steps in tree order (idNum) and collects the names of steps, transitions and jumps.
        /// </summary>
        private void CalcStepId(SimpleTreeNode<Item> Node, int stateNum, ref string outString)
        {
            // The name lists restart only at the root call, so the recursion fills them for the
            // whole tree.
            if (Node.Parent == null)
            {
                stepNames.Clear();
                tranNames.Clear();
                jumpNames.Clear();
            }
            switch (Node.Data.type)
            {
                case itemType.Init:
                case itemType.Step:
                    // idNum follows tree order, continuing from the current sfcStepId.
                    Node.Data.step.idNum = sfcStepId++;
                    var_steps.Add(Node.Data.name);
                    // The underscore form is the BOOL to which CodeGen assigns the step's next
                    // state.
                    var_states.Add("_" + Node.Data.name);
                    stepNames.Add(Node.Data.name.ToUpper());
                    break;
                case itemType.Tran:
                    tranNames.Add(Node.Data.name.ToUpper());
                    break;
                case itemType.Jump:
                    jumpNames.Add(Node.Data.name.ToUpper());
                    break;
            }
            for (int i = 0; i < Node.Nodes.Count; i++)
                CalcStepId(Node.Nodes[i], stateNum, ref outString);
        }

        /// <summary>
        /// Steps, transitions and jumps in tree order; steps get new running numbers.
        /// </summary>
        private void NodesFlatList(SimpleTreeNode<Item> Node, List<SimpleTreeNode<Item>> steps, List<SimpleTreeNode<Item>> trans, List<SimpleTreeNode<Item>> jumps)
        {
            switch (Node.Data.type)
            {
                case itemType.Init:
                case itemType.Step:
                    // Numbering continues from stepNum, so stepNum must be zeroed first for the
                    // steps to run from 1. Transitions and jumps are only counted.
                    Node.Data.step.stepNum = ++stepNum;
                    steps.Add(Node);
                    break;
                case itemType.Tran:
                    tranNum++;
                    trans.Add(Node);
                    break;
                case itemType.Jump:
                    jumpNum++;
                    jumps.Add(Node);
                    break;
            }
            for (int i = 0; i < Node.Nodes.Count; i++)
                NodesFlatList(Node.Nodes[i], steps, trans, jumps);
        }

        /// <summary>
        /// The ST text of the diagram (a POU named as the item) and its source map: each transition
        /// condition line points at its transition, each action body at its ExtAction. Steps are SFC_STEP
        /// and actions SFC_ACTION instances of the SFC_blocks library; a step is active (_S) when a transition
        /// into it fires, or it was active and no transition out of it fires.
        /// </summary>
        public void CodeGen(SimpleTreeNode<Item> Node, out string code, out List<Map_FileLine_POU> map)
        {
            map = new List<Map_FileLine_POU>();
            // Content type 3 produces a FUNCTION_BLOCK; anything else produces a PROGRAM.
            string fmess, tranVarCode, pou = (fContentType == 3) ? "FUNCTION_BLOCK" : "PROGRAM";
            // A nonzero result means the check failed and fmess explains why. Otherwise
            // tranVarCode goes into the declarations below.
            int check = DiagramCheck(Node, out fmess, out tranVarCode);
            code = pou + " " + ContentName + "\n";
            PreparePrintVars(ref code);
            if (check != 0)
            {
                // Since code ends in "\n", Lines(code) is the number of the line about to be
                // written. The entry covers that line and the one before it, tying the failure
                // text to no single item.
                map.Add(new Map_FileLine_POU() { MinRange = Lines(code) - 1, MaxRange = Lines(code), ItemContent = FakeInternalError.SharedInstance });
                // A "*)" inside the message would end the ST comment early, so it is split: "x*)y"
                // becomes "x* )y".
                code += "SFC_DIAGRAM_CHECK_FAILED; (* " + fmess.Replace("*)", "* )") + " *)\nEND_" + pou + "\n";
                return;
            }
            // TRUE only through the first cycle; it is set FALSE after the step calls.
            code += "\nVAR\n  _SFC_init : BOOL := TRUE;\n";
            for (int i = 0; i < var_steps.Count; i++)
                code += string.Format("  {0} : SFC_STEP;\n  {1} : BOOL;\n", var_steps[i], var_states[i]);
            code += tranVarCode;
            foreach (ExtAction a in extActions)
                code += string.Format("  {0} : SFC_ACTION;\n", a.name);
            code += "END_VAR\n";

            // PrepareCode1 runs before the transition lines are written, but its text is placed
            // after the step equations.
            string stepCalls = PrepareCode1(Node);
            List<SimpleTreeNode<Item>> flat = new List<SimpleTreeNode<Item>>();
            Node.TreeNodesToLinear(flat);
            // Triggers must be set before the equations below, which read each trigger as a
            // transition name or as "_SFC_init".
            SetStepTriggers(Node, flat);
            List<SimpleTreeNode<Item>> trans = flat.FindAll(n => n.Data.type == itemType.Tran);
            foreach (SimpleTreeNode<Item> t in trans)
            {
                // Inserting at 0 keeps the newest entries first. The entry covers the line about
                // to hold this transition's assignment.
                map.Insert(0, new Map_FileLine_POU() { MinRange = Lines(code) - 1, MaxRange = Lines(code), ItemContent = t.Data });
                // An empty condition is written as FALSE, so that transition never fires;
                // otherwise e.g. "T1 := START;".
                code += string.Format("{0} := {1};\n", t.Data.name, t.Data.tran.expr.Trim() == "" ? "FALSE" : t.Data.tran.expr);
            }
            // a transition fires when it holds and all the steps before it are active; of the transitions
            // after the same steps (a selection) the left one goes first
            Func<SimpleTreeNode<Item>, string> fire = t => t.Data.name + string.Concat(t.Data.tran.FromStep.ConvertAll(s => " AND " + s + ".X"))
                + string.Concat(trans.GetRange(0, trans.IndexOf(t)).FindAll(p => string.Join(",", p.Data.tran.FromStep) == string.Join(",", t.Data.tran.FromStep)).ConvertAll(p => " AND NOT " + p.Data.name));
            // For each step, _S is the OR of its entry terms and a hold term. E.g. S2 entered by
            // T1 from S1 and left by T2 gives "_S2 := (T1 AND S1.X) OR S2.X AND NOT ((T2 AND
            // S2.X));". When T2 and T3 both leave S1, fire(T3) reads "T3 AND S1.X AND NOT T2".
            foreach (SimpleTreeNode<Item> s in flat.FindAll(n => n.Data.type == itemType.Step || n.Data.type == itemType.Init))
            {
                // "_SFC_init" is kept bare, so the initial step turns on in the first cycle.
                List<string> terms = s.Data.step.triggers.ConvertAll(t => t == "_SFC_init" ? t : "(" + fire(trans.Find(n => n.Data.name == t)) + ")");
                List<string> leave = trans.FindAll(t => t.Data.tran.FromStep.Contains(s.Data.name)).ConvertAll(t => "(" + fire(t) + ")");
                // ST binds AND tighter than OR, so the hold term stands as one alternative beside
                // the entry terms.
                terms.Add(s.Data.name + ".X" + (leave.Count > 0 ? " AND NOT (" + string.Join(" OR ", leave) + ")" : ""));
                code += string.Format("_{0} := {1};\n", s.Data.name, string.Join(" OR ", terms));
            }
            // Clearing after the step calls keeps _SFC_init TRUE for exactly the first cycle.
            code += stepCalls + "_SFC_init := FALSE;\n";
            foreach (ExtAction a in extActions)
            {
                List<string> args = new List<string>();
                // Same order as qualText, so each non-empty flag becomes one argument, e.g. N =
                // "S1.X" gives "N:=S1.X". T comes last.
                string[] quals = { a.N, a.R, a.S, a.L, a.D, a.P, a.SD, a.DS, a.SL, a.P1, a.P0 };
                for (int q = 0; q < quals.Length; q++)
                    if (quals[q] != "") args.Add(qualText[q] + ":=" + quals[q]);
                if (!string.IsNullOrEmpty(a.T)) args.Add("T:=" + a.T);
                code += string.Format("{0}({1});\n", a.name, string.Join(", ", args));
                // The range runs from the IF line to the last line of the body; a one-line body
                // spans two lines.
                map.Insert(0, new Map_FileLine_POU() { MinRange = Lines(code), MaxRange = Lines(code) + Lines(a.code), ItemContent = a });
                // The body runs only while the action block's A output is TRUE.
                code += string.Format("IF {0}.A THEN\n{1}\nEND_IF;\n", a.name, a.code);
            }
            code += "END_" + pou + "\n";
        }

        // number of the line the text ends in
        static int Lines(string text)
        {
            // E.g. "a\nb\n" splits into three parts, so text ending in a line break gives the
            // number of the next line.
            return text.Split('\n').Length;
        }

        public override void EnterExecutionMode(object onlineManager)
        {
            // Any other object leaves Mode unchanged and no watch attached.
            liveWatch = onlineManager as OnlineWatch;
            if (liveWatch != null) Mode = DiagramModeEnum.Simulation;
            pictureBox1.Refresh();
        }

        public override void ExitExecutionMode()
        {
            Mode = DiagramModeEnum.Edit;
            liveWatch = null;
            pictureBox1.Refresh();
        }

        private void StepTran_Click(object sender, EventArgs e)
        {
            InsertPair(true);
        }

        private void TranStep_Click(object sender, EventArgs e)
        {
            InsertPair(false);
        }

        /// <summary>
        /// Inserts a step and a transition (or a transition and a step) where the sequence keeps
        /// alternating: after a selection ending in a transition, else before it (and the reverse for
        /// transition-step); the new pair is selected.
        /// </summary>
        private void InsertPair(bool stepFirst)
        {
            // Without a selection, i.e. a root with no children, nothing is inserted.
            if (selBox.boxNode == null) return;
            bool afterTran = selBox.Node2.Data.type == itemType.Tran || selBox.Node2.Data.type == itemType.SelectSeq;
            // E.g. with S1, T1, J1 and T1 selected, step-transition goes after T1 (index 2) and
            // gives S1, T1, S2, T2, J1. With S1 selected it goes before S1, giving S2, T2, S1, so
            // steps and transitions still alternate.
            int index = (afterTran == stepFirst) ? selBox.Node2.Index + 1 : selBox.Node1.Index;
            selBox.Node1 = selBox.boxNode.Nodes.Insert(index, new Item(stepFirst ? itemType.Step : itemType.Tran));
            selBox.Node2 = selBox.boxNode.Nodes.Insert(index + 1, new Item(stepFirst ? itemType.Tran : itemType.Step));
            Item step = (stepFirst ? selBox.Node1 : selBox.Node2).Data, tran = (stepFirst ? selBox.Node2 : selBox.Node1).Data;
            // Names continue the counters, e.g. S2 and T2 after S1 and T1.
            step.name = step.step.name = propPOU.StepPrefix + (++stepNum).ToString();
            step.step.stepNum = stepNum;
            tran.name = propPOU.TranPrefix + (++tranNum).ToString();
            // The whole tree is laid out, since the insertion can change the size of every
            // ancestor.
            RecalcDiagram(tree);
            AddToUndo();
            pictureBox1.Refresh();
        }

        /// <summary>
        /// The hint beside the selected item: its name and actions (step) or condition (transition).
        /// </summary>
        class ActionHint
        {
            public bool state;
            Rectangle rect;
            string text = "";

            /// <summary>
            /// The hint starts 10 px right of and below the point, one row per text line. E.g. step
            /// S2 with two actions has three lines and, with the defaults, a box 140 by 60.
            /// </summary>
            public void CalcCoord(int x, int y, SimpleTreeNode<Item> node, PouProperties prop)
            {
                text = "";
                if (node != null && (node.Data.type == itemType.Step || node.Data.type == itemType.Init))
                    foreach (StepAction a in node.Data.step.actions)
                        text += "\n" + a.name + " (" + a.qTime + ")";
                else if (node != null && node.Data.type == itemType.Tran)
                    text = "\n" + node.Data.tran.expr;
                if (node != null) text = node.Data.name + text;
                rect = new Rectangle(x + 10, y + 10, prop.actionNameSizeX + prop.actionQualSizeX, prop.actionSizeY * text.Split('\n').Length);
            }

            public void Validation(int x, int y)
            {
                Rectangle r = rect;
                r.Inflate(30, 30);
                // The hint stays on while the pointer is within 30 px of its box.
                state = r.Contains(x, y);
            }

            public void Display(Graphics g)
            {
                // Nothing is drawn while the hint is off, or when there was no node and the text
                // is empty.
                if (!state || text == "") return;
                g.FillRectangle(Brushes.LightYellow, rect);
                g.DrawRectangle(Pens.Gray, rect);
                g.DrawString(text, SystemFonts.DefaultFont, Brushes.Black, rect);
            }
        }
    }
}
