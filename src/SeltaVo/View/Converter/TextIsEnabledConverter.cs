/*
 * Turns an address or product into a restriction message: an empty string when the item is
 * enabled, and the localized SAMPLE_PRODUCT_RESTRICTION text from the call report catalog when it
 * is disabled.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.View.Converter
{
    public sealed class TextIsEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Starts as enabled, so null and any type other than MAddress or MProduct produce an
            // empty string.
            bool isEnabled = true;

            var address = value as MAddress;
            // MAddress is tested first, then MProduct; only an object of one of these types can
            // switch the result to the restriction text.
            if (address != null)
            {
                isEnabled = address.IsEnabled;
            }
            else
            {
                var p = value as MProduct;
                if (p != null)
                {
                    isEnabled = p.IsEnabled;
                }
            }

            // The catalog lookup runs on every call, even when the item is enabled and its text
            // goes unused.
            var restrictionMsg = MessageManager.getMessageCatalog("SAMPLE_PRODUCT_RESTRICTION",
                                                                  MessageCatalogConstants.MSG_CAT_CALLREPORT,
                                                                  new[] {string.Empty});
            return isEnabled ? string.Empty : restrictionMsg;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Writing back always yields an empty string.
            return "";
        }
    }
}
