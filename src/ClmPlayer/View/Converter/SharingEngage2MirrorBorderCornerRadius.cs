using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using ClmPlayer.View.Controls;

namespace ClmPlayer.View.Converter
{
    /// <summary>
    /// Converts the border CornerRadius of the mirror window in the MirrorView window when SharingStatus property changes on the master device
    /// </summary>
    public class SharingEngage2MirrorBorderCornerRadius : IValueConverter
    {
        /// <summary>
        /// BorderCornerRadius of the mirror window in the MirrorView window based on the SharingControl.SharingStatus
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>the CornerRadius</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            // The default is 4, so a value that is not a status also gets rounded corners. Only
            // NotSharing gives 0.
            double value4BorderCornerRadius = 4;
            if (value is SharingInEngageStatus)
            {
                SharingInEngageStatus sharingInEngageStatus = (SharingInEngageStatus)value;
                if (sharingInEngageStatus == SharingInEngageStatus.NotSharing)
                {
                    value4BorderCornerRadius = 0;
                }
            }
            return new CornerRadius(value4BorderCornerRadius);
        }

        /// <summary>
        /// Converter.ConvertBack
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>An empty CornerRadius</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return new CornerRadius(0);
        }
    }
}
