/*
 * Two one-way XAML converters for order management. One picks an app bar button style from
 * application resources depending on whether a string is empty. The other shows a delete control
 * for an order line only when the line may be removed. ConvertBack throws in both.
 */
using System;
using Tortenex.CrmDesktop.Services;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.View.OrderManagement
{
    internal class OrderHeadIconOnOff : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A null or non-string value counts as empty and gets the On style, while any
            // non-empty string gets the Off style.
            if (String.IsNullOrEmpty(value as string))
            {
                return Application.Current.Resources["OrderOnAppBarButtonStyle"] as Style;
            }
            else
            {
                return Application.Current.Resources["OrderOffRadioButtonAppBarButtonStyle"] as Style;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }

    internal class DeleteLineVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Values that are not a VMOrderLine, including null, fall through to Collapsed.
            VMOrderLine vMOrderLine = value as VMOrderLine;
            if (vMOrderLine != null)
            {
                // Bundle pack lines are always visible, without checking their parent or
                // CanDelete.
                if (vMOrderLine is VMBundlePackOrderLine)
                {
                    return Visibility.Visible;
                }
                // Other lines need both to be still in their parent's OrderLines and to pass
                // CanDelete.
                if (vMOrderLine.Parent.OrderLines.Contains(vMOrderLine) && vMOrderLine.CanDelete())
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
