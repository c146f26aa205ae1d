/*
 * Picks the yellow, red or green update-arrow SVG from application resources by TimeSinceUpdate:
 * Warning, Critical, and Fine or anything else.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using Tortenex.CrmDesktop.ViewModels.Features;

namespace Tortenex.CrmDesktop.Views.Converters
{
    public class UpdateTimeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is TimeSinceUpdate timeSinceUpdate)
            {
                switch (timeSinceUpdate)
                {
                    case TimeSinceUpdate.Warning:
                        return Application.Current.Resources["YellowUpdateArrowImgSrc"] as SvgImageSource;
                    case TimeSinceUpdate.Critical:
                        return Application.Current.Resources["RedUpdateArrowImgSrc"] as SvgImageSource;
                    case TimeSinceUpdate.Fine:
                    // An unlisted enum value falls through to the green arrow like Fine.
                    default:
                        return Application.Current.Resources["GreenUpdateArrowImgSrc"] as SvgImageSource;
                }
            }
            // Input that is not a TimeSinceUpdate, null included, shows the green arrow; the as
            // cast yields null if the resource is not an SvgImageSource.
            return Application.Current.Resources["GreenUpdateArrowImgSrc"] as SvgImageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Converting back throws NotImplementedException.
            throw new NotImplementedException();
        }
    }
}
