// Stand-in for the outside syrotor.reader libraries: an INI file reader, and the key=value store
// of the program's app config.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace syrotor.reader.ini
{
    /// <summary>Reads "[SECTION]" headers and "KEY=VALUE" lines; lines starting with ';' or '#' are comments.</summary>
    public class INIREADER
    {
        /// <summary>Section, key and value of each line.</summary>
        readonly List<string[]> entries = new List<string[]>();

        public INIREADER(string path)
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line == "" || line.StartsWith(";") || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (line.Contains("="))
                    entries.Add(new[] { section, line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim() });
            }
        }

        /// <summary>The value of the key in the section, or "" when either is missing.</summary>
        public string getValue(string section, string key, bool CaseSensitive)
        {
            var comparison = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            foreach (var entry in entries)
            {
                if (string.Equals(entry[0], section, comparison) && string.Equals(entry[1], key, comparison))
                    return entry[2];
            }
            return "";
        }
    }
}

namespace syrotor.reader.config
{
    /// <summary>A file of "key=value" lines, one value a key.</summary>
    public class CONFIGFILE
    {
        readonly string path;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public CONFIGFILE(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path).Where(l => l.Contains("=")))
                values[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1);
        }

        public bool Exists { get { return File.Exists(path); } }

        public string getValue(string key)
        {
            return values.TryGetValue(key, out string value) ? value : "";
        }

        public void setValue(string key, object value)
        {
            values[key] = Convert.ToString(value ?? "").Replace("\r", "").Replace("\n", "");
        }

        public void save()
        {
            File.WriteAllLines(path, values.Select(v => v.Key + "=" + v.Value));
        }
    }
}
