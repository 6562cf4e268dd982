/*
 * Splits a token list into top-level blocks and builds declarations from them. AutoILTokenDriver
 * walks the list one token at a time. TYPE, PROGRAM, FUNCTION_BLOCK, FUNCTION, VAR_GLOBAL and VAR
 * CONSTANT blocks go to their Parse*_Level1 routines, and the results are registered in
 * arg.GlobalRoot under arg.CurrentPrefix. Directives either change that prefix
 * (LIBRARY/END_LIBRARY) or are handed to ParseLibraryDirective and ParseTasksDirective. Before
 * each block is parsed, whitespace tokens are removed from parts of the shared token list. When
 * parsing fails, the driver either stops or skips ahead to the block's closing keyword, depending
 * on arg.AfterErrorSkipToNextSection.
 */
using System;
using System.Collections.Generic;
using PelleRa.Public;

//using Tokens = System.Collections.Generic.List<PelleRa.Public.BasicToken>;
using System.Windows.Forms;
//using PelleRa.SADlgForms;



namespace PelleRa.STComp05
{
    public partial class STParser
    {

        #region Podziały na bloki


        /// <summary>
        /// Wyszukuje bloki typu VAR_GLOBAL, TYPE, PROGRAM, FUNCTION_BLOCK, FUNCTION
        /// Analizuje je (wyodrebnia deklaracje typów, funkcji ...)
        /// </summary>
        public bool AutoILTokenDriver(ParserArguments arg)
        {

            // Holds the closing keyword of the block that failed to parse, so that error recovery
            // after the switch knows how far to skip. It is empty when recovery should move past
            // just one token.
            string finalversion = string.Empty; //wersja zakończenia bloku
            // The condition reads Lista.Count again on every pass because the block cases below
            // remove whitespace tokens from the same list the loop walks.
            while (arg.Tokens.nit < arg.Tokens.Lista.Count)
            {
                // Starts false on every pass. A token type that no case handles, or whitespace
                // outside IL mode, leaves it false and sends the token into the recovery path at
                // the end of the loop.
                bool oki = false;
                finalversion = string.Empty;
                switch (arg.Tokens.it.Typ)
                {
                    case STTokenType.ttWhiteSpace:
                        // Whitespace between blocks is skipped only when the default language is
                        // IL. In any other mode it falls through to recovery and is reported as an
                        // unexpected token.
                        if (arg.DefaultLangCode == SupportedLanguage.slIEC_IL)
                        {
                            arg.Tokens.NextTo();
                            oki = true;
                        }
                        break;
                    case STTokenType.ttKeyword:
                        // Keywords are matched after ToUpper, so "type" and "Type" both select the
                        // TYPE case.
                        switch(arg.Tokens.it.Tekst.ToUpper())
                        {
                            case "TYPE":
                            {
                                //szukaj do końca TYPE, analizuj
                                int itpoczatek = arg.Tokens.nit;
                                // Scans forward from the TYPE keyword itself to the first END_TYPE
                                // keyword and deletes every whitespace token on the way. The
                                // cursor (nit) is not moved, so parsing then starts at TYPE.
                                bool Kontynuowac = true;
                                bool znalezionoKoniec = false;
                                while (Kontynuowac)
                                {

                                    BasicToken ttemp = arg.Tokens.Lista[itpoczatek];
                                    if ((ttemp.Typ == STTokenType.ttKeyword)
                                    && (ttemp.Tekst.Equals("END_TYPE", StringComparison.CurrentCultureIgnoreCase)))
                                    {
                                        Kontynuowac = false;
                                        znalezionoKoniec = true;
                                    }
                                    // After RemoveAt the next token moves into the same index, so
                                    // the index is advanced only when the token is kept. For
                                    // [TYPE, ws, T, ws, END_TYPE] the indexes visited are 0, 1, 1,
                                    // 2, 2, 3 and the list ends as [TYPE, T, END_TYPE].
                                    if (ttemp.Typ == STTokenType.ttWhiteSpace)
                                    {
                                        // kill the whitespace
                                        arg.Tokens.Lista.RemoveAt(itpoczatek);
                                    }    
                                    else
                                    {
                                        itpoczatek++;
                                    }
                                    // Stops at the end of the list. The check below uses the
                                    // found flag, so an END_TYPE that is the last token still
                                    // closes the block.
                                    Kontynuowac = Kontynuowac && (itpoczatek < arg.Tokens.Lista.Count);

                                } //szukanie Endtype
                                // No END_TYPE before the end of the list: the method returns at
                                // once and no recovery is tried.
                                if (!znalezionoKoniec)
                                { // nie ma EndType w zasadzie
                                    return arg.Errors.ReportError(arg.Tokens.it.Pozycja, Messages.Parser_E068);
                                }
                                else
                                {
                                    // Clears the variable/type scratch state held in arg before
                                    // ParseTypeBlock_Level1 fills it again.
                                    arg.ClearVarTypes();
                                    oki = ParseTypeBlock_Level1(arg, out STAbstractType newtype);
                                    if (oki)
                                    { 
                                        // Extra types gathered in arg.OtherTypes while the block
                                        // was parsed are registered before the block's own type.
                                        // All of them are tagged with ST as their source language.
                                        if (arg.OtherTypes != null && arg.OtherTypes.Count > 0)
                                        {
                                            //bloki funkcji wewnętrzne
                                            foreach (STAbstractType at in arg.OtherTypes)
                                            {
                                                at.SourceLanguage = SupportedLanguage.slIEC_ST;
                                                arg.GlobalRoot.RegisterMemberInNamespaceEx(arg.CurrentPrefix, at,  arg.Errors, at.fSrcLineOffset);
                                            }
                                        }
                                        newtype.SourceLanguage = SupportedLanguage.slIEC_ST;
                                        arg.GlobalRoot.RegisterMemberInNamespaceEx(arg.CurrentPrefix, newtype,  arg.Errors, newtype.fSrcLineOffset);
                                    }
                                    else
                                    {
                                        // Marks the TYPE block as failed, so recovery seeks
                                        // END_TYPE and resumes after it.
                                        finalversion = "END_TYPE"; 
                                    }
                                    break; //od keyword
                                 } // parsuj blok typu
                            } //type
                        case "PROGRAM":
                            {
                                // Remembers where the PROGRAM keyword sits, because SeekToKeywords
                                // moves the cursor and parsing must restart here.
                                int itpoczatek = arg.Tokens.nit;
                                if (arg.Tokens.SeekToKeywords(new string[] { "END_PROGRAM" }))
                                { // mamy blok
                                    // Walks backward from the token before the one where the
                                    // search stopped down to (but not including) the PROGRAM
                                    // keyword. Going backward keeps RemoveAt from shifting any
                                    // index still to be visited.
                                    int it1 = arg.Tokens.nit - 1;
                                    bool keywordencountered = false;
                                    while (it1 > itpoczatek)
                                    {
                                        arg.Tokens.it = arg.Tokens.Lista[it1];
                                        if ((arg.Tokens.it.Typ == STTokenType.ttKeyword) && arg.Tokens.it.Tekst.Equals("END_VAR", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            // Once any END_VAR has been seen going backward, every
                                            // earlier whitespace token is removed. Whitespace in
                                            // the declaration part, up to the last END_VAR, is
                                            // stripped, while whitespace in the body after it is
                                            // kept. For [PROGRAM, ws, P, VAR, ws, x, END_VAR, ws,
                                            // LD] only the first two ws tokens are removed.
                                            keywordencountered = true;
                                        }
                                        if (arg.Tokens.it.Typ == STTokenType.ttWhiteSpace)
                                        {
                                            if (keywordencountered)
                                            {
                                                arg.Tokens.Lista.RemoveAt(it1);
                                            }
                                        }                                        
                                        it1--;
                                        
                                    }
                                    // The backward walk moved arg.Tokens.it through the block, so
                                    // both the index and the current token are reset to the
                                    // PROGRAM keyword before parsing.
                                    arg.Tokens.nit = itpoczatek;
                                    arg.Tokens.it = arg.Tokens.Lista[itpoczatek];
                                    oki = ParseProgramBlock_Level1(arg, out STProgram progr);
                                    if (oki)
                                    {
                                        // Program, function block and function objects built by
                                        // this driver are tagged as IL, unlike TYPE blocks, which
                                        // are tagged as ST.
                                        progr.SourceLanguage = SupportedLanguage.slIEC_IL;
                                        arg.GlobalRoot.RegisterMemberInNamespaceEx(arg.CurrentPrefix, progr, arg.Errors,  progr.fSrcLineOffset);

                                    }
                                    else
                                    {
                                        // On a parse failure, recovery skips to END_PROGRAM.
                                        finalversion = "END_PROGRAM";
                                    }

                                }
                                else
                                { // błąd nie ma EndProgram
                                    // No END_PROGRAM anywhere after this point: the driver stops
                                    // with an error and no recovery is tried.
                                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E069);                              
                                }

                                break;
                            } //PROGRAM

                        case "FUNCTION_BLOCK":
                            {
                                // Same preparation as for PROGRAM: find the closing keyword, strip
                                // whitespace up to the last END_VAR going backward, then rewind to
                                // the keyword and parse.
                                int itpoczatek = arg.Tokens.nit;

                                if (arg.Tokens.SeekToKeywords(new string[] { "END_FUNCTION_BLOCK" }))
                                { // mamy blok
                                    int it1 = arg.Tokens.nit - 1;
                                    bool keywordencountered = false;
                                    while (it1 > itpoczatek)
                                    {
                                        arg.Tokens.it = arg.Tokens.Lista[it1];
                                        if ((arg.Tokens.it.Typ == STTokenType.ttKeyword) && arg.Tokens.it.Tekst.Equals("END_VAR", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            keywordencountered = true;
                                        }
                                        if (arg.Tokens.it.Typ == STTokenType.ttWhiteSpace)
                                        {
                                            if (keywordencountered)
                                            {
                                                arg.Tokens.Lista.RemoveAt(it1);
                                            }
                                        }
                                        it1--;

                                    }
                                    arg.Tokens.nit = itpoczatek;
                                    arg.Tokens.it = arg.Tokens.Lista[itpoczatek];

                                    // Builds the function block from the rewound position. A
                                    // successful result is registered under the current prefix at
                                    // its recorded line offset.
                                    oki = ParseFunctionBlock_Level1(arg, out STFunctionBlock functionblock);
                                    if (oki)
                                    {
                                        functionblock.SourceLanguage = SupportedLanguage.slIEC_IL;
                                        arg.GlobalRoot.RegisterMemberInNamespaceEx(arg.CurrentPrefix, functionblock, arg.Errors,  functionblock.fSrcLineOffset);

                                    }
                                    else
                                    {
                                        finalversion = "END_FUNCTION_BLOCK";
                                    }

                                }
                                else
                                { // błąd nie ma END_FUNCTION_BLOCK
                                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E06A);
                                }

                                break;

                            } //Function_block
                        case "FUNCTION":
                            {
                                // Same preparation as for PROGRAM, bounded by END_FUNCTION.
                                int itpoczatek = arg.Tokens.nit;

                                if (arg.Tokens.SeekToKeywords(new string[] { "END_FUNCTION" }))
                                { // mamy blok
                                    int it1 = arg.Tokens.nit - 1;
                                    bool keywordencountered = false;
                                    while (it1 > itpoczatek)
                                    {
                                        arg.Tokens.it = arg.Tokens.Lista[it1];
                                        if ((arg.Tokens.it.Typ == STTokenType.ttKeyword) && arg.Tokens.it.Tekst.Equals("END_VAR", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            keywordencountered = true;
                                        }
                                        if (arg.Tokens.it.Typ == STTokenType.ttWhiteSpace)
                                        {
                                            if (keywordencountered)
                                            {
                                                arg.Tokens.Lista.RemoveAt(it1);
                                            }
                                        }
                                        it1--;

                                    }
                                    arg.Tokens.nit = itpoczatek;
                                    arg.Tokens.it = arg.Tokens.Lista[itpoczatek];

                                    oki = ParseUserFunction_Level1(arg, out STFunction funct);
                                    if (oki)
                                    {
                                        funct.SourceLanguage = SupportedLanguage.slIEC_IL;
                                        // Functions go through RegisterFunctionInNamespace instead
                                        // of RegisterMemberInNamespaceEx. On failure it gives
                                        // back, in nspc, the namespace named in the error.
                                        if (arg.GlobalRoot.RegisterFunctionInNamespace(arg.CurrentPrefix, funct, out string nspc))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            // A failed registration is reported, but oki stays
                                            // true, so no recovery skip happens and the loop goes
                                            // on with the next token. The error still makes the
                                            // final HasErrors check return false.
                                            arg.Errors.ReportErrorNUC(MessageEWHCodes.ewhc001C, string.Format(Messages.Parser_E05F, funct.Nazwa, nspc));
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // On a parse failure, recovery skips to END_FUNCTION.
                                        finalversion = "END_FUNCTION";
                                    }

                                }
                                else
                                { // błąd nie ma END_FUNCTION
                                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E06B);
                                }

                                break;

                            }
                        case "VAR_GLOBAL":
                            {
                                // Same forward whitespace scan as for TYPE, stopping at the first
                                // END_VAR keyword.
                                int itpoczatek = arg.Tokens.nit;
                                bool Kontynuowac = true;
                                bool znalezionoKoniec = false;
                                while (Kontynuowac)
                                {

                                    BasicToken ttemp = arg.Tokens.Lista[itpoczatek];
                                    if ((ttemp.Typ == STTokenType.ttKeyword)
                                    && (ttemp.Tekst.Equals("END_VAR", StringComparison.CurrentCultureIgnoreCase)))
                                    {
                                        Kontynuowac = false;
                                        znalezionoKoniec = true;
                                    }
                                    if (ttemp.Typ == STTokenType.ttWhiteSpace)
                                    {
                                        // kill the whitespace
                                        arg.Tokens.Lista.RemoveAt(itpoczatek);
                                    }
                                    else
                                    {
                                        itpoczatek++;
                                    }
                                    Kontynuowac = Kontynuowac && (itpoczatek < arg.Tokens.Lista.Count);

                                }
                                // An unclosed VAR_GLOBAL stops the driver with an error, without
                                // recovery.
                                if (!znalezionoKoniec)
                                {
                                    return arg.Errors.ReportError(arg.Tokens.it.Pozycja, Messages.Parser_E06C);
                                }
                                arg.ClearVarTypes();
                                // Global variables take their init flag from
                                // optEnable4ByteModeForArm, and BeginKeyword tells
                                // ParseVariableBlock_Level1 which opening keyword to expect.
                                arg.InitFlag = optEnable4ByteModeForArm;
                                arg.BeginKeyword = "VAR_GLOBAL";
                                oki = ParseVariableBlock_Level1(arg, 123);  //{123} dec, {0x7B} hex

                                if(oki)
                                {
                                    // Parsed global variables are merged into GlobalRoot. A merge
                                    // failure is reported but, as with function registration, does
                                    // not start a recovery skip.
                                    if (!arg.GlobalRoot.MergeGlobalVariables(arg))
                                    {
                                        arg.Errors.ReportErrorNUC(MessageEWHCodes.ewhc0017, Messages.Parser_E060);
                                        break;
                                    }

                                }
                                else
                                {
                                    finalversion = "END_VAR";
                                }                                
                                break;
                            }
                        case "VAR":
                            {

                                // At top level, VAR is accepted only when the next token's text is
                                // CONSTANT. Any other VAR block is reported and skipped up to
                                // END_VAR.
                                if (arg.Tokens.PeekNextTekst().Equals("CONSTANT", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Same forward whitespace scan to the first END_VAR as for
                                    // VAR_GLOBAL.
                                    int itpoczatek = arg.Tokens.nit;
                                    bool nise = true;
                                    bool znalezionoKoniec = false;
                                    while (nise)
                                    {
                                        BasicToken ttemp = arg.Tokens.Lista[itpoczatek];
                                        if ((ttemp.Typ == STTokenType.ttKeyword)
                                        && (ttemp.Tekst.Equals("END_VAR", StringComparison.CurrentCultureIgnoreCase)))
                                        {
                                            nise = false;
                                            znalezionoKoniec = true;
                                        }
                                        if (ttemp.Typ == STTokenType.ttWhiteSpace)
                                        {
                                            // kill the whitespace
                                            arg.Tokens.Lista.RemoveAt(itpoczatek);
                                        }
                                        else
                                        {
                                            itpoczatek++;
                                        }
                                        nise = nise && (itpoczatek < arg.Tokens.Lista.Count);
                                    }
                                    if (!znalezionoKoniec)
                                    {
                                        return arg.Errors.ReportError(arg.Tokens.it.Pozycja, Messages.Parser_E06C);
                                    }
                                    arg.ClearVarTypes();
                                    // VAR CONSTANT uses a fixed init flag of 4 and a different
                                    // block code from VAR_GLOBAL, but the result is merged into
                                    // the same global variable set.
                                    arg.InitFlag = 4;
                                    arg.BeginKeyword = "VAR";
                                    oki = ParseVariableBlock_Level1(arg, 67);  //{67} dec, {0x43} hex

                                    if (oki)
                                    {
                                        if (!arg.GlobalRoot.MergeGlobalVariables(arg))
                                        {
                                            arg.Errors.ReportErrorNUC(MessageEWHCodes.ewhc0017, Messages.Parser_E061);
                                            break;
                                        }

                                    }
                                    else
                                    {
                                        finalversion = "END_VAR";
                                    }
                                }
                                else
                                {
                                  // oki takes the value ReportError returns. With finalversion set
                                  // to END_VAR, recovery then seeks past the unsupported VAR
                                  // block.
                                  oki =  arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E062);
                                    finalversion = "END_VAR";
                                }
                                break;
                            }
                        default:
                            // Any other keyword at top level ends the driver at once with an error
                            // naming the keyword.
                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E063, arg.Tokens.it.Tekst));
                    }
                    break;    
                case STTokenType.ttDirective:
                    {
                        // Directives count as handled even when a LIBRARY name is invalid or the
                        // directive is unknown. Only IMPORT and TASKS can set oki to false.
                        oki = true;
                        if (CheckIsDirective(arg.Tokens.it, "IMPORT", true))
                        {
                            // Cuts a fixed-length prefix and the last two characters from the
                            // token text, leaving the directive body. The body is split into
                            // lines, and each non-empty line is trimmed, which also drops a
                            // trailing '\r'.
                            string tdir = arg.Tokens.it.Tekst.Remove(0, 10);
                            tdir = tdir.Remove(tdir.Length - 2, 2);
                            string[] import_table = tdir.Split('\n');
                            for (int i = 0; i < import_table.Length; i++)
                            {
                                if (!String.IsNullOrEmpty(import_table[i])) import_table[i] = import_table[i].Trim();
                            }
                            oki = ParseLibraryDirective(import_table, arg);
                            // The cursor is stepped back one token because the NextTo below and
                            // the NextTo in the empty-finalversion recovery path both advance.
                            // Together they end just past the directive, not one token further.
                            if (!oki && arg.AfterErrorSkipToNextSection) arg.Tokens.PrevTo();
                        }
                        else if (CheckIsDirective(arg.Tokens.it, "LIBRARY", true))
                        {
                            string potemp = arg.Tokens.it.Tekst.Remove(0, 11);
                            potemp = potemp.Remove(potemp.Length - 2, 2);
                            // Only a valid identifier opens a library prefix. An invalid name is
                            // reported, but later declarations are still registered under the
                            // unchanged prefix.
                            if (STUtils.IsValidIdentificatorName(potemp))
                            {
                                arg.EnterPrefix(potemp, true);
                            }
                            else
                            {
                                arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E064, potemp));
                            }
                        }
                        else if (CheckIsDirective(arg.Tokens.it, "END_LIBRARY", false))
                        {
                            // END_LIBRARY leaves the prefix that LIBRARY entered, so declarations
                            // after it are registered in the enclosing namespace.
                            arg.LeavePrefix(true);
                        }

