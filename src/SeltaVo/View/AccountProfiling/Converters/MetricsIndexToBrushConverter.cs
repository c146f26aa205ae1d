using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

#pragma warning disable 1591

namespace SeltaVo.View.AccountProfiling.Converters
{
    /// <summary>
    /// Picks a brush for a rating index spread over a number of bands, spacing the ten rating
    /// brushes evenly for small band counts.
    /// </summary>
    public class MetricsIndexToBrushConverter : IValueConverter
    {
        // The order of the brushes is important and must match something that looks good and is readable in all theme styles.
        private static readonly string[][] _brushes =
        [
            [],
            [ "CheckBoxActiveBorderBrush" ],
            [ "CheckBoxActiveBorderBrush", "RatingsBrush10" ],
            [ "CheckBoxActiveBorderBrush", "RatingsBrush1", "RatingsBrush10" ],
            [ "CheckBoxActiveBorderBrush", "RatingsBrush1", "RatingsBrush5", "RatingsBrush10" ],
            [ "CheckBoxActiveBorderBrush", "RatingsBrush1", "RatingsBrush3", "RatingsBrush5", "RatingsBrush10" ],
            [ "CheckBoxActiveBorderBrush", "RatingsBrush1", "RatingsBrush3", "RatingsBrush5", "RatingsBrush8", "RatingsBrush10" ],
            [ "CheckBoxActiveBorderBrush", "RatingsBrush1", "RatingsBrush2", "RatingsBrush3", "RatingsBrush5", "RatingsBrush8", "RatingsBrush10" ],
            [ "CheckBoxActiveBorderBrush", "RatingsBrush1", "RatingsBrush2", "RatingsBrush3", "RatingsBrush5", "RatingsBrush7", "RatingsBrush8", "RatingsBrush10" ],
            [ "CheckBoxActiveBorderBrush", "RatingsBrush1", "RatingsBrush2", "RatingsBrush3", "RatingsBrush4", "RatingsBrush5", "RatingsBrush7", "RatingsBrush8", "RatingsBrush10" ],
            [ "CheckBoxActiveBorderBrush", "RatingsBrush1", "RatingsBrush2", "RatingsBrush3", "RatingsBrush4", "RatingsBrush5", "RatingsBrush6", "RatingsBrush7", "RatingsBrush8", "RatingsBrush10" ],
            [ "CheckBoxActiveBorderBrush", "RatingsBrush1", "RatingsBrush2", "RatingsBrush3", "RatingsBrush4", "RatingsBrush5", "RatingsBrush6", "RatingsBrush7", "RatingsBrush8", "RatingsBrush9", "RatingsBrush10" ],
        ];

        private const string DefaultBrush = "CheckBoxActiveBorderBrush";

        // The value passed to Convert can either be the rating index, with the number of bands as the parameter, or a tuple of the rating index and the number of bands used for the ratings.
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            int index;
            int bands;

            if (value is System.Runtime.CompilerServices.ITuple tuple && tuple.Length == 2 && tuple[0] is int index0 && tuple[1] is int bands0)
            {
                index = index0;
                bands = bands0;
            }
            else if (value is int index2 && parameter is string parameterString && int.TryParse(parameterString, out int bands2))
            {
                index = index2;
                bands = bands2;
            }
            else
            {
                return Application.Current.Resources[DefaultBrush];
            }

            // Index 0 and fewer than two bands have no rating colour and fall back to the default
            // brush.
            if (index < 1 || bands < 2)
            {
                return Application.Current.Resources[DefaultBrush];
            }

            // A rating can never be shown in more than the number of bands.
            bands = System.Math.Min(bands, (_brushes.Length - 1));

            // A rating can never exceed the number of bands minus one
            index = System.Math.Min(index, bands - 1);

            // Row N holds N names, so index 1 to bands-1 picks a rating brush and index 0 would be
            // the default.
            string resourceKey = _brushes[bands][index];

            // Return the default brush if the resource doesn't exist or it is not a SolidColorBrush.
            if (Application.Current.Resources[resourceKey] is SolidColorBrush brush)
            {
                return brush;
            }

            return Application.Current.Resources[DefaultBrush];
        }

        // ConvertBack is not supported for a OneWay binding.
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            throw new System.NotSupportedException();
        }
    }
}
