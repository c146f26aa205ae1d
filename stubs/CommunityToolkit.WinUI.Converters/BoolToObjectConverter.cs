// Stand-in for CommunityToolkit.WinUI.Converters (package CommunityToolkit.WinUI.Converters, not served):
// BoolToObjectConverter (true gives TrueValue, false gives FalseValue; a ConverterParameter of "true" inverts it)
// and BoolToVisibilityConverter (Visible / Collapsed), which the project's XAML type map creates.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace CommunityToolkit.WinUI.Converters
{
    public partial class BoolToObjectConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty TrueValueProperty =
            DependencyProperty.Register(nameof(TrueValue), typeof(object), typeof(BoolToObjectConverter), new PropertyMetadata(null));

        public static readonly DependencyProperty FalseValueProperty =
            DependencyProperty.Register(nameof(FalseValue), typeof(object), typeof(BoolToObjectConverter), new PropertyMetadata(null));

        public object TrueValue
        {
            get => GetValue(TrueValueProperty);
            set => SetValue(TrueValueProperty, value);
        }

        public object FalseValue
        {
            get => GetValue(FalseValueProperty);
            set => SetValue(FalseValueProperty, value);
        }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            bool boolValue = value is bool b && b;
            if (IsInverted(parameter))
            {
                boolValue = !boolValue;
            }

            return ConvertTo(boolValue ? TrueValue : FalseValue, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            bool result = Equals(value, ConvertTo(TrueValue, value?.GetType() ?? typeof(object)));
            if (IsInverted(parameter))
            {
                result = !result;
            }

            return result;
        }

        private static bool IsInverted(object parameter) => parameter is bool p ? p : bool.TryParse(parameter as string, out bool parsed) && parsed;

        /// <summary>Values set in XAML arrive as strings; turn them into the target type (e.g. "Collapsed" into Visibility) where they can be.</summary>
        private static object ConvertTo(object value, Type targetType)
        {
            if (value is null || targetType is null || targetType == typeof(object) || targetType.IsInstanceOfType(value))
            {
                return value;
            }

            if (value is string s)
            {
                if (targetType.IsEnum)
                {
                    return Enum.Parse(targetType, s, true);
                }

                return Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(targetType, s);
            }

            return value;
        }
    }

    public partial class BoolToVisibilityConverter : BoolToObjectConverter
    {
        public BoolToVisibilityConverter()
        {
            TrueValue = Visibility.Visible;
            FalseValue = Visibility.Collapsed;
        }
    }
}
