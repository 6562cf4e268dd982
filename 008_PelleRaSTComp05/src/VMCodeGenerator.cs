/*
 * Lays out memory for a structured-text program compiled to a VM. Global variables get absolute
 * addresses in DataAlloc, and functions, function blocks and programs get the sizes of their local
 * frames. Global initialization code is gathered into GlobalCodeInstr, and each variable operand
 * in it is rewritten to a hex address. The patching step reads the fMemLocale values that
 * AllocateGlobalVars assigns, so session variables need their addresses before
 * InitializeGlobalVariables runs. Allocation helpers report 0 when a POU is sized, 1 when it is
 * blocked by an unsized function or function block queued in Unresolved, and any other value for a
 * hard error.
 */
using System;
using System.Collections.Generic;
using PelleRa.SADlg;
using System.Text;

namespace PelleRa.STComp05
{
    public partial class VMCodeGenerator
    {
        #region fields
        /// <summary>
        /// Bit in VMCodeGenFlags. When it is set, ComputeSpaceForGlobalPOUs sets the same bit in
        /// each program's Flags and sizes the program with AllocateProgramVarsWithDiscr instead of
        /// the shared LocMap.
        /// </summary>
        public const int vmcgDiscrGlobalShadowVars = 0b001;

        [Obsolete]
        public const int vmcgEnumerateHWFBx = 0b010;
        
        public const int vmcgEnableVarOverlayMap = 0b0100;

        public ListLabel Etykiety; 

        /// <summary>
        /// Map of the global data area. AllocateGlobalVars first reserves fixed-address variables
        /// and reserved I/O regions here, then takes free spots from it for session variables.
        /// </summary>
        public VMMemoryAllocator DataAlloc; 

        public VMMemoryAllocator CodeAlloc; 

        public VMMemoryBlock CodeBlock; 

        /// <summary>
        /// Receives the global initialization sequence built by InitializeGlobalVariables, with
        /// operand addresses already rewritten to hex values.
        /// </summary>
        public VMInstrList GlobalCodeInstr; 

        /// <summary>
        /// Bitmask of vmcg* bits, set through SetFlags and tested with CPD_Objs.HasBitSet.
        /// </summary>
        public int VMCodeGenFlags;

        #endregion fields

        #region Constructors
        public VMCodeGenerator()
        {
            Etykiety = new ListLabel();
            DataAlloc = new VMMemoryAllocator();
            CodeAlloc = new VMMemoryAllocator();
            CodeBlock = new VMMemoryBlock();
            GlobalCodeInstr = new VMInstrList();
        }

        public VMCodeGenerator(int VMCFlags) : this()
        {
            // SetFlags is virtual, so a derived override runs here, after this() but before the
            // derived constructor's own body.
            SetFlags(VMCFlags);
        }
        #endregion constructors

        #region methods
        public virtual void SetFlags(int VMCFlags)
        {
            VMCodeGenFlags = VMCFlags;
        }

