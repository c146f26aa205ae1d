/*
 * Shows validation errors as a pill whose popup is centered horizontally in the app window.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel.Email;
using Windows.UI.Core;

namespace SeltaVo.View.Controls.Email;

public sealed partial class EmailValidationErrorPill: UserControl
{
    public EmailValidationErrorPill(VMEmailValidationErrors vm)
    {
        this.InitializeComponent();
        this.DataContext = vm;
        // A WinUI popup needs a XamlRoot before it can be shown.
        popup.XamlRoot = SeltaVo.App.XamlRoot;
    }

    private void PillGrid_Loaded(object sender, RoutedEventArgs e)
    {
        // With a 1200-wide window and a 300-wide pill, the offset is (1200 - 300) / 2 = 450.
        popup.HorizontalOffset = (SeltaVo.App.Window.Bounds.Width - pillGrid.ActualWidth) / 2;
    }
}
