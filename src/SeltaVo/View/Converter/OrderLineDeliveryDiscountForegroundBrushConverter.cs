using System;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Text colour of a delivery discount: the editable-cell colour when the item's ShowEditColor flag is
    /// set, the label colour otherwise (as OrderLineColumnForegroundBrushConverter colours editable cells).
    /// </summary>
    public class OrderLineDeliveryDiscountForegroundBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return ResourceLookup.GetThemeBrush(value is bool showEditColor && showEditColor ? ColorThemeResourceKey.ControlBorder : ColorThemeResourceKey.LabelText);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
