/*
 * Picks the small sample-status icon URI for an address from its sample_status__v field. "Valid"
 * maps to the yes icon, "Pending" to the pending icon, and every other value, null, or non-address
 * input keeps the default "no" icon. The result is a Uri, not an image, so the binding target must
 * accept a URI source.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;

namespace SeltaVo.View.Converter
{
    public class ToAddressStatus : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            Uri defaultUri = new Uri(@"ms-appx:///CRMDesktopResources/Assets/crm-win-icon-samplestatus-no-small.svg");
            if (value == null)
            {
                return defaultUri;
            }
            
            MAddress address = value as MAddress;
            if (address == null)
            {
                return defaultUri;
            }

            // The match is exact and case-sensitive, so "valid" or "Valid " fall through to the
            // default icon.
            switch (address.sample_status__v)
            {
                case "Valid":
                    {
                         defaultUri = new Uri(@"ms-appx:///CRMDesktopResources/Assets/crm-win-icon-samplestatus-yes-small.svg");
                        break;
                    }
                case "Pending":
                    {
                        defaultUri = new Uri(@"ms-appx:///CRMDesktopResources/Assets/crm-win-icon-samplestatus-pending-small.svg");
                        break;
                    }
            }

            return defaultUri;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Writing back returns the value unchanged.
            return value;
        }
    }
}
