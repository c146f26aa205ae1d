/*
 * Backs the samples section of a call report screen: visibility flags, localized column and border
 * titles, ship-to text and sort-arrow state over the collections of one VMCallReport. The
 * constructor stores the report and resolves titles from field metadata and the message catalog.
 * In table view it also fills in recipient display names, then attaches one CollectionChanged
 * handler per sample collection and refreshes the opt-in consent display. Each collection handler
 * raises its Has* flag, hooks or unhooks PropertyChanged on added or removed items, and recomputes
 * sample limits through VMCallUtils. Limits are also recomputed whenever an item's SelectedQty or
 * Sample changes. The Sort* methods detach the matching handler while VMCallUtils reorders a
 * collection, and Cleanup detaches all six handlers.
 */
using CommunityToolkit.Mvvm.Input;
using global::Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Nearly every getter dereferences CallReport, so an instance made with the parameterless
    /// constructor throws NullReferenceException on those reads until CallReport is assigned.
    /// </summary>
    public class VMCallSampling : TortenexObservableObject
    {
        /// <summary>
        /// Resolved from the service locator when the instance is built, for either constructor, so
        /// a provider must be registered before any VMCallSampling is created.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private bool _ShowSampleOptInStatus = false;
        /// <summary>
        /// Starts as an empty status object; RefreshSampleOptInDisplay may swap it for the sample
        /// receiver's own instance, so the two then share state.
        /// </summary>
        private VMSampleOptInStatus _sampleOptInStatusVm = new VMSampleOptInStatus();
        /// <summary>
        /// Has a public setter, but assigning it after construction does not move the collection
        /// handlers; call Cleanup before the swap and SetupCollectionsChanged after it.
        /// </summary>
        public VMCallReport CallReport { get; set; } 
        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged; only
        /// RefreshSampleOptInDisplay sets it here, and only ever to true.
        /// </summary>
        public bool ShowSampleOptInStatus
        {
            get => _ShowSampleOptInStatus;
            set
            {
                _ShowSampleOptInStatus = value;
                RaisePropertyChanged(nameof(ShowSampleOptInStatus));
            }
        }

        /// <summary>
        /// Goes through the base class's SetProperty, unlike the other setters in this class, which
        /// call RaisePropertyChanged directly.
        /// </summary>
        public VMSampleOptInStatus SampleOptInStatusVM
        {
            get => _sampleOptInStatusVm;
            set => SetProperty(ref _sampleOptInStatusVm, value);
        }

        /// <summary>
        /// These three titles are filled once by the constructor and do not notify; later metadata
        /// changes are not picked up.
        /// </summary>
        public string TitleShipToAddress { get; set; }
        public string TitleLimit { get; set; }
        public string TitleShipToLocation { get; set; }

        /// <summary>
        /// Each Has* flag needs two things: the call already holds items of that kind, and the
        /// matching Has*Product check passes. For example, one CallSamples entry with
        /// Samples_NoSamples set still yields false.
        /// </summary>
        public bool HasSample
        {
            get { return CallReport.CallSamples.Count > 0 && HasSampleProduct; }
        }

        public bool HasAltSample
        {
            get { return CallReport.CallAltSamples.Count > 0 && HasAltSampleProduct; }
        }

        public bool HasBRC
        {
            get { return CallReport.CallBRCSamples.Count > 0 && HasBRCProduct; }
        }

        private VmCallAsyncSignatureRequestBanner _asyncSignatureRequestBanner;
        /// <summary>
        /// Built lazily on first read from whatever CallReport holds at that moment, and never
        /// rebuilt if CallReport is reassigned later.
        /// </summary>
        public VmCallAsyncSignatureRequestBanner AsyncSignatureRequestBanner
        {
            get
            {
                if (_asyncSignatureRequestBanner == null)
                {
                    _asyncSignatureRequestBanner = new VmCallAsyncSignatureRequestBanner(CallReport);
                }
                return _asyncSignatureRequestBanner;
            }
        }

        public bool HasPromo
        {
            get { return CallReport.CallPromotions.Count > 0 && HasPromoProduct; }
        }

        public bool HasHVPromo
        {
            get { return CallReport.CallHVPromotions.Count > 0 && HasHVPromoProduct; }
        }

        public bool HasOther
        {
            get { return CallReport.CallOtherSamples.Count > 0 && HasOtherProduct; }
        }

        /// <summary>
        /// Each Has*Product flag is true when at least one product of that kind is available and
        /// the report's matching "No…" flag is off. The change handlers raise only the Has* names,
        /// so a change to these inputs does not notify bindings by itself.
        /// </summary>
        public bool HasSampleProduct
        {
            get { return CallReport.SampleProducts.Count > 0 && !CallReport.Samples_NoSamples; }
        }

        public bool HasBRCProduct
        {
            get { return CallReport.BRCProducts.Count > 0 && !CallReport.Samples_NoBRC; }
        }

        public bool HasPromoProduct
        {
            get { return CallReport.PromoProducts.Count > 0 && !CallReport.Samples_NoPromotions; }
        }

        public bool HasHVPromoProduct
        {
            get { return CallReport.HVPromoProducts.Count > 0 && !CallReport.Samples_NoHighValuePromotions; }
        }

        public bool HasOtherProduct
        {
            get { return CallReport.OtherProducts.Count > 0 && !CallReport.Samples_NoOthers; }
        }

        public bool HasAltSampleProduct
        {
            get { return CallReport.AltSampleProducts.Count > 0 && !CallReport.Samples_NoAltSamples; }
        }

        /// <summary>
        /// Empty unless the ship_to_location__v field is defined on call2__v and Samples_sbl is on.
        /// Both conditions are checked on every read.
        /// </summary>
        public string ShipToLocation
        {
            get
            {
                if (_metadataProvider.GetFieldDefn("call2__v", "ship_to_location__v", true) == null || !CallReport.Samples_sbl)
                {
                    return String.Empty;
                }

                return CallReport.GetShipToLocationText();
            }
        }

        /// <summary>
        /// Delegates entirely to the report, with no metadata or Samples_sbl gate, unlike
        /// ShipToLocation.
        /// </summary>
        public string ShipToAddress
        {
            get { return CallReport.GetShipToAddressText(); }
        }

        /// <summary>
        /// Set once in the constructor from the same two conditions ShipToLocation tests on every
        /// read, so the two can disagree if Samples_sbl changes afterwards.
        /// </summary>
        public bool DisplayShipToLocation { get; set; }

        /// <summary>
        /// Leaves CallReport null and attaches no handlers; a caller must set CallReport and call
        /// SetupCollectionsChanged before the getters are usable.
        /// </summary>
        public VMCallSampling()
        {
        }

        public VMCallSampling(VMCallReport callReport)
        {
            // Must be assigned first: ShowTableView, SetupCollectionsChanged and
            // RefreshSampleOptInDisplay below all read CallReport.
            CallReport = callReport;

            // Get localized tags
            Field field = _metadataProvider.GetFieldDefn("call2__v", "ship_to_address__v", true);
            // Uses the metadata label when the field is defined; otherwise falls back to the fixed
            // English text.
            if (field != null)
            {
                TitleShipToAddress = field.Label;
            }
            else
            {
                TitleShipToAddress = "Ship To Address";
            }

            // Passes a single empty string as the format argument, so any {0} placeholder in the
            // catalog text is filled with nothing.
            TitleLimit = MessageManager.getMessageCatalogWithDefault("SAMPLE_LIMIT", MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS, "Limit {0}", new string[] { "" });

            // The column title is set only when both conditions hold; otherwise
            // TitleShipToLocation stays null and DisplayShipToLocation is false.
            field = _metadataProvider.GetFieldDefn("call2__v", "ship_to_location__v", true);
            if (field != null && CallReport.Samples_sbl)
            {
                TitleShipToLocation = field.Label;
                DisplayShipToLocation = true;
            }
            else
            {
                DisplayShipToLocation = false;
            }

            // Display names are resolved only when the report opens in table view, and only for
            // promotions, other samples and high-value promotions; samples, alternate samples and
            // BRC entries are left as they are.
            if(ShowTableView)
            {
                // Union compares with the default equality, so an entry present in more than one
                // of the three collections is visited once.
                foreach (var sample in callReport.CallPromotions.Union(callReport.CallOtherSamples).Union(callReport.CallHVPromotions))
                {
                    // When the account is the call's main entity, that entity's name is used;
                    // otherwise the attendees are searched. If no attendee matches,
                    // AccountDisplayName keeps its previous value.
                    if(sample.Sample.account__v == callReport.Entity.Entity.id)
                    {
                        sample.Sample.AccountDisplayName = callReport.Entity.DisplayName;
                    }
                    else
                    {
                        var entity = callReport.Attendees.FirstOrDefault(x => x.Entity.id == sample.Sample.account__v);
                        if (entity != null)
                        {
                            sample.Sample.AccountDisplayName = entity.DisplayName;
                        }
                    }
                }
            }

            // Handlers are attached only after the names above are set, so that pass raises no
            // collection events through this object.
            SetupCollectionsChanged();

            // Passes the report's current receiver; if it is null, a fresh status object is used
            // instead, provided consent is active.
            RefreshSampleOptInDisplay(CallReport.SampleReceiver);
        }

        /// <summary>
        /// When sample opt-in consent is inactive, the method returns with no change, so the status
        /// panel keeps its previous state (hidden by default).
        /// </summary>
        public void RefreshSampleOptInDisplay(VMCallEntity sampleReceiver = null)
        {
            if (!CallReport.IsSampleOptInConsentActive)
                return;

            // The receiver's own status object is reused only for a person account that belongs to
            // a call report. For a business account or a null receiver, a blank status is shown
            // instead.
            if (sampleReceiver != null && sampleReceiver.IsPersonAccount && sampleReceiver.CallReport != null)
            {
                // Shares the instance rather than copying it, so the flag set on the next line
                // also shows on the receiver's own status.
                SampleOptInStatusVM = sampleReceiver.SampleOptInStatusVM;
                SampleOptInStatusVM.ShowSampleOptInConsentStatus = true;
            }
            else
            {
                SampleOptInStatusVM = new VMSampleOptInStatus();
            }

            // Reached in both branches, so once consent is active the panel is always shown, even
            // for a blank status.
            ShowSampleOptInStatus = true;
        }

        /// <summary>
        /// Internal rather than private like its siblings, but it behaves the same way: it raises
        /// the category flag, then does the shared item hookup and limit recalculation.
        /// </summary>
        internal void CallOtherSamples_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("HasOther");
            RegisterMemberNotify(e);
        }

        private void CallPromotions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("HasPromo");
            RegisterMemberNotify(e);
        }

        /// <summary>
        /// When the last high-value promotion is removed, the stored recipient id is cleared so it
        /// cannot outlive the items it applied to.
        /// </summary>
        private void CallHVPromotions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CallReport.CallHVPromotions.Count == 0)
            {
                CallReport.HVPromoRecipientId = string.Empty;
            }

            RaisePropertyChanged("HasHVPromo");
            RegisterMemberNotify(e);
        }

        /// <summary>
        /// When the BRC list empties, the ship-to location and address are reset to the "none"
        /// values first. InitShipToAddresses then runs on every BRC change, so it always sees the
        /// reset values.
        /// </summary>
        private void CallBRCSamples_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CallReport.CallBRCSamples.Count == 0)
            {
                CallReport.ShipToLocation = MAccount.AccountNone;
                CallReport.ShipToAddress = MAddress.AddressNone;
            }

            CallReport.InitShipToAddresses();

            RaisePropertyChanged("HasBRC");
            RegisterMemberNotify(e);
        }

        private void CallSamples_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("HasSample");
            RegisterMemberNotify(e);
        }

        private void CallAltSamples_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("HasAltSample");
            RegisterMemberNotify(e);
        }

        /// <summary>
        /// Shared by all six collection handlers. Adds subscribe the item's PropertyChanged and
        /// removes unsubscribe it; other actions such as Move, Replace or Reset change no
        /// subscriptions. Only items that arrive through an Add event are hooked here, not items
        /// already present when the handlers were attached.
        /// </summary>
        private void RegisterMemberNotify(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // The foreach casts each item to INotifyPropertyChanged, so an item that does not
                // implement it throws InvalidCastException.
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    item.PropertyChanged -= EntityViewModelPropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += EntityViewModelPropertyChanged;
                }
            }

            // Runs for every action, including ones that change no subscriptions, so limits and
            // quantities are recomputed after any change to any of the six collections.
            VMCallUtils.UpdateSampleLimitsAndQuantities(CallReport);
        }

        /// <summary>
        /// Only SelectedQty or Sample changes trigger a recompute; every other property change on
        /// an item is ignored.
        /// </summary>
        private void EntityViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedQty" || e.PropertyName == "Sample")
            {
                VMCallUtils.UpdateSampleLimitsAndQuantities(CallReport);
            }
        }

        /// <summary>
        /// Detaches only the six collection handlers; PropertyChanged handlers on individual items
        /// stay attached.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            if (CallReport != null)
            {
                CallReport.CallSamples.CollectionChanged -= CallSamples_CollectionChanged;
                CallReport.CallPromotions.CollectionChanged -= CallPromotions_CollectionChanged;
                CallReport.CallOtherSamples.CollectionChanged -= CallOtherSamples_CollectionChanged;
                CallReport.CallBRCSamples.CollectionChanged -= CallBRCSamples_CollectionChanged;
                CallReport.CallHVPromotions.CollectionChanged -= CallHVPromotions_CollectionChanged;
                CallReport.CallAltSamples.CollectionChanged -= CallAltSamples_CollectionChanged;
            }
        }

        /// <summary>
        /// Each -= before += keeps exactly one subscription per collection, even if this is called
        /// more than once, because removing a handler that is not attached does nothing. A null
        /// CallReport is skipped with no error.
        /// </summary>
        public void SetupCollectionsChanged()
        {
            if(CallReport == null)
            {
                return;
            }

            CallReport.CallSamples.CollectionChanged -= CallSamples_CollectionChanged;
            CallReport.CallSamples.CollectionChanged += CallSamples_CollectionChanged;

            CallReport.CallPromotions.CollectionChanged -= CallPromotions_CollectionChanged;
            CallReport.CallPromotions.CollectionChanged += CallPromotions_CollectionChanged;

            CallReport.CallOtherSamples.CollectionChanged -= CallOtherSamples_CollectionChanged;
            CallReport.CallOtherSamples.CollectionChanged += CallOtherSamples_CollectionChanged;

            CallReport.CallBRCSamples.CollectionChanged -= CallBRCSamples_CollectionChanged;
            CallReport.CallBRCSamples.CollectionChanged += CallBRCSamples_CollectionChanged;

            CallReport.CallHVPromotions.CollectionChanged -= CallHVPromotions_CollectionChanged;
            CallReport.CallHVPromotions.CollectionChanged += CallHVPromotions_CollectionChanged;

            CallReport.CallAltSamples.CollectionChanged -= CallAltSamples_CollectionChanged;
            CallReport.CallAltSamples.CollectionChanged += CallAltSamples_CollectionChanged;
        }

        public string TitleQuantity
        {
            get
            {
                // Read from the message catalog on every access, with "Quantity" as the fallback
                // text.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_SAMPLES_QUANTITY, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Quantity");
            }
        }

        /// <summary>
        /// Looked up on every read; when lot__v is undefined on call2_sample__v, it returns the
        /// fixed "Lot".
        /// </summary>
        public string TitleLot
        {
            get
            {
                Field @field = _metadataProvider.GetFieldDefn("call2_sample__v", "lot__v", true);
                if (@field != null)
                {
                    return @field.Label;
                }

                return "Lot";
            }
        }

        public string TitleProduct
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ITEM, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Item");
            }
        }

        public string TitleRecipient
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_RECIPIENT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Recipient");
            }
        }

        private string _borderTitleSample = string.Empty;
        /// <summary>
        /// Lazily cached, but a null or empty label is not treated as a cached result, so the
        /// lookup is retried on each read until it returns text.
        /// </summary>
        public string BorderTitleSample
        {
            get
            {
                if (string.IsNullOrEmpty(_borderTitleSample))
                {
                    _borderTitleSample = _metadataProvider.GetPicklistLabel("sample__v", "product__v", "product_type__v");
                }

                return _borderTitleSample;
            }
        }

        private string _borderTitleBRC = string.Empty;
        public string BorderTitleBRC
        {
            get
            {
                if (string.IsNullOrEmpty(_borderTitleBRC))
                {
                    _borderTitleBRC = _metadataProvider.GetPicklistLabel("brc__v", "product__v", "product_type__v");
                }

                return _borderTitleBRC;
            }
        }

        private string _borderTitlePromotionalItems = string.Empty;
        public string BorderTitlePromotionalItems
        {
            get
            {
                if (string.IsNullOrEmpty(_borderTitlePromotionalItems))
                {
                    _borderTitlePromotionalItems = _metadataProvider.GetPicklistLabel("promotional__v", "product__v", "product_type__v");
                }

                return _borderTitlePromotionalItems;
            }
        }

        private string _borderTitleAltSample = string.Empty;
        public string BorderTitleAltSample
        {
            get
            {
                if (string.IsNullOrEmpty(_borderTitleAltSample))
                {
                    _borderTitleAltSample = _metadataProvider.GetPicklistLabel("alternative_sample__v", "product__v", "product_type__v");
                }

                return _borderTitleAltSample;
            }
        }

        private string _borderTitleHVPromotional = string.Empty;
        public string BorderTitleHVPromotional
        {
            get
            {
                if (string.IsNullOrEmpty(_borderTitleHVPromotional))
                {
                    _borderTitleHVPromotional = _metadataProvider.GetPicklistLabel("high_value_promotional__v", "product__v", "product_type__v");
                }

                return _borderTitleHVPromotional;
            }
        }

        private string _borderTitleOtherProducts = string.Empty;
        /// <summary>
        /// Uses the picklist value "Other" as its key. This is the only border title that turns a
        /// null label into an empty string before returning it.
        /// </summary>
        public string BorderTitleOtherProducts
        {
            get
            {
                if(string.IsNullOrEmpty(_borderTitleOtherProducts))
                {
                    _borderTitleOtherProducts = _metadataProvider.GetPicklistLabel("Other", "product__v", "product_type__v");
                }

                return _borderTitleOtherProducts ?? String.Empty;
            }
        }

        /// <summary>
        /// HasHVPromo requires CallHVPromotions to be non-empty, so index 0 exists here. With two
        /// high-value promotions, only the first entry's display name is shown.
        /// </summary>
        public string HVPromoRecipient
        {
            get
            {
                if (HasHVPromo)
                {
                    return CallReport.CallHVPromotions[0].Sample.AccountDisplayName;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// The catalog text carries one {0} placeholder, which the Add*ButtonText properties fill
        /// with a border title.
        /// </summary>
        public string AddSamplePromoItemText
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADD_SAMPLE_PROMO_ITEM, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add {0}"); }
        }

        /// <summary>
        /// For example, with the default "Add {0}" and a BorderTitleSample of "Sample", this yields
        /// "Add Sample".
        /// </summary>
        public string AddSampleButtonText
        {
            get { return string.Format(AddSamplePromoItemText, BorderTitleSample); }
        }

        public string AddBRCButtonText
        {
            get { return string.Format(AddSamplePromoItemText, BorderTitleBRC); }
        }

        public string AddAltSampleButtonText
        {
            get { return string.Format(AddSamplePromoItemText, BorderTitleAltSample); }
        }

        public string AddPromoButtonText
        {
            get { return string.Format(AddSamplePromoItemText, BorderTitlePromotionalItems); }
        }

        /// <summary>
        /// A missing describe result counts as no permission, so it returns false rather than
        /// throwing.
        /// </summary>
        public bool HasSampleCreatePermission
        {
            get
            {
                var describeObjectResult = _metadataProvider.GetDescribeObjectResult("call2_sample__v", null);

                return describeObjectResult?.Creatable ?? false;
            }
        }

        public string AddHVPromoButtonText
        {
            get { return string.Format(AddSamplePromoItemText, BorderTitleHVPromotional); }
        }

        /// <summary>
        /// A new list of new group objects is built on every read, so bindings must not rely on
        /// reference identity between reads.
        /// </summary>
        public List<VMCallOtherSampleGroup> OthersGroups
        {
            get
            {
                // Other products are grouped by product type, and each group is labelled from the
                // picklist. Groups are then ordered with reprint__v first (key 0, all others 1)
                // and ties broken by label. For example, types reprint__v "Zeta", x "Beta" and y
                // "Alpha" come out Zeta, Alpha, Beta.
                return
                    CallReport.OtherProducts
                        .GroupBy(x => x.Product.product_type__v)
                        .Select(
                            group =>
                                new VMCallOtherSampleGroup(this, group.Key,
                                    _metadataProvider.GetPicklistLabel(group.Key, "product__v", "product_type__v")))
                        .OrderBy(sampleGroup => "reprint__v".IsSameAs(sampleGroup.ProductType) ? 0 : 1)
                        .ThenBy(sampleGroup => sampleGroup.BorderTitleOtherProducts)
                        .ToList();
            }
        }
        /// <summary>
        /// An unsigned call in edit mode with no pending async signature request always shows the
        /// border, so items can be added even while empty. Otherwise it follows HasSample.
        /// </summary>
        public bool ShowSampleBorder
        {
            get
            {
                if (CallReport.IsEditMode() && string.IsNullOrEmpty(CallReport.Call.signature__v) && !CallReport.HasPendingAsyncSignatureRequest)
                {
                    return true;
                }

                return HasSample;
            }
        }

        /// <summary>
        /// Same rule as ShowSampleBorder, except that a pending async signature request does not
        /// hide the empty BRC border.
        /// </summary>
        public bool ShowBRCBorder
        {
            get
            {
                if (CallReport.IsEditMode() && string.IsNullOrEmpty(CallReport.Call.signature__v))
                {
                    return true;
                }

                return HasBRC;
            }
        }

        public bool ShowAltSampleBorder
        {
            get
            {
                if (CallReport.IsEditMode() && string.IsNullOrEmpty(CallReport.Call.signature__v) && !CallReport.HasPendingAsyncSignatureRequest)
                {
                    return true;
                }

                return HasAltSample;
            }
        }

        public bool ShowHVPromoBorder
        {
            get
            {
                if (CallReport.IsEditMode() && string.IsNullOrEmpty(CallReport.Call.signature__v) && !CallReport.HasPendingAsyncSignatureRequest)
                {
                    return true;
                }

                return HasHVPromo;
            }
        }

        /// <summary>
        /// For promotions, edit mode alone is enough to show the border, whether or not the call is
        /// signed.
        /// </summary>
        public bool ShowPromoBorder
        {
            get
            {
                if (CallReport.IsEditMode())
                {
                    return true;
                }

                return HasPromo;
            }
        }

        /// <summary>
        /// Table view applies when any one of these holds: view mode, a signature is present,
        /// sample selection is disabled, or an async signature request is pending.
        /// </summary>
        public bool ShowTableView
        {
            get { return CallReport.IsViewMode() || !string.IsNullOrEmpty(CallReport.Call.signature__v) || !CallReport.EnableSampleSelect || CallReport.HasPendingAsyncSignatureRequest; }
        }

        public bool ShowTableViewInViewMode
        {
            get { return CallReport.IsViewMode(); }
        }

        private RelayCommand<Button> _addSampleWizardCommand;
        /// <summary>
        /// The command is created on first read and reused afterwards; it passes the clicked Button
        /// through to the wizard.
        /// </summary>
        public RelayCommand<Button> AddSampleWizardCommand
        {
            get
            {
                if (_addSampleWizardCommand == null)
                {
                    _addSampleWizardCommand = new RelayCommand<Button>(OnAddSampleWizard);
                }
                return _addSampleWizardCommand;
            }
        }

        /// <summary>
        /// Hands the clicked button and this report to VMCallUtils, which opens the add-sample
        /// wizard.
        /// </summary>
        private void OnAddSampleWizard(Button sender)
        {
            VMCallUtils.ShowAddSampleWizard(sender, CallReport);
        }

        // --- Sample Table Sorting ---

        private bool _isSortDescendingProduct = false;
        /// <summary>
        /// Each sort-arrow setter raises a notification on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsSortDescendingProduct
        {
            get => _isSortDescendingProduct;
            set
            {
                _isSortDescendingProduct = value;
                RaisePropertyChanged(nameof(IsSortDescendingProduct));
            }
        }

        private bool _isSortAscendingProduct = false;
        public bool IsSortAscendingProduct
        {
            get => _isSortAscendingProduct;
            set
            {
                _isSortAscendingProduct = value;
                RaisePropertyChanged(nameof(IsSortAscendingProduct));
            }
        }

        private bool _isSortDescendingLot = false;
        public bool IsSortDescendingLot
        {
            get => _isSortDescendingLot;
            set
            {
                _isSortDescendingLot = value;
                RaisePropertyChanged(nameof(IsSortDescendingLot));
            }
        }

        private bool _isSortAscendingLot = false;
        public bool IsSortAscendingLot
        {
            get => _isSortAscendingLot;
            set
            {
                _isSortAscendingLot = value;
                RaisePropertyChanged(nameof(IsSortAscendingLot));
            }
        }

        private bool _isSortDescendingQuantity = false;
        public bool IsSortDescendingQuantity
        {
            get => _isSortDescendingQuantity;
            set
            {
                _isSortDescendingQuantity = value;
                RaisePropertyChanged(nameof(IsSortDescendingQuantity));
            }
        }

        private bool _isSortAscendingQuantity = false;
        public bool IsSortAscendingQuantity
        {
            get => _isSortAscendingQuantity;
            set
            {
                _isSortAscendingQuantity = value;
                RaisePropertyChanged(nameof(IsSortAscendingQuantity));
            }
        }

        /// <summary>
        /// The CollectionChanged handler is detached during the reorder so the events it raises do
        /// not run HasSample notification, item hookup or limit recalculation. It is attached again
        /// afterwards, so the order of these three steps matters.
        /// </summary>
        public void SortSample(string sortingcolumnTag, bool isAscend)
        {
            CallReport.CallSamples.CollectionChanged -= CallSamples_CollectionChanged;

            SetSampleSortIndicatorText(sortingcolumnTag, isAscend);
            VMCallUtils.SortSample(sortingcolumnTag, isAscend, CallReport.CallSamples);

            CallReport.CallSamples.CollectionChanged += CallSamples_CollectionChanged;
        }

        /// <summary>
        /// All six sample indicators are set to false, and each setter raises its own notification.
        /// </summary>
        private void ClearSampleIndicator()
        {
            IsSortDescendingProduct = IsSortAscendingProduct = IsSortDescendingLot = IsSortAscendingLot = IsSortAscendingQuantity = IsSortDescendingQuantity = false;
        }

        /// <summary>
        /// All indicators are cleared first, so at most one column shows an arrow, and within it
        /// exactly one of ascending or descending is true. A tag outside Product, Lot and Quantity
        /// leaves every arrow off, though the sort itself still runs.
        /// </summary>
        private void SetSampleSortIndicatorText(string tag, bool isAscending)
        {
            ClearSampleIndicator();

            switch (tag)
            {
                case "Product":
                    IsSortDescendingProduct = !isAscending;
                    IsSortAscendingProduct = isAscending;
                    break;
                case "Lot":
                    IsSortDescendingLot = !isAscending;
                    IsSortAscendingLot = isAscending;
                    break;
                case "Quantity":
                    IsSortDescendingQuantity = !isAscending;
                    IsSortAscendingQuantity = isAscending;
                    break;
            }
        }

        // --- BRC Table Sorting ---

        private bool _isSortDescendingBRCProduct = false;
        public bool IsSortDescendingBRCProduct
        {
            get => _isSortDescendingBRCProduct;
            set
            {
                _isSortDescendingBRCProduct = value;
                RaisePropertyChanged(nameof(IsSortDescendingBRCProduct));
            }
        }

        private bool _isSortAscendingBRCProduct = false;
        public bool IsSortAscendingBRCProduct
        {
            get => _isSortAscendingBRCProduct;
            set
            {
                _isSortAscendingBRCProduct = value;
                RaisePropertyChanged(nameof(IsSortAscendingBRCProduct));
            }
        }

        private bool _isSortDescendingBRCQuantity = false;
        public bool IsSortDescendingBRCQuantity
        {
            get => _isSortDescendingBRCQuantity;
            set
            {
                _isSortDescendingBRCQuantity = value;
                RaisePropertyChanged(nameof(IsSortDescendingBRCQuantity));
            }
        }

        private bool _isSortAscendingBRCQuantity = false;
        public bool IsSortAscendingBRCQuantity
        {
            get => _isSortAscendingBRCQuantity;
            set
            {
                _isSortAscendingBRCQuantity = value;
                RaisePropertyChanged(nameof(IsSortAscendingBRCQuantity));
            }
        }

        /// <summary>
        /// Same detach, sort, reattach order as SortSample. It also keeps the reorder from running
        /// InitShipToAddresses through the BRC handler.
        /// </summary>
        public void SortBRC(string sortingcolumnTag, bool isAscend)
        {
            CallReport.CallBRCSamples.CollectionChanged -= CallBRCSamples_CollectionChanged;

            SetBRCSortIndicatorText(sortingcolumnTag, isAscend);
            VMCallUtils.SortSample(sortingcolumnTag, isAscend, CallReport.CallBRCSamples);

            CallReport.CallBRCSamples.CollectionChanged += CallBRCSamples_CollectionChanged;
        }

        /// <summary>
        /// Clears all four BRC indicators; BRC sorting has no Lot column.
        /// </summary>
        private void ClearBRCIndicator()
        {
            IsSortDescendingBRCProduct = false;
            IsSortAscendingBRCProduct = false;
            IsSortDescendingBRCQuantity = false;
            IsSortAscendingBRCQuantity = false;
        }

        /// <summary>
        /// Only Product and Quantity have indicators here; any other tag leaves all four cleared.
        /// </summary>
        private void SetBRCSortIndicatorText(string tag, bool isAscending)
        {
            this.ClearBRCIndicator();

            switch (tag)
            {
                case "Product":
                    IsSortDescendingBRCProduct = !isAscending;
                    IsSortAscendingBRCProduct = isAscending;
                    break;
                case "Quantity":
                    IsSortDescendingBRCQuantity = !isAscending;
                    IsSortAscendingBRCQuantity = isAscending;
                    break;
            }
        }

        // --- Alt Sample Table Sorting ---

        private bool _isSortDescendingAltSampleProduct = false;
        public bool IsSortDescendingAltSampleProduct
        {
            get => _isSortDescendingAltSampleProduct;
            set
            {
                _isSortDescendingAltSampleProduct = value;
                RaisePropertyChanged(nameof(IsSortDescendingAltSampleProduct));
            }
        }

        private bool _isSortAscendingAltSampleProduct = false;
        public bool IsSortAscendingAltSampleProduct
        {
            get => _isSortAscendingAltSampleProduct;
            set
            {
                _isSortAscendingAltSampleProduct = value;
                RaisePropertyChanged(nameof(IsSortAscendingAltSampleProduct));
            }
        }

        private bool _isSortDescendingAltSampleQuantity = false;
        public bool IsSortDescendingAltSampleQuantity
        {
            get => _isSortDescendingAltSampleQuantity;
            set
            {
                _isSortDescendingAltSampleQuantity = value;
                RaisePropertyChanged(nameof(IsSortDescendingAltSampleQuantity));
            }
        }

        private bool _isSortAscendingAltSampleQuantity = false;
        public bool IsSortAscendingAltSampleQuantity
        {
            get => _isSortAscendingAltSampleQuantity;
            set
            {
                _isSortAscendingAltSampleQuantity = value;
                RaisePropertyChanged(nameof(IsSortAscendingAltSampleQuantity));
            }
        }

        /// <summary>
        /// Same detach, sort, reattach order as SortSample, applied to the alternate-sample
        /// collection.
        /// </summary>
        public void SortAltSample(string sortingcolumnTag, bool isAscend)
        {
            CallReport.CallAltSamples.CollectionChanged -= CallAltSamples_CollectionChanged;

            SetAltSampleSortIndicatorText(sortingcolumnTag, isAscend);
            VMCallUtils.SortSample(sortingcolumnTag, isAscend, CallReport.CallAltSamples);

            CallReport.CallAltSamples.CollectionChanged += CallAltSamples_CollectionChanged;
        }

        private void ClearAltSampleIndicator()
        {
            IsSortDescendingAltSampleProduct = IsSortAscendingAltSampleProduct = IsSortDescendingAltSampleQuantity = IsSortAscendingAltSampleQuantity = false;
        }

        /// <summary>
        /// After clearing, Product or Quantity sets one arrow pair; an unknown tag leaves every
        /// arrow off.
        /// </summary>
        private void SetAltSampleSortIndicatorText(string tag, bool isAscending)
        {
            ClearAltSampleIndicator();

            switch (tag)
            {
                case "Product":
                    IsSortDescendingAltSampleProduct = !isAscending;
                    IsSortAscendingAltSampleProduct = isAscending;
                    break;
                case "Quantity":
                    IsSortDescendingAltSampleQuantity = !isAscending;
                    IsSortAscendingAltSampleQuantity = isAscending;
                    break;
            }
        }

        // --- HVP Table Sorting ---

        private bool _isSortDescendingHVPProduct = false;
        public bool IsSortDescendingHVPProduct
        {
            get => _isSortDescendingHVPProduct;
            set
            {
                _isSortDescendingHVPProduct = value;
                RaisePropertyChanged(nameof(IsSortDescendingHVPProduct));
            }
        }

        private bool _isSortAscendingHVPProduct = false;
        public bool IsSortAscendingHVPProduct
        {
            get => _isSortAscendingHVPProduct;
            set
            {
                _isSortAscendingHVPProduct = value;
                RaisePropertyChanged(nameof(IsSortAscendingHVPProduct));
            }
        }

        private bool _isSortDescendingHVPQuantity = false;
        public bool IsSortDescendingHVPQuantity
        {
            get => _isSortDescendingHVPQuantity;
            set
            {
                _isSortDescendingHVPQuantity = value;
                RaisePropertyChanged(nameof(IsSortDescendingHVPQuantity));
            }
        }

        private bool _isSortAscendingHVPQuantity = false;
        public bool IsSortAscendingHVPQuantity
        {
            get => _isSortAscendingHVPQuantity;
            set
            {
                _isSortAscendingHVPQuantity = value;
                RaisePropertyChanged(nameof(IsSortAscendingHVPQuantity));
            }
        }

        /// <summary>
        /// Detaching the handler also keeps the reorder from clearing HVPromoRecipientId, even
        /// though the handler checks for an empty collection.
        /// </summary>
        public void SortHVP(string sortingcolumnTag, bool isAscend)
        {
            CallReport.CallHVPromotions.CollectionChanged -= CallHVPromotions_CollectionChanged;
            SetHVPSortIndicatorText(sortingcolumnTag, isAscend);
            VMCallUtils.SortSample(sortingcolumnTag, isAscend, CallReport.CallHVPromotions);
            CallReport.CallHVPromotions.CollectionChanged += CallHVPromotions_CollectionChanged;
        }

        private void ClearHVPIndicator()
        {
            IsSortDescendingHVPProduct = IsSortAscendingHVPProduct = IsSortDescendingHVPQuantity = IsSortAscendingHVPQuantity = false;
        }

        /// <summary>
        /// Same rule as the other tables: at most one column, and one direction in it, is marked.
        /// </summary>
        private void SetHVPSortIndicatorText(string tag, bool isAscending)
        {
            ClearHVPIndicator();

            switch (tag)
            {
                case "Product":
                    IsSortDescendingHVPProduct = !isAscending;
                    IsSortAscendingHVPProduct = isAscending;
                    break;
                case "Quantity":
                    IsSortDescendingHVPQuantity = !isAscending;
                    IsSortAscendingHVPQuantity = isAscending;
                    break;
            }
        }

        // --- Promo Table Sorting ---

        private bool _isSortDescendingPromoRecipient = false;
        /// <summary>
        /// The promotion table is the only one with a Recipient column and its own pair of
        /// indicators for it.
        /// </summary>
        public bool IsSortDescendingPromoRecipient
        {
            get => _isSortDescendingPromoRecipient;
            set
            {
                _isSortDescendingPromoRecipient = value;
                RaisePropertyChanged(nameof(IsSortDescendingPromoRecipient));
            }
        }

        private bool _isSortAscendingPromoRecipient = false;
        public bool IsSortAscendingPromoRecipient
        {
            get => _isSortAscendingPromoRecipient;
            set
            {
                _isSortAscendingPromoRecipient = value;
                RaisePropertyChanged(nameof(IsSortAscendingPromoRecipient));
            }
        }

        private bool _isSortDescendingPromoProduct = false;
        public bool IsSortDescendingPromoProduct
        {
            get => _isSortDescendingPromoProduct;
            set
            {
                _isSortDescendingPromoProduct = value;
                RaisePropertyChanged(nameof(IsSortDescendingPromoProduct));
            }
        }

        private bool _isSortAscendingPromoProduct = false;
        public bool IsSortAscendingPromoProduct
        {
            get => _isSortAscendingPromoProduct;
            set
            {
                _isSortAscendingPromoProduct = value;
                RaisePropertyChanged(nameof(IsSortAscendingPromoProduct));
            }
        }

        private bool _isSortDescendingPromoQuantity = false;
        public bool IsSortDescendingPromoQuantity
        {
            get => _isSortDescendingPromoQuantity;
            set
            {
                _isSortDescendingPromoQuantity = value;
                RaisePropertyChanged(nameof(IsSortDescendingPromoQuantity));
            }
        }

        private bool _isSortAscendingPromoQuantity = false;
        public bool IsSortAscendingPromoQuantity
        {
            get => _isSortAscendingPromoQuantity;
            set
            {
                _isSortAscendingPromoQuantity = value;
                RaisePropertyChanged(nameof(IsSortAscendingPromoQuantity));
            }
        }

        /// <summary>
        /// Same detach, sort, reattach order as the other tables, applied to CallPromotions.
        /// </summary>
        public void SortPromo(string sortingcolumnTag, bool isAscend)
        {
            CallReport.CallPromotions.CollectionChanged -= CallPromotions_CollectionChanged;
            SetPromoSortIndicatorText(sortingcolumnTag, isAscend);
            VMCallUtils.SortSample(sortingcolumnTag, isAscend, CallReport.CallPromotions);
            CallReport.CallPromotions.CollectionChanged += CallPromotions_CollectionChanged;
        }

        private void ClearPromoIndicator()
        {
            IsSortDescendingPromoRecipient = IsSortAscendingPromoRecipient = IsSortDescendingPromoProduct = IsSortAscendingPromoProduct = IsSortDescendingPromoQuantity = IsSortAscendingPromoQuantity = false;
        }

        /// <summary>
        /// Handles Recipient, Product and Quantity. Any other tag clears all six promotion
        /// indicators and sets none.
        /// </summary>
        private void SetPromoSortIndicatorText(string tag, bool isAscending)
        {
            ClearPromoIndicator();

            switch (tag)
            {
                case "Recipient":
                    IsSortDescendingPromoRecipient = !isAscending;
                    IsSortAscendingPromoRecipient = isAscending;
                    break;
                case "Product":
                    IsSortDescendingPromoProduct = !isAscending;
                    IsSortAscendingPromoProduct = isAscending;
                    break;
                case "Quantity":
                    IsSortDescendingPromoQuantity = !isAscending;
                    IsSortAscendingPromoQuantity = isAscending;
                    break;
            }
        }
    }
}
