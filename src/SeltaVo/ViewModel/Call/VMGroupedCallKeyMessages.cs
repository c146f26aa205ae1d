using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using SeltaVo.Model;
using Metadata = SeltaVo.Metadata;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Settings;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// A group of call key messages for one product, optionally narrowed to one key message
    /// category. A product with an empty id is the "No Product" group.
    /// </summary>
    public class VMGroupedCallKeyMessages : TortenexObservableObject
    {
        #region Constructors

        public VMGroupedCallKeyMessages()
        {
        }

        public VMGroupedCallKeyMessages(MProduct product, VMCallReport callReport)
        {
            _product = product;
            _callReport = callReport;
            Category = null;
            FilterCategory = false;

            // This must be created before the refresh below, because this object's constructor is
            // what fills FilteredSource.
            VMGroupedKeyMsgs = new VMGroupedKeyMessages(this);
            RefreshCallKeyMessages();
        }

        public VMGroupedCallKeyMessages(MProduct product, VMCallReport callReport, string category)
        {
            _product = product;
            _callReport = callReport;
            Category = category;
            FilterCategory = true;
            VMGroupedKeyMsgs = new VMGroupedKeyMessages(this, Category);
            RefreshCallKeyMessages();
        }
        #endregion

        #region Properties

        public string Category { get; }

        public bool FilterCategory { get; }

        public BatchObservableCollection<CallKeyMessage> FilteredSource { get; } = new BatchObservableCollection<CallKeyMessage>();

        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();


        private VMCallReport _callReport;
        public VMCallReport CallReport => _callReport;

        private MProduct _product;
        public MProduct Product => _product;

        public string ProductAndCategory
        {
            get
            {
                if (!string.IsNullOrEmpty(Category))
                {
                    // If no localized picklist label is found, the raw category value is shown
                    // instead.
                    var labelLocalisation = _metadataProvider.GetPicklistLabel(Category, "key_message__v", "category__v");

                    if (string.IsNullOrEmpty(labelLocalisation))
                    {
                        labelLocalisation = Category;
                    }

                    // This uses the product's ToString. For example, a product shown as "Alpha"
                    // with the label "Safety" gives "Alpha (Safety)".
                    return $"{_product} ({labelLocalisation})";
                }

                return _product.ToString();
            }
        }

        public string AddKeyMessagesText => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADD_KEYMESSAGE,
        MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add Key Message");

        bool isGroupVisible;

        // The Key Messages group in Call Report can be visible when the product is set or the
        // "No Product" group has Key Messages regardless of whether the value of this property is true or false
        //
        // Therefore we need to consider if the value is true or false that we show the Key Message group
        public bool IsGroupVisible
        {
            get
            {
                // Always show key messages when "No Product"
                if (string.IsNullOrEmpty(_product.id))
                {
                    return true;
                }

                // When the call is on a product, other groups are visible when they have key messages
                return isGroupVisible;
            }
            set
            {
                // Avoid repeatedly raising property changed when the value is the same
                if (isGroupVisible != value)
                {
                    SetProperty(ref isGroupVisible, value);
                }
            }
        }

        public VMGroupedKeyMessages VMGroupedKeyMsgs { get; }

        bool _isAddKeyMessageFlyoutOpen;
        public bool IsAddKeyMessageFlyoutOpen
        {
            get { return _isAddKeyMessageFlyoutOpen; }
            set
            {
                if (_isAddKeyMessageFlyoutOpen != value)
                {
                    if (value)
                    {
                        // The checkmarks are synced with the existing call key messages before the
                        // flyout opens, so it reflects the current state.
                        VMGroupedKeyMsgs.SetKeyMessagesSelected();
                    }
                    SetProperty(ref _isAddKeyMessageFlyoutOpen, value);
                }
            }
        }

        #endregion // Properties

        #region Commands

        RelayCommand<string> _deleteCallKeyMessageCommand;
        public RelayCommand<string> DeleteCallKeyMessageCommand
        {
            get
            {
                return _deleteCallKeyMessageCommand ?? (_deleteCallKeyMessageCommand = new RelayCommand<string>(DeleteCallKeyMessage));
            }
        }

        public void DeleteCallKeyMessage(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            // Only the first entry with this key message id is removed.
            var callKeyMessageToRemove = _callReport.CallKeyMessages.FirstOrDefault(x => x.KeyMessage.KeyMessageId == id);
            if (callKeyMessageToRemove != null)
            {
                _callReport.CallKeyMessages.Remove(callKeyMessageToRemove);
            }
            // The group is refreshed even when nothing was removed.
            RefreshCallKeyMessages();
        }

        #endregion // Commands

        #region Helpers

        public void RefreshCallKeyMessages()
        {
            // Any call key message which belongs to this group, if FilterCategory is enabled,
            // must also have the same key message category.
            if (FilterCategory)
            {
                // The whole list is replaced in one reset instead of item by item.
                FilteredSource.Reset(_callReport.CallKeyMessages
                    .Where(i => KeyMessageBelongsToGroup(i) && i.KeyMessage.Category == Category)
                    .ToList()
                );
            }
            else
            {
                FilteredSource.Reset(_callReport.CallKeyMessages.Where(KeyMessageBelongsToGroup).ToList());
            }
        }

        private bool KeyMessageBelongsToGroup(CallKeyMessage callKeyMessage)
        {
            // Key message without a product belongs to the "No Product" group.
            // If the group is not the "No Product" group, then the key message product must match the group.
            if (!callKeyMessage.KeyMessage.HasProducts())
            {
                return string.IsNullOrEmpty(_product.id);
            }
            // Products are matched by ProductKey, not by id.
            return callKeyMessage.KeyMessage.UserProducts.Any(x => x.ProductKey == _product.ProductKey);
        }
        #endregion // Helpers
    }
}
