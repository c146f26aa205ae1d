/*
 * Modal popup for validation errors whose background grid is stretched over the whole app window
 * once it loads.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.View.Controls.Email;

public sealed partial class EmailValidationErrorPopup
{
    public EmailValidationErrorPopup(VMEmailValidationErrors vm)
    {
        this.InitializeComponent();
        this.DataContext = vm;
        popup.XamlRoot = SeltaVo.App.XamlRoot;
    }

    private void ModalBackgroundGrid_Loaded(object sender, RoutedEventArgs e)
    {
        // The grid is sized to the window at load and is not resized later.
        ModalBackgroundGrid.Width = SeltaVo.App.Window.Bounds.Width;
        ModalBackgroundGrid.Height = SeltaVo.App.Window.Bounds.Height;
    }
}
