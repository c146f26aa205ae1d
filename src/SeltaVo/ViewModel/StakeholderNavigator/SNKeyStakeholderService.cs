using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync;

namespace SeltaVo.ViewModel.StakeholderNavigator {
    /// <summary>
    /// A Key Stakeholder modal request.
    /// </summary>
    /// <param name="Mode">Modal mode.</param>
    /// <param name="AccountId">Account id.</param>
    public sealed record KeyStakeholderModalRequest(KeyStakeholderModalMode Mode, string AccountId);

    /// <summary>
    /// Outcome of a Key Stakeholder operation.
    /// </summary>
    /// <param name="Success">Whether the operation succeeded.</param>
    /// <param name="Id">Record id or account id, for caller correlation.</param>
    /// <param name="Errors">Error texts; empty on success.</param>
    public sealed record KeyStakeholderResult(
        bool Success, string Id, IReadOnlyList<string> Errors) {
        /// <summary>A successful result carrying the affected record id.</summary>
        public static KeyStakeholderResult Ok(string id) =>
            new KeyStakeholderResult(true, id, Array.Empty<string>());

        /// <summary>A failure result carrying one error text.</summary>
        public static KeyStakeholderResult Fail(string id, string error) =>
            new KeyStakeholderResult(false, id, new[] { error });

        /// <summary>
        /// The result as a response dictionary.
        /// </summary>
        public Dictionary<string, object> ToEnvelope() {
            if (Success) {
                return new Dictionary<string, object> {
                    ["success"] = true,
                    ["id"] = Id,
                    ["errors"] = new List<Dictionary<string, object>>(),
                };
            }
            // On failure the error texts are joined with single spaces into one message.
            return StakeholderNavigatorUtils.CreateErrorResponse(string.Join(" ", Errors));
        }
    }

    /// <summary>
    /// Creates, updates and deletes <c>key_stakeholder__v</c> records in the local store and
    /// triggers the real-time sync.
    /// </summary>
    public class SNKeyStakeholderService : ISNKeyStakeholderService {
        /// <summary>
        /// The generic error message from the message catalog.
        /// </summary>
        public static string GenericError => MessageManager.getMessageCatalogWithDefault(
            "default_error_message__v", MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "An unexpected error occurred.");

        private readonly IMetadataProvider _metadataProvider;

        /// <summary>
        /// Creates a service that checks fields against the metadata provider.
        /// </summary>
        public SNKeyStakeholderService(IMetadataProvider metadataProvider) {
            _metadataProvider = metadataProvider;
        }

        /// <summary>
        /// CREATE a <c>key_stakeholder__v</c> with <c>IsNew_vod</c>.
        /// </summary>
        public KeyStakeholderResult Create(
            string planId, string accountId, Dictionary<string, object> fieldData) {
            // Create does not read fieldData when an id is missing, so a null payload only fails
            // past this check.
            if (string.IsNullOrEmpty(planId)
                || string.IsNullOrEmpty(accountId)) {
                return KeyStakeholderResult.Fail(accountId, GenericError);
            }

            var ks = new MKeyStakeholder { IsNew_vod = true };
            // The same new mobile id serves as both the local id and mobile_id__v, and it is the
            // id returned on success.
            ks.id = ks.mobile_id__v = SObject.GetNewMobileID();

            var dataSvc = DataServiceFactory.GetInstance(KeyStakeholderSchema.Name);
            dataSvc.ObjectName = KeyStakeholderSchema.Name;
            // SelectFields starts empty and collects only the keys actually written, limiting what
            // Save persists to those fields.
            dataSvc.SelectFields = new HashSet<string>();

            ApplyCreatableFieldData(ks, fieldData, dataSvc);
            ks.SetValue(KeyStakeholderSchema.FldAccountPlan, planId);
            ks.SetValue(KeyStakeholderSchema.FldKeyStakeholder, accountId);
            dataSvc.SelectFields.Add(KeyStakeholderSchema.FldAccountPlan);
            dataSvc.SelectFields.Add(KeyStakeholderSchema.FldKeyStakeholder);

            var saved = dataSvc.Save(new List<SObject> { ks });
            if (!saved) {
                return KeyStakeholderResult.Fail(accountId, GenericError);
            }

            // Sync starts only after a successful local save, so a failed save never queues a
            // send.
            RealTimeSyncUtils.TriggerAutoSend();
            return KeyStakeholderResult.Ok(ks.id);
        }

