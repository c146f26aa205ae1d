using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Repository.EM;

namespace SeltaVo.ViewModel.EM
{
    /// <summary>
    /// Object types not listed in the switch get no strategy, so callers must handle a null result
    /// as "no filter menu".
    /// </summary>
    public static class EMManageSheetFilterStrategies
    {
        // Create a filter strategy based on the object type, or return null if no filter strategy is defined for that object type
        public static IEMManageSheetFilterStrategy? Create(string objectType, IMetadataProvider metadata, IEMDatabaseServiceProviding database) => objectType switch
        {
            "em_attendee__v" => new EMAttendeeFilterStrategy(metadata, database),
            "em_event_speaker__v" => new EMSpeakerFilterStrategy(metadata),
            "em_event_team_member__v" => new EMTeamMemberFilterStrategy(metadata),
            "em_event_material__v" => new EMMaterialFilterStrategy(metadata, database),
            "em_event_task__v" => new EMTaskFilterStrategy(metadata, database),
            _ => null,
        };
    }
}
