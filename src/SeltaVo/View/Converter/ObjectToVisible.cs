namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Visible for any value, collapsed for null: NullToVisibilityConverter under the name the type map creates.
    /// </summary>
    public class ObjectToVisible : NullToVisibilityConverter
    {
    }
}
