/*
 * Creates the billing address control for an order page. In read-only mode it is the base text
 * control bound to the address text, coloured according to UseCustomBillAddress. When editable it
 * is a combo box that picks BillingAddress from BillingAddresses. In sections that carry the
 * CustomAddress signal, the combo box is disabled while UseCustomBillAddress is true.
 */
using System;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Common;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.OrderManagement
{
  internal class OrderBillingAddress : TortenexPageField
  {
    public OrderBillingAddress(DescribeFieldConfig descr)
      : base(descr)
    {
    }

    internal override FrameworkElement CreateControlInstance()
    {
      if (this.VMField.ReadOnly)
      {
        // The path is set before the base call so the base control binds to the address's Text
        // rather than to the configured field.
        this.PageFieldBinding.Path = new PropertyPath("BillingAddress.Text");

        var binding = new Binding();
        binding.Mode = BindingMode.OneWay;
        binding.Path = new PropertyPath("UseCustomBillAddress");

        // When UseCustomBillAddress is true the text uses the application resource ColorC; when it
        // is false the text is black.
        var converter = new BooleanToBrushConverter();
        converter.TrueValue = (SolidColorBrush)Application.Current.Resources["ColorC"]; 
        converter.FalseValue = new SolidColorBrush(Colors.Black);

        binding.Converter = converter;

        FrameworkElement element = base.CreateControlInstance();
        // The foreground binding is applied only if the base produced a TextBox. Any other element
        // is returned without it.
        if (element is TextBox)
          element.SetBinding(TextBox.ForegroundProperty, binding);

        return element;
      }

      this.PageFieldBinding.Path = new PropertyPath("BillingAddress");
      // The converter is cleared because the binding now carries the address object itself, which
      // is matched as the combo box's SelectedItem.
      this.PageFieldBinding.Converter = null;

      Binding addressesBinding = new Binding { Mode = BindingMode.TwoWay };
      addressesBinding.Path = new PropertyPath("BillingAddresses");

      ComboBox control = new ComboBox();
      control.SetBinding(ItemsControl.ItemsSourceProperty, addressesBinding);
      control.SetBinding(Selector.SelectedItemProperty, this.PageFieldBinding);      
      control.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];

      var describe = this.GetDescribe();
      // This binding is added only when the field's parent section lists the CustomAddress signal.
      // Elsewhere the combo box stays enabled.
      if (describe.Parent != null && 
        ((describe.Parent as Metadata.OrderManagement.DescribeOrderSectionConfig).SectionSignals).Contains(global::Metadata.SectionSignalType.CustomAddress))
      {
        var enableComboBinding = new Binding();
        enableComboBinding.Mode = BindingMode.OneWay;
        enableComboBinding.Path = new PropertyPath("UseCustomBillAddress");
        // The flag is negated, so a custom address disables choosing from the list.
        enableComboBinding.Converter = new BooleanNegationConverter();
        control.SetBinding(ComboBox.IsEnabledProperty, enableComboBinding);
      }

      AutomationProperties.SetAutomationId(control, this.GetAutomationId());
      return control;
    }

  }
}
