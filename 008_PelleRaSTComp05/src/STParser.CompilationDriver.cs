/*
 * Runs the front and middle stages of the compiler over ST or IL source.
 * PrepareCompilationArguments builds the ParserArguments state, and DoCompilationProcess then
 * tokenizes ST text and runs the stages in a fixed order on that state. AutoParseILString does
 * both jobs in one call for IL text. AutoTokenDriver does the top-level scan: optional pre-passes
 * lift TYPE and VAR_GLOBAL blocks out of the token list, then a main pass walks declarations and
 * directives and registers what it parses in GlobalRoot under the current prefix. Every step
 * shares the token cursor (nit and it), CurrentPrefix and the Errors list held in ParserArguments.
 */
using PelleRa.Public;
using System;
using System.Collections.Generic;

namespace PelleRa.STComp05
{
    public partial class STParser
    {
        /// <summary>
        /// Builds the argument object that DoCompilationProcess consumes. Result is true only when
        /// the elementary types were registered and the VM descriptor data loaded. The object is
        /// returned in every case, even after a failure, so the caller can read ret.Errors.
        /// </summary>
        public ParserArguments PrepareCompilationArguments(string VMDescriptor, out bool Result, string SourceFile, int ExtraParams, int TokenizerParams, int OptimizeLevel, int GeneratorParams)
        {
            ParserArguments ret = GetDefaultParserArgumentsInstance();

            // The flags are copied before the try block, so they are set even when a later step
            // throws.
            ret.TokenizerFlags = TokenizerParams;
            ret.OptimizeLevel = OptimizeLevel;
            ret.GeneratorFlags = GeneratorParams;

            try
            {
                ret.SourceInfo = new SrcCodeInfo(SrcCodeInfo.SourceType.stCodeFile);
                ret.SourceInfo.NazwaPliku = SourceFile;
                ret.CurrentPrefix = fDefNamespace;

                ret.OtherFlags = ExtraParams;

                // this settings should handle assembly code compatible with PelleRa
                ret.AllowNestedComments = CPD_Objs.HasBitSet(TokenizerParams, optIncludeOldObjectMap);

                // An FPGA context is created only when this option bit is set; otherwise the field
                // keeps whatever the default instance gave it.
                if (CPD_Objs.HasBitSet(ExtraParams, optEnableFPGAModifications))
                {
                    ret.FPGAContext = new FPGAParserArguments();
                }

                // Elementary types go into GlobalRoot first, so the descriptor loading below works
                // on a root that already knows them; if this fails, the descriptor is not loaded
                // at all.
                Result = RegisterElementaryTypes(ret.GlobalRoot, ret.Errors);

                if (Result)
                {
                    string s;
                    // The string returned through s is not used here.
                    Result = LoadInitialDataEx2(VMDescriptor, ret, InternalCompilerConstants.ReqWMVerConf, out s);
                }

                // This runs whatever Result is, so even a failed setup leaves a concrete pointer
                // width; pw16bit is used only when the descriptor loading set none.
                if (ret.CompilerWidth == ParserArguments.PointerWidth.pwNotSet)
                {
                    // no relevant options have been set, so we will use 16-bit compatablilty mode
                    ret.CompilerWidth = ParserArguments.PointerWidth.pw16bit;
                }
            }
            catch (MaximumErrorsReachedException)
            {
                // Reaching the error limit anywhere in setup ends it here: Result becomes false
                // and one generic error with location 0 is appended. Other exception types are not
                // caught.
                Result = false;
                ret.Errors.Items.Add(new LocationInfo(0, Messages.Utils_E001, CompilerReport.crError));
            }

            return ret;
        }

