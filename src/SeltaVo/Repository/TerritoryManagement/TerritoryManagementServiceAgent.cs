/*
 * Default agent: forwards both calls unchanged to the static TerritoryManagementServiceWorker
 * methods, so the facade can swap in another implementation.
 */
using SeltaVo.Model;

namespace SeltaVo.Repository.TerritoryManagement;

public class TerritoryManagementServiceAgent : ITerritoryManagementServiceAgent
{
    public ITerritoryQueryService GetQueryService()
    {
        return TerritoryManagementServiceWorker.GetQueryService();
    }

    public ITerritoryObject CreateTerritoryObject(string id, string name, string apiName, string description, string parentTerritoryId)
    {
        return TerritoryManagementServiceWorker.CreateTerritoryObject(id, name, apiName, description, parentTerritoryId);
    }
}
