using System;
using System.Collections.Generic;
using System.Linq;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// The attendee lists of a call report as the attendee controls show them: the attending
    /// person accounts and the attending users, taken from CallReport.Attendees. The account and
    /// user hubs report back through OnAttendeeDialogComplete, which refreshes the lists and raises
    /// UpdateASFSections so the attendee-specific field sections are drawn again.
    /// </summary>
    public class VMCallAttendees : TortenexObservableObject
    {
        #region Constructors

        /// <summary>
        /// Leaves CallReport null; the lists are empty until it is set.
        /// </summary>
        public VMCallAttendees()
        {
        }

        public VMCallAttendees(VMCallReport callReport)
        {
            CallReport = callReport;
        }

        #endregion // Constructors

        /// <summary>
        /// Raised after an attendee hub closes, once the lists have been refreshed.
        /// </summary>
        public event EventHandler UpdateASFSections;

        public VMCallReport CallReport { get; set; }

        #region Bindable properties

        /// <summary>
        /// Attending person account attendees, in the order of CallReport.Attendees.
        /// </summary>
        public List<VMCallEntity> AttendingAccountAttendees => AttendingAttendees(eCallEntityType.Person_Account);

        /// <summary>
        /// Attending user attendees, in the order of CallReport.Attendees.
        /// </summary>
        public List<VMCallEntity> AttendingUserAttendees => AttendingAttendees(eCallEntityType.User);

        /// <summary>
        /// Attending account attendees ticked for mass detailing in a unique group call.
        /// </summary>
        public List<VMCallEntity> SelectedForMassAttendees => AttendingAccountAttendees.Where(x => x.SelectedForMass).ToList();

        public bool HasSelectedForMassAttendees => SelectedForMassAttendees.Count > 0;

        #endregion // Bindable properties

        /// <summary>
        /// Called by the account hub (accounts true) or the user hub (accounts false) when it
        /// closes, whether by Done or by Cancel.
        /// </summary>
        public void OnAttendeeDialogComplete(bool accounts)
        {
            if (accounts)
            {
                RaisePropertyChanged(nameof(AttendingAccountAttendees));
                UniqueCallAttendeesSelectionChanged();
            }
            else
            {
                RaisePropertyChanged(nameof(AttendingUserAttendees));
            }

            UpdateMassCallAttendees();
            UpdateASFSections?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when a unique group attendee's mass checkbox is clicked.
        /// </summary>
        public void UniqueCallAttendeesSelectionChanged()
        {
            RaisePropertyChanged(nameof(SelectedForMassAttendees));
            RaisePropertyChanged(nameof(HasSelectedForMassAttendees));
        }

        #region Helpers

        /// <summary>
        /// Mass calls keep their own list of attending attendees; see VMMassCallAttendees.
        /// </summary>
        protected virtual void UpdateMassCallAttendees()
        {
        }

        private List<VMCallEntity> AttendingAttendees(eCallEntityType entityType)
        {
            if (CallReport?.Attendees == null)
            {
                return new List<VMCallEntity>();
            }

            return CallReport.Attendees.Where(x => x.Attending && x.EntityType == entityType).ToList();
        }

        #endregion // Helpers
    }
}