                        else if (CheckIsDirective(arg.Tokens.it, "TASKS", true))
                        {
                            // As with IMPORT, a fixed-length prefix and the last two characters
                            // are removed, and the remaining lines go to ParseTasksDirective.
                            string tasktable = arg.Tokens.it.Tekst.Remove(0, 8);
                            tasktable = tasktable.Remove(tasktable.Length - 2, 2);
                            oki = ParseTasksDirective(tasktable, arg);
                           
                        }
                        else
                        {

                            // An unknown directive only produces a warning and is skipped.
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W024, arg.Tokens.it.Tekst));
                        }
                        // Every directive branch moves past the directive token here.
                        arg.Tokens.NextTo();

                        break;
                    }
                }
                // Recovery after a failed step. It is controlled by
                // arg.AfterErrorSkipToNextSection and by whether a closing keyword was recorded in
                // finalversion.
                if (!oki)
                {
                    if (arg.AfterErrorSkipToNextSection)
                    {
                        if(string.IsNullOrEmpty(finalversion))
                        {
                            // Keywords and directives are not reported again here, because their
                            // own case has already reported the error. Anything else, such as
                            // stray whitespace in ST mode, gets an unexpected-token error.
                            if((arg.Tokens.it.Typ != STTokenType.ttDirective) && (arg.Tokens.it.Typ != STTokenType.ttKeyword))
                            {
                                arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E065, arg.Tokens.it.Tekst));
                            }
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, Messages.Parser_W025);
                            // With no closing keyword known, recovery moves past exactly one token
                            // and tries again.
                            arg.Tokens.NextTo();
                        }
                        else
                        {
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W026, finalversion));
                            // Skips to the recorded closing keyword and then past it. When VC
                            // parsing is enabled in TokenizerFlags, a ';' right after the keyword
                            // is also consumed.
                            if(arg.Tokens.SeekToKeywords(new string[] { finalversion }))
                            {
                                arg.Tokens.NextTo();
                                if(CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing) && (arg.Tokens.it.Typ == STTokenType.ttDelimiter) && (arg.Tokens.it.Tekst.Equals(";")))
                                {
                                    arg.Tokens.NextTo();
                                }
                            }
                            else
                            {
                                // The closing keyword cannot be found during recovery, so the
                                // driver stops.
                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E066, finalversion));
                            }
                        }
                    }
                    else
                    {
                        // Without skip-on-error, the first failure ends the driver with an error
                        // naming the current token.
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E067, arg.Tokens.it.Tekst));
                    }
                    
                }

            }
            // Reaching the end of the list is not success on its own: any error reported during
            // the pass, including the ones that did not stop the loop, makes the result false.
            return !(arg.Errors.HasErrors());
        }
        #endregion //Podziały na bloki





        /// <summary>
        /// Parses the TASKS directive: task definition, loop parameters and programs assigned to the task
        /// </summary>
        public virtual bool ParseTasksDirective(string dir,  ParserArguments arg)
        {
            // The directive body is split on both '\n' and '\r', so CRLF line endings produce
            // empty entries, which the trim and length checks below skip. Lines are handled in
            // order, and a single task object builds up across them.
            string[] tasktable = dir.Split(new char[] { '\n', '\r' });
            STTask newtask = null;
            for (int k = 0; k < tasktable.Length; k++)
            {
                string tline = tasktable[k];
                if (tline == null)
                { continue; }
                tline = tline.Trim();
                if (tline.Length == 0)
                { continue; }
                // The first ".TASK name" line creates the task. Any later .TASK line only raises a
                // warning, and that name is ignored, so one directive describes at most one task.
                if (tline.StartsWith(".TASK "))
                {
                    string tasktemp = tline.Substring(6);
                    tasktemp = tasktemp.Trim();
                    if (newtask == null)
                    {
                        newtask = new STTask();
                        newtask.Nazwa = tasktemp;
                    }
                    else
                    {
                        arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W027, tasktemp));
                    }

                    continue;
                }
                // A .LOOPPARAM line before .TASK is an error that ends the directive.
                if (tline.StartsWith(".LOOPPARAM "))
                {
                    if (newtask == null)
                    {
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E06D);
                    }
                    // The line is split on spaces, and only non-empty pieces advance l. Piece 0 is
                    // ".LOOPPARAM" itself, piece 1 is the task type, piece 2 is the time interval,
                    // and further pieces are ignored. ".LOOPPARAM  1 100" gives TaskType 1 and
                    // TimeInterval 100.
                    string[] taskparam = tline.Split(new char[] { ' ', '\r', '\n' });
                    int l = 0;
                    foreach (string tpar in taskparam)
                    {
                        if (string.IsNullOrEmpty(tpar))
                        { continue; }
                        switch (l)
                        {
                            case 1: //task type param 
                                {
                                    // When int.TryParse fails it still writes 0 to the field, so a
                                    // bad value leaves TaskType 0 along with the warning.
                                    if (!int.TryParse(tpar, out newtask.TaskType))
                                    {
                                        arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, String.Format(Messages.Parser_W028, tpar));

                                    }
                                    break;
                                }
                            case 2: //time interval for cyclic task
                                {
                                    // A non-numeric interval likewise sets TimeInterval to 0 and
                                    // warns.
                                    if (!int.TryParse(tpar, out newtask.TimeInterval))
                                    {
                                        arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, String.Format(Messages.Parser_W028, tpar));

                                    }
                                    break;
                                }
                        }
                        l++;

                    }
                    continue;
                }
                // Unlike the StartsWith checks, which are case-sensitive, .END_TASK is matched
                // ignoring case. The task is registered here, so a task without this line is never
                // registered.
                if(tline.Equals(".END_TASK", StringComparison.OrdinalIgnoreCase))
                {
                    if(newtask!= null)
                    {
                        // newtask is not cleared after registration, so program lines after
                        // .END_TASK are still added to the same task object.
                        if(!(arg.GlobalRoot.RegisterMemberInNamespace(arg.CurrentPrefix, newtask)))
                        {
                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E06E, newtask.PNazwa));
                        }
                    }
                    else
                    {
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E06D);
                    }
                    continue;
                }
                // Any other line starting with '.' is warned about and skipped.
                if (tline.StartsWith("."))
                {
                    //to jakaś inna dyrektywa
                    arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu,string.Format(Messages.Parser_W029, tline));
                    // ignoruj go
                    continue;
                }
                else
                {
                    STProgram proglookedup;
                    // Every remaining line is treated as a program name and looked up in
                    // GlobalRoot as a program, so it can only resolve to a program that is already
                    // registered there.
                    STIdentifier stid = arg.GlobalRoot.QueryGlobalNameType(tline, out int errcode, STTypeCat.tcProgram);
                    switch (errcode)
                    {
                        // Code 0 means the name was found. Code 2 and every other non-zero code,
                        // including 1, end the directive with their own error messages.
                        case 0:
                            proglookedup = stid as STProgram;
                            break;
                        case 1:
                        default:
                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E070, tline));
                        case 2:
                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E06F, tline));
                    }
                    // A program line before any .TASK line is an error that names the program.
                    if (newtask != null)
                    {
                        newtask.AddProgram(tline, proglookedup);
                    }
                    else
                    {
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E071, proglookedup.PNazwa));
                    }

                    continue;
                }
            }
            // After all lines: no task gives a warning, and a task that lists no programs gives a
            // different warning. Neither makes the method fail.
            if (newtask == null)
            {
                arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, Messages.Parser_W02A);
            }
            else
            {
                if(newtask.CallProgram.Count == 0)
                {
                    arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02B,newtask.PNazwa));
                }
            }

            // Problems that do not return early, such as bad loop parameters, unknown dot lines, a
            // second .TASK or an empty task, leave the result true with only warnings reported.
            return true;
        }
    } //STParser
} //namespace
