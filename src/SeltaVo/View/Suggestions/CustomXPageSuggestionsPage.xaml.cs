/*
 * Shows a suggestions report page whose content comes from the report passed in the navigation
 * parameter. On each arrival it builds a new view model, works out whether it was opened from the
 * home page widget, and shows the back button only in that modal case. It then loads the report,
 * or sets an error message when none was passed, adds the sunrisebar and hands the view model to
 * the page host. On leaving it removes the sunrisebar and gives the current report back to the
 * navigation service.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.View.MyInsights;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Messages;
using SeltaVo.ViewModel.MyInsights;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Suggestions
{
    public sealed partial class CustomXPageSuggestionsPage : Page, IModalPage
    {
        private SObject _user;

        //To cache whether the page was loaded from home page widget
        private bool? _isFromHomePage;
        
        private readonly CachedSunrisebarType _sunrisebarType = SuggestionUtils.GetCustomSuggestionsReportOverride() != null
                                                                   ? CachedSunrisebarType.SuggestionsDetail
                                                                   : CachedSunrisebarType.SuggestionsDetail;
        
        public VMCustomXPageSuggestionsPage ViewModel { get; private set; }
        
        public CustomXPageSuggestionsPage()
        {
            InitializeComponent();
        }

        public bool IsModalMode(object parameter = null)
        {
            // Only the first call reads the parameter; later calls ignore it, so the result
            // reflects the parameter seen first.
            if (!_isFromHomePage.HasValue)
            {
                _isFromHomePage = SuggestionUtils.IsFromHomePageWidget(parameter);
                return _isFromHomePage.Value;
            }
            return _isFromHomePage.Value;
        }
        
        public string GetTitle(object parameter)
        {
            return IsModalMode(parameter) ? CommonMessageManager.SuggestionsMessage : string.Empty;
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            
            // A fresh view model on every arrival, so no report or error from a previous visit
            // carries over; DataContext and ViewModel are the same instance.
            this.DataContext = this.ViewModel = new VMCustomXPageSuggestionsPage();
            // Assigned here before IsModalMode runs, so the modal check below uses this
            // navigation's parameter rather than a value cached earlier.
            _isFromHomePage = SuggestionUtils.IsFromHomePageWidget(e.Parameter);

            BackButton.Visibility = IsModalMode(e.Parameter) ? Visibility.Visible : Visibility.Collapsed;
            
            // Needs a dictionary parameter with a "Report" entry holding an OrderReport; a missing
            // parameter, missing key or other type takes the error branch.
            if (e.Parameter is Dictionary<string, object> dict && dict.TryGetValue("Report", out var reportObj) &&
                reportObj is OrderReport orderReport)
            {
                this.ViewModel.Init(orderReport);
            }
            else
            {
                this.ViewModel.ErrorMessage = XPagesMessageManager.PageMisconfiguredMessage;
            }
            // Runs in both branches, so the sunrisebar and page host are set up even when the page
            // shows the misconfiguration message.
            AddSunrisebar();
            XPageHost.Init(this.ViewModel);
        }
        
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            RemoveSunrisebar();
            INavigationService navigationService =
                CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();

            // Stored under the same "Report" key that OnNavigatedTo reads; the value is whatever
            // the view model holds, which may be null.
            navigationService.AddParameter("Report", this.ViewModel.Report);
            if (_isFromHomePage == true) 
            {
                navigationService.AddParameter("LaunchedFromHomePageWidget", string.Empty);
            }
            base.OnNavigatingFrom(e);
        }
        
        private void AddSunrisebar()
        {
            var sunrisebar = SunrisebarUtils.GetSunrisebar(_sunrisebarType);
            sunrisebar?.AddSunrisebar(this.ViewModel, mainGrid, 1);

            // Null when there is no report or it has no HTMLReport.
            var selectedReportId = this.ViewModel.Report?.HTMLReport?.id;

            // With an id of "42" the header "Report_42" is selected; with a null or empty id the
            // plain "Report" header is selected.
            sunrisebar?.SelectHeaderByName(!string.IsNullOrEmpty(selectedReportId)
                                               ? $"Report_{selectedReportId}"
                                               : "Report");
        }
        
        private void RemoveSunrisebar()
        {
            var sunrisebar = SunrisebarUtils.GetSunrisebar(_sunrisebarType);
            sunrisebar?.RemoveSunrisebar(mainGrid);
        }
    }
}
