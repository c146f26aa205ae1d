/*
 * Keeps the on-screen line list and the order's related values in step with edits to the order
 * record. RebuildDisplayItems builds one flat list of bundle-pack lines between separators,
 * followed by either order lines or assortment items, and swaps it into DisplayLines in one call.
 * Order_PropertyChanged looks at the changed field name and runs cascades for wholesaler,
 * contract, campaign, account partner, currency and date. Those cascades copy mapped pull-in
 * fields into the order and may re-pick the contract or start smart edit. The flags
 * ContractChangeInProgress, WholeSalerChangeInProgress, CampaignChangeInProgress and
 * DateChangeInProgress tell later handlers which change started the cascade, and the contract,
 * wholesaler and campaign handlers clear their own flag when they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Controls;
using Prism.Navigation.Regions;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.View.OrderManagement;
using SeltaVo.View.MetadataEdit;
using SeltaVo.Localization;
using SeltaVo.Managers;
using SeltaVo.Utilities;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using DescribeOrderSectionConfig = SeltaVo.View.Metadata.OrderManagement.DescribeOrderSectionConfig;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class VMOrder : VMBase, IEmailReceiptVM
    {
        #region Methods

        /// <summary>
        /// Builds a new list in a fixed order: first the bundle section (only when enhanced bundle
        /// packs are supported and bundle pack lines exist), then either the order lines or the
        /// assortment items. Assigning the whole list through DisplayLines.ReplaceDumblogic at the
        /// end means the display is never left half built. With isFromViewRL set, each VMOrderLine
        /// is replaced by its OrderLine model and separators are kept; any other item is dropped.
        /// </summary>
        internal void RebuildDisplayItems(bool isFromViewRL = false)
        {
            List<TortenexObservableObject> lines = [];

            if (EnhancedBundlePacksSupported)
            {
                if (BundlePackLines.Count > 0)
                {
                    // Bundle packs on the product select screen are shown as a whole, but on the line view screen the packs
                    // are a breakdown of what has been added.  For this reason, the line view is required to add a separator
                    // to indicate the start of the bundle packs, one for each bundle pack line, and a separator to indicate
                    // the end and the beginning of the product lines.
                    if (ForSign)
                    {
                        // In sign mode the bundle section appears only if at least one bundle pack
                        // line has a quantity, lines with a null quantity are skipped, and the
                        // product search is ignored. Example: of three bundle lines, one has a
                        // quantity, so the list gets the bundle separator, that one line, and then
                        // the product separator if FilteredLines is not empty.
                        if (BundlePackLines.Any(x => x.Quantity != null))
                        {
                            lines.Add(VMBundleSeparator.BundleSeparator);
                            // Sorts a copy, so the order of BundlePackLines itself is left
                            // unchanged; Sort uses the items' own comparison.
                            var filteredBundles = BundlePackLines.ToList();
                            filteredBundles.Sort();
                            foreach (VMBundlePackOrderLine bundlePackLine in filteredBundles)
                            {
                                if (bundlePackLine.Quantity != null)
                                    lines.Add(bundlePackLine);
                            }
                            if (FilteredLines.Count > 0)
                            {
                                lines.Add(VMBundleSeparator.ProductSeparator);
                            }
                        }
                    }
                    else
                    {
                        // Outside sign mode, the product search alone decides which bundle lines
                        // are shown, and quantity plays no part. With no search, every bundle line
                        // is included.
                        var filteredBundlePackLines = ProductSearch == null ? BundlePackLines.ToList() : BundlePackLines.Where(x => ProductSearch.ShouldShowOrderLine(x)).ToList();
                        if (filteredBundlePackLines.Count > 0)
                        {
                            filteredBundlePackLines.Sort();
                            lines.Add(VMBundleSeparator.BundleSeparator);
                            foreach (VMBundlePackOrderLine bundlePackLine in filteredBundlePackLines)
                            {
                                lines.Add(bundlePackLine);
                            }
                            if (FilteredLines.Count > 0)
                            {
                                lines.Add(VMBundleSeparator.ProductSeparator);
                            }
                        }
                    }
                }
            }

            // An assortment selection replaces the plain order-line section completely; both null
            // and AssortmentNone mean there is no assortment.
            if (SelectedAssortment == null || SelectedAssortment == OrderAssortment.AssortmentNone)
            {
                if (ForSign)
                {
                    // Note that only order lines that will not be discarded when saving are included, to avoid artificially
                    // inflating the LinesLabel
                    var sortedVMOrderLines = FilteredLines.Where(x => !x.OrderLine.DiscardBeforeSave()).ToList();

                    // Sorts a copy of the kept lines, so FilteredLines keeps its own order.
                    sortedVMOrderLines.Sort();
                    
                    foreach (var line in sortedVMOrderLines)
                    {
                        lines.Add(line);
                    }
                    // The count shown in the label is the number of kept lines after discarded
                    // ones are removed, not FilteredLines.Count.
                    LinesLabel = string.Format(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("ORDER_LINES_WITH_COUNT", "ORDER_MANAGEMENT", "Order Line {0}"), sortedVMOrderLines.Count);
                }
                else
                {
                    // Copies, clears and reinserts each line with InsertByOrder, which re-sorts
                    // FilteredLines in place. The copy is needed because the collection is cleared
                    // and refilled while the old contents are read.
                    var filteredOrderLines = FilteredLines.ToList();
                    FilteredLines.Clear();
                    foreach (var line in filteredOrderLines)
                    {
                        FilteredLines.InsertByOrder(line);
                    }
                    // The search only limits which lines are displayed, while the label below
                    // counts all of FilteredLines. Example: with 10 lines of which 3 match the
                    // search, 3 lines are shown but the label reports 10.
                    foreach (var line in FilteredLines)
                    {
                        if (ProductSearch == null || ProductSearch.ShouldShowOrderLine(line))
                        {
                            lines.Add(line);
                        }
                    }
                    LinesLabel = string.Format(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("ORDER_LINES_WITH_COUNT", "ORDER_MANAGEMENT", "Order Line {0}"), FilteredLines.Count);
                }
            }
            else
            {
                // The assortment is rebuilt before its items are read. LinesLabel is not updated
                // in this branch.
                VMAssortment.ReBuildEverything();
                foreach (var item in VMAssortment.Items)
                {
                    lines.Add(item);
                }
            }

            if (isFromViewRL)
            {
                List<TortenexObservableObject> viewRLLines = new List<TortenexObservableObject>();
                foreach (var line in lines)
                {
                    if (line is VMOrderLine)
                    {
                        var vmLine = (VMOrderLine)line;
                        viewRLLines.Add(vmLine.OrderLine);
                    }
                    else if (line is VMBundleSeparator)
                    {
                        viewRLLines.Add(line);
                    }
                }
                lines = viewRLLines;
            }

            // Notifies HasProductFilter after the swap, so anything bound to it is re-read
            // together with the new lines.
            DisplayLines.ReplaceDumblogic(lines);
            RaisePropertyChanged("HasProductFilter");

        }

        /// <summary>
        /// Reacts to a change of one field on the order record. The switch handles fields that
        /// start a cascade; the checks after it run for every change, whatever the field.
        /// </summary>
        private void Order_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // These two fields are only passed on to their wrapper properties once the view
                // model is initialized.
                case "delivery_date__v": if (Initialized) RaisePropertyChanged("OrderDeliveryDateTime"); break;
                case "payment__v": if (Initialized) RaisePropertyChanged("OrderPayment"); break;

                // Read-only currency fields and delivery dates are refreshed even before
                // initialization, so their display follows the new currency. Smart edit runs only
                // after initialization and outside a delivery save, and CurrencyChangeInProgress
                // is true only for the duration of that OnSmartEdit call.
                case "local_currency__sys":
                    {
                        foreach (var item in VMFields)
                        {
                            if (item.Value.DescribeControl.DefnField.IsCurrency && item.Value.ReadOnly)
                                Order.SObjectRaisePropertyChanged(item.Value.DescribeControl.DefnField.Name);
                        }
                        foreach (var deliveryDate in DeliveryDates)
                        {
                            deliveryDate.RaiseCurrencyChanged();
                        }
                        if (Initialized && !InSaveDelivery)
                        {
                            CurrencyChangeInProgress = true;
                            OnSmartEdit();
                            CurrencyChangeInProgress = false;
                            if (DisplaySmartEdit)
                                VMSmartEditWarning.ShowSmartEditPopup = true;
                        }
                        break;
                    }
                // While a contract or account change is running, the wholesaler cascade runs only
                // for the account change, and without the popup. A contract-only change is skipped
                // here because OnOrderContractChanged sets the wholesaler and calls
                // OnWholeSalerChanged itself.
                case "wholesaler__v":
                    {
                        if (Initialized && !InSaveDelivery)
                        {
                            if (ContractChangeInProgress || AccountChangeInProgress)
                            {
                                if (AccountChangeInProgress) { WholeSalerChangeInProgress = true; OnWholeSalerChanged(); }
                            }
                            else
                            {
                                WholeSalerChangeInProgress = true;
                                OnWholeSalerChanged();
                                if (DisplaySmartEdit)
                                    VMSmartEditWarning.ShowSmartEditPopup = true;
                            }
                        }
                        break;
                    }
                case "order_discount__v":
                    {
                        RaisePropertyChanged("OrderDiscount");
                        // The number of decimals in the percent format is the limit's decimal
                        // scale minus 2, with a minimum of 0, because "p" multiplies by 100.
                        // Example: a limit of 0.125m has scale 3, which gives "p1" and 12.5%. The
                        // same message text is passed both when setting the error and when
                        // clearing it.
                        string msg = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_OVER_MAX, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Limit (max): {0}", new string[] { MaxDiscountOverride.ToString("p" + Math.Max(0, MaxDiscountOverride.Scale - 2).ToString(), LocalizationUtils.Culture) });
                        // The check is strictly greater than, so a discount equal to the limit is
                        // accepted.
                        if (Order.order_discount__v > MaxDiscountOverride)
                        {
                            SetFieldError("order_discount__v", msg);
                        }
                        else
                        {
                            ClearFieldError("order_discount__v", msg);
                        }
                        break;
                    }
                // Sets DateChangeInProgress before the cascade, so the contract and campaign
                // handlers can flag that the change came from a date change; it is not cleared in
                // this method.
                case "order_date__v":
                    {
                        if (Initialized && !InSaveDelivery)
                        {
                            DateChangeInProgress = true;
                            OnOrderDateChanged();
                            if (DisplaySmartEdit)
                                VMSmartEditWarning.ShowSmartEditPopup = true;
                        }
                        break;
                    }
                case "delivery_location__v":
                    {
                        if (Initialized && !InSaveDelivery)
                        {
                            // Finds the partner whose id matches the stored value and falls back
                            // to AccountNone when nothing matches, so this path never leaves the
                            // partner null. It then copies the mapped address fields into the
                            // order.
                            AccountPartnerDeliveryAdddress = PartnerDeliveryLocations.FirstOrDefault(x => x.id == Order.delivery_location__v) ?? MAccountPartner.AccountNone;
                            OnAPDeliveryAddressChanged();
                        }
                        break;
                    }
                case "payer__v":
                    {
                        if (Initialized && !InSaveDelivery)
                        {
                            // Same lookup-and-fallback as the delivery address, then copies the
                            // payer's mapped fields into the order.
                            AccountPartnerPayer = Payers.FirstOrDefault(x => x.id == Order.payer__v) ?? MAccountPartner.AccountNone;
                            OnAPPayerChanged();
                        }
                        break;
                    }
                case "wholesaler_account_partner__v":
                    {
                        if (Initialized && !InSaveDelivery)
                        {
                            // Only the partner selection and the popup are updated here; the
                            // wholesaler pull-in fields, price books and contracts are handled in
                            // OnAPWholesalerChanged.
                            AccountPartnerWholesaler = PartnerWholeSalers.FirstOrDefault(x => x.id == Order.wholesaler_account_partner__v) ?? MAccountPartner.AccountNone;
                            if (DisplaySmartEdit)
                                VMSmartEditWarning.ShowSmartEditPopup = true;
                        }
                        break;
                    }
            }

            // When a custom ship address is in use, a change to any ship-address field rebuilds
            // that address and writes its full text, including the country, back into the order.
            if (_useCustomShipAddress && ConstantsAPI.SHIP_ADDRESSES.Contains(e.PropertyName))
            {
                PopulateCustomShipAddress();
                Order.ship_to_address_text__v = CustomShippingAddress.getFullAddressWithCountry();
            }
            if (_useCustomBillAddress && ConstantsAPI.BILL_ADDRESSES.Contains(e.PropertyName))
                PopulateCustomBillAddress();

            // Fields shown on the line view raise a change for the whole Order property, so
            // bindings that read those fields through Order are refreshed.
            if (FieldsOnOrderLineView.Contains(e.PropertyName))
            {
                RaisePropertyChanged("Order");
            }
        }

        /// <summary>
        /// Runs the same limit check as the order_discount__v case, but without raising
        /// OrderDiscount, so it can be called outside a property change.
        /// </summary>
        private void SetDiscountFieldError()
        {
            string msg = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_OVER_MAX, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Limit (max): {0}", new string[] { MaxDiscountOverride.ToString("p" + Math.Max(0, MaxDiscountOverride.Scale - 2).ToString(), LocalizationUtils.Culture) });
            if (Order.order_discount__v > MaxDiscountOverride)
            {
                SetFieldError("order_discount__v", msg);
            }
            else
            {
                ClearFieldError("order_discount__v", msg);
            }
        }

        /// <summary>
        /// Each map entry pairs an order field (key) with a delivery-address field (value), and the
        /// address value is copied into the order's pull-in field.
        /// </summary>
        internal void OnAPDeliveryAddressChanged()
        {
            foreach (var fieldMap in MOrder.GetZvodOrderDeliveryAddressFields())
            {
                _order.SetValueForPullInField(fieldMap.Key, _apDeliveryAddress.GetValue(fieldMap.Value));
            }
        }


        /// <summary>
        /// Copies the wholesaler partner's fields, updates the price book using the partner's
        /// account id, and then checks contracts. WholeSalerChangeInProgress is cleared only at the
        /// end, so CheckAPWholesalerContracts still sees it and marks any contract change it makes
        /// as part of this cascade.
        /// </summary>
        public void OnAPWholesalerChanged()
        {
            foreach (var fieldMap in MOrder.GetZvodOrderPartnerWholesalerFields())
                _order.SetValueForPullInField(fieldMap.Key, _apWholesaler.GetValue(fieldMap.Value));

            string account_id = AccountPartnerWholesaler.id;

            CheckForWholesalerPriceBook(account_id);
            UpdatePriceBookEntries(account_id, true);

            CheckAPWholesalerContracts();
            WholeSalerChangeInProgress = false;
        }

        /// <summary>
        /// Copies the payer partner's mapped fields into the order, in the same way as the delivery
        /// address.
        /// </summary>
        internal void OnAPPayerChanged()
        {
            foreach (var fieldMap in MOrder.GetZvodOrderPayerFields())
            {
                _order.SetValueForPullInField(fieldMap.Key, _apPayer.GetValue(fieldMap.Value));
            }
        }

        private void RaiseContractChangedEvents()
        {
            RaisePropertyChanged("OrderContract");
            RaisePropertyChanged("UIOrderContract");
        }

        /// <summary>
        /// Stores the contract id and reference, then copies the contract's pull-in fields. The
        /// smart-edit contract flag is set only when record type, date or wholesaler caused the
        /// change and a message exists. If the change did not come from a wholesaler change, the
        /// wholesaler is moved to the contract's wholesaler; the WholeSalerChangeInProgress guard
        /// stops the two handlers from calling each other in a loop.
        /// </summary>
        internal void OnOrderContractChanged()
        {
            _order.contract__v = _orderContract.id;
            _order.References["contract__vr"] = _orderContract;

            foreach (var fieldMap in MOrder.GetZvodOrderContractFields())
                _order.SetValueForPullInField(fieldMap.Key, _orderContract.GetValue(fieldMap.Value));

            if ((RecordTypeChangeInProgress || DateChangeInProgress || WholeSalerChangeInProgress) && MsgOMContractChanged != null)
                SmartEditContractChanged = true;

            if (!WholeSalerChangeInProgress)
            {
                DescribeFieldConfig wholesalerDFC = (DescrPageControl as DescribeOrderPageConfig)?.WholeSalerFieldControl;

                // The wholesaler is moved only when the layout has a wholesaler field, the
                // contract names a wholesaler, that wholesaler is in the list, and it differs from
                // the current one.
                if (WholeSalers.Count > 0 && wholesalerDFC != null && !String.IsNullOrEmpty(_orderContract.wholesaler__v) && WholeSalers.Any(x => x.id == _orderContract.wholesaler__v) && _order.wholesaler__v != _orderContract.wholesaler__v)
                {
                    _order.wholesaler__v = _orderContract.wholesaler__v;
                    OnWholeSalerChanged();
                }
            }

            if (ContractChangeInProgress)
            {
                // OnSmartEdit runs only when the contract change is itself the cascade being
                // tracked; the flag is then always cleared.
                OnSmartEdit();
            }
            ContractChangeInProgress = false;
        }

        /// <summary>
        /// The reference is set to the matching wholesaler, or to null if none has that id, before
        /// contracts are re-checked.
        /// </summary>
        public void OnWholeSalerChanged()
        {
            _order.References["wholesaler__vr"] = WholeSalers.FirstOrDefault(x => x.id == _order.wholesaler__v);
            CheckWholesalerContracts();
            WholeSalerChangeInProgress = false;
        }

        /// <summary>
        /// Checks whether the contracts need to be reset.
        /// </summary>
        private void CheckWholesalerContracts()
        {
            // Runs only when the account has contracts and the contract field is on the edit
            // layout. ResetContracts runs before the checks below read OrderContracts.
            if (Account.Contracts.Any() && MetadataProvider.IsFieldOnEditLayout("order__v", RecordTypeId, "contract__v"))
            {
                ResetContracts();

                if (!ContractChangeInProgress)
                {
                    var defaultContract = GetDefaultContract();
                    // Three outcomes. If a wholesaler is set, the default contract is used. If the
                    // wholesaler is empty but the current contract names one, the contract becomes
                    // ContractNone. Otherwise the default is used only when the current contract
                    // is missing from the list. Example: with no wholesaler and a listed contract
                    // that has no wholesaler, nothing changes.
                    if (OrderContract != defaultContract || !OrderContracts.Any(x => x.id == OrderContract.id))
                    {
                        if (!String.IsNullOrEmpty(_order.wholesaler__v))
                        {
                            OrderContract = defaultContract; // Contract based on the wholesaler
                            // Marking ContractChangeInProgress during a wholesaler cascade makes
                            // OnOrderContractChanged run OnSmartEdit and then clear the flag.
                            if (WholeSalerChangeInProgress)
                            {
                                ContractChangeInProgress = true;
                            }
                            OnOrderContractChanged();
                        }
                        else if (!String.IsNullOrEmpty(OrderContract.wholesaler__v))
                        {
                            OrderContract = MContract.ContractNone; // Wholesaler was changed to none; contract need to be reset
                            if (WholeSalerChangeInProgress)
                            {
                                ContractChangeInProgress = true;
                            }
                            OnOrderContractChanged();
                        }
                        else if (!OrderContracts.Any(x => x.id == OrderContract.id))
                        {
                            OrderContract = defaultContract;
                            if (WholeSalerChangeInProgress)
                            {
                                ContractChangeInProgress = true;
                            }
                            OnOrderContractChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Partner-wholesaler variant of the check. A contract missing from the list is replaced by
        /// the default. ContractNone is replaced only when the partner wholesaler has its own
        /// contract. In both cases OnOrderContractChanged fires only if the order's stored contract
        /// id actually differs.
        /// </summary>
        private void CheckAPWholesalerContracts()
        {
            if (Account.Contracts.Any() && MetadataProvider.IsFieldOnEditLayout("order__v", RecordTypeId, "contract__v"))
            {
                ResetContracts();

                if (!ContractChangeInProgress)
                {
                    if (OrderContracts.FirstOrDefault(x => x.id == OrderContract.id) == null)
                    {
                        OrderContract = GetDefaultContract();
                        if (Order.contract__v != OrderContract.id)
                        {
                            if (WholeSalerChangeInProgress)
                            {
                                ContractChangeInProgress = true;
                            }
                            OnOrderContractChanged();
                        }
                    }
                    else if (OrderContract == MContract.ContractNone)
                    {
                        if (AccountPartnerWholesaler != null && AccountPartnerWholesaler != MAccountPartner.AccountNone && !String.IsNullOrEmpty(AccountPartnerWholesaler.contract__v))
                        {
                            OrderContract = GetDefaultContract();
                        }

                        if (Order.contract__v != OrderContract.id)
                        {
                            if (WholeSalerChangeInProgress)
                            {
                                ContractChangeInProgress = true;
                            }
                            OnOrderContractChanged();
                        }
                    }
                }
            }
        }

        private void RaiseCampaignChangedEvents()
        {
            RaisePropertyChanged("OrderCampaign");
            RaisePropertyChanged("UIOrderCampaign");
        }

        /// <summary>
        /// Stores the campaign id and reference, copies its pull-in fields, and re-checks the
        /// active assortments. Smart edit runs only when CampaignChangeInProgress is set, and that
        /// flag is then cleared.
        /// </summary>
        internal void OnOrderCampaignChanged()
        {
            Order.order_campaign__v = _orderCampaign.id;
            Order.References["order_campaign__vr"] = _orderCampaign;

            // update pull-in fields
            foreach (var fieldMap in MOrder.GetZvodOrderCampaignFields())
                Order.SetValueForPullInField(fieldMap.Key, _orderCampaign.GetValue(fieldMap.Value));

            // The smart-edit campaign flag is set when record type or date caused the change, or
            // when no campaign cascade is in progress. A plain campaign change on its own leaves
            // the flag unset.
            if ((RecordTypeChangeInProgress || DateChangeInProgress || !CampaignChangeInProgress) && MsgOMCampaignChanged != null)
                SmartEditCampaignChanged = true;

            CheckActiveAssortments();
 
            if (CampaignChangeInProgress)
            {
                OnSmartEdit();
            }
            CampaignChangeInProgress = false;
        }

        /// <summary>
        /// Gets the order view model produced by the record type change. In overlay mode it first
        /// pops the raw history entry. If smart edit is needed, it shows the popup on this view
        /// model, with NavigateToOrder as the close action, and does not navigate; otherwise it
        /// navigates straight to the new order view model.
        /// </summary>
        private void TriggerRecordTypeChanged()
        {
            var vmOrder = OnOrderRecordTypeChanged();
            if (vmOrder.IsInOverlayMode)
            {
                (vmOrder.NavigationService as OverlayNavigationService)?.History.PopRaw();
            }
            if (vmOrder.DisplaySmartEdit)
            {
                this.VMSmartEditWarning.VMOrder = vmOrder;
                this.VMSmartEditWarning.CloseAction = NavigateToOrder;
                this.VMSmartEditWarning.ShowSmartEditPopup = true;
                return;
            }
            vmOrder.NavigationService.Navigate("order__v", vmOrder);
        }
        #endregion
    }
}
