using System;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Turns the value of a HYPERLINK formula field, an encoded link of the form
    /// <c>&lt;a href="url" ...&gt;text&lt;/a&gt;</c>, into a hyperlink control. Any other value gives
    /// null, so the caller can fall back to plain text.
    /// </summary>
    public static class ConvertToHyperlinkCtrl
    {
        private static readonly Regex EncodedLink = new Regex(
            "^\\s*<a\\s[^>]*?href\\s*=\\s*(?:\"(?<url>[^\"]*)\"|'(?<url>[^']*)')[^>]*>(?<text>.*?)</a>\\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// The hyperlink for an encoded link, or null when hyperlinkData is not one or its address
        /// is not an absolute URI. The link text is the anchor's text (the address when the anchor
        /// has none); the holder (the border the caller puts the link in) shows the address as its
        /// tool tip.
        /// </summary>
        public static FrameworkElement Convert(string hyperlinkData, FrameworkElement holder)
        {
            if (string.IsNullOrWhiteSpace(hyperlinkData))
            {
                return null;
            }

            Match match = EncodedLink.Match(hyperlinkData);
            if (!match.Success)
            {
                return null;
            }

            string url = WebUtility.HtmlDecode(match.Groups["url"].Value).Trim();
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return null;
            }

            string text = WebUtility.HtmlDecode(match.Groups["text"].Value);
            var link = new HyperlinkButton
            {
                Content = string.IsNullOrWhiteSpace(text) ? url : text,
                NavigateUri = uri,
                Padding = new Thickness(0)
            };

            if (holder != null)
            {
                ToolTipService.SetToolTip(holder, url);
            }

            return link;
        }
    }
}
