/*
 * Turns a variable's initializer into VM instructions appended to StoreResult, after first
 * checking that the initializer type fits the variable's declared type. Arrays, strings, function
 * blocks and all other types each take their own branch. Constant data is rendered as hex text by
 * CreateMemoryBytesForConstant and written either as a fill of one repeated byte or as a byte
 * copy, with ExtraBias giving the byte offset inside the target. Function-block data is instead
 * initialized by calling the type's init-code label through helper variables, which are looked up
 * by name and created only when absent. UseARM32modeModifications and UseFPGAModifications pick
 * instruction variants, operand widths and padding, and every diagnostic goes through arg.Errors.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Linq;

namespace PelleRa.STComp05
{
    #region STParser Class
    public partial class STParser
    {
        #region InitVarBranches
        /// <summary>
        /// Returns true once the initialization code has been emitted. ZapisWynik is the variable
        /// being initialized, and kvp carries the initializer's type and source text. MasterID is
        /// the owner: it is used to resolve operand names through RNazwa and to find or add helper
        /// members. Instructions are only appended to StoreResult, so its earlier content stays in
        /// place. fSrcLineOffset is stamped on each diagnostic and on most emitted instructions.
        /// Error paths return whatever ReportError yields.
        /// </summary>
        public static bool InitTypeValue(STVariable ZapisWynik, KeyValPair kvp, ParserArguments arg, STIdentifier MasterID, VMInstrList StoreResult, int fSrcLineOffset)
        {
            // The initializer type must be accepted for the variable's type before anything is
            // emitted. Otherwise the final else reports Parser_E0FA and StoreResult is left
            // untouched.
            if (arg.GlobalRoot.SubCompareTypes(ZapisWynik.VarType, kvp.TypeVal))
            {
                // Arrays of function blocks get a runtime loop that calls each element's init
                // code. Arrays of every other element type are expanded at compile time into one
                // hex string covering the whole array.
                if (kvp.TypeVal.TypeCat == STTypeCat.tcArrayType)
                {
                    // The array type is needed throughout this branch for its element type
                    // (TypeOf) and its total element count.
                    STArrayType SAT = kvp.TypeVal as STArrayType;
                    string[] StrToPrase;
                    bool Result;
                    string ParseInfo;
                    // When HasRequiedType accepts the element category against function block and
                    // string, the exact category picks the call loop, the string split or the
                    // Parser_E20A element-type error. Other categories split the initializer text
                    // directly in the else branch.
                    if (CPD_Objs.HasRequiedType(SAT.TypeOf.TypeCat, STTypeCat.tcFunctionBlock, STTypeCat.tcStringType))
                    {
                        if (SAT.TypeOf.TypeCat == STTypeCat.tcFunctionBlock)
                        {
                            // Four helper members of MasterID are looked up by fixed names and
                            // created only when missing, so function-block arrays under the same
                            // owner reuse one set. As loaded below, ?ARRWLK receives the array's
                            // offset, ?ARRCNT the element count, ?ARRSIZ the element type's size
                            // and ?ARRDPT the value -1.
                            STVariable CntrWalk = MasterID.QueryMemberName("?ARRWLK") as STVariable;
                            if (CntrWalk == null)
                            {
                                // A failed creation is reported as Parser_E27D against the owner
                                // and stops the whole initialization. The name is set only after
                                // creation succeeds, so a created member is never left unnamed on
                                // the success path.
                                if (!CreateAddressingVariable(ref CntrWalk, MasterID, arg, fSrcLineOffset))
                                    return arg.Errors.ReportError(fSrcLineOffset, String.Format(Messages.Parser_E27D, MasterID.PNazwa));
                                CntrWalk.Nazwa = "?ARRWLK";
                            }
                            STVariable CntrMain = MasterID.QueryMemberName("?ARRCNT") as STVariable;
                            if (CntrMain == null)
                            {
                                if (!CreateAddressingVariable(ref CntrMain, MasterID, arg, fSrcLineOffset))
                                    return arg.Errors.ReportError(fSrcLineOffset, String.Format(Messages.Parser_E27D, MasterID.PNazwa));
                                CntrMain.Nazwa = "?ARRCNT";
                            }
                            STVariable SizeVar = MasterID.QueryMemberName("?ARRSIZ") as STVariable;
                            if (SizeVar == null)
                            {
                                if (!CreateAddressingVariable(ref SizeVar, MasterID, arg, fSrcLineOffset))
                                    return arg.Errors.ReportError(fSrcLineOffset, String.Format(Messages.Parser_E27D, MasterID.PNazwa));
                                SizeVar.Nazwa = "?ARRSIZ";
                            }
                            STVariable DepthVar = MasterID.QueryMemberName("?ARRDPT") as STVariable;
                            if (DepthVar == null)
                            {
                                if (!CreateAddressingVariable(ref DepthVar, MasterID, arg, fSrcLineOffset))
                                    return arg.Errors.ReportError(fSrcLineOffset, String.Format(Messages.Parser_E27D, MasterID.PNazwa));
                                DepthVar.Nazwa = "?ARRDPT";
                            }

                            // DPSTO on ?ARRDPT comes first. CntrWalk is then loaded with the
                            // array's offset and adjusted by ?ARRDPT, and only after that is
                            // ?ARRDPT reloaded with -1. Keep this order: moving the -1 load
                            // earlier changes the value CntrWalk is adjusted by.
                            VMInstruction Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itStandard;
                            Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "DPSTO");
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                            Op.Operands.Add(new VMOperand(DepthVar.RNazwa(MasterID.PNazwa), null, DepthVar, VMInstrType.itStandard));
                            StoreResult.AddInstr(Op);

                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itDirective;
                            Op.InstrName = ".LOADOFF";
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                            Op.Operands.Add(new VMOperand(CntrWalk.RNazwa(MasterID.PNazwa), null, CntrWalk, VMInstrType.itStandard));
                            Op.Operands.Add(new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard));
                            StoreResult.AddInstr(Op);
                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itDirective;
                            Op.InstrName = ".INCOFF";
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                            Op.Operands.Add(new VMOperand(CntrWalk.RNazwa(MasterID.PNazwa), null, CntrWalk, VMInstrType.itStandard));
                            Op.Operands.Add(new VMOperand(DepthVar.RNazwa(MasterID.PNazwa), null, DepthVar, VMInstrType.itStandard));
                            StoreResult.AddInstr(Op);
                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itDirective;
                            Op.InstrName = ".LOADIMM";
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                            Op.Operands.Add(new VMOperand(DepthVar.RNazwa(MasterID.PNazwa), null, DepthVar, VMInstrType.itStandard));
                            Op.Operands.Add(new VMOperand("-1", null, null, VMInstrType.itImmediateValue));
                            StoreResult.AddInstr(Op);
                            // CntrMain starts at GetTotalElements, written as decimal text in the
                            // immediate operand. The JNUL on this counter at the loop head is the
                            // loop's only exit.
                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itDirective;
                            Op.InstrName = ".LOADIMM";
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                            Op.Operands.Add(new VMOperand(CntrMain.RNazwa(MasterID.PNazwa), null, CntrMain, VMInstrType.itStandard));
                            Op.Operands.Add(new VMOperand(SAT.GetTotalElements().ToString(), null, null, VMInstrType.itImmediateValue));
                            StoreResult.AddInstr(Op);
                            // This size directive carries no source position, unlike the other
                            // instructions in the loop setup.
                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itDirective;
                            // The A8 form is chosen when HasBitSet finds
                            // optEnableAlignOfLocalVariables in arg.OtherFlags, or does not find 8
                            // there; otherwise the plain .LOADSIZE is used. Either way, ?ARRSIZ
                            // receives the size of the element type.
                            if (CPD_Objs.HasBitSet(arg.OtherFlags, optEnableAlignOfLocalVariables) || !CPD_Objs.HasBitSet(arg.OtherFlags, 8))
                                Op.InstrName = ".LOADSIZEA8";
                            else
                                Op.InstrName = ".LOADSIZE";
                            Op.Operands.Add(new VMOperand(SizeVar.RNazwa(MasterID.PNazwa), null, SizeVar, VMInstrType.itStandard));
                            Op.Operands.Add(new VMOperand(SAT.TypeOf.PNazwa, null, SAT.TypeOf, VMInstrType.itStandard));
                            StoreResult.AddInstr(Op);

                            // One id from GetUniqId is shared by the loop label and the exit
                            // label, which keeps the labels of repeated calls apart as long as
                            // each id is new. With PNazwa Arr and id X, the labels are
                            // :?Arr.?INIT_ARRLOOPX and :?Arr.?END_ARRLOOPX.
                            string GenLoopLbl = STUtils.GetUniqId();
                            string OpBranch = String.Format(":?{0}.?INIT_ARRLOOP{1}", ZapisWynik.PNazwa, GenLoopLbl);
                            string OpLoopBrkLbl = String.Format(":?{0}.?END_ARRLOOP{1}", ZapisWynik.PNazwa, GenLoopLbl);
                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itLabel;
                            Op.InstrName = OpBranch;
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                            StoreResult.AddInstr(Op);
                            // Loop head: JNUL tests CntrMain and branches to the exit label, so
                            // when the counter already meets the exit condition, no element init
                            // code runs.
                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itStandard;
                            Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "JNUL");
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                            Op.Operands.Add(new VMOperand(CntrMain.RNazwa(MasterID.PNazwa), null, CntrMain, VMInstrType.itStandard));
                            Op.Operands.Add(new VMOperand(OpLoopBrkLbl, null, null, VMInstrType.itLabel));
                            StoreResult.AddInstr(Op);
                            // CALBR passes CntrWalk together with the element type's label from
                            // CreateInitCodeLabel, so each pass runs that init code for the
                            // position currently held in CntrWalk.
                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itStandard;
                            Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "CALBR");
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                            Op.Operands.Add(new VMOperand(CntrWalk.RNazwa(MasterID.PNazwa), null, CntrWalk, VMInstrType.itStandard));
                            Op.Operands.Add(new VMOperand(CreateInitCodeLabel(SAT.TypeOf.PNazwa), null, null, VMInstrType.itLabel));
                            StoreResult.AddInstr(Op);
                            // After each call, CntrWalk advances by the element size held in
                            // ?ARRSIZ, and CntrMain is adjusted by the -1 now in ?ARRDPT. The JMP
                            // then returns to the loop head.
                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itDirective;
                            Op.InstrName = ".INCOFF";
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                            Op.Operands.Add(new VMOperand(CntrWalk.RNazwa(MasterID.PNazwa), null, CntrWalk, VMInstrType.itStandard));
                            Op.Operands.Add(new VMOperand(SizeVar.RNazwa(MasterID.PNazwa), null, SizeVar, VMInstrType.itStandard));
                            StoreResult.AddInstr(Op);
                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itDirective;
                            Op.InstrName = ".INCOFF";
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                            Op.Operands.Add(new VMOperand(CntrMain.RNazwa(MasterID.PNazwa), null, CntrMain, VMInstrType.itStandard));
                            Op.Operands.Add(new VMOperand(DepthVar.RNazwa(MasterID.PNazwa), null, DepthVar, VMInstrType.itStandard));
                            StoreResult.AddInstr(Op);
                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itStandard;
                            Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "JMP");
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                            Op.Operands.Add(new VMOperand(OpBranch, null, null, VMInstrType.itLabel));
                            StoreResult.AddInstr(Op);
                            // The exit label is placed last, so whatever StoreResult receives next
                            // follows the loop directly. The function-block array case returns
                            // here and never reaches the byte-building code below.
                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itLabel;
                            Op.InstrName = OpLoopBrkLbl;
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                            StoreResult.AddInstr(Op);
                            return true;
                        }
                        else if (SAT.TypeOf.TypeCat == STTypeCat.tcStringType)
                        {
                            // String elements split the initializer text into one text per
                            // element. A failed split reports ParseInfo as the error message.
                            StrToPrase = STLangHelper.SplitArrayElements(kvp.Value, out Result, out ParseInfo);
                            if (!Result)
                                return arg.Errors.ReportError(fSrcLineOffset, ParseInfo);
                        }
                        else
                            return arg.Errors.ReportError(fSrcLineOffset, String.Format(Messages.Parser_E20A, kvp.TypeVal.PNazwa, STUtils.STTypeCatToString(SAT.TypeOf.TypeCat)));
                    }
                    else
                        StrToPrase = STLangHelper.SplitArrayElements(kvp.Value, out Result, out ParseInfo);
                    // This check belongs to the split done in the outer else branch; the
                    // function-block and error paths have already returned before this point.
                    if (!Result)
                        return arg.Errors.ReportError(fSrcLineOffset, ParseInfo);
                    StringBuilder InitInfoBuilder = new StringBuilder();
                    // One KeyValPair is reused for every element. Its TypeVal stays fixed to the
                    // element type, and only Value changes on each pass.
                    KeyValPair Kvp = new KeyValPair();
                    Kvp.TypeVal = SAT.TypeOf;
                    int ElCount = SAT.GetTotalElements();
                    // Too many element texts is an error, but too few is not. For an ARRAY of 4
                    // whose text splits into "1" and "2", elements 0 and 1 take those texts and
                    // elements 2 and 3 take the element type's DefaultInitValue.
                    if (StrToPrase.Length > ElCount)
                        return arg.Errors.ReportError(fSrcLineOffset, String.Format(Messages.Parser_E21D, SAT.PNazwa, ElCount, StrToPrase.Length));

                    string TmpStr;
                    // Every index below ElCount gets a value, so the finished hex image always
                    // covers the whole array, element after element in index order.
                    for (int i = 0; i < ElCount; i++)
                    {
                        if (i < StrToPrase.Length)
                            Kvp.Value = StrToPrase[i];
                        else
                            Kvp.Value = SAT.TypeOf.DefaultInitValue;

                        // An empty value is reported as Parser_E21C; this includes an empty
                        // DefaultInitValue once the given texts run out. A value that
                        // CreateMemoryBytesForConstant cannot encode is reported as Parser_E0F9,
                        // together with the element's text.
                        if (!string.IsNullOrEmpty(Kvp.Value))
                        {
                            // Each element's hex text is appended in index order, so the builder
                            // becomes the array's memory image, written below starting at offset 0
                            // of ZapisWynik.
                            if (CreateMemoryBytesForConstant(Kvp, out TmpStr, 0, arg, fSrcLineOffset))
                                InitInfoBuilder.Append(TmpStr);
                            else
                                return arg.Errors.ReportError(fSrcLineOffset, String.Format(Messages.Parser_E0F9, Kvp.Value, Kvp.TypeVal.PNazwa));
                        } else
                            return arg.Errors.ReportError(fSrcLineOffset, String.Format(Messages.Parser_E21C, SAT.TypeOf.PNazwa, kvp.Value));
                    }

                    int RBias;
                    // When SingleByteRep finds that the whole image is one repeated byte, it
                    // yields that byte in TmpStr and a byte count in RBias, and a fill instruction
                    // replaces the byte copy.
                    if (STUtils.SingleByteRep(InitInfoBuilder.ToString(), out TmpStr, out RBias))
                    {
                        VMInstruction Op = new VMInstruction();
                        int BmSize;
                        // FPAT4A takes a four-digit count and a pattern padded to four hex
                        // characters, so one fill can state up to 0xFFFF bytes. FPAT takes a
                        // two-digit count and stops at 0xFF.
                        if (arg.UseARM32modeModifications)
                        {
                            Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT4A");
                            BmSize = 0xFFFF;
                        }
                        else
                        {
                            Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT");
                            BmSize = 0xFF;
                        }
                        Op.InstrType = VMInstrType.itStandard;
                        Op.fSourceCodeInfo = arg.SourceInfo;
                        Op.fSrcLineOffset = fSrcLineOffset;
                        // A count above BmSize is split into several fills, each placed at an
                        // increasing ExtraBias. With FPAT and RBias 600, the chunks are 252, 252
                        // and 96 bytes at offsets 0, 252 and 504.
                        if (RBias > BmSize)
                        {
                            // BiasVal is the byte offset inside the target at which the current
                            // chunk starts; it begins at the target's first byte.
                            int BiasVal = 0;
                            while (RBias > 0)
                            {
                                // BmSize & ~3 clears the two low bits, so full chunks stay
                                // multiples of 4: 0xFF gives 252 and 0xFFFF gives 65532. The last
                                // chunk takes whatever remains.
                                int NbVal = RBias > BmSize ? BmSize & ~3 : RBias;
                                VMOperand NOp1 = new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard);
                                NOp1.ExtraBias = BiasVal;
                                Op.Operands.Add(NOp1);
                                // PadRight only lengthens a string, so on later passes the already
                                // padded pattern stays as it is. A two-character pattern such as
                                // 2A becomes 2A00 on the first pass.
                                if (arg.UseARM32modeModifications)
                                    TmpStr = TmpStr.PadRight(4, '0');
                                Op.Operands.Add(new VMOperand("#", TmpStr, null, VMInstrType.itImmediateValue));
                                Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(NbVal, (arg.UseARM32modeModifications) ? 4 : 2, true), null, VMInstrType.itImmediateValue));
                                StoreResult.AddInstr(Op);
                                // The offset and the remaining count move together, and a new
                                // instruction object is started because the previous one is
                                // already stored in StoreResult.
                                BiasVal += NbVal;
                                RBias -= NbVal;
                                Op = new VMInstruction();
                                if (arg.UseARM32modeModifications)
                                    Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT4A");
                                else
                                    Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT");
                                Op.InstrType = VMInstrType.itStandard;
                                Op.fSourceCodeInfo = arg.SourceInfo;
                                Op.fSrcLineOffset = fSrcLineOffset;
                            }
                        }
                        else
                        {
                            // A count that fits within BmSize is written as one fill starting at
                            // offset 0 of the target.
                            Op.Operands.Add(new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard));
                            if (arg.UseARM32modeModifications)
                                TmpStr = TmpStr.PadRight(4, '0');
                            Op.Operands.Add(new VMOperand("#", TmpStr, null, VMInstrType.itImmediateValue));
                            Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(RBias, (arg.UseARM32modeModifications) ? 4 : 2, true), null, VMInstrType.itImmediateValue));
                            StoreResult.AddInstr(Op);
                        }
                    }
                    else
                    {
                        // The image is not one repeated byte, so it is copied. The mode flags and
                        // the image length decide between one MCD2A, a run-by-run split, or a
                        // single MCD or MCD4A.
                        TmpStr = InitInfoBuilder.ToString();
                        VMInstruction Op = new VMInstruction();
                        // FPGA builds always emit one MCD2A with a four-digit byte count, whatever
                        // the length. The byte count is half the hex length. An odd hex length
                        // only raises the Parser_W07C warning, while more than 0xFFFF bytes is
                        // reported as Parser_E244.
                        if (arg.UseFPGAModifications)
                        {
                            Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD2A");
                            Op.InstrType = VMInstrType.itStandard;
                            Op.fSourceCodeInfo = arg.SourceInfo;
                            Op.fSrcLineOffset = fSrcLineOffset;
                            int StrLen = Math.DivRem(TmpStr.Length, 2, out int StrLenRem);
                            if (StrLenRem != 0)
                                arg.Errors.ReportWarning(fSrcLineOffset, string.Format(Messages.Parser_W07C, ZapisWynik.PNazwa));
                            if (StrLen > 0x00FFFF)
                                return arg.Errors.ReportError(fSrcLineOffset, string.Format(Messages.Parser_E244, ZapisWynik.PNazwa));
                            Op.Operands.Add(new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard));
                            Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(StrLen, 4, true), null, VMInstrType.itImmediateValue));
                            // The data is padded with FF to an even byte count after the count
                            // operand has been built, so the count keeps the unpadded value: a
                            // 5-byte image is announced as 5 bytes and sent as 6.
                            StrLenRem = StrLen % 2;
                            if (StrLenRem != 0)
                            {
                                InitInfoBuilder.Append('F', StrLenRem << 1);
                                TmpStr = InitInfoBuilder.ToString();
                            }
                            Op.Operands.Add(new VMOperand("#", TmpStr, null, VMInstrType.itImmediateValue));
                            StoreResult.AddInstr(Op);
                        }
                        else if (TmpStr.Length > 0x1FE)
                        {
                            // 0x1FE hex characters make 255 bytes, the most a two-digit count can
                            // state. Longer images are cut into runs by FindColerations, and
                            // ByteCounter holds the byte offset at which the next run is written.
                            int ByteCounter = 0;
                            Corelation[] StrCoRel = STLangHelper.FindColerations(TmpStr);
                            foreach (Corelation c in StrCoRel)
                            {
                                // A run made of one byte (two hex characters) repeated more than
                                // once becomes a fill of CorelRepeat bytes. Any other run is
                                // copied from its text.
                                if (c.CorelRepeat > 1 && c.CorelText.Length == 2)
                                {
                                    if (arg.UseARM32modeModifications)
                                        Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT4A");
                                    else
                                        Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT");
                                    Op.InstrType = VMInstrType.itStandard;
                                    Op.fSourceCodeInfo = arg.SourceInfo;
                                    Op.fSrcLineOffset = fSrcLineOffset;
                                    VMOperand NOp1 = new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard);
                                    // ExtraBias places each run at the running byte offset, so the
                                    // runs are written back to back in the order FindColerations
                                    // returns them.
                                    NOp1.ExtraBias = ByteCounter;
                                    Op.Operands.Add(NOp1);
                                    string c1 = c.CorelText;
                                    if (arg.UseARM32modeModifications)
                                        c1 = c1.PadRight(4, '0');
                                    Op.Operands.Add(new VMOperand("#", c1, null, VMInstrType.itImmediateValue));
                                    Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(c.CorelRepeat, (arg.UseARM32modeModifications) ? 4 : 2, true), null, VMInstrType.itImmediateValue));
                                    // The offset advances by the bytes each run writes: a fill
                                    // repeated 40 times moves it by 40, and a copy of 12 hex
                                    // characters moves it by 6.
                                    ByteCounter += c.CorelRepeat;
                                    StoreResult.AddInstr(Op);
                                    Op = new VMInstruction();
                                }
                                else
                                {
                                    if (arg.UseARM32modeModifications)
                                        Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD4A");
                                    else
                                        Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD");
                                    Op.InstrType = VMInstrType.itStandard;
                                    Op.fSourceCodeInfo = arg.SourceInfo;
                                    Op.fSrcLineOffset = fSrcLineOffset;
                                    VMOperand NOp1 = new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard);
                                    NOp1.ExtraBias = ByteCounter;
                                    Op.Operands.Add(NOp1);
                                    // The copy count is in bytes, half the hex length. It is
                                    // written with eight hex digits for MCD4A and two for MCD.
                                    Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(c.CorelText.Length >> 1, (arg.UseARM32modeModifications) ? 8 : 2, true), null, VMInstrType.itImmediateValue));
                                    string c1 = c.CorelText;
                                    if (arg.UseARM32modeModifications)
                                    {
                                        // In ARM32 mode, copied data is padded with FF bytes up to
                                        // a multiple of 4 bytes. For 6 bytes the remainder is 2,
                                        // so four F characters are added, giving 8 bytes, while
                                        // the count operand built earlier still says 6.
                                        int STrLen = Math.DivRem(c1.Length, 2, out int STrLenRem);
                                        if (STrLenRem != 0)
                                            arg.Errors.ReportWarning(fSrcLineOffset, string.Format(Messages.Parser_W07C, ZapisWynik.PNazwa));
                                        if (STrLen > 0x00FFFF)
                                            return arg.Errors.ReportError(fSrcLineOffset, string.Format(Messages.Parser_E244, ZapisWynik.PNazwa));
                                        STrLenRem = STrLen % 4;
                                        if (STrLenRem != 0)
                                            c1 += new string('F', (4 - STrLenRem) << 1);
                                    }
                                    Op.Operands.Add(new VMOperand("#", c1, null, VMInstrType.itImmediateValue));
                                    ByteCounter += c.CorelText.Length >> 1;
                                    StoreResult.AddInstr(Op);
                                    Op = new VMInstruction();
                                }
                            }
                        }
                        else
                        {
                            // Images of up to 255 bytes go out as one copy at offset 0, with the
                            // same ARM32 length checks and 4-byte padding as the split runs.
                            if (arg.UseARM32modeModifications)
                                Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD4A");
                            else
                                Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD");
                            Op.InstrType = VMInstrType.itStandard;
                            Op.fSourceCodeInfo = arg.SourceInfo;
                            Op.fSrcLineOffset = fSrcLineOffset;
                            Op.Operands.Add(new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard));
                            // Half the hex length is the byte count; it is taken from TmpStr
                            // before any ARM32 padding is added to the copied data.
                            Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(TmpStr.Length >> 1, (arg.UseARM32modeModifications) ? 8 : 2, true), null, VMInstrType.itImmediateValue));
                            string dt = TmpStr;
                            if (arg.UseARM32modeModifications)
                            {
                                int STrLen = Math.DivRem(dt.Length, 2, out int STrLenRem);
                                if (STrLenRem != 0)
                                    arg.Errors.ReportWarning(fSrcLineOffset, string.Format(Messages.Parser_W07C, ZapisWynik.PNazwa));
                                if (STrLen > 0x00FFFF)
                                    return arg.Errors.ReportError(fSrcLineOffset, string.Format(Messages.Parser_E244, ZapisWynik.PNazwa));
                                STrLenRem = STrLen % 4;
                                if (STrLenRem != 0)
                                    dt += new string('F', (4 - STrLenRem) << 1);
                            }
                            Op.Operands.Add(new VMOperand("#", dt, null, VMInstrType.itImmediateValue));
                            StoreResult.AddInstr(Op);
                        }
                    }
                    return true;
                }
                else if (kvp.TypeVal.TypeCat == STTypeCat.tcStringType)
                {
                    // INIT VAR'S BODY
                    STBIStringType SBIS = (STBIStringType)kvp.TypeVal;
                    // WSTRING is recognised by the type's name, ignoring case. It switches the
                    // encoding to UTF-16 and sets bit 16 of the header word.
                    bool ParamIsWideString = SBIS.Nazwa.Equals("WSTRING", StringComparison.InvariantCultureIgnoreCase);
                    VMInstruction Op = new VMInstruction();
                    Op.InstrType = VMInstrType.itStandard;
                    if (arg.UseARM32modeModifications)
                        Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD4A");
                    else
                        Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD");
                    // The first copy writes a 4-byte header at offset 0 of the target. The
                    // character data, when there is any, follows at offset 4.
                    VMOperand NOp1 = new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard);
                    Op.Operands.Add(NOp1);
                    // Unlike the other counts here, which pass true as the last argument of
                    // IntToHexEx, the header's count of 4 passes the negation of BigEndianOrder.
                    Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(4, (arg.UseARM32modeModifications) ? 8 : 2, !arg.BigEndianOrder), null, VMInstrType.itImmediateValue));
                    byte[] StringRepArray;
                    // Substring drops the first and last characters of the initializer text before
                    // encoding, so Value must be at least two characters long. Encoding.Default
                    // uses the system's ANSI code page for STRING.
                    if (ParamIsWideString)
                        StringRepArray = Encoding.Unicode.GetBytes(kvp.Value.Substring(1, kvp.Value.Length - 2));
                    else
                        StringRepArray = Encoding.Default.GetBytes(kvp.Value.Substring(1, kvp.Value.Length - 2));
                    // Encoded text longer than 255 bytes is rejected, with the variable's own
                    // source offset. For WSTRING this allows at most 127 two-byte characters.
                    if (StringRepArray.Length > 255)
                        return arg.Errors.ReportError(ZapisWynik.fSrcLineOffset, String.Format(Messages.Parser_E29A, ZapisWynik.PNazwa));
                    // Header word: the low byte holds the character count (for WSTRING, the byte
                    // count halved), the bits from 8 up hold SpaceSize, and bit 16 marks WSTRING.
                    // A 2-character WSTRING with SpaceSize 0x50 gives 2 | 0x5000 | 0x10000 =
                    // 0x15002.
                    int BuildSize = (ParamIsWideString) ? (StringRepArray.Length >> 1) : StringRepArray.Length;
                    BuildSize |= (SBIS.SpaceSize) << 8;
                    if (ParamIsWideString)
                        BuildSize |= 0x10000;
                    Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(BuildSize, 8, true), null, VMInstrType.itImmediateValue));
                    // END INIT VAR'S BODY
                    StoreResult.AddInstr(Op);
                    // An empty literal emits only the header. Otherwise the encoded bytes are
                    // turned into two uppercase hex digits each and written after the header.
                    if (StringRepArray.Length > 0)
                    {
                        // INIT VAR'S CONTENT
                        StringBuilder Hex = new StringBuilder();
                        foreach (byte b in StringRepArray)
                            Hex.AppendFormat("{0:X02}", b);
                        int RBias;
                        string TmpStr;
                        // The same fill-or-copy choice as for arrays, except that every offset
                        // starts at 4, so the header written just before is not overwritten.
                        if (STUtils.SingleByteRep(Hex.ToString(), out TmpStr, out RBias))
                        {
                            Op = new VMInstruction();
                            int BmSize;
                            if (arg.UseARM32modeModifications)
                            {
                                Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT4A");
                                BmSize = 0xFFFF;
                            }
                            else
                            {
                                Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT");
                                BmSize = 0xFF;
                            }
                            Op.InstrType = VMInstrType.itStandard;
                            Op.fSourceCodeInfo = arg.SourceInfo;
                            Op.fSrcLineOffset = fSrcLineOffset;
                            if (RBias > BmSize)
                            {
                                int BiasVal = 4;
                                while (RBias > 0)
                                {
                                    int NbVal = RBias > BmSize ? BmSize & ~3 : RBias;
                                    NOp1 = new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard);
                                    NOp1.ExtraBias = BiasVal;
                                    Op.Operands.Add(NOp1);
                                    if (arg.UseARM32modeModifications)
                                        TmpStr = TmpStr.PadRight(4, '0');
                                    Op.Operands.Add(new VMOperand("#", TmpStr, null, VMInstrType.itImmediateValue));
                                    Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(NbVal, (arg.UseARM32modeModifications) ? 4 : 2, true), null, VMInstrType.itImmediateValue));
                                    StoreResult.AddInstr(Op);
                                    BiasVal += NbVal;
                                    RBias -= NbVal;
                                    Op = new VMInstruction();
                                    if (arg.UseARM32modeModifications)
                                        Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT4A");
                                    else
                                        Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT");
                                    Op.InstrType = VMInstrType.itStandard;
                                    Op.fSourceCodeInfo = arg.SourceInfo;
                                    Op.fSrcLineOffset = fSrcLineOffset;
                                }
                            }
                            else
                            {
                                NOp1 = new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard);
                                NOp1.ExtraBias = 4;
                                Op.Operands.Add(NOp1);
                                if (arg.UseARM32modeModifications)
                                    TmpStr = TmpStr.PadRight(4, '0');
                                Op.Operands.Add(new VMOperand("#", TmpStr, null, VMInstrType.itImmediateValue));
                                Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(RBias, (arg.UseARM32modeModifications) ? 4 : 2, true), null, VMInstrType.itImmediateValue));
                            }
                        }
                        else
                        {
                            // A byte copy of the whole encoded text at offset 4. Its count is the
                            // byte array's length, and in ARM32 mode the data gets FF padding up
                            // to a multiple of 4 bytes.
                            Op = new VMInstruction();
                            Op.InstrType = VMInstrType.itStandard;
                            if (arg.UseARM32modeModifications)
                                Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD4A");
                            else
                                Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD");
                            NOp1 = new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard);
                            NOp1.ExtraBias = 4;
                            Op.Operands.Add(NOp1);
                            Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(StringRepArray.Length, (arg.UseARM32modeModifications) ? 8 : 2, true), null, VMInstrType.itImmediateValue));
                            TmpStr = Hex.ToString();
                            if (arg.UseARM32modeModifications)
                            {
                                int STrLen = Math.DivRem(TmpStr.Length, 2, out int STrLenRem);
                                if (STrLenRem != 0)
                                    arg.Errors.ReportWarning(fSrcLineOffset, string.Format(Messages.Parser_W07C, ZapisWynik.PNazwa));
                                if (STrLen > 0x00FFFF)
                                    return arg.Errors.ReportError(fSrcLineOffset, string.Format(Messages.Parser_E244, ZapisWynik.PNazwa));
                                STrLenRem = STrLen % 4;
                                if (STrLenRem != 0)
                                    TmpStr += new string('F', (4 - STrLenRem) << 1);
                            }
                            Op.Operands.Add(new VMOperand("#", TmpStr, null, VMInstrType.itImmediateValue));
                        }
                        // This stores the instruction built last in either branch above, whether
                        // that is the single fill or the copy.
                        StoreResult.AddInstr(Op);
                    }
                    //END INIT VAR'S CONTENT
                    return true;
                }
                else if (kvp.TypeVal.TypeCat == STTypeCat.tcFunctionBlock)
                {
                    // A function-block variable is initialized here only when HasBitSet finds the
                    // connect visibility bits in VarVisibility. Otherwise false is returned
                    // without any diagnostic.
                    if (!CPD_Objs.HasBitSet(ZapisWynik.VarVisibility, (STVisibility.vrCVConnect | STVisibility.vrLVConnect)))
                        return false;
                    // The shared ?GIP variable is searched for globally. When it is absent, it is
                    // created in the top-level namespace found for ZapisWynik, given connection
                    // visibility, and added to arg.ParsedVars alongside the parsed variables.
                    STNamespace GlobalRoot = arg.GlobalRoot.FindTopLevelNamespace(ZapisWynik.PNazwa);
                    STVariable BranchOperand = arg.GlobalRoot.QueryGlobalNameType("?GIP", out int BranchOperandNzp,
                        new STTypeCat[1]) as STVariable;
                    if (BranchOperand == null)
                    {
                        if (!CreateAddressingVariable(ref BranchOperand, GlobalRoot, arg, fSrcLineOffset))
                            return arg.Errors.ReportError(fSrcLineOffset, String.Format(Messages.Parser_E27D, MasterID.PNazwa));
                        BranchOperand.Nazwa = "?GIP";
                        BranchOperand.VarVisibility |= STVisibility.vrIsConnP | STVisibility.vrNetConnection;
                        arg.ParsedVars.Add(BranchOperand);
                    }

                    // This matches one pass of the array loop: ?GIP is loaded with the variable's
                    // offset, then CALBR runs the init code of kvp's type for that position.
                    VMInstruction Op = new VMInstruction();
                    Op.InstrType = VMInstrType.itDirective;
                    Op.InstrName = ".LOADOFF";
                    Op.fSrcLineOffset = fSrcLineOffset;
                    Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                    Op.Operands.Add(new VMOperand(BranchOperand.RNazwa(MasterID.PNazwa), null, BranchOperand, VMInstrType.itStandard));
                    Op.Operands.Add(new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard));
                    StoreResult.AddInstr(Op);

                    Op = new VMInstruction();
                    Op.InstrType = VMInstrType.itStandard;
                    Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "CALBR");
                    Op.fSrcLineOffset = fSrcLineOffset;
                    Op.fSourceCodeInfo = ZapisWynik.fSourceCodeInfo;
                    Op.Operands.Add(new VMOperand(BranchOperand.RNazwa(MasterID.PNazwa), null, BranchOperand, VMInstrType.itStandard));
                    Op.Operands.Add(new VMOperand(CreateInitCodeLabel(kvp.TypeVal.PNazwa), null, null, VMInstrType.itLabel));
                    StoreResult.AddInstr(Op);
                    return true;
                }
                else
                {
                    // For all other types, the initializer becomes one hex image. When
                    // CreateMemoryBytesForConstant fails, control falls through to the final
                    // return false, with no diagnostic issued here.
                    if (CreateMemoryBytesForConstant(kvp, out string TmpStr, 0, arg, fSrcLineOffset))
                    {
                        VMInstruction Op = new VMInstruction();
                        // Only structures try the fill shortcut. SingleByteRep's byte count is
                        // delivered into StrLenRem, and its repeated byte into NRepStr.
                        if (arg.GlobalRoot.GetCategoryType(kvp.TypeVal) == CategoryType.ctSTRUCTType && STUtils.SingleByteRep(TmpStr, out string NRepStr, out int StrLenRem))
                        {
                            int BmSize;
                            if (arg.UseARM32modeModifications)
                            {
                                Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT4A");
                                BmSize = 0xFFFF;
                            }
                            else
                            {
                                Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT");
                                BmSize = 0xFF;
                            }
                            Op.InstrType = VMInstrType.itStandard;
                            // These instructions take their source info from MasterID, whereas the
                            // array and string branches use arg.SourceInfo.
                            Op.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                            Op.fSrcLineOffset = fSrcLineOffset;
                            // Same chunking as the array fill: a count above BmSize is written in
                            // pieces of BmSize & ~3 bytes at increasing offsets, with the last
                            // piece taking the remainder.
                            if (StrLenRem > BmSize)
                            {
                                int RepBiasVal = 0;
                                while (StrLenRem > 0)
                                {
                                    int RepNbVal = StrLenRem > BmSize ? BmSize & ~3 : StrLenRem;
                                    VMOperand NOp1 = new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard);
                                    NOp1.ExtraBias = RepBiasVal;
                                    Op.Operands.Add(NOp1);
                                    if (arg.UseARM32modeModifications)
                                        NRepStr = NRepStr.PadRight(4, '0');
                                    Op.Operands.Add(new VMOperand("#", NRepStr, null, VMInstrType.itImmediateValue));
                                    Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(RepNbVal, (arg.UseARM32modeModifications) ? 4 : 2, true), null, VMInstrType.itImmediateValue));
                                    StoreResult.AddInstr(Op);
                                    RepBiasVal += RepNbVal;
                                    StrLenRem -= RepNbVal;
                                    Op = new VMInstruction();
                                    if (arg.UseARM32modeModifications)
                                        Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT4A");
                                    else
                                        Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT");
                                    Op.InstrType = VMInstrType.itStandard;
                                    Op.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                    Op.fSrcLineOffset = fSrcLineOffset;
                                }
                            }
                            else
                            {
                                if (arg.UseARM32modeModifications)
                                    NRepStr = NRepStr.PadRight(4, '0');
                                Op.Operands.Add(new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard));
                                Op.Operands.Add(new VMOperand("#", NRepStr, null, VMInstrType.itImmediateValue));
                                Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(StrLenRem, (arg.UseARM32modeModifications) ? 4 : 2, true), null, VMInstrType.itImmediateValue));
                                StoreResult.AddInstr(Op);
                            }
                        }
                        else
                        {
                            // Non-structure constants, and structures that are not one repeated
                            // byte, follow the same three-way copy choice as the array image.
                            if (arg.UseFPGAModifications)
                            {
                                Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD2A");
                                Op.InstrType = VMInstrType.itStandard;
                                Op.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                Op.fSrcLineOffset = fSrcLineOffset;
                                // The byte count is half the hex length. An odd length only warns,
                                // and more than 0xFFFF bytes stops with Parser_E244 before
                                // anything is stored.
                                int StrLen = Math.DivRem(TmpStr.Length, 2, out int StrLenRem1);
                                if (StrLenRem1 != 0)
                                    arg.Errors.ReportWarning(fSrcLineOffset, string.Format(Messages.Parser_W07C, ZapisWynik.PNazwa));
                                if (StrLen > 0x00FFFF)
                                    return arg.Errors.ReportError(fSrcLineOffset, string.Format(Messages.Parser_E244, ZapisWynik.PNazwa));
                                Op.Operands.Add(new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard));
                                Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(StrLen, 4, true), null, VMInstrType.itImmediateValue));
                                // Padding to an even byte count is added to TmpStr after the count
                                // operand has been built, so a 3-byte value is announced as 3
                                // bytes and sent as 4.
                                StrLenRem1 = StrLen % 2;
                                if (StrLenRem1 != 0)
                                    TmpStr += new string('F', StrLenRem1 << 1);
                                Op.Operands.Add(new VMOperand("#", TmpStr, null, VMInstrType.itImmediateValue));
                                StoreResult.AddInstr(Op);
                            }
                            else if (TmpStr.Length > 0x1FE)
                            {
                                // Longer than 255 bytes: the runs from FindColerations are written
                                // back to back, as fills for single repeated bytes and as copies
                                // for the rest, in the same way as for arrays.
                                int ByteCounter = 0;
                                Corelation[] StrCoRel = STLangHelper.FindColerations(TmpStr);
                                foreach (Corelation c in StrCoRel)
                                {
                                    if (c.CorelRepeat > 1 && c.CorelText.Length == 2)
                                    {
                                        if (arg.UseARM32modeModifications)
                                            Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT4A");
                                        else
                                            Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "FPAT");
                                        Op.InstrType = VMInstrType.itStandard;
                                        Op.fSourceCodeInfo = arg.SourceInfo;
                                        Op.fSrcLineOffset = fSrcLineOffset;
                                        VMOperand NOp1 = new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard);
                                        NOp1.ExtraBias = ByteCounter;
                                        Op.Operands.Add(NOp1);
                                        string c1 = arg.UseARM32modeModifications ? c.CorelText.PadRight(4, '0') : c.CorelText;
                                        Op.Operands.Add(new VMOperand("#", c1, null, VMInstrType.itImmediateValue));
                                        Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(c.CorelRepeat, (arg.UseARM32modeModifications) ? 4 : 2, true), null, VMInstrType.itImmediateValue));
                                        ByteCounter += c.CorelRepeat;
                                        StoreResult.AddInstr(Op);
                                        Op = new VMInstruction();
                                    }
                                    else
                                    {
                                        if (arg.UseARM32modeModifications)
                                            Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD4A");
                                        else
                                            Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD");
                                        Op.InstrType = VMInstrType.itStandard;
                                        Op.fSourceCodeInfo = arg.SourceInfo;
                                        Op.fSrcLineOffset = fSrcLineOffset;
                                        VMOperand NOp1 = new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard);
                                        NOp1.ExtraBias = ByteCounter;
                                        Op.Operands.Add(NOp1);
                                        Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(c.CorelText.Length >> 1, (arg.UseARM32modeModifications) ? 8 : 2, true), null, VMInstrType.itImmediateValue));
                                        string c1 = c.CorelText;
                                        if (arg.UseARM32modeModifications)
                                        {
                                            int STrLen = Math.DivRem(c1.Length, 2, out int STrLenRem);
                                            if (STrLenRem != 0)
                                                arg.Errors.ReportWarning(fSrcLineOffset, string.Format(Messages.Parser_W07C, ZapisWynik.PNazwa));
                                            if (STrLen > 0x00FFFF)
                                                return arg.Errors.ReportError(fSrcLineOffset, string.Format(Messages.Parser_E244, ZapisWynik.PNazwa));
                                            STrLenRem = STrLen % 4;
                                            if (STrLenRem != 0)
                                                c1 += new string('F', (4 - STrLenRem) << 1);
                                        }
                                        Op.Operands.Add(new VMOperand("#", c1, null, VMInstrType.itImmediateValue));
                                        ByteCounter += c.CorelText.Length >> 1;
                                        StoreResult.AddInstr(Op);
                                        Op = new VMInstruction();
                                    }

                                }
                            }
                            else
                            {
                                // Up to 255 bytes: one copy at offset 0. In ARM32 mode a 2-byte
                                // value gets FFFF appended and is sent as 4 bytes, while its count
                                // stays 2.
                                if (arg.UseARM32modeModifications)
                                    Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD4A");
                                else
                                    Op.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MCD");
                                Op.InstrType = VMInstrType.itStandard;
                                Op.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                Op.fSrcLineOffset = fSrcLineOffset;
                                Op.Operands.Add(new VMOperand(ZapisWynik.RNazwa(MasterID.PNazwa), null, ZapisWynik, VMInstrType.itStandard));
                                Op.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(TmpStr.Length >> 1, (arg.UseARM32modeModifications) ? 8 : 2, true), null, VMInstrType.itImmediateValue));
                                if (arg.UseARM32modeModifications)
                                {
                                    int STrLen = Math.DivRem(TmpStr.Length, 2, out int STrLenRem);
                                    if (STrLenRem != 0)
                                        arg.Errors.ReportWarning(fSrcLineOffset, string.Format(Messages.Parser_W07C, ZapisWynik.PNazwa));
                                    if (STrLen > 0x00FFFF)
                                        return arg.Errors.ReportError(fSrcLineOffset, string.Format(Messages.Parser_E244, ZapisWynik.PNazwa));
                                    STrLenRem = STrLen % 4;
                                    if (STrLenRem != 0)
                                        TmpStr += new string('F', (4 - STrLenRem) << 1);
                                }
                                Op.Operands.Add(new VMOperand("#", TmpStr, null, VMInstrType.itImmediateValue));
                                StoreResult.AddInstr(Op);
                            }
                        }
                        // Success for every fill or copy path of a constant.
                        return true;
                    }
                }
            }
            else
                return arg.Errors.ReportError(fSrcLineOffset, Messages.Parser_E0FA);
            // Reached only when CreateMemoryBytesForConstant fails for an initializer that is not
            // an array, string or function block.
            return false;
        }
        #endregion
    }
    #endregion
}
