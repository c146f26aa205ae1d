/*
 * Code-behind that only loads the control's XAML layout. It sets no DataContext, so its bindings
 * use whatever DataContext it inherits from its parent.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class SampleOptInStatus : UserControl
    {
        public SampleOptInStatus()
        {
            this.InitializeComponent();
        }
    }
}
