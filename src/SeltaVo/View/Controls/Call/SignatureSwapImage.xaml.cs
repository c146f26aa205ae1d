/*
 * Exposes its inner list view. A caller-assigned SelectionChanged handler is wired to the list
 * while the control is loaded.
 */
using System.CodeDom.Compiler;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Call;

public sealed partial class SignatureSwapImage : UserControl
{
  public SelectionChangedEventHandler SelectionChanged;

  public SignatureSwapImage()
  {
    this.InitializeComponent();
  }

  public ListView ProductImageListView => listView; 

  private void UserControl_Loaded(object sender, RoutedEventArgs e)
  {
    // The field is read at load time, so a handler assigned after Loaded is not attached until the
    // next load.
    this.listView.SelectionChanged += this.SelectionChanged;
  }

  private void UserControl_Unloaded(object sender, RoutedEventArgs e)
  {
    this.listView.SelectionChanged -= this.SelectionChanged;
  }
}
