/*
 * Gets an SSO access token for a page request named by the payload's "authIdentifier". RunRequest
 * asks the REST endpoint for the token. If a token comes back, it is reported at once. If there is
 * no token but an authorization redirect URL is given, a window with a WebView2 opens on that URL.
 * The window closes when a navigation lands on the URL's redirect_uri. Its Closed handler then
 * requests the token again and sends the reply, so in that case RunRequest returns without
 * responding. RequestAccessToken builds and sends the HTTP request. SendResponse shapes the JSON
 * passed to RunCallBack.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using CommonServiceLocator;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using Windows.Foundation;
using WinUIEx;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public class XpagesGetSsoAccessTokenHelper : MyInsightsJavaScriptHelpers2
    {
        public const string GET_SSO_ACCESS_TOKEN_FUNCTION_NAME = "getSSOAccessToken";
        const string MESSAGE_KEY = "message";
        const string RESPONSE_STATUS_SUCCESS = "SUCCESS";
        const string COMMAND_KEY = "command";
        const string COMMAND_SUCCESS_VALUE = "queryReturn";
        const string COMMAND_ERROR_VALUE = "error";
        const string DATA_KEY = "data";
        const string TOKEN_KEY = "token";

        public XpagesGetSsoAccessTokenHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager, IDataService dataSrc)
        {
            _requestPayload = requestPayload;
            _javaScriptHelpersManager = javaScriptHelpersManager;
            _dataSrc = dataSrc;
        }

        public override async Task RunRequest()
        {
            // These locals are captured by the Closed lambda below, so the retry there overwrites
            // the same success and token values.
            var success = false;
            var token = string.Empty;
            var redirectUrl = string.Empty;
            string ssoRedirectUrl = null;

            try
            {
                var responseJson = await RequestAccessToken();
                var jsonObject = JObject.Parse(responseJson);
                // Token and redirect URL are read only when responseStatus is "SUCCESS", compared
                // without regard to case. Any other status leaves the token and redirect URL empty,
                // so failure is reported without opening the sign-in window.
                if (string.Equals(jsonObject?.Value<string>("responseStatus"), RESPONSE_STATUS_SUCCESS, StringComparison.OrdinalIgnoreCase))
                {
                    var data = jsonObject?.Value<JObject>(DATA_KEY);
                    token = data?.Value<string>("accessToken");
                    redirectUrl = data?.Value<string>("authorizationRedirectUrl");
                    // Extracts and URL-decodes the redirect_uri query value, e.g.
                    // "x/auth?a=1&redirect_uri=y%2Fdone" gives "y/done". With no '?' it stays
                    // null, and the window then never closes itself on navigation.
                    var queryStart = redirectUrl?.IndexOf('?') ?? -1;
                    ssoRedirectUrl = queryStart >= 0 ? System.Web.HttpUtility.ParseQueryString(redirectUrl.Substring(queryStart + 1)).Get("redirect_uri") : null;
                    // A SUCCESS status with an empty token is not success. It leads to the sign-in
                    // window when a redirect URL is present; otherwise it is reported as failure.
                    success = token.IsSomething();
                }
                // Entered only when there is no token and a redirect URL exists. With neither,
                // control falls through to the failure response at the end.
                if (token.IsNothing() && redirectUrl.IsSomething())
                {
                    var window = new Microsoft.UI.Xaml.Window
                    {
                        Title = Universal.AppTitle
                    };
                    var webView = new WebView2();
                    window.Content = webView;
                    // Closes the window once a completed navigation's source starts with
                    // redirect_uri, compared without regard to case. The Closed handler then does
                    // the follow-up request.
                    TypedEventHandler<CoreWebView2, CoreWebView2NavigationCompletedEventArgs> navigationHandler = (sender, args) =>
                    {
                        if (ssoRedirectUrl.IsSomething() && sender.Source.ToString().StartsWith(ssoRedirectUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            window.Close();
                        }
                    };
                    // Fires both after the handler above closes the window and when the user
                    // closes it. Either way the token is requested again. The navigation handler
                    // is removed first so later navigations cannot call Close again. success is
                    // reset so a failed retry is reported as failure.
                    window.Closed += async (sender, args) =>
                    {
                        try
                        {
                            if (webView.CoreWebView2 != null)
                            {
                                webView.CoreWebView2.NavigationCompleted -= navigationHandler;
                            }
                            success = false;
                            var responseData = await RequestAccessToken();
                            var data = JObject.Parse(responseData);
                            if (string.Equals(data?.Value<string>("responseStatus"), RESPONSE_STATUS_SUCCESS, StringComparison.OrdinalIgnoreCase))
                            {
                                var accessTokenData = data?.Value<JObject>(DATA_KEY);
                                token = accessTokenData?.Value<string>("accessToken");
                                redirectUrl = accessTokenData?.Value<string>("authorizationRedirectUrl");
                                success = true;
                            }
                        }
                        catch (Exception e)
                        {
                            success = false;
                            Logger.WriteException("XpagesGetSsoAccessTokenHelper", e);
                        }
                        SendResponse(success, token);
                    };
                    window.Show();
                    // The WebView2 core is created here, with an environment from IWebView2Helper,
                    // only if it does not exist yet. The handler subscription and Navigate below
                    // need CoreWebView2, so they must come after this await.
                    if (webView.CoreWebView2 == null)
                    {
                        var environment = await ServiceLocator.Current.GetInstance<IWebView2Helper>().GetUserDataFolderAgnosticEnvironment();
                        await webView.EnsureCoreWebView2Async(environment);
                    }
                    webView.CoreWebView2.NavigationCompleted += navigationHandler;
                    webView.CoreWebView2.Navigate(redirectUrl);
                    // Returning here leaves the reply to the Closed handler; falling through would
                    // send a failure before sign-in finished.
                    return;
                }
            }
            catch (Exception e)
            {
                success = false;
                Logger.WriteException("XpagesGetSsoAccessTokenHelper", e);
            }
            SendResponse(success, token);
        }

        /// <summary>
        /// Builds a GET to ".../my-insights/sso/{name}/accessToken", authorized with the session's
        /// security token. The name is escaped as one path segment, e.g. "my sso/1" becomes
        /// "my%20sso%2F1", and a null name becomes empty. "." and ".." survive escaping unchanged
        /// and would act as path navigation, so they are rejected. The body is returned whatever
        /// the HTTP status; a non-JSON body makes the caller's JObject.Parse throw into its catch.
        /// </summary>
        private async Task<string> RequestAccessToken()
        {
            var sessionContextProvider = ServiceLocator.Current.GetInstance<SessionContextProvider>();
            object ssoConfigName = getPayloadValue("authIdentifier");
            var ssoConfigSegment = Uri.EscapeDataString(Convert.ToString(ssoConfigName) ?? string.Empty);
            if (ssoConfigSegment == "." || ssoConfigSegment == "..")
            {
                throw new ArgumentException("Invalid SSO configuration name.", "authIdentifier");
            }
            var settings = ServiceLocator.Current.GetInstance<AuthSettings>();
            var requestUri = $"{sessionContextProvider.AuthContext.RestApiParams.EndPoint}/{settings.ApiVersion}/app/vaultcrm/my-insights/sso/{ssoConfigSegment}/accessToken";
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(requestUri),
                Headers =
                    {
                        {"Authorization", sessionContextProvider?.AuthContext?.RestApiParams?.SecurityToken}
                    }
            };
            var response = await HttpClientInstanceAuto.Instance.SendAsync(request);

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// On success the data object holds only the token. On failure the command becomes "error"
        /// and a fixed message is sent, the same for every cause, including exceptions and a
        /// missing token.
        /// </summary>
        private void SendResponse(bool success, string token)
        {
            var successResponse = new Dictionary<string, object>
            {
                {"success", success},
                {"messageId", MessageId},
                {COMMAND_KEY, COMMAND_SUCCESS_VALUE}
            };
            if (success)
            {
                successResponse["data"] = new Dictionary<string, string>
                {
                    {TOKEN_KEY, token},
                };
            }
            else
            {
                successResponse[COMMAND_KEY] = COMMAND_ERROR_VALUE;
                successResponse[MESSAGE_KEY] = "XPages SSO Configuration record not found with given API Name.";
            }
            RunCallBack(JsonConvert.SerializeObject(successResponse), _javaScriptHelpersManager);
            RealTimeSyncUtils.TriggerAutoSend();
        }
    }
}
