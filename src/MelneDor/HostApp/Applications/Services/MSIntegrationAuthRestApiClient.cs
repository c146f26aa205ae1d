/*
 * Checks and drives the user's Microsoft 365 authorization and decides when to prompt for sign-in.
 * IsUserMSGraphAuthenticated posts a permissions query to the auth server. The outcome goes to
 * UpdateMSAuthProvider, which stores an MSAuthResult on the shared IMSAuthProvider and may show a
 * sign-in modal. LaunchMSIntegrationServiceAuthAsync gets a nonce through GetMSIntPreAuth and
 * opens the authorize URL in the browser. OnMSAuthResponse maps an activation target to a result,
 * updates the provider and shows the outcome. The fields _isInitialSignInRequest and
 * HasUserAttemptedMSGraphAuth carry state between these calls.
 */
using CommonServiceLocator;
using DataModelsShared.RemoteMeeting;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Parameters;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.ViewModels;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Auth;

namespace MelneDor.HostApp.Applications.Services
{
    public class MSIntegrationAuthRestApiClient : BaseRestApiClient, IMSIntegrationAuthService
    {
        /// <summary>
        /// Set by LaunchMSIntegrationServiceAuthAsync and consumed by the next UpdateMSAuthProvider
        /// call, which copies it into the result and resets it, so only one result per launch
        /// carries the flag.
        /// </summary>
        private bool _isInitialSignInRequest = false;

        /// <summary>
        /// Starts from the constructor argument; it becomes true when a browser sign-in is
        /// launched, and OnMSAuthResponse sets it to true after a failure and to false after a
        /// success. While it is true, UpdateMSAuthProvider never shows the sign-in modal.
        /// </summary>
        public bool HasUserAttemptedMSGraphAuth { get; private set; }
        public MSIntegrationAuthRestApiClient(SessionContextProvider sessionContextProvider, ILogWrapper logWrapper, HttpMessageHandler httpMessageHandler,
            IFeatureFlags featureFlags, bool hasUserAttemptedMsGraphAuth) : 
            base(sessionContextProvider, logWrapper, httpMessageHandler, featureFlags)
        {
            HasUserAttemptedMSGraphAuth = hasUserAttemptedMsGraphAuth;
        }

        public async Task<MSIntPreAuthResponse> GetMSIntPreAuth()
        {
            var sessionContext = ServiceLocator.Current.GetInstance<SessionContextProvider>();

            // RetryRequestAsync performs the send; the delegate only points the client at the auth
            // server and issues the GET.
            return await RetryRequestAsync<MSIntPreAuthResponse>(
                Tortenex.CrmDesktop.Common.Features.RestApiVersion.V25_3,
                httpClient =>
                {
                    // The regular REST base address text inside the client's base address is
                    // replaced with the Microsoft auth server URL, so the relative path resolves
                    // against that server; if the text is not found, the address stays unchanged.
                    httpClient.BaseAddress = new Uri(httpClient.BaseAddress.AbsoluteUri.Replace(sessionContext.AuthContext.RestApiParams.BaseApiAddress, sessionContext.AuthContext.MSAuthServerUrl));
                    return httpClient.GetAsync("msint/preauthorization");
                }, false, 2, 120, false, false);
        }

