/*
 * Code-behind that only loads this user control's XAML layout and adds no logic.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SeltaVo.View.Controls.MCCP
{
  public sealed partial class MCCPStatus : UserControl
  {
    public MCCPStatus()
    {
      this.InitializeComponent();
    }
  }
}
