/*
 * Holds one consent line record as a set of change-notifying properties. The constructor tags the
 * instance with its object name. Each setter stores a new value only when it differs from the
 * current one, then raises a property-changed event named exactly after the property, so bound
 * listeners hear only about real changes. Nothing here links fields together: start and end dates,
 * display order and the various display names are stored independently.
 */
using System;

namespace SeltaVo.Model
{
    public class MConsentLine : SObject
    {
        /// <summary>
        /// String fields start as an empty string rather than null, so readers get "" until a value
        /// is assigned; assigning null later counts as a change because "" != null.
        /// </summary>
        private string _consent_type__v = string.Empty;
        private string _content_type__v = string.Empty;
        private string _content_type_display_name__v = string.Empty;
        private string _detail_group__v = string.Empty;
        private string _detail_group_display_name__v = string.Empty;
        /// <summary>
        /// The order and date fields are nullable and start as null, meaning no value has been set
        /// yet.
        /// </summary>
        private int? _display_order__v;
        private DateTime? _end_date__v;
        private string _group_by__v = string.Empty;
        private string _product__v = string.Empty;
        private string _product_display_name__v = string.Empty;
        private DateTime? _start_date__v;
        private string _sub_channel_description__v = string.Empty;
        private string _sub_channel_display_name__v = string.Empty;
        private string _sub_channel_key__v = string.Empty;

        /// <summary>
        /// The base constructor runs first, then SObjName is overwritten so the instance is
        /// identified as a consent line.
        /// </summary>
        public MConsentLine() : base()
        {
            this.SObjName = "consent_line__v";
        }


        public string consent_type__v
        {
            get
            {
                return this._consent_type__v;
            }

            set
            {
                // String != compares by value, so assigning an equal string raises nothing; for
                // example, "X" over "X" is skipped, while "X" over "" is stored and notifies.
                if (this._consent_type__v != value)
                {
                    this._consent_type__v = value;
                    // The event name is a literal that must match the property name exactly;
                    // renaming the property without changing this string leaves listeners watching
                    // a name that never fires.
                    this.RaisePropertyChanged("consent_type__v");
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

        public string content_type_display_name__v
        {
            get
            {
                return this._content_type_display_name__v;
            }

            set
            {
                if (this._content_type_display_name__v != value)
                {
                    this._content_type_display_name__v = value;
                    this.RaisePropertyChanged("content_type_display_name__v");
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
                if (this._detail_group__v != value)
                {
                    this._detail_group__v = value;
                    this.RaisePropertyChanged("detail_group__v");
                }
            }
        }

        public string detail_group_display_name__v
        {
            get
            {
                return this._detail_group_display_name__v;
            }

            set
            {
                if (this._detail_group_display_name__v != value)
                {
                    this._detail_group_display_name__v = value;
                    this.RaisePropertyChanged("detail_group_display_name__v");
                }
            }
        }

        /// <summary>
        /// The only property typed int?; the others are strings or nullable dates.
        /// </summary>
        public int? display_order__v
        {
            get
            {
                return this._display_order__v;
            }

            set
            {
                // Lifted comparison on int?: null to null is equal and skipped, while null to 0,
                // or 3 to null, counts as a change and notifies.
                if (this._display_order__v != value)
                {
                    this._display_order__v = value;
                    this.RaisePropertyChanged("display_order__v");
                }
            }
        }

        public DateTime? end_date__v
        {
            get
            {
                return this._end_date__v;
            }

            set
            {
                // DateTime? comparison includes the time of day, so the same date at a different
                // time counts as a change.
                if (this._end_date__v != value)
                {
                    this._end_date__v = value;
                    this.RaisePropertyChanged("end_date__v");
                }
            }
        }

        public string group_by__v
        {
            get
            {
                return this._group_by__v;
            }

            set
            {
                if (this._group_by__v != value)
                {
                    this._group_by__v = value;
                    this.RaisePropertyChanged("group_by__v");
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

        public string product_display_name__v
        {
            get
            {
                return this._product_display_name__v;
            }

            set
            {
                if (this._product_display_name__v != value)
                {
                    this._product_display_name__v = value;
                    this.RaisePropertyChanged("product_display_name__v");
                }
            }
        }

        /// <summary>
        /// No check ties this to end_date__v; a start later than the end is stored as given.
        /// </summary>
        public DateTime? start_date__v
        {
            get
            {
                return this._start_date__v;
            }

            set
            {
                if (this._start_date__v != value)
                {
                    this._start_date__v = value;
                    this.RaisePropertyChanged("start_date__v");
                }
            }
        }

        public string sub_channel_description__v
        {
            get
            {
                return this._sub_channel_description__v;
            }

            set
            {
                if (this._sub_channel_description__v != value)
                {
                    this._sub_channel_description__v = value;
                    this.RaisePropertyChanged("sub_channel_description__v");
                }
            }
        }

        public string sub_channel_display_name__v
        {
            get
            {
                return this._sub_channel_display_name__v;
            }

            set
            {
                if (this._sub_channel_display_name__v != value)
                {
                    this._sub_channel_display_name__v = value;
                    this.RaisePropertyChanged("sub_channel_display_name__v");
                }
            }
        }

        public string sub_channel_key__v
        {
            get
            {
                return this._sub_channel_key__v;
            }

            set
            {
                // Like the other setters it runs compare, then assign, then notify; notifying
                // before assigning would let a synchronous handler that reads the property see the
                // old value.
                if (this._sub_channel_key__v != value)
                {
                    this._sub_channel_key__v = value;
                    this.RaisePropertyChanged("sub_channel_key__v");
                }
            }
        }
    }
}
