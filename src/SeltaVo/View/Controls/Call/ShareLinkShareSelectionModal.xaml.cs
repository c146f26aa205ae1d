/*
 * Modal whose popup is attached to the app's XamlRoot at construction. Once loaded, its background
 * grid is sized to the window's bounds. Teardown closes the popup and clears the data context.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.ViewModel.Common;

namespace SeltaVo.View.Controls.Call;

public sealed partial class ShareLinkShareSelectionModal : UserControl
{

  public ShareLinkShareSelectionModal()
  {
    InitializeComponent();
    this.popup.XamlRoot = SeltaVo.App.XamlRoot;
  }
  private void ModalBackgroundGrid_Loaded(object sender, RoutedEventArgs e)
  {
    ModalBackgroundGrid.Width = SeltaVo.App.Window.Bounds.Width;
    ModalBackgroundGrid.Height = SeltaVo.App.Window.Bounds.Height;
  }

  public void Teardown()
  {
    popup.IsOpen = false;
    this.DataContext = null;
  }
}
