/*
 * Loads a call's sample records into separate collections by product type, picks the attendee who
 * receives the samples, and rebuilds call details when CLM key messages change. loadCallSamples
 * reads the parent call and, for grouped calls, every child call. It clears the per-type sample
 * collections but keeps the product lists, which are reused and deduplicated by product id.
 * initSampleReceiver reads the BRC, regular and alternative sample collections that the load
 * fills, so it needs a load first. The chosen receiver then supplies the ship-to address,
 * disclaimer, supervising physician, pulled-in fields and email account used by the rest of the
 * view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Tortenex.CrmDesktop.Common;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ValroNor;
using MelneDor.Common.Applications.Models;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Resources.Localizer;
using SeltaVo.Settings;
using SeltaVo.Utilities;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Interfaces.ViewModel;

namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
    {
        /// <summary>
        /// Removes a CLM key message, renumbers what is left, and downgrades e-detail call details
        /// whose product no longer has any key message.
        /// </summary>
        internal void RemoveCLMKeyMessage(CallKeyMessage clmKeyMessage)
        {
            // The index is read before removal because IndexOf would return -1 afterwards.
            var index = _callCLMKeyMessages.IndexOf(clmKeyMessage);
            if (_callCLMKeyMessages.Remove(clmKeyMessage))
            {
                // Renumbering is skipped when the removed item was last. For example, removing
                // index 1 of four leaves three items, and 1 < 3, so the orders become 1, 2, 3.
                // Removing index 3 leaves a count of 3, so the loop is skipped and the remaining
                // orders stay as they were.
                if (index < _callCLMKeyMessages.Count)
                {
                    for (var i = 0; i < _callCLMKeyMessages.Count; i++)
                    {
                        _callCLMKeyMessages.ElementAt(i).CallKey.display_order__v = i + 1;
                    }
                }

                if (clmKeyMessage.KeyMessage.HasProducts())
                {
                    foreach (var prod in clmKeyMessage.KeyMessage.UserProducts)
                    {
                        // A product still used by any remaining key message keeps its detail type.
                        // Only products that have lost their last key message are changed.
                        if (!_callCLMKeyMessages.Any(x => x.KeyMessage.UserProducts.Any(y => y.ProductKey == prod.ProductKey)))
                        {
                            // Only the first matching edetail__v detail for the product is
                            // switched to paper_detail__v.
                            var detail = CallDetails.FirstOrDefault(x => x.Product.ProductKey == prod.ProductKey && x.Detail.type__v == "edetail__v");
                            if (detail != null)
                            {
                                detail.Detail.type__v = "paper_detail__v";
                            }
                        }
                    }
                    // The event fires whenever the removed message had products, even if no detail
                    // type was changed.
                    ClmCallKeyMessageRemoved?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Marks the associated objectives and rebuilds the call details before saving, so the save
        /// sees the CLM results. With navigate true it goes through Save(). Otherwise it sets
        /// CommandName to Save and calls DoSave(false) directly.
        /// </summary>
        internal void SaveCLM(bool navigate = true)
        {
            MarkAssociatedCallObjectivesAsSelected();
            SetCallDetails();
            if (navigate)
            {
                Save();
            }
            else
            {
                CommandName = KnownCommand.Save;
                DoSave(false);
            }
        }

        /// <summary>
        /// Rebuilds CallDetails from the call record and keeps the key message groups, detail
        /// product list and discussion sections in step with it.
        /// </summary>
        internal void SetCallDetails()
        {
            // add_detail__v is refreshed from AddDetails before the details are rebuilt.
            initAddDetails();
            Call.add_detail__v = AddDetails;

            // CallDetails is cleared and refilled, so it holds only what
            // VMCallUtils.GetCallDetails returns for the current call.
            CallDetails.Clear();

            foreach (var detail in VMCallUtils.GetCallDetails(Call))
            {
                CallDetails.Add(detail);

                //
                // Make this visible
                //
                var callKeyMessageGroup = CallKeyMessagesGroups.FirstOrDefault(x => x.Product.ProductKey == detail.Product.ProductKey);
                if (callKeyMessageGroup != null)
                {
                    // Groups are only ever made visible here. A group whose product has dropped
                    // out of the details keeps its earlier visibility.
                    callKeyMessageGroup.IsGroupVisible = true;
                }
                
                // A detail product is added once per product key, through an ordered insert.
                if (_detailProducts.FirstOrDefault(x => x.Product.ProductKey == detail.Product.ProductKey) == null)
                {
                    _detailProducts.InsertByOrder(new CallProduct {Product = detail.Product});
                }

                // Discussion sections are added only when a multichannel activity is set. A
                // section is added when the product requires discussion or DetailDiscussionSetting
                // is 2, and no matching discussion exists yet.
                if (MultiChannelActivity != null)
                {
                    if ((detail.Product.require_discussion__v == "yes__v" || DetailDiscussionSetting == 2)
                        && !RequireDiscussionExist(detail, _callDiscussions))
                    {
                        addNewCallDiscussionSection(detail.Product.ProductKey);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the sample collections from the parent call, then from each child call of a
        /// grouped call, then adds default samples.
        /// </summary>
        private void loadCallSamples()
        {
            var samplesRelatedList = DataSvc.GetChild("call2_sample__vr");
            // When the related list is absent, the method returns before clearing anything, so the
            // collections keep their previous contents.
            if (samplesRelatedList == null)
            {
                //
                // The samples related list is included only in secure or medium replication rule.
                //
                return;
            }

            // The six per-type sample collections are emptied so that a reload does not duplicate
            // entries. The product lists such as _sampleProducts are not cleared here.
            _callSamples.Clear();
            _callBRCSamples.Clear();
            _callPromotions.Clear();
            _callOtherSamples.Clear();
            _callAltSamples.Clear();
            _callHVPromotions.Clear();

            loadCallSamples(_call); // parent call
            if (!IsGroupUnique)
            {
                // Load all sample data from each child call in the grouped call.
                foreach (var childCall in _childCalls)
                {
                    loadCallSamples(childCall);
                }
            }

            addDefaultSamples();
        }

        /// <summary>
        /// Sorts one call's samples by product type into the matching product list and sample
        /// collection.
        /// </summary>
        private void loadCallSamples(MCall call)
        {
            foreach (var so in call.GetChild("call2_sample__vr"))
            {
                var sample = so as MCallSample;

                // Deleted samples are skipped. A sample whose product cannot be found, or has no
                // parent product, is also skipped silently.
                if (!sample.IsDeleted)
                {
                    var prod = RepoCallReports.GetCallProduct(sample.product__v);
                    if ((prod != null) && (prod.GetParentProduct() != null)) // there must be a parent product
                    {
                        switch (prod.product_type__v)
                        {
                            case "sample__v":
                                //
                                // Samples
                                //
                                var sampleProducts = _sampleProducts.FirstOrDefault(x => x.Product.id == prod.id);
                                // Regular samples always get their lots initialized, unlike the
                                // other types, which do so only when their type is in the virtual
                                // lot list.
                                if (sampleProducts == null)
                                {
                                    sampleProducts = new SeltaVo.ViewModel.Call.CallProduct {Product = prod};
                                    sampleProducts.InitSampleLots();
                                    
                                    //
                                    // In rare cases, the sample may not have lots at all, in which case, let's add a place-holder.
                                    //
                                    if (sampleProducts.Lots.Count == 0)
                                    {
                                        // A product with no lots gets the SampleLotNone entry, so
                                        // the lot list is never empty.
                                        sampleProducts.Lots.Add(MSampleLot.SampleLotNone);
                                    }
                                    _sampleProducts.Add(sampleProducts);
                                }

                                // The sample's recorded lot is matched by product name and lot
                                // name. If it is not already listed, it is fetched and inserted in
                                // order. When the repository finds no such lot, nothing is added.
                                if (sampleProducts.Lots.FirstOrDefault(x => x.sample__v == prod.name__v && x.name__v == sample.lot__v) == null)
                                {
                                    var lot = RepoSampleLots.GetSampleLotByName(prod.name__v, sample.lot__v);
                                    if (lot != null)
                                    {
                                        sampleProducts.Lots.InsertByOrder(lot);
                                    }
                                }
                                // InsertCallSample skips a sample already in the collection, so a
                                // sample shared between the parent and a child call is listed
                                // once.
                                InsertCallSample(_callSamples, CreateCallSample(sample, sampleProducts));
                                break;

                            case "alternative_sample__v":
                                //
                                // Alt Samples
                                //
                                var altSampleProducts = _altSampleProducts.FirstOrDefault(x => x.Product.id == prod.id);
                                if (altSampleProducts == null)
                                {
                                    altSampleProducts = new SeltaVo.ViewModel.Call.CallProduct
                                    {
                                        Product = prod
                                    };
                                    
                                    // Lots for alternative samples are initialized only when
                                    // alternative_sample__v appears in VirtualLotSampleTypes.
                                    // Otherwise the product has no lots.
                                    if (TortenexSettings.VirtualLotSampleTypes().Contains(altSampleProducts.Product.product_type__v))
                                        {
                                        altSampleProducts.InitSampleLots();
                                    }
                                    _altSampleProducts.Add(altSampleProducts);
                                }
                                InsertCallSample(_callAltSamples, CreateCallSample(sample, altSampleProducts));
                                break;

                            case "brc__v":
                                //
                                // BRC Samples
                                //
                                var brcSample = _BRCProducts.FirstOrDefault(x => x.Product.id == prod.id);
                                if (brcSample == null)
                                {
                                    brcSample = new SeltaVo.ViewModel.Call.CallProduct
                                    {
                                        Product = prod
                                    };
                                    if (TortenexSettings.VirtualLotSampleTypes().Contains(brcSample.Product.product_type__v))
                                    {
                                        brcSample.InitSampleLots();
                                    }
                                    _BRCProducts.Add(brcSample);
                                }
                                InsertCallSample(_callBRCSamples, CreateCallSample(sample, brcSample));
                                break;

                            case "promotional__v":
                                //
                                // Promotions
                                //
                                var promo = _promoProducts.FirstOrDefault(x => x.Product.id == prod.id);
                                if (promo == null)
                                {
                                    promo = new SeltaVo.ViewModel.Call.CallProduct
                                    {
                                        Product = prod
                                    };
                                    if (TortenexSettings.VirtualLotSampleTypes().Contains(promo.Product.product_type__v))
                                    {
                                        promo.InitSampleLots();
                                    }
                                    _promoProducts.Add(promo);
                                }
                                InsertCallSample(_callPromotions, CreateCallSample(sample, promo));
                                break;

                            case "high_value_promotional__v":
                                // High-value promotions are collected separately.
                                // InitHVPromosSampleReceiver later uses this collection to decide
                                // whether to set a recipient id.
                                var hvPromo = _hvPromoProducts.FirstOrDefault(x => x.Product.id == prod.id);
                                if (hvPromo == null)
                                {
                                    hvPromo = new SeltaVo.ViewModel.Call.CallProduct
                                    {
                                        Product = prod
                                    };
                                    
                                    if (TortenexSettings.VirtualLotSampleTypes().Contains(hvPromo.Product.product_type__v))
                                    {
                                        hvPromo.InitSampleLots();
                                    }
                                    _hvPromoProducts.Add(hvPromo);
                                }
                                InsertCallSample(_callHVPromotions, CreateCallSample(sample, hvPromo));
                                break;

                            default:
                                //
                                // All other sample types.
                                //
                                var otherSample = _otherProducts.FirstOrDefault(x => x.Product.id == prod.id);
                                if (otherSample == null)
                                {
                                    otherSample = new SeltaVo.ViewModel.Call.CallProduct
                                    {
                                        Product = prod
                                    };
                                    if (TortenexSettings.VirtualLotSampleTypes().Contains(otherSample.Product.product_type__v))
                                    {
                                        otherSample.InitSampleLots();
                                    }
                                    _otherProducts.Add(otherSample);
                                }
                                InsertCallSample(_callOtherSamples, CreateCallSample(sample, otherSample));
                                break;
                        }
                    }
                }
            }
        }

        public  bool            IsSampleCall()
        {
            // Delegates to CallDataSamples. The same holds for the two checks below.
            return CallDataSamples.IsSampleCall();
        }

        public  bool            IsSampleBRCCall()
        {
            return CallDataSamples.IsSampleBRCCall();
        }

        public bool IsHVPromoSampleOnlyCall()
        {
            return CallDataSamples.IsHVPromoSampleOnlyCall();
        }

        /// <summary>
        /// Picks the initial sample receiver and derives the ship-to address, receiver call and
        /// copied fields from it.
        /// </summary>
        private void initSampleReceiver()
        {
            if (IsPersonCall())
            {
                // In a person call the main entity is always the receiver, and ship-to locations
                // are not initialized in this branch.
                _entity.SampleReceiver = true;
                _sampleReceiver = _entity;
            }
            else
            {
                _sampleReceiver = null;
                string receiverId = null;

                // A BRC sample for a sample room account takes precedence. Regular and alternative
                // samples are searched only when no such BRC sample exists.
                var brcSample = _callBRCSamples.FirstOrDefault(x => x.Sample.account__v.StartsWith(MAccount.ACCOUNT_PREFIX_SAMPLEROOM));
                if (brcSample != null)
                {
                    //
                    // BRC exist for a sample room account.
                    //
                    receiverId = brcSample.Sample.account__v;
                }
                else
                {
                    // Union removes duplicate entries. The first sample room account found in
                    // either collection wins.
                    var sampleCall = _callSamples.Union(_callAltSamples).FirstOrDefault(x => x.Sample.account__v.StartsWith(MAccount.ACCOUNT_PREFIX_SAMPLEROOM));
                    if (sampleCall != null)
                    {
                        receiverId = sampleCall.Sample.account__v;
                    }
                }

                if (!String.IsNullOrEmpty(receiverId))
                {
                    // The attendee must have the receiver's id and either be an account, or need
                    // an account whose attendee call name equals that id. With no match,
                    // _sampleReceiver stays null.
                    var p = _attendees.FirstOrDefault(attendee =>
                        attendee.Entity.id == receiverId &&
                        (attendee.IsAccount || (attendee.NeedsAccount && attendee.AttendeeCall != null && attendee.AttendeeCall.Call.name__v == receiverId))
                    );
                    if (p != null)
                    {
                        p.SampleReceiver = true;
                        _sampleReceiver = p;
                    }
                }
                InitShipToLocations();
            }
            if (_sampleReceiver != null)
            {
                // The address comes from the ship-to location's address__vr children when a real
                // location with addresses is set. Otherwise it comes from the receiver's own
                // addresses. In both cases the match is on Call.ship_to_address__v, and the result
                // is null when nothing matches.
                if (ShipToLocation != null && ShipToLocation != MAccount.AccountNone && ShipToLocation.Children.ContainsKey("address__vr"))
                {
                    ShipToAddress = ShipToLocation.Children["address__vr"].FirstOrDefault(a => a.id == Call.ship_to_address__v) as MAddress;
                }
                else
                {
                    ShipToAddress = _sampleReceiver.Addresses.FirstOrDefault(a => a.id == Call.ship_to_address__v);
                }

                // Fields are copied only when the receiver is someone other than the main entity,
                // whose values are already on this call.
                if (_sampleReceiver != _entity)
                {
                    if (_sampleReceiver.IsAccount)
                    {
                        var account = _sampleReceiver.Entity as MAccount;
                        if (account != null)
                        {
                            UpdateAccountForEmail(account.id);
                        }
                    }
                    //
                    // Update the disclaimer to display the sample receiver's item.
                    //
                    _call.disclaimer__v = _sampleReceiver.AttendeeCall.Call.disclaimer__v;
                    _call.supervising_physician__v = _sampleReceiver.AttendeeCall.Call.supervising_physician__v;

                    //
                    // Note - We do not want to pull in over ship-to layouts that are not the top level. Additionally, these
                    // fields would already be updated in UserFieldToShowOnEmailReceiptForDisplay. We just want the fields
                    // in the edit mode as well as fields that may get updated with changes in ship_to_address.
                    //
                    var callLayoutFields = MetadataProvider.GetObjectTypeFields("call2__v", _call.object_type__v).Select(x => x.Name).ToHashSet();
                    var fieldPullins = MetadataProvider.GetCallFieldsPullinFromShipToAddress().Where(x => callLayoutFields.Contains(x.Key));
                    foreach (var pullinElement in fieldPullins)
                    {
                        if (_sampleReceiver.AttendeeCall.Call.CustomFields.ContainsKey(pullinElement.Key))
                        {
                            _call.SetValueForPullInField(pullinElement.Key, _sampleReceiver.AttendeeCall.Call.CustomFields[pullinElement.Key]);
                        }
                    }
                }

                // SampleReceiverCall is the receiver's attendee call, or this call when there is
                // no receiver.
                SampleReceiverCall = _sampleReceiver.AttendeeCall.Call;
            }
            else
            {
                SampleReceiverCall = Call;
            }
        }
        
        /// <summary>
        /// Switches the sample receiver and refreshes everything that depends on it: email account,
        /// ship-to data, high-value promotion recipient, supervising accounts, sample limits and
        /// signing.
        /// </summary>
        private void setSampleReceiver(VMCallEntity receiver)
        {
            // Selecting the current receiver again does nothing, which avoids reloading locations
            // and limits.
            if (_sampleReceiver == receiver)
            {
                return;
            }

            _sampleReceiver = receiver;
            if (_sampleReceiver != null)
            {
                if (_sampleReceiver.IsAccount)
                {
                    var account = _sampleReceiver.Entity as MAccount;
                    if (account != null)
                    {
                        UpdateAccountForEmail(account.id);
                    }
                }
            }
            else
            {
                // With no receiver, the email account falls back to the main entity's account.
                if (_entity != null && _entity.Entity != null)
                {
                    // the selected sample receiver is not selected in the meeting attendee list
                    var account = GetAccountFromEntity(_entity.Entity);
                    if (account != null)
                    {
                        UpdateAccountForEmail(account.id);
                    }
                }
            }

            if (Samples_sbl)
            {
                // In this mode the ship-to location is loaded from the receiver's attendee call.
                // When the lookup returns nothing, the previous ShipToLocation is kept.
                if (_sampleReceiver != null && _sampleReceiver.AttendeeCall != null && !String.IsNullOrEmpty(_sampleReceiver.AttendeeCall.Call.ship_to_location__v))
                {
                    var accounts = RepoCallReports.LoadAccountDetailWAddresses(new List<string>{_sampleReceiver.AttendeeCall.Call.ship_to_location__v});
                    if (accounts != null && accounts.Count > 0)
                    {
                        ShipToLocation = accounts[0];
                    }
                }
                InitShipToLocations();
            }
            //
            // Ship to address needs to be reset on change of sample receiver attendee.
            //
            InitShipToAddresses();
            InitHVPromosSampleReceiver();
            InitSupervisingAccounts();

            if (IsEditMode())
            {
                // Applying BRC sample limit for call account
                VMCallUtils.UpdateSampleLimitsAndQuantities(this);

                if (IsSampleOptInConsentActive)
                {
                    // The grouped-call refresh is passed the receiver. Otherwise the general
                    // refresh is used, which includes the case of a null receiver.
                    if (receiver != null && receiver.CallReport != null && !receiver.CallReport.IsGroupUnique)
                    {
                        VMCallSampling.RefreshSampleOptInDisplay(_sampleReceiver);
                    }
                    else
                    {
                        VMCallSampling.RefreshSampleOptInDisplay();
                    }
                }
            }

            RefreshIsSignEnabled();
        }

        /// <summary>
        /// The high-value promotion recipient can be edited only when no sample receiver is set.
        /// </summary>
        private void InitHVPromosSampleReceiver()
        {
            EnableHVPromoRecipient = _sampleReceiver == null;
            // The recipient id changes only when high-value promotions exist. Otherwise the
            // previous HVPromoRecipientId is left as it was.
            if (_callHVPromotions.Count > 0)
            {
                HVPromoRecipientId = _sampleReceiver != null ? _sampleReceiver.Entity.id : null;
            }
        }

        /// <summary>
        /// Chooses the receiver address used for sampling. It always ends with a value, using
        /// MAddress.AddressNone when nothing fits.
        /// </summary>
        private void setReceiverSampleAddress()
        {
            // In a person call that is not in child call mode, the call address itself is used.
            if (IsPersonCall() && !IsChildCallMode)
            {
                _receiverSampleAddr = _callAddress;
            }
            else if (SampleReceiver != null)
            {
                // When an address match is required and neither Samples_nsl nor Samples_nslns is
                // set, the match is an address whose text equals the call address.
                if (NeedsAddressMatchOnSample() && !Samples_nsl && !Samples_nslns)
                {
                    _receiverSampleAddr = SampleReceiver.Addresses.FirstOrDefault(x => _callAddress.SameText(x));
                }
                else
                {
                    _receiverSampleAddr = null;
                    foreach (var addr in SampleReceiver.Addresses)
                    {
                        // Otherwise the first address with a valid license to sample is taken.
                        // Unless Samples_nsl or Samples_nslns is set, it must also share the call
                        // address's state or province.
                        if (addr.IsLicenseValidToSample() && (Samples_nsl || Samples_nslns || addr.state_province__v == _callAddress.state_province__v))
                        {
                            _receiverSampleAddr = addr;
                            break;
                        }
                    }
                }
            }

            if (_receiverSampleAddr == null)
            {
                _receiverSampleAddr = MAddress.AddressNone;
            }
        }

        /// <summary>
        /// Re-applies the sample receiver from the SampleReceiver flags, only in edit mode and only
        /// for grouped calls.
        /// </summary>
        public void UpdateSampleReceiver()
        {
            if (!IsEditMode())
            {
                return;
            }

            if (IsGroupUnique)
            {
                return;
            }

            //
            // Find the selected sample receiver and update sample receivers for Attendees
            //
            if (_entity.SampleReceiver)
            {
                setSampleReceiver(_entity);
            }
            else
            {
                setSampleReceiver(_attendees.FirstOrDefault(x => x.SampleReceiver));
            }
        }

        /// <summary>
        /// Adds a sample in order unless the collection already contains it.
        /// </summary>
        public void InsertCallSample(Collection<SeltaVo.ViewModel.Call.CallSample> callSamples, SeltaVo.ViewModel.Call.CallSample newSample)
        {
            if (!callSamples.Contains(newSample))
            {
                callSamples.InsertByOrder(newSample);
                if (IsEditMode() && TortenexSettings.EnableSLMonitoring)
                {
                    // The handler is attached only on a real insert, so a skipped duplicate is
                    // never subscribed twice.
                    newSample.PropertyChanged += EntityViewModelPropertyChanged;
                }
                //
                //While switching the call receiver on call report
                // the warning threshold needs to be refreshed. So passing the values to entity itself.
                //
                newSample.SampleLotExpWarningThreshold = SampleLotExpWarningThreshold;
                newSample.SampleLotQtyWarningThreshold = SampleLotQtyWarningThreshold;
            }
        }
    }
}
