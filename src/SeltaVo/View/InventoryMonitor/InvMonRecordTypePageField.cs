/*
 * Record type field for an inventory monitoring page. When editable it builds a grid holding a
 * combo box bound to ObjectTypes and InvMonType, plus a read-only text box that takes its place
 * when there are too few types to choose from. A selection change asks for confirmation when the
 * monitoring already has lines. Confirming runs OnRecordTypeChanged, which updates the model and
 * view model, navigates the page again and re-initialises services. Cancelling restores the
 * previous item, and _isCancel swallows the event that this restore raises. Help text explains the
 * lock when a related order is set.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.InventoryMonitor;

namespace SeltaVo.View.InventoryMonitor
{
    class InvMonRecordTypePageField : TortenexPageField
    {
        private ComboBox _recordTypes;

        public InvMonRecordTypePageField(DescribeFieldConfig descr) : base(descr) { }

        internal override FrameworkElement CreateControlInstance()
        {
            // A read-only field uses the base control, so _recordTypes stays null; Cleanup checks
            // for that.
            if (VMField.ReadOnly)
                return base.CreateControlInstance();

            var grid = new Grid();
            _recordTypes = new ComboBox();
            var vm = Parent.ParentPage.DataContext as VMInvMon;
            // These bindings set no Source, so they resolve against the DataContext the grid
            // inherits from the page.
            _recordTypes.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Path = new PropertyPath("ObjectTypes"), Mode = BindingMode.OneWay });
            _recordTypes.SetBinding(Selector.SelectedValueProperty, new Binding { Path = new PropertyPath("InvMonType"), Mode = BindingMode.TwoWay });
            _recordTypes.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];

            AutomationProperties.SetAutomationId(_recordTypes, GetAutomationId());
            _recordTypes.SelectionChanged += recordTypes_SelectionChanged;

            // The text box shows the bound value through TortenexLinkLabelConverter, which
            // receives the view model's model and the field definition.
            TextBox textBox = new TextBox() { Style = Application.Current.Resources["TortenexValueTextBoxStyle"] as Style };
            textBox.SetBinding(TextBox.TextProperty, new Binding
            {
                Path = new PropertyPath(VMField.DescribeControl.BindProperty),
                Mode = BindingMode.OneWay,
                Converter = new TortenexLinkLabelConverter(),
                ConverterParameter = new TortenexLinkLabelConverterParameter()
                {
                    Model = vm.Model,
                    Field = VMField.DescribeControl.DefnField
                },
            });
            // The combo box and the text box bind Visibility to the same count with thresholds 1
            // and 2. With a count of 1 only the text box is meant to show; with a count of 3 only
            // the combo box.
            _recordTypes.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("ObjectTypes.Count"), Mode = BindingMode.OneWay, Converter = new CountGreaterThanVisibility(), ConverterParameter = 1 });
            textBox.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("ObjectTypes.Count"), Mode = BindingMode.OneWay, Converter = new CountLessThanVisibility(), ConverterParameter = 2 });
            grid.Children.Add(_recordTypes);
            grid.Children.Add(textBox);
            return grid;
        }

        /// <summary>
        /// Set just before a cancelled change restores the old item; the next SelectionChanged is
        /// then ignored once and the flag is cleared.
        /// </summary>
        private bool _isCancel = false;
        private void recordTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isCancel)
            {
                _isCancel = false;
                return;
            }

            // Skips events that have no added item (a cleared selection), no removed item (the
            // first selection), or the same item on both sides.
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0 ||
                e.AddedItems[0].Equals(e.RemovedItems[0]))
                return;

            // A warning appears only when lines exist; with no lines the new type is applied at
            // once.
            if ((Parent.ParentPage.DataContext as VMInvMon).InvMonLines.Count > 0)
            {
                var dlg = new TortenexWarningYesNo(
                    MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_CONTRACTS_CONTRACT_CHANGE_WARNING,
                        MessageCatalogConstants.MSG_CAT_CONTRACTS,
                        MessageCatalogConstants.MSG_DEF_CONTRACT_CHANGE_WARNING),
                    (obj, arg) =>
                    {
                        // Yes applies the newly selected object type.
                        OnRecordTypeChanged(e.AddedItems[0] as MObjectType);
                    },
                    (obj, arg) =>
                    {
                        // No raises the flag before putting back the removed item, so the
                        // resulting event does not open the dialog again.
                        _isCancel = true;
                        (sender as ComboBox).SelectedItem = e.RemovedItems[0];
                    });
                dlg.Show(sender);
            }
            else
            {
                OnRecordTypeChanged(e.AddedItems[0] as MObjectType);
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // _recordTypes is null when the field was read-only and no handler was attached.
            if (_recordTypes != null)
                _recordTypes.SelectionChanged -= recordTypes_SelectionChanged;
        }

        private void OnRecordTypeChanged(MObjectType rec)
        {
            var vm = Parent.ParentPage.DataContext as VMInvMon;
            // Choosing the type already held in RecordTypeId changes nothing.
            if (rec.id == vm.RecordTypeId)
                return;

            // The in-progress flag stays raised while the model is updated and the page is
            // navigated again, and is cleared only after Navigate returns.
            vm.RecordTypeChangeInProgress = true;

            // The reference and the id are written before vm.OnRecordTypeChanged, so that call
            // already sees the new type.
            vm.Model.References["object_type__v"] = rec;
            vm.Model.object_type__v = rec.id;
            vm.RecordTypeId = rec.id;
            vm.OnRecordTypeChanged();
            vm.NavigationService.Navigate("inventory_monitoring__v", vm);

            vm.RecordTypeChangeInProgress = false;
            // The record is marked changed after the switch, and the memory service is initialised
            // again for the new type.
            vm.InvMon.IsChanged_vod = true;
            vm.InitMemoryService();

            // When the date field is missing or read-only, the user cannot set it, so it defaults
            // to today.
            if (!vm.VMFields.ContainsKey("inventory_monitoring_date__v") || vm.VMFields["inventory_monitoring_date__v"].ReadOnly)
            {
                vm.InvMon.inventory_monitoring_date__v = DateTime.Today;
            }

            // HTML reports are rebuilt last, after all the type-dependent state is in place.
            vm.InitHTMLReports();
        }

        internal override string GetHelpText()
        {
            var vm = Parent.ParentPage.DataContext as VMInvMon;
            // Once related_order__v holds a value, a catalog message with a fixed fallback
            // replaces the base help text.
            if (vm != null && !String.IsNullOrEmpty(vm.InvMon.related_order__v))
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_IM_RELATED_OM_STAMPED,
                    MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT,
                    "Not editable as this Inventory Monitoring has already been used to price the Related Order");

            return base.GetHelpText();
        }

        internal override bool HasHelpText()
        {
            // Uses the same condition as GetHelpText, so the help indicator appears exactly when
            // that message applies.
            var vm = Parent.ParentPage.DataContext as VMInvMon;
            if (vm != null && !String.IsNullOrEmpty(vm.InvMon.related_order__v))
                return true;

            return base.HasHelpText();
        }
    }
}
