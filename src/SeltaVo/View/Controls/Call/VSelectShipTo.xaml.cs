/*
 * Shows a list of candidate ship-to addresses and reports the user's choice back through the
 * events declared with this control. The constructor takes a VMSelectShipTo, fills column headers,
 * title and button text, then binds that model as DataContext. VMSelectShipTo.InitShipToAddresses
 * builds the bound list from a signature page model. It draws either on the call report's own
 * ship-to list or on the signee's addresses, and drops any that fail the sample and ship-to rules.
 * Tapping a row stores that address in SelectedAddress and raises Completed. Back and cancel only
 * raise their events.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VSelectShipTo
    {
        private VMSelectShipTo _vm;
        /// <summary>
        /// Resolved through the service locator when the field initializes, which happens before
        /// the constructor body runs.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VSelectShipTo(VMSelectShipTo vm)
        {
            this.InitializeComponent();

            // The window size is read once here; later window resizes do not change this control.
            Width = App.Window.Bounds.Width;
            Height = App.Window.Bounds.Height;

            _vm = vm;

            // Each header label comes from the address__v field metadata. When a lookup returns
            // null, the header keeps the text set in XAML.
            var onlyWhenNotEmpty = true;
            var fld = _metadataProvider.GetObjectField("name__v", "address__v", onlyWhenNotEmpty);
            if (fld != null)
            {
                HeaderName.Header = fld.Label;
            }
            fld = _metadataProvider.GetObjectField("street_address_2_cda__v", "address__v", onlyWhenNotEmpty);
            if (fld != null)
            {
                HeaderAddr2.Header = fld.Label;
            }
            fld = _metadataProvider.GetObjectField("city_cda__v", "address__v", onlyWhenNotEmpty);
            if (fld != null)
            {
                HeaderCity.Header = fld.Label;
            }
            fld = _metadataProvider.GetObjectField("state_province__v", "address__v", onlyWhenNotEmpty);
            if (fld != null)
            {
                HeaderState.Header = fld.Label;
            }
            fld = _metadataProvider.GetObjectField("postal_code_cda__v", "address__v", onlyWhenNotEmpty);
            if (fld != null)
            {
                HeaderZip.Header = fld.Label;
            }

            // ShipToName fills the {0} placeholder. With no catalog entry and a name of "Main
            // Clinic", the title reads "Select Ship To Address - Main Clinic".
            Title.Text = MessageManager.getMessageCatalogWithDefault("SELECT_SHIP_TO_ADDRESS", MessageCatalogConstants.MSG_CAT_TABLET,
                "Select Ship To Address - {0}", _vm.ShipToName);

            // Cancel stays visible in every case; only the back button depends on the model.
            if (!_vm.ShowBackButton)
            {
                BackToButton.Visibility = Visibility.Collapsed;
            }

            CancelButton.Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL,
                MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

            // DataContext is set last, so the bindings see the model only after the headers and
            // texts are in place.
            DataContext = _vm;
        }

        //Address selected
        private void HyperlinkButton_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // The row's DataContext is the bound MAddress. It is stored before Completed fires, so
            // handlers can read SelectedAddress.
            _vm.SelectedAddress = (sender as HyperlinkButton).DataContext as SeltaVo.Model.MAddress;
            OnCompleted();
        }

        //Back
        private void BackButton_Tapped(object sender, RoutedEventArgs e)
        {
            OnBackClicked();
        }

        //Cancel button
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            OnCancelled();
        }
    }

    /// <summary>
    /// Holds the selectable addresses, the chosen address and an error text for the ship-to
    /// control.
    /// </summary>
    public class VMSelectShipTo : TortenexObservableObject
    {
        private string _error;

        public bool ShowSampleStatus { get; set; }

        public bool ShowBackButton { get; set; }

        public string ShipToName { get; set; }

        public SeltaVo.Model.MAddress SelectedAddress { get; set; } //selected address

        // source list of addresses
        private List<SeltaVo.Model.MAddress> _shipToAddresses = new List<SeltaVo.Model.MAddress>();

        /// <summary>
        /// Returns the live list itself, with no copy. InitShipToAddresses appends to it without
        /// clearing, so a second call adds the same addresses again.
        /// </summary>
        public List<SeltaVo.Model.MAddress> ShipToAddresses
        {
            get
            {
                return _shipToAddresses;
            }
        }

        /// <summary>
        /// Raises change notification only when the text actually differs.
        /// </summary>
        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                if (_error != value)
                {
                    _error = value;
                    RaisePropertyChanged("Error");
                }
            }
        }

        internal bool HasError()
        {
            // Both null and an empty string count as no error.
            return !string.IsNullOrEmpty(_error);
        }

        // initial sort and filter of possible ship to addresses
        internal void InitShipToAddresses(VMSignaturePage vm)
        {
            List<SeltaVo.Model.MAddress> addrs;
            if (vm.ShowShipToLocation)
            {
                // With a ship-to location, the call report's ship-to addresses are copied into a
                // new list. Otherwise the signee's own list is iterated directly.
                addrs = Enumerable.ToList(vm.VMCallReport.ShipToAddresses); // get external edittext based ship to addresses
            }
            else
            {
                addrs = vm.SelectedSignee.Addresses; // get all addresses for the account
            }

            // Addresses rejected by the two checks below keep whatever Disabled value they already
            // had. Only addresses that reach the final test get Disabled set.
            foreach (var address in addrs)
            {
                // no none addressess
                if (address == SeltaVo.Model.MAddress.AddressNone)
                    continue;

                // filter out any addresses that are not valid as a ship to
                if (vm.VMCallReport.CallDataSamples.SkipShipToAddress(address, null)
                    || !address.IsSampleSendStatusValid())
                {
                    continue;
                }

                bool allowedShipToAddress = false;
                if (vm.ShowShipToLocation)
                {
                    // if we have a list of edittext based ship to addresses
                    // don't bother checking other rules
                    allowedShipToAddress = true;
                }
                else
                {
                    // The signee's rules also depend on whether the call has a controlled BRC
                    // sample and whether that is its only sample.
                    allowedShipToAddress = vm.SelectedSignee.IsValidShipToAddress(
                        address,
                        vm.VMCallReport.HasControlledCallBRCSample(),
                        vm.VMCallReport.OnlyHasControlledCallBRCSample());
                }

                // The current ship-to address is never offered, even when allowed. If its id
                // matches vm.ShipToAddress.id, it is marked disabled and left out of the list.
                if (address.id != vm.ShipToAddress.id && allowedShipToAddress)
                {
                    address.Disabled = false;
                    ShipToAddresses.Add(address);
                }
                else
                {
                    address.Disabled = true;
                }
            }
        }
    }
}
