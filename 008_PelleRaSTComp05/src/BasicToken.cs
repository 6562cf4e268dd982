using System;

namespace PelleRa.STComp05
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
        /// <summary>
        /// Set by type detection. The IsXxxConst methods expect it to be non-null.
        /// </summary>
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
            Tekst = CopyFrom.Tekst;
            Typ = CopyFrom.Typ;
            Pozycja = CopyFrom.Pozycja;
            BuildInTypeName = CopyFrom.BuildInTypeName;
            LiniaKodu = CopyFrom.LiniaKodu;

        }
        public bool IsStringConst()
        {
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
}
