/*
 * Code-behind for a KOL profile details control. Tapping a section button makes that button's
 * section the selected section on the control's view model. It then runs the view model's optional
 * open callback and sets the flag that marks the details as open.
 */
using SeltaVo.ViewModel.Account.KOLProfile;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;

namespace SeltaVo.View.Controls.KOLProfile
{
    public sealed partial class KOLProfileDetails : UserControl
    {
        private void KOLSectionBtn_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var vmKOLProfile = DataContext as VMKOLProfile;
            var kolProfileSection = (sender as Button).DataContext as VMKOLProfileSection;
            // Nothing changes unless the control's DataContext and the button's DataContext are
            // both of the expected view model types.
            if (vmKOLProfile != null && kolProfileSection != null)
            {
                vmKOLProfile.SelectedKOLSection = kolProfileSection;
                vmKOLProfile.OpenKOLSectionDetailsAction?.Invoke();
                vmKOLProfile.IsKOLSectionDetailsOpen = true;
            }
        }

        public KOLProfileDetails()
        {
            this.InitializeComponent();
        }
    }
}
