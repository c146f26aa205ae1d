using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Interfaces;
using Tortenex.CrmDesktop.Views.Windows;

namespace Tortenex.CrmDesktop.Views.Features;

/// <summary>
/// The members of ICrmWindowProvider that take or give the app's windows (WindowBase).
/// </summary>
public partial interface ICrmWindowProvider
{
    IWindowDetail Register(AppWindowType appWindowType, WindowBase window);

    IWindowDetail Register(AppWindowType appWindowType, WindowBase window, bool isSingleton, AppWindowFlow appWindowFlow = AppWindowFlow.None);

    /// <summary>
    /// The registered windows that are of this type (or derive from it).
    /// </summary>
    IList<WindowBase> GetWindowsOfType(Type windowType);

    Task<ContentDialogResult> ShowErrorMessage(string message, WindowBase parentWindow);
}
