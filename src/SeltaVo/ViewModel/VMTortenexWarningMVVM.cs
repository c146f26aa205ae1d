/*
 * Bindable state for a warning dialog with OK and cancel actions: a main message, a list of
 * secondary messages, button captions, and a command plus parameter for each button. Captions
 * start from the message catalog with English defaults, while commands and parameters stay null
 * until the caller sets them. Each setter raises change only when the new value differs from the
 * stored one.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    public class VMTortenexWarningMVVM : TortenexObservableObject
    {
        #region Properties

        /// <summary>
        /// Default captions are looked up in the Common catalog once, when the instance is built,
        /// with Ok and Cancel as the defaults.
        /// </summary>
        private string _okMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, "Common", "Ok");
        private string _cancelMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, "Common", "Cancel");
        private string _MainMessage;
        /// <summary>
        /// Created once and exposed without a setter, so callers change the items in place and the
        /// collection reports those changes itself.
        /// </summary>
        private ObservableCollection<string> _secondaryMessages = new ObservableCollection<string>();
        private object _okParameter;
        private object _cancelParameter;

        private RelayCommand<object> _okCommand;

        public RelayCommand<object> OKCommand
        {
            get { return _okCommand; }
            set
            {
                // This is a reference comparison, so assigning the same command instance raises no
                // notification.
                if (_okCommand != value)
                {
                    _okCommand = value;
                    RaisePropertyChanged("OKCommand");
                }
            }
        }

        public string OKMessage
        {
            get { return _okMessage; }
            set
            {
                // String != compares content, so setting identical text raises nothing.
                if (_okMessage != value)
                {
                    _okMessage = value;
                    RaisePropertyChanged("OKMessage");
                }
            }
        }


        private RelayCommand<object> _cancelCommand;

        public RelayCommand<object> CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (_cancelCommand != value)
                {
                    _cancelCommand = value;
                    RaisePropertyChanged("CancelCommand");
                }
            }
        }

        public string CancelMessage
        {
            get { return _cancelMessage; }
            set
            {
                if (_cancelMessage != value)
                {
                    _cancelMessage = value;
                    RaisePropertyChanged("CancelMessage");
                }
            }
        }


        public string MainMessage
        {
            get { return _MainMessage; }
            set
            {
                if (_MainMessage != value)
                {
                    _MainMessage = value;
                    RaisePropertyChanged("MainMessage");
                }
            }
        }

        public object OkParameter
        {
            get { return _okParameter; }
            set
            {
                // For object values, != compares references, so two separately boxed 5s count as a
                // change and raise notification.
                if (_okParameter != value)
                {
                    _okParameter = value;
                    RaisePropertyChanged("OkParameter");
                }
            }
        }

        public object CancelParameter
        {
            get { return _cancelParameter; }
            set
            {
                if (_cancelParameter != value)
                {
                    _cancelParameter = value;
                    RaisePropertyChanged("CancelParameter");
                }
            }
        }

        public ObservableCollection<string> SecondaryMessages
        {
            get { return _secondaryMessages; }
        }

        #endregion
    }
}
