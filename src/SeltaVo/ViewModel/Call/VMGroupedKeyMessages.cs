/*
 * View model behind the add-key-message flyout for one product group of a call report. It shows
 * the call report's KeyMessages through a filtered view limited to the group's product and, when a
 * category is given, to that category, and it lets the user toggle their Selected flags. When the
 * flyout opens, SetKeyMessagesSelected marks the key messages already on the call. Done turns each
 * selected key message without an existing call key message into a new MCallKeyMessage, adds it to
 * the call report and refreshes the owning group, while Cancel only closes the flyout. The owning
 * VMGroupedCallKeyMessages supplies the call report and product and holds the flyout's open state.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.WinUI.Collections;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Linq;
using MelneDor.Common.Applications.Models;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Call
{
    public class VMGroupedKeyMessages : TortenexObservableObject
    {
        #region Constructors

        /// <summary>
        /// Owning group, through which the call report, the product and the flyout's open state are
        /// reached.
        /// </summary>
        private VMGroupedCallKeyMessages _vmGroupedCallKeyMessages;

        public VMGroupedKeyMessages()
        {
        }
    
        public VMGroupedKeyMessages(VMGroupedCallKeyMessages vmGroupedCallKeyMessages)
        {
            _vmGroupedCallKeyMessages = vmGroupedCallKeyMessages;
            Category = null;
            // The second argument is the toolkit's isLiveShaping flag, off here and on in the
            // category constructor.
            _filteredSource = new AdvancedCollectionView(_vmGroupedCallKeyMessages.CallReport.KeyMessages, false);
            _filteredSource.Filter = x => KeyMessageBelongsToGroup((VMKeyMessage)x);
        }

        public VMGroupedKeyMessages(VMGroupedCallKeyMessages vmGroupedCallKeyMessages, string category)
        {
            _vmGroupedCallKeyMessages = vmGroupedCallKeyMessages;
            Category = category;
            _filteredSource = new AdvancedCollectionView(_vmGroupedCallKeyMessages.CallReport.KeyMessages, true);
            // Same product test as the other constructor, plus an exact, case-sensitive match on
            // the key message category.
            _filteredSource.Filter = x => KeyMessageBelongsToGroup((VMKeyMessage)x) && ((VMKeyMessage)x).KeyMessage.Category == Category;
        }

        /// <summary>
        /// A key message with products belongs when any of its user products has the group's
        /// ProductKey; one without products belongs only to a group whose product id is null or
        /// empty, so it shows under the "No Product" group and under no other.
        /// </summary>
        private bool KeyMessageBelongsToGroup(VMKeyMessage vmKeyMessage)
        {
            LogicalKeyMessage keyMessage = vmKeyMessage.KeyMessage;
            if (keyMessage.HasProducts())
            {
                return keyMessage.UserProducts.Any(y => y.ProductKey == _vmGroupedCallKeyMessages.Product.ProductKey);
            }
            return string.IsNullOrEmpty(_vmGroupedCallKeyMessages.Product.id);
        }

        #endregion // Constructors

        #region Properties

        public string Category { get; }

        private AdvancedCollectionView _filteredSource;
        public AdvancedCollectionView FilteredSource
        {
            get { return _filteredSource; }
        }

        public VMGroupedCallKeyMessages GroupedCallKeyMessages
        {
            get { return _vmGroupedCallKeyMessages; }
        }

        public String Title => MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_CALLREPORT_ADD_KEYMESSAGE,
            MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add Key Message");

        public String CancelText => MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_COMMON_CANCEL,
            MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

        public String DoneText => MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_COMMON_DONE,
            MessageCatalogConstants.MSG_CAT_COMMON, "Done");

        #endregion

        #region Commands

        private RelayCommand<ItemClickEventArgs> _onKeyMessageItemClickedCommand;

        public RelayCommand<ItemClickEventArgs> OnKeyMessageItemClicked
        {
            get
            {
                if (_onKeyMessageItemClickedCommand == null)
                {
                    _onKeyMessageItemClickedCommand =
                        new RelayCommand<ItemClickEventArgs>(OnKeyMessageItemClickedCommand);
                }
                return _onKeyMessageItemClickedCommand;
            }
        }

        private void OnKeyMessageItemClickedCommand(ItemClickEventArgs args)
        {
            // A click only flips Selected; nothing is added to the call until Done.
            if (args != null && args.ClickedItem != null && args.ClickedItem is VMKeyMessage)
            {
                VMKeyMessage vmKeyMessage = args.ClickedItem as VMKeyMessage;
                if (vmKeyMessage != null)
                {
                    vmKeyMessage.Selected = !vmKeyMessage.Selected;
                }
            }
        }

        private RelayCommand _cancelSelectKeyMessagesClicked;

        public RelayCommand CancelSelectKeyMessagesClicked
        {
            get
            {
                if (_cancelSelectKeyMessagesClicked == null)
                {
                    _cancelSelectKeyMessagesClicked = new RelayCommand(OnCancelSelectKeyMessagesClicked);
                }
                return _cancelSelectKeyMessagesClicked;
            }
        }

        private void OnCancelSelectKeyMessagesClicked()
        {
            // Closing without Done keeps the Selected flags as the user left them; they are worked
            // out again from the existing call key messages the next time the flyout opens.
            this.GroupedCallKeyMessages.IsAddKeyMessageFlyoutOpen = false;
        }

        private RelayCommand _doneSelectKeyMessagesClicked;

        public RelayCommand DoneSelectKeyMessagesClicked
        {
            get
            {
                if (_doneSelectKeyMessagesClicked == null)
                {
                    _doneSelectKeyMessagesClicked = new RelayCommand(OnDoneSelectKeyMessagesClicked);
                }
                return _doneSelectKeyMessagesClicked;
            }
        }

        private void OnDoneSelectKeyMessagesClicked()
        {
            // Records whether any call key message was created, so the group is refreshed at most
            // once, after the loop.
            bool added = false;
            // Walks all of the call report's key messages, not only those passing this group's
            // filter.
            foreach (VMKeyMessage km in this.GroupedCallKeyMessages.CallReport.KeyMessages)
            {
                if (km.Selected)
                {
                    // Make sure that the Call Key Message doesn't exist yet
                    if (CallKeyMessageExistsForKeyMessage(km) == false)
                    {
                        MCallKeyMessage callKeyMessageToAdd = new MCallKeyMessage()
                        {
                            key_message__v = km.KeyMessage.IsLegacyKeyMessage() ? km.KeyMessage.KeyMessageId : string.Empty,
                            key_message_name__v = km.KeyMessage.Name,
                            category__v = km.KeyMessage.Category,
                            slide_document__v = km.KeyMessage.IsLegacyKeyMessage() ? string.Empty : km.KeyMessage.KeyMessageId
                        };

                        IClmConfigService clmConfigService = ServiceLocator.Current.GetInstance<IClmConfigService>();
                        // With multi-product CLM documents on, user and full product details are
                        // copied; otherwise only the first product id and the detail group are
                        // stored, and product__v is null when there is no product id.
                        if (clmConfigService.IsClmDocMultiProductEnabled())
                        {
                            callKeyMessageToAdd.user_products_on_slide_document__v = km.KeyMessage.GetUserProductDetails();
                            callKeyMessageToAdd.products_on_slide_document__v = km.KeyMessage.GetAllProductDetails();
                        }
                        else
                        {
                            callKeyMessageToAdd.product__v = km.KeyMessage.GetProductIds()?.FirstOrDefault();
                            callKeyMessageToAdd.detail_group__v = km.KeyMessage.DetailGroup;
                        }

                        this.GroupedCallKeyMessages.CallReport.AddCallKeyMessage(km.KeyMessage, callKeyMessageToAdd, true);
                        if (!added)
                        {
                            added = true;
                        }
                    }
                }
            }

            if (added)
            {
                // Rebuilds the owning group's FilteredSource from CallKeyMessages so the new rows
                // appear.
                this.GroupedCallKeyMessages.RefreshCallKeyMessages();
            }

            // The flyout closes whether or not anything was added.
            this.GroupedCallKeyMessages.IsAddKeyMessageFlyoutOpen = false;
        }

        private bool CallKeyMessageExistsForKeyMessage(VMKeyMessage vmKeyMessage)
        {
            // Matches on KeyMessageId alone, and returns false when the call report or its list is
            // null.
            if (this.GroupedCallKeyMessages.CallReport != null && this.GroupedCallKeyMessages.CallReport.CallKeyMessages != null)
            {
                foreach (CallKeyMessage callKeyMessage in this.GroupedCallKeyMessages.CallReport.CallKeyMessages)
                {
                    if (callKeyMessage.KeyMessage.KeyMessageId == vmKeyMessage.KeyMessage.KeyMessageId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void SetKeyMessagesSelected()
        {
            foreach (VMKeyMessage km in this.GroupedCallKeyMessages.CallReport.KeyMessages)
            {
                // Selected mirrors the existing call key messages, so those already on the call
                // start checked and the rest unchecked, which discards any earlier toggles.
                km.Selected = CallKeyMessageExistsForKeyMessage(km);
            }
        }

        #endregion
    }
}
