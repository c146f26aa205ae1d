using Microsoft.UI.Xaml;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Converts a boolean to either one Thickness value or another
    /// </summary>
    public class BoolToThicknessConverter : GenericBooleanToValueConverter<Thickness>
    {
    }
}
