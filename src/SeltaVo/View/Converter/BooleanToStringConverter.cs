namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Converts a boolean to either one string or another,
    /// set the strings desired in the TrueValue and FalseValue properties
    /// </summary>
    public class BooleanToStringConverter : GenericBooleanToValueConverter<string>
    {
    }
}
