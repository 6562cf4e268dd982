/*
 * Turns the generator's instruction list into placed VM code and sizes data areas. ChcekVMICalls
 * fills in the code of each standard instruction that has no usable hex code, taking it from a
 * matching built-in function or system procedure. ComputeLabels then writes instruction and
 * operand codes into CodeBlock at addresses reserved in CodeAlloc and patches label references,
 * while AllocateSpaceForTasks and AllocateLogicalTypes size task programs and struct types through
 * DataAlloc and a local VMMemoryAllocator. ComputeLabels writes each standard instruction's
 * InstrCode as it stands, so those codes must already be set, as ChcekVMICalls does.
 * ChcekVMICalls, AllocateSpaceForTasks and ComputeLabels end by returning !HasErrors on the shared
 * arg.Errors list, so errors left by an earlier stage also make them fail.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PelleRa.SADlg;
using System.IO;
namespace PelleRa.STComp05
{
#pragma warning disable 1591
    public partial class VMCodeGenerator
    {
        /// <summary>
        /// Check instructions, try to match with predefined instructions, VMOperand instances may become modified if necessary
        /// </summary>
        public bool ChcekVMICalls(STParser.ParserArguments arg, VMInstrList GCI)
        {
            IdentRoot gr = arg.GlobalRoot;
            // Errors from every stage collect in this one list; an early return hands back
            // whatever ReportError returns, and the normal exit checks the whole list.
            LocationList errors = arg.Errors;
            Int32 val16;
            STIdentifier func;
            Int32 Index;
            STFunction res;
            String totStr;
            STAbstractType RetType;
            int j;
            STAbstractType[] ArgTypes;
            VMOperand voper;
            STVariable varDecl;
            StringBuilder strBuild;
            Int32 indxex;
            STFunNames fn;
            STVMSysProc sp;
            Int32 k;
            bool cm;
            // Only itStandard instructions are examined; labels, directives, comments and the rest
            // pass through unchanged.
            foreach (VMInstruction instr in GCI.InstrLst)
            {
                if (instr.InstrType != VMInstrType.itStandard)
                {
                    continue;
                }
                // An instruction is resolved again when it has no InstrExec, no code, or a code
                // that does not parse as a 16-bit hex number; one with InstrExec and a code such
                // as "1A2B" is left as it is.
                bool codeNeedsFixing = false;
                if (instr.InstrExec == null)
                {
                    codeNeedsFixing = true;
                }
                else
                {
                    if (string.IsNullOrEmpty(instr.InstrCode))
                    {
                        codeNeedsFixing = true;
                    }
                    else
                    {
                        try
                        {
                            // Base-16 Int16 parsing takes up to four hex digits, so "1A2B" gives
                            // 6699 and "FFFF" gives -1, while "12345" overflows and "XY" fails to
                            // parse; each failure leaves Int32.MaxValue, which no Int16 can equal,
                            // as the marker tested below.
                            val16 = Convert.ToInt16(instr.InstrCode, 16);
                        }
                        catch (ArgumentException)
                        {
                            val16 = Int32.MaxValue;
                        }
                        catch (OverflowException)
                        {
                            val16 = Int32.MaxValue;
                        }
                        catch (FormatException)
                        {
                            val16 = Int32.MaxValue;
                        }
                        if (val16 == Int32.MaxValue)
                        {
                            codeNeedsFixing = true;
                        }
                    }
                }
                if (codeNeedsFixing)
                {
                    // Index comes back from the global lookup and is used only in the not-found
                    // message.
                    func = arg.GlobalRoot.QueryGlobalNameType(instr.InstrName, out Index);
                    if (func == null)
                    {
                        return errors.ReportError(-1, String.Format(Messages.Generator_E02E,instr.InstrName,Index));
                    }
                    else if ((func.TypeCat == STTypeCat.tcBuildInFunction) || ((func.TypeCat == STTypeCat.tcUserFunction)))
                    {
                        // Operand 0 carries the result and operands 1..n the arguments, so
                        // ArgTypes has one slot fewer than Operands; for operands (r, a, b)
                        // RetType is r's type and ArgTypes holds the types of a and b.
                        RetType = null;
                        ArgTypes = new STAbstractType[instr.Operands.Count - 1];
                        for (j = 0; j < instr.Operands.Count; j++)
                        {
                            voper = instr.Operands[j];
                            // Only a standard operand bound to an STVariable contributes a type;
                            // labels, immediates and other operand kinds leave null, which
                            // MatchFunction receives as an unknown type and the message below
                            // prints as ANY.
                            switch(voper.OperType){
                            case VMInstrType.itStandard:
                                varDecl = voper.RelIdent as STVariable;
                            	// A standard operand whose RelIdent is not a variable stops the
                            	// whole check, with the operand's dumped data in the message.
                            	if (varDecl == null)
    	                            return errors.ReportError(-1, String.Format(Messages.Generator_E02D,voper.DumpData()));
	                            
    	                        if (j == 0)
        	                        RetType = varDecl.VarType;
            	                else
                	                ArgTypes[j - 1] = varDecl.VarType;
                                break;
                            default:
                                if (j == 0)
    	                            RetType = null;
        	                    else
            	                    ArgTypes[j - 1] = null;
                                break;
                            }
                        }
                        // MatchFunction looks for the function named InstrName whose signature
                        // fits RetType and ArgTypes; on failure totStr carries its own
                        // explanation, which is reported after the signature message.
                        if (false == this.MatchFunction(arg, out res, out totStr, instr.InstrName, RetType, ArgTypes))
                        {
                            // Builds the failing signature after the message prefix: an
                            // instruction ADD with ArgTypes {T, null} and RetType T yields ADD(T,
                            // ANY):T;". where T is that type's PNazwa.
                            strBuild = new StringBuilder(Messages.Generator_E02F);
                            strBuild.Append(instr.InstrName);
                            strBuild.Append("(");
                            for (indxex = 0; indxex < ArgTypes.Length; indxex++)
                            {
                                if (ArgTypes[indxex] == null)
                                {
                                    strBuild.Append("ANY");
                                }
                                else
                                {
                                    strBuild.Append(ArgTypes[indxex].PNazwa);
                                }

                                // The separator goes after every argument but the last, so no
                                // trailing comma appears; with no arguments the list is just ().
                                if (indxex < ArgTypes.Length - 1)
                                {
                                    strBuild.Append(", ");
                                }
                            }
                            strBuild.Append("):");
                            if(RetType == null){
                                strBuild.Append("ANY");
                            }else{
                                strBuild.Append(RetType.PNazwa);
                            }
                            strBuild.Append(";\".");
                            // Two errors are reported, the signature first and MatchFunction's
                            // text second, and the method returns ReportError's result for the
                            // second.
                            errors.ReportError(instr.fSrcLineOffset, strBuild.ToString());
                            return errors.ReportError(instr.fSrcLineOffset, totStr);
                        }
                        // InstrExec is set before the category test, so a matched user function
                        // stays linked even though the next check rejects the instruction.
                        instr.InstrExec = res;
                        // Only built-in functions have a fixed VM code to copy; a match in any
                        // other category is an error at this point.
                        if (res.TypeCat != STTypeCat.tcBuildInFunction)
                        {
                            return errors.ReportError(instr.fSrcLineOffset, String.Format(Messages.Generator_E030, res.PNazwa));
                        }
                        instr.InstrCode = (res as STBuildInFunc).BuildInVMCode;
                        // A '*' in the built-in code stands for the argument count: every '*'
                        // becomes the hex digit STUtils.HexChar gives for Operands.Count - 1, so a
                        // result plus two arguments inserts the digit for 2.
                        if (instr.InstrCode.IndexOf('*') >= 0)
                        {
                            instr.InstrCode = instr.InstrCode.Replace('*', STUtils.HexChar(instr.Operands.Count - 1));
                        }
                    }
                    else if (func.TypeCat == STTypeCat.tcSysProc)
                    {
                        // System procedures are overload sets. fn.Members is scanned in order, and
                        // the first STVMSysProc whose parameter count equals the operand count and
                        // whose parameters all accept their operands is chosen. Unlike functions,
                        // operand 0 is matched against parameter 0 here, with no separate return
                        // slot.
                        fn = func as STFunNames;
                        sp = null;
                        k = 0;
                        cm = false;
                        // The loop stops on the first full match; if every member fails, or there
                        // are no members, cm stays false and the instruction is rejected below.
                        while (!cm && k < fn.Members.Count)
                        {
                            sp = fn.Members[k] as STVMSysProc;
                            if (sp.GetParametersCount() == instr.Operands.Count)
                            {
                                cm = true;//Probably we have matching parameters
                                // Each parameter's VarVisibility flags select one rule, tested in
                                // the order below, so a parameter with several flags is judged
                                // only by the first rule that applies; the loop stops as soon as
                                // one operand fails.
                                for (j = 0; (cm) && (j < sp.GetParametersCount()); j++)
                                {
                                    varDecl = sp.GetParameter(j);
                                    voper = instr.Operands[j];
                                    if ((varDecl.VarVisibility & (int)STVarFlags.STVarVisibility.ImmAnySize) != 0)
                                    {
                                        // An any-size immediate parameter takes an immediate of
                                        // any length and nothing else.
                                        cm = voper.OperType == VMInstrType.itImmediateValue;
                                    }
                                    else if ((varDecl.VarVisibility & (int)STVarFlags.STVarVisibility.ImmSized) != 0)
                                    {
                                        // A sized immediate needs exactly two hex digits per byte
                                        // of the parameter type; fAllocSize 2 requires a
                                        // four-character OperCode such as "00FF".
                                        cm = (voper.OperType == VMInstrType.itImmediateValue) && (voper.OperCode.Length == varDecl.VarType.fAllocSize * 2);
                                    }
                                    else if ((varDecl.VarVisibility & ((int)STVarFlags.STVarVisibility.GcLabel | (int)STVarFlags.STVarVisibility.RcLabel)) != 0)
                                    {
                                        // gclabel and rclabel parameters take a label or an immediate address,
                                        // never a plain variable.
                                        cm = (voper.OperType == VMInstrType.itLabel) || (voper.OperType == VMInstrType.itImmediateValue);
                                    }
                                    else if ((varDecl.VarVisibility & ((int)STVarFlags.STVarVisibility.GdLabel | (int)STVarFlags.STVarVisibility.RdLabel)) != 0)
                                    {
                                        // These parameters accept an immediate of pointer width or
                                        // a variable of matching size; a label operand, or any
                                        // other kind, never matches.
                                        if (voper.OperType == VMInstrType.itImmediateValue)
                                        {
                                            // Since * binds tighter than >>, the expression is (4
                                            // * width) >> 2, which is the numeric value of
                                            // CompilerWidth itself, used as the required count of
                                            // hex digits.
                                            cm = (voper.OperCode.Length == (4 * (int)arg.CompilerWidth >> 2));// In hex digits
                                        }
                                        else if (voper.OperType == VMInstrType.itStandard)
                                        {
                                            // A parameter without a type leaves cm at its previous
                                            // value, true, so any variable operand is accepted for
                                            // it.
                                            if (varDecl.VarType != null)
                                            {
                                                STVariable stv = voper.RelIdent as STVariable;
                                                // Two string types match whatever their lengths; for
                                                // other types the variable's own fAllocSize must
                                                // equal the size of the parameter's type.
                                                if (varDecl.VarType.TypeCat == STTypeCat.tcStringType && stv.VarType.TypeCat == STTypeCat.tcStringType)
                                                {
                                                    cm = true;
                                                }
                                                else
                                                {
                                                    cm = (varDecl.VarType.fAllocSize == stv.fAllocSize);
                                                }

                                            }
                                        }
                                        else
                                        {
                                            cm = false;
                                        }
                                    }
                                    else
                                    {//Also we allow for 4bytes wide variables passed
                                        //No decoration, only at runtime we'll know whether it was pointer or value
                                        if (voper.OperType == VMInstrType.itImmediateValue)
                                        {
                                            // A parameter with no flag takes an immediate of
                                            // exactly four hex digits, i.e. two bytes, or a
                                            // variable the same size as the parameter type; labels
                                            // fail.
                                            cm = voper.OperCode.Length == 4;//In hex digits
                                        }
                                        else if (voper.OperType == VMInstrType.itStandard)
                                        {
                                            if (varDecl.VarType != null)
                                            {
                                                STVariable stv = voper.RelIdent as STVariable;
                                                cm = (varDecl.VarType.fAllocSize == stv.fAllocSize);
                                            }
                                        }
                                        else
                                        {
                                            cm = false;
                                        }
                                    }
                                }
                            }
                            // k advances even after a match, but sp still holds the member that
                            // matched, so the code below uses that overload.
                            k++;
                        }
                        if (cm)
                        {
                            //Directly assign code, let the merger do detailed checking - whether such a sequence exists already
                            bool madeChange = true;
                            // The matched overload becomes InstrExec whether or not the
                            // instruction's code is replaced.
                            instr.InstrExec = sp;
                            // An instruction that already carries a different non-empty code keeps
                            // it when that code starts with "07"; any other differing code is
                            // replaced after a warning naming both codes. An empty or identical
                            // code is simply overwritten.
                            if (instr.InstrCode != null && instr.InstrCode.Length > 0 && !instr.InstrCode.Equals(sp.BuildInVMCode))
                            {
                                //Do not divert too much from user's intention
                                if (instr.InstrCode.StartsWith("07"))
                                {
                                    madeChange = false;
                                }
                                else
                                {
                                    errors.ReportWarning(-1, String.Format(Messages.Generator_W011, instr.InstrCode, sp.BuildInVMCode));
                                }
                            }
                            if (madeChange)
                            {
                                instr.InstrCode = sp.BuildInVMCode;
                            }
                        }
                        else
                        {
                            //Maybe some type errors, break
                            return arg.Errors.ReportError(instr.fSrcLineOffset, String.Format(Messages.Generator_E048, instr.InstrName));
                        }
                    }
                    else if (func is STFunction)
                    {
                        // Any other kind of identifier ends the check. An STFunction or
                        // STVMSysProc whose category was not handled above gets its own message,
                        // and anything else is named by its runtime type.
                        return errors.ReportError(-1, Messages.Generator_E031);
                    }
                    else if (func is STVMSysProc)
                    {
                        return errors.ReportError(-1, Messages.Generator_E032);
                    }
                    else
                    {
                        return errors.ReportError(-1, String.Format(Messages.Generator_E033, func.GetType().ToString()));
                    }
                }
            }
            // Reached only when no instruction caused an early return; the result still reflects
            // errors left in arg.Errors by earlier stages.
            return (!errors.HasErrors());
        }//ChcekVMICalls

        /// <summary>
        /// Returns true when the instruction is flagged: either its name is empty (with a warning)
        /// or its InstrType is not among the types its name prefix allows; false means the type
        /// fits. For example, ":L1" typed itLabel returns false, while ":L1" typed itStandard
        /// returns true.
        /// </summary>
        public static bool AssertValidInstructionType(VMInstruction wmi, STParser.ParserArguments arg)
        {
            // Checking if instructions follow formatting guidelines
            List<VMInstrType> checkedList = new List<VMInstrType>();

            // Location pointers and source data may have no name and go on to the prefix tests;
            // any other type with an empty name is flagged at once with a warning.
            if ((wmi.InstrType != VMInstrType.itLocationPtr) && (wmi.InstrType != VMInstrType.itSourceData) && String.IsNullOrEmpty(wmi.InstrName))
            {
                arg.Errors.ReportWarning(-1, Messages.Generator_W012);
                return true;
            }



            // The first four prefixes are tested on the raw name, so leading blanks hide them;
            // only the comment markers are looked for after Trim.
            if (wmi.InstrName.StartsWith("#"))
            {
                checkedList.Add(VMInstrType.itImmediateValue);
            }
            else if (wmi.InstrName.StartsWith("."))
            {
                checkedList.Add(VMInstrType.itDirective);
            }
            else if (wmi.InstrName.StartsWith(":"))
            {
                checkedList.Add(VMInstrType.itLabel);
            }
            else if (wmi.InstrName.StartsWith(";!!!!"))
            {
                checkedList.Add(VMInstrType.itSourceData);
            }
            else
            {
                String str = wmi.InstrName.Trim();
                // A name opening with { or (* may be either a comment or a location pointer. A
                // name that is blank after trimming adds no type, so it is always flagged.
                if (str.StartsWith("{") || str.StartsWith("(*"))
                {
                    checkedList.Add(VMInstrType.itComment);
                    checkedList.Add(VMInstrType.itLocationPtr);
                }
                else if (str.Length > 0)
                {
                    checkedList.Add(VMInstrType.itStandard);
                }
            }
            // OK becomes true when InstrType equals any allowed type, and the method returns its
            // negation.
            Boolean OK = false;
            foreach (VMInstrType iType in checkedList)
            {
                OK |= (wmi.InstrType == iType);
            }

            return !OK;
        }// AssertValidInstructionType

        /// <summary>
        /// Gives every program instance called by each task a data address and sums the program
        /// sizes into the task. A task calling programs of 16 and 24 bytes ends with fAllocSize 40,
        /// and each call's variable gets its program's size and a locale relative to the task.
        /// </summary>
        public bool AllocateSpaceForTasks(RootElementIndex index, STParser.ParserArguments arg)
        {
            LocationList errors = arg.Errors;
            foreach (STTask task in index.tskIndex)
            {
                // A null entry in the task index stops allocation at once and is reported with the
                // text null.
                if (task == null)
                { return errors.ReportError(-1, String.Format(PelleRa.STComp05.Messages.Generator_E034, "null")); }
                // The task size is rebuilt from zero and accumulated from its programs below.
                task.fAllocSize = 0;
                for (int i = 0; i < task.CallPrgData.Count; i++)
                {
                    STVariable varDecl = task.CallPrgData[i];
                    // Each CallPrgData entry is read as a variable whose type is the called
                    // program.
                    STProgram prg = varDecl.VarType as STProgram;

                    int foundAddress;

                    // Programs flagged AbsoluteMemoryLocation take no space from DataAlloc; their
                    // locale offset is 0, and only their size is counted.
                    if (CPD_Objs.HasBitSet(prg.Flags, (Int32)STProgram.STPrgFlags.AbsoluteMemoryLocation))
                    {
                        //Disabled alloc
                        foundAddress = 0;
                        task.fAllocSize += prg.fAllocSize;
                        varDecl.fAllocSize = prg.fAllocSize;
                    }
                    else
                    {
                        // With AlignLocalVarsToMultItSize set, the lowest free address is sought
                        // through the overload that takes an extra argument of 8; in either case,
                        // a miss means no room is left and the task stage fails.
                        if (arg.AlignLocalVarsToMultItSize)
                        {
                            if (!DataAlloc.GetMinAddrWithReqSize(prg.fAllocSize, out foundAddress, 8))
                            {//Out of memory
                                return errors.ReportError(-1, String.Format(PelleRa.STComp05.Messages.Generator_E035, prg.PNazwa));
                            }
                        }
                        else
                        {
                            if (!DataAlloc.GetMinAddrWithReqSize(prg.fAllocSize, out foundAddress))
                            {//Out of memory
                                return errors.ReportError(-1, String.Format(PelleRa.STComp05.Messages.Generator_E035, prg.PNazwa));
                            }
                        }

                        // The found address is then reserved; a failure here is only a warning,
                        // since the search above already found room of that size.
                        if (!DataAlloc.AllocAtAdress(foundAddress, prg.fAllocSize, true))
                        {
                            //Should not fail, becouse of condition verified before assignment is made above
                            errors.ReportWarning(-1, Messages.Generator_E004);
                        }
                        task.fAllocSize += prg.fAllocSize;
                        varDecl.fAllocSize = prg.fAllocSize;
                    }
                    // The locale records the offset relative to the task and a symbolic name of
                    // the form ?TSK<task>.?PRG<program>, built from the two Nazwa values.
                    STVarLocale saddr = new STVarLocale();
                    saddr.OffsetRelTo = task;
                    saddr.OffsetVaue = foundAddress;
                    saddr.CodeDeclare = String.Format("?TSK{0}.?PRG{1}", task.Nazwa, prg.Nazwa);
                    varDecl.fMemLocale = saddr;
                    // The first called program's locale also serves as the task's own locale.
                    if (i == 0)
                    {
                        task.fMemLocale = saddr;//Offset of POU for VMSysProc - specifying what's the <current> task while executing program
                    }
                }//for
            }//foreach - STTask                
            return !errors.HasErrors();
        }// AllocateSpaceForTasks

        /// <summary>
        /// Sizes all struct types in the global tree, each in a freshly cleaned local allocator;
        /// the allocator's limit is read from configuration for 32-bit targets and is 65536
        /// otherwise.
        /// </summary>
        public bool AllocateLogicalTypes(STParser.ParserArguments arg)
        {
            List<STIdentifier> allocSizesList = new List<STIdentifier>();
            List<STStructType> structTypesList = arg.GlobalRoot.GetTreeStructs();
			uint maxMemSize;
			if(arg.CompilerWidth == STParser.ParserArguments.PointerWidth.pw32bit){
                maxMemSize = (UInt32)ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.STComp05.Max32bM_LocalAreaData", (Int32)Max32bM_LocalAreaData);
            }else{
                maxMemSize = 65536;//16-bit
            }
            VMMemoryAllocator localMemoryAlloc = new VMMemoryAllocator(maxMemSize);
            foreach (STStructType structType in structTypesList)
            {
                // CleanInstance resets the allocator, so each struct is laid out from an empty
                // area.
                localMemoryAlloc.CleanInstance();
                int allocated = AllocateLocalVars(structType, arg, localMemoryAlloc, allocSizesList, structType.Aligned);
                // AllocateLocalVars answers 0 for done, 1 for not possible yet and anything else
                // for failure. It receives allocSizesList, and a struct that succeeds is removed
                // from that list if present.
                switch (allocated)
                {
                    case 0:
                        int idx = allocSizesList.IndexOf(structType);
                        if (idx != -1)
                        {
                            allocSizesList.RemoveAt(idx);
                        }
                        break;
                    case 1://no room to allocate at this time, we'll try on next loop till we allocate all
                        break;
                    default:
                        return arg.Errors.ReportError(structType.fSrcLineOffset, String.Format(PelleRa.STComp05.Messages.Generator_E044, structType.PNazwa));
                } //switch
            }//foreach

            // Retries the deferred entries: a success removes the entry and restarts at index 0,
            // since a newly sized type may let an earlier one fit, while another 1 moves on. The
            // scan ends once i passes the last entry. With [A, B], A answering 1 and B answering
            // 0, B is removed and A is tried again.
            for (int i = 0; i < allocSizesList.Count;)
            {
                STStructType stv = allocSizesList[i] as STStructType;
                if (stv != null)
                {
                    localMemoryAlloc.CleanInstance();
                    switch (AllocateLocalVars(stv, arg, localMemoryAlloc, allocSizesList, stv.Aligned))
                    {
                        case 0:
                            allocSizesList.RemoveAt(i);
                            i = 0;
                            break;
                        case 1://no room to allocate at this time, we'll try on next loop
                            i++;
                            break;
                        default:
                            return arg.Errors.ReportError(stv.fSrcLineOffset, String.Format(PelleRa.STComp05.Messages.Generator_E044, stv.PNazwa));
                    }//switch
                }
            }//while

            // Entries still waiting after the retries could not be sized, and all of them are
            // listed by name in one error.
            if (allocSizesList.Count > 0)
            {//Sth bad happened
                return arg.Errors.ReportError(-1, String.Format(PelleRa.STComp05.Messages.Generator_E045, STUtils.TypeListToCommaString(allocSizesList)));
            }

            // Unlike the other stages, this exit returns true without consulting arg.Errors.
            return (true);
        }// AllocateLogicalTypes

        /// <summary>
        /// Lays out the code list at addresses from CodeAlloc, writes each code into CodeBlock and
        /// resolves label references. Global labels get absolute addresses, while labels inside
        /// .RLPUSH/.RLPOP scopes get offsets relative to the end of the referring instruction's
        /// last operand. References to labels not yet placed are left as gaps and patched when
        /// their scope closes or, for global labels, after the whole list.
        /// </summary>
        public bool ComputeLabels(VMInstrList CodeList, STParser.ParserArguments arg)
        {
            String errstr;
            Int32 i;
            Int32 j;
            Int32 overallSize;
            ListLabel currentLL;
            VMInstruction instr;
            Int32 labelVal;
            Int32 operandRelSeg;
            Int32 operandRelAddr;
            VMOperand lastOperand;
            Int32 defferedValue;
            Boolean found;
            ListLabel tmpLabelList;
            Int32 referencedValue;
            Int32 referencedValue2;
            VMOperand oper;
            VMOperand lastCodeOper2;
            Int32 lastCode;

            try
            {
                // The global label list is cleared, then every label name is registered before
                // layout, from label operands of standard instructions and from label
                // instructions; values are filled in as label instructions are reached.
                this.Etykiety.labels.Clear();

                foreach (VMInstruction instr1 in CodeList.InstrLst)
                {
                    switch (instr1.InstrType)
                    {
                        case VMInstrType.itStandard:
                            foreach (VMOperand operand1 in instr1.Operands)
                            {
                                if (operand1.OperType == VMInstrType.itLabel)
                                {
                                    this.Etykiety.RegisterLabel(operand1.OperName);
                                }
                            }
                            break;
                        case VMInstrType.itLabel:
                            this.Etykiety.RegisterLabel(instr1.InstrName);
                            break;
                    }
                }
                // i is the running code address: it starts at the first free address in CodeAlloc
                // and is advanced by each SetBlock. j walks the list and is not advanced when a
                // directive is removed.
                i = this.CodeAlloc.CalcFirstFreeAlloc(0);
                j = 0;
                // overallSize is the number of bytes reserved for each label operand, half the
                // numeric value of CompilerWidth.
                overallSize = ((Int32)arg.CompilerWidth >> 1);
                currentLL = null;
                while (j < CodeList.InstrLst.Count)
                {
                    instr = (CodeList.InstrLst[j] as VMInstruction);
                    if (instr.InstrType == VMInstrType.itDirective)
                    {
                        switch (instr.InstrName)
                        {
                            // .RLPUSH opens a nested local scope on top of currentLL and registers
                            // the names of its operands as the labels local to that scope.
                            case ".RLPUSH"://Push request for new local area
                                currentLL = new ListLabel(currentLL);
                                foreach (VMOperand operand in instr.Operands)
                                {
                                    currentLL.RegisterLabel(operand.OperName);
                                }
                                break;
                            // .RLPOP without an open scope is an error; otherwise each reference
                            // deferred in this scope is patched before the scope is dropped.
                            case ".RLPOP"://Pop request for new local area
                                if (currentLL == null)
                                {//Invalid scope
                                    return arg.Errors.ReportError(instr.fSrcLineOffset, String.Format(Messages.Generator_E05C, instr.InstrName));
                                }
                                foreach (KeyValuePair<VMInstruction, VMOperand> item in currentLL.UnresolvedLabels)
                                {
                                    lastOperand = item.Value;
                                    // Only label references can be patched; a deferred standard or
                                    // immediate operand is reported as an error.
                                    if (lastOperand.OperType == VMInstrType.itStandard)
                                    {
                                        return arg.Errors.ReportError(lastOperand.Pozycja, String.Format(Messages.Generator_E039, lastOperand.OperName));
                                    }
                                    if (lastOperand.OperType == VMInstrType.itLabel)
                                    {
                                        if (!currentLL.GetLabelValue(lastOperand.OperName, out defferedValue))
                                        {
                                            return arg.Errors.ReportError(lastOperand.Pozycja, String.Format(Messages.Generator_E03A, lastOperand.DumpData()));
                                        }
                                        else
                                        {
                                            // operandRelSeg is a copy of the operand's address,
                                            // passed by ref so that SetBlock fills the reserved
                                            // gap without moving i.
                                            operandRelSeg = lastOperand.CodeSeg;
                                            // The offset is measured from the end of the referring
                                            // instruction's last operand, which is its CodeSeg
                                            // plus overallSize for a label or plus its own size
                                            // otherwise; without operands, the end of the
                                            // instruction itself is used.
                                            if ((item.Key.Operands != null) && (item.Key.Operands.Count > 0))
                                            {//There are some additional operands to treat as this instruction was implicitly created via directives
                                                lastCodeOper2 = item.Key.Operands[item.Key.Operands.Count - 1];
                                                operandRelAddr = lastCodeOper2.CodeSeg
                                                    + ((lastCodeOper2.OperType == VMInstrType.itLabel) ? overallSize : lastCodeOper2.GetInstructionSize(arg.Errors));
                                            }
                                            else
                                            {//No relation to any directive
                                                operandRelAddr = item.Key.CodeSeg + item.Key.GetInstructionSize(arg.Errors, arg.UseARM32modeModifications);
                                            }
                                            // For example, a label at 260 referenced by an
                                            // instruction whose last operand is a label at 200,
                                            // with an overallSize of 4, gives 260 - 204 = 56,
                                            // written through IntToHexEx at the compiler width.
                                            referencedValue = defferedValue - operandRelAddr;
                                            lastOperand.OperCode = STUtils.IntToHexEx(referencedValue, (Int32)arg.CompilerWidth, true);
                                            if (!CodeBlock.SetBlock(ref operandRelSeg, lastOperand.OperCode, out errstr))
                                            {
                                                return arg.Errors.ReportError(-1, String.Format(Messages.Generator_E037, errstr));
                                            }
                                        }
                                    }
                                    if (lastOperand.OperType == VMInstrType.itImmediateValue)
                                    {
                                        return arg.Errors.ReportError(lastOperand.Pozycja, String.Format(Messages.Generator_E039, lastOperand.OperName));
                                    }
                                }
                                // The enclosing scope becomes current again.
                                currentLL = currentLL.prevListLabel;
                                break;

                            // Only .RLPUSH and .RLPOP are handled at this stage; any other
                            // directive is an error.
                            default:
                                return arg.Errors.ReportError(instr.fSrcLineOffset, String.Format(Messages.Generator_E050, instr.InstrName));
                        }
                        // Directives produce no code and are removed; continue skips j++ because
                        // the next instruction now sits at index j.
                        CodeList.InstrLst.RemoveAt(j);
                        continue;
                    }
                    if (instr.InstrType == VMInstrType.itStandard)
                    {
                        // In ARM32 mode the instruction code is right-padded with '0' to at least
                        // eight hex digits before it is sized and written.
                        if (arg.UseARM32modeModifications)
                            instr.InstrCode=instr.InstrCode.PadRight(8, '0');
                        // Space is reserved in CodeAlloc before the bytes are written; SetBlock
                        // then advances i past the code.
                        if (!(this.CodeAlloc.AllocAtAdress(i, instr.GetInstructionSize(arg.Errors, arg.UseARM32modeModifications), true)))
                        {
                            return arg.Errors.ReportError(instr.fSrcLineOffset, Messages.Generator_E036);
                        }

                        instr.CodeSeg = i;
                        if (!CodeBlock.SetBlock(ref i, instr.InstrCode, out errstr))
                        {
                            return arg.Errors.ReportError(instr.fSrcLineOffset, String.Format(Messages.Generator_E037, errstr));
                        }
                    }
                    // A label instruction takes the current address. The innermost open scope that
                    // declares the name gets the value, otherwise the global list does, and the
                    // label's InstrCode becomes that address in hex.
                    if (instr.InstrType == VMInstrType.itLabel)
                    {
                        found = false;
                        tmpLabelList = currentLL;
                        if (tmpLabelList != null)
                        {
                            for (; tmpLabelList != null; tmpLabelList = tmpLabelList.prevListLabel)
                            {
                                if (tmpLabelList.HasLabel(instr.InstrName))
                                {
                                    instr.CodeSeg = i;
                                    instr.InstrCode = STUtils.IntToHexEx(i, (Int32)arg.CompilerWidth, true);
                                    // A refused SetLabelValue is reported with the label's name.
                                    if (!tmpLabelList.SetLabelValue(instr.InstrName, i, false, false))
                                    {
                                        return arg.Errors.ReportError(instr.fSrcLineOffset, String.Format(Messages.Generator_E038, instr.InstrName));
                                    }
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (!found)
                        {
                            instr.CodeSeg = i;
                            instr.InstrCode = STUtils.IntToHexEx(i, (Int32)arg.CompilerWidth, true);
                            if (!this.Etykiety.SetLabelValue(instr.InstrName, i, false, false))
                            {
                                return arg.Errors.ReportError(instr.fSrcLineOffset, String.Format(Messages.Generator_E038, instr.InstrName));
                            }
                        }
                    }
                    // Operands of any non-directive instruction are placed right after it, in
                    // their order.
                    if (instr.Operands != null)
                    {
                        foreach (VMOperand operand in instr.Operands)
                        {
                            switch (operand.OperType)
                            {
                                // Standard operands are written as their OperCode at the current
                                // address, the same as immediates below.
                                case VMInstrType.itStandard:
                                    if (!(this.CodeAlloc.AllocAtAdress(i, operand.GetInstructionSize(arg.Errors), true)))
                                    {
                                        return arg.Errors.ReportError(instr.fSrcLineOffset, Messages.Generator_E036);
                                    }
                                    operand.CodeSeg = i;
                                    if (!CodeBlock.SetBlock(ref i, operand.OperCode, out errstr))
                                    {
                                        return arg.Errors.ReportError(instr.fSrcLineOffset, String.Format(Messages.Generator_E037, errstr));
                                    }
                                    break;
                                // A label operand always reserves overallSize bytes, whether its
                                // value is known now or patched later.
                                case VMInstrType.itLabel:
                                    if (!(this.CodeAlloc.AllocAtAdress(i, overallSize, true)))
                                    {
                                        return arg.Errors.ReportError(instr.fSrcLineOffset, Messages.Generator_E036);
                                    }
                                    operand.CodeSeg = i;
                                    found = false;
                                    tmpLabelList = currentLL;
                                    if (tmpLabelList != null)
                                    {
                                        // The innermost scope declaring the name handles the
                                        // reference; if none declares it, the name is looked up
                                        // globally.
                                        for (; tmpLabelList != null; tmpLabelList = tmpLabelList.prevListLabel)
                                        {
                                            if (tmpLabelList.HasLabel(operand.OperName))
                                            {
                                                if (tmpLabelList.GetLabelValue(operand.OperName, out labelVal))
                                                {
                                                    // If the label is already placed, the relative
                                                    // offset is written now; otherwise the reference is
                                                    // queued on that scope and its bytes are skipped for
                                                    // .RLPOP to fill.
                                                    if ((instr.Operands != null) && (instr.Operands.Count > 0))
                                                    {//There are some additional operands to treat as this instruction was implicitly created via directives
                                                        lastOperand = instr.Operands[instr.Operands.Count - 1];
                                                        operandRelAddr = lastOperand.CodeSeg
                                                            + ((lastOperand.OperType == VMInstrType.itLabel) ? overallSize : lastOperand.GetInstructionSize(arg.Errors));
                                                    }
                                                    else
                                                    {//No relation to any directive
                                                        operandRelAddr = instr.CodeSeg + instr.GetInstructionSize(arg.Errors, arg.UseARM32modeModifications);
                                                    }
                                                    operandRelSeg = labelVal - operandRelAddr;
                                                    operand.OperCode = STUtils.IntToHexEx(operandRelSeg, (Int32)arg.CompilerWidth, true);
                                                    if (!CodeBlock.SetBlock(ref i, operand.OperCode, out errstr))
                                                    {
                                                        return arg.Errors.ReportError(instr.fSrcLineOffset, String.Format(Messages.Generator_E037, errstr));
                                                    }
                                                }
                                                else
                                                {
                                                    tmpLabelList.UnresolvedLabels.Add(new KeyValuePair<VMInstruction, VMOperand>(instr, operand));
                                                    i += overallSize;
                                                }
                                                found = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (!found)
                                    {
                                        // Global label references are absolute: a known address is
                                        // written directly, and an unknown one is queued in
                                        // Etykiety with its bytes skipped.
                                        if (this.Etykiety.GetLabelValue(operand.OperName, out referencedValue))
                                        {
                                            operand.OperCode = STUtils.IntToHexEx(referencedValue, (Int32)arg.CompilerWidth, true);
                                            if (!CodeBlock.SetBlock(ref i, operand.OperCode, out errstr))
                                            {
                                                return arg.Errors.ReportError(instr.fSrcLineOffset, String.Format(Messages.Generator_E037, errstr));
                                            }
                                        }
                                        else
                                        {
                                            this.Etykiety.UnresolvedLabels.Add(new KeyValuePair<VMInstruction, VMOperand>(instr, operand));
                                            i += overallSize;
                                        }
                                    }
                                    break;
                                case VMInstrType.itImmediateValue:
                                    if (!(this.CodeAlloc.AllocAtAdress(i, operand.GetInstructionSize(arg.Errors), true)))
                                    {
                                        return arg.Errors.ReportError(instr.fSrcLineOffset, Messages.Generator_E036);
                                    }
                                    operand.CodeSeg = i;
                                    if (!CodeBlock.SetBlock(ref i, operand.OperCode, out errstr))
                                    {
                                        return arg.Errors.ReportError(instr.fSrcLineOffset, String.Format(Messages.Generator_E037, errstr));
                                    }
                                    break;
                            }
                        }
                    }

                    j++;
                }
                // After layout, queued global references are patched with absolute addresses at
                // their saved CodeSeg; a label still without a value, or a queued non-label
                // operand, is an error.
                foreach (KeyValuePair<VMInstruction, VMOperand> item in this.Etykiety.UnresolvedLabels)
                {
                    oper = item.Value;
                    switch (oper.OperType)
                    {
                        case VMInstrType.itStandard:
                            return arg.Errors.ReportError(oper.Pozycja, String.Format(Messages.Generator_E039, oper.OperName));
                        case VMInstrType.itLabel:
                            if (!this.Etykiety.GetLabelValue(oper.OperName, out referencedValue2))
                            {//Label can not be resolved
                                return arg.Errors.ReportError(oper.Pozycja, String.Format(Messages.Generator_E03A, oper.DumpData()));
                            }
                            // lastCode is a copy, so the patch does not move i.
                            lastCode = oper.CodeSeg;
                            oper.OperCode = STUtils.IntToHexEx(referencedValue2, (Int32)arg.CompilerWidth, true);
                            if (!CodeBlock.SetBlock(ref lastCode, oper.OperCode, out errstr))
                            {
                                return arg.Errors.ReportError(-1, String.Format(Messages.Generator_E037, errstr));
                            }
                            break;
                        case VMInstrType.itImmediateValue:
                            return arg.Errors.ReportError(oper.Pozycja, String.Format(Messages.Generator_E039, oper.OperName));
                    }
                }
            }
            catch (PelleRa_OutOfMemoryException ex)
            {
                // An out-of-memory exception raised during layout is reported as an ordinary
                // error, which makes the final HasErrors check fail.
                arg.Errors.ReportError(-1, ex.Message);
            }
            return !arg.Errors.HasErrors();
        }

        /// <summary>
        /// Passes each instruction of SrcLst, in order, to GlobalCodeInstr.AddInstr, leaving out
        /// itComment entries when IgnoreComments is set; a null list adds nothing.
        /// </summary>
        public void AppendMatchingCodeList(VMInstrList SrcLst, Boolean IgnoreComments)
        {
            if (null != SrcLst)
            {
                for (Int32 i = 0; i < SrcLst.InstrLst.Count; i++)
                {
                    VMInstruction VMI = SrcLst.InstrLst[i];
                    if ((!IgnoreComments) || (VMI.InstrType != VMInstrType.itComment))
                    {
                        GlobalCodeInstr.AddInstr(VMI);
                    }
                }//next
            }//if
        }// AppendMachingCodeLst

        /// <summary>
        /// Returns filespec relative to folder when filespec is rooted, and returns it unchanged
        /// when it is not. C:\proj\src\a.st against C:\proj gives src\a.st; without the trailing
        /// separator added below, the result would be taken from the parent folder and read
        /// proj\src\a.st.
        /// </summary>
        private String GetRelativePath(String filespec, String folder)
        {
            if (System.IO.Path.IsPathRooted(filespec))
            {
                Uri pathUri = new Uri(filespec);
                // Folders must end in a slash
                if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    folder += System.IO.Path.DirectorySeparatorChar;
                }
                // Building a Uri from folder requires an absolute path, or the constructor throws
                // UriFormatException.
                Uri folderUri = new Uri(folder);
                // MakeRelativeUri yields forward slashes and percent escapes, such as %20 for a
                // space, so the slashes are swapped for the platform separator and the escapes are
                // undone.
                return Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', System.IO.Path.DirectorySeparatorChar));
            }
            else
            {
                return filespec;
            }
        }
    } // Class
#pragma warning restore
}
