/*
 * Reads profiling templates and account data from the local SQLite database, builds one grid row
 * per account, and writes edited cells back to the account, address, TSF, product metrics and
 * dynamic attribute records. GetProfilingRows uses IsAccessibleBasedOnFls to choose columns,
 * builds one SELECT with LEFT JOINs per joined object, then reads the columns back in the same
 * order and wraps each value with its field definition and picklist entries. On save, a row's
 * changed cells are grouped into one PendingSave per target record. Every pending save is
 * validated before any is written; each is then saved on its own and its cells are marked clean,
 * and dynamic attributes are saved last through RepoDynamicAttribute. The DCR field type list is
 * fetched on first need and cached for the life of the instance.
 */
using System.Collections.ObjectModel;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Interfaces;
using Metadata.SeltaVo.Metadata.VaultObject;
using ReactiveUI.Fody.Helpers;
using MelneDor.Common.Applications.Models;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.AccountProfiling;
using SeltaVo.Model.Network;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Validation;
using SeltaVo.ViewModel.AccountProfiling;

namespace SeltaVo.Repository;

public class RepoAccountProfiling
{
    /// <summary>
    /// Defaults to 256, but the constructor replaces it with the comment field's MaxLength when the
    /// profiling sheet metadata defines that field. A value set in an object initializer runs after
    /// the constructor, so it overrides both.
    /// </summary>
    public int MaxCommentLength { get; init; } = 256;

    private readonly IMetadataProvider _metadataProvider;
    private readonly IDataChangeRequestService _changeRequestService;
    /// <summary>
    /// Read once at construction. When true, the account search also matches the furigana field as
    /// a prefix.
    /// </summary>
    private readonly bool _isFuriganaSupported;
    /// <summary>
    /// Null until IsAccessibleBasedOnFls first needs DCR data. After that it holds every DCR field
    /// type row and is never refreshed.
    /// </summary>
    private List<MDCRFieldType> _dcrFieldTypes;

    public RepoAccountProfiling(
        IMetadataProvider metadataProvider,
        IDataChangeRequestService dataChangeRequestService)
    {
        _metadataProvider = metadataProvider;
        _isFuriganaSupported = _metadataProvider.DoesFieldExist("account__v", Field.FURIGANA__V);
        var commentField = _metadataProvider.GetFieldDefn(ProfilingSheet.SObjectName, Field.COMMENT__V);
        // If the comment field has no definition, the default or initializer value is kept.
        MaxCommentLength = commentField?.MaxLength ?? MaxCommentLength;
    }

    /// <summary>
    /// Fields selected for each template in GetAllProfilingTemplates. A HashSet copy of this list
    /// becomes the data service's select set.
    /// </summary>
    private static readonly ReadOnlyCollection<string> ProfilingTemplateFields =
        new(new List<string>
        {
            Field.ACCOUNT_TYPES__V,
            Field.COUNTRY__V,
            Field.DESCRIPTION__V,
            Field.DETAIL_GROUP__V,
            Field.DUE_DATE__V,
            Field.INSTRUCTIONS__V,
            Field.MODIFIED_DATE__V,
            Field.PRODUCT__V,
            "stage__sys",
            Field.STATE__V,
            Field.USER_TYPE__V
        });

    /// <summary>
    /// Fields selected for the child profiling sheets of each template.
    /// </summary>
    private static readonly ReadOnlyCollection<string> ProfilingSheetFields =
        new(new List<string>
        {
            Field.COMMENT__V,
            Field.MODIFIED_DATE__V,
            Field.LIFECYCLE__V,
            "stage__sys",
            Field.STATE__V,
            "number_of_changes__v",
            "ownerid__v",
            Field.PROFILING_SHEET_STATUS__V,
            Field.PROFILING_TEMPLATE__V
        });

    /// <summary>
    /// Fields selected for the child profiling attributes. object__v, field__v, product__v and
    /// detail_group__v later drive the joins and save routing.
    /// </summary>
    private static readonly ReadOnlyCollection<string> ProfilingAttributeFields =
        new(new List<string>
        {
            Field.COLOR__V,
            Field.TYPE__V,
            Field.DETAIL_GROUP__V,
            Field.FIELD__V,
            "link__sys",
            Field.OBJECT__V,
            Field.PRODUCT__V,
            Field.SEQUENCE__V
        });

    /// <summary>
    /// Fields needed by the DCR match in IsAccessibleBasedOnFls: country, status, field type,
    /// object API name and field API name.
    /// </summary>
    private static readonly ReadOnlyCollection<string> DcrFieldTypeFields =
        new(new List<string>
        {
            Field.COUNTRY__V,
            Field.STATUS__V,
            Field.FIELD_TYPE__V,
            Field.OBJECT_API_NAME__V,
            Field.FIELD_API_NAME__V
        });

    private static readonly ReadOnlyCollection<string> ProductFields =
        new(new List<string>
        {
            Field.NAME__V
        });

    /// <summary>
    /// Maps a dynamic attribute object type API name to the value column that holds its data.
    /// GetProfilingRows turns each entry into a WHEN branch of a CASE. Text and picklist share the
    /// text column, and any type not listed falls to the text column through the ELSE branch.
    /// </summary>
    private static readonly Dictionary<string, string> DynamicAttributeLookup = new()
    {
        { DYNAMIC_ATTRIBUTE_TYPE__V.TEXT__V, Field.DYNAMIC_ATTRIBUTE_VALUE_TEXT__V },
        { DYNAMIC_ATTRIBUTE_TYPE__V.PICKLIST__V, Field.DYNAMIC_ATTRIBUTE_VALUE_TEXT__V },
        { DYNAMIC_ATTRIBUTE_TYPE__V.TEXT_AREA__V, Field.DYNAMIC_ATTRIBUTE_VALUE_TEXT_AREA__V },
        { DYNAMIC_ATTRIBUTE_TYPE__V.CHECKBOX__V, Field.DYNAMIC_ATTRIBUTE_VALUE_CHECKBOX__V },
        { DYNAMIC_ATTRIBUTE_TYPE__V.DATE__V, Field.DYNAMIC_ATTRIBUTE_VALUE_DATE__V },
        { DYNAMIC_ATTRIBUTE_TYPE__V.DATETIME__V, Field.DYNAMIC_ATTRIBUTE_VALUE_DATE_TIME__V },
        { DYNAMIC_ATTRIBUTE_TYPE__V.NUMBER__V, Field.DYNAMIC_ATTRIBUTE_VALUE_NUMBER__V }
    };

    /// <summary>
    /// Maps a configuration's RecordTypeDeveloperName to the FieldType used to read the value and
    /// to decide whether picklist entries are built. A name that is missing here leaves the type as
    /// String.
    /// </summary>
    public static readonly Dictionary<string, FieldType> DynamicAttributeFieldTypeLookup = new()
    {
        { DYNAMIC_ATTRIBUTE_TYPE__V.TEXT__V, FieldType.String },
        { DYNAMIC_ATTRIBUTE_TYPE__V.PICKLIST__V, FieldType.Picklist },
        { DYNAMIC_ATTRIBUTE_TYPE__V.TEXT_AREA__V, FieldType.String },
        { DYNAMIC_ATTRIBUTE_TYPE__V.CHECKBOX__V, FieldType.Boolean },
        { DYNAMIC_ATTRIBUTE_TYPE__V.DATE__V, FieldType.Date },
        { DYNAMIC_ATTRIBUTE_TYPE__V.DATETIME__V, FieldType.DateTime },
        { DYNAMIC_ATTRIBUTE_TYPE__V.NUMBER__V, FieldType.Number }
    };

