/*
 * Reads a named setting as a raw string, as text, or as a bool or integer with a fallback default.
 */
namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// Reads settings from tortenex_settings__v unless another object is named.
    /// </summary>
    public interface ISettingsService
    {
        string GetSetting(string setting, string vObjectName = "tortenex_settings__v");

        string GetTextSetting(string setting, string vObjectName = "tortenex_settings__v");

        /// <summary>
        /// This bool read and the integer read also take a message name and category alongside the
        /// default; GetBooleanWithDefault takes only the default.
        /// </summary>
        bool GetBoolSettingWithDefault(string setting, string tortenexMsgName, string tortenexMsgCategory, bool DefaultValue, string vObjectName = "tortenex_settings__v");

        bool GetBooleanWithDefault(string setting, bool def, string vObjectName = "tortenex_settings__v");

        /// <summary>
        /// Here the object argument is named sObjectName rather than vObjectName, with the same
        /// default object.
        /// </summary>
        int GetIntegerWithDefault(string setting, string tortenexMsgName, string tortenexMsgCategory, int def, string sObjectName = "tortenex_settings__v");
    }
}
