// Stand-in for BepInEx 5's ConfigFile: binds settings to BepInEx/config/<GUID>.cfg, read at Bind and written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        private readonly BepInPlugin _owner;
        private readonly List<(string Section, string Key, string Description, Func<string> Value)> _entries = new();

        public ConfigFile(string path, BepInPlugin owner)
        {
            _path = path;
            _owner = owner;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(defaultValue);
            string stored = ReadValue(section, key);
            if (stored != null)
            {
                try { entry.Value = (T)Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            // Binding the same section and key twice adds a second entry and writes the key twice;
            // BepInEx itself returns the entry already bound.
            _entries.Add((section, key, description, () => Format(entry.Value)));
            Save();
            return entry;
        }

        private static string Format(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        private string ReadValue(string section, string key)
        {
            if (!File.Exists(_path)) return null;
            string current = null;
            foreach (string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) current = line.Substring(1, line.Length - 2);
                else if (current == section && !line.StartsWith("#") && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    if (line.Substring(0, eq).Trim() == key) return line.Substring(eq + 1).Trim();
                }
            }
            return null;
        }

        private void Save()
        {
            var text = new StringBuilder();
            text.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
            text.AppendLine($"## Plugin GUID: {_owner.GUID}");
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                text.AppendLine().AppendLine($"[{section.Key}]");
                foreach (var entry in section)
                {
                    // Only the description is written above a key; BepInEx itself also writes the
                    // setting's type and default value.
                    text.AppendLine().AppendLine($"## {entry.Description}");
                    text.AppendLine($"{entry.Key} = {entry.Value()}");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }
    }
}
