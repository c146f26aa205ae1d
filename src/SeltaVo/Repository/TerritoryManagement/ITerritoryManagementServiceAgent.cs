/*
 * Declares two linked contracts. An agent hands out a query service and builds territory objects
 * from id, name, API name, description and parent id. The query service returns object, table and
 * field names, plus query text for territories and their user and account assignments. The query
 * members return text, not results.
 */
using SeltaVo.Model;

namespace SeltaVo.Repository.TerritoryManagement
{
    public interface ITerritoryManagementServiceAgent
    {
        ITerritoryQueryService GetQueryService();
        ITerritoryObject CreateTerritoryObject(string id, string name, string apiName, string description, string parentTerritoryId);
    }

    public interface ITerritoryQueryService
    {
        string GetTerritoryObjectName();
        string GetUserTerritoryObjectName();
        string GetAccountTerritoryObjectName();

        /// <summary>
        /// B-table names are given separately from the object names above.
        /// </summary>
        string GetUserTerritoryBTableName();
        string GetAccountTerritoryBTableName();

        string GetTerritoryIdFieldName();

        /// <summary>
        /// sortByName defaults to false.
        /// </summary>
        string GetTerritoryQueryText(bool sortByName = false);
        string GetChildTerritoriesQueryText(string territoryId);

        string GetUserTerritoriesQueryText();

        string GetAllUserTerritoriesSortedByLevelsQryTxt();

        /// <summary>
        /// Parent ids arrive as a single string, not a collection.
        /// </summary>
        string GetChildForMultipleParentTerritories(string parentIds);

        string GetAccountTerritoriesQryText();

        string GetTerritoriesForAccountQryText(string accountId);

        string GetTerritoriesByIdsQryText(string ids);

        string GetUserTerritoriesMappingQryText();
        string GetTerritoryAndUserTerritoryJoinQryText();

        string GetGroupIdFromRoleOrTerritoryQryText();

        string GetUserTerrtoriesOrderedQueryText();

        string GetFullTextSearchTerritoryQueryText();
    }
}
