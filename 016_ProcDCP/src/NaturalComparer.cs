/*
 * Orders Variables by ShortName so that embedded numbers compare by value, putting Var9 before
 * Var10. Each name is split once into alternating text and digit runs and cached in table. Compare
 * walks the two part arrays in step, and PartCompare settles the first pair that differs. Compare
 * must not run after Dispose, which sets the cache to null.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ProcDCP
{
    /* Alphanumeric string comparer for better list soring. */
    public class NaturalComparer : Comparer<Variable>, IDisposable
    {
        Dictionary<String, String[]> table;
        bool descending;

        /* Sorting direction */
        public NaturalComparer(bool descending)
        {
            this.descending = descending;
            table = new Dictionary<string, string[]>();
        }

        public void Dispose()
        {
            table.Clear();
            table = null;
        }

        public override int Compare(Variable v1, Variable v2)
        {
            /* uses the shortname - last part after '.'. */
            String fileName1 = v1.ShortName;
            String fileName2 = v2.ShortName;

            /* faster for sorted lists */
            if (fileName1 == fileName2)
                return 0;

            String[] parts1;
            if (!table.TryGetValue(fileName1, out parts1))
            {
                // Spaces are removed, and the capturing group keeps digit runs in the result, so
                // "Var 10a" becomes "Var", "10", "a"; the cache key is still the unstripped name.
                parts1 = Regex.Split(fileName1.Replace(" ", ""), "([0-9]+)");
                table.Add(fileName1, parts1);
            }

            String[] parts2;
            if (!table.TryGetValue(fileName2, out parts2))
            {
                parts2 = Regex.Split(fileName2.Replace(" ", ""), "([0-9]+)");
                table.Add(fileName2, parts2);
            }

            for (int i = 0; i < parts1.Length && i < parts2.Length; i++)
            {
                if (parts1[i] != parts2[i])
                {
                    return (descending ? -1 : 1) * PartCompare(parts1[i], parts2[i]);
                }
            }

            // When all shared parts are equal, the name with fewer parts sorts first in ascending
            // order.
            if (parts2.Length > parts1.Length)
            {
                return descending ? 1 : -1;
            }

            if (parts1.Length > parts2.Length)
            {
                return descending ? -1 : 1;
            }

            return 0;
        }

        private static int PartCompare(String left, String right)
        {
            int x, y;
            // Digit runs compare as integers, so 9 sorts before 10. A text part, or a digit run
            // too large for Int32, falls back to culture-aware string comparison.
            if (!Int32.TryParse(left, out x))
                return left.CompareTo(right);

            if (!Int32.TryParse(right, out y))
                return left.CompareTo(right);

            return x.CompareTo(y);
        }
    }
}
