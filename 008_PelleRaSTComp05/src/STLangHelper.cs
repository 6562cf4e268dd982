/*
 * Helper routines for a structured-text compiler: they split POU header text around its name,
 * translate inline virtual-machine assembler text into instruction lists, compute follow-on
 * address declarations, render single-variable declarations, build one library source from a
 * project XML document, and merge several library XML files into the first one. They also parse
 * array and structure initializer lists, group pair-encoded byte strings into repeat runs, and
 * search token streams for patterns with wildcards. The class keeps no static state, and most
 * problems are recorded in a LocationList, often bracketed by PushErrorFlag and PopErrorFlag. The
 * initializer parsers share a TokenList cursor: ParseStructInit and ParseArrayInit move it past
 * what they consume, while the CheckIfIs lookaheads put it back where they found it.
 */
using System;
using System.Text;
using System.Collections;
using System.Xml;
using PelleRa;
using System.Collections.Generic;
using System.Windows.Forms;
using PelleRa.Public;

namespace PelleRa.STComp05
{
  using PelleRa.SADlg;

  public static class STLangHelper
  {
    /// <summary>
    /// Splits merged function block source into the text before its name, the name itself and the
    /// text after the name. The text is tokenized, the name is the first identifier after the
    /// header keyword, and token positions cut MergedCode into the pieces. On null input all three
    /// outputs are null, and when no name follows the keyword PredCode, IdentName and SuccCode also
    /// stay null.
    /// </summary>
    public static void FBlock_SplitToParts(string MergedCode, int TokenizerOpts, 
            out string PredCode, out string IdentName, out string SuccCode)
    {
      PredCode = IdentName = SuccCode = null;
      if(MergedCode == null) return;
      STTokenizer tpars = new STTokenizer(TokenizerOpts);
      TokenList tlst = tpars.TokenizeSTStream(MergedCode.ToCharArray(), 1);
      int i = 0;
      BasicToken t = tlst.GetSafeListItem(i);
      // The scan stops at the first token typed as a keyword, or at a token spelled FUNCTION_BLOCK
      // in any letter case, whichever comes first.
      while(t != null) {
        if(t.Typ == STTokenType.ttKeyword || t.Tekst.Equals("FUNCTION_BLOCK", StringComparison.CurrentCultureIgnoreCase))
          break;
        i++;
        t = tlst.GetSafeListItem(i);
      }
      // Steps over the keyword itself; if the scan ran off the end of the list, t stays null and
      // every later branch leaves the outputs null.
      if(t != null) {
        i++;
        t = tlst.GetSafeListItem(i);
      }
      // Only whitespace is skipped here, so a comment between the keyword and the name makes the
      // identifier test below fail.
      while(t != null && t.Typ == STTokenType.ttWhiteSpace) {
        i++;
        t = tlst.GetSafeListItem(i);
      }
      if(t != null && t.Typ == STTokenType.ttIdentifier) {
        // Pozycja is used directly as a character offset into MergedCode, so the tokenizer's
        // positions must index this same string. If the tokenizer yields the keyword, a space and
        // an identifier at offset 15 for "FUNCTION_BLOCK Motor ...", PredCode is "FUNCTION_BLOCK "
        // and IdentName is "Motor".
        PredCode = MergedCode.Substring(0, t.Pozycja);
        IdentName = t.Tekst;
        i++;
        t = tlst.GetSafeListItem(i);
        // When the name is the last token, SuccCode is the empty string rather than null, which
        // separates a found name with nothing after it from a missing name.
        if(t != null) {
          SuccCode = MergedCode.Substring(t.Pozycja);
        } else  SuccCode = string.Empty;
      } else SuccCode = null;
    }

    /// <summary>
    /// Works like FBlock_SplitToParts for a FUNCTION header, but also cuts out the result type
    /// after the colon. BetweenNameType gets the text from the token after the name up to the type
    /// token, so it holds the colon with any spaces or comments around it. For "FUNCTION Add : INT
    /// ...", tokenized as expected, the parts are "FUNCTION ", "Add", " : ", "INT" and the rest
    /// starting at the token after INT.
    /// </summary>
    public static void Function_SplitToParts(string MergedCode, int TokenizerOpts, 
            out string PredCode, out string IdentName, out string BetweenNameType, out string TypeName, out string SuccCode)
    {
      TypeName = null;
      PredCode = IdentName = SuccCode = BetweenNameType = null;
      if(MergedCode == null) return;
      STTokenizer tpars = new STTokenizer(TokenizerOpts);
      TokenList tlst = tpars.TokenizeSTStream(MergedCode.ToCharArray(), 1);
      int i = 0;
      BasicToken t = tlst.GetSafeListItem(i);
      while(t != null) {
        if(t.Typ == STTokenType.ttKeyword || t.Tekst.Equals("FUNCTION", StringComparison.CurrentCultureIgnoreCase))
          break;
        i++;
        t = tlst.GetSafeListItem(i);
      }
      if(t != null) {
        i++;
        t = tlst.GetSafeListItem(i);
      }
      // Unlike the function block and program versions, comments are skipped here as well as
      // whitespace, both after the keyword and again after the colon.
      while(t != null && (t.Typ == STTokenType.ttWhiteSpace || t.Typ == STTokenType.ttComment)) {
        i++;
        t = tlst.GetSafeListItem(i);
      }
      if(t != null && t.Typ == STTokenType.ttIdentifier) {
        PredCode = MergedCode.Substring(0, t.Pozycja);
        IdentName = t.Tekst;
        i++;
        t = tlst.GetSafeListItem(i);
        if(t != null) {
          // pos marks where BetweenNameType begins; it is taken before the colon search moves t.
          int pos = t.Pozycja;
          // search for ':' char
          while(t != null && !t.Tekst.Equals(":", StringComparison.CurrentCulture)) {
            i++;
            t = tlst.GetSafeListItem(i);
          }
          // If no colon token exists, t ends up null, the type block below is skipped, and
          // SuccCode, BetweenNameType and TypeName all stay null even though the name was found.
          if(t != null) {
            i++;
            t = tlst.GetSafeListItem(i);
          }
          while(t != null && (t.Typ == STTokenType.ttWhiteSpace || t.Typ == STTokenType.ttComment)) {
            i++;
            t = tlst.GetSafeListItem(i);
          }
          // search type name
          if(t != null) {
            // The type may be an identifier or a keyword token. Any other token leaves
            // BetweenNameType and TypeName null, yet SuccCode still starts at that token.
            if(t.Typ == STTokenType.ttIdentifier || t.Typ == STTokenType.ttKeyword) {
              BetweenNameType = MergedCode.Substring(pos, t.Pozycja - pos);
              TypeName = t.Tekst;
              i++;
              t = tlst.GetSafeListItem(i);
            }
            // save result
            if(t != null) {
              SuccCode = MergedCode.Substring(t.Pozycja);
            } else SuccCode = string.Empty;
          }
        } else {
          // Nothing follows the name: SuccCode is empty and the type parts stay null.
          SuccCode = string.Empty;
        }
      } else SuccCode = null;
    }

    /// <summary>
    /// Same procedure as FBlock_SplitToParts, stopping at a keyword or a PROGRAM token and skipping
    /// only whitespace before the name.
    /// </summary>
    public static void Program_SplitToParts(string MergedCode, int TokenizerOpts,
            out string PredCode, out string IdentName, out string SuccCode)
    {
      PredCode = IdentName = SuccCode = null;
      if(MergedCode == null) return;
      STTokenizer tpars = new STTokenizer(TokenizerOpts);
      TokenList tlst = tpars.TokenizeSTStream(MergedCode.ToCharArray(), 1);
      int i = 0;
      BasicToken t = tlst.GetSafeListItem(i);
      while(t != null) {
        if(t.Typ == STTokenType.ttKeyword || t.Tekst.Equals("PROGRAM", StringComparison.CurrentCultureIgnoreCase))
          break;
        i++;
        t = tlst.GetSafeListItem(i);
      }
      if(t != null) {
        i++;
        t = tlst.GetSafeListItem(i);
      }
      while(t != null && t.Typ == STTokenType.ttWhiteSpace) {
        i++;
        t = tlst.GetSafeListItem(i);
      }
      if(t != null && t.Typ == STTokenType.ttIdentifier) {
        PredCode = MergedCode.Substring(0, t.Pozycja);
        IdentName = t.Tekst;
        i++;
        t = tlst.GetSafeListItem(i);
        if(t != null) {
          SuccCode = MergedCode.Substring(t.Pozycja);
        } else SuccCode = string.Empty;
      } else SuccCode = null;
    }


    /// <summary>
    /// Overload that treats bracketed and braced comments as nesting, by passing true for
    /// NestedComments.
    /// </summary>
    public static bool TranslateVMASM(VMInstrList StoreResult, string VMAsmCode, LocationList Errors, int TokenPos, STIdentifier MasterID)
    {
        bool _extendedComments = true;
        return TranslateVMASM(StoreResult, VMAsmCode, Errors, TokenPos, MasterID, _extendedComments);
    }

