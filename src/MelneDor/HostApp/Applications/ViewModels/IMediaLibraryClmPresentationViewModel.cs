/*
 * View model for one presentation in the media library. It exposes the presentation's identity,
 * status and labels, its download state and key message lists, and the commands its row or tile
 * binds to. Further members cover search matching with bolded text runs and match points,
 * favorites and last-opened tracking, and flags that show or hide actions. Sub-presentations and
 * shared resource key messages sit beside its own key messages. Callers such as the media library
 * service call IsAllKeyMessagesDownloaded across all presentations to decide the download-all
 * button state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DynamicData.Binding;
using MelneDor.Common.Applications.Models;
using Tortenex.CrmDesktop.ViewModels.Features;
using MelneDor.Common.Applications.Services;
using MelneDor.HostApp.Applications.Downloads;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Utils;
using Tortenex.CrmDesktop.Views.Interfaces;
using MediaType = Tortenex.CrmDesktop.Common.Features.MediaType;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using ClmPlayer.Utils;

namespace MelneDor.HostApp.Applications.ViewModels {
    public interface IMediaLibraryClmPresentationViewModel {
        LogicalPresentation Presentation { get; }
        IList<LogicalPresentationSlide> Slides { get; }
        string PresId { get; }
        string Name { get; }
        string Product { get; }
        string SearchValue { get; }
        string ThumbnailPath { get; }
        /// <summary>
        /// Status and StatusLabel are settable from outside, unlike ApprovedStatusLabel.
        /// </summary>
        PresentationStatus Status { get; set; }
        string ApprovedStatusLabel { get; }
        string StatusLabel { get; set; }
        string DownloadButtonLabel { get; }
        /// <summary>
        /// Download state flags that DownloadButtonLabel, IsDownloadButtonEnabled and the download
        /// command are read alongside.
        /// </summary>
        bool IsDownloaded { get; }
        bool IsDownloading { get; }
        bool IsError { get; }
        bool IsSearchResult { get; set; }
        bool IsSelected { get; set;}
        bool IsAllowedByCall { get; }
        bool IsApproved { get; }
        bool IsEditPresentationVisible { get; }
        bool IsDuplicatePresentationVisible { get; }
        bool IsDeletePresentationVisible { get; }
        bool IsOpenPresentationVisible { get; }
        bool IsStartSlideshowVisible { get; }
        /// <summary>
        /// Settable marker paired with TriggerInitialStatusLoad, so callers can tell whether the
        /// first status load has already been requested.
        /// </summary>
        bool HasInitialStatusLoadBeenTriggered { get; set; }
        /// <summary>
        /// Three separate key message lists: the presentation's own, its sub-presentations', and
        /// the shared resources used by those sub-presentations.
        /// </summary>
        IList<LogicalKeyMessage> KeyMessages { get; }
        IList<LogicalKeyMessage> SubPresKeyMessages { get; }
        IList<LogicalKeyMessage> SubPresSharedResourceKeyMessages { get; }
        ICommand DownloadPresentationCommand { get; }
        ICommand ToggleIsFavorite { get; }
        ICommand MoreCommand { get; }
        ICommand OnUnloadedCommand { get;  }
        ICommand OnDoubleClickCommand { get; }
        ICommand EditPresentationCommand { get; }
        /// <summary>
        /// Typed to the concrete MediaLibraryClmPresentationViewModel class, not to this interface.
        /// </summary>
        IList<MediaLibraryClmPresentationViewModel> SubPresentations { get; set; }
        IList<LogicalKeyMessage> SharedResourceKeyMsgs { get; set;}
        bool HasSubPres { get; }
        void TriggerInitialStatusLoad();
        /// <summary>
        /// Returns download info only for key messages that need updating, as a lazy sequence.
        /// GetKeyMessageDownloadInfos further down returns a list instead.
        /// </summary>
        IEnumerable<KeyMessageDownloadInfo> GetKeyMessagesNeedingUpdate();
        bool IsKeyMessageDownloaded(LogicalKeyMessage keyMsg);
        void CleanUp();
        bool IsAllKeyMessagesUpToDate();
        bool IsAllKeyMessagesDownloaded();
        /// <summary>
        /// The optional flag defaults to false. The name refers to showing an error when a download
        /// has not finished.
        /// </summary>
        void UpdateDownloadStatus(bool forceShowErrorAtEndIfNotFinishDownload = false);
        IList<LogicalKeyMessage> GetAllKeyMessages();
        /// <summary>
        /// Search inputs: UpdateSearchResult takes the raw text, and ExecuteSearch takes the text
        /// plus its split terms. Both feed IsSearchResult, MatchPoints and the bolded text runs.
        /// </summary>
        void UpdateSearchResult(string searchText);
        bool HasThumb { get; set; }
        Tortenex.CrmDesktop.Common.Features.MediaType MediaType { get; }
        bool IsFavorite { get; }
        DateTime? LastOpened { get; }
        int NotificationCount { get; set; }
        string LastOpenedFormated { get; }
        bool IsStatusColumnEnabled { get; set; }
        bool ShowApprovedStatus { get; }
        ObservableCollectionExtended<ITextRun> NameSearchBoldedTextRuns { get; }
        ObservableCollectionExtended<ITextRun> ProductSearchBoldedTextRuns { get; }
        DateTime PresLastModifiedDate { get; }
        List<string> KeyWords { get; }
        bool IsHidden { get; }
        bool IsDownloadButtonEnabled { get; }
        bool HasDownloadStatusBeenUpdated { get; }
        void RefreshLastOpenedDate();
        void ExecuteSearch(string searchText, IEnumerable<string> splitSearchText);
        PlayerType OpenWith { get;  }
        bool ShowPowerPointIcon { get; }
        bool ShowWebsiteIcon { get; }
        List<KeyMessageDownloadInfo> GetKeyMessageDownloadInfos();
        void ClearSearchResult();
        string AutomationNameDownloadButton { get; set; }
        string AutomationIdDownloadButton { get; set; }
        void RefreshStatusLabel();
        void SetIndex(string presDataIndex, string keyMsgData);
        void StatusChanged();
        void UpdateLabelText();
        /// <summary>
        /// Favorite and unfavorite actions, plus an explicit notification for IsFavorite bindings.
        /// </summary>
        void FavoritePresentation();
        void UnFavoritePresentation();
        void NotifyFavoriteStatusChanged();
        /// <summary>
        /// Refreshes custom presentation data, either for this presentation or for a given
        /// presentation id.
        /// </summary>
        void RefreshCustomPresentation();
        void RefreshCustomPresentation(string presId);
        double MatchPoints { get;  }
        bool IsEnhancedSearchTestingEnabled { get;  set; }
        bool IsCustom { get; }
        bool IsSendPresentationEnabled { get; }
        IShareProperties SendPresentationProps { get; }
        /// <summary>
        /// Settable per-presentation cache of dynamic column data keyed by string, matching what
        /// IAdminDefinedColumnsService.GetDynamicData returns for a field.
        /// </summary>
        Dictionary<string, DynamicFieldData> DynamicDataCache { get; set; }
        bool IsRowHovered { get; set; }
        bool IsToggleFavoriteVisible { get; }
        bool IsGridViewFavoriteEnabled { get; }
        bool IsTraining { get; }
        bool IsWebsitePresentation { get; }
        bool IsPowerPointPresentation { get; }
        /// <summary>
        /// Returns the copy through an out parameter rather than a return value.
        /// </summary>
        void Clone(out IMediaLibraryClmPresentationViewModel vmClonePres);
    }
}
