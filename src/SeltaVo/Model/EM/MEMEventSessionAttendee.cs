
/*
 * Models a session attendance record with separate string links to an attendee, a speaker, a team
 * member, the session and ctrl_event__v. Each link is written through SetProperty.
 * event_session__v starts empty and the other four start null.
 */
namespace SeltaVo.Model.EM
{
    public class MEMEventSessionAttendee : MEMObject
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            public const string attendee = "attendee__v";
            public const string speaker = "speaker__v";
            public const string team_member = "team_member__v";
            public const string event_session = "event_session__v";
            public const string ctrl_event = "ctrl_event__v";
        }

        /// <summary>
        /// Relationship name paired with the ctrl_event__v field, using the __vr suffix the same
        /// way MEMEventRelatedObject does for event__v.
        /// </summary>
        public enum Relationship {
            ctrl_event__vr
        }

        public string attendee__v
        {
            get { return _attendee__v; }
            set { SetProperty(ref _attendee__v, value); }
        }

        public string speaker__v
        {
            get { return _speaker__v; }
            set { SetProperty(ref _speaker__v, value); }
        }

        public string team_member__v
        {
            get { return _team_member__v; }
            set { SetProperty(ref _team_member__v, value); }
        }

        public string event_session__v
        {
            get { return _event_session__v; }
            set { SetProperty(ref _event_session__v, value); }
        }

        public string ctrl_event__v
        {
            get { return _ctrl_event__v; }
            set { SetProperty(ref _ctrl_event__v, value); }
        }

        /// <summary>
        /// No initializer, so this field, like the speaker, team member and ctrl_event__v fields,
        /// starts null.
        /// </summary>
        private string _attendee__v;
        private string _speaker__v;
        private string _team_member__v;
        private string _event_session__v = string.Empty;
        private string _ctrl_event__v;
    }
}
