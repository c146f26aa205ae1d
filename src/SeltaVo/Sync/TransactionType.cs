namespace SeltaVo.Sync
{
    /// <summary>
    /// Types of transactions the system supports
    /// </summary>
    public enum TransactionType
    {
        /// <summary>
        /// A call or service call that is saved to the device
        /// </summary>
        CallReport = 0,
        /// <summary>
        /// Sent when an object is created on the device (ECG attachments, Call_Participant_vod, Territory Management records, etc.)
        /// </summary>
        ObjectSync = 1,
        /// <summary>
        /// Update existing objects
        /// </summary>
        UpdateObject = 2,
        /// <summary>
        /// Used to sort samples for drop off
        /// </summary>
        OrderObject = 3,
        /// <summary>
        /// Create new objects (Sample Orders)
        /// </summary>
        MasterDetailObject = 4,
        /// <summary>
        /// Delete on-device objects
        /// </summary>
        DeleteObject = 5,
        /// <summary>
        /// Saving a call objective
        /// This is used to send up the Effort Match Prediction model
        /// * details
        /// </summary>
        CallObjective = 6,
        /// <summary>
        /// Used for expenses
        /// </summary>
        ExpenseObject = 7
    }
}
