namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Collapsed for any value, visible for null: InvertedNullToVisibilityConverter under the name the type map creates.
    /// </summary>
    public class ObjectToCollapsed : InvertedNullToVisibilityConverter
    {
    }
}
