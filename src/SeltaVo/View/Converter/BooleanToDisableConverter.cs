namespace SeltaVo.View.Converter
{
    /// <summary>
    /// IsEnabled from a flag that disables the control (e.g. the call address picker locks once an attendee
    /// has signed), as BooleanNegationConverter: true gives false, anything but true gives true.
    /// </summary>
    public class BooleanToDisableConverter : BooleanNegationConverter
    {
    }
}
