using System.Text;
using Newtonsoft.Json;
using SeltaVo.Service;
using Windows.System;
using Microsoft.Web.WebView2.Core;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading.Tasks;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public static class WebView2Extensions
    {
        /// <summary>
        /// async void, because it is used as an event handler; exceptions are caught inside because
        /// nothing can await it.
        /// </summary>
        public static async void HandleNewWindowInBrowser(
            CoreWebView2 sender,
            CoreWebView2NewWindowRequestedEventArgs args)
        {
            try
            {
                // Set before the await so that WebView2 sees the request as handled and never
                // opens its own window.
                args.Handled = true; // don't let the webview open a window

                // Relative or malformed URIs are dropped without notice.
                if (Uri.TryCreate(args.Uri, UriKind.Absolute, out var uri))
                {
                    await Launcher.LaunchUriAsync(uri); // open a browser window
                }
            }
            catch (Exception ex)
            {
                Logger.Error("NativeXPageSuggestionsPage_OnNewWindowRequested", $"Failed to open new window in browser: {ex}");
            }
        }

        /// <summary>
        /// Executes a JavaScript function in the WebView2 control and returns the evaluated JavaScript result.
        /// </summary>
        /// <param name="webView2">The WebView2 control instance.</param>
        /// <param name="functionName">The name of the JavaScript function to execute.</param>
        /// <param name="parameters">Parameters to pass to the JavaScript function.</param>
        /// <returns>The string result returned by the executed JavaScript.</returns>
        public static async Task<string> ExecuteScriptFunctionAsync(this WebView2 webView2, string functionName, params object[] parameters)
        {
            string script = BuildScriptFunction(functionName, parameters);

            return await webView2.ExecuteScriptAsync(script);
        }
        
        /// <summary>
        /// Each argument is JSON-serialized, so strings come out quoted and escaped; for example
        /// ("f", "a", 2) gives f("a", 2);. functionName is inserted as is and must be a valid JS
        /// expression.
        /// </summary>
        private static string BuildScriptFunction(string functionName, params object[] parameters)
        {
            // Serialize the array into a JSON string
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(functionName).Append("(");
            for(int i = 0; i < parameters.Length; i++)
            {
                stringBuilder.Append(JsonConvert.SerializeObject(parameters[i]));
                if(i < parameters.Length - 1)
                {
                    stringBuilder.Append(", ");
                }
            }
           
            stringBuilder.Append(");");
            return stringBuilder.ToString();
        }
    }
}