    /// <summary>
    /// Each access calls RepoDynamicAttribute again; nothing is cached in this class. The property
    /// is virtual, so a subclass can replace the source.
    /// </summary>
    public virtual ReadOnlyCollection<MDynamicAttributeConfiguration> DynamicAttributeConfigurations =>
        RepoDynamicAttribute.GetDynamicAttributeConfigurations().AsReadOnly();

    #region Reads

    /// <summary>
    /// Runs one query tree: profiling templates with their child sheets and attributes, plus parent
    /// product and detail group records. Only results that are MProfilingTemplate are returned.
    /// </summary>
    public List<MProfilingTemplate> GetAllProfilingTemplates()
    {
        var attributeDataService = DataServiceFactory.GetInstance();
        attributeDataService.ObjectName = ProfilingAttribute.SObjectName;
        attributeDataService.SelectFields = new HashSet<string>(ProfilingAttributeFields);
        // Attributes come back in sequence__v order.
        attributeDataService.OrderByClause = "Order by sequence__v";
        attributeDataService.ResultType = typeof(MProfilingAttribute);

        var sheetDataService = DataServiceFactory.GetInstance();
        sheetDataService.ObjectName = ProfilingSheet.SObjectName;
        sheetDataService.SelectFields = new HashSet<string>(ProfilingSheetFields);
        sheetDataService.ResultType = typeof(MProfilingSheet);

        var productDataService = DataServiceFactory.GetInstance();
        productDataService.ObjectName = Product.SObjectName;
        productDataService.SelectFields = new HashSet<string>(ProductFields);
        productDataService.ResultType = typeof(MProduct);

        // Detail groups are read from the Product object as MProduct, the same as the product
        // parent.
        var detailGroupDataService = DataServiceFactory.GetInstance();
        detailGroupDataService.ObjectName = Product.SObjectName;
        detailGroupDataService.SelectFields = new HashSet<string>(ProductFields);
        detailGroupDataService.ResultType = typeof(MProduct);

        var templateDataService = DataServiceFactory.GetInstance();
        templateDataService.ObjectName = ProfilingTemplate.SObjectName;
        templateDataService.SelectFields = new HashSet<string>(ProfilingTemplateFields);
        templateDataService.ResultType = typeof(MProfilingTemplate);
        templateDataService.AddChild(ProfilingTemplate.CHILD_PROFILING_SHEETS__VR_FIELD, sheetDataService);
        templateDataService.AddChild("profiling_attributes__vr", attributeDataService);
        templateDataService.AddParent("product__vr", productDataService);
        templateDataService.AddParent("detail_group__vr", detailGroupDataService);
        // Execute runs after every child and parent service has been attached, so the whole tree
        // loads in one call.
        templateDataService.Execute();

        return templateDataService.GetSObjects().OfType<MProfilingTemplate>().ToList();
    }

