/*
 * Edits the 'received by' name and title of a signature's acknowledgement record. The constructor
 * copies the five received-by values from vmSignature.VMAOC.AOC into plain properties, so edits
 * stay local until Save writes them back. The field labels are looked up on each read from the
 * metadata of content_acknowledgement__v. The button texts come from the message catalog with
 * English defaults.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Settings;
using SeltaVo.ViewModel.AOC;

namespace SeltaVo.ViewModel
{
    internal class VMFlyoutReceiverEdit : TortenexObservableObject
    {
        private VMAOCSignature _vmSignature;
        private string _title;

        public VMAOCSignature VMSignature => _vmSignature;

        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Resolved once per instance through the service locator when the object is constructed.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public VMFlyoutReceiverEdit(VMAOCSignature vmSignature)
        {
            received_by__v = vmSignature.VMAOC.AOC.received_by__v;
            received_by_firstname__v = vmSignature.VMAOC.AOC.received_by_firstname__v;
            received_by_middle__v = vmSignature.VMAOC.AOC.received_by_middle__v;
            received_by_lastname__v = vmSignature.VMAOC.AOC.received_by_lastname__v;
            received_title__v = vmSignature.VMAOC.AOC.received_title__v;            
            _vmSignature = vmSignature;
        }

        public string ReceivedByLabel
        {
            get
            {
                Field receivedByField = _metadataProvider.GetObjectField(
                    "received_by__v", "content_acknowledgement__v", true);
                
                // An empty label is shown when the metadata has no such field.
                return receivedByField != null ? receivedByField.Label : "";
            }
        }

        public string ReceivedByFirstNameLabel
        {
            get
            {
                Field firstNameField = _metadataProvider.GetObjectField(
                    "received_by_firstname__v", "content_acknowledgement__v", true);
                return firstNameField != null ? firstNameField.Label : "";
            }
        }

        public string ReceivedByMiddleLabel
        {
            get
            {
                Field middleNameField = _metadataProvider.GetObjectField(
                    "received_by_middle__v", "content_acknowledgement__v", true);
                return middleNameField != null ? middleNameField.Label : "";
            }
        }

        public string ReceivedByLastNameLabel
        {
            get
            {
                Field lastNameField = _metadataProvider.GetObjectField(
                    "received_by_lastname__v", "content_acknowledgement__v", true);
                return lastNameField != null ? lastNameField.Label : "";
            }
        }
        
        public string ReceivedByTitleLabel
        {
            get
            {
                Field titleField = _metadataProvider.GetObjectField(
                    "received_title__v", "content_acknowledgement__v", true);
                // Unlike the other labels, this one falls back to a fixed English text instead of
                // an empty string.
                return titleField != null ? titleField.Label : "Received by Title";
            }
        }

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

        #region ReceivedBy-Properties
        /// <summary>
        /// These are plain auto-properties, so changes to them raise no property notifications.
        /// </summary>
        public string received_by__v { get; set; }
        public string received_by_firstname__v { get; set; }
        public string received_by_middle__v { get; set; }
        public string received_by_lastname__v { get; set; }
        public string received_title__v { get; set; }                     
        #endregion             
        
        public RelayCommand Commandsave__v { get; set; }
        public RelayCommand Commandcancel__v { get; set; }
        
        /// <summary>
        /// When ShowReceivedByFirstLastNames is set, received_by__v is built from the name parts,
        /// and each non-empty part after the first gets a leading space. If the last name matches
        /// AppConst.CjkRegex, the order is last, middle, first. Otherwise it is first, middle,
        /// last, with the first name used as is; for example, 'Ann', '' and 'Lee' give 'Ann Lee'.
        /// Without that flag, the edited received_by__v is copied over directly.
        /// </summary>
        internal void Save()
        {
            if (_vmSignature.ShowReceivedByFirstLastNames)
            {
                string middleName = string.IsNullOrEmpty(received_by_middle__v) ? 
                                        string.Empty : 
                                        string.Format(" {0}", received_by_middle__v);
                string lastName = string.IsNullOrEmpty(received_by_lastname__v) ? 
                    string.Empty : 
                    string.Format(" {0}", received_by_lastname__v);
                string firstName = string.IsNullOrEmpty(received_by_firstname__v) ? 
                    string.Empty : 
                    string.Format(" {0}", received_by_firstname__v);
                if (!string.IsNullOrEmpty(received_by_lastname__v) && AppConst.CjkRegex.IsMatch(received_by_lastname__v))
                {
                    _vmSignature.VMAOC.AOC.received_by__v = received_by_lastname__v + middleName + firstName;
                }
                else
                {
                    _vmSignature.VMAOC.AOC.received_by__v = received_by_firstname__v + middleName + lastName;
                }                       
            }
            else          
            {
                _vmSignature.VMAOC.AOC.received_by__v = received_by__v;
            }                    
            // The title and the separate name parts are written back in both modes, so the record
            // keeps them even when only the full name was edited.
            _vmSignature.VMAOC.AOC.received_title__v = received_title__v;
            _vmSignature.VMAOC.AOC.received_by_firstname__v = received_by_firstname__v;
            _vmSignature.VMAOC.AOC.received_by_middle__v = received_by_middle__v;
            _vmSignature.VMAOC.AOC.received_by_lastname__v = received_by_lastname__v;
        }
    }
}
