/*
 * Turns parsed IL-style operations and function block calls into VM instructions appended to a
 * VMInstrList. Names are resolved through MasterID and arg.GlobalRoot, and every failure is routed
 * through arg.Errors, whose return value becomes the method's bool result. The IL state in
 * arg.ILContext is shared by all of them: the label renamer, the register stack and the current
 * register CR. AddJumpBegin hands out a key that AddJumpEnd must receive later, and CleanRegister
 * wipes that state between uses. Function block calls go through argument assignment, default
 * filling, the CALB instruction and output copying, in that order.
 */
namespace PelleRa.STComp05
{
    using System;
    //using PelleRa.ExceptionEx;
    using System.Collections.Generic;
    using PelleRa;

    public partial class STParser
    {
		/// <summary>
		/// Resolves the first child of Exn as a variable of MasterID and emits code that
		/// initializes it with the literal S_R. It checks in order that the name exists, that it is
		/// an STVariable and that its VarVisibility lacks the optEnable4ByteModeForArm bit. Each
		/// failure returns whatever ReportError returns.
		/// </summary>
		public bool SetReset(STIdentifier MasterID, ExpressionNode Exn, VMInstrList StoreResult, STParser.ParserArguments arg, string S_R)
		{
            STIdentifier tmpidt = MasterID.GetIdentifierByName(Exn.FirstChildNode.Data.Tekst);
            if (tmpidt == null)
                return arg.Errors.ReportError(Exn.FirstChildNode.Data.LiniaKodu,
                    String.Format(Messages.Parser_E14C, Exn.FirstChildNode.Data.Tekst));
            STVariable loc_var = tmpidt as STVariable;
            if (loc_var == null)
                return arg.Errors.ReportError(Exn.FirstChildNode.Data.LiniaKodu,
                    String.Format(Messages.Parser_E0DB, Exn.FirstChildNode.Data.Tekst));
            if (CPD_Objs.HasBitSet(loc_var.VarVisibility, optEnable4ByteModeForArm))
                return arg.Errors.ReportError(Exn.FirstChildNode.Data.LiniaKodu,
                    String.Format(Messages.Parser_E0DC, loc_var.PNazwa));

            // S_R is paired with the variable's own type, so InitTypeValue treats the text as a
            // constant of that type.
            KeyValPair kvp = new KeyValPair(S_R, loc_var.VarType);
            if (!InitTypeValue(loc_var, kvp, arg, MasterID, StoreResult, Exn.Data.LiniaKodu))
                return arg.Errors.ReportError(Exn.Data.LiniaKodu,
                    String.Format(Messages.Parser_E0E1, S_R));

			return true;
		}

        /// <summary>
        /// Emits one conditional jump whose instruction name is skok in the VM system namespace.
        /// Its operands are the EQ result of the current register against BOOL "1" and a fresh
        /// label name. It returns the renamer key tmp, not the label name, and AddJumpEnd needs
        /// that key to place the matching label.
        /// </summary>
        public string AddJumpBegin(STIdentifier MasterID, VMInstrList StoreResult, STParser.ParserArguments arg, string skok, int linia)
        {
            string tmp = STUtils.GetUniqId(string.Format(":?LABEL", MasterID.PNazwa));
            VMInstruction instr = new VMInstruction();
            instr.InstrName = MakeNamespaceIdent(fVMSysNamespace, skok);
            // CalculateEQ appends its own instructions to StoreResult before the jump is added, so
            // the comparison code comes first.
            STVariable tmpd = CalculateEQ(ref StoreResult, MasterID, arg, "1");  
            instr.Operands.Add(new VMOperand(tmpd.Nazwa, null, tmpd, VMInstrType.itStandard));
			string lblname = null;
			// Dots in MasterID.PNazwa become underscores before the label is made unique, e.g.
			// "Prog.Main" contributes "Prog_Main" between ':' and '?', followed by tmp.
			lblname = STUtils.GetUniqId(string.Format(":{0}?{1}", MasterID.PNazwa.Replace('.', '_'), tmp));
			LabelInfo li = new LabelInfo();
			// The entry stays invalid until AddJumpEnd emits the label and sets Valid.
			li.Valid = false;
			li.Name = lblname;
			arg.ILContext.ILLabelRenamer.Add(tmp, li);
            instr.fSourceCodeInfo = arg.SourceInfo;
            instr.fSrcLineOffset = linia;
            instr.InstrType = VMInstrType.itStandard;
            instr.Pozycja = -1;
            // The label operand uses the renamed name, which is the same string AddJumpEnd later
            // writes as the label instruction's name, so jump and target match.
            instr.Operands.Add(new VMOperand(lblname, null, null, VMInstrType.itLabel));
            StoreResult.AddInstr(instr);
            return tmp;
        }
        /// <summary>
        /// Places the label opened by AddJumpBegin, which must have run with the same tmp without a
        /// CleanRegister in between, since CleanRegister empties ILLabelRenamer.
        /// </summary>
        public void AddJumpEnd(STIdentifier MasterID, VMInstrList StoreResult, STParser.ParserArguments arg, string tmp, int linia)
        {
			arg.ILContext.ILLabelRenamer[tmp].Valid = true;
            VMInstruction instr = new VMInstruction();
			// A label is written as an itLabel instruction whose name is the label itself.
			instr.InstrName = arg.ILContext.ILLabelRenamer[tmp].Name;
            instr.InstrType = VMInstrType.itLabel;
            instr.fSourceCodeInfo = arg.SourceInfo;
            instr.fSrcLineOffset = linia;
            StoreResult.AddInstr(instr);            
        }
        
