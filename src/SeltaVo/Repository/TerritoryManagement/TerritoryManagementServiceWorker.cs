/*
 * Creates territory services and objects. It gives out a new TerritoryQueryService on every call
 * and builds MTerritory instances from plain values.
 */
using SeltaVo.Metadata;
using SeltaVo.Model;

namespace SeltaVo.Repository.TerritoryManagement;

public class TerritoryManagementServiceWorker
{
    public static ITerritoryQueryService GetQueryService()
    {
        // A new instance on each call, so callers do not share a query service here.
        return new TerritoryQueryService();
    }

    public static ITerritoryObject CreateTerritoryObject(string id, string name, string apiName, string description, string parentTerritoryId)
    {
        var result =  new MTerritory()
        {
            id = id,
            name__v = name,
            api_name__v = apiName,
            description__v = description
        };
        // The parent is set through SetParentId rather than an initializer property.
        result.SetParentId(parentTerritoryId);

        return result;
    }   
}
