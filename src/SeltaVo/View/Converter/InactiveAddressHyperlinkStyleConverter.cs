/*
 * Gives an MAddress the gray hyperlink button style when AddressRelatedList reports it inactive
 * and the configuration hides inactive addresses; every other value gets the regular hyperlink
 * style.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

using SeltaVo.Model;
using SeltaVo.View.Address;

namespace SeltaVo.View.Converter
{
    public sealed class InactiveAddressHyperlinkStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Because of short-circuiting, the configuration and inactivity checks run only for
            // MAddress values.
            if ((value is MAddress) && AddressRelatedList.IsConfigToHideInactiveAddresses() && AddressRelatedList.IsInactiveAddress(value as MAddress))
            {
                return Application.Current.Resources["GrayHyperlinkButtonStyle2"] as Style;
            }

            return Application.Current.Resources["HyperlinkButtonStyle2"] as Style;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