        /// <summary>
        /// Gives each global variable an address in DataAlloc in two passes over the same list.
        /// Returns true when both passes finish. On the first hard error it stops, returns the
        /// result of ReportError and leaves later variables unplaced.
        /// </summary>
        public bool AllocateGlobalVars(STParser.ParserArguments arg)
        {
            List<STVariable> vars; 
            STVariable vsti, vp;
            int addr, align;
            bool retBool = false;

            IdentRoot global = arg.GlobalRoot;

            vars = global.GetTreeVars();
            // First pass: variables with the global-visibility bit must already carry a fixed
            // location. They are reserved before any automatic placement so that the second pass
            // cannot hand out their bytes.
            foreach (STVariable sti in vars)
                if (sti.TypeCat == STTypeCat.tcVariable)
                {
                    vsti = sti;
                    if ((vsti.VarVisibility & STVarVisibility.vvGlbVar) != 0)
                    {
                        // A global-visibility variable without a location cannot be placed
                        // automatically, so this is a hard error.
                        if (vsti.fMemLocale == null)
                        {
                            retBool = arg.Errors.ReportError(vsti.fSrcLineOffset, String.Format(Messages.Generator_E001, vsti.PNazwa));
                            goto L1;
                        }
                        else
                        {
                            // An overlap with earlier reservations is only a warning. The area is
                            // still reserved, with false as the last argument, the same as for I/O
                            // regions.
                            if (!DataAlloc.IsNotAllocatedArea(vsti.fMemLocale.OffsetVaue, vsti.fAllocSize))
                                arg.Errors.ReportWarning(vsti.fSrcLineOffset,
                                    string.Format(Messages.Generator_W003, vsti.PNazwa, STUtils.IntToHex(vsti.fMemLocale.OffsetVaue, (int)arg.CompilerWidth), vsti.fAllocSize));
                            DataAlloc.AllocAtAdress(vsti.fMemLocale.OffsetVaue, vsti.fAllocSize, false);
                        }
                    }
                }
            // A reserved region's size is highAddress minus lowAddress: low 0x100 and high 0x140
            // reserve 0x40 bytes starting at 0x100.
            if (arg.ReservedRegions != null)
                foreach(IOReservedRegion ior in arg.ReservedRegions)
                    DataAlloc.AllocAtAdress(ior.lowAddress, ior.highAddress - ior.lowAddress, false);
            // Second pass: session variables that have no location yet are placed by the
            // allocator.
            foreach (STVariable sti in vars)
                if (sti.TypeCat == STTypeCat.tcVariable)
                {
                    vp = sti;
                    if (((vp.VarVisibility & STVarVisibility.vvSessionVar) != 0) && (vp.fMemLocale == null))
                    {
                        // A zero size on the variable falls back to its type's size. The warning
                        // is skipped for variables whose type is a function block.
                        if (vp.fAllocSize == 0)
                        {
                            if (vp.VarType.TypeCat != STTypeCat.tcFunctionBlock)
                                arg.Errors.ReportWarning(vp.fSrcLineOffset, string.Format(Messages.Generator_W004, vp.PNazwa));
                            // The type size is written back into the variable, so later code reads
                            // it from fAllocSize.
                            vp.fAllocSize = vp.VarType.fAllocSize;
                        }
                        // A size that is still zero after the fallback means the variable cannot
                        // be placed.
                        if (vp.fAllocSize == 0)
                        {
                            retBool = arg.Errors.ReportError(vp.fSrcLineOffset, String.Format(Messages.Generator_E002, vp.PNazwa));
                            goto L1;
                        }
                        // Alignment defaults to the variable's own size. Function-block, program
                        // and user-function types use 8; array, struct and string types use 4. A
                        // 12-byte variable of another category keeps align 12, triggers W07E and
                        // is still passed on with that alignment.
                        if (arg.AlignGlobalVarsToMultItSize)
                        {
                            align = vp.fAllocSize;
                            if (CPD_Objs.HasRequiedType(vp.VarType.TypeCat, STTypeCat.tcFunctionBlock, STTypeCat.tcProgram, STTypeCat.tcUserFunction))
                                align = 8;
                            else if (CPD_Objs.HasRequiedType(vp.VarType.TypeCat, STTypeCat.tcArrayType, STTypeCat.tcStructType, STTypeCat.tcStringType))
                                align = 4;

                            if (align != 1 && align != 2 && align != 4 && align != 8)
                                arg.Errors.ReportWarning(vp.fSrcLineOffset, string.Format(Messages.Parser_W07E, vp.PNazwa, align));

                            // GetMinAddrWithReqSize returns the chosen address through addr. False
                            // means the data area has no fitting space, which is a hard error.
                            if (!DataAlloc.GetMinAddrWithReqSize(vp.fAllocSize, out addr, align))
                            {
                                retBool = arg.Errors.ReportError(vp.fSrcLineOffset, string.Format(Messages.Generator_E003, vp.PNazwa));
                                goto L1;
                            }
                        }
                        else
                        {
                            if (!DataAlloc.GetMinAddrWithReqSize(vp.fAllocSize, out addr))
                            {
                                retBool = arg.Errors.ReportError(vp.fSrcLineOffset, String.Format(Messages.Generator_E003, vp.PNazwa));
                                goto L1;
                            }
                        }

                        // Failure to reserve the address just found is only a warning, and the
                        // variable still receives addr.
                        if (!DataAlloc.AllocAtAdress(addr, vp.fAllocSize, true))
                            arg.Errors.ReportWarning(vp.fSrcLineOffset, Messages.Generator_E004);
                        // A null OffsetRelTo marks the address as absolute, which
                        // Sub_InitCodeGlobalVariableFixVarOffset requires before it will patch an
                        // operand.
                        vp.fMemLocale = new STVarLocale();
                        vp.fMemLocale.OffsetRelTo = null;
                        vp.fMemLocale.OffsetVaue = addr;
                    }
                }
            retBool = true;

            L1:
            return retBool;
        }

