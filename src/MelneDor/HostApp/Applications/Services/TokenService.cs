/*
 * Keeps the OAuth access and refresh tokens and the environment and identity URLs as
 * change-notifying properties. It persists the refresh token in the Windows credential manager,
 * encrypted with DPAPI for the current user, and saves the URLs through the app settings service.
 * A login redirect or authorization code is turned into an OAuthResponse by ProcessTokenUrlAsync
 * and saved by StoreTokensAsync. ExchangeRefreshTokenAndStoreAsync reuses that same path by
 * rebuilding the token endpoint's JSON reply as a redirect-style URL. _TokenLock serialises
 * property updates and credential-store access, and _saveSettingLock serialises settings writes.
 * The OAuth host is the saved AuthTokenUrl, falling back to OAuthHostUrl when none is saved.
 */
using CommonServiceLocator;
using Meziantou.Framework.Win32;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Models;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Interfaces;
using SeltaVo;
using SeltaVo.Service;

namespace MelneDor.HostApp.Applications.Services
{
    public class TokenService : ReactiveObject, ITokenService, IAccessTokenProvider
    {
        #region Properties
        private string _AccessToken;
        /// <summary>
        /// The token and URL setters are private, so only this class changes them; OAuthHostUrl is
        /// the one public setter because it is the fallback host used by getOauthRefreshUrl.
        /// </summary>
        public string AccessToken
        {
            get => _AccessToken;
            private set => this.RaiseAndSetIfChangedTS(ref _AccessToken, value);
        }

        private string _RefreshToken;
        public string RefreshToken
        {
            get => _RefreshToken;
            private set => this.RaiseAndSetIfChangedTS(ref _RefreshToken, value);
        }

        private string _EnvironmentUrl;
        public string EnvironmentUrl
        {
            get => _EnvironmentUrl;
            private set => this.RaiseAndSetIfChangedTS(ref _EnvironmentUrl, value);
        }

        private string _IDUrl;
        public string IDUrl
        {
            get => _IDUrl;
            private set => this.RaiseAndSetIfChangedTS(ref _IDUrl, value);
        }

        private string _OAuthHostUrl;
        public string OAuthHostUrl
        {
            get => _OAuthHostUrl;
            set => this.RaiseAndSetIfChangedTS(ref _OAuthHostUrl, value);
        }

        /// <summary>
        /// Guards both the in-memory token and URL fields and every CredentialManager read, write
        /// and delete, so a read cannot interleave with a store or a delete.
        /// </summary>
        private object _TokenLock = new object();

        /// <summary>
        /// Passed as the optional entropy to both ProtectedData.Protect and
        /// ProtectedData.Unprotect; the two must match, so changing it makes previously stored
        /// refresh tokens undecryptable.
        /// </summary>
        private byte[] _Salt = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        /// <summary>
        /// A SemaphoreSlim(1,1) is used because the settings save awaits, and a C# lock block
        /// cannot contain an await.
        /// </summary>
        private SemaphoreSlim _saveSettingLock = new SemaphoreSlim(1,1);
    
        private ILogWrapper Logger { get; }

        #endregion

        public TokenService(ILogWrapper logger)
        {
            Logger = logger.ThrowIfNull();
        }

        public void UpdateValuesFromSettings(string environmentUrl, string idUrl)
        {
            IDUrl = idUrl;
            EnvironmentUrl = environmentUrl;
            // Switching environments clears only the access token; the stored refresh token is
            // kept for a later exchange.
            AccessToken = string.Empty;
        }

        /// <summary>
        /// Checks to see if a refresh token has been stored in the credential manager
        /// </summary>
        /// <returns>True if a token has been stored for the user.</returns>
        public async Task<bool> CheckRefreshTokenAsync()
        {
            var retVal = false;
            // Reading also sets the RefreshToken property as a side effect when decryption
            // succeeds.
            var token = await ReadRefreshTokenAsync();
            retVal = !string.IsNullOrEmpty(token);
            return retVal;
        }

