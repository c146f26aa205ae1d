namespace SeltaVo.Model
{
    /// <summary>
    /// Specifies the type of save operation to perform on an email record
    /// </summary>
    public enum EmailSaveOperation
    {
        /// <summary>Create a new email record (normal flow)</summary>
        Create,
        
        /// <summary>Update existing email record</summary>
        Update,
        
        /// <summary>Reschedule email: mark old record Discarded, create new Scheduled record</summary>
        Reschedule,
        
        /// <summary>Unschedule email: mark old record Discarded, create new Unscheduled record to preserve pending edits</summary>
        Unschedule,
        
        /// <summary>Discard email: mark old record Discarded only</summary>
        Discard,
        
        /// <summary>Recreate email from unscheduled state: discard all Unscheduled records and create new Scheduled record</summary>
        RecreateFromUnscheduled
    }
}
