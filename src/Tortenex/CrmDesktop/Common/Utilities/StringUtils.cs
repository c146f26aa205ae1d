using System.Text;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;

namespace Tortenex.CrmDesktop.Common.Utilities
{
    /// <summary>
    /// A Class that houses some universal string utilities.
    /// </summary>
    public class StringUtils
    {

        #region "Methods"

        /// <summary>
        /// Replace single quotes with delimited single quotes for database queries.
        /// </summary>
        /// <param name="value">String to escape</param>
        public static string Escape(string value)
        {
            // Doubles quotes only, e.g. O'Neil becomes O''Neil; null yields an empty string.
            return value==null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Trim each value in a List and separate it with commas.
        /// </summary>
        /// <param name="list">List to format</param>
        public static string ToCommaSeperatedNoQuote(IEnumerable<string> list)
        {
            // Null, empty and whitespace-only entries are skipped, and the others are trimmed. For
            // example, [" a ", "", "b"] becomes "a,b".
            if (list == null) return "";
            var commaList = new StringBuilder();
            var delimit = false;
            foreach (var val in list)
            {
                if (string.IsNullOrEmpty(val)) continue;
                var temp = val.Trim();
                if (string.IsNullOrEmpty(temp)) continue;
                if (delimit)
                    commaList.Append(",");
                else
                    delimit = true;
                commaList.Append(temp);
            }
            return (commaList.Length == 0) ? "" : commaList.ToString();
        }

        /// <summary>
        /// Wrap each value in a List with single quotes and separate it with commas.
        /// </summary>
        /// <param name="ids">List to format</param>
        public static string? ToCommaSeperated(IEnumerable<string>? ids, bool includeEmptyString)
        {
            // Produces an SQL IN list, e.g. ["a","b"] becomes ('a','b'). A null list, or one where
            // every entry is skipped, yields null rather than "()". When includeEmptyString is
            // true a null entry becomes ''.
            if (ids == null) return null;
            var commaList = new StringBuilder();
            var first = true;
            foreach (var val in ids)
            {
                if (!includeEmptyString && string.IsNullOrEmpty(val)) continue;
                if (first)
                {
                    first = false;
                    commaList.Append("('");
                }
                else
                    commaList.Append(",'");
                commaList.Append(Escape(val));
                commaList.Append("'");
            }
            // If not empty and all_ids != null, delimits
            if (!first)
            {
                commaList.Append(")");
            }
            return (commaList.Length == 0) ? null : commaList.ToString();
        }

        public static string? ToCommaSeperated(IEnumerable<string>? ids)
        {
            return ToCommaSeperated(ids, false);
        }

        public static bool IsValidEmail(string email)
        {
            // The regex is rebuilt on each call; a null email throws ArgumentNullException.
            var regEx = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.IgnoreCase);
            return regEx.IsMatch(email);
        }
        
        public static string GetContentName(string id, string extension)
        {
            var contentName = new StringBuilder();
            contentName.Append("content_").Append(id).Append(extension);
            return contentName.ToString();
        }

        /// <summary>
        /// Round-trips through UTF-8, so unpaired surrogates become U+FFFD and other text comes
        /// back unchanged.
        /// </summary>
        public static string UTF8EncodeString(string str)
        {
            var utf8Str = Encoding.UTF8.GetBytes(str);
            return Encoding.UTF8.GetString(utf8Str, 0, utf8Str.Length);
        }
        /// <summary>
        ///     Removes common HTML text-formatting tags (<b>, <i>, <u>, etc.) while
        ///     preserving all other markup exactly as it exists in the string.
        ///
        ///     This method performs a straightforward replacement of both lowercase and
        ///     uppercase versions of the specified tags. It does not use an HTML parser
        ///     or regular expressions; instead, it does simple literal substring removal.
        /// </summary>
        /// <param name = "text">
        ///     The HTML fragment to process.
        /// </param>
        /// <returns>
        ///     The input text with '<b>', '<em>', '<i>', '<small>', '<strong>', '<sub>',
        ///     '<sup>', '<ins>', '<del>', '<mark>', '<u>', and '<strike>' formatting tags removed.
        /// </returns>
        public static string RemoveHtmlTextFormattingTags(string text)
        {
            var htmlTags = new List<string> { "b", "em", "i", "small", "strong", "sub", "sup", "ins", "del", "mark", "u", "strike" };
            foreach (var tag in htmlTags)
            {
                // Matches only bare lowercase or all-uppercase tags, so <B class=x> or <Strong>
                // survive. A null text throws.
                text = text.Replace("<" + tag + ">", "").Replace("</" + tag + ">", "");
                text = text.Replace("<" + tag.ToUpper() + ">", "").Replace("</" + tag.ToUpper() + ">", "");
            }
            
            return text;
        }

