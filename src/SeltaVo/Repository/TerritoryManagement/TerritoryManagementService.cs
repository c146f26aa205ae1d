/*
 * Static facade for territory-management services. Each call forwards to one shared agent, and
 * that agent can be replaced process-wide for tests. Any replacement stays in place until it is
 * set again.
 */
using SeltaVo.Model;

namespace SeltaVo.Repository.TerritoryManagement;

public class TerritoryManagementService
{
    private static ITerritoryManagementServiceAgent _agent = new TerritoryManagementServiceAgent();

    private static ITerritoryManagementServiceAgent toAgent()
    {
        return _agent;
    }

    public static void SetAgent_OnlyUsedByUnitTestModule(ITerritoryManagementServiceAgent unitTestAgent)
    {
        _agent = unitTestAgent;
    }

    public static ITerritoryQueryService GetQueryService()
    {
        return toAgent().GetQueryService();
    }

    /// <summary>
    /// The parent id is passed through to the agent as it is; this facade checks nothing.
    /// </summary>
    public static ITerritoryObject CreateTerritoryObject(string id, string name, string apiName, string description, string parentTerritoryId)
    {
        return toAgent().CreateTerritoryObject(id, name, apiName, description, parentTerritoryId);
    }
}
