using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using ClmPlayer.View.Controls;

namespace ClmPlayer.View.Converter
{
    /// <summary>
    /// Converter for the color of the Sharing grid
    /// </summary>
    public class SharingEngage2MirrorBorderColor : IValueConverter
    {
        /// <summary>
        /// Color of the Sharing Grid on SharingControlVisible
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>the SolidColorBrush</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            // Only Sharing and SharingPaused get a visible color. NotSharing, other statuses and
            // non-status values stay transparent.
            Color value4BorderColor = Microsoft.UI.Colors.Transparent;
            if (value is SharingInEngageStatus)
            {
                SharingInEngageStatus sharingInEngageStatus = (SharingInEngageStatus)value;
                if (sharingInEngageStatus == SharingInEngageStatus.Sharing)
                {
                    value4BorderColor = (Color)XamlBindingHelper.ConvertValue(typeof(Color), "#4cd964");
                }
                else if (sharingInEngageStatus == SharingInEngageStatus.SharingPaused)
                {
                    value4BorderColor = Color.FromArgb(255, 255, 200, 15); 
                }
            }
            return new SolidColorBrush(value4BorderColor);
        }

        /// <summary>
        /// Converter.ConvertBack
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>A transparent brush</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        }
    }
}