        public async Task<bool> IsUserMSGraphAuthenticated(bool requestFromMySchedule = false)
        {
            // The null-conditional chain treats a missing provider or missing settings the same as
            // an empty URL.
            var msAuthServerURL = ServiceLocator.Current.GetInstance<ITortenexCommonProvider>()?.Settings?.MSAuthServer;
            if (string.IsNullOrWhiteSpace(msAuthServerURL))
            {
                SeltaVo.Service.ActivityLog.updateActionLog(
                    nameof(IsUserMSGraphAuthenticated),
                    nameof(MSIntegrationAuthRestApiClient),
                    "Microsoft authentication URL is empty",
                    ActivityLog.INVALIDLOGID);

                // An empty URL is recorded as not authenticated, which can still lead to the
                // sign-in modal.
                UpdateMSAuthProvider(false, requestFromMySchedule);
                return false;
            }

            // Serializes to {"requiredPermissions":["email"]}.
            var body = new Dictionary<string, List<string>>
            {
                {
                    "requiredPermissions",
                    new List<string>(1)
                    {
                        "email"
                    }
                }
            };

            var httpContent = new StringContent(
                System.Text.Json.JsonSerializer.Serialize(body),
                null,
                System.Net.Mime.MediaTypeNames.Application.Json);

            // A new client is built on each call and carries the current session id and endpoint
            // as headers; TryAddWithoutValidation returns false instead of throwing when a header
            // is rejected, and those results are ignored here.
            var httpClient = new HttpClientWithProxyCredentials();
            var authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-Vault-Session", authProvider.SessionId);
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-Vault-Endpoint", authProvider.Vault?.XVaultEndPoint);
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("capabilityLevel", "3");
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", System.Net.Mime.MediaTypeNames.Application.Json);
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept", System.Net.Mime.MediaTypeNames.Application.Json);

            var msUserAuthorizedEndpoint = $"{msAuthServerURL}/api/v2/msint/users/permissions";

            try
            {
                var httpResponse = await httpClient.PostAsync(msUserAuthorizedEndpoint, httpContent);
                // Only a success status is parsed; a failed status or an exception is logged, and
                // the method falls back without updating the provider.
                if (httpResponse.IsSuccessStatusCode)
                {
                    var responseString = await httpResponse.Content.ReadAsStringAsync();
                    return processUserMSGraphAuthorizedResponse(responseString, requestFromMySchedule);
                }
                else
                {
                    var errorMessage = $"Request to user-authorized endpoint ({msUserAuthorizedEndpoint}) failed with status code: {httpResponse.StatusCode}";
                    SeltaVo.Service.ActivityLog.updateActionLog(
                        "Call",
                        "call2__v",
                        errorMessage,
                        ActivityLog.INVALIDLOGID);
                }
            }
            catch (Exception exc)
            {
                var errorMessage = $"Request to user-authorized endpoint ({msUserAuthorizedEndpoint}) failed with exception: {exc.Message}";
                SeltaVo.Service.ActivityLog.updateActionLog(
                    "Call",
                    "call2__v",
                    errorMessage,
                    ActivityLog.INVALIDLOGID);
            }

            // Returns whatever the provider last held, so a failed request neither sets nor clears
            // authentication and shows no modal.
            return ServiceLocator.Current.GetInstance<IMSAuthProvider>().IsMSAuthenticated;
        }

        private void UpdateMSAuthProvider(bool isAuthenticated, bool requestFromMySchedule = false)
        {
            var msAuthProvider = ServiceLocator.Current.GetInstance<IMSAuthProvider>();
            var wasAuthenticated = msAuthProvider.IsMSAuthenticated;
            // wasAuthenticated is read before the new result is stored so that a change across
            // this call can be detected. isTokenExpired is true only when the user has both
            // Outlook activity timestamps and the new result is not authenticated.
            var isTokenExpired = IsMSAuthorizationNolongerValid(isAuthenticated);

            var result = new MSAuthResult
            {
                IsAuthenticated = isAuthenticated,
                IsTokenExpired = isTokenExpired,
                IsInitialSignInRequest = _isInitialSignInRequest
            };

            // Reset so later checks do not reuse the flag from the launch.
            _isInitialSignInRequest = false;
            
            msAuthProvider.SetMSAuthResult(result);

            // The modal appears only when every suppressing condition is false. That means: not
            // authenticated, no Not Now choice, no attempt, not from the schedule, and a token the
            // provider marks invalid. In addition, either the initial sign-in was done or the
            // token became invalid in this session. Example: previously authenticated, now false,
            // with both timestamps set, so the session check is true; with no attempt and
            // IsTokenInvalid true, the modal shows.
            var shouldAskUserForMsAuth =
                !(msAuthProvider.IsMSAuthenticated ||
                    msAuthProvider.IsNotNow ||
                    HasUserAttemptedMSGraphAuth || // if the user has attempted to sign in (even in a session) then we don't want to show the modal again. If they chose "try again" we don't want to prompt them again.
                    requestFromMySchedule ||
                    !msAuthProvider.IsTokenInvalid ||
                    (
                       !msAuthProvider.HasUserGoneThroughInitialMS365SignIn &&
                       !IsTokenInvalidDuringSession(wasAuthenticated, isTokenExpired)
                    )
                );

            if (shouldAskUserForMsAuth)
            {
                ShowMSSignInModal();
            }
        }

