namespace SeltaVo.ViewModel.OrderManagement
{
    /// <summary>
    /// Order Management has a preference for the Net Amount Level option
    /// This enum will be used to compare with the Order Management Preference
    /// </summary>
    public enum EnumNetAmountLevel
    {
        /// <summary>
        /// Values match the preference's stored numbers, so parsing depends on them; do not
        /// renumber.
        /// </summary>
        None = 0,           // Start from 0, because we will parse Order Management Pref using this enum
        Product = 1,
        Brand = 2,
        Group = 3,
        Order = 4
    }
}
