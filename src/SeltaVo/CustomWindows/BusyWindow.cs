/*
 * Window for a busy view model: the caller creates it, hands it a VMBusyWindow through
 * SetDataContext, then shows and later closes it through the IBusyWindow calls.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using WinUIEx;

namespace SeltaVo.CustomWindows;

public sealed partial class BusyWindow : WindowEx, IBusyWindow
{
    public BusyWindow()
    {
        this.InitializeComponent();
        WindowInitializationHelper.InitializeWindow(this);
    }

    public void SetDataContext(SeltaVo.ViewModel.CustomWindows.VMBusyWindow vm)
    {
        // A WinUI Window has no DataContext of its own, so the view model is attached to its root
        // grid.
        MainGrid.DataContext = vm;
    }

    public void ShowWindow()
    {
        Activate();
        this.BringToFrontEx();
    }

    public void CloseWindow()
    {
        Close();
    }
}
