/*
 * Three table names; Account and Attachments repeat ModelConstants.ACCOUNT and
 * ModelConstants.ATTACHMENT.
 */
namespace SeltaVo.Model
{
    /// <summary>
    /// Object (table) names.
    /// </summary>
    public static class VaultApiDefines
    {
        public const string Account = "account__v";
        public const string Attachments = "attachment__sys";
        public const string Tortenex_Settings = "tortenex_settings__v";
    }
}
