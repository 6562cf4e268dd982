/*
 * Parses one variable declaration block, from arg.BeginKeyword up to END_VAR, turning each
 * declaration statement into STVariable objects registered through arg.AddFndVar, and returns
 * whether the parse finished without errors. ParseVariableBlock_Level1 first reads an optional
 * qualifier keyword and any block-level directives. It then loops over statements in either the
 * plain form (names : type) or the located form (names AT location : type), handling comma lists,
 * per-variable directives, inline ARRAY/STRUCT types and initializers. All shared state lives in
 * arg: the token cursor arg.Tokens, which each step advances in strict order, the block flags in
 * arg.InitFlag that every new variable starts from, and the error sink arg.Errors.
 * CheckIsDirective is the matcher behind every directive test in the block parser, and
 * AllowDirectiveSet decides which directives take effect.
 */
using System;
using System.Collections.Generic;

namespace PelleRa.STComp05
{
    /// <summary>
    /// Parser Bloku Deklaracji Zmiennych
    /// </summary>
    public partial class STParser
    {
        /// <summary>
        /// Parsuj blok deklaracji zmiennych
        /// </summary>
        /// <param name="arg">Kontekst parsera</param>
        /// <param name="AllowDirectiveSet">Lista bitów (optXXXX) pozwalająca
        /// filtrować pozwolone direktywy</param>
        /// <returns>True - OK, False - Błąd</returns>
        public bool ParseVariableBlock_Level1(ParserArguments arg, 
            int AllowDirectiveSet)
        {
            // Pairs with the PopErrorFlag call on the normal exit path; the final result there is
            // the negation of what that call returns.
            arg.Errors.PushErrorFlag();

            bool is_cont;
            // Holds the qualifier keyword read after the begin keyword, or AT once a statement
            // opens with AT; an empty string means an unqualified block, and the per-variable
            // switch below picks attribute bits from it.
            string vbtype = "";
            STVariable enter;
            // Extra names from a comma list such as a, b, c : T; the first name goes into enter,
            // and each name collected here later becomes its own copy of enter.
            List<string> enter2;
            STAbstractType VarTypes;
            bool IsCompositeType;
            STVariable linker;
            BasicToken t;
            STAbstractType wType;
            int GlobalQueryResult;
            // Walk the chain of AT-located copies, where each copy's address is derived from the
            // variable before it.
            STVariable linker_a, linker_a_cp;
            int k;
            string lit;

            // The block must start on the caller-chosen begin keyword, compared
            // case-insensitively; otherwise the else branch at the end reports E030 and no token
            // is consumed.
            if (arg.Tokens.it.Tekst.Equals(arg.BeginKeyword,
                        StringComparison.CurrentCultureIgnoreCase))
            {
                /* Odczytaj blok deklaracji */
                vbtype = "";
                // In this method, every failed NextTo that is checked is reported as an unexpected
                // end of file and returned at once, because the cursor cannot move on.
                if (!arg.Tokens.NextTo())
                    return arg.Errors.ReportStandardError(
                        arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF,
                        null);
                // The first token after the begin keyword decides the block form: qualifier
                // keywords, a block directive, or directly a variable name.
                switch (arg.Tokens.it.Typ)
                {
                    case STTokenType.ttKeyword:
                        is_cont = false;
                        // Reads qualifiers until END_VAR, and the last keyword read wins. Example:
                        // VAR CONSTANT RETAIN x stores CONSTANT, sees RETAIN, warns W09E naming
                        // both, stores RETAIN, then stops at x with is_cont true. When END_VAR
                        // follows the begin keyword directly, the loop never runs and is_cont
                        // stays false, so no declarations are parsed.
                        while (!arg.Tokens.it.Tekst.Equals("END_VAR",
                            StringComparison.CurrentCultureIgnoreCase))
                        {
                            vbtype = arg.Tokens.it.Tekst;
                            if (!arg.Tokens.NextTo())
                                return arg.Errors.ReportStandardError(
                                    arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF,
                                    null);
                            if (arg.Tokens.it.Typ == STTokenType.ttIdentifier
                                || arg.Tokens.it.Typ == STTokenType.ttDirective)
                            {
                                is_cont = true;
                                break;
                            }
                            // Any token that is neither a name, a directive nor a keyword ends the
                            // scan with is_cont false, which skips the declaration loop.
                            if (arg.Tokens.it.Typ != STTokenType.ttKeyword)
                                break;
                            arg.Errors.ReportWarning(
                                arg.Tokens.it.LiniaKodu,
                                String.Format(
                                Messages.Parser_W09E,
                                vbtype, arg.Tokens.it.Tekst));
                        }
                        break;
                    // A name directly after the begin keyword means there is no qualifier, so
                    // vbtype stays empty.
                    case STTokenType.ttIdentifier:
                        /* [RETAIN] VARNAME : ...*/
                        is_cont = true;
                        break;
                    case STTokenType.ttDirective:
                        is_cont = true;
                        break;
                    // A literal constant, like every other unlisted token type, cannot start a
                    // declaration and is rejected with the same message.
                    case STTokenType.ttImmConstant:
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,
                            String.Format(Messages.Parser_E01E,
                            arg.Tokens.it.Tekst));
                    default:
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, 
                            String.Format(Messages.Parser_E01E,
                            arg.Tokens.it.Tekst));
                }
                // Block-level directives come before the first declaration and set bits in
                // arg.InitFlag, which every variable created afterwards copies as its starting
                // visibility. Bits are only ORed in here, so bits from earlier directives stay
                // set.
                if (is_cont && arg.Tokens.it.Typ == STTokenType.ttDirective)
                {
                    /*
                        // Control block
                        VAR
                            {HIDDEN #XXXXXX#}
                            {HIDDENONLINE #XXXXXX#}
                            {CHANNEL #XXXXXX#}
                            {INPUTMARK alignment in data structure}
                            {OUTPUTMARK alignment in data structure}
                        END_VAR
                    */
                    do
                    {
                        // HIDDEN is applied without consulting AllowDirectiveSet; every other
                        // directive in this loop needs its allowing bit.
                        if (CheckIsDirective(arg.Tokens.it, "HIDDEN", false))
                        {
                            arg.InitFlag |= 0x400000;
                        }
                        else if (CheckIsDirective(arg.Tokens.it, 
                            "HIDDENONLINE", false))
                        {
                            // When the allowing bit is missing from AllowDirectiveSet, the
                            // directive is only warned about and parsing goes on.
                            if (CPD_Objs.HasBitSet(AllowDirectiveSet,
                                STParser.optShowUnusedVariables))
                                arg.InitFlag |= 0x1000000;
                            else
                                arg.Errors.ReportWarning(
                                        arg.Tokens.it.LiniaKodu,
                                        Messages.Parser_W09A);
                        }
                        else if (CheckIsDirective(arg.Tokens.it,
                            "CHANNEL", false))
                        {
                            if (CPD_Objs.HasBitSet(AllowDirectiveSet, 0x8))
                                arg.InitFlag |= 0x800000;
                            else
                                arg.Errors.ReportWarning(
                                        arg.Tokens.it.LiniaKodu,
                                        Messages.Parser_W08F);
                        }
                        else if (CheckIsDirective(arg.Tokens.it, 
                            "INPUTMARK", false))
                        {
                            // INPUTMARK and OUTPUTMARK store the same option constant they are
                            // checked against, so the InitFlag bit equals the allowing bit.
                            if (CPD_Objs.HasBitSet(AllowDirectiveSet,
                                STParser.optEnableAlignOfLocalVariables))
                                arg.InitFlag |= STParser.optEnableAlignOfLocalVariables;
                            else
                                arg.Errors.ReportWarning(
                                    arg.Tokens.it.LiniaKodu,
                                    Messages.Parser_W091);
                        }
                        else if (CheckIsDirective(arg.Tokens.it,
                            "OUTPUTMARK", false))
                        {
                            if (CPD_Objs.HasBitSet(AllowDirectiveSet,
                                STParser.optIncludeOldObjectMap))
                                arg.InitFlag |= STParser.optIncludeOldObjectMap;
                            else
                                arg.Errors.ReportWarning(
                                    arg.Tokens.it.LiniaKodu,
                                    Messages.Parser_W092);
                        }
                        else
                            arg.Errors.ReportWarning(
                                arg.Tokens.it.LiniaKodu,
                                String.Format(Messages.Parser_W01B,
                                arg.Tokens.it.Tekst));
                        // If the stream ends after a directive, is_cont becomes false and the
                        // declaration loop is skipped instead of reporting end of file.
                        is_cont = arg.Tokens.NextTo();
                    } while (is_cont &&
                        arg.Tokens.it.Typ == STTokenType.ttDirective);
                }
                // One pass per declaration statement, ending after its ';'. On entry the cursor is
                // on the statement's first token, or on the token after AT when the statement
                // opened with AT.
                while (is_cont)
                {
                    /* Ustal atrybut zmiennej */
                    enter = new STVariable();
                    // Starts from the block-wide flags gathered from block directives.
                    enter.VarVisibility = arg.InitFlag;
                    // Exact, case-sensitive comparison; any text other than these four cases
                    // returns E01F.
                    switch (vbtype)
                    {
                        // Each named branch takes the name from the current token, records the
                        // source and line used by later error reports, and steps past the name;
                        // CONSTANT adds 0x4 and RETAIN adds 0x1 to VarVisibility.
                        case "":
                            enter.Nazwa = arg.Tokens.it.Tekst;
                            enter.fSourceCodeInfo = arg.SourceInfo;
                            enter.fSrcLineOffset = arg.Tokens.it.LiniaKodu;
                            if (!arg.Tokens.NextTo())
                                return arg.Errors.ReportStandardError(
                                arg.Tokens.it.LiniaKodu,
                                STStandardErrors.seUnexpEOF, null);
                            break;
                        case "CONSTANT":
                            enter.Nazwa = arg.Tokens.it.Tekst;
                            enter.VarVisibility |= 0x4;
                            enter.fSourceCodeInfo = arg.SourceInfo;
                            enter.fSrcLineOffset = arg.Tokens.it.LiniaKodu;
                            if (!arg.Tokens.NextTo())
                                return arg.Errors.ReportStandardError(
                                arg.Tokens.it.LiniaKodu,
                                STStandardErrors.seUnexpEOF, null);
                            break;
                        case "RETAIN":
                            enter.Nazwa = arg.Tokens.it.Tekst;
                            enter.VarVisibility |= 0x1;
                            enter.fSourceCodeInfo = arg.SourceInfo;
                            enter.fSrcLineOffset = arg.Tokens.it.LiniaKodu;
                            if (!arg.Tokens.NextTo())
                                return arg.Errors.ReportStandardError(
                                arg.Tokens.it.LiniaKodu,
                                STStandardErrors.seUnexpEOF, null);
                            break;
                        // After a leading AT keyword the statement has no user name, so a
                        // generated unique name is used, 0x8 is set, and the current token is
                        // stepped over without being read.
                        case "AT":
                            // Zmienne anonimowe dla deklaracji w blokach "AT"
                            enter.Nazwa = STUtils.GetUniqId("?NONAME");
                            enter.VarVisibility |= 0x8;
                            enter.fSourceCodeInfo = arg.SourceInfo;
                            enter.fSrcLineOffset = arg.Tokens.it.LiniaKodu;
                            if (!arg.Tokens.NextTo())
                                return arg.Errors.ReportStandardError(
                                arg.Tokens.it.LiniaKodu,
                                STStandardErrors.seUnexpEOF, null);
                            break;
                        default:
                            return arg.Errors.ReportError(
                                arg.Tokens.it.LiniaKodu,
                                String.Format(
                                Messages.Parser_E01F, vbtype));
                    }
                    if (enter == null)
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,
                            Messages.Parser_E020);
                    // The first name is validated before the comma list is read, so its error
                    // points at its own line through fSrcLineOffset.
                    if (!STUtils.IsValidIdentificatorNameEx(
                        enter.Nazwa, false, false, false))
                        return arg.Errors.ReportError(enter.fSrcLineOffset,
                            String.Format(
                            Messages.Parser_E202, enter.Nazwa));
                    // A ',' after the first name starts a list; each further identifier is
                    // validated and collected, and the list ends at the first token that is not
                    // ','. Example: a, b, c : INT; leaves enter.Nazwa = a and enter2 = [b, c],
                    // with the cursor on ':'.
                    enter2 = new List<string>();
                    is_cont = (arg.Tokens.it.Typ == STTokenType.ttDelimiter
                        && arg.Tokens.it.Tekst.Equals(","));
                    while (is_cont)
                    {
                        is_cont = arg.Tokens.NextTo();
                        // Any token other than an identifier after ',' aborts with E021.
                        if (arg.Tokens.it.Typ == STTokenType.ttIdentifier)
                        {
                            enter2.Add(arg.Tokens.it.Tekst);
                            if (!STUtils.IsValidIdentificatorNameEx(
                                arg.Tokens.it.Tekst, false, false, false))
                                return arg.Errors.ReportError(
                                    arg.Tokens.it.LiniaKodu,
                                    String.Format(
                                    Messages.Parser_E202,
                                    arg.Tokens.it.Tekst));
                            is_cont = arg.Tokens.NextTo();
                        }
                        else
                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,
                                String.Format(
                                Messages.Parser_E021,
                                arg.Tokens.it.Tekst));
                        if (is_cont)
                        {
                            if (arg.Tokens.it.Typ == STTokenType.ttDelimiter)
                            {
                                if (arg.Tokens.it.Tekst.Equals(","))
                                    is_cont = true; /*Continue with var1, var2,  */
                                else
                                    is_cont = false;
                                /* Finish with var1;| */
                            }
                            else
                                is_cont = false;
                        }
                    }
                    // Per-variable directives between the names and ':' or AT take effect only
                    // when their AllowDirectiveSet bit is set (0x1 COMMENT, 0x2 HIDDEN,
                    // optShowUnusedVariables HIDDENONLINE, 0x4 ENUM_VAL); otherwise, or when
                    // unrecognised, a warning is given. All names of the statement share the
                    // result, since the copies take their flags from enter.
                    while (arg.Tokens.it.Typ == STTokenType.ttDirective)
                    {
                        // The comment text is cut out by dropping the first 11 and last 2
                        // characters. CheckIsDirective with ReqVal true has already confirmed the
                        // name at indices 3–9 and whitespace at index 10, so the text starts at
                        // index 11. A 20-character token yields its 7 characters at indices 11–17.
                        if (CPD_Objs.HasBitSet(AllowDirectiveSet, 0x1) && 
                            CheckIsDirective(arg.Tokens.it, "COMMENT", true))
                            enter.UserComment = arg.Tokens.it.Tekst.Substring(11, 
                                arg.Tokens.it.Tekst.Length - 13);
                        else
                            if (CPD_Objs.HasBitSet(AllowDirectiveSet, 0x2) && 
                                CheckIsDirective(arg.Tokens.it, "HIDDEN", false))
                                enter.VarVisibility |= STVariable.vvHiddenNoReportVariable;
                            else if (CPD_Objs.HasBitSet(AllowDirectiveSet,
                                STParser.optShowUnusedVariables) && 
                                CheckIsDirective(arg.Tokens.it, "HIDDENONLINE", false))
                                enter.VarVisibility |= STVariable.vvHiddenOnlineView;
                            else if (CPD_Objs.HasBitSet(AllowDirectiveSet, 0x4) && 
                                CheckIsDirective(arg.Tokens.it, "ENUM_VAL", false))
                                enter.VarVisibility |= STVariable.vvFunctionReturnField;
                            else
                                arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu,
                                    String.Format(
                                    Messages.Parser_W01B,
                                    arg.Tokens.it.Tekst));
                        if (!arg.Tokens.NextTo())
                            return arg.Errors.ReportStandardError(
                                arg.Tokens.it.LiniaKodu,
                                STStandardErrors.seUnexpEOF,
                                new string[0]);
                    }
                    // Plain form: names : type [:= init] [READ or WRITE directive] ;
                    if (arg.Tokens.it.Typ == STTokenType.ttOperator
                        && arg.Tokens.it.Tekst.Equals(":", StringComparison.Ordinal))
                    {
                        // Moves onto the first token of the type; the return value is not checked.
                        arg.Tokens.NextTo();
                        VarTypes = null;
                        IsCompositeType = false;

                        // ARRAY (compared case-sensitively) and STRUCT (compared
                        // case-insensitively) define an inline type. The type gets a generated
                        // name built from '?', the variable name and a unique id, so each inline
                        // type has its own name, and it is registered with AddQuietType.
                        if (arg.Tokens.it.Tekst.Equals("ARRAY"))
                        {
                            enter.VarTypeAsString =
                                String.Format("?{0}?ARRAY?{1}", enter.Nazwa,
                                    STUtils.GetUniqId());
                            // Steps back so that ParseImplementationType is called with the cursor
                            // on the token before ARRAY. If the step back fails, VarTypes stays
                            // null and is still stored.
                            if (arg.Tokens.PrevTo())
                            {
                                if (!ParseImplementationType(enter.VarTypeAsString,
                                    out VarTypes, arg, true))
                                    return false;
                            }
                            enter.VarType = VarTypes;
                            // A true IsCompositeType skips the initializer, READ/WRITE and ';'
                            // handling below for this statement.
                            IsCompositeType = true;
                            arg.AddQuietType(VarTypes);
                        }
                        else
                            if (arg.Tokens.it.Tekst
                                .Equals("STRUCT", StringComparison.CurrentCultureIgnoreCase))
                            {
                                enter.VarTypeAsString =
                                    String.Format("?{0}?STRUCT?{1}", enter.Nazwa,
                                        STUtils.GetUniqId());
                                if (arg.Tokens.PrevTo())
                                {
                                    if (!ParseImplementationType(enter.VarTypeAsString,
                                        out VarTypes, arg, true))
                                        return false;
                                }
                                enter.VarType = VarTypes;
                                IsCompositeType = true;
                                arg.AddQuietType(VarTypes);
                            }
                            else
                            {
                                // Named type: ObtainTypeName fills both the type text and the
                                // resolved type; on failure a missing type name is reported at
                                // arg.Tokens.nit.
                                if (!ObtainTypeName(arg.Tokens, arg,
                                    out enter.VarTypeAsString, out enter.VarType,
                                    true))
                                    return arg.Errors.ReportStandardError(
                                        arg.Tokens.nit,
                                        STStandardErrors.seTypeNameExpected,
                                        new string[0]);

                                // The global lookup decides the final type. Result 0 requires a
                                // found type, then normalises the spelling to its PNazwa and
                                // copies its allocation size and state; result 2 is rejected with
                                // E022; any other result keeps what ObtainTypeName returned.
                                VarTypes = arg.GlobalRoot.QueryGlobalNameType(
                                    enter.VarTypeAsString,
                                    out GlobalQueryResult) as STAbstractType;
                                switch (GlobalQueryResult)
                                {
                                    case 0:
                                        if (VarTypes == null)
                                            return arg.Errors
                                                .ReportError(arg.Tokens.it.LiniaKodu,
                                                    String.Format(
                                                    Messages.Parser_E023,
                                                    enter.VarTypeAsString));
                                        /* Normalizacja nazw typów */
                                        enter.VarTypeAsString = VarTypes.PNazwa;
                                        enter.VarType = VarTypes;
                                        enter.fAllocSize = enter.VarType.fAllocSize;
                                        enter.fAllocated = enter.VarType.fAllocated;
                                        break;
                                    case 2:
                                        return arg.Errors
                                            .ReportError(arg.Tokens.it.LiniaKodu,
                                                String.Format(
                                                Messages.Parser_E022,
                                                enter.VarTypeAsString));
                                }
                            }
                        if (!IsCompositeType)
                        {
                            /* aktualnie jesteśmy na typie */
                            arg.Tokens.NextTo();
                            if (arg.Tokens.it.Typ == STTokenType.ttOperator
                                && arg.Tokens.it.Tekst.Equals(":=", StringComparison.Ordinal))
                            {
                                /* Wystąpiła inicjalizacja zmiennej */
                                arg.Tokens.NextTo();
                                // ParseInitVariableExpression gets the cursor on the first token
                                // after ':='; the checks that follow read whatever token it leaves
                                // current, and its failure becomes E024.
                                if (!ParseInitVariableExpression(arg, enter))
                                    return arg.Errors
                                        .ReportError(arg.Tokens.it.LiniaKodu,
                                            Messages.Parser_E024);
                            }
                            // At most one trailing directive is read: READ sets 0x40000, WRITE
                            // sets 0x80000, and any other directive is warned with W01C and
                            // skipped.
                            if (arg.Tokens.it.Typ == STTokenType.ttDirective)
                            {
                                /* Wystąpiła dyrektywa WRITE lub READ */
                                if (CheckIsDirective(arg.Tokens.it, "READ", false))
                                    enter.VarVisibility |= 0x40000;
                                else if (CheckIsDirective(arg.Tokens.it, "WRITE", false))
                                    enter.VarVisibility |= 0x80000;
                                else
                                    arg.Errors.ReportWarning(
                                        arg.Tokens.it.LiniaKodu,
                                        String.Format(
                                        Messages.Parser_W01C,
                                        arg.Tokens.it.Tekst));
                                arg.Tokens.NextTo();
                            }
                            // Any token other than ';' here ends the whole block parse with E025.
                            if (!(arg.Tokens.it.Typ == STTokenType.ttDelimiter 
                                && arg.Tokens.it.Tekst.Equals(";", StringComparison.Ordinal)))
                            {
                                /* Nie wykryliśmy zakończenia deklaracji */
                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,
                                    Messages.Parser_E025);
                            }
                        }
                        // Uniqueness is checked before AddFndVar; a duplicate name aborts with
                        // E026, while a false return from AddFndVar is only a warning.
                        if (!arg.IsUniqVarName(enter))
                            return arg.Errors.ReportError(enter.fSrcLineOffset,
                                String.Format(
                                Messages.Parser_E026, enter.Nazwa));
                        if (!arg.AddFndVar(enter))
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu,
                                String.Format(
                                    Messages.Parser_W01D, enter.PNazwa));
                        // Each extra name from the comma list becomes a separate variable that
                        // copies enter's size, allocation state, type, flags, type text and
                        // comment. The initializer token list is cloned over its full range, 0 to
                        // Count-1, so each copy gets its own list from CloneSubTokens.
                        foreach (string linker_df in enter2)
                        {
                            linker = new STVariable();
                            linker.fAllocSize = enter.fAllocSize;
                            linker.fAllocated = enter.fAllocated;
                            if (enter.fInitTokens != null)
                                linker.fInitTokens =
                                    enter.fInitTokens.CloneSubTokens(
                                        0, enter.fInitTokens.Lista.Count - 1);
                            linker.Nazwa = linker_df;
                            linker.VarType = enter.VarType;
                            linker.VarVisibility = enter.VarVisibility;
                            linker.VarTypeAsString = enter.VarTypeAsString;
                            linker.UserComment = enter.UserComment;
                            if (!arg.IsUniqVarName(linker))
                            {
                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,
                                    String.Format(
                                    Messages.Parser_E026, linker.Nazwa));
                            }
                            else
                                if (!arg.AddFndVar(linker))
                                    arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu,
                                        String.Format(
                                            Messages.Parser_W01D, linker.PNazwa));
                        }
                    }
                    else
                        if (arg.Tokens.it.Typ == STTokenType.ttKeyword
                            && arg.Tokens.it.Tekst.Equals("AT"))
                        {
                            // Located form: names AT location : type [:= init] ;. It is allowed
                            // only when vbtype is empty or RETAIN (case-insensitive); any other
                            // qualifier, such as CONSTANT, is rejected with E027.
                            if (vbtype.Length != 0 &&
                                !vbtype.Equals("RETAIN",
                                    StringComparison.CurrentCultureIgnoreCase))
                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,
                                    String.Format(
                                    Messages.Parser_E027, vbtype));
                            enter.VarVisibility |= 0x8;
                            // This NextTo overload must land on a location descriptor token,
                            // otherwise E028 is reported.
                            if (!arg.Tokens.NextTo(STTokenType.ttVarLocDesc))
                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,
                                    Messages.Parser_E028);
                            // t keeps a copy of the descriptor token; later it carries each
                            // computed address for the extra names and reuses this line number.
                            t = new BasicToken(arg.Tokens.it);
                            enter.fMemLocale = new STVarLocale();
                            enter.fMemLocale.CodeDeclare = 
                                arg.Tokens.it.Tekst;
                            enter.fMemLocale.MemKind = 
                                STVarLocale.MemoryType.mtData;
                            enter.fMemLocale.OffsetRelTo = null;
                            // SeeHWAllocMap turns the descriptor into the offset and reports its
                            // declared base size through the out parameter.
                            enter.fMemLocale.OffsetVaue = SeeHWAllocMap(
                                arg.Tokens.it, arg.Errors, 
                                out enter.fMemLocale.DeclaredBaseSize);
                            if (!arg.Tokens.NextTo())
                                return arg.Errors
                                    .ReportError(arg.Tokens.it.LiniaKodu,
                                        Messages.Parser_E029);
                            // Only COMMENT is recognised here, and without an AllowDirectiveSet
                            // check; every other directive gives W01B.
                            while (arg.Tokens.it.Typ == STTokenType.ttDirective)
                            {
                                if (CheckIsDirective(arg.Tokens.it, "COMMENT", true))
                                    enter.UserComment = arg.Tokens.it.Tekst.Substring(
                                        11, arg.Tokens.it.Tekst.Length - 13);
                                else
                                    arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu,
                                        String.Format(
                                        Messages.Parser_W01B,
                                        arg.Tokens.it.Tekst));
                                if (!arg.Tokens.NextTo())
                                    return arg.Errors.ReportStandardError(
                                        arg.Tokens.it.LiniaKodu,
                                        STStandardErrors.seUnexpEOF,
                                        new string[0]);
                            }
                            /* :Type */
                            if (arg.Tokens.it.Typ != STTokenType.ttOperator 
                                && !arg.Tokens.it.Tekst.Equals(":", StringComparison.Ordinal))
                                return arg.Errors
                                    .ReportError(arg.Tokens.it.LiniaKodu,
                                        Messages.Parser_E02A);
                            if (!arg.Tokens.NextTo())
                                return arg.Errors
                                    .ReportStandardError(arg.Tokens.it.LiniaKodu,
                                        STStandardErrors.seUnexpEOF,
                                        new string[0]);
                            // Initial type text, which is replaced by the generated name for
                            // inline types or by the lookup below.
                            enter.VarTypeAsString = arg.Tokens.it.Tekst;
                            IsCompositeType = false;
                            wType = null;
                            // Same inline ARRAY/STRUCT handling as the plain form, with the parsed
                            // type passing through wType.
                            if (arg.Tokens.it.Tekst.Equals("ARRAY"))
                            {
                                enter.VarTypeAsString =
                                    String.Format("?{0}?ARRAY?{1}",
                                        enter.Nazwa, STUtils.GetUniqId());
                                if (arg.Tokens.PrevTo())
                                {
                                    if (!ParseImplementationType(
                                            enter.VarTypeAsString,
                                            out wType, arg, true))
                                        return false;
                                }
                                enter.VarType = wType;
                                IsCompositeType = true;
                                arg.AddQuietType(wType);
                            }
                            else
                                if (arg.Tokens.it.Tekst
                                    .Equals("STRUCT", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    enter.VarTypeAsString =
                                        String.Format("?{0}?STRUCT?{1}",
                                            enter.Nazwa,
                                            STUtils.GetUniqId());
                                    if (arg.Tokens.PrevTo())
                                    {
                                        if (!ParseImplementationType(
                                                enter.VarTypeAsString,
                                                out wType, arg, true))
                                            return false;
                                    }
                                    enter.VarType = wType;
                                    IsCompositeType = true;
                                    arg.AddQuietType(wType);
                                }
                                else
                                {
                                    if (!ObtainTypeName(arg.Tokens, arg,
                                        out enter.VarTypeAsString,
                                        out enter.VarType,
                                        true))
                                        return arg.Errors.ReportStandardError(
                                            arg.Tokens.it.LiniaKodu,
                                            STStandardErrors.seTypeNameExpected,
                                            new string[0]);
                                    // Here the lookup result overwrites enter.VarType directly.
                                    // For a result other than 0 or 2, VarType is whatever the
                                    // as-cast produced, possibly null, which is why the size copy
                                    // below is guarded.
                                    enter.VarType = arg.GlobalRoot
                                        .QueryGlobalNameType(enter.VarTypeAsString,
                                            out GlobalQueryResult)
                                        as STAbstractType;
                                    switch (GlobalQueryResult)
                                    {
                                        case 0:
                                            if (enter.VarType == null)
                                                return arg.Errors
                                                    .ReportError(arg.Tokens.it.LiniaKodu,
                                                        String.Format(
                                                            Messages.Parser_E02C,
                                                            enter.VarTypeAsString));
                                            enter.VarTypeAsString = 
                                                enter.VarType.PNazwa;
                                            break;
                                        case 2:
                                            return arg.Errors
                                                .ReportError(
                                                    arg.Tokens.it.LiniaKodu,
                                                    String.Format(Messages.Parser_E02B,
                                                        enter.VarTypeAsString));
                                    }
                                    if (enter.VarType != null)
                                    {
                                        enter.fAllocSize = enter.VarType.fAllocSize;
                                        enter.fAllocated = enter.VarType.fAllocated;
                                    }
                                    // Unlike the plain form, the step past the type name happens
                                    // inside the named-type branch, so the composite path does not
                                    // take it.
                                    if (!arg.Tokens.NextTo())
                                        return arg.Errors
                                            .ReportStandardError(arg.Tokens.it.LiniaKodu,
                                                STStandardErrors.seUnexpEOF,
                                                new string[0]);
                                }
                            if (!IsCompositeType)
                            {
                                // Optional initializer, after which ';' is required; this form
                                // accepts no READ or WRITE directive.
                                if (arg.Tokens.it.Typ == STTokenType.ttOperator
                                    && arg.Tokens.it.Tekst.Equals(":="))
                                {
                                    arg.Tokens.NextTo();
                                    if (!ParseInitVariableExpression(arg, enter))
                                        return arg.Errors
                                            .ReportError(arg.Tokens.it.LiniaKodu,
                                                Messages.Parser_E024);
                                }
                                /* ; Terminator? */
                                if (!(arg.Tokens.it.Typ == STTokenType.ttDelimiter 
                                    && arg.Tokens.it.Tekst.Equals(";")))
                                    return arg.Errors
                                        .ReportError(arg.Tokens.it.LiniaKodu,
                                            Messages.Parser_E025);
                            }
                            if (!arg.IsUniqVarName(enter))
                                return arg.Errors.ReportError(enter.fSrcLineOffset,
                                    String.Format(
                                    Messages.Parser_E026, enter.Nazwa));
                            if (!arg.AddFndVar(enter))
                                arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu,
                                    String.Format(Messages.Parser_W01D, enter.PNazwa));
                            // Extra names get consecutive addresses: EvalCodeDeclareNextItem
                            // derives each descriptor from the previous variable's descriptor and
                            // allocation size, and linker_a then moves on to the new copy. For a,
                            // b, c AT loc : T, b is placed after a and c after b.
                            linker_a = enter;
                            for (k = 0; k < enter2.Count; k++)
                            {
                                lit = enter2[k];
                                linker_a_cp = new STVariable();
                                linker_a_cp.fAllocSize = linker_a.fAllocSize;
                                linker_a_cp.fAllocated = linker_a.fAllocated;
                                if (linker_a.fInitTokens != null)
                                    linker_a_cp.fInitTokens =
                                        linker_a.fInitTokens.CloneSubTokens(
                                            0, linker_a.fInitTokens.Lista.Count - 1);
                                linker_a_cp.Nazwa = lit;
                                linker_a_cp.VarType = linker_a.VarType;
                                linker_a_cp.VarVisibility = linker_a.VarVisibility;
                                linker_a_cp.VarTypeAsString = linker_a.VarTypeAsString;
                                // Each copy gets a fresh STVarLocale, and unlike the plain form
                                // its UserComment is not copied.
                                linker_a_cp.fMemLocale = new STVarLocale();
                                // The computed descriptor is written into t.Tekst so that
                                // SeeHWAllocMap can read it like a source token; a failure returns
                                // E02D, reported at the original descriptor's line.
                                if (!STLangHelper.EvalCodeDeclareNextItem(
                                    out t.Tekst,
                                    linker_a.fMemLocale.CodeDeclare,
                                    linker_a.fAllocSize,
                                    t.LiniaKodu, arg.Errors))
                                    return arg.Errors
                                        .ReportError(t.LiniaKodu,
                                            String.Format(
                                            Messages.Parser_E02D,
                                            t.Tekst));
                                linker_a_cp.fMemLocale.CodeDeclare = t.Tekst;
                                linker_a_cp.fMemLocale.MemKind =
                                    STVarLocale.MemoryType.mtData;
                                linker_a_cp.fMemLocale.OffsetRelTo = null;
                                linker_a_cp.fMemLocale.OffsetVaue = SeeHWAllocMap(
                                    t, arg.Errors,
                                    out linker_a_cp.fMemLocale.DeclaredBaseSize);
                                // A duplicate copy name aborts with E026, while a false return
                                // from AddFndVar only warns.
                                if (!arg.IsUniqVarName(linker_a_cp))
                                    return arg.Errors
                                        .ReportError(arg.Tokens.it.LiniaKodu,
                                            String.Format(
                                            Messages.Parser_E026, linker_a_cp.Nazwa));
                                if (!arg.AddFndVar(linker_a_cp))
                                    arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu,
                                        String.Format(
                                            Messages.Parser_W01D, linker_a_cp.PNazwa));
                                linker_a = linker_a_cp;
                            }
                        }
                        else
                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,
                                Messages.Parser_E02E);
                    // Both conditions must hold, meaning a token that is neither a delimiter nor
                    // ';' text. The parser then moves one token on and, if that succeeds, reports
                    // E02F naming that following token.
                    if (arg.Tokens.it.Typ != STTokenType.ttDelimiter
                            && !arg.Tokens.it.Tekst.Equals(";"))
                        if (arg.Tokens.NextTo())
                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,
                                String.Format(
                                Messages.Parser_E02F,
                                arg.Tokens.it.Tekst));
                    // Steps past the statement's ';'.
                    if (!arg.Tokens.NextTo())
                        return arg.Errors.ReportStandardError(
                            arg.Tokens.it.LiniaKodu,
                            STStandardErrors.seUnexpEOF, null);
                    // END_VAR, compared case-insensitively with the invariant culture, ends the
                    // loop and leaves the cursor on it.
                    is_cont = !((arg.Tokens.it.Typ == STTokenType.ttKeyword) 
                        && arg.Tokens.it.Tekst.Equals("END_VAR",
                                StringComparison.InvariantCultureIgnoreCase));
                    if (is_cont)
                    {
                        // A statement opening with AT switches vbtype to AT and steps past the
                        // keyword. vbtype is not reset afterwards, so later statements in the same
                        // block also take the AT case of the switch above.
                        if (arg.Tokens.it.Typ == STTokenType.ttKeyword
                            && arg.Tokens.it.Tekst.Equals("AT"))
                        {
                            vbtype = "AT";
                            if (!arg.Tokens.NextTo())
                                return arg.Errors.ReportStandardError(
                                    arg.Tokens.it.LiniaKodu,
                                    STStandardErrors.seUnexpEOF, null);
                        }
                    }
                } // while (is_cont)
                // Moves past END_VAR; the result is not checked, so reaching end of input here is
                // not reported.
                arg.Tokens.NextTo();
                // With optEnableVCParsing set in the tokenizer flags, one ';' directly after
                // END_VAR is consumed as well.
                if (CPD_Objs.HasBitSet(arg.TokenizerFlags, STParser.optEnableVCParsing)
                    && arg.Tokens.it.Typ == STTokenType.ttDelimiter 
                    && arg.Tokens.it.Tekst.Equals(";"))
                    arg.Tokens.NextTo();
            }
            else
                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,
                    Messages.Parser_E030);
            // Normal exit: returns true only when PopErrorFlag returns false.
            return !arg.Errors.PopErrorFlag();
        }

        /// <summary>
        /// Sprawdź czy token jest dyrektywą o zadanej nazwie
        /// </summary>
        /// <param name="tok">Token do sprawdzenia</param>
        /// <param name="DirectiveName">Nazwa dyrektywy</param>
        /// <param name="ReqVal">Czy dyrektywa wymaga wartości</param>
        /// <returns>True - Dyrektywa, False - Nie dyrektywa</returns>
        public bool CheckIsDirective(BasicToken tok, string DirectiveName, bool ReqVal)
        {
            // Null tokens and tokens that are not directives never match.
            if (tok == null) return false;
            if (tok.Typ != STTokenType.ttDirective) return false;
            // Only the token text is uppercased, so DirectiveName must be passed in upper case,
            // and every caller in this file does so.
            char[] linker = tok.Tekst.ToUpper().ToCharArray();
            int dx, dx2;
            int max2 = DirectiveName.Length;
            int max = linker.Length;
            // Comparison starts at index 3 of the token text, so its first three characters are
            // never compared, while DirectiveName is read from index 0.
            dx = 3;
            dx2 = 0;
            bool all_ok = true;
            // Stops at the end of either string, or right after the first mismatch; both indices
            // are still advanced past the mismatching pair.
            while ((dx < max) && ((dx2 < max2) && (all_ok != false)))
            {
                all_ok = (linker[dx] == DirectiveName[dx2]);
                dx++;
                dx2++;
            }
            // If no character was compared, because the text has three characters or fewer or the
            // name is empty, there is no match.
            if (dx == 3 && dx2 == 0) all_ok = false;
            // After the full name matches, a following character must exist. With ReqVal it must
            // be whitespace; otherwise whitespace or '*' is accepted. Example: a text with
            // HIDDENONLINE from index 3 has 'O' at index 9, so it does not match HIDDEN.
            if (all_ok && (dx2 == DirectiveName.Length))
            {
                if (ReqVal)
                {
                    return ((dx < linker.Length) &&
                        STCharConsts.IsSpaceChar(linker[dx]));
                }
                else
                {
                    return dx < linker.Length &&
                        (STCharConsts.IsSpaceChar(linker[dx]) ||
                        (linker[dx] == '*'));
                }
            }
            else
                return all_ok;
        }
    } // STParser
}