        /// <summary>
        /// Runs the stages in order on arguments from PrepareCompilationArguments. Once Result is
        /// false, the &amp;= steps keep it false. In parse-only mode the stages from the library
        /// check through InitGlobalVariables_Level3 still run after a failure and can add their own
        /// errors. For example, if AutoTokenDriver fails with parse-only on,
        /// CheckLibraryDependencies, binding and variable layout still run, but the method returns
        /// false.
        /// </summary>
        public bool DoCompilationProcess(ParserArguments ret, string ParseStream)
        {
            // Flag 1 of OtherFlags selects parse-only mode. It does not affect token preparation,
            // conditional compilation or AutoTokenDriver, which run only while Result is still
            // true.
            bool ParseOnly = CPD_Objs.HasBitSet(ret.OtherFlags, 1);

            // 2. Tokenize the source code
            STTokenizer tokenizer = new STTokenizer(ret.TokenizerFlags);

            bool Result = true;

            try
            {
                // The second argument is the starting line; the embedded IL path in
                // AutoTokenDriver passes the directive's own line in the same place.
                ret.Tokens = tokenizer.TokenizeSTStream(ParseStream.ToCharArray(), 1);

                // Problems found in the tokens are written to ret.Errors; a false result skips
                // every stage up to the parse-only checks.
                Result = PrepareTokensBeforeParsing(ret.Tokens, ret.Errors);

                if (Result)
                {
                    // evaluate compiler directives for conditional compilation
                    Result = ProceedConditionalCompilation(ret);
                }

                // 3. Scan the source module for types and symbol definitions
                if (Result)
                {
                    Result = AutoTokenDriver(ret);
                }

                // This is the first step where ParseOnly matters. &= rather than = keeps an
                // earlier failure visible in the return value.
                if (Result || ParseOnly)
                {
                    // 3.5 In IL mode, perform scanning the pre-processed source code to resolve library dependecies
                    Result &= CheckLibraryDependencies(ret);
                }

                // 4. Translate instructions into the output bytecode
                if (Result || ParseOnly)
                {
                    // 4.1 Now, we know the symbols, set the bindng for struct members and external functions
                    Result &= AutoBind_Level2(ret);
                }

                // 5. Scan the source module for variables 
                if (Result || ParseOnly)
                {
                    // 5.1 Prepare actual struct and array types 
                    Result &= InitUserTypes_Arrays_Structs_Level2(ret);
                }

                if (Result || ParseOnly)
                {
                    // Default parameter values of function blocks are evaluated after user types
                    // are laid out and before global variable offsets are computed.
                    Result &= EvalDefautFunBlockParameters(ret);
                }

                // 5.2 Calculate the offset addresses for each variable and generate intialization code 
                if (Result || ParseOnly)
                {
                    Result &= InitGlobalVariables_Level3(ret);
                }

                // With this option the method returns here, before code generation, with whatever
                // Result the scan stages left, including false.
                if (CPD_Objs.HasBitSet(ret.OtherFlags, optStopParsingAfterScan))
                {
                    return Result;
                }

                if (Result)
                {
                    // Code generation, unused member removal and retain variables run only while
                    // Result is true, with or without parse-only mode.
                    Result &= GenerateVMASMCode_Level3(ret);
                }

                if (Result)
                {
                    Result = RemoveUnusedMemberVariables(ret);
                }

                if (Result)
                {
                    Result = AddRetainControlVariables(ret);
                }
            }
            catch (MaximumErrorsReachedException)
            {
                // Same handling as in PrepareCompilationArguments: the error limit ends
                // compilation with one generic error and a false result.
                Result = false;
                ret.Errors.Items.Add(new LocationInfo(0, Messages.Utils_E001, CompilerReport.crError));
            }

            return Result;
        }

