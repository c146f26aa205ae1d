/*
 * Builds the editable combo box for a picklist field, falling back to the base control when the
 * field is read-only. Bindings whose path contains the fax, phone or email field names target
 * SelectedValue, read from each item's "Value" property. All other paths bind the whole
 * SelectedItem.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.MedicalInquiry;

class DeliveryDetailPicklistField : TortenexPicklistField
{
    public DeliveryDetailPicklistField(DescribeFieldConfig describeControl) : base(describeControl)
    {
    }

    internal override FrameworkElement CreateControlInstance()
    {
        if (VMField.ReadOnly)
            return base.CreateControlInstance();
		
		var comboBox = new ComboBox();
		// The items source path comes from the describe field's ItemsSourceBinding and is resolved
		// against the combo box's inherited data context.
		comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Path = new PropertyPath(VMField.DescribeControl.DescribeField.ItemsSourceBinding) });
		var path = PageFieldBinding.Path.Path;
		// For example, a path containing phone_number__v stores the chosen item's Value in the
		// bound property, while any other path stores the item object itself.
		if(path.Contains("fax_number__v") || path.Contains("phone_number__v") || path.Contains("email__v"))
		{
			comboBox.SetBinding(Selector.SelectedValueProperty, PageFieldBinding);
			comboBox.SelectedValuePath = "Value";
		}
		else
			comboBox.SetBinding(Selector.SelectedItemProperty, PageFieldBinding);

		if (EnableBinding != null)
			comboBox.SetBinding(ComboBox.IsEnabledProperty, EnableBinding);

		comboBox.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];

		if (DataTemplate != null)
			comboBox.ItemTemplate = DataTemplate;

		return comboBox;
    }
}
