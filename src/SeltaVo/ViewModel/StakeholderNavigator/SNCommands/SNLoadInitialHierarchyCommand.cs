/*
 * Builds the first view of the account hierarchy below a root id taken from the message. It fills
 * one layer of children, and fills a second layer only when the first has fewer than
 * MaxNumberFirstLayerAccounts entries. Both passes share one counter through ref, and that counter
 * decides queryLimitTriggered.
 */
using SeltaVo.Model;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands;

public class SNLoadInitialHierarchyCommand : ISNCommand
{
    public string CommandName => "loadInitialHierarchy";
    public Dictionary<string, object> Message { get; }
    
    /// <summary>
    /// Temporary until we recursively get for all first-layer child accounts, data tooLarge is thrown (>20MB).
    /// </summary>
    private const int MaxNumberFirstLayerAccounts = 500;
    
    private MAccount _account;
    private readonly string _rootId;
    
    public SNLoadInitialHierarchyCommand(Dictionary<string, object> message, MAccount account)
    {
        Message = message;
        _account = account;

        // A missing key gives an empty id and a non-string value gives null; ExecuteCommand
        // rejects both with the invalid-parameters response.
        _rootId = message.TryGetValue("rootId", out var id) ? id as string : string.Empty;
    }
    
    public async Task<Dictionary<string, object>> ExecuteCommand()
    {
        if (string.IsNullOrWhiteSpace(_rootId))
        {
            return StakeholderNavigatorUtils.InvalidParametersResponse;
        }
        
        var primaryParent = StakeholderNavigatorUtils.GetPrimaryParent(_rootId);
        var accessLimitTriggered = 0;

        var i = 1; 
        var hierarchy = StakeholderNavigatorUtils.PopulateHierarchy(new(), [_rootId], 0, i, ref accessLimitTriggered);

        // The root's entry is expected to be its list of child ids. Anything else counts as no
        // children, and an empty list still passes the size test below.
        var firstDataLayerChildAccounts =
            hierarchy.TryGetValue(_rootId, out var accounts) && accounts is List<string> a
                ? a : [];
        
        if (firstDataLayerChildAccounts.Count < MaxNumberFirstLayerAccounts)
        {
            hierarchy = StakeholderNavigatorUtils.PopulateHierarchy(hierarchy, firstDataLayerChildAccounts, 1, 2,
                ref accessLimitTriggered);
            // Depth becomes 2 only here: a root with 120 children reports 2, and one with 500 or
            // more reports 1.
            i++;
        }

        return new()
        {
            { "command", CommandName },
            { "data", new Dictionary<string, object>{
                { "depth", i },
                { "hierarchy", hierarchy },
                { "rootAccounts", new List<string> { _rootId } },
                { "rootHasUnloadedParent", primaryParent != null },
                { "queryLimitTriggered", accessLimitTriggered >= StakeholderNavigatorUtils.MaxNumberAccountsInHierarchy }
            }}
        };
    }
}
