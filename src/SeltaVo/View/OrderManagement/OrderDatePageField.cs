/*
 * Creates the order date control and, when editable, stops a TortenexDateTimePicker from being
 * cleared.
 */
using Microsoft.UI.Xaml;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.OrderManagement
{
  internal class OrderDatePageField  : TortenexPageField
  {
    public OrderDatePageField(DescribeFieldConfig descr)
      : base(descr)
    {
    }

    private TortenexDateTimePicker _picker;

    internal override FrameworkElement CreateControlInstance()
    {
      FrameworkElement element = base.CreateControlInstance();

      // In read-only mode the base element is returned untouched.
      if (this.VMField.ReadOnly)
        return element;

      // The picker is kept in a field. Any other element type is returned without changes.
      _picker = element as TortenexDateTimePicker;
      if (_picker != null)
      {
        _picker.AllowClear = false;
      }

      return element;
    }
  }
}
