namespace SeltaVo.View.Converter
{
    /// <summary>
    /// True when the value (an element's Tag) is set, as ObjectToBoolean.
    /// </summary>
    public class TagIsNotNull : ObjectToBoolean
    {
    }
}
