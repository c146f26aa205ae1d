
/*
 * Models an event session, bound to em_event_session__v, that inherits the event__v link and adds
 * nullable start and end times, both starting null. Names.em_event_session repeats the same object
 * name, so the two values must change together.
 */
namespace SeltaVo.Model.EM
{
    public class MEMEventSession : MEMEventRelatedObject {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            public const string em_event_session = "em_event_session__v";
        }

        private System.DateTime? _start_time__v;
        private System.DateTime? _end_time__v;
        public MEMEventSession() {
            this.SObjName = "em_event_session__v";
        }
        public System.DateTime? start_time__v {
            get { return _start_time__v; }
            set { SetProperty(ref this._start_time__v, value); }
        }
        public System.DateTime? end_time__v {
            get { return _end_time__v; }
            set { SetProperty(ref this._end_time__v, value); }
        }

    }
}
