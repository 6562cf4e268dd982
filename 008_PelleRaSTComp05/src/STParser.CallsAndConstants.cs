/*
 * Lowers parts of a Structured Text expression tree into VM instructions: bit access on a
 * variable, calls to user, built-in and inline functions, plus the constant and array-index
 * variables that lowering needs. Each generator appends instructions to the given VMInstrList and
 * registers the temporaries it creates in MasterID. It then collapses the expression node into a
 * plain identifier that names the result temporary, so later stages treat it like any other
 * variable. GetConstVariableFor is shared by the generators: within one scope, a value of a given
 * type maps to a single constant variable, which is reused on later requests.
 */
using System;
using System.Collections.Generic;

//using PelleRa.Events;
//using PelleRa.IEC61131;

namespace PelleRa.STComp05
{
    public partial class STParser
    {
        /// <summary>
        /// Lowers "target.bit" into an AND with a one-bit mask, then an NE against zero, leaving a
        /// BOOL temporary. For example, bit 3 of a 2-byte variable uses mask 8, and the result is
        /// TRUE when (target AND 8) &lt;&gt; 0. Returns false after reporting an error when the
        /// index does not parse, the target is not a variable, or the index is out of range.
        /// </summary>
        private bool MakeCodeForBitAccess(STParser.ParserArguments arg, STIdentifier MasterID, VMInstrList StoreResult, ExpressionNode inod)
        {
            int Wartosc;
            // The bit index is taken from the right-hand child of the node.
            if (!ParseInt(inod.LastChildNode.Data.Tekst, out Wartosc, arg.GlobalRoot))
                    return arg.Errors.ReportError(inod.LastChildNode.Data.LiniaKodu, String.Format(Messages.Parser_E1A5, inod.LastChildNode.Data.Tekst));
            // Shifts a 64-bit one by the index, e.g. index 5 gives mask 32.
            ulong UserByte = ((ulong)1) << Wartosc;
            // The left-hand child must resolve to a variable; any other kind of identifier makes
            // the cast produce null.
            STVariable ComputeTarget = GetIdentifierByTree(MasterID, inod.FirstChildNode, arg, true) as STVariable;
            if (ComputeTarget == null)
                return arg.Errors.ReportError(inod.FirstChildNode.Data.LiniaKodu, String.Format(Messages.Parser_E26F, inod.FirstChildNode.ToStringExpr()));
            STVariable UserByteVar;
            // The mask constant takes the target's own type, so both AND operands share one type.
            KeyValPair tmpVal = new KeyValPair(UserByte.ToString(), ComputeTarget.VarType);
            if (!GetConstVariableFor(tmpVal, MasterID, inod.Data.LiniaKodu, arg, out UserByteVar))
                return arg.Errors.ReportError(inod.Data.LiniaKodu, String.Format(Messages.Parser_E183, tmpVal.Value, tmpVal.TypeVal.PNazwa, MasterID.PNazwa));
            STVariable CMPAndResultVar = new STVariable();
            CMPAndResultVar.Nazwa = STUtils.GetUniqId("?RMASK?");
            // This is the same flag bit (vvMergeableVariable) given to every compiler-generated temporary in
            // this file.
            CMPAndResultVar.VarVisibility = STVariable.vvMergeableVariable;
            // The masked temporary has the target's type, because it holds the AND result.
            CMPAndResultVar.VarType = ComputeTarget.VarType;
            CMPAndResultVar.VarTypeAsString = CMPAndResultVar.VarType.PNazwa;
            if (!MasterID.RegisterMemberEx(CMPAndResultVar, arg.Errors, inod.Data.LiniaKodu))
                return false;
            // Operands follow the pattern used throughout this file: destination first, then the
            // sources.
            VMInstruction nVMI = new VMInstruction(MakeNamespaceIdent(fDefNamespace, "AND"), null);
            nVMI.Operands.Add(new VMOperand(CMPAndResultVar.RNazwa(MasterID.PNazwa), null, CMPAndResultVar, VMInstrType.itStandard));
            nVMI.Operands.Add(new VMOperand(UserByteVar.RNazwa(MasterID.PNazwa), null, UserByteVar, VMInstrType.itStandard));
            nVMI.Operands.Add(new VMOperand(ComputeTarget.RNazwa(MasterID.PNazwa), null, ComputeTarget, VMInstrType.itStandard));
            StoreResult.AddInstr(nVMI);
            // Valid indices are 0 to BitCount-1. A 2-byte type gives BitCount 16, so index 16 is
            // reported with 15 as the highest allowed.
            int BitCount = tmpVal.TypeVal.fAllocSize * 8;
            if (Wartosc >= BitCount)
                return arg.Errors.ReportError(inod.LastChildNode.Data.LiniaKodu, String.Format(Messages.Parser_E298, Wartosc, BitCount - 1, tmpVal.TypeVal.PNazwa));

            // tmpVal still carries the target's type, so the zero constant has the same type as
            // the masked value it is compared with.
            tmpVal.Value = "0";
            STVariable CMPZeroToResultVar;
            if (!GetConstVariableFor(tmpVal, MasterID, inod.Data.LiniaKodu, arg, out CMPZeroToResultVar))
                return arg.Errors.ReportError(inod.Data.LiniaKodu, String.Format(Messages.Parser_E183, tmpVal.Value, tmpVal.TypeVal.PNazwa, MasterID.PNazwa));
            STVariable CMPResultVar = new STVariable();
            CMPResultVar.Nazwa = STUtils.GetUniqId("?BMASK?");
            CMPResultVar.VarVisibility = STVariable.vvMergeableVariable;
            // Wartosc is reused here only as the out slot of the lookup; the bit index is no
            // longer needed at this point.
            CMPResultVar.VarType = arg.GlobalRoot.QueryGlobalNameType("BOOL", out Wartosc, STTypeCat.tcBuildInType) as STAbstractType;
            if (CMPResultVar.VarType != null)
                CMPResultVar.VarTypeAsString = CMPResultVar.VarType.PNazwa;
            else
                return arg.Errors.ReportStandardError(inod.Data.LiniaKodu, STStandardErrors.CantResolveType, "BOOL");
            if (!MasterID.RegisterMemberEx(CMPResultVar, arg.Errors, inod.Data.LiniaKodu))
                return false;
            // NE writes the BOOL temporary, comparing the masked value with zero.
            nVMI = new VMInstruction(MakeNamespaceIdent(fDefNamespace, "NE"), null);
            nVMI.Operands.Add(new VMOperand(CMPResultVar.RNazwa(MasterID.PNazwa), null, CMPResultVar, VMInstrType.itStandard));
            nVMI.Operands.Add(new VMOperand(CMPAndResultVar.RNazwa(MasterID.PNazwa), null, CMPAndResultVar, VMInstrType.itStandard));
            nVMI.Operands.Add(new VMOperand(CMPZeroToResultVar.RNazwa(MasterID.PNazwa), null, CMPZeroToResultVar, VMInstrType.itStandard));
            StoreResult.AddInstr(nVMI);
            // Removes the children and turns the node into an identifier that names the BOOL
            // temporary.
            inod.Nodes.Clear();
            inod.Data.Typ = STTokenType.ttIdentifier;
            inod.Data.Tekst = CMPResultVar.Nazwa;
            return true;
        }

