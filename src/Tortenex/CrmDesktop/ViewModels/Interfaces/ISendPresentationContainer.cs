/*
 * Defines how the send-presentation flow talks to its hosts. An enum names what should follow a
 * closed modal. The parent container carries a user-closing event and an open-state callback, and
 * the other container receives modal closes. Both offer the same error and prompt dialog calls,
 * with DialogSize falling back to its default value.
 */
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    /// <summary>
    /// Passed to OnModalClose to say what follows a closed modal, from Cancel or Error to opening
    /// the ShareModal, QRCodeModal, RemoteClm or RemoteClmJoinInfo steps.
    /// </summary>
    public enum SendPresentationOpenNext
    {
        Cancel,
        Error,
        Nothing,
        ShareModal,
        QRCodeModal,
        Close,
        RemoteClm,
        RemoteClmJoinInfo
    }

    public interface ISendPresentationParentContainer
    {
        event System.EventHandler SendPresentationParentContainer_UserTriggeredClosingEvent;

        void OnSendPresentationOpen(bool isOpen);

        void ShowError(string title, string message, string okButton, DialogSize dialogSize = default);
        Task<bool> ShowPrompt(string title, string message, string okButton, string cancelButton, DialogSize dialogSize = default);
    }

    /// <summary>
    /// Receives OnModalClose with a SendPresentationOpenNext value; ShowPrompt returns its answer
    /// as an awaited bool.
    /// </summary>
    public interface ISendPresentationContainer
    {
        Task OnModalClose(SendPresentationOpenNext openNext);

        void ShowError(string title, string message, string okButton, DialogSize dialogSize = default);
        Task<bool> ShowPrompt(string title, string message, string okButton, string cancelButton, DialogSize dialogSize = default);
    }
}
