/*
 * Loads the XAML layout and makes the supplied VMOpenSamplesControl the DataContext, so the
 * control's bindings read from that view model and the control holds nothing itself.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class OpenSamplesControl : UserControl
    {
        public OpenSamplesControl(SeltaVo.ViewModel.Call.VMOpenSamplesControl vm)
        {
            this.InitializeComponent();
            this.DataContext = vm;
        }
    }
}
