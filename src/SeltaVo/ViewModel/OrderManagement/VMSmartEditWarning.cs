/*
 * Drives a warnings popup that lists what a smart edit changed on an order: record type, campaign,
 * contract, and removed or added products. Turning ShowSmartEditPopup on rebuilds the message list
 * from flags and product lists on the VMOrder. The close command hides the popup, resets those
 * flags and lists, recalculates the order, and invokes a one-shot CloseAction. When no popup is
 * attached, any change to ShowSmartEditPopup runs the close command at once.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ViewModels;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVoBase.ChangeDetection;
using ServiceLocator = CommonServiceLocator.ServiceLocator;

namespace SeltaVo.ViewModel.OrderManagement {
    public class VMSmartEditWarning : TortenexObservableObject {
        private VMOrder _order;
        private bool _showSmartEditPopup;
        private bool _isPopupAttached;
        private Action<VMOrder> _closeAction;

        private RelayCommand _closeSmartEdit;

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private BatchObservableCollection<string> _messages = new BatchObservableCollection<string>();

        /// <summary>
        /// Leaves the order null, so VMOrder must be assigned before the popup is shown or closed.
        /// </summary>
        public VMSmartEditWarning() {
        }

        public VMSmartEditWarning(VMOrder order) {
            _order = order;
        }

        public bool ShowSmartEditPopup {
            get {
                return _showSmartEditPopup;
            }
            // Setting true again when it is already true still rebuilds the messages, refreshing
            // them without a change notification.
            set {
                if (_showSmartEditPopup != value) {
                    _showSmartEditPopup = value;
                    if (_showSmartEditPopup) {
                        RebuildMessages();
                    }

                    RaisePropertyChanged();
                    // Runs on every change, on or off. With no popup attached, turning it on
                    // rebuilds the messages, then the close command sets it back to false, which
                    // re-enters this setter and runs the close command again. The inner run
                    // invokes and clears CloseAction, so the outer run finds it null.
                    if(!_isPopupAttached) {
                        CloseSmartEditCommand.Execute(null);    // No ModalPopupControl so we need to try to close it somehow
                    }
                    
                } else {
                    if (_showSmartEditPopup) {
                        RebuildMessages();
                    }
                }
            }
        }

        public VMOrder VMOrder {
            get { return _order; }
            set {
                if (_order != value) {
                    _order = value;
                    RaisePropertyChanged();
                } 
            }
        }

        public bool IsPopupAttached {
            get {
                return _isPopupAttached;
            }
            set {
                if (_isPopupAttached != value) {
                    _isPopupAttached = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string Title => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_WARNINGS, MessageCatalogConstants.MSG_CAT_TABLET, "Warnings");

        public string OkLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK");

        /// <summary>
        /// Messages are listed as record type, campaign, contract, removed products, then added
        /// products, with product names sorted within each group. For a master order with at least
        /// one message, a delivery-orders warning is inserted first.
        /// </summary>
        private void RebuildMessages() {
            _messages.Clear();

            if (_order.SmartEditRecordTypeChanged) {
                // The label comes from the metadata describe result for object_type__v. If that
                // result is null, the label formats as an empty string.
                _messages.Add(String.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CHANGE_WARNING, MessageCatalogConstants.MSG_CAT_COMMON, "{0} has changed"), _metadataProvider.GetDescribeObjectResult("object_type__v")?.Label));
            }

            if (_order.SmartEditCampaignChanged) {
                _messages.Add(_order.MsgOMCampaignChanged);
            }

            if (_order.SmartEditContractChanged) {
                _messages.Add(_order.MsgOMContractChanged);
            }

            List<String> removedProds = _order.SmartEditRemovedProducts.Select(x => x.name__v).ToList();
            removedProds.Sort();
            _messages.AddRange(removedProds.Select(prod => String.Format(_order.MsgProductRemoved, prod)));

            List<String> addedProds = _order.SmartEditAddedProducts.Select(x => x.name__v).ToList();
            addedProds.Sort();
            _messages.AddRange(addedProds.Select(prod => String.Format(_order.MsgProductAdded, prod)));

            if (_messages.Count > 0 && _order.Order.master_order__v) {
                _messages.Insert(0, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_DELIVERY_ORDERS_CHANGE_WARNING, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Order has changed, please check Delivery Orders."));
            }
        }

        /// <summary>
        /// Hides the popup and resets the change flags and product lists, so the next show starts
        /// from a clean state. CloseAction is cleared after it is invoked, so each assigned
        /// callback runs once.
        /// </summary>
        private void CloseSmartEdit() {
            ShowSmartEditPopup = false;

            _order.SmartEditRecordTypeChanged = false;
            _order.SmartEditAddedProducts.Clear();
            _order.SmartEditRemovedProducts.Clear();
            _order.SmartEditCampaignChanged = false;
            _order.SmartEditContractChanged = false;
            
            // Recalculates the order only after the smart edit state has been reset.
            _order.RuleEngine.OnCalculateOrder();
            
            CloseAction?.Invoke(this.VMOrder);
            CloseAction = null;
        }

        public BatchObservableCollection<string> Messages {
            get {
                return _messages;
            }
        }

        public Action<VMOrder> CloseAction {
            get => _closeAction;
            set {
                if (_closeAction != value) {
                    _closeAction = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public RelayCommand CloseSmartEditCommand => _closeSmartEdit ??= new RelayCommand(CloseSmartEdit);

        /// <summary>
        /// After this the instance holds no order, so showing or closing the popup needs a new
        /// VMOrder.
        /// </summary>
        public override void Cleanup() {
            _order = null;
        }
    }
}
