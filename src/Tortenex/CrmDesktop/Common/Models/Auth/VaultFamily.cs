using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.Common.Models.Auth
{
    /// <summary>
    /// VaultFamily BO
    /// </summary>
    public class VaultFamily
    {
        /// <summary>
        /// The match is exact and case-sensitive against the double-underscore name, unlike
        /// Vault.IsVaultCrmAppFamily, which ignores case and accepts two spellings.
        /// </summary>
        private const string CrmVaultName = "vaultcrm__v";

        /// <summary>
        /// Family Name
        /// </summary>
        [JsonProperty("name__v")]
        public string Name { get; set; }
        /// <summary>
        /// Family Label
        /// </summary>
        [JsonProperty("label__v")]
        public string Label { get; set; }
        /// <summary>
        /// Is Vault CRM
        /// </summary>
        public bool IsVaultCrm => Name == CrmVaultName;
    }
}
