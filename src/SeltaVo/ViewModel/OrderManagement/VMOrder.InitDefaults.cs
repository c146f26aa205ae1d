namespace SeltaVo.ViewModel.OrderManagement
{
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using Tortenex.CrmDesktop.Common.Interfaces.Providers;
    using Tortenex.CrmDesktop.Universal;
    using SeltaVo.Metadata;
    using SeltaVo.Model;
    using SeltaVo.Model.OrderManagement;
    using SeltaVo.Repository;
    using SeltaVo.Repository.OrderManagement;
    using SeltaVo.View.Metadata;
    using SeltaVo.View.Metadata.OrderManagement;
    using SeltaVo.ViewModel.Email;

#pragma warning restore IDE0130 // Namespace does not match folder structure
    public partial class VMOrder : VMBase, IEmailReceiptVM
    {
        #region Auxiliar Methods

        internal void InitCampaigns()
        {
            // With the campaign field off the layout, the list and the order's campaign id are
            // both emptied. If a record-type change is wiping a campaign that was set,
            // SmartEditCampaignChanged is raised so the loss can be reported.
            if (!MetadataProvider.IsFieldOnEditLayout("order__v", RecordTypeId, "order_campaign__v"))
            {
                OrderCampaigns.Clear();
                // Detect Campaign change on Smart Edit
                if (Order.order_campaign__v != string.Empty && RecordTypeChangeInProgress)
                {
                    if (MsgOMCampaignChanged != null)
                    {
                        SmartEditCampaignChanged = true;
                    }
                }
                Order.order_campaign__v = string.Empty;
                return;    
            }

            // The list is rebuilt from the repository on every call, with CampaignNone at index 0
            // so a no-campaign option is always first.
            OrderCampaigns = new ObservableCollection<MOrderCampaign>(RepoOrderCampaign.GetOrderCampaign(this));
            OrderCampaigns.Insert(0, MOrderCampaign.CampaignNone);

            // In Create, a stored campaign id is kept when it is still offered; otherwise the
            // scored default replaces it. In every other state the campaign comes from the order's
            // parent reference.
            if (VMState == eObjectState.Create)
            {
                if (Order.order_campaign__v != string.Empty)
                {
                    MOrderCampaign existingOrderCampaign = OrderCampaigns.FirstOrDefault(x => x.id == Order.order_campaign__v);
                    if (existingOrderCampaign == null)
                    {
                        // Assigned through the OrderCampaign property, unlike the other branches,
                        // which write _orderCampaign directly.
                        OrderCampaign = GetDefaultCampaign();

                        if (AccountChangeInProgress || RecordTypeChangeInProgress)
                        {
                            // Campaign Message
                            if (MsgOMCampaignChanged != null)
                            {
                                SmartEditCampaignChanged = true;
                            }
                        }
                        // The compound OR can only turn the flag on; it is never cleared here.
                        CampaignChangeInProgress |= AccountChangeInProgress;
                    }
                    else
                    {
                        _orderCampaign = existingOrderCampaign;
                    }
                }
                else if (!AccountChangeInProgress)
                {
                    // Set Default Campaign
                    _orderCampaign = GetDefaultCampaign();
                    // The change is flagged only when a real default (non-empty id) was picked
                    // during a record-type change.
                    if (_orderCampaign.id != string.Empty && RecordTypeChangeInProgress)
                    {
                        if (MsgOMCampaignChanged != null)
                        {
                            SmartEditCampaignChanged = true;
                        }
                    }
                }
                // When an account change is in progress and the order had no campaign,
                // _orderCampaign keeps its earlier value and that id is written back.
                Order.order_campaign__v = _orderCampaign.id;
            }
            else
            {
                // Outside Create, the campaign is read from the order's parent reference. A
                // missing reference becomes CampaignNone, and one not in the repository list is
                // inserted in order so the current value stays in the list.
                _orderCampaign = _order.GetParent("order_campaign__vr") as MOrderCampaign;
                if (_orderCampaign == null)
                {
                    _orderCampaign = MOrderCampaign.CampaignNone;
                }
                else if (!OrderCampaigns.Contains(_orderCampaign))
                {
                    OrderCampaigns.InsertByOrder(_orderCampaign);
                }
            }

            Order.References["order_campaign__vr"] = _orderCampaign;
            // Pull-in fields are copied only while editing, creating or changing account, so a
            // View keeps the values already stored on the order.
            if (VMState == eObjectState.Create || VMState == eObjectState.Edit || AccountChangeInProgress)
            {
                foreach (KeyValuePair<string, string> pair in MOrder.GetZvodOrderCampaignFields())
                {
                    Order.SetValueForPullInField(pair.Key, _orderCampaign.GetValue(pair.Value));
                }
            }
        }

        /// <summary>
        /// Only campaigns flagged default__v take part. Each scores 1, plus 10000 for a matching
        /// order record type, 100 for a matching account group and 10 for a matching account type,
        /// so a record-type match always beats any set of lower matches (10001 &gt; 111). For
        /// example, defaults scoring 10011, 10011 and then 10111 give None after the second and the
        /// third campaign after the last.
        /// </summary>
        private MOrderCampaign GetDefaultCampaign()
        {
            var result = MOrderCampaign.CampaignNone;
            // Starts at 0, so the first default campaign always scores higher, since every
            // campaign scores at least 1.
            var maxScore = 0;

            foreach (var oc in OrderCampaigns)
            {
                if (!oc.default__v)
                {
                    continue;
                }
                var tmpScore = 1;
                if (oc.order_record_type__v == OrderType.Api_Name__v)
                {
                    tmpScore += 10000;
                }
                if (oc.account_group__v == Account.Account.account_group__v)
                {
                    tmpScore += 100;
                }
                if (oc.account_type__v == Account.Account.AccountType)
                {
                    tmpScore += 10;
                }

                // A later, higher score replaces the result even after a tie has reset it to None.
                if (tmpScore > maxScore) 
                {
                    maxScore = tmpScore;
                    result = oc;
                } 
                else if (tmpScore == maxScore && result != MOrderCampaign.CampaignNone) 
                {
                    // Don't pick a campaign if there is more than one with the same score
                    result = MOrderCampaign.CampaignNone;
                }
            }

            return result;
        }

        /// <summary>
        /// Delivery location, payer and wholesaler follow the same rules: a stored id is looked up,
        /// with AccountNone used when it is not found, and in Create with no stored id a partner is
        /// chosen only when exactly one is flagged default. Change handlers run only in Create,
        /// except for the Edit block at the end.
        /// </summary>
        internal void InitAccountPayerFields()
        {
            // Init Delivery Locations
            if (MetadataProvider.IsFieldOnEditLayout("order__v", RecordTypeId, "delivery_location__v"))
            {
                if (!string.IsNullOrEmpty(_order.delivery_location__v))
                {
                    // An id not present among the delivery locations resolves to AccountNone
                    // instead of null.
                    MAccountPartner existingAccount = PartnerDeliveryLocations.FirstOrDefault(x => x.id == _order.delivery_location__v) ?? MAccountPartner.AccountNone;
                    AccountPartnerDeliveryAdddress = existingAccount;
                    if (VMState == eObjectState.Create)
                    {
                        OnAPDeliveryAddressChanged();
                    }
                }
                else if (VMState == eObjectState.Create)
                {
                    // Two or more defaults, or none, leave the delivery location unset.
                    var deliveryLocationDefaults = PartnerDeliveryLocations.Where(x => x.default__v).ToList();
                    if (deliveryLocationDefaults.Count == 1)
                    {
                        AccountPartnerDeliveryAdddress = deliveryLocationDefaults[0];
                        OnAPDeliveryAddressChanged();
                    }
                }
            }

            // Init Payers
            if (MetadataProvider.IsFieldOnEditLayout("order__v", RecordTypeId, "payer__v"))
            {
                if (!string.IsNullOrEmpty(_order.payer__v))
                {
                    MAccountPartner existingAccount = Payers.FirstOrDefault(x => x.id == _order.payer__v) ?? MAccountPartner.AccountNone;
                    AccountPartnerPayer = existingAccount;
                    if (VMState == eObjectState.Create)
                    {
                        OnAPPayerChanged();
                    }
                }
                else if (VMState == eObjectState.Create)
                {
                    // As with delivery locations, the payer is chosen only when exactly one
                    // default exists.
                    var payerDefaults = Payers.Where(x => x.default__v).ToList();
                    if (payerDefaults.Count == 1)
                    {
                        AccountPartnerPayer = payerDefaults[0];
                        OnAPPayerChanged();
                    }
                }
            }

            // Init Wholesaler
            if (MetadataProvider.IsFieldOnEditLayout("order__v", RecordTypeId, "wholesaler_account_partner__v"))
            {
                if (!string.IsNullOrEmpty(_order.wholesaler_account_partner__v))
                {
                    // The backing field and the order id are set directly, and the property change
                    // is then raised by hand. The order id becomes existingAccount.id, so an
                    // unknown stored id is replaced by AccountNone's id.
                    MAccountPartner existingAccount = PartnerWholeSalers.FirstOrDefault(x => x.id == _order.wholesaler_account_partner__v) ?? MAccountPartner.AccountNone;
                    if (VMState == eObjectState.Create)
                    {
                        _apWholesaler = existingAccount;
                        Order.wholesaler_account_partner__v = existingAccount.id;
                        // In Create, OnAPWholesalerChanged handles the follow-up. Every other
                        // branch of this wholesaler section calls UpdatePriceBookEntries itself.
                        OnAPWholesalerChanged();
                        RaisePropertyChanged(nameof(AccountPartnerWholesaler));
                    }
                    else
                    {
                        _apWholesaler = existingAccount;
                        Order.wholesaler_account_partner__v = existingAccount.id;
                        RaisePropertyChanged(nameof(AccountPartnerWholesaler));
                        // Outside Create, the price book check, contract filtering and price book
                        // entry refresh are run here in place of the change handler.
                        CheckForWholesalerPriceBook(existingAccount.id);
                        ResetContracts();
                        UpdatePriceBookEntries();
                    }
                }
                else if (VMState == eObjectState.Create)
                {
                    // Exactly one default wholesaler partner is taken. Otherwise no partner is
                    // set, and only the price book entries are refreshed.
                    var wholesalerDefaults = PartnerWholeSalers.Where(x => x.default__v).ToList();
                    if (wholesalerDefaults.Count == 1)
                    {
                        _apWholesaler = wholesalerDefaults[0];
                        Order.wholesaler_account_partner__v = wholesalerDefaults[0].id;
                        OnAPWholesalerChanged();
                        RaisePropertyChanged(nameof(AccountPartnerWholesaler));
                    }
                    else
                    {
                        UpdatePriceBookEntries();
                    }
                }
                else
                {
                    UpdatePriceBookEntries();
                }
            }
            else
            {
                UpdatePriceBookEntries();
            }

            // Init Selected Price Book
            if (MetadataProvider.GetFieldDefn("order__v", "price_book__v") != null)
            {
                // A stored price book is restored only if it is among ActivePriceBooks; otherwise
                // _priceBook is left unchanged.
                if (!string.IsNullOrEmpty(_order.price_book__v))
                {
                    var activePriceBook = ActivePriceBooks.FirstOrDefault(x => x.id == _order.price_book__v);
                    if (activePriceBook != null)
                    {
                        _priceBook = activePriceBook;
                    }
                }
            }

            // In Edit, the delivery and payer handlers run even when nothing changed above. The
            // wholesaler pull-in fields are then copied from _apWholesaler, as set above or
            // earlier.
            if (VMState == eObjectState.Edit)
            {
                OnAPDeliveryAddressChanged();
                OnAPPayerChanged();

                foreach (KeyValuePair<string, string> pair in MOrder.GetZvodOrderPartnerWholesalerFields())
                {
                    _order.SetValueForPullInField(pair.Key, _apWholesaler.GetValue(pair.Value));
                }
            }
        }

        /// <summary>
        /// Contracts are handled like campaigns, but a default is chosen only in Create, and the
        /// list is filtered by the order's wholesaler.
        /// </summary>
        internal void InitContracts()
        {
            // With the contract field off the layout, the contract id and list are cleared. A
            // record-type change that drops a set contract raises SmartEditContractChanged when a
            // message exists.
            if (!MetadataProvider.IsFieldOnEditLayout("order__v", RecordTypeId, "contract__v"))
            {
                // Detect Contract change on Smart Edit
                if (Order.contract__v != string.Empty && RecordTypeChangeInProgress)
                {
                    if (MsgOMContractChanged != null)
                    {
                        SmartEditContractChanged = true;
                    }
                }
                Order.contract__v = string.Empty;
                OrderContracts.Clear();
                return;
            }

            // The wholesaler partner is resolved here without running its change handler, so it is
            // known before ResetContracts filters the contract list.
            if (MetadataProvider.IsFieldOnEditLayout("order__v", RecordTypeId, "wholesaler_account_partner__v"))
            {
                if (!string.IsNullOrEmpty(_order.wholesaler_account_partner__v))
                {
                    MAccountPartner existingAccount = PartnerWholeSalers.FirstOrDefault(x => x.id == _order.wholesaler_account_partner__v) ?? MAccountPartner.AccountNone;
                    _apWholesaler = existingAccount;
                }
                else if (VMState == eObjectState.Create)
                {
                    var wholesalerDefaults = PartnerWholeSalers.Where(x => x.default__v).ToList();
                    if (wholesalerDefaults.Count == 1)
                    {
                        _apWholesaler = wholesalerDefaults[0];
                    }
                }
            }

            // If ResetContracts returns early because the account has no contracts, the list holds
            // this ContractNone entry.
            OrderContracts.Add(MContract.ContractNone);
            ResetContracts();
            if (VMState == eObjectState.Create || VMState == eObjectState.Edit)
            {
                // A stored contract is kept if the filtered list still offers it; otherwise the
                // default replaces it and the change is flagged during an account or record-type
                // change.
                if (Order.contract__v != string.Empty)
                {
                    MContract existingContract = OrderContracts.FirstOrDefault(x => x.id == Order.contract__v);
                    if (existingContract == null)
                    {
                        OrderContract = GetDefaultContract();
                        // Detect Contract change on Smart Edit
                        if ((AccountChangeInProgress || RecordTypeChangeInProgress) && MsgOMContractChanged != null)
                        {
                            SmartEditContractChanged = true;
                        }

                    }
                    else
                    {
                        _orderContract = existingContract;
                    }
                }
                // ZED does not have Smart Edit. Edit Order with no Contract does not set the default.
                else if (!AccountChangeInProgress && VMState == eObjectState.Create)
                {
                    _orderContract = GetDefaultContract();
                    if (_orderContract.id != string.Empty && RecordTypeChangeInProgress)
                    {
                        // Detect Contract change on Smart Edit
                        if (MsgOMContractChanged != null)
                        {
                            SmartEditContractChanged = true;
                        }
                    }

                }
                // Written in both Create and Edit. An Edit with no stored contract leaves
                // _orderContract as it was.
                _order.contract__v = _orderContract.id;
            }
            else if (!string.IsNullOrEmpty(_order.contract__v))
            {
                // In View, a contract missing from the filtered list is fetched from the
                // repository and inserted in order, so the stored value still appears.
                _orderContract = OrderContracts.FirstOrDefault(x => x.id == _order.contract__v);
                if (_orderContract == null)
                {
                    _orderContract = RepoContract.GetOrderContract(_order.contract__v);
                    OrderContracts.InsertByOrder(_orderContract);
                }
            }
            _order.References["contract__vr"] = _orderContract;
            if (VMState == eObjectState.Create || VMState == eObjectState.Edit || AccountChangeInProgress)
            {
                foreach (KeyValuePair<string, string> pair in MOrder.GetZvodOrderContractFields())
                {
                    _order.SetValueForPullInField(pair.Key, _orderContract.GetValue(pair.Value));
                }
            }

            DescribeFieldConfig wholeSalerFieldDescribePage = (DescrPageControl as DescribeOrderPageConfig)?.WholeSalerFieldControl;
            // When the contract names a wholesaler different from the order header's, the order
            // adopts the contract's wholesaler, but only if wholesalers exist and the page has a
            // wholesaler field control. ResetContracts then refilters the list to that wholesaler.
            if (_order.wholesaler__v != _orderContract.wholesaler__v && WholeSalers.Count > 0 && wholeSalerFieldDescribePage != null)
            {
                if (_orderContract.wholesaler__v != string.Empty)
                {
                    _order.wholesaler__v = _orderContract.wholesaler__v;
                    _order.References["wholesaler__vr"] = WholeSalers.FirstOrDefault(x => x.id == _order.wholesaler__v);
                    ResetContracts();
                }
            }
        }

        /// <summary>
        /// Rebuilds OrderContracts from the account's contracts, with ContractNone kept at index 0
        /// and the filtered contracts after it. The list is left untouched when the account has no
        /// contracts or the contract field is off the layout.
        /// </summary>
        internal void ResetContracts()
        {
            if (!Account.Contracts.Any())
            {
                return;
            }

            if (!MetadataProvider.IsFieldOnEditLayout("order__v", RecordTypeId, "contract__v"))
            {
                return;
            }

            var contracts = Account.Contracts;

            // No wholesaler on order - Account may or may not have Partner Wholesalers
            if(Order.wholesaler__v == string.Empty && (AccountPartnerWholesaler == null || AccountPartnerWholesaler == MAccountPartner.AccountNone))
            {
                OrderContracts.Clear();
                OrderContracts.Insert(0, MContract.ContractNone);
                OrderContracts.Replace(contracts, 1);
            }
            // Order has a wholesaler
            else if (!string.IsNullOrEmpty(Order.wholesaler__v))
            {
                OrderContracts.Clear();
                OrderContracts.Insert(0, MContract.ContractNone);
                // For example, with header wholesaler W1 and contracts A(W1), B(W2) and C(no
                // wholesaler), the list becomes None, A, C.
                OrderContracts.Replace(contracts.Where(x => Order.wholesaler__v == x.wholesaler__v || x.wholesaler__v == string.Empty), 1);
            }
            // Order does not have a wholesaler and the Wholesaler Partner does not have a contract
            else if (string.IsNullOrEmpty(AccountPartnerWholesaler.contract__v))
            {
                OrderContracts.Clear();
                OrderContracts.Insert(0, MContract.ContractNone);
                OrderContracts.Replace(contracts, 1);
            }
            // Order does not have a wholesaler
            else if(contracts.Any(x=> AccountPartnerWholesaler.contract__v == x.id))
            {
                OrderContracts.Clear();
                OrderContracts.Insert(0, MContract.ContractNone);
                OrderContracts.Replace(contracts.Where(x => AccountPartnerWholesaler.contract__v == x.id), 1);
            }
            else
            {
                OrderContracts.Clear();
                OrderContracts.Insert(0, MContract.ContractNone);
                // The partner's contract is not among the account's contracts, so only None
                // remains and the selection is reset through the property.
                OrderContract = MContract.ContractNone;
            }
            RaiseContractChangedEvents();
        }

        /// <summary>
        /// Lookup order: with a header wholesaler, default contracts for that wholesaler come
        /// first, then default contracts without a wholesaler. With a wholesaler partner, its own
        /// contract is used whether or not it is flagged default, falling back to default contracts
        /// without a wholesaler. In all other cases only default contracts without a wholesaler
        /// count.
        /// </summary>
        internal MContract GetDefaultContract()
        {
            if (!MetadataProvider.IsFieldOnEditLayout("order__v", RecordTypeId, "contract__v"))
            {
                return MContract.ContractNone;
            }

            List<MContract> defaultContracts;
            // Wholesaler set at Header Level
            if (!string.IsNullOrEmpty(Order.wholesaler__v))
            {
                defaultContracts = OrderContracts.Where(x => x.default__v && x.wholesaler__v == Order.wholesaler__v).ToList();
                if (defaultContracts.Count == 0)
                {
                    defaultContracts = OrderContracts.Where(x => x.default__v && x.wholesaler__v == string.Empty).ToList();
                }
            }
            // Wholesaler Partner Selected
            else if (AccountPartnerWholesaler != null && AccountPartnerWholesaler != MAccountPartner.AccountNone)
            {
                if (string.IsNullOrEmpty(AccountPartnerWholesaler.contract__v))
                {
                    defaultContracts = OrderContracts.Where(x => x.default__v && x.wholesaler__v == string.Empty).ToList();
                }
                else
                {
                    defaultContracts = OrderContracts.Where(x => x.id == AccountPartnerWholesaler.contract__v).ToList();
                    if (defaultContracts.Count == 0)
                    {
                        defaultContracts = OrderContracts.Where(x => x.default__v && x.wholesaler__v == string.Empty).ToList();
                    }
                }
            }
            // No Wholesaler on order
            else
            {
                defaultContracts = OrderContracts.Where(x => x.default__v && x.wholesaler__v == string.Empty).ToList();
            }
            // Ambiguity gives no default: two matching defaults, like zero, return ContractNone.
            return defaultContracts.Count == 1 ? defaultContracts.ElementAt(0) : MContract.ContractNone;
        }

        private void InitDefaultFields()
        {
            // Init 'header' fields
            Order.entity_reference_id__v = Account.Account.id;
            // Both the entity reference and the account id take the account's id.
            Order.account_id__v = Account.Account.id;
            Order.account_name__v = Account.Account.name__v;

            _accountGroupChanged = false;

            // The account-group comparison is made only when the field exists on both objects.
            bool accountGroupOnOrder = MetadataProvider.GetFieldDefn("order__v", "account_group__v") != null;
            bool accountGroupOnAccount = MetadataProvider.GetFieldDefn("account__v", "account_group__v") != null;
            if ((VMState == eObjectState.View || VMState == eObjectState.Edit) && !AccountChangeInProgress && accountGroupOnAccount && accountGroupOnOrder)
            {
                // This must run before the order's group is overwritten two lines below, or the
                // comparison would always be equal. It applies only in View or Edit without an
                // account change.
                _accountGroupChanged = Order.account_group__v != Account.Account.account_group__v;
            }

            Order.account_group__v = Account.Account.account_group__v;

            if (VMState == eObjectState.Create || VMState == eObjectState.Edit || AccountChangeInProgress)
            {
                //Get default ship and billing addresses
                if (VMState == eObjectState.Create || AccountChangeInProgress)
                {
                    // In Create, addresses are always defaulted. During an account change, only an
                    // address that is still AddressNone is replaced.
                    if (!AccountChangeInProgress || ShipAddress == MAddress.AddressNone)
                    {
                        // Prefers a primary address flagged for shipping, falling back to any
                        // primary address. With neither, ShipAddress is left unchanged.
                        var foundAddress = ShipAddresses.FirstOrDefault(x => x.shipping_cda__v && x.primary_cda__v) ?? ShipAddresses.FirstOrDefault(x => x.primary_cda__v);
                        if (foundAddress != null)
                        {
                            ShipAddress = foundAddress;
                        }
                    }

                    if (!AccountChangeInProgress || BillingAddress == MAddress.AddressNone)
                    {
                        // The same rule for billing: primary and billing-flagged first, then any
                        // primary.
                        var foundAddress = BillingAddresses.FirstOrDefault(x => x.billing_cda__v && x.primary_cda__v) ?? BillingAddresses.FirstOrDefault(x => x.primary_cda__v);
                        if (foundAddress != null)
                        {
                            BillingAddress = foundAddress;
                        }
                    }
                }

                foreach (KeyValuePair<string, string> pair in MOrder.GetZvodOrderAccountFields())
                {
                    Order.SetValueForPullInField(pair.Key, Account.Account.GetValue(pair.Value));
                }

                // Campaign fields are copied only for a real campaign (non-empty id). Contract
                // fields below are copied only when the contract is not ContractNone.
                if (!string.IsNullOrEmpty(_orderCampaign.id))
                {
                    foreach (KeyValuePair<string, string> pair in MOrder.GetZvodOrderCampaignFields())
                    {
                        Order.SetValueForPullInField(pair.Key, _orderCampaign.GetValue(pair.Value));
                    }
                }

                if (_orderContract != MContract.ContractNone)
                {
                    foreach (KeyValuePair<string, string> pair in MOrder.GetZvodOrderContractFields())
                    {
                        Order.SetValueForPullInField(pair.Key, _orderContract.GetValue(pair.Value));
                    }
                }
            }
        }
        private void InitOrderRecordType()
        {
            // The order's record type is resolved among active types only.
            _orderType = (MObjectType)MetadataProvider.GetObjectTypeById(Order.object_type__v, "order__v", ObjectTypeFilter.Actives);

            OrderTypes.Clear();

            // The options come from the account's order types, sorted by name.
            OrderTypes.AddRange(Account.Account.OrderTypes.OrderBy(x => x.name__v));

            var orderTypes = MetadataProvider.GetObjectTypes("order__v", ObjectTypeFilter.NotArchived);
            // In View, only line deletion is allowed when the order's type was not found or is no
            // longer among the non-archived types.
            DeleteLinesOnly = VMState == eObjectState.View && (_orderType == null || !orderTypes.Any(x => x.id == _orderType.id));

            // A current type that the account does not offer is still added so it stays
            // selectable. With no options at all, nothing is added and _orderType may remain null.
            if (!OrderTypes.Contains(_orderType) && OrderTypes.Count > 0)
            {
                if (_orderType == null)
                {
                    // A type that could not be resolved is shown as MObjectType.None at the front.
                    _orderType = MObjectType.None;
                    OrderTypes.Insert(0, _orderType);
                }
                else
                {
                    OrderTypes.Add(_orderType);
                    // A resolved type is appended, and the list is re-sorted by name to keep the
                    // order.
                    OrderTypes.Sort(SObject.CompareByName);
                }
            }
        }

        #endregion
    }
}
