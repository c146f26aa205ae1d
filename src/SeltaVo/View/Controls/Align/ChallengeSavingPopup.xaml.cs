/*
 * Code-behind for the saving popup control. It only initializes the XAML and then assigns
 * App.XamlRoot to the popup defined there, so the popup opens in the application's window root.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Model.Align;
using SeltaVo.ViewModel.Align;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SeltaVo.View.Controls.Align
{
    public sealed partial class ChallengeSavingPopup : UserControl
    {
        public ChallengeSavingPopup()
        {
            this.InitializeComponent();
            popup.XamlRoot = App.XamlRoot;
        }

    }
}
