namespace Tortenex.CrmDesktop.Common.Features
{
    /// <summary>
    /// Result of executing a command or other operation
    /// </summary>
    public enum ExecResult
    {
        /// <summary>
        /// NoOp is the zero value, so an unset result means nothing was done.
        /// </summary>
        NoOp,
        Success,
        Failure,
        // A modal's positive and negative buttons (ModalVM) end it with these.
        Positive = Success,
        Negative = Failure,
        // The user declined (CallModeVM.EndCall when the end-call prompt is cancelled).
        Cancelled,
        // Spellings the SeltaVo views and view models read.
        OK = Success,           // VMAccounts, VMChildAccount, NAWDetailControl, VCallObjectiveBlocks (modal confirmed)
        POSITIVE = Positive,    // VMDCRNotes
        Fail = Failure,         // VMCallReport (EndCall result)
        Cancel = Cancelled,     // NAWDetailControl (modal cancelled)
        eCancelled = Cancelled, // OverlayController.CloseOverlay
        Abort = Cancelled       // VMCallReport.DeleteAsync (user declined ending the call)
    }
}
