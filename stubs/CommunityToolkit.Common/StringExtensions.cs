// Stand-in for CommunityToolkit.Common (package CommunityToolkit.Common, not served): the string helper a
// first-commit file calls (VMClmPlayer.2.cs: the training watermark text cut to its maximum length).
namespace CommunityToolkit.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// The string cut to at most length characters; null stays null, and a shorter string is returned as is.
        /// </summary>
        public static string Truncate(this string value, int length)
        {
            return Truncate(value, length, false);
        }

        /// <summary>
        /// As <see cref="Truncate(string, int)"/>; with ellipsis, a cut string ends in "…" within the length.
        /// </summary>
        public static string Truncate(this string value, int length, bool ellipsis)
        {
            if (value == null || length < 0 || value.Length <= length)
            {
                return value;
            }
            if (ellipsis && length > 0)
            {
                return value.Substring(0, length - 1) + "\u2026";
            }
            return value.Substring(0, length);
        }
    }
}