    /// <summary>
    /// Reads assembler text character by character and appends one VMInstruction per instruction,
    /// directive, label declaration or standalone immediate value to StoreResult, attaching
    /// operands to the most recent instruction. TokenPos arrives as the starting line location,
    /// grows by one at each line break, and is stored as fSrcLineOffset and used as the error
    /// location; Pozycja gets the character index inside VMAsmCode. Early returns hand back
    /// ReportError's result; otherwise the result comes from PopErrorFlag.
    /// </summary>
    public static bool TranslateVMASM(VMInstrList StoreResult, string VMAsmCode, LocationList Errors, int TokenPos, STIdentifier MasterID, bool NestedComments)
    {
      char[] tabs = VMAsmCode.ToCharArray();
      int i = 0;
      int j;
      int rw = 1; // read word: 1 - instruction, 2 - operand

      // Set whenever a pass of the outer loop consumes something. A pass that consumes nothing
      // while text remains ends in an error, which also keeps the loop from spinning on a
      // character no branch recognizes.
      bool statementFlag;

      StringBuilder cstr = new StringBuilder();
      VMInstruction vmi = null;

      // Paired with PopErrorFlag at the end, whose negation is the result when the text is read to
      // its end.
      Errors.PushErrorFlag();

      while(i < tabs.Length) {
        statementFlag = false;
        while(i < tabs.Length) {
          // Spaces, tabs and NUL characters between items are skipped.
          if(tabs[i] == ' ' || tabs[i] == '\t' || tabs[i] == '\0')
            i++;
          else break;
        }
        if(i < tabs.Length) {
          // A CR LF pair counts as one line break. Any line break resets rw to 1, so the first
          // word on the next line is read as an instruction, directive or label declaration.
          if(tabs[i] == '\r' || tabs[i] == '\n') {
            if(tabs[i] == '\r') {
              if(i + 1 < tabs.Length && tabs[i + 1] == '\n') i++;
              TokenPos++;
            } else if(tabs[i] == '\n') TokenPos++;
            rw = 1;
            i++;
            statementFlag = true;
          }
        }
        j = i;
        // A word is a run of IsLetter characters plus '?', '.', ':' and '$'; its first character
        // chooses directive, label or instruction and operand handling below.
        while(i < tabs.Length && (
           STCharConsts.IsLetter(tabs[i]) || tabs[i] == '?' ||
            tabs[i] == '.' || tabs[i] == ':' || tabs[i] == '$')) i++;
        if(i - j > 0) {
          // copy word.
          cstr.Append(tabs, j, i - j);
          // is followed by a code?
          string commstr = string.Empty;
          // A '/' right after a word introduces a code string kept in commstr. Letters after it
          // must pass IsValidVMASMHex or the method returns with an error; a bare '/' with no
          // letters is consumed and leaves commstr empty.
          if(i < tabs.Length && tabs[i] == '/') {
            i++;
            int iz = i;
            while(i < tabs.Length && STCharConsts.IsLetter(tabs[i])) i++;
            if(i - iz > 0) {
              statementFlag = true;
              commstr = new string(tabs, iz, i - iz);
              if(!STCharConsts.IsValidVMASMHex(commstr))
                  return Errors.ReportError(TokenPos, string.Format(Messages.Parser_E1FA, commstr));
            }
          }
          // read
          if(tabs[j] == '.') {
            // read directive
            if(rw == 1) {
              // A word starting with '.' in instruction position becomes a directive entry
              // carrying the code string, if any.
              vmi = new VMInstruction();
              vmi.InstrType = VMInstrType.itDirective;
              vmi.InstrName = cstr.ToString();
              vmi.InstrCode = commstr;
              vmi.Pozycja = j;
              vmi.fSrcLineOffset = TokenPos;
              StoreResult.AddInstr(vmi);
              // After a directive or instruction rw becomes 2, so later words of the same
              // statement attach to this vmi as operands.
              rw = 2;
            } else {
              // A directive in operand position only draws a warning and is dropped; rw is left at
              // 2.
              Errors.ReportWarning(TokenPos, string.Format(Messages.Parser_W067, cstr.ToString()));
            }
          } else if(tabs[j] == ':') {
            // lets asume that this is a label reference
            if(rw == 2) {
              // A ':' word in operand position is a label reference operand of the current
              // instruction.
              VMOperand vmo = new VMOperand();
              vmo.OperName = cstr.ToString();
              vmo.OperType = VMInstrType.itLabel;
              vmo.OperCode = commstr;
              vmo.Pozycja = j;
              vmo.fSrcLineOffset = TokenPos;
              // rw can be 2 with no instruction only when a ',' came before any instruction. Then
              // the warning sets rw to 1, and the rw == 1 block right below turns the same word
              // into a label declaration.
              if(vmi == null) {
                Errors.ReportWarning(TokenPos, string.Format(Messages.Parser_W068, vmo.OperName));
                rw = 1;
              } else
                vmi.Operands.Add(vmo);
            }
            // else lets asume that this is a label declaration
            if(rw == 1) {
              // A label declaration leaves rw at 1, so in ":loop ADD x" the label is followed by
              // the instruction ADD with its operand x.
              vmi = new VMInstruction();
              vmi.InstrType = VMInstrType.itLabel;
              vmi.InstrName = cstr.ToString();
              vmi.Pozycja = j;
              vmi.fSrcLineOffset = TokenPos;
              vmi.InstrCode = commstr;
              StoreResult.AddInstr(vmi);
            }
          } else {
            // Any other word is an instruction in instruction position and an operand otherwise.
            string s1 = cstr.ToString();
            if(rw == 1) {
              // read instruction
              vmi = new VMInstruction();
              vmi.InstrType = VMInstrType.itStandard;
              vmi.InstrCode = commstr;
              vmi.InstrName = cstr.ToString();
              vmi.Pozycja = j;
              vmi.fSrcLineOffset = TokenPos;
              StoreResult.AddInstr(vmi);
              rw = 2;
            } else {
              // read operand
              VMOperand vmo = new VMOperand();
              vmo.OperName = s1;
              // A trailing numeric part after the last dot becomes ExtraBias and is cut from the
              // name: operand text "buf.field.4" gives OperName "buf.field" and ExtraBias 4. Empty
              // parts are skipped, so "buf.4." gives "buf" and 4. A non-numeric last part, as in
              // "buf.x", keeps the whole name with ExtraBias 0, and text without dots never enters
              // the loop.
              string[] ss = s1.Split('.');
              for (int q = ss.Length - 1; ss.Length > 1 && q >= 0; q--) {
                string ss1 = ss[q];
                if(!string.IsNullOrEmpty(ss1)) {
                  if(int.TryParse(ss1, out vmo.ExtraBias)) {
                    vmo.OperName = string.Join(".", ss, 0, q);
                    q = -1;
                    break;
                  } else {
                    vmo.ExtraBias = 0;
                    break;
                  }
                }
              }
              vmo.OperCode = commstr;
              vmo.OperType = VMInstrType.itStandard;
              vmo.Pozycja = j;
              vmo.fSrcLineOffset = TokenPos;
              // An operand with no instruction to attach to is an error that ends translation,
              // whereas stray label references and immediate operands only warn.
              if(vmi == null) {
                return Errors.ReportError(TokenPos, Messages.Parser_E1FB);
              } else
                vmi.Operands.Add(vmo);
            }
          }
          // cstr is emptied for reuse by the '#' immediate-value step that follows in the same
          // pass.
          cstr.Remove(0, cstr.Length);
          statementFlag = true;
        }
        // check link
        if(i < tabs.Length && tabs[i] == '#') {
          // A '#' starts an immediate value; one '/' or '\' right after it is skipped before the
          // letters of the value.
          i++;
          if(i < tabs.Length && tabs[i] == '/') {
            i++;
          } else if(i < tabs.Length && tabs[i] == '\\') {
            i++;
          }
          j = i;
          while(i < tabs.Length && STCharConsts.IsLetter(tabs[i])) i++;
          // The value text must pass IsValidVMASMHex. If no letters follow '#', nothing is
          // recorded for it.
          if(i - j > 0) {
            statementFlag = true;
            cstr.Append(tabs, j, i - j);
            // As with labels, an immediate in operand position becomes an operand named "#";
            // without a current instruction it warns, sets rw to 1, and the block below records it
            // as a standalone immediate-value instruction instead.
            if(rw == 2) {
              // read operand
              VMOperand vmo = new VMOperand();
              vmo.OperName = "#";
              vmo.OperCode = cstr.ToString();
              if(!STCharConsts.IsValidVMASMHex(vmo.OperCode))
                return Errors.ReportError(TokenPos + j, string.Format(Messages.Parser_E1FA, vmo.OperCode));
              vmo.OperType = VMInstrType.itImmediateValue;
              vmo.Pozycja = j;
              vmo.fSrcLineOffset = TokenPos;
              if(vmi == null) {
                Errors.ReportWarning(TokenPos, string.Format(Messages.Parser_W069, vmo.OperCode));
                rw = 1;
              } else
                vmi.Operands.Add(vmo);
            }
            if(rw == 1) {
              vmi = new VMInstruction();
              vmi.InstrType = VMInstrType.itImmediateValue;
              vmi.InstrCode = cstr.ToString();
              vmi.Pozycja = j;
              vmi.fSrcLineOffset = TokenPos;
              if(!STCharConsts.IsValidVMASMHex(vmi.InstrCode))
                 return Errors.ReportError(TokenPos, string.Format(Messages.Parser_E1FA, vmi.InstrCode));
              vmi.InstrName = "#";
              StoreResult.AddInstr(vmi);
            }
            cstr.Remove(0, cstr.Length);
          }
        }
        // check next token
        if(i < tabs.Length && tabs[i] == ',') {
          // A comma announces another operand of the current instruction.
          rw = 2;
          i++;
          statementFlag = true;
        }
        // A semicolon ends the statement like a line break does, without advancing TokenPos.
        if(i < tabs.Length && tabs[i] == ';') {
          rw = 1;
          i++;
          statementFlag = true;
        }
        // An apostrophe starts a comment running to the end of the line; the line break is
        // consumed with it and the next word is read in instruction position.
        if(i < tabs.Length && tabs[i] == '\'') {
          while(i < tabs.Length && tabs[i] != '\r' && tabs[i] != '\n' && tabs[i] != '\0') i++;
          if(i < tabs.Length && tabs[i] == '\r') {
            i++;
            if(i < tabs.Length && tabs[i] == '\n') i++;
          } else if(i < tabs.Length && tabs[i] == '\n') i++;
          statementFlag = true;
          rw = 1;
        }
        // With NestedComments set, "(*" blocks may nest; the depth counter closes the comment only
        // at the matching "*)". Otherwise the first "*)" ends the comment.
        while(i + 1 < tabs.Length && tabs[i] == '(' && tabs[i + 1] == '*') {
          i += 2;
          int pcnt = 1;
          while(i + 1 < tabs.Length && pcnt > 0) {
            if(NestedComments && tabs[i] == '(' && tabs[i + 1] == '*') pcnt++;
            if(tabs[i] == '*' && tabs[i + 1] == ')') pcnt--;
            i++;
          }
          // The scan stops on the ')' of the closing pair, which this step passes. An unterminated
          // comment simply runs to the end of the text without an error.
          if(i < tabs.Length) i++;
          statementFlag = true;
        }
        // Brace comments follow the same rule: nested braces count only with NestedComments set,
        // otherwise the first '}' closes.
        while(i < tabs.Length && tabs[i] == '{') {
          i++;
          int pcnt = 1;
          while(i < tabs.Length && pcnt > 0) {
            if(NestedComments && tabs[i] == '{') pcnt++;
            if(tabs[i] == '}') pcnt--;
            i++;
          }
          if(i < tabs.Length) i++;
          statementFlag = true;
        }
        // The error message carries the first character that no branch accepted in this pass.
        if(!statementFlag && i < tabs.Length) return Errors.ReportError(TokenPos, string.Format(Messages.Parser_E1FC, tabs[i]));
      }
      return !Errors.PopErrorFlag();
    }

