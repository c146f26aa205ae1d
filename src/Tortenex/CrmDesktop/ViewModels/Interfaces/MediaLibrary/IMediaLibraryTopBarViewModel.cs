/*
 * Declares the media library top bar: search text and modes, menu labels, download-all and update
 * state, and view-mode switching inherited from IDataViewModeProvider. Commands mix plain ICommand
 * members with settable ReactiveUI commands. The search can be parked and restored, and the
 * filters view model hangs off it. Init, UpdateButtons, RecheckSettings and CleanUp let the owner
 * drive refreshes and teardown.
 */
using System.Reactive;
using System.Windows.Input;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Features;
using static Tortenex.CrmDesktop.ViewModels.Features.Legacy;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary
{
    public interface IMediaLibraryTopBarViewModel : IDataViewModeProvider
    {
        /// <summary>
        /// Standard and advanced search are allowed separately; the IsSearchStandard and
        /// IsSearchAdvanced flags below report which one is in use.
        /// </summary>
        bool IsAllowingStandardSearch { get; }
        bool IsAllowingAdvancedSearch { get; }

        string SearchText { get; set; }

        string StandardSearchText { get; }
        bool SearchMediaFromCall { get; set; }
        string MainMenuHeaderLabel { get; }
        string UpdateNowLabel { get; }
        string DownloadAllLabel { get; }
        string MediaLabel { get; set; }
        string LogOutLabel { get; }
        string QuitAppLabel { get; }
        string SettingsLabel { get; }
        string NewLabel { get; }
        string FilterLabel { get; }

        bool IsDownloadAllButtonEnabled { get; set; }
        bool IsAllPresDownloaded { get; }

        bool IsFilterButtonShown { get; set; }

        bool CanUpdateNow { get; set; }
        bool IsUpdateAvailable { get; set; }
        TimeSinceUpdate TimeSinceUpdate { get; set; }

        ICommand ListViewButtonCommand { get; }
        ICommand TileViewButtonCommand { get; }
        ICommand QuitAppCommand { get; }
        ICommand DownloadAllCommand { get; }
        ICommand NewPresentationCommand { get; }
        /// <summary>
        /// UpdateNow and LogOut have setters, so the owner can supply these ReactiveUI commands
        /// from outside, unlike the get-only ICommand members above.
        /// </summary>
        ReactiveCommand<Unit, Unit> UpdateNow { get; set; }
        ReactiveCommand<Unit, bool> LogOut { get; set; }
        /// <summary>
        /// Takes no parameter and yields a string, the search text to act on.
        /// </summary>
        ReactiveCommand<Unit,string> SearchRequested { get; }
        /// <summary>
        /// A settable delegate, so the owner can plug in how a view-mode change is applied.
        /// </summary>
        UpdateDataViewModeDelegate UpdateDataViewMode { get; set; }

        bool IsSearchStandard { get; }
        bool IsSearchAdvanced { get; }

        TextSearchMode TextSearchMode { get; set; }


        /// <summary>
        /// Only the first argument is required; a one-argument call passes false for both
        /// isDownloading and isSyncing.
        /// </summary>
        void UpdateDownloadAllButton(bool isAllPresDownloaded, bool isDownloading = false, bool isSyncing = false);
        void UpdateLabelText();
        void CleanUp();
        void Init();
        void RecheckSettings();

        void SetUnitTestSearchText(string searchTerm);

        /// <summary>
        /// Parks the search text and mode and blanks the search; ResetSearchFromOnHold brings
        /// them back.
        /// </summary>
        void ResetSearchOnHold();

        void ResetSearchFromOnHold();

        IMediaLibraryFiltersViewModelCommon FiltersVm { get; }

        bool IsFullScreenPopupOpen { get; set; }

        void UpdateButtons();
    }
}
