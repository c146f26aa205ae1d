namespace SeltaVo.View.Converter
{
    /// <summary>
    /// False for null, true for any value, as ObjectToBoolean.
    /// </summary>
    public class NullToFalseBooleanConverter : ObjectToBoolean
    {
    }
}
