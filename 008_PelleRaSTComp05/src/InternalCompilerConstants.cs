/*
 * Names and markers shared by the code generator, plus a comparison of dotted version strings.
 */
namespace PelleRa.STComp05
{
    internal static class InternalCompilerConstants
    {
        internal const string ArrayWalkerConst = "?ARRWLK";
        internal const string ArrayCounterConst = "?ARRCNT";
        internal const string ArraySizeElConst = "?ARRSIZ";
        internal const string ArrayDPTRIndConst = "?ARRDPT";
        internal const string IFControlVariable = "?IF?CTL";
        /// <summary>
        /// Passed to GetSourceFromOffs as the line prefix; VMInstrList strips this many characters
        /// from source lines when laying out the listing.
        /// </summary>
        internal const string BeginLineOfEmbeddedSource = ";!!!!";
        internal const char IndicatorCharacterTrans = '■';
        internal const string GlobalInitPointerConst = "?GIP";
        public static string ReqWMVerConf = "2.5.0";

        /// <summary>
        /// Compares numeric parts left to right, skipping empty parts and reading non-numeric ones
        /// as 0. It returns -1 when s1 is higher, 1 when s2 is higher and 0 otherwise. "2.5.0"
        /// against "2.10" gives 1 because 5 &lt; 10, and "2.5" against "2.5.1" gives 0 because
        /// comparison stops at the shorter list.
        /// </summary>
        public static int CompareVersions(string s1, string s2)
        {
            string[] v1 = s1.Trim().Split('.');
            string[] v2 = s2.Trim().Split('.');

            int retr = 0;
            int cnt1, cnt2;
            int vs1, vs2;
            for (cnt1 = 0, cnt2 = 0; (retr == 0) && (cnt1 < v1.Length) && (cnt2 < v2.Length); )
            {
                if (v1[cnt1] == null || v1[cnt1].Length == 0)
                {
                    cnt1++;
                }
                else if (v2[cnt2] == null || v2[cnt2].Length == 0)
                {
                    cnt2++;
                }
                else
                {
                    if (!int.TryParse(v1[cnt1], out vs1))
                    {
                        vs1 = 0;
                    }

                    if (!int.TryParse(v2[cnt2], out vs2))
                    {
                        vs2 = 0;
                    }

                    if (vs1 > vs2) retr = -1;
                    else if (vs2 > vs1) retr = 1;
                    else retr = 0;
                    cnt1++;
                    cnt2++;
                }
            }
            return retr;
        }
    }
}