    /// <summary>
    /// Builds one query over the account table, reads it, and returns one row per distinct account
    /// whose type fits the template. Any exception while running or reading is logged, and the rows
    /// collected so far are returned.
    /// </summary>
    public List<VMProfilingRow> GetProfilingRows(MProfilingTemplate template, string searchString)
    {
        var profilingRows = new List<VMProfilingRow>();
        var dbProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
        var attributes = template.Attributes;

        // Account types that this profiling template applies to
        HashSet<string> applicableAccountTypes =
            template.account_types__v?.Split(";", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet() ??
            [];

        // Attributes on the account itself are read straight from account columns. Attributes that
        // fail the access check never become columns.
        var accountAttributes = attributes
            .Where(attr => attr.object__v == Account.SObjectName && IsAccessibleBasedOnFls(template, attr))
            .ToList();
        // Groups the other attributes by object. The join-building loop and the reading loop both
        // enumerate this same dictionary without changing it, so the column order and the read
        // order stay aligned.
        var joinedObjectAttributes = attributes
            .Where(attr => attr.object__v != Account.SObjectName && IsAccessibleBasedOnFls(template, attr))
            .GroupBy(attr => attr.Object)
            .ToDictionary(group => group.Key, group => group.ToList());
        List<string> selectClauses = new();

        // Collects the LEFT JOIN clauses appended after the account table.
        var joins = string.Empty;
        foreach (var objectKey in joinedObjectAttributes.Keys)
        {
            // Adds one join per distinct product and detail group pair, each under an alias built
            // from the object, product, detail group and suffix. The join picks the newest record
            // by created_date__v. For example, two attributes on product P and group G share one
            // alias, while an attribute on P with a different group gets its own join.
            if (objectKey == ProductMetrics.SObjectName)
            {
                foreach (var attr in joinedObjectAttributes[objectKey].DistinctBy(attr => (attr.product__v, attr.detail_group__v)))
                {
                    var productLbl = objectKey + attr.product__v + attr.detail_group__v + RepoSyncProcessLog.LOCAL_OBJECT_SUFFIX;
                    joins +=
                        $" LEFT JOIN {objectKey} {productLbl} ON {productLbl}.{Field.ID} =" +
                            $"(SELECT pm.{Field.ID} FROM {objectKey} pm" +
                                $" WHERE pm.account__v = account.id" +
                                    $" AND pm.{ProductMetrics.PRODUCTS__V_FIELD} = '{attr.product__v}'" +
                                    $" AND pm.{ProductMetrics.DETAIL_GROUP__V_FIELD} = '{attr.detail_group__v}'" +
                                $" ORDER BY pm.created_date__v DESC LIMIT 1)";
                }

                // Adds a column for every attribute, including those that share a pair, in
                // attribute order. The reading loop consumes them in the same order.
                foreach (var attr in joinedObjectAttributes[objectKey])
                {
                    var productLbl = objectKey + attr.product__v + attr.detail_group__v + RepoSyncProcessLog.LOCAL_OBJECT_SUFFIX;
                    selectClauses.Add($"{productLbl}.{attr.field__v}");
                }

                // Skips the generic join and the generic column list below, which would duplicate
                // these joins under a different alias.
                continue;
            }

            // Each dynamic attribute gets three joins under aliases built from its id: its
            // configuration by attribute name, this account's value row for that configuration,
            // and the configuration's object type.
            if (objectKey == Field.DYNAMIC_ATTRIBUTE_OBJECT)
            {
                var dynamicAttributeConfigurationObject = "dynamic_attribute_configuration__v";

                foreach (var attr in joinedObjectAttributes[objectKey])
                {
                    var dynamicAttributeLbl = attr.id + RepoSyncProcessLog.LOCAL_OBJECT_SUFFIX;
                    var dynamicAttributeConfigLbl = attr.id + "_conf" + RepoSyncProcessLog.LOCAL_OBJECT_SUFFIX;
                    var objectTypeLbl = attr.id + "_ot" + RepoSyncProcessLog.LOCAL_OBJECT_SUFFIX;

                    joins += $" LEFT JOIN {dynamicAttributeConfigurationObject} {dynamicAttributeConfigLbl} ON {dynamicAttributeConfigLbl}.{Field.ATTRIBUTE_NAME__V} = '{attr.field__v}'";
                    joins += $" LEFT JOIN {objectKey} {dynamicAttributeLbl} ON {dynamicAttributeLbl}.{Field.ACCOUNT__V} = account.{Field.ID} AND {dynamicAttributeLbl}.{dynamicAttributeConfigurationObject} = {dynamicAttributeConfigLbl}.{Field.ID}";
                    joins += $" LEFT JOIN {MObjectType.SObjectName} {objectTypeLbl} ON {dynamicAttributeConfigLbl}.{Field.OBJECT_TYPE__V} = {objectTypeLbl}.{Field.ID}";

                    // The CASE chooses the value column by the object type API name. For a
                    // checkbox configuration it yields the checkbox value column; an unknown type
                    // yields the text column. The result is aliased as the attribute id plus
                    // _field__l.
                    var valueExpression = $"CASE {objectTypeLbl}.{Field.API_NAME__V}";
                    foreach (var lookup in DynamicAttributeLookup)
                    {
                        valueExpression += $" WHEN '{lookup.Key}' THEN {dynamicAttributeLbl}.{lookup.Value}";
                    }
                    valueExpression += $" ELSE {dynamicAttributeLbl}.{Field.DYNAMIC_ATTRIBUTE_VALUE_TEXT__V} END AS {attr.id}_field__l";

                    selectClauses.Add(valueExpression);
                }

                continue;
            }

            // Joins at most one address per account. A primary_cda__v address sorts first (DESC),
            // and among equal values the oldest created one wins.
            if (objectKey == Address.SObjectName)
            {
                joins +=
                    $" LEFT JOIN {objectKey} {objectKey + RepoSyncProcessLog.LOCAL_OBJECT_SUFFIX} ON {objectKey + RepoSyncProcessLog.LOCAL_OBJECT_SUFFIX}.{Field.ID} =" +
                        $" (SELECT addr.{Field.ID} FROM {objectKey} addr" +
                            $" WHERE addr.account__v = account.id" +
                            $" ORDER BY addr.primary_cda__v DESC, addr.created_date__v ASC LIMIT 1)";
            }
            else
            {
                // Other objects join every row whose account__v is this account. An account can
                // therefore come back on several rows, which is why seenAccountIds skips repeats.
                joins +=
                    $" LEFT JOIN {objectKey} {objectKey + RepoSyncProcessLog.LOCAL_OBJECT_SUFFIX} ON {objectKey + RepoSyncProcessLog.LOCAL_OBJECT_SUFFIX}.{Field.ACCOUNT__V} = account.{Field.ID}";
            }

            // Restricts the TSF join to the user's territories. One territory gives an equality
            // test, several give an IN list, and none adds no restriction.
            if (objectKey == TSF.SObjectName)
            {
                var territoryIds = new List<string>();
                foreach (var territory in RepoTerritory.GetUserTerritories())
                {
                    territoryIds.Add(territory.id);
                }

                if (territoryIds.Count == 1)
                {
                    joins += $" AND {objectKey + RepoSyncProcessLog.LOCAL_OBJECT_SUFFIX}.{Field.TERRITORY__V} = '{territoryIds[0]}'";
                }
                else if (territoryIds.Count > 1)
                {
                    joins += $" AND {objectKey + RepoSyncProcessLog.LOCAL_OBJECT_SUFFIX}.{Field.TERRITORY__V} in {territoryIds.ToCommaSeperated()}";
                }
            }

            // Columns for a generic object use the alias objectKey plus LOCAL_OBJECT_SUFFIX. The
            // hard-coded address and TSF id columns below must use that same alias for those two
            // objects.
            selectClauses.AddRange(joinedObjectAttributes[objectKey].Select(attr => objectKey + RepoSyncProcessLog.LOCAL_OBJECT_SUFFIX + "." + attr.field__v));
        }

        // Field definitions are looked up once, before reading. Index i lines up with
        // accountAttributes[i] in the reading loop.
        var accountFieldDefinitions = accountAttributes
            .Select(attr => _metadataProvider.GetFieldDefn(Account.SObjectName, attr.field__v, true))
            .ToList();
        // Per-object definition lists that line up with each object's attribute list. The reading
        // loop walks them with objectFieldIndex.
        var joinedObjectFieldDefinitions = joinedObjectAttributes.ToDictionary(
            kvp => kvp.Key,
            kvp => kvp.Value.Select(attr => _metadataProvider.GetFieldDefn(kvp.Key, attr.field__v, true)).ToList());

        // Final column order: formatted name, id, object type, account attributes, then joined
        // columns by object key, then the address id and TSF id. The reader relies on this exact
        // order.
        var accountFields = accountAttributes.Select(field => "account." + field.field__v).Concat(selectClauses);
        var accountFieldsRaw = string.Join(',', accountFields);
        // A leading comma is added only when columns exist, because the three fixed columns come
        // before them.
        if (accountFieldsRaw.IsSomething())
        {
            accountFieldsRaw = ", " + accountFieldsRaw;
        }

        var hasAddressObject = joinedObjectAttributes.ContainsKey(Address.SObjectName);
        var addressIdSelect = hasAddressObject ? ", address__v__l.id" : string.Empty;

        var hasTsfObject = joinedObjectAttributes.ContainsKey(TSF.SObjectName);
        var tsfIdSelect = hasTsfObject ? ", tsf__v__l.id" : string.Empty;

        var cmd = dbProvider.SqliteConn.CreateCommand();

        string whereClause = string.Empty;
        // Doubles single quotes and escapes % and _ with a backslash, matching ESCAPE '\'. For
        // example, O'Neil_5% becomes O''Neil\_5\%. The name matches anywhere in the text, while
        // furigana matches only as a prefix.
        if (!string.IsNullOrEmpty(searchString))
        {
            var escaped = searchString.Replace("'", "''").Replace("%", "\\%").Replace("_", "\\_");
            if (_isFuriganaSupported)
            {
                whereClause = $" WHERE account.{Field.NAME__V} LIKE '%{escaped}%' ESCAPE '\\' OR account.{Field.FURIGANA__V} LIKE '{escaped}%' ESCAPE '\\'";
            }
            else
            {
                whereClause = $" WHERE account.{Field.NAME__V} LIKE '%{escaped}%' ESCAPE '\\'";
            }
        }

        // Account attributes and joined columns, then the optional address and TSF ids, follow the
        // fixed columns; the search filter comes after all joins.
        cmd.CommandText = $"Select account.{Field.FORMATTED_NAME__V}, account.{Field.ID}, account.{Field.OBJECT_TYPE__V} {accountFieldsRaw}{addressIdSelect}{tsfIdSelect} from {Account.SObjectName} account {joins}{whereClause}";

        try
        {
            using var rdr = cmd.ExecuteReader();
            // Records the first row seen for each account id. Later join rows for the same account
            // are dropped.
            var seenAccountIds = new HashSet<string>();
            while (rdr.Read())
            {
                var row = new VMProfilingRow();

                // idx restarts at 0 for each row and must advance once per selected column, in
                // select order.
                int idx = 0;
                row.FormattedName = rdr.VGetString(idx++);
                row.Id = rdr.VGetString(idx++);
                // Skipping here is safe because idx is reset for the next row anyway.
                if (!seenAccountIds.Add(row.Id))
                {
                    // Duplicate ID
                    continue;
                }
                var objectTypeId = rdr.VGetString(idx++);
                // Converts the account's object type id into an API name, which is then compared
                // with the template's account types.
                row.AccountType = _metadataProvider.GetObjectTypeApiNameById(objectTypeId, Account.SObjectName);

                // Filter based on the profiling template account types
                if (applicableAccountTypes.Any() && !applicableAccountTypes.Contains(row.AccountType))
                {
                    // Skip accounts that don't apply to this profiling template
                    continue;
                }

                // Reads the account attribute columns in the same order they were selected.
                for (var i = 0; i < accountAttributes.Count; i++)
                {
                    var fieldDefn = accountFieldDefinitions[i];
                    var value = ReadTypedValue(rdr, idx++, fieldDefn);
                    row.AddField(accountAttributes[i].id, new ProfilingFieldValue(value, BuildPicklistEntries(fieldDefn), fieldDefn));
                }

                // Walks the objects in the same dictionary order used when building the select
                // list.
                foreach (var objectKey in joinedObjectAttributes.Keys)
                {
                    var objectFieldDefinitions = joinedObjectFieldDefinitions[objectKey];
                    var objectFieldIndex = 0;

                    foreach (var valueKey in joinedObjectAttributes[objectKey])
                    {
                        ProfilingFieldValue fieldValue;

                        // The value type comes from the matching configuration. If there is no
                        // configuration or its type is not mapped, the value is read as String.
                        if (valueKey.Object == Field.DYNAMIC_ATTRIBUTE_OBJECT)
                        {
                            var fieldType = FieldType.String;
                            var dynamicAttributeConfiguration = DynamicAttributeConfigurations.FirstOrDefault(config => config.attribute_name__v == valueKey.field__v);
                            if (dynamicAttributeConfiguration?.RecordTypeDeveloperName != null && DynamicAttributeFieldTypeLookup.TryGetValue(dynamicAttributeConfiguration.RecordTypeDeveloperName, out var mapped))
                            {
                                fieldType = mapped;
                            }

                            // Every dynamic attribute used exactly one CASE column, so idx
                            // advances by one; objectFieldIndex is not used in this group.
                            var value = ReadDynamicFieldValue(rdr, idx++, fieldType);
                            List<VMProfilingPicklistEntry> picklistEntries = null;
                            if (fieldType == FieldType.Picklist)
                            {
                                picklistEntries = BuildDynamicAttributePicklistEntries(dynamicAttributeConfiguration);
                            }
                            // No field definition is passed; the explicit fieldType carries the
                            // type instead.
                            fieldValue = new ProfilingFieldValue(value, picklistEntries, null, fieldType);
                        }
                        else
                        {
                            // objectFieldIndex counts positions within this object's list only and
                            // resets for each object.
                            var fieldDefn = objectFieldDefinitions[objectFieldIndex++];
                            var value = ReadTypedValue(rdr, idx++, fieldDefn);
                            fieldValue = new ProfilingFieldValue(value, BuildPicklistEntries(fieldDefn), fieldDefn);
                        }

                        row.AddField(valueKey.id, fieldValue);
                    }
                }

                if (hasAddressObject)
                {
                    // The address and TSF ids are the last two columns, in that order, so they are
                    // read after all attribute values.
                    row.AddressId = rdr.VGetString(idx++);
                }

                if (hasTsfObject)
                {
                    row.TsfId = rdr.VGetString(idx++);
                }

                profilingRows.Add(row);
            }
        }
        catch (Exception e)
        {
            // A failure part way through, such as an unparseable number, ends the loop. The rows
            // already added are still returned.
            Logger.WriteException("getName", e);
        }

        return profilingRows;
    }

    /// <summary>
    /// Applies the same name and furigana search as GetProfilingRows, with no joins and no template
    /// type filter. It returns the matching account ids, skipping null ids. On error it logs and
    /// returns what it has collected.
    /// </summary>
    public HashSet<string> GetProfilingAccountIds(string searchString)
    {
        var accountIds = new HashSet<string>();

        var dbProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();

        var whereClause = string.Empty;
        if (!string.IsNullOrEmpty(searchString))
        {
            var escaped = searchString.Replace("'", "''").Replace("%", "\\%").Replace("_", "\\_");
            if (_isFuriganaSupported)
            {
                whereClause = $" WHERE account.{Field.NAME__V} LIKE '%{escaped}%' ESCAPE '\\' OR account.{Field.FURIGANA__V} LIKE '{escaped}%' ESCAPE '\\'";
            }
            else
            {
                whereClause = $" WHERE account.{Field.NAME__V} LIKE '%{escaped}%' ESCAPE '\\'";
            }
        }

        var cmd = dbProvider.SqliteConn.CreateCommand();
        cmd.CommandText = $"SELECT account.{Field.ID} FROM {Account.SObjectName} account{whereClause}";

        try
        {
            using var rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                var accountId = rdr.VGetString(0);

                if (accountId != null)
                {
                    accountIds.Add(accountId);
                }
            }
        }
        catch (Exception e)
        {
            Logger.WriteException("GetProfilingAccountIds", e);
        }

        return accountIds;
    }

