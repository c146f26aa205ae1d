/*
 * Represents one call2_sample__v record as an SObject whose properties mostly raise change
 * notifications. Deletion is allowed for a new record or when the described object reports
 * Deletable, while editing is refused for every instance. Some setters stay silent when the value
 * is unchanged, others notify on every assignment, and the plain auto-properties never notify.
 */
namespace SeltaVo.Model
{
    using System;
    using SeltaVo.Model;

    public class MCallSample : SObject
    {
        public MCallSample()
        {
            // Sets the object name inherited from SObject; IsDeleteable passes the same literal to
            // the metadata lookup, so the two must change together.
            this.SObjName = "call2_sample__v";
        }

        public override bool IsDeleteable()
        {
            // A record flagged IsNew_vod is deletable without any metadata lookup.
            if (this.IsNew_vod)
            {
                return true;
            }
            // For saved records permission comes from the describe result; when no description is
            // found the method returns false rather than throwing.
            var objInfo = MetadataProvider.GetDescribeObjectResult("call2_sample__v");
            return objInfo != null && objInfo.Deletable;
        }

        public override bool IsEditable()
        {
            // Refused for every instance, new or saved, unlike deletion.
            return false;
        }

        #region Properties

        private string _account;
        public string account__v
        {
            get => _account;
            set
            {
                // Assigning an equal value raises nothing; string != compares contents, so a
                // different string instance with the same text is ignored too.
                if (_account != value)
                {
                    _account = value;
                    this.RaisePropertyChanged("account__v");
                }
            }
        }

        private string _attendeeType;
        public string attendee_type__v
        {
            get => _attendeeType;
            set
            {
                if (_attendeeType != value)
                {
                    _attendeeType = value;
                    this.RaisePropertyChanged("attendee_type__v");
                }
            }
        }

        private string _call;
        public string call2__v
        {
            get => _call;
            set
            {
                if (_call != value)
                {
                    _call = value;
                    this.RaisePropertyChanged("call2__v");
                }
            }
        }

        private DateTime? _callDate;
        public DateTime? call_date__v
        {
            get => _callDate;
            set
            {
                if (this._callDate != value)
                {
                    this._callDate = value;
                    this.RaisePropertyChanged("call_date__v");
                }
            }
        }

        /// <summary>
        /// Starts as an empty string, not null, and this setter notifies even when the value is
        /// unchanged.
        /// </summary>
        private string _call2_mobile_id__v = string.Empty;
        public string call2_mobile_id__v
        {
            get => _call2_mobile_id__v;
            set
            {
                _call2_mobile_id__v = value;
                this.RaisePropertyChanged("call2_mobile_id__v");
            }
        }
        /// <summary>
        /// Plain auto-properties: assigning them raises no property-changed notification.
        /// </summary>
        public string AccountDisplayName { get; set; }
        public string entity_reference_id__v { get; set; }
        
        private string _product = string.Empty;
        public string product__v
        {
            get => _product;
            set
            {
                _product = value;
                this.RaisePropertyChanged("product__v");
            }
        }

        /// <summary>
        /// Defaults to 0 and notifies on every assignment, so setting 0 again on a fresh instance
        /// still fires an event.
        /// </summary>
        private int _quantity;
        public int quantity__v
        {
            get => _quantity;
            set
            {
                _quantity = value;
                this.RaisePropertyChanged("quantity__v");
            }
        }

        private string _deliveryStatus;
        public string delivery_status__v
        {
            get => _deliveryStatus;
            set
            {
                if (_deliveryStatus != value)
                {
                    _deliveryStatus = value;
                    this.RaisePropertyChanged("delivery_status__v");
                }
            }
        }

        private bool _applyLimit;
        public bool apply_limit__v
        {
            get => _applyLimit;
            set
            {
                if (_applyLimit != value)
                {
                    _applyLimit = value;
                    this.RaisePropertyChanged("apply_limit__v");
                }
            }
        }

        /// <summary>
        /// Unlike apply_limit__v, this is an auto-property and raises no notification.
        /// </summary>
        public bool limit_applied__v { get; set; }

        private string _lot = string.Empty;
        public string lot__v
        {
            get => _lot;
            set
            {
                _lot = value;
                this.RaisePropertyChanged("lot__v");
            }
        }

        private string _manufacturer;
        public string manufacturer__v
        {
            get => _manufacturer;
            set
            {
                if (_manufacturer != value)
                {
                    _manufacturer = value;
                    this.RaisePropertyChanged("manufacturer__v");
                }
            }
        }

        /// <summary>
        /// These stay null until assigned and never notify.
        /// </summary>
        public decimal? product_value__v { get; set; }
        public decimal? amount__v { get; set; }
        public string distributor__v { get; set; }
        #endregion
    }
}
