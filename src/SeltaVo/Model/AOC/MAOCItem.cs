/*
 * Holds one line of a content acknowledgement record as bindable properties whose names match the
 * stored field names. The constructor sets SObjName to the item object's API name. Each notifying
 * setter stores a value only when it differs, then passes the property's own name to
 * RaisePropertyChanged, so re-assigning an equal value raises nothing. LabelBox turns the unit of
 * measure into a display suffix.
 */
using System;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Model.AOC
{
    public class MAOCItem : SObject
    {
        /// <summary>
        /// Backing field names do not follow the property names. The string passed to
        /// RaisePropertyChanged always matches the property name, so renaming a property means
        /// changing that string too.
        /// </summary>
        private string _account;
        private string _distributor;
        private string _product;
        private string _lot;
        private string _manufacturer;
        private int? _receipt_quantity__v;
        private int? _shipQuantity;
        private string _trackingNumber;
        private string _unitMeasure;
        private int? _receivedQuantity;

        /// <summary>
        /// Setting SObjName here means every new instance already carries the item object's API
        /// name.
        /// </summary>
        public MAOCItem()
        {
            SObjName = "content_acknowledgement_item__v";
        }

        public String account__v
        {
            get { return _account; }
            set
            {
                // The check uses string equality, so assigning an equal value, or null over null,
                // raises no notification.
                if (_account != value)
                {
                    _account = value;
                    RaisePropertyChanged("account__v");
                }
            }
        }
        public String distributor__v
        {
            get { return _distributor; }
            set
            {
                if (_distributor != value)
                {
                    _distributor = value;
                    RaisePropertyChanged("distributor__v");
                }
            }
        }
        public String product__v
        {
            get { return _product; }
            set
            {
                if (_product != value)
                {
                    _product = value;
                    RaisePropertyChanged("product__v");
                }
            }
        }
        public String lot__v
        {
            get { return _lot; }
            set
            {
                if (_lot != value)
                {
                    _lot = value;
                    RaisePropertyChanged("lot__v");
                }
            }
        }
        public String manufacturer__v
        {
            get { return _manufacturer; }
            set
            {
                if (_manufacturer != value)
                {
                    _manufacturer = value;
                    RaisePropertyChanged("manufacturer__v");
                }
            }
        }
        /// <summary>
        /// The quantity is nullable so an unset value stays distinct from zero. The != check treats
        /// null and 0 as different, so changing null to 0 does raise a notification.
        /// </summary>
        public int? receipt_quantity__v
        {
            get { return _receipt_quantity__v; }
            set
            {
                if (_receipt_quantity__v != value)
                {
                    _receipt_quantity__v = value;
                    RaisePropertyChanged("receipt_quantity__v");
                }
            }
        }
        public int? ship_quantity__v
        {
            get { return _shipQuantity; }
            set
            {
                if (_shipQuantity != value)
                {
                    _shipQuantity = value;
                    RaisePropertyChanged("ship_quantity__v");
                }
            }
        }
        public String tracking__v
        {
            get { return _trackingNumber; }
            set
            {
                if (_trackingNumber != value)
                {
                    _trackingNumber = value;
                    RaisePropertyChanged("tracking__v");
                }
            }
        }
        public String u_m__v
        {
            get { return _unitMeasure; }
            set
            {
                if (_unitMeasure != value)
                {
                    _unitMeasure = value;
                    RaisePropertyChanged("u_m__v");
                }
            }
        }
        public int? received_quantity__v
        {
            get { return _receivedQuantity; }
            set
            {
                if (_receivedQuantity != value)
                {
                    _receivedQuantity = value;
                    RaisePropertyChanged("received_quantity__v");
                }
            }
        }

        /// <summary>
        /// This is a plain auto property, so assigning it raises no property change, unlike the
        /// properties above.
        /// </summary>
        public String content_acknowledgement__v { get; set; }

        /// <summary>
        /// Formats the unit of measure as a label suffix. For example, u_m__v "kg" returns ", kg".
        /// A null or empty unit returns an empty string, so no stray comma appears.
        /// </summary>
        public string LabelBox
        {
            get
            {
                if (!string.IsNullOrEmpty(u_m__v))
                {
                    return $", {u_m__v}";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so bindings see "" until a name is set.
        /// Setting null later does raise a notification.
        /// </summary>
        private string _productName = "";

        public string product_name__v
        {
            get => _productName;
            set
            {
                if (_productName != value)
                {
                    _productName = value;
                    RaisePropertyChanged(nameof(product_name__v));
                }
            }
        }
    }
}
