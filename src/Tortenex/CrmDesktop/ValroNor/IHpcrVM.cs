/*
 * Declares what GetActiveHpcrVM hands to navigation: current call identifiers, the MSTeams auth
 * entry point and commands, and async actions for switching to MSTeams and showing the failed-auth
 * dialog.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.ValroNor
{
    public interface IHpcrVM
    {
        string CurrentCallId { get; }
        
        string CurrentCallMobileId { get; }
        
        MSAuthEntryPoint MSAuthEntryPoint { get; }

        ICommand CommandMeetNowMSTeams { get; }

        ICommand CommandScheduleMSTeams { get; }

        Task SwitchToMSTeamsAsync();

        Task ShowFailedMSAuthDialog();

        bool SignalCLMEnded();
    }
}