        /// <summary>
        /// Emits the code for calling sfwy with the already-evaluated arguments in ParamList,
        /// choosing the lowering by the function's category. sfwe is the callee name as written,
        /// used in temporary names and messages. On success, inod becomes an identifier for a
        /// temporary that holds the return value. System procedures and unknown categories are
        /// reported as errors.
        /// </summary>
        private bool MakeCodeForAnyFuncCall(STParser.ParserArguments arg, STIdentifier MasterID, VMInstrList StoreResult, ExpressionNode inod,
            STFunction sfwy, List<STVariable> ParamList, string sfwe)
        {
            switch (sfwy.TypeCat)
            {
                case STTypeCat.tcUserFunction:
                    // A user function gets a call area: a variable holding an instance of the
                    // function's members, looked up by name in MasterID. Later calls to the same
                    // function in this scope find it here and reuse it instead of creating
                    // another.
                    string NazwaWstawkiFunkcyjnej = CreateUserFunctionCallVarSpace(sfwy.PNazwa);
                    STIdentifier MojaWstawkaFunkcyjna = MasterID.QueryMemberName(NazwaWstawkiFunkcyjnej);
                    if (MojaWstawkaFunkcyjna == null)
                    {
                        STVariable CallArea = new STVariable();
                        CallArea.Nazwa = NazwaWstawkiFunkcyjnej;
                        // The call area receives copies of the function's members (parameters and
                        // the return slot), which are addressed by name further down.
                        if (!arg.GlobalRoot.InheritMembersForInstance(sfwy, CallArea, arg.Errors, inod.Data.LiniaKodu))
                            return arg.Errors.ReportError(inod.Data.LiniaKodu, string.Format(Messages.Parser_E191));
                        CallArea.VarTypeAsString = sfwy.PNazwa;
                        int CoTo;
                        CallArea.VarType = arg.GlobalRoot.QueryGlobalNameType(sfwy.PNazwa, out CoTo, STTypeCat.tcUserFunction) as STAbstractType;
                        if (CallArea.VarType == null)
                            return arg.Errors.ReportStandardError(inod.Data.LiniaKodu, STStandardErrors.CantResolveType, sfwy.PNazwa);
                        if (!MasterID.RegisterMemberEx(CallArea, arg.Errors, inod.Data.LiniaKodu))
                            return arg.Errors.ReportError(inod.Data.LiniaKodu, String.Format(Messages.Parser_E192, sfwy.PNazwa));
                        MojaWstawkaFunkcyjna = CallArea;
                    }
                    VMInstruction BeginF = new VMInstruction();
                    // Emitted as a comment instruction; the doubled braces in the format produce
                    // literal braces.
                    BeginF.InstrName = String.Format("{{.BEGIN_CALL {0} }}", sfwy.RNazwa(MasterID.PNazwa));
                    BeginF.InstrType = VMInstrType.itComment;
                    StoreResult.AddInstr(BeginF);
                    VMInstruction pVMI;
                    // Iterates over the declared parameters, not over ParamList, so each declared
                    // parameter is copied into its member of the call area.
                    for (int l = 0; l < sfwy.GetParametersCount(); l++)
                    {
                        STVariable ActPar = sfwy.GetParameter(l);
                        if (ActPar.VarType.TypeCat == STTypeCat.tcStringType)
                        { //*{ "STRASGN", mstr.PNazwa(), pstr.PNazwa() }
                            // String parameters are copied with STRASGN from the argument into the
                            // call area member of the same name.
                            pVMI = new VMInstruction(MakeNamespaceIdent(fVMSysNamespace, "STRASGN"), String.Empty);
                            pVMI.InstrType = VMInstrType.itStandard;
                            pVMI.fSrcLineOffset = inod.Data.LiniaKodu;
                            pVMI.fSourceCodeInfo = arg.SourceInfo;
                            STVariable DstVar = MojaWstawkaFunkcyjna.QueryMemberName(ActPar.Nazwa) as STVariable;
                            if (DstVar == null)
                                return arg.Errors.ReportError(inod.Data.LiniaKodu, String.Format(Messages.Parser_E193, sfwy.GetParameter(l).Nazwa, sfwy.PNazwa));
                            pVMI.Operands.Add(new VMOperand(DstVar.RNazwa(MasterID.PNazwa), null, DstVar, VMInstrType.itStandard));
                            // When fewer arguments than declared parameters are given, the error
                            // is reported and the loop stops; the partly built instruction for
                            // that parameter is not added.
                            if (l >= ParamList.Count)
                            {
                                arg.Errors.ReportError(inod.Data.LiniaKodu, String.Format(Messages.Parser_E296, sfwy.RNazwa(MasterID.PNazwa), l, sfwy.GetParametersCount()));
                                break;
                            }
                            else
                                pVMI.Operands.Add(new VMOperand(ParamList[l].RNazwa(MasterID.PNazwa), null, ParamList[l], VMInstrType.itStandard));
                        }
                        else
                        { //*{ "MEMCP", llocal.PNazwa(), nnumber.PNazwa(), size }
                            // Parameters that are not strings are copied as raw memory with MEMCP,
                            // or with MEMCP4A in ARM32 mode.
                            pVMI = new VMInstruction(MakeNamespaceIdent(fVMSysNamespace, arg.UseARM32modeModifications ? "MEMCP4A" : "MEMCP"), String.Empty);
                            pVMI.InstrType = VMInstrType.itStandard;
                            pVMI.fSrcLineOffset = inod.Data.LiniaKodu;
                            pVMI.fSourceCodeInfo = arg.SourceInfo;
                            STVariable DstVar = MojaWstawkaFunkcyjna.QueryMemberName(ActPar.Nazwa) as STVariable;
                            if (DstVar == null)
                                return arg.Errors.ReportError(inod.Data.LiniaKodu, String.Format(Messages.Parser_E193, sfwy.GetParameter(l).Nazwa, sfwy.PNazwa));
                            pVMI.Operands.Add(new VMOperand(DstVar.RNazwa(MasterID.PNazwa), null, DstVar, VMInstrType.itStandard));
                            if (l >= ParamList.Count)
                            {
                                arg.Errors.ReportError(inod.Data.LiniaKodu, String.Format(Messages.Parser_E296, sfwy.RNazwa(MasterID.PNazwa), l, sfwy.GetParametersCount()));
                                break;
                            }
                            else
                                pVMI.Operands.Add(new VMOperand(ParamList[l].RNazwa(MasterID.PNazwa), null, ParamList[l], VMInstrType.itStandard));
                            // The third operand is an immediate byte count taken from the declared
                            // parameter's fAllocSize, formatted by IntToHexEx with 8 in ARM32 mode
                            // and 4 otherwise.
                            pVMI.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(sfwy.GetParameter(l).fAllocSize, arg.UseARM32modeModifications ? 8 : 4, true), null, VMInstrType.itImmediateValue));
                        }
                        StoreResult.AddInstr(pVMI);
                    }
                    // CALF takes the call area and the label of the function's executable code.
                    pVMI = new VMInstruction(MakeNamespaceIdent(fVMSysNamespace, "CALF"), String.Empty);
                    pVMI.InstrType = VMInstrType.itStandard;
                    pVMI.Operands.Add(new VMOperand(NazwaWstawkiFunkcyjnej, null, MojaWstawkaFunkcyjna, VMInstrType.itStandard));
                    pVMI.Operands.Add(new VMOperand(CreateExecCodeLabel(sfwy.PNazwa), null, sfwy, VMInstrType.itLabel));
                    StoreResult.AddInstr(pVMI);
                    //Koniec skoku
                    STVariable skw = new STVariable();
                    // Dots in the callee name are replaced with underscores, so the generated name
                    // contains no '.'.
                    skw.Nazwa = STUtils.GetUniqId(string.Format("?U?{0}", sfwe.Replace('.', '_')));
                    skw.VarType = sfwy.ReturnType;
                    skw.VarTypeAsString = sfwy.ReturnTypeAsString;
                    skw.VarVisibility |= STVariable.vvMergeableVariable;
                    skw.fAllocSize = sfwy.ReturnType.fAllocSize;
                    skw.fAllocated = sfwy.ReturnType.fAllocated;
                    skw.fSourceCodeInfo = arg.SourceInfo;
                    skw.fSrcLineOffset = inod.Data.LiniaKodu;
                    if (!MasterID.RegisterMemberEx(skw, arg.Errors, inod.Data.LiniaKodu))
                        return false;

