/*
 * Contract for the main media library screen. It covers localized header and status labels; the
 * full Presentations list, the read-only FinalPresentations view and the current selection; state
 * for sync, merge, background sync and download; sort settings and view mode; visibility flags for
 * actions such as download, send, duplicate, edit and delete; find-presentation modes; and opening
 * presentations in normal or present mode. It also has an AI area with conversations, agent rules
 * and their commands. Selection changes come in through OnSelectedPresentationsChanged and
 * UpdateSelectedPresentations, each of which takes both the selected list and one selected item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Models.AI;
using Tortenex.CrmDesktop.Views.Converters;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Controls;
using ReactiveUI;
using SeltaVo.AI;
using SeltaVo.Model;
using SeltaVo.SeltaVoBase;
using ISendPresentationParentContainer = Tortenex.CrmDesktop.ViewModels.Interfaces.ISendPresentationParentContainer;

namespace MelneDor.HostApp.Applications.ViewModels
{
    /// <summary>
    /// The alias in the usings ties ISendPresentationParentContainer to the type in
    /// Tortenex.CrmDesktop.ViewModels.Interfaces.
    /// </summary>
    public interface IMediaLibraryViewModel : Tortenex.CrmDesktop.Common.Interfaces.IMediaLibraryViewModelCommon, ISendPresentationParentContainer
    {        
        // String labels
        double PercentComplete { get; }
        bool NoPermissionsError { get; set; }
        string NotShareMessage { get; }
        string FetchingPresentationsLabel { get; }
        string PresentationProductHeaderLabel { get; }
        string ApplyUpdatesLabel { get; }
        string BackgroundSyncLabel { get; }
        string PresentationStatusHeaderLabel { get; }
        string PresentationDownloadStatusHeaderLabel { get; }
        string PresentationLastOpenedHeaderLabel { get; }
        string MediaNameHeaderLabel { get; }
        bool SupressSelectionChanged { get; set; }
        string OpenPresentationButtonLabel { get; }
        string SortColumn { get; }

        bool IsSortDescending { get; }
        bool IsStatusColumnEnabled { get; }

        /// <summary>
        /// Presentations is a plain List and raises no change notifications, whereas
        /// FinalPresentations is a ReadOnlyObservableCollection that bound views can observe.
        /// </summary>
        List<IMediaLibraryClmPresentationViewModel> Presentations { get; }
        void UpdatePresentations(IMediaLibraryClmPresentationViewModel updatedPresVM);
        IAppSettingsVM AppSettingsVM { get; }
        bool IsPresentatonsVisible { get; set;  }
        IMediaLibraryClmPresentationViewModel SelectedPresentation { get; set; }
        ReadOnlyObservableCollection<IMediaLibraryClmPresentationViewModel> FinalPresentations { get; }

        List<IMediaLibraryClmPresentationViewModel> SelectedPresentations { get; }
        ISyncManager Sync { get; set; }

        List<int> GetPresentationIndexes(List<IMediaLibraryClmPresentationViewModel> presentations);

        /// <summary>
        /// Both selection methods take the whole selected list plus one primary item, so
        /// implementers have to keep the two in step.
        /// </summary>
        void OnSelectedPresentationsChanged(List<IMediaLibraryClmPresentationViewModel> selectedPresentations, IMediaLibraryClmPresentationViewModel selectedPresentation);
        void UpdateSelectedPresentations(List<IMediaLibraryClmPresentationViewModel> selectedPresentations, IMediaLibraryClmPresentationViewModel selectedPresentation);
        string DownloadingStatusText { get; }
        ICommand Sort { get; }

        ICommand PresentationListViewSelectionChanged { get; }
        void CleanUp();
        void UpdateDataViewMode(DataViewMode dataViewMode);
        bool IsSyncing { get; set; }
        bool IsMerging { get; set; }
        bool IsSyncError { get; set;  }
        /// <summary>
        /// Parameter names are spelled as shown, and callers that use named arguments must match
        /// that spelling.
        /// </summary>
        void PreparePresentation(IMediaLibraryClmPresentationViewModel presenation);
        void PrepareUnsavedPresentation(IMediaLibraryClmPresentationViewModel presenation);
        bool IsFullScreenPopupOpen { get; set; }
        bool CloseFullScreenPopups();
        bool ArePresentationsDownloading { get; }
        bool IsMediaSyncing { get; set; }
        IMediaLibraryTopBarViewModel MediaLibraryTopBarVM { get; }
        DataViewMode SelectedDataViewMode { get; }
        NavigationModeOption SelectedNavigationViewMode { get; }
        void InitializeLibrary();
        void UpdateTopBar();
        bool CanUpdateNow { get; }
        bool IsUpdateAvailable { get; }
        bool IsShowingAdvancedResults { get; }
        bool IsDownloadPresentationsVisible { get; set; }
        bool IsSendPresentationVisible { get; set; }
        bool IsDuplicatePresentationVisible { get; set; }
        bool IsEditPresentationVisible { get; set; }
        bool IsDeletePresentationVisible { get; set; }
        string ToggleIsFavoriteButtonLabel { get; set; }
        /// <summary>
        /// Share is a ReactiveUI command with Unit as both input and output, unlike ICommand
        /// members such as Sort, so callers can observe its execution and errors through
        /// ReactiveUI.
        /// </summary>
        ReactiveCommand<Unit, Unit> Share { get; }
        bool RunSyncLabelStoryboard { get; }


        bool IsFavoritesEnabled { get; }
        
        bool IsFindPresentationMode { get; set; }

        bool IsPresentModeFindPresentationMode { get; set; }

        bool IsAnyFindPresentationMode { get; }

        bool IsSelectSearchModeEnabled { get; }

        double TileViewMinimumItemWidth { get; }

        double TileViewMinimumWidth { get; }
        string FindPresentationCloseLabel { get; }

        ICommand FindPresentationCloseButtonCommand { get; }


        ItemsSelectionMode PresentationsSelectionMode { get; }


        bool IsToShowFindPresentationListView { get; }

        bool IsToShowMediaLibraryListView { get;  }
        IAiAgentClient AiAgentClient { get; }
        void RefreshSort();
        void InitContextMenu(MenuFlyout flyout);
        /// <summary>
        /// This is async, and ignoreAutoLaunchSetting is false when a caller omits it.
        /// </summary>
        Task OpenPresentation(IMediaLibraryClmPresentationViewModel pres, string keyMsgMediaFileName, bool ignoreAutoLaunchSetting = false);
        IMediaLibraryClmPresentationViewModel GetPresentation(string vodPresId);
        void OnSendPresentation();
        bool HasReadPermissionsOnVaultFields();
        /// <summary>
        /// These two take ids instead of a view model, unlike OpenPresentation above.
        /// </summary>
        void OpenPresentationInNormalMode(string presId, string keyMessageId);
        void OpenPresentationInPresentMode(string presId, string keyMessageId);

        // AI
        ConversationViewModel SelectedConversation { get; set; }
        System.Collections.ObjectModel.ObservableCollection<ConversationViewModel> Conversations { get; }
        System.Collections.ObjectModel.ObservableCollection<MAgentRule> AgentRules { get; }
        /// <summary>
        /// The MAgentRule to select is passed as the command's input.
        /// </summary>
        ReactiveCommand<MAgentRule, Unit> SelectAgentRuleCommand { get; }
        ReactiveCommand<Unit, Unit> LoadEarlierMessagesCommand { get; }
        bool IsLoadingEarlierMessages { get; }
        bool IsMediaAgentTabSelected { get; }
        bool IsConversationPanelCollapsed { get; }
        ReactiveCommand<Unit, Unit> ToggleConversationPanelCommand { get; }
    }
}
