/*
 * Shows the attendee sign-in page for a medical event, taking its view model from the navigation
 * parameter rather than building one, then binding the attendee list once the page loads.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.MedicalEvent;
using SeltaVo.ViewModel.MyAccounts;
using SeltaVo.View.Behaviors;
using Tortenex.CrmDesktop.ValroNor;
using Microsoft.UI.Text;
using Microsoft.UI;

namespace SeltaVo.View.MedicalEvent
{
    public sealed partial class MedicalEventSignInPage : Page, IModalPage
    {
        private VMMedicalEventSignInPage _vm;

        public VMMedicalEventSignInPage VM => _vm;

        public MedicalEventSignInPage()
        {
            this.InitializeComponent();
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // A parameter of any other type leaves _vm null, so VM is null too.
            _vm = e.Parameter as VMMedicalEventSignInPage;
            DataContext = _vm;
        }
        private void AddSignatureClicked(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement elem)
            {
                // Each signature button carries its attendee row in Tag; clicks from elements
                // without one are ignored.
                var attendee = elem.Tag as VMMedicalEventSignInPage.MedEvtSignInItem;
                if (attendee != null)
                    VM?.AddSignatureAction(attendee);
            }
        }
        private void PageLoaded(object sender, RoutedEventArgs e) 
        {
            this.attendeeItems.ItemsSource = VM.AttendeeCollection;
        }
    }
}