                    // The return value is read from the call area member that has the function's
                    // own name, by STRASGN for string results and by MEMCP otherwise.
                    if (arg.GlobalRoot.GetCategoryType(skw.VarType) == CategoryType.ctSTRINGType)
                    { //*{ "STRASGN", mres.PNazwa(), cres.PNazwa() }
                        pVMI = new VMInstruction();
                        pVMI.InstrType = VMInstrType.itStandard;
                        pVMI.InstrName = MakeNamespaceIdent(fVMSysNamespace, "STRASGN");
                        pVMI.InstrCode = String.Empty;
                        pVMI.fSourceCodeInfo = arg.SourceInfo;
                        pVMI.fSrcLineOffset = inod.Data.LiniaKodu;
                        pVMI.Operands.Add(new VMOperand(skw.RNazwa(MasterID.PNazwa), null, skw, VMInstrType.itStandard));
                        STVariable DstVar = MojaWstawkaFunkcyjna.QueryMemberName(sfwy.Nazwa) as STVariable;
                        pVMI.Operands.Add(new VMOperand(DstVar.RNazwa(MasterID.PNazwa), null, DstVar, VMInstrType.itStandard));
                        StoreResult.AddInstr(pVMI);
                    }
                    else
                    { //MEMCP 
                        pVMI = new VMInstruction();
                        pVMI.InstrType = VMInstrType.itStandard;
                        pVMI.InstrName = MakeNamespaceIdent(fVMSysNamespace, arg.UseARM32modeModifications ? "MEMCP4A" : "MEMCP");
                        pVMI.InstrCode = String.Empty;
                        pVMI.fSourceCodeInfo = arg.SourceInfo;
                        pVMI.fSrcLineOffset = inod.Data.LiniaKodu;
                        pVMI.Operands.Add(new VMOperand(skw.RNazwa(MasterID.PNazwa), null, skw, VMInstrType.itStandard));
                        STVariable DstVar = MojaWstawkaFunkcyjna.QueryMemberName(sfwy.Nazwa) as STVariable;
                        pVMI.Operands.Add(new VMOperand(DstVar.RNazwa(MasterID.PNazwa), null, DstVar, VMInstrType.itStandard));
                        // The byte count here comes from the call area's return member, not from
                        // the temporary.
                        pVMI.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(DstVar.fAllocSize, arg.UseARM32modeModifications ? 8 : 4, true), null, VMInstrType.itImmediateValue));
                        StoreResult.AddInstr(pVMI);
                    }
                    pVMI = new VMInstruction();
                    pVMI.InstrType = VMInstrType.itComment;
                    // Unlike BEGIN_CALL, this marker uses the plain name rather than RNazwa.
                    pVMI.InstrName = String.Format("{{.END_CALL {0} }}", sfwy.Nazwa);
                    StoreResult.AddInstr(pVMI);
                    // The node now names the return temporary, so the enclosing expression reads
                    // the call's result from it.
                    inod.Data.Tekst = skw.Nazwa;
                    inod.Data.Typ = STTokenType.ttIdentifier;
                    inod.Nodes.Clear();
                    break;
                // A built-in function becomes a single instruction named after the function and
                // bound to it through InstrExec. The result temporary comes first, followed by
                // each argument in order.
                case STTypeCat.tcBuildInFunction:
                    STVariable MojaFunkcyjnaWstawka = new STVariable();
                    MojaFunkcyjnaWstawka.Nazwa = STUtils.GetUniqId(string.Format("?F?{0}", sfwe.Replace('.', '_')));
                    MojaFunkcyjnaWstawka.VarType = sfwy.ReturnType;
                    MojaFunkcyjnaWstawka.VarTypeAsString = sfwy.ReturnTypeAsString;
                    MojaFunkcyjnaWstawka.VarVisibility |= STVariable.vvMergeableVariable;
                    MojaFunkcyjnaWstawka.fAllocSize = sfwy.ReturnType.fAllocSize;
                    MojaFunkcyjnaWstawka.fAllocated = sfwy.ReturnType.fAllocated;
                    MojaFunkcyjnaWstawka.fSourceCodeInfo = arg.SourceInfo;
                    MojaFunkcyjnaWstawka.fSrcLineOffset = inod.Data.LiniaKodu;
                    if (!MasterID.RegisterMemberEx(MojaFunkcyjnaWstawka, arg.Errors, inod.Data.LiniaKodu))
                        return false;
                    VMInstruction nVMI = new VMInstruction();
                    nVMI.InstrName = sfwy.PNazwa;
                    nVMI.InstrExec = sfwy;
                    nVMI.InstrType = VMInstrType.itStandard;
                    nVMI.fSourceCodeInfo = arg.SourceInfo;
                    nVMI.fSrcLineOffset = inod.Data.LiniaKodu;
                    nVMI.Operands.Add(new VMOperand(MojaFunkcyjnaWstawka.Nazwa, null, MojaFunkcyjnaWstawka, VMInstrType.itStandard));
                    for (int l = 0; l < ParamList.Count; l++)
                    { //Hack ARM 4Bytes 
                        STVariable ccn = ParamList[l];
                        // An argument whose VarVisibility carries the optEnable4ByteModeForArm bit
                        // is checked against its formal parameter before use.
                        if (CPD_Objs.HasBitSet(ccn.VarVisibility, optEnable4ByteModeForArm))
                        {
                            STVariable arg_ccn = sfwy.GetParameter(l);
                            // For a multi-argument function, arguments past the declared list are
                            // matched to the last declared parameter.
                            if (arg_ccn == null && sfwy.MulitArg)//for MultiArg functions
                                arg_ccn = sfwy.GetParameter(sfwy.GetParametersCount() - 1);
                            if (arg_ccn == null)
                                arg.Errors.ReportWarning(inod.Data.LiniaKodu, String.Format(Messages.Parser_E195, l, sfwy.CreateFunctionSignature()));
                            else if (!CPD_Objs.HasBitSet(arg_ccn.VarVisibility, optAllowForVAR_GLOBALanywhere))
                                if (CPD_Objs.HasBitSet(ccn.VarVisibility, 4))
                                {
                                    STVariable TmpArgLiteral;
                                    // When the argument has bit 4 set, it is replaced by the
                                    // shared constant variable for its ConstValue and type.
                                    // Otherwise the call is rejected with an error.
                                    if (!GetConstVariableFor(new KeyValPair(ccn.ConstValue, ccn.VarType), MasterID, inod.Data.LiniaKodu, arg, out TmpArgLiteral))
                                        return arg.Errors.ReportError(inod.Data.LiniaKodu, String.Format(Messages.Parser_E183, ccn.ConstValue, ccn.VarType.PNazwa, MasterID.PNazwa));
                                    ParamList[l] = TmpArgLiteral;
                                }
                                else
                                    return arg.Errors.ReportError(inod.Data.LiniaKodu, String.Format(Messages.Parser_E196, ccn.PNazwa));
                        }
                        nVMI.Operands.Add(new VMOperand(ParamList[l].RNazwa(MasterID.PNazwa), null, ParamList[l], VMInstrType.itStandard));
                    }
                    // Multi-argument calls produce a warning below 2 arguments and an error above
                    // 15. In both cases the instruction is still added below.
                    if (sfwy.MulitArg && ParamList.Count < 2)
                        arg.Errors.ReportWarning(inod.Data.LiniaKodu, String.Format(Messages.Parser_W07D, sfwy.PNazwa, ParamList.Count));
                    if (sfwy.MulitArg && ParamList.Count > 15)
                        arg.Errors.ReportError(inod.Data.LiniaKodu, String.Format(Messages.Parser_E2A2, sfwy.PNazwa, ParamList.Count));
                    StoreResult.AddInstr(nVMI);
                    inod.Data.Tekst = MojaFunkcyjnaWstawka.Nazwa;
                    inod.Data.Typ = STTokenType.ttIdentifier;
                    inod.Nodes.Clear();
                    break;
                // An inline function has its body expanded directly into StoreResult by
                // InsertInLineFunCode, which writes into the ?I? temporary passed by ref.
                case STTypeCat.tcInlineFunction:
                    STVariable MojaInlinowaIFunkcyjnaWstawka = new STVariable();
                    MojaInlinowaIFunkcyjnaWstawka.Nazwa = STUtils.GetUniqId(string.Format("?I?{0}", sfwe.Replace('.', '_')));
                    MojaInlinowaIFunkcyjnaWstawka.VarType = sfwy.ReturnType;
                    MojaInlinowaIFunkcyjnaWstawka.VarTypeAsString = sfwy.ReturnTypeAsString;
                    MojaInlinowaIFunkcyjnaWstawka.VarVisibility |= STVariable.vvMergeableVariable;
                    MojaInlinowaIFunkcyjnaWstawka.fAllocSize = sfwy.ReturnType.fAllocSize;
                    MojaInlinowaIFunkcyjnaWstawka.fAllocated = sfwy.ReturnType.fAllocated;
                    MojaInlinowaIFunkcyjnaWstawka.fSourceCodeInfo = arg.SourceInfo;
                    MojaInlinowaIFunkcyjnaWstawka.fSrcLineOffset = inod.Data.LiniaKodu;
                    if (!MasterID.RegisterMemberEx(MojaInlinowaIFunkcyjnaWstawka, arg.Errors, inod.Data.LiniaKodu))
                        return false;
                    if (!InsertInLineFunCode(ref MojaInlinowaIFunkcyjnaWstawka, (STInlineFunc)sfwy, ParamList, MasterID, StoreResult, arg))
                        return arg.Errors.ReportError(inod.Data.LiniaKodu, String.Format(Messages.Parser_E197));
                    inod.Data.Tekst = MojaInlinowaIFunkcyjnaWstawka.Nazwa;
                    inod.Data.Typ = STTokenType.ttIdentifier;
                    inod.Nodes.Clear();
                    break;
                case STTypeCat.tcSysProc:
                    return arg.Errors.ReportError(inod.Data.LiniaKodu, String.Format(Messages.Parser_E198, sfwe));
                default:
                    // This message text is written inline rather than taken from Messages.
                    return arg.Errors.ReportError(inod.Data.LiniaKodu, string.Format(@"Calling ""{0}"" (unknown-function-like) from user space is not available.", sfwe));
            }
            return true;
        }

        /// <summary>
        /// Returns in locvarcst a scope-level variable that holds the constant kvp.Value with type
        /// kvp.TypeVal. An existing compiler-made constant is reused when one matches; otherwise a
        /// new one is created, registered and given init code. Returns false after an error;
        /// callers must check the result before using locvarcst.
        /// </summary>
        public bool GetConstVariableFor(KeyValPair kvp, STIdentifier MasterID, int CodeLine, STParser.ParserArguments arg, out STVariable locvarcst)
        {
            locvarcst = null; bool SpStr = false;
            if (kvp.TypeVal.TypeCat == STTypeCat.tcStringType)
            {
                // Bit 1 of the string type's stFlags must match as well, so strings that differ
                // only in that flag never share a constant.
                SpStr = CPD_Objs.HasBitSet(((STBIStringType)kvp.TypeVal).stFlags, 1);
                // The value includes its two quote characters, so '' gives length 0 and 'abc'
                // gives 3.
                int JestMlen = kvp.Value.Length - 2;
                foreach (STIdentifier Identyfikator in MasterID.Members)
                {
                    locvarcst = Identyfikator as STVariable;
                    // A string constant matches on any string type with the same maximum length
                    // and flag, together with an ordinal-equal value. Setting locvarcst to null on
                    // each miss means a loop with no match ends with null.
                    if (locvarcst != null && CPD_Objs.HasBitSet(locvarcst.VarVisibility, STVariable.vvVariableReplacedConst) && locvarcst.VarType.TypeCat == STTypeCat.tcStringType &&
                        ((STBIStringType)locvarcst.VarType).GetStringMaxLength() == JestMlen && CPD_Objs.HasBitSet(((STBIStringType)locvarcst.VarType).stFlags, 1) == SpStr &&
                        locvarcst.ConstValue.Equals(kvp.Value, StringComparison.Ordinal))
                        break;
                    else
                        locvarcst = null;
                }
            }
            else
                foreach (STIdentifier Identyfikator in MasterID.Members)
                {
                    locvarcst = Identyfikator as STVariable;
                    // Constants that are not strings match only when the type compares equal with
                    // == and the value is ordinal-equal.
                    if (locvarcst != null && CPD_Objs.HasBitSet(locvarcst.VarVisibility, STVariable.vvVariableReplacedConst) && locvarcst.VarType == kvp.TypeVal &&
                        locvarcst.ConstValue.Equals(kvp.Value, StringComparison.Ordinal))
                        break;
                    else
                        locvarcst = null;
                }
            // No match was found, so a new constant variable is built here.
            if (locvarcst == null)
            {
                locvarcst = new STVariable();
                locvarcst.Nazwa = STUtils.GetUniqId("?L?CST");
                if (kvp.TypeVal.TypeCat == STTypeCat.tcStringType)
                {
                    int JestMlen = kvp.Value.Length - 2;
                    // An existing string type in the global tree with the right length and flag is
                    // reused, and the first one found wins.
                    List<STBIStringType> TreeStrings = arg.GlobalRoot.GetTreeStringTypes();
                    foreach (STBIStringType Identyfikator in TreeStrings)
                        if (Identyfikator.GetStringMaxLength() == JestMlen && CPD_Objs.HasBitSet(Identyfikator.stFlags, 1) == SpStr)
                        { locvarcst.VarType = Identyfikator; break; }
                    if (locvarcst.VarType == null)
                    {
                        // When no string type fits, a new one is created with that length and a ''
                        // default and registered in MasterID.
                        STBIStringType GenStrTypeVal = new STBIStringType(STUtils.GetUniqId("?STRCST"), JestMlen, "''", SpStr ? 1 : 0);
                        if (!MasterID.RegisterMemberEx(GenStrTypeVal, arg.Errors, CodeLine))
                            return false;
                        locvarcst.VarType = GenStrTypeVal;
                    }
                    locvarcst.VarTypeAsString = locvarcst.VarType.PNazwa;
                    locvarcst.fAllocSize = locvarcst.VarType.fAllocSize;
                    locvarcst.fAllocated = locvarcst.VarType.fAllocated;
                }
                else
                { 
                    locvarcst.VarType = kvp.TypeVal;
                    locvarcst.VarTypeAsString = kvp.TypeVal.PNazwa;
                    locvarcst.fAllocSize = kvp.TypeVal.fAllocSize;
                    locvarcst.fAllocated = kvp.TypeVal.fAllocated;
                }
                locvarcst.fSrcLineOffset = CodeLine;
                locvarcst.fSourceCodeInfo = arg.SourceInfo;
                // Flag vvVariableReplacedConst marks a compiler-made constant; the lookups above search only for
                // it.
                locvarcst.VarVisibility = STVariable.vvVariableReplacedConst;
                // Init code is generated into the variable's own instruction list, so it stays
                // apart from StoreResult.
                locvarcst.fInitCode = new VMInstrList();
                locvarcst.ConstValue = kvp.Value;
                if (!MasterID.RegisterMemberEx(locvarcst, arg.Errors, CodeLine))//Dodanie zmiennej do identyfikatora tymczasowego
                    return false;
                // InitTypeValue fills fInitCode with the code that sets the constant to kvp.Value.
                if (!InitTypeValue(locvarcst, kvp, arg, MasterID, locvarcst.fInitCode, CodeLine))
                    return arg.Errors.ReportError(CodeLine, String.Format(Messages.Parser_E1A0, locvarcst.PNazwa));
            }
            return true;
        }

        /// <summary>
        /// Creates an INT variable for indexing the array Tablica. Returns null when INT cannot be
        /// resolved or registration fails.
        /// </summary>
        public STVariable CreateArrayIndexerIdent(STVariable Tablica, STIdentifier MasterID, STParser.ParserArguments arg, int SrcLine)
        {
            STVariable zm = new STVariable();
            zm.Nazwa = CreateArrayIndexerName(Tablica);
            zm.fSrcLineOffset = SrcLine;
            zm.fSourceCodeInfo = arg.SourceInfo;
            int Pozycja;
            // The indexer always has type INT, whatever the array's element or index type.
            zm.VarType = arg.GlobalRoot.QueryGlobalNameType("INT", out Pozycja) as STAbstractType;
            if (zm.VarType == null)
            {
                arg.Errors.ReportStandardError(SrcLine, STStandardErrors.CantResolveType, "INT");
                return null;
            }
            else
                zm.VarTypeAsString = zm.VarType.PNazwa;
            zm.fAllocSize = zm.VarType.fAllocSize;
            zm.fAllocated = zm.VarType.fAllocated;

            // Registration is attempted only when UniqueMemberName accepts the name; otherwise the
            // variable is returned without being registered.
            if (MasterID.UniqueMemberName(zm.Nazwa, null) && !MasterID.RegisterMemberEx(zm, arg.Errors, SrcLine))
                return null;

            return zm;
        }

        /// <summary>
        /// Builds the indexer name from the ?LAC? prefix and the array name, with dots replaced by
        /// underscores, passed through GetUniqId.
        /// </summary>
        public static string CreateArrayIndexerName(STVariable zm)
        {
            return STUtils.GetUniqId(string.Format("?LAC?{0}", zm.Nazwa.Replace('.', '_')));
        }
    }
}
