/*
 * Turns an SFC diagram into Structured Text. The diagram is walked from its initial step to
 * collect step-to-step transitions with their combined conditions. Each step that has actions
 * becomes a function block that wraps one function block per action, and a PROGRAM drives the
 * steps through a CASE on an integer state variable. Project and diagram variables used in action
 * code are passed in and out by copy, through _IN/_OUT ports and underscore-prefixed locals.
 * Translate fixes the call order, because the function block pass fills the per-step and
 * per-action variable maps that the program part reads when it writes calls.
 */
using PelleRa.SFCEditor.Classes.Drawable;
using PelleRa.STComp05;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Interfaces;
using System;
using System.Text;
using PelleRa.Public;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PelleRa.SFCEditor.Forms;

namespace PelleRa.SFCEditor.Classes
{
    /// <summary>
    /// Builds its output in one StringBuilder, and the function blocks are written before the
    /// PROGRAM header, so they come before the program in the returned text. An instance can be
    /// reused because Translate clears every shared field first.
    /// </summary>
    public class SFCTranslator : ITranslator
    {
        /// <summary>
        /// Example: product name "mix" gives "P_MIX_STATE_VAR". The same name is declared in the
        /// program VAR block and switched on by the CASE in the main part.
        /// </summary>
        public static string GetStateVariableName(string productName)
        {
            return String.Format("P_{0}_STATE_VAR", productName.ToUpper());
        }

        /// <summary>
        /// Strips the PROGRAM keyword at its first occurrence, END_PROGRAM at its last, and the
        /// first VAR_EXTERNAL block up to and including the END_VAR after it, so an action's code
        /// can be emitted inside a function block. The program name after PROGRAM stays; when a VAR
        /// block follows, DivideSTCodeIntoParts drops the text before VAR, name included.
        /// </summary>
        public static string RemoveNotRequiredSTCodeParts(string code)
        {
            int indexOfStartPart = code.IndexOf("PROGRAM");
            if (indexOfStartPart >= 0)
            {
                code = code.Remove(indexOfStartPart, "PROGRAM".Length);

                // END_PROGRAM is looked up after PROGRAM was removed, so its index refers to the
                // shortened text.
                int indexOfEndPart = code.LastIndexOf("END_PROGRAM");
                code = code.Remove(indexOfEndPart, "END_PROGRAM".Length);
            }

            int startPart = code.IndexOf("VAR_EXTERNAL");            
            if (startPart >= 0)
            {
                // The END_VAR used is the first one after VAR_EXTERNAL, so later VAR blocks stay;
                // the removed span runs through the end of that keyword.
                int endPart = code.IndexOf("END_VAR", startPart);
                code = code.Remove(startPart, endPart - startPart + "END_VAR".Length);
            }

            return code;
        }

        /// <summary>
        /// Returns the declarations of every VAR and VAR CONSTANT block, and the text after the last
        /// END_VAR. The word boundaries treat underscore as part of a word, so VAR_INPUT or END_VAR
        /// never match VAR. Example: "VAR x:INT; END_VAR x:=1;" gives [" x:INT; ", " x:=1;"].
        /// Without END_VAR, the whole text is code.
        /// </summary>
        public static string[] DivideSTCodeIntoParts(string code)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(code, @"\bEND_VAR\b"))
            {
                string[] parts = System.Text.RegularExpressions.Regex.Split(code, @"\bEND_VAR\b");

                string varsPart = string.Empty;
                // The last part is the code after the final END_VAR, so the declaration loop
                // leaves it out.
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    string varsAndOtherCode = parts[i];
                    // Only the text after VAR or VAR CONSTANT is kept. A part opened by another
                    // keyword such as VAR_INPUT yields no split and adds nothing.
                    string[] varAndOtherCode = System.Text.RegularExpressions.Regex.Split(varsAndOtherCode, @"\bVAR\b(?:\s+CONSTANT\b)?");
                    if (varAndOtherCode.Length > 1)
                    {
                        // Declarations from several blocks are concatenated in order.
                        varsPart += varAndOtherCode[1];
                    }
                }

