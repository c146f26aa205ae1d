/*
 * Holds one assortment__v record as bindable properties whose setters store a value and raise a
 * change notification only when it differs from the stored one. Dates are plain DateTime values
 * and the flags plain booleans, so a new instance reports default values rather than nulls until
 * they are assigned. A single static AssortmentNone instance, built with an empty id and
 * StringNone from the message manager as its name, is shared by every caller that reads it.
 */
using System;
using SeltaVo.Settings;

namespace SeltaVo.Model
{
    /// <summary>
    /// Represents an assortment that is stored in the assortment__v object.
    /// </summary>
    public class MAssortment : SObject
    {

        /// <summary>
        /// Non-nullable, so an assortment whose dates were never assigned reports DateTime.MinValue
        /// rather than null for both start and end.
        /// </summary>
        private DateTime _start_date__v;
        private DateTime _end_date__v;
        private string _order_record_type__v;
        private string _inventory_monitoring_record_type__v;
        private string _account_record_type__v;
        private string _account_group__v;
        private string _assortment_group__v;
        /// <summary>
        /// Both booleans start false, so all_others__v and product_bound__v read false on a new
        /// instance until set.
        /// </summary>
        private bool _all_others__v;
        private string _external_id__v;
        private bool _product_bound__v;

        public MAssortment() : base()
        {
            this.SObjName = "assortment__v";
        }

        public DateTime start_date__v
        {
            get { return this._start_date__v; }
            set
            {
                // DateTime inequality compares ticks only and ignores Kind, so assigning the same
                // instant with a different Kind stores nothing new and raises no notification.
                if (this._start_date__v != value)
                {
                    this._start_date__v = value;
                    RaisePropertyChanged("start_date__v");
                }
            }
        }

        public DateTime end_date__v
        {
            get { return this._end_date__v; }
            set
            {
                if (this._end_date__v != value)
                {
                    this._end_date__v = value;
                    RaisePropertyChanged("end_date__v");
                }
            }
        }

        public string order_record_type__v
        {
            get { return this._order_record_type__v; }
            set
            {
                if (this._order_record_type__v != value)
                {
                    this._order_record_type__v = value;
                    RaisePropertyChanged("order_record_type__v");
                }
            }
        }

        public string inventory_monitoring_record_type__v
        {
            get { return this._inventory_monitoring_record_type__v; }
            set
            {
                if (this._inventory_monitoring_record_type__v != value)
                {
                    this._inventory_monitoring_record_type__v = value;
                    RaisePropertyChanged("inventory_monitoring_record_type__v");
                }
            }
        }

        public string account_record_type__v
        {
            get { return this._account_record_type__v; }
            set
            {
                if (this._account_record_type__v != value)
                {
                    this._account_record_type__v = value;
                    RaisePropertyChanged("account_record_type__v");
                }
            }
        }

        public string account_group__v
        {
            get { return this._account_group__v; }
            set
            {
                if (this._account_group__v != value)
                {
                    this._account_group__v = value;
                    RaisePropertyChanged("account_group__v");
                }
            }
        }

        public string assortment_group__v
        {
            get { return this._assortment_group__v; }
            set
            {
                if (this._assortment_group__v != value)
                {
                    this._assortment_group__v = value;
                    RaisePropertyChanged("assortment_group__v");
                }
            }
        }

        public bool all_others__v
        {
            get { return this._all_others__v; }
            set
            {
                if (this._all_others__v != value)
                {
                    this._all_others__v = value;
                    RaisePropertyChanged("all_others__v");
                }
            }
        }

        public string external_id__v
        {
            get { return this._external_id__v; }
            set
            {
                if (this._external_id__v != value)
                {
                    this._external_id__v = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
        }

        public bool product_bound__v
        {
            get { return this._product_bound__v; }
            set
            {
                if (this._product_bound__v != value)
                {
                    this._product_bound__v = value;
                    RaisePropertyChanged("product_bound__v");
                }
            }
        }

        /// <summary>
        /// Created once when the type initializes, through the normal constructor, so it also
        /// carries the assortment__v object name. It is a single assignable instance, so any change
        /// made through it or to the field itself is seen by every reader.
        /// </summary>
        public static MAssortment AssortmentNone = new MAssortment { id = String.Empty, name__v = MessageManager.StringNone };
    }
}
