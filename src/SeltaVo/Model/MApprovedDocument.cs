/*
 * Holds one approved_document__v record as a set of observable properties. Most setters compare
 * the incoming value with the backing field and raise a change notification named after the
 * property only when the value really changes. The two nullable date setters use a null-aware
 * comparison, several setters hand the work to the base SetProperty helper, and hidden__v notifies
 * without any comparison. Three read-only flags are worked out on every read: two from the stored
 * check_consent__v string and one from field metadata through MetadataProvider.
 */
using System;
using System.Collections.Generic;

namespace SeltaVo.Model
{
    /// <summary>
    /// Record model for an approved_document__v row, which carries email template, fragment and
    /// document references along with consent settings.
    /// </summary>
    public class MApprovedDocument : SObject
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            /// <summary>
            /// This constant, the literal assigned to SObjName in the constructor and the object
            /// name passed to DoesFieldExist in IsCheckConsent_NoFLS are three separate copies of
            /// the same string, so renaming one means changing all three.
            /// </summary>
            public const string approved_document = "approved_document__v";
        }


        /// <summary>
        /// Backs LastActivityDate. Being nullable, it starts as null, and the setter treats null as
        /// a value of its own rather than as a default date.
        /// </summary>
        private DateTime? _lastActivityDate;

        /// <summary>
        /// MayEdit and IsLocked are plain flags that start false, so a new instance reads false for
        /// both until a caller assigns them.
        /// </summary>
        private bool _mayEdit;

        private bool _isLocked;

        /// <summary>
        /// bcc__v starts as empty rather than null, so reading it before any assignment gives "".
        /// Assigning null still stores null.
        /// </summary>
        private string _bcc__v = String.Empty;

        /// <summary>
        /// These string backing fields start null, unlike _bcc__v, so a fresh instance reads null
        /// for the matching properties until something is assigned.
        /// </summary>
        private string _detail_group__v;
        private string _document_description__v;
        private string _document_host_url__v;
        private string _document_id__v;
        /// <summary>
        /// The second nullable date in this class. Its setter uses the same HasValue-then-value
        /// comparison as _lastActivityDate.
        /// </summary>
        private DateTime? _document_last_mod_datetime__v;
        /// <summary>
        /// Boolean backing fields start false, so assigning false to a new instance is seen as no
        /// change and raises no notification.
        /// </summary>
        private bool _email_allows_documents__v;
        private string _email_domain__v;
        private string _email_fragment_html_file__v;
        private string _email_from_address__v;
        private string _email_from_name__v;
        private string _email_html_file__v;
        private string _email_replyto_address__v;
        private string _email_replyto_name__v;
        private string _email_subject__v;
        private string _email_template_fragment_document_id__v;
        private string _email_template_fragment_html_file__v;
        private string _isi_document_id__v;
        private string _language__v;
        private string _other_document_id_list__v;
        private string _pi_document_id__v;
        private string _piece_document_id__v;
        private string _product__v;
        private string _approved_document_status__v;
        private string _territory__v;
        private string _vault_instance_id__v;
        /// <summary>
        /// Backs Teams__c, the one field in this class with the __c suffix instead of __v.
        /// </summary>
        private string _teams__c;
        private bool _allow_any_product_fragment__v;
        private string _allowed_document_ids__v;
        private string _engage_document_id__v;
        private string _vault_document_id__v;
        private string _key_message__v;
        private string _content_type__v;
        /// <summary>
        /// This field and _ai_assisted__v, _publish_method__v, _tortenex_content__v and
        /// _is_email_builder__v are passed by ref to the base SetProperty helper. That helper
        /// therefore writes them directly; their setters never assign them.
        /// </summary>
        private string _events_management_subtype__v;
        private bool _ai_assisted__v;
        private string _publish_method__v;
        private string _tortenex_content__v;
        private bool _is_email_builder__v;
        /// <summary>
        /// Backs hidden__v. Its setter assigns and notifies in one step without comparing against
        /// the old value.
        /// </summary>
        private string _hidden__v;

        /// <summary>
        /// The constructor only chains to the base and sets the record name. Every field keeps its
        /// initializer value: null, false, or "" for bcc__v.
        /// </summary>
        public MApprovedDocument()
            : base()
        {
            this.SObjName = "approved_document__v";
        }

        public DateTime? LastActivityDate
        {
            get
            {
                return this._lastActivityDate;
            }
            set
            {
                // This is a null-aware inequality. It notifies when exactly one side has a value,
                // or both have values that differ. Two nulls, or equal dates, do nothing.
                DateTime? lastActivityDate = this._lastActivityDate;
                DateTime? dateTime = value;
                // Worked cases: old null and new set means HasValue differs, so the outer test
                // yields true and the setter notifies. Old and new both set to the same instant
                // means HasValue matches and both have values, so the values are compared, found
                // equal, and nothing happens. GetValueOrDefault is only reached when both sides
                // have values, so a default date never decides the outcome.
                if ((lastActivityDate.HasValue == dateTime.HasValue ? lastActivityDate.HasValue ? lastActivityDate.GetValueOrDefault() != dateTime.GetValueOrDefault() : false : true))
                {
                    this._lastActivityDate = value;
                    // The field is stored before the event is raised. A handler that reads
                    // LastActivityDate while handling the notification therefore sees the new
                    // value.
                    this.RaisePropertyChanged("LastActivityDate");
                }
            }
        }

        public bool MayEdit
        {
            get
            {
                return this._mayEdit;
            }
            set
            {
                // With a bool, assigning the value already stored is a no-op and raises no event.
                // Only a real flip between true and false notifies.
                if (this._mayEdit != value)
                {
                    this._mayEdit = value;
                    this.RaisePropertyChanged("MayEdit");
                }
            }
        }

        public bool IsLocked
        {
            get
            {
                return this._isLocked;
            }
            set
            {
                if (this._isLocked != value)
                {
                    this._isLocked = value;
                    this.RaisePropertyChanged("IsLocked");
                }
            }
        }

        public string detail_group__v
        {
            get
            {
                return this._detail_group__v;
            }
            set
            {
                // C# string inequality compares contents ordinally and is case-sensitive. Null and
                // "" count as different, so switching between them notifies. Assigning an equal
                // string held in a different instance does not notify.
                if (this._detail_group__v != value)
                {
                    this._detail_group__v = value;
                    this.RaisePropertyChanged("detail_group__v");
                }
            }
        }

        public string document_description__v
        {
            get
            {
                return this._document_description__v;
            }
            set
            {
                if (this._document_description__v != value)
                {
                    this._document_description__v = value;
                    this.RaisePropertyChanged("document_description__v");
                }
            }
        }

        public string document_host_url__v
        {
            get
            {
                return this._document_host_url__v;
            }
            set
            {
                if (this._document_host_url__v != value)
                {
                    this._document_host_url__v = value;
                    this.RaisePropertyChanged("document_host_url__v");
                }
            }
        }

        public string document_id__v
        {
            get
            {
                return this._document_id__v;
            }
            set
            {
                if (this._document_id__v != value)
                {
                    this._document_id__v = value;
                    this.RaisePropertyChanged("document_id__v");
                }
            }
        }

        public DateTime? document_last_mod_datetime__v
        {
            get
            {
                return this._document_last_mod_datetime__v;
            }
            set
            {
                // Same null-aware comparison as LastActivityDate. For example, null to a date
                // notifies, but null to null does not.
                DateTime? documentLastModDatetime = this._document_last_mod_datetime__v;
                DateTime? dateTime = value;
                // DateTime equality compares only the tick count and ignores Kind. A Utc value and
                // a Local value with the same ticks therefore compare equal here and raise
                // nothing.
                if ((documentLastModDatetime.HasValue == dateTime.HasValue ? documentLastModDatetime.HasValue ? documentLastModDatetime.GetValueOrDefault() != dateTime.GetValueOrDefault() : false : true))
                {
                    this._document_last_mod_datetime__v = value;
                    this.RaisePropertyChanged("document_last_mod_datetime__v");
                }
            }
        }

        public bool email_allows_documents__v
        {
            get
            {
                return this._email_allows_documents__v;
            }
            set
            {
                if (this._email_allows_documents__v != value)
                {
                    this._email_allows_documents__v = value;
                    this.RaisePropertyChanged("email_allows_documents__v");
                }
            }
        }

        public string email_domain__v
        {
            get
            {
                return this._email_domain__v;
            }
            set
            {
                if (this._email_domain__v != value)
                {
                    this._email_domain__v = value;
                    this.RaisePropertyChanged("email_domain__v");
                }
            }
        }

        public string email_fragment_html_file__v
        {
            get
            {
                return this._email_fragment_html_file__v;
            }
            set
            {
                if (this._email_fragment_html_file__v != value)
                {
                    this._email_fragment_html_file__v = value;
                    this.RaisePropertyChanged("email_fragment_html_file__v");
                }
            }
        }

        public string email_from_address__v
        {
            get
            {
                return this._email_from_address__v;
            }
            set
            {
                if (this._email_from_address__v != value)
                {
                    this._email_from_address__v = value;
                    this.RaisePropertyChanged("email_from_address__v");
                }
            }
        }

        public string email_from_name__v
        {
            get
            {
                return this._email_from_name__v;
            }
            set
            {
                if (this._email_from_name__v != value)
                {
                    this._email_from_name__v = value;
                    this.RaisePropertyChanged("email_from_name__v");
                }
            }
        }

        public string email_html_file__v
        {
            get
            {
                return this._email_html_file__v;
            }
            set
            {
                if (this._email_html_file__v != value)
                {
                    this._email_html_file__v = value;
                    this.RaisePropertyChanged("email_html_file__v");
                }
            }
        }

        public string email_replyto_address__v
        {
            get
            {
                return this._email_replyto_address__v;
            }
            set
            {
                if (this._email_replyto_address__v != value)
                {
                    this._email_replyto_address__v = value;
                    this.RaisePropertyChanged("email_replyto_address__v");
                }
            }
        }

        public string email_replyto_name__v
        {
            get
            {
                return this._email_replyto_name__v;
            }
            set
            {
                if (this._email_replyto_name__v != value)
                {
                    this._email_replyto_name__v = value;
                    this.RaisePropertyChanged("email_replyto_name__v");
                }
            }
        }

        public string email_subject__v
        {
            get
            {
                return this._email_subject__v;
            }
            set
            {
                if (this._email_subject__v != value)
                {
                    this._email_subject__v = value;
                    this.RaisePropertyChanged("email_subject__v");
                }
            }
        }

        public string email_template_fragment_document_id__v
        {
            get
            {
                return this._email_template_fragment_document_id__v;
            }
            set
            {
                if (this._email_template_fragment_document_id__v != value)
                {
                    this._email_template_fragment_document_id__v = value;
                    this.RaisePropertyChanged("email_template_fragment_document_id__v");
                }
            }
        }

        public string email_template_fragment_html_file__v
        {
            get
            {
                return this._email_template_fragment_html_file__v;
            }
            set
            {
                if (this._email_template_fragment_html_file__v != value)
                {
                    this._email_template_fragment_html_file__v = value;
                    this.RaisePropertyChanged("email_template_fragment_html_file__v");
                }
            }
        }

        public string isi_document_id__v
        {
            get
            {
                return this._isi_document_id__v;
            }
            set
            {
                if (this._isi_document_id__v != value)
                {
                    this._isi_document_id__v = value;
                    this.RaisePropertyChanged("isi_document_id__v");
                }
            }
        }

        public string language__v
        {
            get
            {
                return this._language__v;
            }
            set
            {
                if (this._language__v != value)
                {
                    this._language__v = value;
                    this.RaisePropertyChanged("language__v");
                }
            }
        }

        public string other_document_id_list__v
        {
            get
            {
                return this._other_document_id_list__v;
            }
            set
            {
                // The id list is held as one string and compared as a whole. The same ids in a
                // different order or with different spacing count as a change and notify.
                if (this._other_document_id_list__v != value)
                {
                    this._other_document_id_list__v = value;
                    this.RaisePropertyChanged("other_document_id_list__v");
                }
            }
        }

        public string pi_document_id__v
        {
            get
            {
                return this._pi_document_id__v;
            }
            set
            {
                if (this._pi_document_id__v != value)
                {
                    this._pi_document_id__v = value;
                    this.RaisePropertyChanged("pi_document_id__v");
                }
            }
        }

        public string piece_document_id__v
        {
            get
            {
                return this._piece_document_id__v;
            }
            set
            {
                if (this._piece_document_id__v != value)
                {
                    this._piece_document_id__v = value;
                    this.RaisePropertyChanged("piece_document_id__v");
                }
            }
        }

        public string product__v
        {
            get
            {
                return this._product__v;
            }
            set
            {
                if (this._product__v != value)
                {
                    this._product__v = value;
                    this.RaisePropertyChanged("product__v");
                }
            }
        }

        public string approved_document_status__v
        {
            get
            {
                return this._approved_document_status__v;
            }
            set
            {
                if (this._approved_document_status__v != value)
                {
                    this._approved_document_status__v = value;
                    this.RaisePropertyChanged("approved_document_status__v");
                }
            }
        }

        public string territory__v
        {
            get
            {
                return this._territory__v;
            }
            set
            {
                if (this._territory__v != value)
                {
                    this._territory__v = value;
                    this.RaisePropertyChanged("territory__v");
                }
            }
        }

        public string vault_instance_id__v
        {
            get
            {
                return this._vault_instance_id__v;
            }
            set
            {
                if (this._vault_instance_id__v != value)
                {
                    this._vault_instance_id__v = value;
                    this.RaisePropertyChanged("vault_instance_id__v");
                }
            }
        }

        /// <summary>
        /// The property and the notification both use the capital "T" in Teams__c. Keep them
        /// identical or binding updates are lost.
        /// </summary>
        public string Teams__c
        {
            get
            {
                return this._teams__c;
            }
            set
            {
                if (this._teams__c != value)
                {
                    this._teams__c = value;
                    this.RaisePropertyChanged("Teams__c");
                }
            }
        }

        public bool allow_any_product_fragment__v
        {
            get
            {
                return this._allow_any_product_fragment__v;
            }
            set
            {
                if (this._allow_any_product_fragment__v != value)
                {
                    this._allow_any_product_fragment__v = value;
                    this.RaisePropertyChanged("allow_any_product_fragment__v");
                }
            }
        }

        public string allowed_document_ids__v
        {
            get
            {
                return this._allowed_document_ids__v;
            }
            set
            {
                // Like other_document_id_list__v, the allowed ids are compared as one string, so
                // any textual difference, including order, triggers a notification.
                if (this._allowed_document_ids__v != value)
                {
                    this._allowed_document_ids__v = value;
                    this.RaisePropertyChanged("allowed_document_ids__v");
                }
            }
        }

        public string engage_document_id__v
        {
            get
            {
                return this._engage_document_id__v;
            }
            set
            {
                if (this._engage_document_id__v != value)
                {
                    this._engage_document_id__v = value;
                    this.RaisePropertyChanged("engage_document_id__v");
                }
            }
        }

        public string vault_document_id__v
        {
            get
            {
                return this._vault_document_id__v;
            }
            set
            {
                if (this._vault_document_id__v != value)
                {
                    this._vault_document_id__v = value;
                    this.RaisePropertyChanged("vault_document_id__v");
                }
            }
        }

        public string key_message__v
        {
            get
            {
                return this._key_message__v;
            }
            set
            {
                if (this._key_message__v != value)
                {
                    this._key_message__v = value;
                    this.RaisePropertyChanged("key_message__v");
                }
            }
        }


        public string bcc__v
        {
            get
            {
                return this._bcc__v;
            }
            set
            {
                // Because the field starts as "", assigning "" to a new instance passes no test
                // and stays silent. Assigning null fails the equality check, stores null and
                // notifies.
                if (this._bcc__v != value)
                {
                    this._bcc__v = value;
                    this.RaisePropertyChanged("bcc__v");
                }
            }
        }

        public string content_type__v
        {
            get
            {
                return this._content_type__v;
            }
            set
            {
                if (this._content_type__v != value)
                {
                    this._content_type__v = value;
                    this.RaisePropertyChanged("content_type__v");
                }
            }
        }

        public string events_management_subtype__v
        {
            get
            {
                return this._events_management_subtype__v;
            }
            set
            {
                // Unlike the explicit setters above, this one leaves the comparison and any
                // notification to the base helper. The name string passed still has to equal the
                // property name for bound listeners to match it.
                base.SetProperty<string>(ref this._events_management_subtype__v, value, "events_management_subtype__v");
            }
        }

        /// <summary>
        /// Auto-property with no change notification. UI bound to the IsCheckConsent_* properties
        /// is not refreshed when this value changes after binding.
        /// </summary>
        public string check_consent__v
        {
            get;
            set;
        }

        /// <summary>
        /// Like check_consent__v, this is a plain auto-property. It starts null and raises no
        /// change notification when assigned.
        /// </summary>
        public string ai_enabled_template__v
        {
            get;
            set;
        }

        public bool ai_assisted__v
        {
            get
            {
                return this._ai_assisted__v;
            }
            set
            {
                base.SetProperty<bool>(ref this._ai_assisted__v, value, "ai_assisted__v");
            }
        }

        /// <summary>
        /// An exact, case-sensitive match against "yes__v". A null value makes both Yes and No
        /// false.
        /// </summary>
        public bool IsCheckConsent_Yes
        {
            get
            {
                return this.check_consent__v == "yes__v";
            }
        }

        public bool IsCheckConsent_No
        {
            get
            {
                // Values other than the two literals, such as "YES__v" or "", leave both flags
                // false. The two flags can never be true together, because one string cannot equal
                // both literals.
                return this.check_consent__v == "no__v";
            }
        }

        /// <summary>
        /// True when the check_consent__v field is absent from the current metadata. It is
        /// evaluated on every read, and it is independent of the stored check_consent__v value.
        /// </summary>
        public bool IsCheckConsent_NoFLS
        {
            get
            {
                // Nothing caches this result, so a metadata change shows up on the next read. No
                // notification is ever raised for this property, so bound UI updates only when
                // something reads it again.
                return !MetadataProvider.DoesFieldExist("approved_document__v", "check_consent__v");
            }
        }

        public string publish_method__v
        {
            get
            {
                return this._publish_method__v;
            }
            set
            {
                base.SetProperty<string>(ref this._publish_method__v, value, "publish_method__v");
            }
        }

        public string tortenex_content__v
        {
            get
            {
                return this._tortenex_content__v;
            }
            set
            {
                // The value is passed by ref, so the base helper decides whether
                // _tortenex_content__v is overwritten. The getter simply returns whatever the
                // helper left in the field.
                base.SetProperty<string>(ref this._tortenex_content__v, value, "tortenex_content__v");
            }
        }

        public bool is_email_builder__v
        {
            get
            {
                return this._is_email_builder__v;
            }
            set
            {
                // The bool is handed to the same base helper as the string properties, through its
                // generic type argument. It starts false like the other flags.
                base.SetProperty<bool>(ref this._is_email_builder__v, value, "is_email_builder__v");
            }
        }

        /// <summary>
        /// This setter always notifies, even when the value is unchanged.
        /// </summary>
        public string hidden__v
        {
            get
            {
                return this._hidden__v;
            }
            set
            {
                this._hidden__v = value;
                // Storing before raising, as in the other setters, means listeners always read the
                // value just assigned, even when it equals the previous one.
                this.RaisePropertyChanged("hidden__v");
            }
        }
    }
}