        // WARNING - The AutoParseILString function does not evalute directive - only the AutoTokenDriver does!!
        public STParser.ParserArguments AutoParseILString(string ParseStream, string VMDescriptor, out bool Result, string SourceFile, int ExtraParams, int TokenizerParams)
        {
            // Builds the arguments from the plain constructor and fills Errors, GlobalRoot,
            // CaseItems, ILContext and DefinedSymbols itself. There is no try block here, so an
            // exception from any stage propagates to the caller. Each stage runs only if every
            // earlier one succeeded, and flag 1 and optStopParsingAfterScan are not checked.
            ParserArguments ret = new ParserArguments();

            ret.TokenizerFlags = TokenizerParams;

            // 2. Tokenize the source code
            STTokenizer tokenizer = new STTokenizer(TokenizerParams);
            // Tokenizing happens before the error list exists, so the tokenizer gets no error
            // list.
            ret.Tokens = tokenizer.TokenizeILStream(ParseStream.ToCharArray(), 1);

            // --- Now, it is the API to set up important data: ------------------
            ret.SourceInfo = new SrcCodeInfo(SrcCodeInfo.SourceType.stCodeFile);
            ret.SourceInfo.NazwaPliku = SourceFile;

            ret.CurrentPrefix = fDefNamespace;
            ret.Errors = new LocationList();
            ret.GlobalRoot = new IdentRoot();
            ret.CaseItems = new Stack<STParser.CaseSTLangItem>();
            ret.ILContext = new ILParserContext();
            // One register frame is opened before the IL driver runs; the embedded IL path in
            // AutoTokenDriver opens a new frame for each block instead.
            ret.ILContext.EnterNewRegisterFrame();

            ret.OtherFlags = ExtraParams;

            // this settings should handle assembly code compatible with PelleRa
            ret.AllowNestedComments = CPD_Objs.HasBitSet(TokenizerParams, optIncludeOldObjectMap);

            ret.DefaultLangCode = SupportedLanguage.slIEC_IL;
            // Width starts unset so that LoadInitialDataEx2 can choose it; the check below falls
            // back to 16-bit.
            ret.CompilerWidth = ParserArguments.PointerWidth.pwNotSet;

            // Starts with no defined symbols; this path does not run conditional compilation
            // anyway.
            ret.DefinedSymbols = new Dictionary<string, KeyValPair>();

            // --- end of API manipulation ---------------------------------------
            Result = RegisterElementaryTypes(ret.GlobalRoot, ret.Errors);

            if (Result)
            {
                string s;
                Result = LoadInitialDataEx2(VMDescriptor, ret, InternalCompilerConstants.ReqWMVerConf, out s);
            }

            if (ret.CompilerWidth == ParserArguments.PointerWidth.pwNotSet)
            {
                // no relevant options have been set, so we will use 16-bit compatablilty mode
                ret.CompilerWidth = ParserArguments.PointerWidth.pw16bit;
            }

            if (Result)
            {
                // IL tokens are prepared only after the descriptor has loaded, so an early failure
                // leaves them unprepared.
                Result = PrepareILTokensBeforeParsing(ret.Tokens, ret.Errors);
            }


            // 3. Scan the source module for types and symbol definitions
            if (Result)
            {
                Result = AutoILTokenDriver(ret);
            }

            if (Result)
            {
                // Unlike DoCompilationProcess, this is a plain assignment, since no parse-only
                // mode exists on this path.
                Result = CheckLibraryDependencies(ret);
            }

            // 4. Translate instructions into the output bytecode
            if (Result)
            {
                // 4.1 Now, we know the symbols, set the bindng for struct members and external functions
                Result = AutoBind_Level2(ret);
            }

            // 5. Scan the source module for variables 
            if (Result)
            {
                // 5.1 Prepare actual struct and array types 
                Result = InitUserTypes_Arrays_Structs_Level2(ret);
            }

            if (Result)
            {
                Result = EvalDefautFunBlockParameters(ret);
            }

            // 5.2 Calculate the offset addresses for each variable and generate intialization code 
            if (Result)
            {
                Result = InitGlobalVariables_Level3(ret);
            }

            // 6. Prepare the assembly code generating a byte code for VM
            if (Result)
            {
                Result = GenerateVMASMCode_Level3(ret);
            }

            if (Result)
            {
                Result = RemoveUnusedMemberVariables(ret);
            }

            if (Result)
            {
                Result = AddRetainControlVariables(ret);
            }

            // The arguments are returned even on failure; the caller learns the outcome from
            // Result and ret.Errors.
            return ret;
        }


