/*
 * Reads and writes string values by key in the cross-platform settings plugin's current store.
 */
namespace DadJokesCommon.Helpers
{
    using Plugin.Settings;
    using Plugin.Settings.Abstractions;
    public static class Settings
    {
        private static ISettings AppSettings
        {
            get
            {
                // Looked up on every access rather than held in a field.
                return CrossSettings.Current;
            }
        }
        public static string GetString(string settingKey)
        {
            // A missing key yields an empty string, not null.
            return AppSettings.GetValueOrDefault(settingKey, string.Empty, null);
        }
        public static void PutString(string settingKey, string settingValue)
        {
            AppSettings.AddOrUpdateValue(settingKey, settingValue, null);
        }
    }
}
