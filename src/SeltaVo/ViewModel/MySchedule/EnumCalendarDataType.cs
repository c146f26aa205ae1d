namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// The kind of record a calendar item shows; the member names are the objects' API names.
    /// </summary>
    public enum EnumCalendarDataType
    {
        call2__v,
        call_cycle_entry__v,
        external_calendar_event__v,
        medical_event__v,
        medical_inquiry__v,
        multichannel_activity__v,
        sent_email__v,
        time_off_territory__v
    }
}
