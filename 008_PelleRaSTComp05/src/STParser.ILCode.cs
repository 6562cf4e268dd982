/*
 * Translates a block of instruction-list tokens into VM instructions, working on one "current
 * register" at a time. ParseILCodeSection walks the token list until it meets an ending keyword.
 * On the way it emits labels, jumps, loads, stores, set/reset, returns and operator expressions
 * into StoreResult. Shared state lives in arg.ILContext: the current register CR, and the label
 * renamer that maps source labels to unique names so that forward jumps and later definitions
 * agree. Operator instructions become expression trees whose first operand is the current
 * register, and the temporary they produce becomes the new register. ParseCodeExpression turns a
 * token list into a tree, folds constants and generates code into a given variable; the array
 * store path uses it for the index.
 */
using System;
using System.Collections.Generic;
using PelleRa;
using PelleRa.Public;
//using PelleRa.Xml;
//using PelleRa.Dlg_Objs;
//using IIdentifierList = PelleRa.Identifiers.IIdentifierList;

namespace PelleRa.STComp05
{
    public partial class STParser
    {
        /// <summary>
        /// Извлечь, проанализить и вставить код ассемблера в код PLC
        /// </summary>
        public bool ParseILCodeSection(STIdentifier MasterID,
            TokenList InputTokens,
            VMInstrList StoreResult,
            STParser.ParserArguments arg,
            params string[] EndingKeywords)
        {
            // Set by a NOARG directive and used by the next operator instruction, which then gets
            // a "?" placeholder instead of the current register as its operand. Both non-returning
            // exits of the keyword case reset it to false, and UserFunctionCall receives it by
            // reference.
            bool isDirective = false;
            LocationList errors = arg.Errors;
            // Pushes an error marker so that PopErrorFlag can later tell whether anything was
            // reported while this section was parsed. The two normal exits, the ending keyword and
            // the end of tokens, return the negation of that pop.
            errors.PushErrorFlag();
            // An empty token list skips the loop, so the method goes straight to the final
            // PopErrorFlag with nothing emitted.
            bool RetVal = InputTokens.Lista.Count != 0;
            // RetVal becomes false once NextTo cannot advance, so running out of tokens without an
            // ending keyword ends the loop quietly and is not reported here.
            while (RetVal)
            {
                switch (InputTokens.it.Typ)
                {
                    case STTokenType.ttDirective:
                        // Only a directive that CheckIsDirective accepts as NOARG sets the flag;
                        // any other directive token is stepped over with no effect.
                        if (CheckIsDirective(InputTokens.it, "NOARG", false))
                        {
                            isDirective = true;
                        }
                        RetVal = InputTokens.NextTo();
                        break;
                    // *************************************************
                    // wykryto identyfikator
                    // *************************************************
                    case STTokenType.ttIdentifier:
                        // An identifier followed by ":" is a label definition. Two identifiers in
                        // a row are either a store into a function block member or a user function
                        // call; a lone identifier goes to UserFunctionCall.
                        BasicToken Operator = InputTokens.PeekNextToken();
                        if (Operator != null && Operator.Tekst.Equals(":", StringComparison.Ordinal))
                        {
                            // A name already in the renamer was either defined earlier (Valid
                            // true, a duplicate reported as E0EA) or reserved by a forward jump
                            // (Valid false). In the second case this definition only marks it
                            // valid and reuses the unique name the jump already emitted.
                            if (arg.ILContext.ILLabelRenamer.ContainsKey(InputTokens.it.Tekst))
                            {
                                if (arg.ILContext.ILLabelRenamer[InputTokens.it.Tekst].Valid)
                                {
                                    return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E0EA, InputTokens.it.Tekst));
                                }
                                else
                                {
                                    arg.ILContext.ILLabelRenamer[InputTokens.it.Tekst].Valid = true;
                                }
                            }
                            else
                            {
                                // A new label gets a unique name based on the owner's PNazwa with
                                // dots turned into underscores. For example, PNazwa A.B and label
                                // L1 give ":A_B?L1" as the base passed to GetUniqId. Valid is true
                                // because this is the definition.
                                var r = STUtils.GetUniqId(string.Format(":{0}?{1}", MasterID.PNazwa.Replace('.', '_'), InputTokens.it.Tekst));
                                LabelInfo info = new LabelInfo();
                                info.Valid = true;
                                info.Name = r;
                                arg.ILContext.ILLabelRenamer.Add(InputTokens.it.Tekst, info);
                            }
                            // The label instruction always takes the renamed name from the
                            // renamer, whichever branch ran above, so jumps and the label they
                            // target use the same string.
                            VMInstruction instr = new VMInstruction();
                            instr.InstrName = arg.ILContext.ILLabelRenamer[InputTokens.it.Tekst].Name;
                            instr.InstrType = VMInstrType.itLabel;
                            instr.fSourceCodeInfo = arg.SourceInfo;
                            instr.fSrcLineOffset = InputTokens.it.LiniaKodu;
                            StoreResult.AddInstr(instr);
                            // The first NextTo steps onto the ":" and must succeed, otherwise it
                            // is an unexpected end. The second moves past the colon, and if it
                            // fails the loop simply ends.
                            if (!InputTokens.NextTo())
                            {
                                return errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                            }
                            RetVal = InputTokens.NextTo();
                        }
                        else
                        {
                            // For a pair such as "member instance", the current token is read as
                            // the member name and the next token as the instance, which is
                            // resolved through BrowseIdent from MasterID.
                            BasicToken peekList = InputTokens.PeekNextToken();
                            if (peekList != null && peekList.Typ == STTokenType.ttIdentifier)
                            {
                                int code;
                                STIdentifier p = MasterID.BrowseIdent(peekList.Tekst, arg.GlobalRoot, out code);
                                if (p != null)
                                {
                                    STVariable ppVar = p as STVariable;
                                    string identList = InputTokens.it.Tekst;
                                    // The pair is handled here only when the second identifier is
                                    // a variable of function block type. In that case the first
                                    // token must name a variable member of it, or E14C is
                                    // reported. Any other kind of identifier falls back to
                                    // UserFunctionCall.
                                    if (ppVar != null && ppVar.VarType.TypeCat == STTypeCat.tcFunctionBlock)
                                    {
                                        STVariable v = ppVar.QueryMemberName(identList) as STVariable;
                                        if (v != null)
                                        {
                                            // The store target is looked up again as "<instance
                                            // Nazwa>.<member>" through MasterID, and that result,
                                            // not the member v found above, receives the value.
                                            STIdentifier q = MasterID.GetIdentifierByName(ppVar.Nazwa + "." + identList);
                                            if (q == null)
                                            {
                                                return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E14C, identList));
                                            }
                                            if (!(q as STVariable != null))
                                            {
                                                return errors.ReportError(0, string.Format(PelleRa.STComp05.Messages.Parser_E0DB, identList));
                                            }
                                            STVariable var = q as STVariable;
                                            // A target whose VarVisibility carries the
                                            // optEnable4ByteModeForArm bit is refused with E0DC. A
                                            // store also needs a current register to copy from,
                                            // otherwise E0EB is reported.
                                            if (CPD_Objs.HasBitSet(var.VarVisibility, STParser.optEnable4ByteModeForArm))
                                            {
                                                return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E0DC, var.PNazwa));
                                            }
                                            else if (arg.ILContext.CurrentRegisterSet.CR == null)
                                            {
                                                return errors.ReportError(InputTokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E0EB);
                                            }
                                            // A one-node expression naming the current register is
                                            // built, so the generated code assigns the register's
                                            // value to the member variable held in result.
                                            BasicToken expr = new BasicToken(arg.ILContext.CurrentRegisterSet.CR.Nazwa, STTokenType.ttIdentifier, InputTokens.it.Pozycja);
                                            expr.LiniaKodu = InputTokens.it.LiniaKodu;
                                            expr.Pozycja = InputTokens.it.Pozycja;
                                            ExpressionNode node = new ExpressionNode(expr);
                                            STVariable result = var as STVariable;
                                            if (!MakeCodeFromExpressionTree(node, ref result, arg, MasterID, StoreResult, false))
                                            {
                                                return errors.ReportError(InputTokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E0EC);
                                            }
                                        }
                                        else
                                        {
                                            return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E14C, InputTokens.it.Tekst));
                                        }
                                        // Steps onto the instance token; the NextTo after this
                                        // if-else then moves past it, so both identifiers of the
                                        // pair are consumed.
                                        InputTokens.NextTo();
                                    }
                                    else
                                    {
                                        // StoreResult and isDirective are passed by reference, so
                                        // the call can change the instruction list later steps
                                        // write to and whether the NOARG flag is still set.
                                        UserFunctionCall(InputTokens, MasterID, ref StoreResult, arg, ref isDirective);
                                    }
                                }
                                else
                                {
                                    UserFunctionCall(InputTokens, MasterID, ref StoreResult, arg, ref isDirective);
                                }
                            }
                            else
                            {
                                UserFunctionCall(InputTokens, MasterID, ref StoreResult, arg, ref isDirective);
                            }
                            RetVal = InputTokens.NextTo();
                        }
                        break;
                    // *************************************************
                    // wykryto słowo kluczowe
                    // *************************************************
                    case STTokenType.ttKeyword:
                        // An ending keyword, matched case-insensitively against EndingKeywords,
                        // stops the section without advancing, so the keyword is still the current
                        // token when the method returns.
                        if (STUtils.IsInStringArray(InputTokens.it.Tekst, EndingKeywords, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return !errors.PopErrorFlag();
                        }
                        // Remembers the index of the instruction token, so the argument scan can
                        // run ahead and the instruction can then be re-read. k_New, taken after
                        // FetchILArguments, is where parsing resumes.
                        int k_Old = InputTokens.nit;
                        if (!InputTokens.NextTo())
                        {
                            return errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                        }
                        ExpressionNode expression;
                        // FetchILArguments fills an expression node whose Nodes are the
                        // instruction's arguments; the cases below count them to validate each
                        // form. It also receives StoreResult by reference.
                        if (!FetchILArguments(MasterID, InputTokens, arg, out expression, ref StoreResult))
                        {
                            return errors.ReportError(InputTokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E0ED);
                        }
                        // --------------------------------------
                        // procesor wyrażenie jest skończone
                        // --------------------------------------
                        int k_New = InputTokens.nit;
                        // Rewinds to the instruction token. Some cases below read or advance from
                        // here, but each non-returning path finishes with SetNit(k_New), which
                        // discards that movement.
                        InputTokens.SetNit(k_Old);
                        expression.Data = InputTokens.it;
                        // Upper-casing makes the mnemonic match case-insensitively, so "ld" and
                        // "LD" reach the same case.
                        string Instr = InputTokens.it.Tekst.ToUpper();
                        // Cases that emit their own code leave this false and skip the generic
                        // operator path. Only ANDN, ORN, XORN and unrecognised mnemonics set it,
                        // and those become an expression applied to the current register.
                        bool emitExpression = false;
                        switch (Instr)
                        {
                            case "LDN":
                            case "LD":
                                // waliduj
                                if (expression.Nodes.Count != 1)
                                {
                                    return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E0EE, Instr));
                                }
                                // załaduj
                                if (expression.FirstChildNode.Data.Typ == STTokenType.ttOperator)
                                {
                                    // An operator node as the single argument means an indexed
                                    // array element such as a[i], which has its own loader; a
                                    // plain token is loaded directly into the register.
                                    LoadAccumulatorbyArrayElement(MasterID, expression.FirstChildNode, StoreResult, arg);
                                }
                                else
                                {
                                    LoadAcumulator(MasterID, expression.FirstChildNode.Data, StoreResult, arg);
                                }
                                // LDN first loads normally and then computes NOT of the new
                                // register into a separate variable, which becomes the current
                                // register. So LDN x leaves NOT x in the register, and x itself is
                                // unchanged.
                                if (Instr.Equals("LDN", StringComparison.CurrentCulture))
                                {
                                    BasicToken bt = new BasicToken("NOT", STTokenType.ttKeyword, InputTokens.it.Pozycja);
                                    bt.LiniaKodu = InputTokens.it.LiniaKodu;

                                    BasicToken bt2 = new BasicToken(arg.ILContext.CurrentRegisterSet.CR.Nazwa,
                                        STTokenType.ttIdentifier, InputTokens.it.Pozycja);
                                    bt2.LiniaKodu = InputTokens.it.LiniaKodu;

                                    ExpressionNode node = new ExpressionNode(bt);
                                    node.Nodes.Add(bt2);
                                    // GetRegisterType supplies a result variable matching the
                                    // register's type, so the negation does not overwrite the
                                    // value that was just loaded.
                                    STVariable result = arg.ILContext.GetRegisterType(
                                        arg.ILContext.CurrentRegisterSet.CR.VarType, MasterID, arg);
                                    if (!MakeCodeFromExpressionTree(node, ref result, arg, MasterID, StoreResult, false))
                                    {
                                        return errors.ReportError(expression.FirstChildNode.Data.LiniaKodu, PelleRa.STComp05.Messages.Parser_E0EF);
                                    }
                                    arg.ILContext.LoadRegister(result, MasterID, arg);
                                }
                                break;
                            case "R":
                                // waliduj
                                if (expression.Nodes.Count != 1)
                                {
                                    return errors.ReportError(InputTokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E0F0);
                                }
                                else
                                {
                                    // The assignment is placed between the JZ emitted by
                                    // AddJumpBegin, which returns the skip label, and the label
                                    // that AddJumpEnd places, so setting or resetting happens
                                    // conditionally.
                                    string SkipLabel = AddJumpBegin(MasterID, StoreResult, arg, "JZ", InputTokens.it.LiniaKodu);
                                    // Only a plain identifier can be reset, and SetReset assigns
                                    // it the constant "0". An array element, or a failing
                                    // SetReset, gives E0F0 after the opening jump was already
                                    // emitted.
                                    if (expression.FirstChildNode.Data.Typ == STTokenType.ttIdentifier && SetReset(MasterID, expression, StoreResult, arg, "0"))
                                    {
                                        AddJumpEnd(MasterID, StoreResult, arg, SkipLabel, InputTokens.it.LiniaKodu);
                                    }
                                    else
                                    {
                                        return errors.ReportError(InputTokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E0F0);
                                    }
                                }
                                break;
                            case "S":
                                // waliduj
                                if (expression.Nodes.Count != 1)
                                {
                                    return errors.ReportError(InputTokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E0F1);
                                }
                                else
                                {
                                    string SkipLabel = AddJumpBegin(MasterID, StoreResult, arg, "JZ", InputTokens.it.LiniaKodu);
                                    // Same pattern as R, but SetReset assigns "1" and failures are
                                    // reported as E0F1.
                                    if (expression.FirstChildNode.Data.Typ == STTokenType.ttIdentifier && SetReset(MasterID, expression, StoreResult, arg, "1"))
                                    {
                                        AddJumpEnd(MasterID, StoreResult, arg, SkipLabel, InputTokens.it.LiniaKodu);
                                    }
                                    else
                                    {
                                        return errors.ReportError(InputTokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E0F1);
                                    }
                                }
                                break;
                            case "JMP":
                            case "JMPC":
                            case "JMPCN":
                                // waliduj
                                if (expression.Nodes.Count != 1)
                                {
                                    return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E0F2, Instr));
                                }
                                else
                                {
                                    VMInstruction JumpCode = new VMInstruction();
                                    // A plain JMP carries only the label operand and no condition
                                    // variable.
                                    if (Instr.Equals("JMP", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        JumpCode.InstrName = MakeNamespaceIdent(fVMSysNamespace, "JMP");
                                        // A plain JMP warns when the current register carries the
                                        // vvMergeableVariable bit. The bit is the same one set on the ?ILR?
                                        // result temporaries.
                                        if (arg.ILContext.CurrentRegisterSet.CR != null && CPD_Objs.HasBitSet(arg.ILContext.CurrentRegisterSet.CR.VarVisibility, STVariable.vvMergeableVariable))
                                        {
                                            arg.Errors.ReportWarning(InputTokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_W039);
                                        }
                                    }
                                    // JMPC maps to JNZ and JMPCN maps to JZ. Both take, as their
                                    // first operand, the variable that CalculateEQ returns for
                                    // "1"; the label operand is added after it.
                                    if (Instr.Equals("JMPC", StringComparison.CurrentCultureIgnoreCase) || Instr.Equals("JMPCN", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        if (Instr.Equals("JMPC", StringComparison.CurrentCulture))
                                        {
                                            JumpCode.InstrName = MakeNamespaceIdent(fVMSysNamespace, "JNZ");
                                        }
                                        else
                                        {
                                            JumpCode.InstrName = MakeNamespaceIdent(fVMSysNamespace, "JZ");
                                        }
                                        STVariable concVar = CalculateEQ(ref StoreResult, MasterID, arg, "1");
                                        JumpCode.Operands.Add(new VMOperand(concVar.Nazwa, null, concVar, VMInstrType.itStandard));
                                    }
                                    // Moves onto the label token that follows the mnemonic; if
                                    // there is none, this is an unexpected end.
                                    if (!InputTokens.NextTo())
                                    {
                                        return errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                    }
                                    string labelAsString = InputTokens.it.Tekst;
                                    string labelAsReplacement = null;
                                    // A jump to a label not seen yet reserves a unique name now,
                                    // with Valid false. The later definition finds that entry,
                                    // sets Valid to true and emits the same name. A label that is
                                    // only ever jumped to keeps Valid false.
                                    if (arg.ILContext.ILLabelRenamer.ContainsKey(labelAsString))
                                    {
                                        labelAsReplacement = arg.ILContext.ILLabelRenamer[labelAsString].Name;
                                    }
                                    else
                                    {
                                        labelAsReplacement = STUtils.GetUniqId(string.Format(":{0}?{1}", MasterID.PNazwa.Replace('.', '_'), InputTokens.it.Tekst));
                                        LabelInfo info = new LabelInfo();
                                        info.Valid = false;
                                        info.Name = labelAsReplacement;
                                        arg.ILContext.ILLabelRenamer.Add(labelAsString, info);
                                    }
                                    JumpCode.fSourceCodeInfo = arg.SourceInfo;
                                    JumpCode.fSrcLineOffset = InputTokens.it.LiniaKodu;
                                    JumpCode.InstrType = VMInstrType.itStandard;
                                    // Pozycja is set to -1 for the jump. The label operand is
                                    // typed itLabel so that it names the renamed label rather than
                                    // a variable.
                                    JumpCode.Pozycja = -1;
                                    JumpCode.Operands.Add(new VMOperand(labelAsReplacement, null, null, VMInstrType.itLabel));
                                    StoreResult.AddInstr(JumpCode);
                                    // This NextTo only checks that the label is not the last
                                    // token. The position it reaches is replaced by SetNit(k_New)
                                    // after the switch.
                                    if (!InputTokens.NextTo())
                                    {
                                        return errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                    }
                                }
                                break;
                            // CAL, CALC and CALCN emit nothing here; because emitExpression stays
                            // false, parsing just resumes at k_New.
                            case "CAL":
                            case "CALC":
                            case "CALCN":
                                break;
                            case "RET":
                                // waliduj
                                if (expression.Nodes.Count != 0)
                                {
                                    return errors.ReportError(expression.Data.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E0F3, Instr));
                                }
                                else
                                {
                                    // RET takes no operands (otherwise E0F3 is reported) and
                                    // becomes a single RETURN instruction from the VM system
                                    // namespace.
                                    VMInstruction Return = new VMInstruction();
                                    Return.InstrName = MakeNamespaceIdent(fVMSysNamespace, "RETURN"); ;
                                    Return.InstrType = VMInstrType.itStandard;
                                    StoreResult.AddInstr(Return);
                                }
                                break;
                            case "ST":
                            case "STN":
                                // waliduj
                                if (expression.Nodes.Count != 1)
                                {
                                    return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E0EE, Instr));
                                }
                                // A constant cannot receive a store, so it is rejected with E0F2.
                                if (expression.FirstChildNode.Data.Typ == STTokenType.ttImmConstant)
                                {
                                    return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E0F2, Instr));
                                }
                                // pobierz identyfikator na podstawie nazwy 
                                else if (expression.FirstChildNode.Data.Typ == STTokenType.ttIdentifier)
                                {
                                    // Scalar store: the name is resolved through MasterID. The
                                    // target must exist (E14C), must be a variable (E0DB) and must
                                    // lack the optEnable4ByteModeForArm bit (E0DC), and a current
                                    // register must exist (E0EB).
                                    STIdentifier Ident = MasterID.GetIdentifierByName(expression.FirstChildNode.Data.Tekst);
                                    // ************************************
                                    // identyfikacja nie odnaleziony
                                    // ************************************
                                    if (Ident == null)
                                    {
                                        return errors.ReportError(expression.FirstChildNode.Data.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E14C, expression.FirstChildNode.Data.Tekst));
                                    }
                                    STVariable Variable = Ident as STVariable;
                                    if (Variable == null)
                                    {
                                        return errors.ReportError(expression.FirstChildNode.Data.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E0DB, expression.FirstChildNode.Data.Tekst));
                                    }
                                    if (CPD_Objs.HasBitSet(Variable.VarVisibility, STParser.optEnable4ByteModeForArm))
                                    {
                                        return errors.ReportError(expression.FirstChildNode.Data.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E0DC, Variable.PNazwa));
                                    }
                                    // sprawdż czy jest ustawiony rejestr -> wymagane
                                    if (arg.ILContext.CurrentRegisterSet.CR == null)
                                    {
                                        return errors.ReportError(expression.Data.LiniaKodu, PelleRa.STComp05.Messages.Parser_E0EB);
                                    }
                                    // stwórz drzewo wyrażenia
                                    BasicToken expr = new BasicToken(arg.ILContext.CurrentRegisterSet.CR.Nazwa, STTokenType.ttIdentifier, expression.FirstChildNode.Data.Pozycja);
                                    expr.LiniaKodu = expression.FirstChildNode.Data.LiniaKodu;
                                    STIdentifier scanResult = MasterID.QueryMemberName(expr.Tekst);
                                    // When the register belongs to an object other than MasterID,
                                    // its name is qualified with that owner, for example register
                                    // R of owner FB becomes "FB.R". This happens only if the owner
                                    // actually has a member of that name.
                                    if (MasterID.Nazwa != arg.ILContext.CurrentRegisterSet.CR.ParentObject.Nazwa)
                                    {
                                        string cvRname = arg.ILContext.CurrentRegisterSet.CR.ParentObject.Nazwa + "." + expr.Tekst;
                                        scanResult = arg.ILContext.CurrentRegisterSet.CR.ParentObject.QueryMemberName(expr.Tekst);
                                        if (scanResult != null)
                                        {
                                            expr.Tekst = cvRname;
                                        }
                                    }
                                    ExpressionNode node = new ExpressionNode(expr);
                                    // STN wraps the register in NOT, so the stored value is the
                                    // negation while the register keeps its own value.
                                    if (Instr.Equals("STN", StringComparison.CurrentCulture))
                                    {
                                        BasicToken bt = new BasicToken("NOT", STTokenType.ttKeyword, expr.Pozycja);
                                        bt.LiniaKodu = expr.LiniaKodu;
                                        ExpressionNode subs = new ExpressionNode(bt);
                                        subs.Nodes.Add(node);
                                        node = subs;
                                    }
                                    // Generates "register into Variable", or "NOT register into
                                    // Variable" for STN. Variable is passed by reference, so it
                                    // may refer to a different variable afterwards.
                                    if (!MakeCodeFromExpressionTree(node, ref Variable, arg, MasterID, StoreResult, false))
                                    {
                                        return errors.ReportError(expression.FirstChildNode.Data.LiniaKodu, PelleRa.STComp05.Messages.Parser_E0EC);
                                    }
                                    // zapisz w pamięci
                                    if (Instr.Equals("ST", StringComparison.CurrentCulture))
                                    {
                                        // After ST the stored variable becomes the current
                                        // register, so later operators read it. STN leaves the
                                        // register as it was.
                                        arg.ILContext.CurrentRegisterSet.CR = Variable;
                                    }
                                }
                                else if (expression.FirstChildNode.Data.Typ == STTokenType.ttOperator)
                                {
                                    // Array store: the argument is an index operator whose first
                                    // child names the array, as in ST a[i]. The array must be a
                                    // variable (E150) of array type (E174).
                                    string cErr01 = PelleRa.STComp05.Messages.Parser_E173;
                                    STIdentifier p = MasterID.GetIdentifierByName(expression.FirstChildNode.Nodes[0].Data.Tekst);
                                    STVariable arrayIdent = p as STVariable;
                                    if (arrayIdent == null)
                                    {
                                        return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E150, p != null ? p.PNazwa : expression.FirstChildNode.Nodes[0].Data.Tekst));
                                    }
                                    STArrayType arType = arrayIdent.VarType as STArrayType;
                                    if (arType == null)
                                    {
                                        return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E174, p.PNazwa, arrayIdent.VarTypeAsString));
                                    }
                                    // Only single-dimension arrays are accepted; a type with more
                                    // than one level gives the Parser_E173 message.
                                    if (arType.Levels.Count > 1)
                                    {
                                        return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(cErr01, arType.PNazwa));
                                    }
                                    // CreateArrayIndexerIdent supplies the temporary that will
                                    // hold the computed index value.
                                    STVariable indexVar = CreateArrayIndexerIdent(arrayIdent, MasterID, arg, InputTokens.it.LiniaKodu);
                                    // The index temporary has the vvMergeableVariable bit cleared, so the
                                    // plain-JMP warning does not apply to it.
                                    indexVar.VarVisibility &= ~STVariable.vvMergeableVariable;
                                    // Scans the shared token list forward to "[" and steps past
                                    // it, so ParseExpression starts at the index text. A "[" is
                                    // expected ahead. This moves InputTokens, and SetNit(k_New)
                                    // restores the position at the end.
                                    while (InputTokens.it.Tekst != "[")
                                    {
                                        InputTokens.NextTo();
                                    }
                                    InputTokens.NextTo();
                                    // --------------------------------------
                                    // WYRAŻENIE
                                    // --------------------------------------
                                    STParser.ParserArguments preArgs = new STParser.ParserArguments();
                                    preArgs.TokenizerFlags = arg.TokenizerFlags;
                                    preArgs.OtherFlags = arg.OtherFlags;
                                    preArgs.Tokens = InputTokens;
                                    preArgs.Errors = arg.Errors;
                                    preArgs.SourceInfo = arg.SourceInfo;
                                    preArgs.GlobalRoot = arg.GlobalRoot;
                                    preArgs.CompilerWidth = arg.CompilerWidth;
                                    preArgs.GeneratorFlags = arg.GeneratorFlags;
                                    int sResult;
                                    // An sResult of 0 is success, and c is then rewound to its
                                    // first item. A value of 1 means an unexpected end, 2 means
                                    // unmatched brackets, and 3 or any other value gives its own
                                    // error.
                                    TokenList c = this.ParseExpression(preArgs, out sResult);
                                    switch (sResult)
                                    {
                                        case 0:
                                            if (!c.AdjustToZeroItem())
                                            {
                                                return errors.ReportError(preArgs.Tokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E14D);
                                            }
                                            break;
                                        case 1:
                                            return errors.ReportStandardError(preArgs.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                        case 2:
                                            return errors.ReportStandardError(preArgs.Tokens.it.LiniaKodu, STStandardErrors.seUnmatchedBrackets);
                                        case 3:
                                            return errors.ReportError(preArgs.Tokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E14E);
                                        default:
                                            return errors.ReportError(preArgs.Tokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E171);
                                    }
                                    // The index computation is generated into MasterID.fBodyCode,
                                    // with indexVar as its result; E175 is reported if it fails.
                                    if (!ParseCodeExpression(ref indexVar, MasterID.fBodyCode, MasterID, arg, c, false))
                                    {
                                        return errors.ReportError(InputTokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E175);
                                    }
                                    // loadVar is a temporary of the element type, named "?LWRA?"
                                    // plus the array name with dots replaced by underscores. It
                                    // takes its size from the element type and holds the value to
                                    // be written into the array.
                                    STVariable loadVar = new STVariable();
                                    loadVar.Nazwa = STUtils.GetUniqId(String.Format("?LWRA?{0}", arrayIdent.Nazwa.Replace('.', '_')));
                                    loadVar.VarType = arType.TypeOf;
                                    loadVar.VarTypeAsString = loadVar.VarType.PNazwa;
                                    loadVar.fAllocSize = arType.TypeOf.fAllocSize;
                                    loadVar.fAllocated = arType.TypeOf.fAllocated;
                                    loadVar.fSourceCodeInfo = arg.SourceInfo;
                                    loadVar.fSrcLineOffset = InputTokens.it.LiniaKodu;
                                    if (!MasterID.RegisterMemberEx(loadVar, arg.Errors, InputTokens.it.LiniaKodu))
                                    {
                                        return false;
                                    }
                                    else if (arg.ILContext.CurrentRegisterSet.CR == null)
                                    {
                                        return errors.ReportError(0, PelleRa.STComp05.Messages.Parser_E0EB);
                                    }
                                    // The register token is qualified with its owner's name under
                                    // the same rule as in the scalar store above.
                                    BasicToken expr = new BasicToken(arg.ILContext.CurrentRegisterSet.CR.Nazwa, STTokenType.ttIdentifier, 0);
                                    expr.LiniaKodu = InputTokens.it.LiniaKodu;
                                    STIdentifier scanResult = MasterID.QueryMemberName(expr.Tekst);
                                    if (MasterID.Nazwa != arg.ILContext.CurrentRegisterSet.CR.ParentObject.Nazwa)
                                    {
                                        string cvRname = arg.ILContext.CurrentRegisterSet.CR.ParentObject.Nazwa + "." + expr.Tekst;
                                        scanResult = arg.ILContext.CurrentRegisterSet.CR.ParentObject.QueryMemberName(expr.Tekst);
                                        if (scanResult != null)
                                        {
                                            expr.Tekst = cvRname;
                                        }
                                    }
                                    ExpressionNode node = new ExpressionNode(expr);
                                    if (Instr.Equals("STN", StringComparison.CurrentCulture))
                                    {
                                        BasicToken bt = new BasicToken("NOT", STTokenType.ttKeyword, expr.Pozycja);
                                        bt.LiniaKodu = expr.LiniaKodu;
                                        ExpressionNode subs = new ExpressionNode(bt);
                                        subs.Nodes.Add(node);
                                        node = subs;
                                    }
                                    // The register value, or its negation for STN, is first copied
                                    // into loadVar. After ST, loadVar also becomes the current
                                    // register.
                                    if (!MakeCodeFromExpressionTree(node, ref loadVar, arg, MasterID, StoreResult, false))
                                    {
                                        return errors.ReportError(expression.FirstChildNode.Data.LiniaKodu, PelleRa.STComp05.Messages.Parser_E0EC);
                                    }
                                    // zapisz w pamięci
                                    if (Instr.Equals("ST", StringComparison.CurrentCulture))
                                    {
                                        arg.ILContext.CurrentRegisterSet.CR = loadVar;
                                    }
                                    // CEAC takes the index temporary, the array's low bound and
                                    // its span as INT constants. For ARRAY[1..10] these are 1 and
                                    // 10 - 1 = 9. A failure to get either constant gives E176 or
                                    // E177.
                                    VMInstruction ldInstr = new VMInstruction();
                                    ldInstr.InstrType = VMInstrType.itStandard;
                                    ldInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "CEAC"); 
                                    ldInstr.fSourceCodeInfo = arg.SourceInfo;
                                    ldInstr.fSrcLineOffset = InputTokens.it.LiniaKodu;
                                    ldInstr.Operands.Add(new VMOperand(indexVar.Nazwa, null, indexVar, VMInstrType.itStandard));
                                    // pierwszy
                                    KeyValPair mKV = new KeyValPair();
                                    // Both constants are typed as the built-in INT; mKV is reused,
                                    // and only its Value changes for the second constant.
                                    mKV.TypeVal = arg.GlobalRoot.QueryGlobalNameType("INT", out sResult, STTypeCat.tcBuildInType) as STAbstractType;
                                    mKV.Value = arType.Levels[0].LowBoundAsInt.ToString();
                                    STVariable mApp;
                                    if (!GetConstVariableFor(mKV, MasterID, preArgs.Tokens.it.LiniaKodu, arg, out mApp))
                                    {
                                        return errors.ReportError(InputTokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E176);
                                    }
                                    ldInstr.Operands.Add(new VMOperand(mApp.RNazwa(MasterID.PNazwa), null, mApp, VMInstrType.itStandard));
                                    mKV.Value = string.Format("{0}", arType.Levels[0].UprBoundAsInt - arType.Levels[0].LowBoundAsInt);
                                    if (!GetConstVariableFor(mKV, MasterID, InputTokens.it.LiniaKodu, arg, out mApp))
                                    {
                                        return errors.ReportError(InputTokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E177);
                                    }
                                    ldInstr.Operands.Add(new VMOperand(mApp.RNazwa(MasterID.PNazwa), null, mApp, VMInstrType.itStandard));
                                    StoreResult.AddInstr(ldInstr);
                                    ldInstr = new VMInstruction();
                                    ldInstr.InstrType = VMInstrType.itStandard;
                                    // The write instruction is chosen by element size in bytes: 1
                                    // uses AOWR, 2 uses ATWR, 4 uses AFWR and 8 uses AQWR. For
                                    // example, an element with fAllocSize 4 uses AFWR. Any other
                                    // size is rejected with E178 before the instruction is added.
                                    switch (arType.TypeOf.fAllocSize)
                                    {
                                        case 1:
                                            ldInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AOWR");
                                            break;
                                        case 2:
                                            ldInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "ATWR");
                                            break;
                                        case 4:
                                            ldInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AFWR");
                                            break;
                                        case 8:
                                            ldInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AQWR");
                                            break;
                                        default:
                                            ldInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AUWR");
                                            return errors.ReportError(InputTokens.it.LiniaKodu, PelleRa.STComp05.Messages.Parser_E178);
                                    }
                                    ldInstr.fSourceCodeInfo = arg.SourceInfo;
                                    ldInstr.fSrcLineOffset = InputTokens.it.LiniaKodu;
                                    // The operand order is the value temporary, then the array,
                                    // then the index temporary.
                                    ldInstr.Operands.Add(new VMOperand(loadVar.Nazwa, null, loadVar, VMInstrType.itStandard));
                                    ldInstr.Operands.Add(new VMOperand(arrayIdent.Nazwa, null, arrayIdent, VMInstrType.itStandard));
                                    ldInstr.Operands.Add(new VMOperand(indexVar.Nazwa, null, indexVar, VMInstrType.itStandard));
                                    StoreResult.AddInstr(ldInstr);
                                    // Even after the write has been emitted, E150 is reported when
                                    // the array identifier's TypeCat is anything other than the
                                    // enum's default value.
                                    if (p.TypeCat != default(STTypeCat))
                                    {
                                        return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E150, p.PNazwa));
                                    }
                                }
                                break;
                            // --------------------------------------
                            // specjalna instrukcja ANDN, ORN, XORN
                            // --------------------------------------
                            case "ANDN":
                            case "ORN":
                            case "XORN":
                                // The suffix test holds for all three cases. The N is dropped from
                                // Instr, so ANDN becomes AND, and the first argument is replaced
                                // by a NOT node wrapping it.
                                if (Instr.EndsWith("N", StringComparison.OrdinalIgnoreCase))
                                {
                                    BasicToken bt = new BasicToken("NOT", STTokenType.ttKeyword, InputTokens.it.Pozycja);
                                    bt.LiniaKodu = InputTokens.it.LiniaKodu;
                                    Instr = Instr.Substring(0, Instr.Length - 1);
                                    ExpressionNode subs = new ExpressionNode(bt);
                                    subs.Nodes.Add(expression.FirstChildNode);
                                    expression.Nodes.RemoveAt(0);
                                    expression.Nodes.Insert(0, subs);
                                }
                                // These fall through to the generic operator path below, now with
                                // the shortened mnemonic.
                                emitExpression = true;
                                break;
                            default:
                                emitExpression = true;
                                break;
                        }
                        // Instructions already handled in the switch resume after their arguments
                        // and clear the NOARG flag.
                        if (!emitExpression)
                        {
                            InputTokens.SetNit(k_New);
                            isDirective = false;
                            break;
                        }
                        // The operator node gets a new token built from the instruction token,
                        // with Tekst set to Instr, for example AND for ANDN. The mnemonic in the
                        // token list stays as written.
                        expression.Data = new BasicToken(InputTokens.it);
                        expression.Data.LiniaKodu = InputTokens.it.LiniaKodu;
                        expression.Data.Tekst = Instr;
                        // na tej wersji przyjmujemy iż aktualny rejestr to ACCU
                        if (isDirective)
                        {
                            // After a NOARG directive the operator may have no arguments of its
                            // own (otherwise E0F4). The invalid "?" token is inserted as its
                            // operand instead of the register.
                            if (expression.GetNodeCount(false) != 0)
                            {
                                return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E0F4, expression.Data.Tekst));
                            }
                            // ?[operator]?
                            BasicToken unkToken = new BasicToken("?", STTokenType.ttInvalid, InputTokens.it.Pozycja);
                            unkToken.LiniaKodu = InputTokens.it.LiniaKodu;
                            expression.Nodes.Insert(0, unkToken);
                        }
                        else
                        {
                            // Otherwise the current register becomes the first operand: "ADD x"
                            // with register R becomes ADD(R, x), with R qualified by its owner as
                            // in the store paths. With no register set, E0E4 is reported.
                            if (arg.ILContext.CurrentRegisterSet.CR == null)
                            {
                                return errors.ReportError(expression.Data.LiniaKodu, PelleRa.STComp05.Messages.Parser_E0E4);
                            }
                            BasicToken eqView = new BasicToken(arg.ILContext.CurrentRegisterSet.CR.Nazwa, STTokenType.ttIdentifier, expression.Data.Pozycja);
                            eqView.LiniaKodu = InputTokens.it.LiniaKodu;
                            STIdentifier scanResults = MasterID.QueryMemberName(eqView.Tekst);
                            if (MasterID.Nazwa != arg.ILContext.CurrentRegisterSet.CR.ParentObject.Nazwa)
                            {
                                string cvRname = arg.ILContext.CurrentRegisterSet.CR.ParentObject.Nazwa + "." + eqView.Tekst;
                                scanResults = arg.ILContext.CurrentRegisterSet.CR.ParentObject.QueryMemberName(eqView.Tekst);
                                if (scanResults != null)
                                {
                                    eqView.Tekst = cvRname;
                                }
                            }
                            expression.Nodes.Insert(0, eqView);
                        }
                        // Each operator result gets a unique name built from "?ILR?" plus the
                        // mnemonic, for example "?ILR?ADD" passed to GetUniqId.
                        string t = STUtils.GetUniqId(string.Format("?ILR?{0}", Instr));
                        // Marked with the same vvMergeableVariable bit that a plain JMP warns about when it
                        // is set on the current register, and that the array store path clears
                        // from its index temporary.
                        STVariable eqResult = new STVariable();
                        eqResult.Nazwa = t;
                        eqResult.VarVisibility = STVariable.vvMergeableVariable;
                        // AssignEquality is true here, unlike the load and store paths, which pass
                        // false.
                        if (!MakeCodeFromExpressionTree(expression, ref eqResult, arg, MasterID, StoreResult, true))
                        {
                            return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E0BF));
                        }
                        // If MakeCodeFromExpressionTree kept the new temporary as the result, its
                        // name is unchanged and it must be registered as a member of MasterID. If
                        // another variable was returned, nothing is registered.
                        if (eqResult.Nazwa.Equals(t, StringComparison.Ordinal))
                        {
                            if (!MasterID.RegisterMemberEx(eqResult, arg.Errors, InputTokens.it.LiniaKodu))
                            {
                                return false;
                            }
                        }
                        // The result becomes the new current register, so LD a, ADD b, MUL c
                        // compute ((a + b) * c), each step working on the previous result.
                        arg.ILContext.LoadRegister(eqResult, MasterID, arg);
                        InputTokens.SetNit(k_New);
                        isDirective = false;
                        break;
                    // Whitespace tokens are skipped; failing to advance past them ends the loop.
                    case STTokenType.ttWhiteSpace:
                        RetVal = InputTokens.NextTo();
                        break;
                    // Any other token type at the start of an instruction stops the section with
                    // E0F5, naming the offending text.
                    default:
                        return errors.ReportError(InputTokens.it.LiniaKodu, string.Format(PelleRa.STComp05.Messages.Parser_E0F5, InputTokens.it.Tekst));
                }
            }
            // Reached when the tokens run out; the result is true only if PopErrorFlag reports no
            // error since the push at entry.
            return !errors.PopErrorFlag();
        }

        /// <summary>
        /// Parses a token list into an expression tree (E0F6 on failure), folds its constant parts,
        /// then generates code that stores the result into ZapisWynik. ZapisWynik is passed by
        /// reference and may be replaced by the generator.
        /// </summary>
        public bool ParseCodeExpression(ref STVariable ZapisWynik,
            VMInstrList StoreResult,
            STIdentifier MasterID,
            STParser.ParserArguments arg,
            TokenList Wyrazenie,
            bool AssignEquality = false)
        {
            ExpressionNode node;
            // Pobierz drzewo wyrażenia
            if (!CreateExpressionTree(MasterID, Wyrazenie, arg, out node))
            {
                return arg.Errors.ReportError(Wyrazenie.it.LiniaKodu,
                    PelleRa.STComp05.Messages.Parser_E0F6);
            }

            // Constant folding gets its own new LocationList, so messages it produces do not reach
            // arg.Errors. Bit 0x01 of OtherFlags is cleared; the other settings are copied from
            // arg.
            ParserArguments mX = new ParserArguments();
            mX.Errors = new LocationList();
            mX.OtherFlags = arg.OtherFlags & ~0x01;
            mX.TokenizerFlags = arg.TokenizerFlags;
            mX.GlobalRoot = arg.GlobalRoot;
            mX.SourceInfo = arg.SourceInfo;
            mX.CurrentPrefix = arg.CurrentPrefix;
            mX.CompilerWidth = arg.CompilerWidth;
            mX.GeneratorFlags = arg.GeneratorFlags;
            Stack<STVariable> mTmpVars = new Stack<STVariable>();
            // The tree is passed by reference, so folding may replace its root before code is
            // generated from it.
            OptimizeExpressionTreeForConst(ref node, ZapisWynik, MasterID, mTmpVars, mX);

            // wygeneruj kod asemblera
            bool RetVal = MakeCodeFromExpressionTree(node, ref ZapisWynik, arg, MasterID, StoreResult, AssignEquality);

            // The result is that of MakeCodeFromExpressionTree; no extra message is added here
            // when it fails.
            return RetVal;
        }
    }
}
