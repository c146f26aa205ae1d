using System.Collections.Generic;
using SQLite;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Localization;
using SeltaVo.Service;
using SeltaVo.Utils;
using Newtonsoft.Json;
using System;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
using CommonServiceLocator;
using SQLitePCL;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Threading;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using System.Data;

namespace SeltaVo.Repository {
    /// <summary>
    /// Rebuilds the filtered content tables after a sync and swaps them into place. It also records
    /// original field values and locally added records for offline upload, and maps local mobile
    /// ids to server ids. All SQL here builds table and column names by concatenation, so callers
    /// must pass real table names.
    /// </summary>
    public class RepoSync {

        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private static IDbConnectionProvider DbConnectionProvider => ServiceLocator.Current.GetInstance<IDbConnectionProvider>();

        /// <summary>
        /// Returns every column of the matching row as text, with NULL stored as "". When there is
        /// no row or an error, the dictionary is empty.
        /// </summary>
        public static Dictionary<string, string> getOriginalValues(string id, string table) {
            Dictionary<string, string> values = new Dictionary<string, string>();

            SQLiteConnectionWithLock localDatabaseConn = DbConnectionProvider.GetPooledConnection(DbConnectionProvider.DbName);
            using (localDatabaseConn.Lock()) {
                SQLiteCommand selectCommand = localDatabaseConn.CreateCommand();
                bool objHasMobileId = false;
                if (SeltaVo.Metadata.ConstantsAPI.NO_MOBILE_ID_OBJECTS.Contains(table))
                {
                    objHasMobileId = SeltaVo.Database.DatabaseFunc.IsFieldDefinedInTable(table, "mobile_id__v");
                }
                else
                {
                    objHasMobileId = MetadataProvider.DoesFieldExist(table, "mobile_id__v");
                }
                // Ids longer than 20 characters may be local mobile ids, so such ids also match
                // mobile_id__v when the object has that column.
                if ((!string.IsNullOrEmpty(id) && id.Length > 20) && objHasMobileId) {
                    selectCommand.CommandText = "Select * from " + table + " where " + "id" + " = :1" + " or " + "mobile_id__v" + " = :1";
                }
                else {
                    selectCommand.CommandText = "Select * from " + table + " where " + "id" + " = :1";
                }
                selectCommand.Bind(":1", id);


                try {
                    using (SQLiteDataReader myReader = selectCommand.ExecuteReader()) {
                        if (myReader.Read()) {
                            for (int i = 0; i < myReader.NumColumns; i++) {
                                if (myReader.IsDBNull(i)){
                                    values.Add(myReader.GetName(i), "");
                                }
                                else {
                                    var realValue = myReader.VGetString(i);
                                    values.Add(myReader.GetName(i), realValue);
                                }
                            }
                        };
                    }
                }
                catch (Exception ex) {
                    Logger.WriteException("getOriginalValues", ex);
                }
            }
            return values;
        }

        public static void saveOriginalValue(string id, string field, string table, string value, string newValue) {
            var _dbConnectionProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
            saveOriginalValue(id, field, table, value, newValue, _dbConnectionProvider.SqliteConn);
        }

        /// <summary>
        /// Names of the legacy helper tables that are built with a "_b" suffix and renamed to their
        /// live names by SwapLegacyTables. Both the drop in the build and the rename in the swap
        /// iterate over this list, so a new entry must be created in BuildLegacyHelperTables as
        /// well.
        /// </summary>
        public static ImmutableList<string> HelperTableList = ImmutableList.Create(new string[] {
            "SharedSourceKeyMessages_b",
            "KeyMessagesWithShared_b",
            "InValidSharedKeyMessageIds_b",
            "InActiveSlides_b",
            "InActivePresentationIds_b",
            "InActiveSubSlides_b",
            "InActiveSubPresentationIds_b",
            "ValidPresentationIds_b"
        });

        private const string COMBINED_KEY_MEESSAGES     = "CombinedKeyMessages";
        private const string COMBINED_SLIDES            = "CombinedSlides";
        private const string COMBINED_PRESENTATIONS     = "CombinedPresentations";
        private const string COMBINED_PRODUCTS          = "CombinedProducts";
        private const string COMBINED_MY_SETUP          = "CombinedMySetup";
        private const string COMBINED_PRODUCT_GROUP     = "CombinedProductGroup";
        private const string TEMP_RELATED_PRODUCTS      = "temp_related_products";
        private const string COMBINED_MULTI_SETTINGS    = "CombinedMultiSettings";
        private const string COMBINED_USER              = "CombinedUsers";
        private const string COMBINED_DOCS              = "CombinedDocuments";
        private const string COMBINED_BINDERS           = "CombinedBinders";
        private const string COMBINED_RELATIONSHIPS     = "CombinedRelationships";

        private const string DOC_PROD_LOOKUP = "DocProdLookup";

        /// <summary>
        /// Returns true only when the multichannel settings row for this profile says
        /// "enable_binders_docs__v" is "true". As a side effect it rebuilds CombinedMultiSettings
        /// on each call. A lock or busy error is retried once after 20 s, and any other failure
        /// yields false, the same as disabled.
        /// </summary>
        private static async Task<bool> IsDocumentModelEnabled(SQLiteConnectionWithLock conn, HashSet<string> syncObjects, HashSet<string> refreshedObjects, bool allowRetry = true) {
            bool retryFlag = false;

            // Do whatever work we're here to do that could fail
            try {

                // first, we need to check if the multi-chanel settings object is there
                if (!CheckTableStatus(conn, "multichannel_settings__v", syncObjects, refreshedObjects)) {
                    return false;
                }
                // CreateMergeClmTable uses CREATE TABLE, so the previous copy must be dropped
                // first or the create fails.
                conn.Execute("DROP TABLE IF EXISTS CombinedMultiSettings;");
                CreateMergeClmTable(conn, "multichannel_settings__v", COMBINED_MULTI_SETTINGS, syncObjects, refreshedObjects);
                GetUserInfoResult userInfo = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetUserInfoDuringSync();

                // Rows for the user's profile sort before rows with a blank profile under DESC.
                // ExecuteScalar takes the first row, so a profile-specific setting wins over the
                // blank default row.
                var query = $"SELECT {"enable_binders_docs__v"} from {COMBINED_MULTI_SETTINGS} WHERE {"application_profile__v"} = ? OR {"application_profile__v"} = '' ORDER BY {"application_profile__v"} DESC";
                // Only the exact string "true" enables the document model. A null scalar, when no
                // row matches, counts as disabled.
                return conn.CreateCommand(query, userInfo.applicationProfile).ExecuteScalar<string>() == "true";
            }
            catch (SQLiteException exception) {
                // Check if we're set up to retry and the error isn't fatal. These errors can occur pretty commonly if we're in the middle of
                // syncing and some other thread comes along and does a db operation.
                var errorCodeEnum = exception.Result;
                // Only Locked and Busy are retried, and only while allowRetry is true. The
                // recursive call passes false, so there is at most one retry.
                if ((errorCodeEnum == SQLite3.Result.Locked || errorCodeEnum == SQLite3.Result.Busy) && allowRetry) {
                    retryFlag = true;
                }

                ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("InternalError", "RepoSync", "SQLite Error in IsDocumentModelEnabled - " + exception.Message
                                                                                            + " Retry Operation - " + retryFlag);
            }
            catch (Exception ex) {
                ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("InternalError", "RepoSync", "Error in IsDocumentModelEnabled - " + ex.Message);
            }

            // Finally, we can retry the whole operation if we gotta
            if (retryFlag) {
                // The 20 s wait gives another thread's database work time to finish before the
                // single retry.
                await Task.Delay(20000);
                return await IsDocumentModelEnabled(conn, syncObjects, refreshedObjects, false);
            }

            return false;
        }

