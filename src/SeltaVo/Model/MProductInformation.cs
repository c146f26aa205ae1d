/*
 * Holds a `product_information__v` record linking an account to a product, with its own id and an
 * external id. Each setter raises a change notification named after its property only when the new
 * value differs.
 */
namespace SeltaVo.Model
{
    public class MProductInformation : SObject
    {

        /// <summary>
        /// All four fields start null until a loaded or assigned value arrives.
        /// </summary>
        string _product_information_id__v;
        string _external_id__v;
        string _account__v;
        string _product__v;

        public MProductInformation()
        {
            SObjName = "product_information__v";
        }

        public string product_information_id__v
        {
            get { return _product_information_id__v; }
            set
            {
                // String `!=` compares contents, so assigning a new string instance with the same
                // text raises no event.
                if (_product_information_id__v != value)
                {
                    _product_information_id__v = value;
                    RaisePropertyChanged("product_information_id__v");
                }
            }
        }
        public string external_id__v
        {
            get { return _external_id__v; }
            set
            {
                // The comparison is case-sensitive, so changing "ab" to "AB" counts as a change
                // and notifies.
                if (_external_id__v != value)
                {
                    _external_id__v = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
        }
        public string account__v
        {
            get { return _account__v; }
            set
            {
                // Replacing a null account with an empty string counts as a change and raises
                // `account__v`.
                if (_account__v != value)
                {
                    _account__v = value;
                    RaisePropertyChanged("account__v");
                }
            }
        }
        public string product__v
        {
            get { return _product__v; }
            set
            {
                // The property name is passed as a literal, so renaming the property requires
                // updating this string too.
                if (_product__v != value)
                {
                    _product__v = value;
                    RaisePropertyChanged("product__v");
                }
            }
        }
    }
}
