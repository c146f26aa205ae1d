using System;
using System.Collections.ObjectModel;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Attendee lists of a call report for the attendee controls and the attendee-specific field
    /// sections: the attending account attendees and the attending user attendees, in the order of
    /// CallReport.Attendees. The attendee hubs report when they close (OnAttendeeDialogComplete);
    /// the lists are then rebuilt, a subclass updates its own lists (UpdateMassCallAttendees) and
    /// UpdateASFSections is raised so the sections are rendered again.
    /// </summary>
    public class VMCallAttendees : TortenexObservableObject
    {
        #region Constructors

        /// <summary>
        /// Leaves CallReport unset; the lists stay empty.
        /// </summary>
        public VMCallAttendees()
        {
        }

        public VMCallAttendees(VMCallReport callReport)
        {
            CallReport = callReport;
            RefreshAttendingAttendees();
        }

        #endregion // Constructors

        #region Bindable properties

        public VMCallReport CallReport { get; set; }

        readonly ObservableCollection<VMCallEntity> _attendingAccountAttendees = new ObservableCollection<VMCallEntity>();
        /// <summary>
        /// Attending attendees whose entity is an account.
        /// </summary>
        public ObservableCollection<VMCallEntity> AttendingAccountAttendees => _attendingAccountAttendees;

        readonly ObservableCollection<VMCallEntity> _attendingUserAttendees = new ObservableCollection<VMCallEntity>();
        /// <summary>
        /// Attending attendees that are users.
        /// </summary>
        public ObservableCollection<VMCallEntity> AttendingUserAttendees => _attendingUserAttendees;

        readonly ObservableCollection<VMCallEntity> _selectedUniqueAttendees = new ObservableCollection<VMCallEntity>();
        /// <summary>
        /// Attending account attendees of a unique group call whose mass checkbox is ticked
        /// (SelectedForMass); kept by UniqueCallAttendeesSelectionChanged.
        /// </summary>
        public ObservableCollection<VMCallEntity> SelectedUniqueAttendees => _selectedUniqueAttendees;

        #endregion

        /// <summary>
        /// Raised after an attendee hub closed and the lists were rebuilt, so the attendee-specific
        /// field sections can be rendered again.
        /// </summary>
        public event EventHandler UpdateASFSections;

        /// <summary>
        /// Called by the account hub (true) and the user hub (false) when it closes, after Done or
        /// Cancel: rebuilds the attending lists; after the account hub a subclass also updates its
        /// own account lists.
        /// </summary>
        public void OnAttendeeDialogComplete(bool accountAttendees)
        {
            RefreshAttendingAttendees();
            if (accountAttendees)
            {
                UpdateMassCallAttendees();
            }
            UpdateASFSections?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when a mass checkbox of a unique group call attendee was clicked: gathers the
        /// attending account attendees that are now selected for mass detailing.
        /// </summary>
        public void UniqueCallAttendeesSelectionChanged()
        {
            _selectedUniqueAttendees.Clear();
            foreach (VMCallEntity attendee in _attendingAccountAttendees)
            {
                // The call's own entity has no mass checkbox.
                if (attendee.SelectedForMass && attendee != CallReport?.Entity)
                {
                    _selectedUniqueAttendees.Add(attendee);
                }
            }
        }

        #region Helpers

        /// <summary>
        /// Lets a subclass rebuild lists of its own after the account attendees changed.
        /// </summary>
        protected virtual void UpdateMassCallAttendees()
        {
        }

        private void RefreshAttendingAttendees()
        {
            _attendingAccountAttendees.Clear();
            _attendingUserAttendees.Clear();
            if (CallReport?.Attendees != null)
            {
                foreach (VMCallEntity attendee in CallReport.Attendees)
                {
                    if (!attendee.Attending)
                    {
                        continue;
                    }
                    if (attendee.EntityType == eCallEntityType.User)
                    {
                        _attendingUserAttendees.Add(attendee);
                    }
                    else if (attendee.IsAccount)
                    {
                        _attendingAccountAttendees.Add(attendee);
                    }
                }
            }
            // Attendees that left the attending accounts drop out of the mass selection.
            for (int i = _selectedUniqueAttendees.Count - 1; i >= 0; i--)
            {
                if (!_attendingAccountAttendees.Contains(_selectedUniqueAttendees[i]))
                {
                    _selectedUniqueAttendees.RemoveAt(i);
                }
            }
        }

        #endregion // Helpers
    }
}
