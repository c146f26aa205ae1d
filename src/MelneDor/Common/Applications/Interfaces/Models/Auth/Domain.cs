using Newtonsoft.Json;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Models.Auth;

namespace MelneDor.Common.Applications.Interfaces.Models.Auth
{
    /// <summary>
    /// Domain
    /// </summary>
    public class Domain
    {
        /// <summary>
        /// DomainName
        /// </summary>
        [JsonProperty("domain_name__v")]
        public string DomainName { get; set; }
        /// <summary>
        /// DomainType
        /// </summary>
        [JsonProperty("domain_type__v")]
        public string DomainType { get; set; }
        /// <summary>
        /// Vaults
        /// </summary>
        [JsonProperty("vaults__v")]
        public List<Vault> Vaults { get; set; }
    }
}
