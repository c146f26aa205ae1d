namespace Common.Models.Settings
{
    /// <summary>
    /// Raw network_settings__v record (one row per application profile, the empty profile being the
    /// global row).
    /// </summary>
    public class MAccountNetworkSettings
    {
        public string name__v { set; get; }
        public string application_profile__v { set; get; }
        /// <summary>
        /// 1 is network customer master mode; 0 or any other value is not.
        /// </summary>
        public int network_customer_master_mode__v { set; get; }
        public string crm_managed_account_types__v { set; get; }
        public string third_party_managed_account_types__v { set; get; }
        public bool activate_network_account_search__v { set; get; }

        public bool ActivateNetworkAccountSearch => activate_network_account_search__v;
    }
}