        /// <summary>
        /// Top-level scan over arg.Tokens. It may run up to three passes over the list: a TYPE
        /// pre-pass and a VAR_GLOBAL pre-pass, each enabled by an OtherFlags bit, and then the main
        /// pass. Blocks that a pre-pass parses are cut out of the list, so the main pass never
        /// meets them. The return value comes from arg.Errors at the end, so errors from any pass
        /// make it false.
        /// </summary>
        public bool AutoTokenDriver(ParserArguments arg)
        {
            bool Result = true;

            // The prefix is saved because LIBRARY directives met in a pre-pass change it; it is
            // restored after each pre-pass.
            string ns = arg.CurrentPrefix;
            #region TYPE
            // scan for user types
            if (CPD_Objs.HasBitSet(arg.OtherFlags, optAllowForTYPEanywhere))
            {
                
                // Loops while the cursor is inside the list and the last cursor move succeeded; a
                // failed block parse does not stop it, because Result is reassigned from NextTo at
                // the bottom.
                while (Result && arg.Tokens.nit < arg.Tokens.Lista.Count)
                {
                    switch (arg.Tokens.it.Typ)
                    {
                        case STTokenType.ttKeyword:
                            if (arg.Tokens.it.Tekst.Equals("TYPE", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Start index of the TYPE block, used to cut it out once it has
                                // been parsed.
                                int ix = arg.Tokens.nit;

                                arg.ClearVarTypes();
                                Result = ParseTypeBlock_Level1(arg, out var t);
                                if (Result)
                                {
                                    // Extra types produced while parsing the block are registered
                                    // before the block's own type.
                                    if (arg.OtherTypes != null && arg.OtherTypes.Count > 0)
                                    {
                                        foreach (var ot in arg.OtherTypes)
                                        {
                                            ot.SourceLanguage = SupportedLanguage.slDefault;
                                            arg.GlobalRoot.RegisterMemberInNamespaceEx(arg.CurrentPrefix, ot, arg.Errors, ot.fSrcLineOffset);
                                        }
                                    }

                                    t.SourceLanguage = SupportedLanguage.slDefault;
                                    arg.GlobalRoot.RegisterMemberInNamespaceEx(arg.CurrentPrefix, t, arg.Errors, t.fSrcLineOffset);

                                    int ix2 = arg.Tokens.nit;
                                    // Removes the tokens from the TYPE keyword up to, but not
                                    // including, the token at the cursor after parsing. The cursor
                                    // is then set one before the cut, so NextTo lands on the first
                                    // token after it. Example: TYPE at 5, parsing leaves the
                                    // cursor at 12: tokens 5 to 11 go, the cursor is set to 4, and
                                    // NextTo moves to 5, which now holds former token 12.
                                    arg.Tokens.Lista.RemoveRange(ix, ix2 - ix); ;

                                    Result = arg.Tokens.SetNit(ix - 1);
                                }
                                else
                                {
                                    // A block that failed to parse is not removed, so the main
                                    // pass meets this TYPE keyword again and parses it a second
                                    // time.
                                    if (!arg.Tokens.SeekToKeywords("END_TYPE"))
                                    {
                                        arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E299);
                                    }
                                }
                            }
                            break;

                        case STTokenType.ttDirective:
                            if (CheckIsDirective(arg.Tokens.it, "LIBRARY", true))
                            {
                                // The first 11 and the last 2 characters of the directive text are
                                // stripped; what remains must be a valid identifier to become the
                                // new prefix.
                                string s = arg.Tokens.it.Tekst.Remove(0, 11);
                                s = s.Remove(s.Length - 2, 2);
                                if (STUtils.IsValidIdentificatorName(s))
                                {
                                    arg.EnterPrefix(s, true);
                                }
                                else
                                {
                                    arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E064, s));
                                }
                            }
                            else if (CheckIsDirective(arg.Tokens.it, "END_LIBRARY", false))
                            {
                                arg.LeavePrefix(true);
                            }

                            break;
                    }

                    // Result is reset here on every iteration, so the loop ends only when the
                    // cursor cannot move or runs past the list.
                    Result = arg.Tokens.NextTo();
                }

                // clean up
                arg.Tokens.AdjustToZeroItem();
                // Restores the prefix, so LIBRARY nesting seen in the pre-pass does not carry into
                // the next pass.
                arg.CurrentPrefix = ns;
            }
            #endregion

            // Failures in the TYPE pre-pass are kept only in arg.Errors, which the final HasErrors
            // check reads; the next pass starts afresh.
            Result = true;

