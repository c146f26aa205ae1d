/*
 * Code-behind for a user control whose constructor only loads its XAML layout, so its content and
 * behavior come from markup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SeltaVo.View.Controls.MCCP
{
  public sealed partial class MCCPStatusChannel : UserControl
  {
    public MCCPStatusChannel()
    {
      // Named elements from the markup are only usable after this call.
      this.InitializeComponent();
    }
  }
}