        /// <summary>
        /// Builds a synthetic EQ expression tree comparing the current register CR with a BOOL
        /// immediate TokenValue, then generates code into a fresh result variable. The generator
        /// may swap loc_var through the ref argument. Only when the name is still the generated one
        /// is the variable registered in MasterID.
        /// </summary>
        private STVariable CalculateEQ(ref VMInstrList StoreResult, STIdentifier MasterID, STParser.ParserArguments arg, string TokenValue)
        {
            BasicToken eq = new BasicToken("EQ", STTokenType.ttKeyword, 0);   
            ExpressionNode root = new ExpressionNode();
            root.Data = new BasicToken(eq);
            root.Data.Tekst = "EQ";
            BasicToken work = new BasicToken(arg.ILContext.CurrentRegisterSet.CR.Nazwa, STTokenType.ttIdentifier, root.Data.Pozycja);
            // Both children go in at index 0, so the immediate inserted next ends up first and the
            // register second.
            root.Nodes.Insert(0, work);
            BasicToken imm = new BasicToken(TokenValue, STTokenType.ttImmConstant, root.Data.Pozycja);
            imm.BuildInTypeName = "BOOL";
            root.Nodes.Insert(0, imm);                   

            // The result name starts with "?ILR?EQ" and is made unique.
            string lblname = STUtils.GetUniqId(string.Format("?ILR?{0}", "EQ"));
            STVariable loc_var = new STVariable();
            loc_var.Nazwa = lblname;
            
            if (!MakeCodeFromExpressionTree(root, ref loc_var, arg, MasterID, StoreResult, true))
                arg.Errors.ReportError(-1, String.Format(Messages.Parser_E0BF));

            // Ordinal equality means the generator kept this exact variable; a replaced variable
            // is assumed to be registered already and is not added again.
            if (loc_var.Nazwa.Equals(lblname, StringComparison.Ordinal))
                MasterID.RegisterMemberEx(loc_var, arg.Errors, 0);
            return loc_var;
        }

        /// <summary>
        /// Registers a fresh, uniquely named variable with visibility bit 0x00200000 in MasterID
        /// before generating the expression into it. The result is then loaded into the register
        /// through LoadRegister. The same bit is what the pointer helpers below test on their root
        /// variable.
        /// </summary>
        public bool LoadAccumulatorbyArrayElement(STIdentifier MasterID, ExpressionNode Exn, VMInstrList StoreResult, STParser.ParserArguments arg)
        {
            string lblname = STUtils.GetUniqId();
            STVariable loc_var = new STVariable();
            loc_var.Nazwa = lblname;
            loc_var.VarVisibility = 0x00200000;
            MasterID.RegisterMemberEx(loc_var, arg.Errors, Exn.Data.LiniaKodu);
            if (!MakeCodeFromExpressionTree(Exn, ref loc_var, arg, MasterID, StoreResult, true))
                return arg.Errors.ReportError(Exn.Data.LiniaKodu, String.Format(Messages.Parser_E0BF));
            // The ref call may replace loc_var, so it is checked again after generation.
            if (loc_var == null)
                return arg.Errors.ReportError(Exn.Data.LiniaKodu,
                       String.Format(Messages.Parser_E0DB, Exn.Data.Tekst));
            if (CPD_Objs.HasBitSet(loc_var.VarVisibility, optEnable4ByteModeForArm))
                return arg.Errors.ReportError(Exn.Data.LiniaKodu,
                    String.Format(Messages.Parser_E0DC, loc_var.PNazwa));
            arg.ILContext.LoadRegister(loc_var, MasterID, arg);
            return true;
        }

