/*
 * Drives a step-by-step wizard for recording a sample on a call: choose a product, a sample item,
 * its lot, a recipient, a ship-to location and a ship-to address. Each step view model keeps a
 * reference to the shared host, exposes a display collection and a tap command, and on a valid tap
 * writes the choice into the host's selection state before asking the host to advance. The host
 * decides which step follows, so steps never reference each other directly. Because the lot and
 * recipient steps write onto `SampleWizardHost.SelectedSampleItem`, the sample-item step must have
 * run before either of them.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Controls.Call;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Services.Interfaces.Call;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Base for every wizard step: it holds the host given at construction and routes navigation
    /// calls to it, so subclasses only record selections.
    /// </summary>
    public class VMSampleWizardStepBase : TortenexObservableObject
    {
        private VMSampleWizardHostBase _host;

        public VMSampleWizardStepBase(VMSampleWizardHostBase host)
        {
            _host = host;
        }

        /// <summary>
        /// Default title is an empty string. Each concrete step overrides it with a localized
        /// catalog message or a metadata field label.
        /// </summary>
        public virtual string StepTitle
        {
            get { return ""; }
        }

        public VMSampleWizardHostBase SampleWizardHost
        {
            get { return _host; }
        }

        /// <summary>
        /// Only delegates to the host, which owns step order. Callers should store their selection
        /// on the host first, because the next step may read it immediately.
        /// </summary>
        public void GoNext()
        {
            _host.GoNext();
        }

        /// <summary>
        /// Tells the host the wizard has finished. The step itself keeps no completion state.
        /// </summary>
        public void Done()
        {
            _host.WizardDone();
        }

    }

    public class VMWizardStepSampleProduct : VMSampleWizardStepBase
    {
        /// <summary>
        /// Created once and never replaced, so bindings stay attached to this same instance. Items
        /// are added to it rather than assigning a new collection.
        /// </summary>
        private ObservableCollection<MProduct> _displayProducts = new ObservableCollection<MProduct>();
        private RelayCommand<MProduct>? _productTappedCommand;  

        public VMWizardStepSampleProduct(VMSampleWizardHostBase host) : base(host)
        {
        }
        public override string StepTitle
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_PRODUCT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Product");
            }
        }
        public ObservableCollection<MProduct> DisplayProducts
        {
            get
            {
                return _displayProducts;
            }
        }
        public RelayCommand<MProduct> OnWizardSampleProductTapped
        {
            get
            {
                // Lazily created on first access and cached, so every binding gets the same
                // command instance.
                return _productTappedCommand ?? (_productTappedCommand = new RelayCommand<MProduct>(OnProductTappedCommand));
            }
        }
        private void OnProductTappedCommand(MProduct tappedProduct)
        {
            // Null and disabled products are ignored: the tap neither records a selection nor
            // advances the wizard.
            if (tappedProduct != null && tappedProduct.IsEnabled)
            {
                // Set before GoNext so the following step can already see the chosen product.
                SampleWizardHost.SelectedProduct = tappedProduct;
                GoNext();
            }
        }
    }

    public class VMWizardStepSampleItem : VMSampleWizardStepBase
    {
        private ObservableCollection<CallSample> _displaySampleItems = new ObservableCollection<CallSample>();
        private RelayCommand<CallSample>? _sampleItemTapped;

        public VMWizardStepSampleItem(VMSampleWizardHostBase host) : base(host)
        {
        }
        public override string StepTitle
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ITEM, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Item");
            }
        }
        public ObservableCollection<CallSample> DisplaySampleItems
        {
            get
            {
                return _displaySampleItems;
            }
        }

        public RelayCommand<CallSample> OnWizardSampleItemTapped
        {
            get
            {
                return _sampleItemTapped ?? (_sampleItemTapped = new RelayCommand<CallSample>(OnSampleItemTapped));
            }
        }
        private void OnSampleItemTapped(CallSample selectedSampleItem)
        {
            if (selectedSampleItem != null)
            {
                // The chosen item becomes the host's SelectedSampleItem, which the lot and
                // recipient steps later modify in place.
                SampleWizardHost.SelectedSampleItem = selectedSampleItem;
                GoNext();
            }
        }
    }

    public class VMWizardStepSampleLot : VMSampleWizardStepBase
    {
        /// <summary>
        /// Resolved from the service locator when the step object is constructed, not when the
        /// title is first read.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private ObservableCollection<MSampleLot> _displaySampleLots = new ObservableCollection<MSampleLot>();
        private RelayCommand<MSampleLot>? _sampleLotTappedCommand;

        public VMWizardStepSampleLot(VMSampleWizardHostBase host) : base(host)
        {
        }
        public override string StepTitle
        {
            get
            {
                // Uses the metadata label of lot__v on call2_sample__v, and falls back to "Lot#"
                // when either the field definition or its label is null.
                var lotField = _metadataProvider.GetFieldDefn("call2_sample__v", "lot__v");
                return lotField?.Label ?? "Lot#";
            }
        }
        public ObservableCollection<MSampleLot> DisplaySampleLots
        {
            get
            {
                return _displaySampleLots;
            }
        }

        public RelayCommand<MSampleLot> OnSampleLotTappedCommand
        {
            get
            {
                return _sampleLotTappedCommand ?? (_sampleLotTappedCommand = new RelayCommand<MSampleLot>(OnSampleLotTapped));
            }
        }
        private void OnSampleLotTapped(MSampleLot selectedLot)
        {
            if (selectedLot != null)
            {
                // The lot is stored on the selected sample item, not on the host, so
                // SelectedSampleItem must already be set by the item step.
                SampleWizardHost.SelectedSampleItem.SelectedLot = selectedLot;
                GoNext();
            }
        }
    }
    public class VMWizardStepRecipient : VMSampleWizardStepBase
    {
        private ObservableCollection<VMCallEntity> _displayRecipients = new ObservableCollection<VMCallEntity>();
        private RelayCommand<VMCallEntity>? _itemClickCommand;
        public VMWizardStepRecipient(VMSampleWizardHostBase host) : base(host)
        {
        }
        public override string StepTitle
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_RECIPIENT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Recipient");
            }
        }
        public ObservableCollection<VMCallEntity> DisplayRecipients
        {
            get
            {
                return _displayRecipients;
            }
        }
        public RelayCommand<VMCallEntity> OnRecipientItemTapped
        {
            get
            {
                return _itemClickCommand ?? (_itemClickCommand = new RelayCommand<VMCallEntity>(OnRecipientItemTappedCommand));
            }
        }
        private void OnRecipientItemTappedCommand(VMCallEntity clickedEntity)
        {
            if (clickedEntity != null)
            {
                SampleWizardHost.SelectedRecipient = clickedEntity;
                //for sample
                SampleWizardHost.SelectedSampleItem.Sample.account__v = SampleWizardHost.SelectedRecipient.Entity.id;
                GoNext();
            }
        }
    }
    public class VMWizardStepShipToLocation : VMSampleWizardStepBase
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private ObservableCollection<MAccount> _displayShipToLocations = new ObservableCollection<MAccount>();
        private RelayCommand<MAccount>? _itemClickCommand;

        public VMWizardStepShipToLocation(VMSampleWizardHostBase host) : base(host)
        {
        }
        public override string StepTitle
        {
            get
            {
                // The label comes from ship_to_location__v on call2__v, with a fixed English
                // fallback when metadata has no definition or label.
                var @field = _metadataProvider.GetFieldDefn("call2__v", "ship_to_location__v");
                return @field?.Label ?? "Ship To Location";
            }
        }
        public ObservableCollection<MAccount> DisplayShipToLocations
        {
            get
            {
                return _displayShipToLocations;
            }
        }
        public RelayCommand<MAccount> OnShipToLocationTappedCommand
        {
            get
            {
                return _itemClickCommand ?? (_itemClickCommand = new RelayCommand<MAccount>(OnShipToLocationTapped));
            }
        }
        private void OnShipToLocationTapped(MAccount clickedAccount)
        {
            if (clickedAccount != null)
            {
                // Only the host's ship-to location is changed here. The address step that follows
                // makes its own separate selection.
                SampleWizardHost.SelectedShipToLocation = clickedAccount;
                GoNext();
            }
        }
    }
    public class VMWizardStepShipToAddress : VMSampleWizardStepBase
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private ObservableCollection<MAddress> _displayShipToAddresses = new ObservableCollection<MAddress>();
        private RelayCommand<MAddress>? _itemTappedCommand;

        public VMWizardStepShipToAddress(VMSampleWizardHostBase host) : base(host)
        {
        }
        public override string StepTitle
        {
            get
            {
                // Same metadata-or-fallback pattern as the location step, here for the
                // ship_to_address__v field.
                var @field = _metadataProvider.GetFieldDefn("call2__v", "ship_to_address__v");
                return @field?.Label ?? "Ship To Address";
            }
        }
        public ObservableCollection<MAddress> DisplayShipToAddresses
        {
            get
            {
                return _displayShipToAddresses;
            }
        }
        public RelayCommand<MAddress> OnShipToAddressTappedCommand
        {
            get
            {
                return _itemTappedCommand ?? (_itemTappedCommand = new RelayCommand<MAddress>(OnShipToAddressTapped));
            }
        }
        private void OnShipToAddressTapped(MAddress clickedAddress)
        {
            // As in the product step, disabled addresses are ignored and the wizard stays on this
            // step.
            if (clickedAddress != null && clickedAddress.IsEnabled)
            {
                SampleWizardHost.SelectedShipToAddress = clickedAddress;
                GoNext();
            }
        }
    }
}
