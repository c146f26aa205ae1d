/*
 * Creates a numeric discount field bound to OrderDiscount. When the field is editable, whether it
 * is enabled follows the order line count.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.GenericView;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.OrderManagement
{
  internal class OrderDiscountPageField : TortenexNumericField
  {
    public OrderDiscountPageField(DescribeFieldConfig descr)
      : base(descr)
    {
    }

    internal override FrameworkElement CreateControlInstance()
    {
      this.PageFieldBinding.Path = new PropertyPath("OrderDiscount");

      FrameworkElement result = base.CreateControlInstance();

      if (!this.VMField.ReadOnly)
      {
        // IsEnabled is driven by OrderLines.Count through ZeroCountToBoolean, so it updates as
        // lines are added or removed. The binding is skipped if the result is not a
        // TortenexTextBox.
        var disableBinding = new Binding();
        disableBinding.Path = new PropertyPath("OrderLines.Count");
        disableBinding.Converter = new ZeroCountToBoolean();

        (result as TortenexTextBox)?.SetBinding(TortenexTextBox.IsEnabledProperty, disableBinding);
      }

      return result;
    }

  }

}
