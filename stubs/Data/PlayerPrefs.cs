// Stand-in for Unity's PlayerPrefs: typed key/value store kept in memory and written to a text file on Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Values live in memory and are loaded lazily from the file named by the environment variable
    /// LORDATIX_PLAYERPREFS (else $HOME/.local/share/LordaTix/playerprefs.txt). Each value keeps its
    /// type (int, string); reading a key with the wrong getter returns the default, as Unity does.
    /// File format: a header line, then one "type TAB key TAB value" line per entry with
    /// type i/s and backslash escapes for tab, newline, carriage return and backslash.
    /// </summary>
    public static class PlayerPrefs
    {
        internal const string PathVariable = "LORDATIX_PLAYERPREFS";
        const string Header = "# LordaTix PlayerPrefs v1";

        static Dictionary<string, object> values;   // null until first use
        static bool dirty;

        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);

        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static bool HasKey(string key)
        {
            return key != null && Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (key != null && Values.Remove(key)) dirty = true;
        }

        /// <summary>Writes the values to the file (creating its folder) if anything changed since the last load or save.</summary>
        public static void Save()
        {
            if (values == null || !dirty) return;
            string path = FilePath;
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var sb = new StringBuilder(Header).Append('\n');
            var keys = new List<string>(values.Keys);
            keys.Sort(StringComparer.Ordinal);
            foreach (string key in keys)
            {
                object v = values[key];
                string tag = v is int ? "i" : "s";
                string text = v is int i ? i.ToString(CultureInfo.InvariantCulture) : (string)v;
                sb.Append(tag).Append('\t').Append(Escape(key)).Append('\t').Append(Escape(text)).Append('\n');
            }
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
            dirty = false;
        }

        /// <summary>Drops the values in memory and reads the file again (the host calls this on reset).</summary>
        internal static void Reload()
        {
            values = null;
            dirty = false;
        }

        internal static string FilePath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable(PathVariable);
                if (!string.IsNullOrEmpty(env)) return env;
                string home = Environment.GetEnvironmentVariable("HOME");
                if (string.IsNullOrEmpty(home)) home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Path.Combine(home, ".local", "share", "LordaTix", "playerprefs.txt");
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            return key != null && Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        static void Set(string key, object value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            Values[key] = value;
            dirty = true;
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null) values = Load(FilePath);
                return values;
            }
        }

        /// <summary>Reads the file; a missing or unreadable file gives an empty store and bad lines are skipped.</summary>
        static Dictionary<string, object> Load(string path)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            string[] lines;
            try { if (!File.Exists(path)) return result; lines = File.ReadAllLines(path, Encoding.UTF8); }
            catch (IOException) { return result; }
            catch (UnauthorizedAccessException) { return result; }
            foreach (string line in lines)
            {
                if (line.Length == 0 || line[0] == '#') continue;
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), text = Unescape(parts[2]);
                switch (parts[0])
                {
                    case "i":
                        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) result[key] = i;
                        break;
                    case "s":
                        result[key] = text;
                        break;
                }
            }
            return result;
        }

        static string Escape(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c != '\\' || i + 1 >= s.Length) { sb.Append(c); continue; }
                char n = s[++i];
                sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
            }
            return sb.ToString();
        }
    }
}
