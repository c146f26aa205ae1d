/*
 * Exposes one command that opens the suggestions report page for a chosen order report and passes
 * the report in a navigation parameter dictionary.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Suggestions;
using SeltaVo.ViewModel;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.ViewModel.Suggestions
{
    public class VMSuggestionsSunrisebar
    {

        private CommunityToolkit.Mvvm.Input.RelayCommand<OrderReport> _commandMyInsightReport;
        public CommunityToolkit.Mvvm.Input.RelayCommand<OrderReport> CommandMyInsightReport
        {
            get
            {
                // Created on first read and reused afterwards, so bindings always get the same
                // command instance.
                return _commandMyInsightReport ?? (_commandMyInsightReport = new CommunityToolkit.Mvvm.Input.RelayCommand<OrderReport>(OnCommandMyInsightReport));
            }
        }
        private void OnCommandMyInsightReport(OrderReport report)
        {
            // The page receives the report under the key Report.
            var parameters = new Dictionary<string, object>
                {
                 { "Report", report}
                 };

            // Navigation goes through the navigation service, which is resolved from the service
            // locator each time the command runs.
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate(typeof(CustomXPageSuggestionsPage), parameters);
        }
    }
}
