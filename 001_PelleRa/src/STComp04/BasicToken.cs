/*
 * Holds lexer tokens and a cursor for walking them. BasicToken carries text, type, position and
 * line, plus a built-in type name used to classify literal constants. TokenList keeps the tokens
 * in Lista and one shared cursor, where nit is the index and it is the token there. nit starts at
 * -1, so the first NextTo lands on index 0. Every navigation helper moves this one cursor, and
 * most of them advance before they test, so callers must know where the previous call left it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PelleRa.STComp04
{
    /// <summary>
    /// Basic compiler structures
    /// </summary>
    public class BasicToken
    {
        public STTokenType Typ;
        public int Pozycja;
        public string Tekst;
        public int LiniaKodu;
        public string BuildInTypeName; // Dołączenie tego pola powoduje zdublowanie informacji dla struktur.
        // Najprostszym sposobem uniknięcie tego będzie utworzenie dodatkowej kalsy polimorficznej zawierającej to pole
        // Jednak taki zabieg poniża wydajność algorytmów decydujących o typie. Jest to szczególnie ważne dla znaków (char tokenów)
       
        /// <summary>
        /// Token awaryjny, do wykorzystania w analizated
        /// </summary>
        public BasicToken(string Tekst, STTokenType Typ, int Pozycja)
        {
            this.Tekst = Tekst;
            this.Typ = Typ;
            this.Pozycja = Pozycja;
        }

        public BasicToken(BasicToken CopyFrom)
        {
            // Copies all five fields into a new token, so later changes to the copy leave the
            // source unchanged.
            Tekst = CopyFrom.Tekst;
            Typ = CopyFrom.Typ;
            Pozycja = CopyFrom.Pozycja;
            BuildInTypeName = CopyFrom.BuildInTypeName;
            LiniaKodu = CopyFrom.LiniaKodu;

        }
        public bool IsStringConst()
        {
            // BuildInTypeName must be non-null for these checks; they compare it, ignoring case,
            // with "STRING" or with the integer and real type-name arrays.
            return BuildInTypeName.Equals("STRING", StringComparison.OrdinalIgnoreCase);
        }
        public bool IsIntConst()
        {
            return STUtils.IsInStringArray(BuildInTypeName, STCharConsts.STIntegerTypes,
                                                StringComparison.OrdinalIgnoreCase);
        }
        public bool IsRealConst()
        {
            return STUtils.IsInStringArray(BuildInTypeName, STCharConsts.STRealTypes,
                                                StringComparison.OrdinalIgnoreCase);
        }
        public bool IsNumConst()
        {
            return IsIntConst() || IsRealConst();
        }
    }

    /// <summary>
    /// Klasa reprezentująca ciąg tokenów jako instrukcji (można się o tym przekonać korzystając z metody CreateSimpleInstruction.
    /// Podstawową funkcją oprócz grupowania tokenów jako całości jest kapsułkowanie metod odczytu i zapisu dla szukającego je iteratora.
    /// Same znaczniki iteratora zapisuje w zmiennej publicznej
    /// </summary>
    public class TokenList
    {
        public List<BasicToken> Lista;
        public BasicToken it;
        public int nit;

        public TokenList()
        {
            Lista = new List<BasicToken>();
            it = null; nit = -1;
        }

        public void AddAutoDetect(string tx, int st)
        {
            BasicToken nToken = new BasicToken(tx, STTokenType.ttUnknown, st);
            // The text is stored in upper case. The nearest earlier token that is not a comment,
            // whitespace or directive is passed to DetermineType as context, or null if there is
            // none; after A, whitespace and a comment, the context is A.
            nToken.Tekst = tx.ToUpper();
            if (Lista.Count > 0)
            {
                int i = Lista.Count - 1;
                for (; i >= 0 && (Lista[i].Typ == STTokenType.ttComment || Lista[i].Typ == STTokenType.ttWhiteSpace || Lista[i].Typ == STTokenType.ttDirective); i--) ;
                if (i >= 0) STCharConsts.DetermineType(ref nToken, Lista[i]);
                else STCharConsts.DetermineType(ref nToken, null);

            }
            else STCharConsts.DetermineType(ref nToken, null);

            Lista.Add(nToken);
        }

        public void AddNewTokenType(string tx, STTokenType typ, int start)
        {
            Lista.Add(new BasicToken(tx, typ, start));
        }

        public TokenList CloneSubTokens(int From, int To)
        {
            TokenList retval = new TokenList();
            // Both ends are inclusive and each token is copied: CloneSubTokens(2, 4) yields three
            // new tokens. GetTokensRange, by contrast, excludes its end and shares the token
            // objects.
            for (; From <= To; From++)
            {
                BasicToken btn = new BasicToken(Lista[From]);
                retval.Lista.Add(btn);
            }
            return retval;
        }

        public bool NextTo()
        {
            // nit is incremented even past the end while it keeps the last token, so after a false
            // return the index lies beyond the list.
            nit++;
            if (nit < Lista.Count)
            {
                it = Lista[nit];
                return true;
            }
            else return false;
        }
        public bool NextTo(STTokenType stTyp)
        {
            // The cursor advances whether or not the type matches; false means either the list
            // ended or the type differed.
            if (NextTo())
            {
                if (it.Typ != stTyp) return false;

                else return true;
            }
            else return false;
        }
        public bool NextTo(STTokenType stTyp, string what) // Equal
        {
            if (NextTo(stTyp))
            {
                if (it.Tekst.Equals(what, StringComparison.CurrentCultureIgnoreCase))
                    return true;
                else return false;
            }
            else return false;
        }

        public bool PrevTo()
        {
            // If the new index falls outside the list, nit is reset to 0 and false is returned,
            // but it still holds the previous token.
            nit--;
            if (nit >= 0 && nit < Lista.Count)
            {
                it = Lista[nit];
                return true;
            }
            else { nit = 0; return false; }
        }

        public string PeekNextTekst()
        {
            // Looks one token ahead without moving the cursor; past the end it returns an empty
            // string.
            int tmpi = nit + 1;
            if (tmpi < Lista.Count)
            {
                return Lista[tmpi].Tekst;
            }
            else return string.Empty;
        }

        public BasicToken GetSafeListItem(int i)
        {
            if (i >= 0 && i < Lista.Count)
            {
                return Lista[i];
            }
            else return null;
        }

        public bool AdjustToZeroItem()
        {
            nit = 0;
            if (nit < Lista.Count)
            {
                it = Lista[nit];
                return true;
            }
            else { it = null; return false; }
        }

        /// <summary>
        /// Metoda buduje listę tokenów, do czasu aż nie znajdzie któregoś z delimiterów. Rozpoczyna od bieżącego tokena it.
        /// </summary>
        public TokenList ExtractPartTo(out bool Find, params string[] Delims)
        {
            // Starts with the current token, so it must be non-null. Tokens are copied until one
            // whose Tekst exactly matches a delimiter; that delimiter is excluded and stays
            // current. Find is false if the list ran out first; starting at X in "X := 1 ;" with
            // ";" yields X, :=, 1.
            Find = true;
            TokenList tmp = new TokenList();

            while (Find && !STUtils.IsInStringArray(it.Tekst, Delims, StringComparison.CurrentCulture))
            {
                tmp.Lista.Add(new BasicToken(it));
                Find = NextTo();
            }

            return tmp;
        }

        public string ToTextStr(bool WantsSpaces)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Lista.Count; i++)
            {
                sb.Append(Lista[i].Tekst);
                // With spaces, every token is followed by one, including the last.
                if (WantsSpaces) sb.Append(' ');
            }
            return sb.ToString();
        }

        public bool IsSimpleSingleIdentifier()
        {
            // A single token must be an identifier. Longer lists may contain only identifiers and
            // "." delimiters, so A.B.C passes and A,B fails. An empty list skips the loop and
            // yields true.
            if (Lista.Count == 1) return Lista[0].Typ == STTokenType.ttIdentifier;

            foreach (BasicToken bt in Lista)
            {
                if (bt.Typ == STTokenType.ttDelimiter)
                {
                    if (bt.Tekst.Equals(".")) continue;
                    return false;
                }
                if (bt.Typ != STTokenType.ttIdentifier) { return false; }
            }

            return true;
        }


        public bool GetCurrentIdentifier(out string os)
        {
            // Reads a dotted name starting at it: for tokens A . B ; it returns "A.B" and leaves
            // it on ";". A dot not followed by an identifier returns false with the partial text
            // "A.", and whitespace between parts is not skipped.
            StringBuilder sb = new StringBuilder();
            sb.Append(it.Tekst);
            if (!NextTo()) {os = sb.ToString();return true; }
            if (it.Tekst.Equals("."))
            {
               while (it.Tekst.Equals("."))
               { 
                sb.Append('.');
                if (!NextTo() || it.Typ != STTokenType.ttIdentifier) { os = sb.ToString(); return false; }
                sb.Append(it.Tekst);
                if (!NextTo()) { os = sb.ToString(); return true; }
               }
            }
            os = sb.ToString();
            return true;
        }

        public bool PrevImportant()
        {
            bool retVal = PrevTo();
            // Skips comments and whitespace but not directives, unlike the context search in
            // AddAutoDetect.
            while (retVal && (it.Typ == STTokenType.ttComment || it.Typ == STTokenType.ttWhiteSpace))
                retVal = PrevTo();
            return retVal;
        }
        public bool NextImportant()
        {
            bool retVal = NextTo();
            while (retVal && (it.Typ == STTokenType.ttComment || it.Typ == STTokenType.ttWhiteSpace))
                retVal = NextTo();
            return retVal;
        }
        /// <summary>
        /// If the list is empty, it is null and false is returned.
        /// </summary>
        public bool StartImportant()
        {
            bool retVal = AdjustToZeroItem();
            while (retVal && (it.Typ == STTokenType.ttComment || it.Typ == STTokenType.ttWhiteSpace))
                retVal = NextTo();
            return retVal;
        }

        /// <summary>
        /// For all types, exclusively
        /// </summary>
        public bool SeekTo(STTokenType stopAt)
        {
            // The search is exclusive: the current token is never tested and scanning starts at
            // the next one.
            bool retval = NextTo();
            while (retval && stopAt != it.Typ) 
                retval = NextTo();
            return retval;
        }

        public bool SeekToEx(out STTokenType stoped, params STTokenType[] stopAt)
        {
            bool retval = NextTo();
            // stoped ends up as the type of the last token examined, or ttUnknown when there was
            // no next token at all.
            stoped=STTokenType.ttUnknown;
            while (retval && !STUtils.IsInTTArray(stopAt,(stoped=it.Typ))) retval = NextTo();
            return retval;
        }
        public bool SeekToKeywords(params string[] StopKeywords)
        {
            // Hops from keyword to keyword until one matches StopKeywords, ignoring case under the
            // invariant culture.
            bool retval = SeekTo(STTokenType.ttKeyword);
            while (retval &&  !STUtils.IsInStringArray(it.Tekst, StopKeywords, StringComparison.InvariantCultureIgnoreCase)) 
                retval = SeekTo(STTokenType.ttKeyword);
            return retval;
        }



        public void GetTokensRange(TokenList Dest, int FromIndex, int ToIndex)
        {
            // ToIndex is exclusive and is clamped to Count, and the same token objects are added
            // to Dest rather than copies.
            if (ToIndex > Lista.Count) ToIndex = Lista.Count;
            for (int i = FromIndex; i < ToIndex; i++)
            {
                Dest.Lista.Add(Lista[i]);
            }
        }

    }

}
