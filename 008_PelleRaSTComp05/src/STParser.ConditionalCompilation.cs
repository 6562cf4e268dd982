/*
 * Filters a Structured Text token stream by conditional-compilation directives and evaluates the
 * constant expressions those directives carry, alongside helpers that rewrite array index brackets
 * into expression nodes and decode quoted character literals. ProceedConditionalCompilation walks
 * the tokens once, keeping a stack of branch conditions and copying only tokens from active
 * regions into a new list. DEFINE, VALUE, IF and IFDEF text is tokenized again and handed to
 * EvalDirectiveExpression, which exposes every defined symbol as a constant member of a throwaway
 * STProgram, builds an expression tree and folds it recursively through
 * EvalDirectiveExpressionTree. ConvertResultToBooleanValue turns any folded value into the true or
 * false that drives a branch. The symbol table arg.DefinedSymbols and the error sink arg.Errors
 * are the state these methods share, so a DEFINE affects only directives that come after it in the
 * stream.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;


namespace PelleRa.STComp05
{
	/// <summary>
	/// ST compiler class definition
	/// </summary>
	public partial class STParser
	{
        #region Constants
        /// <summary>
        /// ST Compiler version number
        /// </summary>
        public static int CompilerVersion = 266518;

        /// <summary>
        /// Default and VM system namespace names
        /// </summary>
        public static readonly string fDefNamespace = "$DEFAULT";
        /// <summary>
        /// Both names are matched case-insensitively against a type's parent namespace in
        /// EvalFriendlyTypeName, where a keyword type from either namespace is shown by its bare
        /// name.
        /// </summary>
        public static readonly string fVMSysNamespace = "$VMSYS";
        private static readonly string[] fsAllowDelim = new string[] { "(", ")", "," };

        /// <summary>
        /// Keyword sets for variable sections; each function set is a subset of the matching block
        /// set and leaves out VAR_IN_OUT and VAR_OUTPUT.
        /// </summary>
        private readonly string[] begin_fblk_var = new string[] { "VAR_INPUT", "VAR_IN_OUT", "VAR_OUTPUT" };
        private readonly string[] begin_fun_var = new string[] { "VAR_INPUT" };
        private readonly string[] all_var_mebers = new string[] { "VAR", "VAR_INPUT", "VAR_IN_OUT", "VAR_OUTPUT" };
        private readonly string[] fun_var_members = new string[] { "VAR", "VAR_INPUT" };
        #endregion


        #region nested arrays
        /// <summary>
        /// Collapses one bracketed index reference in toks into a single identifier token. labrk
        /// and rabrk are the positions of the opening and closing brackets, and the token just
        /// before labrk is taken as the array name. The indices between them are parsed into
        /// expression trees and hung under a new '[]' operator node, which is stored in NodeDict
        /// under the synthetic token's text. On success toks has shrunk by rabrk - labrk + 1 items.
        /// </summary>
        private bool PerformNestedArrayBracket(STIdentifier MasterID, TokenList toks,
                     STParser.ParserArguments arg, Dictionary<string, ExpressionNode> NodeDict,
                     int labrk, int rabrk)
        {
            // A separate argument set holds only the sub-tokens, so parsing the indices moves its
            // own cursor and leaves toks untouched; only the settings listed here are copied,
            // while errors and the original stream stay on arg.
            STParser.ParserArguments a = new STParser.ParserArguments();
            a.OtherFlags = arg.OtherFlags;
            a.TokenizerFlags = arg.TokenizerFlags;
            a.CurrentPrefix = arg.CurrentPrefix;
            a.SourceInfo = arg.SourceInfo;
            a.CompilerWidth = arg.CompilerWidth;
            a.GeneratorFlags = arg.GeneratorFlags;

            // Takes the tokens strictly between the brackets and rewinds the copy to its first
            // item; for 'arr [ i , j ]' with labrk 1 and rabrk 5 this is 'i , j'.
            a.Tokens = toks.CloneSubTokens(labrk + 1, rabrk - 1);
            a.Tokens.AdjustToZeroItem();

            // A bracket at position 0 has no preceding token to name the array, so E125 is
            // reported against the first token's line; the check comes after the clone, which is
            // therefore made even in this case.
            if (labrk == 0)
                return arg.Errors.ReportError(toks.Lista[0].LiniaKodu,
                      Messages.Parser_E125);

            // The synthetic name is '?' followed by the array token's text and the result of
            // STUtils.NameVarOp for '[]', so 'arr' becomes '?arr' plus that suffix; it keeps the
            // array token's position and source line for error reporting.
            BasicToken pTok = toks.Lista[labrk - 1];
            BasicToken nArray = new BasicToken(
               $"?{pTok.Tekst}{STUtils.NameVarOp("[]")}",
               STTokenType.ttIdentifier, pTok.Pozycja);
            nArray.LiniaKodu = pTok.LiniaKodu;

            // The node starts from the array token, gets a copy of that token as its first child
            // and then has its Data relabelled as the '[]' operator, so the children after the
            // first are the index expressions in order.
            ExpressionNode nArrayN = new ExpressionNode(pTok);
            nArrayN.Nodes.Add(new BasicToken(pTok));

            // SecondItemPtr keeps the synthetic token that will stand in the token list, linking
            // the node to its replacement.
            nArrayN.SecondItemPtr = nArray;

            nArrayN.Data.Tekst = "[]";
            nArrayN.Data.Typ = STTokenType.ttOperator;

            while (a.Tokens.nit < a.Tokens.Lista.Count)
            { //inner loop to get all following expressions - indexes specifier
                // ParseExpression reads the next index expression from the sub-tokens and reports
                // in i how it stopped; a value of 0 or 1 means an expression was read, only 0 may
                // be followed by a comma that starts another index, and 1 ends the loop after this
                // index.
                TokenList b = ParseExpression(a, out int i);
                if ((i == 0 || i == 1) && CreateExpressionTree(MasterID, b, arg, out ExpressionNode r))
                {
                    r.Parent = nArrayN;
                    nArrayN.Nodes.Add(r);
                    // After a comma there must be another token, so 'arr[i,]' fails with E127.
                    // Without a comma the sub-list must be used up: a leftover token after the
                    // last index ends in E128, while 'arr[i]' simply breaks out of the loop.
                    if (i == 0 && a.Tokens.it.Tekst.Equals(",",
                           StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!a.Tokens.NextTo())
                            return arg.Errors.ReportError(a.Tokens.it.LiniaKodu, Messages.Parser_E127);
                    }
                    else
                    {
                        if (!a.Tokens.NextTo()) break;
                        else return arg.Errors.ReportError(MasterID.fSrcLineOffset, Messages.Parser_E128);
                    }
                }
                else if (i == 0 || i == 1)
                {
                    // An expression was read but no tree could be built from it, which is reported
                    // as E126 on the master identifier's source line.
                    return arg.Errors.ReportError(MasterID.fSrcLineOffset, Messages.Parser_E126);
                }
                if (i == 1) break;
            } // cp_while - parsing index specifiers inside single array reference

            // Registers the finished node under the synthetic text, which is what the caller finds
            // in the token list in place of the bracketed tokens.
            NodeDict.Add(nArray.Tekst, nArrayN);

            // Each RemoveAt(labrk) shifts the next token down, so the loop runs rabrk - labrk + 1
            // times and removes exactly the bracketed span; in the example above five removals
            // leave 'arr' at position 0, which is then replaced by the synthetic token.
            for (int i = labrk; i <= rabrk; i++) toks.Lista.RemoveAt(labrk);
            toks.Lista[labrk - 1] = nArray;

            return true;
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Parses a character literal that may carry a type prefix before '#'. Without '#' the
        /// whole string goes to ParseSTASCIICharacter. With it, the prefix must name a basic type
        /// known to GlobalRoot, otherwise r is 0 and the result false, and a null GlobalRoot fails
        /// the same way. The prefix is only checked, and the text after the first '#' is decoded
        /// alone, so with a known type T the input T#'A' yields 65; a failed decode leaves r at -1.
        /// </summary>
        public static bool ParseSingleASCIIChar(string s, out int r, IdentRoot GlobalRoot)
        {
            int i = s.IndexOf('#');
            if (i < 0)
            {
                return ParseSTASCIICharacter(s, out r);
            }
            else
            {   // this is the new ASCII SPEC='<ONE_CHAR>' '#' 'ASCII_VALUE'
                // check if SPEC is valid
                string tsp = s.Substring(0, i);
                STAbstractType spec_type = null;
                if (GlobalRoot != null)
                    spec_type = GlobalRoot.GetBasicType(tsp);
                if (spec_type == null)
                { r = 0; return false; }
                s = s.Remove(0, i + 1);
                if (ParseSTASCIICharacter(s, out r))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Used to parse encapsulated ASCII characters from input strings
        /// </summary>
        /// <param name="s"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public static bool ParseSTASCIICharacter(string s, out int r)
        {
            // Picks the literal form from the exact length, quotes included; any length other than
            // 3, 4, 5 or 7, or a form whose checks fail, falls out to r = -1 and false.
            char[] cv = s.ToCharArray();

            switch (cv.Length)
            {
                // One character between quotes. Single quotes give its ASCII byte, so 'A' yields
                // 65, and a character outside ASCII becomes the encoder's '?' replacement. Double
                // quotes give the full UTF-16 code unit, assembled little-endian from its two
                // bytes, so "€" yields 0x20AC.
                case 3:
                    if (cv[0] == '\'' && cv[2] == '\'')
                    { // comment out the apostrophes around a char A to be C compatible
                        byte[] r1 = Encoding.ASCII.GetBytes(cv, 1, 1);
                        r = r1[0];
                        return true;
                    }
                    else if (cv[0] == '"' && cv[2] == '"')
                    {
                        byte[] r1 = Encoding.Unicode.GetBytes(cv, 1, 1);
                        r = r1[0] | (r1[1] << 8);
                        return true;
                    }
                    break;
                // A '$' escape between matching quotes of either kind: $$, $' and $" stand for
                // themselves, $L and $N both give a line feed, $P a form feed, $R a carriage
                // return and $T a tab, in either letter case. None of those letters is a hex
                // digit, so they never clash with the hex case below.
                case 4:
                    if ((cv[0] == '\'' && cv[3] == '\'') || (cv[0] == '"' && cv[3] == '"'))
                    {
                        if (cv[1] == '$')
                        {
                            char ch = '\0';
                            switch (cv[2])
                            {
                                case '$':
                                case '\'':
                                case '"':
                                    ch = cv[2];
                                    break;
                                case 'l':
                                case 'L':
                                    ch = '\n';
                                    break;
                                case 'n':
                                case 'N':
                                    ch = '\n';
                                    break;
                                case 'p':
                                case 'P':
                                    ch = '\f';
                                    break;
                                case 'r':
                                case 'R':
                                    ch = '\r';
                                    break;
                                case 't':
                                case 'T':
                                    ch = '\t';
                                    break;
                                default:
                                    // Any other single hex digit is read as a two-digit value with
                                    // a leading zero, so '$A' yields 10. It returns at once
                                    // because '$0' yields 0, which the ch != '\0' test below would
                                    // otherwise treat as failure.
                                    if (STUtils.IsHexChar(cv[2]))
                                    {
                                        ch = STUtils.DCharToChar('0', cv[2]);
                                        r = ch;
                                        return true;
                                    }
                                    break;
                            }
                            // ch still being '\0' means the escape letter is unknown, for example
                            // '$X', and the literal is rejected.
                            if (ch != '\0')
                            {
                                r = ch;
                                return true;
                            }
                        }
                    }
                    break;
                // '$' followed by two hex digits between matching quotes, combined high digit
                // first, so '$41' yields 0x41 = 65.
                case 5:
                    if ((cv[0] == '\'' && cv[4] == '\'') || (cv[0] == '"' && cv[4] == '"'))
                    {
                        if ((cv[1] == '$') && STUtils.IsHexChar(cv[2]) && STUtils.IsHexChar(cv[3]))
                        {
                            char ch = STUtils.DCharToChar(cv[2], cv[3]);
                            r = ch;
                            return true;
                        }
                    }
                    break;
                // Only the double-quoted form takes four hex digits after '$'. Each digit shifts
                // the total left four bits, so "$20AC" builds 0x2, 0x20, 0x20A and finally 0x20AC
                // = 8364. The loop stops at the first non-hex digit, and r is then reset to -1.
                case 7:
                    if (cv[0] == '"' && cv[6] == '"')
                    { // unicode encoding to UTF-8 coding at source
                        bool rv = true;
                        rv = rv && (cv[1] == '$');
                        r = 0;
                        for (int i_ = 2; rv && i_ < 6; i_++)
                        {
                            rv = rv && STUtils.IsHexChar(cv[i_]);
                            r = r << 4; r = r | STUtils.DCharToChar('0', cv[i_]);
                        } // for
                        if (!rv) r = -1;
                        return rv;
                    }
                    break;
            }
            r = -1;
            return false;
        }
        #endregion

        #region Local evaluation stuff
        /// <summary>
        /// Builds a type name for messages. With a resolved type, a keyword type whose parent is
        /// the default or VM system namespace is given by its bare name, and anything else by the
        /// type's PNazwa. Without one, the declared type text is used, falling back to the
        /// variable's own PNazwa when that text is null or empty.
        /// </summary>
        private string EvalFriendlyTypeName(STVariable someVar)
        {
            if (someVar.VarType != null)
            {
                string s = someVar.VarType.ParentObject.Nazwa;
                if (s.Equals(fDefNamespace, StringComparison.CurrentCultureIgnoreCase) ||
                   s.Equals(fVMSysNamespace, StringComparison.CurrentCultureIgnoreCase))
                {  // in this case ignore namespace'profix qualification with build-in 
                    if (STCharConsts.IsKeyWord(someVar.VarType.Nazwa))
                        return someVar.VarType.Nazwa;
                }
                return someVar.VarType.PNazwa;
            }
            if (string.IsNullOrEmpty(someVar.VarTypeAsString)) return someVar.PNazwa;
            return someVar.VarTypeAsString;
        }
        #endregion

        #region Directives handling
        /// <summary>
        /// This method processes an input stream in order to evaluate all current conditional conditions.
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool ProceedConditionalCompilation(ParserArguments arg)
        {
            // Filters arg.Tokens in one pass. T holds the condition of each open IF or IFDEF
            // block, cstack holds the directive token of the same block for error locations, and
            // bMergeResult is the AND of all of T, that is, whether tokens are currently kept.
            // Directive tokens are consumed and never copied; a VALUE directive adds the tokens of
            // its evaluated result instead. retValue holds the outcome of whichever step last
            // assigned it.
            bool retValue = true;

            // When AdjustToZeroItem reports false, the list is left unchanged and true is
            // returned.
            if (arg.Tokens.AdjustToZeroItem())
            {    // initialization
                // The capacity is only a starting size; VALUE expansions can make P longer than
                // the input.
                List<BasicToken> P = new List<BasicToken>(arg.Tokens.Lista.Count);
                Stack<bool> T = new Stack<bool>();
                Stack<BasicToken> cstack = new Stack<BasicToken>();

                // True outside any block. It is rebuilt from the whole stack after every push or
                // pop rather than from the top only, so an inner block inside an inactive outer
                // block stays inactive whatever its own condition: T holding false then true gives
                // false.
                bool bMergeResult = true;

                // main loop, iterate thru input stream of tokens
                {
                    foreach (var cit in arg.Tokens.Lista)
                    {
                        bool bWriteToken = true;

                        if (cit.Typ == STTokenType.ttDirective)
                        {
                            // DEFINE, VALUE and UNDEF act only while bMergeResult is true, so a
                            // definition inside an inactive branch is skipped; a malformed
                            // directive is still reported there, because CheckIsDirective runs
                            // first.
                            if (cit.Tekst.StartsWith("(*$DEFINE", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (CheckIsDirective(cit, "DEFINE", true))
                                {
                                    if (bMergeResult)
                                    {
                                        // '(*$DEFINE' is nine characters; starting at 10 also
                                        // skips the separator after it, and the length drops those
                                        // ten plus the closing '*)'. For '(*$DEFINE X*)', which is
                                        // 13 long, this yields 'X'.
                                        string DefContents = cit.Tekst.Substring(10, cit.Tekst.Length - 12);
                                        retValue = DefineSingleSymbolFromString(arg, DefContents, cit.LiniaKodu);
                                    }
                                }
                                else
                                    retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2A3);
                                bWriteToken = false;
                                // ---------------------------- VALUE directive ------------------------------------- //
                            }
                            else if (cit.Tekst.StartsWith("(*$VALUE", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (CheckIsDirective(cit, "VALUE", true))
                                {
                                    if (bMergeResult)
                                    {
                                        // The same cut applies to the eight-character '(*$VALUE',
                                        // so '(*$VALUE X*)', 12 long, yields 'X'. The expression
                                        // is evaluated with unknown identifiers as errors. The
                                        // text of the result is tokenized again and spliced into P
                                        // where the directive stood, so '(*$VALUE N*)' after N :=
                                        // 5 leaves a token 5 in the stream.
                                        char[] cva = cit.Tekst.Substring(9, cit.Tekst.Length - 11).ToCharArray();
                                        STTokenizer stok = new STTokenizer(2);
                                        TokenList n = stok.TokenizeSTStream(cva, cit.LiniaKodu);
                                        n.AdjustToZeroItem();

                                        // A fresh STProgram per evaluation receives the defined
                                        // symbols as members; every caller of
                                        // EvalDirectiveExpression here follows the same pattern.
                                        STProgram dummyId = new STProgram();
                                        if (EvalDirectiveExpression(arg, n, dummyId, true,
                                           out KeyValPair kp))
                                        {
                                            TokenList v = stok.TokenizeSTStream(kp.Value.ToCharArray(),
                                                cit.LiniaKodu);
                                            P.AddRange(v.Lista);
                                        }
                                        else
                                        {
                                            retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2A6);
                                        }
                                    }
                                }
                                else
                                    retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2AD);
                                bWriteToken = false;
                                // ---------------------------- UNDEF directive --------------------------------------- //
                            }
                            else if (cit.Tekst.StartsWith("(*$UNDEF", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (CheckIsDirective(cit, "UNDEF", true))
                                {
                                    if (bMergeResult)
                                    {
                                        char[] cva = cit.Tekst.Substring(9, cit.Tekst.Length - 11).ToCharArray();
                                        STTokenizer stok = new STTokenizer(2);
                                        TokenList n = stok.TokenizeSTStream(cva, cit.LiniaKodu);
                                        n.AdjustToZeroItem();

                                        // Exactly one identifier is accepted here, unlike
                                        // UndefineSymbolFromString, which takes a list; removing a
                                        // name that is not defined only warns with W0A0.
                                        if (n.it.Typ == STTokenType.ttIdentifier && n.Lista.Count == 1)
                                        {
                                            string cvar = n.it.Tekst;
                                            if (arg.DefinedSymbols.ContainsKey(cvar))
                                                arg.DefinedSymbols.Remove(cvar);
                                            else
                                                arg.Errors.ReportWarning(cit.LiniaKodu,
                                                   String.Format(Messages.Parser_W0A0, cvar));
                                        }
                                        else
                                        {
                                            retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2A4);
                                        }
                                    }
                                }
                                else
                                    retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2A3);
                                bWriteToken = false;
                                // ---------------------------- IFDEF directive --------------------------------------- //
                            }
                            else if (cit.Tekst.StartsWith("(*$IFDEF", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (CheckIsDirective(cit, "IFDEF", true))
                                {
                                    // IFDEF text starts after the eight-character '(*$IFDEF' and a
                                    // separator. Its condition is evaluated even inside an
                                    // inactive region, with undefined names read as FALSE rather
                                    // than reported. So '(*$IFDEF A AND B*)' is true only when
                                    // both names are defined with values that count as true.
                                    char[] cva = cit.Tekst.Substring(9, cit.Tekst.Length - 11).ToCharArray();
                                    STTokenizer stok = new STTokenizer(2);
                                    TokenList n = stok.TokenizeSTStream(cva, cit.LiniaKodu);
                                    n.AdjustToZeroItem();

                                    bool expr_result = true;
                                    if (!PrepareDirectiveCondExpression(arg, n, false, out expr_result))
                                        retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2A6);

                                    // The directive and its condition are pushed as a pair, even
                                    // after a failed evaluation, so every later ELSE or ENDIF
                                    // still finds its block.
                                    cstack.Push(cit);
                                    T.Push(expr_result);
                                    bMergeResult = true;
                                    foreach (bool j in T) bMergeResult &= j;
                                }
                                else
                                    retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2A5);
                                bWriteToken = false;
                                // ---------------------------- IF directive --------------------------------------- //
                            }
                            else if (cit.Tekst.StartsWith("(*$IF", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Reached only when the text is not IFDEF: '(*$IF' is also a
                                // prefix of '(*$IFDEF', which is why IFDEF is tested earlier. The
                                // condition starts after the five-character '(*$IF' and a
                                // separator, so '(*$IF A*)', 9 long, yields 'A'.
                                if (CheckIsDirective(cit, "IF", true))
                                {
                                    char[] cva = cit.Tekst.Substring(6, cit.Tekst.Length - 8).ToCharArray();
                                    STTokenizer stok = new STTokenizer(2);
                                    TokenList n = stok.TokenizeSTStream(cva, cit.LiniaKodu);
                                    n.AdjustToZeroItem();

                                    bool expr_result = true;
                                    // true means an identifier that is not defined is reported as
                                    // an error rather than read as FALSE. Inside an inactive region
                                    // the condition is not evaluated; the block is still pushed.
                                    if (bMergeResult && !PrepareDirectiveCondExpression(arg, n, true, out expr_result))
                                        retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2A6);

                                    // When the condition was skipped, expr_result stays true; the
                                    // false entry of an enclosing block still keeps bMergeResult
                                    // false.
                                    cstack.Push(cit);
                                    T.Push(expr_result);
                                    bMergeResult = true;
                                    foreach (bool j in T) bMergeResult &= j;
                                }
                                else
                                    retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2B1);
                                bWriteToken = false;
                                // ---------------------------- ELSE directive --------------------------------------- //
                            }
                            else if (cit.Tekst.StartsWith("(*$ELSE", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // ELSE inverts only the top condition and recomputes the AND, so
                                // inside an inactive outer block both branches stay dropped. Its
                                // own token replaces the IF token on cstack, so an unclosed block
                                // is then reported at the ELSE line.
                                if (CheckIsDirective(cit, "ELSE", false))
                                {
                                    if (T.Count == 0)   // there is no previous matching (*$IF*) 
                                        retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2A7);
                                    else
                                    {
                                        cstack.Pop();
                                        bool j = T.Pop(); T.Push(!j);
                                        cstack.Push(cit); // push even for error reporting
                                        // recalculate the result                                   
                                        bMergeResult = true;
                                        foreach (bool k in T) bMergeResult &= k;
                                    }
                                }
                                else
                                    retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2A5);
                                bWriteToken = false;
                                // ---------------------------- ENDIF directive --------------------------------------- //
                            }
                            else if (cit.Tekst.StartsWith("(*$ENDIF", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // ENDIF drops the top block from both stacks; once the stacks are
                                // empty, bMergeResult becomes true again.
                                if (CheckIsDirective(cit, "ENDIF", false))
                                {
                                    if (T.Count == 0)   // there is no previous matching (*$IF*) or (*$IFDEF*)
                                        retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2A8);
                                    else
                                    {
                                        cstack.Pop();
                                        T.Pop();
                                        bMergeResult = true;
                                        foreach (bool k in T) bMergeResult &= k;
                                    }
                                }
                                else
                                    retValue = arg.Errors.ReportError(cit.LiniaKodu, Messages.Parser_E2A5);
                                bWriteToken = false;
                            }
                        }

                        // write token to result tokenlist
                        if (bWriteToken)
                            if (bMergeResult) P.Add(cit);
                    }

                    // after analysis of the tokens stream check if the T stack is empty
                    // if Count>0 then there is no matching (*$ENDIF*) and (*$IF...*)
                    if (T.Count != 0 || cstack.Count != 0)
                    {
                        BasicToken wt = null;
                        if (cstack.Count > 0)
                        {
                            wt = cstack.Pop();
                            retValue = arg.Errors.ReportError(wt.LiniaKodu, Messages.Parser_E2AC);
                        }
                        else
                            retValue = arg.Errors.ReportError(Messages.Parser_E2AC);
                        // list all top items from this particular stack
                        foreach (var j in cstack)
                            retValue = arg.Errors.ReportError(j.LiniaKodu, Messages.Parser_E2AC);
                    }

                    // ready to update the Tokens.Lista 'cause the operation has succeeded
                    arg.Tokens.Lista = P;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Defines a single symbol from such definition: 
        /// <para>'(* DEFINE [identifier := constexpr] *)'</para>
        /// </summary>
        /// <param name="arg"></param>
        /// <param name="define_contents"></param>
        /// <param name="CodeLineErrorReport"></param>
        /// <returns></returns>
        public bool DefineSingleSymbolFromString(ParserArguments arg, string define_contents,
            int CodeLineErrorReport)
        {
            // (* DEFINE symvar;constx_def; ...*)
            bool retValue = true;

            // Null or empty text defines nothing and succeeds.
            if (string.IsNullOrEmpty(define_contents)) return retValue;

            // new approach without usage of RPN conversion - expression evaluator directly from infix ExpressionNode tree

            char[] cv = define_contents.ToCharArray();
            STTokenizer stok = new STTokenizer(2);
            TokenList n = stok.TokenizeSTStream(cv, CodeLineErrorReport);
            n.AdjustToZeroItem();

            // The text is tokenized on its own and must start with an identifier, which becomes
            // the symbol name; otherwise E2A4 is reported.
            if (n.it.Typ == STTokenType.ttIdentifier)
            {
                string sId = n.it.Tekst;
                KeyValPair kc = null;
                if (n.Lista.Count == 1)
                {
                    // A bare name, as in '(*$DEFINE FLAG*)', gets the value TRUE of the built-in
                    // BOOL type.
                    kc = new KeyValPair("TRUE", arg.GlobalRoot.QueryGlobalNameType("BOOL",out int d, STTypeCat.tcBuildInType) as STAbstractType);
                }
                else if (n.NextTo(STTokenType.ttOperator, ":="))
                {
                    // For 'N := 2 + 3' the name and ':=' are removed and the rest is folded with
                    // unknown identifiers as errors, so N is stored as the folded value and its
                    // type. Nothing after ':=' gives E2B3, as does any second token other than
                    // ':='.
                    n.Lista.RemoveRange(0, 2);
                    if (!n.AdjustToZeroItem())
                        retValue = arg.Errors.ReportError(CodeLineErrorReport, Messages.Parser_E2B3);
                    else
                    {
                        var dummyId = new STProgram();
                        // The evaluator has already reported the failure, so this returns false
                        // without a second message.
                        if (!EvalDirectiveExpression(arg, n, dummyId, true, out kc))
                        {
                            // error messages already reported, no need to do it twice
                            return false;
                        }
                    }
                }
                else
                    retValue = arg.Errors.ReportError(CodeLineErrorReport, Messages.Parser_E2B3);

                // kc stays null only after an error above, in which case nothing is registered.
                if (kc == null) return retValue;

                // register the evaluated key, value pair 
                if (arg.DefinedSymbols.TryGetValue(sId, out KeyValPair ex_kc))
                {
                    // Redefinition compares only the value strings, case-sensitively, and ignores
                    // the type. Defining N as 5 twice warns with W09F and keeps the first entry,
                    // while 5 then 6 is error E2B2 naming both values.
                    if (ex_kc.Value != kc.Value)
                        retValue = arg.Errors.ReportError(CodeLineErrorReport,
                          String.Format(Messages.Parser_E2B2, sId, ex_kc.Value, kc.Value));
                    else
                        arg.Errors.ReportWarning(CodeLineErrorReport,
                           String.Format(Messages.Parser_W09F, sId));
                }
                else
                    arg.DefinedSymbols.Add(sId, kc);
            }
            else
                retValue = arg.Errors.ReportError(CodeLineErrorReport, Messages.Parser_E2A4);
            return retValue;
        }

        /// <summary>
        /// This parser method get a list of definition strings for evaluation.
        /// The input is split at semicolon ';' and comma ',' delimiters.
        /// </summary>
        /// <param name="data">A string under processing</param>
        /// <param name="defs">A result output list</param>
        /// <returns></returns>
        public static bool ParseDefineSymbolsFromString(string data, List<string> defs, out string ErrorInfo)
        {
            // Splits a list of definitions at ';' and ',' delimiter tokens and adds each piece as
            // a substring of the original text, so spacing inside a piece is kept. Null or empty
            // input yields no pieces and succeeds.
            ErrorInfo = null;
            if (string.IsNullOrEmpty(data)) return true;

            // new approach without usage of RPN conversion - expression evaluator directly from infix ExpressionNode tree
            var stok = new STTokenizer(2);
            // Pozycja is used as a character offset into data for the cuts below.
            var toksTree = stok.TokenizeSTStream(data.ToCharArray(), -4);
            int idx = 0;
            if (toksTree.AdjustToZeroItem())
            {
                while (toksTree.nit < toksTree.Lista.Count)
                { // split into expression list           
                    if (toksTree.it.Typ == STTokenType.ttDelimiter)
                        if (STUtils.IsInStringArray(toksTree.it.Tekst,
                                new string[] { ";", "," }, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // idx is the first token of the current piece. At a delimiter the
                            // piece runs from that token's position up to the delimiter, and idx
                            // moves past the delimiter. For 'A;B:=2' the ';' at offset 1 cuts 'A'
                            // and idx moves to 'B'. Two delimiters in a row give a zero-length
                            // piece, which is skipped.
                            int first = toksTree.Lista[idx].Pozycja;
                            int count = toksTree.it.Pozycja - first;
                            if (count > 0)
                            {
                                string skey;
                                skey = data.Substring(first, count);
                                defs.Add(skey);
                            }
                            idx = toksTree.nit + 1; // set to next index for next entry from list
                        }
                    if (!toksTree.NextTo()) break;
                }
                // Text after the last delimiter is the final piece, reaching to the end of the
                // last token. In 'A;B:=2' it runs from offset 2 through the '2' at offset 5,
                // length 5 + 1 - 2 = 4, giving 'B:=2'. A trailing delimiter leaves idx past the
                // end, so nothing more is added.
                if (idx < toksTree.Lista.Count)
                {
                    // this is probably a last sub-expression in line
                    int first = toksTree.Lista[idx].Pozycja;
                    int count = toksTree.it.Pozycja + toksTree.it.Tekst.Length - first;
                    if (count > 0)
                    {
                        string skey;
                        skey = data.Substring(first, count);
                        defs.Add(skey);
                    }
                }
            }
            else
            {
                // Text that tokenizes to no usable first item fails with Utils_E006 in ErrorInfo,
                // unlike the empty string above, which succeeds.
                ErrorInfo = Messages.Utils_E006;
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method expects 'undef_contents' string to include only identifiers separated with
        /// comma or another special character.
        /// '(* UNDEF identifier [, identifier] ...*)
        /// </summary>
        /// <param name="arg"></param>
        /// <param name="undef_contents"></param>
        /// <param name="CodeLineErrorReport"></param>
        /// <returns></returns>
        public bool UndefineSymbolFromString(ParserArguments arg, string undef_contents,
            int CodeLineErrorReport)
        {
            // Removes every identifier in the text from the defined symbols, warning with W0A0 for
            // one that is not defined. ';' and ',' are accepted as separators, any other delimiter
            // is an error, and other token kinds are passed over. Null or empty text succeeds with
            // no change.
            bool retValue = true;
            if (string.IsNullOrEmpty(undef_contents)) return retValue;
            char[] cv = undef_contents.ToCharArray();
            STTokenizer stok = new STTokenizer(2);
            TokenList toksList = stok.TokenizeSTStream(cv, CodeLineErrorReport);
            if (toksList.AdjustToZeroItem())
            {
                do
                {
                    if (toksList.it.Typ == STTokenType.ttIdentifier)
                    {
                        if (arg.DefinedSymbols.ContainsKey(toksList.it.Tekst))
                            arg.DefinedSymbols.Remove(toksList.it.Tekst);
                        else
                            arg.Errors.ReportWarning(CodeLineErrorReport,
                               String.Format(Messages.Parser_W0A0, toksList.it.Tekst));
                    }
                    else if (toksList.it.Typ == STTokenType.ttDelimiter)
                    {
                        if (!STUtils.IsInStringArray(toksList.it.Tekst,
                                new string[] { ";", "," }, StringComparison.CurrentCultureIgnoreCase))
                            retValue &= arg.Errors.ReportError(-4,
                                String.Format(Messages.Parser_E2B4, toksList.it.Tekst));
                    }
                } while (toksList.NextTo());
            }
            return retValue;
        }
        #endregion

        #region Expressions evaluator
        public bool EvalDirectiveExpression(ParserArguments arg, TokenList tlst, STProgram dummyId,
           bool reportUnknownIdAsError, out KeyValPair expr_value_result)
        {
            // Every defined symbol is registered on dummyId as a constant variable carrying its
            // value and type, so the tree builder can resolve symbol names in the expression; each
            // caller here passes a new STProgram. The tree is then folded by
            // EvalDirectiveExpressionTree, and failure at either step returns false after it has
            // been reported.
            expr_value_result = null;

            // update current dummy with all defined symbols and its values
            foreach (var vardef in arg.DefinedSymbols)
            {
                var variable = new STVariable();
                variable.ConstValue = vardef.Value.Value;
                variable.Nazwa = vardef.Key;
                variable.VarType = vardef.Value.TypeVal; variable.VarVisibility = 4;
                dummyId.RegisterMember(variable);
            }

            if (CreateExpressionTree(dummyId, tlst, arg, out ExpressionNode drzewo))
            {
                if (!EvalDirectiveExpressionTree(arg, drzewo, reportUnknownIdAsError, dummyId, out expr_value_result))
                    return false;
            }
            else
            {
                return false; // after reporting error
            }
            return true;
        }

        public bool PrepareDirectiveCondExpression(ParserArguments arg, TokenList tlst,
           bool reportUndefinedAsError, out bool expr_result)
        {
            // Folds the expression and reduces the value to a truth value. tlst must hold at least
            // one token, since its first token gives the line for conversion errors.
            expr_result = true;

            STProgram dummyId = new STProgram();
            if (EvalDirectiveExpression(arg, tlst, dummyId, reportUndefinedAsError, out KeyValPair rkp))
            {
                if (!ConvertResultToBooleanValue(arg, rkp, tlst.Lista[0].LiniaKodu, out expr_result))
                {
                    return false;
                }
            }
            else
            {
                return false; // after reporting error
            }
            return true;
        }

        public bool ConvertResultToBooleanValue(ParserArguments arg, KeyValPair evalValue,
           int ErrorLineReportPos, out bool expr_result)
        {
            // BOOL is recognized by reference to the global built-in type, and its text is parsed
            // with ParseBool. Integer and unsigned values count as true when non-zero, so -1 is
            // true, and REAL values likewise when not 0.0. Any other type, or text that does not
            // parse as its type, is reported and the report's result returned.
            expr_result = false;

            if (evalValue.TypeVal == arg.GlobalRoot.QueryGlobalNameType("BOOL", out int d3, STTypeCat.tcBuildInType) as STAbstractType)
            {
                if (ParseBool(evalValue.Value, out int r3, arg.GlobalRoot))
                    expr_result = (r3 != 0);
                else
                    return arg.Errors.ReportError(ErrorLineReportPos,
                       String.Format(Messages.Parser_E2AB, evalValue.Value, evalValue.TypeVal.PNazwa));
            }
            else
            {   // first check if the result is integer declared type or other number type
                switch (arg.GlobalRoot.GetCategoryType(evalValue.TypeVal))
                {
                    case CategoryType.ctINTType:
                    case CategoryType.ctUINTType:
                        if (ParseLInt(evalValue.Value, out long r1, arg.GlobalRoot))
                            expr_result = (r1 != 0); // even negative values are considered as true
                        else
                            return arg.Errors.ReportError(ErrorLineReportPos,
                                   String.Format(Messages.Parser_E2AB, evalValue.Value, evalValue.TypeVal.PNazwa));
                        break;

                    case CategoryType.ctREALType:
                        if (ParseFloat(evalValue.Value, out double r2, arg.GlobalRoot))
                            expr_result = (r2 != 0.0); // probably reasonable
                        else
                            return arg.Errors.ReportError(ErrorLineReportPos,
                                    String.Format(Messages.Parser_E2AB, evalValue.Value, evalValue.TypeVal.PNazwa));
                        break;

                    case CategoryType.ctUndefined:
                    default:
                        return arg.Errors.ReportError(ErrorLineReportPos,
                                String.Format(Messages.Parser_E2AF, evalValue.TypeVal.PNazwa, evalValue.Value));
                }
            } // else - evaluated type is not Boolean but is one of following [INT, UINT, REAL]
            return true;
        }


        public bool EvalDirectiveExpressionTree(ParserArguments arg, ExpressionNode drzewo, bool reportUnknownIdAsError,
            STIdentifier dummyMasterId, out KeyValPair expr_result)
        {
            // Recursively folds a directive expression tree into a value text and its type. Leaves
            // are defined symbols, immediate constants or undefined names. AND, OR, NOT and
            // DEFINED are handled here, and every other operator is folded by
            // EvalExpressionTreeToConst once its operands have been folded.
            expr_result = null;

            if (drzewo.Nodes.Count == 0)
            { // end-element - read value, constant or convert identifier to value
                switch (drzewo.Data.Typ)
                {
                    case STTokenType.ttIdentifier:
                        // A defined symbol yields its stored value and type. An unknown name is
                        // error E2AE when reportUnknownIdAsError is set, as for IF, VALUE and
                        // DEFINE; otherwise it is BOOL FALSE, which is how IFDEF treats undefined
                        // names.
                        if (arg.DefinedSymbols.TryGetValue(drzewo.Data.Tekst, out expr_result))
                        {
                            break;
                        }
                        else if (reportUnknownIdAsError)
                        {
                            return arg.Errors.ReportError(drzewo.Data.LiniaKodu, String.Format(
                                Messages.Parser_E2AE, drzewo.Data.Tekst));
                        }
                        else
                        {
                            expr_result = new KeyValPair("FALSE", arg.GlobalRoot.QueryGlobalNameType("BOOL",out int db, STTypeCat.tcBuildInType) as STAbstractType);
                        }
                        break;

                    // A constant keeps its literal text and takes the built-in type named on the
                    // token; any other leaf kind is E2A9.
                    case STTokenType.ttImmConstant:
                        expr_result = new KeyValPair(drzewo.Data.Tekst,
                           arg.GlobalRoot.QueryGlobalNameType(drzewo.Data.BuildInTypeName, out int da,  STTypeCat.tcBuildInType) as STAbstractType);
                        break;

                    default:
                        return arg.Errors.ReportError(drzewo.Data.LiniaKodu, String.Format(
                            Messages.Parser_E2A9, drzewo.Data.Tekst));
                }
            }
            else
            {
                switch (drzewo.Data.Typ)
                {
                    case STTokenType.ttOperator:
                        // mathematical and logical operators, optional elements
                        string sv = drzewo.Data.Tekst.ToUpper();
                        switch (sv)
                        {
                            // AND folds operands left to right and stops at the first false one,
                            // so later operands are not evaluated and unknown names in them go
                            // unreported. The result is that operand's own value rather than a
                            // BOOL: '1 AND 0' yields the constant 0 with its type, and when every
                            // operand is true the last one's value is returned.
                            case "AND":
                                KeyValPair akv = null;
                                for (int k = 0; k < drzewo.Nodes.Count; k++)
                                {
                                    if (!EvalDirectiveExpressionTree(arg, drzewo.Nodes[k],
                                           reportUnknownIdAsError, dummyMasterId, out akv)) return false;
                                    if (!ConvertResultToBooleanValue(arg, akv,
                                           drzewo.Nodes[k].Data.LiniaKodu, out bool r1)) return false;
                                    if (r1 == false)
                                    {
                                        expr_result = akv; break;
                                    }
                                }
                                expr_result = akv;
                                break;

                            // OR mirrors AND: it stops at the first operand that counts as true
                            // and returns that operand's value, or the last operand's value when
                            // none is true.
                            case "OR":
                                akv = null;
                                for (int k = 0; k < drzewo.Nodes.Count; k++)
                                {
                                    if (!EvalDirectiveExpressionTree(arg, drzewo.Nodes[k],
                                           reportUnknownIdAsError, dummyMasterId, out akv)) return false;
                                    if (!ConvertResultToBooleanValue(arg, akv,
                                           drzewo.Nodes[k].Data.LiniaKodu, out bool r1)) return false;
                                    if (r1 == true)
                                    {
                                        expr_result = akv; break;
                                    }
                                }
                                expr_result = akv;
                                break;

                            // NOT needs exactly one operand, otherwise E2B0, and unlike AND and OR
                            // always yields a BOOL: NOT 0 gives TRUE.
                            case "NOT":
                                KeyValPair akv1 = null;
                                if (drzewo.Nodes.Count == 1)
                                {
                                    if (!EvalDirectiveExpressionTree(arg, drzewo.FirstChildNode,
                                           reportUnknownIdAsError, dummyMasterId, out akv1)) return false;
                                    if (!ConvertResultToBooleanValue(arg, akv1,
                                           drzewo.FirstChildNode.Data.LiniaKodu, out bool r1)) return false;
                                    r1 = !r1;
                                    string rs = r1 ? "TRUE" : "FALSE";
                                    expr_result = new KeyValPair(rs,
                                       arg.GlobalRoot.QueryGlobalNameType("BOOL",out int d1,  STTypeCat.tcBuildInType) as STAbstractType);
                                }
                                else
                                    return arg.Errors.ReportError(drzewo.Data.LiniaKodu,
                                        Messages.Parser_E2B0);
                                break;

                            default:
                                {
                                    // resolve all child nodes
                                    var llst = new List<KeyValPair>(drzewo.Nodes.Count);
                                    // Each operand is folded first. The node's children are then
                                    // replaced in place by immediate constant tokens holding those
                                    // values and type names, so EvalExpressionTreeToConst sees
                                    // only constants; the caller's tree is changed by this.
                                    for (int i = 0; i < drzewo.Nodes.Count; i++)
                                    {
                                        if (!EvalDirectiveExpressionTree(arg, drzewo.Nodes[i],
                                              reportUnknownIdAsError, dummyMasterId, out KeyValPair rs))
                                            return false;
                                        llst.Add(rs);
                                    }
                                    drzewo.Nodes.Clear();
                                    foreach (var rd in llst)
                                    {
                                        arg.GlobalRoot.GetCategoryType(rd.TypeVal);
                                        BasicToken btk = new BasicToken(rd.Value,
                                           STTokenType.ttImmConstant, drzewo.Data.LiniaKodu);
                                        btk.BuildInTypeName = rd.TypeVal.Nazwa;
                                        drzewo.Nodes.Add(btk);
                                    }
                                }
                                // The operator itself is folded by the general constant evaluator
                                // with a scratch variable and an empty stack, and its result goes
                                // straight into expr_result; failure returns false.
                                STVariable varDummy = new STVariable();
                                if (!this.EvalExpressionTreeToConst(drzewo, varDummy,
                                       dummyMasterId, new Stack<STVariable>(), arg, out expr_result, out int IdNodeAddress))
                                {
                                    return false;
                                }
                                break;
                        }
                        break;

                    case STTokenType.ttIdentifier:
                        string so = drzewo.Data.Tekst.ToUpper();
                        switch (so)
                        {
                            // DEFINED(X) only checks whether the first child's name is in the
                            // symbol table and does not evaluate it, so a symbol defined as FALSE
                            // still gives TRUE.
                            case "DEFINED":
                                bool isDef = arg.DefinedSymbols.ContainsKey(drzewo.FirstChildNode.Data.Tekst);
                                string res = isDef ? "TRUE" : "FALSE";
                                expr_result = new KeyValPair(res, arg.GlobalRoot.QueryGlobalNameType("BOOL", out int bdc,
                                        STTypeCat.tcBuildInType) as STAbstractType);
                                break;

                            // Any other identifier with children is rejected with E2AA, as is any
                            // other node kind with children.
                            default:
                                return arg.Errors.ReportError(drzewo.Data.LiniaKodu, String.Format(
                                    Messages.Parser_E2AA, drzewo.Data.Tekst));
                        }
                        break;
                    default:
                        return arg.Errors.ReportError(drzewo.Data.LiniaKodu, String.Format(
                            Messages.Parser_E2AA, drzewo.Data.Tekst));
                }
            }
            return true;
        }
        #endregion

    }
}
