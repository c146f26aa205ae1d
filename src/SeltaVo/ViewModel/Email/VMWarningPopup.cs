/*
 * Bindable state for a warning popup: message, header, visibility and an IsBound flag, each of
 * which notifies when it changes. The OK button label is read from the message catalog.
 */
using System;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Email
{
    public class VMWarningPopup : TortenexObservableObject
    {
        public string MainMessage
        {
            get { return _mainMessage; }
            set
            {
                 if( _mainMessage != value )
                {
                    _mainMessage = value;
                    RaisePropertyChanged("MainMessage");
                }
            }
        }
        public string Header
        {
            get { return _header; }
            set
            {
                // Uses the base class's SetProperty, unlike the hand-written checks in the other
                // setters.
                SetProperty(ref _header, value);
            }
        }
        public String OkButton
        {
            get
            {
                // Looked up on every read with "Common" and "OK" as the default arguments. It
                // raises no change notification, so bindings read it once.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, 
                    "Common", "OK");
            }
        }
        public bool ShowWarning 
        {
            get { return _ShowWarning; }
            set
            {
                if (_ShowWarning != value)
                {
                    _ShowWarning = value;
                    RaisePropertyChanged("ShowWarning");
                }
            }
        }

        public bool IsBound
        {
            get { return _IsBound; }
            set
            {
                if (_IsBound != value)
                {
                    _IsBound = value;
                    RaisePropertyChanged("IsBound");
                }
            }
        }
        /// <summary>
        /// The backing fields are declared after the properties that use them.
        /// </summary>
        private String _mainMessage;
        private String _header;
        private bool _ShowWarning;
        private bool _IsBound;
    }
}
