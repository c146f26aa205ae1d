/*
 * Code-behind for the sample opt-in disclaimer view: it loads the XAML, then uses the given view
 * model as DataContext.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using SeltaVo.ViewModel.Call;    

namespace SeltaVo.View.Call
{
    public sealed partial class VSampleOptInDisclaimer : UserControl
    {
        public VSampleOptInDisclaimer(VMSamplesOptInDisclaimer vm)
        {
            this.InitializeComponent();
            DataContext = vm;
        }
    }
}