        /// <summary>
        /// Strips HTML formatting and returns the underlying text content.
        /// Uses HtmlAgilityPack to parse the document and preserves readable structure.
        /// </summary>
        /// <param name="input">HTML input string.</param>
        /// <returns>Plain text extracted from HTML, or an empty string when input is empty.</returns>
        public static string StripHtmlFormatting(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return string.Empty;

            var doc = new HtmlDocument();
            doc.LoadHtml(input);

            var sb = new StringBuilder();
            using (var writer = new StringWriter(sb))
            {
                var context = new RenderContext(writer);
                ExtractTextFromNode(doc.DocumentNode, context);
            }

            return NormalizePlainText(sb.ToString());
        }

        /// <summary>
        /// These tags force line breaks around their content; inline tags flow into the surrounding
        /// text.
        /// </summary>
        private static readonly HashSet<string> BlockElements = new(StringComparer.OrdinalIgnoreCase)
        {
            "p", "div", "li", "ul", "ol", "h1", "h2", "h3", "h4", "h5", "h6", "blockquote", "tr", "section", "article", "header", "footer"
        };

        private sealed class RenderContext
        {
            public RenderContext(TextWriter writer)
            {
                Writer = writer;
            }

            public TextWriter Writer { get; }
            /// <summary>
            /// Starts at 2 as if a paragraph break was already written, so leading blocks add no
            /// blank lines at the top.
            /// </summary>
            public int NewlineCount { get; set; } = 2;

            // Ensure we've written at least `targetCount` consecutive newlines.
            public void EnsureNewlines(int targetCount)
            {
                // Counts only newlines written since the last text, so nested blocks do not stack
                // breaks. For example, </p><p> emits one newline, not two.
                while (NewlineCount < targetCount)
                {
                    Writer.WriteLine();
                    NewlineCount++;
                }
            }
        }

        private static void ExtractTextFromNode(HtmlNode node, RenderContext context)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Text:
                    var decoded = WebUtility.HtmlDecode(node.InnerText);
                    if (!string.IsNullOrEmpty(decoded))
                    {
                        // Treat non-breaking space (U+00A0) as a regular space and skip whitespace-only nodes.
                        var normalized = decoded.Replace('\u00A0', ' ');
                        // A single space is kept so inline words stay separated; other
                        // whitespace-only nodes, such as line breaks between tags, are dropped.
                        if (string.IsNullOrWhiteSpace(normalized) && normalized != " ")
                        {
                            // skip whitespace-only text so it doesn't create extra blank lines
                            return;
                        }

                        // Writes the decoded text with NBSPs intact; NormalizePlainText converts
                        // them afterwards.
                        context.Writer.Write(decoded);
                        context.NewlineCount = 0;
                    }
                    break;

                case HtmlNodeType.Element:
                    var name = node.Name.ToLowerInvariant();

                    if (name == "br")
                    {
                        context.EnsureNewlines(1);
                        break;
                    }

                    bool isBlock = BlockElements.Contains(name);

                    // An empty block such as <p></p> or <p><br></p> becomes a blank line, i.e. two
                    // newlines, without descending into its children.
                    if (isBlock && IsEmptyBlockElement(node))
                    {
                        context.EnsureNewlines(2);
                        break;
                    }

                    if (isBlock)
                    {
                        context.EnsureNewlines(1);
                    }

                    if (node.HasChildNodes && name != "style" && name != "script")
                    {
                        foreach (var child in node.ChildNodes)
                        {
                            ExtractTextFromNode(child, context);
                        }
                    }

                    if (isBlock)
                    {
                        context.EnsureNewlines(1);
                    }
                    break;

                case HtmlNodeType.Document:
                    if (node.HasChildNodes)
                    {
                        foreach (var child in node.ChildNodes)
                        {
                            ExtractTextFromNode(child, context);
                        }
                    }

