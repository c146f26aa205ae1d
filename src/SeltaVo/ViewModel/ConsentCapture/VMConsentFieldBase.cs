/*
 * Holds the view-model entries that make up a consent capture form. Each concrete class reports a
 * ConsentTypeFieldType, which a view can use to tell the kinds apart. The disclaimer and
 * lines-placeholder classes keep a VMConsentType back reference. The checkbox classes keep HTML
 * text, a field name, a required flag and checked and enabled state. Property setters raise a
 * change notification only when the new value differs from the stored one. Changing IsChecked also
 * runs an injected command and callback, so the owner can re-evaluate required consents and
 * enablement.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.ViewModels.Validators;

namespace SeltaVo.ViewModel.ConsentCapture
{
    #region Fields

    /// <summary>
    /// FieldType is the only member, so a subclass is identified by the enum value it returns
    /// rather than by extra state.
    /// </summary>
    public abstract class VMConsentFieldBase : TortenexObservableObject
    {
        public abstract ConsentTypeFieldType FieldType { get; }
    }

    public class VMDisclaimerField : VMConsentFieldBase
    {
        private string _HTMLText;
        private VMConsentType _vm;
        public override ConsentTypeFieldType FieldType
        {
            get { return ConsentTypeFieldType.Disclaimer; }
        }
        public string HTMLText
        {
            get { 
                return _HTMLText; 
            }
            // String != compares content, so assigning the same text again raises no notification.
            set {
                if (_HTMLText != value)
                {
                    _HTMLText = value;
                    RaisePropertyChanged("HTMLText");
                }
            }
        }
        public VMConsentType VMConsentType
        {
            get
            {
                return _vm;
            }
            set
            {
                if (_vm != value)
                {
                    _vm = value;
                    RaisePropertyChanged("VMConsentType");
                }
            }
        }

        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged is raised while the object is
        /// being built.
        /// </summary>
        public VMDisclaimerField(String HtmlText, VMConsentType vm)
        {
            _HTMLText = HtmlText;
            _vm = vm;
        }
                
    }

    /// <summary>
    /// Reuses the text and VMConsentType storage of VMDisclaimerField; only the reported FieldType
    /// changes, to OptOutDisclaimer.
    /// </summary>
    public class VMOptOutDisclaimerField : VMDisclaimerField
    {
        public VMOptOutDisclaimerField (String HtmlText, VMConsentType vm):base(HtmlText,vm)
        {
            
        }

        public override ConsentTypeFieldType FieldType
        {
            get
            {
                return ConsentTypeFieldType.OptOutDisclaimer;
            }
        }
    }

    /// <summary>
    /// Carries no content of its own, only the VMConsentType it belongs to, and reports itself as
    /// Lines.
    /// </summary>
    public class VMConsentLinesPlaceHolder : VMConsentFieldBase
    {
        private VMConsentType _vm;
        public override ConsentTypeFieldType FieldType
        {
            get { return ConsentTypeFieldType.Lines; }
        }
        public VMConsentType VMConsentType
        {
            get
            {
                return _vm;
            }
            set
            {
                if (_vm != value)
                {
                    _vm = value;
                    RaisePropertyChanged("VMConsentType");
                }
            }
        }

        public VMConsentLinesPlaceHolder(VMConsentType vm)
        {
            _vm = vm;
        }
    }

    /// <summary>
    /// Same as the lines placeholder except FieldType reports OptOutLines.
    /// </summary>
    public class VMConsentLinesOptOutPlaceHolder : VMConsentLinesPlaceHolder
    {
        public VMConsentLinesOptOutPlaceHolder(VMConsentType vm)
            : base(vm)
        {
            
        }

        public override ConsentTypeFieldType FieldType
        {
            get
            {
                return ConsentTypeFieldType.OptOutLines;
            }
        }
    }

    public class VMConsentFieldCheckbox : VMConsentFieldBase
    {
        /// <summary>
        /// Both the command and the callback come from the constructor, and either may be null;
        /// IsChecked tests each before use.
        /// </summary>
        private RelayCommand _checkRequiredCommand;
        private Action _enableCheck;
        private string _HTMLText;
        private string _fieldName;
        private bool _isRequred;
        private bool _isChecked;
        /// <summary>
        /// Starts true, so a new checkbox is enabled until something sets IsEnabled false.
        /// </summary>
        private bool _isEnabled = true;

        public override ConsentTypeFieldType FieldType
        {
            get { return ConsentTypeFieldType.CheckBox; }
        }
        public string HTMLText
        {
            get
            {
                return _HTMLText;
            }
            set
            {
                if (_HTMLText != value)
                {
                    _HTMLText = value;
                    RaisePropertyChanged("HTMLText");
                }
            }
        }
        public string FieldName
        {
            get
            {
                return _fieldName;
            }
            set
            {
                if (_fieldName != value)
                {
                    _fieldName = value;
                    RaisePropertyChanged("FieldName");
                }
            }
        }
        public Boolean IsRequired
        {
            get
            {
                return _isRequred;
            }
            set
            {
                if (_isRequred != value)
                {
                    _isRequred = value;
                    RaisePropertyChanged("IsRequired");
                }
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked != value)
                {
                    // The new value is stored and announced before the command and callback run,
                    // so they read the updated state. When the value is unchanged, neither of them
                    // runs.
                    _isChecked = value;
                    RaisePropertyChanged("IsChecked");

                    if (_checkRequiredCommand != null)
                    {
                        // Execute is called directly with a null argument.
                        _checkRequiredCommand.Execute(null);
                    }

                    if (_enableCheck != null)
                    {
                        _enableCheck();
                    }
                }
            }
        }

        public Boolean IsEnabled
        {
            get { return _isEnabled; }
            set 
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }


        /// <summary>
        /// IsChecked is not a parameter, so every checkbox starts unchecked and no callback fires
        /// during construction.
        /// </summary>
        public VMConsentFieldCheckbox(String HtmlText, bool isRequired, String fieldName, RelayCommand CheckRequiredCommand, Action enableCheck)
        {
            _HTMLText = HtmlText;
            _isRequred = isRequired;
            _fieldName = fieldName;
            _checkRequiredCommand = CheckRequiredCommand;
            _enableCheck = enableCheck;
        }
    }

    /// <summary>
    /// Adds a VMConsentType reference to the checkbox; the IsChecked behaviour, command and
    /// callback are inherited unchanged.
    /// </summary>
    public class VMConsentActivityFieldCheckBox : VMConsentFieldCheckbox
    {
        private VMConsentType _vm;

        public override ConsentTypeFieldType FieldType
        {
            get
            {
                return ConsentTypeFieldType.ActivityCheckBox;
            }
        }
        public VMConsentType VMConsentType
        {
            get
            {
                return _vm;
            }
            set
            {
                if (_vm != value)
                {
                    _vm = value;
                    RaisePropertyChanged("VMConsentType");
                }
            }
        }


        public VMConsentActivityFieldCheckBox(VMConsentType vm, String HtmlText, bool isRequired, String fieldName, RelayCommand CheckRequiredCommand, Action enableCheck)
            :base(HtmlText, isRequired,fieldName,CheckRequiredCommand, enableCheck)
        {
            _vm = vm;
        }
    }

    #endregion
}
