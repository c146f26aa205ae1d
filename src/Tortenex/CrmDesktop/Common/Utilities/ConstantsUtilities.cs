namespace Tortenex.CrmDesktop.Common.Utilities
{
    public static class ConstantsUtilities
    {
        // Longest id the server gives a record; a longer id is a mobile id made on this device
        // (the sync code tests id.Length > 20 for the same thing).
        public const int SF_SMARTID_LENGTH = 20;
    }
}
