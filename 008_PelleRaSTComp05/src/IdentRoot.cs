/*
 * Keeps the top-level list of identifiers (namespaces, packages, libraries, variables and
 * function-name groups) and resolves dotted names against it. It registers types, variables and
 * functions into nested namespaces, creating any missing namespace along the way, and answers
 * tree-wide queries by asking each root entry to walk its own subtree. Type reasoning is layered
 * on top: GetBasicType unwraps aliases and string types, and GetCategoryType maps the result to a
 * category. SubCompareTypes, SelectLargerNumType and the conversion rules build on those two.
 * MatchFunctionEx chooses a function overload by comparing parameter type names. Entries added at
 * root level get a null ParentObject, which the removal methods use to tell root entries apart
 * from nested ones.
 */
using System.Collections.Generic;
using System;
using System.Windows.Forms;

namespace PelleRa.STComp05
{
    /// <summary>
    /// Zawiera odnośnik do listy identyfikatorów; używane w obiektach, aby uzyskać
    /// dostęp do wszystkich słów kluczowych w ramach istniejącego kontekstu
    /// </summary>
    [global::System.Serializable]
    public class IdentRoot
    {
        /// <summary>
        /// Root list of identifiers, created in the constructor and assigned nowhere else; the
        /// Lista property hands out this same instance.
        /// </summary>
        private List<STIdentifier> fIdentsList = null;
        /// <summary>
        /// Conversion rules between types; it stays null until CreateChainRule or
        /// CreateInternalRule stores the first rule, so readers must check for null (see
        /// HasConversionRules).
        /// </summary>
        public List<ConversionRule> conversionList = null;

        /// <summary>
        /// Bit tested with HasBitSet in a string type's stFlags; SubCompareTypes and
        /// SelectLargerStringType use it to tell fixed-length string types from the others.
        /// </summary>
        private const int STRFLAG_FIXED_LEN = 0x00000001;
        /// <summary>
        /// Bit tested in a variable's VarVisibility to decide whether it belongs in the global
        /// variable lists and reports.
        /// </summary>
        private const int VARVISIB_GLOBAL = 0x00004000;
        /// <summary>
        /// Bit in VarVisibility that selects which variables ApplySearchReport checks against the
        /// global-variable report keys.
        /// </summary>
        private const int VARVISIB_PARSERANALYSIS = 0x00020000;

