using Microsoft.UI.Xaml;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Converts a boolean to either one style or another
    /// </summary>
    public class BoolToStyleConverter : GenericBooleanToValueConverter<Style>
    {
    }
}
