/*
 * Parses three kinds of declaration from the shared token cursor `arg.Tokens`, where `NextTo`
 * moves the cursor and `it` is the current token. The first kind is a FUNCTION header, which
 * becomes an `STFunction` holding its return type, parameter sections, VAR and VAR_EXTERNAL
 * sections, and the body tokens kept for a later stage. The second is a TYPE ... END_TYPE block,
 * which yields a series of named types. The third is a library directive made of "key:value"
 * strings, which loads a library, checks its name, version and timestamp, prunes the members that
 * were not asked for and loads what remains. Each method calls `PushErrorFlag` on entry and ends
 * by returning the negation of `PopErrorFlag`. Early exits return whatever the reporting call
 * returns. Names and types are resolved against `arg.GlobalRoot`.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelleRa.STComp05 {
    public partial class STParser {

        #region fun_var

        /// <summary>
        /// Parses a function declaration from the FUNCTION keyword through END_FUNCTION. On success
        /// `nwFun` holds the header members and the raw body tokens. On any early error `nwFun` may
        /// be left partly filled, or null if the keyword was missing.
        /// </summary>
        public bool ParseUserFunction_Level1(ParserArguments arg, out STFunction nwFun) {
            // Paired with the `PopErrorFlag` in the final return. The early returns below leave
            // this method without reaching it.
            arg.Errors.PushErrorFlag();

            nwFun = null;

            // Only a keyword token whose text is FUNCTION, compared ignoring case, starts a
            // function. Anything else falls through to the E085 error.
            if (arg.Tokens.it.Typ == STTokenType.ttKeyword && arg.Tokens.it.Tekst.Equals("FUNCTION", StringComparison.CurrentCultureIgnoreCase)) {
                // Make new function object
                nwFun = new STFunction(STTypeCat.tcUserFunction);
                // Get function name
                if (!arg.Tokens.NextTo())
                    return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                else if (arg.Tokens.it.Typ == STTokenType.ttIdentifier) {
                    // The function name comes from the identifier token, and its line number is
                    // kept as the source offset for later diagnostics.
                    nwFun.Nazwa = arg.Tokens.it.Tekst;
                    nwFun.fSourceCodeInfo = arg.SourceInfo;
                    nwFun.fSrcLineOffset = arg.Tokens.it.LiniaKodu;

                    // Expect colon
                    if (!arg.Tokens.NextTo(STTokenType.ttOperator, ":"))
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E074);
                    else if (!arg.Tokens.NextTo())
                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

                    // Expect type name
                    int Tyinfo;
                    // `ObtainTypeName` fills both the type text and a type object, with false as
                    // its last argument. The global lookup below then replaces that type object.
                    if (!ObtainTypeName(arg.Tokens, arg, out nwFun.ReturnTypeAsString, out nwFun.ReturnType, false))
                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seTypeNameExpected);

                    // The type name is looked up again in the global scope. A `Tyinfo` of 0
                    // replaces the written name with the resolved type's own name, 2 is rejected
                    // with E076, and any other value keeps the text as written.
                    nwFun.ReturnType = arg.GlobalRoot.QueryGlobalNameType(nwFun.ReturnTypeAsString,
                            out Tyinfo) as STAbstractType;
                    switch (Tyinfo) {
                        case 0:
                            nwFun.ReturnTypeAsString = nwFun.ReturnType.PNazwa;
                            break;
                        case 2:
                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E076, arg.Tokens.it.Tekst));
                    }


                    // Enters a name prefix for the function. The matching `LeavePrefix(true)` runs
                    // only on the path that reaches the end of the method.
                    arg.EnterPrefix(nwFun.Nazwa, true);

                    // Attach a hidden return variable to this function
                    STVariable returnTypeFake = new STVariable();
                    // A member named after the function and typed with its return type is
                    // registered before any parameter. It therefore precedes every parameter that
                    // `RegisterMemberEx` receives.
                    returnTypeFake.Nazwa = nwFun.Nazwa;
                    returnTypeFake.VarType = nwFun.ReturnType;
                    returnTypeFake.VarTypeAsString = nwFun.ReturnTypeAsString;
                    if (!nwFun.RegisterMemberEx(returnTypeFake, arg.Errors, arg.Tokens.it.LiniaKodu))
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E081);

                    // Expect variable starter keyword VAR, VAR_EXTERNAL
                    if (!arg.Tokens.NextTo())
                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

                    // With the `optEnableVCParsing` bit set in `TokenizerFlags`, a ';' after the
                    // return type is skipped. Without the bit it stays and is treated as the next
                    // token to parse.
                    if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing) && (arg.Tokens.it.Typ == STTokenType.ttDelimiter) && (arg.Tokens.it.Tekst.Equals(";")))
                        arg.Tokens.NextTo();

                    // At most one directive is accepted directly after the header. COMMENT keeps
                    // the text between its first 11 and last 2 characters (for example, 20
                    // characters keep 7), so the `Substring` call needs at least 13 characters.
                    // Other directives only produce a warning.
                    if (arg.Tokens.it.Typ == STTokenType.ttDirective) {
                        if (CheckIsDirective(arg.Tokens.it, "COMMENT", true))
                            nwFun.UserComment = arg.Tokens.it.Tekst.Substring(11, arg.Tokens.it.Tekst.Length - 13);
                        else
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02C, arg.Tokens.it.Tekst));

                        arg.Tokens.NextTo();
                    }


                    // A single counter shared by all parameter sections, so order numbers keep
                    // rising across VAR_INPUT and the other sections, aliases included.
                    int varOrderNumber = 0;
                    // The outer loop covers every section keyword in `fun_var_members`. The inner
                    // loop handles the subset in `begin_fun_var`, and the VAR and VAR_EXTERNAL
                    // loops below handle the rest.
                    while (STUtils.IsInStringArray(arg.Tokens.it.Tekst, fun_var_members, StringComparison.CurrentCultureIgnoreCase)) {
                        while (STUtils.IsInStringArray(arg.Tokens.it.Tekst, begin_fun_var, StringComparison.CurrentCultureIgnoreCase)) {


                            // Only VAR_INPUT entries start with the
                            // `optEnableAlignOfLocalVariables` bits. Every other section starts at
                            // 0, and that difference is what the PAROPT check below tests.
                            int VarVisibilityFlag = 0;
                            if (arg.Tokens.it.Tekst.Equals("VAR_INPUT", StringComparison.CurrentCultureIgnoreCase))
                                VarVisibilityFlag = optEnableAlignOfLocalVariables;

                            // Steps past the section keyword. The loop then reads declarations
                            // until a keyword token or the text END_VAR appears.
                            arg.Tokens.NextTo();
                            while (arg.Tokens.it.Typ != STTokenType.ttKeyword
                                    && !arg.Tokens.it.Tekst.Equals("END_VAR", StringComparison.CurrentCultureIgnoreCase)) {
                                // ulist tokenow z nazwami
                                if (arg.Tokens.it.Typ == STTokenType.ttIdentifier) {
                                    // Builds the first variable of a declaration line, records its
                                    // position and visibility, and takes the next order number
                                    // before any aliases on the same line.
                                    STVariable v = new STVariable();
                                    v.Nazwa = arg.Tokens.it.Tekst;
                                    v.fSourceCodeInfo = arg.SourceInfo;
                                    v.fSrcLineOffset = arg.Tokens.it.LiniaKodu;
                                    v.VarVisibility = VarVisibilityFlag;
                                    v.OrderNumber = varOrderNumber++;
                                    // Register new member of a function
                                    if (!nwFun.RegisterMemberEx(v, arg.Errors, arg.Tokens.it.LiniaKodu))
                                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E072, v.Nazwa));

                                    // Any number of directives may follow the name. Each one
                                    // either sets bits in `VarVisibility`, sets a comment, or
                                    // produces a warning and is skipped.
                                    if (!arg.Tokens.NextTo())
                                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                    while (arg.Tokens.it.Typ == STTokenType.ttDirective) {
                                        if (CheckIsDirective(arg.Tokens.it, "PAROPT", false)) {
                                            // PAROPT is only valid in a VAR_INPUT section.
                                            // Elsewhere it fails with E073, and inside VAR_INPUT
                                            // it adds the `optStopParsingAfterScan` bit.
                                            if (VarVisibilityFlag != optEnableAlignOfLocalVariables)
                                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E073);
                                            v.VarVisibility |= optStopParsingAfterScan;
                                        }
                                        else if (CheckIsDirective(arg.Tokens.it, "COMMENT", true)) {
                                            // Same extraction as the function comment: the first
                                            // 11 and the last 2 characters are dropped.
                                            v.UserComment = arg.Tokens.it.Tekst.Substring(11, arg.Tokens.it.Tekst.Length - 13);
                                        }
                                        else if (CheckIsDirective(arg.Tokens.it, "HIDDEN", false)) {
                                            // HIDDEN and HIDDENONLINE each OR in their own fixed
                                            // bit, leaving the bits already set in place.
                                            v.VarVisibility |= 0x00400000;
                                        }
                                        else if (CheckIsDirective(arg.Tokens.it, "HIDDENONLINE", false)) {
                                            v.VarVisibility |= 0x01000000;
                                        }
                                        else {
                                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02D, arg.Tokens.it.Tekst));
                                        }
                                        if (!arg.Tokens.NextTo())
                                            return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                    }


                                    // Check for alias list (group)
                                    List<BasicToken> aliasKeys = new List<BasicToken>();
                                    // Collects extra names written as "a, b, c : T". `commSign`
                                    // turns false when the stream ends, which stops the loop.
                                    // Every name after a comma must be an identifier that passes
                                    // `IsValidIdentificatorNameEx`, otherwise E202 or E021 ends
                                    // the parse.
                                    bool commSign = ((arg.Tokens.it.Typ == STTokenType.ttDelimiter) && (arg.Tokens.it.Tekst.Equals(",")));

                                    while (commSign && ((arg.Tokens.it.Typ == STTokenType.ttDelimiter) && (arg.Tokens.it.Tekst.Equals(",")))) {
                                        commSign = arg.Tokens.NextTo();
                                        // First comes alias member name
                                        if (arg.Tokens.it.Typ == STTokenType.ttIdentifier) {
                                            aliasKeys.Add(arg.Tokens.it);
                                            if (!STUtils.IsValidIdentificatorNameEx(arg.Tokens.it.Tekst, false, false, false))
                                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E202, arg.Tokens.it.Tekst));

                                            commSign = arg.Tokens.NextTo();
                                        }
                                        else
                                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E021, arg.Tokens.it.Tekst));
                                    }

                                    // Only the token text is compared here, so a ':' of any token
                                    // type is accepted before the type name.
                                    if (!arg.Tokens.it.Tekst.Equals(":"))
                                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E074);
                                    else if (!arg.Tokens.NextTo())
                                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

                                    // Expect type name
                                    if (!ObtainTypeName(arg.Tokens, arg, out v.VarTypeAsString, out v.VarType, true))
                                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seTypeNameExpected);

                                    // Resolves the parameter type in the same way as the return
                                    // type: 0 replaces the text with the resolved name, 2 is an
                                    // error, and any other value keeps the text.
                                    v.VarType = arg.GlobalRoot.QueryGlobalNameType(v.VarTypeAsString,
                                            out Tyinfo) as STAbstractType;
                                    switch (Tyinfo) {
                                        case 0:
                                            v.VarTypeAsString = v.VarType.PNazwa;
                                            break;
                                        case 2:
                                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E076, arg.Tokens.it.Tekst));
                                    }

                                    if (!arg.Tokens.NextTo())
                                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

                                    // A keyword R_EDGE or F_EDGE right after a parameter type is
                                    // rejected with E082.
                                    if (arg.Tokens.it.Typ == STTokenType.ttKeyword) {
                                        if (arg.Tokens.it.Tekst.Equals("R_EDGE", StringComparison.CurrentCultureIgnoreCase) ||
                                                arg.Tokens.it.Tekst.Equals("F_EDGE", StringComparison.CurrentCultureIgnoreCase)) {
                                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E082);
                                        }
                                    }


                                    // Expect :=    - a default value
                                    if (arg.Tokens.it.Tekst.Equals(":=")) {
                                        if ((v.VarVisibility & optShowUnusedVariables) != 0)
                                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E078);
                                        else {
                                            arg.Tokens.NextTo();
                                            v.fInitTokens = ParseExpression(arg, out Tyinfo);
                                            if (Tyinfo != 0)
                                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E083);

                                            arg.Tokens.NextTo();
                                        }
                                    }
                                    else if ((v.VarVisibility & optStopParsingAfterScan) != 0) {
                                        arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02E, v.Nazwa));
                                    }

                                    // Raises an error only when the token is neither a delimiter
                                    // nor the text ';'. A ';' of any type passes, and so does any
                                    // delimiter.
                                    if ((arg.Tokens.it.Typ != STTokenType.ttDelimiter) && !arg.Tokens.it.Tekst.Equals(";"))
                                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E07A, arg.Tokens.it.Tekst));

                                    // RegisterAlias members
                                    foreach (BasicToken h in aliasKeys) {
                                        STVariable aliasV = new STVariable();
                                        aliasV.Nazwa = h.Tekst;
                                        aliasV.fSourceCodeInfo = arg.SourceInfo;
                                        aliasV.fSrcLineOffset = h.LiniaKodu;
                                        aliasV.VarVisibility = v.VarVisibility;
                                        aliasV.OrderNumber = varOrderNumber++;
                                        aliasV.VarType = v.VarType;
                                        aliasV.VarTypeAsString = v.VarTypeAsString;
                                        if (v.fInitTokens != null)
                                            aliasV.fInitTokens = v.fInitTokens.CloneSubTokens(0, v.fInitTokens.Lista.Count);

                                        aliasV.UserComment = v.UserComment;
                                        aliasV.ConstValue = v.ConstValue;

                                        // Register new member of a function
                                        if (!nwFun.RegisterMemberEx(aliasV, arg.Errors, aliasV.fSrcLineOffset))
                                            return arg.Errors.ReportError(aliasV.fSrcLineOffset, string.Format(Messages.Parser_E072, aliasV.Nazwa));

                                    }


                                    // Steps past the ';' that ended the declaration.
                                    if (!arg.Tokens.NextTo())
                                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                                }
                                else
                                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E07B, arg.Tokens.it.Tekst));

                            }
                            // Steps past the token that ended the section, normally END_VAR.
                            arg.Tokens.NextTo();
                        } // while var_Input ...


                        // In VC parsing mode, a ';' after END_VAR is skipped.
                        if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing) && (arg.Tokens.it.Typ == STTokenType.ttDelimiter) && (arg.Tokens.it.Tekst.Equals(";")))
                            arg.Tokens.NextTo();

                        // Each VAR block is parsed by the generic variable-block parser. The init
                        // flag and the pending variable types are reset first, and the block is
                        // then merged into the function. A failed merge is reported, but parsing
                        // continues.
                        while (arg.Tokens.it.Typ == STTokenType.ttKeyword && arg.Tokens.it.Tekst.Equals("VAR", StringComparison.CurrentCultureIgnoreCase)) {
                            arg.InitFlag = 0x00000000;
                            arg.ClearVarTypes();
                            arg.BeginKeyword = "VAR";
                            if (!ParseVariableBlock_Level1(arg, 0x00000043))
                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E07C);
                            // Merge variables into a function object
                            if (!nwFun.MergeVariablesForObject(arg, true, true))
                                arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E07D);
                        }

                        // Now, optionally, comes a VAR_EXTERNAL section
                        while (arg.Tokens.it.Typ == STTokenType.ttKeyword && arg.Tokens.it.Tekst.Equals("VAR_EXTERNAL", StringComparison.CurrentCultureIgnoreCase)) {
                            // Each VAR_EXTERNAL section is handed to its own parser along with the
                            // function. A failure returns false without reporting anything further
                            // here.
                            if (!ParseVarExternalSection_Level1(arg, nwFun))
                                return false;
                        }
                    }
                    // Store body of function for future parsing stage
                }
                else
                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E07E, arg.Tokens.it.Tekst));

                // Runs once all sections are read, so the reordering sees every registered
                // parameter and alias.
                nwFun.ReorderParameters();

                // For the function itself, `fInitTokens` holds the body tokens up to END_FUNCTION
                // rather than an initializer. A missing END_FUNCTION fails with E084.
                nwFun.fInitTokens = arg.Tokens.ExtractPartTo(out bool FoundObjEnd, "END_FUNCTION");
                if (!FoundObjEnd)
                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E084);

            }
            else
                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E085);

            // Moves the cursor one token on and leaves the function's name prefix. The VC-mode
            // check then skips a following ';'.
            arg.Tokens.NextTo();
            arg.LeavePrefix(true);

            if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing) && (arg.Tokens.it.Typ == STTokenType.ttDelimiter) && (arg.Tokens.it.Tekst.Equals(";")))
                arg.Tokens.NextTo();

            // The result depends only on the error flag popped here. An error that was reported
            // without an early return, such as a failed merge, still affects it.
            return ((!arg.Errors.PopErrorFlag()));
        }
        #endregion
        #region type_

        /// <summary>
        /// Parses TYPE followed by one or more "Name : definition" entries up to END_TYPE. Each
        /// type is added through `AddQuietType` at the start of the next pass. The last type parsed
        /// is not added here and is handed to the caller through `ParTyp`.
        /// </summary>
        public bool ParseTypeBlock_Level1(ParserArguments arg, out STAbstractType ParTyp) {
            ParTyp = null;
            // Pairs with the `PopErrorFlag` in the final return. A block that does not start with
            // TYPE reports E088 and still reaches that return.
            arg.Errors.PushErrorFlag();

            if (arg.Tokens.it.Tekst.Equals("TYPE", StringComparison.CurrentCultureIgnoreCase)) {
                bool Odp = true;

                // Running out of tokens after TYPE is reported, but the loop is still entered.
                if (!arg.Tokens.NextTo())
                    arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);


                // The loop repeats until the current token is the keyword END_TYPE. The block must
                // therefore hold at least one type, because the first pass runs before this check.
                while (Odp) {
                    // A name that `AddQuietType` refuses is reported as already declared, using
                    // that type's own line and name.
                    if (ParTyp != null && !arg.AddQuietType(ParTyp))
                        return arg.Errors.ReportStandardError(ParTyp.fSrcLineOffset, STStandardErrors.seAlreadyDeclared, ParTyp.Nazwa);
                    string ss = "";
                    // TypName : ...
                    if (arg.Tokens.it.Typ == STTokenType.ttIdentifier) {
                        ss = arg.Tokens.it.Tekst;
                        if (!arg.Tokens.NextTo(STTokenType.ttOperator, ":"))
                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E074);
                        else if (!ParseImplementationType(ss, out ParTyp, arg, true))
                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E086);
                    }
                    else
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E087);

                    // A struct type is accepted without a trailing ';', and a ';' after it is
                    // skipped in VC mode.
                    if (ParTyp.TypeCat == STTypeCat.tcStructType) {
                        if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing) && (arg.Tokens.it.Typ == STTokenType.ttDelimiter) && (arg.Tokens.it.Tekst.Equals(";")))
                            arg.Tokens.NextTo();
                    }
                    else if ((arg.Tokens.it.Typ != STTokenType.ttDelimiter) && !arg.Tokens.it.Tekst.Equals(";") && arg.Tokens.NextTo()) {
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E07A, arg.Tokens.it.Tekst));
                    }

                    // Consumes the separating ';'. If nothing follows it, an unexpected end of
                    // file is reported.
                    if ((arg.Tokens.it.Typ == STTokenType.ttDelimiter) && arg.Tokens.it.Tekst.Equals(";")) {
                        if (!arg.Tokens.NextTo())
                            return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                    }

                    // Zwraca true dla t_Data... dla END_TYPE - false
                    Odp = !(arg.Tokens.it.Typ == STTokenType.ttKeyword && arg.Tokens.it.Tekst.Equals("END_TYPE", StringComparison.CurrentCultureIgnoreCase));

                }
                // Steps past END_TYPE, and in VC mode past a ';' that follows it.
                arg.Tokens.NextTo();

                if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing) && (arg.Tokens.it.Typ == STTokenType.ttDelimiter) && (arg.Tokens.it.Tekst.Equals(";")))
                    arg.Tokens.NextTo();

            }
            else
                arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E088);

            return ((!arg.Errors.PopErrorFlag()));
        }
        #endregion
        #region library

        /// <summary>
        /// Handles a library import given as string parts. The first part without a ':' is the
        /// expected library name. The other parts are "key:value" pairs with case-insensitive keys,
        /// where a repeated key produces a warning and the first value is kept. The named file is
        /// then loaded, checked and trimmed to the requested members.
        /// </summary>
        public bool ParseLibraryDirective(string[] imp_dir, ParserArguments arg) {
            // Stays at its default value unless a timestamp parses into a valid `DateTime`. A
            // timestamp is only compared with the library's when one was given.
            DateTime tm = default(DateTime);
            arg.Errors.PushErrorFlag();

            string fname, filename, vars, funs, fblks, prgs, timestamp;
            fname = filename = vars = funs = fblks = prgs = timestamp = null;
            // -1 means no version was seen. It is also compared with the library's stamp, so a
            // missing version still warns whenever the two differ.
            int betastamp = -1;
            for (int i = 0; i < imp_dir.Length; i++) {
                string s = imp_dir[i];
                if (string.IsNullOrEmpty(s))
                    continue;
                // A part after the first that has no ':' uses the whole string as its key.
                int idoff = s.IndexOf(':');
                if (idoff == -1) {
                    if (i == 0) {
                        fname = s;
                        continue;
                    }
                    idoff = s.Length;
                }
                string id = s.Substring(0, idoff);
                string ss;
                switch (id.ToLower()) {
                    case "filename":
                        // The duplicate check uses `IsNullOrEmpty`, so an empty first value lets a
                        // later one take its place. The `version` key checks the -1 sentinel
                        // instead.
                        if (!String.IsNullOrEmpty(filename)) {
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02F, id));
                            continue;
                        }
                        filename = s.Substring(idoff + 1).Trim();
                        // Every leading and trailing single quote is removed, so "''abc'" becomes
                        // "abc".
                        while (filename.StartsWith("'"))
                            filename = filename.Substring(1);
                        while (filename.EndsWith("'"))
                            filename = filename.Substring(0, filename.Length - 1);
                        continue;
                    case "version":
                        if (betastamp != -1) {
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02F, id));
                            continue;
                        }
                        ss = s.Substring(idoff + 1).Trim();
                        while (ss.StartsWith("'"))
                            ss = ss.Substring(1);
                        while (ss.EndsWith("'"))
                            ss = ss.Substring(0, ss.Length - 1);
                        // Each numeric part fills the next byte from the top, starting at bit 24.
                        // For example, "1.2.3" gives 1<<24 | 2<<16 | 3<<8 = 16909056. Empty parts
                        // are skipped without using a slot, and non-numeric parts are warned about
                        // and skipped too.
                        string[] t = ss.Split('.');
                        int p = 24;
                        betastamp = 0;
                        for (int k = 0; k < t.Length; k++) {
                            if (string.IsNullOrEmpty(t[k]))
                                continue;
                            int m;
                            if (int.TryParse(t[k], out m)) {
                                betastamp |= (m << p);
                                p -= 8;
                                continue;
                            }
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W030, t[k]));
                        }
                        continue;
                    case "vars":
                        if (!String.IsNullOrEmpty(vars)) {
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02F, id));
                            continue;
                        }
                        vars = s.Substring(idoff + 1).Trim();
                        continue;
                    case "funs":
                        if (!String.IsNullOrEmpty(funs)) {
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02F, id));
                            continue;
                        }
                        funs = s.Substring(idoff + 1).Trim();
                        continue;
                    case "fblks":
                        if (!String.IsNullOrEmpty(fblks)) {
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02F, id));
                            continue;
                        }
                        fblks = s.Substring(idoff + 1).Trim();
                        continue;
                    case "prgs":
                        if (!String.IsNullOrEmpty(prgs)) {
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02F, id));
                            continue;
                        }
                        prgs = s.Substring(idoff + 1).Trim();
                        continue;
                    case "timestamp":
                        if (!String.IsNullOrEmpty(timestamp)) {
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02F, id));
                            continue;
                        }
                        timestamp = s.Substring(idoff + 1).Trim();
                        while (timestamp.StartsWith("'"))
                            timestamp = timestamp.Substring(1);
                        while (timestamp.EndsWith("'"))
                            timestamp = timestamp.Substring(0, timestamp.Length - 1);
                        // Up to seven fields are split on '.', '-' and ':' and passed to
                        // `DateTime` in constructor order. A missing or non-numeric field is
                        // warned about and set to 1 for the first three and 0 for the rest. A
                        // combination `DateTime` rejects only produces a warning.
                        int[] tt = new int[7];
                        string[] oo = timestamp.Split(new char[] { '.', '-', ':' });
                        for (int j = 0; j < tt.Length; j++) {
                            bool ok = false;
                            if (j < oo.Length && !string.IsNullOrEmpty(oo[j]))
                                ok = int.TryParse(oo[j], out tt[j]);
                            if (!ok) {
                                arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W031, (j < oo.Length) ? oo[j] : ""));
                                tt[j] = (j < 3) ? 1 : 0;
                            }
                        }
                        try {
                            tm = new DateTime(tt[0], tt[1], tt[2], tt[3], tt[4], tt[5], tt[6]);
                        }
                        catch (ArgumentOutOfRangeException) {
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W031, timestamp));
                        }
                        continue;
                    // An unknown key produces warning W032, and the loop goes on to the next part.
                    default:
                        arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W032, s));
                        break;
                }
            }

            // Both the library name and the file name are required. A missing one fails before any
            // file is loaded.
            if (string.IsNullOrEmpty(fname))
                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E089));

            if (string.IsNullOrEmpty(filename))
                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E08A));

            STLibrary lib = new STLibrary();
            // Loads the library for browsing and adds it to the global root, where it can replace
            // an entry. A differing name or version stamp, or a given timestamp that does not
            // match `CreatedStamp`, only produces a warning.
            if (lib.LoadBrowseAppLibrary(filename, arg.Errors, null)) {
                if (!arg.GlobalRoot.AddOrReplaceLib(lib))
                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E08B, lib.PNazwa, lib.Lib_DiskFileName));

                if (!lib.PNazwa.Equals(fname, StringComparison.CurrentCultureIgnoreCase))
                    arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W033, fname, lib.PNazwa, lib.Lib_DiskFileName));
                if (lib.MyVersionStamp != betastamp)
                    arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W034, betastamp, lib.MyVersionStamp, lib.Lib_DiskFileName));
                if (!(string.IsNullOrEmpty(timestamp)) && lib.CreatedStamp != tm)
                    arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W035, STUtils.DateTimeToString(tm), STUtils.DateTimeToString(lib.CreatedStamp), lib.Lib_DiskFileName));

                // Gathers the members listed under vars, funs, fblks and prgs. An unknown name is
                // reported with E08C. A member of the wrong kind is reported with E08D but is
                // still kept.
                List<STIdentifier> additional_blocks = new List<STIdentifier>();
                if (!String.IsNullOrEmpty(vars)) {
                    // The list is split on commas, and blank or whitespace-only entries are
                    // skipped. The three lists below are handled the same way.
                    foreach (string s in vars.Split(',')) {
                        string ss = s;
                        if (string.IsNullOrEmpty(ss))
                            continue;
                        ss = ss.Trim();
                        if (String.IsNullOrEmpty(ss))
                            continue;
                        STIdentifier var = lib.QueryMemberName(ss);
                        if (var == null)
                            arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E08C, ss));
                        else {
                            if (var.TypeCat != STTypeCat.tcVariable)
                                arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E08D, var.PNazwa));

                            additional_blocks.Add(var);
                        }
                    }
                }
                if (!String.IsNullOrEmpty(funs)) {
                    foreach (string s in funs.Split(',')) {
                        string ss = s;
                        if (string.IsNullOrEmpty(ss))
                            continue;
                        ss = ss.Trim();
                        if (String.IsNullOrEmpty(ss))
                            continue;
                        STIdentifier fun = lib.QueryMemberName(ss);
                        if (fun == null)
                            arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E08C, ss));
                        else {
                            if (fun.TypeCat != STTypeCat.tcUserFunction)
                                arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E08D, fun.PNazwa));

                            additional_blocks.Add(fun);
                        }
                    }
                }
                if (!String.IsNullOrEmpty(fblks)) {
                    foreach (string s in fblks.Split(',')) {
                        string ss = s;
                        if (string.IsNullOrEmpty(ss))
                            continue;
                        ss = ss.Trim();
                        if (String.IsNullOrEmpty(ss))
                            continue;
                        STIdentifier blk = lib.QueryMemberName(ss);
                        if (blk == null) {
                            arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E08C, ss));
                        }
                        else {
                            if (blk.TypeCat != STTypeCat.tcFunctionBlock)
                                arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E08D, blk.PNazwa));

                            additional_blocks.Add(blk);
                        }
                    }
                }
                if (!String.IsNullOrEmpty(prgs)) {
                    foreach (string s in prgs.Split(',')) {
                        string ss = s;
                        if (string.IsNullOrEmpty(ss))
                            continue;
                        ss = ss.Trim();
                        if (String.IsNullOrEmpty(ss))
                            continue;
                        STIdentifier prg = lib.QueryMemberName(ss);
                        if (prg == null)
                            arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E08C, ss));
                        else {
                            if (prg.TypeCat != STTypeCat.tcProgram)
                                arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E08D, prg.PNazwa));

                            additional_blocks.Add(prg);
                        }
                    }
                }
                // Every array and struct type is kept as well. The pruning pass comes next, and
                // after it the trimmed library is loaded with the capability code from `arg`.
                additional_blocks.AddRange(lib.QueryMemberType(STTypeCat.tcArrayType, STTypeCat.tcStructType));
                // Unreference unused blocks to optimize array size
                for (int i = 0; i < lib.MembersCount; ) {
                    // A member is unregistered unless it was collected above or its name contains
                    // a '?'. `i` only advances when a member stays, so after a removal the same
                    // index is read again.
                    STIdentifier a = lib.GetMember(i);
                    if ((additional_blocks.IndexOf(a) == -1) && (a.Nazwa.IndexOf('?') == -1)) {
                        lib.UnregisterElement(a);
                    }
                    else
                        i++;
                }

                // Being writing space demanded by exported functions
                if (!lib.LoadAppLibrary(null, null, arg.Errors, arg.GetCapabilityCode()))
                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E08E, fname, lib.Lib_DiskFileName));
            }
            else
                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E08F, fname, lib.Lib_DiskFileName));

            // The result comes only from the popped error flag, so an E08C or E08D reported in the
            // member lists makes the result depend on that flag even when loading succeeded.
            return ((!arg.Errors.PopErrorFlag()));
        }
        #endregion
    }
}
