
/*
 * Holds one consent channel setup as a bindable record. Each public property reads its own private
 * field, and its setter compares the new value with the stored one, stores it and raises a change
 * under the property's name only when they differ. No property reads or writes another property's
 * field, so each change raises exactly one name, and setting values in any order gives the same
 * record. The constructor fixes the object name once. Strings, nullable ints and bools each follow
 * their own type's equality, and that decides when a change is raised.
 */
namespace SeltaVo.Model
{
    /// <summary>
    /// Record for one consent channel setup, bound to the "consent_type__v" object. Most strings
    /// start as empty, but opt_out_disclaimer_text__v, legacy_consent_channel__v and
    /// consent_restricted_to__v start as null, so readers of those three must handle null.
    /// </summary>
    public class MConsentType : SObject
    {
        /// <summary>
        /// Starts as empty text, so setting it to null raises a change, because "" and null compare
        /// unequal for strings.
        /// </summary>
        private string _channel_label__v = string.Empty;
        private string _channel_source__v = string.Empty;
        /// <summary>
        /// The expiry here is held as text. The two int? fields below hold numbers that stay null
        /// until they are loaded.
        /// </summary>
        private string _consent_expires_in__v = string.Empty;
        private string _consent_header__v = string.Empty;
        private string _default_consent_type__v = string.Empty;
        private string _disclaimer_text_file__v = string.Empty;
        /// <summary>
        /// Unlike the text fields, the order is a number, and the setter's check treats null and an
        /// order of 0 as different values.
        /// </summary>
        private int? _display_order__v;
        /// <summary>
        /// The booleans default to false, so an unloaded record reads as if every option were
        /// turned off.
        /// </summary>
        private bool _double_opt_in__v = false;
        private string _product_preference__v = string.Empty;
        private string _zvod_consent_default_consent_text_file__v = string.Empty;
        /// <summary>
        /// A plain flag that no other member of this class reads, so turning it on changes nothing
        /// else here.
        /// </summary>
        private bool _consent_line__v = false;
        private bool _signature_capture__v = false;
        private int? _custom_consent_expiration__v;
        /// <summary>
        /// Kept apart from custom_consent_expiration__v, and nothing in this class keeps the two in
        /// step.
        /// </summary>
        private int? _consent_custom_duration__v;
        private string _opt_out_disclaimer_text__v;
        private bool _opt_out_consent_line__v = false;
        /// <summary>
        /// The field name does not follow the pattern of the public property. The property
        /// double_opt_in_instead_of_signature__v reads and writes this field, and the raised name
        /// matches the property, not the field.
        /// </summary>
        private bool _double_Opt_In_Instead_Of_Signature_vod = false;
        private bool _consent_text_required__v = false;
        private string _legacy_consent_channel__v;
        /// <summary>
        /// Starts as null, unlike the empty-string fields above.
        /// </summary>
        private string _consent_restricted_to__v;

        /// <summary>
        /// The base constructor runs first, and then the body sets SObjName, so the value here
        /// replaces any name the base set.
        /// </summary>
        public MConsentType() : base()
        {
            // The name of the backing object. Code that finds records by object name depends on
            // this exact text.
            this.SObjName = "consent_type__v";
        }

        /// <summary>
        /// Every property below has the same shape: a getter that returns its field and a setter
        /// guarded by !=. Adding a field means adding both the field and a property of this form,
        /// with its own name in the raised text.
        /// </summary>
        public string channel_label__v
        {
            get
            {
                return this._channel_label__v;
            }

            set
            {
                // String != compares by content, ordinal and with case. Changing "Email" to
                // "email" raises a change, while setting "Email" again does not.
                if (this._channel_label__v != value)
                {
                    this._channel_label__v = value;
                    // The field is stored before the event is raised, so a handler that reads
                    // channel_label__v already gets the new value.
                    this.RaisePropertyChanged("channel_label__v");
                }
            }
        }

        public string channel_source__v
        {
            get
            {
                return this._channel_source__v;
            }

            set
            {
                if (this._channel_source__v != value)
                {
                    this._channel_source__v = value;
                    this.RaisePropertyChanged("channel_source__v");
                }
            }
        }

        public string consent_expires_in__v
        {
            get
            {
                return this._consent_expires_in__v;
            }

            set
            {
                // The expiry is compared as text, not as a number. Changing "30" to "030" raises a
                // change even though both mean the same count.
                if (this._consent_expires_in__v != value)
                {
                    this._consent_expires_in__v = value;
                    this.RaisePropertyChanged("consent_expires_in__v");
                }
            }
        }

        public string consent_header__v
        {
            get
            {
                return this._consent_header__v;
            }

            set
            {
                if (this._consent_header__v != value)
                {
                    this._consent_header__v = value;
                    this.RaisePropertyChanged("consent_header__v");
                }
            }
        }

        public string default_consent_type__v
        {
            get
            {
                return this._default_consent_type__v;
            }

            set
            {
                if (this._default_consent_type__v != value)
                {
                    this._default_consent_type__v = value;
                    this.RaisePropertyChanged("default_consent_type__v");
                }
            }
        }

        public string disclaimer_text_file__v
        {
            get
            {
                return this._disclaimer_text_file__v;
            }

            set
            {
                if (this._disclaimer_text_file__v != value)
                {
                    this._disclaimer_text_file__v = value;
                    this.RaisePropertyChanged("disclaimer_text_file__v");
                }
            }
        }

