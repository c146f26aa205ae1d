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
        /// Hooks Toggled only once the switch is loaded, after its binding has set the first value,
        /// so only a change by the user saves; the unhook keeps one handler over reopenings.
        /// </summary>
        private void OnSettingLoaded(object sender, RoutedEventArgs e)
        {
            ((ToggleSwitch)sender).Toggled -= OnSettingChanged;
            ((ToggleSwitch)sender).Toggled += OnSettingChanged;
        }

        /// <summary>
        /// Every toggle change saves the layout at once. It runs for the owner filter's Click and
        /// the switches' Toggled, and nothing is saved unless the DataContext is a VMOverviewLayoutControl.
        /// </summary>
        private void OnSettingChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Account.Overview.VMOverviewLayoutControl viewModel = this.DataContext as ViewModel.Account.Overview.VMOverviewLayoutControl;
            if(viewModel != null)
                viewModel.SaveCommand.Execute(null);
        }

    }
}
