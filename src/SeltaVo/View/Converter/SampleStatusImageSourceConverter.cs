/*
 * Maps a sample status string to an ms-appx URI for the matching status icon.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public class SampleStatusImageSourceConverter:IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            if(obj != null)
            {
                // Matching is exact and case-sensitive: only the strings "Valid" and "Pending"
                // select their own icons, so "valid" or a non-string value does not.
                if("Valid".Equals(obj))
                {
                    return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-samplestatus-yes-small.svg");
                }else if("Pending".Equals(obj))
                {
                    return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-samplestatus-pending-small.svg");
                }
            }
            // Null and every unmatched value fall back to the "no" icon.
            return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-samplestatus-no-small.svg");
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
