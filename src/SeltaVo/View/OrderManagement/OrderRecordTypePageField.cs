/*
 * Shows the order's record type as an editable combo box, or as the base link label when the field
 * is read-only. Read-only is decided once, at construction, from edit mode, the order state and
 * the field's describe. When the user picks a different type, the handler compares the split
 * support of the current page layout with the layout for the new type. If the split would be lost
 * while delivery dates exist, a warning lets the user continue, which runs the view model's
 * record-type-changed command, or cancel, which writes the previous type back. A reentrancy flag
 * stops the handler from processing the selection change that this write-back raises.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using Tortenex.CrmDesktop.ViewModels;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using Vanara.PInvoke;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.OrderManagement
{
    internal class OrderRecordTypePageField : TortenexLinkLabel
    {
        private VMOrder _newOrder;
        private ComboBox _recordTypes;
        /// <summary>
        /// Holds the item removed by the last handled selection change, so that a cancel can
        /// restore it.
        /// </summary>
        private Object _oldSelection;
        /// <summary>
        /// True from the moment a real selection change is handled until Continue or Cancel runs;
        /// nested selection changes in that window are ignored.
        /// </summary>
        private bool _inChangeRecord;

        public OrderRecordTypePageField(DescribeFieldConfig descr, VMOrder vmOrder) : base(descr)
        {
            // Computed once here; CreateControlInstance later reads this value to choose between
            // the label and the combo box.
            VMField.ReadOnly = GetObjectTypeReadOnly(vmOrder);
        }

        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
                return base.CreateControlInstance();

            _recordTypes = new ComboBox();

            // Items come from the data context's OrderTypes, while the selection is bound two-way
            // to OrderType below.
            VMOrder vmOrder = GetDataContext() as VMOrder;
            _recordTypes.ItemsSource = vmOrder.OrderTypes;
            var recordTypesBinding = new Binding
            {
                Path = new PropertyPath("OrderType"),
                Mode = BindingMode.TwoWay
            };


            // The handler builds the new page config from viewModel.OrderType, so it relies on
            // this two-way binding having already written the newly picked item.
            _recordTypes.SetBinding(Selector.SelectedItemProperty, recordTypesBinding);

            _recordTypes.Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style;

            AutomationProperties.SetAutomationId(_recordTypes, GetAutomationId());

            _recordTypes.SelectionChanged += recordTypes_SelectionChanged;
            return _recordTypes;
        }

        void recordTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the first selection (nothing removed, e.g. going from null to a type on load),
            // a cleared selection (nothing added) and re-selecting an equal item, so none of these
            // can trigger a warning.
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0 || e.AddedItems[0].Equals(e.RemovedItems[0]))
                return;

            // Ignores the change raised when CancelRecordChange writes the old type back while the
            // flag is still set.
            if (_inChangeRecord)
                return;

            _inChangeRecord = true;
            if (e.RemovedItems.Count > 0)
                _oldSelection = e.RemovedItems[0];

            VMOrder viewModel = Parent.ParentPage.DataContext as VMOrder;

            //Warning that they will lose split
            var newPageConfig = DescribePageBuilder.CreatePageConfig("order__v", viewModel.OrderType.id, viewModel.VMState) as DescribeOrderPageConfig;
            // A warning is needed only when the current layout offers the split, the new one does
            // not, and the order already has delivery dates; if either config is not an order page
            // config, the change applies directly.
            var oldPageConfig = Parent.DescribeSection.ParentPage as DescribeOrderPageConfig;
            if (oldPageConfig != null && newPageConfig != null)
            {
                bool isOldSplit = oldPageConfig.IsNewSplitAvailable();
                bool isNewSplit = newPageConfig.IsNewSplitAvailable();
                if (isOldSplit && !isNewSplit && viewModel.DeliveryDates.Count > 0)
                {
                    var yesTxt = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CONTINUE,
                                MessageCatalogConstants.MSG_CAT_TABLET, "Continue");

                    var body = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_ORDER_TYPE_CHANGE_SPLIT_WARNING,
                                MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Changing order type will remove all delivery orders. Continue?");
                    var noTxt = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL,
                                        MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

                    // The flag stays set while the popup is open; only one of these two callbacks
                    // clears it.
                    var warningPopup = new TortenexWarning(body, yesTxt, noTxt, ChangeRecordType, CancelRecordChange);
                    warningPopup.Show(sender);
                    return;
                }
            }
            
            // No split would be lost, so the change is applied at once without a prompt.
            ChangeRecordType(sender, e);
        }

        private void CancelRecordChange(object sender, RoutedEventArgs e)
        {
            (Parent.ParentPage.DataContext as VMOrder).OrderType = _oldSelection as MObjectType;
            _inChangeRecord = false;
        }

        private void ChangeRecordType(object sender, RoutedEventArgs e)
        {
            // Cleared first, so that selections made after this change are processed again.
            _inChangeRecord = false;
            VMOrder viewModel = Parent.ParentPage.DataContext as VMOrder;
            viewModel.RecordTypeChangedCommand.Execute(null);
        }

        /// <summary>
        /// Not in edit mode means read-only; submitted or suspended multi-call orders are always
        /// editable; otherwise the field is editable only when the describe marks it Editable, and
        /// a missing describe counts as read-only.
        /// </summary>
        private bool GetObjectTypeReadOnly(VMOrder vmOrder)
        {
            if (!vmOrder.IsEditMode())
                return true;

            if (vmOrder.VMState == eObjectState.MultiCallObjSUBMITTED || vmOrder.VMState == eObjectState.MultiCallObjSUSPENDED)
                return false;

            var descr = GetDescribe() as DescribeFieldConfig;
            return !(descr?.DefnField.Editable ?? false);

        }

        public override void Cleanup()
        {
            // The combo box exists only on the editable path, so a read-only field has no handler
            // to detach.
            if (_recordTypes != null)
            {
                _recordTypes.SelectionChanged -= recordTypes_SelectionChanged;
            }
        }
    }
}
