// Stand-in for the Xam.Plugins.Settings package: the phone's preferences, kept in a file in the user's
// application data, so that values last across launches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        private class FileSettings : ISettings
        {
            private readonly string path = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DadJokes.settings.json");
            private readonly Dictionary<string, string> values;

            public FileSettings()
            {
                values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
            }

            /// <summary>
            /// The package uses fileName to choose a separate store; this stub ignores it, so all
            /// keys share one JSON file.
            /// </summary>
            public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
            {
                lock (values) return values.TryGetValue(key, out var value) ? value : defaultValue;
            }

            public bool AddOrUpdateValue(string key, string value, string fileName = null)
            {
                lock (values)
                {
                    values[key] = value;
                    File.WriteAllText(path, JsonSerializer.Serialize(values));
                }
                return true;
            }
        }
    }
}
