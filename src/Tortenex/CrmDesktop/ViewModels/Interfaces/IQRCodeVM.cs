/*
 * Contract for the QR code view model: Init takes share properties and a short link, and labels,
 * the QR code URL and a close command feed the view.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using MelneDor.Common.Applications.Services;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    public interface IQRCodeVM
    {
        void Init(IShareProperties presProps, string shortLink);
        /// <summary>
        /// Close returns an awaitable Task, while OnClose returns nothing to await.
        /// </summary>
        Task Close();
        void OnClose();

        string MainLabel { get; }
        string PresNameLabel { get; }
        string QRCodeURL { get; }
        string CloseLabel { get; }
        ICommand CloseCommand { get; }
    }
}
