/*
 * Translates object, field, picklist-value and object-type names between Vault and Salesforce
 * naming in both directions. The constructor subscribes to the exception service; when it reports
 * true, the exceptions JSON is parsed into CcmExceptions, a reversed copy is built for SF-to-Vault
 * lookups, and the translator becomes initialized. Until then every public conversion throws
 * UninitializedException, so callers await EnsureInitialized first. Each conversion tries the
 * exception maps first, consults the metadata provider for picklists, and falls back to a
 * suffix-based default conversion.
 */
namespace MelneDor.Common.Applications.Services.Ccm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;
    using BitFaster.Caching.Lru;

    using MelneDor.Common.Applications.Interfaces;
    using MelneDor.Common.Wrappers;

    using CommonServiceLocator;

    using ReactiveUI;

    using Tortenex.CrmDesktop.Common;
    using Tortenex.CrmDesktop.Common.Features;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;

    using Newtonsoft.Json.Linq;

    public class CcmTranslator : ReactiveObject, IDisposable, ICcmTranslator
    {
        /// <summary>
        /// Suffixes swapped by the default conversions, e.g. account__v and Account_vod__c,
        /// in_person__v and In_Person_vod, and Account_vod__r to account__vr; names ending in __c
        /// keep that suffix, except when a picklist value goes to SF.
        /// </summary>
        private const string StandardVaultSuffix = "__v";
        private const string SysVaultSuffix = "__sys";
        private const string StandardSfSuffix = "_vod__c";
        private const string PicklistSfSuffix = "_vod";
        private const string ObjectTypeSfSuffix = "_vod";
        private const string CustomFieldSuffix = "__c";
        private const string RelationShipSfSuffix = "_vod__r";
        private const string RelationShipVaultSuffix = "__vr";

        /// <summary>
        /// Held so Dispose can end the subscription to the exception service's OnInitialized
        /// stream.
        /// </summary>
        private readonly IDisposable _exceptionsInitializedSubscription;

        /// <summary>
        /// Forward (Vault to SF) exception maps, null until the exception service reports true;
        /// this is why ThrowIfUninitialized guards every public method.
        /// </summary>
        private CcmExceptions _ccmExceptions;
        /// <summary>
        /// Built from _ccmExceptions at the same moment, so both maps always come from the same
        /// JSON.
        /// </summary>
        private ReversedCcmExceptions _reversedCcmExceptions;

        private readonly ILogWrapper _logger;
        private readonly IMetadataProvider _metadataProvider;

        private bool _isInitialized;

        public IObservable<bool> OnInitialized { get; }
        /// <summary>
        /// ReplaySubject keeps the true it received, so EnsureInitialized and any late subscriber
        /// still see it after initialization has already happened.
        /// </summary>
        private readonly ReplaySubject<bool> _initializedSubject = new ReplaySubject<bool>();

        public CcmTranslator(ICcmTranslatorExceptionService exceptionService)
        {
            OnInitialized = _initializedSubject.AsObservable();

            // Resolved through the service locator, so ILogWrapper and IMetadataProvider must be
            // registered before this constructor runs.
            _logger = ServiceLocator.Current.GetInstance<ILogWrapper>();
            _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

            _exceptionsInitializedSubscription = exceptionService.OnInitialized.Subscribe(isExceptionsInitialized =>
            {
                // A false notification is ignored and the translator stays uninitialized until a
                // true arrives; each later true reloads the JSON and rebuilds both maps.
                if (isExceptionsInitialized)
                {
                    // LoadExceptionsJson catches parse errors and returns a new CcmExceptions, so
                    // bad JSON still leads to initialization rather than an exception here.
                    _ccmExceptions = LoadExceptionsJson(exceptionService.ExceptionJson);
                    _reversedCcmExceptions = new ReversedCcmExceptions(_ccmExceptions);
                    // The flag is set before OnNext, so subscribers reacting to the signal can
                    // call conversions without hitting ThrowIfUninitialized.
                    _isInitialized = true;
                    _initializedSubject.OnNext(true);
                }
            });
        }

        /// <summary>
        /// Blank input yields null, and a non-empty exception entry wins. Otherwise the default
        /// conversion applies; e.g. account__v is stripped to account, title-cased to Account, and
        /// given _vod__c, producing Account_vod__c.
        /// </summary>
        public string ObjectToSalesforce(string vaultObjectName)
        {
            ThrowIfUninitialized();

            if (string.IsNullOrWhiteSpace(vaultObjectName))
            {
                return null;
            }

            if (_ccmExceptions.Objects.TryGetValue(vaultObjectName, out var salesforceObjectName) &&
                !string.IsNullOrEmpty(salesforceObjectName))
            {
                return salesforceObjectName;
            }

            return DefaultConversionToSalesforce(vaultObjectName, StandardSfSuffix);
        }

        /// <summary>
        /// Converts Vault field name to Salesforce
        /// </summary>
        /// <param name="vaultObjectName">Vault name of object where field is on</param>
        /// <param name="vaultFieldName">Vault name of field to convert</param>
        /// <param name="fieldAliases">If a field is remapped in Vault, this will house any aliases of the field after the remap occurs</param>
        /// <returns></returns>
        /// <exception cref="UninitializedException"></exception>
        public string FieldToSalesforce(string vaultObjectName, string vaultFieldName, out IList<string> fieldAliases)
        {
            ThrowIfUninitialized();

            // Every field that has been remapped to something else in Vault is an alias
            fieldAliases = new List<string>();

            string salesforceFieldName = null;
            // The out list was already created above, so even this early null return hands back an
            // empty, non-null alias list.
            if (string.IsNullOrEmpty(vaultObjectName) || string.IsNullOrEmpty(vaultFieldName))
            {
                return null;
            }

            // Find field in exceptions
            if (_ccmExceptions.Fields.TryGetValue(vaultObjectName, out var vaultFields) &&
                vaultFields.TryGetValue(vaultFieldName, out var mappedFieldName) &&
                salesforceFieldName == null)
            {
                salesforceFieldName = mappedFieldName;
            }

            // Look in remapped fields
            if (_ccmExceptions.Remapped.Field.TryGetValue(vaultObjectName, out var vaultObjectRemappedFields) &&
                vaultObjectRemappedFields.TryGetValue(vaultFieldName, out var aSalesforceFieldsInOrderOfPreference))
            {
                // The list is in preference order: its first entry becomes the result only if no
                // field exception matched, but every entry is recorded as an alias.
                foreach (var anAlias in aSalesforceFieldsInOrderOfPreference)
                {
                    if (salesforceFieldName == null)
                    {
                        salesforceFieldName = anAlias;
                    }

                    fieldAliases.Add(anAlias);
                }
            }

            // Remapped default fields apply to any object with this field name; they are checked
            // after per-object remaps and are always added to the aliases.
            if (_ccmExceptions.Remapped.DefaultField.TryGetValue(vaultFieldName, out var remappedFieldAlias))
            {
                if (salesforceFieldName == null)
                {
                    salesforceFieldName = remappedFieldAlias;
                }

                fieldAliases.Add(remappedFieldAlias);
            }

            // Plain default fields serve only as a fallback and never become aliases.
            if (salesforceFieldName == null && _ccmExceptions.DefaultFields.TryGetValue(vaultFieldName, out var defaultField))
            {
                salesforceFieldName = defaultField;
            }

            if (salesforceFieldName == null)
            {
                // Otherwise, do a default conversion
                salesforceFieldName = DefaultConversionToSalesforce(vaultFieldName, StandardSfSuffix);
            }

            return salesforceFieldName;
        }

        /// <summary>
        /// Converts Vault picklist value to SF
        /// </summary>
        /// <param name="vaultObjectName">Vault name of object where picklist field is on</param>
        /// <param name="vaultFieldName">Vault name of field that holds picklist value</param>
        /// <param name="vaultPicklistValueName">Vault name of picklist value to convert</param>
        /// <returns>Converted picklist value</returns>
        /// <exception cref="UninitializedException"></exception>
        public string PicklistValueToSalesforce(string vaultObjectName, string vaultFieldName, string vaultPicklistValueName)
        {
            ThrowIfUninitialized();

            if (string.IsNullOrEmpty(vaultObjectName) || string.IsNullOrEmpty(vaultFieldName) || string.IsNullOrEmpty(vaultPicklistValueName))
            {
                return null;
            }

            var globalPicklistName = GetGlobalPicklistName(vaultObjectName, vaultFieldName);
            if (globalPicklistName != null &&
                globalPicklistName.IsSomething(true) &&
                _ccmExceptions.PicklistValues.TryGetValue(globalPicklistName, out var vaultPicklistValueMap) &&
                vaultPicklistValueMap.TryGetValue(vaultPicklistValueName, out var salesForcePicklistValueName) &&
                !string.IsNullOrEmpty(salesForcePicklistValueName))
            {
                return salesForcePicklistValueName;
            }

            return PicklistValueDefaultConversionToSalesforce(vaultPicklistValueName, PicklistSfSuffix);
        }

        /// <summary>
        /// Converts Vault object type name to SF
        /// </summary>
        /// <param name="vaultObjectName">Vault name of object that object type is for</param>
        /// <param name="vaultObjectTypeName">Vault name of object type to convert</param>
        /// <returns></returns>
        /// <exception cref="UninitializedException"></exception>
        public string ObjectTypeToSalesforce(string vaultObjectName, string vaultObjectTypeName)
        {
            ThrowIfUninitialized();

            if (string.IsNullOrEmpty(vaultObjectName) || string.IsNullOrEmpty(vaultObjectTypeName))
            {
                return null;
            }

            if (_ccmExceptions.ObjectTypeApiNames.TryGetValue(vaultObjectName, out var typeDict) && typeDict.TryGetValue(vaultObjectTypeName, out var sfObjName) && !string.IsNullOrEmpty(sfObjName))
            {
                return sfObjName;
            }

            return DefaultConversionToSalesforce(vaultObjectTypeName, ObjectTypeSfSuffix);
        }

        /// <summary>
        /// Converts SF object name to vault
        /// </summary>
        /// <param name="sfObjectName">SF name of object to convert</param>
        /// <returns>Converted object name</returns>
        /// <exception cref="UninitializedException"></exception>
        public string ObjectToVault(string sfObjectName)
        {
            ThrowIfUninitialized();

            if (string.IsNullOrWhiteSpace(sfObjectName))
            {
                return null;
            }

            if (_reversedCcmExceptions.Objects.TryGetValue(sfObjectName, out var vaultObjectName) && !string.IsNullOrEmpty(vaultObjectName))
            {
                return vaultObjectName;
            }

            return DefaultObjectFieldToVault(sfObjectName);
        }

        /// <summary>
        /// Converts SF field name to vault
        /// </summary>
        /// <param name="sfObjectName">SF name of object tha field is on</param>
        /// <param name="sfFieldName">SF name of field tp convert</param>
        /// <returns>Converted field name</returns>
        /// <exception cref="UninitializedException"></exception>
        public string FieldToVault(string sfObjectName, string sfFieldName)
        {
            ThrowIfUninitialized();

            var vaultObjectName = ObjectToVault(sfObjectName);
            if (string.IsNullOrEmpty(vaultObjectName) || string.IsNullOrEmpty(sfFieldName))
            {
                return null;
            }

            // Find object exception in fields dictionary
            var vaultFieldName = GetValueFromDictionaries(_reversedCcmExceptions.Fields, vaultObjectName, sfFieldName);
            if (!string.IsNullOrEmpty(vaultFieldName))
            {
                return vaultFieldName;
            }

            // Find in defaults
            if (_reversedCcmExceptions.DefaultFields.TryGetValue(sfFieldName, out var field) && !string.IsNullOrEmpty(field))
            {
                return field;
            }

            // Look in remapped defaults
            if (
                _reversedCcmExceptions.RemappedDefaultFields.TryGetValue(
                    sfFieldName,
                    out var remappedDefaultField) &&
                !string.IsNullOrEmpty(remappedDefaultField))
            {
                return remappedDefaultField;
            }

            // Otherwise, do a default conversion
            return DefaultObjectFieldToVault(sfFieldName);
        }

        /// <summary>
        /// Converts SF picklist value to vault
        /// </summary>
        /// <param name="sfObjectName">SF name of object tha field is on</param>
        /// <param name="sfFieldName">SF name of field with picklist values</param>
        /// <param name="sfPicklistValue">SF name of picklist value to convert</param>
        /// <returns></returns>
        /// <exception cref="UninitializedException"></exception>
        public string PicklistValueToVault(string sfObjectName, string sfFieldName, string sfPicklistValue)
        {
            ThrowIfUninitialized();

            // Find global picklist name
            var vaultObjectName = ObjectToVault(sfObjectName);
            if (string.IsNullOrEmpty(vaultObjectName))
            {
                return null;
            }

            var vaultFieldName = FieldToVault(sfObjectName, sfFieldName);
            if (string.IsNullOrEmpty(vaultFieldName))
            {
                return null;
            }

            var globalPicklistName = GetGlobalPicklistName(vaultObjectName, vaultFieldName);

            // Find picklist value in exception list
            var vaultPicklistValue = GetValueFromDictionaries(_reversedCcmExceptions.PicklistValues, globalPicklistName ?? string.Empty, sfPicklistValue);
            // A missing global picklist name was passed as string.Empty because TryGetValue throws
            // on a null key; ReverseDictionaries drops blank keys, so that lookup always misses
            // and the default conversion runs.
            if (!string.IsNullOrEmpty(vaultPicklistValue))
            {
                return vaultPicklistValue;
            }

            // Otherwise, do a default conversion
            return DefaultPicklistValueToVault(sfPicklistValue, vaultObjectName, vaultFieldName);
        }

        /// <summary>
        /// Converts object type name to vault
        /// </summary>
        /// <param name="sfObjectName">SF name of object that object type is for</param>
        /// <param name="sfObjectType">SF name of object type to convert</param>
        /// <returns></returns>
        /// <exception cref="UninitializedException"></exception>
        public string ObjectTypeToVault(string sfObjectName, string sfObjectType)
        {
            ThrowIfUninitialized();

            if (string.IsNullOrWhiteSpace(sfObjectName) || string.IsNullOrWhiteSpace(sfObjectType))
            {
                return null;
            }

            var vaultObjectName = ObjectToVault(sfObjectName);
            if (string.IsNullOrEmpty(vaultObjectName))
            {
                return null;
            }

            // With no exception entry, the default lowercases Meeting_Brief_vod to
            // meeting_brief_vod, drops _vod, and adds __v, giving meeting_brief__v.
            var vaultObjectType = GetValueFromDictionaries(_reversedCcmExceptions.ObjectTypeApiNames, vaultObjectName, sfObjectType);
            if (!string.IsNullOrEmpty(vaultObjectType))
            {
                return vaultObjectType;
            }

            // Otherwise, do a default conversion
            return DefaultObjectTypeToVault(sfObjectType);
        }

        /// <summary>
        /// Ends the exception-service subscription and disposes the replay subject behind
        /// OnInitialized.
        /// </summary>
        public void Dispose()
        {
            _exceptionsInitializedSubscription?.Dispose();
            _initializedSubject?.Dispose();
        }

        /// <summary>
        /// Values already ending in a Vault suffix are only lowercased and skip the character
        /// cleanup. Otherwise _vod is swapped for __v; if it is absent, the field's active picklist
        /// values decide: the lowercased value is kept if active, else the first active suffixed
        /// variant is used, else the value stays unchanged. Without metadata, __v is appended
        /// unless the value ends in __c. Finally every non-letter, non-digit becomes _, e.g. High
        /// Risk with no metadata gives high_risk__v.
        /// </summary>
        private string DefaultPicklistValueToVault(string sfPicklistValue, string vaultObjectName, string vaultFieldName)
        {
            if (string.IsNullOrWhiteSpace(sfPicklistValue))
            {
                return null;
            }

            // Already in Vault format
            if (IsVaultName(sfPicklistValue))
            {
                return sfPicklistValue?.ToLower();
            }

            // Lowercase and replace SF picklist suffix
            var vaultPicklistValue = sfPicklistValue.ToLower();
            if (DropSuffix(vaultPicklistValue, PicklistSfSuffix, out var newString))
            {
                vaultPicklistValue = newString + StandardVaultSuffix;
            }
            else
            {
                var fieldDefn = _metadataProvider.GetFieldDefn(vaultObjectName, vaultFieldName, true);
                if (fieldDefn != null)
                {
                    var activePicklistValues =
                        fieldDefn.ActivePicklistValues.Select(x => x.Name).ToHashSet();

                    if (!activePicklistValues.Contains(vaultPicklistValue))
                    {
                        vaultPicklistValue = new[] {
                            ApiNameSuffixHelper.ConvertToStandardVaultSuffix(vaultPicklistValue), // __v
                            ApiNameSuffixHelper.ConvertToCustomVaultSuffix(vaultPicklistValue), // __c
                            ApiNameSuffixHelper.ConvertToSystemVaultSuffix(vaultPicklistValue) }
                            .FirstOrDefault(activePicklistValues.Contains) ?? vaultPicklistValue;
                    }
                }
                else if (!vaultPicklistValue.EndsWith(CustomFieldSuffix))
                {
                    vaultPicklistValue += StandardVaultSuffix;
                }
            }

            return ReplaceIllegalCharacterWithUnderscore(vaultPicklistValue);
        }

        /// <summary>
        /// Follows the same suffix rules as picklist values but without metadata or character
        /// cleanup: _vod becomes __v, __c stays, and anything else gains __v.
        /// </summary>
        private string DefaultObjectTypeToVault(string sfObjectType)
        {
            if (string.IsNullOrWhiteSpace(sfObjectType))
            {
                return null;
            }

            // Already in Vault format
            if (IsVaultName(sfObjectType))
            {
                return sfObjectType?.ToLower();
            }

            // Lowercase and replace SF object type suffix
            var vaultObjectType = sfObjectType.ToLower();
            if (DropSuffix(vaultObjectType, ObjectTypeSfSuffix, out var newString))
            {
                vaultObjectType = newString + StandardVaultSuffix;
            }
            else if (!vaultObjectType.EndsWith(CustomFieldSuffix))
            {
                vaultObjectType += StandardVaultSuffix;
            }

            return vaultObjectType;
        }

        /// <summary>
        /// The check runs before lowercasing and is case-sensitive, so only lowercase suffixes
        /// count. __c is not listed, so custom names take the conversion path and keep __c there.
        /// </summary>
        private static bool IsVaultName(string name)
        {
            if (name.EndsWith(StandardVaultSuffix) || name.EndsWith(SysVaultSuffix) || name.EndsWith(RelationShipVaultSuffix))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lowercases the name, then turns _vod__c into __v and _vod__r into __vr, keeps __c, and
        /// appends __v to anything else; e.g. My_Field__c gives my_field__c and Account gives
        /// account__v.
        /// </summary>
        private string DefaultObjectFieldToVault(string sfName)
        {
            if (string.IsNullOrWhiteSpace(sfName))
            {
                return null;
            }

            // Already in Vault format
            if (IsVaultName(sfName))
            {
                return sfName?.ToLower();
            }

            var vaultName = sfName.ToLower();
            if (vaultName.EndsWith(StandardSfSuffix))
            {
                vaultName = vaultName.Substring(0, vaultName.Length - StandardSfSuffix.Length);
                vaultName = vaultName + StandardVaultSuffix;
            }
            else if (vaultName.EndsWith(RelationShipSfSuffix))
            {
                vaultName = vaultName.Substring(0, vaultName.Length - RelationShipSfSuffix.Length);
                vaultName = vaultName + RelationShipVaultSuffix;
            }
            else if (!vaultName.EndsWith(CustomFieldSuffix))
            {
                vaultName = vaultName + StandardVaultSuffix;
            }
            return vaultName;
        }

        /// <summary>
        /// Names ending in __v lose that suffix and take salesforceSuffix. Other names are split on
        /// __: the first piece is title-cased, and the rest follow a single __ joined without
        /// separators, e.g. my_field__c gives My_Field__c and account gives Account.
        /// </summary>
        private string DefaultConversionToSalesforce(string vaultName, string salesforceSuffix)
        {
            if (string.IsNullOrWhiteSpace(vaultName))
            {
                return vaultName;
            }

            var salesforceName = vaultName;
            var suffix = string.Empty;
            if (salesforceName.EndsWith(StandardVaultSuffix))
            {
                //Remove last 3 chars - __v
                try
                {
                    salesforceName = salesforceName.Substring(0, salesforceName.Length - StandardVaultSuffix.Length);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    _logger.WriteException("Unexpected ArgumentOutOfRangeException while converting " + vaultName + " to SF.", ex);
                }

                // Add a ending
                suffix = salesforceSuffix;
            }
            else
            {
                var splitname = salesforceName.Split("__");

                salesforceName = splitname.First();
                if (splitname.Length > 1)
                {
                    suffix = "__" + string.Join("", splitname.Skip(1));
                }
            }

            salesforceName = ConvertSnakeCaseToCapSnakeCase(salesforceName);

            return salesforceName + suffix;
        }

        /// <summary>
        /// Works like DefaultConversionToSalesforce, except that a trailing __c is removed without
        /// a replacement, e.g. custom_value__c gives Custom_Value.
        /// </summary>
        private string PicklistValueDefaultConversionToSalesforce(string vaultName, string salesforceSuffix)
        {
            if (string.IsNullOrWhiteSpace(vaultName))
            {
                return vaultName;
            }

            var salesforceName = vaultName;
            var suffix = string.Empty;
            if (salesforceName.EndsWith(StandardVaultSuffix))
            {
                //Remove last 3 chars - __v
                try
                {
                    salesforceName = salesforceName.Substring(0, salesforceName.Length - StandardVaultSuffix.Length);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    _logger.WriteException("Unexpected ArgumentOutOfRangeException while converting " + vaultName + " to SF.", ex);
                }

                // Add a ending
                suffix = salesforceSuffix;
            }
            else if (salesforceName.EndsWith(CustomFieldSuffix))
            {
                //Remove last '__c'
                try
                {
                    salesforceName = salesforceName.Substring(0, salesforceName.Length - CustomFieldSuffix.Length);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    _logger.WriteException("Unexpected ArgumentOutOfRangeException while converting " + vaultName + " to SF.", ex);
                }
            }
            else
            {
                var splitname = salesforceName.Split("__");

                salesforceName = splitname.First();
                if (splitname.Length > 1)
                {
                    suffix = "__" + string.Join("", splitname.Skip(1));
                }
            }

            salesforceName = ConvertSnakeCaseToCapSnakeCase(salesforceName);

            return salesforceName + suffix;
        }

        /// <summary>
        /// Title-cases each _-separated piece with the invariant culture, e.g. call_date gives
        /// Call_Date. ToTitleCase also lowers the rest of a mixed-case piece, so cLm becomes Clm,
        /// while an all-caps piece such as CLM is left as is.
        /// </summary>
        private string ConvertSnakeCaseToCapSnakeCase(string snakeCaseInput)
        {
            var result = snakeCaseInput.Split('_')
                .Select(inputPart => System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(inputPart));

            return string.Join('_', result);
        }

        /// <summary>
        /// The metadata's global picklist name wins. Otherwise the exception Picklist map, keyed by
        /// object then field, is used, and null means no global picklist is known.
        /// </summary>
        private string GetGlobalPicklistName(string vaultObjectName, string vaultFieldName)
        {
            // Prefer metadata info for picklist name
            var picklistName = _metadataProvider.GetFieldDefn(vaultObjectName, vaultFieldName, true)?.GlobalPicklistName;
            if (picklistName.IsSomething(true))
            {
                return picklistName;
            }

            // Otherwise, search in exceptions list
            if (!_ccmExceptions.Picklist.TryGetValue(vaultObjectName, out var vaultFieldDictionary))
            {
                return null;
            }

            if (!vaultFieldDictionary.TryGetValue(vaultFieldName, out var vaultPicklistName))
            {
                return null;
            }

            return vaultPicklistName;
        }

        /// <summary>
        /// Returns null when either level misses or subKey is null; mainKey must be non-null, since
        /// TryGetValue throws on a null key.
        /// </summary>
        private static string GetValueFromDictionaries(IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> dictionaries, string mainKey, string subKey)
        {
            if (!dictionaries.TryGetValue(mainKey, out var inner))
            {
                return null;
            }
            if (subKey == null || !inner.TryGetValue(subKey, out var value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// newString is set to the input first, so it holds a valid value even on false; e.g.
        /// in_person_vod with _vod gives in_person and true, while a blank input or suffix gives
        /// false.
        /// </summary>
        private static bool DropSuffix(string stringInput, string suffix, out string newString)
        {
            newString = stringInput;

            if (string.IsNullOrEmpty(stringInput) || string.IsNullOrEmpty(suffix))
            {
                return false;
            }

            if (!stringInput.EndsWith(suffix))
            {
                return false;
            }

            newString = stringInput.Substring(0, stringInput.Length - suffix.Length);
            return true;
        }

        /// <summary>
        /// Only letters and digits survive: every other character, underscores included, becomes _,
        /// so in-person/remote turns into in_person_remote. char.IsLetterOrDigit accepts non-ASCII
        /// letters, so accented letters are kept.
        /// </summary>
        private static string ReplaceIllegalCharacterWithUnderscore(string stringInput)
        {
            if (string.IsNullOrWhiteSpace(stringInput))
            {
                return stringInput;
            }

            var result = new System.Text.StringBuilder(stringInput);

            for (var i = 0; i < result.Length; ++i)
            {
                if (!char.IsLetterOrDigit(result[i]))
                {
                    result[i] = '_';
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Called first in every public conversion; the SF-to-Vault methods also reach it again
        /// through ObjectToVault.
        /// </summary>
        private void ThrowIfUninitialized()
        {
            if (!_isInitialized)
            {
                throw new UninitializedException("CcmTranslatorExceptionService must be initialized before using CcmTranslator.");
            }
        }

        /// <summary>
        /// Reads the object at data, then api-translation, and a missing level becomes an empty
        /// JObject rather than a failure. Null results and any exception are logged with the whole
        /// JSON and answered with a new CcmExceptions, so parse failures do not propagate.
        /// </summary>
        private CcmExceptions LoadExceptionsJson(string json)
        {
            try
            {
                var result = JObject.Parse(json).Value<JObject>("data") ?? new JObject();
                result = JObject.FromObject(result).Value<JObject>("api-translation") ?? new JObject();
                var exceptions = JObject.FromObject(result).ToObject<CcmExceptions>();
                if (exceptions == null)
                {
                    _logger.Error("Failed to parse CCM exceptions json string (" + json + ")", false);
                    return new CcmExceptions();
                }

                return exceptions;
            }
            catch (Exception ex)
            {
                _logger.WriteException("Failed to load CCM exceptions json string (" + json + ")", ex);
                return new CcmExceptions();
            }
        }

        /// <summary>
        /// Completes as soon as the replayed or newly arriving initialized signal is seen; it waits
        /// indefinitely if the exception service never reports true.
        /// </summary>
        public async Task EnsureInitialized()
        {
            await OnInitialized.FirstAsync();
        }

        /// <summary>
        /// Always true for this translator.
        /// </summary>
        public bool TranslatesFromSfdc
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Stores a reversed version of each ccm_exception (key <-> value), so there is a quick lookup for SF->Vault conversions.
    /// If several keys share a value, the last one wins.
    /// </summary>
    public class ReversedCcmExceptions
    {
        /// <summary>
        /// Keys are SF names and values are Vault names. The flat maps and every inner map compare
        /// keys case-insensitively, while the outer keys of the nested maps (Vault object or global
        /// picklist names) are case-sensitive. Only the default remapped fields are reversed;
        /// per-object remapped lists are not.
        /// </summary>
        public IReadOnlyDictionary<string, string> Objects { get; }
        public IReadOnlyDictionary<string, string> DefaultFields { get; }
        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> Fields { get; }
        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> ObjectTypeApiNames { get; }
        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> PicklistValues { get; }
        public IReadOnlyDictionary<string, string> RemappedDefaultFields { get; }

        public ReversedCcmExceptions(CcmExceptions ccmExceptions)
        {
            Objects = ReverseDictionary(ccmExceptions?.Objects);
            DefaultFields = ReverseDictionary(ccmExceptions?.DefaultFields);
            Fields = ReverseDictionaries(ccmExceptions?.Fields);
            ObjectTypeApiNames = ReverseDictionaries(ccmExceptions?.ObjectTypeApiNames);
            PicklistValues = ReverseDictionaries(ccmExceptions?.PicklistValues);
            RemappedDefaultFields = ReverseDictionary(ccmExceptions?.Remapped.DefaultField);
        }

        /// <summary>
        /// Pairs with a blank key or value are dropped; e.g. account__v to Account_vod__c becomes
        /// Account_vod__c to account__v, which ACCOUNT_VOD__C also finds. A null or empty input
        /// gives an empty map.
        /// </summary>
        private static IReadOnlyDictionary<string, string> ReverseDictionary(Dictionary<string, string> originalDictionary)
        {
            var vaultSfObjectsDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            if (!(originalDictionary?.Any() ?? false))
            {
                return vaultSfObjectsDictionary;
            }
            foreach (var (vaultObject, salesforceObject) in originalDictionary)
            {
                if (!string.IsNullOrWhiteSpace(vaultObject) && !string.IsNullOrWhiteSpace(salesforceObject))
                {
                    vaultSfObjectsDictionary[salesforceObject] = vaultObject;
                }
            }

            return vaultSfObjectsDictionary;
        }
        /// <summary>
        /// Only the inner maps are reversed, and the outer keys stay as they are; blank outer keys
        /// and empty inner maps are skipped.
        /// </summary>
        private static IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> ReverseDictionaries(Dictionary<string, Dictionary<string, string>> originalDictionary)
        {
            var result = new Dictionary<string, IReadOnlyDictionary<string, string>>();

            if (!(originalDictionary?.Any() ?? false))
            {
                return result;
            }
            foreach (var (mainKey, fieldDict) in originalDictionary)
            {
                if (string.IsNullOrWhiteSpace(mainKey))
                {
                    continue;
                }

                if (fieldDict?.Any() ?? false)
                {
                    result[mainKey] = ReverseDictionary(fieldDict);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Thrown by ThrowIfUninitialized when a conversion runs before the exception JSON has loaded.
    /// </summary>
    public class UninitializedException : Exception
    {
        public UninitializedException(string message) : base(message) {}
    }
}