                    break;
            }
        }

        private static bool IsEmptyBlockElement(HtmlNode node)
        {
            var inner = WebUtility.HtmlDecode(node.InnerText ?? "").Replace('\u00A0', ' ').Trim();
            if (string.IsNullOrEmpty(inner)) return true;

            // Catches a lone <br> child, which the empty-text check above has already covered.
            if (node.ChildNodes.Count == 1 && node.FirstChild.Name.ToLowerInvariant() == "br") return true;

            return false;
        }

        private static string NormalizePlainText(string rawText)
        {
            if (string.IsNullOrWhiteSpace(rawText)) return string.Empty;

            // Collapses runs of spaces and tabs and trims each line, then limits blank runs to
            // one. For example, "a\n\n\n\nb" becomes "a\n\nb".
            var normalized = rawText.Replace('\u00A0', ' ')
                .Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)
                .Select(line => System.Text.RegularExpressions.Regex.Replace(line, "[ \\t]+", " ").Trim())
                .ToList();

            var joined = string.Join("\n", normalized);
            joined = System.Text.RegularExpressions.Regex.Replace(joined, "\\n{3,}", "\n\n");

            return joined.Trim();
        }

        public static string? ToSlashSeperated(IEnumerable<string>? ids)
        {
            if (ids == null) return null;
            var slashList = new StringBuilder();
            var first = true;
            foreach (var val in ids)
            {
                // Values are escaped for single quotes like Escape, though they are not quoted;
                // all-empty input yields null.
                if (string.IsNullOrEmpty(val)) continue;
                if (first)
                {
                    first = false;
                }
                else
                    slashList.Append("/");
                slashList.Append(Escape(val));
            }
            return (slashList.Length == 0) ? null : slashList.ToString();
        }

        /// <summary>
        /// Convert given <paramref name="plainText"/> into UTF8 encoding bytes and then encode them with the Base64 algorithm.
        /// </summary>
        /// <param name="plainText">Text in any kind of encoding.</param>
        /// <returns>Text encoded with base 64.</returns>
        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// Compare both strings.
        /// </summary>
        /// <param name="a">First string.</param>
        /// <param name="b">Second string.</param>
        /// <returns> Return True if both strings are equal, otherwise return false.</returns>
        public static bool IsStringsEqualCaseInsensitive(string a, string b)
        {
            // Uses current-culture comparison, so results can differ between user locales; two
            // nulls compare equal.
            return string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Lexically compare 2 strings
        /// </summary>
        /// <param name="a">The first string.</param>
        /// <param name="b">The second string.</param>
        /// <returns>True if string <paramref name="a"/> is lexically less than <paramref name="b"/></returns>
        public static bool LessThan(string a, string b)
        {
            // Culture-sensitive CompareTo; a null a throws, while a null b is treated as the
            // smallest value.
            return a.CompareTo(b) < 0;
        }

        /// <summary>
        /// Lexically compare 2 strings
        /// </summary>
        /// <param name="a">The first string.</param>
        /// <param name="b">The second string.</param>
        /// <returns>True if string <paramref name="a"/>  is lexically less than or equal to string <paramref name="b"/> </returns>
        public static bool LessThanOrEqual(string a, string b)
        {
            return a.CompareTo(b) <= 0;
        }

        /// <summary>
        /// Lexically compare 2 strings
        /// </summary>
        /// <param name="a">The first string.</param>
        /// <param name="b">The second string.</param>
        /// <returns>True if string <paramref name="a"/>  is lexically greater than string <paramref name="b"/> </returns>
        public static bool GreaterThan(string a, string b)
        {
            return a.CompareTo(b) > 0;
        }

        /// <summary>
        /// Lexically compare 2 strings
        /// </summary>
        /// <param name="a">The first string.</param>
        /// <param name="b">The second string.</param>
        /// <returns>True if string <paramref name="a"/>  is lexically greater than or equal to string <paramref name="b"/> </returns>
        public static bool GreaterThanOrEqual(string a, string b)
        {
            return a.CompareTo(b) >= 0;
        }

        public static string GetContentDocumentName(string id,string versionId, string extension)
        {
            var contentName = new StringBuilder();
            contentName.Append("content_").Append(id).Append("_").Append(versionId).Append(extension);
            return contentName.ToString();
        }
        
        #endregion

    }
}