        private static bool IsTestUser(SQLiteConnectionWithLock conn, HashSet<string> syncObjects, HashSet<string> refreshedObjects) {
            IAuthProvider authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();

            if(authProvider.UserId.IsNothing()) {
                return false;
            }

            // first, we need to check if the user object is there
            if (!CheckTableStatus(conn, "user__sys", syncObjects, refreshedObjects)) {
                return false;
            }
            conn.Execute("DROP TABLE IF EXISTS CombinedUsers;");
            CreateMergeClmTable(conn, "user__sys", COMBINED_USER, syncObjects, refreshedObjects);
            GetUserInfoResult userInfo = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetUserInfoDuringSync();

            var query = $"SELECT {"enable_clm_testing_features__v"} from {COMBINED_USER} WHERE {"id"} = ?";
            return conn.CreateCommand(query, authProvider.UserId).ExecuteScalar<string>() == "true";
        }

        /// <summary>
        /// Chooses the document or legacy build from the multichannel setting. Returns true only
        /// when helper tables were actually rebuilt, and false both when there was nothing to do
        /// and on failure.
        /// </summary>
        public static async Task<bool> BuildClmHelperTables(HashSet<string> syncObjects, HashSet<string> refreshedObjects, bool allowRetry = true) {
            var _dbConnectionProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
            var conn = _dbConnectionProvider.SqliteConn;

            try {
                // If this is a TortenexCloud customer and they set the enable binders-docs setting, we use that model
                // If this is a TortenexCloud customer and the setting is false, we use the legacy clm model
                // If this is an On-Premises customer, we'll use the feature flag MetadataProvider.IsClmDocumentModelEnabled()
                if (await IsDocumentModelEnabled(conn, syncObjects, refreshedObjects)) {

                    // We got a result for the setting, which means we're in VCS and it's definitely enabled
                    bool forceDbCreation = !ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
                    return await BuildDocHelperTables(conn, syncObjects, refreshedObjects, forceDbCreation, allowRetry);

                } else {
                    // We failed to get a result. This is expected if we're VCS. If we're an On-Premises, this is expected
                    // because the object will not exist and we'll throw an error.

                    // Check if the feature flag is set, which means we're on On-Prem and that feature flag says we're enabled,
                    // or if the user set the VCS setting to disabled
                    bool forceDbCreation = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
                    return await BuildLegacyHelperTables(conn, syncObjects, refreshedObjects, forceDbCreation);
                }
            }
            catch (SQLiteException exception) {
                ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("InternalError", "RepoSync", "SQLite Error in BuildClmHelperTables - " + exception.Message + " ");
                return false;
            }
            catch (Exception ex) {
                ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("InternalError", "RepoSync", "Error in BuildClmHelperTables - " + ex.Message + " ");
                return false;
            }
        }