        /// <summary>
        /// Appends global init code to GlobalCodeInstr. Ordinary globals are emitted in list order.
        /// Retain-session variables are held back and emitted afterwards inside a block guarded by
        /// the retain control words. The decision variable and the status word result are not
        /// initialized here, and variables with either no-init I/O bit are skipped. Returns false
        /// as soon as one variable's code cannot be emitted.
        /// </summary>
        public bool InitializeGlobalVariables(STParser.ParserArguments arg)
        {
            bool retBool;
            List<STVariable> initRetainVars;
            VMInstruction vi;
            string nLab;

            initRetainVars = new List<STVariable>();
            foreach (STVariable sti in arg.GlobalRoot.GetGlobalVarList())
                 if (CPD_Objs.HasBitSet(sti.VarVisibility, STVarVisibility.vvRetainSess))
                    initRetainVars.Add(sti);
                else if ((sti != null) && 
                         (sti != arg.RetainCtrl.DecisionVariable) && (sti != arg.RetainCtrl.StatusWordResult) && 
                         !CPD_Objs.HasBitSet(sti.VarVisibility, 
                                             STVarVisibility.vvNoInitUnlinkedIOVar | STVarVisibility.vvNoInitLinkedIOVar))
                    if (!Sub_InitCodeGlobalVariable(sti, arg))
                    {
                        retBool = false;
                        goto End;
                    }
            // The guard is emitted only when at least one retain variable exists, so globals
            // without retain data produce no status-word instructions.
            if (initRetainVars.Count > 0)
            {
                vi = new VMInstruction();
                vi.InstrName = STParser.MakeNamespaceIdent(STParser.fDefNamespace, "GET_STATUS_WORD1");
                vi.InstrType = VMInstrType.itStandard;
                // Each operand carries the variable's name, its absolute address as hex sized by
                // CompilerWidth, and the variable itself, so the retain control variables need
                // fMemLocale set before this runs.
                vi.Operands.Add(new VMOperand(arg.RetainCtrl.StatusWordResult.PNazwa, 
                                STUtils.IntToHexEx(arg.RetainCtrl.StatusWordResult.fMemLocale.OffsetVaue, (int)arg.CompilerWidth, true),
                                arg.RetainCtrl.StatusWordResult, VMInstrType.itStandard));
                GlobalCodeInstr.AddInstr(vi);

                // sequence: SWR = SWR AND SMW
                vi = new VMInstruction();
                vi.InstrName = STParser.MakeNamespaceIdent(STParser.fDefNamespace, "AND");
                vi.InstrType = VMInstrType.itStandard;
                // StatusWordResult appears twice, first as the destination and then as the first
                // source, matching the sequence noted above.
                vi.Operands.Add(new VMOperand(arg.RetainCtrl.StatusWordResult.PNazwa, 
                                STUtils.IntToHexEx(arg.RetainCtrl.StatusWordResult.fMemLocale.OffsetVaue, (int)arg.CompilerWidth, true),
                                arg.RetainCtrl.StatusWordResult, VMInstrType.itStandard));
                vi.Operands.Add(new VMOperand(arg.RetainCtrl.StatusWordResult.PNazwa, 
                                STUtils.IntToHexEx(arg.RetainCtrl.StatusWordResult.fMemLocale.OffsetVaue, (int)arg.CompilerWidth, true),
                                arg.RetainCtrl.StatusWordResult, VMInstrType.itStandard));
                vi.Operands.Add(new VMOperand(arg.RetainCtrl.StatusMaskWord.PNazwa, 
                                STUtils.IntToHexEx(arg.RetainCtrl.StatusMaskWord.fMemLocale.OffsetVaue, (int)arg.CompilerWidth, true),
                                arg.RetainCtrl.StatusMaskWord, VMInstrType.itStandard));
                GlobalCodeInstr.AddInstr(vi);

                // sequence: DV = SWR == SMW
                vi = new VMInstruction();
                vi.InstrName = STParser.MakeNamespaceIdent(STParser.fDefNamespace, "EQ");
                vi.InstrType = VMInstrType.itStandard;
                vi.Operands.Add(new VMOperand(arg.RetainCtrl.DecisionVariable.PNazwa,
                                 STUtils.IntToHexEx(arg.RetainCtrl.DecisionVariable.fMemLocale.OffsetVaue, (int)arg.CompilerWidth, true),
                                 arg.RetainCtrl.DecisionVariable, VMInstrType.itStandard));
                vi.Operands.Add(new VMOperand(arg.RetainCtrl.StatusWordResult.PNazwa, 
                                STUtils.IntToHexEx(arg.RetainCtrl.StatusWordResult.fMemLocale.OffsetVaue, (int)arg.CompilerWidth, true),
                                arg.RetainCtrl.StatusWordResult, VMInstrType.itStandard));
                vi.Operands.Add(new VMOperand(arg.RetainCtrl.StatusMaskWord.PNazwa, 
                                STUtils.IntToHexEx(arg.RetainCtrl.StatusMaskWord.fMemLocale.OffsetVaue, (int)arg.CompilerWidth, true),
                                arg.RetainCtrl.StatusMaskWord, VMInstrType.itStandard));
                GlobalCodeInstr.AddInstr(vi);

                vi = new VMInstruction();
                // JZ comes from the VM system namespace, unlike the standard instructions above.
                // It takes DecisionVariable and the label, so the retain initializations emitted
                // between it and the label depend on DecisionVariable.
                vi.InstrName = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "JZ");
                vi.InstrType = VMInstrType.itStandard;
                // The label name is built by GetUniqId from this prefix. The same string serves as
                // the JZ target and as the closing label instruction.
                nLab = STUtils.GetUniqId(":SKIP_RETAIN_LABEL");
                vi.Operands.Add(new VMOperand(arg.RetainCtrl.DecisionVariable.PNazwa,
                                 STUtils.IntToHexEx(arg.RetainCtrl.DecisionVariable.fMemLocale.OffsetVaue, (int)arg.CompilerWidth, true),
                                 arg.RetainCtrl.DecisionVariable, VMInstrType.itStandard));
                vi.Operands.Add(new VMOperand(nLab, null, null, VMInstrType.itLabel));
                GlobalCodeInstr.AddInstr(vi);
                
                // Retain variables are emitted here in the order they were collected, after all
                // ordinary globals.
                foreach (STVariable sti in initRetainVars)
                    if (!Sub_InitCodeGlobalVariable(sti, arg))
                    {
                        retBool = false;
                        goto End;
                    }

                // This label instruction closes the guarded block. Its InstrName is the same
                // string that was passed to JZ.
                vi = new VMInstruction();
                vi.InstrName = nLab;
                vi.InstrType = VMInstrType.itLabel;
                GlobalCodeInstr.AddInstr(vi);
            }
            retBool = true;

            End:
            return retBool;
        }

