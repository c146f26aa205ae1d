/*
 * Popup content bound to the home page view model it is given, which is set as DataContext before
 * the markup loads.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage
{
    public sealed partial class PopupAccountDeltaRemoved : UserControl
    {
        public PopupAccountDeltaRemoved(IHomePageVM dataAccountDelta)
        {
            this.DataContext = dataAccountDelta;
            this.InitializeComponent();
        }
    }
}
