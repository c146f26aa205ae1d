namespace TortenexObjects
{
    /// <summary>
    /// The id and name columns that every Vault object has (VMLinkLabel selects them).
    /// </summary>
    public static class MUtils
    {
        public const string ID = "id";
        public const string VAULT_NAME = "name__v";
    }
}
