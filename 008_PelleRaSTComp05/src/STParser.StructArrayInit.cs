/*
 * Turns bracketed array and structure initializer tokens into compact initializer text, turns such
 * text for an array or struct type into concatenated memory-byte text, warns about mismatched
 * library dependencies, and resolves identifiers from expression trees. EvalArrayInit and
 * EvalStructInit share one TokenList cursor and call each other for nested initializers. They
 * resolve named constants relative to MasterId. On error they report through arg.Errors, set
 * Status to a nonzero value and return the text built so far. GetIdentifierByTree recurses over
 * "." and "[]" operator nodes and may register new synthetic variables in MasterID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PelleRa.Public;

namespace PelleRa.STComp05
{
	/// <summary>
	/// Class with some helper methods helpful when parsing
	/// </summary>
	public partial class STParser
	{
		/// <summary>
		/// Function will be called by Coproc to get general information about this dll compiler.
		/// </summary>
		/// <param name="mi">Must at least include ModuleName</param>
		public static void GetModuleInfo(ref ModuleInfoData mi)
		{
			mi.ModuleName = "PelleRa.STComp05";
			mi.ModuleCopyright = "© 2007-2020 Example Research Group";
			mi.ModuleVersion = String.Format("{0}.{1}.{2}.{3}", (CompilerVersion >> 24) & 0xFF, (CompilerVersion >>16) & 0xFF, (CompilerVersion >>8) & 0xFF, CompilerVersion & 0xFF);
			mi.ModuleDescription = "Main ST Language Compiler";
		}

		/// <summary>
		/// Expects the cursor on "(" unless SkippedFirstBracked says the caller already consumed
		/// it. In that case no braces are added and the closing ")" is left under the cursor.
		/// Otherwise the result is wrapped in braces and the cursor ends on the token after ")".
		/// Status 0 means success; any other value means the returned text is partial.
		/// </summary>
		private string EvalArrayInit(TokenList tl, ParserArguments arg, bool SkippedFirstBracked, out int Status, STIdentifier MasterId)
		{
			StringBuilder ret_val = new StringBuilder();
			Status = 0;
			if (!SkippedFirstBracked)
			{
				// The opening brace is appended before the "(" check, so even an early error
				// return carries "{".
				ret_val.Append('{');
				if (tl.it.Typ != STTokenType.ttDelimiter || !tl.it.Tekst.Equals("(", StringComparison.Ordinal))
				{
					arg.Errors.ReportError(tl.it.LiniaKodu, Messages.Parser_E20B);
					Status = 2;
					return ret_val.ToString();
				}
				if (!tl.NextTo())
				{
					arg.Errors.ReportStandardError(tl.it.LiniaKodu, STStandardErrors.seUnexpEOF);
					Status = 2;
					return ret_val.ToString();
				}
			}
			// Only the token text is compared, so any token whose text is ")" ends the element
			// list.
			while (!tl.it.Tekst.Equals(")", StringComparison.Ordinal))
			{
				string tmp_arg = null;
				switch (tl.it.Typ)
				{
					case STTokenType.ttImmConstant:
						tmp_arg = tl.it.Tekst;
						break;
					case STTokenType.ttDelimiter:
						if (tl.it.Tekst.Equals(",", StringComparison.Ordinal))
						{
							ret_val.Append(tl.it.Tekst);
						}
						else if (STLangHelper.CheckIfIsStructInit(tl, false))
						{
							int LocStatus;
							tmp_arg = EvalStructInit(tl, arg, false, out LocStatus, MasterId);
							if (LocStatus != 0)
							{
								Status = LocStatus;
								return ret_val.ToString();
							}
							// The nested call leaves the cursor after its own ")". Stepping back
							// one token lets the shared advance below land on the token that
							// follows the nested initializer.
							tl.PrevTo();
						}
						else if (STLangHelper.CheckIfIsArrayInit(tl, false))
						{
							int LocStatus;
							tmp_arg = EvalArrayInit(tl, arg, false, out LocStatus, MasterId);
							if (LocStatus != 0)
							{
								Status = LocStatus;
								return ret_val.ToString();
							}
							tl.PrevTo();
						}
						else
						{
							arg.Errors.ReportError(tl.it.LiniaKodu, string.Format(Messages.Parser_E20D, tl.it.Tekst, MasterId.PNazwa));
							Status = 2;
							return ret_val.ToString();
						}
						break;
					case STTokenType.ttIdentifier:
						int tmpInt;
						// Identifiers are looked up from MasterId with access to the global root;
						// tmpInt is only passed into the error messages.
						STIdentifier subLocProc = MasterId.BrowseIdent(tl.it.Tekst, arg.GlobalRoot, out tmpInt);
						if (subLocProc == null)
						{
							arg.Errors.ReportError(tl.it.LiniaKodu, String.Format(Messages.Parser_E185, tl.it.Tekst, tmpInt));
							Status = 2;
							return ret_val.ToString();
						}
						STVariable tmpVar = subLocProc as STVariable;
						// A name is accepted only if it is a variable flagged idrVarConst and it
						// has a non-empty ConstValue. Its value text is then inlined in place of
						// the name.
						if (tmpVar == null || !CPD_Objs.HasBitSet(tmpVar.VarVisibility, (int)((uint)STIdentFlag.idrVarConst)))
						{
							arg.Errors.ReportError(tl.it.LiniaKodu, string.Format(Messages.Parser_E113, tl.it.Tekst, tmpInt));
							Status = 2;
							return ret_val.ToString();
						}
						if (String.IsNullOrEmpty(tmpVar.ConstValue))
						{
							arg.Errors.ReportError(tl.it.LiniaKodu, string.Format(Messages.Parser_E20C, tl.it.Tekst));
							Status = 2;
							return ret_val.ToString();
						}
						tmp_arg = tmpVar.ConstValue;
						break;
					default:
						arg.Errors.ReportError(tl.it.LiniaKodu, Messages.Parser_E131);
						Status = 2;
						return ret_val.ToString();
				}// switch
				// Moves past the element just handled so the repeat check below can see what
				// follows it.
				if (!tl.NextTo())
				{
					arg.Errors.ReportStandardError(tl.it.LiniaKodu, STStandardErrors.seUnexpEOF);
					Status = 2;
					return ret_val.ToString();
				}
				// A value followed directly by "(" is read as a repeat count. For example, 3(7)
				// gives count 3, the nested array text "{7}" is stripped to "7", and "7,7,7" is
				// appended. A comma sets no tmp_arg, so it never starts a repeat.
				if (tmp_arg != null && tl.it.Typ == STTokenType.ttDelimiter && tl.it.Tekst.Equals("("))
				{
					if (ParseInt(tmp_arg, out int arg_count, arg.GlobalRoot))
					{
						string tmpParamResult = null;
						// A struct repeat keeps its parentheses, so 2((a:=1)) emits
						// "(a:=1),(a:=1)". An array repeat has its braces removed so its elements
						// splice into this list.
						if (STLangHelper.CheckIfIsStructInit(tl, false))
						{
							int LocStatus;
							tmpParamResult = EvalStructInit(tl, arg, false, out LocStatus, MasterId);
							if (LocStatus != 0)
							{
								Status = LocStatus;
								return ret_val.ToString();
							}
						}
						else if (STLangHelper.CheckIfIsArrayInit(tl, false))
						{
							int LocStatus;
							tmpParamResult = EvalArrayInit(tl, arg, false, out LocStatus, MasterId);
							if (LocStatus != 0)
							{
								Status = LocStatus;
								return ret_val.ToString();
							}
							// The check runs before Substring, which drops the first and last
							// characters, the braces added by the nested call.
							if (tmpParamResult.Length <= 0)
							{
								arg.Errors.ReportError(tl.it.LiniaKodu, Messages.Parser_E210);
								Status = 2;
								return ret_val.ToString();
							}
							tmpParamResult = tmpParamResult.Substring(1, tmpParamResult.Length - 2);
						}
						else
						{
							arg.Errors.ReportError(tl.it.LiniaKodu, Messages.Parser_E20F);
							Status = 2;
							return ret_val.ToString();
						}
						// A count of zero or less appends nothing. The comma goes only between
						// copies, so no trailing comma is left for the next element.
						while (arg_count > 0)
						{
							ret_val.Append(tmpParamResult);
							arg_count--;
							if (arg_count > 0)
								ret_val.Append(',');
						}
					}
					else
					{
						Status = 2;
						// The unparsed count text is reported as the offending element.
						arg.Errors.ReportError(tl.it.LiniaKodu, String.Format(Messages.Parser_E20D, tmp_arg, MasterId.PNazwa));
						return ret_val.ToString();
					}
				}
				else
					ret_val.Append(tmp_arg);
			}//while !)
			if (!SkippedFirstBracked)
			{
				ret_val.Append('}');
				// Consumes the closing ")" so the caller continues at the following token. The
				// return value of NextTo is not checked here.
				tl.NextTo();
			}
			return ret_val.ToString();
		}
		/// <summary>
		/// Builds "(name:=value,...)" text from member assignments. Each value may be a nested
		/// array, a nested struct, an immediate constant or a named constant. The array form is
		/// tested before the struct form, the reverse of the order in EvalArrayInit. For example,
		/// the input (a:=1,b:=(2,3)) gives "(a:=1,b:={2,3})" if the helper accepts (2,3) as an
		/// array initializer. Cursor and Status rules match EvalArrayInit.
		/// </summary>
		private string EvalStructInit(TokenList tl, ParserArguments arg, bool SkippedFirstBracked, out int Status, STIdentifier MasterID)
		{
			StringBuilder ret_val = new StringBuilder();
			Status = 0;
			if (!SkippedFirstBracked)
			{
				ret_val.Append('(');
				if (tl.it.Typ != STTokenType.ttDelimiter || !tl.it.Tekst.Equals("(", StringComparison.Ordinal))
				{
					arg.Errors.ReportError(tl.it.LiniaKodu, Messages.Parser_E211);
					Status = 2;
					return ret_val.ToString();
				}
				if (!tl.NextTo())
				{
					arg.Errors.ReportStandardError(tl.it.LiniaKodu, STStandardErrors.seUnexpEOF);
					Status = 2;
					return ret_val.ToString();
				}
			}
			while (!tl.it.Tekst.Equals(")", StringComparison.Ordinal))
			{
				switch (tl.it.Typ)
				{
					case STTokenType.ttIdentifier:
						ret_val.Append(tl.it.Tekst);
						// The member name must be followed immediately by the := operator; both
						// are copied to the output.
						if (!tl.NextTo(STTokenType.ttOperator, ":="))
						{
							arg.Errors.ReportError(tl.it.LiniaKodu, Messages.Parser_E212);
							Status = 2;
							return ret_val.ToString();
						}
						ret_val.Append(tl.it.Tekst);
						if (!tl.NextTo())
						{
							arg.Errors.ReportStandardError(tl.it.LiniaKodu, STStandardErrors.seUnexpEOF);
							Status = 2;
							return ret_val.ToString();
						}
						string param_val = null;
						if (STLangHelper.CheckIfIsArrayInit(tl, false))
						{
							int LocStatus;
							param_val = EvalArrayInit(tl, arg, false, out LocStatus, MasterID);
							if (LocStatus != 0)
							{
								Status = LocStatus;
								return ret_val.ToString();
							}
							ret_val.Append(param_val);
							// As in EvalArrayInit, this steps back once so the advance at the end
							// of the loop lands on the token after the nested ")".
							tl.PrevTo();
						}
						else if (STLangHelper.CheckIfIsStructInit(tl, false))
						{
							int LocStatus;
							param_val = EvalStructInit(tl, arg, false, out LocStatus, MasterID);
							if (LocStatus != 0)
							{
								Status = LocStatus;
								return ret_val.ToString();
							}
							ret_val.Append(param_val);
							tl.PrevTo();
						}
						else if (tl.it.Typ == STTokenType.ttImmConstant)
						{
							ret_val.Append(tl.it.Tekst);
						}
						else
							if (tl.it.Typ == STTokenType.ttIdentifier)
						{
							int tmpInt;
							// Named constants follow the same rule as in EvalArrayInit: a variable
							// with idrVarConst set and a non-empty ConstValue.
							STIdentifier subLocProc = MasterID.BrowseIdent(tl.it.Tekst, arg.GlobalRoot, out tmpInt);
							if (subLocProc == null)
							{
								arg.Errors.ReportError(tl.it.LiniaKodu, String.Format(Messages.Parser_E185, tl.it.Tekst, tmpInt));
								Status = 2;
								return ret_val.ToString();
							}
							STVariable tmpVar = subLocProc as STVariable;
							if (tmpVar == null || !CPD_Objs.HasBitSet(tmpVar.VarVisibility, (int)((uint)STIdentFlag.idrVarConst)))
							{
								arg.Errors.ReportError(tl.it.LiniaKodu, string.Format(Messages.Parser_E113, tl.it.Tekst, tmpInt));
								Status = 2;
								return ret_val.ToString();
							}
							if (String.IsNullOrEmpty(tmpVar.ConstValue))
							{
								arg.Errors.ReportError(tl.it.LiniaKodu, string.Format(Messages.Parser_E20C, tl.it.Tekst));
								Status = 2;
								return ret_val.ToString();
							}
							ret_val.Append(tmpVar.ConstValue);
						}
						else
						{
							arg.Errors.ReportError(tl.it.LiniaKodu, string.Format(Messages.Parser_E214, tl.it.Tekst, MasterID.PNazwa));
							Status = 2;
							return ret_val.ToString();
						}
						break;
					case STTokenType.ttDelimiter:
						if (tl.it.Tekst.Equals(",", StringComparison.Ordinal))
						{
							ret_val.Append(tl.it.Tekst);
						}
						else
						{
							arg.Errors.ReportError(tl.it.LiniaKodu, string.Format(Messages.Parser_E20D, tl.it.Tekst, MasterID.PNazwa));
							Status = 2;
							return ret_val.ToString();
						}
						break;
				}//Switch
				// Every pass advances one token; running out of tokens before ")" is reported as
				// an unexpected end of file.
				if (!tl.NextTo())
				{
					arg.Errors.ReportStandardError(tl.it.LiniaKodu, STStandardErrors.seUnexpEOF);
					Status = 2;
					return ret_val.ToString();
				}
			}// while
			if (!SkippedFirstBracked)
			{
				ret_val.Append(')');
				tl.NextTo();
			}
			return ret_val.ToString();
		}

		/// <summary>
		/// Produces byte text for an array or struct constant by splitting Ident.Value into
		/// elements and converting each through CreateMemoryBytesForConstant, concatenating the
		/// results in order. On any failure Wynik stays empty and the method returns the result of
		/// the ReportError call.
		/// </summary>
		public static bool CreateMemoryBytesForStructOrArray(
			KeyValPair Ident,
			out string Wynik,
			int convert,
			ParserArguments arg,
			int ExprLine)
		{
			#region local array or struct
			Wynik = "";
			if (Ident.TypeVal.TypeCat == STTypeCat.tcArrayType)
			{
				STArrayType x = Ident.TypeVal as STArrayType;
				string[] arrayElements = STLangHelper.SplitArrayElements(Ident.Value, out bool splittedCorrectly, out string ErrMsg);
				if (!splittedCorrectly)
					return arg.Errors.ReportError(ExprLine, ErrMsg);
				StringBuilder sb = new StringBuilder();
				KeyValPair tmp_kvp = new KeyValPair();
				tmp_kvp.TypeVal = x.TypeOf;
				// Missing trailing elements use the element type's DefaultInitValue. For example,
				// with 5 total elements and text "1,2", elements 3 to 5 take the default.
				// Supplying more elements than the total is an error.
				int ElementsCnt = x.GetTotalElements();
				if (arrayElements.Length > ElementsCnt)
				{
					return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E21D, x.PNazwa, ElementsCnt, arrayElements.Length));
				}
				for (int i = 0; i < ElementsCnt; i++)
				{
					if (i < arrayElements.Length)
					{
						tmp_kvp.Value = arrayElements[i];
					}
					else
					{
						tmp_kvp.Value = x.TypeOf.DefaultInitValue;
					}
					if (!string.IsNullOrEmpty(tmp_kvp.Value))
					{
						// Array elements are converted with convert 0. Struct members below
						// receive the caller's convert value.
						if (CreateMemoryBytesForConstant(tmp_kvp, out string tmp_string, 0, arg, ExprLine))
						{
							sb.Append(tmp_string);
						}
						else
						{
							return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E0F9, tmp_kvp.Value, tmp_kvp.TypeVal.PNazwa));
						}
					}
					else
					{
						// An element is rejected when both its text and the type default are
						// empty.
						return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E21C, x.TypeOf.PNazwa, Ident.Value));
					}
				}
				Wynik = sb.ToString();
				return true;
			}
			else if (Ident.TypeVal.TypeCat == STTypeCat.tcStructType)
			{
				STStructType x = Ident.TypeVal as STStructType;
				StringBuilder sb = new StringBuilder();
				int j = 0;
				string[] arrayElements = STLangHelper.SplitStructElements(Ident.Value, out bool splittedCorrectly, out string ErrMsg);
				if (!splittedCorrectly)
					return arg.Errors.ReportError(ExprLine, ErrMsg);
				int k = 0;
				// One flag per supplied element records whether a member has claimed it. This lets
				// a second claim be reported as a duplicate and lets unclaimed elements be found
				// after all members are processed.
				bool[] used = new bool[arrayElements.Length];
				for (; j < x.MembersCount; ++j)
				{
					if (x.GetMember(j) is STVariable mt)
					{
						string searchStr = string.Format("{0}:=", mt.Nazwa);
						int i = 0;
						bool found = false;
						// The first element whose text begins with "member:=" matches, compared
						// without regard to case under the current culture.
						while (i < arrayElements.Length && !found)
						{
							if (arrayElements[i].StartsWith(searchStr, StringComparison.CurrentCultureIgnoreCase))
								found = true;
							else
								++i;
						}
						string init_str;
						if (found)
						{
							if (used[i])
								return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E219, mt.Nazwa));
							used[i] = true;
							init_str = arrayElements[i].Substring(searchStr.Length);
						}
						else
						{
							// A member with no element in the list falls back first to its own
							// ConstValue, then to its type's DefaultInitValue.
							init_str = mt.ConstValue;
						}
						if (string.IsNullOrEmpty(init_str))
						{
							init_str = mt.VarType.DefaultInitValue;
						}
						// this must be ordinary constant, array or struct
						KeyValPair kvp = new KeyValPair(init_str, mt.VarType);
						// The member's value may itself be an array or struct; how that text is
						// handled is up to CreateMemoryBytesForConstant.
						if (!CreateMemoryBytesForConstant(kvp, out string tmp_string, convert, arg, ExprLine))
							return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E217, mt.PNazwa));
						sb.Append(tmp_string);
					}
					else // member is not STVariable
						return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E216, x.PNazwa));
				}
				// parsing has finished, so we go through used table and check what was not used
				for (k = 0; k < used.Length; k++)
				{
					// Only the first unclaimed element is reported. Text without ":=" is shown
					// whole; otherwise only the part before ":=" is shown. For example, "x:=5"
					// reports "x".
					if (!used[k])
					{
						// element was not used in structure initialization
						int pos = arrayElements[k].IndexOf(":=");
						if (pos == -1)
							return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E21A, arrayElements[k], x.PNazwa));
						return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E21B, arrayElements[k].Substring(0, pos), x.PNazwa));
					}
				}// for k unused
				Wynik = sb.ToString();
				return true;
			}
			else
			{
				return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E215, Ident.TypeVal.PNazwa));
			}
			#endregion
		}
		public bool CheckLibraryDependencies(ParserArguments arg)
		{
			STLibrary curLib;
			List<LibraryDependencies> depend_list = new List<LibraryDependencies>();
			foreach (STIdentifier var_objs in arg.GlobalRoot.Lista)
			{
				curLib = var_objs as STLibrary;
				if (curLib != null)
				{
					depend_list.AddRange(curLib.Deps);
				}
			}// foreach global obj
			// The three flag values are distinct bits, so one library name can record several
			// warnings. For example, a version warning stores 2 and a later timestamp warning
			// makes it 2|4 = 6. Each kind of warning is thus issued at most once per library name,
			// however many libraries list it.
			int nok = 1;
			int nok_version = 2;
			int nok_timestamp = 4;
			int code;
			Dictionary<string, int> msgs = new Dictionary<string, int>();
			foreach (LibraryDependencies dep in depend_list)
			{
				if (dep.LibLibRefType == STTypeCat.tcPackage)
				{
					curLib = arg.GlobalRoot.QueryGlobalNameType(dep.ObjLibName, out code, STTypeCat.tcPackage) as STLibrary;
					if (curLib == null)
					{
						bool TmpCheck = true;
						if (msgs.ContainsKey(dep.ObjLibName) && CPD_Objs.HasBitSet(msgs[dep.ObjLibName], nok))
						{
							TmpCheck = false;
						}
						if (TmpCheck)
						{
							arg.Errors.ReportWarning(0, string.Format(Messages.Parser_W089, dep.ObjLibName));
							if (msgs.ContainsKey(dep.ObjLibName))
							{
								msgs[dep.ObjLibName] |= nok;
							}
							else
							{
								msgs.Add(dep.ObjLibName, nok);
							}
						}
					}
					else
					{
						if (curLib.MyVersionStamp != dep.LibLibVersion)
						{
							bool TmpCheck = true;
							if (msgs.ContainsKey(dep.ObjLibName) && CPD_Objs.HasBitSet(msgs[dep.ObjLibName], nok_version))
							{
								TmpCheck = false;
							}
							if (TmpCheck)
							{
								arg.Errors.ReportWarning(0, string.Format(Messages.Parser_W08A, curLib.PNazwa, STLangHelper.LibraryVersionToDottedString(dep.LibLibVersion), STLangHelper.LibraryVersionToDottedString(curLib.MyVersionStamp)));
								if (msgs.ContainsKey(dep.ObjLibName))
								{
									msgs[dep.ObjLibName] |= nok_version;
								}
								else
								{
									msgs.Add(dep.ObjLibName, nok_version);
								}
							}
						}
						if (curLib.CreatedStamp != dep.LibLibTimeStamp)
						{
							bool TmpCheck = true;
							if (msgs.ContainsKey(dep.ObjLibName) && CPD_Objs.HasBitSet(msgs[dep.ObjLibName], nok_timestamp))
							{
								TmpCheck = false;
							}
							if (TmpCheck)
							{
								arg.Errors.ReportWarning(0, string.Format(Messages.Parser_W08B, curLib.PNazwa, dep.LibLibTimeStamp, curLib.CreatedStamp));
								if (msgs.ContainsKey(dep.ObjLibName))
								{
									msgs[dep.ObjLibName] |= nok_timestamp;
								}
								else
								{
									msgs.Add(dep.ObjLibName, nok_timestamp);
								}
							}
						}// if check timestamp
					}// if curLib != null
				}// library type
			}
			return true;
		}

		/// <summary>
		/// Returns STIdentifier which has a given name or null if such an identifier was not found. This method searches the nested members.
		/// </summary>
		/// <param name="MasterID">MasterObj</param>
		/// <param name="id_node">id_node</param>
		/// <param name="arg">arg</param>
		/// <param name="AllowFromRoot">AllowFromRoot</param>
		/// <returns></returns>
		public static STIdentifier GetIdentifierByTree(STIdentifier MasterID, ExpressionNode id_node, ParserArguments arg, bool AllowFromRoot)
		{
			STIdentifier SourceObj = null;    //identyfikator końcowy
			// Only identifier and operator nodes are handled. Any other token type returns null
			// without reporting anything.
			switch (id_node.Data.Typ)
			{
				case STTokenType.ttIdentifier:
					{
						string sostMNazwa = id_node.Data.Tekst;     //nazwa identyfuikatora końcowego
						// Resolution order: members of MasterID first, then the global root if
						// AllowFromRoot is set, then members of MasterID's type when MasterID is a
						// variable.
						SourceObj = MasterID.QueryMemberName(sostMNazwa);


						if (SourceObj == null) // Nie znaleziono elementu o tej nazwie di MasterID. Zacznij poszukiwania od wierzchołka z obiektów globalnych
						{
							if (AllowFromRoot)
							{
								SourceObj = arg.GlobalRoot.QueryGlobalNameType(sostMNazwa, out int QueryType);
								// A QueryType of 2 from the global lookup is reported as
								// seIdentFound, but the found object is still used.
								if (QueryType == 2)
								{
									arg.Errors.ReportStandardError(id_node.Data.LiniaKodu, STStandardErrors.seIdentFound, sostMNazwa);
								}
							}
						}
						if (SourceObj == null) //Nie znaleziono tego elementu nigdzie
						{
							STVariable locStVariable = MasterID as STVariable;
							if (locStVariable != null) //Aktualny obiekt jest zmienną
							{
								if (locStVariable.VarType == null) //Typ nie został ustawiony dla tego obiektu
								{
									arg.Errors.ReportStandardError(id_node.Data.LiniaKodu, STStandardErrors.seVarTypeNotSet, locStVariable.VarTypeAsString);
								}
								else
								{
									STTypeCat var_cat = locStVariable.VarType.TypeCat;
									// Only variables whose type is a struct, function block or
									// program are searched for members.
									if (CPD_Objs.HasRequiedType(var_cat, STTypeCat.tcStructType, STTypeCat.tcFunctionBlock, STTypeCat.tcProgram))
									{
										STVariable tmp_var = locStVariable.VarType.QueryMemberName(sostMNazwa) as STVariable;
										if (tmp_var != null)
										{
											// Checks that the member exists on the type, then asks
											// the global root to give MasterID the members of its
											// type. The lookup is repeated on MasterID so the
											// result belongs to the instance, not to the type.
											if (!arg.GlobalRoot.InheritMembersForInstanceEx(locStVariable.VarType, MasterID, arg.Errors, id_node.Data.LiniaKodu, 1))
												arg.Errors.ReportError(id_node.Data.LiniaKodu, String.Format(Messages.Parser_E1D9, MasterID.PNazwa, locStVariable.VarType.PNazwa));
											SourceObj = MasterID.QueryMemberName(sostMNazwa);
										}
										else
											arg.Errors.ReportError(id_node.Data.LiniaKodu, String.Format(Messages.Parser_E278, locStVariable.VarType.PNazwa, sostMNazwa));
									}
									else
										arg.Errors.ReportError(id_node.Data.LiniaKodu, Messages.Parser_E277);
								}
							}
						}
						if (SourceObj == null)
						{
							// Reached for every identifier still unresolved after all fallbacks;
							// the method then returns null.
							arg.Errors.ReportError(id_node.Data.LiniaKodu, String.Format(Messages.Parser_E26D, sostMNazwa, MasterID == null ? "global" : MasterID.PNazwa));
						}

						break;
					}
				case STTokenType.ttOperator:
					{
						// Handles indexing. The array variable is resolved from the first child,
						// and the index child is not examined here. A new indirect variable of the
						// element type is registered in MasterID and returned, so each call adds a
						// member.
						if (id_node.Data.Tekst.Equals("[]"))
						{
							STIdentifier srcId = GetIdentifierByTree(MasterID, id_node.FirstChildNode, arg, AllowFromRoot);
							if (srcId == null)
							{
								arg.Errors.ReportError(id_node.FirstChildNode.Data.LiniaKodu, String.Format(Messages.Parser_E26E, id_node.FirstChildNode.ToStringExpr()));
								break;
							}
							STVariable srcVar = srcId as STVariable;
							if (srcVar == null)
							{
								arg.Errors.ReportError(id_node.FirstChildNode.Data.LiniaKodu, String.Format(Messages.Parser_E26F, id_node.FirstChildNode.ToStringExpr()));
								break;
							}
							STArrayType srcVarAsArrayType = srcVar.VarType as STArrayType;
							if (srcVarAsArrayType == null)
							{
								arg.Errors.ReportError(id_node.FirstChildNode.Data.LiniaKodu, string.Format(Messages.Parser_E174,
									srcVar.PNazwa, srcVar.VarTypeAsString));
								break;
							}
							STVariable lwVar = new STVariable();
							// The name is built from the array's name with dots replaced, for
							// example "a.b" becomes "?LWRA?a_b", and then passed through
							// GetUniqId.
							lwVar.Nazwa = STUtils.GetUniqId(string.Format("?LWRA?{0}", srcId.Nazwa.Replace('.', '_')));
							lwVar.VarType = srcVarAsArrayType.TypeOf;
							if (lwVar.VarType != null)
							{
								lwVar.VarTypeAsString = lwVar.VarType.PNazwa;
								lwVar.fAllocSize = srcVarAsArrayType.TypeOf.fAllocSize;
								lwVar.fAllocated = srcVarAsArrayType.TypeOf.fAllocated;
							}
							lwVar.fSourceCodeInfo = arg.SourceInfo;
							lwVar.fSrcLineOffset = id_node.FirstChildNode.Data.LiniaKodu;
							// The idrIndirect flag is OR'd onto the visibility the new variable
							// already has.
							lwVar.VarVisibility |= (int)STIdentFlag.idrIndirect;
							if (!MasterID.RegisterMemberEx(lwVar, arg.Errors, id_node.FirstChildNode.Data.LiniaKodu))
							{
								SourceObj = null;
								break;
							}
							SourceObj = lwVar;
						}
						else if (id_node.Data.Tekst.Equals("."))
						{
							// The left side is resolved in the current scope. The right side is
							// searched only inside the left result, with AllowFromRoot false so
							// globals cannot satisfy a member name.
							STIdentifier subLocProc = GetIdentifierByTree(MasterID, id_node.FirstChildNode, arg, AllowFromRoot);
							if (subLocProc != null)
							{
								SourceObj = GetIdentifierByTree(subLocProc, id_node.LastChildNode, arg, false);
							}
							if (SourceObj != null)
							{
								STVariable tmpVar = SourceObj as STVariable;
								STVariable srcVar = subLocProc as STVariable;
								if (tmpVar != null && srcVar != null)
								{
									// The container's visibility flags are OR'd into the member
									// variable, so flags such as idrVarConst set on the container
									// also appear on the member.
									tmpVar.VarVisibility |= srcVar.VarVisibility;
								}
							}
						}
						break;
					}
			}// switch token type
			return SourceObj;
		}
	}// class STParser
}
