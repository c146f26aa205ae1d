/*
 * Exposes the territory queries as static methods and forwards each call to one shared agent
 * object. The default agent is a RepoTerritoryAgent, and SetAgent_OnlyUsedByUnitTestModule swaps
 * it for every caller in the process. Because the field is static, a replaced agent stays in place
 * until it is set again.
 */
using SQLite;
using SeltaVo.Model;

namespace SeltaVo.Repository;

public class RepoTerritory
{
    /// <summary>
    /// Shared by all callers, so one swap affects every later call in the process, from any thread.
    /// </summary>
    private static IRepoTerritoryAgent _agent = new RepoTerritoryAgent();

    private static IRepoTerritoryAgent toAgent()
    {
        return _agent;
    }

    /// <summary>
    /// Nothing restores the default agent, so whatever installs a replacement must put the original
    /// back itself.
    /// </summary>
    public static void SetAgent_OnlyUsedByUnitTestModule(IRepoTerritoryAgent unitTestAgent)
    {
        _agent = unitTestAgent;
    }

    public static List<ITerritoryObject> getRootTerritoryWithChildren(string TerritoryName)
    {
        return toAgent().getRootTerritoryWithChildren(TerritoryName);
    }

    public static List<ITerritoryObject> GetAccountUserTerrs(string accountId, bool bIncludeChildTerr = false)
    {
        return toAgent().GetAccountUserTerrs(accountId, bIncludeChildTerr);
    }

    public static List<ITerritoryObject> GetAccountTerritoriesForUser(string accountId, bool bIncludeChildTerr = false)
    {
        return toAgent().GetAccountTerritoriesForUser(accountId, bIncludeChildTerr);
    }

    public static List<ITerritoryObject> GetUserTerritories(bool bIncludeChildTerr = false)
    {
        return toAgent().GetUserTerritories(bIncludeChildTerr);
    }

    public static Dictionary<string, string> getAccountTerritories()
    {
        return toAgent().getAccountTerritories();
    }

    public static List<string> getAccountTerritories(string accountId)
    {
        return toAgent().getAccountTerritories(accountId);
    }

    public static List<ITerritoryObject> GetAllUserTerritoriesSortedByLevels()
    {
        return toAgent().GetAllUserTerritoriesSortedByLevels();
    }

    public static HashSet<MUser> getUsersUnderCurrentUser(MUser currentLoginUser)
    {
        return toAgent().getUsersUnderCurrentUser(currentLoginUser);
    }

    public static HashSet<string> getUsersForAccountTerritories(string accountId)
    {
        return toAgent().getUsersForAccountTerritories(accountId);
    }

    /// <summary>
    /// Forwards to the agent's Clear. With the default agent, that goes to
    /// RepoTerritoryWorker.Clear.
    /// </summary>
    public static void Clear()
    {
        toAgent().Clear();
    }

    public static Repository.TerritoryManagement.ITerritoryQueryService QueryService
    {
        get
        {
            return toAgent().QueryService;
        }
    }
}
