/*
 * Code-behind for the call detailing control, which hands all state to a VMCallDetailing built
 * from the call report and discussion section. The constructor fills detail products, sets two
 * bindings and then assigns the view model as DataContext. Loaded fills products again and
 * registers collection and location handlers, and Unloaded calls Cleanup. The remove button and
 * drag reordering pass work back to the view model, and removal can first ask the user to confirm.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Localization;
using SeltaVo.Settings;
using SeltaVo.View.Converter;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Windows.Foundation.Collections;

namespace SeltaVo.View.Controls.Call {
    public sealed partial class VCallDetailing : UserControl {
        private VMCallDetailing _vmCallDetailing;

        public VCallDetailing(VMCallReport callData, CallDiscussionControlSection discussionField) {
            InitializeComponent();

            _vmCallDetailing = new VMCallDetailing(callData, discussionField);

            InitDetailProducts();
            // With detail signing on, the list's IsEnabled follows the call's signature__v through
            // EmptyToBoolean, so whether details can be edited depends on that signature value.
            if (callData.Detailing_SignDetails) {
                CallDetailsElem.SetBinding(IsEnabledProperty, new Binding() { Path = new PropertyPath("CallData.Call.signature__v"), Converter = new EmptyToBoolean() });
            }

            // Both binding paths start at CallData, so they resolve against _vmCallDetailing once
            // it becomes the DataContext below, and CountToVisibility(true) ties the empty-state
            // element to the detail count.
            EmptyDetail.SetBinding(VisibilityProperty, new Binding() { Path = new PropertyPath("CallData.CallDetails.Count"), Converter = new CountToVisibility(true) });
            DataContext = _vmCallDetailing;

            if (callData.IsMyFavoriteEnabled) {
                callData.SortDetailGroups();
            }
        }

        private void RemoveDetail_Click(object sender, RoutedEventArgs e) {
            var b = sender as Button;
            CallDetail callDetail = b.DataContext as CallDetail;

            if(callDetail == null || callDetail.Product == null) {
                return;
            }

            // The product is matched by ProductKey rather than by reference, and if no detail
            // product has that key the click does nothing.
            CallProduct callProduct = _vmCallDetailing.CallData.DetailProducts.FirstOrDefault(x => x.Product.ProductKey == callDetail.Product.ProductKey);
            if(callProduct == null) {
                return;
            }

            // The yes callback alone runs OnDetailProductItemClick, so declining leaves the
            // product and its objectives untouched.
            if (_vmCallDetailing.IsProductTiedToDiscussionWithTacticTiedToObjective(callProduct)) {
                string messageText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ALERT_TO_REMOVE_CALLOBJECTIVE,
                    MessageCatalogConstants.MSG_CAT_CALLREPORT, "Selected Call Objectives will be removed from this Call Report.  Would you like to continue?");
                new TortenexWarningYesNo(messageText, (obj, arg) => {
                    _vmCallDetailing.OnDetailProductItemClick(callProduct);
                }, null).Show(sender);
            }
            else {
                _vmCallDetailing.OnDetailProductItemClick(callProduct);
            }
        }

        private void CallDetailsElem_DragItemsCompleted(object sender, DragItemsCompletedEventArgs e) {
            // A drag changes the order of CallDetails, so the view model re-syncs which detail
            // products are selected.
            _vmCallDetailing.SelectDetailProductsAccordingToCallDetails();
        }

        private void InitDetailProducts() {
            _vmCallDetailing.InitDetailProducts();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            _vmCallDetailing.Cleanup();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // These registrations pair with Cleanup in Unloaded, so each load of the control sets
            // them up again.
            InitDetailProducts();
            _vmCallDetailing.RegisterCallDetailsCollectionChanged();
            _vmCallDetailing.RegisterLocationChangeMessage();
        }
    }
}
