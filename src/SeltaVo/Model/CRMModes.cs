namespace SeltaVo.Model
{
    /// <summary>
    /// Values of a data change request's network_customer_master_mode__v: 0 when the change does
    /// not go to the network customer master (no network mode, third-party record types), which
    /// VMAccountDetail and VMAddress set.
    /// </summary>
    public static class CRMModes
    {
        public const int NotUpdated = 0;
    }
}