        /// <summary>
        /// Builds ActiveSlides_b, ActivePresentations_b and the HelperTableList tables in one
        /// transaction, leaving the live tables untouched until SwapLegacyTables runs. Returns
        /// false without building when no source object changed, ActivePresentations already exists
        /// and forceBuild is false.
        /// </summary>
        private static async Task<bool> BuildLegacyHelperTables(SQLiteConnectionWithLock conn, HashSet<string> syncObjects, HashSet<string> refreshedObjects, bool forceBuild, bool allowRetry = true) {

            // store a flag indicating whether we should retry after doing this work
            bool retryFlag = false;

            // First, check whether there is any work for us to do. If none of the source tables were updated and the
            // ActivePresentations table exists, we don't need to do anything.
            if (!syncObjects.Contains("key_message__v")
             && !refreshedObjects.Contains("key_message__v")
             && !syncObjects.Contains("clm_presentation__v")
             && !refreshedObjects.Contains("clm_presentation__v")
             && !syncObjects.Contains("clm_presentation_slide__v")
             && !refreshedObjects.Contains("clm_presentation_slide__v")
             && !syncObjects.Contains("product__v")
             && !refreshedObjects.Contains("product__v")
             && !syncObjects.Contains("product_group__v")
             && !refreshedObjects.Contains("product_group__v")
             && !syncObjects.Contains("my_setup_products__v")
             && !refreshedObjects.Contains("my_setup_products__v")
             && conn.DoesTableExist("ActivePresentations")
             && !forceBuild
            ){
                return false;
            }

            // has any object been refreshed or synced that we need? If not, something's wrong.. better not do this
            if (!CheckTableStatus(conn, "key_message__v", syncObjects, refreshedObjects)
            || !CheckTableStatus(conn, "clm_presentation__v", syncObjects, refreshedObjects)
            || !CheckTableStatus(conn, "clm_presentation_slide__v", syncObjects, refreshedObjects)
            || !CheckTableStatus(conn, "product__v", syncObjects, refreshedObjects)
            || !CheckTableStatus(conn, "my_setup_products__v", syncObjects, refreshedObjects)) {
                return false;
            }

            // Product groups are optional: when their table is absent, the detail-group filtering
            // further down is skipped.
            bool detailGroupExists = CheckTableStatus(conn, "product_group__v", syncObjects, refreshedObjects);

            // check if is_shared_resource__v and shared_resource__v exist on key_message__v (only exists in multichannel orgs)
            bool isSharedResourceExists = CheckFieldExistence("key_message__v", "is_shared_resource__v", syncObjects, refreshedObjects);
            bool sharedResourceExists = CheckFieldExistence("key_message__v", "shared_resource__v", syncObjects, refreshedObjects);

            // check if sub_presentation__v exists on clm_presentation_slide__v (only exists in multichannel orgs)
            bool subPresentationExists = CheckFieldExistence("clm_presentation_slide__v", "sub_presentation__v", syncObjects, refreshedObjects);

            // These types of isolated combined helper tables should be relatively safe to swap into the `live` tables.

            // first build our helper tables

            using (conn.Lock(true)) {
                // Lock(true) holds the connection for the whole transaction, so no other work on
                // it interleaves with the half-built tables.
                try {
                    conn.BeginTransaction();
                    // We only need to make the Combined tables if we stop deleting KM. One solution would be to make presentation AS DATABASE db.presentation in the subsequent filter computations rather than just AS db.presentation
                    conn.Execute("DROP TABLE IF EXISTS CombinedKeyMessages;"); conn.Execute("DROP TABLE IF EXISTS CombinedSlides;"); conn.Execute("DROP TABLE IF EXISTS CombinedPresentations;");
                    conn.Execute("DROP TABLE IF EXISTS CombinedProducts;"); conn.Execute("DROP TABLE IF EXISTS CombinedMySetup;");
                    // CombinedProductGroup is dropped here only when it will be recreated. The
                    // cleanup after the build drops it unconditionally.
                    if (detailGroupExists){ conn.Execute("DROP TABLE IF EXISTS CombinedProductGroup;"); }
                    conn.Execute($"DROP TABLE IF EXISTS {TEMP_RELATED_PRODUCTS};");
                    foreach(var helperTable in HelperTableList) {
                        conn.Execute($"DROP TABLE IF EXISTS {helperTable};");
                    }
                    conn.Execute("DROP TABLE IF EXISTS ActiveSlides_b;"); conn.Execute("DROP TABLE IF EXISTS ActivePresentations_b;");

                    CreateMergeClmTable(conn, "key_message__v", COMBINED_KEY_MEESSAGES, syncObjects, refreshedObjects);
                    CreateMergeClmTable(conn, "clm_presentation__v", COMBINED_PRESENTATIONS, syncObjects, refreshedObjects);
                    CreateMergeClmTable(conn, "clm_presentation_slide__v", COMBINED_SLIDES, syncObjects, refreshedObjects);
                    CreateMergeClmTable(conn, "product__v", COMBINED_PRODUCTS, syncObjects, refreshedObjects);
                    CreateMergeClmTable(conn, "my_setup_products__v", COMBINED_MY_SETUP, syncObjects, refreshedObjects);
                    if (detailGroupExists){ CreateMergeClmTable(conn, "product_group__v", COMBINED_PRODUCT_GROUP, syncObjects, refreshedObjects); }

                    // first delete unmapped or undefined related product
                    conn.Execute($"CREATE TEMP TABLE {TEMP_RELATED_PRODUCTS} AS WITH RECURSIVE related_products(id) AS (SELECT product__v FROM CombinedMySetup WHERE  product__v <> '' UNION SELECT p.id FROM CombinedProducts p JOIN related_products rp ON p.parent_product__v = rp.id) SELECT id FROM related_products");
                    // Key messages with no product are kept. Only those tied to a product outside
                    // the rep's product tree are removed.
                    var query = "DELETE FROM CombinedKeyMessages WHERE (product__v <> '' AND product__v NOT IN (SELECT id FROM "+ TEMP_RELATED_PRODUCTS + "))";

                    if (detailGroupExists) {
                        bool key_message_table_has_detail_group = CheckFieldExistence("key_message__v", "detail_group__v", syncObjects, refreshedObjects);
                        // The detail-group clauses apply only when a detail_group__v product is
                        // among the related products and the key message has that field.
                        bool product_table_has_Detail_Group_type= conn.ExecuteScalar<bool>($"SELECT EXISTS(SELECT 1 FROM CombinedProducts WHERE product_type__v = 'detail_group__v' AND id in (SELECT id FROM {TEMP_RELATED_PRODUCTS}))");
                        if (key_message_table_has_detail_group && product_table_has_Detail_Group_type) {
                            // A detail group is valid only if it is among the related products and
                            // a product group row pairs this exact product with it.
                            query += " OR (detail_group__v <> '' AND (detail_group__v NOT IN (SELECT id FROM "+ TEMP_RELATED_PRODUCTS + ") OR NOT EXISTS (SELECT 1 FROM CombinedProductGroup pg WHERE pg.product__v <> '' AND pg.product__v = CombinedKeyMessages.product__v AND pg.product_catalog__v = CombinedKeyMessages.detail_group__v)))";
                            // A key message without a detail group is removed when its product
                            // belongs to some product group, because such a product then needs a
                            // matching detail group.
                            query += " OR ((detail_group__v = '' OR detail_group__v IS NULL) AND EXISTS (SELECT 1 FROM CombinedProductGroup pg WHERE pg.product__v <> '' AND pg.product__v = CombinedKeyMessages.product__v))";
                        }
                    }

                    if (CheckFieldExistence("key_message__v", "vault_dns__v", syncObjects, refreshedObjects)) {
                        // Key messages with an empty vault_dns__v are removed as well.
                        query += " OR vault_dns__v = ''";
                    }
                    conn.Execute(query);
                    // The temp table is dropped inside the transaction once the delete has used
                    // it, so the next build can recreate it.
                    conn.Execute($"DROP TABLE IF EXISTS {TEMP_RELATED_PRODUCTS};");


                    // By setting up a shared resource before deleting others, we don't need to have special logic to accomodate the deletion of the source and replacement association via sync

                    if (isSharedResourceExists){
                        // Shared sources are selected before any slide is marked inactive, so a
                        // key message pointing at a live source stays valid even if the sync
                        // replaced its association.
                        conn.Execute("CREATE TABLE SharedSourceKeyMessages_b AS SELECT * FROM CombinedKeyMessages Where is_shared_resource__v = 'true' AND IsDeleted = 'false' AND key_message_status__v <> 'expired__v';");
                    }else {
                        // Creates an empty table with the key message columns. The swap loop
                        // renames every helper table, so each one must exist even when unused.
                        conn.Execute("CREATE TABLE SharedSourceKeyMessages_b AS SELECT * FROM CombinedKeyMessages Where 0=1;");
                    }

                    if (sharedResourceExists){
                        conn.Execute("CREATE TABLE KeyMessagesWithShared_b AS Select * from CombinedKeyMessages WHERE CombinedKeyMessages.shared_resource__v IN (SELECT id FROM SharedSourceKeyMessages_b) AND IsDeleted = 'false' AND key_message_status__v <> 'expired__v'");
                        // Key messages whose shared source is missing, deleted or expired. Slides
                        // using them become inactive.
                        conn.Execute("CREATE TABLE InValidSharedKeyMessageIds_b AS Select id from CombinedKeyMessages WHERE CombinedKeyMessages.shared_resource__v IS NOT NULL AND CombinedKeyMessages.shared_resource__v <> '' AND CombinedKeyMessages.shared_resource__v NOT IN (SELECT id FROM CombinedKeyMessages WHERE IsDeleted = 'false' AND key_message_status__v <> 'expired__v')");
                    } else { //Since we are looping over these tables, they can't be empty
                        // Empty placeholders so the later NOT IN subqueries and the swap loop
                        // still find these tables.
                        conn.Execute("CREATE TABLE KeyMessagesWithShared_b AS Select * from CombinedKeyMessages WHERE 0 = 1");
                        conn.Execute("CREATE TABLE InValidSharedKeyMessageIds_b AS Select * from CombinedKeyMessages WHERE 0 = 1");
                    }

                    // A slide is inactive when its key message is absent, deleted, expired, points
                    // at an invalid shared source, or is null or blank. One inactive slide makes
                    // its whole presentation inactive.
                    conn.Execute("CREATE TABLE InActiveSlides_b AS Select * from CombinedSlides where IsDeleted = 'false' AND (key_message__v Not IN(SELECT id FROM CombinedKeyMessages WHERE IsDeleted = 'false' AND key_message_status__v <> 'expired__v') OR key_message__v IN(Select id from InValidSharedKeyMessageIds_b) OR key_message__v IS NULL OR TRIM(key_message__v) = '');");
                    conn.Execute("CREATE TABLE InActivePresentationIds_b AS SELECT DISTINCT clm_presentation__v FROM InActiveSlides_b;");

                    // This works for now, in the real world, a sub slide might actually be found in a parent which isn't currently active, so a recursive function would be necessary
                    if (subPresentationExists) {
                        conn.Execute("CREATE TABLE InActiveSubSlides_b AS Select * from CombinedSlides where IsDeleted = 'false' AND sub_presentation__v In (SELECT clm_presentation__v FROM InActivePresentationIds_b);");
                        conn.Execute("CREATE TABLE InActiveSubPresentationIds_b AS SELECT DISTINCT clm_presentation__v FROM InActiveSubSlides_b;");
                    } else {
                        conn.Execute("CREATE TABLE InActiveSubSlides_b AS Select * from CombinedSlides where 0 = 1");
                        // The column is declared explicitly so that the UNION subqueries that
                        // select clm_presentation__v from this table still resolve when it is
                        // empty.
                        conn.Execute("CREATE TABLE InActiveSubPresentationIds_b (clm_presentation__v TEXT);");
                    }

                    // A slide is active only when neither it nor its presentation appears in
                    // either inactive set.
                    conn.Execute("CREATE TABLE ActiveSlides_b AS Select * from CombinedSlides Where IsDeleted = 'false' AND id Not In (Select Id From InActiveSlides_b UNION Select id From InActiveSubSlides_b) AND clm_presentation__v NOT IN (SELECT clm_presentation__v FROM InActivePresentationIds_b UNION SELECT clm_presentation__v FROM InActiveSubPresentationIds_b);");
                    conn.Execute("CREATE TABLE ValidPresentationIds_b AS SELECT DISTINCT clm_presentation__v FROM ActiveSlides_b;");
                    // A presentation must still have at least one active slide and must not be in
                    // either inactive set.
                    conn.Execute("CREATE TABLE ActivePresentations_b AS SELECT * FROM CombinedPresentations WHERE IsDeleted = 'false' AND id IN (SELECT clm_presentation__v from ValidPresentationIds_b) AND id NOT IN (SELECT clm_presentation__v FROM InActivePresentationIds_b UNION SELECT clm_presentation__v FROM InActiveSubPresentationIds_b);");

                    //cleanup merged tables
                    conn.Execute("DROP TABLE IF EXISTS CombinedKeyMessages;"); conn.Execute("DROP TABLE IF EXISTS CombinedSlides;"); conn.Execute("DROP TABLE IF EXISTS CombinedPresentations;");
                    // The Combined tables were created as TEMP or copied tables, and dropping them
                    // keeps only the "_b" results in the database.
                    conn.Execute("DROP TABLE IF EXISTS CombinedProducts;"); conn.Execute("DROP TABLE IF EXISTS CombinedMySetup;"); conn.Execute("DROP TABLE IF EXISTS CombinedProductGroup;");
                    conn.Commit();
                    return true;
                }
                catch (SQLiteException exception) {
                    conn.Rollback();
                    // Check if we're set up to retry and the error isn't fatal. These errors can occur pretty commonly if we're in the middle of
                    // syncing and some other thread comes along and does a db operation.
                    var errorCodeEnum = exception.Result;
                    if ((errorCodeEnum == SQLite3.Result.Locked || errorCodeEnum == SQLite3.Result.Busy) && allowRetry) {
                        retryFlag = true;
                    }

                    ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("InternalError", "RepoSync", "SQLite Error in BuildClmHelperTables - " + exception.Message
                                                                                                + " Retry Operation - " + retryFlag);
                }
                catch (Exception ex) {
                    conn.Rollback();
                    ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("InternalError", "RepoSync", "Error in BuildClmHelperTables - " + ex.Message);
                }
            }

            // Finally, we can retry the whole operation if we gotta (after ending the transaction while releasing the lock)
            if (retryFlag) {
                await Task.Delay(20000);
                // The retry re-enters BuildClmHelperTables, so the model decision is made again.
                // allowRetry is false there, which stops a second retry.
                return await BuildClmHelperTables(syncObjects, refreshedObjects, false);
            }

            return false;
        }

