/*
 * Code-behind for the QR-code share-link modal; it only loads its XAML layout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.ViewModel.Common;

namespace SeltaVo.View.Controls.Call;

public sealed partial class ShareLinkQRCodeModal : UserControl
{
  public ShareLinkQRCodeModal()
  {
    InitializeComponent();
  }
}