        /// <summary>
        /// Copies one variable's init code into GlobalCodeInstr, leaving out comment instructions,
        /// and rewrites variable operands to absolute addresses. A null or empty fInitCode only
        /// produces a warning at location -1 and counts as success.
        /// </summary>
        private bool Sub_InitCodeGlobalVariable(STVariable sti, STParser.ParserArguments arg)
        {
            if (sti.fInitCode != null && sti.fInitCode.Count > 0)
            {
                for (int i = 0; i < sti.fInitCode.InstrLst.Count; i++)
                {
                    VMInstruction ins = sti.fInitCode.InstrLst[i];
                    if (ins.InstrType != VMInstrType.itComment)
                    {
                        GlobalCodeInstr.AddInstr(ins);
                        // A directive is added first and then expanded in place by
                        // UnfoldDirective, which receives pos by reference. Every instruction from
                        // the directive's index through the returned pos is patched: if a
                        // directive found at index 10 leaves pos at 12, indices 10, 11 and 12 are
                        // patched.
                        if (ins.InstrType == VMInstrType.itDirective)
                        {
                            int pos = GlobalCodeInstr.InstrLst.IndexOf(ins);
                            int initpos = pos;
                            // The namespace used for unfolding is looked up from the variable's
                            // own name.
                            STNamespace nspace = arg.GlobalRoot.FindTopLevelNamespace(sti.PNazwa);
                            if (!UnfoldDirective(arg, nspace, GlobalCodeInstr, ref pos, ins))
                                return false;
                            while (initpos <= pos)
                            {
                                //wyszukiwanie zmiennej w skompilowanym kodzie
                                if (!Sub_InitCodeGlobalVariableFixVarOffset(arg, GlobalCodeInstr.InstrLst[initpos]))
                                    return false;
                                initpos++;
                            }
                        }
                        else
                            if (!Sub_InitCodeGlobalVariableFixVarOffset(arg, ins))
                            return false;
                    }
                }
            }
            else
                arg.Errors.ReportWarning(-1, String.Format(Messages.Generator_W005, sti.PNazwa));
            return true;
        }

        /// <summary>
        /// Rewrites the OperCode of each itOperand operand of one instruction. The variable comes
        /// from RelIdent, or from a global lookup by OperName when RelIdent is not an STVariable.
        /// Operands of other types, such as labels, are left untouched. Returns false on the first
        /// operand that cannot be resolved or addressed.
        /// </summary>
        private static bool Sub_InitCodeGlobalVariableFixVarOffset(STParser.ParserArguments arg, VMInstruction vi)
        {
            STVariable par;
            bool retBool;
            int errorCode;

            foreach (VMOperand vo in vi.Operands)
                if (vo.OperType == VMInstrType.itOperand)
                {
                    par = vo.RelIdent as STVariable;
                    if (par == null)
                        par = arg.GlobalRoot.QueryGlobalNameType(vo.OperName, out errorCode, STTypeCat.tcVariable) as STVariable;

                    if (par == null)
                    {
                        retBool = arg.Errors.ReportError(-1, string.Format(Messages.Generator_E005, vo.OperName));
                        goto Exit;
                    }

                    // Only session variables with an absolute location and a nonzero size can be
                    // addressed this way; anything else is a hard error.
                    if ((!CPD_Objs.HasBitSet(par.VarVisibility, (int)STVarVisibility.vvSessionVar))
                                            || (par.fMemLocale.OffsetRelTo != null) 
                                            || (par.fAllocSize == 0))
                    {
                        retBool = arg.Errors.ReportError(-1, string.Format(Messages.Generator_E006, par.PNazwa));
                        goto Exit;
                    }
                    // The address is the variable's offset plus ExtraBias: offset 0x200 with
                    // ExtraBias 4 becomes the hex text of 0x204, sized by CompilerWidth.
                    vo.OperCode = STUtils.IntToHexEx(par.fMemLocale.OffsetVaue + vo.ExtraBias, (int)arg.CompilerWidth, true);
                }
            return true;

            Exit:
            return retBool;
        }

