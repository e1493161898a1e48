/*
 * Stand-in of the host (BepInEx's config file), for running the mod where the game is not. The
 * file holds [Section] headers and "Key = Value" lines, each after its description. Bind reads a
 * saved value from the file, or else takes the default, and writes the file back; setting an
 * entry's Value saves the file and raises SettingChanged when the value changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> m_entries = new();
        /// <summary>Saved values read from the file whose entries are not bound yet.</summary>
        private readonly Dictionary<(string, string), string> m_orphans = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(configPath))
                {
                    string line = raw.Trim();
                    if (line.StartsWith('[') && line.EndsWith(']'))
                    {
                        section = line[1..^1];
                    }
                    else if (!line.StartsWith('#') && line.IndexOf('=') is var split and > 0)
                    {
                        m_orphans[(section, line[..split].Trim())] = line[(split + 1)..].Trim();
                    }
                }
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>
        /// The stub accepts any section and key as given, whereas BepInEx throws an
        /// ArgumentException for one that contains characters such as '=', square brackets or line
        /// breaks.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (m_entries.TryGetValue((section, key), out ConfigEntryBase existing))
            {
                return (ConfigEntry<T>)existing;
            }

            ConfigEntry<T> entry = new(this, section, key, defaultValue, description);
            if (m_orphans.Remove((section, key), out string saved))
            {
                // Only a FormatException is caught here, and nothing is logged; BepInEx logs a
                // warning when a saved value cannot be parsed and keeps the default.
                try
                {
                    // Convert.ChangeType works only for IConvertible targets, so a saved enum
                    // value throws an InvalidCastException that escapes Bind. BepInEx reads enums
                    // and other types through its own converters.
                    entry.SetSilently((T)Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture));
                }
                catch (FormatException)
                {
                    // An unreadable saved value leaves the default in place.
                }
            }
            m_entries[(section, key)] = entry;
            Save();
            return entry;
        }

        public void Save()
        {
            StringBuilder text = new();
            var sections = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
            foreach (ConfigEntryBase entry in m_entries.Values)
            {
                Lines(sections, entry.Section).Add(
                    $"## {entry.Description}\n# Setting type: {entry.SettingType.Name}\n" +
                    $"# Default value: {Format(entry.DefaultValue)}\n{entry.Key} = {Format(entry.BoxedValue)}\n");
            }
            foreach (KeyValuePair<(string, string), string> orphan in m_orphans)
            {
                Lines(sections, orphan.Key.Item1).Add($"{orphan.Key.Item2} = {orphan.Value}\n");
            }
            foreach (KeyValuePair<string, List<string>> section in sections)
            {
                text.Append($"[{section.Key}]\n\n");
                section.Value.ForEach(line => text.Append(line).Append('\n'));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        private static List<string> Lines(SortedDictionary<string, List<string>> sections, string section)
        {
            if (!sections.TryGetValue(section, out List<string> lines))
            {
                sections[section] = lines = new List<string>();
            }
            return lines;
        }

        private static string Format(object value) =>
            value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, object defaultValue, string description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public object DefaultValue { get; }
        public string Description { get; }
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, string description)
            : base(configFile, section, key, defaultValue, description)
        {
            m_value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public override Type SettingType => typeof(T);

        public override object BoxedValue => m_value;

        public T Value
        {
            get => m_value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_value, value))
                {
                    return;
                }
                m_value = value;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void SetSilently(T value) => m_value = value;
    }
}
