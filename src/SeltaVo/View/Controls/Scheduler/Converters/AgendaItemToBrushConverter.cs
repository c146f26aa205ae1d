/*
 * Maps scheduler calendar items to their display styling for XAML bindings. Each converter casts
 * the bound value to VMCalendarItem and falls back to a default for unset, null or other values:
 * an empty brush, the default foreground, icon or thickness, or null. The choice is driven by the
 * item type, its call status string ("planned__v", "saved__v", "submitted__v"), its custom color
 * and whether it starts before now. The brushes, icons and thicknesses come from settable
 * properties, and the cell converters in the scheduler fetch configured instances from application
 * resources. GetBrushByCalendarItem is public so those converters can reuse the brush rules
 * directly, and no ConvertBack here is supported.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.MySchedule;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    public class AgendaItemToBrushConverter :IValueConverter
    {
        /// <summary>
        /// Planned call brush.
        /// </summary>
        public Brush PlannedCallBrush { get; set; }
        /// <summary>
        /// Planned call in the past brush.
        /// </summary>
        public Brush PlannedInThePastCallBrush { get; set; }
        /// <summary>
        /// Saved call brush.
        /// </summary>
        public Brush SavedCallBrush { get; set; }
        /// <summary>
        /// Saved call in the pass brush.
        /// </summary>
        public Brush SavedInThePastCallBrush { get; set; }
        /// <summary>
        /// Submitted call brush.
        /// </summary>
        public Brush SubmittedCallBrush { get; set; }

        /// <summary>
        /// Time off teritory calendar brush.
        /// </summary>
        public Brush TimeOffTerritoryBrush { get; set; }

        /// <summary>
        /// Sfdc calendar brush.
        /// </summary>
        public Brush SFDCBrush { get; set; }

        /// <summary>
        ///  Medical Events table item brush
        /// </summary>
        public Brush MedicalEventsBrush { get; set; }

        /// <summary>
        /// Unassigned presentations table item brush
        /// </summary>
        public Brush UnassignedPresentationsBrush { get; set; }
        
        /// <summary>
        /// Sent email item's brush
        /// </summary>
        public Brush SentEmailBrush { get; set; }

        /// <summary>
        /// Medical Inquiry item's brush
        /// </summary>
        public Brush MedicalInquiryBrush { get; set; }

        /// <summary>
        /// Call cycle item brush
        /// </summary>
        public Brush CallCycleBrush { get; set; }

        /// <summary>
        /// External calendar brush
        /// </summary>
        public Brush ExternalCalendarEventBrush { get; set; }

        /// <summary>
        /// Flag for checking if we should customize your colors with our user's preferences.
        /// </summary>
        public bool CheckUserDefinedBrush { get; set; }

        /// <summary>
        /// Delegates to GetBrushByCalendarItem for VMCalendarItem values; anything else yields a
        /// new SolidColorBrush with no color set rather than null.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, String language)
        {
            Brush result = new SolidColorBrush();

            if (value == DependencyProperty.UnsetValue || value == null)
            {
                return result;
            }

            var calendarItem = value as VMCalendarItem;

            if (calendarItem != null)
            {
                result = this.GetBrushByCalendarItem(calendarItem);
            }

            return result;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, String language)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Picks a brush by item type. Types without a case keep the new empty SolidColorBrush
        /// created below, as do call items that have no user color in use and a status matching
        /// none of the three handled values. A brush property left unset returns null.
        /// </summary>
        public Brush GetBrushByCalendarItem(VMCalendarItem calendarData)
        {
            Brush result = new SolidColorBrush();

            switch (calendarData.ItemType)
            {
                case EnumCalendarDataType.call2__v:
                    // The user-chosen call color takes priority over every status brush, but only
                    // when CheckUserDefinedBrush is on; the stored color name is translated before
                    // being turned into a brush.
                    if (CheckUserDefinedBrush && !string.IsNullOrEmpty(calendarData.CallData.color__v))
                    {
                        result = ColorUtils.ConvertColorStringToBrush(ColorUtils.TranslateCustomColor(calendarData.CallData.color__v));
                    }
                 else if (calendarData.CallStatus == "submitted__v")
                    {
                        result = SubmittedCallBrush;
                    }
                    else if (calendarData.CallStatus == "saved__v")
                    {
                        // Past is measured against local DateTime.Now at conversion time. A saved
                        // call starting at 09:00 and converted at 10:00 gets
                        // SavedInThePastCallBrush, and the result only changes when the binding is
                        // evaluated again.
                        if (calendarData.StartTime < DateTime.Now)
                        {
                            result = SavedInThePastCallBrush;
                        }
                        else
                        {
                            result = SavedCallBrush;
                        }
                    }
                    else if (calendarData.CallStatus == "planned__v")
                    {
                        // Same past/future split as saved calls, using the planned brushes.
                        if (calendarData.StartTime < DateTime.Now)
                        {
                            result = PlannedInThePastCallBrush;
                        }
                        else
                        {
                            result = PlannedCallBrush;
                        }
                    }
                    break;
                case EnumCalendarDataType.time_off_territory__v:
                    result = TimeOffTerritoryBrush;
                    break;
                case EnumCalendarDataType.external_calendar_event__v:
                    // Uses the configured brush when set, otherwise the item's own
                    // ExternalCalendarBorderBrush. SchedulerContentColumnBackgroundConverter
                    // assigns white to this property on the shared resource instances it uses,
                    // after which those instances no longer fall back to the item's brush.
                    result = ExternalCalendarEventBrush ?? calendarData.ExternalCalendarBorderBrush;
                    break;
                case EnumCalendarDataType.medical_event__v:
                    result = MedicalEventsBrush;
                    break;
                case EnumCalendarDataType.multichannel_activity__v:
                    result = UnassignedPresentationsBrush;
                    break;
                case EnumCalendarDataType.sent_email__v:
                    result = SentEmailBrush;
                    break;
                case EnumCalendarDataType.medical_inquiry__v:
                    result = MedicalInquiryBrush;
                    break;
                case EnumCalendarDataType.call_cycle_entry__v:
                    result = CallCycleBrush;
                    break;
            }
            return result;
        }
    }

    /// <summary>
    /// Chooses text color: SavedForeground only for items whose call status is "saved__v", and
    /// DefaultForeground for everything else, including null, unset and non-calendar values.
    /// </summary>
    public class AgendaItemToForegroundConverter : IValueConverter
    {
        /// <summary>
        /// Default foreground
        /// </summary>
        public Brush DefaultForeground { get; set; }

        /// <summary>
        /// Saved Call foreground
        /// </summary>
        public Brush SavedForeground { get; set; }

        /// <summary>
        /// Set foreground base on CallStatus.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, String language)
        {
            if (value == DependencyProperty.UnsetValue || value == null)
            {
                return DefaultForeground;
            }

            var calendarItem = value as VMCalendarItem;

            if (calendarItem == null)
            {
                return DefaultForeground;
            }

            if (calendarItem.CallStatus == "saved__v")
            {
                return SavedForeground;
            }

            return DefaultForeground;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, String language)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Returns WhiteIcon for saved or selected items; all other cases, including null and
    /// non-calendar values, get DefaultIcon.
    /// </summary>
    public class AgendaItemToMoreActionButtonConverter : IValueConverter
    {
        /// <summary>
        /// Default More action button icon
        /// </summary>
        public Microsoft.UI.Xaml.Media.Imaging.SvgImageSource DefaultIcon { get; set; }
        /// <summary>
        /// Revert to White asset image
        /// </summary>
        public Microsoft.UI.Xaml.Media.Imaging.SvgImageSource WhiteIcon { get; set; }
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == DependencyProperty.UnsetValue || value == null)
            {
                return DefaultIcon;
            }

            var calendarItem = value as VMCalendarItem;

            if (calendarItem == null)
            {
                return DefaultIcon;
            }

            // If the item is SAVED or is selected, so use white svg image
            if (calendarItem.CallStatus == "saved__v" || calendarItem.IsSelected)
            {
                return WhiteIcon;
            }

            return DefaultIcon;
        }
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }

    public class AgendaItemToSideBarBorderConverter : IValueConverter
    {
        /// <summary>
        /// Default SideBarBorder Thickness
        /// </summary>
        public Thickness DefaultThickness { get; set; }

        /// <summary>
        /// SubmittedCallThickness
        /// </summary>
        public Thickness SubmittedCallThickness { get; set; }

        /// <summary>
        /// OutlookCalendarThickness
        /// </summary>
        public Thickness OutlookCalendarThickness { get; set; }

        /// <summary>
        /// Set Thickness.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, String language)
        {
            if (value == DependencyProperty.UnsetValue || value == null)
            {
                return DefaultThickness;
            }

            var calendarItem = value as VMCalendarItem;

            if (calendarItem == null)
            {
                return DefaultThickness;
            }

            // The submitted check runs first, so it wins over the external calendar check.
            // Submitted calls with a custom color fall through and get the default thickness.
            // CallData is read only once the status is submitted, because && short-circuits.
            if (calendarItem.CallStatus == "submitted__v" && string.IsNullOrEmpty(calendarItem.CallData.color__v))
            {
                return SubmittedCallThickness;
            }

            if (calendarItem.ItemType == EnumCalendarDataType.external_calendar_event__v)
            {
                return OutlookCalendarThickness;
            }

            return DefaultThickness;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, String language)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Returns the packaged asset URI as a string for planned calls only; every other status, and
    /// any null or non-calendar value, returns null.
    /// </summary>
    public class AgendaItemToTileBackgroundConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, String language)
        {
            if (value == DependencyProperty.UnsetValue || value == null)
            {
                return null;
            }

            var calendarItem = value as VMCalendarItem;

            if (calendarItem == null)
            {
                return null;
            }

            if (calendarItem.CallStatus == "planned__v")
            {
                return "ms-appx:///CRMDesktopResources/Assets/PlannedCallBackgroundTile.png";
            }

            return null;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, String language)
        {
            throw new NotImplementedException();
        }
    }
}
