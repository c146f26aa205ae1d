/*
 * Default is 0 and the default value; Percent is 2.
 */
namespace SeltaVo.View.Controls
{
    public enum NumericControlTextFormatting
    {
        Default,
        Currency,
        Percent
    }
}
