/*
 * Maps a JSON user-profile payload onto properties through Newtonsoft JsonProperty names, so the
 * C# names can differ from the snake_case keys. Nothing is validated or defaulted, and keys absent
 * from the JSON leave their properties null after deserialization. UserDisplayName is the one
 * computed value, built from the name fields.
 */
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Features;

namespace MelneDor.Common.Applications.Models.Settings
{
    public class UserInfoSettings
    {
        [JsonProperty("id")]
        public string Id { set; get; }

        [JsonProperty("user_name")]
        public string UserName { set; get; }

        [JsonProperty("first_name")]
        public string FirstName { set; get; }

        [JsonProperty("last_name")]
        public string LastName { set; get; }

        [JsonProperty("name")]
        public string Name { set; get; }

        /// <summary>
        /// When Name.IsSomething(true) is false, FirstName and LastName are joined with one space:
        /// "Ann" and "Lee" give "Ann Lee". A null part concatenates as empty, so a missing LastName
        /// leaves "Ann " with a trailing space.
        /// </summary>
        public string UserDisplayName => !Name.IsSomething(true) ? FirstName + " " + LastName : Name;

        [JsonProperty("email")]
        public string Email { set; get; }

        [JsonProperty("language")]
        public string Language { set; get; }

        [JsonProperty("locale")]
        public string Locale { set; get; }

        [JsonProperty("security_profile")]
        public string SecurityProfile { set; get; }

        [JsonProperty("application_profile")]
        public string ApplicationProfile { set; get; }

        [JsonProperty("preferred_currency")]
        public string PreferredCurrency { set; get; }

        [JsonProperty("user_type")]
        public string UserType { set; get; }

        [JsonProperty("license_type")]
        public string LicenseType { set; get; }

        [JsonProperty("time_zone")]
        public string TimeZone { set; get; }

        [JsonProperty("default_currency")]
        public string DefaultCurrency { set; get; }

        /// <summary>
        /// Roles and Groups are untyped, so each element is whatever Json.NET produces for that
        /// JSON value, such as a JObject for an object or a string for a string.
        /// </summary>
        [JsonProperty("roles")]
        public object[] Roles { set; get; }

        [JsonProperty("groups")]
        public object[] Groups { set; get; }

        [JsonProperty("vault_id")]
        public string VaultId { set; get; }

        [JsonProperty("vault_name")]
        public string VaultName { set; get; }

        [JsonProperty("environment")]
        public string Environment { set; get; }

        [JsonProperty("tenant_id")]
        public string TenantId { set; get; }      
    }
}