    // Code declared as %[I|M|Q][X|B|W|D|L][offset]
    public static bool EvalCodeDeclareNextItem(out string NewDeclaration, string CurrentDeclaration, int PreviousVarSize, int CodeLine, LocationList Errors)
    {
      int shift = -1;
      int vmul = 0;
      string warnCtShtType = Messages.Parser_W06A;
      string warnCtShtPrev = Messages.Parser_W06B;
      string warnCtShtVmul = Messages.Parser_W06C;

      string s1 = CurrentDeclaration;
      // The leading '%' is optional and letters are matched in any case.
      if(s1.StartsWith("%")) s1 = s1.Substring(1);
      s1 = s1.ToUpper();
      int len = s1.Length;
      char chr = '\0';
      char vchr = '\0';

      char[] schr = s1.ToCharArray();
      int i; char c;
      for(i = 0; i < schr.Length; i++) {
        c = schr[i];
        // Letters before the offset set the area and the width; a repeated letter of either kind
        // warns and the first one is kept.
        switch(c) {
          case 'I':
          case 'M':
            if(shift == -1) {
              chr = c; shift = 0;
            } else Errors.ReportWarning(CodeLine, string.Format("{0} {1}", warnCtShtType, warnCtShtPrev));
            break;

          case 'Q':
            if(shift == -1) {
              chr = c; shift = 16;
            } else Errors.ReportWarning(CodeLine, string.Format("{0} {1}", warnCtShtType, warnCtShtPrev));
            break;

          case 'X':
          case 'B':
            if(vmul == 0) {
              vchr = c; vmul = 1;
            } else Errors.ReportWarning(CodeLine, string.Format("{0} {1}", warnCtShtType, warnCtShtVmul));
            break;

          case 'W':
            if(vmul == 0) {
              vchr = c; vmul = 2;
            } else Errors.ReportWarning(CodeLine, string.Format("{0} {1}", warnCtShtType, warnCtShtVmul));
            break;

          case 'D':
            if(vmul == 0) {
              vchr = c; vmul = 4;
            } else Errors.ReportWarning(CodeLine, string.Format("{0} {1}", warnCtShtType, warnCtShtVmul));
            break;

          case 'L':
            if(vmul == 0) {
              vchr = c; vmul = 8;
            } else Errors.ReportWarning(CodeLine, string.Format("{0} {1}", warnCtShtType, warnCtShtVmul));
            break;

          default:
            if(c >= '0' && c <= '9') {
              // The first digit marks where the offset begins, and the check below leaves the loop
              // there, so later characters are left to the number parse.
              if(i < len) len = i;
            } else Errors.ReportWarning(CodeLine, string.Format(Messages.Parser_W06D, warnCtShtType, c));
            break;
        }
        if(i == len) break;
      }
      int ix;
      // With no digit at all, len is the whole length and the empty remainder fails to parse;
      // trailing letters as in "IW10X" fail as well. Both cases warn and use offset 0.
      if(!int.TryParse(s1.Substring(len), out ix)) {
        Errors.ReportWarning(CodeLine, string.Format(Messages.Parser_W06E, CurrentDeclaration));
        ix = 0;
      }

      // A missing area letter means base 0 and no letter in the output; a missing width letter
      // means one byte per unit.
      if(shift == -1) shift = 0;
      if(vmul == 0) vmul = 1;

      // Turns the offset into a byte position, adds the size of the previous variable, and
      // converts back to units of the declared width. For example, %QW0010 with size 4: 16 + 2*10
      // = 36, plus 4 is 40, minus 16 is 24, divided by 2 gives %QW0012.
      int prevdecl = shift + (vmul * (int)ix);
      prevdecl += PreviousVarSize;
      prevdecl -= shift;
      // Integer division rounds down: %MW0003 with size 1 gives (6 + 1) / 2 = 3, so the same
      // address comes back.
      prevdecl /= vmul;
      // The offset is padded to four digits but not cut, and an absent area or width letter is
      // left out: "5" with size 2 becomes "%0007".
      NewDeclaration = string.Format("%{0}{1}{2:D04}",
         chr == 0 ? string.Empty : chr.ToString(),
         vchr == 0 ? string.Empty : vchr.ToString(),
         prevdecl);

      // The result is true in every case; problems surface only as warnings.
      return true;
    }

    public static string CreateSTDeclarationFromVariable(STVariable sv, STParser.ParserArguments arg)
    {
      StringBuilder sb = new StringBuilder();
      bool extended = CPD_Objs.HasBitSet(sv.VarVisibility, (int)STVarVisibility.vmInExLibrary);
      if (extended) {
        sb.Append("VAR_GLOBAL ");
      } else {
        sb.Append("VAR ");
      }
      if (CPD_Objs.HasBitSet(sv.VarVisibility, (int)STVarVisibility.vmConstantVar)) {
        sb.Append("CONSTANT ");
      } else if (CPD_Objs.HasBitSet(sv.VarVisibility, (int)STVarVisibility.vmRetainVar)) {
        sb.Append("RETAIN ");
      } else if (CPD_Objs.HasBitSet(sv.VarVisibility, STVariable.vvChannelVariable)) {
        sb.Append("(*$CHANNEL*) ");
      }
      if (extended) {
        if (CPD_Objs.HasBitSet(sv.VarVisibility, (int)STVarVisibility.vmInputMark)) {
          sb.Append("(*$INPUTMARK*) ");
        }
        if (CPD_Objs.HasBitSet(sv.VarVisibility, (int)STVarVisibility.vmOutputMark)) {
          sb.Append("(*$OUTPUTMARK*) ");
        }
      }
      sb.AppendLine();
      sb.AppendFormat(" {0} ", sv.Nazwa);
      if (sv.fMemLocale != null) {
          sb.Append("AT ");
          // A stored CodeDeclare is used as is, with '%' added when missing; otherwise the numeric
          // offset is printed through STUtils.IntToHexEx at the compiler width.
          if (!string.IsNullOrEmpty(sv.fMemLocale.CodeDeclare)) {
              if (!sv.fMemLocale.CodeDeclare.StartsWith("%"))
                  sb.Append('%');
              sb.Append(sv.fMemLocale.CodeDeclare);
          } else {
              sb.AppendFormat("%{0}", STUtils.IntToHexEx(sv.fMemLocale.OffsetVaue, (int)arg.CompilerWidth, false));
          }
          sb.Append(' ');
      }
      if(!string.IsNullOrEmpty(sv.UserComment))
        sb.AppendFormat("(*$COMMENT {0}*)", sv.UserComment);
      sb.Append(" : ");
      // VarTypeAsString is the fallback when there is no resolved type, or when an array or string
      // category does not cast to the expected class.
      if (sv.VarType == null) {
        sb.Append(sv.VarTypeAsString);
      } else {
        if(sv.VarType.TypeCat == STTypeCat.tcArrayType) {
          STArrayType sat = sv.VarType as STArrayType;
          if(sat == null) {
            sb.Append(sv.VarTypeAsString);
          } else {
            sb.Append(sat.MakeArrayDeclaration(arg));
          }
        } 
        else if (sv.VarType.TypeCat == STTypeCat.tcStringType) {
          STBIStringType sst = sv.VarType as STBIStringType;
          if(sst == null) {
            sb.Append(sv.VarTypeAsString);
          } else {
            sb.Append(sst.MakeStringDeclaration(arg));
          }
        } else if (arg.GlobalRoot == null) {
          // when settings ROOT not active
          sb.Append(sv.VarType.PNazwa.Replace(STParser.fDefNamespace + ".", string.Empty));
        } else {
          int r; 
          // With a global root the type is written by the shortest name that still identifies it
          // uniquely; without one, the full name minus the default namespace prefix is used.
          sb.Append(arg.GlobalRoot.ShortestUniqueTypeName(sv.VarType, out r));
        }
      }

      if(sv.fInitTokens != null && sv.fInitTokens.Lista.Count > 0) {
        // The initial value is the trimmed text of the stored initializer tokens, written only
        // when that list holds tokens.
        sb.AppendFormat(" := {0}", sv.fInitTokens.ToTextStr(true).Trim());
      }
      sb.AppendLine(";");
      sb.Append("END_VAR");
      return sb.ToString();
    }

