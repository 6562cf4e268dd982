/*
 * Runs the later compile stages, parses ST expressions and IL operands, and drives the output
 * files. Level 2 evaluates pending constants and gives function block and structure instances
 * their own members. Level 3 builds init code for globals and, for each POU, a CODE routine and,
 * for blocks and programs, an INIT routine. fInitCode and fBodyCode serve as done markers, so a
 * repeated pass does not rebuild existing code. Expressions become ExpressionNode trees through a
 * precedence descent over fExprLevels. BuildProgramFiles prepares a ParserArguments, compiles,
 * then writes the image, .dcp and .vmasm; all stages share its Errors, GlobalRoot and ILContext.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using PelleRa.Public;

namespace PelleRa.STComp05
{
    /// <summary>
    /// Level 2/3 stages of the compilation, the expression tree builder, the IL helpers and the
    /// driver writing the code image, its debug file (.dcp) and the VM assembly listing.
    /// </summary>
    public partial class STParser
    {
        /// <summary>
        /// Value for CheckIsDirective's ReqVal: #error/#warning/#hint carry a text.
        /// </summary>
        public const bool IGNORE_CASE = true;

        /// <summary>
        /// Value for GetIdentifierByTree's AllowFromRoot: a called instance may be global.
        /// </summary>
        public const bool IGNORE_CTL_VAR_ON_DEF = true;

        // binary operators from the lowest to the highest priority
        private static readonly string[][] fExprLevels = {
            new[] { "OR" }, new[] { "XOR" }, new[] { "AND", "&" }, new[] { "=", "<>" },
            new[] { "<", ">", "<=", ">=" }, new[] { "+", "-" }, new[] { "*", "/", "MOD" }, new[] { "**" } };

        #region level 2/3
        /// <summary>
        /// Keeps going after a failure, so one pass reports every bad variable; ok takes whatever
        /// ReportError returns.
        /// </summary>
        public bool InitUserTypes_Arrays_Structs_Level2(ParserArguments arg)
        {
            bool ok = true;
            // The list may be null; only variables whose ConstValue is still empty are evaluated,
            // each with a fresh Stack.
            if (arg.VariablesToEvalAtLevel2 != null)
                foreach (STVariable zm in arg.VariablesToEvalAtLevel2)
                    if (string.IsNullOrEmpty(zm.ConstValue) && !SubEvalConstant(zm, new Stack<STVariable>(), zm.ParentObject, arg))
                        ok = arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E092, zm.PNazwa));
            // instances of function blocks and structures get their own copies of the members
            foreach (STVariable zm in arg.GlobalRoot.GetTreeVars())
                if (zm.VarType != null && CPD_Objs.HasRequiedType(zm.VarType.TypeCat, STTypeCat.tcFunctionBlock, STTypeCat.tcStructType) &&
                    !arg.GlobalRoot.InheritMembersForInstance(zm.VarType, zm, arg.Errors, zm.fSrcLineOffset))
                    ok = arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E1D9, zm.PNazwa, zm.VarType.PNazwa));
            // Covers both steps; an error in either one leaves its value in ok.
            return ok;
        }

        /// <summary>
        /// Builds init code for every global that has none yet; &amp;= keeps the loop running past
        /// failures.
        /// </summary>
        public bool InitGlobalVariables_Level3(ParserArguments arg)
        {
            bool ok = true;
            foreach (STVariable zm in arg.GlobalRoot.GetGlobalVarList())
                if (zm.fInitCode == null)
                {
                    // The list is attached before it is filled, so a failed variable keeps its
                    // partial code and is not retried on a later call.
                    zm.fInitCode = new VMInstrList();
                    ok &= AddVariableInitCode(zm, zm.ParentObject, zm.fInitCode, arg);
                }
            return ok;
        }

        /// <summary>
        /// Initial value of a variable: its constant or the default of its type; a function block
        /// instance calls the INIT code of its type.
        /// </summary>
        private bool AddVariableInitCode(STVariable zm, STIdentifier MasterID, VMInstrList StoreResult, ParserArguments arg)
        {
            // An untyped variable gets no code and still counts as success.
            if (zm.VarType == null)
                return true;
            // A function block instance gets no value of its own; its type's INIT routine is
            // called with CALB, but only if the type has init code or init tokens. The result is
            // true either way.
            if (zm.VarType.TypeCat == STTypeCat.tcFunctionBlock)
            {
                if (zm.VarType.fInitCode != null || zm.VarType.fInitTokens != null)
                    StoreResult.AddInstr(NewSysInstr("CALB", zm.fSrcLineOffset, arg,
                        new VMOperand(zm.RNazwa(MasterID.PNazwa), null, zm, VMInstrType.itStandard),
                        new VMOperand(CreateInitCodeLabel(zm.VarType.PNazwa), null, zm.VarType, VMInstrType.itLabel)));
                return true;
            }
            // A declared value wins over the type default: for "x : INT := 5" val is "5". If both
            // are empty, nothing is emitted and the call succeeds.
            string val = string.IsNullOrEmpty(zm.ConstValue) ? zm.VarType.DefaultInitValue : zm.ConstValue;
            if (string.IsNullOrEmpty(val) || InitTypeValue(zm, new KeyValPair(val, zm.VarType), arg, MasterID, StoreResult, zm.fSrcLineOffset))
                return true;
            return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E1A0, zm.PNazwa));
        }

        /// <summary>
        /// Builds one VM instruction stamped with the current SourceInfo and the given line.
        /// </summary>
        private static VMInstruction NewSysInstr(string Name, int Line, ParserArguments arg, params VMOperand[] Operands)
        {
            VMInstruction instr = new VMInstruction();
            // Names beginning with "." (directives) or ":" (labels) are kept as they are; any
            // other name, e.g. "RETURN", is put into fVMSysNamespace.
            instr.InstrName = Name.StartsWith(".") || Name.StartsWith(":") ? Name : MakeNamespaceIdent(fVMSysNamespace, Name);
            instr.InstrType = Name.StartsWith(".") ? VMInstrType.itDirective : Name.StartsWith(":") ? VMInstrType.itLabel : VMInstrType.itStandard;
            instr.fSourceCodeInfo = arg.SourceInfo;
            instr.fSrcLineOffset = Line;
            instr.Operands.AddRange(Operands);
            return instr;
        }

        /// <summary>
        /// Translates the bodies of the user functions, function blocks and programs. A function
        /// gets [CODE label, init, body, RETURN]; a block or program gets [INIT label, init,
        /// RETURN] and [CODE label, body, RETURN].
        /// </summary>
        public bool GenerateVMASMCode_Level3(ParserArguments arg)
        {
            bool ok = true;
            // Created lazily; ParseCodeSection and ParseILCodeSection use one stack shared by all
            // POUs.
            if (arg.ExitLabels == null)
                arg.ExitLabels = new Stack<BasicToken>();
            // Order of translation: user functions, then function blocks, then programs.
            List<STIdentifier> pous = new List<STIdentifier>(arg.GlobalRoot.GetTreeUserFunctions());
            pous.AddRange(arg.GlobalRoot.GetTreeFunBlocks());
            pous.AddRange(arg.GlobalRoot.GetTreePrograms());
            foreach (STIdentifier pou in pous)
            {
                // Skips POUs without init tokens and POUs whose body is already built, so a second
                // call adds nothing.
                if (pou.fInitTokens == null || pou.fBodyCode != null)
                    continue;
                VMInstrList code = new VMInstrList();
                pou.fInitTokens.AdjustToZeroItem();
                if (pou.SourceLanguage == SupportedLanguage.slIEC_IL)
                {
                    // One IL context is shared by all IL POUs; CleanRegister runs before each one
                    // is parsed.
                    if (arg.ILContext == null)
                        arg.ILContext = new ILParserContext();
                    CleanRegister(arg);
                    ok &= ParseILCodeSection(pou, pou.fInitTokens, code, arg, new string[0]);
                }
                else
                    ok &= ParseCodeSection(pou, pou.fInitTokens, code, arg, new string[0]);
                code.RemoveOrphanedSourceCodeInfo();
                bool isFun = pou.TypeCat == STTypeCat.tcUserFunction;
                VMInstrList init = new VMInstrList();
                // Iterates a snapshot, so members added to pou while init code is built neither
                // break the enumeration nor get init code themselves.
                foreach (STIdentifier id in new List<STIdentifier>(pou.Members))
                {
                    STVariable zm = id as STVariable;
                    // no initial value for externals, function parameters and helper variables,
                    // except constants (a FOR step kept as its own constant) and STRING headers
                    if (zm == null || CPD_Objs.HasBitSet(zm.VarVisibility, STVariable.vvGlobalShadow) || (isFun && CPD_Objs.HasBitSet(zm.VarVisibility, 0x50)))
                        continue;
                    // Prebuilt init code is reused. Otherwise only user-named variables get a
                    // value: helper names contain '?', e.g. "?ADR?..." from
                    // CreateAddressingVariable, unless they are replaced constants or strings.
                    if (zm.fInitCode != null)
                        init.InstrLst.AddRange(zm.fInitCode.InstrLst);
                    else if (zm.Nazwa.IndexOf('?') < 0 || CPD_Objs.HasBitSet(zm.VarVisibility, STVariable.vvVariableReplacedConst) || zm.VarType is STBIStringType)
                        ok &= AddVariableInitCode(zm, pou, init, arg);
                }
                // Built once and appended last, after the body.
                VMInstruction ret = NewSysInstr("RETURN", pou.fSrcLineOffset, arg);
                pou.fBodyCode = new VMInstrList();
                pou.fBodyCode.AddInstr(NewSysInstr(CreateExecCodeLabel(pou.PNazwa), pou.fSrcLineOffset, arg));
                // A function's locals are initialised inline at every call. A block or program
                // gets a separate INIT routine, so running its CODE routine does not reset
                // instance data.
                if (isFun)
                    pou.fBodyCode.InstrLst.AddRange(init.InstrLst);
                else
                {
                    pou.fInitCode = new VMInstrList();
                    pou.fInitCode.AddInstr(NewSysInstr(CreateInitCodeLabel(pou.PNazwa), pou.fSrcLineOffset, arg));
                    pou.fInitCode.InstrLst.AddRange(init.InstrLst);
                    pou.fInitCode.AddInstr(NewSysInstr("RETURN", pou.fSrcLineOffset, arg));
                }
                // The body follows the label (and, for a function, the init code) and ends with
                // ret.
                pou.fBodyCode.InstrLst.AddRange(code.InstrLst);
                pou.fBodyCode.AddInstr(ret);
            }
            return ok;
        }
        #endregion

        #region expression tree
        /// <summary>
        /// Builds the expression tree of Tokens: operators become ttOperator nodes with their
        /// operands as children, a function call is its identifier with the arguments as children,
        /// "x[i]" is a "[]" node (PerformNestedArrayBracket) and "a.b" a "." node.
        /// </summary>
        public bool CreateExpressionTree(STIdentifier MasterID, TokenList Tokens, ParserArguments arg, out ExpressionNode Tree)
        {
            // Tree stays null on every failure path.
            Tree = null;
            TokenList tl = Tokens.CloneSubTokens(0, Tokens.Lista.Count - 1);
            // Whitespace and comments are dropped from tl, so the precedence parser sees only
            // significant tokens.
            tl.Lista.RemoveAll(t => t.Typ == STTokenType.ttWhiteSpace || t.Typ == STTokenType.ttComment);
            // An expression with no significant tokens is an error. The line comes from the cursor
            // token if there is one, else from MasterID.
            if (tl.Lista.Count == 0)
                return arg.Errors.ReportError(Tokens.it != null ? Tokens.it.LiniaKodu : MasterID.fSrcLineOffset, Messages.Parser_E14D);
            // innermost brackets first; each one becomes a single identifier standing for its node
            Dictionary<string, ExpressionNode> arrays = new Dictionary<string, ExpressionNode>();
            // Each pass takes the first "]" and the nearest "[" before it. That pair encloses no
            // other bracket, so "a[b[1]]" is reduced inner pair first. The loop ends only once
            // PerformNestedArrayBracket has removed the pair.
            for (int r = tl.Lista.FindIndex(t => t.Typ == STTokenType.ttDelimiter && t.Tekst == "]"); r >= 0;
                 r = tl.Lista.FindIndex(t => t.Typ == STTokenType.ttDelimiter && t.Tekst == "]"))
            {
                // With no "[" before a "]", the brackets are unmatched.
                int l = tl.Lista.FindLastIndex(r, t => t.Typ == STTokenType.ttDelimiter && t.Tekst == "[");
                if (l < 0)
                    return arg.Errors.ReportStandardError(tl.Lista[r].LiniaKodu, STStandardErrors.seUnmatchedBrackets);
                if (!PerformNestedArrayBracket(MasterID, tl, arg, arrays, l, r))
                    return false;
                // Relies on the token before "[" having been kept and on PerformNestedArrayBracket
                // having stored its node under that token's text.
                BasicToken key = tl.Lista[l - 1];
                ExpressionNode node = arrays[key.Tekst];
                arrays.Remove(key.Tekst);
                // Renames the token to a unique id and moves the node to that key, so a second
                // "a[...]" in the same expression can use the key "a" again.
                key.Tekst = STUtils.GetUniqId(key.Tekst);
                arrays.Add(key.Tekst, node);
            }
            int p = 0;
            // Starts at level 0 (OR), the lowest priority.
            Tree = ParseExprLevel(tl.Lista, ref p, 0, arg);
            // Tokens left over after a full parse are an error on the first one: "a b" parses "a"
            // and reports "b".
            if (Tree != null && p < tl.Lista.Count)
            {
                arg.Errors.ReportError(tl.Lista[p].LiniaKodu, string.Format(Messages.Parser_E065, tl.Lista[p].Tekst));
                Tree = null;
            }
            if (Tree == null)
                return false;
            // Swaps the placeholder identifiers back for their index nodes.
            Tree = SubstArrayNodes(Tree, arrays);
            return true;
        }

        /// <summary>
        /// Replaces each leaf identifier that is a key of Arrays by its node, then recurses into
        /// the (possibly replaced) node's children. Placeholders inside an index node are therefore
        /// resolved too.
        /// </summary>
        private static ExpressionNode SubstArrayNodes(ExpressionNode Node, Dictionary<string, ExpressionNode> Arrays)
        {
            ExpressionNode r;
            if (Node.Nodes.Count == 0 && Node.Data.Typ == STTokenType.ttIdentifier && Arrays.TryGetValue(Node.Data.Tekst, out r))
                Node = r;
            for (int i = 0; i < Node.Nodes.Count; i++)
            {
                r = SubstArrayNodes(Node.Nodes[i], Arrays);
                if (r != Node.Nodes[i])
                {
                    // RemoveAt plus Insert keeps the child at the same position, so operand order
                    // is preserved.
                    Node.Nodes.RemoveAt(i);
                    Node.Nodes.Insert(i, r);
                }
            }
            return Node;
        }

        /// <summary>
        /// Copies the token and upper-cases its text, so "mod" and "MOD" give the same operator
        /// node.
        /// </summary>
        private static ExpressionNode NewOperNode(BasicToken Tok)
        {
            ExpressionNode n = new ExpressionNode(new BasicToken(Tok));
            n.Data.Typ = STTokenType.ttOperator;
            n.Data.Tekst = Tok.Tekst.ToUpper();
            return n;
        }

        /// <summary>
        /// False past the end of the list. Identifiers and immediate constants never match, so a
        /// literal's text is never read as an operator.
        /// </summary>
        private static bool IsExprToken(List<BasicToken> t, int p, string Text)
        {
            return p < t.Count && t[p].Typ != STTokenType.ttImmConstant && t[p].Typ != STTokenType.ttIdentifier &&
                t[p].Tekst.Equals(Text, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Precedence climbing: each level parses operands one level higher and folds its own
        /// operators left-associatively. "a - b - c" becomes -( -(a,b), c), and in "a + b * c" the
        /// "*" node is the right child of "+".
        /// </summary>
        private ExpressionNode ParseExprLevel(List<BasicToken> t, ref int p, int Level, ParserArguments arg)
        {
            if (Level == fExprLevels.Length)
                return ParseExprUnary(t, ref p, arg);
            ExpressionNode left = ParseExprLevel(t, ref p, Level + 1, arg);
            // q copies p for the lambda, because C# lambdas cannot capture a ref parameter.
            for (int q = p; left != null && Array.Exists(fExprLevels[Level], o => IsExprToken(t, q, o)); q = p)
            {
                ExpressionNode op = NewOperNode(t[p++]);
                ExpressionNode right = ParseExprLevel(t, ref p, Level + 1, arg);
                // Errors in the right operand are already reported deeper; the whole level fails.
                if (right == null)
                    return null;
                op.Nodes.Add(left);
                op.Nodes.Add(right);
                left = op;
            }
            return left;
        }

        /// <summary>
        /// Operand level: prefix operators, brackets, literals, calls, leaves, then trailing member
        /// access.
        /// </summary>
        private ExpressionNode ParseExprUnary(List<BasicToken> t, ref int p, ParserArguments arg)
        {
            // Prefix operators recurse, so "- - x" nests. They sit below "**", so "-2**2" parses
            // as (-2)**2.
            if (IsExprToken(t, p, "-") || IsExprToken(t, p, "+") || IsExprToken(t, p, "NOT"))
            {
                ExpressionNode op = NewOperNode(t[p++]);
                ExpressionNode val = ParseExprUnary(t, ref p, arg);
                // A unary "+" is dropped and its operand returned unchanged.
                if (val == null || op.Data.Tekst == "+")
                    return val;
                op.Nodes.Add(val);
                return op;
            }
            // An operand is missing at the end, e.g. "a +", so the error uses the last token's
            // line.
            if (p >= t.Count)
            {
                arg.Errors.ReportStandardError(t[t.Count - 1].LiniaKodu, STStandardErrors.seUnexpEOF);
                return null;
            }
            BasicToken tk = t[p++];
            ExpressionNode n;
            // A bracketed subexpression restarts at level 0 and must end with ")".
            if (tk.Typ == STTokenType.ttDelimiter && tk.Tekst == "(")
            {
                n = ParseExprLevel(t, ref p, 0, arg);
                if (n == null || !ExpectExprToken(t, ref p, ")", arg))
                    return null;
            }
            else if (tk.Typ == STTokenType.ttKeyword && (tk.Tekst.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || tk.Tekst.Equals("FALSE", StringComparison.OrdinalIgnoreCase)))
            {
                // TRUE and FALSE become upper-cased BOOL immediate constants.
                n = new ExpressionNode(new BasicToken(tk));
                n.Data.Typ = STTokenType.ttImmConstant;
                n.Data.Tekst = tk.Tekst.ToUpper();
                n.Data.BuildInTypeName = "BOOL";
            }
            else if (tk.Typ == STTokenType.ttOperator && tk.Tekst == "@")
            {
                // "@" takes exactly one operand, parsed at this same unary level.
                n = NewOperNode(tk);
                ExpressionNode val = ParseExprUnary(t, ref p, arg);
                if (val == null)
                    return null;
                n.Nodes.Add(val);
            }
            else if ((tk.Typ == STTokenType.ttIdentifier || (tk.Typ == STTokenType.ttKeyword &&
                     arg.GlobalRoot.GetTreeCustomFunctionsWithName(tk.Tekst, STTypeCat.tcBuildInFunction).Count > 0)) && IsExprToken(t, p, "("))
            {
                // function call, formal argument names ("x :=") are skipped; a library function
                // named like an operator (AND, OR, XOR, MOD) is called as the diagram editors write it
                n = new ExpressionNode(new BasicToken(tk));
                // A keyword call is stored as an identifier node, so later stages treat it like
                // any other call.
                n.Data.Typ = STTokenType.ttIdentifier;
                p++;
                // Arguments are taken by position; "x :=" names are skipped, so source order
                // decides which argument is which. "f()" yields no children.
                while (!IsExprToken(t, p, ")"))
                {
                    if (p + 1 < t.Count && t[p].Typ == STTokenType.ttIdentifier && IsExprToken(t, p + 1, ":="))
                        p += 2;
                    ExpressionNode val = ParseExprLevel(t, ref p, 0, arg);
                    if (val == null)
                        return null;
                    n.Nodes.Add(val);
                    if (!IsExprToken(t, p, ","))
                        break;
                    p++;
                }
                if (!ExpectExprToken(t, ref p, ")", arg))
                    return null;
            }
            else if (tk.Typ == STTokenType.ttIdentifier || tk.Typ == STTokenType.ttImmConstant || tk.Typ == STTokenType.ttVarLocDesc)
                n = new ExpressionNode(new BasicToken(tk));
            else
            {
                // Any other token cannot start an operand.
                arg.Errors.ReportError(tk.LiniaKodu, string.Format(Messages.Parser_E065, tk.Tekst));
                return null;
            }
            // member or bit access: a.b.c is one "." node with the children a, b, c
            while (IsExprToken(t, p, ".") && t[p].Typ == STTokenType.ttOperator)
            {
                // A "." must be followed by an identifier or a constant (e.g. "w.3").
                if (++p >= t.Count || (t[p].Typ != STTokenType.ttIdentifier && t[p].Typ != STTokenType.ttImmConstant))
                {
                    arg.Errors.ReportError(t[p - 1].LiniaKodu, string.Format(Messages.Parser_E065, "."));
                    return null;
                }
                // Only the first dot wraps n. Later dots append to the same node, and a bracketed
                // "(x.y).z" also extends the existing "." node to .(x,y,z).
                if (n.Data.Typ != STTokenType.ttOperator || n.Data.Tekst != ".")
                {
                    ExpressionNode dot = NewOperNode(t[p - 1]);
                    dot.Nodes.Add(n);
                    n = dot;
                }
                n.Nodes.Add(new ExpressionNode(new BasicToken(t[p++])));
            }
            return n;
        }

        /// <summary>
        /// Consumes Text if present. Otherwise it reports the token found instead, or unmatched
        /// brackets when the list is used up.
        /// </summary>
        private static bool ExpectExprToken(List<BasicToken> t, ref int p, string Text, ParserArguments arg)
        {
            if (IsExprToken(t, p, Text))
            {
                p++;
                return true;
            }
            if (p < t.Count)
                return arg.Errors.ReportError(t[p].LiniaKodu, string.Format(Messages.Parser_E065, t[p].Tekst));
            return arg.Errors.ReportStandardError(t[t.Count - 1].LiniaKodu, STStandardErrors.seUnmatchedBrackets);
        }
        #endregion

        #region variables and assignments
        /// <summary>
        /// A new helper variable for an address or offset (pointer width), registered in MasterID.
        /// </summary>
        public static bool CreateAddressingVariable(ref STVariable AddrVar, STIdentifier MasterID, ParserArguments arg, int SrcLine)
        {
            // Returns RegisterMemberEx's result; AddrVar is set even if registration fails.
            int i;
            AddrVar = new STVariable();
            // The '?' in the name keeps GenerateVMASMCode_Level3 from giving it an initial value.
            AddrVar.Nazwa = STUtils.GetUniqId("?ADR?");
            // 32-bit targets use DINT; every other pointer width uses INT.
            AddrVar.VarType = arg.GlobalRoot.QueryGlobalNameType(arg.CompilerWidth == ParserArguments.PointerWidth.pw32bit ? "DINT" : "INT", out i) as STAbstractType;
            AddrVar.VarTypeAsString = AddrVar.VarType.PNazwa;
            AddrVar.fAllocSize = AddrVar.VarType.fAllocSize;
            AddrVar.fAllocated = AddrVar.VarType.fAllocated;
            AddrVar.fSrcLineOffset = SrcLine;
            AddrVar.fSourceCodeInfo = arg.SourceInfo;
            return MasterID.RegisterMemberEx(AddrVar, arg.Errors, SrcLine);
        }

        // dst := src by MEMCP, or STRASGN for strings
        private static void AddCopyCode(VMInstrList StoreResult, STIdentifier MasterID, STVariable Dst, STVariable Src, int Line, ParserArguments arg)
        {
            // Strings are copied with STRASGN and two operands. Other types use MEMCP, or MEMCP4A
            // in ARM32 mode, with a byte count.
            bool str = arg.GlobalRoot.GetCategoryType(Dst.VarType) == CategoryType.ctSTRINGType;
            VMInstruction instr = NewSysInstr(str ? "STRASGN" : arg.UseARM32modeModifications ? "MEMCP4A" : "MEMCP", Line, arg,
                new VMOperand(Dst.RNazwa(MasterID.PNazwa), null, Dst, VMInstrType.itStandard),
                new VMOperand(Src.RNazwa(MasterID.PNazwa), null, Src, VMInstrType.itStandard));
            // The byte count is Dst's size, written with 8 hex digits in ARM32 mode and 4
            // otherwise.
            if (!str)
                instr.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(Dst.fAllocSize, arg.UseARM32modeModifications ? 8 : 4, true), null, VMInstrType.itImmediateValue));
            StoreResult.AddInstr(instr);
        }

        /// <summary>
        /// Puts the value of Var1 into Var2: a temporary Var1 is renamed to Var2, any other is copied.
        /// </summary>
        public STVariable DoMergingVariables(VMInstrList StoreResult, STIdentifier MasterID, STVariable Var1, STVariable Var2, BasicToken Oper, ParserArguments arg)
        {
            // A mergeable Var1 (e.g. the "?ILR?" result of UserFunctionCall) is merged into Var2
            // in StoreResult and dropped from MasterID, so no copy instruction is emitted.
            if (CPD_Objs.HasBitSet(Var1.VarVisibility, STVariable.vvMergeableVariable))
            {
                StoreResult.MergeIdents(Var2, Var1, MasterID);
                MasterID.UnregisterElement(Var1);
            }
            else
                AddCopyCode(StoreResult, MasterID, Var2, Var1, Oper.LiniaKodu, arg);
            // Returns Var2 in both cases.
            return Var2;
        }

        /// <summary>
        /// MMV between the local shadow of a VAR_EXTERNAL and its global: global to local, or back
        /// when WriteBack.
        /// </summary>
        public bool SyncVariableWithGlobal(STVariable Var, VMInstrList StoreResult, STIdentifier MasterID, bool WriteBack, ParserArguments arg, int SrcLine)
        {
            int i;
            // The global is found by the local's plain name, among variables only.
            STVariable glob = arg.GlobalRoot.QueryGlobalNameType(Var.Nazwa, out i, STTypeCat.tcVariable) as STVariable;
            // The global must exist and have the optEnable4ByteModeForArm bit in VarVisibility;
            // otherwise E051 is reported.
            if (glob == null || !CPD_Objs.HasBitSet(glob.VarVisibility, optEnable4ByteModeForArm))
                return arg.Errors.ReportError(SrcLine, string.Format(Messages.Parser_E051, Var.PNazwa));
            // MMV operands: local, global, the local's size in 4 hex digits, and direction 01 for
            // write-back or 00 for global-to-local.
            StoreResult.AddInstr(NewSysInstr("MMV", SrcLine, arg,
                new VMOperand(Var.RNazwa(MasterID.PNazwa), null, Var, VMInstrType.itStandard),
                new VMOperand(glob.PNazwa, null, glob, VMInstrType.itStandard),
                new VMOperand("#", STUtils.IntToHexEx(Var.fAllocSize, 4, true), null, VMInstrType.itImmediateValue),
                new VMOperand("#", WriteBack ? "01" : "00", null, VMInstrType.itImmediateValue)));
            return true;
        }

        /// <summary>
        /// BOOL literal: TRUE, FALSE, 0, 1, optionally with a BOOL# prefix.
        /// </summary>
        public static bool ParseBool(string s, out int r, IdentRoot GlobalRoot)
        {
            // r stays 0 on the prefix failure paths.
            r = 0;
            int i = s.IndexOf('#');
            // A "TYPE#" prefix is allowed only if GetBasicType resolves it to BOOL, so "BOOL#TRUE"
            // gives 1. Without a GlobalRoot every prefix is rejected.
            if (i >= 0)
            {
                STAbstractType bt = GlobalRoot == null ? null : GlobalRoot.GetBasicType(s.Substring(0, i));
                if (bt == null || !bt.Nazwa.Equals("BOOL", StringComparison.OrdinalIgnoreCase))
                    return false;
                s = s.Substring(i + 1);
            }
            // "TRUE" gives 1 and "FALSE" 0; any other text must parse as the integer 0 or 1, so
            // "2" is rejected.
            if (s.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                r = 1;
            else if (!s.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
                return int.TryParse(s, out r) && (r == 0 || r == 1);
            return true;
        }

        /// <summary>
        /// Stores the computed value into the variable named by Target ("a" or "a.b").
        /// </summary>
        public bool MakeOldAssignmentCode(BasicToken Target, VMInstrList StoreResult, STIdentifier MasterID, ParserArguments arg, ref STVariable Value)
        {
            int lvl;
            // MasterID's own members come first, then BrowseIdent's search; a name that resolves
            // to something other than a variable counts as unknown.
            STVariable dst = (MasterID.GetIdentifierByName(Target.Tekst) ?? MasterID.BrowseIdent(Target.Tekst, arg.GlobalRoot, out lvl)) as STVariable;
            if (dst == null)
                return arg.Errors.ReportStandardError(Target.LiniaKodu, STStandardErrors.ErUnknownName, Target.Tekst);
            // Target and value types must match per SubCompareTypes, in the order (target, value).
            if (!arg.GlobalRoot.SubCompareTypes(dst.VarType, Value.VarType))
                return arg.Errors.ReportError(Target.LiniaKodu, string.Format(Messages.Parser_E199, EvalFriendlyTypeName(dst), EvalFriendlyTypeName(Value)));
            AddCopyCode(StoreResult, MasterID, dst, Value, Target.LiniaKodu, arg);
            return true;
        }

        /// <summary>
        /// Writes Value through the address held in DestVar (.DPWRL).
        /// </summary>
        public bool ExecuteUploadContentAsWrite(STVariable DestVar, STAbstractType DestBaseType, STVariable Value, STIdentifier MasterID, VMInstrList StoreResult, ParserArguments arg)
        {
            // The type check uses the pointed-to base type, not DestVar's own type.
            if (!arg.GlobalRoot.SubCompareTypes(DestBaseType, Value.VarType))
                return arg.Errors.ReportError(Value.fSrcLineOffset, string.Format(Messages.Parser_E199, DestBaseType.PNazwa, EvalFriendlyTypeName(Value)));
            // .DPWRL operands: the value, the variable holding the address, and the name of the
            // base type.
            StoreResult.AddInstr(NewSysInstr(".DPWRL", Value.fSrcLineOffset, arg,
                new VMOperand(Value.RNazwa(MasterID.PNazwa), null, Value, VMInstrType.itStandard),
                new VMOperand(DestVar.RNazwa(MasterID.PNazwa), null, DestVar, VMInstrType.itStandard),
                new VMOperand(DestBaseType.PNazwa, null, DestBaseType, VMInstrType.itStandard)));
            return true;
        }
        #endregion

        #region IL
        /// <summary>
        /// Reads the operands of the IL instruction before the cursor up to the end of the line,
        /// one child of expression per comma separated operand, and leaves the cursor on the line
        /// end. CAL, CALC and CALCN call the function block here.
        /// </summary>
        public bool FetchILArguments(STIdentifier MasterID, TokenList InputTokens, ParserArguments arg, out ExpressionNode expression, ref VMInstrList StoreResult)
        {
            expression = new ExpressionNode();
            // Appends a "\n" whitespace token when the list does not end in whitespace. This gives
            // the operand loop a terminator, so it cannot run past the end.
            BasicToken last = InputTokens.Lista[InputTokens.Lista.Count - 1];
            if (last.Typ != STTokenType.ttWhiteSpace)
            {
                BasicToken eol = new BasicToken("\n", STTokenType.ttWhiteSpace, last.Pozycja);
                eol.LiniaKodu = last.LiniaKodu;
                InputTokens.Lista.Add(eol);
            }
            // The instruction is the token before the cursor; the cursor is on its first operand.
            string instr = InputTokens.Lista[InputTokens.nit - 1].Tekst.ToUpper();
            int line = InputTokens.it.LiniaKodu;
            // For CAL, CALC and CALCN the call code is emitted here, and expression is returned
            // with no children.
            if (instr == "CAL" || instr == "CALC" || instr == "CALCN")
            {
                int lvl;
                STVariable fb = MasterID.BrowseIdent(InputTokens.it.Tekst, arg.GlobalRoot, out lvl) as STVariable;
                if (fb == null)
                    return arg.Errors.ReportError(line, string.Format(Messages.Parser_E14C, InputTokens.it.Tekst));
                // CALC and CALCN wrap the call in a jump opened with JZ or JNZ and closed by
                // AddJumpEnd after it; CAL is unconditional.
                string skip = instr == "CAL" ? null : AddJumpBegin(MasterID, StoreResult, arg, instr == "CALC" ? "JZ" : "JNZ", line);
                // A "(" after the instance name selects the call with arguments.
                bool ok = IsExprToken(InputTokens.Lista, InputTokens.nit + 1, "(") ? CallWithArguments(InputTokens, fb, MasterID, StoreResult, arg)
                    : CallWithoutArguments(InputTokens, fb, fb, MasterID, StoreResult, arg);
                if (skip != null)
                    AddJumpEnd(MasterID, StoreResult, arg, skip, line);
                return ok;
            }
            // Splits the operands at commas outside brackets: "a, f(b, c)" gives two parts.
            TokenList part = new TokenList(InputTokens);
            int depth = 0;
            // Ends on the first whitespace token, at the latest the line end appended above.
            for (; InputTokens.it.Typ != STTokenType.ttWhiteSpace; InputTokens.NextTo())
            {
                BasicToken tk = InputTokens.it;
                string tx = tk.Typ == STTokenType.ttDelimiter ? tk.Tekst : "";
                depth += tx == "(" || tx == "[" ? 1 : tx == ")" || tx == "]" ? -1 : 0;
                if (depth == 0 && tx == ",")
                {
                    if (!AddILArgument(MasterID, part, arg, expression))
                        return false;
                    part = new TokenList(InputTokens);
                }
                else
                    part.Lista.Add(tk);
            }
            // An instruction with no operands yields an empty expression and succeeds.
            return part.Lista.Count == 0 || AddILArgument(MasterID, part, arg, expression);
        }

        /// <summary>
        /// Parses one operand part and adds its tree as the next child of expression.
        /// </summary>
        private bool AddILArgument(STIdentifier MasterID, TokenList Part, ParserArguments arg, ExpressionNode expression)
        {
            ExpressionNode node;
            // Run on the part before it is parsed, so CreateExpressionTree receives it in that
            // state.
            Part.AdjustToZeroItem();
            if (!CreateExpressionTree(MasterID, Part, arg, out node))
                return false;
            expression.Nodes.Add(node);
            return true;
        }

        /// <summary>
        /// IL call of a function: "name arg, ..." with the current register as the first argument;
        /// the result becomes the current register.
        /// </summary>
        public bool UserFunctionCall(TokenList InputTokens, STIdentifier MasterID, ref VMInstrList StoreResult, ParserArguments arg, ref bool isDirective)
        {
            // Copied before the cursor moves, so line and position stay those of the function
            // name.
            BasicToken fn = new BasicToken(InputTokens.it);
            ExpressionNode call;
            // Missing or unparsable operands are reported as E0ED at the function name.
            if (!InputTokens.NextTo() || !FetchILArguments(MasterID, InputTokens, arg, out call, ref StoreResult))
                return arg.Errors.ReportError(fn.LiniaKodu, Messages.Parser_E0ED);
            call.Data = fn;
            // Unless the caller flagged a directive, the current register becomes the first
            // argument. "name a, b" is called as name(CR, a, b), and an empty register is an
            // error.
            if (!isDirective)
            {
                if (arg.ILContext.CurrentRegisterSet.CR == null)
                    return arg.Errors.ReportError(fn.LiniaKodu, Messages.Parser_E0E4);
                BasicToken cr = new BasicToken(arg.ILContext.CurrentRegisterSet.CR.Nazwa, STTokenType.ttIdentifier, fn.Pozycja);
                cr.LiniaKodu = fn.LiniaKodu;
                call.Nodes.Insert(0, new ExpressionNode(cr));
            }
            // Cleared for the caller, whatever it was.
            isDirective = false;
            STVariable result = new STVariable();
            // Unique temporary for the result; being mergeable, a later DoMergingVariables can
            // rename it instead of copying.
            result.Nazwa = STUtils.GetUniqId("?ILR?" + fn.Tekst);
            result.VarVisibility = STVariable.vvMergeableVariable;
            string name = result.Nazwa;
            if (!MakeCodeFromExpressionTree(call, ref result, arg, MasterID, StoreResult, true))
                return false;
            // MakeCodeFromExpressionTree may hand back another variable through ref. The temporary
            // is registered in MasterID only if it is still the one returned.
            if (result.Nazwa == name && !MasterID.RegisterMemberEx(result, arg.Errors, fn.LiniaKodu))
                return false;
            // The result becomes the current register for the following IL instructions.
            arg.ILContext.LoadRegister(result, MasterID, arg);
            return true;
        }
        #endregion

        #region compile driver
        /// <summary>
        /// Compiles ParseStream and writes the code image CodeFileName (.xcp), its debug file
        /// (.dcp, read by ProcDCP and CPTarget) and the VM assembly listing (.vmasm).
        /// </summary>
        public ParserArguments BuildProgramFiles(string ParseStream, string VMDescriptor, string SourceFile, string CodeFileName, out bool Result, int ExtraParams, int TokenizerParams, int OptimizeLevel, int GeneratorParams)
        {
            // Result is false here when the arguments could not be prepared.
            ParserArguments arg = PrepareCompilationArguments(VMDescriptor, out Result, SourceFile, ExtraParams, TokenizerParams, OptimizeLevel, GeneratorParams);
            // Short-circuits: compilation runs only after a successful preparation, and files are
            // written only after a successful compilation.
            Result = Result && DoCompilationProcess(arg, ParseStream) && WriteProgramFiles(arg, CodeFileName, ParseStream);
            return arg;
        }

        /// <summary>
        /// Writes the three output files next to CodeFileName and returns true only if no errors
        /// have been reported.
        /// </summary>
        public bool WriteProgramFiles(ParserArguments arg, string CodeFileName, string SourceText)
        {
            VMCodeGenerator gen = new VMCodeGenerator(arg.GeneratorFlags);
            // the generator lays out only what the tasks reach: drop programs no task calls, then unused types until none is left
            bool dropped;
            // Repeats until a pass drops nothing, because removing one item can leave others
            // unused; a failed pass aborts writing.
            do if (!RemoveUnusedTypes(arg, out dropped)) return false; while (dropped);
            if (!gen.BeginGenerateCode(arg))
                return false;
            // The binary image is saved before the debug file, which gets CodeFileName as an
            // argument.
            gen.SaveCodeMemBlockToBinFile(CodeFileName);
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst);
            doc.AppendChild(root);
            // Uppercase hex MD5 of the UTF-8 source, without dashes; a null source is hashed as an
            // empty string.
            string md5 = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(SourceText ?? ""))).Replace("-", "");
            gen.GenerateDebugFile(doc, root, arg, CodeFileName, md5, DebugContents.dcInhibitNone);
            // The debug file takes CodeFileName's name with the extension changed to .dcp.
            doc.Save(Path.ChangeExtension(CodeFileName, ".dcp"));
            // The listing is rendered with the compiler's pointer width and the ARM32 setting.
            File.WriteAllText(Path.ChangeExtension(CodeFileName, ".vmasm"),
                gen.GlobalCodeInstr.ProduceClearVMASMCodeEx((int)arg.CompilerWidth, DebugContents.dcInhibitNone, arg.UseARM32modeModifications));
            // Errors reported while writing also make the result false, even though the files
            // already exist.
            return !arg.Errors.HasErrors();
        }
        #endregion

        public partial class ParserArguments
        {
            /// <summary>
            /// Variables of the POU named in CurrentCodeText: its own ones, or its VAR_EXTERNAL ones.
            /// </summary>
            private IEnumerable<SCPDev_VarInfo> GetPOUVarCtxInfo(string CurrentCodeText, bool External)
            {
                // Lazy iterator: nothing is looked up until the caller enumerates.
                int i;
                // Takes the name after the first PROGRAM, FUNCTION_BLOCK or FUNCTION keyword:
                // "FUNCTION_BLOCK Motor" gives "Motor". "END_FUNCTION" does not match, because "_"
                // leaves no word boundary.
                Match m = Regex.Match(CurrentCodeText ?? "", @"\b(?:PROGRAM|FUNCTION_BLOCK|FUNCTION)\s+(\w+)", RegexOptions.IgnoreCase);
                STIdentifier pou = m.Success && GlobalRoot != null ? GlobalRoot.QueryGlobalNameType(m.Groups[1].Value, out i,
                    STTypeCat.tcProgram, STTypeCat.tcFunctionBlock, STTypeCat.tcUserFunction) : null;
                // A name resolving to an STFunNames uses its first user function.
                if (pou is STFunNames)
                    pou = (pou as STFunNames).ReturnFirstUserFunction();
                // No matching POU, or no member list, yields nothing.
                if (pou == null || pou.Members == null)
                    yield break;
                foreach (STIdentifier id in pou.Members)
                {
                    STVariable v = id as STVariable;
                    // External true lists only the VAR_EXTERNAL shadows; false lists only the
                    // POU's own variables.
                    if (v != null && CPD_Objs.HasBitSet(v.VarVisibility, STVariable.vvGlobalShadow) == External)
                    {
                        SCPDev_VarInfo vi = new SCPDev_VarInfo();
                        UpdatePelleRaInfoForVariable(ref vi, v);
                        yield return vi;
                    }
                }
            }
        }
    }
}