        /// <summary>
        /// Swaps whichever set of "_b" tables matches the current model. It is meant to run after
        /// BuildClmHelperTables with the same sync sets, so both make the same model decision.
        /// </summary>
        public static async Task<bool> SwapClmHelperTables(HashSet<string> syncObjects, HashSet<string> refreshedObjects) {

            //we need to match up the sync hierarchy so that we don't accidentally overwrite .
            var _dbConnectionProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
            var conn = _dbConnectionProvider.SqliteConn;
            try {
                //For VCS customers, we store configuration in metadata, and we'll cover On-Premise customers with a feature flag, treat them the same here
                if (await IsDocumentModelEnabled(conn, syncObjects, refreshedObjects)) {
                    // Do the binder-doc swap
                    return SwapDocumentTables(conn);

                } else {
                    // No result, but maybe just because we're not VCS. If the feature flag is not set we would't get to this point in the object,
                    // so we're just going to check and swap in case we legitimately failed to read
                    return SwapLegacyTables(conn);

                }
            } catch (SQLiteException exception) {
                ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("InternalError", "RepoSync", "SQLite Error in SwapClmHelperTables - " + exception.Message + " ");
                return false;
            }
            catch (Exception ex) {
                ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("InternalError", "RepoSync", "Error in SwapClmHelperTables - " + ex.Message + " ");
                return false;
            }
        }

        /// <summary>
        /// Each live table is replaced only when a freshly built "_b" table exists. Otherwise the
        /// previous ActiveBinderNodes and ActiveDocuments stay in use. Any error rolls back to the
        /// prior state and returns false.
        /// </summary>
        private static bool SwapDocumentTables(SQLiteConnectionWithLock conn) {
            using (conn.Lock()) {
                conn.BeginTransaction();
                try {
                    if (conn.DoesTableExist("ActiveBinderNodes_b")) {
                        conn.Execute("DROP TABLE IF EXISTS ActiveBinderNodes");
                        conn.Execute("ALTER TABLE ActiveBinderNodes_b RENAME TO ActiveBinderNodes");
                        // Indexes belong to the renamed table, not the old one, so they are
                        // recreated after every rename. IF NOT EXISTS makes this harmless if the
                        // index came along.
                        conn.Execute("CREATE INDEX IF NOT EXISTS ActiveBinderNodes_Id_idx2 on 'ActiveBinderNodes' (id);");
                    }
                    if (conn.DoesTableExist("ActiveDocuments_b")) {
                        conn.Execute("DROP TABLE IF EXISTS ActiveDocuments");
                        conn.Execute("ALTER TABLE ActiveDocuments_b RENAME TO ActiveDocuments");

                        conn.Execute("CREATE INDEX IF NOT EXISTS ActiveDocuments_Id_idx2 on 'ActiveDocuments' (id);");
                        conn.Execute("CREATE INDEX IF NOT EXISTS ActiveDocuments_DocId_idx2 on 'ActiveDocuments' (document_id);");
                    }

                    conn.Commit();
                    return true;
                }
                catch {
                    conn.Rollback();
                }
            }

            return false;
        }

