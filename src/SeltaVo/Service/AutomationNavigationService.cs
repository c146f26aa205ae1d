using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.Metadata;
using SeltaVo.Service.InitializationHelpers;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;

using CommonServiceLocator;

namespace SeltaVo.Service
{
    //Manages the state of the app in reference to what page is selected and what page the app came from.
    public class AutomationNavigationService : NavigationService
    {
        //This will manage the navigation of the app.
        private PsuedoFrame _frame;
        /// <summary>
        /// The result of the last page initialization; GoBack and the navigated-from handler read
        /// it.
        /// </summary>
        private BaseInitializationResult _currentVM;
        private AutomationNavigationHistory _history = new();
        private InitializationGateway _gateWay = new();
        public AutomationNavigationService()
        {
            _frame = new PsuedoFrame();
            _frame.NavigatedFrom += NavigatedFrom;
            _frame.NavigatedTo += NavigatedTo;
        }
        //History holds on to past visited pages ensuring that we can go to the referring page when hitting back
        public override NavigationHistory History { get => _history; set { } }
        /// <summary>
        /// No real XAML frame is used; pages are driven through PsuedoFrame instead.
        /// </summary>
        public override Frame Frame { get => null; set { } }
        public override void TriggerMediaUpdateIfSafe() { }
        protected override void OnFrameNavigated(object sender, Microsoft.UI.Xaml.Navigation.NavigationEventArgs e) { }
        /// <summary>
        /// async void: the leave step is not awaited by the frame, so it may still be running when
        /// the next page starts initializing.
        /// </summary>
        private async void NavigatedFrom(object sender, PsuedoFrameNavigationFromEventArgs e)
        {
            if (_currentVM != null) {
                await _gateWay.NavigateFromPage(_currentVM);
            }

        }
        private async void NavigatedTo(object sender, PsuedoFrameNavigationToEventArgs e)
        {
            NavigatedViewModel = e.Parameter;
            // The page is pushed onto history only after its initialization finishes.
            CurrentVM = await _gateWay.NavigateToPage(e.sourcePageType, e.Parameter);
            //Create a new navigation state to track the page we're navigating to for when we need to back out
            TortenexNavigationState tortenexVNavigationState = new(e.Parameter, e.sourcePageType, false);

            History.Push(tortenexVNavigationState);

        }
        public override void GoBack()
        {
            // Excluded pages and an unset current page skip the history stack entirely.
            if (CurrentVM == null || AutomationNavigationHistory.Exclude.Contains(CurrentVM.PageType))
            {
                ExcludedPageGoBack();
                return;
            }
            if (CanGoBack())
            {
                // The first pop removes the current page and the second yields the previous one,
                // which NavigateTo pushes again on arrival.
                History.Pop();
                var navigationHistory = History.Pop();
                // Navigate to the previous top of the stack
                NavigateTo(navigationHistory);
            }
            else
            {
                Navigate(typeof(VHomePage));
            }

        }
        public override void NavigateToCurrent()
        {
            // Pops the current entry; the navigation that follows pushes it back.
            var navigationHistory = History.Pop();
            // When going back to a list we have to re-specify the parameter, however the parameter for a list isn't stored in history, instead we have to rebuild it here
            var parameter = new TortenexNavigationContext();
            parameter.Filters = navigationHistory.Filters;
            parameter.Parameters = navigationHistory.Parameters;
            // Top-level lists are rebuilt from stored filters and parameters only.
            if (isTopLevelList(navigationHistory))
            {
                Navigate(navigationHistory.PageType, parameter);
                return;
            }
            // New VM is needed to pass parameters. The navigation history doesn't store properties so we have to rebuild it here
            if (navigationHistory.State == eObjectState.Clone)
            {
                Navigate(navigationHistory.PageType, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(navigationHistory.ModelId, navigationHistory.SObject, navigationHistory.RecordType, eObjectState.Clone,
                    navigationHistory.Parameters));
                return;
            }
            else if (navigationHistory.State == eObjectState.New || navigationHistory.State == eObjectState.Edit)
            {
                //This exists because we don't store enough information to properly refresh an existing page as the error list is transient
                _frame.OnNavigatedFrom(CurrentVM);
                History.Push(navigationHistory);
            }
            else
            {
                var vmBase = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(navigationHistory.ModelId, navigationHistory.SObject, navigationHistory.RecordType, navigationHistory.State, null);
                Navigate(navigationHistory.PageType, vmBase);
            }
        }
        public override void Navigate(Type sourcePageType)
        {
            // The leave handler runs before the arrival so the old page is torn down first.
            _frame.OnNavigatedFrom(CurrentVM);
            _frame.OnNavigatedTo(sourcePageType, null);


        }

        public override void Navigate(Type sourcePageType, object parameter)
        {
            _frame.OnNavigatedFrom(CurrentVM);
            _frame.OnNavigatedTo(sourcePageType, parameter);
        }

        public BaseInitializationResult CurrentVM { get => _currentVM; set => _currentVM = value; }
    }
}
