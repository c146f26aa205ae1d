/*
 * Shows a page whose view model arrives as the navigation parameter, exposes the view model's
 * filter groups through a grouped collection source, and hands a clicked list item back to the
 * view model after closing the flyout.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Windowing;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM
{
    public sealed partial class EMAttendeeSelectorPage : Page
    {
        /// <summary>
        /// The cast throws if DataContext is not a VMEMAttendeeSelector, so read this only after
        /// OnNavigatedTo has set it.
        /// </summary>
        public VMEMAttendeeSelector ViewModel => (VMEMAttendeeSelector)DataContext;
        public CollectionViewSource ViewListCVS = new() { IsSourceGrouped = true };

        public EMAttendeeSelectorPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            DataContext = e.Parameter;
            // DataContext must be assigned first, because ViewModel reads it.
            ViewListCVS.Source = ViewModel.FilterGroups;
        }

        private void ViewList_ItemClick(object sender, ItemClickEventArgs e)
        {
            ViewFlyout.Hide();
            // The cast assumes every list item is an EMLabeledCount.
            ViewModel.OnViewSelected((EMLabeledCount) e.ClickedItem);
        }

    }
}