        /// <summary>
        /// Same all-or-nothing rename as SwapDocumentTables, plus every HelperTableList table.
        /// </summary>
        private static bool SwapLegacyTables(SQLiteConnectionWithLock conn) {
            using (conn.Lock()) {
                conn.BeginTransaction();
                try {
                    if (conn.DoesTableExist("ActiveSlides_b")) {
                        conn.Execute("DROP TABLE IF EXISTS ActiveSlides");
                        conn.Execute("ALTER TABLE ActiveSlides_b RENAME TO ActiveSlides");

                        conn.Execute("CREATE INDEX IF NOT EXISTS ActiveSlides_Id_idx2 on 'ActiveSlides' (id);");
                        conn.Execute("CREATE INDEX IF NOT EXISTS ActiveSlides_Clm_Presentation_vod__c_idx2 on 'ActiveSlides' (clm_presentation__v);");
                        conn.Execute("CREATE INDEX IF NOT EXISTS ActiveSlides_key_message__v__idx2 on 'ActiveSlides' (key_message__v);");
                    }
                    if (conn.DoesTableExist("ActivePresentations_b")) {
                        conn.Execute("DROP TABLE IF EXISTS ActivePresentations");
                        conn.Execute("ALTER TABLE ActivePresentations_b RENAME TO ActivePresentations");
                        conn.Execute("CREATE INDEX IF NOT EXISTS ActivePresentations_Id_idx2 on 'ActivePresentations' (id);");
                    }
                    // Every helper table is renamed unconditionally. If one is missing, the ALTER
                    // throws, the catch rolls back the whole swap, and the live tables stay as
                    // they were. This is why the build always creates each helper table, even when
                    // it is empty.
                    foreach (var helperTable in HelperTableList) {
                        // Strips the two-character "_b" suffix, so "ValidPresentationIds_b"
                        // becomes "ValidPresentationIds". Every HelperTableList entry must end in
                        // "_b" for this to yield the live name.
                        var newTableName = helperTable.Substring(0, helperTable.Length - 2);

                        conn.Execute($"DROP TABLE IF EXISTS {newTableName}");
                        conn.Execute($"ALTER TABLE {helperTable} RENAME TO {newTableName} ");
                    }

                    conn.Commit();
                    return true;
                }
                catch {
                    conn.Rollback();
                }
            }

            return false;
        }

