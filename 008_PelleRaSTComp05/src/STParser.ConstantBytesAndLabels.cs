/*
 * Turns a typed constant into the hex text of its memory image, builds text labels for code and
 * task sections, splits a call's argument tokens into one token list per argument, and removes
 * programs and types the project does not use. CreateMemoryBytesForConstant switches on the base
 * type's name, parses the value, reports range hints, and lays out the bytes according to the
 * target language in convert. FINT, SEMA and pointer constants are rewritten as DINT, BYTE, WORD
 * or DWORD and sent back through the same switch. REAL and LREAL values get their IEEE bit
 * patterns from RewriteD_tF_aInt and RewriteD_tD_aLInt. Failures go to arg.Errors, and the methods
 * return the result of that report.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
//using PelleRa.STComp05.Helpers;
//using PelleRa.STComp05.Helpers.DebugHelpers;
//using PelleRa.UtilityClasses;

namespace PelleRa.STComp05
{
    /// <summary>
    /// entry class of this component
    /// </summary>
    public partial class STParser
    {
        /// <summary>
        /// Create a Bytes properties for constant declaration or iInitialization field
        /// </summary>
        /// <param name="Ident"></param>
        /// <param name="Wynik"></param>
        /// <returns></returns>
        public static bool CreateMemoryBytesForConstant(KeyValPair Ident,out string Wynik,int convert, ParserArguments arg, int ExprLine)
        {
            // Wynik starts empty so that every error return below leaves the out value defined;
            // most type cases then set a zero-filled default of their width before parsing.
            Wynik = "";

            // The switch keys on the name of the base type that GetBasicType returns, not on
            // Ident.TypeVal itself; a null result means the declared type cannot be resolved to a
            // basic type.
            STAbstractType basetype = arg.GlobalRoot.GetBasicType(Ident.TypeVal);
            if (basetype == null)
                return arg.Errors.ReportError(ExprLine, Messages.Parser_E1A1);

            if (string.IsNullOrEmpty(Ident.Value))
                return arg.Errors.ReportError(ExprLine, Messages.Parser_E1A2);

            // catType only decides which range hint is checked, unsigned (ctUINTType) or signed
            // (ctINTType); it never changes the bytes that are emitted.
            CategoryType catType = arg.GlobalRoot.GetCategoryType(basetype);
            switch (basetype.Nazwa.ToUpper())
            {
                case "BOOL":
                    // TRUE and FALSE are matched without regard to case, so "true" gives "01" and
                    // "False" gives "00".
                    if (Ident.Value.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                        Wynik = "01";
                    else if (Ident.Value.Equals("FALSE", StringComparison.CurrentCultureIgnoreCase))
                        Wynik = "00";
                    else 
                    {
                        Wynik = "00";

                        int i;
                        // Any other text must parse as an integer: 0 gives "00", and any non-zero
                        // value such as 5 or -1 gives "01".
                        if (!ParseInt(Ident.Value, out i, arg.GlobalRoot))
                            return arg.Errors.ReportError(ExprLine, String.Format(Messages.Parser_E1A3, Ident.Value));

                        if (i != 0)
                            Wynik = "01";
                    }
                    break;
                case "BYTE":
                case "SINT":
                    Wynik = "00";
                    int ii;
                    // Either an integer or a single ASCII character literal is accepted; the
                    // character path produces the character's code in ii.
                    if (!(ParseInt(Ident.Value, out ii, arg.GlobalRoot) || ParseSingleASCIIChar(Ident.Value, out ii, arg.GlobalRoot)))
                        return arg.Errors.ReportError(ExprLine,string.Format(Messages.Parser_E1A4, Ident.Value));
                    if(catType == CategoryType.ctUINTType && STUtils.CheckOverflowInRange(ii,0,0xFF))
                        arg.Errors.ReportHint(ExprLine, String.Format(Messages.Parser_H007,Ident.Value,Ident.TypeVal.PNazwa));
                    if(catType == CategoryType.ctINTType && STUtils.CheckOverflowInRange(ii,-128,127))
                        arg.Errors.ReportHint(ExprLine, String.Format(Messages.Parser_H007, Ident.Value, Ident.TypeVal.PNazwa));
                    // Only the low byte is kept, so an out-of-range value wraps after its hint:
                    // SINT -1 gives "FF", and BYTE 300 gives 0x12C & 0xFF = "2C".
                    Wynik = String.Format("{0:X02}", (ii & 0xFF));
                    break;
                case "WORD":
                case "INT":
                    Wynik = "0000";
                    int iii;
                    if (!(ParseInt(Ident.Value, out iii, arg.GlobalRoot) || ParseSingleASCIIChar(Ident.Value, out iii, arg.GlobalRoot)))
                        return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E1A5, Ident.Value));
                    if (catType == CategoryType.ctUINTType && STUtils.CheckOverflowInRange(iii, 0, 0xFFFF))
                        arg.Errors.ReportHint(ExprLine, String.Format(Messages.Parser_H007, Ident.Value, Ident.TypeVal.PNazwa));
                    if (catType == CategoryType.ctINTType && STUtils.CheckOverflowInRange(iii, -32768,32767))
                        arg.Errors.ReportHint(ExprLine, String.Format(Messages.Parser_H007, Ident.Value, Ident.TypeVal.PNazwa));

                    // convert selects the byte order of the emitted text; an unknown language
                    // still yields bytes but also adds a warning that carries the convert value.
                    switch (convert)
                    {
                        case STLanguages.stLangIL_COMPATIBLE:
                            // The format string swaps its argument indices, so the low byte comes
                            // first: 0x1234 gives "3412", and INT -2 (0xFFFE) gives "FEFF".
                            Wynik = String.Format("{1:X02}{0:X02}", (iii & 0xFF00) >> 8, (iii & 0xFF));
                            break;
                        case STLanguages.stLangCoDeSysSpecific:
                            // The CoDeSys layout writes the high byte first, so 0x1234 gives
                            // "1234".
                            Wynik = String.Format("{0:X02}{1:X02}", (iii & 0xFF00) >> 8, (iii & 0xFF));
                            break;
                        default:
                            // The fallback prints all four digits high byte first, which matches
                            // the CoDeSys layout, and warns that the language is unknown.
                            Wynik = String.Format("{0:X04}", (iii & 0xFFFF));
                            arg.Errors.ReportWarning(ExprLine, String.Format(Messages.Parser_W03B, convert));
                            break;
                    }
                    break;
                case "DWORD":
                case "DINT":
                    Wynik = "00000000";
                    int iiii;
                    // Only ParseInt is tried here, so a single-character literal is rejected for
                    // 32-bit types, unlike in the BYTE and WORD cases.
                    if (!ParseInt(Ident.Value, out iiii, arg.GlobalRoot))
                        return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E1A7, Ident.Value));
                    // The unsigned check reinterprets the int's bits as uint before widening, so
                    // DWORD -1 is tested as 0xFFFFFFFF.
                    if (catType == CategoryType.ctUINTType && STUtils.CheckOverflowInRange((ulong)(uint)iiii, 0, 0xFFFFFFFF))
                        arg.Errors.ReportHint(ExprLine, String.Format(Messages.Parser_H007, Ident.Value, Ident.TypeVal.PNazwa));
                    if (catType == CategoryType.ctINTType && STUtils.CheckOverflowInRange((long)iiii, Int32.MinValue,Int32.MaxValue))
                        arg.Errors.ReportHint(ExprLine, String.Format(Messages.Parser_H007, Ident.Value, Ident.TypeVal.PNazwa));
                    switch (convert)
                    {
                        case STLanguages.stLangIL_COMPATIBLE:
                            // The format indices 3,2,1,0 print the four masked values in reverse
                            // argument order, so the (iiii & 0xFF) value is written first.
                            Wynik = String.Format("{3:X02}{2:X02}{1:X02}{0:X02}", (iiii & 0xFF000000) >> 24, (iiii & 0x00FF0000) >> optEnableAlignOfLocalVariables, (iiii & 0xFF00) >> 8, (iiii & 0xFF));
                            break;
                        case STLanguages.stLangCoDeSysSpecific:
                            // The CoDeSys layout hands the whole int to STUtils.IntToHex with a
                            // fixed width of 8 hex digits.
                            Wynik = STUtils.IntToHex(iiii, 8);
                            break;
                        default:
                            Wynik = STUtils.IntToHexEx(iiii, 8, true);
                            arg.Errors.ReportWarning(ExprLine, String.Format(Messages.Parser_W03C, convert));
                            break;
                    }
                    break;
                case "LWORD":
                case "LINT":
                    Wynik = "0000000000000000"; ;
                    long iiiii;
                    // LWORD and LINT are parsed as 64-bit values, so a 32-bit parse does not limit
                    // them.
                    if (!ParseLInt(Ident.Value, out iiiii, arg.GlobalRoot))
                        return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E1A8, Ident.Value));
                    // The unsigned check casts the long to ulong, so LWORD -1 is tested as
                    // UInt64.MaxValue.
                    if (catType == CategoryType.ctUINTType && STUtils.CheckOverflowInRange((ulong)iiiii, 0, UInt64.MaxValue))
                        arg.Errors.ReportHint(ExprLine, String.Format(Messages.Parser_H007, Ident.Value, Ident.TypeVal.PNazwa));
                    if (catType == CategoryType.ctINTType && STUtils.CheckOverflowInRange(iiiii, Int64.MinValue, Int64.MaxValue))
                        arg.Errors.ReportHint(ExprLine, String.Format(Messages.Parser_H007, Ident.Value, Ident.TypeVal.PNazwa));

                    // The IL and fallback layouts pass true as the last LIntToHexEx argument and
                    // CoDeSys passes false; TIME and DATE_AND_TIME below split the flag the same
                    // way.
                    switch (convert)
                    {
                        case STLanguages.stLangIL_COMPATIBLE:
                            Wynik = STUtils.LIntToHexEx(iiiii, optEnableAlignOfLocalVariables, true);
                            break;
                        case STLanguages.stLangCoDeSysSpecific:
                            Wynik = STUtils.LIntToHexEx(iiiii, optEnableAlignOfLocalVariables, false);
                            break;
                        default:
                            Wynik = STUtils.LIntToHexEx(iiiii, optEnableAlignOfLocalVariables, true);
                            arg.Errors.ReportWarning(ExprLine, String.Format(Messages.Parser_W03D, convert));
                            break;
                    }
                    break;
                case "TIME":
                case "T":
                    long timeval;
                    // TryParseTime receives the error list and the line, and on failure this case
                    // returns false without reporting again.
                    if (!STUtils.TryParseTime(Ident.Value, arg.Errors, ExprLine, out timeval))
                        return false;

                    int timevalO32;
                    // The parsed time is a long but is stored in 32 bits: 3,000,000,000 is clamped
                    // to 2147483647 and raises W03F, and anything below Int32.MinValue is clamped
                    // to it.
                    if (timeval > 2147483647L)
                    {
                        timevalO32 = 2147483647;
                        arg.Errors.ReportWarning(ExprLine, string.Format(Messages.Parser_W03F, Ident.Value));
                    }
                    else if (timeval < -2147483648L)
                    {
                        timevalO32 = unchecked((int)-2147483648L);
                        arg.Errors.ReportWarning(ExprLine, string.Format(Messages.Parser_W03F, Ident.Value));
                    }
                    else
                        timevalO32 = (int)timeval;

                    switch (convert)
                    {
                        case STLanguages.stLangIL_COMPATIBLE:
                            Wynik =  STUtils.IntToHexEx(timevalO32, 8, true);
                            break;
                        case STLanguages.stLangCoDeSysSpecific:
                            Wynik = STUtils.IntToHexEx(timevalO32, 8, false);
                            break;
                        default:
                            Wynik = STUtils.IntToHexEx(timevalO32, 8, true);
                            arg.Errors.ReportWarning(ExprLine,String.Format(Messages.Parser_W040, convert));
                            break;
                    }
                    break;
                case "REAL":
                case "LREAL":
                    bool isReal ;
                    // REAL produces 8 hex digits (4 bytes) and LREAL produces 16 (8 bytes); isReal
                    // picks the width and the conversion path.
                    isReal = basetype.Nazwa.ToUpper().Equals("REAL");

                    if ( isReal )
                        Wynik = "00000000";
                    else
                        Wynik = "0000000000000000";

                    double r;
                    // Both widths parse into a double first; REAL is narrowed to float only inside
                    // RewriteD_tF_aInt.
                    if (!ParseFloat(Ident.Value, out r, arg.GlobalRoot))
                        return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E1A9, Ident.Value) );

                    if (isReal)
                    {
                        int re;
                        // re holds the raw IEEE single-precision bits, for example 1.0 becomes
                        // 0x3F800000, which the selected layout then prints.
                        if (!STParser.RewriteD_tF_aInt(r, out re, arg.Errors))
                            return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E1AA, Ident.Value));
                        switch (convert)
                        {
                            case STLanguages.stLangIL_COMPATIBLE:
                                Wynik = String.Format("{3:X02}{2:X02}{1:X02}{0:X02}", (re & 0xFF000000) >> 24, (re & 0x00FF0000) >> optEnableAlignOfLocalVariables, (re & 0xFF00) >> 8, (re & 0xFF));
                                break;
                            case STLanguages.stLangCoDeSysSpecific:
                                Wynik = STUtils.IntToHex(re, 8);
                                break;
                            default:
                                Wynik = STUtils.IntToHexEx(re, 8, true);
                                arg.Errors.ReportWarning(ExprLine, String.Format(Messages.Parser_W041, convert));
                                break;
                        }
                    }
                    else
                    {
                        long re;
                        // re holds the raw IEEE double bits, for example 1.0 becomes
                        // 0x3FF0000000000000.
                        if (!STParser.RewriteD_tD_aLInt(r, out re, arg.Errors))
                            return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E1AB, Ident.Value));

                        switch (convert)
                        {
                            case STLanguages.stLangIL_COMPATIBLE:
                                // The indices 7 down to 0 print the eight extracted values in
                                // reverse argument order. The top byte is cast to ulong before the
                                // shift so that the sign bit is not smeared into the result and
                                // the value stays in 0..255.
                                Wynik = String.Format("{7:X02}{6:X02}{5:X02}{4:X02}{3:X02}{2:X02}{1:X02}{0:X02}",((ulong)(re & unchecked((long)0xFF00000000000000)) >> 56),
                                    ((re & 0x00FF000000000000) >> 48), (re & 0x0000FF0000000000) >> 40, 
                                    (re & 0x000000FF00000000) >> optIncludeOldObjectMap,(re & 0xFF000000) >> 24,(re & 0x00FF0000) >> optEnableAlignOfLocalVariables,
                                    (re &  0xFF00) >> 8,(re & 0xFF));
                                    break;
                            case STLanguages.stLangCoDeSysSpecific:
                                Wynik = STUtils.LIntToHexEx(re, optEnableAlignOfLocalVariables, true);
                                break;
                            default:
                                Wynik = STUtils.LIntToHexEx(re, optEnableAlignOfLocalVariables, true);
                                arg.Errors.ReportWarning(ExprLine, String.Format(Messages.Parser_W042, convert));
                                break;
                        }
                    }

                    break;
                case "DATE":
                case "D":
                    Wynik = "00000000";
                    int dval;
                    // TryParseDate gives the date as a 32-bit int and reports its own parse errors
                    // through the error list it receives.
                    if (!STUtils.TryParseDate(Ident.Value, arg.Errors, ExprLine, out dval))
                        return false;
                    switch (convert)
                    {
                        case STLanguages.stLangIL_COMPATIBLE:
                            Wynik = String.Format("{3:X02}{2:X02}{1:X02}{0:X02}", (dval & 0xFF000000) >> 24, (dval & 0x00FF0000) >> optEnableAlignOfLocalVariables, (dval & 0xFF00) >> 8, (dval & 0xFF));
                            break;
                        case STLanguages.stLangCoDeSysSpecific:
                            Wynik = STUtils.IntToHex(dval,8);
                            break;
                        default:
                            Wynik = STUtils.IntToHexEx(dval,8,true);
                            arg.Errors.ReportWarning(0,String.Format(Messages.Parser_W044, convert));
                            break;
                    }
                    break;
                case "TIME_OF_DAY":
                case "TOD":
                    Wynik = "00000000";
                    int tod;
                    // TryParseTime_Of_Day gives a 32-bit int, laid out exactly like DATE.
                    if (!STUtils.TryParseTime_Of_Day(Ident.Value, arg.Errors, ExprLine, out tod))
                        return false;
                    switch (convert)
                    {
                        case STLanguages.stLangIL_COMPATIBLE:
                            Wynik = String.Format("{3:X02}{2:X02}{1:X02}{0:X02}", (tod & 0xFF000000) >> 24, (tod & 0x00FF0000) >> optEnableAlignOfLocalVariables, (tod& 0xFF00) >> 8, (tod & 0xFF));
                            break;
                        case STLanguages.stLangCoDeSysSpecific:
                            Wynik = STUtils.IntToHex(tod,8);
                            break;
                        default:
                            Wynik = STUtils.IntToHexEx(tod,8,true);
                            arg.Errors.ReportWarning(ExprLine, String.Format(Messages.Parser_W046,convert));
                            break;
                    }
                    break;
                case "DATE_AND_TIME":
                case "DT":
                    Wynik = "0000000000000000";
                    long dt;
                    // DATE_AND_TIME is parsed as a long and emitted as 16 hex digits through
                    // LIntToHexEx.
                    if (!STUtils.TryParseDate_And_Time(Ident.Value, arg.Errors, ExprLine, out dt))
                        return false;
                    switch (convert)
                    {
                        case STLanguages.stLangIL_COMPATIBLE:
                            Wynik = STUtils.LIntToHexEx(dt, optEnableAlignOfLocalVariables, true);
                            break;
                        case STLanguages.stLangCoDeSysSpecific:
                            Wynik = STUtils.LIntToHexEx(dt, optEnableAlignOfLocalVariables, false);
                            break;
                        default:
                            Wynik = STUtils.LIntToHexEx(dt, optEnableAlignOfLocalVariables, true);
                            arg.Errors.ReportWarning(ExprLine, string.Format(Messages.Parser_W048, convert));
                            break;
                    }
                    break;
                case "STRING":
                    // The first and last characters of the value are dropped before encoding.
                    // Encoding.Default uses the machine's code page, so the byte count can depend
                    // on the host. More than 255 bytes is an error.
                    byte[] bStr = Encoding.Default.GetBytes(Ident.Value.Substring(1, Ident.Value.Length - 2));
                    if (bStr.Length > 255)
                        return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E29A, "?cst?"));
                    
                    // The 8-digit header packs the byte count into the low 8 bits and SpaceSize
                    // above them: 'AB' with SpaceSize 80 gives dl = 2 | 80<<8 = 0x5002.
                    int sSpaceSize = ((STBIStringType)Ident.TypeVal).SpaceSize;
                    int dl = bStr.Length | sSpaceSize << 8;
                    System.Text.StringBuilder sbstr = new System.Text.StringBuilder(STUtils.IntToHexEx(dl, 8, true));

                    // convert to hex
                    foreach (byte b in bStr)
                    {
                        sbstr.AppendFormat("{0:X02}", b);
                        // Counting down once per byte leaves the number of unused units, which are
                        // padded with "00" below; in the 'AB'/80 example that is 78 pairs. Text
                        // longer than SpaceSize drives the counter negative, and then no padding
                        // is added.
                        sSpaceSize--;
                    }
                    // additional zeroes to sSpaceSize
                    for (; sSpaceSize > 0; sSpaceSize-- )
                        sbstr.Append("00");

                    Wynik = sbstr.ToString();
                    break;
                case "WSTRING":
                    // Encoding.Unicode is UTF-16 little-endian with two bytes per character, so
                    // the 255-byte limit allows at most 127 characters.
                    byte[] cv = Encoding.Unicode.GetBytes(Ident.Value.Substring(1, Ident.Value.Length - 2));
                    if (cv.Length > 255)
                        return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E29A, "?cst?"));

                    sSpaceSize = ((STBIStringType) Ident.TypeVal).SpaceSize;
                    // The header holds the character count, not the byte count, with SpaceSize
                    // shifted left by 8 and bit 16 set: 'AB' with SpaceSize 10 gives 2 | 0xA00 |
                    // 0x10000 = 0x10A02.
                    int dl2 = cv.Length/2 | sSpaceSize << 8 | 0x10000;
                   
                    System.Text.StringBuilder sbstr2 = new System.Text.StringBuilder(STUtils.IntToHexEx(dl2, 8, true));

                    // convert to hex
                    foreach (byte b in cv)
                    {
                        // The bytes come out little-endian per character, so 'A' is written as
                        // "4100".
                        sbstr2.AppendFormat("{0:X02}", b);
                    }
                    // The counter drops once per character, so each two-byte character uses up
                    // one unit of space before padding starts.
                    sSpaceSize -= cv.Length / 2;
                    // additional zeroes to sSpaceSize
                    for (; sSpaceSize > 0; sSpaceSize--)
                        sbstr2.Append("0000");

                    Wynik = sbstr2.ToString();
                    break;
                default:
                    // Structures and arrays are not handled in this switch;
                    // CreateMemoryBytesForStructOrArray builds their whole output.
                    if (CPD_Objs.HasRequiedType(Ident.TypeVal.TypeCat, STTypeCat.tcStructType, STTypeCat.tcArrayType))
                        return CreateMemoryBytesForStructOrArray(Ident, out Wynik, convert, arg, ExprLine);

                    if (Ident.TypeVal.PNazwa.Equals("$DEFAULT.FINT", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // FINT = FLOAT * 1000
                        long FSUM = 0;
                        char[] cc;
                        // An optional "FINT#" prefix is removed by skipping its 5 characters; the
                        // digits after it are parsed by hand.
                        if (Ident.Value.StartsWith("FINT#", StringComparison.CurrentCultureIgnoreCase))
                            cc = Ident.Value.ToCharArray(5, Ident.Value.Length - 5);
                        else
                            cc = Ident.Value.ToCharArray();

                        int prec = 0;
                        int _base = 10;
                        bool IsMinus = false;
                        bool dpSyle = false;
                        // The loop accepts a sign only as the first character, then digits, '.'
                        // and '_'; any other character stops with E24E.
                        for (int pos = 0; pos < cc.Length; pos++)
                        {
                            char act = cc[pos];
                            // A '+' or '-' after position 0 is rejected with E24D, so "1-2" fails
                            // instead of being read as an expression.
                            if (act == '+' || act == '-')
                            {
                                if (pos == 0)
                                {
                                    if (act == '-')
                                        IsMinus = true;
                                    continue;
                                }
                                else
                                {
                                    // possible to be unary operator, support only at start
                                    return arg.Errors.ReportError(ExprLine, String.Format(Messages.Parser_E24D, act));
                                }
                            }
                            else if (act >= '0' && act <= '9')
                            {
                                // Digits accumulate in base 10, and prec counts the digits after
                                // the point; a fourth decimal digit such as in "1.2345" raises
                                // E24F.
                                FSUM *= _base;
                                FSUM += Convert.ToInt64(act) - '0';
                                if (dpSyle)
                                    prec++;
                                if (prec > 3)
                                    return arg.Errors.ReportError(ExprLine, Messages.Parser_E24F);
                            }
                            else if (act == '.')
                            {
                                // After the point, each further digit raises prec.
                                dpSyle = true;
                            }
                            else if (act == '_')
                            {
                                // Underscores are skipped as digit separators, so "1_000.5"
                                // accumulates 10005.
                                continue;
                            }
                            else
                                // another me uknown characters
                                return arg.Errors.ReportError(ExprLine, string.Format(Messages.Parser_E24E, act));
                        }
                        // The sign is applied only after all digits are accumulated, so "-1.5"
                        // becomes -15 here.
                        if ( IsMinus )
                            FSUM = -FSUM;

                        // Scales to exactly three decimals: -15 with prec 1 is multiplied twice to
                        // give -1500, and "2" (prec 0) gives 2000.
                        for (; prec < 3; prec++)
                            FSUM *= _base;
                        // The scaled value is written as decimal text and sent through the DINT
                        // case, so it gets DINT parsing, range hints and byte layout.
                        KeyValPair dint = new KeyValPair();
                        dint.Value = string.Format("{0}", FSUM);
                        int dintPos;
                        // If $DEFAULT.DINT is not in the global root, the constant cannot be
                        // encoded, and a standard error is returned in place of bytes.
                        dint.TypeVal = arg.GlobalRoot.QueryGlobalNameType("$DEFAULT.DINT", out dintPos) as STAbstractType;
                        if (dint.TypeVal == null)
                            return arg.Errors.ReportStandardError(ExprLine, STStandardErrors.ttEntryNotFoundInGlobalRoot, "$DEFAULT.DINT");

                        return CreateMemoryBytesForConstant(dint, out Wynik, convert, arg, ExprLine);
                    }
                    else if (Ident.TypeVal.PNazwa.Equals("$VMSYS.$.SEMA", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A SEMA value is copied unchanged and encoded as a BYTE constant, so it
                        // gets the BYTE/SINT parsing, range hint and one-byte output.
                        KeyValPair byteVal = new KeyValPair();
                        byteVal.Value = string.Format("{0}", Ident.Value);
                        int bytePos;
                        byteVal.TypeVal = arg.GlobalRoot.QueryGlobalNameType("$DEFAULT.BYTE", out bytePos) as STAbstractType;
                        if (byteVal.TypeVal == null)
                            return arg.Errors.ReportStandardError(ExprLine, STStandardErrors.ttEntryNotFoundInGlobalRoot, "$DEFAULT.BYTE");
                        return CreateMemoryBytesForConstant(byteVal, out Wynik, convert, arg, ExprLine);
                    }
                    else if (Ident.TypeVal.PNazwa.Equals("$DEFAULT.$DPPTR", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The pointer width picks the case: 32-bit pointers jump to DWORD and any
                        // other width to WORD, reusing that case's parsing and layout on the same
                        // Ident.
                        if (arg.CompilerWidth == ParserArguments.PointerWidth.pw32bit)
                            goto case "DWORD";
                        else
                            goto case "WORD";
                    }
                    else
                        return arg.Errors.ReportError(ExprLine,
                            string.Format(Messages.Parser_E1BD, Ident.Value, Ident.TypeVal.PNazwa));
            }
            // Reached only after a case has filled Wynik without returning an error.
            return true;
        }
    
        
        /// <summary>
        /// Narrows rr to float and returns its IEEE 754 single-precision bit pattern in r. Overflow
        /// and underflow only raise warnings, so the caller still gets a pattern; an exception is
        /// reported as E1BE, with r set to 0 and the error result returned.
        /// </summary>
        public static bool RewriteD_tF_aInt(double rr, out int r, LocationList Errors)
        {
            
            try
            {
                float f = Convert.ToSingle(rr);

                // A non-zero value too small for a float, such as 1e-50, becomes 0 and gets
                // warning W049.
                if (f == 0 && rr != 0)
                    Errors.ReportWarning(Messages.Parser_W049);

                // A value such as 1e40 exceeds float.MaxValue; Convert.ToSingle turns it into
                // infinity, which still gets a bit pattern along with warning W04A.
                if (Math.Abs(rr) > float.MaxValue )
                    Errors.ReportWarning(Messages.Parser_W04A);

                // BinaryWriter and BinaryReader both use little-endian order, so writing the float
                // and reading the same four bytes as Int32 returns its raw bits whatever the
                // host's byte order.
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
                bw.Write(f);
                ms.Seek(0, System.IO.SeekOrigin.Begin);

                System.IO.BinaryReader br = new System.IO.BinaryReader(ms);
                r = br.ReadInt32();
                ms.Close();
            }
            catch (Exception ex)
            {
                r = 0;
                return Errors.ReportError(string.Format(Messages.Parser_E1BE, ex.Message));
            }
            return true;
        }

        /// <summary>
        /// Returns the raw IEEE 754 double bits of rr in r, for example 1.0 gives
        /// 0x3FF0000000000000, using the same write-then-read round trip with 8 bytes; the value is
        /// not narrowed, so there are no range warnings.
        /// </summary>
        public static bool RewriteD_tD_aLInt(double rr, out long r, LocationList Errors)
        {
            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
                bw.Write(rr);
                ms.Seek(0, System.IO.SeekOrigin.Begin);

                System.IO.BinaryReader br = new System.IO.BinaryReader(ms);
                r = br.ReadInt64();
                ms.Close();
            }
            catch (Exception ex)
            {
                r = 0;
                return Errors.ReportError( string.Format(Messages.Parser_E1BF, ex.Message));
            }
            return true;
        }
        /// <summary>
        /// The four label builders differ only in their suffix and insert the name unchanged:
        /// "MAIN" gives ":?MAIN?INIT", ":?MAIN?CODE", ":?MAIN?TSKSTR" and ":?MAIN?TSKLOOP".
        /// </summary>
        public static string CreateInitCodeLabel(string IdPNazwa)
        {
            return string.Format(":?{0}?INIT",IdPNazwa);
        }

        public static string CreateExecCodeLabel(string IdPNazwa)
        {
            return string.Format(":?{0}?CODE",IdPNazwa);
        }

        public static string CreateBeginTaskLabel(string IdPNazwa)
        {
            return string.Format(":?{0}?TSKSTR",IdPNazwa);
        }

        public static string CreateLoopTaskLabel(string IdPNazwa)
        {
            return string.Format(":?{0}?TSKLOOP",IdPNazwa);
        }

        /// <summary>
        /// Dots and dollar signs become underscores, and no ':' prefix is added: "$DEFAULT.FOO"
        /// gives "?LCALL?_DEFAULT_FOO".
        /// </summary>
        public static string CreateUserFunctionCallVarSpace(string IdPNazwa)
        {
            IdPNazwa = IdPNazwa.Replace('.', '_');
            IdPNazwa = IdPNazwa.Replace('$', '_');
            return string.Format("?LCALL?{0}",IdPNazwa);
        }

        /// <summary>
        /// Walks the tokens from the current "(" to its matching ")" and splits them at top-level
        /// commas. "( a , f ( b , c ) )" yields [a] and [f ( b , c )]. Empty arguments are warned
        /// about and left out. The matching ")" must be the last token of Fcall_args.
        /// </summary>
        public bool SplitCallFBTokens(TokenList Fcall_args, out List<TokenList> ArgsListCall, STParser.ParserArguments arg)
        {
            // brackets tracks depth inside one nested group only, while nextbr counts every open
            // parenthesis including the call's own; the main loop ends when nextbr returns to 0.
            int brackets=0, nextbr=0;
            ArgsListCall = new List<TokenList>();
            TokenList pcallarg = null;
            // If the current token is not "(", nextbr stays 0 and the loop never runs; the result
            // is then E1C0 if another token follows, or true with an empty list if none does.
            if (Fcall_args.it.Typ == STTokenType.ttDelimiter && Fcall_args.it.Tekst.Equals("("))
                nextbr++;

            bool r = Fcall_args.NextTo();

            while (r && nextbr != 0)
            {
                if (Fcall_args.it.Typ == STTokenType.ttDelimiter)
                {
                    switch (Fcall_args.it.Tekst)
                    {
                        // A nested group is copied whole into the current argument, inner commas
                        // included, which keeps "f(b, c)" as one argument.
                        case "(":
                            if (pcallarg == null)
                                pcallarg = new TokenList(Fcall_args);
                            brackets++;
                            nextbr++;
                            while (r && brackets != 0)
                            {
                                pcallarg.Lista.Add(Fcall_args.it);
                                r = Fcall_args.NextTo();
                                // The inner loop compares token text only, without checking the
                                // token type, and reads the current token even after NextTo has
                                // returned false.
                                if (Fcall_args.it.Tekst.Equals("("))
                                {
                                    brackets++;
                                    nextbr++;
                                }
                                if (Fcall_args.it.Tekst.Equals(")"))
                                {
                                    brackets--;
                                    nextbr--;
                                }
                            }
                            // The closing ")" of the nested group is kept in the argument only if
                            // the token list has not run out.
                            if (r)
                                pcallarg.Lista.Add(Fcall_args.it);
                            r = Fcall_args.NextTo();
                            break;
                        case ")":
                            // With no pending argument, a ")" that directly follows a ',' means an
                            // empty last argument, as in "(a, )", and raises W04B.
                            if (pcallarg == null)
                            {
                                BasicToken bcloseToken = Fcall_args.GetSafeListItem(Fcall_args.nit - 1);
                                if (bcloseToken.Typ == STTokenType.ttDelimiter && bcloseToken.Tekst.Equals(","))
                                    arg.Errors.ReportWarning(Fcall_args.it.LiniaKodu, Messages.Parser_W04B);
                            }

                            // This ")" closes the call's own parenthesis, so the pending argument
                            // is finished and nextbr normally drops to 0.
                            if (pcallarg != null && pcallarg.Lista.Count > 0)
                                ArgsListCall.Add(pcallarg);
                            pcallarg = null;
                            nextbr--;
                            r = Fcall_args.NextTo();
                            break;
                        case ",":
                            // A comma with no pending argument, as in "(, a)" or "(a,,b)", raises
                            // W04C and adds no entry for the empty slot.
                            if (pcallarg == null)
                                arg.Errors.ReportWarning(Fcall_args.it.LiniaKodu, Messages.Parser_W04C);
                            if (pcallarg != null && pcallarg.Lista.Count > 0)
                                ArgsListCall.Add(pcallarg);
                            pcallarg = null;
                            r = Fcall_args.NextTo();
                            break;
                        default:
                            if (pcallarg == null)
                                pcallarg = new TokenList(Fcall_args);
                            pcallarg.Lista.Add(Fcall_args.it);
                            r = Fcall_args.NextTo();
                            break;
                    }
                }
                else
                {
                    // Non-delimiter tokens such as identifiers and literals are appended to the
                    // current argument, which is created on first use.
                    if (pcallarg == null)
                        pcallarg = new TokenList(Fcall_args);
                    pcallarg.Lista.Add(Fcall_args.it);
                    r = Fcall_args.NextTo();
                }
            }

            // Tokens left after the matching ")" are an error, so "(a) b" fails with E1C0.
            if (r)
                return arg.Errors.ReportError(Fcall_args.it.LiniaKodu, Messages.Parser_E1C0);

            // Running out of tokens with a parenthesis still open, as in "(a, b", fails with E1C1.
            if (nextbr != 0)
                return arg.Errors.ReportError(Fcall_args.it.LiniaKodu, Messages.Parser_E1C1);


            return true;
        }

        /// <summary>
        /// Realize an identification object on top of STglobalRoot
        /// marking unused methods and data types
        /// </summary>
        /// <returns></returns>
        public bool RemoveUnusedTypes(ParserArguments arg)
        {
            // Uses the no-op callback and discards the dropped flag.
            bool dropped;
            return RemoveUnusedTypes(arg, out dropped, RGCEmpty);
        }

        /// <summary>
        /// Does nothing, which lets callers that need no removal log use the same pruning routine.
        /// </summary>
        void RGCEmpty(STIdentifier del)
        {
        }

        public bool RemoveUnusedTypes(ParserArguments arg, out bool dropped)
        {
            return RemoveUnusedTypes(arg, out dropped, RGCEmpty);
        }

        /// <summary>
        /// Removes every program that no task calls, runs ProceedIdentifierList over the global
        /// root, and then drops each user type whose UsedInProject flag is still false, passing
        /// each removed item to CallBackProc first. dropped becomes true only when a type is
        /// dropped; removing a program does not set it.
        /// </summary>
        public static bool RemoveUnusedTypes(ParserArguments arg, out bool dropped, OnRemoveGarbageCollector CallBackProc)
        {
            dropped = false;
            List<STProgram> LocalProgs = new List<STProgram>();
            List<STProgram> TaskProgs = new List<STProgram>();

            foreach (STIdentifier i in arg.GlobalRoot.GetTreeIdentsAsList())
            {
                STAbstractType type;
                STProgram pt;
                STTask task;
                type = i as STAbstractType;
                if (type != null)
                {
                    // All types start as unused on every call, so only marks set later in this run
                    // keep a type.
                    type.UsedInProject = false;
                }

                pt = i as STProgram;
                if (pt != null)
                {
                    LocalProgs.Add(pt);
                }

                task = i as STTask;
                if (task != null)
                {
                    // The programs a task calls come from the VarType of each CallPrgData entry; a
                    // VarType that is not an STProgram adds null.
                    foreach (STVariable item in task.CallPrgData)
                    {
                        TaskProgs.Add(item.VarType as STProgram);
                    }
                }
            }

            for (int i = 0; i < LocalProgs.Count; i++)
            {
                STProgram prg = LocalProgs[i];
                // A program is kept only if some task calls it; otherwise it is logged through
                // CallBackProc and removed from its parent before any type is examined.
                if (TaskProgs.IndexOf(prg) == -1)
                {
                    CallBackProc(prg); // just for log
                    arg.GlobalRoot.RemoveMemberFromParent(prg);
                }
                else
                {
                    prg.UsedInProject = true;
                }
            }

            // If ProceedIdentifierList fails, the method returns false before any type is dropped.
            bool r = ProceedIdentifierList(arg.GlobalRoot.Lista, arg);
            if (!r)
                return false;

            List<STAbstractType> identList;
            STAbstractType type2;
            int i2;

            do
            {
                identList = arg.GlobalRoot.GetTreeTypes();
                for (i2 = 0; i2 < identList.Count; i2++)
                {
                    type2 = identList[i2];

                    if (type2 != null)
                    {
                        // Built-in functions, system procedures and built-in types are never
                        // dropped; any other type still marked unused is logged, dropped from the
                        // root and sets dropped.
                        if (!CPD_Objs.HasRequiedType(type2.TypeCat, STTypeCat.tcBuildInFunction,
                                                     STTypeCat.tcSysProc, STTypeCat.tcBuildInType)
                            && !type2.UsedInProject)
                        {
                            CallBackProc(type2);
                            arg.GlobalRoot.DropIdentificator(type2);
                            dropped = true;
                        }
                    }
                }
                if (i2 == identList.Count && !dropped)
                    break;
            } while (!dropped);
            // Returns true after the type pass; dropped tells the caller whether any type was
            // removed.
            return true;
           
        }
    }
}
