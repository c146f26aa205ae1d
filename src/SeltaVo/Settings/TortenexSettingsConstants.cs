namespace SeltaVo.Settings
{
    /// <summary>
    /// Names of the settings objects that TortenexSettings reads.
    /// </summary>
    public static class TortenexSettingsConstants
    {
        /// <summary>The settings object that TortenexSettings reads when no other is named.</summary>
        public const string VEEVASETTINGS_OBJ = "tortenex_settings__v";
    }
}
