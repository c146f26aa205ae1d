/*
 * Answers the loadAffiliationViewData request with one root account and its affiliations. The
 * constructor reads the root id and the requested account and affiliation field names from the
 * message, and loads the record-type map once. ExecuteCommand then fetches the root account,
 * converts it and attaches the list built by GetAffiliations. Each affiliation's target account is
 * converted from a fetched record when the fetch returned it, or otherwise built from the
 * affiliation itself by GetSpoofedAccount. A missing or unknown root id gives an empty account
 * dictionary rather than an error.
 */
using System.Diagnostics;
using SeltaVo.Model;
using SeltaVo.ViewModel.SphereOfInfluence;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands;

public class SNLoadAffiliationViewDataCommand : ISNCommand
{
    public string CommandName => "loadAffiliationViewData";
    public Dictionary<string, object> Message { get; }
    
    private readonly Dictionary<string, MObjectType> _accountRecordTypeMap;

    private MessageParameters Params { get; }
    
    public SNLoadAffiliationViewDataCommand(Dictionary<string, object> message)
    {
        Message = message ?? throw new ArgumentNullException(nameof(message));
        
        Params = new MessageParameters
        {
            RootAccountId = message.GetValueOrDefault("rootAccountId")?.ToString() ?? string.Empty,
            AccountFields = ConvertToList(message.GetValueOrDefault("accountFields")),
            AffiliationFields = ConvertToList(message.GetValueOrDefault("affiliationFields"))
        };

        // Loaded once per command and shared by every ConvertAccountToDict and GetSpoofedAccount
        // call below.
        _accountRecordTypeMap = StakeholderNavigatorUtils.GetAccountRecordTypeMap();
    }

    private class MessageParameters
    {
        public string RootAccountId { get; set; } = string.Empty;
        public List<string> AccountFields { get; init; } = [];
        public List<string> AffiliationFields { get; init; } = [];
    }

    public async Task<Dictionary<string, object>> ExecuteCommand()
    {
        // When the id is empty or not found, account is null and the response carries an empty
        // account dictionary with no affiliations key.
        var account = AccountUtils.GetAccountsWithIds([Params.RootAccountId]).FirstOrDefault();
        var accountDict = new Dictionary<string, object>();
        if (account != null)
        {
            accountDict = StakeholderNavigatorUtils.ConvertAccountToDict(account, string.Empty,
                Params.AccountFields, string.Empty, _accountRecordTypeMap);
            accountDict["affiliations"] = GetAffiliations();
        }
        
        return new()
        {
            { "command", CommandName },
            { "data", new Dictionary<string, object>
                {
                    { "account", accountDict }
                }
            }
        };
    }

    /// <summary>
    /// Only values typed as IEnumerable&lt;object&gt;, such as a deserialized array, are read. A
    /// lone string or a list of value types does not match and gives an empty list. Null items and
    /// items whose text is "null" are dropped, so ["name__v", null, "null"] becomes ["name__v"].
    /// </summary>
    private List<string> ConvertToList(object obj)
    {
        const string nullString = "null";
        return obj is IEnumerable<object> list
            ? list.Where(item => item != null && item.ToString() != nullString).Select(x => x.ToString() ?? "").ToList()
            : [];
    }

    private List<Dictionary<string, object>> GetAffiliations()
    {
        var affiliations = SOI_Utils.GetAffiliations([Params.RootAccountId], true);
        
        // only show the parent or child orgs within the territories of the current user
        if (affiliations == null || affiliations.Count == 0)
        {
            return [];
        }
        
        // One batch fetch covers all target accounts; GetAffiliationInfo uses membership in this
        // map to choose between a converted record and a built account.
        var inTerrAccountMap = GetInTerrAccountMap(affiliations);
        
        // Affiliations for which GetAffiliationInfo returns null (an empty target id, or a target
        // that cannot be built) are left out, so the list can be shorter than the affiliation
        // count.
        var affiliationsList = affiliations
            .Select(a => GetAffiliationInfo(a, inTerrAccountMap))
            .Where(a => a != null)
            .Cast<Dictionary<string, object>>()
            .ToList();

        return affiliationsList;
    }

    private Dictionary<string, MAccount> GetInTerrAccountMap(List<MAffiliation> affiliations)
    {
        var toAccountIds = affiliations
            .Select(a => a.to_account__v)
            .Where(id => !string.IsNullOrEmpty(id))
            .ToList();
        
        var toAccounts = AccountUtils.GetAccountsWithIds(toAccountIds);
        // Keys are account ids; the fetched accounts must have distinct ids, because ToDictionary
        // throws on a repeated key.
        return toAccounts.ToDictionary(a => a.id, a => a);
    }

    private Dictionary<string, object>? GetAffiliationInfo(MAffiliation affiliation,
        Dictionary<string, MAccount> inTerrAccountMap)
    {
        Debug.Assert(affiliation != null, nameof(affiliation) + " != null");
        var toAccountId = affiliation.to_account__v;
        Debug.Assert(toAccountId != null, "MAffiliation.to_account__v != null");
        // Debug.Assert only runs in debug builds, so this check is what stops release builds from
        // going on with an empty id.
        if (string.IsNullOrEmpty(toAccountId))
        {
            // unlikely scenario 
            return null;
        }

        Dictionary<string, object> toAccountDict;
        int toAccountAffiliationCount;

        if (inTerrAccountMap.TryGetValue(toAccountId, out var toAccount))
        {
            // The 'to' account is in one of the current user's territories which means:
            // - we returned it with our query
            // - we can use it in hierarchy building logic
            // - we can see its affiliation count
            toAccountDict = StakeholderNavigatorUtils.ConvertAccountToDict(toAccount, string.Empty,
                Params.AccountFields, string.Empty, _accountRecordTypeMap);
            // Makes one extra GetAffiliations call for each fetched target; a null result counts
            // as 0.
            toAccountAffiliationCount = SOI_Utils.GetAffiliations([toAccountId], true)?.Count ?? 0;
        }
        else
        {
            // The 'to' account is NOT in one of the current user's territories
            toAccountDict = StakeholderNavigatorUtils.GetSpoofedAccount(affiliation, _accountRecordTypeMap);
            // An empty built account leaves nothing to show for this target, so the whole
            // affiliation is skipped.
            if (toAccountDict.Count == 0)
            {
                return null;
            }

            // No count is looked up for targets the fetch did not return; they are reported as 0.
            toAccountAffiliationCount = 0;
        }

        var affiliationFields = GetAffiliationFieldValues(affiliation);

        return new()
        {
            { "id", affiliation.id },
            { "fields", affiliationFields },
            { "toAccount", toAccountDict },
            { "toAccountAffiliationCount", toAccountAffiliationCount }
        };
    }

    /// <summary>
    /// Copies only the requested fields that have a non-null value, so absent or null fields are
    /// left out of the map rather than sent as null.
    /// </summary>
    private Dictionary<string, object> GetAffiliationFieldValues(MAffiliation affiliation)
    {
        Dictionary<string, object> result = [];
        
        foreach (var fieldName in Params.AffiliationFields)
        {
            var value = affiliation.GetValue(fieldName);
            if (value != null)
            {
                result[fieldName] = value;
            }
        }
        
        return result;
    }
}
