/*
 * Runs queries asynchronously and returns JSON token results. QueryContinuationAsync fetches a
 * later page from a next-records URL, and Init takes the IServerError handler.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MelneDor.Common.Applications.Interfaces.Models;

namespace MelneDor.Common.Applications.Services
{
    public interface ISfdcDataServiceWrapper
    {
        void Init(IServerError errorHandler);
        Task<QueryResult<JToken>> QueryAsync(string qry);
        Task<QueryResult<JToken>> QueryContinuationAsync(string nextRecordsUrl);
    }
}
