using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Global.SettingsManager;

namespace Global
{
    public static class GlobalSettings
    {
        /// <summary>
        /// Settings of the program, read from the settings file.
        /// </summary>
        public static SettingsStore Settings = new SettingsStore();

        /// <summary>
        /// Timeout of a command sent to an instance, in minutes.
        /// </summary>
        public static int InstanceCommandTimeout = 10;
    }

    /// <summary>
    /// Reads Settings.ini under SettingsLocationManager.Instance.BaseLocation:
    /// "[Section]" lines, then "Group.Key=Value" lines.
    /// </summary>
    public class SettingsStore
    {
        public const string FileName = "Settings.ini";

        private Dictionary<string, string> _values;

        public T ReadSetting<T>(string section, string group, string key, object defaultValue, bool useCache = true)
        {
            var values = useCache && _values != null ? _values : (_values = Load());
            if (!values.TryGetValue(section + "|" + group + "." + key, out var value))
                return (T)Convert.ChangeType(defaultValue, typeof(T), CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        private static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var path = Path.Combine(SettingsLocationManager.Instance.BaseLocation, FileName);
            if (!File.Exists(path))
                return values;
            var section = string.Empty;
            foreach (var rawLine in File.ReadAllLines(path))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (line.IndexOf('=') > 0 && !line.StartsWith(";"))
                    values[section + "|" + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return values;
        }
    }
}
