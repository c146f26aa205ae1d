using System;
using System.Text.RegularExpressions;

namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// string extensions
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// extension method returns string.empty for null
    /// </summary>
    /// <param name="input">The string to null check.</param>
    /// <returns>Safe string</returns>
    public static string NullToEmpty(
        this string input) => input ?? string.Empty;

    /// <summary>
    /// runs the action on the string and returns the string, so a setter that stores a value can
    /// chain what follows the change
    /// </summary>
    /// <param name="input">The string passed on.</param>
    /// <param name="action">The action run with it.</param>
    /// <returns>The input string</returns>
    public static string Do(
        this string input,
        Action<string> action)
    {
        action(input);
        return input;
    }

    /// <summary>
    /// Determines whether [contains] [the specified comp].
    /// </summary>
    /// <param name="source">The source.</param>
    /// <param name="value">The value.</param>
    /// <param name="comp">The comp.</param>
    /// <returns>
    ///   <c>true</c> if [contains] [the specified comp]; otherwise, <c>false</c>.
    /// </returns>
    public static bool Contains(
        this string source,
        string value,
        StringComparison comp) => source?.IndexOf(value, comp) >= 0;

    /// <summary>
    /// string extension method String.IsNullOrEmpty() or String.IsNullOrWhitespace()
    /// </summary>
    /// <param name="input">The input string.</param>
    /// <param name="considerWhiteSpaceNothing">Consider whitespace as well.</param>
    /// <returns>true if the string is null; otherwise false.</returns>
    public static bool IsNothing(
        this string input,
        bool considerWhiteSpaceNothing = true) => considerWhiteSpaceNothing switch
        {
            true => string.IsNullOrWhiteSpace(input),
            false => string.IsNullOrEmpty(input),
        };

    /// <summary>
    /// extension method for String.IsNullOrEmpty() or String.IsNullOrWhitespace()
    /// </summary>
    /// <param name="input">The input string.</param>
    /// <param name="considerWhiteSpaceNothing">Consider whitespace as well.</param>
    /// <returns>true if the string is not null; otherwise false.</returns>
    public static bool IsSomething(
        this string input,
        bool considerWhiteSpaceNothing = true) => !input.IsNothing(considerWhiteSpaceNothing);

    /// <summary>
    /// converts whitespace strings to null
    /// </summary>
    /// <param name="input">The string to process.</param>
    /// <returns>null or the string input</returns>
    public static string WhitespaceToNull(
        this string input) => string.IsNullOrWhiteSpace(input)
            ? null
            : input;

    /// <summary>
    /// Tests if the string is the same as another ignoring case.
    /// </summary>
    /// <param name="input">The input string.</param>
    /// <param name="other">The other string to test against.</param>
    /// <returns>true if the strings are equal ignoring case; otherwise false.</returns>
    public static bool IsSameAs(
        this string input,
        string other) => string.Equals(input, other, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Tests if the string contains another string ignoring case.
    /// </summary>
    /// <param name="input">The input string.</param>
    /// <param name="other">The other string to test against.</param>
    /// <returns>true if the input contains the other string ignoring case; otherwise false.</returns>
    public static bool ContainsIgnoreCase(
        this string input,
        string other) => other is not null
            && input?.Contains(other, StringComparison.OrdinalIgnoreCase)
            == true;

    /// <summary>
    /// Tests if the string starts with another string ignoring case.
    /// </summary>
    /// <param name="input">The input string.</param>
    /// <param name="other">The other string to test against.</param>
    /// <returns>true if the input starts with the other string ignoring case; otherwise false.</returns>
    public static bool StartsWithIgnoreCase(
        this string input,
        string other) => other is not null
            && input?.StartsWith(other, StringComparison.OrdinalIgnoreCase)
            == true;

    /// <summary>
    /// Tests if the string ends with another string ignoring case.
    /// </summary>
    /// <param name="input">The input string.</param>
    /// <param name="other">The other string to test against.</param>
    /// <returns>true if the input ends with the other string ignoring case; otherwise false.</returns>
    public static bool EndsWithIgnoreCase(
        this string input,
        string other) => other is not null
            && input?.EndsWith(other, StringComparison.OrdinalIgnoreCase)
            == true;

    /// <summary>
    /// String extension method to split a string with a separator. Note that this method returns false for single values.
    /// </summary>
    /// <param name="input">The input string.</param>
    /// <param name="separator">The string separator.</param>
    /// <param name="result">The result of the split if successful.</param>
    /// <returns>true if the split was successful; otherwise false.</returns>
    public static bool TrySplit(
        this string input,
        string separator,
        out string[] result)
    {
        // A null input, a null-free input, or an input that lacks the separator all return false
        // with an empty array, so a single value is never reported as a one-element split.
        var retVal = false;
        result = [];
        // Contains here is the ordinal string overload; a null separator would throw rather than
        // return false.
        if (input?.Contains(separator) == true)
        {
            // Split keeps empty entries, so "a,,b" gives three parts and a trailing separator
            // gives a final empty string.
            result = input.Split(separator);
            retVal = true;
        }

        return retVal;
    }

    /// <summary>
    /// string extension method to capitalize the first letter.
    /// </summary>
    /// <param name="input">The string.</param>
    /// <returns>A modified string.</returns>
    public static string CapitalizeFirstLetter(
        this string input)
    {
        // Null, empty and whitespace-only input is returned unchanged.
        if (!string.IsNullOrWhiteSpace(input))
        {
            // The match covers every leading non-letter plus the first ASCII letter, and the whole
            // match is upper-cased; for "12abc" the match "12a" becomes "12A". Letters outside a-z
            // and A-Z are skipped, so "éa" becomes "éA".
            input = Regex.Replace(
                input,
                "^[^a-zA-Z]*([a-zA-Z])",
                firstLetter =>
                    firstLetter.Value.ToUpper());
        }

        return input;
    }

    /// <summary>
    /// Adds https:// if it doesn't already have an http prefix
    /// </summary>
    /// <param name="input">The string.</param>
    /// <returns>Modified string.</returns>
    public static string EnsureHttpPrefix(
        this string input)
    {
        // Null and whitespace come back as they were, untrimmed and without a prefix.
        if (string.IsNullOrWhiteSpace(input))
        {
            return input;
        }

        input = input.Trim();

        var regEx = "^(http://|https://)";

        if (!Regex.IsMatch(
                input,
                regEx,
                RegexOptions.IgnoreCase))
        {
            input = $"https://{input}";
        }

        return input;
    }
}
