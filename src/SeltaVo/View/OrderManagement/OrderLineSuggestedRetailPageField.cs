/*
 * Numeric order-line field bound to SuggestedRetailPrice, read-only when the line does not allow
 * discount edits.
 */
using Microsoft.UI.Xaml;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.View.OrderManagement
{
    internal class OrderLineSuggestedRetailPageField : TortenexNumericField
    {
        public OrderLineSuggestedRetailPageField(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            // Path and ReadOnly are set before the base call so the control it builds uses them.
            this.PageFieldBinding.Path = new PropertyPath("SuggestedRetailPrice");
            VMOrderLine orderLine = GetDataContext() as VMOrderLine;
            if (!orderLine.CanEditDiscount)
            {
                VMField.ReadOnly = true;
            }
            return base.CreateControlInstance();
        }
    }
}
