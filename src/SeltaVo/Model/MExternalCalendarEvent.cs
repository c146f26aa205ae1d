/*
 * Holds one event from an external calendar under the object name external_calendar_event__v. It
 * carries the event's start and end times, its external event id, title, description, locations,
 * object type, creator and name. Two flags mark an all-day event and an event that is unavailable
 * for engage scheduling. Every setter follows the same pattern: it stores the value and raises a
 * change notification only when the value differs, so assigning an equal value again is silent.
 */
using System;


namespace SeltaVo.Model
{
    public class MExternalCalendarEvent : SObject
    {
        public MExternalCalendarEvent() : base()
        {
            this.SObjName = "external_calendar_event__v";
        }

        /// <summary>
        /// The start is nullable, so an event may have none. Comparing two DateTime? values treats
        /// null against null as equal and null against a date as a change. Nothing here checks
        /// start against end or adjusts either one for is_all_day__v.
        /// </summary>
        private DateTime? _start_datetime__v;
        public DateTime? start_datetime__v
        {
            get { return _start_datetime__v ; }
            set
            {
                if (_start_datetime__v != value)
                {
                    _start_datetime__v = value;
                    RaisePropertyChanged("start_datetime__v");
                }
            }
        }

        private DateTime? _end_datetime__v;
        public DateTime? end_datetime__v
        {
            get { return _end_datetime__v; }
            set
            {
                if (_end_datetime__v != value)
                {
                    _end_datetime__v = value;
                    RaisePropertyChanged("end_datetime__v");
                }
            }
        }

        /// <summary>
        /// The event's id in the external calendar, stored as a plain string with no parsing or
        /// check.
        /// </summary>
        private string _external_calendar_event_id__v;
        public string external_calendar_event_id__v
        {
            get { return _external_calendar_event_id__v; }
            set
            {
                if (_external_calendar_event_id__v != value)
                {
                    _external_calendar_event_id__v = value;
                    RaisePropertyChanged("external_calendar_event_id__v");
                }
            }
        }

        private string _title__v;
        public string title__v
        {
            get { return _title__v ; }
            set
            {
                if (_title__v != value)
                {
                    _title__v = value;
                    RaisePropertyChanged("title__v");
                }
            }
        }

        private string _description__v;
        public string description__v
        {
            get { return _description__v; }
            set
            {
                if (_description__v != value)
                {
                    _description__v = value;
                    RaisePropertyChanged("description__v");
                }
            }
        }

        /// <summary>
        /// Despite the plural name this is one string, and this class does not split it into
        /// separate locations.
        /// </summary>
        private string _locations__v;
        public string locations__v
        {
            get { return _locations__v; }
            set
            {
                if (_locations__v != value)
                {
                    _locations__v = value;
                    RaisePropertyChanged("locations__v");
                }
            }
        }

        private string _object_type__v;
        public string object_type__v
        {
            get { return _object_type__v; }
            set
            {
                if (_object_type__v != value)
                {
                    _object_type__v = value;
                    RaisePropertyChanged("object_type__v");
                }
            }
        }


        private string _created_by__v;
        public string created_by__v
        {
            get { return _created_by__v; }
            set
            {
                if (_created_by__v != value)
                {
                    _created_by__v = value;
                    RaisePropertyChanged("created_by__v");
                }
            }
        }

        private string _name__v;
        public string name__v
        {
            get { return _name__v; }
            set
            {
                if (_name__v != value)
                {
                    _name__v = value;
                    RaisePropertyChanged("name__v");
                }
            }
        }

        /// <summary>
        /// Defaults to false; setting it leaves the start and end times as they are.
        /// </summary>
        private bool _is_all_day__v;
        public bool is_all_day__v
        {
            get { return _is_all_day__v; }
            set
            {
                if (_is_all_day__v != value)
                {
                    _is_all_day__v = value;
                    RaisePropertyChanged("is_all_day__v");
                }
            }
        }

        /// <summary>
        /// The backing field's name has a doubled underscore that the property name does not, and
        /// the notification uses the property name, not the field name.
        /// </summary>
        private bool _unavailable_for__engage_scheduling__v;
        public bool unavailable_for_engage_scheduling__v
        {
            get { return _unavailable_for__engage_scheduling__v; }
            set
            {
                if (_unavailable_for__engage_scheduling__v != value)
                {
                    _unavailable_for__engage_scheduling__v = value;
                    RaisePropertyChanged("unavailable_for_engage_scheduling__v");
                }
            }
        }
    }
}
