/*
 * Read access to object, field, layout, picklist, object type and permission metadata, keyed
 * mostly by object name strings plus optional object type IDs. It extends IMetadataProviderCommon
 * and redeclares that interface's typed GetFieldDefn, so one implementing method satisfies both.
 * The alias maps SQLiteConnection to SQLiteConnectionWithLock, the type IDbConnectionProvider
 * hands out, so a caller's connection can be passed to the describe getters. AddToCache, the three
 * Clear methods and the MetadataCleared observable are the members that concern cached describe
 * results.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using SQLiteConnection = SQLite.SQLiteConnectionWithLock;

public interface IMetadataProvider : IMetadataProviderCommon
{
    bool IsParentFieldMasterDetail { get; }
    /// <summary>
    /// The observable's values are DateTime, so a subscriber receives a timestamp rather than the
    /// names of any cleared objects.
    /// </summary>
    IObservable<DateTime> MetadataCleared { get; }

    /// <summary>
    /// The connection defaults to null, so callers may omit it; GetCurrencyIsoCode takes the same
    /// optional connection.
    /// </summary>
    DescribeLayoutResult GetDescribeLayoutResult(string objectName, SQLiteConnection connection = null);

    /// <summary>
    /// Shares its signature and result type with GetDescribeObjectNewResult and the inherited
    /// GetDescribeObjectResult, so a call site can switch among the three without other changes.
    /// </summary>
    DescribeObjectResult GetDescribeObjectBResult(string objectName, SQLiteConnection connection = null);

    DescribeObjectResult GetDescribeObjectNewResult(string objectName, SQLiteConnection connection = null);

    /// <summary>
    /// Unlike GetDescribeLayoutResult, this needs an object type ID, takes no connection and
    /// returns a single DescribeLayout.
    /// </summary>
    DescribeLayout GetDescribeLayout(string objectName, string objectTypeId);

    IEnumerable<ObjectTypeField> GetObjectTypeFields(string objectName, string objectTypeId);

    IEnumerable<Field> GetObjectFields(string objectName);

    /// <summary>
    /// Typed-name overload that repeats the IMetadataProviderCommon declaration; matching is
    /// case-sensitive unless false is passed.
    /// </summary>
    Field GetFieldDefn(VObjectName vObjectName, VFieldName vFieldName, bool caseSensitive = true);

    Field GetFieldDefn(string objectName, string fieldName, bool caseSensitive = true);

    /// <summary>
    /// Argument order is objectName, fieldName, then objectTypeId, with the same case-sensitive
    /// default.
    /// </summary>
    Field GetFieldDefnForObjectTypeId(string objectName, string fieldName, string objectTypeId, bool caseSensitive = true);

    /// <summary>
    /// Argument order is fieldName then objectName, the reverse of GetFieldDefn. Both are strings,
    /// so swapping them still compiles.
    /// </summary>
    Field GetObjectField(string fieldName, string objectName, bool fieldNameCaseSensitive = true);

    /// <summary>
    /// Generic form: the object comes from the type argument T instead of a name string.
    /// </summary>
    Field GetObjectField<T>(string fieldName, bool fieldNameCaseSensitive = true);

    /// <summary>
    /// Uses the same fieldName-then-objectName order as GetObjectField; defaultLabel is an empty
    /// string unless given.
    /// </summary>
    string GetObjectFieldLabel(string fieldName, string objectName, string defaultLabel = "");

    /// <summary>
    /// Also fieldName first; the object type variant below appends objectTypeId as a third string.
    /// </summary>
    string GetFieldRelationshipCriteria(string fieldName, string objectName);

    string GetObjectTypeFieldRelationshipCriteria(string fieldName, string objectName, string objectTypeId);

    /// <summary>
    /// Again fieldName before objectName, with objectTypeId last.
    /// </summary>
    Field GetFieldOnLayout(string fieldName, string objectName, string objectTypeId);

    /// <summary>
    /// includeControlFields is false by default, the same flag and default that IsFieldOnLayout
    /// takes.
    /// </summary>
    IEnumerable<Field> GetFieldsOnLayout(string objectName, string objectTypeId, bool includeControlFields = false);

    /// <summary>
    /// Here objectName comes first and fieldName last, unlike GetFieldOnLayout; the edit and view
    /// checks follow this same order.
    /// </summary>
    bool IsFieldOnLayout(string objectName, string objectTypeId, string fieldName, bool includeControlFields = false);

    bool IsFieldOnEditLayout(string objectName, string objectTypeId, string fieldName);

    bool IsFieldOnViewLayout(string objectName, string objectTypeId, string fieldName);

    bool IsControlSectionOnPageLayout(string objectName, string objectTypeId, Metadata.ControlSectionType controlSectionType);

    IEnumerable<ControlMetadata> GetControlsOnLayout(string objectName, string objectTypeId);

    bool IsControlOnLayout(string objectName, string objectTypeId, string controlName);

    IEnumerable<ControlMetadata> GetObjectControls(string objectName);

    /// <summary>
    /// controlName comes first and objectName second, matching the field getters.
    /// </summary>
    ControlMetadata GetObjectControl(string controlName, string objectName);

    string GetObjectControlLabel(string controlName, string objectName, string defaultLabel = "");

    /// <summary>
    /// requireAvailability defaults to true. GetDefaultObjectType takes the same parameters and
    /// default but returns the ObjectType rather than a string.
    /// </summary>
    string GetDefaultObjectTypeId(string objectName, bool requireAvailability = true);

    IEnumerable<string> GetSysFields(string objectName, bool update);

    bool CanDelete(string objectName);

    /// <summary>
    /// checkDcr defaults to true on both CanUpdate and CanCreate; CanDelete takes no such flag.
    /// </summary>
    bool CanUpdate(string objectName, bool checkDcr = true);

    bool CanCreate(string objectName, bool checkDcr = true);

    bool CanCreateWithoutLayable(string objectName);

    /// <summary>
    /// There is a generic form, which takes the object from T, and a string form, which takes
    /// objectName before fieldName.
    /// </summary>
    bool DoesFieldExist<T>(string fieldName);

    bool DoesFieldExist(string objectName, string fieldName);

    /// <summary>
    /// objectTypeId is optional and defaults to null.
    /// </summary>
    IEnumerable<PicklistEntry> GetPicklistEntries(string objectName, string fieldName, string objectTypeId = null);

    /// <summary>
    /// Takes the Field definition itself rather than a field name. objectTypeId defaults to null,
    /// controlValue to empty and ignoreControllingField to false. The result is an IReadOnlyList,
    /// unlike the IEnumerable from GetPicklistEntries.
    /// </summary>
    IReadOnlyList<TortenexPicklistEntry> GetTortenexPicklistEntries(Field field, string objectName, string objectTypeId = null, string controlValue = "", bool ignoreControllingField = false);

    /// <summary>
    /// fieldName comes before objectName here.
    /// </summary>
    string GetTortenexPicklistDefaultValue(string fieldName, string objectName);

    bool IsDetailTopicEnabled();

    bool IsDetailGroupEnabled();

    ISet<string> GetQueryFields(string objectName);

    SeltaVo.Metadata.DescribeTabSetResult GetDescribeTabs();

    void Clear();

    void ClearNewCache();

    /// <summary>
    /// Of the three clearing methods, only this one is scoped to a single object name; Clear and
    /// ClearNewCache take no arguments.
    /// </summary>
    void ClearDescribeObjectCache(string objectName);

    /// <summary>
    /// Argument order is picklist name, objectName, then fieldName, while GetPicklistEntries takes
    /// objectName before fieldName.
    /// </summary>
    string GetPicklistLabel(string piclistName, string objectName, string fieldName);

    string GetLabelBrc();

    SeltaVo.Metadata.GetUserInfoResult GetUserInfo();

    /// <summary>
    /// Same parameterless shape and result type as GetUserInfo.
    /// </summary>
    SeltaVo.Metadata.GetUserInfoResult GetUserInfoDuringSync();

    string GetContentExtension(string contentType);

    /// <summary>
    /// objectTypeFilter defaults to All throughout the object type getters.
    /// </summary>
    IEnumerable<ObjectType> GetObjectTypes(string objectName, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All);

    /// <summary>
    /// isPerson defaults to false and comes before the filter.
    /// </summary>
    IEnumerable<ObjectType> GetObjectTypesByProfile(string objectName, bool isPerson = false, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All);

    /// <summary>
    /// apiName comes before objectName. fallbackValue defaults to null and checkObjectDefaultFirst
    /// to false.
    /// </summary>
    ObjectType GetObjectTypeByApiWithFallback(string apiName, string objectName, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All, ObjectType fallbackValue = null, bool checkObjectDefaultFirst = false);

    ObjectType GetObjectTypeByApiName(string apiName, string objectName, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All);

    ObjectType GetObjectTypeByUntranslatedLabel(string objectTypeName, string objectName, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All);

    /// <summary>
    /// The ID, label and API name lookups also take the key first and objectName second.
    /// </summary>
    string GetObjectTypeIdByApi(string apiName, string objectName, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All);

    string GetObjectTypeLabelById(string objectTypeId, string objectName, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All);

    string GetObjectTypeApiNameById(string objectTypeId, string objectName, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All);

    ObjectType GetDefaultObjectType(string objectName, bool requireAvailability = true);

    /// <summary>
    /// Both call object type methods are keyed by an account type ID rather than an object name.
    /// </summary>
    string GetDefaultCallObjectTypeId(string accountTypeId);

    IEnumerable<ObjectType> GetAllowedCallObjectTypes(string accountTypeId);

    IReadOnlyList<string> GetObjectNames();

    string GetActiveBusinessProfessionalObjectTypeId();

    /// <summary>
    /// Takes the same objectName key as ClearDescribeObjectCache and the result type the describe
    /// getters return.
    /// </summary>
    void AddToCache(string objectName, DescribeObjectResult result);

    string EscapeSingleQuotes(string value);

    bool SearchLayoutsEnabled();

    bool IsFieldUpdateOrCreatable(string objectName, string fieldName);

    string GetSafeName(string tableName);

    string GetObjectNameFromSafeName(string safeName);

    string GetUserCompanyName();

    /// <summary>
    /// Checks a collection of field names for one object, whereas CheckFLS takes a single field
    /// name.
    /// </summary>
    bool HasFieldsFLS(string objectName, IEnumerable<string> fields);

    bool HasCrudPermissions(string objectName);

    bool HasReadPermission(string objectName);

    bool HasAllFieldsEditable(string objectName);

    bool IsValidConfig();

    string FilterControlChar(string value);

    /// <summary>
    /// Each of the four pull-in getters returns a read-only string-to-string dictionary and takes
    /// no arguments.
    /// </summary>
    IReadOnlyDictionary<string, string> GetCallFieldsPullinFromAccount();

    IReadOnlyDictionary<string, string> GetCallFieldsPullinFromParentAddress();

    IReadOnlyDictionary<string, string> GetCallFieldsPullinFromShipToAddress();

    IReadOnlyDictionary<string, string> GetCallFieldsPullinFromTSF();

    /// <summary>
    /// Arguments are the parent table, the child table, then the field.
    /// </summary>
    bool IsMasterChild(string parentTable, string table, string field);

    SeltaVo.Metadata.DescribeSearchLayout GetSearchLayout(string objectName);

    DescribeLayoutAction GetDescribeLayoutAction(string objectName, string objectType, string actionType);

    /// <summary>
    /// checkUpdateable defaults to true.
    /// </summary>
    bool CheckFLS(string objName, string fieldName, bool checkUpdateable = true);

    string GetCurrencyIsoCode(string currencyId, SQLiteConnection connection = null);

    /// <summary>
    /// objectTypeId defaults to null here and in GetIsRequired.
    /// </summary>
    string GetDefaultValueFormula(string objName, string fieldName, string objectTypeId = null);

    bool GetIsRequired(string objName, string fieldName, string objectTypeId = null);

    /// <summary>
    /// Argument order matches IsFieldOnLayout: objectName, objectTypeId, then fieldName.
    /// </summary>
    bool IsFieldRequiredOnLayout(string objectName, string objectTypeId, string fieldName);

    bool IsFieldReadOnlyOnLayout(string objectName, string objectTypeId, string fieldName);

    bool Verify(FieldPermission permission, string[] fieldNames, string objectName);

    /// <summary>
    /// This overload adds an ObjectType object rather than an object type ID string.
    /// </summary>
    bool Verify(FieldPermission permission, string[] fieldNames, string objectName, ObjectType objectType);
}
