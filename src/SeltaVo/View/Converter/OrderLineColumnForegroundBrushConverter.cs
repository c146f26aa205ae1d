/*
 * Picks the foreground brush for an order-line column cell: the LabelText theme brush by default,
 * or the ControlBorder theme brush when the column's field is editable. The binding parameter
 * carries the field name and a read-only flag, and the VMOrderLine bound as the value can also
 * mark the field read-only.
 */
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    public class OrderLineColumnForegroundBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            SolidColorBrush foregroundBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.LabelText) as SolidColorBrush;

            if (value is VMOrderLine)
            {
                VMOrderLine orderLine = value as VMOrderLine;
                if (!string.IsNullOrEmpty(parameter as string))
                {
                    // The parameter is expected as "FieldName;;;false"; anything that does not
                    // split into exactly two non-empty parts keeps the default brush.
                    string[] paramAry = (parameter as string).Split(new string[] { ";;;" }, StringSplitOptions.RemoveEmptyEntries);
                    if (paramAry != null && paramAry.Length == 2)
                    {
                        // Boolean.Parse accepts only "true" or "false" in any letter case and
                        // throws a FormatException on other text.
                        var fieldReadOnly = Boolean.Parse(paramAry[1]);
                        string fieldName = paramAry[0];
                        if (!fieldReadOnly && orderLine.GetFieldReadOnly(fieldName))
                        {//Check to see if field is read-only from the perspective of the Order Line
                            fieldReadOnly = true;
                        }
                        if (!fieldReadOnly)
                        {
                            foregroundBrush = ResourceLookup.GetThemeBrush( ColorThemeResourceKey.ControlBorder) as SolidColorBrush;
                        }
                    }
                }
            }            
            return foregroundBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
