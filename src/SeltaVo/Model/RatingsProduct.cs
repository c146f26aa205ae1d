/*
 * A product as used by the ratings screens: id, name, company-product flag, type, currency code
 * and a list of detail groups. Its type is compared with the MRatings constants to classify it as
 * a detail topic or a detail group. A product with no detail groups counts as common.
 */
using System.Collections.Generic;

namespace SeltaVo.Model
{
   

    public class RatingsProduct
    {
        private string id;
        private string name;
        private string type;
        private bool companyProduct;
        /// <summary>
        /// Static, so it is shared by all instances. The constructor adds one for each detail-topic
        /// product created, and the class has no member that resets or decrements it.
        /// </summary>
        private static int detailTopicCount = 0;
        private string currencyIsoCode;

        private List<string> detailGroups = new List<string>();

        public RatingsProduct(string id, string name, bool isCompanyProduct, string productType)
        {
            this.id = id;
            this.name = name;
            this.companyProduct = isCompanyProduct;
            this.type = productType;
            // IsDetailTopic reads type, so the type must be assigned first, as it is just above.
            if (IsDetailTopic)
            {
                detailTopicCount++;
            }
        }

        public static int DetailTopicCount
        {
            get { return detailTopicCount; }
        }

        /// <summary>
        /// Returns the list instance itself, so callers add detail groups through it, and isCommon
        /// reflects those additions.
        /// </summary>
        public List<string> DetailGroup
        {
            get { return detailGroups; }
        }

        public bool isCommon
        {
            get { return detailGroups.Count == 0; }
        }

        public bool IsDetailTopic
        {
            get { return type == MRatings.DETAIL_TOPIC; }
        }

        public bool IsDetailGroup
        {
            get { return type == MRatings.DETAIL_GROUP; }
        }

        public string Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        public string Type
        {
            get { return type; }
        }

        public bool CompanyProduct
        {
            get { return companyProduct; }
        }

        public string CurrencyIsoCode
        {
            get { return currencyIsoCode; }
            set { currencyIsoCode = value; }
        }
    }
}
