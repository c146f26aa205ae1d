using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Common;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.InventoryMonitor;
using Binding = Microsoft.UI.Xaml.Data.Binding;
using PropertyPath = Microsoft.UI.Xaml.PropertyPath;

namespace SeltaVo.View.InventoryMonitor
{
    /// <summary>
    /// Builds the contract field: a read-only field uses the base link label, and an editable one
    /// gets a combo box listing the view model's contracts, with its selection bound two-way to
    /// Contract. The selection handler decides whether to call OnContractChanged, after a warning
    /// when inventory lines exist, or to restore the previous contract when the user declines. A
    /// one-shot flag swallows the SelectionChanged raised by that restore, and Cleanup detaches the
    /// handler from the combo box.
    /// </summary>
    class InvMonContractPageField(DescribeFieldConfig descr) : TortenexLinkLabel(descr)
    {
        /// <summary>
        /// Set just before the selection is reverted, so the SelectionChanged that the revert
        /// raises is ignored exactly once and the flag is then cleared.
        /// </summary>
        private bool _isCancel;
        
        /// <summary>
        /// Kept so Cleanup can unsubscribe the handler; it stays null when the field is read-only.
        /// </summary>
        private ComboBox _contracts;

        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                return base.CreateControlInstance();
            }
            var selectionBinding = new Binding
            {
                Path = new PropertyPath(nameof(VMInvMon.Contracts))
            };

            _contracts = new ComboBox
            {
                Style = (Style) Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle]
            };
            AutomationProperties.SetAutomationId(_contracts, GetAutomationId());
            _contracts.SetBinding(ItemsControl.ItemsSourceProperty, selectionBinding);

            var boundBinding = new Binding
            {
                Path = new PropertyPath(nameof(VMInvMon.Contract)),
                Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay
            };

            _contracts.SetBinding(Selector.SelectedItemProperty, boundBinding);
            _contracts.SelectionChanged += contracts_SelectionChanged;

            return _contracts;
        }

        void contracts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Consumes the flag left by a declined warning, so the revert neither prompts again
            // nor calls OnContractChanged.
            if (_isCancel)
            {
                _isCancel = false;
                return;
            }
            
            // Only a real switch from one contract to another goes on; an initial, cleared or
            // unchanged selection is ignored.
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0
                                        || e.AddedItems[0].Equals(e.RemovedItems[0]))
                return;
            if(Parent.ParentPage.DataContext is VMInvMon vm)
            {
               // Changes raised while the date or record type is being changed are not treated as
               // user choices.
               if (vm.DateChangeInProgress || vm.RecordTypeChangeInProgress)
               {
                   return;
               }
               var inventory = vm;

               // With lines present, confirming calls OnContractChanged, while declining selects
               // the removed contract again, which through the two-way binding also puts Contract
               // back.
               if (inventory.InvMonLines.Count > 0)
               {
                   new TortenexWarningYesNo(MessageManager
                           .getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONTRACTS_CONTRACT_CHANGE_WARNING, MessageCatalogConstants.MSG_CAT_CONTRACTS, MessageCatalogConstants.MSG_DEF_CONTRACT_CHANGE_WARNING),
                           action: (obj, arg) =>
                       {
                            inventory.OnContractChanged();
                       },
                       noAction: (obj, arg) =>
                       {
                           _isCancel = true;
                           // Reset contract selection to previous value
                           (sender as ComboBox).SelectedItem = e.RemovedItems[0];
                       })
                       .Show(sender);
               }
               else
               {
                    inventory.OnContractChanged();
               }
           }
        }
        public override void Cleanup()
        {
            // Runs after base cleanup; _contracts is null for a read-only field, so there is no
            // handler to detach.
            base.Cleanup();

            if (_contracts != null)
            {
                _contracts.SelectionChanged -= contracts_SelectionChanged;
            }
        }
    }
}
