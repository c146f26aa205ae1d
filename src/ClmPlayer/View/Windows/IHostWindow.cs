/*
 * Hands out the WindowBase behind a hosting window.
 */
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Views.Windows;

namespace ClmPlayer.View.Windows;

public interface IHostWindow
{
    WindowBase GetWindowBase();
}
