/*
 * Wraps one open presentation player together with the media library view model it was opened
 * from. The player is one of four kinds: a container page holding a local player, a remote player
 * controller, a PPT player or a website player. Each constructor sets one kind and leaves the
 * others null. The queries and commands then probe the kinds in a fixed order and act on whichever
 * are set, so callers can handle any player through this one object.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;
using MelneDor.HostApp.Applications.ViewModels;

namespace MelneDor.HostApp.Applications.Services;

public class ClmPlayerInfo
{
    public IMediaLibraryClmPresentationViewModel? MediaLibraryPresentationViewModel { get; set; }

    public MelneDor.HostApp.Applications.ViewModels.Interfaces.IClmPlayerContainerPageVM? ClmPlayerContainerPageVM 
    { 
        get;
        set;
    }

    /// <summary>
    /// Derived on every read from the container page, so it is null when there is no container page
    /// or the page holds no ClmPlayerVM; every check below that tests ClmPlayer is then skipped.
    /// </summary>
    public ClmPlayer.Interfaces.IVMClmPlayer? ClmPlayer => ClmPlayerContainerPageVM?.ClmPlayerVM;
    public ClmPlayer.Controllers.RemoteClmPlayerController? RemoteClmPlayer
    { 
        get;
        set;
    }

    public ClmPlayerPPT.ClmPlayerPPTApp? ClmPlayerPPT
    { 
        get;
        set;
    }

    public ClmPlayer.WebsitePresentation.WebsitePresentationPlayer? ClmPlayerWebsite
    { 
        get;
        set;
    }

    public Dictionary<string, int> MediaTypesViewed = new();

    /// <summary>
    /// Used for a local player. The remote, PPT and website properties stay null, so IsEmpty and
    /// the dispatch below depend on the container page exposing a ClmPlayerVM.
    /// </summary>
    public ClmPlayerInfo(IMediaLibraryClmPresentationViewModel mediaLibraryPresentationViewModel,
        MelneDor.HostApp.Applications.ViewModels.Interfaces.IClmPlayerContainerPageVM clmPlayerContainerVM)
    {
        MediaLibraryPresentationViewModel = mediaLibraryPresentationViewModel;
        ClmPlayerContainerPageVM = clmPlayerContainerVM;
    }

    public ClmPlayerInfo(IMediaLibraryClmPresentationViewModel mediaLibraryPresentationViewModel,
        ClmPlayer.Controllers.RemoteClmPlayerController remoteClmPlayer)
    {
        MediaLibraryPresentationViewModel = mediaLibraryPresentationViewModel;
        RemoteClmPlayer = remoteClmPlayer;
    }

    public ClmPlayerInfo(IMediaLibraryClmPresentationViewModel mediaLibraryPresentationViewModel,
        ClmPlayerPPT.ClmPlayerPPTApp clmPlayerPPT)
    {
        MediaLibraryPresentationViewModel = mediaLibraryPresentationViewModel;
        ClmPlayerPPT = clmPlayerPPT;
    }

    public ClmPlayerInfo(IMediaLibraryClmPresentationViewModel mediaLibraryPresentationViewModel,
        ClmPlayer.WebsitePresentation.WebsitePresentationPlayer websitePlayer)
    {
        MediaLibraryPresentationViewModel = mediaLibraryPresentationViewModel;
        ClmPlayerWebsite = websitePlayer;
    }

    /// <summary>
    /// When isRemoteClm is true only the remote player is asked, and a missing remote player gives
    /// null with no fallback. Otherwise the local, PPT and website players are tried in that order
    /// and the first one that is set supplies the tracker.
    /// </summary>
    public ClmPlayer.Utils.IKeyMessageTracker? GetKeyMessageTracker(bool isRemoteClm)
    {
        if (isRemoteClm)
        {
            return RemoteClmPlayer?.GetKeyMessageTracker();
        }
        else if (ClmPlayer != null)
        {
            return ClmPlayer.GetKeyMessageTracker();
        }
        else if (ClmPlayerPPT != null)
        {
            return ClmPlayerPPT.GetKeyMessageTracker();
        }
        else if (ClmPlayerWebsite != null)
        {
            return ClmPlayerWebsite.GetKeyMessageTracker();
        }
        return null;
    }

    /// <summary>
    /// The remote player takes precedence. If RemoteClmPlayer is set but its VMRemoteClmPlayer is
    /// null, the result is null even when another player is also set.
    /// </summary>
    public LogicalPresentation? Presentation =>
        RemoteClmPlayer != null ? RemoteClmPlayer.VMRemoteClmPlayer?.Pres :
        ClmPlayer != null ? ClmPlayer.Pres :
        ClmPlayerPPT != null ? ClmPlayerPPT.Presentation :
        ClmPlayerWebsite != null ? ClmPlayerWebsite.Presentation :
        null;

    public LogicalPresentation? FindPresentation
    {
        get
        {
            // The find-presentation player is checked before the present-mode one. A visible flag
            // with a null view model falls through to the next check rather than returning.
            if (ClmPlayerContainerPageVM?.IsFindPresentationClmPlayerVisible == true)
            {
                var clm = ClmPlayerContainerPageVM.FindPresentationClmPlayerVM;
                if (clm != null)
                {
                    return clm.Pres;
                }
            }
            if (ClmPlayerContainerPageVM?.IsPresentModeFindPresentationClmPlayerVisible == true)
            {
                var clm = ClmPlayerContainerPageVM.PresentModeFindPresentationClmPlayerVM;
                if (clm != null)
                {
                    return clm.Pres;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Only the local player can report unsaved changes; with any other kind of player, or none,
    /// this is false.
    /// </summary>
    public bool IsTherePendingUnsavedChanges =>
        ClmPlayer != null &&
        ClmPlayer.HasChanges;

    /// <summary>
    /// A container page whose ClmPlayerVM is null still counts as empty, because only ClmPlayer is
    /// tested and not ClmPlayerContainerPageVM.
    /// </summary>
    public bool IsEmpty => ClmPlayer == null && ClmPlayerPPT == null && RemoteClmPlayer == null && ClmPlayerWebsite == null;

    /// <summary>
    /// Returns true at the first of four checks that matches: a remote modal, a full-screen popup
    /// on the container page, a popup inside an open presenter view, and a PPT modal.
    /// </summary>
    public bool HasModalPromptOpen
    {
        get
        {
            if (RemoteClmPlayer?.IsShowingModalOrPrompt == true)
            {
                return true;
            }

            if (ClmPlayerContainerPageVM?.IsAnyFullScreenPopupOpen == true)
            {
                return true;
            }

            // The property pattern fails when PresenterView or its PresenterViewVM is null, so no
            // null checks are needed here.
            if (ClmPlayerContainerPageVM?.ClmPlayerVM is { PresenterView: { IsOpen: true, PresenterViewVM.IsAnyPopupOpen: true } })
            {
                return true;
            }

            if (ClmPlayerPPT?.IsShowingModalOrPrompt == true)
            {
                return true;
            }

            return false;
        }
    }

    public bool IsShowingAccountSelector()
    {
        // Resolved from the service locator on every call rather than held in a field.
        var companionService = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMediaLibraryRootVMCommon>();
        // ClmPlayerContainerPageVM is null for remote, PowerPoint and website players; no
        // account selector is reported for them.
        bool ret = ClmPlayerContainerPageVM != null && companionService.IsAccountSelectorRelatedModal(ClmPlayerContainerPageVM.ModalVM);
        if (!ret)
        {
            // Reached only when the main modal is not an account selector. The presenter view's
            // own modal is checked, but only while that view is open.
            if (ClmPlayerContainerPageVM?.ClmPlayerVM?.PresenterView is { IsOpen: true } presenterView)
            {
                if (presenterView.PresenterViewVM is { } vm)
                {
                    return companionService.IsAccountSelectorRelatedModal(vm.ModalVM);
                }
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// Closes every player that is set, not just the first one. preventMediaLibraryNavigation only
    /// reaches the local player.
    /// </summary>
    public void Close(bool preventMediaLibraryNavigation = false)
    {
        RemoteClmPlayer?.Close();
        ClmPlayerContainerPageVM?.ClmPlayerVM?.CloseClmPlayer(preventMediaLibraryNavigation);
        ClmPlayerPPT?.Close();
        ClmPlayerWebsite?.Close();
    }

    /// <summary>
    /// Precedence is remote, then local, then PPT; there is no branch for the website player.
    /// </summary>
    public void Activate()
    {
        if (RemoteClmPlayer is { } remote)
        {
            remote?.Activate();
        }
        else if (ClmPlayer is { } player)
        {
            // When the open presenter view shows a popup, that view is brought forward instead of
            // activating the main player window.
            if (player.PresenterView is { IsOpen: true, PresenterViewVM.IsAnyPopupOpen: true } presenterView)
            {
                presenterView.BringToFront();
            }
            else
            {
                player.Activate();
            }
        }
        else if (ClmPlayerPPT is { } ppt)
        {
            ppt.Activate();
        }
    }
    /// <summary>
    /// Only the remote player and the container page are consulted; the PPT and website players do
    /// not affect the result.
    /// </summary>
    public bool IsShowingAnyPopupInPresentMode()
    {
        return (RemoteClmPlayer?.IsShowingModalOrPrompt == true ||
            ClmPlayerContainerPageVM?.IsShowingAnyPopupInPresentMode == true) ? true : false;
    }
}
