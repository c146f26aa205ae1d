using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Models.Core;

namespace Tortenex.CrmDesktop.Views.Features;

/// <summary>
/// The app's window and dialog provider (WindowProvider): the window service and dialog service in one, plus the
/// registry of the app's windows by AppWindowType (showing one alone, setting the root zone, hiding them all and
/// restoring a snapshot of the visible ones) and error and prompt dialogs. The members that take or give the
/// app's window base class are in ICrmWindowProvider.Windows.cs.
/// </summary>
public partial interface ICrmWindowProvider : IWindowService, IDialogService
{
    /// <summary>
    /// Shows the window of this type and hides the other registered windows.
    /// </summary>
    WindowOperationResult ShowExclusively(AppWindowType appWindowType, bool bringToFront = true);

    /// <summary>
    /// Makes the window of this type the root that BringRootToFront brings forward.
    /// </summary>
    void SetRootZone(AppWindowType appWindowType);

    void HideAllWindows();

    /// <summary>
    /// Records which windows are visible now and returns the snapshot's id for RestoreVisibleSnapshot.
    /// </summary>
    int TakeSnapshotOfVisibleWindows();

    /// <summary>
    /// Shows again the windows of the snapshot with this id; false when it is not the latest snapshot.
    /// </summary>
    bool RestoreVisibleSnapshot(int snapshotId);

    Task<ContentDialogResult> ShowErrorMessage(string message);

    Task<ContentDialogResult> ShowDialogAsync(UserPromptInfo userPromptInfo, XamlRoot xamlRoot, DialogSize dialogSize = default);
}
