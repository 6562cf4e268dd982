/*
 * Pairs a variable name with a value, both strings, and ToString renders them as "X = 1" for
 * Variable "X" and Value "1".
 */
using PelleRa.Public;

namespace PelleRa.GraphicEditor.Classes
{
    public class SafeStateValue
    {
        public string Variable { get; set; }
        public string Value    { get; set; }

        public override string ToString()
        {
            return string.Format("{0} = {1}",
                                 Variable,
                                 Value);
        }
    }
}
