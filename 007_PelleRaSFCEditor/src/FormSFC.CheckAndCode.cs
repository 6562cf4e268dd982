/*
 * Checks an SFC diagram and its variable and action tables, then links steps and transitions for
 * generated code. DiagramCheck runs its checks in order and stops at the first failure, returning
 * a code and appending a message to outString. It checks variable names, then the action table,
 * then the flattened tree's steps and jumps, then builds per-action qualifier expressions in
 * extActions and imports the SFC_blocks library if needed. The trigger methods walk the tree
 * recursively and write into node data, using FirstStepsList and LastStepsList for neighbours.
 * PrepareCode1 clears, then recalculates, then emits one call line per step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using PelleRa.STComp04;
using PelleRa.STComp05;
using PelleRa.Public;
using PelleRa.CPD_Objects;
using PelleRa.TreeItems;
using PelleRa;
using System.Xml.Schema;
using CPSim;

namespace PelleRa.SFCEditor
{
    #region Form Class
    public partial class FormSFC : CPDIChild
    {
        /// <summary>
        /// Builds count spaces by padding an empty string, so Indent(4) gives four spaces and
        /// Indent(0) an empty string; a negative count makes PadLeft throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string Indent(int count)
        {
            return "".PadLeft(count);
        }

        /// <summary>
        /// Comparsion function used in Sort metod to sort variable name.
        /// </summary>
        int VarSort(Variable x, Variable y)
        {
            // Orders variables by name with null names first: two nulls compare equal, a null
            // sorts before any name, and otherwise the ordinary string CompareTo decides.
            if (x.name == null && y.name == null) return 0;

            if (x.name == null)
                return -1;

            if (y.name == null)
                return 1;

            else
                return x.name.CompareTo(y.name);
        }

        /// <summary>
        /// Primary diagram syntax check
        /// </summary>
        /// <param name="Node">Start tree root Node</param>
        /// <param name="outString">Diagram check return message</param>
        /// <returns></returns>
        public int DiagramCheck(SimpleTreeNode<Item> Node, out string outString, out string tranVarCode)
        {
            // The checks stop at the first failure: 1-7 are variable errors, 10-12 action-table
            // errors, and 21-25 step, jump, action and name errors. The method returns 0 when
            // every check passed, or when Node is null after the variable and action checks.
            // varNames_init gathers the upper-cased variable names for the final cross-kind name
            // check.
            List<string> varNames_init = new List<string>();
            List<string> varNames_done = new List<string>();

            int i = 0;
            // Both outs are set first so every early return leaves them defined; tranVarCode stays
            // empty when the check stops before the tree is flattened.
            outString = String.Empty;
            tranVarCode = String.Empty;

            {
                #region Variable name check...

                VarFromGridView();

                Comparison<Variable> VarCompare = new Comparison<Variable>(Variable.CompareVariableName);

                // Each section is sorted so that a repeated name can be found by comparing
                // neighbours only; the comparison is upper-cased, so "Start" and "START" count as
                // one name when they end up side by side.
                @var.Sort(VarCompare);
                var_input.Sort(VarCompare);
                var_output.Sort(VarCompare);
                var_inout.Sort(VarCompare);
                var_const.Sort(VarCompare);
                var_retain.Sort(VarCompare);


                // Returns 1 on the first repeat in VAR. The loops below do the same for VAR_INPUT
                // (2), VAR_OUTPUT (3), VAR_INOUT (4), CONSTANT (5) and RETAIN (6), so a repeat in
                // an earlier section is reported before one in a later section.
                for (i = 1; i < @var.Count; i++)
						if (@var[i].name.ToUpper() == @var[i - 1].name.ToUpper()) //Variable name is duplicated
                {
							outString += string.Format(Resources.Strings.DuplicatedVariable, @var[i].name, "VAR");
                    return 1;
                }

                for (i = 1; i < var_input.Count; i++)
                    if (var_input[i].name.ToUpper() == var_input[i - 1].name.ToUpper()) //Variable name is duplicated
                    {
						outString += string.Format(Resources.Strings.DuplicatedVariable, var_input[i].name, "VAR_INPUT");
                        return 2;
                    }

                for (i = 1; i < var_output.Count; i++)
                    if (var_output[i].name.ToUpper() == var_output[i - 1].name.ToUpper()) //Variable name is duplicated
                    {
						outString += string.Format(Resources.Strings.DuplicatedVariable, var_output[i].name, "VAR_OUTPUT");
                        return 3;
                    }

                for (i = 1; i < var_inout.Count; i++)
                    if (var_inout[i].name.ToUpper() == var_inout[i - 1].name.ToUpper()) //Variable name is duplicated
                    {
						outString += string.Format(Resources.Strings.DuplicatedVariable, var_inout[i].name, "VAR_INOUT");
                        return 4;
                    }

                for (i = 1; i < var_const.Count; i++)
                    if (var_const[i].name.ToUpper() == var_const[i - 1].name.ToUpper()) //Variable name is duplicated
                    {
						outString += string.Format(Resources.Strings.DuplicatedVariable, var_const[i].name, "CONSTANT");
                        return 5;
                    }

                for (i = 1; i < var_retain.Count; i++)
                    if (var_retain[i].name.ToUpper() == var_retain[i - 1].name.ToUpper()) //Variable name is duplicated
                    {
						outString += string.Format(Resources.Strings.DuplicatedVariable, var_retain[i].name, "RETAIN");
                        return 6;
                    }

                // All six sections are merged into one sorted list to catch a name declared in two
                // different sections, e.g. X in VAR and x in VAR_INPUT, which the per-section
                // loops cannot see; such a repeat returns 7.
                List<Variable> v = new List<Variable>();
                v.AddRange(var);
                v.AddRange(var_input);
                v.AddRange(var_output);
                v.AddRange(var_inout);
                v.AddRange(var_const);
                v.AddRange(var_retain);
                v.Sort(VarCompare);

                // The Count guard keeps v[0] from throwing when no variables are declared;
                // varNames_init then stays empty.
                if (v.Count > 0)
                {
                    varNames_init.Add(v[0].name.ToUpper());
                    for (i = 1; i < v.Count; i++)
                    {
                        if (v[i].name.ToUpper() == v[i - 1].name.ToUpper()) //Variable name is duplicated
                        {
							outString += string.Format(Resources.Strings.NoActionDefined, v[i].name);
                            return 7;
                        }
                        varNames_init.Add(v[i].name.ToUpper());
                    }
                }

                #endregion

                #region Actions syntax check

                // A non-zero result maps -1 to 10, 1 to 11 and 2 to 12. Any other non-zero value
                // leaves r at 0, so the method returns 0 without running the diagram checks below.
                int ch = ActionsFromGridView2();
                if (ch != 0)
                {
                    int r = 0;
                    switch (ch)
                    {
                        case -1:
                            outString += string.Format(Resources.Strings.NoActionDefined);
                            r = 10;
                            break;
                        case 1:
                            outString += string.Format(Resources.Strings.EmptyActionName);
                            r = 11;
                            break;
                        case 2:
                            outString += string.Format(Resources.Strings.ActionNamesNotUnique);
                            r = 12;
                            break;
                    }
                    return r;
                }

                #endregion

                // With no tree root only the variable and action checks apply, and the method
                // returns 0.
                if (Node != null)
                {
                    #region Step and jump id and state

                    // Step numbering and the step and state lists are reset before CalcStepId
                    // runs, so a repeated check starts from the same empty state.
                    sfcStepId = 0;
                    var_steps.Clear();
                    var_states.Clear();
                    CalcStepId(Node, sfcStateNum, ref outString);

                    #endregion

                    //Create linear list
                    List<SimpleTreeNode<Item>> flatList = new List<SimpleTreeNode<Item>>();
                    // flatList holds references to the tree nodes, so state and jump changes made
                    // through it land on the diagram nodes themselves.
                    Node.TreeNodesToLinear(flatList);

                    //clear transitions from list
                    for (i = 0; i < flatList.Count; )
                    {
                        // Transitions, sequence nodes, rungs and the root are dropped, leaving
                        // only steps, initial steps and jumps. i advances only when nothing was
                        // removed, because RemoveAt shifts the next node into slot i.
                        if (flatList[i].Data.type == itemType.Tran
                            || flatList[i].Data.type == itemType.SelectSeq
                            || flatList[i].Data.type == itemType.SelectSeqRung
                            || flatList[i].Data.type == itemType.SimultSeq
                            || flatList[i].Data.type == itemType.SimultSeqRung
                            || flatList[i].Data.type == itemType.Root)
                        {
                            // Each transition adds one declaration to tranVarCode, e.g. a
                            // transition T1 gives "  T1 : BOOL;\n".
                            if (flatList[i].Data.type == itemType.Tran)
                            {
                                // Create "net" variable list
                                tranVarCode += "  " + flatList[i].Data.name + " : BOOL;\n";
                            }
                            flatList.RemoveAt(i);
                        }
                        else
                        {

                            // A jump's target is looked up by exact, case-sensitive name among the
                            // nodes still in the list. The target's step.idNum becomes nextIdNum,
                            // and -1 marks a missing target for the check that returns 22.
                            if (flatList[i].Data.type == itemType.Jump)
                            {
                                if (flatList.Exists(m => m.Data.name.Equals(flatList[i].Data.jump.nextStep)))
                                {
                                    SimpleTreeNode<Item> nextNode = flatList.Find(m => m.Data.name.Equals(flatList[i].Data.jump.nextStep));
                                    flatList[i].Data.jump.nextIdNum = nextNode.Data.step.idNum;
                                }
                                else
                                {
                                    flatList[i].Data.jump.nextIdNum = -1;
                                }
                            }
                            i = i + 1;
                        }
                    }

                    // Sorts by name with null names first, so equal names become neighbours for
                    // the duplicate check below.
                    flatList.Sort((x, y) => (x.Data.name == null || y.Data.name == null) ? (x.Data.name == null ? ((y.Data.name == null) ? 0 : -1) : 1) : x.Data.name.CompareTo(y.Data.name));

                    // Every step and jump is reset to the Normal visual state first, so Duplicated
                    // marks from an earlier failed check do not linger.
                    for (i = 0; i < flatList.Count; i++)
                    {
                        switch (flatList[i].Data.type)
                        {
                            case itemType.Init:
                            case itemType.Step:
                                flatList[i].Data.step.state = (int)VisualStates.Normal;
                                break;
                            case itemType.Jump:
                                flatList[i].Data.jump.state = (int)VisualStates.Normal;
                                break;
                        }
                    }

                    for (i = 0; i < flatList.Count; i++)
                    {
                        // Names are compared upper-cased with the previous node only. On a repeat
                        // both nodes are marked Duplicated, the message follows the type of the
                        // later node, and the method returns 21 at the first repeat.
                        if (i > 0 && flatList[i].Data.name.ToUpper() == flatList[i-1].Data.name.ToUpper() )
                        {
                            // Step name is duplicated.
                            switch (flatList[i].Data.type)
                            {
                                case itemType.Init:
                                case itemType.Step:
                                    outString += string.Format(Resources.Strings.DuplicatedStep, flatList[i].Data.name);
                                    flatList[i].Data.step.state = (int)VisualStates.Duplicated;
                                    flatList[i - 1].Data.step.state = (int)VisualStates.Duplicated;
                                    break;
                                case itemType.Jump:
                                    outString += string.Format(Resources.Strings.DuplicatedJump, flatList[i].Data.name);
                                    flatList[i].Data.jump.state = (int)VisualStates.Duplicated;
                                    flatList[i - 1].Data.jump.state = (int)VisualStates.Duplicated;
                                    break;
                            }
                            return 21;
                        }
                        else
                        {
                            // A jump whose target was not found, shown by nextIdNum -1, returns 22
                            // with the source and destination names in the message.
                            if ((flatList[i].Data.type == itemType.Jump) && (flatList[i].Data.jump.nextIdNum == -1))
                            {
                                outString += string.Format("Jump from {0} to {1} is not valid. Destination step does not exist.",
                                                            flatList[i].Data.name,
                                                            flatList[i].Data.jump.nextStep
                                                            );
                                return 22;
                            }
                            else
                            {
                                // A node still named Step?, in any letter case, returns 23.
                                if (flatList[i].Data.name.ToUpper() == "Step?".ToUpper())
                                {
                                    outString = outString + "Step name " + flatList[i].Data.name + " is not valid.";
                                    return 23;
                                }
                            }
                        }
                    }

                    // Determine all possible actions defined by steps
                    for (int j = 0; j < extActions.Count; j++)
                    {
                        // All qualifier expressions and time lists are emptied before rebuilding,
                        // since the loop below only appends to them.
                        extActions[j].N = "";
                        extActions[j].R = "";
                        extActions[j].S = "";
                        extActions[j].L = "";
                        extActions[j].D = "";
                        extActions[j].P = "";
                        extActions[j].SD = "";
                        extActions[j].DS = "";
                        extActions[j].SL = "";
                        extActions[j].P1 = "";
                        extActions[j].P0 = "";
                        extActions[j].listT.Clear();
                    }

                    for (i = 0; i < flatList.Count; i++)
                    {
                        // For each action of a step, the matching extActions entry is found by
                        // exact name and its index stored in num. The step's flag Name.X is then
                        // OR-ed into that entry's expression for the action's qualifier. For
                        // example, steps S1 and S2 both using action A with qualifier 0 give A.N =
                        // "S1.X OR S2.X".
                        if ((flatList[i].Data.type == itemType.Step) || (flatList[i].Data.type == itemType.Init))
                        {
                            for (int j = 0; j < flatList[i].Data.step.actions.Count; j++)
                            {
                                // num starts at -1 so an action with no matching entry can be
                                // detected once the search ends.
                                flatList[i].Data.step.actions[j].num = -1;
                                for (int k = 0; k < extActions.Count; k++)
                                {
                                    if (flatList[i].Data.step.actions[j].name == extActions[k].name)
                                    {
                                        flatList[i].Data.step.actions[j].num = k;
                                        // A qual value outside 0-10 matches no case: num is still
                                        // set, but no expression is built for that step.
                                        switch (flatList[i].Data.step.actions[j].qual)
                                        {
                                            case 0: //N
                                                if (extActions[k].N != "") extActions[k].N += " OR ";
                                                extActions[k].N += flatList[i].Data.name + ".X";
                                                break;
                                            case 1: //R
                                                if (extActions[k].R != "") extActions[k].R += " OR ";
                                                extActions[k].R += flatList[i].Data.name + ".X";
                                                break;
                                            case 2: //S
                                                if (extActions[k].S != "") extActions[k].S += " OR ";
                                                extActions[k].S += flatList[i].Data.name + ".X";
                                                break;
                                            // The timed qualifiers L, D, SD, DS and SL also copy
                                            // the step's qTime into T and add one ExtActionTime
                                            // per step. T ends up holding the time of the last
                                            // step processed, while listT keeps each step's own
                                            // time.
                                            case 3: //L
                                                if (extActions[k].L != "") extActions[k].L += " OR ";
                                                extActions[k].L += flatList[i].Data.name + ".X";
                                                extActions[k].T = flatList[i].Data.step.actions[j].qTime;
                                                extActions[k].listT.Add(new ExtActionTime(flatList[i].Data.name, "L", extActions[k].T));
                                                break;
                                            case 4: //D
                                                if (extActions[k].D != "") extActions[k].D += " OR ";
                                                extActions[k].D += flatList[i].Data.name + ".X";
                                                extActions[k].T = flatList[i].Data.step.actions[j].qTime;
                                                extActions[k].listT.Add(new ExtActionTime(flatList[i].Data.name, "D", extActions[k].T));
                                                break;
                                            case 5: //P    
                                                if (extActions[k].P != "") extActions[k].P += " OR ";
                                                extActions[k].P += flatList[i].Data.name + ".X";
                                                break;
                                            case 6: //SD
                                                if (extActions[k].SD != "") extActions[k].SD += " OR ";
                                                extActions[k].SD += flatList[i].Data.name + ".X";
                                                extActions[k].T = flatList[i].Data.step.actions[j].qTime;
                                                extActions[k].listT.Add(new ExtActionTime(flatList[i].Data.name, "SD", extActions[k].T));
                                                break;
                                            case 7: //DS
                                                if (extActions[k].DS != "") extActions[k].DS += " OR ";
                                                extActions[k].DS += flatList[i].Data.name + ".X";
                                                extActions[k].T = flatList[i].Data.step.actions[j].qTime;
                                                extActions[k].listT.Add(new ExtActionTime(flatList[i].Data.name, "DS", extActions[k].T));
                                                break;
                                            case 8: //SL
                                                if (extActions[k].SL != "") extActions[k].SL += " OR ";
                                                extActions[k].SL += flatList[i].Data.name + ".X";
                                                extActions[k].T = flatList[i].Data.step.actions[j].qTime;
                                                extActions[k].listT.Add(new ExtActionTime(flatList[i].Data.name, "SL", extActions[k].T));
                                                break;
                                            case 9: //P1
                                                if (extActions[k].P1 != "") extActions[k].P1 += " OR ";
                                                extActions[k].P1 += flatList[i].Data.name + ".X";
                                                break;
                                            case 10: //P0
                                                if (extActions[k].P0 != "") extActions[k].P0 += " OR ";
                                                extActions[k].P0 += flatList[i].Data.name + ".X";
                                                break;
                                        }
                                        // Ends the search at the first entry whose name matches,
                                        // so that entry alone receives this step's expression.
                                        break;
                                    }
                                }
                                // An action naming no entry in extActions returns 24.
                                if (flatList[i].Data.step.actions[j].num < 0)
                                {
                                    outString = outString + "Step action " + flatList[i].Data.name + "." + flatList[i].Data.step.actions[j].name + " is unavaliable.";
                                    return 24;
                                }
                            }
                        }
                    }

                    // Sumarise used names
                    List<string> varNames = new List<string>();
                    // Collects variable, step, transition and jump names into one list. After
                    // sorting, any repeat that is equal character for character returns 25, so for
                    // example a step and a variable with one shared name are rejected.
                    varNames.AddRange(varNames_init);
                    varNames.AddRange(stepNames);
                    varNames.AddRange(tranNames);
                    varNames.AddRange(jumpNames);
                    varNames.AddRange(varNames_done);

                    // Sorting puts repeated names next to each other, so one pass over neighbours
                    // is enough.
                    varNames.Sort();
                    for (i = 1; i < varNames.Count; i++)
                        if (varNames[i] == varNames[i - 1])
                        {
                            outString = outString + "The name " + varNames[i] + " is duplicated among steps, trasitions, jumps, vars or actions.";
                            return 25;
                        }

                    // If standard diagram names are not in the list of imported libraries import SFC_blocks library

                    CPD_Project prj = MasterProject as CPD_Project;
                    bool sfc = false;
                    // Searches the project's imported packages for one named SFC_blocks; the cast
                    // treats every list entry as an STIdentificator.
                    for (i = 0; i < prj.ImpLibs.ImpPkgList.Count; i++) if (((STIdentificator)prj.ImpLibs.ImpPkgList[i]).Nazwa == "SFC_blocks") { sfc = true; break; }
                    if (!sfc)
                    {
                        STPackage pkg = new STPackage();
                        // The library path is the $LibDir application variable, expanded by
                        // UnfoldApplicationVariable, followed by SFC_blocks.lcp.
                        bool imp = pkg.LoadBrowseAppLibrary(PelleRaBridge.MDIParent.UnfoldApplicationVariable("$LibDir" + Path.DirectorySeparatorChar + "SFC_blocks.lcp"));
                        // When the library file fails to load the user may pick it by hand; when
                        // it loads, it is added to the project.
                        if (!imp)
                        {
							// On Yes the library dialog opens in update mode for the new package,
							// and the package is added only when that dialog closes with OK. On No
							// nothing is imported and the check still returns 0.
							if (MessageBox.Show(Resources.Strings.SFCLibraryNotFound, Resources.Strings.SFCblocks,
								MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                            {
                                CPD_LibraryForm updForm = new CPD_LibraryForm();
                                updForm.WykOper = CPD_LibraryForm.CurrentOperation.UPDATE;
                                updForm.Item = pkg;
                                updForm.ProjectPtr = prj;
                                if (updForm.ShowDialog(this) == DialogResult.OK)
                                {                                
                                    // The project is marked modified and the project tree is
                                    // notified only when AddOrUpdateLib reports a change.
                                    if (prj.AddOrUpdateLib(pkg))
                                    {
                                        prj.SetModifiedFlag(true);
                                        PelleRaBridge.MDIParent.NotifyWindowTreeProjectChange(prj);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (prj.AddOrUpdateLib(pkg))
                            {
                                prj.SetModifiedFlag(true);
                                PelleRaBridge.MDIParent.NotifyWindowTreeProjectChange(prj);
                            }
                        }
                    }
                }
            }
            // Reached when every check passed or was skipped; the outcome of the library import
            // does not change the result.
            return 0;

        }

        /// <summary>
        /// Clear (empty) tree step trigers
        /// </summary>
        public void ClearStepTriggers(SimpleTreeNode<Item> Node)
        {
            // Empties trigger lists recursively. Steps lose their triggers, transitions lose their
            // FromStep and ToStep lists, container nodes pass the call to their children, and
            // jumps are left alone. Any other type shows an error box and is skipped. This must
            // run before CalcStepTriggers, which only appends.
            switch (Node.Data.type)
            {
                case itemType.Init:
                case itemType.Step:
                    Node.Data.step.triggers.Clear();
                    break;
                case itemType.Tran:
                    Node.Data.tran.FromStep.Clear();
                    Node.Data.tran.ToStep.Clear();
                    break;
                case itemType.SelectSeq:
                case itemType.SelectSeqRung:
                case itemType.SimultSeq:
                case itemType.SimultSeqRung:
                case itemType.Root:
                    for (int i = 0; i < Node.Nodes.Count; i++)
                    {
                        ClearStepTriggers(Node.Nodes[i]);
                    }
                    break;
                case itemType.Jump:
                    break;
                default:
                    MessageBox.Show(string.Format(Resources.Strings.WrongType, Node.Data.name, Node.Data.type),
                        "ClearStepTriggers", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
        }

        /// <summary>
        /// Find all steps that can be first AFTER the transition.
        /// </summary>
        public List<string> FirstStepsList(SimpleTreeNode<Item> Node, List<SimpleTreeNode<Item>> treeFlatList, List<string> list)
        {
            // Node is the node following a transition, and the step names activated after it are
            // added to list. The same list is returned, so nested calls fill one list. A step adds
            // its own name. A jump adds its target step's name, found by exact name in
            // treeFlatList, or shows an error box when none matches.
            switch (Node.Data.type)
            {
                case itemType.Init:
                case itemType.Step:
                    list.Add(Node.Data.name);
                    break;
                case itemType.Jump:
                    //Find jump destination step
                List<SimpleTreeNode<Item>> jumpNodeList = treeFlatList.FindAll(x => x.Data.name.Equals(Node.Data.jump.nextStep));
                if (jumpNodeList.Count > 0)
                {
                    SimpleTreeNode<Item> nextNode = jumpNodeList[0];
                    list.Add(nextNode.Data.name);
                } 
                else
                    {
                        MessageBox.Show(string.Format(Resources.Strings.WrongType, Node.Data.name, Node.Data.type),
        "FirstStepsList()", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
				break;
                case itemType.SimultSeq:
                    // In a simultaneous sequence every branch becomes active at once, so the first
                    // node of each branch is used. A step is added, a nested simultaneous sequence
                    // is searched the same way, and any other first node, an Init node included,
                    // adds nothing.
                    for (int i = 0; i < Node.Nodes.Count; i++)
                    {
                        switch (Node.Nodes[i].Nodes[0].Data.type)
                        {
                            case itemType.Step:
                                list.Add(Node.Nodes[i].Nodes[0].Data.name);
                                break;
                            case itemType.SimultSeq:
                                FirstStepsList(Node.Nodes[i].Nodes[0], treeFlatList, list);
                                break;
                            default:
                                break;
                        }
                    }
                    break;

                default:
                    break;
            }
            return list;
        }

        /// <summary>
        /// Find all steps that can be last BEFORE the transition.
        /// </summary>
        public List<string> LastStepsList(SimpleTreeNode<Item> Node, List<string> list)
        {
            // Works like FirstStepsList in reverse: Node is the node before a transition, and the
            // last node of each simultaneous branch is taken. Jumps and any other types add
            // nothing.
            switch (Node.Data.type)
            {
                case itemType.Init:
                case itemType.Step:
                    list.Add(Node.Data.name);
                    break;
                case itemType.SimultSeq:
                    for (int i = 0; i < Node.Nodes.Count; i++)
                    {
                        switch (Node.Nodes[i].Nodes[Node.Nodes[i].Nodes.Count - 1].Data.type)
                        {
                            case itemType.Step:
                                list.Add(Node.Nodes[i].Nodes[Node.Nodes[i].Nodes.Count - 1].Data.name);
                                break;
                            case itemType.SimultSeq:
                                LastStepsList(Node.Nodes[i].Nodes[Node.Nodes[i].Nodes.Count - 1], list);
                                break;
                            default:
                                break;
                        }
                    }
                    break;
            }
            return list;
        }

        /// <summary>
        /// Find all transitions that can be first AFTER the step.
        /// </summary>
        public List<SimpleTreeNode<Item>> FirstTransList(SimpleTreeNode<Item> Node, List<SimpleTreeNode<Item>> list)
        {
            // Node is the node following a step. A transition is added itself. For a selection
            // sequence the first node of each branch is used, since any branch may be chosen.
            // Nested selections are searched the same way.
            switch (Node.Data.type)
            {
                case itemType.Tran:
                    list.Add(Node);
                    break;
                case itemType.SelectSeq:
                    for (int i = 0; i < Node.Nodes.Count; i++)
                    {
                        switch (Node.Nodes[i].Nodes[0].Data.type)
                        {
                            case itemType.Tran:
                                list.Add(Node.Nodes[i].Nodes[0]);
                                break;
                            case itemType.SelectSeq:
                                FirstTransList(Node.Nodes[i].Nodes[0], list);
                                break;
                            default:
                                break;
                        }
                    }
                    break;
            }
            return list;

        }

        /// <summary>
        /// Calculate (list of) step triggers 
        /// </summary>
        public string CalcStepTriggers(SimpleTreeNode<Item> Node, List<SimpleTreeNode<Item>> treeFlatList)
        {
            // For each transition, FromStep is filled with the steps just before it and ToStep
            // with the steps just after it. The root and container nodes pass the call to their
            // children, and steps, initial steps and jumps do nothing. The returned string is
            // always empty.
            string s = "";

            switch (Node.Data.type)
            {
                case itemType.Tran:
                    
                    //Move up from transition
                    SimpleTreeNode<Item> n = Node;
                    // A transition at index 0 is the first node of its branch, so its predecessor
                    // lies outside. The walk climbs two levels, from branch rung to sequence node,
                    // until it reaches a node with a left sibling. With root children [Init, T1,
                    // S2], T1 gets Init directly; a transition first in a selection branch gets
                    // the node before the whole selection.
                    int i = n.Index;
                    while (i <= 0)  // Only steps at index 2,4... Also step can have child nodes.
                    {
                        n = n.Parent;
                        n = n.Parent;
                        i = n.Index;
                    }
                    SimpleTreeNode<Item> prevNode = n.Parent.Nodes[i - 1];
                    LastStepsList(prevNode, Node.Data.tran.FromStep);

                    //Move down from transition
                    n = Node;
                    i = n.Index;
                    // The same two-level climb downwards: while the node is last in its parent it
                    // moves up, and the next sibling then starts what follows the transition.
                    while (i >= (n.Parent.Nodes.Count - 1))  //Last step is at highest index.
                    {
                        n = n.Parent;
                        n = n.Parent;
                        i = n.Index;
                    }
                    SimpleTreeNode<Item> nextNode = n.Parent.Nodes[i + 1];
                    FirstStepsList(nextNode, treeFlatList, Node.Data.tran.ToStep);

                    break;
				case itemType.Root:
					for (int j = 0; j < Node.Nodes.Count; j++)
					{
                        CalcStepTriggers(Node.Nodes[j], treeFlatList);
					}
					break;
                case itemType.SelectSeq:
                case itemType.SelectSeqRung:
                case itemType.SimultSeq:
                case itemType.SimultSeqRung:
                    for (int j = 0; j < Node.Nodes.Count; j++)
                    {
                        CalcStepTriggers(Node.Nodes[j], treeFlatList);
                    }
                    break;
                case itemType.Init:
                    break;
                case itemType.Step:
					break;
				case itemType.Jump:
					break;
                default:
                    MessageBox.Show(string.Format(Resources.Strings.WrongType, Node.Data.name, Node.Data.type),
                        "CalcStepTriggers()", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
            return s;
        }

        /// <summary>
        /// Set step triggers to all subsequent steps
        /// </summary>
        public string SetStepTriggers(SimpleTreeNode<Item> Node, List<SimpleTreeNode<Item>> treeFlatList)
        {
            // Adds each transition's name to the triggers of the steps it activates. These are the
            // next node when it is a step, the first node of each branch of a following
            // simultaneous sequence, or a following jump's target found by exact name. A following
            // transition adds nothing.
            string s = "";

            switch (Node.Data.type)
            {
                case itemType.Tran:

                    //Move down from transition
                    SimpleTreeNode<Item> n = Node;
                    int i = n.Index;
                    // Uses the same two-level climb as CalcStepTriggers to find the node after the
                    // transition.
                    while (i >= (n.Parent.Nodes.Count- 1))  //Last step is at highest index.
                    {
                        n = n.Parent;
                        n = n.Parent;
                        i = n.Index;
                    }
                    SimpleTreeNode<Item> nextNode = n.Parent.Nodes[i + 1];

                    switch (nextNode.Data.type)
                    {
                        case itemType.Tran:
                            break;
                        case itemType.Step:
                            nextNode.Data.step.triggers.Add(Node.Data.name);
                            break;
                        case itemType.SimultSeq:
                            for (int j = 0; j < nextNode.Nodes.Count; j++)
                            {
                                // Reads step data from each branch's first node without a type
                                // check, so each branch is expected to start with a step.
                                nextNode.Nodes[j].Nodes[0].Data.step.triggers.Add(Node.Data.name);
                            }
                            break;
                        case itemType.Jump:
                            if (treeFlatList.Exists(x => x.Data.name.Equals(nextNode.Data.jump.nextStep)))
                            {
                                SimpleTreeNode<Item> node = treeFlatList.Find(x => x.Data.name.Equals(nextNode.Data.jump.nextStep));
								if (node != null)
								{
									node.Data.step.triggers.Add(Node.Data.name);
								}
                            }
                            else
                            {
                                MessageBox.Show(string.Format(Resources.Strings.WrongType, nextNode.Data.name, nextNode.Data.type),
							"SetStepTriggers()", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
						break;
                        default:
                            break;
                    }
                    break;
                case itemType.Root:  // in this case root is tree[0]
                    // The root's first child receives the "_SFC_init" trigger before the children
                    // are visited. Because triggers are only appended, a second call without
                    // ClearStepTriggers in between adds it again.
                    Node.Nodes[0].Data.step.triggers.Add("_SFC_init");
                    for (int j = 0; j < Node.Nodes.Count; j++)
                    {
                        SetStepTriggers(Node.Nodes[j], treeFlatList);
                    }
                    break;
                case itemType.SelectSeq:
                case itemType.SelectSeqRung:
                case itemType.SimultSeq:
                case itemType.SimultSeqRung:
                    for (int j = 0; j < Node.Nodes.Count; j++)
                    {
                        SetStepTriggers(Node.Nodes[j], treeFlatList);
                    }
                    break;
                case itemType.Init:
                    break;
                case itemType.Step:
                    break;
                case itemType.Jump:
                    break;
                default:
                    MessageBox.Show(string.Format(Resources.Strings.WrongType, Node.Data.name, Node.Data.type),
                        "SetStepTriggers()", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
            return s;
        }

        /// <summary>
        /// Calculate step triggers and prepare code for step maipulation part
        /// </summary>
        public string PrepareCode1(SimpleTreeNode<Item> Node)
        {
            // Clears and recalculates the FromStep and ToStep lists for the whole tree, then emits
            // one call line per step and initial step in tree order; for a step S1 the line is
            // "S1(IN:=_S1);\n". CalcStepTriggers only appends, so without the clear a second call
            // would duplicate every entry.
            string t = "";


            List<SimpleTreeNode<Item>> flatList = new List<SimpleTreeNode<Item>>();
            Node.TreeNodesToLinear(flatList);      //Create linear list fo all tree nodes

            ClearStepTriggers(Node);                 //Clear (empty) step triggers.
            CalcStepTriggers(Node, flatList);     //Calculate (list of) step triggers.

            for (int i = 0; i < flatList.Count; i++)
            {
                if ((flatList[i].Data.type == itemType.Step) || (flatList[i].Data.type == itemType.Init))
                {
					t += string.Format("{0}(IN:=_{0});\n", flatList[i].Data.name);

                }
            }

            return t;

        }
    }
    #endregion //Form class
}