        /// <summary>
        /// Sizes local frames in three stages: user functions, then function blocks, then programs.
        /// A function or function block that gets result 1 is retried after the other POUs of its
        /// stage are sized. Each stage must leave Unresolved empty before the next begins. Returns
        /// the ReportError result on the first failure and true otherwise.
        /// </summary>
        public bool ComputeSpaceForGlobalPOUs(STParser.ParserArguments arg)
        {
            IdentRoot global = arg.GlobalRoot;
            LocationList Errors = arg.Errors;

            List<STIdentifier> Unresolved = new List<STIdentifier>();
            uint maxMantissa;
            // On 32-bit targets the local area limit is read from configuration, with
            // Max32bM_LocalAreaData as the default. Other widths use 0x10000.
            if (arg.CompilerWidth == STParser.ParserArguments.PointerWidth.pw32bit)
                maxMantissa = (uint)ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.STComp05.Max32bM_LocalAreaData", (int)Max32bM_LocalAreaData);
            else
                maxMantissa = 0x10000;
            // One allocator is reused for every POU, and CleanInstance resets it before each
            // allocation.
            VMMemoryAllocator LocMap = new VMMemoryAllocator(maxMantissa);

            int rescode;
            foreach (STFunction usf in global.GetTreeUserFunctions())
                if (usf.TypeCat == STTypeCat.tcUserFunction)
                {
                    STFunction node = usf;
                    if (node == null)
                        return Errors.ReportError(usf.fSrcLineOffset, String.Format(Messages.Generator_E007, usf.PNazwa));
                     
                    LocMap.CleanInstance();

                    // Result 0 means the function is sized. Result 1 means it is blocked, with the
                    // dependency and the function queued in Unresolved. Any other value is fatal.
                    switch (AllocateLocalVars(node, arg, LocMap, Unresolved, arg.AlignLocalVarsToMultItSize))
                    {
                        case 1:
                            break;
                        case 0:
                            // A function sized now may already have been queued by an earlier
                            // function that depends on it, so it is dropped from Unresolved.
                            int ix = Unresolved.IndexOf(node);
                            if (ix != -1)
                                Unresolved.RemoveAt(ix);
                            break;
                        default:
                            return Errors.ReportError(node.fSrcLineOffset, String.Format(Messages.Generator_E008, node.PNazwa));
                    }
                }


            // find functions with functions blocks 
            int i = 0;
            // Retry loop: a success removes the entry and restarts from index 0, because the newly
            // sized function may unblock entries before it. A blocked entry is skipped. The loop
            // ends after a full pass with no success.
            while (i < Unresolved.Count)
            {
                STIdentifier sti = Unresolved[i];
                // At this stage only user functions may be pending; any other queued identifier is
                // reported as an error here.
                if (sti.TypeCat != STTypeCat.tcUserFunction)
                    return Errors.ReportError(sti.fSrcLineOffset, String.Format(Messages.Generator_E009, sti.PNazwa));

                LocMap.CleanInstance();
                switch (rescode = AllocateLocalVars(sti, arg, LocMap, Unresolved, arg.AlignLocalVarsToMultItSize))
                {
                    case 0:
                        Unresolved.RemoveAt(i);
                        i = 0;
                        break;
                    case 1:
                        i++;
                        break;
                    default:
                        return Errors.ReportError(sti.fSrcLineOffset, String.Format(Messages.Generator_E00A, sti.PNazwa, rescode));
                }
            }

            // Entries left after a pass with no progress could not be sized, for example two
            // functions each waiting for the other's size. All their names are listed in one
            // error.
            if (Unresolved.Count > 0)
            {
                StringBuilder sb = new StringBuilder(Messages.Generator_E00B);
                i = 0;
                while (i < Unresolved.Count)
                {
                    sb.Append(Unresolved[i].PNazwa);
                    i++;
                    if (i < Unresolved.Count)
                        sb.Append(", ");
                }
    
                return Errors.ReportError(-1, sb.ToString());    
            }    

            // Unresolved is emptied between stages, so entries from one stage do not carry into
            // the next.
            Unresolved.Clear();
    
            foreach (STFunctionBlock fbi in global.GetTreeFunBlocks())
                if (fbi.TypeCat == STTypeCat.tcFunctionBlock)
                {
                    STFunctionBlock node = fbi;
                    if (node == null)
                        return Errors.ReportError(fbi.fSrcLineOffset, String.Format(Messages.Generator_E00C, fbi.PNazwa));

                    LocMap.CleanInstance();
                    int res;
                    bool alignLoc;
                    // Hardware-parameter blocks are laid out with the block's NamedVariablesAlign
                    // as MasterMult and with alignment forced on.
                    if (CPD_Objs.HasBitSet(node.fbFunBlkParams, (int)STVarVisibility.vvHWParam))
                    {
                        // With the index bit set, a UID member is inserted at index 0 of Members.
                        // It is BYTE when NamedVariablesAlign is 1 and WORD otherwise, and a
                        // missing base type is an error.
                        if (CPD_Objs.HasBitSet(node.fbFunBlkParams, (int)STVarVisibility.vvEnHWIndex))
                        {
                            STVariable sv = new STVariable();
                            sv.Nazwa = "UID";
                            sv.VarTypeAsString = node.hwParam.NamedVariablesAlign == 1 ? "BYTE" : "WORD";
                            sv.VarType = global.QueryGlobalNameType(sv.VarTypeAsString, out rescode, STTypeCat.tcBuildInType) as STAbstractType;

                            if (sv.VarType == null)
                                return Errors.ReportStandardError(node.fSrcLineOffset, STStandardErrors.FBP_RReqBasicTypeNotDefined, sv.VarTypeAsString);
                            sv.VarTypeAsString = sv.VarType.PNazwa;
                            sv.fAllocSize = sv.VarType.fAllocSize;
                            sv.fSourceCodeInfo = node.fSourceCodeInfo;
                            sv.fSrcLineOffset = node.fSrcLineOffset;
                            node.Members.Insert(0, sv);
                        }
                        res = AllocateLocalVarsEx(node, arg, LocMap, Unresolved, true, node.hwParam.NamedVariablesAlign);
                    }
                    else
                    {
                        // Packing is unaligned when fbFunBlkParams has every bit of 7 set or has
                        // the 256 bit set. Otherwise the argument's local alignment setting
                        // applies.
                        if (CPD_Objs.HasAllBitSet(node.fbFunBlkParams, 7) || CPD_Objs.HasAllBitSet(node.fbFunBlkParams, 256))
                            alignLoc = false;
                        else
                            alignLoc = arg.AlignLocalVarsToMultItSize;
                        res = AllocateLocalVars(node, arg, LocMap, Unresolved, alignLoc);
                    }

                    switch (res)
                    {
                        case 1:
                            break;
                        case 0:
                            int ix = Unresolved.IndexOf(node);
                            if (ix != -1)
                                Unresolved.RemoveAt(ix);
                            // A hardware block's size is rounded up to NamedVariablesAlign, then
                            // ExtraAllocBytes is added and the result rounded again, then it is
                            // raised to a nonzero WholeSizeAllocBytes. With size 13, align 4,
                            // extra 2 and whole size 32, the size goes 13 to 16, to 18, to 20, to
                            // 32. A rounded size above the whole size gives W013, and the larger
                            // size is kept.
                            if (CPD_Objs.HasBitSet(node.fbFunBlkParams, (int)STVarVisibility.vvHWParam))
                            {
                                int rem, res2;
                                res2 = Math.DivRem(node.fAllocSize, node.hwParam.NamedVariablesAlign, out rem);
                                if (rem != 0)
                                {
                                    res2++;
                                    node.fAllocSize = res2 * node.hwParam.NamedVariablesAlign;
                                }
                                node.fAllocSize += node.hwParam.ExtraAllocBytes;
                                res2 = Math.DivRem(node.fAllocSize, node.hwParam.NamedVariablesAlign, out rem);
                                if (rem != 0)
                                {
                                    res2++;
                                    node.fAllocSize = res2 * node.hwParam.NamedVariablesAlign;
                                }
                                if (node.hwParam.WholeSizeAllocBytes != 0)
                                {
                                    if (node.fAllocSize > node.hwParam.WholeSizeAllocBytes)
                                        arg.Errors.ReportWarning(node.fSrcLineOffset, string.Format(Messages.Generator_W013, node.PNazwa, node.fAllocSize, node.hwParam.WholeSizeAllocBytes));
                                    node.fAllocSize = Math.Max(node.fAllocSize, node.hwParam.WholeSizeAllocBytes);
                                }
                            }
                            break;
                        default:
                            return Errors.ReportError(fbi.fSrcLineOffset, string.Format(Messages.Generator_E00D, node.PNazwa));
                    }
                }

            // 3. Local variables for function blocks

            i = 0;
            // Same retry scheme as for functions, but only function blocks may remain here. The
            // hardware size rounding is repeated for each block sized on retry.
            while (i < Unresolved.Count)
            {
                STIdentifier sti = Unresolved[i];
                if (sti.TypeCat != STTypeCat.tcFunctionBlock)
                    return Errors.ReportError(sti.fSrcLineOffset, String.Format(Messages.Generator_E00E, sti.PNazwa));

                STFunctionBlock node = sti as STFunctionBlock;

                LocMap.CleanInstance();
                int res;
                bool alignLoc;

                if (CPD_Objs.HasBitSet(node.fbFunBlkParams, (int)STVarVisibility.vvHWParam))
                    res = AllocateLocalVarsEx(node, arg, LocMap, Unresolved, true, node.hwParam.NamedVariablesAlign);
                else
                {
                    if (CPD_Objs.HasAllBitSet(node.fbFunBlkParams, 7) || CPD_Objs.HasAllBitSet(node.fbFunBlkParams, 256))
                        alignLoc = false;
                    else
                        alignLoc = arg.AlignLocalVarsToMultItSize;
                    res = AllocateLocalVars(node, arg, LocMap, Unresolved, alignLoc);
                }

                switch (res)
                {
                    case 0:
                        Unresolved.RemoveAt(i);
                        i = 0;
                        if (CPD_Objs.HasBitSet(node.fbFunBlkParams, (int)STVarVisibility.vvHWParam))
                        {
                            int rem, res2;
                            res2 = Math.DivRem(node.fAllocSize, node.hwParam.NamedVariablesAlign, out rem);
                            if (rem != 0)
                            {
                                res2++;
                                node.fAllocSize = res2 * node.hwParam.NamedVariablesAlign;
                            }
                            node.fAllocSize += node.hwParam.ExtraAllocBytes;
                            res2 = Math.DivRem(node.fAllocSize, node.hwParam.NamedVariablesAlign, out rem);
                            if (rem != 0)
                            {
                                res2++;
                                node.fAllocSize = res2 * node.hwParam.NamedVariablesAlign;
                            }
                            if (node.hwParam.WholeSizeAllocBytes != 0)
                            {
                                if (node.fAllocSize > node.hwParam.WholeSizeAllocBytes)
                                    arg.Errors.ReportWarning(node.fSrcLineOffset, string.Format(Messages.Generator_W013, node.PNazwa, node.fAllocSize, node.hwParam.WholeSizeAllocBytes));
                                node.fAllocSize = Math.Max(node.fAllocSize, node.hwParam.WholeSizeAllocBytes);
                            }
                        }
                        break;
                    case 1:
                        i++;
                        break;
                    default:
                        return Errors.ReportError(sti.fSrcLineOffset, string.Format(Messages.Generator_E00F, sti.PNazwa, res));
                }
            }
            if (Unresolved.Count > 0)
            {
                StringBuilder sb = new StringBuilder(Messages.Generator_E010);
                i = 0;
                while (i < Unresolved.Count)
                {
                    sb.Append(Unresolved[i].PNazwa);
                    i++;
                    if (i < Unresolved.Count)
                        sb.Append(", ");
                }
                return Errors.ReportError(-1, sb.ToString());
            }

            Unresolved.Clear();
            
            // Programs are sized once each, without retry. Any function or function block that is
            // still unsized makes the program fail.
            foreach (STProgram pri in global.GetTreePrograms())
                if (pri.TypeCat == STTypeCat.tcProgram)
                {
                    STProgram node = pri;
                    if (node == null)
                        return Errors.ReportError(pri.fSrcLineOffset, string.Format(Messages.Generator_E011, pri.PNazwa));

                    int res;
                    // With vmcgDiscrGlobalShadowVars set, the program is flagged and sized by
                    // AllocateProgramVarsWithDiscr, which takes no LocMap.
                    if (CPD_Objs.HasBitSet(VMCodeGenFlags, vmcgDiscrGlobalShadowVars))
                    {
                        CPD_Objs.SetBitSet(ref node.Flags, true, vmcgDiscrGlobalShadowVars);
                        res = AllocateProgramVarsWithDiscr(node, arg, Unresolved, arg.AlignLocalVarsToMultItSize);
                    }
                    else
                    {
                        LocMap.CleanInstance();
                        res = AllocateLocalVars(node, arg, LocMap, Unresolved, arg.AlignLocalVarsToMultItSize);
                    }

                    // Here result 1 is not retried; it is reported together with the names still
                    // in Unresolved.
                    switch (res)
                    {
                        case 0:
                            break;
                        case 1:
                            StringBuilder sb = new StringBuilder();
                            sb.AppendFormat(Messages.Generator_E012, node.PNazwa);
                            if (Unresolved.Count > 0)
                            {
                                i = 0;
                                while (i < Unresolved.Count)
                                {
                                    sb.Append(Unresolved[i].PNazwa);
                                    i++;
                                    if (i < Unresolved.Count)
                                        sb.Append(", ");
                                }
                            }
                            sb.Append("\".");
                            return Errors.ReportError(node.fSrcLineOffset, sb.ToString());
                        default:
                            return Errors.ReportError(node.fSrcLineOffset, string.Format(Messages.Generator_E013, node.PNazwa));
                    }
                }

            return true;
        }


