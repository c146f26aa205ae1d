/*
 * Holds one multichannel activity record as change-notifying properties named after its fields,
 * plus string constants for some of those field names. The constructor sets SObjName to the same
 * text as OBJECTNAME, so both name the record type. Most setters compare the incoming value with
 * the backing field, and only when they differ do they store it and call RaisePropertyChanged with
 * the property's own name. The remote CLM properties go through SetProperty instead. ActivityType
 * is worked out from icon__v on every read, and FieldsToNotClone adds multichannel_activity__v to
 * the base exclusion set.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using SeltaVo.ViewModel.Account.Overview;

namespace SeltaVo.Model
{
    /// <summary>
    /// Derives from SObject, which supplies the SObjName, RaisePropertyChanged, SetProperty and
    /// base FieldsToNotClone members that this class uses but does not declare.
    /// </summary>
    public class MMultiChannelActivity : SObject
    {
        /// <summary>
        /// The literal here repeats OBJECTNAME, so a change to one must be made to the other as
        /// well, or the two names for this record type will differ.
        /// </summary>
        public MMultiChannelActivity()
        {
            this.SObjName = "multichannel_activity__v";
        }

        /// <summary>
        /// Code that reads or writes fields by string uses these constants, so each value must
        /// match the field name exactly, including the __v suffix. NAME, OWNERID, OBJECTTYPE and
        /// MOBILEID name fields for which this class declares no property of its own.
        /// </summary>
        public const string OBJECTNAME = "multichannel_activity__v";
        public const string NAME = "name__v";
        public const string OWNERID = "ownerid__v";
        public const string OBJECTTYPE = "object_type__v";
        public const string START_DATETIME = "start_datetime__v";
        public const string TOTAL_DURATION = "total_duration__v";
        public const string MOBILEID = "mobile_id__v";
        public const string MEDIA_PREVIEW = "media_preview__v";
        public const string SAVED_FOR_LATER = "saved_for_later__v";
        /// <summary>
        /// These four constant names carry an upper-case __V suffix, but their values match the
        /// lower-case properties clm_location_longitude__v, clm_location_latitude__v,
        /// clm_location_services_status__v and client_name__v declared below.
        /// </summary>
        public const string CLMLOCATIONLONGITUDE__V = "clm_location_longitude__v";
        public const string CLMLOCATIONLATITUDE__V = "clm_location_latitude__v";
        public const string CLMLOCATIONSERVICESSTATUS__V = "clm_location_services_status__v";
        public const string CLIENTNAME__V = "client_name__v";

        /// <summary>
        /// account__v and the other string fields start as null. The first non-null assignment
        /// raises a notification, while assigning null to a field that is still null raises
        /// nothing.
        /// </summary>
        string _account__v;
        public string account__v {
            get
            {
                return _account__v;
            }
            set
            {
                // Because the comparison comes first, assigning the current value again stores
                // nothing and notifies no one; only a real change reaches the raise call.
                if (_account__v != value)
                {
                    _account__v = value;
                    // The string passed here must equal the property name exactly. If the property
                    // is renamed and this literal is not, listeners keep watching a name that is
                    // never raised.
                    RaisePropertyChanged("account__v");
                }
            }
        }

        string _account_external_id_map__v;
        public string account_external_id_map__v {
            get
            {
                return _account_external_id_map__v;
            }
            set
            {
                if (_account_external_id_map__v != value)
                {
                    _account_external_id_map__v = value;
                    RaisePropertyChanged("account_external_id_map__v");
                }
            }
        }

        string _call__v;
        public string call__v {
            get
            {
                return _call__v;
            }
            set
            {
                if (_call__v != value)
                {
                    _call__v = value;
                    RaisePropertyChanged("call__v");
                }
            }
        }

        string _city__v;
        public string city__v {
            get
            {
                return _city__v;
            }
            set
            {
                if (_city__v != value)
                {
                    _city__v = value;
                    RaisePropertyChanged("city__v");
                }
            }
        }

        string _client_name__v;
        public string client_name__v {
            get
            {
                return _client_name__v;
            }
            set
            {
                if (_client_name__v != value)
                {
                    _client_name__v = value;
                    RaisePropertyChanged("client_name__v");
                }
            }
        }

        string _client_os__v;
        public string client_os__v {
            get
            {
                return _client_os__v;
            }
            set
            {
                if (_client_os__v != value)
                {
                    _client_os__v = value;
                    RaisePropertyChanged("client_os__v");
                }
            }
        }

        string _client_type__v;
        public string client_type__v {
            get
            {
                return _client_type__v;
            }
            set
            {
                if (_client_type__v != value)
                {
                    _client_type__v = value;
                    RaisePropertyChanged("client_type__v");
                }
            }
        }

        /// <summary>
        /// Nullable decimals compare with lifted equality. Going from null to null counts as no
        /// change, while going from null to 0 counts as a change, so the first coordinate set, even
        /// to zero, raises a notification, and so does clearing it back to null.
        /// </summary>
        decimal? _clm_location_latitude__v;
        public decimal? clm_location_latitude__v {
            get
            {
                return _clm_location_latitude__v;
            }
            set
            {
                if (_clm_location_latitude__v != value)
                {
                    _clm_location_latitude__v = value;
                    RaisePropertyChanged("clm_location_latitude__v");
                }
            }
        }

        decimal? _clm_location_longitude__v;
        public decimal? clm_location_longitude__v {
            get
            {
                return _clm_location_longitude__v;
            }
            set
            {
                if (_clm_location_longitude__v != value)
                {
                    _clm_location_longitude__v = value;
                    RaisePropertyChanged("clm_location_longitude__v");
                }
            }
        }

        string _clm_location_services_status__v;
        public string clm_location_services_status__v {
            get
            {
                return _clm_location_services_status__v;
            }
            set
            {
                if (_clm_location_services_status__v != value)
                {
                    _clm_location_services_status__v = value;
                    RaisePropertyChanged("clm_location_services_status__v");
                }
            }
        }

        string _country__v;
        public string country__v {
            get
            {
                return _country__v;
            }
            set
            {
                if (_country__v != value)
                {
                    _country__v = value;
                    RaisePropertyChanged("country__v");
                }
            }
        }

        /// <summary>
        /// Starts false, so assigning false first raises nothing; only a first assignment of true
        /// triggers a notification. The same holds for the other bool fields here.
        /// </summary>
        bool _debug__v;
        public bool debug__v {
            get
            {
                return _debug__v;
            }
            set
            {
                if (_debug__v != value)
                {
                    _debug__v = value;
                    RaisePropertyChanged("debug__v");
                }
            }
        }

        string _device__v;
        public string device__v {
            get
            {
                return _device__v;
            }
            set
            {
                if (_device__v != value)
                {
                    _device__v = value;
                    RaisePropertyChanged("device__v");
                }
            }
        }

        string _ip_address__v;
        public string ip_address__v {
            get
            {
                return _ip_address__v;
            }
            set
            {
                if (_ip_address__v != value)
                {
                    _ip_address__v = value;
                    RaisePropertyChanged("ip_address__v");
                }
            }
        }

        /// <summary>
        /// MEDIA_PREVIEW above gives this property's field name as a string, so the constant and
        /// the property name must stay identical for string-based access to reach it.
        /// </summary>
        bool _media_preview__v;
        public bool media_preview__v {
            get
            {
                return _media_preview__v;
            }
            set
            {
                if (_media_preview__v != value)
                {
                    _media_preview__v = value;
                    RaisePropertyChanged("media_preview__v");
                }
            }
        }

        string _organizer__v;
        public string organizer__v {
            get
            {
                return _organizer__v;
            }
            set
            {
                if (_organizer__v != value)
                {
                    _organizer__v = value;
                    RaisePropertyChanged("organizer__v");
                }
            }
        }

        /// <summary>
        /// This is the field that FieldsToNotClone excludes at the end of the class; its setter
        /// still notifies on change like the others do.
        /// </summary>
        string _multichannel_activity__v;
        public string multichannel_activity__v {
            get
            {
                return _multichannel_activity__v;
            }
            set
            {
                if (_multichannel_activity__v != value)
                {
                    _multichannel_activity__v = value;
                    RaisePropertyChanged("multichannel_activity__v");
                }
            }
        }

        string _referring_site__v;
        public string referring_site__v {
            get
            {
                return _referring_site__v;
            }
            set
            {
                if (_referring_site__v != value)
                {
                    _referring_site__v = value;
                    RaisePropertyChanged("referring_site__v");
                }
            }
        }

        string _region__v;
        public string region__v {
            get
            {
                return _region__v;
            }
            set
            {
                if (_region__v != value)
                {
                    _region__v = value;
                    RaisePropertyChanged("region__v");
                }
            }
        }

        bool _saved_for_later__v;
        public bool saved_for_later__v {
            get
            {
                return _saved_for_later__v;
            }
            set
            {
                if (_saved_for_later__v != value)
                {
                    _saved_for_later__v = value;
                    RaisePropertyChanged("saved_for_later__v");
                }
            }
        }

        string _sent_email__v;
        public string sent_email__v {
            get
            {
                return _sent_email__v;
            }
            set
            {
                if (_sent_email__v != value)
                {
                    _sent_email__v = value;
                    RaisePropertyChanged("sent_email__v");
                }
            }
        }

        string _session_id__v;
        public string session_id__v {
            get
            {
                return _session_id__v;
            }
            set
            {
                if (_session_id__v != value)
                {
                    _session_id__v = value;
                    RaisePropertyChanged("session_id__v");
                }
            }
        }

        string _site__v;
        public string site__v {
            get
            {
                return _site__v;
            }
            set
            {
                if (_site__v != value)
                {
                    _site__v = value;
                    RaisePropertyChanged("site__v");
                }
            }
        }

        /// <summary>
        /// Stays null until a value is assigned, so a record can hold an unknown start time. This
        /// differs from total_duration__v, which cannot be null.
        /// </summary>
        DateTime? _start_datetime__v;
        public DateTime? start_datetime__v {
            get
            {
                return _start_datetime__v;
            }
            set
            {
                if (_start_datetime__v != value)
                {
                    _start_datetime__v = value;
                    RaisePropertyChanged("start_datetime__v");
                }
            }
        }

        string _territory__v;
        public string territory__v {
            get
            {
                return _territory__v;
            }
            set
            {
                if (_territory__v != value)
                {
                    _territory__v = value;
                    RaisePropertyChanged("territory__v");
                }
            }
        }

        /// <summary>
        /// Not nullable, so an unset duration reads as 0 and cannot be told apart from an activity
        /// whose duration really was zero.
        /// </summary>
        long _total_duration__v;
        public long total_duration__v {
            get
            {
                return _total_duration__v;
            }
            set
            {
                if (_total_duration__v != value)
                {
                    _total_duration__v = value;
                    RaisePropertyChanged("total_duration__v");
                }
            }
        }

        bool _training__v;
        public bool training__v {
            get
            {
                return _training__v;
            }
            set
            {
                if (_training__v != value)
                {
                    _training__v = value;
                    RaisePropertyChanged("training__v");
                }
            }
        }

        string _url__v;
        public string url__v {
            get
            {
                return _url__v;
            }
            set
            {
                if (_url__v != value)
                {
                    _url__v = value;
                    RaisePropertyChanged("url__v");
                }
            }
        }

        string _user_agent__v;
        public string user_agent__v {
            get
            {
                return _user_agent__v;
            }
            set
            {
                if (_user_agent__v != value)
                {
                    _user_agent__v = value;
                    RaisePropertyChanged("user_agent__v");
                }
            }
        }

        string _vexternal_id__v;
        public string vexternal_id__v {
            get
            {
                return _vexternal_id__v;
            }
            set
            {
                if (_vexternal_id__v != value)
                {
                    _vexternal_id__v = value;
                    RaisePropertyChanged("vexternal_id__v");
                }
            }
        }

        /// <summary>
        /// The viewport sizes are plain int fields with no range check, so zero or negative values
        /// are stored as given, and an unset size reads 0.
        /// </summary>
        int _viewport_height__v;
        public int viewport_height__v {
            get
            {
                return _viewport_height__v;
            }
            set
            {
                if (_viewport_height__v != value)
                {
                    _viewport_height__v = value;
                    RaisePropertyChanged("viewport_height__v");
                }
            }
        }

        int _viewport_width__v;
        public int viewport_width__v {
            get
            {
                return _viewport_width__v;
            }
            set
            {
                if (_viewport_width__v != value)
                {
                    _viewport_width__v = value;
                    RaisePropertyChanged("viewport_width__v");
                }
            }
        }
        
        /// <summary>
        /// The backing field is named _product, not product__v, but the notification carries the
        /// property name product__v, which is the name listeners bind to.
        /// </summary>
        string _product;
        public string product__v
        {
            get
            {
                return _product;
            }
            set
            {
                if (_product != value)
                {
                    _product = value;
                    RaisePropertyChanged("product__v");
                }
            }
        }
        
        /// <summary>
        /// ActivityType is derived from this value. This setter raises only icon__v, so a listener
        /// bound to ActivityType gets no notification from an icon change made here.
        /// </summary>
        string _icon;
        public string icon__v
        {
            get
            {
                return _icon;
            }
            set
            {
                if (_icon != value)
                {
                    _icon = value;
                    RaisePropertyChanged("icon__v");
                }
            }
        }
        
        /// <summary>
        /// Uses SetProperty with the backing field passed by reference instead of the inline
        /// compare-and-raise pattern, and passes no property name explicitly. The other three
        /// remote CLM properties do the same.
        /// </summary>
        string _remote_clm_presenter_url__v;
        public string remote_clm_presenter_url__v
        {
            get
            {
                return _remote_clm_presenter_url__v;
            }
            set
            {
                SetProperty(ref _remote_clm_presenter_url__v, value);
            }
        }
        
        string _remote_clm_participant_url__v;
        public string remote_clm_participant_url__v
        {
            get
            {
                return _remote_clm_participant_url__v;
            }
            set
            {
                SetProperty(ref _remote_clm_participant_url__v, value);
            }
        }

        string _remote_clm_id__v;
        public string remote_clm_id__v
        {
            get
            {
                return _remote_clm_id__v;
            }
            set
            {
                SetProperty(ref _remote_clm_id__v, value);
            }
        }

        string _remote_clm_uuid__v;
        public string remote_clm_uuid__v
        {
            get
            {
                return _remote_clm_uuid__v;
            }
            set
            {
                SetProperty(ref _remote_clm_uuid__v, value);
            }
        }
        
        /// <summary>
        /// Worked out from icon__v on every read and never stored. Matching is exact and
        /// case-sensitive: "Order_vod" gives Order, but "order_vod", an empty string or any value
        /// not listed gives Blank. A null icon__v also gives Blank, because a switch on a null
        /// string matches none of the case constants and falls to default.
        /// </summary>
        public ActivityType ActivityType {
            get
            {
                var result = ActivityType.Blank;
                switch (icon__v)
                {
                    case "Call_vod":
                        result = ActivityType.Call;
                        break;
                    case "Inventory_Monitoring_vod":
                        result = ActivityType.InventoryMonitoring;
                        break;
                    case "Medical_Event_vod":
                        result = ActivityType.MedicalEvent;
                        break;
                    case "Medical_Inquiry_vod":
                        result = ActivityType.MedicalInquiry;
                        break;
                    case "Multichannel_Activity_vod":
                        result = ActivityType.MultiChannel;
                        break;
                    case "Order_vod":
                        result = ActivityType.Order;
                        break;
                    // The icon string and the enum member name differ here, so new cases cannot be
                    // added by assuming each icon text matches its ActivityType member.
                    case "Sent_Email_vod":
                        result = ActivityType.ApprovedEmail;
                        break;
                    case "Marketing_vod":
                        result = ActivityType.Marketing;
                        break;
                    default:
                        result = ActivityType.Blank;
                        break;
                }
                return result;
            }
        }
        
        /// <summary>
        /// Uses the same compare-then-raise pattern. The backing field name _color does not have to
        /// match the property name, but the raised string does.
        /// </summary>
        string _color;
        public string color__v
        {
            get
            {
                return _color;
            }
            set
            {
                if (_color != value)
                {
                    _color = value;
                    RaisePropertyChanged("color__v");
                }
            }
        }

        /// <summary>
        /// The backing field _record_Type_Name differs in case from the property. The notification
        /// uses the lower-case property name record_type_name__v.
        /// </summary>
        string _record_Type_Name;
        public string record_type_name__v
        {
          get
          {
            return _record_Type_Name;
          }
          set
          {
            if (_record_Type_Name != value)
            {
              _record_Type_Name = value;
              RaisePropertyChanged("record_type_name__v");
            }

          }
        }

        /// <summary>
        /// The line class declares a property with this same name, so an activity and each of its
        /// line objects hold separate detail_group__v values.
        /// </summary>
        string _detail_group__v;
        public string detail_group__v
        {
            get
            {
                return _detail_group__v;
            }
            set
            {
                if (_detail_group__v != value)
                {
                    _detail_group__v = value;
                    RaisePropertyChanged("detail_group__v");
                }
            }
        }

        /// <summary>
        /// Adds to whatever set the base getter returns, changing that set in place rather than
        /// building a new one. Since HashSet.Add ignores a duplicate, reading this property many
        /// times leaves multichannel_activity__v in the set only once, alongside the base entries.
        /// </summary>
        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                var fieldsToNotClone = base.FieldsToNotClone;
                fieldsToNotClone.Add("multichannel_activity__v");

                return fieldsToNotClone;
            }
        }
    }
}
