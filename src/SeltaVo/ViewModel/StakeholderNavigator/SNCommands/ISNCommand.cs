namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands;

/// <summary>
/// A command that the stakeholder map sends to the client: SNCommandFactory picks the handler by the
/// message's "command" name, and the handler's reply goes back to the map.
/// </summary>
public interface ISNCommand
{
    /// <summary>The wire name of the command, echoed under "command" in the reply.</summary>
    string CommandName { get; }

    /// <summary>The message the map sent.</summary>
    Dictionary<string, object> Message { get; }

    /// <summary>Runs the command and returns the reply for the map.</summary>
    Task<Dictionary<string, object>> ExecuteCommand();
}
