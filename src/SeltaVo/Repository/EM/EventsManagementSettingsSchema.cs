/*
 * Names the settings object and its fields for the status icon map and excluded team member roles.
 */
namespace SeltaVo.Repository.EM
{
    public class EventsManagementSettingsSchema : GenericSchema
    {
        public const string name = "events_management_settings__v";

        public const string fldStatusIconMap = "status_icon_map__v";
        public const string fldExcludeTeamMemberRoles = "exclude_team_member_roles__v";
    }
}
