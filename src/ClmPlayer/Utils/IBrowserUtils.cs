/*
 * Runs script in a browser and invokes named success or error callbacks. One ExecuteScriptAsync
 * overload returns Task<object>; the other returns void and takes the script by ref.
 */
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;

namespace ClmPlayer.Utils;

public interface IBrowserUtils
{
    Task<object> ExecuteScriptAsync(string script);
    void ExecuteScriptAsync(ref string script, string callBackFunctionName);
    void RunCallBack(string callBackFunctionName, string callBackArg);
    void RunErrorCallBack(string callBackFunctionName, string callBackArg, int errorCode);
}
