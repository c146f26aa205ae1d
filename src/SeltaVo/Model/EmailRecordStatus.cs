namespace SeltaVo.Model
{
    /// <summary>
    /// State of an email record.
    /// </summary>
    public enum EmailRecordStatus
    {
        Sent,      // Email has been sent
        Scheduled, // Email is scheduled to be sent
        Draft      // Email is saved as draft
    }
}
