// Stand-in for the mod loader's settings file (BepInEx.Configuration); written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string section, string key), string> values = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string, string), string> notes = new Dictionary<(string, string), string>();

        public ConfigFile(string path) => this.path = path;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // BepInEx reads the file once, when the ConfigFile is made; this stub reads it again
            // on every Bind.
            Load();
            T value = values.TryGetValue((section, key), out string saved)
                ? (T)Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            notes[(section, key)] = description;
            Set(section, key, value);
            return new ConfigEntry<T>(value, v => Set(section, key, v));
        }

        private void Set(string section, string key, object value)
        {
            values[(section, key)] = value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
            var lines = new List<string>();
            foreach (IGrouping<string, (string section, string key)> group in values.Keys.GroupBy(k => k.section))
            {
                lines.Add("[" + group.Key + "]");
                foreach ((string section, string key) id in group)
                {
                    lines.Add("");
                    if (notes.TryGetValue(id, out string note))
                    {
                        // BepInEx also writes the setting type and the default value as # lines
                        // under the description; this stub writes only the description.
                        lines.Add("## " + note);
                    }
                    lines.Add(id.key + " = " + values[id]);
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        private void Load()
        {
            string section = "";
            foreach (string raw in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("["))
                {
                    section = line.Trim('[', ']');
                }
                else if (!line.StartsWith("#") && eq > 0)
                {
                    values[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }
    }
}
