/*
 * Declares the view model that runs a presentation share. It takes a window container to report
 * through, shares one or many share-property sets, and holds three child view models with matching
 * open flags. OnModalClose and CleanUp round out the flow.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels.Models;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    public interface ISendPresentationVM
    {
        /// <summary>
        /// Hands over the ISendPresentationWindowContainer, which offers
        /// CloseSendPresentationWindow with a cancelled flag plus the error and prompt dialogs.
        /// </summary>
        void InitParentWindowContainer(ISendPresentationWindowContainer sendPresentationWindowContainer);

        /// <summary>
        /// Accepts a single share-property set or, in the next overload, many; caller defaults to
        /// null, so a share can be started without an IShareCaller.
        /// </summary>
        Task Share(IShareProperties shareProps, IShareCaller? caller = null);
        Task Share(IEnumerable<IShareProperties> shareProps, IShareCaller? caller = null);

        /// <summary>
        /// These three open flags mirror by name the account selector, share presentation and QR
        /// code child view models declared below.
        /// </summary>
        bool IsAccountSelectorOpen { get; set; }
        bool IsSharePresentationOpen { get; set; }
        bool IsQRCodeOpen { get; set; }

        IAccountSelectorVM AccountSelectorControlVM { get; }
        ISharePresentationVM SharePresentationControlVM { get; }
        IQRCodeVM QRCodeControlVM { get; }

        Task OnModalClose(SendPresentationOpenNext openNext);

        void CleanUp();
    }

    public interface ISendPresentationWindowContainer 
    {
        void CloseSendPresentationWindow(bool isCancelled);

        void ShowError(string title, string message, string okButton, DialogSize dialogSize = default);
        Task<bool> ShowPrompt(string title, string message, string okButton, string cancelButton, DialogSize dialogSize = default);
    }
}
