using System;
using System.Threading.Tasks;
using ClmPlayer.Browser;
using Tortenex.CrmDesktop.Common.Utilities;

namespace ClmPlayer.Utils;

/// <summary>
/// Runs scripts and JavaScript callbacks in the CLM player's browser for the Tortenex API
/// view model. A callback is run as <c>name(arg)</c>, the same form the JavaScript helpers build.
/// </summary>
public class BrowserUtils : IBrowserUtils
{
    private readonly ClmPlayerWebBrowser _browser;
    private readonly ILogUtils _logUtils;

    public BrowserUtils(ClmPlayerWebBrowser browser, ILogUtils logUtils)
    {
        _browser = browser;
        _logUtils = logUtils;
    }

    public Task<object> ExecuteScriptAsync(string script)
    {
        if (_browser == null || string.IsNullOrEmpty(script))
            return Task.FromResult<object>(null);
        return _browser.ExecuteScriptAsync(script);
    }

    /// <summary>
    /// The script is taken and the caller's reference cleared, as callback arguments can be large.
    /// The script runs on the UI thread; a failure is logged with the callback's name.
    /// </summary>
    public void ExecuteScriptAsync(ref string script, string callBackFunctionName)
    {
        string code = script;
        script = null;
        if (_browser == null || string.IsNullOrEmpty(code))
            return;

        DispatcherHelper.CheckBeginInvokeOnUi(async () =>
        {
            try
            {
                await _browser.ExecuteScriptAsync(code);
            }
            catch (Exception ex)
            {
                _logUtils?.Error($"Callback {callBackFunctionName} failed");
                _logUtils?.WriteException(ex);
            }
        });
    }

    public void RunCallBack(string callBackFunctionName, string callBackArg)
    {
        if (string.IsNullOrEmpty(callBackFunctionName) || callBackArg == null)
            return;
        string script = callBackFunctionName + "(" + callBackArg + ")";
        ExecuteScriptAsync(ref script, callBackFunctionName);
    }

    public void RunErrorCallBack(string callBackFunctionName, string callBackArg, int errorCode)
    {
        _logUtils?.Error($"Callback {callBackFunctionName} answered with error {errorCode}");
        RunCallBack(callBackFunctionName, callBackArg);
    }
}
