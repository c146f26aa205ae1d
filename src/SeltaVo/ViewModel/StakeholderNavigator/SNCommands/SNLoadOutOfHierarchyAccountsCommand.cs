/*
 * Returns display dictionaries for a requested set of account ids, some of which the account fetch
 * may not return. Ids that come back from the fetch are converted directly. The rest are matched
 * against the affiliations of the origin account and built from those affiliation records instead.
 * The origin id is echoed in the response so the caller can match the answer to its request.
 */
using SeltaVo.Model;
using SeltaVo.ViewModel.SphereOfInfluence;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands;

public class SNLoadOutOfHierarchyAccountsCommand : ISNCommand
{
    public string CommandName => "loadOutOfHierarchyAccounts";
    public Dictionary<string, object> Message { get; }
    
    private readonly Dictionary<string, MObjectType> _accountRecordTypeMap;

    private MessageParameters Params { get; }
    
    public SNLoadOutOfHierarchyAccountsCommand(Dictionary<string, object> message)
    {
        Message = message ?? throw new ArgumentNullException(nameof(message));
        
        Params = new MessageParameters
        {
            OriginAccountId = message.GetValueOrDefault("originAccountId")?.ToString() ?? string.Empty,
            AccountIds = ConvertToList(message.GetValueOrDefault("accountIds")),
            AccountFields = ConvertToList(message.GetValueOrDefault("accountFields"))
        };

        // Loaded once and shared by both the direct conversions and the built accounts.
        _accountRecordTypeMap = StakeholderNavigatorUtils.GetAccountRecordTypeMap();
    }

    private class MessageParameters
    {
        public string OriginAccountId { get; set; } = string.Empty;
        public List<string> AccountIds { get; init; } = [];
        public List<string> AccountFields { get; init; } = [];
    }

    public async Task<Dictionary<string, object>> ExecuteCommand()
    {
        var accounts = GetAccounts();
        
        return new()
        {
            { "command", CommandName },
            { "data", new Dictionary<string, object>
                {
                    { "originAccountId", Params.OriginAccountId },
                    { "accounts", accounts }
                }
            }
        };
    }

    /// <summary>
    /// Accepts only IEnumerable&lt;object&gt; values and removes null entries and entries whose
    /// text is "null"; any other input gives an empty list.
    /// </summary>
    private List<string> ConvertToList(object obj)
    {
        const string nullString = "null";
        return obj is IEnumerable<object> list
            ? list.Where(item => item != null && item.ToString() != nullString).Select(x => x.ToString() ?? "").ToList()
            : [];
    }

    private List<Dictionary<string, object>> GetAccounts()
    {
        // find those that are in territory in case not all specific account(s) are 
        var accounts = new List<Dictionary<string, object>>();
        var foundAccounts = AccountUtils.GetAccountsWithIds(Params.AccountIds);
        
        var foundAccountsMap = foundAccounts.ToDictionary(a => a.id, a => a);
        var foundAccountIds = foundAccountsMap.Keys;

        // Except also removes repeats: for requested [A, B, B, C] with A and C found, the
        // remaining ids are [B].
        var ootAccountIds = Params.AccountIds.Except(foundAccountIds).ToList();
        
        foreach (var foundAccount in foundAccounts)
        {
            // we found the account - just use it
            var accountDict = StakeholderNavigatorUtils.ConvertAccountToDict(foundAccount, string.Empty,
                Params.AccountFields, string.Empty, _accountRecordTypeMap);
            // Conversions that come back empty are not added, so the result can hold fewer entries
            // than accounts found.
            if (accountDict.Any())
            {
                accounts.Add(accountDict);
            }
        }
        
        // special case: only a single out of hierarchy account to address (see SelectAccountFromAffiliation code on JavaScript side)
        // in this case we return an account as a spoofed object (built from a MAffiliation to_account object)
        if (ootAccountIds.Count == 0)
        {
            return accounts;
        }

        // there are outTerr accounts that we can't reference directly
        List<string> origin = [Params.OriginAccountId];
        // Only affiliations starting at the origin account are searched, so an unfetched id that
        // is not the target of one of them is left out of the result entirely.
        var allAffiliationsFromOrigin = SOI_Utils.GetAffiliations(origin, true);
        var relevantAffiliations = allAffiliationsFromOrigin.Where(aff =>
            !string.IsNullOrEmpty(aff.to_account__v) && ootAccountIds.Contains(aff.to_account__v)).ToList();
        
        if (relevantAffiliations.Count == 0)
        {
            return accounts;
        }

        // One entry is added for each matching affiliation, so two affiliations from the origin to
        // the same account produce two entries.
        foreach (var affiliation in relevantAffiliations)
        {
            var spoofedAccountDict = StakeholderNavigatorUtils.GetSpoofedAccount(affiliation, _accountRecordTypeMap);
            if (spoofedAccountDict.Any())
            {
                accounts.Add(spoofedAccountDict);
            }
        }
        
        return accounts;
    }
}
