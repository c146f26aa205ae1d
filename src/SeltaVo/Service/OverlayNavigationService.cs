using CommonServiceLocator;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Metadata;
using SeltaVo.View.MedicalInquiry;
using SeltaVo.View.OrderManagement;
using SeltaVo.View.Surveys;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.Service
{
    public class OverlayNavigationService : NavigationService
    {
        public OverlayNavigationService()
        {
        }

        private NavigationHistory _finalHistory = new OverlayNavigationHistory();
        private NavigationHistory _miHistory = new OverlayNavigationHistory();
        private NavigationHistory _surveyHistory = new OverlayNavigationHistory();
        private NavigationHistory _orderHistory = new OverlayNavigationHistory();
        private NavigationHistory _userSurveyHistory = new OverlayNavigationHistory();

        public override void ClearHistory()
        {
            base.ClearHistory();

            // Since our pairwise navigation relies on saving Precalls in the return VM,
            // and overlay navigation only deactivates the _finalHistory, the other histories remain active

            var histories = new []{_finalHistory, _miHistory, _surveyHistory, _orderHistory, _userSurveyHistory};

            // Flushing also resets the current state of every history, not only the active one,
            // because ViewModels saved in inactive histories would otherwise survive a clear.
            foreach (var history in histories)
            {
                history.Clear();
                history.FlushCurrentState();
            }
        }

        public override void GoBack()
        {
            if (CanGoBack())
            {
                // The first pop removes the current page. Navigating to the second entry pushes it
                // again from OnFrameNavigated.
                History.Pop(); // We are going back from the current one
                var lastNavigated = History.Pop(); // GoingBack will add this to the history again

                NavigateTo(lastNavigated);
                return;
            }

            // With no history left, the frame is unwound to MainPage and the overlay is closed.
            while (Frame.CanGoBack)
            {
                Frame.GoBack();
            }
            Frame.Navigate(typeof(MainPage));
            CommonServiceLocator.ServiceLocator.Current.GetInstance<OverlayController>().CloseOverlay();
            History.Clear();
            BottomAppBar = null;
        }

        /// <summary>
        /// We want to skip all of the crossChecks that we use for the standard navigation
        /// Also, we want to not have to manage the media objects at all, or attempt to update the current page.
        /// </summary>
        public override void TriggerMediaUpdateIfSafe()
        {
        }

        public override Frame Frame
        {
            get
            {
                return base.Frame;
            }
            set
            {
                base.Frame = value;
                // The user survey history is not given the frame here.
                _finalHistory.frame = value;
                _miHistory.frame = value;
                _surveyHistory.frame = value;
                _orderHistory.frame = value;
            }
        }

        /// <summary>
        /// An additional check to avoid having to call ActivateFinalHistory externally just to check if an order page is saved in history
        /// </summary>
        public bool HasExistingOrder => _orderHistory.Count > 0;

        public void ActivateOrderNavigation()
        {
            base.History = _orderHistory;
        }

        public void ActivateSurveyNavigation()
        {
            base.History = _surveyHistory;
        }

        public void ActivateMedicalnquiryINavigation()
        {
            base.History = _miHistory;
        }

        public void ActivateUserSurveyNavigation()
        {
            base.History = _userSurveyHistory;
        }

        public void ActivateFinalHistory()
        {
            base.History = _finalHistory;
            // Any earlier content of the final history is discarded first. Only one set of overlay
            // pages is carried into it.
            _finalHistory.Clear(); //per code review, we just want to clear this history since we do not properly support coming back to multiple overlays anyway.

            // Because we want to use our technique to only save certain objects in history (see OverlayNavigationHistory.shouldExclude)
            // we will need to access the hidden "Raw" Items in each history.

            var orderItems = _orderHistory.ToArray();
            foreach (var item in orderItems)
            {
                if (item.ReturnVM != null && item.ReturnVM is VMOrder vmOrder)
                {
                    // The product filter on an order ViewModel is cleared before it is moved into
                    // the final history.
                    vmOrder.ProductFilterId = null;
                }
                // Order pages are pushed first, then medical inquiry pages, then survey pages, so
                // survey pages end up on top. User survey pages are dropped.
                _finalHistory.Push(item);
            }

            _orderHistory.Clear();


            var medicalInquiryItems = _miHistory.ToArray();
            foreach (var item in medicalInquiryItems)
            {
                _finalHistory.Push(item);
            }

            _miHistory.Clear();

            var surveyItems = _surveyHistory.ToArray();
            foreach (var item in surveyItems)
            {
                _finalHistory.Push(item);
            }

            _surveyHistory.Clear();

            _userSurveyHistory.Clear();
        }

        public override void NavigateToCurrent()
        {
            var si = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>();
            

            if (History.Count == 0)
            {
                while (Frame.CanGoBack)
                {
                    Frame.GoBack();
                }
                Frame.Navigate(typeof(MainPage));
                return;
            }
            // PopRaw is used because Navigate will push this entry again through OnFrameNavigated.
            var lastNavigated = History.PopRaw(); // We are going to remove and push it back again, but we avoid the extra pushes and clearForwardHistory

            var navParams = new TortenexNavigationContext()
            {
                Filters = lastNavigated.Filters,
                Parameters = lastNavigated.Parameters
            };
            if (isTopLevelList(lastNavigated))
            {
                Navigate(lastNavigated.PageType, navParams);
                return;
            }
            if (lastNavigated.State == eObjectState.NewForChild)
            {
                Navigate(lastNavigated.PageType, si.CreateInstance(lastNavigated.ModelId, lastNavigated.SObject, lastNavigated.RecordType, eObjectState.NewForChild, lastNavigated.Parameters));
                return;
            }
            else if (lastNavigated.State == eObjectState.Edit || lastNavigated.State == eObjectState.Continue)
            {
                // Edit and Continue states are not restored. The frame is unwound to MainPage
                // instead.
                while (Frame.CanGoBack)
                {
                    Frame.GoBack();
                }
                Frame.Navigate(typeof(MainPage));
                return;
            }
            else if ((lastNavigated.PageType == typeof(SurveyTargetExecutionPage))) 
            {
                Navigate(lastNavigated.PageType, lastNavigated.ReturnVM);
                return;
            }
            else if (lastNavigated.returnToVM && lastNavigated.ReturnVM != null)
            {
                Navigate(lastNavigated.PageType, lastNavigated.ReturnVM);
                return;
            }
            
            else
            {
                var vm = si.CreateInstance(lastNavigated.ModelId, lastNavigated.SObject, lastNavigated.RecordType, lastNavigated.State);
                Navigate(lastNavigated.PageType, vm);
            }
        }

        protected override void OnFrameNavigated(object sender, NavigationEventArgs e)
        {
            // Back navigations are not recorded, because GoBack re-navigates forward to the
            // previous entry instead.
            if (e.NavigationMode == NavigationMode.Back)
            {
                return;
            }
            if (!(e.Content is Page newPage))
            {
                return;
            }
            // The third argument is true unless the parameter is a ViewModel that allows the back
            // button in the overlay.
            var state = new TortenexNavigationState(e.Parameter, e.SourcePageType, (e.Parameter == null || !(e.Parameter is VMBase vm) || !vm.AllowBackButtonInOverlay));
            var recent = History.ToArray();
            var skipPush = false;
            // A medical inquiry with the MPI signal active is not pushed again if the history
            // already holds one with the same record type.
            if (state.ReturnVM != null && state.ReturnVM is VMMedicalInquiry miVm && miVm.IsMPISectionSignalActive && recent.Length > 0 )
            {
                // Check history for special case duplicate:
                foreach(var histItem in recent)
                {
                    if (histItem.ReturnVM != null)
                    {
                        if (histItem.ReturnVM is VMMedicalInquiry newMi && newMi.IsMPISectionSignalActive && newMi.RecordTypeId == (state.ReturnVM as VMMedicalInquiry).RecordTypeId)
                        {
                            skipPush = true;
                            break;
                        }
                    }
                }
            }
            if (!skipPush)
            {
                History.Push(state);
            }
            

            if (newPage.TopAppBar != null)
            {
                // The top app bar is removed from each page shown in the overlay, and the page's
                // bottom bar becomes the service's bottom bar.
                newPage.TopAppBar = null;
            }
            BottomAppBar = newPage.BottomAppBar;
        }

        public new NavigationHistory History => base.History;
    }
}
