/*
 * Holds a user's `preferences__v` record: calls per day, week and weekend display, last-used
 * views, territory and account list, the event-management flag, country config, time zone and
 * scheduler layout. Each setter goes through the base `SetProperty` with its backing field passed
 * by ref. The nested `Schema` exposes object and field names as constants for queries.
 */
namespace SeltaVo.Model
{
    public class MPreferences : SObject
    {
        /// <summary>
        /// These defaults apply when a record does not supply a value: 8 calls per day, a five-day
        /// week, and no collapse or call-cycle-view disabling.
        /// </summary>
        int _calls_per_day__v= 8;
        bool _collapse_Schedule_vod__c = false;
        bool _five_day_week__v= true;
        bool _disable_call_cycle_view__v = false;
        string _last_scheduler_account_list__v = null;
        string _last_view_used__v = null;
        /// <summary>
        /// The territory defaults to "all" rather than null, unlike the other last-used strings.
        /// </summary>
        string _last_territory_used__v = "all";
        string _user__v = null;
        string _mccp_activity_type_switch__v = null;
        bool _event_management_user__v = false;
        string _event_country_config__v = null;
        string _time_zone__v = null;
        public MPreferences()
        {
            SObjName = "preferences__v";
        }

        /// <summary>
        /// The object and field names that queries of the preferences name (new event creation).
        /// </summary>
        public static class Schema
        {
            /// <summary>
            /// This is the same name the constructor assigns to `SObjName`.
            /// </summary>
            public const string ObjectName = "preferences__v";
            /// <summary>
            /// This must match the `event_country_config__v` property name for queries to hit that
            /// field.
            /// </summary>
            public const string fldEventCountryConfig = "event_country_config__v";
        }

        public int calls_per_day__v
        {
            get => _calls_per_day__v;
            set
            {
                // Passing the field by ref lets the base `SetProperty` store the value, so no
                // direct assignment follows here.
                SetProperty(ref _calls_per_day__v, value);
            }
        }
        /// <summary>
        /// The property name and its backing field differ. Only the public name
        /// `collapseschedule__v` is the one exposed.
        /// </summary>
        public bool collapseschedule__v
        {
            get => _collapse_Schedule_vod__c;
            set
            {
                SetProperty(ref _collapse_Schedule_vod__c, value);
            }
        }
        public bool five_day_week__v
        {
            get => _five_day_week__v;
            set
            {
                SetProperty(ref _five_day_week__v, value);
            }
        }
        public bool disable_call_cycle_view__v
        {
            get => _disable_call_cycle_view__v;
            set
            {
                SetProperty(ref _disable_call_cycle_view__v, value);
            }
        }
        public string last_scheduler_account_list__v
        {
            get => _last_scheduler_account_list__v;
            set
            {
                SetProperty(ref _last_scheduler_account_list__v, value);
            }
        }
        public string last_view_used__v
        {
            get => _last_view_used__v;
            set
            {
                SetProperty(ref _last_view_used__v, value);
            }
        }
        public string last_territory_used__v
        {
            get => _last_territory_used__v;
            set
            {
                SetProperty(ref _last_territory_used__v, value);
            }
        }
        public string user__v
        {
            get => _user__v;
            set
            {
                SetProperty(ref _user__v, value);
            }
        }
        public string mccp_activity_type_switch__v
        {
            get => _mccp_activity_type_switch__v;
            set
            {
                SetProperty(ref _mccp_activity_type_switch__v, value);
            }
        }
        public bool event_management_user__v
        {
            get => _event_management_user__v;
            set
            {
                SetProperty(ref _event_management_user__v, value);
            }
        }
        public string event_country_config__v
        {
            get => _event_country_config__v;
            set
            {
                SetProperty(ref _event_country_config__v, value);
            }
        }
        public string time_zone__v
        {
            get => _time_zone__v;
            set
            {
                SetProperty(ref _time_zone__v, value);
            }
        }
        /// <summary>
        /// The layout has no default and stays null until set.
        /// </summary>
        string _schedulerLayout;
        public string scheduler_layout__v
        {
            get => _schedulerLayout;
            set
            {
                SetProperty(ref _schedulerLayout, value);
            }
        }
        /// <summary>
        /// Weekends are hidden by default, separately from the `five_day_week__v` setting.
        /// </summary>
        bool _schedulerShowWeekends = false;
        public bool scheduler_show_weekends__v
        {
            get => _schedulerShowWeekends;
            set
            {
                SetProperty(ref _schedulerShowWeekends, value);
            }
        }
    }
}
