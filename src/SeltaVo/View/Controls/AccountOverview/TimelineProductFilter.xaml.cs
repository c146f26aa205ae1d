/*
 * Code-behind for a product filter control: whenever a setting in it changes, it runs the save
 * command of its VMTimelineProductFilter data context.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Account.Overview;

#pragma warning disable CS8669
namespace SeltaVo.View.Controls.AccountOverview
{
    public sealed partial class TimelineProductFilter : UserControl
    {
        public TimelineProductFilter()
        {
            this.InitializeComponent();
        }

        private void OnSettingChange(object sender, RoutedEventArgs e)
        {
            // If the DataContext is null or of another type, nothing is saved.
            VMTimelineProductFilter vm = this.DataContext as VMTimelineProductFilter;
            vm?.SaveCommand.Execute(null);

        }
    }
}