        /// <summary>
        /// Loads the accumulator from a single token. For an identifier, it resolves and checks the
        /// variable and hands it to LoadRegister. For an immediate constant, it converts the
        /// constant, gets a register variable for its type, initializes it and makes it the current
        /// register. Any other token type is reported with the type's name.
        /// </summary>
        public bool LoadAcumulator(STIdentifier MasterID, BasicToken Token, VMInstrList StoreResult, STParser.ParserArguments arg)
        {
            if (Token.Typ == STTokenType.ttIdentifier)
            {
                STIdentifier idt = MasterID.GetIdentifierByName(Token.Tekst);
                if (idt == null)
                    return arg.Errors.ReportError(Token.LiniaKodu,
                        String.Format(Messages.Parser_E14C, Token.Tekst));
                STVariable loc_var = idt as STVariable;
                if (loc_var == null)
                    return arg.Errors.ReportError(Token.LiniaKodu,
                        String.Format(Messages.Parser_E0DB, Token.Tekst));
                if (CPD_Objs.HasBitSet(loc_var.VarVisibility, optEnable4ByteModeForArm))
                    return arg.Errors.ReportError(Token.LiniaKodu,
                        String.Format(Messages.Parser_E0DC, loc_var.PNazwa));
                arg.ILContext.LoadRegister(loc_var, MasterID, arg);
            }
            else if (Token.Typ == STTokenType.ttImmConstant)
            {
                KeyValPair kvp;
                int tmpoffset;
                // On failure the message still uses kvp.Value from the out parameter.
                if (!ImmBasicTokenToKvp(Token, arg, out kvp, out tmpoffset))
                    return arg.Errors.ReportError(Token.LiniaKodu, string.Format(Messages.Parser_E0DD, kvp.Value));
                // A constant whose type did not resolve is reported by its BuildInTypeName.
                if (kvp.TypeVal == null)
                    return arg.Errors.ReportStandardError(Token.LiniaKodu, STStandardErrors.seUndeclVarType, Token.BuildInTypeName);
                STVariable loc_var = arg.ILContext.GetRegisterType(kvp.TypeVal, MasterID, arg);
                if (loc_var == null)
                    return arg.Errors.ReportError(Token.LiniaKodu,
                        String.Format(Messages.Parser_E0DE, kvp.TypeVal.PNazwa));
                if (!InitTypeValue(loc_var, kvp, arg, MasterID, StoreResult, Token.LiniaKodu))
                    return arg.Errors.ReportError(Token.LiniaKodu,
                        Messages.Parser_E0DF);
                // This branch does not go through LoadRegister, so CR is set here to make the
                // initialized register current.
                arg.ILContext.CurrentRegisterSet.CR = loc_var;
            }
            else
                return arg.Errors.ReportError(Token.LiniaKodu,
                    String.Format(Messages.Parser_E0E0, STUtils.STTokenTypeToString(Token.Typ)));
            return true;
        }

        /// <summary>
        /// Resets IL state: pending labels and the register stack are cleared first, then a new
        /// register frame is entered on the empty stack. Any key from AddJumpBegin not yet closed
        /// is lost.
        /// </summary>
        public void CleanRegister(STParser.ParserArguments arg)
        {
            arg.ILContext.ILLabelRenamer.Clear();
            arg.ILContext.RegStack.Clear();
            arg.ILContext.EnterNewRegisterFrame();
        }

        /// <summary>
        /// Emits four directives that write parValue into the field ThisField of the block reached
        /// through pointingToRootOfBlock. They copy the root pointer, load the field offset, add it
        /// to the pointer and write through it. The two helper variables are passed by ref so later
        /// calls can reuse them.
        /// </summary>
        private static bool AssignToFBParamByPtr(STIdentifier MasterID, VMInstrList StoreResult, STParser.ParserArguments arg, ref STVariable pointingToRootOfBlock, ref STVariable pointingToParameterLoc, ref STVariable pointingToOffsetLoc, int LiniaKodu, STVariable ThisField, STVariable parValue)
        {

            // The parameter pointer is created when it is null, and also when the root lacks bit
            // 0x00200000, even if one already exists. The offset holder is created only when null.
            if(pointingToParameterLoc == null || !CPD_Objs.HasBitSet(pointingToRootOfBlock.VarVisibility, 0x00200000))
                if (!CreateAddressingVariable(ref pointingToParameterLoc, MasterID, arg, LiniaKodu))
                    return false;
            if (pointingToOffsetLoc == null)
                if (!CreateAddressingVariable(ref pointingToOffsetLoc, MasterID, arg, LiniaKodu))
                    return false;

            VMInstruction instr = null;

            instr = new VMInstruction();//$ptr := .PTR VAR;
            instr.InstrType = VMInstrType.itDirective;
            instr.InstrName = ".COPYPTR";
            instr.fSrcLineOffset = LiniaKodu;            
            instr.Operands.Add(new VMOperand(pointingToParameterLoc.RNazwa(MasterID.PNazwa), null, pointingToParameterLoc, VMInstrType.itStandard));
            instr.Operands.Add(new VMOperand(pointingToRootOfBlock.RNazwa(MasterID.PNazwa), null, pointingToRootOfBlock, VMInstrType.itStandard));
            StoreResult.AddInstr(instr);
            
            instr = new VMInstruction();
            instr.InstrType = VMInstrType.itDirective;
            instr.InstrName = ".LOADOFF";
            instr.fSrcLineOffset = LiniaKodu;           
            instr.Operands.Add(new VMOperand(pointingToOffsetLoc.RNazwa(MasterID.PNazwa), null, pointingToOffsetLoc, VMInstrType.itStandard));
            // ThisField is named by PNazwa, while the other operands use the RNazwa form relative
            // to MasterID.
            instr.Operands.Add(new VMOperand(ThisField.PNazwa, null, ThisField, VMInstrType.itStandard));
            StoreResult.AddInstr(instr);

            instr = new VMInstruction();//$ptr = $ptr + offset;
            instr.InstrType = VMInstrType.itDirective;
            instr.InstrName = ".INCOFF";
            instr.fSrcLineOffset = LiniaKodu;
            instr.Operands.Add(new VMOperand(pointingToParameterLoc.RNazwa(MasterID.PNazwa), null, pointingToParameterLoc, VMInstrType.itStandard));
            instr.Operands.Add(new VMOperand(pointingToOffsetLoc.RNazwa(MasterID.PNazwa), null, pointingToOffsetLoc, VMInstrType.itStandard));      
            StoreResult.AddInstr(instr);
            
            instr = new VMInstruction();//PTR($ptr) := parValue 
            instr.InstrType = VMInstrType.itDirective;
            instr.InstrName = ".DPWRL";
            instr.fSrcLineOffset = LiniaKodu;
            instr.Operands.Add(new VMOperand(parValue.RNazwa(MasterID.PNazwa), null, parValue, VMInstrType.itStandard));
            instr.Operands.Add(new VMOperand(pointingToParameterLoc.RNazwa(MasterID.PNazwa), null, pointingToParameterLoc, VMInstrType.itStandard));
            // The third operand carries the type of parValue.
            instr.Operands.Add(new VMOperand(parValue.VarType.PNazwa, null, parValue.VarType, VMInstrType.itStandard));
            StoreResult.AddInstr(instr);            
            return true;
        }

