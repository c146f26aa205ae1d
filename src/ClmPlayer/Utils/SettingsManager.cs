using System;
using System.Collections.Generic;

namespace ClmPlayer.Utils
{
    /// <summary>
    /// Hosts set of settings that are independent of the workspace DB, since they depend on a different (a separate per user) database.
    /// Make sure to properly initialize settings cache before trying to call settings functions.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// Stores the settings cache.
        /// </summary>
        private static Dictionary<string, Dictionary<string, object>> _settingsCache = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Loads the settings.
        /// </summary>
        public static void LoadSettings(Dictionary<string, Dictionary<string, object>> settingsCache)
        {
            // Replaces the whole cache, not merges into it. Passing null makes every getter return
            // null or its default.
            _settingsCache = settingsCache;
        }


        /// <summary>
        /// This function will convert a string setting into a bool.
        /// Parsing failures will return default value.
        /// </summary>
        /// <param name="setting">The key for the tortenex_settings record.</param>
        /// <param name="vObjectName">The name of the tortenex object used for cascading settings feature. default: tortenex_settings__v</param>
        /// <param name="defaultValue">If setting is empty or parsing fails, function will return this value.</param>
        /// <returns>boolean value of the setting.</returns>
        public static bool GetBooleanSetting(string setting, string vObjectName = "tortenex_settings__v", bool defaultValue = false)
        {
            // Only "true" or "false" in any letter case parse; values such as "1" or "yes" fall
            // back to defaultValue.
            string stringSetting = GetSetting(setting, vObjectName);
            if (string.IsNullOrEmpty(stringSetting))
            {
                return defaultValue;
            }

            bool value;
            if (bool.TryParse(stringSetting, out value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Global setting getter.
        /// </summary>
        /// <param name="setting">The key for the tortenex_settings record.</param>
        /// <param name="vObjectName">The name of the tortenex object used for cascading settings feature. default: tortenex_settings__v</param>
        /// <returns>value of the setting.</returns>
        public static string GetSetting(string setting, string vObjectName = "tortenex_settings__v")
        {
            // Lookup is two-level: object name first, then setting key. A stored null value throws
            // on ToString, and the catch turns that into null.
            try
            {
                if (string.IsNullOrEmpty(setting)
                    || string.IsNullOrEmpty(vObjectName)
                    || _settingsCache == null)
                {
                    return null; //e.g. cache not initialized or invalid params
                }
                else if (!_settingsCache.ContainsKey(vObjectName)
                         || !_settingsCache[vObjectName].ContainsKey(setting))
                {
                    return null;
                }

                return _settingsCache[vObjectName][setting].ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
