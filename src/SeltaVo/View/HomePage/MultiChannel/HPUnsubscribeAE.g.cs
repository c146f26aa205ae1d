namespace SeltaVo.View.HomePage.MultiChannel
{
    public sealed partial class HPUnsubscribeAE : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        public HPUnsubscribeAE()
        {
            this.InitializeComponent();
        }

        private void UnsubscribeTitleTapped(object sender, global::Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            ViewModel.HomePage.HPMCDataHolder dc = this.DataContext as ViewModel.HomePage.HPMCDataHolder;
            Model.MAccount account = dc.DataForUnsubscribe.GetAccount( );
            ViewModel.HomePage.HomePageUtils.NavagiteToSObject(dc.HomePageVM.HomePageWidget, account);
        }

        private void UnsubscribedPanelTapped(object sender, global::Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            ViewModel.HomePage.HPMCDataHolder dc = this.DataContext as ViewModel.HomePage.HPMCDataHolder;
            Model.MSentEmail sentEmail = dc.DataForUnsubscribe.GetSentEmailObj();
            ViewModel.HomePage.HomePageUtils.NavagiteToSObject(dc.HomePageVM.HomePageWidget, sentEmail);
        }
    }
}
