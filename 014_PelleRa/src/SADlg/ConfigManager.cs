/*
 * Keeps two key=value settings stores, each a lazily created instance bound to one file: an
 * install store that can only be read, and a user store whose writes go to a cache first. Reads
 * look in the cache, then in the values loaded from the file. A user key found in neither falls
 * through to the install store's key of the same name, and only then to the caller's default.
 * InitializeConfigManager loads the file on its first call and counts later calls,
 * FinishConfigManager counts them down, and CommitCachedChanges merges the cache into the loaded
 * values and rewrites the whole file, all under a lock on fValues.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PelleRa.SADlg
{
    /// <summary>
    /// Settings of the program: <see cref="ROM"/> holds the install settings (read only, from the
    /// file PelleRa.rom beside the program), <see cref="DefaultUsr"/> the user settings, which are
    /// kept across runs in the user's application-data folder. Both are lines of the form
    /// key=value. Writes are cached until <see cref="CommitCachedChanges"/>.
    /// </summary>
    public class ConfigManager
    {
        /// <summary>
        /// Created on first use of ROM or DefaultUsr and null until then, which the CheckInited
        /// methods report as not initialised without creating the instance.
        /// </summary>
        private static ConfigManager fCfgROMInstance;
        private static ConfigManager fCfgUsrInstance;

        private readonly string fFileName;
        private readonly bool fReadOnly;
        private readonly Dictionary<string, string> fValues = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Writes not yet committed; on reads they win over fValues, and AbortCachedChanges drops
        /// them.
        /// </summary>
        private readonly Dictionary<string, string> fCached = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Number of InitializeConfigManager calls not yet matched by FinishConfigManager; the file
        /// is read only when it rises from 0.
        /// </summary>
        private int fInitedCount;

        private ConfigManager(string fileName, bool readOnly)
        {
            fFileName = fileName;
            fReadOnly = readOnly;
        }

        public static ConfigManager ROM
        {
            get
            {
                if (fCfgROMInstance == null)
                    fCfgROMInstance = new ConfigManager(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelleRa.rom"), true);
                return fCfgROMInstance;
            }
        }

        public static ConfigManager DefaultUsr
        {
            get
            {
                if (fCfgUsrInstance == null)
                    fCfgUsrInstance = new ConfigManager(Path.Combine(Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PelleRa"), "PelleRa.usr"), false);
                return fCfgUsrInstance;
            }
        }

        public static bool CheckInitedDefaultUsr()
        {
            return fCfgUsrInstance != null && fCfgUsrInstance.fInitedCount > 0;
        }

        public static bool CheckInitedDefaultROM()
        {
            return fCfgROMInstance != null && fCfgROMInstance.fInitedCount > 0;
        }

        /// <summary>Root element name of the program's XML files (project, VM description, DCP, library).</summary>
        public string gPelleRaRootConst
        {
            get { return ReadConfigString("INSTALL.RootElement", "PelleRa"); }
        }

        public string gPelleRaRootConstFriendlyName
        {
            get { return ReadConfigString("INSTALL.FriendlyName", "PelleRa"); }
        }

        /// <summary>Loads the settings file; the install settings must exist, the user settings may not yet.</summary>
        public bool InitializeConfigManager()
        {
            lock (fValues)
            {
                // The count rises before the load, so a call after a failed load still counts and
                // returns true without reading the file again.
                if (fInitedCount++ > 0)
                    return true;
                fValues.Clear();
                // A missing file gives an empty store, which counts as success for the user
                // settings and as failure for the install settings.
                if (!File.Exists(fFileName))
                    return !fReadOnly;
                try
                {
                    foreach (string line in File.ReadAllLines(fFileName, Encoding.UTF8))
                    {
                        // A line is kept only if it has a nonempty key before its first '=' and
                        // does not start with '#'. The key is trimmed and the value is not, so "a
                        // = b" stores key "a" with value " b", and a repeated key keeps its last
                        // value.
                        int eq = line.IndexOf('=');
                        if (eq > 0 && !line.StartsWith("#", StringComparison.Ordinal))
                            fValues[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
                    }
                    return true;
                }
                catch (IOException)
                {
                    // Only IOException is caught; other exceptions from the read reach the caller.
                    return false;
                }
            }
        }

        /// <summary>Ends one initialisation; fails while changes are left uncommitted.</summary>
        public bool FinishConfigManager()
        {
            lock (fValues)
            {
                // At zero the loaded values are dropped but the cache is kept, so the false result
                // reports changes still waiting for a commit.
                if (fInitedCount > 0 && --fInitedCount == 0)
                    fValues.Clear();
                return fCached.Count == 0;
            }
        }

        public int GetInitedCount()
        {
            return fInitedCount;
        }

        public IEnumerable<string> EnumConfigKeyNames()
        {
            // A copy taken under the lock; keys written but not yet committed are not listed.
            lock (fValues)
                return new List<string>(fValues.Keys);
        }

        public bool ConfigKeyExists(string key)
        {
            lock (fValues)
                return fCached.ContainsKey(key) || fValues.ContainsKey(key);
        }

        public string ReadConfigString(string key, string defaultValue)
        {
            string value;
            // fValues is empty until InitializeConfigManager has loaded the file, so earlier reads
            // get the fallback.
            lock (fValues)
                if (fCached.TryGetValue(key, out value) || fValues.TryGetValue(key, out value))
                    return value;
            // a user setting not yet made takes the install default of the same key
            return fReadOnly ? defaultValue : ROM.ReadConfigString(key, defaultValue);
        }

        public int ReadConfigInt(string key, int defaultValue)
        {
            int value;
            // A missing key reaches TryParse as null and gives defaultValue, as does any text that
            // is not an invariant-culture integer.
            return int.TryParse(ReadConfigString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public double ReadConfigDouble(string key, double defaultValue)
        {
            double value;
            // NumberStyles.Float takes "1.5" or "1e3" but no thousands separator, so "1,5" gives
            // defaultValue.
            return double.TryParse(ReadConfigString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public void WriteConfigString(string key, string value)
        {
            if (fReadOnly)
                throw new InvalidOperationException("The install settings are read only");
            // Nothing reaches the file until CommitCachedChanges; null is stored as an empty
            // string.
            lock (fValues)
                fCached[key] = value ?? string.Empty;
        }

        public void WriteConfigInt(string key, int value)
        {
            WriteConfigString(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void WriteConfigDouble(string key, double value)
        {
            // "R" keeps enough digits for ReadConfigDouble to parse back the same double.
            WriteConfigString(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>Writes the cached changes to the settings file.</summary>
        public bool CommitCachedChanges()
        {
            lock (fValues)
            {
                if (fCached.Count == 0)
                    return true;
                foreach (KeyValuePair<string, string> kv in fCached)
                    fValues[kv.Key] = kv.Value;
                // The cache is emptied before the file is written, so after a failed write the
                // changes stay in memory but are no longer reported as unsaved.
                fCached.Clear();
                StringBuilder sb = new StringBuilder();
                // Rewrites the whole file from the loaded values, so comment lines and lines
                // without a key in the old file are not kept. Line breaks in a value become spaces
                // so each setting reads back as one line.
                foreach (KeyValuePair<string, string> kv in fValues)
                    sb.Append(kv.Key).Append('=').Append(kv.Value.Replace("\r", string.Empty).Replace("\n", " ")).Append('\n');
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fFileName));
                    File.WriteAllText(fFileName, sb.ToString(), Encoding.UTF8);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
            }
        }

        /// <summary>Forgets all settings and removes the settings file (command line --resetconfig).</summary>
        public void ResetConfig()
        {
            lock (fValues)
            {
                // The init count is left as it is, so a later InitializeConfigManager call made
                // while it is above zero does not read the file again. Exceptions from File.Delete
                // reach the caller.
                fValues.Clear();
                fCached.Clear();
                if (File.Exists(fFileName))
                    File.Delete(fFileName);
            }
        }

        public void AbortCachedChanges()
        {
            lock (fValues)
                fCached.Clear();
        }

        /// <summary>Lists the changes not yet committed, one "key=value" a line.</summary>
        public string ReportUnsavedChanges()
        {
            StringBuilder sb = new StringBuilder();
            lock (fValues)
                foreach (KeyValuePair<string, string> kv in fCached)
                    sb.Append(kv.Key).Append('=').Append(kv.Value).AppendLine();
            return sb.ToString();
        }
    }
}
