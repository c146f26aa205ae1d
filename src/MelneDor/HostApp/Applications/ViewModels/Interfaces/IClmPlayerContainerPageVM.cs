/*
 * Contract for the page that hosts CLM players. It holds a main player, a find-presentation player
 * with its own media library root, a present-mode find-presentation player and a full-screen popup
 * player. Flags report which of these are visible, along with modal, grayed-out and blurred-out
 * overlays. The two Open methods take a player view model that has already been built, and
 * OnCloseClmPlayer, OnCloseFindPresentationClmPlayer and CleanUpClmPlayer are the matching entry
 * points for closing and cleaning up.
 */
using Tortenex.CrmDesktop.Common.Interfaces;

namespace MelneDor.HostApp.Applications.ViewModels.Interfaces
{
    public interface IClmPlayerContainerPageVM
    {
        ClmPlayer.Interfaces.IVMClmPlayer ClmPlayerVM { get; }
        ClmPlayer.Interfaces.IVMClmPlayer FindPresentationClmPlayerVM { get; }
        IMediaLibraryRootVM FindPresentationMediaLibraryRootVM { get; }

        bool IsFindPresentationVisible { get; set; }
        bool IsFindPresentationClmPlayerVisible { get; }
        double FindPresentationPaneMinimumWidth { get; }

        bool IsFullScreenGrayedOutPopupOpen { get; }
        bool IsFullScreenBlurredOutPopupOpen { get;  }

        Microsoft.UI.Xaml.Media.ImageSource FullScreenBlurredOutPopupBackground { get;  }

        ClmPlayer.Interfaces.IVMClmPlayer FullScreenPopupVM { get; }

        bool IsPresentModeFindPresentationOpen { get; }

        ClmPlayer.Interfaces.IVMClmPlayer PresentModeFindPresentationClmPlayerVM { get; }

        bool IsPresentModeFindPresentationClmPlayerVisible { get; }
        bool IsAnyFullScreenPopupOpen { get; }

        bool IsShowingModalOrPrompt { get; }

        IModalVM ModalVM { get; }

        bool IsShowingAnyPopupInPresentMode { get; }

        void OnCloseClmPlayer();

        void OnCloseFindPresentationClmPlayer();

        void Init();

        void OpenFindPresentationClmPlayer(ClmPlayer.Interfaces.IVMClmPlayer vmClmPlayer);
        void OpenPresentModeFindPresentationClmPlayer(ClmPlayer.Interfaces.IVMClmPlayer vmClmPlayer);

        void CleanUpClmPlayer();
    }
}
