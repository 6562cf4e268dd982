/*
 * Parses the right-hand side of a Structured Text type declaration into an array, struct, sized
 * string or alias type object, and also decodes direct hardware address text and initial-value
 * expressions. ParseImplementationType and ObtainTypeName call each other: when an inline ARRAY,
 * STRUCT or sized STRING appears where a type name is expected, it is parsed recursively under a
 * generated unique name and registered in the current namespace. Both methods work on the shared
 * cursor arg.Tokens, whose current token 'it' moves with NextTo and PrevTo, so each step depends
 * on where the previous one left the cursor. Errors are collected in arg.Errors, and most failing
 * steps return false at once.
 */
using System;
using System.Collections.Generic;
using System.Text;
//using PelleRa.STLangTypes;
//using PelleRa.STLangVars;
//using PelleRa.STLibClass;
//using PelleRa.STLibCompile;
//using PelleRa.STLibOper;
//using PelleRa.STLibTarget;
//using PelleRa.STLibGlobalSymbol;

namespace PelleRa.STComp05
{
	public partial class STParser
	{
  	
    #region Type Implementation

    /// <summary>
    /// The cursor must sit on the token before the type body, because the first NextTo below moves
    /// onto it. The first body token picks the form. The cursor ends on the token after the type
    /// body. reqSemi is read only by the ARRAY form, which otherwise accepts a missing final ";".
    /// </summary>
    public bool ParseImplementationType(string NazwaTypu, out STAbstractType ptyp, ParserArguments arg, bool reqSemi)
    {
      LocationList loce = arg.Errors;
      TokenList Tokens = arg.Tokens;
      // typelin is taken before the cursor advances, so the type objects built below record the
      // line where the declaration started.
      int typelin = Tokens.it.LiniaKodu;
      
      ptyp = null;
      if (!Tokens.NextTo())
        return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
      
      // Identifiers and keywords share one branch. ARRAY, STRUCT, STRING and WSTRING open their
      // own forms, and any other word is taken as the name of an existing type to alias.
      switch (Tokens.it.Typ)
      {
        // Can be:
        //	- qualified name of ST type type
        //	- STRING(%%)
        
        case STTokenType.ttIdentifier: // Reference to earier declared ST-type
        case STTokenType.ttKeyword:
          
          // Tablice TABLICE
          // ARRAY [1..5,1..10] OF INT := [50(0), 3(2, 3, 4), 20(0)];
          if (Tokens.it.Tekst.Equals("ARRAY", StringComparison.CurrentCultureIgnoreCase))
          {
            // ARRAY is matched case-insensitively, unlike STRUCT and STRING below. For example,
            // ARRAY [1..5,1..10] OF INT yields two levels, each with two INT bound variables
            // registered as members of the array type.
            STArrayType typarr = new STArrayType();
            
            typarr.Nazwa = NazwaTypu;
            typarr.fSourceCodeInfo = arg.SourceInfo;
            typarr.fSrcLineOffset = typelin;
            
            // tablica wielowymiarowa?
            // Przejdź do sekwencji deklaracji dgranicy tablicy
            if (!Tokens.NextTo())
              return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
            
            // Directives may sit between ARRAY and "[". COMMENT stores the token text without its
            // first 11 and last 2 characters, STRDISP sets bit 0 of fArrAttributes, and any other
            // directive only warns.
            while (Tokens.it.Typ == STTokenType.ttDirective)
            {
              if (CheckIsDirective(Tokens.it, "COMMENT", true))
                typarr.UserComment = Tokens.it.Tekst.Substring(11, Tokens.it.Tekst.Length-13);
              else
              if (CheckIsDirective(Tokens.it, "STRDISP", false))
                typarr.fArrAttributes |= 1;
              else
                loce.ReportWarning(Tokens.it.LiniaKodu, String.Format(Messages.Parser_W02D, Tokens.it.Tekst));
              
              if (!Tokens.NextTo())
                return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
            }
            
            // After the directives the cursor must be on "[", which also lets the level loop below
            // run at least once.
            if (Tokens.it.Typ != STTokenType.ttDelimiter || !Tokens.it.Tekst.Equals("[", StringComparison.CurrentCultureIgnoreCase))
              return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E031); // syntax
            
            // Wczytuj sekwencje deklaracji przedzeiłów
            int lev = 0;
            // Each pass starts on "[" or "," and consumes one "low..high" pair, ending on "," or
            // "]". The loop stops at "]".
            while (!Tokens.it.Tekst.Equals("]"))
            {
              STArrayLevel alev = new STArrayLevel(lev);
              // Bound names combine the type name with the level as two hex digits, so type T at
              // level 10 gets T?LOW?0A and T?UPR?0A. This keeps the bound members of different
              // levels distinct within the type.
              alev.LowBound.Nazwa = String.Format("{0}?LOW?{1:X02}", typarr.Nazwa, lev);
              alev.UprBound.Nazwa = String.Format("{0}?UPR?{1:X02}", typarr.Nazwa, lev);
              alev.LowBound.VarTypeAsString = alev.UprBound.VarTypeAsString = "INT";
              alev.LowBound.VarVisibility = alev.UprBound.VarVisibility = 0x100004;
              alev.LowBound.fSourceCodeInfo = alev.UprBound.fSourceCodeInfo = arg.SourceInfo;
              // Both bounds are typed INT and keep their source expression in fInitTokens, so a
              // bound written as an expression is stored as tokens rather than as a number.
              alev.LowBound.fSrcLineOffset = alev.UprBound.fSrcLineOffset = Tokens.it.LiniaKodu;
              
              // Pobierz granice ELEMENTÓW TABLICY
              if (!Tokens.NextTo())
                return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
              
              // zawsze moze byc const wyr. (jesli tak, jego wartosc moze byc nieosiagalna na danym targecie)
              alev.LowBound.fInitTokens = ParseExpression(arg, out var ptret);
              
              // complete also LowBoundAsInt if known ... well... if constant
              if (alev.LowBound.fInitTokens.Lista.Count == 1 && (alev.LowBound.fInitTokens.Lista[0].Typ == STTokenType.ttImmConstant))
                ParseInt(alev.LowBound.fInitTokens.Lista[0].Tekst, out alev.LowBoundAsInt, arg.GlobalRoot);
              
              // A nonzero ptret means the lower bound expression failed. LowBoundAsInt is filled
              // only when exactly one immediate constant token came back: 1..5 gives 1, while N..5
              // or 2*3..5 leaves it untouched.
              if (ptret != 0)
                return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E032); // syntax
              
              // ParseExpression leaves the cursor on the token after the lower bound, and that
              // token must be "..".
              if (!Tokens.it.Tekst.Equals("..", StringComparison.CurrentCultureIgnoreCase))
                return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E033); // syntax
              
              // Pobierz granice ELEMENTÓW TABLICY
              if (!Tokens.NextTo())
                return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
              
              // zawsze moze byc const wyr. (jesli tak, jego wartosc moze byc nieosiagalna na danym targecie)
              alev.UprBound.fInitTokens = ParseExpression(arg, out ptret);
              // The upper bound follows the same rule: only a single immediate constant token
              // fills UprBoundAsInt.
              if (ptret != 0)
                return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E032); // syntax
              
