/*
 * Maps a boolean sample distribution flag to an ms-appx URI for a status icon in the app package,
 * returning the Uri itself rather than a loaded image.
 */
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    public class SampleDistribStatusImageSourceConverter :IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            if (obj != null &&  obj is bool)
            {
                if((bool)obj)
                {
                    return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-samplestatus-yes-small.svg");
                }
                return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-samplestatus-no-small.svg");
            }
            // Null and non-bool values get the same "no" icon as false, so a missing flag never
            // shows the "yes" icon.
            return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-samplestatus-no-small.svg");
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
