
/*
 * Binds events management settings records to the events_management_settings__v object name.
 */
namespace SeltaVo.Model.EM
{
    public class MEventsManagementSettings : MEMObject
    {
        public MEventsManagementSettings()
        {
            SObjName = "events_management_settings__v";
        }

    }
}
