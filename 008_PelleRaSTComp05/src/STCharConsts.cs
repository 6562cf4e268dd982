using System;

namespace PelleRa.STComp05
{
    /// <summary>
    /// Character classes, operator and keyword tables of Structured Text and the type detection
    /// of words and numbers for the tokenizer.
    /// </summary>
    public static class STCharConsts
    {
        /// <summary>
        /// Kept in step with the size, range and descriptor arrays of
        /// STParser.RegisterElementaryTypes.
        /// </summary>
        public static string[] STIntegerTypes = { "SINT", "INT", "DINT", "LINT", "BYTE", "WORD", "DWORD", "LWORD" };
        public static string[] STRealTypes = { "REAL", "LREAL" };
        public static string[] STBuildKnownTypes =
        {
            "BOOL", "SINT", "INT", "DINT", "LINT", "BYTE", "WORD", "DWORD", "LWORD", "REAL", "LREAL",
            "STRING", "WSTRING", "TIME", "DATE", "TIME_OF_DAY", "DATE_AND_TIME"
        };
        public static string[] STKeyWords =
        {
            "PROGRAM", "END_PROGRAM", "FUNCTION", "END_FUNCTION", "FUNCTION_BLOCK", "END_FUNCTION_BLOCK",
            "VAR", "VAR_INPUT", "VAR_OUTPUT", "VAR_IN_OUT", "VAR_EXTERNAL", "VAR_GLOBAL", "VAR_TEMP", "END_VAR",
            "CONSTANT", "RETAIN", "AT", "R_EDGE", "F_EDGE", "TYPE", "END_TYPE", "STRUCT", "END_STRUCT", "ARRAY", "OF",
            "IF", "THEN", "ELSIF", "ELSE", "END_IF", "CASE", "END_CASE", "FOR", "TO", "BY", "DO", "END_FOR",
            "WHILE", "END_WHILE", "REPEAT", "UNTIL", "END_REPEAT", "EXIT", "RETURN",
            "AND", "OR", "XOR", "NOT", "MOD", "TRUE", "FALSE",
            "BOOL", "SINT", "INT", "DINT", "LINT", "BYTE", "WORD", "DWORD", "LWORD", "REAL", "LREAL",
            "STRING", "WSTRING", "TIME", "DATE", "TIME_OF_DAY", "DATE_AND_TIME"
        };
        public static string[] KeywordsAsOperators = { "AND", "OR", "XOR", "NOT", "MOD" };
        public static string[] ExprTreeSpecialProcessingOperators = { "[]", "@", "." };
        private static string[] fOperators = { "+", "-", "*", "/", "**", "=", "<>", "<", "<=", ">", ">=", "&", "@", ":", ":=", "=>" };

        public static bool IsSpaceChar(char c)
        {
            return char.IsWhiteSpace(c) || c == '\0';
        }

        /// <summary>
        /// Chars of a word: letters, digits and '_'.
        /// </summary>
        public static bool IsLetter(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        public static bool IsNumber(char c)
        {
            return (c >= '0' && c <= '9') || c == '_';
        }

        public static bool IsOpChar(char c)
        {
            return "+-*/=<>&@:".IndexOf(c) >= 0;
        }

        public static bool IsOperator(string s)
        {
            return STUtils.IsInStringArray(s, fOperators, StringComparison.Ordinal);
        }

        public static bool IsKeyWord(string s)
        {
            return STUtils.IsInStringArray(s, STKeyWords, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsBasicBuildType(string s)
        {
            return STUtils.IsInStringArray(s, STBuildKnownTypes, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Chars that belong to a word under the editor cursor; '.' joins qualified names.
        /// </summary>
        public static bool ReadAheadChars(char c)
        {
            return IsLetter(c) || c == '.';
        }

        /// <summary>
        /// End of the value of a typed literal (T#1s, D#2024-01-01, TOD#12:00): white space,
        /// a delimiter or an operator other than '-' and ':'.
        /// </summary>
        public static bool IsEndConstChar(char c)
        {
            return IsSpaceChar(c) || ";,()[]{}+*/=<>&".IndexOf(c) >= 0;
        }

        /// <summary>
        /// End of a %-location descriptor (%IX0.1, %MW10).
        /// </summary>
        public static bool IsEndVarLocDesc(char c)
        {
            return IsSpaceChar(c) || ";:,()[]=".IndexOf(c) >= 0;
        }

        /// <summary>
        /// Step over one char of a quoted value: 0 at the closing quote, 2 over an escape ($x) or
        /// a doubled quote, otherwise 1.
        /// </summary>
        public static int IsEndStringChar(char c, char next, char quote)
        {
            if (c == '$' || (c == quote && next == quote)) return 2;
            return c == quote ? 0 : 1;
        }

        public static bool IsValidVMASMHex(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            foreach (char c in s)
                if (!Uri.IsHexDigit(c)) return false;
            return true;
        }

        public static void DetermineType(ref BasicToken bt, BasicToken Prev)
        {
            DetermineType(ref bt, Prev, 0);
        }

        /// <summary>
        /// Numbers become INT (DINT with toUseDINTAsDefaultINT) or REAL constants, words keywords
        /// or identifiers; anything else is ttInvalid.
        /// </summary>
        public static void DetermineType(ref BasicToken bt, BasicToken Prev, int TokenizerFlags)
        {
            string s = bt.Tekst;
            long l;
            double d;
            if (s.Length > 0 && (char.IsDigit(s[0]) || (s.Length > 1 && (s[0] == '-' || s[0] == '+') && char.IsDigit(s[1]))))
            {
                s = STUtils.RemoveUnderscore(s);
                bt.Typ = STTokenType.ttImmConstant;
                if (long.TryParse(s, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out l))
                    bt.BuildInTypeName = (TokenizerFlags & STTokenizer.toUseDINTAsDefaultINT) != 0 ? "DINT" : "INT";
                else if (double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                    bt.BuildInTypeName = "REAL";
                else
                    bt.Typ = STTokenType.ttInvalid;
            }
            else if (IsKeyWord(s))
                bt.Typ = STTokenType.ttKeyword;
            else if (s.Length > 0 && (char.IsLetter(s[0]) || s[0] == '_'))
                bt.Typ = STTokenType.ttIdentifier;
            else
                bt.Typ = STTokenType.ttInvalid;
        }
    }
}
