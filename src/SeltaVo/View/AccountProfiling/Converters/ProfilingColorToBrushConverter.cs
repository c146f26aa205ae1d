/*
 * Turns a color-name string from a binding into one of eight brushes that are supplied through
 * settable properties, so the actual colors come from whoever configures the converter.
 */
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

#pragma warning disable 1591

namespace SeltaVo.View.AccountProfiling.Converters
{
    public class ProfilingColorToBrushConverter : IValueConverter
    {
        public Brush ProfilingGrayBrush { get; set; }
        public Brush ProfilingBlueBrush { get; set; }
        public Brush ProfilingOrangeBrush { get; set; }
        public Brush ProfilingGreenBrush { get; set; }
        public Brush ProfilingPurpleBrush { get; set; }
        public Brush ProfilingPinkBrush { get; set; }
        public Brush ProfilingRedBrush { get; set; }
        public Brush ProfilingYellowBrush { get; set; }

        private Brush ColorResourceLookup(string name) => name switch
        {
            "gray__v" => ProfilingGrayBrush,
            "blue__v" => ProfilingBlueBrush,
            "orange__v" => ProfilingOrangeBrush,
            "green__v" => ProfilingGreenBrush,
            "purple__v" => ProfilingPurpleBrush,
            "pink__v" => ProfilingPinkBrush,
            "red__v" => ProfilingRedBrush,
            "yellow__v" => ProfilingYellowBrush,
            _ => ProfilingGrayBrush
        };

        /// <summary>
        /// A value that is not a string becomes null, which, like any unknown name, falls to the
        /// discard arm of ColorResourceLookup and yields the gray brush; for example "teal__v" or
        /// an int both give ProfilingGrayBrush.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            return ColorResourceLookup(value as string);
        }

        // ConvertBack is not supported for a OneWay binding.
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            throw new System.NotSupportedException();
        }
    }
}
