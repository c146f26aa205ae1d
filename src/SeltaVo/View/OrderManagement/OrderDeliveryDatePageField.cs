/*
 * Creates a date field bound to the view model's OrderDeliveryDateTime instead of the configured
 * field path.
 */
using Microsoft.UI.Xaml;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.OrderManagement
{
  internal class OrderDeliveryDatePageField : TortenexPageField
  {
    public OrderDeliveryDatePageField(DescribeFieldConfig descr)
      : base(descr)
    {
    }

    internal override FrameworkElement CreateControlInstance()
    {
      // The path must be set before the base call, because that call builds the control from
      // PageFieldBinding.
      this.PageFieldBinding.Path = new PropertyPath("OrderDeliveryDateTime");

      return base.CreateControlInstance();
    }
  }
}