    public static bool ConvertPelleRaDocToCST(string XmlFileName, out string Dest, OnMissingLibFile MissingFileHandler, out LocationList Infos)
    {
      Dest = null;
      Infos = new LocationList();
      try {
        XmlDocument xmd = new XmlDocument();
        xmd.Load(XmlFileName);

        XmlElement xex = null;
        bool pelleraSigOrderFlag = false;
          if (xex == null) xex = xmd.SelectSingleNode(ConfigManager.ROM.gPelleRaRootConst + "/PROJECT") as XmlElement;
        // The root must contain a PROJECT element; otherwise conversion stops with an error and
        // Dest stays null.
        if(xex == null || !xex.Name.Equals("PROJECT"))
          return Infos.ReportError(0, "Selected node does not exist or is not \"PROJECT\" tag");
        StringBuilder message = new StringBuilder();
        message.AppendLine(string.Format("(*$LIBRARY {0}*)", xex.GetAttribute("name")));

        // These two flags never stop the conversion; either one only adds a single warning at the
        // end.
        bool libHasNoTimeStamps = false;

        // Libraries
        XmlNodeList nvar = xex.SelectNodes("LIBRARY/PKG");
        foreach(var nod in nvar) {
          XmlElement il = nod as XmlElement;
          if(il != null) {
            STLibrary lob = new STLibrary();
            string nam = il.GetAttribute("name");
            int ilVer;
            // A malformed version is reported as an error, which makes the result false, but the
            // package is still processed.
            if(!int.TryParse(il.GetAttribute("version"), out ilVer))
              Infos.ReportError("Library version is in incorrect format");
  
            FileNameConvert fnc = new FileNameConvert();
            // The variable map is rebuilt for each package from configuration keys starting with
            // "APPPATHS."; the 9-character prefix is cut off, and a user setting takes precedence
            // over the ROM default.
            fnc.ApplicationVariables = new Dictionary<string, string>();
            foreach(string cfk in ConfigManager.ROM.EnumConfigKeyNames()) {
              if(cfk.StartsWith("APPPATHS.", StringComparison.Ordinal)) {
                if(ConfigManager.DefaultUsr.ConfigKeyExists(cfk))
                  fnc.ApplicationVariables.Add(cfk.Substring(9), ConfigManager.DefaultUsr.ReadConfigString(cfk, string.Empty));
                else fnc.ApplicationVariables.Add(cfk.Substring(9), ConfigManager.ROM.ReadConfigString(cfk, string.Empty));
              }
            }

            lob.Lib_DiskFileName = il.GetAttribute("filename");
            // Fallback search, tried only when the stored file is missing and at least one
            // application variable exists: the APPVARS path is expanded first, then the ENVVARS
            // path, whose substitution is reported as a hint. If neither file exists, loading is
            // attempted with the recorded name.
            if(!System.IO.File.Exists(lob.Lib_DiskFileName) && fnc.ApplicationVariables.Count > 0) {
              bool notfound = true;
              XmlElement _el_ap_ld = il.SelectSingleNode("APPVARS") as XmlElement;
              if (_el_ap_ld != null) {
                string _usrAppVarPth = _el_ap_ld.InnerText;
                if(!string.IsNullOrEmpty(_usrAppVarPth)) {
                  _usrAppVarPth = fnc.UnfoldApplicationVariable(_usrAppVarPth);
                  if(System.IO.File.Exists(_usrAppVarPth)) {
                    lob.Lib_DiskFileName = _usrAppVarPth;
                    notfound = false;
                  }
                }
              }
              if(notfound) {
                _el_ap_ld = il.SelectSingleNode("ENVVARS") as XmlElement;
                if(_el_ap_ld != null) {
                  string _usrEnvVarPth = _el_ap_ld.InnerText;
                  if(!string.IsNullOrEmpty(_usrEnvVarPth)) {
                    _usrEnvVarPth = fnc.UnfoldEnvironmentVariable(_usrEnvVarPth);
                    if(System.IO.File.Exists(_usrEnvVarPth)) {
                      Infos.ReportHint(0, string.Format(Messages.Utils_H049, _usrEnvVarPth, lob.Lib_DiskFileName));
                      lob.Lib_DiskFileName = _usrEnvVarPth;
                      notfound = false;
                    }
                  }
                }
              }
            }

            // A library that loads from a different file than the one recorded raises the warning
            // flag.
            if(lob.LoadBrowseAppLibrary(lob.Lib_DiskFileName, Infos, MissingFileHandler)) {
              if(!lob.Lib_DiskFileName.Equals(il.GetAttribute("filename"), StringComparison.CurrentCulture))
                pelleraSigOrderFlag = true;
              XmlNodeList vrs = il.SelectNodes("IMP");

              List<string> vrFun = new List<string>();
              List<string> vrFBlocks = new List<string>();
              List<string> vrPrograms = new List<string>();
              List<string> vrVars = new List<string>();
              foreach (XmlNode nlst in vrs) {
                XmlElement impNode = nlst as XmlElement;
                if(impNode != null) {
                  // Unknown members are reported and skipped. A member of the wrong category is
                  // reported but still listed under the category its IMP element claims; type
                  // values other than FUN, PRG, FBLK and VAR are ignored.
                  STIdentifier si = lob.QueryMemberName(impNode.GetAttribute("name"));
                  if(si == null) {
                    Infos.ReportError(string.Format(Messages.Utils_E002, impNode.GetAttribute("name")));
                    pelleraSigOrderFlag = true;
                    continue;
                  }
                  switch(impNode.GetAttribute("type")) {
                    case "FUN":
                      if(si.TypeCat != STTypeCat.tcUserFunction) {
                        Infos.ReportError(string.Format(Messages.Utils_E003, si.PNazwa));
                        pelleraSigOrderFlag = true;
                      }
                      vrFun.Add(si.Nazwa);
                      break;
                    case "PRG":
                      if(si.TypeCat != STTypeCat.tcProgram) {
                        Infos.ReportError(string.Format(Messages.Utils_E003, si.PNazwa));
                        pelleraSigOrderFlag = true;
                      }
                      vrPrograms.Add(si.Nazwa);
                      break;
                    case "FBLK":
                      if(si.TypeCat != STTypeCat.tcFunctionBlock) {
                        Infos.ReportError(string.Format(Messages.Utils_E003, si.PNazwa));
                        pelleraSigOrderFlag = true;
                      }
                      vrFBlocks.Add(si.Nazwa);
                      break;
                    case "VAR":
                      if(si.TypeCat != STTypeCat.tcUnknown) {
                        Infos.ReportError(string.Format(Messages.Utils_E003, si.PNazwa));
                        pelleraSigOrderFlag = true;
                      }
                      vrVars.Add(si.Nazwa);
                      break;
                  }
                }
              }

              message.AppendLine(string.Format("(*$IMPORT {0}", lob.Nazwa));
              message.AppendLine(string.Format("filename: '{0}'", lob.Lib_DiskFileName));
              message.AppendLine(
                string.Format("version: '{0}.{1}.{2}.{3}'", lob.MyVersionStamp >> 24 & 0xFF, lob.MyVersionStamp >> 16 & 0xFF, lob.MyVersionStamp >> 8 & 0xFF, lob.MyVersionStamp & 0xFF)
              );
              message.AppendLine(
                string.Format("timestamp: '{0}'", STUtils.DateTimeToString(lob.CreatedStamp))
              );
              // Member lists appear in the order vars, funs, fblks, prgs, each only when it has
              // entries.
              if(vrVars.Count > 0) {
                message.Append("vars: ");
                message.AppendLine(string.Join(", ", vrVars.ToArray()));
              }
              if(vrFun.Count > 0) {
                message.Append("funs: ");
                message.AppendLine(string.Join(", ", vrFun.ToArray()));
              }
              if(vrFBlocks.Count > 0) {
                message.Append("fblks: ");
                message.AppendLine(string.Join(", ", vrFBlocks.ToArray()));
              }
              if(vrPrograms.Count > 0) {
                message.Append("prgs: ");
                message.AppendLine(string.Join(", ", vrPrograms.ToArray()));
              }
              message.AppendLine("*)");
            } else {
              // A library that fails to load gets an error and no IMPORT block, and raises both
              // warning flags.
              Infos.ReportError(string.Format(Messages.Utils_E004, nam, lob.Lib_DiskFileName));
              libHasNoTimeStamps = true;
              pelleraSigOrderFlag = true;
            }
          }
        }

        nvar = xex.SelectNodes("USER_TYPES");
        foreach(XmlNode nod in nvar) {
          // User type text is copied verbatim, followed by a blank line.
          string str = CPD_Objs.ExtractTextContentEx(nod);
          if(!string.IsNullOrEmpty(str)) {
            message.Append(str);
            message.AppendLine(Environment.NewLine);
          }
        }

        // Global variables
        message.AppendLine("(* GLOBAL VARIABLES *)");
        nvar = xex.SelectNodes("GLOBAL/ITEM");
        // nOrder numbers items by document position for the later sorting.
        int nOrder = 0;
        Dictionary<string, ContentDisabledItem> vList = new Dictionary<string, ContentDisabledItem>(StringComparer.CurrentCultureIgnoreCase);
        foreach(var nod in nvar) {
          XmlElement el = nod as XmlElement;
          ContentDisabledItem cdi = new ContentDisabledItem();
          cdi.order = nOrder;
          nOrder++;
          int x;
          // An item counts as disabled only when the attribute parses to a nonzero number; missing
          // or non-numeric values leave it enabled.
          if(int.TryParse(el.GetAttribute("disabled"), out x)) cdi.disabled = x != 0;
          // Only enabled VAR items produce text, in document order; items of other types are
          // registered in vList without output.
          switch(el.GetAttribute("type")) {
          case "VAR":
            if(!cdi.disabled) {
              message.Append(
                cdi.content = CPD_Objs.ExtractTextContent(el)
              );
              message.AppendLine(Environment.NewLine);
            }
            break;
          }
          // Dictionary.Add throws on a name already present, compared without case; the outer
          // catch turns that into an error and ends the conversion with Dest null.
          vList.Add(el.GetAttribute("name"), cdi);
        }

        // The counter restarts here; order values are compared only within one category.
        nOrder = 0;
        // User POU
        message.AppendLine("(* USER POUs *)");
        nvar = xex.SelectNodes("POU/ITEM");
        Dictionary<string, ContentDisabledItem> funList = new Dictionary<string, ContentDisabledItem>(StringComparer.CurrentCultureIgnoreCase);
        Dictionary<string, ContentDisabledItem> fbkList = new Dictionary<string, ContentDisabledItem>(StringComparer.CurrentCultureIgnoreCase);
        Dictionary<string, ContentDisabledItem> prgList = new Dictionary<string, ContentDisabledItem>(StringComparer.CurrentCultureIgnoreCase);
        foreach(var nod in nvar) {
          XmlElement el = nod as XmlElement;
          ContentDisabledItem cdi = new ContentDisabledItem();
          cdi.order = nOrder;
          nOrder++;
          int x;
          if(int.TryParse(el.GetAttribute("disabled"), out x)) cdi.disabled = x != 0;
          string name = el.GetAttribute("name");
          // Content is extracted even for disabled POUs. As with globals, a repeated name within
          // one category throws and ends the conversion; unrecognized types are dropped.
          cdi.content = CPD_Objs.ExtractTextContent(el);
          switch(el.GetAttribute("type")) {
            case "FUN": funList.Add(name, cdi); break;
            case "FBLK": fbkList.Add(name, cdi); break;
            case "PRG": prgList.Add(name, cdi); break;
          }
        }

        // Dictionary enumeration order is not guaranteed, so each category is sorted by its order
        // value to restore document order; functions come first, then function blocks, then
        // programs.
        List<ContentDisabledItem> lvdl = new List<ContentDisabledItem>(funList.Values);
        KomparatorPoOrder kpoobj = new KomparatorPoOrder();
        lvdl.Sort(kpoobj);
        foreach(ContentDisabledItem cdi in lvdl) {
          if(!cdi.disabled) {
            message.Append(cdi.content);
            message.AppendLine(Environment.NewLine);
          }
        }
        lvdl.Clear();
        lvdl.AddRange(fbkList.Values);
        lvdl.Sort(kpoobj);
        foreach(ContentDisabledItem cdi in lvdl) {
          if(!cdi.disabled) {
            message.Append(cdi.content);
            message.AppendLine(Environment.NewLine);
          }
        }
        lvdl.Clear();
        lvdl.AddRange(prgList.Values);
        lvdl.Sort(kpoobj);
        foreach(ContentDisabledItem cdi in lvdl) {
          if(!cdi.disabled) {
            message.Append(cdi.content);
            message.AppendLine(Environment.NewLine);
          }
        }

        // Tasks
        nvar = xex.SelectNodes("TASK/ITEM");
        Dictionary<STTask, string> tasks = new Dictionary<STTask, string>();
        foreach(var nod in nvar) {
          XmlElement el = nod as XmlElement;
          switch(el.GetAttribute("type")) {
            case "TSK":
              STTask tk = new STTask();
              tk.Nazwa = el.GetAttribute("name");
              // loop_kind defaults to 0 and interval to 200 when the attribute is missing or not
              // an integer.
              if(!int.TryParse(el.GetAttribute("loop_kind"), out tk.TaskType))
                tk.TaskType = 0;
              if(!int.TryParse(el.GetAttribute("interval"), out tk.TimeInterval))
                tk.TimeInterval = 200;
              tasks.Add(tk, CPD_Objs.ExtractTextContent(el));
              break;
          }
        }

        // one (*$TASKS *) directive per task: the compiler takes one task per directive
        foreach(var kvp in tasks) {
          message.AppendLine("(*$TASKS ");
          message.AppendLine(string.Format(".TASK {0}", kvp.Key.Nazwa));
          message.AppendLine(string.Format(".LOOPPARAM {0} {1}", kvp.Key.TaskType, kvp.Key.TimeInterval));
          // Task lines are split on CR and LF with empty lines dropped and looked up exactly as
          // written, so a line with surrounding spaces is copied through rather than matched to a
          // program.
          string[] vstr = kvp.Value.Split(new char[]{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
          foreach(string vstr1 in vstr) {
            ContentDisabledItem cdi;
            // A line naming a disabled program yields a hint and is left out; enabled programs and
            // all other lines are copied.
            if(prgList.TryGetValue(vstr1, out cdi)) {
                if (cdi.disabled) {
                    Infos.ReportHint(0, string.Format(Messages.Utils_H050, kvp.Key.Nazwa, vstr1));
                }
                else message.AppendLine(vstr1);
            } else {
              message.AppendLine(vstr1);
            }
          }
          message.AppendLine(".END_TASK");
          message.AppendLine("*)");
        }

        message.AppendLine("(*$END_LIBRARY*)");
        Dest = message.ToString();
        // One warning covers both flags.
        if(libHasNoTimeStamps || pelleraSigOrderFlag) {
          Infos.ReportWarning(Messages.Utils_W001);
        }
      } catch(Exception exc) {
        // Any exception, including a failed file load or a duplicate name, becomes an error; Dest
        // stays null when it happens before the text is assembled.
        Infos.ReportError(string.Format(Messages.Utils_E005, exc.Message));
      }
      return !Infos.HasErrors();
    }

    /// <summary>
    /// If the text before '#' is a type name, it is replaced with RequiredType.Nazwa; a purely
    /// numeric prefix such as a base, or no prefix at all, leaves the constant unchanged. When
    /// digits pass IsNumber, "16#FF" is returned as is, while "INT#5" with a required type named
    /// DINT becomes "DINT#5".
    /// </summary>
    public static string RetypeTypedConst(string ImmConstant, STAbstractType RequiredType)
    {
      int vl = ImmConstant.IndexOf('#');
      if(vl > 0) {
        bool vb = true;
        for(int i = 0; i < vl && vb != false; i++) {
          vb &= STCharConsts.IsNumber(ImmConstant[i]);
          // A leading '_' makes the prefix count as a type name.
          if(i == 0 && ImmConstant[i] == '_') vb = false;
        }
        if(vb) return ImmConstant;
        return string.Format("{0}{1}", RequiredType.Nazwa, ImmConstant.Substring(vl));
      }
      return ImmConstant;
    }

    /// <summary>
    /// Applies the same prefix test as RetypeTypedConst and is true exactly when that method would
    /// replace the prefix: "INT#5" counts as strongly typed, while "16#FF", "5" and "#5" do not.
    /// </summary>
    public static bool IsStronglyTypedConst(string ImmConstant)
    {
      int vl = ImmConstant.IndexOf('#');
      if(vl > 0) {
        bool vb = true;
        for(int i = 0; i < vl && vb != false; i++) {
          vb &= STCharConsts.IsNumber(ImmConstant[i]);
          if(i == 0 && ImmConstant[i] == '_') vb = false;
        }
        return !vb;
      }
      return false;
    }

    /// <summary>
    /// Splits an array initializer into element texts. The first and last characters of s are
    /// dropped unseen, so s needs at least two characters. Identifiers and constants become
    /// elements, nested braces and parentheses become one element each with their brackets, and
    /// commas only separate. On an unexpected token Status is false, msg explains, and the elements
    /// read so far are returned.
    /// </summary>
    public static string[] SplitArrayElements(string s, out bool Status, out string msg)
    {
      Status = true;
      msg = null;
      List<string> res = new List<string>();

      STTokenizer smt = new STTokenizer(10);
      TokenList tlst = smt.TokenizeSTStream(s.ToCharArray(1, s.Length - 2), 0);
      if(tlst.AdjustToZeroItem()) {
        do {
          switch(tlst.it.Typ) {
            case STTokenType.ttIdentifier:
            case STTokenType.ttImmConstant:
              res.Add(tlst.it.Tekst);
              break;
            case STTokenType.ttDelimiter:
              switch(tlst.it.Tekst) {
                case ",": break;
                case "{":
                  res.Add(ParseArrayInit(tlst));
                  // ParseArrayInit returns with the list past the closing brace, and the loop's
                  // NextTo then steps over the following token, normally a separating comma,
                  // without examining it.
                  break;
                case "(":
                  res.Add(ParseStructInit(tlst));
                  // ParseStructInit also leaves the list past its closing bracket; that token must
                  // be a comma, ')' or '}', since the loop's NextTo steps over it.
                  if(tlst.it.Tekst.Equals(",", StringComparison.Ordinal) ||
                    tlst.it.Tekst.Equals(")", StringComparison.Ordinal) ||
                    tlst.it.Tekst.Equals("}", StringComparison.Ordinal)) break;
                  Status = false;
                  msg = Messages.Parser_E21E;
                  return res.ToArray();

                default:
                  Status = false;
                  msg = string.Format(Messages.Parser_E21F, tlst.it.Tekst);
                  return res.ToArray();
              }
              break;
            default:
              Status = false;
              msg = string.Format(Messages.Parser_E220, STUtils.STTokenTypeToString(tlst.it.Typ), tlst.it.Tekst);
              return res.ToArray();
          }
        } while(tlst.NextTo());
      }
      return res.ToArray();
    }

    /// <summary>
    /// Splits a structure initializer into member texts. Token texts are joined without spaces
    /// until a comma closes one member, and nested brackets are copied whole. For "(a:=1,b:=2)",
    /// tokenized without whitespace tokens, the result is "a:=1" and "b:=2". Errors set Status and
    /// msg and return the members completed so far.
    /// </summary>
    public static string[] SplitStructElements(string s, out bool Status, out string msg)
    {
      Status = true;
      msg = null;
      List<string> res = new List<string>();

      StringBuilder sb = new StringBuilder();

      STTokenizer smt = new STTokenizer(10);
      TokenList tlst = smt.TokenizeSTStream(s.ToCharArray(1, s.Length - 2), 0);
      if(tlst.AdjustToZeroItem()) {
        bool _nit = true;
        do {
          switch(tlst.it.Typ) {
            case STTokenType.ttIdentifier:
            case STTokenType.ttImmConstant:
              sb.Append(tlst.it.Tekst);
              break;
            case STTokenType.ttDelimiter:
              switch(tlst.it.Tekst) {
                case ",":
                  res.Add(sb.ToString());
                  sb.Remove(0, sb.Length);
                  break;
                case "{":
                  sb.Append(ParseArrayInit(tlst));
                  // The nested parser stops past the closing bracket; PrevTo steps back once so
                  // the loop's NextTo returns to the token right after that bracket. If PrevTo
                  // fails, _nit ends the loop.
                  _nit &= tlst.PrevTo();
                  break;
                case "(":
                  sb.Append(ParseStructInit(tlst));
                  _nit &= tlst.PrevTo();
                  break;
                default:
                  Status = false;
                  msg = string.Format(Messages.Parser_E21F, tlst.it.Tekst);
                  return res.ToArray();
              }
              break;
            case STTokenType.ttOperator:
              // The only operator accepted inside a member is ':='.
              if(tlst.it.Tekst.Equals(":=", StringComparison.Ordinal)) {
                sb.Append(tlst.it.Tekst);
                break;
              }
              Status = false;
              msg = string.Format(Messages.Parser_E226, STUtils.STTokenTypeToString(tlst.it.Typ), tlst.it.Tekst);
              return res.ToArray();

            default:
              Status = false;
              msg = string.Format(Messages.Parser_E220, STUtils.STTokenTypeToString(tlst.it.Typ), tlst.it.Tekst);
              return res.ToArray();
          }
        } while(_nit && tlst.NextTo());
        // The last member has no trailing comma and is added here.
        if(sb.Length > 0) res.Add(sb.ToString());
      }
      return res.ToArray();
    }

    /// <summary>
    /// Copies a parenthesized initializer, starting at the current '(' token, into one string,
    /// recursing into nested parentheses and braces. Token texts are joined with nothing between
    /// them. It returns with the list on the token after the matching ')' and throws
    /// NotSupportedException on any other delimiter.
    /// </summary>
    static string ParseStructInit(TokenList tlist)
    {
      StringBuilder _sb = new StringBuilder();
      _sb.Append(tlist.it.Tekst); // write first bracket
      bool _nit = false;
      bool _anit = tlist.NextTo();
      while(_anit) {
        switch(tlist.it.Typ) {
          case STTokenType.ttDelimiter:
            switch(tlist.it.Tekst) {
              case ",":
                _sb.Append(tlist.it.Tekst);
                break;
              case "(":
                _sb.Append(ParseStructInit(tlist));
                _nit = true;
                break;
              case "{":
                _sb.Append(ParseArrayInit(tlist));
                _nit = true;
                break;
              case ")":
                _anit = false;
                break;
              default:
                throw new NotSupportedException(string.Format("Not supported delimiter '{0}'.", tlist.it.Tekst));
            }
            break;
          default:
            _sb.Append(tlist.it.Tekst);
            break;
        }
        // A nested call has already moved past its closing bracket, so _nit suppresses one NextTo
        // to avoid skipping a token.
        if(_anit) {
          if(!_nit) _anit = tlist.NextTo();
          _nit = false;
        }
      }
      // If the list ran out before the closing ')', no bracket is appended.
      if(tlist.it.Tekst.Equals(")", StringComparison.Ordinal)) {
        _sb.Append(tlist.it.Tekst);
        tlist.NextTo();
      }
      return _sb.ToString();
    }

    /// <summary>
    /// Same as ParseStructInit for a brace-delimited initializer ending at '}'.
    /// </summary>
    static string ParseArrayInit(TokenList tlist)
    {
      StringBuilder _sb = new StringBuilder();
      _sb.Append(tlist.it.Tekst); // write first bracket
      bool _nit = false;
      bool _anit = tlist.NextTo();
      while(_anit) {
        switch(tlist.it.Typ) {
          case STTokenType.ttDelimiter:
            switch(tlist.it.Tekst) {
              case ",":
                _sb.Append(tlist.it.Tekst);
                break;
              case "(":
                _sb.Append(ParseStructInit(tlist));
                _nit = true;
                break;
              case "{":
                _sb.Append(ParseArrayInit(tlist));
                _nit = true;
                break;
              case "}":
                _anit = false;
                break;
              default:
                throw new NotSupportedException(string.Format("Not supported delimiter '{0}'.", tlist.it.Tekst));
            }
            break;
          default:
            _sb.Append(tlist.it.Tekst);
            break;
        }
        if(_anit) {
          if(!_nit) _anit = tlist.NextTo();
          _nit = false;
        }
      }
      if(tlist.it.Tekst.Equals("}", StringComparison.Ordinal)) {
        _sb.Append(tlist.it.Tekst);
        tlist.NextTo();
      }
      return _sb.ToString();
    }

    /// <summary>
    /// Lookahead that recognizes a structure initializer: '(' followed by an identifier and ':='.
    /// With SkipedFirstBracket the current token must already be the identifier. The position is
    /// restored before returning, so the caller's cursor is unchanged. Without whitespace tokens,
    /// "(a := 1" gives true and "(1, 2)" false.
    /// </summary>
    public static bool CheckIfIsStructInit(TokenList tl, bool SkipedFirstBracket)
    {
      int clit = tl.nit;
      bool result = true;
      if(!SkipedFirstBracket) {
        result &=
          tl.it.Typ == STTokenType.ttDelimiter &&
          tl.it.Tekst.Equals("(", StringComparison.Ordinal);
      }
      if(result) {
        if(!SkipedFirstBracket) {
          result &= tl.NextTo();
        }
        result &= tl.it.Typ == STTokenType.ttIdentifier;
        if(result) {
          result &= tl.NextTo();
          result &=
            tl.it.Typ == STTokenType.ttOperator &&
            tl.it.Tekst.Equals(":=", StringComparison.Ordinal);
        }
      }
      tl.SetNit(clit);
      return result;
    }

    /// <summary>
    /// Lookahead for an array-style list: '(' then an identifier or constant followed by '(', ','
    /// or ')'. The position is restored as in CheckIfIsStructInit. "(1, 2)" gives true; "(a := 1)"
    /// gives false because ':=' is an operator, not a delimiter.
    /// </summary>
    public static bool CheckIfIsArrayInit(TokenList tl, bool SkipedFirstBracket)
    {
      int clit = tl.nit;
      bool result = true;
      if(!SkipedFirstBracket) {
        result &=
          tl.it.Typ == STTokenType.ttDelimiter &&
          tl.it.Tekst.Equals("(", StringComparison.Ordinal);
      }
      if(result) {
        if(!SkipedFirstBracket) {
          result &= tl.NextTo();
        }
        result &=
          tl.it.Typ == STTokenType.ttIdentifier ||
          tl.it.Typ == STTokenType.ttImmConstant;
        // &= evaluates NextTo even after an earlier test failed; the result is already false then
        // and the position is restored below.
        result &= tl.NextTo();
        result &=
          tl.it.Typ == STTokenType.ttDelimiter &&
          (tl.it.Tekst.Equals("(", StringComparison.Ordinal) ||
           tl.it.Tekst.Equals(",", StringComparison.Ordinal) ||
           tl.it.Tekst.Equals(")", StringComparison.Ordinal));
      }
      tl.SetNit(clit);
      return result;
    }

    public static string LibraryVersionToDottedString(int lv)
    {
      return string.Format("{0}.{1}.{2}.{3}", (lv >> 24) & 0xFF, (lv >> 16) & 0xFF, (lv >> 8) & 0xFF, lv & 0xFF);
    }

    /// <summary>
    /// Groups the pair-encoded input into Corelation entries, either literal text with repeat count
    /// 1 or one pair repeated several times, and then folds short runs back into neighbouring
    /// literals.
    /// </summary>
    public static Corelation[] FindColerations(string InpStr)
    {
      List<Corelation> _lc = new List<Corelation>();
      OrganizeColeration(InpStr, ref _lc);
      MergeCorelation(_lc);
      return _lc.ToArray();
    }

    /// <summary>
    /// Walks InpStr two characters at a time, decoding each pair to a byte with
    /// STUtils.DCharToChar. Consecutive pairs with the same byte form a run stored as a single pair
    /// with its count; a new byte flushes the run through AddCorelation. For pairs P, P, Q where P
    /// and Q decode differently, the entries are (P, 2) then (Q, 1). An odd trailing character is
    /// ignored, and empty input adds nothing.
    /// </summary>
    public static void OrganizeColeration(string InpStr, ref List<Corelation> cols)
    {
      byte lastByte = 0;
      int cols_cnt = 0;
      StringBuilder _bld = new StringBuilder();
      for(int i = 1; i < InpStr.Length; i += 2) {
        byte nextByte = (byte)STUtils.DCharToChar(InpStr[i - 1], InpStr[i]);
        switch(i) {
          case 1:
            lastByte = nextByte;
            cols_cnt = 1;
            _bld.Append(InpStr, i - 1, 2);
            break;
          default:
            if(lastByte == nextByte) {
              cols_cnt++;
              // Runs are capped at 255: the run is flushed with count 255 and the counter restarts
              // at 0, so the next equal pair starts a new run and its text is appended again.
              if(cols_cnt == 255) {
                AddCorelation(cols, _bld.ToString(), cols_cnt);
                _bld.Remove(0, _bld.Length);
                cols_cnt = 0;
              } else if(cols_cnt == 1) _bld.Append(InpStr, i - 1, 2);
            } else {
              // After a flush at the cap the builder is empty, so a change of byte there adds no
              // empty entry.
              if(_bld.Length > 0) {
                AddCorelation(cols, _bld.ToString(), cols_cnt);
                _bld.Remove(0, _bld.Length);
              }
              lastByte = nextByte;
              cols_cnt = 1;
              _bld.Append(InpStr, i - 1, 2);
            }
            break;
        }
      }
      // Flushes the run or literal still open at the end.
      if(_bld.Length != 0) AddCorelation(cols, _bld.ToString(), cols_cnt);
    }

    /// <summary>
    /// Before appending the new entry, fuses the two entries already at the end of the list when
    /// both are literals with repeat 1, so literal text builds up one step behind the input.
    /// </summary>
    public static void AddCorelation(List<Corelation> cols, string value, int repeatTimes)
    {
      int vcol = cols.Count - 2;
      if(vcol >= 0 && vcol < cols.Count) {
        Corelation z1 = cols[vcol];
        Corelation z2 = cols[vcol + 1];
        if(z1.CorelRepeat == 1 && z2.CorelRepeat == 1) {
          // Literal text is limited to 510 characters, that is 255 pairs. If the two do not fit,
          // the first is filled up to the limit from the second and both remain; if the first is
          // already full, nothing changes.
          if(z1.CorelText.Length + z2.CorelText.Length > 510) {
            if(z1.CorelText.Length < 510) {
              int od = 510 - z1.CorelText.Length;
              // Clearing the lowest bit keeps the cut on a pair boundary: with 503 characters in
              // z1, od is 7 and becomes 6.
              od &= ~1;
              z1.CorelText = string.Format("{0}{1}", z1.CorelText, z2.CorelText.Substring(0, od));
              z2.CorelText = z2.CorelText.Substring(od);
            }
          } else {
            z1.CorelText = string.Format("{0}{1}", z1.CorelText, z2.CorelText);
            cols.RemoveAt(vcol + 1);
          }
        }
      }
      cols.Add(new Corelation(value, repeatTimes));
    }

    /// <summary>
    /// Merges runs shorter than 7 into an adjacent literal by writing the repeated text out in
    /// full; runs of 7 or more stay compressed. Two adjacent literals are fused as well, since a
    /// count of 1 is below 7. The same 510-character limit and even cut as in AddCorelation apply.
    /// </summary>
    public static void MergeCorelation(List<Corelation> cols)
    {
      int i = 1;
      while(i < cols.Count) {
        Corelation x1 = cols[i - 1];
        Corelation x = cols[i];
        if(x1.CorelRepeat == 1 && x.CorelRepeat < 7) {
          // x1 is original and x is repeating pattern
          StringBuilder sb = new StringBuilder();
          for(int k = 0; k < x.CorelRepeat; k++)
            sb.Append(x.CorelText);
          if(x1.CorelText.Length + sb.Length > 510) {
            if(x1.CorelText.Length < 510) {
              int od = 510 - x1.CorelText.Length;
              od &= ~1;
              x.CorelText = sb.ToString();
              x1.CorelText = string.Format("{0}{1}", x1.CorelText, x.CorelText.Substring(0, od));
              x.CorelText = x.CorelText.Substring(od);
              // x is now a literal holding the remainder that did not fit.
              x.CorelRepeat = 1;
            }
          } else {
            x1.CorelText = string.Format("{0}{1}", x1.CorelText, sb.ToString());
            cols.RemoveAt(i);
            // After removing an entry, i moves back two positions, to at least 1 after the
            // increment, so the fused literal is tested again against its new neighbours. For (P,
            // 1) then (Q, 3) with two-character texts, P gains "QQQ" to reach 8 characters and i
            // returns to 1.
            i -= 3;
            if(i < 0) i = 0;
          }
          i++;
          continue;
        } else if(x1.CorelRepeat < 7 && x.CorelRepeat == 1) {
          // x is original and x1 is repeating pattern
          StringBuilder sb = new StringBuilder();
          for(int k = 0; k < x1.CorelRepeat; k++)
            sb.Append(x1.CorelText);
          // The run is expanded here before the length check, so even when no merge happens x1 is
          // stored as a literal text with a repeat count of one.
          x1.CorelText = sb.ToString();
          x1.CorelRepeat = 1;
          if(x1.CorelText.Length + x.CorelText.Length > 510) {
            if(x1.CorelText.Length < 510) {
              int od = 510 - x1.CorelText.Length;
              od &= ~1;
              x1.CorelText = string.Format("{0}{1}", x1.CorelText, x.CorelText.Substring(0, od));
              x.CorelText = x.CorelText.Substring(od);
            }
          } else {
            x1.CorelText = string.Format("{0}{1}", x1.CorelText, x.CorelText);
            cols.RemoveAt(i);
            i -= 3;
            if(i < 0) i = 0;
          }
          i++;
          continue;
        }
        i++;
      }
    }


    /// <summary>
    /// Drops the first and last characters of p and encodes the rest with Encoding.Default, whose
    /// code page depends on the platform and runtime. p must have at least two characters.
    /// </summary>
    public static byte[] GetStringBytes(string p)
    {
      return Encoding.Default.GetBytes(p.ToCharArray(1, p.Length - 2));
    }

    /// <summary>
    /// Replaces the value of a '#'-separated constant with newval. Only the first part can be a
    /// type name; everything after it is the value, a based one such as 16#FF included. For
    /// example, "INT#5" with "7" gives "INT#7" and "16#FF" with "255" gives "255".
    /// </summary>
    public static string RetypeValueConstAsVal(string wholeVal, string newval)
    {
      string[] sx = wholeVal.Split('#');
      int iz;
      // ax is 0 when a non-numeric part precedes the first '#', otherwise -1, and only ax + 2
      // parts are joined, so anything after the replaced value is dropped: "INT#16#FF" with "5"
      // gives "INT#5", and "42" with "7" gives "7".
      int ax = (sx.Length > 1 && !int.TryParse(sx[0], out iz)) ? 0 : -1;
      sx[ax + 1] = newval;
      return string.Join("#", sx, 0, ax + 2);
    }

    /// <summary>
    /// Finds the places in tlst where the tokens of sqlst occur, comparing significant tokens only,
    /// and calls callback for each match with its first and last token and the source line marked
    /// around the match. A pattern token '?' followed by EXPR matches one expression as parsed by
    /// STParser.ParseExpression, and '?' followed by ID matches one identifier. Literal pattern
    /// tokens match on type and case-insensitive text.
    /// </summary>
    public static void ProceedTokenStringSearch(TokenList tlst, TokenList sqlst, MatchFound callback, object customParameter)
    {
      // clst holds the same token objects as tlst minus comments and whitespace, so a token found
      // in both links the two lists. sqlst is stripped in place, which changes the caller's
      // pattern list.
      TokenList clst = new TokenList(tlst);
      clst.Lista.AddRange(tlst.Lista);
      STTokenizer.RemoveCommentsAndWhitespaces(clst);
      STTokenizer.RemoveCommentsAndWhitespaces(sqlst);
      // Nothing is searched unless the source, its stripped copy and the pattern all hold tokens.
      if(tlst.AdjustToZeroItem() && clst.AdjustToZeroItem() && sqlst.AdjustToZeroItem()) {
        BasicToken nwLine = null;
        char[] _chrs = new char[] { '\n', '\r' };
        int hist = 0;
        BasicToken hitok = tlst.it;
        while(tlst.nit < tlst.Lista.Count) {
          if(tlst.it.Typ == STTokenType.ttWhiteSpace ||
            tlst.it.Typ == STTokenType.ttComment)
          {
            // Remembers the last whitespace or comment token containing a line break; the
            // displayed line starts right after it.
            if(tlst.it.Tekst.IndexOfAny(_chrs) != -1) {
              nwLine = tlst.it;
            }
          }
          // Only tokens that survived stripping take part in matching, and clst's cursor is moved
          // to the same token.
          int pos = clst.Lista.IndexOf(tlst.it);
          if(pos != -1) {
            clst.SetNit(pos);
            if(sqlst.it.Typ == STTokenType.ttInvalid &&
              sqlst.it.Tekst.Equals("?", StringComparison.CurrentCultureIgnoreCase)) {
              // A '?' without an identifier after it in the pattern ends the whole search.
              if(!sqlst.NextTo(STTokenType.ttIdentifier)) {
                break;
              }
              int clit = tlst.nit;
              STParser prs = new STParser();
              STParser.ParserArguments parg = new STParser.ParserArguments();
              parg.Tokens = clst;
              switch(sqlst.it.Tekst.ToUpper()) {
                case "EXPR":
                  int opre;
                  // An expression is parsed from clst's position; when opre comes back 0, tlst
                  // jumps to the token where clst stopped and matching continues with the next
                  // pattern token. Otherwise tlst returns to where the attempt began and the
                  // partial match is dropped.
                  prs.ParseExpression(parg, out opre);
                  if(opre == 0) {
                    if(hist == 0) hitok = tlst.Lista[clit];
                    hist++;
                    tlst.SetNit(tlst.Lista.IndexOf(clst.it));
                    if(!sqlst.NextTo()) {
                      break;
                    }
                    continue;
                  }
                  tlst.SetNit(clit);
                  hist = 0;
                  break;
                case "ID":
                  // ID consumes exactly one identifier token.
                  if(clst.it.Typ == STTokenType.ttIdentifier) {
                    if(hist == 0) hitok = tlst.Lista[clit];
                    hist++;
                    if(!clst.NextTo()) {
                      break;
                    }
                    tlst.SetNit(tlst.Lista.IndexOf(clst.it));
                    if(!sqlst.NextTo()) {
                      break;
                    }
                    continue;
                  }
                  tlst.SetNit(clit);
                  hist = 0;
                  break;
              }
            }
            // A literal pattern token must equal the source token in type and, ignoring case, in
            // text; hitok remembers where the current match began.
            if(tlst.it.Typ == sqlst.it.Typ &&
              tlst.it.Tekst.Equals(sqlst.it.Tekst, StringComparison.CurrentCultureIgnoreCase)) {
              if(hist == 0) hitok = tlst.it;
              hist++;
              // When the pattern runs out the match is complete and the display line is built:
              // text from the last line break up to the match, a '■' mark, the matched tokens, a
              // second '■' mark, and the rest of the line up to the next token containing a line
              // break.
              if(!sqlst.NextTo()) {
                // display preffix
                StringBuilder nt = new StringBuilder();
                int oit = tlst.nit;
                tlst.SetNit(tlst.Lista.IndexOf(nwLine));
                tlst.NextTo();
                while(tlst.it != hitok) {
                  nt.Append(tlst.it.Tekst);
                  if(!tlst.NextTo()) break;
                }
                // insert keyword mark 1
                nt.Append('■');
                // write match
                nt.Append(hitok.Tekst);
                tlst.NextTo();
                while(tlst.nit <= oit) {
                  nt.Append(tlst.it.Tekst);
                  if(!tlst.NextTo()) break;
                }
                // insert keyword mark 2
                nt.Append('■');
                // display suffix
                bool nw = true;
                while(nw) {
                  nw = tlst.it.Tekst.IndexOfAny(_chrs) == -1;
                  if(nw) {
                    nt.Append(tlst.it.Tekst);
                    if(!tlst.NextTo()) break;
                  }
                }
                tlst.SetNit(oit);
                // find callback
                callback(hitok, tlst.it, nt.ToString(), customParameter);
                // Scanning resumes from the token after the match start, so overlapping matches
                // are reported too, and the pattern restarts from its first token.
                tlst.SetNit(tlst.Lista.IndexOf(hitok));
                hist = 0;
                sqlst.AdjustToZeroItem();
              }
            } else {
              // On a mismatch the partial match is discarded and the pattern restarts.
              hist = 0;
              sqlst.AdjustToZeroItem();
            }
          }
          tlst.NextTo();
        }
      }
    }

        /// <summary>
        /// Receives the first and last token of a match, the source line with '■' marks around the
        /// match, and the caller's customParameter unchanged.
        /// </summary>
        public delegate void MatchFound(BasicToken from, BasicToken to, string fullLine, object customParameter);

        /// <summary>
        /// One GLOBAL or POU item from the project XML: order is its position in the document,
        /// disabled whether it is left out of the output, and content its extracted text.
        /// </summary>
        public struct ContentDisabledItem
        {
            public int order;
            public bool disabled;
            public string content;
        }

        /// <summary>
        /// Sorts ContentDisabledItem values by ascending order. The orders assigned during
        /// conversion are small non-negative counters, so the subtraction cannot overflow there.
        /// </summary>
        public class KomparatorPoOrder : IComparer<ContentDisabledItem>
        {
            public int Compare(ContentDisabledItem a, ContentDisabledItem b)
            {
                return a.order - b.order;
            }
        }

        /// <summary>
        /// Merges library XML files into the document of files[0]. After headers, capabilities and
        /// content descriptions are checked for consistency, the capabilities and body sections of
        /// the other files are appended to the first document, its CREATED stamp is renewed, and it
        /// is saved to kvp["OutputCode"]. At least two files are needed, and the result is false
        /// when any check, import or save fails.
        /// </summary>
        public static bool StartMergingLibraries(STParser.ParserArguments ppp, Dictionary<string, object> kvp, string[] files)
        {
            int cn = files.Length;
            if (cn < 2)
                return ppp.Errors.ReportError(1, "Minimal number of library files to merge is 2");

            XmlDocument[] docs = new XmlDocument[cn];
            try {
                for (int i = 0; i < cn; i++) {
                    docs[i] = new XmlDocument();
                    docs[i].Load(files[i]);
                }
            }
            catch (Exception e) {
                return ppp.Errors.ReportError(1, string.Format("Exception during XML load: '{0}'", e.Message));
            }

            // Checks are combined with &= rather than && so every check runs and all differences
            // are reported together.
            bool loadStatus = CheckElementEquality("/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY", false, ppp.Errors, docs, files);
            // These header elements must match in attributes and also in text content.
            loadStatus &= CheckElementEquality("/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_HDR/COMP_VER", true, ppp.Errors, docs, files);
            loadStatus &= CheckElementEquality("/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_HDR/LIB_INFO/COPYRIGHT", true, ppp.Errors, docs, files);
            loadStatus &= CheckElementEquality("/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_HDR/LIB_INFO/MENU_PATH", true, ppp.Errors, docs, files);
            // Capability codes must differ across all files, since the capabilities are combined
            // below.
            loadStatus &= CheckDifferentCapabilities("/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_HDR/CAPABILITIES/CAPABILITY", docs, files, ppp.Errors);

            loadStatus &= CheckContentEquality(ppp.Errors, docs, files);

            if (loadStatus) {
                // Sections are merged only when every check passed, each appending the other
                // files' elements after those of the first.
                loadStatus &= ImportElements(docs, "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_HDR/CAPABILITIES", "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_HDR/CAPABILITIES/CAPABILITY", files, ppp.Errors);
                loadStatus &= ImportElements(docs, "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/ARRAYS", "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/ARRAYS/ARRAY", files, ppp.Errors);
                loadStatus &= ImportElements(docs, "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/STRINGS", "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/STRINGS/STRING", files, ppp.Errors);
                loadStatus &= ImportElements(docs, "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/STRUCTS", "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/STRUCTS/STRUCT", files, ppp.Errors);
                loadStatus &= ImportElements(docs, "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/VARS", "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/VARS/VAR", files, ppp.Errors);
                loadStatus &= ImportElements(docs, "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/FUNCTIONS", "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/FUNCTIONS/FUNCTION", files, ppp.Errors);
                loadStatus &= ImportElements(docs, "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/FUNCTION_BLOCKS", "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/FUNCTION_BLOCKS/FUNCTION_BLOCK", files, ppp.Errors);
                loadStatus &= ImportElements(docs, "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/PROGRAMS", "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_BODY/PROGRAMS/PROGRAM", files, ppp.Errors);

                // The creation stamp is replaced with the current time; the first document changes
                // in memory even if nothing is saved afterwards.
                XmlElement xile = docs[0].SelectSingleNode("/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_HDR/LIB_INFO/CREATED") as XmlElement;
                if (xile != null) {
                    XmlElement xie = CPD_Objs.DateTimeToXml(docs[0], "CREATED", DateTime.Now);
                    xile.ParentNode.ReplaceChild(xie, xile);
                }

                if (loadStatus) {
                    object flout;
                    // Without an OutputCode entry the first input file is overwritten.
                    if (!kvp.TryGetValue("OutputCode", out flout))
                        flout = files[0];

                    try {
                        docs[0].Save(flout as string);
                    }
                    catch (Exception e) {
                        loadStatus = false;
                        ppp.Errors.ReportError(0, string.Format("Error saving to XML output file: '{0}'", e.Message));
                    }
                }
            }
            return loadStatus;
        }

        /// <summary>
        /// Every CONTENT ITEM of the first file must exist under the same name in each other file
        /// with the same attributes; items present only in the other files are not looked at.
        /// Returns true when no error was reported during the check.
        /// </summary>
        public static bool CheckContentEquality(LocationList Errors, XmlDocument[] doca, string[] files)
        {
            string fxpath = "/" + ConfigManager.ROM.gPelleRaRootConst + "/LIBRARY/LIB_HDR/LIB_INFO/CONTENT/ITEM";

            Errors.PushErrorFlag();
            foreach (XmlNode dcin in doca[0].SelectNodes(fxpath))
            {
                XmlElement dcit = dcin as XmlElement;
                if (dcit != null)
                {
                    string txatr = dcit.GetAttribute("name");
                    for (int i = 1; i < files.Length; i++)
                    {
                        XmlElement singlets = null;
                        foreach (XmlNode dxp in doca[i].SelectNodes(fxpath))
                        {
                            XmlElement dxe = dxp as XmlElement;
                            // string.Compare here is culture-sensitive and case-sensitive, so
                            // names differing only in case do not match.
                            if (dxe != null && 0 == string.Compare(dxe.GetAttribute("name"), txatr)) { singlets = dxe; break; }
                        }
                        if (singlets == null)
                        {
                            Errors.ReportError(0, string.Format("POU named '{0}' not found in library desription in file '{1}'", txatr, files[i]));
                        }
                        else
                            CheckXmlElementEquality(fxpath + "[@name='" + txatr + "']", false, Errors, files, dcit, string.Empty, i, singlets);
                    }
                }
            }

            return !Errors.PopErrorFlag();
        }

        /// <summary>
        /// Collects the hexadecimal code attribute of every CAPABILITY in every file and reports
        /// each pair of equal codes, including two in the same file.
        /// </summary>
        private static bool CheckDifferentCapabilities(string xPath, XmlDocument[] doca, string[] files, LocationList Errors)
        {
            Errors.PushErrorFlag();
            List<KeyValuePair<string, int>> x = new List<KeyValuePair<string, int>>();
            for (int d = 0; d < doca.Length; d++)
            {
                XmlDocument doc = doca[d];
                foreach (XmlNode i in doc.SelectNodes(xPath))
                {
                    int ix = 0;
                    XmlElement ix1 = i as XmlElement;
                    if (ix1 != null)
                    {
                        XmlAttribute ixa = ix1.GetAttributeNode("code");
                        if (ixa != null)
                        {
                            // "1A" gives 26. A missing attribute counts as 0, so two capabilities
                            // without a code collide; a malformed value throws FormatException,
                            // which nothing here catches.
                            ix = Convert.ToInt32(ixa.Value, 16);
                        }
                    }
                    x.Add(new KeyValuePair<string, int>(files[d], ix));
                }
            }
            // Every pair is compared once, so n capabilities take n(n-1)/2 comparisons.
            for (int q = 0; q < x.Count; q++)
            {
                var k = x[q];
                int kx = k.Value;

                for (int q1 = q + 1; q1 < x.Count; q1++)
                {
                    var k1 = x[q1];
                    if (k1.Value == kx)
                    {
                        Errors.ReportError(0, string.Format("Files '{0}' and '{1}' provides the same capability code {2}", x[q].Key, x[q1].Key, kx));
                    }
                }
            }
            return !Errors.PopErrorFlag();
        }

        /// <summary>
        /// Appends deep copies of the dstXPath elements of every other document, file by file, to
        /// the srcXPath container of the first document. If the first document lacks the container,
        /// that is an error only when another file has elements to contribute; otherwise the
        /// section is skipped.
        /// </summary>
        private static bool ImportElements(XmlDocument[] doca, string srcXPath, string dstXPath, string[] files, LocationList Errors)
        {
            XmlElement xel = doca[0].SelectSingleNode(srcXPath) as XmlElement;
            if (xel == null) {
                for (int i = 1; i < doca.Length; i++) {
                    XmlElement xel1 = doca[i].SelectSingleNode(dstXPath) as XmlElement;
                    if(xel1 != null) {
                        string[] vstr = srcXPath.Split(new char[]{'/'}, StringSplitOptions.RemoveEmptyEntries);
                        // The message names the container by the last segment of srcXPath, such as
                        // ARRAYS.
                        return Errors.ReportError(0, string.Format("The '{1}' element not found in file '{0}'", files[0], vstr[vstr.Length - 1]));
                    }
                }
                return true;
            }

            for (int i = 1; i < doca.Length; i++)
            {
                foreach (XmlElement cel in doca[i].SelectNodes(dstXPath))
                {
                    if (cel == null)
                    {
                        string[] vstr = srcXPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                        return Errors.ReportError(0, string.Format("The '{1}' element not found in file '{0}'", files[i], vstr[vstr.Length - 1]));
                    }

                    // ImportNode copies the element into the context of docs[0] so it can be
                    // appended there.
                    XmlNode c1 = doca[0].ImportNode(cel, true);
                    xel.AppendChild(c1);
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the element at xpath in each later file with the one in the first file,
        /// attributes always and text content when checkInnerText is set. A file lacking the
        /// element ends the check at once with an error, without looking at the files after it.
        /// </summary>
        public static bool CheckElementEquality(string xpath, bool checkInnerText, LocationList Errors, XmlDocument[] docs, string[] files)
        {
            XmlElement dcit = docs[0].SelectSingleNode(xpath) as XmlElement;
            if (dcit == null) {
                return Errors.ReportError(0, string.Format("XPath element '{0}' does not exists in '{1}'", xpath, files[0]));
            }
            string dctxt = null;
            if (checkInnerText) {
                dctxt = CPD_Objs.ExtractTextContentEx(dcit);
            }
            Errors.PushErrorFlag();
            for (int i = 1; i < docs.Length; i++) {
                XmlElement soit = docs[i].SelectSingleNode(xpath) as XmlElement;
                if (soit == null) {
                    return Errors.ReportError(0, string.Format("XPath element '{0}' does not exists in '{1}'", xpath, files[i]));
                }
                CheckXmlElementEquality(xpath, checkInnerText, Errors, files, dcit, dctxt, i, soit);
            }
            return !Errors.PopErrorFlag();
        }

        /// <summary>
        /// Reports every attribute of xsrc missing or different in xdst, every extra attribute of
        /// xdst, and, when checkInnerText is set, a differing text content. It returns nothing, so
        /// callers learn the outcome from the error flag they pushed. Values are compared with
        /// culture-sensitive, case-sensitive string.Compare.
        /// </summary>
        private static void CheckXmlElementEquality(string xpath, bool checkInnerText, LocationList Errors, string[] files, XmlElement xsrc, string innerText, int i, XmlElement xdst)
        {
            foreach (XmlAttribute xa in xsrc.Attributes)
            {
                XmlAttribute xa2 = xdst.GetAttributeNode(xa.Name);
                if (xa2 == null)
                {
                    Errors.ReportError(0, string.Format("On XPath element '{0}' has not attibute '{2}' in file '{1}'", xpath, files[i], xa.Name));
                }
                else if (string.Compare(xa.Value, xa2.Value) != 0)
                {
                    Errors.ReportError(0, string.Format("On XPath element '{0}' attibutes '{2}' in file '{1}' have different values '{3}' vs '{4}' ", xpath, files[i], xa.Name, xa.Value, xa2.Value));
                }
            }
            foreach (XmlAttribute xa in xdst.Attributes)
            {
                XmlAttribute xa2 = xsrc.GetAttributeNode(xa.Name);
                if (xa2 == null)
                {
                    Errors.ReportError(0, string.Format("On XPath element '{0}' has additional attibute '{2}' in file '{1}'", xpath, files[i], xa.Name));
                }
            }
            if (checkInnerText)
            {
                string ix = CPD_Objs.ExtractTextContentEx(xdst);
                if (string.Compare(innerText, ix) != 0)
                {
                    Errors.ReportError(0, string.Format("On XPath element '{0}' has different text value in file '{1}'", xpath, files[i]));
                }
            }
        }
    }
}