        /// <summary>
        /// Uses the same three addressing directives as AssignToFBParamByPtr, then reads through
        /// the pointer into localResultVar with .DPRDL. Changes to the addressing must be made in
        /// both methods.
        /// </summary>
        private static bool AssignFromFBParamByPtr(STIdentifier MasterID, VMInstrList StoreResult, STParser.ParserArguments arg, ref STVariable pointingToRootOfBlock, ref STVariable pointingToParameterLoc, ref STVariable pointingToOffsetLoc, int LiniaKodu, STVariable ThisField, STVariable localResultVar)
        {
            if (pointingToParameterLoc == null || !CPD_Objs.HasBitSet(pointingToRootOfBlock.VarVisibility, 0x00200000))
                if (!CreateAddressingVariable(ref pointingToParameterLoc, MasterID, arg, LiniaKodu))
                    return false;
            if (pointingToOffsetLoc == null)
                if (!CreateAddressingVariable(ref pointingToOffsetLoc, MasterID, arg, LiniaKodu))
                    return false;

            VMInstruction instr = null;

            instr = new VMInstruction();//$ptr := .PTR VAR;
            instr.InstrType = VMInstrType.itDirective;
            instr.InstrName = ".COPYPTR";
            instr.fSrcLineOffset = LiniaKodu;
            instr.Operands.Add(new VMOperand(pointingToParameterLoc.RNazwa(MasterID.PNazwa), null, pointingToParameterLoc, VMInstrType.itStandard));
            instr.Operands.Add(new VMOperand(pointingToRootOfBlock.RNazwa(MasterID.PNazwa), null, pointingToRootOfBlock, VMInstrType.itStandard));
            StoreResult.AddInstr(instr);

            instr = new VMInstruction();
            instr.InstrType = VMInstrType.itDirective;
            instr.InstrName = ".LOADOFF";
            instr.fSrcLineOffset = LiniaKodu;
            instr.Operands.Add(new VMOperand(pointingToOffsetLoc.RNazwa(MasterID.PNazwa), null, pointingToOffsetLoc, VMInstrType.itStandard));
            instr.Operands.Add(new VMOperand(ThisField.PNazwa, null, ThisField, VMInstrType.itStandard));
            StoreResult.AddInstr(instr);

            instr = new VMInstruction();//$ptr = $ptr + offset;
            instr.InstrType = VMInstrType.itDirective;
            instr.InstrName = ".INCOFF";
            instr.fSrcLineOffset = LiniaKodu;
            instr.Operands.Add(new VMOperand(pointingToParameterLoc.RNazwa(MasterID.PNazwa), null, pointingToParameterLoc, VMInstrType.itStandard));
            instr.Operands.Add(new VMOperand(pointingToOffsetLoc.RNazwa(MasterID.PNazwa), null, pointingToOffsetLoc, VMInstrType.itStandard));
            StoreResult.AddInstr(instr);

            instr = new VMInstruction();//localResult := PTR($ptr)
            instr.InstrType = VMInstrType.itDirective;
            instr.InstrName = ".DPRDL";
            instr.fSrcLineOffset = LiniaKodu;
            instr.Operands.Add(new VMOperand(localResultVar.RNazwa(MasterID.PNazwa), null, localResultVar, VMInstrType.itStandard));
            instr.Operands.Add(new VMOperand(pointingToParameterLoc.RNazwa(MasterID.PNazwa), null, pointingToParameterLoc, VMInstrType.itStandard));
            instr.Operands.Add(new VMOperand(localResultVar.VarType.PNazwa, null, localResultVar.VarType, VMInstrType.itStandard));
            StoreResult.AddInstr(instr);
            return true;
        }

