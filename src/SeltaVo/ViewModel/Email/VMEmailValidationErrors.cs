/*
 * View model for an email validation error popup, holding error blocks, catalog-based title and
 * close labels, and two flags for a short-lived pill and a detail view. ShowErrorPill sets both
 * flags and starts a five-second DispatcherTimer whose single tick clears only the pill flag, so
 * the detail stays open until CloseErrorDetailPopupCommand runs. Closing clears both flags and
 * then trims send-email flow pages from navigation history before going back.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Email
{
    public class VMEmailValidationErrors :TortenexObservableObject
    {
        private bool _isErrorPillOpen = false;
        private bool _isErrorDetailOpen = false;
        private RelayCommand _closeErrorDetailPopupCommand = null;
        private DispatcherTimer _dispatcher;

        public ObservableCollection<EmailValidationErrorBlock> ErrorBlocks { get; } = new ObservableCollection<EmailValidationErrorBlock>();

        public string TitleBar =>
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_VALIDATION_RULE, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Validation Rule");

        public string CloseLabel =>
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLOSE, MessageCatalogConstants.MSG_CAT_COMMON, "Close");

        public bool IsErrorPillOpen
        {
            get => _isErrorPillOpen;
            // The setter is private, so only ShowErrorPill, the timer tick and the close command
            // change this flag, each through SetProperty so the view is notified.
            private set => SetProperty(ref _isErrorPillOpen, value);
        }

        public bool IsErrorDetailOpen
        {
            get => _isErrorDetailOpen;
            private set => SetProperty(ref _isErrorDetailOpen, value);
        }

        /// <summary>
        /// Created on first access and cached, so bindings always get the same command instance.
        /// </summary>
        public RelayCommand CloseErrorDetailPopupCommand => _closeErrorDetailPopupCommand ?? (_closeErrorDetailPopupCommand = new RelayCommand(CloseErrorDetailPopup));

        public void ShowErrorPill()
        {
            // Runs through DispatcherHelper.CheckBeginInvokeOnUi because the flags feed the view
            // and a DispatcherTimer is created in StartDispatcher.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                this.IsErrorDetailOpen = true;
                this.IsErrorPillOpen = true;
                StartDispatcher(5);
            });
        }
        // Navigate back to page next to the approved email document
        public void ExitEMSentEmailPage()
        {
            var navService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();

            // The inline comment below reads this array newest first, so index 0 is the most
            // recent page.
            TortenexNavigationState[] navStates = navService.History.ToArray(); ;
            if (navStates != null && navStates.Length >= 3)
            {

                // A mismatch in any of the top three entries returns without popping or going
                // back.
                if (navStates[0].PageType.Name != "EMSendEmailPage" || navStates[1].PageType.Name != "EMSelectRecipientPage" || navStates[2].PageType.Name != "EMSelectTemplatePage")
                    return;
                else
                {
                    // email, recipient, template from screen newest to oldest
                    navService.History.Pop();
                    navService.History.Pop();
                    navService.History.Pop();
                }
            }

            // Reached after the three pops, or directly when history holds fewer than three
            // entries; any remaining flow page stops the GoBack.
            if (navService.History.ToArray().Any(x => x.PageType.Name == "EMSendEmailPage" || x.PageType.Name == "EMSelectRecipientPage" || x.PageType.Name == "EMSelectTemplatePage"))
                return;

            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().GoBack();
        }

        // private methods
        private void StartDispatcher(int durationSecond)
        {
            // Zero or negative durations return before StopDispatcher, so a running timer keeps
            // going.
            if (durationSecond <= 0)
                return;

            // Stopping first means repeated ShowErrorPill calls restart the five-second countdown
            // instead of adding another timer.
            StopDispatcher();
            _dispatcher = new DispatcherTimer();
            _dispatcher.Tick += _dispatcher_Tick;
            _dispatcher.Interval = new TimeSpan(hours: 0, minutes: 0, seconds: durationSecond);
            _dispatcher.Start();
        }

        private void StopDispatcher()
        {
            if (_dispatcher != null)
            {
                _dispatcher.Stop();
                _dispatcher.Tick -= _dispatcher_Tick;
                _dispatcher = null;
            }
        }

        private void _dispatcher_Tick(object sender, object e)
        {
            // The timer fires once: it is stopped, unsubscribed and dropped before the pill
            // closes.
            StopDispatcher();
            this.IsErrorPillOpen = false;
        }

        private void CloseErrorDetailPopup()
        {
            this.IsErrorPillOpen = false;
            this.IsErrorDetailOpen = false;
            // Both flags are cleared before navigation, whether or not ExitEMSentEmailPage
            // actually goes back.
            ExitEMSentEmailPage();
        }
    }
}
