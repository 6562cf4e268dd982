/*
 * Converts between absolute paths and short forms that start with a named prefix: "$Name" for
 * entries of the ApplicationVariables dictionary and "%Name%" for process environment variables.
 * Folding finds the variable whose value covers the most leading path segments and replaces that
 * prefix; unfolding looks the name up again and puts the value back. Paths are split into segments
 * at Path.DirectorySeparatorChar. ApplicationVariables has to be assigned before the
 * application-variable methods run, because they enumerate it directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace PelleRa.STComp05
{
    public class FileNameConvert
    {
        /// <summary>
        /// Maps a variable name to an absolute folder path; read by FoldToApplicationVariable and
        /// UnfoldApplicationVariable.
        /// </summary>
        public Dictionary<string, string> ApplicationVariables;
        #region Path operations convert
        // Function return split (string).
        // result is string[]
        public string[] SafeSplit(String we)
        {
            // Null or empty input gives null, which the fold methods then return as is.
            if (string.IsNullOrEmpty(we)) return null;
            return we.Split(Path.DirectorySeparatorChar);
        }
        // Fold absolute path to relative use variables.
        // return new String or null value.
        //Return result:
        //      "" - when result is empty.
        //      <path> - typical use
        public string FoldToApplicationVariable(string sName)
        {
            // Compares each variable value segment by segment, ignoring case, against the leading
            // segments of sName. A value counts only if all its segments match, and the value with
            // the most segments wins, with ties keeping the first found. Example on Windows: PRJ =
            // C:\Work\Proj and sName C:\Work\Proj\src\a.st match three segments and give
            // $PRJ\src\a.st. The remainder is cut at the character length of the stored value.
            string SrcVal = String.Empty;
            string VarName = String.Empty;
            int NextVal = 0;
            int nCnt;
            int FolderLevel = 0;
            string[] PathBody = SafeSplit(sName);
            string[] have_variable;
            // nullpointer reference test.
            if (PathBody == null)
            {
                return null;
            }
            // foreach key of paths (key is name, field is value)
            foreach (KeyValuePair<string, string> GrupPath in ApplicationVariables)
            {
                have_variable = GrupPath.Value.Split(Path.DirectorySeparatorChar);

                if (have_variable.Length <= PathBody.Length)
                {
                    NextVal = 0;
                    // foreach part path with sName.
                    for (nCnt = 0; nCnt < have_variable.Length; nCnt++)
                    {
                        if (String.Compare(have_variable[nCnt], PathBody[nCnt], StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            NextVal++;
                        }
                        else
                        {
                            NextVal = 0;
                            break;
                        }
                    }
                    // Requiring NextVal > FolderLevel keeps the deepest match so far. FolderLevel
                    // 0 after the loop means nothing matched, and sName comes back unchanged.
                    if ((NextVal == have_variable.Length) && (NextVal > FolderLevel))
                    {
                        VarName = GrupPath.Key;
                        SrcVal = GrupPath.Value;
                        FolderLevel = NextVal;
                    }
                }
            }
            // translate file name (returned result as relative path).
            if (FolderLevel != 0)
            {
                return "$" + VarName + sName.Substring(SrcVal.Length, sName.Length - SrcVal.Length);
            }
            else
            {
                return sName;
            }

        }
        /// <summary>
        /// Uses the same segment matching over the process environment and produces "%NAME%" plus
        /// the rest; with TEMP = C:\Tmp, C:\Tmp\x.st becomes %TEMP%\x.st. Every variable is tried,
        /// so one whose value is just C: matches one segment and is chosen only when no value
        /// matches deeper.
        /// </summary>
        public string FoldToEnviromentVariable(string we)
        {
            string DVal = String.Empty;
            string DName = String.Empty;
            int NextVal = 0;
            int nCnt;
            int FolderLevel = 0;
            string[] PathBody = SafeSplit(we);
            string[] have_variable;
            IDictionary evas;
            // nullpointer reference test.
            if (PathBody == null)
            {
                return null;
            }

            evas = Environment.GetEnvironmentVariables();
            foreach (DictionaryEntry GrupPath in evas)
            {
                have_variable = GrupPath.Value.ToString().Split(Path.DirectorySeparatorChar);

                if (have_variable.Length <= PathBody.Length)
                {
                    NextVal = 0;
                    // foreach part path with sName.
                    for (nCnt = 0; nCnt < have_variable.Length; nCnt++)
                    {
                        if (string.Compare(have_variable[nCnt], PathBody[nCnt], StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            NextVal++;
                        }
                        else
                        {
                            NextVal = 0;
                            break;
                        }
                    }
                    if ((NextVal == have_variable.Length) && (NextVal > FolderLevel))
                    {
                        DName = GrupPath.Key.ToString();
                        DVal = GrupPath.Value.ToString();
                        FolderLevel = NextVal;
                    }
                }
            }
            // translate file name (returned result as relative path).
            if (FolderLevel != 0)
            {
                return "%" + DName + "%" + we.Substring(DVal.Length, we.Length - DVal.Length);
            }
            else
            {
                return we;
            }
        }
        #endregion
        #region Unfold (external to internal representation) operations

        /// <summary>
        /// Strips one pair of surrounding quotes, then expands a leading "$Name" case-insensitively
        /// with Path.Combine. $PRJ\src\a.st with PRJ = C:\Work\Proj gives C:\Work\Proj\src\a.st,
        /// and $PRJ alone gives the value itself. Input not starting with '$' comes back without
        /// its quotes, and a name with no entry returns the input exactly as it was passed in.
        /// </summary>
        public string UnfoldApplicationVariable(string wy)
        {
            int nIn = 0;
            int nOut = 0;
            string vName = "";
            string vPath = "";
            string actPath = wy;
            if (string.IsNullOrEmpty(wy)) return wy;
            if (wy.StartsWith("\"") && wy.EndsWith("\"")) wy = wy.Substring(1, wy.Length - 2);
            // A value that was only a pair of quotes is returned as those two quote characters.
            if (string.IsNullOrEmpty(wy)) return "\"\"";
            if (wy[0] == '$')
            {
                nIn = 0;
                nOut = wy.IndexOf(Path.DirectorySeparatorChar);
                // nOut is the first separator. A "$Name" with no separator is treated as "$Name\".
                if (nOut == -1)
                {
                    wy = wy + Path.DirectorySeparatorChar;
                    nOut = wy.Length - 1;
                }
                vName = wy.Substring(nIn + 1, nOut - 1);
                vPath = wy.Substring(nOut + 1, wy.Length - nOut - 1);
                foreach (KeyValuePair<string, string> GrupPath in ApplicationVariables)
                {
                    if (String.Compare(vName.ToUpper(), GrupPath.Key.ToUpper()) == 0)
                    {
                        actPath = Path.Combine(GrupPath.Value, vPath);
                        break;
                    }
                }
                return actPath;
            }
            else
            {
                return wy;
            }
        }

        /// <summary>
        /// Replaces only the first %NAME% pair, matched case-sensitively, and keeps the text before
        /// and after it: %TEMP%\x.st with TEMP = C:\Tmp gives C:\Tmp\x.st. Input with no '%' or no
        /// closing '%' is returned unchanged, while an unknown name returns an empty string because
        /// actPath starts empty.
        /// </summary>
        public string UnfoldEnvironmentVariable(string wy)
        {
            int nIn = 0;
            int nOut = 0;
            string vName = "";
            string vPath = "";
            string actPath = "";
            if (string.IsNullOrEmpty(wy)) return wy;
            nIn = wy.IndexOf('%');
            IDictionary evas;
            if (nIn != -1)
            {
                // The second search starts after the first '%'; the name lies between the two.
                nOut = wy.IndexOf('%', nIn + 1);
                if (nOut == -1) return wy;
                vName = wy.Substring(nIn + 1, nOut - nIn - 1);
                vPath = wy.Substring(nOut + 1, wy.Length - nOut - 1);

                evas = Environment.GetEnvironmentVariables();
                foreach (DictionaryEntry GrupPath in evas)
                {
                    if (string.Compare(vName.ToString(), GrupPath.Key.ToString()) == 0)
                    {
                        actPath = wy.Substring(0, nIn) + GrupPath.Value + vPath;
                        break;
                    }
                }
                return actPath;
            }
            else
            {
                return wy;
            }
        }
        #endregion
    }
}
