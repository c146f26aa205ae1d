/*
 * Treats null, an empty string or a whitespace-only string as empty.
 */
using System.Runtime.CompilerServices;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    internal static class NullOrEmptyStringGuard
    {
        internal static bool IsNullOrEmpty(object value)
        {
            // Non-string objects are empty only when null.
            if (value is not string stringValue)
            {
                return value == null;
            }

            return string.IsNullOrWhiteSpace(stringValue);
        }
    }
}
