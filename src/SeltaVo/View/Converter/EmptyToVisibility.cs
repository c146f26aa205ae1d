namespace SeltaVo.View.Converter
{
    /// <summary>
    /// The name the resource dictionaries use for EmptyToVisibilityConverter.
    /// </summary>
    public class EmptyToVisibility : EmptyToVisibilityConverter
    {
    }
}
