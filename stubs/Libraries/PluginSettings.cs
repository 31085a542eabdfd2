// Stands in for Plugin.Settings (Xam.Plugins.Settings), which no registry serves here: settings kept
// as a JSON object in settings.json in the app's data folder (SpecialFolder.Personal), written on
// each change.
using System;
using System.IO;
using System.Text.Json.Nodes;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Unlike the library's ISettings, this one has no optional fileName parameter, no overloads
    /// for types such as long, double, decimal or DateTime, and no Remove, Clear or Contains.
    /// </summary>
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> current = new Lazy<ISettings>(() => new FileSettings());
        public static ISettings Current => current.Value;
    }

    class FileSettings : ISettings
    {
        readonly string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "settings.json");
        readonly JsonObject values;

        public FileSettings()
        {
            values = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
        }

        T Get<T>(string key, T defaultValue)
        {
            lock (values)
                return values[key] is JsonNode node ? node.GetValue<T>() : defaultValue;
        }

        bool Set<T>(string key, T value)
        {
            lock (values)
            {
                values[key] = JsonValue.Create(value);
                File.WriteAllText(path, values.ToJsonString());
            }
            return true;
        }

        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue);
        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue);
        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue);
        public bool AddOrUpdateValue(string key, bool value) => Set(key, value);
        public bool AddOrUpdateValue(string key, int value) => Set(key, value);
        public bool AddOrUpdateValue(string key, string value) => Set(key, value);
    }
}
