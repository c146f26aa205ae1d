using System;
using System.IO;
using CommonServiceLocator;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace Tortenex.CrmDesktop.Common.Models.Auth
{
    /// <summary>
    /// Vault Object
    /// </summary>
    public class Vault
    {
        /// <summary>
        /// The current Vault application family name.
        /// </summary>
        private const string VaultAppFamilyCurrent = "vaultcrm_v";

        /// <summary>
        /// The legacy Vault application family name, kept for backward compatibility
        /// with historical items, for example Vaults that users have previously authenticated against.
        /// </summary>
        private const string VaultAppFamilyAlternate = "vaultcrm__v";

        /// <summary>
        /// Vault host
        /// </summary>
        public string Host
        {
            get
            {
                try
                {
                    return new Uri(Url).Host;
                }
                catch
                {
                    return Url;
                }
            }
        }

        /// <summary>
        /// X-VAULT API endpoint
        /// </summary>
        public string XVaultEndPoint
        {
            get
            {
                try
                {
                    return "https://" + new Uri(Url).Host;
                }
                catch
                {
                    // On a parse failure the raw Url comes back unchanged, so the result may lack
                    // the https prefix.
                    return Url;
                }
            }
        }

        /// <summary>
        /// Id of the vault
        /// </summary>
        [JsonProperty("id")] public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Name of the vault
        /// </summary>
        [JsonProperty("vault_name__v")] public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Endpoint url string
        /// </summary>
        public string Url { get; set; } = string.Empty;

        /// <summary>
        /// Data sync flag
        /// </summary>
        public bool IsSynced { get; set; }

        /// <summary>
        /// Application family name of the vault
        /// </summary>
        [JsonProperty("appFamily")] public string AppFamily { get; set; } = string.Empty;

        /// <summary>
        /// Whether the vault is valid
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(Id) && !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Url);

        /// <summary>
        /// Whether the vault is a CRM specific Application Family.
        /// Callers should use IsVaultCrm for strict validation of against only vaultcrm_v.
        /// The alternate constant remains for broader gating.
        /// </summary>
        public bool IsVaultCrmAppFamily =>
            string.Equals(AppFamily, VaultAppFamilyCurrent, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(AppFamily, VaultAppFamilyAlternate, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Check if the local database of the vault exists
        /// </summary>
        public void CheckSyncStatus()
        {
            // The database path is the common folder, then a "UserName_Id" subfolder, then the
            // database file name. It resolves three services, so it needs the service locator set
            // up and a signed-in user name.
            var dbFilePath = Path.Combine(ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>().VodFolder,
                $"{ServiceLocator.Current.GetInstance<IAuthProvider>().UserName}_{Id}",
                ServiceLocator.Current.GetInstance<IDbConnectionProvider>().DbName);
            // Only the presence of the file is checked, not its contents, so an empty or partial
            // database still counts as synced.
            IsSynced = File.Exists(dbFilePath);
        }
    }
}
