using System;
using System.Collections.Generic;
using System.Text;
using PelleRa.CPD_Objects;

namespace PelleRa.STComp04
{
    public static class STUtils
    {
        public static string STTypeCatToString(STTypeCat t)
        {
            switch (t)
            {
                case STTypeCat.tcAliasType:
                    return PelleRaShared.msg_c229;
                case STTypeCat.tcArrayType:
                    return PelleRaShared.msg_c230;
                case STTypeCat.tcBuildInType:
                    return PelleRaShared.msg_c231;
                case STTypeCat.tcEnumType:
                    return PelleRaShared.msg_c232;
                case STTypeCat.tcStringType:
                    return PelleRaShared.msg_c233;
                case STTypeCat.tcStructType:
                    return PelleRaShared.msg_c234;
                case STTypeCat.tcUserFunction:
                    return PelleRaShared.msg_c226;
                case STTypeCat.tcVariable:
                    return PelleRaShared.msg_c209;
                case STTypeCat.tcFunctionBlock:
                    return PelleRaShared.msg_c145;
                case STTypeCat.tcSysProc:
                    return PelleRaShared.msg_c235;
                case STTypeCat.tcBuildInFunction:
                    return PelleRaShared.msg_c236;
                case STTypeCat.tcProgram:
                    return PelleRaShared.msg_c146;
                case STTypeCat.tcTask:
                    return PelleRaShared.msg_c227;
                case STTypeCat.tcPackage:
                    return PelleRaShared.msg_c228;
                default:
                    return PelleRaShared.msg_c237;
            }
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
            bool ret = false;
            int idx = 0;
            // Stops at the first match; an empty array gives false.
            while (idx < tab.Length && !ret)
            {
                if (tab[idx].Equals(tok, method))
                    ret = true;
                else idx++;
            }
            return ret;
        }
        private static System.Globalization.NumberFormatInfo fnfiSTUniv;

        public static char HexChar(int i)
        {
            // Any value outside 0..15 yields a space instead of a digit.
            if (i >= 0 && i <= 15)
                return "0123456789ABCDEF"[i];
            else
                return ' ';
        }
        /// <summary>
        /// Pads on the left to size digits, e.g. (255, 4) gives "00FF". The result is never
        /// truncated, and a negative value gives eight digits of its two's complement.
        /// </summary>
        public static string IntToHex(int val, int size)
        {
            StringBuilder sb = new StringBuilder(16);
            sb.AppendFormat("{0:X}", val);
            while (sb.Length < size)
                sb.Insert(0, '0');
            return sb.ToString();
        }

        /// <summary>
        /// In little-endian mode each byte becomes two hex digits, lowest byte first, so 0x1234
        /// gives "3412". A zero value emits nothing and is then filled to size with '0' characters.
        /// </summary>
        public static string IntToHexEx(int val, int size, bool LEorder)
        {
            if (LEorder)
            {
                StringBuilder sb = new StringBuilder();
                while (val != 0)
                {
                    sb.AppendFormat("{0:X02}", (val & 0xFF));
                    // The unsigned shift lets negative values reach zero; an arithmetic shift
                    // would keep the sign bits and loop forever.
                    val = (int)((uint)val >> 8);
                }
                while (sb.Length < size) sb.Append('0');
                return sb.ToString();
            }
            else
                return IntToHex(val, size);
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

        public static bool IsInTTArray(STTokenType[] tokArr, STTokenType scantok)
        {
            foreach (STTokenType tok in tokArr)
                if (scantok == tok)
                    return true;
            return false;
        }

        /// <summary>
        /// Aligns both names from the right and overwrites the tail, e.g. ("a.b.c", "x.y") gives
        /// "a.x.y". Extra leading parts of RNazwa are ignored.
        /// </summary>
        public static string ReplaceVarName(string PNazwa, string RNazwa)
        {
            string[] TablCmp = PNazwa.Split('.');
            string[] TablRepl = RNazwa.Split('.');

            for (int i = TablCmp.Length - 1, j = TablRepl.Length - 1; i >= 0 && j >= 0; i--, j--)
                TablCmp[i] = TablRepl[j];
            return String.Join(".", TablCmp);
        }

        public static void AssignLists(System.Collections.IList dst, System.Collections.IList src)
        {
            // If dst and src are the same list, this Clear empties both and nothing is copied
            // back.
            dst.Clear();
            foreach (object o in src)
                dst.Add(o);
        }

        /// <summary>
        /// Null and empty parts are skipped, so calling with no parts or only empty parts gives an
        /// empty string.
        /// </summary>
        public static string StrMergeNotNull(params string[] IdentName)
        {
            StringBuilder strbuf = new StringBuilder();
            for (int i = 0; i < IdentName.Length; i++)
            {
                string id = IdentName[i];
                if (!String.IsNullOrEmpty(id)) strbuf.Append(id);
            }
            return strbuf.ToString();
        }
        
        /// <summary>
        /// Adds one to the trailing decimal number, e.g. "Var12" gives "Var13" and "x09" gives
        /// "x10". A name with no trailing digits gets "1" appended. A very long digit run overflows
        /// int.
        /// </summary>
        public static string IncreaseItemNumber(string IdentNazwa)
        {
            char[] tbl = IdentNazwa.ToCharArray();
            int idx = tbl.Length - 1;
            int number = 0;
            int mnoznik = 1;
            while (idx >= 0 && idx < tbl.Length && Char.IsDigit(tbl[idx]))
            {
                number += (tbl[idx] - '0') * mnoznik;
                mnoznik *= 10;
                idx--;
            }
            number++;
            // Step back onto the first digit so the Substring keeps only the non-numeric head.
            idx++;
            return String.Format("{0}{1}", IdentNazwa.Substring(0, idx), number);
        }

        /// <summary>
        /// Removes the first segment only when it contains '$' and more segments follow, e.g.
        /// "p$.x" gives "x".
        /// </summary>
        public static string FromSTComp05TypeCompability(string NewName)
        {
            string[] sptable = NewName.Split('.');
            if (sptable.Length > 1 && (sptable[0].IndexOf('$') != -1))
                return String.Join(".", sptable, 1, sptable.Length - 1);
            return NewName;
        }

        public static string GetCommentValue(System.Xml.XmlElement iter)
        {
            System.Xml.XmlNode comment = iter.SelectSingleNode("./COMMENT");
            if (comment == null) return null;
            return CPD_Objs.ExtractTextContentEx(comment);
        }

        /// <summary>
        /// Only programs, functions and function blocks get a number (1, 2, 3); everything else
        /// gives -1.
        /// </summary>
        public static int ClassToIntNum(STIdentificator CreatedItem)
        {
            switch (CreatedItem.TypeCat)
            {
                case STTypeCat.tcProgram:
                    return 1;
                case STTypeCat.tcUserFunction:
                    return 2;
                case STTypeCat.tcFunctionBlock:
                    return 3;
                default:
                    return -1;
            }
        }
    }

#if STCOMP04_LOCATIONLIST // LocationList stands in 008 too (PelleRa.STComp05, with LocationInfo); that copy is built
    // komunikat o bledzie ma wszystko w jednym numerze; Kind mowi co to tak naprawde jest
    public class LocationList
    {
        public List<LocationInfo> Items;
        /// <summary>
        /// Holds one flag per nested scope. The bottom entry is pushed here and again in Clear, so
        /// ReportError always has a top to replace. Each PushErrorFlag must be matched by a
        /// PopErrorFlag; popping the bottom entry makes the next ReportError throw.
        /// </summary>
        public Stack<bool> ErrorFlag;

