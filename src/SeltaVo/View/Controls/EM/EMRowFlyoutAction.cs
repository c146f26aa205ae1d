using System;

using CommunityToolkit.Mvvm.Input;

using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.Controls.EM;

/// <summary>
/// Class representing an action that can be performed from a flyout menu in form pages.
/// </summary>
public class EMRowFlyoutAction
{
    /// <summary>
    /// The label for the flyout menu item.
    /// </summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// The command to execute when the flyout menu item is invoked.
    /// </summary>
    public IRelayCommand<EMRowActionContext>? Command { get; set; } = null;

    /// <summary>
    /// Callback to determine if the flyout menu item should be displayed.
    /// </summary>
    public Predicate<object> IsVisible { get; set; } = _ => true;
}
