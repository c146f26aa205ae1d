namespace SeltaVo.Settings
{
    /// <summary>
    /// Values of the data_change_request_mode__v setting (TortenexSettings.DCRChangeRequestMode).
    /// </summary>
    public static class DCRMode
    {
        public const int disabled = 0;
    }
}