        /// <summary>
        /// Returns the member called name if MasterID has it as an STVariable, with shreg false.
        /// Otherwise it builds a new BOOL variable that is not registered in MasterID and sets
        /// shreg to true. A member that exists but is not an STVariable also yields a new variable.
        /// </summary>
        private bool GetCtlVariableTmp(string name, STParser.ParserArguments arg, STIdentifier MasterID, int LiniaKodu, out STVariable loc_var, out bool shreg)
        {
            shreg = false;                                       
            loc_var = MasterID.QueryMemberName(name) as STVariable;
            if (loc_var == null)
            {
                loc_var = new STVariable();
                loc_var.Nazwa = name;
                loc_var.VarTypeAsString = "BOOL";

                int rescat = 0;
                loc_var.VarType = arg.GlobalRoot.QueryGlobalNameType(loc_var.VarTypeAsString, out rescat) as STAbstractType;
                // rescat 2 always gives seUsageErrExpType, even if a type came back; otherwise a
                // null type gives seUndeclVarType.
                if (loc_var.VarType == null && rescat != 2)
                {
                    return arg.Errors.ReportStandardError(LiniaKodu, STStandardErrors.seUndeclVarType, loc_var.VarTypeAsString);
                }
                else if (rescat == 2)
                {
                    return arg.Errors.ReportStandardError(LiniaKodu, STStandardErrors.seUsageErrExpType, loc_var.VarTypeAsString);
                }
                // Name, size and allocation state are copied from the resolved type, and source
                // position from MasterID.
                loc_var.VarTypeAsString = loc_var.VarType.PNazwa;
                loc_var.fAllocSize = loc_var.VarType.fAllocSize;
                loc_var.fAllocated = loc_var.VarType.fAllocated;
                loc_var.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                loc_var.fSrcLineOffset = MasterID.fSrcLineOffset;
                shreg = true;
            }
            return true;
        }

        /// <summary>
        /// The base version accepts any input and emits nothing; it is virtual so a derived parser
        /// can replace it.
        /// </summary>
        public virtual bool ParseVCGFromCode(STIdentifier MasterID, TokenList InputTokens, VMInstrList StoreResult, STParser.ParserArguments arg, params string[] EndingKeywords)
        {
            return true;
        }