    /// <summary>
    /// A null definition gives null, while the dynamic variant returns an empty list. When any
    /// active values exist, an empty-value None entry is put first. For example, 3 active values
    /// give 4 entries with indices 0 to 3 and a count of 4.
    /// </summary>
    private static List<VMProfilingPicklistEntry> BuildPicklistEntries(Field fieldDefn)
    {
        if (fieldDefn == null)
        {
            return null;
        }

        var entries = fieldDefn.ActivePicklistValues
            .Select(entry => new TortenexPicklistEntry(entry.Label, entry.Name, entry.DefaultValue))
            .ToList();

        // A field with no active values gets an empty list with no None entry.
        if (entries.Count > 0)
        {
            // Add an empty entry at the top, which represents no selection (empty string value)
            entries.Insert(0, new TortenexPicklistEntry(MessageManager.StringNone, string.Empty));
        }

        // entries.Count is read after the insert, so the count includes the None entry.
        return entries
            .Select((entry, index) => new VMProfilingPicklistEntry(entry, index, entries.Count))
            .ToList();
    }

    /// <summary>
    /// Picklist options for dynamic attributes are stored inside the dynamic attribute configuration record, hence we load them separately from the other properties
    /// </summary>
    private static List<VMProfilingPicklistEntry> BuildDynamicAttributePicklistEntries(MDynamicAttributeConfiguration dynamicAttributeConfiguration)
    {
        // A missing configuration gives an empty list, not null.
        if (dynamicAttributeConfiguration == null)
        {
            return new List<VMProfilingPicklistEntry>();
        }

        // Options are separated by ";;", and each option's text serves as both label and value.
        // For example, Low;;High gives None, Low, High. A null value string gives an empty list
        // with no None entry.
        var entries = dynamicAttributeConfiguration.available_values__v
            ?.Split(";;", StringSplitOptions.RemoveEmptyEntries)
            .Select(optionString => new TortenexPicklistEntry(optionString, optionString))
            .ToList() ?? new List<TortenexPicklistEntry>();

        if (entries.Count > 0)
        {
            // Add an empty entry at the top, which represents no selection (empty string value)
            entries.Insert(0, new TortenexPicklistEntry(MessageManager.StringNone, string.Empty));
        }

        return entries
            .Select((entry, index) => new VMProfilingPicklistEntry(entry, index, entries.Count))
            .ToList();
    }

    /// <summary>
    /// Chooses the reader by the field definition's type. Without a definition the column is read
    /// as a string, and null becomes an empty string.
    /// </summary>
    private static object ReadTypedValue(SQLite.SQLiteDataReader rdr, int index, Field fieldDefn)
    {
        if (fieldDefn == null)
        {
            return rdr.VGetString(index) ?? string.Empty;
        }

