/*
 * Holds one external calendar record under the object name external_calendar__v: whether it is the
 * default calendar, its title and its colour as a hex string. Each setter stores the value and
 * raises a change notification only when the value differs.
 */
namespace SeltaVo.Model
{
    public class MExternalCalendar : SObject
    {
        public MExternalCalendar() : base()
        {
            this.SObjName = "external_calendar__v";
        }

        private bool _is_default_calendar__v;
        public bool is_default_calendar__v
        {
            get { return _is_default_calendar__v; }
            set
            {
                if (_is_default_calendar__v != value)
                {
                    _is_default_calendar__v = value;
                    RaisePropertyChanged("is_default_calendar__v");
                }
            }
        }

        private string _title__v;
        public string title__v
        {
            get { return _title__v; }
            set
            {
                if (_title__v != value)
                {
                    _title__v = value;
                    RaisePropertyChanged("title__v");
                }
            }
        }

        /// <summary>
        /// The colour is kept as the raw string, with no format check here.
        /// </summary>
        private string _hex_color__v;
        public string hex_color__v
        {
            get { return _hex_color__v; }
            set
            {
                if (_hex_color__v != value)
                {
                    _hex_color__v = value;
                    RaisePropertyChanged("hex_color__v");
                }
            }
        }
    }
}
