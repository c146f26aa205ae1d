/*
 * Lists survey targets and drives the steps that open or create one. Tapping a list item opens the
 * execution page with that item's data. Adding a target is a two-step lookup: first an account,
 * which is stored on the view model, then a survey for that account. The back button in the survey
 * step reopens the account step. An anonymous response skips the account step and creates a target
 * from the chosen survey alone. Every path ends by navigating to "SurveyTargetExecutionPage" with
 * either existing data or a new target model.
 */
using System.Linq; 
using CommunityToolkit.Mvvm.Messaging; 
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem; 
using SeltaVo.Model; 
using SeltaVo.Service; 
using SeltaVo.Utils; 
using SeltaVo.View.Controls; 
using SeltaVo.View.Metadata; 
using SeltaVo.View.MyInsights; 
using SeltaVo.View.Utility; 
using SeltaVo.ViewModel; 
using SeltaVo.ViewModel.Messages; 
using SeltaVo.ViewModel.MyInsights; 
using SeltaVo.ViewModel.OrderManagement; 
using SeltaVo.ViewModel.Suggestions; 
using SeltaVo.ViewModel.Survey; 

namespace SeltaVo.View.Surveys
{
    public sealed partial class SurveyTargets : Page
    {
        private INavigationService _navigationService;
        private readonly VMSurveyTargets _vm = new VMSurveyTargets();
        
        public SurveyTargets()
        {
            // DataContext is set before InitializeComponent, so bindings created while the XAML
            // loads already resolve against _vm.
            this.DataContext = _vm;
            InitializeComponent();

            _navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance <INavigationService>();
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Runs on every navigation to the page, so the list is reloaded each time the page is
            // shown.
            _vm.Init();
        }
        
        void OnSurveyTargetsListItemTapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            FrameworkElement senderElement = sender as FrameworkElement;
            // Taps from elements whose DataContext is not a SurveyItem are ignored.
            if (senderElement != null)
            {
                SurveyItem surveyItem = senderElement.DataContext as SurveyItem;
                if (surveyItem != null)
                {
                    _navigationService.Navigate("SurveyTargetExecutionPage", surveyItem.SurveyTargetData);
                }
            }
        }
        
        private void accountLookup_SearchCompleted(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used; an empty selection does nothing.
            if (e.AddedItems.Count > 0)
            {
                GenericObjectSummary accountSelected = e.AddedItems[0] as GenericObjectSummary;
                if (accountSelected != null)
                {
                    // Stored because surveyLookup_SearchCompleted later reads this account's Name
                    // and Id to build the new target.
                    _vm.SelectedLookupAccount = accountSelected;
                    var surveyLookup = new Lookup(_vm.SurveyLookupTitle, accountSelected.Name, "survey__v", false);
                    surveyLookup.SearchCompleted += surveyLookup_SearchCompleted;
                    // Lets the user step back from choosing a survey to choosing an account again.
                    surveyLookup.BackButtonPressed+= surveyLookup_BackButtonPressed;

                    // Carries the selected account's Id with the survey object name, tying this
                    // survey lookup to that account.
                    surveyLookup.VMLinkLabel = new VMLinkLabel("survey__v",
                                                               accountSelected.Id,
                                                               null);
                    surveyLookup.open();
                }
            }
        }

        private void surveyLookup_BackButtonPressed(object sender, RoutedEventArgs e)
        {
            OpenAccountLookup();
        }
        
        public void surveyLookup_SearchCompleted(object sender, SelectionChangedEventArgs e)
        {
            // ElementAtOrDefault yields null on an empty selection, so nothing happens instead of
            // an exception.
            GenericObjectSummary surveySelected = e.AddedItems.ElementAtOrDefault(0) as GenericObjectSummary;
            if (surveySelected != null)
            {
                // Depends on accountLookup_SearchCompleted having set SelectedLookupAccount first.
                MSurveyTarget surveyTargetModel = SurveyUtils.CreateNewSurveyTarget(surveySelected.Id, 
                                                                                    _vm.SelectedLookupAccount.Name, 
                                                                                    _vm.SelectedLookupAccount.Id);
                _navigationService.Navigate("SurveyTargetExecutionPage", surveyTargetModel);
            }
        }
        
        private void BtnAdd_OnClick(SplitButton splitButton, SplitButtonClickEventArgs args)
        {
            OpenAccountLookup();		
        }
        
        private void MenuFlyoutBtnAdd_OnClick(object sender, RoutedEventArgs e)
        {
            OpenAccountLookup();	
        }
        
        private void OpenAccountLookup()
        {
            // A new lookup and handler on each call, so each opening completes through its own
            // handler.
            var accountLookup = new Lookup(_vm.AccountLookupTitle, "account__v", false){ VMLinkLabel = new VMLinkLabel("account__v") };
            accountLookup.SearchCompleted += accountLookup_SearchCompleted;
            accountLookup.open();
        }
        
        private void AnonymousResponseButtonOnClick(object sender, RoutedEventArgs e)
        {
            // The anonymous survey lookup gets no back-button handler, since there is no account
            // step to return to.
            var surveyLookup = new Lookup(_vm.SurveyLookupTitle, _vm.AnonymousResponseLabel, "survey__v", false);
            surveyLookup.SearchCompleted += anonymousSurveyLookup_SearchCompleted;
            surveyLookup.VMLinkLabel = new VMLinkLabel("survey__v", true, null);
            surveyLookup.open();
        }

        private void anonymousSurveyLookup_SearchCompleted(object sender, SelectionChangedEventArgs e)
        {
            GenericObjectSummary surveySelected = e.AddedItems.ElementAtOrDefault(0) as GenericObjectSummary;
            if (surveySelected != null)
            {
                // No account is supplied; the target is built from the survey Id alone.
                MSurveyTarget surveyTargetModel = SurveyUtils.CreateNewAnonymousSurveyTarget(surveySelected.Id);
                _navigationService.Navigate("SurveyTargetExecutionPage", surveyTargetModel);
            }
        }
    }
}
