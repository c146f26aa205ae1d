/*
 * Picks the text foreground for an address: ColorUtils.AppColorD for an inactive MAddress while
 * the configuration hides inactive addresses, otherwise ColorUtils.AppColorF.
 */
using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;
using SeltaVo.View.Address;
using SeltaVo.View.Utility;

namespace SeltaVo.View.Converter
{
    public sealed class InactiveAddressTextBlockForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // It uses the same condition as InactiveAddressHyperlinkStyleConverter, so text color
            // and link style agree for any one address.
            if ((value is MAddress) && AddressRelatedList.IsConfigToHideInactiveAddresses() && AddressRelatedList.IsInactiveAddress(value as MAddress))
            {
                return ColorUtils.AppColorD;
            }

            return ColorUtils.AppColorF;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return true;
        }
    }
}
