namespace SeltaVo.Sync
{
    /// <summary>
    /// Header names and media types of the sync's own uploads (the zipped transaction files).
    /// Unlike Tortenex.CrmDesktop.Common.Constants.HttpConstants, CapabilityLevel here is the
    /// header's name; its value is given by the caller.
    /// </summary>
    internal static class HttpConstants
    {
        public const string XVaultSession = "X-Vault-Session";
        public const string XVaultEndpoint = "X-Vault-Endpoint";
        public const string CapabilityLevel = "capabilityLevel";
        public const string ApplicationZip = "application/zip";
        public const string GZip = "gzip";
    }
}
