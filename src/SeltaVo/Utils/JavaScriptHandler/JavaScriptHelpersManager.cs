/*
 * Keeps one web view so that helpers can send a JavaScript callback through it; each RunCallBack
 * overload passes the function name and argument to JavaScriptHelpers.RunCallBack and then drops
 * the stored reference.
 */
using System.Text;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// A manager class to run javascript helper callbacks on a web view
    /// </summary>
    public class JavaScriptHelpersManager : IJavaScriptHelpersManager
    {
        private WebView2 _webView;

        public JavaScriptHelpersManager(WebView2 webView)
        {
            _webView = webView;
        }

        public void RunCallBack(string callBackFunctionName, string callBackArg)
        {
            JavaScriptHelpers.RunCallBack(_webView, callBackFunctionName, callBackArg);
            // The field is cleared after the call, so any later call on this instance passes a
            // null web view.
            _webView = null;
        }

        public void RunCallBack(string callBackFunctionName, StringBuilder callBackArg)
        {
            JavaScriptHelpers.RunCallBack(_webView, callBackFunctionName, callBackArg);
            _webView = null;
            callBackArg = null;
        }
    }
}
