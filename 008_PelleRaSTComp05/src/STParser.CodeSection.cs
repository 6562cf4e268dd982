/*
 * Translates one code section of a token list into VM instructions appended to StoreResult,
 * handling one statement or directive per turn of a loop that dispatches on token type. IF, WHILE,
 * REPEAT and FOR parse their bodies by calling ParseCodeSection again with their closing keywords,
 * and that call returns as soon as it meets one, leaving the cursor on it. CASE is not recursive:
 * its state lives on arg.CaseItems across turns of the same loop, with immediate constants opening
 * branches. arg also carries the ExitLabels stack read by EXIT, the ElseMatchingContext stack that
 * assigns ELSE to IF or CASE, and the error scope pushed on entry.
 */
namespace PelleRa.STComp05 {
    using System;
    using System.Text;
    using System.Collections.Generic;

    /// <summary>
    /// Ten plik zawiera typy danych i metody do parsowania kodu obiektu funkcjonalnego.
    /// Zbud. obiektu funk. odb. si w 2 etapach: preparsowanie i parsowanie wwaciwe.
    /// W trakcie preparsowania analizuje si interfejs i spisuje w pamici.
    /// Parsowanie suy do zbud sekcji kodu i wykonuje zbud. lokalnych.
    /// 
    /// modified on 20.01.2016
    /// modified on 01.02.2016
    /// modified on 02.08.2016
    /// </summary>
	public partial class STParser {
        /// <summary>
        /// Parses statements from the current position of InputTokens until a keyword listed in
        /// EndingKeywords or the end of the list. On an ending keyword it returns true with the
        /// cursor still on that keyword, so a caller such as the IF branch can see whether END_IF,
        /// ELSE or ELSIF stopped the body. At the end of the list the result is the negation of
        /// PopErrorFlag. Most failures return the value of the Errors report call at once, and
        /// instructions emitted before that point stay in StoreResult.
        /// </summary>
        public virtual bool ParseCodeSection(STIdentifier MasterID, TokenList InputTokens, VMInstrList StoreResult, ParserArguments arg, params string[] EndingKeywords) {
            // Opens the error scope that PopErrorFlag on the last line closes; errors reported
            // here without returning, such as a missing ';' after an assignment, are left for that
            // call to weigh in the final result.
            arg.Errors.PushErrorFlag();
            // NxtFlag is true while the cursor stands on a token. An empty list skips the loop and
            // goes straight to PopErrorFlag. Branches that finish a statement refresh it from
            // NextTo, so a false value there ends the loop normally.
            bool NxtFlag = InputTokens.Lista.Count > 0;
            // PreViolatedVar and PreViolatedCode hold a pending '@name' prefix: the variable to
            // resync and the source line of the prefix. They stay set across turns until the next
            // assignment consumes them and resets them to null and -1.
            STVariable PreViolatedVar = null;
            int PreViolatedCode = -1;

            // With bit 1 of OtherFlags set, a failed #vmasm translation or a failed assignment is
            // only reported and parsing goes on with the next statement; without it both end the
            // section with false.
            bool SkipViolation = CPD_Objs.HasBitSet(arg.OtherFlags, 1);

            // Each turn handles one statement, directive, case label or delimiter. Branches move
            // the cursor themselves; most end with NextTo so the next turn starts on a fresh
            // token, while RETURN, EXIT and CASE use continue because they have already advanced.
            while (NxtFlag) {
                // tmpToken is the first token of the statement. WHILE and REPEAT replace it with a
                // copy carrying their exit label, and FOR copies it for its own exit entry, so
                // hints about a missing end keyword can point at the loop's line.
                BasicToken tmpToken = InputTokens.it;
                switch (tmpToken.Typ) {
                    // tylko dyrektywy, sowa kluczowe
                    case STTokenType.ttDirective:
                        // Directive tokens carry their whole text, wrapper included, so each
                        // directive branch strips the wrapper by length before using the content.
                        if (CheckIsDirective(InputTokens.it, Language.fDyrektywaVMASM, true)) { // #vmasm{ content }
                            StringBuilder Vmasm = new StringBuilder(InputTokens.it.Tekst);
                            // The first Language.fDyrektywaVMASM.Length + 3 characters and the
                            // last 2 are removed. For a directive name of 5 characters, '#vmasm{
                            // MOV }' loses '#vmasm{ ' here and ' }' on the next line, leaving
                            // 'MOV'. The #ns, #il, #error, #warning and #hint branches strip in
                            // the same way.
                            Vmasm.Remove(0, Language.fDyrektywaVMASM.Length + 3);
                            Vmasm.Remove(Vmasm.Length - 2, 2);

                            // The translated instructions go straight into StoreResult; arg.Errors
                            // is passed in for the translator's own reports, and E149 is added on
                            // top when it fails.
                            if (!STLangHelper.TranslateVMASM(StoreResult, Vmasm.ToString(), arg.Errors, InputTokens.it.LiniaKodu, MasterID)) {
                                arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E149);
                                if (!SkipViolation) {
                                    return false;
                                }
                            }
                        } else if (CheckIsDirective(InputTokens.it, Language.fDyrektywaNS, true)) { // #ns{ namespace }
                            // The namespace text is stripped like #vmasm and trimmed of spaces;
                            // this branch reads the directive and the token after it from
                            // arg.Tokens.
                            String Ns = arg.Tokens.it.Tekst.Remove(0, Language.fDyrektywaNS.Length + 3);
                            Ns = Ns.Remove(Ns.Length - 2, 2);
                            Ns = Ns.Trim();

                            // GetSafeListItem looks one place past the directive at nit + 1. At
                            // the end of the list it gives null, which is reported as an
                            // unexpected end while the branch still falls through to the NextTo
                            // after the directive branches.
                            BasicToken Call = arg.Tokens.GetSafeListItem(arg.Tokens.nit +1);
                            if (Call != null) {
                                if (Call.Typ != STTokenType.ttIdentifier) {
                                    arg.Errors.ReportWarning(Call.LiniaKodu, Messages.Parser_W038);
                                } else {
                                    // Only the text of the following identifier changes: namespace
                                    // 'Lib' turns 'Foo' into 'Lib.Foo', so the statement parsed
                                    // next resolves the qualified name. A following token that is
                                    // not an identifier only raises warning W038. No instruction
                                    // is emitted for the directive itself.
                                    Call.Tekst = string.Format("{0}.{1}", Ns, Call.Tekst);
                                }
                            } else {
                                arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                            }
                        } else if (CheckIsDirective(InputTokens.it, Language.fDyrektywaIL, true)) { // #il{ code }
                            // The IL parser context is created on first use and kept on arg, so
                            // every later #il directive in the same parse reuses it.
                            if (arg.ILContext == null) {
                                arg.ILContext = new ILParserContext();
                            }
                            // The IL content is stripped with the same length + 3 and 2-character
                            // rule as the other directives.
                            StringBuilder ILStm = new StringBuilder(InputTokens.it.Tekst);
                            ILStm.Remove(0, Language.fDyrektywaIL.Length+3);
                            ILStm.Remove(ILStm.Length - 2, 2);
                            STTokenizer Token = new STTokenizer(arg.TokenizerFlags);

                            // The IL text is tokenized separately, starting at the directive's
                            // line number so errors inside the block point at the source line of
                            // the directive.
                            TokenList ILTokens = Token.TokenizeILStream(ILStm.ToString().ToCharArray(), InputTokens.it.LiniaKodu);
                            // PrepareILTokensBeforeParsing must succeed before the IL tokens are
                            // parsed; its failure ends the section with E14A.
                            if (!PrepareILTokensBeforeParsing(ILTokens, arg.Errors)) {
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E14A);
                            }
                            // The IL tokens are parsed into the same StoreResult with an empty
                            // EndingKeywords array, so that section runs to the end of the IL
                            // tokens; a failure ends this section with E14B.
                            if (!ParseILCodeSection(MasterID, ILTokens, StoreResult, arg, new string[]{})) {
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E14B);
                            }
                        } else if (CheckIsDirective(InputTokens.it, Language.fDyrektywaSysProcCall, false)) { // #sPrCall{ identifier }
                            // #sPrCall is followed by a call expression such as 'Name(a, 5);'.
                            // NextTo moves onto its first token; a directive at the very end of
                            // the list is reported as an unexpected end further down.
                            NxtFlag = InputTokens.NextTo();
                            if (NxtFlag) {
                                // CallArg takes the listed settings from arg and shares
                                // InputTokens itself, so ParseExpression below advances the main
                                // cursor past the whole call expression.
                                ParserArguments CallArg = new ParserArguments();
                                CallArg.TokenizerFlags = arg.TokenizerFlags;
                                CallArg.OtherFlags = arg.OtherFlags; 
                                CallArg.CompilerWidth = arg.CompilerWidth;
                                CallArg.CurrentPrefix = arg.CurrentPrefix;
                                CallArg.SourceInfo = arg.SourceInfo;
                                CallArg.GeneratorFlags = arg.GeneratorFlags;
                                CallArg.Tokens = InputTokens;

                                int ErrorCode;
                                // ParseExpression returns the tokens of the expression as a
                                // separate list. Its ErrorCode maps 1 to an unexpected end, 2 to
                                // unmatched brackets, 3 to E14E and any other non-zero value to
                                // E14F; the assignment branch uses the same mapping.
                                TokenList NameTokens = ParseExpression(CallArg, out ErrorCode);
                                switch (ErrorCode) {
                                    case 0:
                                        // AdjustToZeroItem rewinds NameTokens to its first token
                                        // so the procedure name can be read; a false result is
                                        // reported as E14D.
                                        if (!NameTokens.AdjustToZeroItem())
                                            return arg.Errors.ReportError(CallArg.Tokens.it.LiniaKodu, Messages.Parser_E14D);

                                        // After the expression the shared cursor must stand on a
                                        // ';' delimiter, otherwise E257. The NextTo after the
                                        // directive branches then moves past it.
                                        if ((InputTokens.it.Typ != STTokenType.ttDelimiter) || !InputTokens.it.Tekst.Equals(";", StringComparison.OrdinalIgnoreCase)) {
                                            return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E257);
                                        }
                                        break;
                                    case 1:     return arg.Errors.ReportStandardError(CallArg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                    case 2:     return arg.Errors.ReportStandardError(CallArg.Tokens.it.LiniaKodu, STStandardErrors.seUnmatchedBrackets);
                                    case 3:     return arg.Errors.ReportError(CallArg.Tokens.it.LiniaKodu, Messages.Parser_E14E);
                                    default:    return arg.Errors.ReportError(CallArg.Tokens.it.LiniaKodu, Messages.Parser_E14F);
                                }

                                // The first token of the expression must be the procedure name;
                                // anything else, such as a literal, gives E07E with that token's
                                // text.
                                if (NameTokens.it.Typ == STTokenType.ttIdentifier) {
                                    string NameToCall = NameTokens.it.Tekst;
                                    ErrorCode = 0;
                                    // MatchGlobalNameType returns the global entries with this
                                    // name in the tcSysProc category, so overloaded system
                                    // procedures arrive as several candidates. They are filtered
                                    // below first by argument count and types, then by parameter
                                    // visibility bits.
                                    STIdentifier[] CalledID = arg.GlobalRoot.MatchGlobalNameType(arg.GlobalRoot.Lista, NameToCall, ref ErrorCode, STTypeCat.tcSysProc);
                                    // These three lists run in parallel: index k holds the token,
                                    // the type and the variable of the k-th argument, with a null
                                    // variable marking an immediate constant.
                                    List<BasicToken> ProcCallParam = new List<BasicToken>();
                                    List<STAbstractType> ProcCallParamType = new List<STAbstractType>();
                                    List<STVariable> ProcCallVarParam = new List<STVariable>();

                                    // NextTo with a type and text must land on '(' directly after
                                    // the name; a name without parentheses gives E258. The next
                                    // NextTo moves onto the first argument or onto ')'.
                                    if (NameTokens.NextTo(STTokenType.ttDelimiter, "(")) {
                                        bool ParamFlg = NameTokens.NextTo();
                                        if (!ParamFlg) {return arg.Errors.ReportStandardError(NameTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);}

                                        // HandleParam alternates between expecting an argument
                                        // (true) and expecting ',' or ')' (false). For 'Foo(a, 5)'
                                        // the loop reads a, then ',' turns it back to true, then
                                        // 5, then ')' ends the loop with two arguments.
                                        bool HandleParam = true;
                                        while (ParamFlg) {
                                            // A ')' ends scanning in either state, so 'Foo()'
                                            // yields no arguments and only parameterless
                                            // candidates can match.
                                            if (NameTokens.it.Tekst.Equals(")")) {
                                                ParamFlg = false;
                                            } else if (HandleParam) {
                                                switch (NameTokens.it.Typ) {
                                                    case STTokenType.ttIdentifier:
                                                        // An identifier argument is looked up among
                                                        // MasterID's own names first and then through
                                                        // BrowseIdent; a BrowseIdent error code above 3 is
                                                        // rejected with E185 even when an identifier came
                                                        // back.
                                                        STIdentifier Var = MasterID.GetIdentifierByName(NameTokens.it.Tekst);
                                                        if (Var == null) {
                                                            Var = MasterID.BrowseIdent(NameTokens.it.Tekst, arg.GlobalRoot, out ErrorCode);
                                                            if ((Var == null) || (ErrorCode > 3)) {
                                                                return arg.Errors.ReportError(NameTokens.it.LiniaKodu, string.Format(Messages.Parser_E185, NameTokens.it.Tekst, ErrorCode));
                                                            }
                                                        }

                                                        // Only variables are accepted as arguments; a name
                                                        // of any other category gives E186.
                                                        if (Var.TypeCat != STTypeCat.tcVariable) {
                                                            return arg.Errors.ReportError(NameTokens.it.LiniaKodu, string.Format(Messages.Parser_E186, NameTokens.it.Tekst));
                                                        }

                                                        ProcCallVarParam.Add(Var as STVariable);
                                                        ProcCallParam.Add(NameTokens.it);
                                                        // The argument type recorded is the VarType of the
                                                        // variable just added, read back from the last list
                                                        // entry.
                                                        ProcCallParamType.Add(ProcCallVarParam[ProcCallVarParam.Count - 1].VarType);
                                                        HandleParam = false;
                                                        break;
                                                    case STTokenType.ttImmConstant:
                                                        // An immediate constant is typed by looking up its
                                                        // BuildInTypeName among global type names. Error
                                                        // code 0 with a result is used as is, 1 and 2 have
                                                        // their own messages, 3 goes through the short-name
                                                        // mapping below, and any other code cannot be
                                                        // resolved.
                                                        STAbstractType ImmType = arg.GlobalRoot.QueryGlobalNameType(NameTokens.it.BuildInTypeName, out ErrorCode, STTypeCat.tcVarType) as STAbstractType;
                                                        switch (ErrorCode) {
                                                            case 0: if (ImmType == null) {
                                                                    return arg.Errors.ReportStandardError(NameTokens.it.LiniaKodu, STStandardErrors.seCantResolveSymbol, NameTokens.it.BuildInTypeName);
                                                                    } break;
                                                            case 1:  return arg.Errors.ReportError(NameTokens.it.LiniaKodu, Messages.Parser_E181);
                                                            case 2:  return arg.Errors.ReportError(NameTokens.it.LiniaKodu, string.Format(Messages.Parser_E182, NameTokens.it.BuildInTypeName));
                                                            // Error code 3 is retried with a longer type name
                                                            // for the short literal prefixes T, D, DT and TOD,
                                                            // e.g. 'TOD' becomes 'TIME_OF_DAY'. The resolved
                                                            // type's PNazwa is written back into the token so
                                                            // later encoding sees that name.
                                                            case 3:
                                                                string TypeCnv;
                                                                // The prefix is upper-cased with the current
                                                                // culture, so 'tod' and 'TOD' map alike; any other
                                                                // prefix leaves TypeCnv null and is reported as
                                                                // unresolved.
                                                                switch (NameTokens.it.BuildInTypeName.ToUpper(System.Globalization.CultureInfo.CurrentCulture)) {
                                                                    case "T":    TypeCnv = "TIME"; break;
                                                                    case "D":    TypeCnv = "DATE"; break;
                                                                    case "DT":   TypeCnv = "DATE_AND_TIME"; break;
                                                                    case "TOD":  TypeCnv = "TIME_OF_DAY"; break;
                                                                    default: TypeCnv = null; break;
                                                                }
                                                                if (string.IsNullOrEmpty(TypeCnv)) {
                                                                    return arg.Errors.ReportStandardError(NameTokens.it.LiniaKodu, STStandardErrors.seCantResolveSymbol, NameTokens.it.BuildInTypeName);
                                                                }

                                                                ImmType = arg.GlobalRoot.QueryGlobalNameType(TypeCnv, out ErrorCode, STTypeCat.tcVarType) as STAbstractType;
                                                                if (ImmType != null) {
                                                                    NameTokens.it.BuildInTypeName = ImmType.PNazwa;
                                                                } else {
                                                                    return arg.Errors.ReportStandardError(NameTokens.it.LiniaKodu, STStandardErrors.seCantResolveSymbol, NameTokens.it.BuildInTypeName);
                                                                }
                                                                break;
                                                            default:
                                                                return arg.Errors.ReportStandardError(NameTokens.it.LiniaKodu, STStandardErrors.seCantResolveSymbol, NameTokens.it.BuildInTypeName);
                                                        }

                                                        ProcCallParam.Add(NameTokens.it);
                                                        ProcCallParamType.Add(ImmType);
                                                        // A null variable entry marks this argument as an
                                                        // immediate; the visibility checks and the signature
                                                        // text below test for that null.
                                                        ProcCallVarParam.Add(null);
                                                        HandleParam = false;
                                                        break;
                                                    default: return arg.Errors.ReportError(NameTokens.it.LiniaKodu, Messages.Parser_E259);
                                                }

                                                // After an argument the cursor must advance to ','
                                                // or ')'; running out of tokens here is an
                                                // unexpected end.
                                                if (!NameTokens.NextTo()) {return arg.Errors.ReportStandardError(NameTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);}
                                            } else {
                                                // In the separator state only ',' is accepted, since
                                                // ')' was already handled above; anything else gives
                                                // E25A.
                                                if ((NameTokens.it.Typ == STTokenType.ttDelimiter) && NameTokens.it.Tekst.Equals(",")) {
                                                    HandleParam = true;
                                                } else {
                                                    return arg.Errors.ReportError(NameTokens.it.LiniaKodu, Messages.Parser_E25A);
                                                }

                                                if (!NameTokens.NextTo()) {return arg.Errors.ReportStandardError(NameTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);}
                                            }
                                        }

                                        // Find in list candidates for call if function
                                        int j = 0;
                                        // ScanError is set true only for a candidate that passes
                                        // the count and type checks, and only such candidates are
                                        // added to MatchProcCall.
                                        bool ScanError = false;
                                        List<STVMSysProc> MatchProcCall = new List<STVMSysProc>();
                                        // First filter: a candidate is kept only when it is an
                                        // STVMSysProc with exactly as many parameters as there are
                                        // arguments and every parameter type passes
                                        // SubCompareTypes against the argument type. With no
                                        // arguments the inner loop does not run, ParamMatch stays
                                        // true and every parameterless candidate is kept.
                                        for (; j < CalledID.Length; j++) {
                                            STVMSysProc CalledSysID = CalledID[j] as STVMSysProc;
                                            ScanError = false;
                                            if (CalledSysID != null) {
                                                int i = 0;
                                                int PosCallParam = 0;
                                                bool ParamMatch = true;
                                                if (CalledSysID.GetParametersCount() == ProcCallVarParam.Count) {
                                                    // The loop stops at the first parameter whose type
                                                    // check fails, because ParamMatch turning false ends
                                                    // the loop condition.
                                                    for (; (i < CalledSysID.GetParametersCount()) && (PosCallParam < ProcCallVarParam.Count) && (ParamMatch != false); i++, PosCallParam++) {
                                                        STVariable CalledSysIDParam;
                                                        STAbstractType ProcTypeParam;
                                                        STVariable CallParam;
                                                        STAbstractType CallTypeParam;

                                                        if (i < CalledSysID.GetParametersCount()) {
                                                            CalledSysIDParam = CalledSysID.GetParameter(i);
                                                            ProcTypeParam = CalledSysIDParam.VarType;
                                                        } else {
                                                            CalledSysIDParam = CalledSysID.GetParameter(CalledSysID.GetParametersCount() - 1);
                                                            ProcTypeParam = CalledSysIDParam.VarType;
                                                        }

                                                        if (PosCallParam < ProcCallVarParam.Count) {
                                                            CallParam = ProcCallVarParam[PosCallParam];
                                                            CallTypeParam = ProcCallParamType[PosCallParam];
                                                        } else {
                                                            CallParam = ProcCallVarParam[ProcCallVarParam.Count - 1];
                                                            CallTypeParam = ProcCallParamType[ProcCallParamType.Count - 1];
                                                        }

                                                        // The declared parameter type is passed first and
                                                        // the argument's type second.
                                                        ParamMatch = arg.GlobalRoot.SubCompareTypes(ProcTypeParam, CallTypeParam);
                                                    }

                                                    if (ParamMatch) {
                                                        ScanError = true;
                                                    }
                                                }

                                                if (ScanError) {
                                                    MatchProcCall.Add(CalledSysID);
                                                }
                                            }
                                        }

                                        // Second filter: each kept candidate gets an instruction
                                        // built from its parameter visibility bits. A candidate
                                        // ruled out is removed and i stays put, since RemoveAt
                                        // shifts the next candidate into place; a surviving
                                        // candidate's instruction is appended to StoreResult at
                                        // once.
                                        if (MatchProcCall.Count > 0) {
                                            int i = 0;
                                            VMInstruction SysProcInstr;
                                            while (i < MatchProcCall.Count) {
                                                bool UnEnabled = false;
                                                // The instruction takes the procedure's PNazwa as
                                                // name, the procedure object as InstrExec, its
                                                // BuildInVMCode as code, and MasterID's source info
                                                // with the name token's line as location.
                                                SysProcInstr = new VMInstruction();
                                                SysProcInstr.InstrName = MatchProcCall[i].PNazwa;
                                                SysProcInstr.InstrExec = MatchProcCall[i];
                                                SysProcInstr.InstrCode = MatchProcCall[i].BuildInVMCode;
                                                SysProcInstr.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                                SysProcInstr.fSrcLineOffset = NameTokens.it.LiniaKodu;

                                                // Parameter index j2 also indexes the three argument
                                                // lists, which the first filter made valid by
                                                // requiring equal counts.
                                                for (int j2 = 0; j2 < MatchProcCall[i].GetParametersCount(); j2++) {
                                                    STVariable PrCalVarParam = MatchProcCall[i].GetParameter(j2);

                                                    // A parameter whose visibility has mask 0x2300 by
                                                    // HasBitSet rules the candidate out.
                                                    if (CPD_Objs.HasBitSet(PrCalVarParam.VarVisibility, 0x2300)) {
                                                        UnEnabled = true;
                                                    }

                                                    // A parameter with the optAllowForBitAccess bit
                                                    // takes an immediate argument, encoded into the
                                                    // operand's OperCode by CreateMemoryBytesForConstant
                                                    // with mode 0. A variable argument rules the
                                                    // candidate out, while an encoding failure ends the
                                                    // section with E25E naming value and type.
                                                    if (CPD_Objs.HasBitSet(PrCalVarParam.VarVisibility, optAllowForBitAccess)) {
                                                        if (ProcCallVarParam[j2] == null) {
                                                            KeyValPair ImmVal = new KeyValPair(ProcCallParam[j2].Tekst, ProcCallParamType[j2]);
                                                            VMOperand ImmValOp = new VMOperand("#", string.Empty, null, VMInstrType.itImmediateValue);
                                                            if (!CreateMemoryBytesForConstant(ImmVal, out ImmValOp.OperCode, 0, arg, NameTokens.it.LiniaKodu)) {
                                                                return arg.Errors.ReportError(NameTokens.it.LiniaKodu, string.Format(Messages.Parser_E25E, ImmVal.Value, ImmVal.TypeVal.PNazwa));
                                                            } else {
                                                                SysProcInstr.Operands.Add(ImmValOp);
                                                            }
                                                        } else {
                                                            UnEnabled = true;
                                                        }
                                                    }

                                                    // A parameter with the optAllowForVAR_GLOBALanywhere
                                                    // bit needs a variable argument that has the
                                                    // optEnable4ByteModeForArm bit; its operand uses the
                                                    // variable's plain Nazwa.
                                                    if (CPD_Objs.HasBitSet(PrCalVarParam.VarVisibility, optAllowForVAR_GLOBALanywhere)) { // ARR
                                                        if (ProcCallVarParam[j2] == null) {
                                                            UnEnabled = true;
                                                        } else {
                                                            if (!CPD_Objs.HasBitSet(ProcCallVarParam[j2].VarVisibility, optEnable4ByteModeForArm)) {
                                                                UnEnabled = true;
                                                            } else {
                                                                VMOperand ArrOp = new VMOperand(ProcCallVarParam[j2].Nazwa, null, ProcCallVarParam[j2], VMInstrType.itStandard);
                                                                SysProcInstr.Operands.Add(ArrOp);
                                                            }
                                                        }
                                                    } else if (CPD_Objs.HasBitSet(PrCalVarParam.VarVisibility, optIgnoreMissingNamesInFBCall)) { // ARRC
                                                        if (ProcCallVarParam[j2] == null) {
                                                            UnEnabled = true;
                                                        } else {
                                                            if (CPD_Objs.HasBitSet(ProcCallVarParam[j2].VarVisibility, optEnable4ByteModeForArm)) {
                                                                UnEnabled = true;
                                                            } else {
                                                                VMOperand ArrOp = new VMOperand(ProcCallVarParam[j2].RNazwa(MasterID.PNazwa), null, ProcCallVarParam[j2], VMInstrType.itStandard);
                                                                SysProcInstr.Operands.Add(ArrOp);
                                                            }
                                                        }
                                                    }
                                                }

                                                if (UnEnabled) {
                                                    MatchProcCall.RemoveAt(i);
                                                } else {
                                                    i++;
                                                    StoreResult.AddInstr(SysProcInstr);
                                                }
                                            }
                                        }

                                        // Exactly one candidate must survive. Otherwise a
                                        // signature is built for the message: for 'Foo(x, 5)' with
                                        // x an INT variable lacking the optEnable4ByteModeForArm
                                        // bit the text is 'Foo(:rdlabel.INT, :imm.)', taking INT
                                        // as the type's PNazwa.
                                        if ((MatchProcCall.Count > 1) || (MatchProcCall.Count == 0)) {
                                            StringBuilder Proc = new StringBuilder();
                                            Proc.AppendFormat("{0}(", NameToCall);
                                            for (int i1=0; i1 < ProcCallParamType.Count; i1++) {
                                                STVariable Val = ProcCallVarParam[i1];

                                                if (Val == null) {
                                                    // Immediates show only ':imm.' with no type;
                                                    // variables show ':gdlabel.' or ':rdlabel.' by the
                                                    // optEnable4ByteModeForArm bit, followed by the
                                                    // type's PNazwa.
                                                    Proc.Append(":imm.");
                                                } else {
                                                    if (CPD_Objs.HasBitSet(Val.VarVisibility, optEnable4ByteModeForArm)) {
                                                        Proc.Append(":gdlabel.");
                                                    } else {
                                                        Proc.Append(":rdlabel.");
                                                    }

                                                    Proc.Append(ProcCallParamType[i1].PNazwa);
                                                }

                                                if (i1 != (ProcCallParamType.Count - 1)) {
                                                    Proc.Append(", ");
                                                }
                                            }

                                            Proc.Append(")");

                                            // More than one survivor gives E25D, none gives E25C,
                                            // both with the signature built above.
                                            if (MatchProcCall.Count > 1) {
                                                return arg.Errors.ReportError(NameTokens.it.LiniaKodu, string.Format(Messages.Parser_E25D, Proc.ToString()));
                                            } else {
                                                return arg.Errors.ReportError(NameTokens.it.LiniaKodu, string.Format(Messages.Parser_E25C, Proc.ToString()));
                                            }

                                        }
                                    } else {
                                        return arg.Errors.ReportError(NameTokens.it.LiniaKodu, Messages.Parser_E258);
                                    }
                                } else {
                                    return arg.Errors.ReportError(NameTokens.it.LiniaKodu, string.Format(Messages.Parser_E07E, NameTokens.it.Tekst));
                                }
                            } else {
                                return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                            }
                        } else {
                            // #error ends the section with its inner text, cut by Substring with
                            // the same length + 3 and 2-character trimming; #warning and #hint
                            // only report their text and parsing continues.
                            if (CheckIsDirective(InputTokens.it, Language.fDyrektywaError, IGNORE_CASE)) {
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E28D, InputTokens.it.Tekst.Substring(Language.fDyrektywaError.Length+3, InputTokens.it.Tekst.Length - (Language.fDyrektywaError.Length+3)-2 )));
                            } else if (CheckIsDirective(InputTokens.it, Language.fDyrektywaWarning, IGNORE_CASE)) {
                                arg.Errors.ReportWarning(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_W094, InputTokens.it.Tekst.Substring(Language.fDyrektywaWarning.Length+3, InputTokens.it.Tekst.Length - (Language.fDyrektywaWarning.Length+3)-2 )));
                            } else if (CheckIsDirective(InputTokens.it, Language.fDyrektywaHint, IGNORE_CASE)) {
                                arg.Errors.ReportHint(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_H00B, InputTokens.it.Tekst.Substring(Language.fDyrektywaHint.Length+3, InputTokens.it.Tekst.Length - (Language.fDyrektywaHint.Length+3)-2 ))); 
                            } else {
                                // An unknown directive is reported as warning W024 with its full
                                // text and skipped.
                                arg.Errors.ReportWarning(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_W024, InputTokens.it.Tekst));
                            }
                        }

                        // Moves past the directive, or for #sPrCall past the ';' that ends the
                        // call.
                        NxtFlag = InputTokens.NextTo();
                        break;
                    case STTokenType.ttIdentifier: // ident
                        {
                            int iErrorType = 0;
                            // LineStart marks the start of the statement in StoreResult before any
                            // of its code; its mode is filled in later, scimStartLine for an
                            // assignment or scimFunCall for a block call.
                            VMInstruction LineStart = StoreResult.AddBeginSourceCodeInfo(tmpToken, arg.SourceInfo);
                            // EarlyBind shares InputTokens, so ParseIdentifierLValue consumes the
                            // left-hand identifier and leaves the cursor on the token after it.
                            ParserArguments EarlyBind = new ParserArguments();
                            EarlyBind.OtherFlags = arg.OtherFlags;
                            EarlyBind.TokenizerFlags = arg.TokenizerFlags;
                            EarlyBind.CurrentPrefix = arg.CurrentPrefix;
                            EarlyBind.SourceInfo = arg.SourceInfo;
                            EarlyBind.Tokens = InputTokens;
                            EarlyBind.Errors = arg.Errors;
                            EarlyBind.CompilerWidth = arg.CompilerWidth;
                            EarlyBind.GeneratorFlags = arg.GeneratorFlags;
                            
                            // ExpTree describes the left-hand side; it becomes the assignment
                            // target for ':=' or the block instance to call for '('.
                            ExpressionNode ExpTree = ParseIdentifierLValue(MasterID, EarlyBind, out iErrorType);



                            switch (iErrorType) {
                                case 1: return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E269);
                                case 2: return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E268);
                                case 3: return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E267);
                                case 4: return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E26A);
                                default:
                                    // For other codes, a value whose low 16 bits are all set is
                                    // reported as E26B with the value shifted right by
                                    // optEnableAlignOfLocalVariables; anything else is shown raw
                                    // with E26C.
                                    if ((iErrorType & 0xFFFF) == 0xffff) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E26B, ((uint) iErrorType >> optEnableAlignOfLocalVariables)));
                                    } else {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E26C, iErrorType));
                                    }
                                case 0: // OK, OK
                                    // The token after the identifier decides the statement kind;
                                    // only ':=' and '(' are accepted.
                                    switch (InputTokens.it.Tekst) {
                                        case ":=":
                                            StoreResult.FillBeginSourceCodeInfo(LineStart, (int)STCompilerSourceCodeInfoMode.scimStartLine);
                                            if (!InputTokens.NextTo()) {
                                                return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                            }
                                            // VarAssig shares InputTokens and carries Errors and
                                            // GlobalRoot; ParseExpression collects the right-hand
                                            // side and leaves the cursor on the token after it,
                                            // which is checked for ';' below.
                                            ParserArguments VarAssig = new ParserArguments();
                                            VarAssig.OtherFlags = arg.OtherFlags;
                                            VarAssig.TokenizerFlags = arg.TokenizerFlags;
                                            VarAssig.Tokens = InputTokens;
                                            VarAssig.Errors = arg.Errors;
                                            VarAssig.CompilerWidth = arg.CompilerWidth;
                                            VarAssig.SourceInfo = arg.SourceInfo;
                                            VarAssig.GlobalRoot = arg.GlobalRoot;
                                            VarAssig.GeneratorFlags = arg.GeneratorFlags;
                                            int ErrorParse;
                                            TokenList AssignTokens = ParseExpression(VarAssig, out ErrorParse);
                                            switch (ErrorParse) {
                                                case 0:
                                                    if (!AssignTokens.AdjustToZeroItem())
                                                        return arg.Errors.ReportError(VarAssig.Tokens.it.LiniaKodu, Messages.Parser_E14D);
                                                    break;
                                                case 1:     return arg.Errors.ReportStandardError(VarAssig.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                                case 2:     return arg.Errors.ReportStandardError(VarAssig.Tokens.it.LiniaKodu, STStandardErrors.seUnmatchedBrackets);
                                                case 3:     return arg.Errors.ReportError(VarAssig.Tokens.it.LiniaKodu, Messages.Parser_E14E);
                                                default:    return arg.Errors.ReportError(VarAssig.Tokens.it.LiniaKodu, Messages.Parser_E14F);
                                            }

                                            ExpressionNode ExpTreeAssignRValue;
                                            // CreateExpressionTree turns the collected right-hand
                                            // tokens into a tree in MasterID's scope;
                                            // ParseCodeAssignment then emits the store of that
                                            // tree into the target ExpTree.
                                            if (!CreateExpressionTree(MasterID, AssignTokens, arg, out ExpTreeAssignRValue)) {
                                                return arg.Errors.ReportError(AssignTokens.it.LiniaKodu, Messages.Parser_E0F6);
                                            }

                                            if (!ParseCodeAssignment(ExpTree, StoreResult, MasterID, arg, ExpTreeAssignRValue, true)) {
                                                arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E153);
                                                if (!SkipViolation) {
                                                    return false;
                                                }
                                            }

                                            // A pending '@' prefix is honoured only here, after
                                            // the assignment's code: '@g := 1;' emits the store to
                                            // g and then SyncVariableWithGlobal for g, after which
                                            // the pending state is cleared so later assignments do
                                            // not sync again.
                                            if (PreViolatedVar != null) {
                                                if (!SyncVariableWithGlobal(PreViolatedVar, StoreResult, MasterID, true, arg, PreViolatedCode)) {
                                                    return arg.Errors.ReportError(PreViolatedCode, string.Format(Messages.Parser_E154, PreViolatedVar.PNazwa));
                                                }

                                                PreViolatedVar = null;
                                                PreViolatedCode = -1;
                                            }

                                            // The end marker is placed on the current token and
                                            // AddSourceText attaches the source between the two
                                            // markers.
                                            VMInstruction LineEnd = StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimEndLine, InputTokens.it, arg.SourceInfo);
                                            StoreResult.AddSourceText(LineStart, LineEnd, InputTokens);

                                            // A missing ';' is reported without stopping; the
                                            // NextTo after this switch still moves one token
                                            // forward.
                                            if (!InputTokens.it.Tekst.Equals(";", StringComparison.Ordinal)) {
                                                arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E252, InputTokens.it.Tekst));
                                            }

                                            break;
                                        case "(": // sprawd czy nie wywo?anie bloku
                                            STVariable w;

                                            StoreResult.FillBeginSourceCodeInfo(LineStart, (int)STCompilerSourceCodeInfoMode.scimFunCall);
                                            // GetIdentifierByTree resolves the whole left-hand
                                            // tree to the identifier being called; only a variable
                                            // whose type is a function block can be called as a
                                            // statement.
                                            STIdentifier FBName = GetIdentifierByTree(MasterID, ExpTree, arg, IGNORE_CTL_VAR_ON_DEF);
                                            if (FBName == null) {
                                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E14C, ExpTree.ToStringExpr()));
                                            } else if (FBName.TypeCat == STTypeCat.tcVariable) {
                                                w = FBName as STVariable;
                                                // A variable without a resolved type ends the
                                                // section with false and no message of its own.
                                                if (w.VarType == null) {return false;}
                                                if (w.VarType.TypeCat != STTypeCat.tcFunctionBlock) {
                                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E155, w.PNazwa, STUtils.STTypeCatToString(w.VarType.TypeCat)));
                                                }
                                                //   CALL FB INSTANCE(PAR_NAME := ExpParse, PAR_NAME2 := ExpParse)
                                                TokenList FunctionBlkCall = InputTokens.ExtractPartTo(out NxtFlag, ";");
                                                // ExtractPartTo copies the tokens of the argument
                                                // list up to ';' into FunctionBlkCall; NxtFlag is
                                                // false when no ';' follows, and the checks after
                                                // the call instruction expect InputTokens to stand
                                                // on that ';'.
                                                if (!NxtFlag) {
                                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E025);
                                                }

                                                // The variable's type must be an STFunctionBlock
                                                // object; E156 points at the line where w was
                                                // declared.
                                                STFunctionBlock FBModel = w.VarType as STFunctionBlock;
                                                if (FBModel == null) {
                                                    return arg.Errors.ReportError(w.fSrcLineOffset, string.Format(Messages.Parser_E156, w.VarTypeAsString));
                                                }

                                                // When the block type has the
                                                // optEnableAlignOfLocalVariables bit, each instance
                                                // gets that bit, and the first call that finds
                                                // optIncludeOldObjectMap unset on the instance sets
                                                // it and hands out the next instance number.
                                                if (CPD_Objs.HasBitSet(FBModel.fbFunBlkParams, optEnableAlignOfLocalVariables)) {
                                                    CPD_Objs.SetBitSet(ref w.PrivateInstanceFunctionBlockFlags, true, optEnableAlignOfLocalVariables);
                                                    if (!CPD_Objs.HasBitSet(w.PrivateInstanceFunctionBlockFlags, optIncludeOldObjectMap))
                                                    {
                                                        CPD_Objs.SetBitSet(ref w.PrivateInstanceFunctionBlockFlags, true, optIncludeOldObjectMap);
                                                        // wyznacz VAR_GLOBAL unikalne dla instacji enum
                                                        bool EnumWarn = false;
                                                        // Example: if InstanceEnumerator was 2, it becomes 3
                                                        // and every instance member whose counterpart in the
                                                        // type has vvFunctionReturnField receives ConstValue
                                                        // '3' and that bit; later calls on the same instance
                                                        // skip this block.
                                                        FBModel.InstanceEnumerator++;
                                                        for (int iVars = 0; iVars < FBModel.Members.Count; iVars++) {
                                                            STVariable EnmSS = FBModel.GetMember(iVars) as STVariable;
                                                            if ((EnmSS != null) && CPD_Objs.HasBitSet(EnmSS.VarVisibility, STVariable.vvFunctionReturnField)) {
                                                                EnumWarn = true;
                                                                // The instance member of the same name must exist,
                                                                // otherwise E234 names the member.
                                                                STVariable EnmS = w.QueryMemberName(EnmSS.Nazwa) as STVariable;
                                                                if (EnmS != null) {
                                                                	EnmS.ConstValue = Convert.ToString(FBModel.InstanceEnumerator);
                                                                	CPD_Objs.SetBitSet(ref EnmS.VarVisibility, true, STVariable.vvFunctionReturnField);
                                                                } else {
                                                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E234, EnmSS.PNazwa));
                                                                }
                                                            }
                                                        }

                                                        // The flag is set but no member carries bit vvFunctionReturnField,
                                                        // so a warning on the type is all that happens.
                                                        if (!EnumWarn) {
                                                            arg.Errors.ReportWarning(FBModel.fSrcLineOffset, string.Format(Messages.Parser_W078, FBModel.PNazwa));
                                                        }
                                                    }
                                                }

                                                // FunctionBlkCall is rewound before splitting;
                                                // SplitCallFBTokens yields one token list per
                                                // argument, each read below as a member name, an
                                                // operator and a value.
                                                FunctionBlkCall.AdjustToZeroItem();
                                                List<TokenList> FBMemParamsTok;
                                                if (!SplitCallFBTokens(FunctionBlkCall, out FBMemParamsTok, arg)) {
                                                    return arg.Errors.ReportError(FunctionBlkCall.it.LiniaKodu, Messages.Parser_E158);
                                                }

                                                // Bit 1 of the type's fbFunBlkParams selects the
                                                // first calling form, which also sets bit 1 on the
                                                // instance; all other types use the form in the else
                                                // branch.
                                                if (CPD_Objs.HasBitSet(FBModel.fbFunBlkParams, 1)) {
                                                    CPD_Objs.SetBitSet(ref w.PrivateInstanceFunctionBlockFlags, true, 1);
                                                    // In this form any parameter returned by
                                                    // GetParameterList(optShowUnusedVariables) rejects
                                                    // the call with E159.
                                                    List<STVariable> ListUnusedVar = FBModel.GetParameterList(optShowUnusedVariables);
                                                    if (ListUnusedVar.Count > 0) {
                                                        return arg.Errors.ReportError(FunctionBlkCall.it.LiniaKodu, string.Format(Messages.Parser_E159, FBModel.PNazwa));
                                                    }

                                                    // ListUnusedVar starts with the parameters from
                                                    // GetParameterList(optEnableAlignOfLocalVariables);
                                                    // each one given in the call is removed, and those
                                                    // left over are checked for defaults after the loop.
                                                    ListUnusedVar = FBModel.GetParameterList(optEnableAlignOfLocalVariables);
                                                    bool Prefetch = false;
                                                    // Bit 8 on the instance records that an earlier call
                                                    // already fixed the constant inputs: Prefetch is
                                                    // true from the second call on, and the first call
                                                    // sets the bit.
                                                    if (CPD_Objs.HasBitSet(w.PrivateInstanceFunctionBlockFlags, 8)) {
                                                        Prefetch = true;
                                                    } else {
                                                        CPD_Objs.SetBitSet(ref w.PrivateInstanceFunctionBlockFlags, true, 8); // valid fixed init flag
                                                    }

                                                    int i2 = 0;
                                                    // i2 advances only when an argument list is kept for
                                                    // the output pass; otherwise the list is removed and
                                                    // the same index already holds the next one.
                                                    while (i2 < FBMemParamsTok.Count) {
                                                        TokenList PrmTok = FBMemParamsTok[i2];
                                                        if (!PrmTok.AdjustToZeroItem()) {
                                                            return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E15B, w.PNazwa, FBModel.PNazwa));
                                                        }

                                                        if (PrmTok.it.Typ == STTokenType.ttIdentifier) {
                                                            STVariable PrmFBX = FBModel.QueryMemberName(PrmTok.it.Tekst) as STVariable;
                                                            if (PrmFBX == null) {
                                                                return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E15C, PrmTok.it.Tekst, FBModel.PNazwa));
                                                            }

                                                            // A member not in ListUnusedVar is accepted only
                                                            // with the optEnableAlignOfLocalVariables bit, and
                                                            // its list stays for the output pass; otherwise
                                                            // E15D. A parameter given twice lands here too,
                                                            // since its first use removed it from the list.
                                                            int FBVarParmPos = ListUnusedVar.IndexOf(PrmFBX);
                                                            if (FBVarParmPos == -1) {
                                                                if (!CPD_Objs.HasBitSet(PrmFBX.VarVisibility, optEnableAlignOfLocalVariables)) {
                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E15D, PrmTok.it.Tekst));
                                                                } else {
                                                                    i2++;
                                                                }
                                                            } else {
                                                                // The value goes to the instance's member of the
                                                                // same name, which must exist (E15E).
                                                                STVariable PrmFBP = w.QueryMemberName(PrmTok.it.Tekst) as STVariable;
                                                                if (PrmFBP == null) {
                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E15E, FBModel.PNazwa, w.PNazwa));
                                                                }

                                                                if (!PrmTok.NextTo()) {return arg.Errors.ReportStandardError(PrmTok.it.LiniaKodu, STStandardErrors.seUnexpEOF);}        
                                                                // Inputs must use ':='; any other operator gives
                                                                // E163.
                                                                if (PrmTok.it.Tekst.Equals(":=")) {
                                                                    if (!PrmTok.NextTo()) {return arg.Errors.ReportStandardError(PrmTok.it.LiniaKodu, STStandardErrors.seUnexpEOF);}        

                                                                    // An instance member with bit 4 is a constant input:
                                                                    // its value is evaluated at compile time into the
                                                                    // member's initialization instead of emitting code
                                                                    // at the call site.
                                                                    if (CPD_Objs.HasBitSet(PrmFBP.VarVisibility, 4)) {
                                                                        // ### BEGIN ### Fixed 02.08.2016
                                                                        TokenList OldInitTokens = null;
                                                                        string    OldConstVal = null;
                                                                        STAbstractType OldConstValType = null;
                                                                        // ### END ###
                                                                        if (Prefetch) {
                                                                            // ### BEGIN ### Fixed 02.08.2016
                                                                            OldInitTokens = PrmFBP.fInitTokens;
                                                                            // On a later call the values left by the first call
                                                                            // are saved and cleared, so SubEvalConstant below
                                                                            // works only from this call's argument.
                                                                            PrmFBP.fInitTokens = null;
                                                                            OldConstVal = PrmFBP.ConstValue;
                                                                            PrmFBP.ConstValue = null;
                                                                            OldConstValType = PrmFBP.VarType;
                                                                            // ### END ###
                                                                        }

                                                                        // The member's init tokens become everything after
                                                                        // ':=' in this argument, rewound to their first
                                                                        // token before evaluation.
                                                                        PrmFBP.fInitTokens = PrmTok.CloneSubTokens(PrmTok.nit, PrmTok.Lista.Count-1);
                                                                        PrmFBP.fInitTokens.AdjustToZeroItem();
                                                                        // SubEvalConstant computes the member's ConstValue
                                                                        // from those tokens, starting with an empty stack;
                                                                        // an argument it cannot evaluate gives E15F.
                                                                        if (!SubEvalConstant(PrmFBP, new Stack<STVariable>(), PrmFBP.ParentObject, arg)) {
                                                                            return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E15F, PrmFBP.PNazwa));
                                                                        }

                                                                        KeyValPair NewConst = new KeyValPair(PrmFBP.ConstValue, PrmFBP.VarType);
                                                                        // On later calls the old and new values are both
                                                                        // encoded with CreateMemoryBytesForConstant mode 1
                                                                        // and compared ordinally. Passing 'P := 5' on every
                                                                        // call keeps the first call's tokens and value;
                                                                        // passing 'P := 6' after 'P := 5' gives E23E with
                                                                        // both values. If either encoding fails, E23D.
                                                                        if (Prefetch) {
                                                                            KeyValPair OldConst = new KeyValPair(OldConstVal, OldConstValType);
                                                                            string Memo1, Memo2;
                                                                            if (CreateMemoryBytesForConstant(OldConst, out Memo1, 1, arg, PrmTok.it.LiniaKodu) && CreateMemoryBytesForConstant(NewConst, out Memo2, 1, arg, PrmTok.it.LiniaKodu)) {
                                                                                if (string.CompareOrdinal(Memo2, Memo1) == 0) {
                                                                                    PrmFBP.fInitTokens = OldInitTokens;
                                                                                    PrmFBP.ConstValue = OldConstVal;
                                                                                } else {
                                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E23E, PrmFBP.PNazwa, OldConstVal, PrmFBP.ConstValue));
                                                                                }
                                                                            } else {
                                                                                return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E23D);
                                                                            }
                                                                        } else {
                                                                            // On the first call the initialization code goes
                                                                            // into the member's own fInitCode list, created when
                                                                            // absent, not into StoreResult.
                                                                            if (PrmFBP.fInitCode == null) {
                                                                                PrmFBP.fInitCode = new VMInstrList();
                                                                            }
                                                                            if (!InitTypeValue(PrmFBP, NewConst, arg, MasterID, PrmFBP.fInitCode, PrmTok.it.LiniaKodu)) {
                                                                                return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E160, PrmFBX.PNazwa));
                                                                            }
                                                                        }

                                                                        // A constant input is consumed completely: its
                                                                        // argument list and its parameter entry are both
                                                                        // removed, and i2 stays put.
                                                                        FBMemParamsTok.RemoveAt(i2);
                                                                        ListUnusedVar.RemoveAt(FBVarParmPos);
                                                                    } else {
                                                                        // A non-constant input is compiled as an expression
                                                                        // stored into the instance member, emitted into
                                                                        // StoreResult ahead of the call instruction.
                                                                        TokenList ParamClone = PrmTok.CloneSubTokens(PrmTok.nit, PrmTok.Lista.Count-1);
                                                                        ParamClone.AdjustToZeroItem();

                                                                        // Members with the optShowUnusedVariables bit accept
                                                                        // only a single identifier and keep their argument
                                                                        // list, so the same identifier is written into the
                                                                        // member before the call and read back from it in
                                                                        // the output pass.
                                                                        if (CPD_Objs.HasBitSet(PrmFBX.VarVisibility, optShowUnusedVariables)) {
                                                                            // ### Uwaga Tylko dla zmiennych prostych ###
                                                                            if (!ParamClone.IsSimpleSingleIdentifierEx()) {
                                                                                return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E161);
                                                                            }

                                                                            if (!ParseCodeExpression(ref PrmFBP, StoreResult, MasterID, arg, ParamClone)) {
                                                                                return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E162);
                                                                            }

                                                                            i2++;
                                                                         } else {
                                                                            if (!ParseCodeExpression(ref PrmFBP, StoreResult, MasterID, arg, ParamClone)) {
                                                                                return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E162);
                                                                            }

                                                                            FBMemParamsTok.RemoveAt(i2);
                                                                         }

                                                                        ListUnusedVar.RemoveAt(FBVarParmPos);
                                                                    }
                                                                } else {
                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E163);
                                                                }
                                                            }
                                                        } else {
                                                            return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E164, PrmTok.it.Tekst));
                                                        }
                                                    }

                                                    i2 = 0;
                                                    // Leftover parameters with any bit of mask 0x50 must
                                                    // be supplied unless they carry
                                                    // optStopParsingAfterScan; then the type member's
                                                    // ConstValue is assigned as a default, otherwise
                                                    // E166 names the instance, its type and the missing
                                                    // member. Leftovers without those bits are skipped.
                                                    while (i2 < ListUnusedVar.Count) {
                                                        STVariable PrmFBP = ListUnusedVar[i2];
                                                        if ((PrmFBP.VarVisibility & 0x50) != 0) { // in, out
                                                            if ((PrmFBP.VarVisibility & optStopParsingAfterScan) != 0) {
                                                                STVariable PrmFBX = w.QueryMemberName(PrmFBP.Nazwa) as STVariable;
                                                                if (PrmFBX == null) {
                                                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E15E, FBModel.PNazwa, w.PNazwa));
                                                                }

                                                                // The default is wrapped as a one-token immediate
                                                                // list typed with the member's type name and placed
                                                                // at the current position and line, so errors point
                                                                // at the call.
                                                                BasicToken InitToken = new BasicToken(PrmFBP.ConstValue, STTokenType.ttImmConstant, InputTokens.it.Pozycja);
                                                                InitToken.BuildInTypeName = PrmFBP.VarTypeAsString;
                                                                InitToken.LiniaKodu = InputTokens.it.LiniaKodu;
                                                                TokenList TokenLst = new TokenList(InputTokens);
                                                                TokenLst.Lista.Add(InitToken);
                                                                TokenLst.AdjustToZeroItem();
                                                                if (!ParseCodeExpression(ref PrmFBX, StoreResult, MasterID, arg, TokenLst)) {
                                                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E162);
                                                                }

                                                                ListUnusedVar.RemoveAt(i2);
                                                            } else {
                                                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E166, w.PNazwa, FBModel.PNazwa, ListUnusedVar[i2].Nazwa));
                                                            }
                                                        } else {
                                                            i2++;
                                                        }
                                                    }

                                                    // The call instruction is CALB with the instance,
                                                    // named relative to MasterID, and the label of the
                                                    // block type's executable code.
                                                    VMInstruction CallFunBlock = new VMInstruction();
                                                    CallFunBlock.InstrType = VMInstrType.itStandard;
                                                    CallFunBlock.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrCALB);
                                                    CallFunBlock.Operands.Add(new VMOperand(w.RNazwa(MasterID.PNazwa), null, w, VMInstrType.itStandard));
                                                    CallFunBlock.Operands.Add(new VMOperand(CreateExecCodeLabel(FBModel.PNazwa), null, FBModel, VMInstrType.itLabel));
                                                    CallFunBlock.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                                    CallFunBlock.fSrcLineOffset = InputTokens.it.LiniaKodu;

                                                    // For a type with optShowUnusedVariables in
                                                    // fbFunBlkParams the call becomes HWFBC, or HWFBC4A
                                                    // in ARM32 mode: HardwareCodeSelector is inserted
                                                    // first as an immediate with width argument 8 or 4,
                                                    // and the code label is dropped, leaving selector
                                                    // and instance.
                                                    if (CPD_Objs.HasBitSet(FBModel.fbFunBlkParams, optShowUnusedVariables)) {
                                                        CallFunBlock.InstrName = MakeNamespaceIdent(fVMSysNamespace, arg.UseARM32modeModifications ? Language.fVMInstrHWFBC4A : Language.fVMInstrHWFBC);
                                                        CallFunBlock.Operands.Insert(0, new VMOperand("#", STUtils.IntToHexEx(FBModel.hwParam.HardwareCodeSelector, arg.UseARM32modeModifications ? 8 : 4, true), null, VMInstrType.itImmediateValue));
                                                        CallFunBlock.Operands.RemoveAt(CallFunBlock.Operands.Count - 1);
                                                    }

                                                    if (!CPD_Objs.HasBitSet(FBModel.fbFunBlkParams, 4)) { // pomin call jesli special
                                                        StoreResult.AddInstr(CallFunBlock);
                                                    }

                                                    // The call must end on the ';' left by
                                                    // ExtractPartTo. Output copies follow the call
                                                    // instruction, so they read values after the block
                                                    // ran.
                                                    if (!InputTokens.it.Tekst.Equals(";")) {
                                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E025);
                                                    }

                                                    // ListUnusedVar is emptied and reused to remember
                                                    // which outputs were already copied; a repeated
                                                    // member is reported through ReportWarning with E168
                                                    // and copied again.
                                                    ListUnusedVar.Clear(); // reuse
                                                    while (FBMemParamsTok.Count > 0) {
                                                        TokenList PrmTok = FBMemParamsTok[0];
                                                        PrmTok.AdjustToZeroItem();
                                                        if (PrmTok.it.Typ == STTokenType.ttIdentifier) {
                                                            STVariable PrmFBX2 = FBModel.QueryMemberName(PrmTok.it.Tekst) as STVariable;
                                                            if (PrmFBX2 == null) {
                                                                return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E167, PrmTok.it.Tekst, FBModel.PNazwa));
                                                            }

                                                            if (ListUnusedVar.IndexOf(PrmFBX2) != -1) {
                                                                arg.Errors.ReportWarning(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E168, PrmFBX2.Nazwa));
                                                            } else {
                                                                ListUnusedVar.Add(PrmFBX2);
                                                            }

                                                            STVariable PrmFBP = w.QueryMemberName(PrmTok.it.Tekst) as STVariable;
                                                            if (PrmFBP == null) {
                                                                return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E169, FBModel.PNazwa, w.PNazwa));
                                                            }

                                                            if (!PrmTok.NextTo()) {return arg.Errors.ReportStandardError(PrmTok.it.LiniaKodu, STStandardErrors.seUnexpEOF);}
                                                            // The operator must match the member: ':=' for
                                                            // members with optShowUnusedVariables, '=>' for
                                                            // those with optIncludeOldObjectMap. Any other
                                                            // pairing reports E16D without stopping, and the
                                                            // argument list is dropped with nothing emitted.
                                                            if (((PrmFBX2.VarVisibility & optShowUnusedVariables) != 0) && PrmTok.it.Tekst.Equals(":=") ||
                                                                ((PrmFBX2.VarVisibility & optIncludeOldObjectMap) != 0) && PrmTok.it.Tekst.Equals("=>")) {
                                                                if (!PrmTok.NextTo()) {return arg.Errors.ReportStandardError(PrmTok.it.LiniaKodu, STStandardErrors.seUnexpEOF);}

                                                                TokenList ParamClone = PrmTok.CloneSubTokens(PrmTok.nit, PrmTok.Lista.Count-1);
                                                                ParamClone.AdjustToZeroItem();
                                                                // The destination must be a single identifier
                                                                // resolved with BrowseIdent from MasterID, must be a
                                                                // variable, and IsTwoTypesEqual must accept it
                                                                // against the instance member (E16A, E16C, E16B
                                                                // otherwise).
                                                                if (!ParamClone.IsSimpleSingleIdentifierEx()) {
                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E161);
                                                                }

                                                                string StrGetId;
                                                                if (!ParamClone.GetCurrentIdentifier(out StrGetId)) {return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E00A);}
                                                                STIdentifier Destination = MasterID.BrowseIdent(StrGetId, arg.GlobalRoot, out iErrorType);
                                                                if (Destination == null) {
                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E16A, StrGetId));
                                                                }

                                                                if (Destination.TypeCat == STTypeCat.tcVariable) {
                                                                    STVariable w2 = Destination as STVariable;
                                                                    if (arg.GlobalRoot.IsTwoTypesEqual(w2, PrmFBP)) {
                                                                        // Strings are copied with STRASGN (destination,
                                                                        // source); other types use MEMCP, or MEMCP4A in
                                                                        // ARM32 mode, with the destination's fAllocSize as
                                                                        // third operand, e.g. an immediate of 4 for a
                                                                        // destination whose fAllocSize is 4.
                                                                        if (w2.VarType.TypeCat == STTypeCat.tcStringType) {
                                                                            VMInstruction HighLevelStringAssign = new VMInstruction();
                                                                            HighLevelStringAssign.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrSTRASGN);
                                                                            HighLevelStringAssign.InstrType = VMInstrType.itStandard;
                                                                            HighLevelStringAssign.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                                                            HighLevelStringAssign.fSrcLineOffset = PrmTok.it.LiniaKodu;
                                                                            HighLevelStringAssign.Operands.Add(new VMOperand(w2.RNazwa(MasterID.PNazwa), null, w2, VMInstrType.itStandard));
                                                                            HighLevelStringAssign.Operands.Add(new VMOperand(PrmFBP.RNazwa(MasterID.PNazwa), null, PrmFBP, VMInstrType.itStandard));
                                                                            StoreResult.AddInstr(HighLevelStringAssign);
                                                                        } else {
                                                                            VMInstruction GenericStoreRAM = new VMInstruction();
                                                                            if (arg.UseARM32modeModifications) {
                                                                                GenericStoreRAM.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrMEMCP4A);
                                                                            } else {
                                                                                GenericStoreRAM.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrMEMCP); 
                                                                            }

                                                                            GenericStoreRAM.InstrType = VMInstrType.itStandard;
                                                                            GenericStoreRAM.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                                                            GenericStoreRAM.fSrcLineOffset = PrmTok.it.LiniaKodu;
                                                                            GenericStoreRAM.Operands.Add(new VMOperand(w2.RNazwa(MasterID.PNazwa), null, w2, VMInstrType.itStandard));
                                                                            GenericStoreRAM.Operands.Add(new VMOperand(PrmFBP.RNazwa(MasterID.PNazwa), null, PrmFBP, VMInstrType.itStandard));
                                                                            GenericStoreRAM.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(w2.fAllocSize, arg.UseARM32modeModifications ? 8 : 4, true), null, VMInstrType.itImmediateValue));
                                                                            StoreResult.AddInstr(GenericStoreRAM);
                                                                        }
                                                                    } else {
                                                                        return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E16B));
                                                                    }
                                                                } else {
                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E16C, StrGetId));
                                                                }
                                                            } else {
                                                                arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E16D));
                                                            }
                                                        } else {
                                                            return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E16E, PrmTok.it.Tekst));
                                                        }

                                                        // The first list is removed on every path that does
                                                        // not return, so each pass shortens FBMemParamsTok
                                                        // and the loop ends.
                                                        FBMemParamsTok.RemoveAt(0);
                                                    }
                                                } else {
                                                    // Second form: ListParamVar starts with
                                                    // GetParameterList(0x8050) and, as in the first
                                                    // form, loses each parameter once given.
                                                    List<STVariable> ListParamVar = FBModel.GetParameterList(0x8050);
                                                    STVariable AddrVar = null;
                                                    STVariable PtrHelperA = null;
                                                    STVariable PtrHelperB = null;
                                                    // When the instance variable has mask 0x204000, the
                                                    // block is reached through an address:
                                                    // CreateAddressingVariable makes AddrVar and
                                                    // EvalAddressIdentifierByTree emits code that stores
                                                    // the address of the left-hand tree into it. Inputs
                                                    // and outputs are then copied through that address.
                                                    if (CPD_Objs.HasBitSet(w.VarVisibility, 0x204000)) {
                                                        if (!CreateAddressingVariable(ref AddrVar, MasterID, arg, InputTokens.it.LiniaKodu)) {
                                                            return false;
                                                        }

                                                        STAbstractType AddrType;
                                                        if (!EvalAddressIdentifierByTree(MasterID, ExpTree, arg, true, StoreResult, ref AddrVar, out AddrType)) {
                                                            return false;
                                                        }
                                                    }

                                                    int iPar = 0;
                                                    while (iPar < FBMemParamsTok.Count) {
                                                        // Each argument list must start with the name of a
                                                        // member of the block type; E15C otherwise.
                                                        TokenList PrmTok = FBMemParamsTok[iPar];
                                                        if (!PrmTok.AdjustToZeroItem()) {
                                                            return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E15B, w.PNazwa, FBModel.PNazwa));
                                                        }

                                                        if (PrmTok.it.Typ == STTokenType.ttIdentifier) {
                                                            STVariable PrmFBX = FBModel.QueryMemberName(PrmTok.it.Tekst) as STVariable;
                                                            if (PrmFBX == null) {
                                                                return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E15C, PrmTok.it.Tekst, FBModel.PNazwa));
                                                            }

                                                            int FBVarParmPos = ListParamVar.IndexOf(PrmFBX);
                                                            // A member outside ListParamVar without any 0x8050
                                                            // bit stays for the output pass. With such a bit it
                                                            // gives E15D, which is what happens to an input
                                                            // given twice, because its first use removed it from
                                                            // ListParamVar.
                                                            if (FBVarParmPos == -1) {
                                                                if ((PrmFBX.VarVisibility & 0x8050) != 0) {
                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E15D, PrmTok.it.Tekst));
                                                                }

                                                                iPar++;
                                                            } else {
                                                                STVariable PrmFBP = w.QueryMemberName(PrmTok.it.Tekst) as STVariable;
                                                                // When the instance has no member of that name, a
                                                                // temporary '?name' variable with the member's type,
                                                                // size and allocation is registered in MasterID to
                                                                // hold the value; AssignToFBParamByPtr later copies
                                                                // it through AddrVar.
                                                                if (PrmFBP == null) {
                                                                    PrmFBP = new STVariable();
                                                                    PrmFBP.VarVisibility = STVariable.vvMergeableVariable;
                                                                    PrmFBP.Nazwa = STUtils.GetUniqId(string.Format("?{0}", PrmFBX.Nazwa));
                                                                    PrmFBP.VarType = PrmFBX.VarType;
                                                                    PrmFBP.VarTypeAsString = PrmFBX.VarTypeAsString;
                                                                    PrmFBP.fAllocSize = PrmFBX.fAllocSize;
                                                                    PrmFBP.fAllocated = PrmFBX.fAllocated;
                                                                    if (!MasterID.RegisterMemberEx(PrmFBP, arg.Errors, PrmTok.it.LiniaKodu)) {
                                                                        return false;
                                                                    }
                                                                }

                                                                if (!PrmTok.NextTo()) {return arg.Errors.ReportStandardError(PrmTok.it.LiniaKodu, STStandardErrors.seUnexpEOF);}
                                                                // Inputs must use ':='; any other operator gives
                                                                // E163.
                                                                if (PrmTok.it.Tekst.Equals(":=")) {
                                                                    if (!PrmTok.NextTo()) {return arg.Errors.ReportStandardError(PrmTok.it.LiniaKodu, STStandardErrors.seUnexpEOF);}

                                                                    TokenList ParamClone = PrmTok.CloneSubTokens(PrmTok.nit, PrmTok.Lista.Count-1);
                                                                    ParamClone.AdjustToZeroItem();
                                                                    // As in the first form, members with
                                                                    // optShowUnusedVariables take a single identifier
                                                                    // and keep their list for the copy back after the
                                                                    // call; other inputs drop their list.
                                                                    if ((PrmFBX.VarVisibility & optShowUnusedVariables) != 0) {
                                                                        if (!ParamClone.IsSimpleSingleIdentifierEx()) {
                                                                            return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E161);
                                                                        }

                                                                        if (!ParseCodeExpression(ref PrmFBP, StoreResult, MasterID, arg, ParamClone)) {
                                                                            return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E162);
                                                                        }

                                                                        iPar++;
                                                                    } else {
                                                                        if (!ParseCodeExpression(ref PrmFBP, StoreResult, MasterID, arg, ParamClone)) {
                                                                            return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E162);
                                                                        }

                                                                        FBMemParamsTok.RemoveAt(iPar);
                                                                    }

                                                                    // With an address call the computed value is then
                                                                    // copied into the block through AddrVar; PtrHelperA
                                                                    // and PtrHelperB are passed by reference so their
                                                                    // values carry from one parameter to the next.
                                                                    if ((AddrVar != null) && !AssignToFBParamByPtr(MasterID, StoreResult, arg, ref AddrVar, ref PtrHelperA, ref PtrHelperB, PrmTok.it.LiniaKodu, PrmFBX, PrmFBP)) {
                                                                        return false;
                                                                    }

                                                                    ListParamVar.RemoveAt(FBVarParmPos);
                                                                } else {
                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E163);
                                                                }
                                                            }
                                                        } else {
                                                            return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E164, PrmTok.it.Tekst));
                                                        }
                                                    }

                                                    iPar = 0;
                                                    // Leftovers with any bit of mask 0x50 get their
                                                    // default when they carry optStopParsingAfterScan,
                                                    // through a temporary if the instance lacks the
                                                    // member. Without that bit E166 is reported unless
                                                    // OtherFlags has optIgnoreMissingNamesInFBCall, and
                                                    // parsing continues either way.
                                                    while (iPar < ListParamVar.Count) {
                                                        STVariable PrmFBX = ListParamVar[iPar];
                                                        if ((PrmFBX.VarVisibility & 0x50) != 0) { // in, out
                                                            if ((PrmFBX.VarVisibility & optStopParsingAfterScan) != 0) {
                                                                STVariable PrmFBP = w.QueryMemberName(PrmFBX.Nazwa) as STVariable;
                                                                if (PrmFBP == null) {
                                                                    PrmFBP = new STVariable();
                                                                    PrmFBP.VarVisibility = STVariable.vvMergeableVariable;
                                                                    PrmFBP.Nazwa = STUtils.GetUniqId(string.Format("?{0}", PrmFBX.Nazwa));
                                                                    PrmFBP.VarType = PrmFBX.VarType;
                                                                    PrmFBP.VarTypeAsString = PrmFBX.VarTypeAsString;
                                                                    PrmFBP.fAllocSize = PrmFBX.fAllocSize;
                                                                    if (!MasterID.RegisterMemberEx(PrmFBP, arg.Errors, InputTokens.it.LiniaKodu)) {
                                                                        return false;
                                                                    }
                                                                }

                                                                BasicToken InitToken = new BasicToken(PrmFBX.ConstValue, STTokenType.ttImmConstant, InputTokens.it.Pozycja);
                                                                InitToken.BuildInTypeName = PrmFBX.VarTypeAsString;
                                                                InitToken.LiniaKodu = InputTokens.it.LiniaKodu;
                                                                TokenList TokenLst = new TokenList(InputTokens);
                                                                TokenLst.Lista.Add(InitToken);
                                                                TokenLst.AdjustToZeroItem();
                                                                if (!ParseCodeExpression(ref PrmFBP, StoreResult, MasterID, arg, TokenLst)) {
                                                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E162);
                                                                }

                                                                if ((AddrVar != null) && !AssignToFBParamByPtr(MasterID, StoreResult, arg, ref AddrVar, ref PtrHelperA, ref PtrHelperB, InputTokens.it.LiniaKodu, PrmFBX, PrmFBP)) {
                                                                    return false;
                                                                }

                                                                ListParamVar.RemoveAt(iPar);
                                                            } else {
                                                                if (!CPD_Objs.HasBitSet(arg.OtherFlags, optIgnoreMissingNamesInFBCall)) {
                                                                    arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E166, w.PNazwa, FBModel.PNazwa, ListParamVar[iPar].Nazwa));
                                                                }

                                                                iPar++;
                                                            }
                                                        } else {
                                                            iPar++;
                                                        }
                                                    }

                                                    VMInstruction CallFunBlock = new VMInstruction();
                                                    CallFunBlock.InstrType = VMInstrType.itStandard;
                                                    // A direct call uses CALB with the instance; an
                                                    // address call uses CALBR with AddrVar; both then
                                                    // add the code label of the block type.
                                                    if (AddrVar == null) {
                                                        CallFunBlock.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrCALB);
                                                        CallFunBlock.Operands.Add(new VMOperand(w.RNazwa(MasterID.PNazwa), null, w, VMInstrType.itStandard));
                                                    } else {
                                                        CallFunBlock.InstrName = MakeNamespaceIdent(fVMSysNamespace, "CALBR");
                                                        CallFunBlock.Operands.Add(new VMOperand(AddrVar.Nazwa, null, AddrVar, VMInstrType.itStandard));
                                                    }

                                                    CallFunBlock.Operands.Add(new VMOperand(CreateExecCodeLabel(FBModel.PNazwa), null, FBModel, VMInstrType.itLabel));

                                                    // Hardware blocks switch to HWFBC as in the first
                                                    // form and cannot be called through an address,
                                                    // which gives E28A.
                                                    if (CPD_Objs.HasBitSet(FBModel.fbFunBlkParams, optShowUnusedVariables)) {
                                                        if (AddrVar != null) {
                                                            return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E28A, ExpTree.ToStringExpr()));
                                                        }

                                                        CallFunBlock.InstrName = MakeNamespaceIdent(fVMSysNamespace, arg.UseARM32modeModifications ? Language.fVMInstrHWFBC4A : Language.fVMInstrHWFBC);
                                                        CallFunBlock.Operands.Insert(0, new VMOperand("#", STUtils.IntToHexEx(FBModel.hwParam.HardwareCodeSelector, arg.UseARM32modeModifications ? 8 : 4, true), null, VMInstrType.itImmediateValue));
                                                        CallFunBlock.Operands.RemoveAt(CallFunBlock.Operands.Count - 1);
                                                    }

                                                    if (!CPD_Objs.HasBitSet(FBModel.fbFunBlkParams, 4)) { // pomin call jesli special
                                                        StoreResult.AddInstr(CallFunBlock);
                                                    }

                                                    if (!InputTokens.it.Tekst.Equals(";")) {
                                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E025);
                                                    }

                                                    ListParamVar.Clear(); // reuse
                                                    // Output pass for the second form, with the same
                                                    // duplicate warning and the same operator,
                                                    // identifier and type checks as the first form.
                                                    while (FBMemParamsTok.Count > 0) {
                                                        TokenList PrmTok = FBMemParamsTok[0];
                                                        PrmTok.AdjustToZeroItem();
                                                        if (PrmTok.it.Typ == STTokenType.ttIdentifier) {
                                                            STVariable PrmFBX2 = FBModel.QueryMemberName(PrmTok.it.Tekst) as STVariable;
                                                            if (PrmFBX2 == null) {
                                                                return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E167, PrmTok.it.Tekst, FBModel.PNazwa));
                                                            }

                                                            if (ListParamVar.IndexOf(PrmFBX2) != -1) {
                                                                arg.Errors.ReportWarning(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E168, PrmFBX2.Nazwa));
                                                            } else {
                                                                ListParamVar.Add(PrmFBX2);
                                                            }

                                                            STVariable PrmFBP = w.QueryMemberName(PrmTok.it.Tekst) as STVariable;
                                                            // A missing instance member is an error for a direct
                                                            // call (E15E); for an address call a temporary is
                                                            // registered so the type check below has a variable
                                                            // to compare.
                                                            if (PrmFBP == null) {
                                                                if (AddrVar == null) {
                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E15E, FBModel.PNazwa, w.PNazwa));
                                                                }

                                                                PrmFBP = new STVariable();
                                                                PrmFBP.VarVisibility = STVariable.vvMergeableVariable;
                                                                PrmFBP.Nazwa = STUtils.GetUniqId(string.Format("?{0}", PrmFBX2.Nazwa));
                                                                PrmFBP.VarType = PrmFBX2.VarType;
                                                                PrmFBP.VarTypeAsString = PrmFBX2.VarTypeAsString;
                                                                PrmFBP.fAllocSize = PrmFBX2.fAllocSize;
                                                                PrmFBP.fAllocated = PrmFBX2.fAllocated;
                                                                if (!MasterID.RegisterMemberEx(PrmFBP, arg.Errors, PrmTok.it.LiniaKodu)) {
                                                                    return false;
                                                                }
                                                            }

                                                            if (!PrmTok.NextTo()) {return arg.Errors.ReportStandardError(PrmTok.it.LiniaKodu, STStandardErrors.seUnexpEOF);}
                                                            if (((PrmFBX2.VarVisibility & optShowUnusedVariables) != 0) && PrmTok.it.Tekst.Equals(":=") ||
                                                                ((PrmFBX2.VarVisibility & optIncludeOldObjectMap) != 0) && PrmTok.it.Tekst.Equals("=>")) {
                                                                if (!PrmTok.NextTo()) {return arg.Errors.ReportStandardError(PrmTok.it.LiniaKodu, STStandardErrors.seUnexpEOF);}

                                                                TokenList ParamClone = PrmTok.CloneSubTokens(PrmTok.nit, PrmTok.Lista.Count-1);
                                                                ParamClone.AdjustToZeroItem();
                                                                if (!ParamClone.IsSimpleSingleIdentifierEx()) {
                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E161);
                                                                }

                                                                string StrGetId;
                                                                if (!ParamClone.GetCurrentIdentifier(out StrGetId)) {return arg.Errors.ReportError(PrmTok.it.LiniaKodu, Messages.Parser_E00A);}
                                                                STIdentifier Destination = MasterID.BrowseIdent(StrGetId, arg.GlobalRoot, out iErrorType);
                                                                if (Destination == null) {
                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E16A, StrGetId));
                                                                }

                                                                if (Destination.TypeCat == STTypeCat.tcVariable) {
                                                                    STVariable w2 = Destination as STVariable;
                                                                    if (arg.GlobalRoot.IsTwoTypesEqual(w2, PrmFBP)) {
                                                                        // For an address call AssignFromFBParamByPtr copies
                                                                        // the member from the block through AddrVar into the
                                                                        // destination, and PrmFBP is then unregistered from
                                                                        // MasterID.
                                                                        if (AddrVar != null) {
                                                                            if (!AssignFromFBParamByPtr(MasterID, StoreResult, arg, ref AddrVar, ref PtrHelperA, ref PtrHelperB, PrmTok.it.LiniaKodu, PrmFBX2, w2)) {
                                                                                return false;
                                                                            }

                                                                            MasterID.UnregisterElement(PrmFBP);
                                                                        } else if (w2.VarType.TypeCat == STTypeCat.tcStringType) {
                                                                            VMInstruction HighLevelStringAssign = new VMInstruction();
                                                                            HighLevelStringAssign.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrSTRASGN);
                                                                            HighLevelStringAssign.InstrType = VMInstrType.itStandard;
                                                                            HighLevelStringAssign.fSourceCodeInfo = arg.SourceInfo;
                                                                            HighLevelStringAssign.fSrcLineOffset = PrmTok.it.LiniaKodu;
                                                                            HighLevelStringAssign.Operands.Add(new VMOperand(w2.RNazwa(MasterID.PNazwa), null, w2, VMInstrType.itStandard));
                                                                            HighLevelStringAssign.Operands.Add(new VMOperand(PrmFBP.RNazwa(MasterID.PNazwa), null, PrmFBP, VMInstrType.itStandard));
                                                                            StoreResult.AddInstr(HighLevelStringAssign);
                                                                        } else {
                                                                            VMInstruction GenericStoreRAM = new VMInstruction();
                                                                            if (arg.UseARM32modeModifications) {
                                                                                GenericStoreRAM.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrMEMCP4A);
                                                                            } else {
                                                                                GenericStoreRAM.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrMEMCP);
                                                                            }

                                                                            GenericStoreRAM.InstrType = VMInstrType.itStandard;
                                                                            GenericStoreRAM.fSourceCodeInfo = arg.SourceInfo;
                                                                            GenericStoreRAM.fSrcLineOffset = PrmTok.it.LiniaKodu;
                                                                            GenericStoreRAM.Operands.Add(new VMOperand(w2.RNazwa(MasterID.PNazwa), null, w2, VMInstrType.itStandard));
                                                                            GenericStoreRAM.Operands.Add(new VMOperand(PrmFBP.RNazwa(MasterID.PNazwa), null, PrmFBP, VMInstrType.itStandard));
                                                                            GenericStoreRAM.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(w2.fAllocSize, arg.UseARM32modeModifications ? 8 : 4, true), null, VMInstrType.itImmediateValue));
                                                                            StoreResult.AddInstr(GenericStoreRAM);
                                                                        }
                                                                    } else {
                                                                        return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E16B));
                                                                    }
                                                                } else {
                                                                    return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E16C, StrGetId));
                                                                }
                                                            } else {
                                                                arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E16D));
                                                            }
                                                        } else {
                                                            return arg.Errors.ReportError(PrmTok.it.LiniaKodu, string.Format(Messages.Parser_E16E, PrmTok.it.Tekst));
                                                        }

                                                        FBMemParamsTok.RemoveAt(0);
                                                    }

                                                    // After an address call the instance variable w is
                                                    // unregistered from MasterID.
                                                    if (AddrVar != null) {
                                                        MasterID.UnregisterElement(w);
                                                    }
                                                }
                                            } else if ((FBName.TypeCat == STTypeCat.tcUserFunction) ||
                                                       (FBName.TypeCat == STTypeCat.tcBuildInFunction) ||
                                                       (FBName.TypeCat == STTypeCat.tcInlineFunction)) {
                                                // Functions cannot be called as statements here:
                                                // E16F names the function with a user or
                                                // built-in/inline kind, and any other category gives
                                                // E170.
                                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E16F, FBName.PNazwa, FBName.TypeCat == STTypeCat.tcUserFunction ? Messages.Utils_H025 : Messages.Utils_H029));
                                            } else {
                                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E170, FBName.PNazwa));
                                            }

                                            // The end marker closes the call statement at its ';',
                                            // and the NextTo after this switch moves past it.
                                            VMInstruction LineEndCal = StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimEndFunCall, InputTokens.it, arg.SourceInfo);
                                            StoreResult.AddSourceText(LineStart, LineEndCal, InputTokens);

                                            break;
                                        default:
                                            // Any other token after the identifier, such as '=',
                                            // gives E17A with that token.
                                            return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E17A, InputTokens.it.Tekst));
                                    }

                                    // Moves past the ';' of the assignment or call.
                                    NxtFlag = InputTokens.NextTo();
                                    break;
                            }
                            break;
                        }
                    case STTokenType.ttKeyword: // OF
                        // Keywords listed in EndingKeywords, compared case-insensitively, end this
                        // section so the caller sees them.
                        if (STUtils.IsInStringArray(InputTokens.it.Tekst, EndingKeywords, StringComparison.CurrentCultureIgnoreCase)) {
                            bool bExitFlg = true;
                            // The top of ElseMatchingContext is false inside an IF and true inside
                            // a CASE. For 'IF a THEN CASE x OF 1: y := 0; ELSE y := 1; END_CASE
                            // END_IF' the ELSE meets true, does not end the THEN body, and falls
                            // through to the CASE default handling below.
                            if (InputTokens.it.Tekst.Equals(Language.fKeyELSE, StringComparison.CurrentCultureIgnoreCase) && (arg.ElseMatchingContext != null)) {
                                bExitFlg = !arg.ElseMatchingContext.Peek();
                            }

                            if (bExitFlg) {
                                // NxtFlag is true inside the loop, so this returns true with the
                                // cursor on the ending keyword.
                                return NxtFlag;
                            }
                        }
                        // A begin marker is added for each keyword statement; its mode is filled
                        // in per keyword.
                        VMInstruction BeginSrcInfo = StoreResult.AddBeginSourceCodeInfo(InputTokens.it, arg.SourceInfo);

                        // sprawdzenie czy instrukcja sterujca jest w PROGRAM noo
                        switch (InputTokens.it.Tekst.ToUpper()) {
                            case Language.fKeyPROGRAM:
                            case Language.fKeyFUNCTION:
                            case Language.fKeyFUNCTION_BLOCK:
                                // A PROGRAM, FUNCTION or FUNCTION_BLOCK keyword inside code
                                // removes the marker just added and ends the section with E245.
                                StoreResult.InstrLst.Remove(BeginSrcInfo);
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E245, InputTokens.it.Tekst));

                            case Language.fKeyRETURN: 
                                StoreResult.FillBeginSourceCodeInfo(BeginSrcInfo, (int)STCompilerSourceCodeInfoMode.scimReturn);
                                VMInstruction ReturnInstr = new VMInstruction();
                                ReturnInstr.InstrType = VMInstrType.itStandard;
                                // RETURN emits a RETURN instruction and must be followed by a ';'
                                // delimiter (E17B otherwise).
                                ReturnInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrRETURN);
                                StoreResult.AddInstr(ReturnInstr);
                                if (!InputTokens.NextTo(STTokenType.ttDelimiter, ";")) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E17B);
                                }
                                VMInstruction LineRet = StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimReturn, InputTokens.it, arg.SourceInfo);
                                StoreResult.AddSourceText(BeginSrcInfo, LineRet, InputTokens);
                                // A token must follow the ';', so a RETURN whose ';' is the last
                                // token of the list is reported as an unexpected end. continue
                                // skips the NextTo at the end of the keyword branch, since the
                                // cursor already moved.
                                if (!InputTokens.NextTo()) {
                                    return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                }
                                continue;

                            case Language.fKeyEXIT:
                                StoreResult.FillBeginSourceCodeInfo(BeginSrcInfo, (int)STCompilerSourceCodeInfoMode.scimExit);
                                // EXIT needs an enclosing WHILE, REPEAT or FOR in this parse,
                                // which push onto arg.ExitLabels; with an empty stack it gives
                                // E17C.
                                if (arg.ExitLabels.Count == 0) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E17C);
                                }
                                VMInstruction GoToInstr = new VMInstruction();
                                GoToInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJMP);
                                GoToInstr.InstrType = VMInstrType.itStandard;
                                // The innermost loop's entry is on top, and its BuildInTypeName
                                // carries the label after that loop, so EXIT jumps just past the
                                // innermost loop.
                                BasicToken ExitLabel = arg.ExitLabels.Peek();
                                string JmpName = ExitLabel.BuildInTypeName;
                                GoToInstr.Operands.Add(new VMOperand(JmpName, string.Empty, null, VMInstrType.itLabel));
                                StoreResult.AddInstr(GoToInstr);
                                if (!InputTokens.NextTo()) {
                                    return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                }

                                // The ';' after EXIT is consumed when present; without it the
                                // statement is accepted only when TokenizerFlags has
                                // optEnableVCParsing, otherwise E252.
                                if ((InputTokens.it.Typ == STTokenType.ttDelimiter) && InputTokens.it.Tekst.Equals(";", StringComparison.OrdinalIgnoreCase)) {
                                    if (!InputTokens.NextTo()) {
                                        return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                    }
                                } else {
                                    if (!CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing)) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E252, InputTokens.it.Tekst));
                                    }
                                }

                                VMInstruction LineExi = StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimExit, InputTokens.it, arg.SourceInfo);
                                StoreResult.AddSourceText(BeginSrcInfo, LineExi, InputTokens);
                                continue;

                            case Language.fKeyIF:
                                // ElseMatchingContext is created on first use; pushing false marks
                                // that an ELSE met from here on belongs to this IF.
                                if (arg.ElseMatchingContext == null) {
                                    arg.ElseMatchingContext = new Stack<bool>();
                                 }

                                  arg.ElseMatchingContext.Push(false);
                                  if (!InputTokens.NextTo()) {
                                      return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                 }

                                 StoreResult.FillBeginSourceCodeInfo(BeginSrcInfo, (int)STCompilerSourceCodeInfoMode.scimIf);


                                // IfVal starts from GetDefaultParserArgumentsInstance, takes the
                                // listed settings and shares InputTokens, so ParseExpression
                                // consumes the condition and stops on THEN; the same IfVal is
                                // reused for each ELSIF.
                                ParserArguments IfVal = GetDefaultParserArgumentsInstance();
                                IfVal.TokenizerFlags = arg.TokenizerFlags;
                                IfVal.OtherFlags = arg.OtherFlags;
                                IfVal.OptimizeLevel = arg.OptimizeLevel;
                                IfVal.GeneratorFlags = arg.GeneratorFlags;
                                IfVal.MainVMFileSpecification = arg.MainVMFileSpecification;
                                IfVal.GlobalRoot = arg.GlobalRoot;
                                IfVal.DefaultLangCode = arg.DefaultLangCode;
                                IfVal.Tokens = InputTokens;

                                int ErrParseIf;
                                TokenList IfTk = ParseExpression(IfVal, out ErrParseIf);
                                if (ErrParseIf != 0) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E17E);
                                }

                                // The condition must be followed by the THEN keyword; E17E
                                // otherwise.
                                if ((InputTokens.it.Typ != STTokenType.ttKeyword) || !InputTokens.it.Tekst.Equals(Language.fKeyTHEN, StringComparison.CurrentCultureIgnoreCase)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E17E);
                                }

                                if (!IfTk.AdjustToZeroItem()) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E17F);
                                }

                                bool IfConditionAlloc = false;
                                STVariable CTLVar; 
                                // A condition that is a single identifier gets a fresh BOOL
                                // temporary named from '?' + fKeyIF + '?B'; any other condition
                                // uses GetCtlVariableTmp, which reports through IfConditionAlloc
                                // whether the variable is new and needs registering.
                                if (IfTk.IsSimpleSingleIdentifierEx()) {
                                    CTLVar = new STVariable();
                                    CTLVar.Nazwa = STUtils.GetUniqId(string.Format("?{0}?B", Language.fKeyIF));
                                    CTLVar.VarTypeAsString = Language.fBaseBOOL;
                                    CTLVar.VarType = arg.GlobalRoot.QueryGlobalNameType(CTLVar.VarTypeAsString, out ErrParseIf, STTypeCat.tcVarType) as STAbstractType;
                                    // Error code 2 from the BOOL lookup means the name is not a
                                    // type; any other failure without a result is reported as
                                    // unresolved.
                                    if ((CTLVar.VarType == null) && (ErrParseIf != 2)) {
                                        return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seCantResolveSymbol, CTLVar.VarTypeAsString);
                                    } else if (ErrParseIf == 2) {
                                        return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seIdentifierIsNotType, CTLVar.VarTypeAsString);
                                    }

                                    CTLVar.VarTypeAsString = CTLVar.VarType.PNazwa;
                                    CTLVar.fAllocSize = CTLVar.VarType.fAllocSize;
                                    CTLVar.fAllocated = CTLVar.VarType.fAllocated;
                                    CTLVar.VarVisibility |= STVariable.vvMergeableVariable;
                                    CTLVar.fSourceCodeInfo = arg.SourceInfo;
                                    CTLVar.fSrcLineOffset = InputTokens.it.LiniaKodu;
                                    IfConditionAlloc = true;
                                } else if (!GetCtlVariableTmp("?" + Language.fKeyIF + "?CTL", arg, MasterID, InputTokens.it.LiniaKodu, out CTLVar, out IfConditionAlloc)) {
                                    return false;
                                }

                                // One unique base ties the two labels of this IF together. With
                                // MasterID named Main, keyword text IF and base b, EndIfLabel is
                                // ':?MainIF?Bb', the target of the first false test, and
                                // EndElseLabel is ':?MainIF?Eb', the common end reached after each
                                // branch when ELSIF is used.
                                string IfLabelBase = STUtils.GetUniqId();
                                string EndIfLabel =   string.Format(":?{0}{1}?B{2}", MasterID.PNazwa, Language.fKeyIF, IfLabelBase);
                                string EndElseLabel = string.Format(":?{0}{1}?E{2}", MasterID.PNazwa, Language.fKeyIF, IfLabelBase);
                                // Only a newly made temporary is registered in MasterID; a failed
                                // registration gives E17D with its name.
                                if (IfConditionAlloc) {
                                    if (!MasterID.RegisterMemberEx(CTLVar, arg.Errors, InputTokens.it.LiniaKodu)) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E17D, CTLVar.Nazwa));
                                    }
                                }

                                // The condition code stores its result into CTLVar, passed by
                                // reference.
                                if (!ParseCodeExpression(ref CTLVar, StoreResult, MasterID, arg, IfTk)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A0);
                                }

                                // JZ jumps to EndIfLabel when the condition is zero, skipping the
                                // THEN body.
                                VMInstruction IfInstr = new VMInstruction();
                                IfInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJZ);
                                IfInstr.fSourceCodeInfo = CTLVar.fSourceCodeInfo;
                                IfInstr.fSrcLineOffset = CTLVar.fSrcLineOffset;
                                IfInstr.Operands.Add(new VMOperand(CTLVar.RNazwa(MasterID.PNazwa), null, CTLVar, VMInstrType.itStandard));
                                IfInstr.Operands.Add(new VMOperand(EndIfLabel, null, null, VMInstrType.itLabel));

                                StoreResult.AddInstr(IfInstr);

                                // Moves past THEN; the IF marker ends here and a new marker opens
                                // the THEN body.
                                if (!InputTokens.NextTo()) {
                                    return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                }
                                VMInstruction LineIfa = StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimIf, InputTokens.it, arg.SourceInfo);
                                StoreResult.AddSourceText(BeginSrcInfo, LineIfa, InputTokens);
                                BeginSrcInfo = StoreResult.AddBeginSourceCodeInfo(InputTokens.it, arg.SourceInfo);
                                StoreResult.FillBeginSourceCodeInfo(BeginSrcInfo, (int)STCompilerSourceCodeInfoMode.scimThen);

                                // Inside a CASE branch immediate constants would be read as new
                                // case labels, so AllowImmConst of the innermost CASE is saved and
                                // cleared for the nested body, then restored. The CaseItems count
                                // must be equal afterwards, so a CASE opened in the body must be
                                // closed there (E0A2).
                                int CaseCounter = arg.CaseItems.Count;
                                bool NoCaseAllowed = true;
                                if (CaseCounter > 0) {
                                    CaseSTLangItem CaseItm = arg.CaseItems.Peek();
                                    NoCaseAllowed = CaseItm.AllowImmConst;
                                    CaseItm.AllowImmConst = false;
                                }

                                // The THEN body is parsed recursively and stops on END_IF, ELSE or
                                // ELSIF, leaving the cursor on that keyword.
                                if (!ParseCodeSection(MasterID, InputTokens, StoreResult, arg, new string[]{Language.fKeyEND_IF, Language.fKeyELSE, Language.fKeyELSIF})) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A1);
                                }

                                LineIfa = StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimThen, InputTokens.it, arg.SourceInfo);

                                if (CaseCounter != arg.CaseItems.Count) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A2);
                                } else {
                                    if (CaseCounter > 0) {
                                        arg.CaseItems.Peek().AllowImmConst = NoCaseAllowed;
                                    }
                                }

                                // JumpEIF records that an ELSIF was seen, the only case in which
                                // EndElseLabel is placed at END_IF.
                                bool JumpEIF = false;
                                // Each ELSIF ends the previous body with a jump to EndElseLabel,
                                // places the label the previous false test jumps to, and makes a
                                // new label the target of its own false test.
                                while (InputTokens.it.Tekst.Equals(Language.fKeyELSIF, StringComparison.CurrentCultureIgnoreCase)) {
                                    JumpEIF = true;
                                    string ElseIfLabel = STUtils.GetUniqId(string.Format(":?{0}{1}?S", MasterID.PNazwa, Language.fKeyIF));
                                    // opty na koniec instrukcji poprzed. bloku
                                    IfInstr = new VMInstruction();
                                    IfInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJMP);
                                    IfInstr.InstrType = VMInstrType.itStandard;
                                    IfInstr.Operands.Add(new VMOperand(EndElseLabel, null, null, VMInstrType.itLabel));
                                    StoreResult.AddInstr(IfInstr);

                                    // podepnij endif po poprzed. instrukcji
                                    IfInstr = new VMInstruction();
                                    IfInstr.InstrName = EndIfLabel;
                                    IfInstr.InstrType = VMInstrType.itLabel;
                                    StoreResult.AddInstr(IfInstr);

                                    // EndIfLabel now names the target of this ELSIF's false test,
                                    // placed by the next ELSIF, ELSE or END_IF.
                                    EndIfLabel = ElseIfLabel;

                                    if (!InputTokens.NextTo()) {
                                        return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                    }

                                    // rozszerz wyr bool
                                    BeginSrcInfo = StoreResult.AddBeginSourceCodeInfo(InputTokens.it, arg.SourceInfo);
                                    StoreResult.FillBeginSourceCodeInfo(BeginSrcInfo, (int)STCompilerSourceCodeInfoMode.scimIf);
                                    // The ELSIF condition is parsed with the same IfVal up to
                                    // THEN, and a missing THEN gives E17E.
                                    IfTk = ParseExpression(IfVal, out ErrParseIf);
                                    if (ErrParseIf != 0) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E17E);
                                    }

                                    if (!IfTk.AdjustToZeroItem()) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E17F);
                                    }
                                    if ((InputTokens.it.Typ != STTokenType.ttKeyword) || !InputTokens.it.Tekst.Equals(Language.fKeyTHEN, StringComparison.CurrentCultureIgnoreCase)) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E17E);
                                    }

                                    IfConditionAlloc = false;
                                    // Single-identifier ELSIF conditions get a temporary named
                                    // from '?' + fKeyIF + '?T'; others use GetCtlVariableTmp as
                                    // for the first condition.
                                    if (IfTk.IsSimpleSingleIdentifierEx()) {
                                        CTLVar = new STVariable();
                                        CTLVar.Nazwa = STUtils.GetUniqId(string.Format("?{0}?T", Language.fKeyIF));
                                        CTLVar.VarTypeAsString = Language.fBaseBOOL;
                                        CTLVar.VarType = arg.GlobalRoot.QueryGlobalNameType(CTLVar.VarTypeAsString, out ErrParseIf, STTypeCat.tcVarType) as STAbstractType;
                                        if ((CTLVar.VarType == null) && (ErrParseIf != 2)) {
                                            return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seCantResolveSymbol, CTLVar.VarTypeAsString);
                                        } else if (ErrParseIf == 2) {
                                            return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seIdentifierIsNotType, CTLVar.VarTypeAsString);
                                        }

                                        CTLVar.VarTypeAsString = CTLVar.VarType.PNazwa;
                                        CTLVar.fAllocSize = CTLVar.VarType.fAllocSize;
                                        CTLVar.fAllocated = CTLVar.VarType.fAllocated;
                                        CTLVar.VarVisibility |= STVariable.vvMergeableVariable;
                                        IfConditionAlloc = true;
                                    } else if (!GetCtlVariableTmp("?" + Language.fKeyIF + "?CTL", arg, MasterID, InputTokens.it.LiniaKodu, out CTLVar, out IfConditionAlloc)) {
                                        return false;
                                    }

                                    if (IfConditionAlloc) {
                                        if (!MasterID.RegisterMemberEx(CTLVar, arg.Errors, InputTokens.it.LiniaKodu)) {
                                            return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E17D, CTLVar.Nazwa));
                                        }
                                    }
                                    
                                    if (!ParseCodeExpression(ref CTLVar, StoreResult, MasterID, arg, IfTk)) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A0);
                                    }

                                    LineIfa = StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimIf, InputTokens.it, arg.SourceInfo);
                                    StoreResult.AddSourceText(BeginSrcInfo, LineIfa, InputTokens);

                                    // JZ to the new EndIfLabel skips this ELSIF's body when its
                                    // condition is zero.
                                    IfInstr = new VMInstruction();
                                    IfInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJZ);
                                    IfInstr.Operands.Add(new VMOperand(CTLVar.RNazwa(MasterID.PNazwa), null, CTLVar, VMInstrType.itStandard));
                                    IfInstr.Operands.Add(new VMOperand(EndIfLabel, null, null, VMInstrType.itLabel));

                                    StoreResult.AddInstr(IfInstr);

                                    if (!InputTokens.NextTo()) {
                                        return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                    }

                                    BeginSrcInfo = StoreResult.AddBeginSourceCodeInfo(InputTokens.it, arg.SourceInfo);
                                    StoreResult.FillBeginSourceCodeInfo(BeginSrcInfo, (int)STCompilerSourceCodeInfoMode.scimThen);

                                    CaseCounter = arg.CaseItems.Count;
                                    NoCaseAllowed = true;
                                    if (CaseCounter > 0) {
                                        CaseSTLangItem CaseItm = arg.CaseItems.Peek();
                                        NoCaseAllowed = CaseItm.AllowImmConst;
                                        CaseItm.AllowImmConst = false;
                                    }

                                    // ### Uwaga: nowy begin i ten sam koniec keyword
                                    if (!ParseCodeSection(MasterID, InputTokens, StoreResult, arg, new string[]{Language.fKeyEND_IF, Language.fKeyELSE, Language.fKeyELSIF})) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A3);
                                    }

                                    LineIfa = StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimThen, InputTokens.it, arg.SourceInfo);

                                    if (CaseCounter != arg.CaseItems.Count) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A2);
                                    } else {
                                        if (CaseCounter > 0) {
                                            arg.CaseItems.Peek().AllowImmConst = NoCaseAllowed;
                                        }
                                    }
                                }

                                // ELSE ends the previous body with a jump to a new label that will
                                // follow the ELSE body, then places the label the last false test
                                // jumps to.
                                if (InputTokens.it.Tekst.Equals(Language.fKeyELSE, StringComparison.CurrentCultureIgnoreCase)) { // rozszerz else
                                    string NewElseLabel = STUtils.GetUniqId(string.Format(":?{0}{1}?E", MasterID.PNazwa, Language.fKeyIF));
                                    IfInstr = new VMInstruction();
                                    IfInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJMP);
                                    IfInstr.InstrType = VMInstrType.itStandard;
                                    IfInstr.Operands.Add(new VMOperand(NewElseLabel, null, null, VMInstrType.itLabel));
                                    StoreResult.AddInstr(IfInstr);

                                    // handle start of else block
                                    IfInstr = new VMInstruction();
                                    IfInstr.InstrName = EndIfLabel;
                                    IfInstr.InstrType = VMInstrType.itLabel;
                                    StoreResult.AddInstr(IfInstr);

                                    if (!InputTokens.NextTo()) {
                                        return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                    }

                                    BeginSrcInfo = StoreResult.AddBeginSourceCodeInfo(InputTokens.it, arg.SourceInfo);
                                    StoreResult.FillBeginSourceCodeInfo(BeginSrcInfo, (int)STCompilerSourceCodeInfoMode.scimElse);

                                    CaseCounter = arg.CaseItems.Count;
                                    NoCaseAllowed = true;
                                    if (CaseCounter > 0) {
                                        CaseSTLangItem CaseItm = arg.CaseItems.Peek();
                                        NoCaseAllowed = CaseItm.AllowImmConst;
                                        CaseItm.AllowImmConst = false;
                                    }

                                    // The ELSE body may only end on END_IF.
                                    if (!ParseCodeSection(MasterID, InputTokens, StoreResult, arg, new string[]{Language.fKeyEND_IF})) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A4);
                                    }

                                    LineIfa = StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimElse, InputTokens.it, arg.SourceInfo);

                                    if (CaseCounter != arg.CaseItems.Count) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A5);
                                    } else {
                                        if (CaseCounter > 0) {
                                            arg.CaseItems.Peek().AllowImmConst = NoCaseAllowed;
                                        }
                                    }

                                    // EndIfLabel becomes the label after the ELSE body, so END_IF
                                    // places it there.
                                    EndIfLabel = NewElseLabel;
                                }

                                if (InputTokens.it.Tekst.Equals(Language.fKeyEND_IF, StringComparison.CurrentCultureIgnoreCase)) {
                                    // END_IF tokens start with a null BuildInTypeName and get
                                    // string.Empty once matched; a token already marked gives
                                    // E274. END_WHILE, END_REPEAT and END_FOR are marked in the
                                    // same way.
                                    if (InputTokens.it.BuildInTypeName == null) {
                                        // Pops the false pushed at this IF, so ELSE again refers
                                        // to the enclosing construct.
                                        arg.ElseMatchingContext.Pop();

                                        // 'IF a THEN s1 ELSE s2 END_IF' gives: test a into t; JZ
                                        // t, B; s1; JMP X; B:; s2; X:. 'IF a THEN s1 ELSIF c THEN
                                        // s2 END_IF' gives: JZ t, B; s1; JMP E; B:; test c into u;
                                        // JZ u, S; s2; S:; E:.
                                        IfInstr = new VMInstruction(EndIfLabel, null);
                                        IfInstr.InstrType = VMInstrType.itLabel;
                                        StoreResult.AddInstr(IfInstr);

                                        if (JumpEIF) {
                                            IfInstr = new VMInstruction(EndElseLabel, null);
                                            IfInstr.InstrType = VMInstrType.itLabel;

                                            StoreResult.AddInstr(IfInstr);
                                        }

                                        InputTokens.it.BuildInTypeName = string.Empty;
                                        NxtFlag = InputTokens.NextTo();
                                    } else {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E274);
                                    }
                                } else {
                                    // Any other token after the last body gives E0A6.
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A6);
                                }

                                // With optEnableVCParsing in TokenizerFlags a ';' after END_IF is
                                // consumed; the same rule follows END_WHILE, END_REPEAT, END_FOR
                                // and END_CASE.
                                if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing)) {
                                    if ((InputTokens.it.Typ == STTokenType.ttDelimiter) && InputTokens.it.Tekst.Equals(";")) {
                                        NxtFlag = InputTokens.NextTo();
                                    }
                                }

                                break;
                            case Language.fKeyWHILE:
                                StoreResult.FillBeginSourceCodeInfo(BeginSrcInfo, (int)STCompilerSourceCodeInfoMode.scimWhile);

                                bool WhileConditionAlloc = false;
                                // LabelStartWhile is placed before the condition code, so the
                                // condition is evaluated again on each pass; LabelEndWhile follows
                                // the back jump.
                                string LabelStartWhile =    STUtils.GetUniqId(string.Format(":?{0}{1}?C", MasterID.PNazwa, Language.fKeyWHILE));
                                string LabelEndWhile =      STUtils.GetUniqId(string.Format(":?{0}{1}?E", MasterID.PNazwa, Language.fKeyWHILE));
                                VMInstruction WhileInstr = new VMInstruction(LabelStartWhile, null); // startwhile
                                WhileInstr.InstrType = VMInstrType.itLabel;
                                StoreResult.AddInstr(WhileInstr);
                                if (!InputTokens.NextTo()) {
                                    return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                }

                                // WhVal shares InputTokens, so the condition is consumed up to DO.
                                ParserArguments WhVal = GetDefaultParserArgumentsInstance();
                                WhVal.TokenizerFlags = arg.TokenizerFlags;
                                WhVal.OtherFlags = arg.OtherFlags;
                                WhVal.OptimizeLevel = arg.OptimizeLevel;
                                WhVal.GeneratorFlags = arg.GeneratorFlags;
                                WhVal.MainVMFileSpecification = arg.MainVMFileSpecification;
                                WhVal.GlobalRoot = arg.GlobalRoot;
                                WhVal.DefaultLangCode = arg.DefaultLangCode;
                                WhVal.Tokens = InputTokens;

                                int ErrorWhile;
                                TokenList WhileCond = ParseExpression(WhVal, out ErrorWhile);
                                if (ErrorWhile != 0) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A7);
                                }

                                if (!WhileCond.AdjustToZeroItem()) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A8);
                                }

                                STVariable WhileConditionVar;
                                // Single-identifier conditions get a fresh BOOL temporary named
                                // from '?WHILE?C'; other conditions use GetCtlVariableTmp as in
                                // IF.
                                if (WhileCond.IsSimpleSingleIdentifierEx()) {
                                    WhileConditionVar = new STVariable();
                                    WhileConditionVar.Nazwa = STUtils.GetUniqId("?WHILE?C");
                                    WhileConditionVar.VarTypeAsString = Language.fBaseBOOL;
                                    WhileConditionVar.VarType = arg.GlobalRoot.QueryGlobalNameType(WhileConditionVar.VarTypeAsString, out ErrorWhile, STTypeCat.tcVarType) as STAbstractType;
                                    if ((WhileConditionVar.VarType == null) && (ErrorWhile != 2)) {
                                        return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seCantResolveSymbol, WhileConditionVar.VarTypeAsString);
                                    } else if (ErrorWhile == 2) {
                                        return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seIdentifierIsNotType, WhileConditionVar.VarTypeAsString);
                                    }

                                    WhileConditionVar.fAllocSize = WhileConditionVar.VarType.fAllocSize;
                                    WhileConditionVar.fAllocated = WhileConditionVar.VarType.fAllocated;
                                    WhileConditionVar.VarVisibility |= STVariable.vvMergeableVariable;
                                    WhileConditionAlloc = true;
                                } else if (!GetCtlVariableTmp("?" + Language.fKeyIF + "?CTL", arg, MasterID, InputTokens.it.LiniaKodu, out WhileConditionVar, out WhileConditionAlloc)) {
                                    return false;
                                }

                                if (WhileConditionAlloc) {
                                    if (!MasterID.RegisterMemberEx(WhileConditionVar, arg.Errors, InputTokens.it.LiniaKodu)) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E17D, WhileConditionVar.Nazwa));
                                    }
                                }

                                // The DO keyword is checked after the temporary is registered and
                                // before the condition code is emitted.
                                if ((InputTokens.it.Typ != STTokenType.ttKeyword) || !InputTokens.it.Tekst.Equals(Language.fKeyDO, StringComparison.CurrentCultureIgnoreCase)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A7);
                                }

                                if (!ParseCodeExpression(ref WhileConditionVar, StoreResult, MasterID, arg, WhileCond)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A9);
                                }

                                VMInstruction WhileIf = StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimWhile, InputTokens.it, arg.SourceInfo);
                                StoreResult.AddSourceText(BeginSrcInfo, WhileIf, InputTokens);
                                // After the condition code, the condition variable is looked up
                                // again through BrowseIdent by its RNazwa, and that result is what
                                // the JZ reads; a null result or non-zero error gives E0AA.
                                string WhileCondTmpName = WhileConditionVar.RNazwa(MasterID.PNazwa);
                                WhileConditionVar = MasterID.BrowseIdent(WhileCondTmpName, arg.GlobalRoot, out ErrorWhile) as STVariable;
                                if ((WhileConditionVar == null) || (ErrorWhile != 0)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0AA, WhileCondTmpName));
                                }

                                if (!InputTokens.NextTo()) {
                                    return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                }

                                BeginSrcInfo = StoreResult.AddBeginSourceCodeInfo(InputTokens.it, arg.SourceInfo);
                                StoreResult.FillBeginSourceCodeInfo(BeginSrcInfo, (int)STCompilerSourceCodeInfoMode.scimWhileDo);
                                // JZ leaves the loop when the condition is zero.
                                WhileInstr = new VMInstruction();
                                WhileInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJZ);
                                WhileInstr.InstrType = VMInstrType.itStandard;
                                WhileInstr.Operands.Add(new VMOperand(WhileConditionVar.RNazwa(MasterID.PNazwa), null, WhileConditionVar, VMInstrType.itStandard));
                                WhileInstr.Operands.Add(new VMOperand(LabelEndWhile, string.Empty, null, VMInstrType.itLabel));
                                StoreResult.AddInstr(WhileInstr);

                                // do exit instrukcji while
                                tmpToken = new BasicToken(tmpToken);
                                // A copy of the WHILE token with LabelEndWhile in BuildInTypeName
                                // becomes the EXIT target; its text and line also feed the hint
                                // when END_WHILE is missing.
                                tmpToken.BuildInTypeName = LabelEndWhile;
                                arg.ExitLabels.Push(tmpToken);

                                // The innermost CASE's AllowImmConst is saved and cleared for the
                                // body, as for IF.
                                bool NoCaseAllowedPre = true;
                                int CaseCountPre = arg.CaseItems.Count;
                                if (CaseCountPre > 0) {
                                    CaseSTLangItem CaseItmPre = arg.CaseItems.Peek();
                                    NoCaseAllowedPre = CaseItmPre.AllowImmConst;
                                    CaseItmPre.AllowImmConst = false;
                                }

                                // The body is parsed recursively until END_WHILE.
                                if (!ParseCodeSection(MasterID, InputTokens, StoreResult, arg, new string[]{Language.fKeyEND_WHILE})) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0AB);
                                }

                                // A wrong closing keyword, or an END_WHILE already matched, gives
                                // E275 with a hint at the WHILE line taken from the top of
                                // ExitLabels.
                                if ((InputTokens.it.Typ != STTokenType.ttKeyword) || !InputTokens.it.Tekst.Equals(Language.fKeyEND_WHILE, StringComparison.CurrentCultureIgnoreCase)) {
                                    arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E275);
                                    BasicToken RepEx = arg.ExitLabels.Peek();
                                    arg.Errors.ReportHint(RepEx.LiniaKodu, string.Format(Messages.Parser_H00A, RepEx.Tekst));
                                    return false;
                                } else if (InputTokens.it.BuildInTypeName != null) {
                                    arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E275);
                                    BasicToken RepEx = arg.ExitLabels.Peek();
                                    arg.Errors.ReportHint(RepEx.LiniaKodu, string.Format(Messages.Parser_H00A, RepEx.Tekst));
                                    return false;
                                } else {
                                    InputTokens.it.BuildInTypeName = string.Empty;
                                }

                                if (CaseCountPre != arg.CaseItems.Count) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0AC);
                                } else {
                                    if (CaseCountPre > 0) {
                                        arg.CaseItems.Peek().AllowImmConst = NoCaseAllowedPre;
                                    }
                                }

                                // 'WHILE x DO body END_WHILE' gives: C:; test x into t; JZ t, E;
                                // body; JMP C; E:.
                                arg.ExitLabels.Pop();
                                WhileInstr = new VMInstruction();
                                WhileInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJMP);
                                WhileInstr.InstrType = VMInstrType.itStandard;
                                WhileInstr.Operands.Add(new VMOperand(LabelStartWhile, "", null, VMInstrType.itLabel));
                                StoreResult.AddInstr(WhileInstr);

                                WhileInstr = new VMInstruction();
                                WhileInstr.InstrName = LabelEndWhile;
                                WhileInstr.InstrType = VMInstrType.itLabel;
                                StoreResult.AddInstr(WhileInstr);
                                NxtFlag = InputTokens.NextTo();

                                if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing)) {
                                    if (NxtFlag) {
                                        if ((InputTokens.it.Typ == STTokenType.ttDelimiter) && InputTokens.it.Tekst.Equals(";")) { // uwaga moliwe b d !
                                            NxtFlag = InputTokens.NextTo();
                                        }
                                    }
                                }

                                // The closing marker uses the token after END_WHILE, or after its
                                // optional ';'.
                                StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimWhileDo, InputTokens.it, arg.SourceInfo);

                                break;
                            case Language.fKeyREPEAT:
                                StoreResult.FillBeginSourceCodeInfo(BeginSrcInfo, (int)STCompilerSourceCodeInfoMode.scimRepeat);
                                // REPEAT has a start label B before the body and an end label E
                                // after the back jump; E is the target of EXIT.
                                string LabelStartRepeat = STUtils.GetUniqId(string.Format(":?{0}{1}?B", MasterID.PNazwa, Language.fKeyREPEAT));
                                string LabelEndRepeat = STUtils.GetUniqId(string.Format(":?{0}{1}?E", MasterID.PNazwa, Language.fKeyREPEAT));
                                if (!InputTokens.NextTo()) {
                                    return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                }

                                // The source text up to the first body token is attached by that
                                // token's position.
                                StoreResult.AddSourceText(BeginSrcInfo, InputTokens.it.Pozycja, InputTokens); // poza tll wykres
                                VMInstruction RepIfa = new VMInstruction();
                                RepIfa.InstrName = LabelStartRepeat;
                                RepIfa.InstrType = VMInstrType.itLabel;
                                StoreResult.AddInstr(RepIfa);

                                tmpToken = new BasicToken(tmpToken);
                                tmpToken.BuildInTypeName = LabelEndRepeat;
                                arg.ExitLabels.Push(tmpToken);

                                int CaseCountRep = arg.CaseItems.Count;
                                bool NoCaseAllowedRep = true;
                                if (CaseCountRep > 0) {
                                    CaseSTLangItem CaseItmRep = arg.CaseItems.Peek();
                                    NoCaseAllowedRep = CaseItmRep.AllowImmConst;
                                    CaseItmRep.AllowImmConst = false;
                                }

                                // The body is parsed recursively until UNTIL, with the case-label
                                // state saved around it.
                                if (!ParseCodeSection(MasterID, InputTokens, StoreResult, arg, new string[]{Language.fKeyUNTIL})) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0AD);
                                }

                                // UNTIL opens its own marker; the exit entry is popped before the
                                // condition is parsed.
                                BeginSrcInfo = StoreResult.AddBeginSourceCodeInfo(InputTokens.it, arg.SourceInfo);
                                StoreResult.FillBeginSourceCodeInfo(BeginSrcInfo, (int)STCompilerSourceCodeInfoMode.scimUntil);

                                if (CaseCountRep != arg.CaseItems.Count) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0AE);
                                } else {
                                    if (CaseCountRep > 0) {
                                        arg.CaseItems.Peek().AllowImmConst = NoCaseAllowedRep;
                                    }
                                }
                                arg.ExitLabels.Pop();
                                bool RepVarAlloc = false;
                                // Moves past UNTIL to the condition.
                                if (!InputTokens.NextTo()) {
                                    return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                }

                                StoreResult.AddSourceText(BeginSrcInfo, InputTokens.it.Pozycja, InputTokens);
                                ParserArguments UntVarVal = GetDefaultParserArgumentsInstance();
                                UntVarVal.TokenizerFlags = arg.TokenizerFlags;
                                UntVarVal.OtherFlags = arg.OtherFlags;
                                UntVarVal.OptimizeLevel = arg.OptimizeLevel;
                                UntVarVal.GeneratorFlags = arg.GeneratorFlags;
                                UntVarVal.MainVMFileSpecification = arg.MainVMFileSpecification;
                                UntVarVal.GlobalRoot = arg.GlobalRoot;
                                UntVarVal.DefaultLangCode = arg.DefaultLangCode;
                                UntVarVal.Tokens = InputTokens;
                                int ErrorRepeat;
                                // The condition is parsed with UntVarVal and stops on END_REPEAT.
                                TokenList RepCond = ParseExpression(UntVarVal, out ErrorRepeat);
                                if (ErrorRepeat != 0) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0AF);
                                }

                                if (!RepCond.AdjustToZeroItem()) {
                                    return arg.Errors.ReportError(InputTokens.it.Pozycja, Messages.Parser_E17F);
                                }

                                STVariable RepVar;
                                if (RepCond.IsSimpleSingleIdentifierEx()) {
                                    RepVar = new STVariable();
                                    RepVar.Nazwa = STUtils.GetUniqId("?REPUNT?");
                                    RepVar.VarTypeAsString = Language.fBaseBOOL;
                                    RepVar.VarType = arg.GlobalRoot.QueryGlobalNameType(RepVar.VarTypeAsString, out ErrorRepeat, STTypeCat.tcVarType) as STAbstractType;
                                    if ((RepVar.VarType == null) && (ErrorRepeat != 2)) {
                                        return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seCantResolveSymbol, RepVar.VarTypeAsString);
                                    } else if (ErrorRepeat == 2) {
                                        return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seIdentifierIsNotType, RepVar.VarTypeAsString);
                                    }

                                    RepVar.fAllocSize = RepVar.VarType.fAllocSize;
                                    RepVar.fAllocated = RepVar.VarType.fAllocated;
                                    RepVar.VarVisibility |= STVariable.vvMergeableVariable;
                                    RepVarAlloc = true;
                                } else if (!GetCtlVariableTmp("?" + Language.fKeyIF + "?CTL", arg, MasterID, InputTokens.it.LiniaKodu, out RepVar, out RepVarAlloc)) {
                                    return false;
                                }

                                if (RepVarAlloc) {
                                    if (!MasterID.RegisterMemberEx(RepVar, arg.Errors, InputTokens.it.LiniaKodu)) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E17D, RepVar.Nazwa));
                                    }
                                }

                                // END_REPEAT must follow the condition and must not be matched
                                // already (E0AF, E289); the hint points at the REPEAT line through
                                // tmpToken.
                                if ((InputTokens.it.Typ != STTokenType.ttKeyword) || !InputTokens.it.Tekst.Equals(Language.fKeyEND_REPEAT, StringComparison.CurrentCultureIgnoreCase)) {
                                    arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0AF);
                                    BasicToken RepEx = tmpToken;
                                    arg.Errors.ReportHint(RepEx.LiniaKodu, string.Format(Messages.Parser_H00A, RepEx.Tekst));
                                    return false;
                                } else if (InputTokens.it.BuildInTypeName != null) {
                                    arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E289);
                                    BasicToken RepEx = tmpToken;
                                    arg.Errors.ReportHint(RepEx.LiniaKodu, string.Format(Messages.Parser_H00A, RepEx.Tekst));
                                    return false;
                                } else {
                                    InputTokens.it.BuildInTypeName = string.Empty;
                                }

                                // 'REPEAT body UNTIL c END_REPEAT' gives: B:; body; test c into t;
                                // JZ t, B; E:. The body runs again while c is zero and falls
                                // through once it is non-zero.
                                if (!ParseCodeExpression(ref RepVar, StoreResult, MasterID, arg, RepCond)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0B0);
                                }

                                RepIfa = new VMInstruction();
                                RepIfa.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJZ);
                                RepIfa.InstrType = VMInstrType.itStandard;
                                RepIfa.Operands.Add(new VMOperand(RepVar.RNazwa(MasterID.PNazwa), "", RepVar, VMInstrType.itStandard));
                                RepIfa.Operands.Add(new VMOperand(LabelStartRepeat, "", null, VMInstrType.itLabel));
                                StoreResult.AddInstr(RepIfa);
                                RepIfa = new VMInstruction();
                                RepIfa.InstrName = LabelEndRepeat;
                                RepIfa.InstrType = VMInstrType.itLabel;
                                StoreResult.AddInstr(RepIfa);
                                StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimUntil, InputTokens.it, arg.SourceInfo);
                                StoreResult.AddEndSourceCodeInfo((int)STCompilerSourceCodeInfoMode.scimRepeat, InputTokens.it, arg.SourceInfo);
                                NxtFlag = InputTokens.NextTo();

                                if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing)) {
                                    if (NxtFlag && (InputTokens.it.Typ == STTokenType.ttDelimiter) && InputTokens.it.Tekst.Equals(";")) {
                                        NxtFlag = InputTokens.NextTo();
                                    }
                                }

                                break;
                            // FOR END_FOR
                            case Language.fKeyFOR:
                                // FOR must be followed by the loop variable's identifier; anything
                                // else gives a standard identifier-expected error.
                                if (!InputTokens.NextTo()) {
                                    return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                }

                                if (InputTokens.it.Typ != STTokenType.ttIdentifier) {
                                    return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seIdentifierExpected);
                                }

                                BasicToken ForName = InputTokens.it;
                                // The loop variable must be a direct member of MasterID; names
                                // reachable only through BrowseIdent are rejected.
                                STVariable ForLoopVar = MasterID.GetIdentifierByName(InputTokens.it.Tekst) as STVariable;
                                if (ForLoopVar == null) {
                                    return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seIdentifierCantBeResolved, InputTokens.it.Tekst);
                                }

                                // ':=' is matched as an operator with Language.fTermASSIGN; E0B1
                                // otherwise.
                                if (!InputTokens.NextTo(STTokenType.ttOperator, Language.fTermASSIGN)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0B1);
                                }

                                InputTokens.NextTo(); // skok do poczatku wyr.
                                bool ForToFound;
                                // Tokens up to TO form the start value, assigned to the loop
                                // variable once before the loop label.
                                TokenList ForInitTokens = InputTokens.ExtractPartTo(out ForToFound, Language.fKeyTO);
                                if (!ForToFound) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0B2);
                                }

                                if (!ForInitTokens.AdjustToZeroItem()) {
                                    return arg.Errors.ReportError(InputTokens.it.Pozycja, Messages.Parser_E17F);
                                }

                                if (!ParseCodeExpression(ref ForLoopVar, StoreResult, MasterID, arg, ForInitTokens)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0B3);
                                }

                                if (!InputTokens.NextTo()) {
                                    return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                }

                                // Tokens up to BY or DO form the upper bound; the current token
                                // then tells which keyword was found.
                                TokenList ForHiValIni = InputTokens.ExtractPartTo(out ForToFound, Language.fKeyBY, Language.fKeyDO);
                                if (!ForToFound) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0B4);
                                }

                                TokenList ForLoopTokens;
                                if (InputTokens.it.Tekst.Equals(Language.fKeyBY, StringComparison.CurrentCultureIgnoreCase)) {
                                    if (!InputTokens.NextTo()) {
                                        return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                    }

                                    ForLoopTokens = InputTokens.ExtractPartTo(out ForToFound, Language.fKeyDO);
                                    if (!ForToFound) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0A7);
                                    }
                                } else {
                                    // Without BY the step is a single immediate '1' typed with the
                                    // shortest unique name of the loop variable's type.
                                    int ForTypeError;
                                    ForLoopTokens = new TokenList(InputTokens);
                                    BasicToken ForIncr = new BasicToken(InputTokens.it);
                                    ForIncr.Tekst = "1";
                                    ForIncr.Typ = STTokenType.ttImmConstant;
                                    ForIncr.BuildInTypeName = arg.GlobalRoot.ShortestUniqueTypeName(ForLoopVar.VarType, out ForTypeError);
                                    ForLoopTokens.Lista.Add(ForIncr);
                                }

                                if (!InputTokens.NextTo()) {
                                    return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                }

                                bool AdjResult = ForLoopTokens.AdjustToZeroItem();
                                if (!AdjResult) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0B5);
                                }

                                // The step is evaluated at compile time through a temporary
                                // '?FOR_INC' variable of the loop variable's type, with visibility
                                // 0x100004 and the step tokens as init tokens.
                                STVariable ForLoopCounter = new STVariable();
                                ForLoopCounter.Nazwa = STUtils.GetUniqId("?FOR_INC");
                                ForLoopCounter.VarType = ForLoopVar.VarType;
                                ForLoopCounter.VarTypeAsString = ForLoopVar.VarTypeAsString;
                                ForLoopCounter.VarVisibility = 0x100004;
                                ForLoopCounter.fAllocSize = ForLoopVar.fAllocSize;
                                ForLoopCounter.fAllocated = ForLoopVar.fAllocated;
                                ForLoopCounter.fInitTokens = ForLoopTokens;
                                ForLoopCounter.fSourceCodeInfo = ForLoopVar.fSourceCodeInfo;
                                ForLoopCounter.fSrcLineOffset = InputTokens.it.LiniaKodu;
                                if (!MasterID.RegisterMemberEx(ForLoopCounter, arg.Errors, InputTokens.it.LiniaKodu)) {
                                    return false;
                                }

                                if (!SubEvalConstant(ForLoopCounter, new Stack<STVariable>(), ForLoopCounter.ParentObject, arg)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0B6));
                                }

                                int ForIncrVal;
                                // The step's ConstValue must parse as an integer (E0B7) and be
                                // non-zero (E0B8); its sign chooses the comparison below.
                                if (!ParseInt(ForLoopCounter.ConstValue, out ForIncrVal, arg.GlobalRoot)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0B7));
                                }
                                
                                if (ForIncrVal == 0) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0B8);
                                }

                                KeyValPair ConstVal = new KeyValPair();
                                ConstVal.Value = ForLoopCounter.ConstValue;
                                ConstVal.TypeVal = ForLoopCounter.VarType;

                                STVariable ForLoop2VarIni;
                                // GetConstVariableFor returns a variable for the step constant;
                                // when it is not the temporary, the temporary is unregistered,
                                // detached from its parent and replaced.
                                if (!GetConstVariableFor(ConstVal, MasterID, InputTokens.it.LiniaKodu, arg, out ForLoop2VarIni)) {
                                    return false;
                                }

                                if (ForLoop2VarIni != ForLoopCounter) {
                                    if (!MasterID.UnregisterElement(ForLoopCounter)) {
                                        return false;
                                    }

                                    ForLoopCounter.ParentObject = null;
                                    ForLoopCounter = ForLoop2VarIni;
                                }

                                // loop start label
                                string LabelLoopStart = STUtils.GetUniqId(string.Format(":?{0}{1}?C", MasterID.PNazwa, Language.fKeyFOR));
                                string LabelLoopEnd = STUtils.GetUniqId(string.Format(":?{0}{1}?L", MasterID.PNazwa, Language.fKeyFOR));

                                VMInstruction ControlInit = new VMInstruction();
                                ControlInit.InstrName = LabelLoopStart;
                                ControlInit.InstrType = VMInstrType.itLabel;
                                // LabelLoopStart precedes the bound test, so the upper bound
                                // expression is evaluated again on each pass.
                                StoreResult.AddInstr(ControlInit);

                                STVariable ForCtlVar; 
                                bool IfForAlloc;
                                if (!GetCtlVariableTmp("?" + Language.fKeyIF + "?CTL", arg, MasterID, InputTokens.it.LiniaKodu, out ForCtlVar, out IfForAlloc)) {
                                    return false;
                                }

                                if (IfForAlloc) {
                                    if (!MasterID.RegisterMemberEx(ForCtlVar, arg.Errors, InputTokens.it.LiniaKodu)) {
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E17D, ForCtlVar.Nazwa));
                                    }
                                }

                                // The bound test is built around the bound tokens: the loop
                                // variable, '<=' for a positive step or '>=' for a negative one,
                                // and brackets. 'FOR i := 0 TO n - 1 BY -2' gives 'i >= ( n - 1
                                // )'.
                                ForHiValIni.Lista.Insert(0, ForName);
                                BasicToken ForIF = new BasicToken(ForName);

                                if (ForIncrVal > 0) {
                                    ForIF.Tekst = "<=";
                                    ForIF.Typ = STTokenType.ttOperator;
                                } else {
                                    ForIF.Tekst = ">=";
                                    ForIF.Typ = STTokenType.ttOperator;
                                }

                                ForHiValIni.Lista.Insert(1, ForIF);
                                
                                ForIF = new BasicToken(ForIF);
                                ForIF.Typ = STTokenType.ttDelimiter;
                                ForIF.Tekst = "(";
                                ForHiValIni.Lista.Insert(2, ForIF);
                                ForIF = new BasicToken(ForIF);
                                ForIF.Typ = STTokenType.ttDelimiter;
                                ForIF.Tekst = ")";
                                ForHiValIni.Lista.Add(ForIF);
                                ForHiValIni.AdjustToZeroItem();

                                if (!ParseCodeExpression(ref ForCtlVar, StoreResult, MasterID, arg, ForHiValIni)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0B9);
                                }

                                // JZ leaves the loop when the bound test is zero.
                                ControlInit = new VMInstruction();
                                ControlInit.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJZ);
                                ControlInit.InstrType = VMInstrType.itStandard;
                                ControlInit.Operands.Add(new VMOperand(ForCtlVar.RNazwa(MasterID.PNazwa), null, ForCtlVar, VMInstrType.itStandard));
                                ControlInit.Operands.Add(new VMOperand(LabelLoopEnd, null, null, VMInstrType.itLabel));
                                StoreResult.AddInstr(ControlInit);

                                // EXIT inside the body jumps to LabelLoopEnd.
                                BasicToken ExitsLabelJMP = new BasicToken(tmpToken);
                                ExitsLabelJMP.BuildInTypeName = LabelLoopEnd;
                                arg.ExitLabels.Push(ExitsLabelJMP);

                                int CaseCountFor = arg.CaseItems.Count;
                                bool NoCaseAllowedFor = true;
                                if (CaseCountFor > 0) {
                                    CaseSTLangItem CaseItmFor = arg.CaseItems.Peek();
                                    NoCaseAllowedFor = CaseItmFor.AllowImmConst;
                                    CaseItmFor.AllowImmConst = false;
                                }

                                // The body is parsed recursively until END_FOR, with the
                                // case-label state saved around it.
                                if (!ParseCodeSection(MasterID, InputTokens, StoreResult, arg, new string[]{Language.fKeyEND_FOR})) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0BA);
                                }

                                // This compares case-insensitively, like the END_WHILE check.
                                if ((InputTokens.it.Typ != STTokenType.ttKeyword) || !InputTokens.it.Tekst.Equals(Language.fKeyEND_FOR, StringComparison.CurrentCultureIgnoreCase)) {
                                    arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E253, MasterID.PNazwa));
                                    BasicToken RepEx = arg.ExitLabels.Peek();
                                    arg.Errors.ReportHint(RepEx.LiniaKodu, string.Format(Messages.Parser_H00A, RepEx.Tekst));
                                    return false;
                                } else if (InputTokens.it.BuildInTypeName != null) {
                                    arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E253, MasterID.PNazwa));
                                    BasicToken RepEx = arg.ExitLabels.Peek();
                                    arg.Errors.ReportHint(RepEx.LiniaKodu, string.Format(Messages.Parser_H00A, RepEx.Tekst));
                                    return false;
                                } else {
                                    InputTokens.it.BuildInTypeName = string.Empty;
                                }

                                if (CaseCountFor != arg.CaseItems.Count) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0BB);
                                } else {
                                    if (CaseCountFor > 0) {
                                        arg.CaseItems.Peek().AllowImmConst = NoCaseAllowedFor;
                                    }
                                }

                                arg.ExitLabels.Pop();

                                // The increment reuses ForHiValIni as 'i + step', where step is
                                // the constant variable found above, and assigns it to the loop
                                // variable.
                                ForHiValIni.Lista.Clear();
                                ForIF = new BasicToken(ForName);
                                ForIF.Typ = STTokenType.ttOperator;
                                ForIF.Tekst = "+";
                                ForHiValIni.Lista.Add(ForName);
                                ForHiValIni.Lista.Add(ForIF);
                                ForIF = new BasicToken(ForName);
                                ForIF.Typ = STTokenType.ttIdentifier;
                                ForIF.Tekst = ForLoopCounter.Nazwa;
                                ForHiValIni.Lista.Add(ForIF);
                                
                                if (!ParseCodeExpression(ref ForLoopVar, StoreResult, MasterID, arg, ForHiValIni)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0BC, ForName.Tekst));
                                }

                                // 'FOR i := 0 TO 9 DO body END_FOR' gives: i := 0; C:; t := i <= (
                                // 9 ); JZ t, L; body; i := i + step; JMP C; L:.
                                ControlInit = new VMInstruction();
                                ControlInit.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJMP);
                                ControlInit.InstrType = VMInstrType.itStandard;
                                ControlInit.Operands.Add(new VMOperand(LabelLoopStart, null, null, VMInstrType.itLabel));
                                StoreResult.AddInstr(ControlInit);

                                ControlInit = new VMInstruction();
                                ControlInit.InstrName = LabelLoopEnd;
                                ControlInit.InstrType = VMInstrType.itLabel;
                                StoreResult.AddInstr(ControlInit);
                                NxtFlag = InputTokens.NextTo();

                                if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing)) {
                                    if (NxtFlag && (InputTokens.it.Typ == STTokenType.ttDelimiter) && InputTokens.it.Tekst.Equals(";")) {
                                        NxtFlag = InputTokens.NextTo();
                                    }
                                }

                                break;
                            // pocztek case
                            case Language.fKeyCASE:
                                // The CASE state lives in a CaseSTLangItem pushed on
                                // arg.CaseItems; the body is parsed by this same loop, with
                                // immediate constants opening branches until END_CASE pops it.
                                CaseSTLangItem NewCaseItm = new CaseSTLangItem();
                                NewCaseItm.fSourceCodeInfo = arg.SourceInfo;
                                NewCaseItm.fSrcLineOffset = InputTokens.it.LiniaKodu;
                                if (!InputTokens.NextTo()) {
                                    return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                }

                                if (arg.ElseMatchingContext == null) {
                                    arg.ElseMatchingContext = new Stack<bool>();
                                }

                                // Pushing true makes an ELSE met at this CASE's level its default
                                // branch rather than the end of an enclosing IF body.
                                arg.ElseMatchingContext.Push(true);

                                // AllowImmConst starts true; nested IF, WHILE, REPEAT and FOR
                                // bodies clear it so their constants are not read as labels.
                                NewCaseItm.AllowImmConst = true;

                                // CaseArg shares InputTokens; the selector expression is consumed
                                // up to OF.
                                ParserArguments CaseArg = new ParserArguments();
                                CaseArg.OtherFlags = arg.OtherFlags;
                                CaseArg.TokenizerFlags = arg.TokenizerFlags;
                                CaseArg.CurrentPrefix = arg.CurrentPrefix;
                                CaseArg.SourceInfo = arg.SourceInfo;
                                CaseArg.Tokens = InputTokens;
                                CaseArg.Errors = arg.Errors;
                                CaseArg.CompilerWidth = arg.CompilerWidth;
                                CaseArg.GeneratorFlags = arg.GeneratorFlags;
                                int ErrorCase;
                                TokenList CaseValue = ParseExpression(CaseArg, out ErrorCase);
                                if (ErrorCase != 0) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0BD, ErrorCase));
                                }

                                // A false AdjustToZeroItem is only reported, and parsing
                                // continues.
                                if (!CaseValue.AdjustToZeroItem()) {
                                    arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0BE);
                                }

                                // The selector gets a unique temporary name and the CASE a unique
                                // end label.
                                string SeleCaseLabel = STUtils.GetUniqId("?CASE?SEL");
                                NewCaseItm.EndCaseLabel = STUtils.GetUniqId(string.Format(":?{0}?CASE?END", MasterID.PNazwa)); // ### Mod do programu

                                STVariable CaseVar = new STVariable();
                                CaseVar.Nazwa = SeleCaseLabel;
                                CaseVar.VarVisibility = STVariable.vvMergeableVariable;
                                // The selector code is compiled into CaseVar, passed by reference
                                // with an extra true argument; afterwards CaseVar carries the
                                // selector's type.
                                if (!ParseCodeExpression(ref CaseVar, StoreResult, MasterID, arg, CaseValue, true)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0BF));
                                }

                                // Only selectors in the INT or UINT category are accepted; any
                                // other category leaves the switch and gives E0C0.
                                CategoryType Cat = arg.GlobalRoot.GetCategoryType(CaseVar.VarType);
                                switch (Cat) {
                                    case CategoryType.ctINTType:
                                    case CategoryType.ctUINTType:
                                        // CaseVar is registered only when it still has the
                                        // generated name, that is when the call did not replace it
                                        // with another variable.
                                        if (CaseVar.Nazwa.Equals(SeleCaseLabel, StringComparison.Ordinal)) {
                                            if (!MasterID.RegisterMemberEx(CaseVar, arg.Errors, InputTokens.it.LiniaKodu)) {
                                                return false;
                                            }
                                        }

                                        // The selector must be followed by OF; E0C1 otherwise.
                                        if ((InputTokens.it.Typ != STTokenType.ttKeyword) || !InputTokens.it.Tekst.Equals(Language.fKeySTCaseOF, StringComparison.CurrentCultureIgnoreCase)) {
                                            return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0C1);
                                        }

                                        if (!InputTokens.NextTo()) {
                                            return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                        }

                                        NewCaseItm.SelectorVar = CaseVar;
                                        // InternalBoolVar, a registered BOOL temporary, receives
                                        // the result of each label comparison of this CASE.
                                        NewCaseItm.InternalBoolVar = new STVariable();
                                        NewCaseItm.InternalBoolVar.Nazwa = STUtils.GetUniqId(string.Format("?{0}_CSESTM", MasterID.PNazwa).Replace('.', '_'));
                                        NewCaseItm.InternalBoolVar.VarTypeAsString = Language.fBaseBOOL;
                                        NewCaseItm.InternalBoolVar.VarType = arg.GlobalRoot.QueryGlobalNameType(NewCaseItm.InternalBoolVar.VarTypeAsString, out ErrorCase, STTypeCat.tcVarType) as STAbstractType;
                                        if ((NewCaseItm.InternalBoolVar.VarType == null) && (ErrorCase != 2)) {
                                            return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seCantResolveSymbol, NewCaseItm.InternalBoolVar.VarTypeAsString);
                                        } else if (ErrorCase == 2) {
                                            return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seIdentifierIsNotType, NewCaseItm.InternalBoolVar.VarTypeAsString);
                                        }

                                        NewCaseItm.InternalBoolVar.fAllocSize = NewCaseItm.InternalBoolVar.VarType.fAllocSize;
                                        NewCaseItm.InternalBoolVar.fAllocated = NewCaseItm.InternalBoolVar.VarType.fAllocated;
                                        if(!MasterID.RegisterMemberEx(NewCaseItm.InternalBoolVar, arg.Errors, InputTokens.it.LiniaKodu)) {return false;}

                                        NewCaseItm.Locked = false;
                                        arg.CaseItems.Push(NewCaseItm);
                                        // continue: the cursor is already past OF, on the first
                                        // label.
                                        continue;
                                }

                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0C0);
                            // elsif case
                            case Language.fKeyELSE:
                                // An ELSE reaching this point is the default branch of the
                                // innermost CASE; with no CASE open it gives E0C2.
                                CaseSTLangItem EarlyCase = null;
                                if (arg.CaseItems.Count > 0) {
                                    EarlyCase = arg.CaseItems.Peek();
                                } else {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0C2);
                                }

                                // A second ELSE gives E0C3 with the line of the CASE.
                                if (EarlyCase.Locked) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0C3, EarlyCase.fSrcLineOffset));
                                }

                                // ELSE with AllowImmConst cleared, for example inside a WHILE body
                                // nested in a case branch, gives E0C4 listing the expected ending
                                // keywords.
                                if (!EarlyCase.AllowImmConst) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0C4, string.Join(@""", """, EndingKeywords)));
                                }

                                // When a branch already exists, it is closed with a jump to the
                                // end label.
                                if (EarlyCase.DefinedEntrys.Count > 0) {
                                    VMInstruction JmpEndCase = new VMInstruction();
                                    JmpEndCase.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJMP);
                                    JmpEndCase.InstrType = VMInstrType.itStandard;
                                    JmpEndCase.Operands.Add(new VMOperand(EarlyCase.EndCaseLabel, null, null, VMInstrType.itLabel));
                                    StoreResult.AddInstr(JmpEndCase);
                                }

                                // Locked stops further labels and a second ELSE.
                                EarlyCase.Locked = true;
                                bool NotMatchedFound;
                                // The label the last failing test jumps to is placed here, so an
                                // unmatched selector lands on the default statements; when none is
                                // found, E0C5.
                                string LstNotMachtedLabel = EarlyCase.LastNotMatchedLabel(out NotMatchedFound);
                                if (!NotMatchedFound) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0C5);
                                }

                                VMInstruction NotMatchedEntry = new VMInstruction();
                                NotMatchedEntry.InstrType = VMInstrType.itLabel;
                                NotMatchedEntry.InstrName = LstNotMachtedLabel;
                                StoreResult.AddInstr(NotMatchedEntry);
                                NxtFlag = InputTokens.NextTo();

                                // An optional ForceDefault directive right after ELSE is skipped.
                                if (NxtFlag) {
                                    bool ForceParam = CheckIsDirective(InputTokens.it, Language.fDyrektywaForceDefault, false);
                                    if (ForceParam) {
                                        NxtFlag = InputTokens.NextTo();
                                    }
                                }

                                break;
                            // koniec case
                            case Language.fKeyEND_CASE:
                                // END_CASE pops the innermost CASE; with none open it gives E0C6.
                                CaseSTLangItem CaseItmE = null;
                                if (arg.CaseItems.Count > 0) {
                                    CaseItmE = arg.CaseItems.Pop();
                                } else {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0C6);
                                }

                                // END_CASE with AllowImmConst cleared, i.e. inside a nested loop
                                // or IF body of a branch, gives E0C7.
                                if (!CaseItmE.AllowImmConst) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0C7, string.Join(@""", """, EndingKeywords)));
                                }

                                // Without ELSE the last failing test's label is placed just before
                                // the end label, so an unmatched selector skips to the end.
                                if (!CaseItmE.Locked) { // Automatically adding else
                                    CaseItmE.Locked = true;
                                    bool NotPreMatchedFound;
                                    string LstNotPreMachtedLabel = CaseItmE.LastNotMatchedLabel(out NotPreMatchedFound);
                                    if (NotPreMatchedFound) {
                                        VMInstruction NotMatchedPreEntry = new VMInstruction();
                                        NotMatchedPreEntry.InstrType = VMInstrType.itLabel;
                                        NotMatchedPreEntry.InstrName = LstNotPreMachtedLabel;
                                        StoreResult.AddInstr(NotMatchedPreEntry);
                                    }
                                } 

                                // The end label is the target of the jump that closes every
                                // branch.
                                VMInstruction EndCase = new VMInstruction();
                                EndCase.InstrType = VMInstrType.itLabel;
                                EndCase.InstrName = CaseItmE.EndCaseLabel;
                                StoreResult.AddInstr(EndCase);
                                NxtFlag = InputTokens.NextTo();
                                if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing)) {
                                    if (NxtFlag) {
                                        if ((InputTokens.it.Typ == STTokenType.ttDelimiter) && InputTokens.it.Tekst.Equals(";")) {
                                            NxtFlag = InputTokens.NextTo();
                                        }
                                    }
                                }

                                // Pops the true pushed at CASE.
                                arg.ElseMatchingContext.Pop();
                                break;
                            default:
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0C8, InputTokens.it.Tekst));
                        }
                        break;
                    case STTokenType.ttDelimiter:
                        switch (InputTokens.it.Tekst) {
                            // An empty statement ';' emits a NOP.
                            case ";":
                                VMInstruction NopInstr = new VMInstruction();
                                NopInstr.InstrType = VMInstrType.itStandard;
                                NopInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrNOP);
                                StoreResult.AddInstr(NopInstr);
                                break;
                            default:
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0C9, InputTokens.it.Tekst));
                        }

                        NxtFlag = InputTokens.NextTo();
                        break;
                    case STTokenType.ttOperator:
                        // "@name" marks a variable with the vvGlobalShadow bit to be synced with its
                        // global copy after the next assignment. Nothing is emitted at this point.
                        if (InputTokens.it.Tekst.Equals("@", StringComparison.InvariantCulture)) { // pointer '@'
                            // The '@' must be followed by a name, resolved through BrowseIdent
                            // from MasterID.
                            NxtFlag = InputTokens.NextTo();
                            if (!NxtFlag) {
                                return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                            }

                            int PtrError;
                            // The name must resolve to a variable with the vvGlobalShadow bit; an
                            // unresolved name gives a standard error and a variable without the
                            // bit gives E0CA.
                            PreViolatedVar = MasterID.BrowseIdent(InputTokens.it.Tekst, arg.GlobalRoot, out PtrError) as STVariable;
                            if (PreViolatedVar == null) {
                                return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seIdentifierCantBeResolved, InputTokens.it.Tekst);
                            } else if (!CPD_Objs.HasBitSet(PreViolatedVar.VarVisibility, STVariable.vvGlobalShadow)) {
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0CA, PreViolatedVar.PNazwa));
                            }

                            // The cursor stays on the name, so the next turn parses 'name := ...'
                            // as an ordinary assignment, after which the sync is emitted.
                            PreViolatedCode = InputTokens.it.LiniaKodu;
                        } else {
                            // Any other operator at statement start gives E0CB.
                            return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0CB, InputTokens.it.Tekst));
                        }

                        break;
                    case STTokenType.ttImmConstant:
                        CaseSTLangItem CaseStItm = null;   
                        CaseSTLangEntry CaseItmEntry = null;
                        // An immediate constant at statement start is a CASE label; outside a CASE
                        // it gives E0CC.
                        if (arg.CaseItems.Count > 0) {
                            CaseStItm = arg.CaseItems.Peek();
                        } else {
                            return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0CC);
                        }

                        // Labels after ELSE give E0CD.
                        if (CaseStItm.Locked) {
                            return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0CD);
                        }

                        // Labels inside a nested loop or IF body, where AllowImmConst is cleared,
                        // give E0CE.
                        if (!CaseStItm.AllowImmConst) {
                            return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0CE, string.Join(@""", """, EndingKeywords), InputTokens.it.Tekst));
                        }

                        // For each label after the first branch, the previous branch ends with a
                        // jump to the end label and the label its failing tests jump to is placed
                        // before the new tests.
                        if (CaseStItm.DefinedEntrys.Count > 0) {
                            VMInstruction AutomaticElseEntry = new VMInstruction();
                            AutomaticElseEntry.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJMP);
                            AutomaticElseEntry.InstrType = VMInstrType.itStandard;
                            AutomaticElseEntry.Operands.Add(new VMOperand(CaseStItm.EndCaseLabel, null, null, VMInstrType.itLabel));
                            StoreResult.AddInstr(AutomaticElseEntry);
                            AutomaticElseEntry = new VMInstruction();
                            // NxtFlag doubles as the found flag here; a missing label gives E0CF.
                            AutomaticElseEntry.InstrName = CaseStItm.LastNotMatchedLabel(out NxtFlag);
                            if (!NxtFlag) {
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0CF);
                            }
                            AutomaticElseEntry.InstrType = VMInstrType.itLabel;
                            StoreResult.AddInstr(AutomaticElseEntry);
                        }

                        bool MultiCaseFlg = true;
                        int ErrorCaseConst;
                        List<CaseSTLangEntry> MultiCase = new List<CaseSTLangEntry>();
                        // Reads the label list up to ':'. Each value is typed by its
                        // BuildInTypeName and becomes a constant variable through
                        // GetConstVariableFor; '..' makes a range with a second constant as
                        // HighBound.
                        while (MultiCaseFlg && ((InputTokens.it.Typ != STTokenType.ttOperator) && !InputTokens.it.Tekst.Equals(Language.fTermCOLON, StringComparison.Ordinal))) {
                            CaseItmEntry = new CaseSTLangEntry();
                            CaseItmEntry.fSourceCodeInfo = arg.SourceInfo;
                            CaseItmEntry.fSrcLineOffset = InputTokens.it.LiniaKodu;
                            KeyValPair LowBoundKVPair = new KeyValPair();
                            LowBoundKVPair.Value = InputTokens.it.Tekst;
                            LowBoundKVPair.TypeVal = arg.GlobalRoot.QueryGlobalNameType(InputTokens.it.BuildInTypeName, out ErrorCaseConst, STTypeCat.tcVarType) as STAbstractType;
                            if (LowBoundKVPair.TypeVal == null) {
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0D0, ErrorCaseConst));
                            }

                            if (!GetConstVariableFor(LowBoundKVPair, MasterID, InputTokens.it.LiniaKodu, arg, out CaseItmEntry.LowBound)) {
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0D1);
                            }

                            MultiCaseFlg = InputTokens.NextTo();
                            if (!MultiCaseFlg) {return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);}
                            // ',' ends a single value; '..' starts a range whose upper bound must
                            // be an immediate (E0D2); anything other than ':' gives E0D5.
                            if ((InputTokens.it.Typ == STTokenType.ttDelimiter) && InputTokens.it.Tekst.Equals(",", StringComparison.Ordinal)) {
                                CaseItmEntry.EntryType = CaseSTLangEntryType.etSingle;
                            } else if ((InputTokens.it.Typ == STTokenType.ttDelimiter) && InputTokens.it.Tekst.Equals("..", StringComparison.Ordinal)) {
                                if (!InputTokens.NextTo()) {return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);}
                                if (InputTokens.it.Typ != STTokenType.ttImmConstant) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0D2);
                                }
                                CaseItmEntry.EntryType = CaseSTLangEntryType.etRange;
                                LowBoundKVPair.Value = InputTokens.it.Tekst;
                                LowBoundKVPair.TypeVal = arg.GlobalRoot.QueryGlobalNameType(InputTokens.it.BuildInTypeName, out ErrorCaseConst, STTypeCat.tcVarType) as STAbstractType;
                                if (LowBoundKVPair.TypeVal == null) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0D3, ErrorCaseConst));
                                }

                                if (!GetConstVariableFor(LowBoundKVPair, MasterID, InputTokens.it.LiniaKodu, arg, out CaseItmEntry.HighBound)) {
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0D4);
                                }

                                MultiCaseFlg = InputTokens.NextTo();
                            } else if ((InputTokens.it.Typ != STTokenType.ttOperator) || !InputTokens.it.Tekst.Equals(Language.fTermCOLON, StringComparison.Ordinal)) {
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0D5);
                            }

                            // A ',' is skipped so the loop reads the next value; after a range the
                            // cursor stands on ',' or ':'.
                            if ((InputTokens.it.Typ == STTokenType.ttDelimiter) && (InputTokens.it.Tekst.Equals(",", StringComparison.Ordinal) || InputTokens.it.Tekst.Equals("..", StringComparison.Ordinal))) {
                                MultiCaseFlg = InputTokens.NextTo();
                            } else if ((InputTokens.it.Typ != STTokenType.ttOperator) || !InputTokens.it.Tekst.Equals(Language.fTermCOLON, StringComparison.Ordinal)) {
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0D6);
                            }

                            // Each value gets its own entry label and leave label and is added to
                            // the CASE's DefinedEntrys and to this branch's MultiCase.
                            CaseItmEntry.ThisCaseEntryLabel = STUtils.GetUniqId(string.Format(":?{0}?ENTCSE", MasterID.PNazwa));
                            CaseItmEntry.LeaveCaseEntryLabel = STUtils.GetUniqId(string.Format(":?{0}?LEACSE", MasterID.PNazwa));
                            CaseStItm.DefinedEntrys.Add(CaseItmEntry);
                            MultiCase.Add(CaseItmEntry);
                        }

                        if (!MultiCaseFlg) {return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);}
                        if ((InputTokens.it.Typ != STTokenType.ttOperator) && !InputTokens.it.Tekst.Equals(Language.fTermCOLON, StringComparison.Ordinal)) {
                            return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E074);
                        }

                        // Moves past ':' to the first statement of the branch, which the following
                        // turns parse.
                        NxtFlag = InputTokens.NextTo();
                        if (!NxtFlag) {return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);}
                        VMInstruction CaseSelector;
                        if (MultiCase.Count == 1) {
                            switch (CaseItmEntry.EntryType) {
                                // One single value emits 'EQ f, v, sel' then 'JZ f, Leave', with f
                                // the InternalBoolVar, so a different selector skips the branch.
                                case CaseSTLangEntryType.etSingle:
                                    CaseSelector = new VMInstruction();
                                    CaseSelector.InstrName = MakeNamespaceIdent(fDefNamespace, Language.fVMInstrEQ);
                                    CaseSelector.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                    CaseSelector.Operands.Add(new VMOperand(CaseItmEntry.LowBound.RNazwa(MasterID.PNazwa), null, CaseItmEntry.LowBound, VMInstrType.itStandard));
                                    CaseSelector.Operands.Add(new VMOperand(CaseStItm.SelectorVar.RNazwa(MasterID.PNazwa), null, CaseStItm.SelectorVar, VMInstrType.itStandard));
                                    StoreResult.AddInstr(CaseSelector);
                                    CaseSelector = new VMInstruction();
                                    CaseSelector.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJZ);
                                    CaseSelector.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                    CaseSelector.Operands.Add(new VMOperand(CaseItmEntry.LeaveCaseEntryLabel, null, null, VMInstrType.itLabel));
                                    StoreResult.AddInstr(CaseSelector);
                                    break;
                                // One range emits GE of selector and LowBound, then LE of selector
                                // and HighBound, each followed by JZ to the leave label, so '2..5'
                                // runs the branch only for selectors from 2 to 5.
                                case CaseSTLangEntryType.etRange:
                                    VMInstruction CaseSelLow = new VMInstruction();
                                    CaseSelLow.InstrName = MakeNamespaceIdent(fDefNamespace, Language.fVMInstrGE);
                                    CaseSelLow.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                    CaseSelLow.Operands.Add(new VMOperand(CaseStItm.SelectorVar.RNazwa(MasterID.PNazwa), null, CaseStItm.SelectorVar, VMInstrType.itStandard));
                                    CaseSelLow.Operands.Add(new VMOperand(CaseItmEntry.LowBound.RNazwa(MasterID.PNazwa), null, CaseItmEntry.LowBound, VMInstrType.itStandard));
                                    StoreResult.AddInstr(CaseSelLow);
                                    CaseSelLow = new VMInstruction();
                                    CaseSelLow.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJZ);
                                    CaseSelLow.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                    CaseSelLow.Operands.Add(new VMOperand(CaseItmEntry.LeaveCaseEntryLabel, null, null, VMInstrType.itLabel));
                                    StoreResult.AddInstr(CaseSelLow);
                                    VMInstruction CaseSelHigh = new VMInstruction();
                                    CaseSelHigh.InstrName = MakeNamespaceIdent(fDefNamespace, Language.fVMInstrLE);
                                    CaseSelHigh.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                    CaseSelHigh.Operands.Add(new VMOperand(CaseStItm.SelectorVar.RNazwa(MasterID.PNazwa), null, CaseStItm.SelectorVar, VMInstrType.itStandard));
                                    CaseSelHigh.Operands.Add(new VMOperand(CaseItmEntry.HighBound.RNazwa(MasterID.PNazwa), null, CaseItmEntry.HighBound, VMInstrType.itStandard));
                                    StoreResult.AddInstr(CaseSelHigh);
                                    CaseSelHigh = new VMInstruction();
                                    CaseSelHigh.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJZ);
                                    CaseSelHigh.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                    CaseSelHigh.Operands.Add(new VMOperand(CaseItmEntry.LeaveCaseEntryLabel, null, null, VMInstrType.itLabel));
                                    StoreResult.AddInstr(CaseSelHigh);
                                    break;
                                default:
                                    return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0D7, CaseItmEntry.EntryType));
                            }
                        } else {
                            // A label list with no value at all gives E0D8.
                            if ((CaseItmEntry == null) && (MultiCase.Count == 0)) {
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E0D8);
                            }

                            int i =0;
                            string CaseRoutineLabel = null;
                            // Several values share one body: a passing test jumps to
                            // MultiCaseSameCode, placed after the last test, and every entry uses
                            // the first entry's leave label as failure target.
                            string MultiCaseSameCode = STUtils.GetUniqId(string.Format(":{0}?CSE?ENTCOD", MasterID.PNazwa));
                            for (; i < MultiCase.Count; i++) {
                                CaseItmEntry = MultiCase[i];
                                if (i == 0) {
                                    CaseRoutineLabel = CaseItmEntry.LeaveCaseEntryLabel;
                                }

                                CaseItmEntry.LeaveCaseEntryLabel = CaseRoutineLabel;
                                // Entries after the first place their own entry label, the target
                                // of the previous range's failing low test.
                                if (i != 0) {
                                    CaseSelector = new VMInstruction();
                                    CaseSelector.InstrName = CaseItmEntry.ThisCaseEntryLabel;
                                    CaseSelector.InstrType = VMInstrType.itLabel;
                                    StoreResult.AddInstr(CaseSelector);
                                }


                                switch (CaseItmEntry.EntryType) {
                                    case CaseSTLangEntryType.etSingle:
                                        CaseSelector = new VMInstruction();
                                        CaseSelector.InstrName = MakeNamespaceIdent(fDefNamespace, Language.fVMInstrEQ);
                                        CaseSelector.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                        CaseSelector.Operands.Add(new VMOperand(CaseItmEntry.LowBound.RNazwa(MasterID.PNazwa), null, CaseItmEntry.LowBound, VMInstrType.itStandard));
                                        CaseSelector.Operands.Add(new VMOperand(CaseStItm.SelectorVar.RNazwa(MasterID.PNazwa), null, CaseStItm.SelectorVar, VMInstrType.itStandard));
                                        StoreResult.AddInstr(CaseSelector);
                                        CaseSelector = new VMInstruction();
                                        // A single value jumps to the body on a match with JNZ
                                        // unless it is last, where JZ to the leave label ends the
                                        // chain. '1, 5..7:' gives: EQ f,1,sel; JNZ f,SAME; T2:; GE
                                        // f,sel,5; JZ f,LEAVE; LE f,sel,7; JZ f,LEAVE; SAME:.
                                        if (i == (MultiCase.Count - 1)) {
                                            CaseSelector.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJZ);
                                            CaseSelector.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                            CaseSelector.Operands.Add(new VMOperand(CaseRoutineLabel, null, null, VMInstrType.itLabel));
                                            StoreResult.AddInstr(CaseSelector);
                                        } else {
                                            CaseSelector.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJNZ);
                                            CaseSelector.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                            CaseSelector.Operands.Add(new VMOperand(MultiCaseSameCode, null, null, VMInstrType.itLabel));
                                            StoreResult.AddInstr(CaseSelector);
                                        }
                                        break;
                                    case CaseSTLangEntryType.etRange:
                                        CaseSelector = new VMInstruction();
                                        CaseSelector.InstrName = MakeNamespaceIdent(fDefNamespace, Language.fVMInstrGE);
                                        CaseSelector.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                        CaseSelector.Operands.Add(new VMOperand(CaseStItm.SelectorVar.RNazwa(MasterID.PNazwa), null, CaseStItm.SelectorVar, VMInstrType.itStandard));
                                        CaseSelector.Operands.Add(new VMOperand(CaseItmEntry.LowBound.RNazwa(MasterID.PNazwa), null, CaseItmEntry.LowBound, VMInstrType.itStandard));
                                        StoreResult.AddInstr(CaseSelector);
                                        CaseSelector = new VMInstruction();
                                        CaseSelector.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJZ);
                                        CaseSelector.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                        // A range's failing low test jumps to the next entry's
                                        // label, or to the leave label when it is last.
                                        if (i == (MultiCase.Count - 1)) {
                                            CaseSelector.Operands.Add(new VMOperand(CaseItmEntry.LeaveCaseEntryLabel, null, null, VMInstrType.itLabel));
                                        } else {
                                            CaseSelector.Operands.Add(new VMOperand(MultiCase[i+1].ThisCaseEntryLabel, null, null, VMInstrType.itLabel));
                                        }
                                        StoreResult.AddInstr(CaseSelector);
                                        CaseSelector = new VMInstruction();
                                        CaseSelector.InstrName = MakeNamespaceIdent(fDefNamespace, Language.fVMInstrLE);
                                        CaseSelector.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                        CaseSelector.Operands.Add(new VMOperand(CaseStItm.SelectorVar.RNazwa(MasterID.PNazwa), null, CaseStItm.SelectorVar, VMInstrType.itStandard));
                                        CaseSelector.Operands.Add(new VMOperand(CaseItmEntry.HighBound.RNazwa(MasterID.PNazwa), null, CaseItmEntry.HighBound, VMInstrType.itStandard));
                                        StoreResult.AddInstr(CaseSelector);
                                        CaseSelector = new VMInstruction();
                                        // A range's high test jumps to the body with JNZ unless it
                                        // is last, where JZ to the leave label handles failure.
                                        if (i == (MultiCase.Count - 1)) {
                                            CaseSelector.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJZ);
                                                CaseSelector.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                                CaseSelector.Operands.Add(new VMOperand(CaseItmEntry.LeaveCaseEntryLabel, null, null, VMInstrType.itLabel));
                                            StoreResult.AddInstr(CaseSelector);
                                        } else {
                                            CaseSelector.InstrName = MakeNamespaceIdent(fVMSysNamespace, Language.fVMInstrJNZ);
                                            CaseSelector.Operands.Add(new VMOperand(CaseStItm.InternalBoolVar.RNazwa(MasterID.PNazwa), null, CaseStItm.InternalBoolVar, VMInstrType.itStandard));
                                            CaseSelector.Operands.Add(new VMOperand(MultiCaseSameCode, null, null, VMInstrType.itLabel));
                                            StoreResult.AddInstr(CaseSelector);
                                        }
                                        break;
                                    default:
                                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0D9, CaseItmEntry.EntryType));
                                }
                            }

                            // The shared body label follows the last test, so the branch's
                            // statements start right after it.
                            CaseSelector = new VMInstruction();
                            CaseSelector.InstrName = MultiCaseSameCode;
                            CaseSelector.InstrType = VMInstrType.itLabel;
                            StoreResult.AddInstr(CaseSelector);
                        }
                        break;
                    case STTokenType.ttVCBlock:
                        // VC blocks are parsed only when OtherFlags has optEnableVCParsing;
                        // otherwise the token is skipped.
                        if (CPD_Objs.HasBitSet(arg.OtherFlags, optEnableVCParsing)) {
                            if (!ParseVCGFromCode(MasterID, InputTokens, StoreResult, arg, EndingKeywords)) {
                                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E250);
                            }
                        }

                        NxtFlag = InputTokens.NextTo();
                        break;
                    default:
                        // Any other token type at statement start gives E0DA.
                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, string.Format(Messages.Parser_E0DA, InputTokens.it.Tekst));
                }
            }

            // Reached only when NextTo ran out of tokens: the result is true when PopErrorFlag
            // returns false.
            return (!arg.Errors.PopErrorFlag());
        }
    }
}
