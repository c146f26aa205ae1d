using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// The name of an order line's split column that a cell of its delivery list stands for: the field name
    /// (the parameter: "qty", "freeGood" or a discount field) followed by the cell's index in its ItemsControl,
    /// as the split page fields are named ("qty0", "freeGood2"). The value is the cell's item container (the
    /// template's TemplatedParent); the result goes to RLItemSelectedColumnCommand.
    /// </summary>
    public class OrderLineDeliveryDatesIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var container = value as DependencyObject;
            var itemsControl = container == null ? null : ItemsControl.ItemsControlFromItemContainer(container);
            return itemsControl == null ? parameter?.ToString() : parameter?.ToString() + itemsControl.IndexFromContainer(container);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