            #region VAR_GLOBAL
            // scan for global variable definition blocks (VAR_GLOBAL)
            if (CPD_Objs.HasBitSet(arg.OtherFlags, optAllowForVAR_GLOBALanywhere))
            {
                while (Result && arg.Tokens.nit < arg.Tokens.Lista.Count)
                {
                    switch (arg.Tokens.it.Typ)
                    {
                        case STTokenType.ttKeyword:
                            if (arg.Tokens.it.Tekst.Equals("VAR_GLOBAL", StringComparison.CurrentCultureIgnoreCase))
                            {
                                int ix = arg.Tokens.nit;

                                arg.ClearVarTypes();
                                // InitFlag and BeginKeyword must be set before
                                // ParseVariableBlock_Level1 runs; these are the same values as in
                                // the main pass's VAR_GLOBAL case.
                                arg.InitFlag = optEnable4ByteModeForArm;
                                arg.BeginKeyword = "VAR_GLOBAL";
                                Result = ParseVariableBlock_Level1(arg, 123);
                                if (Result)
                                {
                                    // A failed merge is reported, but the block is still cut from
                                    // the list.
                                    if (!arg.GlobalRoot.MergeGlobalVariables(arg))
                                    {
                                        arg.Errors.ReportErrorNUC(MessageEWHCodes.ewhc0017, Messages.Parser_E060);
                                    }

                                    // remove global variables declaration block, so it would not be caught inside statements
                                    int ix2 = arg.Tokens.nit;
                                    arg.Tokens.Lista.RemoveRange(ix, ix2 - ix); ;
                                    // Same cut-and-rewind as in the TYPE pre-pass, so the loop's
                                    // NextTo lands on the first token after the removed block.
                                    Result = arg.Tokens.SetNit(ix - 1);
                                }
                                else
                                {
                                    // To recover from a failed block, the parser seeks its
                                    // END_VAR, or the start or end of a program unit if that comes
                                    // first.
                                    if (arg.Tokens.SeekToKeywords("END_VAR", "END_PROGRAM", "PROGRAM", "FUNCTION", "FUNCTION_BLOCK", "END_FUNCTION", "END_FUNCTION_BLOCK"))
                                    {
                                        if (arg.Tokens.it.Tekst.Equals("END_VAR", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            int ix2 = arg.Tokens.nit;
                                            // With END_VAR found, the whole failed block including
                                            // END_VAR is removed and the cursor is set to ix.
                                            arg.Tokens.Lista.RemoveRange(ix, ix2 - ix + 1);
                                            Result = arg.Tokens.SetNit(ix);
                                        }
                                        else
                                        {
                                            // If a unit keyword came before END_VAR, the block
                                            // stays in the list and the error names that keyword.
                                            arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E255, arg.Tokens.it.Tekst));
                                        }
                                    }
                                    else
                                    {
                                        arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E254);
                                    }
                                }
                            }
                            break;

                        case STTokenType.ttDirective:
                            if (CheckIsDirective(arg.Tokens.it, "LIBRARY", true))
                            {
                                string s = arg.Tokens.it.Tekst.Remove(0, 11);
                                s = s.Remove(s.Length - 2, 2);
                                if (STUtils.IsValidIdentificatorName(s))
                                {
                                    arg.EnterPrefix(s, true);
                                }
                                else
                                {
                                    arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E064, s));
                                }
                            }
                            else if (CheckIsDirective(arg.Tokens.it, "END_LIBRARY", false))
                            {
                                arg.LeavePrefix(true);
                            }

                            break;
                    }
                    // As in the TYPE pre-pass, the cursor move decides whether the loop goes on.
                    Result = arg.Tokens.NextTo();
                }

                // clean up
                arg.Tokens.AdjustToZeroItem();
                arg.CurrentPrefix = ns;
            }
            #endregion

            #region PROGRAM and FUNCTION, etc
            // parse the code
            string skipUpTo = String.Empty;
            // Main pass. Each iteration handles the token at the cursor; Result starts false so
            // each branch has to set it, and a false value after the switch triggers the recovery
            // at the end of the loop.
            while (arg.Tokens.nit < arg.Tokens.Lista.Count)
            {
                Result = false;

                skipUpTo = String.Empty;
                switch (arg.Tokens.it.Typ)
                {
                    #region KEYWORD
                    case STTokenType.ttKeyword:
                        // ToUpper makes keyword matching case-insensitive.
                        switch (arg.Tokens.it.Tekst.ToUpper())
                        {
                            // user type declaration
                            case "TYPE":
                                // With the TYPE pre-pass on, the blocks it parsed are already
                                // gone, so a TYPE met here is one that stayed in the list, such as
                                // a block that failed there. It gets a warning and is parsed
                                // again.
                                if (CPD_Objs.HasBitSet(arg.OtherFlags, optAllowForTYPEanywhere))
                                {
                                    arg.Errors.ReportWarningNUC(MessageEWHCodes.ewhc003E, Messages.Parser_W099);
                                }
                                arg.ClearVarTypes();

                                Result = ParseTypeBlock_Level1(arg, out STAbstractType t);
                                if (Result)
                                {
                                    if (arg.OtherTypes != null && arg.OtherTypes.Count > 0)
                                    {
                                        foreach (var ot in arg.OtherTypes)
                                        {
                                            ot.SourceLanguage = SupportedLanguage.slDefault;
                                            arg.GlobalRoot.RegisterMemberInNamespaceEx(arg.CurrentPrefix, ot, arg.Errors, ot.fSrcLineOffset);
                                        }
                                    }

                                    t.SourceLanguage = SupportedLanguage.slDefault;
                                    arg.GlobalRoot.RegisterMemberInNamespaceEx(arg.CurrentPrefix, t, arg.Errors, t.fSrcLineOffset);
                                }
                                else
                                {
                                    // On failure the recovery below skips to END_TYPE.
                                    skipUpTo = "END_TYPE";
                                }
                                break;

                            // program definition
                            case "PROGRAM":
                                Result = ParseProgramBlock_Level1(arg, out var y);
                                if (!Result)
                                {
                                    skipUpTo = "END_PROGRAM";
                                }
                                else
                                {
                                    y.SourceLanguage = SupportedLanguage.slIEC_ST;
                                    // Programs are registered under the current prefix, so a
                                    // LIBRARY directive before them decides their namespace.
                                    arg.GlobalRoot.RegisterMemberInNamespaceEx(arg.CurrentPrefix, y, arg.Errors, y.fSrcLineOffset);
                                }
                                break;

                            // function block definition
                            case "FUNCTION_BLOCK":
                                Result = ParseFunctionBlock_Level1(arg, out var fb);
                                if (!Result)
                                {
                                    skipUpTo = "END_FUNCTION_BLOCK";
                                }
                                else
                                {
                                    fb.SourceLanguage = SupportedLanguage.slIEC_ST;
                                    arg.GlobalRoot.RegisterMemberInNamespaceEx(arg.CurrentPrefix, fb, arg.Errors, fb.fSrcLineOffset);
                                }
                                break;

                            // function definition
                            case "FUNCTION":
                                Result = ParseUserFunction_Level1(arg, out var fu);
                                if (!Result)
                                {
                                    skipUpTo = "END_FUNCTION";
                                }
                                else
                                {
                                    fu.SourceLanguage = SupportedLanguage.slIEC_ST;
                                    // Functions use a separate registration that reports a
                                    // conflicting name through fext. A refused registration is
                                    // reported but leaves Result true, so parsing goes on.
                                    if (!arg.GlobalRoot.RegisterFunctionInNamespace(arg.CurrentPrefix, fu, out string fext))
                                    {
                                        arg.Errors.ReportErrorNUC(MessageEWHCodes.ewhc001C, string.Format(Messages.Parser_E05F, fu.Nazwa, fext));
                                    }
                                }
                                break;

                            // global variables declaration block
                            case "VAR_GLOBAL":
                                // Same reasoning as for TYPE: only blocks the VAR_GLOBAL pre-pass
                                // did not remove can reach this case.
                                if (CPD_Objs.HasBitSet(arg.OtherFlags, optAllowForVAR_GLOBALanywhere))
                                {
                                    arg.Errors.ReportWarningNUC(MessageEWHCodes.ewhc0033, Messages.Parser_W08C);
                                }
                                arg.ClearVarTypes();
                                arg.InitFlag = optEnable4ByteModeForArm;
                                arg.BeginKeyword = "VAR_GLOBAL";
                                Result = ParseVariableBlock_Level1(arg, 123);
                                if (Result)
                                {
                                    if (!arg.GlobalRoot.MergeGlobalVariables(arg))
                                    {
                                        arg.Errors.ReportErrorNUC(MessageEWHCodes.ewhc0017, Messages.Parser_E060);
                                    }
                                }
                                else
                                {
                                    skipUpTo = "END_VAR";
                                }
                                break;

                            case "VAR":
                                // At top level VAR is accepted only as VAR CONSTANT. The next
                                // token is read without moving the cursor.
                                string s = arg.Tokens.PeekNextTekst();
                                if (s.Equals("CONSTANT", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    arg.ClearVarTypes();
                                    arg.InitFlag = optEnable4ByteModeForArm | 0x0004;
                                    arg.BeginKeyword = "VAR";
                                    Result = ParseVariableBlock_Level1(arg, 3);
                                    if (Result)
                                    {
                                        // Constants are merged into the global variables like
                                        // VAR_GLOBAL, with their own error message when the merge
                                        // fails.
                                        if (!arg.GlobalRoot.MergeGlobalVariables(arg))
                                        {
                                            arg.Errors.ReportErrorNUC(MessageEWHCodes.ewhc0017, Messages.Parser_E061);
                                        }
                                    }
                                    else
                                    {
                                        skipUpTo = "END_VAR";
                                    }
                                }
                                else
                                {
                                    // Any other VAR block is an error. Result takes ReportError's
                                    // return value, and END_VAR is the recovery target if that
                                    // value is false.
                                    Result = arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E062);
                                    skipUpTo = "END_VAR";
                                }
                                break;

                            default:
                                // Any other keyword ends the driver at once, without the recovery
                                // below.
                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E063, arg.Tokens.it.Tekst));
                        }
                        break;
                    #endregion

                    #region DIRECTIVE
                    // directives
                    case STTokenType.ttDirective:
                        // Directives start out as successful; only the IMPORT and TASKS branches
                        // can set Result to false, while the other branches report problems and
                        // carry on.
                        Result = true;

                        #region IMPORT
                        if (CheckIsDirective(arg.Tokens.it, "IMPORT", true))
                        {
                            // After 10 leading and 2 trailing characters are stripped, the text is
                            // split into lines. Non-empty lines are trimmed, and empty entries
                            // stay in the array passed to ParseLibraryDirective.
                            string s = arg.Tokens.it.Tekst.Remove(0, 10);
                            s = s.Remove(s.Length - 2, 2);
                            string[] sa = s.Split(new char[] { '\n' });

                            for (int i = 0; i < sa.Length; i++)
                                if (!string.IsNullOrEmpty(sa[i]))
                                    sa[i] = sa[i].Trim();

                            Result = ParseLibraryDirective(sa, arg);
                            if (!Result && arg.AfterErrorSkipToNextSection)
                            {
                                // This balances the extra move made by recovery. Example:
                                // directive at k; PrevTo moves to k-1, NextTo below moves back to
                                // k, and the recovery's NextTo lands on k+1, the token right after
                                // the directive. Without it the cursor would end at k+2.
                                arg.Tokens.PrevTo();
                            }
                        }
                        #endregion
                        #region LIBRARY
                        else if (CheckIsDirective(arg.Tokens.it, "LIBRARY", true))
                        {
                            string s = arg.Tokens.it.Tekst.Remove(0, 11);
                            s = s.Remove(s.Length - 2, 2);
                            if (STUtils.IsValidIdentificatorName(s))
                            {
                                arg.EnterPrefix(s, true);
                            }
                            else
                            {
                                arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E064, s));
                            }
                        }
                        #endregion
                        #region END_LIBRARY
                        else if (CheckIsDirective(arg.Tokens.it, "END_LIBRARY", false))
                        {
                            arg.LeavePrefix(true);
                        }
                        #endregion
                        #region TASKS
                        else if (CheckIsDirective(arg.Tokens.it, "TASKS", true))
                        {
                            // Strips 8 leading and 2 trailing characters and hands the rest to
                            // ParseTasksDirective.
                            string s = arg.Tokens.it.Tekst.Remove(0, 8);
                            s = s.Remove(s.Length - 2, 2);
                            Result = ParseTasksDirective(s, arg);
                        }
                        #endregion
                        #region EMBEDDED_IL_MODE
                        else if (CheckIsDirective(arg.Tokens.it, "EMBEDDED_IL_MODE", false))
                        {
                            // tokenize the embedded assembly code 
                            STTokenizer tokenizer = new STTokenizer(arg.TokenizerFlags);

                            // The IL text is cut out of the directive by dropping 19 leading and 2
                            // trailing characters. It is tokenized starting at the directive's
                            // line, so IL errors point into the source.
                            string s = arg.Tokens.it.Tekst.Substring(19, arg.Tokens.it.Tekst.Length - 21);
                            // The main token list is saved because arg.Tokens is swapped for the
                            // IL tokens while the IL driver runs.
                            TokenList srct = arg.Tokens;
                            TokenList tkl = tokenizer.TokenizeILStream(s.ToCharArray(), arg.Tokens.it.LiniaKodu);

                            if (arg.ILContext == null)
                            {
                                arg.ILContext = new ILParserContext();
                            }
                            arg.ILContext.EnterNewRegisterFrame();
                            SupportedLanguage ccm = arg.DefaultLangCode;
                            // The default language is switched to IL for the block and restored
                            // afterwards.
                            arg.DefaultLangCode = SupportedLanguage.slIEC_IL;

                            bool ilResult = PrepareILTokensBeforeParsing(tkl, arg.Errors);
                            if (ilResult)
                            {
                                arg.Tokens = tkl;
                                ilResult = AutoILTokenDriver(arg);
                                // The swap happens only if IL token preparation succeeded, and the
                                // main list is put back right after the IL driver returns.
                                arg.Tokens = srct;
                            }

                            if (!ilResult)
                            {
                                // An IL failure is reported at the directive's line in the
                                // restored main list. Result stays true, so the main pass
                                // continues.
                                arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E256);
                            }

                            arg.DefaultLangCode = ccm;
                        }
                        #endregion
                        else
                        {
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W024, arg.Tokens.it.Tekst));
                        }
                        // Each directive branch ends with this single move. Keyword cases call no
                        // NextTo here, so in them the cursor moves only inside the parse routines
                        // they call.
                        arg.Tokens.NextTo();
                        break;
                        #endregion
                }
                // Recovery. Without AfterErrorSkipToNextSection the first failure ends the driver
                // with an error. With it, the current library prefix is left, and then either one
                // token is skipped or the cursor is moved past the section's end keyword.
                if (!Result)
                {
                    if (arg.AfterErrorSkipToNextSection)
                    {
                        arg.LeavePrefix(true);

                        if (String.IsNullOrEmpty(skipUpTo))
                        {
                            // With no end keyword to seek, a token that is neither a directive nor
                            // a keyword is reported too, and then one token is skipped.
                            if (arg.Tokens.it.Typ != STTokenType.ttDirective && arg.Tokens.it.Typ != STTokenType.ttKeyword)
                            {
                                arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E065, arg.Tokens.it.Tekst));
                            }
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, Messages.Parser_W025);
                            arg.Tokens.NextTo();
                        }
                        else
                        {
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W026, skipUpTo));
                            // Example: a FUNCTION that fails sets END_FUNCTION as the target; the
                            // cursor seeks it and steps past it, and then past a following ";"
                            // when the optEnableVCParsing tokenizer bit is set.
                            if (arg.Tokens.SeekToKeywords(skipUpTo))
                            {
                                arg.Tokens.NextTo();

                                if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing) &&
                                    arg.Tokens.it.Typ == STTokenType.ttDelimiter && arg.Tokens.it.Tekst.Equals(";"))
                                {
                                    arg.Tokens.NextTo();
                                }
                            }
                            else
                            {
                                // If the end keyword is never found, the driver stops here.
                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E066, skipUpTo));
                            }
                        }
                    }
                    else
                    {
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E067, arg.Tokens.it.Tekst));
                    }
                }
            }

            // The result is decided by the error list rather than by Result, so errors recorded in
            // the pre-passes, in registration calls or by recovery all make the driver fail.
            if (arg.Errors.HasErrors())
            {
                return false;
            }
            #endregion
            return true;
        }
    }
}
