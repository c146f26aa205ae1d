
/*
 * Models an event speaker record: links to a speaker, an account and an event, a status, a meal
 * opt-in flag, signature data, and travel and lodging details, all written through the inherited
 * SetProperty. Its preferred display name is speaker_name__v. Strings start empty, the bool starts
 * false, and the signature time, lodging-night count and travel distance start null, so null there
 * means not yet given rather than zero. Three read-only aliases at the end expose the speaker
 * link, event link and status under shorter names.
 */
namespace SeltaVo.Model.EM
{
    public class MEMEventSpeaker : MEMObject, IEMEventSpeakerObjectResponding
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            public const string em_event_speaker = "em_event_speaker__v";
            /// <summary>
            /// These five constants equal the names of the properties below, so renaming a property
            /// means changing its constant as well.
            /// </summary>
            public const string speaker = "speaker__v";
            public const string speaker_name = "speaker_name__v";
            public const string speaker_identifier = "speaker_identifier__v";
            public const string meal_opt_in = "meal_opt_in__v";
            public const string em_event_speaker_status = "em_event_speaker_status__v";
        }

        /// <summary>
        /// Feeds speaker_name__v to the inherited display-name logic; speaker_formatted_name__v is
        /// a separate field and plays no part here.
        /// </summary>
        protected override string PreferredDisplayName {
            get => speaker_name__v;
        }

        public string speaker__v
        {
            get { return _speaker__v; }
            set { SetProperty(ref _speaker__v, value); }
        }

        public string speaker_name__v
        {
            get { return _speaker_name__v; }
            set { SetProperty(ref _speaker_name__v, value); }
        }

        public string speaker_identifier__v
        {
            get { return _speaker_identifier__v; }
            set { SetProperty(ref _speaker_identifier__v, value); }
        }

        public string speaker_formatted_name__v
        {
            get { return _speaker_formatted_name__v; }
            set { SetProperty(ref _speaker_formatted_name__v, value); }
        }

        public string account__v
        {
            get { return _account__v; }
            set { SetProperty(ref _account__v, value); }
        }

        public string event__v
        {
            get { return _event__v; }
            set { SetProperty(ref _event__v, value); }
        }

        public string em_event_speaker_status__v
        {
            get { return _em_event_speaker_status__v; }
            set { SetProperty(ref _em_event_speaker_status__v, value); }
        }

        /// <summary>
        /// Starts false, so a speaker record that never sets it reads as not opted in.
        /// </summary>
        public bool meal_opt_in__v
        {
            get { return _meal_opt_in__v; }
            set { SetProperty(ref _meal_opt_in__v, value); }
        }

        public System.DateTime? signature_datetime__v
        {
            get { return _signature_datetime__v; }
            set { SetProperty(ref _signature_datetime__v, value); }
        }

        public string furigana__v
        {
            get { return _furigana__v; }
            set { SetProperty(ref _furigana__v, value); }
        }

        public string tier__v
        {
            get { return _tier__v; }
            set { SetProperty(ref _tier__v, value); }
        }

        public string signature__v
        {
            get { return _signature__v; }
            set { SetProperty(ref _signature__v, value); }
        }

        public string distance_unit_type__v
        {
            get { return _distance_unit_type__v; }
            set { SetProperty(ref _distance_unit_type__v, value); }
        }

        public string speaker_lodging_type__v
        {
            get { return _speaker_lodging_type__v; }
            set { SetProperty(ref _speaker_lodging_type__v, value); }
        }
        

        public string speaker_transportation_method__v
        {
            get { return _speaker_transportation_method__v; }
            set { SetProperty(ref _speaker_transportation_method__v, value); }
        }

        /// <summary>
        /// Nullable, so an unset count (null) stays distinct from zero nights.
        /// </summary>
        public int? speaker_lodging_nights__v
        {
            get { return _speaker_lodging_nights__v; }
            set { SetProperty(ref _speaker_lodging_nights__v, value); }
        }

        /// <summary>
        /// Nullable decimal, where null means no distance given. The number carries no unit of its
        /// own, and distance_unit_type__v is a separate string field.
        /// </summary>
        public decimal? speaker_travel_distance__v
        {
            get { return _speaker_travel_distance__v; }
            set { SetProperty(ref _speaker_travel_distance__v, value); }
        }
        
        private string _speaker__v = string.Empty;
        private string _speaker_name__v = string.Empty;
        private string _speaker_identifier__v = string.Empty;
        private string _speaker_formatted_name__v = string.Empty;
        private string _account__v = string.Empty;
        private string _event__v = string.Empty;
        private string _em_event_speaker_status__v = string.Empty;
        private bool _meal_opt_in__v = false;
        private System.DateTime? _signature_datetime__v;
        private string _furigana__v = string.Empty;
        private string _tier__v = string.Empty;
        private string _signature__v = string.Empty;
        private string _distance_unit_type__v = string.Empty;
        private string _speaker_lodging_type__v = string.Empty;
        private string _speaker_transportation_method__v = string.Empty;
        private int? _speaker_lodging_nights__v = null;
        private decimal? _speaker_travel_distance__v = null;

        /// <summary>
        /// Computed on each read from the backing properties, so they always match speaker__v,
        /// event__v and em_event_speaker_status__v. They have no setters, so changes must go
        /// through those properties.
        /// </summary>
        public string emSpeakerId => speaker__v;
        public string eventId => event__v;
        public string status => em_event_speaker_status__v;
    }
}
