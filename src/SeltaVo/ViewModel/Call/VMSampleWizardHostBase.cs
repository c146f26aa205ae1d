/*
 * Runs a multi-step wizard that adds a sample, BRC or promotional item to a call report.
 * CreateInstance picks a subclass by the button's tag, and InitializeWizardStep builds the view
 * model for the current step from the call report and pushes that step onto a history stack.
 * GoNext lets the subclass choose the next step through GoToNextWizardStep, then initializes it.
 * GoBack pops the stack and shows the previous step's view model again without rebuilding it.
 * WizardDone copies the chosen quantity and recipient onto the selected item, then hands off to
 * DoneInsertCallSample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using SeltaVo.Settings;
using SeltaVo.Model;
using CommonServiceLocator;
using SeltaVo.Repository;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Base host for the sample wizard. Subclasses supply the product and lot lists and the two
    /// hooks that advance the wizard and save the result.
    /// </summary>
    public class VMSampleWizardHostBase : TortenexObservableObject
    {
        public string ProductType { get; set; }

        public Microsoft.UI.Xaml.Controls.Button SampleButton { get; set; }
        private SampleWizardStep _currentSampleWizardStep;
        /// <summary>
        /// Setting the step only raises change notifications, including those for the derived
        /// button flags. It does not build the step's view model; InitializeWizardStep reads this
        /// value and does that.
        /// </summary>
        public SampleWizardStep CurrentSampleWizardStep
        {
            get { return _currentSampleWizardStep; }
            set
            {
                _currentSampleWizardStep = value;
                RaisePropertyChanged(nameof(CurrentSampleWizardStep));
                RaisePropertyChanged(nameof(ShowBackButton));
                RaisePropertyChanged(nameof(ShowDoneButton));
                RaisePropertyChanged("BackButtonLength");
                RaisePropertyChanged("DoneButtonLength");
            }
        }
        /// <summary>
        /// History of visited steps. After InitializeWizardStep the top entry is the step on
        /// screen, and GoBack uses the entry below it.
        /// </summary>
        private Stack<SampleWizardStep> _wizardSteps = new Stack<SampleWizardStep>();
        public  VMCallReport CallReport;
        /// <summary>
        /// The back button is hidden only on the product step.
        /// </summary>
        public bool ShowBackButton
        {
            get
            {
                return CurrentSampleWizardStep != SampleWizardStep.ProductStep;
            }
        }
        public bool ShowDoneButton
        {
            get
            {
                return CurrentSampleWizardStep == SampleWizardStep.QuantityStep;
            }
        }
        /// <summary>
        /// The title is hidden only when the Done button shows and its localized text is long. For
        /// example, "Done" (4 characters) keeps the title, but a 12-character translation hides it
        /// to leave room.
        /// </summary>
        public bool ShowStepTitle
        {
            get
            {
                if (!ShowDoneButton)
                {
                    return true;
                }
                if (DoneButtonText.Length > 10)
                {
                    return false;
                }
                return true;
            }
        }
        public string CurrentStepTitle
        {
            get { return _currentStepTitle; }
            set
            {
                _currentStepTitle = value;
                RaisePropertyChanged(nameof(CurrentStepTitle));
            }
        }
        private string _currentStepTitle;
        public string BackButtonText
        {
            get
            {
                // Reads the localized text from the message catalog, falling back to the given
                // English text when no entry is found.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BACK,       MessageCatalogConstants.MSG_CAT_COMMON, "Back");
            }
        }

        public string DoneButtonText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DONE,       MessageCatalogConstants.MSG_CAT_COMMON, "Done");
            }
        }

        public string DoneAndNewButtonText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_DONE_AND_NEW, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Done and New");
            }
        }


        /// <summary>
        /// Selections made by the step view models. InitializeWizardStep resets only the selection
        /// belonging to the step it is building, so earlier choices survive moving forward and
        /// back.
        /// </summary>
        public MProduct SelectedProduct { get; set; }
        public CallSample SelectedSampleItem { get; set; }
        public MAccount SelectedShipToLocation { get; set; }
        public MAddress SelectedShipToAddress { get; set; }
        public ObservableCollection<VMCallEntity> DisplayRecipients { get { return _displayRecipients; } }
        private ObservableCollection<VMCallEntity> _displayRecipients = new ObservableCollection<VMCallEntity>();
        public VMCallEntity SelectedRecipient { get; set; }

        private VMWizardStepSampleProduct _vmStepSampleProduct;
        public VMWizardStepSampleProduct VMStepSampleProduct
        {
            get { return _vmStepSampleProduct; }
            set
            {
                _vmStepSampleProduct = value;
                RaisePropertyChanged(nameof(VMStepSampleProduct));
            }
        }

        private VMWizardStepSampleItem _vmStepSampleItem;
        public VMWizardStepSampleItem VMStepSampleItem
        {
            get { return _vmStepSampleItem; }
            set
            {
                _vmStepSampleItem = value;
                RaisePropertyChanged(nameof(VMStepSampleItem));
            }
        }

        private VMWizardStepSampleLot _vmStepSampleLot;
        public VMWizardStepSampleLot VMStepSampleLot
        {
            get { return _vmStepSampleLot; }
            set
            {
                _vmStepSampleLot = value;
                RaisePropertyChanged(nameof(VMStepSampleLot));
            }
        }

        private VMWizardStepShipToLocation _vmStepShipToLocation;
        public VMWizardStepShipToLocation VMStepShipToLocation
        {
            get { return _vmStepShipToLocation; }
            set
            {
                _vmStepShipToLocation = value;
                RaisePropertyChanged(nameof(VMStepShipToLocation));
            }
        }

        private VMWizardStepShipToAddress _vmStepShipToAddress;
        public VMWizardStepShipToAddress VMStepShipToAddress
        {
            get { return _vmStepShipToAddress; }
            set
            {
                _vmStepShipToAddress = value;
                RaisePropertyChanged(nameof(VMStepShipToAddress));
            }
        }

        private VMWizardStepRecipient _vmStepSampleRecipient = null;

        public VMWizardStepRecipient VMStepSampleRecipient
        {
            get { return _vmStepSampleRecipient; }
            set
            {
                _vmStepSampleRecipient = value;
                RaisePropertyChanged(nameof(VMStepSampleRecipient));
            }
        }

        private VMWizardStepQuantity _vmStepSampleQuantity;
        public VMWizardStepQuantity VMStepSampleQuantity
        {
            get { return _vmStepSampleQuantity; }
            set
            {
                _vmStepSampleQuantity = value;
                RaisePropertyChanged(nameof(VMStepSampleQuantity));
            }
        }

        /// <summary>
        /// Subclasses supply these sources. The product and item steps iterate
        /// SampleProductsToDisplay, and the lot step iterates SampleLotsToDisplay.
        /// </summary>
        protected virtual IList<CallProduct> SampleProductsToDisplay { get; }
        protected virtual List<MSampleLot> SampleLotsToDisplay { get; }
        RelayCommand _wizardStepBackCommand = null;
        public RelayCommand WizardStepBackCommand
        {
            // Created on first access; later reads return the same command instance.
            get { return _wizardStepBackCommand ?? (_wizardStepBackCommand = new RelayCommand(OnWizardStepBackCommand)); }
        }

        private void OnWizardStepBackCommand()
        {
            GoBack();
        }

        /// <summary>
        /// Maps the button's Tag to a subclass. Any other tag, including a Tag that is not a string
        /// (which gives null through "as"), gets VMCallOtherSampleWizardHost.
        /// </summary>
        public static VMSampleWizardHostBase CreateInstance(Microsoft.UI.Xaml.Controls.Button sender, VMCallReport callReport)
        {
            string sampleBriefcase = sender.Tag as string;

            VMSampleWizardHostBase vmSampleWizardHost = null;
            switch (sampleBriefcase)
            {
                case "sample__v":
                    vmSampleWizardHost = new VMCallSampleWizardHost();
                    break;
                case "brc__v":
                    vmSampleWizardHost = new VMCallBRCWizardHost();
                    break;
                case "alternative_sample__v":
                    vmSampleWizardHost = new VMCallAltSampleWizardHost();
                    break;
                case "promotional__v":
                    vmSampleWizardHost = new VMCallPromoWizardHost();
                    break;
                case "high_value_promotional__v":
                    vmSampleWizardHost = new VMCallHVPromoWizardHost();
                    break;
                default:
                    vmSampleWizardHost = new VMCallOtherSampleWizardHost();
                    break;
            }

            // These must be set before InitializeWizardStep, because the first step reads
            // ProductType and CallReport. ProductType keeps the raw tag, so it can be null.
            vmSampleWizardHost.ProductType = sampleBriefcase;
            vmSampleWizardHost.CallReport = callReport;
            vmSampleWizardHost.SampleButton = sender;

            vmSampleWizardHost.InitializeWizardStep();
            return vmSampleWizardHost;
        }

        /// <summary>
        /// Builds a temporary CallSample around the product so that the call report can return the
        /// candidate addresses for it. Addresses from each ship-to location come first, then those
        /// of the parent (null location). The shared set spans both, so only the first address per
        /// state or country is kept overall.
        /// </summary>
        private List<MAddress> GetAllBRCAddresses(MProduct prod)
        {
            var allBRCAddresses = new List<SeltaVo.Model.MAddress>();
            var allBRCStates = new HashSet<string>();

            var callSample = new CallSample();
            callSample.Product = new CallProduct();
            callSample.Product.Product = prod;

            foreach (var loc in CallReport.ShipToLocations)
            {
                var locAddresses = CallReport.GetShipToAddressesForWizard(loc, callSample).ToList();
                allBRCAddresses.AddRange(GetBRCAddress(locAddresses, callSample, allBRCStates));
            }
            var parentAddresses = CallReport.GetShipToAddressesForWizard(null, callSample).ToList();
            allBRCAddresses.AddRange(GetBRCAddress(parentAddresses, callSample, allBRCStates));
            return allBRCAddresses;
        }

        /// <summary>
        /// Keeps the first address for each region key and records the key in savedAdds, which the
        /// caller shares across calls. The key is the state when one is present, otherwise the
        /// country. For example, two addresses in the same state yield one entry. The prefixes keep
        /// a state and a country with the same text from colliding.
        /// </summary>
        private List<MAddress> GetBRCAddress(List<MAddress> locAddresses, CallSample sample, HashSet<string> savedAdds)
        {
            var retList = new List<MAddress>();
            foreach (var add in locAddresses)
            {
                var key = string.Empty;
                if (!string.IsNullOrEmpty(add.state_province__v))
                {
                    key = "State_" + add.state_province__v;
                }
                else
                {
                    key = "Country_" + add.country__v;
                }
                if (!savedAdds.Contains(key))
                {
                    savedAdds.Add(key);
                    retList.Add(add);
                }
            }
            return retList;
        }

        /// <summary>
        /// For BRC, a product is disabled only when every deduplicated address fails the credential
        /// check. For example, with 3 addresses and 2 invalid pairs it stays enabled, but with 3
        /// invalid pairs it is disabled. With no addresses at all it is enabled.
        /// </summary>
        private bool isBRCCallSampleEnabled(MProduct prod, MAccount account)
        {
            var allAddresses = GetAllBRCAddresses(prod);
            if (allAddresses.Count == 0)
            {
                return true;
            }
            var credentials = account.credentials__v;
            // In a group call the check uses the attendee flagged as sample receiver. If none is
            // flagged, or the flagged attendee is not an MAccount, the product stays enabled.
            if (CallReport.IsGroupCall())
            {
                var sampleReceiver = CallReport.Attendees.FirstOrDefault(a => a.SampleReceiver)?.Entity as MAccount;
                if (sampleReceiver != null)
                {
                    credentials = sampleReceiver.credentials__v;
                }
                else
                {
                    return true;
                }
            }
            var invalidList = RepoSampleCredentialSettings.GetInvalidSampleAddressPairs(allAddresses, new List<string>() { prod.name__v }, credentials);
            if (invalidList.Count >= allAddresses.Count)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks a single address: any invalid product and address pair disables the product.
        /// Group calls substitute the sample receiver's account the same way the BRC check does.
        /// </summary>
        private bool isCallSampleEnabled(MProduct prod, MAccount account, MAddress address = null)
        {
            if (CallReport.IsGroupCall())
            {
                var sampleReceiver = CallReport.Attendees.FirstOrDefault(a => a.SampleReceiver);
                if (sampleReceiver != null && sampleReceiver.Entity is MAccount)
                {
                    account = sampleReceiver.Entity as MAccount;
                }
                else
                {
                    return true;
                }
            }
            // No address, or the "none" placeholder, falls back to the call's own address.
            if (address == null || address == MAddress.AddressNone)
            {
                address = CallReport.CallAddress;
            }

            var invalidList = RepoSampleCredentialSettings.GetInvalidSampleAddressPairs(new List<MAddress>() { address }, new List<string>() { prod.name__v }, account.credentials__v);

            if (invalidList.Count > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called by CreateInstance for the first step and by GoNext after the subclass has moved
        /// CurrentSampleWizardStep. Each call assigns a fresh view model for that step and pushes
        /// the step once.
        /// </summary>
        public void InitializeWizardStep()
        {
            switch (CurrentSampleWizardStep)
            {
                case SampleWizardStep.ProductStep:
                    SelectedProduct = null;
                    var vmStepSampleProduct = new VMWizardStepSampleProduct(this);
                    var displayProducts = new List<MProduct>();
                    // Shows parent products rather than the listed products. Entries without a
                    // product or without References are skipped, and each parent is added only
                    // once. Sample and alternative-sample parents are checked against the call
                    // address, BRC parents against all ship-to regions, and every other kind stays
                    // enabled.
                    foreach (var prodSample in SampleProductsToDisplay)
                    {
                        if (prodSample.Product != null && prodSample.Product.References != null)
                        {
                            var parentProd = prodSample.Product.GetParentProduct();
                            if (parentProd != null && !displayProducts.Contains(parentProd))
                            {
                                parentProd.IsEnabled = true;
                                if (ProductType == "sample__v" || ProductType == "alternative_sample__v")
                                {
                                    parentProd.IsEnabled = isCallSampleEnabled(parentProd, CallReport.Account);
                                }
                                else if (ProductType == "brc__v")
                                {
                                    parentProd.IsEnabled = isBRCCallSampleEnabled(parentProd, CallReport.Account);
                                }
                                displayProducts.Add(parentProd);
                            }
                        }
                    }
                    // Sorted with MProduct's default ordering before being copied into the step's
                    // list.
                    displayProducts.Sort();
                    if (displayProducts != null)
                    {
                        foreach (var p in displayProducts)
                        {
                            vmStepSampleProduct.DisplayProducts.Add(p);
                        }
                    }
                    VMStepSampleProduct = vmStepSampleProduct;
                    break;
                case SampleWizardStep.ItemStep:
                    SelectedSampleItem = null;
                    var vmStepSampleItem = new VMWizardStepSampleItem(this);
                    if (SelectedProduct != null)
                    {
                        foreach (var callItem in SampleProductsToDisplay)
                        {
                            // Items are the listed products whose parent_product__v matches the
                            // chosen parent's id.
                            if (callItem.Product != null && callItem.Product.parent_product__v == SelectedProduct.id)
                            {
                                var newMCallSample = new MCallSample { product__v = callItem.Product.id };
                                // For promotional, high-value promotional and "Other" items, the
                                // first available receiver is pre-assigned as the account. If
                                // there are no receivers, the account stays unset.
                                if (callItem.Product.product_type__v == "promotional__v" || callItem.Product.product_type__v == "high_value_promotional__v" || callItem.Product.product_type__v == "Other")
                                {
                                    if (CallReport.AvailableReceivers.Count > 0)
                                    {
                                        newMCallSample.account__v = CallReport.AvailableReceivers[0].Entity.id;
                                    }
                                }
                                vmStepSampleItem.DisplaySampleItems.Add(CallReport.CreateCallSample(newMCallSample, callItem));
                            }
                        }
                    }
                    // Limits and quantities are refreshed for the whole list before it is shown.
                    // This also runs when no product was selected and the list is empty.
                    VMCallUtils.UpdateSampleLimitsAndQuantities(CallReport, vmStepSampleItem.DisplaySampleItems);
                    VMStepSampleItem = vmStepSampleItem;
                    break;
                case SampleWizardStep.LotStep:
                    // Clears the lot on the item chosen in the item step, so SelectedSampleItem
                    // must already be set when this step runs.
                    SelectedSampleItem.SelectedLot = null;
                    var vmStepSampleLot = new VMWizardStepSampleLot(this);
                    foreach (var sampleLot in SampleLotsToDisplay)
                    {
                        // No lots is acceptable, for no lots we have empty sample lot. Do not check the Qty.
                        if (!string.IsNullOrEmpty(sampleLot.id))
                        {
                            vmStepSampleLot.DisplaySampleLots.Add(sampleLot);
                        }
                    }
                    VMStepSampleLot = vmStepSampleLot;
                    break;
                case SampleWizardStep.ShipToLocationStep:
                    SelectedShipToLocation = null;
                    var vmStepShipToLocation = new VMWizardStepShipToLocation(this);
                    foreach (var shipToLocation in CallReport.ShipToLocations)
                    {
                        vmStepShipToLocation.DisplayShipToLocations.Add(shipToLocation);
                    }
                    
                    VMStepShipToLocation = vmStepShipToLocation;
                    break;
                case SampleWizardStep.ShipToAddressStep:
                    SelectedShipToAddress = null;
                    var vmStepShipToAddress = new VMWizardStepShipToAddress(this);
                    // The candidate addresses depend on the location and the item chosen earlier.
                    // For BRC, each address is enabled only if the selected product passes the
                    // credential check for that specific address.
                    var addressesForWizardStep = CallReport.GetShipToAddressesForWizard(SelectedShipToLocation, SelectedSampleItem);
                    foreach (var shipToAddress in addressesForWizardStep)
                    {
                        shipToAddress.IsEnabled = true;
                        if (ProductType == "brc__v")
                        {
                            shipToAddress.IsEnabled = isCallSampleEnabled(SelectedProduct, CallReport.Account, shipToAddress);
                        }
                        vmStepShipToAddress.DisplayShipToAddresses.Add(shipToAddress);
                    }
                    VMStepShipToAddress = vmStepShipToAddress;
                    break;
                case SampleWizardStep.RecipientStep:
                    SelectedRecipient = null;
                    var vmStepSampleRecipient = new VMWizardStepRecipient(this);
                    foreach (var callEntity in CallReport.AvailableReceivers)
                    {
                        vmStepSampleRecipient.DisplayRecipients.Add(callEntity);
                    }
                    VMStepSampleRecipient = vmStepSampleRecipient;
                    break;
                case SampleWizardStep.QuantityStep:
                    // Recomputes limits for only the selected item before the quantity view is
                    // built.
                    VMCallUtils.UpdateSampleLimitsAndQuantities(CallReport, new ObservableCollection<CallSample>() { SelectedSampleItem });
                    VMStepSampleQuantity = new VMWizardStepQuantity(this);
                    break;
                default:
                    break;
            }
            // The title must be read after the step's view model has been assigned, because
            // GetCurrentStepTitle reads its StepTitle. The push comes last, so a step enters the
            // history only once it is built.
            CurrentStepTitle = GetCurrentStepTitle(CurrentSampleWizardStep);
            Push(CurrentSampleWizardStep);
        }

        /// <summary>
        /// When a quantity was entered, it is cast to int and stored on the selected item;
        /// otherwise the existing SelectedQty is kept. A chosen recipient overrides any account
        /// pre-assigned in the item step. The subclass hook runs last.
        /// </summary>
        public void WizardDone()
        {
            if (VMStepSampleQuantity != null)
            {
                if (VMStepSampleQuantity.SampleQuantity.HasValue)
                {
                    int? quantity = (int)VMStepSampleQuantity.SampleQuantity.Value;
                    SelectedSampleItem.SelectedQty = quantity;
                }
            }
            if (SelectedRecipient != null)
            {
                SelectedSampleItem.Sample.account__v = SelectedRecipient.Entity.id;
            }

            DoneInsertCallSample();
        }

        /// <summary>
        /// Removes the current step, then shows the one below it, reusing the view model built when
        /// it was first visited. If the current step was the only entry, the stack ends up empty
        /// and the current step and title do not change. An empty stack makes Pop throw.
        /// </summary>
        public void GoBack()
        {
            Pop();
            if (_wizardSteps != null && _wizardSteps.Count > 0)
            {
                CurrentSampleWizardStep = _wizardSteps.Peek();
                CurrentStepTitle = GetCurrentStepTitle(CurrentSampleWizardStep);
            }
        }

        /// <summary>
        /// Returns the StepTitle of the view model for the given step, or an empty string for an
        /// unlisted step.
        /// </summary>
        private string GetCurrentStepTitle(SampleWizardStep currentStep)
        {
            switch (currentStep)
            {
                case SampleWizardStep.ProductStep:
                    return VMStepSampleProduct.StepTitle;         
                case SampleWizardStep.ItemStep:
                    return VMStepSampleItem.StepTitle;          
                case SampleWizardStep.ShipToLocationStep:
                    return VMStepShipToLocation.StepTitle;
                case SampleWizardStep.ShipToAddressStep:
                    return VMStepShipToAddress.StepTitle;
                case SampleWizardStep.LotStep:
                    return VMStepSampleLot.StepTitle;       
                case SampleWizardStep.RecipientStep:
                    return VMStepSampleRecipient.StepTitle;      
                case SampleWizardStep.QuantityStep:
                   return VMStepSampleQuantity.StepTitle;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The order matters: the subclass sets the next step first, and then initialization builds
        /// and pushes that step.
        /// </summary>
        public void GoNext()
        {
            GoToNextWizardStep();
            InitializeWizardStep();
        }

        private void Push(SampleWizardStep currentStep)
        {
            _wizardSteps.Push(currentStep);
        }

        /// <summary>
        /// Throws when there is no history left to go back to.
        /// </summary>
        private SampleWizardStep Pop()
        {
            if (_wizardSteps != null && _wizardSteps.Count > 0)
            {
                return _wizardSteps.Pop();
            }
            else
            {
                throw new Exception("No Last Step to Go Back!");
            }
        }

        /// <summary>
        /// No-op in the base class. Subclasses save the finished item here.
        /// </summary>
        protected virtual void DoneInsertCallSample()
        {
        }

        /// <summary>
        /// No-op in the base class. Subclasses set CurrentSampleWizardStep here; if it is left
        /// unchanged, GoNext rebuilds the same step and pushes it again.
        /// </summary>
        protected virtual void GoToNextWizardStep()
        {
        }
    }
}
