/*
 * Creates the line discount field for an order line, bound to LineDiscount. It is made read-only
 * when the line's view model disallows discount edits.
 */
using Microsoft.UI.Xaml;
using SeltaVo.View.Controls.GenericView;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.View.OrderManagement
{
  internal class OrderLineDiscountPageField : TortenexPageField
  {
    public OrderLineDiscountPageField(DescribeFieldConfig descr)
      : base(descr)
    { }

    internal override FrameworkElement CreateControlInstance()
    {
      this.PageFieldBinding.Path = new PropertyPath("LineDiscount");

      var vmOrderLine = this.GetDataContext() as VMOrderLine;
      if (!vmOrderLine.CanEditDiscount)
      {
        // This is set before the base call so that the base builds a read-only control. It is
        // never reset to editable here.
        this.VMField.ReadOnly = true;
      }

      return base.CreateControlInstance();
    }
  }
}