		/// <summary>
		/// Compiles an FB call with a parenthesized argument list for the instance resvar. Input
		/// assignments are handled first, then defaults for unset parameters, then the CALB
		/// instruction, then output bindings. Outputs are copied after the call, so the caller's
		/// variables see the block's results.
		/// </summary>
		public bool CallWithArguments(TokenList InputTokens, STVariable resvar, STIdentifier MasterID, VMInstrList StoreResult, STParser.ParserArguments arg)
		{
            InputTokens.NextTo();
			TokenList argList = new TokenList(InputTokens);
            // Tokens are collected until whitespace; running out first is an unexpected end of
            // input.
            while (InputTokens.it.Typ != STTokenType.ttWhiteSpace)
			{
				argList.Lista.Add(InputTokens.it);
				if (!InputTokens.NextTo())
					return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
			}

			List<TokenList> tlist;
            STFunctionBlock tmpfb;
            tmpfb = resvar.VarType as STFunctionBlock;
            if (tmpfb == null)
                return arg.Errors.ReportError(resvar.fSrcLineOffset, String.Format(Messages.Parser_E156, resvar.VarTypeAsString));
            // The instance gets the block's members here, which the later QueryMemberName lookups
            // on resvar rely on.
            if (!arg.GlobalRoot.InheritMembersForInstance(tmpfb, resvar, arg.Errors, resvar.fSrcLineOffset))
                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, String.Format(Messages.Parser_E157, tmpfb.PNazwa));
            argList.AdjustToZeroItem();
			if (!SplitCallFBTokens(argList, out tlist, arg))
				return arg.Errors.ReportError(argList.it.LiniaKodu, Messages.Parser_E158);
			// parList holds the parameters selected by this mask; entries are removed as they are
			// assigned.
			List<STVariable> parList = tmpfb.GetParameterList(optStopParsingAfterScan | optShowUnusedVariables | 0x10);
			int j = 0;
			// j advances only when an argument stays in tlist for the output pass. That happens
			// for members not in parList whose flags carry none of the mask bits, and for members
			// with optShowUnusedVariables. Other assigned inputs are removed, so the index is not
			// advanced.
			while (j < tlist.Count)
			{
				TokenList tmptl = tlist[j];
				if (!tmptl.AdjustToZeroItem())
					return arg.Errors.ReportError(InputTokens.it.LiniaKodu, String.Format(Messages.Parser_E15B, resvar.PNazwa, tmpfb.PNazwa));
				if (tmptl.it.Typ == STTokenType.ttIdentifier)
				{
					//search by name in left type as parameter members and if found..
					STVariable mbrvartmp = tmpfb.QueryMemberName(tmptl.it.Tekst) as STVariable;
					if (mbrvartmp == null)
						return arg.Errors.ReportError(tmptl.it.LiniaKodu, String.Format(Messages.Parser_E15C, tmptl.it.Tekst, tmpfb.PNazwa));
					int parIndx;
					parIndx = parList.IndexOf(mbrvartmp);
					// -1 also covers a parameter already removed by an earlier assignment. A
					// second "X := ..." for the same masked member therefore reports E15D.
					if (parIndx == -1)
					{
						if ((mbrvartmp.VarVisibility & (optStopParsingAfterScan | optShowUnusedVariables | 0x10)) != 0)
							return arg.Errors.ReportError(tmptl.it.LiniaKodu, String.Format(Messages.Parser_E15D, tmptl.it.Tekst));
						j++;
						continue;
					}
					// The value is written to the instance's own member, not the type's template
					// member.
					STVariable searchup = resvar.QueryMemberName(tmptl.it.Tekst) as STVariable;
					if (searchup == null)//search by name in instance fb if it is valid overriden member.
						return arg.Errors.ReportError(tmptl.it.LiniaKodu, String.Format(Messages.Parser_E15E, tmpfb.PNazwa, resvar.PNazwa));
					if (!tmptl.NextTo())
						return arg.Errors.ReportStandardError(tmptl.it.LiniaKodu, STStandardErrors.seUnexpEOF);
					
					if (tmptl.it.Tekst.Equals(":="))
					{
						if (!tmptl.NextTo())
							return arg.Errors.ReportStandardError(tmptl.it.LiniaKodu, STStandardErrors.seUnexpEOF);
						
						// The right-hand side is every token after ":=" up to the end of this
						// argument.
						TokenList argVarLft = tmptl.CloneSubTokens(tmptl.nit, tmptl.Lista.Count - 1);
						argVarLft.AdjustToZeroItem();
						
						// Members with optShowUnusedVariables accept only a single identifier and
						// stay in tlist, so the output pass sees them again.
						if ((mbrvartmp.VarVisibility & optShowUnusedVariables) != 0)
						{
							if (!argVarLft.IsSimpleSingleIdentifierEx())
								return arg.Errors.ReportError(tmptl.it.LiniaKodu, Messages.Parser_E161);

							if (!ParseCodeExpression(ref searchup, StoreResult, MasterID, arg, argVarLft, false))
								return arg.Errors.ReportError(tmptl.it.LiniaKodu, Messages.Parser_E162);

	                        j++;
						}
						else
						{
							if (!ParseCodeExpression(ref searchup, StoreResult, MasterID, arg, argVarLft, false))
								return arg.Errors.ReportError(tmptl.it.LiniaKodu, Messages.Parser_E162);
	                        tlist.RemoveAt(j);
						}
						// Removal keeps the default pass from overwriting an explicitly given
						// value.
						parList.RemoveAt(parIndx); //remove because it is used!
					}
					else
						return arg.Errors.ReportError(tmptl.it.LiniaKodu, Messages.Parser_E163);
				}
				else
					return arg.Errors.ReportError(tmptl.it.LiniaKodu, String.Format(Messages.Parser_E164, tmptl.it.Tekst));
			}

			//setting non-set variables with default-values.
			j = 0;
			// Default pass: a remaining parameter with optShowUnusedVariables or 0x10 gets its
			// ConstValue. The first such parameter lacking optStopParsingAfterScan ends the loop
			// with break, and later parameters are left unset. Parameters with neither bit are
			// skipped.
			while (j < parList.Count)
			{
				STVariable loc_var = parList[j];
                if ((loc_var.VarVisibility & (optShowUnusedVariables | 0x10)) != 0)
                {
                    if ((loc_var.VarVisibility & optStopParsingAfterScan) == 0)
                        break;
                    STVariable searchup = resvar.QueryMemberName(loc_var.Nazwa) as STVariable;
                    if (searchup == null)//search by name in instance fb if it is valid overriden member.
                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, String.Format(Messages.Parser_E15E, tmpfb.PNazwa, resvar.PNazwa));
                    
                    // The default is fed through ParseCodeExpression as a one-token immediate
                    // typed by the parameter's declared type name, at the current input token's
                    // line.
                    BasicToken valvar = new BasicToken(loc_var.ConstValue, STTokenType.ttImmConstant, InputTokens.it.Pozycja);
                    valvar.BuildInTypeName = loc_var.VarTypeAsString;
                    valvar.LiniaKodu = InputTokens.it.LiniaKodu;
                    TokenList valtokens = new TokenList(InputTokens);
                    valtokens.Lista.Add(valvar);
                    valtokens.AdjustToZeroItem();
                    if (!ParseCodeExpression(ref searchup, StoreResult, MasterID, arg, valtokens, false))
                        return arg.Errors.ReportError(InputTokens.it.LiniaKodu, Messages.Parser_E162);
                    
                    parList.RemoveAt(j);
                }
                else
                    j++;
			}
						
