using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Models.Core;

namespace MelneDor.Common.Applications.Interfaces.Core;

// IWindowService is meant to be a central point of control for spawning other windows, allowing us to ignore the logistics
public interface IWindowService
{
    /// <summary>
    /// Each call reports its outcome as a WindowOperationResult.
    /// </summary>
    WindowOperationResult BringRootToFront();

    /// <summary>
    /// fromExternal marks requests that come from outside the app, such as a second launch.
    /// </summary>
    WindowOperationResult BringToFront(AppWindowType appWindowType, bool fromExternal = false);

    WindowOperationResult Show(AppWindowType appWindowType);

    WindowOperationResult Hide(AppWindowType appWindowType);

    Task<ContentDialogResult> ShowUserPromptWindow(UserPromptInfo userPromptInfo, 
        DialogSize dialogSize = default,
        Func<Task> waitingAction = null);

    /// <summary>
    /// Older variant that needs an explicit parent window; use ShowUserPromptWindow instead.
    /// </summary>
    Task<ContentDialogResult> ShowUserPromptWindowDeprecated(UserPromptInfo userPromptInfo, Window parentWindow,
        DialogSize dialogSize = default);
}
