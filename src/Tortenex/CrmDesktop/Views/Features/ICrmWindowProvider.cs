/*
 * Declares the window and dialog surface as a set of paired calls. A window is registered under an
 * AppWindowType and yields an IWindowDetail. Later calls then show, hide or front it by that type,
 * or by an int window detail id. TakeSnapshotOfVisibleWindows returns an int that is later handed
 * back to RestoreVisibleSnapshot. The dialog and prompt methods mostly return a Task of
 * ContentDialogResult for the caller to await.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Interfaces;
using Tortenex.CrmDesktop.Views.Windows;

namespace Tortenex.CrmDesktop.Views.Features
{
    /// <summary>
    /// The window provider that the program resolves (WindowProvider): registers the app's windows by type, shows,
    /// hides and fronts them, and shows its dialogs and prompts.
    /// </summary>
    public interface ICrmWindowProvider
    {
        string ProductName { get; set; }

        IWindowDetail Register(AppWindowType appWindowType, WindowBase window);
        /// <summary>
        /// Adds isSingleton and an AppWindowFlow, which defaults to None. The shorter overload
        /// above leaves both unspecified.
        /// </summary>
        IWindowDetail Register(AppWindowType appWindowType, WindowBase window, bool isSingleton, AppWindowFlow appWindowFlow = AppWindowFlow.None);
        WindowOperationResult ShowExclusively(AppWindowType appWindowType, bool bringToFront = true);
        /// <summary>
        /// The same operation as the overload above, addressed by an int window detail id instead
        /// of an AppWindowType.
        /// </summary>
        WindowOperationResult ShowExclusively(int windowDetailId, bool bringToFront = true);
        WindowOperationResult BringRootToFront();
        WindowOperationResult BringToFront(AppWindowType appWindowType, bool fromExternal = false);
        WindowOperationResult Show(AppWindowType appWindowType);
        WindowOperationResult Hide(AppWindowType appWindowType);
        void SetRootZone(AppWindowType appWindowType);
        void HideAllWindows();
        int TakeSnapshotOfVisibleWindows();
        /// <summary>
        /// Takes the id returned by TakeSnapshotOfVisibleWindows.
        /// </summary>
        bool RestoreVisibleSnapshot(int snapshotId);
        IList<WindowBase> GetWindowsOfType(Type windowType);
        Task<ContentDialogResult> ShowErrorMessage(string message, WindowBase parentWindow);
        Task<ContentDialogResult> ShowErrorMessage(string message);
        /// <summary>
        /// closeOnObservable is optional and defaults to null. The two overloads below take an
        /// explicit XamlRoot, together with either a DialogSize or a close observable.
        /// </summary>
        Task<ContentDialogResult> ShowDialogAsync(UserPromptInfo userPromptInfo, bool userAction = false, IObservable<bool> closeOnObservable = null);
        Task<ContentDialogResult> ShowDialogAsync(UserPromptInfo userPromptInfo, XamlRoot xamlRoot, DialogSize dialogSize = DialogSize.Medium);
        Task<ContentDialogResult> ShowDialogAsync(UserPromptInfo userPromptInfo, XamlRoot xamlRoot, IObservable<bool> closeOnObservable);
        /// <summary>
        /// Pairs with HasActiveContentDialog below; both act on whichever content dialog is
        /// currently active.
        /// </summary>
        void HideActiveContentDialog();
        bool HasActiveContentDialog();
        /// <summary>
        /// waitingAction is an optional Func&lt;Task&gt; that defaults to null.
        /// </summary>
        Task<ContentDialogResult> ShowUserPromptWindow(UserPromptInfo userPromptInfo, DialogSize dialogSize = DialogSize.Medium, Func<Task> waitingAction = null);
        Task<ContentDialogResult> ShowUserPromptWindowDeprecated(UserPromptInfo userPromptInfo, Microsoft.UI.Xaml.Window parentWindow, DialogSize dialogSize = DialogSize.Medium);
        void ShowOpenErrorDialog(CreateEditErrorType errorType, string parameter);
        Task<ContentDialogResult> ShowOptionalUpdateDialog();
        /// <summary>
        /// Only the optional update dialog has a matching close call here.
        /// </summary>
        void CloseOptionalUpdateDialog();
        Task<ContentDialogResult> ShowRequiredUpdateDialog();
        /// <summary>
        /// Returns a tuple of a success flag and the Uri the browser returned.
        /// </summary>
        Task<(bool success, Uri returnUri)> ShowAuthBrowserAsync(Uri authUri);
        Task<ContentDialogResult> ShowLostNetwork();
        Task<ContentDialogResult> ShowInternetRequired();
        Task<ContentDialogResult> ShowAdvancedSearchUnavailable();
        Task<ContentDialogResult> ShowAdvancedSearchInvalid();
        Task<ContentDialogResult> ShowAdvancedSearchFilteredResultsError();
        Task<ContentDialogResult> ShowCallFailed();
        Task<ContentDialogResult> ShowCallLocked();
        Task<ContentDialogResult> ShowCallAlreadyOpen();
        Task<ContentDialogResult> ShowStartNewCall();
        Task<ContentDialogResult> ShowStartNewCallReport();
        /// <summary>
        /// Builds a UserPromptInfo without showing it. The result has the type that ShowDialogAsync
        /// and ShowUserPromptWindow take.
        /// </summary>
        UserPromptInfo GetUserPromptInfoWithProgressControl(ProgressControlType progressControlType, string title, string message, string closeButtonText, string primaryButtonText, RelayCommand closeButtonCommand, RelayCommand primaryButtonCommand, bool showPrimaryButton = true, object? messageDataContext = null, DialogSize dialogSize = DialogSize.Medium);
        Task<bool> ShowSwitchUserDialog(ParsedAppArgumentCollection parsedAppArgs);
    }
}