        public LocationList()
        {
            Items = new List<LocationInfo>();
            ErrorFlag = new Stack<bool>();
            ErrorFlag.Push(false);
            
        }

        /// <summary>
        /// Scans every item ever reported, regardless of the scope flags.
        /// </summary>
        public bool HasErrors()
        {
            foreach (LocationInfo loc in Items)
                if (loc.Kind == CompilerReport.crError) return true;
            return false;
        }

        public bool ReportError(int Loc, string Desc)
        {
            // oznaczenie ze jest blad w najwyzszym scope
            ErrorFlag.Pop();
            // Replaces the top flag so only the innermost scope is marked. Outer scopes learn of
            // it only through the value returned by PopErrorFlag.
            ErrorFlag.Push(true);
            Items.Add(new LocationInfo(Loc, Desc, CompilerReport.crError));
            // zawsze zwracamy false (blad)
            return false;
        }
        public void ReportWarning(int Loc, string Desc)
        {
            Items.Add(new LocationInfo(Loc, Desc, CompilerReport.crWarning));
        }
        public void ReportHint(int Loc, string Desc)
        {
            Items.Add(new LocationInfo(Loc, Desc, CompilerReport.crHint));
        }

        public void Clear()
        {
            Items.Clear();
            ErrorFlag.Clear();
            ErrorFlag.Push(false);
        }

        // reports standard error
        public bool ReportStandardError(int loc, STStandardErrors se, params string[] values)
        {
            switch (se)
            {
                case STStandardErrors.seUnexpEOF:
                    return ReportError(loc, "Unexpected end of file.");
                case STStandardErrors.seDuplicateIdentifier:
                    // Only values[0] is used; calling with no values throws FormatException.
                    return ReportError(loc, String.Format("Identificator \"{0}\" already defined.", values));
                case STStandardErrors.seRangeError:
                    return ReportError(loc, "Error when calculating valid type for constant value.");
                case STStandardErrors.seInvalidCharacter:
                    return ReportError(loc, "Invalid character or unknown token in input stream");
                default:
                    return ReportError(loc, String.Format("ReportStandardError() not all STStandardErrors values are implemented ({0}).", se));
            }
        }

        public bool ReportError(string Desc)
        {
            // oznaczenie ze jest blad w najwyzszym scope
            ErrorFlag.Pop();
            ErrorFlag.Push(true);
            // blad bez lokalizacji
            Items.Add(new LocationInfo(0, Desc, CompilerReport.crError));
            // zawsze zwracamy false (blad)
            return false;
        }

        public void ReportWarning(string Desc)
        {
            // blad bez lokalizacji
            Items.Add(new LocationInfo(0, Desc, CompilerReport.crWarning));
        }
        
        public void PushErrorFlag()
        {
            ErrorFlag.Push(false);
        }

        // zdejmuje znacznik czy wystapil blad w przetwarzaniu podrzednym
        public bool PopErrorFlag()
        {
            return ErrorFlag.Pop();
        }
    }
#endif
}
