/*
 * Turns a parsed ST expression tree into intermediate VM instructions that leave the expression's
 * value in a target variable, rewriting the tree in place as it goes. First the whole tree is
 * tried as a compile-time constant, and if that works only an initialisation of the target is
 * emitted. Otherwise AND and OR nodes become short-circuit jump code or a single built-in call,
 * and literal constants are swapped for constant variables. The tree is then collapsed level by
 * level from the deepest operators upward, each operator, call or array read leaving a temporary
 * identifier in its place. When only one identifier is left at the root, it is merged into the
 * target or copied to it. The method calls itself for AND/OR operands and for array index
 * expressions.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PelleRa.STComp05
{
    public partial class STParser
    {
        /// <summary>
        /// Tworzy kod pośredni z drzewa ze zbudowanym wyrażeniem.
        /// </summary>
        /// <param name="ZapisWynik">Zmienna do której należy zapisać wynik obliczeń.</param>
        /// <param name="StoreResult">Lista poleceń kodu pośredniego do której należy zapisać obliczenia.</param>
        /// <param name="arg">Argumenty bieżącego parsera.</param>
        /// <param name="MasterID">Zmienna opisująca enumerator nazw.</param>
        /// <param name="Drzewo">Korzeń drzewa wyrażeia obliczeniowego.</param>
        /// <returns>True jeżeli kod został wygenerowany.</returns>
        public bool MakeCodeFromExpressionTree(ExpressionNode Drzewo, ref STVariable ZapisWynik, ParserArguments arg, STIdentifier MasterID, VMInstrList StoreResult, bool AssignEquality)
        {
            int m = Drzewo.GetTreeDepth(0);

            int t;

            List<ExpressionNode> nodes = new List<ExpressionNode>();

            // OnFailArg copies the caller's settings but gets its own error list. Diagnostics from
            // the constant-fold attempt and from the short-circuit attempts on AND/OR operands
            // therefore stay out of arg.Errors unless they are copied over, as happens when kvpLoc
            // is 1. The same object is shared by every recursive operand call below and collects
            // their temporaries through AddFndVar.
            ParserArguments OnFailArg = new ParserArguments();
            OnFailArg.OtherFlags = arg.OtherFlags;
            OnFailArg.TokenizerFlags = arg.TokenizerFlags;
            OnFailArg.CurrentPrefix = arg.CurrentPrefix;
            OnFailArg.GlobalRoot = arg.GlobalRoot;
            OnFailArg.Errors = new LocationList();
            OnFailArg.SourceInfo = arg.SourceInfo;
            OnFailArg.CompilerWidth = arg.CompilerWidth;
            OnFailArg.GeneratorFlags = arg.GeneratorFlags;

            // This stack is used only by the folding attempt just below and is discarded
            // afterwards.
            Stack<STVariable> _BrachingVariables = new Stack<STVariable>();
            KeyValPair kvp;
            int kvpLoc;
            // EvalExpressionTreeToConst tries to reduce the whole tree to one typed literal in
            // kvp, reporting into OnFailArg rather than arg. kvpLoc tells how a failure happened:
            // a value of 1 is treated as a hard error, and any other failure falls through to
            // normal code generation.
            if (EvalExpressionTreeToConst(Drzewo, ZapisWynik, MasterID, _BrachingVariables, OnFailArg, out kvp, out kvpLoc))
            {
                // AssignEquality together with a target that has neither a type object nor a type
                // name means the target adopts the expression's type. For example, a folded
                // constant of type INT makes an untyped target INT, copies INT's allocation size
                // and allocation flags, and records the literal text as the target's ConstValue.
                if (AssignEquality && (ZapisWynik.VarType == null) && String.IsNullOrEmpty(ZapisWynik.VarTypeAsString))
                {
                    ZapisWynik.VarType = kvp.TypeVal;
                    ZapisWynik.VarTypeAsString = kvp.TypeVal.PNazwa;
                    ZapisWynik.fAllocSize = kvp.TypeVal.fAllocSize;
                    ZapisWynik.fAllocated = kvp.TypeVal.fAllocated;
                    ZapisWynik.ConstValue = kvp.Value;
                    // Targets whose name starts with ?ARIDX? (the prefix is tested
                    // case-insensitively) do not get the vvVariableReplacedConst visibility bit. Every other
                    // target folded this way does.
                    if (!ZapisWynik.Nazwa.StartsWith("?ARIDX?", StringComparison.CurrentCultureIgnoreCase))
                        ZapisWynik.VarVisibility |= STVariable.vvVariableReplacedConst;
                    // InitTypeValue emits the initialisation of the target with the folded value,
                    // and its result becomes the result of the whole method.
                    return InitTypeValue(ZapisWynik, kvp, arg, MasterID, StoreResult, Drzewo.Data.LiniaKodu);
                }
                else
                {
                    // A target that already has a type must match the constant's type under
                    // SubCompareTypes. On a mismatch, CanImplictConstantToType decides whether the
                    // literal may still be stored. The match is then tested a second time, and
                    // only a passing second test leads to InitTypeValue. A failing second test
                    // gives E22B, and a rejected conversion gives E0FA.
                    if (!arg.GlobalRoot.SubCompareTypes(ZapisWynik.VarType, kvp.TypeVal))
                    {
                        // W takiej sytuacji można zawsze podstawić literał do zmiennej - zawsze !
                        if (CanImplictConstantToType(ZapisWynik.VarType, kvp, arg))
                        {
                            if (arg.GlobalRoot.SubCompareTypes(ZapisWynik.VarType, kvp.TypeVal))
                            {
                                return InitTypeValue(ZapisWynik, kvp, arg, MasterID, StoreResult, Drzewo.Data.LiniaKodu);
                            }
                            else
                            {
                                return arg.Errors.ReportError(Drzewo.Data.LiniaKodu, Messages.Parser_E22B);
                            }
                        }

                        return arg.Errors.ReportError(Drzewo.Data.LiniaKodu, Messages.Parser_E0FA);
                    }

                    // Types match on the first test, so the constant is written without any
                    // conversion step.
                    return InitTypeValue(ZapisWynik, kvp, arg, MasterID, StoreResult, Drzewo.Data.LiniaKodu);
                }
            }
            else if (kvpLoc == 1)
            {
                // E0F7 is reported first and the errors gathered during the folding attempt follow
                // it, so the underlying cause is visible; no instructions are generated.
                arg.Errors.ReportError(Drzewo.Data.LiniaKodu, Messages.Parser_E0F7);
                arg.Errors.AppendItems(OnFailArg.Errors);
                return false;
            }

            // From here the tree is handled as a flat list of its nodes. The list is rebuilt after
            // every rewrite, because a rewrite removes subtrees and the old list would still hold
            // their nodes.
            nodes.Clear();
            Drzewo.TreeNodesToLinear(nodes);

            // Wychwytywanie AND i OR. Musi być najpierw !!
            int nr = 0;
            // The scan restarts at index 0 after each successful AND/OR rewrite (nr is set to -1,
            // then incremented), so nested and chained operators are handled one at a time until
            // none is left that can be rewritten. A node whose rewrite attempt fails stays an
            // operator node and the scan moves past it, leaving it to the level-by-level pass
            // below.
            while (nr < nodes.Count)
            {
                ExpressionNode nd = nodes[nr];
                if (nd.Data.Typ == STTokenType.ttOperator)
                {
                    // Both the keyword AND, compared case-insensitively, and the symbol & are
                    // treated as the same operator here.
                    if (nd.Data.Tekst.Equals("AND", StringComparison.CurrentCultureIgnoreCase) || nd.Data.Tekst.Equals("&", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Sprawdzenie rozmiaru drzewa.
                        int xd = nd.GetTreeDepth(0);
                        // The depth is measured from this operator node. A deep operand anywhere
                        // below it rejects the whole AND with E273, before any code is generated
                        // for it.
                        if (xd > 15) // Wielkość 15 wynika ze wszystkich mozliwych polecen w rozkazach BOOL AND , OR.
                        {
                            return arg.Errors.ReportError(nd.Data.LiniaKodu, Messages.Parser_E273);
                        }

                        // The jump-based path works on a clone. The recursive calls rewrite the
                        // tree they are given, so working on the clone leaves nd's own operands
                        // intact if the attempt is abandoned.
                        ExpressionNode AndNode = nd.CloneTreeFromSelf();
                        t = 0;
                        bool val = true;

                        bool br = false;

                        // The BOOL type is looked up once per AND. The out value of
                        // QueryGlobalNameType lands in m, which replaces the depth computed at the
                        // start; m is measured again before the level pass reads it.
                        STAbstractType tpBOOL = arg.GlobalRoot.QueryGlobalNameType("BOOL", out m) as STAbstractType;

                        // additionalInstr buffers the jump-based code. It is appended to
                        // StoreResult only after every operand has produced code, and is cleared
                        // otherwise, so a failed attempt leaves no instructions behind. The
                        // two-identifier shortcut writes straight to StoreResult instead.
                        VMInstrList additionalInstr = new VMInstrList();

                        // Shortcut for X AND Y with exactly two plain identifiers. If both resolve
                        // to variables with browse result 0, both are BOOL, and a built-in AND
                        // over BOOL types exists, a single instruction computes the result into a
                        // fresh temporary. Any lookup or type check that does not fit falls
                        // through to the jump-based code.
                        if (nd.Nodes.Count == 2 && nd.Nodes[0].Data.Typ == STTokenType.ttIdentifier && nd.Nodes[1].Data.Typ == STTokenType.ttIdentifier)
                        {
                            // Staramy się zoptymalizować do jednego rozkazu ANDB oszczędza się XOR, JZ oraz zając zmienna tymczasową.

                            int nrIdent = 0;
                            // The variable is looked up by name in MasterID first. BrowseIdent is
                            // used only when that fails, and its out value nrIdent must stay 0 for
                            // the shortcut to go on.
                            STIdentifier id = MasterID.GetIdentifierByName(nd.Nodes[0].Data.Tekst);
                            if (id == null)
                            {
                                id = MasterID.BrowseIdent(nd.Nodes[0].Data.Tekst, arg.GlobalRoot, out nrIdent);
                            }

                            STVariable VarAND = id as STVariable;
                            if (VarAND != null && nrIdent == 0)
                            {
                                // An operand carrying the optEnable4ByteModeForArm bit in its
                                // VarVisibility cannot be used here, and code generation for this
                                // expression ends with E196.
                                if (CPD_Objs.HasBitSet(VarAND.VarVisibility, optEnable4ByteModeForArm) || nrIdent == 2)
                                    return arg.Errors.ReportError(nd.Nodes[0].Data.LiniaKodu, String.Format(Messages.Parser_E196, nd.Nodes[0].Data.Tekst));

                                id = MasterID.GetIdentifierByName(nd.Nodes[1].Data.Tekst);
                                if (id == null)
                                {
                                    id = MasterID.BrowseIdent(nd.Nodes[1].Data.Tekst, arg.GlobalRoot, out nrIdent);
                                }

                                STVariable VarXANDX = id as STVariable;
                                if (VarXANDX != null && nrIdent == 0)
                                {
                                    if (CPD_Objs.HasBitSet(VarXANDX.VarVisibility, optEnable4ByteModeForArm) || nrIdent == 2)
                                        return arg.Errors.ReportError(nd.Nodes[1].Data.LiniaKodu, String.Format(Messages.Parser_E196, nd.Nodes[1].Data.Tekst));

                                    // Both operands must compare as BOOL under SubCompareTypes.
                                    // Otherwise the shortcut is skipped silently and br stays
                                    // false.
                                    if (arg.GlobalRoot.SubCompareTypes(tpBOOL, VarAND.VarType) && arg.GlobalRoot.SubCompareTypes(tpBOOL, VarXANDX.VarType))
                                    {
                                        STFunction fun;
                                        // MatchFunction is asked for AND with three BOOL types.
                                        // Only a match that is an STBuildInFunc is used, because
                                        // its name and executor go straight into the emitted
                                        // instruction.
                                        if (arg.GlobalRoot.MatchFunction(out fun, "AND", out nrIdent, tpBOOL, tpBOOL, tpBOOL))
                                        {
                                            STBuildInFunc fbi = fun as STBuildInFunc;
                                            if (fbi != null)
                                            {
                                                // Znaleziono !!
                                                STVariable bVar = new STVariable();
                                                // GetUniqId makes the temporary's name unique from
                                                // the ?LOPT?AND stem, so several rewrites in one
                                                // scope do not clash when they are registered in
                                                // MasterID.
                                                bVar.Nazwa = STUtils.GetUniqId("?LOPT?AND");
                                                bVar.VarType = tpBOOL;
                                                bVar.VarTypeAsString = tpBOOL.PNazwa;
                                                bVar.fSourceCodeInfo = arg.SourceInfo;
                                                bVar.fSrcLineOffset = nd.Data.LiniaKodu;
                                                bVar.fAllocSize = tpBOOL.fAllocSize;
                                                bVar.fAllocated = tpBOOL.fAllocated;
                                                // The vvMergeableVariable bit is the one the final assignment
                                                // tests to decide whether a variable may be merged
                                                // into its target instead of copied.
                                                bVar.VarVisibility |= STVariable.vvMergeableVariable; // Opcja CPD_Objs.optMergedStateVariable - nie działa za dobrze (Nie wiem czemu !), ale działa CPD_Objs.optInlineStateVariable właczona zmienna

                                                // Zarejestruj zmienną
                                                if (!MasterID.RegisterMemberEx(bVar, arg.Errors, bVar.fSrcLineOffset))
                                                {
                                                    return arg.Errors.ReportError(bVar.fSrcLineOffset, String.Format(Messages.Parser_E0FC, bVar.PNazwa));
                                                }

                                                // Wstaw instrukcje.
                                                VMInstruction iAdd = new VMInstruction();
                                                // The instruction carries the built-in function both
                                                // by name and as InstrExec, and takes its source
                                                // position from the AND token.
                                                iAdd.InstrName = fbi.PNazwa;
                                                iAdd.InstrExec = fbi;
                                                iAdd.InstrType = VMInstrType.itStandard;
                                                iAdd.fSourceCodeInfo = arg.SourceInfo;
                                                iAdd.fSrcLineOffset = nd.Data.LiniaKodu;
                                                // Operand order is result temporary first, then the
                                                // left and right inputs. Each operand names its
                                                // variable through RNazwa with the scope's PNazwa
                                                // and also keeps the variable object.
                                                iAdd.Operands.Add(new VMOperand(bVar.RNazwa(MasterID.PNazwa), null, bVar, VMInstrType.itStandard));
                                                iAdd.Operands.Add(new VMOperand(VarAND.RNazwa(MasterID.PNazwa), null, VarAND, VMInstrType.itStandard));
                                                iAdd.Operands.Add(new VMOperand(VarXANDX.RNazwa(MasterID.PNazwa), null, VarXANDX, VMInstrType.itStandard));
                                                StoreResult.AddInstr(iAdd);

                                                // Modyfikuj drzewo .
                                                nd.Nodes.Clear();
                                                // After the instruction is emitted, nd becomes a
                                                // leaf identifier naming the temporary, with its
                                                // children and SecondItemPtr dropped. Later passes
                                                // therefore see the whole X AND Y as one BOOL
                                                // variable already registered in MasterID.
                                                nd.Data.Tekst = bVar.Nazwa;
                                                nd.Data.Typ = STTokenType.ttIdentifier;
                                                nd.SecondItemPtr = null;

                                                // Uaktywnij drzewa
                                                nodes.Clear();
                                                Drzewo.TreeNodesToLinear(nodes);
                                                // nr is set to -1 because the enclosing loop adds
                                                // one before the next test, restarting the scan at
                                                // index 0 of the rebuilt list. br tells the
                                                // jump-based block below to skip this AND.
                                                nr = -1;
                                                br = true; // Dla ominiecia generacji AND !
                                            }
                                        }
                                    }
                                }
                                else if (nd.Nodes[1].GetTreeDepth(0) == 0)
                                {
                                    return arg.Errors.ReportStandardError(nd.Nodes[1].Data.LiniaKodu, STStandardErrors.seVarIdentNotFound, nd.Nodes[1].Data.Tekst);
                                }
                            }
                            else if (nd.Nodes[0].GetTreeDepth(0) == 0)
                            {
                                // The same rule applies to the left operand: a leaf is an error
                                // here, while a subtree goes on to the jump-based code.
                                return arg.Errors.ReportStandardError(nd.Nodes[0].Data.LiniaKodu, STStandardErrors.seVarIdentNotFound, nd.Nodes[0].Data.Tekst);
                            }
                        }

                        if (!br)
                        {
                            // labelAfterAND is the jump target for the first operand found false.
                            // Its name starts with a colon and carries the scope name, and
                            // GetUniqId makes it unique, so each AND gets its own label.
                            string labelAfterAND = STUtils.GetUniqId(String.Format(":?{0}?AND", MasterID.PNazwa));
                            // Operands are handled in order, and the loop stops at the first one
                            // that cannot be compiled (val false). For A AND (B > 1) AND C under
                            // one node, this gives a test of A, then B > 1 computed into a
                            // ?LR?ANDA temporary and tested, then a test of C, each followed by
                            // its own JZ.
                            while (val && (t < AndNode.Nodes.Count))
                            {
                                STVariable ExprANDVal;
                                // A leaf identifier is tested directly. It must resolve through
                                // GetIdentifierByName, because BrowseIdent is not tried here. Its
                                // type must be BOOL, otherwise val turns false and the attempt
                                // ends without an error.
                                if (AndNode.Nodes[t].Data.Typ == STTokenType.ttIdentifier && AndNode.Nodes[t].GetTreeDepth(0) == 0)
                                {
                                    ExprANDVal = MasterID.GetIdentifierByName(AndNode.Nodes[t].Data.Tekst) as STVariable;
                                    if (ExprANDVal == null)
                                    {
                                        return arg.Errors.ReportStandardError(AndNode.Nodes[t].Data.LiniaKodu, STStandardErrors.seVarIdentNotFound, AndNode.Nodes[t].Data.Tekst);
                                    }
                                    else
                                    {
                                        if (CPD_Objs.HasBitSet(ExprANDVal.VarVisibility, optEnable4ByteModeForArm))
                                            return arg.Errors.ReportError(AndNode.Nodes[t].Data.LiniaKodu, String.Format(Messages.Parser_E196, AndNode.Nodes[t].Data.Tekst));
                                    }
                                    val = arg.GlobalRoot.SubCompareTypes(ExprANDVal.VarType, tpBOOL);
                                }
                                else
                                {
                                    // Any other operand is compiled by a recursive call into a
                                    // fresh BOOL temporary. The temporary is registered with
                                    // OnFailArg through AddFndVar, and OnFailArg's error list is
                                    // emptied first. The call uses OnFailArg and additionalInstr
                                    // rather than arg and StoreResult, so a failure has no effect
                                    // outside this attempt. AssignEquality is false because the
                                    // temporary already has a type.
                                    ExprANDVal = new STVariable();
                                    ExprANDVal.Nazwa = STUtils.GetUniqId("?LR?ANDA");
                                    ExprANDVal.VarType = tpBOOL;
                                    ExprANDVal.VarTypeAsString = tpBOOL.PNazwa;
                                    ExprANDVal.fAllocSize = tpBOOL.fAllocSize;
                                    ExprANDVal.fAllocated = tpBOOL.fAllocated;
                                    ExprANDVal.VarVisibility |= STVariable.vvMergeableVariable; // Opcja CPD_Objs.optMergedStateVariable - nie działa za dobrze (Nie wiem czemu !), ale działa CPD_Objs.optInlineStateVariable włączona zmienna
                                    OnFailArg.AddFndVar(ExprANDVal);
                                    OnFailArg.Errors.Clear();
                                    // ExprANDVal is passed by ref. The final merge step of the
                                    // recursive call may redirect it to the variable it merged
                                    // with, and the JZ below must name whichever variable now
                                    // holds the value.
                                    val = MakeCodeFromExpressionTree(AndNode.Nodes[t], ref ExprANDVal, OnFailArg, MasterID, additionalInstr, false);
                                }

                                if (val)
                                {
                                    // JZ jumps to labelAfterAND when the operand is zero, so once
                                    // one operand is false the remaining ones are not evaluated. A
                                    // variable with a ParentObject is named through RNazwa; any
                                    // other variable is named by its bare Nazwa.
                                    VMInstruction JnzInstr = new VMInstruction();
                                    JnzInstr.fSourceCodeInfo = arg.SourceInfo;
                                    JnzInstr.fSrcLineOffset = AndNode.Nodes[t].Data.LiniaKodu;
                                    JnzInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "JZ");
                                    if (ExprANDVal.ParentObject != null)
                                        JnzInstr.Operands.Add(new VMOperand(ExprANDVal.RNazwa(MasterID.PNazwa), null, ExprANDVal, VMInstrType.itStandard));
                                    else
                                        JnzInstr.Operands.Add(new VMOperand(ExprANDVal.Nazwa, null, ExprANDVal, VMInstrType.itStandard));
                                    JnzInstr.Operands.Add(new VMOperand(labelAfterAND, null, null, VMInstrType.itLabel));
                                    additionalInstr.AddInstr(JnzInstr);
                                }

                                t++;
                            }

                            // The AND gets its result temporary only when every operand produced
                            // code. The buffered sequence then reads: operand code each followed
                            // by JZ to labelAfterAND, result := TRUE, JMP labelAfterBR,
                            // labelAfterAND:, result := FALSE, labelAfterBR:.
                            if (val)
                            {
                                // MergeVariablesForObject receives OnFailArg, the context that
                                // collected the operand temporaries through AddFndVar. A failure
                                // to merge them is reported as E0FB.
                                if (!MasterID.MergeVariablesForObject(OnFailArg, true, false))
                                {
                                    return arg.Errors.ReportError(nd.Data.LiniaKodu, Messages.Parser_E0FB);
                                }

                                STVariable btVar = new STVariable();
                                btVar.Nazwa = STUtils.GetUniqId("?LR?ANDB");
                                btVar.VarType = tpBOOL;
                                btVar.VarTypeAsString = tpBOOL.PNazwa;
                                btVar.fSourceCodeInfo = arg.SourceInfo;
                                btVar.fSrcLineOffset = nd.Data.LiniaKodu;
                                btVar.fAllocSize = tpBOOL.fAllocSize;
                                btVar.fAllocated = tpBOOL.fAllocated;
                                btVar.VarVisibility |= STVariable.vvMergeableVariable; // Opcja CPD_Objs.optMergedStateVariable - nie działa za dobrze (Nie wiem czemu !), ale działa CPD_Objs.optInlineStateVariable włączona zmienna

                                // Zarejestruj zmienną
                                if (!MasterID.RegisterMemberEx(btVar, arg.Errors, btVar.fSrcLineOffset))
                                {
                                    return arg.Errors.ReportError(btVar.fSrcLineOffset, String.Format(Messages.Parser_E0FC, btVar.PNazwa));
                                }

                                // Inicjalizuj zmienna
                                KeyValPair tmpVarKVP = new KeyValPair("TRUE", tpBOOL);
                                // The TRUE initialisation is written into additionalInstr after
                                // all operand tests. It is reached only when no JZ jumped, that
                                // is, when every operand was true.
                                if (!InitTypeValue(btVar, tmpVarKVP, arg, MasterID, additionalInstr, btVar.fSrcLineOffset))
                                {
                                    return arg.Errors.ReportError(btVar.fSrcLineOffset, String.Format(Messages.Parser_E0FD, btVar.PNazwa));
                                }

                                // Instrukcja przeskoku za nią - RSTT.
                                string labelAfterBR = STUtils.GetUniqId(String.Format(":?{0}?EAND", MasterID.PNazwa));
                                VMInstruction brInstr = new VMInstruction();
                                brInstr.fSourceCodeInfo = arg.SourceInfo;
                                brInstr.fSrcLineOffset = nd.Nodes[0].Data.LiniaKodu;
                                // This JMP skips the FALSE assignment on the path where every
                                // operand was true.
                                brInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "JMP");
                                brInstr.Operands.Add(new VMOperand(labelAfterBR, null, null, VMInstrType.itLabel));
                                additionalInstr.AddInstr(brInstr);

                                brInstr = new VMInstruction();
                                brInstr.fSourceCodeInfo = arg.SourceInfo;
                                brInstr.fSrcLineOffset = nd.Nodes[0].Data.LiniaKodu;
                                // The label is emitted as an instruction of type itLabel whose
                                // InstrName is the label text. The JZ instructions above refer to
                                // the same text through their itLabel operands.
                                brInstr.InstrName = labelAfterAND;
                                brInstr.InstrType = VMInstrType.itLabel;
                                additionalInstr.AddInstr(brInstr);

                                // Jako że jest przeskok to należy ustawić wartość na false !
                                tmpVarKVP.Value = "FALSE";
                                // tmpVarKVP is reused with its value switched to FALSE. This
                                // initialisation sits right after labelAfterAND, so it runs only
                                // when a JZ was taken.
                                if (!InitTypeValue(btVar, tmpVarKVP, arg, MasterID, additionalInstr, btVar.fSrcLineOffset))
                                {
                                    return arg.Errors.ReportError(btVar.fSrcLineOffset, String.Format(Messages.Parser_E0FE, btVar.PNazwa));
                                }

                                // Instrukcja etykiety.
                                brInstr = new VMInstruction();
                                brInstr.fSourceCodeInfo = arg.SourceInfo;
                                brInstr.fSrcLineOffset = nd.Nodes[0].Data.LiniaKodu;
                                brInstr.InstrName = labelAfterBR;
                                brInstr.InstrType = VMInstrType.itLabel;
                                additionalInstr.AddInstr(brInstr);

                                // Modyfikowanie drzewa.
                                nd.Nodes.Clear();
                                // As in the shortcut, nd becomes an identifier for the result
                                // temporary. The buffered code is appended to StoreResult only at
                                // this point, after both labels are in place.
                                nd.Data.Tekst = btVar.Nazwa;
                                nd.Data.Typ = STTokenType.ttIdentifier;
                                nd.SecondItemPtr = null;
                                StoreResult.Append(additionalInstr);

                                // Aktualizacja drzewa.
                                nodes.Clear();
                                Drzewo.TreeNodesToLinear(nodes);

                                // Reset znacznika.
                                nr = -1; // Nr zostanie zwiekszony o jeden !
                            }
                            else
                            {
                                // On failure, the variable types recorded in OnFailArg are dropped
                                // and the buffered code is discarded. nd keeps its original
                                // operands because the recursive calls worked on the clone.
                                OnFailArg.ClearVarTypes();
                                additionalInstr.Clear();
                            }
                        }
                    }
                    else if (nd.Data.Tekst.Equals("OR", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Sprawdzenie rozmiaru drzewa.
                        int xd = nd.GetTreeDepth(0);
                        // The OR branch mirrors the AND branch with the opposite polarity. The
                        // same depth limit applies and reports E272, the shortcut uses a built-in
                        // OR, and the jump-based code uses JNZ so that the first true operand
                        // skips the rest. Only the keyword OR, compared case-insensitively, is
                        // recognised here.
                        if (xd > 15) // Wielkość 15 wynika ze wszystkich mozliwych polecen w rozkazach BOOL AND , OR.
                        {
                            return arg.Errors.ReportError(nd.Data.LiniaKodu, Messages.Parser_E272);
                        }

                        ExpressionNode OrNode = nd.CloneTreeFromSelf();
                        t = 0;
                        bool val = true;

                        bool br = false;

                        STAbstractType tpBOOL = arg.GlobalRoot.QueryGlobalNameType("BOOL", out m) as STAbstractType;

                        VMInstrList additionalInstr = new VMInstrList();

                        // Two plain identifiers that resolve to BOOL variables with browse result
                        // 0 become a single built-in OR into a ?LOPT?OR temporary. As with AND,
                        // any check that does not fit leaves br false and falls through to the
                        // jump-based code.
                        if (nd.Nodes.Count == 2 && nd.Nodes[0].Data.Typ == STTokenType.ttIdentifier && nd.Nodes[1].Data.Typ == STTokenType.ttIdentifier)
                        {
                            // Staramy się zoptymalizować do jednego rozkazu ORB oszczędza się XOR, JZ oraz zając zmienna tymczasową.

                            int nrIdent = 0;
                            STIdentifier id = MasterID.GetIdentifierByName(nd.Nodes[0].Data.Tekst);
                            if (id == null)
                            {
                                id = MasterID.BrowseIdent(nd.Nodes[0].Data.Tekst, arg.GlobalRoot, out nrIdent);
                            }

                            STVariable VarOR = id as STVariable;
                            if (VarOR != null && nrIdent == 0)
                            {
                                // An operand carrying the optEnable4ByteModeForArm bit ends code
                                // generation for this expression with E196, just as in the AND
                                // shortcut.
                                if (CPD_Objs.HasBitSet(VarOR.VarVisibility, optEnable4ByteModeForArm) || nrIdent == 2)
                                    return arg.Errors.ReportError(nd.Nodes[0].Data.LiniaKodu, String.Format(Messages.Parser_E196, nd.Nodes[0].Data.Tekst));

                                id = MasterID.GetIdentifierByName(nd.Nodes[1].Data.Tekst);
                                if (id == null)
                                {
                                    id = MasterID.BrowseIdent(nd.Nodes[1].Data.Tekst, arg.GlobalRoot, out nrIdent);
                                }

                                STVariable VarXORX = id as STVariable;
                                if (VarXORX != null && nrIdent == 0)
                                {
                                    if (CPD_Objs.HasBitSet(VarXORX.VarVisibility, optEnable4ByteModeForArm) || nrIdent == 2)
                                        return arg.Errors.ReportError(nd.Nodes[1].Data.LiniaKodu, String.Format(Messages.Parser_E196, nd.Nodes[1].Data.Tekst));

                                    if (arg.GlobalRoot.SubCompareTypes(tpBOOL, VarOR.VarType) && arg.GlobalRoot.SubCompareTypes(tpBOOL, VarXORX.VarType))
                                    {
                                        STFunction fun;
                                        if (arg.GlobalRoot.MatchFunction(out fun, "OR", out nrIdent, tpBOOL, tpBOOL, tpBOOL))
                                        {
                                            STBuildInFunc fbi = fun as STBuildInFunc;
                                            if (fbi != null)
                                            {
                                                // Znaleziono !!
                                                STVariable bVar = new STVariable();
                                                bVar.Nazwa = STUtils.GetUniqId("?LOPT?OR");
                                                bVar.VarType = tpBOOL;
                                                bVar.VarTypeAsString = tpBOOL.PNazwa;
                                                bVar.fSourceCodeInfo = arg.SourceInfo;
                                                bVar.fSrcLineOffset = nd.Data.LiniaKodu;
                                                bVar.fAllocSize = tpBOOL.fAllocSize;
                                                bVar.fAllocated = tpBOOL.fAllocated;
                                                bVar.VarVisibility |= STVariable.vvMergeableVariable; // Opcja CPD_Objs.optMergedStateVariable - nie działa za dobrze (Nie wiem czemu !), ale działa CPD_Objs.optInlineStateVariable włączona zmienna

                                                // Zarejestruj zmienną
                                                if (!MasterID.RegisterMemberEx(bVar, arg.Errors, bVar.fSrcLineOffset))
                                                {
                                                    return arg.Errors.ReportError(bVar.fSrcLineOffset, String.Format(Messages.Parser_E0FC, bVar.PNazwa));
                                                }

                                                // Wstaw instrukcje.
                                                VMInstruction iAdd = new VMInstruction();
                                                iAdd.InstrName = fbi.PNazwa;
                                                iAdd.InstrExec = fbi;
                                                iAdd.InstrType = VMInstrType.itStandard;
                                                iAdd.fSourceCodeInfo = arg.SourceInfo;
                                                iAdd.fSrcLineOffset = nd.Data.LiniaKodu;
                                                iAdd.Operands.Add(new VMOperand(bVar.RNazwa(MasterID.PNazwa), null, bVar, VMInstrType.itStandard));
                                                iAdd.Operands.Add(new VMOperand(VarOR.RNazwa(MasterID.PNazwa), null, VarOR, VMInstrType.itStandard));
                                                iAdd.Operands.Add(new VMOperand(VarXORX.RNazwa(MasterID.PNazwa), null, VarXORX, VMInstrType.itStandard));
                                                StoreResult.AddInstr(iAdd);

                                                // Modyfikuj drzewo .
                                                nd.Nodes.Clear();
                                                // nd is turned into a leaf identifier for the OR
                                                // result, and the scan restarts at index 0 of the
                                                // rebuilt list.
                                                nd.Data.Tekst = bVar.Nazwa;
                                                nd.Data.Typ = STTokenType.ttIdentifier;
                                                nd.SecondItemPtr = null;

                                                // Uaktywnij drzewa
                                                nodes.Clear();
                                                Drzewo.TreeNodesToLinear(nodes);
                                                nr = -1;
                                                br = true; // Dla ominiecia generacji OR !
                                            }
                                        }
                                    }
                                }
                                else if (nd.Nodes[1].GetTreeDepth(0) == 0)
                                {
                                    return arg.Errors.ReportStandardError(nd.Nodes[1].Data.LiniaKodu, STStandardErrors.seVarIdentNotFound, nd.Nodes[1].Data.Tekst);
                                }
                            }
                            else if (nd.Nodes[0].GetTreeDepth(0) == 0)
                            {
                                return arg.Errors.ReportStandardError(nd.Nodes[0].Data.LiniaKodu, STStandardErrors.seVarIdentNotFound, nd.Nodes[0].Data.Tekst);
                            }
                        }
                        if (!br)
                        {
                            // labelAfterOR receives the jump from the first operand found true.
                            string labelAfterOR = STUtils.GetUniqId(String.Format(":?{0}?OR", MasterID.PNazwa));
                            while (val && (t < OrNode.Nodes.Count))
                            {
                                STVariable ExprORVal;
                                // A leaf operand must resolve through GetIdentifierByName and be
                                // BOOL. A subtree operand is compiled recursively into a ?LR?OR
                                // temporary through OnFailArg and additionalInstr, with
                                // OnFailArg's errors cleared first.
                                if (OrNode.Nodes[t].Data.Typ == STTokenType.ttIdentifier && OrNode.Nodes[t].GetTreeDepth(0) == 0)
                                {
                                    ExprORVal = MasterID.GetIdentifierByName(OrNode.Nodes[t].Data.Tekst) as STVariable;
                                    if (ExprORVal == null)
                                    {
                                        return arg.Errors.ReportStandardError(OrNode.Nodes[t].Data.LiniaKodu, STStandardErrors.seVarIdentNotFound, OrNode.Nodes[t].Data.Tekst);
                                    }
                                    else
                                    {
                                        if (CPD_Objs.HasBitSet(ExprORVal.VarVisibility, optEnable4ByteModeForArm))
                                            return arg.Errors.ReportError(OrNode.Nodes[t].Data.LiniaKodu, String.Format(Messages.Parser_E196, OrNode.Nodes[t].Data.Tekst));
                                    }
                                    val = arg.GlobalRoot.SubCompareTypes(ExprORVal.VarType, tpBOOL);
                                }
                                else
                                {
                                    ExprORVal = new STVariable();
                                    ExprORVal.Nazwa = STUtils.GetUniqId("?LR?OR");
                                    ExprORVal.VarType = tpBOOL;
                                    ExprORVal.VarTypeAsString = tpBOOL.PNazwa;
                                    ExprORVal.fAllocSize = tpBOOL.fAllocSize;
                                    ExprORVal.fAllocated = tpBOOL.fAllocated;
                                    ExprORVal.VarVisibility |= STVariable.vvMergeableVariable; // Opcja CPD_Objs.optMergedStateVariable - nie działa za dobrze (Nie wiem czemu !), ale działa CPD_Objs.optInlineStateVariable włączona zmienna
                                    OnFailArg.AddFndVar(ExprORVal);
                                    OnFailArg.Errors.Clear();
                                    // The temporary goes in by ref, since the recursive call's
                                    // final merge may redirect it to another variable that the JNZ
                                    // below must then name.
                                    val = MakeCodeFromExpressionTree(OrNode.Nodes[t], ref ExprORVal, OnFailArg, MasterID, additionalInstr, false);
                                }

                                if (val)
                                {
                                    VMInstruction SkipToRstyInstr = new VMInstruction();
                                    SkipToRstyInstr.fSourceCodeInfo = arg.SourceInfo;
                                    SkipToRstyInstr.fSrcLineOffset = OrNode.Nodes[t].Data.LiniaKodu;
                                    // JNZ jumps to labelAfterOR as soon as an operand is non-zero,
                                    // so later operands are not evaluated.
                                    SkipToRstyInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "JNZ");
                                    if (ExprORVal.ParentObject != null)
                                        SkipToRstyInstr.Operands.Add(new VMOperand(ExprORVal.RNazwa(MasterID.PNazwa), null, ExprORVal, VMInstrType.itStandard));
                                    else
                                        SkipToRstyInstr.Operands.Add(new VMOperand(ExprORVal.Nazwa, null, ExprORVal, VMInstrType.itStandard));
                                    SkipToRstyInstr.Operands.Add(new VMOperand(labelAfterOR, null, null, VMInstrType.itLabel));
                                    additionalInstr.AddInstr(SkipToRstyInstr);
                                }

                                t++;
                            }

                            // The buffered OR sequence reads: operand code each followed by JNZ to
                            // labelAfterOR, result := FALSE, JMP labelAfterBR, labelAfterOR:,
                            // result := TRUE, labelAfterBR:. The result temporary also uses the
                            // ?LR?OR stem, and GetUniqId keeps the names apart.
                            if (val)
                            {
                                if (!MasterID.MergeVariablesForObject(OnFailArg, true, false))
                                {
                                    return arg.Errors.ReportError(nd.Data.LiniaKodu, Messages.Parser_E0FB);
                                }

                                STVariable btVar = new STVariable();
                                btVar.Nazwa = STUtils.GetUniqId("?LR?OR");
                                btVar.VarType = tpBOOL;
                                btVar.VarTypeAsString = tpBOOL.PNazwa;
                                btVar.fSourceCodeInfo = arg.SourceInfo;
                                btVar.fSrcLineOffset = nd.Data.LiniaKodu;
                                btVar.fAllocSize = tpBOOL.fAllocSize;
                                btVar.fAllocated = tpBOOL.fAllocated;
                                btVar.VarVisibility |= STVariable.vvMergeableVariable; // Opcja CPD_Objs.optMergedStateVariable - nie działa za dobrze (Nie wiem czemu !), ale działa CPD_Objs.optInlineStateVariable włączona zmienna

                                // Zarejestruj zmienną
                                if (!MasterID.RegisterMemberEx(btVar, arg.Errors, btVar.fSrcLineOffset))
                                {
                                    return arg.Errors.ReportError(btVar.fSrcLineOffset, String.Format(Messages.Parser_E0FC, btVar.PNazwa));
                                }

                                // Inicjalizuj zmienna
                                KeyValPair tmpVarKVP = new KeyValPair("FALSE", tpBOOL);
                                // FALSE is the value on the fall-through path, reached only when
                                // no operand was true.
                                if (!InitTypeValue(btVar, tmpVarKVP, arg, MasterID, additionalInstr, btVar.fSrcLineOffset))
                                {
                                    return arg.Errors.ReportError(btVar.fSrcLineOffset, String.Format(Messages.Parser_E0FE, btVar.PNazwa));
                                }

                                // Instrukcja przeskoku za nią - RSTT.
                                string labelAfterBR = STUtils.GetUniqId(String.Format(":?{0}?EOR", MasterID.PNazwa));
                                VMInstruction brInstr = new VMInstruction();
                                brInstr.fSourceCodeInfo = arg.SourceInfo;
                                brInstr.fSrcLineOffset = nd.Nodes[0].Data.LiniaKodu;
                                brInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "JMP");
                                brInstr.Operands.Add(new VMOperand(labelAfterBR, null, null, VMInstrType.itLabel));
                                additionalInstr.AddInstr(brInstr);

                                brInstr = new VMInstruction();
                                brInstr.fSourceCodeInfo = arg.SourceInfo;
                                brInstr.fSrcLineOffset = nd.Nodes[0].Data.LiniaKodu;
                                brInstr.InstrName = labelAfterOR;
                                brInstr.InstrType = VMInstrType.itLabel;
                                additionalInstr.AddInstr(brInstr);

                                // Jako że jest przeskok to należy ustawić wartość na true !
                                tmpVarKVP.Value = "TRUE";
                                // TRUE is written right after labelAfterOR, so it runs only when a
                                // JNZ was taken.
                                if (!InitTypeValue(btVar, tmpVarKVP, arg, MasterID, additionalInstr, btVar.fSrcLineOffset))
                                {
                                    return arg.Errors.ReportError(btVar.fSrcLineOffset, String.Format(Messages.Parser_E0FD, btVar.PNazwa));
                                }

                                // Instrukcja etykiety.
                                brInstr = new VMInstruction();
                                brInstr.fSourceCodeInfo = arg.SourceInfo;
                                brInstr.fSrcLineOffset = nd.Nodes[0].Data.LiniaKodu;
                                brInstr.InstrName = labelAfterBR;
                                brInstr.InstrType = VMInstrType.itLabel;
                                additionalInstr.AddInstr(brInstr);

                                // Modyfikowanie drzewa.
                                nd.Nodes.Clear();
                                nd.Data.Tekst = btVar.Nazwa;
                                nd.Data.Typ = STTokenType.ttIdentifier;
                                nd.SecondItemPtr = null;
                                // The OR's buffered code joins StoreResult only after the whole
                                // sequence is complete.
                                StoreResult.Append(additionalInstr);

                                // Aktualizacja drzewa.
                                nodes.Clear();
                                Drzewo.TreeNodesToLinear(nodes);

                                // Reset znacznika.
                                nr = -1; // Nr zostanie zwiekszony o jeden !
                            }
                            else
                            {
                                // A failed OR attempt discards its buffered code and the recorded
                                // types. The operator node stays as it was for the level pass.
                                OnFailArg.ClearVarTypes();
                                additionalInstr.Clear();
                            }
                        }
                    }

                    nr++;
                }
                else
                {
                    nr++;
                }
            }

            // Wychwytywanie stałych literalnych i konwersja do zmiennych globalnych.
            nodes.Clear();
            // A single KeyValPair is reused for every literal; its Value and TypeVal are
            // overwritten for each match before use.
            KeyValPair kv = new KeyValPair();
            Drzewo.TreeNodesToLinear(nodes);
            foreach (ExpressionNode n in nodes)
            {
                // Each literal constant is replaced by a constant variable from
                // GetConstVariableFor, so the later passes see only identifiers. A literal
                // directly under a '.' operator is the exception: it stays a literal for the
                // bit-access handling further down, as in X.3.
                if (n.Data.Typ == STTokenType.ttImmConstant)
                {
                    if (n.Parent == null || (!n.Parent.Data.Tekst.Equals(".", StringComparison.CurrentCultureIgnoreCase)))
                    {
                        kv.Value = n.Data.Tekst;
                        int dwd;
                        // QueryGlobalNameType resolves the literal's built-in type name and
                        // reports in dwd how the lookup went. 0 is a normal result that still
                        // needs a non-null type, 1 and 2 are reported as E181 and E182, 3 is
                        // handled as a typed-literal prefix, and any other value is an unknown
                        // type.
                        kv.TypeVal = (arg.GlobalRoot.QueryGlobalNameType(n.Data.BuildInTypeName, out dwd) as STAbstractType);
                        switch (dwd)
                        {
                            case 0:
                                if (kv.TypeVal == null)
                                {
                                    return arg.Errors.ReportStandardError(n.Data.LiniaKodu, STStandardErrors.seUnknownTypeName, n.Data.BuildInTypeName);
                                }
                                break;
                            case 1:
                                return arg.Errors.ReportError(n.Data.LiniaKodu, Messages.Parser_E181);
                            case 2:
                                return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E182, n.Data.BuildInTypeName));
                            case 3:
                                {
                                    string tName;
                                    // Prefixes are upper-cased with the current culture: T, D, DT
                                    // and TOD map to TIME, DATE, DATE_AND_TIME and TIME_OF_DAY, so
                                    // a literal with prefix tod resolves through TIME_OF_DAY. The
                                    // found type's name is written back into BuildInTypeName, and
                                    // any other prefix is an unknown type.
                                    switch (n.Data.BuildInTypeName.ToUpper(System.Globalization.CultureInfo.CurrentCulture))
                                    {
                                        case "T":
                                            tName = "TIME";
                                            break;
                                        case "D":
                                            tName = "DATE";
                                            break;
                                        case "DT":
                                            tName = "DATE_AND_TIME";
                                            break;
                                        case "TOD":
                                            tName = "TIME_OF_DAY";
                                            break;
                                        default:
                                            tName = null;
                                            break;
                                    }

                                    if (String.IsNullOrEmpty(tName))
                                    {
                                        return arg.Errors.ReportStandardError(n.Data.LiniaKodu, STStandardErrors.seUnknownTypeName, n.Data.BuildInTypeName);
                                    }

                                    kv.TypeVal = arg.GlobalRoot.QueryGlobalNameType(tName, out dwd) as STAbstractType;
                                    if (kv.TypeVal != null)
                                        n.Data.BuildInTypeName = kv.TypeVal.PNazwa;
                                    else
                                    {
                                        return arg.Errors.ReportStandardError(n.Data.LiniaKodu, STStandardErrors.seUnknownTypeName, n.Data.BuildInTypeName);
                                    }
                                }
                                break;
                            default:
                                return arg.Errors.ReportStandardError(n.Data.LiniaKodu, STStandardErrors.seUnknownTypeName, n.Data.BuildInTypeName);
                        }

                        STVariable cst;
                        // GetConstVariableFor yields a variable that holds the value. A failure
                        // gives E183, which names the value, its type and the scope.
                        if (!GetConstVariableFor(kv, MasterID, n.Data.LiniaKodu, arg, out cst))
                        {
                            return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E183, kv.Value, kv.TypeVal.PNazwa, MasterID.PNazwa));
                        }

                        // The literal node now carries the constant variable's name and counts as
                        // an identifier.
                        n.Data.Tekst = cst.Nazwa;
                        n.Data.Typ = STTokenType.ttIdentifier;
                    }
                }
            }

            // Wychwytywanie wyrażeń innych niż stałe. - Obliczenia.
            m = Drzewo.GetTreeDepth(0);
            // Bottom-up pass. m is the current depth, and the nodes at level m-1 that have
            // children are operators whose children are all leaves. Each of them is collapsed into
            // a single identifier, then the depth is measured again, until the root itself is a
            // leaf. For a + b * c, the first round reduces b * c to a temporary and the second
            // reduces a + temp.
            while (m > 0)
            {
                nodes.Clear();
                Drzewo.GetNodesAtLevel(m - 1, nodes, 0);
                for (int xd = 0; xd < nodes.Count; xd++)
                {
                    ExpressionNode n = nodes[xd];
                    // Nodes at this level without children are already leaves and are skipped.
                    if (n.GetNodeCount(false) > 0)
                    {
                        // A first child that is an invalid token with text ? marks a partial
                        // expression. All children are removed, so n is then handled with no
                        // arguments and di becomes empty.
                        if (n.FirstChildNode.Data.Typ == STTokenType.ttInvalid && n.FirstChildNode.Data.Tekst.Equals("?"))
                        {
                            // Ignoruj partiaxzacje w drzewie wyrażeń.
                            n.Nodes.Clear();
                        }

                        // di holds each argument's type and identifier holds the matching
                        // variable, both in child order. Together they drive overload matching and
                        // the call emitted for n.
                        STAbstractType[] di = new STAbstractType[n.GetNodeCount(false)];
                        List<STVariable> identifier = new List<STVariable>(di.Length);
                        bool restartTree = false;

                        // Wyszukiwanie argumentów.
                        for (int xx = 0; xx < n.Nodes.Count; xx++)
                        {
                            ExpressionNode coIdentNode = n.Nodes[xx];
                            // Every argument must already be a leaf at this point, because only
                            // the deepest operators are processed in each round. A child that
                            // still has children gives E184.
                            if (coIdentNode.Nodes.Count > 0)
                            {
                                return arg.Errors.ReportError(coIdentNode.Data.LiniaKodu, String.Format(Messages.Parser_E184, coIdentNode.Data.Tekst));
                            }

                            // Obsługa wyrażeń X.Y - ignorowanie Y po raz pierwszy.
                            if (xx > 0 && coIdentNode.Parent != null && coIdentNode.Parent.Data.Typ == STTokenType.ttOperator && coIdentNode.Parent.Data.Tekst.Equals(".", StringComparison.Ordinal))
                            {
                                // For X.Y, the right-hand child is resolved as a member of the
                                // variable found for the left child, identifier[xx - 1], instead
                                // of in the scope. When optAllowForBitAccess is set in OtherFlags
                                // and the right child is an integer literal, as in X.3, argument
                                // lookup stops and the '.' handling below deals with the bit
                                // access.
                                if (CPD_Objs.HasBitSet(arg.OtherFlags, optAllowForBitAccess) && (coIdentNode.Data.Typ == STTokenType.ttImmConstant) && coIdentNode.Data.IsIntConst())
                                {
                                    break; // Idź od razu do obliczeń - bo to dostęp do pojedynczego bitu.
                                }

                                STVariable FB = identifier[xx - 1];
                                // Przy bloku IEC ignoruj wyszukiwanie w zbiorze elementów statycznych.
                                if (CPD_Objs.HasBitSet(FB.VarVisibility, optEnable4ByteModeForArm) && (FB.VarType.TypeCat == STTypeCat.tcFunctionBlock))
                                {
                                    // A function-block variable carrying the
                                    // optEnable4ByteModeForArm bit has its member copied out
                                    // rather than read directly. An addressing variable receives
                                    // the block's address through EvalAddressIdentifierByTree, and
                                    // AssignFromFBParamByPtr copies the member into a new ?OUTCALL
                                    // temporary of the member's type. n is then replaced by that
                                    // temporary, and restartTree ends the current level.
                                    STFunctionBlock fbi = FB.VarType as STFunctionBlock;
                                    STVariable ZapisWyIdx = null;
                                    STVariable val1 = null;
                                    STVariable val2 = null;

                                    // The member name is looked up in the function-block type
                                    // itself. A missing member is reported as
                                    // seMemberNotFoundInVarType.
                                    STIdentifier identXOff = fbi.GetIdentifierByName(coIdentNode.Data.Tekst);
                                    if (identXOff == null)
                                    {
                                        return arg.Errors.ReportStandardError(coIdentNode.Data.LiniaKodu, STStandardErrors.seMemberNotFoundInVarType, coIdentNode.Data.Tekst);
                                    }

                                    STVariable v = identXOff as STVariable;

                                    if (!CreateAddressingVariable(ref ZapisWyIdx, MasterID, arg, n.Data.LiniaKodu))
                                        return false;

                                    // Dodaj generowanie AddrVar := &X
                                    STAbstractType cAbstractTypeA;
                                    if (!EvalAddressIdentifierByTree(MasterID, coIdentNode.Parent.FirstChildNode, arg, true, StoreResult, ref ZapisWyIdx, out cAbstractTypeA))
                                    {
                                        return false;
                                    }

                                    STVariable tmpVarAddrOutCallVar = new STVariable();
                                    tmpVarAddrOutCallVar.Nazwa = STUtils.GetUniqId("?OUTCALL");
                                    tmpVarAddrOutCallVar.VarType = v.VarType;
                                    tmpVarAddrOutCallVar.VarTypeAsString = v.VarTypeAsString;
                                    // The visibility is assigned, not OR-ed, so the ?OUTCALL
                                    // temporary carries only the vvMergeableVariable bit.
                                    tmpVarAddrOutCallVar.VarVisibility = STVariable.vvMergeableVariable;

                                    if (!MasterID.RegisterMember(tmpVarAddrOutCallVar))
                                    {
                                        return arg.Errors.ReportStandardError(n.Data.LiniaKodu, STStandardErrors.seErrorRegisterVar, tmpVarAddrOutCallVar.Nazwa);
                                    }
                                    if (!AssignFromFBParamByPtr(MasterID, StoreResult, arg, ref ZapisWyIdx, ref val1, ref val2, n.Data.LiniaKodu, v, tmpVarAddrOutCallVar))
                                    {
                                        return false;
                                    }

                                    // Podmiana argumentu na zmienną tymczasową.
                                    n.Nodes.Clear();
                                    n.Data.Tekst = tmpVarAddrOutCallVar.Nazwa;
                                    n.Data.Typ = STTokenType.ttIdentifier;

                                    restartTree = true;
                                    break;
                                }

                                // Otherwise Y is looked up in FB, first by name and then through
                                // BrowseIdent. A browse result t above 3 is rejected like a
                                // missing member, and t is shown in E185. The member must be a
                                // member variable (tcMemberVariable), otherwise E186.
                                STIdentifier member = FB.GetIdentifierByName(coIdentNode.Data.Tekst);
                                if (member == null)
                                {
                                    member = FB.BrowseIdent(coIdentNode.Data.Tekst, arg.GlobalRoot, out t);
                                    if (member == null || t > 3) // Ignoruj class i global - to nie bazowe zmienne dla zmiennej.
                                    {
                                        return arg.Errors.ReportError(coIdentNode.Data.LiniaKodu, String.Format(Messages.Parser_E185, coIdentNode.Data.Tekst, t));
                                    }
                                }

                                if (member.TypeCat != STTypeCat.tcMemberVariable)
                                {
                                    return arg.Errors.ReportError(coIdentNode.Data.LiniaKodu, String.Format(Messages.Parser_E186, coIdentNode.Data.Tekst));
                                }

                                di[xx] = (member as STVariable).VarType;
                                identifier.Add((STVariable)member);
                            }
                            else
                            {
                                // An ordinary argument is resolved in MasterID with the same
                                // rules: BrowseIdent is the fallback, a result above 3 gives E185,
                                // and anything that is not a member variable gives E186.
                                STIdentifier IdentArgs = MasterID.GetIdentifierByName(coIdentNode.Data.Tekst);
                                if (IdentArgs == null)
                                {
                                    IdentArgs = MasterID.BrowseIdent(coIdentNode.Data.Tekst, arg.GlobalRoot, out t);
                                    if (IdentArgs == null || t > 3) // Ignoruj class i global - to nie bazowe zmienne dla zmiennej.
                                    {
                                        return arg.Errors.ReportError(coIdentNode.Data.LiniaKodu, String.Format(Messages.Parser_E185, coIdentNode.Data.Tekst, t));
                                    }
                                }

                                if (IdentArgs.TypeCat != STTypeCat.tcMemberVariable)
                                {
                                    return arg.Errors.ReportError(coIdentNode.Data.LiniaKodu, String.Format(Messages.Parser_E186, coIdentNode.Data.Tekst));
                                }

                                di[xx] = (IdentArgs as STVariable).VarType;
                                identifier.Add(IdentArgs as STVariable);
                            }
                        }

                        // restartTree leaves the loop over this level's nodes early. The outer
                        // loop then recomputes the depth and collects the nodes again from the
                        // rewritten tree.
                        if (restartTree)
                            break;

                        // Wyszukiwanie tylko dla operatorów o postaci [] lub @.
                        if (n.Data.Typ == STTokenType.ttOperator && STUtils.IsInStringArray(n.Data.Tekst, STCharConsts.ExprTreeSpecialProcessingOperators, StringComparison.InvariantCulture))
                        {
                            // For a [] node, child 0 names the array variable and children 1 to k
                            // are the index expressions, one per dimension. The element read
                            // becomes index code, one CEAC per index, and an array-read
                            // instruction into a new temporary, which then replaces the node.
                            if (n.Data.Tekst.Equals("[]", StringComparison.InvariantCulture))
                            {
                                // Określa stopień dostępu do zmiennej.
                                int brType = 0;

                                // Sprawdź zmienną, definiuj typ .
                                STVariable tStVAR = MasterID.GetIdentifierByName(n.Nodes[0].Data.Tekst) as STVariable;
                                if (tStVAR == null)
                                {
                                    // brType keeps the BrowseIdent result for this array, and a
                                    // value of 2 later switches the read to GARD. It stays 0 when
                                    // the name is found directly.
                                    tStVAR = MasterID.BrowseIdent(n.Nodes[0].Data.Tekst, arg.GlobalRoot, out brType) as STVariable;
                                }

                                if (tStVAR == null)
                                {
                                    return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E187, n.Nodes[0].Data.Tekst, brType));
                                }

                                // The variable must be of array type, otherwise E174 names the
                                // variable and its type.
                                STArrayType at = tStVAR.VarType as STArrayType;
                                if (at == null)
                                {
                                    return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E174, tStVAR.PNazwa, tStVAR.VarTypeAsString));
                                }

                                // The number of index expressions must equal the array's dimension
                                // count. For example, a[1] on a two-level array reports E291 with
                                // 1 and 2.
                                if (at.Levels.Count != (n.Nodes.Count - 1))
                                {
                                    return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E291, (n.Nodes.Count - 1), at.Levels.Count));
                                }

                                // Zmień zmienną na tymczasową.
                                int i0 = 1;
                                STVariable tmpVar = null;
                                STVariable nIdxVar = null;
                                for (int i1 = 0; i1 < at.Levels.Count; i1++)
                                {
                                    // The constant-fold probe on the index runs with a fresh error
                                    // list, so its diagnostics are discarded. The saved list is
                                    // put back on both outcomes before anything is reported.
                                    LocationList saveErrors = arg.Errors;
                                    arg.Errors = new LocationList();

                                    // Sprawdź indeksy w tablicy.
                                    STVariable idxVar = CreateArrayIndexerIdent(tStVAR, MasterID, arg, n.Data.LiniaKodu);
                                    // The index temporary loses the vvMergeableVariable bit. This keeps the
                                    // final assignment's merge step from renaming it away while
                                    // CEAC/MUL/ADD still use it.
                                    idxVar.VarVisibility &= ~STVariable.vvMergeableVariable; // Flagę wyłączyć - nie będzie modyfikowana !!

                                    // The probe works on a clone of the index subtree, leaving the
                                    // original untouched for the code generation just below.
                                    ExpressionNode hd = n.Nodes[i0].CloneTreeFromSelf();
                                    STVariable zpVar = new STVariable();
                                    KeyValPair kp;
                                    int row;
                                    if (EvalExpressionTreeToConst(hd, zpVar, MasterID, new Stack<STVariable>(), arg, out kp, out row))
                                    {
                                        arg.Errors = saveErrors;
                                        int wval;
                                        // A constant index is range-checked at compile time. For
                                        // ARRAY[1..10], an index that folds to 11 gives E251 with
                                        // 11, 1 and 10. If ParseInt cannot read the folded value,
                                        // no check is made.
                                        if ((ParseInt(kp.Value, out wval, arg.GlobalRoot)) && (wval < at.Levels[i1].LowBoundAsInt || wval > at.Levels[i1].UprBoundAsInt))
                                        {
                                            return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E251, wval, at.Levels[i1].LowBoundAsInt, at.Levels[i1].UprBoundAsInt));
                                        }
                                    }
                                    else
                                    {
                                        arg.Errors = saveErrors;
                                    }

                                    // Every index expression, constant or not, is then compiled
                                    // into idxVar by a recursive call that writes to StoreResult;
                                    // a failure gives E175.
                                    if (!MakeCodeFromExpressionTree(n.Nodes[i0], ref idxVar, arg, MasterID, StoreResult, false))
                                    {
                                        return arg.Errors.ReportError(n.Data.LiniaKodu, Messages.Parser_E175);
                                    }

                                    // CEAC takes the index variable, the low bound and the span
                                    // UprBound - LowBound, both bounds as INT constant variables.
                                    // For ARRAY[1..10], these are the constants 1 and 9.
                                    VMInstruction instrCEAC = new VMInstruction();
                                    instrCEAC.InstrType = VMInstrType.itStandard;
                                    instrCEAC.InstrName = MakeNamespaceIdent(fVMSysNamespace, "CEAC");
                                    instrCEAC.fSourceCodeInfo = arg.SourceInfo;
                                    instrCEAC.fSrcLineOffset = n.Data.LiniaKodu;
                                    instrCEAC.Operands.Add(new VMOperand(idxVar.Nazwa, null, idxVar, VMInstrType.itStandard));

                                    // Dodaj argument dla CEAC - Kind of safe (ValLo <= Val <= ValHi).
                                    KeyValPair kvVIntT = new KeyValPair();
                                    // The INT lookup is limited to built-in types (tcBuildInType),
                                    // so a user type with the same name cannot be picked.
                                    kvVIntT.TypeVal = arg.GlobalRoot.QueryGlobalNameType("INT", out row, STTypeCat.tcBuildInType) as STAbstractType;
                                    if (kvVIntT.TypeVal == null)
                                    {
                                        return arg.Errors.ReportStandardError(n.Data.LiniaKodu, STStandardErrors.seUnknownTypeName, "INT");
                                    }

                                    kvVIntT.Value = at.Levels[i1].LowBoundAsInt.ToString();

                                    STVariable dzVal;
                                    if (!GetConstVariableFor(kvVIntT, MasterID, n.Data.LiniaKodu, arg, out dzVal))
                                    {
                                        return arg.Errors.ReportError(n.Data.LiniaKodu, Messages.Parser_E176);
                                    }
                                    instrCEAC.Operands.Add(new VMOperand(dzVal.RNazwa(MasterID.PNazwa), null, dzVal, VMInstrType.itStandard));

                                    kvVIntT.Value = (at.Levels[i1].UprBoundAsInt - at.Levels[i1].LowBoundAsInt).ToString();
                                    if (!GetConstVariableFor(kvVIntT, MasterID, n.Data.LiniaKodu, arg, out dzVal))
                                    {
                                        return arg.Errors.ReportError(n.Data.LiniaKodu, Messages.Parser_E177);
                                    }
                                    instrCEAC.Operands.Add(new VMOperand(dzVal.RNazwa(MasterID.PNazwa), null, dzVal, VMInstrType.itStandard));
                                    StoreResult.AddInstr(instrCEAC);

                                    // The first dimension's index variable becomes nIdxVar, the
                                    // accumulator that ends up holding the combined index.
                                    if (nIdxVar == null)
                                        nIdxVar = idxVar;

                                    // Each later dimension's index is multiplied by the product of
                                    // the sizes of all earlier dimensions and added into nIdxVar.
                                    // For ARRAY[0..1, 0..2, 0..3] the multipliers are 1, 2 and 6
                                    // (2 × 3), so the first index varies fastest in the combined
                                    // value.
                                    if (i1 > 0)
                                    {
                                        // ValTmp := ValTmp * (ValHi - ValLo + 1)
                                        KeyValPair kvpMULValue = new KeyValPair();
                                        kvpMULValue.TypeVal = kvVIntT.TypeVal;
                                        int szIdx;
                                        szIdx = 1;
                                        for (int ir = 0; ir < i1; ir++)
                                        {
                                            int vszIdx;
                                            vszIdx = at.Levels[ir].UprBoundAsInt - at.Levels[ir].LowBoundAsInt + 1;
                                            szIdx *= vszIdx;
                                        }

                                        kvpMULValue.Value = szIdx.ToString();

                                        STVariable dzMUL;
                                        if (!GetConstVariableFor(kvpMULValue, MasterID, n.Data.LiniaKodu, arg, out dzMUL))
                                        {
                                            return arg.Errors.ReportError(n.Data.LiniaKodu, Messages.Parser_E176);
                                        }

                                        VMInstruction instrMUL = new VMInstruction();
                                        instrMUL.InstrType = VMInstrType.itStandard;
                                        instrMUL.InstrName = MakeNamespaceIdent(fDefNamespace, "MUL");
                                        instrMUL.Pozycja = n.Data.LiniaKodu;
                                        // MUL scales idxVar in place, since its result and first
                                        // input are the same variable. The ADD below then
                                        // accumulates that value into nIdxVar in the same way.
                                        instrMUL.Operands.Add(new VMOperand(idxVar.RNazwa(MasterID.PNazwa), null, idxVar, VMInstrType.itStandard));
                                        instrMUL.Operands.Add(new VMOperand(idxVar.RNazwa(MasterID.PNazwa), null, idxVar, VMInstrType.itStandard));
                                        instrMUL.Operands.Add(new VMOperand(dzMUL.RNazwa(MasterID.PNazwa), null, dzMUL, VMInstrType.itStandard));
                                        StoreResult.AddInstr(instrMUL);

                                        VMInstruction instrADD = new VMInstruction();
                                        instrADD.InstrType = VMInstrType.itStandard;
                                        instrADD.InstrName = MakeNamespaceIdent(fDefNamespace, "ADD");
                                        instrADD.Pozycja = n.Data.LiniaKodu;
                                        instrADD.Operands.Add(new VMOperand(nIdxVar.RNazwa(MasterID.PNazwa), null, nIdxVar, VMInstrType.itStandard));
                                        instrADD.Operands.Add(new VMOperand(nIdxVar.RNazwa(MasterID.PNazwa), null, nIdxVar, VMInstrType.itStandard));
                                        instrADD.Operands.Add(new VMOperand(idxVar.RNazwa(MasterID.PNazwa), null, idxVar, VMInstrType.itStandard));
                                        StoreResult.AddInstr(instrADD);
                                    }

                                    // i0 walks the index children in step with the dimension
                                    // counter i1, starting at 1 because child 0 is the array
                                    // itself.
                                    i0++;
                                }

                                // Utwórz zmienną tymczasową zawierającą wynik.
                                tmpVar = new STVariable();
                                // The temporary's name stem is built from the array name with dots
                                // replaced by underscores: a member array fb.arr gives the stem
                                // ?LRDA?fb_arr, which GetUniqId then makes unique.
                                tmpVar.Nazwa = STUtils.GetUniqId(String.Format("?LRDA?{0}", tStVAR.Nazwa.Replace('.', '_')));
                                tmpVar.VarType = at.TypeOf;
                                // If the element type is not resolved, only the type name from
                                // TypeOfAsString is recorded, and the size fields are left unset.
                                if (at.TypeOf != null)
                                {
                                    tmpVar.VarTypeAsString = tmpVar.VarType.PNazwa;
                                    tmpVar.fAllocSize = at.TypeOf.fAllocSize;
                                    tmpVar.fAllocated = at.TypeOf.fAllocated;
                                }
                                else
                                    tmpVar.VarTypeAsString = at.TypeOfAsString;

                                tmpVar.fSourceCodeInfo = arg.SourceInfo;
                                tmpVar.fSrcLineOffset = n.Data.LiniaKodu;

                                // The read temporary may be merged into the final target only when
                                // optEnableMergingVariableWhenReadArray is set in OtherFlags.
                                // Without that flag, the final assignment copies from it.
                                if (CPD_Objs.HasBitSet(arg.OtherFlags, optEnableMergingVariableWhenReadArray))
                                    tmpVar.VarVisibility |= STVariable.vvMergeableVariable; // Opcja CPD_Objs.optMergedStateVariable - nie działa za dobrze (Nie wiem czemu !), ale działa CPD_Objs.optInlineStateVariable włączona zmienna

                                if (!MasterID.RegisterMemberEx(tmpVar, arg.Errors, n.Data.LiniaKodu))
                                    return false;

                                // InheritMembersForInstanceEx gives the temporary instance members
                                // of the element type; a failure is E228.
                                if (!arg.GlobalRoot.InheritMembersForInstanceEx(at.TypeOf, tmpVar, arg.Errors, n.Data.LiniaKodu, 0))
                                {
                                    return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E228, at.TypeOf.PNazwa, tmpVar.PNazwa));
                                }

                                VMInstruction cInstr = new VMInstruction();
                                cInstr.InstrType = VMInstrType.itStandard;

                                bool useBRS = false;
                                // With UseFPGAModifications the read is always AURD. Otherwise the
                                // element size selects the instruction: AORD, ATRD, AFRD or AQRD
                                // for sizes 1, 2, 4 or 8. Any other size, including 0 for an
                                // unresolved type, falls back to AURD. Choosing AURD sets useBRS,
                                // which means a size operand may be added below.
                                if (arg.UseFPGAModifications)
                                {
                                    cInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AURD");
                                    useBRS = true;
                                }
                                else
                                {
                                    int xftr;
                                    if (at.TypeOf != null)
                                    {
                                        xftr = at.TypeOf.fAllocSize;
                                    }
                                    else
                                        xftr = 0;
                                    switch (xftr)
                                    {
                                        case 1:
                                            cInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AORD");
                                            break;
                                        case 2:
                                            cInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "ATRD");
                                            break;
                                        case 4:
                                            cInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AFRD");
                                            break;
                                        case 8:
                                            cInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AQRD");
                                            break;
                                        default:
                                            cInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AURD");
                                            useBRS = true;
                                            break;
                                    }
                                }
                                cInstr.fSourceCodeInfo = arg.SourceInfo;
                                cInstr.fSrcLineOffset = n.Data.LiniaKodu;
                                // The operands are the destination temporary, the array variable
                                // and the combined index nIdxVar. Both temporaries are named by
                                // Nazwa, while the array is named through RNazwa.
                                cInstr.Operands.Add(new VMOperand(tmpVar.Nazwa, null, tmpVar, VMInstrType.itStandard));
                                cInstr.Operands.Add(new VMOperand(tStVAR.RNazwa(MasterID.PNazwa), null, tStVAR, VMInstrType.itStandard));
                                cInstr.Operands.Add(new VMOperand(nIdxVar.Nazwa, null, nIdxVar, VMInstrType.itStandard));

                                // Zmiana instrukcji na GARD gdy rozmiar zmiennej jest dynamiczny !
                                if (brType == 2 || CPD_Objs.HasBitSet(tStVAR.VarVisibility, optEnable4ByteModeForArm))
                                {
                                    // An array reached through BrowseIdent with result 2, or one
                                    // carrying the optEnable4ByteModeForArm bit, is read with GARD
                                    // instead, which also sets useBRS.
                                    cInstr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "GARD");
                                    useBRS = true;
                                }

                                // Wartość typu musi być ale ustawiona na 0 gdy GARD lub AURD jest używane.
                                bool extendedInstruction = false;
                                // When useBRS is set, an element size from 1 to 255 is passed as a
                                // fourth operand in the form of a BYTE constant variable; a
                                // 12-sized element adds the constant 12. A size of 0 or above 255
                                // does not fit that operand, so the read is replaced by a .DPRDL
                                // directive instead.
                                if (useBRS)
                                {
                                    int xftr;
                                    if (at.TypeOf != null)
                                    {
                                        xftr = at.TypeOf.fAllocSize;
                                    }
                                    else
                                        xftr = 0;

                                    if (xftr > 0 && xftr <= 255)
                                    {
                                        // Dodaj siłowy rozmiar do parametru BRS lub GRS.
                                        int row;
                                        KeyValPair kvPSZ = new KeyValPair();
                                        kvPSZ.TypeVal = arg.GlobalRoot.QueryGlobalNameType("BYTE", out row, STTypeCat.tcBuildInType) as STAbstractType;
                                        if (kvPSZ.TypeVal == null)
                                        {
                                            return arg.Errors.ReportStandardError(n.Data.LiniaKodu, STStandardErrors.seUnknownTypeName, "BYTE");
                                        }

                                        kvPSZ.Value = at.TypeOf.fAllocSize.ToString();

                                        STVariable szXVar;
                                        if (!GetConstVariableFor(kvPSZ, MasterID, n.Data.LiniaKodu, arg, out szXVar))
                                        {
                                            return arg.Errors.ReportError(n.Data.LiniaKodu, Messages.Parser_E227);
                                        }

                                        cInstr.Operands.Add(new VMOperand(szXVar.RNazwa(MasterID.PNazwa), null, szXVar, VMInstrType.itStandard));
                                    }
                                    else
                                    {
                                        // Jeżeli to [] to ignoruj zmiany znajdujące sie przed nim, aby móc uzyskać informację o jego typie statycznym.
                                        if (n.Parent != null)
                                        {
                                            // Walking up through enclosing '.' operators moves n
                                            // to the outermost member access. An expression such
                                            // as arr[i].x.y is then described by one directive for
                                            // the whole chain, and extendedInstruction records
                                            // that n moved.
                                            ExpressionNode x = n.Parent;
                                            while (x != null && x.Data.Tekst.Equals(".", StringComparison.OrdinalIgnoreCase))
                                            {
                                                n = x;
                                                x = x.Parent;
                                                extendedInstruction = true;
                                            }
                                        }

                                        // Dodaj typ blokowy i nazwę zmiennej, odwołanie do typu mo madresowania blokowego pochodzi z []
                                        if (StoreResult.InstrLst.Count > 0)
                                        {
                                            // Usuwanie ostatniej instrukcji "AURD tmpVarName, <dz. componeny>, nIdxVar" - Aby uzyskać tylko typ statyczny tmpVarName;
                                            StoreResult.InstrLst.RemoveAt(StoreResult.InstrLst.Count - 1);
                                        }

                                        STVariable static_ArrVarName = null;
                                        STAbstractType static_ArrVarType;
                                        // EvalAddressIdentifierByTree, given the possibly moved n,
                                        // returns a variable and the static type it refers to.
                                        // When n moved, the temporary takes that type and size, so
                                        // it matches the member at the end of the chain.
                                        if (!EvalAddressIdentifierByTree(MasterID, n, arg, true, StoreResult, ref static_ArrVarName, out static_ArrVarType))
                                        {
                                            return false;
                                        }

                                        if (extendedInstruction && static_ArrVarType != null)
                                        {
                                            tmpVar.VarType = static_ArrVarType;
                                            tmpVar.fAllocSize = static_ArrVarType.fAllocSize;
                                            tmpVar.fAllocated = static_ArrVarType.fAllocated;
                                            tmpVar.VarTypeAsString = static_ArrVarType.PNazwa;
                                        }

                                        // The directive's operands are the temporary, the static
                                        // variable and the static type name. When either of the
                                        // last two was not found, the literal names
                                        // $UnknownVarName and $UnknownTypeName are used instead.
                                        cInstr = new VMInstruction();
                                        cInstr.InstrType = VMInstrType.itDirective;
                                        cInstr.InstrName = ".DPRDL";
                                        cInstr.fSrcLineOffset = n.Data.LiniaKodu;
                                        cInstr.Operands.Add(new VMOperand(tmpVar.RNazwa(MasterID.PNazwa), null, tmpVar, VMInstrType.itStandard));
                                        if (static_ArrVarName != null)
                                            cInstr.Operands.Add(new VMOperand(static_ArrVarName.RNazwa(MasterID.PNazwa), null, static_ArrVarName, VMInstrType.itStandard));
                                        else
                                            cInstr.Operands.Add(new VMOperand("$UnknownVarName", null, static_ArrVarName, VMInstrType.itStandard));

                                        if (static_ArrVarType != null)
                                            cInstr.Operands.Add(new VMOperand(static_ArrVarType.PNazwa, null, static_ArrVarType, VMInstrType.itStandard));
                                        else
                                            cInstr.Operands.Add(new VMOperand("$UnknownTypeName", null, static_ArrVarType, VMInstrType.itStandard));
                                    }
                                }
                                // Whichever instruction cInstr ends up as is stored here. Then n,
                                // or the outer '.' node it moved to, becomes the temporary's
                                // identifier with no children.
                                StoreResult.AddInstr(cInstr);

                                // Podmień drzewo na zmienną tymczasową.
                                n.Data.Tekst = tmpVar.Nazwa;
                                n.Data.Typ = STTokenType.ttIdentifier;

                                n.Nodes.Clear();

                                // When n moved to an enclosing node, the level loop stops here,
                                // and the outer loop collects nodes afresh from the changed tree.
                                if (extendedInstruction)
                                    break;
                            }
                            else if (n.Data.Tekst.Equals("@", StringComparison.InvariantCulture))
                            {
                                // uzyskaj typ statyczny
                                if (n.Nodes.Count > 1)
                                {
                                    // @ takes exactly one operand; more than one gives E188.
                                    return arg.Errors.ReportError(n.Data.LiniaKodu, Messages.Parser_E188);
                                }

                                // The operand of @ must be a variable with the vvGlobalShadow bit
                                // set. SyncVariableWithGlobal emits code for it into StoreResult,
                                // with false as its fourth argument. The node then takes over the
                                // operand's own token, so the rest of the expression reads that
                                // variable.
                                STVariable vp = MasterID.BrowseIdent(n.Nodes[0].Data.Tekst, arg.GlobalRoot, out t) as STVariable;
                                if (vp == null)
                                {
                                    return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E189, n.Nodes[0].Data.Tekst, t));
                                }

                                if (!CPD_Objs.HasBitSet(vp.VarVisibility, STVariable.vvGlobalShadow)) // !IDENTYFIKATOR = zmienna globalna. !
                                {
                                    return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E18A, vp.PNazwa));
                                }

                                if (!SyncVariableWithGlobal(vp, StoreResult, MasterID, false, arg, n.Data.LiniaKodu))
                                {
                                    return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E18B, vp.PNazwa));
                                }

                                n.Data.Tekst = n.Nodes[0].Data.Tekst;
                                n.Data.Typ = n.Nodes[0].Data.Typ;
                                n.Nodes.Clear();
                            }
                            else if (n.Data.Tekst.Equals(".", StringComparison.Ordinal))
                            {
                                // For a '.' node, a single child gives E229. An integer literal as
                                // the last child (X.3) goes to MakeCodeForBitAccess. If the parent
                                // is a bit assignment according to HasBitAssignmentOperation, the
                                // parent node is passed instead. Otherwise the children are joined
                                // into one dotted name.
                                if (n.Nodes.Count == 1)
                                {
                                    return arg.Errors.ReportError(n.Data.LiniaKodu, Messages.Parser_E229);
                                }

                                // Określa dostęp do elementu struktury.

                                if (n.LastChildNode.Data.IsIntConst())
                                {
                                    if (!MakeCodeForBitAccess(arg, MasterID, StoreResult, n))
                                        return false;
                                }
                                else if (n.Parent != null && HasBitAssignmentOperation(n.Parent))
                                {
                                    if (!MakeCodeForBitAccess(arg, MasterID, StoreResult, n.Parent))
                                        return false;
                                }
                                else
                                {
                                    // Nie zmieniaj typu wartości obliczanych - tak nie powinno się postępować !
                                    StringBuilder accessBuilder = new StringBuilder();
                                    // Every child must be a leaf identifier. For children fb1 and
                                    // Q, the node becomes the single identifier fb1.Q, which later
                                    // stages resolve as one name; any other kind of child stops
                                    // with E22A.
                                    for (int i0 = 0; i0 < n.Nodes.Count; i0++)
                                    {
                                        if (i0 != 0)
                                        {
                                            accessBuilder.Append('.');
                                        }

                                        if (n.Nodes[i0].Data.Typ == STTokenType.ttIdentifier && n.Nodes[i0].Nodes.Count == 0)
                                        {
                                            accessBuilder.Append(n.Nodes[i0].Data.Tekst);
                                        }
                                        else
                                        {
                                            return arg.Errors.ReportError(n.Nodes[i0].Data.LiniaKodu, Messages.Parser_E22A);
                                        }
                                    }

                                    // Pozmieniane na zmienna tymczasowa typu istniejącego komponentu.
                                    n.Data.Tekst = accessBuilder.ToString();
                                    n.Data.Typ = STTokenType.ttIdentifier;

                                    n.Nodes.Clear();
                                }
                            }
                            else
                            {
                                // Any other operator listed in ExprTreeSpecialProcessingOperators
                                // has no handling here and is reported as E18C.
                                return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E18C, n.Data.Tekst));
                            }
                        }
                        else
                        {
                            // Wtworzenie funkcji - wyszukanie funkcji.
                            STFunction f;
                            int brType;
                            // Every other node is compiled as a function call. OpToFun derives a
                            // function name from the token and argument count, or returns null.
                            // MatchFunctionEx then picks an overload for the types in di. On
                            // failure brType tells why (1 unknown name, 2 parameter conflict, 3
                            // more than one match, per the case comments below), and lf holds the
                            // candidates.
                            String fName = STUtils.OpToFun(n.Data, n.Nodes.Count);
                            ConversionContext ccContext = null;
                            if (fName != null)
                            {
                                if (!arg.GlobalRoot.MatchFunctionEx(out f, fName, out brType, null, out List<STFunction> lf, di))
                                {
                                    // A parameter conflict can still be resolved through implicit
                                    // conversions, but only when conversion rules are defined.
                                    if ((brType == 2) && arg.GlobalRoot.HasConversionRules())
                                    {
                                        // Szukanie identyfikatorów do konwersji
                                        Dictionary<STFunction, Dictionary<int, ConversionRule>> crfIdx = null;
                                        // A candidate in lf is kept only if every argument of
                                        // known type either fits its parameter or has a conversion
                                        // rule to it; isBad stays true for such a usable
                                        // candidate. A variadic candidate (MulitArg) checks the
                                        // extra arguments against its last parameter. Dropped
                                        // candidates are removed from lf, and i6 steps back so no
                                        // entry is skipped.
                                        for (int i6 = 0; i6 < lf.Count; i6++)
                                        {
                                            // Jeżeli reguła dla argumentu nie istnieje to nie klasyfikuj reguły.

                                            STFunction fn = lf[i6];
                                            Dictionary<int, ConversionRule> clF = new Dictionary<int, ConversionRule>();
                                            bool isBad = true;
                                            for (int i7 = 0; isBad && i7 < identifier.Count; i7++)
                                            {
                                                if (di[i7] != null)
                                                {
                                                    STVariable cPar = fn.GetParameter(i7);
                                                    if (cPar == null && fn.MulitArg)
                                                    {
                                                        cPar = fn.GetParameter(fn.GetParametersCount() - 1);
                                                    }

                                                    if (cPar != null)
                                                    {
                                                        if (isBad && !arg.GlobalRoot.SubCompareTypes(di[i7], cPar.VarType))
                                                        {
                                                            // can convert
                                                            ConversionRule tRule = arg.GlobalRoot.GetConversionFromTo(di[i7], cPar.VarType);
                                                            if (tRule == null)
                                                            {
                                                                // break !
                                                                isBad = false;
                                                            }
                                                            else
                                                            {
                                                                clF.Add(i7, tRule);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // crfIdx maps each usable candidate to the rules it
                                            // needs, keyed by argument index. When no candidate is
                                            // usable, brType stays 2 and the conflict error below
                                            // is reported.
                                            if (isBad)
                                            {
                                                if (crfIdx == null)
                                                    crfIdx = new Dictionary<STFunction, Dictionary<int, ConversionRule>>();
                                                crfIdx.Add(fn, clF);
                                            }
                                            else
                                            {
                                                lf.RemoveAt(i6);
                                                i6--;
                                            }
                                        }

                                        // Dopasuj po ilości reguł konwersji wymaganych
                                        if (crfIdx == null || crfIdx.Count == 0)
                                        {
                                            // Brak funkcji konwersji.
                                            brType = 2;
                                        }
                                        else
                                        {
                                            // Szukaj funkcji która ma najmniejsze pierwszeństwo do konwersji.
                                            lf.Sort(new AutoConvertVartypes(crfIdx));
                                            // lf is sorted with AutoConvertVartypes over crfIdx,
                                            // and the first candidate is taken. Each later
                                            // candidate needing the same number of conversions
                                            // leads to a hint H00C, and the first such tie also
                                            // adds one warning E293 naming the chosen signature.
                                            // Two equally good overloads therefore give one
                                            // warning and one hint.
                                            f = lf[0];

                                            if (lf.Count > 1)
                                            {
                                                int cmpNum = crfIdx[f].Count;
                                                int kr;
                                                for (kr = 1; kr < lf.Count && (cmpNum == crfIdx[lf[kr]].Count); kr++)
                                                {
                                                    if (kr == 1)
                                                    {
                                                        string foStr = f.CreateFunctionSignature();
                                                        arg.Errors.ReportWarning(n.Data.LiniaKodu, String.Format(Messages.Parser_E293, foStr));
                                                    }

                                                    string n1Str = lf[kr].CreateFunctionSignature();
                                                    arg.Errors.ReportHint(n.Data.LiniaKodu, String.Format(Messages.Parser_H00C, n1Str));
                                                }
                                            }

                                            // Utwórz kontekst konwersji
                                            ccContext = arg.BeginConversionContext(MasterID);
                                            // Inside a conversion context, each argument index
                                            // that has a rule is converted. A casting rule calls
                                            // its first function on the argument. A chain rule
                                            // calls its functions in order, passing each result on
                                            // through a context temporary of that function's
                                            // return type. The final result is merged into a
                                            // temporary of the rule's target type, which then
                                            // replaces the argument in identifier.
                                            var crdata = crfIdx[f];
                                            foreach (var crKvp in crdata)
                                            {
                                                // Zmień na zmienną tymczasową.
                                                STVariable tmpVar = arg.GetVariableForType(ccContext, crKvp.Value.toType, n.Data);
                                                switch (crKvp.Value.method)
                                                {
                                                    case ConversionRule.ConversionRuleMethod.crmUseCastingFunction:
                                                        {
                                                            STFunction cfun = crKvp.Value.withFunction[0];

                                                            ExpressionNode v1en = new ExpressionNode(new BasicToken(cfun.Nazwa, STTokenType.ttIdentifier, n.Data.Pozycja));
                                                            v1en.Data.LiniaKodu = n.Data.LiniaKodu;

                                                            List<STVariable> idArgs = new List<STVariable>();
                                                            idArgs.Add(identifier[crKvp.Key]);

                                                            // Dodaj nowy blok kodu !.
                                                            if (!MakeCodeForAnyFuncCall(arg, MasterID, StoreResult, v1en, cfun, idArgs, cfun.Nazwa))
                                                                return false;

                                                            // The converted value is found in MasterID by the
                                                            // name that MakeCodeForAnyFuncCall left in v1en's
                                                            // text; a missing name is reported as
                                                            // seMemberNotFoundInVarType.
                                                            STVariable tmpConSTVAR = MasterID.QueryMemberName(v1en.Data.Tekst) as STVariable;

                                                            if (tmpConSTVAR == null)
                                                            {
                                                                return arg.Errors.ReportStandardError(v1en.Data.LiniaKodu, STStandardErrors.seMemberNotFoundInVarType, v1en.Data.Tekst);
                                                            }

                                                            // Zmiana na zmienną tymczasową
                                                            tmpVar = DoMergingVariables(StoreResult, MasterID, tmpConSTVAR, tmpVar, n.Data, arg);
                                                            identifier[crKvp.Key] = tmpVar;
                                                        }
                                                        break;
                                                    case ConversionRule.ConversionRuleMethod.crmUseChainFunction:
                                                        {
                                                            STVariable v2 = identifier[crKvp.Key];
                                                            STVariable twp2 = null;
                                                            for (int lq = 0; lq < crKvp.Value.withFunction.Length; lq++)
                                                            {
                                                                STFunction xfunc = crKvp.Value.withFunction[lq];
                                                                ExpressionNode v1en = new ExpressionNode(new BasicToken(xfunc.Nazwa, STTokenType.ttIdentifier, n.Data.Pozycja));
                                                                v1en.Data.LiniaKodu = n.Data.LiniaKodu;

                                                                List<STVariable> idArgs = new List<STVariable>();
                                                                idArgs.Add(v2);

                                                                // Dodaj nowy blok kodu !.
                                                                if (!MakeCodeForAnyFuncCall(arg, MasterID, StoreResult, v1en, xfunc, idArgs, xfunc.Nazwa))
                                                                    return false;

                                                                twp2 = MasterID.QueryMemberName(v1en.Data.Tekst) as STVariable;

                                                                if (twp2 == null)
                                                                {
                                                                    return arg.Errors.ReportStandardError(v1en.Data.LiniaKodu, STStandardErrors.seMemberNotFoundInVarType, v1en.Data.Tekst);
                                                                }

                                                                if ((lq + 1) >= crKvp.Value.withFunction.Length)
                                                                {
                                                                    // Dodaj nowy blok kodu !.
                                                                    tmpVar = DoMergingVariables(StoreResult, MasterID, twp2, tmpVar, n.Data, arg);
                                                                }
                                                                else
                                                                {
                                                                    // Przejście do kolejnego bloku.
                                                                    STVariable xtpv = arg.GetVariableForType(ccContext, xfunc.ReturnType, n.Data);
                                                                    v2 = DoMergingVariables(StoreResult, MasterID, twp2, xtpv, n.Data, arg);
                                                                }
                                                            }
                                                            identifier[crKvp.Key] = tmpVar;
                                                        }
                                                        break;
                                                }
                                            }

                                            // brType 0 means success, so the error switch is
                                            // skipped and f is called with the converted
                                            // arguments.
                                            brType = 0;
                                        }
                                    }

                                    if (brType != 0)
                                    {
                                        // The error message shows the call signature built from
                                        // fName and the argument types, for example NAME(INT,
                                        // STRING). It uses the shortest unique type names and
                                        // $UnknownTypeName for an unresolved argument.
                                        StringBuilder sb2 = new StringBuilder(fName);
                                        sb2.Append('(');
                                        for (int j = 0; j < di.Length; j++)
                                        {
                                            if (j != 0)
                                            {
                                                sb2.Append(", ");
                                            }

                                            if (di[j] != null)
                                                sb2.Append(arg.GlobalRoot.ShortestUniqueTypeName(di[j], out m));
                                            else
                                                sb2.Append("$UnknownTypeName");
                                        }

                                        sb2.Append(')');

                                        switch (brType)
                                        {
                                            case 1: // wpierw sprawdz czy nie ma błędu w nazwie funkcji
                                                return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E18D, fName));
                                            case 2: // konflikt parametrów funkcji
                                                return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E18E, sb2.ToString()));
                                            case 3: // wiecej niż jedna funkcja wyspecyfikowana
                                                return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E18F, sb2.ToString()));
                                            default:
                                                return arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E190, sb2.ToString(), brType));
                                        }
                                    }
                                }

                                // MakeCodeForAnyFuncCall emits the call for n using the matched
                                // function and the argument variables gathered above.
                                if (!MakeCodeForAnyFuncCall(arg, MasterID, StoreResult, n, f, identifier, fName))
                                    return false;
                            }
                            else
                            {
                                // When no function name exists for the token, a node with children
                                // takes over its first child's token, keeps its own token in
                                // SecondItemPtr and loses all children. A childless node only has
                                // E295 recorded, and processing continues.
                                if (n.Nodes.Count > 0)
                                {
                                    n.SecondItemPtr = n.Data;
                                    n.Data = n.FirstChildNode.Data;
                                    n.Nodes.Clear();
                                }
                                else
                                    arg.Errors.ReportError(n.Data.LiniaKodu, String.Format(Messages.Parser_E295, n.Data.Tekst));
                            }

                            // The conversion context opened for argument conversion is closed only
                            // after the call has been emitted.
                            if (ccContext != null)
                            {
                                arg.EndConversionContext(ccContext);
                            }
                        }
                    }
                }

                // The depth is measured again after each round, so the loop stops once every
                // operator has been replaced by an identifier.
                m = Drzewo.GetTreeDepth(0);
            }

            if (m == 0)
            {
                switch (Drzewo.Data.Typ)
                {
                    // A root identifier is the value to store in ZapisWynik. It is resolved by
                    // name first and then through BrowseIdent, and the browse code i decides
                    // between the direct path (0) and the fallbacks in the switch below. i starts
                    // at 0, so a name found directly takes the direct path.
                    case STTokenType.ttIdentifier: // Konwersja wyrażenia postaci i = j - > gdzie j jest zmienna.
                        {
                            int i = 0;
                            STIdentifier id = MasterID.GetIdentifierByName(Drzewo.Data.Tekst);
                            if (id == null)
                            {
                                id = MasterID.BrowseIdent(Drzewo.Data.Tekst, arg.GlobalRoot, out i);
                            }

                            STVariable Val = id as STVariable;
                            if (Val != null && i == 0)
                            {
                                // A source variable carrying the optEnable4ByteModeForArm bit
                                // cannot be assigned this way and gives E196.
                                if (CPD_Objs.HasBitSet(Val.VarVisibility, optEnable4ByteModeForArm) || i == 2)
                                    return arg.Errors.ReportError(Drzewo.Data.LiniaKodu, String.Format(Messages.Parser_E196, Drzewo.Data.Tekst));

                                // Assigning a variable to itself only produces the warning W03A
                                // and then continues.
                                if (ZapisWynik == Val)
                                {
                                    arg.Errors.ReportWarning(Drzewo.Data.LiniaKodu, String.Format(Messages.Parser_W03A, ZapisWynik.PNazwa));
                                }

                                // Assignment is allowed when IsTwoTypesEqual accepts both
                                // variables, or when the target is untyped and AssignEquality lets
                                // it adopt Val's type.
                                bool CanAssign = arg.GlobalRoot.IsTwoTypesEqual(ZapisWynik, Val) || (AssignEquality && (ZapisWynik.VarType == null) && String.IsNullOrEmpty(ZapisWynik.VarTypeAsString));
                                if (!CanAssign && arg.GlobalRoot.HasConversionRules())
                                {
                                    // When the types differ and a conversion rule leads from Val's
                                    // type to the target's, Val is converted into a context
                                    // temporary in the same way as function arguments above. The
                                    // equality check is then repeated on the converted value.
                                    ConversionRule crOperation = arg.GlobalRoot.GetConversionFromTo(Val.VarType, ZapisWynik.VarType);
                                    if (crOperation != null)
                                    {
                                        ConversionContext ccContext = arg.BeginConversionContext(MasterID);

                                        // Zmień na zmienną tymczasową.
                                        STVariable tmpVar = arg.GetVariableForType(ccContext, crOperation.toType, Drzewo.Data);
                                        switch (crOperation.method)
                                        {
                                            case ConversionRule.ConversionRuleMethod.crmUseCastingFunction:
                                                {
                                                    STFunction cfun = crOperation.withFunction[0];

                                                    ExpressionNode v1en = new ExpressionNode(new BasicToken(cfun.Nazwa, STTokenType.ttIdentifier, Drzewo.Data.Pozycja));
                                                    v1en.Data.LiniaKodu = Drzewo.Data.LiniaKodu;

                                                    List<STVariable> idArgs = new List<STVariable>();
                                                    idArgs.Add(Val);

                                                    // Dodaj nowy blok kodu !.
                                                    if (!MakeCodeForAnyFuncCall(arg, MasterID, StoreResult, v1en, cfun, idArgs, cfun.Nazwa))
                                                        return false;

                                                    STVariable tmpConSTVAR = MasterID.QueryMemberName(v1en.Data.Tekst) as STVariable;

                                                    if (tmpConSTVAR == null)
                                                    {
                                                        return arg.Errors.ReportStandardError(v1en.Data.LiniaKodu, STStandardErrors.seMemberNotFoundInVarType, v1en.Data.Tekst);
                                                    }

                                                    // Zmiana na zmienną tymczasową
                                                    tmpVar = DoMergingVariables(StoreResult, MasterID, tmpConSTVAR, tmpVar, Drzewo.Data, arg);
                                                    Val = tmpVar;
                                                }
                                                break;
                                            case ConversionRule.ConversionRuleMethod.crmUseChainFunction:
                                                {
                                                    STVariable v2 = Val;
                                                    for (int lq = 0; lq < crOperation.withFunction.Length; lq++)
                                                    {
                                                        STFunction xfunc = crOperation.withFunction[lq];
                                                        ExpressionNode v1en = new ExpressionNode(new BasicToken(xfunc.Nazwa, STTokenType.ttIdentifier, Drzewo.Data.Pozycja));
                                                        v1en.Data.LiniaKodu = Drzewo.Data.LiniaKodu;

                                                        List<STVariable> idArgs = new List<STVariable>();
                                                        idArgs.Add(v2);

                                                        // Dodaj nowy blok kodu !.
                                                        if (!MakeCodeForAnyFuncCall(arg, MasterID, StoreResult, v1en, xfunc, idArgs, xfunc.Nazwa))
                                                            return false;

                                                        STVariable twp2 = MasterID.QueryMemberName(v1en.Data.Tekst) as STVariable;

                                                        if (twp2 == null)
                                                        {
                                                            return arg.Errors.ReportStandardError(v1en.Data.LiniaKodu, STStandardErrors.seMemberNotFoundInVarType, v1en.Data.Tekst);
                                                        }

                                                        if ((lq + 1) >= crOperation.withFunction.Length)
                                                        {
                                                            // Dodaj nowy blok kodu !.
                                                            tmpVar = DoMergingVariables(StoreResult, MasterID, twp2, tmpVar, Drzewo.Data, arg);
                                                        }
                                                        else
                                                        {
                                                            // Przejście do kolejnego bloku.
                                                            STVariable xtpv = arg.GetVariableForType(ccContext, xfunc.ReturnType, Drzewo.Data);
                                                            v2 = DoMergingVariables(StoreResult, MasterID, twp2, xtpv, Drzewo.Data, arg);
                                                        }
                                                    }
                                                    Val = tmpVar;
                                                }
                                                break;
                                        }
                                        arg.EndConversionContext(ccContext);
                                    }

                                    CanAssign = arg.GlobalRoot.IsTwoTypesEqual(ZapisWynik, Val);
                                }

                                if (CanAssign)
                                {
                                    // An untyped target adopts Val's type name, type object, size
                                    // and allocation flags before the merge or copy.
                                    if (AssignEquality && (ZapisWynik.VarType == null) && String.IsNullOrEmpty(ZapisWynik.VarTypeAsString))
                                    {
                                        ZapisWynik.VarTypeAsString = Val.VarTypeAsString;
                                        ZapisWynik.VarType = Val.VarType;
                                        ZapisWynik.fAllocSize = Val.fAllocSize;
                                        ZapisWynik.fAllocated = Val.fAllocated;
                                    }

                                    bool IsMemAssign = false;

                                    // Przepisz adresy jeżeli to możliwe
                                    if (CPD_Objs.HasBitSet(Val.VarVisibility, STVariable.vvMergeableVariable)) // Jeżeli tymczasowa to połącz je.
                                    {
                                        // If Val is a mergeable temporary, MergeIdents folds Val
                                        // into ZapisWynik across the instructions in StoreResult
                                        // and Val is unregistered. The code that computed Val then
                                        // works on ZapisWynik, and no copy is emitted.
                                        StoreResult.MergeIdents(ZapisWynik, Val, MasterID);
                                        MasterID.UnregisterElement(Val);
                                        IsMemAssign = true;
                                    }
                                    else if (CPD_Objs.HasBitSet(ZapisWynik.VarVisibility, STVariable.vvMergeableVariable))
                                    {
                                        // Otherwise, if the target itself is mergeable, as the
                                        // AND/OR operand temporaries are, the target is folded
                                        // into Val instead. The ref parameter is redirected to
                                        // Val, so the caller continues with Val as the variable
                                        // holding the result.
                                        StoreResult.MergeIdents(Val, ZapisWynik, MasterID);
                                        MasterID.UnregisterElement(ZapisWynik);
                                        ZapisWynik = Val;
                                        IsMemAssign = true;
                                    }

                                    if (!IsMemAssign)
                                    {
                                        // Without a merge, the value is copied. String-category
                                        // values use STRASGN (target, source). Anything else uses
                                        // MEMCP, or MEMCP4A under UseARM32modeModifications, with
                                        // the target's allocation size as a # immediate from
                                        // IntToHexEx (width argument 8 in ARM32 mode, 4
                                        // otherwise). The source operand uses the root token's
                                        // text rather than RNazwa.
                                        if (arg.GlobalRoot.GetCategoryType(Val.VarType) == CategoryType.ctSTRINGType)
                                        {
                                            VMInstruction STrAssign = new VMInstruction();
                                            STrAssign.InstrName = MakeNamespaceIdent(fVMSysNamespace, "STRASGN");
                                            STrAssign.InstrType = VMInstrType.itStandard;
                                            STrAssign.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                            STrAssign.fSrcLineOffset = Drzewo.Data.LiniaKodu;

                                            STrAssign.Operands.Add(new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard));
                                            STrAssign.Operands.Add(new VMOperand(Drzewo.Data.Tekst, null, id, VMInstrType.itStandard));
                                            StoreResult.AddInstr(STrAssign);
                                        }
                                        else
                                        {
                                            VMInstruction instr = new VMInstruction();

                                            if (arg.UseARM32modeModifications)
                                                instr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MEMCP4A");
                                            else
                                                instr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MEMCP");

                                            instr.InstrType = VMInstrType.itStandard;
                                            instr.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                            instr.fSrcLineOffset = Drzewo.Data.LiniaKodu;

                                            instr.Operands.Add(new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard));
                                            instr.Operands.Add(new VMOperand(Drzewo.Data.Tekst, null, id, VMInstrType.itStandard));
                                            instr.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(ZapisWynik.fAllocSize, arg.UseARM32modeModifications ? 8 : 4, true), null, VMInstrType.itImmediateValue));
                                            StoreResult.AddInstr(instr);
                                        }
                                    }
                                }
                                else
                                {
                                    // Incompatible types are reported as E199, naming both types
                                    // through EvalFriendlyTypeName.
                                    string ZapisWynikVarTypName = EvalFriendlyTypeName(ZapisWynik);
                                    string ValVarTypName = EvalFriendlyTypeName(Val);
                                    return arg.Errors.ReportError(Drzewo.Data.LiniaKodu, String.Format(Messages.Parser_E199, ZapisWynikVarTypName, ValVarTypName));
                                }
                            }
                            else
                            {
                                // The name did not resolve to a variable with browse result 0.
                                // Results 3 and 4 have their own messages, and every other result
                                // is handled in the default branch.
                                switch (i)
                                {
                                    case 3: // Not a member
                                        return arg.Errors.ReportError(Drzewo.Data.LiniaKodu, String.Format(Messages.Parser_E19A, Drzewo.Data.Tekst));
                                    case 4: // is maximum
                                        return arg.Errors.ReportError(Drzewo.Data.LiniaKodu, String.Format(Messages.Parser_E19B, Drzewo.Data.Tekst));
                                    default:
                                        {
                                            if (Val == null)
                                            {
                                                return arg.Errors.ReportStandardError(Drzewo.Data.LiniaKodu, STStandardErrors.seVarIdentNotFound, Drzewo.Data.Tekst);
                                            }

                                            // A variable reached through browsing must still match
                                            // the target's type under SubCompareTypes, otherwise
                                            // E0FA.
                                            if (!arg.GlobalRoot.SubCompareTypes(ZapisWynik.VarType, Val.VarType))
                                            {
                                                return arg.Errors.ReportError(Drzewo.Data.LiniaKodu, String.Format(Messages.Parser_E0FA));
                                            }
                                            else
                                            {
                                                // The copy is emitted here only when
                                                // CPD_Objs.HasBitSet reports the value 1 in the
                                                // target's fAllocated. This path chooses STRASGN by
                                                // tcStringType, not by the category check used on
                                                // the direct path.
                                                if (CPD_Objs.HasBitSet((int)ZapisWynik.fAllocated, 1)) // Blok IEC można traktować jako stały !
                                                {
                                                    if (ZapisWynik.VarType.TypeCat == STTypeCat.tcStringType)
                                                    {
                                                        VMInstruction STrAssign = new VMInstruction();
                                                        STrAssign.InstrName = MakeNamespaceIdent(fVMSysNamespace, "STRASGN");
                                                        STrAssign.InstrType = VMInstrType.itStandard;
                                                        STrAssign.fSourceCodeInfo = arg.SourceInfo;
                                                        STrAssign.fSrcLineOffset = Drzewo.Data.LiniaKodu;

                                                        STrAssign.Operands.Add(new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard));
                                                        STrAssign.Operands.Add(new VMOperand(Drzewo.Data.Tekst, null, id, VMInstrType.itStandard));
                                                        StoreResult.AddInstr(STrAssign);
                                                    }
                                                    else
                                                    {
                                                        VMInstruction instr = new VMInstruction();

                                                        if (arg.UseARM32modeModifications)
                                                            instr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MEMCP4A");
                                                        else
                                                            instr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MEMCP");

                                                        instr.InstrType = VMInstrType.itStandard;
                                                        instr.fSourceCodeInfo = arg.SourceInfo;
                                                        instr.fSrcLineOffset = Drzewo.Data.LiniaKodu;

                                                        instr.Operands.Add(new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard));
                                                        instr.Operands.Add(new VMOperand(Drzewo.Data.Tekst, null, id, VMInstrType.itStandard));
                                                        instr.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(ZapisWynik.fAllocSize, arg.UseARM32modeModifications ? 8 : 4, true), null, VMInstrType.itImmediateValue));
                                                        StoreResult.AddInstr(instr);
                                                    }

                                                    // Every such copy is followed by the warning E19C,
                                                    // except when i is 1 or 2 and Val is of array
                                                    // category.
                                                    if (((i != 2) && (i != 1)) || (arg.GlobalRoot.GetCategoryType(Val.VarType) != CategoryType.ctARRAYType))
                                                    {
                                                        arg.Errors.ReportWarning(Drzewo.Data.LiniaKodu, String.Format(Messages.Parser_E19C, ZapisWynik.PNazwa, Drzewo.Data.Tekst, STUtils.STTokenTypeToString(Drzewo.Data.Typ)));
                                                    }
                                                }
                                                else // nie da się pośrednio przypisać do końcowej wartości !
                                                {
                                                    // E294 is recorded but not returned, so the method
                                                    // still reaches return true after the switch.
                                                    arg.Errors.ReportError(Drzewo.Data.LiniaKodu, String.Format(Messages.Parser_E294, ZapisWynik.PNazwa));
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                        return true;
                    case STTokenType.ttInvalid:
                        // A root that is an invalid token counts as success only when its text is
                        // ?, the same marker that is dropped from argument lists above; the target
                        // then receives no code.
                        return Drzewo.Data.Tekst.Equals("?", StringComparison.Ordinal);
                    default:
                        // Any other root type left after the passes, such as an operator that
                        // could not be reduced, gives E19D naming the target and the token.
                        return arg.Errors.ReportError(Drzewo.Data.LiniaKodu, String.Format(Messages.Parser_E19D, ZapisWynik.PNazwa, Drzewo.Data.Tekst, STUtils.STTokenTypeToString(Drzewo.Data.Typ)));
                }
            }

            return arg.Errors.ReportError(Drzewo.Data.LiniaKodu, Messages.Parser_E19E);
        }
    }
}