        switch (fieldDefn.Type)
        {
            case FieldType.Boolean:
                return rdr.ValStringAsBool(index);
            case FieldType.Number:
                if (fieldDefn.IsIntegralType)
                {
                    // Return the native value matching the declared width
                    if (fieldDefn.IsSystemInt32)
                    {
                        return rdr.VGetInt32(index);
                    }

                    long? longIntegralValue = rdr.VGetInt64(index);
                    if (longIntegralValue == null)
                    {
                        // Fall back to the decimal value if the integer read gives nothing
                        var fallback = rdr.VGetDecimal(index, fieldDefn.Scale);
                        if (fallback != null)
                        {
                            // Casting a decimal to long drops the fraction, so 12.9 becomes 12; a
                            // value outside the long range throws OverflowException.
                            longIntegralValue = (long)fallback.Value;
                        }
                    }

                    // Any integer of at most 9 digits fits in an int (999,999,999 is below
                    // 2,147,483,647), so these are returned as int.
                    if (fieldDefn.Precision <= 9 && longIntegralValue != null)
                    {
                        return (int)longIntegralValue.Value;
                    }

                    // Null when both the integer read and the decimal read give nothing.
                    return longIntegralValue;
                }
                if (fieldDefn.Precision < 15)
                {
                    // Decimal fields with precision below 15 are read as decimals using the
                    // field's scale.
                    return rdr.VGetDecimal(index, fieldDefn.Scale);
                }
                else
                {
                    // Higher precision is read as text and parsed with the invariant culture. For
                    // example, 1234567890123456.78 parses as that exact decimal. Text that does
                    // not parse throws FormatException.
                    var textValue = rdr.ValString(index);
                    if (!string.IsNullOrEmpty(textValue))
                    {
                        return decimal.Parse(textValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    return null;
                }
            case FieldType.DateTime:
                return rdr.VGetDateTime(index);
            case FieldType.Date:
                return rdr.VGetDate(index);
            case FieldType.String:
                return rdr.VGetString(index);
            default:
                // Other types return the raw value, with null becoming an empty string. The String
                // case above can still return null.
                return rdr.Val(index) ?? string.Empty;
        }
    }

    /// <summary>
    /// Reads a dynamic attribute value from its native SQLite column with the type of the value
    /// (e.g. number -> decimal, checkbox -> bool) to match regular field behavior.
    /// </summary>
    private static object ReadDynamicFieldValue(SQLite.SQLiteDataReader rdr, int index, FieldType fieldType)
    {
        // Dynamic attributes have no field definition, so numbers are always parsed from text into
        // decimals. Picklist values fall to the default branch.
        switch (fieldType)
        {
            case FieldType.Boolean:
                return rdr.ValStringAsBool(index);
            case FieldType.Number:
                var text = rdr.ValString(index);
                return string.IsNullOrEmpty(text)
                    ? null
                    : decimal.Parse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
            case FieldType.DateTime:
                return rdr.VGetDateTime(index);
            case FieldType.Date:
                return rdr.VGetDate(index);
            case FieldType.String:
                return rdr.VGetString(index);
            default:
                return rdr.Val(index) ?? string.Empty;
        }
    }

    /// <summary>
    /// Decides whether an attribute becomes a grid column. An unknown object is always excluded.
    /// The remaining checks depend on the object, and every non-dynamic attribute must finally have
    /// a field definition that is editable, unless the attribute is read-only.
    /// </summary>
    public bool IsAccessibleBasedOnFls(MProfilingTemplate template, MProfilingAttribute attribute)
    {
        var objectDefn = _metadataProvider.GetDescribeObjectResult(attribute.Object);
        if (objectDefn == null)
        {
            return false;
        }

        // Dynamic attributes -- filter based on:
        // - Applies to account types
        // - Product
        // - Detail group
        // - Read-only
        if (attribute.Object == Field.DYNAMIC_ATTRIBUTE_OBJECT)
        {
            // Without a configuration matching the attribute name, the attribute is excluded.
            var dynamicAttributeConfiguration = DynamicAttributeConfigurations.FirstOrDefault(config => config.attribute_name__v == attribute.field__v);
            if (dynamicAttributeConfiguration == null)
            {
                return false;
            }

            // Applies to account types
            HashSet<string> applicableAccountTypes = template.account_types__v?.Split(";", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet() ?? [];
            HashSet<string> dynamicAttributeAccountTypes = dynamicAttributeConfiguration.applies_to__v?.Split(";", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet() ?? [];
            // When both lists are non-empty, the configuration must cover every template account
            // type. For example, a template of A;B with configuration A;B;C passes, but
            // configuration A fails.
            if (applicableAccountTypes.Any() && dynamicAttributeAccountTypes.Any() && !dynamicAttributeAccountTypes.IsSupersetOf(applicableAccountTypes))
            {
                return false;
            }

            // Product
            if (dynamicAttributeConfiguration.product__v.IsSomething() && RepoProducts.GetProduct(dynamicAttributeConfiguration.product__v) == null)
            {
                // A product or detail group set on the configuration must resolve through
                // RepoProducts.
                return false;
            }

            // Detail group
            if (dynamicAttributeConfiguration.detail_group__v.IsSomething() && RepoProducts.GetProduct(dynamicAttributeConfiguration.detail_group__v) == null)
            {
                return false;
            }

            // Read-only
            if (!attribute.IsReadOnly && dynamicAttributeConfiguration.read_only__v)
            {
                // An editable attribute backed by a read-only configuration is excluded. The same
                // configuration shown as read-only is allowed.
                return false;
            }

            return true;
        }

        // Saving may create a new product metrics record when none exists (see
        // CreateProductMetricsPendingSaves), so create permission is required.
        if (attribute.Object == ProductMetrics.SObjectName)
        {
            // User must have at least create permission on product metrics object
            if (!objectDefn.Creatable)
            {
                return false;
            }
        }
        else if (attribute.Object == Account.SObjectName || attribute.Object == Address.SObjectName)
        {
            // With data change requests on, editable account or address fields handled by them are not allowed
            if (TortenexSettings.DCRChangeRequestMode != DCRMode.disabled)
            {
                // Lookup dcr fields
                if (_dcrFieldTypes == null)
                {
                    // Fetched once on first need, then reused for every later attribute check on
                    // this instance.
                    var dataService = DataServiceFactory.GetInstance();
                    dataService.ObjectName = DCR_FIELD_TYPE.OBJECT_NAME.NAME;
                    dataService.SelectFields = new HashSet<string>(DcrFieldTypeFields);
                    dataService.ResultType = typeof(MDCRFieldType);
                    dataService.Execute();

                    _dcrFieldTypes = dataService.GetSObjects().OfType<MDCRFieldType>().ToList();
                }

                // A field counts as DCR-handled when a row matches the login user's country code,
                // is active, has a field type starting with dcr_, and names the same object and
                // field.
                var isDcrField = _dcrFieldTypes.Any(dcrFieldType =>
                    dcrFieldType.country__v == MUser.LoginUser.country_code__v &&
                    dcrFieldType.status__v == MDCRFieldType.STATUS__V_Active &&
                    (dcrFieldType.field_type__v?.StartsWith("dcr_") ?? false) &&
                    dcrFieldType.object_api_name__v == attribute.Object &&
                    dcrFieldType.field_api_name__v == attribute.field__v);

                // A read-only DCR field stays visible; only an editable DCR field is excluded.
                if (!attribute.IsReadOnly && isDcrField)
                {
                    return false;
                }
            }
        }

        var objectFieldDefn = _metadataProvider.GetFieldDefn(attribute.Object, attribute.field__v, true);
        // A missing definition excludes the attribute. Otherwise the field must be editable,
        // unless the attribute is read-only anyway.
        return objectFieldDefn != null && (objectFieldDefn.Editable || attribute.IsReadOnly);
    }

    #endregion Reads

    #region Writes

    /// <summary>
    /// Saves each row separately, so a validation failure in one row does not stop the others. The
    /// results are added up, and the auto-sync merge status is refreshed once after all rows.
    /// </summary>
    public ProfilingSaveResult SaveChanges(MProfilingSheet profilingSheet, IEnumerable<VMProfilingRow> rows, IEnumerable<MProfilingAttribute> attributes)
    {
        var result = new ProfilingSaveResult();

        foreach (var row in rows)
        {
            result += SaveChanges(row, attributes);
        }

        ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>()
            .SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>()
                .CheckCurrentNavMergeStatus());

        return result;
    }

    /// <summary>
    /// Adds numChanges to the counter on the passed object, so the caller's instance shows the new
    /// total. It then prepares and saves the sheet with only id, change count, status and comment
    /// in the select set.
    /// </summary>
    public void SaveProfilingSheet(MProfilingSheet profilingSheet, int numChanges = 0)
    {
        // Update num changes count and prepare for save
        profilingSheet.number_of_changes__v += numChanges;
        profilingSheet.PrepareSObjectForSave();

        var profilingSheetDataService = DataServiceFactory.GetInstance(ProfilingSheet.SObjectName);
        profilingSheetDataService.ObjectName = ProfilingSheet.SObjectName;
        profilingSheetDataService.ResultType = typeof(MProfilingSheet);
        profilingSheetDataService.SelectFields = new HashSet<string>
        {
            Field.ID,
            "number_of_changes__v",
            Field.PROFILING_SHEET_STATUS__V,
            Field.COMMENT__V
        };

        profilingSheetDataService.Save(profilingSheet);
    }

    /// <summary>
    /// Saves a single row's changes
    /// </summary>
    public ProfilingSaveResult SaveChanges(VMProfilingRow row, IEnumerable<MProfilingAttribute> attributes)
    {
        // Build one pending save per target object (account / address / TSF / each product metric
        // group). An object with no changed attributes simply produces no pending save, so it never
        // needs to exist yet -- in particular a missing TSF row must not abort saving the account's
        // other changed attributes.
        var pendingSaves = new[]
            {
                CreateAccountPendingSave(row, attributes),
                CreateAddressPendingSave(row, attributes),
                CreateTsfPendingSave(row, attributes)
            }
            .OfType<PendingSave>()
            .Concat(CreateProductMetricsPendingSaves(row, attributes))
            .ToList();

        // All-or-nothing validation: if any target object fails validation, nothing is saved
        if (!ValidateChanges(row, pendingSaves))
        {
            // Counts every field in the row that has an error, not only the changed ones, and
            // reports zero changed. Dynamic attributes are not saved either, because this return
            // comes before them.
            var errorCount = row.Fields.Values.Count(field => field.HasError);
            return new ProfilingSaveResult(errorCount, 0);
        }

        // Reached only when every pending save passed validation. Dynamic attributes are not part
        // of pendingSaves, so they are never checked by ValidateChanges.
        var result = ApplyAndSave(row, pendingSaves);

        // Finally handle dynamic attributes
        result += SaveDynamicAttributeChanges(row, attributes);

        // Returns a new result with the summed error and change counts.
        return new ProfilingSaveResult(result.CellErrors, result.CellsChanged);
    }

    /// <summary>
    /// Validates every pending save, surfacing per-field errors via the row's fields. Returns
    /// false (without writing) if any target object's changed fields fail validation.
    /// </summary>
    private bool ValidateChanges(VMProfilingRow row, IReadOnlyCollection<PendingSave> pendingSaves)
    {
        // The validation call comes before "&& success", so every pending save is validated even
        // after an earlier failure, and all field errors show at once.
        var success = true;
        foreach (var pendingSave in pendingSaves)
        {
            success = ValidateRecord(pendingSave.Record, pendingSave.Record.SObjName, row, pendingSave.Changed) && success;
        }

        return success;
    }

    /// <summary>
    /// Applies each pending save and writes it back. On success the row's changed cells are cleared
    /// (only for successful saves -- a failed save leaves that object's cells dirty) and counted as
    /// changed; on failure they are counted as errors.
    /// </summary>
    private ProfilingSaveResult ApplyAndSave(VMProfilingRow row, IReadOnlyCollection<PendingSave> pendingSaves)
    {
        // Each pending save is written separately. The account can save while the address fails,
        // and each save's cells are counted on their own.
        var result = new ProfilingSaveResult();
        foreach (var pendingSave in pendingSaves)
        {
            var dataService = DataServiceFactory.GetInstance(pendingSave.Record.SObjName);
            dataService.ObjectName = pendingSave.Record.SObjName;
            dataService.ResultType = pendingSave.Record.GetType();
            dataService.SelectFields = new HashSet<string>(pendingSave.SelectFields);

            // Save uses the record's own type and the pending save's select fields.
            if (dataService.Save(pendingSave.Record))
            {
                ApplyChanges(row, pendingSave.Changed);
                result += new ProfilingSaveResult(0, pendingSave.Changed.Count);
            }
            else
            {
                result += new ProfilingSaveResult(pendingSave.Changed.Count, 0);
            }
        }

        return result;
    }

    /// <summary>
    /// Promotes the current cell values to "saved" values and clears their change tracking.
    /// </summary>
    private static void ApplyChanges(VMProfilingRow row, IReadOnlyCollection<MProfilingAttribute> changed)
    {
        foreach (var attribute in changed)
        {
            // The indexer cannot miss here, because GetChangedAttributes only returned attributes
            // that have a cell in the row.
            row.Fields[attribute.id].ApplyChanges();
        }
    }

    /// <summary>
    /// Builds the pending save for the row's account-level changes, or null if no account fields changed
    /// in this row.
    /// </summary>
    private PendingSave? CreateAccountPendingSave(VMProfilingRow row, IEnumerable<MProfilingAttribute> attributes)
    {
        // Only account attributes with a cell whose HasChanged is true are returned.
        var changed = GetChangedAttributes(row, attributes, Account.SObjectName);
        if (!changed.Any())
        {
            return null;
        }

        var selectFields = BuildSelectFieldsForSave(changed);
        // Loads the account with only the id and the changed fields. If it is not found, the
        // method returns null; those cells stay changed and are neither validated nor counted.
        if (DataServiceUtils.GetObjectFromId(Account.SObjectName, row.Id, selectFields, typeof(MAccount)) is not MAccount account)
        {
            return null;
        }

        foreach (var profileField in changed)
        {
            // Copies each cell's current value into the record under the attribute's field name.
            account.SetValue(profileField.field__v, row.Fields[profileField.id].CurrentValue);
        }

        // Called after the values are set and before validation and saving.
        account.PrepareSObjectForSave();
        return new PendingSave(account, selectFields, changed);
    }

    /// <summary>
    /// Builds the pending save for the row's address-level changes, or null if no address fields changed
    /// in this row.
    /// </summary>
    private PendingSave? CreateAddressPendingSave(VMProfilingRow row, IEnumerable<MProfilingAttribute> attributes)
    {
        var changed = GetChangedAttributes(row, attributes, Address.SObjectName);
        if (!changed.Any())
        {
            return null;
        }

        // GetProfilingRows fills AddressId from the joined address. An empty value returns null,
        // like a missing record.
        if (string.IsNullOrEmpty(row.AddressId))
        {
            // This should never happen. If the account doesn't have an address, then the query
            // should have returned a null address Id for this account, and the address cells
            // should have been read-only
            return null;
        }

        var selectFields = BuildSelectFieldsForSave(changed);
        // The account and primary_cda__v fields are loaded as well. Because the same set is used
        // for the save, they are saved with the changed fields.
        selectFields.Add(Field.ACCOUNT__V);
        selectFields.Add(Field.PRIMARY_CDA__V);

        // Loads the exact address whose id GetProfilingRows read for this row.
        var addrQuery = $"{Field.ID} = '{row.AddressId}'";

        var addressRecord = DataServiceUtils.GetObjectsByQuery(Address.SObjectName, selectFields, addrQuery).FirstOrDefault();
        if (addressRecord is not MAddress address)
        {
            return null;
        }

        foreach (var profileField in changed)
        {
            address.SetValue(profileField.field__v, row.Fields[profileField.id].CurrentValue);
        }

        address.PrepareSObjectForSave();
        return new PendingSave(address, selectFields, changed);
    }

    /// <summary>
    /// Builds the pending save for the row's TSF changes, or null if no TSF fields changed
    /// or the account has no row -- in that case the caller's other object saves are unaffected.
    /// </summary>
    private PendingSave? CreateTsfPendingSave(VMProfilingRow row, IEnumerable<MProfilingAttribute> attributes)
    {
        // Looks for a non-deleted TSF of the account within the user's territories and uses the
        // first match. With no territories, there is no territory filter.
        var changed = GetChangedAttributes(row, attributes, TSF.SObjectName);

        if (!changed.Any())
        {
            return null;
        }

        var selectFields = BuildSelectFieldsForSave(changed);
        var tsfQuery = $"IsDeleted = 'false' AND {Field.ACCOUNT__V} = '{row.Id}'";

        var territoryIds = RepoTerritory.GetUserTerritories().Select(territory => territory.id).ToList();
        if (territoryIds.Count > 0)
        {
            tsfQuery += " AND territory__v in " + territoryIds.ToCommaSeperated();
        }

        var tsfRecord = DataServiceUtils.GetObjectsByQuery(TSF.SObjectName, selectFields, tsfQuery).FirstOrDefault();
        if (tsfRecord is not MTSF tsf)
        {
            // With no TSF row, the method returns null. The TSF cells stay changed and uncounted,
            // while the other objects in the row still save.
            Logger.Debug("CreateTsfPendingSave", $"No existing TSF row for account {row.Id}.");
            return null;
        }

        foreach (var profileField in changed)
        {
            tsf.SetValue(profileField.field__v, row.Fields[profileField.id].CurrentValue);
        }

        tsf.PrepareSObjectForSave();
        return new PendingSave(tsf, selectFields, changed);
    }

    /// <summary>
    /// Builds one pending save per product/detail-group combination with changes -- updating the
    /// row's latest existing record or creating a new one for the account.
    /// </summary>
    private IEnumerable<PendingSave> CreateProductMetricsPendingSaves(VMProfilingRow row, IEnumerable<MProfilingAttribute> attributes)
    {
        // Returns an empty list, not null, so the caller can concatenate it directly.
        var pendingSaves = new List<PendingSave>();
        var changed = GetChangedAttributes(row, attributes, ProductMetrics.SObjectName);
        if (!changed.Any())
        {
            return pendingSaves;
        }

        // Groups by the same product and detail group pair that GetProfilingRows used for its join
        // aliases. The record updated is therefore the newest one, the same one the grid showed.
        foreach (var productGroup in changed.GroupBy(attr => (attr.product__v, attr.detail_group__v)))
        {
            var selectFields = BuildSelectFieldsForSave(productGroup);
            selectFields.Add(Field.ACCOUNT__V);
            selectFields.Add(ProductMetrics.PRODUCTS__V_FIELD);
            selectFields.Add(ProductMetrics.DETAIL_GROUP__V_FIELD);

            // Find latest product metric for the product and detail group
            var query = $"{Field.ACCOUNT__V} = '{row.Id}'" +
                $" AND {ProductMetrics.PRODUCTS__V_FIELD} = '{productGroup.Key.product__v}'" +
                $" AND {ProductMetrics.DETAIL_GROUP__V_FIELD} = '{productGroup.Key.detail_group__v}'";
            // Order by isn't supported when fetching from the local database, so fetch created_date and order in the client
            var fields = new HashSet<string>(selectFields) { Field.CREATED_DATE__V };
            // Ordering by created_date__v descending, done here in memory, picks the newest
            // record, as the join did.
            var productRecord = DataServiceUtils.GetObjectsByQuery(ProductMetrics.SObjectName, fields, query)
                .OfType<MProductMetrics>()
                .OrderByDescending(pm => pm.created_date__v)
                .FirstOrDefault();

            var isNew = false;
            if (productRecord == null)
            {
                // Create a new product metric for the changes
                productRecord = SObjectBuilder.CreateNewInstance(ProductMetrics.SObjectName) as MProductMetrics;
                // A new record is tied to the account, product and detail group of this group's
                // key.
                productRecord.account__v = row.Id;
                productRecord.products__v = productGroup.Key.product__v;
                productRecord.detail_group__v = productGroup.Key.detail_group__v;
                isNew = true;
            }

            foreach (var profileField in productGroup)
            {
                productRecord.SetValue(profileField.field__v, row.Fields[profileField.id].CurrentValue);
            }

            // For existing records, we update the Modified Date.
            // For newly created records, DateUpdated is already prepared. We don't want to run PrepareSObjectSave on those because that would
            // update Created Date, which is already set
            if (!isNew)
            {
                // Only existing records are prepared here. New records are created without this
                // call, as the comment above explains.
                productRecord.PrepareSObjectForSave();
            }

            // The select fields exclude created_date__v, which was only added to the query set for
            // ordering.
            pendingSaves.Add(new PendingSave(productRecord, selectFields, productGroup.ToList()));
        }

        return pendingSaves;
    }

    /// <summary>
    /// Saves the row's dynamic attributes, or returns an empty result if none changed
    /// </summary>
    private ProfilingSaveResult SaveDynamicAttributeChanges(VMProfilingRow row, IEnumerable<MProfilingAttribute> attributes)
    {
        // Called only after the other objects have been validated and saved.
        var changedDynamicAttributes = GetChangedAttributes(row, attributes, Field.DYNAMIC_ATTRIBUTE_OBJECT);
        if (!changedDynamicAttributes.Any())
        {
            return new ProfilingSaveResult();
        }

        // Loads the id and object type, plus mobile_id__v when the account has that field. The
        // mobile id is passed to GetDynamicAttributes.
        var accountFields = new HashSet<string> { Field.ID, Field.OBJECT_TYPE__V };
        if (_metadataProvider.DoesFieldExist(Account.SObjectName, Field.MOBILE_ID__V))
        {
            accountFields.Add(Field.MOBILE_ID__V);
        }
        if (DataServiceUtils.GetObjectFromId(Account.SObjectName, row.Id, accountFields, typeof(MAccount)) is not MAccount account)
        {
            // Account not found
            Logger.Debug("SaveDynamicAttributeChanges", $"No account found for row {row.Id}.");
            // Counts every changed dynamic attribute as an error.
            return new ProfilingSaveResult(changedDynamicAttributes.Count, 0);
        }

        // Dynamic attribute data needs to be set before changing the values, otherwise saving will fail
        var dynamicAttributes = RepoDynamicAttribute.GetDynamicAttributes(account.id, account.mobile_id__v);
        RepoDynamicAttribute.SetDynamicAttributeData(account, dynamicAttributes);

        foreach (var profileField in changedDynamicAttributes)
        {
            account.SetValue(profileField.field__v, row.Fields[profileField.id].CurrentValue);
        }

        // One call saves all dynamic attributes for the account. On success every changed cell is
        // cleared and counted; on failure every one is counted as an error.
        if (RepoDynamicAttribute.SaveDynamicAttributes(account))
        {
            ApplyChanges(row, changedDynamicAttributes);
            return new ProfilingSaveResult(0, changedDynamicAttributes.Count(attr => attr.Object == Field.DYNAMIC_ATTRIBUTE_OBJECT));
        }
        else
        {
            return new ProfilingSaveResult(changedDynamicAttributes.Count, 0);
        }
    }

    /// <summary>
    /// Gets all attributes on the given object that have changed (modified by the user)
    /// </summary>
    private List<MProfilingAttribute> GetChangedAttributes(VMProfilingRow row, IEnumerable<MProfilingAttribute> attributes, string objectName)
    {
        // An attribute qualifies only if it belongs to the object, has a cell in the row, and that
        // cell has changed. Attributes excluded from the grid have no cell and are ignored.
        return attributes
            .Where(attr => attr.Object == objectName && row.Fields.TryGetValue(attr.id, out var field) && field.HasChanged)
            .ToList();
    }

    /// <summary>
    /// Builds the set of select fields for objects being saved -- always includes the Id field, and any attribute's field
    /// </summary>
    private HashSet<string> BuildSelectFieldsForSave(IEnumerable<MProfilingAttribute> changed)
    {
        // The HashSet removes duplicate field names, and the id is always included.
        var selectFields = new HashSet<string> { Field.ID };
        foreach (var attr in changed)
        {
            selectFields.Add(attr.field__v);
        }

        return selectFields;
    }

    /// <summary>
    /// Validates the sobject prior to saving
    /// </summary>
    /// <param name="sobject">SObject to validate</param>
    /// <param name="objectName">Name of the SObject</param>
    /// <param name="row">The containing profiling row</param>
    /// <param name="changed">The changed attributes for the sobject, which are the only fields that should be validated</param>
    /// <returns>True if the sobject is valid, otherwise false</returns>
    private bool ValidateRecord(SObject sobject, string objectName, VMProfilingRow row, IReadOnlyCollection<MProfilingAttribute> changed)
    {
        var success = true;

        foreach (var attr in changed)
        {
            // Clears earlier errors on the fields being checked, so a corrected value loses its
            // old message. Fields outside the changed set keep any error they had.
            row.Fields[attr.id].ErrorMessage = null;
        }

        // Load the validation rules that apply to the object's layouts
        var validationRules = RepoValidationRules.GetValidationRules(objectName);

        // The record's object type, used by the required check.
        string recordTypeName = sobject.object_type__v;
        foreach (var attr in changed)
        {
            // Fields with no definition skip all checks and do not fail the record.
            var fieldDefn = _metadataProvider.GetFieldDefn(objectName, attr.field__v);
            if (fieldDefn == null)
            {
                // Skip fields without a definition
                continue;
            }

            // Turns the value into text for the checks below; null becomes an empty string.
            var fieldValue = sobject.GetValue(attr.field__v)?.ToString() ?? string.Empty;

            // Validation: required, max length, numeric range and digits, then the custom validation rules.
            // The first failing check sets the field's error and fails the record.
            string? errorMessage = null;

            // Required check
            if (_metadataProvider.GetIsRequired(objectName, attr.field__v, recordTypeName) && string.IsNullOrEmpty(fieldValue))
            {
                // A required field fails when its text is empty for this record type.
                errorMessage = EMMessageManager.FormatFieldIsRequiredMessage(fieldDefn.Label);
            }

            // Max length check
            if (errorMessage == null && fieldDefn.MaxLength > 0 && fieldValue.Length > fieldDefn.MaxLength)
            {
                // A MaxLength of zero or less means the length is not checked.
                errorMessage = VaultCrmCommonMessageManager.FormatMaxCharReachedMessage(fieldDefn.Label, fieldDefn.MaxLength.ToString());
            }

            // Numeric range check: number fields must not be below their declared minimum or
            // above their declared maximum. Values that don't parse as a decimal are not checked here.
            if (errorMessage == null && fieldDefn.Type == FieldType.Number &&
                decimal.TryParse(fieldValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var numericValue))
            {
                // A value outside MinValue and MaxValue fails. Integral fields show the bounds as
                // N0 in the localization culture.
                if (numericValue < fieldDefn.MinValue || numericValue > fieldDefn.MaxValue)
                {
                    errorMessage = VaultCrmCommonMessageManager.FormatNumberValueValidationMessage(
                        fieldDefn.IsIntegralType ? fieldDefn.MinValue.ToString("N0", LocalizationUtils.Culture) : fieldDefn.MinValue.ToString(LocalizationUtils.Culture),
                        fieldDefn.IsIntegralType ? fieldDefn.MaxValue.ToString("N0", LocalizationUtils.Culture) : fieldDefn.MaxValue.ToString(LocalizationUtils.Culture),
                        fieldDefn.Label);
                }
                else
                {
                    // The number of integer digits must fit within the field's precision minus its scale
                    var integerDigitCount = Math.Abs(numericValue).ToString(System.Globalization.CultureInfo.InvariantCulture).Split('.')[0].Length;
                    // For example, precision 5 and scale 2 allow 3 integer digits: 999.99 passes
                    // but 1234.5 fails. Math.Abs drops the minus sign, and 0.5 counts as one
                    // digit.
                    var maxIntegerDigits = fieldDefn.Precision - fieldDefn.Scale;
                    if (integerDigitCount > maxIntegerDigits)
                    {
                        errorMessage = fieldDefn.Label + ": " + MessageManager.ErrLargeNumber;
                    }
                }
            }

            // Custom validation rules.
            if (errorMessage == null)
            {
                // Only rules whose ErrorLocations include this field run, and the first non-blank
                // message wins.
                foreach (var rule in validationRules.Where(rule => rule.ErrorLocations.Contains(attr.field__v)))
                {
                    var ruleErrorMessage = ValidationHelpers.RunValidationRule(rule, sobject, null);
                    if (!string.IsNullOrWhiteSpace(ruleErrorMessage))
                    {
                        errorMessage = ruleErrorMessage;
                        break;
                    }
                }
            }

            // Only the first failing check's message is stored on the cell, and one failing field
            // fails the whole record.
            if (errorMessage != null)
            {
                row.Fields[attr.id].ErrorMessage = errorMessage;
                success = false;
            }
        }

        return success;
    }

    /// <summary>
    /// Holds the record, select fields and changed attributes of one target object, to be validated
    /// and saved at the right point in the save flow.
    /// </summary>
    private readonly struct PendingSave
    {
        /// <summary>
        /// ApplyAndSave uses SelectFields as the save's field set. Changed lists the attributes
        /// whose cells are cleared or counted for this record.
        /// </summary>
        public PendingSave(SObject record, HashSet<string> selectFields, List<MProfilingAttribute> changed)
        {
            Record = record;
            SelectFields = selectFields;
            Changed = changed;
        }

        public SObject Record { get; }

        public HashSet<string> SelectFields { get; }

        public List<MProfilingAttribute> Changed { get; }
    }

    #endregion Writes
}
