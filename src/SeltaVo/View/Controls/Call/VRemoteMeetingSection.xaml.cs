/*
 * Code-behind only loads the XAML layout; its DataContext is not set here and comes from its host.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VRemoteMeetingSection : UserControl
    {
        public VRemoteMeetingSection()
        {
            this.InitializeComponent();
        }
    }
}
