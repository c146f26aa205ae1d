using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.AccountOverview
{
    public sealed partial class OverviewSettings : UserControl
    {
        public OverviewSettings()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// Every toggle change saves the layout at once. It runs for Checked and Unchecked as well
        /// as Toggled, and nothing is saved unless the DataContext is a VMOverviewLayoutControl.
        /// </summary>
        private void OnSettingChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Account.Overview.VMOverviewLayoutControl viewModel = this.DataContext as ViewModel.Account.Overview.VMOverviewLayoutControl;
            if(viewModel != null)
                viewModel.SaveCommand.Execute(null);
        }

    }
}
