/*
 * Shows the template choice of a follow-up row as a `ComboBox` when the field is editable, and
 * otherwise uses the standard read-only control. The combo box takes its items, its selected
 * template and its enabled state from `Templates`, `SelectedTemplate` and `EditableTemplate` on
 * the `DataContext` it inherits. Only the selection binding is two-way, so picking an item writes
 * back to the view model.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call.CallFollowup
{
    public class CallFollowupTemplateField : TortenexPageField
    {
        internal VMCallReport CallData => Parent.ParentPage.DataContext as VMCallReport;

        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                return base.CreateControlInstance();
            }

            var comboBox = new ComboBox();

            // Bind ItemsSource to the page's Templates
            var itemsSourceBinding = new Binding { Path = new PropertyPath("Templates"), Mode = BindingMode.OneWay };

            // Bind SelectedItem to the page's SelectedTemplate
            var selectedItemBinding = new Binding { Path = new PropertyPath("SelectedTemplate"), Mode = BindingMode.TwoWay };

            // This binding controls whether the box can be used: when `EditableTemplate` is false,
            // the box still shows the selected template but cannot be changed.
            var editBinding = new Binding { Path = new PropertyPath("EditableTemplate"), Mode = BindingMode.OneWay };

            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, itemsSourceBinding);
            comboBox.SetBinding(Selector.SelectedItemProperty, selectedItemBinding);
            comboBox.SetBinding(Control.IsEnabledProperty, editBinding);

            // `SelectedValue` reports each template item's `name__v`, while the two-way binding
            // works on the whole item.
            comboBox.SelectedValuePath = "name__v";
            comboBox.ItemTemplate = Application.Current.Resources["CallFollowupTextTemplate"] as DataTemplate;
            comboBox.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
            AutomationProperties.SetAutomationId(comboBox, GetAutomationId());
            return comboBox;
        }

        public CallFollowupTemplateField(DescribeFieldConfig descr)
            : base(descr)
        {

        }
    }
}
