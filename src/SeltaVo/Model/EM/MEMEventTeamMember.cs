
/*
 * Models an event team member record derived from MEMEventRelatedObject. It holds a member-type
 * string, a team_member__v link, a group name, first and last names, email and phone, a role, and
 * signature data. String fields start empty except this class's own event__v, which starts null,
 * and the signature time also starts null. TeamMemberType gives three member-type names as text.
 */
namespace SeltaVo.Model.EM
{
    public class MEMEventTeamMember : MEMEventRelatedObject
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            /// <summary>
            /// role, phone_number and email equal the property names below, so each pair must
            /// change together.
            /// </summary>
            public const string em_event_team_member = "em_event_team_member__v";
            public const string role = "role__v";
            public const string phone_number = "phone_number__v";
            public const string email = "email__v";
        }

        /// <summary>
        /// team_member_type__v is a string, so comparisons use a member's ToString() form, such as
        /// "write_in__v".
        /// </summary>
        public enum TeamMemberType
        {
            user__v,
            group__v,
            write_in__v
        }

        /// <summary>
        /// Declares its own event__v and backing field, which hide the inherited ones. Code holding
        /// this object as MEMEventRelatedObject reads and writes the base field, not this one.
        /// </summary>
        public string event__v
        {
            get { return _event__v; }
            set { SetProperty(ref _event__v, value); }
        }

        public string team_member_type__v
        {
            get { return _team_member_type__v; }
            set { SetProperty(ref _team_member_type__v, value); }
        }

        public string team_member__v
        {
            get { return _team_member__v; }
            set { SetProperty(ref _team_member__v, value); }
        }

        public string virtual_role__v
        {
            get { return _virtual_role__v; }
            set { SetProperty(ref _virtual_role__v, value); }
        }

        public string group_name__v
        {
            get { return _group_name__v; }
            set { SetProperty(ref _group_name__v, value); }
        }

        public string first_name__v
        {
            get { return _first_name__v; }
            set { SetProperty(ref _first_name__v, value); }
        }

        public string last_name__v
        {
            get { return _last_name__v; }
            set { SetProperty(ref _last_name__v, value); }
        }

        public string email__v
        {
            get { return _email__v; }
            set { SetProperty(ref _email__v, value); }
        }

        public string phone_number__v
        {
            get { return _phone_number__v; }
            set { SetProperty(ref _phone_number__v, value); }
        }

        public string role__v
        {
            get { return _role__v; }
            set { SetProperty(ref _role__v, value); }
        }

        public string signature__v
        {
            get { return _signature__v; }
            set { SetProperty(ref _signature__v, value); }
        }

        /// <summary>
        /// Nullable and null until a signature time is assigned; it is set independently of
        /// signature__v.
        /// </summary>
        public System.DateTime? signature_datetime__v
        {
            get { return _signature_datetime__v; }
            set { SetProperty(ref _signature_datetime__v, value); }
        }

        /// <summary>
        /// No initializer, so this field starts null, whereas the inherited event__v field starts
        /// empty.
        /// </summary>
        private string _event__v;
        private string _team_member_type__v = string.Empty;
        private string _team_member__v = string.Empty;
        private string _virtual_role__v = string.Empty;
        private string _group_name__v = string.Empty;
        private string _first_name__v = string.Empty;
        private string _last_name__v = string.Empty;
        private string _email__v = string.Empty;
        private string _phone_number__v = string.Empty;
        private string _role__v = string.Empty;
        private string _signature__v = string.Empty;
        private System.DateTime? _signature_datetime__v;
    }
}
