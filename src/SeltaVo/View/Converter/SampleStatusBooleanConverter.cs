/*
 * Builds a new TextBlock on every call that shows a symbol glyph for a boolean sample status. It
 * uses the "Segoe UI Symbol" font, the "ThirteenPT" resource size, and TortenexPageField's
 * BrushGreen or BrushRed.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace SeltaVo.View.Converter
{
    public class SampleStatusBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var textView = new TextBlock();
            textView.FontFamily = new FontFamily("Segoe UI Symbol");
            // The resource must be stored as a double; the unboxing cast throws for any other
            // type.
            textView.FontSize = (double) Application.Current.Resources["ThirteenPT"];


            // Null and non-bool values take the else branch, the same as false.
            if (value is bool && (bool)value)
            {
                textView.Text = "\xE0A8";
                textView.Foreground = TortenexPageField.BrushGreen;
            }
            else
            {
                textView.Text = "\xE10A";
                textView.Foreground = TortenexPageField.BrushRed;
            }
            return textView;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
