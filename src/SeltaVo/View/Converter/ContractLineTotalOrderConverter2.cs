using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.Settings;

namespace SeltaVo.View.Converter
{
    public class ContractLineTotalOrderConverter2 : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a Contract Product's related product into a string or in the case of a contract
        /// product with no product, return "(Total Order)".  If passed in a ContractLine, get the Product__vr
        /// reference and return the Product Name.
        /// </summary>
        /// <param name="value">Contract Product or a ContractLine</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="language"></param>
        /// <returns>Product Name (String) or "(Total Order)"</returns>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Types that none of the checks below recognise end up with an empty string rather
            // than the total order label.
            string result = "";
            
            if(value != null) 
            {
                // A contract product with no product or no name returns the total order label.
                if (value is ContractProduct)
                {
                    ContractProduct contractProduct = value as ContractProduct;
                    if (contractProduct.Product != null &&
                      !String.IsNullOrEmpty(contractProduct.Product.name__v))
                    {
                        result = contractProduct.Product.name__v;
                    }
                    else
                    {
                        return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONTRACTS_TOTAL_ORDER, 
                                                                MessageCatalogConstants.MSG_CAT_CONTRACTS, "Total Order");
                    }
                }
                if (value is string)
                {
                    // either (Total Order) or Product Name
                    if(string.IsNullOrEmpty((value as string)))
                    {
                        return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONTRACTS_TOTAL_ORDER, 
                                                                MessageCatalogConstants.MSG_CAT_CONTRACTS, "Total Order");
                    }
                    result = (value as string);
                }

                if(value is MProduct)
                {
                    result = (value as MProduct).name__v;
                }

                // The "model" parameter expects an MContractLine; any other value type leaves line
                // null here.
                if(parameter != null && (parameter as string).Equals("model"))
                {
                    MContractLine line = value as MContractLine;
                    
                    // A line without a product reference is a total order line.
                    if(line.References.ContainsKey("product__vr"))
                    {
                        MProduct reference =  line.References["product__vr"] as MProduct;

                        // A reference with no name is treated the same as a missing product.
                        if(string.IsNullOrEmpty(reference.name__v)) 
                        {
                            return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONTRACTS_TOTAL_ORDER, 
                                                                    MessageCatalogConstants.MSG_CAT_CONTRACTS, "Total Order");
                        }

                        result = reference.name__v;
                    }
                    else // it's a total order
                    {
                        return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONTRACTS_TOTAL_ORDER, 
                                                                    MessageCatalogConstants.MSG_CAT_CONTRACTS, "Total Order");
                    }                    
                }
            }

            // Only a null value falls back to the total order label here; a product with no name
            // shows an empty string.
            if(value == null && String.IsNullOrEmpty(result))
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONTRACTS_TOTAL_ORDER, 
                                                        MessageCatalogConstants.MSG_CAT_CONTRACTS, "Total Order"); 
            }

            return result;            
        }


        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
