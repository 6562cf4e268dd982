/*
 * Holds the settings and per-parse state that the ST parser passes around, and answers
 * project-information queries from the identifier tree rooted at GlobalRoot. Option bits written
 * to OtherFlags are unpacked into boolean fields. The lists of visible types and variables are
 * created lazily, filled while a subprogram is parsed and emptied by ClearVarTypes. The
 * ICPDev_CurrentProjectInfo members walk GlobalRoot and turn each type, variable, function and
 * function block into an SCPDev record through the UpdatePelleRaInfoFor… methods, which call the
 * variable converter for parameters. MakeCopy builds a sibling object for a separate parse, and
 * conversion contexts hand out reusable temporary variables registered on a master identifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using PelleRa.Public;

#pragma warning disable 1591

namespace PelleRa.STComp05
{
    #region Context for all AST tree processing
    public partial class STParser
    {
        /// <summary>
        /// Processing options. 
        /// </summary>
        public partial class ParserArguments : ICPDev_CurrentProjectInfo
        {
            #region Public methods
            /// <summary>
            /// These option switches, except AllowNestedComments, are overwritten whenever
            /// OtherFlags is assigned, so a value set on them directly lasts only until the next
            /// OtherFlags write.
            /// </summary>
            public bool AfterErrorSkipToNextSection = false;
            public bool EnableOutputForFenixile = false;
            public bool BigEndianOrder = false;
            /// <summary>
            /// Has no initializer, so it stays false until OtherFlags is assigned; the setter then
            /// makes it true unless bit 8 is set.
            /// </summary>
            public bool AlignGlobalVarsToMultItSize;
            public bool AlignLocalVarsToMultItSize = false;
            public bool AllowNestedComments = false;

            /// <summary>
            /// Tokens and SourceInfo are shared by reference with copies made by MakeCopy;
            /// GetVariableForType also stamps SourceInfo into every temporary it creates.
            /// </summary>
            public TokenList Tokens;
            public SrcCodeInfo SourceInfo;
            public Int32 InitFlag = 0;
            public String BeginKeyword = null;
            public List<STVariable> ParsedVars = null; /* list of visible variables or in which they are allocated in current context */

            /// <summary>
            /// Every ICPDev query and every UpdatePelleRaInfoFor… method reads this tree; the
            /// enumerators check it for null, but the Update methods use it without a check, so it
            /// must be set before they are called directly.
            /// </summary>
            public IdentRoot GlobalRoot;
            public LocationList Errors = null;
            /// <summary>
            /// Raw value of the last OtherFlags write; the getter returns it unchanged even if the
            /// unpacked bools were edited afterwards, and UseARM32modeModifications and
            /// GetCapabilityCode read it directly.
            /// </summary>
            private int fOtherFlags = 0;


            public int OtherFlags
            {
                // Unpacks the mask: bit 1 drives AfterErrorSkipToNextSection, bit 2
                // EnableOutputForFenixile, bit 4 BigEndianOrder, bit 8 AlignGlobalVarsToMultItSize
                // inverted, and the named opt… bits drive local alignment and FPGA mode. For
                // example, writing 5 sets AfterErrorSkipToNextSection and BigEndianOrder, clears
                // EnableOutputForFenixile and leaves AlignGlobalVarsToMultItSize true.
                set
                {
                    fOtherFlags = value;
                    AfterErrorSkipToNextSection = CPD_Objs.HasBitSet(value, 1);
                    EnableOutputForFenixile = CPD_Objs.HasBitSet(value, 2);
                    BigEndianOrder = CPD_Objs.HasBitSet(value, 4);
                    AlignGlobalVarsToMultItSize = !CPD_Objs.HasBitSet(value, 8);
                    AlignLocalVarsToMultItSize = CPD_Objs.HasBitSet(value, optEnableAlignOfLocalVariables);
                    UseFPGAModifications = CPD_Objs.HasBitSet(value, optEnableFPGAModifications);
                }

                get { return fOtherFlags; }
            }

            /// <summary>
            /// Has no backing bool; it is derived from the stored flags on each read, so it follows
            /// the last OtherFlags write and ignores any edits made to the bool fields.
            /// </summary>
            public bool UseARM32modeModifications
            {
                get { return CPD_Objs.HasBitSet(fOtherFlags, optEnable4ByteModeForArm); }
            }

            public SupportedLanguage DefaultLangCode;
            public String CurrentPrefix = null;
            public List<STAbstractType> OtherTypes = null; /* other list of visible types in current lexical context */
            /// <summary>
            /// ExitLabels, CaseItems and ElseMatchingContext start null; in this class only
            /// MakeCopy gives them instances, so an object built directly needs them assigned
            /// before they are pushed to.
            /// </summary>
            public Stack<BasicToken> ExitLabels = null;
            public Stack<CaseSTLangItem> CaseItems = null;

            public ILParserContext ILContext;
            public RetainControlStruct RetainCtrl;
            public Stack<Boolean> ElseMatchingContext;
            public Int32 TokenizerFlags;
            public bool UseFPGAModifications;
            public FPGAParserArguments FPGAContext;
            public String MainVMFileSpecification;
            public List<STVariable> VariablesToEvalAtLevel2;
            public PointerWidth CompilerWidth;
            public CRCModuleData CRCModuleXmlDef;
            public Int32 OptimizeLevel;
            public Int32 GeneratorFlags;
            public Int32 ForceEnableCompilerFlags;
            public Int32 ForceDisableCompilerFlags;
            public Int32 ForceEnableTokenizerFlags;
            public Int32 ForceDisableTokenizerFlags;
            public Int32 ForceEnableGeneratorFlags;
            public Int32 ForceDisableGeneratorFlags;
            /// <summary>
            /// Created only by SetCustomField; while it is null, GetCustomFiled returns the
            /// caller's default for every name.
            /// </summary>
            private Dictionary<string, object> CustomFields;
            public List<IOReservedRegion> ReservedRegions;
            public Dictionary<String, KeyValPair> DefinedSymbols;

            /// <summary>
            /// Add struct etc. type (beyond allocated array and struct/FBlock (struct) variables to current search scope type list.
            /// </summary>
            /// <param name="ptyp"></param>
            /// <returns>True if success</returns>
            public bool AddQuietType(STAbstractType ptyp)
            {
                // The list is created on first use, so null and empty both mean no local types; no
                // duplicate check is made and the result is always true.
                if (OtherTypes == null)
                {
                    OtherTypes = new List<STAbstractType>();
                }
                OtherTypes.Add(ptyp);
                return true;
            }

            /// <summary>
            /// Add visible variables to data segment (allocated in current call) to current search scope type list.
            /// </summary>
            /// <param name="nowid"></param>
            /// <returns>True if success</returns>
            public bool AddFndVar(STVariable nowid)
            {
                // Same lazy creation as AddQuietType; duplicates are accepted here, so uniqueness
                // has to be tested with IsUniqVarName before adding.
                if (ParsedVars == null)
                {
                    ParsedVars = new List<STVariable>();
                }
                ParsedVars.Add(nowid);
                return true;
            }


            /// <summary>
            /// Returns true if list of locally defined type (for current scope) contains any member.
            /// </summary>
            public bool HasDefinedQuietTypes
            {
                get { return OtherTypes != null && OtherTypes.Count > 0; }
            }

            /// <summary>
            /// Returns true if list of locally defined variable (for current scope) contains any member.
            /// </summary>
            public bool HasDefinedVariables
            {
                get { return ParsedVars != null && ParsedVars.Count > 0; }
            }

            /// <summary>
            /// Nests the prefix (like directory name in path, struct or class name in namespace)
            /// </summary>
            /// <param name="PrefixName">Prefix (or namespace) name</param>
            /// <param name="ReplaceDef">True if must replace/remove default prefix (PelleRa#)</param>
            public void EnterPrefix(String PrefixName, Boolean ReplaceDef = false)
            {

                // CurrentPrefix must be non-null here. The result differs from plain appending
                // only when ReplaceDef is set and the prefix begins with fDefNamespace; then each
                // occurrence of fDefNamespace is replaced by PrefixName. With a default namespace
                // named Def and prefix "Def.A", entering "B" gives "Def.A.B", or "B.A" with
                // ReplaceDef.
                if (CurrentPrefix.StartsWith(fDefNamespace))
                {
                    if (ReplaceDef)
                    {
                        CurrentPrefix = CurrentPrefix.Replace(fDefNamespace, PrefixName);
                    }
                    else
                    {
                        CurrentPrefix = String.Format("{0}.{1}", CurrentPrefix, PrefixName);
                    }
                }
                else
                {
                    CurrentPrefix = String.Format("{0}.{1}", CurrentPrefix, PrefixName);
                }
            }

            /// <summary>
            /// Leaves the prefix (return to next level outer of current namespace).
            /// </summary>
            /// <param name="CanReturnToDef">True any prefix might return to default namespace, false only PelleRa prefix can.</param>
            public void LeavePrefix(Boolean CanReturnToDef = false)
            {
                // Drops the last dot-separated segment by rebuilding the prefix from the first
                // segment up to the one before last: "A.B.C" becomes "A.B", and "A.B" becomes "A"
                // because the loop does not run.
                String[] Strings = CurrentPrefix.Split('.');
                CurrentPrefix = Strings[0];
                // A single segment cannot be shortened; it is kept, or replaced by the default
                // namespace when CanReturnToDef is true.
                if (Strings.Length == 1)
                {
                    CurrentPrefix = CanReturnToDef ? fDefNamespace : Strings[0];
                    return;
                }
                for (int i = 1; i < Strings.Length - 1; i++)
                {
                    CurrentPrefix = String.Format("{0}.{1}", CurrentPrefix, Strings[i]);
                }
            }

            /// <summary>
            /// Clears the list of local active types and locally defined variables - after leaving the subprogram (FUNCTION, FB, ACTION, METHOD).
            /// </summary>
            public void ClearVarTypes()
            {
                // The lists are emptied rather than dropped, so later adds reuse them, and the
                // HasDefined… properties report false until something is added again.
                if (OtherTypes != null)
                {
                    OtherTypes.Clear();
                }
                if (ParsedVars != null)
                {
                    ParsedVars.Clear();
                }
            }

            /// <summary>
            /// Determines whether processed variable declaration is uniq in current search scope.
            /// </summary>
            /// <param name="nowid">The variable being inserted.</param>
            /// <returns><c>true</c> if not already defined; otherwise, <c>false</c>.</returns>
            public bool IsUniqVarName(STVariable nowid)
            {
                bool res = true;
                if (ParsedVars != null)
                {
                    // Names are compared ignoring case under the current culture, so "Counter" and
                    // "COUNTER" clash; the loop stops at the first clash, and a null list makes
                    // every name unique.
                    for (int i = 0; res && (i < ParsedVars.Count); i++)
                    {
                        if (nowid.Nazwa.Equals(ParsedVars[i].Nazwa, StringComparison.CurrentCultureIgnoreCase))
                        {
                            res = false;
                        }
                    }
                }
                return res;
            }
            #endregion

            #region ICPDev_CurrentProjectInfo methods

            /// <summary>
            /// Gets all user available names for objects.
            /// </summary>This is context specific information
            /// <returns>System type string representation</returns>
            public string[] GetAllUserAvailTypeNames()
            {
                List<STAbstractType> tree = null;
                List<string> trreslt = new List<string>();
                // With no GlobalRoot the result is an empty array, not null. Names containing '?'
                // are skipped, and the resolution mode from ShortestUniqueTypeName is not used.
                if (GlobalRoot != null)
                {
                    tree = GlobalRoot.GetTreeCustomTypes();
                    int mode;
                    foreach (STAbstractType type in tree)
                    {
                        if (type.Nazwa.IndexOf('?') == (-1))
                        {
                            trreslt.Add(GlobalRoot.ShortestUniqueTypeName(type, out mode));
                        }
                    }
                }
                return trreslt.ToArray();
            }

            /// <summary>
            /// Gets all user type information. This is used mostly for symbol dictionaries etc.
            /// </summary>
            /// <returns>IEnumerable: SCPDev_TypeInfo.</returns>
            public IEnumerable<SCPDev_TypeInfo> GetAllUserTypeInfo()
            {
                // Enumeration is deferred by yield, so GlobalRoot is checked and the type tree
                // fetched only when the caller starts iterating, and again on each new iteration.
                if (GlobalRoot != null)
                {
                    List<STAbstractType> tree = GlobalRoot.GetTreeCustomTypes();
                    foreach (STAbstractType type in tree)
                    {
                        if (type.Nazwa.IndexOf('?') == (-1)) /* We are not acting among local virtual types (like MAIN$L1) */
                        {
                            SCPDev_TypeInfo cpdevti = new SCPDev_TypeInfo();
                            this.UpdatePelleRaInfoForType(ref cpdevti, type);
                            yield return cpdevti;
                        }
                    }
                }
            }

            /// <summary>
            /// Gets all global variables information.
            /// </summary>This is context specific information
            /// <returns>IEnumerable: SCPDev_VarInfo.</returns>
            public IEnumerable<SCPDev_VarInfo> GetAllGlobalVarsInfo()
            {
                // Deferred like GetAllUserTypeInfo, but no '?' filter is applied here: each global
                // variable is converted in list order.
                if (GlobalRoot != null)
                {
                    List<STVariable> svl = GlobalRoot.GetGlobalVarList();
                    foreach (STVariable tv in svl)
                    {
                        SCPDev_VarInfo lvi = new SCPDev_VarInfo();
                        this.UpdatePelleRaInfoForVariable(ref lvi, tv);
                        yield return lvi;
                    }
                }
            }

            /// <summary>
            /// Gets all function block info (for ST this is basically user defined function block information).
            /// </summary>This is context specific information
            /// <returns>IEnumerable: SCPDev_FBlkInfo.</returns>
            public IEnumerable<SCPDev_FBlkInfo> GetAllFuncBlockInfo()
            {
                // Deferred like the other enumerators; each block's parameter groups are filled by
                // UpdatePelleRaInfoForFunctionBlock.
                if (GlobalRoot != null)
                {
                    List<STFunctionBlock> syfb = GlobalRoot.GetTreeFunBlocks();
                    foreach (STFunctionBlock t in syfb)
                    {
                        SCPDev_FBlkInfo fbi = new SCPDev_FBlkInfo();
                        this.UpdatePelleRaInfoForFunctionBlock(ref fbi, t);
                        yield return fbi;
                    }
                }
            }

            /// <summary>
            /// Gets information for all custom functions and custom extern functions in tree.
            /// </summary>This is context specific information
            /// <returns>IEnumerable: SCPDev_FuncInfo.</returns>
            public IEnumerable<SCPDev_FuncInfo> GetAllFunctionInfo()
            {
                if (GlobalRoot != null)
                {
                    // Only functions of these three categories are returned, and they are exactly
                    // the categories UpdatePelleRaInfoForFunction maps to a specific ImplMethod.
                    List<STFunction> tree = GlobalRoot.GetTreeCustomFunctions(STTypeCat.tcUserFunction, STTypeCat.tcBuildInFunction, STTypeCat.tcInlineFunction);
                    foreach (STFunction nowf in tree)
                    {
                        SCPDev_FuncInfo lfinf = new SCPDev_FuncInfo();
                        this.UpdatePelleRaInfoForFunction(ref lfinf, nowf);
                        yield return lfinf;
                    }
                }
            }

            /// <summary>
            /// Gets all local variable information.
            /// </summary>
            /// <param name="CurrentCodeText"></param>
            /// <returns>IEnumerable: SCPDev_VarInfo.</returns>
            public IEnumerable<SCPDev_VarInfo> GetLocalVarCtxInfo(string CurrentCodeText)
            {
                // Both local-context queries share GetPOUVarCtxInfo and differ only in its flag:
                // false here, true in GetGlobalVarInLocalCtxInfo.
                return GetPOUVarCtxInfo(CurrentCodeText, false);
            }

            /// <summary>
            /// Gets local global variable information.
            /// </summary>Accessibility is a bit tricky to resolve and indeed may be unavailable
            /// <param name="CurrentCodeText"></param>
            /// <returns>SCPDev_VarInfo.</returns>
            public IEnumerable<SCPDev_VarInfo> GetGlobalVarInLocalCtxInfo(string CurrentCodeText)
            {
                return GetPOUVarCtxInfo(CurrentCodeText, true);
            }

            /// <summary>
            /// Fills one type record and is called by GetAllUserTypeInfo for each type that passes
            /// the '?' filter.
            /// </summary>
            public void UpdatePelleRaInfoForType(ref SCPDev_TypeInfo iter, STAbstractType l)
            {
                iter.PhysTypeName = l.PNazwa;
                int mode;
                iter.UserTypeName = GlobalRoot.ShortestUniqueTypeName(l, out mode);
                // When resolution reports mode 2 but yields no name, a marker text "!Check code"
                // followed by the physical name is stored, so the record still carries a user
                // name.
                if ((mode == 2) && (iter.UserTypeName == null))
                {
                    iter.UserTypeName = String.Format("!Check code {0}", l.PNazwa);
                }

                /* Get comment */
                iter.Comment = l.UserComment;
                /* translate type category to SCPDev */
                switch (l.TypeCat)
                {
                    // Enum maps to RecOneOf and struct to RecItems; namespace and package share
                    // Namespace, and any category not listed, including the function categories,
                    // becomes Unspecified.
                    case STTypeCat.tcAliasType:
                        iter.TypeCategory = VarTypeTypes.Alias;
                        break;
                    case STTypeCat.tcArrayType:
                        iter.TypeCategory = VarTypeTypes.Array;
                        break;
                    case STTypeCat.tcBuildInType:
                        iter.TypeCategory = VarTypeTypes.BuildInType;
                        break;
                    case STTypeCat.tcEnumType:
                        iter.TypeCategory = VarTypeTypes.RecOneOf;
                        break;
                    case STTypeCat.tcFunctionBlock:
                        iter.TypeCategory = VarTypeTypes.FunctionBlock;
                        break;
                    case STTypeCat.tcNamespace:
                    case STTypeCat.tcPackage:
                        iter.TypeCategory = VarTypeTypes.Namespace;
                        break;
                    case STTypeCat.tcStringType:
                        iter.TypeCategory = VarTypeTypes.String;
                        break;
                    case STTypeCat.tcStructType:
                        iter.TypeCategory = VarTypeTypes.RecItems;
                        break;
                    default:
                        iter.TypeCategory = VarTypeTypes.Unspecified;
                        break;
                }
            }

            /// <summary>
            /// Fills one variable record; it is reused for function parameters and for every
            /// function block parameter group.
            /// </summary>
            public void UpdatePelleRaInfoForVariable(ref SCPDev_VarInfo iter, STVariable VarInfo)
            {
                iter.UserVarName = VarInfo.Nazwa;
                iter.PhysVarName = VarInfo.PNazwa;
                iter.VirtualFolder = VarInfo.VirtualFolder;
                if (VarInfo.VarType != null)
                {
                    // Array types are shown as "ARRAY OF" plus the element type name, without
                    // bounds; the element's declared text is used when TypeOf is unresolved. An
                    // array category whose object is not an STArrayType falls back to the plain
                    // type name.
                    if (VarInfo.VarType.TypeCat == STTypeCat.tcArrayType)
                    {
                        STArrayType ast = VarInfo.VarType as STArrayType;
                        if (ast != null)
                        {
                            iter.UserTypeName = String.Format("ARRAY OF {0}",
                                (ast.TypeOf == null) ? ast.TypeOfAsString : GlobalRoot.ShortestUniqueTypeName(ast.TypeOf, out Int32 ctxused));
                        }
                        else
                        {
                            iter.UserTypeName = GlobalRoot.ShortestUniqueTypeName(VarInfo.VarType, out Int32 ctxused);
                        }
                    }
                    else
                    {
                        iter.UserTypeName = GlobalRoot.ShortestUniqueTypeName(VarInfo.VarType, out Int32 ctxused);
                    }
                    iter.PhysTypeName = VarInfo.VarType.PNazwa;
                }
                else
                {
                    // An unresolved type leaves both the user and the physical type name set to
                    // the declared type text.
                    iter.UserTypeName = iter.PhysTypeName = VarInfo.VarTypeAsString;
                }

                /* Get comment */
                iter.Comment = VarInfo.UserComment;
                // Located and UserAddress are written only for variables with a memory location;
                // otherwise they keep whatever the record held on entry.
                if (VarInfo.fMemLocale != null)
                {
                    iter.Located = true;
                    iter.UserAddress = VarInfo.fMemLocale.CodeDeclare;
                }
                // Initializer tokens take precedence: when present, their text is reported and
                // ConstValue is ignored.
                if (VarInfo.fInitTokens != null)
                {
                    iter.UserInitValue = VarInfo.fInitTokens.ToTextStr(true);
                }
                else
                {
                    iter.UserInitValue = VarInfo.ConstValue;
                }
                // Only the bits of VarVisibility inside mask 0xC0FF are carried into
                // VariableFlags; all others are dropped.
                iter.VariableFlags = (VarVarFlags)(VarInfo.VarVisibility & 0xC0FF);
            }

            public void UpdatePelleRaInfoForFunction(ref SCPDev_FuncInfo iter, STFunction FuncInfo)
            {
                iter.UserFuncName = GlobalRoot.ShortestUniqueTypeName(FuncInfo, out int ctxused);
                iter.PhysFuncName = FuncInfo.PNazwa;
                // A missing resolved return type falls back to the declared text for both the user
                // and the physical return type name.
                if (FuncInfo.ReturnType != null)
                {
                    iter.UserReturnTypeName = GlobalRoot.ShortestUniqueTypeName(FuncInfo.ReturnType, out ctxused);
                    iter.PhysReturnTypeName = FuncInfo.ReturnType.PNazwa;
                }
                else
                {
                    iter.PhysReturnTypeName = iter.UserReturnTypeName = FuncInfo.ReturnTypeAsString;
                }
                /* Get comment */
                iter.Comment = FuncInfo.UserComment;

                switch (FuncInfo.TypeCat)
                {
                    case STTypeCat.tcBuildInFunction:
                        iter.ImplMethod = FuncImplType.BuildIn;
                        break;
                    case STTypeCat.tcInlineFunction:
                        iter.ImplMethod = FuncImplType.Inline;
                        break;
                    case STTypeCat.tcUserFunction:
                        iter.ImplMethod = FuncImplType.User;
                        break;
                    default:
                        iter.ImplMethod = FuncImplType.Unspecified;
                        break;

                }
                // The parameter array is sized from GetParametersCount, and each slot is filled in
                // place by ref from GetParameter(i), so the two calls must agree on the count.
                int pcount = FuncInfo.GetParametersCount();
                iter.Parameters = new SCPDev_VarInfo[pcount];
                for (int i = 0; i < pcount; i++)
                {
                    this.UpdatePelleRaInfoForVariable(ref iter.Parameters[i], FuncInfo.GetParameter(i));
                }
                iter.MultiArg = FuncInfo.MulitArg;
            }

            /// <summary>
            /// Fills one function block record with four parameter groups. Each group is fetched
            /// from GetParameterList with its own selection mask and converted element by element
            /// into an array sized exactly to the list, so an empty group gives a zero-length
            /// array.
            /// </summary>
            public void UpdatePelleRaInfoForFunctionBlock(ref SCPDev_FBlkInfo iter, STFunctionBlock FBlkInfo)
            {
                iter.UserFBlkName = GlobalRoot.ShortestUniqueTypeName(FBlkInfo, out Int32 ctxused);
                iter.PhysFBlkName = FBlkInfo.PNazwa;
                /* Get comment */
                iter.Comment = FBlkInfo.UserComment;
                List<STVariable> parNames = FBlkInfo.GetParameterList(0x8010);
                iter.InputPar = new SCPDev_VarInfo[parNames.Count];
                for (int i = 0; i < parNames.Count; i++)
                {
                    this.UpdatePelleRaInfoForVariable(ref iter.InputPar[i], parNames[i]);
                }
                parNames = FBlkInfo.GetParameterList(optShowUnusedVariables);
                iter.InOutPar = new SCPDev_VarInfo[parNames.Count];
                for (int i = 0; i < parNames.Count; i++)
                {
                    this.UpdatePelleRaInfoForVariable(ref iter.InOutPar[i], parNames[i]);
                }
                parNames = FBlkInfo.GetParameterList(optIncludeOldObjectMap);
                iter.OutputPar = new SCPDev_VarInfo[parNames.Count];
                for (int i = 0; i < parNames.Count; i++)
                {
                    this.UpdatePelleRaInfoForVariable(ref iter.OutputPar[i], parNames[i]);
                }
                parNames = FBlkInfo.GetParameterList(optEnableFPGAModifications);
                iter.VisualizationParams = new SCPDev_VarInfo[parNames.Count];
                for (int i = 0; i < parNames.Count; i++)
                {
                    this.UpdatePelleRaInfoForVariable(ref iter.VisualizationParams[i], parNames[i]);
                }
            }

            /// <summary>
            /// Sets customer field.  This might be any object prepared by custom program code analysis.
            /// </summary>
            /// <param name="FieldName">Name of the field.</param>
            /// <param name="FieldValue">The field value.</param>
            /// <returns>True if set, false if updated.</returns>
            public bool SetCustomField(String FieldName, Object FieldValue)
            {
                // Returns true when a new name is added and false when an existing value is
                // overwritten; a null value is stored like any other, but a null name makes the
                // dictionary throw.
                if (CustomFields == null)
                {
                    CustomFields = new Dictionary<string, object>();
                }
                if (CustomFields.ContainsKey(FieldName))
                {
                    CustomFields[FieldName] = FieldValue;
                    return false;
                }
                else
                {
                    CustomFields.Add(FieldName, FieldValue);
                    return true;
                }
            }

            /// <summary>
            /// Gets the custom filed.
            /// </summary>
            /// <param name="FieldName">Name of the field.</param>
            /// <param name="Default">The default.</param>
            /// <returns>Object.</returns>
            public object GetCustomFiled(String FieldName, Object Default)
            {
                // Before any SetCustomField call, the default is returned without looking at the
                // name; afterwards a stored null is returned as null, not as the default.
                if (CustomFields == null)
                {
                    return Default;
                }
                if (CustomFields.ContainsKey(FieldName))
                {
                    return CustomFields[FieldName];
                }
                return Default;
            }
            #endregion

            #region Conversion contexts

            /// <summary>
            /// Makes the copy of current object in read only context (in certain cases we may therefore implement multi threading)
            /// </summary>
            /// <returns>ParserArguments.</returns>
            public ParserArguments MakeCopy()
            {
                // Per-parse state such as scopes, stacks, errors, root and regions is created
                // fresh. Settings, tokens and source info are shared by reference. CustomFields
                // and ActiveConvContexts are shared with the original, so changes made through
                // either object show in both. The stored OtherFlags value is copied as is;
                // OptimizeLevel and the Force* masks are not carried over.
                ParserArguments ASTc = new ParserArguments();
                // The raw flag value is copied together with the unpacked bools instead of being
                // reassigned through OtherFlags, so bools edited directly after the last flag
                // write keep those edits in the copy.
                ASTc.fOtherFlags = this.fOtherFlags;
                ASTc.AfterErrorSkipToNextSection = this.AfterErrorSkipToNextSection;
                ASTc.AlignGlobalVarsToMultItSize = this.AlignGlobalVarsToMultItSize;
                ASTc.AlignLocalVarsToMultItSize = this.AlignLocalVarsToMultItSize;
                ASTc.AllowNestedComments = this.AllowNestedComments;
                ASTc.BeginKeyword = this.BeginKeyword;
                ASTc.BigEndianOrder = this.BigEndianOrder;
                ASTc.CaseItems = new Stack<CaseSTLangItem>();
                ASTc.CompilerWidth = this.CompilerWidth;
                ASTc.CurrentPrefix = this.CurrentPrefix;
                ASTc.DefaultLangCode = this.DefaultLangCode;
                ASTc.ElseMatchingContext = new Stack<Boolean>();
                ASTc.EnableOutputForFenixile = this.EnableOutputForFenixile;
                ASTc.Errors = new LocationList();
                ASTc.ExitLabels = new Stack<BasicToken>();
                ASTc.FPGAContext = this.FPGAContext;
                // GlobalRoot starts as a new, empty IdentRoot, so the ICPDev queries on the copy
                // see no types or variables until that tree is filled.
                ASTc.GlobalRoot = new IdentRoot();
                ASTc.ILContext = new ILParserContext();
                ASTc.InitFlag = this.InitFlag;
                ASTc.MainVMFileSpecification = this.MainVMFileSpecification;
                ASTc.OtherTypes = new List<STAbstractType>();
                ASTc.ParsedVars = new List<STVariable>();
                ASTc.ReservedRegions = new List<IOReservedRegion>();
                ASTc.RetainCtrl = new RetainControlStruct();
                ASTc.SourceInfo = this.SourceInfo;
                ASTc.TokenizerFlags = this.TokenizerFlags;
                ASTc.Tokens = this.Tokens;
                ASTc.UseFPGAModifications = this.UseFPGAModifications;
                ASTc.VariablesToEvalAtLevel2 = new List<STVariable>();
                // If the original has no context list or custom fields yet, the copy gets null and
                // each object later creates its own, so the sharing holds only once these exist.
                ASTc.ActiveConvContexts = this.ActiveConvContexts;
                ASTc.CustomFields = this.CustomFields;
                ASTc.CRCModuleXmlDef = this.CRCModuleXmlDef;
                ASTc.DefinedSymbols = this.DefinedSymbols;
                ASTc.GeneratorFlags = GeneratorFlags;
                // DefinedSymbols gets its own dictionary holding the same entries, so symbols
                // added to or removed from the copy do not reach the original; when the original
                // has none, the copy keeps null.
                if (this.DefinedSymbols != null)
                {
                    ASTc.DefinedSymbols = new Dictionary<String, KeyValPair>();
                    foreach (KeyValuePair<string, KeyValPair> dsn in DefinedSymbols)
                    {
                        ASTc.DefinedSymbols.Add(dsn.Key, dsn.Value);
                    }
                }
                return ASTc;
            }

            /// <summary>
            /// Conversion contexts that are currently open; GetVariableForType scans this list to
            /// see which temporaries are in use.
            /// </summary>
            public List<ConversionContext> ActiveConvContexts = null;
            /// <summary>
            /// Begins the conversion context.
            /// </summary>
            /// <param name="MasterID">The master identifier.</param>
            /// <returns>ConversionContext.</returns>
            public ConversionContext BeginConversionContext(STIdentifier MasterID)
            {
                // Each Begin must be paired with EndConversionContext on the returned object;
                // until then the temporaries it holds count as in use for its master identifier.
                if (ActiveConvContexts == null)
                {
                    ActiveConvContexts = new List<ConversionContext>();
                }
                ConversionContext cCtx = new ConversionContext(MasterID);
                ActiveConvContexts.Add(cCtx);
                return cCtx;
            }

            /// <summary>
            /// Ends the conversion context.
            /// </summary>
            /// <param name="cnvCtx">The current conversion context.</param>
            public void EndConversionContext(ConversionContext cnvCtx)
            {
                // Removes by reference, so the list must already exist, which holds after any
                // BeginConversionContext call. This frees the context's temporaries for reuse but
                // does not unregister them from the master identifier.
                ActiveConvContexts.Remove(cnvCtx);
            }

            /// <summary>
            /// Returns a temporary variable of reqType registered on the context's master
            /// identifier, reusing an existing one when no open context with the same master is
            /// holding it.
            /// </summary>
            public STVariable GetVariableForType(ConversionContext inContext, STAbstractType reqType, BasicToken forCurrentPos)
            {
                STIdentifier RootID = inContext.MasterID;
                Int32 tn = 0;
                String tstr;
                Boolean foundID = true;
                STVariable fndVar = null;
                do
                {
                    // Temporary names encode the physical type name with '.' and '$' turned into
                    // '?', plus a counter: a type "A.B" gives "?CCT?A?B?0", then "?CCT?A?B?1", and
                    // so on.
                    tstr = String.Format("?CCT?{0}?{1}", reqType.PNazwa.Replace('.', '?').Replace('$', '?'), tn);
                    // When the lookup yields no STVariable, a new variable is created and the
                    // search ends.
                    if ((fndVar = RootID.QueryMemberNameAndType(tstr, new STTypeCat[1]) as STVariable) == null)
                    {
                        foundID = false;
                        /* Create a new one. */
                        fndVar = new STVariable
                        {
                            Nazwa = tstr,
                            VarType = reqType,
                            VarTypeAsString = reqType.PNazwa,
                            fAllocated = reqType.fAllocated,
                            fAllocSize = reqType.fAllocSize,
                            fSrcLineOffset = forCurrentPos.LiniaKodu,
                            fSourceCodeInfo = SourceInfo
                        };
                        // The new variable copies allocation data from the type; Errors and the
                        // current source line are passed to RegisterMemberEx along with it.
                        RootID.RegisterMemberEx(fndVar, Errors, forCurrentPos.LiniaKodu);
                    }
                    else
                    {
                        // An existing temporary is in use if any open context for the same master
                        // already lists it, including inContext itself once begun; then the
                        // counter advances, otherwise it is reused. For example, two requests for
                        // one type in one open context yield ?0 and ?1, and after that context
                        // ends a new context gets ?0 again.
                        Boolean nextTemporary = false;
                        foreach (ConversionContext ctx in ActiveConvContexts)
                        {
                            if (ctx.MasterID == inContext.MasterID)
                            {
                                foreach (STVariable sv in ctx.activeVariables)
                                {
                                    if (sv == fndVar)
                                    {
                                        nextTemporary = true;
                                        break;
                                    }
                                }
                                if (nextTemporary)
                                {
                                    break;
                                }
                            }
                        }
                        if (nextTemporary)
                        {
                            tn++;
                        }
                        else
                        {
                            foundID = false;
                        }
                    }
                } while (foundID);
                // Recording the result in the caller's context makes later requests in any open
                // context of the same master skip it.
                inContext.activeVariables.Add(fndVar);
                return fndVar;
            }


            #endregion

            /// <summary>
            /// Since it is not able (from software design point of view) to specify multiple capabilities for single class, this method returns single capability code.
            /// </summary>
            /// <returns></returns>
            public Int32 GetCapabilityCode()
            {
                // Throws when every bit of mask 0x4080 is set. Otherwise the FPGA bit is checked
                // before the ARM bit, so FPGA takes precedence when both are set, and 0 means
                // neither is set.
                if (CPD_Objs.HasAllBitSet(fOtherFlags, 0x4080))
                {
                    throw new NotImplementedException("Multiple capabilities are not supported");
                }
                if (CPD_Objs.HasBitSet(fOtherFlags, optEnableFPGAModifications))
                {
                    return optEnableFPGAModifications;
                }
                if (CPD_Objs.HasBitSet(fOtherFlags, optEnable4ByteModeForArm))
                {
                    return optEnable4ByteModeForArm;
                }
                return 0;
            }
        }
    }
    #endregion
}
#pragma warning restore 1591
