/*
 * Checks whether text is a valid duration literal such as T#1h_30m, without computing its value.
 * TimeCheck normalizes the text, then looks for unit letters in the fixed order hours, minutes,
 * seconds, milliseconds, microseconds, nanoseconds. It accepts the text only if the units it finds
 * use it up to the end.
 */
using System;


namespace PelleRa.SFCEditor
{
    //Check date format validity
    public static class DataFormat 
    {        
        public static bool TimeCheck(string timeStr)
        {
            
            //Convert form the beginning
            bool ok = false;
            // Case is folded first so the T#/TIME# prefixes and unit letters match in any case;
            // only spaces are trimmed.
            string timeStr1 = timeStr.ToLower().TrimStart(' ');
            // usuniecie koncowych spacji
            string timeStr2 = timeStr1.TrimEnd(' '); 
            //Check time style
            if (timeStr2.StartsWith("t#")) timeStr2 = timeStr2.Substring(2);
            if (timeStr2.StartsWith("time#"))
            {
                timeStr2 = timeStr2.Substring(5);
            }
            //Remove '_'
            timeStr2 = timeStr2.Replace("_", "");
            //Change multipliers
            timeStr2 = timeStr2.Replace("ms", "v");
            timeStr2 = timeStr2.Replace("us", "u");
            timeStr2 = timeStr2.Replace("ns", "n");
            //Check if time symbol is correct
            int strPtr = 0;
            int idx = timeStr2.IndexOf('h');
            // A unit letter at index 0 has no number before it, so it is not treated as a unit
            // here.
            if (idx > 0)
            {
                double v;
                // double.TryParse uses the current culture and allows fractions; one failed number
                // rejects the whole string.
                ok = double.TryParse(timeStr2.Substring(strPtr, idx - strPtr), out v);
                if (ok == false) { return false; }
                strPtr = idx + 1;
            }
            else
            {
                idx = strPtr;
            }

            //Check minutes
            idx = timeStr2.IndexOf('m');
            if (idx > 0)
            {
                double v;
                ok = double.TryParse(timeStr2.Substring(strPtr, idx - strPtr), out v);
                if (ok == false) { return false; }
                strPtr = idx + 1;
            }
            else
            {
                idx = strPtr;
            }

           //Check seconds
           idx = timeStr2.IndexOf('s');
            if (idx > 0)
            {
                double v;
                ok = double.TryParse(timeStr2.Substring(strPtr, idx - strPtr), out v);
                if (ok == false) { return false; }
                strPtr = idx + 1;
            }
            else
            {
                idx = strPtr;
            }

            //Check milliseconds
            idx = timeStr2.IndexOf('v');
            if (idx > 0)
            {
                double v;
                ok = double.TryParse(timeStr2.Substring(strPtr, idx - strPtr), out v);
                if (ok == false) { return false; }
                strPtr = idx + 1;
            }
            else
            {
                idx = strPtr;
            }

            //Check microseconds
            idx = timeStr2.IndexOf('u');
            if (idx > 0)
            {
                double v;
                ok = double.TryParse(timeStr2.Substring(strPtr, idx - strPtr), out v);
                if (ok == false) { return false; }
                strPtr = idx + 1;
            }
            else
            {
                idx = strPtr;
            }

            //Check NanoSec
            idx = timeStr2.IndexOf('n');
            if (idx > 0)
            {
                double v;
                ok = double.TryParse(timeStr2.Substring(strPtr, idx - strPtr), out v);
                if (ok == false) { return false; }
                strPtr = idx + 1;
            }
            else
            {
                idx = strPtr;
            }
            //time read correctly?
            if ((strPtr < 2) || (strPtr < timeStr2.Length))
            {
                return false;
            }
            // ok is true whenever the end check passes, since every failed parse already returned.
            return ok;
        }
    }
}
