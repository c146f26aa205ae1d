using ClmPlayer.View.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace ClmPlayer.View.Converter
{
    /// <summary>
    /// Converts the border thickness of the mirror window in the MirrorView window when SharingStatus property changes on the master device
    /// </summary>
    public class SharingEngage2MirrorBorderThickness : IValueConverter
    {
        /// <summary>
        /// Thickness of the grid based on the SharingControl.SharingStatus
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>the Thickness</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            double value4Thickness = 0;
            if (value is SharingInEngageStatus)
            {
                SharingInEngageStatus sharingInEngageStatus = (SharingInEngageStatus)value;
                // Every status other than NotSharing, paused included, gives a 4 border. A value
                // that is not a status gives 0.
                if (sharingInEngageStatus != SharingInEngageStatus.NotSharing)
                {
                    value4Thickness = 4;
                }
            }
            return new Thickness(value4Thickness);
        }

        /// <summary>
        /// Converter.ConvertBack
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>An empty Thickness</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return new Thickness(0);
        }
    }
}
