/*
 * Styles scheduler grid cells bound to SchedulerCellData by delegating to the agenda item
 * converters held in application resources. The background and border converters call
 * GetBrushByCalendarItem on the AgendaItemToBrushConverter instances registered under fixed
 * resource keys. The side bar converter calls AgendaItemToSideBarBorderConverter.Convert, and the
 * remaining converters toggle conflict and lock markers or pass a width through. Cells without a
 * calendar item get transparent backgrounds, UnsetValue borders or collapsed markers, and the
 * named resources must exist with the expected types for the delegating converters to work.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using SeltaVo.View.Controls.Scheduler;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    public class SchedulerContentColumnBackgroundConverter : IValueConverter
    {
        /// <summary>
        /// Flag for checking if we should customize your colors with our user's preferences.
        /// </summary>
        public bool IsSelected { get; set; }

        #region Public Methods
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Non-cell values, such as an unassigned cell while dragging, get the hover brush when
            // IsSelected is set and are transparent otherwise.
            if (!(value is SchedulerCellData)) //If dragging over an unassigned cell
            {
                if (IsSelected)
                {
                    return App.Current.Resources["CalendarItemHoverBackgroundBrush"] as SolidColorBrush;
                }
                else
                {
                    return new SolidColorBrush(Microsoft.UI.Colors.Transparent);
                }
            }

            var cellData = (SchedulerCellData)value;
            if (cellData.CalendarItem != null)
            {
                AgendaItemToBrushConverter brushConverter;

                // IsSelected is a property of the converter instance, not read from the cell, so
                // selected and unselected states each need their own instance.
                if (IsSelected)
                {
                    brushConverter = App.Current.Resources["CalendarItemToSelectedBackgroundBrushConverter"] as AgendaItemToBrushConverter;
                }
                else
                {
                    brushConverter = App.Current.Resources["CalendarItemToBackgroundBrushConverter"] as AgendaItemToBrushConverter;
                }                

                if (brushConverter != null)
                {
                    // Assigns white to the shared resource converter's external calendar brush on
                    // every call, so external calendar items get a white background here. This
                    // also changes the result for any other binding that uses the same resource
                    // instance.
                    brushConverter.ExternalCalendarEventBrush = Utility.ColorUtils.GetApplicationBrush("White");
                }
                return brushConverter.GetBrushByCalendarItem(cellData.CalendarItem);
            }
            return new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
        #endregion
    }

    public class SchedulerContentColumnBorderConverter : IValueConverter
    {
        #region Public Methods
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is SchedulerCellData && (value as SchedulerCellData).CalendarItem != null)
            {
                // Returning UnsetValue for cells without an item lets the binding use its fallback
                // or default border brush instead of a converted one.
                return (App.Current.Resources["CalendarItemToBorderBrushConverter"] as AgendaItemToBrushConverter).GetBrushByCalendarItem((value as SchedulerCellData).CalendarItem);
            }
            return DependencyProperty.UnsetValue;

        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
        #endregion
    }

    public class SchedulerContentToSideBarBorderConverter : IValueConverter
    {
        #region Public Methods
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is SchedulerCellData && (value as SchedulerCellData).CalendarItem != null)
            {
                // Reuses the agenda side bar rules, so submitted calls without a custom color and
                // external calendar events get their own thicknesses.
                return (App.Current.Resources["CalendarItemToSideBarBorderConverter"] as AgendaItemToSideBarBorderConverter).Convert((value as SchedulerCellData).CalendarItem, null, null, string.Empty);
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
        #endregion
    }

    public class SchedulerContentColumnConflictConverter : IValueConverter
    {
        #region Public Methods
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (!(value is SchedulerCellData))
            {
                return Visibility.Collapsed;
            }

            // The conflict marker needs both a calendar item and its HasCallConflict flag.
            return (value as SchedulerCellData).CalendarItem != null && (value as SchedulerCellData).CalendarItem.HasCallConflict
                   ? Visibility.Visible
                   : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
        #endregion
    }

    public class SchedulerLockedItemConverter : IValueConverter
    {
        #region Public Methods
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (!(value is SchedulerCellData))
            {
                return Visibility.Collapsed;
            }
            var cell = (value as SchedulerCellData);

            if(cell.CalendarItem != null)
            {
                // A cell shows the lock marker for submitted calls and for saved calls that are
                // already signed; planned and unsigned saved calls stay unlocked.
                if(cell.CalendarItem.CallStatus == "submitted__v" || (cell.CalendarItem.CallStatus == "saved__v" && cell.CalendarItem.CallIsSigned))
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
        #endregion
    }

    public class SchedulerContentColumnWidthConverter : IValueConverter
    {
        #region Public Methods
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is double)
            {
                // Passes a double through unchanged; any other value, including null, gives zero
                // width.
                return (double)value;
            }
            return 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
        #endregion
    }
}
