/*
 * Declares the HPMyAlertsFilter user control; its code-behind only loads the XAML layout, and no
 * other logic is defined here.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPMyAlertsFilter : UserControl
    {
        public HPMyAlertsFilter()
        {
            this.InitializeComponent();
        }
    }
}
