using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    /// <summary>
    /// Converter for setting the icon for more action button
    /// </summary>
    public class MoreActionButtonIconConverter : IValueConverter
    {
        /// <summary>
        /// DefaultIcon
        /// </summary>
        public SvgImageSource DefaultIcon { get; set; }

        /// <summary>
        /// SelectedIcon
        /// </summary>
        public SvgImageSource SelectedIcon { get; set; }

        /// <summary>
        /// Convert value
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // UnsetValue and null both map to DefaultIcon, so the button shows an icon before its
            // binding resolves.
            if (value == DependencyProperty.UnsetValue || value == null)
            {
                return DefaultIcon;
            }

            // Any other value must be a bool; a different type throws InvalidCastException here.
            bool selected = (bool)value;
            return selected ? SelectedIcon : DefaultIcon;
        }

        /// <summary>
        /// Convert back value
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // One-way only; a two-way binding on this converter throws.
            throw new NotSupportedException();
        }
    }
}
