// Stand-in for the BepInEx mod loader: config files ([Section], "Key = Value", "#" comments).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            // Only empty names are refused here and the rest is trimmed, whereas BepInEx's
            // ConfigDefinition also throws on keys and sections that contain characters such as
            // '=', '[', ']' or quotes.
            if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(key))
                throw new ArgumentException("A config setting needs a section and a key.");
            Section = section.Trim();
            Key = key.Trim();
        }

        public bool Equals(ConfigDefinition other)
        {
            return other != null && Section == other.Section && Key == other.Key;
        }

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => Section.GetHashCode() * 31 + Key.GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public string Description { get; }

        public ConfigDescription(string description)
        {
            Description = description ?? "";
        }

        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected internal ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type,
            object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = type;
            DefaultValue = defaultValue;
            Description = description ?? ConfigDescription.Empty;
        }

        public string GetSerializedValue()
        {
            return ValueText.Write(BoxedValue, SettingType);
        }

        public void SetSerializedValue(string value)
        {
            object parsed;
            if (ValueText.TryRead(value, SettingType, out parsed)) BoxedValue = parsed;
            else BepInEx.Logging.Logger.LoaderLog.LogWarning("Config value of setting \"" + Definition
                + "\" could not be parsed and will be ignored: " + value);
        }

        protected void OnSettingChanged(object sender)
        {
            ConfigFile.OnSettingChanged(sender, this);
        }

        internal abstract void RaiseSettingChanged(object sender);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        // Raised on every assignment of Value, even when the value stays the same.
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            value = defaultValue;
        }

        public T Value
        {
            get { return value; }
            set
            {
                // BepInEx returns early when the new value equals the old one, so it neither saves
                // nor raises SettingChanged; here every assignment saves and raises the event.
                this.value = value;
                OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get { return value; }
            set { Value = (T)value; }
        }

        // Sets the value read from the file without saving or raising events.
        internal void Load(T loaded)
        {
            value = loaded;
        }

        internal override void RaiseSettingChanged(object sender)
        {
            var handler = SettingChanged;
            if (handler != null) handler(sender, EventArgs.Empty);
        }
    }

    public class ConfigFile
    {
        private readonly object ioLock = new object();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Bind order, so the file lists settings in the order the plug-in made them.
        private readonly List<ConfigDefinition> order = new List<ConfigDefinition>();
        // Values in the file that nothing has bound yet.
        private readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        private bool reloading;

        public string ConfigFilePath { get; }
        /// <summary>
        /// This is fixed at true here, while BepInEx lets a plug-in set SaveOnConfigSet to false to
        /// stop the file being saved on each change.
        /// </summary>
        public bool SaveOnConfigSet { get; } = true;
        public BepInPlugin OwnerMetadata { get; }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            OwnerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }

        // Takes the value already in the file (or the default), saves, and gives back the same
        // entry when the key is bound again.
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!ValueText.Supports(typeof(T)))
                throw new ArgumentException("Type " + typeof(T) + " is not supported by the config system.");

            lock (ioLock)
            {
                ConfigEntryBase existing;
                if (entries.TryGetValue(configDefinition, out existing))
                {
                    var typed = existing as ConfigEntry<T>;
                    if (typed == null)
                        throw new InvalidOperationException("The setting " + configDefinition + " is already bound as "
                            + existing.SettingType.Name + ", not " + typeof(T).Name + ".");
                    return typed;
                }

                var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                string text;
                if (orphans.TryGetValue(configDefinition, out text))
                {
                    object parsed;
                    if (ValueText.TryRead(text, typeof(T), out parsed)) entry.Load((T)parsed);
                    else BepInEx.Logging.Logger.LoaderLog.LogWarning("Config value of setting \"" + configDefinition
                        + "\" could not be parsed and will be ignored: " + text);
                    orphans.Remove(configDefinition);
                }
                entries[configDefinition] = entry;
                order.Add(configDefinition);
                if (SaveOnConfigSet) Save();
                return entry;
            }
        }

        // Reads the file again: bound settings take its values, the rest are kept for later binds.
        public void Reload()
        {
            lock (ioLock)
            {
                orphans.Clear();
                string section = "";
                foreach (var raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    if (eq <= 0 || section.Length == 0) continue;
                    string key = line.Substring(0, eq).Trim();
                    string value = line.Substring(eq + 1).Trim();
                    if (key.Length == 0) continue;

                    var def = new ConfigDefinition(section, key);
                    ConfigEntryBase entry;
                    if (entries.TryGetValue(def, out entry))
                    {
                        reloading = true;
                        try { entry.SetSerializedValue(value); }
                        finally { reloading = false; }
                    }
                    else orphans[def] = value;
                }
            }
        }

        public void Save()
        {
            lock (ioLock)
            {
                var sb = new StringBuilder();
                if (OwnerMetadata != null)
                {
                    sb.Append("## Settings file was created by plugin ").Append(OwnerMetadata.Name)
                      .Append(" v").Append(OwnerMetadata.Version).Append('\n');
                    sb.Append("## Plugin GUID: ").Append(OwnerMetadata.GUID).Append('\n');
                    sb.Append('\n');
                }

                var sections = new List<string>();
                foreach (var d in order) if (!sections.Contains(d.Section)) sections.Add(d.Section);
                foreach (var d in orphans.Keys) if (!sections.Contains(d.Section)) sections.Add(d.Section);
                sections.Sort(StringComparer.Ordinal);

                foreach (var section in sections)
                {
                    sb.Append('[').Append(section).Append("]\n");
                    foreach (var d in order)
                    {
                        if (d.Section != section) continue;
                        var e = entries[d];
                        sb.Append('\n');
                        if (e.Description.Description.Length > 0)
                            foreach (var l in e.Description.Description.Replace("\r", "").Split('\n'))
                                sb.Append("## ").Append(l).Append('\n');
                        sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                        sb.Append("# Default value: ").Append(ValueText.Write(e.DefaultValue, e.SettingType)).Append('\n');
                        sb.Append(d.Key).Append(" = ").Append(e.GetSerializedValue()).Append('\n');
                    }
                    foreach (var kv in orphans)
                    {
                        if (kv.Key.Section != section) continue;
                        sb.Append('\n').Append(kv.Key.Key).Append(" = ").Append(kv.Value).Append('\n');
                    }
                    sb.Append('\n');
                }

                string dir = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
            }
        }

        // Saves (unless reloading or switched off), then tells the entry's listeners.
        internal void OnSettingChanged(object sender, ConfigEntryBase entry)
        {
            if (!reloading && SaveOnConfigSet) Save();
            try { entry.RaiseSettingChanged(sender); }
            catch (Exception e) { BepInEx.Logging.Logger.LoaderLog.LogError(e); }
        }
    }

    // How values are written to and read from the file (invariant culture).
    internal static class ValueText
    {
        public static bool Supports(Type t)
        {
            // BepInEx's type converter also handles Unity types such as Color, Vector2, Vector3,
            // Vector4 and Quaternion, which are refused here, so Bind throws for them.
            return t == typeof(string) || t == typeof(bool) || t.IsEnum
                || t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)
                || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte)
                || t == typeof(float) || t == typeof(double) || t == typeof(decimal);
        }

        public static string Write(object value, Type t)
        {
            if (value == null) return "";
            if (t == typeof(string)) return Escape((string)value);
            if (t == typeof(bool)) return (bool)value ? "true" : "false";
            if (t.IsEnum) return value.ToString();
            if (t == typeof(float)) return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            if (t == typeof(double)) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static bool TryRead(string text, Type t, out object value)
        {
            value = null;
            text = text ?? "";
            try
            {
                if (t == typeof(string)) value = Unescape(text);
                else if (t == typeof(bool)) value = bool.Parse(text.Trim());
                else if (t.IsEnum) value = Enum.Parse(t, text.Trim(), true);
                else value = Convert.ChangeType(text.Trim(), t, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Escape(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        private static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    switch (n)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case '\\': sb.Append('\\'); break;
                        default: sb.Append('\\').Append(n); break;
                    }
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
