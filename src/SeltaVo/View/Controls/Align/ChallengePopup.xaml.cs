/*
 * Code-behind for the challenge popup control. It puts both popups on the app-wide XamlRoot and
 * passes a newly picked ChallengeReason from the reason list to the VMChallengeControl data
 * context.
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
    public sealed partial class ChallengePopup : UserControl
    {
        public ChallengePopup()
        {
            this.InitializeComponent();
            // Both popups defined in the XAML share App.XamlRoot, so they open in the same window
            // root.
            popup.XamlRoot = App.XamlRoot;
            popupOther.XamlRoot = App.XamlRoot;
        }


        private void reasonlist_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only the first added item is passed on. A change that adds nothing, such as a
                // cleared selection, is ignored, and so is an item that is not a ChallengeReason.
                if (e.AddedItems[0] is ChallengeReason)
                {
                    (this.DataContext as VMChallengeControl).ListSelectionChanged(e.AddedItems[0] as ChallengeReason);
                }
            }
        }
    }
}
