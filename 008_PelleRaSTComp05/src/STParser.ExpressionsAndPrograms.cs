using System;
using System.Collections.Generic;
using System.Globalization;

//using PelleRa.Exceptions;

namespace PelleRa.STComp05
{
 /// <summary>
 /// Main class providing ST compilation LL syntax parser into an ExpressionTree
 /// </summary>
 public partial class STParser
 {
  /// <summary>
  /// Creates an expression tree from a non-empty sequence of tokens (in a given Context)
  /// </summary>
  /// <param name="arg"><see cref="ParserArguments">ParserArguments</see> object encapsulating current compilation context</param>
  /// <remarks>On entry expects current token in the TokenList to be the first token
  /// of the expression.
  /// On success extracts part of the token list beeing a braced expression inside '[]' brackets
  /// leaving the current context at the current token beeing the closing bracket.
  /// Returns an un-modified list otherwise.
  /// If no valid expression could be read (i.e. the first token was not an identifier) returns empty list.</remarks>
  /// <paramref name="Status">On success property is set to 0, otherwise is set to a non-zero value</paramref>
  public TokenList ParseExpression(ParserArguments arg, out int Status)
  {
   // The returned list holds copies of the consumed tokens; arg.Tokens is advanced past them, so
   // the caller resumes at the first token that ended the expression.
   TokenList Lista = new TokenList(arg.Tokens);
   bool go = true;
   Status = 0; // By default set to no error
   // Only '[' and '(' are pushed; a ',' or ']' or ')' is taken into the expression only while a
   // matching opener is open, so a top-level separator ends the expression instead of being
   // swallowed.
   Stack<char> BracketsStack = new Stack<char>(); // Collection of opened braces on the way.
   while (go)
   {
    switch (arg.Tokens.it.Typ)
    {
     case STTokenType.ttIdentifier:
     case STTokenType.ttImmConstant:
     case STTokenType.ttVarLocDesc:
      Lista.Lista.Add(new BasicToken(arg.Tokens.it));
      // Every accepted token advances the cursor; a false return means the token list ran out in
      // the middle of an expression, which is reported as status 1 rather than a syntax error.
      go = arg.Tokens.NextTo(); // Move to next token
      if (!go)
       Status = 1; // Unexpected EOT (EOCBlock)
      break;
     case STTokenType.ttOperator:
      // Check if current token is a range operator (if in case expression)
      if (arg.Tokens.it.Tekst.Equals(":", StringComparison.InvariantCulture))
       go = false;
      else
      {
       Lista.Lista.Add(new BasicToken(arg.Tokens.it));
       go = arg.Tokens.NextTo();
       if (!go)
        Status = 1; // Unexpected EOT (EOCBlock)
      }
      break;
     case STTokenType.ttDelimiter:
      switch (arg.Tokens.it.Tekst)
      {
       case ";":
        go = false;
        break;
       case ",":
        // At bracket depth zero a comma belongs to the enclosing construct (argument list, CASE
        // label list), so the expression stops here and the comma is left unconsumed.
        if (BracketsStack.Count == 0)
         go = false;
        else
        {
         Lista.Lista.Add(new BasicToken(arg.Tokens.it));
         go = arg.Tokens.NextTo();
         if (!go)
          Status = 1; // Unexpected EOT (EOCBlock)
        }
        break;
       case "[":
        BracketsStack.Push('[');
        Lista.Lista.Add(new BasicToken(arg.Tokens.it));
        go = arg.Tokens.NextTo();
        if (!go)
         Status = 1; // Unexpected EOT (EOCBlock)
        break;
       case "(":
        BracketsStack.Push('(');
        Lista.Lista.Add(new BasicToken(arg.Tokens.it));
        go = arg.Tokens.NextTo();
        if (!go)
         Status = 1; // Unexpected EOT (EOCBlock)
        break;
       case "]":
        // Check if we have opened parens on the stack first
        if (BracketsStack.Count == 0)
         go = false;
        else
        {
         // Check if we can remove the first occurence
         if (BracketsStack.Pop() == '[')
         {
          Lista.Lista.Add(new BasicToken(arg.Tokens.it));
          go = arg.Tokens.NextTo();
          if (!go)
           Status = 1; // Unexpected EOT (EOCBlock)
         }
         else
         {
          go = false;
          Status = 2; // Syntax error
         }
        }
        break;
       case ")":
        // Check if we have opened parens on the stack first
        if (BracketsStack.Count == 0)
         go = false;
        else
        {
         // Check if we can remove the first occurence
         if (BracketsStack.Pop() == '(')
         {
          Lista.Lista.Add(new BasicToken(arg.Tokens.it));
          go = arg.Tokens.NextTo();
          if (!go)
           Status = 1; // Unexpected EOT (EOCBlock)
         }
         else
         {
          go = false;
          Status = 2; // Syntax error
         }
        }
        break;
       case "..":
        // ".." is left for the caller, which reads the upper bound of a CASE range.
        go = false; // This can only be in a case expression
        break;
       default:
        throw new Exception(Messages.Utils_H040);
      }
      break;
     case STTokenType.ttKeyword:
      // Check if keyword is a valid operator in the sense of st lang syntax spess
      if (STUtils.IsInStringArray(arg.Tokens.it.Tekst,STCharConsts.KeywordsAsOperators,StringComparison.CurrentCultureIgnoreCase) ||
       arg.Tokens.it.Tekst.Equals("TRUE",StringComparison.CurrentCultureIgnoreCase) ||
       arg.Tokens.it.Tekst.Equals("FALSE",StringComparison.CurrentCultureIgnoreCase) ||
       ( CPD_Objs.HasBitSet(arg.OtherFlags,STParser.optEnableVCParsing) &&
         IsVCExpressionKeyword(arg.Tokens.it.Tekst) ) )
      {
       Lista.Lista.Add(new BasicToken(arg.Tokens.it));
       go = arg.Tokens.NextTo();
       if (!go)
        Status = 1; // Unexpected EOT (EOCBlock)
      }
      else
       go = false;
      break;
     case STTokenType.ttDirective:
      // Check if the input is a namespace-prefixed identifier
      // If yes convert it on the fly into a qualified identifier
      if (CheckIsDirective(arg.Tokens.it,"NS",true))
      {
       // The first six and last two characters of the directive text are dropped and the rest
       // trimmed, leaving the namespace name; the directive must keep this fixed framing for the
       // slice to be right.
       string NStext = arg.Tokens.it.Tekst.Remove(0,6); // Extract namespace name
       NStext = NStext.Remove(NStext.Length-2,2); // Remove trailing '
       NStext = NStext.Trim();
       go = arg.Tokens.NextTo();
       if (!go)
        Status = 1; // Unexpected EOT (EOCBlock)
       else if (arg.Tokens.it.Typ != STTokenType.ttIdentifier)
       {
        go = false;
        Status = 3; // Syntax error
       }
       else
       {
        BasicToken NewTok = new BasicToken(arg.Tokens.it);
        // The namespace directive and the identifier after it become one qualified token
        // "Namespace.Identifier", so later stages see a single name.
        NewTok.Tekst = NStext+"."+NewTok.Tekst;
        Lista.Lista.Add(NewTok);
        go = arg.Tokens.NextTo();
        if (!go)
         Status = 1; // Unexpected EOT (EOCBlock)
       }
      }
      else if (CheckIsDirective(arg.Tokens.it,"ANSI",false))
      {
       int cnt = arg.Tokens.nit;
       // The ANSI directive needs a following token; when it is the last token, status 4 is
       // returned without advancing.
       if ((cnt+1) < arg.Tokens.Lista.Count)
       {
        BasicToken arg2 = arg.Tokens.Lista[cnt+1];
        go = arg.Tokens.NextTo();
        if ((arg2.Typ==STTokenType.ttImmConstant) && arg2.IsStringConst())
        {
         // A string constant after the ANSI directive becomes a comma-separated run of INT
         // constants, one per byte, e.g. two bytes give "b0 , b1"; no trailing comma is added
         // after the last byte.
         byte[] tmpa = STLangHelper.GetStringBytes(arg2.Tekst);
         for (int j = 0; j<tmpa.Length;j++)
         {
          BasicToken btk = new BasicToken(String.Format("{0:D}",tmpa[j]),STTokenType.ttImmConstant,arg2.Pozycja);
          btk.BuildInTypeName="INT";
          btk.LiniaKodu = arg2.LiniaKodu;  // Don't forget code line location
          Lista.Lista.Add(btk);
          if ((j+1)<tmpa.Length)
          {
           btk = new BasicToken(",", STTokenType.ttDelimiter, arg2.Pozycja);
           btk.LiniaKodu = arg2.LiniaKodu;  // Don't forget code line location
           Lista.Lista.Add(btk);
          }
         }
         // This skips the string constant itself; the earlier NextTo only stepped from the
         // directive onto it.
         go &= arg.Tokens.NextTo();
        }
        else
        {
         go = false;
         Status = 4;
        }
       }
       else
       {
        go = false;
        Status = 4;
       }
      }
      else
       go = false;
      break;
     default:
      throw new Exception(Messages.Utils_H041);
    }
   }
   // Brackets left open when the scan stops turn any earlier status into 2, so an expression cut
   // off inside an index is never reported as success.
   if (BracketsStack.Count != 0)
    Status = 2; // Unballanced brackets found at end of expression.
   return Lista;
  }

