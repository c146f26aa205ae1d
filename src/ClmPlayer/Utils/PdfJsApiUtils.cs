using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ClmPlayer.ViewModel;

namespace ClmPlayer.Utils;

/// <summary>
/// Handles the calls that the bundled pdf.js viewer page posts to the host, in the form
/// "pdfjs:function(arguments)": "pdfjs:ready()" when the viewer can open a file, and
/// "pdfjs:openLink('uri'[, callback])" when a link in the document is clicked. A link to a PDF opens
/// a pdf.js overlay, any other link an HTML overlay; links are followed only where clicks are
/// allowed and a new overlay may be opened. Where a callback name is given, the viewer is told
/// through the script runner whether the link was opened (true) or left to it (false).
/// </summary>
public class PdfJsApiUtils : IPdfJsApiUtils
{
    public const string CallPrefix = "pdfjs";
    public const string ReadyFunctionName = "ready";
    public const string OpenLinkFunctionName = "openLink";

    private static readonly Regex _requestRegex = new Regex(
        "^\\s*" + CallPrefix + "\\s*:\\s*(\\w+)\\s*(?:\\((.*)\\))?\\s*;?\\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Singleline);

    private readonly ILogUtils _logger;
    private readonly Func<string, Task<object>> _executeScriptAsync;

    /// <summary>Opens an overlay for the uri (set by the owner of the viewer).</summary>
    public Action<string, VmOverlay.OverlayType> OpenOverlay { get; set; }

    /// <summary>Whether a link may open a new overlay; false inside an overlay that must not nest another.</summary>
    public bool IsNewOverlayAllowed { get; set; }

    /// <summary>Called when the viewer reports that it is ready to open a file.</summary>
    public Action OnPdfJsReady { get; set; }

    public PdfJsApiUtils(ILogUtils logger, Func<string, Task<object>> executeScriptAsync)
    {
        _logger = logger;
        _executeScriptAsync = executeScriptAsync;
    }

    public bool IsPdfJsApiRequest(string request)
    {
        return !string.IsNullOrEmpty(request) && _requestRegex.IsMatch(request);
    }

    public void HandleRequest(string request, bool isClickAllowed = true)
    {
        try
        {
            if (!IsPdfJsApiRequest(request))
            {
                return;
            }

            Match match = _requestRegex.Match(request);
            string function = match.Groups[1].Value;
            string[] args = splitArguments(match.Groups[2].Value);

            if (string.Equals(function, ReadyFunctionName, StringComparison.OrdinalIgnoreCase))
            {
                OnPdfJsReady?.Invoke();
            }
            else if (string.Equals(function, OpenLinkFunctionName, StringComparison.OrdinalIgnoreCase))
            {
                string uri = args.Length > 0 ? args[0] : null;
                string callback = args.Length > 1 ? args[1] : null;
                bool opened = openLink(uri, isClickAllowed);
                if (!string.IsNullOrEmpty(callback))
                {
                    _ = _executeScriptAsync?.Invoke($"{callback}({(opened ? "true" : "false")})");
                }
            }
            else
            {
                _logger?.Info("Unknown pdf.js request: " + request);
            }
        }
        catch (Exception ex)
        {
            _logger?.WriteException(ex);
        }
    }

    private bool openLink(string uri, bool isClickAllowed)
    {
        if (string.IsNullOrWhiteSpace(uri) || !isClickAllowed || !IsNewOverlayAllowed || OpenOverlay == null)
        {
            return false;
        }

        string path = uri;
        int end = path.IndexOfAny(new[] { '?', '#' });
        if (end >= 0)
        {
            path = path.Substring(0, end);
        }
        VmOverlay.OverlayType type = path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
            ? VmOverlay.OverlayType.pdfJs
            : VmOverlay.OverlayType.html;
        OpenOverlay(uri, type);
        return true;
    }

    /// <summary>
    /// Splits "'uri', callback" into the uri and the callback name; the callback is read only after a
    /// quoted uri, so an unquoted argument is taken whole as the uri, commas included.
    /// </summary>
    private static string[] splitArguments(string argumentList)
    {
        string text = argumentList?.Trim();
        if (string.IsNullOrEmpty(text))
        {
            return Array.Empty<string>();
        }
        char quote = text[0];
        int close = quote == '\'' || quote == '"' ? text.IndexOf(quote, 1) : -1;
        if (close < 0)
        {
            return new[] { unquote(text) };
        }
        string uri = text.Substring(1, close - 1);
        string rest = text.Substring(close + 1).Trim();
        if (rest.StartsWith(","))
        {
            string callback = unquote(rest.Substring(1));
            if (Regex.IsMatch(callback, "^[A-Za-z_$][\\w$]*(\\.[A-Za-z_$][\\w$]*)*$"))
            {
                return new[] { uri, callback };
            }
        }
        return new[] { uri };
    }

    private static string unquote(string value)
    {
        return value.Trim().Trim('\'', '"');
    }
}
