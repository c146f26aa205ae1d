/*
 * The default IRepoTerritoryAgent: each member forwards its arguments unchanged to the static
 * method of the same name on RepoTerritoryWorker and returns that result. It adds no logic of its
 * own. Because it is an instance behind an interface, RepoTerritory can replace it, while the
 * worker's static code stays as it is. Any new territory query must be added to the interface, to
 * this forwarding class and to the facade together.
 */
using SeltaVo.Model;

namespace SeltaVo.Repository;

public class RepoTerritoryAgent : IRepoTerritoryAgent
{
    public List<ITerritoryObject> getRootTerritoryWithChildren(string TerritoryName)
    {
        return RepoTerritoryWorker.getRootTerritoryWithChildren(TerritoryName);
    }

    /// <summary>
    /// bIncludeChildTerr has no default here, unlike in the facade, so callers that use the agent
    /// directly must pass it.
    /// </summary>
    public List<ITerritoryObject> GetAccountUserTerrs(string accountId, bool bIncludeChildTerr)
    {
        return RepoTerritoryWorker.GetAccountUserTerrs(accountId, bIncludeChildTerr);
    }

    public List<ITerritoryObject> GetAccountTerritoriesForUser(string accountId, bool bIncludeChildTerr)
    {
        return RepoTerritoryWorker.GetAccountTerritoriesForUser(accountId, bIncludeChildTerr);
    }

    public List<ITerritoryObject> GetUserTerritories(bool bIncludeChildTerr)
    {
        return RepoTerritoryWorker.GetUserTerritories(bIncludeChildTerr);
    }

    public Dictionary<string, string> getAccountTerritories()
    {
        return RepoTerritoryWorker.getAccountTerritories();
    }

    public List<string> getAccountTerritories(string accountId)
    {
        return RepoTerritoryWorker.getAccountTerritories(accountId);
    }

    public List<ITerritoryObject> GetAllUserTerritoriesSortedByLevels()
    {
        return RepoTerritoryWorker.GetAllUserTerritoriesSortedByLevels();
    }

    public HashSet<MUser> getUsersUnderCurrentUser(MUser currentLoginUser)
    {
        return RepoTerritoryWorker.getUsersUnderCurrentUser(currentLoginUser);
    }

    public HashSet<string> getUsersForAccountTerritories(string accountId)
    {
        return RepoTerritoryWorker.getUsersForAccountTerritories(accountId);
    }

    public void Clear()
    {
        RepoTerritoryWorker.Clear();
    }

    public Repository.TerritoryManagement.ITerritoryQueryService QueryService
    {
        get
        {
            return RepoTerritoryWorker.QueryService;
        }
    }
}
