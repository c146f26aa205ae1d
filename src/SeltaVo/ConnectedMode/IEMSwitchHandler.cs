namespace SeltaVo.ConnectedMode
{
    public interface IEMSwitchHandler
    {
        /// <summary>
        /// Check if attendee behavior should be used for Event Management Attendee Flag feature
        /// </summary>
        bool IsEMAttendeeBehavior();
        /// <summary>
        /// Each method reports whether an Event Management setting is on.
        /// </summary>
        bool DisplayLocalTimeIsEnabled();
        bool IsEventChildAccountEnabled();
        bool IsAccountParentDisplayEnabled();
    }
}
