/*
 * Compiles one ST assignment into VM instructions appended to StoreResult. ParseCodeAssignment
 * first works out the target's type with EvalTryExpressionType and registers a uniquely named
 * temporary of that type in MasterID. It then folds constants in both trees, throwing away errors
 * from that pass, and generates the right-hand side into the temporary. Next it picks a store
 * strategy from the left tree's shape: a plain identifier, a one-level array element, a member or
 * bit, or a deeper tree written through a computed address. MakeBitAssignmentCode and
 * HasBitAssignmentOperation handle "var.N" bit targets.
 */
using System;
using System.Collections.Generic;
using System.Collections;
//using PelleRa.SADlgForms;
using Annotations = System.Collections.Specialized.StringCollection;

namespace PelleRa {
namespace STComp05 {
public partial class STParser {
	//parsuje jedno przypisanie; wynikowe kody VM zapisuje w podanym param StoreResult
	public bool ParseCodeAssignment(ExpressionNode ZapisWynik, VMInstrList StoreResult,
					STIdentifier MasterID, ParserArguments arg, ExpressionNode Drzewo,
					bool AllowFromRoot) {
		//ewaluacja tymczasowego przy ewaluacji Argsow nie powinna zakanczac sie mozliwymi bledami które nie zakacza sie komunikatami
		ParserArguments fakearg = new ParserArguments();
		// The constant-folding passes below report into this private list, so their errors never
		// reach arg.Errors.
		fakearg.Errors = new LocationList();
		// Clears only the foCheckForDirectIO bit and keeps every other flag from arg for the
		// folding passes.
		fakearg.OtherFlags = arg.OtherFlags & ~EFlagsOther.foCheckForDirectIO;
		fakearg.TokenizerFlags = arg.TokenizerFlags;
		fakearg.GlobalRoot = arg.GlobalRoot;
		fakearg.SourceInfo = arg.SourceInfo;
		fakearg.CurrentPrefix = arg.CurrentPrefix;
		fakearg.CompilerWidth = arg.CompilerWidth;
		fakearg.GeneratorFlags = arg.GeneratorFlags;

		bool Result;
		//1. generuj kod wyliczajacy wartosc prawej czesci przypisania
		STVariable tempresvar = new STVariable();

		//SPECJALNE ZACHOWANIE - tworzenie tymczasowego bufora na niejawny wynik przypisania czasowego
		tempresvar.Nazwa = STUtils.GetUniqId("?TEMP?");
		tempresvar.VarVisibility = (int)EVarVisible.PRemoteBurst;//search in file-level only
		// The temporary takes its line from the left-hand side's root token.
		tempresvar.fSrcLineOffset = ZapisWynik.Data.LiniaKodu;

		// If the target's type cannot be worked out, nothing is generated. In most branches
		// EvalTryExpressionType has already reported why.
		if(!EvalTryExpressionType(ZapisWynik, ref tempresvar, MasterID, arg)) {
			return false;
		}

		// EvalTryExpressionType may set only the type name. It is resolved here through the global
		// table and stays null if that name is unknown.
		if(tempresvar.VarType == null && !String.IsNullOrEmpty(tempresvar.VarTypeAsString)) {
			int iTypePrefix;
			tempresvar.VarType = arg.GlobalRoot.QueryGlobalNameType(tempresvar.VarTypeAsString, out iTypePrefix) as STAbstractType;
		}
		// Giving the temporary the target type's allocation size and flag keeps the stored value
		// the same width as the destination.
		if(tempresvar.VarType != null) {
			tempresvar.fAllocSize = tempresvar.VarType.fAllocSize;
			tempresvar.fAllocated = tempresvar.VarType.fAllocated;
		}

		// Registration must come before code generation, because the generated instructions refer
		// to the temporary as a member of MasterID.
		if(!MasterID.RegisterMemberEx(tempresvar, arg.Errors, tempresvar.fSrcLineOffset)) {
			return false;
		}
		Stack<STVariable> fakestack = new Stack<STVariable>();
		// Drzewo is passed by ref, so the folded right-hand tree may replace the caller's tree
		// before code is generated from it.
		OptimizeExpressionTreeForConst(ref Drzewo, tempresvar, MasterID, fakestack, fakearg);
		// The stack and error list are emptied so the second pass does not see leftovers from the
		// first.
		fakestack.Clear();
		fakearg.Errors.Clear();
		STVariable fakeres = new STVariable();
		// The left-hand tree is folded too, for example constant index expressions, with a
		// throwaway result variable.
		OptimizeExpressionTreeForConst(ref ZapisWynik, fakeres, MasterID, fakestack, fakearg);

		// The final true is passed through to MakeCodeFromExpressionTree; index expressions below
		// pass false.
		Result = MakeCodeFromExpressionTree(Drzewo, ref tempresvar, arg, MasterID, StoreResult, true);

		if(true == Result) {
			//2. ZapisWynik zawiera informacje o rodzaju przypisania, podzial nastepuje na podstawie tego co znajduje pod spodem tego przypisania
			int iMaxTreeDepth = ZapisWynik.GetTreeDepth(0);
			BasicToken qt;
			STIdentifier viDest;
			STVariable vvDest;
			STArrayType vtaType;
			int iIndexerIdx;
			STVariable vvIndexed = null;
			VMInstruction file;
			int iVal;
			STVariable vvSize;
			LocationList SavedErrors;
			STVariable vvFakeIdxIdent;
			KeyValPair kvTemp;
			int iSize;
			KeyValPair kvSize;
			STVariable vvSize2;
			VMInstruction file2;
			STVariable objptr, objbitnr, bitnr;
			STAbstractType atBitVarType;
			STVariable vvBarMntr;
			KeyValPair kvTemp2;
			VMInstruction file1a;

			if(iMaxTreeDepth < 2) {
				qt = ZapisWynik.Data;
				switch(qt.Typ) {
					case STTokenType.ttIdentifier: {//mamy "zmiennna:= ???"
						// For a plain identifier, MakeOldAssignmentCode stores the temporary into
						// the named variable.
						Result = MakeOldAssignmentCode(qt, StoreResult, MasterID, arg, ref tempresvar);
					}
					break;
					case STTokenType.ttOperator: {
						if(ZapisWynik.Data.Tekst.Equals("[]")) {
							// Nodes[0] of a "[]" node is the array. It must resolve to a variable
							// whose type is an array.
							viDest = GetIdentifierByTree(MasterID, ZapisWynik.FirstChildNode, arg, AllowFromRoot);
							if(viDest == null) {
								return arg.Errors.ReportError(ZapisWynik.FirstChildNode.Data.LiniaKodu, string.Format(Messages.Parser_E26E, ZapisWynik.FirstChildNode.ToStringExpr()));
							}
							vvDest = viDest as STVariable;
							if(vvDest == null) {
								return arg.Errors.ReportError(ZapisWynik.FirstChildNode.Data.LiniaKodu, string.Format(Messages.Parser_E26F, ZapisWynik.FirstChildNode.ToStringExpr()));
							}
							vtaType = vvDest.VarType as STArrayType;
							if(vtaType == null) {//nie jest var tablicy
								return arg.Errors.ReportError(ZapisWynik.FirstChildNode.Data.LiniaKodu, string.Format(Messages.Parser_E174, vvDest.PNazwa, vvDest.VarTypeAsString));
							}
							// The node count minus the base node gives the number of indices. For
							// a[i,j] there are 3 nodes, so 2 indices, which must equal the array's
							// dimension count.
							iIndexerIdx = ZapisWynik.Nodes.Count - 1;
							if(vtaType.Levels.Count != iIndexerIdx) {
								return arg.Errors.ReportError(ZapisWynik.FirstChildNode.Data.LiniaKodu, string.Format(Messages.Parser_E291, iIndexerIdx, vtaType.Levels.Count));
							}
							// From here on the variable points at the current index node, starting
							// with Nodes[1].
							iIndexerIdx = 1;
							vvFakeIdxIdent = null;
							for(int iGenCounter = 0; iGenCounter < vtaType.Levels.Count; iGenCounter++) {
								vvIndexed = CreateArrayIndexerIdent(vvDest, MasterID, arg, ZapisWynik.Data.LiniaKodu);
								vvIndexed.VarVisibility &= ~(int)EVarVisible.PRemoteBurst;//search as default

								// A trial evaluation to a constant runs with a fresh error list,
								// so a non-constant index is not an error. The saved list is
								// restored on both branches.
								SavedErrors = arg.Errors;
								arg.Errors = new LocationList();
								STVariable check = new STVariable();
								KeyValPair tam;
								int tem;

								if(this.EvalExpressionTreeToConst(ZapisWynik.Nodes[iIndexerIdx],
													    check, MasterID, new Stack<STVariable>(),
													    arg, out tam, out tem)) {
									//Sprawdzenie zakresu indeksera
									arg.Errors = SavedErrors;
									// A constant index is range-checked at compile time. With
									// ARRAY[1..5], a constant 7 reports E251 with bounds 1 and 5.
									if(ParseInt(tam.Value, out tem, arg.GlobalRoot)) {
										if(tem < vtaType.Levels[iGenCounter].LowBoundAsInt || tem > vtaType.Levels[iGenCounter].UprBoundAsInt) {
											return arg.Errors.ReportError(ZapisWynik.Nodes[iIndexerIdx].Data.LiniaKodu,
														      string.Format(Messages.Parser_E251, tem, vtaType.Levels[iGenCounter].LowBoundAsInt, vtaType.Levels[iGenCounter].UprBoundAsInt));
										}
									}
								} else {
									arg.Errors = SavedErrors;
								}
								// Code that computes the index value into this dimension's indexer
								// variable is appended here.
								if(!MakeCodeFromExpressionTree(ZapisWynik.Nodes[iIndexerIdx],
											       ref vvIndexed, arg, MasterID, StoreResult, false)) {
									return arg.Errors.ReportError(ZapisWynik.Nodes[iIndexerIdx].Data.LiniaKodu, Messages.Parser_E175);
								}
								//SPECJALNE ZACHOWANIE - ustalanie typu zwracanego kodem "zmiennna:= ???" z przypisaniami tablic w precyzyjnym zakresie
								if(tempresvar.VarType == null || arg.GlobalRoot.SubCompareTypes(tempresvar.VarType, vtaType.TypeOf) == true) {
									tempresvar.VarType = vtaType.TypeOf;
									tempresvar.VarTypeAsString = tempresvar.VarType.PNazwa;

									tempresvar.fAllocSize = vtaType.TypeOf.fAllocSize;
									tempresvar.fAllocated = vtaType.TypeOf.fAllocated;
									//prba wytypowania typu zmiennej otwiera nowy, logiczny kontekst zmiennej
									if(tempresvar.fSourceCodeInfo == null) {
										tempresvar.fSourceCodeInfo = arg.SourceInfo;
										tempresvar.fSrcLineOffset = ZapisWynik.FirstChildNode.Data.LiniaKodu;
									}
								}
								// CEAC takes the indexer, the lower bound and the span (upper
								// minus lower). For bounds 3..7 the two constants are 3 and 4.
								file = new VMInstruction();
								file.InstrType = VMInstrType.itStandard;
								file.InstrName = MakeNamespaceIdent(fVMSysNamespace, "CEAC");
								file.fSourceCodeInfo = arg.SourceInfo;
								file.fSrcLineOffset = ZapisWynik.Data.LiniaKodu;
								file.Operands.Add(new VMOperand(vvIndexed.Nazwa, null, vvIndexed, VMInstrType.itStandard));//0
								kvTemp = new KeyValPair();
								kvTemp.TypeVal = arg.GlobalRoot.QueryGlobalNameType("INT", out iVal, STTypeCat.tcBuildInType) as STAbstractType;
								kvTemp.Value = string.Format("{0}", vtaType.Levels[iGenCounter].LowBoundAsInt);
								if(!this.GetConstVariableFor(kvTemp, MasterID, ZapisWynik.Data.LiniaKodu, arg, out vvSize)) {
									return arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, Messages.Parser_E176);
								}
								file.Operands.Add(new VMOperand(vvSize.RNazwa(MasterID.PNazwa), null, vvSize, VMInstrType.itStandard));//1
								// This constant is upper minus lower, one less than the
								// dimension's element count.
								kvTemp.Value = string.Format("{0}", (vtaType.Levels[iGenCounter].UprBoundAsInt - vtaType.Levels[iGenCounter].LowBoundAsInt));
								if(!this.GetConstVariableFor(kvTemp, MasterID, ZapisWynik.Data.LiniaKodu, arg, out vvSize)) {
									return arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, Messages.Parser_E177);
								}
								file.Operands.Add(new VMOperand(vvSize.RNazwa(MasterID.PNazwa), null, vvSize, VMInstrType.itStandard));//2
								StoreResult.AddInstr(file);

								// The first dimension's indexer becomes the accumulator that all
								// later dimensions are added into.
								if(vvFakeIdxIdent == null) {
									vvFakeIdxIdent = vvIndexed;
								}

								// For dimension k > 0 the multiplier is the product of the lengths
								// of all earlier dimensions. For ARRAY[0..2, 0..4], dimension 1
								// gets 3, so the accumulator ends as idx0 + idx1*3 from the values
								// CEAC left in the indexers.
								if(iGenCounter > 0) {
									kvSize = new KeyValPair();
									kvSize.TypeVal = kvTemp.TypeVal;
									iSize = 1;
									for(int iS = 0; iS < iGenCounter; iS++) {
										iSize *= (vtaType.Levels[iS].UprBoundAsInt - vtaType.Levels[iS].LowBoundAsInt + 1);
									}
									kvSize.Value = string.Format("{0}", iSize);
									if(!this.GetConstVariableFor(kvSize, MasterID, ZapisWynik.Data.LiniaKodu, arg, out vvSize2)) {
										return arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, Messages.Parser_E176);
									}
									// MUL scales this dimension's indexer in place by that
									// product. The ADD below then adds it into the accumulator.
									file1a = new VMInstruction();
									file1a.InstrType = VMInstrType.itStandard;
									file1a.InstrName = MakeNamespaceIdent(fDefNamespace, "MUL");
									file1a.Pozycja = ZapisWynik.Data.LiniaKodu;
									file1a.Operands.Add(new VMOperand(vvIndexed.RNazwa(MasterID.PNazwa), null, vvIndexed, VMInstrType.itStandard));
									file1a.Operands.Add(new VMOperand(vvIndexed.RNazwa(MasterID.PNazwa), null, vvIndexed, VMInstrType.itStandard));
									file1a.Operands.Add(new VMOperand(vvSize2.RNazwa(MasterID.PNazwa), null, vvSize2, VMInstrType.itStandard));
									StoreResult.AddInstr(file1a);

									file2 = new VMInstruction();
									file2.InstrType = VMInstrType.itStandard;
									file2.InstrName = MakeNamespaceIdent(fDefNamespace, "ADD");
									file2.Pozycja = ZapisWynik.Data.LiniaKodu;
									file2.Operands.Add(new VMOperand(vvFakeIdxIdent.RNazwa(MasterID.PNazwa), null, vvFakeIdxIdent, VMInstrType.itStandard));
									file2.Operands.Add(new VMOperand(vvFakeIdxIdent.RNazwa(MasterID.PNazwa), null, vvFakeIdxIdent, VMInstrType.itStandard));
									file2.Operands.Add(new VMOperand(vvIndexed.RNazwa(MasterID.PNazwa), null, vvIndexed, VMInstrType.itStandard));
									StoreResult.AddInstr(file2);
								}
								// Moves on to the next index node, which pairs with
								// Levels[iGenCounter + 1].
								iIndexerIdx++;
							}//for(int iGenCounter=0; ...
							file = new VMInstruction();
							file.InstrType = VMInstrType.itStandard;
							bool ArNeedsModfication = false;
							// In FPGA mode the write is always AUWR with a size operand. Otherwise
							// element sizes 1, 2, 4 and 8 pick AOWR, ATWR, AFWR and AQWR. Any
							// other size, 3 included, falls back to AUWR and also needs the size
							// operand.
							if(arg.UseFPGAModifications) {
								ArNeedsModfication = true;
								file.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AUWR");
							} else {
								switch(vtaType.TypeOf.fAllocSize) {
									case 1:
										file.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AOWR");
										break;
									case 2:
										file.InstrName = MakeNamespaceIdent(fVMSysNamespace, "ATWR");
										break;
									case 4:
										file.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AFWR");
										break;
									case 8:
										file.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AQWR");
										break;

									default:
									case 3:
										file.InstrName = MakeNamespaceIdent(fVMSysNamespace, "AUWR");
										ArNeedsModfication = true;
										break;
								}//switch(vtaType.TypeOf.fAllocSize)
							}//if(arg.UseFPGAModifications)
							file.fSourceCodeInfo = arg.SourceInfo;
							file.fSrcLineOffset = ZapisWynik.Data.LiniaKodu;

							// Operand order is the value (the temporary), then the array variable,
							// then the accumulated index.
							file.Operands.Add(new VMOperand(tempresvar.RNazwa(MasterID.PNazwa), null, tempresvar, VMInstrType.itStandard));//0
							file.Operands.Add(new VMOperand(viDest.RNazwa(MasterID.PNazwa), null, viDest, VMInstrType.itStandard));//1
							file.Operands.Add(new VMOperand(vvFakeIdxIdent.Nazwa, null, vvFakeIdxIdent, VMInstrType.itStandard));//2

							// When the array variable carries optEnable4ByteModeForArm in its
							// visibility bits, GAWR replaces whatever was chosen above and the
							// size operand is forced.
							if(CPD_Objs.HasBitSet(vvDest.VarVisibility, optEnable4ByteModeForArm)) {
								file.InstrName = MakeNamespaceIdent(fVMSysNamespace, "GAWR");
								ArNeedsModfication = true;
							}
							// The optional fourth operand is the element size as a BYTE constant,
							// for example 3 for a 3-byte element. It fails if BYTE is not a
							// built-in type.
							if(ArNeedsModfication) {//3
								kvTemp2 = new KeyValPair();
								kvTemp2.TypeVal = arg.GlobalRoot.QueryGlobalNameType("BYTE", out iVal, STTypeCat.tcBuildInType) as STAbstractType;
								if(kvTemp2.TypeVal == null) {
									return arg.Errors.ReportStandardError(ZapisWynik.Data.LiniaKodu, STStandardErrors.ErBuildInTypeByQualify, "BYTE");
								}
								kvTemp2.Value = string.Format("{0}", vtaType.TypeOf.fAllocSize);
								if(!this.GetConstVariableFor(kvTemp2, MasterID, ZapisWynik.Data.LiniaKodu, arg, out vvSize)) {
									return arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, Messages.Parser_E227);
								}
								file.Operands.Add(new VMOperand(vvSize.RNazwa(MasterID.PNazwa), null, vvSize, VMInstrType.itStandard));//3
							}
							StoreResult.AddInstr(file);
						} else/*if(ZapisWynik.Data.Tekst.Equals("[]"))*/
						if(ZapisWynik.Data.Tekst.Equals(".")) {//mamy "zmiennna.coscos:= ???"
						    // "x.N" with an integer constant N is a bit write. It is delegated
						    // whole, and its result is returned directly.
						    if(this.HasBitAssignmentOperation(ZapisWynik)) {
						    		return this.MakeBitAssignmentCode(ZapisWynik, StoreResult, MasterID,
						    										  arg, ref tempresvar);
						    }
							//1st Element Fix:
							viDest = MasterID.GetIdentifierByName(ZapisWynik.FirstChildNode.Data.Tekst);
							if(viDest == null) {
								viDest = MasterID.BrowseIdent(ZapisWynik.FirstChildNode.Data.Tekst, arg.GlobalRoot, out iVal);
								if(viDest == null || iVal > (int)EVarVisible.PLocal) {
									return arg.Errors.ReportError(ZapisWynik.FirstChildNode.Data.LiniaKodu, string.Format(Messages.Parser_E185, ZapisWynik.FirstChildNode.Data.Tekst, iVal));
								}
							}
							if(viDest.TypeCat != STTypeCat.tcVariable) {
								return arg.Errors.ReportError(ZapisWynik.FirstChildNode.Data.LiniaKodu, string.Format(Messages.Parser_E186, ZapisWynik.FirstChildNode.Data.Tekst));
							}
							vvDest = viDest as STVariable;
							//wykrywamy object.BarWsk.zmienna przypadek szczególny dla dostepu do LocalVar FunBlock z przypisaniami
							STFunctionBlock FBBarVvDest = vvDest.VarType as STFunctionBlock;
							// Special case: a flagged variable whose type is a function block. The
							// member is looked up in the block, and the base's address is
							// evaluated into a new addressing variable. AssignToFBParamByPtr then
							// writes the temporary through that pointer. The break leaves Result
							// true from the right-hand-side generation.
							if(CPD_Objs.HasBitSet(vvDest.VarVisibility, optEnable4ByteModeForArm) && (FBBarVvDest != null)) {
								objptr=null; objbitnr=null; bitnr=null;
								viDest = FBBarVvDest.GetIdentifierByName(ZapisWynik.LastChildNode.Data.Tekst);
								if(viDest == null) {
									return arg.Errors.ReportStandardError(ZapisWynik.LastChildNode.Data.LiniaKodu, STStandardErrors.ErUnknownName, ZapisWynik.LastChildNode.Data.Tekst);
								}
								//symuluj tworzenia zmiennej adresowej BarWskBool
								vvBarMntr = viDest as STVariable;
								if(!CreateAddressingVariable(ref objptr, MasterID, arg, ZapisWynik.LastChildNode.Data.LiniaKodu)) {
									return false;
								}
								if(!this.EvalAddressIdentifierByTree(	MasterID, ZapisWynik.FirstChildNode,
																		arg, true, StoreResult,
																		ref objptr, out atBitVarType)) {
									return false;
								}
								//faktyczna gimnastyka podstawienia wskaznika i wywolania odpowiedniej funkcji dla adresu
								if(!AssignToFBParamByPtr(MasterID, StoreResult, arg,
																	ref objptr, ref objbitnr, ref bitnr,
																	ZapisWynik.Data.LiniaKodu, vvBarMntr, tempresvar)) {
									return false;
								}
								break;
							}
							// Otherwise a copy of the base token gets the text "base.member" (for
							// example "s.x"), and the plain-identifier store is reused on it.
							qt = new BasicToken(ZapisWynik.FirstChildNode.Data);
							qt.Tekst = string.Format("{0}.{1}", ZapisWynik.FirstChildNode.Data.Tekst, ZapisWynik.LastChildNode.Data.Tekst);
							Result = this.MakeOldAssignmentCode(qt, StoreResult, MasterID, arg, ref tempresvar);
						}//if(ZapisWynik.Data.Tekst.Equals("."))
					}
					break;

