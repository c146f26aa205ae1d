/*
 * Contract for fetching an account's data asynchronously as a JSON string, with an optional
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SeltaVo.Model.GlobalAccounts
{
    public interface IJSONDataProvider<T> where T : SObject, new()
    {
        Task<string> GetDataAsync(string accountID, CancellationToken cancelToken = default(CancellationToken));        
    }
}
