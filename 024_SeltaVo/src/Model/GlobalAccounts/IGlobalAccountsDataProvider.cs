using System.Collections.Generic;
using System.Threading.Tasks;

namespace SeltaVo.Model.GlobalAccounts
{
    public enum DataFetchStatus {Success, Failure, NoInternetConnection, Cancelled, Truncated }

    public interface IGlobalAccountsDataProvider<T> where T : SObject, new()
    {
        Task<(DataFetchStatus status, List<T> data)> FetchAsync(string accountID);        
        void CancelDataFetch();
    }
}