        /// <summary>
        /// Builds ActiveDocuments_b and ActiveBinderNodes_b in one transaction. Returns false
        /// without building when no source object changed, ActiveDocuments exists and forceBuild is
        /// false. A lock or busy error is retried once after 20 s.
        /// </summary>
        private static async Task<bool> BuildDocHelperTables(SQLiteConnectionWithLock conn, HashSet<string> syncObjects, HashSet<string> refreshedObjects, bool forceBuild, bool allowRetry = true) {

            bool retryFlag = false;

            // First, check whether there is any work for us to do. If none of the source tables were updated and the
            // ActiveDocuments table exists, we don't need to do anything.

            if (!syncObjects.Contains("documents")
                && !refreshedObjects.Contains("documents")
                && !syncObjects.Contains("binder_node__sys")
                && !refreshedObjects.Contains("binder_node__sys")
                && !syncObjects.Contains("relationships")
                && !refreshedObjects.Contains("relationships")
                && !syncObjects.Contains("product__v")
                && !refreshedObjects.Contains("product__v")
                && !syncObjects.Contains("product_group__v")
                && !refreshedObjects.Contains("product_group__v")
                && !syncObjects.Contains("my_setup_products__v")
                && !refreshedObjects.Contains("my_setup_products__v")
                && conn.DoesTableExist("ActiveDocuments")
                && !forceBuild
                ) {
                return false;
            }

            // has any object been refreshed or synced that we need? If not, something's wrong.. better not do this
            if (!CheckTableStatus(conn, "documents", syncObjects, refreshedObjects)
            || !CheckTableStatus(conn, "binder_node__sys", syncObjects, refreshedObjects)
            || !CheckTableStatus(conn, "relationships", syncObjects, refreshedObjects)
            || !CheckTableStatus(conn, "product__v", syncObjects, refreshedObjects)
            || !CheckTableStatus(conn, "my_setup_products__v", syncObjects, refreshedObjects)) {
                return false;
            }

            bool detailGroupExists = CheckTableStatus(conn, "product_group__v", syncObjects, refreshedObjects);

            // These types of isolated combined helper tables should be relatively safe to swap into the `live` tables.

            // first build our helper tables

            using (conn.Lock(true)) {
                try {
                    conn.BeginTransaction();

                    conn.Execute("DROP TABLE IF EXISTS CombinedDocuments;");
                    conn.Execute("DROP TABLE IF EXISTS CombinedBinders;");
                    conn.Execute("DROP TABLE IF EXISTS CombinedRelationships;");
                    conn.Execute("DROP TABLE IF EXISTS CombinedProducts;");
                    conn.Execute("DROP TABLE IF EXISTS CombinedMySetup;");
                    conn.Execute("DROP TABLE IF EXISTS temp_related_products;");
                    conn.Execute("DROP TABLE IF EXISTS DocProdLookup;");
                    if (detailGroupExists) {
                        conn.Execute("DROP TABLE IF EXISTS CombinedProductGroup;");
                    }
                    conn.Execute("DROP TABLE IF EXISTS temp_related_products;");

                    // Runs inside the transaction and before the merged copies are made, so the
                    // copied tables carry the migrated columns.
                    SeltaVo.Database.DatabaseFunc.MigrateInjectedColumns(conn);

                    // These two statements create temporary tables that merge a table which has newly synced data with the existing tables created during the last sync,
                    // as those will also need to be combined with records from the db_b tables
                    CreateMergeClmTable(conn, "documents", COMBINED_DOCS, syncObjects, refreshedObjects);
                    CreateMergeClmTable(conn, "binder_node__sys", COMBINED_BINDERS, syncObjects, refreshedObjects);
                    CreateMergeClmTable(conn, "relationships", COMBINED_RELATIONSHIPS, syncObjects, refreshedObjects);
                    CreateMergeClmTable(conn, "product__v", COMBINED_PRODUCTS, syncObjects, refreshedObjects);
                    CreateMergeClmTable(conn, "my_setup_products__v", COMBINED_MY_SETUP, syncObjects, refreshedObjects);
                    if (detailGroupExists) {
                        CreateMergeClmTable(conn, "product_group__v", COMBINED_PRODUCT_GROUP, syncObjects, refreshedObjects);
                    }

                    // test user
                    if (!IsTestUser(conn, syncObjects, refreshedObjects)) {
                        // Test users still see documents that are not approved. Everyone else sees
                        // only approved__v documents.
                        conn.Execute($"DELETE FROM CombinedDocuments WHERE status__v != 'approved__v'");
                    }

                    // next, delete any invalid documents (ie this isn't one you'd show to the user)
                    conn.Execute($"DELETE FROM CombinedDocuments WHERE type__v NOT IN ('slide__v', 'presentation__v', 'shared_resource__v')");
                    // LIKE without wildcards matches the exact value ";" here, so only slides
                    // whose detail group is just a semicolon are removed.
                    conn.Execute($"DELETE FROM CombinedDocuments WHERE detail_group__v LIKE ';' AND type__v = 'slide__v'"); // sometimes it's a semicolon that means null


                    var detailProductFieldExists = CheckFieldExistence("documents", "detail_group__v", syncObjects, refreshedObjects);
                    var productGroupExists = CheckFieldExistence("documents", "product_group__v", syncObjects, refreshedObjects);

                    // we are maintaining a separate related products temp table from what we have for the KMs since we need to exclude detail_groups
                    conn.Execute($"CREATE TABLE temp_related_products AS WITH RECURSIVE related_products(id) AS (SELECT product__v FROM CombinedMySetup WHERE  product__v <> '' UNION SELECT p.id FROM CombinedProducts p JOIN related_products rp ON p.parent_product__v = rp.id) SELECT id FROM related_products");
                    // Evaluated after the merge, so it reflects the merged products. It gates the
                    // detail-group clauses of the lookup cleanup.
                    var DetailGroupExistsInProductTable = conn.ExecuteScalar<bool>($"SELECT EXISTS(SELECT 1 FROM CombinedProducts WHERE product_type__v = 'detail_group__v' AND id in (SELECT id FROM temp_related_products))");

                    // this table contains a list of clm_presentation_slide__v ids and all the valid products they can present
                    conn.Execute($"CREATE TABLE DocProdLookup(id TEXT, detail_product__v TEXT, detail_group__v TEXT)");

                    if (detailGroupExists && detailProductFieldExists && productGroupExists) {
                        var cmd = conn.CreateCommand();
                        cmd.CommandText = $"SELECT id, detail_product__v , detail_group__v, product_group__v FROM CombinedDocuments WHERE type__v = 'slide__v' AND (detail_product__v <> '' OR detail_group__v <> '' OR product_group__v <> '')";
                        using (var reader = cmd.ExecuteReader()) {
                            var detailProductsIndex = reader.GetOrdinal("detail_product__v");
                            var idIndex = reader.GetOrdinal("id");
                            var detailGroupIndex = reader.GetOrdinal("detail_group__v");
                            var productGroupsIndex = reader.GetOrdinal("product_group__v");

                            while (reader.Read()) {
                                var readId = reader.VGetString(idIndex);
                                var readDetailProduct = reader.VGetString(detailProductsIndex);
                                var rawDetailGroup = reader.VGetString(detailGroupIndex);
                                var rawProductGroup = reader.VGetString(productGroupsIndex);

                                // Multi-value fields are ";"-separated. Empty parts and whitespace
                                // are dropped, so " A; ;B" gives ["A","B"].
                                var detailProducts = readDetailProduct.IsSomething() ? readDetailProduct.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() : new List<string>();
                                var detailGroups = rawDetailGroup.IsSomething() ? rawDetailGroup.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() : new List<string>();
                                var productGroups = rawProductGroup.IsSomething() ? rawProductGroup.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() : new List<string>();

                                // With product groups, the slide is kept only when every
                                // referenced product group row uses one of the slide's own detail
                                // groups and detail products. A slide that is missing either list
                                // gets no rows and is removed later.
                                if (productGroups.Count > 0) { // a combinatorial product group is present, we need to check its validity in product group table
                                    var detailGroupHashSet = detailGroups.ToHashSet();
                                    var detailProductHashSet = detailProducts.ToHashSet();
                                    var productGroupsString = StringUtils.ToCommaSeperated(productGroups);

                                    if (detailGroupHashSet.Count > 0 && detailProductHashSet.Count > 0 && conn.ExecuteScalar<int>($"SELECT COUNT(*) FROM {COMBINED_PRODUCT_GROUP} WHERE id IN {productGroupsString} "
                                        + $"AND (product_catalog__v NOT IN ({string.Join(",", detailGroupHashSet.Select(v => "?"))}) "
                                        + $"OR product__v NOT IN ({string.Join(",", detailProductHashSet.Select(v => "?"))}))", detailGroupHashSet.Concat(detailProductHashSet).Cast<object>().ToArray()) == 0) { // Static JBC Content
                                        // Detail products are written first without a group, and
                                        // the group rows follow with their own product and catalog
                                        // pairs.
                                        foreach (var detailProduct in detailProducts) { // We don't want the detail_products catalog properties to persist so we insert them separately
                                            conn.Execute($"REPLACE INTO {DOC_PROD_LOOKUP} ({"id"}, {"detail_product__v"}) VALUES (?, ?)", readId, detailProduct);
                                        }

                                        conn.Execute($"REPLACE INTO {DOC_PROD_LOOKUP} SELECT  ? as id, product__v as detail_product__v ,product_catalog__v as detail_group__v from {COMBINED_PRODUCT_GROUP} where id IN {productGroupsString}", readId);
                                    }
                                } else {
                                    if(detailGroups.Count > 0) {
                                        // A detail group is attached only when exactly one is
                                        // given. With two or more the slide gets no lookup rows
                                        // and is deleted by the slide cleanup.
                                        if(detailGroups.Count == 1) {
                                            foreach(var detailProduct in detailProducts) {
                                                conn.Execute($"REPLACE INTO {DOC_PROD_LOOKUP} ({"id"}, {"detail_product__v"}, {"detail_group__v"}) VALUES (?, ?, ?)", readId, detailProduct, detailGroups[0]);
                                            }
                                        }
                                    } else {
                                        foreach (var detailProduct in detailProducts) {
                                            conn.Execute($"REPLACE INTO {DOC_PROD_LOOKUP} ({"id"}, {"detail_product__v"}) VALUES (?, ?)", readId, detailProduct);
                                        }
                                    }
                                }
                            }
                        }
                    } else {
                        // Without product-group support, only detail products are considered, and
                        // detail groups are ignored.
                        var cmd = conn.CreateCommand();
                        cmd.CommandText = $"SELECT id, detail_product__v , detail_group__v, product_group__v FROM CombinedDocuments WHERE type__v = 'slide__v' AND detail_product__v <> ''";
                        using (var reader = cmd.ExecuteReader()) {
                            var detailProductsIndex = reader.GetOrdinal("detail_product__v");
                            var idIndex = reader.GetOrdinal("id");

                            while (reader.Read()) {
                                var readId = reader.VGetString(idIndex);
                                var readDetailProduct = reader.VGetString(detailProductsIndex);
                                var detailProducts = readDetailProduct.IsSomething() ? readDetailProduct.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() : new List<string>();

                                foreach (var detailProduct in detailProducts) {
                                    conn.Execute($"REPLACE INTO {DOC_PROD_LOOKUP} ({"id"}, {"detail_product__v"}) VALUES (?, ?)", readId, detailProduct);
                                }
                            }
                        }
                    }

                    // Lookup rows for products outside the rep's product tree are removed. The
                    // added clauses mirror the key message rules of the legacy build.
                    var deleteDocProdLookupProd = $"DELETE FROM DocProdLookup WHERE (detail_product__v <> '' AND detail_product__v NOT IN (SELECT id FROM temp_related_products))";

                    if (detailGroupExists && detailProductFieldExists && DetailGroupExistsInProductTable) {
                        deleteDocProdLookupProd += $" OR (detail_group__v <> '' AND (detail_group__v NOT IN (SELECT id FROM temp_related_products) OR NOT EXISTS (SELECT 1 FROM CombinedProductGroup pg WHERE pg.product__v <> '' AND pg.product__v = DocProdLookup.detail_product__v AND pg.product_catalog__v = DocProdLookup.detail_group__v)))";
                        deleteDocProdLookupProd += $" OR ((detail_group__v = '' OR detail_group__v IS NULL) AND EXISTS (SELECT 1 FROM CombinedProductGroup pg WHERE pg.product__v <> '' AND pg.product__v = DocProdLookup.detail_product__v))";
                    }

                    conn.Execute(deleteDocProdLookupProd);

                    // A slide that declares any product, group or product group but has no lookup
                    // row left is removed. Slides that declare none are kept.
                    if (detailGroupExists && detailProductFieldExists && productGroupExists) {
                        conn.Execute($"DELETE FROM CombinedDocuments WHERE type__v = 'slide__v' AND (detail_product__v <> '' OR detail_group__v <> '' OR product_group__v <> '') " +
                                            $"AND id NOT IN (SELECT DISTINCT id FROM DocProdLookup)");
                    } else {
                        conn.Execute($"DELETE FROM CombinedDocuments WHERE type__v = 'slide__v' AND detail_product__v <> ''  " +
                                            $"AND id NOT IN (SELECT DISTINCT id FROM DocProdLookup)");
                    }

                    // A document whose relationship targets a document no longer present is
                    // removed. This is a single pass, so a removal here does not cascade to
                    // documents that pointed at it.
                    conn.Execute($"DELETE FROM CombinedDocuments WHERE EXISTS (SELECT 1 FROM CombinedRelationships WHERE CombinedRelationships.source_doc_id__v = CombinedDocuments.document_id AND NOT EXISTS (SELECT 1 FROM CombinedDocuments WHERE document_id = CombinedRelationships.target_doc_id__v))");
                    // A binder version is removed when any of its content documents is gone.
                    conn.Execute($"DELETE FROM CombinedDocuments WHERE EXISTS (SELECT 1 FROM CombinedBinders WHERE CombinedBinders.parent_binder_id__sys = CombinedDocuments.document_id AND CombinedBinders.parent_binder_major_version__sys = CombinedDocuments.major_version_number__v AND CombinedBinders.parent_binder_minor_version__sys = CombinedDocuments.minor_version_number__v AND NOT EXISTS (SELECT 1 FROM CombinedDocuments WHERE document_id = CombinedBinders.content_id__sys))");
                    // Binder nodes are kept only while their exact parent binder version is still
                    // present. This has to run after the binder removal above.
                    conn.Execute($"DELETE FROM CombinedBinders WHERE NOT EXISTS (SELECT 1 FROM CombinedDocuments WHERE CombinedDocuments.document_id = CombinedBinders.parent_binder_id__sys AND CombinedDocuments.major_version_number__v = CombinedBinders.parent_binder_major_version__sys AND CombinedDocuments.minor_version_number__v = CombinedBinders.parent_binder_minor_version__sys)");

                    // Passive CLM will lose view access to downloaded files after a sync, build all tables with _b suffix to protect data integrity
                    conn.Execute("DROP TABLE IF EXISTS ActiveBinderNodes_b");
                    conn.Execute("DROP TABLE IF EXISTS ActiveDocuments_b");
                    conn.Execute($"CREATE TABLE ActiveBinderNodes_b AS SELECT * FROM  CombinedBinders");
                    conn.Execute($"CREATE TABLE ActiveDocuments_b AS SELECT * FROM  CombinedDocuments");

                    conn.Execute("DROP TABLE IF EXISTS temp_related_products;");
                    conn.Execute("DROP TABLE IF EXISTS DocProdLookup;");
                    conn.Execute("DROP TABLE IF EXISTS CombinedDocuments;");
                    conn.Execute("DROP TABLE IF EXISTS CombinedBinders;");
                    conn.Execute("DROP TABLE IF EXISTS CombinedRelationships;");
                    conn.Execute("DROP TABLE IF EXISTS CombinedProducts;");
                    conn.Execute("DROP TABLE IF EXISTS CombinedMySetup;");
                    conn.Execute("DROP TABLE IF EXISTS CombinedProductGroup;");

                    conn.Commit();
                    return true;
                }
                catch (SQLiteException exception) {
                    conn.Rollback();
                    // Check if we're set up to retry and the error isn't fatal. These errors can occur pretty commonly if we're in the middle of
                    // syncing and some other thread comes along and does a db operation.
                    var errorCodeEnum = exception.Result;
                    if ((errorCodeEnum == SQLite3.Result.Locked || errorCodeEnum == SQLite3.Result.Busy) && allowRetry) {
                        retryFlag = true;
                    }

                    ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("InternalError", "RepoSync", "SQLite Error in BuildDocHelperTables - " + exception.Message
                                                                                                + " Retry Operation - " + retryFlag);
                }
                catch (Exception ex) {
                    conn.Rollback();
                    ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("InternalError", "RepoSync", "Error in BuildDocHelperTables - " + ex.Message);
                }
            }

            // Finally, we can retry the whole operation if we gotta
            if (retryFlag) {
                await Task.Delay(20000);
                return await BuildDocHelperTables(conn, syncObjects, refreshedObjects, forceBuild, false);
            }

            return false;
        }

