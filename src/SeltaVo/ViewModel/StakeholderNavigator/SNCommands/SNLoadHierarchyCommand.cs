/*
 * Parses parentId and ids from a client message in the constructor, then ExecuteCommand populates
 * one level of children below parentId through the shared hierarchy utility and replies with that
 * hierarchy. The ids are not used in the lookup and are only echoed back as root accounts. A
 * missing parentId becomes an empty string and is passed on as it is.
 */
using SeltaVo.Model;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands;

/// <summary>
/// Handles "loadHierarchy": expands one level of children below parentId.
/// </summary>
public class SNLoadHierarchyCommand : ISNCommand
{
    public string CommandName => "loadHierarchy";
    public Dictionary<string, object> Message { get; }
    private MessageParameters Params { get; }

    public SNLoadHierarchyCommand(Dictionary<string, object> message)
    {
        // Only a null message throws. Missing keys just give empty values.
        Message = message ?? throw new ArgumentNullException(nameof(message));
        
        Params = new MessageParameters
        {
            ParentId = message.GetValueOrDefault("parentId")?.ToString() ?? string.Empty,
            Ids = ConvertToList(message.GetValueOrDefault("ids"))
        };
    }
    
    private class MessageParameters
    {
        public string ParentId { get; set; } = string.Empty;
        public List<string> Ids { get; init; } = [];
    }
    
    public async Task<Dictionary<string, object>> ExecuteCommand()
    {
        var i = 1;
        // Once this count reaches MaxNumberAccountsInHierarchy, the reply sets
        // queryLimitTriggered.
        var accessLimitTriggered = 0;
        // The depth is fixed at 1, so the reply reports depth 1. The counter is passed by ref so
        // that PopulateHierarchy can add its query count to it.
        var hierarchy = StakeholderNavigatorUtils.PopulateHierarchy(new(), [Params.ParentId], 0, i, ref accessLimitTriggered);
        
        // rootHasUnloadedParent is always false because this command never looks up parents.
        return new () {
            { "command", CommandName },
            { "data", new Dictionary<string, object>{
                { "depth", i },
                { "hierarchy", hierarchy },
                { "rootAccounts", Params.Ids },
                { "rootHasUnloadedParent", false },
                { "parentId", Params.ParentId },
                { "queryLimitTriggered", accessLimitTriggered >= StakeholderNavigatorUtils.MaxNumberAccountsInHierarchy }
            }}
        };
    }
    
    private List<string> ConvertToList(object obj)
    {
        const string nullString = "null";
        // Any non-array value gives an empty list. For example, ["x", null, 7] gives ["x", "7"].
        return obj is IEnumerable<object> list
            ? list.Where(item => item != null && item.ToString() != nullString).Select(x => x.ToString() ?? "").ToList()
            : [];
    }
}
