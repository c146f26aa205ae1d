using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Converter to convert from positive number to Visibility.Visible
    /// </summary>
    public class CountToVisibility : IValueConverter
    {
        /// <summary>
        /// When set, the converter shows the element only for zero and ignores the converter
        /// parameter.
        /// </summary>
        private bool _displayWhenZero = false;

        public CountToVisibility() { }

        /// <param name="displayWhenZero">Set this to true if you want to display the item when its value is zero. This will override the converter parameter.</param>
        public CountToVisibility(bool displayWhenZero)
        {
            _displayWhenZero = displayWhenZero;
        }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            int? count = (value as int?);

            if (count.HasValue)
            {
                // A true parameter flips the rule: zero shows the element and any other count
                // collapses it.
                if ((parameter is bool && (bool)parameter) || _displayWhenZero)
                {
                    if (count.Value == 0)
                        return Visibility.Visible;
                }
                else
                {
                    // By default only a positive count shows the element; zero and negative counts
                    // collapse it.
                    if (count.Value > 0)
                        return Visibility.Visible;
                }

            }
            // Non-int values, including null, always collapse the element.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language) { return value; }

        public static Visibility Convert(int count)
        {
            // Zero and negative counts are hidden, matching the default binding behaviour.
            if (count <= 0) return Visibility.Collapsed;

            return Visibility.Visible;
        }
    }
}
