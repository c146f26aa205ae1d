/*
 * Declares territory lookups for the current user, for accounts and for users below a given user.
 * Results come back as territory objects, id lists or sets, and boolean flags choose whether child
 * territories are included.
 */
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Repository.TerritoryManagement;

namespace SeltaVo.Repository
{
    public interface IRepoTerritoryAgent
    {
        List<ITerritoryObject> getRootTerritoryWithChildren(string TerritoryName);
        List<ITerritoryObject> GetAccountUserTerrs(string accountId, bool bIncludeChildTerr);
        List<ITerritoryObject> GetAccountTerritoriesForUser(string accountId, bool bIncludeChildTerr);
        List<ITerritoryObject> GetUserTerritories(bool bIncludeChildTerr);
        /// <summary>
        /// The overload without an account returns a string-to-string dictionary; the one below
        /// returns a list for a single account.
        /// </summary>
        Dictionary<string, string> getAccountTerritories();

        List<string> getAccountTerritories(string accountId);

        List<ITerritoryObject> GetAllUserTerritoriesSortedByLevels();
        HashSet<MUser> getUsersUnderCurrentUser(MUser currentLoginUser);
        HashSet<string> getUsersForAccountTerritories(string accountId);
        void Clear();

        ITerritoryQueryService QueryService { get; }
    }
}
