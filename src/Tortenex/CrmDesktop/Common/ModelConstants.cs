namespace Tortenex.CrmDesktop.Common;

/// <summary>
/// Column and table names of the local SQLite database itself (as opposed to the Vault object and
/// field names in SeltaVo.Model.ModelConstants).
/// </summary>
public static class ModelConstants
{
    public const string ID = "id";
    public const string MOBILE_ID_VOD = "mobile_id__v";

    /// <summary>
    /// Local table that maps the mobile id of an uploaded attachment to its Vault id.
    /// </summary>
    public const string ATTACHMENT_VAULT_ID_LOOKUP = "attachment_vault_id_lookup";
}
