using System;
using System.Windows.Forms;


using PelleRa.STComp05;

namespace PelleRa.STComp04
{
	/// <summary>
	/// Klasa generyczna dla wszystkich modu³ów jêzyka ST
	/// </summary>
	public abstract class STIdentificator: CPD_Objects.CPD_Objs
	{
		public string					PNazwa;
    public string					Nazwa {get {return LNazwa;}}
    public string         LNazwa 
    { 
      get
      {
        // The short name is the last dot-separated segment, so "A.B.C" gives "C".
        string [] fields = PNazwa.Split(new char[] {'.'});
        if (fields.Length > 0)
          return fields[fields.Length - 1];
        else
          return PNazwa;
      } 
      set
      {
        // Only the last segment is replaced and the rest are rejoined with dots, so "A.B.C" set to
        // "X" becomes "A.B.X".
        string [] fields = PNazwa.Split(new char[] {'.'});
        if (fields.Length > 0)
        {
          fields[fields.Length - 1] = value;
          PNazwa = fields[0];
          for (int i = 1; i < fields.Length; i++)
            PNazwa = string.Format("{0}.{1}", PNazwa, fields[i]);
        }
        else
          PNazwa = value;
      }
    }

    /// <summary>
    /// The leading segments shared with CPrefix are stripped, comparing case-insensitively. For
    /// example, prefix "Lib.Pkg" and PNazwa "Lib.Pkg.Fun" give "Fun". If every segment of PNazwa
    /// matches, the full PNazwa is returned instead of an empty string.
    /// </summary>
    public string RNazwa(string CPrefix)
    {
      string[] cp = CPrefix.Split(new char[] { '.' });
      string[] pn = PNazwa.Split(new char[] { '.' });
      int j;
      for (j = 0; (j < cp.Length) && (j < pn.Length); ++j)
        if (!cp[j].Equals(pn[j], StringComparison.CurrentCultureIgnoreCase))
          break;
      int cnt = pn.Length - j;
      if (cnt == 0)
        return this.PNazwa;
      return string.Join(".", pn, j, cnt);
    }

		public STVarLocale	MemLocCalc;
		public int AllocBytes;

		public STTypeCat TypeCat;
		/// <summary>
		/// Je¿eli zauwa¿ono pochodzenie ze Ÿród³a w XML, to wystawiona jest ta flaga.
		/// Usuniêcie definicji w XML nie powinno prowadziæ do usuniêcia ze Ÿród³a Makroinstrukcji
		/// </summary>
		public bool CrFrXMLSrc;

		/// <summary>
		/// Pe³na ciêciwa, wielosegmentowa, fizycznej klawiatury systemowej.
		/// Mo¿e byæ pusta, gdy obiekt nie ma ustalonej reprezentacji na klawiaturze.
		/// </summary>
		public string PhysCodeKbd;

		/// <summary>
		/// Identyfikator obslugi dla danego edytora, w glownej bibliotece View
		/// Jezeli jest pusty - brak ogle - edytora na zewnatrz. Uzywane przez POU, TYPY
		/// </summary>
		public string EditorCompilerGUID;

		public string EditorSupportData;

		public string VirtualFolder;


    public bool IsCompiled;

    public string UserComment;

    public virtual string DumpData()
    {
      return string.Format("Klasa '{0}' nie implementuje metody wirutalnej DumpData()",
        GetType().ToString());
    }

    /// <param name="src">¯rodek przypisania</param>
    public override void Assign(CPD_Objects.CPD_Objs src, int Flags)
    {
      // Only the fields below are copied. TypeCat, the editor fields, VirtualFolder, UserComment
      // and the XML-origin-independent data keep their own values. MemLocCalc is shared by
      // reference.
      STIdentificator isrc = src as STIdentificator;
      if (isrc == null)
        throw new Exception("Try to assign non STIdentificator to STIdentificator");
      this.AllocBytes = isrc.AllocBytes;
      this.CrFrXMLSrc = isrc.CrFrXMLSrc;
      this.dwNonSvdReserved = isrc.dwNonSvdReserved;
      this.dwSvdReserved = isrc.dwSvdReserved;
      this.ExtensionClass = isrc.ExtensionClass;
      this.IsCompiled = isrc.IsCompiled;
      this.MemLocCalc = isrc.MemLocCalc;
      this.ParentCPD_Objs = isrc.ParentCPD_Objs;
      this.PhysCodeKbd = isrc.PhysCodeKbd;
      this.PNazwa = isrc.PNazwa;
    }
    /// <summary>
    /// By default there are no members, so every lookup returns null.
    /// </summary>
    public virtual STIdentificator GetMember(string LName, bool LinkLevel)
    {
      return null;
    }
  }

  /// <summary>
  /// Klasa generyczna - specjalna gdy wspólny kod inicjalizacji i listy referencj  
  /// kolekcji dzieci
  ///   wewntêtrznych. Dotyczy obiektów POU i Funkcji typu Strukturalnego
  /// </summary>
  public abstract class STBinder: STIdentificator
  {
    public VMInstrList InitCode; // Kod do zainicjowania zmiennych modu³u
    public IdentifierList Members; // lista referencji obiektów wewn. modu³u/funkcji strukt.

    /// <param name="src">¯rodek przypisania</param>
    public override void Assign(CPD_Objects.CPD_Objs src, int Flags)
    {
      // The base fields are assigned first. InitCode and Members are then shared by reference with
      // the source.
      STBinder isrc = src as STBinder;
      if (isrc == null)
        throw new Exception("Try to assign non STBinder to STBinder");
      base.Assign(src, Flags);
      this.InitCode = isrc.InitCode;
      this.Members = isrc.Members;
    }
  }
}
