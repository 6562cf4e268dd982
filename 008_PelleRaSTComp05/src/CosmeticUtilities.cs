/*
 * Keeps a tree of named compiler identifiers and looks members up in it. Each STIdentifier holds a
 * member list and a parent link. RegisterMemberEx appends a child and sets its parent, so PNazwa
 * can build a dotted name by walking up the parents. The lookups match names without regard to
 * case. Registering a name that already exists fails and reports an error, except for a namespace,
 * whose children are moved under the new entry. Tree walks collect nodes in pre-order, BrowseIdent
 * resolves a name through the parent chain and then the global root, and GetOptMemberVarOrder
 * splits member variables by an overlay map.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using PelleRa.Public;

namespace PelleRa.STComp05
{
    [Serializable()]
    public class PelleRa_OutOfMemoryException : OutOfMemoryException
    {
        public PelleRa_OutOfMemoryException() { }
        public PelleRa_OutOfMemoryException(string message) : base(message) { }
        public PelleRa_OutOfMemoryException(string message, Exception inner) : base(message, inner) { }
        protected PelleRa_OutOfMemoryException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }


    [Serializable()]
    public abstract class STIdentifier
    {
        /// <summary>
        /// Children of this node; RegisterMemberEx sets each child's ParentObject to this node. The
        /// name lookups expect the list to exist, while MembersCount, GetMember, QueryMemberType,
        /// the tree walks and MembersClear also accept null.
        /// </summary>
        protected List<STIdentifier> fMemberList;
        public AllocStatus fAllocated;
        protected STIdentifier fParentObject;
        public STVarLocale fMemLocale;

        //Zmienne publiczne
        public string Nazwa;
        public int fSrcLineOffset;                      //Linia oznaczeni (zwykle Deklaracji Zmiennej)
        public SrcCodeInfo fSourceCodeInfo;

        public VMInstrList fInitCode;			        //VM code of variable declaration and initialization
        public VMInstrList fBodyCode;

        public string UserComment;                      // Komentarz na prawo do deklaracji lub pod
        protected STTypeCat fTypeCat;					//Podstawowa kategoria typu identyfikatora
        public int fAllocSize;
        protected bool Extendable;
        public TokenList fInitTokens;                  // SERIALIZE
        public SupportedLanguage SourceLanguage;
        public List<GroupMembership> Group;
        public string VirtualFolder;

        public bool HasSourceCode
        {
            get { return (fSourceCodeInfo != null); }
        }

        public int MembersCount
        {
            get
            {
                return fMemberList == null ? 0 : fMemberList.Count;
            }
        }

        /// <summary>
        /// Returns null for an index at or past the end, or when there is no member list.
        /// </summary>
        public STIdentifier GetMember(Int32 indeks)
        {
            return ((fMemberList != null) && (indeks < fMemberList.Count)) ? fMemberList[indeks] : null;
        }

        /// <summary>
        /// Qualified dotted name, built by recursing up the parents. A parent whose qualified name
        /// is empty adds nothing, so an unnamed root with child A and grandchild B gives A.B.
        /// </summary>
        public string PNazwa
        {
            get
            {
                STIdentifier ParentObj;

                ParentObj = fParentObject;
                if (ParentObj == null)
                {
                    return Nazwa;
                }
                else
                {
                    string PObjName = ParentObj.PNazwa;
                    if (string.IsNullOrEmpty(PObjName))
                    {
                        return Nazwa;
                    }
                    return string.Format("{0}.{1}", PObjName,Nazwa);
                }
            }
        }

        public STIdentifier ParentObject
        {
            get
            {
                return fParentObject;
            }
            set
            {
                fParentObject = value;
            }
        }

        public virtual STTypeCat TypeCat
        {
            get { return fTypeCat; }
        }
        public bool RegisterMember(STIdentifier RegIdent)
        {
            return RegisterMemberEx(RegIdent, null, 0);
        }

        /// <summary>
        /// Adds RegIdent as a child unless a member with the same name, compared without case,
        /// already exists. Passing a null error list, as RegisterMember does, suppresses the
        /// redeclaration report, but the call still returns false.
        /// </summary>
        public bool RegisterMemberEx(STIdentifier RegIdent, LocationList error, int CodeLine)
        {
            STIdentifier found;
            found = QueryMemberName(RegIdent.Nazwa);
            if (found == null)
            {
                fMemberList.Add(RegIdent);
                RegIdent.ParentObject = this;
                return true;
            }
            else
            {
                // Allow namespaces because they can be joined by other compiled sources 
                if (found.TypeCat==STTypeCat.tcNamespace)
                {
                    // The existing namespace is replaced by RegIdent and its children are moved
                    // across and re-parented. RegIdent takes the last place in the list, not the
                    // old entry's place.
                    fMemberList.Remove(found);
                    // Add all sub-elements of image one to real one
                    if (found.fMemberList !=null)
                    {
                        foreach (STIdentifier item in found.fMemberList)
                        {
                            RegIdent.fMemberList.Add(item);
                            item.ParentObject = RegIdent;
                        }
                    }

                    fMemberList.Add(RegIdent);
                    RegIdent.ParentObject = this;
                    return true;
                }

                // The error goes at CodeLine, and the hint names the earlier declaration's
                // qualified name at its fSrcLineOffset.
                if (error != null)
                {
                    error.ReportStandardError(CodeLine, STStandardErrors.rpErrNameRedeclaration, RegIdent.Nazwa);
                    error.ReportHint(found.fSrcLineOffset, string.Format(Messages.Parser_H00D, found.PNazwa));
                }
                return false;
            }
        }

        /// <summary>
        /// Linear, case-insensitive search; the first match wins and null entries are skipped.
        /// </summary>
        public STIdentifier QueryMemberName(string MemberName)
        {
            foreach (STIdentifier item in fMemberList)
            {
                if ((item != null) && (item.Nazwa.Equals(MemberName, StringComparison.OrdinalIgnoreCase)))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Same as QueryMemberName, but an STFunNames entry is replaced by its first member.
        /// </summary>
        public STIdentifier QueryMemberNameEx(string MemberName)
        {
            foreach (STIdentifier item in fMemberList)
            {
                if ((item != null) && (item.Nazwa.Equals(MemberName, StringComparison.OrdinalIgnoreCase)))
                {
                    if (item is STFunNames)
                    {
                        return item.fMemberList[0];
                    }
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// True when no member other than SkipIdent has the name, so an identifier passed as
        /// SkipIdent does not clash with its own entry.
        /// </summary>
        public bool UniqueMemberName(string MemberName, STIdentifier SkipIdent)
        {
            foreach (STIdentifier item in fMemberList)
            {
                if ((item != SkipIdent) && (item.Nazwa.Equals(MemberName, StringComparison.OrdinalIgnoreCase)))
                {
                    return false; //Redeklaracja zmiennej
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves a dotted path one segment at a time from this node. For A.B.C, A is looked up
        /// here, B in A and C in B; any missing segment yields null.
        /// </summary>
        public STIdentifier GetIdentifierByName(string sPNazwa)
        {
            if (string.IsNullOrEmpty(sPNazwa))
            {
                return null;
            }
            String[] NameSpl = sPNazwa.Split('.');
            STIdentifier CNode = null;
            Int32 Indx = 0;

            CNode = this.QueryMemberName(NameSpl[Indx++]);
            while ((CNode!=null) && (Indx<NameSpl.Length))
            {
                CNode = CNode.QueryMemberName(NameSpl[Indx++]);
            }
            return CNode;
        }

        /// <summary>
        /// Path lookup through QueryMemberNameEx, so a function-group segment steps into its first
        /// member.
        /// </summary>
        public STIdentifier GetIdentifierByNameEx(string sPNazwa)
        {
            if (string.IsNullOrEmpty(sPNazwa))
            {
                return null;
            }
            String[] NameSpl = sPNazwa.Split('.');
            STIdentifier CNode = null;
            Int32 Indx = 0;

            CNode = this.QueryMemberNameEx(NameSpl[Indx++]);
            while ((CNode != null) && (Indx < NameSpl.Length))
            {
                CNode = CNode.QueryMemberNameEx(NameSpl[Indx++]);
            }
            return CNode;
        }


        /// <summary>
        /// Finds a member whose name matches without case and whose category is one of MemberTypes,
        /// as judged by CPD_Objs.HasRequiedType.
        /// </summary>
        public STIdentifier QueryMemberNameAndType(string MemberName, params STTypeCat[] MemberTypes)
        {
            foreach (STIdentifier item in fMemberList)
            {
                if (item.Nazwa.Equals(MemberName, StringComparison.OrdinalIgnoreCase) && 
                    CPD_Objs.HasRequiedType(item.TypeCat, MemberTypes))
                {
                    return item;
                }
            }
            return null;
        }

        public bool UnregisterElement(STIdentifier ident)
        {
            return fMemberList.Remove(ident);
        }

        /// <summary>
        /// Strips the leading segments that PNazwa shares with CPrefix, compared with
        /// current-culture rules. With prefix A.B and PNazwa A.B.C the result is C; if every
        /// segment matches and nothing is left, the full PNazwa is returned instead.
        /// </summary>
        public string RNazwa(string CPrefix)
        {
            string[] xxP = CPrefix.Split('.');
            string[] ObjP = PNazwa.Split('.');
            int CNm = 0;
            while ((CNm < xxP.Length) && (CNm < ObjP.Length) && (xxP[CNm].Equals(ObjP[CNm], StringComparison.CurrentCultureIgnoreCase)))
            {
                CNm++;
            }
            int eln = ObjP.Length - CNm;
            return eln > 0 ? string.Join(".", ObjP, CNm, eln) : PNazwa;
        }

        /// <summary>
        /// Moves what the parser collected into the tree. Extra types go into the global namespace
        /// named by the parser's current prefix or by this node's own prefix, then the parsed
        /// variables become members of this node. The first failure ends the call with the lists
        /// uncleared; they are cleared only when AfterAddClearList is set and all their entries
        /// were added.
        /// </summary>
        public bool MergeVariablesForObject(STParser.ParserArguments parg,bool AfterAddClearList, bool UsePrefix)
        {
            if (parg.HasDefinedQuietTypes)
            {
                string NPrefix;
                if(UsePrefix)
                {
                    NPrefix = parg.CurrentPrefix;
                }
                else
                {
                    NPrefix = STUtils.GetPrefixForName(PNazwa);
                }

                foreach (STAbstractType ddt in parg.OtherTypes)
                {
                    if (!parg.GlobalRoot.RegisterMemberInNamespace(NPrefix, ddt))
                    {
                        // Returns what ReportError gives; the remaining types and all variables
                        // are left unprocessed.
                        return parg.Errors.ReportError(string.Format(Messages.Parser_E1D1, ddt.PNazwa));
                    }
                }

                if(AfterAddClearList)
                {
                    parg.OtherTypes.Clear();
                }
            }
            if (parg.HasDefinedVariables)
            {
                foreach (STVariable item in parg.ParsedVars)
                {
                    if (!RegisterMemberEx(item, parg.Errors, item.fSrcLineOffset))
                    {
                        return false;
                    }
                }
                if (AfterAddClearList)
                {
                    parg.ParsedVars.Clear();
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a new list, empty when there are no members, holding only the direct children
        /// whose category is allowed.
        /// </summary>
        public List<STIdentifier> QueryMemberType(params STTypeCat[] AllowTypes)
        {
            List<STIdentifier> c = new List<STIdentifier>();
            if (fMemberList != null)
            {
                foreach (STIdentifier item in fMemberList)
                {
                    if (CPD_Objs.HasRequiedType(item.TypeCat, AllowTypes))
                    {
                        c.Add(item);
                    }
                }
            }
            return c;
        }

        /// <summary>
        /// Pre-order walk that adds each node whose runtime type equals one of ObjTyp exactly, so
        /// subclasses of a listed type do not match.
        /// </summary>
        public void TreeSearchToLinearList(List<STIdentifier> result, params Type[] ObjTyp)
        {
            Type Typ = GetType();
            foreach (var item in ObjTyp)
            {
                if (item==Typ)
                {
                    result.Add(this);
                    break;
                }
            }
            if (fMemberList != null)
            {
                foreach (STIdentifier child in fMemberList)
                {
                    child.TreeSearchToLinearList(result, ObjTyp);
                }
            }
        }

        /// <summary>
        /// Pre-order walk matching on TypeCat, which subclasses may override.
        /// </summary>
        public void TreeQueryOfTypeCat(List<STIdentifier> result, params STTypeCat[] ObjTyp)
        {
            STTypeCat Typ = this.TypeCat;
            foreach (var item in ObjTyp)
            {
                if (item == Typ)
                {
                    result.Add(this);
                    break;
                }
            }
            if (fMemberList != null)
            {
                foreach (STIdentifier child in fMemberList)
                {
                    child.TreeQueryOfTypeCat(result, ObjTyp);
                }
            }
        }

        /// <summary>
        /// Adds a node only when its Nazwa also equals name under current-culture case-insensitive
        /// comparison. Children are searched whether or not this node matched.
        /// </summary>
        public void TreeQueryOfTypeCatWithName(string name, List<STIdentifier> result, params STTypeCat[] ObjTyp)
        {
            STTypeCat Typ = this.TypeCat;
            if (Nazwa.Equals(name, StringComparison.CurrentCultureIgnoreCase))
            {
                foreach (var item in ObjTyp)
                {
                    if (item == Typ)
                    {
                        result.Add(this);
                        break;
                    }
                }
            }
            if (fMemberList != null)
            {
                foreach (STIdentifier child in fMemberList)
                {
                    child.TreeQueryOfTypeCatWithName(name, result, ObjTyp);
                }
            }
        }

        /// <summary>
        /// Adds this node and then all descendants in pre-order.
        /// </summary>
        public void TreeToLinearList(List<STIdentifier> result)
        {
            result.Add(this);
            if (fMemberList != null)
            {
                foreach (STIdentifier child in fMemberList)
                {
                    child.TreeToLinearList(result);
                }
            }
        }

        public void MembersClear()
        {
            if (fMemberList != null)
            {
                fMemberList.Clear();
            }
        }

        /// <summary>
        /// Resolves IdName outward. A hit in this node's own members gives lDirectIdent, and the
        /// nearest ancestor holding the name gives lLocal. Otherwise the global root decides: kind
        /// 0 keeps lGlobal, 2 gives lStdMemberCall and any other value gives lGlobalNamespace, and
        /// the identifier returned is whatever QueryGlobalNameType gives.
        /// </summary>
        public STIdentifier BrowseIdent(string IdName, IdentRoot Global, out int Local)
        {
            STIdentifier lsX;
            lsX = QueryMemberName(IdName);
            if (lsX!=null)
            {
                Local = (int)STVarLocale.lDirectIdent;
                return lsX;
            }
            Local = (int)STVarLocale.lLocal;
            lsX = ParentObject;
            // Stops at the first ancestor that has the name; that ancestor is then queried again
            // to return the member.
            while ((lsX!=null) && (lsX.QueryMemberName(IdName) == null))
            {
                lsX = lsX.ParentObject;
            }
            if (lsX!=null)
            {
                return lsX.QueryMemberName(IdName);
            }
            Local = (int)STVarLocale.lGlobal;
            int xjk;
            lsX = Global.QueryGlobalNameType(IdName,out xjk);
            switch (xjk)
            {
            case 0:
                break;
            case 2:
                Local = (int)STVarLocale.lStdMemberCall;
                break;
            default:
                Local = (int)STVarLocale.lGlobalNamespace;
                break;
            }
            return lsX;
        }

        public List<STIdentifier> Members
        {
            get { return fMemberList; }
        }

        /// <summary>
        /// Throws ArgumentException unless this object implements STIOptimizeAbility. Member
        /// variables that are mergeable and found in the overlay map go to hv; all other variables
        /// are returned in member order, and non-variable members are left out.
        /// </summary>
        public List<STVariable> GetOptMemberVarOrder(out List<STVariable> hv)
        {
            STVariable var;
            STIOptimizeAbility opti = (this as STIOptimizeAbility);
            if (opti != null)
            {
                List<STVariable> ord = new List<STVariable>();
                VarOvrMappingNode<VarOvrMappingStub> pomap = opti.GetOptOverlayMap();
                hv = new List<STVariable>();
                for (int i = 0; i < fMemberList.Count; i++)
                {
                    var = fMemberList[i] as STVariable;
                    if (var != null)
                    {
                        if(
                            CPD_Objs.HasBitSet(var.VarVisibility, STVariable.vvMergeableVariable) &&
                            (pomap.FindVariable(var) != null)
                          )
                        {
                            hv.Add(var);
                        }
                        else
                        {
                            ord.Add(var);
                        }
                    }
                }
                return ord;
            }
            else
            {
                throw new ArgumentException("Object does not implement PelleRa.STComp05.STIOptimizeAbility", "this");
            }
        }
    }
}
