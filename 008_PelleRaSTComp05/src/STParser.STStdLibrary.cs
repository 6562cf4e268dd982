/*
 * Binds parsed ST declarations to their types in a second pass, then works out storage sizes and
 * constant initial values. AutoBind_Level2 drives it in a fixed order: it resolves array element
 * types and variable types first, then evaluates variable constants with SubEvalConstant, then
 * sizes structs and arrays with ComputeSpaceForStruct and CalcArraySize, then copies sizes onto
 * variables, and finally resolves function return types. Sizing depends on binding, because both
 * sizing methods read fAllocSize from the resolved types. Any size that cannot be computed yet
 * goes into a shared undefined list, which is retried until it stops shrinking. ImmBasicTokenToKvp
 * separately pairs a literal token's text with its built-in type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PelleRa.STComp05
{
	/// <summary>
	/// Realizuje silnik parsera STParsera
	/// </summary>
	public partial class STParser
	{
		/// <summary>
		/// Returns false on the first failure unless continue-on-error is set. It also returns
		/// early with ReportError's result on any sizing failure, whatever the flag says. Otherwise
		/// the result is the negation of PopErrorFlag.
		/// </summary>
		public bool AutoBind_Level2(STParser.ParserArguments arg)
		{
			List<STArrayType> arrays = arg.GlobalRoot.GetTreeArrays();
			// Bit mask 1 of OtherFlags decides whether a failed binding or evaluation is reported
			// and skipped, or ends the method at once.
			bool continueOnError = CPD_Objs.HasBitSet(arg.OtherFlags, 1);
			// Paired with the PopErrorFlag at the end, so errors reported while continuing still
			// affect the final result.
			arg.Errors.PushErrorFlag();

			// Element types are resolved here because CalcArraySize later reads TypeOf and its
			// fAllocSize.
			foreach (STArrayType arr in arrays)
			{
				if (!BindArrayTypeToType(arr, arg))
				{
					arg.Errors.ReportError(arr.fSrcLineOffset, string.Format(Messages.Parser_E090, arr.PNazwa));
					if (!continueOnError)
					{
						return false;
					}
				}
			}

			List<STVariable> vars = arg.GlobalRoot.GetTreeVars();
			Stack<STVariable> depends = new Stack<STVariable>();
			int index = 0;
			// Filters vars in place. The index advances only when an entry stays, because RemoveAt
			// shifts the following entries down.
			while (index < vars.Count)
			{
				STVariable zm = vars[index];
				if (!BindVariableToType(zm, arg))
				{
					arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E091, zm.PNazwa));
					if (!continueOnError)
					{
						return false;
					}
				}
				// Variables with visibility bit 4 are kept whether or not they have initializer
				// tokens.
				if (CPD_Objs.HasBitSet(zm.VarVisibility, 4))
				{
					index++;
				}
				else if (zm.fInitTokens != null)
				{
					// Array-typed variables with an initializer move to VariablesToEvalAtLevel2,
					// which is created on first use, and are not evaluated in this pass.
					if (arg.GlobalRoot.GetCategoryType(zm.VarType) == CategoryType.ctARRAYType)
					{
						if (arg.VariablesToEvalAtLevel2 == null)
						{
							arg.VariablesToEvalAtLevel2 = new List<STVariable>();
						}
						arg.VariablesToEvalAtLevel2.Add(zm);
						vars.RemoveAt(index);
					}
					else
					{
						index++;
					}
				}
				else
				{
					// Variables with no initializer and without bit 4 are dropped, so no constant
					// is evaluated for them here.
					vars.RemoveAt(index);
				}
			}

			foreach (STVariable zm in vars)
			{
				// Only variables without a ConstValue whose fSourceCodeInfo is the very same
				// object as arg.SourceInfo are evaluated; this is a reference comparison, not
				// value equality.
				if (string.IsNullOrEmpty(zm.ConstValue) && ReferenceEquals(zm.fSourceCodeInfo, arg.SourceInfo))
				{
					// The one stack is reused for every variable, so it is emptied before each
					// top-level SubEvalConstant call.
					depends.Clear();
					if (!SubEvalConstant(zm, depends, zm.ParentObject, arg))
					{
						arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E092, zm.PNazwa));
						if (!continueOnError)
						{
							return false;
						}
					}
				}
			}

			List<STStructType> structs = arg.GlobalRoot.GetTreeStructs();
			// Both sizing methods add not-yet-sizable types here and return 1, so this list
			// carries deferred work between the passes below.
			List<STAbstractType> undefined = new List<STAbstractType>();
			foreach (STStructType stru in structs)
			{
				// Result 0 means the size was computed. The struct is then taken out of undefined
				// in case an earlier struct added it as an unsized member type. Result 1 defers
				// it, and any other value ends the method regardless of continueOnError.
				switch (ComputeSpaceForStruct(stru, undefined, arg))
				{
					case 0:
						{
							int pos = undefined.IndexOf(stru);
							if (pos != -1)
							{
								undefined.RemoveAt(pos);
							}
							break;
						}
					case 1:
						break;
					default:
						return arg.Errors.ReportError(stru.fSrcLineOffset, string.Format(Messages.Parser_E1FD, stru.PNazwa));
				}
			}

			// Arrays run after structs, so an array of a struct type can use the size the first
			// struct pass produced.
			foreach (STArrayType arr in arrays)
			{
				switch (CalcArraySize(arr, undefined, arg))
				{
					case 0:
						{
							int pos = undefined.IndexOf(arr);
							if (pos != -1)
							{
								undefined.RemoveAt(pos);
							}
							break;
						}
					case 1:
						break;
					default:
						return arg.Errors.ReportError(arr.fSrcLineOffset, string.Format(Messages.Parser_E093, arr.PNazwa));
				}
			}

			// Fixed-point retry. A resolved entry is removed and the scan restarts at 0, since it
			// may unblock entries before it. Example: undefined = [S, A], where S has a member of
			// array A. S returns 1, then A returns 0 and is removed; rescanning, S returns 0 and
			// the list is empty.
			int undefIndex = 0;
			while (undefIndex < undefined.Count)
			{
				STStructType stru = undefined[undefIndex] as STStructType;
				if (stru != null)
				{
					switch (ComputeSpaceForStruct(stru, undefined, arg))
					{
						case 0:
							undefined.RemoveAt(undefIndex);
							undefIndex = 0;
							continue;
						case 1:
							undefIndex++;
							continue;
						default:
							return arg.Errors.ReportError(stru.fSrcLineOffset, string.Format(Messages.Parser_E1FD, stru.PNazwa));
					}
				}
				STArrayType arr = undefined[undefIndex] as STArrayType;
				if (arr != null)
				{
					switch (CalcArraySize(arr, undefined, arg))
					{
						case 0:
							undefined.RemoveAt(undefIndex);
							undefIndex = 0;
							continue;
						case 1:
							undefIndex++;
							continue;
						default:
							return arg.Errors.ReportError(arr.fSrcLineOffset, string.Format(Messages.Parser_E093, arr.PNazwa));
					}
				}
				// An entry that is neither a struct nor an array, such as an unsized member type
				// added by ComputeSpaceForStruct, cannot be retried and ends with E1FF.
				return arg.Errors.ReportError(undefined[undefIndex].fSrcLineOffset, string.Format(Messages.Parser_E1FF, undefined[undefIndex].PNazwa));
			}
			// The loop only exits with entries left when a full scan deferred every one of them;
			// all remaining names are listed in E200.
			if (undefined.Count > 0)
			{
				return arg.Errors.ReportError(undefined[0].fSrcLineOffset, string.Format(Messages.Parser_E200, STUtils.TypeListToCommaString(undefined)));
			}

			// The list is fetched again because the earlier one was filtered. Each variable whose
			// type has a nonzero size takes that size and allocation status.
			vars = arg.GlobalRoot.GetTreeVars();
			foreach (STVariable zm in vars)
			{
				if (zm.VarType != null && zm.VarType.fAllocSize != 0)
				{
					zm.fAllocSize = zm.VarType.fAllocSize;
					zm.fAllocated = zm.VarType.fAllocated;
				}
			}

			List<STFunction> functions = arg.GlobalRoot.GetTreeUserFunctions();
			foreach (STFunction fun in functions)
			{
				// With no return type name, a resolved ReturnType object supplies the name; with
				// neither, the function gets E094.
				if (string.IsNullOrEmpty(fun.ReturnTypeAsString))
				{
					if (fun.ReturnType != null)
					{
						fun.ReturnTypeAsString = fun.ReturnType.PNazwa;
						continue;
					}
					return arg.Errors.ReportError(fun.fSrcLineOffset, string.Format(Messages.Parser_E094, fun.PNazwa));
				}
				if (fun.ReturnType != null)
				{
					fun.ReturnTypeAsString = fun.ReturnType.PNazwa;
				}
				else
				{
					int status;
					// Return types may be alias, built-in, enum, string or struct only; array and
					// function block categories are not searched.
					fun.ReturnType = arg.GlobalRoot.QueryGlobalNameType(fun.ReturnTypeAsString, out status, new STTypeCat[]
					{
						STTypeCat.tcAliasType,
						STTypeCat.tcBuildInType,
						STTypeCat.tcEnumType,
						STTypeCat.tcStringType,
						STTypeCat.tcStructType
					}) as STAbstractType;
					// Status 0 can still yield null, which is E095. Statuses 1 to 5 each map to
					// their own message; for any other status the switch does nothing.
					switch (status)
					{
						case 0:
							if (fun.ReturnType == null)
							{
								return arg.Errors.ReportError(fun.fSrcLineOffset, string.Format(Messages.Parser_E095, fun.PNazwa));
							}
							fun.ReturnTypeAsString = fun.ReturnType.PNazwa;
							break;
						case 1:
							return arg.Errors.ReportError(fun.fSrcLineOffset, string.Format(Messages.Parser_E096, fun.PNazwa));
						case 2:
							return arg.Errors.ReportError(fun.fSrcLineOffset, string.Format(Messages.Parser_E097, fun.ReturnTypeAsString));
						case 3:
							return arg.Errors.ReportError(fun.fSrcLineOffset, string.Format(Messages.Parser_E098, fun.ReturnTypeAsString));
						case 4:
							return arg.Errors.ReportError(fun.fSrcLineOffset, string.Format(Messages.Parser_E099, fun.ReturnTypeAsString));
						case 5:
							return arg.Errors.ReportError(fun.fSrcLineOffset, string.Format(Messages.Parser_E09A, fun.ReturnTypeAsString));
					}
				}
			}
			return !arg.Errors.PopErrorFlag();
		}

		/// <summary>
		/// Sums member sizes into Stru.fAllocSize and returns 0, or returns 1 at the first member
		/// whose type is missing or has size 0. Example: members with sizes 2 and 4 give fAllocSize
		/// 6. A member type marked asDefferedCalculationDynamic marks the struct the same way and
		/// returns 1 without adding anything to Undef.
		/// </summary>
		private int ComputeSpaceForStruct(STStructType Stru, List<STAbstractType> Undef, STParser.ParserArguments arg)
		{
			int total = 0;
			for (int i = 0; i < Stru.MembersCount; i++)
			{
				STVariable member = Stru.GetMember(i) as STVariable;
				if (member.VarType == null || member.VarType.fAllocSize == 0)
				{
					if (member.VarType != null)
					{
						if (member.VarType.fAllocated == AllocStatus.asDefferedCalculationDynamic)
						{
							Stru.fAllocated = AllocStatus.asDefferedCalculationDynamic;
							return 1;
						}
						// The unsized member type and the struct are each added at most once,
						// thanks to the IndexOf checks; members after this one are not examined.
						if (Undef.IndexOf(member.VarType) == -1)
						{
							Undef.Add(member.VarType);
						}
					}
					if (Undef.IndexOf(Stru) == -1)
					{
						Undef.Add(Stru);
					}
					return 1;
				}
				// Each sized member also gets its own fAllocSize set as it is summed.
				member.fAllocSize = member.VarType.fAllocSize;
				total += member.fAllocSize;
			}
			Stru.fAllocSize = total;
			return 0;
		}

		/// <summary>
		/// Returns 0 with fAllocSize set, 1 when deferred (the array and any unsized element type
		/// are added to Undefined), or 2 after reporting an error. A deferred-dynamic element type
		/// does not defer: the size is computed from its fAllocSize, which is 0 in that branch, and
		/// its fAllocated status is copied.
		/// </summary>
		public int CalcArraySize(STArrayType sarr, List<STAbstractType> Undefined, STParser.ParserArguments arg)
		{
			int count = 1;
			if (sarr.TypeOf == null || sarr.TypeOf.fAllocSize == 0)
			{
				bool isUndefined = true;
				if (sarr.TypeOf != null)
				{
					if (sarr.TypeOf.fAllocated == AllocStatus.asDefferedCalculationDynamic)
					{
						isUndefined = false;
					}
					if (isUndefined && Undefined.IndexOf(sarr.TypeOf) == -1)
					{
						Undefined.Add(sarr.TypeOf);
					}
				}
				if (isUndefined)
				{
					if (Undefined.IndexOf(sarr) == -1)
					{
						Undefined.Add(sarr);
					}
					return 1;
				}
			}

			foreach (STArrayLevel level in sarr.Levels)
			{
				// A bound without a cached ConstValue has its tokens evaluated to a constant,
				// which is stored so later calls skip evaluation. AdjustToZeroItem failing gives
				// E286, a tree that cannot be built gives E0F6, and a failed evaluation gives
				// E287.
				if (string.IsNullOrEmpty(level.LowBound.ConstValue))
				{
					if (!level.LowBound.fInitTokens.AdjustToZeroItem())
					{
						arg.Errors.ReportError(sarr.fSrcLineOffset, Messages.Parser_E286);
						return 2;
					}
					ExpressionNode lowTree;
					if (!CreateExpressionTree(sarr, level.LowBound.fInitTokens, arg, out lowTree))
					{
						arg.Errors.ReportError(level.LowBound.fInitTokens.it.LiniaKodu, Messages.Parser_E0F6);
						return 2;
					}
					Stack<STVariable> lowDepends = new Stack<STVariable>();
					KeyValPair lowValue;
					int lowStat;
					if (EvalExpressionTreeToConst(lowTree, level.LowBound, sarr, lowDepends, arg, out lowValue, out lowStat))
					{
						level.LowBound.ConstValue = lowValue.Value;
					}
					else
					{
						arg.Errors.ReportError(sarr.fSrcLineOffset, Messages.Parser_E287);
						return 2;
					}
				}
				// ParseInt writes straight into the level's LowBoundAsInt field through the out
				// argument.
				if (!ParseInt(level.LowBound.ConstValue, out level.LowBoundAsInt, arg.GlobalRoot))
				{
					arg.Errors.ReportError(sarr.fSrcLineOffset, string.Format(Messages.Parser_E09B, sarr.PNazwa, level.LevelNo));
					return 2;
				}

				if (string.IsNullOrEmpty(level.UprBound.ConstValue))
				{
					if (!level.UprBound.fInitTokens.AdjustToZeroItem())
					{
						arg.Errors.ReportError(sarr.fSrcLineOffset, Messages.Parser_E286);
						return 2;
					}
					ExpressionNode uprTree;
					if (!CreateExpressionTree(sarr, level.UprBound.fInitTokens, arg, out uprTree))
					{
						arg.Errors.ReportError(level.UprBound.fInitTokens.it.LiniaKodu, Messages.Parser_E0F6);
						return 2;
					}
					Stack<STVariable> uprDepends = new Stack<STVariable>();
					KeyValPair uprValue;
					int uprStat;
					if (EvalExpressionTreeToConst(uprTree, level.UprBound, sarr, uprDepends, arg, out uprValue, out uprStat))
					{
						level.UprBound.ConstValue = uprValue.Value;
					}
					else
					{
						arg.Errors.ReportError(sarr.fSrcLineOffset, Messages.Parser_E287);
						return 2;
					}
				}
				if (!ParseInt(level.UprBound.ConstValue, out level.UprBoundAsInt, arg.GlobalRoot))
				{
					arg.Errors.ReportError(sarr.fSrcLineOffset, string.Format(Messages.Parser_E09C, sarr.PNazwa, level.LevelNo));
					return 2;
				}
				// Bounds are inclusive and levels multiply. Example: levels 1..3 and 0..4 give 3*5
				// = 15 elements; with an element size of 2, fAllocSize becomes 30.
				count *= level.UprBoundAsInt - level.LowBoundAsInt + 1;
			}
			sarr.fAllocated = sarr.TypeOf.fAllocated;
			sarr.fAllocSize = count * sarr.TypeOf.fAllocSize;
			return 0;
		}

		/// <summary>
		/// Has three cases. With a type object but no name, the name is copied from the object.
		/// With neither, it succeeds only when HasBitSet finds mask 12032 in VarVisibility,
		/// otherwise E09D. With a name but no object, the type is looked up by name. Unlike return
		/// types, array and function block categories are accepted.
		/// </summary>
		private bool BindVariableToType(STVariable iii, STParser.ParserArguments arg)
		{
			if (string.IsNullOrEmpty(iii.VarTypeAsString))
			{
				if (iii.VarType != null)
				{
					iii.VarTypeAsString = iii.VarType.PNazwa;
				}
				else
				{
					if (CPD_Objs.HasBitSet(iii.VarVisibility, 12032))
					{
						return true;
					}
					return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E09D, iii.PNazwa));
				}
			}
			else if (iii.VarType != null)
			{
				iii.VarTypeAsString = iii.VarType.PNazwa;
			}
			else
			{
				int status;
				iii.VarType = arg.GlobalRoot.QueryGlobalNameType(iii.VarTypeAsString, out status, new STTypeCat[]
				{
					STTypeCat.tcAliasType,
					STTypeCat.tcArrayType,
					STTypeCat.tcBuildInType,
					STTypeCat.tcEnumType,
					STTypeCat.tcFunctionBlock,
					STTypeCat.tcStringType,
					STTypeCat.tcStructType
				}) as STAbstractType;
				switch (status)
				{
					case 0:
						if (iii.VarType == null)
						{
							return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E09E, iii.PNazwa));
						}
						iii.VarTypeAsString = iii.VarType.PNazwa;
						break;
					case 1:
						return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E09F, iii.PNazwa));
					case 2:
						return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E100, iii.VarTypeAsString));
					case 3:
						return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E098, iii.VarTypeAsString));
					case 4:
						return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E099, iii.VarTypeAsString));
					// Status 5 triggers a second lookup limited to user functions, and the result
					// is accepted as the variable's type if it is an STAbstractType.
					case 5:
						{
							STIdentifier found = arg.GlobalRoot.QueryGlobalNameType(iii.VarTypeAsString, out status, new STTypeCat[] { STTypeCat.tcUserFunction });
							iii.VarType = found as STAbstractType;
							if (iii.VarType == null)
							{
								return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E09A, iii.VarTypeAsString));
							}
							iii.VarTypeAsString = iii.VarType.PNazwa;
							break;
						}
				}
			}
			return true;
		}

		/// <summary>
		/// Uses the same three-case pattern as BindVariableToType for an array's element type. The
		/// array category is not searched, and status 5 is an error here with no user-function
		/// retry.
		/// </summary>
		private bool BindArrayTypeToType(STArrayType iii, STParser.ParserArguments arg)
		{
			if (string.IsNullOrEmpty(iii.TypeOfAsString))
			{
				if (iii.TypeOf != null)
				{
					iii.TypeOfAsString = iii.TypeOf.PNazwa;
				}
				else
				{
					return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E101, iii.PNazwa));
				}
			}
			else if (iii.TypeOf != null)
			{
				iii.TypeOfAsString = iii.TypeOf.PNazwa;
			}
			else
			{
				int status;
				iii.TypeOf = arg.GlobalRoot.QueryGlobalNameType(iii.TypeOfAsString, out status, new STTypeCat[]
				{
					STTypeCat.tcAliasType,
					STTypeCat.tcBuildInType,
					STTypeCat.tcEnumType,
					STTypeCat.tcFunctionBlock,
					STTypeCat.tcStringType,
					STTypeCat.tcStructType
				}) as STAbstractType;
				switch (status)
				{
					case 0:
						if (iii.TypeOf == null)
						{
							return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E09E, iii.PNazwa));
						}
						iii.TypeOfAsString = iii.TypeOf.PNazwa;
						break;
					case 1:
						return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E09F, iii.PNazwa));
					case 2:
						return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E102, iii.TypeOfAsString));
					case 3:
						return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E098, iii.TypeOfAsString));
					case 4:
						return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E099, iii.TypeOfAsString));
					case 5:
						return arg.Errors.ReportError(iii.fSrcLineOffset, string.Format(Messages.Parser_E09A, iii.TypeOfAsString));
				}
			}
			return true;
		}

		/// <summary>
		/// Sets zm.ConstValue as text. initKind 1 is a single expression, 2 an array list and 3 a
		/// struct initializer. Without its own tokens, the variable uses the type's
		/// DefaultInitValue if present, or else the type's init tokens. An array type with no init
		/// tokens gets a default list built from its element default, and function block types
		/// succeed with nothing set.
		/// </summary>
		public bool SubEvalConstant(STVariable zm, Stack<STVariable> depends, STIdentifier MasterID, STParser.ParserArguments arg)
		{
			int initKind = 1;
			if (zm.fInitTokens == null)
			{
				if (zm.VarType == null)
				{
					return false;
				}
				if (!string.IsNullOrEmpty(zm.VarType.DefaultInitValue))
				{
					zm.ConstValue = zm.VarType.DefaultInitValue;
					return true;
				}
				CategoryType category = arg.GlobalRoot.GetCategoryType(zm.VarType);
				if (zm.VarType.fInitTokens == null)
				{
					if (category == CategoryType.ctARRAYType)
					{
						STArrayType arrType = zm.VarType as STArrayType;
						List<STAbstractType> undefined = new List<STAbstractType>();
						// A deferred size (1) reports E1FE and falls through to E103, as does an
						// error result (2).
						switch (CalcArraySize(arrType, undefined, arg))
						{
							case 1:
								arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E1FE, STUtils.TypeListToCommaString(undefined)));
								break;
							case 0:
								{
									if (arrType.fAllocSize == 0 || arrType.TypeOf.fAllocSize == 0)
									{
										return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E104, zm.VarTypeAsString));
									}
									// Element count is total size divided by element size.
									// Example: fAllocSize 30 and element size 2 give 15 copies of
									// the element default, joined by commas.
									int count = arrType.fAllocSize / arrType.TypeOf.fAllocSize;
									StringBuilder sb = new StringBuilder();
									while (count > 0)
									{
										sb.Append(arrType.TypeOf.DefaultInitValue);
										count--;
										if (count > 0)
										{
											sb.Append(',');
										}
									}
									// Stored on the array type as well, so later variables of this
									// type take the early return on DefaultInitValue.
									zm.ConstValue = arrType.DefaultInitValue = sb.ToString();
									return true;
								}
						}
						return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E103, zm.VarType.PNazwa));
					}
					if (category == CategoryType.ctFUNBLKType)
					{
						return true;
					}
					return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E105, zm.PNazwa, zm.VarType.PNazwa));
				}
				switch (category)
				{
					case CategoryType.ctARRAYType:
						initKind = 2;
						break;
					case CategoryType.ctSTRUCTType:
						initKind = 3;
						break;
					default:
						initKind = 1;
						break;
				}
				// The variable takes the type's tokens from index 0 through the last one via
				// CloneSubTokens, then proceeds as if it had its own initializer.
				zm.fInitTokens = zm.VarType.fInitTokens.CloneSubTokens(0, zm.VarType.fInitTokens.Lista.Count - 1);
			}
			else
			{
				// With its own tokens, a variable that is neither a struct nor an array keeps
				// initKind 1.
				switch (arg.GlobalRoot.GetCategoryType(zm.VarType))
				{
					case CategoryType.ctSTRUCTType:
						initKind = 3;
						break;
					case CategoryType.ctARRAYType:
						initKind = 2;
						break;
				}
			}

			switch (initKind)
			{
				case 1:
					{
						ExpressionNode tree;
						if (!CreateExpressionTree(zm, zm.fInitTokens, arg, out tree))
						{
							return false;
						}
						KeyValPair value;
						int evalStat;
						if (!EvalExpressionTreeToConst(tree, zm, MasterID, depends, arg, out value, out evalStat))
						{
							return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E108, zm.PNazwa));
						}
						if (arg.GlobalRoot.SubCompareTypes(zm.VarType, value.TypeVal))
						{
							zm.ConstValue = value.Value;
							zm.fAllocated = value.TypeVal.fAllocated;
							return true;
						}
						// The type check is repeated after CanImplictConstantToType accepts the
						// value; the value is stored only if it then matches, otherwise E106.
						if (!CanImplictConstantToType(zm.VarType, value, arg))
						{
							return arg.Errors.ReportError(zm.fSrcLineOffset, Messages.Parser_E107);
						}
						if (arg.GlobalRoot.SubCompareTypes(zm.VarType, value.TypeVal))
						{
							zm.ConstValue = value.Value;
							zm.fAllocated = value.TypeVal.fAllocated;
							return true;
						}
						return arg.Errors.ReportError(zm.fSrcLineOffset, Messages.Parser_E106);
					}
				case 2:
					{
						// Gets its own argument set copying the flags, prefix, source info and
						// width, but without the outer error list or root.
						STParser.ParserArguments subArg = new STParser.ParserArguments();
						subArg.TokenizerFlags = arg.TokenizerFlags;
						subArg.OtherFlags = arg.OtherFlags;
						subArg.CurrentPrefix = arg.CurrentPrefix;
						subArg.SourceInfo = arg.SourceInfo;
						subArg.CompilerWidth = arg.CompilerWidth;
						subArg.GeneratorFlags = arg.GeneratorFlags;
						subArg.Tokens = zm.fInitTokens;
						// The first and last tokens are removed from zm.fInitTokens itself,
						// leaving the comma-separated element expressions to parse.
						subArg.Tokens.Lista.RemoveAt(0);
						subArg.Tokens.Lista.RemoveAt(subArg.Tokens.Lista.Count - 1);
						subArg.Tokens.AdjustToZeroItem();
						STArrayType arrType = zm.VarType as STArrayType;
						List<string> values = new List<string>();
						// Parses one element expression per pass. On status 0 followed by a comma
						// it advances past the comma; status 1 ends the list. Any token left after
						// the last element gives E10D.
						while (subArg.Tokens.nit < subArg.Tokens.Lista.Count)
						{
							int exprStat;
							TokenList exprTokens = ParseExpression(subArg, out exprStat);
							if (exprStat == 0 || exprStat == 1)
							{
								ExpressionNode tree;
								if (!CreateExpressionTree(zm, exprTokens, arg, out tree))
								{
									return arg.Errors.ReportError(zm.fSrcLineOffset, Messages.Parser_E10B);
								}
								KeyValPair value;
								int evalStat;
								if (!EvalExpressionTreeToConst(tree, zm, MasterID, depends, arg, out value, out evalStat))
								{
									return arg.Errors.ReportError(exprTokens.Lista[0].LiniaKodu, string.Format(Messages.Parser_E10A, evalStat));
								}
								// Each element must match the element type or be implicitly
								// convertible to it; otherwise E109.
								if (arg.GlobalRoot.SubCompareTypes(value.TypeVal, arrType.TypeOf))
								{
									values.Add(value.Value);
								}
								else if (CanImplictConstantToType(arrType.TypeOf, value, arg))
								{
									values.Add(value.Value);
								}
								else
								{
									return arg.Errors.ReportError(exprTokens.Lista[0].LiniaKodu, Messages.Parser_E109);
								}

								if (exprStat == 0 && subArg.Tokens.it.Tekst.Equals(",", StringComparison.CurrentCultureIgnoreCase))
								{
									if (!subArg.Tokens.NextTo())
									{
										return arg.Errors.ReportError(subArg.Tokens.it.LiniaKodu, Messages.Parser_E10C);
									}
								}
								else
								{
									if (!subArg.Tokens.NextTo())
									{
										break;
									}
									return arg.Errors.ReportError(zm.fSrcLineOffset, Messages.Parser_E10D);
								}
							}
							if (exprStat == 1)
							{
								break;
							}
						}
						// Values are wrapped in braces. Example: elements 1, 2, 3 give "{1,2,3}".
						// The type's DefaultInitValue takes this list only if it has none yet.
						zm.ConstValue = string.Format("{{{0}}}", string.Join(",", values.ToArray()));
						if (string.IsNullOrEmpty(zm.VarType.DefaultInitValue))
						{
							zm.VarType.DefaultInitValue = zm.ConstValue;
						}
						List<STAbstractType> undefinedTypes = new List<STAbstractType>();
						// The array is sized after its values are collected; a deferred result
						// reports E1FE and then also E10E.
						switch (CalcArraySize(arrType, undefinedTypes, arg))
						{
							case 1:
								arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E1FE, STUtils.TypeListToCommaString(undefinedTypes)));
								break;
							case 0:
								return true;
						}
						return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E10E, zm.VarType.PNazwa));
					}
				case 3:
					{
						// A struct constant is evaluated only when none is stored yet, and only
						// after the tokens pass CheckIfIsStructInit. EvalStructInit statuses 1 and
						// 2 have their own messages; other nonzero statuses are reported with the
						// number.
						if (zm.ConstValue == null)
						{
							if (!zm.fInitTokens.AdjustToZeroItem())
							{
								return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E209, zm.PNazwa));
							}
							if (!STLangHelper.CheckIfIsStructInit(zm.fInitTokens, false))
							{
								return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E222, zm.PNazwa));
							}
							int structStat;
							zm.ConstValue = EvalStructInit(zm.fInitTokens, arg, false, out structStat, MasterID);
							switch (structStat)
							{
								case 0:
									break;
								case 1:
									return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E223, zm.PNazwa));
								case 2:
									return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E224, zm.PNazwa));
								default:
									return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E225, zm.PNazwa, structStat));
							}
						}
						return true;
					}
				default:
					arg.Errors.ReportWarning(zm.fSrcLineOffset, string.Format(Messages.Parser_E10F, zm.PNazwa));
					return true;
			}
		}

		/// <summary>
		/// Pairs the token text with the type named by BuildInTypeName. The lookup is not limited
		/// to any category because the category array is empty, and Stat comes from the last lookup
		/// made.
		/// </summary>
		public bool ImmBasicTokenToKvp(BasicToken bt, STParser.ParserArguments arg, out KeyValPair ValType, out int Stat)
		{
			ValType = new KeyValPair(bt.Tekst, arg.GlobalRoot.QueryGlobalNameType(bt.BuildInTypeName, out Stat, new STTypeCat[0]) as STAbstractType);
			if (ValType.TypeVal == null)
			{
				string typeName;
				// When the name is not found, the short forms T, D, DT and TOD are tried as TIME,
				// DATE, DATE_AND_TIME and TIME_OF_DAY; any other name is reported as an unknown
				// type.
				switch (bt.BuildInTypeName.ToUpper(CultureInfo.CurrentCulture))
				{
					case "T":
						typeName = "TIME";
						break;
					case "D":
						typeName = "DATE";
						break;
					case "DT":
						typeName = "DATE_AND_TIME";
						break;
					case "TOD":
						typeName = "TIME_OF_DAY";
						break;
					default:
						typeName = null;
						break;
				}
				if (string.IsNullOrEmpty(typeName))
				{
					return arg.Errors.ReportStandardError(bt.LiniaKodu, STStandardErrors.seUnknownType, new string[] { bt.BuildInTypeName });
				}
				ValType.TypeVal = arg.GlobalRoot.QueryGlobalNameType(typeName, out Stat, new STTypeCat[0]) as STAbstractType;
				if (ValType.TypeVal != null)
				{
					// The token's type name is rewritten to the found type's full name, so a later
					// lookup of the same token succeeds directly.
					bt.BuildInTypeName = ValType.TypeVal.PNazwa;
				}
			}
			return true;
		}
	}
}
