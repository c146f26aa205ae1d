/*
 * Builds SQL filter text for suggestion__v records and loads suggestions, with their tags, account
 * and record type, through the data service. The loads serve the home page, its right panel, the
 * account overview panels, the detail page and smart links. GetSuggestionsCommonQuery is the hub:
 * it joins the active-suggestion conditions for whichever fields the metadata defines and stores
 * them in share_query. It then runs raw SQL lookups that read share_query and turn restricted
 * suggestions into an "id not in (...)" exclusion. Callers append their own conditions to that
 * text and pass it to GetSuggestions, which runs the query on a worker thread, and caller-supplied
 * ids have single quotes doubled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaVo.Model;
using AutoMapper;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Linq;
using System.Text;
using SeltaVo.Constants;
using SeltaVo.Database;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Service;
using SeltaVo.Utils;

namespace SeltaVo.Repository
{
    /// <summary>
    /// All members are static, so the two query fields below are shared by every caller and every
    /// thread.
    /// </summary>
    internal class RepoSuggestions
    {
        /// <summary>
        /// Holds the last full filter built by GetSuggestionsCommonQuery, exclusions included;
        /// Clear empties it.
        /// </summary>
        private static string common_query = String.Empty;
        /// <summary>
        /// Holds only the active-suggestion conditions, without the exclusion lists; the raw SQL
        /// builders embed it, so it must be assigned before they run.
        /// </summary>
        private static string share_query = String.Empty;
        /// <summary>
        /// Resolved from the service locator on every access rather than cached.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public static void Clear()
        {
            // Only common_query is reset; share_query keeps its value until
            // GetSuggestionsCommonQuery runs again.
            common_query = String.Empty;
        }

        public static MSuggestion GetSuggestionForSmartLink(string suggestionId)
        {
            // A null or empty id returns null without querying.
            if (String.IsNullOrEmpty(suggestionId))
            {
                return null;
            }
            MSuggestion result = null;
            // Filters by id alone, so unlike the detail-page lookup this skips the common active,
            // expiry and restriction conditions. Doubling quotes turns an id like O'1 into 'O''1'.
            string query = String.Format("id = '{0}'", suggestionId?.Replace("'", "''"));
            // Blocks the caller until the load finishes; running the async call inside Task.Run
            // keeps its continuation off the caller's synchronization context.
            var suggestions = Task.Run(async () => await GetSuggestions(query)).Result;
            if (suggestions is not null && suggestions.Count > 0)
            {
                result = suggestions.FirstOrDefault();
            }
            return result;
        }

        public static async Task<IList<MSuggestion>> GetAllSuggestionsForHomePage()
        {
            var queryBuild = new StringBuilder();
            queryBuild.Append(GetSuggestionsCommonQuery());
            // The home-page exclusion is added only when the metadata defines that field; the
            // length check avoids a leading "and" when the common filter is empty.
            if (MetadataProvider.GetFieldDefn("suggestion__v", SuggestionAttributes.NO_HOMEPAGE, true) != null)
            {
                if (queryBuild.Length == 0)
                {
                    queryBuild.Append(String.Format(" no_homepage__v = 'false' "));
                }
                else
                {
                    queryBuild.Append(String.Format(" and no_homepage__v = 'false' "));
                }
            }
            var result = await GetSuggestions(queryBuild.ToString());
            // Returns a new list holding the loaded suggestions.
            return result.Select(x => x).ToList();
        }

        public static async Task<Dictionary<string, IList<MSuggestion>>> GetAllSuggestionsDictionaryForHomePage()
        {
            Dictionary<string, IList<MSuggestion>> ret = null;
            IList<MSuggestion> suggestions = await GetAllSuggestionsForHomePage();
            if (suggestions is null)
            {
                return null;
            }
            // Example: object types T1, T2, T1 give two entries, T1 with two suggestions and T2
            // with one, each list in load order.
            var group = suggestions.GroupBy(s => s.object_type__v ?? String.Empty);
            if (group is not null)
            {
                // An empty suggestion list yields an empty dictionary rather than null; null is
                // returned only when the load itself returns null.
                ret = new Dictionary<string, IList<MSuggestion>>();

                foreach (var item in group)
                {
                    // Add throws on a duplicate key, but GroupBy yields each key once. A null
                    // object_type__v is grouped under an empty key.
                    ret.Add(item.Key, item.ToList().Select(x => x).ToList());
                }
            }
            return ret;
        }

        public static async Task<IList<MSuggestion>> GetSuggestionsForHomePageRightPanel(string recordTypeID)
        {
            var queryBuild = new StringBuilder();
            queryBuild.Append(GetSuggestionsCommonQuery());
            // Same home-page condition as GetAllSuggestionsForHomePage.
            if (MetadataProvider.GetFieldDefn("suggestion__v", SuggestionAttributes.NO_HOMEPAGE, true) != null)
            {
                if (queryBuild.Length == 0)
                {
                    queryBuild.Append(String.Format(" no_homepage__v = 'false' "));
                }
                else
                {
                    queryBuild.Append(String.Format(" and no_homepage__v = 'false' "));
                }
            }
            // Narrows to one record type; for example, recordTypeID R1 appends object_type__v =
            // 'R1'.
            queryBuild.Append(String.Format(" and object_type__v = '{0}' ", recordTypeID?.Replace("'", "''")));
            return await GetSuggestions(queryBuild.ToString());
        }

        public static async Task<IList<MSuggestion>> GetSuggestionsForAccountOverviewPageSuggestionPanel(string accountID)
        {
            string where = GetSuggestionsCommonQuery();
            // Looked up on every call; this panel shows the account's suggestions except those of
            // the insight record type.
            string insightRecordTypeID = GetSuggestionInsightRecordTypeId();
            // The account and type conditions are joined with "and" only when the common filter
            // produced text.
            if (!String.IsNullOrEmpty(where))
            {
                where += String.Format(" and account__v = '{0}' and object_type__v <> '{1}' ", accountID?.Replace("'", "''"), insightRecordTypeID);
            }
            else
            {
                where = String.Format(" account__v = '{0}' and object_type__v <> '{1}' ", accountID?.Replace("'", "''"), insightRecordTypeID);
            }
            return await GetSuggestions(where);
        }

        public static async Task<IList<MSuggestion>> GetSuggestionsForAccountOverviewPageInsightPanel(string accountID)
        {
            string where = GetSuggestionsCommonQuery();
            // Mirror of the suggestion panel: only suggestions whose type is the insight record
            // type.
            string insightRecordTypeID = GetSuggestionInsightRecordTypeId();
            if (!String.IsNullOrEmpty(where))
            {
                where += String.Format(" and account__v = '{0}' and object_type__v = '{1}' ", accountID?.Replace("'", "''"), insightRecordTypeID);
            }
            else
            {
                where = String.Format(" account__v = '{0}' and object_type__v = '{1}' ", accountID?.Replace("'", "''"), insightRecordTypeID);
            }
            return await GetSuggestions(where);
        }

        /// <summary>
        /// Finds the object_type__v row for suggestion__v with api name insight__v and returns its
        /// id, or an empty string when none is found; with several matches the first returned is
        /// used.
        /// </summary>
        private static string GetSuggestionInsightRecordTypeId()
        {
            string result = String.Empty;
            string where = String.Format("object_name__v = 'suggestion__v' and api_name__v = 'insight__v'");
            var service = DataServiceFactory.GetInstance();
            service.ObjectName = "object_type__v";
            service.SelectFields = new HashSet<string>() { "id", "name__v", "api_name__v" };
            service.WhereClause = where;
            service.ResultType = SObjectBuilder.GetModelType("object_type__v");
            service.Execute();
            var sobjects = service.GetSObjects();
            if (sobjects is not null && sobjects.Count > 0)
            {
                result = sobjects.First().id;
            }
            return result;
        }

        public static async Task<MSuggestion> GetSuggestionForSuggestionDetailPage(string suggestionID)
        {
            // Applies the common filters, so a suggestion that is expired, dismissed, completed or
            // restricted yields null here when those fields are defined.
            string where = GetSuggestionsCommonQuery();
            if (!String.IsNullOrEmpty(where))
            {
                where += String.Format(" and id = '{0}' ", suggestionID?.Replace("'", "''"));
            }
            else
            {
                where = String.Format(" id = '{0}' ", suggestionID?.Replace("'", "''"));
            }
            var result = await GetSuggestions(where);
            if (result is not null && result.Count > 0)
            {
                return result.First();
            }
            return null;
        }

        /// <summary>
        /// Each condition is added only if the metadata defines its field. The bare conditions are
        /// kept in share_query before the exclusion lookups run, because those lookups read it.
        /// Example: with IsDeleted and actioned__v defined and restricted ids a and b, the result
        /// is the two conditions joined by "and", followed by " and id not in ('a','b')".
        /// </summary>
        public static string GetSuggestionsCommonQuery()
        {
            string result = string.Empty;
            StringBuilder queryBuild = new StringBuilder();
            //IsDeleted
            if (MetadataProvider.GetFieldDefn("suggestion__v", "IsDeleted", true) != null)
            {
                queryBuild.Append(String.Format(" IsDeleted = 'false' "));
            }
            //expiration_date__v are optional - but need to check if exists
            if (MetadataProvider.GetFieldDefn("suggestion__v", SuggestionAttributes.EXPIRATION_DATE, true) != null)
            {
                if (queryBuild.Length == 0)
                {
                    // Keeps suggestions that have not expired. date('now') is SQLite's current UTC
                    // date as YYYY-MM-DD and is compared as text; a null or empty expiration means
                    // no expiry.
                    queryBuild.Append(String.Format(" (expiration_date__v >= date('now') or expiration_date__v is null or length(expiration_date__v) = 0) "));
                }
                else
                {
                    queryBuild.Append(String.Format(" and (expiration_date__v >= date('now') or expiration_date__v is null or length(expiration_date__v) = 0)  "));
                }
                // Nested here because it compares against expiration_date__v. Its leading "and"
                // always follows the expiration condition appended just above.
                if (MetadataProvider.GetFieldDefn("suggestion__v", SuggestionAttributes.POSTED_DATE, true) != null)
                {
                    queryBuild.Append(String.Format(" and (posted_date__v < expiration_date__v or expiration_date__v is null or length(expiration_date__v) = 0) "));
                }

            }
            //active suggestions only, exclude all actions taken on the suggestion as defined by following flags
            if (MetadataProvider.GetFieldDefn("suggestion__v", "actioned__v", true) != null)
            {
                if (queryBuild.Length == 0)
                {
                    queryBuild.Append(String.Format(" (actioned__v is null or  actioned__v < 1) "));
                }
                else
                {
                    queryBuild.Append(String.Format(" and (actioned__v is null or  actioned__v < 1) "));
                }
            }
            // Each flag below counts as set when its value is 1 or more, and null counts as not
            // set.
            if (MetadataProvider.GetFieldDefn("suggestion__v", "dismiss_count__v", true) != null)
            {
                if (queryBuild.Length == 0)
                {
                    queryBuild.Append(String.Format(" (dismiss_count__v is null or  dismiss_count__v < 1) "));
                }
                else
                {
                    queryBuild.Append(String.Format(" and (dismiss_count__v is null or  dismiss_count__v < 1) "));
                }
            }
            if (MetadataProvider.GetFieldDefn("suggestion__v", "dismissed__v", true) != null)
            {
                if (queryBuild.Length == 0)
                {
                    queryBuild.Append(String.Format(" (dismissed__v is null or  dismissed__v < 1) "));
                }
                else
                {
                    queryBuild.Append(String.Format(" and (dismissed__v is null or  dismissed__v < 1) "));
                }
            }
            if (MetadataProvider.GetFieldDefn("suggestion__v", "mark_complete_count__v", true) != null)
            {
                if (queryBuild.Length == 0)
                {
                    queryBuild.Append(String.Format(" (mark_complete_count__v is null or  mark_complete_count__v < 1) "));
                }
                else
                {
                    queryBuild.Append(String.Format(" and (mark_complete_count__v is null or  mark_complete_count__v < 1) "));
                }
            }
            if (MetadataProvider.GetFieldDefn("suggestion__v", "marked_as_complete__v", true) != null)
            {
                if (queryBuild.Length == 0)
                {
                    queryBuild.Append(String.Format(" (marked_as_complete__v is null or  marked_as_complete__v < 1) "));
                }
                else
                {
                    queryBuild.Append(String.Format(" and (marked_as_complete__v is null or  marked_as_complete__v < 1) "));
                }
            }
            // share_query must hold the bare conditions before the two lookups below, since they
            // embed it into their own SQL.
            result = share_query = queryBuild.ToString();
            if (!String.IsNullOrEmpty(result))
            {
                // The do-not-call and my_setup_products__v exclusion comes first, then the
                // per-account restricted-product exclusion, each joined with "and".
                string subquery = GetNotCallandMySetupRestrictedSuggestionQuery();
                if (!String.IsNullOrEmpty(subquery))
                {
                    result = result + " and " + subquery;
                }
                string subquery2 = GetRestrictProductSuggestionQuery();
                if (!String.IsNullOrEmpty(subquery2))
                {
                    result = result + " and " + subquery2;
                }
            }
            else
            {
                // With no base conditions, the exclusions stand alone and are joined to each other
                // with "and" only when both exist.
                string subquery = GetNotCallandMySetupRestrictedSuggestionQuery();
                if (!String.IsNullOrEmpty(subquery))
                {
                    result = subquery;
                }
                string subquery2 = GetRestrictProductSuggestionQuery();
                if (!String.IsNullOrEmpty(subquery2))
                {
                    if (!String.IsNullOrEmpty(result))
                    {
                        result = result + " and " + subquery2;
                    }
                    else
                    {
                        result = subquery2;
                    }
                }
            }
            // Stored for Clear to reset; callers use the return value.
            common_query = result;
            return result;
        }

        public static string GetCallId(string suggestionId)
        {
            string result = String.Empty;
            string where = String.Format("suggestion__v = '{0}'", suggestionId?.Replace("'", "''"));
            // Each lookup uses a new data-service instance that is configured, executed and then
            // read.
            var service = DataServiceFactory.GetInstance();
            service.ObjectName = "call2__v";
            service.SelectFields = new HashSet<string>() { "id", "name__v", "api_name__v", "created_date__v" };
            service.WhereClause = where;
            service.ResultType = SObjectBuilder.GetModelType("call2__v");
            service.Execute();
            var sobjects = service.GetSObjects();
            if (sobjects is not null && sobjects.Count > 0)
            {
                // Several calls may reference one suggestion; the most recently created one wins.
                // Example: for calls created on two different days, the id of the later call is
                // returned.
                sobjects = sobjects.OrderByDescending(x => x.created_date__v).ToList();
                result = sobjects.First().id;
            }
            else
            {
                // When no call is found, an error is logged and an empty string is returned.
                Logger.Error("GetCallId in RepoSuggestions.cs", "Getting Call id failed.");
            }
            return result;
        }

        /// <summary>
        /// Returns the record type id of email fragment suggestion tags, or an empty string when
        /// none is defined.
        /// </summary>
        private static string GetEmailFragmentRecordTypeID()
        {
            string result = String.Empty;
            string where = String.Format("object_name__v = 'suggestion_tag__v' and api_name__v = 'Email_Fragment_vod'");
            var service = DataServiceFactory.GetInstance();
            service.ObjectName = "object_type__v";
            service.SelectFields = new HashSet<string>() { "id", "name__v", "api_name__v" };
            service.WhereClause = where;
            service.ResultType = SObjectBuilder.GetModelType("object_type__v");
            service.Execute();
            var sobjects = service.GetSObjects();
            if (sobjects is not null && sobjects.Count > 0)
            {
                result = sobjects.First().id;
            }
            return result;
        }

        public static string GetRecordTypeDeveloperNameByRecordTypeID(string recordTypeId)
        {
            string result = String.Empty;
            var where = $"id = '{recordTypeId?.Replace("'", "''")}'";
            var service = DataServiceFactory.GetInstance();
            service.ObjectName = SystemObject.OBJECT_TYPE;
            service.SelectFields = new HashSet<string>() { ModelConstants.API_NAME };
            service.WhereClause = where;
            service.ResultType = SObjectBuilder.GetModelType(SystemObject.OBJECT_TYPE);
            service.Execute();
            var sobjects = service.GetSObjects();
            if (sobjects is not null && sobjects.Count > 0)
            {
                // Rows are cast to MObjectType to read the api name; an id with no row gives an
                // empty string.
                result = sobjects.Cast<MObjectType>().First().Api_Name__v;
            }
            return result;
        }

        /// <summary>
        /// Builds one data-service query for suggestions plus related records and runs it on the
        /// thread pool. The list is assigned inside the lambda and read only after the await; an
        /// exception from Execute surfaces at the await.
        /// </summary>
        private static async Task<IList<MSuggestion>> GetSuggestions(string query)
        {
            IList<MSuggestion> suggestions = null;
            await Task.Run(() =>
            {
                var attExists = MetadataProvider.GetFieldDefn("suggestion__v", SuggestionAttributes.OBJECT_TYPE, true);
                var service = DataServiceFactory.GetInstance();
                service.ObjectName = "suggestion__v";
                // Selects every field the metadata lists for suggestion__v.
                service.SelectFields = GetAllFields("suggestion__v");
                service.WhereClause = query;
                service.ResultType = SObjectBuilder.GetModelType("suggestion__v");
                // When suggestions carry a record type, that field is forced into the select list
                // so the object_type__v parent, with its id, name and api name, can be joined on
                // it.
                if (attExists != null)
                {
                    if (!service.SelectFields.Contains(SuggestionAttributes.OBJECT_TYPE))
                    {
                        service.SelectFields.Add(SuggestionAttributes.OBJECT_TYPE);
                    }
                    var objectTypeParent = DataServiceFactory.GetInstance();
                    objectTypeParent.ObjectName = SystemObject.OBJECT_TYPE;
                    objectTypeParent.SelectFields = new HashSet<string>() { ModelConstants.ID, ModelConstants.NAME, ModelConstants.API_NAME };
                    service.AddParent(SuggestionAttributes.OBJECT_TYPE, objectTypeParent);
                }
                //recall - the target record for insights/tips/warnings have product info on the suggestion tags
                if (SuggestionUtils.IsObjectDefined("suggestion_tag__v"))
                {
                    // Tags are loaded as a child collection of each suggestion, each with all its
                    // metadata fields.
                    var suggestionTag = DataServiceFactory.GetInstance();
                    suggestionTag.ObjectName = SuggestionAttributes.SUGGESTION_TAG;
                    suggestionTag.SelectFields = GetAllFields(SuggestionAttributes.SUGGESTION_TAG);

                    //bring object_type__v field and associated parent withe
                    if (MetadataProvider.GetFieldDefn(SuggestionAttributes.SUGGESTION_TAG, SuggestionAttributes.OBJECT_TYPE, true) != null)
                    {
                        var associatedTypeParent = DataServiceFactory.GetInstance();
                        associatedTypeParent.ObjectName = SystemObject.OBJECT_TYPE;
                        associatedTypeParent.SelectFields = new HashSet<string>() { ModelConstants.ID, ModelConstants.NAME, ModelConstants.API_NAME };
                        suggestionTag.AddParent(SuggestionAttributes.OBJECT_TYPE, associatedTypeParent);
                    }

                    if (MetadataProvider.GetFieldDefn(SuggestionAttributes.SUGGESTION_TAG, FieldConstants.PRODUCT__V, true) != null)
                    {
                        var productParent = DataServiceFactory.GetInstance();
                        productParent.ObjectName = "product__v";
                        productParent.SelectFields = new HashSet<string>() { ModelConstants.ID, ModelConstants.NAME, ModelConstants.API_NAME };
                        suggestionTag.AddParent(FieldConstants.PRODUCT__V_RELATIONSHIP, productParent);
                        // The detail group parent is joined only when the product field also
                        // exists; both parents read from product__v.
                        if (MetadataProvider.GetFieldDefn(SuggestionAttributes.SUGGESTION_TAG, SuggestionAttributes.DETAIL_GROUP, true) != null)
                        {
                            var detailGroupParent = DataServiceFactory.GetInstance();
                            detailGroupParent.ObjectName = "product__v";
                           detailGroupParent.SelectFields = new HashSet<string>() { ModelConstants.ID, ModelConstants.NAME, ModelConstants.API_NAME };
                            suggestionTag.AddParent(SuggestionAttributes.DETAIL_GROUP_RELATIONSHIP, detailGroupParent);
                        }
                    }

                    service.AddChild(SuggestionAttributes.SUGGESTION_TAGS_RELATIONSHIP, suggestionTag);
                }
                var accountParent = DataServiceFactory.GetInstance();
                accountParent.ObjectName = "account__v";
                accountParent.SelectFields = new HashSet<string>() { ModelConstants.ID, ModelConstants.NAME, ModelConstants.API_NAME, "account_identifier__v" , "formatted_name__v" };
                // Every suggestion also brings its account's id, names and identifier.
                service.AddParent("account__vr", accountParent);
                service.Execute();
                // The "as" cast turns any row that is not an MSuggestion into a null entry rather
                // than dropping it.
                suggestions = service.GetSObjects().Select(x => x as MSuggestion).ToList();
            });
            return suggestions;
        }

        /// <summary>
        /// Returns "id not in (...)" listing suggestions to hide, or an empty string when none are
        /// found or the lookup fails. It unites two sets: suggestions on accounts whose
        /// do_not_call__v is yes__v, and suggestions tagged with a product missing from the
        /// unrestricted my_setup_products__v entries.
        /// </summary>
        private static string GetNotCallandMySetupRestrictedSuggestionQuery()
        {
            string result = string.Empty;
            StringBuilder queryBuild = new StringBuilder();
            //restricted acc suggestions
            var provider = MetadataProvider;
            if (provider.DoesFieldExist("account__v", "do_not_call__v"))
            {
                queryBuild.Append(@"select distinct s.id from suggestion__v s inner join account__v a on s.account__v = a.id where a.do_not_call__v ='yes__v' ");
                if (!String.IsNullOrEmpty(share_query))
                {
                    // Limits the lookup to suggestions meeting the active conditions; every
                    // IsDeleted in them is qualified with the s alias so it names the suggestion
                    // column in the join.
                    queryBuild.Append(@" and " + share_query.Replace("IsDeleted", "s.IsDeleted"));
                }
            }

            if (SuggestionUtils.IsObjectDefined("suggestion_tag__v") && SuggestionUtils.IsObjectDefined("product__v"))
            {
                //restricted product suggestions
                if (provider.DoesFieldExist("account__v", "do_not_call__v"))
                    queryBuild.Append(@" union ");
                // The union above is written only when the do-not-call select precedes it, so the
                // SQL never starts with union.
                queryBuild.Append(@"select s.id from suggestion__v s inner join suggestion_tag__v st on s.id = st.suggestion__v ");
                queryBuild.Append(@"where st.product__v is not null and length(st.product__v) > 0 and ");
                // A tagged product counts as restricted unless my_setup_products__v lists it with
                // a product__v row whose restricted__v is 'false'. Tags with a null or empty
                // product are skipped.
                queryBuild.Append(@"st.product__v not in (select ms.product__v from my_setup_products__v ms inner join product__v p on ms.product__v = p.id where p.restricted__v = 'false') ");
                if (!String.IsNullOrEmpty(share_query))
                {
                    queryBuild.Append(@" and " + share_query.Replace("IsDeleted", "s.IsDeleted"));
                }
            }

            var conn = DbFunc.NewPooledConn;
            // The pooled connection stays locked for the whole command and read.
            using (conn.Lock())
            {
                var cmd = conn.CreateCommand();

                cmd.CommandText = queryBuild.ToString();

                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each id is quoted and followed by a comma; for example, ids a and b
                            // give 'a','b', and the final comma is removed below.
                            result = result + "'" + reader.ValString(0) + "',";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed query is logged, and any ids read before the failure are still
                    // used.
                    Logger.Critical("GetNotCallandMySetupRestrictedSuggestionQuery", ex.Message);
                }
            }
            //if result is not empty - 
            if (!String.IsNullOrEmpty(result) && result.EndsWith(","))
            {
                result = "id not in (" + result.Substring(0, result.Length - 1) + ")";
            }
            return result;
        }

        /// <summary>
        /// Returns "id not in (...)" for suggestion_tag__v ids whose record type is the email
        /// fragment type, for use as a filter on that table. The result is empty when the type or
        /// its tags are missing.
        /// </summary>
        public static string GetEmailFragmentSuggestionTagListWhereClause()
        {
            string result = string.Empty;
            var emailRecordTypeID = GetEmailFragmentRecordTypeID();
            if (!String.IsNullOrEmpty(emailRecordTypeID))
            {
                string query = String.Format(@"select distinct id from suggestion_tag__v s where object_type__v = '{0}'", emailRecordTypeID);

                var conn = DbFunc.NewPooledConn;
                using (conn.Lock())
                {
                    var cmd = conn.CreateCommand();

                    cmd.CommandText = query;

                    try
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                result = result + "'" + reader.ValString(0) + "',";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Critical("GetEmailFragmentSuggestionTagListWhereClause", ex.Message);
                    }
                }
            }
            if (!String.IsNullOrEmpty(result) && result.EndsWith(","))
            {
                result = "id not in (" + result.Substring(0, result.Length - 1) + ")";
            }
            return result;
        }

        /// <summary>
        /// Collects the names of all metadata fields of the object; the set drops repeated names.
        /// </summary>
        private static HashSet<string> GetAllFields(string objectType)
        {
            var set = new HashSet<string>();
            IMetadataProvider provider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            var fields = provider.GetObjectFields(objectType);
            foreach (Field fd in fields)
            {
                set.Add(fd.Name);
            }
            return set;
        }

        //recall restricted product suggestion handling
        private static string GetRestrictProductSuggestionQuery()
        {
            // Two-stage lookup for accounts that list restricted products. In stage one, SQLite
            // writes one condition per account. In stage two, those conditions are joined with
            // "or" to find suggestions tagged with a product restricted on their own account, and
            // the ids are returned as "id not in (...)".
            string result = String.Empty;
            var resultQuery = string.Empty;
            // The double-quoted pieces act as text literals, which SQLite accepts when no column
            // has that name. Example: account A1 with restricted_products__v Alpha;;Beta yields
            // (s.account__v = 'A1' and p.name__v in ('Alpha','Beta')). A quote inside a product
            // name is doubled so the generated literal stays valid.
            var query = @"select distinct ""(s.account__v = '"" || a.id || ""' and p.name__v in ('"" || replace(replace(a.restricted_products__v, '''', ''''''), ';;', ""','"") || ""'))"" ";
            query += " from account__v a ";
            query += " inner join suggestion__v s on a.id = s.account__v ";
            // Only accounts with a non-empty list and at least one suggestion produce a condition;
            // distinct drops repeats from accounts with several suggestions.
            query += " where a.restricted_products__v is not null and length(a.restricted_products__v) > 0 ";
            if (!String.IsNullOrEmpty(share_query))
            {
                query = query + " and " + share_query.Replace("IsDeleted", "s.IsDeleted");
            }

            StringBuilder builder = new StringBuilder();

            var conn = DbFunc.NewPooledConn;
            using (conn.Lock())
            {
                var cmd = conn.CreateCommand();

                cmd.CommandText = query;
                
                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each condition ends in " or "; the last one is cut off below by
                            // removing 4 characters.
                            builder.Append(reader.ValString(0) + " or ");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Critical("GetRestrictProductSuggestionQuery", ex.Message);
                }
            }

            resultQuery = builder.ToString();

            if (!String.IsNullOrEmpty(resultQuery) && resultQuery.EndsWith(" or "))
            {
                resultQuery = resultQuery.Substring(0, resultQuery.Length - 4);
                if(!String.IsNullOrEmpty(resultQuery))
                {
                    // The generated conditions use the aliases s and p, so this select must keep
                    // those names.
                    resultQuery = "select distinct s.id from suggestion__v s inner join suggestion_tag__v st on s.id = st.suggestion__v inner join product__v p on p.id = st.product__v where " + resultQuery;
                    if (!String.IsNullOrEmpty(share_query))
                    {
                        resultQuery = resultQuery + " and " + share_query.Replace("IsDeleted", "s.IsDeleted");
                    }
                    // Stage two runs on a second pooled connection with a fresh builder.
                    var productConn = DbFunc.NewPooledConn;
                    builder = new StringBuilder();
                    using (productConn.Lock())
                    {
                        var cmd = productConn.CreateCommand();

                        cmd.CommandText = resultQuery;

                        try
                        {
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    builder.Append("'" + reader.ValString(0) + "',");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Critical("GetRestrictProductSuggestionQuery", ex.Message);
                        }
                    }
                    result = builder.ToString();
                    if(!String.IsNullOrEmpty(result) && result.EndsWith(","))
                    {
                        result = "id not in (" + result.Substring(0, result.Length - 1) + ")";
                    }
                }
            }

            // The result is empty when no account has restrictions, no suggestion matches, or a
            // query fails before reading any rows.
            return result;
        }
    }
}
