/*
 * Answers a ping by returning the incoming message unchanged, with no command or data wrapper.
 */
namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands;

public sealed class SNPingCommand : ISNCommand
{
    public string CommandName => "ping";
    public Dictionary<string, object> Message { get; }

    public SNPingCommand(Dictionary<string, object> message)
    {
        Message = message;
    }

    public async Task<Dictionary<string, object>> ExecuteCommand()
    {
        return Message; // ping
    }
}
