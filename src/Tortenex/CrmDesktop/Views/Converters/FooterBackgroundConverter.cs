/*
 * Chooses the footer background brush from application resources according to a Boolean flag.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace Tortenex.CrmDesktop.Views.Converters
{
    public class FooterBackgroundConverter : IValueConverter
    {
        public object Convert(object isPresentModeFindPresentationOpen, Type targetType, object parameter, string language)
        {
            if (isPresentModeFindPresentationOpen is bool presentModeFindPresentationOpen && presentModeFindPresentationOpen)
            {
                // True selects the solid base fill brush; the as cast yields null if that resource
                // is not a SolidColorBrush.
                return Application.Current.Resources["SolidBackgroundFillColorBaseBrush"] as SolidColorBrush;
            }
            else
            {
                // False, null or any non-Boolean value selects the default layer fill brush.
                return Application.Current.Resources["LayerFillColorDefaultBrush"] as SolidColorBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Passes the target value back unchanged.
            return value;
        }
    }
}
