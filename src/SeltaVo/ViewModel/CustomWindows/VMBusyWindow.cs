/*
 * Drives a busy window around one asynchronous job that reports success or failure as a bool.
 * Start awaits the work function and then calls the success callback, turns on the retry option,
 * or calls the fail callback. The Retry and Cancel commands are bound to the view; retry runs the
 * retry function and ends in the success or fail callback. Button captions come from the common
 * message catalog with English fallbacks.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Localization;
using SeltaVo.Logging;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.CustomWindows
{
    public class VMBusyWindow : TortenexObservableObject
    {
        private Func<Task<bool>> _workFunc;
        private Func<Task<bool>> _retryFunc;
        private Action _cancelAction;
        private Action _successAction;
        private Action _failAction;

        private RelayCommand _cancelCommand;
        private RelayCommand _retryCommand;
        private bool _showRetry;
        private string _errorText;

        /// <summary>
        /// Every callback is optional except workFunc, which Start awaits directly. Whether Start
        /// offers a retry or fails at once depends on whether retryFunc is null.
        /// </summary>
        public VMBusyWindow(Func<Task<bool>> workFunc, Action cancelAction, Func<Task<bool>> retryFunc, Action succesAction, Action failAction)
        {
            _workFunc = workFunc;
            _retryFunc = retryFunc;
            _cancelAction = cancelAction;
            _successAction = succesAction;
            _failAction = failAction;

            _cancelCommand = new RelayCommand(CancelExecution);
            _retryCommand = new RelayCommand(RetryExecution);
        }

        public RelayCommand RetryCommand => _retryCommand;
        public RelayCommand CancelCommand => _cancelCommand;

        /// <summary>
        /// The returned task is discarded, so the command returns at once while the retry runs on.
        /// </summary>
        private void RetryExecution()
        {
            _ = RetryAsync();
        }

        /// <summary>
        /// A failed retry goes straight to the fail callback; it does not show the retry option
        /// again.
        /// </summary>
        private async Task RetryAsync()
        {
            if (await _retryFunc())
            {
                _successAction?.Invoke();
            }
            else
            {
                _failAction?.Invoke();
            }
        }
        public bool ShowRetry
        {
            get { return _showRetry; }
            set => SetProperty(ref _showRetry, value);
        }

        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }

        private void CancelExecution()
        {
            _cancelAction?.Invoke();
        }

        /// <summary>
        /// Localized caption with "Cancel" as the default when the catalog has no entry.
        /// </summary>
        public string LabelCancel
        {
            get
            {
                //"Cancel"
                return MessageManager.getMessageCatalogWithDefault("CANCEL",
                    MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }

        public string LabelRetry
        {
            get
            {
                //"Retry"
                return MessageManager.getMessageCatalogWithDefault("RETRY",
                    MessageCatalogConstants.MSG_CAT_COMMON, "Retry");
            }
        }

        /// <summary>
        /// On failure with a retry function, only ShowRetry changes and no callback runs. The
        /// window then waits for the user to press Retry or Cancel.
        /// </summary>
        public async Task Start()
        {
            if (await _workFunc())
            {
                _successAction?.Invoke();
            }
            else
            {
                if (_retryFunc != null)
                {
                    ShowRetry = true;
                }
                else
                {
                    _failAction?.Invoke();
                }
            }
        }
    }
}
