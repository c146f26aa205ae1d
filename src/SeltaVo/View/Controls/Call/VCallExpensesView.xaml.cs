/*
 * Read-only expense list for a call report. Once loaded, it reads the VMCallReport DataContext and
 * uses Template1 when the page config's ShowExpenseNote is set, or Template2 otherwise.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallExpensesView
    {
        public VCallExpensesView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            VMCallReport callReport = this.DataContext as VMCallReport;

            // DescrPageControl is cast to DescribeCallPageConfig, so the report must carry that
            // config type before the control loads.
            if ((callReport.DescrPageControl as DescribeCallPageConfig).ShowExpenseNote)
            {
                Expenses.ItemTemplate = this.Resources["Template1"] as DataTemplate;
            }
            else
            {
                Expenses.ItemTemplate = this.Resources["Template2"] as DataTemplate;
            }
        }
    }
}
