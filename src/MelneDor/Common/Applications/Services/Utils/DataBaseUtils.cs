/*
 * Builds the local SQLite tables for synced vault objects and rebuilds a derived full-text search
 * table. CreateTable turns an object's metadata description into a CREATE TABLE statement, drops
 * and recreates the table, and then adds indexes picked by needCreateIndex and the static
 * _indexFields map, with IsIndexDefined checked before each index. GetSafeName and
 * GetVObjectNameFromSafeName map between object names and table names, so the single-argument
 * CreateTable accepts either. BuildSearchIndex fills the EnhancedSearchIndex table from either
 * document and binder tables or presentation and key message tables. Both paths first queue every
 * statement and then run them in one transaction under the main database write lock. The other
 * public members build REPLACE statements, read a table's column names and look up product names.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.ViewModels.Sync;
using SeltaVo.Database;
using SeltaVo.Service;
using SeltaVo.Utility;

namespace MelneDor.Common.Applications.Services.Utils
{
    public class DataBaseUtils : IDataBaseUtils
    {
        /// <summary>
        /// Per object (table) name, the fields that get an index in addition to the ones
        /// needCreateIndex matches for every object. Lookups use the default case-sensitive string
        /// comparer and the name after GetSafeName, so the keys must match table names exactly.
        /// </summary>
        private static Dictionary<string, ISet<string>> _indexFields = new Dictionary<string, ISet<string>>()
        {
                { "product__v", new HashSet<string> { "product_type__v", "parent_product__v" } },
                { "order__v", new HashSet<string> { "order_status__v" } },
                { "medical_inquiry__v", new HashSet<string> { "medical_inquiry_status__v" } },
                { "inventory_monitoring__v", new HashSet<string> { "inventory_monitoring_status__v" } },
                { "inventory_monitoring_line__v", new HashSet<string> { "Inventory_Monitoring_vod__c" } },
                { "order_line__v", new HashSet<string> { "Order_vod__c" } },
                { "affiliation__v", new HashSet<string> { "from_account__v", "to_account__v", "from_person__v", "to_person__v" } },
                { "child_account__v", new HashSet<string> { "Child_Account_vod__c", "Parent_Account_vod__c" } },
                { "pricing_rule__v", new HashSet<string> { "product__v", "order_campaign__v", "contract__v", "account__v", "account_group__v", "object_type__v"} },
                { "product_metrics__v", new HashSet<string> { "Products_vod__c" } },
                { "cycle_plan_target__v", new HashSet<string> { "Cycle_Plan_Account_vod__c" } },
                { "event_attendee__v", new HashSet<string> { "Medical_Event_vod__c" } },
                { "key_message__v", new HashSet<string> { "product__v" } },
                { "contract__v", new HashSet<string> { "contract_status__v", "object_type__v" } },
                { "contract_partner__v", new HashSet<string> { "contract_partner_status__v"}}
        };
        private ILogWrapper _logger;
        private IMetadataProvider _metadata;
        private IDataBaseService _databaseService;
        private IKeyMessageFolderNaming _kmFolderNaming;
        private bool _hasNewerDataBeenInserted;

        /// <summary>
        /// Static, so one lock and one map are shared by every instance; ProductId2Name reads
        /// _mapProductId2Name only while holding this lock.
        /// </summary>
        private static readonly object _productId2NameLock = new object();
        private static readonly Dictionary<string, string> _mapProductId2Name = new Dictionary<string, string>();

        public DataBaseUtils(ILogWrapper logger, IMetadataProvider metadata, IDataBaseService databaseService, IKeyMessageFolderNaming kmFolderNaming)
        {
            _logger = logger;
            _metadata = metadata;
            _databaseService = databaseService;
            _kmFolderNaming = kmFolderNaming;
        }

        /// <summary>
        /// Maps the name back to the object name to fetch its description, and the overload maps it
        /// forward again to the table name. For example, "Group1" becomes "Group" for the metadata
        /// lookup and "Group1" for the table. Returns false without touching the database when
        /// there is no description or no main connection.
        /// </summary>
        public bool CreateTable(string vObjectName)
        {
            vObjectName = GetVObjectNameFromSafeName(vObjectName);
            DescribeObjectResult desc = _metadata.GetDescribeObjectResult(vObjectName);
            var conn = _databaseService.MainDbConn;
            if (desc == null || conn == null)
            {
                return false;
            }
            return CreateTable(vObjectName, desc, conn);
        }
        /// <summary>
        /// The result turns false only when the DROP or CREATE throws. Index failures are logged
        /// and leave the result true. Every statement runs through the service's NoLock methods on
        /// the given connection.
        /// </summary>
        public bool CreateTable(string vObjectName, DescribeObjectResult desc, SQLiteConnectionWithLock conn)
        {
            bool result = true;
            // Converted to the table name before any SQL is built, so the Account and Benefit
            // checks below compare table names, not object names.
            vObjectName = GetSafeName(vObjectName);

            // Every table gets a text primary key named id plus text flag columns that default to
            // the string 'false', not a boolean.
            var sb = new System.Text.StringBuilder("CREATE table ")
                .Append(vObjectName)
                .Append(" (id TEXT primary key, IsChanged_vod TEXT DEFAULT 'false', IsNew_vod TEXT DEFAULT 'false' ");
            sb.Append(", IsDeleted TEXT DEFAULT 'false' ");
            // Account is the only table that gets a Territory column, and the metadata does not
            // supply it.
            if (vObjectName.Equals("Account"))
            {
                sb.Append(", Territory TEXT ");
            }
            if (new List<String> { "Benefit_Design_vod__c", "Benefit_Design_Line_vod__c" }.Contains(vObjectName))
            {
                sb.Append(", LastViewedDate TEXT, LastReferencedDate TEXT ");
            }

            // getExtraFields adds computed columns (the __x names) for key_message__v and call2__v
            // as plain TEXT with no default.
            var extraFields = getExtraFields(vObjectName);
            foreach (var extraField in extraFields)
            {
                sb.Append($", {extraField} TEXT ");
            }
            foreach (Field field in desc.Fields)
            {
                // id is skipped because it is already declared as the primary key, and a second id
                // column would make the CREATE fail.
                if (!field.Name.Equals("id"))
                {
                    // Number fields map by scale and precision: scale 0 gives INTEGER, precision
                    // under 15 gives DECIMAL, otherwise TEXT. A non-nillable field defaults to 0
                    // only when precision is under 15, so a TEXT column never gets a numeric
                    // default.
                    if (field.Type == FieldType.Number)
                    {
                        // Worked cases: scale 0 with precision 18 gives INTEGER with no DEFAULT
                        // even when non-nillable, because the default check uses precision alone.
                        // Scale 2 with precision 10 gives DECIMAL DEFAULT 0 when non-nillable.
                        if (field.Scale == 0)
                        {
                            sb.Append(", ").Append(DBUtils.Esc(field.Name)).Append(" INTEGER");
                        }
                        else if (field.Precision < 15)
                        {
                            sb.Append(", ").Append(DBUtils.Esc(field.Name)).Append(" DECIMAL");
                        }
                        else
                        {
                            sb.Append(", ").Append(DBUtils.Esc(field.Name)).Append(" TEXT");
                        }
                        if (!field.Nillable && field.Precision < 15)
                        {
                            sb.Append(" DEFAULT 0");
                        }
                    }
                    else
                    {
                        // Every non-number type, dates and booleans included, is stored as TEXT,
                        // and a non-nillable one defaults to an empty string.
                        sb.Append(", ").Append(DBUtils.Esc(field.Name)).Append(" TEXT");
                        if (!field.Nillable)
                        {
                            sb.Append(" DEFAULT ''");
                        }
                    }
                }
            }
            sb.Append(")");
            try
            {
                // Dropping first means a rebuild discards every existing row and the old column
                // layout, not just the schema.
                _databaseService.ExecuteNonQueryNoLock(conn, "DROP TABLE IF EXISTS " + vObjectName);
                _databaseService.ExecuteNonQueryNoLock(conn, sb.ToString());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                result = false;
            }

            // Existence is checked again instead of relying on result, so indexing is skipped only
            // when no table with this name is present after the DROP and CREATE.
            if (_databaseService.DoesTableExistNoLock(conn, vObjectName ?? ""))
            {
                // Only described fields are looped over, so computed columns such as
                // Product_Name_vod__x are never indexed here. The key_message__v block below
                // indexes that one.
                foreach (Field field in desc.Fields)
                {
                    if (needCreateIndex(vObjectName, field.Name))
                    {
                        // Each index has its own try, so one failing index does not stop the rest.
                        try
                        {
                            // The first choice is table_field_idx. If that name is already in
                            // sqlite_master, table_field_idx2 is tried instead, and if both exist
                            // nothing is created.
                            String indexName = vObjectName + "_" + field.Name + "_idx";
                            if (!IsIndexDefined(conn, indexName))
                            {
                                _databaseService.ExecuteNonQueryNoLock(conn, $"Create Index {indexName} on {vObjectName} ({DBUtils.Esc(field.Name)})");
                            }
                            else
                            {
                                indexName = vObjectName + "_" + field.Name + "_idx2";
                                if (!IsIndexDefined(conn, indexName))
                                {
                                    _databaseService.ExecuteNonQueryNoLock(conn, $"Create Index {indexName} on {vObjectName} ({DBUtils.Esc(field.Name)})");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                        }
                    }
                }

                try
                {
                    // Both extra key_message__v indexes share one try. If the table has no
                    // segment__v column, that CREATE throws and is logged, after the
                    // Product_Name_vod__x index has already been made.
                    if (vObjectName == "key_message__v")
                    {
                        String indexName = vObjectName + "_" + "Product_Name_vod__x" + "_idx";
                        if (!IsIndexDefined(conn, indexName))
                        {
                            _databaseService.ExecuteNonQueryNoLock(conn, $"Create Index {indexName} on {vObjectName} (Product_Name_vod__x)");
                        }

                        indexName = vObjectName + "_" + "segment__v" + "_idx";
                        if (!IsIndexDefined(conn, indexName))
                        {
                            _databaseService.ExecuteNonQueryNoLock(conn, $"Create Index {indexName} on {vObjectName} (segment__v)");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Counts sqlite_master rows of type index with this name, with single quotes doubled
        /// inside the literal. An empty name or a failed query returns false, so the caller then
        /// tries to create the index.
        /// </summary>
        private bool IsIndexDefined(SQLiteConnectionWithLock conn, string indexName)
        {
            try
            {
                if (string.IsNullOrEmpty(indexName)) return false;

                var sql = "Select Count() from sqlite_master Where type = 'index' AND name = '" + indexName.Replace("'", "''") + "'";
                return (_databaseService.QueryScalarNoLock<int>(conn, sql) > 0);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Two global tiers are checked before the per-object map. account__v and call_date__v are
        /// substring matches, so from_account__v or primary_account__v matches on any table. The
        /// other names must match exactly. For example, product_type__v is indexed only on
        /// product__v, through _indexFields, while parent_product__v is indexed on every table.
        /// </summary>
        private static bool needCreateIndex(string vObjectName, string fieldName)
        {
            if (fieldName.Contains("account__v")
                || fieldName.Contains("call_date__v") || fieldName.Equals("call2__v")
                || fieldName.Equals("parent_call__v")
                || fieldName.Equals("UserId") || fieldName.Equals("TerritoryId")
                || fieldName.Equals("Call_vod__c") || fieldName.Equals("parent_product__v"))
            {
                return true;
            }
            if (_indexFields.TryGetValue(vObjectName, out var fields) && fields.Contains(fieldName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Group and Case are SQL keywords, and only these two names are renamed; every other name
        /// passes through unchanged. A null name throws here, unlike in GetVObjectNameFromSafeName.
        /// </summary>
        public static String GetSafeName(String tableName)
        {
            if (tableName.Equals("Group"))
                return "Group1";
            if (tableName.Equals("Case"))
                return "Case_vod";
            else
                return tableName;
        }

        /// <summary>
        /// Inverse of GetSafeName. Null or empty input comes back unchanged instead of throwing.
        /// </summary>
        public static String GetVObjectNameFromSafeName(String safeName)
        {
            if (!String.IsNullOrEmpty(safeName))
            {
                if (safeName.Equals("Group1"))
                    return "Group";
                if (safeName.Equals("Case_vod"))
                    return "Case";
            }
            return safeName;

        }

        /// <summary>
        /// A missing key counts as a match only when the expected value is null or empty. A present
        /// key must equal the value exactly, so a stored null matches only a null value. A null
        /// newData throws.
        /// </summary>
        private bool UserFieldMatch(string value, string fieldname, Dictionary<string, string> newData)
        {
            if (!newData.ContainsKey(fieldname))
            {
                if (string.IsNullOrEmpty(value))
                {
                    return true;
                }
                return false;
            }
            else
            {
                return newData[fieldname] == value;
            }
        }

        /// <summary>
        /// Returns a new list on each call, empty for null, empty or unlisted names. The switch
        /// compares table names as passed in by CreateTable.
        /// </summary>
        private List<string> getExtraFields(string objName)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(objName))
            {
                return result;
            }

            switch (objName)
            {
                case "key_message__v":
                    result = new List<String> { "Product_Name_vod__x" };
                    break;
                case "call2__v":
                    result = new List<String> { "Restricted_Product_Names_vod__x", "Segmentations_vod__x", "Tsf_Allowed_Products_vod__x" };
                    break;
            }
            return result;
        }

        /// <summary>
        /// Builds e.g. Replace into T (a,b) values (?,?), with one positional placeholder per field
        /// in list order, so the caller binds values in the same order. REPLACE deletes any row
        /// that conflicts on the primary key before inserting. The table name is used as given,
        /// without GetSafeName.
        /// </summary>
        public string buildInsertStatement(string vObjectName, List<string> fieldNames)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("Replace into ");
            sb.Append(vObjectName).Append(" (");

            System.Text.StringBuilder sb2 = new System.Text.StringBuilder(" values (");
            bool first = true;
            int count2 = 1;
            foreach (string field in fieldNames)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(",");
                    sb2.Append(",");
                }

                sb.Append(DBUtils.Esc(field));
                sb2.Append("?");
                count2++;
            }
            sb2.Append(")");
            sb.Append(")").Append(sb2);
            return sb.ToString();
        }

        /// <summary>
        /// Multi-row form: the column names are wrapped in double quotes directly instead of going
        /// through DBUtils.Esc. Only the number of rows is used, never their values. Two fields and
        /// three rows give VALUES (?,?),(?,?),(?,?), so the caller binds six parameters, row after
        /// row.
        /// </summary>
        public string buildInsertStatement(string vObjectName, List<string> fieldNames, List<List<object>> rows)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append($"Replace into {vObjectName} ({string.Join(",", fieldNames.Select(s => "\"" + s + "\""))})");

            var valuesStatement = new List<string>();
            foreach (var row in rows)
            {
                var singleRowStatement = new List<string>();
                foreach (var field in fieldNames)
                {
                    singleRowStatement.Add("?");
                }
                valuesStatement.Add("(" + string.Join(",", singleRowStatement) + ")");
            }

            sb.Append($" VALUES {string.Join(",", valuesStatement)}");

            return sb.ToString();
        }

        /// <summary>
        /// The config service is resolved through the service locator on every call. Both builders
        /// write the same EnhancedSearchIndex layout, so readers of that table do not depend on
        /// which path ran.
        /// </summary>
        public bool BuildSearchIndex()
        {
            var clmConfigService = ServiceLocator.Current.GetInstance<IClmConfigService>();
            if (clmConfigService.IsClmDocumentModelEnabled())
            {
                return buildDocumentSearchIndex();
            }

            return buildLegacySearchIndex();
        }

        /// <summary>
        /// Returns false before changing anything when documents or binder_node__sys is missing.
        /// Every read happens first and only queues commands, so the old index stays in place until
        /// the final commit.
        /// </summary>
        private bool buildDocumentSearchIndex()
        {
            String tableName = "EnhancedSearchIndex";
            bool result = false;

            try
            {
                SQLiteConnectionWithLock myConn = _databaseService.MainDbConn;
                if (!_databaseService.DoesTableExistNoLock(myConn, "documents")
                    || !_databaseService.DoesTableExistNoLock(myConn, "binder_node__sys"))
                {
                    return false;
                }

                // Collected instead of executed, so the DROP, CREATE and every REPLACE commit or
                // roll back together.
                List<SQLiteCommand> commands = new List<SQLiteCommand>();
                commands.Add(_databaseService.CreateCommand(myConn, "DROP TABLE IF EXISTS " + tableName));

                var sb = new System.Text.StringBuilder($"create table {tableName} (Id VARCHAR(18)")
                    .Append(", KeyMessagesSearchDataIndex VARCHAR(20000)")
                    .Append(", PresentationSearchDataIndex VARCHAR(2000)")
                    .Append(")");
                commands.Add(_databaseService.CreateCommand(myConn, sb.ToString()));

                // Lookup maps: documents reference keyword, product and product group by id.
                // Resolve those ids against optional lookup tables when present.
                Dictionary<string, string> keywordNames = new Dictionary<string, string>();
                if (_databaseService.DoesTableExistNoLock(myConn, "keyword__v"))
                {
                    // Each reader holds its own connection lock only while it runs, and releases
                    // it before the next query.
                    using (myConn.Lock(false))
                    using (var rdr = myConn.CreateCommand("SELECT id, name__v FROM keyword__v").ExecuteReader(false))
                    {
                        while (rdr.Read())
                        {
                            var id = rdr.VGetString(0);
                            var name = rdr.VGetString(1);
                            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(name))
                            {
                                // Rows with no id or no name are skipped, and a repeated id keeps
                                // the last name read.
                                keywordNames[id] = name;
                            }
                        }
                    }
                }

                Dictionary<string, string> productNames = new Dictionary<string, string>();
                if (_databaseService.DoesTableExistNoLock(myConn, "product__v"))
                {
                    using (myConn.Lock(false))
                    using (var rdr = myConn.CreateCommand("SELECT id, name__v FROM product__v").ExecuteReader(false))
                    {
                        while (rdr.Read())
                        {
                            var id = rdr.VGetString(0);
                            var name = rdr.VGetString(1);
                            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(name))
                            {
                                productNames[id] = name;
                            }
                        }
                    }
                }

                Dictionary<string, string> productGroupNames = new Dictionary<string, string>();
                if (_databaseService.DoesTableExistNoLock(myConn, "product_group__v"))
                {
                    using (myConn.Lock(false))
                    using (var rdr = myConn.CreateCommand("SELECT id, product__v FROM product_group__v").ExecuteReader(false))
                    {
                        while (rdr.Read())
                        {
                            var id = rdr.VGetString(0);
                            var productNameField = rdr.VGetString(1);
                            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(productNameField))
                            {
                                // The value stored is the group's product__v, a product id rather
                                // than a name. Later it is added to the product id set and turned
                                // into a name through productNames.
                                productGroupNames[id] = productNameField;
                            }
                        }
                    }
                }

                // Binder content: (binder id, major version, minor version) -> slide(s) (content id, order)
                Dictionary<(string id, int? majorVersion, int? minorVersion), List<(string contentId, int? order)>> binderBySlideDocs
                    = new Dictionary<(string, int?, int?), List<(string, int?)>>();
                using (myConn.Lock(false))
                using (var rdr = myConn.CreateCommand("SELECT parent_binder_id__sys, parent_binder_major_version__sys, parent_binder_minor_version__sys, content_id__sys, order__sys FROM binder_node__sys").ExecuteReader(false))
                {
                    while (rdr.Read())
                    {
                        var parentDocId = rdr.VGetString(0);
                        if (string.IsNullOrEmpty(parentDocId)) continue;
                        // The key includes both versions, so nodes of different binder versions
                        // stay apart. Presentations look this up with parsed int versions, so a
                        // node whose version columns are null never matches.
                        var key = (parentDocId, rdr.VGetInt32(1), rdr.VGetInt32(2));
                        if (!binderBySlideDocs.TryGetValue(key, out var list))
                        {
                            list = new List<(string, int?)>();
                            binderBySlideDocs[key] = list;
                        }
                        list.Add((rdr.VGetString(3), rdr.VGetInt32(4)));
                    }
                }

                // Slide side info keyed by document_id.
                Dictionary<string, List<(string name, string title, string keyword, string status, int majorVer, int minorVer, string product)>> slidesByDocId
                    = new Dictionary<string, List<(string, string, string, string, int, int, string)>>();
                using (myConn.Lock(false))
                using (var rdr = myConn.CreateCommand("SELECT document_id, name__v, title__v, keyword__v, status__v, major_version_number__v, minor_version_number__v, detail_product__v FROM documents WHERE type__v = 'slide__v'").ExecuteReader(false))
                {
                    while (rdr.Read())
                    {
                        var docId = rdr.VGetString(0);
                        if (string.IsNullOrEmpty(docId)) continue;
                        // A missing or non-numeric version parses as 0, which ranks it lowest when
                        // the newest slide version is chosen.
                        int.TryParse(rdr.VGetString(5), out var majorVer);
                        int.TryParse(rdr.VGetString(6), out var minorVer);
                        // One document_id can have several rows, one per version. All of them are
                        // kept, and the version is chosen later per presentation.
                        if (!slidesByDocId.TryGetValue(docId, out var list))
                        {
                            list = new List<(string, string, string, string, int, int, string)>();
                            slidesByDocId[docId] = list;
                        }
                        list.Add((rdr.VGetString(1), rdr.VGetString(2), rdr.VGetString(3), rdr.VGetString(4), majorVer, minorVer, rdr.VGetString(7)));
                    }
                }

                string replaceQuery = $@"replace into {tableName} (Id, KeyMessagesSearchDataIndex, PresentationSearchDataIndex) values (?,?,?)";
                using (myConn.Lock(false))
                using (var rdr = myConn.CreateCommand("SELECT id, document_id, name__v, description__v, detail_product__v, product_group__v, detail_group__v, keyword__v, status__v, major_version_number__v, minor_version_number__v, title__v FROM documents WHERE type__v = 'presentation__v'").ExecuteReader(false))
                {
                    while (rdr.Read())
                    {
                        // Column 0 (id) becomes the index row's Id, while column 1 (document_id)
                        // is the value binder nodes refer to as their parent.
                        var pkgDocId = rdr.VGetString(0);
                        var pkgDocIdPlain = rdr.VGetString(1);
                        int.TryParse(rdr.VGetString(9), out var majorVer);
                        int.TryParse(rdr.VGetString(10), out var minorVer);

                        // A presentation with no binder nodes for its exact major and minor
                        // version gets no row in the index.
                        if (!binderBySlideDocs.TryGetValue((pkgDocIdPlain, majorVer, minorVer), out var binderSlides))
                            continue;

                        string pName = rdr.VGetString(2);
                        string pDesc = rdr.VGetString(3);
                        var presentationWords = new List<string> { pName, pDesc, rdr.VGetString(11) };
                        string pProducts = rdr.VGetString(4);
                        string pProductGroups = rdr.VGetString(5);

                        var slideProductIds = new HashSet<string>();
                        // With product groups, the set holds the direct products plus each group's
                        // mapped product. Without groups, it holds the direct products only. For
                        // example, products "p1; p2" and group g1 mapped to p2 give {p1, p2},
                        // because the set drops the duplicate.
                        if (!string.IsNullOrEmpty(pProductGroups))
                        {
                            if (!string.IsNullOrEmpty(pProducts))
                            {
                                foreach (var p in pProducts.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                                    slideProductIds.Add(p);
                            }
                            foreach (var pg in pProductGroups.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                            {
                                if (productGroupNames.TryGetValue(pg, out var mappedPg) && !string.IsNullOrEmpty(mappedPg))
                                    slideProductIds.Add(mappedPg);
                            }
                        }
                        else if (!string.IsNullOrEmpty(pProducts))
                        {
                            foreach (var p in pProducts.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                                slideProductIds.Add(p);
                        }

                        // Ids with no entry in productNames add nothing, and HashSet enumeration
                        // order is not guaranteed, so product names may appear in any order.
                        foreach (var productId in slideProductIds)
                        {
                            if (productNames.TryGetValue(productId, out var pn))
                                presentationWords.Add(pn);
                        }

                        string keywordsRaw = rdr.VGetString(7);
                        if (!string.IsNullOrEmpty(keywordsRaw))
                        {
                            foreach (var kw in keywordsRaw.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                            {
                                if (keywordNames.TryGetValue(kw, out var kwName))
                                    presentationWords.Add(kwName);
                            }
                        }

                        // The status decides the slide version rule. An approved presentation
                        // takes the highest approved version of each slide, and any other status
                        // takes the highest version whatever its status.
                        bool isCurrentPresentation = rdr.VGetString(8) == "approved__v";

                        var keyMsgWords = new List<string>();
                        // Slides are visited by order__sys ascending, and nodes with a null order
                        // sort first.
                        foreach (var (contentId, _) in binderSlides.OrderBy(n => n.order))
                        {
                            if (string.IsNullOrEmpty(contentId)) continue;
                            if (!slidesByDocId.TryGetValue(contentId, out var slideRows)) continue;

                            (string name, string title, string keyword, string status, int majorVer, int minorVer, string product) chosen
                                = isCurrentPresentation
                                    ? slideRows.Where(s => s.status == "approved__v").OrderByDescending(s => s.majorVer).ThenByDescending(s => s.minorVer).FirstOrDefault()
                                    : slideRows.OrderByDescending(s => s.majorVer).ThenByDescending(s => s.minorVer).FirstOrDefault();

                            // When no version qualifies, FirstOrDefault returns the all-null,
                            // all-zero tuple, and the check skips that slide.
                            if (chosen == default((string, string, string, string, int, int, string))) continue;

                            keyMsgWords.Add(chosen.name);
                            keyMsgWords.Add(chosen.title);
                            // Slide keywords are ';'-separated keyword ids resolved through
                            // keywordNames, and ids with no name are dropped. The legacy path
                            // instead uses raw comma-separated keyword text.
                            if (!string.IsNullOrEmpty(chosen.keyword))
                            {
                                foreach (var kw in chosen.keyword.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                                {
                                    if (keywordNames.TryGetValue(kw, out var kwName))
                                        keyMsgWords.Add(kwName);
                                }
                            }

                            if (!string.IsNullOrEmpty(chosen.product))
                            {
                                foreach (var p in chosen.product.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                                {
                                    if (productNames.TryGetValue(p, out var pn))
                                        keyMsgWords.Add(pn);
                                }
                            }
                        }

                        // Nulls are dropped before the newline join. data2 (key message text) is
                        // bound before data because the REPLACE lists KeyMessagesSearchDataIndex
                        // before PresentationSearchDataIndex.
                        String data = string.Join("\n", presentationWords.Where(x => x != null));
                        String data2 = string.Join("\n", keyMsgWords.Where(x => x != null));
                        commands.Add(_databaseService.CreateCommand(myConn, replaceQuery, pkgDocId, data2, data));
                    }
                }

                // Commands run under the main write lock inside one transaction. Any failing
                // command rolls back the whole batch, DROP included, and returns false. The lock
                // is released in finally.
                var myLock = _databaseService.MainDbLock;
                try
                {
                    try
                    {
                        myLock.EnterWriteLock();
                        _databaseService.BeginTransaction(myConn);
                        foreach (var command in commands)
                        {
                            command.ExecuteNonQuery();
                        }
                        _databaseService.Commit(myConn);
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                        result = false;
                        _databaseService.Rollback(myConn);
                    }
                }
                finally
                {
                    myLock.ExitWriteLock();
                }
            }
            catch (Exception ex)
            {
                // Reached when a read or command-building step throws, before any queued command
                // has run.
                _logger.Error(ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Needs metadata for both clm_presentation__v and key_message__v, but does not check that
        /// their tables exist. A missing table makes the query throw, which the outer catch logs
        /// before returning false.
        /// </summary>
        private bool buildLegacySearchIndex()
        {
            bool result = false;
            String tableName = "EnhancedSearchIndex";
            try
            {
                var myConn = _databaseService.MainDbConn;
                var presentationDesc = _metadata.GetDescribeObjectResult("clm_presentation__v");
                var keyMsgDesc = _metadata.GetDescribeObjectResult("key_message__v");

                if (presentationDesc == null || keyMsgDesc == null)
                {
                    return false;
                }

                List<SQLiteCommand> commands = new List<SQLiteCommand>();
                commands.Add(_databaseService.CreateCommand(myConn, "DROP TABLE IF EXISTS " + tableName));

                var sb = new System.Text.StringBuilder($"create table {tableName} (Id VARCHAR(18)")
                    .Append(", KeyMessagesSearchDataIndex VARCHAR(20000)")
                    .Append(", PresentationSearchDataIndex VARCHAR(2000)")
                    .Append(")");
                commands.Add(_databaseService.CreateCommand(myConn, sb.ToString()));

                var queryString = new System.Text.StringBuilder();
                queryString.Append("select p.id, p.name__v");
                // Optional columns are selected only when the metadata describes the field, so
                // EnhancedSearchQryObj properties for absent fields stay null. For example, with
                // no keywords__v on the presentation, presKeyWords is null and no keyword lines
                // are added.
                if (presentationDesc.Fields.Any(x => x.Name.Equals("description__v")))
                {
                    queryString.Append(", p.description__v as 'presDesc'");
                }
                if (presentationDesc.Fields.Any(x => x.Name.Equals("product__v")))
                {
                    queryString.Append(", prod.name__v as 'presProd'");
                }
                if (presentationDesc.Fields.Any(x => x.Name.Equals("keywords__v")))
                {
                    queryString.Append(", p.keywords__v as 'presKeyWords'");
                }
                queryString.Append(", k.name__v as 'keyMsgName'");
                if (keyMsgDesc.Fields.Any(x => x.Name.Equals("description__v")))
                {
                    queryString.Append(", k.description__v as 'keyMsgDesc'");
                }
                if (keyMsgDesc.Fields.Any(x => x.Name.Equals("keywords__v")))
                {
                    queryString.Append(", k.keywords__v as 'keyMsgKeywords'");
                }
                if (keyMsgDesc.Fields.Any(x => x.Name.Equals("product__v")))
                {
                    queryString.Append(", kmprod.name__v as 'keyMsgProd'");
                }
                queryString.Append(" from clm_presentation__v p ");
                queryString.Append("left join product__v prod on p.product__v = prod.id ");
                queryString.Append("left join clm_presentation_slide__v s on s.clm_presentation__v=p.id ");
                // The inner join after the left joins drops presentations that have no slide
                // pointing at an existing key message, so such presentations get no index row.
                queryString.Append("inner join key_message__v k on s.key_message__v=k.id ");
                queryString.Append("left join product__v kmprod on k.product__v=kmprod.id");

                String replaceQuery = $@"replace into {tableName} (Id, KeyMessagesSearchDataIndex, PresentationSearchDataIndex) values (?,?,?)";
                // One group per presentation id and one row per slide's key message, with the
                // presentation columns repeated on every row. That is why the first row supplies
                // the presentation fields.
                var groups = _databaseService.Query<EnhancedSearchQryObj>(myConn, queryString.ToString()).GroupBy(x => x.id);
                foreach (var group in groups)
                {
                    var pId = group.Key;
                    String presentationKw = group.FirstOrDefault().presKeyWords;
                    System.Text.StringBuilder data = new System.Text.StringBuilder(string.Join("\n",
                        new List<string> { group.FirstOrDefault().name__v, group.FirstOrDefault().presDesc, group.FirstOrDefault().presProd }.Where(x => x != null)));
                    if (presentationKw != null)
                    {
                        // Keywords here are free text split on commas, trimmed, with blanks
                        // dropped. For example, "a, ,b" adds the lines a and b.
                        foreach (var prskw in presentationKw.Split(',').Where(x => !string.IsNullOrEmpty(x.Trim())))
                        {
                            data.Append($"\n{prskw.Trim()}");
                        }
                    }
                    System.Text.StringBuilder data2 = new System.Text.StringBuilder();
                    var keyMsgWords = new List<string>();
                    // Every row adds its key message name, description, keywords and product, so a
                    // key message on two slides appears twice.
                    foreach (var kmgp in group)
                    {
                        keyMsgWords.Add(kmgp.keyMsgName);
                        keyMsgWords.Add(kmgp.keyMsgDesc);
                        if (kmgp.keyMsgKeywords != null)
                        {
                            foreach (var kw in kmgp.keyMsgKeywords.Split(',').Where(x => !string.IsNullOrEmpty(x.Trim())))
                            {
                                keyMsgWords.Add(kw.Trim());
                            }
                        }
                        if (kmgp.keyMsgProd != null)
                        {
                            keyMsgWords.Add(kmgp.keyMsgProd);
                        }
                    }
                    data2.Append(string.Join("\n", keyMsgWords.Where(x => x != null)));
                    // Same parameter order as the document path: Id, then key message text, then
                    // presentation text.
                    commands.Add(_databaseService.CreateCommand(myConn, replaceQuery, pId, data2.ToString(), data.ToString()));
                }

                // Same all-or-nothing transaction under the main write lock as the document path.
                var myLock = _databaseService.MainDbLock;
                try
                {
                    try
                    {
                        myLock.EnterWriteLock();
                        _databaseService.BeginTransaction(myConn);
                        foreach (var command in commands)
                        {
                            command.ExecuteNonQuery();
                        }
                        _databaseService.Commit(myConn);
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                        result = false;
                        _databaseService.Rollback(myConn);
                    }
                }
                finally
                {
                    myLock.ExitWriteLock();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                result = false;
            }
            return result;
        }

        public HashSet<string> GetTableColumnNames(SQLiteConnectionWithLock conn, string objName)
        {
            HashSet<string> tableColumnNames = new HashSet<string>();
            try
            {
                var pragmaTableInfos = _databaseService.CreateCommand(conn, "Select name from PRAGMA_TABLE_INFO(?)", objName).ExecuteQuery<PragmaTableInfo>();
                tableColumnNames.UnionWith(pragmaTableInfos.Select(x => x.name));
            }
            catch
            {
            }
            return tableColumnNames;
        }

        /// <summary>
        /// A blank id returns an empty string without taking the lock. Otherwise the map is
        /// checked, and on a miss the lookup runs while the static lock is held, so concurrent
        /// callers wait for each other. If product__v exists, the name comes from there by id.
        /// Otherwise Product_Name_vod__x comes from clm_presentation__v by product__v. Single
        /// quotes are doubled in the literal. TryGetValue sets name to null on a miss, so if the
        /// query throws the method returns null rather than an empty string.
        /// </summary>
        public string ProductId2Name(string productId)
        {
            if (string.IsNullOrWhiteSpace(productId))
            {
                return "";
            }
            var name = "";
            lock (_productId2NameLock)
            {
                if (!_mapProductId2Name.TryGetValue(productId, out name))
                {
                    try
                    {
                        var safeProductId = productId.Replace("'", "''");
                        string sql = $"SELECT Product_Name_vod__x FROM clm_presentation__v WHERE product__v='{safeProductId}'";
                        if (_databaseService.DoesTableExist(_databaseService.MainDbConn, "product__v"))
                        {
                            sql = $"SELECT name__v FROM product__v WHERE id = '{safeProductId}'";
                        }

                        name = _databaseService.QueryScalar<string>(_databaseService.MainDbConn, sql);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }
            }
            return name;
        }
    }
}
