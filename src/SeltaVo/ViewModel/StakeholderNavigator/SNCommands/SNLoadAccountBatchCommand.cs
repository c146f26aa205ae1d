/*
 * Answers a "loadAccountBatch" message by turning a list of "accountId-parentId" batch entries
 * into account and affiliation dictionaries for the caller. The constructor parses the message
 * once into MessageParameters and BatchId values. ExecuteCommand then calls GetBatchData, which
 * splits the requested IDs into accounts that AccountUtils finds (in territory) and the rest (out
 * of territory, OOT). In-territory rows are built from full account records. OOT rows are rebuilt
 * from child-account link records, using the child side for ordinary entries and the parent side
 * for root entries. Both paths append to one shared AccountBatchData, whose lists become the
 * response payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.ViewModel.SphereOfInfluence;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands
{
    public sealed class SNLoadAccountBatchCommand: ISNCommand
    {
        private MessageParameters Params { get; }
        public string CommandName => "loadAccountBatch";
        public Dictionary<string, object> Message { get; }
        /// <summary>
        /// Parsed form of the "accountIds" entries; malformed entries are already dropped, so later
        /// steps can rely on every item having an account part and a parent part.
        /// </summary>
        private readonly List<BatchId> _batchIds;

        // Account mobile ID -> Account record type mapping
        private readonly Dictionary<string, MObjectType> _accountRecordTypeMap;

        /// <summary>
        /// Throws ArgumentNullException on a null message; a missing key gives an empty batch ID or
        /// an empty list instead of failing.
        /// </summary>
        public SNLoadAccountBatchCommand(Dictionary<string, object> message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            Message = message;

            Params = new MessageParameters
            {
                BatchId = (message.GetValueOrDefault("batchId")?.ToString() ?? string.Empty),
                AccountBatchIds = ConvertToList(message.GetValueOrDefault("accountIds")),
                AccountFields = ConvertToList(message.GetValueOrDefault("accountFields")),
                AffiliationFields = ConvertToList(message.GetValueOrDefault("affiliationFields"))
            };
            _accountRecordTypeMap = StakeholderNavigatorUtils.GetAccountRecordTypeMap();
            // Entries that do not split into exactly two parts parse to null and are filtered out,
            // e.g. "A1-root" is kept while "A1" or "A1-P1-X" is skipped.
            _batchIds = Params.AccountBatchIds
                .Select(BatchId.TryParse)
                .Where(b => b != null)
                .ToList();
        }

        public async Task<Dictionary<string, object>> ExecuteCommand()
        {
            // All loading happens synchronously inside GetBatchData before the response dictionary
            // is built; the echoed batchId lets the caller match the response to its request.
            var batchData = GetBatchData();
            return new Dictionary<string, object>
            {
                {
                    "command", CommandName
                },
                {
                    "data",
                    new Dictionary<string, object>
                    {
                        { "batchId", Params.BatchId },
                        { "accounts", batchData.Accounts },
                        { "affiliations", batchData.Affiliations },
                    }
                }
            };
        }
        
        /// <summary>
        /// Only values that are IEnumerable&lt;object&gt; are read; anything else, including null,
        /// yields an empty list. Null items and items whose text is "null" are removed, so ["A",
        /// null, "null"] becomes ["A"].
        /// </summary>
        private List<string> ConvertToList(object obj)
        {
            if (obj is IEnumerable<object> collection)
            {
                return collection
                    .Where(a => a != null && a.ToString() != "null")
                    .Select(x => x.ToString())
                    .ToList();
            }
            return [];
        }

        private AccountBatchData GetBatchData()
        {
            var accountIds = _batchIds.Select(b => b.AccountId).ToList();

            // Add IN and OOT accounts and affiliations
            var accounts = AccountUtils.GetAccountsWithIds(accountIds);
            var accountMap = accounts.ToDictionary(a => a.id, a => a);
            // Except also removes duplicates, so an account requested under two parents appears
            // here only once, even though both batch entries are handled later.
            var ootAccountIds = accountIds.Except(accountMap.Keys).ToList();
            // The count of requested entries is only a starting capacity, applied to both lists.
            var batchData = new AccountBatchData(accountIds.Count);
            PopulateInTerritoryData(accountMap, batchData);
            PopulateOOTData(ootAccountIds, batchData);
            return batchData;
        }

        private void PopulateInTerritoryData(Dictionary<string, MAccount> accountMap, AccountBatchData batchData)
        {
            // Loops over batch entries rather than over the map, so an account requested under
            // several parents produces one row per parent, each carrying its own parent ID.
            foreach (var bId in _batchIds)
            {
                if (accountMap.TryGetValue(bId.AccountId, out var account))
                {
                    var accountData = StakeholderNavigatorUtils.ConvertAccountToDict(account, bId.ParentId, Params.AccountFields, bId.ParentId, _accountRecordTypeMap);
                    batchData.Accounts.Add(accountData);
                }
            }
            // Affiliations are fetched once for all found accounts, with the flag true here and
            // false on the OOT path.
            var affiliations = SOI_Utils.GetAffiliations(accountMap.Keys.ToList(), true);
            batchData.Affiliations.AddRange(affiliations.Select(ConvertAffiliationToDict));
        }
        
        private void PopulateOOTData(List<string> ootAccountIds, AccountBatchData batchData)
        {
            // An empty list means every requested account was found locally, so the child-account
            // queries are skipped.
            if (ootAccountIds.Count == 0)
            {
                return;
            }

            var ootIdSet = new HashSet<string>(ootAccountIds);
            var ootBatchIds = _batchIds.Where(b => ootIdSet.Contains(b.AccountId)).ToList();
            var childParentMap = GetBestParentMap(ootAccountIds);

            // Root rows come from link records whose parent is the root account, so the root
            // itself is described from the parent side of such a link.
            var rootAccountIds = ootBatchIds.Where(b => b.IsRoot()).Select(b => b.AccountId).ToList();
            // A null query result becomes an empty dictionary. When several links share a parent,
            // only the first is kept, because only that link's parent fields are read.
            var rootChildAccounts = MChildAccount.GetChildAccounts(rootAccountIds, false)?
                .Where(ca => !string.IsNullOrWhiteSpace(ca.parent_account__v))
                .GroupBy(ca => ca.parent_account__v)
                .ToDictionary(g => g.Key, g => g.First()) ?? [];

            // An OOT entry with no matching link record adds no row, so the returned accounts can
            // be fewer than the requested entries.
            foreach (var bId in ootBatchIds)
            {
                if (bId.IsRoot())
                {
                    if (rootChildAccounts.TryGetValue(bId.AccountId, out var parentAccount))
                    {
                        batchData.Accounts.Add(ConvertOOTParentAccountToDict(parentAccount, bId.ParentId));
                    }
                }
                else
                {
                    // Entries whose mapped link is null are skipped instead of being passed to the
                    // converter.
                    if (childParentMap.TryGetValue(bId.AccountId, out var childAccount) && childAccount != null)
                    {
                        batchData.Accounts.Add(ConvertChildAccountToDict(childAccount, bId.ParentId));
                    }
                }
            }
            
            var ootAffiliations = SOI_Utils.GetAffiliations(ootAccountIds, false);
            batchData.Affiliations.AddRange(ootAffiliations.Select(ConvertAffiliationToDict));
        }

        // Returns a dictionary of child_account__v -> MChildAccount representing the "best" parent for each child account.
        private Dictionary<string, MChildAccount> GetBestParentMap(List<string> accountIds)
        {
            // Links without a child ID are discarded before grouping; each remaining child ID maps
            // to all of its links, and GetPrimaryParent then picks one of them.
            var childAccountMap = (MChildAccount.GetChildAccounts(accountIds, true) ?? [])
                .Where(ca => !string.IsNullOrEmpty(ca.child_account__v))
                .GroupBy(ca => ca.child_account__v)
                .ToDictionary(g => g.Key, g => g.ToList());
            
            var parentMap = new Dictionary<string, MChildAccount>();

            foreach (var entry in childAccountMap)
            {
                parentMap[entry.Key] = StakeholderNavigatorUtils.GetPrimaryParent(entry.Key, entry.Value);
            }

            return parentMap;
        }

        private Dictionary<string, object> ConvertAffiliationToDict(MAffiliation affiliation)
        {
            var result = new Dictionary<string, object>();
            foreach (var fieldName in Params.AffiliationFields)
            {
                // Only the lookup key is normalised: a requested "ID" reads the "id" value but is
                // stored under "ID", so the caller gets back the spelling it asked for. Missing
                // values become empty strings.
                var lookupKey = fieldName.Equals("id", StringComparison.OrdinalIgnoreCase)
                    ? "id"
                    : fieldName;
                result[fieldName] = affiliation.GetValue(lookupKey) ?? string.Empty;
            }
            return result;
        }

        private Dictionary<string, object> ConvertChildAccountToDict(MChildAccount childAccount, string parentId)
        {
            // Builds an OOT row from the child side of a link record.
            var childId = childAccount.child_account__v ?? string.Empty;
            var childRecordType = childAccount.child_record_type__v ?? string.Empty;
            
            // parentId is the tree position from the request, while parentId2 is the link's own
            // parent, which is reported as primary_parent__v.
            var parentId2 = childAccount.parent_account__v ?? string.Empty;
            var fields = new Dictionary<string, object>
            {
                { "formatted_name__v", StakeholderNavigatorUtils.GetFieldValueDict(childAccount.child_name__v, childAccount.child_name__v) },
                { "account_identifier__v", StakeholderNavigatorUtils.GetFieldValueDict(childAccount.child_account_identifier__v, childAccount.child_account_identifier__v) },
                { "primary_parent__v", StakeholderNavigatorUtils.GetFieldValueDict(parentId2, null) },
            };
            // An unknown record type leaves childMObjectType at its default, and that default is
            // what GetRecordTypeDetails receives.
            _accountRecordTypeMap.TryGetValue(childRecordType, out var childMObjectType);
            var recordTypeDetails = StakeholderNavigatorUtils.GetRecordTypeDetails(childMObjectType);
            // isInTerritory false and an empty territories list mark the row as OOT.
            return new Dictionary<string, object>
            {
                { "id", childId },
                { "recordType", recordTypeDetails },
                { "isInTerritory", false },
                { "parentId", parentId },
                { "territories", new List<string>() },
                { "fields", fields}
            };
        }

        private Dictionary<string, object> ConvertOOTParentAccountToDict(MChildAccount childAccount, string parentId)
        {
            // Builds a root entry's row from the parent side of a link, so the row's id is the
            // link's parent account.
            var parentId2 = childAccount.parent_account__v ?? string.Empty;
            // In OOT, lots of accounts can be parented to the same account. Only show those
            // parents once in OOT mode, under their primary parent.
            var primaryParentOfParentId2 = StakeholderNavigatorUtils.GetPrimaryParent(parentId2, null);
            // Stays empty when no primary parent is found for parentId2.
            var grandparentId = string.Empty;
            if (primaryParentOfParentId2 != null)
            {
                grandparentId = primaryParentOfParentId2.parent_account__v ?? string.Empty;
            }
           
            var parentRecordType = childAccount.parent_record_type__v ?? string.Empty;
            var fields = new Dictionary<string, object>
            {
                { "formatted_name__v", StakeholderNavigatorUtils.GetFieldValueDict(childAccount.parent_name__v, childAccount.parent_name__v) },
                { "account_identifier__v", StakeholderNavigatorUtils.GetFieldValueDict(childAccount.parent_account_identifier__v, childAccount.parent_account_identifier__v) },
                { "primary_parent__v", StakeholderNavigatorUtils.GetFieldValueDict(grandparentId, null) },
            };
            _accountRecordTypeMap.TryGetValue(parentRecordType, out var parentMObjectType);
            var recordTypeDetails = StakeholderNavigatorUtils.GetRecordTypeDetails(parentMObjectType);
            return new Dictionary<string, object>
            {
                { "id", parentId2 },
                { "recordType", recordTypeDetails },
                { "isInTerritory", false },
                { "parentId", parentId },
                { "territories", new List<string>() },
                { "fields", fields}
            };
        }
        
        /// <summary>
        /// Accumulates rows from both paths; ExecuteCommand returns these lists unchanged.
        /// </summary>
        public class AccountBatchData
        {
            public AccountBatchData(int capacity = 0)
            {
                Accounts = new List<Dictionary<string, object>>(capacity);
                Affiliations = new List<Dictionary<string, object>>(capacity);
            }
            
            public List<Dictionary<string, object>> Accounts { get; }
            public List<Dictionary<string, object>> Affiliations { get; }
        }

        /// <summary>
        /// A request entry of the form "accountId-parentId", where a parent part of "root" marks a
        /// top-level node.
        /// </summary>
        public class BatchId
        {
            public string AccountId { get; }
            public string ParentId { get; }

            public string IdString()
            {
                // Reverses TryParse for well-formed IDs: ("A1", "root") gives "A1-root".
                return AccountId + BatchSeparator + ParentId;
            }

            public bool IsRoot()
            {
                return ParentId == RootKey;
            }
            
            public static BatchId TryParse(string str)
            {
                // StringSplitOptions.None keeps empty parts, so "A1-" parses with an empty parent
                // ID.
                var parts = str.Split([BatchSeparator], StringSplitOptions.None);
                if (parts.Length == 2)
                {
                    return new BatchId(parts[0], parts[1]);
                }
                return null;
            }
            
            private BatchId(string accountId, string parentId)
            {
                AccountId = accountId;
                ParentId = parentId;
            }

            private const string BatchSeparator = "-";
            private const string RootKey = "root";
        }

        /// <summary>
        /// Holds the message values parsed in the constructor; BatchId is only echoed back in the
        /// response.
        /// </summary>
        private class MessageParameters
        {
            public string BatchId { get; set; } = string.Empty;
            public List<string> AccountBatchIds { get; init; } = [];
            public List<string> AccountFields { get; init; } = [];
            public List<string> AffiliationFields { get; init; } = [];
        }
    }
}
