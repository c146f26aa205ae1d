/*
 * Provides two custom page fields for follow-up rows, and each uses the standard control whenever
 * its field is read-only. The description field turns the standard text box into a multi-line
 * wrapping box, while the product field replaces it with a `ComboBox`. The combo box is bound to
 * `Products` and `SelectedProduct` on whatever `DataContext` it inherits.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call.CallFollowup
{
    public class CallFollowupDescriptionPageField : TortenexPageField
    {
        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                return base.CreateControlInstance();
            }
            // The cast requires the base control of an editable description field to be a
            // `TortenexTextBox`; any other type throws here.
            var spdtv = (TortenexTextBox)base.CreateControlInstance();
            spdtv.AcceptsReturn = true;
            spdtv.TextWrapping = TextWrapping.Wrap;
            // On a text box, a `MaxLength` of 0 means the length is not limited.
            spdtv.MaxLength = 0;
            spdtv.IsCounterEnabled = false;
            return spdtv;
        }

        public CallFollowupDescriptionPageField(DescribeFieldConfig descr)
            : base(descr)
        {

        }
    }

    public class CallFollowupProductField : TortenexPageField
    {
        internal VMCallReport CallData => Parent.ParentPage.DataContext as VMCallReport;

        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                return base.CreateControlInstance();
            }
            
            var comboBox = new ComboBox();
            
            // Bind ItemsSource to the page's Products
            var itemsSourceBinding = new Binding
            {
                Path = new PropertyPath("Products"),
                Mode = BindingMode.OneWay
            };

            // Bind SelectedItem to the page's SelectedProduct
            var selectedItemBinding = new Binding
            {
                Path = new PropertyPath("SelectedProduct"),
                Mode = BindingMode.TwoWay
            };
            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, itemsSourceBinding);
            comboBox.SetBinding(Selector.SelectedItemProperty, selectedItemBinding);

            // `SelectedValuePath` makes `SelectedValue` report each product item's `ProductKey`,
            // while the two-way binding works on the whole selected item.
            comboBox.SelectedValuePath = "ProductKey";
            comboBox.ItemTemplate = Application.Current.Resources["CallFollowupTextTemplate"] as DataTemplate;
            comboBox.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
            AutomationProperties.SetAutomationId(comboBox, GetAutomationId());
            return comboBox;
   
        }

        public CallFollowupProductField(DescribeFieldConfig descr)
            : base(descr)
        {

        }
    }
}
