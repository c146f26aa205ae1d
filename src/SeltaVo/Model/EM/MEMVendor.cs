
/*
 * Models a vendor record with email, phone, key contact and status fields that notify through
 * SetProperty. The nested Names class gives the object and field API names as constants. Each
 * field constant matches the string its property passes to SetProperty, so code can name fields
 * without repeating literals.
 */
namespace SeltaVo.Model.EM
{
    public class MEMVendor : MEMObject
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            public const string em_vendor = "em_vendor__v";
            public const string em_vendor_status = "em_vendor_status__v";
            public const string email = "email__v";
            public const string phone_number = "phone_number__v";
            public const string key_contact = "key_contact__v";
        }

        public MEMVendor()
        {
        }

        public string email__v
        {
            get { return _email__v;}
            set
            {
                SetProperty(ref _email__v, value, "email__v");
            }
        }

        public string phone_number__v
        {
            get { return _phone_number__v; }
            set
            {
                SetProperty(ref _phone_number__v, value, "phone_number__v");
            }
        }

        public string key_contact__v
        {
            get { return _key_contact__v; }
            set
            {
                SetProperty(ref _key_contact__v, value, "key_contact__v");
            }
        }

        public string em_vendor_status__v
        {
            get { return _em_vendor_status__v; }
            set
            {
                SetProperty(ref _em_vendor_status__v, value, "em_vendor_status__v");
            }
        }

        /// <summary>
        /// Backing fields for the properties above, declared after them; they start as null.
        /// </summary>
        private string _email__v;
        private string _phone_number__v;
        private string _key_contact__v;
        private string _em_vendor_status__v;
    }
}
