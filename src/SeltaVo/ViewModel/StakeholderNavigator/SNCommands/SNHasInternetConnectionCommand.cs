/*
 * Reports, beside the command name, whether any network connection is available, using
 * NetworkInterface.GetIsNetworkAvailable. That call checks local network availability, not whether
 * the internet itself can be reached.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;


namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands
{
    public class SNHasInternetConnectionCommand : ISNCommand
    {
        public string CommandName => "hasInternetConnection";
        public Dictionary<string, object> Message { get; }

        public SNHasInternetConnectionCommand(Dictionary<string, object> message)
        {
            Message = message;
        }

        /// <summary>
        /// Message is not consulted; each call reads the current network state again.
        /// </summary>
        public async Task<Dictionary<string, object>> ExecuteCommand()
        {
            bool hasInternet = NetworkInterface.GetIsNetworkAvailable();

            return new Dictionary<string, object>
            {
                { "command", CommandName },
                { "data", new Dictionary<string, object>
                    {
                        { "hasInternetConnection", hasInternet }
                    }
                }
            };
        }
    }
}
