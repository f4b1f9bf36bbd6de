// Stand-in for Xam.Plugins.Settings: the phone's app settings, kept in a JSON file named by the
// PELTALIN_SETTINGS environment variable (unset: a file in the user's local application data),
// so that stored thermostats and choices outlast a restart.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only the string and int overloads exist here, with no fileName parameter, while the
    /// library's ISettings also covers bool, long, double, Guid and DateTime values and can name a
    /// settings file.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, int value);
        void Clear();
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static string FilePath => Environment.GetEnvironmentVariable("PELTALIN_SETTINGS") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PeltaLin", "settings.json");

        Dictionary<string, string> Read()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        void Write(Dictionary<string, string> values)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (this) return Read().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public int GetValueOrDefault(string key, int defaultValue) =>
            int.TryParse(GetValueOrDefault(key, (string)null), out var value) ? value : defaultValue;

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (this)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
            return true;
        }

        public bool AddOrUpdateValue(string key, int value) => AddOrUpdateValue(key, value.ToString());

        public void Clear()
        {
            lock (this) Write(new Dictionary<string, string>());
        }
    }
}
