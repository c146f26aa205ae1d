/*
 * Reports true for null or for a zero int, long, double or decimal.
 */
namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    internal static class NumericZeroGuard
    {
        internal static bool IsZero(object value)
        {
            // Any other type, such as a float or a short, counts as nonzero even when its value is
            // 0.
            return value switch
            {
                null => true,
                int intValue => intValue == 0,
                long longValue => longValue == 0,
                double doubleValue => doubleValue == 0d,
                decimal decimalValue => decimalValue == 0m,
                _ => false,
            };
        }
    }
}
