/*
 * Contract for a cache of JSON text kept per account id, with setup, save, query, lookup and
 * delete calls.
 */
namespace SeltaVo.Model.GlobalAccounts
{
    public interface IGlobalAccountsDataCache
    {
        void Intialize();        
        void Save(string accountID, string jsonData);        
        string Query(string accountID);
        void Delete();
        bool IsInitialized { get; }
        bool IsCached(string accountID);
    }
}