			// CALB takes the instance and the block's execution label. It is not emitted when bit
			// 4 of fbFunBlkParams is set.
			VMInstruction instr = new VMInstruction();
			instr.InstrType = VMInstrType.itStandard;
			instr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "CALB");
			instr.Operands.Add(new VMOperand(resvar.Nazwa, null, resvar, VMInstrType.itStandard));
			instr.Operands.Add(new VMOperand(CreateExecCodeLabel(tmpfb.PNazwa), null, tmpfb, VMInstrType.itLabel));
            if(!CPD_Objs.HasBitSet(tmpfb.fbFunBlkParams, 4))
                StoreResult.AddInstr(instr);

			//the last step parse VAR_OUTPUTS OF FB
            parList.Clear();
            // Each iteration handles tlist[0] and removes it at the end, so the loop ends when
            // every kept argument has been processed or one fails.
            while (tlist.Count > 0)
            {
                TokenList tmptl = tlist[0];
				tmptl.AdjustToZeroItem();
				//search by name in left type as parameter members and if found..
				if (tmptl.it.Typ == STTokenType.ttIdentifier)
				{
					STVariable mbrvartmp = tmpfb.QueryMemberName(tmptl.it.Tekst) as STVariable;
					if (mbrvartmp == null)
						return arg.Errors.ReportError(tmptl.it.LiniaKodu, String.Format(Messages.Parser_E167, tmptl.it.Tekst, tmpfb.PNazwa));
					if(parList.IndexOf(mbrvartmp) != -1)//param already in memebers
						arg.Errors.ReportWarning(tmptl.it.LiniaKodu, String.Format(Messages.Parser_E168, mbrvartmp.Nazwa));
					else
						parList.Add(mbrvartmp);

					STVariable searchup = resvar.QueryMemberName(tmptl.it.Tekst) as STVariable;
					if (searchup == null)//search by name in instance fb if it is valid overriden member.
						return arg.Errors.ReportError(tmptl.it.LiniaKodu, String.Format(Messages.Parser_E15E, tmpfb.PNazwa, resvar.PNazwa));

					if (!tmptl.NextTo())
						return arg.Errors.ReportStandardError(tmptl.it.LiniaKodu, STStandardErrors.seUnexpEOF);
					
					// && binds tighter than ||, so a binding is accepted as "Q := v" for an
					// optShowUnusedVariables member or "Q => v" for an optIncludeOldObjectMap
					// member. Anything else reaches the error branch below.
					if ((mbrvartmp.VarVisibility & optShowUnusedVariables) != 0 && tmptl.it.Tekst.Equals(":=") ||
						(mbrvartmp.VarVisibility & optIncludeOldObjectMap) != 0 && tmptl.it.Tekst.Equals("=>"))
					{
						if (!tmptl.NextTo())
							return arg.Errors.ReportStandardError(tmptl.it.LiniaKodu, STStandardErrors.seUnexpEOF);
						
						TokenList argVarRgt = tmptl.CloneSubTokens(tmptl.nit, tmptl.Lista.Count - 1);
						argVarRgt.AdjustToZeroItem();

						if (!argVarRgt.IsSimpleSingleIdentifierEx())
							return arg.Errors.ReportError(tmptl.it.LiniaKodu, Messages.Parser_E161);

						string name;
						if (!argVarRgt.GetCurrentIdentifier(out name))
							return arg.Errors.ReportError(tmptl.it.LiniaKodu, Messages.Parser_E00A);

                        int loctyp;
                        // The target is looked up from MasterID through the global root and must
                        // be a variable whose type IsTwoTypesEqual accepts against the instance
                        // member.
                        STIdentifier idtright = MasterID.BrowseIdent(name, arg.GlobalRoot, out loctyp);
                        if (idtright == null)
							return arg.Errors.ReportError(tmptl.it.LiniaKodu, String.Format(Messages.Parser_E16A, name));
						else if (idtright.TypeCat == STTypeCat.tcVariable)
						{
							STVariable vartmpr = idtright as STVariable;
							if (arg.GlobalRoot.IsTwoTypesEqual(vartmpr, searchup))
							{
								// String types are copied with STRASGN; all other types use a
								// memory copy with an explicit size.
								if (vartmpr.VarType.TypeCat == STTypeCat.tcStringType)
								{

									VMInstruction instr2 = new VMInstruction();
									instr2.InstrName = MakeNamespaceIdent(fVMSysNamespace, "STRASGN");
									instr2.InstrType = VMInstrType.itStandard;
									instr2.fSrcLineOffset = tmptl.it.LiniaKodu;
									instr2.fSourceCodeInfo = arg.SourceInfo;

									instr2.Operands.Add(new VMOperand(vartmpr.RNazwa(MasterID.PNazwa), null, vartmpr, VMInstrType.itStandard));
									instr2.Operands.Add(new VMOperand(searchup.RNazwa(MasterID.PNazwa), null, searchup, VMInstrType.itStandard));
									StoreResult.AddInstr(instr2);
								}
								else//will not do the inverse of (varna := varnb) because we can't be sure if the assigments happen at the end of FB call!
								{
									VMInstruction instr2 = new VMInstruction();
                                    if (arg.UseARM32modeModifications)
                                        instr2.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MEMCP4A");
                                    else
                                        instr2.InstrName = MakeNamespaceIdent(fVMSysNamespace, "MEMCP");
									instr2.InstrType = VMInstrType.itStandard;
									instr2.fSrcLineOffset = tmptl.it.LiniaKodu;

									instr2.Operands.Add(new VMOperand(vartmpr.RNazwa(MasterID.PNazwa), null, vartmpr, VMInstrType.itStandard));
									instr2.Operands.Add(new VMOperand(searchup.RNazwa(MasterID.PNazwa), null, searchup, VMInstrType.itStandard));
									// The size immediate is vartmpr.fAllocSize formatted by
									// IntToHexEx with width 8 in ARM32 mode and 4 otherwise.
									instr2.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(vartmpr.fAllocSize, arg.UseARM32modeModifications ? 8 : 4, true), null, VMInstrType.itImmediateValue));
									StoreResult.AddInstr(instr2);
								}
							}
							else
								return arg.Errors.ReportError(tmptl.it.LiniaKodu, Messages.Parser_E16B);
						}
						else
							return arg.Errors.ReportError(tmptl.it.LiniaKodu, String.Format(Messages.Parser_E16C, name));
					}
					else
                    {
						arg.Errors.ReportError(tmptl.it.LiniaKodu, String.Format(Messages.Parser_E16D));
                    }
				}
				else
					return arg.Errors.ReportError(tmptl.it.LiniaKodu, String.Format(Messages.Parser_E16E, tmptl.it.Tekst));
				tlist.RemoveAt(0);
            }
			return true;
		}

		/// <summary>
		/// Emits CALB for a call with no argument list. The current token must name something other
		/// than a global or built-in type, lft must be a variable of function block type, and
		/// members are inherited into resvar. The operands are lft's relative name and the block's
		/// execution label.
		/// </summary>
		public bool CallWithoutArguments(TokenList InputTokens, STIdentifier lft, STVariable resvar, STIdentifier MasterID, VMInstrList StoreResult, STParser.ParserArguments arg)
		{
			VMInstruction instr = new VMInstruction();
			instr.InstrName = MakeNamespaceIdent(fVMSysNamespace, "CALB");
			instr.fSourceCodeInfo = arg.SourceInfo;
			instr.fSrcLineOffset = InputTokens.it.LiniaKodu;
			instr.InstrType = VMInstrType.itStandard;
			instr.Pozycja = -1;

            int loctyp;
			STIdentifier idt = MasterID.BrowseIdent(InputTokens.it.Tekst, arg.GlobalRoot, out loctyp);
            if (idt == null || loctyp == (int)STAbstractTypeIdInfo.idGlobalType || loctyp == (int)STAbstractTypeIdInfo.idBuiltInType)//can not call other type with function arguments (),
				return arg.Errors.ReportError(InputTokens.it.LiniaKodu, String.Format(Messages.Parser_E14C, InputTokens.it.Tekst));

			// The name token is consumed before the type checks, and reaching the end here is an
			// error.
			if (!InputTokens.NextTo())
				return arg.Errors.ReportStandardError(InputTokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

			STVariable lvarft = lft as STVariable;
			if (lvarft.VarType.TypeCat != STTypeCat.tcFunctionBlock)
				return arg.Errors.ReportError(InputTokens.it.LiniaKodu, String.Format(Messages.Parser_E155, resvar.PNazwa, STUtils.STTypeCatToString(resvar.VarType.TypeCat)));
			STFunctionBlock tmpfb;
			tmpfb = lvarft.VarType as STFunctionBlock;
            if (tmpfb == null)
                return arg.Errors.ReportError(resvar.fSrcLineOffset, String.Format(Messages.Parser_E156, resvar.VarTypeAsString));
            if (!arg.GlobalRoot.InheritMembersForInstance(tmpfb, resvar, arg.Errors, resvar.fSrcLineOffset))
                return arg.Errors.ReportError(InputTokens.it.LiniaKodu, String.Format(Messages.Parser_E157, tmpfb.PNazwa));
			// The called instance is lft, while member inheritance above was done for resvar.
			instr.Operands.Add(new VMOperand(lvarft.RNazwa(MasterID.PNazwa), null, lvarft, VMInstrType.itStandard));
			instr.Operands.Add(new VMOperand(CreateExecCodeLabel(tmpfb.PNazwa), null, tmpfb, VMInstrType.itLabel));
			StoreResult.AddInstr(instr);
			return true;
		}
    }

}