                return new string[] { varsPart, parts[parts.Length - 1] };
            }
            else return new string[] { string.Empty, code };
        }

        /// <summary>
        /// Order matters: AnalyseDiagram fills the transition list and TranslateStepsAndActionsCode
        /// fills the action and step variable maps, and TranslateVarPart and TranslateMainPart read
        /// both; an action missing from the map would make the parameter lookups throw
        /// KeyNotFoundException.
        /// </summary>
        public string Translate(SFCDiagram diagram)
        {
            // All per-translation state is reset here, so results of an earlier call never leak
            // into this one.
            _diagram = diagram;
            _builder = new StringBuilder();
            _translationData.Clear();
            _stepsGlobalVariables.Clear();
            _actionsGlobalVariables.Clear();

            AnalyseDiagram();
            TranslateStepsAndActionsCode();
            TranslateHeader();
            TranslateVarExternalPart();
            TranslateVarPart();
            TranslateMainPart();
            TranslateEndProgram();

            return _builder.ToString();
        }

        /// <summary>
        /// Parses the XML into a diagram with SFCConverter and translates it; the cast throws if
        /// the result is not an SFCDiagram.
        /// </summary>
        public string Translate(string xmlString)
        {
            return Translate((SFCDiagram)new SFCConverter().ToDiagram(xmlString));
        }

        private void TranslateHeader()
        {
            AddLine("PROGRAM {0}", _diagram.ProductName);
            AddEmptyLine();
        }

        /// <summary>
        /// Declares the diagram's own GlobalVariables as name and type; these are separate from the
        /// project globals read by GetGlobalVariablesForProgram.
        /// </summary>
        private void TranslateVarExternalPart()
        {
            AddLine("VAR_EXTERNAL");
            foreach (var item in _diagram.GlobalVariables)
            {
                AddLine(1, String.Format("{0} : {1};", item.Key, item.Value));
            }
            AddLine("END_VAR");
            AddEmptyLine();
        }

        /// <summary>
        /// The state variable starts at -1, which the main part treats as not yet started.
        /// </summary>
        private void TranslateVarPart()
        {
            AddLine("VAR");
            AddLine(1, String.Format("{0} : INT := -1;", GetStateVariableName(_diagram.ProductName)));

            foreach (LocalVariable item in _diagram.LocalVariables)
            {
                AddLine(1, String.Format("{0}: {1};", item.Name, item.Type));
            }

            List<Step> steps = _diagram.GetElements<Step>();
            for (int i = 0; i < steps.Count; i++)
            {
                if (steps[i].Actions.Count > 0)
                {
                    string stepCaller = string.Format("STEP_{0} : STEP_{1}_{0}_FB;", steps[i].LocalId, _diagram.ProductName);
                    AddLine(1, stepCaller);

                    foreach (StepAction action in steps[i].Actions.FindAll(a => a.ActionType != StepActionTypeEnum.I))
                    {
                        // IndexOf gives the action's position in the full list, which matches the
                        // index used to name its function block. Example: actions [I, E] of step 4
                        // in product P give STEP_4_1 : STEP_P_4_1_FB.
                        string actionCaller = string.Format("STEP_{0}_{1} : STEP_{2}_{0}_{1}_FB;", steps[i].LocalId, steps[i].Actions.IndexOf(action), _diagram.ProductName);
                        AddLine(1, actionCaller);
                    }
                }
            }

            AddLine("END_VAR");
            AddEmptyLine();
        }

        private void TranslateMainPart()
        {
            string stateVariable = GetStateVariableName(_diagram.ProductName);

            // Get initial step and add it as initial state for the state variable
            Step initialStep = _diagram.GetElements<Step>().Find(s => s.IsInitialStep);
            // Without an initial step the state starts at 0.
            int initialStepId = initialStep != null ? initialStep.LocalId : 0;
            // Example: with initial step 2 this writes IF (S = -1) THEN S := 2; then the calls of
            // step 2's E actions and END_IF;. The check passes only once, so those enter actions
            // run on the first run of the program.
            AddLine("IF ({0} = -1) THEN {0} := {1}; {2}END_IF;", stateVariable, initialStepId, GetEnterActionsString(initialStep));

            AddLine("CASE {0} OF", stateVariable);

            // Entries that TranslationData.Equals finds equal to an earlier one are dropped,
            // keeping the first, because the walk may reach a link by more than one path.
            _translationData = GetUniqueTranslationData(_translationData);
            foreach (Step step in _diagram.GetElements<Step>())
            {
                // First translate the step body code
                string breakpoint = String.Empty;
                string stepCode = string.Empty;
                // Steps without actions get an empty case body, and a breakpoint on such a step
                // produces nothing.
                if (step.Actions.Count > 0)
                {
                    breakpoint = TranslateBreakpoint(step);
                    stepCode = String.Format("{0}STEP_{1}({2});", breakpoint, step.LocalId, GetParametersForStep(step));
                }
                // Writes a case label such as "3 : STEP_3(a_IN := a, a_OUT => a);".
                AddLine(1, "{0} : {1}", step.LocalId, stepCode);

                // Then translate outgoing transition code
                List<TranslationData> currentStepData = _translationData.FindAll(d => d.StartStepId == step.LocalId);
                // Outgoing transitions form one IF/ELSIF chain in recorded order, so the first
                // true condition wins; "ELS" plus "IF" spells ELSIF, and only the last branch gets
                // END_IF. An empty condition becomes TRUE. Each branch sets the state to the
                // target, then calls the current step's L actions and the target's E actions; a
                // target id that is not a Step gets no enter calls.
                for (int i = 0; i < currentStepData.Count; i++)
                {
                    AddLine(1, "    {0}IF ({1}) THEN {2} := {3}; {4}{5}{6}",
            i > 0 ? "ELS" : string.Empty,
            string.IsNullOrEmpty(currentStepData[i].Condition) ? "TRUE" : currentStepData[i].Condition,
            stateVariable,
            currentStepData[i].EndStepId,
            GetLeaveActionsString(step),
            GetEnterActionsString(_diagram.GetElementByLocalId(currentStepData[i].EndStepId) as Step),
            i == currentStepData.Count - 1 ? "END_IF;" : string.Empty);
                }
            }

            AddLine("END_CASE");
        }

        /// <summary>
        /// For each step with actions, writes one function block per action, named by step id and
        /// list index, then the step's block. Each action's map is stored before its block is
        /// written because TranslateActionVarParts and TranslateSTCode read it, and all of a step's
        /// action maps exist before GetGlobalVariablesForStep merges them.
        /// </summary>
        private void TranslateStepsAndActionsCode()
        {
            // Project globals are read once per translation and shared by all actions.
            Dictionary<string, string> globalVariables = GetGlobalVariablesForProgram();
            foreach (Step step in _diagram.GetElements<Step>())
            {
                if (step.Actions.Count > 0)
                {
                    for (int i = 0; i < step.Actions.Count; i++)
                    {
                        StepAction action = step.Actions[i];
                        List<BasicToken> globalVariablesIdentifiers = GetGlobalVariablesIdentifiersInSTCode(globalVariables, action);
                        _actionsGlobalVariables.Add(step.Actions[i], GetGlobalVariablesNamesAndTypes(globalVariables, step.Actions[i], globalVariablesIdentifiers));

                        // Action code
                        AddLine(String.Format("FUNCTION_BLOCK STEP_{0}_{1}_{2}_FB", _diagram.ProductName, step.LocalId, i));
                        TranslateActionVarParts(action, globalVariablesIdentifiers);
                        // Copy-in and copy-out around the body, which works on the underscore
                        // locals. Example: variable Level gives _Level := Level_IN; before the
                        // body and Level_OUT := _Level; after it.
                        globalVariablesIdentifiers.ForEach(v => AddLine(1, String.Format("_{0} := {0}_IN;", v.Tekst)));
                        TranslateSTCode(action);
                        globalVariablesIdentifiers.ForEach(v => AddLine(1, String.Format("{0}_OUT := _{0};", v.Tekst)));
                        AddLine("END_FUNCTION_BLOCK");
                        AddEmptyLine();
                    }

                    // Step code
                    _stepsGlobalVariables.Add(step, GetGlobalVariablesForStep(step));
                    AddLine(String.Format("FUNCTION_BLOCK STEP_{0}_{1}_FB", _diagram.ProductName, step.LocalId));
                    TranslateStepVarParts(step);
                    TranslateActionsCalls(step);
                    AddLine("END_FUNCTION_BLOCK");
                    AddEmptyLine();
                }
            }
        }

        /// <summary>
        /// Inputs and outputs are declared only when the action uses shared variables. The VAR
        /// block holds one underscore copy per shared variable plus each line of the action's own
        /// declarations.
        /// </summary>
        private void TranslateActionVarParts(StepAction action, List<BasicToken> globalVariablesIdentifiers)
        {
            // Input and Output global variables
            if (globalVariablesIdentifiers.Count > 0)
            {
                AddLine(1, "VAR_INPUT");
                foreach (KeyValuePair<string, string> item in _actionsGlobalVariables[action])
                {
                    AddLine(2, String.Format("{0}_IN: {1};", item.Key, item.Value));
                }
                AddLine(1, "END_VAR");

                AddLine(1, "VAR_OUTPUT");
                foreach (KeyValuePair<string, string> item in _actionsGlobalVariables[action])
                {
                    AddLine(2, String.Format("{0}_OUT: {1};", item.Key, item.Value));
                }
                AddLine(1, "END_VAR");
            }

            // Local variables
            string[] localVariables = new string[0];
            if (!string.IsNullOrEmpty(action.STCode))
            {
                string actionCode = RemoveNotRequiredSTCodeParts(action.STCode);
                string varPart = DivideSTCodeIntoParts(actionCode)[0];
                // Declarations are taken line by line, so a line holding several declarations
                // stays one line.
                localVariables = varPart.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }

            if (globalVariablesIdentifiers.Count > 0 || localVariables.Length > 0)
            {
                AddLine(1, "VAR");
                foreach (KeyValuePair<string, string> item in _actionsGlobalVariables[action])
                {
                    AddLine(2, String.Format("_{0}: {1};", item.Key, item.Value));
                }

                foreach (string localVariable in localVariables)
                {
                    // Passed as an argument to "{0}" rather than as the format, so braces in user
                    // text are not read as format items.
                    AddLine(2, "{0}", localVariable.Trim());
                }

                AddLine(1, "END_VAR");
            }
        }

        /// <summary>
        /// Writes the body after the last END_VAR line by line, dropping blank lines, with each
        /// shared variable renamed to its underscore local.
        /// </summary>
        private void TranslateSTCode(StepAction action)
        {
            if (!string.IsNullOrEmpty(action.STCode))
            {
                string actionCode = RemoveNotRequiredSTCodeParts(action.STCode).Replace("(*$EMBEDDED_IL_MODE", "(*$IL");
                string[] maincCodePart = DivideSTCodeIntoParts(actionCode);
                string[] codeRows = maincCodePart[1].Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string code in codeRows)
                {
                    if (code.Trim().Length > 0)
                    {
                        // Decodes the &amp; and &gt; entities carried over from the XML source.
                        string row = code.Replace("&amp;", "&").Replace("&gt;", ">");
                        foreach (var variable in _actionsGlobalVariables[action])
                        {
                            // Whole-word replacement: with variable x, "x := x + y_x;" becomes "_x
                            // := _x + y_x;" because an underscore counts as a word character.
                            // Matches inside comments or string literals on the line are renamed
                            // too.
                            row = Regex.Replace(row, string.Format(@"\b({0})\b", variable.Key), "_$1");
                        }

                        AddLine(1, "{0}", row);
                    }
                }
            }
        }

        private void TranslateStepVarParts(Step step)
        {
            // Input and Output global variables
            if (_stepsGlobalVariables[step].Count > 0)
            {
                AddLine(1, "VAR_INPUT");
                foreach (KeyValuePair<string, string> item in _stepsGlobalVariables[step])
                {
                    AddLine(2, String.Format("{0}_IN: {1};", item.Key, item.Value));
                }
                AddLine(1, "END_VAR");

                AddLine(1, "VAR_OUTPUT");
                foreach (KeyValuePair<string, string> item in _stepsGlobalVariables[step])
                {
                    AddLine(2, String.Format("{0}_OUT: {1};", item.Key, item.Value));
                }
                AddLine(1, "END_VAR");
            }

            // Inside actions
            if (step.Actions.FindAll(a => a.ActionType == StepActionTypeEnum.I).Count > 0)
            {
                AddLine(1, "VAR");
                for (int i = 0; i < step.Actions.Count; i++)
                {
                    if (step.Actions[i].ActionType == StepActionTypeEnum.I)
                    {
                        string actionCaller = string.Format("STEP_{0}_{1} : STEP_{2}_{0}_{1}_FB;", step.LocalId, i, _diagram.ProductName);
                        AddLine(2, actionCaller);
                    }
                }
                AddLine(1, "END_VAR");
            }
        }

        private void TranslateActionsCalls(Step step)
        {
            for (int i = 0; i < step.Actions.Count; i++)
            {
                if (step.Actions[i].ActionType == StepActionTypeEnum.I)
                {
                    AddLine(1, String.Format("STEP_{0}_{1}({2});", step.LocalId, i, GetParametersForStepAction(step.Actions[i], false)));
                }
            }
        }

        private void TranslateEndProgram()
        {
            AddEmptyLine();
            AddLine("END_PROGRAM");
        }

        /// <summary>
        /// The walk starts from the first step flagged as initial, and that step is required
        /// because its LocalId and Output are read directly. Steps not reachable from it get CASE
        /// labels but no transitions.
        /// </summary>
        private void AnalyseDiagram()
        {
            Step initialStep = _diagram.GetElements<Step>().Find(s => s.IsInitialStep);
            TranslationData data = new TranslationData { StartStepId = initialStep.LocalId };
            AnalysePart(initialStep.Output, data);
        }

        private void AnalysePart(Output output, TranslationData data)
        {
            AnalysePart(output, data, false);
        }

        /// <summary>
        /// Follows one output to what is connected to it, looking only at the first connected
        /// input. It records a TranslationData when it reaches a step or a jump target; data
        /// carries the starting step and the conditions gathered so far. The walk goes on past
        /// every step it reaches and stops at a jump, at an output with nothing connected, at
        /// another element type, or after the first recorded step when onlyOne is set.
        /// </summary>
        private void AnalysePart(Output output, TranslationData data, bool onlyOne)
        {
            List<Input> endElementInputs = _diagram.GetInputsForConnectableElement(output);
            if (endElementInputs.Count > 0)
            {
                IParent parent = endElementInputs[0].Parent;
                if (parent is Step)
                {
                    Step endStep = (Step)parent;
                    // This data object is stored, and the walk continues with a fresh
                    // TranslationData that starts at the reached step.
                    data.EndStepId = endStep.LocalId;
                    _translationData.Add(data);

                    if (!onlyOne)
                    {
                        AnalysePart(endStep.Output, new TranslationData { StartStepId = endStep.LocalId });
                    }
                }
                else if (parent is Jump)
                {
                    Jump jump = (Jump)parent;
                    // A jump without a target step records nothing.
                    if (jump.FinalStep != null)
                    {
                        data.EndStepId = jump.FinalStep.LocalId;
                        _translationData.Add(data);
                    }
                }
                else if (parent is Transition)
                {
                    Transition transition = (Transition)parent;
                    Output transitionStepOutput = _diagram.GetOutputForConnectableElement(transition.Input);
                    // When the transition follows a selection divergence, the condition comes from
                    // the transition connected to the divergence output that feeds it. It is TRUE
                    // when that output leads to something other than a transition.
                    if (transitionStepOutput != null && transitionStepOutput.Parent is Sequence && ((Sequence)transitionStepOutput.Parent).SequenceType == SequenceTypeEnum.SelectionDivergence)
                    {
                        Sequence seq = (Sequence)transitionStepOutput.Parent;
                        foreach (SFCOutput item in seq.Outputs)
                        {
                            string transitionCondition = "TRUE";
                            Input tmpIn = _diagram.GetInputOrBranchPointForConnectableElement(item) as Input;
                            if (tmpIn != null && tmpIn.Parent is Transition)
                            {
                                transitionCondition = ((Transition)tmpIn.Parent).Condition;
                            }

                            if (item == transitionStepOutput)
                            {
                                AddCondition(data, transitionCondition);
                                break;
                            }
                        }
                    }
                    else
                    {
                        AddCondition(data, transition.Condition);
                    }

                    // The same data continues past the transition, so conditions of consecutive
                    // transitions before the next step are joined with AND.
                    AnalysePart(transition.Output, data);
                }
                else if (parent is Sequence && ((Sequence)parent).SequenceType == SequenceTypeEnum.SelectionDivergence)
                {
                    Sequence seq = (Sequence)parent;
                    foreach (SFCOutput item in seq.Outputs)
                    {
                        // Each branch gets a clone because reaching a step sets EndStepId and
                        // stores the object; shared data would let branches overwrite each other's
                        // target and conditions.
                        AnalysePart(item, data.Clone());
                    }
                }
                else if (parent is Sequence && ((Sequence)parent).SequenceType == SequenceTypeEnum.SimultaneousDivergence)
                {
                    // Simultaneous branches are walked like alternative ones, each from a clone of
                    // the incoming data.
                    Sequence seq = (Sequence)parent;
                    foreach (SFCOutput item in seq.Outputs)
                    {
                        AnalysePart(item, data.Clone());
                    }
                }
                else if (parent is Sequence && ((Sequence)parent).SequenceType == SequenceTypeEnum.SelectionConvergence)
                {
                    // The walk continues from the convergence's first output with the incoming
                    // data.
                    AnalysePart(((Sequence)parent).Outputs[0], data);
                }
                else if (parent is Sequence && ((Sequence)parent).SequenceType == SequenceTypeEnum.SimultaneousConvergence)
                {
                    // Chains the parallel branches for the single state variable. The step ending
                    // one branch is linked to the start of the next branch of the matching
                    // divergence. The last branch is linked to the first branch's start without
                    // walking on, and every branch also continues after the convergence. Example,
                    // with branches that each start with one step, A then B: A to B, B to A, and
                    // both to what follows.
                    Output sequenceStartOutput;
                    Sequence convergence = (Sequence)parent;
                    Sequence divergence = _diagram.GetSequenceDivergence(convergence, endElementInputs[0], out sequenceStartOutput);
                    List<SFCOutput> divergenceOutputs = divergence.Outputs;

                    // FindIndex plus one selects the next branch; after the last branch
                    // newSequenceStart is null.
                    int sequenceOutputIndex = divergenceOutputs.FindIndex(o => o == sequenceStartOutput) + 1;
                    Output newSequenceStart = (sequenceOutputIndex <= divergenceOutputs.Count - 1) ? divergenceOutputs[sequenceOutputIndex] : null;
                    int startStepId = data.StartStepId;

                    AnalysePart(newSequenceStart, new TranslationData { StartStepId = startStepId });
                    if (newSequenceStart == null)
                    {
                        AnalysePart(divergence.Outputs[0], new TranslationData { StartStepId = startStepId }, true);
                    }
                    AnalysePart(convergence.Outputs[0], data);
                }
            }
        }

        /// <summary>
        /// Example: existing condition "A" and new condition "B" give "A AND B".
        /// </summary>
        private void AddCondition(TranslationData data, string condition)
        {
            if (String.IsNullOrEmpty(data.Condition))
            {
                data.Condition = condition;
            }
            else
            {
                data.Condition += String.Format(" AND {0}", condition);
            }
        }

        private void AddLine(string format, params object[] args)
        {
            AddLine(0, format, args);
        }

        /// <summary>
        /// Each indent level is three spaces. The whole line goes through AppendFormat, so text
        /// that may contain braces is passed as an argument to "{0}" instead.
        /// </summary>
        private void AddLine(int tabCount, string format, params object[] args)
        {
            string tabs = string.Empty;
            for (int i = 0; i < tabCount; i++)
            {
                tabs += "   ";
            }
            _builder.AppendFormat(tabs + format + Environment.NewLine, args);
        }

        private void AddEmptyLine()
        {
            _builder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Maps each identifier to a project global's type when the name is one, otherwise to the
        /// Type of the diagram local variable of that name. The identifiers are deduplicated and
        /// each matches one of the two sources, so Add sees no duplicate and Find always returns a
        /// variable.
        /// </summary>
        private Dictionary<string, string> GetGlobalVariablesNamesAndTypes(Dictionary<string, string> globalVariables, StepAction action, List<BasicToken> globalVariablesIdentifiers)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();

            foreach (var variable in globalVariablesIdentifiers)
            {
                if (globalVariables.ContainsKey(variable.Tekst))
                {
                    values.Add(variable.Tekst, globalVariables[variable.Tekst]);
                }
                else
                {
                    values.Add(variable.Tekst, _diagram.LocalVariables.Find(v => v.Name == variable.Tekst).Type.ToString());
                }
            }

            return values;
        }

        /// <summary>
        /// Tokenizes the action's whole code with STTokenizer and keeps identifier tokens that name
        /// a project global or a diagram local variable, so diagram locals are shared as well.
        /// Duplicates are removed, keeping the first occurrence.
        /// </summary>
        private List<BasicToken> GetGlobalVariablesIdentifiersInSTCode(Dictionary<string, string> globalVariables, StepAction action)
        {
            STTokenizer tokenizer = new STTokenizer();
            TokenList tokenList = tokenizer.TokenizeSTStream(action.STCode.ToCharArray(), 1);
            List<BasicToken> identifiers = tokenList.Lista.FindAll(t => t.Typ == STTokenType.Identifier);
            List<BasicToken> variablesIdentifiersList = identifiers.FindAll(i =>
            {
                return globalVariables.ContainsKey(i.Tekst) || _diagram.LocalVariables.Find(v => v.Name == i.Tekst) != null;
            });

            // Remove duplicate variables
            List<BasicToken> variableIdentifiers = new List<BasicToken>();
            foreach (BasicToken globalVariableIdentifier in variablesIdentifiersList)
            {
                if (variableIdentifiers.Find(v => v.Tekst == globalVariableIdentifier.Tekst) == null)
                {
                    variableIdentifiers.Add(globalVariableIdentifier);
                }
            }

            return variableIdentifiers;
        }

        /// <summary>
        /// Reads the globals of the project of the active SFC diagram window as name and type. With
        /// no such window the map is empty, so only diagram locals are shared; a repeated name
        /// makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, string> GetGlobalVariablesForProgram()
        {
            FormSFCDiagram process = PelleRaBridge.GetActiveFormWithSFCDiagram();
            Dictionary<string, string> variables = new Dictionary<string, string>();

            if (process != null)
            {
                foreach (SCPDev_VarInfo item in PelleRaBridge.MDIParent.GetProjectInfo(process.MasterProject).GetAllGlobalVarsInfo())
                {
                    variables.Add(item.UserVarName, item.UserTypeName);
                }
            }

            return variables;
        }

        private Dictionary<string, string> GetGlobalVariablesForStep(Step step)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (KeyValuePair<StepAction, Dictionary<string, string>> stepAction in _actionsGlobalVariables)
            {
                if (stepAction.Key.Step == step && stepAction.Key.ActionType == StepActionTypeEnum.I)
                {
                    foreach (KeyValuePair<string, string> variable in stepAction.Value)
                    {
                        if (!values.ContainsKey(variable.Key))
                        {
                            values.Add(variable.Key, variable.Value);
                        }
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Example: an L action at index 2 of step 5 that uses a gives "STEP_5_2(a_IN := a, a_OUT
        /// =&gt; a); ". Each call ends in a space, so calls can be concatenated.
        /// </summary>
        private string GetLeaveActionsString(Step step)
        {
            List<StepAction> leaveActions = step.Actions.FindAll(a => a.ActionType == StepActionTypeEnum.L);
            string actionsCode = string.Empty;

            foreach (StepAction action in leaveActions)
            {
                actionsCode += String.Format("STEP_{0}_{1}({2}); ", step.LocalId, step.Actions.IndexOf(action), GetParametersForStepAction(action, true));
            }

            return actionsCode;
        }

        /// <summary>
        /// Returns an empty string for a null step, which covers a missing initial step and a
        /// transition target that is not a Step.
        /// </summary>
        private string GetEnterActionsString(Step step)
        {
            if (step != null)
            {
                List<StepAction> enterActions = step.Actions.FindAll(a => a.ActionType == StepActionTypeEnum.E);
                string actionsCode = string.Empty;

                foreach (StepAction action in enterActions)
                {
                    actionsCode += String.Format("STEP_{0}_{1}({2}); ", step.LocalId, step.Actions.IndexOf(action), GetParametersForStepAction(action, true));
                }

                return actionsCode;
            }
            else return string.Empty;
        }

        /// <summary>
        /// Example: variables a and b give "a_IN := a, b_IN := b, a_OUT =&gt; a, b_OUT =&gt; b",
        /// because the final trims remove the trailing comma and space. A step without an entry
        /// gets no parameters.
        /// </summary>
        private string GetParametersForStep(Step step)
        {
            string parameters = string.Empty;
            if (_stepsGlobalVariables.ContainsKey(step))
            {
                foreach (KeyValuePair<string, string> item in _stepsGlobalVariables[step])
                {
                    parameters += String.Format("{0}_IN := {0}, ", item.Key);
                }

                foreach (KeyValuePair<string, string> item in _stepsGlobalVariables[step])
                {
                    parameters += String.Format("{0}_OUT => {0}, ", item.Key);
                }
            }

            return parameters.Trim().TrimEnd(',');
        }

        /// <summary>
        /// insideMainProgram selects the binding target. From the program, ports bind to its
        /// variables (x_IN := x). From a step block, they bind to that block's ports (x_IN := x_IN,
        /// x_OUT =&gt; x_OUT). The action must have an entry in _actionsGlobalVariables.
        /// </summary>
        private string GetParametersForStepAction(StepAction action, bool insideMainProgram)
        {
            string parameters = string.Empty;
            foreach (KeyValuePair<string, string> item in _actionsGlobalVariables[action])
            {
                parameters += String.Format("{0}_IN := {0}{1}, ", item.Key, insideMainProgram ? string.Empty : "_IN");
            }

            foreach (KeyValuePair<string, string> item in _actionsGlobalVariables[action])
            {
                parameters += String.Format("{0}_OUT => {0}{1}, ", item.Key, insideMainProgram ? string.Empty : "_OUT");
            }

            parameters = parameters.Trim().TrimEnd(',');

            return parameters;
        }

        /// <summary>
        /// Keeps each entry unless an earlier entry Equals it, preserving order; the cost grows
        /// with the square of the list length.
        /// </summary>
        private List<TranslationData> GetUniqueTranslationData(List<TranslationData> translationData)
        {
            List<TranslationData> uniqueList = new List<TranslationData>();

            for (int i = 0; i < translationData.Count; i++)
            {
                bool isUnique = true;
                for (int j = 0; j < i; j++)
                {
                    if (translationData[j].Equals(translationData[i]))
                    {
                        isUnique = false;
                    }
                }

                if (isUnique)
                {
                    uniqueList.Add(translationData[i]);
                }
            }

            return uniqueList;
        }

        /// <summary>
        /// Breakpoints are looked up by element, and TranslateMainPart calls this only for steps
        /// with actions.
        /// </summary>
        private string TranslateBreakpoint(IParent element)
        {
            if (_diagram.Breakpoints.ContainsKey(element))
            {
                Breakpoint b = _diagram.Breakpoints[element];
                bool hasCondition = !string.IsNullOrEmpty(b.Condition);
                // Prefixed to the step body. Example: number 3 with condition X gives "IF X THEN
                // (*$SYSPROCCALL*)SCNTF(3); END_IF; ".
                return string.Format("{0}(*$SYSPROCCALL*)SCNTF({1});{2} ", hasCondition ? "IF " + b.Condition + " THEN " : string.Empty, b.Number, hasCondition ? " END_IF;" : string.Empty);
            }
            else return string.Empty;
        }

        /// <summary>
        /// Output buffer, replaced at the start of each Translate.
        /// </summary>
        private StringBuilder _builder = new StringBuilder();

        /// <summary>
        /// Transitions from AnalyseDiagram, each with source step id, target step id and AND-joined
        /// condition; deduplicated before the CASE is written.
        /// </summary>
        private List<TranslationData> _translationData = new List<TranslationData>();

        private Dictionary<Step, Dictionary<string, string>> _stepsGlobalVariables = new Dictionary<Step, Dictionary<string, string>>();

        /// <summary>
        /// For each action of a step with actions, the name-to-type map of the shared variables its
        /// code uses, possibly empty.
        /// </summary>
        private Dictionary<StepAction, Dictionary<string, string>> _actionsGlobalVariables = new Dictionary<StepAction, Dictionary<string, string>>();

        /// <summary>
        /// Diagram being translated, set by Translate.
        /// </summary>
        private SFCDiagram _diagram;
    }
}