              // complete also UprBoundAsInt if known ... well... if constant
              if (alev.UprBound.fInitTokens.Lista.Count == 1 && (alev.UprBound.fInitTokens.Lista[0].Typ == STTokenType.ttImmConstant))
                ParseInt(alev.UprBound.fInitTokens.Lista[0].Tekst, out alev.UprBoundAsInt, arg.GlobalRoot);
              
              // The upper bound must be followed by "," (another level) or "]" (end of the list).
              // Only then is the level added and its two bound variables registered. lev is then
              // incremented so the next level gets the next index in its names; any other token is
              // a syntax error.
              if (Tokens.it.Typ == STTokenType.ttDelimiter)
              {
                if (!Tokens.it.Tekst.Equals("]", StringComparison.Ordinal) && !Tokens.it.Tekst.Equals(",", StringComparison.Ordinal))
                  return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E203);
                
                typarr.Levels.Add(alev);
                // If registering either bound fails, parsing ends with false, although the level
                // object has already been added to Levels at that point.
                if (!typarr.RegisterMemberEx(alev.LowBound, loce, Tokens.it.LiniaKodu) ||
                    !typarr.RegisterMemberEx(alev.UprBound, loce, Tokens.it.LiniaKodu)) return false;
                lev++;
              }
              else
                return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E035); // syntax
            }
            
            // po zakończeniu definicji : Rodzaj
            if (!Tokens.NextTo(STTokenType.ttKeyword, "OF"))
              return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E036);
            
            // Pobierz nazwę rodzaju prystego
            if (!Tokens.NextTo())
              return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
            
            // The element type may be a name or an inline ARRAY, STRUCT or sized STRING.
            // ObtainTypeName steps back after named and inline types, so the cursor sits on their
            // last token and the NextTo below reaches the token after it.
            if (!ObtainTypeName(Tokens, arg, out typarr.TypeOfAsString, out typarr.TypeOf, true))
              return arg.Errors.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seTypeNameExpected);
            
            // Pobierz START VALUE
            if (!Tokens.NextTo())
              return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
            
            // An optional ":=" initializer for the whole array, such as [50(0), 3(2, 3, 4),
            // 20(0)], is kept as tokens in fInitTokens and not evaluated here.
            if (Tokens.it.Tekst.Equals(":="))
            {
              if (!Tokens.NextTo())
                return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
              
              typarr.fInitTokens = ParseExpression(arg, out var ptret);
              if (ptret != 0)
                return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E03A); // syntax
            }
            
            // ptyp is set before the ";" check, so when reqSemi makes a missing terminator an
            // error, the built array is still in ptyp. With reqSemi false, as ObtainTypeName may
            // pass for an inline array, the cursor simply stays on whatever token followed.
            ptyp = typarr;
            
            // koncem deklaracji zawsze musi byc ";"
            if (!Tokens.it.Tekst.Equals(";"))
            {
              if (reqSemi)
                return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E03B); // syntax
            }
          }
          else
          // STRUCTURY / STRUKTURY
          if (Tokens.it.Tekst.Equals("STRUCT"))
          {
            // STRUCT is compared case-sensitively, so a lowercase struct falls through to the
            // alias branch. ptyp is set immediately, so the caller can see the partly built struct
            // even when a member fails.
            STStructType typstruct = new STStructType();
            
            ptyp = typstruct;
            
            typstruct.Nazwa = NazwaTypu;
            typstruct.fSourceCodeInfo = arg.SourceInfo;
            typstruct.fSrcLineOffset = typelin;
            
            // Wczytuj sekwencje deklaracji przedzeiłów
            if (!Tokens.NextTo())
              return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
            
            // At struct level only the COMMENT directive is used, trimmed the same way as for
            // arrays; other directives only warn.
            while (Tokens.it.Typ == STTokenType.ttDirective)
            {
              if (CheckIsDirective(Tokens.it, "COMMENT", true))
                typstruct.UserComment = Tokens.it.Tekst.Substring(11, Tokens.it.Tekst.Length-13);
              else
                loce.ReportWarning(Tokens.it.LiniaKodu, String.Format(Messages.Parser_W01E, Tokens.it.Tekst));
              
              if (!Tokens.NextTo())
                return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
            }
            
            // cindex numbers the members in declaration order from 0, so members a, b, c get 0, 1,
            // 2. The loop runs until END_STRUCT in any letter case, so STRUCT END_STRUCT gives a
            // struct with no members.
            int cindex = 0;
            while (!Tokens.it.Tekst.Equals("END_STRUCT", StringComparison.CurrentCultureIgnoreCase))
            {
              // Each member has the form name [directives] : type [:= expr] ; and must start with
              // an identifier. Any other token ends parsing with an error.
              if (Tokens.it.Typ == STTokenType.ttIdentifier)
              {
                STVariable schild = new STVariable();
                schild.Nazwa = Tokens.it.Tekst;
                schild.OrderNumber = cindex++; // sequential index
                schild.fSourceCodeInfo = arg.SourceInfo;
                schild.fSrcLineOffset = Tokens.it.LiniaKodu;
                
                if (!Tokens.NextTo())
                  return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                
                // Directives after a member name may set that member's own comment; other
                // directives only warn.
                while (Tokens.it.Typ == STTokenType.ttDirective)
                {
                  if (CheckIsDirective(Tokens.it, "COMMENT", true))
                    schild.UserComment = Tokens.it.Tekst.Substring(11, Tokens.it.Tekst.Length-13);
                  else
                    loce.ReportWarning(Tokens.it.LiniaKodu, String.Format(Messages.Parser_W01E, Tokens.it.Tekst));
                  
                  if (!Tokens.NextTo())
                    return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                }
                
                // Pobierz Nazwę var-rodzaju
                if (Tokens.it.Typ == STTokenType.ttOperator && Tokens.it.Tekst.Equals(":", StringComparison.Ordinal))
                {
                  if (!Tokens.NextTo())
                    return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                  
                  if (!ObtainTypeName(Tokens, arg, out schild.VarTypeAsString, out schild.VarType, true))
                    return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seTypeNameExpected);
                  
                  // A named type comes back from ObtainTypeName with only its text, so it is
                  // looked up globally here. The found type's PNazwa then replaces the written
                  // name. If the lookup fails, the out value o is put into the error message.
                  if (schild.VarType == null)
                  {
                    schild.VarType = arg.GlobalRoot.QueryGlobalNameType(schild.VarTypeAsString, out int o) as STAbstractType;
                    if (schild.VarType == null)
                      return loce.ReportError(Tokens.it.LiniaKodu, string.Format(Messages.Parser_E03C, schild.VarTypeAsString, o));
                    schild.VarTypeAsString = schild.VarType.PNazwa;
                  }
                  
                  // Pobierz Initialize Exp
                  if (!Tokens.NextTo())
                    return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                  
                  // An initializer is stored as tokens and not evaluated. On failure, the struct
                  // name, the member name and the code ret all go into the message.
                  if (Tokens.it.Typ == STTokenType.ttOperator && Tokens.it.Tekst.Equals(":=", StringComparison.Ordinal))
                  {
                    if (!Tokens.NextTo())
                      return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                    
                    schild.fInitTokens = ParseExpression(arg, out var ret);
                    if (ret != 0)
                      return loce.ReportError(Tokens.it.LiniaKodu, string.Format(Messages.Parser_E221, typstruct.PNazwa, schild.Nazwa, ret));
                  }
                  
                  // Pobierz sygnał konca zdef cechy
                  if (Tokens.it.Typ == STTokenType.ttDelimiter && Tokens.it.Tekst.Equals(";", StringComparison.Ordinal))
                  {
                    // A member is registered only after its ";" is seen, so a member with a syntax
                    // error is never added to the struct.
                    if (!typstruct.RegisterMemberEx(schild, loce, Tokens.it.LiniaKodu)) return false;
                    if (!Tokens.NextTo())
                      return loce.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
                  }
                  else
                    return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E03D); // syntax
                }
                else
                  return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E03E); // syntax
              }
              else
                return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E03F); // syntax
            }
            
            // Moves past END_STRUCT, so the cursor ends on the token that follows it.
            Tokens.NextTo();
          }
          else
          // STRING(%%)
          if (Tokens.it.Tekst.Equals("STRING") ||
              Tokens.it.Tekst.Equals("WSTRING"))
          {
            // STRING and WSTRING must match exact uppercase text. WSTRING selects the wide variant
            // through the last constructor argument.
            bool iswide = Tokens.it.Tekst.Equals("WSTRING");
            
            STBIStringType typstring = new STBIStringType(NazwaTypu, 0, "''", iswide ? 1 : 0);
            ptyp = typstring; // final object to be returned
            
            // Pobierz opcjonalny rozmiar
            if (!Tokens.NextTo())
              return arg.Errors.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
            
            // An optional size in () or [] may follow. Without one, the type keeps its constructor
            // defaults and the cursor stays on the token after the keyword.
            if (Tokens.it.Tekst.Equals("(") || Tokens.it.Tekst.Equals("["))
            {
              // stri records the opening delimiter so the closing one can be matched further down.
              var stri = Tokens.it.Tekst;
              Tokens.NextTo();
              
              // The size is evaluated in the scope of the current namespace prefix, or of the
              // first global entry when that prefix is not found.
              STIdentifier absint = arg.GlobalRoot.QueryGlobalNameType(arg.CurrentPrefix, out var i) ?? arg.GlobalRoot.Lista[0];
              
              // The size expression is parsed, checked to be non-empty, turned into a tree and
              // evaluated to a constant before its value is used.
              TokenList el = ParseExpression(arg, out var rettode1);
              if (rettode1 == 0)
              {
                if (!el.AdjustToZeroItem())
                  return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E14D); // Empty expression
                
                if (!CreateExpressionTree(absint, el, arg, out var de))
                {
                  return arg.Errors.ReportError(el.it.LiniaKodu, Messages.Parser_E0F6);
                }
                
                // Evaluation gets its own ParserArguments with a fresh error list, so messages
                // raised during evaluation land there and not in arg.Errors. Bit 0 of OtherFlags
                // is cleared and the other settings are copied from arg.
                ParserArguments tlarg = new ParserArguments();
                tlarg.Errors = new LocationList();
                tlarg.OtherFlags = arg.OtherFlags & ~1;
                tlarg.TokenizerFlags = arg.TokenizerFlags;
                tlarg.GlobalRoot = arg.GlobalRoot;
                tlarg.SourceInfo = arg.SourceInfo;
                tlarg.CurrentPrefix = arg.CurrentPrefix;
                tlarg.CompilerWidth = arg.CompilerWidth;
                tlarg.GeneratorFlags = arg.GeneratorFlags;
                
        				Stack<STVariable> data_stack = new Stack<STVariable>();
                if (!EvalExpressionTreeToConst(de, new STVariable(), absint, data_stack, tlarg, out var result, out rettode1))
                  return arg.Errors.ReportError(el.it.LiniaKodu, Messages.Parser_E29B);
                
                // The constant must fall in the SINT or UINT category and parse to a value from 1
                // to 255. STRING[80] gives a maximum length of 80, STRING(0) and STRING(300) fail
                // with E29D, and a constant of any other category fails with E29C.
                CategoryType unmaybecat = arg.GlobalRoot.GetCategoryType(result.TypeVal);
                if (unmaybecat == CategoryType.ctSINTType || unmaybecat == CategoryType.ctUINTType)
                {
                	if (ParseInt(result.Value, out rettode1, arg.GlobalRoot))
                	{
                		if ((rettode1 > 0) && (rettode1 <= 255))
                			typstring.SetStringMaxLength(rettode1);
                		else
                			return arg.Errors.ReportError(el.it.LiniaKodu, Messages.Parser_E29D);
                	}
                	else
                		return arg.Errors.ReportError(el.it.LiniaKodu, Messages.Parser_E29C);
                }
                else
                  return arg.Errors.ReportError(el.it.LiniaKodu, Messages.Parser_E29C);
              }
              else
                return loce.ReportError(Tokens.it.LiniaKodu, string.Format(Messages.Parser_E0BD, rettode1)); // syntax
              
              // The delimiters must pair up: STRING[10] and STRING(10) pass, while STRING(10] is
              // rejected.
              if ( (stri.Equals("[") && Tokens.it.Tekst.Equals("]")) ||
                   (stri.Equals("(") && Tokens.it.Tekst.Equals(")")) ) { }
              else
                return loce.ReportError(Tokens.it.LiniaKodu, (iswide ? "WSTRING" : "STRING") + " size must closed valid delimiter"); // syntax
              
              // Moves past the closing delimiter, so the cursor ends on the token after the size.
              if (!Tokens.NextTo())
                return arg.Errors.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
            }
          }
          else
          {
              // Any other word names the base type of an alias. The alias may carry a (low..high)
              // range and a ":=" initializer, and it must end with ";".
              STAliasType stdAliasType = new STAliasType();
              
              stdAliasType.Nazwa = NazwaTypu;
              stdAliasType.fSourceCodeInfo = arg.SourceInfo;
              stdAliasType.fSrcLineOffset = typelin;
              
              // Pobierz nazwę typu pierwotnego
              if (!ObtainTypeName(Tokens, arg, out stdAliasType.BasicName, out var reff, true))
                return arg.Errors.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seTypeNameExpected);
              
              if (reff == null)
                return loce.ReportError(Tokens.it.LiniaKodu, string.Format(Messages.Parser_E040, Tokens.it.Tekst)); // identyfikator
              
              // The alias copies its parameters from the base type object returned by
              // ObtainTypeName.
              stdAliasType.CopyParamFrom(reff);
              
              // sprawdz czy nie ma okreslonych ograniczen
              Tokens.NextTo();
              // A range becomes two hidden members typed as the base type and named ?T?LC and
              // ?T?HC for alias T. Their bound expressions are kept as tokens in fInitTokens.
              if (Tokens.it.Tekst.Equals("("))
              {
                Tokens.NextTo(); // Low constraint
                
                STVariable newsvar1 = new STVariable();
                newsvar1.VarVisibility = 4;
                newsvar1.VarTypeAsString = stdAliasType.BasicName;
                newsvar1.VarType = arg.GlobalRoot.QueryGlobalNameType(newsvar1.VarTypeAsString, out var rttp) as STAbstractType;
                
                // zawsze moze byc const wyr. (jesli tak, jego wartosc moze byc nieosiagalna na danym targecie)
                newsvar1.fInitTokens = ParseExpression(arg, out var ptret);
                if (ptret != 0)
                  return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E041); // syntax
                
                newsvar1.Nazwa = string.Format("?{0}?LC", NazwaTypu);
                stdAliasType.LowConstraint = newsvar1;
                
                // ParseExpression leaves the cursor on the token after the expression, which
                // must be "..".
                if (!Tokens.it.Tekst.Equals(".."))
                  return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E042); // syntax
                
                // Failing to register a constraint only gives a warning. The constraint stays in
                // LowConstraint or HighConstraint either way.
                if (!stdAliasType.RegisterMember(newsvar1))
                  loce.ReportWarningNUC(STParser.MessageEWHCodes.ewhc0018, String.Format(Messages.Parser_W01F, stdAliasType.Nazwa));
                
                Tokens.NextTo();
                
                newsvar1 = new STVariable();
                newsvar1.VarVisibility = 4;
                newsvar1.VarTypeAsString = stdAliasType.BasicName;
                newsvar1.VarType = arg.GlobalRoot.QueryGlobalNameType(newsvar1.VarTypeAsString, out rttp) as STAbstractType;
                newsvar1.fSourceCodeInfo = arg.SourceInfo;
                newsvar1.fSrcLineOffset = Tokens.it.LiniaKodu;
                
                // zawsze moze byc const wyr. (jesli tak, jego wartosc moze byc nieosiagalna na danym targecie)
                newsvar1.fInitTokens = ParseExpression(arg, out ptret);
                if (ptret != 0)
                  return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E043); // syntax
                
                newsvar1.Nazwa = string.Format("?{0}?HC", NazwaTypu);
                stdAliasType.HighConstraint = newsvar1;
                
                if (!stdAliasType.RegisterMember(newsvar1))
                  loce.ReportWarningNUC(STParser.MessageEWHCodes.ewhc0018, String.Format(Messages.Parser_W01F, stdAliasType.Nazwa));
                
                // The upper expression must be followed by ")". The NextTo after it moves on to
                // the optional initializer or to ";".
                if (!Tokens.it.Tekst.Equals(")"))
                  return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E044); // syntax
                
                Tokens.NextTo();
              }
              
              // Obsluga przypisania wartosci poczatkowej - dozwolona
              if (Tokens.it.Tekst.Equals(":="))
              {
                // The alias initializer is stored as tokens. Its error message names the alias.
                Tokens.NextTo();
                
                stdAliasType.fInitTokens = ParseExpression(arg, out var ret);
                if (ret != 0)
                  return loce.ReportError(Tokens.it.LiniaKodu, string.Format(Messages.Parser_E045, stdAliasType.Nazwa)); // syntax
              }
              
              // koncem deklaracji musi byc ";"
              if (Tokens.it.Tekst.Equals(";"))
                ptyp = stdAliasType;
              else
                return loce.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E046); // syntax
          }
          
          // For an alias, ptyp is set only once ";" closes the declaration, so a failed alias
          // leaves ptyp null.
          break;
        
        // A literal such as 5 cannot start a type; it and every other token kind are reported with
        // their text.
        case STTokenType.ttImmConstant:
        default:
          return loce.ReportError(Tokens.it.LiniaKodu, string.Format(Messages.Parser_E047, Tokens.it.Tekst));
      }
      
      // The result comes from the shared error list as well as from the branches, so errors
      // recorded there by nested calls also make this return false.
      if (loce.HasErrors()) return false;
      return true;
    }

    #endregion

    #region Aux functions

    // Helper - obtains type name (even if it is anonymous)
    private bool ObtainTypeName(TokenList Tokens, ParserArguments arg, out string VarTypeAsString, out STAbstractType res_type, bool mandatorySemiAtEnd)
    {
      // Both outputs start null. res_type gets a value only for inline ARRAY, STRUCT and sized
      // STRING types, which are parsed and registered here. For plain names, NS-prefixed names and
      // built-in keywords, only VarTypeAsString is set and callers resolve the type themselves.
      res_type = null;
      VarTypeAsString = null;
      
      // Pobierz nazwę typ-defa
      switch (Tokens.it.Typ)
      {
        case STTokenType.ttIdentifier:
        	{
        		// A dotted name such as A.B.T is built from "." and identifier pairs, and a "."
        		// not followed by an identifier is an error.
        		StringBuilder qualit = new StringBuilder(Tokens.it.Tekst);
        		while (Tokens.NextTo(STTokenType.ttOperator, "."))
        		{
        			if (!Tokens.NextTo())
        				return arg.Errors.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
							
        			if (Tokens.it.Typ != STTokenType.ttIdentifier)
                return arg.Errors.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seIdentifierExpected);
        			
              qualit.AppendFormat(".{0}", Tokens.it.Tekst);
        		}
        		// The name is kept as written, without lookup. PrevTo then steps back one token so
        		// the caller's next NextTo continues right after the name.
        		VarTypeAsString = qualit.ToString();
        		
        		// Jeżeli pominięto Nienazwany typ to cofnij ostatni odczyt
        		Tokens.PrevTo();
          }
          break;
        
        case STTokenType.ttDirective:
          // An NS directive gives a prefix: its text without the first 6 and last 2 characters,
          // trimmed of whitespace and trailing dots. The prefix is joined with "." to the
          // identifier path that follows, so a prefix "Lib." with name T gives Lib.T. An empty
          // prefix gives E284.
          if (CheckIsDirective(Tokens.it, "NS", true))
          {
            StringBuilder se = new StringBuilder(Tokens.it.Tekst);
            se.Remove(0, 6);
            se.Remove(se.Length-2, 2);
            
            // Trim - remove spaces
            if (se.Length > 0)
            {
              // skip leading whitespace
              int start_idx = 0;
              // Leading whitespace is cut first, then trailing whitespace in the block below.
              while ((start_idx < se.Length) && char.IsWhiteSpace(se[start_idx]))
                start_idx++;
              
              if (start_idx > 0)
                se.Remove(0, start_idx);
            }
            
            if (se.Length > 0)
            {
              int end_idx = se.Length-1;
              while ((end_idx >= 0) && char.IsWhiteSpace(se[end_idx]))
                end_idx--;
              
              if (end_idx >= -1) // -1 -> all cuts, remove everything
                se.Remove(end_idx+1, se.Length - (end_idx+1));
            }
            
            if (se.Length == 0)
              return arg.Errors.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E284);
            
            // The directive must be followed by an identifier, which becomes the first part of the
            // name.
            if (!Tokens.NextTo())
              return arg.Errors.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
            
            if (Tokens.it.Typ != STTokenType.ttIdentifier)
              return arg.Errors.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E282);
            
            // Trim - remove trailing '.'
            while (se.Length > 0 && se[se.Length - 1] == '.')
              se.Remove(se.Length-1, 1);
            
            if (se.Length == 0)
              return arg.Errors.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E284);
            
            se.AppendFormat(".{0}", Tokens.it.Tekst);
            
            while (Tokens.NextTo(STTokenType.ttOperator, "."))
            {
              if (!Tokens.NextTo())
                return arg.Errors.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
              
              if (Tokens.it.Typ != STTokenType.ttIdentifier)
                return arg.Errors.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seIdentifierExpected);
              
              se.AppendFormat(".{0}", Tokens.it.Tekst);
            }
            VarTypeAsString = se.ToString();
          }
          else
            return arg.Errors.ReportError(Tokens.it.LiniaKodu, string.Format(Messages.Parser_E283, Tokens.it.Tekst));
          break;
        
        case STTokenType.ttKeyword:
          {
            switch (Tokens.it.Tekst)
            {
              case "ARRAY":
                // Inline ARRAY: a unique ?ARRAY? name is generated, and the cursor steps back so
                // that ParseImplementationType's first NextTo lands on ARRAY again. The resulting
                // type is registered in namespace arg.CurrentPrefix. mandatorySemiAtEnd is passed
                // on only in this case.
                string arrayTypeName = STUtils.GetUniqId("?ARRAY?");
                Tokens.PrevTo();
                
                if (!ParseImplementationType(arrayTypeName, out res_type, arg, mandatorySemiAtEnd))
                  return false;
                
                if (!arg.GlobalRoot.RegisterMemberInNamespace(arg.CurrentPrefix, res_type))
                  return arg.Errors.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seInternalCompiler | STStandardErrors.seRegisterMemberFailed, arrayTypeName);
                
                // VarTypeAsString takes the registered type's PNazwa. The final PrevTo leaves the
                // cursor on the last token of the inline type, matching the named-type path.
                VarTypeAsString = res_type.PNazwa;
                
                // Wróć do ostatniego elementu typu anonimowego
                Tokens.PrevTo();
                break;
              
              case "STRUCT":
                string structTypeName = STUtils.GetUniqId("?STRUCT?");
                Tokens.PrevTo();
                
                // Inline STRUCT follows the same steps, but always passes true for the ";" rule.
                if (!ParseImplementationType(structTypeName, out res_type, arg, true))
                  return false;
                
                if (!arg.GlobalRoot.RegisterMemberInNamespace(arg.CurrentPrefix, res_type))
                  return arg.Errors.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seInternalCompiler | STStandardErrors.seRegisterMemberFailed, structTypeName);
                
                VarTypeAsString = res_type.PNazwa;
                
                // Wróć do ostatniego elementu typu anonimowego
                Tokens.PrevTo();
                break;
              
              case "STRING":
              case "WSTRING":
                // STRING or WSTRING is inline only when the next token is ( or [. The lookahead
                // leaves the cursor on the keyword, which is why a bare STRING returns just the
                // keyword text.
                string accs = Tokens.PeekNextTekst();
                if (accs.Equals("(", StringComparison.Ordinal) || accs.Equals("[", StringComparison.Ordinal))
                {
                  string stringTypeName = STUtils.GetUniqId("?STRING?");
                  Tokens.PrevTo();
                  
                  if (!ParseImplementationType(stringTypeName, out res_type, arg, true))
                    return false;
                  
                  if (!arg.GlobalRoot.RegisterMemberInNamespace(arg.CurrentPrefix, res_type))
                    return arg.Errors.ReportStandardError(Tokens.it.LiniaKodu, STStandardErrors.seInternalCompiler | STStandardErrors.seRegisterMemberFailed, stringTypeName);
                  
                  VarTypeAsString = res_type.PNazwa;
                  
                  // Wróć do ostatniego elementu typu anonimowego
                  Tokens.PrevTo();
                }
                else
                  VarTypeAsString = Tokens.it.Tekst;
                break;
              
              default:
                // Any other keyword counts as a type name only if it appears in STBuildKnownTypes,
                // compared case-insensitively; otherwise it gives E282.
                if (STUtils.IsInStringArray(Tokens.it.Tekst, STCharConsts.STBuildKnownTypes, StringComparison.CurrentCultureIgnoreCase))
                  VarTypeAsString = Tokens.it.Tekst;
                else
                  return arg.Errors.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E282);
                break;
            }
          }
          break;
        
        default:
          // Literals, delimiters and other token kinds cannot name a type.
          return arg.Errors.ReportError(Tokens.it.LiniaKodu, Messages.Parser_E282);
      }
      
      return true;
    }
    
    #endregion

    #region Variable allocation stuff

    // Parse HW alias
    public int SeeHWAllocMap(BasicToken VarLocDesc, LocationList Errors, out int ret_size)
    {
      // bffk holds the computed offset, with -1 meaning no area letter seen yet. ret_size holds
      // the element size from the size letter, with 0 meaning unset.
      int bffk = -1;
      ret_size = 0;
      
      // Parsuj RT-option
      string head = VarLocDesc.Tekst;
      if (string.IsNullOrEmpty(head))
      {
        // Empty text is reported and returns 0 with ret_size 0.
        Errors.ReportError(VarLocDesc.LiniaKodu, Messages.Parser_E04B); // parser
        return 0;
      }
      
      // One leading % is dropped and letters are uppercased, so %qd4 and QD4 parse the same way.
      if (head.StartsWith("%"))
        head = head.Substring(1);
      head = head.ToUpper();
      
      // hltsk marks where the number starts. It begins at the text length, so text without digits
      // passes an empty string to ParseIntST.
      int hltsk = head.Length;
      char[] oto = head.ToCharArray();
      for (int i = 0; i < oto.Length; i++)
      {
        var cr = oto[i];
        
        switch (cr)
        {
          // M or I
          case 'I':
          case 'M':
            if (bffk == -1)
              bffk = 0;
            else
              Errors.ReportWarning(VarLocDesc.LiniaKodu, string.Format("{0} {1}", Messages.Parser_E048, Messages.Parser_E049)); // parser
            break;
          
          // Q
          case 'Q':
            if (bffk == -1)
              bffk = optEnableAlignOfLocalVariables;
            else
              Errors.ReportWarning(VarLocDesc.LiniaKodu, string.Format("{0} {1}", Messages.Parser_E048, Messages.Parser_E049)); // parser
            break;
          
          // X|W|B|D|L
          case 'X':
            if (ret_size == 0)
              ret_size = 1;
            else
              Errors.ReportWarning(VarLocDesc.LiniaKodu, string.Format("{0} {1}", Messages.Parser_E048, Messages.Parser_E04A)); // parser
            break;
          
          case 'W':
            if (ret_size == 0)
              ret_size = 2;
            else
              Errors.ReportWarning(VarLocDesc.LiniaKodu, string.Format("{0} {1}", Messages.Parser_E048, Messages.Parser_E04A)); // parser
            break;
          
          case 'B':
            if (ret_size == 0)
              ret_size = 1;
            else
              Errors.ReportWarning(VarLocDesc.LiniaKodu, string.Format("{0} {1}", Messages.Parser_E048, Messages.Parser_E04A)); // parser
            break;
          
          case 'D':
            if (ret_size == 0)
              ret_size = 4;
            else
              Errors.ReportWarning(VarLocDesc.LiniaKodu, string.Format("{0} {1}", Messages.Parser_E048, Messages.Parser_E04A)); // parser
            break;
          
          case 'L':
            if (ret_size == 0)
              ret_size = 8;
            else
              Errors.ReportWarning(VarLocDesc.LiniaKodu, string.Format("{0} {1}", Messages.Parser_E048, Messages.Parser_E04A)); // parser
            break;
          
          // 0..9
          default:
            // The first digit fixes hltsk. The check after the switch then leaves the loop, so
            // later characters are never read as letters.
            if (cr >= '0' && cr <= '9')
            {
              if (i < hltsk) hltsk = i;
            }
            else
              Errors.ReportWarning(VarLocDesc.LiniaKodu, string.Format(Messages.Parser_W020, Messages.Parser_E048, cr)); // parser
            break;
        }
        
        if (i == hltsk) break;
      }
      
      int szIdx;
      // The digits from hltsk onward give the index. If they don't parse, a warning is given and
      // the index becomes 0.
      if (!ParseIntST(head.Substring(hltsk), out szIdx))
      {
        Errors.ReportWarning(VarLocDesc.LiniaKodu, string.Format(Messages.Parser_W021, VarLocDesc.Tekst));
        szIdx = 0;
      }
      
      // domyślny alignment przy pomięciu Explicit
      if (bffk == -1)
        bffk = 0;
      
      // Defaults: no area letter means base 0, and no size letter means size 1.
      if (ret_size == 0)
        ret_size = 1;
      
      // variable reservation idx
      bffk += ret_size * szIdx;
      // The result is base + size * index. %QD12 gives optEnableAlignOfLocalVariables + 4*12 = 48
      // with ret_size 4, %IX3 gives 0 + 1*3 = 3, and %MW5 gives 0 + 2*5 = 10 with ret_size 2.
      return bffk;
    }

    /// <summary>
    /// The parsed tokens are stored in StoreInit.fInitTokens even when parsing fails. A code of 1
    /// is reported as unexpected end of input. Only 0 returns true; other nonzero codes return
    /// false with no message from this method.
    /// </summary>
    public bool ParseInitVariableExpression(ParserArguments arg, STVariable StoreInit)
    {
      TokenList exp = ParseExpression(arg, out var iden);
      StoreInit.fInitTokens = exp;
      
      if (iden == 1)
        arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);
      
      return iden == 0;
    }

    #endregion
  }
}
