/*
 * Structs serve only as holders of string constants whose values equal their names.
 */
namespace SeltaVo.Sync
{
    /// <summary>
    /// Const values are compiled into each caller, so changing one requires those callers to be
    /// rebuilt.
    /// </summary>
    public struct MobileTransactionUploadStatus
    {
        public const string SUCCESS = "SUCCESS";
        public const string FAILURE = "FAILURE";
    }

    public struct MobileTransactionJobStatus
    {
        public const string COMPLETE = "COMPLETE";
        public const string INCOMPLETE = "INCOMPLETE";
        public const string FAIL = "FAIL";
    }
}
