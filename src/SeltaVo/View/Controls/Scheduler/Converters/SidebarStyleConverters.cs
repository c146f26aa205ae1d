/*
 * Styles scheduler cards from SchedulerItemBase.IsSidebarMode. Sidebar cards get 4 pixel rounded
 * corners, 15 by 4 margins, no border and a visible separator. Other cards get square corners, no
 * margin, a 1 pixel bottom border and no separator. The two shadow converters size a shadow from a
 * bound height or width and an integer offset given as a string ConverterParameter. Every
 * ConvertBack returns null, so these converters work only in one direction.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    /// <summary>
    /// A value that is not a SchedulerItemBase gets the same square corners as a card outside the
    /// sidebar.
    /// </summary>
    public class SidebarCardRadiusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is SchedulerItemBase schedulerBase)
            {
                return new CornerRadius(schedulerBase.IsSidebarMode
                    ? 4
                    : 0);
            }
            return new CornerRadius(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }

    /// <summary>
    /// Sidebar cards show this separator, while other cards draw their own bottom line through
    /// SidebarCardBorderThicknessConverter.
    /// </summary>
    public class SchedulerCardSeperatorVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is SchedulerItemBase schedulerBase)
            {
                return schedulerBase.IsSidebarMode
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }

    /// <summary>
    /// Items that are not SchedulerItemBase get the non-sidebar style.
    /// </summary>
    public class SidebarItemContainerStyleSelector : StyleSelector
    {
        public Style SidebarModeItemContainerStyle { get; set; }

        public Style NonSidebarModeItemContainerStyle { get; set; }

        protected override Style SelectStyleCore(object item, DependencyObject container)
        {
            var schedulerBase = item as SchedulerItemBase;
            // Comparing the nullable result with true makes a null item count as not in sidebar
            // mode.
            if (schedulerBase?.IsSidebarMode == true)
            {
                // Either style property may still be null if the XAML never set it, and it is
                // returned as it is.
                return SidebarModeItemContainerStyle;
            }

            return NonSidebarModeItemContainerStyle;
        }
    }

    public class SidebarCardMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is SchedulerItemBase schedulerBase && schedulerBase.IsSidebarMode)
            {
                // Insets sidebar cards by 15 pixels on the left and right and 4 pixels on the top
                // and bottom.
                return new Thickness(15, 4, 15, 4);
            }

            return new Thickness(0, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }

    public class SidebarCardBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is SchedulerItemBase schedulerBase && schedulerBase.IsSidebarMode)
            {
                return new Thickness(0);
            }

            // Only the bottom edge gets a 1 pixel line, so stacked cards outside the sidebar are
            // split by single lines.
            return new Thickness(0, 0, 0, 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }

    /// <summary>
    /// Adds the integer parameter offset to the height; a missing or non-numeric offset yields int
    /// 0, not a double.
    /// </summary>
    public class SidebarShadowHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is double height)
            {
                if (int.TryParse(parameter as string, out int offset))
                {
                    // Example: a height of 120 with parameter "8" gives 128.0, and a parameter of
                    // "-8" also parses and gives 112.0.
                    return height + offset;
                }
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }

    /// <summary>
    /// Narrows the width by the offset only when the width exceeds it; otherwise returns int 0, so
    /// the result never goes negative.
    /// </summary>
    public class SidebarShadowWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is double width)
            {
                if (int.TryParse(parameter as string, out int offset))
                {
                    // The comparison is strict, so a width equal to the offset also falls through
                    // to 0. Example: a width of 300 with parameter "12" gives 288.0, and a width
                    // of 10 gives 0.
                    if (width > offset)
                    {
                        return width - offset;
                    }
                }

            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
