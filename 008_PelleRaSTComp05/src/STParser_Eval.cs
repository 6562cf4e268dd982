/*
 * Generates virtual-machine instructions that compute the address of a Structured Text designator,
 * such as a plain name, an indexed array element or a member access, by walking its expression
 * tree. Identifier nodes resolve the name through MasterID, then the global root, then members
 * inherited from a variable's struct, function-block or program type. Operator nodes first recurse
 * into their first child and then add an offset. Every step appends to StoreResult and adds to the
 * one address variable that all recursive calls share by reference, so the leftmost identifier
 * creates or seeds it and later steps only increment it. resultType carries the type reached so
 * far from one step to the next. Failures are reported to arg.Errors, and the result of that
 * report is what the method returns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PelleRa.STComp05 {
    //using PelleRa.SADlgForms.DlgForms;
    //using EnumTypes = List<IntDefinedEnum>;

    public partial class STParser {

        /// <summary>
        /// Based on an expression tree, evaluate the address value.
	    ///	\param MasterID   Parent object: program, function block or function.
        /// \param id_node    The expression node to be evaluated.
        /// \param arg        ParserArguments: context carrying data to parse.
        /// \param AllowFromRoot  true to allow, false to suppress searching in global program's scope.
        /// \param StoreResult    Parsing function stores a result of parsing in this list
        ///	\param destAddr       \p Input address for further reference if == null or result of parsing
        ///	with reference to \p MasterID.
        /// \param resultType   Type of the evaluated expression.
        /// \return true if it succeeds, false if it fails.
        /// </summary>
        public bool EvalAddressIdentifierByTree(STIdentifier MasterID, ExpressionNode id_node, ParserArguments arg, bool AllowFromRoot, VMInstrList StoreResult,
                                                ref STVariable destAddr, out STAbstractType resultType) {
            STIdentifier id;
            resultType = null;
            // Only identifier and operator tokens emit code; any other token type leaves destAddr
            // untouched, keeps resultType null and falls through to the final return true.
            switch (id_node.Data.Typ) {
                default:
                    break;

                case STTokenType.ttIdentifier: {
                        String id_name = id_node.Data.Tekst;
                        // Lookup order is a member of MasterID first, then a global name from
                        // arg.GlobalRoot only when AllowFromRoot is true; the index imem returned
                        // by the global query is not used here.
                        id = MasterID.QueryMemberName(id_name);
                        if (id == null) {
                            int imem;
                            if (AllowFromRoot) {
                                id = arg.GlobalRoot.QueryGlobalNameType(id_name, out imem);
                            }
                        }
                        // deeper lookup for inheriting function blocks and structs with the same names:
                        if (id == null) {
                            // When MasterID is itself a variable, the name may belong to its
                            // declared struct, function-block or program type without having been
                            // copied into the instance yet; the errors reported in this block do
                            // not return, so the null check further down still decides the
                            // outcome.
                            STVariable m_var = MasterID as STVariable;
                            if (m_var != null) {
                                if (m_var.VarType == null) {
                                    // A variable whose type was never resolved is reported using
                                    // the type's text, and with no type to search, id stays null.
                                    arg.Errors.ReportStandardError(id_node.Data.LiniaKodu, STStandardErrors.EM_VAR_TYPE_IS_NOT_DEFINED, m_var.VarTypeAsString);
                                }
                                else if (CPD_Objs.HasRequiedType(m_var.VarType.TypeCat, STTypeCat.tcStructType, STTypeCat.tcFunctionBlock, STTypeCat.tcProgram)) {
                                    STVariable inheritVar = (m_var.VarType.QueryMemberName(id_name)) as STVariable;
                                    if (inheritVar != null) {
                                        // Members of the type are copied into the instance before
                                        // the name is queried again on MasterID; if copying fails
                                        // the error is reported, yet the second query still runs
                                        // and may still yield null.
                                        if (!arg.GlobalRoot.InheritMembersForInstanceEx(m_var.VarType, MasterID, arg.Errors, id_node.Data.LiniaKodu, 1)) {
                                            arg.Errors.ReportError(id_node.Data.LiniaKodu, string.Format(Messages.Parser_E1D9, MasterID.PNazwa, m_var.VarType.PNazwa));
                                        }
                                        id = MasterID.QueryMemberName(id_name);
                                    }
                                    else {
                                        arg.Errors.ReportError(id_node.Data.LiniaKodu, string.Format(Messages.Parser_E278, m_var.VarType.PNazwa, id_name));
                                    }
                                }
                                else {
                                    arg.Errors.ReportError(id_node.Data.LiniaKodu, Messages.Parser_E277);
                                }
                            }
                        }

                        // Reached when every lookup above came back empty; the message names
                        // MasterID, or the word global when it is null.
                        if (id == null) {
                            return arg.Errors.ReportError(id_node.Data.LiniaKodu, String.Format(Messages.Parser_E26D, id_name, MasterID == null ? "global" : MasterID.PNazwa));
                        }
                        // ID found:

                        // result type: is the result of expression containing identifiers
                        STVariable mId = id as STVariable;
                        // Only variables supply a result type, so for any other identifier
                        // resultType stays null. A destAddr that arrives non-null is reused as is,
                        // which means only the first identifier of a chain creates the address
                        // variable.
                        if (mId != null) resultType = mId.VarType;

                        // create temporary address variable:
                        if(destAddr == null && !CreateAddressingVariable(ref destAddr, MasterID, arg, id_node.Data.LiniaKodu))
                            return arg.Errors.ReportError(id_node.Data.LiniaKodu, string.Format(Messages.Parser_E27D, MasterID.PNazwa));

                        // check flags: if variable is a type-member of MasterID then ignore flag KKPVARIABLE_INPUT, _INOUT, _OUTPUT
                        // directly defined in variable - this is global namespace - treat it like local variable
                        if (id.ParentObject == MasterID) {
                            // element is a local variable of type input, input-output or output:
                            VMInstruction store_addr_instr = new VMInstruction();
                            // A member owned directly by MasterID is addressed in three steps:
                            // DPSTO on destAddr, then the member's offset loaded into a separate
                            // variable, then that offset added to destAddr.
                            store_addr_instr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "DPSTO");
                            store_addr_instr.InstrType = VMInstrType.itStandard;
                            store_addr_instr.fSrcLineOffset = id_node.Data.LiniaKodu;
                            store_addr_instr.fSourceCodeInfo = MasterID.fSourceCodeInfo;

                            store_addr_instr.Operands.Add(new VMOperand(destAddr.RNazwa(MasterID.PNazwa), null, destAddr));
                            StoreResult.AddInstr(store_addr_instr);
                            STVariable varNameOff = null;
                            // Keeping the offset in its own addressing variable means destAddr
                            // changes only through the .INCOFF that follows.
                            if (!CreateAddressingVariable(ref varNameOff, MasterID, arg, id_node.Data.LiniaKodu)) {
                                return arg.Errors.ReportError(id_node.Data.LiniaKodu, string.Format(Messages.Parser_E27D, MasterID.PNazwa));
                            }
                            store_addr_instr = new VMInstruction();
                            store_addr_instr.InstrType = VMInstrType.itDirective;
                            store_addr_instr.InstrName = ".LOADOFF";
                            store_addr_instr.fSrcLineOffset = id_node.Data.LiniaKodu;
                            store_addr_instr.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                            store_addr_instr.Operands.Add(new VMOperand(varNameOff.RNazwa(MasterID.PNazwa), null, varNameOff));
                            // .LOADOFF takes the variable to fill first and the identifier whose
                            // offset is loaded second.
                            store_addr_instr.Operands.Add(new VMOperand(id.PNazwa, null, id));
                            StoreResult.AddInstr(store_addr_instr);
                            store_addr_instr = new VMInstruction();
                            store_addr_instr.InstrType = VMInstrType.itDirective;
                            // .INCOFF adds the offset held in varNameOff to destAddr; the array
                            // and member branches below end with the same pattern.
                            store_addr_instr.InstrName = ".INCOFF";
                            store_addr_instr.fSrcLineOffset = id_node.Data.LiniaKodu;
                            store_addr_instr.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                            store_addr_instr.Operands.Add(new VMOperand(destAddr.RNazwa(MasterID.PNazwa), null, destAddr));
                            store_addr_instr.Operands.Add(new VMOperand(varNameOff.RNazwa(MasterID.PNazwa), null, varNameOff));
                            StoreResult.AddInstr(store_addr_instr);
                        }
                        else {
                            // An identifier outside MasterID is accepted only as a structure,
                            // whose offset is loaded directly into destAddr; any other category
                            // is reported as a source error.
                            switch (id.TypeCat) {
                                // Unlike the local case, the structure's offset is loaded straight
                                // into destAddr by .LOADOFF, with no DPSTO and no separate .INCOFF
                                // step.
                                case STTypeCat.tcStructure:
                                    VMInstruction var_addr_instr = new VMInstruction();
                                    var_addr_instr.InstrType = VMInstrType.itDirective;
                                    var_addr_instr.InstrName = ".LOADOFF";
                                    var_addr_instr.fSrcLineOffset = id_node.Data.LiniaKodu;
                                    var_addr_instr.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                    var_addr_instr.Operands.Add(new VMOperand(destAddr.RNazwa(MasterID.PNazwa), null, destAddr));
                                    var_addr_instr.Operands.Add(new VMOperand(id.PNazwa, null, id));
                                    StoreResult.AddInstr(var_addr_instr);
                                    break;
                                default:
                                    return arg.Errors.ReportError(id_node.Data.LiniaKodu, "Unsupported identifier category: " + id.TypeCat);
                            }
                        }
                        break;
                    }

                case STTokenType.ttOperator: {
                        // evaluate operators that are for dereferencing addresses:
                        if (id_node.Data.Tekst.Equals("[]") == true) {
                            // The array expression is the first child and is evaluated before any
                            // index, so destAddr already holds the array's start and resultType
                            // its type when index code is emitted.
                            bool eval_Ok = EvalAddressIdentifierByTree(MasterID, id_node.FirstChildNode, arg, AllowFromRoot, StoreResult, ref destAddr, out resultType);
                            if (!eval_Ok) {
                                return arg.Errors.ReportError(id_node.FirstChildNode.Data.LiniaKodu, String.Format(Messages.Parser_E26E, id_node.FirstChildNode.ToStringExpr()));
                            }
                            if (resultType == null) {
                                return arg.Errors.ReportError(id_node.FirstChildNode.Data.LiniaKodu, String.Format(Messages.Parser_E26F, id_node.FirstChildNode.ToStringExpr()));
                            }
                            // Only an array type can be indexed; a missing type and a non-array
                            // type are reported with separate messages.
                            STArrayType m_array = resultType as STArrayType;
                            if (m_array == null) {
                                return arg.Errors.ReportError(id_node.FirstChildNode.Data.LiniaKodu, String.Format(Messages.Parser_E174, id_node.FirstChildNode.ToStringExpr()));
                            }
                            // Children after the first are the indexes, so ch_nod_cnt is both the
                            // index count and the position of the last index, and levels_cnt is
                            // the last dimension. Both count down together, pairing the last index
                            // with the last dimension. The index count must equal the dimension
                            // count, so a[i, j] on ARRAY[1..3, 0..4] gives Nodes.Count 3,
                            // ch_nod_cnt 2 and levels_cnt 1.
                            Int32 ch_nod_cnt = id_node.Nodes.Count - 1;
                            Int32 levels_cnt = m_array.Levels.Count - 1;
                            // check number of nodes:
                            if (m_array.Levels.Count != ch_nod_cnt) {
                                return arg.Errors.ReportError(id_node.Data.LiniaKodu, String.Format(Messages.Parser_E291, ch_nod_cnt, m_array.Levels.Count));
                            }

                            // m_result accumulates the linear element index across the loop.
                            // m_constVal keeps the INT type that the dimension constants reuse
                            // after the first pass.
                            STVariable m_result = null;
                            KeyValPair m_constVal = null;
                            // calculate index:
                            do {
                                STVariable m_descend = new STVariable();
                                // Each index gets its own uniquely named temporary registered in
                                // MasterID, so the code for one index cannot overwrite another's
                                // value.
                                m_descend.Nazwa = STUtils.GetUniqId("?ARIDX?");
                                // After indexing, the designator has the array's element type,
                                // whatever the number of indexes.
                                resultType = m_array.TypeOf; // result item type
                                // A failed registration returns false without a further message;
                                // RegisterMemberEx itself receives arg.Errors.
                                if (!MasterID.RegisterMemberEx(m_descend, arg.Errors, id_node.FirstChildNode.Data.LiniaKodu)) {
                                    return false;
                                }
                                // GH-966
                                m_descend.VarVisibility &= ~0x00200000;
                                // Errors from the constant-evaluation attempt go to a throwaway
                                // list. An index that is not constant is still valid and only
                                // loses the compile-time range check. The original list is
                                // restored on both outcomes.
                                LocationList old_err_list = arg.Errors;
                                arg.Errors = new LocationList();
                                // Constant evaluation works on a clone of the index tree, so the
                                // original node stays intact for the code generation below.
                                ExpressionNode exprIndexNode = id_node.Nodes[ch_nod_cnt].CloneTreeFromSelf();
                                STVariable m_idxVar = new STVariable();
                                // verify ranges only for constants:
                                KeyValPair m_constIdx;
                                Int32 nConstIdx;
                                if (this.EvalExpressionTreeToConst(exprIndexNode, m_idxVar, MasterID,
                                                                   new Stack<STVariable>(), arg,
                                                                   out m_constIdx, out nConstIdx)) {
                                    arg.Errors = old_err_list;
                                    Int32 idx_value;
                                    // A constant index that parses as an integer is checked
                                    // inclusively against the current dimension's bounds. With
                                    // bounds 0..4, index 5 or -1 is rejected; an index that does
                                    // not parse skips the check.
                                    if (ParseInt(m_constIdx.Value, out idx_value, arg.GlobalRoot)) {
                                        if (idx_value < m_array.Levels[levels_cnt].LowBoundAsInt
                                            || idx_value > m_array.Levels[levels_cnt].UprBoundAsInt) {
                                            return arg.Errors.ReportError(id_node.Nodes[ch_nod_cnt].Data.LiniaKodu,
                                                String.Format(Messages.Parser_E251,
                                                    idx_value, m_array.Levels[levels_cnt].LowBoundAsInt, m_array.Levels[levels_cnt].UprBoundAsInt));
                                        }
                                    }
                                }
                                else {
                                    arg.Errors = old_err_list;
                                }
                                // Code for the index is generated into m_descend whether or not it
                                // was constant, and m_descend.VarType then decides whether the
                                // index is accepted.
                                if (!this.MakeCodeFromExpressionTree(id_node.Nodes[ch_nod_cnt], ref m_descend, arg, MasterID, StoreResult, true)) {
                                    return arg.Errors.ReportError(id_node.Nodes[ch_nod_cnt].Data.LiniaKodu, Messages.Parser_E175);
                                }
                                // The index must have the default namespace's INT type, compared
                                // case-insensitively against the type name; any other type is an
                                // error.
                                if (m_descend.VarType.PNazwa.Equals(MakeNamespaceIdent(fDefNamespace, "INT"),
                                                                           StringComparison.CurrentCultureIgnoreCase)) {
                                    VMInstruction instr_descend_idx = new VMInstruction();
                                    // CEAC receives the index variable, the dimension's lower
                                    // bound and its span (upper minus lower), each bound passed as
                                    // an INT constant variable. For bounds 0..4 the constants are
                                    // 0 and 4; for 1..3 they are 1 and 2.
                                    instr_descend_idx.InstrName = MakeNamespaceIdent(fVMSysNamespace, "CEAC");
                                    instr_descend_idx.fSrcLineOffset = id_node.Data.LiniaKodu;
                                    instr_descend_idx.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                    instr_descend_idx.Operands.Add(new VMOperand(m_descend.RNazwa(MasterID.PNazwa), null, m_descend));
                                    m_constVal = new KeyValPair();
                                    m_constVal.TypeVal = arg.GlobalRoot.QueryGlobalNameType("INT", out nConstIdx, STTypeCat.tcBuildInType) as STAbstractType;
                                    m_constVal.Value = m_array.Levels[levels_cnt].LowBoundAsInt.ToString();
                                    STVariable m_constVar;
                                    if (!this.GetConstVariableFor(m_constVal, MasterID, id_node.FirstChildNode.Data.LiniaKodu, arg, out m_constVar)) {
                                        return arg.Errors.ReportError(id_node.FirstChildNode.Data.LiniaKodu, Messages.Parser_E176);
                                    }
                                    instr_descend_idx.Operands.Add(new VMOperand(m_constVar.RNazwa(MasterID.PNazwa), null, m_constVar));
                                    m_constVal.Value = string.Format("{0}",m_array.Levels[levels_cnt].UprBoundAsInt - m_array.Levels[levels_cnt].LowBoundAsInt);
                                    if (!this.GetConstVariableFor(m_constVal, MasterID, id_node.FirstChildNode.Data.LiniaKodu, arg, out m_constVar)) {
                                        return arg.Errors.ReportError(id_node.FirstChildNode.Data.LiniaKodu, Messages.Parser_E177);
                                    }
                                    instr_descend_idx.Operands.Add(new VMOperand(m_constVar.RNazwa(MasterID.PNazwa), null, m_constVar));
                                    StoreResult.AddInstr(instr_descend_idx);
                                }
                                else {
                                    return arg.Errors.ReportError(id_node.LastChildNode.Data.LiniaKodu, Messages.Parser_E292);
                                }
                                // Step to the previous index node and dimension before combining,
                                // so levels_cnt now names the dimension to scale by. The loop
                                // stops after Nodes[1], because Nodes[0] is the array expression.
                                --ch_nod_cnt;
                                --levels_cnt;
                                // first descend index? no need to calculate it
                                if (m_result == null) {
                                    // The first index handled, which is the last one written,
                                    // seeds m_result directly; each later index is added with ADD
                                    // m_result, m_result, m_descend.
                                    m_result = m_descend;
                                }
                                else {
                                    VMInstruction descend_sum_instr = new VMInstruction();
                                    descend_sum_instr.InstrType = VMInstrType.itStandard;
                                    descend_sum_instr.InstrName = MakeNamespaceIdent(fDefNamespace, "ADD");
                                    descend_sum_instr.Pozycja = id_node.Data.LiniaKodu;
                                    descend_sum_instr.Operands.Add(new VMOperand(m_result.RNazwa(MasterID.PNazwa),
                                                    null, m_result));
                                    descend_sum_instr.Operands.Add(new VMOperand(m_result.RNazwa(MasterID.PNazwa),
                                                    null, m_result));
                                    descend_sum_instr.Operands.Add(new VMOperand(m_descend.RNazwa(MasterID.PNazwa),
                                                    null, m_descend));
                                    StoreResult.AddInstr(descend_sum_instr);
                                }
                                // While a dimension remains, m_result is multiplied by that
                                // dimension's element count, upper minus lower plus one. For a[i,
                                // j] on ARRAY[1..3, 0..4], the value computed for j seeds m_result
                                // and is multiplied by 3, the count of 1..3. The value computed
                                // for i is then added, and no multiply follows because levels_cnt
                                // has reached -1, giving j*3 + i.
                                if (levels_cnt >= 0) {
                                    KeyValPair m_dimVal = new KeyValPair();
                                    m_dimVal.TypeVal = m_constVal.TypeVal;
                                    m_dimVal.Value = string.Format("{0}", m_array.Levels[levels_cnt].UprBoundAsInt - m_array.Levels[levels_cnt].LowBoundAsInt + 1);
                                    STVariable m_constVar;
                                    if (!this.GetConstVariableFor(m_dimVal, MasterID, id_node.Data.LiniaKodu, arg, out m_constVar)) {
                                        return arg.Errors.ReportError(id_node.Data.LiniaKodu, Messages.Parser_E176);
                                    }
                                    VMInstruction descend_mult_instr = new VMInstruction();
                                    descend_mult_instr.InstrType = VMInstrType.itStandard;
                                    descend_mult_instr.InstrName = MakeNamespaceIdent(fDefNamespace, "MUL");
                                    descend_mult_instr.Pozycja = id_node.Data.LiniaKodu;
                                    descend_mult_instr.Operands.Add(new VMOperand(m_result.RNazwa(MasterID.PNazwa),
                                                    null, m_result));
                                    descend_mult_instr.Operands.Add(new VMOperand(m_result.RNazwa(MasterID.PNazwa),
                                                    null, m_result));
                                    descend_mult_instr.Operands.Add(new VMOperand(m_constVar.RNazwa(MasterID.PNazwa),
                                                    null, m_constVar));
                                    StoreResult.AddInstr(descend_mult_instr);
                                }
                            } while (ch_nod_cnt > 0);
                            // get size of array item:
                            STVariable m_varItemSize = null;
                            // The linear index becomes a byte offset in four directives: the
                            // element size is loaded into m_varItemSize, .CIOD fills m_varItem
                            // from m_result, .MULT combines m_varItem with the size, and .INCOFF
                            // adds m_varItem to destAddr.
                            if (!CreateAddressingVariable(ref m_varItemSize, MasterID, arg, id_node.Data.LiniaKodu))
                                return arg.Errors.ReportError(id_node.Data.LiniaKodu, string.Format(Messages.Parser_E27D, MasterID.PNazwa));
                            VMInstruction get_varsize_instr = new VMInstruction();
                            get_varsize_instr.InstrType = VMInstrType.itDirective;
                            get_varsize_instr.InstrName = ".LOADSIZE";
                            get_varsize_instr.fSrcLineOffset = id_node.Data.LiniaKodu;
                            get_varsize_instr.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                            get_varsize_instr.Operands.Add(new VMOperand(m_varItemSize.RNazwa(MasterID.PNazwa), null, m_varItemSize));
                            if (m_array.TypeOf != null) {
                                get_varsize_instr.Operands.Add(new VMOperand(m_array.TypeOf.PNazwa, null, m_array.TypeOf));
                                // For function-block elements the A8 form of the size directive is
                                // used when optEnableAlignOfLocalVariables is set in
                                // arg.OtherFlags or the bit 0x00000008 is clear; every other
                                // element type keeps plain .LOADSIZE.
                                if (m_array.TypeOf.TypeCat == STTypeCat.tcFunctionBlock && (CPD_Objs.HasBitSet(arg.OtherFlags, optEnableAlignOfLocalVariables)
                                    || !CPD_Objs.HasBitSet(arg.OtherFlags, 0x00000008))) {
                                    // if alignment is optional - use *alignment checkbox* to validate the mode:
                                     get_varsize_instr.InstrName = ".LOADSIZEA8";
                                }
                            }
                            else {
                                // With no resolved element type, the type is passed only by its
                                // name text, without an object reference.
                                get_varsize_instr.Operands.Add(new VMOperand(m_array.TypeOfAsString, null, null));
                            }
                            StoreResult.AddInstr(get_varsize_instr);
                            // get "size*item" variable
                            STVariable m_varItem = null;
                            if (!CreateAddressingVariable(ref m_varItem, MasterID, arg, id_node.Data.LiniaKodu))
                                return arg.Errors.ReportError(id_node.Data.LiniaKodu, string.Format(Messages.Parser_E27D, MasterID.PNazwa));
                            get_varsize_instr = new VMInstruction();
                            get_varsize_instr.InstrType = VMInstrType.itDirective;
                            get_varsize_instr.InstrName = ".CIOD";
                            get_varsize_instr.fSrcLineOffset = id_node.Data.LiniaKodu;
                            get_varsize_instr.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                            get_varsize_instr.Operands.Add(new VMOperand(m_varItem.RNazwa(MasterID.PNazwa), null, m_varItem));
                            get_varsize_instr.Operands.Add(new VMOperand(m_result.RNazwa(MasterID.PNazwa), null, m_result));
                            StoreResult.AddInstr(get_varsize_instr);

                            get_varsize_instr = new VMInstruction();
                            get_varsize_instr.InstrType = VMInstrType.itDirective;
                            get_varsize_instr.InstrName = ".MULT";
                            get_varsize_instr.fSrcLineOffset = id_node.Data.LiniaKodu;
                            get_varsize_instr.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                            get_varsize_instr.Operands.Add(new VMOperand(m_varItem.RNazwa(MasterID.PNazwa), null, m_varItem));
                            get_varsize_instr.Operands.Add(new VMOperand(m_varItemSize.RNazwa(MasterID.PNazwa), null, m_varItemSize));
                            StoreResult.AddInstr(get_varsize_instr);
                            // move variable by new offset:
                            get_varsize_instr = new VMInstruction();
                            get_varsize_instr.InstrType = VMInstrType.itDirective;
                            get_varsize_instr.InstrName = ".INCOFF";
                            get_varsize_instr.fSrcLineOffset = id_node.Data.LiniaKodu;
                            get_varsize_instr.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                            get_varsize_instr.Operands.Add(new VMOperand(destAddr.RNazwa(MasterID.PNazwa),
                                            null, destAddr));
                            get_varsize_instr.Operands.Add(new VMOperand(m_varItem.RNazwa(MasterID.PNazwa),
                                            null, m_varItem));
                            StoreResult.AddInstr(get_varsize_instr);
                        }
                        // check *member reference*:
                        else if (id_node.Data.Tekst.Equals(".")) {
                            bool eval_Ok = EvalAddressIdentifierByTree(MasterID, id_node.FirstChildNode, arg, AllowFromRoot, StoreResult, ref destAddr, out resultType);
                            if(eval_Ok && resultType != null) {
                                // Each dot step uses a fresh offset variable; the member's offset
                                // is loaded with .LOADOFF and added to destAddr with .INCOFF, the
                                // same pattern as a local identifier but without DPSTO.
                                STVariable m_varOfs = null;
                                if (!CreateAddressingVariable(ref m_varOfs, MasterID, arg, id_node.Data.LiniaKodu))
                                    return arg.Errors.ReportError(id_node.Data.LiniaKodu, string.Format(Messages.Parser_E27D, MasterID.PNazwa));
                                // The member is looked up in the type reached so far rather than
                                // in MasterID, so for a.b.c the type of a is searched for b, and
                                // then the type of b for c.
                                id = resultType.QueryMemberName(id_node.LastChildNode.Data.Tekst);
                                if (id == null) {
                                    return arg.Errors.ReportStandardError(id_node.LastChildNode.Data.LiniaKodu,
                                            STStandardErrors.EM_CANNOT_FIND_ID_NAMED, id_node.LastChildNode.Data.Tekst);
                                }
                                VMInstruction local_addr_instr = new VMInstruction();
                                local_addr_instr.InstrType = VMInstrType.itDirective;
                                local_addr_instr.InstrName = ".LOADOFF";
                                local_addr_instr.fSrcLineOffset = id_node.Data.LiniaKodu;
                                local_addr_instr.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                local_addr_instr.Operands.Add(new VMOperand(m_varOfs.RNazwa(MasterID.PNazwa), null, m_varOfs));
                                local_addr_instr.Operands.Add(new VMOperand(id.PNazwa, null, id));
                                StoreResult.AddInstr(local_addr_instr);
                                // move variable by new offset:
                                local_addr_instr = new VMInstruction();
                                local_addr_instr.InstrType = VMInstrType.itDirective;
                                local_addr_instr.InstrName = ".INCOFF";
                                local_addr_instr.fSrcLineOffset = id_node.Data.LiniaKodu;
                                local_addr_instr.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                                local_addr_instr.Operands.Add(new VMOperand(destAddr.RNazwa(MasterID.PNazwa), null, destAddr));
                                local_addr_instr.Operands.Add(new VMOperand(m_varOfs.RNazwa(MasterID.PNazwa), null, m_varOfs));
                                StoreResult.AddInstr(local_addr_instr);
                                // The member's type becomes the result type for the next step of
                                // the chain; a member that is not a variable leaves resultType
                                // null, which a following [] reports as an error.
                                var m_var = id as STVariable;
                                if (m_var != null) {
                                    resultType = m_var.VarType;
                                }
                                else {
                                    resultType = null;
                                }
                            }
                        }
                        break;
                    }
            }
            // Reached when no branch above returned early.
            return true;
        }

    }
}
