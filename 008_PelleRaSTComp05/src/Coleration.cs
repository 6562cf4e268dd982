/*
 * Pairs a text with a repeat count, tests for a single repeat of a text of two or more characters,
 * and formats the count first.
 */
namespace PelleRa.STComp05
{
    public class Coleration
    {
        public string ColerText;
        public int ColerRepeat;
        public Coleration(string CT, int Rt)
        {
            ColerText = CT;
            ColerRepeat = Rt;
        }
        public bool IsSingle()
        {
            return ColerRepeat == 1 && ColerText.Length >= 2;
        }
        public override string ToString()
        {
            // For example, text "ab" with count 3 gives "3×ab".
            return string.Format("{0}×{1}", ColerRepeat, ColerText ?? "#null");
        }
    }
}
