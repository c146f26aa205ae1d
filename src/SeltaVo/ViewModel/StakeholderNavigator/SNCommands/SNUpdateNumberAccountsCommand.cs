/*
 * Accepts an updateNumberAccounts message and keeps it in Message. ExecuteCommand never reads the
 * message and returns a new empty dictionary, so the response has no content.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands
{
    public class SNUpdateNumberAccountsCommand : ISNCommand
    {
        public string CommandName => "updateNumberAccounts";
        public Dictionary<string, object> Message { get; }

        public SNUpdateNumberAccountsCommand(Dictionary<string, object> message)
        {
            Message = message;
        }

        public async Task<Dictionary<string, object>> ExecuteCommand()
        {
            // This function is effectively a no-op
            return new Dictionary<string, object>();
        }
    }
}
