using PelleRa.FBDEditor.Classes.Drawable;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Interfaces;
using PelleRa.Public;
using PelleRa.STComp05;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelleRa.FBDEditor.Classes
{
    /// <summary>
    /// Turns an FBDDiagram into ST text and records, for each declaration and call, the line range
    /// it occupies. Each Translate or ErrorMsg call replaces the text and mapping built before.
    /// </summary>
    public class FBDTranslator : ITranslator
    {
        private StringBuilder _builder = new StringBuilder();
        private List<Map_FileLine_POU> _mapping = new List<Map_FileLine_POU>();
        private FBDDiagram _diagram;
        /// <summary>
        /// One-based number of the line the next AddLine will write. It must advance with every
        /// append to _builder, or the MinRange/MaxRange values recorded in _mapping stop matching
        /// the generated text.
        /// </summary>
        private int _linePos;     // current line position in text that is generated
        #region Variable- or connection-names
        /// <summary>
        /// Builds a variable name for an output.
        /// </summary>
        /// <param name="output">The output for which a variable name is built.</param>
        /// <returns>A variable name for the output, or an empty string.</returns>
        public static String GetVariableNameForOutput(Output output)
        {
            if (output == null) return String.Empty;
            // A constant's literal text stands in for a variable name.
            if (output.Parent is Constant) return ((Constant)output.Parent).Value;        // literal of constant
            if (output.Parent is InputVariable) return ((InputVariable)output.Parent).Name;      // variable name of input
            if (output.Parent is Function) return "out_" + ((Function)output.Parent).Name;   // var implicitly defined for a function
            // Example: block TON1, output Q gives "out_TON1_Q", matching the declaration in
            // TranslateVarPart.
            if (output.Parent is FunctionBlock) return String.Format("out_{0}_{1}", ((FunctionBlock)output.Parent).Name, output.Name);   // var implicitly defined for a function block
            // Outputs of other parent types yield an empty string, which callers read as no
            // source.
            return String.Empty; // error
        }

        /// <summary>
        /// Builds a name for an element in diagram.
        /// </summary>
        /// <param name="element">The element for which a name is built.</param>
        /// <returns>An element name, or an empty string.</returns>
        public static String GetVariableNameForElement(IConnectable element)
        {
            // The order of the type tests decides the name when an element matches more than one
            // of these types.
            if (element is Output)
            {
                // Compile name for a function block output connector with "MyFB.MyOutput" since there no variables in between
                var @out = element as Output;
                // Function block pins are named as instance members, e.g. "TON1.Q".
                if (@out.Parent != null && @out.Parent is FunctionBlock)
                    return String.Format("{0}.{1}", @out.Parent.Name, @out.Name);

                // Else other outputs
                return GetVariableNameForOutput(element as Output);
            }
            else if (element is BranchPointInputOrOutput)
            {
                // Compile name for a branch point with "out_bp_{0}_{1}" 
                var bp = element as BranchPointInputOrOutput;
                // The name is built from the branch point's position, e.g. X=120, Y=40 gives
                // "out_bp_120_40". Moving the point changes the name.
                return String.Format("out_bp_{0}_{1}", bp.BranchPoint.Rectangle.X, bp.BranchPoint.Rectangle.Y);
            }
            else if (element is Input)
            {
                // Compile name for a function block input connector with "MyFB.MyInput" since there no variables in between
                var input = element as Input;
                if (input.Parent != null && input.Parent is FunctionBlock)
                    return String.Format("{0}.{1}", input.Parent.Name, input.Name);
            }
            // Else no name for this element
            return String.Empty; // error
        }
        #endregion

        #region Translator implementation
        /// <summary>
        /// Translates a diagram into source code.
        /// </summary>
        /// <param name="diagram">The diagam to be translated.</param>
        /// <param name="withCode">Whether the code part is generated.</param>
        /// <returns>The generated code</returns>
        public string Translate(FBDDiagram diagram, bool withCode)
        {
            // Init
            _diagram = diagram;
            // State is rebuilt on every call. Output and mapping from an earlier call are never
            // mixed in.
            _builder = new StringBuilder();
            _linePos = 1;
            _mapping = new List<Map_FileLine_POU>();

            // General
            TranslateHeader();
            TranslateVarExternalPart();
            // Passing withCode means the out_ connection variables are declared only when the code
            // that uses them is generated.
            TranslateVarPart(withCode);

            // Code
            if (withCode)
            {
                // Order matters. Pre-conditions run first, then blocks and functions in execution
                // order. Directly fed outputs come next, and post-conditions run last.
                TranslatePreConditions();
                TranslateBlocksAndFunctions();
                TranslateOutputVariables();
                TranslatePostConditions();
            }

            // End
            TranslateEndProgram();
            return _builder.ToString();
        }

        public string ErrorMsg(FBDDiagram diagram)
        {
            // Init
            _diagram = diagram;
            _builder = new StringBuilder();
            _linePos = 1;
            _mapping = new List<Map_FileLine_POU>();

            // General
            TranslateHeader();
            TranslateVarExternalPart();

            AddLine("(*$ERROR Validate error - no code generated.*)");

            // End
            TranslateEndProgram();
            return _builder.ToString();
        }

        /// <summary>
        /// Translates the program into source code.
        /// </summary>
        /// <param name="xmlString">The XML string representation of a program.</param>
        /// <param name="loaderNamespaces">The loader namespaces.</param>
        /// <param name="withCode">Whether the code part is generated.</param>
        /// <returns>The generated code</returns>
        public string Translate(string xmlString, LoaderList loaderNamespaces, bool withCode)
        {
            var converter = new FBDConverter();
            var list = new List<MessageNotifier>();
            // Direct cast: a converter result that is not an FBDDiagram throws
            // InvalidCastException.
            FBDDiagram diagram = (FBDDiagram)converter.ToDiagram(xmlString, loaderNamespaces, loaderNamespaces, out list);
            return Translate(diagram, withCode);
        }

        /// <summary>
        /// The diagram is loaded the same way as in Translate.
        /// </summary>
        public string ErrorMsg(string xmlString, LoaderList loaderNamespaces)
        {
            var converter = new FBDConverter();
            var list = new List<MessageNotifier>();
            FBDDiagram diagram = (FBDDiagram)converter.ToDiagram(xmlString, loaderNamespaces, loaderNamespaces, out list);
            return ErrorMsg(diagram);
        }
        #endregion

        #region Translation of code parts
        /// <summary>
        /// Translates the header of the program, function or function block.
        /// This can be a PROGRAM definition, FUNCTION definition or FUNCTION_BLOCK definition.
        /// </summary>
        private void TranslateHeader()
        {
            // Header is determined by diagram content type
            switch (_diagram.ContentType)
            {
                // Other content types write no header. TranslateEndProgram likewise writes no end
                // keyword for them.
                case ContentTypeEnum.Program:
                    TranslateHeaderProgram();
                    break;
                case ContentTypeEnum.Function:
                    TranslateHeaderFunction();
                    break;
                case ContentTypeEnum.FunctionBlock:
                    TranslateHeaderFunctionBlock();
                    break;
            }
        }

        /// <summary>
        /// Translates the header of a program.
        /// </summary>
        private void TranslateHeaderProgram()
        {
            AddLine("PROGRAM {0}", _diagram.ProductName);
            AddEmptyLine();
        }

        /// <summary>
        /// Translates the header of a function.
        /// </summary>
        private void TranslateHeaderFunction()
        {
            // FUNCTION definition
            List<OutputVariable> outputVariables = _diagram.GetElements<OutputVariable>();
            // The return type comes from the first output variable found. Without one, the header
            // has no result type.
            if (outputVariables.Count > 0)
                AddLine("FUNCTION {0} : {1}", _diagram.ProductName, outputVariables[0].Type.ToString());
            else
                AddLine("FUNCTION {0}", _diagram.ProductName);
            AddEmptyLine();

            // Input variables of function
            AddLine("VAR_INPUT");
            // List of variables passed from global variables
            List<String> globalVariables = new List<string>(_diagram.GlobalVariables.GetNames());
            // The function's name is its result and is not declared as input
            if (_diagram.ContentType == ContentTypeEnum.Function)
                globalVariables.Add(_diagram.ProductName);

            // All POU input variables are defined as function's input
            foreach (InputVariable inputVariable in _diagram.GetElements<InputVariable>())
                if (!globalVariables.Contains(inputVariable.Name))
                    if (inputVariable.IsPOUInputOrOutput)
                    {
                        // MinRange is the position before the declaration is written and MaxRange
                        // the position after it. The range therefore ends just past the
                        // declaration's last line.
                        var map = new Map_FileLine_POU
                        {
                            MinRange = _linePos
                        };
                        AddLine(1, "{0}: {1};", inputVariable.Name, inputVariable.Type.ToString());
                        map.MaxRange = _linePos;
                        map.ItemContent = inputVariable;
                        _mapping.Add(map);

                        // Contains is case-sensitive here. Names that differ only in case are
                        // declared separately, unlike the case-insensitive checks in
                        // TranslateVarExternalPart.
                        globalVariables.Add(inputVariable.Name); // avoid duplicate variables
                    }
            AddLine("END_VAR");
        }

        /// <summary>
        /// Translates the header of a function block.
        /// </summary>
        private void TranslateHeaderFunctionBlock()
        {
            // FUNCTION_BLOCK definition
            AddLine("FUNCTION_BLOCK {0}", _diagram.ProductName);

            // Input/output variables of function block
            AddEmptyLine();
            // The three sections must stay in this order. Each declared name is added to
            // globalVariables, so a name used as VAR_IN_OUT is skipped in VAR_INPUT and
            // VAR_OUTPUT.
            List<string> globalVariables = new List<string>(_diagram.GlobalVariables.GetNames());
            List<InputVariable> inputVariables = _diagram.GetElements<InputVariable>();
            List<OutputVariable> outputVariables = _diagram.GetElements<OutputVariable>();
            AddLine("VAR_IN_OUT");
            // VAR_IN_OUT needs both an input variable and an output variable with the same name,
            // each flagged IsPOUInputOrOutput.
            foreach (InputVariable inputVariable in inputVariables)
                // is not a global variable
                if (!globalVariables.Contains(inputVariable.Name))
                    // This variables has a output connectin variable with same name and is declared as input and output
                    if (inputVariable.IsPOUInputOrOutput && outputVariables.Exists(o => o.Name == inputVariable.Name && o.IsPOUInputOrOutput))
                    {
                        var map = new Map_FileLine_POU
                                    {
                                        MinRange = _linePos
                                    };

                        AddVariableDeclarationLine(inputVariable);
                        map.MaxRange = _linePos;
                        map.ItemContent = inputVariable;
                        _mapping.Add(map);
                        globalVariables.Add(inputVariable.Name); // avoid duplicate variables
                    }
            AddLine("END_VAR");
            AddLine("VAR_INPUT");
            foreach (InputVariable inputVariable in inputVariables)
                // this variable is not used as output and input and declared only as input
                if (!globalVariables.Contains(inputVariable.Name))
                    if (inputVariable.IsPOUInputOrOutput)
                    {
                        var map = new Map_FileLine_POU
                        {
                            MinRange = _linePos
                        };

                        AddVariableDeclarationLine(inputVariable);
                        map.MaxRange = _linePos;
                        map.ItemContent = inputVariable;
                        _mapping.Add(map);

                        globalVariables.Add(inputVariable.Name); // avoid duplicate variables
                    }
            AddLine("END_VAR");
            AddLine("VAR_OUTPUT");
            // Output variables already declared as in-out, or that are global, are skipped here.
            foreach (OutputVariable outputVariable in outputVariables)
                // this variable is not used as input and output and declared only as output
                if (!globalVariables.Contains(outputVariable.Name))
                    if (outputVariable.IsPOUInputOrOutput)
                    {
                        var map = new Map_FileLine_POU
                        {
                            MinRange = _linePos
                        };

                        AddVariableDeclarationLine(outputVariable);
                        map.MaxRange = _linePos;
                        map.ItemContent = outputVariable;
                        _mapping.Add(map);

                        globalVariables.Add(outputVariable.Name); // avoid duplicate variables
                    }
            AddLine("END_VAR");
        }

        /// <summary>
        /// Global names used by input or output variables are declared once, compared
        /// case-insensitively. An empty VAR_EXTERNAL block is still written.
        /// </summary>
        private void TranslateVarExternalPart()
        {
            // Declare variables which are declared global
            AddLine("VAR_EXTERNAL");

            // complete list of all variables to check if a variable was
            // already declared ...
            var variableList = new List<string>();

            // variables / inalize the list with all variables that are declared global
            // and used as an input
            foreach (InputVariable inputVariable in _diagram.GetElements<InputVariable>().FindAll(v => _diagram.GlobalVariables.Contains(v.Name)))
            {
                if (variableList.Find(v => v.Equals(inputVariable.Name, StringComparison.CurrentCultureIgnoreCase)) == null)
                {
                    var map = new Map_FileLine_POU
                    {
                        MinRange = _linePos
                    };
                    AddLine(1, "{0}: {1};", inputVariable.Name, inputVariable.Type.ToString());
                    map.MaxRange = _linePos;
                    map.ItemContent = inputVariable;
                    _mapping.Add(map);

                    variableList.Add(inputVariable.Name); // avoid duplicate variables
                }
            }

            // variables / finalize the list with all variables that are declared global
            // and used as an output
            foreach (OutputVariable outputVariable in _diagram.GetElements<OutputVariable>().FindAll(v => _diagram.GlobalVariables.Contains(v.Name)))
            {
                if (variableList.Find(v => v.Equals(outputVariable.Name, StringComparison.CurrentCultureIgnoreCase)) == null)
                {
                    var map = new Map_FileLine_POU
                    {
                        MinRange = _linePos
                    };
                    AddLine(1, "{0}: {1};", outputVariable.Name, outputVariable.Type.ToString());
                    map.MaxRange = _linePos;
                    map.ItemContent = outputVariable;
                    _mapping.Add(map);

                    variableList.Add(outputVariable.Name); // avoid duplicate variables
                }
            }

            AddLine("END_VAR");
            AddEmptyLine();
        }

        /// <summary>
        /// Translates the variable part. 
        /// <param name="withConnectionVariables">Whether connection variables are declared.</param>
        /// </summary>
        private void TranslateVarPart(bool withConnectionVariables = false)
        {
            // Declare all variables
            AddLine("VAR");

            // Names placed in this list are treated as already declared elsewhere. Only names not
            // in it get a declaration in VAR.
            var variableList = new List<string>();

            // (a)in function - add the function name, since this is the output variable (won't declare it in body of the VAR part)
            if (_diagram.ContentType == ContentTypeEnum.Function)
                // a special function name self declaration
                variableList.Add(_diagram.ProductName);
            // in all cases - skip all variables which are declared global
            {
                // global variables are already declared, set their names on variable list
                foreach (InputVariable inputVariable in _diagram.GetElements<InputVariable>().FindAll(v => _diagram.GlobalVariables.Contains(v.Name)))
                    if (variableList.Find(v => v.Equals(inputVariable.Name, StringComparison.CurrentCultureIgnoreCase)) == null)
                        variableList.Add(inputVariable.Name);
                foreach (OutputVariable outputVariable in _diagram.GetElements<OutputVariable>().FindAll(v => _diagram.GlobalVariables.Contains(v.Name)))
                    if (variableList.Find(v => v.Equals(outputVariable.Name, StringComparison.CurrentCultureIgnoreCase)) == null)
                        variableList.Add(outputVariable.Name);
            }
            // (b)all non local variables that used as input and output
            foreach (InputVariable inputVariable in _diagram.GetElements<InputVariable>())
                if (!variableList.Contains(inputVariable.Name) && inputVariable.IsPOUInputOrOutput)
                    variableList.Add(inputVariable.Name);
            // Names flagged IsPOUInputOrOutput are only listed here, never declared. Function and
            // function block headers declare them.
            foreach (OutputVariable outputVariable in _diagram.GetElements<OutputVariable>())
                if (!variableList.Contains(outputVariable.Name) && outputVariable.IsPOUInputOrOutput)
                    variableList.Add(outputVariable.Name);

            // (c)local variables that are not already declared
            foreach (InputVariable inputVariable in _diagram.GetElements<InputVariable>())
                if (!variableList.Contains(inputVariable.Name) && !inputVariable.IsPOUInputOrOutput)
                {
                    var map = new Map_FileLine_POU
                    {
                        MinRange = _linePos
                    };
                    AddVariableDeclarationLine(inputVariable);
                    map.MaxRange = _linePos;
                    map.ItemContent = inputVariable;
                    _mapping.Add(map);
                    variableList.Add(inputVariable.Name); // avoid duplicate variables
                }
            foreach (OutputVariable outputVariable in _diagram.GetElements<OutputVariable>())
                if (!variableList.Contains(outputVariable.Name) && !outputVariable.IsPOUInputOrOutput)
                {
                    var map = new Map_FileLine_POU
                    {
                        MinRange = _linePos
                    };
                    AddVariableDeclarationLine(outputVariable);
                    map.MaxRange = _linePos;
                    map.ItemContent = outputVariable;
                    _mapping.Add(map);
                    variableList.Add(outputVariable.Name); // avoid duplicate variables
                }
            // (d)in programs only: non-global variables not yet declared
            if (_diagram.ContentType == ContentTypeEnum.Program)
            {
                foreach (InputVariable inputVariable in _diagram.GetElements<InputVariable>().FindAll(v => !_diagram.GlobalVariables.Contains(v.Name)))
                {
                    // avoid duplicate variables
                    if (variableList.Find(v => v.Equals(inputVariable.Name, StringComparison.CurrentCultureIgnoreCase)) == null)
                    {
                        var map = new Map_FileLine_POU
                        {
                            MinRange = _linePos
                        };

                        AddVariableDeclarationLine(inputVariable);
                        map.MaxRange = _linePos;
                        map.ItemContent = inputVariable;
                        _mapping.Add(map);

                        variableList.Add(inputVariable.Name);
                    }
                }
                foreach (OutputVariable outputVariable in _diagram.GetElements<OutputVariable>().FindAll(v => !_diagram.GlobalVariables.Contains(v.Name)))
                {
                    // avoid duplicate variables
                    if (variableList.Find(v => v.Equals(outputVariable.Name, StringComparison.CurrentCultureIgnoreCase)) == null)
                    {
                        var map = new Map_FileLine_POU
                        {
                            MinRange = _linePos
                        };
                        AddVariableDeclarationLine(outputVariable);
                        map.MaxRange = _linePos;
                        map.ItemContent = outputVariable;
                        _mapping.Add(map);
                        variableList.Add(outputVariable.Name);
                    }
                }
            }
            // (e)output connector variables
            if (withConnectionVariables)
            {
                // The name "out_" + function name must match GetVariableNameForOutput and
                // TranslateFunction, or the generated call assigns to an undeclared variable.
                foreach (Function function in _diagram.GetElements<Function>())
                {
                    var map = new Map_FileLine_POU
                    {
                        MinRange = _linePos
                    };
                    AddLine(1, "out_{0} (*$HIDDENONLINE*) : {1};", function.Name, function.Output.Type.ToString());
                    map.MaxRange = _linePos;
                    map.ItemContent = function;
                    _mapping.Add(map);
                }
            }
            // (f)function block instances
            foreach (FunctionBlock funcBlock in _diagram.GetElements<FunctionBlock>())
            {
                var map = new Map_FileLine_POU
                {
                    MinRange = _linePos
                };
                // Instances are declared even without code, using the full type name.
                AddLine(1, "{0}: {1};", funcBlock.Name, funcBlock.FullTypeName);
                map.MaxRange = _linePos;
                map.ItemContent = funcBlock;
                _mapping.Add(map);

                // Without code, only instances are declared. The out_ connection variables are
                // referenced only by generated code.
                if (!withConnectionVariables) continue;
                // Only connected outputs get a variable, named out_{block}_{output} to match
                // GetVariableNameForOutput, e.g. out_TON1_Q.
                foreach (Output output in funcBlock.Outputs.FindAll(o => o.NextElement != null))
                {
                    var map1 = new Map_FileLine_POU
                    {
                        MinRange = _linePos
                    };
                    AddLine(1, "out_{0}_{1} (*$HIDDENONLINE*) : {2};", funcBlock.Name, output.Name, output.Type.ToString());
                    map1.MaxRange = _linePos;
                    // These hidden connection variables map to the block itself, so selecting
                    // their lines resolves to the block instance.
                    map1.ItemContent = funcBlock;
                    _mapping.Add(map1);
                }
            }

            AddLine("END_VAR");
            AddEmptyLine();
        }

        /// <summary>
        /// Adds a line of variable declaration, with value if any defined, to the source code.
        /// </summary>
        /// <param name="variable">The variable to declare.</param>
        private void AddVariableDeclarationLine(Variable variable)
        {
            // Writes an initial value only when _diagram.SetValue returns true. A STRING value is
            // wrapped in single quotes, e.g. s: STRING := 'abc';.
            if (_diagram.SetValue(variable))
            {
                // STRING values are enclosed in single quotes
                if (String.Compare(variable.Type.Name, "STRING", StringComparison.CurrentCultureIgnoreCase) == 0)
                    AddLine(1, "{0}: {1} := '{2}';", variable.Name, variable.Type.ToString(), variable.Value);
                else
                    AddLine(1, "{0}: {1} := {2};", variable.Name, variable.Type.ToString(), variable.Value);
            }
            else
                AddLine(1, "{0}: {1};", variable.Name, variable.Type.ToString());
        }

        /// <summary>
        /// Translates pre conditions, i.e. set variable assigned to connection variable safe value.
        /// </summary>
        private void TranslatePreConditions()
        {
            // Each line is passed to AddLine as a format string with no arguments, so braces in
            // condition text must be doubled.
            List<String> lines = ConditionTranslator.TranslatePreConditions(_diagram.Conditions);
            lines.ForEach(l => AddLine(l));
        }

        /// <summary>
        /// Translates blocks and functions in correct order.
        /// </summary>
        private void TranslateBlocksAndFunctions()
        {
            foreach (Block blockOrFunction in GetBlocksAndFunctionsSortedByExecutionNumber())
            {
                if (blockOrFunction is FunctionBlock)
                    TranslateBlock(blockOrFunction as FunctionBlock);
                else if (blockOrFunction is Function)
                    TranslateFunction(blockOrFunction as Function);
            }
        }

        /// <summary>
        /// Translates a function block.
        /// </summary>
        /// <param name="block">The function block.</param>
        private void TranslateBlock(FunctionBlock block)
        {
            // The breakpoint line is emitted before MinRange is taken, so it is outside the
            // block's mapping.
            TranslateBreakpoint(block);
            var map = new Map_FileLine_POU
            {
                MinRange = _linePos
            };
            // block call
            String statement = block.Name + "(";
            // all connected inputs of function block
            List<Input> inputVariables = block.Inputs.FindAll(i => i.PreviousElement != null);
            // all connected outputs of function block
            List<Output> outputVariables = block.Outputs.FindAll(o => o.NextElement != null);
            // build assignment of all input variables 
            foreach (Input inputVariable in inputVariables)
                statement += String.Format("{0}:={1},", inputVariable.Name, GetVariableNameForInput(inputVariable));
            // for all connected outputs without an input of the same name build an output assignment
            foreach (Output output in outputVariables)
                if (!inputVariables.Exists(i => i.Name == output.Name))
                    statement += String.Format("{0}=>{1},", output.Name, GetVariableNameForOutput(output));
            // Removes the trailing comma. A block with nothing connected becomes "TON1();".
            statement = statement.TrimEnd(',');
            statement += ");";
            AddLine("{0}", statement);

            // for connected outputs with an input of the same name build an assignment after the call
            foreach (Output output in outputVariables)
                if (inputVariables.Exists(i => i.Name == output.Name))
                    AddLine(String.Format("{0}:={1}.{2};", GetVariableNameForOutput(output), block.Name, output.Name));
            // assign connected outputs to the output variables fed by them
            foreach (Output output in block.Outputs.FindAll(o => o.NextElement != null))
            {
                // Every output variable whose source text is this out_ name, or "NOT " plus it, is
                // assigned right after the call. TranslateOutputVariables then skips it because
                // its source belongs to a Block.
                String assignTo = GetVariableNameForOutput(output);

                foreach (OutputVariable outputVariable in _diagram.GetElements<OutputVariable>())
                {
                    String assignFrom = GetVariableNameForInput(outputVariable.Input);
                    if (!String.IsNullOrEmpty(assignFrom))
                    {
                        String assignFromString = GetVariableNameForInput(outputVariable.Input);
                        String assignToString = "NOT " + assignTo;
                        // assignFrom keeps any NOT prefix. For example, an output variable y on a
                        // negated input fed by out_TON1_Q gets "y := NOT out_TON1_Q;".
                        if (assignFromString == assignTo || assignFromString == assignToString)
                        {
                            TranslateBreakpoint(outputVariable);
                            String line = String.Format("{0} := {1};", outputVariable.Name, assignFrom);
                            AddLine(line);
                        }
                    }
                }
            }
            // The block's range starts after its breakpoint line. It covers the call, the in-out
            // assignments and the output-variable assignments that follow.
            map.MaxRange = _linePos;
            map.ItemContent = block;
            _mapping.Add(map);
        }

        /// <summary>
        /// Translates a function.
        /// </summary>
        /// <param name="function">The function.</param>
        private void TranslateFunction(Function function)
        {
            var map = new Map_FileLine_POU
            {
                MinRange = _linePos
            };
            //
            // Variable which receives the result of the function call.
            // It is declared in TranslateVarPart() as "out_" + Name.
            //
            string outVarName = "out_" + function.Name;

            TranslateBreakpoint(function);
            string functionName = function.TypeName;
            //
            // A function from another library is called with its namespace,
            // e.g. (*$NS MyLibrary*)MyFunction
            //
            if (function.FullTypeName != function.TypeName && function.FullTypeName.IndexOf('.') != -1)
                functionName = string.Format("(*$NS {0}*){1}", function.FullTypeName.Split('.')[0], function.TypeName);

            // Example: function ADD1 of type ADD with inputs a and b gives "out_ADD1 := ADD(a,
            // b);".
            string statement = string.Format("{0} := {1}(", outVarName, functionName);
            List<Input> inputVariables = function.Inputs.FindAll(i => i.PreviousElement != null);
            for (int i = 0; i < inputVariables.Count; i++)
            {
                string inVariable = GetVariableNameForInput(inputVariables[i]);
                statement += string.Format("{0}, ", inVariable);
            }
            // Trim removes the trailing space of ", " so that TrimEnd can reach the comma. With no
            // connected inputs the call is "out_F := ADD();".
            statement = statement.Trim().TrimEnd(',');
            statement += ");";
            AddLine("{0}", statement);
            // Unlike TranslateBlock, the function's range is closed here. It includes its
            // breakpoint line but not the output-variable assignments written below.
            map.MaxRange = _linePos;
            map.ItemContent = function;
            _mapping.Add(map);

            // assign the function result to the output variables fed by it
            foreach (OutputVariable outputVariable in _diagram.GetElements<OutputVariable>())
            {
                String assignFrom = GetVariableNameForInput(outputVariable.Input);
                if (!String.IsNullOrEmpty(assignFrom))
                {
                    String assignFromString = GetVariableNameForInput(outputVariable.Input);
                    String assignToString = "NOT " + outVarName;
                    if (assignFromString == outVarName || assignFromString == assignToString)
                    {
                        TranslateBreakpoint(outputVariable);
                        string line = String.Format("{0} := {1};", outputVariable.Name, assignFrom);
                        AddLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// Translates output variables.
        /// </summary>
        private void TranslateOutputVariables()
        {
            foreach (OutputVariable outputVariable in _diagram.GetElements<OutputVariable>())
            {
                // Output variables fed by a block were already assigned after that block's call,
                // so only those fed by constants, input variables or branch points are handled
                // here.
                List<Output> outputs = _diagram.GetOutputsForConnectableElement(outputVariable.Input);
                // only output variables not fed by a block
                List<Output> req = outputs.FindAll(o => o.Parent is Block);
                if (req.Count == 0)
                {
                    // No assignment possible without a source
                    var assignFrom = GetVariableNameForInput(outputVariable.Input);
                    // An unconnected output variable gets no assignment.
                    if (string.IsNullOrEmpty(assignFrom))
                        continue;
                    TranslateBreakpoint(outputVariable);
                    String line = String.Format("{0} := {1};", outputVariable.Name, GetVariableNameForInput(outputVariable.Input));
                    AddLine("{0}", line);
                }
            }
        }

        /// <summary>
        /// Translates output conditions, i.e. set variable assigned to connection variable safe value.
        /// </summary>
        private void TranslatePostConditions()
        {
            List<String> lines = ConditionTranslator.TranslatePostConditions(_diagram.Conditions, _diagram.SafeStateValues);
            lines.ForEach(l => AddLine(l));
        }

        /// <summary>
        /// Translate the program or function end.
        /// </summary>
        private void TranslateEndProgram()
        {
            AddEmptyLine();
            switch (_diagram.ContentType)
            {
                case ContentTypeEnum.Program:
                    AddLine("END_PROGRAM");
                    break;
                case ContentTypeEnum.Function:
                    AddLine("END_FUNCTION");
                    break;
                case ContentTypeEnum.FunctionBlock:
                    AddLine("END_FUNCTION_BLOCK");
                    break;
            }
        }
        #endregion

        #region Extra methods
        /// <summary>
        /// Gets the blocks and functions sorted according to the execution number of the block and function.
        /// </summary>
        /// <returns>A sorted list.</returns>
        private List<Block> GetBlocksAndFunctionsSortedByExecutionNumber()
        {
            List<Block> sortedList = new List<Block>();
            sortedList.AddRange(_diagram.GetElements<Block>());
            // List.Sort is unstable, so blocks with equal ExecutionNumber may be emitted in any
            // relative order.
            sortedList.Sort((a, b) => a.ExecutionNumber.CompareTo(b.ExecutionNumber));
            return sortedList;
        }

        /// <summary>
        /// Builds the variable name for an input.
        /// </summary>
        /// <param name="input">The input for which the variable name is built.</param>
        /// <returns>A name of a variable, or an empty string.</returns>
        private String GetVariableNameForInput(Input input)
        {
            String variableName = String.Empty;
            // A NOT prefix is added only when exactly one side is negated. Negated input and plain
            // output give "NOT x", while both negated give "x". An unconnected input yields an
            // empty string, which callers treat as no source.
            Output output = _diagram.GetOutputForConnectableElement(input);
            if (output != null)
            {
                // Add NOT if exactly one of input and output is negated
                if ((input.Negated && !output.Negated) || (!input.Negated && output.Negated))
                    variableName = "NOT ";
                // Add the name of the variable
                variableName += GetVariableNameForOutput(output);
            }
            return variableName;
        }

        /// <summary>
        /// Adds a line with no tabulation to the source code.
        /// </summary>
        /// <param name="format">The line formatter.</param>
        /// <param name="args">Arguments.</param>
        private void AddLine(string format, params object[] args)
        {
            AddLine(0, format, args);
        }

        /// <summary>
        /// Adds a line with tabulation to the source code.
        /// </summary>
        /// <param name="tabCount">Number of tabulations.</param>
        /// <param name="format">The line formatter.</param>
        /// <param name="args">Arguments.</param>
        private void AddLine(int tabCount, string format, params object[] args)
        {
            // Each tab level is three spaces.
            String tab = String.Empty;
            for (int t = 0; t < tabCount; t++)
                tab += "   ";
            // The caller's text becomes part of the format string, so any brace in a name,
            // condition or pre-built statement is parsed by String.Format.
            String line = String.Format(tab + format + Environment.NewLine, args);
            // Advances _linePos by the lines in the formatted text. Every append must go through
            // here or AddEmptyLine, or the mapping ranges drift.
            STTokenizer.CalcLineOffset(line, ref _linePos);
            _builder.Append(line);
        }

        /// <summary>
        /// Adds an empty line to the source code.
        /// </summary>
        private void AddEmptyLine()
        {
            // An empty line advances the position by exactly one.
            _linePos++;
            _builder.Append(Environment.NewLine);
        }

        /// <summary>
        /// With breakpoint 3 and condition "x &gt; 5" this writes "IF x &gt; 5 THEN
        /// (*$SYSPROCCALL*)SCNTF(3); END_IF". Without a condition it writes only the SCNTF call.
        /// </summary>
        private void TranslateBreakpoint(IParent element)
        {
            if (_diagram.Breakpoints.ContainsKey(element))
            {
                Breakpoint breakpoint = _diagram.Breakpoints[element];
                bool isConditional = !String.IsNullOrEmpty(breakpoint.Condition);
                AddLine("{0}(*$SYSPROCCALL*)SCNTF({1});{2}",
                        isConditional ? String.Format("IF {0} THEN ", breakpoint.Condition) : String.Empty,
                        breakpoint.Number,
                        isConditional ? " END_IF" : String.Empty);
            }
        }
        #endregion

        #region Mapping methods
        /// <summary>
        /// Returns the list built by the last Translate or ErrorMsg call. The next call assigns a
        /// new list, so a list obtained earlier is not changed by it.
        /// </summary>
        public List<Map_FileLine_POU> GetMapper()
        {
            return _mapping;
        }
        #endregion
    }
}