        /// <summary>
        /// Forwards to AllocateLocalVarsEx with MasterMult -1, the value this file uses for every
        /// POU that is not a hardware block.
        /// </summary>
        public int AllocateLocalVars(STIdentifier Parent, STParser.ParserArguments arg, VMMemoryAllocator LocMap, List<STIdentifier> Unresolved, bool L_AlignLocalVarsToMultItSize)
        {
            return AllocateLocalVarsEx(Parent, arg, LocMap, Unresolved, L_AlignLocalVarsToMultItSize, -1);
        }

        /// <summary>
        /// Lays out Parent's local variables using an overlay map. Variables from
        /// GetOptMemberVarOrder each get their own space. Then, on each overlay level, the largest
        /// variable is placed and all others on that level share its offset. Returns 2 if Parent
        /// cannot supply an overlay map, 0 on success, or the nonzero code from a helper, where 1
        /// means Parent waits for an unsized dependency.
        /// </summary>
        public int AllocateLocalVarsEx2(STIdentifier Parent, STParser.ParserArguments arg, VMMemoryAllocator LocMap, List<STIdentifier> Unresolved, bool L_AlignLocalVarsToMultItSize, int MasterMult)
        {
            STIOptimizeAbility ab1 = Parent as STIOptimizeAbility;
            if (ab1 == null)
            {
                arg.Errors.ReportError(-1, string.Format("Identifier {0} has not ability to optimize", Parent.PNazwa));
                return 2;
            }
                
            IdentRoot global = arg.GlobalRoot;
            LocationList Errors = arg.Errors;
            int Len = 0;
            List<STVariable> SessionIns = new List<STVariable>();

            List<STVariable> retListVar;
            int alres;
            // Each variable is placed by AllocateLocalVariablePhyAllocate, and Len is passed by
            // reference so the running length carries across calls. The out list retListVar holds
            // the variables that are still to be overlaid.
            foreach (STVariable vars in Parent.GetOptMemberVarOrder(out retListVar))
            {
                if ((alres = AllocateLocalVariablePhyAllocate(Parent, LocMap, Unresolved, L_AlignLocalVarsToMultItSize, MasterMult, Errors, ref Len, SessionIns, vars)) != 0)
                {
                    return alres;
                }
            }
            VarOvrMappingNode<VarOvrMappingStub> om = ab1.GetOptOverlayMap();

            // Levels are visited from 1 upward until retListVar is empty.
            int actLevel = 1;
            while (retListVar.Count > 0)
            {
                List<STVariable> vars_at_level = new List<STVariable>();
                om.GetVariablesAtLevel(actLevel, vars_at_level, 0);
                STVariable stmaxv;
                int rescode;

                // Only the largest variable on a level gets its own space. With a 4-byte and a
                // 2-byte variable on one level, the 4-byte one is allocated, say at offset 8, and
                // the 2-byte one also gets offset 8.
                if ((rescode = GetMaxSizeVariable(vars_at_level, Unresolved, Errors, Parent, SessionIns, out stmaxv)) != 0)
                {
                    return rescode;
                }
                if ((rescode = AllocateLocalVariablePhyAllocate(Parent, LocMap, Unresolved, L_AlignLocalVarsToMultItSize, MasterMult, Errors, ref Len, SessionIns, stmaxv)) != 0)
                {
                    return rescode;
                }

                retListVar.Remove(stmaxv);
                vars_at_level.Remove(stmaxv);


                foreach (STVariable v in vars_at_level)
                {
                    // Sharing variables get a location relative to Parent at the same offset. They
                    // are added to SessionIns, so a later blocked result clears them too.
                    v.fMemLocale = new STVarLocale();
                    v.fMemLocale.OffsetRelTo = Parent;
                    v.fMemLocale.OffsetVaue = stmaxv.fMemLocale.OffsetVaue;
                    SessionIns.Add(v);
                    retListVar.Remove(v);
                }
                actLevel++;
            }

            // A zero preset size is replaced by the laid-out size. When aligned, that is the span
            // from the lowest to the highest allocated address (min 0 and max 11 give 12);
            // otherwise it is Len.
            if (Parent.fAllocSize == 0)
            {
                if (L_AlignLocalVarsToMultItSize)
                {
                    Parent.fAllocSize = LocMap.GetMaxAllocAdress() - LocMap.GetMinAllocAdress() + 1;
                } 
                else
                {
                    Parent.fAllocSize = Len;
                }
            }
            else if (Parent.TypeCat == STTypeCat.tcStructType)
            {
                // A struct with a preset size keeps the larger of the preset and computed sizes,
                // with W009 when the two differ.
                int maxMantSize;
                if (L_AlignLocalVarsToMultItSize)
                {
                    maxMantSize = LocMap.GetMaxAllocAdress() - LocMap.GetMinAllocAdress() + 1;
                }
                else
                {
                    maxMantSize = Math.Max(Parent.fAllocSize, Len);
                }
                if (maxMantSize != Parent.fAllocSize)
                    Errors.ReportWarning(Parent.fSrcLineOffset, String.Format(Messages.Generator_W009, Parent.fAllocSize, maxMantSize, Parent.PNazwa));
                Parent.fAllocSize = Math.Max(Parent.fAllocSize, maxMantSize);
            }
            else
            {
                // For any other Parent with a preset size, W009 is reported with the preset size
                // and Len, and the larger of the two is kept.
                Errors.ReportWarning(Parent.fSrcLineOffset, String.Format(Messages.Generator_W009, Parent.fAllocSize, Len, Parent.PNazwa));
                Parent.fAllocSize = Math.Max(Parent.fAllocSize, Len);
            }
            

            return 0;
        }

