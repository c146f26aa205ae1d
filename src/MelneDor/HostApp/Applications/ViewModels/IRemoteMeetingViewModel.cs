/*
 * Remote meeting screen contract: show or hide a connecting spinner, show error, lost-network or
 * sharing-disabled messages, clear the error, and a settable join flag.
 */
using Tortenex.CrmDesktop.Common.Interfaces;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public interface IRemoteMeetingViewModel:IViewModel
    {
        void ShowConnectingSpinner();
        void HideConnectingSpinner();
        void ShowErrorMessage(string result);
        void ShowLostNetworkMessage();
        void ShowSharingDisabledMessage();
        void CleanErrorMessage();
        bool IsJoin { get; set; }
    }
}
