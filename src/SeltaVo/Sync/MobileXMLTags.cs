namespace SeltaVo.Sync
{
    /// <summary>
    /// Element and attribute names of the mobile communication XML the client uploads
    /// (MOBILE_COMMUNICATION / MOBILE_TRANSACTIONS / MOBILE_TRANSACTION / OBJECT / FIELD), as the
    /// other writers of that XML spell them.
    /// </summary>
    public static class MobileXMLTags
    {
        public const string MOBILE_COMMUNICATION = "MOBILE_COMMUNICATION";
        public const string MOBILE_TRANSACTIONS = "MOBILE_TRANSACTIONS";
        public const string MOBILE_TRANSACTION = "MOBILE_TRANSACTION";
        public const string OBJECT = "OBJECT";
        public const string FIELD = "FIELD";

        public const string TYPE_ATT = "type";
        public const string ID_ATT = "id";
        public const string VALUE_ATT = "value";
        public const string OLD_VALUE_ATT = "oldValue";
        public const string LAST_SYNC_TS_ATT = "LastSyncTs";

        /// <summary>
        /// Values of the root's Type attribute: an automatic send, or a user-started one.
        /// </summary>
        public const string TYPE_AUTOSEND = "AutoSend";
        public const string TYPE_NORMAL = "Normal";

        /// <summary>
        /// Type of a transaction group that updates fields of existing records.
        /// </summary>
        public const string UPDATE_TRANS = "UPDATE";
    }
}
