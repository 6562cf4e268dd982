using System.Resources;
using System.Windows.Forms;

using PelleRa.STComp04;
using PelleRa.Public;

namespace PelleRa
{
    /// <summary>
    /// Points at an STIdentificator by line and position in the whole file and by position and line
    /// offset inside the referenced object.
    /// </summary>
    public class srifArgument
    {
        /// <summary>
        /// Obiekt do którego siê odwo³ujemy 
        /// </summary>
        public STIdentificator RefObject;

        /// <summary>
        /// Pe³ny numer linii
        /// </summary>
        public int LineNumberInWholeFile;

        /// <summary>
        /// Pe³ny numer pozycji w pliku
        /// </summary>
        public int FilePositionInWholeFile;

        /// <summary>
        /// Pozycja w obiekcie do którego siê referuje
        /// </summary>
        public int LinePositionInRefObject;

        /// <summary>
        /// Offset linii przechwycenia
        /// </summary>
        public int LineOffsetInLineRefObject;
    }
}
