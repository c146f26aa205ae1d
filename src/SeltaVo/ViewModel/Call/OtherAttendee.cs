/*
 * Holds one non-account attendee entered on a call: first and last name, designation, a row height
 * for layout, and whether the attendee incurs expense. Changing a name clears its matching error
 * text, and ShouldBeSkipped lets callers tell when none of the identifying fields was filled in.
 */
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.Call
{
    public class OtherAttendee : TortenexObservableObject
    {
        private string _designation = string.Empty;
        private string _firstName;
        /// <summary>
        /// Validation message for FirstName; this class only ever clears it, when FirstName
        /// actually changes.
        /// </summary>
        private string _errFirstName;
        private string _lastName;
        private string _errLastName;
      
        private double _rowHeight;
        private bool _incurExpense;
        public OtherAttendee()
            : base()
        {
            // Every new attendee starts as incurring expense; the setter is private, so within
            // this class this is the only assignment.
            IncurExpense = true;
        }
        public string FirstName
        {
            get { return _firstName; }
            // The error is cleared only when SetProperty reports a real change, so assigning the
            // same name again keeps an existing error visible.
            set { if (SetProperty<string>(ref _firstName, value)) ErrFirstName = string.Empty; }
        }
        public string ErrFirstName
        {
            get { return _errFirstName; }
            set { SetProperty<string>(ref _errFirstName, value); }
        }
        public string LastName
        {
            get { return _lastName; }
            set { if (SetProperty<string>(ref _lastName, value)) ErrLastName = string.Empty; }
        }
        public string ErrLastName
        {
            get { return _errLastName; }
            set { SetProperty<string>(ref _errLastName, value); }
        }
        public string Designation
        {
            get { return _designation; }
            set
            {
                // Null is turned into an empty string, so Designation is never null and matches
                // its initial value.
                if (value == null)
                {
                    value = string.Empty;
                }
                SetProperty<string>(ref _designation, value);
            }
        }
        public bool IncurExpense
        {
            get { return _incurExpense; }
            private set { SetProperty<bool>(ref _incurExpense, value); }
        }

        public double RowHeight
        {
            get { return _rowHeight; }
            set { SetProperty<double>(ref _rowHeight, value); }
        }

        public bool ShouldBeSkipped
        {
            // True only when FirstName, LastName and Designation all pass IsNothing; IncurExpense
            // and RowHeight play no part.
            get { return FirstName.IsNothing() && LastName.IsNothing() && Designation.IsNothing(); }
        }
    }
}
