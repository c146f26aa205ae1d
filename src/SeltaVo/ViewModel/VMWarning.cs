/*
 * Abstract base for custom warning popups. It holds the bindable title, message, button
 * visibilities and captions, an inline error message, the popup open state and a password-required
 * flag, while subclasses supply the yes and no commands. Unlike the change-checking setters
 * elsewhere, each setter here stores the value and raises change unconditionally.
 */
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// This class is used to display Custom Warning messages
    /// </summary>
    public abstract class VMWarning : TortenexObservableObject
    {
        private string _warningTitle;
        /// <summary>
        /// Only this flag starts true; every other field starts at its default of false or null.
        /// </summary>
        private bool _useNormalPrimaryStyling = true;
        private string _warningMessage;
        private bool _isYesButtonVisible;
        private bool _isNoButtonVisible;
        private bool _isUnlockButtonVisible;
        private string _errorMessage;
        private bool _showErrorMessage;
        private string _yesContent;
        private string _noContent;
        private bool _isPopupOpen;
        private bool _isPasswordRequired;

        /// <summary>
        /// Abstract getters that a subclass must implement to return the commands behind the yes
        /// and no buttons.
        /// </summary>
        public abstract RelayCommand YesCommand { get; }
        public abstract RelayCommand NoCommand { get; }

        public string WarningTitle
        {
            get { return _warningTitle; }
            set
            {
                // There is no equality check, so assigning the same text still raises a
                // WarningTitle change and bindings refresh on every set.
                _warningTitle = value;
                RaisePropertyChanged("WarningTitle");
            }
        }

        public bool UseNormalPrimaryStyling
        {
            get { return _useNormalPrimaryStyling; }
            set
            {
                _useNormalPrimaryStyling = value;
                RaisePropertyChanged("UseNormalPrimaryStyling");
            }
        }

        public string WarningMessage
        {
            get { return _warningMessage; }
            set
            {
                _warningMessage = value;
                RaisePropertyChanged("WarningMessage");
            }
        }

        public bool IsYesButtonVisible
        {
            get { return _isYesButtonVisible; }
            set
            {
                _isYesButtonVisible = value;
                RaisePropertyChanged("IsYesButtonVisible");
            }
        }

        public bool IsNoButtonVisible
        {
            get { return _isNoButtonVisible; }
            set
            {
                _isNoButtonVisible = value;
                RaisePropertyChanged("IsNoButtonVisible");
            }
        }

        /// <summary>
        /// The yes, no and unlock visibility flags are independent, and nothing here keeps them
        /// consistent with each other.
        /// </summary>
        public bool IsUnlockButtonVisible
        {
            get { return _isUnlockButtonVisible; }
            set
            {
                _isUnlockButtonVisible = value;
                RaisePropertyChanged("IsUnlockButtonVisible");
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// ShowErrorMessage is separate from ErrorMessage, so setting the text alone does not
        /// change this flag.
        /// </summary>
        public bool ShowErrorMessage
        {
            get { return _showErrorMessage; }
            set
            {
                _showErrorMessage = value;
                RaisePropertyChanged("ShowErrorMessage");
            }
        }

        public string YesContent
        {
            get { return _yesContent; }
            set
            {
                _yesContent = value;
                RaisePropertyChanged("YesContent");
            }
        }

        public string NoContent
        {
            get { return _noContent; }
            set
            {
                _noContent = value;
                RaisePropertyChanged("NoContent");
            }
        }

        /// <summary>
        /// Setting IsPopupOpen only stores the flag and raises change; nothing in this class acts
        /// on it beyond that.
        /// </summary>
        public bool IsPopupOpen
        {
            get { return _isPopupOpen; }
            set
            {
                _isPopupOpen = value;
                RaisePropertyChanged("IsPopupOpen");
            }
        }

        public bool IsPasswordRequired
        {
            get { return _isPasswordRequired; }
            // With a protected setter, only this class and its subclasses can set the password
            // requirement, while bindings can still read it.
            protected set
            {
                _isPasswordRequired = value;
                RaisePropertyChanged("IsPasswordRequired");
            }
        }
    }
}