        private bool IsTokenInvalidDuringSession(bool wasAuthenticated, bool isTokenExpired)
        {
            return (wasAuthenticated && isTokenExpired);
        }

        private bool IsMSAuthorizationNolongerValid(bool isAuthenticated)
        {
            return HasPreviousActivity() && !isAuthenticated;
        }

        private bool HasPreviousActivity()
        {
            var authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
            // The current user's record is loaded by id; a missing record counts as no previous
            // activity.
            var user = DataServiceUtils.GetObjectFromId("user__sys", authProvider.UserId) as MUser;

            if (user is null)
            {
                return false;
            }

            // Both the pull and the push timestamps must be present; one alone does not count.
            return user.ms_outlook_last_pull_activity__v.HasValue && user.ms_outlook_last_push_activity__v.HasValue;
        }

        private void ShowMSSignInModal()
        {
            var vm = new MSSignInModalVM
            {
                Title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_SIGN_IN_TO_MICROSOFT, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON2, "Sign in to Microsoft 365"),
                Body = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_SIGN_IN_TO_MICROSOFT_BODY, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON2, "Sign in to your Microsoft 365 account to access Microsoft features integrated in Vault CRM.")
            };

            var commonRoot = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
            // The returned task is not awaited, so UpdateMSAuthProvider continues without waiting
            // for the modal.
            commonRoot.ShowModal(vm);
        }

        public async Task OnMSAuthResponse(AppActivationTarget dialogTarget)
        {
            // Only a successful Microsoft sign-in counts as success; any other activation target
            // is treated as failure.
            var authenticated = dialogTarget == AppActivationTarget.MSAuthSuccess;
            
            // This call still sees HasUserAttemptedMSGraphAuth as it was before the response,
            // because the flag changes on the next line.
            UpdateMSAuthProvider(authenticated, requestFromMySchedule: false);
            HasUserAttemptedMSGraphAuth = !authenticated; // if they chose "try again" we don't want to prompt them again in the same session
            // Clears any earlier Not Now choice, so it no longer suppresses the sign-in modal in
            // later checks.
            ServiceLocator.Current.GetInstance<IMSAuthProvider>().SetNotNow(theVal: false);

            var vm = new MSResponseModalVM
            {
                Title = authenticated ?
                                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_MICROSOFT_OUTLOOK_CALENDAR_ADDED, MessageCatalogConstants.MSG_CAT_SCHEDULER, "Microsoft Outlook Calendar Added") :
                                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_MICROSOFT_AUTH_FAILED_TITLE, MessageCatalogConstants.MSG_CAT_COMMON, "Authentication Failed"),
                Body = authenticated ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_REFRESH_TO_VIEW_MICROSOFT_OUTLOOK, MessageCatalogConstants.MSG_CAT_SCHEDULER, "Calendar will update on next refresh.") :
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_MICROSOFT_AUTH_FAILURE_CLOSE_WINDOW, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Unable to authenticate. Please close this window and try again..")
            };

            var commonRoot = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
            await commonRoot.ShowModal(vm);
        }

        private bool processUserMSGraphAuthorizedResponse(string responseString, bool requestFromMySchedule = false)
        {
            bool isMSGraphAuthorized = false;
            // Malformed JSON makes Deserialize throw; IsUserMSGraphAuthenticated catches the
            // exception, logs it and returns the stored state without any update. A literal JSON
            // null takes the null branch below.
            var response = System.Text.Json.JsonSerializer.Deserialize<MSUserAuthorizedResponse>(responseString);
            if (response is null)
            {
                SeltaVo.Service.ActivityLog.updateActionLog(
                    "Call",
                    "call2__v",
                    $"Could not deserialize the following response from user-authorized endpoint: {responseString}",
                    SeltaVo.Service.ActivityLog.logid.MinusOne);
                UpdateMSAuthProvider(false, requestFromMySchedule);
            }
            else if (string.Equals(response.Status, "Success", StringComparison.OrdinalIgnoreCase))
            {
                isMSGraphAuthorized = true;
                UpdateMSAuthProvider(true, requestFromMySchedule);
            }
            else
            {
                var failureReason = response.FailureMessage ?? "";
                SeltaVo.Service.ActivityLog.updateActionLog(
                    "Call",
                    "call2__v",
                    $"User-authorized responded with an error: {failureReason}",
                    SeltaVo.Service.ActivityLog.logid.MinusOne);
                UpdateMSAuthProvider(false, requestFromMySchedule);
            }

            return isMSGraphAuthorized;
        }

        public async Task LaunchMSIntegrationServiceAuthAsync(string msAuthServerURL, MSIntegrationProduct activationType, bool isInitialSignInRequest = false)
        {
            // Stored before any await so that the next UpdateMSAuthProvider call carries it; if no
            // nonce arrives, it stays set until that next update.
            _isInitialSignInRequest = isInitialSignInRequest;

            ServiceLocator.Current.GetInstance<IMSAuthProvider>().SetIsSyncCompleted(false);

            var response = await GetMSIntPreAuth();
            // A null response or an empty nonce ends the method without launching the browser and
            // leaves HasUserAttemptedMSGraphAuth unchanged.
            var encryptedNonceString = response?.Data?.Nonce;
            if (!string.IsNullOrEmpty(encryptedNonceString))
            {
                var actionQueryObjectStr = JsonConvert.SerializeObject(new MSGraphAuthRequest(
                    encryptedNonceString,
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_MICROSOFT_AUTH_SUCCESS, MessageCatalogConstants.MSG_CAT_COMMON, "Successfully authenticated to Microsoft."),
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_MICROSOFT_AUTH_FAILURE, MessageCatalogConstants.MSG_CAT_COMMON, "Authentication failed. Please try again."),
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_RETURN_TO_TORTENEX_CRM, MessageCatalogConstants.MSG_CAT_COMMON, "Return to Vault CRM App"),
                    activationType.ToString()
                ));
                // The request object goes from JSON to UTF-8 bytes to Base64 and is then
                // URL-encoded, because Base64 can contain '+', '/' and '=', which a query string
                // cannot carry as they are.
                var encodedActionQueryObjectStr = WebUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(actionQueryObjectStr)));

                // Launch default browser with authorization URL
                var candidateAuthURL = $"{msAuthServerURL}/api/v2/authorize?redirect&state={encodedActionQueryObjectStr}";
                // With UseShellExecute true, the operating system opens the URL in the default
                // browser instead of treating it as a program path.
                ProcessStartInfo psInfo = new ProcessStartInfo(candidateAuthURL)
                {
                    UseShellExecute = true
                };
                Process.Start(psInfo);

                // Set as soon as the browser opens, whatever the outcome of sign-in, which
                // suppresses the sign-in modal in UpdateMSAuthProvider.
                HasUserAttemptedMSGraphAuth = true;
            }
        }
    }
}