  /// <summary>
  /// Composes an expression tree out of an identifier and
  /// successive identifiers separated by '.' operator, or
  /// array access operators '[]'.
  /// </summary>
  /// <param name="arg"><see cref="ParserArguments">ParserArguments</see> object encapsulating current compilation context</param>
  /// <remarks>On entry expects current token in the TokenList to be the first token
  /// of the expression.
  /// On success returns the <see cref="ExpressionNode">tree element</see> and
  /// consumes all identifiers used in the unambigous sequence.
  /// Returns null otherwise.</remarks>
  /// <paramref name="Status">On success property is set to 0, otherwise is set to a non-zero value</paramref>
  public ExpressionNode ParseIdentifierLValue(STIdentifier MasterID, ParserArguments arg, out int Status)
  {
   // The returned tree grows upward: each '.' or '[' makes a new node whose first child is the
   // tree built so far, so "a.b[i]" becomes [] over (. over a, b) with i as the index child.
   ExpressionNode Result=null;
   Status = 0; // By default set to no error
   bool go=true;
   Stack<char> BracketsStack = new Stack<char>(); // Collection of opened braces on the way.
   // Holds the '[]' node of each open bracket, so comma-separated indexes are added to the array
   // access they belong to and not to whatever Result is at that moment.
   Stack<ExpressionNode> LastIndexedAccess = new Stack<ExpressionNode>(); // Pointer to last indexed identifier (i.e. X[1..inf]
   int exprStatus; // Status of the parsed index expressions
   // Parse First identifier in the sequence of identifiers.
   switch (arg.Tokens.it.Typ)
   {
    case STTokenType.ttIdentifier:
    case STTokenType.ttVarLocDesc:
     Result = new ExpressionNode(arg.Tokens.it);
     // Continue algorithm to next token or exit (if EOT reached)
     go = arg.Tokens.NextTo();
     if (!go) // No more tokens
      break;
     // Check if next token is a legitimate successor of expression
     go = arg.Tokens.it.Tekst.Equals("[") || arg.Tokens.it.Tekst.Equals(".");
     break;
    case STTokenType.ttDirective:
     // Check for namespace directive (NS.). Other directives are not valid in lvalues
     if (CheckIsDirective(arg.Tokens.it,"NS",true))
     {
      // Extract namespace from directive
      string curPrefix = arg.Tokens.it.Tekst.Remove(0,6); // Remove {ns '
      curPrefix = curPrefix.Remove(curPrefix.Length-2,2); // Remove trailing ' }
      curPrefix = curPrefix.Trim();
      go = arg.Tokens.NextTo();
      if (!go) // No more tokens
       break;
      if (arg.Tokens.it.Typ!=STTokenType.ttIdentifier)
      {
       go = false;
       Status = 3; // Identifier expected as a part of lvalue
       break;
      }
      // Build a separete argument of essentialy the NameofIdentifier.NameofChild expression
      BasicToken tok = new BasicToken(".",STTokenType.ttOperator,arg.Tokens.it.Pozycja);
      tok.LiniaKodu = arg.Tokens.it.LiniaKodu; // Don't forget code line location
      Result = new ExpressionNode(tok);
      tok = new BasicToken(curPrefix,STTokenType.ttIdentifier,arg.Tokens.it.Pozycja);
      tok.LiniaKodu = arg.Tokens.it.LiniaKodu; // Don't forget code line location
      Result.Nodes.Add(new ExpressionNode(tok));
      Result.Nodes.Add(new ExpressionNode(arg.Tokens.it));
      // Continue algorithm to next token or exit (if EOT reached)
      go = arg.Tokens.NextTo();
      if (!go) //No more tokens
       break;
      // Check if next token is a legitimate successor of expression
      go = arg.Tokens.it.Tekst.Equals("[") || arg.Tokens.it.Tekst.Equals(".");
     }
     else
      go = false;
     break;
    case STTokenType.ttWhiteSpace:
    default:
     go = false;
     arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,Messages.Parser_E265);
     break;
   }
   while (go)
   {
    switch (arg.Tokens.it.Typ)
    {
     case STTokenType.ttDelimiter:
      switch (arg.Tokens.it.Tekst)
      {
       // If current token is opening brace modify the exprssion to be indexed access and push
       // its pointer on stack.
       case "[":
        BasicToken tok = new BasicToken("[]",STTokenType.ttOperator,arg.Tokens.it.Pozycja);
        tok.LiniaKodu = arg.Tokens.it.LiniaKodu; // Don't forget code line location
        ExpressionNode NextNode = new ExpressionNode(tok);
        NextNode.Nodes.Add(Result);
        Result = NextNode;
        BracketsStack.Push('[');
        LastIndexedAccess.Push(NextNode);
        go = arg.Tokens.NextTo();
        if (!go)
        {
         Status = 1; // EOT reached
         break;
        }
        // Parse expression for next range or index of an array
        TokenList initExpr = ParseExpression(arg,out exprStatus);
        // The index expression stops at the ']' or ',' with no open bracket in it, so the closing
        // bracket is handled by the "]" and "," cases on the next turns of this loop.
        if (exprStatus == 0)
         { // Create an expression for an index to the array
          ExpressionNode IndexTree;
          if (!CreateExpressionTree(MasterID,initExpr,arg,out IndexTree))
          {
           go=arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E266);
           Status=4;
           break;
          }
          // Now append index expression to the last node in the tree
          NextNode.Nodes.Add(IndexTree);
         }
        else
        {
         // Error stop algorithm here
         Status = 65535 | (exprStatus << STParser.optEnableAlignOfLocalVariables);
         go = false;
        }
        break;
       // If current token is closing brace check if brace first occured on stack and remove it process appropriate exit
       case "]":
        // Check if we have opened parens on the stack first
        if (BracketsStack.Count == 0)
         go = false;
        else
        {
         // Check if we can remove the first occurence
         if (BracketsStack.Pop() == '[')
         {
          LastIndexedAccess.Pop();
          go = arg.Tokens.NextTo(); // Searching for next token
          if (!go)
           Status = 1; // Unexpected EOT (EOCBlock)
         }
         else
         {
          go = false;
          Status = 2; // Syntax error
         }
        }
        break;
       case ",": // if currentlt parsed expression is between [ ] individual ranges are separated by a comma
        // Check if we have opened parens on the stack first
        if (BracketsStack.Count == 0)
         go = false;
        else
        {
         go = arg.Tokens.NextTo(); // Search for next token after the comma
         // A comma is valid only directly inside '[', where it separates indexes of a
         // multi-dimensional access such as a[i, j]; every index is appended to the same '[]'
         // node.
         if (go && (BracketsStack.Peek() == '['))
         {
          ExpressionNode test = LastIndexedAccess.Peek();
          if (test == null)
           go=false; // No last indexed expression found
          TokenList rangeExpr = ParseExpression(arg,out exprStatus);
          if (exprStatus == 0)
          { // Create an expression for index access to an array
           ExpressionNode IndexTree;
           if (!CreateExpressionTree(MasterID,rangeExpr,arg,out IndexTree))
           {
            go=arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E266);
            Status=4;
            break;
           }
           // Now append index expression to the last node in the tree
           test.Nodes.Add(IndexTree);
          }
          else
          {
           // Error stop algorithm here
           Status = 65535 | (exprStatus << STParser.optEnableAlignOfLocalVariables);
           go = false;
          }
         }
         else
         {
          go = false;
          Status = 2; // Syntax error
         }
        }
        break;
       // If currently parsed opening bracket can only occur when testing for sibling
       // poss. problem:
       // case (1..2),(3..4): ...
       // label for next case option is enclosed in parens so just quit from all this.
       case "(":
        // At depth zero a '(' is left for the caller with status 0, as in the CASE label list
        // "(1..2),(3..4)" described above.
        if (BracketsStack.Count == 0)
        {
         Status = 0;
         go = false;
        }
        else
        {
         go=false;
         arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Utils_H040);
         Status = 5; // Wrong entry token parsed
        }
        break;
       default:
        go=false;
        arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Utils_H040);
        Status = 5; // Wrong entry token parsed
        break;
      }
      break;
     case STTokenType.ttOperator:
      // If we are to access a child of the identifier we need to add a new element in the tree
      // from the operator and set a pointer to current expression element
      if (arg.Tokens.it.Tekst.Equals("."))
      {
       ExpressionNode NextNode = new ExpressionNode(arg.Tokens.it);
       NextNode.Nodes.Add(Result);
       Result = NextNode;
       go = arg.Tokens.NextTo();
       if (go)
       {
        if (arg.Tokens.it.Typ==STTokenType.ttIdentifier)
        { // No expression array so just append it
         NextNode.Nodes.Add(arg.Tokens.it);
         go=arg.Tokens.NextTo();
        }
        else if (CPD_Objs.HasBitSet(arg.OtherFlags,STParser.optAllowForBitAccess) &&
          (arg.Tokens.it.Typ==STTokenType.ttImmConstant) &&
          arg.Tokens.it.IsIntConst())
        {
         // Append it as is and we will resolve it exactly in the same way as array
         // expression elements.
         NextNode.Nodes.Add(arg.Tokens.it);
         // The status of this NextTo is ignored because the loop ends after a bit selector anyway.
         arg.Tokens.NextTo(); // Don't bother checking; At the end we will exit on true here
         go=false;
        }
        else
        {
         arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E270);
         go=false;
        }
       }
       else
       {
        arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E271);
        // A '.' at the end of the tokens has no member name; it is reported and the status set to
        // 1, but go is already false, so the loop ends.
        Status=1; // Report EOT Reached within
       }
      }
      else
       go = false;
      break;
    default:
      go=false;
      break;
    }
   }
   // Brackets left open turn any earlier status into 2, but Result is still returned and may hold
   // a partly built tree.
   if (BracketsStack.Count != 0)
    Status = 2; // Unballanced brackets found at end of expression.
   return Result; // Return result from this point
  }

  /// <summary>
  /// This function is only used in VisualComponents mode;
  /// overriden from STParserVC Descendant.
  /// </summary>
  /// <param name="KWasExpr">String with a test keyword</param>
  /// <returns>True if tested keyword is to be treated as an expression operator</returns>
  public virtual bool IsVCExpressionKeyword(string KWasExpr)
  { // Always return false
   return false;
  }

  /// <summary>
  /// Converts a string to its integral value; supports typed constants and based constants
  /// Wrapper for ParseInt function
  /// </summary>
  /// <param name="s">String to be parsed</param>
  /// <param name="r">Parsed value</param>
  /// <returns>True if successful, False on a string without a valid integral representation
  /// or overflow</returns>
  public static Boolean ParseIntST(string s, out int r)
  {
   return ParseInt(s, out r, null);
  } // ParseIntST

  /// <summary>
  /// Converts a string to its integral representation as int. Supports typed literal
  /// </summary>
  /// <param name="s">String to convert</param>
  /// <param name="r">Integer representatioin</param>
  /// <param name="GlobalRoot">reference to IdentRoot to resolve referenced types</param>
  /// <returns>True if convertion successful</returns>
  public static Boolean ParseInt(string s, out int r,IdentRoot GlobalRoot)
  {
   int k;
   char[] sym;
   // Without '#' the text is a plain decimal integer after underscores are removed, e.g. "1_000"
   // gives 1000.
   int i = s.IndexOf('#');
   if (i < 0)
   {
    s = STUtils.RemoveUnderscore(s);
    return int.TryParse(s, out r);
   }
   else
   { // Verify that prefix is a basic data type if yes proceed with
     // convertion as usual, just convert the returned value to the
     // integer value.
    string typeKey = s.Substring(0, i);
    int up;
    STAbstractType type = null;
    // Without a GlobalRoot no type prefix can be recognised, so any text before '#' is tried only
    // as a number base.
    if (GlobalRoot != null) // Only check when settings dictionary are binded.
    {
     type = GlobalRoot.GetBasicType(typeKey);
    }
    if (type == null)
    { // Check if the part left of the hash is a valid number base
     typeKey = STUtils.RemoveUnderscore(typeKey);
     // The prefix before '#' is parsed again as an integer and used as the base, e.g. "16#FF"
     // gives 15*16+15 = 255 and "2#101" gives 5.
     if (ParseInt(typeKey,out up, GlobalRoot))
     {
      s = s.Remove(0, i + 1);
      s = STUtils.RemoveUnderscore(s);
      // The base is taken as an absolute value, so a negative prefix still sets the radix while
      // the sign of up decides the sign of the result.
      k = Math.Abs(up);
      r = 0;
      sym = s.ToCharArray();
      for (int j = 0; j < sym.Length; j++)
      {
       // Multiplying before the sign check means a leading sign adds nothing: r is 0 at j == 0, so
       // "16#-A" gives -10.
       r = r * k;
       if (sym[j] == '+' || sym[j] == '-')
       {
        if (j == 0)
        {
         if (sym[j] == '-')
         up=-up;
         continue;
        }
        else
         return false;
       }
       if ((sym[j] >= '0')  &&  (sym[j] <= '9'))
       {
        i = System.Convert.ToInt32(sym[j]) - Convert.ToInt32('0');
        if (i >= k)
         return false;
        r = r + i;
       }
       else
       {
        // Letters count from 10 ('A' or 'a' is 10), and every digit must be below the base, so
        // "8#9" and "10#A" fail. Overflow is not checked and wraps silently.
        i = System.Convert.ToInt32(Char.ToUpper(sym[j])) - System.Convert.ToInt32('A') + 10;
        if ((i < 10) || (i > 35) || (i >= k))
         return false;
        r = r + i;
       }
      }
      if (up < 0)
       r = -r;
      return true;
     }
     else
     {
      r = 0;
      return false;
     }
    }
    else
    {
     s = s.Remove(0, i + 1);
     if (ParseInt(s,out r, GlobalRoot))
     {
      // A typed literal such as INT#5 parses the value part again (which may itself be based) and
      // succeeds only when the prefix type falls in the INT or UINT category; r keeps the value
      // even when false is returned.
      CategoryType ct = GlobalRoot.GetCategoryType(type);
      return (ct == CategoryType.ctUINTType) ||
             (ct == CategoryType.ctINTType);
     }
     else
     {
      r = 0;
      return false;
     }
    }
   }
  } // ParseInt

  public static Boolean ParseLInt(string s, out long r, IdentRoot GlobalRoot)
  {
   long k;
   char[] sym;
   int i = s.IndexOf('#');
   if (i < 0)
   {
    s = STUtils.RemoveUnderscore(s);
    return long.TryParse(s, out r);
   }
   else
   {  // Verify that prefix is a basic data type if yes proceed with
     // convertion as usual, just convert the returned value to the
     // integer value.
    string typeKey = s.Substring(0, i);
    int up;
    STAbstractType type = null;
    if (GlobalRoot != null) // Only check when settings dictionary are binded.
    {
     type = GlobalRoot.GetBasicType(typeKey);
    }
    if (type == null)
    { // Check if the part left of the hash is a valid number base
     // The base prefix is parsed with the 32-bit ParseInt; only the digits after '#' are gathered
     // into a long.
     if (ParseInt(typeKey,out up, GlobalRoot))
     {
      s = s.Remove(0, i + 1);
      s = STUtils.RemoveUnderscore(s);
      k = Math.Abs(up);
      r = 0L;
      sym = s.ToCharArray();
      for (i = 0; i < sym.Length; i++)
      {
       r = r * k;
       if (sym[i] == '+' || sym[i] == '-')
       {
        if (i == 0)
        {
         if (sym[i] == '-')
         up=-up;
         continue;
        }
        else
         return false;
       }
       // Unlike ParseInt, this loop never checks a digit against the base, so digits out of range
       // are accepted and only 64-bit overflow wraps.
       if ((sym[i] >= '0') && (sym[i] <= '9'))
        r = r + (System.Convert.ToInt64(sym[i]) - Convert.ToInt64('0'));
       else
        r = r + (System.Convert.ToInt64(Char.ToUpper(sym[i])) - Convert.ToInt64('A') + Convert.ToInt64(10));
      }
      if (up < 0)
       r = -r;
      return true;
     }
     else
     {
      r = 0L;
      return false;
     }
    }
    else
    {
     s = s.Remove(0,i+1);
     if (ParseLInt(s, out r, GlobalRoot))
     {
      CategoryType ct = GlobalRoot.GetCategoryType(type);
      return (ct == CategoryType.ctUINTType) ||
             (ct == CategoryType.ctINTType);
     }
     else
     {
      r = 0L;
      return false;
     }
    }
   }
  }

  public Boolean ParseFloatI(string s, out double r, IdentRoot GlobalRoot) { return ParseFloat(s, out r, GlobalRoot); }
  public static Boolean ParseFloat(string s, out double r, IdentRoot GlobalRoot)
  {
   int i = s.IndexOf('#');
   if (i < 0)
   {
    s = STUtils.RemoveUnderscore(s);
    return double.TryParse(s, System.Globalization.NumberStyles.Any, STUtils.getSTDecimalFormatter(), out r);
   }
   else
   {  // Verify that prefix is a basic data type if yes proceed with
     // convertion as usual, just convert the returned value to the
     // integer value.
    string typeKey = s.Substring(0, i);
    STAbstractType type = null;
    if (GlobalRoot != null) // Only check when settings dictionary are binded.
    {
     type = GlobalRoot.GetBasicType(typeKey);
    }
    // A floating-point literal never takes a number base: text before '#' must name a known type,
    // otherwise parsing fails.
    if (type == null)
    { // The part left of the hash is not a known type
     {
      r = 0;
      return false;
     }
    }
    else
    {
     s = s.Remove(0, i + 1);
     if (ParseFloat(s, out r, GlobalRoot))
     {
      CategoryType ct = GlobalRoot.GetCategoryType(type);
      // A typed float such as REAL#1.5 succeeds only when the prefix type is in the REAL category.
      return ct == CategoryType.ctREALType;
     }
     else
     {
      r = 0d;
      return false;
     }
    }
   }
  } // ParseFloat


  /// <summary>
  /// Implements entry to recursive descent parser for a single programme
  /// block plus its local declarations.
  /// </summary>
  /// <param name="nwPrg">Handle for the programme structure.</param>
  /// <param name="arg">An implementation of <see cref="ParserArguments">ParserArguments</see> containing
  /// all information required to control process of parsing.</param>
  /// <returns>True if successful, False otherwise.</returns>
  public bool ParseProgramBlock_Level1(ParserArguments arg, out STProgram nwPrg)
  {
   // Matched by PopErrorFlag at the end; it reports whether errors were raised inside this block,
   // even ones that only produced a report without an early return. Early returns leave the flag
   // pushed.
   arg.Errors.PushErrorFlag();
   nwPrg = null;
   bool prefixEntered = false;
   if ((arg.Tokens.it.Typ == STTokenType.ttKeyword) &&
       (arg.Tokens.it.Tekst.Equals("PROGRAM", StringComparison.CurrentCultureIgnoreCase)))
   {
    nwPrg = new STProgram();
    nwPrg.fSrcLineOffset = arg.Tokens.it.LiniaKodu;
    nwPrg.fSourceCodeInfo = arg.SourceInfo;
    if (!arg.Tokens.NextTo())
     return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
    if (arg.Tokens.it.Typ == STTokenType.ttIdentifier)
    {
     String PrgBlkName = arg.Tokens.it.Tekst;
     nwPrg.Nazwa = PrgBlkName; // Name of the object in case we need to report errors below this one.
     // The program name becomes the search prefix for names declared inside it, and LeavePrefix
     // undoes this after END_PROGRAM; an early error return leaves the prefix entered.
     arg.EnterPrefix(PrgBlkName); // Limit searching paths for below
     prefixEntered = true;
     if (!arg.Tokens.NextTo())
      return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
     // Visual Components purporse
     if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing) &&
         arg.Tokens.it.Tekst.Equals(";"))
      arg.Tokens.NextTo();
     if (arg.Tokens.it.Typ == STTokenType.ttVCBlock)
     {
      HandleVCForObject(arg.Tokens.it, nwPrg, arg);
      arg.Tokens.NextTo();
     }
     // Verify if user comment is following the identifier
     if (arg.Tokens.it.Typ == STTokenType.ttDirective)
     {
      if (CheckIsDirective(arg.Tokens.it,"COMMENT",true))
      {
       // The slice drops eleven leading and two trailing characters of the COMMENT directive text,
       // keeping only the user text.
       nwPrg.UserComment = arg.Tokens.it.Tekst.Substring(11,arg.Tokens.it.Tekst.Length-13);
      }
      else
       arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, String.Format(Messages.Parser_W022,arg.Tokens.it.Tekst));
      arg.Tokens.NextTo();
     }
     // VAR and VAR_EXTERNAL sections may come in any order and any number; the loop ends at the
     // first token that opens neither.
     while ((arg.Tokens.it.Typ == STTokenType.ttKeyword) &&
            ((arg.Tokens.it.Tekst.Equals("VAR")) ||
             (arg.Tokens.it.Tekst.Equals("VAR_EXTERNAL"))))
     {
      if (arg.Tokens.it.Tekst.Equals("VAR"))
      {
       arg.InitFlag=0;
       arg.BeginKeyword = "VAR";
       arg.ClearVarTypes();
       // ParseVariableBlock_Level1 uses ClearVarTypes before and after, so variables parsed in one
       // section never carry over into the next section's merge.
       if (ParseVariableBlock_Level1(arg, 67))
       { // Merge parsed variable list to the structure
        if (! nwPrg.MergeVariablesForObject(arg,false,true))
         return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,Messages.Parser_E04C);
        if (arg.HasDefinedVariables)
        {
         // Issue a warning if we have local variables that use the same pname as global ones
         foreach (STIdentifier copiedIt in arg.ParsedVars)
         {
          STVariable locVar = copiedIt as STVariable;
          int i;
          STIdentifier globVarAsID = arg.GlobalRoot.QueryGlobalNameType(copiedIt.Nazwa, out i);
          if ((locVar != null) && (globVarAsID != null ) )
          { // Snippet to compare types
           STVariable globVar = globVarAsID as STVariable;
           if (globVar!=null)
           {
            // A local with the same name as a global is reported with a hint when the global has
            // the flag tested by optEnable4ByteModeForArm, and with a warning otherwise.
            if (CPD_Objs.HasBitSet(globVar.VarVisibility,STParser.optEnable4ByteModeForArm))
             arg.Errors.ReportHint(locVar.fSrcLineOffset,String.Format(Messages.Parser_H001,locVar.PNazwa,globVar.PNazwa));
            else
             arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, String.Format(Messages.Parser_W023,copiedIt.Nazwa));
           }
          }
         }
         arg.ClearVarTypes();
        }
        arg.ClearVarTypes();
       }
       else
        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,Messages.Parser_E04D);
      }
      else if (arg.Tokens.it.Tekst.Equals("VAR_EXTERNAL"))
      {
      if (!ParseVarExternalSection_Level1(arg, nwPrg))
       return false;
      }
      else
       return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,Messages.Parser_E056);
     }
    }
    else if (arg.Tokens.it.Tekst.Equals("VAR_GLOBAL"))
    { // Global variables declaration
     // This is a potential point of a problem with fine tuning parameter passing to variable declaration blocks.
     arg.ClearVarTypes();
     // A VAR_GLOBAL block is read like a program: the same section parser is used, but with the
     // global-visibility flag, and the result goes into GlobalRoot rather than into a program.
     arg.InitFlag=STParser.optEnable4ByteModeForArm;
     arg.BeginKeyword="VAR_GLOBAL";
     bool t=ParseVariableBlock_Level1(arg, 123);
     if (t)
     {
      if (!arg.GlobalRoot.MergeGlobalVariables(arg))
       arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,Messages.Parser_E057);
     }
     else
      return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,Messages.Parser_E058);
    }
    else
     return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, String.Format(Messages.Parser_E059, arg.Tokens.it.Tekst));
    // End of either prody or var_global declaration
    { // Search for segment from here up to last occurance of END_PROGRAM
      bool locStatus;
      // The whole body up to END_PROGRAM is stored as raw tokens in fInitTokens and not parsed
      // here. On the VAR_GLOBAL path nwPrg is still null at this point.
      nwPrg.fInitTokens = arg.Tokens.ExtractPartTo(out locStatus, "END_PROGRAM");
      if (!locStatus)
       return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, String.Format(Messages.Parser_E05A, nwPrg.PNazwa));
      // Leave current prog block prefix
      if (prefixEntered)
       arg.LeavePrefix();
      // Change into Next token
      arg.Tokens.NextTo();
      // Visual Components semicolon
      if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing) &&
           (arg.Tokens.it.Typ == STTokenType.ttDelimiter) && arg.Tokens.it.Tekst.Equals(";"))
       arg.Tokens.NextTo();
    }
   }
   else
    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E05B);
   return ! arg.Errors.PopErrorFlag();
  }

  /// <summary>
  /// Implements parser entry for a VAR_EXTERNAL section of the programme unit.
  /// </summary>
  public bool ParseVarExternalSection_Level1(ParserArguments arg, STIdentifier MasterId)
  {
   BasicToken copiedToken = arg.Tokens.PeekNextToken();
   int rid;
   // An AUTO directive right after VAR_EXTERNAL imports every suitable global instead of reading a
   // declaration list; the rest of the section is skipped up to END_VAR.
   if (CheckIsDirective(copiedToken, "AUTO",false))
   { // This code section is used for automatic input for global variables to program
     // API. We need to check if within an identifier exists a value of equivalent type
     List<STVariable> GVars = arg.GlobalRoot.GetGlobalVarList();
     foreach (STVariable globVar in GVars)
     {
      if (globVar.VarType==null)
       globVar.VarType=arg.GlobalRoot.QueryGlobalNameType(globVar.VarTypeAsString,out rid) as STAbstractType;
      // Globals are skipped when their type can't be resolved, when they are arrays or function
      // blocks, when visibility bit 0x04 is set, or when the type has ATFlags bit 0x01.
      if ((globVar.VarType != null) &&
            !CPD_Objs.HasRequiedType(globVar.VarType.TypeCat, STTypeCat.tcArrayType, STTypeCat.tcFunctionBlock) &&
            !CPD_Objs.HasBitSet(globVar.VarVisibility, 0x04) &&
            !CPD_Objs.HasBitSet(globVar.VarType.ATFlags, 0x01))
      { // Build a new external var
       STVariable nvVar = new STVariable();
       nvVar.Nazwa = globVar.Nazwa;
       nvVar.UserComment = Messages.Parser_U00D;
       // Don't bother to calculate location, it will be assigned to the process variable task part.
       nvVar.VarVisibility = STVariable.vvGlobalShadow;
       nvVar.VarVisibility |= globVar.VarVisibility;
       nvVar.VarVisibility &= ~STParser.optEnable4ByteModeForArm;
       nvVar.VarVisibility &= ~0x08; // No '4AT' entries here
       nvVar.VarVisibility &= ~0x70;
       nvVar.fSrcLineOffset = arg.Tokens.it.LiniaKodu;
       nvVar.fSourceCodeInfo = arg.SourceInfo;
       nvVar.VarTypeAsString = globVar.VarTypeAsString;
       nvVar.fAllocSize = globVar.fAllocSize;
       nvVar.fAllocated = globVar.fAllocated;
       if (! MasterId.RegisterMemberEx(nvVar,arg.Errors, arg.Tokens.it.LiniaKodu))
        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, String.Format(Messages.Parser_E04E,nvVar.Nazwa));
      }
     }
     if (! arg.Tokens.SeekToKeywords("END_VAR"))
      return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
     // Forward'em to next token after the keyword END_VAR
     arg.Tokens.NextTo();
     if (CPD_Objs.HasBitSet(arg.TokenizerFlags,STParser.optEnableVCParsing) &&
         (arg.Tokens.it.Typ == STTokenType.ttDelimiter) && arg.Tokens.it.Tekst.Equals(";"))
      arg.Tokens.NextTo();
   }
   else
   {
    // Check if the 'keyword' ius not an 'END_VAR' possibly going to open an empty section, give a hint
    if ((copiedToken.Typ == STTokenType.ttKeyword) &&
        copiedToken.Tekst.Equals("END_VAR",StringComparison.CurrentCultureIgnoreCase))
     arg.Errors.ReportHint(copiedToken.LiniaKodu,Messages.Parser_H00E);
    arg.BeginKeyword = "VAR_EXTERNAL";
    arg.InitFlag = 0;
    arg.ClearVarTypes();
    if (!ParseVariableBlock_Level1(arg, 3))
     return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E04F);
    if (arg.HasDefinedVariables)
    {
     // Each of the variable inside block must be defined in higher scope (global) and it must have a GLOBAL flag
     // 'external' identifier's type must be the name of global identifier declared with its type
     // in the context where program block is to be executed within script executive.
     foreach (STIdentifier copiedIt in arg.ParsedVars)
     { // Retrieve variable declaration from the list of defined variables in the context
      STVariable tmpVar = copiedIt as STVariable;
      STVariable tmpgVar;
      STIdentifier tmpgVarC = arg.GlobalRoot.QueryGlobalNameType(copiedIt.Nazwa, out rid);
      if (tmpVar == null)
       return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, String.Format(Messages.Parser_E050, copiedIt.Nazwa));
      if (tmpgVarC == null)
       return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, String.Format(Messages.Parser_E051, copiedIt.Nazwa));
      tmpgVar = tmpgVarC as STVariable;
      if (tmpgVar == null)
       return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,String.Format(Messages.Parser_E052, copiedIt.Nazwa));
      // A declared external must name an existing variable that carries the global flag and has
      // the same type; any mismatch stops the whole section.
      if ((tmpgVar.VarVisibility & STParser.optEnable4ByteModeForArm) == 0)
       return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,String.Format(Messages.Parser_E055, copiedIt.Nazwa));
      if (!arg.GlobalRoot.IsTwoTypesEqual(tmpgVar, tmpVar))
       return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, String.Format(Messages.Parser_E054, copiedIt.Nazwa));
      // Check for a special subcase other than Identity
      if (tmpVar.VarType.TypeCat == STTypeCat.tcArrayType)
      { // Allow array reference by pointer; insert hint.
       arg.Errors.ReportHint(tmpVar.fSrcLineOffset, String.Format(Messages.Parser_H009, tmpgVar.PNazwa));
       // Just leave here
       continue;
      }
      // Check if the type is undefined (i.e. hidden); such an entry is only reported
      // with a warning and not registered.
      if (CPD_Objs.HasBitSet(tmpVar.VarType.ATFlags, 0x01))
      {
       arg.Errors.ReportWarning(tmpVar.fSrcLineOffset, String.Format(Messages.Parser_W08E, copiedIt.Nazwa));
       continue;
      }
      // Finally register the entry as external variable and make it a reference copy from the global list
      if (!MasterId.RegisterMemberEx(tmpVar, arg.Errors, arg.Tokens.it.LiniaKodu))
       return false;
      // The external bit is set only after registration succeeds.
      tmpVar.VarVisibility |= STVariable.vvGlobalShadow;
     }
     arg.ClearVarTypes();
    }
   }
   return true;
  } // ParseVarExternalSection_Level1

  public virtual ParserArguments GetDefaultParserArgumentsInstance()
  {
   ParserArguments Result = new ParserArguments();
   // Every compilation starts with empty error, identifier, CASE and symbol stores; pointer width
   // is left unset for later setup.
   Result.CurrentPrefix = fDefNamespace;
   Result.Errors = new LocationList();
   Result.GlobalRoot = new IdentRoot();
   Result.CaseItems = new Stack<CaseSTLangItem>();
   Result.CompilerWidth = ParserArguments.PointerWidth.pwNotSet;
   Result.DefinedSymbols = new Dictionary<string,KeyValPair>();
   return Result;
  }

  [Obsolete]
  public ParserArguments AutoParseSingleString(string ParseStream,string VMDescriptor, out bool Result, String SourceFile)
  { // Quick parse entry defaults to no optimization
   return AutoParseSingleString(ParseStream,VMDescriptor,out Result,SourceFile,0,0,0,0);
  }

  /// <summary>
  /// Performs a fast in-memory intermediate assembler generation
  /// </summary>
  [Obsolete]
  public ParserArguments AutoParseSingleString(string ParseStream,string VMDescriptor, out bool Result, String SourceFile, int ExtraParams, int TokenizerParams, int OptimizeLevel, int GeneratorParams)
  {
   ParserArguments Arguments = PrepareCompilationArguments(VMDescriptor,out Result,SourceFile,ExtraParams,TokenizerParams,OptimizeLevel,GeneratorParams);
   // Compilation runs only when preparing the arguments succeeded; the arguments are returned in
   // both cases so that their Errors can be read.
   if (Result)
    Result = DoCompilationProcess(Arguments,ParseStream);
   return Arguments;
  }  
  
 } // End of STPARSER
} // End of Namespace
