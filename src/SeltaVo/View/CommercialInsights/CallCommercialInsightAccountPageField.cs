/*
 * Supplies the editor for a call's account field among the commercial insight fields. When the
 * field is editable, it builds a combo box that takes its items one-way from
 * CallReport.CommercialInsightAccountPicklistEntries on the data context. Its selection is bound
 * two-way to CommercialInsight.SelectedCallAccountBindableProperty. A read-only field falls back
 * to the base page field's control.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;

namespace SeltaVo.View.CommercialInsights
{
    public class CallCommercialInsightAccountPageField : TortenexPageField
    {
        public CallCommercialInsightAccountPageField(Metadata.DescribeFieldConfig describeControl) : base(describeControl)
        { }
        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly == false)
            {
                var accountSourceBinding = new Binding
                {
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath("CallReport.CommercialInsightAccountPicklistEntries")
                };
                var selectedItemBinding = new Binding
                {
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath("CommercialInsight.SelectedCallAccountBindableProperty")
                };
                ComboBox comboBox = new ComboBox
                {
                    SelectedValuePath = "Value",
                    Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle],
                };
                comboBox.SetBinding(ComboBox.ItemsSourceProperty,accountSourceBinding);
                // Because SelectedValuePath is "Value", the two-way binding writes back each
                // entry's Value member, not the entry object itself.
                comboBox.SetBinding(ComboBox.SelectedValueProperty,selectedItemBinding);

                return comboBox;         
            }
            else
            {
                // Read-only fields get whatever the base TortenexPageField builds, with none of
                // the bindings above.
                return base.CreateControlInstance();
            }
        }
    }
}
