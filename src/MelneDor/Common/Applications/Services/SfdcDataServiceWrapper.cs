/*
 * Runs raw and continuation queries against a vault data service and turns failures into a
 * notification instead of an exception. Both query methods pass a delegate to GetQueryResultAsync,
 * which logs exceptions and calls the registered error handler when the query throws or returns
 * null, then returns null. Init must be called first for that handler to be reached.
 */
using CommonServiceLocator;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using MelneDor.Common.Wrappers;

namespace MelneDor.Common.Applications.Services;

using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Models;

public class SfdcDataServiceWrapper : ISfdcDataServiceWrapper
{
    private IServerError _errorHandler;
    private ILogWrapper _logger;

    public SfdcDataServiceWrapper(ILogWrapper logger)
    {
        _logger = logger;
    }
    
    public void Init(IServerError errorHandler)
    {
        _errorHandler = errorHandler;
    }

    /// <summary>
    /// Resolved from the service locator on every access, so each query uses whatever factory is
    /// registered at that moment.
    /// </summary>
    private IVaultDataService SfdcDataService => ServiceLocator.Current.GetInstance<IVaultDataServiceFactory>().GetVaultDataService();

    public async Task<QueryResult<JToken>> QueryAsync(string qry)
    {
        return await GetQueryResultAsync(async () => await SfdcDataService.QueryAsyncRaw(qry));
    }

    public async Task<QueryResult<JToken>> QueryContinuationAsync(string nextRecordsUrl)
    {
        return await GetQueryResultAsync(async () => await SfdcDataService.QueryContinuationAsync(nextRecordsUrl));
    }

    private async Task<QueryResult<T>> GetQueryResultAsync<T>(Func<Task<QueryResult<T>>> query)
    {
        try
        {
            var result = await query();
            if (result == null)
            {
                HandleServerError();
            }

            return result;
        }
        catch (Exception e)
        {
            _logger?.Error(e);
            HandleServerError();
        }
        return null;
    }

    private void HandleServerError()
    {
        _errorHandler?.OnServerError();
    }
}
