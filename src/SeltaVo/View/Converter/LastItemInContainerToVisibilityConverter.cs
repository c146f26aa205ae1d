/*
 * Collapses an element placed inside the last item container of an ItemsControl and shows it
 * inside every other container.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Converter
{
    public class LastItemInContainerToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            // The bound value must be the item container itself; a value that is not a
            // DependencyObject fails the cast.
            var contentPresenter = (DependencyObject)value;
            var itemsControl = ItemsControl.ItemsControlFromItemContainer(contentPresenter);
            var itemIndex = itemsControl.IndexFromContainer(contentPresenter);
            // With three items, the containers at indexes 0 and 1 are Visible and the one at index
            // 2 is Collapsed.
            return itemIndex == itemsControl.Items.Count - 1 ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            throw new NotImplementedException();
        }
    }
}