        /// <summary>
        /// Fills in missing sizes for the variables on one overlay level and returns the largest
        /// through stmaxv. On ties the first variable in the list wins. An empty list leaves stmaxv
        /// null and returns 0.
        /// </summary>
        private int GetMaxSizeVariable(List<STVariable> vars_at_level, List<STIdentifier> Unresolved, LocationList Errors, STIdentifier Parent, List<STVariable> SessionIns, out STVariable stmaxv)
        {
            stmaxv = null;

            foreach (STVariable v in vars_at_level)
            {
                // Only unplaced variables with size zero are filled in. Function-typed variables
                // take the size of the first user function; all others take the size of their
                // type.
                if ((v.fMemLocale == null) && (v.fAllocSize == 0))
                {
                    if ((v.VarType.TypeCat != STTypeCat.tcFunctionBlock) && (v.VarType.TypeCat != STTypeCat.tcUserFunction))
                        Errors.ReportWarning(v.fSrcLineOffset, string.Format(Messages.Generator_W006, v.PNazwa, v.VarTypeAsString));
                    if (v.VarType.TypeCat == STTypeCat.tcUserFunction)
                    {
                        v.fAllocSize = ((STFunNames)v.VarType).ReturnFirstUserFunction().fAllocSize;
                    }
                    else
                        v.fAllocSize = v.VarType.fAllocSize;

                    if (v.fAllocSize == 0)
                    {
                        // An unsized function or function block is a dependency. Both it and
                        // Parent are queued once in Unresolved, locations recorded in SessionIns
                        // are cleared, and 1 is returned so that ComputeSpaceForGlobalPOUs retries
                        // Parent later.
                        if ((v.VarType.TypeCat == STTypeCat.tcFunctionBlock) || (v.VarType.TypeCat == STTypeCat.tcUserFunction))
                        {
                            if (Unresolved.IndexOf(v.VarType) == -1)
                                Unresolved.Add(v.VarType);
                            if (Unresolved.IndexOf(Parent) == -1)
                                Unresolved.Add(Parent);
                            foreach (STVariable stvar in SessionIns)
                                stvar.fMemLocale = null;
                            return 1;
                        }
                        // Any other type that still has size zero is a hard error, returned as 2.
                        Errors.ReportError(v.fSrcLineOffset, string.Format(Messages.Generator_E014, v.PNazwa, v.VarTypeAsString));
                        return 2;
                    }
                }
            }
            foreach (STVariable v in vars_at_level)
            {
                if (stmaxv == null)
                    stmaxv = v;
                else if (stmaxv.fAllocSize < v.fAllocSize)
                    stmaxv = v;
            }
            return 0;
        }
        #endregion methods
    }
}
