namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Converts a boolean to either one double value or another
    /// </summary>
    public class BooleanToDoubleConverter : GenericBooleanToValueConverter<double>
    {
    }
}
