/*
 * For mass calls, keeps a bindable list of the call report attendees whose Attending flag is set,
 * filled in the constructor and rebuilt by the UpdateMassCallAttendees override.
 */
using System.Collections.ObjectModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.ViewModel.Call
{
    public class VMMassCallAttendees : VMCallAttendees
    {
        #region Constructors

        public VMMassCallAttendees() : base()
        {
        }

        /// <summary>
        /// First fill, in call report order; the parameterless constructor leaves the list empty.
        /// </summary>
        public VMMassCallAttendees(VMCallReport callReport) : base(callReport)
        {
            foreach (VMCallEntity callEntity in CallReport.Attendees)
            {
                if (callEntity.Attending)
                {
                    _attendingAttendees.Add(callEntity);
                }
            }
        }

        #endregion // Constructors

        #region Bindable properties

        /// <summary>
        /// One collection instance for the object's whole life: it is cleared and refilled, never
        /// replaced, so anything bound to it keeps the same list.
        /// </summary>
        readonly ObservableCollection<VMCallEntity> _attendingAttendees = new ObservableCollection<VMCallEntity>();
        public ObservableCollection<VMCallEntity> AttendingAttendees => _attendingAttendees;

        #endregion

        #region Helpers

        /// <summary>
        /// A full rebuild rather than a diff: an attendee no longer attending drops out, and a
        /// newly attending one appears at its position in the call report.
        /// </summary>
        protected override void UpdateMassCallAttendees()
        {
            // Replace mass call attendees with attending attendees
            _attendingAttendees.Clear();
            foreach (VMCallEntity attendee in CallReport.Attendees)
            {
                // Only add attendees to the list if they are attending
                if (attendee.Attending)
                {
                    _attendingAttendees.Add(attendee);
                }
            }
        }

        #endregion // Helpers
    }
}
