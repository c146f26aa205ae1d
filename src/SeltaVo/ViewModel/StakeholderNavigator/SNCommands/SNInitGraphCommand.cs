/*
 * Builds the one-time "initGraph" payload for the stakeholder navigator graph, rooted at the given
 * account. The constructor stores the account, the optional account plan and the metadata
 * provider, and fetches user info into a static field that later message lookups read.
 * ExecuteCommand then gathers six independent sections: root id, account plan with key stakeholder
 * account ids, user territories, localized messages, display-field overrides and feature flags.
 * Display and identifier overrides come from settings strings that are split, checked against
 * object metadata and filtered by allowed object and field type, falling back to defaults when
 * nothing usable remains.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Metadata;
using AutoMapper;
using SeltaVo.Model;
using MelneDor.Common.Logging;
using SeltaVo.ViewModel.StakeholderNavigator;
using SeltaVo.ViewModel.SphereOfInfluence;
using DataModelsShared;
using SeltaVo.ViewModel.AccountPlan;
using SeltaVo.Settings;
using CommonServiceLocator;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands
{
    public class SNInitGraphCommand : ISNCommand
    {
        /// <summary>
        /// Empty when there is no account plan, so GetAccountPlan treats a missing plan and a blank
        /// id the same way.
        /// </summary>
        private string AccountPlanId => _accountPlan?.Model.id ?? string.Empty;

        public string CommandName => "initGraph";

        public Dictionary<string, object> Message { get; }

        private readonly MAccount _account;
        private readonly VMAccountPlan _accountPlan;
        private readonly IMetadataProvider _metadataProvider;
        /// <summary>
        /// Static, so it is shared by all instances and replaced each time a command is
        /// constructed; message lookups use whichever user info was fetched last.
        /// </summary>
        private static GetUserInfoResult UserInfo;
        /// <summary>
        /// Caps each account type's override list in GetAccountFields; extra valid fields beyond
        /// ten are dropped in their listed order.
        /// </summary>
        private const int MaxNumberAccountOverrideFields = 10;
        private static readonly HashSet<string> AllowedObjectsForAcctFldOverride = new HashSet<string> { "account__v", "address__v" };
        /// <summary>
        /// Entries here are in "object.field" form and are compared against whole override entries
        /// before they are split.
        /// </summary>
        private static readonly HashSet<string> ExcludedFields = new HashSet<string> { "account__v.object_type__v" };
        private static readonly HashSet<FieldType> AllowedTypesForAcctFldOverride = new HashSet<FieldType>
        {
            FieldType.String,
            FieldType.String,
            FieldType.Email,
            FieldType.Time,
            FieldType.Date,
            FieldType.DateTime,
            FieldType.Number,
            FieldType.Boolean,
            FieldType.String
        };

        /// <summary>
        /// Maps each message category to the message keys fetched from it; keys not found are left
        /// out of the payload, except the two object-label keys handled in GetSnMessagesInCategory.
        /// </summary>
        private static readonly Dictionary<string, string[]> MessageCategoryMap = new()
        {
            { "Common", new[] {
                "ALL", "RECORD_TYPE_LABEL", "OK",
                "CANCEL", "YES", "NO", "Edit",
                "DELETE", "SAVE", "NONE", "View",
                "CLOSE", "SEARCH", "NONE_NO_DASH", "BACK", "Error"
            } },
            { "GlobalAccountSearch", new[] {
                "GAS_SELECT_TERRITORIES", "GAS_ASSIGNMENT_SUCCESSFUL",
                "GAS_ASSIGNMENT_ERROR", "GAS_ADD_TO_TERRITORY",
                "GAS_NO_TERRITORY_ALIGNED_ERROR"
            } },
            { "TABLET", new[] { "FILTER" } },
            { "MobileCRMApp", new[] { "SETTINGS" } },
            { "SphereOfInfluence", new[] { "ACCT_TYPE_LABEL", "NO_SEARCH_RESULTS" } },
            { "vaultcrm_common__v", new[] { "edit_object__v", "default_error_message__v" } },
            { "vaultcrm_common2__v", new[] { "add_object__v" } },
            { "core__v", new[] { "remove_key_stakeholder__v" } }
        };

        private static readonly HashSet<string> AllowedObjectsForAcctIdOverride = new HashSet<string> { "account__v" };

        /// <summary>
        /// Types a field may have to be used as an account identifier override; checked against the
        /// describe result of account__v only.
        /// </summary>
        private static readonly HashSet<FieldType> AllowedTypesForAcctIdOverride = new HashSet<FieldType>
        {
            FieldType.String,
            FieldType.String,
            FieldType.DateTime,
            FieldType.Number,
        };

        public SNInitGraphCommand(Dictionary<string,object> commandRequest, MAccount account, VMAccountPlan accountPlan, IMetadataProvider metadataProvider)
        {
            Message = commandRequest;
            _account = account;
            _accountPlan = accountPlan;
            _metadataProvider = metadataProvider;
            // The call happens here rather than in ExecuteCommand, so messages use the user info
            // captured at construction.
            UserInfo = metadataProvider.GetUserInfo();
        }

        /// <summary>
        /// Contains no awaits; each section is built synchronously in the order listed, and the
        /// result is wrapped as { command, data } so the caller can route the reply by command
        /// name.
        /// </summary>
        public async System.Threading.Tasks.Task<Dictionary<string, object>> ExecuteCommand()
        {
            var data = new Dictionary<string, object>()
            {
                { "graphRootId", _account.id },
                { "accountPlan", GetAccountPlan() },
                { "userTerritories", GetUserTerritories() },
                { "tortenexMessages", GetNecessaryTortenexMessages() },
                { "displayFieldOverrides", GetDisplayFieldOverrides() },
                { "appConfigOverrides", GetAppConfigOverrides() }
            };

            return new Dictionary<string, object>()
            {
                { "command", CommandName },
                { "data", data }
            };
        }

        /// <summary>
        /// The account-fields setting holds a message key and a message category separated by ";;";
        /// the catalog message they resolve to is the actual override string passed to
        /// GetAccountFields.
        /// </summary>
        private Dictionary<string, object> GetDisplayFieldOverrides()
        {
            var accountFldsOverride = TortenexSettings.GetSetting("sn_account_fields_override__v", "tortenex_settings__v", null);
            // Without the setting or a ";;" separator, the default display fields are used.
            var accountFldsParts = accountFldsOverride?.Split(";;") ?? Array.Empty<string>();

            // Parts beyond the second are ignored; a setting with only one part yields a null
            // override and so the default fields.
            var fldNames = accountFldsParts.FirstOrDefault() ?? string.Empty;
            var (personFields, businessFields) = GetAccountFields(accountFldsParts.Length > 1 ? Settings.MessageManager.getMessageCatalogWithDefault(fldNames, accountFldsParts[1], string.Empty) : null);
            var identifierFields = GetAccountIdentifiers(TortenexSettings.GetSetting("sn_account_identifier_override__v", "tortenex_settings__v", null));
            // Custom affiliation fields are taken for the default affiliation record type, or an
            // empty id when none is returned.
            var customAffPicklistFlds = GetAffCustomFields(_metadataProvider.GetDefaultObjectTypeId("affiliation__v", false) ?? string.Empty);

            return new Dictionary<string, object>()
            {
                 { "customAffiliationPicklistFields", customAffPicklistFlds},
                 { "personAccountDisplayFields", personFields},
                 { "businessAccountDisplayFields", businessFields},
                 { "accountIdentifiers", identifierFields}
            };
        }

        /// <summary>
        /// GetCustomFieldsInfo fills the shared SOI_Utils.DataAffiliationCustomAttributes, so it
        /// must run before that list is read.
        /// </summary>
        private List<string> GetAffCustomFields(string recordTypeId)
        {
            SOI_Utils.GetCustomFieldsInfo(recordTypeId);
            var customAffFlds = SOI_Utils.DataAffiliationCustomAttributes
                .Select(cf => cf.fieldName)
                .ToList();
            return customAffFlds;
        }

        /// <summary>
        /// Override format is entries separated by ";;", each
        /// "AccountType;object.field;object.field…". E.g.
        /// "PersonAccount;account__v.a;address__v.b;;BusinessAccount;account__v.c" gives person
        /// fields from a and b and business fields from c, each kept only if it passes
        /// IsCustomFieldValid.
        /// </summary>
        private (List<string> personFields, List<string> businessFields) GetAccountFields(string? fieldOverrides)
        {
            var defaults = GetDefaultAccountDisplayFields();

            if (string.IsNullOrWhiteSpace(fieldOverrides))
            {
                // The same default list instance is returned for both account types.
                return (defaults, defaults);
            }

            List<string>? personFields = null;
            List<string>? businessFields = null;

            // Empty entries from repeated separators are skipped; if an account type appears
            // twice, the later entry replaces the earlier one.
            foreach (var entry in fieldOverrides.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split(';');
                var accountType = parts.FirstOrDefault();

                var validFields = parts.Skip(1)
                    .Where(f => !ExcludedFields.Contains(f))
                    .Where(f =>
                    {
                        var objectAndField = f.Split('.');
                        // Fields without exactly one dot, such as "email" or "a.b.c", are rejected
                        // before any metadata lookup.
                        return objectAndField.Length == 2 && IsCustomFieldValid(objectAndField[1], objectAndField[0], AllowedObjectsForAcctFldOverride, AllowedTypesForAcctFldOverride);
                    })
                    .Take(MaxNumberAccountOverrideFields)
                    .ToList();

                // Account type names are matched case-insensitively; entries with any other type
                // are ignored.
                if (string.Equals(accountType, "PersonAccount", StringComparison.OrdinalIgnoreCase))
                {
                    // A recognized entry whose fields all fail validation yields an empty list,
                    // not the defaults.
                    personFields = validFields;
                }
                else if (string.Equals(accountType, "BusinessAccount", StringComparison.OrdinalIgnoreCase))
                {
                    businessFields = validFields;
                }
            }

            // Defaults apply only to an account type that had no entry at all.
            return (personFields ?? defaults, businessFields ?? defaults);
        }

        /// <summary>
        /// Keeps only the default fields that exist on account__v, in the listed order, prefixed
        /// with "account__v." to match the override format; with no account describe result the
        /// list is empty.
        /// </summary>
        private List<string> GetDefaultAccountDisplayFields()
        {
            var defaultFields = new[] { "email_cda__v", "office_phone_cda__v", "specialty_1__v", "specialty_2__v", "group_specialty_1__v", "group_specialty_2__v" };
            var accountObject = _metadataProvider.GetDescribeObjectResult("account__v");
            if (accountObject?.Fields == null) return new List<string>();
            var fieldSet = new HashSet<string>(accountObject.Fields.Select(f => f.Name));

            return defaultFields
                .Where(fieldSet.Contains)
                .Select(name => $"account__v.{name}")
                .ToList();
        }

        /// <summary>
        /// True only when the object is allowed, its describe result exists, a field with exactly
        /// this name (case-sensitive) is present, and its type is in allowedTypes.
        /// </summary>
        private bool IsCustomFieldValid(string fieldName, string objectName,
                                 HashSet<string> allowedObjects,
                                 HashSet<FieldType> allowedTypes)
        {
            if (!allowedObjects.Contains(objectName))
                return false;

            var fields = _metadataProvider.GetDescribeObjectResult(objectName)?.Fields;
            if (fields == null)
                return false;

            var matchingField = fields.FirstOrDefault(f => f.Name == fieldName);
            if (matchingField == null)
                return false;

            return allowedTypes.Contains(matchingField.Type);
        }

        /// <summary>
        /// The setting is a ";"-separated list of account__v field names; invalid names are dropped
        /// and only the first two valid ones are used by GetAccountIdentifierDict.
        /// </summary>
        private Dictionary<string, object> GetAccountIdentifiers(string? identifierOverrides)
        {
            if (string.IsNullOrWhiteSpace(identifierOverrides))
            {
                return GetAccountIdentifierDict(new List<string>());
            }

            var validSettings = identifierOverrides.Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Where(id => IsCustomFieldValid(id, "account__v", AllowedObjectsForAcctIdOverride, AllowedTypesForAcctIdOverride))
                .ToList();

            return GetAccountIdentifierDict(validSettings);
        }

        /// <summary>
        /// With no valid override, "secondary" holds the account's own account_identifier__v value
        /// rather than a field name, and "tertiary" is empty; with one valid field, "tertiary" is
        /// still empty.
        /// </summary>
        private Dictionary<string, object> GetAccountIdentifierDict(List<string> fields)
        {
            var accountIdentifierAttributes = new Dictionary<string, object>
            {
                { "secondary", fields.Count > 0 ? fields[0] : _account.account_identifier__v },
                { "tertiary", fields.Count > 1 ? fields[1] : string.Empty }
            };
            return accountIdentifierAttributes;
        }

        private Dictionary<string, object> GetNecessaryTortenexMessages()
        {
            // Stakeholder navigator messages form the base; TryAdd below never overwrites them, so
            // a key present there keeps its value over the same key from a mapped category.
            var MsgCatalogData = GetMessagesWithCategory(MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR);

            var categoryFetched = MessageCategoryMap
               .Select(kvp => GetSnMessagesInCategory(kvp.Key, kvp.Value));

            foreach (var dict in categoryFetched)
            {
                foreach (var (key, value) in dict)
                {
                    MsgCatalogData.TryAdd(key, value);
                }
            }
            return MsgCatalogData;
        }

        private Dictionary<string, object> GetMessagesWithCategory(string category)
        {
            // Messages with blank names are dropped; remaining names must be unique within the
            // category, since ToDictionary rejects duplicate keys.
            return MessageManager.GetMessagesWithCategory(category, UserInfo)
              .Where(msg => !string.IsNullOrWhiteSpace(msg.name))
              .ToList()
              .ToDictionary(msg => msg.name, msg => msg.message as object);
        }

        private Dictionary<string, object> GetSnMessagesInCategory(string category, string[] names)
        {
            var messages = new Dictionary<string, object>();

            foreach (var messageKey in names)
            {
                // "Failed lookup" is used as a sentinel default, so a real message with that exact
                // text would be treated as missing.
                var message = MessageManager.getMessageCatalogWithDefault(messageKey, category, "Failed lookup");
                if (message != "Failed lookup")
                {
                    messages[messageKey] = message;
                }
                else
                {
                    // When the edit-object or add-object key is missing from its catalog, a
                    // fallback text is built with the key stakeholder object's label, e.g. "Edit
                    // {0}" with that label filled in; with no describe result the label is empty.
                    if (messageKey == MessageCatalogConstants.MSG_EDIT_OBJECT && category == MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON)
                    {
                        var objectName = _metadataProvider.GetDescribeObjectResult("key_stakeholder__v")?.Label ?? string.Empty;
                        messages[messageKey] = MessageManager.getMessageCatalogWithDefault(messageKey, category, "Edit {0}", objectName);
                    }

                    if (messageKey == MessageCatalogConstants.MSG_ADD_OBJECT && category == MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON2)
                    {
                        var objectName = _metadataProvider.GetDescribeObjectResult("key_stakeholder__v")?.Label ?? string.Empty;
                        messages[messageKey] = MessageManager.getMessageCatalogWithDefault(messageKey, category, "Add {0}", objectName);
                    }
                }

            }

            return messages;
        }

        private Dictionary<string, object> GetAppConfigOverrides()
        {
            // An affiliation describe result that is missing gives an empty set, which makes both
            // affiliation-field flags below false.
            var icfsFieldNames = _metadataProvider
                .GetDescribeObjectResult("affiliation__v")?.Fields
                .Select(f => f.Name) ?? Enumerable.Empty<string>();
            var icfsFieldsSet = new HashSet<string>(icfsFieldNames);

            // enableTerritoryLoadModal and enableAddToTerritory come from the same check, and
            // enableUpdateDeleteOOTAffiliation is fixed to false.
            var appConfigOverrideDict = new Dictionary<string, object>
            {
                { "enableTimeline", IsAccountTimelineActive() },
                { "enableAffiliationView", ShouldEnableAffiliationView(icfsFieldsSet) },
                { "enableTerritoryLoadModal", StakeholderNavigatorUtils.HasAddToTerritoryEnabled() },
                { "enableUpdateDeleteOOTAffiliation", false },
                { "enableAddToTerritory", StakeholderNavigatorUtils.HasAddToTerritoryEnabled() },
                { "hasAccessToAffiliations", StakeholderNavigatorUtils.HasProperAffSecurity() },
                { "hasAccessToOOHAffiliations", HasFlsForAffiliationAccount(icfsFieldsSet) },
                { "hasAccessToShowKeyStakeholder", StakeholderNavigatorUtils.HasKeyStakeholderReadSecurity() },
                { "hasAccessToAddKeyStakeholder", StakeholderNavigatorUtils.HasKeyStakeholderAddSecurity() },
                { "hasAccessToEditKeyStakeholder", StakeholderNavigatorUtils.HasKeyStakeholderEditSecurity() },
                { "hasAccessToDeleteKeyStakeholder", StakeholderNavigatorUtils.HasKeyStakeholderDeleteSecurity() }
            };
            return appConfigOverrideDict;
        }

        /// <summary>
        /// Requires all three to_account fields to be visible in the affiliation describe result.
        /// </summary>
        private bool HasFlsForAffiliationAccount(HashSet<string> fieldNames)
        {
            if (fieldNames.Count == 0)
            {
                return false;
            }

            return fieldNames.Contains("to_account__v")
                   && fieldNames.Contains("to_account_name__v")
                   && fieldNames.Contains("to_account_record_type__v");
        }

        /// <summary>
        /// The affiliation view needs from_account__v and child_affiliation__v as well as the three
        /// fields HasFlsForAffiliationAccount checks.
        /// </summary>
        private bool ShouldEnableAffiliationView(HashSet<string> fieldNames)
        {
            if (fieldNames.Count == 0)
            {
                return false;
            }

            return fieldNames.Contains("from_account__v")
                   && fieldNames.Contains("child_affiliation__v")
                   && HasFlsForAffiliationAccount(fieldNames);
        }

        private bool IsAccountTimelineActive()
        {
            return _metadataProvider.HasReadPermission("account_overview_layout__v");
        }

        /// <summary>
        /// No account plan yields an empty object, so the payload always carries an "accountPlan"
        /// entry.
        /// </summary>
        private Dictionary<string, object> GetAccountPlan()
        {
            if (string.IsNullOrWhiteSpace(AccountPlanId))
            {
                return new Dictionary<string, object>();
            }

            return new Dictionary<string, object>
            {
                { "id", AccountPlanId },
                { "keyStakeholders", GetKeyStakeholderAccountIds() }
            };
        }

        /// <summary>
        /// Collects the key_stakeholder__v value of each child record under the key_stakeholder__vr
        /// relationship, skipping children where it is null; an absent plan or relationship gives
        /// an empty list.
        /// </summary>
        private List<string> GetKeyStakeholderAccountIds()
        {
            var accountIds = new List<string>();
            
            if ((_accountPlan?.Model.Children.TryGetValue("key_stakeholder__vr", out var keyStakeholders) ?? false)
                && keyStakeholders != null)
            {
                foreach (var ks in keyStakeholders)
                {
                    var accountIdValue = ks.GetValue("key_stakeholder__v");
                    
                    if (accountIdValue != null)
                    {
                        accountIds.Add(accountIdValue.ToString()!);
                    }
                }
            }
            
            return accountIds;
        }

        /// <summary>
        /// Territories are reduced to Id, Name and Description, with a null description sent as an
        /// empty string; a null repository result yields an empty list.
        /// </summary>
        private List<Dictionary<string, object>> GetUserTerritories()
        {
            var terrs = RepoTerritory.GetUserTerritories(false);
            return terrs?.Select(t => new Dictionary<string, object>()
            {
                { "Id", t.id },
                { "Name", t.Name },
                { "Description", t.description__v ?? string.Empty }
            }).ToList() ?? new List<Dictionary<string, object>>();
        }

    }
}