        /// <summary>
        /// UPDATE a <c>key_stakeholder__v</c> in place.
        /// </summary>
        public KeyStakeholderResult Update(
            MKeyStakeholder keyStakeholder, Dictionary<string, object> fieldData) {
            if (keyStakeholder == null) {
                return KeyStakeholderResult.Fail(string.Empty, GenericError);
            }

            var dataSvc = DataServiceFactory.GetInstance(KeyStakeholderSchema.Name);
            dataSvc.ObjectName = KeyStakeholderSchema.Name;
            dataSvc.SelectFields = new HashSet<string>();

            // Id, plan, account and object type are skipped so an update cannot move the row to
            // another plan, account or type.
            foreach (var field in fieldData) {
                if (IsReservedField(field.Key)
                    || field.Key == KeyStakeholderSchema.FldObjectType
                    || !_metadataProvider.IsFieldUpdateOrCreatable(KeyStakeholderSchema.Name, field.Key)) {
                    continue;
                }
                keyStakeholder.SetValue(field.Key, field.Value);
                // IsChanged_vod is set only when at least one field is written; with no writable
                // fields the row is still saved unchanged.
                keyStakeholder.IsChanged_vod = true;
                dataSvc.SelectFields.Add(field.Key);
            }

            var saved = dataSvc.Save(new List<SObject> { keyStakeholder });
            if (!saved) {
                // The failure carries the key_stakeholder__v value, but success carries the row
                // id.
                return KeyStakeholderResult.Fail(keyStakeholder.key_stakeholder__v, GenericError);
            }

            RealTimeSyncUtils.TriggerAutoSend();
            return KeyStakeholderResult.Ok(keyStakeholder.id);
        }

        /// <summary>
        /// DELETE every non-deleted key_stakeholder__v for the (planId, accountId) pair.
        /// </summary>
        public KeyStakeholderResult DeleteAll(string planId, string accountId) {
            var rows = QueryMatching(planId, accountId);
            // Finding no rows counts as failure, so deleting an already empty pair reports an
            // error.
            if (rows.Count == 0) {
                return KeyStakeholderResult.Fail(accountId, GenericError);
            }

            var dataSvc = DataServiceFactory.GetInstance(KeyStakeholderSchema.Name);
            dataSvc.ObjectName = KeyStakeholderSchema.Name;

            var ok = true;
            // Every row is tried even after one fails; a partial failure still returns Fail and
            // skips sync, leaving the rows already deleted.
            foreach (var row in rows) {
                ok &= dataSvc.Delete(row);
            }

            if (!ok) {
                return KeyStakeholderResult.Fail(accountId, GenericError);
            }

            RealTimeSyncUtils.TriggerAutoSend();
            return KeyStakeholderResult.Ok(accountId);
        }

        /// <summary>
        /// The most-recently-modified non-deleted key_stakeholder__v for the pair, or null.
        /// </summary>
        public MKeyStakeholder ResolveMostRecent(string planId, string accountId) {
            // Dates are compared as ordinal strings, so newest-first only holds while the stored
            // format sorts the same way lexically; rows without a date sort last.
            var mostRecentId = QueryMatching(planId, accountId)
                .OrderByDescending(r => r.GetValue("modified_date__v")?.ToString() ?? string.Empty, StringComparer.Ordinal)
                .Select(r => r.id)
                .FirstOrDefault();
            return string.IsNullOrEmpty(mostRecentId)
                ? null
                : DataServiceUtils.GetObjectFromId(KeyStakeholderSchema.Name, mostRecentId) as MKeyStakeholder;
        }

