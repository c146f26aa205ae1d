/*
 * Serves object and layout metadata (describe results, fields, object types, picklists, layouts
 * and permissions) read through IMetadataDbService, caching each answer in memory on first
 * request. Most lookups build on GetDescribeObjectResult or GetDescribeLayoutResult: field,
 * control, object-type, picklist and permission queries derive from those results and keep their
 * own derived caches, keyed by object name, object type id or a composite string. Clear empties
 * every local cache, resets many static repositories and helpers elsewhere in the application, and
 * then publishes on MetadataCleared. Call-type restrictions per account object type are computed
 * in one pass from two settings plus the call types available to the profile.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Settings;
using SeltaVo.Repository.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.View.Metadata;
using SeltaVo.Sync.Align;
using PicklistEntry = Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry;
using static SeltaVo.ViewModel.LookupDataFetcher;
using SeltaVo.ViewModel.MyInsights;
using SeltaVo.Cache;
using SeltaVo.Model.OrderManagement;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel;
using SeltaVo.View;
using SeltaVo.Metadata;
using SeltaVo.Localization;
using SeltaVo.ViewModel.MCCP;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.Suggestions;
using SeltaVo.Sync;
using SeltaVo.FeatureFlags;
using SeltaVo.Model;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SQLite;
using CommonServiceLocator;

namespace SeltaVo.Service
{
    /// <summary>
    /// Instance state is almost entirely lazily filled caches; the constructor loads nothing, so
    /// the first call for each key reaches the database and later calls are served from memory
    /// until Clear.
    /// </summary>
    public class MetadataProvider : IMetadataProvider, IMetadataProviderCommon, IProvider, IDisposable
    {
        /// <summary>
        /// Describe-level caches keyed by object api name, filled on first lookup and emptied by
        /// Clear; ClearNewCache, ClearDescribeObjectCache and AddToCache touch narrower parts.
        /// Except for the two ConcurrentDictionary fields, these are plain Dictionary instances
        /// with no locking of their own.
        /// </summary>
        private readonly Dictionary<string, DescribeLayoutResult> _describeLayoutResults = new();
        private readonly Dictionary<string, DescribeObjectResult?> _describeObjectResults = new();
        /// <summary>
        /// Holds the "next" describe version read by GetDescribeObjectBResult, which IsValidConfig
        /// uses for its checks.
        /// </summary>
        private readonly Dictionary<string, DescribeObjectResult?> _describeObjectBResults = new();
        /// <summary>
        /// Holds the adb_new describe version; ClearNewCache empties only this dictionary.
        /// </summary>
        private readonly Dictionary<string, DescribeObjectResult?> _describeObjectNewResults = new();
        /// <summary>
        /// Search layouts per object name; a stored null records that the object had no describe
        /// result, so it is not looked up again.
        /// </summary>
        private readonly Dictionary<string, DescribeSearchLayout?> _searchLayouts = new();
        private readonly Dictionary<string, Field[]> _objectFields = new();
        /// <summary>
        /// Layout field arrays keyed as "objectName.objectTypeId.includeControlFields", so the same
        /// layout is cached twice when asked with and without control fields.
        /// </summary>
        private readonly Dictionary<string, Field[]> _layoutFields = new();
        /// <summary>
        /// Layout controls keyed as "objectName.objectTypeId", with no control flag in the key.
        /// </summary>
        private readonly Dictionary<string, ControlMetadata[]> _layoutControls = new();
        private readonly Dictionary<(string objectName, string objectTypeId), ObjectTypeField[]> _objectTypeFieldLists = new();
        /// <summary>
        /// Single type-field lookups; only hits are stored, so a missing field is searched again on
        /// each call, against the list already cached in _objectTypeFieldLists.
        /// </summary>
        private readonly Dictionary<(string objectName, string objectTypeId, string fieldName), ObjectTypeField?> _objectTypeFields = new();
        private readonly Dictionary<string, ControlMetadata[]> _objectControls = new();
        /// <summary>
        /// DescribeLayout per "objectName.objectTypeId"; GetDescribeLayout fills the entries for
        /// every mapped type of an object in one pass.
        /// </summary>
        private readonly Dictionary<string, DescribeLayout> _describeLayouts = new();
        /// <summary>
        /// Default object type per object, stored separately for requireAvailability true and
        /// false; a null value means the object has no object types.
        /// </summary>
        private readonly Dictionary<(string objectName, bool requireAvailability), ObjectType?> _defaultObjectTypes = new();
        /// <summary>
        /// Names of the system update and insert fields that each object actually has, in describe
        /// field order.
        /// </summary>
        private readonly Dictionary<string, string[]> _sysUpdFields = new();
        private readonly Dictionary<string, string[]> _sysInsFields = new();
        private readonly Dictionary<string, Dictionary<string, TortenexRelatedListData>> _relatedListsOnLayout = new();
        /// <summary>
        /// Object types per object name and filter; a ConcurrentDictionary, unlike most caches
        /// here.
        /// </summary>
        private readonly ConcurrentDictionary<(string objectName, ObjectTypeFilter objectTypeFilter), ObjectType[]> _objectTypesByObjectName = new();
        /// <summary>
        /// Default call object type id per account object type id; a stored null means that account
        /// type has no default call type, and it is returned without recomputing.
        /// </summary>
        private readonly Dictionary<string, string?> _acctToDefaultCallType = new();
        /// <summary>
        /// Allowed call object types per account object type id; an empty list means no call type
        /// is allowed for that account type.
        /// </summary>
        private readonly Dictionary<string, IReadOnlyList<ObjectType>?> _acctToAllowedCallTypes = new();

        /// <summary>
        /// Lazily loaded single values where null means not yet loaded; Clear sets each of these
        /// back to null.
        /// </summary>
        private DescribeTabSetResult? _tabSetResult;
        private bool? _detailTopicEnabled = null;
        private bool? _detailGroupEnabled = null;
        private string? _labelBrc = null;
        private GetUserInfoResult? _userInfo = null;
        private GetUserInfoResult? _userInfoDuringSync = null;
        /// <summary>
        /// An empty string means checked and none found, which is distinct from null meaning not
        /// yet computed.
        /// </summary>
        private string? _activeBusinessProfessionalObjectTypeId = null;
        private string? _userCompanyName = null;
        private bool? _isParentFieldMasterDetail = null;
        private IReadOnlyList<string>? _objectNames = null;
        private Dictionary<string, string>? _callFieldToAccountFieldMappings = null;
        private Dictionary<string, string>? _callFieldToParentAddressFieldMappings = null;
        private Dictionary<string, string>? _callFieldToShipAddressFieldMappings = null;
        private Dictionary<string, string>? _callFieldToTSFFieldMappings = null;
        /// <summary>
        /// Static, so it is resolved once through the service locator and shared by all instances;
        /// Clear only resets its initialization flag.
        /// </summary>
        private static IFullTextSearch? _fts;
        private readonly IMetadataDbService _metadataDbService;
        private readonly IAuthProvider _authProvider;
        private readonly ICommonFolderPathProvider _commonFolderPath;
        /// <summary>
        /// Separate locks guard the two detail flags so their getters and Clear do not interleave.
        /// </summary>
        private readonly object _isDetailTopicLock = new object();
        private readonly object _isDetailGroupLock = new object();
        /// <summary>
        /// Keyed by currency id together with the connection, so the same id read through different
        /// connections is cached once per connection; null codes are stored too.
        /// </summary>
        private ConcurrentDictionary<(string currencyId, SQLiteConnectionWithLock? connection), string?> _currencyIsoCache = new();
        private readonly Dictionary<string, IReadOnlyList<VPicklistEntry>> _vPicklistEntries = new();
        /// <summary>
        /// Clear publishes the time of each clear here; Dispose releases it.
        /// </summary>
        private readonly Subject<DateTime> _metadataCleared = new();

        /// <summary>
        /// AsObservable hides the Subject, so subscribers can only listen and cannot push values
        /// themselves.
        /// </summary>
        public IObservable<DateTime> MetadataCleared => _metadataCleared.AsObservable();

        /// <summary>
        /// Computed once from the parent_account__vr child relationship of account__v: true only
        /// when that relationship exists and has cascade delete. A missing describe or relationship
        /// gives false, which is cached the same way as true until Clear.
        /// </summary>
        public bool IsParentFieldMasterDetail =>
            _isParentFieldMasterDetail ?? (_isParentFieldMasterDetail = GetDescribeObjectResult("account__v")
                                                                            ?.ChildRelationships
                                                                            .FirstOrDefault(x =>
                                                                                x.Name == "parent_account__vr")
                                                                            ?.HasCascadeDelete == true) ?? false;

        /// <summary>
        /// Objects that are never created, updated or deleted locally; CanCreate, CanUpdate,
        /// CanDelete and CanCreateWithoutLayable return false for them before reading any describe.
        /// </summary>
        private readonly HashSet<string> _objectsNotModifiedByUser = new HashSet<string>
        { "data_change_request__v", "data_change_request_line__v", "dcr_field_type__v" };

        /// <summary>
        /// Public constructor for the MetadataProvider.
        /// </summary>
        public MetadataProvider(IMetadataDbService metadataDbService, IAuthProvider authProvider, ICommonFolderPathProvider commonPathProvider)
        {
            _metadataDbService = metadataDbService;
            _authProvider = authProvider;
            _commonFolderPath = commonPathProvider;
        }

        /// <summary>
        /// Returns the cached layout describe or loads it through the given connection, which only
        /// matters on a cache miss. Only non-null results are cached, so an object without layouts
        /// is queried again on each call.
        /// </summary>
        public DescribeLayoutResult? GetDescribeLayoutResult(string objectName, SQLiteConnectionWithLock? connection = null)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return null;
            }

            if (_describeLayoutResults.TryGetValue(objectName, out DescribeLayoutResult? result))
            {
                return result;
            }

            DescribeLayoutResult? metadataResult = _metadataDbService.GetDescribeLayoutResult(objectName, connection);
            if (metadataResult != null)
            {
                _describeLayoutResults[objectName] = metadataResult;
            }

            return metadataResult;
        }

        /// <summary>
        /// Central describe lookup that most other methods build on. Without a user identifier it
        /// returns null and caches nothing. On a miss the database result is cached even when null,
        /// so a missing object is not queried again until Clear or ClearDescribeObjectCache.
        /// </summary>
        public DescribeObjectResult? GetDescribeObjectResult(string objectName, SQLiteConnectionWithLock? connection = null)
        {
            if (_commonFolderPath.UserIdentifier.IsNothing())
            {
                return null;
            }

            if (string.IsNullOrEmpty(objectName))
            {
                return null;
            }

            if (_describeObjectResults.TryGetValue(objectName, out DescribeObjectResult? result))
            {
                return result;
            }

            DescribeObjectResult metadataResult = _metadataDbService.GetDescribeObjectResult(objectName, connection);
            _describeObjectResults[objectName] = metadataResult;

            // Post-processing runs only on a cache miss and edits the cached instance in place, so
            // every later caller sees the adjusted fields; results stored through AddToCache do
            // not get it.
            if (metadataResult != null)
            {
                PostProcessingForInventoryMonitor(objectName, metadataResult);
                PostProcessingForEventTeamMember(objectName, metadataResult);
                PostProcessingForCurrencyFields(objectName, metadataResult);
            }

            return metadataResult;
        }

        /// <summary>
        /// Returns the "current next" version of describeobject result from the db
        /// This will be null until there is a new version
        /// </summary>
        /// <param name="objectName">name of the object, e.g. "account__v"</param>
        /// <param name="connection">optional connection to use</param>
        /// <returns>describeObjectResult</returns>
        public DescribeObjectResult? GetDescribeObjectBResult(string objectName, SQLiteConnectionWithLock? connection = null)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return null;
            }

            if (_describeObjectBResults.TryGetValue(objectName, out DescribeObjectResult? result))
            {
                return result;
            }

            // Unlike GetDescribeObjectResult there is no user check and no post-processing, and a
            // null result is not cached, so a version that appears later is found on the next
            // call.
            DescribeObjectResult? metadataResult = _metadataDbService.GetDescribeObjectBResult(objectName, connection);
            if (metadataResult != null)
            {
                _describeObjectBResults[objectName] = metadataResult;
            }

            return metadataResult;
        }

        /// <summary>
        /// Returns the "new" version of describeobject result from the db. This is the
        /// version that was pulled down to adb_new
        /// </summary>
        /// <param name="objectName">name of the object, e.g. "account__v"</param>
        /// <param name="connection">optional connection to use</param>
        /// <returns>describeObjectResult</returns>
        public DescribeObjectResult? GetDescribeObjectNewResult(string objectName, SQLiteConnectionWithLock? connection = null)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return null;
            }

            if (_describeObjectNewResults.TryGetValue(objectName, out DescribeObjectResult? result))
            {
                return result;
            }

            // Same shape as the B lookup: null is not cached, so an object pulled down later is
            // found on the next call.
            DescribeObjectResult? metadataResult = _metadataDbService.GetDescribeObjectNewResult(objectName, connection);
            if (metadataResult != null)
            {
                _describeObjectNewResults[objectName] = metadataResult;
            }

            return metadataResult;
        }

        /// <summary>
        /// Resolves the layout for one object type by mapping layout names to object type ids from
        /// the layout describe, then caching every layout it can place.
        /// </summary>
        public DescribeLayout? GetDescribeLayout(string objectName, string objectTypeId)
        {
            if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(objectTypeId))
            {
                return null;
            }

            string key = $"{objectName}.{objectTypeId}";

            if (_describeLayouts.TryGetValue(key, out DescribeLayout? result))
            {
                return result;
            }

            DescribeLayoutResult? objectResult = GetDescribeLayoutResult(objectName);

            if (objectResult == null)
            {
                return null;
            }

            Dictionary<string, string> layoutToObjectTypeIdMap = new Dictionary<string, string>();

            // With explicit mappings, each layout name points to the object type id it serves.
            if (objectResult.ObjectTypeMappings.Any())
            {
                layoutToObjectTypeIdMap = objectResult.ObjectTypeMappings.ToDictionarySafe(entry => entry.LayoutName, entry => entry.ObjectTypeId);
            }
            else
            {
                // Without mappings, the first layout is tied to whichever type id was requested,
                // so any type id finds that layout and is cached under it.
                layoutToObjectTypeIdMap.Add(objectResult?.Layouts?.First()?.Name ?? string.Empty,
                    objectTypeId);
            }

            // Every layout with a mapped name is cached under its type id, so one miss fills the
            // cache for all types of the object; for example mappings Std to A and Alt to B, asked
            // for B, store both "call2__v.A" and "call2__v.B".
            foreach (DescribeLayout describeLayout in objectResult.Layouts)
            {
                if (layoutToObjectTypeIdMap.TryGetValue(describeLayout.Name, out string? foundId))
                {
                    _describeLayouts[$"{objectName}.{foundId}"] = describeLayout;
                }
            }

            // A type id with no mapped layout returns null and is not cached, so the mapping work
            // is repeated on each such call.
            if (!_describeLayouts.TryGetValue(key, out result))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Returns the type's own field list from the describe object result; an unknown type or a
        /// missing describe caches an empty array, which then stays empty until Clear.
        /// </summary>
        public IEnumerable<ObjectTypeField> GetObjectTypeFields(string objectName, string objectTypeId)
        {
            if (objectName.IsNothing() || objectTypeId.IsNothing())
            {
                return Enumerable.Empty<ObjectTypeField>();
            }

            if (_objectTypeFieldLists.TryGetValue((objectName, objectTypeId), out ObjectTypeField[]? fields))
            {
                return fields;
            }

            ObjectTypeField[]? result = GetDescribeObjectResult(objectName)?.ObjectTypes?.FirstOrDefault(objectType => objectTypeId.Equals(objectType?.Id))?.TypeFields ?? null;

            if (result == null)
            {
                result = new ObjectTypeField[]{};
            }

            _objectTypeFieldLists[(objectName, objectTypeId)] = result;

            return result;
        }

        /// <summary>
        /// Gets an ObjectTypeField definition by object name, object type id and field name.
        /// </summary>
        public ObjectTypeField? GetObjectTypeField(string objectName, string objectTypeId, string fieldName)
        {
            if (objectName.IsNothing() || objectTypeId.IsNothing() || fieldName.IsNothing())
            {
                return null;
            }

            if (_objectTypeFields.TryGetValue((objectName, objectTypeId, fieldName), out ObjectTypeField? result))
            {
                return result;
            }

            // Searches the cached type field list by exact name and stores only a match.
            result = GetObjectTypeFields(objectName, objectTypeId)
                .Where(f => f.Name == fieldName)
                .FirstOrDefault();

            if (result != null)
            {
                _objectTypeFields[(objectName, objectTypeId, fieldName)] = result;
            }

            return result;
        }

        /// <summary>
        /// An empty array is cached when the describe is missing, including when no user identifier
        /// is set, so the object reads as having no fields until Clear.
        /// </summary>
        public IEnumerable<Field> GetObjectFields(string objectName)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return Enumerable.Empty<Field>();
            }

            if (_objectFields.TryGetValue(objectName, out Field[]? fields))
            {
                return fields;
            }

            Field[] result = GetDescribeObjectResult(objectName)?.Fields ?? System.Array.Empty<Field>();

            _objectFields[objectName] = result;

            return result;
        }

        /// <summary>
        /// Uses the simple name of T as the object name, so it only finds fields when the type is
        /// named exactly like the object api name.
        /// </summary>
        public Field? GetObjectField<T>(string fieldName, bool fieldNameCaseSensitive = true)
        {
            return GetObjectField(fieldName, typeof(T).Name, fieldNameCaseSensitive);
        }

        /// <summary>
        /// The first field in describe order that matches wins; case-insensitive matching goes
        /// through StringUtils.IsStringsEqualCaseInsensitive.
        /// </summary>
        public Field? GetObjectField(string fieldName, string objectName, bool fieldNameCaseSensitive = true)
        {
            if (_commonFolderPath.UserIdentifier.IsNothing())
            {
                return null;
            }

            return GetObjectFields(objectName).FirstOrDefault(field => fieldNameCaseSensitive ? string.Equals(field.Name, fieldName) : StringUtils.IsStringsEqualCaseInsensitive(field.Name, fieldName));
        }

        /// <summary>
        /// With a user identifier, a missing field or a null label yields defaultLabel.
        /// </summary>
        public string GetObjectFieldLabel(string fieldName, string objectName, string defaultLabel = "")
        {
            if (_commonFolderPath.UserIdentifier.IsNothing())
            {
                return null;
            }

            Field? field = GetObjectField(fieldName, objectName, true);
            return field?.Label ?? defaultLabel;
        }

        /// <summary>
        /// An empty string when the field or its criteria is missing.
        /// </summary>
        public string GetFieldRelationshipCriteria(string fieldName, string objectName)
        {
            Field? field = GetObjectField(fieldName, objectName, true);
            return field?.RelationshipCriteria ?? string.Empty;
        }

        /// <summary>
        /// Reads the criteria from the object type's own field entry rather than the object-level
        /// Field, with exact id and name matches; any missing step yields an empty string.
        /// </summary>
        public string GetObjectTypeFieldRelationshipCriteria(string fieldName, string objectName, string objectTypeId)
        {
            if (objectName.IsNothing() || fieldName.IsNothing() || objectTypeId.IsNothing())
            {
                return string.Empty;
            }

            DescribeObjectResult? describeObjectResult = GetDescribeObjectResult(objectName);
            ObjectType? objectType = describeObjectResult?.ObjectTypes?.FirstOrDefault(ot => string.Equals(ot.Id, objectTypeId));
            ObjectTypeField? field = objectType?.TypeFields?.FirstOrDefault(tf => string.Equals(tf.Name, fieldName));
            return field?.RelationshipCriteria ?? string.Empty;
        }

        /// <summary>
        /// Searches only fields placed in the layout's detail sections, not control-section fields.
        /// </summary>
        public Field? GetFieldOnLayout(string fieldName, string objectName, string objectTypeId)
        {
            return GetFieldsOnLayout(objectName, objectTypeId).FirstOrDefault(f => f.Name == fieldName);
        }

        /// <summary>
        /// An empty type id is replaced by the object's default type id, or a fixed fallback id,
        /// before the key is built, so the result is cached under the substituted id.
        /// </summary>
        public IEnumerable<Field> GetFieldsOnLayout(string objectName, string objectTypeId, bool includeControlFields = false)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return Enumerable.Empty<Field>();
            }

            if (string.IsNullOrEmpty(objectTypeId))
            {
                // This is required as occasionally we end up requesting an object type id of null
                // with the call object and the following describe layout call fails when we target
                // .ToArray() loop below.
                objectTypeId = GetDefaultObjectTypeId(objectName) ?? "012000000000000AAA";
            }

            string key = $"{objectName}.{objectTypeId}.{includeControlFields}";

            if (_layoutFields.TryGetValue(key, out Field[]? fields))
            {
                return fields;
            }

            DescribeLayout? describe = GetDescribeLayout(objectName, objectTypeId);
            if (describe == null)
            {
                return Enumerable.Empty<Field>();
            }
            // Layout field names come from the detail-section items; with includeControlFields,
            // the control sections' FieldNames are added to the same set.
            HashSet<string> layoutFieldNames = describe.DetailSections.SelectMany(s => s.Items).Select(i => i.Field).ToHashSet();
            if (includeControlFields)
            {
                layoutFieldNames.UnionWith(describe.ControlSections.SelectMany(s => s.FieldNames));
            }
            // The result keeps the object's describe field order, not layout order, and drops
            // layout names that are not fields of the object.
            Field[] result = GetObjectFields(objectName).Where(f => layoutFieldNames.Contains(f.Name)).ToArray();

            _layoutFields[key] = result;

            return result;
        }

        public bool IsFieldOnLayout(string objectName, string objectTypeId, string fieldName, bool includeControlFields = false)
        {
            return GetFieldsOnLayout(objectName, objectTypeId, includeControlFields).Any(f => f.Name == fieldName);
        }

        /// <summary>
        /// Edit and view checks are the same lookup here; both ignore control-section fields.
        /// </summary>
        public bool IsFieldOnEditLayout(string objectName, string objectTypeId, string fieldName)
        {
            return IsFieldOnLayout(objectName, objectTypeId, fieldName);
        }

        public bool IsFieldOnViewLayout(string objectName, string objectTypeId, string fieldName)
        {
            return IsFieldOnLayout(objectName, objectTypeId, fieldName);
        }

        /// <summary>
        /// Same type-id substitution as GetFieldsOnLayout, but the cache key has no control flag.
        /// </summary>
        public IEnumerable<ControlMetadata> GetControlsOnLayout(string objectName, string objectTypeId)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return Enumerable.Empty<ControlMetadata>();
            }

            if (string.IsNullOrEmpty(objectTypeId))
            {
                // This is required as occasionally we end up requesting an object type id of null
                // with the call object and the following describe layout call fails when we target
                // .ToArray() loop below.
                objectTypeId = GetDefaultObjectTypeId(objectName) ?? "012000000000000AAA";
            }

            string key = objectName + "." + objectTypeId;

            if (_layoutControls.TryGetValue(key, out ControlMetadata[]? controls))
            {
                return controls;
            }

            DescribeLayout? describe = GetDescribeLayout(objectName, objectTypeId);
            if (describe == null)
            {
                return Enumerable.Empty<ControlMetadata>();
            }
            // Collects both ControlName and Reference from every detail item; the Union works on
            // the per-section name sequences and SelectMany then flattens them, so the set holds
            // every name from both properties.
            HashSet<string> layoutControlNames = describe.DetailSections.Select(s => s.Items.Select(i => i.ControlName)).Union(describe.DetailSections.Select(s => s.Items.Select(i => i.Reference))).SelectMany(name => name).ToHashSet();
            // Keeps object controls whose name is in that set, in the object's control order.
            ControlMetadata[] result = GetObjectControls(objectName).Where(f => layoutControlNames.Contains(f.Name)).ToArray();

            _layoutControls[key] = result;

            return result;
        }

        public bool IsControlOnLayout(string objectName, string objectTypeId, string controlName)
        {
            return GetControlsOnLayout(objectName, objectTypeId).Any(f => f.Name == controlName);
        }

        /// <summary>
        /// A missing describe caches an empty array, as GetObjectFields does for fields.
        /// </summary>
        public IEnumerable<ControlMetadata> GetObjectControls(string objectName)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return Enumerable.Empty<ControlMetadata>();
            }

            if (_objectControls.TryGetValue(objectName, out ControlMetadata[]? controls))
            {
                return controls;
            }

            ControlMetadata[] result = GetDescribeObjectResult(objectName)?.Controls ?? System.Array.Empty<ControlMetadata>();

            _objectControls[objectName] = result;

            return result;
        }

        public ControlMetadata? GetObjectControl(string controlName, string objectName)
        {
            // First control in object order with the exact name, or null.
            return GetObjectControls(objectName).FirstOrDefault(control => control.Name == controlName);
        }

        public string GetObjectControlLabel(string controlName, string objectName, string defaultLabel = "")
        {
            ControlMetadata? control = GetObjectControl(controlName, objectName);
            return control?.Label ?? defaultLabel;
        }

        /// <summary>
        /// Keeps the object's own field names that also appear in ConstantsAPI.SYS_UPDFLDS, so a
        /// listed name the object lacks is left out.
        /// </summary>
        internal IEnumerable<string> GetSysUpdFields(string objectName)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return Enumerable.Empty<string>();
            }

            if (_sysUpdFields.TryGetValue(objectName, out string[]? fields))
            {
                return fields;
            }

            string[] result = GetObjectFields(objectName).Where(f => ConstantsAPI.SYS_UPDFLDS.Contains(f.Name))
                    .Select(f => f.Name).ToArray();

            _sysUpdFields[objectName] = result;

            return result;
        }

        /// <summary>
        /// Same filter against ConstantsAPI.SYS_INSFLDS for inserts, cached separately.
        /// </summary>
        internal IEnumerable<string> GetSysInsFields(string objectName)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return Enumerable.Empty<string>();
            }

            if (_sysInsFields.TryGetValue(objectName, out string[]? fields))
            {
                return fields;
            }

            string[] result = GetObjectFields(objectName).Where(f => ConstantsAPI.SYS_INSFLDS.Contains(f.Name))
                    .Select(f => f.Name).ToArray();

            _sysInsFields[objectName] = result;

            return result;
        }

        /// <summary>
        /// Chooses the update list when update is true, otherwise the insert list.
        /// </summary>
        public IEnumerable<string> GetSysFields(string objectName, bool update)
        {
            return update ? GetSysUpdFields(objectName) : GetSysInsFields(objectName);
        }

        /// <summary>
        /// Deletable comes straight from the describe; a missing describe gives false.
        /// </summary>
        public bool CanDelete(string objectName)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return false;
            }

            if (_objectsNotModifiedByUser.Contains(objectName))
            {
                return false;
            }

            return GetDescribeObjectResult(objectName)?.Deletable ?? false;
        }

        /// <summary>
        /// An editable object returns true at once; otherwise, with checkDcr set, the answer comes
        /// from whether data change request records can be created for the object.
        /// </summary>
        public bool CanUpdate(string objectName, bool checkDcr = true)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return false;
            }

            if (_objectsNotModifiedByUser.Contains(objectName))
            {
                return false;
            }

            DescribeObjectResult? result = GetDescribeObjectResult(objectName);

            if (result == null)
            {
                return false;
            }

            if (result.Editable)
            {
                return true;
            }
            else if (checkDcr)
            {
                // The service is resolved only on this path. Objects other than the three named
                // ones map to Unknown, and the service's answer for Unknown is returned unchanged.
                IDataChangeRequestService dataChangeRequestServices = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataChangeRequestService>();

                var typeName = objectName switch
                {
                    "account__v" => VObjectTypeName.Account,
                    "address__v" => VObjectTypeName.Address,
                    "child_account__v" => VObjectTypeName.ChildAccount,
                    _ => VObjectTypeName.Unknown,
                 };
                return dataChangeRequestServices.CanCreateDCRRecords(typeName);
            }

            return false;
        }

        /// <summary>
        /// Direct creation needs both the object Creatable flag and a creatable mobile_id__v field;
        /// when either is missing and checkDcr is set, the data change request service decides as
        /// in CanUpdate.
        /// </summary>
        public bool CanCreate(string objectName, bool checkDcr = true)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return false;
            }

            if (_objectsNotModifiedByUser.Contains(objectName))
            {
                return false;
            }

            DescribeObjectResult? result = GetDescribeObjectResult(objectName);

            if (result == null)
            {
                return false;
            }

            if ((GetObjectField("mobile_id__v", objectName)?.Creatable ?? false) && result?.Creatable == true)
            {
                return true;
            }

            else if (checkDcr)
            {
                IDataChangeRequestService dataChangeRequestServices = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataChangeRequestService>();

                var typeName = objectName switch
                {
                    "account__v" => VObjectTypeName.Account,
                    "address__v" => VObjectTypeName.Address,
                    "child_account__v" => VObjectTypeName.ChildAccount,
                    _ => VObjectTypeName.Unknown,
                };
                return dataChangeRequestServices.CanCreateDCRRecords(typeName);
            }

            return false;
        }

        /// <summary>
        /// Object creatable does not necessarily mean the profile can create it.
        /// </summary>
        /// <param name="objectName"></param>
        /// <returns></returns>
        public bool CanCreateWithoutLayable(string objectName)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return false;
            }

            if (_objectsNotModifiedByUser.Contains(objectName))
            {
                return false;
            }

            if (GetDescribeObjectResult(objectName) == null)
            {
                return false;
            }

            return GetObjectField("mobile_id__v", objectName)?.Creatable ?? false;
        }

        public bool DoesFieldExist<T>(string fieldName)
        {
            return (this.GetObjectField<T>(fieldName, true) != null);
        }

        /// <summary>
        /// Case-sensitive existence check; also false without a user identifier, since
        /// GetObjectField returns null then.
        /// </summary>
        public bool DoesFieldExist(string objectName, string fieldName)
        {
            return (GetObjectField(fieldName, objectName, true) != null);
        }

        /// <summary>
        /// Returns copies of the active picklist values, narrowed to the object type's values when
        /// possible, with default flags set from the default value formula.
        /// </summary>
        public IEnumerable<PicklistEntry> GetPicklistEntries(string objectName, string fieldName, string? objectTypeId = null)
        {
            Field? fieldResult = GetObjectField(fieldName, objectName, true);

            if (fieldResult == null || !fieldResult.ActivePicklistValues.Any())
            {
                return System.Array.Empty<PicklistEntry>();
            }

            // Clone Picklist Entries to be safe.
            List<PicklistEntry> entries = fieldResult.ActivePicklistValues.Select(entry => new PicklistEntry(entry)).ToList();
            // The formula is first read with the object type id, so a type-level formula wins over
            // the object-level one when present.
            string defaultFormula = GetDefaultValueFormula(objectName, fieldResult.Name, objectTypeId) ?? string.Empty;

            if (objectTypeId.IsSomething())
            {
                ObjectTypeField? otf = GetDescribeObjectResult(objectName)?.ObjectTypes?.FirstOrDefault(ot => string.Equals(ot.Id, objectTypeId))?.TypeFields.FirstOrDefault(tf => string.Equals(tf.Name, fieldName));
                if (otf != null)
                {
                    // Narrows to the type's entries only when the type lists some and at least one
                    // of them is also an active value; otherwise the full active list stays. For
                    // example active a, b, c with type list b, c, x gives b, c.
                    if ((otf.PicklistEntries?.Length ?? 0) > 0)
                    {
                        IEnumerable<PicklistEntry> recordTypeSpecificEntries = entries.Where(entry => otf.PicklistEntries.Contains(entry.Name));
                        if (recordTypeSpecificEntries.Any())
                        {
                            defaultFormula = GetDefaultValueFormula(objectName, otf.Name, objectTypeId) ?? string.Empty;
                            entries = recordTypeSpecificEntries.ToList();
                        }
                    }
                }
            }

            // Entries whose name is among the parsed defaults are flagged; for example formula
            // {"c"} on entries b, c marks c. Because the entries are copies, the flag never
            // reaches the describe field itself.
            IEnumerable<string> defaults = ParsePickListDefaultFormula(defaultFormula);
            if (defaults.Any())
            {
                foreach (PicklistEntry entry in entries)
                {
                    if (defaults.Contains(entry.Name))
                    {
                        entry.DefaultValue = true;
                    }
                }
            }

            return entries;
        }

        /// <summary>
        /// The default is formatted as {"Default1","Default2"}. For a single default we
        /// may or may not have the quotes.
        /// </summary>
        private IEnumerable<string> ParsePickListDefaultFormula(string picklistFormula)
        {
            if (picklistFormula.IsNothing())
            {
                return System.Array.Empty<string>();
            }

            // A formula such as Picklist.field__v.value__v yields only its last dot-separated
            // part, value__v.
            if (picklistFormula.StartsWith("Picklist."))
            {
                List<string> list = picklistFormula.Split('.').ToList();
                if (!list.Any())
                {
                    return new List<string>();
                }
                return new List<string> { list[^1] };
            }

            // Braces and spaces are trimmed at the ends, and each part is trimmed and unquoted.
            // So "{a,b}" and {"a", "b"} both give "a" and "b".
            return picklistFormula.Trim(new char[] { '{', '}', ' ' }).Split(',').Select(part => part.Trim().Trim('"')).ToList();
        }

        /// <summary>
        /// Computed once from the my-setup products and cached under its lock; Clear resets it
        /// under the same lock, so a caller sees either the old value or a fresh computation.
        /// </summary>
        public bool IsDetailTopicEnabled()
        {
            lock (_isDetailTopicLock)
            {
                bool result = _detailTopicEnabled ?? false;
                if (_detailTopicEnabled == null)
                {
                    result = RepoProducts.GetMySetups().Any(item => item.Product.product_type__v == "detail_topic__v");
                    _detailTopicEnabled = result;
                }

                return _detailTopicEnabled!.Value;
            }
        }

        /// <summary>
        /// False, without scanning setups, when product_group__v has no describe result; otherwise
        /// true when any setup product is a detail group.
        /// </summary>
        public bool IsDetailGroupEnabled()
        {
            lock (_isDetailGroupLock)
            {
                if (_detailGroupEnabled == null)
                {
                    _detailGroupEnabled = false;
                    if (GetDescribeObjectResult("product_group__v") != null)
                    {
                        _detailGroupEnabled = RepoProducts.GetMySetups().Any(item => item.Product.product_type__v == "detail_group__v");
                    }
                }

                return _detailGroupEnabled!.Value;
            }
        }

        /// <summary>
        /// Originally we had a cached list of object fields when querying the metadata. However, this can vary
        /// so we're just returning the entire list of obeject fields.
        /// </summary>
        /// <param name="objectName"></param>
        /// <returns></returns>
        public ISet<string> GetQueryFields(string objectName)
        {
            // A new set is built on every call, so callers may modify it freely; a missing
            // describe gives an empty set.
            DescribeObjectResult? result = GetDescribeObjectResult(objectName);

            if (result != null)
            {
                return new HashSet<string>(result.Fields.Select(field => field.Name));
            }

            return new HashSet<string>();
        }

        /// <summary>
        /// A non-null tab set is cached; a null result is queried again on the next call.
        /// </summary>
        public DescribeTabSetResult? GetDescribeTabs()
        {
            return _tabSetResult ?? (_tabSetResult = _metadataDbService.GetDescribeTabSetResult(null));
        }

        /// <summary>
        /// Resets all metadata-derived state in this class and across the application, then
        /// notifies subscribers.
        /// </summary>
        public void Clear()
        {
            _describeLayoutResults.Clear();
            _describeObjectResults.Clear();
            _describeObjectBResults.Clear();
            _describeObjectNewResults.Clear();
            _objectFields.Clear();
            _layoutFields.Clear();
            _layoutControls.Clear();
            _objectTypeFieldLists.Clear();
            _objectTypeFields.Clear();
            _objectControls.Clear();
            _describeLayouts.Clear();
            _defaultObjectTypes.Clear();
            _sysUpdFields.Clear();
            _sysInsFields.Clear();
            _relatedListsOnLayout.Clear();
            _tabSetResult = null;
            _objectTypesByObjectName.Clear();
            _acctToDefaultCallType.Clear();
            _acctToAllowedCallTypes.Clear();
            _labelBrc = null;
            _userInfo = null;
            _userInfoDuringSync = null;
            _activeBusinessProfessionalObjectTypeId = null;
            _userCompanyName = null;

            // Related-list metadata and account view counts live in other providers, resolved
            // through the service locator here.
            ServiceLocator.Current.GetInstance<IRelatedListMetadataProvider>().Clear();
            ServiceLocator.Current.GetInstance<IAccountViewCountCache>().Clear();

            _objectNames = null;
            _vPicklistEntries.Clear();
            _isParentFieldMasterDetail = null;
            _searchLayouts.Clear();
            _callFieldToAccountFieldMappings = null;
            _callFieldToParentAddressFieldMappings = null;
            _callFieldToShipAddressFieldMappings = null;
            _callFieldToTSFFieldMappings = null;
            _currencyIsoCache.Clear();

            // Static caches in repositories, view models and helpers are reset here so nothing
            // built from the old metadata survives the clear.
            DataFetcher.ClearCache();
            SchedulerInfo.ClearForPreferences();

            RepoProducts.Clear();
            RepoSampleLimit.Clear();
            RepoCallReports.Clear();
            RepoSampleLots.Clear();
            RepoSampleCredentialSettings.Clear();
            RepoKeyMessages.Clear();
            RepoDocuments.Clear();
            RepoTerritory.Clear();
            RepoProductStrategys.Clear();
            RepoOrderProducts.Clear();
            RepoInvMonProducts.Clear();
            RepoSuggestions.Clear();
            RepoActionItems.Clear();
            RepoAccountPlans.Clear();
            CallChannelUtils.Clear();
            VMSuggestionBlock.Clear();
            SunrisebarUtils.Clear();
            TitlebarUtils.Clear();
            RepoMCCP.Clear();
            RepoAccounts.Clear();
            RepoDynamicAttribute.Clear();
            FeatureFlagManager.Instance.Clear();
            AccountViewDefn.Clear();
            VMMCCPTargets.Clear();
            OrderProductView.Clear();
            MOrder.Clear();
            MOrderLine.Clear();
            MInventoryMonitoring.Clear();
            MInventoryMonitoringLine.Clear();
            RepoAddress.Clear();
            RepoProductMaps.Clear();
            RepoOverview.Clear();
            VMOrder.ClearStatics();
            VMTerritoryInsightsXPage.ClearReportCache();
            TortenexSettings.Clear();
            TortenexSettingsHelper.Clear();
            DescribePageBuilder.ClearCache();
            SuggestionUtils.ClearCache();

            // The detail flags are reset under the same locks their getters use.
            lock (_isDetailTopicLock)
            {
                _detailTopicEnabled = null;
            }

            lock (_isDetailGroupLock)
            {
                _detailGroupEnabled = null;
            }

            _userCompanyName = null;

            OrderRule.InitOptions();
            MAccount.Clear();
            MNetworkAccount.ClearUp();
            MUser.ClearMUser();
            MAddress.Clear();
            RepoNetwork.Clear();
            RepoValidationRules.Clear();
            CallKeyMessage.Clear();
            VMBaseUtil.Clear();
            AlignRequestsHelper.ClearCache(); // Clear cache during logout
            VMAccountHierarchy.ClearCache();
            VMCallUtils.Clear();
            VmTortenexSunriseBottomBar.Clear();
            InternalBuildAutoSyncSettings.ClearInstance();
            EmailSource.Clear();
            // The stored home page selection is removed only when one is set.
            if (TortenexOptions.getVodOption(TortenexOptions.HOMEPAGESELECTEDITEM).IsSomething())
            {
                TortenexOptions.updateVodOption(TortenexOptions.HOMEPAGESELECTEDITEM, null);
            }

            // The full-text search service is resolved lazily into the static field and marked as
            // not initialized, so it is set up again later.
            if (_fts == null)
            {
                _fts = ServiceLocator.Current.GetInstance<IFullTextSearch>();
            }
            _fts.IsInitializationCompleted = false;

            VMAccounts.ClearCache();
            MessageManager.clearCache();
            // Published last, after every cache is empty, so subscribers that reload metadata read
            // fresh data.
            _metadataCleared.OnNext(DateTime.Now);
        }

        /// <summary>
        /// Empties only the adb_new describe cache; current and B describes and all derived caches
        /// are kept.
        /// </summary>
        public void ClearNewCache()
        {
            _describeObjectNewResults.Clear();
        }

        /// <summary>
        /// Clear the cache for a single object. This can be used when a describe call is forced and supersedes the
        /// existing cached values with a new value.
        /// </summary>
        /// <param name="objectName">The object api name, e.g. "account__v"</param>
        public void ClearDescribeObjectCache(string objectName)
        {
            // Removes only the main describe entry. Derived caches such as _objectFields,
            // _objectTypesByObjectName or _describeLayouts keep what they built from the old
            // result until Clear.
            if (!string.IsNullOrEmpty(objectName))
            {
                _describeObjectResults.Remove(objectName);
            }
        }

        /// <summary>
        /// Rewrites related_order__v on the inventory monitoring describe as a lookup to order__v
        /// with a fixed relationship name; other objects are untouched.
        /// </summary>
        internal void PostProcessingForInventoryMonitor(string objectName, DescribeObjectResult result)
        {
            if (objectName == "inventory_monitoring__v")
            {
                // Order created by system from inventory monitoring, potentially on another device, causing relationship name to be different.
                // Capturing relationship name during IM describe is monumentally complex, dependent on the IM created when describe was empty
                // so we'll just consistently override that relationship name here.
                Field? field = result.Fields.FirstOrDefault(x => x.Name == "related_order__v");
                if (field != null)
                {
                    field.Type = FieldType.Lookup;
                    field.ReferenceTo = "order__v";
                    field.RelationshipOutboundName = $"DummyRelationshipNameDontCopy";
                }
            }
        }

        /// <summary>
        /// Rewrites group_name__v on em_event_team_member__v as a lookup to group__sys with
        /// relationship name group_name__vr.
        /// </summary>
        internal void PostProcessingForEventTeamMember(string objectName, DescribeObjectResult result)
        {
            if (objectName == "em_event_team_member__v")
            {
                // EM Event Team Member's group_name_vr field is has no outbound reference which breaks DescribeObject2
                // causing it to not be included in the query for the event team member. Fixing it here and building the
                // NoObj query more manually in EventTeamMember.SelectCustomSql().
                Field? field = result.Fields.FirstOrDefault(f => f.Name == "group_name__v");
                if (field != null)
                {
                    field.Type = FieldType.Lookup;
                    field.ReferenceTo = "group__sys";
                    field.RelationshipOutboundName = $"group_name__vr";
                }
            }
        }

        /// <summary>
        /// Forces a scale of 2 on every currency field of any object, whatever the describe stated.
        /// </summary>
        internal void PostProcessingForCurrencyFields(string objectName, DescribeObjectResult result)
        {
            result?.Fields?.Where(field => field.IsCurrency)?.ForEach(currencyField => currencyField.Scale = 2);
        }

        /// <summary>
        /// Get the label of the picklist value of a field based on the piclist value and the object & field names.
        /// </summary>
        /// <param name="piclistName">The value of the picklist.</param>
        /// <param name="objectName">The API name of the object containing the field.</param>
        /// <param name="fieldName">The API name of the field.</param>
        /// <returns>The label of the picklist value, or an empty string if the object, field or picklist value is not found.</returns>
        public string GetPicklistLabel(string piclistName, string objectName, string fieldName)
        {
            Field? field = GetObjectField(fieldName, objectName);
            // Reads PicklistValues, whereas GetPicklistEntries works from ActivePicklistValues;
            // the value name must match exactly.
            return field?.PicklistValues.FirstOrDefault(entry => entry.Name == piclistName)?.Label ?? string.Empty;
        }

        /// <summary>
        /// Cached label suffix for BRC products: a picklist label X gives " (X)", and no label
        /// gives " (BRC)". The leading space lets callers append it directly to a name.
        /// </summary>
        public string GetLabelBrc()
        {
            if (_labelBrc != null)
            {
                return _labelBrc;
            }

            string label = GetPicklistLabel("brc__v", "product__v", "product_type__v");

            _labelBrc = string.IsNullOrEmpty(label) ? " (BRC)" : " (" + label + ")";

            return _labelBrc;
        }

        /// <summary>
        /// Gets the userName from AuthService and queries the database for updated user info
        /// </summary>
        /// <returns></returns>
        public GetUserInfoResult? GetUserInfo()
        {
            // The user name is read on every call but only used on a miss; a non-null result stays
            // cached until Clear, and a null result is queried again.
            string? userName = _authProvider.UserName;

            return _userInfo ?? (_userInfo = _metadataDbService.GetUserInfo(userName, null));
        }

        /// <summary>
        /// Gets the userName from AuthService and queries the database for user info
        /// </summary>
        /// <returns></returns>
        public GetUserInfoResult? GetUserInfoDuringSync()
        {
            // Kept apart from _userInfo, so the sync-time lookup and the normal lookup can hold
            // different results.
            string? userName = _authProvider.UserName;

            return _userInfoDuringSync ?? (_userInfoDuringSync = _metadataDbService.GetUserInfoDuringSync(userName, null));
        }

        /// <summary>
        /// Returns a default content extension for a given content type. Added in support of the media brochure
        /// </summary>
        /// <param name="contentType">The content type of the content for which we want to find the extension</param>
        /// <returns></returns>
        public string GetContentExtension(string contentType)
        {
            // Both PNG types map to .png; any other type, null included, is logged and treated as
            // .jpg.
            switch (contentType)
            {
                case "application/x-shockwave-flash":
                    return ".swf";
                case "image/jpeg":
                    return ".jpg";
                case "image/gif":
                    return ".gif";
                case "image/png":
                case "image/x-png":
                    return ".png";
                default:
                    Logger.Warn("getContentExtension", "Unknown content type: " + contentType);
                    return ".jpg";
            }
        }

        /// <summary>
        /// Returns the id of the active business_professional__v account type, or an empty string
        /// when there is none, computing it once until Clear.
        /// </summary>
        public string? GetActiveBusinessProfessionalObjectTypeId()
        {
            if (_activeBusinessProfessionalObjectTypeId != null)
                return _activeBusinessProfessionalObjectTypeId;

            // Without primary_parent__v on account__v the object type is not looked up at all.
            if (GetObjectField("primary_parent__v", "account__v") == null)
                return _activeBusinessProfessionalObjectTypeId = string.Empty;

            ObjectType? foundType = GetObjectTypeByApiName("business_professional__v", "account__v");
            if (foundType?.Active == true)
                return _activeBusinessProfessionalObjectTypeId = foundType.Id;

            return _activeBusinessProfessionalObjectTypeId = string.Empty;
        }

        public void Dispose()
        {
            // Standard dispose pattern; only the Subject holds anything to release.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After this, Clear would fail when it publishes, because an Rx Subject throws
                // ObjectDisposedException on OnNext once disposed, so Clear belongs before
                // Dispose.
                _metadataCleared.Dispose();
            }
        }

        /// <summary>
        /// Looks up the user's company name based on the user's id.
        /// </summary>
        /// <returns></returns>
        public string GetUserCompanyName()
        {
            // Looks up the current user's record by user id; with no user info the query uses an
            // empty id. An empty string is cached when nothing is found, so the lookup runs once
            // until Clear.
            if (_userCompanyName == null)
            {
                List<MUser> list = RepoCallReports.LoadUserDetail(new HashSet<string>{GetUserInfo()?.userId ?? string.Empty});

                _userCompanyName = list.FirstOrDefault()?.company__sys ?? string.Empty;
            }
            return _userCompanyName;
        }

        public void AddToCache(string objectName, DescribeObjectResult result)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return;
            }
            // Overwrites the main describe entry directly; the inventory, event team and currency
            // post-processing is not applied, and derived caches are not refreshed.
            _describeObjectResults[objectName] = result;
        }

        /// <summary>
        /// WARNING!!! DO NOT use this method for new code; escaping values by hand is prone to SQL Injection.
        /// Prefer parameterized queries for all new development.
        /// </summary>
        public string EscapeSingleQuotes(string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Doubles each single quote, so it's becomes it''s; null or empty gives an empty
            // string.
            return value.Replace("'", "''");
        }

        public bool SearchLayoutsEnabled()
        {
            // Always true, so GetSearchLayout always builds layouts from the describe.
            return true;
        }

        public bool IsFieldUpdateOrCreatable(string objectName, string fieldName)
        {
            // True when the field is creatable or editable; a missing field gives false.
            Field? field = GetObjectField(fieldName, objectName);
            return field != null && (field.Creatable || field.Editable);
        }

        /// <summary>
        /// Public method to retrieve the safe name for the passed object name. This is used where the object name
        /// collides with a SQLite specific thingy, e.g. group or case.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetSafeName(string tableName)
        {
            // Matches are exact and case-sensitive, so "group" passes through unchanged;
            // GetObjectNameFromSafeName reverses the two mappings.
            if (tableName.Equals("Group"))
            {
                return "Group1";
            }

            if (tableName.Equals("Case"))
            {
                return "Case_vod";
            }

            return tableName;
        }

        /// <summary>
        /// Opposite of getSafeName() returns the object named based on the match the the safe name
        /// </summary>
        /// <param name="safeName"></param>
        /// <returns></returns>
        public string? GetObjectNameFromSafeName(string safeName)
        {
            // Null or empty input is returned as it came.
            if (!string.IsNullOrEmpty(safeName))
            {
                if (safeName.Equals("Group1"))
                {
                    return "Group";
                }

                if (safeName.Equals("Case_vod"))
                {
                    return "Case";
                }
            }

            return safeName;
        }

        public Field? GetFieldDefn(VObjectName vObjectName, VFieldName vFieldName, bool caseSensitive = true)
        {
            // Converts the enum pair to api names, the field name being resolved relative to the
            // object.
            return GetFieldDefn(vObjectName.ToVaultObjectString(), vFieldName.ToVaultFieldString(vObjectName), caseSensitive);
        }

        public Field? GetFieldDefn(string objectName, string fieldName, bool caseSensitive = true)
        {
            if (_commonFolderPath.UserIdentifier.IsNothing())
            {
                return null;
            }

            return GetObjectField(fieldName, objectName, caseSensitive);
        }

        /// <summary>
        /// Returns the object field only when the object type also lists it; both lookups honour
        /// caseSensitive.
        /// </summary>
        public Field? GetFieldDefnForObjectTypeId(string objectName, string fieldName, string objectTypeId, bool caseSensitive = true)
        {
            if (_commonFolderPath.UserIdentifier.IsNothing())
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(objectName)
                && !string.IsNullOrWhiteSpace(fieldName)
                && !string.IsNullOrWhiteSpace(objectTypeId))
            {
                IEnumerable<ObjectTypeField>? typeFields = GetObjectTypeFields(objectName, objectTypeId);

                if (typeFields != null)
                {
                    ObjectTypeField? typeField = typeFields.FirstOrDefault(x => x.Name.Equals(fieldName, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));

                    if (typeField != null)
                    {
                        // Looks up by the type field's stored name, so a case-insensitive match
                        // resolves to the exact spelling used by the type definition.
                        Field? field = GetFieldDefn(objectName, typeField.Name, caseSensitive);

                        if (field != null)
                        {
                            return field;
                        }
                    }
                }
            }

            return null;
        }

        public bool HasFieldsFLS(string objectName, IEnumerable<string> fields)
        {
            // An empty list gives true, since All holds on no items.
            return fields.All(field => IsFieldUpdateOrCreatable(objectName, field));
        }

        public bool HasCrudPermissions(string objectName)
        {
            // Needs a describe result with all three flags true; a missing describe gives false.
            return GetDescribeObjectResult(objectName) is { Creatable: true, Editable: true, Deletable: true };
        }

        public bool HasReadPermission(string objectName)
        {
            // Read permission is just the presence of a describe result for the current user.
            return GetDescribeObjectResult(objectName) != null;
        }

        public bool HasAllFieldsEditable(string objectName)
        {
            DescribeObjectResult? describeObject = GetDescribeObjectResult(objectName);
            if (describeObject?.Fields == null)
            {
                return false;
            }

            // Only creatable fields are checked; an object with no creatable fields gives true.
            return describeObject.Fields.Where(f => f.Creatable).All(field => field.Editable);
        }

        public IReadOnlyList<string> GetObjectNames()
        {
            // A null from the service is not cached; an empty array is returned in its place.
            return _objectNames ?? (_objectNames = _metadataDbService.GetObjectNames()) ?? Array.Empty<string>();
        }

        /// <summary>
        /// Verifies that we have the minimum required describe information in the local
        /// metadata database.
        /// </summary>
        /// <returns></returns>
        public bool IsValidConfig()
        {
            // Checks the B describes, not the current ones, and keeps going after a failure, so
            // each missing object is logged and recorded in the activity log within one run.
            bool validConfig = true;
            foreach (string objectName in new string[] { "object_type__v",
                                          "message__v",
                                          "account__v",
                                          "call2__v",
                                          "address__v",
                                          "product__v",
                                          "my_setup_products__v",
                                          "preferences__v"})
            {
                if (GetDescribeObjectBResult(objectName) == null)
                {
                    validConfig = false;
                    Logger.Critical("Config or Sync error", objectName + " object does not exist.");
                    ActivityLog.updateActionLog("Sync", "",
                        "Error. " + objectName + " object does not exist.  Refresh failed.",
                        ActivityLog.logid.AL_AppErrorAndLogout);
                }
            }
            if (GetDescribeObjectBResult("territory__v") == null)
            {
                validConfig = false;
                Logger.Critical("Config or Sync error", "territory__v object does not exist.");
                ActivityLog.updateActionLog("Sync", "", "Error. territory__v object does not exist.  Refresh failed.", ActivityLog.logid.AL_AppErrorAndLogout);
            }
            if (GetDescribeObjectBResult("user_territory__v") == null)
            {
                validConfig = false;
                Logger.Critical("Config or Sync error", "user_territory__v object does not exist.");
                ActivityLog.updateActionLog("Sync", "", "Error. user_territory__v object does not exist.  Refresh failed.", ActivityLog.logid.AL_AppErrorAndLogout);
            }
            if (GetDescribeObjectBResult("account_territory__v") == null)
            {
                validConfig = false;
                Logger.Critical("Config or Sync error", "account_territory__v object does not exist.");
                ActivityLog.updateActionLog("Sync", "", "Error. account_territory__v object does not exist.  Refresh failed.", ActivityLog.logid.AL_AppErrorAndLogout);
            }

            // Also fails when no server timestamp was received, with its own activity log id.
            if (!ParseUtils.ReceivedTimestamp) {
                validConfig = false;
                Logger.Critical("Config or Sync error", "Error. No timestamp received from server.  Refresh failed.");
                ActivityLog.updateActionLog("Sync", "", "Error. No timestamp received from server.  Refresh failed.", ActivityLog.logid.AL_AppErrorNoTimestamp);
            }

            return validConfig;
        }

        public string FilterControlChar(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Copies kept characters into a buffer and builds the string from the count kept;
            // carriage return and line feed survive while tab and other controls are dropped, so
            // "a\tb\r\n" gives "ab\r\n".
            int j = 0;
            char[] chars = new char[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                // remove all control chars except line break
                if (!char.IsControl(value[i]) || value[i] == '\n' || value[i] == '\r')
                    chars[j++] = value[i];
            }
            return new string(chars, 0, j);
        }

        public IReadOnlyDictionary<string, string> GetCallFieldsPullinFromAccount()
        {
            // Any of the four pull-in getters builds all four maps at once on first use; they then
            // stay until Clear.
            if (_callFieldToAccountFieldMappings == null)
            {
                InitializePullinFieldsMappings();
            }
            return _callFieldToAccountFieldMappings!;
        }

        public IReadOnlyDictionary<string, string> GetCallFieldsPullinFromParentAddress()
        {
            if (_callFieldToParentAddressFieldMappings == null)
            {
                InitializePullinFieldsMappings();
            }
            return _callFieldToParentAddressFieldMappings!;
        }

        public IReadOnlyDictionary<string, string> GetCallFieldsPullinFromShipToAddress()
        {
            if (_callFieldToShipAddressFieldMappings == null)
            {
                InitializePullinFieldsMappings();
            }
            return _callFieldToShipAddressFieldMappings!;
        }

        public IReadOnlyDictionary<string, string> GetCallFieldsPullinFromTSF()
        {
            if (_callFieldToTSFFieldMappings == null)
            {
                InitializePullinFieldsMappings();
            }
            return _callFieldToTSFFieldMappings!;
        }

        /// <summary>
        /// True when the parent's describe lists a cascade-delete child relationship whose field
        /// and child object exactly equal field and table.
        /// </summary>
        public bool IsMasterChild(string parentTable, string table, string field)
        {
            if (string.IsNullOrEmpty(parentTable) || string.IsNullOrEmpty(table) || string.IsNullOrEmpty(field))
            {
                return false;
            }

            DescribeObjectResult? describeResult = GetDescribeObjectResult(parentTable);

            if (describeResult == null)
            {
                return false;
            }

            return describeResult.ChildRelationships.Any(x => x.HasCascadeDelete && x.Field.Equals(field) && x.ChildObject.Equals(table));
        }

        /// <summary>
        /// Retrieves an object type using the provided name. If the value isn't found the fallbackValue is checked.
        /// fallbackValue defaults to ObjectType from ObjectName.None
        /// </summary>
        /// <param name="apiName">The api name of the object type to check for.</param>
        /// <param name="objectName">The name of the overall object, e.g. call2__v</param>
        /// <param name="objectTypeFilter">The filtered list of object types to search through</param>
        /// <returns>The object type</returns>
        public ObjectType GetObjectTypeByApiWithFallback(string apiName,
                                                                           string objectName,
                                                                           ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All,
                                                                           ObjectType? fallbackValue = null,
                                                                           bool checkObjectDefaultFirst = false)
        {
            // Never returns null: FallbackObjectType supplies the object's default type when
            // asked, then fallbackValue, then a placeholder labelled with the none string.
            ObjectType? objectType = GetObjectTypeByApiName(apiName, objectName, objectTypeFilter);
            return FallbackObjectType(objectName, objectType, fallbackValue, checkObjectDefaultFirst);
        }

        /// <summary>
        /// Retrieves an object type using the passed objectTypeId. Returns null if the object type id match
        /// is not found
        /// </summary>
        /// <param name="objectTypeId">The id of the object to retrieve, e.g. 012000000000236AAA</param>
        /// <param name="objectName">The name of the overall object, e.g. call2__v</param>
        /// <param name="objectTypeFilter">The filtered list of object types to search through</param>
        /// <returns>The object type, or null.</returns>
        public ObjectType? GetObjectTypeById(string objectTypeId,
                                                                           string objectName,
                                                                           ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All)
        {
            // Exact id match within the filtered, cached list.
            return GetObjectTypes(objectName, objectTypeFilter)
                .FirstOrDefault(objectType => objectType.Id == objectTypeId);
        }

        /// <summary>
        /// Retrieves an object type using the passed apiName. Returns null if the object type id match
        /// is not found
        /// </summary>
        /// <param name="apiName">the apiname of the local object type</param>
        /// <param name="objectName">The name of the overall object, e.g. call2__v</param>
        /// <param name="objectTypeFilter">The filtered list of object types to search through</param>
        /// <returns>The object type, or null.</returns>
        public ObjectType? GetObjectTypeByApiName(string apiName,
                                                                           string objectName,
                                                                           ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All)
        {
            return GetObjectTypes(objectName, objectTypeFilter)
                .FirstOrDefault(objectType => objectType.ApiName == apiName);
        }

        /// <summary>
        /// Retrieves an object type for a given standard object and object type name
        /// </summary>
        /// <param name="vObjectName">Standard Object name</param>
        /// <param name="vObjectTypeName">Standard Object Type Name</param>
        /// <param name="objectTypeFilter">Filter object types</param>
        /// <returns></returns>
        public ObjectType? GetObjectTypeByApiName(VObjectName vObjectName,
                                                                           VObjectTypeName vObjectTypeName,
                                                                           ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All)
        {
            return GetObjectTypeByApiName(
                vObjectTypeName.ToVaultObjectTypeString(vObjectName),
                vObjectName.ToVaultObjectString(),
                objectTypeFilter);
        }

        /// <summary>
        /// Retrieves an object type for a given untranslated name, or null if it isn't found
        /// </summary>
        /// <param name="objectTypeName">The label of the object type, note this label is NOT translated into the local language</param>
        /// <param name="objectName">The name of the overall object, e.g. call2__v</param>
        /// <param name="objectTypeFilter">The filtered list of object types to search through</param>
        /// <returns></returns>
        public ObjectType? GetObjectTypeByUntranslatedLabel(string objectTypeName,
                                                                           string objectName,
                                                                           ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All)
        {
            // Matches the untranslated Name, not the Label.
            return GetObjectTypes(objectName, objectTypeFilter)
                .FirstOrDefault(objectType => objectType.Name == objectTypeName);
        }

        /// <summary>
        /// Retrieves the ID of the object type by its api name
        /// </summary>
        /// <param name="apiName">The name of the object type</param>
        /// <param name="objectName">The name of the object for which we want to retrieve the describe result</param>
        /// <param name="objectTypeFilter">The filtered list of object types to search through</param>
        /// <returns>The identifier of the object type</returns>
        public string? GetObjectTypeIdByApi(string apiName,
                                                                           string objectName,
                                                                           ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All)
        {
            return GetObjectTypeByApiName(apiName, objectName, objectTypeFilter)?.Id;
        }

        /// <summary>
        /// Retrieves the label of the object type by its id
        /// </summary>
        /// <param name="objectTypeId">The id of the object type</param>
        /// <param name="objectName">The name of the object for which we want to retrieve the describe result</param>
        /// <param name="objectTypeFilter">The filtered list of object types to search through</param>
        /// <returns>The label of the object type</returns>
        public string? GetObjectTypeLabelById(string objectTypeId,
                                                                           string objectName,
                                                                           ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All)
        {
            return GetObjectTypeById(objectTypeId, objectName, objectTypeFilter)?.Label;
        }

        /// <summary>
        /// Retrieves the api name of the object type by its id
        /// </summary>
        /// <param name="objectTypeId">The id of the object type</param>
        /// <param name="objectName">The name of the object for which we want to retrieve the describe result</param>
        /// <param name="objectTypeFilter">The filtered list of object types to search through</param>
        /// <returns>The api name of the object type</returns>
        public string? GetObjectTypeApiNameById(string objectTypeId,
                                                                           string objectName,
                                                                           ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All)
        {
            return GetObjectTypeById(objectTypeId, objectName, objectTypeFilter)?.ApiName;
        }

        /// <summary>
        /// Empty object name gives an empty sequence without caching; a missing describe caches
        /// empty arrays for the requested filter.
        /// </summary>
        public IEnumerable<ObjectType> GetObjectTypes(string objectName,
                                                                           ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All)
        {
            if (objectName.IsNothing())
            {
                return Enumerable.Empty<ObjectType>();
            }

            if (_objectTypesByObjectName.TryGetValue((objectName, objectTypeFilter), out ObjectType[]? result))
            {
                return result;
            }

            // Active and Available lists are filtered from the All list, which the recursive call
            // caches too, so a first Available request stores both (name, All) and (name,
            // Available).
            result = objectTypeFilter switch
            {
                ObjectTypeFilter.Active => GetObjectTypes(objectName).Where(objectType => objectType.Active).ToArray(),
                ObjectTypeFilter.Available => GetObjectTypes(objectName).Where(objectType => objectType.Available).ToArray(),
                _ => GetDescribeObjectResult(objectName)?.ObjectTypes?.ToArray() ?? System.Array.Empty<ObjectType>(),
            };

            _objectTypesByObjectName[(objectName, objectTypeFilter)] = result;

            return result;
        }

        public IEnumerable<ObjectType> GetObjectTypesByProfile(string objectName,
                                                                           bool isPerson = false,
                                                                           ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All)
        {
            // Filters by PersonType on top of the cached list; this result is not cached.
            return GetObjectTypes(objectName, objectTypeFilter)
                .Where(objectType => objectType.PersonType == isPerson);
        }

        /// <summary>
        /// Gets the default object type for the object. By default the returned object type must be available;
        /// if the default is not available the first available object type is returned instead. Passing false
        /// switches this off.
        /// </summary>
        /// <param name="objectName">The object for which we are retrieving the default object type.</param>
        /// <param name="requireAvailability">Whether the returned object type needs to be available on the device.</param>
        /// <returns></returns>
        public ObjectType? GetDefaultObjectType(string objectName, bool requireAvailability = true)
        {
            // Picks the default object type, optionally replacing an unavailable default with the
            // first available type, and caches each variant.
            if (string.IsNullOrEmpty(objectName))
            {
                return null;
            }

            if (_defaultObjectTypes.TryGetValue((objectName, requireAvailability), out ObjectType? objectType))
            {
                return objectType;
            }

            ObjectType?[] objectTypes = GetObjectTypes(objectName).ToArray();
            // Default flag first, else the first type; this raw choice is always stored under the
            // false key, even when availability is required.
            objectType = objectTypes.FirstOrDefault(t => t.Default) ?? objectTypes.FirstOrDefault();
            _defaultObjectTypes[(objectName, false)] = objectType;

            if (requireAvailability)
            {
                if (objectType?.Available == false)
                {
                    // Replaced by the first available type, or kept when none is available. For
                    // example A (default, unavailable) and B (available): the false key holds A
                    // and the true key holds B.
                    objectType = objectTypes.FirstOrDefault(objectType => objectType.Available, objectType);
                }
                _defaultObjectTypes[(objectName, requireAvailability)] = objectType;
            }

            return objectType;
        }

        /// <summary>
        /// Retrieves the default object type id based on the default object type. Similar caveats from the calling
        /// method.
        /// </summary>
        /// <param name="objectName"></param>
        /// <returns></returns>
        public string? GetDefaultObjectTypeId(string objectName, bool requireAvailability = true)
        {
            // Null when the object has no object types at all.
            return GetDefaultObjectType(objectName, requireAvailability)?.Id;
        }

        /// <summary>
        /// Given an Account RecordTypeId, returns the default call record type id or null
        /// </summary>
        /// <param name="accountTypeId"></param>
        /// <returns></returns>
        public string? GetDefaultCallObjectTypeId(string accountTypeId)
        {
            // On a miss, InitRestrictedCallObjectTypes fills defaults for every account type at
            // once and stores null for this id if it was not among them.
            if (string.IsNullOrEmpty(accountTypeId))
            {
                return null;
            }

            if (_acctToDefaultCallType.TryGetValue(accountTypeId, out string? result))
            {
                return result;
            }

            InitRestrictedCallObjectTypes(accountTypeId);

            return _acctToDefaultCallType.GetValueOrDefault(accountTypeId);
        }

        /// <summary>
        /// Account object type must have allowed_call_record_types__v setting enabled and
        /// the user must have one of the listed call record type to make calls.
        /// if allowed_call_record_types__v setting is not specified at all,
        /// then the calls will be open for all the call types.
        /// if allowed_call_record_types__v setting is specified with the object_api_name alone,
        /// then the calls will be open for all the call types pertaining to the acct type alone.
        /// ex: BusinessProfessional:BusinessProfessionalcall,BusinessProfessionalHCOCall,
        /// HealthcareOragnization:BusinessProfessionalcall,BusinessProfessionalHCOCall
        /// Here calls are allowed for BusinessProfessional (if the profile allows it) only with 2 objects.
        /// </summary>
        /// <param name="accountTypeId"></param>
        /// <returns></returns>
        public IEnumerable<ObjectType> GetAllowedCallObjectTypes(string accountTypeId)
        {
            // Without an account type, every call type available to the profile is returned and
            // nothing is cached.
            if (string.IsNullOrEmpty(accountTypeId))
            {
               return GetObjectTypes("call2__v", ObjectTypeFilter.Available);
            }

            if (_acctToAllowedCallTypes.TryGetValue(accountTypeId, out IReadOnlyList<ObjectType>? result))
            {
                return result ?? Enumerable.Empty<ObjectType>();
            }

            InitRestrictedCallObjectTypes(accountTypeId);

            return _acctToAllowedCallTypes.GetValueOrDefault(accountTypeId) ?? Enumerable.Empty<ObjectType>();
        }

        /// <summary>
        /// Allowed types must be processed before defaults, since the default logic reads
        /// _acctToAllowedCallTypes. A requested id that is not an account type gets an empty
        /// allowed list and a null default, so no call type is allowed for it.
        /// </summary>
        private void InitRestrictedCallObjectTypes(string accountTypeId)
        {
            string allowedSetting = TortenexSettings.GetText("allowed_call_record_types__v", "tortenex_settings__v");
            string defaultSetting = TortenexSettings.GetText("default_call_record_type__v", "tortenex_settings__v");
            string defCallTypeIdByProfile = GetDefaultObjectTypeId("call2__v", true) ?? string.Empty;

            List<ObjectType> typesByProfile = GetObjectTypes("call2__v", ObjectTypeFilter.Available).ToList();
            List<ObjectType> acctTypes = GetObjectTypes("account__v").ToList();

            ProcessAllowedCallRecordTypes(allowedSetting, acctTypes, typesByProfile);
            ProcessDefaultCallObjectTypes(defaultSetting, defCallTypeIdByProfile, acctTypes, typesByProfile);

            _acctToAllowedCallTypes.TryAdd(accountTypeId, new List<ObjectType>());
            _acctToDefaultCallType.TryAdd(accountTypeId, null);
        }

        /// <summary>
        /// Setting pairs are separated by ";;" and each pair is "accountTypeApi, callTypeApi",
        /// extra parts ignored. An explicit default is taken only when the call type is available
        /// to the profile and, if the account type has an allowed list, appears in it; a later pair
        /// for the same account type overwrites an earlier one.
        /// </summary>
        private void ProcessDefaultCallObjectTypes(string defaultSetting, string defCallTypeIdByProfile, IEnumerable<ObjectType> acctTypes, IReadOnlyList<ObjectType> typesByProfile)
        {
            // Assign the defaults from explicit specified default association based on business logic.
            if (defaultSetting != null)
            {
                foreach (string typePair in defaultSetting.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string acctObjectTypeName, callObjectTypeName;
                    string[] assoc = typePair.Trim().Split(',');
                    if (assoc.Length >= 2)
                    {
                        acctObjectTypeName = assoc[0].Trim();
                        callObjectTypeName = assoc[1].Trim();

                        var acctType = acctTypes.FirstOrDefault(x => x.ApiName == acctObjectTypeName);
                        if (acctType != null)
                        {
                            var callType = typesByProfile.FirstOrDefault(x => x.ApiName == callObjectTypeName);
                            if (callType != null)
                            {
                                if (!_acctToAllowedCallTypes.TryGetValue(acctType.Id, out IReadOnlyList<ObjectType>? allowed))
                                {
                                    _acctToDefaultCallType[acctType.Id] = callType.Id;
                                }
                                else if (allowed.Any(x => x.ApiName == callObjectTypeName))
                                {
                                    _acctToDefaultCallType[acctType.Id] = callType.Id;
                                }
                            }
                        }
                    }
                }
            }

            // Create the default object type to allow none to be the only allowed object types.
            foreach (var acctType in acctTypes)
            {
                // Account types still without a default get null when nothing is allowed, the
                // profile default when it is allowed, else the first allowed type. For example
                // allowed [C1, C2] with profile default C2 gives C2; with profile default C3 it
                // gives C1.
                if (!_acctToDefaultCallType.ContainsKey(acctType.Id) && _acctToAllowedCallTypes.TryGetValue(acctType.Id, out IReadOnlyList<ObjectType>? list))
                {
                    if (list.Count == 0)
                    {
                        _acctToDefaultCallType[acctType.Id] = null;
                    }

                    // This is deliberately just != acctTypes profile by purpose since there's a platform check across all ObjectTypes including ones otherwise filtered out here.
                    else if (list.Any(x => x.Id == defCallTypeIdByProfile))
                    {
                        _acctToDefaultCallType[acctType.Id] = defCallTypeIdByProfile;
                    }
                    else
                    {
                        _acctToDefaultCallType[acctType.Id] = list[0].Id;
                    }
                }
            }
        }

        /// <summary>
        /// Order: the found type, then the object's available default when checkObjectDefaultFirst
        /// is set, then fallback, then a new placeholder labelled MessageManager.StringNone.
        /// </summary>
        private ObjectType FallbackObjectType(string objectName, ObjectType? objectType, ObjectType? fallback, bool checkObjectDefaultFirst)
        {
            ObjectType? returnValue = objectType;
            if (checkObjectDefaultFirst && objectType == null)
            {
                returnValue = GetDefaultObjectType(objectName);
            }

            return returnValue ?? fallback ?? new ObjectType()
            {
                Label = MessageManager.StringNone
            };
        }

        /// <summary>
        /// The cache key includes the type id only when one is given, for example
        /// "account__v.status__v" versus "account__v.status__v.X".
        /// </summary>
        internal IReadOnlyList<VPicklistEntry> GetVPicklistEntries(string objectName, string fieldName, string? objectTypeId = null)
        {
            if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(fieldName))
            {
                return System.Array.Empty<VPicklistEntry>();
            }

            string key = objectTypeId.IsSomething() ? $"{objectName}.{fieldName}.{objectTypeId}" : objectName + "." + fieldName;

            if (_vPicklistEntries.TryGetValue(key, out IReadOnlyList<VPicklistEntry>? result))
            {
                return result;
            }

            List<VPicklistEntry> vPicklistEntries = GetPicklistEntries(objectName, fieldName, objectTypeId)
                .Select(i => new VPicklistEntry() { SPickListEntry = i, DefaultValue = i.DefaultValue })
                .ToList();

            // For CurrencyIsoCode the formula default is replaced: only the local currency is
            // marked, read once when the list is first built.
            if (fieldName.Equals("CurrencyIsoCode"))
            {
                string localCurrencyIsoCode = LocalizationUtils.GetLocalCurrencyIsoCode();
                foreach (VPicklistEntry vPicklistEntry in vPicklistEntries)
                {
                    vPicklistEntry.DefaultValue = vPicklistEntry.SPickListEntry.Name.Equals(localCurrencyIsoCode);
                }
            }

            // call_channel__v on call2__v never gets a preselected default, whatever the formula
            // says.
            if (objectName.Equals("call2__v") && fieldName.Equals("call_channel__v"))
            {
                foreach (VPicklistEntry vPicklistEntry in vPicklistEntries)
                {
                    vPicklistEntry.DefaultValue = false;
                }
            }

            // Cached until Clear, so the default overrides above run once per key.
            _vPicklistEntries[key] = vPicklistEntries;

            return vPicklistEntries;
        }
        /// <summary>
        /// Builds a new list on each call from the cached picklist wrappers.
        /// </summary>
        public IReadOnlyList<TortenexPicklistEntry> GetTortenexPicklistEntries(Field field, string objectName, string? objectTypeId = null, string controlValue = "", bool ignoreControllingField = false)
        {
            if (field == null)
            {
                return System.Array.Empty<TortenexPicklistEntry>();
            }

            string fieldName = field.Name;
            IReadOnlyList<VPicklistEntry> vPicklistEntries = GetVPicklistEntries(objectName, fieldName, objectTypeId);

            // Dependent picklists keep only entries allowed for controlValue, compared
            // case-insensitively; when controlValue has no entry in AllowedValues the result is
            // empty. ignoreControllingField skips this filter.
            if (field.DependentPicklist && !ignoreControllingField)
            {
                List<TortenexPicklistEntry> tortenexPicklistEntries = new List<TortenexPicklistEntry>();
                foreach (VPicklistEntry vic in vPicklistEntries)
                {
                    // If HashSet does not contain any AllowedValues, then value is invalid.
                    // i.e all of the picklist values are invalid for this record type.
                    if (field.PicklistDependencies.AllowedValues.TryGetValue(controlValue, out List<string>? hashSet) && hashSet.Contains(vic.SPickListEntry.Name, StringComparer.OrdinalIgnoreCase))
                    {
                        tortenexPicklistEntries.Add(new TortenexPicklistEntry(vic.SPickListEntry.Label, vic.SPickListEntry.Name, vic.DefaultValue));
                    }
                }
                return tortenexPicklistEntries;
            }
            if (fieldName.Equals("CurrencyIsoCode"))
            {
                // Currency labels use the CURRENCY_LABEL message, falling back to "{0} - {1}" with
                // code then label such as "EUR - Euro", and are sorted by that label.
                return vPicklistEntries
                    .Select(entry => new TortenexPicklistEntry(MessageManager.getMessageCatalogWithDefault("CURRENCY_LABEL",
                            MessageCatalogConstants.MSG_CAT_COMMON, "{0} - {1}",
                            entry.SPickListEntry.Name, entry.SPickListEntry.Label),
                        entry.SPickListEntry.Name, entry.DefaultValue))
                    .OrderBy(entry => entry.Label)
                    .ToList();
            }
            return vPicklistEntries
                .Select(entry => new TortenexPicklistEntry(entry.SPickListEntry.Label, entry.SPickListEntry.Name, entry.DefaultValue)).ToList();
        }

        /// <summary>
        /// Empty string for empty input, a missing field, or no entry flagged as default.
        /// </summary>
        public string GetTortenexPicklistDefaultValue(string fieldName, string objectName)
        {
            if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(fieldName))
                return string.Empty;

            Field? field = GetObjectField(fieldName, objectName);
            if (field == null)
                return string.Empty;

            return GetTortenexPicklistDefaultValue(field, objectName) ?? string.Empty;
        }

        /// <summary>
        /// Uses no object type id and an empty control value, so for a dependent picklist only
        /// entries allowed for the empty control key can be returned; the first default in list
        /// order wins.
        /// </summary>
        public string? GetTortenexPicklistDefaultValue(Field field, string objectName)
        {
            return GetTortenexPicklistEntries(field, objectName)
                .Where(entry => entry.DefaultValue)
                .Select(entry => entry.Value)
                .FirstOrDefault();
        }

        /// <summary>
        /// A missing describe is cached as null, and that null is returned on later calls.
        /// </summary>
        public DescribeSearchLayout? GetSearchLayout(string objectName)
        {
            if (_searchLayouts.TryGetValue(objectName, out DescribeSearchLayout? result))
            {
                return result;
            }

            if (!SearchLayoutsEnabled())
            {
                return null;
            }

            DescribeObjectResult? describeObjectResult = GetDescribeObjectResult(objectName);

            if (describeObjectResult == null)
            {
                _searchLayouts[objectName] = null;
            }
            else
            {
                DescribeSearchLayout searchResult = new() { SObjectName = objectName };

                // List columns other than rich text, ordered by Order, then minus any names
                // SearchLayoutUtils.InvalidListLookupFields lists for this object.
                List<string> fieldNames = describeObjectResult.Fields.Where(x => x.ListColumn && x.Type != FieldType.RichText)
                                    .OrderBy(x => x.Order)
                                    .Select(x => x.Name)
                                    .ToList();

                if (SearchLayoutUtils.InvalidListLookupFields.TryGetValue(objectName, out var excludeList))
                {
                    fieldNames.RemoveAll(x => excludeList.Contains(x));
                }

                searchResult.Fields.AddRange(fieldNames);
                _searchLayouts[objectName] = searchResult;
            }

            return _searchLayouts[objectName];
        }

        /// <summary>
        /// First action with the given name on the type's layout, or null.
        /// </summary>
        public DescribeLayoutAction? GetDescribeLayoutAction(string objectName, string objectType, string actionType)
        {
            DescribeLayout? describeLayoutResult = GetDescribeLayout(objectName, objectType);
            return describeLayoutResult?.Actions.FirstOrDefault(i => i.Name == actionType);
        }

        /// <summary>
        /// No default type substitution here: an empty type id gives false.
        /// </summary>
        public bool IsControlSectionOnPageLayout(string objectName, string objectTypeId, ControlSectionType controlSectionType)
        {
            if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(objectTypeId))
            {
                return false;
            }

            DescribeLayout? describeLayout = GetDescribeLayout(objectName, objectTypeId);
            return describeLayout != null
                && describeLayout.ControlSections.Any(x => x.ControlSectionType == controlSectionType);
        }

        /// <summary>
        /// Creatable is always required, Editable too when checkUpdateable is set; a creatable but
        /// read-only field passes only with checkUpdateable false.
        /// </summary>
        public bool CheckFLS(string objName, string fieldName, bool checkUpdateable = true)
        {
            Field? fieldDefn = GetFieldDefn(objName, fieldName, true);
            if (fieldDefn != null)
            {
                return (checkUpdateable ? fieldDefn.Editable : true) && fieldDefn.Creatable;
            }

            return false;
        }

        /// <summary>
        /// Null codes are cached as well, so a missing currency is not queried again until Clear.
        /// </summary>
        public string? GetCurrencyIsoCode(string currencyId, SQLiteConnectionWithLock? connection = null)
        {
            if (_currencyIsoCache.ContainsKey((currencyId, connection)))
                return _currencyIsoCache[(currencyId, connection)];

            var currencyIsoCode = _metadataDbService.GetCurrencyIsoCode(currencyId, connection);
            _currencyIsoCache[(currencyId, connection)] = currencyIsoCode;
            return currencyIsoCode;
        }

        /// <summary>
        /// Type-level IsRequired wins whenever the type defines the field, even when the
        /// object-level field says otherwise; without a type field, GetIsRequiredOnObject on the
        /// object field decides.
        /// </summary>
        public bool GetIsRequired(string objName, string fieldName, string? objectTypeId = null)
        {
            if (string.IsNullOrEmpty(objName) || string.IsNullOrEmpty(fieldName))
            {
                return false;
            }

            ObjectTypeField? objectTypeField = string.IsNullOrEmpty(objectTypeId) ? null : GetObjectTypeField(objName, objectTypeId, fieldName);
            if (objectTypeField != null)
            {
                // Using ObjectTypeField here instead of IsRequiredOnLayout as required values switch by type
                return objectTypeField.IsRequired;
            }

            return GetObjectFields(objName).Where(f => f.Name == fieldName).FirstOrDefault()?.GetIsRequiredOnObject() == true;
        }

        /// <summary>
        /// True when any detail item for the field is marked required; fields placed only in
        /// control sections are not seen.
        /// </summary>
        public bool IsFieldRequiredOnLayout(string objectName, string objectTypeId, string fieldName)
        {
            if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(fieldName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(objectTypeId))
            {
                // This is required as occasionally we end up requesting an object type id of null
                // with the call object and the following describe layout call fails when we target
                // .ToArray() loop below.
                objectTypeId = GetDefaultObjectTypeId(objectName) ?? "012000000000000AAA";
            }

            DescribeLayout? describeLayout = GetDescribeLayout(objectName, objectTypeId);

            if (describeLayout == null)
            {
                return false;
            }

            return describeLayout.DetailSections.SelectMany(s => s.Items).Any(item => item.Field == fieldName && item.Required);
        }

        /// <summary>
        /// Same lookup as IsFieldRequiredOnLayout, checking the ReadOnly flag instead.
        /// </summary>
        public bool IsFieldReadOnlyOnLayout(string objectName, string objectTypeId, string fieldName)
        {
            if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(fieldName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(objectTypeId))
            {
                // This is required as occasionally we end up requesting an object type id of null
                // with the call object and the following describe layout call fails when we target
                // .ToArray() loop below.
                objectTypeId = GetDefaultObjectTypeId(objectName) ?? "012000000000000AAA";
            }

            DescribeLayout? describeLayout = GetDescribeLayout(objectName, objectTypeId);

            if (describeLayout == null)
            {
                return false;
            }

            return describeLayout.DetailSections.SelectMany(s => s.Items).Any(item => item.Field == fieldName && item.ReadOnly);
        }

        /// <summary>
        /// A non-null type-level formula wins, even an empty one; otherwise the object field's
        /// formula is used.
        /// </summary>
        public string? GetDefaultValueFormula(string objName, string fieldName, string? objectTypeId = null)
        {
            if (string.IsNullOrEmpty(objName) || string.IsNullOrEmpty(fieldName))
            {
                return null;
            }

            string? defaultValue = null;

            ObjectTypeField? objectTypeField = string.IsNullOrEmpty(objectTypeId) ? null : GetObjectTypeField(objName, objectTypeId, fieldName);
            if (objectTypeField?.DefaultValueFormula != null)
            {
                defaultValue = objectTypeField.DefaultValueFormula;
            }
            else
            {
                defaultValue = GetObjectFields(objName).Where(f => f.Name == fieldName).FirstOrDefault()?.GetDefaultValueFormulaOnObject();
            }

            // Turns the two-character sequences backslash-n and backslash-t into real newline and
            // tab characters.
            if (!string.IsNullOrEmpty(defaultValue))
            {
                defaultValue = defaultValue.Replace("\\n", "\n");
                defaultValue = defaultValue.Replace("\\t", "\t");
            }

            return defaultValue;
        }
        // allowedSetting is in the format - acctBusType1, callBusType1, callBusType2;; acctHCOType1, callHCOType1, callHCOType2 
        // Using the acctType name and calls that are available to the user through the profile, update the allowedCallObjectTypeMap.
        // acctRecordType1 -> callTypes for user1, callTypesFromSetting
        private void ProcessAllowedCallRecordTypes(string allowedSetting, IEnumerable<ObjectType> acctTypes, IReadOnlyList<ObjectType> typesByProfile)
        {
            if (allowedSetting != null)
            {
                // Each ";;"-separated entry names an account type and then call types. Unknown
                // account types are skipped, and a later entry for the same account type replaces
                // an earlier one.
                foreach (string typeString in allowedSetting.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] nameArray = typeString.Trim().Split(',');
                    if (nameArray.Length == 0)
                        continue;

                    string trimmed = nameArray[0].Trim();
                    ObjectType? acctType = acctTypes.FirstOrDefault(x => x.ApiName == trimmed);
                    if (acctType == null)
                        continue;

                    // The list is stored before it is filled; with only the account name it stays
                    // empty, so that account type allows no call types.
                    List<ObjectType> callTypes = new List<ObjectType>();
                    _acctToAllowedCallTypes[acctType.Id] = callTypes;
                    if (nameArray.Length == 1)
                        continue;

                    // Iterates profile types on the outside, so allowed types keep profile order
                    // and names not available to the profile are dropped; "bp, callA, callX" with
                    // profile [callA, callB] gives [callA].
                    foreach (ObjectType objectType in typesByProfile)
                    {
                        for (int i = 1; i < nameArray.Length; i++)
                        {
                            trimmed = nameArray[i].Trim();
                            if (objectType.ApiName == trimmed)
                            {
                                callTypes.Add(objectType);
                                break;
                            }
                        }
                    }
                }
            }

            // Account types not named in the setting allow every call type available to the
            // profile; TryAdd keeps the entries set above.
            foreach (var acctType in acctTypes)
            {
                _acctToAllowedCallTypes.TryAdd(acctType.Id, typesByProfile);
            }
        }

        /// <summary>
        /// Only editable call2__v fields with one of the four prefixes are mapped; the adp and ads
        /// prefixes both target address__v but fill separate maps.
        /// </summary>
        private void InitializePullinFieldsMappings()
        {
            _callFieldToAccountFieldMappings = new Dictionary<string, string>();
            _callFieldToParentAddressFieldMappings = new Dictionary<string, string>();
            _callFieldToShipAddressFieldMappings = new Dictionary<string, string>();
            _callFieldToTSFFieldMappings = new Dictionary<string, string>();
            foreach (Field f in GetObjectFields("call2__v"))
            {
                if (f.Editable)
                {
                    string callField = f.Name;
                    if (callField.StartsWith("zvod_acc_"))
                    {
                        SetCallFieldToZvodFieldMappings("zvod_acc_", "account__v", _callFieldToAccountFieldMappings, callField);
                    }
                    else if (callField.StartsWith("zvod_adp_"))
                    {
                        SetCallFieldToZvodFieldMappings("zvod_adp_", "address__v", _callFieldToParentAddressFieldMappings, callField);
                    }
                    else if (callField.StartsWith("zvod_ads_"))
                    {
                        SetCallFieldToZvodFieldMappings("zvod_ads_", "address__v", _callFieldToShipAddressFieldMappings, callField);
                    }
                    else if (callField.StartsWith("zvod_tsf_"))
                    {
                        SetCallFieldToZvodFieldMappings("zvod_tsf_", "tsf__v", _callFieldToTSFFieldMappings, callField);
                    }
                }
            }
        }

        /**
         * Maps a call field carrying the given prefix to the matching field of the related object.
         * When no exact match exists, a field whose name matches once the suffix is removed is used.
         *
         * @param prefix               prefix of call fields to parse, typically "zvod_xxx_"
         * @param zvodObjectName       name of the object associated with prefix, e.g., "address__v"
         * @param mappings             where the found mappings are added
         * @param callField            call field name
         */
        private void SetCallFieldToZvodFieldMappings(string prefix, string zvodObjectName, Dictionary<string, string> mappings, string callField)
        {
            // Strips the prefix, so zvod_acc_name__v becomes name__v, and tries an exact match on
            // the target object first.
            string fieldName = callField.Substring(prefix.Length);
            HashSet<string> zvodObjectFieldNames = GetObjectFields(zvodObjectName).Select(x => x.Name).ToHashSet();

            if (zvodObjectFieldNames.Contains(fieldName))
            {
                mappings[callField] = fieldName;
            }
            else
            {
                // Otherwise compares both sides with suffixes removed by ApiNameSuffixHelper;
                // without any match the call field stays unmapped.
                string zvodObjectFieldNameWithNoSuffix = ApiNameSuffixHelper.RemoveFieldSuffix(fieldName);
                string? matchField = zvodObjectFieldNames.FirstOrDefault(fieldName => zvodObjectFieldNameWithNoSuffix == ApiNameSuffixHelper.RemoveFieldSuffix(fieldName));
                if (matchField != null)
                {
                    mappings[callField] = matchField;
                }
            }
        }

        /// <summary>
        /// Counts object fields named in fieldNames that pass the permission check and compares
        /// that to the number of names. A name the object lacks, or a name listed twice, makes the
        /// counts differ and gives false; an empty list gives true.
        /// </summary>
        public bool Verify(FieldPermission permission, string[] fieldNames, string objectName)
        {
            IEnumerable<Field>? fields = GetObjectFields(objectName);
            if (fields == null)
            {
                return false;
            }

            HashSet<string> nameSet = new(fieldNames);
            int fieldCount = fields.Where(f => nameSet.Contains(f.Name)).Where(field => Verify(permission, field)).Count();
            int fieldNameCount = fieldNames.Count();
            return fieldCount == fieldNameCount;
        }

        public bool Verify(FieldPermission permission, string[] fieldNames, string objectName, ObjectType objectType)
        {
            IEnumerable<Field>? fields = GetObjectFields(objectName);
            if (fields == null)
            {
                return false;
            }

            // Every type field must also be an object field, otherwise the indexer throws
            // KeyNotFoundException; duplicate names make ToDictionary throw.
            Dictionary<string, Field> fieldsByName = fields.ToDictionary(x => x.Name);
            Dictionary<string, Field> fieldsInTypeByName = objectType.TypeFields.ToDictionary(x => x.Name, x => fieldsByName[x.Name]);

            // Each name must belong to the object type and pass the permission check; an empty
            // list gives true.
            return fieldNames.All(x => fieldsInTypeByName.ContainsKey(x) && Verify(permission, fieldsInTypeByName[x]));
        }

        private bool Verify(FieldPermission permission, Field field)
        {
            // Only Edit needs Editable. Any other permission passes for a field that exists.
            return field.Editable || permission != FieldPermission.Edit;
        }
    }
}
