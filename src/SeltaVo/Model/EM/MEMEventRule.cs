
/*
 * Models an event rule record, bound to em_event_rule__v by the constructor. Its string fields tie
 * a rule to a configuration, country override, material, email template or qualification, and it
 * also holds three attendee-field strings and a speaker-field string. All backing fields start
 * empty. Two enums give the object-type and filter-type names as text, and a constant supplies a
 * default speaker-field string.
 */
namespace SeltaVo.Model.EM
{
    public class MEMEventRule : MEMObject
    {
        /// <summary>
        /// Tokens are wrapped in double semicolons, including a leading and a trailing pair. Split
        /// on ";;" with empty entries removed, it yields eight tokens: CV, Services, RecentEvents,
        /// Training, address__v, em_speaker_status__v, cap_remaining__v and
        /// year_to_date_utilization__v. Splitting on a single ';' with empty entries removed yields
        /// the same eight, so either separator reads it the same way.
        /// </summary>
        public const string DefaultSpeakerFields = ";;CV;;Services;;RecentEvents;;Training;;address__v;;em_speaker_status__v;;cap_remaining__v;;year_to_date_utilization__v;;";
        // Object Type
        public enum ObjectType
        {
            attendee_fields__v,
            child_event_settings__v,
            material__v,
            registration__v,
            speaker_fields__v,
            speaker_qualification__v,
            stage_settings__v,
            walk_in_fields__v
        }

        /// <summary>
        /// filter_type__v is a plain string, so these member names, written with ToString(), give
        /// the three texts it can be compared with.
        /// </summary>
        public enum FilterType
        {
            mandatory__v,
            optional_on__v,
            optional_off__v
        }

        public MEMEventRule()
        {
            this.SObjName = "em_event_rule__v";
        }

        public string account_attendee_fields__v
        {
            get { return _account_attendee_fields__v; }
            set { SetProperty(ref _account_attendee_fields__v, value); }
        }

        public string user_attendee_fields__v
        {
            get { return _user_attendee_fields__v; }
            set { SetProperty(ref _user_attendee_fields__v, value); }
        }

        public string contact_attendee_fields__v
        {
            get { return _contact_attendee_fields__v; }
            set { SetProperty(ref _contact_attendee_fields__v, value); }
        }

        public string country_override__v
        {
            get { return _country_override__v; }
            set { SetProperty(ref _country_override__v, value); }
        }

        public string email_template__v
        {
            get { return _email_template__v; }
            set { SetProperty(ref _email_template__v, value); }
        }

        public string event_configuration__v
        {
            get { return _event_configuration__v; }
            set { SetProperty(ref _event_configuration__v, value); }
        }

        public string filter_type__v
        {
            get { return _filter_type__v; }
            set { SetProperty(ref _filter_type__v, value); }
        }

        public string material__v
        {
            get { return _material__v; }
            set { SetProperty(ref _material__v, value); }
        }

        public string qualification__v
        {
            get { return _qualification__v; }
            set { SetProperty(ref _qualification__v, value); }
        }

        public string speaker_fields__v
        {
            get { return _speaker_fields__v; }
            set { SetProperty(ref _speaker_fields__v, value); }
        }

        private string _country_override__v = string.Empty;
        private string _email_template__v = string.Empty;
        private string _event_configuration__v = string.Empty;
        private string _material__v = string.Empty;
        private string _account_attendee_fields__v = string.Empty;
        private string _user_attendee_fields__v = string.Empty;
        private string _contact_attendee_fields__v = string.Empty;
        private string _filter_type__v = string.Empty;
        private string _qualification__v = string.Empty;
        private string _speaker_fields__v = string.Empty;
    }
}
