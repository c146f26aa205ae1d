/*
 * Fetches the related records for one account and returns a status with the list. The list is null
 * on failure, cancellation or lost connection. An id the cache reports as cached is read from the
 * cache; any other id is fetched from the JSON data provider, and the raw response is then saved
 * to the cache. Either way, BuildResults parses the JSON into one list per account id, takes the
 * requested account's list and trims it to the optional maximum. CancelDataFetch cancels the
 * single token source, which is never replaced, and empties the cache.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.Auth;
using SeltaVo.Service;

namespace SeltaVo.Model.GlobalAccounts
{
    public class GlobalAccountsDataProvider<T> : IGlobalAccountsDataProvider<T> where T: SObject, new()
    {
        private CancellationTokenSource _cts = new CancellationTokenSource();

        private readonly IJSONDataProvider<T> _globalAccountDataProvider;

        private readonly IGlobalAccountsDataCache _dataCache;

        private readonly IActivityLogWrapper _activityLogWrapper;

        private readonly IAuthLogger _logger;

        /// <summary>
        /// Null means no limit on the number of records returned.
        /// </summary>
        private int? _maxRecordCount;

        public GlobalAccountsDataProvider(IJSONDataProvider<T> globalAccountDataProvider, IGlobalAccountsDataCache dataCache, IActivityLogWrapper activityLogWrapper, IAuthLogger logger, int? maxRecordCount = null)
        {
            _globalAccountDataProvider = globalAccountDataProvider;

            _dataCache = dataCache;

            _activityLogWrapper = activityLogWrapper;

            _logger = logger;

            _maxRecordCount = maxRecordCount;
        }

        public async Task<(DataFetchStatus status, List<T> data)> FetchAsync(string accountID)
        {
            DataFetchStatus status = DataFetchStatus.Success;
            List<T> results = null;
            // The cache is created on the first fetch and is tried again on later fetches while
            // creation keeps failing.
            if (!_dataCache.IsInitialized)
            {
                _dataCache.Intialize();
            }
            // On this path, query and parse errors become Failure and go to the auth logger, not
            // the activity log.
            if (_dataCache.IsCached(accountID))
            {
                try
                {
                    var response = _dataCache.Query(accountID);
                    results = BuildResults(accountID, ref status, response);
                }
                catch (Exception ex)
                {
                    status = DataFetchStatus.Failure;
                    _logger.WriteException("GlobalAccountsDataCache:FetchAsync", ex);
                }
            }
            else
            { 
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                try
                {
                    var response = await _globalAccountDataProvider.GetDataAsync(accountID, _cts.Token);
                    stopWatch.Stop();
                    // Checked after the await, so a cancel during the download discards the
                    // response and nothing is cached.
                    if (!_cts.IsCancellationRequested)
                    {
                        results = BuildResults(accountID, ref status, response);
                        // Runs only after BuildResults succeeds, so an unparsable response is
                        // never cached. The full response is saved, not the trimmed list, so each
                        // later cache read trims it again.
                        _dataCache.Save(accountID, response);
                        // For example, 12 records in 3.456 s logs "Received 12 records for Acct X
                        // in 3.5 sec"; the invariant culture keeps the decimal point.
                        _activityLogWrapper.WriteToActivityLog("GlobalAccountBrowse", typeof(T).Name, $"Received {results.Count} records for Acct {accountID} in {stopWatch.Elapsed.TotalSeconds.ToString("F1", CultureInfo.InvariantCulture)} sec");
                    }
                    else
                    {
                        status = DataFetchStatus.Cancelled;
                    }
                }
                catch (InternetConnectivityException)
                {
                    // Sets the status only; nothing is written to either log.
                    status = DataFetchStatus.NoInternetConnection;
                }
                catch (Exception ex)
                {
                    // Parse errors, a missing account id and the invalid-response exception all
                    // end up here with their message.
                    status = DataFetchStatus.Failure;
                    _activityLogWrapper.WriteToActivityLog("GlobalAccountBrowse", typeof(T).Name, "Failed to retrieve data for Acct " + accountID, ex.Message);
                }
            }

            return (status, results);
        }

        private List<T> BuildResults(string accountID, ref DataFetchStatus status, string jsonData)
        {
            // The indexer throws KeyNotFoundException when the response has no entry for
            // accountID, and FetchAsync turns that into Failure.
            var accountData = ParseDataResponse(JObject.Parse(jsonData))[accountID];
            // With a maximum of 100 and 130 records, RemoveRange(100, 30) keeps the first 100 and
            // sets Truncated. Otherwise the caller's status is left unchanged.
            if (_maxRecordCount.HasValue && accountData.Count > _maxRecordCount.Value)
            {
                status = DataFetchStatus.Truncated;
                accountData.RemoveRange(_maxRecordCount.Value, accountData.Count - _maxRecordCount.Value);
            }
            return accountData;
        }

        public void CancelDataFetch()
        {
            // The token source stays cancelled for the rest of this instance's life.
            _cts.Cancel();
            if (_dataCache.IsInitialized)
            {
                // Removes every stored row and clears the set, so no account counts as cached
                // afterwards.
                _dataCache.Delete();
            }
        }

        private static Dictionary<string, List<T>> ParseDataResponse(JObject jObject)
        {
            var accountsData = new Dictionary<string, List<T>>();
            var globalDataResponse = GlobalDataResponse<T>.CreateFromJSON(jObject);
            if (globalDataResponse.IsSuccess)
            {
                 foreach (var record in globalDataResponse.Data)
                 {
                     // If an account id appears twice in the response, the later record's list
                     // replaces the earlier one.
                     accountsData[record.Account_id] = record.RelatedData;
                 }
            }
            else
            {
                // A response not marked as success becomes an exception, which the callers in
                // FetchAsync report as Failure.
                throw new InvalidDataException("Invalid data response");
            }

            return accountsData;
        }
    }
}
