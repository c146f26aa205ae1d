using AutoMapper;
using CommunityToolkit.Mvvm.Collections;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Prism.Commands;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Input;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.RichText;
using SeltaVo.MultichannelActivity;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.ViewModel.Call.JointCall;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.SynoTor;
using Tortenex.CrmDesktop.SeltaVoDevice;
using Tortenex.CrmDesktop.SeltaVoSync;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.SyncMessage;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Dialog;
using SeltaVo.ViewModel.Email;
using Tortenex.CrmDesktop.Views.ViewModels;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// This view model represents Call2 and Attendee Call2 records.
    /// </summary>
    public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
    {
        internal void InitShipToLocations()
        {
            if (VMState == eObjectState.Error || !Samples_sbl)
                return;

			// AccountNone is added once and kept at index 0; Replace below refills the list
			// with real locations from index 1 on.
			if (!_shipToLocations.Contains(MAccount.AccountNone))
                _shipToLocations.Add((MAccount.AccountNone));
        
            List<MAccount> locations = new List<MAccount>();
            if (SampleReceiver != null)
                foreach (MAccount location in SampleReceiver.ShipToLocations)
                   locations.Add(location);

            // Each source below is merged by id, so a location reachable from both the receiver
            // and the call location appears once.
            if (!IsGroupCall())
            {
                // copy all ship to locations from call location
                if (CallLocation != null) 
                {
                    foreach (MAccount x in CallLocation.ShipToLocations)
                        if (locations.FirstOrDefault(y => y.id == x.id) == null)
                            locations.Add(x);
                }
                // add parent location ship to locations for child call
                else if (IsChildCallMode && ParentVM != null)
                    foreach (MAccount x in ParentVM.Entity.ShipToLocations)
                       if (locations.FirstOrDefault(y => y.id == x.id) == null)
                           locations.Add(x);
            }
            else
            {
                //Group Call Mode
                if (SampleReceiver != null)
                    foreach (MAccount x in Entity.ShipToLocations)
                        if (locations.FirstOrDefault(y => y.id == x.id) == null)
                            locations.Add(x);
            }
            // Sorted by name so the list order does not depend on which source added a location
            // first.
            ShipToLocations.Replace(locations.OrderBy(x => x.name__v), 1);
            // The selected location is raised again so the binding re-resolves it against the
            // rebuilt list.
            RaisePropertyChanged("ShipToLocation");
        }

        /// <summary>
        /// We need different behavior for determining valid ship to address for the BRC wizard. The wizard requires
        /// that the BRC be set first, and that saving SeltaVo.Model.MCallReport::SetSampleInfo changes
        /// the ship to address to the specified if it was a controlled brc substance and the current ship to address
        /// was not the controlling address. However, we want the ship to address text which was set to be the location
        /// of the selected ship to address, not the controlling address, which may have a different display location.
        /// We solve this by using these methods instead for the wizard.
        /// </summary>
        private bool HasControlledCallBRCSampleForWizard(CallSample currentSelectedBRC)
        {
            // Wizard variant: the BRC picked in the wizard counts as controlled even before it is
            // saved to the call's samples, so a controlled pick alone switches on controlled
            // address rules.
            return CallDataSamples.HasControlledCallBRCSample() || currentSelectedBRC.Product.Product.controlled_substance__v;
        }
        private bool OnlyHasControlledCallBRCSampleForWizard(CallSample currentSelectedBRC)
        {
            // Unlike the check above, this needs both: the saved samples must be all controlled
            // and the wizard's pick must be controlled too.
            return OnlyHasControlledCallBRCSample() && currentSelectedBRC.Product.Product.controlled_substance__v;
        }

        /// <summary>
        /// This method returns the addresses for the given ship to location. These addresses are not set to
        /// the view model, just returned back.
        /// </summary>
        internal ObservableCollection<MAddress> GetShipToAddressesForWizard(MAccount selectedShipToLocationInWizard,
            CallSample currentSelectedBRC)
        {
            List<MAddress> addresses = new List<MAddress>();
            if (selectedShipToLocationInWizard == null || selectedShipToLocationInWizard == MAccount.AccountNone)
            {
                if (SampleReceiver != null)
                {
                    bool hasControlledCallBRCSample = HasControlledCallBRCSampleForWizard(currentSelectedBRC);
                    bool sampleSendStatus = MetadataProvider.GetObjectField("sample_send_status__v", "address__v", true) != null;
                    foreach (MAddress address in SampleReceiver.Addresses)
                    {
                        if (CallDataSamples.SkipShipToAddress(address, currentSelectedBRC, true) ||
                            !SampleReceiver.IsValidShipToAddress(address, hasControlledCallBRCSample,
                                OnlyHasControlledCallBRCSampleForWizard(currentSelectedBRC))) continue;
                        address.SetShowSampleSendStatus(HasZvodSampleSendStatus && sampleSendStatus);
                        addresses.Add(address);
                    }
                }
            }
            else
            {
                bool sampleSendStatus = MetadataProvider.GetObjectField("sample_send_status__v", "address__v", true) != null;
                if (selectedShipToLocationInWizard.Children.ContainsKey("address__vr"))
                {
                    foreach (SObject item in selectedShipToLocationInWizard.Children["address__vr"])
                    {
                        MAddress x = item as MAddress;
                        // Same filter as InitShipToAddresses for location addresses, but the
                        // wizard's BRC is passed so the skip rule can use it.
                        if (CallDataSamples.SkipShipToAddress(x, currentSelectedBRC, true) ||
                            !x.IsSampleSendStatusValid() || x.inactive__v) continue;
                        x.SetShowSampleSendStatus(HasZvodSampleSendStatus && sampleSendStatus);
                        addresses.Add(x);
                    }
                }
                // As in InitShipToAddresses, only location addresses are sorted.
                addresses.Sort();
            }
            // Returns a new collection and leaves ShipToAddresses unchanged, so the wizard can
            // list addresses without touching the call.
            return new ObservableCollection<MAddress>(addresses);
        }
        private bool IsBRCAddressEnabled(MAddress addr)
        {
            // The location branch of InitShipToAddresses also runs with no sample receiver; then
            // no credential applies.
            string credentials = SampleReceiver?.Account?.credentials__v ?? string.Empty;
            List<string> brcProducts = CallBRCSamples
                .Select(brc => brc.Product.Product.GetParentProduct().name__v)
                .ToList();
            // An address is enabled only when the credential settings report no invalid
            // address/product pairs for this receiver's credentials.
            var invalidBRCAddressPairs = RepoSampleCredentialSettings.GetInvalidSampleAddressPairs(
                new List<MAddress> { addr }, brcProducts, credentials);
            return invalidBRCAddressPairs.Count == 0;
        }
        internal void InitShipToAddresses()
        {
            if (VMState == eObjectState.Error)
                return;
            if (_shipToAddresses.Count == 0)
                _shipToAddresses.Add(MAddress.AddressNone);

            // With no location or the AccountNone placeholder, addresses come from the sample
            // receiver and pass the receiver's controlled-substance checks; otherwise they come
            // from the location's address__vr children.
            if (this.ShipToLocation == null || this.ShipToLocation.Equals(MAccount.AccountNone)) // sample receiver addresses
            {
                if (SampleReceiver == null)
                {
                    this.ShipToAddress = MAddress.AddressNone;
                    // Counts down and stops at index 1, so the AddressNone entry at index 0 stays
                    // and only real addresses are removed.
                    for (int i = _shipToAddresses.Count - 1; i > 0;i--)
                        _shipToAddresses.RemoveAt(i);
                    return;
                }

                List<MAddress> addresses = new List<MAddress>();
                bool hasControlledCallBRCSample = HasControlledCallBRCSample();
                bool sampleSendStatus = MetadataProvider.GetObjectField("sample_send_status__v", "address__v", true) != null;
                foreach (MAddress address in SampleReceiver.Addresses)
                {
                    if (CallDataSamples.SkipShipToAddress(address) ||
                        !SampleReceiver.IsValidShipToAddress(address, hasControlledCallBRCSample, OnlyHasControlledCallBRCSample())) continue;
                    address.SetShowSampleSendStatus(HasZvodSampleSendStatus && sampleSendStatus);
                    // Addresses that fail the BRC credential check stay in the list but are
                    // disabled, so they show and cannot be picked.
                    address.IsEnabled = IsBRCAddressEnabled(address);
                    addresses.Add(address);
                }
                // The replace starts at index 1, keeping the AddressNone placeholder at the head
                // of the list.
                ShipToAddresses.Replace(addresses, 1);
            }
            else  //ship to addresses
            {
                List<MAddress> addresses = new List<MAddress>();
                bool sampleSendStatus = MetadataProvider.GetObjectField("sample_send_status__v", "address__v", true) != null;
                if (ShipToLocation.Children.ContainsKey("address__vr"))
                {
                    foreach (SObject item in ShipToLocation.Children["address__vr"])
                    {
                        MAddress x = item as MAddress;
                        // Location addresses skip the receiver's controlled-substance check and
                        // are filtered only on send status and the inactive flag.
                        if (CallDataSamples.SkipShipToAddress(x) || !x.IsSampleSendStatusValid() || x.inactive__v) continue;
                        x.SetShowSampleSendStatus(HasZvodSampleSendStatus && sampleSendStatus);
                        x.IsEnabled = IsBRCAddressEnabled(x);
                        addresses.Add(x);
                    }
                }
                // Only location addresses are sorted; receiver addresses keep their source order.
                addresses.Sort();
                ShipToAddresses.Replace(addresses, 1);
            }
            RaisePropertyChanged("ShipToAddress");
        }

        /// <summary>
        /// Search order for the account address controlled by an address of the selected location:
        /// the TSF address, then the account's primary address, then the account address controlled
        /// by the location's primary address, then the first match by descending id. Returns null
        /// when none matches or no location is selected.
        /// </summary>
        private MAddress getControlledDefaultAddress()
        {
            MAddress addr = null;
            if (_selectedLocation == null)
                return null;

            if (Entity.AccountTSF != null)
            {
                addr = _entity.Addresses.FirstOrDefault(x => x.id == Entity.AccountTSF.address__v);
                if (addr != null && _selectedLocation.Addresses.FirstOrDefault(x => x.id == addr.controlling_address__v) != null)
                    return addr;
            }
            addr = _entity.Addresses.FirstOrDefault(x => x.primary_cda__v);
            if (addr != null && _selectedLocation.Addresses.FirstOrDefault(x => x.id == addr.controlling_address__v) != null)
                return addr;

            MAddress busLocPrimary = _selectedLocation.Addresses.FirstOrDefault(x => x.primary_cda__v);
            if (busLocPrimary != null)
            {
                addr = _entity.Addresses.FirstOrDefault(x => x.controlling_address__v == busLocPrimary.id);
                if (addr != null)
                    return addr;
            }

            List<MAddress> controlledAddrs = new List<MAddress>();
            foreach (MAddress address in Entity.Addresses)
            {
                if (_selectedLocation.Addresses.FirstOrDefault(x => x.id == address.controlling_address__v) != null)
                    controlledAddrs.Add(address);
            }

            if (controlledAddrs.Count > 0)
                return RepoAddress.GetFirstAddrBySFDCIdDesc(controlledAddrs);
            
            return null;
        }

        /// <summary>
        /// Get the supervising physician account authorization
        /// </summary>
        internal MAccountAuthorization GetSupervisingPhysician()
        {
            if (!string.IsNullOrEmpty(_call.supervising_physician__v))
                return _supervisingdAccounts.FirstOrDefault(x => x.id == _call.supervising_physician__v);
            
            return null;
        }

        /// <summary>
        /// Update call address accordingly when selected object has been changed
        /// </summary>
        public void UpdateCallAddress()
        {
            // The call already points at this address, so fields and dependent lists are left as
            // they are.
            if (CallAddress.id == _call.parent_address__v) return;

            // get address by the id
            MAddress addr = _addresses.FirstOrDefault(x => x.id == _call.parent_address__v);
            // An id not among the loaded addresses leaves the current address and its copied
            // fields unchanged.
            if (addr == null) return;

            // The call's address fields are flat copies, so every one is overwritten together to
            // keep them in step with the selected address.
            this.CallAddress = addr;
            this._call.References["parent_address__vr"] = addr;
            _call.address_line_1__v = addr.name__v;
            _call.address_line_2__v = addr.street_address_2_cda__v;
            _call.city__v = addr.city_cda__v;
            _call.state_province__v = addr.StateProvinceLabel;
            _call.zip_4__v = addr.zip_4__v;
            _call.zip__v = addr.postal_code_cda__v;
            _call.address__v = addr.ToString();

            // rebuild the supervising account list accordingly
            InitSupervisingAccounts();
            initSampleOptInStatus();

            // update the parent address fields on the entity
            if (this.postInitForEditInProgress == false)
                this._entity.InitZvodParentAddrFields(this.Call);
        }

        /// <summary>
        /// Returns the ship to address text of the sample receiver, or the selected ship to address if not set
        /// </summary>
        internal string GetShipToAddressText()
        {
            if(SampleReceiver != null)
            {
                // The receiver's own attendee call text wins; otherwise the text of the selected
                // ship-to address is used.
                string shipToAddr = SampleReceiver?.AttendeeCall?.Call?.ship_to_address_text__v;
                return string.IsNullOrEmpty(shipToAddr) ? ShipToAddress.ToString() : shipToAddr;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the ship location of the sample receiver, or the call's ship location if not set
        /// </summary>
        internal string GetShipToLocationText()
        {
            if (SampleReceiver != null)
            {
                string shipToLocation = SampleReceiver?.AttendeeCall?.Call?.ship_location__v;
                return string.IsNullOrEmpty(shipToLocation) ? Call.ship_location__v : shipToLocation;
            }
            return string.Empty;
        }

        /// <summary>
        /// Init supervising account information
        /// </summary>
        internal void InitSupervisingAccounts()
        {
            if (!EnableSupvisingPhysician)
                return;
            // AccountAuthNone sits at index 0 and the replace below keeps it.
            if (_supervisingdAccounts.Count == 0)
                _supervisingdAccounts.Add(MAccountAuthorization.AccountAuthNone);

            // With no state or no receiver there is no rule to apply; the current physician id is
            // left as it is.
            if (string.IsNullOrEmpty(CallAddress.state_province__v) || SampleReceiver == null)
            {
                IsSupervisingAccountRequired = false;
                return;
            }

            // Assumes the receiver's entity is an MAccount; any other type gives null and the next
            // line throws.
            MAccount speaker = SampleReceiver.Entity as MAccount;
            IsSupervisingAccountRequired = VMCallUtils.IsCollaborativeRequired(
                CallAddress.state_province__v, speaker.credentials__v);
            if (IsSupervisingAccountRequired)
            {
                List<MAccountAuthorization> supervisedAccounts =
                    RepoCallReports.LoadAccountAuthorization(CallAddress.state_province__v, speaker.id);
                _supervisingdAccounts.Replace(supervisedAccounts, 1);

                if ((VMState == eObjectState.AddMode) ||
                    (VMState == eObjectState.EditMode))
                {
                    // be more intuitive , if available just add it for the checking purpose
                    if (supervisedAccounts.Count == 1)
                        _call.supervising_physician__v = supervisedAccounts[0].id;
                    else
                        _call.supervising_physician__v = string.Empty;
                }
            }
            else
                _call.supervising_physician__v = string.Empty;
        }

        private void loadCallDetails()
        {
            this.CallDetails = VMCallUtils.GetCallDetails(_call);

            // Create some products for CallDetails
            foreach (CallDetail detail in CallDetails)
            {
                // Every product already detailed on the call is also kept as a detail product, so
                // saved details stay in the product list.
                if (_detailProducts.FirstOrDefault(x => x.Product.ProductKey == detail.Product.ProductKey) == null)
                {
                    _detailProducts.InsertByOrder( new CallProduct { Product = detail.Product });
                }
            }
            addDefaultDetail();
        }
        private void addDefaultDetail()
        {
            // With CLM mass detail, an empty call gets one edetail per required discussion
            // product, priorities numbered 1, 2, 3 in list order, and the paper default below is
            // not added.
            if (CLMMassDetailWithRequireDiscussionProducts && CallDetails.Count == 0)
            {
                foreach (MProduct product in RequireDiscussionProductsFromCLM)
                {
                    CallDetail detail = new CallDetail { Product = product };
                    detail.Detail = new MCallDetail { detail_priority__v = CallDetails.Count + 1, product__v = product.id, type__v = "edetail__v"};
                    CallDetails.Add(detail);
                }
                return;
            }
            if (IsGroupUnique && !IsMassDetailMode)
                return; 

            // A planned call seen in view mode counts as still being added, so it can receive the
            // default detail too.
            bool isAddInProgress = (VMState == eObjectState.AddMode) || 
                (VMState == eObjectState.ViewMode && this.Call.call2_status__v == "planned__v");

            // By Default add a paper detail for call 
            if (DetailDiscussionSetting != 0 && isAddInProgress && 
                CallDetails.Count == 0 && _detailProducts.Count == 1 && _detailProducts[0].Product.eProductType == EnumProductType.Brand &&
                IncludeNonFavoriteDetailProducts.Where(x => x.Product.no_details__v == false).Count() == 1)
            {
                CallDetail detail = new CallDetail { Product = _detailProducts[0].Product };
                detail.Detail = new MCallDetail { detail_priority__v = 1, product__v = _detailProducts[0].Product.id,
                                                  type__v = "paper_detail__v"};
                CallDetails.Add(detail);
            }
        }
        /// <summary>
        /// Adds the given products that are not yet detail products and returns all given products.
        /// </summary>
        public List<CallProduct> AddNewDetailProducts(IList<CallProduct> details)
        {
            List<CallProduct> newProducts = new List<CallProduct>();
            if (details != null)
            {
                // Keys are taken before the loop, so duplicates within details are all inserted;
                // no_details products are skipped, yet every given product is returned.
                var producKeys = DetailProducts.Select(x => x.Product.ProductKey).ToHashSet();
                foreach (CallProduct product in details.Where(x => !producKeys.Contains(x.Product.ProductKey)))
                {
                    if (product.Product.no_details__v == false)
                    {
                        DetailProducts.InsertByOrder(product);
                    }
                }
                newProducts.AddRange(details);
            }
            return newProducts;
        }

        /// <summary>
        /// This is part of the wizard logic added to separate out 
        /// selecting products from the rest of the wizard.
        /// 
        /// Don't place any code in here that doesn't run when user is coming from a presentation.
        /// 
        /// If you want to add logic to run with the new wizard, add it to AddNewDetailProducts.
        /// </summary>
        public void SelectDetailProducts(IList<CallProduct> details)
        {
            foreach (CallProduct cp in details)
            {
                // Products already detailed are skipped, so calling this again does not create
                // duplicates.
                if (CallDetails.FirstOrDefault(x => x.Product.ProductKey == cp.Product.ProductKey) == null)
                {
                    CallDetail detail = new CallDetail();
                    detail.Product = cp.Product;
                    // The priority continues from the current count: with 2 details, the new one
                    // gets 3.
                    detail.Detail = new MCallDetail { detail_priority__v = CallDetails.Count + 1,
                        type__v = "paper_detail__v" };
                    CallDetails.Add(detail);
                    //When a new product is selected, we need to auto-select the key messages group
                    foreach (var km in CallKeyMessagesGroups)
                    {
                        if (km.Product.ProductKey == cp.Product.ProductKey)
                        {
                            km.IsGroupVisible = true;
                        }
                    }
                }
            }
        }
        internal void SortDetailGroups()
        {
            if (MetadataProvider.IsDetailGroupEnabled())
            {
                // Each list is copied before clearing, then refilled group by group in key order
                // and sorted by detail topic within each group.
                List<CallProduct> favorites = new List<CallProduct>(IncludeNonFavoriteDetailProducts);
                IncludeNonFavoriteDetailProducts.Clear();
                foreach (var favoritesInGroup in favorites.GroupBy(x => x.Product.ProductGroup).OrderBy(x => x.Key))
                {
                    List<CallProduct> productsInGroup = favoritesInGroup.ToList();
                    productsInGroup.Sort(CallProduct.CompareWithDetailTopic);
                    foreach (CallProduct cp in productsInGroup)
                        IncludeNonFavoriteDetailProducts.Add(cp);
                }

                List<CallProduct> originalProducts = new List<CallProduct>(IncludeAllDetailProducts);
                IncludeAllDetailProducts.Clear();
                foreach (var allInGroup in originalProducts.GroupBy(x => x.Product.ProductGroup).OrderBy(x => x.Key))
                {
                    List<CallProduct> productsInGroup = allInGroup.ToList();
                    productsInGroup.Sort(CallProduct.CompareWithDetailTopic);
                    foreach (CallProduct cp in productsInGroup)
                        IncludeAllDetailProducts.Add(cp);
                }
            }
        }
    }
}
