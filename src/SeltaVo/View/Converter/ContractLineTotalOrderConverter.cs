using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Settings;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// A contract line's product name; a line without a product (an empty name) is the total order line
    /// and shows the "Total Order" label, as ContractLineTotalOrderConverter2 does for a line model.
    /// </summary>
    public class ContractLineTotalOrderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var productName = value as string;
            return string.IsNullOrEmpty(productName)
                ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONTRACTS_TOTAL_ORDER, MessageCatalogConstants.MSG_CAT_CONTRACTS, "Total Order")
                : productName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
