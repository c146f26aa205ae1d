/*
 * Holds one key message shown during a call, together with the reactions, timing, channel and
 * slide details recorded for it. Most setters store a value and notify under the property's own
 * name only on change, and a few also notify dependent computed properties such as
 * HasCustomReaction, HasCustomVehicle and ShareChannel. The first assignment to display_order__v
 * is kept in OriginalDisplayOrder so later edits can be detected, and CompareTo orders messages by
 * that display order. IsDeleteable and IsEditable both report false for this record type. Members
 * tagged JsonProperty are opted into Newtonsoft.Json serialization.
 */
#define TRACE

using System;
using Newtonsoft.Json;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Model
{
    public class MCallKeyMessage : SObject, IComparable<MCallKeyMessage>
    {
        public MCallKeyMessage()
        {
            // Stored under call2_key_message__v, the same object name that
            // GetDurationForKeyMsgString passes to the metadata lookup.
            this.SObjName = "call2_key_message__v";
        }

        /// <summary>
        /// Records of this type can't be deleted through this model.
        /// </summary>
        public override bool IsDeleteable()
        {
            return false;
        }

        /// <summary>
        /// Nor can they be edited: both overrides return false unconditionally.
        /// </summary>
        public override bool IsEditable()
        {
            return false;
        }

        private string _account;

        public string account__v
        {
            get
            {
                return this._account;
            }

            set
            {
                // This setter and the other hand-written ones compare first and raise a
                // notification named after the property only on change.
                if (this._account != value)
                {
                    this._account = value;
                    this.RaisePropertyChanged("account__v");
                }
            }
        }

        private string _attendeeType;

        public string attendee_type__v
        {
            get
            {
                return this._attendeeType;
            }

            set
            {
                if (this._attendeeType != value)
                {
                    this._attendeeType = value;
                    this.RaisePropertyChanged("attendee_type__v");
                }
            }
        }

        private string _clm_id__v;

        /// <summary>
        /// JsonProperty makes Newtonsoft.Json include this member even when the serializer takes
        /// only members that opt in.
        /// </summary>
        [JsonProperty]
        public string clm_id__v
        {
            get
            {
                return this._clm_id__v;
            }

            set
            {
                if (this._clm_id__v != value)
                {
                    this._clm_id__v = value;
                    this.RaisePropertyChanged("clm_id__v");
                }
            }
        }

        private string _call;

        [JsonProperty]
        public string call2__v
        {
            get
            {
                return this._call;
            }

            set
            {
                if (this._call != value)
                {
                    this._call = value;
                    this.RaisePropertyChanged("call2__v");
                }
            }
        }

        private DateTime? _callDate;

        public DateTime? call_date__v
        {
            get
            {
                return this._callDate;
            }

            set
            {
                // Comparing nullable DateTime values: null to null counts as no change, while null
                // to a value counts as a change.
                if (this._callDate != value)
                {
                    this._callDate = value;
                    this.RaisePropertyChanged("call_date__v");
                }
            }
        }

        private string _category;

        public string category__v
        {
            get
            {
                return this._category;
            }

            set
            {
                if (this._category != value)
                {
                    this._category = value;
                    this.RaisePropertyChanged("category__v");
                }
            }
        }

        private string _products_on_slide_document__v;

        [JsonProperty]
        public string products_on_slide_document__v
        {
            get
            {
                return this._products_on_slide_document__v;
            }

            set
            {
                SetProperty(ref _products_on_slide_document__v, value);
            }
        }

        private string _user_products_on_slide_document__v;

        [JsonProperty]
        public string user_products_on_slide_document__v
        {
            get
            {
                return this._user_products_on_slide_document__v;
            }

            set
            {
                SetProperty(ref _user_products_on_slide_document__v, value);
            }
        }

        private string _detailGroup;

        [JsonProperty]
        public string detail_group__v
        {
            get
            {
                return this._detailGroup;
            }

            set
            {
                if (this._detailGroup != value)
                {
                    this._detailGroup = value;
                    this.RaisePropertyChanged("detail_group__v");
                }
            }
        }

        /// <summary>
        /// Starts true so that the very first assignment, whatever its value, is captured as the
        /// original order.
        /// </summary>
        private bool _firstTimeSettingDisplayOrder = true;
        private int? _displayOrder;

        [JsonProperty]
        public int? display_order__v
        {
            get
            {
                return this._displayOrder;
            }

            set
            {
                // we store the original display order so we can know if the user has changed the value after
                if (_firstTimeSettingDisplayOrder)
                {
                    // Only the first assignment ever reaches OriginalDisplayOrder, null included.
                    // Setting 3 and then 5 leaves OriginalDisplayOrder at 3 and display_order__v
                    // at 5, and a first assignment of null fixes the original at null for good.
                    this.OriginalDisplayOrder = value;
                    _firstTimeSettingDisplayOrder = false;
                }

                // The notification fires only when the order actually changes, but the
                // first-assignment capture above runs even when the value is unchanged.
                if (this._displayOrder != value)
                {
                    this._displayOrder = value;
                    this.RaisePropertyChanged("display_order__v");
                }
            }
        }

        /// <summary>
        /// Set by the display_order__v setter on its first call, so comparing it with
        /// display_order__v shows whether the order was edited since. Its own setter is public and
        /// does not notify.
        /// </summary>
        public Int32? OriginalDisplayOrder { get; set; }

        private long _duration;

        [JsonProperty]
        public long duration__v
        {
            get
            {
                return this._duration;
            }

            set
            {
                if (this._duration != value)
                {
                    this._duration = value;
                    this.RaisePropertyChanged("duration__v");
                }
            }
        }

        private string _keyMessage;

        [JsonProperty]
        public string key_message__v
        {
            get
            {
                return this._keyMessage;
            }

            set
            {
                if (this._keyMessage != value)
                {
                    this._keyMessage = value;
                    this.RaisePropertyChanged("key_message__v");
                }
            }
        }

        private string _presentation;
        
        [JsonProperty]
        public string presentation_id__v
        {
            get
            {
                return this._presentation;
            }

            set
            {
                if (this._presentation != value)
                {
                    this._presentation = value;
                    this.RaisePropertyChanged("presentation_id__v");
                }
            }
        }

        private string _product;

        [JsonProperty]
        public string product__v
        {
            get
            {
                return this._product;
            }

            set
            {
                if (this._product != value)
                {
                    this._product = value;
                    this.RaisePropertyChanged("product__v");
                }
            }
        }

        private string _reaction;

        [JsonProperty]
        public string reaction__v
        {
            get
            {
                return this._reaction;
            }

            set
            {
                if (this._reaction != value)
                {
                    this._reaction = value;
                    this.RaisePropertyChanged("reaction__v");
                }
            }
        }

        private string _customReaction;

        [JsonProperty]
        public string custom_reaction__v
        {
            get
            {
                return this._customReaction;
            }

            set
            {
                // SetProperty reports whether it stored a change. Only then is HasCustomReaction
                // announced again, because that flag is computed from custom_reaction__v.
                if (this.SetProperty(ref this._customReaction, value))
                {
                    this.RaisePropertyChanged("HasCustomReaction");
                }
            }
        }

        private string _segment;

        [JsonProperty]
        public string segment__v
        {
            get
            {
                return this._segment;
            }

            set
            {
                if (this._segment != value)
                {
                    this._segment = value;
                    this.RaisePropertyChanged("segment__v");
                }
            }
        }

        private DateTime? _startTime;
        
        [JsonProperty]
        public DateTime? start_time__v
        {
            get
            {
                return this._startTime;
            }

            set
            {
                if (this._startTime != value)
                {
                    this._startTime = value;
                    this.RaisePropertyChanged("start_time__v");
                }
            }
        }

        private string _vehicle;

        public string vehicle__v
        {
            get
            {
                return this._vehicle;
            }

            set
            {
                // A stored change also announces HasCustomVehicle again.
                if (this.SetProperty(ref this._vehicle, value))
                {
                    this.RaisePropertyChanged("HasCustomVehicle");
                }
            }
        }

        private string _customVehicle;

        [JsonProperty]
        public string custom_vehicle__v
        {
            get
            {
                return this._customVehicle;
            }

            set
            {
                // Announces HasCustomVehicle again, because that flag is computed from this value.
                if (this.SetProperty(ref this._customVehicle, value))
                {
                    this.RaisePropertyChanged("HasCustomVehicle");
                }
            }
        }

        private string _user;

        [JsonProperty]
        public string user__v
        {
            get
            {
                return this._user;
            }

            set
            {
                this.SetProperty(ref this._user, value);
            }
        }

        private string _slideVersion;

        [JsonProperty]
        public string slide_version__v
        {
            get
            {
                return _slideVersion;
            }

            set
            {
                if (_slideVersion != value)
                {
                    _slideVersion = value;
                    RaisePropertyChanged("slide_version__v");
                }
            }
        }

        private string _entityRef;
        public string entity_reference_id__v
        {
            get
            {
                return _entityRef;
            }

            set
            {
                if (_entityRef != value)
                {
                    _entityRef = value;
                    RaisePropertyChanged("entity_reference_id__v");
                }
            }
        }

        /// <summary>
        /// These plain auto-properties are serialized but raise no change notification when set.
        /// The same holds for Description and CustomReactions further down.
        /// </summary>
        [JsonProperty]
        public string clm_presentation_name__v { get; set; }
        [JsonProperty]
        public string clm_presentation__v { get; set; }
        [JsonProperty]
        public string clm_presentation_version__v { get; set; }
        [JsonProperty]
        public string key_message_name__v { get; set; }
        [JsonProperty]
        public string presentation_binder__v { get; set; }
        [JsonProperty]
        public string slide_document__v { get; set; }

        /// <summary>
        /// Implementing IComparable lets a standard Sort order a list of key messages by display
        /// order.
        /// </summary>
        public int CompareTo(MCallKeyMessage other)
        {
            // Messages with a display order sort ahead of those without, and two ordered messages
            // compare by value. 2 against 5 gives a negative result, 2 against no order gives -1,
            // and no order against 5 gives 1.
            if (this.display_order__v.HasValue)
            {
                if (!other.display_order__v.HasValue)
                {
                    return -1;
                }
                else
                {
                    return this.display_order__v.Value.CompareTo(other.display_order__v.Value);
                }
            }
            else
            {
                if (!other.display_order__v.HasValue)
                {
                    // Neither has a display order, so use some other basis for comparing
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        public string GetDurationForKeyMsgString()
        {
            // The field definition decides whether a zero duration is shown. If the duration__v
            // field is missing or not editable, zero becomes null.
            var field = MetadataProvider.GetFieldDefn("call2_key_message__v", "duration__v");

            // Only the zero case can return null. A duration of 45 gives "45", and zero gives "0"
            // when the field exists and is editable.
            if (this.duration__v == 0 && (null == field || !field.Editable))
                return null;
            return this.duration__v.ToString();
        }

        public bool HasCustomReaction
        {
            get
            {
                // True when custom_reaction__v holds something according to
                // StringExtensions.IsSomething. The custom_reaction__v setter announces this flag
                // again on change.
                return StringExtensions.IsSomething(custom_reaction__v);
            }
        }

        public bool HasCustomVehicle
        {
            get
            {
                // True when custom_vehicle__v holds something. Both vehicle setters announce this
                // flag again on a stored change.
                return StringExtensions.IsSomething(custom_vehicle__v);
            }
        }

        /// <summary>
        /// The backing store for both share_channel__v and ShareChannel. Each setter notifies under
        /// both names so that bindings to either one refresh.
        /// </summary>
        private string _shareChannel;

        [JsonProperty]
        public string share_channel__v
        {
            get
            {
                return this._shareChannel;
            }

            set
            {
                if (this._shareChannel != value)
                {
                    this._shareChannel = value;
                    this.RaisePropertyChanged("share_channel__v");
                    this.RaisePropertyChanged("ShareChannel");
                }
            }
        }

        public string ShareChannel
        {
            get
            {
                // Reads the same field as share_channel__v, so both properties return the same
                // value.
                return this._shareChannel;
            }

            set
            {
                // Unlike share_channel__v, this setter ignores null, so ShareChannel can change
                // the channel but never clear it.
                if (this._shareChannel != value && value != null)
                {
                    this._shareChannel = value;
                    this.RaisePropertyChanged("ShareChannel");
                    this.RaisePropertyChanged("share_channel__v");
                }
            }
        }

        [JsonProperty]
        public string Description { get; set; }

        [JsonProperty]
        public string CustomReactions { get; set; }

        public bool IsInMemoryOnly { get; set; }
    }
}
