using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Converts a boolean to either one brush or another,
    /// set the brush desired in the TrueValue and FalseValue properties
    /// </summary>
    public class BooleanToBrushConverter : GenericBooleanToValueConverter<Brush>
    {
    }
}