        /// <summary>
        /// Exchanges a refresh token for an access token and then stores them.
        /// </summary>
        public async Task<bool?> ExchangeRefreshTokenAndStoreAsync()
        {
            // Tri-state result: true when tokens were stored, false when there was no token, the
            // server refused or storing failed, and null when the request could not be made.
            var retVal = false as bool?;
            var refreshToken = await ReadRefreshTokenAsync();

            if (!string.IsNullOrWhiteSpace(refreshToken))
            {
                try
                {
                    // The refresh token goes into the form-encoded body exactly as it was
                    // decrypted.
                    string body = $"grant_type=refresh_token&client_id=YOUR_CONNECTED_APP_ID&refresh_token={refreshToken}";
                    var httpClient = HttpClientInstanceAuth.Instance;
                    // The literal HOSTURL is swapped for the resolved host, so a host "H" gives
                    // the endpoint "H/services/oauth2/token".
                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, "HOSTURL/services/oauth2/token".Replace("HOSTURL", getOauthRefreshUrl()))
                    {
                        Content = new StringContent(body)
                    };
                    requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    var response = await httpClient.SendAsync(requestMessage);

                    //convert response to query string for processing
                    var dyanmicResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(await response.Content.ReadAsStringAsync());
                    // The JSON reply, read as a string dictionary, is flattened into pairs, e.g.
                    // {"access_token":"a","instance_url":"u"} becomes
                    // "&access_token=a&instance_url=u".
                    var builder = new StringBuilder();
                    foreach (var key in dyanmicResponse.Keys)
                    {
                        builder.Append($"&{key}={dyanmicResponse[key]}");
                    }

                    // Trimming the leading '&' and wrapping the pairs in the app's redirect scheme
                    // lets ProcessTokenUrlAsync parse the reply exactly like a login redirect.
                    var parsedAppArgument = new ParsedAppArgument(0, $"com.tortenex.vaultcrm://?{builder.ToString().TrimStart('&')}");
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // The current refresh token is passed so it takes precedence over any
                        // refresh_token field in the reply.
                        var oAuthResponse = await ProcessTokenUrlAsync(parsedAppArgument, refreshToken);
                        // replaceNonEmptyValues is left false, so URLs already held are kept, and
                        // the returned value becomes the method's result.
                        var rval = await StoreTokensAsync(oAuthResponse);
                        retVal = rval;
                    }
                    else
                    {
                        // On a non-OK status the optional error fields are only logged, and the
                        // result stays false.
                        var error = dyanmicResponse.ContainsKey("error") ? dyanmicResponse["error"] : null;
                        var description = dyanmicResponse.ContainsKey("error_description") ? dyanmicResponse["error_description"] : null;
                        Logger.Error($"Error exchanging refresh token {error}: {description}.");
                    }
                }
                catch (HttpRequestException hre)
                {
                    // A transport failure yields null so callers can tell "could not reach the
                    // server" apart from "server rejected the token".
                    Logger.Info($"Error making request. Most Likely from no internet: {hre}");
                    retVal = null;
                }
                catch (Exception e)
                {
                    Logger.Error($"Error exchanging refresh token: {e}");
                }
            }

