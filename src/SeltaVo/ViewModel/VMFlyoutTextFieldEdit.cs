/*
 * Backs a flyout that edits one text field of an SObject, holding its title, label, current text
 * and the target object. Each setter raises a change only when the value actually differs. The
 * save command receives the SObject as its parameter, while cancel takes none.
 */
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    public class VMFlyoutTextFieldEdit : TortenexObservableObject
    {
        private string _title;
        private string _fieldLabel;
        private string _fieldText;
        private SObject _sObject;

        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        public string FieldLabel
        {
            get => _fieldLabel;
            set
            {
                if (_fieldLabel != value)
                {
                    _fieldLabel = value;
                    RaisePropertyChanged(nameof(FieldLabel));
                }
            }
        }

        public string FieldText
        {
            get => _fieldText;
            set
            {
                if (_fieldText != value)
                {
                    _fieldText = value;
                    RaisePropertyChanged(nameof(FieldText));
                }
            }
        }

        public SObject SObject
        {
            get => _sObject;
            set
            {
                if (_sObject != value)
                {
                    _sObject = value;
                    RaisePropertyChanged(nameof(SObject));
                }
            }
        }

        /// <summary>
        /// Each read queries the message catalog and falls back to 'Save' when no entry exists.
        /// </summary>
        public string SaveButtonText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
            }
        }

        public string CancelButtonText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }
        
        public RelayCommand<SObject> Commandsave__v { get; set; }

        public RelayCommand Commandcancel__v { get; set; }

        /// <summary>
        /// The base cleanup runs first, then the object reference is cleared through the field, so
        /// no property change is raised for it.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            _sObject = null;
        }
    }
}
