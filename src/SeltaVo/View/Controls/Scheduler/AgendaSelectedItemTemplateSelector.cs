/*
 * Chooses the preview template for a selected agenda item from its ItemType. call2__v,
 * time_off_territory__v, external_calendar_event__v and medical_event__v each map to their own
 * template property, and medical_inquiry__v, call_cycle_entry__v and multichannel_activity__v
 * share UnassignedPresentationTemplate.
 */
using SeltaVo.ViewModel.MySchedule;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Scheduler
{
    public class AgendaSelectedItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CallPreviewTemplate { get; set; }
        public DataTemplate TimeOffTerritoryPreviewTemplate { get; set; }
        public DataTemplate ExternalCalendarEventPreviewTemplate { get; set; }
        public DataTemplate MedicalEventPreviewTemplate { get; set; }
        public DataTemplate UnassignedPresentationTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object obj, DependencyObject container)
        {
            var item = obj as VMCalendarItem;
            if (item != null)
            {
                switch (item.ItemType)
                {
                    case EnumCalendarDataType.call2__v:
                        return CallPreviewTemplate;
                    case EnumCalendarDataType.time_off_territory__v:
                        return TimeOffTerritoryPreviewTemplate;
                    case EnumCalendarDataType.external_calendar_event__v:
                        return ExternalCalendarEventPreviewTemplate;
                    case EnumCalendarDataType.medical_event__v:
                        return MedicalEventPreviewTemplate;
                    case EnumCalendarDataType.medical_inquiry__v:
                    case EnumCalendarDataType.call_cycle_entry__v:
                    case EnumCalendarDataType.multichannel_activity__v:
                        return UnassignedPresentationTemplate;
                    default:
                        break;
                }
            }
            // Reached for null input, for objects that are not VMCalendarItem and for any ItemType
            // not listed above. A new empty DataTemplate is returned rather than null.
            return new DataTemplate();
        }
    }
}