					// Any other token type emits no store; Result keeps the value from the
					// right-hand-side generation.
					default: {
					}
					break;
				}//switch(qt.Typ)
			} else {//ewaluacja posiadajaca co najmniej 2 takty na vm
				// Deep bit writes such as s.x.3 use read-modify-write. The container s.x is read
				// into ?BAT?, and the bit is changed in ?BAT?. Then the general address path below
				// writes ?BAT? back to s.x.
				if(ZapisWynik.Data.Tekst.Equals(".") && this.HasBitAssignmentOperation(ZapisWynik)) {
					//Przerzucenie R/W bita definicji do zmiennej tymczasowej
					ExpressionNode FixExpWzgl = ZapisWynik.FirstChildNode.CloneTreeFromSelf();
					STVariable tempBat = new STVariable();
					tempBat.Nazwa = STUtils.GetUniqId("?BAT?");
					tempBat.VarVisibility = (int)EVarVisible.PRemoteBurst;//search in file-level only
					if(!MasterID.RegisterMemberEx(tempBat, arg.Errors, ZapisWynik.Data.LiniaKodu)) {
						return false;
					}
					if(!MakeCodeFromExpressionTree(FixExpWzgl, ref tempBat, arg, MasterID, StoreResult, true)) {
						return false;
					}
					// The rebuilt tree "?BAT?.N" uses copied tokens, so renaming its first child
					// leaves the original tokens unchanged.
					FixExpWzgl = new ExpressionNode(new BasicToken(ZapisWynik.Data));
					FixExpWzgl.Nodes.Add(new ExpressionNode(new BasicToken(ZapisWynik.FirstChildNode.Data)));
					FixExpWzgl.FirstChildNode.Data.Tekst = tempBat.RNazwa(MasterID.PNazwa);
					FixExpWzgl.FirstChildNode.Data.Typ = STTokenType.ttIdentifier;
					FixExpWzgl.Nodes.Add(new ExpressionNode(new BasicToken(ZapisWynik.LastChildNode.Data)));
					if(!this.MakeBitAssignmentCode(FixExpWzgl,
												 StoreResult, MasterID,
												 arg, ref tempresvar)) {
						return false;
					}
					// From here on the destination is the container and the value stored is the
					// modified ?BAT?, not the right-hand side.
					ZapisWynik = ZapisWynik.FirstChildNode;
					tempresvar = tempBat;
				}
				//dostep bezposredni poprzez adres docelowego obiektu
				STVariable destvar = null;
				STAbstractType destbasetype = null;
				// Emits code that puts the destination's address into destvar and returns its base
				// type. ExecuteUploadContentAsWrite then writes the temporary there, and runs only
				// if this succeeds.
				Result = this.EvalAddressIdentifierByTree(MasterID, ZapisWynik,
								arg, true, StoreResult,
								ref destvar, out destbasetype);
				if(Result == true) {
					Result = this.ExecuteUploadContentAsWrite(destvar, destbasetype, tempresvar,
											MasterID, StoreResult, arg);
				}
			}//if(iMaxTreeDepth < 2)
		}//if(true == Result)

		return Result;
	}//public bool ParseCodeAssignment(...)




	/// <summary>
	/// Emits a four-instruction sequence for "var.N := value": JRZ on the value with an immediate,
	/// an OR of var with (1 &lt;&lt; N), JR with another immediate, and an AND of var with the
	/// inverted mask.
	/// </summary>
	private bool MakeBitAssignmentCode(	ExpressionNode ZapisWynik, VMInstrList StoreResult,
										STIdentifier MasterID, ParserArguments arg, ref STVariable resvar) {
		int iBitNr;
		BasicToken bttemp;
		bttemp = ZapisWynik.LastChildNode.Data;
		// The bit number must parse as an integer; otherwise E1A5 is reported on that token.
		if(ParseInt(bttemp.Tekst, out iBitNr, arg.GlobalRoot)) {
			ulong BitMask = 1;
			BitMask <<= iBitNr;
			VMInstruction file = new VMInstruction(MakeNamespaceIdent(fVMSysNamespace, "JRZ"), null);
			file.Operands.Add(new VMOperand(resvar.RNazwa(MasterID.PNazwa), null, resvar, VMInstrType.itStandard));
			// The AVR width is rejected with E297 before any instruction has been added.
			if(arg.CompilerWidth == EVMWidth.AVR) {
				return arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, Messages.Parser_E297);
			}
			// The immediate depends only on the compiler width value w: 4*(w/2)+4, for example 12
			// when w is 4.
			int iTemp = (4 * ((int)arg.CompilerWidth >> 1) + 4);
			file.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(iTemp, (int)arg.CompilerWidth, true), null, VMInstrType.itImmediateValue));
			StoreResult.AddInstr(file);
			STVariable MemSrcVar = GetIdentifierByTree(MasterID, ZapisWynik.FirstChildNode, arg, true) as STVariable;
			if(MemSrcVar == null) {
				return arg.Errors.ReportError(ZapisWynik.FirstChildNode.Data.LiniaKodu, string.Format(Messages.Parser_E26F, ZapisWynik.FirstChildNode.ToStringExpr()));
			}
			//przygotuj kod ustawiajacy bit
			KeyValPair dynBitVal = new KeyValPair(BitMask.ToString(),MemSrcVar.VarType);
			STVariable vvBitMask;
			if(!this.GetConstVariableFor(	dynBitVal, MasterID, ZapisWynik.Data.LiniaKodu, arg, out vvBitMask)) {
				return arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, string.Format(Messages.Parser_E183, dynBitVal.Value, dynBitVal.TypeVal.PNazwa, MasterID.PNazwa));
			}
			file = new VMInstruction(MakeNamespaceIdent(fDefNamespace, "OR"), null);
			file.Operands.Add(new VMOperand(MemSrcVar.RNazwa(MasterID.PNazwa), null, MemSrcVar, VMInstrType.itStandard));
			file.Operands.Add(new VMOperand(MemSrcVar.RNazwa(MasterID.PNazwa), null, MemSrcVar, VMInstrType.itStandard));
			file.Operands.Add(new VMOperand(vvBitMask.RNazwa(MasterID.PNazwa), null, vvBitMask, VMInstrType.itStandard));
			StoreResult.AddInstr(file);
			file = new VMInstruction(MakeNamespaceIdent(fVMSysNamespace, "JR"), null);
			// The second immediate is 3*(w/2)+2, for example 8 when w is 4.
			iTemp = (3 * ((int)arg.CompilerWidth >> 1) + 2);
			file.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(iTemp, (int)arg.CompilerWidth, true), null, VMInstrType.itImmediateValue));
			StoreResult.AddInstr(file);
			//kod ustawiajacy bit do zera
			BitMask = ~BitMask;
			ulong fakebm = 0;
			// The target's width in bits is its allocation size times 8. The bit number must be
			// below it; bit 8 of a 1-byte type reports E298 with 7 as the highest allowed.
			int fakenb = dynBitVal.TypeVal.fAllocSize * 8;
			if(iBitNr >= fakenb) {
				return arg.Errors.ReportError(ZapisWynik.LastChildNode.Data.LiniaKodu, string.Format(Messages.Parser_E298, iBitNr, fakenb - 1, dynBitVal.TypeVal.PNazwa));
			}
			// Builds fakenb one bits by shifting ones in. For 64 bits this yields all ones,
			// whereas 1UL << 64 in C# would give 1.
			for(int iManBit = 0; iManBit < fakenb; iManBit++) {
				fakebm <<= 1;
				fakebm |= (ulong)1;
			}
			// Trims the inverted mask to the type's width so the constant fits. For a 1-byte type
			// and bit 2, ~4 masked with 0xFF gives 251 (0xFB).
			BitMask &= fakebm;
			dynBitVal.Value = BitMask.ToString();
			if(!this.GetConstVariableFor(	dynBitVal, MasterID, ZapisWynik.Data.LiniaKodu, arg, out vvBitMask)) {
				return arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, string.Format(Messages.Parser_E183, dynBitVal.Value, dynBitVal.TypeVal.PNazwa, MasterID.PNazwa));
			}
			file = new VMInstruction(MakeNamespaceIdent(fDefNamespace, "AND"), null);
			file.Operands.Add(new VMOperand(MemSrcVar.RNazwa(MasterID.PNazwa), null, MemSrcVar, VMInstrType.itStandard));
			file.Operands.Add(new VMOperand(MemSrcVar.RNazwa(MasterID.PNazwa), null, MemSrcVar, VMInstrType.itStandard));
			file.Operands.Add(new VMOperand(vvBitMask.RNazwa(MasterID.PNazwa), null, vvBitMask, VMInstrType.itStandard));
			StoreResult.AddInstr(file);
			return true;
		}	else {
			return arg.Errors.ReportError(ZapisWynik.LastChildNode.Data.LiniaKodu, string.Format(Messages.Parser_E1A5, ZapisWynik.LastChildNode.Data.Tekst));
		}
	}


	/// <summary>
	/// True for a "." node whose right child is an integer constant, as in flags.3. The left side
	/// is not checked.
	/// </summary>
	private bool HasBitAssignmentOperation(ExpressionNode ZapisWynik) {
		return (ZapisWynik.Data.Tekst.Equals(".", StringComparison.OrdinalIgnoreCase) && ZapisWynik.LastChildNode.Data.IsIntConst());
	}


	//Funkcja ustalajaca typ lewej strony przypisania "zmiennna:= ???"
	private bool EvalTryExpressionType(ExpressionNode ZapisWynik, ref STVariable resvar,
					   STIdentifier MasterID, ParserArguments arg) {
		// Writes the left-hand side's type into resvar, as VarType, VarTypeAsString or both, by
		// recursing through "." and "[]" nodes. A lone identifier gives its own type, "a.N" gives
		// BOOL, "a.b" gives the member's type, and "a[...]" gives the element type. Result stays
		// false on any other shape.
		bool Result = false;
		int idLocalization;
		STIdentifier idLastFounded;
		STVariable ObjLastFounded, ObjTypeHolder, ObjStrucElem;
		int iPrefix;
		STArrayType ArrayFounded;
		int BuildInTypeIdent;
		if(ZapisWynik.GetTreeDepth(0) == 0) {
			if(ZapisWynik.Data.Typ == STTokenType.ttIdentifier) {
				idLocalization = 0;
				idLastFounded = MasterID.GetIdentifierByName(ZapisWynik.Data.Tekst);
				if(idLastFounded == null) {
					idLastFounded = MasterID.BrowseIdent(ZapisWynik.Data.Tekst, arg.GlobalRoot, out idLocalization);
				}
				ObjLastFounded = idLastFounded as STVariable;
				// Only localizations 0 to 2 are accepted; a direct hit in MasterID leaves the
				// localization at 0.
				if((null != ObjLastFounded) &&
				   (idLocalization >= 0) && (idLocalization <= 2)) {
					resvar.VarType = ObjLastFounded.VarType;
					resvar.VarTypeAsString = ObjLastFounded.VarTypeAsString;
					Result = true;
				} else {
					arg.Errors.ReportStandardError(ZapisWynik.Data.LiniaKodu, STStandardErrors.ErUnknownName, ZapisWynik.Data.Tekst);
				}
			} else {
				arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, string.Format(Messages.Parser_E01E, ZapisWynik.Data.Tekst));
			}
		} else {
			ObjTypeHolder = new STVariable();
			if(ZapisWynik.Data.Tekst == ".") {
				// Recursion resolves nested targets such as s.x.y from the innermost base outward.
				if(false == EvalTryExpressionType(ZapisWynik.FirstChildNode, ref ObjTypeHolder, MasterID, arg)) {
					return false;
				}
				if(ObjTypeHolder.VarType == null && String.IsNullOrEmpty(ObjTypeHolder.VarTypeAsString)) {
					arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, string.Format(Messages.Parser_E28C, ZapisWynik.FirstChildNode.Data.Tekst));
				} else {
					// The parent may carry only a type name, so the name is resolved here before
					// member lookup.
					if(ObjTypeHolder.VarType == null) {
						ObjTypeHolder.VarType = arg.GlobalRoot.QueryGlobalNameType(ObjTypeHolder.VarTypeAsString, out iPrefix) as STAbstractType;
					}
					if(ObjTypeHolder.VarType != null) {
						// A constant after "." means bit access, so the type is BOOL. If BOOL is
						// not found, false is returned without a report.
						if(ZapisWynik.LastChildNode.Data.IsIntConst()) {
							resvar.VarType = arg.GlobalRoot.QueryGlobalNameType("BOOL", out BuildInTypeIdent, STTypeCat.tcBuildInType) as STAbstractType;
							if(resvar.VarType != null) {
								resvar.VarTypeAsString = resvar.VarType.PNazwa;
								Result = true;
							}else{
								Result = false;
							}
						} else {
							if(null != (ObjStrucElem = ObjTypeHolder.VarType.QueryMemberName(ZapisWynik.LastChildNode.Data.Tekst) as STVariable)){
								resvar.VarType = ObjStrucElem.VarType;
								resvar.VarTypeAsString = ObjStrucElem.VarTypeAsString;
								Result = true;
							}else{
								arg.Errors.ReportStandardError(ZapisWynik.Data.LiniaKodu, STStandardErrors.ErUnknownName, ZapisWynik.LastChildNode.Data.Tekst);
							}
						}
					}else{
						arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, string.Format(Messages.Parser_E28C, ZapisWynik.FirstChildNode.Data.Tekst));
					}
				}
			} else if(ZapisWynik.Data.Tekst == "[]") {
				if(false == EvalTryExpressionType(ZapisWynik.FirstChildNode, ref ObjTypeHolder, MasterID, arg)) {
					return false;
				}
				if(ObjTypeHolder.VarType == null && String.IsNullOrEmpty(ObjTypeHolder.VarTypeAsString)) {
					arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, string.Format(Messages.Parser_E28C, ZapisWynik.FirstChildNode.Data.Tekst));
				} else {
					if(ObjTypeHolder.VarType == null) {
						ObjTypeHolder.VarType = arg.GlobalRoot.QueryGlobalNameType(ObjTypeHolder.VarTypeAsString, out iPrefix) as STAbstractType;
					}
					if(ObjTypeHolder.VarType != null) {
						// The number of indices is not checked here; ParseCodeAssignment checks it
						// on the one-level array path.
						if( null != (ArrayFounded = ObjTypeHolder.VarType as STArrayType)){
							resvar.VarType = ArrayFounded.TypeOf;
							resvar.VarTypeAsString = ArrayFounded.TypeOfAsString;
							Result = true;
						}else{
							arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, string.Format(Messages.Parser_E28C, ZapisWynik.LastChildNode.Data.Tekst));
						}
					}else{
						arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, string.Format(Messages.Parser_E28C, ZapisWynik.FirstChildNode.Data.Tekst));
					}
				}
			} else {
				// Any operator other than "." and "[]" cannot be assigned to and is reported with
				// E01E.
				arg.Errors.ReportError(ZapisWynik.Data.LiniaKodu, string.Format(Messages.Parser_E01E, ZapisWynik.Data.Tekst));
			}
		}//if(ZapisWynik.GetTreeDepth(0) == 0)
		return Result;
	}//End bool EvalTryExpressionType(...)
}//class STParser
}//namespace STComp05
}//namespace PelleRa
