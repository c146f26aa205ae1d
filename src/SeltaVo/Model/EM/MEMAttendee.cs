/*
 * Holds one event attendee record as a property bag. Each field keeps its API name, and every
 * setter hands the backing field and the new value to the base SetProperty.
 * IEMAttendeeObjectResponding is a narrow read view over the same fields, covering the event link
 * and the signature data. The nested Names constants and the two enums give the API names and the
 * status and type values. The fields themselves stay plain strings.
 */
using System.Data.Common;
using System.Linq.Expressions;

namespace SeltaVo.Model.EM
{
    /// <summary>
    /// MEMAttendee implements this read view without separate storage. Each member reads a field of
    /// the class directly.
    /// </summary>
    public interface IEMAttendeeObjectResponding
    {
        #region Attendee

        string eventId { get; }
        DateTime? signature_datetime__v { get; }

        /// <summary>
        /// The interface declares this as nullable. MEMAttendee backs it with a non-nullable string
        /// that starts as an empty string, so through the model it reads empty rather than null
        /// until it is set.
        /// </summary>
        string? signature__v { get; }

        string? signee__v { get; }
        #endregion
    }
    public class MEMAttendee : MEMObject, IEMAttendeeObjectResponding
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            /// <summary>
            /// Apart from em_attendee, which names the object itself, each value equals the name of
            /// the matching property on this class.
            /// </summary>
            public const string em_attendee = "em_attendee__v";
            public const string attendee_name = "attendee_name__v";
            public const string em_attendee_status = "em_attendee_status__v";
            public const string meal_opt_in = "meal_opt_in__v";
            public const string account_identifier = "account_identifier__v";
            public const string child_account = "child_account__v";
        }

        /// <summary>
        /// em_attendee_status__v stores plain text, so a comparison with a member here goes through
        /// the member's name. For example, EMAttendeeStatus.signed__v.ToString() gives "signed__v".
        /// </summary>
        public enum EMAttendeeStatus { accepted__v, approved__v, attended__v, cleared_signature__v, invited__v, nominated__v, registered__v, registration_approved__v, registration_rejected__v, rejected__v, signed__v };
        /// <summary>
        /// attendee_type__v is also a plain string, so the same name-based comparison applies to
        /// these members.
        /// </summary>
        public enum EMAttendeeType { account__v, child_account__v, person__v, user__v, walk_in__v };

        #region Attendee
        /// <summary>
        /// This field has no initializer, so event__v, and eventId through it, is null until
        /// assigned. The fields given string.Empty below behave differently.
        /// </summary>
        private string _event__v;
        public string event__v
        {
            get => _event__v;
            set => base.SetProperty(ref _event__v, value);
        }

        /// <summary>
        /// Starts as an empty string rather than null, as person__v and user__v below also do. A
        /// string check on an unset link therefore sees empty.
        /// </summary>
        private string _account__v = string.Empty;
        public string account__v
        {
            get => _account__v;
            set => base.SetProperty(ref _account__v, value);
        }

        private string _person__v = string.Empty;
        public string person__v
        {
            get => _person__v;
            set => base.SetProperty(ref _person__v, value);
        }

        private string _user__v = string.Empty;
        public string user__v
        {
            get => _user__v;
            set => base.SetProperty(ref _user__v, value);
        }

        /// <summary>
        /// Unlike first_name__v and last_name__v below, this field has no initializer, so it starts
        /// null.
        /// </summary>
        private string _attendee_name__v;
        public string attendee_name__v
        {
            get => _attendee_name__v;
            set => base.SetProperty(ref _attendee_name__v, value);
        }

        private string _child_account__v;
        public string child_account__v
        {
            get => _child_account__v;
            set => base.SetProperty(ref _child_account__v, value);
        }

        private string _em_attendee_status__v;
        public string em_attendee_status__v
        {
            get => _em_attendee_status__v;
            set => base.SetProperty(ref _em_attendee_status__v, value);
        }

        /// <summary>
        /// Defaults to false, so a record that never sets this field reads as not opted in.
        /// </summary>
        private bool _meal_opt_in__v;
        public bool meal_opt_in__v
        {
            get => _meal_opt_in__v;
            set => base.SetProperty(ref _meal_opt_in__v, value);
        }

        private string _account_identifier__v;
        public string account_identifier__v
        {
            get => _account_identifier__v;
            set => base.SetProperty(ref _account_identifier__v, value);
        }

        private string _attendee_type__v = string.Empty;
        public string attendee_type__v
        {
            get => _attendee_type__v;
            set => base.SetProperty(ref _attendee_type__v, value);
        }

        private string _walk_in_status__v = string.Empty;
        public string walk_in_status__v
        {
            get => _walk_in_status__v;
            set => base.SetProperty(ref _walk_in_status__v, value);
        }

        private string _attendee_account_type__v = string.Empty;
        public string attendee_account_type__v
        {
            get => _attendee_account_type__v;
            set => base.SetProperty(ref _attendee_account_type__v, value);
        }

        private string _first_name__v = string.Empty;
        public string first_name__v
        {
            get => _first_name__v;
            set => base.SetProperty(ref _first_name__v, value);
        }

        private string _last_name__v = string.Empty;
        public string last_name__v
        {
            get => _last_name__v;
            set => base.SetProperty(ref _last_name__v, value);
        }

        private string _furigana__v = string.Empty;
        public string furigana__v
        {
            get => _furigana__v;
            set => base.SetProperty(ref _furigana__v, value);
        }

        private string _title__v = string.Empty;
        public string title__v
        {
            get => _title__v;
            set => base.SetProperty(ref _title__v, value);
        }

        private string _credentials__v = string.Empty;
        public string credentials__v
        {
            get => _credentials__v;
            set => base.SetProperty(ref _credentials__v, value);
        }

        /// <summary>
        /// Returns attendee_name__v as it is, with no fallback, so the display name is null before
        /// a name is set.
        /// </summary>
        protected override string PreferredDisplayName => this.attendee_name__v;

        /// <summary>
        /// Satisfies the interface's eventId by reading event__v directly, with no field of its
        /// own.
        /// </summary>
        public string eventId => this.event__v;

        /// <summary>
        /// Nullable, so a record without a signature time stays null instead of reading
        /// DateTime.MinValue.
        /// </summary>
        private DateTime? _signature_datetime__v;
        public DateTime? signature_datetime__v
        {
            get => _signature_datetime__v;
            set => base.SetProperty(ref _signature_datetime__v, value);
        }

        private string _signature__v = string.Empty;
        public string signature__v
        {
            get => _signature__v;
            set => base.SetProperty(ref _signature__v, value);
        }

        /// <summary>
        /// Starts empty, like signature__v, so the interface sees empty rather than null for both
        /// until they are set.
        /// </summary>
        private string _signee__v = string.Empty;
        public string signee__v
        {
            get => _signee__v;
            set => base.SetProperty(ref _signee__v, value);
        }

        #endregion
    }
}
