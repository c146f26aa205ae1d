using MelneDor.Common.Applications.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Services
{
    public interface IDialogServiceVM : IDialogService, IService
    {
        /// <summary>
        /// Returns the viewModel being presented to the user to allow the caller to set up 
        /// the completed even handler to listen for a response from the user.
        /// </summary>
        IUserPromptVM ShowDialog(string title, string message, string yesButtonTitle, string noButtonTitle, bool singleDialogAtAnyTime = false, double? height = null);
    }
}