        /// <summary>
        /// Uses the object's describe metadata when the object was just synced or refreshed,
        /// falling back to the stored field definitions. A refreshed object with no describe data
        /// reports false, because stored definitions may list fields that were deleted.
        /// </summary>
        private static bool CheckFieldExistence(string vObjectName, string fieldName, HashSet<string> syncObjects, HashSet<string> refreshedObjects) {
            if (refreshedObjects.Contains(vObjectName) || syncObjects.Contains(vObjectName)) {

                // Check the old metadata first, since that's more likely to exist post-sync
                var metadata = MetadataProvider.GetDescribeObjectBResult(vObjectName);
                if (metadata != null) {
                    return metadata.Fields.Any(x => x.Name == fieldName);
                }

                // Then check the new metadata
                var objDef = MetadataProvider.GetDescribeObjectNewResult(vObjectName);
                if (objDef != null) {
                    return objDef.Fields.Any(x => x.Name == fieldName);
                }

                // If we're here, the metadata is probably gone, so we'll check the metadata table for a fallback value.
                // But if we refreshed the object, we don't want to do that because users can delete fields that exist in the metadata (which never gets cleared)
                // so check for that.
                if (refreshedObjects.Contains(vObjectName)) {
                    return false;
                }

                return (MetadataProvider.GetFieldDefn(vObjectName, fieldName) != null);

            } else {
                return (MetadataProvider.GetFieldDefn(vObjectName, fieldName) != null);
            }
        }

        /// <summary>
        /// Reports whether the tables CreateMergeClmTable will read exist. A refreshed object needs
        /// only "_b", a synced object needs both the live and "_b" tables, and any other object
        /// needs just the live table.
        /// </summary>
        private static bool CheckTableStatus(SQLiteConnectionWithLock conn, string vObjectName, HashSet<string> syncObjects, HashSet<string> refreshedObjects) {
            /* So this is somewhat fragile, because we're going to cache some content offline in temp tables.
             * Ordinarily, we'd rebuild the table if the original object ( Product__v, CLM_Presentation__v, CLM_Presentation_Slide__v, Key_Message__v, MySetupProducts )
             * got downloaded, since that could impact the logic to filter content.
             * Unfortunately, since some of those objects are fairly large, rebuilding an existing db also takes a fair bit of time, so the next time we sync
             * and are preforming the filter, I'm going to check if any of those objects were downloaded, or itf the filter db doesn't exist, before we do the filter logic .
             */

            // If this object is in the sync log, there's two potential tables: `Synced + Offline`, `Synced`, OR else `Synced + Offline`, `Synced` (no `Offline`)
            if (refreshedObjects.Contains(vObjectName)) { // if this object has `Synced + Offline`, `Synced` tables, and edits have been pushed offline, we need to progagate edits backwards to the Synced table
                return (conn.DoesTableExist(vObjectName + "_b"));

            } else if (syncObjects.Contains(vObjectName)) {
                return (conn.DoesTableExist(vObjectName) && conn.DoesTableExist(vObjectName + "_b"));

            } else {
                return (conn.DoesTableExist(vObjectName));
            }
        }