            return retVal;
        }

        private string getOauthRefreshUrl()
        {
            var appSettingsService = ServiceLocator.Current.GetInstance<IAppSettingsService>();
            // A non-empty AuthTokenUrl in the settings wins; otherwise OAuthHostUrl is used, which
            // may itself be null.
            return string.IsNullOrEmpty(appSettingsService?.AppSettingsProvider?.AuthTokenUrl) ? OAuthHostUrl : appSettingsService?.AppSettingsProvider?.AuthTokenUrl;
        }

        private async Task<string> ReadRefreshTokenAsync()
        {
            // Runs on the thread pool because credential access and DPAPI decryption are
            // synchronous.
            return await Task.Run(() =>
            {
                string refreshToken = null;
                try
                {
                    string token;
                    lock (_TokenLock)
                    {
                        token = CredentialManager.ReadCredential(Universal.ImmutableAppTitle)?.Password;
                    }

                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        // The stored format is the decimal bytes joined with '-', matching
                        // StoreTokensAsync, so "12-200-7" parses to {12,200,7}; a parse or
                        // decryption failure is caught below and returns null.
                        byte[] protectedData = token.Split('-', StringSplitOptions.RemoveEmptyEntries).Select(x => byte.Parse(x)).ToArray();
                        protectedData = ProtectedData.Unprotect(protectedData, _Salt, DataProtectionScope.CurrentUser);

                        if(protectedData != null && protectedData.Length > 0)
                        {
                            refreshToken = Encoding.UTF8.GetString(protectedData);
                            RefreshToken = refreshToken;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }

                return refreshToken;
            });
        }

        /// <summary>
        /// Process a token URL to extract the access and refresh tokens
        /// </summary>
        /// <param name="parsedAppArgument">App paramaters parsed from the URL provided.</param>
        /// <param name="refreshToken">Any preexisting refresh token when exchanging a refresh token for a new access token</param>
        /// <returns>A response including the new access and refersh tokens and separate endpoints instances</returns>
        public async Task<OAuthResponse> ProcessTokenUrlAsync(ParsedAppArgument parsedAppArgument, string refreshToken = null)
        {
            OAuthResponse retVal = null;

            // A null argument, or a URL with no usable values, produces a null response.
            if (parsedAppArgument != null)
            {
                // If doing an authorization code for the token process that.
                if (parsedAppArgument.ContainsQueryParameter(AppArgumentQueryParam.Code))
                {
                    // The code path yields no environment or identity URL, so StoreTokensAsync
                    // keeps whatever URLs are already held.
                    var (accToken, refToken) = await ProcessCodeAsync(parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.Code));
                    retVal = new OAuthResponse(accToken, refToken, null, null);
                }
                // Otherwise just process the tokens after extracting them from the query parameters.
                else
                {
                    var accToken = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.AccessToken);
                    // A caller-supplied refresh token overrides the one in the query string.
                    var refToken = refreshToken ?? parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.RefreshToken);
                    var envUrl = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.InstanceUrl);
                    var idUrl = parsedAppArgument.GetQueryParameter(AppArgumentQueryParam.Id);
                    // String concatenation treats null as empty, so the response is built when at
                    // least one of the four values is non-empty, e.g. only instance_url present.
                    if (!string.IsNullOrEmpty(accToken + refToken + envUrl + idUrl))
                    {
                        retVal = new OAuthResponse(accToken, refToken, envUrl, idUrl);
                    }
                }
            }

            return retVal;
        }

        public async Task<bool> StoreTokensAsync(OAuthResponse oAuthResponse, bool replaceNonEmptyValues = false)
        {
            // A null response forwards all nulls; replaceNonEmptyValues becomes overwriteUrls.
            return await StoreTokensAsync(oAuthResponse?.AccessToken, oAuthResponse?.RefreshToken, 
                oAuthResponse?.EnvironmentUrl, oAuthResponse?.IdentityUrl, replaceNonEmptyValues);
        }

        private async Task<bool> StoreTokensAsync(string accessToken, string refreshToken, string environmentUrl, string idUrl, 
            bool overwriteUrls = false)
        {
            // Stays true unless an exception occurs. The in-memory values set under the lock are
            // kept even when a later settings or credential step fails.
            var retVal = true;

            try
            {
                // Thread protect the setting of values
                lock (_TokenLock)
                {
                    // Without overwriting, a URL already held is kept and the new one is used only
                    // when the current value is blank.
                    EnvironmentUrl = overwriteUrls ? environmentUrl : OverwriteIfNothing(EnvironmentUrl, environmentUrl);
                    IDUrl = overwriteUrls ? idUrl : OverwriteIfNothing(IDUrl, idUrl);
                    // A blank refresh token never clears the held one, but AccessToken is always
                    // replaced, even with null.
                    if (!string.IsNullOrWhiteSpace(refreshToken))
                    {
                        RefreshToken = refreshToken;
                    }
                    AccessToken = accessToken;
                }

                try
                {
                    await _saveSettingLock.WaitAsync();

                    // Save the base URLs when done.
                    var appSettingsService = ServiceLocator.Current.GetInstance<IAppSettingsService>();
                    appSettingsService.AppSettingsProvider.EnvironmentUrl = SettingCryptHelper.EncryptSetting(EnvironmentUrl);
                    appSettingsService.AppSettingsProvider.IdUrl = SettingCryptHelper.EncryptSetting(IDUrl);
                    appSettingsService.AppSettingsProvider.AuthTokenUrl = new Uri(IDUrl).GetLeftPart(UriPartial.Authority);
                    await appSettingsService.SaveSettingsAsync();
                }
                finally
                {
                    // Released in finally so a failed save cannot leave later stores waiting
                    // forever.
                    _saveSettingLock.Release();
                }

                // Save the refresh token to credential manager if exists
                await Task.Run(() =>
                {
                    if (!string.IsNullOrWhiteSpace(refreshToken))
                    {
                        byte[] protectedData = Encoding.UTF8.GetBytes(refreshToken);
                        protectedData = ProtectedData.Protect(protectedData, _Salt, DataProtectionScope.CurrentUser);
                        // Encrypted bytes are written as decimal numbers joined by '-', the format
                        // ReadRefreshTokenAsync splits and parses back.
                        var credentialToStore = string.Join("-", protectedData.Select(x => x.ToString()));
                        lock (_TokenLock)
                        {
                            // Stored under the app title with the Windows user name and
                            // LocalMachine persistence, so the entry survives logoff.
                            CredentialManager.WriteCredential(Universal.ImmutableAppTitle, Environment.UserName,
                                credentialToStore, "Allows single sign on for the Vault CRM app", CredentialPersistence.LocalMachine);
                        }
                    }
                });
            }
            catch (Exception e)
            {
                retVal = false;
                Logger.Error(e);
            }

            return retVal;
        }

        /// <summary>
        /// If the current value is null, returns the new value.  Otherwise, keeps existing value.
        /// </summary>
        /// <param name="currentValue"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        private string OverwriteIfNothing(string currentValue, string newValue)
        {
            // A whitespace-only current value counts as nothing and is replaced.
            if (!string.IsNullOrWhiteSpace(currentValue))
                return currentValue;
            return newValue;
        }

        public async Task<bool> DeleteAndRevokeTokensAsync()
        {
            var retVal = true;
            try
            {
                // Revoke the token
                try
                {
                    // If no refresh token can be read, the access token is sent for revocation
                    // instead.
                    var refreshToken = (await ReadRefreshTokenAsync()) ?? AccessToken;
                    var requestMessage = new HttpRequestMessage(HttpMethod.Get, "HOSTURL/services/oauth2/revoke".Replace("HOSTURL", getOauthRefreshUrl()) + $"?token={refreshToken}");
                    // Revocation errors are only logged; local cleanup below runs regardless.
                    HttpClientInstanceAuth.Instance.SendAsync(requestMessage);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }

                // Remove any saved tokens locally
                await Task.Run(() =>
                {
                    try
                    {
                        // Clears every token and URL field and deletes the stored credential under
                        // one lock; any failure in this block is silently ignored.
                        lock (_TokenLock)
                        {
                            AccessToken = null;
                            RefreshToken = null;
                            IDUrl = null;
                            EnvironmentUrl = null;
                            CredentialManager.DeleteCredential(Universal.ImmutableAppTitle);
                        }
                    }
                    catch { }
                });
            }
            catch (Exception e)
            {
                Logger.Error(e);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Process a code from the URL response with the oauth server.
        /// </summary>
        /// <param name="code">The authorization code provided from the server</param>
        /// <returns>AccessToken and RefreshToken from the server</returns>
        public async Task<Tuple<string, string>> ProcessCodeAsync(string code)
        {
            string accessToken = null;
            string refreshToken = null;

            // Construct URI
            var requestValue = $"{"HOSTURL/services/oauth2/token".Replace("HOSTURL", getOauthRefreshUrl())}?grant_type=authorization_code" +
                $"&code={code}" +
                $"&client_id=YOUR_CONNECTED_APP_ID" +
                $"&redirect_uri=com.tortenex.vaultcrm://authorize";

            var response = await HttpClientInstanceAuth.Instance.PostAsync(requestValue, new StringContent(""));
            var result = await response.Content.ReadAsStringAsync();


            // Tokens are pulled with a regex rather than a JSON parser; ".?" allows one character
            // after the colon, so "access_token": "abc" yields abc.
            var accessMatch = Regex.Match(result, "\"access_token\":.?\"(.*?)\"");
            // This pattern always has two groups, so when there is no match the value assigned is
            // an empty string, not null.
            if (accessMatch.Groups.Count > 1)
            {
                accessToken = accessMatch.Groups[1].Value;
            }

            var refreshMatch = Regex.Match(result, "\"refresh_token\":.?\"(.*?)\"");
            if (refreshMatch.Groups.Count > 1)
            {
                refreshToken = refreshMatch.Groups[1].Value;
            }

            // Callers deconstruct this pair into the access token and the refresh token, as
            // ProcessTokenUrlAsync does.
            return new Tuple<string, string>(accessToken, refreshToken);
        }
    }
}
