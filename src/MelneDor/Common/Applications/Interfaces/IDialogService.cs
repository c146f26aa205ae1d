/*
 * Shows the app's dialogs: an auth browser returning success and the response URL, and fixed
 * prompts for call, network, advanced-search, new-call and update cases. It also shows a
 * switch-user prompt, prompts built from UserPromptInfo, and an open-error dialog. Most calls
 * return the ContentDialogResult; the switch-user prompt returns a bool, and the open-error dialog
 * and CloseOptionalUpdateDialog return nothing.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;

namespace MelneDor.Common.Applications.Interfaces;

public interface IDialogService : IService
{
    Task<(bool success, Uri responseUrl)> ShowAuthBrowserAsync(Uri authUri);
    Task<ContentDialogResult> ShowCallFailed();
    Task<ContentDialogResult> ShowCallLocked();
    Task<ContentDialogResult> ShowCallAlreadyOpen();
    Task<ContentDialogResult> ShowLostNetwork();
    Task<ContentDialogResult> ShowInternetRequired();
    Task<ContentDialogResult> ShowAdvancedSearchUnavailable();
    Task<ContentDialogResult> ShowAdvancedSearchInvalid();
    Task<ContentDialogResult> ShowAdvancedSearchFilteredResultsError();
    Task<ContentDialogResult> ShowStartNewCall();
    Task<ContentDialogResult> ShowStartNewCallReport();
    Task<bool> ShowSwitchUserDialog(ParsedAppArgumentCollection parsedAppArgs);
    /// <summary>
    /// The two ShowDialogAsync overloads differ only in taking a userAction flag or an explicit
    /// XamlRoot. Both accept an optional bool observable.
    /// </summary>
    Task<ContentDialogResult> ShowDialogAsync(UserPromptInfo userPromptInfo, bool userAction = false, IObservable<bool> closeOnObservable = null);
    Task<ContentDialogResult> ShowDialogAsync(UserPromptInfo userPromptInfo, XamlRoot xamlRoot, IObservable<bool> closeOnObservable = null);
    Task<ContentDialogResult> ShowRequiredUpdateDialog();
    Task<ContentDialogResult> ShowOptionalUpdateDialog();
    void CloseOptionalUpdateDialog();
    void ShowOpenErrorDialog(CreateEditErrorType errorType, string parameter);
}
