/*
 * Forwards each settings lookup unchanged to the static SeltaVo.Settings.TortenexSettings methods,
 * so callers can depend on ISettingsService instead of the static class.
 */
using SeltaVo.Settings;

namespace MelneDor.Common.Applications.Services
{
	public class SettingsService : ISettingsService
	{
		/// <summary>
		/// When the caller omits the object name, "tortenex_settings__v" is used; the same default
		/// appears in every method here.
		/// </summary>
		public string GetTextSetting(string setting, string vObjectName = "tortenex_settings__v")
		{
			return SeltaVo.Settings.TortenexSettings.GetText(setting, vObjectName);
		}

		public string GetSetting(string setting, string vObjectName = "tortenex_settings__v")
		{
			return SeltaVo.Settings.TortenexSettings.GetSetting(setting, vObjectName);
		}

		/// <summary>
		/// Passes the message name and category together with the default value;
		/// GetBooleanWithDefault below calls the overload without them.
		/// </summary>
		public bool GetBoolSettingWithDefault(string setting, string tortenexMsgName, string tortenexMsgCategory, bool DefaultValue, string vObjectName = "tortenex_settings__v")
		{
			return SeltaVo.Settings.TortenexSettings.GetBooleanWithDefault(setting, tortenexMsgName, tortenexMsgCategory, DefaultValue, vObjectName);
		}

		public bool GetBooleanWithDefault(string setting, bool def, string vObjectName = "tortenex_settings__v")
		{
			return SeltaVo.Settings.TortenexSettings.GetBooleanWithDefault(setting, def, vObjectName);
		}

		/// <summary>
		/// sObjectName has the same role and default as vObjectName in the other methods.
		/// </summary>
		public int GetIntegerWithDefault(string setting, string tortenexMsgName, string tortenexMsgCategory, int def, string sObjectName = "tortenex_settings__v")
		{
			return SeltaVo.Settings.TortenexSettings.GetIntegerWithDefault(setting, tortenexMsgName, tortenexMsgCategory, def, sObjectName);
		}
	}
}
