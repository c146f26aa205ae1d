/*
 * Gathers HTTP header names, the JSON media type, a capability header with its value, and
 * communication timeouts for the client code.
 */
namespace Tortenex.CrmDesktop.Common.Constants
{
    public static class HttpConstants
    {
        public const string Accept = "Accept";
        public const string Authorization = "Authorization";
        public const string application_json = "application/json";
        public const string Content_Type = "Content_Type";
        public const string X_Network_Session_Id = "X-Network-Session-Id";
        public const string X_Vault_Endpoint = "X-Vault-Endpoint";
        public const string X_Vault_Session = "X-Vault-Session";
        public const string X_Content_Last_Modified = "X-Content-Last-Modified";
        public const string X_Device_ID = "X-Device-ID";
        public const string X_Vault_Document_Model = "X-Vault-Document-Model";
        public const string CapabilityLevelHeader = "capabilityLevel";
        /// <summary>
        /// Held as a string because it pairs with CapabilityLevelHeader as a header value.
        /// </summary>
        public const string CapabilityLevel = "3";
        /// <summary>
        /// If read as milliseconds, the four timeouts come to 30 minutes, 5 minutes, 1 minute and
        /// 15 seconds.
        /// </summary>
        public const int COMM_TIMEOUT = 1800000;
        public const int COMM_TIMEOUT_AUTO = 300000;
        public const int COMM_TIMEOUT_AUTH = 60000;
        public const int COMM_TIMEOUT_CONTENT = 15000;
    }
}
