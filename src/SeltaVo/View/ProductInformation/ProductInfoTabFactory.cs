/*
 * Maps a tab keyword, ignoring case, to a product info tab. Detail and History need a product, and
 * ContractLine needs an order product. An unknown keyword, or a missing required input, returns
 * null.
 */
using SeltaVo.Model;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.ProductInformation
{
    // This class is used to retrieve the desired tabs.
    public static class ProductInfoTabFactory
    {
        // All the valid keywords
        public static readonly string ValidKeywords = "Detail,History,ContractLine";

        // Returns a ProductInfo tab based on the given keyword.
        public static  IProductInfoTab GetProductInfoTab(string keyword, OrderProduct orderProduct,
                                                        MProduct product, string accountId, string contractId, double pageWidth)
        {
            // Because this is a substring test, fragments such as "tail" or "Detail,History" pass
            // here. They then match no branch below and end at the final null.
            if (string.IsNullOrEmpty(keyword) || !ValidKeywords.ToLower().Contains(keyword.ToLower()))
            {
                return null;
            }

            if (keyword.ToLower() == "detail") 
            { 
                if (product == null) 
                {
                    return null;
                }
                return new ProductInfoDetail(product, pageWidth);
            }
            else if (keyword.ToLower() == "history")
            {
                if (product == null)
                {
                    return null;
                }
                // A null or empty accountId still creates the tab, but that tab lists no entries.
                return new ProductInfoHistories(product, accountId, pageWidth);
            }
            else if (keyword.ToLower() == "contractline") 
            {
                if (orderProduct == null) 
                {
                    return null;
                }
                // contractId is passed on unchecked; only orderProduct is required here.
                return new ProductInfoContractLine(orderProduct, contractId, pageWidth);
            }

            return null;
        }
    }
}
