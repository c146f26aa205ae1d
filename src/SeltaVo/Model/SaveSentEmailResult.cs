/*
 * Holds the outcome of saving a sent email. HasErrors and IsRescheduleSuccess are derived from the
 * error block and the operation.
 */
using System;
using System.Collections.ObjectModel;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.Model
{
    public class SaveSentEmailResult
    {
        // Operation type
        public EmailSaveOperation Operation { get; set; }

        // Overall status
        public EmailRecordStatus Status { get; set; }

        // Error block
        public EmailValidationErrorBlock ErrorBlock { get; set; } = new ();

        // Convenience accessors
        public ObservableCollection<MELREZAMailValidationErrorInfo> Errors => ErrorBlock?.Errors;
        /// <summary>
        /// False when ErrorBlock or its Errors is null, because the lifted comparison of null with
        /// 0 is false.
        /// </summary>
        public bool HasErrors => ErrorBlock?.Errors?.Count > 0;

        public int SuccessCount { get; set; }
        public int TotalCount { get; set; }

        public string DocumentName { get; set; }

        public DateTime? ScheduledDate { get; set; }
        /// <summary>
        /// True only when the operation is Reschedule and no errors are recorded.
        /// </summary>
        public bool IsRescheduleSuccess => Operation == EmailSaveOperation.Reschedule && !HasErrors;
    }

}