        /// <summary>
        /// Creates newTableName from the object's data. A refreshed object uses "_b" alone. A
        /// synced object takes the live rows, overlays the non-deleted "_b" rows by key, then drops
        /// the ids that "_b" marks deleted. Any other object copies the live table.
        /// </summary>
        private static void CreateMergeClmTable(SQLiteConnectionWithLock conn, string vObjectName, string newTableName, HashSet<string> syncObjects, HashSet<string> refreshedObjects) {

            if (refreshedObjects.Contains(vObjectName)) { // if this object has `Synced + Offline`, `Synced` tables, and edits have been pushed offline, we need to progagate edits backwards to the Synced table
                conn.Execute($"CREATE TEMP TABLE {newTableName} AS SELECT * FROM {vObjectName}_b");
                return;

            } else if (syncObjects.Contains(vObjectName)) {
                conn.CopyTable(vObjectName, newTableName, true);
                // The order matters: the live rows go in first so that REPLACE lets "_b" rows win
                // on conflicting keys.
                conn.Execute("INSERT INTO " + newTableName + " SELECT * FROM " + vObjectName);
                conn.Execute($"REPLACE INTO {newTableName} Select * from {vObjectName}_b WHERE {"IsDeleted"} <> '{"true"}'");
                conn.Execute($"DELETE FROM {newTableName} WHERE {"id"} IN (SELECT {"id"} FROM {vObjectName}_b WHERE {"IsDeleted"} = '{"true"}')");
                return;

            } else {
                conn.Execute("CREATE TEMP TABLE " + newTableName + " AS SELECT * FROM " + vObjectName);
                return;
            }
        }

        /// <summary>
        /// The first edit of a field stores both the original Value and NewValue. Later edits
        /// update only NewValue, so the original stays the value from before the first edit. Errors
        /// are logged, not thrown.
        /// </summary>
        public static void saveOriginalValue(string id, string field, string table, string value, string newValue, SQLiteConnection conn) {
            SQLiteCommand selectCommand = new SQLiteCommand(conn);
            selectCommand.CommandText = "Select id, Field from UpdateLog_vod where id=:1 and Field=:2";
            selectCommand.Bind(":1", id);
            selectCommand.Bind(":2", field);

            SQLiteCommand insertCommand = new SQLiteCommand(conn);
            try {
                using(SQLiteDataReader myReader = selectCommand.ExecuteReader()){
                    if (myReader.Read()) { // if this object has already been edited, we don't want to overwrite the original value
                        insertCommand.CommandText = "Update UpdateLog_vod set NewValue=:1 where id=:2 and Field=:3";
                        insertCommand.Bind(":1", newValue);
                        insertCommand.Bind(":2", id);
                        insertCommand.Bind(":3", field);
                    }else { // in offline mode, we will eventually lose the ability to fetch the original values from Salesforce, so we save them in the local database
                        insertCommand.CommandText = "Insert into UpdateLog_vod (id, Field, ObjectType, Value, NewValue) values (:1,:2,:3,:4,:5)";
                        insertCommand.Bind(":1", id);
                        insertCommand.Bind(":2", field);
                        insertCommand.Bind(":3", table);
                        insertCommand.Bind(":4", value);
                        insertCommand.Bind(":5", newValue);
                    }
                }

                insertCommand.ExecuteNonQuery();
                Logger.Debug("SQL", insertCommand.CommandText);
            }
            catch (Exception e) {
                Logger.WriteException("saveOriginalValue", e);
            }
        }

        public static void addObject(string id, string table) {
            var _dbConnectionProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
            addObject(id, table, _dbConnectionProvider.SqliteConn);
        }

        public static void addObject(string id, string table, SQLite.SQLiteConnection conn) {
            SQLiteCommand insertCommand = new SQLiteCommand(conn);
            // REPLACE keeps a single AddLog entry per id, and adding the same id again refreshes
            // its CreatedDate.
            insertCommand.CommandText = "Replace into AddLog_vod (id, ObjectType, CreatedDate) values (:1,:2,:3)";
            insertCommand.Bind(":1", id);
            insertCommand.Bind(":2", table);
            insertCommand.Bind(":3", LocalizationUtils.getDBNow());
            insertCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Null gives null. Ids shorter than 20 characters are returned unchanged as server ids.
        /// Otherwise the server id of the row with that mobile id is returned, or null if there is
        /// none.
        /// </summary>
        public static string getSFIdFromMobileId(string mobileId, string sObject) {
            if(mobileId == null){
                return null;
            }

            if(mobileId.Length < 20){
                return mobileId;
            }

            var localDatabaseConn = DbFunc.NewPooledConn;
            using (localDatabaseConn.Lock()) {
                SQLiteCommand selectCommand = new SQLiteCommand(localDatabaseConn);
                try {
                    selectCommand.CommandText = "Select id from " + sObject + " Where " + "mobile_id__v" + " =:1";
                    selectCommand.Bind(":1", mobileId);
                    using (SQLiteDataReader myReader = selectCommand.ExecuteReader()) {
                        if (myReader.Read()) {
                            return myReader.VGetString(0);
                        }
                    }
                } catch {
                    Logger.Critical("getSFIdFromMobileId", "Object not existing");
                }
            }

            return null;
        }

        public static bool ExistingUploadTransaction(SQLiteConnection conn, string Id, string groupId) {
            try{
                // True when the id, as a server or mobile id, is already queued under a different
                // group.
                var query = conn.CreateCommand("Select SObjectId FROM UpdateQueue_vod WHERE (SObjectId = :1 OR MobileId = :1) AND GroupId <> :2");
                query.Bind(":1", Id);
                query.Bind(":2", groupId);

                // return the string in case we want to use it in the future
                return (!string.IsNullOrEmpty(query.ExecuteScalar<string>()));

            }catch (Exception e) {
                Logger.WriteException("CommFunc existingUploadTransaction", e);
            }

            return false;
        }

        /// <summary>
        /// Returns id when it exists, otherwise the id of the row whose mobile_id__v equals
        /// mobile_id, or null.
        /// </summary>
        public static string getUpdateId(SQLiteConnection conn, string objectType, string id, string mobile_id) {
            SQLiteCommand selectCommand = conn.CreateCommand();
            selectCommand.CommandText = "Select id from " + objectType + " where id = :1";
            selectCommand.Bind(":1", id);

            SQLiteDataReader selectReader = null;
            try {
                selectReader = selectCommand.ExecuteReader();
                if (selectReader.Read()) {
                    return id;
                } else {
                    selectCommand.CommandText = "Select id from " + objectType + " where " + "mobile_id__v" + " = :1";
                    selectCommand.Bind(":1", mobile_id);
                    using (SQLiteDataReader mobileSelectReader = selectCommand.ExecuteReader()) {
                        if (mobileSelectReader.Read()) {
                            return mobileSelectReader.VGetString(0);
                        }
                    }
                }
            }catch (Exception e) {
                Logger.Error("getUpdateId", e.Message);
                Logger.Info("getUpdateId", e.StackTrace);
            }
            finally {
                selectCommand.VDispose(selectReader);
            }

            return null;
        }

        /// <summary>
        /// Errors are swallowed, so a missing table yields an empty list.
        /// </summary>
        public static IList<string> getObjectIds(SQLiteConnection conn, string objectType) {
            List<string> list = new List<string>();

            SQLiteCommand selectCommand = conn.CreateCommand();
            selectCommand.CommandText = "Select id from " + objectType;

            try {
                using(SQLiteDataReader myReader = selectCommand.ExecuteReader()){
                    while (myReader.Read()) {
                        list.Add(myReader.VGetString(0));
                    }
                }
            }catch (Exception) {}
            return list;
        }
    }
}
