/*
 * A settings page control that keeps its DataContext available as a typed view model through VM,
 * updating it whenever the DataContext changes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.SettingsPane;

namespace SeltaVo.View.SettingsPane
{
    public sealed partial class ReportDatabasePage : UserControl
    {
        public VMReportDatabasePageBase VM { get; private set; }

        public ReportDatabasePage()
        {
            this.InitializeComponent();
            DataContextChanged += ReportDatabasePage_DataContextChanged;
        }

        private void ReportDatabasePage_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            // A null DataContext leaves VM null; any other type throws InvalidCastException.
            VM = (VMReportDatabasePageBase)DataContext;
        }
    }
}
