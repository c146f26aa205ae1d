/*
 * Maps the app's user message severity to WinUI InfoBarSeverity: Error, Success and Warning map to
 * their namesakes, and any other value becomes Informational.
 */
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.ViewModels.Features;

public static class UIExtensions
{
    public static InfoBarSeverity ToInfoBarSeverity(this UserMessageSeverity userMessageSeverity)
    {
        return userMessageSeverity switch
        {
            UserMessageSeverity.Error => InfoBarSeverity.Error,
            UserMessageSeverity.Success => InfoBarSeverity.Success,
            UserMessageSeverity.Warning => InfoBarSeverity.Warning,
            _ => InfoBarSeverity.Informational
        };
    }
}
