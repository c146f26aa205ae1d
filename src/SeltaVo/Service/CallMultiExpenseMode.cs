namespace SeltaVo.Service
{
    /// <summary>
    /// Represents the operating mode for Call Multi-Expense functionality
    /// </summary>
    public enum CallMultiExpenseMode
    {
        /// <summary>
        /// Call Multi-Expense feature is disabled (setting not enabled)
        /// </summary>
        Disabled,

        /// <summary>
        /// Single-Line Mode: Call Expense Fields are hidden, first expense synced with Call Reports
        /// </summary>
        SingleLineMode,

        /// <summary>
        /// Multi-Line Mode: Call Expense Fields are visible, Call Expenses sync independently
        /// </summary>
        MultiLineMode
    }
}
