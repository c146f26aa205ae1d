using System.Collections.Generic;

namespace Tortenex.CrmDesktop.Common.Utilities
{
    /// <summary>
    /// The list formatting of <see cref="StringUtils"/> called on the list itself, e.g.
    /// ids.ToCommaSeperated() for an SQL IN list ('a','b').
    /// </summary>
    public static class StringUtilsExtensions
    {
        public static string ToCommaSeperated(this IEnumerable<string> ids, bool includeEmptyString = false)
        {
            return StringUtils.ToCommaSeperated(ids, includeEmptyString);
        }

        public static string ToCommaSeperatedNoQuote(this IEnumerable<string> list)
        {
            return StringUtils.ToCommaSeperatedNoQuote(list);
        }
    }
}
