using SeltaVo.Metadata;
using SeltaVo.Settings;

namespace SeltaVo.Database.TableConstants
{
    /// <summary>
    /// Keys of the tortenex_settings__v rows read by the call report.
    /// </summary>
    public static class ConstantsTable_TortenexSettings
    {
        public const string Setting_enable_location_services = TortenexSettingConstants.ENABLE_LOCATION_SERVICES;
        public const string Setting_disable_call_datetime_overwrite__v = "disable_call_datetime_overwrite__v";
    }
}
