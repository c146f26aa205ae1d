/*
 * Looks up the account-territory record (tsf__v) or the child-account territory record
 * (childaccount_tsf__v) for one territory name and one account id. Each method builds a select
 * list, then a where clause on the deleted flag, the account and the territory name, runs the
 * query, and returns the first row or null. When the account object has a mobile_id__v field, the
 * account is loaded first so that rows keyed by either its server id or its mobile id match. The
 * two tsf__v methods differ only in where the select list comes from.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;

using SQLite;

namespace SeltaVo.Repository;

public class RepoTSF
{
    private static IMetadataProvider MetadataProvider { get { return CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>(); } }

    /// <summary>
    /// Returns null at once when either argument is null or empty, before any query runs.
    /// </summary>
    public static MTSF GetTSFRow(string terrName, string acctId)
    {
        if (string.IsNullOrEmpty(terrName) || string.IsNullOrEmpty(acctId)) return null;

        // Go to DB and try to get a TSF row
        IDataService ds = DataServiceFactory.GetInstance();
        ds.ObjectName = "tsf__v";
        ds.SelectFields = new HashSet<string>();
        // The select list comes from the properties declared directly on MTSF, so fields that
        // exist only on the object and not on the class are not loaded.
        var propertyInfos = System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(MTSF)).DeclaredProperties;

        foreach (System.Reflection.PropertyInfo pInfo in propertyInfos)
        {
            ds.SelectFields.Add(pInfo.Name);
        }
        // Rows can be keyed by either id form, so both are matched when the schema has
        // mobile_id__v.
        if (MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
        {
            MAccount account = DataServiceUtils.GetObjectFromId("account__v", acctId, new List<String>() { "mobile_id__v", "id" }) as MAccount;
            // When the account is not found or has no mobile id, the method falls back to matching
            // the id exactly as the caller passed it.
            if (account != null && !String.IsNullOrEmpty(account.mobile_id__v))
            {
                ds.WhereClause = "IsDeleted = 'false' and (account__v = '" + account.id + "' or account__v = '" + account.mobile_id__v + "') AND territory_name__v = '" + StringUtils.Escape(terrName) + "'";
            }
            else
            {
                ds.WhereClause = "IsDeleted = 'false' and account__v = '" + StringUtils.Escape(acctId) + "' AND territory_name__v = '" + StringUtils.Escape(terrName) + "'";
            }
        }
        else
        {
            ds.WhereClause = "IsDeleted = 'false' and account__v = '" + StringUtils.Escape(acctId) + "' AND territory_name__v = '" + StringUtils.Escape(terrName) + "'";
        }
        ds.Execute(true);

        IList<SObject> res = ds.GetSObjects();

        // The query has no ORDER BY, so when several rows match, which one comes first depends on
        // the data service. The as-cast gives null when that row is not an MTSF.
        if (res.Count > 0)
        {
            return res[0] as MTSF;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same lookup as GetTSFRow, but it selects every field in the object's describe, custom fields
    /// included.
    /// </summary>
    public static MTSF GetTSFRowWithCustomFields(string terrName, string acctId)
    {
        if (string.IsNullOrEmpty(terrName) || string.IsNullOrEmpty(acctId)) return null;

        // Go to DB and try to get a TSF row
        IDataService ds = DataServiceFactory.GetInstance();
        ds.ObjectName = "tsf__v";
        ds.SelectFields = new HashSet<string>();
        var metaData = MetadataProvider;
        DescribeObjectResult doRes = metaData.GetDescribeObjectResult("tsf__v");
        // Returns null when no describe result exists for tsf__v, because there is then no field
        // list to select.
        if (doRes == null) return null;
        foreach (Field field in doRes.Fields)
        {
            ds.SelectFields.Add(field.Name);
        }

        if (metaData.DoesFieldExist("account__v", "mobile_id__v"))
        {
            MAccount account = DataServiceUtils.GetObjectFromId("account__v", acctId, new List<String>() { "mobile_id__v", "id" }) as MAccount;
            if (account != null && !String.IsNullOrEmpty(account.mobile_id__v))
            {
                ds.WhereClause = "IsDeleted = 'false' and (account__v = '" + account.id + "' or account__v = '" + account.mobile_id__v + "') AND territory_name__v = '" + StringUtils.Escape(terrName) + "'";
            }
            else
            {
                ds.WhereClause = "IsDeleted = 'false' and account__v = '" + StringUtils.Escape(acctId) + "' AND territory_name__v = '" + StringUtils.Escape(terrName) + "'";
            }
        }
        else
        {
            ds.WhereClause = "IsDeleted = 'false' and account__v = '" + StringUtils.Escape(acctId) + "' AND territory_name__v = '" + StringUtils.Escape(terrName) + "'";
        }
        ds.Execute(true);

        IList<SObject> res = ds.GetSObjects();

        if (res.Count > 0)
        {
            return res[0] as MTSF;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same id-matching rule, applied to child accounts, but it loads only id, name__v and
    /// object_type__v.
    /// </summary>
    public static MChildAccountTSF GetChildAccountTSFRow(string terrName, string childAccountId)
    {
        if (string.IsNullOrEmpty(terrName) || string.IsNullOrEmpty(childAccountId)) return null;

        IDataService dataService = DataServiceFactory.GetInstance();
        dataService.ObjectName = "childaccount_tsf__v";
        dataService.SelectFields = new HashSet<string> { "id", "name__v", "object_type__v" };

        if (MetadataProvider.DoesFieldExist("child_account__v", "mobile_id__v"))
        {
            MChildAccount childAccount = DataServiceUtils.GetObjectFromId("child_account__v", childAccountId, new List<String>() { "mobile_id__v", "id" }) as MChildAccount;
            if (childAccount != null && !String.IsNullOrEmpty(childAccount.mobile_id__v))
            {
                dataService.WhereClause = "IsDeleted = 'false' and (child_account__v = '" + childAccount.id + "' or child_account__v = '" + childAccount.mobile_id__v + "') AND territory_name__v = '" + StringUtils.Escape(terrName) + "'";
            }
            else
            {
                dataService.WhereClause = "IsDeleted = 'false' and child_account__v = '" + StringUtils.Escape(childAccountId) + "' AND territory_name__v = '" + StringUtils.Escape(terrName) + "'";
            }
        }
        else
        {
            dataService.WhereClause = "IsDeleted = 'false' and child_account__v = '" + StringUtils.Escape(childAccountId) + "' AND territory_name__v = '" + StringUtils.Escape(terrName) + "'";
        }
        dataService.Execute(true);

        IList<SObject> res = dataService.GetSObjects();

        if (res.Count > 0)
        {
            return res[0] as MChildAccountTSF;
        }
        else
        {
            return null;
        }
    }
}
