
/*
 * Models a speaker master record whose identifier, status, account, photo file, furigana and tier
 * fields all start empty. name and Identifier expose name__v and speaker_identifier__v as
 * read-only values.
 */
namespace SeltaVo.Model.EM
{
    public class MEMSpeaker : MEMObject, IEMSpeakerObjectResponding
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            /// <summary>
            /// em_speaker_status repeats the property name em_speaker_status__v, so the two must
            /// change together.
            /// </summary>
            public const string em_speaker = "em_speaker__v";
            public const string em_speaker_status = "em_speaker_status__v";
        }

        /// <summary>
        /// em_speaker_status__v is a string, so a member's ToString() form, such as "approved__v",
        /// is the text to compare with.
        /// </summary>
        public enum EMSpeakerStatus
        {
            approved__v,
            eligible__v,
            expired__v,
            nominated__v,
            rejected__v
        }

        public string speaker_identifier__v
        {
            get { return _speaker_identifier__v; }
            set { SetProperty(ref _speaker_identifier__v, value); }
        }

        public string em_speaker_status__v
        {
            get { return _em_speaker_status__v; }
            set { SetProperty(ref _em_speaker_status__v, value); }
        }

        public string account__v
        {
            get { return _account__v; }
            set { SetProperty(ref _account__v, value); }
        }

        public string photo_file__v
        {
            get { return _photo_file__v; }
            set { SetProperty(ref _photo_file__v, value); }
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

        /// <summary>
        /// name__v is inherited. This alias and Identifier are evaluated on each read and have no
        /// setters.
        /// </summary>
        public string name => name__v;

        public string Identifier => speaker_identifier__v;
        
        private string _speaker_identifier__v = string.Empty;
        private string _em_speaker_status__v = string.Empty;
        private string _account__v = string.Empty;
        private string _photo_file__v = string.Empty;
        private string _furigana__v = string.Empty;
        private string _tier__v = string.Empty;
    }
}
