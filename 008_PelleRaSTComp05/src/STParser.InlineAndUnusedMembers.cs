/*
 * Runs late parser passes over the identifier tree in arg.GlobalRoot. The passes bind variable and
 * array element types from their string names and mark those types as used, and expand
 * inline-function bodies into a caller's instruction list with identifiers substituted. They also
 * bind operand names inside inline bodies, evaluate missing constants of selected tree variables,
 * prune unreferenced members of functions, function blocks and programs, test implicit retyping of
 * constants, and create retain-control globals. Most methods report through arg.Errors and return
 * false on the first hard error. InsertInLineFunCode runs ResolveVariableReferences once per
 * inline function before copying its body, and RemoveUnusedMemberVariables drives
 * SubMarkAndRemoveUnusedMembers, which deletes through DeleteIdentFromParentAndInitCode.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

#endregion

namespace PelleRa.STComp05
{
    /// <summary>
    /// Class for parsing source files and memory allocation.
    /// </summary>
    /// <remarks>
    /// The class implements structural analysis, semantic analysis and code generation
    /// evaluation of source code writen in ST language.
    /// </remarks>
    public partial class STParser
    {
        /// <summary>
        /// Resolves the variable type string reference and set VarType member.
        /// </summary>
        public static bool ProceedIdentifierList(List<STIdentifier> ilst, ParserArguments arg)
        {
            // Walks the list depth-first and returns false as soon as a nested call or type lookup
            // fails, so items after a failing one are never processed. Identifiers whose TypeCat
            // matches none of the cases below are skipped without error.
            foreach (STIdentifier item in ilst)
            {
                switch (item.TypeCat)
                {
                    case STTypeCat.tcVariable:
                        STVariable zm = item as STVariable;
                        if (zm != null)
                        {
                            // A variable whose type object is already bound only has that type
                            // marked as used. Otherwise the type must be found from its string
                            // name.
                            if (zm.VarType != null)
                            {
                                zm.VarType.UsedInProject = true;
                            }
                            else
                            {
                                // Having neither a type object nor a type name is a hard error. A
                                // name without an object is only a warning and is then resolved
                                // through the global name lookup.
                                if (string.IsNullOrEmpty(zm.VarTypeAsString))
                                {
                                    return arg.Errors.ReportError(string.Format(Messages.Parser_E1C2, item.PNazwa));
                                }
                                else
                                {
                                    arg.Errors.ReportWarning(string.Format(Messages.Parser_W04D, item.PNazwa));
                                    int index;
                                    // The lookup's status code in index is not used here; only a
                                    // null result, or a result that is not an STAbstractType,
                                    // counts as failure.
                                    STAbstractType dt = arg.GlobalRoot.QueryGlobalNameType(zm.VarTypeAsString, out index) as STAbstractType;
                                    if (dt == null)
                                    {
                                        return arg.Errors.ReportError(string.Format(Messages.Parser_E1C3, zm.VarTypeAsString));
                                    }
                                    else
                                    {
                                        // Binding the found type back onto the variable means any
                                        // later pass over the same variable takes the first branch
                                        // and only marks the type as used.
                                        zm.VarType = dt;
                                        dt.UsedInProject = true;
                                    }
                                }
                            }
                            // Recurses into the variable's own members so that nested declarations
                            // get the same type binding and usage marking.
                            if (!ProceedIdentifierList(zm.Members, arg))
                                return false;
                        }
                        break;
                    // Only the child lists of each member are processed, one level below the
                    // function, so the function's direct members are not themselves passed through
                    // the variable case from here. Both casts are tried independently of each
                    // other.
                    case STTypeCat.tcUserFunction:
                        STFunNames fun = item as STFunNames;
                        if (fun != null)
                        {
                            foreach (STIdentifier member in fun.Members)
                            {
                                if (!ProceedIdentifierList(member.Members, arg))
                                    return false;
                            }
                        }
                        STFunction led = item as STFunction;
                        if (led != null)
                        {
                            foreach (STIdentifier member in led.Members)
                            {
                                if (!ProceedIdentifierList(member.Members, arg))
                                    return false;
                            }
                        }
                        break;
                    // Function blocks, programs and packages recurse into their member lists
                    // directly, so every declaration they hold is checked.
                    case STTypeCat.tcFunctionBlock:
                        STFunctionBlock fcb = item as STFunctionBlock;
                        if (fcb != null)
                        {
                            if (!ProceedIdentifierList(fcb.Members, arg))
                                return false;
                        }
                        break;
                    case STTypeCat.tcProgram:
                        STProgram pgm = item as STProgram;
                        if (pgm != null)
                        {
                            if (!ProceedIdentifierList(pgm.Members, arg))
                                return false;
                        }
                        break;
                    case STTypeCat.tcPackage:
                        STLibrary pkg = item as STLibrary;
                        if (pkg != null)
                        {
                            if (!ProceedIdentifierList(pkg.Members, arg))
                                return false;
                        }
                        break;
                    case STTypeCat.tcStructType:
                        // A struct type recurses into its field list so that field types are bound
                        // and marked as used.
                        STStructType str = item as STStructType;
                        if (!ProceedIdentifierList(str.Members, arg))
                            return false;
                        break;
                    case STTypeCat.tcArrayType:
                        STArrayType arr = item as STArrayType;
                        // Arrays follow the same rule as variables, applied to the element type:
                        // mark it if bound, error if neither object nor name exists, otherwise
                        // warn and look it up by TypeOfAsString.
                        if (arr != null)
                        {
                            if (arr.TypeOf != null)
                            {
                                arr.TypeOf.UsedInProject = true;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(arr.TypeOfAsString))
                                {
                                    return arg.Errors.ReportError(string.Format(Messages.Parser_E247, arr.PNazwa));
                                }
                                else
                                {
                                    arg.Errors.ReportWarning(string.Format(Messages.Parser_W081, arr.PNazwa));
                                    int index;
                                    STAbstractType dt = arg.GlobalRoot.QueryGlobalNameType(arr.TypeOfAsString, out index) as STAbstractType;
                                    if (dt == null)
                                    {
                                        return arg.Errors.ReportError(string.Format(Messages.Parser_E1C3, arr.TypeOfAsString));
                                    }
                                    else
                                    {
                                        arr.TypeOf = dt;
                                        dt.UsedInProject = true;
                                    }
                                }
                            }

                            // The element type is wrapped in a one-item list and processed itself.
                            // This way an array of a struct or of another array also has its inner
                            // types resolved.
                            List<STIdentifier> localList = new List<STIdentifier>();
                            localList.Add(arr.TypeOf);
                            if (!ProceedIdentifierList(localList, arg))
                                return false;
                        }
                        break;
                    case STTypeCat.tcAliasType:
                        // An alias is always looked up by BasicName, even if its target is known.
                        // A failed lookup is an error that reports the alias name, the base name
                        // and the lookup's status code from index.
                        STAliasType ali = item as STAliasType;
                        if (ali != null)
                        {
                            int index;
                            STAbstractType dt = arg.GlobalRoot.QueryGlobalNameType(ali.BasicName, out index) as STAbstractType;
                            if (dt != null)
                            {
                                dt.UsedInProject = true;
                            }
                            else
                            {
                                return arg.Errors.ReportError(string.Format(Messages.Parser_E1C4,
                                                              ali.PNazwa,
                                                              ali.BasicName,
                                                              index));
                            }
                        }
                        break;
                    case STTypeCat.tcNamespace:
                        // Namespaces are the only case here that checks Members for null before
                        // recursing.
                        if (item.Members != null)
                        {
                            if (!ProceedIdentifierList(item.Members, arg))
                                return false;
                        }
                        break;
                }
            }
            // Reached only when every item, including all nested lists, finished without a hard
            // error.
            return true;
        }

        /// <summary>
        /// Insert inline function body instructions to selected statemant list.
        /// </summary>
        public bool InsertInLineFunCode(ref STVariable locRet,
                                        STInlineFunc sfwy,
                                        List<STVariable> ParamList,
                                        STIdentifier MasterID,
                                        VMInstrList StoreResult,
                                        ParserArguments arg)
        {
            // Copies the body of inline function sfwy into StoreResult. Each formal parameter is
            // replaced by the matching actual in ParamList, each local that is not excluded by the
            // visibility mask is replaced by a fresh variable registered on MasterID, and the
            // return field is replaced by locRet. Warnings do not fail the call. The final
            // PopErrorFlag decides the result, so any error recorded after this push makes the
            // method return false.
            arg.Errors.PushErrorFlag();

            // Preprocess inline, pre-resolve variable references inside BodyCode member
            if (!sfwy.Precompiled)
            {
                // Operand references inside the body are resolved once per inline function.
                // Precompiled is set only after success, so a failed resolution is attempted again
                // at the next call site.
                if (!ResolveVariableReferences(arg, sfwy, sfwy.fBodyCode))
                {
                    return arg.Errors.ReportError(locRet.fSrcLineOffset,
                                                  string.Format(Messages.Parser_E1C5, sfwy.CreateFunctionSignature()));
                }
                sfwy.Precompiled = true;
            }

            // varMapper maps identifiers of the inline definition to the identifiers used at this
            // call site. Operands whose RelIdent has no entry are cut loose and warned about
            // further down.
            Dictionary<STVariable, STVariable> varMapper = new Dictionary<STVariable, STVariable>();

            // The number of actual parameters must equal the inline function's formal count;
            // otherwise nothing is copied.
            if (sfwy.GetParametersCount() != ParamList.Count)
            {
                return arg.Errors.ReportError(locRet.fSrcLineOffset,
                                              Messages.Parser_E1C6);
            }

            // Any actual parameter carrying the optEnable4ByteModeForArm visibility bit is
            // rejected. This check runs over the whole list before any mapping entry is added. The
            // same bit is set on the retain-control variables created by
            // AddRetainControlVariables.
            for (int x = 0; x < ParamList.Count; x++)
            {
                if (CPD_Objs.HasBitSet(ParamList[x].VarVisibility, optEnable4ByteModeForArm))
                {
                    return arg.Errors.ReportError(locRet.fSrcLineOffset,
                                                  string.Format(Messages.Parser_E1C7, ParamList[x].PNazwa));
                }
            }

            for (int x = 0; x < ParamList.Count; x++)
            {
                // Formal parameter x is paired with actual x by position. Dictionary.Add throws if
                // GetParameter yields the same formal twice, while repeated actuals are allowed
                // because only keys must be unique.
                varMapper.Add(sfwy.GetParameter(x), ParamList[x]);
            }

            // first try to copy private variables...
            for (int x = 0; x < sfwy.MembersCount; x++)
            {
                STVariable zm = sfwy.GetMember(x) as STVariable;
                if (zm != null)
                {
                    // Members with none of the bits of mask 0x10010 set get a separate copy for
                    // this call site. The copy takes over the allocation data, source info, order
                    // number, comment, type and visibility of the original.
                    if (!CPD_Objs.HasBitSet(zm.VarVisibility, 0x10010))
                    {
                        STVariable nZm = new STVariable();
                        // The name carries a '?' character. SubMarkAndRemoveUnusedMembers deletes
                        // variables whose names contain '?' when they are unreferenced, instead of
                        // only hinting about them.
                        nZm.Nazwa = STUtils.GetUniqId(string.Format("?IMP?{0}", zm.Nazwa));
                        nZm.fAllocSize = zm.fAllocSize;
                        nZm.fAllocated = zm.fAllocated;
                        nZm.fSourceCodeInfo = zm.fSourceCodeInfo;
                        nZm.fSrcLineOffset = zm.fSrcLineOffset;
                        nZm.OrderNumber = zm.OrderNumber;
                        nZm.UserComment = zm.UserComment;
                        nZm.VarType = zm.VarType;
                        nZm.VarTypeAsString = zm.VarTypeAsString;
                        nZm.VarVisibility = zm.VarVisibility;

                        // The copy also needs the nested members of the original, for example the
                        // fields of a structured local. A failure reports both the new and the
                        // original name.
                        if (!arg.GlobalRoot.InheritMembersForInstance(zm, nZm, arg.Errors, locRet.fSrcLineOffset))
                        {
                            return arg.Errors.ReportError(locRet.fSrcLineOffset,
                                                            string.Format(Messages.Parser_E1C8, nZm.PNazwa, zm.PNazwa));
                        }
                        // Registering on MasterID places the copy in the calling scope. The
                        // operand names rewritten below are therefore made relative to MasterID.
                        if (!MasterID.RegisterMemberEx(nZm, arg.Errors, MasterID.fSrcLineOffset))
                            return false;
                        varMapper.Add(zm, nZm);
                    }
                    // The inline function's return field maps to the caller's locRet, so
                    // instructions that write the result write straight into the caller's
                    // variable.
                    if (CPD_Objs.HasBitSet(zm.VarVisibility, STVariable.vvFunctionReturnField))
                    {
                        // Use output existing return variable of inline function
                        varMapper.Add(zm, locRet);
                    }
                }
            }

            for (int x = 0; x < sfwy.fBodyCode.Count; x++)
            {
                // Each instruction is cloned rather than shared, so the inline definition stays
                // intact for later call sites. Its source info and line offset are replaced by
                // those of locRet so that diagnostics point at the call site.
                VMInstruction InstrObj = sfwy.fBodyCode.InstrLst[x];
                VMInstruction nIn = new VMInstruction();
                nIn.fSourceCodeInfo = locRet.fSourceCodeInfo;
                nIn.fSrcLineOffset = locRet.fSrcLineOffset;
                nIn.InstrName = InstrObj.InstrName;
                nIn.InstrCode = InstrObj.InstrCode;
                nIn.InstrType = InstrObj.InstrType;
                nIn.Pozycja = InstrObj.Pozycja;
                if (nIn.InstrExec == null)
                {
                    // For call and immediate instructions with a code, the executing function is
                    // looked up by that code. A name that differs from the found function only
                    // gives warning W04E, and a code that is not found only gives warning W04F.
                    if (nIn.InstrType == VMInstrType.itCallFunction || nIn.InstrType == VMInstrType.itImmediateValue)
                    {
                        if (!string.IsNullOrEmpty(nIn.InstrCode))
                        {
                            if (arg.GlobalRoot.SelectAnyVMFunctionByCode(nIn.InstrCode, out nIn.InstrExec))
                            {
                                bool og;
                                // Plain names are compared with the function's Nazwa and dotted
                                // names with its PNazwa. For example "ADD" is checked against
                                // Nazwa, while "LIB.ADD" is checked against PNazwa.
                                if (nIn.InstrName.IndexOf('.') == -1)
                                {
                                    og = !nIn.InstrExec.Nazwa.Equals(nIn.InstrName);
                                }
                                else
                                {
                                    og = !nIn.InstrExec.PNazwa.Equals(nIn.InstrName);
                                }
                                if (og)
                                {
                                    arg.Errors.ReportWarning(nIn.fSrcLineOffset,
                                                             string.Format(Messages.Parser_W04E,
                                                                           nIn.InstrExec.Nazwa,
                                                                           nIn.InstrName,
                                                                           nIn.InstrCode));
                                }
                            }
                            else
                            {
                                arg.Errors.ReportWarning(nIn.fSrcLineOffset,
                                                            string.Format(Messages.Parser_W04F, nIn.InstrCode));
                            }
                        }
                    }
                }

                for (int y = 0; y < InstrObj.Operands.Count; y++)
                {
                    // Operands are cloned field by field. Like the instruction, they take locRet's
                    // source position.
                    VMOperand OperObj = InstrObj.Operands[y];
                    VMOperand nOper = new VMOperand();
                    nOper.OperName = OperObj.OperName;
                    nOper.OperCode = OperObj.OperCode;
                    nOper.CodeSeg = OperObj.CodeSeg;
                    nOper.ExtraBias = OperObj.ExtraBias;
                    nOper.fSourceCodeInfo = locRet.fSourceCodeInfo;
                    nOper.fSrcLineOffset = locRet.fSrcLineOffset;
                    nOper.OperType = OperObj.OperType;
                    nOper.Pozycja = OperObj.Pozycja;

                    if (OperObj.RelIdent != null)
                    {
                        // RelIdent must be an STVariable here, because the explicit cast throws
                        // otherwise. A mapped operand gets the call-site identifier, and the first
                        // dot-separated segment of its name is replaced.
                        if (varMapper.ContainsKey((STVariable)OperObj.RelIdent))
                        {
                            nOper.RelIdent = varMapper[(STVariable)OperObj.RelIdent];
                            string[] rof = OperObj.OperName.Split('.');
                            if (rof.Length > 0)
                            {
                                // String.Split always returns at least one element, so the first
                                // segment is always rewritten. For example, "tmp.field" with tmp
                                // mapped to a copy becomes the copy's name relative to MasterID
                                // followed by ".field".
                                rof[0] = nOper.RelIdent.RNazwa(MasterID.PNazwa);

                            }
                            nOper.OperName = string.Join(".", rof);
                        }
                        else
                        {
                            // An unmapped reference is dropped and warned about, but the
                            // instruction is still emitted with the operand unbound.
                            nOper.RelIdent = null;
                            arg.Errors.ReportWarning(nOper.fSrcLineOffset,
                                                     string.Format(Messages.Parser_W050, InstrObj.InstrToText, sfwy.CreateFunctionSignature()));
                        }
                    }
                    nIn.Operands.Add(nOper);
                }
                // Instructions are appended in their original order after whatever StoreResult
                // already holds.
                StoreResult.AddInstr(nIn);
            }

            // True only if no error was recorded since the push at the start; warnings alone do
            // not change the result.
            return !arg.Errors.PopErrorFlag();
        }

        /// <summary>
        /// Resolves references to Relavive identifiers inside InlineFunc structures.
        /// </summary>
        public bool ResolveVariableReferences(ParserArguments arg, STInlineFunc MasterID, VMInstrList InstrList)
        {
            // Changes the inline body in place. It binds named memory operands of call and
            // immediate instructions to identifiers of MasterID and checks that every instruction
            // code exists among the VM functions. It returns false at the first unknown code or
            // unresolvable name, which is why InsertInLineFunCode guards it with Precompiled.
            for (int y = 0; y < InstrList.Count; y++)
            {
                VMInstruction InstrObj = InstrList.InstrLst[y];

                // A true result from AssertValidInstructionType only produces warning W051 with a
                // dump of the instruction. Processing goes on either way.
                if (VMCodeGenerator.AssertValidInstructionType(InstrObj, arg))
                {
                    arg.Errors.ReportWarning(MasterID.fSrcLineOffset,
                                             string.Format(Messages.Parser_W051, InstrObj.DumpData()));
                }

                if (InstrObj.InstrType == VMInstrType.itCallFunction || InstrObj.InstrType == VMInstrType.itImmediateValue)
                {
                    if (!string.IsNullOrEmpty(InstrObj.InstrCode))
                    {
                        // An instruction code that matches no VM function is fatal. An InstrExec
                        // that is already bound but is not among the matches only gives warning
                        // W052.
                        List<STFunction> fnd = arg.GlobalRoot.GetVMFunctionByCode(InstrObj.InstrCode);
                        if (fnd.Count == 0)
                        {
                            return arg.Errors.ReportError(MasterID.fSrcLineOffset,
                                                          string.Format(Messages.Parser_E1C9, InstrObj.InstrCode));
                        }
                        if (InstrObj.InstrExec != null && InstrObj.InstrExec is STFunction
                            && fnd.IndexOf((STFunction)InstrObj.InstrExec) == -1)
                        {
                            arg.Errors.ReportWarning(MasterID.fSrcLineOffset,
                                                     string.Format(Messages.Parser_W052, InstrObj.InstrCode));
                        }

                    }
                    // Operands are examined only for call and immediate instructions; operands of
                    // all other instruction types are left as they are.
                    for (int x = 0; x < InstrObj.Operands.Count; x++)
                    {
                        VMOperand OperObj = InstrObj.Operands[x];
                        if (OperObj.OperType == VMOperandType.otMemoryRef)
                        {
                            // A memory operand counts as a name, not a number, when OperCode is
                            // empty or cannot be parsed.
                            bool isAlNumString = false;
                            if (string.IsNullOrEmpty(OperObj.OperCode))
                                isAlNumString = true;
                            else
                            {
                                Int32 arP;
                                try
                                {
                                    // Convert.ToInt16 parses the text in the base given by
                                    // optEnableAlignOfLocalVariables. An invalid base raises
                                    // ArgumentException, values outside the 16-bit range raise
                                    // OverflowException, and non-digits raise FormatException. A
                                    // successful result always fits in Int16, so Int32.MaxValue
                                    // can only come from the catches and works as an unambiguous
                                    // marker.
                                    arP = Convert.ToInt16(OperObj.OperCode, optEnableAlignOfLocalVariables);
                                }
                                catch (ArgumentException)
                                {
                                    arP = Int32.MaxValue;
                                }
                                catch (OverflowException)
                                {
                                    arP = Int32.MaxValue;
                                }
                                catch (FormatException)
                                {
                                    arP = Int32.MaxValue;
                                }
                                if (arP == Int32.MaxValue)
                                    isAlNumString = true;
                            }

                            // Operands that are already bound are kept. Only unbound named
                            // operands are looked up by OperName in MasterID, and a miss is fatal.
                            if (isAlNumString && OperObj.RelIdent == null)
                            {
                                OperObj.RelIdent = MasterID.GetIdentifierByName(OperObj.OperName);
                                if (OperObj.RelIdent == null)
                                {
                                    return arg.Errors.ReportError(MasterID.fSrcLineOffset,
                                                                  string.Format(Messages.Parser_E1CA, OperObj.DumpData()));
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Prepares fully namespaced identifier name
        /// </summary>
        public static string MakeNamespaceIdent(string Namespace, string IdentifierName)
        {
            // Joins the two parts with a single dot after removing one trailing dot from Namespace
            // and one leading dot from IdentifierName. For example, ("A.B.", ".X") gives "A.B.X",
            // ("A", "X") gives "A.X", and ("A..", "X") gives "A..X" because only one dot is
            // removed.
            if (!string.IsNullOrEmpty(Namespace) && Namespace.EndsWith("."))
            {
                Namespace = Namespace.Substring(0, Namespace.Length - 1);
            }
            if (!string.IsNullOrEmpty(IdentifierName) && IdentifierName.StartsWith("."))
            {
                IdentifierName = IdentifierName.Substring(1);
            }

            // An empty or null namespace returns IdentifierName after its leading-dot trim, and
            // that value can itself be empty or null.
            if (string.IsNullOrEmpty(Namespace))
                return IdentifierName;
            // An empty IdentifierName with a non-empty namespace yields a trailing dot, for
            // example ("A", "") gives "A.".
            return string.Format("{0}.{1}", Namespace, IdentifierName);
        }
        /// <summary>
        /// Evaluates default parameters for function block type instances within VAR_PUBLIC and VAR_GLOBAL definition.
        /// </summary>
        public bool EvalDefautFunBlockParameters(ParserArguments arg)
        {
            // Tests every variable of the whole tree for all bits of mask 0x8010. Those whose
            // ConstValue is still null get SubEvalConstant evaluated in the scope of their parent
            // object. The first failing evaluation stops the pass with error E1CB.
            List<STVariable> fndVars = arg.GlobalRoot.GetTreeVars();
            Stack<STVariable> tmpStack = new Stack<STVariable>();
            foreach (STVariable v in fndVars)
            {
                if (CPD_Objs.HasAllBitSet(v.VarVisibility, 0x8010))
                {
                    if (v.ConstValue == null)
                    {
                        // The shared evaluation stack is cleared before each variable so that no
                        // operands left over from a previous evaluation affect the next one.
                        tmpStack.Clear();
                        if (!SubEvalConstant(v, tmpStack, v.ParentObject, arg))
                            return arg.Errors.ReportError(v.fSrcLineOffset,
                                                                string.Format(Messages.Parser_E1CB, v.PNazwa));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Removes all unused identifiers not exposed into symbol table within body scope.
        /// </summary>
        /// <returns>Returns True if succcess, otherwise returns False</returns>
        public bool RemoveUnusedMemberVariables(ParserArguments arg)
        {
            // Does nothing unless the optShowUnusedVariables bit is set in arg.OtherFlags. It then
            // prunes, in this order, user functions, function blocks and programs that have body
            // code and whose fSourceCodeInfo equals arg.SourceInfo, so objects from other sources
            // are left alone.
            arg.Errors.PushErrorFlag();

            if (CPD_Objs.HasBitSet(arg.OtherFlags, optShowUnusedVariables))
            {
                List<STFunction> fnll = arg.GlobalRoot.GetTreeUserFunctions();
                foreach (STFunction ob in fnll)
                {
                    if (ob.fBodyCode != null && ob.fSourceCodeInfo == arg.SourceInfo)
                    {
                        if (!SubMarkAndRemoveUnusedMembers(ob, arg))
                            return arg.Errors.ReportError(ob.fSrcLineOffset,
                                                          string.Format(Messages.Parser_E1CC, ob.PNazwa));
                    }
                }
                List<STFunctionBlock> fbll = arg.GlobalRoot.GetTreeFunBlocks();
                foreach (STFunctionBlock ob in fbll)
                {
                    if (ob.fBodyCode != null && ob.fSourceCodeInfo == arg.SourceInfo)
                    {
                        // Function blocks with any bit of mask 0x45 set in fbFunBlkParams are
                        // skipped entirely and keep all their members.
                        if (!CPD_Objs.HasBitSet(ob.fbFunBlkParams, 0x45))
                            if (!SubMarkAndRemoveUnusedMembers(ob, arg))
                                return arg.Errors.ReportError(ob.fSrcLineOffset,
                                                              string.Format(Messages.Parser_E1CD, ob.PNazwa));
                    }
                }
                List<STProgram> pgll = arg.GlobalRoot.GetTreePrograms();
                foreach (STProgram ob in pgll)
                {
                    if (ob.fBodyCode != null && ob.fSourceCodeInfo == arg.SourceInfo)
                    {
                        if (!SubMarkAndRemoveUnusedMembers(ob, arg))
                            return arg.Errors.ReportError(ob.fSrcLineOffset,
                                                          string.Format(Messages.Parser_E1CE, ob.PNazwa));
                    }
                }
            }
            // Hints and warnings from the pruning do not fail the pass; only a recorded error
            // does.
            return !arg.Errors.PopErrorFlag();
        }

        /// <summary>
        /// Removes member identifiers not exposed into symbol table within scope of function, function block or program.
        /// </summary>
        public bool SubMarkAndRemoveUnusedMembers(STIdentifier ident, ParserArguments arg)
        {
            // Counts references to every descendant of ident from memory operands of call
            // instructions in its body. It then acts on direct variable members with a zero count:
            // members marked by mask 0x100004 or having '?' in their name are deleted, and all
            // others get hint H003. The only return statement in the method yields true.
            Dictionary<STIdentifier, int> currIdentList = new Dictionary<STIdentifier, int>();

            // Init references counter
            List<STIdentifier> uns = new List<STIdentifier>();
            ident.TreeToLinearList(uns);
            // The first entry of the flattened list gets no counter. Every other entry must be
            // distinct, because Dictionary.Add throws on a repeated key.
            uns.RemoveAt(0);
            for (int x = 0; x < uns.Count; x++)
            {
                currIdentList.Add(uns[x], 0);
            }
            uns.Clear();
            int i;

            // Obtains body scope code and fills list or identifiers.
            foreach (VMInstruction InstrObj in ident.fBodyCode.InstrLst)
            {
                if (InstrObj.InstrType == VMInstrType.itCallFunction && InstrObj.Operands != null)
                {
                    foreach (VMOperand OperObj in InstrObj.Operands)
                    {
                        if (OperObj.OperType == VMOperandType.otMemoryRef)
                        {
                            if (OperObj.RelIdent != null)
                            {
                                STIdentifier xid = OperObj.RelIdent;
                                // A reference counts for the bound identifier and for each
                                // ancestor up to, but not including, ident. For example, an
                                // operand bound to field x of local s increments x, then s, and
                                // stops when the parent reached is ident. The walk also stops at a
                                // null parent.
                                do
                                {
                                    if (currIdentList.ContainsKey(xid))
                                    {
                                        i = currIdentList[xid] + 1;
                                        currIdentList[xid] = i;
                                    }
                                    xid = xid.ParentObject;
                                    if (xid == null)
                                        break;
                                } while (xid != ident) ;
                            }
                            else
                            {
                                // A memory operand with no bound identifier cannot be counted. It
                                // only warns, using offset 0.
                                arg.Errors.ReportWarning(0,
                                                         string.Format(Messages.Parser_W053, InstrObj.InstrToText, OperObj.OperName)
                                                        );
                            }
                        }
                    }
                }
            }
            List<STIdentifier> toDelete = new List<STIdentifier>();
            {
                {
                    {
                        {
                            // Store identifiers that should be unused.
                            {
                                int k;
                                STIdentifier bkt;
                                STVariable mhr;
                                for (k = 0; k < ident.MembersCount; k++)
                                {
                                    bkt = ident.Members[k];
                                    // The indexer throws KeyNotFoundException if a direct member
                                    // is missing from the flattened list. Only variables that were
                                    // never referenced are considered.
                                    if (currIdentList[bkt] == 0 && bkt.TypeCat == STTypeCat.tcVariable)
                                    {
                                        mhr = bkt as STVariable;
                                        // Variables with a '?' in the name, such as the copies
                                        // made by InsertInLineFunCode, or with bits of mask
                                        // 0x100004 set are deleted. Every other unreferenced
                                        // variable stays and is only reported as a hint.
                                        if (CPD_Objs.HasBitSet(mhr.VarVisibility, 0x100004) ||
                                            mhr.Nazwa.IndexOf('?') != -1)
                                        {
                                            toDelete.Add(mhr);
                                        }
                                        else
                                        {
                                            arg.Errors.ReportHint(bkt.fSrcLineOffset,
                                                                 string.Format(Messages.Parser_H003, bkt.PNazwa));
                                        }
                                    }
                                }
                            }
                            {
                                // Deletion waits until the scan over ident.Members has finished,
                                // because removing members during that indexed loop would shift
                                // the entries and skip some of them.
                                while (toDelete.Count > 0)
                                {
                                    DeleteIdentFromParentAndInitCode(toDelete[0], ident, arg);
                                    toDelete.RemoveAt(0);
                                }
                                return true;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes identifier references occuring in Member array and pertained initialization code.
        /// </summary>
        public void DeleteIdentFromParentAndInitCode(STIdentifier RemIdent, STIdentifier MasterID, ParserArguments arg)
        {
            // Removes RemIdent from MasterID's members and then deletes every call instruction of
            // MasterID's init code that has a memory operand bound to RemIdent. The loop condition
            // checks fInitCode for null on every pass, so with no init code only the member
            // removal happens.
            MasterID.Members.Remove(RemIdent);
            for (int z = 0; MasterID.fInitCode == null ? false : z < MasterID.fInitCode.InstrLst.Count; z++)
            {
                VMInstruction InstrObj = MasterID.fInitCode.InstrLst[z];
                if (InstrObj.InstrType == VMInstrType.itCallFunction)
                {
                    for (int y = 0; y < InstrObj.Operands.Count; y++)
                    {
                        VMOperand OperObj = InstrObj.Operands[y];
                        if (OperObj.OperType == VMOperandType.otMemoryRef && OperObj.RelIdent == RemIdent)
                        {
                            // After RemoveAt the next instruction moves into slot z, so z-- with
                            // break makes the loop check that slot again. For example, with [A, B,
                            // C] where B references RemIdent, B is removed at z=1 and C, now at
                            // index 1, is checked next.
                            MasterID.fInitCode.InstrLst.RemoveAt(z);
                            z--; break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests whether implicity const type conversion from string type to another type is possible.
        /// </summary>
        public static bool CanImplictConstantToType(STAbstractType RequiredType, KeyValPair StalaTyp, ParserArguments arg)
        {
            // Decides whether constant StalaTyp can be retyped implicitly to RequiredType by
            // comparing type categories, allocation sizes and the parsed value. On success
            // StalaTyp.Value and TypeVal are rewritten in place; every false return leaves
            // StalaTyp unchanged.
            CategoryType catev = arg.GlobalRoot.GetCategoryType(RequiredType);
            CategoryType secv = arg.GlobalRoot.GetCategoryType(StalaTyp.TypeVal);
            // The same-category rule applies only to constants that are not strongly typed. All
            // "$DEFAULT.BOOL" name tests in this method are case-insensitive under the current
            // culture.
            if (catev == secv && !STLangHelper.IsStronglyTypedConst(StalaTyp.Value))
            {
                // A constant typed "$DEFAULT.BOOL" in the UINT category is retyped only if its
                // text parses as a long integer.
                if (secv == CategoryType.ctUINTType && StalaTyp.TypeVal.PNazwa.Equals("$DEFAULT.BOOL", StringComparison.CurrentCultureIgnoreCase))
                {
                    long gyk;
                    if (ParseLInt(StalaTyp.Value, out gyk, arg.GlobalRoot))
                    {
                        StalaTyp.Value = STLangHelper.RetypeTypedConst(StalaTyp.Value, RequiredType);
                        StalaTyp.TypeVal = RequiredType;
                        return true;
                    }
                    else
                        return false;
                }
                else
                {
                    // Other same-category constants are retyped only when they widen. For example,
                    // a 1-byte constant goes to a 2-byte type, while equal sizes fall through to
                    // false.
                    if (RequiredType.fAllocSize > StalaTyp.TypeVal.fAllocSize)
                    {
                        StalaTyp.Value = STLangHelper.RetypeTypedConst(StalaTyp.Value, RequiredType);
                        StalaTyp.TypeVal = RequiredType;
                        return true;
                    }
                }
            }
            else
            {
                //Real - Any
                if(catev == CategoryType.ctREALType && STUtils.IsNumType(secv) && !StalaTyp.TypeVal.PNazwa.Equals("$DEFAULT.BOOL", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Any numeric category other than the "$DEFAULT.BOOL" type converts to a REAL
                    // category type, strongly typed or not. The value text is first rewritten from
                    // its int parse, or failing that its long parse, and it is retyped unchanged
                    // when neither parse succeeds.
                    int parinta;
                    if (ParseInt(StalaTyp.Value, out parinta, arg.GlobalRoot))
                    {

                        StalaTyp.Value = STLangHelper.RetypeValueConstAsVal(StalaTyp.Value, parinta.ToString());
                    }
                    else
                    {
                        long lait;
                        if (ParseLInt(StalaTyp.Value, out lait, arg.GlobalRoot))
                        {

                            StalaTyp.Value = STLangHelper.RetypeValueConstAsVal(StalaTyp.Value, lait.ToString());
                        }
                    }
                    StalaTyp.Value = STLangHelper.RetypeTypedConst(StalaTyp.Value, RequiredType);
                    StalaTyp.TypeVal = RequiredType;
                    return true;
                }
                else
                    if (catev == CategoryType.ctUINTType && secv == CategoryType.ctINTType &&
                        !StalaTyp.TypeVal.PNazwa.Equals("$DEFAULT.BOOL", StringComparison.CurrentCultureIgnoreCase))
                {
                    // INT to UINT when the target is at least as large: both sizes must be
                    // non-zero and the value must parse and be non-negative, so for example -1 is
                    // refused.
                    if (RequiredType.fAllocSize >= StalaTyp.TypeVal.fAllocSize &&
                        RequiredType.fAllocSize != 0 && StalaTyp.TypeVal.fAllocSize != 0 &&
                        !STLangHelper.IsStronglyTypedConst(StalaTyp.Value))
                    {
                        long gl;
                        if (ParseLInt(StalaTyp.Value, out gl, arg.GlobalRoot))
                        {
                            if (gl >= 0)
                            {
                                StalaTyp.Value = STLangHelper.RetypeTypedConst(StalaTyp.Value, RequiredType);
                                StalaTyp.TypeVal = RequiredType;
                                return true;
                            }
                        }
                    }
                    else
                        if (RequiredType.fAllocSize < StalaTyp.TypeVal.fAllocSize &&
                            RequiredType.fAllocSize != 0 && StalaTyp.TypeVal.fAllocSize != 0 &&
                            !STLangHelper.IsStronglyTypedConst(StalaTyp.Value))
                    {
                        // INT to a smaller UINT: wrt gets the upper limit set in the switch for
                        // target sizes 1, 2 and 4. Any other size leaves wrt at 0 and refuses the
                        // conversion. For example, a 2-byte constant 200 going to a 1-byte type is
                        // checked against 0..0xFF with CheckOverflowInRange.
                        long gl;
                        if (ParseLInt(StalaTyp.Value, out gl, arg.GlobalRoot))
                        {
                            long wrt = 0;
                            switch (RequiredType.fAllocSize)
                            {
                                case 1: wrt = 0xFF; break;
                                case 2: wrt = 0xFFFF; break;
                                case 4: wrt = 0xFFFFFF; break;
                            }
                            if (gl >= 0 && wrt > 0 && !STUtils.CheckOverflowInRange(gl, 0, wrt))
                            {
                                StalaTyp.Value = STLangHelper.RetypeTypedConst(StalaTyp.Value, RequiredType);
                                StalaTyp.TypeVal = RequiredType;
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    //UInt - Int implicit retype rule
                    if (catev == CategoryType.ctINTType && secv == CategoryType.ctUINTType &&
                        !StalaTyp.TypeVal.PNazwa.Equals("$DEFAULT.BOOL", StringComparison.CurrentCultureIgnoreCase) &&
                        RequiredType.fAllocSize >= StalaTyp.TypeVal.fAllocSize && RequiredType.fAllocSize != 0 && StalaTyp.TypeVal.fAllocSize != 0 &&
                        !STLangHelper.IsStronglyTypedConst(StalaTyp.Value))
                    {
                        // UINT to INT is allowed only when the target is at least as large, both
                        // sizes are non-zero, the constant is not strongly typed and the value
                        // parses as a non-negative long.
                        long gl;
                        if (ParseLInt(StalaTyp.Value, out gl, arg.GlobalRoot) && gl >= 0)
                        {
                            StalaTyp.Value = STLangHelper.RetypeTypedConst(StalaTyp.Value, RequiredType);
                            StalaTyp.TypeVal = RequiredType;
                            return true;
                        }
                    }
                }
            }
            // Every other combination of categories, sizes or values is refused.
            return false;
        }
        /// <summary>
        /// Adds retain/persistency control variables to the list of global variables.
        /// </summary>
        public bool AddRetainControlVariables(ParserArguments arg)
        {
            // At the first global variable with visibility bit 1 set, creates three control
            // globals: a WORD status result, a WORD status mask with constant WORD#0004 and a BOOL
            // decision variable. The method then returns, so they are created once however many
            // such globals exist. With no such global nothing is added and the result is true.
            int index;
            foreach (STVariable item in arg.GlobalRoot.GetGlobalVarList())
            {
                if (CPD_Objs.HasBitSet(item.VarVisibility, 1))
                {
                    arg.ClearVarTypes();

                    arg.RetainCtrl.StatusWordResult = new STVariable();
                    // The uniquely generated name contains '?' characters and is stored in
                    // arg.RetainCtrl, which keeps the reference for later use.
                    arg.RetainCtrl.StatusWordResult.Nazwa = STUtils.GetUniqId("?STATUS_RESULT?");
                    arg.RetainCtrl.StatusWordResult.VarTypeAsString = "WORD";
                    arg.RetainCtrl.StatusWordResult.VarType = arg.GlobalRoot.QueryGlobalNameType(
                                                                  arg.RetainCtrl.StatusWordResult.VarTypeAsString,
                                                                  out index
                                                              ) as STAbstractType;
                    // eiAmbiguousName from the lookup is reported as an existing identifier, separate
                    // from the unknown-type case.
                    if (arg.RetainCtrl.StatusWordResult.VarType == null && index != (int)STIdentError.eiAmbiguousName)
                    {
                        return arg.Errors.ReportStandardError(0,
                                                              STStandardErrors.seUnknowDataType,
                                                              arg.RetainCtrl.StatusWordResult.VarTypeAsString);
                    }
                    // The ambiguous-name status from the lookup is reported as an existing
                    // identifier, separately from the unknown-type case above.
                    if (index == (int)STIdentError.eiAmbiguousName)
                    {
                        return arg.Errors.ReportStandardError(0,
                                                              STStandardErrors.seSuchIdentifierIsAlreadyDefined,
                                                              arg.RetainCtrl.StatusWordResult.VarTypeAsString);
                    }
                    // The short type name "WORD" is replaced by the type's PNazwa, and the
                    // allocation size is taken from the type object.
                    arg.RetainCtrl.StatusWordResult.VarTypeAsString = arg.RetainCtrl.StatusWordResult.VarType.PNazwa;
                    arg.RetainCtrl.StatusWordResult.fAllocSize = arg.RetainCtrl.StatusWordResult.VarType.fAllocSize;
                    // The optEnable4ByteModeForArm bit is added to the visibility.
                    // InsertInLineFunCode rejects actual parameters that carry this bit.
                    arg.RetainCtrl.StatusWordResult.VarVisibility |= optEnable4ByteModeForArm;
                    if (!arg.AddFndVar(arg.RetainCtrl.StatusWordResult))
                        return arg.Errors.ReportError(0,
                                                      string.Format(Messages.Parser_E1CF,
                                                                    arg.RetainCtrl.StatusWordResult));

                    arg.RetainCtrl.StatusMaskWord = new STVariable();
                    arg.RetainCtrl.StatusMaskWord.Nazwa = STUtils.GetUniqId("?STATUS_MASK?");
                    arg.RetainCtrl.StatusMaskWord.VarTypeAsString = "WORD";
                    arg.RetainCtrl.StatusMaskWord.VarType = arg.GlobalRoot.QueryGlobalNameType(
                                                                  arg.RetainCtrl.StatusMaskWord.VarTypeAsString,
                                                                  out index
                                                              ) as STAbstractType;
                    if (arg.RetainCtrl.StatusMaskWord.VarType == null && index != (int)STIdentError.eiAmbiguousName)
                    {
                        return arg.Errors.ReportStandardError(0,
                                                              STStandardErrors.seUnknowDataType,
                                                              arg.RetainCtrl.StatusMaskWord.VarTypeAsString);
                    }
                    if (index == (int)STIdentError.eiAmbiguousName)
                    {
                        return arg.Errors.ReportStandardError(0,
                                                              STStandardErrors.seSuchIdentifierIsAlreadyDefined,
                                                              arg.RetainCtrl.StatusMaskWord.VarTypeAsString);
                    }
                    arg.RetainCtrl.StatusMaskWord.VarTypeAsString = arg.RetainCtrl.StatusMaskWord.VarType.PNazwa;
                    arg.RetainCtrl.StatusMaskWord.fAllocSize = arg.RetainCtrl.StatusMaskWord.VarType.fAllocSize;
                    arg.RetainCtrl.StatusMaskWord.VarVisibility |= optEnable4ByteModeForArm;
                    // The constant text is set before registration. After the merge it supplies
                    // the value for the generated init code of the mask.
                    arg.RetainCtrl.StatusMaskWord.ConstValue = "WORD#0004";
                    if (!arg.AddFndVar(arg.RetainCtrl.StatusMaskWord))
                        return arg.Errors.ReportError(0,
                                                      string.Format(Messages.Parser_E1CF,
                                                                    arg.RetainCtrl.StatusMaskWord));

                    arg.RetainCtrl.DecisionVariable = new STVariable();
                    // The decision variable follows the same creation, lookup and registration
                    // steps with type "BOOL" and no constant value.
                    arg.RetainCtrl.DecisionVariable.Nazwa = STUtils.GetUniqId("?EXEC_CTRL?");
                    arg.RetainCtrl.DecisionVariable.VarTypeAsString = "BOOL";
                    arg.RetainCtrl.DecisionVariable.VarType = arg.GlobalRoot.QueryGlobalNameType(
                                                                  arg.RetainCtrl.DecisionVariable.VarTypeAsString,
                                                                  out index
                                                              ) as STAbstractType;
                    if (arg.RetainCtrl.DecisionVariable.VarType == null && index != (int)STIdentError.eiAmbiguousName)
                    {
                        return arg.Errors.ReportStandardError(0,
                                                              STStandardErrors.seUnknowDataType,
                                                              arg.RetainCtrl.DecisionVariable.VarTypeAsString);
                    }
                    if (index == (int)STIdentError.eiAmbiguousName)
                    {
                        return arg.Errors.ReportStandardError(0,
                                                              STStandardErrors.seSuchIdentifierIsAlreadyDefined,
                                                              arg.RetainCtrl.DecisionVariable.VarTypeAsString);
                    }
                    arg.RetainCtrl.DecisionVariable.VarTypeAsString = arg.RetainCtrl.DecisionVariable.VarType.PNazwa;
                    arg.RetainCtrl.DecisionVariable.fAllocSize = arg.RetainCtrl.DecisionVariable.VarType.fAllocSize;
                    arg.RetainCtrl.DecisionVariable.VarVisibility |= optEnable4ByteModeForArm;
                    if (!arg.AddFndVar(arg.RetainCtrl.DecisionVariable))
                        return arg.Errors.ReportError(0,
                                                      string.Format(Messages.Parser_E1CF, 
                                                                    arg.RetainCtrl.DecisionVariable));
                    // All three variables are registered through AddFndVar first and then merged
                    // into the global variables in one step; a failed merge stops the pass with
                    // error E1D0.
                    if (!arg.GlobalRoot.MergeGlobalVariables(arg))
                        return arg.Errors.ReportError(0,
                                                      Messages.Parser_E1D0);

                    // Init code for the mask is generated only after the merge. It is built from a
                    // KeyValPair of the constant text and the WORD type and written into the
                    // variable's own fInitCode, which is created here when it is absent.
                    KeyValPair kvp = new KeyValPair(arg.RetainCtrl.StatusMaskWord.ConstValue,
                                                    arg.RetainCtrl.StatusMaskWord.VarType);
                    if (arg.RetainCtrl.StatusMaskWord.fInitCode == null)
                    {
                        arg.RetainCtrl.StatusMaskWord.fInitCode = new VMInstrList();
                    }
                    if (!InitTypeValue(arg.RetainCtrl.StatusMaskWord,
                                       kvp,
                                       arg,
                                       arg.RetainCtrl.StatusMaskWord,
                                       arg.RetainCtrl.StatusMaskWord.fInitCode,
                                       arg.RetainCtrl.StatusMaskWord.fSrcLineOffset))
                    {
                        // InitTypeValue reports its own failures, so false is returned without a
                        // further message.
                        return false;
                    }
                    return true;
                }
            }
            return true;
        }
    }
}
