/*
 * Builds the SQL text and the object and table names used for territory queries, against
 * territory__v, user_territory__v and account_territory__v. Methods tied to the current user read
 * the user id or role id from the metadata provider each time they build text. These methods only
 * return strings; callers run them. Some return whole statements, and others return fragments that
 * the caller must add to its own SQL.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;

namespace SeltaVo.Repository.TerritoryManagement;

public class TerritoryQueryService : ITerritoryQueryService
{
    /// <summary>
    /// Resolved once when the service is built, while user info is read again on each call.
    /// </summary>
    readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public string GetTerritoryObjectName()
    {
        return "territory__v";
    }

    public string GetUserTerritoryObjectName()
    {
        return "user_territory__v";
    }

    public string GetAccountTerritoryObjectName()
    {
        return "account_territory__v";
    }

    public string GetTerritoryIdFieldName()
    {
        return "territory__v";
    }

    public string GetUserTerritoryBTableName()
    {
        return "user_territory__v_b";
    }

    public string GetAccountTerritoryBTableName()
    {
        return "account_territory__v_b";
    }

    public string GetTerritoryQueryText(bool sortByName = false)
    {
        return "Select id, name__v, api_name__v, parent_territory__v from territory__v" + (sortByName ? " Order by name__v" : string.Empty);
    }

    public string GetChildTerritoriesQueryText(string territoryId)
    {
        return "SELECT id, name__v, api_name__v "
                + " FROM territory__v WHERE parent_territory__v = '" + territoryId + "' ORDER BY name__v";
    }

    public string GetUserTerritoriesQueryText()
    {
        // When there is no user info, the id becomes empty, so the query matches only rows whose
        // user__v is an empty string. Only active__v assignments are returned.
        return "Select territory__v, territory__v.name__v, territory__v.api_name__v, territory__v.description__v, territory__v.parent_territory__v From user_territory__v, territory__v" +
            " Where user__v='" + _metadataProvider.GetUserInfo()?.userId + "' and territory__v = territory__v.id and user_territory__v.status__v = 'active__v'";
    }

    public string GetUserTerrtoriesOrderedQueryText()
    {
        return "Select a.id, a.territory__v, b.name__v From user_territory__v a,territory__v b" +
            " Where a.status__v = 'active__v' And a.user__v='" + _metadataProvider.GetUserInfo()?.userId + "' and b.id=a.territory__v Order By b.parent_territory__v, b.name__v";
    }

    public string GetAllUserTerritoriesSortedByLevelsQryTxt()
    {
        // A recursive CTE walks the hierarchy from the roots, where the parent is empty or null,
        // at level 0. Each child path is its parent's path plus "-" and its name. Sorting by
        // treepath lists each territory straight after its ancestors, for example "East", then
        // "East-Boston", then "West". Only territories the current user is actively assigned to
        // are returned.
        return "WITH tree(id, parent_territory__v, LEVEL, name__v, api_name__v, treepath) "
               + "AS ( "
               + "SELECT id, parent_territory__v, 0 AS LEVEL, name__v, api_name__v, name__v AS treepath FROM territory__v WHERE length(parent_territory__v) = 0 OR parent_territory__v IS NULL "
               + "UNION ALL "
               + "SELECT c2.id, c2.parent_territory__v, tree.level + 1, c2.name__v, c2.api_name__v, tree.treepath || '-' || c2.name__v FROM territory__v c2 "
               + "INNER JOIN tree ON tree.id = c2.parent_territory__v "
               + ") "
               + "SELECT a.territory__v, b.name__v, b.api_name__v FROM tree b, user_territory__v a "
               + "Where a.status__v = 'active__v' And a.user__v = '" + _metadataProvider.GetUserInfo()?.userId + "' and b.id = a.territory__v "
               + "Order By b.treepath, b.name__v";
    }
    /// <summary>
    /// parentIds must already include the brackets, for example "('a','b')", unlike
    /// GetTerritoriesByIdsQryText, which adds them itself.
    /// </summary>
    public string GetChildForMultipleParentTerritories(string parentIds)
    {
        return "Select id, name__v, api_name__v From territory__v Where parent_territory__v in " + parentIds;
    }
    public string GetAccountTerritoriesQryText()
    {
        return "Select account__v, territory__v From account_territory__v";
    }

    public string GetTerritoriesForAccountQryText(string accountId)
    {
        return "Select account__v, territory__v From account_territory__v WHERE account__v = '" + accountId + "'";
    }

    public string GetTerritoriesByIdsQryText(string ids)
    {
        // ids must be a list of quoted values separated by commas, for example "'a','b'", because
        // only the brackets are added here.
        return "Select id, name__v From territory__v Where id In (" + ids + ") ";
    }

    /// <summary>
    /// Returns a FROM fragment that starts with a space and goes after a caller's SELECT list. The
    /// last join to user__sys is an inner join, so only rows whose user__v matches a user__sys id
    /// are kept.
    /// </summary>
    public string GetTerritoryAndUserTerritoryJoinQryText()
    {
        return " FROM " + GetTerritoryObjectName() + " LEFT OUTER JOIN " + GetUserTerritoryObjectName() + " ON " +
            GetTerritoryObjectName() + ".id" + " = " + GetUserTerritoryObjectName() + "." + GetTerritoryIdFieldName()
            + " " + "JOIN user__sys ON user__sys.id = user_territory__v.user__v";
    }

    public string GetUserTerritoriesMappingQryText()
    {
        return "Select user_territory__v.user__v, territory__v.api_name__v From user_territory__v, territory__v" +
            " where user_territory__v.territory__v = territory__v.id order by user_territory__v.user__v, territory__v.name__v";
    }
    /// <summary>
    /// Matches groups tied to the user's role, where the type check ignores case through Upper, or
    /// tied to any territory assigned to the user. A missing user info gives empty ids.
    /// </summary>
    public string GetGroupIdFromRoleOrTerritoryQryText()
    {
        string roleId = _metadataProvider.GetUserInfo()?.roleId ?? string.Empty;
        string currentUserId = _metadataProvider.GetUserInfo()?.userId ?? string.Empty;
        return string.Format(
               "select distinct id from group1 where " +
               "(RelatedId = '{0}' and Upper(Type) in ('ROLE', 'ROLEANDSUBORDINATES')) or " +
               "(RelatedId in (select distinct territory__v from user_territory__v where user__v = '{1}'))",
               roleId,
               currentUserId);
    }

    /// <summary>
    /// The returned AND fragment keeps a literal {1} placeholder for the user id, so a caller must
    /// put it through string.Format with the user id as argument 1 before running it. It compares
    /// territory__v against territory names, not ids.
    /// </summary>
    public string GetFullTextSearchTerritoryQueryText()
    {
        return @" AND territory__v IN (
            SELECT
                territory__v.name__v
            FROM
                user_territory__v,
                territory__v
            WHERE
                user__v = '{1}'
                AND user_territory__v.territory__v = territory__v.id
            ORDER BY
                territory__v.name__v ASC
        ) ";
    }
}