        public int? display_order__v
        {
            get
            {
                return this._display_order__v;
            }

            set
            {
                // Lifted int? comparison: 0 to null and null to 0 each raise a change, while 5 to
                // 5 and null to null are silent.
                if (this._display_order__v != value)
                {
                    this._display_order__v = value;
                    this.RaisePropertyChanged("display_order__v");
                }
            }
        }

        public bool double_opt_in__v
        {
            get
            {
                return this._double_opt_in__v;
            }

            set
            {
                // Booleans raise a change only when the value flips, so setting the same value
                // again is silent.
                if (this._double_opt_in__v != value)
                {
                    this._double_opt_in__v = value;
                    this.RaisePropertyChanged("double_opt_in__v");
                }
            }
        }

        public string product_preference__v
        {
            get
            {
                return this._product_preference__v;
            }

            set
            {
                if (this._product_preference__v != value)
                {
                    this._product_preference__v = value;
                    this.RaisePropertyChanged("product_preference__v");
                }
            }
        }

        public string zvod_consent_default_consent_text_file__v
        {
            get
            {
                return this._zvod_consent_default_consent_text_file__v;
            }

            set
            {
                if (this._zvod_consent_default_consent_text_file__v != value)
                {
                    this._zvod_consent_default_consent_text_file__v = value;
                    this.RaisePropertyChanged("zvod_consent_default_consent_text_file__v");
                }
            }
        }

        public bool consent_line__v
        {
            get
            {
                return this._consent_line__v;
            }

            set
            {
                if (this._consent_line__v != value)
                {
                    this._consent_line__v = value;
                    this.RaisePropertyChanged("consent_line__v");
                }
            }
        }

        public bool signature_capture__v
        {
            get
            {
                return this._signature_capture__v;
            }

            set
            {
                if (this._signature_capture__v != value)
                {
                    this._signature_capture__v = value;
                    this.RaisePropertyChanged("signature_capture__v");
                }
            }
        }

        public int? custom_consent_expiration__v
        {
            get
            {
                return this._custom_consent_expiration__v;
            }

            set
            {
                // Two nulls count as equal for int?, so clearing an expiration that was never set
                // raises nothing. A change from 0 to 30 raises once.
                if (this._custom_consent_expiration__v != value)
                {
                    this._custom_consent_expiration__v = value;
                    this.RaisePropertyChanged("custom_consent_expiration__v");
                }
            }
        }

        public int? consent_custom_duration__v
        {
            get
            {
                return this._consent_custom_duration__v;
            }

            set
            {
                if (this._consent_custom_duration__v != value)
                {
                    this._consent_custom_duration__v = value;
                    this.RaisePropertyChanged("consent_custom_duration__v");
                }
            }
        }

        /// <summary>
        /// This property can return null until it is set, because its field has no initial value.
        /// </summary>
        public string opt_out_disclaimer_text__v
        {
            get
            {
                return this._opt_out_disclaimer_text__v;
            }

            set
            {
                // The field can be null here, and string != handles null without throwing. Null to
                // "" raises a change, but null to null does not.
                if (this._opt_out_disclaimer_text__v != value)
                {
                    this._opt_out_disclaimer_text__v = value;
                    this.RaisePropertyChanged("opt_out_disclaimer_text__v");
                }
            }
        }

        public bool opt_out_consent_line__v
        {
            get
            {
                return this._opt_out_consent_line__v;
            }

            set
            {
                // Changing this flag leaves opt_out_disclaimer_text__v as it is, because each
                // setter raises only its own name.
                if (this._opt_out_consent_line__v != value)
                {
                    this._opt_out_consent_line__v = value;
                    this.RaisePropertyChanged("opt_out_consent_line__v");
                }
            }
        }

        public bool double_opt_in_instead_of_signature__v
        {
            get
            {
                // Reads a field with a different naming style. Keep the field and the raised name
                // in step if either is renamed.
                return this._double_Opt_In_Instead_Of_Signature_vod;
            }

            set
            {
                if (this._double_Opt_In_Instead_Of_Signature_vod != value)
                {
                    this._double_Opt_In_Instead_Of_Signature_vod = value;
                    // The name raised is the property name. The field name differs, so a binding
                    // by name must use this one.
                    this.RaisePropertyChanged("double_opt_in_instead_of_signature__v");
                }
            }
        }

        /// <summary>
        /// Independent of the disclaimer text fields: setting it true does not check that any text
        /// is present.
        /// </summary>
        public bool consent_text_required__v
        {
            get
            {
                return this._consent_text_required__v;
            }

            set
            {
                if (this._consent_text_required__v != value)
                {
                    this._consent_text_required__v = value;
                    this.RaisePropertyChanged("consent_text_required__v");
                }
            }
        }

        public string legacy_consent_channel__v
        {
            get
            {
                return this._legacy_consent_channel__v;
            }

            set
            {
                if (this._legacy_consent_channel__v != value)
                {
                    this._legacy_consent_channel__v = value;
                    this.RaisePropertyChanged("legacy_consent_channel__v");
                }
            }
        }

        public string consent_restricted_to__v
        {
            get
            {
                return this._consent_restricted_to__v;
            }

            set
            {
                // Setting null after a value was set raises a change, since text and null compare
                // unequal. The field then reads null again.
                if (this._consent_restricted_to__v != value)
                {
                    this._consent_restricted_to__v = value;
                    // Raised last, after the field holds the value, as in every setter of this
                    // class.
                    this.RaisePropertyChanged("consent_restricted_to__v");
                }
            }
        }
    }
}
