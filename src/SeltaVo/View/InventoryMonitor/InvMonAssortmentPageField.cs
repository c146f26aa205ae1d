/*
 * Builds the assortment field: a read-only field falls back to the base link label, and an
 * editable one gets a combo box listing the view model's assortments. That combo box's selection
 * is bound two-way to UISelectedAssortment. Selection changes are screened first, and then either
 * applied to the view model's SelectedAssortment directly or, when inventory lines already exist,
 * only after the user confirms a warning. Declining the warning leaves SelectedAssortment
 * unchanged and asks the view model to refresh its assortment status instead.
 */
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
    public class InvMonAssortmentPageField(DescribeFieldConfig descr) : TortenexLinkLabel(descr)
    {
        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                return base.CreateControlInstance();
            }
            // Both bindings have no explicit source, so they resolve against the combo box's
            // inherited DataContext, which must expose Assortments and UISelectedAssortment.
            var selectionBinding = new Binding
            {
                Path = new PropertyPath(nameof(VMInvMon.Assortments))
            };

            var comboBox = new ComboBox
            {
                Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle]
            };

            AutomationProperties.SetAutomationId(comboBox, GetAutomationId());
            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, selectionBinding);

            // The user's pick goes straight to UISelectedAssortment, while SelectedAssortment is
            // set only by the handler below after its checks pass.
            var boundBinding = new Binding
            {
                Path = new PropertyPath(nameof(VMInvMon.UISelectedAssortment)),
                Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay
            };

            comboBox.SetBinding(Selector.SelectedItemProperty, boundBinding);
            comboBox.SelectionChanged += assortmentBox_SelectionChanged;

            return comboBox;
        }

        void assortmentBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the initial selection (nothing removed), a cleared selection (nothing added)
            // and re-selecting the same item, so only a real switch from one assortment to another
            // goes on.
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0
                                        || e.AddedItems[0].Equals(e.RemovedItems[0]))
                return;

            if (Parent.ParentPage.DataContext is VMInvMon vm)
            {
                // Selection changes raised while the date or record type is being changed are not
                // treated as user switches and apply nothing.
                if (vm.DateChangeInProgress || vm.RecordTypeChangeInProgress)
                {
                    return;
                }

                // A reference comparison: if the view model already holds this exact assortment,
                // there is nothing to apply.
                if (e.AddedItems.Count > 0 && e.AddedItems[0] == vm.SelectedAssortment)
                    return;

                // Existing lines make the switch need confirmation; each callback acts only if the
                // object it receives is a ComboBox whose DataContext is a VMInvMon.
                if (vm.InvMonLines.Count > 0)
                {
                    new TortenexWarningYesNo(MessageManager
                        .getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONTRACTS_CONTRACT_CHANGE_WARNING,
                            MessageCatalogConstants.MSG_CAT_CONTRACTS,
                            MessageCatalogConstants.MSG_DEF_CONTRACT_CHANGE_WARNING),
                        action: (obj, arg) =>
                        {
                            if (obj is ComboBox comboBox
                                && comboBox.DataContext is VMInvMon viewModel)
                            {
                                viewModel.SelectedAssortment = e.AddedItems[0] as IMAssortment;
                            }
                        },
                        noAction: (obj, arg) =>
                        {
                            if (obj is ComboBox comboBox
                                && comboBox.DataContext is VMInvMon viewModel)
                            {
                                viewModel.UpdateAssortmentStatus();
                            }
                        }).Show(sender);
                }
                else
                {
                    vm.SelectedAssortment = e.AddedItems[0] as IMAssortment;
                }
            }
        }
    }
}
