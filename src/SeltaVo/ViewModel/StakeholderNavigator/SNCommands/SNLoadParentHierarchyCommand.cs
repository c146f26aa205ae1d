/*
 * Moves the hierarchy view one level up from a child account. The child's primary parent becomes
 * the new graph root and is expanded ChildSearchDepth level down. A lookup of the parent's own
 * primary parent tells the caller whether more levels exist above. Failures return a dictionary
 * holding only an error text, with no command or data keys.
 */
namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands;

public class SNLoadParentHierarchyCommand : ISNCommand
{
    public string CommandName => "loadParentHierarchy";
    public string ChildId { get; set; }
    public Dictionary<string, object> Message { get; private set; }
    
    private const int ChildSearchDepth = 1;
    
    public SNLoadParentHierarchyCommand(Dictionary<string, object> messages)
    {
        Message = messages;
        
        // A missing key gives an empty string and a non-string value gives null; both fail the
        // whitespace check in ExecuteCommand.
        ChildId = messages.TryGetValue("childId", out var childId) ? childId as string : string.Empty;
    }
    
    public async Task<Dictionary<string, object>> ExecuteCommand()
    {
        var returnObject = new Dictionary<string, object>();
        
        if (string.IsNullOrWhiteSpace(ChildId))
        {
            returnObject["error"] = "invalid or missing childId parameter";
            return returnObject;
        }
        
        var primaryParent = StakeholderNavigatorUtils.GetPrimaryParent(ChildId);
        if (primaryParent == null)
        {
            returnObject["error"] = "account with ID " + ChildId + " does not have a valid parent";
            return returnObject;
        }

        var parentId = primaryParent.parent_account__v;
        var primaryGrandParent = StakeholderNavigatorUtils.GetPrimaryParent(parentId);

        var accessLimitTriggered = 0;
        var newHierarchy = StakeholderNavigatorUtils.PopulateHierarchy(new(), [parentId], 0, ChildSearchDepth, ref accessLimitTriggered);

        returnObject["command"] = CommandName;
        // rootAccounts keeps the child id while newGraphRoot names the parent, so the caller can
        // relate the old root to the new one.
        returnObject["data"] = new Dictionary<string, object>()
        {
            { "depth", ChildSearchDepth },
            { "hierarchy", newHierarchy },
            { "newGraphRoot", parentId ?? string.Empty },
            { "rootAccounts", new List<string>{ ChildId } }, 
            { "rootHasUnloadedParent", primaryGrandParent != null },
            { "queryLimitTriggered", accessLimitTriggered >= StakeholderNavigatorUtils.MaxNumberAccountsInHierarchy }
        };
        
        return returnObject;
    }
}
