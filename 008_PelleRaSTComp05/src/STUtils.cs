using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace PelleRa.STComp05
{
    /// <summary>
    /// Helpers shared by the tokenizer, parser, generator and editors: hex formatting, literal
    /// parsing, names of categories and token kinds.
    /// </summary>
    public static class STUtils
    {
        private static System.Globalization.NumberFormatInfo fnfiSTUniv;
        private static int fUniqIdCounter;

        public static string STTypeCatToString(STTypeCat t)
        {
            switch (t)
            {
                case STTypeCat.tcVariable: return Messages.Utils_H020;
                case STTypeCat.tcUserFunction: return Messages.Utils_H025;
                case STTypeCat.tcBuildInType: return Messages.Utils_H021;
                case STTypeCat.tcArrayType: return Messages.Utils_H022;
                case STTypeCat.tcStructType: return Messages.Utils_H023;
                case STTypeCat.tcEnumType: return Messages.Utils_H024;
                case STTypeCat.tcAliasType: return Messages.Utils_H026;
                case STTypeCat.tcStringType: return Messages.Utils_H027;
                case STTypeCat.tcProgram: return Messages.Utils_H028;
                case STTypeCat.tcFunctionBlock: return Messages.Utils_H030;
                case STTypeCat.tcBuildInFunction: return Messages.Utils_H029;
                case STTypeCat.tcSysProc: return Messages.Utils_H031;
                case STTypeCat.tcTask: return Messages.Utils_H032;
                case STTypeCat.tcPackage: return Messages.Utils_H033;
                case STTypeCat.tcNamespace: return Messages.Utils_H034;
                case STTypeCat.tcInlineFunction: return Messages.Utils_H035;
                default: return Messages.Utils_H036;
            }
        }

        public static string STTokenTypeToString(STTokenType t)
        {
            switch (t)
            {
                case STTokenType.ttIdentifier: return Messages.Utils_H001;
                case STTokenType.ttImmConstant: return Messages.Utils_H002;
                case STTokenType.ttKeyword: return Messages.Utils_H003;
                case STTokenType.ttInvalid: return Messages.Utils_H004;
                case STTokenType.ttOperator: return Messages.Utils_H005;
                case STTokenType.ttDelimiter: return Messages.Utils_H006;
                case STTokenType.ttComment: return Messages.Utils_H007;
                case STTokenType.ttDirective: return Messages.Utils_H009;
                case STTokenType.ttWhiteSpace: return Messages.Utils_H010;
                case STTokenType.ttVarLocDesc: return Messages.Utils_H011;
                case STTokenType.ttILLabel: return Messages.Utils_H012;
                case STTokenType.ttVCBlock: return Messages.Utils_H013;
                default: return Messages.Utils_H008;
            }
        }

        /// <summary>
        /// Category names written into library and debug files (the DCP reader knows "array" and
        /// "struct type", the library loader "library" and "namespace"), in STTypeCat order.
        /// </summary>
        private static readonly string[] facTypeCatNames = { "variable", "function", "build-in type", "array", "struct type",
            "enum type", "alias type", "string type", "function block", "program", "build-in function", "system procedure",
            "task", "library", "namespace", "inline function" };

        public static string acTypeCatToString(STTypeCat t)
        {
            return (int)t >= 0 && (int)t < facTypeCatNames.Length ? facTypeCatNames[(int)t] : "unknown";
        }

        /// <summary>
        /// Pointer width code from a VM descriptor (4 or 8 hex digits) as text, e.g. 4 gives "16 bit".
        /// </summary>
        public static string PtrCompilerModeToString(int ptrWith)
        {
            return string.Format("{0} bit", ptrWith * 4);
        }

        /// <summary>
        /// Built once and shared, so any caller that changes the returned instance changes it for
        /// all callers. Digits are grouped with '_' and seven decimals are shown.
        /// </summary>
        public static System.Globalization.NumberFormatInfo getSTDecimalFormatter()
        {
            if (fnfiSTUniv == null)
            {
                fnfiSTUniv = new System.Globalization.NumberFormatInfo();
                fnfiSTUniv.NumberGroupSeparator = "_";
                fnfiSTUniv.NumberDecimalDigits = 7;
            }
            return fnfiSTUniv;
        }

        // this function checks if token is present in array, also may do this in case-insensitive way
        public static bool IsInStringArray(string tok, string[] tab, StringComparison method)
        {
            return GetIndexOfStringArray(tok, tab, method) >= 0;
        }

        public static int GetIndexOfStringArray(string tok, string[] tab, StringComparison method)
        {
            for (int idx = 0; idx < tab.Length; idx++)
                if (tab[idx].Equals(tok, method))
                    return idx;
            return -1;
        }

        public static bool IsInTTArray(STTokenType[] tokArr, STTokenType scantok)
        {
            return Array.IndexOf(tokArr, scantok) >= 0;
        }

        public static char HexChar(int i)
        {
            // Any value outside 0..15 yields a space instead of a digit.
            if (i >= 0 && i <= 15)
                return "0123456789ABCDEF"[i];
            else
                return ' ';
        }

        public static bool IsHexChar(char c)
        {
            return Uri.IsHexDigit(c);
        }

        /// <summary>
        /// Two hex digits as one char, e.g. ('4', '1') gives 'A'; a non-hex digit counts as 0.
        /// </summary>
        public static char DCharToChar(char hi, char lo)
        {
            return (char)((HexVal(hi) << 4) | HexVal(lo));
        }

        private static int HexVal(char c)
        {
            return Uri.IsHexDigit(c) ? Uri.FromHex(c) : 0;
        }

        /// <summary>
        /// Printable chars are quoted, others are given by their code, e.g. 'x' or #13.
        /// </summary>
        public static string NameAsciiChar(char c)
        {
            return c < ' ' ? string.Format("#{0}", (int)c) : string.Format("'{0}'", c);
        }

        /// <summary>
        /// Pads on the left to size digits, e.g. (255, 4) gives "00FF". The result is never
        /// truncated, and a negative value gives eight digits of its two's complement.
        /// </summary>
        public static string IntToHex(int val, int size)
        {
            return string.Format("{0:X}", val).PadLeft(size, '0');
        }

        /// <summary>
        /// In little-endian mode each byte becomes two hex digits, lowest byte first, so 0x1234
        /// gives "3412". A zero value emits nothing and is then filled to size with '0' characters.
        /// </summary>
        public static string IntToHexEx(int val, int size, bool LEorder)
        {
            return LEorder ? LIntToHexEx((uint)val, size, true) : IntToHex(val, size);
        }

        public static string LIntToHexEx(long val, int size, bool LEorder)
        {
            if (!LEorder)
                return string.Format("{0:X}", val).PadLeft(size, '0');
            StringBuilder sb = new StringBuilder();
            // The unsigned shift lets negative values reach zero.
            for (ulong v = (ulong)val; v != 0; v >>= 8)
                sb.AppendFormat("{0:X02}", v & 0xFF);
            while (sb.Length < size) sb.Append('0');
            return sb.ToString();
        }

        /// <summary>
        /// Type descriptor / CRC value as 16 hex digits.
        /// </summary>
        public static string PrintCRCHex(long val)
        {
            return string.Format("{0:X16}", val);
        }

        /// <summary>
        /// True when the hex image (two digits a byte) repeats one byte; Pattern gets that byte
        /// and Count the number of bytes.
        /// </summary>
        public static bool SingleByteRep(string HexImage, out string Pattern, out int Count)
        {
            Count = HexImage.Length / 2;
            Pattern = Count > 0 ? HexImage.Substring(0, 2) : string.Empty;
            for (int i = 2; i + 1 < HexImage.Length; i += 2)
                if (string.Compare(HexImage, i, Pattern, 0, 2, StringComparison.OrdinalIgnoreCase) != 0)
                    return false;
            return Count > 0;
        }

        /// <summary>
        /// A VM code of a built-in function matches when every char is equal; '*' (the argument
        /// count placeholder) matches any digit.
        /// </summary>
        public static bool CompareVMCode(string Code, string ReqCode)
        {
            if (Code == null || ReqCode == null || Code.Length != ReqCode.Length) return false;
            for (int i = 0; i < Code.Length; i++)
                if (Code[i] != '*' && char.ToUpperInvariant(Code[i]) != char.ToUpperInvariant(ReqCode[i]))
                    return false;
            return true;
        }

        public static int AdjustAlignTo8(int Size)
        {
            return (Size + 7) & ~7;
        }

        /// <summary>
        /// True when the value lies outside Min..Max.
        /// </summary>
        public static bool CheckOverflowInRange(long Value, long Min, long Max)
        {
            return Value < Min || Value > Max;
        }

        public static bool CheckOverflowInRange(ulong Value, ulong Min, ulong Max)
        {
            return Value < Min || Value > Max;
        }

        public static bool IsIntType(CategoryType ct)
        {
            return ct == CategoryType.ctINTType || ct == CategoryType.ctUINTType;
        }

        public static bool IsNumType(CategoryType ct)
        {
            return IsIntType(ct) || ct == CategoryType.ctREALType;
        }

        public static string RemoveUnderscore(string s)
        {
            return s.Replace("_", string.Empty);
        }

        /// <summary>
        /// Decimal, 0x.. or $.. hexadecimal, or an IEC based literal such as 16#FF or 2#1010.
        /// </summary>
        public static bool ParseUserInteger(string Number, out int Value)
        {
            bool wasDefault;
            Value = CPD_Objs.ParseInteger(Number, 0, out wasDefault);
            return !wasDefault || STParser.ParseIntST(Number, out Value);
        }

        /// <summary>
        /// Like ParseUserInteger, but text that is not a number throws FormatException.
        /// </summary>
        public static int TryParseInteger(string Number)
        {
            int Value;
            if (!ParseUserInteger(Number, out Value))
                throw new FormatException(Number);
            return Value;
        }

        /// <summary>
        /// TIME literal (T#1d2h3m4s5ms, TIME#-1.5s) in milliseconds.
        /// </summary>
        public static bool TryParseTime(string Value, LocationList Errors, int Line, out long Ms)
        {
            string s = RemoveUnderscore(Value.Substring(Value.IndexOf('#') + 1)).ToUpperInvariant();
            bool neg = s.StartsWith("-");
            if (neg || s.StartsWith("+")) s = s.Substring(1);
            Match m = Regex.Match(s, @"^(?:([\d.]+)D)?(?:([\d.]+)H)?(?:([\d.]+)M(?!S))?(?:([\d.]+)S)?(?:([\d.]+)MS)?$");
            double t = 0, p;
            double[] unit = { 86400000, 3600000, 60000, 1000, 1 };
            Ms = 0;
            if (s.Length == 0 || !m.Success)
                return Errors.ReportError(Line, string.Format(Messages.Parser_E1AC, Value));
            for (int i = 0; i < unit.Length; i++)
                if (m.Groups[i + 1].Success)
                {
                    if (!double.TryParse(m.Groups[i + 1].Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out p))
                        return Errors.ReportError(Line, string.Format(Messages.Parser_E1AC, Value));
                    t += p * unit[i];
                }
            Ms = (long)Math.Round(neg ? -t : t);
            return true;
        }

        /// <summary>
        /// DATE literal (D#2024-01-31) packed as year (high word), month, day - the layout the
        /// DCP reader decodes.
        /// </summary>
        public static bool TryParseDate(string Value, LocationList Errors, int Line, out int Date)
        {
            DateTime d;
            Date = 0;
            if (!ParseDateTimeLiteral(Value, new string[] { "yyyy-M-d" }, out d))
                return Errors.ReportError(Line, string.Format(Messages.Parser_E1AD, Value));
            Date = (d.Year << 16) | (d.Month << 8) | d.Day;
            return true;
        }

        /// <summary>
        /// TIME_OF_DAY literal (TOD#12:30:15.25) packed as hour, minute, second, hundredths.
        /// </summary>
        public static bool TryParseTime_Of_Day(string Value, LocationList Errors, int Line, out int Tod)
        {
            DateTime d;
            Tod = 0;
            if (!ParseDateTimeLiteral(Value, new string[] { "H:m:s.FFF", "H:m:s", "H:m" }, out d))
                return Errors.ReportError(Line, string.Format(Messages.Parser_E1AE, Value));
            Tod = (d.Hour << 24) | (d.Minute << 16) | (d.Second << 8) | (d.Millisecond / 10);
            return true;
        }

        /// <summary>
        /// DATE_AND_TIME literal (DT#2024-01-31-12:30:15.25) packed as the DATE word above the
        /// TIME_OF_DAY word.
        /// </summary>
        public static bool TryParseDate_And_Time(string Value, LocationList Errors, int Line, out long Dt)
        {
            DateTime d;
            Dt = 0;
            if (!ParseDateTimeLiteral(Value, new string[] { "yyyy-M-d-H:m:s.FFF", "yyyy-M-d-H:m:s", "yyyy-M-d-H:m" }, out d))
                return Errors.ReportError(Line, string.Format(Messages.Parser_E1AF, Value));
            Dt = ((long)((d.Year << 16) | (d.Month << 8) | d.Day) << 32) | (uint)((d.Hour << 24) | (d.Minute << 16) | (d.Second << 8) | (d.Millisecond / 10));
            return true;
        }

        private static bool ParseDateTimeLiteral(string Value, string[] Formats, out DateTime d)
        {
            return DateTime.TryParseExact(RemoveUnderscore(Value.Substring(Value.IndexOf('#') + 1)), Formats,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        /// <summary>
        /// Seven fields split by '-', ':' and '.', as ParseLibraryDirective reads a library's timestamp.
        /// </summary>
        public static string DateTimeToString(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd-HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Version stamp with one byte a part, e.g. 0x00041116 gives "0.4.17.22".
        /// </summary>
        public static string IntValToVerStrig(int Ver)
        {
            return string.Format("{0}.{1}.{2}.{3}", (Ver >> 24) & 0xFF, (Ver >> 16) & 0xFF, (Ver >> 8) & 0xFF, Ver & 0xFF);
        }

        /// <summary>
        /// Drops the last dotted segment, e.g. "a.b.c" gives "a.b". A name without a dot comes back
        /// unchanged, since Split always yields at least one element.
        /// </summary>
        public static string GetPrefixForName(string ItemName)
        {
            string[] tml = ItemName.Split('.');
            string dsfilename = "";
            if (tml.Length > 0)
            {
                dsfilename = tml[0];
                for (int i = 1; i < tml.Length - 1; i++)
                    dsfilename = dsfilename + "." + tml[i];
            }
            return dsfilename;
        }

        /// <summary>
        /// Without a prefix the next counter value, e.g. "$7"; with one the prefix followed by it.
        /// </summary>
        public static string GetUniqId()
        {
            return string.Format("${0}", System.Threading.Interlocked.Increment(ref fUniqIdCounter));
        }

        public static string GetUniqId(string Prefix)
        {
            return Prefix + GetUniqId();
        }

        /// <summary>
        /// Name part of a hidden variable made for an operator, e.g. "[]" gives "$IDX".
        /// </summary>
        public static string NameVarOp(string Oper)
        {
            return Oper.Equals("[]") ? "$IDX" : "$" + OpToFun(new BasicToken(Oper, STTokenType.ttOperator, 0), 2);
        }

        /// <summary>
        /// Name of the standard function that implements an operator node with the given number of
        /// arguments (an IL mnemonic names it itself, a call node is its identifier), or null when the
        /// token is no such operator.
        /// </summary>
        public static string OpToFun(BasicToken Oper, int ArgCount)
        {
            if (Oper.Typ == STTokenType.ttIdentifier) return Oper.Tekst;
            if (Oper.Typ != STTokenType.ttOperator && Oper.Typ != STTokenType.ttKeyword) return null;
            switch (Oper.Tekst.ToUpper())
            {
                case "+": return ArgCount == 1 ? null : "ADD";
                case "-": return ArgCount == 1 ? "NEG" : "SUB";
                case "*": return "MUL";
                case "/": return "DIV";
                case "**": return "EXPT";
                case "MOD": return "MOD";
                case "&": case "AND": return "AND";
                case "OR": return "OR";
                case "XOR": return "XOR";
                case "NOT": return "NOT";
                case "=": return "EQ";
                case "<>": return "NE";
                case "<": return "LT";
                case "<=": return "LE";
                case ">": return "GT";
                case ">=": return "GE";
                default: return Oper.Typ == STTokenType.ttKeyword ? Oper.Tekst.ToUpper() : null;
            }
        }

        /// <summary>
        /// Normalised operator text ("AND" is "&amp;"); HasError tells that the operator cannot be
        /// used with one operand.
        /// </summary>
        public static string GetValidOper(string Oper, out bool HasError)
        {
            string op = Oper.ToUpper();
            if (op.Equals("AND")) op = "&";
            HasError = op.Equals("&") || op.Equals("OR") || op.Equals("XOR");
            return op;
        }

        public static STIdentifier LocateMemberName(List<STIdentifier> Members, string Name)
        {
            return Members.Find(m => m.Nazwa.Equals(Name, StringComparison.OrdinalIgnoreCase));
        }

        public static string TypeListToCommaString(IEnumerable<STIdentifier> Types)
        {
            List<string> names = new List<string>();
            foreach (STIdentifier t in Types)
                names.Add(t.PNazwa);
            return string.Join(", ", names.ToArray());
        }

        public static int CalcMaxLen(IEnumerable<string> Lines)
        {
            int max = 0;
            foreach (string s in Lines)
                if (s != null && s.Length > max) max = s.Length;
            return max;
        }

        /// <summary>
        /// Reads the &lt;group id="" mask=""/&gt; children of a descriptor entry into Ident.Group;
        /// false when one of them is not numeric.
        /// </summary>
        public static bool GetGroupInfo(XmlElement Elem, STIdentifier Ident)
        {
            foreach (XmlElement g in Elem.SelectNodes("group"))
            {
                GroupMembership gm = new GroupMembership();
                if (!int.TryParse(g.GetAttribute("id"), out gm.GroupID) ||
                    (g.HasAttribute("mask") && !int.TryParse(g.GetAttribute("mask"), out gm.MaskID)))
                    return false;
                if (Ident.Group == null) Ident.Group = new List<GroupMembership>();
                Ident.Group.Add(gm);
            }
            return true;
        }

        public static bool IsValidIdentificatorName(string Name, bool AllowQualified = false, bool AllowKeyword = false)
        {
            return IsValidIdentificatorNameEx(Name, AllowQualified, AllowKeyword, false);
        }

        /// <summary>
        /// Letters, digits and '_', not starting with a digit and not a keyword; dotted names and
        /// the compiler's own '$' and '?' only when allowed.
        /// </summary>
        public static bool IsValidIdentificatorNameEx(string Name, bool AllowQualified, bool AllowKeyword, bool AllowSysChars)
        {
            if (string.IsNullOrEmpty(Name)) return false;
            foreach (string part in AllowQualified ? Name.Split('.') : new string[] { Name })
            {
                if (part.Length == 0 || char.IsDigit(part[0]) || (!AllowKeyword && STCharConsts.IsKeyWord(part)))
                    return false;
                foreach (char c in part)
                    if (!STCharConsts.IsLetter(c) && !(AllowSysChars && (c == '$' || c == '?')))
                        return false;
            }
            return true;
        }

        /// <summary>
        /// Splits POU text after its last END_VAR: declarations and statements. The line break that
        /// joins the two parts when they are stored is dropped. False when there is no END_VAR.
        /// </summary>
        public static bool SplitTokensToDeclImpl(TokenList AllTokens, int TokenizerOptions, out TokenList Decl, out TokenList Impl)
        {
            int i = AllTokens.Lista.FindLastIndex(t => t.Typ == STTokenType.ttKeyword && t.Tekst.Equals("END_VAR", StringComparison.OrdinalIgnoreCase));
            Decl = Impl = null;
            if (i < 0) return false;
            Decl = AllTokens.CloneSubTokens(0, i);
            Impl = AllTokens.CloneSubTokens(i + 1, AllTokens.Lista.Count - 1);
            if (Impl.Lista.Count > 0 && Impl.Lista[0].Typ == STTokenType.ttWhiteSpace && Impl.Lista[0].Tekst.StartsWith("\r\n"))
                Impl.Lista[0].Tekst = Impl.Lista[0].Tekst.Substring(2);
            return true;
        }

        /// <summary>
        /// HTML page of the source with keywords bold, comments and directives green and constants
        /// blue; lines are numbered unless BlockNumLines is set.
        /// </summary>
        public static void ProduceHTMLStream(TokenList Tokens, bool BlockNumLines, out StringBuilder Html)
        {
            StringBuilder sb = new StringBuilder();
            foreach (BasicToken t in Tokens.Lista)
            {
                string s = System.Net.WebUtility.HtmlEncode(t.Tekst);
                switch (t.Typ)
                {
                    case STTokenType.ttKeyword: sb.AppendFormat("<b>{0}</b>", s); break;
                    case STTokenType.ttComment:
                    case STTokenType.ttDirective: sb.AppendFormat("<font color=\"green\">{0}</font>", s); break;
                    case STTokenType.ttImmConstant: sb.AppendFormat("<font color=\"blue\">{0}</font>", s); break;
                    default: sb.Append(s); break;
                }
            }
            string[] lines = sb.ToString().Replace("\r\n", "\n").Split('\n');
            Html = new StringBuilder("<html><body><pre>");
            for (int i = 0; i < lines.Length; i++)
            {
                if (!BlockNumLines) Html.AppendFormat("{0,5}  ", i + 1);
                Html.AppendLine(lines[i]);
            }
            Html.Append("</pre></body></html>");
        }
    }
}