        /// <summary>
        /// Resolve the default role: read the cached Affiliation in either direction for the
        /// (rootAccountId, accountId) pair, then match it against the role pick-list.
        /// </summary>
        public string ResolveDefaultRole(string rootAccountId, string accountId, string objectType) {
            // Missing ids or a role field that cannot be written yield no default.
            if (string.IsNullOrEmpty(rootAccountId)
                || string.IsNullOrEmpty(accountId)
                || !_metadataProvider.IsFieldUpdateOrCreatable(KeyStakeholderSchema.Name, KeyStakeholderSchema.FldRole)) {
                return null;
            }

            // The affiliation may run either way between the two accounts; only the first
            // non-deleted match is used.
            var affiliationRole = DataServiceUtils.GetObjectsByQuery(
                    AffiliationSchema.Name,
                    new[] { AffiliationSchema.FldId, KeyStakeholderSchema.FldRole },
                    $"(({AffiliationSchema.FldFromAccount} = '{EscapeSqlLiteral(rootAccountId)}' AND {AffiliationSchema.FldToAccount} = '{EscapeSqlLiteral(accountId)}') OR " +
                    $"({AffiliationSchema.FldFromAccount} = '{EscapeSqlLiteral(accountId)}' AND {AffiliationSchema.FldToAccount} = '{EscapeSqlLiteral(rootAccountId)}')) AND IsDeleted = 'false'")
                .FirstOrDefault()
                ?.GetValue(KeyStakeholderSchema.FldRole)?.ToString();

            var picklistEntries = _metadataProvider.GetPicklistEntries(
                KeyStakeholderSchema.Name, KeyStakeholderSchema.FldRole, objectType);
            return ResolveRoleDefault(affiliationRole, picklistEntries);
        }

        /// <summary>
        /// Picks the role default from the pick-list, with a <c>__v</c> to <c>__c</c> suffix fallback.
        /// </summary>
        public static string ResolveRoleDefault(
            string affiliationRole, IEnumerable<global::Metadata.SeltaVo.Metadata.VaultObject.PicklistEntry> picklistEntries) {
            var entries = picklistEntries.ToList();

            // No Affiliation role: use the pick-list's default entry.
            if (string.IsNullOrEmpty(affiliationRole)) {
                // Without an affiliation role the pick-list default applies, or null if no entry
                // is marked default.
                return entries.FirstOrDefault(e => e.DefaultValue)?.Name;
            }
            if (entries.Any(e => e.Name == affiliationRole)) {
                return affiliationRole;
            }
            // A `__v` role is tried again with the `__c` suffix.
            if (affiliationRole.EndsWith("__v")) {
                // The last three characters are replaced, so "lead__v" becomes "lead__c".
                var swapped = affiliationRole[..^3] + "__c";
                var match = entries.FirstOrDefault(e => e.Name == swapped);
                if (match != null) {
                    return match.Name;
                }
            }

            return null;
        }

        /// <summary>Copies the object type and the creatable fields from the payload into the row.</summary>
        private void ApplyCreatableFieldData(MKeyStakeholder keyStakeholder, Dictionary<string, object> fieldData, IDataService dataSvc) {
            foreach (var field in fieldData) {
                // Object type is always copied on create, even though the metadata check would
                // reject it; Update never copies it.
                if (field.Key != KeyStakeholderSchema.FldObjectType
                    && !_metadataProvider.IsFieldUpdateOrCreatable(KeyStakeholderSchema.Name, field.Key)) {
                    continue;
                }
                keyStakeholder.SetValue(field.Key, field.Value);
                dataSvc.SelectFields.Add(field.Key);
            }
        }

        /// <summary>Every non-deleted key_stakeholder__v for the (planId, accountId) pair.</summary>
        private static IList<SObject> QueryMatching(string planId, string accountId) {
            var dataSvc = DataServiceFactory.GetInstance();
            dataSvc.ObjectName = KeyStakeholderSchema.Name;
            dataSvc.SelectFields = new HashSet<string> { KeyStakeholderSchema.FldId, "modified_date__v" };
            dataSvc.WhereClause = $"{KeyStakeholderSchema.FldAccountPlan} = '{EscapeSqlLiteral(planId)}' AND " +
                                  $"{KeyStakeholderSchema.FldKeyStakeholder} = '{EscapeSqlLiteral(accountId)}' AND IsDeleted = 'false'";
            dataSvc.Execute(true);
            return dataSvc.GetSObjects();
        }

        /// <summary>True for id, key_stakeholder__v, and account_plan__v.</summary>
        private static bool IsReservedField(string fieldName) {
            // Only the id comparison ignores case; plan and account keys must match exactly.
            return fieldName.Equals(KeyStakeholderSchema.FldId, StringComparison.OrdinalIgnoreCase)
                || fieldName == KeyStakeholderSchema.FldAccountPlan
                || fieldName == KeyStakeholderSchema.FldKeyStakeholder;
        }

        /// <summary>Doubles single quotes so a value stays inside its SQL string literal.</summary>
        private static string EscapeSqlLiteral(string value) {
            // A null value stays null, and the interpolated query then holds an empty literal.
            return value?.Replace("'", "''");
        }
    }
}
