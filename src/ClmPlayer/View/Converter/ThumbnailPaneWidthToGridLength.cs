using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using ClmPlayer.ViewModel;

namespace ClmPlayer.View.Converter
{
    /// <summary>
    /// Converter for Thumbnail pane width to grid length
    /// </summary>
    public class ThumbnailPaneWidthToGridLength : IValueConverter
    {
        /// <summary>
        /// Convert Thumbnail pane width to grid length
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>Gridlength</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            if (value is double)
            {
                double d = (double)value;
                // At or above SlideSorterMaxWidth the column becomes 1* and fills the remaining
                // space. Below it the width is fixed in pixels, so 200 gives 200 px.
                if (d >= VMClmPlayer.SlideSorterMaxWidth)
                {
                    return new GridLength(1, GridUnitType.Star);
                }
                return new GridLength(d, GridUnitType.Pixel);
            }
            return new GridLength(0, GridUnitType.Pixel);
        }

        /// <summary>
        /// Converter.ConvertBack
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>The value of the grid length</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            if (value is GridLength)
            {
                // A star length comes back as its star factor, so 1* returns 1.
                return ((GridLength)value).Value;
            }
            return 0;
        }
    }

    /// <summary>
    /// Converter for Slide Sorter Column Span
    /// </summary>
    public class IsPreviewPaneVisibleToGridLength : IValueConverter
    {
        /// <summary>
        /// Convert IsPreviewPaneVisible property to Grid Length
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>Gridlength</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            bool visibility = false;
            int oneOrZero = 0;
            int span = 0;

            if (value is bool)
            {
                visibility = (bool)value;
                oneOrZero = 1;
            }
            else
            {
                oneOrZero = 0;
            }

            // The span is 1 only when the value is a bool that is true. The result is either 1* or
            // 0*, and 0* hides the column.
            span = (oneOrZero & (visibility ? 1 : 0)) == 0 ? 0 : 1;
            return new GridLength(span, GridUnitType.Star);
        }

        /// <summary>
        /// Converter.ConvertBack
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>Whether the grid length is star-sized</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            if (value is GridLength)
            {
                // This reports only whether the length is star-sized, not whether it is nonzero.
                return ((GridLength)value).IsStar;
            }
            return true;
        }
    }
}
