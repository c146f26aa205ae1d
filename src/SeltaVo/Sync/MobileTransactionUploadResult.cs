namespace SeltaVo.Sync
{
    /// <summary>
    /// Codes the uploader returns in place of an error count. A real-time upload that fails
    /// returns JSONExceptionError, so its caller can tell it from the -1 of the other sync types
    /// and from a count of failed records (0 or more).
    /// </summary>
    public enum MobileTransactionUploadResult
    {
        JSONExceptionError = -2
    }
}
