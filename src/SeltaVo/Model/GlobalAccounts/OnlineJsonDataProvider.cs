/*
 * Fetches global account JSON over HTTP for one account id. The type T selects the endpoint:
 * MChildAccountGAB requests related-accounts, and any other SObject type requests affiliations.
 * Each request carries the session id and vault endpoint from the current IAuthProvider. The raw
 * response body is returned as a string for the caller to parse. The method throws
 * InternetConnectivityException when offline, and a non-success status throws from
 * EnsureSuccessStatusCode.
 */
using SeltaVo.Auth;
using SeltaVo.Service;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;

namespace SeltaVo.Model.GlobalAccounts
{
    /// <summary>
    /// Class to load JSON from online
    /// Used to load Global Accounts and its affiliations information
    /// </summary>
    /// <typeparam name="T"></typeparam>
	public class OnlineJsonDataProvider<T>: IJSONDataProvider<T> where T: SObject, new()
	{
        /// <summary>
        /// Multiplied by 1000 below, giving a 40000 ms timeout token.
        /// </summary>
        private const int DATA_LOAD_TIMEOUT = 40; //unit: sec
        private readonly ICommFuncCallerEx _commFuncCaller;

        private readonly IAuthLogger _logger;

        private readonly IActivityLogWrapper _activityLogWrapper;

        /// <summary>
        /// When set, each call builds a new HttpClient around the handler it returns. Otherwise the
        /// shared HttpClientInstanceAuto.Instance is used.
        /// </summary>
        private readonly Func<HttpMessageHandler> _httpMessageHandlerFunc;

        /// <summary>
        /// Chains to the full constructor with no handler factory, so requests go through the
        /// shared client.
        /// </summary>
        public OnlineJsonDataProvider(ICommFuncCallerEx commFuncCaller, IAuthLogger logger, IActivityLogWrapper activityLogWrapper):this(commFuncCaller, logger, activityLogWrapper, null)
        {

        }

        public OnlineJsonDataProvider(ICommFuncCallerEx commFuncCaller, IAuthLogger logger, IActivityLogWrapper activityLogWrapper, Func<HttpMessageHandler> httpMessageHandlerFunc)
        {
            _commFuncCaller = commFuncCaller;
            _logger = logger;
            _activityLogWrapper = activityLogWrapper;
            _httpMessageHandlerFunc = httpMessageHandlerFunc;
        }

        public async Task<string> GetDataAsync(string accountID, CancellationToken cancelToken = default)
        {
            if (!_commFuncCaller.IsInternet())
            {
                throw new InternetConnectivityException();
            }

            bool isGetRelatedAccountsRequest = typeof(T) == typeof(MChildAccountGAB);
            var restApiBaseUrl = _commFuncCaller.GetRestApiBaseUrl();
            var restMethod = isGetRelatedAccountsRequest ? "related-accounts" : "affiliations";
            // For example, accountID "123" with T as MChildAccountGAB gives
            // ".../global-account-browse/related-accounts?id=123".
            string url = $"{restApiBaseUrl}/api/v1/gateway-webapi/vaultcrm/global-account-browse/{restMethod}?id={accountID}";
            
            string jsonText = null;
            using (var hrm = new HttpRequestMessage(HttpMethod.Get, url))
            {
                IAuthProvider authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
                hrm.Headers.Add("X-Vault-Session", authProvider.SessionId);
                hrm.Headers.Add("X-Vault-Endpoint", authProvider.Vault?.XVaultEndPoint);
                hrm.Headers.Add("capabilityLevel", "3");

                hrm.Content = new StringContent(string.Empty, Encoding.UTF8, "application/json");

                var httpClient = _httpMessageHandlerFunc != null ?
                                new HttpClient(_httpMessageHandlerFunc()) :
                                HttpClientInstanceAuto.Instance;

                //Combine CancellationToken from parameter and from timeout, so either one would cancel the request
                var cancelTokenCombined = CancellationTokenSource.CreateLinkedTokenSource(
                                            new CancellationTokenSource(DATA_LOAD_TIMEOUT * 1000).Token,
                                            cancelToken).Token;
                // Cancellation by either the caller's token or the 40-second timeout ends
                // SendAsync with a TaskCanceledException.
                using (var response = await httpClient.SendAsync(hrm, cancelTokenCombined))
                {
                    // If the response is null, jsonText stays null and the method returns null.
                    if (response != null)
                    {
                        response.EnsureSuccessStatusCode();
                        using (var dataStream = await response.Content.ReadAsStreamAsync())
                        using (var dataReader = new StreamReader(dataStream, Encoding.UTF8))
                        {
                            jsonText = await dataReader.ReadToEndAsync();
                        }
                    }
                }
            }
            return jsonText;
        } 
    }
}
