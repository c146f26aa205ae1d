/*
 * Converts between a color name and a ColorPickerItemModel for two-way binding. Convert looks the
 * name up in ColorPicker.ColorBrushToPicklistValue and builds a model from the found value and the
 * name; unknown, empty or non-string values give null. ConvertBack returns the model's ColorName,
 * or an empty string for anything else.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.View.Controls.ColorPicker;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    public class ColorNameToColorPickerItemModelConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, String language)
        {
            if (value == DependencyProperty.UnsetValue || value == null)
            {
                return null;
            }
            var colorName = value as string;
            if (!string.IsNullOrEmpty(colorName) && ColorPicker.ColorPicker.ColorBrushToPicklistValue.TryGetValue(colorName,out string colorValue))
            {
                return new ColorPickerItemModel(colorValue, colorName);
            }
            return null;
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, String language)
        {
            if (value == DependencyProperty.UnsetValue || value == null)
            {
                return string.Empty;
            }

            var item = value as ColorPickerItemModel;
            if (item != null)
            {
                return item.ColorName;
            }
            return string.Empty;
        }
    }
}
