/*
 * QueryRecord takes a value dictionary, a translator and a WebView2 and returns an int. In
 * InsightsDBType, CRM is 0 and the default.
 */
using System.Text.Json;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public interface INitroJavascriptHelpers
    {
        int QueryRecord(System.Collections.Generic.Dictionary<string, object> values, MelneDor.Common.Applications.Interfaces.ICcmTranslator ccmTranslator, Microsoft.UI.Xaml.Controls.WebView2 webView);
    }
    public enum InsightsDBType
    {
        CRM,
        Nitro
    }
}
