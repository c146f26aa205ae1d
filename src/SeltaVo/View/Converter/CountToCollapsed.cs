using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Converter to convert from positive number to Visibility.Collapsed
    /// </summary>
    public class CountToCollapsed : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            int? count = (value as int?);

            // Only a positive count hides the element; null, zero, negative or non-int values
            // leave it visible.
            if (count.HasValue && count.Value > 0)
                return Visibility.Collapsed;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language) { return value; }
    }

    /// <summary>
    /// Converter to convert from positive number to Visibility.Visible based on a threshold of the total count greater than 1. 
    /// Returning Visibility.Collapsed otherwise. 
    /// </summary>
    public class CountGreaterThanOneToVisibility : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            int? count = (value as int?);

            // One item or fewer collapses, e.g. 2 shows and 1 hides.
            if (count.HasValue && count.Value > 1)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, string language) { return value; }
    }


    /// <summary>
    /// Converter to convert from integer to Visibility.Visible based which triggers
    /// the visibility to be visible based on the threshold being less then the passed in
    /// value as the ConverterParameter. Otherwise, Collapsed will be returned.
    /// </summary>
    public class CountLessThanVisibility : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            int? count = (value as int?);
            int threshold = 0;
            // The threshold is used only when the parameter is a boxed int; a string from markup
            // leaves it at zero.
            if (parameter != null && parameter is int)
                threshold = (int)parameter;

            // The comparison is strict, so with a threshold of 3 a count of 2 shows and 3 hides;
            // with the default of zero only negative counts show.
            if (count.HasValue && count.Value < threshold)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, string language) { return value; }
    }

    /// <summary>
    /// Converter to convert from positive number to Visibility.Visible based on a threshold.
    /// Returning Visibility.Collapsed otherwise.
    /// </summary>
    public class CountGreaterThanVisibility : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            int? count = (value as int?);
            int threshold = 0;
            // Only a boxed int sets the threshold; otherwise it stays zero and any positive count
            // shows.
            if(parameter != null && parameter is int)
                threshold = (int)parameter;

            if (count.HasValue)
            {
                return Convert(count.Value, threshold);
            }

            return Visibility.Collapsed;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, string language) { return value; }

        public static Visibility Convert(int count, int threshold)
        {
            // The comparison is strict, so a count equal to the threshold is hidden, e.g.
            // threshold 2 hides 2 and shows 3.
            if (count <= threshold) return Visibility.Collapsed;

            return Visibility.Visible;
        }
    }

    /// <summary>
    /// Converter to convert from positive number to Visibility.Collapsed based on a threshold.
    /// Returning  Visibility.Visible otherwise.
    /// </summary>
    public class CountGreaterThanCollapsed : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            int? count = (value as int?);
            int threshold = 0;
            // Only a boxed int parameter sets the threshold; without it any positive count
            // collapses.
            if (parameter != null && parameter is int)
                threshold = (int)parameter;

            // Counts above the threshold hide the element; equal, lower, null or non-int values
            // leave it visible.
            if (count.HasValue && count.Value > threshold)
                return Visibility.Collapsed;

            return Visibility.Visible;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, string language) { return value; }
    }

    /// <summary>
    /// Converter to convert from 1 to Visibility.Visible
    /// </summary>
    public class CountOneToVisibility : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            int? count = (value as int?);

            // Exactly one shows the element; zero, two or more and non-int values collapse it.
            if (count.HasValue && count.Value == 1) 
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language) { return value; }
    }


}
