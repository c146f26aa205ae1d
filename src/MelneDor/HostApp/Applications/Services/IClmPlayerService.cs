/*
 * Extends IClmPlayerServiceCommon to launch and manage CLM player windows for presentations, both
 * locally and for remote sharing. Besides launching, it checks for unsaved changes, records viewed
 * slides, resets and clears player info, tracks sharing per presentation id, and moves an open
 * player to a slide. It also prepares a window handle for a remote meeting share and exposes the
 * media library window.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.ViewModels;


namespace MelneDor.HostApp.Applications.Services {
    public interface IClmPlayerService : IClmPlayerServiceCommon {
        ClmPlayerInfo SingleWindowCurrentlyOpenClmPlayerInfo { get;}
        bool HasAnyOpenClmPlayer { get; }
        /// <summary>
        /// Fire-and-forget local launch that takes a setChanged flag. Both overloads pass the
        /// chosen presentation together with the full presentation list and its key messages.
        /// </summary>
        void LaunchClmPlayer(IMediaLibraryClmPresentationViewModel pres, IEnumerable<IMediaLibraryClmPresentationViewModel> presentations,
                                IEnumerable<LogicalKeyMessage> keyMessages, bool setChanged = false,
                                ClmPlayerEditMode initialEditMode = ClmPlayerEditMode.None);
        /// <summary>
        /// Overload that opens at a go-to-slide target and returns a bool result instead of
        /// nothing.
        /// </summary>
        bool LaunchClmPlayer(IMediaLibraryClmPresentationViewModel pres, IEnumerable<IMediaLibraryClmPresentationViewModel> presentations,
                         IEnumerable<LogicalKeyMessage> keyMessages, GoToSlideParameters goToSlideParameters,
                         ClmPlayerEditMode initialEditMode = ClmPlayerEditMode.None);
        /// <summary>
        /// Remote launch is asynchronous and also receives the send-presentation view model that
        /// drives the share.
        /// </summary>
        Task<bool> LaunchRemoteClmPlayer(IMediaLibraryClmPresentationViewModel pres, IEnumerable<LogicalKeyMessage> keyMessages, ISendPresentationVM sendPresentationVM, GoToSlideParameters goToSlideParameters);
        void CloseOrDisableClmPlayer(IMediaLibraryClmPresentationViewModel pres);
        // Returns true if there are any unsaved changes in any clm player, false, otherwise
        Task<bool> CheckForUnsavedChanges(bool isAppQuitting, bool hideCancel);
        Task RecordSlidesViewed();
        void Reset();
        void CleanupPlayerInfo();
        bool IsSharing(string presentationId);
        bool IsUniqueName(string presName);
        void ScreenSharingChanged(bool isSharing);
        Task<bool> PreparePresentationForRemoteMeetingShare(System.IntPtr windowId);
        Task ClmPlayerGoToSlide(IMediaLibraryClmPresentationViewModel selectedPresentation, string keyMsgMediaFileName);
        void MakeUnavailable4Call(IMediaLibraryClmPresentationViewModel selectedPresentation);
        WindowBase MediaLibraryWindow { get; }
    }
}
