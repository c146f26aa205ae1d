using System.Collections.Generic;
using System.Threading.Tasks;

namespace SeltaVo.Model.GlobalAccounts
{
    public enum DataFetchStatus {Success, Failure, NoInternetConnection, Cancelled, Truncated,
        // Names the views and view models read: a fetch with no account id or with no records,
        // a truncated (capped) result and a failed fetch.
        MissingId,
        // A fetch that found no records reports Success with an empty list (GlobalAccountsDataProvider).
        Empty_Results = Success,
        SuccessTruncated = Truncated, Incomplete = Truncated,
        Error = Failure, FailureServiceError = Failure }

    public interface IGlobalAccountsDataProvider<T> where T : SObject, new()
    {
        Task<(DataFetchStatus status, List<T> data)> FetchAsync(string accountID);        
        void CancelDataFetch();
    }
}
