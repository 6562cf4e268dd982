namespace PelleRa.STComp05 {
using System;
using System.Collections.Generic;
using System.Text;

[Serializable]
public class TokenList
{
    public List<BasicToken> Lista; //Token List;
    public BasicToken it = null; //actual token;
    public int nit = -1;       //actual token index
    public char[] SourceText;

    /******* constructor *********/
    public TokenList()
        {
        Lista = new List<BasicToken>();
        }
    /******* constructor *********/
    public TokenList(TokenList src) : this()  // Copy constructor
        {
        // Only the source text is shared; the token list and cursor start empty, so copies made
        // for sub-ranges can still cut source excerpts.
        SourceText = src.SourceText;
        }
    /// <summary>
    /// Adds the automatic detect. 
    /// Append token automaticaly detects token type.
    /// </summary>
    /// <param name="tx">The tx.</param>
    /// <param name="st">The st.</param>
    /// <param name="line">The line.</param>
    public void AddAutoDetect(string tx, int st, int line, int TokenizerFlags)
        {
        BasicToken bt;
        bt = new BasicToken(tx, STTokenType.ttUnknown, st);
        // Tokenizer flags: CaseInsensitive:
        if ((TokenizerFlags & 128) != 0) bt.Tekst = tx.ToUpper();
        bt.LiniaKodu = line;
        if (Lista.Count>0)
            {
            int i;
            // Comments, whitespace and directives are skipped so type detection sees the last
            // meaningful token as its predecessor, or null if there is none.
            for (i = Lista.Count-1; (i >= 0) && (
                (Lista[i].Typ == STTokenType.ttComment) ||
                (Lista[i].Typ == STTokenType.ttWhiteSpace) ||
                (Lista[i].Typ == STTokenType.ttDirective)
                ); --i) ;
            if (i >= 0) STCharConsts.DetermineType(ref bt, Lista[i], TokenizerFlags);
            else STCharConsts.DetermineType(ref bt, null, TokenizerFlags);
            }
        else STCharConsts.DetermineType(ref bt, null, TokenizerFlags);
        Lista.Add(bt);
        }
    /// <summary>
    /// Adds the type of the new token.
    /// </summary>
    /// <param name="tx">The tx.</param>
    /// <param name="typ">The typ.</param>
    public BasicToken AddNewTokenType(string tx, STTokenType typ, int start)
        {
        BasicToken reta = new BasicToken(tx, typ, start);
        Lista.Add( reta );
        return reta;
        }
    /// <summary>
    /// Clones the sub tokens.
    /// </summary>
    /// <param name="From">The start token.</param>
    /// <param name="To">The end token.</param>
    /// <returns></returns>
    public TokenList CloneSubTokens(int From, int To)
        {
        TokenList nest = new TokenList(this);
        // Both ends are inclusive, and each token is copied, so edits to the new list do not touch
        // this one. For example, From 2 and To 4 copy three tokens.
        for (; From <= To; ++From)
            {
            BasicToken bt = new BasicToken(Lista[From]);
            nest.Lista.Add(bt);
            }
        return nest;
        }
    /// <summary>
    /// Go to next item or prepare first item if not started
    /// </summary>
    /// <returns>true if found, and sets item pointer, false otherwise</returns>
    public bool NextTo()
        {
        nit++;
        if (nit < Lista.Count)
            {
            it = Lista[nit];
            return true;
            }
        return false;
        }
    /// <summary>
    /// Goes to next, and if not failed, checks whether its type matches
    /// </summary>
    /// <param name="stTyp">The st typ.</param>
    /// <returns></returns>
    public bool NextTo(STTokenType stTyp)
        {
        if (NextTo())
            {
            if (it.Typ != stTyp)
                {
                return false;
                }
            return true;
            }
        return false;
        }
    /// <summary>
    /// next to or predicates
    /// </summary>
    /// <param name="stTyp">The st typ.</param>
    /// <param name="what">The what.</param>
    /// <returns></returns>
    public bool NextTo(STTokenType stTyp, string what)
        {
        if (NextTo(stTyp))
            {
            if (it.Tekst.Equals(what, StringComparison.CurrentCultureIgnoreCase)) return true;
            return false;
            }
        return false;
        }
    /// <summary>
    /// Previouses to.
    /// </summary>
    /// <returns></returns>
    public bool PrevTo()
        {
        // Moving before the first token resets nit to 0 but leaves it on the token it was on, so
        // the next NextTo() moves to index 1.
        --nit;
        if ((nit >= 0) && (nit < Lista.Count))
            {
            it = Lista[nit];
            return true;
            }
        nit = 0;
        return false;
        }
    /// <summary>
    /// Peeks the next tekst.
    /// </summary>
    /// <returns></returns>
    public string PeekNextTekst()
        {
        int idxp = nit + 1;
        if (idxp < Lista.Count)
            {
            return Lista[idxp].Tekst;
            }
        return "";
        }
    /// <summary>
    /// Gets the safe list item.
    /// </summary>
    /// <param name="i">The id.</param>
    /// <returns></returns>
    public BasicToken GetSafeListItem(int i)
        {
        if ((i >= 0) && (i < Lista.Count)) return Lista[i];
        return null;
        }
    /// <summary>
    /// Adjusts to zero item.
    /// </summary>
    public bool AdjustToZeroItem()
        {
        nit = 0;
        if (nit < Lista.Count)
            {
            it = Lista[nit];
            return true;
            }
        it = null;
        return false;
        }
    /// <summary>
    /// Extracts the subpart of text
    /// </summary>
    /// <param name="Find">if set to <c>true</c> [find].</param>
    /// <param name="Delims">The delims.</param>
    /// <returns></returns>
    public TokenList ExtractPartTo(out bool Find, params string[] Delims)
        {
        Find = true;
        TokenList text = new TokenList(this);
        // Collection starts at the current token and stops at the first token whose text is in
        // Delims in any case, which is not copied, or at the end of the list, where Find becomes
        // false. It assumes it is not null.
        while (Find && (!STUtils.IsInStringArray(it.Tekst, Delims, StringComparison.CurrentCultureIgnoreCase)))
            {
            text.Lista.Add(new BasicToken(it));
            Find = NextTo();
            }
        return text;
        }
    /// <summary>
    /// Text of all token 
    /// </summary>
    /// <param name="WantsSpaces">if some items are properly spaced</param>
    /// <returns></returns>
    public String ToTextStr(bool WantsSpaces)
        {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < Lista.Count; ++i)
            {
            sb.Append(Lista[i].Tekst);
            if (WantsSpaces) sb.Append(' ');
            }
        return sb.ToString();
        }
    /// <summary>
    /// Determines whether this instance is simple single identifier.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance is simple single identifier; otherwise, <c>false</c>.
    /// </returns>
    [Obsolete]
    public bool IsSimpleSingleIdentifier()
        {
        if (Lista.Count == 1)
            {
            return Lista[0].Typ == STTokenType.ttIdentifier;
            }
        else
            {
            foreach (BasicToken x in Lista)
                {
                if (x.Typ == STTokenType.ttDelimiter)
                    {
                    if (x.Tekst.Equals(".")) continue;
                    else return false;
                    }
                else if (x.Typ != STTokenType.ttIdentifier) return false;
                }
            }
        return true;
        }
    /// <summary>
    /// Determines whether this instance is simple single identifier.
    /// </summary>
    /// <returns>
    /// <c>true</c> if this instance is simple single identifier; otherwise, <c>false</c>.
    /// </returns>
    public bool IsSimpleSingleIdentifierEx()
        {
        if (Lista.Count == 1)
            {
            return Lista[0].Typ == STTokenType.ttIdentifier;
            }
        else
            {
            foreach (BasicToken x in Lista)
                {
                // Unlike the older check, the dot here must have the operator type.
                if (x.Typ == STTokenType.ttOperator)
                    {
                    // Exception for this case -> identifiers with namespace
                    if (x.Tekst.Equals(".")) continue;
                    else return false;
                    }
                else if (x.Typ != STTokenType.ttIdentifier) return false;
                }
            }
        return true;
        }
    /// <summary>
    /// Reads a dotted name such as "A.B.C" starting at the current token. It returns false when a
    /// '.' is not followed by an identifier, and os then ends with the dot. On success the cursor
    /// is left on the first token after the name.
    /// </summary>
    public bool GetCurrentIdentifier(out string os)
        {
        StringBuilder sb = new StringBuilder();
        sb.Append(it.Tekst);
        if(!NextTo())
            {
            os = sb.ToString();
            return true;
            }
        if (it.Tekst.Equals("."))
            {
            while (it.Tekst.Equals("."))
                {
                sb.Append('.');
                if ((!NextTo()) || (it.Typ != STTokenType.ttIdentifier))
                    {
                    os = sb.ToString();
                    return false;
                    }
                sb.Append(it.Tekst);
                if (!NextTo())
                    {
                    os = sb.ToString();
                    return true;
                    }
                }
            }
        os = sb.ToString();
        return true;
        }
    /// <summary>
    /// Moves to first of previous important token, 
    /// returns false if failed
    /// </summary>
    /// <returns>
    ///   <c>true</c> if [prev important]; otherwise, <c>false</c>.
    /// </returns>
    public bool PrevImportant()
        {
        bool b = PrevTo();
        for(; b && ( (it.Typ == STTokenType.ttComment) || (it.Typ == STTokenType.ttWhiteSpace)); b=PrevTo());
        return b;
        }
    /// <summary>
    /// Nexts the important.
    /// </summary>
    /// <returns></returns>
    public bool NextImportant()
        {
        bool b = NextTo();
        for (; b && ((it.Typ == STTokenType.ttComment) || (it.Typ == STTokenType.ttWhiteSpace)); b = NextTo()) ;
        return b;
        }
    public bool StartImportant()
        {
        bool b = AdjustToZeroItem();
        // Begins with the first token; an empty list returns false at once, because
        // AdjustToZeroItem leaves it null then.
        for (; b && ((it.Typ == STTokenType.ttComment) || (it.Typ == STTokenType.ttWhiteSpace)); b = NextTo()) ;
        return b;
        }
    public bool SeekTo(STTokenType stopAt)
        {
        bool b;
        b = NextTo();
        for (; b && (stopAt != it.Typ); b = NextTo()) ;
        return b;
        }
    public bool SeekToEx(out STTokenType stoped, params STTokenType[] stopAt)
        {
        bool b;
        b = NextTo();
        stoped = STTokenType.ttUnknown;
        // stoped holds the type of the token last checked, including when the search runs off the
        // end. It stays ttUnknown only when no token followed.
        for (; b && (!STUtils.IsInTTArray(stopAt, (stoped = it.Typ))); b = NextTo()) ;
        
        return b;
        }
    /// <summary>
    /// Seeks to keywords.
    /// </summary>
    /// <param name="StopKeywords">The stop keywords.</param>
    /// <returns></returns>
    public bool SeekToKeywords(params string[] StopKeywords)
        {
        bool b;
        b = SeekTo(STTokenType.ttKeyword);
        // Each step jumps to the next keyword of any kind; the match on its text ignores case.
        for (; b && (!STUtils.IsInStringArray(it.Tekst, StopKeywords, StringComparison.InvariantCultureIgnoreCase)); b = SeekTo(STTokenType.ttKeyword)) ;
        return b;
        }
    /// <summary>
    /// Gets the tokens range.
    /// </summary>
    /// <param name="Dest">The dest.</param>
    /// <param name="FromIndex">From index.</param>
    /// <param name="ToIndex">To index.</param>
    public void GetTokensRange(TokenList Dest, int FromIndex, int ToIndex)
        {
        // ToIndex is exclusive. Tokens are added by reference, not copied, so Dest shares them
        // with this list.
        if (ToIndex > Lista.Count) ToIndex = Lista.Count;
        for (int i = FromIndex; i < ToIndex; ++i)
            Dest.Lista.Add(Lista[i]);
        }
    /// <summary>
    /// Peeks the next token or null if not exists
    /// </summary>
    /// <returns></returns>
    public BasicToken PeekNextToken()
        {
        int idxp = nit + 1;
        if (idxp < Lista.Count)
            {
            return Lista[idxp];
            }
        return null;
        }
    /// <summary>
    /// Sets the nit.
    /// </summary>
    /// <param name="newpos">The newpos.</param>
    /// <returns></returns>
    public bool SetNit(int newpos)
        {
        // Only the upper bound is checked; past the end, nit is moved but it keeps the previous
        // token.
        nit = newpos;
        if (nit < Lista.Count)
            {
            it = Lista[nit];
            return true;
            }
        return false;
        }
    /// <summary>
    /// Gets the source from offs.
    /// </summary>
    /// <param name="fromOffs">From offs.</param>
    /// <param name="toOffs">To offs.</param>
    /// <param name="linePrefix">The line prefix.</param>
    /// <param name="markIndicator">The mark indicator.</param>
    /// <param name="adjToLine">if set to <c>true</c> [adj to line].</param>
    /// <returns></returns>
    public string GetSourceFromOffs(int fromOffs, int toOffs, string linePrefix, char markIndicator, bool adjToLine)
        {
        if (SourceText == null) return null;
        // simple check, for security reason !
        if (fromOffs < 0) fromOffs = 0;
        // Clamping keeps the Append below within the array. fromOffs is clamped only from below,
        // and toOffs only from above.
        if (toOffs > SourceText.Length) toOffs = SourceText.Length;
        int t0 = fromOffs;
        int t1 = toOffs;
        // if Adjust tokens ranges to begining, or end of line.
        if (adjToLine)
            {
            // Move locators of run down to begining of line
            for (; (t0 > 0) && ((t0 >= SourceText.Length) || ((SourceText[t0] != '\n') && (SourceText[t0] != '\r'))); --t0) ;
            // After the backward scan t0 rests on a line break or at index 0; stepping past the
            // break starts the excerpt on the first character of the line.
            if ((t0 < SourceText.Length) && ((SourceText[t0] == '\n') ||
                (SourceText[t0] == '\r'))
                ) t0++;
            // Move locators of run up to end of line
            for (; t1 < SourceText.Length; ++t1)
                {
                if ((SourceText[t1] == '\n') ||
                    (SourceText[t1] == '\r')
                    ) break;
                }
            }
        StringBuilder sb = new StringBuilder();
        //Apprend whole source from given part
        sb.Append(SourceText, t0, t1 - t0);
        // check is the prefix and mark indicator are used, in this case literary
        // scan source taken from defined ranges
        if (!string.IsNullOrEmpty(linePrefix) || (markIndicator != 0))
            {
            // Counts the readed offset since error offset (adjusted earlier)
            int curr = 0;
            // The loop walks the selected source while curr tracks the matching position in sb,
            // which grows with every inserted prefix or marker, so curr runs ahead of tk - t0
            // after each insertion.
            int tk = t0;
            for (; tk < t1; curr++, tk++)
                {
                // Check the actual character 
                // If end of line occurs then insert a line prefix on next line
                switch (SourceText[tk])
                    {
                    case '\n':
                        // The prefix goes after the newline, so the next line starts with it; curr
                        // is then advanced past the inserted text so later inserts stay aligned.
                        sb.Insert(curr + 1, linePrefix);
                        curr += (linePrefix == null) ? 0 : linePrefix.Length;
                        break;
                    // A "\r\n" pair is consumed as one line break so only one prefix is inserted;
                    // a lone '\r' is also treated as a break.
                    case '\r':
                        // Check also dos-way --> /r/n
                        if (((tk + 1) < t1) && (SourceText[tk + 1] == '\n'))
                            {
                            ++tk; ++curr;
                            }
                        sb.Insert(curr + 1, linePrefix);
                        curr += (linePrefix == null) ? 0 : linePrefix.Length;
                        break;
                    default:
                        break;
                    }
                // Ask if error apppeared here, if error starts here insert the mark indicator in front of this
                // character..
                if (tk == fromOffs)
                    {
                    // The opening marker is placed before the character at fromOffs. With
                    // adjToLine false, t0 equals fromOffs, so the marker lands at the very start
                    // of the excerpt.
                    sb.Insert(curr, markIndicator);
                    curr++;
                    }
                // Ask if error ends here, insert the mark indicator after the charr
                if (tk == toOffs)
                    {
                    // The closing marker is placed in front of the character at toOffs, which is
                    // the first character past the range.
                    sb.Insert(curr, markIndicator);
                    curr++;
                    }
                }
            // Make sure that we are dode with run, if yes, then attach the indicator too
            if (tk == toOffs)
                {
                // When toOffs equals t1 the loop never reaches it, so the closing marker is
                // appended at the end instead. If the newline at toOffs was skipped as the second
                // half of "\r\n", neither branch places the marker.
                sb.Append(markIndicator);
                curr++;
                }
            }
        // if there is was a line prefix defined, add at the first line..
        if (!string.IsNullOrEmpty(linePrefix))
            {
            // The first line has no preceding newline, so its prefix is added last, at the front;
            // earlier offsets were computed without it.
            sb.Insert(0, linePrefix);
            }
        return sb.ToString();
        }
    }// eof TokenList

}// eof namespace