        /// <summary>
        /// Starts with an empty root list; conversionList is left null.
        /// </summary>
        public IdentRoot()
            : base()
        {
            this.fIdentsList = new List<STIdentifier>();
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers that add or remove through it bypass the
        /// name-uniqueness check in RegisterMember.
        /// </summary>
        public List<STIdentifier> Lista
        {
            get
            {
                return fIdentsList;
            }
        }

        /// <summary>
        /// Zwraca pierwszy obiekt o podanej nazwie.
        /// </summary>
        /// <param name="MemberName">Poszukiwany identyfikator; wielkość liter nie ma znaczenia</param>
        /// <returns>STIdent or NULL</returns>
        public STIdentifier QueryMemberName(string MemberName)
        {
            // Linear scan in insertion order with ordinal case-insensitive comparison; the first
            // entry with the name is returned whatever its category, and null means no root entry
            // has it.
            foreach (STIdentifier id in this.fIdentsList)
            {
                if (id.Nazwa.Equals(MemberName, StringComparison.OrdinalIgnoreCase))
                    return id;
            } // foreach
            return null;
        }

        /// <summary>
        /// The entry is added only when no root entry already has the same name ignoring case. On a
        /// duplicate it returns false and leaves the list unchanged.
        /// </summary>
        public bool RegisterMember(STIdentifier RegIdent)
        {
            if (this.UniqueMemberName(RegIdent.Nazwa, null))
            {
                this.fIdentsList.Add(RegIdent);
                // A null parent marks the entry as living directly in the root list;
                // RemoveMemberFromParent returns false for such entries, so DropIdentificator
                // falls back to removing them from this list.
                RegIdent.ParentObject = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// SkipIdent is compared by reference, so a caller can check a new name for an entry that
        /// is already registered without it colliding with itself; passing null checks the name
        /// against every root entry.
        /// </summary>
        public bool UniqueMemberName(string MemberName, STIdentifier SkipIdent)
        {
            foreach (STIdentifier id in this.fIdentsList)
            {
                if ((id != SkipIdent) && id.Nazwa.Equals(MemberName, StringComparison.OrdinalIgnoreCase))
                    return false;
            } // foreach
            return true;
        }

        /// <summary>
        /// Zwraca pierwszy obiekt danego rodzaju (<paramref name="MemberTypes"/>).
        /// </summary>
        /// <param name="MemberName">Poszukiwany identyfikator; wielkość liter nie ma znaczenia</param>
        /// <param name="MemberTypes">Oczekiwany rodzaj</param>
        /// <returns>STIdent or NULL</returns>
        public STIdentifier QueryMemberNameAndType(string MemberName, params STTypeCat[] MemberTypes)
        {
            // Unlike QueryMemberName, an entry whose name matches but whose TypeCat fails the
            // HasRequiedType check is skipped, and the scan goes on to later entries.
            foreach (STIdentifier id in this.fIdentsList)
            {
                if (id.Nazwa.Equals(MemberName, StringComparison.OrdinalIgnoreCase) && CPD_Objs.HasRequiedType(id.TypeCat, MemberTypes))
                    return id;
            } // foreach
            return null;
        }


        /// <summary>
        /// Resolves a possibly dotted name and reports why it failed through ErrorReason. 0 means
        /// found. 2 means an undotted name was found inside more than one root entry. 3 means an
        /// undotted name was found nowhere. 4 means the first segment is not a namespace or
        /// package, or the rest of the path is missing. 5 means the element exists but its category
        /// is not in MemberTypes.
        /// </summary>
        public STIdentifier QueryGlobalNameType(string MemberName, out int ErrorReason, params STTypeCat[] MemberTypes)
        {
            ErrorReason = 0;
            string[] Elements = MemberName.Split(new char[] { '.' });
            switch (Elements.Length)
            {
                case 0:
                    ErrorReason = 1;
                    return null;
                // An undotted name is looked up among the root entries first.
                case 1:
                    STIdentifier tX = QueryMemberNameAndType(Elements[0], MemberTypes);
                    if ((tX != null) &&
                        CPD_Objs.HasRequiedType(tX.TypeCat, MemberTypes))
                        return tX;
                    else
                    {
                        // The fallback looks one level down, inside every root entry, and needs
                        // exactly one hit. For example, if namespaces A and B both hold a type T,
                        // looking up "T" stops at the second hit with ErrorReason 2 and returns
                        // null.
                        tX = null;
                        foreach (STIdentifier tI in this.fIdentsList)
                        {
                            STIdentifier tS = tI.QueryMemberNameAndType(MemberName, MemberTypes);
                            if (tS != null)
                            {
                                if (tX == null)
                                    tX = tS;
                                else
                                {
                                    ErrorReason = 2;
                                    return null;
                                }
                            }
                        } // foreach
                        // No root entry held the name, so reason 3 is set and the null from tX is
                        // returned.
                        if (tX == null)
                            ErrorReason = 3;
                        return tX;
                    }
                default:
                    // With a dotted name, only a root namespace or package may stand as the first
                    // segment; any other root entry with that name causes reason 4.
                    STIdentifier tIdNs = QueryMemberNameAndType(Elements[0], STTypeCat.tcNamespace, STTypeCat.tcPackage);
                    if (tIdNs != null)
                    {
                        // The remaining segments are joined back together so the namespace
                        // resolves the deeper levels itself. For example, "A.B.C" finds root
                        // namespace A and asks it for "B.C".
                        STIdentifier tIdEl = tIdNs.GetIdentifierByName(string.Join(".", Elements, 1, Elements.Length - 1));
                        // A missing element gives reason 4. An element that is found but fails the
                        // category check gives reason 5 instead.
                        if ( tIdEl == null )
                            ErrorReason = 4;
                        else if (CPD_Objs.HasRequiedType(tIdEl.TypeCat, MemberTypes))
                            return tIdEl;
                        else
                            ErrorReason = 5;
                    }
                    else
                        ErrorReason = 4;
                    break;
            } // switch

            // Reached only when the dotted branch fails; ErrorReason already holds 4 or 5 at this
            // point.
            return null;
        }

        /// <summary>
        /// Zwraca identyfikator danego typu.
        /// </summary>
        /// <param name="sPNazwa">Poszukiwana definicja</param>
        /// <returns>STIdent or NULL jeżeli nie znaleziono</returns>
        public STIdentifier GetIdentifierByNameEx(string sPNazwa)
        {
            // Walks a dotted path one segment at a time. Null or an empty string gives null
            // straight away.
            if (String.IsNullOrEmpty(sPNazwa))
                return null;
            string[] Elements = sPNazwa.Split(new char[] { '.' });
            int iCntr = 0;
            // The first segment is matched among the root entries with no category filter.
            STIdentifier tCurrId = this.QueryMemberName(Elements[iCntr++]);
            // When the first segment names a function-name group, the walk continues from the
            // group's first member rather than from the group itself.
            if (tCurrId is STFunNames)
                tCurrId = tCurrId.Members[0];
            // Each later segment is resolved with QueryMemberNameEx on the current identifier. The
            // first segment that fails leaves tCurrId null, and null is returned.
            while ((tCurrId != null) && (iCntr < Elements.Length))
                tCurrId = tCurrId.QueryMemberNameEx(Elements[iCntr++]);
            return tCurrId;
        }

        /// <summary>
        /// Same as RegisterMemberInNamespaceEx with no error list and a code line of -1.
        /// </summary>
        public bool RegisterMemberInNamespace(string ReqNameSpace, STIdentifier RegIdent)
        {
            return this.RegisterMemberInNamespaceEx(ReqNameSpace, RegIdent, null, -1);
        }

        /// <summary>
        /// Puts RegIdent into the named namespace, creating the namespace if it does not exist. A
        /// single-segment name is handled here; a dotted name has its first level handled here and
        /// the remaining levels passed on to that namespace.
        /// </summary>
        public bool RegisterMemberInNamespaceEx(string ReqNameSpace, STIdentifier RegIdent, LocationList errors, int CodeLine)
        {
            if (ReqNameSpace.IndexOf('.') == -1)
            {
                // A namespace or package with this name is reused. Otherwise a new STNamespace is
                // registered at root level, which can fail only when a root entry of some other
                // category already holds the name.
                STIdentifier tSelNs = this.QueryMemberNameAndType(ReqNameSpace, STTypeCat.tcNamespace, STTypeCat.tcPackage);
                if (tSelNs == null)
                {
                    tSelNs = new STNamespace();
                    tSelNs.Nazwa = ReqNameSpace;
                    if (!this.RegisterMember(tSelNs))
                        return false;
                }
                // If registration fails, the code looks at what already holds the name. If it is a
                // namespace, for example a namespace Foo created implicitly by earlier dotted
                // registrations, then RegIdent takes over Foo's slot and adopts all of Foo's
                // members.
                if (!tSelNs.RegisterMemberEx(RegIdent, errors, CodeLine))
                {
                    // jeżeli nie udało się zrejestrować elementu to sprawdzamy, czy aby nie jest namespace'm
                    STIdentifier tModNs = tSelNs.QueryMemberName(RegIdent.Nazwa);
                    if (tModNs.TypeCat == STTypeCat.tcNamespace)
                    {
                        STNamespace tResNs = tModNs as STNamespace;
                        if (tResNs != null)
                        {
                            // The old namespace is unregistered from its parent first so the name
                            // is free for RegIdent. Its member list is still read afterwards to
                            // move the members across.
                            if (!this.RemoveMemberFromParent(tResNs))
                                return false;
                            if (!tSelNs.RegisterMemberEx(RegIdent, errors, CodeLine))
                                return false;
                            // Each adopted member is registered into RegIdent. The first failure
                            // returns false at once, and steps already taken are not undone.
                            foreach (STIdentifier tId in tResNs.Members)
                            {
                                if(! RegIdent.RegisterMemberEx(tId, errors, CodeLine) )
                                    return false;
                            }
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                // Reached after either a direct registration or a successful takeover of a
                // namespace.
                return true;
            }
            else
            {
                // For a dotted name, only the first segment is resolved or created here. The rest
                // goes to that namespace's RegisterMemberInNamespace overload, so errors and
                // CodeLine are not passed beyond this level.
                string[] Elements = ReqNameSpace.Split(new char[] { '.' });

                STNamespace topNs = (STNamespace)this.QueryMemberNameAndType(Elements[0], STTypeCat.tcNamespace, STTypeCat.tcPackage);
                if (topNs == null)
                {
                    topNs = new STNamespace();
                    topNs.Nazwa = Elements[0];
                    if (!this.RegisterMember(topNs))
                        return false;
                }

                return topNs.RegisterMemberInNamespace(string.Join(".", Elements, 1, Elements.Length - 1), RegIdent);
            }
        }

        /// <summary>
        /// Registers a function under a per-name STFunNames group inside the namespace, so all
        /// overloads of one name share a single group. On failure it returns false, and ErrInf
        /// usually holds a formatted message; on success ErrInf is empty.
        /// </summary>
        public bool RegisterFunctionInNamespace(string ReqNamespace, STFunction Fun, out string ErrInf)
        {
            // Message format used when the namespace cannot be created at root level.
            string wfmt = Messages.Parser_E1D3;
            ErrInf = string.Empty;
            // STROŃ A
            // sprawdzamy nazwę przestrzeni
            if (ReqNamespace.IndexOf('.') == -1)
            {
                STIdentifier tSearch = this.QueryMemberNameAndType(ReqNamespace, STTypeCat.tcNamespace, STTypeCat.tcPackage);
                if (tSearch == null)
                {
                    tSearch = new STNamespace();
                    tSearch.Nazwa = ReqNamespace;
                    if (!this.RegisterMember(tSearch))
                    {
                        ErrInf = string.Format(wfmt, ReqNamespace, Fun.Nazwa);
                        return false;
                    }
                }

                // STROŃ B
                // przeszukujemy listę sygnatur funkcji pod kątem funkcji
                STFunNames tNames = tSearch.QueryMemberName(Fun.Nazwa) as STFunNames;
                // The as-cast gives null both when the name is free and when it is held by
                // something other than a function-name group. In the second case the new group's
                // RegisterMember fails, and message E1D4 reports the clash.
                if (tNames == null)
                {
                    tNames = new STFunNames(Fun.Nazwa);
                    if (!tSearch.RegisterMember(tNames))
                    {
                        ErrInf = string.Format(Messages.Parser_E1D4, tNames.Nazwa, tSearch.PNazwa);
                        return false;
                    }
                }
                int tFailReason;
                // The group decides whether the overload is acceptable. Fail reasons 1 and 2 get
                // dedicated messages; any other reason still returns false but leaves ErrInf
                // empty.
                if (!tNames.RegisterFunction(Fun, out tFailReason))
                {
                    switch (tFailReason)
                    {
                        case 1:
                            ErrInf = string.Format(Messages.Parser_E1D5, Fun);
                            break;
                        case 2:
                            ErrInf = string.Format(Messages.Parser_E1D6, Fun.CreateFunctionSignature());
                            break;
                    } // switch
                    return false;
                }
                return true;
            }
            else
            {
                // Dotted namespace path: the first level is found or created here, and the
                // remaining path and the function are passed to that namespace's
                // RegisterFunctionInNamespace, which fills ErrInf.
                string[] Elements = ReqNamespace.Split(new char[] { '.' });

                STNamespace topNs = (STNamespace)this.QueryMemberNameAndType(Elements[0], STTypeCat.tcNamespace, STTypeCat.tcPackage);
                if (topNs == null)
                {
                    topNs = new STNamespace();
                    topNs.Nazwa = Elements[0];
                    if (!this.RegisterMember(topNs))
                    {
                        ErrInf = string.Format(wfmt, ReqNamespace, Fun.Nazwa);
                        return false;
                    }
                }
                return topNs.RegisterFunctionInNamespace(string.Join(".", Elements, 1, Elements.Length - 1), Fun, out ErrInf);
            }
        }

        #region Dodatki 14.10.10
        /// <summary>
        /// Wyrejestrowuje element z jego struktury drzewiastej. Element zostaje wyrejestrowany z listy elementów
        /// jego poprzednika. Jeżeli element nie ma ustawionego rodzica, wywołuje metodę DropIdentificator
        /// </summary>
        /// <param name="ident">Identyfikator przeznaczony do usunięcia z drzewa</param>
        /// <returns>true, jeżeli usunięcie z drzewa się powiodło; false, jeżeli element nie ma rodzica lub nie udało się
        /// wyrejestrować z rodzica</returns>
        public bool RemoveMemberFromParent(STIdentifier ident)
        {
            // Only nested elements have a parent. For a root entry this returns false without
            // touching anything, so the caller has to remove it from the root list itself.
            STIdentifier parob = ident.ParentObject;
            if (parob != null)
                return parob.UnregisterElement(ident);

            return false;
        }


        /// <summary>
        /// Wyrejestrowuje identyfikator z głównej listy identyfikatorów używaną w parserze, jeżeli element
        /// nie jest przypisany do żadnego identyfikatora wyżej lub RemoveMemberFromParent zwraca false.
        /// </summary>
        /// <param name="ident">Identyfikator do usunięcia poza drzewo</param>
        /// <returns>true, jeżeli się powiodło, false jeżeli element nie znajduje się na liście root</returns>
        public bool DropIdentificator(STIdentifier ident)
        {
            // Tries the parent first. If there is no parent, or the parent refuses, the reference
            // is searched for in the root list and removed there. It returns false only when both
            // attempts fail.
            if (! this.RemoveMemberFromParent(ident))
            {
                int tempos = this.Lista.IndexOf(ident);
                if (tempos != -1)
                {
                    this.Lista.RemoveAt(tempos);
                    return true;
                }
                return false;
            }
            return true;    // jeżeli RemoveMemberParent zwraca true, nie trzeba robić nic ponadto
        }
        #endregion

        #region Dodatki 2011.06.16
        /// <summary>
        /// Sprawdza zawartość parametru TypeToDet oraz, jeżeli przyjmuje jedna z tych wartości:
        /// - tcAliasType : wyszukuje typ bazowy zdefioniowany w aliasie i zwraca go
        /// - tcStringType : zwraca domyślny typ STRING
        /// - w przeciwnym wypadku zwraca TypeToDet
        /// </summary>
        /// <param name="TypeToDet">Typ, dla którego wyszukiwany jest typ bazowy</param>
        /// <returns>Typ bazowy lub NULL w przypadku błędu</returns>
        public STAbstractType GetBasicType(STAbstractType TypeToDet)
        {
            // wyszukanie typu bazowego
            int iErrno;
            // Follows alias chains until the type is no longer an alias. Each step resolves
            // BasicName with no category filter. For example, alias A to alias B to DINT takes two
            // steps and ends at DINT. An unresolvable link turns the result into null.
            while ((TypeToDet != null) && (TypeToDet.TypeCat == STTypeCat.tcAliasType))
                TypeToDet = QueryGlobalNameType((TypeToDet as STAliasType).BasicName, out iErrno) as STAbstractType;

            // Every string type is replaced by the STRING type from the parser's default
            // namespace, so all string variants share one basic type here. If that lookup fails,
            // the result is null.
            if ((TypeToDet != null) && (TypeToDet.TypeCat == STTypeCat.tcStringType))
                TypeToDet = QueryGlobalNameType(STParser.MakeNamespaceIdent(STParser.fDefNamespace, "STRING"), out iErrno) as STAbstractType;

            return TypeToDet;
        }

        /// <summary>
        /// Zwraca typ bazowy dla typu o podanej nazwie.
        /// </summary>
        /// <param name="TypeName"></param>
        /// <returns></returns>
        public STAbstractType GetBasicType(string TypeName)
        {
            // The name is resolved with no category filter. An unknown name passes null on, and
            // the overload returns null for it.
            int iErrno;
            return GetBasicType(QueryGlobalNameType(TypeName, out iErrno) as STAbstractType);
        }

        /// <summary>
        /// Zwraca aktualny typ Idetyfikatora.
        /// </summary>
        /// <param name="TypeToDet">obiekt do zwrócenia</param>
        /// <returns>aktualny typ</returns>
        public CategoryType GetCategoryType(STAbstractType TypeToDet)
        {
            // Unwraps the type with GetBasicType, then decides the category from its upper-cased
            // name. BOOL, the bit-string types and the date types count as ctUINTType, and TIME
            // counts as ctINTType. For example, an alias Counter of DINT resolves to DINT and
            // gives ctINTType.
            if (TypeToDet != null)
            {
                STAbstractType retType = this.GetBasicType(TypeToDet);
                // retType can be null when an alias cannot be resolved; the category is then
                // unknown.
                if (retType == null)
                    return CategoryType.ctUnknownType;
                // ToUpper uses the current culture, so the match on these names depends on the
                // culture the process runs under.
                switch (retType.Nazwa.ToUpper())
                {
                    case "BOOL":
                        return CategoryType.ctUINTType;
                    case "BYTE":
                    case "WORD":
                    case "DWORD":
                    case "LWORD":
                        return CategoryType.ctUINTType;
                    case "SINT":
                    case "INT":
                    case "DINT":
                    case "LINT":
                    case "TIME": // 2012.04.24
                        return CategoryType.ctINTType;
                    case "REAL":
                    case "LREAL":
                        return CategoryType.ctREALType;
                    case "STRING":
                        return CategoryType.ctSTRINGType;
                    case "DATE":
                    case "DATE_AND_TIME":
                    case "TIME_OF_DAY":
                        return CategoryType.ctUINTType;
                    default:
                        // Names not listed above fall back to the type category. Struct, array,
                        // function-block and string categories map directly. Among built-ins, only
                        // FINT (treated as real) and SEMA (treated as unsigned) are known.
                        // Anything else, including enum types, ends as ctUnknownType.
                        switch (retType.TypeCat)
                        {
                            case STTypeCat.tcBuildInType:
                                if (retType.Nazwa.Equals("FINT", StringComparison.CurrentCultureIgnoreCase))
                                    return CategoryType.ctREALType;
                                else if (retType.Nazwa.Equals("SEMA", StringComparison.CurrentCultureIgnoreCase)) // 2012.09.11
                                    return CategoryType.ctUINTType;
                                break;
                            case STTypeCat.tcStructType:
                                return CategoryType.ctSTRUCTType;
                            case STTypeCat.tcArrayType:
                                return CategoryType.ctARRAYType;
                            case STTypeCat.tcFunctionBlock:
                                return CategoryType.ctFUNBLKType;
                            case STTypeCat.tcStringType:
                                return CategoryType.ctSTRINGType;
                        }
                        break;
                }
                return CategoryType.ctUnknownType;
            }
            else
            {
                return CategoryType.ctUnknownType;
            }
        }

        /// <summary>
        /// Wykonuje korektorę konfiguracji dodatkowych zmiennych.
        /// </summary>
        /// <param name="parg">Parametry procesu parsowania</param>
        /// <returns></returns>
        public bool MergeGlobalVariables(STParser.ParserArguments parg)
        {
            // Registers all quietly defined types first and then the parsed variables, each under
            // parg.CurrentPrefix. The first failure stops the merge and returns whatever
            // ReportError returns, so later items are not registered.
            if (parg.HasDefinedQuietTypes)
            {
                foreach (STAbstractType tAbsType in parg.OtherTypes)
                {
                    // Each type's own source line offset is passed so registration errors point at
                    // its declaration.
                    if (!this.RegisterMemberInNamespaceEx(parg.CurrentPrefix, tAbsType, parg.Errors, tAbsType.fSrcLineOffset))
                    {
                        return parg.Errors.ReportError(string.Format(Messages.Parser_E1D7, tAbsType.PNazwa));
                    }
                } // for
            } // if

            if (parg.HasDefinedVariables)
            {
                foreach (STVariable tRegIdent in parg.ParsedVars)
                {
                    // Variables are registered the same way; a failure reports message E1D8 at the
                    // variable's line.
                    if (!this.RegisterMemberInNamespaceEx(parg.CurrentPrefix, tRegIdent, parg.Errors, tRegIdent.fSrcLineOffset))
                    {
                        return parg.Errors.ReportError(tRegIdent.fSrcLineOffset,string.Format(Messages.Parser_E1D8, tRegIdent.PNazwa));
                    }
                }
            }
            return true;
        }



        /// <summary>
        /// Testuje typy zmiennych w celu stwierdzenia, czy typy są identyczne.
        /// </summary>
        /// <param name="vr1">Zmienna typu</param>
        /// <param name="vr2">Zmienna typu</param>
        /// <returns>True, jeżeli typy są takie same.</returns>
        public bool IsTwoTypesEqual(STVariable vr1, STVariable vr2)
        {
            // Either variable null, or an empty type name on either side, means not equal.
            if ((vr1 == null) || (vr2 == null))
                return false;

            if ((string.IsNullOrEmpty(vr1.VarTypeAsString)) || (string.IsNullOrEmpty(vr2.VarTypeAsString)))
                return false;


            // Fast path: matching type names (ignoring case) count as equal without resolving
            // VarType. For example, "dint" and "DINT" match here.
            if (vr1.VarTypeAsString.Equals(vr2.VarTypeAsString, StringComparison.CurrentCultureIgnoreCase))
                return true;

            // Only when the names differ are the resolved type objects compared structurally.
            return SubCompareTypes(vr1.VarType, vr2.VarType);
        }

        /// <summary>
        /// Structural type equality. Two references to the same object are always equal. Two string
        /// types are equal when both or neither carry the fixed-length flag, whatever their sizes.
        /// Otherwise the allocation size and TypeCat must match, and only built-in and array
        /// categories are compared further. Any other category is unequal unless it is the very
        /// same object.
        /// </summary>
        public bool SubCompareTypes(STAbstractType vr1_VarType, STAbstractType vr2_VarType)
        {
            if ((vr1_VarType == null) || (vr2_VarType == null))
                return false;
            // porównanie na podstawie wskaźników
            if (vr1_VarType == vr2_VarType)
                return true;
            if ((vr1_VarType.TypeCat == STTypeCat.tcStringType) &&
                     (vr2_VarType.TypeCat == STTypeCat.tcStringType))
            {
                return CPD_Objs.HasBitSet((vr1_VarType as STBIStringType).stFlags, STRFLAG_FIXED_LEN)
                    == CPD_Objs.HasBitSet((vr2_VarType as STBIStringType).stFlags, STRFLAG_FIXED_LEN);
            }
            if (vr1_VarType.fAllocSize != vr2_VarType.fAllocSize)
                return false;
            if (vr1_VarType.TypeCat != vr2_VarType.TypeCat)
                return false;
            switch (vr1_VarType.TypeCat)
            {
                case STTypeCat.tcBuildInType:
                    // Built-ins must agree on category, full name (ignoring case) and default
                    // initial value.
                    return (this.GetCategoryType(vr1_VarType) == this.GetCategoryType(vr2_VarType))
                        && (string.Compare(vr1_VarType.PNazwa, vr2_VarType.PNazwa, StringComparison.CurrentCultureIgnoreCase) == 0)
                        && (vr1_VarType.DefaultInitValue.Equals(vr2_VarType.DefaultInitValue));
                case STTypeCat.tcArrayType:
                    STArrayType tArray1 = vr1_VarType as STArrayType;
                    STArrayType tArray2 = vr2_VarType as STArrayType;

                    if ((tArray1 == null) || (tArray2 == null))
                        return false;

                    if (string.IsNullOrEmpty(tArray1.TypeOfAsString) || string.IsNullOrEmpty(tArray2.TypeOfAsString))
                        return false;
                    int iErrT1;
                    // Element types are resolved by name, limited to the listed categories. Any
                    // non-zero reason from the lookup makes the arrays unequal. Resolved aliases
                    // are compared as alias objects, not unwrapped first.
                    STAbstractType tElemT1 = QueryGlobalNameType(tArray1.TypeOfAsString, out iErrT1,
                        STTypeCat.tcAliasType, STTypeCat.tcArrayType, STTypeCat.tcBuildInType, STTypeCat.tcEnumType, STTypeCat.tcFunctionBlock, STTypeCat.tcStringType, STTypeCat.tcStructType) as STAbstractType;
                    if (iErrT1 != 0)
                        return false;
                    if (tElemT1 == null)
                        return false;
                    int iErrT2;
                    STAbstractType tElemT2 = QueryGlobalNameType(tArray2.TypeOfAsString, out iErrT2,
                        STTypeCat.tcAliasType, STTypeCat.tcArrayType, STTypeCat.tcBuildInType, STTypeCat.tcEnumType, STTypeCat.tcFunctionBlock, STTypeCat.tcStringType, STTypeCat.tcStructType) as STAbstractType;
                    if (iErrT2 != 0)
                        return false;
                    if (tElemT2 == null)
                        return false;

                    // Matching element types are required before the shapes are compared.
                    if (SubCompareTypes(tElemT1, tElemT2))
                    {
                        // Shapes must match exactly, not just in total size. For example,
                        // ARRAY[0..9] and ARRAY[1..10] both hold 10 elements, but their lower
                        // bounds differ, so they are unequal.
                        if (tArray1.GetTotalElements() != tArray2.GetTotalElements())
                            return false;
                        if (tArray1.Levels.Count != tArray2.Levels.Count)
                            return false;
                        for (int cntr = 0; cntr < tArray1.Levels.Count; cntr++)
                        {
                            STArrayLevel lvl1 = tArray1.Levels[cntr];
                            STArrayLevel lvl2 = tArray2.Levels[cntr];
                            if (lvl1.LevelNo != lvl2.LevelNo)
                                return false;
                            if (lvl1.LowBoundAsInt != lvl2.LowBoundAsInt)
                                return false;
                            if (lvl1.UprBoundAsInt != lvl2.UprBoundAsInt)
                                return false;
                        } // for
                        
                        return true;
                    }
                    break;
            } // switch

            return false;
        }

        /// <summary>
        /// Pobiera listę globalnych zmiennych
        /// </summary>
        /// <returns></returns>
        public List<STVariable> GetGlobalVarList()
        {
            // Collects global variables one level deep. Each root namespace is asked for its
            // members of category tcPackageVariable, and each root entry that is itself a variable
            // is checked directly. A variable counts only when it has the global bit.
            List<STVariable> szuk = new List<STVariable>();
            foreach (STIdentifier id in this.fIdentsList)
            {
                if (id is STNamespace)
                {
                    List<STIdentifier> xs = (id as STNamespace).QueryMemberType(STTypeCat.tcPackageVariable);
                    foreach (STIdentifier ids in xs)
                    {
                        STVariable tv = ids as STVariable;
                        if ((tv != null) &&
                            CPD_Objs.HasBitSet(tv.VarVisibility, VARVISIB_GLOBAL))
                        {
                            szuk.Add(tv);
                        }
                    }
                } // if
                else
                {
                    // Non-namespace root entries, packages included, are kept only if they are
                    // variables themselves.
                    STVariable tvg = id as STVariable;
                    if ((tvg != null) &&
                        CPD_Objs.HasBitSet(tvg.VarVisibility, VARVISIB_GLOBAL))
                    {
                        szuk.Add(tvg);
                    }
                }
            }
            return szuk;
        }

        /// <summary>
        /// Same walk as GetGlobalVarList, except that GENFLAG_ALLIVARS set in Flags drops the
        /// global-bit filter. Flags 0 gives the same list as GetGlobalVarList; with that bit set,
        /// every package variable and every root variable is returned.
        /// </summary>
        public List<STVariable> GetGlobalVarListEx(int Flags)
        {
            List<STVariable> szuk = new List<STVariable>();
            foreach (STIdentifier id in this.fIdentsList)
            {
                if (id is STNamespace)
                {
                    List<STIdentifier> xs = (id as STNamespace).QueryMemberType(STTypeCat.tcPackageVariable);
                    foreach (STIdentifier ids in xs)
                    {
                        STVariable tv = ids as STVariable;
                        if ( tv != null)
                            if (CPD_Objs.HasBitSet(Flags, GENFLAG_ALLIVARS) ||
                                CPD_Objs.HasBitSet(tv.VarVisibility, VARVISIB_GLOBAL))
                            {
                                szuk.Add(tv);
                        }
                    }
                } // if
                else
                {
                    STVariable tvg = id as STVariable;
                    if ( tvg != null )
                        if (CPD_Objs.HasBitSet(Flags, GENFLAG_ALLIVARS) ||
                            CPD_Objs.HasBitSet(tvg.VarVisibility, VARVISIB_GLOBAL))
                        {
                            szuk.Add(tvg);
                        }
                }
            }
            return szuk;
        }



        /// <summary>
        /// Replaces a root library of the same name in place, keeping its position in the list. The
        /// name match uses the current culture ignoring case. A same-named root entry that is not a
        /// library blocks the call and returns false. If no entry has the name, the library is
        /// appended through RegisterMember.
        /// </summary>
        public bool AddOrReplaceLib(STLibrary nw_pkg)
        {
            for (int lscntr = 0; lscntr < fIdentsList.Count; lscntr++)
            {
                STIdentifier m = fIdentsList[lscntr];
                if (m.Nazwa.Equals(nw_pkg.Nazwa, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (m is STLibrary)
                    {
                        fIdentsList[lscntr] = nw_pkg;
                        // The replacement becomes a root entry, like anything added through
                        // RegisterMember.
                        nw_pkg.ParentObject = null;
                        return true;
                    }
                    else
                        return false;
                }
            } // for

            // jeżeli doszliśmy do tego miejsca, to nie znaleziliśmy elementu na liście
            return (this.RegisterMember(nw_pkg));
        }
#endregion
#region Wyszukiwarki definicji obiektów
        /// <summary>
        /// Each root entry flattens its own subtree into lout, filtered by runtime type, and the
        /// results are then narrowed by a downcast. The arrays, structs, function blocks and
        /// programs queries below follow the same pattern.
        /// </summary>
        public List<STVariable> GetTreeVars()
        {
            List<STIdentifier> lout = new List<STIdentifier>();
            if (fIdentsList != null)
                foreach (STIdentifier ci in fIdentsList)
                    ci.TreeSearchToLinearList(lout, typeof(STVariable));
            List<STVariable> varsout = new List<STVariable>();
            foreach (STIdentifier tv in lout)
            {
                STVariable vrs = tv as STVariable;
                if (vrs != null)
                    varsout.Add(vrs);
            }
            return varsout;
        }

        /// <summary>
        /// Same tree walk, collecting STArrayType objects.
        /// </summary>
        public List<STArrayType> GetTreeArrays()
        {
            List<STIdentifier> lout = new List<STIdentifier>();
            if (fIdentsList != null)
                foreach (STIdentifier ci in fIdentsList)
                    ci.TreeSearchToLinearList(lout, typeof(STArrayType));
            List<STArrayType> varsout = new List<STArrayType>();
            foreach (STIdentifier tv in lout)
            {
                STArrayType varrs = tv as STArrayType;
                if (varrs != null)
                    varsout.Add(varrs);
            }
            return varsout;
        }

        /// <summary>
        /// Same tree walk, collecting STStructType objects.
        /// </summary>
        public List<STStructType> GetTreeStructs()
        {
            List<STIdentifier> lout = new List<STIdentifier>();
            if (fIdentsList != null)
                foreach (STIdentifier ci in fIdentsList)
                    ci.TreeSearchToLinearList(lout, typeof(STStructType));
            List<STStructType> varsout = new List<STStructType>();
            foreach (STIdentifier tv in lout)
            {
                STStructType varrs = tv as STStructType;
                if (varrs != null)
                    varsout.Add(varrs);
            }
            return varsout;
        }

        /// <summary>
        /// User functions are selected by category, not runtime type, through
        /// GetTreeCustomFunctions.
        /// </summary>
        public List<STFunction> GetTreeUserFunctions()
        {
            return this.GetTreeCustomFunctions(STTypeCat.tcUserFunction);
        }

        /// <summary>
        /// Looks only at root-level entries; function-name groups nested inside namespaces are not
        /// collected.
        /// </summary>
        public List<STFunNames> GetTreeFunctionContainer()
        {
            List<STFunNames> fnsout = new List<STFunNames>();
            if (fIdentsList != null)
            {
                foreach (STIdentifier ci in fIdentsList)
                {
                    STFunNames fns = ci as STFunNames;
                    if (fns != null)
                        fnsout.Add(fns);
                }
            }
            return fnsout;
        }

        [global::System.Obsolete]
        public List<STFunction> GetAllFunctions()
        {
            // Collects four runtime types across the tree and casts each one straight to
            // STFunction.
            List<STIdentifier> lout = new List<STIdentifier>();
            if (fIdentsList != null)
                foreach (STIdentifier ci in fIdentsList)
                    ci.TreeSearchToLinearList(lout, typeof(STFunction), typeof(STBuildInFunc), typeof(STVMSysProc), typeof(STInlineFunc));
            List<STFunction> varsout = new List<STFunction>(lout.Count);
            foreach (STIdentifier tv in lout)
            {
                varsout.Add((STFunction)tv);
            }
            return varsout;
        }

        /// <summary>
        /// Selects by TypeCat through TreeQueryOfTypeCat rather than by runtime type; matches that
        /// are not STFunction objects are dropped.
        /// </summary>
        public List<STFunction> GetTreeCustomFunctions(params STTypeCat[] functype)
        {
            List<STIdentifier> lout = new List<STIdentifier>();
            List<STFunction> varsout = new List<STFunction>();
            if (fIdentsList != null)
            {
                lout.Clear();
                foreach (STIdentifier ci in this.fIdentsList)
                    ci.TreeQueryOfTypeCat(lout, functype);
                
                foreach (STIdentifier tv in lout)
                {
                    STFunction varrs = tv as STFunction;
                    if (varrs != null)
                        varsout.Add(varrs);
                }
            }
            return varsout;
        }

        /// <summary>
        /// A dotted name is resolved once through QueryGlobalNameType with functype as the category
        /// filter. If the result is a function-name group, all of its STFunction members are
        /// returned, for example every overload of "NS.Max". An undotted name is searched for by
        /// name and category through every root subtree.
        /// </summary>
        public List<STFunction> GetTreeCustomFunctionsWithName(string name, params STTypeCat[] functype)
        {
            List<STFunction> lfout = new List<STFunction>();
            int clfault = name.IndexOf('.');
            // jeżeli jest kropka, operujemy tylko na tym obiekcie
            if (clfault != -1)
            {
                int retval;
                STIdentifier rtype0 = this.QueryGlobalNameType(name, out retval, functype);
                if (rtype0 != null)
                {
                    STFunNames temp0 = rtype0 as STFunNames;
                    if (temp0 != null)
                    {
                        foreach (STIdentifier tlf0 in temp0.Members)
                        {
                            STFunction tlf1 = tlf0 as STFunction;
                            if (tlf1 != null)
                                lfout.Add(tlf1);
                        }
                    }
                }
            }
            else
            {
                List<STIdentifier> lout = new List<STIdentifier>();
                if (fIdentsList != null)
                {
                    lout.Clear();
                    foreach (STIdentifier ci in this.fIdentsList)
                        ci.TreeQueryOfTypeCatWithName(name, lout, functype);

                    foreach (STIdentifier tv in lout)
                    {
                        STFunction varrs = tv as STFunction;
                        if (varrs != null)
                            lfout.Add(varrs);
                    }
                }
            }
            return lfout;
        }

        /// <summary>
        /// Objects of the runtime type whose TypeCat is not tcFunctionBlock are left out.
        /// </summary>
        public List<STFunctionBlock> GetTreeFunBlocks()
        {
            List<STIdentifier> lout = new List<STIdentifier>();
            if (fIdentsList != null)
                foreach (STIdentifier ci in fIdentsList)
                    ci.TreeSearchToLinearList(lout, typeof(STFunctionBlock));
            
            List<STFunctionBlock> varsout = new List<STFunctionBlock>();
            foreach (STIdentifier tv in lout)
            {
                STFunctionBlock varrs = tv as STFunctionBlock;
                if ((varrs != null) && (varrs.TypeCat == STTypeCat.tcFunctionBlock))
                    varsout.Add(varrs);
            }
            return varsout;
        }

        /// <summary>
        /// As with function blocks, a matching runtime type also needs the tcProgram category to be
        /// kept.
        /// </summary>
        public List<STProgram> GetTreePrograms()
        {
            List<STIdentifier> lout = new List<STIdentifier>();
            if (fIdentsList != null)
                foreach (STIdentifier ci in fIdentsList)
                    ci.TreeSearchToLinearList(lout, typeof(STProgram));

            List<STProgram> varsout = new List<STProgram>();
            foreach (STIdentifier tv in lout)
            {
                if ((tv is STProgram) && (tv.TypeCat == STTypeCat.tcProgram))
                    varsout.Add((STProgram)tv);
            }
            return varsout;
        }

        /// <summary>
        /// Metoda ta używa STFunNames.
        /// </summary>
        /// <param name="FunWy">Funkcja zgodna z parametrami</param>
        /// <param name="FuncName">nazwa funkcji</param>
        /// <param name="ErrorCode">Numer błędu</param>
        /// <param name="RetType">Typ zwracany, lub null w przypadku funkcji void</param>
        /// <param name="reqArgs">Argumenty</param>
        /// <returns></returns>
        public bool MatchFunction(out STFunction FunWy, string FuncName, out int ErrorCode, STAbstractType RetType, params STAbstractType[] reqArgs)
        {
            // Same as MatchFunctionEx, with the candidate list discarded.
            List<STFunction> tFI;
            return this.MatchFunctionEx(out FunWy, FuncName, out ErrorCode, RetType, out tFI, reqArgs);
        }

        /// <summary>
        /// Flag for GetGlobalVarListEx that makes it return all package variables, not only global
        /// ones.
        /// </summary>
        private const int GENFLAG_ALLIVARS = 0x00000001;

        /// <summary>
        /// Chooses one overload by name, return type and argument types. ErrorCode 1 means no
        /// function has the name, 2 means none fits, and 3 means more than one fits. FuncImpl
        /// returns the candidates that were left after name filtering, not only the chosen one.
        /// </summary>
        public bool MatchFunctionEx(out STFunction FunWy, string FuncName, out int ErrorCode, STAbstractType RetType, out List<STFunction> FuncImpl, params STAbstractType[] reqArgs)
        {
            FunWy = null;
            ErrorCode = 0;
            // Candidates come from built-in, user and inline function categories.
            FuncImpl = this.GetTreeCustomFunctionsWithName(FuncName, STTypeCat.tcBuildInFunction, STTypeCat.tcUserFunction, STTypeCat.tcInlineFunction);
            
            // An undotted name is compared with each candidate's short name, a dotted one with its
            // full name. The removal loop advances the index only when it keeps an item, so no
            // candidate is skipped.
            if( FuncName.IndexOf('.') == -1 )
            {
                // usuwamy z listy funkcje o innej nazwie
                for (int lscntr = 0; lscntr < FuncImpl.Count; )
                {
                    if (!FuncImpl[lscntr].Nazwa.Equals(FuncName, StringComparison.CurrentCultureIgnoreCase))
                        FuncImpl.RemoveAt(lscntr);
                    else
                        lscntr++;
                }
            }
            else
            {
                // usuwamy z listy funkcje o innej pełnej nazwie (name).(memberval)
                for (int lscntr = 0; lscntr < FuncImpl.Count; )
                {
                    if (!FuncImpl[lscntr].PNazwa.Equals(FuncName, StringComparison.CurrentCultureIgnoreCase))
                        FuncImpl.RemoveAt(lscntr);
                    else
                        lscntr++;
                }
            }

            if (FuncImpl.Count == 0)
            {
                ErrorCode = 1;
                return false;
            }
            for (int iFun = 0; iFun < FuncImpl.Count; iFun++)
            {
                STFunction ctlf = FuncImpl[iFun];


                // A null RetType accepts any return type; otherwise return type names are compared
                // ignoring case.
                if ((RetType == null) ||
                    ctlf.ReturnType.Nazwa.Equals(RetType.Nazwa, StringComparison.InvariantCultureIgnoreCase))
                {
                    int iFunCounter = 0;
                    int iReqCounter = 0;
                    bool bFilterState = true;
                    // A parameterless function called with no arguments matches immediately. A
                    // second such candidate triggers ambiguity code 3.
                    if ((ctlf.GetParametersCount() == 0) && (reqArgs.Length == 0))
                    {
                        if (FunWy == null)
                        {
                            FunWy = ctlf;
                            continue;
                        }
                        else
                        {
                            ErrorCode = 3;
                            return false;
                        }
                    }
                    // Variadic candidates compare pairs until both the parameter list and the
                    // argument list run out, repeating the last parameter type or the last
                    // argument as needed. For example, with parameters (INT, REAL) and arguments
                    // (INT, REAL, REAL), the third argument is checked against REAL again. No
                    // arguments at all makes the candidate fail.
                    if (ctlf.MulitArg)
                    {
                        while (((iFunCounter < ctlf.GetParametersCount()) || (iReqCounter < reqArgs.Length)) && (bFilterState != false))
                        {
                            //usage of the last arg only
                            STAbstractType ltp2, ltp1;
                            if (iFunCounter < ctlf.GetParametersCount())
                            ltp1 = ctlf.GetParameter(iFunCounter).VarType;
                            else
                                ltp1 = ctlf.GetParameter(ctlf.GetParametersCount()-1).VarType;

                            if (iReqCounter < reqArgs.Length)
                                ltp2 = reqArgs[iReqCounter];
                            else if (reqArgs.Length > 0)
                                ltp2 = reqArgs[reqArgs.Length - 1];
                            else
                            {
                                bFilterState = false;
                                ltp2 = null;
                            }

                            if (bFilterState)
                            {
                                // Types are matched by full type name ignoring case, not by object
                                // identity. A single mismatch ends the loop with the candidate
                                // rejected.
                                bFilterState = ltp1.PNazwa.Equals(ltp2.PNazwa, StringComparison.CurrentCultureIgnoreCase);
                                iFunCounter++;
                                iReqCounter++;
                            }
                        } // while
                    } // if
                    else if (ctlf.GetParametersCount() == reqArgs.Length)
                    {
                        while ((iFunCounter < ctlf.GetParametersCount()) && (iReqCounter < reqArgs.Length)
                            && (bFilterState != false))
                        {
                            STAbstractType ltp1, ltp2;

                            if (iFunCounter < ctlf.GetParametersCount())
                                ltp1 = ctlf.GetParameter(iFunCounter).VarType;
                            else
                                ltp1 = ctlf.GetParameter(ctlf.GetParametersCount() - 1).VarType;

                            if (iReqCounter < reqArgs.Length)
                                ltp2 = reqArgs[iReqCounter];
                            else
                                ltp2 = reqArgs[reqArgs.Length - 1];
                            // przy niezgodności typów bFilterState i tak przestaje
                            // mieć znaczenie
                            if (ltp2 != null)
                            {
                                // porównywać nazwy nie jest bezpiecznie, ale będzie działało
                                bFilterState = ltp1.PNazwa.Equals(ltp2.PNazwa,
                                    StringComparison.CurrentCultureIgnoreCase);
                            }
                            iFunCounter++;
                            iReqCounter++;
                        } // while
                    } // if
                    else
                    {
                        // A count mismatch rejects the candidate without comparing types.
                        bFilterState = false;
                    } // else
                    // A second full match returns ambiguity code 3 at once, even though FunWy
                    // already holds the first match.
                    if (bFilterState)
                    {
                        if (FunWy == null)
                            FunWy = ctlf;
                        else
                        {
                            ErrorCode = 3;
                            return false;
                        }
                    }



                }

            }
            // A single surviving match means success; otherwise code 2 reports that named
            // candidates existed but none fitted.
            if (FunWy != null)
                return true;
            else if (FunWy != null)
                return true;
            else
                ErrorCode = 2;
            return false;

        }
        /// <summary>
        /// Dziedziczenie członków na podstawie top-level obiektu
        /// </summary>
        /// <param name="TypeClass">Element klasy bazowej</param>
        /// <param name="instance">Element, na który przekazywane są dane zmiennej</param>
        /// <param name="Errors">Lista błędów</param>
        /// <param name="LineCode">Zawiera pozycję w kodzie źródłowym</param>
        public bool InheritMembersForInstance(STIdentifier TypeClass, STIdentifier instance, LocationList Errors, int LineCode)
        {
            // Same as InheritMembersForInstanceEx with location mode 0, so memory locations are
            // not copied.
            return InheritMembersForInstanceEx(TypeClass, instance, Errors, LineCode, 0);
        }

        /// <summary>
        /// Copies the template's variable members into the instance, recursing into each member's
        /// type. CopyLocMode 0 copies no memory location, 1 shares the template's fMemLocale
        /// object, and 2 makes a new STVarLocale with the same field values. Any other mode reports
        /// warning W054 and then acts like 0. A null template or member list ends the call with
        /// success.
        /// </summary>
        public bool InheritMembersForInstanceEx(STIdentifier TypeClass, STIdentifier instance, LocationList Errors, int LineCode, int CopyLocMode)
        {
            // początek kodu klonującego model
            // sprawdzamy argumenty - jeżeli nie mają członków, kończymy wykonanie
            if (TypeClass == null)
                return true;
            if (TypeClass.Members == null)
                return true;

            foreach (STIdentifier grp in TypeClass.Members)
            {
                STVariable regvar = grp as STVariable;
                // Members are matched by name. Template members that are not variables, and
                // instance members of that name that are not variables, are skipped.
                STIdentifier fndvar = instance.QueryMemberName(grp.Nazwa);
                STVariable fndvrr = fndvar as STVariable;
                if ((fndvar == null) && (regvar != null))
                {
                    // A missing member is cloned. The source position and comment come from the
                    // instance, everything else from the template variable.
                    fndvrr = new STVariable();
                    fndvrr.Nazwa = regvar.Nazwa;
                    fndvrr.fAllocSize = regvar.fAllocSize;
                    fndvrr.fAllocated = regvar.fAllocated;
                    fndvrr.fBodyCode = regvar.fBodyCode;
                    fndvrr.fInitCode = regvar.fInitCode;
                    fndvrr.fInitTokens = regvar.fInitTokens;
                    fndvrr.fSourceCodeInfo = instance.fSourceCodeInfo;
                    fndvrr.fSrcLineOffset = instance.fSrcLineOffset;
                    fndvrr.UserComment = instance.UserComment;
                    fndvrr.OrderNumber = regvar.OrderNumber;
                    fndvrr.ConstValue = regvar.ConstValue;
                    fndvrr.VarLocDesc = regvar.VarLocDesc;
                    fndvrr.VarType = regvar.VarType;
                    fndvrr.VarTypeAsString = regvar.VarTypeAsString;
                    fndvrr.VarVisibility = regvar.VarVisibility;
                    switch (CopyLocMode)
                    {
                        case 1:
                            fndvrr.fMemLocale = regvar.fMemLocale;      // 2012.07.27 - poprzednio klony dziedziczyły dyrektywy alokacji
                            // adresowania zmiennej po wzorcu; używane do transferu pomiędzy programami a blokami
                            break;
                        case 2: 
                            if (regvar.fMemLocale != null)  // 2013.02.26
                            {
                                fndvrr.fMemLocale = new STVarLocale();
                                fndvrr.fMemLocale.CodeDeclare = regvar.fMemLocale.CodeDeclare;
                                fndvrr.fMemLocale.DeclaredBaseSize = regvar.fMemLocale.DeclaredBaseSize;
                                fndvrr.fMemLocale.MemKind = regvar.fMemLocale.MemKind;
                                fndvrr.fMemLocale.OffsetBasedOnThisVar = regvar.fMemLocale.OffsetBasedOnThisVar;
                                fndvrr.fMemLocale.OffsetRelTo = regvar.fMemLocale.OffsetRelTo;
                                fndvrr.fMemLocale.OffsetVaue = regvar.fMemLocale.OffsetVaue;
                            }
                            break;
                        case 0:
                            break;
                        default:
                            Errors.ReportWarning(LineCode, Messages.Parser_W054);
                            break;
                    }
                    // If the clone cannot be registered in the instance, the whole inheritance
                    // fails without a further report.
                    if (!instance.RegisterMemberEx(fndvrr, Errors, LineCode))
                        return false;

                    // For a user-function group type, the clone inherits from the group's first
                    // member. Otherwise it inherits from its own type. For example, an instance of
                    // struct S with field a of struct T gets a, and a then gets T's fields.
                    STFunNames fnx = fndvrr.VarType as STFunNames;
                    if ((fnx != null) && (fnx.TypeCat == STTypeCat.tcUserFunction))
                    {
                        if (InheritMembersForInstanceEx(fnx.GetMember(0), fndvrr, Errors, LineCode, CopyLocMode))
                            continue;
                        else
                            return Errors.ReportError(LineCode, string.Format(Messages.Parser_E1D9, fndvrr.PNazwa, fndvrr.VarType.PNazwa));
                    }
                    else
                    {
                        if (InheritMembersForInstanceEx(fndvrr.VarType, fndvrr, Errors, LineCode, CopyLocMode))
                            continue;
                        else
                            return Errors.ReportError(LineCode, string.Format(Messages.Parser_E1D9, fndvrr.PNazwa, fndvrr.VarType.PNazwa));
                    }
                }
                else if ((fndvrr != null) && (regvar != null))
                {
                    // An existing member must agree with the template on name, size, constant
                    // value, type object, type name and visibility. Any difference returns false
                    // without reporting an error.
                    if (!fndvrr.Nazwa.Equals(regvar.Nazwa, StringComparison.CurrentCultureIgnoreCase))
                        return false;
                    if (fndvrr.fAllocSize != regvar.fAllocSize)
                        return false;
                    // The allocation flag is always taken from the template, even for members that
                    // already existed.
                    fndvrr.fAllocated = regvar.fAllocated;
                    // When both constant values are null the check passes; otherwise the two must
                    // be equal under ordinal comparison.
                    if ((fndvrr.ConstValue != null) || (regvar.ConstValue != null)) // 2013.02.25
                        if (!string.Equals(fndvrr.ConstValue, regvar.ConstValue, StringComparison.Ordinal))
                            return false;
                    if (fndvrr.VarType != regvar.VarType)
                        return false;
                    if (!fndvrr.VarTypeAsString.Equals(regvar.VarTypeAsString, StringComparison.Ordinal))
                        return false;
                    if (fndvrr.VarVisibility != regvar.VarVisibility)
                        return false;
                    // Nested members of an existing variable are reconciled the same way. A
                    // failure there reports error E1DA at LineCode.
                    if (!InheritMembersForInstanceEx(fndvrr.VarType, fndvrr, Errors, LineCode, CopyLocMode))
                        return Errors.ReportError(LineCode, string.Format(Messages.Parser_E1DA, fndvrr.PNazwa, fndvrr.VarType.PNazwa));
                }
            }
            return true;
            // koniec kodu klonującego model
        }
        #endregion


        /// <summary>
        /// Finds tasks by category through every root subtree and keeps those that are STTask
        /// objects.
        /// </summary>
        public List<STTask> GetTreeTasks()
        {
            List<STIdentifier> lout = new List<STIdentifier>();
            if (fIdentsList != null)
                foreach (STIdentifier ci in fIdentsList)
                    ci.TreeQueryOfTypeCat(lout, STTypeCat.tcTask);

            List<STTask> varsout = new List<STTask>();
            foreach (STIdentifier tv in lout)
            {
                if (tv is STTask)
                    varsout.Add((STTask)tv);
            }
            return varsout;
        }

        /// <summary>
        /// Programs and function-name groups are collected along with the data types, but only
        /// objects that are STAbstractType end up in the result.
        /// </summary>
        public List<STAbstractType> GetTreeTypes()
        {
            List<STIdentifier> lout = new List<STIdentifier>();
            if (fIdentsList != null)
                foreach (STIdentifier ci in fIdentsList)
                    ci.TreeSearchToLinearList(lout, typeof(STProgram), 
                        typeof(STFunNames), typeof(STFunctionBlock), typeof(STBuildInType), typeof(STAliasType), 
                        typeof(STArrayType), typeof(STStructType));

            List<STAbstractType> varsout = new List<STAbstractType>();
            foreach (STIdentifier tv in lout)
            {
                if (tv is STAbstractType)
                    varsout.Add((STAbstractType)tv);
            }
            return varsout;
        }

        /// <summary>
        /// Like GetTreeTypes, but programs and function-name groups are not requested.
        /// </summary>
        public List<STAbstractType> GetTreeCustomTypes()
        {
            List<STIdentifier> lout = new List<STIdentifier>();
            if (fIdentsList != null)
                foreach (STIdentifier ci in fIdentsList)
                    ci.TreeSearchToLinearList(lout, typeof(STFunctionBlock), typeof(STBuildInType), typeof(STAliasType),
                        typeof(STArrayType), typeof(STStructType));

            List<STAbstractType> varsout = new List<STAbstractType>();
            foreach (STIdentifier tv in lout)
            {
                if (tv is STAbstractType)
                    varsout.Add((STAbstractType)tv);
            }
            return varsout;
        }

        /// <summary>
        /// Flattens every root subtree, unfiltered, into one list.
        /// </summary>
        public List<STIdentifier> GetTreeIdentsAsList()
        {
            List<STIdentifier> lout = new List<STIdentifier>();
            if (fIdentsList != null)
                foreach (STIdentifier m in fIdentsList)
                    m.TreeToLinearList(lout);
            return lout;
        }

        /// <summary>
        /// Collects built-in functions and system procedures, then keeps those whose BuildInVMCode
        /// matches ReqCode according to STUtils.CompareVMCode. The choice is made on TypeCat, so
        /// objects of those types that carry other categories are ignored.
        /// </summary>
        public List<STFunction> GetVMFunctionByCode(string ReqCode)
        {
            List<STIdentifier> gout = new List<STIdentifier>();
            if (this.fIdentsList != null)
                foreach (STIdentifier m in this.fIdentsList)
                    m.TreeSearchToLinearList(gout, typeof(STBuildInFunc), typeof(STVMSysProc));

            List<STFunction> lout = new List<STFunction>();
            foreach (STIdentifier m in gout)
            {
                switch (m.TypeCat)
                {
                    case STTypeCat.tcBuildInFunction:
                        STBuildInFunc z = m as STBuildInFunc;
                        if (STUtils.CompareVMCode(z.BuildInVMCode, ReqCode))
                            lout.Add(z);
                        break;
                    case STTypeCat.tcSysProc:
                        STVMSysProc s = m as STVMSysProc;
                        if (STUtils.CompareVMCode(s.BuildInVMCode, ReqCode))
                            lout.Add(s);
                        break;
                } // switch
            }
            return lout;
        }

        /// <summary>
        /// Picks the first match in tree order; FunctionOut is null and the result false when none
        /// matches.
        /// </summary>
        public bool SelectAnyVMFunctionByCode(string InstrCode, out STIdentifier FunctionOut)
        {
            List<STFunction> lout = this.GetVMFunctionByCode(InstrCode);
            if (lout.Count > 0)
                FunctionOut = lout[0];
            else
                FunctionOut = null;

            return ( FunctionOut != null);
        }

        /// <summary>
        /// Status 1 means an undotted name returned as it is, and 2 means more than two segments,
        /// giving null. For a two-segment name, status 0 returns the short name when no other root
        /// entry has a member of that name. Status 3 returns the full name because the short one
        /// would be ambiguous. For example, "$DEFAULT.INT" gives "INT" with status 0 unless another
        /// root entry also holds INT.
        /// </summary>
        public string ShortestUniqueTypeName(STIdentifier id, out int Status)
        {
            string[] tDecl = id.PNazwa.Split(new char[] { '.' });
            if (tDecl.Length > 2)
            {   // wyliczenie nie może zawierać więcej niż jednego zagłębienia
                Status = 2;
                return null;
            }
            else if (tDecl.Length == 1)
            {   // nazwa typu nie została rozszerzona
                Status = 1;
                return tDecl[0];
            }
            else
            {
                if (fIdentsList != null)
                {
                    // porównanie identyfikatorów globalnych, czy nie ma kolidujących
                    foreach (STIdentifier id0 in fIdentsList)
                    {
                        // The entry's own namespace is skipped using a case-sensitive ordinal
                        // comparison.
                        if (!id0.Nazwa.Equals(tDecl[0]))      // wylączyć wyszukiwanie wewnątrz piżamy
                        {
                            STIdentifier id1 = id0.QueryMemberName(tDecl[1]);
                            if (id1 != null)
                            {
                                Status = 3; // g<ównym namespace'ie znajduje się identyfikator zgodny z pierwszym RHS wyrażenia
                                return id.PNazwa;
                            }
                        }
                    }
                    Status = 0;
                    return tDecl[1];
                }
                else
                {
                    Status = 4;
                    return null;
                }
            }
        }

        /// <summary>
        /// Znajduje bardziej pojemny typ ze zbioru dwu wskazanych typów. Jeżeli oba typy 
        /// są sobie równe, nie występuje konwersja; w skład domyślnego zbioru danych 
        /// wchodzą następujące typy: INT -> DINT -> REAL -> LREAL dla typów ze znakiem
        /// oraz BYTE -> WORD -> DWORD -> LWORD, jeżeli liczby nie mają wsparcia dla
        /// znaku.
        /// </summary>
        /// <param name="typ1">Typ zmiennej/stałej 1</param>
        /// <param name="typ2">Typ zmiennej/stałej 2</param>
        /// <param name="LinePos">Pozycja w programie w celu raportowania błędów</param>
        /// <param name="_Messages">Dziennik błędów</param>
        /// <returns>Pojemniejszy typ zmiennych</returns>
        public STAbstractType SelectLargerNumType(STAbstractType typ1, STAbstractType typ2, int LinePos, LocationList _Messages)
        {
            // Picks the type that can hold both values. The same object is returned as it is.
            // Within one category, the larger allocation size wins, and typ2 wins a tie. Two
            // unsigned types of equal size prefer $DEFAULT.BYTE when typ1 is that type. Across
            // categories, a real type always wins. Otherwise the larger type is kept, and a larger
            // signed type is first widened and then passed through SelectSignedNumType.
            if (typ1 == typ2)
                return typ1;

            CategoryType resTyp1 = this.GetCategoryType(typ1);
            CategoryType resTyp2 = this.GetCategoryType(typ2);
            if (resTyp1 == resTyp2)
            {
                // U mnie jest potencjalna możliwość spalenia PLC; w przypadku, kiedy jedna ze zmiennych
                // ma określony rozmiar xxxRAM i temu podobnych, ostatecznie wybieramy większą
                if ((resTyp1 == CategoryType.ctUINTType) && (typ1.fAllocSize == typ2.fAllocSize))
                {
                    if (typ1.PNazwa.Equals("$DEFAULT.BYTE", StringComparison.CurrentCultureIgnoreCase))
                        return typ1;
                    return typ2;
                }
                return (typ1.fAllocSize > typ2.fAllocSize) ? typ1 : typ2;
            }

            // jedna z nich jest typu rzeczywistego, ergo:
            if (resTyp1 == CategoryType.ctREALType)
                return typ1;
            if (resTyp2 == CategoryType.ctREALType)
                return typ2;

            // For example, a signed DINT against a smaller unsigned WORD is widened to LINT, and
            // the signed step leaves LINT unchanged because it has no entry for it.
            if (typ1.fAllocSize > typ2.fAllocSize)
            {
                // mają różne wielkości lub są różnych typów; konwersja do typu mniejszego
                // nie oferuje nic dobrego
                if (resTyp1 == CategoryType.ctUINTType)
                    return typ1;
                else    // resTyp1 == CategoryType.ctINTType
                    return (this.SelectSignedNumType(this.SelectExtendedNumType(typ1, LinePos, _Messages), LinePos, _Messages));
            }

            if (typ2.fAllocSize > typ1.fAllocSize)
            {

                if (resTyp2 == CategoryType.ctUINTType)
                    return typ2;
                else    // resTyp2 == CategoryType.ctINTType
                    return (this.SelectSignedNumType(this.SelectExtendedNumType(typ2, LinePos, _Messages), LinePos, _Messages));
            }

            // Equal sizes in different categories (for example INT against WORD) raise hint H004,
            // and the operand that is not unsigned is widened one step, so INT becomes DINT.
            _Messages.ReportHint(LinePos, Messages.Parser_H004);
            if (resTyp1 == CategoryType.ctUINTType)
                return this.SelectExtendedNumType(typ2, LinePos, _Messages);
            else
                return this.SelectExtendedNumType(typ1, LinePos, _Messages);
            
        }

        /// <summary>
        /// Selects larger type, for example BOOL-to-BYTE, SINT-to-INT, etc.
        /// Expects integer argument as typ1
        /// </summary>
        /// <param name="typ1"></param>
        /// <param name="LinePos"></param>
        /// <param name="_Messages"></param>
        /// <returns></returns>
        private STAbstractType SelectExtendedNumType(STAbstractType typ1, int LinePos, LocationList _Messages)
        {
            // Moves a default-namespace type one step up, for example $DEFAULT.INT to
            // $DEFAULT.DINT or $DEFAULT.REAL to $DEFAULT.LREAL. Names not in the table come back
            // unchanged and silently.
            string s;
            // The full name is upper-cased before the match, so the case used in PNazwa does not
            // matter.
            switch (typ1.PNazwa.ToUpper(System.Globalization.CultureInfo.CurrentCulture))
            {
                case "$DEFAULT.BOOL":
                    s = "$DEFAULT.BYTE";
                    break;
                case "$DEFAULT.SINT":
                    s = "$DEFAULT.INT";
                    break;
                case "$DEFAULT.BYTE":
                    s = "$DEFAULT.WORD";
                    break;
                case "$DEFAULT.INT":
                    s = "$DEFAULT.DINT";
                    break;
                case "$DEFAULT.WORD":
                    s = "$DEFAULT.DWORD";
                    break;
                case "$DEFAULT.DINT":
                    s = "$DEFAULT.LINT";
                    break;
                case "$DEFAUTL.DWORD":
                    s = "$DEFAULT.LWORD";
                    break;
                case "$DEFAULT.REAL":
                    s = "$DEFAULT.LREAL";
                    break;
                case "$DEFAULT.LINT":
                case "$DEFAULT.LWORD":
                    // no more extending to greater type
                    int iErrno;
                    // LINT and LWORD are already the widest, so warning W055 is reported with the
                    // shortest unique name and the type is returned unchanged.
                    _Messages.ReportWarning(LinePos, String.Format(Messages.Parser_W055, this.ShortestUniqueTypeName(typ1, out iErrno)));
                    return typ1;
                default:
                    return typ1;
            }
            int iErrval;
            // The target must exist as a built-in type. If it does not, warning W056 is reported
            // and the original type is kept.
            STAbstractType tLrg = this.QueryGlobalNameType(s, out iErrval, STTypeCat.tcBuildInType) as STAbstractType;
            if (tLrg == null)
            {
                _Messages.ReportWarning(LinePos, String.Format(Messages.Parser_W056,
                    this.ShortestUniqueTypeName(typ1, out iErrval), s)); 
                return typ1;
            }
            return tLrg;
        }

        /// <summary>
        /// Gets signed counterpart of the integer
        /// </summary>
        /// <param name="typ1"></param>
        /// <param name="LinePos"></param>
        /// <param name="_Messages"></param>
        /// <returns></returns>
        private STAbstractType SelectSignedNumType(STAbstractType typ1, int LinePos, LocationList _Messages)
        {
            // Maps unsigned default types to signed ones: BOOL and BYTE to SINT, WORD to INT,
            // LWORD to LINT. Any other name, signed types included, comes back unchanged.
            string s;
            switch (typ1.PNazwa.ToUpper(System.Globalization.CultureInfo.CurrentCulture))
            {
                case "$DEFAULT.BOOL":
                    s = "$DEFAULT.SINT";
                    break;
                case "$DEFAULT.BYTE":
                    s = "$DEFAULT.SINT";
                    break;
                case "$DEFAULT.WORD":
                    s = "$DEFAULT.INT";
                    break;
                case "$DEFAUTL.DWORD":
                    s = "$DEFAULT.DINT";
                    break;

                case "$DEFAULT.LWORD":
                    s = "$DEFAULT.LINT";
                    break;
                default:
                    // brak odpowiednika ze znakiem; typ pozostaje bez zmian
                        return typ1;
            }
            int iErrval;
            // If the signed target is not registered as a built-in, warning W057 is reported and
            // the input type is returned.
            STAbstractType tUnsg = this.QueryGlobalNameType(s, out iErrval, STTypeCat.tcBuildInType) as STAbstractType;
            if (tUnsg == null)
            {
                _Messages.ReportWarning(LinePos, String.Format(Messages.Parser_W057, 
                    this.ShortestUniqueTypeName(typ1,out iErrval), s));
                return typ1;
            }
            return tUnsg;
        }

        public STAbstractType SelectLargerStringType(STAbstractType typ1, STAbstractType typ2, int LinePos, LocationList _Messages)
        {
            // Both arguments must be STBIStringType; the direct casts throw for any other type.
            STBIStringType tTS1 = (STBIStringType)typ1;
            STBIStringType tTS2 = (STBIStringType)typ2;

            // A fixed-length string wins over a variable one, with typ1 checked first. Otherwise
            // the larger allocation wins, and typ2 wins a tie.
            if (CPD_Objs.HasBitSet(tTS1.stFlags, STRFLAG_FIXED_LEN))
                return typ1;
            if (CPD_Objs.HasBitSet(tTS2.stFlags, STRFLAG_FIXED_LEN))
                return typ2;

            if (typ1.fAllocSize > typ2.fAllocSize)
                return typ1;
            return typ2;
        }

        /// <summary>
        /// Dopasowanie obiektu o strukturze type::member
        /// </summary>
        /// <param name="LookIn">Przeszukiwane otoczenie</param>
        /// <param name="LocalName">Element szukany w przestrzeni powyżej</param>
        /// <param name="OptionsStatus"></param>
        /// <param name="ReqTypes">Sprawdzane typy</param>
        /// <returns>Zestaw obiektów pasujących, lub pustą tablicę</returns>
        public STIdentifier[] MatchGlobalNameType(List<STIdentifier> LookIn, string LocalName, ref int OptionsStatus, params STTypeCat[] ReqTypes)
        {
            // Recursively searches namespaces and packages in LookIn. It collects every entry
            // whose name equals LocalName (ignoring case) and whose category passes ReqTypes. A
            // matching function-name group contributes all of its members instead of itself.
            List<STIdentifier> lout = new List<STIdentifier>();
            foreach (STIdentifier tSx in LookIn)
            {
                if ((tSx.TypeCat == STTypeCat.tcNamespace) || (tSx.TypeCat == STTypeCat.tcPackage))
                {
                    // Each recursive call works on its own copy of OptionsStatus, so the caller's
                    // value is not changed by nested searches.
                    int iStat = OptionsStatus;
                    lout.AddRange(this.MatchGlobalNameType(tSx.Members, LocalName,
                        ref iStat, ReqTypes));
                }
                else if (CPD_Objs.HasRequiedType(tSx.TypeCat, ReqTypes) && LocalName.Equals(tSx.Nazwa, StringComparison.CurrentCultureIgnoreCase))
                {
                    STFunNames tFNx = tSx as STFunNames;
                    if (tFNx != null)
                        lout.AddRange(tFNx.Members);
                    else
                        lout.Add(tSx);
                }
            }

            return lout.ToArray();
        }

        public bool HasConversionRules()
        {
            // True only when the list exists and holds at least one rule.
            return ((conversionList != null) && (conversionList.Count > 0));
        }

        /// <summary>
        /// Builds a rule that converts through a chain of functions. The argument type starts as
        /// fromType, and each matched function's return type becomes the argument type for the next
        /// link. The chain has as many links as the shorter of the two name lists. Any link that
        /// cannot be matched abandons the rule.
        /// </summary>
        internal bool CreateChainRule(string fromTypeString, string toTypeString, List<string> funcNames, List<string> funcParams, STNamespace hintNamespace)
        {
            ConversionRule cr = new ConversionRule();
            cr.method = ConversionRule.ConversionRuleMethod.crmUseChainFunction;
            if (!this.ConversionRuleFindTypes(fromTypeString, toTypeString, hintNamespace, cr))
                return false;
            if ((cr.fromType != null) && (cr.toType != null))
            {
                int iErrget;
                List<STFunction> tSteps = new List<STFunction>(); // kroki 
                STFunction tFn; // wynik dopasowania funkcji
                STAbstractType patam = cr.fromType; // parametr rozpatrywany w poszczególnych ogniwach
                for (int cntr = 0, ixMax = System.Math.Min(funcNames.Count, funcParams.Count); cntr < ixMax; cntr++)
                {
                    string vrs_name = funcNames[cntr];
                    string vrs_stp = funcParams[cntr];
                    // A non-null entry in funcParams replaces the carried type with a named one.
                    // It is looked up directly in hintNamespace when one is given, otherwise
                    // globally.
                    if (vrs_stp != null)
                    {
                        if (hintNamespace != null)
                            patam = hintNamespace.QueryMemberName(vrs_stp) as STAbstractType;
                        else
                            patam = this.QueryGlobalNameType(vrs_stp, out iErrget) as STAbstractType;
                    }
                    // Each link is matched by name with any return type and a single argument of
                    // the current type.
                    if (this.MatchFunction(out tFn, vrs_name, out iErrget, null, patam))
                    {
                        tSteps.Add(tFn);
                        patam = tFn.ReturnType;
                    }
                    else
                        return false;
                }
                cr.withFunction = tSteps.ToArray();
                // The rule list is created lazily on the first rule.
                if (this.conversionList == null)
                    this.conversionList = new List<ConversionRule>();

                this.conversionList.Add(cr);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a rule that uses one casting function. The function must take a single fromType
        /// argument and return a type whose name matches toType.
        /// </summary>
        internal bool CreateInternalRule(string fromTypeString, string toTypeString, string useFunctionName, STNamespace hintNamespace)
        {
            ConversionRule cr = new ConversionRule();
            cr.method = ConversionRule.ConversionRuleMethod.crmUseCastingFunction;
            if (!this.ConversionRuleFindTypes(fromTypeString, toTypeString, hintNamespace, cr))
                return false;
            if ((cr.fromType != null) && (cr.toType != null))
            {
                int iErrGet;
                STFunction tFTc;
                if (this.MatchFunction(out tFTc, useFunctionName, out iErrGet, cr.toType, cr.fromType))
                {
                    cr.withFunction = new STFunction[] { tFTc };
                    if (this.conversionList == null)
                        this.conversionList = new List<ConversionRule>();
                    this.conversionList.Add(cr);
                    return true;
                }   
            }
            return false;
        }

        private bool ConversionRuleFindTypes(string fromTypeString, string toTypeString, STNamespace hintNamespace, ConversionRule cr)
        {
            // With a hint namespace, both names are looked up only among that namespace's members.
            // Otherwise they are resolved globally with no category filter. The rule's type fields
            // are set even when the lookup fails.
            if (hintNamespace != null)
            {
                cr.fromType = hintNamespace.QueryMemberName(fromTypeString) as STAbstractType;
                cr.toType = hintNamespace.QueryMemberName(toTypeString) as STAbstractType;
            }
            else
            {
                int iErrGet;
                cr.fromType = this.QueryGlobalNameType(fromTypeString, out iErrGet) as STAbstractType;
                cr.toType = this.QueryGlobalNameType(toTypeString, out iErrGet) as STAbstractType;
            }
            return ((cr.fromType != null) && (cr.toType != null));
        }

        /// <summary>
        /// Returns the first rule whose source and target are the very same type objects, or null
        /// when none is. conversionList must already exist, as HasConversionRules confirms.
        /// </summary>
        public ConversionRule GetConversionFromTo(STAbstractType fromType, STAbstractType toType)
        {
            ConversionRule tConvOut = null;

            foreach (ConversionRule x in this.conversionList)
            {
                if ((x.fromType == fromType) &&
                    (x.toType == toType))
                {
                    tConvOut = x;
                    break;
                }
            }

            return tConvOut;
        }

        /// <summary>
        /// Finds string types by category through every root subtree and keeps those that are
        /// STBIStringType.
        /// </summary>
        public List<STBIStringType> GetTreeStringTypes()
        {
            List<STIdentifier> lout = new List<STIdentifier>();
            if (this.fIdentsList != null)
                foreach (STIdentifier id in this.fIdentsList)
                    id.TreeQueryOfTypeCat(lout, STTypeCat.tcStringType);

            List<STBIStringType> varsout = new List<STBIStringType>();
            foreach (STIdentifier tv in lout)
            {
                STBIStringType varrs = tv as STBIStringType;
                if (varrs != null)
                    varsout.Add(varrs);
            }
            return varsout;
        }

        /// <summary>
        /// Follows the dotted prefix as deep as the namespaces go and returns the deepest namespace
        /// reached. A missing segment is skipped while the search stays in the same namespace, and
        /// a non-namespace segment stops the descent. For example, "A.B.x", with B a namespace and
        /// x a variable, returns B. If the first segment is not a namespace, the result is null.
        /// </summary>
        internal STNamespace FindTopLevelNamespace(string currentPrefix)
        {
            string[] splt = currentPrefix.Split('.');
            STIdentifier id_zero = this.QueryMemberName(splt[0]);
            STNamespace topNs = null;
            if (id_zero != null)
            {
                topNs = id_zero as STNamespace;
                STNamespace tpns = topNs;
                for (int cntr = 1; (tpns != null) && (cntr < splt.Length); cntr++)
                {
                    STIdentifier tpx = tpns.QueryMemberName(splt[cntr]);
                    if (tpx != null)
                    {
                        tpns = tpx as STNamespace;
                        if (tpns != null)
                            topNs = tpns;
                    }
                }
            }
            return topNs;
        }

        /// <summary>
        /// Metoda wykorzystywana jako widżet w parserze wspomagający analizę procesu parsowania
        /// i wyszukiwania błędów pojawiających się na etapie parsowania.
        /// </summary>
        /// <param name="dst"></param>
        public void MakeUsageGlobalVarsReport(Dictionary<string, List<string>> dst)
        {
            // Lista wszystkich zmiennych globalnych
            List<STVariable> allVars = this.GetGlobalVarListEx(0);

            // Wszystkie obiekty globalnie zadeklarowane mają przydzielone listy przeszukiwania
            foreach (STVariable vrj in allVars)
            {
                // Each global variable gets a key equal to its full name. Dictionary.Add throws if
                // dst already holds that key.
                if (CPD_Objs.HasBitSet(vrj.VarVisibility, VARVISIB_GLOBAL))
                    dst.Add(vrj.PNazwa, new List<string>());
            }
    
            // skanowanie przeprowadzamy w przypadku funkcji na drzewach operujących
            // na typach
            foreach (STIdentifier id in this.fIdentsList)
            {
                // Every root subtree is then scanned, so uses anywhere in the tree are attached to
                // these keys.
                this.ApplySearchReport(id, dst);
            }
        }

        /// <summary>
        /// Szuka wykorzystania danego identyfikatora w kodzie programu. Znaleziony element
        /// zostaje umieszczony w liście identyfikatorów do przeszukania, o ile element spełnia
        /// kryteria wyszukiwania i nie znaleziono go wcześniej.
        /// </summary>
        /// <param name="ci">Odszukany identyfikator, jego zagłabek jest szukany rekurencyjnie</param>
        /// <param name="dst">Lista pasujących elementów</param>
        public void ApplySearchReport(STIdentifier ci, Dictionary<string, List<string>> dst)
        {
            // Only variables carrying the analysis bit are examined, but every identifier's
            // members are visited recursively whatever its category.
            switch (ci.TypeCat)
            {
                case STTypeCat.tcVariable:
                    STVariable currVar = (STVariable)ci;

                    if (CPD_Objs.HasBitSet(currVar.VarVisibility, VARVISIB_PARSERANALYSIS))
                    {
                        // A use is matched to report keys by the suffix ".name". For example, a
                        // variable cnt matches the key "Glob.cnt".
                        string cSrc = String.Format(".{0}", currVar.Nazwa);

                        List<string> matches = new List<string>();
                        foreach (string skey in dst.Keys)
                        {
                            if (skey.EndsWith(cSrc, StringComparison.CurrentCultureIgnoreCase))
                                matches.Add(skey);
                        }
                        switch (matches.Count)
                        {
                            // No matching key records an "Unknown variable" note under the
                            // variable's short name, creating that entry if needed. The parent's
                            // full name is read, so ParentObject must be set.
                            case 0:
                                string fmail = String.Format("Unknown variable used in {0}", currVar.ParentObject.PNazwa);
                                List<string> lstr;
                                if (!dst.TryGetValue(currVar.Nazwa, out lstr))
                                    dst.Add(currVar.Nazwa, new List<string>() { fmail });
                                else
                                    lstr.Add(fmail);
                                break;
                            // Exactly one match records the parent's full name under that key as a
                            // use.
                            case 1:
                                // jeżeli znaleziono ciąg poszukiwania ale nie jest to identyfikator przedschematyczny
                                // to po prostu go wymienia w liście
                                List<string> ltr1;
                                if (dst.TryGetValue(matches[0], out ltr1))
                                    ltr1.Add(currVar.ParentObject.PNazwa);
                                break;
                            // Several matches add a "Possible variable usage" note to each of the
                            // matching keys.
                            default:
                                // więcej, niż jedna pozycja pasuje do wyszukiwania
                                string feaa = String.Format("Possible variable usage in {0}", currVar.ParentObject.PNazwa);
                                foreach (string s in matches)
                                {
                                    List<string> lstr1;
                                    if (!dst.TryGetValue(s, out lstr1))
                                    {
                                        dst.Add(currVar.Nazwa, new List<string>() { feaa});
                                    }
                                    else
                                        lstr1.Add(feaa);
                                }
                                    break;
                        }
                    }
                   break;
            } // switch wykrywający typ identyfikatora

            if (ci.Members != null)
            {
                foreach (STIdentifier xi in ci.Members)
                    this.ApplySearchReport(xi, dst);
            }
        }

        /// <summary>
        /// Wyszukuje błędy w trakcie deklarowania bloków funkcyjnych.
        /// </summary>
        /// <param name="dst"></param>
        public void MakeUsageFunctionBlockReport(Dictionary<string, List<string>> dst)
        {
            // Groups every variable in the tree whose type is a function block under that block's
            // full name. Each row holds three tab-separated fields: the variable name, the owner's
            // name and the owner's category text.
            List<STVariable> sidents = this.GetTreeVars();
            foreach (STVariable v in sidents)
            {
                // interesują nas wyłącznie lokalne zmienne posiadające obiekty
                // zgodne ze specyfikacją
                if (v.VarType != null)
                {
                    if (v.VarType.TypeCat == STTypeCat.tcFunctionBlock)
                    {
                        List<string> dstv;
                        if (!dst.TryGetValue(v.VarType.PNazwa, out dstv))
                        {
                            dstv = new List<string>();
                            dst.Add(v.VarType.PNazwa, dstv);
                        }
                        // An owner that is a type is named by its shortest unique name; any other
                        // owner is named by its full name.
                        if (v.ParentObject is STAbstractType)
                        {
                            int tstabs;
                            dstv.Add(String.Format("{0}\t{1}\t{2}", v.Nazwa, this.ShortestUniqueTypeName(v.ParentObject, out tstabs), STUtils.STTypeCatToString(v.ParentObject.TypeCat)));
                        }
                        else
                        {
                            dstv.Add(String.Format("{0}\t{1}\t{2}", v.Nazwa, v.ParentObject.PNazwa, STUtils.STTypeCatToString(v.ParentObject.TypeCat)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds index lists only for the accepted categories among program, user function,
        /// function block and task; lists for categories not in accept stay null. One category
        /// query over every root subtree fills them.
        /// </summary>
        public RootElementIndex MakeRootIndex(params STTypeCat[] accept)
        {
            RootElementIndex tOut = new RootElementIndex();
            List<STIdentifier> linst = new List<STIdentifier>();
            if (Array.IndexOf(accept, STTypeCat.tcProgram) != -1)
                tOut.prgIndex = new List<STProgram>();
            if (Array.IndexOf(accept, STTypeCat.tcUserFunction) != -1)
                tOut.usrFnIndex = new List<STFunction>();
            if (Array.IndexOf(accept, STTypeCat.tcFunctionBlock) != -1)
                tOut.fbIndex = new List<STFunctionBlock>();
            if (Array.IndexOf(accept, STTypeCat.tcTask) != -1)
                tOut.tskIndex = new List<STTask>();
            if (this.fIdentsList != null)
            {
                foreach (STIdentifier c in fIdentsList)
                {
                    c.TreeQueryOfTypeCat(linst, accept);
                } // foreach
                foreach (STIdentifier tst0 in linst)
                {
                    // Built-in functions and system procedures may be accepted by the query but
                    // are not indexed. User-function matches that are not STFunction objects are
                    // skipped.
                    switch (tst0.TypeCat)
                    {
                        case STTypeCat.tcProgram:
                            tOut.prgIndex.Add((STProgram)tst0);
                            break;
                        case STTypeCat.tcUserFunction:
                            STFunction tf = tst0 as STFunction;
                            if (tf != null)
                                tOut.usrFnIndex.Add(tf);
                            break;
                        case STTypeCat.tcFunctionBlock:
                            tOut.fbIndex.Add((STFunctionBlock)tst0);
                            break;
                        case STTypeCat.tcTask:
                            tOut.tskIndex.Add((STTask)tst0);
                            break;
                        case STTypeCat.tcBuildInFunction:
                            break;
                        case STTypeCat.tcSysProc:
                            break;
                    }
                } // foreach
            } // if
            return tOut;
        }
    }
}
