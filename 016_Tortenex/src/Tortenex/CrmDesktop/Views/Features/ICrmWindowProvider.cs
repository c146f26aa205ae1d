using System.Runtime.CompilerServices;
using Tortenex.CrmDesktop.Common.Attributes;
using Tortenex.CrmDesktop.Common.Enums;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Ui.WindowsFunctions;
using MelneDor.Common.Wrappers;
using SeltaVo.Settings;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Utils;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Interfaces;
using WinRT;
using Microsoft.UI.Xaml.Media;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core.VMCommon;
using Tortenex.CrmDesktop.Views.Utils;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Metadata;
using Tortenex.CrmDesktop.Common.Constants.Data;
using Tortenex.CrmDesktop.Common.Interfaces.Core.DataManager;
using Tortenex.CrmDesktop.Common.Utilities.DisplayTrigger;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core.ContentModule.VMModels;
using Tortenex.CrmDesktop.Views.Extensions;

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
        IWindowDetail Register(AppWindowType appWindowType, WindowBase window, bool isSingleton, AppWindowFlow appWindowFlow = AppWindowFlow.None);
        WindowOperationResult ShowExclusively(AppWindowType appWindowType, bool bringToFront = true);
        WindowOperationResult ShowExclusively(int windowDetailId, bool bringToFront = true);
        WindowOperationResult BringRootToFront();
        WindowOperationResult BringToFront(AppWindowType appWindowType, bool fromExternal = false);
        WindowOperationResult Show(AppWindowType appWindowType);
        WindowOperationResult Hide(AppWindowType appWindowType);
        void SetRootZone(AppWindowType appWindowType);
        void HideAllWindows();
        int TakeSnapshotOfVisibleWindows();
        bool RestoreVisibleSnapshot(int snapshotId);
        IList<WindowBase> GetWindowsOfType(Type windowType);
        Task<ContentDialogResult> ShowErrorMessage(string message, WindowBase parentWindow);
        Task<ContentDialogResult> ShowErrorMessage(string message);
        Task<ContentDialogResult> ShowDialogAsync(UserPromptInfo userPromptInfo, bool userAction = false, IObservable<bool> closeOnObservable = null);
        Task<ContentDialogResult> ShowDialogAsync(UserPromptInfo userPromptInfo, XamlRoot xamlRoot, DialogSize dialogSize = DialogSize.Medium);
        Task<ContentDialogResult> ShowDialogAsync(UserPromptInfo userPromptInfo, XamlRoot xamlRoot, IObservable<bool> closeOnObservable);
        void HideActiveContentDialog();
        bool HasActiveContentDialog();
        Task<ContentDialogResult> ShowUserPromptWindow(UserPromptInfo userPromptInfo, DialogSize dialogSize = DialogSize.Medium, Func<Task> waitingAction = null);
        Task<ContentDialogResult> ShowUserPromptWindowDeprecated(UserPromptInfo userPromptInfo, Microsoft.UI.Xaml.Window parentWindow, DialogSize dialogSize = DialogSize.Medium);
        void ShowOpenErrorDialog(CreateEditErrorType errorType, string parameter);
        Task<ContentDialogResult> ShowOptionalUpdateDialog();
        void CloseOptionalUpdateDialog();
        Task<ContentDialogResult> ShowRequiredUpdateDialog();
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
        UserPromptInfo GetUserPromptInfoWithProgressControl(ProgressControlType progressControlType, string title, string message, string closeButtonText, string primaryButtonText, RelayCommand closeButtonCommand, RelayCommand primaryButtonCommand, bool showPrimaryButton = true, object? messageDataContext = null, DialogSize dialogSize = DialogSize.Medium);
        Task<bool> ShowSwitchUserDialog(ParsedAppArgumentCollection parsedAppArgs);
    }
}
