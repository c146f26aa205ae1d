/*
 * Holds a `product_group__v` record that links a product to a product catalog, with optional start
 * and end dates, a description and a quantity. Each setter stores a value and raises a
 * property-changed notification only when the value differs from the current one.
 */
namespace SeltaVo.Model
{
    public class MProductGroup: SObject
    {
        /// <summary>
        /// All fields start null, so the dates and quantity read as unset rather than as default
        /// values.
        /// </summary>
        string _product;
        string _productCatalog;
        System.DateTime? _endDate;
        System.DateTime? _startDate;
        string _description;
        long? _quantity;
        /// <summary>
        /// The base constructor runs first, then `SObjName` is set, so the name overrides whatever
        /// the base assigns.
        /// </summary>
        public MProductGroup() : base()
        {
            SObjName = "product_group__v";
        }
        public string product__v
        {
            get { return _product; }
            set
            {
                // Assigning the same value raises no event. The literal name passed below must
                // match the property name, or listeners will see the wrong property.
                if (_product != value)
                {
                    _product = value;
                    RaisePropertyChanged("product__v");
                }
            }
        }
        public string product_catalog__v
        {
            get { return _productCatalog; }
            set
            {
                if (_productCatalog != value)
                {
                    _productCatalog = value;
                    RaisePropertyChanged("product_catalog__v");
                }
            }
        }
        public System.DateTime? end_date__v
        {
            get { return _endDate; }
            set
            {
                // The lifted `!=` treats two nulls as equal, so clearing an already null date is
                // silent. Going from null to any date, or back, raises `end_date__v`.
                if (_endDate != value)
                {
                    _endDate = value;
                    RaisePropertyChanged("end_date__v");
                }
            }
        }
        public System.DateTime? start_date__v
        {
            get { return _startDate; }
            set
            {
                // The same null-aware comparison applies, so only a real change of start date
                // notifies.
                if (_startDate != value)
                {
                    _startDate = value;
                    RaisePropertyChanged("start_date__v");
                }
            }
        }
        public string description__v
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    RaisePropertyChanged("description__v");
                }
            }
        }
        public long? quantity__v
        {
            get { return _quantity; }
            set
            {
                // For example, setting 5 while 5 is stored raises nothing, while setting null over
                // 5 raises `quantity__v`.
                if (_quantity != value)
                {
                    _quantity = value;
                    RaisePropertyChanged("quantity__v");
                }
            }
        }
    }
}
