/*
 * Holds the settings of a call follow-up template, mapped to the call_followup_template__v object.
 * Each setter stores the value and raises a property-changed notification under the property's own
 * name only when the value differs, so setting an equal value notifies nobody.
 */
#define TRACE


namespace SeltaVo.Model
{
    public class MCallFollowupTemplate : SObject
    {
        public MCallFollowupTemplate()
        {
            // Uses the same object name as MCallFollowupTaskTemplate. This class carries
            // send_notification_email__v, which that class does not.
            this.SObjName = "call_followup_template__v";
        }
        private bool _assignToCreator;

        public bool assign_to_creator__v
        {
            get
            {
                return _assignToCreator;
            }

            set
            {
                // Comparing before raising stops bound views from refreshing when the same value
                // is assigned again. Every other setter in this class follows the same pattern.
                if (_assignToCreator != value)
                {
                    _assignToCreator = value;
                    RaisePropertyChanged("assign_to_creator__v");
                }
            }
        }

        private int _daysBeforeDue;

        public int days_before_due__v
        {
            get
            {
                return _daysBeforeDue;
            }

            set
            {
                if (_daysBeforeDue != value)
                {
                    _daysBeforeDue = value;
                    RaisePropertyChanged("days_before_due__v");
                }
            }
        }

        private string _user;

        public string user__v
        {
            get
            {
                return _user;
            }

            set
            {
                if (_user != value)
                {
                    _user = value;
                    RaisePropertyChanged("user__v");
                }
            }
        }

        public override string ToString()
        {
            // Displays as name__v rather than as the type name.
            return name__v;
        }

        private bool _defaultTask;

        public bool default_task__v
        {
            get
            {
                return _defaultTask;
            }

            set
            {
                if (_defaultTask != value)
                {
                    _defaultTask = value;
                    RaisePropertyChanged("default_task__v");
                }
            }
        }

        private bool _sendNotificationEmail;

        /// <summary>
        /// Of the two follow-up template classes, only this one has this flag.
        /// </summary>
        public bool send_notification_email__v
        {
            get
            {
                return _sendNotificationEmail;
            }

            set
            {
                if (_sendNotificationEmail != value)
                {
                    _sendNotificationEmail = value;
                    RaisePropertyChanged("send_notification_email__v");
                }
            }
        }

        private string _language;

        public string language__v
        {
            get
            {
                return _language;
            }

            set
            {
                if (_language != value)
                {
                    _language = value;
                    RaisePropertyChanged("language__v");
                }
            }
        }
    }
}
