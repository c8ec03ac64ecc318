// Stand-in for BepInEx's configuration: a .cfg file of [Section] and Key = Value lines, read when an entry is bound
// and written on every change, so settings outlive a restart.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
        public override bool Equals(object o) => o is ConfigDefinition d && d.Section == Section && d.Key == Key;
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public T MinValue { get; }
        public T MaxValue { get; }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        { ConfigFile = file; Definition = definition; SettingType = settingType; DefaultValue = defaultValue; Description = description; }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) { _value = Clamp(defaultValue); }

        public T Value
        {
            get => _value;
            set
            {
                value = Clamp(value);
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                // This stub saves on every change; BepInEx saves only while the file's
                // SaveOnConfigSet is true, which it is by default.
                ConfigFile.Save();
            }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
        public event EventHandler SettingChanged;
        internal void Load(T value) => _value = Clamp(value);
        private T Clamp(T v) => Description?.AcceptableValues is AcceptableValueBase a ? (T)a.Clamp(v) : v;
    }

    /// <summary>The entries of one plug-in, enumerable in bind order.</summary>
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly List<KeyValuePair<ConfigDefinition, ConfigEntryBase>> _entries = new();
        private readonly Dictionary<ConfigDefinition, string> _stored = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Read();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var def = new ConfigDefinition(section, key);
            var had = _entries.FirstOrDefault(e => e.Key.Equals(def)).Value;
            if (had != null) return (ConfigEntry<T>)had;
            var entry = new ConfigEntry<T>(this, def, defaultValue, configDescription);
            if (File.Exists(ConfigFilePath)) Read();
            if (_stored.TryGetValue(def, out var text))
                try { entry.Load((T)TomlTypeConverter.ConvertToValue(text, typeof(T))); } catch (Exception) { }
            _entries.Add(new(def, entry));
            Save();
            return entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entry = _entries.FirstOrDefault(e => e.Key.Equals(new ConfigDefinition(section, key))).Value as ConfigEntry<T>;
            return entry != null;
        }

        /// <summary>
        /// Writes only [Section] headers and Key = Value lines; BepInEx also writes each setting's
        /// description, type, default value and acceptable range as # comments.
        /// </summary>
        public void Save()
        {
            var dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            foreach (var (def, e) in _entries) _stored[def] = TomlTypeConverter.ConvertToString(e.BoxedValue);
            var lines = new List<string>();
            foreach (var section in _stored.Keys.Select(d => d.Section).Distinct())
            {
                lines.Add($"[{section}]");
                foreach (var (def, value) in _stored.Where(kv => kv.Key.Section == section)) lines.Add($"{def.Key} = {value}");
                lines.Add("");
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }

        private void Read()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1];
                else if (line.Contains('=') && !line.StartsWith("#"))
                {
                    int i = line.IndexOf('=');
                    _stored[new ConfigDefinition(section, line[..i].Trim())] = line[(i + 1)..].Trim();
                }
            }
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class TomlTypeConverter
    {
        /// <summary>
        /// Converts only string, bool, int, float and enums; BepInEx also converts other number
        /// types such as double and long.
        /// </summary>
        public static object ConvertToValue(string value, Type valueType)
        {
            var c = CultureInfo.InvariantCulture;
            if (valueType == typeof(string)) return value;
            if (valueType == typeof(bool)) return bool.Parse(value);
            if (valueType == typeof(int)) return int.Parse(value, NumberStyles.Integer, c);
            if (valueType == typeof(float)) return float.Parse(value, NumberStyles.Float, c);
            if (valueType.IsEnum) return Enum.Parse(valueType, value.Trim(), true);
            throw new ArgumentException("No converter for " + valueType.Name);
        }

        public static string ConvertToString(object value) => value switch
        {
            bool b => b ? "true" : "false",
            float f => f.ToString("R", CultureInfo.InvariantCulture),
            IFormattable x => x.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString() ?? "",
        };
    }
}
